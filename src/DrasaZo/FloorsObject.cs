/*
 * Implements track floor pieces whose behaviour depends on their FloorType subtype. Update runs
 * the base movement for only a few types and drives a pickup pad's cooldown. DoDummyCollision
 * applies each type's effect to an object at height zero: jump and boost pads, mines, pit repairs,
 * item pickups and lap markers. Several effects use Collide, an axis-aligned box overlap, as an
 * extra check, and all of them read shared game state through the screen manager's colMan. In edit
 * mode every floor falls back to the base update.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace DrasaZo
{
    public class FloorsObject : ModelObject
    {
        public bool doScaleY = false;

        public const float defaultScaleY = 0.25f;

        /// <summary>
        /// For lap markers, this is the marker's index in the lap order; the next marker is
        /// itemNumber + 1, wrapping to 0.
        /// </summary>
        public int itemNumber = 0;

        /// <summary>
        /// Pickup cooldown in the units of Update's deltaTime; 0 means the pad can hand out an
        /// item.
        /// </summary>
        public float inactiveTimer = 0;

        public Vector2 OriginalPos;

        public float OriginalRot;

        PivotState pivotState;

        public FloorsObject(Vector2 size, float rotation, int subType, Matrix[] bones, bool isStatic, Box2D.Physics.RigidBody body)
            : base(size, subType, bones, isStatic, true, body)
        {
            maxLife = 1;

            hasDeathSound = false;

            doRotation = true;

            bumpable = true;

            rotZ = rotation;

            updateLev = UpdateLevel.physics;

            DoesGravity = false;

            isMasked = false;

            maskColour = Color.White.ToVector4();

            InitBones();

            // The floor starts fully desaturated with saturation enabled; for pickup pads, Update
            // then keeps saturation equal to the cooldown.
            saturation = 0.0f;

            DoSaturate = true;
        }

        public override void Update(float deltaTime, float decel, int objNumber)
        {
            // In edit mode every floor type gets the base update, bypassing the per-type rules
            // below.
            if (GameStateManagement.ScreenManager.colMan.InEditMode)
            {
                base.Update(deltaTime, decel, objNumber);
                return;
            }

            // During play only Static, ArrowL, ArrowR and House run the base update; the other
            // types are driven by collisions or by the pickup timer.
            switch ((FloorType)subType)
            {
                case FloorType.Free:
                    break;
                case FloorType.Static:
                    base.Update(deltaTime, decel, objNumber);
                    break;
                case FloorType.Pickup:
                    // The cooldown counts down and is clamped at 0, and saturation mirrors it: a
                    // pad that was just used reads 1 and falls to 0 as it becomes usable again.
                    inactiveTimer -= deltaTime;
                    if (inactiveTimer < 0)
                    {
                        inactiveTimer = 0;
                    }
                    saturation = inactiveTimer;
                    break;
                case FloorType.LapMarker:
                    break;
                case FloorType.ArrowL:
                case FloorType.ArrowR:
                    base.Update(deltaTime, decel, objNumber);
                    break;
                case FloorType.StartPosition:
                    break;
                case FloorType.Boost:
                    break;
                case FloorType.Jump:
                    break;
                case FloorType.Mine:
                    break;
                case FloorType.Container:
                    break;
                case FloorType.House:
                    base.Update(deltaTime, decel, objNumber);
                    break;
                default:
                    break;
            }
        }

        public void InitBones()
        {
        }

        public override void HitBullet(BaseObject source)
        {
            // Only shots from a player recolour a floor, and only when the floor is colourable;
            // the floor takes that player's mask colour as its target.
            if (source is PlayerObject && IsColourable)
            {
                PlayerObject player = (PlayerObject)source;
                SetTargetColour(player.maskColour);
                DoSaturate = true;
            }
        }

        /// <summary>
        /// Delegates to FloorsCollection's rule for this floor's subType.
        /// </summary>
        public bool IsSubDivisionType
        {
            get { return FloorsCollection.IsSubDivisionType(subType); }
        }

        public override void DoDummyCollision(ModelObject obj, float deltaTime)
        {
            // Inactive floors have no effect. Effects also apply only when the object's height is
            // exactly 0, so an object in the air passes over without triggering anything.
            if (!active) return;

            PlayerObject player = obj as PlayerObject;

            if (obj.position.Z == 0.0f)
            {
                switch ((FloorType)subType)
                {
                    case FloorType.Free:
                        break;
                    case FloorType.Static:
                        break;
                    case FloorType.Jump:
                        // A jump needs an object affected by gravity whose box overlaps the pad.
                        // Upward speed is raised to 11 only when it is below 10, so an object
                        // already rising at 10 or more keeps its speed; the sound plays on every
                        // qualifying call.
                        if (obj.DoesGravity && Collide(obj))
                        {
                            if (obj.velZ < 10.0f)
                            {
                                obj.velZ = 11.0f;
                            }
                            GameStateManagement.ScreenManager.colMan.audioManager.Play3DCue(SoundCue.JumpPad, this);
                        }
                        break;
                    case FloorType.Boost:
                        // Boost pads do nothing in the Breeding state.
                        if (GameStateManagement.ScreenManager.colMan.options.State == GameState.Breeding)
                        {
                            return;
                        }
                        if (player != null)
                        {
                            // The sound plays only when the charge is exactly 0, but the charge is
                            // set to 2 on every call, so staying on the pad does not repeat the
                            // sound.
                            if (player.movement.boostCharge == 0.0f)
                            {
                                GameStateManagement.ScreenManager.colMan.audioManager.Play3DCue(SoundCue.BoostPad, this);
                            }
                            player.movement.boostCharge = 2.0f; ;
                        }
                        break;
                    case FloorType.Mine:
                        // A mine goes off only for a player that is affected by gravity, is not
                        // invincible and overlaps the pad.
                        if ((obj.DoesGravity) &&
                            (player != null) &&
                            (!player.IsInvincible) &&
                            (Collide(obj)))
                        {
                            GameStateManagement.ScreenManager.colMan.booms.New(2.0f,
                                obj.position.X,
                                obj.position.Y,
                                0);
                            obj.velZ = 10.0f;
                            // Random kicks: Next(10) gives 0 to 9, so each velocity axis shifts by
                            // -5 to 4, and Next(60) - 30 shifts the spin by -30 to 29. The
                            // adjusted body velocity is then copied into velX and velY.
                            obj.body.velocity.X += (float)GameStateManagement.ScreenManager.colMan.rand.Next(10) - 5.0f;
                            obj.body.velocity.Y += (float)GameStateManagement.ScreenManager.colMan.rand.Next(10) - 5.0f;
                            obj.velX = obj.body.velocity.X;
                            obj.velY = obj.body.velocity.Y;
                            obj.body.angularVelocity += (float)GameStateManagement.ScreenManager.colMan.rand.Next(60) - 30.0f;
                            obj.rotZ = obj.body.angularVelocity;
                            // The mine damages itself by 1 with no source, then deals 1 to the
                            // object with the mine as the source.
                            Hit(1, null);
                            obj.Hit(1, this);
                        }
                        break;
                    case FloorType.Container:
                        break;
                    case FloorType.House:
                        break;
                    case FloorType.Pits:
                        if (player != null)
                        {
                            // Repairs happen only while PitWaitCount is below 0, and setting it to
                            // 3 afterwards gates the next repair. Outside Battle the player is
                            // healed and its pod undone, and items are reset only when the shop is
                            // enabled.
                            if (player.PitWaitCount < 0)
                            {
                                if (GameStateManagement.ScreenManager.colMan.options.GameType != GameType.Battle)
                                {
                                    player.Heal();
                                    player.UndoPod();
                                }
                                if (GameStateManagement.ScreenManager.colMan.options.ShopEnabled)
                                {
                                    player.ResetItems();
                                }
                                player.PitWaitCount = 3;
                                GameStateManagement.ScreenManager.colMan.audioManager.Play3DCue(SoundCue.PitRepair, player);
                            }
                        }
                        break;
                    case FloorType.Pickup:
                        // Pickup pads serve only players, and only while the cooldown is 0.
                        if ((player != null) &&
                            (inactiveTimer == 0.0f))
                        {
                            for (int i = 0; i < player.items.Length; i++)
                            {
                                PlayerItem item = player.items[i];
                                // The first empty slot, marked by subType 0, receives a random
                                // item type.
                                if (item.subType == 0)
                                {
                                    if (GameStateManagement.ScreenManager.colMan.options.GameType == GameType.Battle)
                                    {
                                        // Battle skips type 1. With 8 item definitions this is 2 +
                                        // Next(6), giving 2 to 7, while other modes use 1 +
                                        // Next(7), giving 1 to 7.
                                        item.subType = 2 + GameStateManagement.ScreenManager.colMan.rand.Next(GameStateManagement.ScreenManager.colMan.playerItems.ItemDefs.Length - 2);
                                    }
                                    else
                                    {
                                        item.subType =
                                            1 +
                                            GameStateManagement.ScreenManager.colMan.rand.Next(
                                            GameStateManagement.ScreenManager.colMan.playerItems.ItemDefs.Length - 1);
                                    }
                                    // This check runs after the slot was filled, so it switches
                                    // only when the selected slot is some other empty slot.
                                    if (player.items[player.currentWeapon].subType == 0)
                                    {
                                        player.currentWeapon = i;
                                    }
                                    // Rechargeable items start at their definition's RechargeRate;
                                    // all others start at a charge of 1.
                                    if (item.Rechargable)
                                    {
                                        item.Charge = item.Def.RechargeRate;
                                    }
                                    else
                                    {
                                        item.Charge = 1;
                                    }
                                    // Moving i past the end stops the loop, so one pickup fills at
                                    // most one slot; the pad then goes inactive for 1 unit of
                                    // time.
                                    i = player.items.Length;
                                    inactiveTimer = 1;
                                    GameStateManagement.ScreenManager.colMan.particles.NewQuestionPoof(player.position);
                                    GameStateManagement.ScreenManager.colMan.audioManager.Play3DCue(SoundCue.ItemPickup, player);
                                }
                            }
                        }
                        break;
                    case FloorType.ArrowL:
                    case FloorType.ArrowR:
                        break;
                    case FloorType.StartPosition:
                        break;
                    case FloorType.LapMarker:
                        if (player != null)
                        {
                            // Nothing happens on a track with no lap markers.
                            if (GameStateManagement.ScreenManager.colMan.floors.lapMarkerCount > 0)
                            {
                                // The next marker wraps: with 4 markers, touching marker 3 passes
                                // marker 0 as the next target.
                                int nextMarker = itemNumber + 1;
                                if (nextMarker >= GameStateManagement.ScreenManager.colMan.floors.lapMarkerCount)
                                {
                                    nextMarker = 0;
                                }
                                player.IncrementLapCounter(itemNumber, GameStateManagement.ScreenManager.colMan.floors.lapMarkers[nextMarker]);
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// An axis-aligned overlap test. On each axis, one of the edges of either box must lie
        /// strictly inside the other box's span, so boxes that only touch at an edge do not
        /// collide. For example, floor X 0..4 and object X 3..6 overlap because the object's min of
        /// 3 lies inside 0..4.
        /// </summary>
        bool Collide(ModelObject obj)
        {
            AABB floorAABB = PooMath.GetBoundingBox(this);
            AABB objAABB = PooMath.GetBoundingBox(obj);

            bool overlapX = ((floorAABB.Min.X > objAABB.Min.X) && floorAABB.Min.X < objAABB.Max.X) ||
                (floorAABB.Max.X > objAABB.Min.X && (floorAABB.Max.X < objAABB.Max.X)) ||
                (objAABB.Min.X > floorAABB.Min.X) && (objAABB.Min.X < floorAABB.Max.X) ||
                (objAABB.Max.X > floorAABB.Min.X) && (objAABB.Max.X < floorAABB.Max.X);

            bool overlapY = (floorAABB.Min.Y > objAABB.Min.Y && (floorAABB.Min.Y < objAABB.Max.Y)) ||
                (floorAABB.Max.Y > objAABB.Min.Y && floorAABB.Max.Y < objAABB.Max.Y) ||
                (objAABB.Min.Y > floorAABB.Min.Y && (objAABB.Min.Y < floorAABB.Max.Y)) ||
                (objAABB.Max.Y > floorAABB.Min.Y && (objAABB.Max.Y < floorAABB.Max.Y));

            return overlapX && overlapY;
        }

        /// <summary>
        /// Returns the stored worldMatrix as it is.
        /// </summary>
        public override Matrix Transform()
        {
            return worldMatrix;
        }
    }
}
