/*
 * Buckets rigid bodies into a flat size.X by size.Y grid covering the world from the origin to
 * scale, with moving bodies in active and the rest in inactive. Add maps a body's box onto a range
 * of cells and appends it to each, and Clear empties every list so the grid can be refilled.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework; // point
using Box2D.Physics;

namespace Box2D.Scene_Management
{
    public class SceneManager
    {
        Point size;
        Vector2 scale;
        Vector2 scaleFactor;

        public List<RigidBody>[] active;
        public List<RigidBody>[] inactive;

        public SceneManager(Point _size, Vector2 _scale)
        {
            size = _size;
            scale = _scale;
            // Cells per world unit: a 10 by 10 grid over a 100 by 100 world gives 0.1, so world x
            // 35 falls in cell column 3.
            scaleFactor = new Vector2(_size.X / _scale.X, _size.Y / _scale.Y);

            active = new List<RigidBody>[_size.X * _size.Y];
            inactive = new List<RigidBody>[_size.X * _size.Y];
            for (int i = 0; i < _size.X * _size.Y; ++i)
            {
                active[i] = new List<RigidBody>();
                inactive[i] = new List<RigidBody>();
            }
        }

        public void Add(RigidBody _body)
        {
            // bb is used as a half extent on each side of the position.
            Vector2 min = _body.position - _body.bb;
            Vector2 max = _body.position + _body.bb;
            if (min.X > scale.X
             || min.Y > scale.Y
             || max.X < 0.0f
             || max.Y < 0.0f)
            {
                return;
            }

            // Start is clamped at 0 and end at the last index so boxes hanging past the world edge
            // touch only valid cells; position (25,25) with bb (10,10) in the grid above covers
            // cells 1 to 3 on each axis, nine lists in all.
            Point start = new Point((int)Math.Max(0.0f, min.X * scaleFactor.X), (int)Math.Max(0.0f, min.Y * scaleFactor.Y));
            Point end = new Point((int)Math.Min(size.X - 1, max.X * scaleFactor.X), (int)Math.Min(size.Y - 1, max.Y * scaleFactor.Y));

            if (_body.moving)
            {
                for (int i = start.X; i <= end.X; ++i)
                {
                    for (int j = start.Y; j <= end.Y; ++j)
                    {
                        // Cells are laid out column by column, so cell (i, j) lives at i * size.Y
                        // + j.
                        active[i * size.Y + j].Add(_body);
                    }
                }
            }
            else
            {
                for (int i = start.X; i <= end.X; ++i)
                {
                    for (int j = start.Y; j <= end.Y; ++j)
                    {
                        inactive[i * size.Y + j].Add(_body);
                    }
                }
            }
        }

        public void Clear()
        {
            foreach (List<RigidBody> list in active) list.Clear();
            foreach (List<RigidBody> list in inactive) list.Clear();
        }
    }
}
