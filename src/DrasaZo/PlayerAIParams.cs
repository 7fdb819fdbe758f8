/*
 * Groups the AI tuning values that GhostData.GetInputs looks up for each car.
 */
using Microsoft.Xna.Framework;

namespace DrasaZo
{
    public struct PlayerAIParams
    {
        public PlayerAIParams(float adjDist, float packetCopyDistance, float racingLineBandingDist, float racingLineBandingFactor)
        {
            this.AdjDist = adjDist;
            this.PacketCopyDistance = packetCopyDistance;
            this.RacingLineBandingDist = racingLineBandingDist;
            this.RacingLineBandingFactor = racingLineBandingFactor;
        }
        /// <summary>
        /// Compared with a squared distance in GetInputs, so it is in squared units, as is
        /// RacingLineBandingDist.
        /// </summary>
        public float AdjDist;
        public float PacketCopyDistance;
        public float RacingLineBandingDist;
        /// <summary>
        /// Fraction of the gap to the racing line that the car body moves per second.
        /// </summary>
        public float RacingLineBandingFactor;
    }
}
