/*
 * Lists the game modes. Race is the zero value, so it is the default.
 */
namespace DrasaZo
{
    public enum GameType
    {
        Race,
        Battle,
        Drag,
        TimeTrial,
        Infection
    }
}
