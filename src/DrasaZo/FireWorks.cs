/*
 * Launches one Firework every 1.5 seconds from near basePos, moves and retires existing ones, and
 * updates and draws the shared particle system that renders their smoke and bursts.
 */
using System;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace DrasaZo
{
    public class FireWorks
    {
        float tickCount = 0;

        Vector3 basePos = new Vector3(0, 10, -10);

        List<Firework> items;
        Random rand;

        public FireWorks()
        {
            items = new List<Firework>();

            rand = new Random();
        }

        public void Update(float deltaTime)
        {
            tickCount += deltaTime;

            // Walking backwards lets finished fireworks be removed without skipping the next item.
            for (int i = items.Count - 1; i >= 0; i--)
            {
                Firework item = items[i];
                if (item.Update(deltaTime) == true)
                {
                    items.Remove(item);
                }
            }

            GameStateManagement.ScreenManager.colMan.particles.Update(deltaTime);

            if (tickCount > 1.5f)
            {
                // rand.Next(10) - 5 jitters each axis by -5 to 4; a Z speed of 10 with a lifespan
                // of 2 carries the shell to its peak before it bursts.
                items.Add(new Firework() { Pos = basePos + new Vector3(rand.Next(10) - 5, rand.Next(10) - 5, rand.Next(10) - 5), Vel = new Vector3(0, 0, 10), LifeSpan = 2 });
                tickCount = 0;
            }
        }

        public void Draw(Matrix view, Matrix proj)
        {
            GameStateManagement.ScreenManager.colMan.particles.Draw(view, proj);
        }
    }
}
