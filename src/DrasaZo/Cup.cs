using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;

namespace DrasaZo
{
    /// <summary>
    /// A named set of tracks, with the award won at each CCClass. Awards come from the save game, not the track list.
    /// </summary>
    public class Cup
    {
        public string Name;
        public List<Track> Tracks = new List<Track>();

        [ContentSerializer(Optional = true)]
        public Award[] Awards = new Award[3];
    }
}
