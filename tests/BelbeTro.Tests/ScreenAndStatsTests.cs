/*
 * These tests check the game's screen transitions, a player's race statistics, the results table
 * and keyboard text entry, all through one shared running game. Each test moves that game through
 * GameRunner by going to the menu, stepping frames and holding keys, then reads the state the
 * screens, stats or table expose. Private fields are read by reflection where no public member
 * holds the value. The "Game" collection keeps these tests from running in parallel with others
 * that share the same game.
 */
using System.Linq;
using System.Reflection;
using DrasaZo;
using GameStateManagement;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

/// <summary>
/// The rules under the screens and the race bookkeeping: screen transitions, a player's statistics, a
/// results line, the keyboard text.
/// </summary>
[Collection("Game")]
public class ScreenAndStatsTests
{
    static float TickCount(GameScreen screen)
    {
        // The field is looked up by name, so if it is renamed GetField returns null and the call
        // throws.
        return (float)typeof(GameScreen).GetField("tickCount", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(screen);
    }

    [Fact]
    public void ScreensTransitionOnGoHiddenWhenCoveredAndLeaveWhenExited()
    {
        GameRunner.ToMainMenu();
        var box = new MessageBoxScreen("?");
        GameRunner.Screens.AddScreen(box);

        // 0.2 s on: half way after 0.1 s, fully on after.
        GameRunner.Frames(6);
        // Six frames make 0.1 s of tickCount, so each runner frame is 1/60 s, and half of the 0.2
        // s transition leaves the position at 0.5.
        Assert.Equal(ScreenState.TransitionOn, box.ScreenState);
        Assert.Equal(0.5f, box.TransitionPosition, 2);
        Assert.True(box.IsActive);
        Assert.Equal(0.1f, TickCount(box), 3);
        // Thirteen frames make about 0.217 s, past the 0.2 s transition, so alpha reaches its full
        // 255.
        GameRunner.Frames(7);
        Assert.Equal(ScreenState.Active, box.ScreenState);
        Assert.Equal(255, box.TransitionAlpha);

        // A popup above a screen leaves it showing; a full screen above hides it.
        MainMenuScreen menu = GameRunner.Screen<MainMenuScreen>();
        Assert.Equal(ScreenState.Active, menu.ScreenState);
        // The menu stays Active in state, but it is not IsActive because the box above it holds
        // focus.
        Assert.False(menu.IsActive);
        var options = new OptionsMenuScreen();
        GameRunner.Screens.AddScreen(options);
        // Forty frames let the options screen finish coming on, and only then is the box under it
        // reported Hidden.
        GameRunner.Frames(40);
        Assert.Equal(ScreenState.Hidden, box.ScreenState);

        options.ExitScreen();
        Assert.True(options.IsExiting);
        // Fifteen frames into its exit the screen is still listed and in TransitionOff; twenty
        // more frames remove it.
        GameRunner.Frames(15);
        Assert.Contains(options, GameRunner.Screens.GetScreens());
        Assert.Equal(ScreenState.TransitionOff, options.ScreenState);
        GameRunner.Frames(20);
        Assert.DoesNotContain(options, GameRunner.Screens.GetScreens());
        GameRunner.Frames(15);
        Assert.Equal(ScreenState.Active, box.ScreenState);
    }

    [Fact]
    public void ClearingARaceKeepsTheSeriesAndTheAwardFollowsTheSeriesPlace()
    {
        var stats = new PlayerStats
        {
            raceDistanceSquared = 9, shotsFiredForward = 4, shotsFiredBackwards = 3, awardString = "Agro,",
            awardTotal = 1, racePoints = 3, totalColours = 12, racePenaltyCount = 1,
            LastRacePosition = 2, compRacePoints = 7, CompPosition = 1, penaltyCount = 2
        };
        // ShotsFired adds the two directions, 4 + 3 = 7, and RaceDistance is the square root of 9,
        // which is 3.
        Assert.Equal(7, stats.ShotsFired);
        Assert.Equal(3f, stats.RaceDistance);

        stats.ClearRaceStats();
        Assert.Equal(0, stats.ShotsFired + stats.awardTotal + stats.racePoints + stats.totalColours + stats.racePenaltyCount);
        Assert.Equal("", stats.awardString);
        Assert.Equal(0f, stats.RaceDistance);
        // The series fields survive ClearRaceStats while every race-only field goes to zero or
        // empty.
        Assert.Equal((2, 7, 1, 2), (stats.LastRacePosition, stats.compRacePoints, stats.CompPosition, stats.penaltyCount));

        // CompPosition counts from zero: 0 gives Gold, 1 Silver, 2 Bronze and 3 None.
        Assert.Equal(Award.Silver, stats.CurrentAward);
        stats.CompPosition = 0;
        Assert.Equal(Award.Gold, stats.CurrentAward);
        stats.CompPosition = 2;
        Assert.Equal(Award.Bronze, stats.CurrentAward);
        stats.CompPosition = 3;
        Assert.Equal(Award.None, stats.CurrentAward);

        stats.ClearAllStats();
        Assert.Equal((0, 0, 0, 0), (stats.LastRacePosition, stats.compRacePoints, stats.CompPosition, stats.penaltyCount));
    }

    [Fact]
    public void AResultsLineShowsItsPlaceAndPointsThenTheSeriesPlace()
    {
        GameRunner.JoinKeyboardPlayer(2);
        CollectionManager colMan = ScreenManager.colMan;
        colMan.players.FillParty();
        PlayerObject[] players = colMan.players.InGamePlayers;
        for (int i = 0; i < players.Length; i++)
        {
            players[i].lapPosition = i;
            players[i].stats.LastRacePosition = i;
            // The first three get 3, 2 and 1 race points, the rest 0, and series points run down
            // from 10 for player 0.
            players[i].stats.racePoints = i < 3 ? 3 - i : 0;
            players[i].stats.compRacePoints = 10 - i;
        }
        // The last of the race leads the series.
        players[7].stats.compRacePoints = 20;
        FieldInfo points = typeof(ResultTableLine).GetField("_points", BindingFlags.Instance | BindingFlags.NonPublic);

        ResultsTable table = colMan.resultsTable;
        table.Init(players, true, false);
        ResultTableLine first = table.lines[0];
        Assert.Same(players[0], first.Player);
        Assert.Equal("1st", first.Position);
        // A line shows series points and then the race gain in brackets; player 7 gained nothing,
        // so its line has no bracket.
        Assert.Equal("10 (+3)", points.GetValue(first));
        Assert.Equal("8th", table.lines[7].Position);
        Assert.Equal("20", points.GetValue(table.lines[7]));

        // After sorting, the points fold in the race gain, so player 0 shows 10 + 3 = 13. That
        // comes second to player 7's 20 + 0.
        table.SortByCompPoints();
        Assert.Equal("1st", table.lines[7].Position);
        Assert.Equal("20", points.GetValue(table.lines[7]));
        Assert.Equal("2nd", first.Position);
        Assert.Equal("13", points.GetValue(first));
        // The leading line's target is higher on screen, which is the smaller Y.
        Assert.True(table.lines[7].Target.Y < first.Target.Y);
    }

    [Fact]
    public void TheKeyboardTypesWhatItsKeysSay()
    {
        GameRunner.ToMainMenu();
        var keys = new KeyInput();
        GameRunner.Hold(Keys.LeftShift, Keys.D2);
        GameRunner.Frames(1);
        keys.Update();
        // With LeftShift held, D2 types '@'.
        Assert.Equal("@", keys.GetChars());
        // A key still down types nothing more; a new one types itself.
        GameRunner.Release(Keys.LeftShift);
        // D2 is still down, so only the two newly pressed keys type anything.
        GameRunner.Hold(Keys.A, Keys.OemPeriod);
        GameRunner.Frames(1);
        keys.Update();
        // The two keys pressed in one frame are sorted before comparing because their order is not
        // fixed.
        Assert.Equal(new[] { 'a', '.' }.OrderBy(c => c), keys.GetChars().OrderBy(c => c));
        GameRunner.Release(Keys.A, Keys.OemPeriod, Keys.D2);
        GameRunner.Frames(1);
        keys.Update();
        Assert.Equal("", keys.GetChars());
    }
}
