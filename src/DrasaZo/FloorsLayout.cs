/*
 * Saves and loads a level's floor pieces through FloorLoader and draws a texture overlay while
 * LeftShift is held. After each load it builds per-lap-marker racing lines from the recorded ghost
 * lap. Those racing lines are only built if ghost lap data already exists when LoadLevel runs.
 * LoadContent must run before Draw so the overlay texture is set.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using GameStateManagement;
using Box2D.Physics;
using System.Linq;

namespace DrasaZo
{
    public class FloorsLayout
    {
        /// <summary>
        /// Overlay texture, taken from the floor collection's texture in LoadContent.
        /// </summary>
        Texture2D selectTexture;

        float sizeY = 0.25f;
        int subType = 0;
        bool down = false;
        bool ldown = false;

        Vector2 tempStart;
        Vector2 tempEnd;
        RigidBody temp;


        bool isStatic = true;

        bool inSelectMode = false;
        bool editActive = false;

        CollectionManager colMan;

        public FloorsLayout(CollectionManager colMan)
        {
            this.colMan = colMan;
        }

        public void LoadContent()
        {
            selectTexture = colMan.floors.texture;
        }

        public void Update()
        {

        }

        /// <summary>
        /// Only floors with sizeX above 0.5 are written. LoadLevel applies the same width cut-off.
        /// </summary>
        public void SaveLevel(string level, bool doVisibility)
        {
            List<FloorData> fTemp = new List<FloorData>();
            for (int i = 0; i < colMan.floors.count; i++)
            {
                var obj = colMan.floors.objects[i] as FloorsObject;
                if (obj.sizeX > 0.5f)
                {
                    FloorData fData = default(FloorData);
                    fData.x = obj.x;
                    fData.y = obj.y;
                    fData.type = obj.subType;
                    fData.rot = obj.rotZ;
                    fData.scaleX = obj.sizeX;
                    fData.scaleY = obj.sizeY;
                    fData.isStatic = obj.isStatic;
                    fTemp.Add(fData);
                }
            }
            FloorLoader.SaveLevel(level, fTemp.ToArray(), fTemp.Count, doVisibility);
        }

        public void LoadLevel(string level, bool doVisibility)
        {
            FloorData[] data = FloorLoader.LoadLevel(level, doVisibility);

            // A null result leaves the current floors in place, and the racing-line pass below
            // still runs.
            if (data != null)
            {
                colMan.floors.Reset();
                int cnt = data.Length;
                for (int i = 0; i < cnt; i++)
                {
                    var p = data[i];
                    // Entries whose type index is not below the floor collection's type count are
                    // skipped, as well as narrow ones.
                    if (p.scaleX > 0.5f && p.type < colMan.floors.typeCount)
                    {
                        colMan.floors.New(p);
                    }
                }
            }

            PreCalcRacingLine();
        }

        /// <summary>
        /// Walks the ghost lap's points in order, tracking which lap marker comes next, and adds
        /// every sixth point to that marker's BestRacingLine. Each point is found in the collision
        /// grid by dividing its position by the grid resolution; a lap marker floor in that cell
        /// moves the checkpoint on. The walk stops once the last marker is passed. For example,
        /// points 1 to 5 only raise n; point 6 makes n 6, adds a point and resets n to 0.
        /// </summary>
        private void PreCalcRacingLine()
        {            
            var ptsList = GameStateManagement.ScreenManager.colMan.trackGhost.data.LapData;

            if (ptsList.Count == 0)
                return;

            int currCheckPoint = 0;
            int n = 0;

            foreach (var pt in ptsList)
            {
                var col = GameStateManagement.ScreenManager.colMan.collisions;

                int x = col.NormalBoth(col.rnd(pt.Position.X / col._res));
                int y = col.NormalBoth(col.rnd(pt.Position.Y / col._res), true);

                var lapMarker = col.grid[x, y].Items.OfType<FloorsObject>().FirstOrDefault(f => f.subType == (int)FloorType.LapMarker);

                // Moves on only for the current checkpoint's marker or a later one, so revisits or
                // earlier markers are ignored.
                if (lapMarker != null && currCheckPoint <= lapMarker.itemNumber)
                {
                    currCheckPoint = lapMarker.itemNumber + 1;

                    if (currCheckPoint >= GameStateManagement.ScreenManager.colMan.floors.lapMarkerCount)
                        break;
                }

                var nextLmarker = GameStateManagement.ScreenManager.colMan.floors.lapMarkers[currCheckPoint];
                if (nextLmarker == null)
                {
                    throw new InvalidOperationException("Something went wrong with the racing line calcs");
                }

                n++;
                if (n > 5)
                {
                    // The transform scales by 0.35, rotates about Z by the ghost's Z rotation
                    // converted from degrees to radians, then translates to the ghost position.
                    var mtrx = Matrix.CreateScale(0.35f) * Matrix.CreateRotationZ(MathHelper.ToRadians(pt.Rotations.Z)) * Matrix.CreateTranslation(pt.Position);
                    nextLmarker.BestRacingLine.Add(new RacingLinePoint(0f, mtrx));
                    n = 0;
                }
            }
        }

        /// <summary>
        /// LeftShift enters select mode and switches editing on. Space, LeftControl or LeftAlt
        /// switch editing off even while shift is held, because that check runs second. The screen
        /// coordinates are not read.
        /// </summary>
        public void HandleInput(float sSpaceX, float sSpaceY)
        {
            KeyboardState curState = Keyboard.GetState();
            inSelectMode = curState.IsKeyDown(Keys.LeftShift);

            if (inSelectMode) { editActive = true; }
            if (curState.IsKeyDown(Keys.Space) || curState.IsKeyDown(Keys.LeftControl) || curState.IsKeyDown(Keys.LeftAlt)) { editActive = false; }
        }

        private void PickSize()
        {
        }

        public void Draw(Matrix viewProj)
        {
            if (inSelectMode)
            {
                DrawSelect();
                return;
            }
        }

        /// <summary>
        /// Draws the overlay texture into a 512 by 512 square at the top-left of the screen, using
        /// a SpriteBatch created on each call.
        /// </summary>
        private void DrawSelect()
        {
            Rectangle selectRect = new Rectangle(0, 0, 512, 512);

            SpriteBatch sBatch = new SpriteBatch(colMan.device);
            sBatch.Begin();
            sBatch.Draw(selectTexture, selectRect, Color.White);
            sBatch.End();
        }
    }

}
