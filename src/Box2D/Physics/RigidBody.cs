using Microsoft.Xna.Framework;
using DrasaZo;

namespace Box2D.Physics
{
    /// <summary>
    /// A box in the physics plane (world units, 0..200 across a level). rotation is in radians and
    /// angularVelocity in radians per second. Game code reads and writes the fields in place; the
    /// inverse mass and inertia are worked out from mass and scale on every World.Step, so changes
    /// to either take effect on the next step.
    /// </summary>
    public class RigidBody
    {
        public Vector2 position;
        public float rotation;
        public Vector2 velocity;
        public float angularVelocity;
        /// <summary>
        /// Full width and height of the box.
        /// </summary>
        public Vector2 scale;
        /// <summary>
        /// Half extents of a square that holds the box at any rotation, used by the broad phase.
        /// </summary>
        public Vector2 bb;
        /// <summary>
        /// float.MaxValue (or 0) makes the body immovable.
        /// </summary>
        public float mass;
        public float friction;
        /// <summary>
        /// False for bodies that never move (floors); they are not integrated and are only tested
        /// against moving bodies.
        /// </summary>
        public bool moving;
        /// <summary>
        /// Mirrors the owner's DoesGravity, which is gravity on z (BaseObject.DoGravity); the
        /// world applies none in its plane.
        /// </summary>
        public bool doesGravity;
        public int playerNumber;
        public BodyType bodyType;
        /// <summary>
        /// The game object that gets the contact callbacks, or null.
        /// </summary>
        public BaseObject owner;

        internal float invMass;
        internal float invI;
        /// <summary>
        /// Velocities that push overlapping bodies apart within one step; they move the body but
        /// are dropped after the step, so position correction never adds to its real motion.
        /// </summary>
        internal Vector2 biasVelocity;
        internal float biasAngularVelocity;
        /// <summary>
        /// Order of addition to the world; fixes which body of a pair is body1.
        /// </summary>
        internal int id;

        /// <summary>
        /// Resets the body to a box of the given size at rest at position, and returns it.
        /// </summary>
        public RigidBody Set(BaseObject owner, Vector2 size, Vector2 position, float mass)
        {
            this.owner = owner;
            this.position = position;
            rotation = 0.0f;
            velocity = Vector2.Zero;
            angularVelocity = 0.0f;
            scale = size;
            this.mass = mass;
            friction = 0.2f;
            moving = mass > 0.0f && mass < float.MaxValue;
            UpdateBounds();
            return this;
        }

        internal void UpdateBounds()
        {
            // Half the diagonal, so the square covers the box whatever its rotation.
            float r = 0.5f * scale.Length();
            bb = new Vector2(r, r);
        }

        internal void UpdateMass()
        {
            if (mass > 0.0f && mass < float.MaxValue)
            {
                invMass = 1.0f / mass;
                float inertia = mass * (scale.X * scale.X + scale.Y * scale.Y) / 12.0f;
                invI = inertia > 0.0f ? 1.0f / inertia : 0.0f;
            }
            else
            {
                invMass = 0.0f;
                invI = 0.0f;
            }
        }
    }
}
