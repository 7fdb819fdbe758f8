/*
 * Draws award tables: Draw shows one cup's name, three column header icons and its awards in a
 * single row, and DrawAll shows every race cup as a row with lock icons on locked slots. Both use
 * the same layout of 40-pixel rows and 68-pixel columns, offset from pos, and tint everything with
 * c. Cup names are drawn in white at half of c's alpha.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace DrasaZo
{
    public class CupProgressTable
    {
        static string DrawAllText = "Series Progress";


        public static void Draw(Cup cup, Vector2 pos, SpriteBatch sb, Color c)
        {

            // Half the tint's alpha on white: c.A 255 gives 127.
            Color grayed = Color.White.NewWithAlpha((byte)((int)c.A * 0.5f));

            int iPosX = (int)pos.X + 80;
            int iPosY = (int)pos.Y + 22;
            int ySpacing = 40;
            int xLevelOffset = 68;

            int index = 1;

            string str = cup.Name;
            Vector2 textSize = GameStateManagement.ScreenManager.Font.MeasureString(str);

            // Right-aligns the name so it ends 4 pixels left of the columns, with its bottom at
            // iPosY + index × 40.
            Vector2 title = new Vector2(iPosX - 4 - textSize.X, iPosY + index * ySpacing - textSize.Y);
            sb.DrawString(GameStateManagement.ScreenManager.Font, str, title, grayed);
            index++;

            Rectangle pointDest = new Rectangle(iPosX + 12 + index * xLevelOffset, iPosY, ySpacing, ySpacing);

            for (int x = 0; x < 3; x++)
            {
                // Three header icons, one per column, 68 pixels apart and 65 pixels above the row.
                Rectangle ccDest = new Rectangle(iPosX + x * xLevelOffset, iPosY - 65, 64, 64);
                sb.Draw(GameStateManagement.ScreenManager.colMan.ccTexs[x], ccDest, c);
            }

            int level = 0;
            foreach (Award awd in cup.Awards)
            {
                Rectangle dest = new Rectangle(iPosX + 12 + xLevelOffset * level, pointDest.Y, ySpacing, ySpacing);
                if (awd != Award.None)
                {
                    // Award.None is skipped. Any other award indexes the awards array one below
                    // its enum value.
                    sb.Draw(GameStateManagement.ScreenManager.colMan.awards[(int)awd - 1], dest, c);
                }

                level++;
            }
        }

        public static void DrawAll(Vector2 pos, SpriteBatch sb, Color c)
        {

            Color grayed = Color.White.NewWithAlpha((byte)((int)c.A * 0.5f));

            int iPosX = (int)pos.X + 80;
            int iPosY = (int)pos.Y + 22;
            int ySpacing = 40;
            int xLevelOffset = 68;

            int index = 1;

            foreach (Cup cup in GameStateManagement.ScreenManager.colMan.options.Tracks.RaceCups)
            {
                string str = cup.Name;
                Vector2 textSize = GameStateManagement.ScreenManager.Font.MeasureString(str);

                // Names start at row index 1 and award rows at index 0. Cup k's name therefore
                // ends at iPosY + (k+1)×40, the bottom edge of its award row.
                Vector2 title = new Vector2(iPosX - 4 - textSize.X, iPosY + index * ySpacing - textSize.Y);
                sb.DrawString(GameStateManagement.ScreenManager.Font, str, title, grayed);
                index++;
            }

            for (int x = 0; x < 3; x++)
            {
                Rectangle ccDest = new Rectangle(iPosX + x * xLevelOffset + 20, iPosY - 100, 100, 100);
                sb.Draw(GameStateManagement.ScreenManager.colMan.ccTexs[x], ccDest, c);

            }

            index = 0;
            foreach (Cup cup in GameStateManagement.ScreenManager.colMan.options.Tracks.RaceCups)
            {
                Rectangle pointDest = new Rectangle(iPosX + 12, iPosY + index * ySpacing, ySpacing, ySpacing);
                int level = 0;
                foreach (Award awd in cup.Awards)
                {
                    Rectangle dest = new Rectangle(pointDest.X + xLevelOffset * level, pointDest.Y, ySpacing, ySpacing);
                    if (awd != Award.None)
                    {
                        sb.Draw(GameStateManagement.ScreenManager.colMan.awards[(int)awd - 1], dest, c);
                    }
                    // The lock is drawn after the award in the same slot, so it lies on top of any
                    // award there.
                    if (GameStateManagement.ScreenManager.colMan.options.AwardLocked(index, level))
                    {
                        sb.Draw(GameStateManagement.ScreenManager.colMan.trialLockTex, dest, c);
                    }
                    level++;
                }
                index++;
            }

        }

    }
}
