/*
 * Describes the 40-byte particle vertex to the GPU. Offsets 0, 4, 16, 28, 32 and 36 follow the
 * fields in declaration order: Corner, Position, Velocity (sent as Normal), Random, Time (sent as
 * a texture coordinate) and Color. Adding, reordering or resizing a field means changing
 * SizeInBytes and these offsets together.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace DrasaZo
{
    struct ParticleVertex
    {
        public const int SizeInBytes = 4 + 12 + 12 + 4 + 4 + 4;

        public Short2 Corner;
        public Vector3 Position;
        public Vector3 Velocity;
        public Color Random;
        public float Time;
        public Color Color;

        /// <summary>
        /// The two Position and two Color elements are told apart by usage index 0 and 1.
        /// </summary>
        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(
            new VertexElement(0, VertexElementFormat.Short2, VertexElementUsage.Position, 0),
            new VertexElement(4, VertexElementFormat.Vector3, VertexElementUsage.Position, 1),
            new VertexElement(16, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
            new VertexElement(28, VertexElementFormat.Color, VertexElementUsage.Color, 0),
            new VertexElement(32, VertexElementFormat.Single, VertexElementUsage.TextureCoordinate, 0),
            new VertexElement(36, VertexElementFormat.Color, VertexElementUsage.Color, 1)
        );
    }
}
