/*
 * Names the sound cues the game plays for pickups, shooting, explosions, pads, repairs, falls,
 * ejection warnings, bumps and truffle transfers. Member order fixes each cue's integer value.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;


namespace DrasaZo
{
    public enum SoundCue
    {
        PickupCoin,
        Pickup,
        PickupTruffle,
        ShootRocket,
        ExplodePrimary,
        JumpPad,
        BoostPad,
        PitRepair,
        ItemPickup,
        ColourCount,
        ChargeBoost,
        ShootMine,
        ShootEMD,
        Shoot50Cal,
        FallOut,
        FallOut2,
        PlayerEjectWarning,
        Bump,
        TruffleTransfer
    }
}
