using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DrasaZo
{
    /// <summary>
    /// One instance of a hardware-instanced draw, read by the instanced shaders from the second
    /// vertex stream: the world matrix rows as TEXCOORD1-4, the mask colour as TEXCOORD5 and the
    /// saturation as TEXCOORD6.
    /// </summary>
    public struct VertexTypeInstancingData : IVertexType
    {
        public Matrix Transform;
        public Vector4 Colour;
        public float Saturation;

        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(
            new VertexElement(0, VertexElementFormat.Vector4, VertexElementUsage.TextureCoordinate, 1),
            new VertexElement(16, VertexElementFormat.Vector4, VertexElementUsage.TextureCoordinate, 2),
            new VertexElement(32, VertexElementFormat.Vector4, VertexElementUsage.TextureCoordinate, 3),
            new VertexElement(48, VertexElementFormat.Vector4, VertexElementUsage.TextureCoordinate, 4),
            new VertexElement(64, VertexElementFormat.Vector4, VertexElementUsage.TextureCoordinate, 5),
            new VertexElement(80, VertexElementFormat.Single, VertexElementUsage.TextureCoordinate, 6)
        );

        VertexDeclaration IVertexType.VertexDeclaration
        {
            get { return VertexDeclaration; }
        }
    }
}
