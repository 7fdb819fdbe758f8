/*
 * Sorts rigid bodies into a uniform grid of cells so that nearby bodies can be found without
 * scanning every body. Add files a body in each cell its bounding box overlaps. Get gathers the
 * distinct bodies from the cells a query box overlaps. Clear empties every cell, so callers must
 * refill the grid with Add before querying again.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace Box2D.Physics
{
	public class SpacialGrid
	{
		Vector2 scale;
		Point size;
		
		Vector2 invScale;
		Vector2 sizeFactor;
		
		List<RigidBody>[] cells;

		public SpacialGrid (Vector2 _scale, Point _size)
		{
			scale = _scale;
			size = _size;
			
			// sizeFactor turns a world coordinate into a cell index: with scale (100,100) and size
			// (10,10) it is (0.1,0.1).
			invScale = new Vector2(1 / scale.X, 1 / scale.Y);
			sizeFactor = new Vector2(invScale.X * size.X, invScale.Y * size.Y);
			
			cells = new List<RigidBody>[size.X * _size.Y];
			
			for (int x = 0; x < _size.X * _size.Y; x++)
			{
				cells[x] = new List<RigidBody>();
			}
		}
		
		public void Add(RigidBody _body)
		{
			Vector2 upperLeft = _body.position - _body.bb;
			Vector2 lowerRight = _body.position + _body.bb;
			
			
			// bb is used as half-extents around position. With factor 0.1, a body at (25,35) with
			// bb (5,5) spans cells x 2..3 and y 3..4, so it lands in four cells. The Max and Min
			// calls clamp the indices into the grid.
			Point spacePosition = new Point((int)Math.Max(upperLeft.X * sizeFactor.X, 0), (int)Math.Max(upperLeft.Y * sizeFactor.Y, 0));
			Point spaceBoundary = new Point((int)Math.Min(lowerRight.X * sizeFactor.X, size.X - 1), (int)Math.Min(lowerRight.Y * sizeFactor.Y, size.Y - 1));
			
			for (int xx = spacePosition.X; xx <= spaceBoundary.X; xx++)
			{
				for (int yy = spacePosition.Y; yy <= spaceBoundary.Y; yy++)
				{
					// Cells are stored row by row, so cell (xx, yy) lives at yy * size.X + xx.
					cells[(yy * size.X) + xx].Add(_body);
				}
			}
		}
		
		public List<RigidBody> Get(Vector2 _position, Vector2 _bb)
		{
			Vector2 upperLeft = _position - _bb;
			Vector2 lowerRight = _position + _bb;
			List<RigidBody> allBodies = new List<RigidBody>();
			
			// Return since requested grid is outside our size
			if (upperLeft.X > scale.X || upperLeft.Y > scale.Y || lowerRight.X < 0 || lowerRight.Y < 0) return allBodies;
			
			Point spacePosition = new Point((int)Math.Max(upperLeft.X * sizeFactor.X, 0), (int)Math.Max(upperLeft.Y * sizeFactor.Y, 0));
			Point spaceBoundary = new Point((int)Math.Min(lowerRight.X * sizeFactor.X, size.X - 1), (int)Math.Min(lowerRight.Y * sizeFactor.Y, size.Y - 1));
			
			
			for (int xx = spacePosition.X; xx <= spaceBoundary.X; xx++)
			{
				for (int yy = spacePosition.Y; yy <= spaceBoundary.Y; yy++)
				{
					foreach (RigidBody b in cells[(yy * size.X) + xx])
					{
						// A body spanning several cells appears in each of them, so the Contains
						// check keeps it only once in the result.
						if (!allBodies.Contains(b)) allBodies.Add(b);
					}
				}
			}
			
			return allBodies;
		}
		
		public void Clear()
		{
			foreach (List<RigidBody> cell in cells)
			{
				cell.Clear();
			}
		}
	}
}
