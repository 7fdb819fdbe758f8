/*
 * Defines a light, one-hit seeking enemy that tilts with its acceleration and leaves a white skid
 * trail. Each Update runs the base seeker logic with a fixed deceleration, eases the X and Y tilt
 * toward that frame's velocity change, and adds a skid from the previous position to the current
 * one.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Box2D.Physics;
using GameStateManagement;

namespace DrasaZo
{
    class EnemyMoorey : EnemySeeker
    {
        public EnemyMoorey(Vector2 size, float rotZ, EnemyType eType, Matrix[] bones)
            : base(size, rotZ, (int)eType, false, bones)
        {
            maxLife = 1;
            maxAcc = 10;
            acc = 10;
            bumpable = true;

            body.friction = 1.0f;
            body.mass = 0.25f;

            skidColour = new Color(255, 255, 255);
            vision = 100;
        }

        public override void Update(float deltaTime, float decel, int objNumber)
        {
            // The caller's decel is ignored and 0.5 is passed instead.
            base.Update(deltaTime, 0.5f, objNumber);

            Vector2 velChange = body.velocity - oldVelocity;

            targetRotX = minMaxVel(velChange.X * 150, 20);
            targetRotY = minMaxVel(velChange.Y * 150, 20);

            // Each frame closes deltaTime*5 of the gap to the target tilt, so a 0.016 s frame
            // closes 8%.
            rotX += (targetRotX - rotX) * deltaTime * 5;
            rotY += (targetRotY - rotY) * deltaTime * 5;

            oldVelocity = body.velocity;

            ScreenManager.colMan.backGround.AddSkid(new Skid(position, oldPos, skidColour, deltaTime));
        }
    }
}
