/*
 * Draws one viewport's race HUD from the shared ScreenManager.colMan state. It also keeps, for
 * each player slot, a timer that enlarges the lap counter briefly after the lap changes.
 * LoadContent must run before any drawing. StartRace resets the lap tracking when a race begins.
 * Update runs once a frame for every slot, whichever viewport is drawn. DrawScores then draws the
 * centred countdown, then the hearts and coins down the right edge and the position, lap and lap
 * times down the left edge of the safe area.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using GameStateManagement;

namespace DrasaZo
{
    /// <summary>
    /// The race HUD of one human player's viewport: the 3-2-1 countdown, hearts, race position,
    /// lap, lap times and coins.
    /// </summary>
    public class ScoreDisplay
    {
        const float LapPopTime = 1f;

        /// <summary>
        /// Race positions by index, 8 being DNF: the results table's names.
        /// </summary>
        public static string[] positions = ResultsTable.positions;

        public Texture2D heart;

        /// <summary>
        /// The countdown images "1", "2" and "3".
        /// </summary>
        public Texture2D[] startTextures;
        Texture2D goTexture;

        /// <summary>
        /// Indexed by player slot like colMan.players.objects: the last lapCount seen, and the
        /// seconds left of that slot's lap pop.
        /// </summary>
        int[] _lastLap = new int[PlayerCollection.MaxPlayers];
        float[] _lapPopTimers = new float[PlayerCollection.MaxPlayers];

        public void LoadContent(ContentManager content)
        {
            startTextures = new Texture2D[3];
            for (int i = 0; i < startTextures.Length; i++)
            {
                startTextures[i] = content.Load<Texture2D>("Content\\Img\\Count" + (i + 1));
            }
            goTexture = content.Load<Texture2D>("Content\\Img\\CountGo");
            heart = content.Load<Texture2D>("Content\\Img\\Heart");
        }

        public void StartRace()
        {
            for (int i = 0; i < _lastLap.Length; i++)
            {
                // A lapCount of 1 at the start therefore does not count as a new lap. Any other
                // starting value makes the next Update pop the counter once.
                _lastLap[i] = 1;
                _lapPopTimers[i] = 0f;
            }
        }

        /// <summary>
        /// A new lap makes that player's lap counter pop for a second.
        /// </summary>
        public void Update(float deltaTime)
        {
            for (int i = 0; i < _lapPopTimers.Length; i++)
            {
                PlayerObject player = ScreenManager.colMan.players.objects[i] as PlayerObject;
                // Slots holding no PlayerObject are skipped, but their timers still run down
                // below.
                if (player != null && player.lapCount != _lastLap[i])
                {
                    _lastLap[i] = player.lapCount;
                    _lapPopTimers[i] = LapPopTime;
                }
                // The timer can end just below zero; DrawScores clamps it with Max.
                if (_lapPopTimers[i] > 0f)
                    _lapPopTimers[i] -= deltaTime;
            }
        }

        public void DrawScores(int playerNumber, SpriteBatch spriteBatch, Rectangle safeRect, Rectangle rect, Color colour)
        {
            CollectionManager colMan = ScreenManager.colMan;
            PlayerObject player = colMan.players.objects[playerNumber] as PlayerObject;
            GameOptions options = colMan.options;
            Color shadow = Color.Black.NewWithAlpha(colour.A);
            SpriteFont font = ScreenManager.Font;

            // The countdown is centred in the whole viewport rect, while everything else keeps
            // inside safeRect.
            DrawCountdown(spriteBatch, rect, colour, colMan.levelTickCount, options.State);

            // Hearts left, from the top-right corner.
            int hearts = player.Car.HitPoints - player.movement.carDet.hitCount;
            for (int i = 0; i < hearts; i++)
            {
                // Heart i sits i + 1 heart widths left of the right edge. With 32-pixel hearts and
                // Right at 600, three hearts land at x 568, 536 and 504.
                spriteBatch.Draw(heart, new Vector2(safeRect.Right - (i + 1) * heart.Width, safeRect.Top), colour);
            }

            // Coins to spend in the shop, under the hearts.
            if (options.ItemsMode == ItemMode.Shop)
            {
                string coins = "$" + player.galdalorMeter;
                spriteBatch.DrawString(font, coins, new Vector2(safeRect.Right - font.MeasureString(coins).X, safeRect.Top + heart.Height), colour, shadow);
            }

            Vector2 pos = new Vector2(safeRect.Left, safeRect.Top + 48);
            if (options.GameType == GameType.Race || options.GameType == GameType.Drag)
            {
                spriteBatch.DrawString(font, positions[player.lapPosition], pos, colour, shadow);
                pos.Y += font.LineSpacing;
            }

            if (options.GameType == GameType.Race || options.GameType == GameType.TimeTrial)
            {
                string lap = options.GameType == GameType.TimeTrial
                    ? "Lap " + player.lapCount
                    : "Lap " + MathHelper.Min(player.lapCount, options.LapCount) + "/" + options.LapCount;
                // The scale falls from 1.5 right after a new lap to 1 when the timer runs out.
                // With half a second left it is 1.25.
                float scale = 1f + MathHelper.Max(_lapPopTimers[playerNumber], 0f) * 0.5f;
                spriteBatch.DrawString(font, lap, pos, colour, shadow, scale);
                // The step grows with the scale, so the lines below move down while the counter is
                // enlarged.
                pos.Y += font.LineSpacing * scale;

                SpriteFont lapFont = ScreenManager.fontLapTime;
                // The running time of the current lap comes first, then the strings of the laps
                // already done.
                spriteBatch.DrawString(lapFont, FormatTime(player.lapTime), pos, colour, shadow);
                pos.Y += lapFont.LineSpacing;
                foreach (string lapTime in player.LapTimeStrings)
                {
                    spriteBatch.DrawString(lapFont, lapTime, pos, colour, shadow);
                    pos.Y += lapFont.LineSpacing;
                }
            }
        }

        /// <summary>
        /// The countdown runs over the first four seconds of the level: "3", "2" and "1" in its
        /// second, third and fourth second, then "Go" for a second once the race has started.
        /// </summary>
        void DrawCountdown(SpriteBatch spriteBatch, Rectangle rect, Color colour, float levelTickCount, GameState state)
        {
            Texture2D tex = null;
            // Truncates to whole seconds. With levelTickCount 2.7, second is 2, index 3 - 2 = 1,
            // and the image "2" is drawn; second 1 picks "3" and second 3 picks "1".
            int second = (int)levelTickCount;
            if (state == GameState.PreRace && second >= 1 && second <= 3)
            {
                tex = startTextures[3 - second];
            }
            else if (state == GameState.Race && second == 4)
            {
                tex = goTexture;
            }

            if (tex != null)
            {
                // Integer division centres the image to the nearest pixel.
                spriteBatch.Draw(tex, new Vector2(rect.Center.X - tex.Width / 2, rect.Center.Y - tex.Height / 2), colour);
            }
        }

        static string FormatTime(float seconds)
        {
            // Example: 65.432 seconds gives 65432 ms, shown as "01:05:432". Minutes take more than
            // two digits past 99.
            int millis = (int)(seconds * 1000);
            return string.Format("{0:00}:{1:00}:{2:000}", millis / 60000, millis / 1000 % 60, millis % 1000);
        }
    }
}
