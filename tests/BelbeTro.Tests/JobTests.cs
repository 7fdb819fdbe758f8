/*
 * End-to-end tests that drive the one running game through GameRunner with key presses, frame
 * steps and mouse clicks. They then check the shared state on ScreenManager.colMan and the screen
 * on top of the stack. Tests in the "Game" collection run one at a time, so each test inherits the
 * game as the last left it. Each starts from the main menu or by joining a keyboard player.
 * Options, awards, trial mode, safe area and mouse position are put back in finally blocks or at
 * the end. Private fields and properties are read by reflection, and save and ghost files are
 * looked for in container folders under GameRunner.DataHome.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using DrasaZo;
using GameStateManagement;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

/// <summary>
/// The jobs of the game, run the way a player runs them: one real Game1, driven with the keyboard.
/// </summary>
[Collection("Game")]
public class JobTests
{
    static CollectionManager ColMan
    {
        // Read on each use rather than cached, so every test sees whatever CollectionManager the
        // game holds at that moment.
        get { return ScreenManager.colMan; }
    }

    /// <summary>
    /// The storage folder of a container: the stand-in names the device after the program, here the test host.
    /// </summary>
    static string Container(string name)
    {
        // A container's folder is DataHome, then the entry assembly's name, then the container
        // name.
        return Path.Combine(GameRunner.DataHome, Assembly.GetEntryAssembly().GetName().Name, name);
    }

    static string[] EntryNames(MenuScreen menu)
    {
        // MenuEntries is a non-public instance property of MenuScreen; the names come back in menu
        // order.
        var entries = (System.Collections.Generic.IList<MenuEntry>)typeof(MenuScreen)
            .GetProperty("MenuEntries", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(menu);
        return entries.Select(e => e.Name).ToArray();
    }

    [Fact]
    public void StartLoadsAsksToSignInAndShowsTheMainMenu()
    {
        GameRunner.ToMainMenu();

        Assert.True(GameRunner.SignInAsked);
        Assert.Single(Gamer.SignedInGamers);
        // Start-up connects a storage device and creates the playtest container folder, and the
        // game runs in trial mode with three race cups.
        Assert.True(ColMan.storageDevice.IsConnected);
        Assert.True(Directory.Exists(Container("BelbeTroWTPlaytest")));
        Assert.Equal(new[] { "Play", "Instructions", "Options", "Credits", "Exit" }, EntryNames(GameRunner.Screen<MainMenuScreen>()));
        Assert.True(ColMan.isTrial);
        Assert.Equal(3, ColMan.options.Tracks.RaceCups.Count);
    }

    [Fact]
    public void InstructionsPageForwardAndBackThenLeave()
    {
        GameRunner.ToMainMenu();
        // Right moves along the main menu, from Play to Instructions.
        GameRunner.Press(Keys.Right);
        GameRunner.Press(Keys.Enter);
        GameRunner.Until(() => GameRunner.Top is HowToPlayScreen && GameRunner.Top.ScreenState == ScreenState.Active, 600);
        // The pages after the first load in the background; a page not loaded yet cannot be turned to.
        FieldInfo loaded = typeof(HowToPlayScreen).GetField("_loadedSteps", BindingFlags.Static | BindingFlags.NonPublic);
        // The static counter reaches 8 once all eight pages are loaded.
        GameRunner.Until(() => (int)loaded.GetValue(null) == 8, 600);

        // Eight pages: three on and one back, so six more go past the last one.
        for (int i = 0; i < 3; i++)
            GameRunner.Press(Keys.Right);
        GameRunner.Press(Keys.Left);
        for (int i = 0; i < 5; i++)
            GameRunner.Press(Keys.Right);
        // Starting on page 0: three Rights reach page 3, Left returns to 2, and five Rights reach
        // 7, the last page, without leaving.
        Assert.False(GameRunner.Screen<HowToPlayScreen>().IsExiting);
        GameRunner.Press(Keys.Right);
        Assert.True(GameRunner.Screen<HowToPlayScreen>().IsExiting);
        GameRunner.Until(() => GameRunner.Top is MainMenuScreen && GameRunner.Top.ScreenState == ScreenState.Active, 300);
    }

    [Fact]
    public void CreditsRollUntilAKey()
    {
        GameRunner.ToMainMenu();
        // Three Rights from Play reach Credits: Instructions, Options, Credits.
        for (int i = 0; i < 3; i++)
            GameRunner.Press(Keys.Right);
        // A step waits for its picture: while the background load is held up, the first stays past its six seconds.
        FieldInfo step = typeof(CreditsScreen).GetField("timeIndex", BindingFlags.Instance | BindingFlags.NonPublic);
        // Queued background work is held back until the finally block resumes it, so later tests
        // are not left stalled.
        GameRunner.RunQueued = false;
        try
        {
            GameRunner.Press(Keys.Enter);
            GameRunner.Until(() => GameRunner.Top is CreditsScreen, 60);
            GameRunner.Seconds(7);
        }
        finally
        {
            GameRunner.RunQueued = true;
        }
        Assert.True(GameRunner.Top is CreditsScreen);
        // Seven seconds have passed, yet the first step is still shown; once loading resumes it
        // moves on to step 1.
        Assert.Equal(0, (int)step.GetValue(GameRunner.Top));
        GameRunner.Until(() => (int)step.GetValue(GameRunner.Top) == 1, 120);
        GameRunner.Press(Keys.Enter);
        GameRunner.Until(() => GameRunner.Top is MainMenuScreen && GameRunner.Top.ScreenState == ScreenState.Active, 300);
    }

    [Fact]
    public void OptionsSetVolumesOverscanClearAwardsAndSaveOnlyWhenBought()
    {
        GameOptions options = ColMan.options;
        string save = Path.Combine(Container("BelbeTroWTPlaytest"), "savegame.sav");
        // Any earlier save is removed, so the file's absence later shows that the trial saved
        // nothing.
        File.Delete(save);
        // An award for the clear-awards entry to remove.
        options.Tracks.RaceCups[1].Awards[2] = Award.Silver;
        float music = options.MusicVolume, sfx = options.SFXVolume;
        int safeX = CollectionManager.safeX, safeY = CollectionManager.safeY;

        GameRunner.ToMainMenu();
        GameRunner.Press(Keys.Right);
        GameRunner.Press(Keys.Right);
        // Two Rights from Play reach Options.
        GameRunner.Press(Keys.Enter);
        GameRunner.PressOn<OptionsMenuScreen>(Keys.Right);  // music up
        GameRunner.Press(Keys.Down);
        GameRunner.Press(Keys.Left);                         // effects down
        GameRunner.Press(Keys.Down);
        GameRunner.Press(Keys.Down);
        GameRunner.Press(Keys.Right);                        // overscan width
        GameRunner.Press(Keys.Down);
        GameRunner.Press(Keys.Left);                         // overscan height
        GameRunner.Press(Keys.Down);
        GameRunner.Press(Keys.Down);
        GameRunner.Press(Keys.Enter);                        // clear awards
        GameRunner.Press(Keys.Down);
        GameRunner.Press(Keys.Down);
        GameRunner.Press(Keys.Enter);                        // save and return

        // Each press changes a volume by 0.1 and a safe-area size by 5.
        Assert.Equal(music + 0.1f, options.MusicVolume, 3);
        Assert.Equal(sfx - 0.1f, options.SFXVolume, 3);
        Assert.Equal(safeX + 5, CollectionManager.safeX);
        Assert.Equal(safeY - 5, CollectionManager.safeY);
        Assert.Equal(Award.None, options.Tracks.RaceCups[1].Awards[2]);
        GameRunner.Until(() => GameRunner.Top is MainMenuScreen && GameRunner.Top.ScreenState == ScreenState.Active, 300);
        // The trial saves nothing.
        Assert.False(File.Exists(save));

        // Once bought, the options are saved and read back.
        Guide.IsTrialMode = false;
        try
        {
            GameRunner.Frames(1);
            options.Tracks.RaceCups[2].Awards[0] = Award.Gold;
            options.SaveDefaults();
            Assert.True(File.Exists(save));
            // The award and safeX are reset before loading, so their return proves they came from
            // the file.
            options.Tracks.RaceCups[2].Awards[0] = Award.None;
            CollectionManager.safeX = 0;
            options.LoadDefaults();
            Assert.Equal(Award.Gold, options.Tracks.RaceCups[2].Awards[0]);
            Assert.Equal(safeX + 5, CollectionManager.safeX);
        }
        finally
        {
            // Trial mode, awards, safe area and the save file are restored whatever happened
            // above.
            Guide.IsTrialMode = true;
            options.ClearAwards();
            CollectionManager.safeX = safeX;
            CollectionManager.safeY = safeY;
            File.Delete(save);
        }
    }

    [Fact]
    public void ExitAsksFirst()
    {
        GameRunner.ToMainMenu();
        // Game's private flag shows that an exit was requested without the shared game closing.
        FieldInfo shouldExit = typeof(Game).GetField("_shouldExit", BindingFlags.Instance | BindingFlags.NonPublic);

        GameRunner.Press(Keys.Escape);
        // Escape on the question cancels and leaves the game running; Enter below confirms.
        GameRunner.PressOn<MessageBoxScreen>(Keys.Escape);
        GameRunner.Until(() => GameRunner.Top is MainMenuScreen, 60);
        Assert.False((bool)shouldExit.GetValue(GameRunner.Game));

        GameRunner.Press(Keys.Escape);
        GameRunner.PressOn<MessageBoxScreen>(Keys.Enter);
        Assert.True((bool)shouldExit.GetValue(GameRunner.Game));
        // Cleared so the shared game keeps running for the following tests.
        shouldExit.SetValue(GameRunner.Game, false);
    }

    [Fact]
    public void PlayerSelectJoinsTheKeyboardAndFillsTheRestWithComputerDrivers()
    {
        GameRunner.ToMainMenu();
        GameRunner.Press(Keys.Enter);
        GameRunner.Until(() => GameRunner.Top is PlayerSelectScreen && GameRunner.Top.ScreenState == ScreenState.Active, 300);
        // Enter is held for five frames, then released with two more frames run, before the joined
        // player is looked up.
        GameRunner.Hold(Keys.Enter);
        GameRunner.Frames(5);
        GameRunner.Release(Keys.Enter);
        GameRunner.Frames(2);
        PlayerObject me = ColMan.players.objects.OfType<PlayerObject>().Single(p => p.inGame);
        Assert.Equal(ControlType.Keys, me.controlType);

        GameRunner.Press(Keys.Left);                // another driver
        Assert.NotEqual(ColMan.heads.typeCount, me.headIndex);
        GameRunner.Press(Keys.Enter);
        Assert.Equal(GameState.CarSelect, me.state);
        int kart = me.carIndex;
        GameRunner.Press(Keys.Right);               // the next kart
        // The kart index wraps over three karts, so from kart 2 Right gives kart 0.
        Assert.Equal((kart + 1) % 3, me.carIndex);
        GameRunner.Press(Keys.Enter);
        GameRunner.Until(() => GameRunner.Top is SinglePlayerModeMenuScreen, 300);

        Assert.Single(ColMan.players.InPartyHumanPlayers);
        // The quarters nobody joined turn to computer drivers; the race fills the other places.
        Assert.All(ColMan.players.objects.Take(4).OfType<PlayerObject>().Where(p => p != me), p => Assert.Same(ControlType.GhostBasedAI, p.controlType));
        GameRunner.PressOn<SinglePlayerModeMenuScreen>(Keys.Enter);
        PlayerObject[] cpus = ColMan.players.InPartyPlayers.Where(p => p != me).ToArray();
        // The party is eight drivers: the one keyboard player and seven computer drivers, each
        // with a different head.
        Assert.Equal(7, cpus.Length);
        Assert.All(cpus, p => Assert.Same(ControlType.GhostBasedAI, p.controlType));
        Assert.Equal(7, cpus.Select(p => p.headIndex).Distinct().Count());
    }

    [Fact]
    public void ItemsAndLapsCycleOnTheModeMenu()
    {
        GameRunner.JoinKeyboardPlayer(2);
        GameOptions options = ColMan.options;
        ItemMode items = options.ItemsMode;
        int laps = options.LapCount;

        GameRunner.Press(Keys.Down);                 // Items
        GameRunner.Press(Keys.Enter);
        // GetItemTexture is 7 plus the mode's value, so mode 1 gives texture 8.
        Assert.Equal(items + 1, options.ItemsMode);
        Assert.Equal(7 + (int)items + 1, options.GetItemTexture());
        GameRunner.Press(Keys.Enter);
        GameRunner.Press(Keys.Enter);
        // Three presses bring the item mode back to where it started.
        Assert.Equal(items, options.ItemsMode);      // Shop, Pickup, Off and round again

        GameRunner.Press(Keys.Right);                // Laps
        GameRunner.Press(Keys.Enter);
        Assert.Equal(5, options.LapCount);
        GameRunner.Press(Keys.Enter);
        GameRunner.Press(Keys.Enter);
        Assert.Equal(1, options.LapCount);
        GameRunner.Press(Keys.Enter);
        // Four presses bring the lap count back to where it started, passing 5 and, two presses
        // later, 1.
        Assert.Equal(laps, options.LapCount);
    }

    /// <summary>
    /// From the one-player mode menu: Laps to 1, then the entry at that column of the top row.
    /// </summary>
    static void OneLapThen(int column)
    {
        // Down to the lower row and Right to Laps; Enter is pressed until LapCount is 1, then Up
        // and Left return to the first entry of the top row.
        GameRunner.Press(Keys.Down);
        GameRunner.Press(Keys.Right);
        while (ColMan.options.LapCount != 1)
            GameRunner.Press(Keys.Enter);
        GameRunner.Press(Keys.Up);
        GameRunner.Press(Keys.Left);
        for (int i = 0; i < column; i++)
            GameRunner.Press(Keys.Right);
        GameRunner.Press(Keys.Enter);
    }

    [Fact]
    public void RaceSeriesRunsFiveRacesThenThePodiumAwardsTheCup()
    {
        GameRunner.JoinKeyboardPlayer(2);
        // Column 0 starts a race series on the chosen cup.
        OneLapThen(0);
        GameRunner.PressOn<CCMenuScreen>(Keys.Enter);
        GameRunner.PressOn<CupSelectMenuScreen>(Keys.Enter);

        var prefixes = new System.Collections.Generic.List<string>();
        for (int race = 1; race <= 5; race++)
        {
            GameRunner.RaceToTheFinish();
            prefixes.Add(ColMan.options.CurrentLevel.FilePrefix);
            GameRunner.Until(() => GameRunner.Top is LevelTransitionScreen, 600);
            Assert.Equal(8, ColMan.resultsTable.lines.Length);
            // Enter is pressed until the transition screen is gone, since it may take more than
            // one press.
            while (GameRunner.Top is LevelTransitionScreen)
                GameRunner.PressOn<LevelTransitionScreen>(Keys.Enter);
        }
        // The five races cycle through the cup's three tracks and start over at Track0 for the
        // fourth.
        Assert.Equal(new[] { "Cup0Track0", "Cup0Track1", "Cup0Track2", "Cup0Track0", "Cup0Track1" }, prefixes);

        PlayerObject me = ColMan.players.InPartyHumanPlayers[0];
        Award award = me.stats.CurrentAward;
        // The series place follows the points; a tie may fall either way.
        Assert.InRange(me.stats.CompPosition, ColMan.players.InPartyPlayers.Count(p => p.stats.compRacePoints > me.stats.compRacePoints),
            ColMan.players.InPartyPlayers.Count(p => p.stats.compRacePoints >= me.stats.compRacePoints) - 1);
        GameRunner.PressOn<PartyFinishScreen>(Keys.Enter);
        GameRunner.Until(() => GameRunner.Top is MainMenuScreen, 600);
        // The award won is stored under class A for the first cup.
        Assert.Equal(award, ColMan.options.Tracks.RaceCups[0].Awards[(int)CCClass.A]);
        ColMan.options.ClearAwards();
    }

    [Fact]
    public void SingleRaceOnAChosenTrackEndsOnThePodiumWithNoAward()
    {
        GameRunner.JoinKeyboardPlayer(2);
        // Column 1 is a single race; on the track menu Right then picks the second rookie track,
        // Cup0Track1.
        OneLapThen(1);
        GameRunner.PressOn<CCMenuScreen>(Keys.Enter);
        GameRunner.PressOn<CupSelectMenuScreen>(Keys.Enter);
        GameRunner.Until(() => GameRunner.Top is SingleTrackSelectMenuScreen && GameRunner.Top.ScreenState == ScreenState.Active, 300);
        Assert.Equal(new[] { "Rookie Track 1", "Rookie Track 2", "Rookie Track 3", "Back" }, EntryNames((MenuScreen)GameRunner.Top));
        GameRunner.Press(Keys.Right);
        GameRunner.Press(Keys.Enter);

        GameRunner.RaceToTheFinish();
        Assert.Equal("Cup0Track1", ColMan.options.CurrentLevel.FilePrefix);
        GameRunner.Until(() => GameRunner.Top is LevelTransitionScreen, 600);
        while (GameRunner.Top is LevelTransitionScreen)
            GameRunner.PressOn<LevelTransitionScreen>(Keys.Enter);
        GameRunner.PressOn<PartyFinishScreen>(Keys.Enter);
        GameRunner.Until(() => GameRunner.Top is MainMenuScreen, 600);
        // No cup award is stored after a single race.
        Assert.All(ColMan.options.Tracks.RaceCups, c => Assert.All(c.Awards, a => Assert.Equal(Award.None, a)));
    }

    [Fact]
    public void TimeTrialSavesTheBestLapAndRacesItsGhostNextTime()
    {
        // The ghost is stored per class and track prefix in the BelbeTro container; it is removed
        // so the first run starts without one.
        string ghostFile = Path.Combine(Container("BelbeTro"), "A - Cup0Track0.ghst");
        if (File.Exists(ghostFile))
            File.Delete(ghostFile);
        for (int run = 0; run < 2; run++)
        {
            GameRunner.JoinKeyboardPlayer(2);
            // Two Rights from the mode menu's first entry reach Time Trial.
            GameRunner.Press(Keys.Right);
            GameRunner.Press(Keys.Right);
            GameRunner.Press(Keys.Enter);            // Time Trial
            GameRunner.PressOn<CCMenuScreen>(Keys.Enter);
            GameRunner.PressOn<CupSelectMenuScreen>(Keys.Enter);
            GameRunner.PressOn<SingleTrackSelectMenuScreen>(Keys.Enter);
            GameRunner.Until(() => GameRunner.Top is GameplayScreen && ColMan.options.State == GameState.Race, 900);

            PlayerObject me = ColMan.players.InPartyHumanPlayers[0];
            Assert.Single(ColMan.players.InGamePlayers, p => p.controlType.IsHuman);
            // A ghost driver is in the race even on the first run, when it has no lap data.
            Assert.Single(ColMan.players.InGamePlayers, p => p.controlType == ControlType.Ghost);
            // The first run has no ghost to race; the second replays the first run's best lap.
            Assert.Equal(run == 1, ColMan.trackGhost.data.LapData.Count > 0);
            // Lap times show the best lap, then the last: the stored best and none yet when there is a ghost.
            Assert.Equal(run == 1 ? 2 : 0, me.LapTimes.Count);
            // Driving stops once the second lap-time entry is above zero, or after 3600 frames.
            GameRunner.Drive(me, () => me.LapTimes.Count > 0 && me.LapTimes[1] > System.TimeSpan.Zero, 60 * 60);
            Assert.True(File.Exists(ghostFile));
            Assert.True(ColMan.trackGhost.data.IsActive);

            GameRunner.Press(Keys.Escape);
            // Up from Resume wraps to the last entry of the pause menu.
            GameRunner.PressOn<PauseMenuScreen>(Keys.Up);   // Quit to Main Menu
            GameRunner.Press(Keys.Enter);
            GameRunner.PressOn<MessageBoxScreen>(Keys.Enter);
            GameRunner.Until(() => GameRunner.Top is MainMenuScreen, 300);
        }
    }

    [Fact]
    public void TheShopBuysRefundsAndRefusesWhatCannotBePaidFor()
    {
        GameRunner.JoinKeyboardPlayer(2);
        OneLapThen(1);
        GameRunner.PressOn<CCMenuScreen>(Keys.Enter);
        GameRunner.PressOn<CupSelectMenuScreen>(Keys.Enter);
        GameRunner.PressOn<SingleTrackSelectMenuScreen>(Keys.Enter);
        GameRunner.Until(() => GameRunner.Top is GameplayScreen && ColMan.Shop.IsActive, 900);

        PlayerObject me = ColMan.players.InPartyHumanPlayers[0];
        PlayerItem slot = me.items[0];
        // The first slot starts with a RocketSalvo and an empty meter.
        Assert.Equal((int)PlayerItemType.RocketSalvo, slot.subType);
        Assert.Equal(0, me.galdalorMeter);
        GameRunner.Press(Keys.Up);        // Mine: the rocket is refunded, the mine costs more than that
        Assert.Equal((int)PlayerItemType.Mine, slot.subType);
        // Moving off the rocket refunds it, putting 4 on the meter, yet the Mine is not bought at
        // that price.
        Assert.Equal(4, me.galdalorMeter);
        Assert.False(slot.IsPurchased);
        GameRunner.Press(Keys.Down);
        GameRunner.Press(Keys.Down);      // NOS, bought
        Assert.Equal((int)PlayerItemType.Boost, slot.subType);
        Assert.True(slot.IsPurchased);
        Assert.Equal(2, me.galdalorMeter);

        // Back closes the shop, and only the shop.
        GameRunner.Press(Keys.Escape);
        Assert.False(me.inShop);
        Assert.True(GameRunner.Top is GameplayScreen);
        GameRunner.Seconds(1);
        // The shop takes time to close: IsActive is checked only after a second has run.
        Assert.False(ColMan.Shop.IsActive);
    }

    [Fact]
    public void PauseResumesOffersOptionsAndQuitsToTheMainMenu()
    {
        GameRunner.JoinKeyboardPlayer(2);
        OneLapThen(1);
        GameRunner.PressOn<CCMenuScreen>(Keys.Enter);
        GameRunner.PressOn<CupSelectMenuScreen>(Keys.Enter);
        GameRunner.PressOn<SingleTrackSelectMenuScreen>(Keys.Enter);
        GameRunner.RaceStart();

        GameRunner.Press(Keys.Escape);
        Assert.True(GameRunner.Top is PauseMenuScreen);
        Assert.True(ColMan.IsPaused);
        float clock = ColMan.levelTickCount;
        GameRunner.Seconds(1);
        // The level clock stands still while the pause menu is up.
        Assert.Equal(clock, ColMan.levelTickCount);
        GameRunner.PressOn<PauseMenuScreen>(Keys.Enter);     // Resume Game
        Assert.False(ColMan.IsPaused);
        GameRunner.Seconds(0.5f);
        Assert.True(ColMan.levelTickCount > clock);

        GameRunner.Press(Keys.Escape);
        GameRunner.PressOn<PauseMenuScreen>(Keys.Down);
        GameRunner.Press(Keys.Enter);                         // Options
        GameRunner.PressOn<OptionsMenuScreen>(Keys.Escape);
        GameRunner.PressOn<PauseMenuScreen>(Keys.Down);
        GameRunner.Press(Keys.Enter);                         // Quit to Main Menu
        GameRunner.PressOn<MessageBoxScreen>(Keys.Enter);
        GameRunner.Until(() => GameRunner.Top is MainMenuScreen && GameRunner.Top.ScreenState == ScreenState.Active, 300);
        // After quitting, the state lies past Race.
        Assert.True(ColMan.options.State > GameState.Race);
    }

    /// <summary>
    /// From the main menu: the keyboard joins, then a Single Race on the first track, up to its start.
    /// </summary>
    static PlayerObject SingleRaceStart()
    {
        GameRunner.JoinKeyboardPlayer(2);
        GameRunner.Press(Keys.Right);
        GameRunner.Press(Keys.Enter);                         // Single Race
        GameRunner.PressOn<CCMenuScreen>(Keys.Enter);
        GameRunner.PressOn<CupSelectMenuScreen>(Keys.Enter);
        GameRunner.PressOn<SingleTrackSelectMenuScreen>(Keys.Enter);
        return GameRunner.RaceStart();
    }

    [Fact]
    public void ARaceCountsDownDrivesFiresCountsLapsAndEndsInTheResults()
    {
        PlayerObject me = SingleRaceStart();                  // three laps
        Assert.Equal(3, ColMan.options.LapCount);

        // The countdown: four seconds from the shop closing to the start.
        Assert.Equal(GameState.Race, ColMan.options.State);
        // levelTickCount counts from the shop closing; the countdown puts the start between 4 and
        // 4.5 seconds.
        Assert.True(ColMan.levelTickCount >= 4f && ColMan.levelTickCount < 4.5f);

        // The rocket bought before the race is loaded at the pit, then goes off forward.
        Assert.False(me.items[0].ReadyToShoot);
        FloorsObject pit = ColMan.floors.objects.OfType<FloorsObject>().First(f => f.subType == (int)FloorType.Pits);
        // The kart is driven toward the pit's position until the rocket is ready, for up to 600
        // frames.
        GameRunner.Drive(me, () => me.items[0].ReadyToShoot, 10 * 60, new Vector2(pit.position.X, pit.position.Y));
        int bullets = ColMan.bullets.count;
        // W fires forward; one forward shot and one more bullet are expected.
        GameRunner.Press(Keys.W);
        Assert.Equal(1, me.stats.shotsFiredForward);
        Assert.Equal(bullets + 1, ColMan.bullets.count);

        GameRunner.Drive(me, () => me.lapCount == 2, 60 * 60);
        Assert.Single(me.LapTimes);
        // The eight racers hold places 0 to 7, each once.
        Assert.Equal(Enumerable.Range(0, 8), ColMan.players.InGamePlayers.Select(p => p.lapPosition).OrderBy(p => p));
        GameRunner.Drive(me, () => me.state >= GameState.Finished, 2 * 60 * 60);
        Assert.Equal(3, me.LapTimes.Count);

        GameRunner.Until(() => GameRunner.Top is LevelTransitionScreen, 600);
        ResultsTable results = ColMan.resultsTable;
        // Results lines follow lap position, and each line's Position label is
        // ResultsTable.positions at that place.
        Assert.Equal(ColMan.players.InGamePlayers.OrderBy(p => p.lapPosition), results.lines.Select(l => l.Player));
        Assert.Equal(ResultsTable.positions[me.lapPosition], results.lines.Single(l => l.Player == me).Position);
    }

    [Fact]
    public void AComputerKartInAnItemZoneFiresBackInTheLeadAndForwardFromBehind()
    {
        SingleRaceStart();

        // A place in a zone whose trigger one of the weapons answers, and a kart past its first lap holding that weapon.
        PlayerItemDef[] defs = ColMan.playerItems.ItemDefs;
        // Scans the 200 x 200 integer grid row by row for the first point whose zone trigger some
        // item answers; First throws if there is none.
        Vector2 place = Enumerable.Range(0, 200 * 200).Select(i => new Vector2(i % 200, i / 200))
            .First(v => ColMan.backGround.GetAIItemZone(v) != TrackItemTrigger.None
                && defs.Any(d => d.Trigger == ColMan.backGround.GetAIItemZone(v)));
        int weapon = System.Array.FindIndex(defs, d => d.Trigger == ColMan.backGround.GetAIItemZone(place));
        PlayerObject cpu = ColMan.players.InGamePlayers.First(p => !p.controlType.IsHuman);
        foreach (int position in new[] { 0, 4 })
        {
            (cpu.x, cpu.y, cpu.lapCount, cpu.lapPosition, cpu.ShootWaitCount) = (place.X, place.Y, 2, position, 3f);
            cpu.items = new[] { new PlayerItem { subType = weapon } };
            cpu.stats.shotsFiredForward = cpu.stats.shotsFiredBackwards = 0;
            cpu.DoAIWeapons();
            // From the lead the weapon goes backwards, from place 4 forwards.
            Assert.Equal(position == 0 ? (0, 1) : (1, 0), (cpu.stats.shotsFiredForward, cpu.stats.shotsFiredBackwards));
        }
    }

    /// <summary>
    /// A left click at that point of the window: the pointer is moved there, and the button pressed and
    /// released through the X server (xdotool), where the game reads the mouse.
    /// </summary>
    static void Click(int x, int y)
    {
        Mouse.SetPosition(x, y);
        GameRunner.Frames(2);
        foreach (string action in new[] { "mousedown", "mouseup" })
        {
            // Button 1 is pressed and then released through the X server, with each process
            // awaited and two frames run after each.
            System.Diagnostics.Process.Start("xdotool", action + " 1").WaitForExit();
            GameRunner.Frames(2);
        }
    }

    [Fact]
    public void TheFeedbackButtonOpensTheFormOnTheMenuAndPausesARace()
    {
        GameRunner.ToMainMenu();
        // The pointer's position is saved and restored in the finally block.
        MouseState pointer = Mouse.GetState();
        try
        {
            // The test expects the feedback button at window point (1250, 30).
            Click(1250, 30);
            var form = Assert.IsType<FeedbackMenuScreen>(GameRunner.Top);
            Assert.True(ScreenManager.DoFeedBack);
            var boxes = (XNATextBox[])typeof(FeedbackMenuScreen).GetField("TextBoxes", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);

            // Typing goes to the e-mail box, Tab moves to the message, a click back to the e-mail.
            GameRunner.Frames(30);
            // Typing gives "ed.d" in the e-mail box and, after Tab, "fed" in the message; clicking
            // back on the e-mail box and pressing S appends, giving "ed.ds".
            foreach (Keys key in new[] { Keys.E, Keys.D, Keys.OemPeriod, Keys.D })
                GameRunner.Press(key);
            GameRunner.Press(Keys.Tab);
            foreach (Keys key in new[] { Keys.F, Keys.E, Keys.D })
                GameRunner.Press(key);
            Click(boxes[0].Rect.Center.X, boxes[0].Rect.Center.Y);
            GameRunner.Press(Keys.S);
            Assert.Equal(("ed.ds", "fed"), (boxes[0].Text, boxes[1].Text));

            // Back closes it.
            MenuEntry back = ((System.Collections.Generic.IList<MenuEntry>)typeof(MenuScreen).GetProperty("MenuEntries", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form))[1];
            Click(back.lastRenderedRect.Center.X, back.lastRenderedRect.Center.Y);
            Assert.True(form.IsExiting);
            Assert.False(ScreenManager.DoFeedBack);

            // In a race the form pauses it until Send (the pointer off the menus meanwhile).
            Mouse.SetPosition(pointer.X, pointer.Y);
            SingleRaceStart();
            Click(1250, 30);
            Assert.IsType<FeedbackMenuScreen>(GameRunner.Top);
            float clock = ColMan.levelTickCount;
            GameRunner.Seconds(1);
            Assert.True(ColMan.IsPaused);
            Assert.Equal(clock, ColMan.levelTickCount);
            GameRunner.PressOn<FeedbackMenuScreen>(Keys.Enter);   // Send
            GameRunner.Seconds(0.5f);
            Assert.False(ColMan.IsPaused);
            Assert.True(ColMan.levelTickCount > clock);
        }
        finally
        {
            Mouse.SetPosition(pointer.X, pointer.Y);
        }
    }
}
