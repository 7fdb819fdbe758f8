/*
 * Seeker enemy with fast acceleration, low mass, no gravity, vision 400 and pink skids, whose
 * target is always the player that colMan reports as holding the truffle.
 */
using Microsoft.Xna.Framework;

namespace DrasaZo
{
    class EnemyTruffleHunter : EnemySeeker
    {
        public EnemyTruffleHunter(float rotZ) :
            base(new Vector2(1.5f), rotZ, (int)EnemyType.TruffleHunter, false, null)
        {
            maxLife = 1;
            maxAcc = 10;
            acc = 10; 
            
            bumpable = true;
            body.friction = 1;

            body.mass = 0.25f;

            skidColour = new Color(255, 134, 239);

            vision = 400;

            DoesGravity = false;
        }

        public override void GetTarget()
        {
            target = GameStateManagement.ScreenManager.colMan.players.PlayerWithTruffle;
        }
    }
}
