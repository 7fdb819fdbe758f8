/*
 * Checks the avatar animation player in two ways. A hand-built keyframe list is sampled at chosen
 * times to confirm blending between keyframes, holding after the last one, and wrapping or
 * stopping at the end. Animation data built into the content is then loaded, played for 100 ms,
 * and a bone with a non-identity keyframe must have left identity.
 */
using System;
using System.Collections.Generic;
using CustomAvatarAnimation;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Xunit;

namespace BelbeTro.Tests
{
    public class AvatarAnimationTests
    {
        /// <summary>
        /// All sixteen elements are compared to four decimal places, because a blended matrix comes
        /// out of float arithmetic and exact equality would fail on rounding.
        /// </summary>
        static void AssertNear(Matrix expected, Matrix actual)
        {
            float[] e = Matrix.ToFloatArray(expected);
            float[] a = Matrix.ToFloatArray(actual);
            for (int i = 0; i < 16; i++)
                Assert.Equal(e[i], a[i], 4);
        }

        [Fact]
        public void ThePlayerBlendsBetweenKeyframesAndLoops()
        {
            // Bone 9 turns from rest to 0.8 radians over the first second of a two second
            // animation, given out of order.
            List<Keyframe> keyframes = new List<Keyframe>
            {
                new Keyframe { Bone = 9, Time = TimeSpan.FromSeconds(1), Transform = Matrix.CreateRotationX(0.8f) * Matrix.CreateTranslation(0, 2, 0) },
                new Keyframe { Bone = 9, Time = TimeSpan.Zero, Transform = Matrix.Identity },
            };
            CustomAvatarAnimationPlayer player = new CustomAvatarAnimationPlayer("Test", TimeSpan.FromSeconds(2), keyframes, new List<ExpressionKeyframe>());

            // At 0.5 s, halfway between the keyframes at 0 and 1 s, the expected matrix halves
            // both the 0.8 rotation and the 2 unit translation.
            player.Update(TimeSpan.FromSeconds(0.5), true);
            // The player fills a transform for all 71 bones, not only keyframed ones; bone 0 has
            // no keyframes and stays identity.
            Assert.Equal(71, player.BoneTransforms.Count);
            AssertNear(Matrix.CreateRotationX(0.4f) * Matrix.CreateTranslation(0, 1, 0), player.BoneTransforms[9]);
            AssertNear(Matrix.Identity, player.BoneTransforms[0]);

            // Past the last keyframe the bone holds it.
            player.Update(TimeSpan.FromSeconds(1), true);
            AssertNear(Matrix.CreateRotationX(0.8f) * Matrix.CreateTranslation(0, 2, 0), player.BoneTransforms[9]);

            // 1.5 + 1 wraps to 0.5 when looping; without looping it stops at the end.
            player.Update(TimeSpan.FromSeconds(1), true);
            AssertNear(Matrix.CreateRotationX(0.4f) * Matrix.CreateTranslation(0, 1, 0), player.BoneTransforms[9]);
            // From 0.5 s, three more seconds without looping would reach 3.5 s; time stops at the
            // 2 s end, past the last keyframe, so the 1 s pose holds.
            player.Update(TimeSpan.FromSeconds(3), false);
            AssertNear(Matrix.CreateRotationX(0.8f) * Matrix.CreateTranslation(0, 2, 0), player.BoneTransforms[9]);
        }

        [Fact]
        public void TheAvatarAnimationsLoadFromTheBuiltContent()
        {
            // As PlayerCollection.LoadContent loads and poses them.
            ContentManager content = new ContentManager(new GameServiceContainer());
            foreach (string name in new[] { "PodAvatar", "CarAvatar" })
            {
                CustomAvatarAnimationData data = content.Load<CustomAvatarAnimationData>("Content\\Fighters\\" + name);
                Assert.Equal(name, data.Name);
                Assert.True(data.Length > TimeSpan.Zero);
                Assert.NotEmpty(data.ExpressionKeyframes);

                CustomAvatarAnimationPlayer player = new CustomAvatarAnimationPlayer(data.Name, data.Length, data.Keyframes, data.ExpressionKeyframes);
                player.Update(TimeSpan.FromMilliseconds(100), false);
                // The check assumes the first keyframe found with a non-identity transform already
                // moves its bone at 100 ms.
                Keyframe moved = data.Keyframes.Find(k => k.Transform != Matrix.Identity);
                Assert.NotEqual(Matrix.Identity, player.BoneTransforms[moved.Bone]);
            }
        }
    }
}
