/*
 * Builds a quadtree over a rectangle so bodies can be bucketed by bounding box and looked up by
 * region. The constructor builds the whole tree up front, halving width and height into four
 * children per level until the count reaches zero, so only leaves hold bodies. Add, Get and Clear
 * recurse from the root to the leaves, where an overlap test decides whether a body is stored or
 * returned.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Box2D.Physics
{
    class GridPiece
    {
        Vector2 xy;
        Vector2 wh;
        int subs;
        List<RigidBody> bodies;
        GridPiece[] leaves;

        /// <summary>
        /// With _xy (0,0), _wh (8,8) and _subs 2, the children are 4 by 4 and the 16 leaves are 2
        /// by 2; a negative _subs sets neither the list nor the children.
        /// </summary>
        public GridPiece(Vector2 _xy, Vector2 _wh, int _subs)
        {
            xy = _xy;
            wh = _wh;
            subs = _subs;

            // stop if we dont want to track stuff individually
            if (_subs < 0) return;

            // otherwise create list
            bodies = new List<RigidBody>();

            // for no subdivisions at all
            if (_subs == 0) return;
            // for the rest, find our my extents
            _wh *= (1.0f/2.0f);
            // and build ourselves recurisvely, there's 4 subs
            leaves = new GridPiece[4];
            leaves[0] = new GridPiece(new Vector2(_xy.X, _xy.Y), _wh, _subs - 1);
            leaves[1] = new GridPiece(new Vector2(_xy.X + _wh.X, _xy.Y), _wh, _subs - 1);
            leaves[2] = new GridPiece(new Vector2(_xy.X, _xy.Y + _wh.Y), _wh, _subs - 1);
            leaves[3] = new GridPiece(new Vector2(_xy.X + _wh.X, _xy.Y + _wh.Y), _wh, _subs - 1);
        }

        public void Add(RigidBody _body, Vector2 _min, Vector2 _max)
        {
            if (subs > 0)
            {
                foreach (GridPiece leaf in leaves) leaf.Add(_body, _min, _max);
            }
            else
            {
                // The tests are strict, so boxes that only touch a leaf's edge still count as
                // overlapping; a min.X equal to the leaf's right edge is stored.
                if (_min.X > xy.X + wh.X || _min.Y > xy.Y + wh.Y || _max.X < xy.X || _max.Y < xy.Y) return;
                bodies.Add(_body);
            }
        }

        public void Get(List<RigidBody> _list, Vector2 _min, Vector2 _max)
        {
            if (subs > 0)
            {
                foreach (GridPiece leaf in leaves) leaf.Get(_list, _min, _max);
            }
            else
            {
                if (_min.X > xy.X + wh.X || _min.Y > xy.Y + wh.Y || _max.X < xy.X || _max.Y < xy.Y) return;
                // A body spanning several leaves sits in each of them, so the Contains check keeps
                // the result list free of duplicates.
                foreach (RigidBody body in bodies) { if (!_list.Contains(body)) _list.Add(body); }
            }
        }

        public void Clear()
        {
            if (subs > 0)
            {
                foreach (GridPiece leaf in leaves) leaf.Clear();
            }
            else
            {
                bodies.Clear();
            }
        }
    }
}
