/*
 * Indexes the menu graphics. Main menu entries come first, then grouped option choices for game
 * modes, items, laps, CC classes and rounds, then the CPU, penalty and WTA toggles, and finally a
 * feedback button.
 */
namespace DrasaZo
{
    public enum MenuGraphic
    {
        Play,
        Instructions,
        Options,
        Credits,
        Exit,
        RaceSeries,
        TimeTrial,
        ItemsShop,
        ItemsPickup,
        ItemsOff,
        Laps1,
        Laps3,
        Laps5,
        Laps10,
        Back,
        CC250,
        CC500,
        CC1000,
        Battle,
        Drag,
        Random,
        Party,
        Rounds5,
        Rounds10,
        Rounds15,
        Rounds20,
        CPUOff,
        CPUOn,
        PenaltiesOff,
        PenaltiesOn,
        WTAOff,
        WTAOn,
        Infected,
        FeedbackButton
    }
}
