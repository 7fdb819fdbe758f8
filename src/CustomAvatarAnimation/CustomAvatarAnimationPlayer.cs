using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace CustomAvatarAnimation
{
    /// <summary>
    /// Plays a CustomAvatarAnimationData on an avatar: after each Update, BoneTransforms holds
    /// every bone blended between its two keyframes around the current time (held at its first
    /// and last keyframe outside them), and Expression the latest expression keyframe.
    /// </summary>
    public class CustomAvatarAnimationPlayer : CustomAvatarAnimationData, IAvatarAnimation
    {
        /// <summary>Bones in an avatar skeleton.</summary>
        const int BoneCount = 71;

        TimeSpan currentTime = TimeSpan.Zero;

        /// <summary>Each bone's keyframes in time order; null for a bone that has none.</summary>
        List<Keyframe>[] boneKeyframes = new List<Keyframe>[BoneCount];

        List<ExpressionKeyframe> expressionsInOrder;

        Matrix[] boneTransforms = new Matrix[BoneCount];
        ReadOnlyCollection<Matrix> boneTransformsView;

        AvatarExpression expression;

        public CustomAvatarAnimationPlayer(string name, TimeSpan length, List<Keyframe> keyframes, List<ExpressionKeyframe> expressionKeyframes)
        {
            Name = name;
            Length = length;
            Keyframes = keyframes;
            ExpressionKeyframes = expressionKeyframes;

            foreach (Keyframe keyframe in keyframes)
            {
                if (boneKeyframes[keyframe.Bone] == null)
                    boneKeyframes[keyframe.Bone] = new List<Keyframe>();
                boneKeyframes[keyframe.Bone].Add(keyframe);
            }
            foreach (List<Keyframe> list in boneKeyframes)
            {
                if (list != null)
                    list.Sort((a, b) => a.Time.CompareTo(b.Time));
            }

            expressionsInOrder = new List<ExpressionKeyframe>(expressionKeyframes);
            expressionsInOrder.Sort((a, b) => a.Time.CompareTo(b.Time));

            boneTransformsView = new ReadOnlyCollection<Matrix>(boneTransforms);
            Pose();
        }

        public ReadOnlyCollection<Matrix> BoneTransforms
        {
            get { return boneTransformsView; }
        }

        public AvatarExpression Expression
        {
            get { return expression; }
        }

        /// <summary>
        /// Moves the animation on by elapsedAnimationTime (backwards if negative). A looping
        /// animation wraps within Length; otherwise it stops at its start or end.
        /// </summary>
        public void Update(TimeSpan elapsedAnimationTime, bool loop)
        {
            long ticks = (currentTime + elapsedAnimationTime).Ticks;
            long length = Length.Ticks;

            if (length <= 0)
            {
                ticks = 0;
            }
            else if (loop)
            {
                ticks %= length;
                if (ticks < 0)
                    ticks += length;
            }
            else
            {
                ticks = Math.Max(0, Math.Min(length, ticks));
            }

            currentTime = new TimeSpan(ticks);
            Pose();
        }

        void Pose()
        {
            for (int bone = 0; bone < BoneCount; bone++)
            {
                List<Keyframe> keys = boneKeyframes[bone];

                if (keys == null)
                {
                    boneTransforms[bone] = Matrix.Identity;
                    continue;
                }

                // The last keyframe at or before the current time.
                int i = keys.Count - 1;
                while (i >= 0 && keys[i].Time > currentTime)
                    i--;

                if (i < 0)
                {
                    boneTransforms[bone] = keys[0].Transform;
                }
                else if (i == keys.Count - 1)
                {
                    boneTransforms[bone] = keys[i].Transform;
                }
                else
                {
                    Keyframe from = keys[i];
                    Keyframe to = keys[i + 1];
                    float amount = (float)((currentTime - from.Time).Ticks / (double)(to.Time - from.Time).Ticks);
                    boneTransforms[bone] = Blend(from.Transform, to.Transform, amount);
                }
            }

            // The latest expression keyframe at or before the current time; before them all,
            // the first.
            if (expressionsInOrder.Count > 0)
            {
                int e = 0;
                while (e + 1 < expressionsInOrder.Count && expressionsInOrder[e + 1].Time <= currentTime)
                    e++;
                expression = expressionsInOrder[e].Expression;
            }
        }

        /// <summary>
        /// Blends two bone transforms by parts: scale and translation linearly, rotation along
        /// the shortest arc, so a turning bone keeps its length.
        /// </summary>
        static Matrix Blend(Matrix from, Matrix to, float amount)
        {
            Vector3 fromScale, toScale, fromTranslation, toTranslation;
            Quaternion fromRotation, toRotation;

            from.Decompose(out fromScale, out fromRotation, out fromTranslation);
            to.Decompose(out toScale, out toRotation, out toTranslation);

            return Matrix.CreateScale(Vector3.Lerp(fromScale, toScale, amount)) *
                   Matrix.CreateFromQuaternion(Quaternion.Slerp(fromRotation, toRotation, amount)) *
                   Matrix.CreateTranslation(Vector3.Lerp(fromTranslation, toTranslation, amount));
        }
    }
}
