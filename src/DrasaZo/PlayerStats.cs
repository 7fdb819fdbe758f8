namespace DrasaZo
{
    /// <summary>
    /// What a player did in the current race, and over the series: points, position and penalties.
    /// </summary>
    public class PlayerStats
    {
        // Race statistics, cleared by ClearRaceStats.
        public float totalTime;
        public float raceDistanceSquared;
        public int shotsFiredForward;
        public int shotsFiredBackwards;
        public string awardString = "";
        public int awardTotal;
        public int hits;
        public int racePenaltyCount;
        public float boostTime;
        public float totalVelocity;
        public int racePoints;
        public int totalColours;

        // Series statistics, cleared only by ClearAllStats. LastRacePosition orders the next grid.
        public int LastRacePosition;
        public int compRacePoints;
        public int CompPosition;
        public int penaltyCount;

        public int ShotsFired
        {
            get { return shotsFiredForward + shotsFiredBackwards; }
        }

        public float RaceDistance
        {
            get { return (float)System.Math.Sqrt(raceDistanceSquared); }
        }

        /// <summary>
        /// The cup award for the series position: gold for first, silver for second, bronze for third.
        /// </summary>
        public Award CurrentAward
        {
            get { return CompPosition < 3 ? (Award)(3 - CompPosition) : Award.None; }
        }

        public void ClearRaceStats()
        {
            totalTime = 0;
            raceDistanceSquared = 0;
            shotsFiredForward = 0;
            shotsFiredBackwards = 0;
            awardString = "";
            awardTotal = 0;
            hits = 0;
            racePenaltyCount = 0;
            boostTime = 0;
            totalVelocity = 0;
            racePoints = 0;
            totalColours = 0;
        }

        public void ClearAllStats()
        {
            ClearRaceStats();
            LastRacePosition = 0;
            compRacePoints = 0;
            CompPosition = 0;
            penaltyCount = 0;
        }
    }
}
