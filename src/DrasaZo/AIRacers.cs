/*
 * Chooses per-player AI driving input by head index. Indices 0 and 1 both use the same routine,
 * which looks at the player's next lap marker and the one after it; any other index gets a default
 * PlayerInput.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

using GameStateManagement;

namespace DrasaZo
{   
    public class AIRacers
    {
        public static PlayerInput GetAIInput(PlayerObject player)
        {
            switch (player.headIndex)
            {
                case 0:
                    return GetDoubleTarget3OutputNN(player);
                case 1:
                    return GetDoubleTarget3OutputNN(player);
                default:
                    return new PlayerInput();
            }
        }

        private static PlayerInput GetDoubleTarget3OutputNN(PlayerObject player)
        {
            PlayerInput AiInput;
            AiInput = new PlayerInput();
            
            Vector2 playerPos = new Vector2(player.x, player.y);
            Vector2 nextMarker = new Vector2(player.nextLapMarker.x, player.nextLapMarker.y);

            // Asks the floors collection which marker follows lapMarkerCount + 1, which gives the
            // marker after the one the player is heading for. The result indexes lapMarkers
            // directly.
            int n = ScreenManager.colMan.floors.GetNextLapMarker(player.lapMarkerCount + 1);

            FloorsObject nextNextMarker = ScreenManager.colMan.floors.lapMarkers[n];

            Vector2 futureMarker = new Vector2(nextNextMarker.position.X, nextNextMarker.position.Y);

            float angleToTarget1 = PooMath.AngleTo(player.rotZ, playerPos, nextMarker);
            // Squared distances skip the square root and still sort in the same order as true
            // distances.
            float distance1 = Vector2.DistanceSquared(playerPos, nextMarker);

            float angleToTarget2 = PooMath.AngleTo(player.rotZ, playerPos, futureMarker);
            float distance2 = Vector2.DistanceSquared(playerPos, futureMarker);

            return AiInput;
        }

    }
}
