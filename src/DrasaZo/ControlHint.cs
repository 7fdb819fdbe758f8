/*
 * Enumerates the control hints that can be shown. None is the zero value, so a default ControlHint
 * is None.
 */
namespace DrasaZo
{
    public enum ControlHint
    {
        None,
        Accelerate,
        Slide,
        Shoot,
        Reverse,
        Pigs,
        Blank,
        FinalLap,
        Finished,
        NewRecord,
        Ouch,
        Out,
        Eject,
        Chase,
        Run,
        Stuck,
        Ram
    }
}
