/*
 * A bumpable, colourable cone enemy with 100 life. Each update it runs the base enemy update and
 * then damps its own linear and angular velocity.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace DrasaZo
{
    class EnemyCone : EnemyObject
    {
        public EnemyCone(Vector2 size, float rotZ, Matrix[] bones) : base(size, rotZ, (int)EnemyType.Cone, bones)
        {
            DoSaturate = false;
            DoColorChange = true;
            maxLife = 100;
            bumpable = true;
            IsColourable = true;
            saturation = 0;
        }

        public override void Update(float deltaTime, float decel, int objNumber)
        {
            float decelCone = 1f;

            // The base update always gets a fixed 0.5 deceleration; the decel argument passed in
            // is not used.
            base.Update(deltaTime, 0.5f, objNumber);

            // Each velocity component loses velocity × deltaTime × 1 per update. For example, at
            // deltaTime 0.016 a speed of 10 drops by 0.16, about 1.6% per frame.
            body.velocity.X -= (body.velocity.X) * deltaTime * decelCone;
            body.velocity.Y -= (body.velocity.Y) * deltaTime * decelCone;

            body.angularVelocity -= (body.angularVelocity) * deltaTime * decelCone;
        }
    }
}
