using Microsoft.Xna.Framework;

namespace DrasaZo
{
    /// <summary>
    /// One quarter of the player-select screen: its player, where it is drawn, and its pad.
    /// </summary>
    public class PlayerPosition
    {
        public PlayerObject player;
        public Rectangle viewPort;
        public Rectangle safeArea;
        public bool pluggedIn;
        public PlayerInput oldGamePadState;

        /// <summary>
        /// Seconds since the slot was set up, for its grow-in animation.
        /// </summary>
        public float tickCount;
    }
}
