/*
 * Reads and writes level placement files of fixed 16-byte records: three floats (x, y, rotation),
 * then an Int32 cast to T. LoadLevel reads through TitleContainer and returns null on any
 * exception. SaveLevel writes the first count records under the application directory's
 * Content/Maps.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;

namespace DrasaZo
{
    class GenericLoader
    {
        public static Position<T>[] LoadLevel<T>(string level, string extension)
        {
            try
            {
                string name = "Content/Maps/" + level + "."+extension;
                BinaryReader br = new BinaryReader(TitleContainer.OpenStream(name));

                // The record count is the stream length / 16. A 40-byte file sizes the array to 2,
                // then the loop indexes past it and LoadLevel returns null.
                Position<T>[] positions = new Position<T>[br.BaseStream.Length/16];

                int i = 0;
                while (br.BaseStream.Position != br.BaseStream.Length)
                {
                    positions[i].x = br.ReadSingle();
                    positions[i].y = br.ReadSingle();
                    positions[i].rot = br.ReadSingle();
                    // Unboxing the boxed int only succeeds when T is int or an int-based enum; any
                    // other T throws and yields null.
                    positions[i].type = (T)(object)br.ReadInt32();
                    i++;
                }
                br.Close();

                return positions;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static void SaveLevel<T>(string level, Position<T>[] positions, int count, string extension)
        {
            BinaryWriter bw = new BinaryWriter(File.Open(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Content", "Maps", level + "." + extension), FileMode.Create));

            for (int i = 0; i < count; i++)
            {
                bw.Write(positions[i].x);
                bw.Write(positions[i].y);
                bw.Write(positions[i].rot);
                // The same int unboxing applies here, but nothing in SaveLevel catches the
                // exception.
                bw.Write((int)(object)positions[i].type);
            }
            bw.Close();
        }
    }
}
