/*
 * Builds and animates the race results screen. Init lays out one ResultTableLine per player in
 * vertical order, with columns placed relative to the viewport centre; later calls re-target the
 * existing lines. Update eases the heading, the lines and the party-control marker toward their
 * targets and counts down each line's pop timers. Draw renders the heading, row backgrounds,
 * portraits, line text and award icons. Awards wait in RaceAwards and are moved onto rows one at a
 * time by PushAward, while SortByCompPoints folds race points into competition totals and reorders
 * the rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameStateManagement;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;

namespace DrasaZo
{
    /// <summary>
    /// Pairs a player with an award type while the award waits in RaceAwards for PushAward.
    /// </summary>
    public struct ResultAward
    {
        public PlayerObject Player;
        public PlayerAwardType Type;

        public ResultAward(PlayerObject player, PlayerAwardType type)
        {
            Player = player;
            Type = type;
        }
    }

    public class ResultsTable
    {

        Viewport vp;

        /// <summary>
        /// Horizontal centre of the viewport, set by a full Init; every column offset below is
        /// measured from it.
        /// </summary>
        public static int middle;
        public static string[] positions = { "1st", "2nd", "3rd", "4th", "5th", "6th", "7th", "8th", "DNF" };

        /// <summary>
        /// These initialisers run while middle is still 0, so the column positions only match the
        /// screen after a full Init recomputes them from the viewport width.
        /// </summary>
        public static int positionX = middle - 450;
        public static int playerPicX = middle - 405;
        public static int nameX = middle - 330;
        public static int pointsX = middle - 80;
        public static int colourDotX = middle - 5;
        public static int colourX = middle + 40;
        public static int penaltyX = middle + 90;
        public static int penaltyTextX = middle + 120;
        public static int coinX = middle + 190;
        public static int coinTextX = middle + 220;
        public static int awardX = middle + 305;
        int lineHeight = 60;

        public int top;
        public float headingPosition = 0f;
        public ResultTableLine[] lines;
        private PlayerObject[] players;

        public Texture2D table;
        public Texture2D hasControlTexture;
        public Texture2D ResultLine;

        private PlayerAwards _awards = new PlayerAwards();

        public PlayerObject Colourist = null;
        public bool ColouristPlayed = false;
        public PlayerObject Last = null;
        public bool LastPlayed = false;

        public List<ResultAward> RaceAwards = new List<ResultAward>();

        Vector2 topLeft;

        /// <summary>
        /// Current reveal stage. Lines receive it when drawing, and colour dots appear only once it
        /// is past Intro.
        /// </summary>
        public DisplayStep step = DisplayStep.Intro;
        public int colourCount = 0;

        Vector2 partyControlPos = Vector2.Zero;
        Vector2 targetPartyControlPos = Vector2.Zero;

        public List<string> roundTypes = new List<string>();

        public void LoadContent(ContentManager content)
        {
            hasControlTexture = content.Load<Texture2D>("Content/PlayerSelect/HasControl");
            // Players are ordered by lap position here; Init replaces this array with the list it
            // is given.
            players = ScreenManager.colMan.players.InGamePlayers.OrderBy(p => p.lapPosition).ToArray();
            table = content.Load<Texture2D>("Content/Misc/RoundResultsTable");
            ResultLine = content.Load<Texture2D>("Content/Img/ResultLine");
            _awards.LoadContent(content);
        }

        /// <summary>
        /// Each section uses its own Begin/End pair, drawn in order: party marker, heading
        /// background, then everything else in one batch. Later sections therefore draw over
        /// earlier ones.
        /// </summary>
        public void Draw(SpriteBatch sBatch, Color c, Color sc)
        {
            // draw party result if appropriate
            if (ScreenManager.colMan.options.GameLoopType == GameLoopType.Party)
            {
                sBatch.Begin();
                DrawPartyControl(sBatch, c);
                sBatch.End();
            }

            int headingOffset = DrawHeadingBackground(sBatch, ref c);

            sBatch.Begin();

            var fontSmall = ScreenManager.fontSmall;
            sBatch.DrawStringCentreAligned(fontSmall, "Position", new Vector2(positionX + 20, headingOffset), 0, c, sc);
            sBatch.DrawStringCentreAligned(fontSmall, "Player", new Vector2(nameX + 30, headingOffset), 0, c, sc);
            sBatch.DrawStringCentreAligned(fontSmall, "Points", new Vector2(pointsX + 20, headingOffset), 0, c, sc);
            sBatch.DrawStringCentreAligned(fontSmall, "Colors", new Vector2(colourX - 7, headingOffset), 0, c, sc);
            if (ScreenManager.colMan.options.PenaltiesEnabled)
            {
                sBatch.DrawStringCentreAligned(fontSmall, "Penalties", new Vector2(penaltyTextX + 20, headingOffset), 0, c, sc);
            }
            sBatch.DrawStringCentreAligned(fontSmall, "Awards", new Vector2(awardX, headingOffset), 0, c, sc);

            #region background lines
            foreach (ResultTableLine l in lines)
            {
                // Centres the row texture on middle, shifted by the line's current sliding X.
                Vector2 pos = new Vector2(l.Pos.X + middle - ResultLine.Width / 2, l.Pos.Y);
                sBatch.Draw(ResultLine, pos, c);
            }

            DrawPlayerCharacters(sBatch, ref c);
            #endregion

            #region colored result info text
            foreach (ResultTableLine l in lines)
            {
                // Runs after the row backgrounds and portraits so that the text lands on top of
                // them.
                l.Draw(sBatch, ref c, ref sc, step, colourCount);
            }
            #endregion

            //draw awards
            _awards.Draw(sBatch, ref c);
                
            sBatch.End();
        }

        /// <summary>
        /// Draws each row's portrait at 100 pixels tall with its aspect ratio kept. After Intro it
        /// also draws a colour dot in the player's colour, using the batch alpha. Returns the
        /// number of rows drawn.
        /// </summary>
        private int DrawPlayerCharacters(SpriteBatch sBatch, ref Color c)
        {
            int offset = 0;
            offset = 0;
            foreach (ResultTableLine l in lines)
            {
                Color col = l.Player.Colour.NewWithAlpha(c.A);

                // A head index below the heads model count uses the matching splash texture; any
                // other index falls back to the player's avatar picture.
                var head = l.Player.headIndex < ScreenManager.colMan.heads.typeCount ? ScreenManager.colMan.players.splashTexs[l.Player.headIndex] : l.Player.AvatarSplash;
                
                // Example: a 150-wide, 200-tall image gives scale 0.5 and width 75, so it is
                // shifted right by (100 - 75) / 2 = 12 to centre it in a 100-pixel slot, then left
                // by 10.
                var scale = 100f / head.Height;

                var width = (int)(head.Width * scale);

                Rectangle destRect = new Rectangle()
                {
                    X = playerPicX + (int)l.Pos.X + (100 - width) / 2 - 10,
                    Y = (int)l.Pos.Y - 50,
                    Height = 100,
                    Width = width
                };

                sBatch.Draw(head, destRect, c);

                if (step > DisplayStep.Intro)
                {
                    sBatch.Draw(ScreenManager.colMan.colourDotTex, new Vector2(colourDotX + (int)l.Pos.X, l.Pos.Y-2), col);
                }
                offset++;
            }
            return offset;
        }

        /// <summary>
        /// Draws the heading image centred horizontally at the current heading height and returns
        /// that height, which Draw uses for the column captions.
        /// </summary>
        private int DrawHeadingBackground(SpriteBatch sBatch, ref Color c)
        {
            int topOffset = (int)headingPosition;
            // background heading image

            sBatch.Begin();

            sBatch.Draw(table, new Vector2(middle - table.Width / 2, topOffset), c);

            sBatch.End();
            return topOffset;
        }
        internal void Update(float deltaTime)
        {
            // The heading moves 5*deltaTime of the remaining distance toward top each frame. From
            // -200 with top 100 at 60 fps, the first step is 300 / 12 = 25 pixels, and later steps
            // shrink, giving an ease-out.
            headingPosition = headingPosition - (headingPosition - top) * deltaTime * 5; //5 creates a soft curve

            foreach (ResultTableLine line in lines)
            {
                // Rows, and the party marker below, ease toward their targets in the same way, so
                // changing a Target is enough to animate a row.
                line.Pos = line.Pos - (line.Pos - line.Target) * deltaTime * 5;
                // Both pop timers count down to zero and are clamped there.
                line.PopPenaltiesTimer = line.PopPenaltiesTimer - deltaTime;

                if (line.PopPenaltiesTimer < 0f)
                {
                    line.PopPenaltiesTimer = 0f;
                }

                line.PopPointsTimer = line.PopPointsTimer - deltaTime;

                if (line.PopPointsTimer < 0f)
                {
                    line.PopPointsTimer = 0f;
                }
            }

            _awards.Update(deltaTime);

            partyControlPos = partyControlPos - (partyControlPos - targetPartyControlPos) * deltaTime * 5;
            
        }
        public void DrawPartyControl(SpriteBatch sBatch, Color c)
        {
            sBatch.Draw(hasControlTexture, partyControlPos, c);
        }

        /// <summary>
        /// Aims the marker just left of the player's row at the row's target Y, so it lines up once
        /// the row arrives. Does nothing before lines exist or when the player has no row.
        /// </summary>
        public void SetPlayerWithControl(PlayerObject player)
        {
            if (lines != null)
            {
                foreach (ResultTableLine l in lines)
                {
                    if (player == l.Player)
                    {
                        targetPartyControlPos = new Vector2(positionX - 60, l.Target.Y - 10f);
                    }
                }
            }
        }

        /// <summary>
        /// With fullInit, builds fresh lines from pList, recomputes every column from the viewport,
        /// and starts the rows off-screen left. Otherwise it reuses the existing lines: it first
        /// sends every row's target to x 2000, then pulls back the rows whose player is in pList
        /// and stacks them in pList order.
        /// </summary>
        internal void Init(PlayerObject[] pList, bool fullInit, bool showPartyResult)
        {
            players = pList;
            int count;

            if (fullInit)
            {
                lines = new ResultTableLine[players.Length];
                vp = ScreenManager.colMan.device.Viewport;
                middle = vp.Width / 2;

                positionX = middle - 450;
                playerPicX = middle - 405;
                nameX = middle - 330;
                pointsX = middle - 88;
                colourDotX = middle - 5;
                colourX = middle + 40;
                penaltyX = middle + 90;
                penaltyTextX = middle + 120;
                coinX = middle + 190;
                coinTextX = middle + 220;
                awardX = middle + 305;

                lineHeight = 70;

                // Centres nine rows vertically. With a 720-pixel-high viewport and lineHeight 70,
                // top = (720 - 630) / 2 = 45.
                top = (vp.Height - (lineHeight * 9)) / 2;

                headingPosition = -200;
                count = 1;

                foreach (PlayerObject p in players)
                {
                    lines[count - 1] = new ResultTableLine()
                    {
                        Player = p
                    };
                    ResultTableLine l = lines[count - 1];
                    // The points text is the competition total, followed by the race's points in
                    // brackets when they are positive; for example, 12 and 3 give "12 (+3)".
                    l.Init(l.Player.stats.compRacePoints + (l.Player.stats.racePoints > 0 ? " (+" + l.Player.stats.racePoints + ")" : ""));

                    // lapPosition indexes positions, so it must be between 0 and 8; index 8 shows
                    // DNF.
                    l.Position = positions[p.lapPosition];
                    // Row n, counted from 1, targets top + n*lineHeight, so the first row sits one
                    // line below top.
                    l.Target = new Vector2(0f, top + (count * lineHeight));
                    // Start X is staggered by row: the first row starts at -1300 and the eighth at
                    // -600.
                    l.Pos = new Vector2(-500 - ((9 - count) * 100), l.Target.Y);
                    count++;
                }

                // The marker starts off-screen at the top left and eases toward the controlling
                // player's row.
                partyControlPos = new Vector2(-200f,-200f);
                SetPlayerWithControl(ScreenManager.colMan.options.PlayerWithControl);
            }
            else
            {
                foreach (ResultTableLine l in lines)
                {
                    // Rows whose player is not in pList keep this target and slide off to the
                    // right.
                    l.Target.X = 2000;
                }

                count = 1;

                // for each player - 
                foreach (PlayerObject p in players)
                {
                    // get result line for this player
                    ResultTableLine line = lines.Where(l => l.Player == p).FirstOrDefault();
                    if (line != null)
                    {
                        //change to display comp position
                        if (showPartyResult)
                        {
                            // Party results show each player's competition standing; otherwise the
                            // row shows the race lap position.
                            line.Position = positions[p.stats.CompPosition];
                        }
                        else
                        {
                            line.Position = positions[p.lapPosition];
                        }
                        // Rebuilds the text from the updated total alone, without the bracketed
                        // race points.
                        line.Init(line.Player.stats.compRacePoints.ToString());
                        line.Target.X = 0f;
                        line.Target.Y = top + (count * lineHeight);
                        count++;
                    }
                }
            }
        }

        /// <summary>
        /// Adds each in-game player's race points into their competition total. It then ranks party
        /// players by that total, with the highest getting CompPosition 0, re-targets the rows in
        /// that order, and moves placed award icons with their rows. Every call adds racePoints
        /// again.
        /// </summary>
        public void SortByCompPoints()
        {
            PlayerObject[] pList = ScreenManager.colMan.players.InGamePlayers.OrderBy(p => p.stats.LastRacePosition).ToArray();
            foreach (PlayerObject p in pList)
            {
                p.stats.compRacePoints = p.stats.compRacePoints + p.stats.racePoints;
            }

            PlayerObject[] pComp = ScreenManager.colMan.players.InPartyPlayers.OrderByDescending(p => p.stats.compRacePoints).ToArray();
            int i = 0;
            foreach (PlayerObject p in pComp)
            {
                p.stats.CompPosition = i;
                i++;
            }

            // A full build happens only when no lines exist yet; otherwise the existing rows are
            // re-targeted to show competition positions.
            ScreenManager.colMan.resultsTable.Init(pComp, ScreenManager.colMan.resultsTable.lines == null, true);
            _awards.UpdateTargets();
        }

        /// <summary>
        /// Clears the stage, the displayed icons and the played flags, but leaves RaceAwards,
        /// Colourist and Last as they are.
        /// </summary>
        public void Reset()
        {
            step = DisplayStep.Intro;
            _awards.Reset();
            ColouristPlayed = false;
            LastPlayed = false;
        }

        public void AddAward(PlayerObject player, PlayerAwardType type)
        {
            RaceAwards.Add(new ResultAward(player, type));
        }

        /// <summary>
        /// Awards are taken first in, first out, one per call. First throws when no row belongs to
        /// the award's player, so every queued player must have a row.
        /// </summary>
        public void PushAward()
        {
            if (RaceAwards.Count > 0)
            {
                PlayerAwardType t = RaceAwards.First().Type;
                ResultTableLine l = lines.First(l2 => l2.Player == RaceAwards.First().Player);
                if (l != null)
                {
                    _awards.Add(l, t);
                }
                RaceAwards.Remove(RaceAwards.First());
            }
        }

        /// <summary>
        /// ColouristPlayed is set whenever a colourist exists, even if that player has no row.
        /// </summary>
        public void PushColourist()
        {
            if (Colourist != null)
            {
                ColouristPlayed = true;

                var l = lines.FirstOrDefault(l1 => l1.Player == Colourist);
                if (l != null)
                {
                    _awards.Add(l, PlayerAwardType.Colourist);
                }
            }
        }

        /// <summary>
        /// Does nothing when penalties are disabled, which leaves LastPlayed false.
        /// </summary>
        public void PushLast()
        {
            if (ScreenManager.colMan.options.PenaltiesEnabled)
            {
                if (Last != null)
                {
                    LastPlayed = true;

                    var l = lines.FirstOrDefault(l1 => l1.Player == Last);
                    if (l != null)
                    {
                        _awards.Add(l, PlayerAwardType.Last);
                    }
                }
            }
        }
    }

}
