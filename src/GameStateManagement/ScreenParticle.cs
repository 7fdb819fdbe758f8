/*
 * A mutable value type holding one background-screen particle: position, velocity, rotation and
 * spin, an active flag and its background mode. The constructor starts it active, unrotated and at
 * rest.
 */
using System;
using Microsoft.Xna.Framework;

namespace GameStateManagement
{
    public struct ScreenParticle
    {
        public Vector2 Pos;
        public bool IsActive;
        public BackgroundMode Type;
        public Vector2 Vel;
        public float Rot;
        public float RotVel;

        public ScreenParticle(Vector2 pos, BackgroundMode type)
        {
            Pos = pos;
            IsActive = true;
            Type = type;
            Vel = new Vector2(0, 0);
            Rot = 0;
            RotVel = 0;
        }
    }
}
