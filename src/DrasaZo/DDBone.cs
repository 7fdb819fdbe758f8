/*
 * Names the nine bones of the figure, from Head down to the feet.
 */
namespace DrasaZo
{
    public enum DDBone
    {
        Head,
        Body,
        Crutch,
        ArmL,
        ArmR,
        LegL,
        LegR,
        FootL,
        FootR
    }
}
