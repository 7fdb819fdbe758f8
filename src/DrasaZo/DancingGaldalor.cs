/*
 * Poses a celebrating figure for one player each frame, in one of two modes chosen by the player's
 * head index and whether the player has an Avatar. In the figure mode, DoInput turns the left
 * stick into pose values, or into a dance after a second of idle input, and Update chains nine
 * bone matrices from feet to head. In the avatar mode, Update advances a looping Celebrate
 * animation and reads the head position from the animated bones, and Draw renders only this mode.
 * LoadContent must run before Update or Draw in the avatar mode, since it creates the animation
 * and the bone list.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

namespace DrasaZo
{
    public class DancingGaldalor
    {
        /// <summary>
        /// Slots are indexed by DDBone values, and Update rewrites their matrices every frame in
        /// the figure mode.
        /// </summary>
        public DDPart[] Bones = new DDPart[9];
        public Vector3 position = new Vector3(0, 0, 0);
        /// <summary>
        /// Shifts the hip in the ground plane; DoInput sets it and the three rotations below from
        /// the stick every frame.
        /// </summary>
        private Vector2 crutchOffset = new Vector2();
        private Vector2 legRotation = new Vector2();
        private Vector2 bodyRotation = new Vector2();
        private Vector2 armRotation = new Vector2();
        /// <summary>
        /// Update sets both matrices: balloonMatrix places the balloon, and avatarMatrix is the
        /// avatar's world transform used by DrawAvatar.
        /// </summary>
        public Matrix balloonMatrix, avatarMatrix;

        public PlayerObject player;
        /// <summary>
        /// Multiplies every stick-driven pose value, so 0 freezes the figure and 2 doubles each
        /// swing.
        /// </summary>
        public float effortDelta = 1.0f;

        public AvatarAnimation avatarAni;
        public List<Matrix> bonesWorldSpace;
        public Matrix headMatrix;
        /// <summary>
        /// Starts above the 1-second idle threshold, so a player with no stick input dances from
        /// the first frame.
        /// </summary>
        float delayTimer = 3.0f;
        /// <summary>
        /// Angle of the Z rotation applied to the feet and the hip.
        /// </summary>
        public float rotation = MathHelper.ToRadians(180);

        public DancingGaldalor(PlayerObject player, float effortDelta)
        {
            this.player = player;
            this.effortDelta = effortDelta;
        }

        public void LoadContent(Microsoft.Xna.Framework.Content.ContentManager content)
        {
            // The avatar mode needs this animation and the bone list before its first Update.
            avatarAni = new AvatarAnimation(AvatarAnimationPreset.Celebrate);

            // All 71 entries are filled with identity, so entry 19 can be read in Update even
            // before the avatar is Ready.
            bonesWorldSpace = new List<Matrix>(71);

            for (int i = 0; i < 71; i++)
            {
                bonesWorldSpace.Add(Matrix.Identity);
            }
        }

        public void Draw(Matrix view, Matrix proj, Color c)
        {
            if (player != null)
            {
                Vector4 col = c.ToVector4();
                Vector4 white = player.maskColour;
                white.W = col.W;
                Matrix viewProj = view * proj;

                // Uses the same test as Update, so avatarMatrix here was set by Update's avatar
                // branch.
                if (player.headIndex < CollectionManager.GALDALORHEADS || player.Avatar == null)
                {
                    // Heads without an avatar are not drawn here.
                }
                else
                {
                    DrawAvatar(view, proj, col, viewProj);
                }
            }
        }

        public void DrawAvatar(Matrix view, Matrix proj, Vector4 whiteCol, Matrix viewProj)
        {
            // The renderer's matrices are set again before every draw, because the view and
            // projection come from the caller.
            player.Avatar.World = avatarMatrix;
            player.Avatar.View = view;
            player.Avatar.Projection = proj;

            player.Avatar.Draw(avatarAni);
        }

        internal void Update(float deltaTime)
        {
            if (player != null)
            {
                // A head index below GALDALORHEADS, or no Avatar, selects the figure mode.
                if (player.headIndex < CollectionManager.GALDALORHEADS || player.Avatar == null)
                {
                    DoInput(deltaTime);
                    int i;
                    for (i = 0; i < 9; i++)
                    {
                        // Every slot first gets a translation spaced 0.5 apart along X, for
                        // example slot 3 at position.X + 1.5. The DDBone slots set below then
                        // overwrite their own entries.
                        Bones[i].matrix = Matrix.CreateTranslation(position.X + (0.5f * i), position.Y, position.Z);
                    }

                    Matrix rotZMatrix = Matrix.CreateRotationZ(rotation);

                    // updating position
                    Bones[(int)DDBone.FootL].matrix = Matrix.CreateTranslation(position.X - 0.1f, position.Y, position.Z + 0.1f) * rotZMatrix;
                    // The feet sit 0.1 to each side and 0.1 up. The Z rotation is multiplied after
                    // the translation, so the turn is about the world origin, and a position of
                    // (1,0,0) lands near (-1,0,0).
                    Bones[(int)DDBone.FootR].matrix = Matrix.CreateTranslation(position.X + 0.1f, position.Y, position.Z + 0.1f) * rotZMatrix;
                    // The hip sits 0.45 up and is shifted by the stick-driven crutchOffset; the
                    // legs, body, head and arms all chain from this matrix.
                    Bones[(int)DDBone.Crutch].matrix = Matrix.CreateTranslation(position.X + crutchOffset.X, position.Y + crutchOffset.Y, position.Z + 0.45f) * rotZMatrix;
                    Matrix legRotMatrix = Matrix.CreateRotationY(legRotation.X) * Matrix.CreateRotationX(-legRotation.Y);

                    // Rotation, then a side offset, then the hip matrix, so each leg swings about
                    // its own top and follows the hip.
                    Bones[(int)DDBone.LegL].matrix = (legRotMatrix) * Matrix.CreateTranslation(-0.1f, 0, 0) * Bones[(int)DDBone.Crutch].matrix;
                    Bones[(int)DDBone.LegR].matrix = (legRotMatrix) * Matrix.CreateTranslation(0.1f, 0, 0) * Bones[(int)DDBone.Crutch].matrix;

                    Matrix bodyRotMatrix = Matrix.CreateRotationY(-bodyRotation.X) * Matrix.CreateRotationX(bodyRotation.Y);
                    Bones[(int)DDBone.Body].matrix = bodyRotMatrix * Bones[(int)DDBone.Crutch].matrix;
                    // bodyRotMatrix is applied again on top of the body matrix, so the head leans
                    // twice the body angle, 0.3 above the hip.
                    Bones[(int)DDBone.Head].matrix = bodyRotMatrix * Matrix.CreateTranslation(0, 0, 0.3f) * Bones[(int)DDBone.Body].matrix;
                    Matrix toHead = Matrix.CreateTranslation(new Vector3(0, 0, 0.38f));
                    // The balloon widens with penalties: 4 penalties give an X scale of 1.2 and a
                    // Z scale of 1.4, placed 0.38 above the head.
                    balloonMatrix = Matrix.CreateScale(new Vector3(1 + (player.stats.penaltyCount * 0.05f), 1, 1 + (player.stats.penaltyCount * 0.1f))) * toHead * Bones[(int)DDBone.Head].matrix;

                    Matrix armRotMatrix = Matrix.CreateRotationY(-armRotation.X) * Matrix.CreateRotationZ(armRotation.Y);

                    Bones[(int)DDBone.ArmL].matrix = (Matrix.CreateRotationY(-armRotation.X) * Matrix.CreateRotationZ(armRotation.Y)) * Matrix.CreateTranslation(-0.1f, 0, 0.2f) * Bones[(int)DDBone.Body].matrix;
                    // The negated Z angle makes the right arm mirror the left one.
                    Bones[(int)DDBone.ArmR].matrix = (Matrix.CreateRotationY(-armRotation.X) * Matrix.CreateRotationZ(-armRotation.Y)) * Matrix.CreateTranslation(0.1f, 0, 0.2f) * Bones[(int)DDBone.Body].matrix;
                    headMatrix = Bones[(int)DDBone.Head].matrix;
                }
                else
                {
                    Matrix toHead = Matrix.CreateTranslation(new Vector3(0, 0, 0.38f));
                    // In the avatar mode the balloon has no head transform in it; headMatrix below
                    // carries the placement.
                    balloonMatrix = Matrix.CreateScale(new Vector3(1 + (player.stats.penaltyCount * 0.05f), 1, 1 + (player.stats.penaltyCount * 0.1f))) * toHead;

                    // Rotates the avatar 90° about X and 180° about Z, then moves it to the
                    // position with X negated.
                    avatarMatrix = Matrix.CreateRotationX(MathHelper.ToRadians(90)) * Matrix.CreateRotationZ(MathHelper.ToRadians(180)) * Matrix.CreateTranslation(-position.X, position.Y, position.Z);
                    // The animation and bones advance only once the renderer is Ready; until then
                    // bonesWorldSpace keeps its previous values.
                    if (player.Avatar.State == AvatarRendererState.Ready)
                    {
                        // The second argument loops the animation.
                        avatarAni.Update(TimeSpan.FromSeconds(deltaTime), true);
                        PooMath.BonesToWorldSpace(player.Avatar, avatarAni.BoneTransforms, bonesWorldSpace);
                    }

                    // Combines entry 19 of the world-space bone list with the shared balloon
                    // matrix.
                    headMatrix = PlayerCollection.AvatarBalloonMatrix * bonesWorldSpace[19];
                }
            }
        }

        private void DoInput(float deltaTime)
        {
            // Reads the player's input through the shared controls object, using the player's
            // control type and input index.
            PlayerInput input = GameStateManagement.ScreenManager.colMan.controls.GetInput(deltaTime, player.controlType, player.inputIndex, player, true);

            // Any stick movement resets the timer to 0, so the dance needs more than one further
            // second of idle input.
            if (input.leftStick == Vector2.Zero)
            {
                delayTimer += deltaTime;
                if (delayTimer > 1.0f)
                {
                    // The dance is sin(10t): at delayTimer 1.2, X = sin(12) ≈ -0.54.
                    input.leftStick.X = (float)Math.Sin(delayTimer * 10);
                    // Only the player with LastRacePosition 0 also gets the cosine on Y, which
                    // traces a circle; the others only sway side to side.
                    if (player.stats.LastRacePosition == 0)
                    {
                        input.leftStick.Y = (float)Math.Cos(delayTimer * 10);
                    }
                }
            }
            else
            {
                delayTimer = 0;
            }

            // Gains are 0.1 for the hip, 0.25 for the legs and body, and 0.5 for the arms. Full X
            // stick with effortDelta 1 gives 0.1 units, 0.25 rad and 0.5 rad.
            crutchOffset.X = input.leftStick.X * 0.1f * effortDelta;
            crutchOffset.Y = input.leftStick.Y * 0.1f * effortDelta;

            legRotation.X = input.leftStick.X * 0.25f * effortDelta;
            legRotation.Y = input.leftStick.Y * 0.25f * effortDelta;

            bodyRotation.X = input.leftStick.X * 0.25f * effortDelta;
            bodyRotation.Y = input.leftStick.Y * 0.25f * effortDelta;

            armRotation.X = input.leftStick.X * 0.5f * effortDelta;
            armRotation.Y = input.leftStick.Y * 0.5f * effortDelta;
        }
    }
}
