/*
 * Exposes the position, orientation vectors and velocity that a 3D sound source supplies.
 */
using Microsoft.Xna.Framework;

namespace DrasaZo
{
    public interface IAudioEmitter
    {
        Vector3 Position { get ; }
        Vector3 Forward { get; }
        Vector3 Up { get; }
        Vector3 Velocity { get; }
    }
}
