using System;
using System.IO;
using Microsoft.Xna.Framework;

namespace DrasaZo
{
    /// <summary>
    /// Floor layout files, Content/Maps/&lt;level&gt;.flr beside the game: flat little-endian
    /// records of 25 bytes, one per FloorData in field order: float x, float y, int type, float
    /// rot (degrees), float scaleX, float scaleY, then a one-byte bool isStatic.
    /// </summary>
    public static class FloorLoader
    {
        const int recordSize = 25;

        /// <summary>
        /// Returns null on any read failure, including a missing file, as GenericLoader does.
        /// doVisibility is passed through by FloorsLayout; the files hold no visibility data, so
        /// it does not change what is read.
        /// </summary>
        public static FloorData[] LoadLevel(string level, bool doVisibility)
        {
            try
            {
                using (BinaryReader br = new BinaryReader(TitleContainer.OpenStream("Content/Maps/" + level + ".flr")))
                {
                    // Trailing bytes short of a whole record are left out.
                    FloorData[] floors = new FloorData[br.BaseStream.Length / recordSize];
                    for (int i = 0; i < floors.Length; i++)
                    {
                        floors[i].x = br.ReadSingle();
                        floors[i].y = br.ReadSingle();
                        floors[i].type = br.ReadInt32();
                        floors[i].rot = br.ReadSingle();
                        floors[i].scaleX = br.ReadSingle();
                        floors[i].scaleY = br.ReadSingle();
                        floors[i].isStatic = br.ReadBoolean();
                    }
                    return floors;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Writes the first count entries over any existing file, in the folder that LoadLevel
        /// reads through TitleContainer (the game's own folder).
        /// </summary>
        public static void SaveLevel(string level, FloorData[] data, int count, bool doVisibility)
        {
            string name = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Content", "Maps", level + ".flr");
            using (BinaryWriter bw = new BinaryWriter(File.Open(name, FileMode.Create)))
            {
                for (int i = 0; i < count; i++)
                {
                    bw.Write(data[i].x);
                    bw.Write(data[i].y);
                    bw.Write(data[i].type);
                    bw.Write(data[i].rot);
                    bw.Write(data[i].scaleX);
                    bw.Write(data[i].scaleY);
                    bw.Write(data[i].isStatic);
                }
            }
        }
    }
}
