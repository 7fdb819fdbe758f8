using System;
using Microsoft.Xna.Framework;
using DrasaZo;

namespace GameStateManagement
{
    /// <summary>
    /// A screen on the ScreenManager's stack. It transitions on when added and off when covered or
    /// exiting; TransitionPosition runs from 1 (off) to 0 (fully on).
    /// </summary>
    public abstract class GameScreen
    {
        bool otherScreenHasFocus;

        public ScreenManager ScreenManager { get; internal set; }

        public ScreenState ScreenState { get; protected set; }

        /// <summary>
        /// A popup leaves the screens under it uncovered.
        /// </summary>
        public bool IsPopup { get; protected set; }

        public TimeSpan TransitionOnTime { get; protected set; }

        public TimeSpan TransitionOffTime { get; protected set; }

        public float TransitionPosition { get; protected set; }

        public byte TransitionAlpha
        {
            get { return (byte)(255 - TransitionPosition * 255); }
        }

        /// <summary>
        /// Active while transitioning on or on, unless a screen above has the focus.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return !otherScreenHasFocus &&
                       (ScreenState == ScreenState.TransitionOn || ScreenState == ScreenState.Active);
            }
        }

        public bool IsExiting { get; protected set; }

        /// <summary>
        /// When the top screen has this set, the whole stack is drawn through the lomo filter.
        /// </summary>
        public bool LomoEnabled { get; protected set; }

        public bool ShowsLogo { get; protected set; }

        public BackgroundMode BackMode { get; protected set; }

        /// <summary>
        /// Black at the screen's transition alpha, for text shadows.
        /// </summary>
        protected Color ShadowColour
        {
            get { return Color.Black.NewWithAlpha(TransitionAlpha); }
        }

        /// <summary>
        /// Seconds since the screen was added, advanced by Update.
        /// </summary>
        protected float tickCount;

        protected GameScreen()
        {
            TransitionPosition = 1;
            ScreenState = ScreenState.TransitionOn;
            LomoEnabled = true;
            ShowsLogo = true;
        }

        public virtual void LoadGraphicsContent(bool loadAllContent) { }

        public virtual void UnloadGraphicsContent(bool unloadAllContent) { }

        /// <summary>
        /// Runs the transition. An exiting screen removes itself once it is fully off.
        /// </summary>
        public virtual void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            this.otherScreenHasFocus = otherScreenHasFocus;
            tickCount += (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (IsExiting)
            {
                ScreenState = ScreenState.TransitionOff;
                if (!UpdateTransition(gameTime, TransitionOffTime, 1))
                {
                    ScreenManager.RemoveScreen(this);
                }
            }
            else if (coveredByOtherScreen)
            {
                ScreenState = UpdateTransition(gameTime, TransitionOffTime, 1) ? ScreenState.TransitionOff : ScreenState.Hidden;
            }
            else
            {
                ScreenState = UpdateTransition(gameTime, TransitionOnTime, -1) ? ScreenState.TransitionOn : ScreenState.Active;
            }
        }

        /// <summary>
        /// Moves TransitionPosition towards its end; false once it gets there.
        /// </summary>
        bool UpdateTransition(GameTime gameTime, TimeSpan time, int direction)
        {
            float transitionDelta;
            if (time == TimeSpan.Zero)
                transitionDelta = 1;
            else
                transitionDelta = (float)(gameTime.ElapsedGameTime.TotalMilliseconds / time.TotalMilliseconds);

            TransitionPosition += transitionDelta * direction;

            if (TransitionPosition <= 0 || TransitionPosition >= 1)
            {
                TransitionPosition = MathHelper.Clamp(TransitionPosition, 0, 1);
                return false;
            }
            return true;
        }

        public virtual void HandleInput(InputState input) { }

        public virtual void Draw(GameTime gameTime) { }

        public virtual void DrawHUD() { }

        protected virtual void OnCancel() { }

        /// <summary>
        /// Transitions the screen off and then removes it; with no off time it goes at once.
        /// </summary>
        public void ExitScreen()
        {
            if (TransitionOffTime == TimeSpan.Zero)
                ScreenManager.RemoveScreen(this);
            else
                IsExiting = true;
        }
    }
}
