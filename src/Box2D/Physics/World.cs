using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using DrasaZo;

namespace Box2D.Physics
{
    /// <summary>
    /// The rigid-body world of a level: boxes in the ground plane (0..200 units), found through a
    /// SpacialGrid, collided through Collision, and pushed apart by sequential impulses with warm
    /// starting. Each step also hands every contact to the game objects that own the bodies.
    /// </summary>
    public class World
    {
        public List<RigidBody> bodies = new List<RigidBody>();
        /// <summary>
        /// The game is seen from above, so the world's plane is the ground and gravity acts across
        /// it, on z, where BaseObject.DoGravity handles it; the solver applies none in the plane.
        /// </summary>
        public Vector2 gravity;
        public int iterations;

        /// <summary>
        /// Overlap let through before position correction pushes bodies apart, and the share of
        /// the rest that is corrected per step.
        /// </summary>
        const float allowedPenetration = 0.01f;
        const float biasFactor = 0.2f;
        /// <summary>
        /// Speed a boom gives a body per unit of distance inside its edge, so a boom of size 3
        /// pushes a body 1 unit from its centre away at 6 units per second.
        /// </summary>
        const float boomPush = 3.0f;

        /// <summary>
        /// How a touching pair is handled: a dummy floor (lap marker, pad, pit...) only senses, a
        /// bullet hits, a player picks a collectible up, anything else is solid.
        /// </summary>
        enum Touch
        {
            Sensor,
            Bullet,
            Pickup,
            Solid
        }

        struct TouchPair
        {
            public RigidBody body1;
            public RigidBody body2;
            public Touch touch;
            public Vector2 position;
            public Vector2 normal;
        }

        List<PhysicsBoom> booms = new List<PhysicsBoom>();
        Dictionary<(RigidBody, RigidBody), Arbiter> arbiters = new Dictionary<(RigidBody, RigidBody), Arbiter>();
        Dictionary<(RigidBody, RigidBody), Arbiter> newArbiters = new Dictionary<(RigidBody, RigidBody), Arbiter>();
        List<Arbiter> solving = new List<Arbiter>();
        List<RigidBody> active = new List<RigidBody>();
        List<TouchPair> touches = new List<TouchPair>();
        SpacialGrid grid = new SpacialGrid(new Vector2(CollectionManager.WorldWidth, CollectionManager.WorldHeight), new Point(20, 20));
        Collision collision = new Collision();
        Contact[] newContacts = new Contact[2];
        Contact[] mergedContacts = new Contact[2];
        int nextId;

        public World(Vector2 gravity, int iterations)
        {
            this.gravity = gravity;
            this.iterations = iterations;
        }

        public void Add(RigidBody body)
        {
            body.id = nextId++;
            bodies.Add(body);
        }

        /// <summary>
        /// Queues an explosion; the next Step pushes the moving bodies within size of pos away
        /// from it, all but the source's own.
        /// </summary>
        public void AddBoom(float size, Vector3 pos, BaseObject source)
        {
            booms.Add(new PhysicsBoom(size, pos, source));
        }

        public void Clear()
        {
            bodies.Clear();
            arbiters.Clear();
            booms.Clear();
        }

        public void Step(float dt)
        {
            float invDt = dt > 0.0f ? 1.0f / dt : 0.0f;

            grid.Clear();
            active.Clear();
            foreach (RigidBody body in bodies)
            {
                if (InPlay(body))
                {
                    body.UpdateBounds();
                    body.UpdateMass();
                    active.Add(body);
                    grid.Add(body);
                }
            }

            ApplyBooms();
            FindContacts();
            DeliverContacts(dt);

            foreach (Arbiter arbiter in solving)
            {
                PreStep(arbiter, invDt);
            }
            for (int i = 0; i < iterations; ++i)
            {
                foreach (Arbiter arbiter in solving)
                {
                    ApplyImpulse(arbiter);
                }
            }

            foreach (RigidBody body in active)
            {
                if (body.moving)
                {
                    body.position += dt * (body.velocity + body.biasVelocity);
                    body.rotation += dt * (body.angularVelocity + body.biasAngularVelocity);
                }
                body.biasVelocity = Vector2.Zero;
                body.biasAngularVelocity = 0.0f;
            }
        }

        /// <summary>
        /// A body takes part while its owner is alive and active and, for a physics object, while
        /// the object is bumpable and the body is still its own (a kart gets a new body on every
        /// level reset). Bodies with no owner always take part.
        /// </summary>
        static bool InPlay(RigidBody body)
        {
            BaseObject owner = body.owner;
            if (owner == null)
            {
                return true;
            }
            if (!owner.active || owner.life < 0)
            {
                return false;
            }
            PhysicsObject physicsOwner = owner as PhysicsObject;
            return physicsOwner == null || (physicsOwner.bumpable && physicsOwner.body == body);
        }

        void ApplyBooms()
        {
            foreach (PhysicsBoom boom in booms)
            {
                Vector2 centre = new Vector2(boom.Pos.X, boom.Pos.Y);
                foreach (RigidBody body in active)
                {
                    if (!body.moving || (body.owner != null && body.owner == boom.Src))
                    {
                        continue;
                    }
                    float z = body.owner != null ? body.owner.z : boom.Pos.Z;
                    Vector3 offset = new Vector3(body.position, z) - boom.Pos;
                    Vector2 away = body.position - centre;
                    if (offset.LengthSquared() < boom.SizeSquared && away != Vector2.Zero)
                    {
                        away.Normalize();
                        body.velocity += away * boomPush * (boom.Size - offset.Length());
                    }
                }
            }
            booms.Clear();
        }

        /// <summary>
        /// Tests every moving body against the bodies in its grid cells. Solid pairs get an
        /// arbiter that keeps the impulses of contacts that persist from the last step.
        /// </summary>
        void FindContacts()
        {
            touches.Clear();
            solving.Clear();
            newArbiters.Clear();

            foreach (RigidBody a in active)
            {
                if (!a.moving)
                {
                    continue;
                }
                foreach (RigidBody b in grid.Get(a.position, a.bb))
                {
                    // Pairs of moving bodies are tested once, from the body added first.
                    if (b == a || (b.moving && b.id < a.id))
                    {
                        continue;
                    }
                    RigidBody body1 = a.id < b.id ? a : b;
                    RigidBody body2 = a.id < b.id ? b : a;

                    Touch touch;
                    if (!Classify(body1, body2, out touch))
                    {
                        continue;
                    }

                    newContacts[0] = new Contact();
                    newContacts[1] = new Contact();
                    int numContacts = collision.Collide(ref newContacts, body1, body2);
                    if (numContacts == 0)
                    {
                        continue;
                    }

                    touches.Add(new TouchPair { body1 = body1, body2 = body2, touch = touch, position = newContacts[0].position, normal = newContacts[0].normal });

                    if (touch == Touch.Solid && body1.invMass + body2.invMass > 0.0f)
                    {
                        var key = (body1, body2);
                        Arbiter old;
                        bool hasOld = arbiters.TryGetValue(key, out old);
                        Arbiter arbiter = Merge(old, hasOld, numContacts, body1, body2);
                        newArbiters[key] = arbiter;
                        solving.Add(arbiter);
                    }
                }
            }

            var swap = arbiters;
            arbiters = newArbiters;
            newArbiters = swap;
        }

        /// <summary>
        /// False for a bullet meeting its own shooter or a bullet of the same shooter.
        /// </summary>
        static bool Classify(RigidBody body1, RigidBody body2, out Touch touch)
        {
            ModelObject model1 = body1.owner as ModelObject;
            ModelObject model2 = body2.owner as ModelObject;
            touch = Touch.Solid;
            if ((model1 != null && model1.IsDummyObject) || (model2 != null && model2.IsDummyObject))
            {
                touch = Touch.Sensor;
            }
            else if (body1.bodyType == BodyType.Bullet || body2.bodyType == BodyType.Bullet)
            {
                touch = Touch.Bullet;
                RigidBody other = body1.bodyType == BodyType.Bullet ? body2 : body1;
                RigidBody bullet = other == body1 ? body2 : body1;
                if ((other.bodyType == BodyType.Player || other.bodyType == BodyType.Bullet) && other.playerNumber == bullet.playerNumber)
                {
                    return false;
                }
            }
            else if ((body1.bodyType == BodyType.Collectible && body2.bodyType == BodyType.Player) ||
                (body1.bodyType == BodyType.Player && body2.bodyType == BodyType.Collectible))
            {
                touch = Touch.Pickup;
            }
            return true;
        }

        /// <summary>
        /// Carries the accumulated impulses of last step's contacts over to this step's contacts
        /// with the same features, so that resting bodies settle quickly.
        /// </summary>
        Arbiter Merge(Arbiter old, bool hasOld, int numContacts, RigidBody body1, RigidBody body2)
        {
            for (int i = 0; i < numContacts; ++i)
            {
                mergedContacts[i] = newContacts[i];
                for (int j = 0; hasOld && j < old.numContacts; ++j)
                {
                    if (SameFeature(newContacts[i].feature, old.contacts[j].feature))
                    {
                        mergedContacts[i].Pn = old.contacts[j].Pn;
                        mergedContacts[i].Pt = old.contacts[j].Pt;
                        break;
                    }
                }
            }

            Arbiter arbiter;
            arbiter.contacts = hasOld ? old.contacts : new Contact[2];
            for (int i = 0; i < numContacts; ++i)
            {
                arbiter.contacts[i] = mergedContacts[i];
            }
            arbiter.numContacts = numContacts;
            arbiter.body1 = body1;
            arbiter.body2 = body2;
            arbiter.friction = (float)Math.Sqrt(body1.friction * body2.friction);
            return arbiter;
        }

        static bool SameFeature(FeaturePair a, FeaturePair b)
        {
            return a.inEdge1 == b.inEdge1 && a.outEdge1 == b.outEdge1 && a.inEdge2 == b.inEdge2 && a.outEdge2 == b.outEdge2;
        }

        /// <summary>
        /// The game's contact callbacks, in the order the pairs were found:
        /// a dummy floor calls DoDummyCollision with the other body's object;
        /// a bullet calls HitBullet(shooter) on what it hit and HitBullet on itself;
        /// a collectible touched by a player calls HitPlayer(player);
        /// a solid contact with a static body calls HitWall on the moving object, karts touching
        /// call HitPlayer on each other, any other object touching a kart gets HitPlayer(kart)
        /// and an attacking enemy calls HitEnemy on a kart that is not invincible; every moving
        /// object in a solid contact gets DoBump and is marked as touching.
        /// </summary>
        void DeliverContacts(float dt)
        {
            foreach (TouchPair pair in touches)
            {
                BaseObject owner1 = pair.body1.owner;
                BaseObject owner2 = pair.body2.owner;
                // An object killed by an earlier contact of this step (a spent bullet, a
                // collected coin, a mine gone off) touches nothing more.
                if ((owner1 != null && owner1.life < 0) || (owner2 != null && owner2.life < 0))
                {
                    continue;
                }
                switch (pair.touch)
                {
                    case Touch.Sensor:
                        ModelObject sensor = owner1 as ModelObject;
                        ModelObject sensed = owner2 as ModelObject;
                        if (sensor == null || !sensor.IsDummyObject)
                        {
                            sensor = owner2 as ModelObject;
                            sensed = owner1 as ModelObject;
                        }
                        if (sensed != null && !sensed.IsDummyObject)
                        {
                            sensor.DoDummyCollision(sensed, dt);
                        }
                        break;
                    case Touch.Bullet:
                        BaseObject bullet = pair.body1.bodyType == BodyType.Bullet ? owner1 : owner2;
                        BaseObject target = bullet == owner1 ? owner2 : owner1;
                        BulletObject bulletObject = bullet as BulletObject;
                        if (target != null)
                        {
                            target.HitBullet(bulletObject != null ? bulletObject.source : bullet);
                        }
                        if (bullet != null)
                        {
                            bullet.HitBullet(target);
                        }
                        break;
                    case Touch.Pickup:
                        PhysicsObject collectible = (pair.body1.bodyType == BodyType.Collectible ? owner1 : owner2) as PhysicsObject;
                        PlayerObject collector = (pair.body1.bodyType == BodyType.Player ? owner1 : owner2) as PlayerObject;
                        if (collectible != null && collector != null)
                        {
                            collectible.HitPlayer(collector);
                        }
                        break;
                    case Touch.Solid:
                        DeliverSolid(pair);
                        break;
                }
            }
        }

        static void DeliverSolid(TouchPair pair)
        {
            PhysicsObject object1 = pair.body1.owner as PhysicsObject;
            PhysicsObject object2 = pair.body2.owner as PhysicsObject;

            // The contact normal points from body1 to body2; HitWall gets it pointing away from
            // the wall.
            if (!pair.body1.moving)
            {
                if (object2 != null)
                {
                    object2.HitWall(pair.position, pair.normal);
                }
            }
            else if (!pair.body2.moving)
            {
                if (object1 != null)
                {
                    object1.HitWall(pair.position, -pair.normal);
                }
            }
            else
            {
                PlayerObject player1 = object1 as PlayerObject;
                PlayerObject player2 = object2 as PlayerObject;
                if (player1 != null && player2 != null)
                {
                    player1.HitPlayer(player2);
                    player2.HitPlayer(player1);
                }
                else if (player1 != null && object2 != null)
                {
                    MeetPlayer(object2, player1);
                }
                else if (player2 != null && object1 != null)
                {
                    MeetPlayer(object1, player2);
                }
            }

            if (pair.body1.moving && object1 != null)
            {
                object1.DoBump(object2);
                object1.isTouching = true;
            }
            if (pair.body2.moving && object2 != null)
            {
                object2.DoBump(object1);
                object2.isTouching = true;
            }
        }

        /// <summary>
        /// AttackTest is asked before HitPlayer, which may switch the enemy off.
        /// </summary>
        static void MeetPlayer(PhysicsObject other, PlayerObject player)
        {
            if (other.AttackTest(player) && !player.IsInvincible)
            {
                CollectionManager colMan = GameStateManagement.ScreenManager.colMan;
                player.HitEnemy(ref colMan);
            }
            other.HitPlayer(player);
        }

        static void PreStep(Arbiter arbiter, float invDt)
        {
            RigidBody body1 = arbiter.body1;
            RigidBody body2 = arbiter.body2;
            for (int i = 0; i < arbiter.numContacts; ++i)
            {
                Contact c = arbiter.contacts[i];
                Vector2 r1 = c.position - body1.position;
                Vector2 r2 = c.position - body2.position;

                // Effective mass along the normal and the tangent.
                float rn1 = MathPhysics.Dot(r1, c.normal);
                float rn2 = MathPhysics.Dot(r2, c.normal);
                float kNormal = body1.invMass + body2.invMass;
                kNormal += body1.invI * (MathPhysics.Dot(r1, r1) - rn1 * rn1) + body2.invI * (MathPhysics.Dot(r2, r2) - rn2 * rn2);
                c.massNormal = 1.0f / kNormal;

                Vector2 tangent = MathPhysics.Cross(c.normal, 1.0f);
                float rt1 = MathPhysics.Dot(r1, tangent);
                float rt2 = MathPhysics.Dot(r2, tangent);
                float kTangent = body1.invMass + body2.invMass;
                kTangent += body1.invI * (MathPhysics.Dot(r1, r1) - rt1 * rt1) + body2.invI * (MathPhysics.Dot(r2, r2) - rt2 * rt2);
                c.massTangent = 1.0f / kTangent;

                // Overlap past the allowance is pushed out over the next steps, through the bias
                // velocities; Pnb sums this step's bias impulses.
                c.bias = -biasFactor * invDt * Math.Min(0.0f, c.separation + allowedPenetration);
                c.Pnb = 0.0f;

                // Warm start with last step's impulses.
                Push(body1, body2, r1, r2, c.Pn * c.normal + c.Pt * tangent);

                c.r1 = r1;
                c.r2 = r2;
                arbiter.contacts[i] = c;
            }
        }

        static void ApplyImpulse(Arbiter arbiter)
        {
            RigidBody body1 = arbiter.body1;
            RigidBody body2 = arbiter.body2;
            for (int i = 0; i < arbiter.numContacts; ++i)
            {
                Contact c = arbiter.contacts[i];

                // Normal impulse, kept non-negative in total so bodies are only ever pushed apart.
                float vn = MathPhysics.Dot(RelativeVelocity(body1, body2, c.r1, c.r2), c.normal);
                float dPn = c.massNormal * (-vn);
                float pn0 = c.Pn;
                c.Pn = Math.Max(pn0 + dPn, 0.0f);
                dPn = c.Pn - pn0;

                Push(body1, body2, c.r1, c.r2, dPn * c.normal);

                // Position correction impulse on the bias velocities alone.
                Vector2 dvb = body2.biasVelocity + MathPhysics.Cross(body2.biasAngularVelocity, c.r2) - body1.biasVelocity - MathPhysics.Cross(body1.biasAngularVelocity, c.r1);
                float dPnb = c.massNormal * (-MathPhysics.Dot(dvb, c.normal) + c.bias);
                float pnb0 = c.Pnb;
                c.Pnb = Math.Max(pnb0 + dPnb, 0.0f);
                dPnb = c.Pnb - pnb0;

                Vector2 pnb = dPnb * c.normal;
                body1.biasVelocity -= body1.invMass * pnb;
                body1.biasAngularVelocity -= body1.invI * MathPhysics.Cross(c.r1, pnb);
                body2.biasVelocity += body2.invMass * pnb;
                body2.biasAngularVelocity += body2.invI * MathPhysics.Cross(c.r2, pnb);

                // Friction impulse, limited in total by friction times the normal impulse.
                Vector2 tangent = MathPhysics.Cross(c.normal, 1.0f);
                float vt = MathPhysics.Dot(RelativeVelocity(body1, body2, c.r1, c.r2), tangent);
                float dPt = c.massTangent * (-vt);
                float maxPt = arbiter.friction * c.Pn;
                float pt0 = c.Pt;
                c.Pt = MathHelper.Clamp(pt0 + dPt, -maxPt, maxPt);
                dPt = c.Pt - pt0;

                Push(body1, body2, c.r1, c.r2, dPt * tangent);

                arbiter.contacts[i] = c;
            }
        }

        /// <summary>
        /// Velocity of body2 relative to body1 at the contact point.
        /// </summary>
        static Vector2 RelativeVelocity(RigidBody body1, RigidBody body2, Vector2 r1, Vector2 r2)
        {
            return body2.velocity + MathPhysics.Cross(body2.angularVelocity, r2) - body1.velocity - MathPhysics.Cross(body1.angularVelocity, r1);
        }

        /// <summary>
        /// Applies impulse p to body2 and -p to body1, at their contact offsets.
        /// </summary>
        static void Push(RigidBody body1, RigidBody body2, Vector2 r1, Vector2 r2, Vector2 p)
        {
            body1.velocity -= body1.invMass * p;
            body1.angularVelocity -= body1.invI * MathPhysics.Cross(r1, p);
            body2.velocity += body2.invMass * p;
            body2.angularVelocity += body2.invI * MathPhysics.Cross(r2, p);
        }
    }
}
