/*
 * Tweens a sprite over time: Update adds elapsed time and sets progress to elapsed over duration,
 * and Pos, Scale and Rot interpolate linearly between their from and to values at that progress.
 * Progress is not clamped, so after the duration the values keep moving past their end points: at
 * 1.5 times the duration, Pos lies half the from-to distance beyond toPos.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace DrasaZo
{
    public class Splash
    {
        private float _duration;
        private float _progress = 0;
        private Vector2 _fromPos;
        private Vector2 _toPos;
        private Vector2 _fromScale;
        private Vector2 _toScale;
        private float _fromRot;
        private float _toRot;
        private float _tickCount;
        private Func<Texture2D> _getTex;

        public bool IsMasked;

        public Color Colour;
        public Vector2 Origin;

        public string Text;

        public Vector2 Pos
        {
            get
            {
                // Reading Pos fills in the texture centre as Origin while Origin is zero, using
                // integer halves: a 65 by 32 texture gives (32, 16).
                if(Origin == Vector2.Zero)
                    Origin = new Vector2(Tex.Width / 2, Tex.Height / 2);
                return Vector2.Lerp(_fromPos, _toPos, _progress);
            }
        }
        public Vector2 Scale
        {
            get { return Vector2.Lerp(_fromScale, _toScale, _progress); }
        }
        public float Rot
        {
            // Angles are given in degrees and returned in radians.
            get { return MathHelper.ToRadians(MathHelper.Lerp(_fromRot, _toRot, _progress)); }
        }

        public Texture2D Tex
        {
            // The delegate runs on every read, so the texture can change during the splash.
            get { return _getTex(); }
        }

        public Splash(
            bool isMasked,
            float duration,
            Vector2 fromPos,
            Vector2 toPos,
            Vector2 fromScale,
            Vector2 toScale,
            float fromRot,
            float toRot,
            Color colour,
            Func<Texture2D> getTex,
            string text = "")
        {
            IsMasked = isMasked;

            _duration = duration;
            _fromPos = fromPos;
            _toPos = toPos;
            _fromScale = fromScale;
            _toScale = toScale;
            _fromRot = fromRot;
            _toRot = toRot;

            Colour = colour;

            _getTex = getTex;

            Text = text;
        }

        public void Update(float deltaTime)
        {
            _tickCount += deltaTime;

            _progress = _tickCount / _duration;
        }
    }
}
