/*
 * Spawns bullets into a fixed-capacity model collection and silences them on reset. New turns a
 * rotation in degrees into a forward unit vector, fills the next free slot with a BulletObject
 * carrying its source, speed, target and colour, then passes base.New a spawn point pushed ahead
 * along that vector by a jittered barrel distance. When the collection is full, New does nothing.
 * Reset runs the base reset first, then stops the sound of each bullet still held in the slots.
 */
#region Using Statements

using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

#endregion
namespace DrasaZo
{
    public class BulletCollection : ModelCollection
    {
        public BulletCollection(GraphicsDevice device, string textureName, int maxObjects, CollectionManager colMan)
            : base(device, textureName, maxObjects, "PerPixelToon", 5, colMan)
        {
            this.techniques[3] = 1;
        }

        public void New(float x, float y, float z, float accX, float accY, float rotation, float vel, float barrelSize, BulletType bullType, BaseObject playerSource, Vector4 sourceColour, int target = -1)
        {
            if (this.count < this.maxObjects)
            {
                float initX = 0;
                float initY = 0;
                float initRotation = MathHelper.ToRadians(rotation);
                // With rotation 0 the forward vector is (0, 1); with 90 degrees sin is 1 and cos
                // is 0, giving (-1, 0).
                float forwardX = -(float)Math.Sin(initRotation);
                float forwardY = (float)Math.Cos(initRotation);


                objects[count] = new BulletObject(1.5f, (int)bullType, null);
                BulletObject newObject = objects[count] as BulletObject;

                newObject.source = playerSource;
                newObject.velocity = vel;
                newObject.tickCount = 0;

                // Only player sources pass on a player number and their spin; any other source
                // marks the bullet with -1.
                if (playerSource is PlayerObject)
                {
                    newObject.body.playerNumber = ((PlayerObject)playerSource).pNumber;
                    newObject.body.angularVelocity = ((PlayerObject)playerSource).body.angularVelocity;
                }
                else
                    newObject.body.playerNumber = -1;

                newObject.power = 1;
                newObject.subType = (int)bullType;
                newObject.target = target;

                newObject.body.velocity.X = forwardX * vel + initX;
                newObject.body.velocity.Y = forwardY * vel + initY;
                newObject.body.rotation = initRotation;


                // The spawn distance is barrelSize plus a random share of vel * 0.016, e.g.
                // barrelSize 5 and vel 100 give 5 up to just under 6.6.
                float barrel = barrelSize + ((float)rand.NextDouble() * vel * 0.016f);

                newObject.maskColour = sourceColour;


                base.New(x + (forwardX * barrel), y + (forwardY * barrel), z, false);
            }
        }


        public override void Reset()
        {
            base.Reset();

            // Slots can be null or hold other object types; the as-cast skips both.
            foreach (BaseObject obj in objects)
            {
                BulletObject bulletObject = obj as BulletObject;

                if (bulletObject != null)
                {
                    bulletObject.StopSound();
                }
            }
        }


    }
}
