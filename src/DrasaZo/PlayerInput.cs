/*
 * Holds one player's control state: four digital directions, five shoot buttons, a rotation value
 * and tX/tY values, two analog sticks, forward, back and shift flags, and a pluggedIn flag.
 */
using Microsoft.Xna.Framework;

namespace DrasaZo
{
    public struct PlayerInput
    {
        public bool up;
        public bool down;
        public bool left;
        public bool right;

        public bool shoot1;
        public bool shoot2;
        public bool shoot3;
        public bool shoot4;
        public bool shoot5;

        public float rot360;
        public float tX;
        public float tY;

        public Vector2 leftStick;
        public Vector2 rightStick;

        public bool forward;
        public bool back;
        public bool shiftLeft;
        public bool shiftRight;

        public bool pluggedIn;

    }
}
