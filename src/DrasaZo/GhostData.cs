/*
 * Records, replays and stores one lap as a list of PlayerGhostPacket frames, and reuses that list
 * as a racing line for AI cars. Recording appends one packet per RecordLapData call. Replay
 * advances playbackTime through Update, and GetMatrix or GetGhostTargets then interpolate between
 * the two packets around it at a fixed 1/60 s spacing. GetInputs walks player.AIIndex along the
 * same packets to build throttle and steering. SaveGhost and LoadGhost share one binary layout and
 * file name, and LoadGhost falls back to InitTrackData when a file is missing or unreadable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using System.Xml.Serialization;
using System.IO;
using Microsoft.Xna.Framework.Storage;
using GameStateManagement;

namespace DrasaZo
{
    public class GhostData
    {


        /// <summary>
        /// When true, StartLap keeps the existing packets, so a loaded ghost can be replayed lap
        /// after lap.
        /// </summary>
        public bool IsReadOnly = false;

        /// <summary>
        /// Packets are treated as exactly this far apart in time; playback turns seconds into a
        /// packet index by dividing by it.
        /// </summary>
        const float step = 1.0f / 60.0f;//dont want to get carried away with this....
        /// <summary>
        /// Seconds since StartLap during replay; RecordLapData leaves it at zero.
        /// </summary>
        public float playbackTime = 0f;

        /// <summary>
        /// MaxValue stands for no lap set yet; LoadGhost resets to it before reading.
        /// </summary>
        public TimeSpan LapTime = TimeSpan.MaxValue;
        public List<PlayerGhostPacket> LapData = new List<PlayerGhostPacket>();

        /// <summary>
        /// Set by SetNewBestLapData and cleared at the start of LoadGhost.
        /// </summary>
        public bool IsActive = false;

        public void StartLap()
        {
            playbackTime = 0f;
            if (!IsReadOnly)
            {
                LapData.Clear();
            }
        }

        public void Update(float deltaTime)
        {
            playbackTime += deltaTime;
        }
        /// <summary>
        /// Each call appends exactly one packet whatever deltaTime is, then zeroes playbackTime, so
        /// replay timing only matches the recording when this runs once per 1/60 s frame.
        /// </summary>
        public void RecordLapData(float deltaTime, PlayerObject player)
        {
            playbackTime += deltaTime;

            LapData.Add(ExtractPacketData(player));
            playbackTime = 0f;
        }

        /// <summary>
        /// Copies references to the other ghost's packets, without cloning them, along with its lap
        /// time. If there is more than one in-game player, the second one gets the half-transparent
        /// ghost mask on body and wheels. Finally this ghost is marked active.
        /// </summary>
        public void SetNewBestLapData(GhostData bestGhost)
        {
            LapData.Clear();
            LapData.AddRange(bestGhost.LapData);
            LapTime = bestGhost.LapTime;

            if (ScreenManager.colMan.players.InGamePlayers.Length > 1)
            {
                ScreenManager.colMan.players.InGamePlayers[1].maskColour = ghost;
                ScreenManager.colMan.players.InGamePlayers[1].wheels.maskColour = ghost;
            }

            IsActive = true;
        }

        /// <summary>
        /// Position is assigned before Heading because the Heading setter works out the race-line
        /// end points from Position.
        /// </summary>
        PlayerGhostPacket ExtractPacketData(PlayerObject player)
        {
            var packet = new PlayerGhostPacket();
            packet.Position = player.Position;
            packet.Rotations = new Vector3(player.rotX, player.rotY, player.rotZ);

            packet.IsSliding = player.movement.sliding;
            packet.IsBoosting = player.movement.IsBoosting;
            packet.Throttle = player.movement.Throttle;
            packet.Steering = player.movement.Steering;
            packet.Heading = player.body.rotation;

            return packet;
        }

        /// <summary>
        /// Returns identity when nothing is recorded. deltaTime is not read here; time advances
        /// through Update.
        /// </summary>
        public Matrix GetMatrix(float deltaTime)
        {
            if (LapData.Count == 0)
            {
                return Matrix.Identity;
            }

            // playbackTime is seconds into playback; e.g. 0.5 s gives frame 30, and the fraction
            // between frames 30 and 31 is used for blending.
            int ind = (int)(playbackTime / step);
            if (ind < 0)
            {
                ind = 0;
            }

            int ind2 = ind + 1;
            // At or past the last frame the ghost stays on the final position, with no rotation
            // and no height lift.
            if (ind2 > LapData.Count - 1)
            {
                return Matrix.CreateTranslation(LapData.Last().Position);
            }

            // Fraction of the way from frame ind to ind2. For example, 0.51 s gives ind 30 (30.6
            // frames) and a fraction of about 0.6.
            float frameFraction = (playbackTime - (ind * step)) / step;
            var p0 = LapData[ind];
            var p1 = LapData[ind2];

            Vector3 pos = Vector3.Lerp(p0.Position, p1.Position, frameFraction);
            // Lifts the drawn ghost slightly above the recorded position.
            pos.Z += 0.2f;

            Vector3 rot = Vector3.Lerp(p0.Rotations, p1.Rotations, frameFraction);

            // Rotations are in degrees. The Z rotation is applied first, then a negated X angle
            // about Y, then Y about X, and the translation comes last.
            Matrix rotMat = Matrix.CreateRotationY(MathHelper.ToRadians(-rot.X)) * Matrix.CreateRotationX(MathHelper.ToRadians(rot.Y));
            Matrix rotMat2 = Matrix.CreateRotationZ(MathHelper.ToRadians(rot.Z));
            Matrix posMat = Matrix.CreateTranslation(pos);

            return rotMat2 * rotMat * posMat;
        }

        /// <summary>
        /// Uses the same frame lookup as GetMatrix but returns the raw interpolated position and
        /// rotations, without the height lift, plus the lower frame index. LapData must hold at
        /// least one packet here, since Last() is reached without an empty check.
        /// </summary>
        public void GetGhostTargets(out int index, out Vector3 targetPos, out Vector3 targetRot)
        {
            int ind = (int)(playbackTime / step);
            if (ind < 0)
            {
                ind = 0;
            }

            int ind2 = ind + 1;
            if (ind2 > LapData.Count - 1)
            {
                var p = LapData.Last();
                targetPos = p.Position;
                targetRot = p.Rotations;
                index = LapData.Count - 1;
                return;
            }

            index = ind;
            float frameFraction = (playbackTime - (ind * step)) / step;
            var p0 = LapData[ind];
            var p1 = LapData[ind2];

            targetPos = Vector3.Lerp(p0.Position, p1.Position, frameFraction);
            targetRot = Vector3.Lerp(p0.Rotations, p1.Rotations, frameFraction);
        }

        /// <summary>
        /// Does nothing when weapons are off. Otherwise each of the car's ItemCount slots gets a
        /// random subType from 1 to ItemDefs.Length - 1 and is marked used. For example, 5
        /// definitions give Next(4), so 0 to 3, plus 1.
        /// </summary>
        static public void SetAIWeaponDefaults(PlayerObject player)
        {
            if (!ScreenManager.colMan.options.HasWeaponsEnabled)
            {
                return;
            }
            player.items = new PlayerItem[player.Car.ItemCount];
            for (int i = 0; i < player.Car.ItemCount; ++i)
            {
                player.items[i] = new PlayerItem();
                player.items[i].subType = 1 + (ScreenManager.colMan.rand.Next(ScreenManager.colMan.playerItems.ItemDefs.Length -1)); //we exclude PowerUp
                player.items[i].used = true;
            }
            player.currentItemCount = player.Car.ItemCount;
        }

        Vector4 clear = new Vector4(0, 0, 0, 0);
        /// <summary>
        /// Half-transparent white mask that SetNewBestLapData puts on the ghost car.
        /// </summary>
        Vector4 ghost = new Vector4(1, 1, 1, 0.5f);

        /// <summary>
        /// Turns the recorded lap into AI inputs. The nearest packet on the car's own offset race
        /// line is the target. Near it while off track, the car copies the recorded controls;
        /// otherwise it steers toward a heading blended from the packet heading and the direction
        /// to the target.
        /// </summary>
        public PlayerInput GetInputs(float deltaTime, PlayerObject player)
        {
            var adjParams = ScreenManager.colMan.players.galdalorAIParams[player.headIndex];

            var inputs = new PlayerInput();
            if (player.state == GameState.PreRace)
            {
                // Before the start, throttle falls as the grid target position rises. For example,
                // targetPosition 2 gives (1 - 0.25) * 0.75 = 0.5625.
                inputs.tY = (1.0f - ((float)player.targetPosition/8f)) * 0.75f;
                return inputs;
            }
            if (ScreenManager.colMan.options.GameType == GameType.Battle)
            {
                // do nothing.... the are crap at this game type anyway
            }
            else
            {
                // With no recorded line, all inputs stay at their defaults.
                if (LapData.Count == 0)
                {
                    return inputs;
                }
                if (player.AIIndex >= LapData.Count)
                {
                    player.AIIndex = 0;
                }
                // tind wraps to the first packet so the search carries on across the end of the
                // lap.
                int tind = player.AIIndex+1;
                if (tind >= LapData.Count)
                {
                    tind = 0;
                }

                //update position in lap data list
                int iterCount = 1;
                float dist = Vector3.DistanceSquared(player.position, LapData[player.AIIndex].GetRaceLinePosition(player.raceLineOffsetDelta));
                float dist2 = Vector3.DistanceSquared(player.position, LapData[tind].GetRaceLinePosition(player.raceLineOffsetDelta));
                while (dist > dist2 && iterCount < 5)
                {
                    player.AIIndex = tind;
                    dist = dist2;
                    tind += 1;
                    if (tind >= LapData.Count)
                    {
                        tind = 0;
                    }
                    iterCount++;
                    dist2 = Vector3.DistanceSquared(player.position, LapData[tind].GetRaceLinePosition(player.raceLineOffsetDelta));
                }

                var p = LapData[player.AIIndex];
                var pos = p.GetRaceLinePosition(player.raceLineOffsetDelta);

                Vector2 start = new Vector2(player.x, player.y);
                Vector2 end = new Vector2(pos.X, pos.Y);

                float carAngle = PooMath.NormaliseAngle(player.rotZ);
                float aiAngle = PooMath.NormaliseAngle(PooMath.AngleTo(carAngle, end, start) + 180f);
                float adj = adjParams.AdjDist;

                if (!player.onTrack)
                    player.offTrackTime += deltaTime;

                // Within one unit of the target (squared distance below 1) while off track, except
                // in Drag races, the car replays the recorded slide, throttle and steering. After
                // more than half a second off track it is also snapped to the line.
                if (dist < 1.0f && !player.onTrack && ScreenManager.colMan.options.GameType != GameType.Drag)
                {
                    if (player.offTrackTime > 0.5f)
                    {
                        player.SnapToBestLine();
                    }
                    inputs.shoot3 = p.IsSliding;
                    inputs.tY = p.Throttle;
                    inputs.tX = p.Steering;
                }
                else
                {
                    inputs.shoot3 = false;
                }

                if (!inputs.shoot3)
                {
                    float packetAngle = PooMath.NormaliseAngle(MathHelper.ToDegrees(p.Heading));
                    // Unwraps the angles so they differ by at most 180 degrees. For example,
                    // packet 350 and aim 10 become 350 and 370, so the blend passes through 360
                    // rather than 180.
                    if (Math.Abs(packetAngle - aiAngle) > 180f)
                    {
                        if (packetAngle > aiAngle)
                        {
                            aiAngle += 360f;
                        }
                        else
                        {
                            packetAngle += 360f;
                        }
                    }
                    // Beyond AdjDist, compared with a squared distance, the car aims straight at
                    // the target. Closer in, it blends toward the recorded heading; for example,
                    // dist 2 with AdjDist 4 gives the midpoint of the two angles.
                    float targetAngle = dist > adj ? aiAngle : PooMath.NormaliseAngle(MathHelper.Lerp(packetAngle, aiAngle, (dist / adj)));

                    float currCarAngle = PooMath.NormaliseAngle(player.rotZ);
                    float diff = Math.Abs(targetAngle - currCarAngle);
                    if (diff > 180f)
                    {
                        if (targetAngle > currCarAngle)
                        {
                            currCarAngle += 360f;
                        }
                        else
                        {
                            targetAngle += 360f;
                        }
                        diff = Math.Abs(targetAngle - currCarAngle);
                    }

                    // Full throttle when less than 90 degrees off target, otherwise eased. For
                    // example, 135 degrees gives 1 - 135/360 = 0.625.
                    inputs.tY = diff < 90.0f ? 1.0f : 1.0f - ((diff) / 360f);

                    // Steering is always full lock in one direction, never proportional.
                    if (targetAngle > currCarAngle)
                    {
                        //turn left
                        inputs.tX = -1f;

                    }
                    else
                    {
                        //turn right
                        inputs.tX = 1f;

                    }
                }

                // On the ground and within the banding distance (squared), the body is pulled
                // toward the target point by RacingLineBandingFactor of the gap per second.
                if (player.position.Z == 0f && dist < adjParams.RacingLineBandingDist)
                    player.body.position += (end - start) * adjParams.RacingLineBandingFactor * deltaTime;

                if (player.state == GameState.Race)
                {
                    player.DoAIWeapons();
                }
            }

            // Airborne cars get no steering.
            if (player.position.Z > 0f)
                inputs.tX = 0f;

            return inputs;
        }

        /// <summary>
        /// Moves AIIndex forward along the raw packet positions, with no step limit, until the next
        /// packet is no nearer. It then returns a default PlayerInput.
        /// </summary>
        public PlayerInput GetGhostBestLineOutputNN(PlayerObject player)
        {
            var inputs = new PlayerInput();
            int tind = player.AIIndex + 1;
            if (tind >= LapData.Count)
            {
                tind = 0;
            }

            float dist = Vector3.DistanceSquared(player.position, LapData[player.AIIndex].Position);
            float dist2 = Vector3.DistanceSquared(player.position, LapData[tind].Position);
            while (dist > dist2)
            {
                player.AIIndex = tind;
                tind += 1;
                if (tind >= LapData.Count)
                {
                    tind = 0;
                }
                dist = dist2;
                dist2 = Vector3.DistanceSquared(player.position, LapData[tind].Position);
            }

            var p = LapData[player.AIIndex];
            Vector2 start = new Vector2(player.x, player.y);
            Vector2 end = new Vector2(p.Position.X, p.Position.Y);
            float targetAngle = PooMath.AngleTo(player.rotZ, start, end) + 180f;
            float targetDist = Vector2.DistanceSquared(start, end);

            return inputs;
        }

        #region FileIO

        /// <summary>
        /// The file name is ccClass + " - " + level + ".ghst", built the same way in LoadGhost.
        /// </summary>
        static public void SaveGhost(string ccClass, string level, GhostData data, bool isAIGhost)
        {
            string extension = "ghst";
            string fileName = ccClass + " - " + level + "." + extension;

            BinaryWriter bw = null;
            StorageContainer container = null;
            if (isAIGhost)
            {
                // FileMode.Create overwrites any existing AI ghost under Content/maps.
                bw = new BinaryWriter(File.Open(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Content", "maps", fileName), FileMode.Create));
            }
            else
            {
                // Player ghosts go to the storage container, where any existing file is deleted
                // before it is created again.
                container = GameOptions.OpenContainer(ScreenManager.colMan.storageDevice, "BelbeTro");
                if (container.FileExists(fileName))
                {
                    container.DeleteFile(fileName);
                }
                bw = new BinaryWriter(container.CreateFile(fileName));
            }
            // Layout: an int32 packet count and int64 lap-time ticks, then per packet 6 floats, 2
            // bools and 3 floats (38 bytes). Two packets therefore take 4 + 8 + 76 = 88 bytes.
            // LoadGhost reads the fields in this exact order.
            bw.Write(data.LapData.Count);
            bw.Write(data.LapTime.Ticks);
            foreach (var packet in data.LapData)
            {
                bw.Write(packet.Position.X);
                bw.Write(packet.Position.Y);
                bw.Write(packet.Position.Z);

                bw.Write(packet.Rotations.X);
                bw.Write(packet.Rotations.Y);
                bw.Write(packet.Rotations.Z);

                bw.Write(packet.IsSliding);
                bw.Write(packet.IsBoosting);
                bw.Write(packet.Throttle);
                bw.Write(packet.Steering);

                bw.Write(packet.Heading);
            }
            bw.Close();

            if (container != null)
            {
                container.Dispose();
            }
        }

        /// <summary>
        /// Reads from the AI ghost location under Content/maps.
        /// </summary>
        static public void LoadGhost(string ccClass, string level, GhostData data)
        {
            LoadGhost(ccClass, level, data, true);
        }

        static public void LoadGhost(string ccClass, string level, GhostData data, bool isAIGhost)
        {
            // Resets data first so a failed load does not leave the previous lap in place.
            data.LapData.Clear();
            data.LapTime = TimeSpan.MaxValue;
            data.IsActive = false;

            string extension = "ghst";
            string fileName = ccClass + " - " + level + "." + extension;

            BinaryReader br = null;
            StorageContainer container = null;

            if (isAIGhost)
            {
                var info = new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Content", "maps", fileName));
                if (!info.Exists)
                {
                    //needed to count laps
                    InitTrackData(data);
                    return;
                }
                br = new BinaryReader(File.Open(info.FullName, FileMode.Open, FileAccess.Read));
            }
            else
            {
                container = GameOptions.OpenContainer(ScreenManager.colMan.storageDevice, "BelbeTro");
                if (!container.FileExists(fileName))
                {
                    container.Dispose();
                    //needed to count laps
                    InitTrackData(data);
                    return;
                }

                br = new BinaryReader(container.OpenFile(fileName, FileMode.Open, FileAccess.Read));
            }

            // The count and lap time are read outside the try, so a file too short for its header
            // throws to the caller.
            int packetCount = br.ReadInt32();
            data.LapTime = new TimeSpan(br.ReadInt64());
            try
            {
                for (int i = 0; i < packetCount; i++)
                {
                    var packet = new PlayerGhostPacket();
                    packet.Position = new Vector3(br.ReadSingle(), br.ReadSingle(), br.ReadSingle());
                    packet.Rotations.X = br.ReadSingle();
                    packet.Rotations.Y = br.ReadSingle();
                    packet.Rotations.Z = br.ReadSingle();

                    packet.IsSliding = br.ReadBoolean();
                    packet.IsBoosting = br.ReadBoolean();
                    packet.Throttle = br.ReadSingle();
                    packet.Steering = br.ReadSingle();

                    // Heading is read last and assigned after Position, so its setter builds the
                    // race-line points from the loaded position.
                    packet.Heading = br.ReadSingle();

                    data.LapData.Add(packet);
                }

                br.Close();
            }
            catch 
            {
                br.Close();
                InitTrackData(data);
            }

            if (container != null)
            {
                container.Dispose();
            }
        }

        /// <summary>
        /// Adds two packets at (100, 100, 0) and sets a ten-minute lap time. It then passes data
        /// itself to SetNewBestLapData, which marks it active and applies the ghost tint.
        /// </summary>
        static private void InitTrackData(GhostData data)
        {
            data.LapData.Clear();
            data.LapData.Add(
                new PlayerGhostPacket()
                {
                    Position = new Vector3(100f, 100f, 0f)
                });
            data.LapData.Add(
                new PlayerGhostPacket()
                {
                    Position = new Vector3(100f, 100f, 0f)
                });

            data.LapTime = TimeSpan.FromMinutes(10.0);
            data.SetNewBestLapData(data);
        }
        #endregion
    }
}
