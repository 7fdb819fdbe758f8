using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameStateManagement;

namespace DrasaZo
{
    /// <summary>
    /// One row of the results table: a player's position, name, points, painted colours and
    /// penalties. Pos eases towards Target (ResultsTable.Update); the pop timers briefly enlarge
    /// the points or the penalties when an award lands on the row.
    /// </summary>
    public class ResultTableLine
    {
        const float PopTime = 0.5f;

        public PlayerObject Player;
        public Vector2 Pos;
        public Vector2 Target;
        public string Position = "";
        public float PopPenaltiesTimer;
        public float PopPointsTimer;

        string _points = "";

        /// <summary>
        /// Sets the points text.
        /// </summary>
        public void Init(string text)
        {
            _points = text;
        }

        /// <summary>
        /// The Last badge has landed: the penalties pop.
        /// </summary>
        public void PopPenalties()
        {
            PopPenaltiesTimer = PopTime;
        }

        /// <summary>
        /// An award badge has landed: the points pop.
        /// </summary>
        public void PopPoints()
        {
            PopPointsTimer = PopTime;
        }

        public void Draw(SpriteBatch sBatch, ref Color c, ref Color sc, DisplayStep step, int colourCount)
        {
            SpriteFont font = ScreenManager.Font;
            float y = Pos.Y;

            sBatch.DrawStringCentreAligned(font, Position, new Vector2(ResultsTable.positionX + 20 + Pos.X, y), 1f, c, sc);
            sBatch.DrawString(font, Player.Name, new Vector2(ResultsTable.nameX + Pos.X, y - font.LineSpacing / 2), c, sc);
            sBatch.DrawStringCentreAligned(font, _points, new Vector2(ResultsTable.pointsX + 20 + Pos.X, y), 1f + PopPointsTimer, c, sc);

            // The colours count up with the table's counter, then stay at the player's total.
            if (step != DisplayStep.Intro)
            {
                int colours = step == DisplayStep.ColourCount && colourCount < Player.stats.totalColours ? colourCount : Player.stats.totalColours;
                sBatch.DrawStringCentreAligned(font, colours.ToString(), new Vector2(ResultsTable.colourX + Pos.X, y), 1f, c, sc);
            }

            if (ScreenManager.colMan.options.PenaltiesEnabled)
            {
                Texture2D penaltyTex = ScreenManager.colMan.PartyHUD.penaltyTex;
                float scale = 32f / penaltyTex.Height;
                sBatch.Draw(penaltyTex, new Vector2(ResultsTable.penaltyX + Pos.X, y), null, c, 0f, new Vector2(penaltyTex.Width / 2, penaltyTex.Height / 2), scale, SpriteEffects.None, 0f);
                sBatch.DrawStringCentreAligned(font, Player.stats.penaltyCount.ToString(), new Vector2(ResultsTable.penaltyTextX + 20 + Pos.X, y), 1f + PopPenaltiesTimer, c, sc);
            }
        }
    }
}
