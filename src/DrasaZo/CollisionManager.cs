/*
 * Keeps a uniform grid over X and Y, with each cell resolution world units wide, for finding
 * nearby physics objects. Registering an object first clears it from the cells listed in its
 * gridSlots, then adds it to every cell it covers and records those cells back in gridSlots, so
 * the object and the cells stay in step. Static objects are registered and then LockStatics is
 * called on every cell; Reset(false) later cuts each cell's Count back to its StaticIndex, so
 * entries after that index are dropped and those before it stay. ShootRail walks a straight shot
 * through the grid and hits the objects it finds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace DrasaZo
{

    public class CollisionManager
    {
        /// <summary>
        /// Column count; valid X cell indices run from 0 to maxGridX - 1.
        /// </summary>
        public int maxGridX;

        public int maxGridY;

        public float _res;

        public CollisionGridItem[,] grid;

        const float radius = 0.5f;

        const int circleRes = 16;

        /// <summary>
        /// Half-circle samples of radius 0.5, used to weave the rail's particle trail.
        /// </summary>
        Vector2[] circlePreCalc = new Vector2[circleRes];

        public CollisionManager(int maxX, int maxY, int resolution)
        {
            // The +1 keeps a cell for the far edge: maxX 100 with resolution 10 gives 11 columns,
            // indices 0 to 10.
            maxGridX = 1 + maxX / resolution;
            maxGridY = 1 + maxY / resolution;

            grid = new CollisionGridItem[maxGridX, maxGridY];

            for (int i = 0; i < maxGridX; i++)
            {
                for (int j = 0; j < maxGridY; j++)
                    grid[i, j] = new CollisionGridItem();
            }
            _res = resolution;

            for (int i = 0; i < circleRes; i++)
            {
                // a covers 0 to just under π, so X = sin(a) * 0.5 rises from 0 to 0.5 and falls
                // back: i = 8 gives a = π/2 and roughly (0.5, 0).
                float a = (MathHelper.Pi * i) / circleRes;

                circlePreCalc[i] = new Vector2((float)Math.Sin(a) * radius, (float)Math.Cos(a) * radius);
            }
        }

        /// <summary>
        /// Covers the box position ± bb on each axis. Example: X 25, bb.X 4 and resolution 10 give
        /// rnd(2.1) = 2 and rnd(2.9) = 3, then 4 after the +1, so columns 2 and 3 are filled.
        /// </summary>
        public void RegisterObject(PhysicsObject obj)
        {
            CollisionManager collisions = GameStateManagement.ScreenManager.colMan.collisions;

            int x1 = collisions.NormalBoth(rnd((obj.body.position.X - obj.body.bb.X) / _res));
            // The +1 after clamping turns the end into an exclusive bound for the loop, so the
            // last column is still covered.
            int x2 = collisions.NormalBoth(rnd((obj.body.position.X + obj.body.bb.X) / _res)) + 1;

            int y1 = collisions.NormalBoth(rnd((obj.body.position.Y - obj.body.bb.Y) / _res), true);
            int y2 = collisions.NormalBoth(rnd((obj.body.position.Y + obj.body.bb.Y) / _res), true) + 1;

            // Clearing first stops cells from a previous position keeping the object.
            ClearObject(obj);

            // flag the object to allow it to be added to the statics list.
            obj.noMansLand = false;

            for (int i = x1; i < x2; i++)
            {
                for (int j = y1; j < y2; j++)
                {
                    grid[i, j].Add(obj);

                    obj.gridSlots.Add(grid[i, j]);
                }
            }
        }

        /// <summary>
        /// Fills the cells under a rotated rectangle centred on the object. Half-extents are size/2
        /// for dummy objects and size/1.5 otherwise, doubled again for anything that is not a
        /// FloorsObject. A FloorsObject with doScaleY instead fills every cell of its bounding box,
        /// with both ends inclusive because NormalBoth has already clamped them to valid indices.
        /// </summary>
        internal void RegisterStaticObject(PhysicsObject obj)
        {
            float x = obj.position.X;
            float y = obj.position.Y;

            if (float.IsNaN(x) || float.IsNaN(y))
            {
                // an invalid position is not registered
            }
            else
            {
                CollisionManager collisions = GameStateManagement.ScreenManager.colMan.collisions;

                float sin = (float)Math.Sin(MathHelper.ToRadians(obj.rotZ));
                float cos = (float)Math.Cos(MathHelper.ToRadians(obj.rotZ));

                float offX;
                float offY;

                ModelObject mo = obj as ModelObject;
                if (mo != null && mo.IsDummyObject)
                {
                    offX = obj.sizeX / 2;
                    offY = obj.sizeY / 2;
                }
                else
                {
                    offX = obj.sizeX / 1.5f;
                    offY = obj.sizeY / 1.5f;
                }

                if (obj is FloorsObject == false)
                {
                    offX *= 2;
                    offY *= 2;
                }

                ClearObject(obj);

                FloorsObject fo = obj as FloorsObject;
                if (fo != null && fo.doScaleY)
                {
                    var bb = PooMath.GetBoundingBox(fo);

                    int x1 = collisions.NormalBoth(bb.Min.X / _res);
                    int x2 = collisions.NormalBoth(bb.Max.X / _res);

                    int y1 = collisions.NormalBoth(bb.Min.Y / _res, true);
                    int y2 = collisions.NormalBoth(bb.Max.Y / _res, true);

                    for (int i = x1; i <= x2; i++)
                    {
                        for (int j = y1; j <= y2; j++)
                        {
                            grid[i, j].Add(obj);

                            obj.gridSlots.Add(grid[i, j]);
                        }
                    }
                }
                else
                {
                    // Rows are 0.2 units apart whatever the cell size: offY 1 gives rows at j = 1,
                    // 0.8 and so on down to just above -1. Each row is a segment across the width,
                    // turned by rotZ.
                    for (float j = offY; j > -offY; j -= 0.2f)
                    {
                        Vector2 v1 = new Vector2(x + ((cos * offX) + (sin * j)), y + ((sin * offX) + (-cos * j)));

                        Vector2 v2 = new Vector2(x + ((-cos * offX) + (sin * j)), y + ((-sin * offX) + (-cos * j)));

                        // flag the object to allow it to be added to the statics list.
                        obj.noMansLand = false;

                        // Samples per row grow with body scale: scale.X 10 at resolution 5 gives 4
                        // samples at t = 0, 0.25, 0.5 and 0.75; anything under 1 becomes 1, which
                        // samples only v1.
                        int localScale = (int)(obj.body.scale.X / _res * 2);
                        localScale = localScale < 1 ? 1 : localScale;

                        for (int i = 0; i < localScale; i++)
                        {
                            Vector2 v3 = Vector2.Lerp(v1, v2, (float)i / (float)localScale);

                            int a1 = collisions.NormalBoth(v3.X / _res);
                            int a2 = collisions.NormalBoth(v3.Y / _res, true);

                            // The Contains check stops a cell listing the object twice when nearby
                            // samples land in it.
                            if (!grid[a1, a2].Contains(obj))
                            {
                                grid[a1, a2].Add(obj);

                                obj.gridSlots.Add(grid[a1, a2]);
                            }
                        }
                    }
                }
            }
        }

        public void LockStatics()
        {
            for (int i = 0; i < maxGridX; i++)
            {
                for (int j = 0; j < maxGridY; j++)
                    grid[i, j].LockStatics();
            }
        }

        /// <summary>
        /// Truncates toward zero, then rounds up only when the remainder exceeds 0.5: 2.5 gives 2,
        /// 2.6 gives 3, and -1.7 gives -1 because a negative value's remainder is never positive.
        /// </summary>
        public int rnd(float f)
        {
            int i = (int)f;

            if (f - i > 0.5f)
                return i + 1;
            else
                return i;
        }

        /// <summary>
        /// Removes the object from every cell it was recorded in, then empties its own list so a
        /// later registration starts fresh.
        /// </summary>
        public void ClearObject(PhysicsObject obj)
        {
            if (obj.gridSlots.Count > 0)
            {
                for (int i = 0; i < obj.gridSlots.Count; i++)
                {
                    obj.gridSlots.Items[i].Remove(obj);
                }

                obj.gridSlots.Clear();
            }
        }

        /// <summary>
        /// A full clear resets every cell; otherwise each cell only drops the entries after its
        /// StaticIndex.
        /// </summary>
        public void Reset(bool fullClear)
        {
            if (fullClear)
            {
                for (int i = 0; i < maxGridX; i++)
                {
                    for (int j = 0; j < maxGridY; j++)
                        grid[i, j].Reset(fullClear);
                }
            }
            else
            {
                for (int i = 0; i < maxGridX; i++)
                {
                    for (int j = 0; j < maxGridY; j++)
                        grid[i, j].Count = grid[i, j].StaticIndex;
                }
            }
        }

        public int NormalMin(int val)
        {
            if (val < 0)
                return 0;
            else
                return val;
        }

        /// <summary>
        /// Clamps to maxGridX, or to maxGridY for a Y index.
        /// </summary>
        public int NormalMax(int val, bool isY = false)
        {
            int max = isY ? maxGridY : maxGridX;
            if (val >= max)
                return max - 1;
            else
                return val;
        }

        /// <summary>
        /// Applies the upper clamp and then the lower one, giving 0 to max - 1.
        /// </summary>
        public int NormalBoth(int val, bool isY = false)
        {
            return NormalMin(NormalMax(val, isY));
        }

        /// <summary>
        /// Clamps before rounding: with 11 columns, 10.7 gives 10, 9.6 rounds to 10 and -3 gives 0.
        /// </summary>
        public int NormalBoth(float val, bool isY = false)
        {
            int max = isY ? maxGridY : maxGridX;
            if (val < 0)
                return 0;
            else if (val > max - 1)
                return max - 1;
            else
                return rnd(val);
        }

        /// <summary>
        /// Traces 200 unit steps from the player along (-sin, cos) of its rotation, so rotation 0
        /// shoots along +Y. Each step spawns a star particle, looks only in the cell under the
        /// point, and hits any ModelObject whose Z range holds the shot height and whose centre
        /// lies closer than its size to the whole shot segment.
        /// </summary>
        public void ShootRail(PlayerObject p)
        {
            List<PhysicsObject> excludeFromCollList = new List<PhysicsObject>();

            excludeFromCollList.Add(p);

            float s = (float)Math.Sin(p.body.rotation);
            float c = (float)Math.Cos(p.body.rotation);

            int steps = 200;

            float stepCount = (float)steps;
            Vector2 start = p.body.position;
            Vector2 end = new Vector2(start.X - (s * stepCount), start.Y + (c * stepCount));

            CollisionManager collisions = GameStateManagement.ScreenManager.colMan.collisions;

            for (int i = 0; i < steps; i++)
            {
                Vector2 v = Vector2.Lerp(start, end, (float)i / stepCount);

                int x = collisions.NormalBoth(rnd(v.X / _res));
                int y = collisions.NormalBoth(rnd(v.Y / _res), true);

                float zmax = p.z + 0.5f;

                // The half-circle sample cycles every 16 steps and is applied along (cos, sin), at
                // right angles to the shot, so the stars weave up to 0.5 units to one side.
                float r = circlePreCalc[i % circleRes].X;
                float locX = (v.X +(r * c));
                float locY = (v.Y + (r * s));
                float locZ = zmax;

                GameStateManagement.ScreenManager.colMan.particles.NewStar(new Vector3(locX, locY, locZ));

                CollisionGridItem gridSlot = grid[x, y];
                for (int j = 0; j < gridSlot.Count; j++)
                {
                    ModelObject o = gridSlot.Items[j] as ModelObject;
                    
                    if (o != null && !excludeFromCollList.Contains(o))
                    {
                        // Objects are excluded once examined, hit or not, so each is tested at
                        // most once per shot and the shooter never.
                        excludeFromCollList.Add(o);

                        // The shot height is the player's z plus 0.5, checked against o.z up to
                        // o.z plus the player's height.
                        if (zmax >= o.z && zmax < o.z + p.height)
                        {
                            float dist = PooMath.DistanceFromPointToLineSegment(o.Position, p.Position, new Vector3(end, p.z));
                            if (dist < o.size)
                            {
                                o.HitBullet(p);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Fixed-capacity list of grid cells; Add ignores items once Count reaches 999, so at most 999
    /// are stored in the 1000-slot array.
    /// </summary>
    public class CollisionGridItemArray
    {
        public int Count = 0;
        public CollisionGridItem[] Items = new CollisionGridItem[1000];

        internal void Clear()
        {
            Count = 0;
        }

        public void Add(CollisionGridItem o)
        {
            if (Count < 999)
            {
                Items[Count] = o;
                Count++;
            }
        }

        public bool Contains(CollisionGridItem o)
        {
            for (int i = 0; i < Count; i++)
            {
                if (Items[i] == o)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Finds the last matching slot and moves the final item into it, so order is not kept;
        /// with one item left the slot is set to null instead.
        /// </summary>
        public void Remove(CollisionGridItem o)
        {
            int removeIndex = -1;
            for (int i = 0; i < Count; i++)
            {
                if (Items[i] == o)
                    removeIndex = i;
            }

            if (removeIndex > -1)
            {
                if (Count > 1)
                {
                    Items[removeIndex] = Items[Count - 1];

                    Count--;
                }
                else
                {
                    Items[removeIndex] = null;
                    Count = 0;
                }
            }
        }
    }
}
