/*
 * Lists the game sequencing styles: series, party, random and single.
 */
namespace DrasaZo
{
    public enum GameLoopType
    {
        Series,
        Party,
        Random,
        Single
    }
}
