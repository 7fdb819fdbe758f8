/*
 * Precomputes, for every grid cell, the tallest obstruction met along rays from that cell, then
 * loads one cell's results into the collision grid. RegisterStaticObject stamps object heights
 * into preFlightGrid. CalculateVisibility reads those heights to fill grid. SetupVisibility copies
 * one source cell's slice into the collision heights. Calls must run in that order, since grid
 * only reflects heights registered before the last calculation. Memory for grid grows as maxX² ×
 * maxY² bytes.
 */
#region Using Statements

using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

using GameStateManagement;


#endregion

namespace DrasaZo
{
    public class VisibilityManager
    {

        int _maxX;
        int _maxY;
        int _maxVisX;
        int _maxVisY;

        /// <summary>
        /// Indexed [sourceX, sourceY, cellX, cellY]; holds the highest height seen from the source
        /// up to that cell, truncated to a byte.
        /// </summary>
        public byte[,,,] grid;

        /// <summary>
        /// Tallest registered object height per cell, in the same units as obj.height.
        /// </summary>
        public float[,] preFlightGrid;


        public VisibilityManager(int maxX, int maxY)
        {
            _maxX = maxX;
            _maxY = maxY;

            _maxVisX = maxX / 1;
            _maxVisY = maxY / 1;

            // For a 64 by 64 map this is 64·64·64·64 = 16,777,216 bytes.
            grid = new byte[maxX,maxY,_maxVisX,_maxVisY];

            preFlightGrid = new float[maxX, maxY];
            resetGrid();

        }

        /// <summary>
        /// Only grid is cleared; preFlightGrid keeps its heights across calls.
        /// </summary>
        public void resetGrid()
        {
            for (int x = 0; x < _maxX; x++)
            {
                for (int y = 0; y < _maxY; y++)
                {                
                    for (int tx = 0; tx < _maxX; tx++)
                    {
                        for (int ty = 0; ty < _maxY; ty++)
                        {
                            grid[x, y, tx, ty] = 0;
                        }
                    }
                }
            }    
        }

        public void CalculateVisibility()
        {
            resetGrid();

            Vector2 cPos;
            Vector2 dPos;


            for (int x = 0; x < _maxX; x++)
            {
                for (int y = 0; y < _maxY; y++)
                {
                    cPos = new Vector2(x, y);

                    // Rays go from the source to every cell on the top and bottom rows here, and
                    // to the left and right columns in the loop below, so every edge cell is a ray
                    // target.
                    for (int dx = 0; dx < _maxVisX; dx++)
                    {
                        int dy;

                        dy = 0;

                        dPos = new Vector2(dx,dy);

                        float max = 0;
                        float length = Vector2.Distance(cPos, dPos);

                        // Samples one unit apart, starting at the source; from (0,0) to (3,0) the
                        // samples are x = 0, 1, 2, so the end cell is not written by this ray, and
                        // a ray of length 0 writes nothing.
                        for (float i = 0; i < length; i ++)
                        {
                            Vector2 lerp = Vector2.Lerp(cPos, dPos, i / length);

                            int lx = rnd(lerp.X, _maxX);
                            int ly = rnd(lerp.Y, _maxY);

                            // max only grows, so a blocker carries on past itself: heights 0, 5, 2
                            // along a ray record 0, 5, 5.
                            if (preFlightGrid[lx, ly] > max)
                                max = preFlightGrid[lx,ly];
                            // A cell crossed by several rays keeps whichever value was written
                            // last; cells no ray reaches stay 0.
                            grid[x, y, lx, ly] = (byte)max;
                        }


                        dy = _maxVisY - 1;

                        dPos = new Vector2(dx, dy);

                        max = 0;
                        length = Vector2.Distance(cPos, dPos);

                        for (float i = 0; i < length; i++)
                        {
                            Vector2 lerp = Vector2.Lerp(cPos, dPos, i / length);

                            int lx = rnd(lerp.X, _maxX);
                            int ly = rnd(lerp.Y, _maxY);

                            if (preFlightGrid[lx, ly] > max)
                                max = preFlightGrid[lx, ly];
                            grid[x, y, lx, ly] = (byte)max;
                        }
                    }

                    for (int dy = 0; dy < _maxVisY; dy++)
                    {
                        int dx;

                        dx = 0;

                        dPos = new Vector2(dx, dy);

                        float max = 0;
                        float length = Vector2.Distance(cPos, dPos);

                        for (float i = 0; i < length; i++)
                        {
                            Vector2 lerp = Vector2.Lerp(cPos, dPos, i / length);

                            int lx = rnd(lerp.X, _maxX);
                            int ly = rnd(lerp.Y, _maxY);

                            if (preFlightGrid[lx, ly] > max)
                                max = preFlightGrid[lx, ly];
                            grid[x, y, lx, ly] = (byte)max;
                        }


                        dx = _maxVisX - 1;

                        dPos = new Vector2(dx, dy);

                        max = 0;
                        length = Vector2.Distance(cPos, dPos);

                        for (float i = 0; i < length; i++)
                        {
                            Vector2 lerp = Vector2.Lerp(cPos, dPos, i / length);

                            int lx = rnd(lerp.X, _maxX);
                            int ly = rnd(lerp.Y, _maxY);

                            if (preFlightGrid[lx, ly] > max)
                                max = preFlightGrid[lx, ly];
                            grid[x, y, lx, ly] = (byte)max;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rounds to nearest (exactly .5 rounds down) and clamps to 0..size-1, size being _maxX or
        /// _maxY for the axis.
        /// </summary>
        private int rnd(float f, int size)
        {
            int r = (int)f;

            if (f - r > 0.5f)
                r++;

            if (r < 0)
                r = 0;
            else if (r > size - 1)
                r = size - 1;

            return r;
        }

        /// <summary>
        /// Treats the object as a rectangle centred on its position and turned by body.rotation,
        /// with half-width scale.X / 5 and half-depth scale.Y / 5. It sweeps segments across the
        /// width at 0.2-unit depth steps and raises each cell the samples land in to obj.height.
        /// </summary>
        public void RegisterStaticObject(ModelObject obj)
        {
            float x = obj.body.position.X;
            float y = obj.body.position.Y;


            float sin = (float)Math.Sin(obj.body.rotation);
            float cos = (float)Math.Cos(obj.body.rotation);

            float wSize = obj.body.scale.X / 5;
            float dSize = obj.body.scale.Y / 5;


            // With scale.Y = 10, dSize is 2 and about 20 segments are swept; if dSize is 0 or less
            // the loop never runs.
            for (float i = dSize; i > -dSize; i -= 0.2f)
            {

                Vector2 pZ1 = new Vector2(x + (cos * wSize + sin * i), y + (sin * wSize + -cos * i));
                Vector2 pZ2 = new Vector2(x + (-cos * wSize + sin * i), y + (-sin * wSize + -cos * i));


                obj.noMansLand = false;

                // Sample count is twice scale.X divided by the cell size, e.g. scale.X 20 with
                // _res 4 gives 10; the lerp stops at (len-1)/len, so pZ2 itself is not sampled.
                int len = (int)((obj.body.scale.X / ScreenManager.colMan.collisions._res) * 2);
                for (int z = 0; z < len; z++)
                {

                    Vector2 l = Vector2.Lerp(pZ1, pZ2, (float)z / (float)len);
                    int lx = rnd(l.X / ScreenManager.colMan.collisions._res, _maxX);
                    int ly = rnd(l.Y / ScreenManager.colMan.collisions._res, _maxY);

                    // Keeping the larger value lets overlapping objects leave the tallest height.
                    if (preFlightGrid[lx, ly] < obj.height)
                        preFlightGrid[lx, ly] = obj.height;
                }

            }
        }



        /// <summary>
        /// Maps the world position to a cell through _res, then overwrites every collision cell's
        /// height with the precomputed obstruction seen from that cell.
        /// </summary>
        public void SetupVisibility(Vector3 pos)
        {
            int px = ScreenManager.colMan.collisions.NormalBoth((int)(pos.X / ScreenManager.colMan.collisions._res));
            int py = ScreenManager.colMan.collisions.NormalBoth((int)(pos.Y / ScreenManager.colMan.collisions._res), true);

            for (int x = 0; x < _maxX; x++)
            {
                for (int y = 0; y < _maxY; y++)
                {
                    ScreenManager.colMan.collisions.grid[x,y].height = grid[px,py,x,y];

                }
            }

        }





    }
}
