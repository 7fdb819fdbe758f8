using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace DrasaZo
{
    /// <summary>
    /// The build of one kart: handling (copied into PlayerCar), hearts, item slots, physics size and
    /// weight, and where its body, head, booster and wheels sit. Forward is +Y and up is +Z.
    /// </summary>
    public class CarDetails
    {
        public string Name;
        public int HitPoints;
        public int ItemCount;

        public float acc;
        public float decel;
        public float velBias;
        public float rotMaxAcc;
        public float rotAcc;
        public float rotDecel;
        public float slideTurningDelta;
        public float slideChargeMax;
        public float tyreGrip;
        public float bodyRoll;

        public float bodyHeight;
        public float wheelHeight;
        public float weight;
        public Vector2 size;
        public Vector3 headPos;

        public Matrix BoosterBaseMatrix;
        public Matrix baseFrontL;
        public Matrix baseFrontR;
        public Matrix baseBackL;
        public Matrix baseBackR;

        /// <summary>
        /// The kart every player has before choosing one.
        /// </summary>
        public static CarDetails Caddy = Kart("Caddy", 3, 2, 80f, 2f, 1.5f, new Vector2(1f, 1.5f));

        /// <summary>
        /// What is left of a kart after ejecting: small, light, no wheels.
        /// </summary>
        public static CarDetails Pod = Kart("Pod", 1, 1, 60f, 1f, 1f, new Vector2(0.8f, 0.8f));

        /// <summary>
        /// The time-trial ghost.
        /// </summary>
        public static CarDetails F1 = Kart("F1", 3, 2, 90f, 2f, 1.5f, new Vector2(1f, 1.6f));

        /// <summary>
        /// The karts of player select, by carIndex: 0 fast, 1 tanky, 2 normal.
        /// </summary>
        public static List<CarDetails> List = new List<CarDetails>
        {
            Kart("Racer", 2, 2, 95f, 2.5f, 1.2f, new Vector2(0.9f, 1.6f)),
            Kart("Truck", 5, 4, 65f, 1.5f, 2.5f, new Vector2(1.2f, 1.7f)),
            Kart("Kart", 3, 3, 80f, 2f, 1.5f, new Vector2(1f, 1.5f)),
        };

        private static CarDetails Kart(string name, int hitPoints, int itemCount, float acc, float slideChargeMax, float weight, Vector2 size)
        {
            CarDetails car = new CarDetails();
            car.Name = name;
            car.HitPoints = hitPoints;
            car.ItemCount = itemCount;
            car.acc = acc;
            car.decel = 5f;
            car.velBias = 2.5f;
            car.rotMaxAcc = 6f;
            car.rotAcc = 8f;
            car.rotDecel = 8f;
            car.slideTurningDelta = 8f;
            car.slideChargeMax = slideChargeMax;
            car.tyreGrip = 0.3f;
            car.bodyRoll = 2f;
            car.bodyHeight = 0.25f;
            car.wheelHeight = 0.2f;
            car.weight = weight;
            car.size = size;
            car.headPos = new Vector3(0f, -0.1f, 0.5f);
            // Behind the kart, at the height of the body.
            car.BoosterBaseMatrix = Matrix.CreateTranslation(0f, -size.Y / 2f - 0.1f, 0.3f);
            float offX = size.X * 0.45f;
            float frontY = size.Y * 0.44f;
            float backY = -size.Y * 0.45f;
            car.baseFrontL = Matrix.CreateTranslation(-offX, frontY, 0f);
            car.baseFrontR = Matrix.CreateTranslation(offX, frontY, 0f);
            car.baseBackL = Matrix.CreateTranslation(-offX, backY, 0f);
            car.baseBackR = Matrix.CreateTranslation(offX, backY, 0f);
            return car;
        }

        /// <summary>
        /// A copy that can be changed (for example by damage) without changing the preset.
        /// </summary>
        public CarDetails Clone()
        {
            return (CarDetails)MemberwiseClone();
        }
    }
}
