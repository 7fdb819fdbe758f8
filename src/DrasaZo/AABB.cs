/*
 * Holds a 2D box as a minimum corner and a maximum corner, with no check on their order.
 */
using Microsoft.Xna.Framework;

namespace DrasaZo
{
    public struct AABB
    {
        public Vector2 Min;
        public Vector2 Max;

        public AABB(Vector2 min, Vector2 max)
        {
            Min = min;
            Max = max;
        }
    }
}
