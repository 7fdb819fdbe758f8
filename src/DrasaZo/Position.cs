/*
 * Stores an x and y coordinate and a rotation, together with a value of the caller's chosen type
 * T.
 */
namespace DrasaZo
{
    public struct Position<T>
    {
        public float x;
        public float y;
        public float rot;
        public T type;
    }
}
