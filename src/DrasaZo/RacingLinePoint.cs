/*
 * Pairs a velocity value with a world transform matrix.
 */
using Microsoft.Xna.Framework;

namespace DrasaZo
{
    public struct RacingLinePoint
    {
        public float Velocity;
        public Matrix World;

        public RacingLinePoint(float velocity, Matrix world)
        {
            this.Velocity = velocity;
            this.World = world;
        }
    }
}
