/*
 * Adds per-model display state to the physics object: bone matrices, a shader technique index, a
 * mask colour and a saturation level. Update runs the physics update first, then advances timed
 * saturation and colour fades. Flags start these fades, and each fade clears its own flag when it
 * finishes. DoVisibility decides whether dummy objects are drawn, based on the edit-mode flag.
 */
using Box2D.Physics;
using GameStateManagement;
using Microsoft.Xna.Framework;

namespace DrasaZo
{
    public class ModelObject : PhysicsObject
    {
        public Matrix[] bones;
        public float height;
        public float colourChangeTime;
        public int shaderTechnique = 0;
        public Vector4 maskColour = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);
        public Vector4 targetMaskColour = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);

        public float saturation = 1.0f;

        public bool DoSaturate = false;
        public bool DoDesaturate = false;

        public bool DoColorChange = false;

        public bool isMasked = true;
        public bool IsDummyObject = false;
        public bool IsDummyVisible = true;
        public bool IsColourable = false;

        public ModelObject(Vector2 size, int subType, Matrix[] bones, bool isStationary, bool isBumpable)
            : base(size, subType, isStationary, isBumpable)
        {
            this.bones = bones;
        }

        public ModelObject(Vector2 size, int subType, Matrix[] bones, bool isStationary, bool isBumpable, RigidBody body)
            : base(size, subType, isStationary, isBumpable, body)
        {
            this.bones = bones;
        }

        public override void Reset(float x, float y, float z, bool fullReset, float rand)
        {
            base.Reset(x, y, z, fullReset, rand);
            // Recomputes the world matrix after the base reset has moved the object, so it is
            // drawn at the new position before the next update.
            worldMatrix = Transform();
        }

        public override void Update(float deltaTime, float decel, int objNumber)
        {
            base.Update(deltaTime, decel, objNumber);

            // Saturation moves one unit per second, so a fade between 0 and 1 takes about a
            // second; each direction clamps at its end and clears its own flag.
            if (DoSaturate)
            {
                saturation += deltaTime;
                if (saturation > 1)
                {
                    saturation = 1;
                    DoSaturate = false;
                }
            }

            if (DoDesaturate)
            {
                saturation -= deltaTime;
                if (saturation < 0)
                {
                    saturation = 0;
                    DoDesaturate = false;
                }
            }

            if (DoColorChange)
            {
                colourChangeTime += deltaTime;
                // Closes 2*deltaTime of the remaining gap each frame, about 3.3% per frame at 60
                // frames per second, so the colour eases in and then snaps to the target after two
                // seconds.
                maskColour += (targetMaskColour - maskColour) * deltaTime * 2;

                if (colourChangeTime > 2)
                {
                    maskColour = targetMaskColour;
                    DoColorChange = false;
                }
            }
        }

        public void DoVisibility()
        {
            if (ScreenManager.colMan.InEditMode)
            {
                IsVisible = true;
            }
            else
            {
                // Only reached outside edit mode, where the flag was just read as false, so a
                // dummy marked invisible is hidden.
                if (!IsDummyVisible)
                {
                    IsVisible = ScreenManager.colMan.InEditMode;
                }
                else
                    IsVisible = true;
            }
        }

        public void SetTargetColour(Vector4 target)
        {
            targetMaskColour = target;
            DoColorChange = true;
            // Restarting the timer gives each new target its full two-second window before the
            // snap.
            colourChangeTime = 0;
        }

        public virtual void DoDummyCollision(ModelObject obj, float deltaTime)
        {
        }
    }
}
