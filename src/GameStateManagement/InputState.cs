/*
 * Tracks the keyboard and up to four gamepads across two frames and turns the difference into
 * one-shot menu and game actions. Update must be called once per frame: it copies each current
 * state into its last slot before polling again, and the query properties compare the two so a
 * held key or button fires only on the frame it goes down. Gamepad queries scan pads 0 to 3 and
 * record the first pad that fires in ActivePlayer, so reading a property changes shared state. In
 * party mode with a pad-controlled player, only that player's pad is polled.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using DrasaZo;

namespace GameStateManagement
{
    /// <summary>
    /// Helper for reading input from keyboard and gamepad. This class tracks both
    /// the current and previous state of the input devices, and implements query
    /// properties for high level input actions such as "move up through the menu"
    /// or "pause the game".
    /// </summary>
    public class InputState
    {
        #region Fields

        /// <summary>
        /// Thumbstick threshold: a stick counts as pressed only once its axis passes 0.3 in
        /// magnitude, and the edge test needs the previous frame to be at or inside it.
        /// </summary>
        private const float deadZone = 0.3f;

        public KeyboardState CurrentKeyboardState;
        public KeyboardState LastKeyboardState;

        /// <summary>
        /// Indexed by PlayerIndex value, 0 to 3.
        /// </summary>
        public GamePadState[] CurrentGamePadStates = new GamePadState[4];
        public GamePadState[] LastGamePadStates = new GamePadState[4];

        /// <summary>
        /// Null until a gamepad query fires; then holds the index of the pad that triggered it.
        /// Keyboard presses leave it unchanged.
        /// </summary>
        public PlayerIndex? ActivePlayer = null;
        #endregion

        #region Initialization


        /// <summary>
        /// Constructs a new input state.
        /// </summary>
        public InputState()
        {
            for (int i = 0; i < 4; i++)
            {
                // Explicit default states, so queries made before the first Update see every
                // button released.
                CurrentGamePadStates[i] = new GamePadState();
            }
        }

        #endregion

        #region helper pad functions
        private bool AnyPadUp()
        {
            for (int i = 0; i < 4; i++)
            {
                GamePadState current = CurrentGamePadStates[i];
                GamePadState last = LastGamePadStates[i];

                // Because && binds tighter than ||, this is a D-pad edge or a stick edge. Example:
                // last Y = 0.2 and current Y = 0.5 fires; a following frame at 0.6 (last 0.5) does
                // not, so holding the stick up gives one step.
                if (current.DPad.Up == ButtonState.Pressed &&
                    last.DPad.Up == ButtonState.Released ||
                    (current.ThumbSticks.Left.Y > deadZone &&
                    last.ThumbSticks.Left.Y <= deadZone))
                {
                    // The early return means the lowest-numbered pad that fires wins, and later
                    // pads are not examined this call.
                    ActivePlayer = (PlayerIndex)i;
                    return true;
                }
            }
            return false;
        }

        private bool AnyPadDown()
        {
            for (int i = 0; i < 4; i++)
            {
                GamePadState current = CurrentGamePadStates[i];
                GamePadState last = LastGamePadStates[i];

                // Same test mirrored: the stick must cross below -0.3 from at or above it.
                if (current.DPad.Down == ButtonState.Pressed &&
                    last.DPad.Down == ButtonState.Released ||
                    (current.ThumbSticks.Left.Y < -deadZone &&
                    last.ThumbSticks.Left.Y >= -deadZone))
                {
                    ActivePlayer = (PlayerIndex)i;
                    return true;
                }
            }
            return false;
        }

        private bool AnyPadRight()
        {
            for (int i = 0; i < 4; i++)
            {
                GamePadState current = CurrentGamePadStates[i];
                GamePadState last = LastGamePadStates[i];

                if (current.DPad.Right == ButtonState.Pressed &&
                    last.DPad.Right == ButtonState.Released ||
                    (current.ThumbSticks.Left.X > deadZone &&
                    last.ThumbSticks.Left.X <= deadZone))
                {
                    ActivePlayer = (PlayerIndex)i;
                    return true;
                }
            }
            return false;
        }

        private bool AnyPadLeft()
        {
            for (int i = 0; i < 4; i++)
            {
                GamePadState current = CurrentGamePadStates[i];
                GamePadState last = LastGamePadStates[i];

                if (current.DPad.Left == ButtonState.Pressed &&
                    last.DPad.Left == ButtonState.Released ||
                    (current.ThumbSticks.Left.X < -deadZone &&
                    last.ThumbSticks.Left.X >= -deadZone))
                {
                    ActivePlayer = (PlayerIndex)i;
                    return true;
                }
            }
            return false;
        }

        private bool AnyPadSelect()
        {
            for (int i = 0; i < 4; i++)
            {
                GamePadState current = CurrentGamePadStates[i];
                GamePadState last = LastGamePadStates[i];

                // Buttons have no analog path; only the Released-to-Pressed transition of A
                // counts.
                if (current.Buttons.A == ButtonState.Pressed &&
                    last.Buttons.A == ButtonState.Released)
                {
                    ActivePlayer = (PlayerIndex)i;
                    return true;
                }
            }
            return false;
        }

        private bool AnyPadStart()
        {
            for (int i = 0; i < 4; i++)
            {
                GamePadState current = CurrentGamePadStates[i];
                GamePadState last = LastGamePadStates[i];

                if (current.Buttons.Start == ButtonState.Pressed &&
                    last.Buttons.Start == ButtonState.Released)
                {
                    ActivePlayer = (PlayerIndex)i;
                    return true;
                }
            }
            return false;
        }

        private bool AnyPadPause()
        {
            for (int i = 0; i < 4; i++)
            {
                GamePadState current = CurrentGamePadStates[i];
                GamePadState last = LastGamePadStates[i];

                // Tests the same Back edge as AnyPadBack.
                if (current.Buttons.Back == ButtonState.Pressed &&
                    last.Buttons.Back == ButtonState.Released)
                {
                    ActivePlayer = (PlayerIndex)i;
                    return true;
                }
            }
            return false;
        }

        private bool AnyPadBack()
        {
            for (int i = 0; i < 4; i++)
            {
                GamePadState current = CurrentGamePadStates[i];
                GamePadState last = LastGamePadStates[i];

                if (current.Buttons.Back == ButtonState.Pressed &&
                    last.Buttons.Back == ButtonState.Released)
                {
                    ActivePlayer = (PlayerIndex)i;
                    return true;
                }
            }
            return false;
        }

        private bool AnyPadB()
        {
            for (int i = 0; i < 4; i++)
            {
                GamePadState current = CurrentGamePadStates[i];
                GamePadState last = LastGamePadStates[i];

                if (current.Buttons.B == ButtonState.Pressed &&
                    last.Buttons.B == ButtonState.Released)
                {
                    ActivePlayer = (PlayerIndex)i;
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region UI controls
        public bool MenuUp
        {
            get
            {
                // Short-circuit: when the keyboard key is newly pressed, AnyPadUp is skipped and
                // ActivePlayer is left as it was.
                if (IsNewKeyPress(Keys.Up) || (AnyPadUp()))
                {
                    return true;
                }
                return false;
            }
        }

        public bool MenuDown
        {
            get
            {
                if (IsNewKeyPress(Keys.Down) || (AnyPadDown()))
                {
                    return true;
                }
                return false;
            }
        }

        public bool MenuRight
        {
            get
            {
                if (IsNewKeyPress(Keys.Right) || (AnyPadRight()))
                {
                    return true;
                }
                return false;
            }
        }

        public bool MenuLeft
        {
            get
            {
                if (IsNewKeyPress(Keys.Left) || (AnyPadLeft()))
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Keyboard-only variants that never touch gamepads or ActivePlayer.
        /// </summary>
        public bool KeyboardLeft
        {
            get
            {
                return IsNewKeyPress(Keys.Left);
            }
        }

        public bool KeyboardRight
        {
            get
            {
                return IsNewKeyPress(Keys.Right);
            }
        }

        public bool MenuSelect
        {
            get
            {
                if (IsNewKeyPress(Keys.Enter) ||
                    (AnyPadSelect()))
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Enter only, without the gamepad A path that MenuSelect adds.
        /// </summary>
        public bool KeyBoardA
        {
            get
            {
                return IsNewKeyPress(Keys.Enter);
            }
        }

        public bool StartGame
        {
            get
            {
                return IsNewKeyPress(Keys.Space) || AnyPadStart();
            }
        }

        public bool MenuCancel
        {
            get
            {
                // Checked in the order Escape, B, Back; the first that is true stops evaluation,
                // so only that pad query may update ActivePlayer.
                return IsNewKeyPress(Keys.Escape) || (AnyPadB()) || (AnyPadBack());
            }
        }

        public bool PauseGame
        {
            get
            {
                // Escape and Back make both this and MenuCancel true on the same frame.
                return IsNewKeyPress(Keys.Escape) || AnyPadBack();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Reads the latest state of the keyboard and gamepads.
        /// </summary>
        public void Update()
        {
            // Copying before polling is what makes the edge tests work; reading first and then
            // copying would leave current and last equal, and no press would ever register.
            for (int i = 0; i < 4; i++)
            {
                LastGamePadStates[i] = CurrentGamePadStates[i];
            }

            LastKeyboardState = CurrentKeyboardState;

            CurrentKeyboardState = Keyboard.GetState();


            // Party mode with a pad-controlled player polls only that player's pad, read from
            // ScreenManager.colMan.options. The other three entries keep their old state, which
            // the copy above also placed in the last array, so they report no new presses.
            if (ScreenManager.colMan != null && ScreenManager.colMan.options.GameLoopType == GameLoopType.Party && 
                    ScreenManager.colMan.options.PlayerWithControl != null && ScreenManager.colMan.options.PlayerWithControl.controlType == ControlType.XBox)
            {
                // pNumber is used both as the array index and as the PlayerIndex cast, so it must
                // be 0 to 3.
                CurrentGamePadStates[ScreenManager.colMan.options.PlayerWithControl.pNumber] = GamePad.GetState((PlayerIndex)ScreenManager.colMan.options.PlayerWithControl.pNumber);
            }
            else
            {
                // Otherwise every pad is polled, including when colMan is still null.
                for (int i = 0; i < 4; i++)
                {
                    CurrentGamePadStates[i] = GamePad.GetState((PlayerIndex)i);
                }
            }

        }

        /// <summary>
        /// Helper for checking if a key was newly pressed during this update.
        /// </summary>
        private bool IsNewKeyPress(Keys key)
        {
            // True for exactly one Update per press: the key is down now and was up in the
            // previous snapshot.
            return CurrentKeyboardState.IsKeyDown(key) && LastKeyboardState.IsKeyUp(key);
        }

        #endregion
    }
}
