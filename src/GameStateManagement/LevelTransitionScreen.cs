/*
 * Shows the post-race results as a popup and then decides what comes next. The constructor
 * captures the highest colour total, orders the players by lap position for the results table and
 * the dancing characters, and starts the crowd cue. Update then walks results.step through Intro,
 * ColourCount, Penalties, Awards, Shuffle and Continue, timed by tickCount. Input can skip some
 * earlier steps, and only the Continue step leads to Continue, which picks the next screen, stops
 * the crowd cue and exits.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DrasaZo;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;

namespace GameStateManagement
{
    class LevelTransitionScreen : GameScreen
    {
        ContentManager content;

        ResultsTable results;

        Cue cheering;

        /// <summary>
        /// colourTickCount paces the colour count in steps of 0.2 seconds; maxColours is the
        /// highest totalColours among in-game players, where the count stops.
        /// </summary>
        float colourTickCount = 0;
        int maxColours = 0;

        public LevelTransitionScreen()
        {
            TransitionOnTime = TimeSpan.FromSeconds(1.0);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);

            // There must be at least one in-game player, since Max throws on an empty sequence.
            maxColours = GameStateManagement.ScreenManager.colMan.players.InGamePlayers.Max(p => p.stats.totalColours);

            ShowsLogo = false;

            BackMode = BackgroundMode.Checker;

            GameStateManagement.ScreenManager.colMan.PartyHUD.RemindPlayerWithControl();

            IsPopup = true;

            results = GameStateManagement.ScreenManager.colMan.resultsTable;

            // Players are sorted by ascending lapPosition before being handed to the table and the
            // dancers.
            PlayerObject[] players = GameStateManagement.ScreenManager.colMan.players.InGamePlayers.OrderBy(p => p.lapPosition).ToArray();

            results.Init(players, true, false);
            GameStateManagement.ScreenManager.colMan.DancingGaldalors.SetPlayers(players, false);

            // The crowd cue is kept in a field so Continue can stop it.
            cheering = GameStateManagement.ScreenManager.colMan.audioManager.soundBank.GetCue("PodiumRace");

            cheering.Play();
        }

        public override void LoadGraphicsContent(bool loadAllContent)
        {
            // The content manager is created only on the first load.
            if (content == null)
                content = new ContentManager(this.ScreenManager.Game.Services);

            GameStateManagement.ScreenManager.colMan.worldLightPosition = new Vector4(0, -10, 10, 1);

            // StartMenuMusic also stops any track music that is still playing.
            GameStateManagement.ScreenManager.colMan.audioManager.StartMenuMusic();
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            if (IsActive)
            {
                float seconds = (float)gameTime.ElapsedGameTime.TotalSeconds;
                tickCount += seconds;

                GameStateManagement.ScreenManager.colMan.DancingGaldalors.Update(seconds);

                switch (results.step)
                {
                    case DisplayStep.Intro:
                        // After 3 seconds of intro, the count starts with one ColourCount cue at
                        // pitch 0.5.
                        if (tickCount > 3)
                        {
                            results.step = DisplayStep.ColourCount;
                            Cue cue = GameStateManagement.ScreenManager.colMan.audioManager.soundBank.GetCue("ColourCount");
                            cue.SetVariable("Pitch", 0.5f);
                            cue.Play();
                            tickCount = 0;
                        }
                        break;
                    case DisplayStep.ColourCount:
                        // Once the count reaches maxColours, the screen waits 1 second. It then
                        // shows the colourist once if there is one, and afterwards moves to
                        // Penalties when they are enabled or straight to Awards.
                        if (results.colourCount >= maxColours)
                        {
                            if (tickCount > 1)
                            {
                                if ((results.Colourist != null) &&
                                    (!results.ColouristPlayed))
                                {
                                    results.PushColourist();
                                }
                                else
                                {
                                    if (GameStateManagement.ScreenManager.colMan.options.PenaltiesEnabled)
                                    {
                                        results.step = DisplayStep.Penalties;
                                    }
                                    else
                                    {
                                        results.step = DisplayStep.Awards;
                                    }
                                }
                                tickCount = 0;
                            }
                        }
                        else
                        {
                            // Every 0.2 seconds the count rises by one and a cue plays at pitch
                            // count / maxColours. With maxColours 10 the pitches run from 0.1 to
                            // 0.9; reaching 10 plays no cue but restarts tickCount for the
                            // 1-second wait above.
                            colourTickCount += seconds;
                            if (colourTickCount > .2f)
                            {
                                colourTickCount = 0;
                                results.colourCount++;
                                if (results.colourCount < maxColours)
                                {
                                    Cue cue = GameStateManagement.ScreenManager.colMan.audioManager.soundBank.GetCue("ColourCount");
                                    cue.SetVariable("Pitch", (float)results.colourCount / (float)maxColours);
                                    cue.Play();
                                }
                                else
                                {
                                    tickCount = 0;
                                }
                            }
                        }
                        break;
                    case DisplayStep.Penalties:
                        // One second per step: results.Last is pushed once if it is set, and then
                        // Awards follows.
                        if (tickCount > 1)
                        {
                            if (results.Last != null && !results.LastPlayed)
                            {
                                results.PushLast();
                            }
                            else
                            {
                                results.step = DisplayStep.Awards;
                            }
                            tickCount = 0;
                        }
                        break;
                    case DisplayStep.Awards:
                        if (tickCount > 1)
                        {
                            // One award is pushed per second while RaceAwards has entries. Once it
                            // is empty, the table is sorted with SortByCompPoints, control passes
                            // to the next human and Shuffle begins.
                            if (results.RaceAwards.Count == 0)
                            {
                                results.SortByCompPoints();
                                PassOnPlayerControl();
                                results.step = DisplayStep.Shuffle;
                            }
                            else
                            {
                                results.PushAward();
                            }
                            tickCount = 0;
                        }
                        break;
                    case DisplayStep.Shuffle:
                        // Shuffle holds for 2 seconds before the Continue step accepts input.
                        if (tickCount > 2)
                        {
                            results.step = DisplayStep.Continue;
                            tickCount = 0;
                        }
                        break;
                    case DisplayStep.Continue:
                        break;
                    default:
                        break;
                }
                // The table animates only after the transition on has finished.
                if (TransitionPosition == 0)
                {
                    results.Update(seconds);
                }
            }
        }

        public override void HandleInput(InputState input)
        {
            if (input == null)
                throw new ArgumentNullException("input");

            if (input.PauseGame)
            {
                this.ScreenManager.AddScreen(new PauseMenuScreen());
            }

            // Start, select or cancel skip ahead. From ColourCount the count jumps straight to
            // maxColours, Awards and Shuffle cannot be skipped, and the Continue step moves on.
            if (input.StartGame || input.MenuSelect || input.MenuCancel)
            {
                switch (results.step)
                {
                    case DisplayStep.Intro:
                        // Skipping the intro this way plays no pitch-0.5 cue, unlike the timed
                        // path.
                        results.step = DisplayStep.ColourCount;
                        break;
                    case DisplayStep.ColourCount:
                        if (GameStateManagement.ScreenManager.colMan.options.PenaltiesEnabled)
                        {
                            results.step = DisplayStep.Penalties;
                        }
                        else
                        {
                            results.step = DisplayStep.Awards;
                        }
                        results.colourCount = maxColours;
                        break;
                    case DisplayStep.Penalties:
                        results.step = DisplayStep.Awards;
                        break;
                    case DisplayStep.Awards:
                        break;
                    case DisplayStep.Shuffle:
                        break;
                    case DisplayStep.Continue:
                        Continue();
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Does nothing; cancel input is handled in HandleInput instead.
        /// </summary>
        protected override void OnCancel()
        {
        }

        /// <summary>
        /// Winner-takes-it-all mode goes straight to the party finish. Otherwise race stats are
        /// cleared and the checks run in order: after the last party round the party finishes; a
        /// winner-takes-it-all final is offered when it is enabled, the round is the last party
        /// round or the fourth level outside party mode, and the leader is clear; party mode
        /// returns to the mode menu; any other loop loads the next level.
        /// </summary>
        void Continue()
        {
            GameStateManagement.ScreenManager.colMan.audioManager.soundBank.PlayCue("MenuMove");

            if (GameStateManagement.ScreenManager.colMan.options.WinnerTakesItAll)
            {
                this.ScreenManager.AddScreen(new PartyFinishScreen());
            }
            else
            {
                foreach (var player in GameStateManagement.ScreenManager.colMan.players.InGamePlayers)
                {
                    player.stats.ClearRaceStats();
                }

                if (GameStateManagement.ScreenManager.colMan.options.PartyRoundCount > GameStateManagement.ScreenManager.colMan.options.MaxPartyRoundCount)
                {
                    this.ScreenManager.AddScreen(new PartyFinishScreen());
                }
                else
                {
                    var options = GameStateManagement.ScreenManager.colMan.options;
                    if ((options.WinnerTakesItAllEnabled) &&
                        (((options.GameLoopType == GameLoopType.Party) && (options.PartyRoundCount == options.MaxPartyRoundCount)) ||
                        ((options.GameLoopType != GameLoopType.Party) && (options.LevelCount == 4))) &&
                        FirstPlayerHasInsurmountableLead())
                    {
                        this.ScreenManager.AddScreen(new WinnerTakesItAllScreen());
                    }
                    else if (GameStateManagement.ScreenManager.colMan.options.GameLoopType == GameLoopType.Party)
                    {
                        this.ScreenManager.AddScreen(new ModeMenuScreen());
                    }
                    else
                    {
                        GameStateManagement.ScreenManager.colMan.options.SelectNextLevel();
                        // SelectNextLevel runs first so the loading screen gets the new level's
                        // name and events.
                        LoadingScreen.Load(() => options.PreloadEvent(), () => options.StartEvent(), true, true, options.CurrentLevel.Name);
                    }
                }
            }
            // Whichever branch was taken, the crowd cue is stopped and the screen exits.
            cheering.Stop(AudioStopOptions.AsAuthored);
            ExitScreen();
        }


        public override void Draw(GameTime gameTime)
        {
            byte fade = TransitionAlpha;
            Color color = Color.White.NewWithAlpha(fade);

            results.Draw(this.ScreenManager.SpriteBatch, color, ShadowColour);

            // The dancers draw into a 300 by 160 viewport to the left of the table's positionX and
            // 50 below its top, cropped to the current viewport. For example, positionX 600 and
            // top 100 give a box at 350, 150. The previous viewport is restored before the base
            // draw.
            var prevViewport = GameStateManagement.ScreenManager.colMan.device.Viewport;
            int tableTop = GameStateManagement.ScreenManager.colMan.resultsTable.top;
            int w = 300;
            int h = 160;
            var rect = new Rectangle(ResultsTable.positionX - w + 50, tableTop + 50, w, h).Crop(prevViewport.Bounds);
            GameStateManagement.ScreenManager.colMan.device.Viewport = new Viewport(rect);
            GameStateManagement.ScreenManager.colMan.DancingGaldalors.Draw(this.ScreenManager.SpriteBatch, color);
            GameStateManagement.ScreenManager.colMan.device.Viewport = prevViewport;
            base.Draw(gameTime);
        }

        /// <summary>
        /// Hands control to the next human in party order, wrapping around: with three humans and
        /// control at index 2, index 3 is past the end and control goes to index 0. Does nothing
        /// when no one holds control, and the current holder must be in InPartyHumanPlayers for the
        /// search to end.
        /// </summary>
        static void PassOnPlayerControl()
        {
            if (GameStateManagement.ScreenManager.colMan.options.PlayerWithControl == null) return;
            int playerIndex = 0;
            while (GameStateManagement.ScreenManager.colMan.players.InPartyHumanPlayers[playerIndex] != GameStateManagement.ScreenManager.colMan.options.PlayerWithControl)
            {
                playerIndex++;
            }
            playerIndex++;
            if (playerIndex >= GameStateManagement.ScreenManager.colMan.players.InPartyHumanPlayers.Length)
            {
                playerIndex = 0;
            }
            GameStateManagement.ScreenManager.colMan.options.PlayerWithControl = GameStateManagement.ScreenManager.colMan.players.InPartyHumanPlayers[playerIndex];
            GameStateManagement.ScreenManager.colMan.resultsTable.SetPlayerWithControl(GameStateManagement.ScreenManager.colMan.options.PlayerWithControl);
        }

        /// <summary>
        /// True only with at least two humans and a top Total that beats the second by more than 2:
        /// totals of 9 and 6 give a lead of 3 and true, while 8 and 6 give false.
        /// </summary>
        private bool FirstPlayerHasInsurmountableLead()
        {
            var ordered = GameStateManagement.ScreenManager.colMan.players.InPartyHumanPlayers.OrderByDescending(p => p.PartyPoints.Total).ToArray();
            if (ordered.Length < 2)
            {
                return false;
            }

            int lead = ordered[0].PartyPoints.Total - ordered[1].PartyPoints.Total;
            return lead > 2;
        }

    }
}
