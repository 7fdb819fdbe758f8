/*
 * Enumerates the projectile kinds. None is the zero value, so a default BulletType is None.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;


namespace DrasaZo
{
    public enum BulletType
    {
        None,
        Rocket,
        HeatSeeker,
        Mine,
        Flare,
        Gun,
        BeamGun
    }
}
