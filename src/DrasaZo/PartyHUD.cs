/*
 * Keeps one HUD entry per player and animates it. Add and SetTarget set each icon's start and
 * target, Update eases icons toward their targets and counts down penalty badges, and Draw renders
 * player numbers and badges through the masked sprite shader. In Party loops it also marks the
 * player with control using a pulsing icon and rumbles that player's Xbox pad while a reminder
 * timer runs. Reset stops that rumble before emptying the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using GameStateManagement;

namespace DrasaZo
{
    public class PartyHUD : List<HUD>
    {
        SpriteBatch sBatch;
        /// <summary>
        /// Phase of the control icon's pulse. It advances 30 times faster while the reminder runs.
        /// </summary>
        float tickCount;

        Texture2D[] playerNumbers;
        Texture2D controlTex;
        public Texture2D penaltyTex;

        public HUDMode Mode = HUDMode.InGame;

        /// <summary>
        /// Entry for the player with control, set by SetControlHUD. Null means no control icon and
        /// no rumble.
        /// </summary>
        HUD controlHUD = null;
        /// <summary>
        /// Seconds left of the control reminder. While it is above zero the pulse speeds up and an
        /// Xbox pad rumbles.
        /// </summary>
        public float playerChangeVibration = 0.0f;

        Color playerControlColour = Color.White;

        public PartyHUD(GraphicsDevice device)
        {
            sBatch = new SpriteBatch(device);
        }

        public void LoadContent(ContentManager content)
        {
            playerNumbers = new Texture2D[4];

            for (int i = 0; i < 4; i++)
            {
                playerNumbers[i] = content.Load<Texture2D>("Content\\Img\\p" + (i + 1));
            }

            controlTex = content.Load<Texture2D>("Content\\Img\\PControl");
            penaltyTex = content.Load<Texture2D>("Content\\Img\\Penalty");
        }

        public void Draw()
        {
          
            // Nothing is drawn in InGame mode, with no entries, or in free look. Update still
            // animates unless the mode is Inactive.
            if(Mode==HUDMode.InGame || this.Count == 0 || ScreenManager.colMan.IsFreeLook)
            {
                return;
            }

            var mask = ScreenManager.colMan.MaskedSpriteShader;
            sBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullNone, mask);

            for (int i = 0; i < Count; i++)
            {
                var h = this[i];

                // playerNumbers holds four textures, so pNumber has to be 0 to 3.
                sBatch.Draw(playerNumbers[h.Player.pNumber], h.Pos, h.Player.Colour);
                if (h.PenaltyCount > 0f)
                {
                    // PenaltyCount falls from 1 toward 0 over about a second and is passed in as
                    // alpha, so the badge fades as it moves.
                    sBatch.Draw(penaltyTex, h.PenaltyPos, Color.White.NewWithAlpha(h.PenaltyCount));
                }
            }

            sBatch.End();

            if(ScreenManager.colMan.options.GameLoopType == GameLoopType.Party && controlHUD != null)
            {
                sBatch.Begin();
                sBatch.Draw(controlTex, controlHUD.Pos, playerControlColour);
                sBatch.End();
            }
        }

        public void Update(float deltaTime)
        {
            if (Mode == HUDMode.Inactive)
            {
                return;
            }

            //move the hud icons into place
            for (int i = 0; i < Count; i++)
            {
                var h = this[i];
                // Each frame closes the fraction deltaTime of the remaining gap. At 100 pixels
                // away and deltaTime 0.016 the icon moves 1.6, so icons slow as they arrive and do
                // not overshoot while deltaTime stays below 1.
                h.Pos = h.Pos + (h.Target - h.Pos) * deltaTime;
                if (h.PenaltyCount > 0f)
                {
                    h.PenaltyCount -= deltaTime;
                    h.PenaltyPos = h.PenaltyPos + (h.Target - h.PenaltyPos) * deltaTime;
                }
            }

            //get the flashing for the player tab
            if (playerChangeVibration > 0.0f)
            {
                playerChangeVibration -= deltaTime;
                tickCount+=deltaTime*30f;
            }
            else
            {
                tickCount += deltaTime;
            }
            // Alpha follows |sin(tickCount*10)|, so the control icon pulses between transparent
            // and opaque.
            playerControlColour.A = (byte)(256f * Math.Abs(Math.Sin(tickCount * 10f)));

            if (ScreenManager.colMan.options.GameLoopType == GameLoopType.Party && controlHUD != null)
            {
                if (controlHUD.Player.controlType == ControlType.XBox)
                {
                    if (playerChangeVibration > 0.0f)
                    {
                        // Only the right motor runs, at half strength. It is set back to zero once
                        // the timer expires, since XNA keeps vibrating until told otherwise.
                        GamePad.SetVibration(controlHUD.Player.inputIndex, 0f, 0.5f);
                    }
                    else
                    {
                        GamePad.SetVibration(controlHUD.Player.inputIndex, 0f, 0f);
                    }
                }
            }
        }

        public void SetControlHUD()
        {
            // If no entry belongs to the player with control, controlHUD becomes null and no icon
            // is drawn, but the reminder still starts.
            controlHUD = this.Where(h => h.Player == ScreenManager.colMan.options.PlayerWithControl).FirstOrDefault();
            RemindPlayerWithControl();
        }

        public void RemindPlayerWithControl()
        {
            playerChangeVibration = 2f;
        }

        public void SetTarget(Rectangle safeRect, PlayerObject player)
        {
            var h = this.Where(h2 => h2.Player == player).FirstOrDefault();
            if (h != null)
            {
                // Icons settle at the top-left corner of the player's safe area. The rectangle is
                // kept so penalty badges can start at its centre.
                h.Target = new Vector2(safeRect.Left, safeRect.Top);
                h.ViewPort = safeRect;
            }
        }

        /// <summary>
        /// Adding a player who already has an entry snaps the icon to pos with no animation. A new
        /// player gets an entry already at rest there.
        /// </summary>
        public void Add(Vector2 pos, PlayerObject player)
        {
            var h = this.Where(h2 => h2.Player == player).FirstOrDefault();

            if (h != null)
            {
                h.Pos = pos;
                h.Target = pos;
            }
            else
            {
                this.Add(new HUD(pos, pos, player));
            }
        }

        public void AddPenalty(PlayerObject player)
        {
            // Penalties count only when enabled and during Race. The stats rise even when the
            // player has no HUD entry; only the sound and the badge need one.
            if(ScreenManager.colMan.options.PenaltiesEnabled && ScreenManager.colMan.options.State == GameState.Race)
            {              
                var h = this.Where(h2 => h2.Player == player).FirstOrDefault();
                if (h != null)
                {
                    ScreenManager.colMan.audioManager.soundBank.PlayCue("Penalty");
                    h.PenaltyCount = 1.0f; //time to display this penalty
                    // The badge starts at the centre of the player's viewport, and Update moves it
                    // toward the icon target.
                    h.PenaltyPos = new Vector2(h.ViewPort.Center.X, h.ViewPort.Center.Y);
                }

                player.stats.penaltyCount++;
                player.stats.racePenaltyCount++;
            }
        }

        internal void Reset()
        {
            if (controlHUD != null && controlHUD.Player.controlType == ControlType.XBox)
            {
                GamePad.SetVibration(controlHUD.Player.inputIndex, 0f, 0f);
            }
            // The entry with control goes with the others, so Update does not rumble it again.
            controlHUD = null;
            this.Clear();
        }
    }
}
