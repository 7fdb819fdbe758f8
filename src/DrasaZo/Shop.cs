/*
 * Each frame, Update compares every shopping player's input with their previous input so that only
 * new presses act. Left and right move between items, up and down change the subtype and re-price
 * it, forward advances or finishes on the last item, and back finishes at once. Price is refunded
 * before a subtype change and charged after it. A purchase that fails is reverted to subtype 0
 * when the player moves off that item. After finishing, shopTransition starts at .99 and Update
 * fades it to zero. Draw keeps drawing the panel during that fade, and IsActive stays true until
 * it ends.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace DrasaZo
{
    /// <summary>
    /// Between-race shop for each in-party human player. Each player has their own view and
    /// selection state; the shared galdalorMeter currency is spent and refunded here.
    /// </summary>
    public class Shop
    {
        private Texture2D[] priceTextures = new Texture2D[10];
        private Texture2D invalidSelection;
        private Texture2D shield;
        private Texture2D title;
        private Texture2D fade;

        /// <summary>
        /// Cached number strings so drawing does not allocate every frame. Any index must stay
        /// between 0 and 99, so galdalorMeter and every item price must stay in that range.
        /// </summary>
        private static string[] Prices = new string[100];

        /// <summary>
        /// True when at least one in-party human is shopping or still fading out. With no such
        /// players it is false.
        /// </summary>
        public bool IsActive
        {
            get
            {
                int count = 0;
                for (int i = 0; i < GameStateManagement.ScreenManager.colMan.players.InPartyHumanPlayers.Length; i++)
                {
                    PlayerObject p = GameStateManagement.ScreenManager.colMan.players.InPartyHumanPlayers[i];
                    if (p.inShop || p.shopTransition > 0)
                    {
                        count++;
                    }
                }
                return (count > 0);
            }
        }

        public void LoadContent(ContentManager content)
        {
            invalidSelection = content.Load<Texture2D>("Content\\PlayerItems\\Invalid");
            shield = content.Load<Texture2D>("Content\\PlayerItems\\Shield");
            title = content.Load<Texture2D>("Content\\img\\ShopTitle");
            fade = content.Load<Texture2D>("Content\\img\\ShopFade");

            // Loads one price texture for each digit 0 to 9.
            for (int i = 0; i <= 9; i++)
                priceTextures[i] = content.Load<Texture2D>("Content\\PlayerItems\\Price"+i);

            // Draw indexes this table, so LoadContent must run before the first Draw.
            for (int i = 0; i < Prices.Length; i++)
            {
                Prices[i] = i.ToString();
            }
        }

        public void Draw(SpriteBatch sBatch)
        {
            // Edit mode hides the shop, and Update likewise skips all shop input in edit mode.
            if (GameStateManagement.ScreenManager.colMan.InEditMode) return;

            for (int i = 0; i < GameStateManagement.ScreenManager.colMan.players.InPartyHumanPlayers.Length; i++)
            {
                PlayerObject controller = GameStateManagement.ScreenManager.colMan.players.InPartyHumanPlayers[i];
                if (controller.inShop || (controller.shopTransition > 0))
                {
                    // Screen and safe rectangles are looked up by the player's party index, so
                    // each player's shop sits in their own split-screen area.
                    Rectangle rect = GameStateManagement.ScreenManager.colMan.rects[i];
                    Rectangle safeRect = GameStateManagement.ScreenManager.colMan.safeRects[i];

                    // The darkening overlay uses half of shopTransition as alpha. For example, 1
                    // gives 0.5, and the .99 set on finishing gives about 0.495 before fading out.
                    sBatch.Draw(fade, rect, new Color(new Vector4(0, 0, 0, .5f * controller.shopTransition)));

                    Vector2 centre = new Vector2(safeRect.X + (safeRect.Width / 2), safeRect.Y + (safeRect.Height / 2));
                    Color col = Color.White.NewWithAlpha(controller.shopTransition);
                    Color shadCol = Color.Black.NewWithAlpha(controller.shopTransition);
                    // The title is centred in the safe rectangle and moved down 15 pixels. The
                    // meter, icon, name and description are placed at fixed offsets from this
                    // corner.
                    Vector2 pos = new Vector2(safeRect.X + ((safeRect.Width - title.Width) / 2), safeRect.Y + ((safeRect.Height - title.Height) / 2) + 15);
                    sBatch.Draw(title, pos, col);

                    Vector2 galdalorMeterPos = pos + new Vector2(80, 72);
                    sBatch.DrawString(GameStateManagement.ScreenManager.font, Prices[controller.galdalorMeter], galdalorMeterPos, col, shadCol);

                    Vector2 defenceIconPos = new Vector2(centre.X, pos.Y + 169);

                    PlayerItem currentWeapon = controller.items[controller.currentWeapon];

                    // The invalid marker appears only when shopTransition is exactly 1. The
                    // fade-out set by FinishShopping starts at .99, so the marker vanishes as soon
                    // as the player leaves.
                    if (controller.shopTransition == 1)
                    {
                        if (!currentWeapon.IsPurchased)
                        {
                            sBatch.Draw(invalidSelection, defenceIconPos, null, col, 0.0f, new Vector2(32, 32), 1.25f, SpriteEffects.None, 0.0f);
                        }
                    }

                    // Price text is drawn only for items that cost something.
                    if (currentWeapon.Def.Price > 0)
                    {
                        sBatch.DrawString(GameStateManagement.ScreenManager.font, Prices[currentWeapon.Def.Price],
                                          defenceIconPos + new Vector2(-5, -100), col, shadCol);
                    }

                    if (currentWeapon.Def.IsDefence)
                    {
                        sBatch.Draw(shield, defenceIconPos + new Vector2(30, 25), col);
                    }

                    GameStateManagement.ScreenManager.DrawCentreAligned(
                      controller.items[controller.currentWeapon].Def.Name,
                      new Vector2(centre.X, pos.Y + 225),
                      GameStateManagement.ScreenManager.Font, sBatch, col, shadCol);

                    GameStateManagement.ScreenManager.DrawCentreAligned(
                      controller.items[controller.currentWeapon].Def.Description,
                      new Vector2(centre.X, pos.Y + 260),
                      GameStateManagement.ScreenManager.FontSmall, sBatch, col, shadCol);
                }
            }
        }

        public void Update(float deltaTime)
        {
            if (GameStateManagement.ScreenManager.colMan.InEditMode) return;

            for (int i = 0; i< GameStateManagement.ScreenManager.colMan.players.InPartyHumanPlayers.Length;i++)
            {
                PlayerObject controller = GameStateManagement.ScreenManager.colMan.players.InPartyHumanPlayers[i];
                if (controller.inShop)
                {
                    // The new input is stored as oldP after use, so on the next frame
                    // UpdateWeaponSelect sees only fresh presses.
                    PlayerInput newInput = GameStateManagement.ScreenManager.colMan.controls.GetInput(0, controller.controlType, controller.inputIndex, controller);
                    UpdateWeaponSelect(controller, newInput, controller.oldP);
                    controller.oldP = newInput;
                }
                else if (controller.shopTransition>0)
                {
                    // The fade drops by 2 per second and is clamped at 0, so starting from .99 it
                    // ends after about half a second.
                    controller.shopTransition-=deltaTime*2;
                    if (controller.shopTransition < 0) controller.shopTransition = 0;
                }
            }
        }

        private void UpdateWeaponSelect(PlayerObject playerObject, PlayerInput newState, PlayerInput oldState)
        {
            PlayerItem currentWeapon = playerObject.items[playerObject.currentWeapon];

            if (newState.left && !oldState.left)
            {
                PrevWeapon(playerObject, currentWeapon);
            }

            if (newState.right && !oldState.right)
            {
                NextWeapon(playerObject, currentWeapon);
            }

            if (newState.up && !oldState.up)
            {
                // The refund, change and charge order lets a player swap subtypes using money they
                // already spent on this item. For example, with a meter of 5 and an owned item
                // costing 3, the refund makes 8. A new price of 6 leaves 2, while a new price of 9
                // marks the item unpurchased and keeps 8.
                DoReturnPurchase(playerObject, currentWeapon);
                currentWeapon.Inc();
                DoPurchase(playerObject, currentWeapon);
                GameStateManagement.ScreenManager.colMan.audioManager.soundBank.PlayCue("MenuMove");
            }

            if (newState.down && !oldState.down)
            {
                DoReturnPurchase(playerObject, currentWeapon);
                currentWeapon.Dec();
                DoPurchase(playerObject, currentWeapon);
                GameStateManagement.ScreenManager.colMan.audioManager.soundBank.PlayCue("MenuMove");
            }

            if (newState.forward && !oldState.forward)
            {
                // Forward on the last item resets every unpaid item to subtype 0 and finishes; on
                // any other item it just advances.
                if (playerObject.currentWeapon == (playerObject.items.Length - 1))
                {
                    foreach (PlayerItem item in playerObject.items)
                    {
                        if (!item.IsPurchased) item.subType = 0;
                    }
                    FinishShopping(playerObject);
                }
                else
                {
                    NextWeapon(playerObject, currentWeapon);
                }
                GameStateManagement.ScreenManager.colMan.audioManager.soundBank.PlayCue("MenuMove");
            }

            if (newState.back && !oldState.back)
            {
                FinishShopping(playerObject);
            }
        }

        /// <summary>
        /// NextWeapon runs first so the item being left gets the same purchase check and sound.
        /// Then the selection resets to 0, the fade starts, items with a nonzero subtype are
        /// counted, and every item is marked used.
        /// </summary>
        private static void FinishShopping(PlayerObject playerObject)
        {                
                NextWeapon(playerObject, playerObject.items[playerObject.currentWeapon]);
                playerObject.inShop = false;
                playerObject.currentWeapon = 0;
                playerObject.shopTransition = .99f;
                playerObject.currentItemCount = 0;
                foreach (PlayerItem item in playerObject.items)
                {
                    if (item.subType > 0) playerObject.currentItemCount++;
                    item.used = true;
                }
        }

        /// <summary>
        /// Leaving an item with a nonzero subtype that is not paid for plays the fail cue and
        /// reverts it to subtype 0, marked as purchased. Subtype 0 always passes DoPurchase. The
        /// index wraps from the last item back to 0.
        /// </summary>
        private static void NextWeapon(PlayerObject playerObject, PlayerItem currentWeapon)
        {
            if (currentWeapon.subType != 0)
            {
                if (!currentWeapon.IsPurchased)
                {
                    GameStateManagement.ScreenManager.colMan.audioManager.soundBank.PlayCue("ShopFail");
                    currentWeapon.subType = 0;
                    currentWeapon.IsPurchased = true;
                }
                else
                {
                    GameStateManagement.ScreenManager.colMan.audioManager.soundBank.PlayCue("ShopSuccess");
                }
            }
            else
            {
                GameStateManagement.ScreenManager.colMan.audioManager.soundBank.PlayCue("MenuMove");
            }
            playerObject.currentWeapon++;
            if (playerObject.currentWeapon >= playerObject.items.Length)
            {
                playerObject.currentWeapon = 0;
            }
        }

        /// <summary>
        /// Same purchase check as NextWeapon, but the index wraps from 0 to the last item.
        /// </summary>
        private static void PrevWeapon(PlayerObject playerObject, PlayerItem currentWeapon)
        {
            if (currentWeapon.subType != 0)
            {
                if (!currentWeapon.IsPurchased)
                {
                    GameStateManagement.ScreenManager.colMan.audioManager.soundBank.PlayCue("ShopFail");
                    currentWeapon.subType = 0;
                    currentWeapon.IsPurchased = true;
                }
                else
                {
                    GameStateManagement.ScreenManager.colMan.audioManager.soundBank.PlayCue("ShopSuccess");
                }
            }
            else
            {
                GameStateManagement.ScreenManager.colMan.audioManager.soundBank.PlayCue("MenuMove");
            }
            playerObject.currentWeapon--;
            if (playerObject.currentWeapon < 0)
            {
                playerObject.currentWeapon = playerObject.items.Length - 1;
            }
        }


        /// <summary>
        /// Only an item marked purchased gives its price back, so a failed purchase is never
        /// refunded.
        /// </summary>
        private static void DoReturnPurchase(PlayerObject playerObject, PlayerItem currentWeapon)
        {
            if (currentWeapon.IsPurchased)
            {
                playerObject.galdalorMeter += currentWeapon.Def.Price;
            }
        }

        /// <summary>
        /// Succeeds when the meter covers the price or when the subtype is 0, and only a success
        /// deducts the price. A failure leaves the meter unchanged and marks the item unpurchased.
        /// </summary>
        private static void DoPurchase(PlayerObject playerObject, PlayerItem currentWeapon)
        {
            if (currentWeapon.Def.Price <= playerObject.galdalorMeter || currentWeapon.subType == 0)
            {
                currentWeapon.IsPurchased = true;
                playerObject.galdalorMeter -= currentWeapon.Def.Price;
            }
            else
            {
                currentWeapon.IsPurchased = false;
            }
        }
    }
}
