/*
 * Pools explosion objects in a fixed array and spawns them on request. Each spawn prepares the
 * object at index count with Init and then calls base.New with the position, and every step checks
 * count against maxObjects first, so spawns past capacity are dropped without notice. New makes a
 * shrinking blast plus size*2 smoke trails, a black skid, a 3D sound and a physics blast, while
 * NewExpander makes a growing ring linked to a source object. The constructor fills every slot
 * with a size-2 BoomObject, so spawning only re-initialises existing objects.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;

namespace DrasaZo
{
	public class BoomCollection : InstancedModelCollection
	{
		public BoomCollection(GraphicsDevice device, string textureName, int maxObjects, CollectionManager colMan)
            : base(device, textureName, maxObjects,
            () => { return GameStateManagement.ScreenManager.colMan.Shaders.CloneInstancedToon(); }, 1, colMan)
		{
			Vector2 mysize = new Vector2(2.0f);

			for (int i = 0; i < maxObjects; i++)
				objects [i] = new BoomObject (mysize, 0, null);
		}

		public void New (float size, float x, float y, float z)
		{
            BoomObject boom = null;

            if (count < maxObjects)
            {
                boom = (BoomObject)objects[count];
                // Cleared because a reused slot may still be flagged from an earlier expander.
                boom.IsExpander = false;
                boom.Init(new Vector2(size));

                base.New(x, y, z, false);

                // Two trails per unit of size, truncated: size 3 gives 6 trails of up to 10 puffs
                // each, so large booms can fill the pool.
                int trailCount = (int)(size * 2);

                for (int i = 0; i < trailCount; i++)
                    NewEmitter(size, x, y, z);

                Vector3 pos = new Vector3(x,y,z);
                GameStateManagement.ScreenManager.colMan.backGround.AddSkid(new Skid(pos, pos, Color.Black, 1));

                GameStateManagement.ScreenManager.colMan.audioManager.Play3DCue(SoundCue.ExplodePrimary, boom);

                GameStateManagement.ScreenManager.colMan.physics.AddBoom(size, pos, null);
            }
		}

        public void NewExpander (float size, float x, float y, float z, BaseObject source)
        {
            if (count < maxObjects)
            {
                GameStateManagement.ScreenManager.colMan.physics.AddBoom(size, new Vector3(x, y, z), source);

                BoomObject boom = (BoomObject)objects[count];
                boom.Init(new Vector2(size));
                boom.IsExpander = true;
                boom.source = source;

                base.New(x, y, z, false);

                // Set after base.New so the ring grows from zero scale instead of the full size
                // Init gave it.
                boom.tSize = 0;
            }
        }

		/// <summary>
		/// Puffs start at a third of size and shrink by a tenth of that per step: size 3 gives
		/// sizes 1.0, 0.9 … 0.1, each spaced 1.5 times its size along a direction that dirAcc bends
		/// after every puff, its -0.18 Z part turning the trail toward negative Z.
		/// </summary>
		private void NewEmitter (float size, float x, float y, float z)
		{
			float start = size / 3;

			float minSize = size / 3;
			float decay = minSize / 10;

			Vector3 dir = new Vector3 (((float)rand.NextDouble () - 0.5f), (float)rand.NextDouble () - 0.5f, (float)rand.NextDouble ());
			dir.Normalize ();

			int puffCount = 10;

			Vector3 p = new Vector3 (x, y, z);

			Vector3 dirAcc = new Vector3 (((float)rand.NextDouble () - 0.5f) * minSize * 0.1f, ((float)rand.NextDouble () - 0.5f) * minSize * 0.1f, -0.18f);

			for (int i = 0; i < puffCount; i++)
			{
				if (count < maxObjects)
				{
					float ssize = start - (decay * i);

					((BoomObject)objects [count]).Init (new Vector2 (ssize * 2));
					p.X += dir.X * 1.5f * ssize;
					p.Y += dir.Y * 1.5f * ssize;
					p.Z += dir.Z * 1.5f * ssize;
					dir.X += dirAcc.X;
					dir.Y += dirAcc.Y;
					dir.Z += dirAcc.Z;

					base.New (p.X, p.Y, p.Z, false);
				}
			}
		}

		public override void Update (float deltaTime)
		{
			// Set on every frame because each boom's scale changes on every update.
			hasPendingChanges = true;

			base.Update (deltaTime);
		}
	}
}
