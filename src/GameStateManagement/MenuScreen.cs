/*
 * Serves as the base for menu screens, where one selected index is shared by mouse handling in
 * Update, keyboard or gamepad handling in HandleInput, and the highlight in Draw. Entries are
 * shown either as a text list that starts at TopCorner or as picture slots on a grid centred in
 * the viewport. Draw records each picture's rectangle on its entry, and the next Update hit-tests
 * the mouse against those rectangles. Navigation wraps around a single list when the collection's
 * MaxX is zero. Otherwise it asks the collection for grid moves.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using DrasaZo;

namespace GameStateManagement
{
    /// <summary>
    /// Base class for screens that contain a menu of options. The user can
    /// move up and down to select an entry, or cancel to back out of the screen.
    /// </summary>
    abstract class MenuScreen : GameScreen
    {
        #region Fields

        // Menu enties stored here.

        DrasaZo.MenuEntryCollection menuEntries = new DrasaZo.MenuEntryCollection();

        /// <summary>
        /// Cleared at the start of every Update.
        /// </summary>
        protected bool ignoreInput;

        /// <summary>
        /// The mouse state from the last active Update, used to detect movement and the frame on
        /// which the left button goes down.
        /// </summary>
        protected MouseState _oldMouseState = new MouseState();
        
        
        /// <summary>
        /// Spacing between the slots of a picture menu.
        /// </summary>
        const int SpacingX = 250;
        /// <summary>
        /// Draw multiplies each entry's PosX and PosY by these cell sizes to place its slot.
        /// </summary>
        const int SpacingY = 200;
        /// <summary>
        /// For localizing menu
        /// </summary>
        public static Vector2 TopCorner = new Vector2(100, 150);
        public static Vector2 OppositeCorner = new Vector2(100, 150);   // X gets set to viewport width - TopCorner.X in LoadGraphicsContent

        /// <summary>
        /// Index into MenuEntries that mouse hover, keyboard navigation and the Draw highlight all
        /// read and write.
        /// </summary>
        protected int selectedEntry = 0;
        /// <summary>
        /// Set when the mouse moves and cleared by any keyboard or gamepad action, so hovering only
        /// drives the selection until another input is used.
        /// </summary>
        protected bool mouseActive = false;
        #endregion
        #region Initialization

        /// <summary>
        /// These work out to 125 and 100 pixels, the offset from a slot's corner to its centre.
        /// </summary>
        const int HalfSpacingX = SpacingX / 2;
        const int HalfSpacingY = SpacingY / 2;



        public MenuScreen()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        public MenuScreen(string menuTitle)
            : this()
        {
        }


        /// <summary>
        /// Gets the list of menu entries, so derived classes can add
        /// or change the menu contents.
        /// </summary>
        protected IList<MenuEntry> MenuEntries
        {
            // The collection is exposed as an IList so derived constructors can add entries, as
            // MainMenuScreen does.
            get { return menuEntries; }
        }

        public override void LoadGraphicsContent(bool loadAllContent)
        {
            base.LoadGraphicsContent(loadAllContent);
            GraphicsDevice gd = ScreenManager.GraphicsDevice;
            // Mirrors TopCorner across the viewport: a width of 1280 with TopCorner.X of 100 gives
            // 1180.
            OppositeCorner.X = gd.Viewport.Width - TopCorner.X;

            menuEntries.Init();
        }

        #endregion

        #region Update and Handle Input


        /// <summary>
        /// Responds to user input, changing the selected entry and accepting
        /// or cancelling the menu.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // The base update runs first so IsActive reflects this frame before input is read.
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            ignoreInput = false;
            // While inactive, _oldMouseState is not refreshed, so the next active frame compares
            // against the last state seen while active.
            if (IsActive)
            {
                MouseState mouseState = Mouse.GetState();

                // True only on the frame the button changes from released to pressed, so holding
                // it does not repeat the action.
                bool leftClick = mouseState.LeftButton == ButtonState.Pressed && _oldMouseState.LeftButton == ButtonState.Released;
                
                // if mouse moves, set to mouse mode
                if (mouseState.X != _oldMouseState.X || mouseState.Y != _oldMouseState.Y)
                {
                    mouseActive = true;
                }

                if (mouseActive)
                {

                    // if mouse is hovering over entry, update selected entry 
                    for (int i = 0; i < MenuEntries.Count; i++)
                    {
                        // The rectangles come from the previous Draw. The loop does not break, so
                        // where rectangles overlap the highest matching index wins.
                        if (MenuEntries[i].lastRenderedRect.Contains(mouseState.X, mouseState.Y))
                        {
                            // do roll over sound
                            if (selectedEntry != i)
                                ScreenManager.colMan.audioManager.soundBank.PlayCue("MenuMove");

                            selectedEntry = i;

                        }
                    }


                    


                    // if clicked and hovering over, do menu select code
                    if (leftClick)
                    {
                        // A click runs an action only when the pointer is over the selected entry,
                        // which the hover loop has just set to the entry under the cursor.
                        if (MenuEntries[selectedEntry].lastRenderedRect.Contains(mouseState.X, mouseState.Y))
                        {
                            // Back and Exit skip the select cue here. For Exit, MainMenuScreen
                            // plays it once the quit prompt is accepted.
                            if (menuEntries[selectedEntry].Name != "Back" && menuEntries[selectedEntry].Name != "Exit")
                                ScreenManager.colMan.audioManager.soundBank.PlayCue("MenuSelect");

                            MenuEntries[selectedEntry].DoExecute();
                        }
                    }
                }

                _oldMouseState = mouseState;
            }
        }

        /// <summary>
        /// Handler for when the user has chosen a menu entry.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            // With MaxX at zero the entries are a single list. With three entries, pressing up at
            // index 0 gives -1, which wraps to 2.
            if (menuEntries.MaxX == 0)
            {
                // Move up and down to select menu entries.
                if (input.MenuUp)
                {
                    mouseActive = false;
                    selectedEntry--;

                    if (selectedEntry < 0)
                        selectedEntry = menuEntries.Count - 1;

                    // The sound call receives the new index after wrapping.
                    ScreenManager.PlayMenuMoveSound(selectedEntry);
                }

                if (input.MenuDown)
                {
                    mouseActive = false;
                    selectedEntry++;

                    // Going down from the last index, for example 2 of 3, wraps back to 0.
                    if (selectedEntry >= menuEntries.Count)
                        selectedEntry = 0;

                    ScreenManager.PlayMenuMoveSound(selectedEntry);
                }
            }
            else
            {
                if (input.MenuUp)
                {
                    mouseActive = false;
                    // In grid mode the collection computes the neighbouring index from entry
                    // positions, and the result replaces the selection.
                    selectedEntry = menuEntries.MoveUp(selectedEntry);
                    ScreenManager.PlayMenuMoveSound(selectedEntry);
                }
                if (input.MenuDown)
                {
                    mouseActive = false;
                    selectedEntry = menuEntries.MoveDown(selectedEntry); ScreenManager.PlayMenuMoveSound(selectedEntry);
                }

                if (input.MenuLeft)
                {
                    mouseActive = false;
                    selectedEntry = menuEntries.MoveLeft(selectedEntry);
                    ScreenManager.PlayMenuMoveSound(selectedEntry);
                }
                if (input.MenuRight)
                {
                    mouseActive = false;
                    selectedEntry = menuEntries.MoveRight(selectedEntry);
                    ScreenManager.PlayMenuMoveSound(selectedEntry);
                }
            }
            // Accept or cancel the menu.

                if (input.MenuSelect)
                {
                    mouseActive = false;
                    // A trial-locked entry swallows the select press: no cue is played and no
                    // action runs.
                    if (MenuEntries[selectedEntry].IsTrialLocked)
                    {
                        return;
                    }
                    if (menuEntries[selectedEntry].Name != "Back" && menuEntries[selectedEntry].Name != "Exit")
                        ScreenManager.colMan.audioManager.soundBank.PlayCue("MenuSelect");

                    // Entries without an action fall back to OnSelectEntry, which does nothing
                    // unless a derived screen overrides it.
                    if (MenuEntries[selectedEntry].DoExecute != null)
                        MenuEntries[selectedEntry].DoExecute();
                    else
                        OnSelectEntry(selectedEntry);
                }
                else if (input.MenuCancel)
                {
                    mouseActive = false;
                    // Derived screens override OnCancel. MainMenuScreen uses it to show a quit
                    // confirmation.
                    OnCancel();
                }
        }


        /// <summary>
        /// Handler for when the user has chosen a menu entry.
        /// </summary>
        protected virtual void OnSelectEntry(int entryIndex)
        {
        }

        

        #endregion

        #region Draw



        /// <summary>
        /// Draws the menu.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // make menu bounds to offset generated menu selects by
            int height = menuEntries.Max(e => e.PosY) * SpacingY;
            // For the main menu, the largest PosX is 3 and the largest PosY is 1, so width is 750
            // and height is 200.
            int width = menuEntries.Max(e => e.PosX) * SpacingX;
            GraphicsDevice gd = ScreenManager.GraphicsDevice;
            // This centres the grid, then shifts back half a cell. For a 1280x720 viewport at the
            // origin: X = (1280-750)/2 - 125 = 140 and Y = (720-200)/2 - 100 = 160.
            Vector2 menuPos = new Vector2(
                (gd.Viewport.X + gd.Viewport.Width - width) / 2,
                (gd.Viewport.Y + gd.Viewport.Height - height) / 2)
                - new Vector2(HalfSpacingX, HalfSpacingY);

            Vector2 topCorner = TopCorner;
            // Squaring eases the slide, which moves only the text list and not the picture grid.
            // At position 0.5 the factor is 0.25, giving 64 pixels left while transitioning on, or
            // 128 right otherwise.
            float transPosition = (float)Math.Pow(TransitionPosition, 2);
            if(ScreenState == ScreenState.TransitionOn)
                topCorner.X -= transPosition * 256;
            else
                topCorner.X += transPosition * 512;

            SpriteBatch sb = ScreenManager.SpriteBatch;
            sb.Begin();

            // The left most position we draw from.
            Vector2 iteratePos = topCorner;

            for (int i = 0; i < menuEntries.Count; i++)
            {
                // A per-entry copy, so the 25-pixel nudge for the selected row does not carry into
                // later rows.
                Vector2 itemPos = iteratePos;

                // is this menu item selected?
                Color col;
                float scale;
                if (IsActive && i == selectedEntry)
                {
                    double time = gameTime.TotalGameTime.TotalSeconds;

                    // The sine term plus one ranges from 0 to 2, so the text scale pulses between
                    // 1 and 1.2.
                    float pulsate = (float)Math.Sin(time * 8) + 1;
                    col = Color.Yellow;
                    scale = 1 + pulsate * 0.1f;

                    itemPos.X = itemPos.X + 25;
                }
                else
                {
                    col = Color.White;
                    scale = 1f;
                }

                MenuEntry entry = menuEntries[i];

                if (!entry.IsEnabled)
                {
                    col = Color.Gray;
                }

                // Headings ignore selection and disabled state. Their alpha peaks at 128 when
                // fully on screen.
                if (entry is HeadingMenuEntry)
                {
                    col = Color.White.NewWithAlpha((byte)((1 - TransitionPosition) * 128));

                }
                else
                {
                    col = col.NewWithAlpha(TransitionAlpha);
                }

                if (menuEntries.MaxX == 0)
                {
                    // The origin puts the vertical middle of the text on the row position.
                    Vector2 labelOrigin = new Vector2(0, ScreenManager.Font.LineSpacing / 2);

                    // The shadow is drawn first at ShadowOffset, so the coloured text lands on top
                    // of it.
                    sb.DrawString(ScreenManager.Font, entry.Name, itemPos + ScreenManager.ShadowOffset, ShadowColour, 0, labelOrigin, scale, SpriteEffects.None, 0);
                    sb.DrawString(ScreenManager.Font, entry.Name, itemPos, col, 0, labelOrigin, scale, SpriteEffects.None, 0);

                    if (IsActive && i == selectedEntry)
                    {
                        // The arrow uses the unshifted row X, which leaves it 25 pixels left of
                        // the nudged text and 12 pixels above the row.
                        sb.Draw(ScreenManager.MenuArrow, new Vector2(iteratePos.X, itemPos.Y - 12), Color.White.NewWithAlpha(TransitionAlpha));
                    }
                }
                // The row advances for every entry, picture entries included, before the check
                // that may skip the image.
                iteratePos.Y += ScreenManager.Font.LineSpacing;

                // If no render function, don't render any image.
                if (entry.GetTextureIndex == null 
                    && entry.GetTexture == null)
                {
                    // Entries with neither delegate draw no picture, so Draw never sets their
                    // lastRenderedRect.
                    continue;
                }


                int previewWidth = 180;
                Color textureColour = Color.White.NewWithAlpha(TransitionAlpha);
                Vector2 menuSlotPos = menuPos + new Vector2(entry.PosX * SpacingX, entry.PosY * SpacingY);
                // A 180-pixel square inside a 250x200 cell is offset by (35, 10). The slot at PosX
                // 3, PosY 1 from menuPos (140,160) is at (890,360), so its thumbnail is at
                // (925,370).
                Vector2 thumbnailPos = menuSlotPos + new Vector2((SpacingX - previewWidth) / 2, (SpacingY - previewWidth) / 2);
                Rectangle rect = new Rectangle((int)thumbnailPos.X, (int)thumbnailPos.Y, previewWidth, previewWidth);

                // If selected, scale up.
                if (IsActive && i == selectedEntry)
                {
                    double time = gameTime.TotalGameTime.TotalSeconds;

                    float pulsate = (float)Math.Sin(time * 2) + 1;
                    // The pulse term spans 0 to 2, so resize spans 20 to 30 pixels on each side.
                    // The selected picture therefore grows to between 220 and 240 pixels square.
                    float resize = 20 * (1 + pulsate * 0.25f);
                    rect = new Rectangle((int)(thumbnailPos.X - resize), (int)(thumbnailPos.Y - resize), (int)(previewWidth + resize * 2), (int)(previewWidth + resize * 2));
                }
                

                Texture2D texture;
                // GetTexture takes precedence. Otherwise the index picks a source rectangle within
                // the shared MenuGraphics texture.
                if (entry.GetTexture == null)
                {
                    int texIndex = entry.GetTextureIndex();
                    var cmg = ScreenManager.colMan.MenuGraphics;
                    texture = cmg.Textures.Texture;
                    sb.Draw(texture, rect, cmg.Textures.SourceRectangle(texIndex), textureColour);
                }
                else
                {
                    texture = entry.GetTexture();
                    sb.Draw(texture, rect, textureColour);
                }

                // Remember where the entry was drawn, for mouse hit testing.
                entry.lastRenderedRect = rect;

                if(entry.IsTrialLocked)
                {
                    // The lock overlay uses the entry colour, so it fades and greys with the
                    // entry, scaled to 0.8 at the slot corner.
                    sb.Draw(ScreenManager.colMan.trialLockTex, menuSlotPos, null, col, 0f, Vector2.Zero, 0.8f, SpriteEffects.None, 0f);
                }


                Vector2 centrePos = menuSlotPos + new Vector2(HalfSpacingX,HalfSpacingY);
                // The label sits 145 pixels below the slot's top edge, over the lower part of the
                // thumbnail, which spans 10 to 190 pixels.
                centrePos.Y += 45;
                sb.DrawStringCentreAligned(ScreenManager.Font, entry.Name, centrePos, scale, col, ShadowColour);
            }
            // Make sure we end the batch.
            sb.End();
            // The base draw runs only after the sprite batch has ended.
            base.Draw(gameTime);
        }


        #endregion
    }
}
