/*
 * Models one weapon slot on a car. subType indexes the shared ItemDefs table and its textures, and
 * Def reads the definition through it. In Update, Charge counts up to Def.RechargeRate for
 * rechargeable items and is held at 1 for the rest. Use, Inc and Dec change subType, Charge and
 * used. ReadyToShoot combines these for both draw methods, which show texture 0 for a used item
 * and squash the icon vertically while it recharges.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;
using GameStateManagement;

namespace DrasaZo
{
    public class PlayerItem : ModelObject
    {
        public PlayerItem() : base(new Vector2(1.0f, 1.0f), 0, null, false, false)
        {
        }

        /// <summary>
        /// A rechargeable item needs Charge exactly equal to RechargeRate. Update clamps to that
        /// value and Inc and Dec set it, so the comparison can succeed.
        /// </summary>
        public bool ReadyToShoot
        {
            get
            {
                return (!this.used && (!Rechargable || (Rechargable && this.Charge == this.Def.RechargeRate)));
            }
        }

        public bool Rechargable
        {
            get { return Def.RechargeRate > 0.0f; }
        }

        public PlayerItemDef Def
        {
            // subType must stay within ItemDefs; Inc and Dec wrap it to keep it there.
            get { return ScreenManager.colMan.playerItems.ItemDefs[subType]; }
        }

        public int shotCount = 0;

        public bool used = false;

        public bool IsPurchased = true;

        public void Draw(SpriteBatch sBatch, Vector2 pos, Color c)
        {
            var textures = ScreenManager.colMan.playerItems.textures;

            if (used)
            {
                sBatch.Draw(textures[0], pos, null, c, 0f, new Vector2(32f, 32f), 0.75f, SpriteEffects.None, 0f);
            }
            else
            {
                if (ReadyToShoot)
                {
                    sBatch.Draw(textures[subType], pos, null, c, 0f, new Vector2(32f, 32f), 0.75f, SpriteEffects.None, 0f);
                }
                else
                {
                    // Height shrinks with the charge fraction. For example, Charge 1 of
                    // RechargeRate 4 gives a vertical scale of 0.1875.
                    sBatch.Draw(textures[subType], pos, null, c, 0f, new Vector2(32f, 32f), new Vector2(0.75f, (Charge / Def.RechargeRate) * 0.75f), SpriteEffects.None, 0f);
                }
            }
        }

        internal void DrawSelect(SpriteBatch sBatch, Vector2 pos, Color c)
        {
            var textures = ScreenManager.colMan.playerItems.textures;

            float scale = 1.25f;
            if (used)
            {
                sBatch.Draw(textures[0], pos, null, c, 0f, new Vector2(32f, 32f), scale, SpriteEffects.None, 0f);
            }
            else
            {
                if (ReadyToShoot)
                {
                    // Items not yet purchased are drawn in half-transparent white instead of the
                    // given colour.
                    Color tc = IsPurchased ? c : new Color(1f, 1f, 1f, 0.5f);
                    sBatch.Draw(textures[subType], pos, null, tc, 0f, new Vector2(32f, 32f), scale, SpriteEffects.None, 0f);
                }
                else
                {
                    sBatch.Draw(textures[subType], pos, null, c, 0f, new Vector2(32f, 32f), new Vector2(scale, scale * (Charge / Def.RechargeRate)), SpriteEffects.None, 0f);
                }
            }
        }

        public Vector3 TargetPos;

        public Vector3 Pos;

        public void Update(float deltaTime)
        {
            if (Rechargable)
            {
                Charge += deltaTime;
                if (Charge > Def.RechargeRate)
                {
                    Charge = Def.RechargeRate;
                }
            }
            else Charge = 1.0f;

            // Eases Pos toward TargetPos by 10 * deltaTime of the gap each call, which is a sixth
            // of it per 1/60 s frame.
            Pos += (TargetPos - Pos) * deltaTime * 10.0f;


            rotZ += deltaTime * 2f;
        }
        /// <summary>
        /// With the shop enabled, a rechargeable item restarts its charge and any other item is
        /// spent. With the shop disabled, the slot goes back to subType 0.
        /// </summary>
        public void Use()
        {
            if(ScreenManager.colMan.options.ShopEnabled)
            {
                if (Rechargable)
                {
                    this.Charge = 0f;
                }
                else
                {
                    this.used = true;
                }
            }
            else
            {
                subType = 0;
            }
        }

        public float Charge = 1.0f;

        /// <summary>
        /// Steps to the next definition, wrapping to 0 past the end (4 to 0 with five definitions).
        /// The charge is refilled so the new item does not start mid-recharge.
        /// </summary>
        internal void Inc()
        {
            subType += 1;
            if (subType >= ScreenManager.colMan.playerItems.ItemDefs.Length)
            {
                subType = 0;
            }
            if(Rechargable)
            {
                this.Charge = this.Def.RechargeRate;
            }
            else
            {
                this.Charge = 1.0f;
            }
        }

        /// <summary>
        /// Mirror of Inc, wrapping from 0 to the last definition.
        /// </summary>
        internal void Dec()
        {
            subType -= 1;
            if (subType < 0)
            {
                subType = ScreenManager.colMan.playerItems.ItemDefs.Length - 1;
            }
            if (Rechargable)
            {
                this.Charge = this.Def.RechargeRate;
            }
            else
            {
                this.Charge = 1.0f;
            }
        }
    }
}
