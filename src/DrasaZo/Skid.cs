/*
 * Value type bundling a current and previous 3D position with a colour and a time step; the
 * constructor only copies its arguments into the fields.
 */
using Microsoft.Xna.Framework;


namespace DrasaZo
{
    public struct Skid
    {
        public Vector3 position;
        public Vector3 oldPosition;
        public float deltaTime;
        public Color colour;

        public Skid(Vector3 pos, Vector3 oldPos, Color col, float dTime)
        {
            position = pos;
            oldPosition = oldPos;
            colour = col;
            deltaTime = dTime;
        }
    }
}
