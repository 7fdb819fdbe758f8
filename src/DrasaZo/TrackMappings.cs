using System.Collections.Generic;

namespace DrasaZo
{
    /// <summary>
    /// The track list, loaded as content from Content/TrackMappings: the race cups, the battle arenas and the drag tracks.
    /// </summary>
    public class TrackMappings
    {
        public List<Cup> RaceCups = new List<Cup>();
        public Cup BattleTracks = new Cup();
        public Cup DragTracks = new Cup();
    }
}
