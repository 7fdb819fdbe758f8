using System;
using Microsoft.Xna.Framework.GamerServices;

namespace CustomAvatarAnimation
{
    /// <summary>
    /// The facial expression an animation shows from Time until the next expression keyframe.
    /// </summary>
    public class ExpressionKeyframe
    {
        public TimeSpan Time;

        public AvatarExpression Expression;
    }
}
