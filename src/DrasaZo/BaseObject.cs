/*
 * Holds the simulation state the game's objects share: working coordinates x, y, z with their
 * velocities, life, sizes, rotation and animation counters. Reset places and activates an object,
 * and each Update then moves it by its velocity. When DoesGravity is set, Update also applies
 * gravity and track landing, kills an object that leaves the world boundary, copies x, y, z into
 * position and positionShadow, and rebuilds worldMatrix. Damage goes through Hit, which lowers
 * life and calls kill. Outside edit mode, kill only sets life to -1, and the deactivation happens
 * at the end of Update. The IAudioEmitter members expose position and velocity, so 3D cues follow
 * the object.
 */
using System;
using Microsoft.Xna.Framework;
using DrasaZo;
using Microsoft.Xna.Framework.Audio;
using GameStateManagement;

namespace DrasaZo
{
    /// <summary>
    /// Base game object with position, velocity, life, gravity and hit tests. x, y
    /// and z are the working values, and position is kept in sync with them during Update.
    /// </summary>
    public class BaseObject : IAudioEmitter
    {
        /// <summary>
        /// Mirrors x, y, z after each Reset and Update. Transform compares it with oldPos to decide
        /// whether worldMatrix must be rebuilt.
        /// </summary>
        public Vector3 position = new Vector3(0, 0, 0);
        /// <summary>
        /// This class writes only X and Y here.
        /// </summary>
        public Vector3 positionShadow = new Vector3(0, 0, 0);
        public float x;
        public float y;
        public float z;
        protected float oldX;
        protected float oldY;

        public float velX;
        public float velY;
        public float velZ;
        public int life = 1;
        public bool bumpable = true;
        public bool hitObject;
        public bool hitWall;
        public int maxLife;
        public bool DoesGravity = false;
        public String deathSound = "SmallDeath";
        public bool hasDeathSound = false;
        public float rotX;
        public float rotY;
        public float rotZ;
        public bool doRotation = true;

        public float tickCount;
        public float size;
        public float sizeX;
        public float sizeY;
        public float tSize;
        
        public bool active;
        public int frame;
        public int subType;
        public float aniCount;
        public float aniRate;

        public Microsoft.Xna.Framework.Matrix worldMatrix;

        /// <summary>
        /// Holds the position at the start of the current Update. DoGravity uses it to tell whether
        /// the object was above the floor on the previous frame.
        /// </summary>
        public Vector3 oldPos = new Vector3(-1, -1, -1);
        public UpdateLevel updateLev = UpdateLevel.standard;

        public bool IsFalling = false;
        public bool IsVisible = true;

        /// <summary>
        /// Uses one size for the hit box and for the render scale tSize. The object stays inactive
        /// until Reset.
        /// </summary>
        public BaseObject(float size, int subType)
        {
            this.subType = subType;

            this.size = size;
            this.sizeX = size;
            this.sizeY = size;
            this.tSize = size;

            this.active = false;

            this.maxLife = 1;
        }

        /// <summary>
        /// Takes separate X and Y hit sizes, while size and the render scale tSize stay at 1.
        /// </summary>
        public BaseObject(Vector2 size, int subType)
        {
            this.subType = subType;

            this.size = 1.0f;
            this.sizeX = size.X;
            this.sizeY = size.Y;
            this.tSize = 1.0f;

            this.active = false;

            this.maxLife = 1;
        }

        /// <summary>
        /// Places and activates the object with zero velocity and full life. rand offsets the
        /// animation counter by half its value: rand = 0.6 starts aniCount at 0.3, so objects reset
        /// together do not animate in step.
        /// </summary>
        public virtual void Reset(float x, float y, float z, bool fullReset, float rand) // having seperate methods lets objects be reset differently, otherwise a lot of different overloads are needed
        {
            this.x = x;
            this.y = y;
            this.z = z;

            this.position.X = x;
            this.position.Y = y;
            this.position.Z = z;

            this.positionShadow.X = x;
            this.positionShadow.Y = y;

            this.velX = 0;
            this.velY = 0;
            this.velZ = 0;

            life = maxLife;

            this.active = true;

            tickCount = 0;
            aniCount = rand * 0.5f;
            IsFalling = false;
        }

        public virtual void Deactivate()
        {
            this.active = false;
        }

        public virtual void kill(int source)
        {
            kill();
        }

        /// <summary>
        /// Outside edit mode the object is only marked dead with life = -1, and Update deactivates
        /// it when it reaches its life check. In edit mode it is deactivated at once.
        /// </summary>
        public virtual void kill()
        {
            if (!ScreenManager.colMan.InEditMode)
            {
                life = -1; // will deafault it to be die next frame anyway 
            }
            else
            {
                this.Deactivate();
            }
        }

        /// <summary>
        /// Clears active directly, without going through life = -1 as kill does.
        /// </summary>
        public virtual void killFell()
        {
            this.active = false;
        }

        protected virtual void SpawnPowerUp(ref CollectionManager colMan, bool pri)
        {
        }

        public virtual void Update(float deltaTime, float decel, int objNumber)
        {
            //position is used and start off as zero, which is where all our objects are at first
            oldPos = position;

            // These flags are cleared every frame, so they report only contacts since the previous
            // Update.
            hitObject = false;
            hitWall = false;

            oldX = x;
            oldY = y;

            tickCount+= deltaTime;
            aniCount += deltaTime;

            // A position moves by its velocity * deltaTime.
            x += velX * deltaTime;
            y += velY * deltaTime;
            z += velZ * deltaTime;

            if (DoesGravity)
                DoGravity(deltaTime);
            
            
            // Leaving the world boundary kills the object, except while the game is in the
            // Breeding state.
            if (!ScreenManager.colMan.WithinWorldBoundary(x, y) && ScreenManager.colMan.options.State != GameState.Breeding)
                kill();
            
            
            position.X = x;
            position.Y = y;
            position.Z = z;

            positionShadow.X = x;
            positionShadow.Y = y;

            //The floor is always in the same place dopey, no need to transform it
            if (!(this is FloorsObject))
            {
                // Floor objects keep the matrix they already have.
                worldMatrix = Transform();
            }

            // Catches life set below zero by kill during this frame or earlier. A life of exactly
            // 0 does not deactivate here.
            if (life < 0)
                Deactivate();
        }

        /// <summary>
        /// Over the track, an object that is not falling lands once z &lt;= 0, and z and velZ are
        /// zeroed. Off the track, dropping below z = -0.1 sets IsFalling, which stays set until
        /// Reset and skips the landing check. Once z then falls below -10, killFell runs.
        /// </summary>
        protected virtual void DoGravity(float deltaTime)
        {
            velZ += CollectionManager.gravity * deltaTime;
            if (ScreenManager.colMan.backGround.IsOnTrack(position))
            {
                if (!IsFalling)
                {
                    if (z <= 0.0f)
                    {
                        z = 0.0f;
                        velZ = 0.0f;

                        PlayerObject obj = this as PlayerObject;
                        // oldPos.Z > 0 means the human player was airborne at the start of this
                        // Update. The bump therefore plays once on landing, not on every frame the
                        // player rests at z = 0.
                        if (obj != null && obj.controlType.IsHuman && oldPos.Z > 0)
                        {
                            PlaySound3D(SoundCue.Bump);
                        }
                    }
                    
                }
                    
            }
            else if(z < -0.1f)
            {
                IsFalling = true;
            }

            if (IsFalling)
            {
                if (z < -10)
                {
                    killFell();
                }
                    
            }
        }

        /// <summary>
        /// leftOver is the damage beyond the remaining life, taken before subtracting. Life 3 hit
        /// for 5 gives leftOver 2 and life -2, which kills. Life 3 hit for 1 gives leftOver -2 and
        /// life 2.
        /// </summary>
        public virtual int Hit(int amount, BaseObject source)
        {
            int leftOver = amount - life;
            life -= amount;

            if (life <= 0)
                kill();

            return leftOver;
        }

        public virtual void HitWall(Vector2 contactPos, Vector2 normal)
        {
            hitWall = true;
        }

        protected virtual void HitFloor(ref CollectionManager colMan, float vel)
        {
            hitWall = true;
        }

        public virtual void HitEnemy()
        {
        }

        public virtual void HitEnemy(ref CollectionManager colMan)
        {
        }

        public virtual void HitBullet(BaseObject source)
        {
            Hit(1, source);
        }

        /// <summary>
        /// Axis-aligned overlap test. This object's half-extent is sizeY / 2 on both axes, and
        /// hitSizeX and hitSizeY are the other box's half-extents. Comparisons are strict: with x =
        /// 0, sizeY = 2, hitX = 1.5 and hitSizeX = 0.5, the edges meet at 1 and no hit is reported.
        /// </summary>
        public virtual Boolean IsHit(float hitX, float hitY, float hitSizeX, float hitSizeY)
        {
            float sizeX = this.sizeY / 2;
            if (this.x + sizeX > hitX - hitSizeX && this.x - sizeX < hitX + hitSizeX &&
                this.y + sizeX > hitY - hitSizeY && this.y - sizeX < hitY + hitSizeY)
                return true;

            return false;
        }

        /// <summary>
        /// Same test, but the full sizeY is this object's half-extent on both axes, and the single
        /// hitSize is the other box's half-extent.
        /// </summary>
        public virtual bool IsHit(float hitX, float hitY, float hitSize)
        {
            if (this.x + sizeY > hitX - hitSize && this.x - sizeY < hitX + hitSize &&
                this.y + sizeY > hitY - hitSize && this.y - sizeY < hitY + hitSize)
                return true;

            return false;
        }

        /// <summary>
        /// Returns the stored worldMatrix when position has not changed since the start of Update,
        /// so a change to rotation or tSize alone does not rebuild it. Otherwise it composes scale,
        /// then yaw-pitch-roll from the degree angles (rotY as yaw, rotX as pitch), then
        /// translation to x, y, z.
        /// </summary>
        public virtual Matrix Transform()
        {
            Matrix w;
            if (oldPos == position)
            {
                w = worldMatrix;
            }
            else
            {
                if (doRotation)
                    w = Matrix.CreateScale(tSize) * Matrix.CreateFromYawPitchRoll(MathHelper.ToRadians(rotY), MathHelper.ToRadians(rotX), MathHelper.ToRadians(rotZ))
                * Matrix.CreateTranslation(new Vector3(x, y, z));
                else
                    w = Matrix.CreateScale(tSize) * Matrix.CreateTranslation(new Vector3(x, y, z));
            }

            return w;
        }

        public void DoBump(ref CollectionManager colMan, BaseObject hitter)
        {

        }

        public virtual void DoObjectCollisions(ref CollectionManager colMan, int objNumber)
        {
        }

        /// <summary>
        /// Moves x, y, z and position only. positionShadow and worldMatrix follow on the next
        /// Update.
        /// </summary>
        public virtual void SetPosition(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.position = new Vector3(x, y, z);
        }

        public virtual bool AttackTest(PlayerObject player)
        {
            return false;
        }

        #region IAudioEmitter Members

        //Audio!

        public virtual Vector3 Position
        {
            get { return position; }
        }

        public virtual Vector3 Forward
        {
            get { return Microsoft.Xna.Framework.Vector3.Forward; }
        }

        public Vector3 Up
        {
            // Z is the up axis in this world, matching the gravity and floor checks on z.
            get { return Microsoft.Xna.Framework.Vector3.UnitZ; }
        }

        public Vector3 Velocity
        {
            get { return new Vector3(velX, velY, velZ); }
        }

        public void PlaySound3D(SoundCue cueName)
        {
            // Passes this object to the audio manager as the emitter, so the cue is placed from
            // Position and Velocity.
            ScreenManager.colMan.audioManager.Play3DCue(cueName, this);
        }

        #endregion
    }
}
