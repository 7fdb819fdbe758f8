using Microsoft.Xna.Framework;

namespace Box2D.Physics
{
    /// <summary>
    /// A structure to define when/where an explosion happens in our physics land.
    /// Size is a float which effects how big the explosion is;
    /// the square of the size is pre-calculated and stored in SizeSquared.
    /// </summary>
    public struct PhysicsBoom
    {
        public Vector3 Pos;
        public DrasaZo.BaseObject Src;
        public float Size;
        /// <summary>
        /// Cached for squared-distance comparisons. It is a public field, so it goes stale if Size
        /// is assigned directly.
        /// </summary>
        public float SizeSquared;
        public PhysicsBoom(float size, Vector3 pos, DrasaZo.BaseObject src) {
            Size = size;
            SizeSquared = Size * Size;
            Pos = pos;
            Src = src;
        }
    }
}
