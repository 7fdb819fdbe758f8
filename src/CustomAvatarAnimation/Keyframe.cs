using System;
using Microsoft.Xna.Framework;

namespace CustomAvatarAnimation
{
    /// <summary>
    /// The local transform of one avatar bone at one time of an animation.
    /// </summary>
    public class Keyframe
    {
        /// <summary>Bone index, 0 to 70.</summary>
        public int Bone;

        public TimeSpan Time;

        public Matrix Transform;
    }
}
