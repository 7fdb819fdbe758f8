/*
 * Describes one floor tile's position, integer type code, rotation, per-axis scale and static
 * flag.
 */
namespace DrasaZo
{
    public struct FloorData
    {
        public float x;
        public float y;
        public int type;
        public float rot;
        public float scaleX;
        public float scaleY;
        public bool isStatic;
    }
}
