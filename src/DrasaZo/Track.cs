using Microsoft.Xna.Framework;

namespace DrasaZo
{
    /// <summary>
    /// One track of the track list. FilePrefix names every file of the track: its level, maps, ghosts and music.
    /// When DoTextureColours is set the floors are painted Col0 and Col1.
    /// </summary>
    public class Track
    {
        public string Name;
        public string FilePrefix;
        public bool DoTextureColours;
        public Vector4 Col0;
        public Vector4 Col1;
    }
}
