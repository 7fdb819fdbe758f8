/*
 * Holds a car's handling tuning and per-part damage. The tuning fields start with defaults, are
 * exposed read-only, and are replaced together through the Details setter, which also repairs the
 * car. Five part factors start at 1. Each hit lowers one random part, with a floor of 0.5, and
 * totalDamage multiplies all five. A single hit therefore leaves the total between 0.5 and 0.75,
 * while Destroy drops it to 0.
 */
using System;
using Microsoft.Xna.Framework;
using GameStateManagement;

namespace DrasaZo
{
    public class PlayerCar
    {
        
        private float _acc = 80f; // forward acceleration
        private float _decel = 5f; // deceleration
        private float _velBias = 2.5f; // the degree that velocity is pulled ahead of car rotation

        private float _rotMaxAcc = 6f; // max turn rate
        private float _rotAcc = 8f; // rate of acc for turning
        private float _rotDecel = 8f;
        private float _slideTurningDelta = 8f;
        private float _slideChargeMax = 2f;

        public int hitCount = 0;

        public float frontL = 1f;
        public float frontR = 1f;
        public float rearL = 1f;
        public float rearR = 1f;
        public float engine = 1f;


        public PlayerCar()
        {
            
            
        }

        public float acc
        {
            get {return _acc;}
        }

        public float decel
        {
            get { return _decel; }
        }

        public float velBias
        {
            get { return _velBias; }
        }

        public float rotMaxAcc
        {
            get { return _rotMaxAcc; }
        }

        public float rotAcc
        {
            get { return _rotAcc; }
        }

        public float rotDecel
        {
            get { return _rotDecel; }
        }

        public float slideTurningDelta
        {
            get { return _slideTurningDelta; }
        }

        public float slideChargeMax
        {
            get { return _slideChargeMax; }
        }
        
        public float friction
        {
            get { return 1f; }
        }

        public float totalDamage
        {
            get
            {
                // A value of 1 means undamaged. Because Damage never takes a part below 0.5, hits
                // alone cannot push the product below 0.5^5 ≈ 0.031; only Destroy sends it to 0.
                return engine * rearL * rearR * frontL * frontR;
            }
        }

        public CarDetails Details
        {
            set
            {
                _acc = value.acc;
                _decel = value.decel;
                _velBias = value.velBias;
                _rotMaxAcc = value.rotMaxAcc;
                _rotAcc = value.rotAcc;
                _rotDecel = value.rotDecel;
                _slideTurningDelta = value.slideTurningDelta;
                _slideChargeMax = value.slideChargeMax;
                
                // Assigning new details also clears all damage and the hit count.
                Reset();
            }
        }

        public void Reset()
        {
            frontL = 1f;
            frontR = 1f;
            rearL = 1f;
            rearR = 1f;
            engine = 1f;
            hitCount = 0;
        }

        public void DoDamage()
        {
            hitCount++;
            Random r = ScreenManager.colMan.rand;
            // Next(5) returns 0 to 4, one value per part, each equally likely.
            int i = r.Next(5);

            switch (i)
            {
                case 0:
                    Damage(ref frontL);
                    break;
                case 1:
                    Damage(ref frontR);
                    break;
                case 2:
                    Damage(ref rearL);
                    break;
                case 3:
                    Damage(ref rearR);
                    break;
                case 4:
                    Damage(ref engine);
                    break;
            }
        }

        private void Damage(ref float f)
        {
            Random r = ScreenManager.colMan.rand;
            // Subtracts a random amount from 0.25 up to just under 0.5. For example, a part at 1
            // with NextDouble 0.4 drops to 1 - 0.35 = 0.65. From 0.65, the same roll gives 0.3,
            // which is clamped to 0.5.
            f = f - ( 0.25f + ((float)r.NextDouble() * 0.25f) );
            if (f < 0.5f)
            {
                f = 0.5f;
            }
        }

        internal void Destroy()
        {
            // Zeroing three of the factors makes totalDamage 0; the front wheels keep their
            // values.
            engine = 0f;
            rearL = 0f;
            rearR = 0f;
        }
    }
}
