/*
 * Links a game object to a rigid body in the physics world when the object is bumpable, and keeps
 * the two in step. The constructors create or adopt the body; CreateBody sizes it, weights it and
 * adds it to the physics world; SetPosition pushes positions into it. Each Update copies the
 * body's position, velocity and rotation back into the object and registers the object in the
 * collision grid. Update also tracks touching state, which DoBump uses to limit how often the bump
 * sound plays. Non-bumpable objects get no body, and the body accesses here sit behind the
 * bumpable flag.
 */
using Box2D.Physics;
using GameStateManagement;
using Microsoft.Xna.Framework;

namespace DrasaZo
{
    public class PhysicsObject : BaseObject
    {
        public RigidBody body;
        public Vector2 oldVelocity;
        public bool isStatic = false;
        public bool noMansLand = false;
        public bool isTouching = false;
        public bool wasTouching = false;
        public float timeSinceBump = 0f;

        public CollisionGridItemArray gridSlots = new CollisionGridItemArray();

        public PhysicsObject(Vector2 size, int subType, bool isStatic, bool isBumpable)
            : base(size, subType)
        {
            bumpable = isBumpable;
            DoesGravity = true;
            this.isStatic = isStatic;

            // Without the bumpable flag no body is made and body stays null.
            if (bumpable)
            {
                body = CreateBody(subType, size, 0.2f);
            }
            updateLev = UpdateLevel.physics;
        }

        public PhysicsObject(Vector2 size, int subType, bool isStatic, bool isBumpable, RigidBody body)
            : base(size, subType)
        {
            bumpable = isBumpable;
            DoesGravity = true;
            this.isStatic = isStatic;

            if (bumpable)
            {
                if (body == null)
                {
                    this.body = CreateBody(subType, size, 0.2f);
                }
                else
                {
                    this.body = body;
                    // A body made before its object (a floor's) gets the object as its owner.
                    if (body.owner == null)
                    {
                        body.owner = this;
                    }
                }
            }
            updateLev = UpdateLevel.physics;
        }

        public RigidBody CreateBody(int subType, Vector2 size, float friction)
        {
            Vector2 size2 = default(Vector2);
            // Floors pass their size straight through; other objects get twice the size, so (1,2)
            // becomes (2,4).
            if (this is FloorsObject)
            {
                size2 = size;
            }
            else
            {
                size2 = size * 2;
            }

            float myDensity;

            // Static bodies take float.MaxValue and moving ones take the length of size, so (3,4)
            // gives 5; collectibles are then forced to 0.01 whether static or not.
            if (isStatic)
            {
                myDensity = float.MaxValue;
            }
            else
            {
                myDensity = size.Length();
            }

            if (this is CollectibleObject)
            {
                myDensity = 0.01f;
            }

            RigidBody item = new RigidBody().Set(this, size2, default(Vector2), myDensity);
            item.position.X = x;
            item.position.Y = y;
            // The body joins the physics world before its friction and body type are set below.
            ScreenManager.colMan.physics.Add(item);

            item.friction = friction;

            if (this is FloorsObject)
            {
                item.bodyType = BodyType.Indestructable;
            }
            else if (this is EnemyObject)
            {
                item.bodyType = BodyType.Enemy;
            }
            else if (this is PlayerObject)
            {
                item.bodyType = BodyType.Player;
                item.playerNumber = ((PlayerObject)this).fighterNumber;
            }
            else if (this is CollectibleObject)
            {
                item.bodyType = BodyType.Collectible;
            }
            else
            {
                item.bodyType = BodyType.Indestructable;
            }

            return item;
        }

        public override void Reset(float x, float y, float z, bool fullReset, float rand)
        {
            base.Reset(x, y, z, fullReset, rand);
            // Runs after the base reset so the virtual SetPosition moves the body too; tickCount
            // then restarts from zero.
            this.SetPosition(x, y, z);
            this.tickCount = 0;
        }

        public override Matrix Transform()
        {
            if (!this.bumpable)
            {
                return base.Transform();
            }
            else
            {
                // Applies scale, then the object's Y turn (kept in degrees, hence the conversion),
                // then the body's Z rotation in radians, then translation; XNA applies these
                // factors left to right.
                return Matrix.CreateScale(this.tSize) * Matrix.CreateRotationY(MathHelper.ToRadians(this.rotY)) * Matrix.CreateRotationZ(this.body.rotation) * Matrix.CreateTranslation(this.position);
            }
        }

        public virtual void DoBump(PhysicsObject otherObj)
        {
            // Sounds only when the object was not touching anything last frame and more than half
            // a second has passed since its last bump. Zeroing the other object's timer, unless
            // that object was already touching, keeps its own DoBump silent for the next half
            // second, so one impact gives one sound.
            if (!wasTouching && timeSinceBump > 0.5f)
            {
                timeSinceBump = 0f;

                if (otherObj != null && !otherObj.wasTouching)
                {
                    otherObj.timeSinceBump = 0f;
                }

                PlaySound3D(SoundCue.Bump);
            }
        }

        public override void SetPosition(float x, float y, float z)
        {
            base.SetPosition(x, y, z);

            FloorsObject castedThis = this as FloorsObject;
            // Floors of a subdivision type leave their body where it is; other bumpable objects
            // move their body with them.
            if (bumpable && (castedThis == null || !castedThis.IsSubDivisionType))
            {
                body.position.X = x;
                body.position.Y = y;
            }
        }

        public virtual void SetPosition(Vector3 pos)
        {
            // Unlike the overload above, this one updates the body whenever the object is
            // bumpable.
            base.SetPosition(pos.X, pos.Y, pos.Z);

            if (bumpable)
            {
                body.position.X = pos.X;
                body.position.Y = pos.Y;
            }
        }

        public override void Update(float deltaTime, float decel, int objNumber)
        {
            timeSinceBump += deltaTime;

            // isTouching restarts as false each frame, and wasTouching keeps last frame's value,
            // which DoBump checks.
            wasTouching = isTouching;
            isTouching = false;

            oldPos = position;
            // Here the body drives the object: its velocity, position and rotation are copied in,
            // with rotation turned from radians into a normalised angle in degrees. Falling or
            // static objects skip this step.
            if (bumpable && !IsFalling && !isStatic)
            {
                velX = body.velocity.X;
                velY = body.velocity.Y;

                x = body.position.X;
                y = body.position.Y;

                body.doesGravity = DoesGravity;
                rotZ = PooMath.NormaliseAngle(MathHelper.ToDegrees(body.rotation));

                float friction = ScreenManager.colMan.backGround.GetFriction(body.position);
                if (this is FloorsObject)
                {
                    // Floors lose velocity in proportion to the ground friction at their position:
                    // with friction 2 and deltaTime 0.1, speed drops by 20% that frame. Spin
                    // decays at a fixed rate of deltaTime.
                    body.velocity.X -= body.velocity.X * deltaTime * 1 * friction;
                    body.velocity.Y -= body.velocity.Y * deltaTime * 1 * friction;
                    body.angularVelocity -= body.angularVelocity * deltaTime * 1;
                }
            }
            base.Update(deltaTime, decel, objNumber);

            // Moving, active bumpable objects are registered in the collision grid after the base
            // update, once their position for this frame is set.
            if (bumpable && !isStatic && active)
            {
                ScreenManager.colMan.collisions.RegisterObject(this);
            }
        }

        public override void Deactivate()
        {
            if (bumpable)
            {
                //remove the object from its spatial partition
                ScreenManager.colMan.collisions.ClearObject(this);

                //remove it from the physics layer
                ScreenManager.colMan.physics.bodies.Remove(body);
            }

            base.Deactivate();
        }

        public virtual void HitPlayer(PlayerObject p)
        {
        }
    }
}
