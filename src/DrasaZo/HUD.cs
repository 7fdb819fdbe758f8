using Microsoft.Xna.Framework;

namespace DrasaZo
{
    /// <summary>
    /// A player's icon on the party HUD, easing from Pos to Target, with its penalty marker.
    /// </summary>
    public class HUD
    {
        public PlayerObject Player;
        public Vector2 Pos;
        public Vector2 Target;
        public Vector2 PenaltyPos;
        public Rectangle ViewPort;

        /// <summary>
        /// Seconds the penalty marker still shows; also its alpha.
        /// </summary>
        public float PenaltyCount;

        public HUD(Vector2 pos, Vector2 target, PlayerObject player)
        {
            Pos = pos;
            Target = target;
            Player = player;
        }
    }
}
