using System;
using System.Collections.Generic;
using System.Linq;
using DrasaZo;
using GameStateManagement;
using Microsoft.Xna.Framework;
using Xunit;

namespace BelbeTro.Tests
{
    /// <summary>
    /// Every track of the track list, loaded by CollectionManager.ResetLevel as an event loads it, on a
    /// CollectionManager with the content of the load steps the level needs (its shaders among them).
    /// </summary>
    [Collection("Device")]
    public class TrackTests
    {
        const float dt = 1f / 60f;
        readonly ContentDevice device;

        public TrackTests(ContentDevice device)
        {
            this.device = device;
        }

        CollectionManager NewColMan()
        {
            var colMan = new CollectionManager(null, device.Game, device.Device, 1280, 720);
            ScreenManager.colMan = colMan;
            // Textures, shaders, level, enemies, bullets, collectibles, floors, booms, billboards and the track list.
            foreach (int step in new[] { 2, 3, 4, 11, 12, 13, 15, 16, 19, 22 })
                colMan.LoadContent(device.Content, step);
            return colMan;
        }

        static IEnumerable<(Track track, GameType type)> AllTracks(TrackMappings tracks)
        {
            return tracks.RaceCups.SelectMany(c => c.Tracks).Select(t => (t, GameType.Race))
                .Concat(tracks.BattleTracks.Tracks.Select(t => (t, GameType.Battle)))
                .Concat(tracks.DragTracks.Tracks.Select(t => (t, GameType.Drag)));
        }

        static void Load(CollectionManager colMan, Track track, GameType type)
        {
            colMan.options.GameType = type;
            colMan.options.CurrentLevel = track;
            colMan.ResetLevel();
        }

        [Fact]
        public void EveryTrackLoadsItsLevelFloorsEnemiesCollectiblesAndRacingGhosts()
        {
            var colMan = NewColMan();
            foreach (var (track, type) in AllTracks(colMan.options.Tracks))
            {
                string prefix = track.FilePrefix;
                Load(colMan, track, type);

                FloorsCollection floors = colMan.floors;
                Assert.Equal(8, floors.startPositions.Count);
                Assert.True(colMan.enemies.count > 0 && colMan.collectibles.count > 0, prefix);
                // Grid, markers, coins, cones and the AI's line all lie on the ground the friction map calls track.
                var placed = floors.startPositions.Select(f => f.position).Concat(floors.lapMarkers.Select(m => m.position))
                    .Concat(Enumerable.Range(0, colMan.collectibles.count).Select(i => colMan.collectibles.objects[i].position))
                    .Concat(Enumerable.Range(0, colMan.enemies.count).Select(i => colMan.enemies.objects[i].position))
                    .Concat(colMan.trackGhost.data.LapData.Select(p => p.Position));
                Assert.All(placed, p => Assert.True(colMan.backGround.IsOnTrack(new Vector3(p.X, p.Y, 0)), prefix + " at " + p));
                Assert.Equal(1f, colMan.backGround.GetFriction(new Vector2(floors.startPositions[0].x, floors.startPositions[0].y)));

                if (type == GameType.Battle)
                {
                    // Arenas have no laps and no ghost (the racing line is cut at lap markers).
                    Assert.Equal(0, floors.lapMarkerCount);
                    Assert.Empty(colMan.trackGhost.data.LapData);
                    continue;
                }
                // Drag counts its one lap at marker 0, the finish.
                Assert.True(type == GameType.Drag ? floors.lapMarkerCount == 1 : floors.lapMarkerCount >= 4, prefix);
                Assert.True(floors.lapMarkers.Sum(m => m.BestRacingLine.Count) > 0, prefix);
                // The line to each marker after the start goes with that marker.
                Assert.All(floors.lapMarkers.Skip(1), m => Assert.True(m.BestRacingLine.Count > 0, prefix + " marker " + m.itemNumber));
                // Each class has its AI ghost, faster ones for faster classes.
                var laps = new List<TimeSpan>();
                foreach (CCClass cc in Enum.GetValues(typeof(CCClass)))
                {
                    var ghost = new GhostData();
                    GhostData.LoadGhost(cc.ToString(), prefix, ghost, true);
                    Assert.True(ghost.LapData.Count > 100, prefix + " " + cc);
                    laps.Add(ghost.LapTime);
                }
                Assert.True(laps[0] > laps[1] && laps[1] > laps[2], prefix);
            }
        }

        /// <summary>
        /// A CPU kart set on the grid by StartLevel and pushed along a lane of the AI ghost, in the shop items mode
        /// (so pickup tiles are left out); the lap markers count it through their physics contacts.
        /// </summary>
        [Fact]
        public void AKartFromTheGridCrossesTheLapMarkersInOrderAndCompletesALap()
        {
            var colMan = NewColMan();
            var kart = new PlayerObject(new Vector2(0.1f, 0.1f), null, 0);
            colMan.players.objects[0] = kart;
            colMan.wheels.New(kart.size, 0.66f, -0.68f, 0.45f, 0.2f, kart);
            kart.wheels = (WheelObject)colMan.wheels.objects[0];
            colMan.heads.New();
            kart.head = (ModelObject)colMan.heads.objects[0];
            kart.controlType = ControlType.GhostBasedAI;
            kart.inGame = true;

            foreach (var (track, type) in AllTracks(colMan.options.Tracks).Where(t => t.type != GameType.Battle))
            {
                // The kart joins after ResetLevel, whose EndGame would stop its (absent) sounds.
                colMan.players.InGamePlayers = new PlayerObject[0];
                Load(colMan, track, type);
                colMan.players.InGamePlayers = new[] { kart };
                colMan.players.ResetPhysics();
                colMan.StartLevel();
                Assert.Equal(colMan.floors.startPositions[0].position, kart.position);
                Assert.True(colMan.options.ShopEnabled);
                colMan.options.State = GameState.Race;
                if (type == GameType.Drag)
                {
                    // FinishRace would stop the kart's engine sound, which it has not got: it is held past Race, where
                    // FinishRace does nothing; drag counts its lap all the same.
                    kart.state = GameState.Paused;
                }

                var ghost = colMan.trackGhost.data.LapData;
                var crossed = new List<int>();
                int target = 0;
                for (int step = 0; step < 60 * 60 && kart.lapCount == 1; step++)
                {
                    Vector2 lane = LeftLane(ghost[target]);
                    while (Vector2.Distance(lane, kart.body.position) < 2f)
                    {
                        target = (target + 1) % ghost.Count;
                        lane = LeftLane(ghost[target]);
                    }
                    kart.body.velocity = Vector2.Normalize(lane - kart.body.position) * 30f;
                    kart.body.rotation = ghost[target].Heading;
                    int before = kart.lapMarkerCount, laps = kart.lapCount;
                    colMan.physics.Step(dt);
                    Assert.False(kart.hitWall, track.FilePrefix + " hit a wall at " + kart.body.position);
                    Assert.True(colMan.backGround.IsOnTrack(new Vector3(kart.body.position, 0)), track.FilePrefix + " off the track at " + kart.body.position);
                    if (kart.lapMarkerCount != before || kart.lapCount != laps)
                        crossed.Add(kart.lapMarkerCount);
                }

                Assert.Equal(Enumerable.Range(1, colMan.floors.lapMarkerCount - 1).Append(0), crossed);
                Assert.Equal(2, kart.lapCount);
                Assert.Single(kart.LapTimes);
            }
        }

        /// <summary>A point 5 left of a ghost packet (forward is (-sin, cos)): over the pickup tiles, clear of the coins.</summary>
        static Vector2 LeftLane(PlayerGhostPacket p)
        {
            return new Vector2(p.Position.X, p.Position.Y) - 5f * new Vector2((float)Math.Cos(p.Heading), (float)Math.Sin(p.Heading));
        }
    }
}
