/*
 * Runs the lobby where up to four local input positions join, pick a head and colour, then a car,
 * and mark themselves ready. Each active frame, Update polls every plugged-in position through
 * HandlePositionInput. That method either joins a position on a fresh forward press or passes a
 * joined player to UpdateColourSelect together with UpdatePlayerSelect or UpdateModelSelect,
 * depending on the player's state. HandleInput waits until every active fighter is ready, then
 * fills the player objects not in game as computer racers with distinct heads, colours and stock
 * cars, and moves on to a single or multi player mode menu. Shared state lives on
 * ScreenManager.colMan: the party HUD list, the player with control, the options state and the
 * PlayerObject fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using DrasaZo;

namespace GameStateManagement
{    
    /// <summary>
    /// Lets each local player join, choose a character, colour and car,
    /// then moves on to the mode menu once everyone is ready.
    /// </summary>
    internal class PlayerSelectScreen : GameScreen
    {
        #region Fields

        ContentManager content;
        /// <summary>
        /// Holds the four join positions, each with its player, plugged-in flag, previous input and
        /// safe area; every input and draw loop here indexes positions 0 to 3.
        /// </summary>
        PlayerDisplay playersDisplay;
        /// <summary>
        /// DrawCarDetails stamps this texture once per pixel column to build a horizontal bar whose
        /// length follows the car's slide charge.
        /// </summary>
        Texture2D meterTex;
        Texture2D playerSelectButtons;

        bool bypassStorage = false;
        #endregion

        #region Initialization


        /// <summary>
        /// Constructor.
        /// </summary>
        public PlayerSelectScreen()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);

            // Created in the constructor rather than in LoadGraphicsContent, so the same positions
            // survive graphics device reloads.
            playersDisplay = new PlayerDisplay();

            // setup the party left hud
            ScreenManager.colMan.options.PlayerWithControl = null;
            // The shared party is cleared and nobody holds control, so every visit to this screen
            // starts with no one joined, whatever the previous race left behind.
            ScreenManager.colMan.players.EmptyParty();
            ScreenManager.colMan.options.State = GameState.PlayerSelect;
        }
        

        /// <summary>
        /// Load content that needs to be reloaded if the graphics device changes.
        /// </summary>
        public override void LoadGraphicsContent(bool loadAllContent)
        {
            // The content manager is made once and kept, so later device reloads reuse it and
            // reload the textures below regardless of loadAllContent.
            if (content == null)
            {
                content = new ContentManager(ScreenManager.Game.Services);
            }

            playersDisplay.LoadContent(this.content, this.ScreenManager.GraphicsDevice);

            meterTex = content.Load<Texture2D>("Content\\Img\\HorizontalBar"); // the tex for the special meter
            playerSelectButtons = content.Load<Texture2D>("Content\\Img\\PlayerSelectInstruction"); // the tex for the button instructions
        }


        /// <summary>
        /// Unload content that needs to be reloaded if the graphics device changes.
        /// </summary>
        public override void UnloadGraphicsContent(bool unloadAllContent)
        {
            // Only a full unload releases the textures; the manager itself is kept for the next
            // LoadGraphicsContent.
            if (unloadAllContent)
                content.Unload();
        }


        #endregion

        #region Update and Draw

        

        /// <summary>
        /// Allows the game page to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            

            if (IsActive)
            {
                float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

                // Display and wheel animations advance whenever the screen is active, even while
                // another screen covers it.
                playersDisplay.Update(elapsed);

                // Update our wheels, that may rotate when players connect
                ScreenManager.colMan.wheels.Update(elapsed);

                
                // Position input is read only when nothing covers this screen, so a popup on top
                // does not also move characters here.
                if (!coveredByOtherScreen)
                {
                    // grab the xbox states for each position
                    playersDisplay.GetXboxStates();

                    // keyboard and xbox input for selection
                    HandlePositionInput();
                }
            } 
        }

        /// <summary>
        /// Responds to user input.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            // Input is ignored while the system guide overlay is showing.
            if (Guide.IsVisible)
                return;

            if (input == null)
                throw new ArgumentNullException("input");

            // Pausing backs out to a fresh main menu and closes this screen.
            if (input.PauseGame)
            {

                OnCancel();
                this.ScreenManager.AddScreen(new MainMenuScreen());
                this.ExitScreen();
            }

            // Enter forces the fourth position onto keyboard control and marks it plugged in;
            // HandlePositionInput then reads the keyboard for that slot, and a forward press joins
            // it. Backing out as a keyboard player in UpdateColourSelect returns the slot to XBox
            // and unplugged.
            if (input.CurrentKeyboardState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.Enter))
            {
                playersDisplay.positions[3].player.controlType = ControlType.Keys;
                playersDisplay.positions[3].pluggedIn = true;
            }



            // Moves on only when at least one fighter is active and every active fighter is ready;
            // for example, with 2 active and 1 ready the screen keeps waiting, and with none
            // joined nothing happens.
            if (playersDisplay.ActiveFighterCount > 0 &&
                playersDisplay.ActiveFighterCount == playersDisplay.ReadyFighterCount)
            {
           
                // The in-game player set is fixed before preloading, so the loops below see which
                // objects are human racers.
                ScreenManager.colMan.players.SetInGamePlayers();

                // add the player models
                PreloadPlayers();

                // set up the galdalor names
                GetGamerTags();

                // set up player colours for galdalors
                float lineOffset = 0f;
                // Counts only the objects filled in below, so they get target positions 0, 1, 2
                // and so on, whatever their place in the object list.
                int pos = 0;

                // Every object not in game becomes a computer racer; objects already joined keep
                // the choices their players made.
                foreach (var baseObject in ScreenManager.colMan.players.objects)
                {
                    PlayerObject playerObject = (PlayerObject)baseObject;
                    // For example, three unjoined objects get race line offsets 0, 0.125 and 0.25
                    // in the order they are found.
                    if (!playerObject.inGame)
                    {
                        playerObject.targetPosition = pos;
                        pos++;

                        playerObject.raceLineOffsetDelta = lineOffset;
                        lineOffset += 0.125f;

                        // make the galdalors different relative to previous galdalors
                        do
                        {
                            // The head always steps forward at least once from its current value,
                            // wrapping at GALDALORHEADS, until no other object holds the same
                            // head; the count includes this object, hence the test for more than
                            // one.
                            playerObject.headIndex++;
                            if (playerObject.headIndex >= CollectionManager.GALDALORHEADS)
                            {
                                playerObject.headIndex = 0;
                            }
                            playerObject.Name =
                                ScreenManager.colMan.players.galdalorNames[playerObject.headIndex];
                        } while (ScreenManager.colMan.players.objects.Select(obj => obj as PlayerObject)
                                      .Count(p => p.headIndex == playerObject.headIndex) > 1);

                        // make the galdalors different colours
                        // only have colourings on default models, otherwise set the static colour
                        if (ScreenManager.colMan.players.galdalorColours[playerObject.headIndex] == Color.White)
                        {
                            // Steps the colour index, wrapping at ANGLECOUNT, until no other
                            // generated-colour object shares it. The angle then uses integer
                            // division, so with a count of 8 each step is 45 degrees and index 3
                            // becomes 135.
                            do
                            {
                                playerObject.colourIndex++;
                                if (playerObject.colourIndex >= PooMath.ANGLECOUNT)
                                {
                                    playerObject.colourIndex = 0;
                                }
                            } while (ScreenManager.colMan.players.objects.Select(obj => obj as PlayerObject)
                                .Count(p => ScreenManager.colMan.players.galdalorColours[p.headIndex] == Color.White
                                            && p.colourIndex == playerObject.colourIndex) > 1);
                            playerObject.Colour = PooMath.MixedColourFromAngle(playerObject.colourIndex * (360 / PooMath.ANGLECOUNT));
                        }
                        else
                        {
                            playerObject.Colour = ScreenManager.colMan.players.galdalorColours[playerObject.headIndex];
                        }

                        // assign some stock cars
                        if (pos < 3)
                        {
                            playerObject.carIndex = 2; // all starting positions are normal kart
                        }
                        else if (pos < 5)
                        {
                            playerObject.carIndex = 0; // 4 and 5 are fast kart
                        }
                        else
                        {
                            playerObject.carIndex = 1; // 6 and 7 are tanky kart
                        }
                    }
                }

                // load the level with the options
                ScreenManager.colMan.options.ResetParty();

                // move to the single player mode if just 1 human player
                if (ScreenManager.colMan.players.InPartyHumanPlayers.Length > 1)
                {
                    this.ScreenManager.AddScreen(new MultiPlayerModeMenuScreen());
                }
                else
                {
                    this.ScreenManager.AddScreen(new SinglePlayerModeMenuScreen());
                }

                ExitScreen();
            }
        }

        /// <summary>
        /// Replaces the head name of an in-party XBox player with the gamertag of the signed-in
        /// gamer on the same pad index. It runs before the fill loop, which only renames objects
        /// not in game.
        /// </summary>
        private static void GetGamerTags()
        {
            foreach (SignedInGamer signedIn in SignedInGamer.SignedInGamers)
            {
                // The first matching player wins; a gamer with no matching player is skipped.
                PlayerObject playerObject =
                    ScreenManager.colMan.players.InPartyHumanPlayers.Where(
                        p => p.controlType == ControlType.XBox && p.inputIndex == signedIn.PlayerIndex).FirstOrDefault();

                if (playerObject != null)
                {
                    playerObject.Name = signedIn.Gamertag;
                }
            }
        }

        /// <summary>
        /// Starts one asynchronous avatar request per signed-in gamer that matches an XBox player
        /// among all objects; the player object travels as the async state so the callback knows
        /// whom to update.
        /// </summary>
        private static void GetAvatars()
        {
            foreach (SignedInGamer signedIn in SignedInGamer.SignedInGamers)
            {
                PlayerObject playerObject =
                    ScreenManager.colMan.players.objects.OfType<PlayerObject>().Where(
                        p => p.controlType == ControlType.XBox && p.inputIndex == signedIn.PlayerIndex).FirstOrDefault();

                if (playerObject != null)
                {
                    AvatarDescription.BeginGetFromGamer(signedIn, LoadGamerAvatar, playerObject);
                }
            }
        }

        /// <summary>
        /// Completion callback for GetAvatars; it may run after the join code has already given the
        /// player a random avatar, which it then replaces.
        /// </summary>
        private static void LoadGamerAvatar(IAsyncResult result)
        {
            // An invalid description leaves whatever avatar the player already has.
            AvatarDescription description = AvatarDescription.EndGetFromGamer(result);

            // Use the description...
            if (description.IsValid)
            {
                PlayerObject playerObject = result.AsyncState as PlayerObject;
                playerObject.Avatar = new AvatarRenderer(description);
            }
        }

        /// <summary>
        /// Prepares the four display positions for the race. Positions that never joined switch to
        /// GhostBasedAI control, stats are cleared, and each player gets an item array sized by its
        /// car's item count, with every item on sub type 0 and purchased.
        /// </summary>
        private void PreloadPlayers()
        {
            foreach (PlayerPosition pos in this.playersDisplay.positions)
            {
                PlayerObject playerObject = pos.player;

                playerObject.stats.ClearAllStats();
                if (!pos.player.inGame)
                {
                    // galdalors need to start off computer controlled
                    pos.player.controlType = ControlType.GhostBasedAI;
                }

                // setup the car items
                playerObject.items = new PlayerItem[CarDetails.List[playerObject.carIndex].ItemCount];
                for (int i = 0; i < playerObject.items.Length; i++)
                {
                    playerObject.items[i] = new PlayerItem();
                    playerObject.items[i].subType = 0; // set them all to first type to start with
                    playerObject.items[i].IsPurchased = true;
                }
            }

            // Viewports are set after control types change, once per preload.
            ScreenManager.colMan.SetViewports();
        }

        private void HandlePositionInput()
        {
            // can only change player sub-type when not in the game
            // only the joined player or joined players / ai may join at this point
            // if last player leave, game unplugged, or no active players, fail to move on (show warning?)
            CollectionManager colMan = ScreenManager.colMan;

            for (int i = 0; i < 4; i++)
            {
                PlayerPosition pos = playersDisplay.positions[i];
                if (pos.pluggedIn)
                {
                    // Input is read through the player's own control type and index, so the
                    // keyboard slot and pads share one path.
                    PlayerInput newState = ScreenManager.colMan.controls.GetInput(
                        0, pos.player.controlType, pos.player.inputIndex, pos.player);

                    // if model/player is not yet in game, don't test for special
                    if (pos.player.inGame && TransitionPosition == 0)
                    {
                        // A Ready player gets no handler here, so their choices stay as they are
                        // until the screen moves on.
                        switch (pos.player.state)
                        {
                            case GameState.PlayerSelect:
                                // UpdateColourSelect can change the state on a forward press, and
                                // the second handler still runs this frame with the same input.
                                UpdateColourSelect(pos.player, newState, pos.oldGamePadState);
                                UpdatePlayerSelect(pos.player, newState, pos.oldGamePadState);
                                break;
                            case GameState.CarSelect:
                                UpdateColourSelect(pos.player, newState, pos.oldGamePadState);
                                UpdateModelSelect(pos.player, newState, pos.oldGamePadState);
                                break;
                            case GameState.Ready:
                                break;
                            default:
                                break;
                        }
                    }
                
                    // if we are xbox AI and this is true, we are in game
                    // if we are AI and we have a boost slider, it's still not in game
                    else if (newState.forward && !pos.oldGamePadState.forward)
                    {
                        // Snapshot of players already in game, taken before this one is marked, so
                        // the head search counts only others and a single holder is already a
                        // clash.
                        List<PlayerObject> activePlayers = new List<PlayerObject>();
                        foreach (BaseObject obj in ScreenManager.colMan.players.objects)
                        {
                            PlayerObject p = obj as PlayerObject;
                            if (p.inGame)
                            {
                                activePlayers.Add(p);
                            }
                        }


                        ScreenManager.colMan.audioManager.soundBank.PlayCue("MenuSelect");


                        // A joining player enters the party and starts at character selection.
                        pos.player.inGame = true;
                        pos.player.state = GameState.PlayerSelect;
                        pos.player.inParty = true;

                        PlayerObject playerObject = pos.player;

                        // make the galdalors different relative to previous galdalors
                        for (int y = 0; y < CollectionManager.GALDALORHEADS; y++)
                        {
                            // This runs GALDALORHEADS passes, moving past any head that an already
                            // joined player holds. The index GALDALORHEADS is one past the last
                            // head and is never checked for clashes, so several players may share
                            // it.
                            if (activePlayers.Count(pl => pl.headIndex < CollectionManager.GALDALORHEADS
                                    && pl.headIndex == playerObject.headIndex) >= 1)
                            {
                                playerObject.headIndex++;
                                // Head indices run from 0 to GALDALORHEADS inclusive, so the wrap
                                // only happens past that extra index.
                                if (playerObject.headIndex >= CollectionManager.GALDALORHEADS + 1)
                                {
                                    playerObject.headIndex = 0;
                                }
                            }                           
                        }
                        playerObject.Name =
                            ScreenManager.colMan.players.galdalorNames[playerObject.headIndex];

                        // only have colourings on default models, otherwise set the static colour
                        Color colourToSet = ScreenManager.colMan.players.galdalorColours[playerObject.headIndex];
                        if (colourToSet != Color.White)
                        {
                            playerObject.Colour = colourToSet;
                        }
                        else
                        {
                            // make the galdalors different colours
                            pos.player.colourIndex = 0;
                            do
                            {
                                playerObject.colourIndex++;
                                if (playerObject.colourIndex >= CollectionManager.GALDALORHEADS)
                                {
                                    playerObject.colourIndex = 0;
                                }
                            } while (ScreenManager.colMan.players.objects.Select(obj => obj as PlayerObject)
                                    .Count(p => p.inGame
                                                && ScreenManager.colMan.players.galdalorColours[p.headIndex] == Color.White
                                                && p.colourIndex == playerObject.colourIndex) > 1);
                            // The colour is an angle on the colour wheel, colourIndex steps of
                            // PlayerCollection.colourAngle.
                            playerObject.Colour = PooMath.MixedColourFromAngle(playerObject.colourIndex * PlayerCollection.colourAngle);
                        }

                        // move up the name of the place they joined for their HUD
                        Vector2 hudPosition = new Vector2(
                            pos.safeArea.Left + 10, pos.safeArea.Top + 10);

                        // add the human player to the HUD list
                        ScreenManager.colMan.PartyHUD.Add(hudPosition, pos.player);

                        // assign player human as camera and controller source if not assigned
                        if (colMan.options.PlayerWithControl == null)
                        {                            
                            colMan.options.PlayerWithControl = pos.player;                            
                        }

                        // Avatar requests start for every matching signed-in gamer, not only this
                        // one; the random avatar below fills the gap until a request completes.
                        PlayerSelectScreen.GetAvatars();
                        if (playerObject.Avatar == null)
                        {
                            playerObject.Avatar = new AvatarRenderer(AvatarDescription.CreateRandom());
                        }

                        // After the name and colour were taken from the searched head, headIndex
                        // is set to heads.typeCount; UpdateColourSelect treats any index at or
                        // past typeCount as an avatar and renders the avatar splash.
                        pos.player.headIndex = ScreenManager.colMan.heads.typeCount;
                    }
                    // Stored only for plugged-in positions and used for the next frame's edge
                    // tests.
                    pos.oldGamePadState = newState;
                }
                else if (pos.player.inGame)
                {
                    pos.player.inGame = false;

                    // remove from the player HUD
                    var hudToRemove = ScreenManager.colMan.PartyHUD.FirstOrDefault(h => h.Player == pos.player);
                    if (hudToRemove != null)
                    {
                        ScreenManager.colMan.PartyHUD.Remove(hudToRemove);
                    }
                }
            }
        }


        /// <summary>
        /// Handles colour choice plus the forward and back steps shared by character and car
        /// selection. Fixed-colour heads always take their table colour. Generated-colour heads
        /// pick a wheel sector from the right stick and shift along until no other joined
        /// generated-colour player has it.
        /// </summary>
        private void UpdateColourSelect(PlayerObject playerObject, PlayerInput newState, PlayerInput oldState)
        {
            // Check player select
            Color galdalorColour = ScreenManager.colMan.players.galdalorColours[playerObject.headIndex];
            if (galdalorColour != Color.White)
            {
                playerObject.Colour = galdalorColour;
            }
            else
            {
                // A colour left over from a fixed-colour head is swapped back to this player's
                // generated colour.
                if (ScreenManager.colMan.players.galdalorColours.Contains(playerObject.Colour))
                {
                    playerObject.Colour = PooMath.MixedColourFromAngle(playerObject.colourIndex * PlayerCollection.colourAngle);
                }

                // set racing colour
                if (newState.rightStick.X != 0 || newState.rightStick.Y != 0)
                {
                    // Atan2 with X first measures from stick-up, and adding 180 gives 0 to 360. Up
                    // (0,1) gives 180 and index 4, right (1,0) gives 270 and index 6, left (-1,0)
                    // gives 90 and index 2, and straight down gives exactly 360 and index 8.
                    float angle = 180.0f + MathHelper.ToDegrees(
                        (float)Math.Atan2(newState.rightStick.X, newState.rightStick.Y));
                    playerObject.colourIndex = (int)((angle) / 45f);

                    // Catches the 360 degree case, so straight down wraps to index 0 when
                    // ANGLECOUNT is 8.
                    if (playerObject.colourIndex >= PooMath.ANGLECOUNT)
                    {
                        playerObject.colourIndex = 0;
                    }

                    // make the galdalors different colours
                    while (ScreenManager.colMan.players.objects.Select(obj => obj as PlayerObject)
                        .Count(p => p.inGame
                                    && ScreenManager.colMan.players.galdalorColours[p.headIndex] == Color.White
                                    && p.colourIndex == playerObject.colourIndex) > 1)
                    {
                        playerObject.colourIndex++;
                        if (playerObject.colourIndex >= PooMath.ANGLECOUNT)
                        {
                            playerObject.colourIndex = 0;
                        }
                    }
                    playerObject.Colour = PooMath.MixedColourFromAngle(playerObject.colourIndex * PlayerCollection.colourAngle);
                }
            }

            // Check progression to next screen
            if (newState.forward && !oldState.forward)
            {
                if (playerObject.state == GameState.PlayerSelect)
                {
                    playerObject.state = GameState.CarSelect;

                    // Heads at or beyond typeCount are avatars and get their splash rendered when
                    // character selection is confirmed.
                    if (playerObject.headIndex >= ScreenManager.colMan.heads.typeCount)
                    {
                        playersDisplay.RenderAvatarSplash(playerObject);
                    }
                    ScreenManager.colMan.audioManager.soundBank.PlayCue("MenuSelect");    
                }
                else
                {
                    // The cue name follows the car index, for example Car2Select for car 2.
                    ScreenManager.colMan.audioManager.soundBank.PlayCue("Car" + playerObject.carIndex + "Select");
                    playerObject.state = GameState.Ready;
                }                
            }

            // Back leaves the game entirely rather than stepping back one stage: the player is
            // unjoined, leaves the party and loses the HUD entry.
            if (newState.back && !oldState.back)
            {
                playerObject.state = GameState.PlayerSelect;
                playerObject.inGame = false;
                playerObject.inParty = false;

                // remove from the player HUD
                var hudToRemove = ScreenManager.colMan.PartyHUD.Where(h => h.Player == playerObject).FirstOrDefault();
                if (hudToRemove != null)
                {
                    ScreenManager.colMan.PartyHUD.Remove(hudToRemove);
                }

                if (ScreenManager.colMan.options.PlayerWithControl == playerObject)
                {
                    // Control passes to the first joined player in position order, or null when
                    // nobody is left.
                    ScreenManager.colMan.options.PlayerWithControl =
                        this.playersDisplay.positions.Select(pos => pos.player).Where(p => p.inGame).FirstOrDefault();
                }

                // reset play 4 to use the xbox input they last used before keyboard, for some reason
                if (playerObject.controlType == ControlType.Keys)
                {
                    playersDisplay.positions[3].player.controlType = ControlType.XBox;
                    playersDisplay.positions[3].pluggedIn = false;
                }
            } 
        }

        

        /// <summary>
        /// Cycles the car index through 0, 1 and 2 on a left stick flick. A flick counts only when
        /// the stick goes past 0.5 either way from inside that band on the previous frame, so
        /// holding it moves one step and it must return towards centre to move again.
        /// </summary>
        private void UpdateModelSelect(PlayerObject playerObject, PlayerInput newState, PlayerInput oldState)
        {
            // Choose the car
            float buffer = 0.5f;

            if ((newState.leftStick.X > buffer || newState.leftStick.X < -buffer)
                && (oldState.leftStick.X < buffer && oldState.leftStick.X > -buffer))
            {
                if (newState.leftStick.X > buffer)
                {
                    playerObject.carIndex++;

                    // Right from car 2 wraps to 0; left from 0 wraps to 2.
                    if (playerObject.carIndex >= 3)
                    {
                        playerObject.carIndex = 0;
                    }
                    ScreenManager.colMan.audioManager.soundBank.PlayCue("MenuMove");
                }
                else if (newState.leftStick.X < -buffer)
                {
                    playerObject.carIndex--;

                    if (playerObject.carIndex < 0)
                    {
                        playerObject.carIndex = 2;
                    }
                    ScreenManager.colMan.audioManager.soundBank.PlayCue("MenuMove");
                }
            }

            // subType mirrors the car index on every call, even when the stick did not move.
            playerObject.subType = playerObject.carIndex;
        }


        /// <summary>
        /// Steps the head left or right on a stick flick, using the same edge rule as
        /// UpdateModelSelect, then refreshes the name and, for generated-colour heads, resolves any
        /// colour clash.
        /// </summary>
        private void UpdatePlayerSelect(PlayerObject playerObject, PlayerInput newState, PlayerInput oldState)
        {
            //Choose the head
            float buffer = 0.5f;

            if ((newState.leftStick.X > buffer || newState.leftStick.X < -buffer)
                && (oldState.leftStick.X < buffer && oldState.leftStick.X > -buffer))
            {             
                // This snapshot includes the player being moved, so the clash test below needs
                // more than one holder.
                List<PlayerObject> activePlayers = new List<PlayerObject>();
                foreach (BaseObject obj in ScreenManager.colMan.players.objects)
                {
                    PlayerObject p = obj as PlayerObject;
                    if (p.inGame)
                    {
                        activePlayers.Add(p);
                    }
                }

                // Stepping repeats in the pushed direction until no other joined player holds this
                // head. Heads wrap between 0 and GALDALORHEADS, and that last index may be shared.
                do
                {
                    if (newState.leftStick.X > buffer)
                    {
                        playerObject.headIndex++;

                        if (playerObject.headIndex >= CollectionManager.GALDALORHEADS + 1)
                        {
                            playerObject.headIndex = 0;
                        }
                        ScreenManager.colMan.audioManager.soundBank.PlayCue("MenuMove");
                    }
                    else if (newState.leftStick.X < -buffer)
                    {
                        playerObject.headIndex--;

                        if (playerObject.headIndex < 0)
                        {
                            playerObject.headIndex = CollectionManager.GALDALORHEADS;
                        }
                        ScreenManager.colMan.audioManager.soundBank.PlayCue("MenuMove");
                    }
                } while(activePlayers.Count(pl => pl.headIndex < CollectionManager.GALDALORHEADS
                        && pl.headIndex == playerObject.headIndex) > 1);

                // Name and colour follow the head only after the search, so skipped heads never
                // show.
                playerObject.Name = ScreenManager.colMan.players.galdalorNames[playerObject.headIndex];
                if (ScreenManager.colMan.players.galdalorColours[playerObject.headIndex] == Color.White)
                {
                    // This clash check counts all objects with generated-colour heads, joined or
                    // not, and moves only when another already has the index.
                    while (ScreenManager.colMan.players.objects.Select(obj => obj as PlayerObject)
                            .Count(p => ScreenManager.colMan.players.galdalorColours[p.headIndex] == Color.White
                                        && p.colourIndex == playerObject.colourIndex) > 1)
                    {
                        playerObject.colourIndex++;
                        if (playerObject.colourIndex >= CollectionManager.GALDALORHEADS)
                        {
                            playerObject.colourIndex = 0;
                        }
                    }
                    playerObject.Colour = PooMath.MixedColourFromAngle(playerObject.colourIndex * PlayerCollection.colourAngle);
                }
            }            
        }

        public override void Draw(GameTime gameTime)
        {
            // Everything drawn fades with the screen transition.
            byte fade = TransitionAlpha;

            Color whiteAlpha = Color.White.NewWithAlpha(fade);


            // Player positions are drawn before the base class so base screen content sits on top.
            playersDisplay.DrawPlayerPositions(this.ScreenManager.SpriteBatch, whiteAlpha, true);


            // draw base class
            base.Draw(gameTime);
        }

        public override void DrawHUD()
        {
            // draw base class
            base.DrawHUD();

            byte fade = TransitionAlpha;

            Color whiteAlpha = Color.White.NewWithAlpha(fade);
            // Headings use half the transition alpha so the character name and car details stand
            // out.
            Color whiteHalfAlpha = Color.White.NewWithAlpha((byte)(fade/2.0f));
            Color blackAlpha = Color.Black.NewWithAlpha(fade);
            Color blackHalfAlpha = Color.Black.NewWithAlpha((byte)(fade/2.0f));

            // The splash is drawn before this method's own SpriteBatch Begin, so it sits under the
            // text drawn below.
            playersDisplay.DrawPlayerSplash(ScreenManager.SpriteBatch, whiteAlpha);

            this.ScreenManager.SpriteBatch.Begin();
            for (int i = 0; i < 4; i++)
            {                
                PlayerPosition pos = playersDisplay.positions[i];
                // Only plugged-in, joined positions get prompts.
                if (pos.pluggedIn && pos.player.inGame)
                {
                    Rectangle area = pos.safeArea;
                    switch (pos.player.state)
                    {
                        case GameState.PlayerSelect:
                            DrawCentreAligned("Select Character", new Vector2(area.X + area.Width / 2, area.Y), 0, whiteHalfAlpha, blackHalfAlpha);


                            string galdalorToDraw = ScreenManager.colMan.players.galdalorNames[pos.player.headIndex];

                            DrawCentreAligned(galdalorToDraw, new Vector2(area.X + area.Width / 2, area.Y + area.Height / 2),
                                    0, whiteAlpha, blackAlpha);

                            // The instruction image sits 75 pixels left of the area's centre and
                            // 10 pixels above its bottom edge.
                            this.ScreenManager.SpriteBatch.Draw(playerSelectButtons, new Vector2(
                                area.X + (area.Width / 2) - 75,
                                area.Y + area.Height - playerSelectButtons.Height - 10), whiteAlpha);

                            
                            break;
                        case GameState.CarSelect:
                            DrawCentreAligned("Select Car", new Vector2(area.X + area.Width / 2, area.Y), 0, whiteHalfAlpha, blackHalfAlpha);

                            DrawCarDetails(pos, new Vector2(area.X + area.Width - 120, area.Y + area.Height / 2), whiteAlpha, blackAlpha);

                            this.ScreenManager.SpriteBatch.Draw(playerSelectButtons, new Vector2(
                                area.X + (area.Width / 2) - 75,
                                area.Y + area.Height - playerSelectButtons.Height - 10), whiteAlpha);

                            break;
                        case GameState.Ready:
                            DrawCentreAligned("Ready", new Vector2(area.X + area.Width / 2, area.Y + area.Height / 2), 0, whiteAlpha, blackAlpha);

                            break;
                        default:
                            break;
                    }
                }
            }
            this.ScreenManager.SpriteBatch.End();
        }

        /// <summary>
        /// Lays out the car panel around centre: labels end at centre and values start 10 pixels to
        /// its right. The vertical offsets pair each label with its row, for example Boost at -35
        /// with the meter at -25.
        /// </summary>
        private void DrawCarDetails(PlayerPosition pos, Vector2 centre, Color c, Color b)
        {
            CarDetails cd = CarDetails.List[pos.player.carIndex];

            DrawCentreAligned(cd.Name, centre, -75, c, b);


            
            DrawRightAligned("Boost:", centre, -35, c, b);
            DrawRightAligned("Health:", centre, 0, c, b);
            DrawRightAligned("Items:", centre, 30, c, b);

            DrawLeftAligned(cd.ItemCount.ToString(), centre, 30, c, b);

            // special meter show current power
            for (int i = 0; i < cd.slideChargeMax * 50; i++)
            {
                this.ScreenManager.SpriteBatch.Draw(meterTex, centre + new Vector2(10 + i, -25), c);
            }

            Texture2D heartTex = ScreenManager.colMan.scores.heart; // the tex for score's heart values
            // One heart per hit point, each one heart width further right.
            for (int i = 0; i < cd.HitPoints; i++)
            {
                this.ScreenManager.SpriteBatch.Draw(heartTex, centre + new Vector2(10 + 
                    (i * heartTex.Width), -5), c);
            }
        }

        /// <summary>
        /// Draws small-font text ending at centre. A black copy one pixel down and right goes
        /// first, so the coloured text sits on its shadow.
        /// </summary>
        private void DrawRightAligned(string name, Vector2 centre, int heightOffset, Color c, Color b)
        {
            Vector2 textSize = ScreenManager.FontSmall.MeasureString(name);
            Vector2 pos = centre + new Vector2(-textSize.X, heightOffset);
            this.ScreenManager.SpriteBatch.DrawString(ScreenManager.FontSmall, name, pos + Vector2.One,
                b, 0, new Vector2(0, 0), 1, SpriteEffects.None, 0);
            this.ScreenManager.SpriteBatch.DrawString(ScreenManager.FontSmall, name, pos,
                c, 0, new Vector2(0, 0), 1, SpriteEffects.None, 0);
        }

        private void DrawLeftAligned(string name, Vector2 centre, int heightOffset, Color c, Color b)
        {
            Vector2 textSize = ScreenManager.FontSmall.MeasureString(name);
            // Starts 10 pixels right of centre, matching the gap used by the meter and hearts.
            Vector2 pos = centre + new Vector2(10, heightOffset);
            this.ScreenManager.SpriteBatch.DrawString(ScreenManager.FontSmall, name, pos + Vector2.One,
                b, 0, new Vector2(0, 0), 1, SpriteEffects.None, 0);
            this.ScreenManager.SpriteBatch.DrawString(ScreenManager.FontSmall, name, pos,
                c, 0, new Vector2(0, 0), 1, SpriteEffects.None, 0);
        }

        /// <summary>
        /// Uses the large font, centred horizontally on centre, with the same one-pixel shadow as
        /// the other helpers.
        /// </summary>
        private void DrawCentreAligned(string name, Vector2 centre, int heightOffset, Color c, Color b)
        {
            Vector2 textSize = ScreenManager.Font.MeasureString(name);
            Vector2 pos = centre + new Vector2(-textSize.X / 2, heightOffset);
            this.ScreenManager.SpriteBatch.DrawString(ScreenManager.Font, name, pos + Vector2.One,
                b, 0, new Vector2(0, 0), 1, SpriteEffects.None, 0);
            this.ScreenManager.SpriteBatch.DrawString(ScreenManager.Font, name, pos,
                c, 0, new Vector2(0, 0), 1, SpriteEffects.None, 0);
        }

        #endregion
    }
}
