using System;
using System.Collections.Generic;

namespace CustomAvatarAnimation
{
    /// <summary>
    /// A keyframed avatar animation as loaded from content (an XmlImporter asset read back by
    /// MonoGame's reflective reader, so every field here is in the file).
    /// </summary>
    public class CustomAvatarAnimationData
    {
        public string Name;

        /// <summary>Running time of one pass; a looping player wraps here.</summary>
        public TimeSpan Length;

        /// <summary>Bone keyframes in any order; bones with none stay at identity.</summary>
        public List<Keyframe> Keyframes;

        public List<ExpressionKeyframe> ExpressionKeyframes;
    }
}
