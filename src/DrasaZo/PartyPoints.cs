/*
 * Holds one scored line of a points list: its text, value and animated screen position, plus
 * shared list dimensions in pixels.
 */
using Microsoft.Xna.Framework;

namespace DrasaZo
{
    public class PartyPoints
    {
        public const int listWidth = 200;
        public const int halfListWidth = 100;
        public const int listItemHeight = 39;
        public const int listHeight = 468;

        public string Text;
        public int Points;
        public Vector2 TargetPos;
        public Vector2 Pos;
    }
}
