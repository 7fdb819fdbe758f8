/*
 * Describes one contact point between two bodies: its position, normal, offsets, separation,
 * accumulated impulses, cached masses and bias, plus the edges that meet there.
 */
namespace Box2D.Physics
{
    using Microsoft.Xna.Framework;

    /// <summary>
    /// Records the incoming and outgoing edge on each body that together identify this contact's
    /// feature.
    /// </summary>
    public struct FeaturePair
    {
        public Collision.EdgeNumbers inEdge1;
        public Collision.EdgeNumbers outEdge1;
        public Collision.EdgeNumbers inEdge2;
        public Collision.EdgeNumbers outEdge2;
    }

    public struct Contact
    {
        public Vector2 position;
        public Vector2 normal;
        public Vector2 r1, r2;
        public float separation;
        public float Pn;	// accumulated normal impulse
        public float Pt;	// accumulated tangent impulse
        public float Pnb;	// accumulated normal impulse for position bias
        public float massNormal, massTangent;
        public float bias;
        public FeaturePair feature;
    }
}
