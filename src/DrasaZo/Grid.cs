/*
 * Reads the keyboard on each Update for debug and editor shortcuts, with per-key latch flags so a
 * held key acts only once. F1 toggles level edit mode, and F2 toggles free look for all in-party
 * humans. F5 saves the level in edit mode or stores the last lap as the best ghost in time trial.
 * F12 resets the level in edit mode or clears the ghost in time trial. The arrow keys nudge the
 * edit camera target on every frame they are held. SetTransition starts a fade whose time is
 * counted in tickCount.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace DrasaZo
{
    public class Grid
    {
        private float wX;
        private float wY;
        private float w;
        private float hw;
        public bool inEditMode;
        bool selectTileBut;
        public bool pendingChanges;
        int mouseX;
        int mouseY;
        int selectedTile;
        bool editActive = true;
        /// <summary>
        /// Each of these flags is set when its key goes down and cleared when the key is up. This
        /// makes an action fire on the press frame only and rearm after release.
        /// </summary>
        bool saveBut;
        bool editBut;
        bool freeLookBut;
        bool resetBut;
        bool spawnBut;
        bool deleteBut;
        /// <summary>
        /// SetTransition sets these fields and zeroes tickCount, and Update then grows tickCount by
        /// the frame time.
        /// </summary>
        public bool transition = false;
        public bool fadeIn = true;
        public float tickCount;

        int solidTileCount = 0;
        private Vector2[,] texOff;
        
        /// <summary>
        /// pendingChanges starts true, so the first check after construction sees changes to apply.
        /// </summary>
        public Grid(GraphicsDevice device, string textureName)
        {
            inEditMode = false;
            selectTileBut = false;
            editBut = false;
            deleteBut = false;
            spawnBut = false;
            pendingChanges = true;
        }

        /// <summary>
        /// Clears collectibles, floors, enemies and physics together, then flags pendingChanges so
        /// the cleared state is picked up.
        /// </summary>
        private void ResetGrid(ref CollectionManager colMan)
        {
            colMan.collectibles.Reset();
            colMan.floors.Reset();
            colMan.enemies.Reset();
            colMan.physics.Clear();
            pendingChanges = true;
        }

        public void SetTransition(bool fadeIn)
        {
            this.fadeIn = fadeIn;
            tickCount = 0;
            transition = true;
        }

        public void Update(float deltaTime,CollectionManager colMan)
        {
            // tickCount grows on every call, whether or not a transition is running.
            tickCount += deltaTime;
            ProcessKeys(ref colMan);
        }

        private void ProcessKeys(ref CollectionManager colMan)
        {
            KeyboardState kStates = Keyboard.GetState();
            
            if (kStates.IsKeyDown(Keys.F1))
            {
                if(!editBut)
                {
                    editBut=true;
                    ToggleEditMode(ref colMan);
                }
            }

            if (kStates.IsKeyUp(Keys.F1))
            {
                editBut = false;
            }


            if (kStates.IsKeyDown(Keys.F2))
            {
                if (!freeLookBut)
                {
                    freeLookBut = true;
                    // Players are set up for free look only when it is being turned on, before the
                    // flag flips.
                    if (!colMan.IsFreeLook)
                    {
                        foreach (PlayerObject p in colMan.players.InPartyHumanPlayers)
                        {
                            p.InitFreeLook();
                        }
                    }
                    colMan.IsFreeLook = !colMan.IsFreeLook;

                }
            }

            if (kStates.IsKeyUp(Keys.F2))
            {
                freeLookBut = false;
            }

            if (kStates.IsKeyDown(Keys.Space))
            {
                if(!selectTileBut)
                {
                    selectTileBut=true;
                    // Space sets editActive and Left Control clears it on every frame it is held,
                    // so Control wins while both are down.
                    editActive = true;
                }
            }

            if (kStates.IsKeyUp(Keys.Space))
            {
                selectTileBut = false;
            }
            


            //Save
            if (kStates.IsKeyDown(Keys.F5))
            {
                if (!saveBut)
                {
                    saveBut = true;

                    // Saves enemies, collectibles and floors under the current level prefix. It
                    // then reloads the floors from that prefix so the live level matches what was
                    // written.
                    if (inEditMode)
                    {
                        colMan.enemyEditor.SaveLevel(colMan.options.CurrentLevel.FilePrefix);
                        colMan.collectibleEditor.SaveLevel(colMan.options.CurrentLevel.FilePrefix);
                        colMan.floorsEditor.SaveLevel(colMan.options.CurrentLevel.FilePrefix, false);

                        colMan.floors.Reset();
                        colMan.floorsEditor.LoadLevel(colMan.options.CurrentLevel.FilePrefix, false);
                        pendingChanges = true;
                    }
                    else if (GameStateManagement.ScreenManager.colMan.options.GameType == GameType.TimeTrial)
                    {
                        // In time trial, player 0's last lap becomes the best-lap ghost and is
                        // saved under the class name and level prefix.
                        GhostData gData = GameStateManagement.ScreenManager.colMan.trackGhost.data;
                        PlayerObject player = GameStateManagement.ScreenManager.colMan.players.InGamePlayers[0];

                        gData.SetNewBestLapData(player.LastLapGhostData);
                        GhostData.SaveGhost(GameStateManagement.ScreenManager.colMan.options.Class.ToString(), GameStateManagement.ScreenManager.colMan.options.CurrentLevel.FilePrefix, gData, true);
                    }
                }
            }

            if (kStates.IsKeyUp(Keys.F5))
            {
                saveBut = false;
            }

            if (kStates.IsKeyDown(Keys.F12))
            {
                if (!resetBut)
                {
                    resetBut = true;

                    if (inEditMode)
                    {
                        ResetGrid(ref colMan);
                    }
                    else if (GameStateManagement.ScreenManager.colMan.options.GameType == GameType.TimeTrial)
                    {
                        GhostData gData = GameStateManagement.ScreenManager.colMan.trackGhost.data;
                        PlayerObject player = GameStateManagement.ScreenManager.colMan.players.InGamePlayers[0];

                        // Pushes the stored best time to 10 minutes and empties the lap data, so
                        // the next completed lap can beat it.
                        gData.LapTime = TimeSpan.FromMinutes(10);
                        gData.LapData.Clear();
                        
                    }
                }
            }

            if (kStates.IsKeyUp(Keys.F12))
            {
                resetBut = false;
            }

            if (kStates.IsKeyDown(Keys.OemMinus))
            {
                if (!spawnBut)
                {
                    spawnBut = true;
                }
            }

            if (kStates.IsKeyUp(Keys.OemMinus))
            {
                spawnBut = false;
            }

            if (kStates.IsKeyDown(Keys.OemPeriod))
            {
                if (!deleteBut)
                {
                    deleteBut = true;
                }
            }

            if (kStates.IsKeyUp(Keys.OemPeriod))
            {
                deleteBut = false;
            }
            
            if (kStates.IsKeyDown(Keys.LeftControl))
            {
                editActive = false;
            }

            // Moves one unit per frame rather than scaling by deltaTime. Left and Right change X,
            // and Up and Down change Y.
            if (kStates.IsKeyDown(Keys.Left))
            {
                colMan.editCamTargetPos.X--;
            }
            if (kStates.IsKeyDown(Keys.Right))
            {
                colMan.editCamTargetPos.X++;
            }
            if (kStates.IsKeyDown(Keys.Up))
            {
                colMan.editCamTargetPos.Y++;
            }
            if (kStates.IsKeyDown(Keys.Down))
            {
                colMan.editCamTargetPos.Y--;
            }
        }

        /// <summary>
        /// Entering edit mode resets the level and the edit camera. Leaving it reloads the game
        /// through the loading screen, running PreloadEvent and then StartEvent. The new state is
        /// also written to the global collection manager.
        /// </summary>
        private void ToggleEditMode(ref CollectionManager colMan)
        {
            inEditMode = !inEditMode;
            GameStateManagement.ScreenManager.colMan.InEditMode = inEditMode;
            if (inEditMode)
            {
                colMan.ResetLevel();
                colMan.ResetEditCam();
            }
            else
            {
                GameOptions options = GameStateManagement.ScreenManager.colMan.options;
                GameStateManagement.LoadingScreen.Load(() => options.PreloadEvent(), () => options.StartEvent(), true, true);
            }
        }

        public void Draw(Matrix viewProj, Vector4 worldLightPos)
        {
           
        }
    }
}
