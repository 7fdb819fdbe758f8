using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BelbeTro;
using DrasaZo;
using GameStateManagement;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using VirtualPads;

/// <summary>
/// One real Game1 for the whole test run (under Xvfb), driven frame by frame at 60 frames a simulated
/// second, with a keyboard that the tests press. It is never disposed: disposing a Game shuts OpenAL down
/// for the rest of the process.
/// </summary>
static class GameRunner
{
    public const float FrameTime = 1f / 60f;

    static Game1 game;
    static CollectionManager colMan;
    static readonly List<Keys> keys = new List<Keys>();
    static TimeSpan total;

    /// <summary>
    /// Whether the start asked to sign in (it was answered yes).
    /// </summary>
    public static bool SignInAsked;

    static readonly MethodInfo doUpdate = typeof(Game).GetMethod("DoUpdate", BindingFlags.Instance | BindingFlags.NonPublic);
    // The keyboard reads the keys of the last Game made; another test's Game takes it over, so every frame sets it.
    static readonly MethodInfo setKeys = typeof(Keyboard).GetMethod("SetKeys", BindingFlags.Static | BindingFlags.NonPublic);
    // MonoGame's run loop pumps SDL's events before each frame: that is when SDL applies what the virtual pads
    // set, and how MonoGame learns that a pad was plugged in.
    static readonly MethodInfo pumpEvents = typeof(Game).Assembly.GetType("Microsoft.Xna.Framework.SdlGamePlatform").GetMethod("SdlRunLoop", BindingFlags.Instance | BindingFlags.NonPublic);
    static readonly FieldInfo platform = typeof(Game).GetField("Platform", BindingFlags.Instance | BindingFlags.NonPublic);
    static readonly MethodInfo doDraw = typeof(Game).GetMethod("DoDraw", BindingFlags.Instance | BindingFlags.NonPublic);
    // Runs what other threads queued for this one, as the game loop does after each frame (content that
    // the credits and instructions load in the background).
    static readonly MethodInfo runQueued = typeof(Game).Assembly.GetType("Microsoft.Xna.Framework.Threading").GetMethod("Run", BindingFlags.Static | BindingFlags.NonPublic);

    /// <summary>
    /// Whether frames run that queued work; while false, background content loading waits.
    /// </summary>
    public static bool RunQueued = true;

    /// <summary>
    /// Saves go to a folder of this run, not to the user's.
    /// </summary>
    /// <summary>
    /// Three virtual pads, plugged in as the gamepad stand-in does it: PlayerIndex One to Three, with the keyboard
    /// as player four. A digit chooses the pad that the stand-in's keys drive.
    /// </summary>
    public static VirtualPadComponent Pads;

    /// <summary>
    /// The stand-in's keys for a pad's A and B buttons, its right trigger, both shoulders together (eject) and
    /// its left stick up, left and right.
    /// </summary>
    public static readonly Keys PadA = VirtualPadComponent.ButtonKeys[0], PadB = VirtualPadComponent.ButtonKeys[1],
        PadThrottle = VirtualPadComponent.AxisKeys[5, 1], PadUp = VirtualPadComponent.AxisKeys[1, 0],
        PadLeft = VirtualPadComponent.AxisKeys[0, 0], PadRight = VirtualPadComponent.AxisKeys[0, 1];

    public static readonly string DataHome = Path.Combine(Path.GetTempPath(), "BelbeTroTests" + Environment.ProcessId);

    /// <summary>
    /// The game after its start: the load screen has run its steps and the main menu is up.
    /// Other tests build their own collection managers, so the game's is put back each time.
    /// </summary>
    public static Game1 Game
    {
        get
        {
            if (game == null)
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataHome);
                game = new Game1();
                Pads = new VirtualPadComponent(game, 3);
                game.Components.Add(Pads);
                game.RunOneFrame();
                colMan = null;
                Until(() => ScreenManager.colMan != null && Screen<MainMenuScreen>() != null && Top.ScreenState == ScreenState.Active, 600);
                colMan = ScreenManager.colMan;
                // The first start asks to sign in, above the menu: yes.
                SignInAsked = Top is MessageBoxScreen;
                if (SignInAsked)
                {
                    Press(Keys.Enter);
                    Until(() => Top is MainMenuScreen && Top.ScreenState == ScreenState.Active, 300);
                }
            }
            ScreenManager.colMan = colMan;
            return game;
        }
    }

    public static ScreenManager Screens
    {
        get { return game.Components.OfType<ScreenManager>().First(); }
    }

    /// <summary>
    /// The topmost screen of that type on the stack, or null.
    /// </summary>
    public static T Screen<T>() where T : GameScreen
    {
        return Screens.GetScreens().OfType<T>().LastOrDefault();
    }

    public static GameScreen Top
    {
        get { return Screens.GetScreens().Last(); }
    }

    /// <summary>
    /// Runs frames, drawing every tenth and the last.
    /// </summary>
    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            Frame(i % 10 == 9 || i == count - 1);
        }
    }

    public static void Seconds(float seconds)
    {
        Frames((int)(seconds / FrameTime));
    }

    /// <summary>
    /// Runs frames until the condition holds; fails after maxFrames.
    /// </summary>
    public static void Until(Func<bool> condition, int maxFrames)
    {
        for (int i = 0; !condition(); i++)
        {
            if (i >= maxFrames)
                throw new TimeoutException("Not reached in " + maxFrames + " frames; top screen " + Top.GetType().Name);
            Frame(i % 10 == 9);
        }
        Frame(true);
    }

    static void Frame(bool draw)
    {
        TimeSpan step = TimeSpan.FromSeconds(FrameTime);
        total += step;
        GameTime time = new GameTime(total, step);
        setKeys.Invoke(null, new object[] { keys });
        pumpEvents.Invoke(platform.GetValue(game), null);
        doUpdate.Invoke(game, new object[] { time });
        if (draw)
            doDraw.Invoke(game, new object[] { time });
        if (RunQueued)
            runQueued.Invoke(null, null);
    }

    /// <summary>
    /// Presses and releases the keys together, a frame each.
    /// </summary>
    public static void Press(params Keys[] pressed)
    {
        keys.AddRange(pressed);
        Frame(false);
        foreach (Keys key in pressed)
            keys.Remove(key);
        Frame(false);
    }

    /// <summary>
    /// Presses the keys together on that pad of the stand-in (0 is PlayerIndex.One): its digit chooses the pad.
    /// The game sees a pad a frame after its keys.
    /// </summary>
    public static void PadPress(int pad, params Keys[] pressed)
    {
        Press(pressed.Append(Keys.D1 + pad).ToArray());
    }

    /// <summary>
    /// Holds the keys down until Release.
    /// </summary>
    public static void Hold(params Keys[] held)
    {
        keys.AddRange(held.Where(k => !keys.Contains(k)));
    }

    public static void Release(params Keys[] released)
    {
        foreach (Keys key in released)
            keys.Remove(key);
    }

    /// <summary>
    /// Back to a fresh main menu, with Play selected, as the podium leaves for it, and the race and party rules
    /// and the kart choices as a new game has them.
    /// </summary>
    public static MainMenuScreen ToMainMenu()
    {
        Game1 g = Game;
        GameOptions options = colMan.options;
        options.Stop();
        foreach (GameScreen screen in Screens.GetScreens())
            Screens.RemoveScreen(screen);
        options.State = GameState.PlayerSelect;
        // The rules and the kart choices a new game starts with; an earlier test may have changed them.
        (options.HumanOnly, options.PenaltiesEnabled, options.WinnerTakesItAllEnabled) = (false, true, true);
        (options.MaxPartyRoundCount, options.LapCount, options.ItemsMode) = (5, 3, ItemMode.Shop);
        foreach (PlayerObject player in colMan.players.objects.OfType<PlayerObject>())
            player.carIndex = 0;
        Screens.AddScreen(new BackgroundScreen());
        Screens.AddScreen(new MainMenuScreen());
        Until(() => Top is MainMenuScreen && Top.ScreenState == ScreenState.Active, 300);
        return (MainMenuScreen)Top;
    }

    /// <summary>
    /// From the main menu: Play, then the keyboard joins (holding Enter), keeps its driver, picks the
    /// kart that many steps to the right and is ready. The one-player mode menu comes up.
    /// </summary>
    public static void JoinKeyboardPlayer(int kartSteps)
    {
        ToMainMenu();
        Press(Keys.Enter);
        Until(() => Top is PlayerSelectScreen && Top.ScreenState == ScreenState.Active, 300);
        Hold(Keys.Enter);
        Frames(5);
        Release(Keys.Enter);
        Frames(2);
        Press(Keys.Enter);
        for (int i = 0; i < kartSteps; i++)
            Press(Keys.Right);
        Press(Keys.Enter);
        Until(() => Top is SinglePlayerModeMenuScreen && Top.ScreenState == ScreenState.Active, 300);
    }

    /// <summary>
    /// From the main menu: Play, then the pads join in turn (A), the first of them taking control, and the
    /// keyboard (holding Enter); each steps through driver and kart to Ready. The multi-player menu comes up.
    /// </summary>
    public static void JoinPlayers(params int[] pads)
    {
        ToMainMenu();
        Press(Keys.Enter);
        Until(() => Top is PlayerSelectScreen && Top.ScreenState == ScreenState.Active, 300);
        foreach (int pad in pads)
            PadPress(pad, PadA);
        Hold(Keys.Enter);
        Frames(5);
        Release(Keys.Enter);
        Frames(2);
        for (int step = 0; step < 2; step++)
        {
            foreach (int pad in pads)
                PadPress(pad, PadA);
            Press(Keys.Enter);
        }
        Until(() => Top is MultiPlayerModeMenuScreen && Top.ScreenState == ScreenState.Active, 300);
    }

    /// <summary>
    /// From an event's loading to its start: each human in a shop leaves it (the keyboard with Esc first, while
    /// another shop keeps Esc from pausing, then each pad with B), and the countdown runs.
    /// </summary>
    public static void EventStart()
    {
        Until(() => Top is GameplayScreen && colMan.options.State >= GameState.PreRace, 900);
        Frames(30);
        foreach (PlayerObject human in colMan.players.InPartyHumanPlayers.OrderBy(p => p.controlType == ControlType.XBox))
        {
            if (human.inShop)
            {
                if (human.controlType == ControlType.XBox)
                    PadPress(human.pNumber, PadB);
                else
                    Press(Keys.Escape);
            }
        }
        Until(() => colMan.options.State == GameState.Race, 600);
    }

    /// <summary>
    /// Ends the event at once (F12, the developer key) and steps through its results.
    /// </summary>
    public static void EventEnd()
    {
        Hold(Keys.F12);
        Until(() => Top is LevelTransitionScreen, 600);
        Release(Keys.F12);
        while (Top is LevelTransitionScreen)
            PressOn<LevelTransitionScreen>(Keys.Enter);
    }

    /// <summary>
    /// Drives the kart with the arrow keys along the track's racing line (its B-class AI ghost),
    /// frame by frame, until the condition holds; fails after maxFrames.
    /// </summary>
    public static void Drive(PlayerObject kart, Func<bool> until, int maxFrames)
    {
        Drive(kart, until, maxFrames, null);
    }

    /// <summary>
    /// The same, heading for a place on the track, where there is one, instead of along the line.
    /// </summary>
    public static void Drive(PlayerObject kart, Func<bool> until, int maxFrames, Vector2? place)
    {
        GhostData line = new GhostData();
        GhostData.LoadGhost("B", colMan.options.CurrentLevel.FilePrefix, line, true);
        List<Vector2> points = line.LapData.Select(p => new Vector2(p.Position.X, p.Position.Y)).ToList();
        Hold(Keys.Up);
        for (int i = 0; !until(); i++)
        {
            if (i >= maxFrames)
                throw new TimeoutException("Not reached in " + maxFrames + " frames of driving; kart at " + kart.position);
            Vector2 pos = new Vector2(kart.position.X, kart.position.Y);
            int nearest = 0;
            for (int p = 1; p < points.Count; p++)
            {
                if (Vector2.DistanceSquared(points[p], pos) < Vector2.DistanceSquared(points[nearest], pos))
                    nearest = p;
            }
            Vector2 toTarget = (place ?? points[(nearest + 30) % points.Count]) - pos;
            // Forward is (-sin, cos) of the body's rotation; Left turns it one way, Right the other.
            Vector2 forward = new Vector2(-(float)Math.Sin(kart.body.rotation), (float)Math.Cos(kart.body.rotation));
            float cross = forward.X * toTarget.Y - forward.Y * toTarget.X;
            Release(Keys.Left, Keys.Right);
            if (cross > 0.1f * toTarget.Length())
                Hold(Keys.Left);
            else if (cross < -0.1f * toTarget.Length())
                Hold(Keys.Right);
            Frame(i % 10 == 9);
        }
        Release(Keys.Up, Keys.Left, Keys.Right);
    }

    /// <summary>
    /// From a track's loading: the keyboard player walks through the shop (Enter on each slot),
    /// waits out the countdown and drives until it has finished the race.
    /// </summary>
    public static PlayerObject RaceToTheFinish()
    {
        PlayerObject me = RaceStart();
        Drive(me, () => me.state >= GameState.Finished, 60 * 60 * colMan.options.LapCount);
        return me;
    }

    /// <summary>
    /// From a track's loading to the start: the keyboard player walks through the shop (Enter on
    /// each slot) and waits out the countdown.
    /// </summary>
    public static PlayerObject RaceStart()
    {
        Until(() => Top is GameplayScreen && colMan.Shop.IsActive, 900);
        PlayerObject me = colMan.players.InPartyHumanPlayers[0];
        while (me.inShop)
            Press(Keys.Enter);
        Until(() => colMan.options.State == GameState.Race, 600);
        return me;
    }

    /// <summary>
    /// Presses the key once the top screen is of that type and fully on.
    /// </summary>
    public static void PressOn<T>(Keys key) where T : GameScreen
    {
        Until(() => Top is T && Top.ScreenState == ScreenState.Active, 600);
        Press(key);
    }
}
