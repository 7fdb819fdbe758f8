/*
 * Turns an existing floor piece into a lap marker by copying its size, rotation, type, bones,
 * body, index and position, and adds a list of racing-line points.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Xna = Microsoft.Xna.Framework;

namespace DrasaZo
{
    public class LapMarker : FloorsObject
    {
        public List<RacingLinePoint> BestRacingLine = new List<RacingLinePoint>();

        public LapMarker(FloorsObject fObj)
            : base(new Vector2(fObj.sizeX, fObj.sizeY), fObj.rotZ, fObj.subType, fObj.bones, fObj.isStatic, fObj.body)
        {
            itemNumber = fObj.itemNumber;
            position = fObj.position;
            x = fObj.x;
            y = fObj.y;
        }
    }
}
