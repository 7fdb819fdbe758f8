/*
 * Groups two colliding rigid bodies with their contact points, contact count and friction.
 */
namespace Box2D.Physics
{
    using Microsoft.Xna.Framework;

    public struct Arbiter
    {
        public Contact[] contacts;
        public int numContacts;
        public RigidBody body1;
        public RigidBody body2;
        public float friction;
    }
}
