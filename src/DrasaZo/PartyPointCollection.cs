/*
 * Holds one player's list of point entries, animates it and draws it as a column. The column shows
 * the player's name at the top, each entry's text, and the summed total in the last slot.
 * SetListCentre sets the horizontal targets for the column and each entry. Update then eases the
 * current positions toward those targets every frame. Draw uses the current positions.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Linq;
using GameStateManagement;

namespace DrasaZo
{
    public class PartyPointCollection : List<PartyPoints>
    {
        private SpriteFont font = ScreenManager.FontSmall;
        public int Total
        {
            get
            {
                return this.Sum(pp => pp.Points);
            }
        }
        public float TargetX = 0;
        public float CurrentX = 0;
        public void Update(float deltaTime)
        {
            // This is an exponential ease: each update closes 5 × deltaTime of the remaining gap,
            // so a 100-pixel gap at deltaTime 0.02 shrinks by 10 pixels.
            CurrentX += (TargetX - CurrentX) * 5 * deltaTime;
            foreach (PartyPoints point in this)
            {
                point.Pos += (point.TargetPos - point.Pos) * 5 * deltaTime;
            }
        }
        public void Draw(SpriteBatch sBatch, PlayerObject player, Color c, Color sc)
        {
            string text = player.Name;
            // The name is centred on CurrentX, at the top of a list block that is centred
            // vertically in the viewport.
            Vector2 pos = new Vector2(CurrentX - font.MeasureString(text).X / 2, (ScreenManager.colMan.device.Viewport.Height - PartyPoints.listHeight) / 2);
            sBatch.DrawString(font, text, pos + ScreenManager.ShadowOffset, sc);
            sBatch.DrawString(font, text, pos, player.Colour.NewWithAlpha(c.A));

            foreach (PartyPoints point in this)
            {
                sBatch.DrawString(font, point.Text, point.Pos + ScreenManager.ShadowOffset, sc);
                sBatch.DrawString(font, point.Text, point.Pos, c);
            }

            text = Total.ToString();
            // The total is drawn in the last item slot of the list block: top + listHeight -
            // listItemHeight.
            pos = new Vector2(CurrentX - font.MeasureString(text).X / 2,
                (ScreenManager.colMan.device.Viewport.Height - PartyPoints.listHeight) / 2 + PartyPoints.listHeight - PartyPoints.listItemHeight);
            sBatch.DrawString(ScreenManager.FontSmall, text, pos + ScreenManager.ShadowOffset, sc);
            sBatch.DrawString(ScreenManager.FontSmall, text, pos, c);
        }
        public void SetListCentre(int x)
        {
            this.TargetX = x;
            foreach (PartyPoints point in this)
            {
                // Each entry is centred on x by its measured text width; TargetPos.Y is left
                // unchanged.
                point.TargetPos.X = x - font.MeasureString(point.Text).X / 2;
            }
        }
    }
}
