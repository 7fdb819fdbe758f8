/*
 * Holds one numbered instruction step: a short looping animation plus a title and two description
 * lines. LoadContent gathers up to ten frame textures for the step, Update advances the shown
 * frame on a half-second timer, and Draw places the frame and the text according to a 0 to 1
 * slide-in amount. Draw skips the picture when no frame is loaded.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using Microsoft.Xna.Framework;
using GameStateManagement;

namespace DrasaZo
{
    public class InstructionStep
    {
        List<Texture2D> _frameTextures = new List<Texture2D>();

        private const int MaxFrames = 10;
        private string _title;
        private string _desc1;
        private string _desc2;
        private int _stepNumber;

        private int _activeFrame = 0;
        private const float CycleTime = 0.5f;
    /// <summary>
    /// Seconds gathered since the last frame change; reset to zero on each change.
    /// </summary>
    private float _tickCount = 0f;

        private int _texWidth;
        private int _texHeight;

        public InstructionStep(int stepNumber, string title, string desc1, string desc2)
        {
            _stepNumber = stepNumber;
            _title = title;
            _desc1 = desc1;
            _desc2 = desc2;
            
        }

        public void LoadContent(ContentManager content)
        {
            // Asset names are "Content/Instruct/{step}-{i}" for i from 0 to 9. A frame that fails
            // to load is skipped, so later frames move down in the list, and the size kept is that
            // of the last frame loaded.
            for (int i = 0; i < MaxFrames; i++)
            {
                try
                {
                    Texture2D tex = content.Load<Texture2D>("Content/Instruct/" + _stepNumber +"-"+i);

                    _texHeight = tex.Height;
                    _texWidth = tex.Width;

                    _frameTextures.Add(tex);
                }
                catch (Exception)
                {
                    //Just use the frames we have
                }
            }
        }


        public void Draw(SpriteBatch sBatch, float onScreenDelta, Color c)
        {

            PresentationParameters pp = ScreenManager.colMan.device.PresentationParameters;
            int centerX = pp.BackBufferWidth / 2;

            // X centres the texture. Y puts its top at the back-buffer bottom less safeY, then
            // lifts it by onScreenDelta times its height, so 0 leaves its top on that line and 1
            // raises it by its full height.
            Vector2 wholePos = new Vector2(centerX - _texWidth / 2, pp.BackBufferHeight - (float)CollectionManager.safeY - _texHeight * onScreenDelta);




            if (_frameTextures.Count > _activeFrame && !_frameTextures[_activeFrame].IsDisposed)
            {
                sBatch.Draw(_frameTextures[_activeFrame], wholePos, c);
            }


            int texPerSide = 400;

            int textOffsetX = centerX-texPerSide;

            Color sc = Color.Black.NewWithAlpha(c.A);


            // Each string is drawn twice, a black shadow at ShadowOffset and then the coloured
            // text. Y runs from -40 at delta 0 to 100, 140 and 170 at delta 1 for the three lines.
            sBatch.DrawString(ScreenManager.Font, _title, new Vector2(textOffsetX, -40 + 140 * onScreenDelta) + ScreenManager.ShadowOffset, sc);
            sBatch.DrawString(ScreenManager.Font, _title, new Vector2(textOffsetX, -40 + 140 * onScreenDelta), c);

            sBatch.DrawString(ScreenManager.FontSmall, _desc1, new Vector2(textOffsetX, -40 + 180 * onScreenDelta) + ScreenManager.ShadowOffset, sc);
            sBatch.DrawString(ScreenManager.FontSmall, _desc1, new Vector2(textOffsetX, -40 + 180 * onScreenDelta), c);

            sBatch.DrawString(ScreenManager.FontSmall, _desc2, new Vector2(textOffsetX, -40 + 210 * onScreenDelta) + ScreenManager.ShadowOffset, sc);
            sBatch.DrawString(ScreenManager.FontSmall, _desc2, new Vector2(textOffsetX, -40 + 210 * onScreenDelta), c);

        }

        public void Update(float deltaTime)
        {
            _tickCount += deltaTime;

            // Only one frame advances per call, and time beyond CycleTime is dropped. With no
            // frames loaded, the index falls back to 0 each time.
            if (_tickCount > CycleTime)
            {
                _activeFrame++;

                if (_activeFrame > _frameTextures.Count - 1)
                {
                    _activeFrame = 0;
                }

                _tickCount = 0;
            }
        }
    }
}
