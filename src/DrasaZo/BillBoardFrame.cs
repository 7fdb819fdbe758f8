/*
 * Names the billboard frames: eight position frames followed by the hint frames.
 */
namespace DrasaZo
{
    public enum BillBoardFrame
    {
        Pos1,
        Pos2,
        Pos3,
        Pos4,
        Pos5,
        Pos6,
        Pos7,
        Pos8,
        HintAccelerate,
        HintSlide,
        HintShoot,
        HintReverse,
        HintPigs,
        HintBlank,
        HintFinalLap,
        HintFinished,
        HintNewRecord,
        HintOuch,
        HintOut,
        HintEject,
        /// <summary>
        /// Up_Arrow is set to 7, the same value as Pos8, so the two compare equal.
        /// </summary>
        Up_Arrow = 7,
    }
}
