using System;
using System.IO;
using Box2D.Physics;
using DrasaZo;
using GameStateManagement;
using Microsoft.Xna.Framework;
using Xunit;

namespace BelbeTro.Tests
{
    /// <summary>
    /// The physics world as the race uses it, with bodies owned by the game's own objects. The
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
