/*
 * Holds one recorded frame of a lap. Setting Heading also caches Position0 and Position1, 1.5
 * units either side of Position along (cos Heading, sin Heading), and GetRaceLinePosition
 * interpolates between them.
 */
using System;
using Microsoft.Xna.Framework;

namespace DrasaZo
{
    public class PlayerGhostPacket
    {
        public Vector3 Position;
        public Vector3 Position0;
        public Vector3 Position1;
        public Vector3 Rotations;
        public bool IsSliding;
        public bool IsBoosting;
        public float Throttle;
        public float Steering;

        private float _heading;
        public float Heading
        {
            get
            {
                return _heading;
            }
            // Position must already be set, and later changes to Position do not move the cached
            // points.
            set
            {
                _heading = value;
                DoPreCalcs();
            }
        }

        private void DoPreCalcs()
        {
            float raceLineOffset = 1.5f;
            // sin(90° - h) is cos h and cos(90° - h) is sin h, so heading 0 gives offsets of
            // (∓1.5, 0, 0).
            float headingRad = -_heading + MathHelper.ToRadians(90f);
            float dispX = (float)Math.Sin(headingRad);
            float dispY = (float)Math.Cos(headingRad);

            Position0 = this.Position + new Vector3(dispX * -raceLineOffset, dispY * -raceLineOffset, 0f);
            Position1 = this.Position + new Vector3(dispX * raceLineOffset, dispY * raceLineOffset, 0f);
        }

        /// <summary>
        /// offsetDelta 0 gives Position0, 1 gives Position1, and 0.5 gives Position.
        /// </summary>
        public Vector3 GetRaceLinePosition(float offsetDelta)
        {
            return Vector3.Lerp(Position0, Position1, offsetDelta);
        }
    }
}
