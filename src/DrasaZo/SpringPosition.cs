/*
 * Keeps a point half a unit from a target matrix's translation, on the side where the point
 * already was, and builds a translation matrix at that point.
 */
using Microsoft.Xna.Framework;

namespace DrasaZo
{
    public class SpringPosition
    {
        public Vector3 Pos;
        public float Stiffness = 550f;
        public float Damping = 21f;
        public Vector3 TargetOffset = new Vector3(0, -1f, 0);
        public Vector3 Vel; //velocity
        public Matrix World;

        public void Update(Matrix target, float deltaTime)
        {
            Vector3 targ = target.Translation;

            Vector3 diff = Pos - targ;
            // With the target at the origin and Pos at (0,3,4), the direction is (0,0.6,0.8), so
            // Pos becomes (0,0.3,0.4); if Pos sits exactly on the target, it is placed half a unit
            // below.
            Vector3 force = diff == Vector3.Zero ? Vector3.Zero : Vector3.Normalize(diff) * 0.5f;

            if (force == Vector3.Zero)
                force = new Vector3(0f, -.5f, 0f);

            Pos = targ + force;
            World = Matrix.CreateTranslation(Pos);
        }
    }
}
