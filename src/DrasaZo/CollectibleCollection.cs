/*
 * Spawns and tracks collectible objects as an instanced-model collection, with every type drawn
 * through technique 4 and every instance starting white at full saturation. New puts a
 * CollectibleObject in the next free slot, has the base place it a quarter unit higher, and can
 * give it a random scatter velocity. Add writes transforms into a ring buffer for each sub-type,
 * and ResetCoinsTrails rewinds the buffer for sub-type 2, which is also flagged for the base to
 * leave out of its update. Update marks pending changes on every frame before the base update
 * runs.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using GameStateManagement;
using Microsoft.Xna.Framework.Content;

namespace DrasaZo
{
    public class CollectibleCollection : InstancedModelCollection
    {
        

        static Func<IInstancedShader> fi;

        public CollectibleCollection(GraphicsDevice device,string textureName, int maxObjects,CollectionManager colMan)
            : base(device, textureName, maxObjects, new Func<IInstancedShader>(() =>
            {
                return ScreenManager.colMan.Shaders.CloneInstancedToonWithAnimation();
            }),3,colMan)
        {
            
            for (int i = 0; i < typeCount; i++)
            {
                // Every type gets technique 4, overriding whatever the base chose.
                techniques[i] = 4;
            }
            
            
            // Sub-type 2 is flagged in subTypeExcludeUpdate, and its matrices are written through
            // Add.
            subTypeExcludeUpdate[2] = true;

        }


        public void New(float x, float y, float z, CollectibleType type,bool scatter)
        {
            // There must be room left. Non-coin types always spawn; coins spawn only when the shop
            // is enabled or in edit mode. For example, with the shop off and outside edit mode, a
            // coin request does nothing.
            if (count < maxObjects && (ScreenManager.colMan.options.ShopEnabled || ScreenManager.colMan.InEditMode || (!ScreenManager.colMan.options.ShopEnabled && type!=CollectibleType.coin)))
            {

                objects[count] = new CollectibleObject(1f, (int)type, null);

                // o is read from objects[count] before base.New, while count still points at the
                // slot filled here.
                CollectibleObject o = objects[count] as CollectibleObject;
               
                

                base.New(x, y,  z+.25f,false);
               
                if (scatter)
                {
                    // rand.Next(200) gives 0 to 199, so each axis lands between 10.0 and -9.9; n =
                    // 150 gives (100 - 150) / 10 = -5.
                    o.body.velocity.X = (100 - ScreenManager.colMan.rand.Next(200)) / 10f;
                    o.body.velocity.Y = (100 - ScreenManager.colMan.rand.Next(200)) / 10f;


                    // A fixed upward speed, so scattered items pop up as well as out.
                    o.velZ = 15f;
                }

            }
        }

        public override void LoadContent(ContentManager content)
        {
            base.LoadContent(content);

            for (int i = 0; i < typeCount; i++)
            {
                for (int j = 0; j < maxObjects; j++)
                {
                    // This runs after the base load, so it overrides any colour the base set, for
                    // every slot of every type.
                    matrixArray[i][j].Colour = Vector4.One;
                    matrixArray[i][j].Saturation = 1f;
                }
            }

        }

        public override void Update(float deltaTime)
        {
            // Forced on every frame, so the base always treats the instance data as changed.
            hasPendingChanges = true;

            base.Update(deltaTime);

        }
        public void ResetCoinsTrails()
        {
            // Only the write index is rewound; matrices already stored stay until Add overwrites
            // them.
            subTypeIndex[2] = 0;
        }
        public void Add(Matrix matrix,int subType)
        {
            
            matrixArray[subType][subTypeIndex[subType]].Transform = matrix;
            subTypeIndex[subType]++;
            // The index wraps to form a ring. With maxObjects 100, writing slot 99 makes the index
            // 100, it resets to 0, and the next Add overwrites the oldest entry.
            if (!(subTypeIndex[subType] < maxObjects))
            {
                subTypeIndex[subType] = 0;
            }
        }

        

        
    }
}
