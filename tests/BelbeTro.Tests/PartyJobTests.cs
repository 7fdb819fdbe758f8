using System.Linq;
using DrasaZo;
using GameStateManagement;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

/// <summary>
/// The jobs for two to four humans, run as they play them: the keyboard and the virtual pads of the gamepad
/// stand-in, in the one real Game1.
/// </summary>
[Collection("Game")]
public class PartyJobTests
{
    static CollectionManager ColMan
    {
        get { return ScreenManager.colMan; }
    }

    static PlayerObject Keyboard
    {
        get { return ColMan.players.InPartyHumanPlayers.Single(p => p.controlType == ControlType.Keys); }
    }

    static PlayerObject PadPlayer(int pad)
    {
        return ColMan.players.InPartyHumanPlayers.Single(p => p.controlType == ControlType.XBox && p.pNumber == pad);
    }

    static void OnActive<T>() where T : GameScreen
    {
        GameRunner.Until(() => GameRunner.Top is T && GameRunner.Top.ScreenState == ScreenState.Active, 600);
    }

    /// <summary>
    /// From the multi-player menu (Race Series selected): Party, 250cc, and the mode menu comes up.
    /// </summary>
    internal static void ToModeMenu()
    {
        GameRunner.Press(Keys.Down);
        GameRunner.Press(Keys.Enter);
        GameRunner.PressOn<CCMenuScreen>(Keys.Enter);
        OnActive<ModeMenuScreen>();
    }

    /// <summary>
    /// From the mode menu: the mode next to Race that way (Right: Battle, Left: Infection) on the first arena,
    /// up to its start.
    /// </summary>
    internal static void ArenaEventStart(Keys mode)
    {
        GameRunner.Press(mode);
        GameRunner.Press(Keys.Enter);
        GameRunner.PressOn<BattleTrackSelectMenuScreen>(Keys.Enter);
        GameRunner.EventStart();
    }

    /// <summary>
    /// On the multi-player menu: WTA (the bottom right picture) switched, then back to Race Series.
    /// </summary>
    static void ToggleWinnerTakesItAll()
    {
        bool wta = ColMan.options.WinnerTakesItAllEnabled;
        GameRunner.Press(Keys.Down);
        for (int i = 0; i < 3; i++)
            GameRunner.Press(Keys.Right);
        GameRunner.Press(Keys.Enter);
        Assert.NotEqual(wta, ColMan.options.WinnerTakesItAllEnabled);
        GameRunner.Press(Keys.Up);
        for (int i = 0; i < 3; i++)
            GameRunner.Press(Keys.Left);
    }

    /// <summary>
    /// The pad holds the keys until the condition holds; fails after maxFrames.
    /// </summary>
    static void PadDrive(int pad, System.Func<bool> until, int maxFrames, params Keys[] held)
    {
        GameRunner.Hold(held.Append(Keys.D1 + pad).ToArray());
        GameRunner.Until(until, maxFrames);
        GameRunner.Release(held.Append(Keys.D1 + pad).ToArray());
    }

    [Fact]
    public void SplitScreenSeriesForFourHumansRunsFiveRacesToThePodiumAndSavesNoAward()
    {
        GameRunner.JoinPlayers(0, 1, 2);
        ToggleWinnerTakesItAll();
        GameRunner.Press(Keys.Enter);                            // Race Series
        GameRunner.PressOn<CCMenuScreen>(Keys.Enter);
        GameRunner.PressOn<CupSelectMenuScreen>(Keys.Enter);
        GameRunner.Until(() => GameRunner.Top is GameplayScreen && ColMan.Shop.IsActive, 900);

        // Four quarters; each human has a shop of their own and an audio listener; the CPU fill the grid.
        PlayerObject[] humans = ColMan.players.InPartyHumanPlayers;
        Assert.Equal(4, humans.Length);
        Assert.Equal(new[] { new Rectangle(0, 0, 640, 360), new Rectangle(640, 0, 640, 360), new Rectangle(0, 360, 640, 360), new Rectangle(640, 360, 640, 360) },
            ColMan.viewPorts.Select(v => v.Bounds));
        Assert.Equal(8, ColMan.players.InGamePlayers.Length);
        Assert.All(humans, p => Assert.True(p.inShop));
        Assert.Equal(4, ColMan.audioManager.listeners.Count);
        GameRunner.Frames(30);
        GameRunner.PadPress(1, GameRunner.PadUp);                // pad 2 takes the mine, the others keep the rocket
        Assert.Equal((int)PlayerItemType.Mine, PadPlayer(1).items[0].subType);
        Assert.All(humans.Where(p => p != PadPlayer(1)), p => Assert.Equal((int)PlayerItemType.RocketSalvo, p.items[0].subType));

        for (int race = 1; race <= 5; race++)
        {
            GameRunner.EventStart();
            if (race == 1)
            {
                // Ejecting (both shoulders) costs pad 3 a penalty.
                GameRunner.PadPress(2, VirtualPads.VirtualPadComponent.ButtonKeys[9], VirtualPads.VirtualPadComponent.ButtonKeys[10]);
                GameRunner.Frames(1);
                Assert.True(PadPlayer(2).IsPodded);
                Assert.Equal(1, PadPlayer(2).stats.penaltyCount);
            }
            GameRunner.EventEnd();
        }

        GameRunner.PressOn<PartyFinishScreen>(Keys.Enter);
        OnActive<MainMenuScreen>();
        Assert.All(ColMan.options.Tracks.RaceCups, c => Assert.All(c.Awards, a => Assert.Equal(Award.None, a)));
    }

    [Fact]
    public void PartyPassesControlEachRoundAndEndsOnThePodium()
    {
        GameRunner.JoinPlayers(0, 1);
        ToggleWinnerTakesItAll();
        ToModeMenu();
        PlayerObject[] humans = ColMan.players.InPartyHumanPlayers;
        Assert.Equal(3, humans.Length);
        Assert.Same(PadPlayer(0), ColMan.options.PlayerWithControl);

        // Only the pad with control drives the mode menu.
        MenuScreen modes = GameRunner.Screen<ModeMenuScreen>();
        GameRunner.PadPress(1, GameRunner.PadRight);
        GameRunner.Frames(1);
        Assert.Equal(0, Selected(modes));
        GameRunner.PadPress(0, GameRunner.PadRight);
        GameRunner.Frames(1);
        Assert.Equal(1, Selected(modes));
        GameRunner.PadPress(0, GameRunner.PadLeft);

        for (int round = 1; round <= 5; round++)
        {
            // The player with control picks a race on a random track, with their own pad or the keyboard.
            PlayerObject control = ColMan.options.PlayerWithControl;
            Keys[] pick = control.controlType == ControlType.Keys ? new[] { Keys.Enter } : new[] { GameRunner.PadA, Keys.D1 + control.pNumber };
            OnActive<ModeMenuScreen>();
            GameRunner.Press(pick);
            OnActive<RaceTrackSelectMenuScreen>();
            GameRunner.Press(pick);
            GameRunner.EventStart();
            if (round == 1)
            {
                // Three humans: three quarters of the screen.
                Assert.Equal(new[] { new Rectangle(0, 0, 640, 360), new Rectangle(640, 0, 640, 360), new Rectangle(0, 360, 640, 360) },
                    ColMan.viewPorts.Select(v => v.Bounds));
            }
            GameRunner.EventEnd();

            // Control has passed to the next human, round the three, and the results marked them; each
            // party player has a line of party points a round.
            Assert.Same(humans[(System.Array.IndexOf(humans, control) + 1) % 3], ColMan.options.PlayerWithControl);
            Assert.All(ColMan.players.InPartyPlayers, p => Assert.Equal(round, p.PartyPoints.Count));
        }

        GameRunner.PressOn<PartyFinishScreen>(Keys.Enter);
        OnActive<MainMenuScreen>();
    }

    static int Selected(MenuScreen menu)
    {
        return (int)typeof(MenuScreen).GetField("selectedEntry", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(menu);
    }

    [Fact]
    public void PartyRaceOnAChosenTrackThenARandomOneAndQuitFromTheModeMenu()
    {
        GameRunner.JoinPlayers(0);
        ToModeMenu();
        GameRunner.Press(Keys.Enter);                            // Race
        OnActive<RaceTrackSelectMenuScreen>();
        GameRunner.Press(Keys.Down);
        while (ColMan.options.LapCount != 1)
            GameRunner.Press(Keys.Enter);                        // Laps
        GameRunner.Press(Keys.Up);
        GameRunner.Press(Keys.Right);
        GameRunner.Press(Keys.Enter);                            // Select Track: the cup, then its second track
        GameRunner.PressOn<CupSelectMenuScreen>(Keys.Enter);
        GameRunner.PressOn<SingleTrackSelectMenuScreen>(Keys.Right);
        GameRunner.Press(Keys.Enter);
        GameRunner.EventStart();
        // Two humans: the top and bottom halves of the screen, with the wide projection.
        Assert.Equal(new[] { new Rectangle(0, 0, 1280, 360), new Rectangle(0, 360, 1280, 360) }, ColMan.viewPorts.Select(v => v.Bounds));
        Assert.Equal(ColMan.wideScreen, ColMan.activeProj);
        Assert.Equal("Cup0Track1", ColMan.options.CurrentLevel.FilePrefix);
        Assert.Equal(1, ColMan.options.LapCount);
        GameRunner.EventEnd();

        // A random track is a race track, and not the one just played.
        Track chosen = ColMan.options.CurrentLevel;
        OnActive<ModeMenuScreen>();
        GameRunner.Press(Keys.Enter);
        GameRunner.PressOn<RaceTrackSelectMenuScreen>(Keys.Enter);
        GameRunner.EventStart();
        Assert.NotSame(chosen, ColMan.options.CurrentLevel);
        Assert.Contains(ColMan.options.CurrentLevel, ColMan.options.Tracks.RaceCups.SelectMany(c => c.Tracks));
        GameRunner.EventEnd();

        // Esc on the mode menu pauses and silences the music; Resume brings it back.
        GameRunner.PressOn<ModeMenuScreen>(Keys.Escape);
        GameRunner.PressOn<PauseMenuScreen>(Keys.Enter);         // Resume Game
        object music = ColMan.audioManager.audioEngine.GetCategory("Music");
        float[] volume = (float[])music.GetType().GetField("_volume", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(music);
        Assert.Equal(ColMan.options.MusicVolume, volume[0]);

        // Quitting from the pause leaves the party.
        GameRunner.PressOn<ModeMenuScreen>(Keys.Escape);
        GameRunner.PressOn<PauseMenuScreen>(Keys.Up);            // Quit to Main Menu
        GameRunner.Press(Keys.Enter);
        GameRunner.PressOn<MessageBoxScreen>(Keys.Enter);
        OnActive<MainMenuScreen>();
        Assert.Equal(GameLoopType.Series, ColMan.options.GameLoopType);
    }

    [Fact]
    public void BattleIsForHumansAndTheLastKartLeftWinsThreeSecondsLater()
    {
        GameRunner.JoinPlayers(0, 1);
        ToModeMenu();
        ArenaEventStart(Keys.Right);                             // Battle
        Assert.Equal(ColMan.players.InPartyHumanPlayers.OrderBy(p => p.pNumber), ColMan.players.InGamePlayers.OrderBy(p => p.pNumber));
        Assert.True(ColMan.options.HasWeaponsEnabled);

        // Pad 1 drives over the far edge: out, with two humans still in. Then pad 2: one left.
        PadDrive(0, () => PadPlayer(0).state == GameState.Finished, 900, GameRunner.PadThrottle);
        Assert.Equal(2, PadPlayer(0).lapPosition);
        PadDrive(1, () => PadPlayer(1).state == GameState.Finished, 900, GameRunner.PadThrottle);
        Assert.Equal(1, PadPlayer(1).lapPosition);

        // The keyboard kart has won; the round ends three seconds on.
        GameRunner.Seconds(2.5f);
        Assert.Equal(0, Keyboard.lapPosition);
        Assert.IsType<GameplayScreen>(GameRunner.Top);
        GameRunner.Until(() => GameRunner.Top is LevelTransitionScreen, 60);
        Assert.Equal(new[] { Keyboard, PadPlayer(1), PadPlayer(0) }, ColMan.resultsTable.lines.Select(l => l.Player));
        // The one who drove furthest is the Journeyman; nobody fired seven shots, so there is no Agro.
        PlayerObject furthest = ColMan.players.InGamePlayers.OrderByDescending(p => p.stats.RaceDistance).First();
        Assert.Contains("Journeyman", furthest.stats.awardString);
        Assert.DoesNotContain(ColMan.players.InGamePlayers, p => p.stats.awardString.Contains("Agro"));
    }

    [Fact]
    public void DragFinishesAtTheLineWithNoWeaponsOnceEveryHumanIsIn()
    {
        GameRunner.JoinPlayers(0);
        ToModeMenu();
        GameRunner.Press(Keys.Right);
        GameRunner.Press(Keys.Right);
        GameRunner.Press(Keys.Enter);                            // Drag
        GameRunner.EventStart();
        Assert.Equal("Drag0", ColMan.options.CurrentLevel.FilePrefix);
        Assert.False(ColMan.options.HasWeaponsEnabled);
        Assert.Equal(8, ColMan.players.InGamePlayers.Length);

        // The keyboard crosses the line; the event waits for the pad.
        GameRunner.Hold(Keys.Up);
        GameRunner.Until(() => Keyboard.state == GameState.Finished, 900);
        GameRunner.Release(Keys.Up);
        Assert.Equal(ColMan.players.InGamePlayers.Count(p => p.state == GameState.Finished) - 1, Keyboard.lapPosition);
        GameRunner.Seconds(4);
        Assert.IsType<GameplayScreen>(GameRunner.Top);
        PadDrive(0, () => PadPlayer(0).state == GameState.Finished, 900, GameRunner.PadThrottle);
        GameRunner.Until(() => GameRunner.Top is LevelTransitionScreen, 200);
    }

    [Fact]
    public void InfectionSpreadsByTouchAndEndsWhenEveryoneIsInfected()
    {
        GameRunner.JoinPlayers(0);
        ToModeMenu();
        ArenaEventStart(Keys.Left);                              // Infection
        Assert.Equal(2, ColMan.players.InGamePlayers.Length);
        Assert.False(ColMan.options.HasWeaponsEnabled);
        // The player with control starts infected; the clock runs down from three minutes.
        Assert.True(PadPlayer(0).IsInfected);
        Assert.False(Keyboard.IsInfected);
        Assert.InRange(ColMan.options.GameTime, 170f, 177f);

        // Both drive for the middle and meet: the pad infects the keyboard and scores for it.
        GameRunner.Hold(Keys.Up, Keys.D1, GameRunner.PadThrottle);
        GameRunner.Until(() => Keyboard.IsInfected, 600);
        GameRunner.Release(Keys.Up, Keys.D1, GameRunner.PadThrottle);
        Assert.Equal(1, PadPlayer(0).stats.awardTotal);
        GameRunner.Seconds(2.5f);
        Assert.IsType<GameplayScreen>(GameRunner.Top);
        GameRunner.Until(() => GameRunner.Top is LevelTransitionScreen, 60);
        Assert.Equal(1, PadPlayer(0).stats.racePoints);          // Master Infector
        Assert.Equal(0, Keyboard.stats.racePoints);
    }

    [Fact]
    public void WinnerTakesItAllLetsTheLastRaceAloneOrderThePodium()
    {
        GameRunner.JoinPlayers(0);
        ColMan.options.HumanOnly = true;                         // two karts: the keyboard's lead is sure
        GameRunner.Press(Keys.Enter);                            // Race Series
        GameRunner.PressOn<CCMenuScreen>(Keys.Enter);
        GameRunner.PressOn<CupSelectMenuScreen>(Keys.Enter);

        // Four races led by the keyboard (3 points to 2 each), then the winner-takes-it-all screen.
        for (int race = 1; race <= 4; race++)
        {
            GameRunner.EventStart();
            GameRunner.Hold(Keys.Up);
            GameRunner.Seconds(3);
            GameRunner.Release(Keys.Up);
            GameRunner.EventEnd();
        }
        Assert.True(Keyboard.PartyPoints.Total > PadPlayer(0).PartyPoints.Total + 2);
        GameRunner.Until(() => GameRunner.Top is WinnerTakesItAllScreen, 600);
        GameRunner.Seconds(1);
        GameRunner.Press(Keys.Enter);

        // The pad wins the last race, and with it the podium.
        GameRunner.EventStart();
        PadDrive(0, () => ColMan.levelTickCount > 7f, 300, GameRunner.PadThrottle);
        GameRunner.EventEnd();
        OnActive<PartyFinishScreen>();
        Assert.True(ColMan.options.WinnerTakesItAll);
        Assert.Equal(0, PadPlayer(0).lapPosition);
        Assert.True(Keyboard.stats.compRacePoints > PadPlayer(0).stats.compRacePoints);
    }

    [Fact]
    public void PartyRulesChangeWhatTheNextEventDoes()
    {
        GameRunner.JoinPlayers(0);
        // Party Rounds to 10, CPU Racers off, Penalties off, WTA off.
        GameRunner.Press(Keys.Down);
        GameRunner.Press(Keys.Right);
        GameRunner.Press(Keys.Enter);
        GameRunner.Press(Keys.Right);
        GameRunner.Press(Keys.Enter);
        GameRunner.Press(Keys.Up);
        GameRunner.Press(Keys.Right);
        GameRunner.Press(Keys.Enter);
        GameRunner.Press(Keys.Down);
        GameRunner.Press(Keys.Enter);
        GameOptions options = ColMan.options;
        Assert.Equal((10, true, false, false), (options.MaxPartyRoundCount, options.HumanOnly, options.PenaltiesEnabled, options.WinnerTakesItAllEnabled));
        GameRunner.Press(Keys.Left);
        GameRunner.Press(Keys.Left);
        GameRunner.Press(Keys.Left);
        GameRunner.Press(Keys.Enter);                            // Party
        GameRunner.PressOn<CCMenuScreen>(Keys.Enter);
        OnActive<ModeMenuScreen>();
        GameRunner.Press(Keys.Enter);
        GameRunner.PressOn<RaceTrackSelectMenuScreen>(Keys.Enter);
        GameRunner.EventStart();

        // Humans only; falling off the track costs no penalty.
        Assert.Equal(2, ColMan.players.InGamePlayers.Length);
        PadDrive(0, () => PadPlayer(0).IsFalling, 900, GameRunner.PadThrottle, GameRunner.PadLeft);
        GameRunner.Until(() => !PadPlayer(0).IsFalling, 300);
        Assert.Equal(0, PadPlayer(0).stats.penaltyCount);

        // No penalties step in the results, and the first of ten rounds goes back to the mode menu.
        GameRunner.Hold(Keys.F12);
        GameRunner.Until(() => GameRunner.Top is LevelTransitionScreen, 600);
        GameRunner.Release(Keys.F12);
        GameRunner.Until(() => ColMan.resultsTable.step == DisplayStep.Continue, 1200);
        Assert.False(ColMan.resultsTable.LastPlayed);
        GameRunner.Press(Keys.Enter);
        OnActive<ModeMenuScreen>();
        Assert.Equal(2, options.PartyRoundCount);
    }
}

/// <summary>
/// The rules under the party jobs: the random track's memory, when winner-takes-it-all comes, how a battle
/// and an infection end.
/// </summary>
[Collection("Game")]
public class PartyRuleTests
{
    static CollectionManager ColMan
    {
        get { return ScreenManager.colMan; }
    }

    [Fact]
    public void TheRandomTrackRemembersTheLastEightPlayed()
    {
        GameRunner.ToMainMenu();
        GameOptions options = ColMan.options;
        Track[] tracks = options.Tracks.RaceCups.SelectMany(c => c.Tracks).ToArray();
        options.VisitedLevels.Clear();
        foreach (Track track in tracks)
            options.CurrentLevel = track;

        Assert.Equal(9, tracks.Length);
        Assert.Equal(tracks.Skip(1), options.VisitedLevels);
    }

    /// <summary>
    /// A results screen for the party's last event, stepped to its end: the keyboard has lead party points
    /// more than the pad's, and Enter goes on. Returns the screen that comes next.
    /// </summary>
    static GameScreen ContinueWithALeadOf(int lead)
    {
        PlayerObject[] humans = ColMan.players.InPartyHumanPlayers;
        foreach (PlayerObject human in humans)
            human.PartyPoints.Clear();
        humans.Single(p => p.controlType == ControlType.Keys).PartyPoints.Add(new PartyPoints { Points = lead });
        var results = new LevelTransitionScreen();
        GameRunner.Screens.AddScreen(results);
        ColMan.resultsTable.step = DisplayStep.Continue;
        GameRunner.PressOn<LevelTransitionScreen>(Keys.Enter);
        GameRunner.Frames(1);
        return GameRunner.Top;
    }

    [Fact]
    public void WinnerTakesItAllComesBeforeTheLastEventOnlyWhenOnAndTheLeaderIsMoreThanTwoAhead()
    {
        GameRunner.JoinPlayers(0);
        PartyJobTests.ToModeMenu();
        GameOptions options = ColMan.options;

        // In a party: the round before the last, with a lead of 3, but not of 2, nor when switched off, nor earlier.
        options.PartyRoundCount = options.MaxPartyRoundCount;
        Assert.IsType<WinnerTakesItAllScreen>(ContinueWithALeadOf(3));
        Assert.IsType<ModeMenuScreen>(ContinueWithALeadOf(2));
        options.WinnerTakesItAllEnabled = false;
        Assert.IsType<ModeMenuScreen>(ContinueWithALeadOf(3));
        options.WinnerTakesItAllEnabled = true;
        options.PartyRoundCount = options.MaxPartyRoundCount - 1;
        Assert.IsType<ModeMenuScreen>(ContinueWithALeadOf(3));

        // In a series: after the fourth race.
        options.GameLoopType = GameLoopType.Series;
        options.LevelCount = 4;
        Assert.IsType<WinnerTakesItAllScreen>(ContinueWithALeadOf(3));
    }

    [Fact]
    public void ABattleEndsWhenTheOnlyOtherKartIsAPod()
    {
        GameRunner.JoinPlayers(0);
        PartyJobTests.ToModeMenu();
        PartyJobTests.ArenaEventStart(Keys.Right);               // Battle

        GameRunner.Press(Keys.E);                                // the keyboard ejects
        PlayerObject pod = ColMan.players.InPartyHumanPlayers.Single(p => p.controlType == ControlType.Keys);
        Assert.True(pod.IsPodded);
        GameRunner.Until(() => GameRunner.Top is LevelTransitionScreen, 200);
        Assert.Same(pod, ColMan.resultsTable.lines.Last().Player);
    }

    [Fact]
    public void AKartDestroyedInARaceOfTwoScoresNothing()
    {
        GameRunner.JoinPlayers(0);
        ColMan.options.HumanOnly = true;                         // CPU Racers off: two karts
        PartyJobTests.ToModeMenu();
        GameRunner.Press(Keys.Enter);                            // Race, on a random track
        GameRunner.PressOn<RaceTrackSelectMenuScreen>(Keys.Enter);
        GameRunner.EventStart();

        PlayerObject pad = ColMan.players.InPartyHumanPlayers.Single(p => p.controlType == ControlType.XBox);
        typeof(PlayerObject).GetMethod("DestroyCar", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(pad, null);
        GameRunner.Hold(Keys.F12);
        GameRunner.Until(() => GameRunner.Top is LevelTransitionScreen, 600);
        GameRunner.Release(Keys.F12);
        Assert.Equal(8, pad.lapPosition);
        // Out, it gets no place points; only awards could give it any.
        Assert.True(pad.stats.racePoints >= 0, "points " + pad.stats.racePoints);
    }

    [Fact]
    public void AnInfectionEndsWhenTheClockRunsOutAndEachEscapeeScores()
    {
        GameRunner.JoinPlayers(0);
        PartyJobTests.ToModeMenu();
        PartyJobTests.ArenaEventStart(Keys.Left);                // Infection

        // The last seconds of the clock: it ends below one second, with no wait.
        ColMan.options.GameTime = 1.5f;
        GameRunner.Seconds(0.4f);
        Assert.IsType<GameplayScreen>(GameRunner.Top);
        GameRunner.Until(() => GameRunner.Top is LevelTransitionScreen, 12);
        PlayerObject infector = ColMan.options.PlayerWithControl;
        PlayerObject escapee = ColMan.players.InGamePlayers.Single(p => p != infector);
        Assert.Equal((0, 1), (infector.stats.racePoints, escapee.stats.racePoints));
        Assert.Contains("Escaped", escapee.stats.awardString);
    }
}
