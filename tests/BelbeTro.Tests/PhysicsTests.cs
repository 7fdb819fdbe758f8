using System;
using System.IO;
using System.Linq;
using Box2D.Physics;
using Box2D.Scene_Management;
using DrasaZo;
using GameStateManagement;
using Microsoft.Xna.Framework;
using Xunit;

namespace BelbeTro.Tests
{
    /// <summary>
    /// The physics world as the race uses it, with bodies owned by the game's own objects, the grids
    /// that find what is near, and what else moves in it (an enemy's steering, the sun). The
    /// objects find the world through ScreenManager.colMan, so each test builds a fresh
    /// CollectionManager on the shared test device (a never-run MonoGame Game under Xvfb); no
    /// content is loaded.
    /// </summary>
    [Collection("Device")]
    public class PhysicsTests
    {
        const float dt = 1f / 60f;
        readonly ContentDevice device;

        public PhysicsTests(ContentDevice device)
        {
            this.device = device;
        }

        CollectionManager NewColMan()
        {
            ScreenManager.colMan = new CollectionManager(null, device.Game, device.Device, 1280, 720);
            return ScreenManager.colMan;
        }

        static void Run(CollectionManager colMan, int steps)
        {
            for (int i = 0; i < steps; i++)
            {
                colMan.physics.Step(dt);
            }
        }

        /// <summary>
        /// A kart with the body PlayerObject.ResetPhysics gives it (that method also shows the
        /// kart's wheels and head, which a bare kart lacks), on a 1 x 2 chassis.
        /// </summary>
        static PlayerObject Kart(CollectionManager colMan, int number, float x, float y)
        {
            var kart = new PlayerObject(new Vector2(0.1f, 0.1f), null, number);
            kart.body = new RigidBody().Set(kart, new Vector2(1f, 2f), default(Vector2), 2f);
            colMan.physics.Add(kart.body);
            kart.body.bodyType = BodyType.Player;
            kart.body.playerNumber = kart.pNumber;
            kart.bumpable = true;
            kart.active = true;
            kart.SetPosition(new Vector3(x, y, 0f));
            return kart;
        }

        static CollectibleObject Coin(float x, float y)
        {
            var coin = new CollectibleObject(1f, (int)CollectibleType.coin, null);
            coin.Reset(x, y, 0f, true, 0f);
            return coin;
        }

        [Fact]
        public void AStaticWallStopsAMovingBodyAndCallsItsHitWall()
        {
            var colMan = NewColMan();
            colMan.floors.New(new FloorData { x = 100, y = 100, scaleX = 20, scaleY = 1, type = (int)FloorType.Free, isStatic = true });
            // A coin's body is 2 x 2, so it rests against the wall's face at y 99.5 at y 98.5.
            var coin = Coin(100, 95);
            coin.body.velocity = new Vector2(0, 20);

            Run(colMan, 60);

            Assert.True(coin.hitWall);
            Assert.InRange(coin.body.position.Y, 98.45f, 98.52f);
            Assert.InRange(coin.body.velocity.Y, -0.01f, 0.01f);
        }

        [Fact]
        public void KartsBumpApartAndBothGetTheContact()
        {
            var colMan = NewColMan();
            var moving = Kart(colMan, 0, 100, 100);
            var resting = Kart(colMan, 1, 103, 100);
            moving.body.velocity = new Vector2(10, 0);

            bool touched = false;
            for (int i = 0; i < 60; i++)
            {
                colMan.physics.Step(dt);
                touched |= moving.isTouching && resting.isTouching;
            }

            Assert.True(touched);
            // The resting kart is pushed on, the moving one never passes through it.
            Assert.True(resting.body.position.X > 103.5f);
            Assert.True(resting.body.velocity.X > 1f);
            Assert.True(resting.body.position.X - moving.body.position.X > 0.97f);
            Assert.True(moving.body.velocity.X <= resting.body.velocity.X + 0.01f);
        }

        [Fact]
        public void AKartCrossingALapMarkerReachesItsCallbackAndIsNotStopped()
        {
            var colMan = NewColMan();
            colMan.floors.New(new FloorData { x = 50, y = 50, scaleX = 20, scaleY = 1, type = (int)FloorType.LapMarker, isStatic = true });
            colMan.floors.New(new FloorData { x = 100, y = 100, scaleX = 20, scaleY = 1, type = (int)FloorType.LapMarker, isStatic = true });
            var kart = Kart(colMan, 0, 100, 95);
            kart.body.velocity = new Vector2(0, 10);

            Run(colMan, 60);

            Assert.Equal(1, kart.lapMarkerCount);
            Assert.Same(colMan.floors.lapMarkers[0], kart.nextLapMarker);
            Assert.True(kart.body.position.Y > 104.5f);
        }

        [Fact]
        public void ABulletPassesThroughItsOwnShooter()
        {
            var colMan = NewColMan();
            var kart = Kart(colMan, 2, 100, 100);
            var mine = new BulletObject(1.5f, (int)BulletType.Mine, null);
            mine.source = kart;
            mine.body.playerNumber = kart.pNumber;
            mine.Reset(100, 100, 0f, true, 0f);

            Run(colMan, 1);

            Assert.Equal(1, mine.life);
            Assert.False(kart.IsInvincible);
        }

        [Fact]
        public void ABoomPushesBodiesAwayButNotItsSource()
        {
            var colMan = NewColMan();
            var source = Coin(102, 100);
            var other = Coin(98, 100);
            colMan.physics.AddBoom(3f, new Vector3(100, 100, 0), source);

            Run(colMan, 1);

            Assert.Equal(Vector2.Zero, source.body.velocity);
            Assert.True(other.body.velocity.X < -1f);
            Assert.InRange(other.body.velocity.Y, -0.001f, 0.001f);
        }

        [Fact]
        public void GridsFindCellsWithinEachAxisOwnSize()
        {
            var colMan = NewColMan();

            // A kart wholly in the last column of the collision grid is registered there.
            PlayerObject kart = Kart(colMan, 0, 249f, 100f);
            colMan.collisions.RegisterObject(kart);
            Assert.True(colMan.collisions.grid[colMan.collisions.maxGridX - 1, 20].Contains(kart));

            // Grids wider than they are tall: a body past the far Y edge lands in the last row.
            colMan.collisions = new CollisionManager(250, 100, 5);
            PlayerObject far = Kart(colMan, 1, 100f, 120f);
            colMan.collisions.RegisterObject(far);
            Assert.True(colMan.collisions.grid[20, 20].Contains(far));

            var visibility = new VisibilityManager(20, 10);
            PlayerObject wall = Kart(colMan, 2, 50f, 80f);
            wall.body.scale = new Vector2(10f, 10f);
            wall.height = 2f;
            visibility.RegisterStaticObject(wall);
            Assert.Equal(2f, Enumerable.Range(0, 20).Max(x => visibility.preFlightGrid[x, 9]));

            var scene = new SceneManager(new Point(20, 10), new Vector2(200f, 100f));
            var body = new RigidBody { position = new Vector2(195f, 95f), bb = Vector2.One, moving = true };
            scene.Add(body);
            Assert.Contains(body, scene.active[19 * 10 + 9]);
        }

        [Fact]
        public void ATankTurnsTheShortWayAfterCirclingItsTarget()
        {
            var colMan = NewColMan();
            PlayerObject kart = Kart(colMan, 0, 100f, 110f);
            colMan.players.objects[0] = kart;
            colMan.players.InGamePlayers = new[] { kart };
            // Turning at 90 degrees a second, two turns and ten degrees past the kart straight ahead (0).
            var tank = new EnemyTank(0f, 0f, 90f, 10f, 1f, null);
            tank.Reset(100f, 100f, 0f, true, 0f);
            tank.DoesGravity = false;                // no ground is loaded
            tank.rotZ = 730f;
            for (int i = 0; i < 30; i++)
                tank.Update(dt, 0.75f, 0);
            float off = PooMath.NormaliseAngle(tank.rotZ);
            Assert.True(off < 3f || off > 357f, "facing " + tank.rotZ);
        }

        [Fact]
        public void TheSunSettlesOnTheLightAtThirtyFramesASecond()
        {
            var colMan = NewColMan();
            colMan.options.GameType = GameType.Race;
            colMan.worldLightPosition = new Vector4(60f, 80f, 40f, 1f);
            var sun = new Sun();
            for (int i = 0; i < 60; i++)
                sun.Update(1f / 30f);
            Assert.True(Vector3.Distance(new Vector3(60f, 80f, 12f), sun.position) < 0.01f, "sun at " + sun.position);
        }

        [Fact]
        public void ColoursComeBackFromHsl()
        {
            // Red has hue 1, the same as 0.
            foreach (Color colour in new[] { Color.Red, Color.Lime, Color.Blue })
                Assert.Equal(colour, new ColourHSL(colour).ToColor());
        }

        [Fact]
        public void AFloorLayoutIsSavedAndLoadedBack()
        {
            Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, "Content", "Maps"));
            var floors = new[]
            {
                new FloorData { x = 12.5f, y = 180f, type = (int)FloorType.LapMarker, rot = 90f, scaleX = 20f, scaleY = 0.25f, isStatic = true },
                new FloorData { x = 100f, y = 3f, type = (int)FloorType.Pits, rot = -45f, scaleX = 6f, scaleY = 2f, isStatic = false },
                new FloorData { x = 1f, y = 1f, type = (int)FloorType.Static, scaleX = 1f, scaleY = 1f },
            };
            string file = Path.Combine(AppContext.BaseDirectory, "Content", "Maps", "PhysicsTestsLayout.flr");
            try
            {
                FloorLoader.SaveLevel("PhysicsTestsLayout", floors, 2, false);

                Assert.Equal(new[] { floors[0], floors[1] }, FloorLoader.LoadLevel("PhysicsTestsLayout", false));
                Assert.Null(FloorLoader.LoadLevel("PhysicsTestsNoSuchLayout", false));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
