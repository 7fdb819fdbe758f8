/*
 * Moves one shell by its velocity, slowing its Z speed by 5 per second and leaving smoke on each
 * update; once TickCount passes LifeSpan it plays the "ExplodeSecondary" cue, spawns a burst and
 * returns true so it is removed. A starting Z speed of 10 reaches zero after 2 seconds.
 */
using Microsoft.Xna.Framework;

namespace DrasaZo
{
    public class Firework
    {
        public Vector3 Pos;
        public Vector3 Vel;
        public float TickCount = 0;
        public float LifeSpan;

        internal bool Update(float deltaTime)
        {
            Pos = new Vector3(Pos.X + (Vel.X * deltaTime), Pos.Y + (Vel.Y * deltaTime), Pos.Z + (Vel.Z * deltaTime));
            Vel.Z -= 5 * deltaTime;

            GameStateManagement.ScreenManager.colMan.particles.NewSmoke(Pos, Vector3.Zero);
            
            TickCount += deltaTime;

            if (TickCount > LifeSpan)
            {
                GameStateManagement.ScreenManager.colMan.audioManager.soundBank.PlayCue("ExplodeSecondary");
                GameStateManagement.ScreenManager.colMan.particles.NewFirework(Pos);
                return true;
            }

            return false;
        }
    }
}
