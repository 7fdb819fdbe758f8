// Stand-in for MonoGame's FbxImporter/XImporter (Assimp), whose native library cannot run here. It imports a
// placeholder mesh written as plain text (*.pmesh) into the NodeContent that MonoGame's ModelProcessor takes:
// one MeshContent with positions and one geometry of normals and one texture-coordinate channel.
// The text holds one shape per line, in model units with Z up; '#' starts a comment:
//   box  minX minY minZ  maxX maxY maxZ     six outward faces
//   quad minX minY  maxX maxY  z            one face looking up (+Z)
// Each face maps the whole texture (0..1) and is wound clockwise seen from outside, as XNA draws front faces.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;

namespace PipelineStubs
{
    [ContentImporter(".pmesh", DisplayName = "Placeholder Mesh Importer", DefaultProcessor = "ModelProcessor")]
    public class PlaceholderMeshImporter : ContentImporter<NodeContent>
    {
        public override NodeContent Import(string filename, ContentImporterContext context)
        {
            var identity = new ContentIdentity(filename, "PlaceholderMeshImporter");
            var mesh = new MeshContent { Name = Path.GetFileNameWithoutExtension(filename), Identity = identity };
            var geometry = new GeometryContent { Material = new BasicMaterialContent() };
            mesh.Geometry.Add(geometry);
            var normals = new List<Vector3>();
            var uvs = new List<Vector2>();

            string[] lines = File.ReadAllLines(filename);
            for (int l = 0; l < lines.Length; l++)
            {
                string line = lines[l];
                int comment = line.IndexOf('#');
                if (comment >= 0)
                    line = line.Substring(0, comment);
                string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                    continue;

                float[] v = new float[words.Length - 1];
                for (int i = 0; i < v.Length; i++)
                {
                    if (!float.TryParse(words[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out v[i]))
                        throw new InvalidContentException("'" + words[i + 1] + "' is not a number", Line(identity, l));
                }

                if (words[0] == "box" && v.Length == 6)
                {
                    Vector3 min = new Vector3(v[0], v[1], v[2]);
                    Vector3 max = new Vector3(v[3], v[4], v[5]);
                    Vector3 size = max - min;
                    Vector3 c = (min + max) / 2;
                    AddFace(mesh, geometry, normals, uvs, new Vector3(c.X, c.Y, max.Z), Vector3.UnitZ, Vector3.UnitX * size.X, Vector3.UnitY * size.Y);
                    AddFace(mesh, geometry, normals, uvs, new Vector3(c.X, c.Y, min.Z), -Vector3.UnitZ, -Vector3.UnitX * size.X, Vector3.UnitY * size.Y);
                    AddFace(mesh, geometry, normals, uvs, new Vector3(max.X, c.Y, c.Z), Vector3.UnitX, Vector3.UnitY * size.Y, Vector3.UnitZ * size.Z);
                    AddFace(mesh, geometry, normals, uvs, new Vector3(min.X, c.Y, c.Z), -Vector3.UnitX, -Vector3.UnitY * size.Y, Vector3.UnitZ * size.Z);
                    AddFace(mesh, geometry, normals, uvs, new Vector3(c.X, max.Y, c.Z), Vector3.UnitY, -Vector3.UnitX * size.X, Vector3.UnitZ * size.Z);
                    AddFace(mesh, geometry, normals, uvs, new Vector3(c.X, min.Y, c.Z), -Vector3.UnitY, Vector3.UnitX * size.X, Vector3.UnitZ * size.Z);
                }
                else if (words[0] == "quad" && v.Length == 5)
                {
                    Vector3 c = new Vector3((v[0] + v[2]) / 2, (v[1] + v[3]) / 2, v[4]);
                    AddFace(mesh, geometry, normals, uvs, c, Vector3.UnitZ, Vector3.UnitX * (v[2] - v[0]), Vector3.UnitY * (v[3] - v[1]));
                }
                else
                {
                    throw new InvalidContentException("expected 'box' with 6 numbers or 'quad' with 5", Line(identity, l));
                }
            }

            if (geometry.Vertices.VertexCount == 0)
                throw new InvalidContentException("the mesh has no shapes", identity);

            geometry.Vertices.Channels.Add(VertexChannelNames.Normal(0), normals);
            geometry.Vertices.Channels.Add(VertexChannelNames.TextureCoordinate(0), uvs);
            return mesh;
        }

        /// <summary>
        /// Adds a rectangle centred on centre, facing normal, spanning right and up (right x up = normal).
        /// </summary>
        private static void AddFace(MeshContent mesh, GeometryContent geometry, List<Vector3> normals, List<Vector2> uvs,
            Vector3 centre, Vector3 normal, Vector3 right, Vector3 up)
        {
            // Corners counter-clockwise seen from outside: bottom left, bottom right, top right, top left.
            Vector3[] corners =
            {
                centre - right / 2 - up / 2,
                centre + right / 2 - up / 2,
                centre + right / 2 + up / 2,
                centre - right / 2 + up / 2
            };
            Vector2[] texCoords = { new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0), new Vector2(0, 0) };

            int first = geometry.Vertices.VertexCount;
            for (int i = 0; i < 4; i++)
            {
                mesh.Positions.Add(corners[i]);
                geometry.Vertices.Add(mesh.Positions.Count - 1);
                normals.Add(normal);
                uvs.Add(texCoords[i]);
            }

            // Reversed (clockwise) order, so the face is the front face.
            geometry.Indices.Add(first);
            geometry.Indices.Add(first + 2);
            geometry.Indices.Add(first + 1);
            geometry.Indices.Add(first);
            geometry.Indices.Add(first + 3);
            geometry.Indices.Add(first + 2);
        }

        private static ContentIdentity Line(ContentIdentity identity, int line)
        {
            return new ContentIdentity(identity.SourceFilename, identity.SourceTool, (line + 1).ToString(CultureInfo.InvariantCulture));
        }
    }
}
