/*
 * Drops award images onto three podium columns for human players. Each column starts at a random
 * height above the screen and falls with growing speed until it reaches its resting height, then
 * plays DropAward once. Column i shows award Awards[i] above galdalors[2 - Awards[i]]. Update
 * moves the images and Draw renders them at the same positions.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DrasaZo
{
    public class PodiumAwards
    {
        int[] Y = new int[3];
        int[] Vel = new int[3];
        /// <summary>
        /// Per-column resting heights above the reference line.
        /// </summary>
        int[] AwardOffsets = new int[] {80,160,110};
        /// <summary>
        /// Maps a column to an award index; galdalors are taken as 2 - award, so this code assumes
        /// exactly three galdalors.
        /// </summary>
        int[] Awards = new int[] { 0, 2, 1 };

        public PodiumAwards()
        {
            Random rnd = new Random();
            for (int i = 0; i < 3; i++)
            {
                // Start Y is -399 to -200, and start speed is 0 to 9.
                Y[i] = -200 - rnd.Next(200);
                Vel[i] = rnd.Next(10);
            }
        }

        public void Draw(SpriteBatch sBatch, Color c, DancingGaldalor[] galdalors)
        {
            Viewport Vi;
            Vi = GameStateManagement.ScreenManager.colMan.device.Viewport;

            Vector2 pos = new Vector2(Vi.Width / 2, Vi.Height / 2 + 260);

            int w = 220;
            // Columns start 330 left of the centre, 220 apart; Y is then zeroed so that only Y[i]
            // sets the height.
            Vector2 drawPos = pos - new Vector2(3 * w / 2, 100);
            drawPos.Y = 0;

            for (int i = 0; i < galdalors.Length; i++)
            {
                // Column 0 shows award 0 for galdalors[2], column 1 shows award 2 for
                // galdalors[0], and column 2 shows award 1 for galdalors[1].
                DancingGaldalor dd = galdalors[2 - Awards[i]];
                if (dd.player != null && dd.player.controlType.IsHuman == true)
                {
                    sBatch.Draw(GameStateManagement.ScreenManager.colMan.awards[Awards[i]], drawPos + new Vector2(w * i, Y[i]), c);
                }
            }
        }

        internal void Update(float deltaTime, DancingGaldalor[] galdalors)
        {
            Viewport Vi;
            Vi = GameStateManagement.ScreenManager.colMan.device.Viewport;

            int y = Vi.Height / 2 + 260;

            int YREF = y - 100;

            for (int i = 0; i < galdalors.Length; i++)
            {
                DancingGaldalor dd = galdalors[2 - Awards[i]];
                if (dd.player != null && dd.player.controlType.IsHuman == true)
                {
                    // A Vel of -1 marks a landed award, so it stops moving and the sound plays
                    // only once.
                    if (Vel[i] > -1)
                    {
                        // Speed grows by one per Update call, whatever deltaTime is.
                        Vel[i]++;
                        Y[i] += Vel[i];
                        // For a 720-high viewport, YREF is 520, so column 0 rests at 440.
                        int YPOS = YREF - AwardOffsets[i];
                        if (Y[i] > YPOS)
                        {
                            Y[i] = YPOS;
                            Vel[i] = -1;
                            GameStateManagement.ScreenManager.colMan.audioManager.soundBank.PlayCue("DropAward");
                        }
                    }
                }
            }
        }

    }
}
