/*
 * Holds the table of player item definitions and draws items as instances, up to 100 for each of 8
 * subtypes. LoadContent sets every instance to white with full saturation, doubles each subtype's
 * height and selects technique 1 on every effect. Each frame, Reset rewinds the per-subtype
 * counters and Add writes a transform and colour into the next slot, so callers must keep to at
 * most maxObjects Adds per subtype between Resets.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace DrasaZo
{
    public struct PlayerItemDef
    {
        public int Price;
        public string Name;
        public string Description;
        public float RechargeRate;
        public bool IsDefence;
        public TrackItemTrigger Trigger;

        /// <summary>
        /// Arguments come in the order name, description, recharge, price, unlike the field order,
        /// which matters when reading the table below.
        /// </summary>
        public PlayerItemDef(string name, string desc, float rech, int price, bool isDefence, TrackItemTrigger trigger)
        {
            Name = name;
            Description = desc;
            Price = price;
            RechargeRate = rech;
            IsDefence = isDefence;
            Trigger = trigger;
        }
    }

    public class PlayerItemCollection : InstancedModelCollection
    {
        /// <summary>
        /// Entries are looked up by position and entry 0 is blank; only the defensive items have a
        /// non-zero recharge rate.
        /// </summary>
        public PlayerItemDef[] ItemDefs = new[]{
            new PlayerItemDef("",                      "", 0, 0, false, TrackItemTrigger.None),
            new PlayerItemDef("NOS",            "Boost past your opponents.", 0, 2, false,TrackItemTrigger.Boost),
            new PlayerItemDef("Rocket",         "Unguided rocket, watch the swing.", 0, 4, false,TrackItemTrigger.PirmaryShoot),
            new PlayerItemDef("Mine",           ".", 0, 6, false, TrackItemTrigger.Lay),
            new PlayerItemDef("EMD",            "Electro Magnetic Galdalor - Defensive force bubble", 3, 6, true, TrackItemTrigger.None),
            new PlayerItemDef("Flare",          "Will lock on and destroy the nearest projectile", 2, 8, true, TrackItemTrigger.None),
            new PlayerItemDef("Heat Seeker",    "Guided missile.", 0, 10, false, TrackItemTrigger.SecondaryShoot),
            new PlayerItemDef("50cal",          "Sniper Rifle", 0, 12, false, TrackItemTrigger.PirmaryShoot),
        };

        public PlayerItemCollection(GraphicsDevice device, string textureName, CollectionManager colMan)
            : base(device, textureName, 100, 
            () => { return GameStateManagement.ScreenManager.colMan.Shaders.CloneInstancedToonWithAnimation() ; }, 8, colMan)
        {
            // Technique choices are stored here and only applied to the effects in LoadContent.
            for (int i = 0; i < typeCount; i++)
                techniques[i] = 1;
        }

        public override void LoadContent(ContentManager content)
        {
            base.LoadContent(content);

            for (int q = 0; q < typeCount; q++)
            {
                for (int i = 0; i < maxObjects; i++)
                {
                    matrixArray[q][i].Colour = Vector4.One;
                    matrixArray[q][i].Saturation = 1;
                }

                heights[q] = heights[q] * 2;
            }

            int c = 0;
            // c indexes techniques in the order the effects are enumerated.
            foreach (IInstancedShader e in effects)
            {
                e.Effect.CurrentTechnique = e.Effect.Techniques[techniques[c]];
                c++;
            }
        }

        /// <summary>
        /// Only the counters are rewound; old slot contents stay until Add overwrites them.
        /// </summary>
        public override void Reset()
        {
            for (int i = 0; i < typeCount; i++)
            {
                subTypeIndex[i] = 0;
            }
        }

        public void Add(Matrix matrix, int subType, Vector4 col)
        {
            matrixArray[subType][subTypeIndex[subType]].Transform = matrix;
            matrixArray[subType][subTypeIndex[subType]].Colour = col;

            subTypeIndex[subType]++;
        }
    }
}
