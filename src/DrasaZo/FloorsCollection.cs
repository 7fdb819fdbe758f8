/*
 * Builds and manages a level's floor pieces: track tiles, props, lap markers, start positions and
 * ambient sound sources. New turns one FloorData record into a single object. Outside edit mode,
 * track subdivision types instead become a row of narrower strips that share one static rigid
 * body. CreateFloorObject applies per-type flags, records lap markers and start positions, and
 * precomputes height and world matrix for static pieces. Reset empties every slot and both marker
 * lists together. Update refreshes visibility and colour arrays each frame, and StartAmbientSounds
 * attaches looping cues to ambient floors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Box2D.Physics;
using GameStateManagement;

namespace DrasaZo
{
    /// <summary> A collection of floor objects </summary>
    public class FloorsCollection : InstancedModelCollection
    {
        /// <summary>
        /// Holds the object most recently built by CreateFloorObject, even one that the Pickup rule
        /// then discards by returning null.
        /// </summary>
        public FloorsObject ActiveItem = null;
        /// <summary>
        /// Stays equal to lapMarkers.Count, because both grow together in CreateFloorObject and are
        /// cleared together in Reset.
        /// </summary>
        public int lapMarkerCount = 0;
        public List<LapMarker> lapMarkers = new List<LapMarker>();
        /// <summary>
        /// Start-position objects in creation order; Reset clears the list.
        /// </summary>
        public List<FloorsObject> startPositions = new List<FloorsObject>();
        private float angle = 0;

        /// <summary>
        /// Inactive objects are kept and still processed. The constructor overrides selected
        /// entries of the inherited techniques table and sets heights[0], which CreateFloorObject
        /// reads through heights[subType] for subtype 0.
        /// </summary>
        public FloorsCollection(GraphicsDevice device, string textureName, int maxObjects, CollectionManager colMan)
            : base(device, textureName, maxObjects, () => ScreenManager.colMan.Shaders.CloneInstancedToonWithAnimation(), 15, colMan)
        {
            clearInactive = false;
            ProcessInactive = true;
            techniques[1]                                 = 1;
            techniques[2]                                 = 1;
            techniques[3]                                 = 1;
            techniques[4]                                 = 2;
            techniques[7]                                 = 1;
            techniques[8]                                 = 0;
            techniques[9]                                 = 1;
            techniques[10]                                = 2;
            techniques[11]                                = 1;
            techniques[12]                                = 1;
            heights[0]                                    = 150f;
        }

        /// <summary>
        /// Returns the marker after the given one and wraps past the end: with 4 markers, 3 gives 0
        /// and 1 gives 2. The parameter hides the field of the same name. An empty list gives -1.
        /// The loop only wraps upward, so inputs below -1 come back negative.
        /// </summary>
        public int GetNextLapMarker(int lapMarkerCount)
        {
            if (lapMarkers.Count == 0)
                return -1;
            else
            {
                var nextMarkerNumber = lapMarkerCount + 1;
                while (nextMarkerNumber >= lapMarkers.Count)
                    nextMarkerNumber -= lapMarkers.Count;
                return nextMarkerNumber;
            }
        }

        /// <summary>
        /// Subtypes 1, 2 and 3 are the track types that New splits into strips.
        /// </summary>
        public static bool IsSubDivisionType(int subType)
        {
            if (subType > 0 && subType < 4)
                return true;
            else
                return false;
        }

        public void New(FloorData floorData)
        {
            // In edit mode every record, subdivision type or not, becomes one object with its own
            // body.
            if (ScreenManager.colMan.InEditMode || !IsSubDivisionType(floorData.type))
            {
                // Create the rigid body now as it's used to calculate the world matrix
                var body = new RigidBody().Set(null, new Vector2(floorData.scaleX, floorData.scaleY), Vector2.Zero, float.MaxValue);
                body.position.X = floorData.x;
                body.position.Y = floorData.y;
                body.friction = 0.2f;
                body.rotation = MathHelper.ToRadians(floorData.rot);
                body.bodyType = BodyType.Indestructable;
                body.moving = false;
				// The body joins the physics world before the object is built, so it stays there
				// even when CreateFloorObject returns null.
				ScreenManager.colMan.physics.Add(body);

                FloorsObject newObj = CreateFloorObject(floorData, Color.White.ToVector4(), body);
                if (newObj != null)
                {
                    objects[count] = newObj;
                    base.New(floorData.x, floorData.y, 0f, false);

                    if (newObj.isStatic)
                    {
                        ScreenManager.colMan.collisions.RegisterStaticObject(newObj);
                    }
                    RebuildMatrixAndColourArrays();
                }
            }
            else
            {
                // Create the rigid body now as it's used to calculate the world matrix
                var body = new RigidBody().Set(null, new Vector2(floorData.scaleX, floorData.scaleY), Vector2.Zero, float.MaxValue);
                body.position.X = floorData.x;
                body.position.Y = floorData.y;
                body.friction = 0.2f;
                body.rotation = MathHelper.ToRadians(floorData.rot);
                body.bodyType = BodyType.Indestructable;
                body.moving = false;
                // This single body covers the full tile and is shared by every strip created
                // below.
                ScreenManager.colMan.physics.Add(body);

                // We want our subdivisions such that we always have 3 lines on the track to give the players the correct track width
                // However, we include "n * 3" in the (temporary) calculation of the number of subDivisions based on the number of players in the game
                // This will cause smaller tracks to have more floor objects so that the gameplay doesn't suffer from having lots of races on the same
                // bit of track
                int minTrackWidth = 2 + ScreenManager.colMan.players.InPartyHumanPlayers.Length * 3;
                // Math.Round rounds halves to even. With 2 human players the width is 8, so a
                // 40-wide tile gives 5 and a 20-wide tile (2.5) gives 2.
                int subDivisions = (int)Math.Round(floorData.scaleX / (float)minTrackWidth);

                // The border - the side of a track tile - is 5% of the tile width
                float borderBase = floorData.scaleX / (float)(subDivisions + 1);
                float floorDataScaleX = borderBase * 0.95f;

                // The angle is shifted by 90 degrees so the offset runs across the tile. At rot 0,
                // sine is 1 and cosine 0, so the strips spread along X.
                float rotSine = (float)Math.Sin(MathHelper.ToRadians(floorData.rot + 90));
                float rotCos  = (float)Math.Cos(MathHelper.ToRadians(floorData.rot + 90));

                // This is the offset from the tile centre to the outermost strip centre, which
                // keeps strips inside the tile edge: 20 - 3.17 = 16.83 in the example above.
                float initPos = (floorData.scaleX / 2f) - (floorDataScaleX / 2f);

                var startPos = new Vector2((floorData.x + rotSine * initPos), (floorData.y - rotCos * initPos));
                var endPos = new Vector2((floorData.x - rotSine * initPos), (floorData.y + rotCos * initPos));

                // This alternation flag applies to Free tiles. It starts false, so the first strip
                // takes Col1, the next Col0, and so on.
                bool colour = false;

                // For each line in the track:
                for (int i = 0; i <= subDivisions; i++)
                {
                    // Strips are spaced evenly from startPos to endPos. With subDivisions 0 the
                    // factor stays 0, so the lone strip sits at startPos, slightly off the tile
                    // centre.
                    var lineVector = Vector2.Lerp(startPos, endPos, subDivisions > 0 ? (float)i / subDivisions : 0f);
                    var newCol = Color.Gainsboro.ToVector4();

                    if (floorData.type == (int)FloorType.Free)
                    {
                        var level = ScreenManager.colMan.options.CurrentLevel;
                        if (level.DoTextureColours)
                        {
                            // Each strip is coloured from the background at the strip's own
                            // centre.
                            newCol = ScreenManager.colMan.backGround.GetColour(lineVector).ToVector4();
                        }
                        else
                        {
                            if (colour)
                                newCol = level.Col0;
                            else
                                newCol = level.Col1;
                            colour = !colour;
                        }
                    }

                    // Every strip is forced static and reuses the tile's type, rotation, length
                    // and shared body; only position and width differ.
                    FloorsObject newObj = CreateFloorObject(new FloorData() { x = lineVector.X, y = lineVector.Y, scaleX = floorDataScaleX, scaleY = floorData.scaleY, rot = floorData.rot, isStatic = true, type = floorData.type }, newCol, body);
                    if (newObj != null)
                    {
                        objects[count] = newObj;
                        base.New(lineVector.X, lineVector.Y, 0f, false);
                        if (newObj.isStatic)
                        {
                            ScreenManager.colMan.collisions.RegisterStaticObject(newObj);
                        }
                        RebuildMatrixAndColourArrays();
                    }
                }
            }
        }

        private FloorsObject CreateFloorObject(FloorData floorData, Vector4 colour, RigidBody body)
        {
            // A full collection yields null, and nothing is created.
            if (count >= maxObjects) return null;

            // Need to convert the pickups into ball pickups if we're in ball mode
            if (!ScreenManager.colMan.InEditMode && ScreenManager.colMan.options.GameType == GameType.Battle && ScreenManager.colMan.options.ItemsMode == ItemMode.Pickup && floorData.type == (int)FloorType.Pickup)
            {
                floorData.type = (int)FloorType.PickupBalls;
            }

            // The object is assigned to ActiveItem before any rejection below, so ActiveItem can
            // end up holding an object that is never stored.
            ActiveItem = new FloorsObject(new Vector2(floorData.scaleX, floorData.scaleY), floorData.rot, floorData.type, null, true, body);
            ActiveItem.position.X = floorData.x;
            ActiveItem.position.Y = floorData.y;
            ActiveItem.OriginalPos = new Vector2(floorData.x, floorData.y);
            ActiveItem.OriginalRot = floorData.rot;
            ActiveItem.saturation = 0f;

            switch ((FloorType)floorData.type)
            {
                    case FloorType.Free:
                        ActiveItem.IsDummyVisible = false;
                        break;
                    case FloorType.Static:
                        ActiveItem.DoSaturate = false;
                        ActiveItem.IsColourable = true;
                        break;
                    case FloorType.ArrowL:
                    case FloorType.ArrowR:
                        // Arrows replace the passed colour with a fixed amber before it becomes
                        // the mask colour.
                        colour = new Vector4(1, 0.85f, 0f, 1.0f);
                        ActiveItem.saturation = 1;
                        ActiveItem.DoSaturate = false;
                        ActiveItem.IsColourable = true;
                        break;
                    case FloorType.House:
                        ActiveItem.doScaleY = true;
                        ActiveItem.DoSaturate = false;
                        ActiveItem.IsColourable = true;
                        break;
                    case FloorType.LapMarker:
                        ActiveItem.IsDummyObject = true;
                        ActiveItem.IsDummyVisible = false;
                        // Markers are numbered from 0 in creation order, so itemNumber matches the
                        // marker's index in lapMarkers.
                        ActiveItem.itemNumber = lapMarkerCount;
                        lapMarkers.Add(new LapMarker(ActiveItem));
                        lapMarkerCount++;
                        break;
                    case FloorType.StartPosition:
                        ActiveItem.doScaleY = true;
                        ActiveItem.IsDummyObject = true;
                        ActiveItem.IsDummyVisible = false;
                        startPositions.Add(ActiveItem);
                        break;
                    case FloorType.Jump:
                        ActiveItem.IsDummyObject = true;
                        ActiveItem.saturation = 1;
                        break;
                    case FloorType.Boost:
                        ActiveItem.doScaleY = true;
                        ActiveItem.IsDummyObject = true;
                        ActiveItem.saturation = 1;
                        break;
                    case FloorType.Container:
                        ActiveItem.doScaleY = false;
                        ActiveItem.DoSaturate = false;
                        ActiveItem.IsColourable = true;
                        ActiveItem.saturation = 1;
                        break;
                    case FloorType.Mine:
                        ActiveItem.doScaleY = true;
                        ActiveItem.IsDummyObject = true;
                        ActiveItem.saturation = 1;
                        break;
                    case FloorType.Pits:
                        ActiveItem.IsDummyObject = true;
                        ActiveItem.IsDummyVisible = true;
                        ActiveItem.saturation = 1;
                        break;
                    case FloorType.Pickup:
                        // In Edit Mode we don't discriminate against any type
                        if (!ScreenManager.colMan.InEditMode && (ScreenManager.colMan.options.ItemsMode != ItemMode.Pickup || ScreenManager.colMan.options.GameType == GameType.TimeTrial))
                            return null;

                        ActiveItem.IsDummyObject = true;
                        ActiveItem.doScaleY = true;
                        ActiveItem.saturation = 1;
                        break;
                    case FloorType.Ambient1:
                        ActiveItem.doScaleY = true;
                        ActiveItem.IsDummyObject = true;
                        ActiveItem.IsDummyVisible = false;
                        ActiveItem.saturation = 1;
                        // frame selects the ambient cue number that StartAmbientSounds builds into
                        // the cue name.
                        ActiveItem.frame = 1;
                        break;
                    case FloorType.Ambient2:
                        ActiveItem.doScaleY = true;
                        ActiveItem.IsDummyObject = true;
                        ActiveItem.IsDummyVisible = false;
                        ActiveItem.saturation = 1;
                        ActiveItem.frame = 2;
                        break;
                    case FloorType.Ambient3:
                        ActiveItem.doScaleY = true;
                        ActiveItem.IsDummyObject = true;
                        ActiveItem.IsDummyVisible = false;
                        ActiveItem.saturation = 1;
                        ActiveItem.frame = 3;
                        break;
            }
            // The target and current mask colours start equal.
            ActiveItem.targetMaskColour = colour;
            ActiveItem.maskColour = colour;

            // Height for those objects that change width with the track size
            if (!ActiveItem.doScaleY || ActiveItem.IsDummyObject) // No need for the second check, but just in case we turn it off and forget about it
                ActiveItem.height = heights[ActiveItem.subType];
            else
                ActiveItem.height = heights[ActiveItem.subType] * ActiveItem.sizeX;

            // Bones are element based animations on the model in game in addition to the model file's animation
            // init these bones before they're eventually updated in the Update method in the activeItem class
            ActiveItem.InitBones();

            // World matrix and bones are matrices used on the GPU
            // However, we only store these for static objects
            // As dynamic objects will be constantly updating these in the GPU the CPU doesn't need to do that twice

            // The scale in here is a quick fix to change the units of the matrices
            if (ActiveItem.isStatic)
            {
                float unitScale = 1;
                // Pieces without doScaleY scale X and Y separately and keep Z at 1, while doScaleY
                // pieces scale uniformly by sizeX. The order is scale, Y tilt in degrees, Z
                // rotation from the body in radians, then translation.
                if (ActiveItem.doScaleY == false)
                    ActiveItem.worldMatrix = Matrix.CreateScale(ActiveItem.sizeX / unitScale, ActiveItem.sizeY / unitScale, 1) * Matrix.CreateRotationY(MathHelper.ToRadians(ActiveItem.rotY)) * Matrix.CreateRotationZ(ActiveItem.body.rotation) * Matrix.CreateTranslation(ActiveItem.position);
                else
                    ActiveItem.worldMatrix = Matrix.CreateScale(ActiveItem.sizeX / unitScale) * Matrix.CreateRotationY(MathHelper.ToRadians(ActiveItem.rotY)) * Matrix.CreateRotationZ(ActiveItem.body.rotation) * Matrix.CreateTranslation(ActiveItem.position);
                // For static pieces, the bones set up by InitBones are dropped.
                ActiveItem.bones = null;
            }
            RebuildMatrixAndColourArrays();

            return ActiveItem;
        }

        public void ResetLevelColours(Vector4 colour)
        {
            // Revert the floors of the given colour back to white
            for (int i = 0; i < count; i++)
            {
                // Reset fills every slot with a FloorsObject, and New stores FloorsObjects, so
                // this cast yields an object for each index below count.
                var item = objects[i] as FloorsObject;

                // Colourable objects are saturated by default
                if (item.active && item.targetMaskColour == colour)
                {
                    item.SetTargetColour(Color.White.ToVector4());
                    item.DoDesaturate = true;
                }
            }
        }

        public override void Reset()
	    {
            // Every slot is replaced by a fresh inactive object, not just the slots below count.
            for (int i = 0; i < maxObjects; i++)
            {
                // reset the object so that it's inactive and we can reuse it
                objects[i] = new FloorsObject(Vector2.Zero, 0, 0, null, false, null);
            }

            lapMarkerCount = 0;
            lapMarkers.Clear();
            startPositions.Clear();
            // base.Reset runs last, after the slots are refilled and the marker lists cleared.
            base.Reset();
	    }

        public override void Update(float deltaTime)
        {
            base.Update(deltaTime);

            // Visibility and then the colour arrays are refreshed after the base update on every
            // frame.
            DoVisibility();
            UpdateColourArrays();
        }


        public void StartAmbientSounds()
        {
            // This relies on enum order: every subtype at or after Ambient1 counts as ambient,
            // which covers Ambient2 and Ambient3. All slots are scanned, active or not.
            var ambientFloors = objects.OfType<FloorsObject>().Where(o => o.subType >= (int)FloorType.Ambient1);

            foreach (var floor in ambientFloors)
            {
                var audioManager = ScreenManager.colMan.audioManager;
                try
                {
                    // The cue name joins the level's file prefix and the floor's frame, so prefix
                    // X and frame 2 give TrackXAmbient2.
                    var str = "Track" + ScreenManager.colMan.options.CurrentLevel.FilePrefix + "Ambient" + floor.frame;
                    Cue cueA = audioManager.soundBank.GetCue(str);
                    // The fetched cue only confirms that the name exists; registration takes the
                    // name and the floor.
                    if (cueA != null)
                    {
                        audioManager.RegisterLoopingCue(str, floor, true);
                    }
                }
                catch (Exception)
                {
                }
            }
        }


    }
}
