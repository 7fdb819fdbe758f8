/*
 * Lists the four pivot states, alternating a rotating state and a free state for each side.
 */
namespace DrasaZo
{
    public enum PivotState
    {
        RotateLeft,
        FreeReft,
        RotateRight,
        FreeRight
    }
}
