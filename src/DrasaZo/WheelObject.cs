/*
 * Builds the per-wheel transforms for a player's car. UpdateRotations rebuilds all four wheel
 * matrices from the car's base wheel placements. It adds accumulated spin, front-wheel steering
 * and a suspension tilt, then lifts each wheel by the car's wheel height. UpdateParentMatrix then
 * moves those local matrices into the car's world space. The two must run in that order every
 * frame, because UpdateRotations overwrites the matrices that UpdateParentMatrix multiplies in
 * place.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DrasaZo
{       
    public class WheelObject : ModelObject
    {
        public Vector3 frontLOldPos = Vector3.Zero;
        public Vector3 frontROldPos = Vector3.Zero;

        public Vector3 BackLOldPos = Vector3.Zero;
        public Vector3 BackROldPos = Vector3.Zero;

        public Matrix frontL;
        public Matrix frontR;
        public Matrix backL;
        public Matrix backR;

        public Color trailColour;

        /// <summary>
        /// The owning player supplies suspension state and the car index that UpdateRotations
        /// reads.
        /// </summary>
        public PlayerObject player;

        public WheelObject
            ( Vector2 size
            , int subType
            , Matrix[] bones
            , float frontY
            , float backY
            , float offX
            , float height
            , PlayerObject p
            ) : base(size, subType, bones, false, false)
        {
            // Only size.X is used for both size and tSize. The wheel neither rotates, falls nor
            // moves on its own; the car drives it.
            this.size = size.X;
            tSize = size.X;
            hasDeathSound = false;
            doRotation = false;
            DoesGravity = false;
            velX = 0;
            velY = 0;
            velZ = 0;
            tickCount = 0;
            player = p;
            // RGBA 0.5, 0.25, 0, 1, a brown trail colour.
            trailColour = new Color(new Vector4(0.5f, 0.25f, 0, 1));
        }

        public void UpdateRotations(float deltaTime, float forwardRate, float turn)
        {
            // rotX accumulates with no wrap-around, so long races keep growing it.
            rotX += forwardRate * deltaTime;

            // Update Suspension
            PlayerCar suspen = player.movement.carDet;
            // A suspension value below 1 tilts that wheel about Y by (1 − value) radians, so 0.8
            // gives 0.2 rad. A value of 1 or more leaves the wheel untilted.
            Matrix FLC = suspen.frontL < 1f ? Matrix.CreateRotationY((1f - suspen.frontL) * 1f) : Matrix.Identity;
            Matrix FRC = suspen.frontR < 1f ? Matrix.CreateRotationY((1f - suspen.frontR) * 1f) : Matrix.Identity;
            Matrix RLC = suspen.rearL < 1f ? Matrix.CreateRotationY((1f - suspen.rearL) * 1f) : Matrix.Identity;
            Matrix RRC = suspen.rearR < 1f ? Matrix.CreateRotationY((1f - suspen.rearR) * 1f) : Matrix.Identity;
            Matrix leftSpin = Matrix.CreateRotationX(-rotX);
            // turn is scaled to degrees and negated: turn 1 gives −30°, turn −0.5 gives +15°.
            Matrix steer = Matrix.CreateRotationZ(MathHelper.ToRadians(turn * -30f));
            Matrix rightSpin = Matrix.CreateRotationX(rotX);

            CarDetails carDets = CarDetails.List[player.carIndex];
            // Every wheel is lifted along Z by the car's wheelHeight, which is looked up from
            // CarDetails by the player's carIndex.
            Matrix trans = Matrix.CreateTranslation(new Vector3(0f, 0f, carDets.wheelHeight));

            // XNA uses row vectors, so the chain frontL = FLC × leftSpin × steer × base × trans
            // applies suspension tilt first, then spin, then steering, then base placement, and
            // finally the lift. Reordering the calls changes which axes the spin and steer act
            // about.
            Matrix.Multiply(ref carDets.baseFrontL, ref trans, out frontL);
            Matrix.Multiply(ref steer, ref frontL, out frontL);
            Matrix.Multiply(ref leftSpin, ref frontL, out frontL);
            Matrix.Multiply(ref FLC, ref frontL, out frontL);

            Matrix.Multiply(ref carDets.baseFrontR, ref trans, out frontR);
            Matrix.Multiply(ref steer, ref frontR, out frontR);
            Matrix.Multiply(ref rightSpin, ref frontR, out frontR);
            Matrix.Multiply(ref FRC, ref frontR, out frontR);

            // Rear wheels get spin and suspension tilt but no steering. Left wheels spin by −rotX
            // and right wheels by +rotX.
            Matrix.Multiply(ref carDets.baseBackL, ref trans, out backL);
            Matrix.Multiply(ref leftSpin, ref backL, out backL);
            Matrix.Multiply(ref RLC, ref backL, out backL);

            Matrix.Multiply(ref carDets.baseBackR, ref trans, out backR);
            Matrix.Multiply(ref rightSpin, ref backR, out backR);
            Matrix.Multiply(ref RRC, ref backR, out backR);
        }

        /// <summary>
        /// Multiplying the parent on the right places each wheel in the car's frame. Calling this
        /// twice without a fresh UpdateRotations would apply the parent twice.
        /// </summary>
        public void UpdateParentMatrix(Matrix parentMatrix)
        {
            Matrix.Multiply(ref frontL, ref parentMatrix, out frontL);
            Matrix.Multiply(ref frontR, ref parentMatrix, out frontR);
            Matrix.Multiply(ref backL, ref parentMatrix, out backL);
            Matrix.Multiply(ref backR, ref parentMatrix, out backR);
        }

    }
}
