/*
 * Arranges menu entries on a grid by PosX and PosY so directional input can move between them.
 * Init must run after all entries are added. It sizes Layout from the largest coordinates, numbers
 * each entry with its list index, and places those with non-negative coordinates. Each Move method
 * takes and returns list indices. It steps one cell with wraparound, searches the current row or
 * column, then scans the whole grid from the stepped start. If nothing is found it returns the
 * current index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using GameStateManagement;

namespace DrasaZo
{
    public class MenuEntryCollection : List<MenuEntry>
    {
        public MenuEntry[,] Layout;
        public int MaxX, MaxY;

        public void Init()
        {
            // The grid is one larger than the largest coordinate. Max throws on an empty list, and
            // entries with negative positions are numbered but left off the grid.
            MaxX = this.Max(me => me.PosX) + 1;
            MaxY = this.Max(me => me.PosY) + 1;

            Layout = new MenuEntry[MaxX, MaxY];
            int i = 0;

            foreach (MenuEntry me in this)
            {
                // Index mirrors the list position, so the Move results can index straight back
                // into this list.
                me.Index = i;
                if (me.PosX > -1 && me.PosY > -1)
                {
                    Layout[me.PosX, me.PosY] = me;
                }
                i++;
            }
        }

        public int MoveLeft(int currentIndex)
        {
            MenuEntry me = this[currentIndex];
            // An entry left off the grid never moves.
            if (me.PosX < 0 || me.PosY < 0)
                return currentIndex;
            // Stepping left from column 0 wraps to the last column. The walk then goes leftward
            // only, so columns to the right of the start are not searched.
            int startX = IncX(me.PosX, -1);
            int Y = me.PosY;

            for (int x = startX; x >= 0; x--)
            {
                MenuEntry me2 = Layout[x, Y];
                if (me2 != null)
                    return me2.Index;
            }

            // If the row is empty to the left, every row is scanned from the top, columns from
            // startX leftward. The first entry found wins, even if it lies in another row.
            for (int y = 0; y < MaxY; y++)
            {
                for (int x = startX; x >= 0; x--)
                {
                    MenuEntry me2 = Layout[x, y];
                    if (me2 != null)
                        return me2.Index;
                }
            }

            return currentIndex;
        }

        public int MoveRight(int currentIndex)
        {
            MenuEntry me = this[currentIndex];
            if (me.PosX < 0 || me.PosY < 0)
                return currentIndex;
            int startX = IncX(me.PosX, 1);
            int Y = me.PosY;

            for (int x = startX; x < MaxX; x++)
            {
                MenuEntry me2 = Layout[x, Y];
                if (me2 != null)
                    return me2.Index;
            }

            for (int y = 0; y < MaxY; y++)
            {
                for (int x = startX; x < MaxX; x++)
                {
                    MenuEntry me2 = Layout[x, y];
                    if (me2 != null)
                        return me2.Index;
                }
            }

            return currentIndex;
        }

        public int MoveDown(int currentIndex)
        {
            MenuEntry me = this[currentIndex];
            if (me.PosX < 0 || me.PosY < 0)
                return currentIndex;
            int X = me.PosX;
            int startY = IncY(me.PosY, 1);

            for (int y = startY; y < MaxY; y++)
            {
                MenuEntry me2 = Layout[X, y];
                if (me2 != null)
                    return me2.Index;
            }

            // Fallback for a column with nothing below: columns are scanned from the left, each
            // from startY downward.
            for (int x = 0; x < MaxX; x++)
            {
                for (int y = startY; y < MaxY; y++)
                {
                    MenuEntry me2 = Layout[x, y];
                    if (me2 != null)
                        return me2.Index;
                }
            }

            return currentIndex;
        }

        public int MoveUp(int currentIndex)
        {
            MenuEntry me = this[currentIndex];
            if (me.PosX < 0 || me.PosY < 0)
                return currentIndex;
            int X = me.PosX;
            int startY = IncY(me.PosY, -1);

            for (int y = startY; y >= 0; y--)
            {
                MenuEntry me2 = Layout[X, y];
                if (me2 != null)
                    return me2.Index;
            }

            // Fallback for a column with nothing above: columns are scanned from the left, each
            // from startY upward.
            for (int x = 0; x < MaxX; x++)
            {
                for (int y = startY; y >= 0; y--)
                {
                    MenuEntry me2 = Layout[x, y];
                    if (me2 != null)
                        return me2.Index;
                }
            }

            return currentIndex;
        }

        /// <summary>
        /// Wraps a one-step move at the grid edge: with MaxX 3, 2 + 1 becomes 0 and 0 - 1 becomes
        /// 2.
        /// </summary>
        private int IncX(int x, int inc)
        {
            int newX = x + inc;
            if (newX >= MaxX)
            {
                newX = 0;
            }
            if (newX < 0)
            {
                newX = MaxX - 1;
            }
            return newX;
        }

        private int IncY(int y, int inc)
        {
            int newY = y + inc;
            if (newY >= MaxY)
            {
                newY = 0;
            }
            if (newY < 0)
            {
                newY = MaxY - 1;
            }
            return newY;
        }
    }
}
