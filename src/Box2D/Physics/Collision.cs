using Microsoft.Xna.Framework;

namespace Box2D.Physics
{
    /// <summary>
    /// Box-versus-box contacts: a separating axis test, then clipping of the incident edge against
    /// the side planes of the reference face. The scratch arrays are instance fields, so each call
    /// overwrites the previous call's clip data.
    /// </summary>
    public class Collision
    {
        #region Axis enum
        // Local Collision Axis Enum
        public enum Axis
        {
            FACE_A_X,
            FACE_A_Y,
            FACE_B_X,
            FACE_B_Y
        };
        #endregion
        #region EdgeNumbers enum
        // Local Collision Edge Enum
        public enum EdgeNumbers
        {
            NO_EDGE = 0,
            EDGE1,
            EDGE2,
            EDGE3,
            EDGE4
        };
        #endregion
        #region ClipVertex struct ClipVertex
        // Local Collision ClipVertex struct
        public struct ClipVertex
        {
            public Vector2 v;
            public FeaturePair fp;
        };
        #endregion
        #region Flip
        // Local Collision Flip method
        /// <summary>
        /// Sorts or 'flips' the edge numbers around
        /// </summary>
        /// <param name="fp">Takes a reference to a feature pair</param>
        public static void Flip(ref FeaturePair fp)
        {
            // Swaps the A and B sides, so a contact found with B as reference carries the same A/B
            // labelling as one found with A as reference.
            EdgeNumbers tmpEdgeNumber;

            tmpEdgeNumber = fp.inEdge1;
            fp.inEdge1 = fp.inEdge2;
            fp.inEdge2 = tmpEdgeNumber;

            tmpEdgeNumber = fp.outEdge1;
            fp.outEdge1 = fp.outEdge2;
            fp.outEdge2 = tmpEdgeNumber;
        }
        #endregion
        #region ClipSegmentToLine
        // Local Collision ClipSegmentToLine method
        public static int ClipSegmentToLine(ref ClipVertex[] vOut, ClipVertex[] vIn, Vector2 normal, float offset, EdgeNumbers clipEdge)
        {
            // Start with no output vertices
            int numOut = 0;

            // Calculate the distances of endpoints to the line.
            float distance0 = MathPhysics.Dot(normal, vIn[0].v) - offset;
            // Keeps the part of the segment where dot(normal, v) <= offset. Example: distances -1
            // and 3 keep vIn[0] and add a point at interp = -1 / (-1 - 3) = 0.25 of the way toward
            // vIn[1].
            float distance1 = MathPhysics.Dot(normal, vIn[1].v) - offset;

            // If the distance is negative it is behind the plane.
            if (distance0 <= 0.0f) vOut[numOut++] = vIn[0];
            // At most two outputs: a crossing only happens when exactly one endpoint was kept.
            // vOut needs room for 2. A point at distance exactly 0 with the other in front gives
            // only 1.
            if (distance1 <= 0.0f) vOut[numOut++] = vIn[1];

            // If the points are on different sides of the plane
            if (distance0 * distance1 < 0.0f)
            {
                // Edge crosses the line
                // Compute the fraction of the ending distance that is on.
                float interp = distance0 / (distance0 - distance1);

                // Compute the intersection point of the line and add it to the output
                vOut[numOut].v = vIn[0].v + interp * (vIn[1].v - vIn[0].v);

                // VertexA is hitting edgeB.
                if (distance0 > 0.0f)
                {
                    // The new point keeps the feature of the vertex that was cut away, with the
                    // clip edge recorded in place of that vertex.
                    vOut[numOut].fp = vIn[0].fp;
                    vOut[numOut].fp.inEdge1 = clipEdge;
                    vOut[numOut].fp.inEdge2 = EdgeNumbers.NO_EDGE;
                }
                else
                {
                    vOut[numOut].fp = vIn[1].fp;
                    vOut[numOut].fp.outEdge1 = clipEdge;
                    vOut[numOut].fp.outEdge2 = EdgeNumbers.NO_EDGE;
                }
                ++numOut;
            }

            // return how many of the vertices were outputed
            return numOut;
        }
        #endregion
        #region ComputeIncidentEdge
        // Local Collision ComputeIncidentEdge method
        public static void ComputeIncidentEdge(ref ClipVertex[] c, ref Vector2 h, ref Vector2 pos, ref Mat22 Rot, ref Vector2 normal)
        {
            // Clip Vertices to cut off portions of lines that sit behind the edges against which we are colliding
            // C is an array of vertices representing a line
            // N is the normal of the reference face's plane
            // PoS is the reference body's position

            //Set rotation matrix to the transpose of the incoming matrix
            Mat22 RotT = Rot.Transpose();

            // Rotate the incidents normal into the reference bodies space
            // Then set it to be the opposite of its current direction
            // This means it will be pointing directly back at the reference body
            Vector2 n = -(RotT * normal);

            // Take the absolute value of n and store it in nAbs
            Vector2 nAbs = MathPhysics.Abs(n);

            // If the x direction of nAbs is greater than the y direction
            if (nAbs.X > nAbs.Y)
            {
                // If positive
                if (MathPhysics.Sign(n.X) > 0.0f)
                {
                    // Edges run counter-clockwise: EDGE1 is +y, EDGE2 is -x, EDGE3 is -y, EDGE4 is
                    // +x. inEdge2 is the edge ending at the corner and outEdge2 the edge leaving
                    // it. Only the Edge2 fields are written; inEdge1 and outEdge1 keep whatever
                    // the array already held.
                    c[0].v.X = h.X; c[0].v.Y = -h.Y;
                    c[0].fp.inEdge2 = EdgeNumbers.EDGE3;
                    c[0].fp.outEdge2 = EdgeNumbers.EDGE4;

                    c[1].v.X = h.X; c[1].v.Y = h.Y;
                    c[1].fp.inEdge2 = EdgeNumbers.EDGE4;
                    c[1].fp.outEdge2 = EdgeNumbers.EDGE1;
                }
                else // If negative
                {
                    c[0].v.X = -h.X; c[0].v.Y = h.Y;
                    c[0].fp.inEdge2 = EdgeNumbers.EDGE1;
                    c[0].fp.outEdge2 = EdgeNumbers.EDGE2;

                    c[1].v.X = -h.X; c[1].v.Y = -h.Y;
                    c[1].fp.inEdge2 = EdgeNumbers.EDGE2;
                    c[1].fp.outEdge2 = EdgeNumbers.EDGE3;
                }
            }
            else // If the x direction of nAbs is less than the y direction
            {
                // if the y direction is positive
                if (MathPhysics.Sign(n.Y) > 0.0f)
                {
                    // Also reached when |n.X| equals |n.Y|, so a 45 degree normal picks a y face.
                    c[0].v.X = h.X; c[0].v.Y = h.Y;
                    c[0].fp.inEdge2 = EdgeNumbers.EDGE4;
                    c[0].fp.outEdge2 = EdgeNumbers.EDGE1;
                
                    c[1].v.X = -h.X; c[1].v.Y = h.Y;
                    c[1].fp.inEdge2 = EdgeNumbers.EDGE1;
                    c[1].fp.outEdge2 = EdgeNumbers.EDGE2;
                }
                else // If the y direction is negative
                {
                    c[0].v.X = -h.X; c[0].v.Y = -h.Y;
                    c[0].fp.inEdge2 = EdgeNumbers.EDGE2;
                    c[0].fp.outEdge2 = EdgeNumbers.EDGE3;
                
                    c[1].v.X = h.X; c[1].v.Y = -h.Y;
                    c[1].fp.inEdge2 = EdgeNumbers.EDGE3;
                    c[1].fp.outEdge2 = EdgeNumbers.EDGE4;
                }
            }

            // Local corners to world space: rotate first, then translate.
            c[0].v = pos + Rot * c[0].v;
            c[1].v = pos + Rot * c[1].v;
        }
        #endregion
        #region Collide
        // PUBLIC Collision Collide method
        public int Collide(ref Contact[] contacts, RigidBody bodyA, RigidBody bodyB)
        {
            // scale is the full size, so halving gives half extents.
            Vector2 hA = 0.5f * bodyA.scale;
            Vector2 hB = 0.5f * bodyB.scale;

            Vector2 posA = bodyA.position;
            Vector2 posB = bodyB.position;

            //Rotation Matrices
            Mat22 RotA = new Mat22(bodyA.rotation); // Our rotation
            Mat22 RotB = new Mat22(bodyB.rotation); // Other's rotation

            Mat22 RotAT = RotA.Transpose(); // Rotation Transposes
            Mat22 RotBT = RotB.Transpose(); // Rotation Transposes

            // Compute the vector difference between the two bodies
            Vector2 diff = posB - posA;
            // get the vector difference in our bodies local space
            Vector2 localDiff = RotAT * diff;

            // get the vector difference in other bodies local space
            Vector2 localDiffB = RotBT * diff;

            // Truncate the rotation of our body with the other body using transpose and absolute
            Mat22 Rot = RotAT * RotB;
            // RotAbs * hB is B's half extent projected onto A's axes. Example: A unrotated, B at
            // 90 degrees, hB (2,1) gives (1,2).
            Mat22 RotAbs = MathPhysics.Abs(Rot);
            // Take the absolute and transpose of that abs
            Mat22 RotAbsT = RotAbs.Transpose();

            // compute vector from rotations in A
            Vector2 rA = MathPhysics.Abs(localDiff) - hA - RotAbs * hB;

            // A positive gap on either of A's axes is a separating axis, so there is no contact.
            // Example: localDiff (5,0), hA (1,1), projected hB (1,2) gives rA.X = 3.
            if (rA.X > 0.0f || rA.Y > 0.0f)
            {
                return 0;
            }

            // compute vector from rotations in B
            Vector2 rB = MathPhysics.Abs(localDiffB) - RotAbsT * hA - hB;

            if (rB.X > 0.0f || rB.Y > 0.0f)
            {
                return 0;
            }

            // start with the x axis of face A
            Axis axis = Axis.FACE_A_X;
            // find out which face has no separating axis
            float mySeparation = rA.X;
            // Both separations are now <= 0. Start from A's x face, with the normal pointing from
            // A toward B.
            Vector2 normal = localDiff.X > 0.0f ? RotA.col1 : -RotA.col1;

            // A later axis replaces the current one only if its separation is clearly larger, so
            // near-equal separations do not swap faces. Example: mySeparation -1 and hA.Y 2 give a
            // threshold of -0.95 + 0.02 = -0.93.
            const float relativeTol = 0.95f;
            const float absoluteTol = 0.01f;

            // see if we have a FACE_A_Y axis
            if (rA.Y > relativeTol * mySeparation + absoluteTol * hA.Y)
            {
                axis = Axis.FACE_A_Y;
                mySeparation = rA.Y;
                normal = localDiff.Y > 0.0f ? RotA.col2 : -RotA.col2;
            }

            // see if we have a FACE_B_X axis
            if (rB.X > relativeTol * mySeparation + absoluteTol * hB.X)
            {
                axis = Axis.FACE_B_X;
                mySeparation = rB.X;
                normal = localDiffB.X > 0.0f ? RotB.col1 : -RotB.col1;
            }

            // see if we have a FACE_B_Y axis
            if (rB.Y > relativeTol * mySeparation + absoluteTol * hB.Y)
            {
                axis = Axis.FACE_B_Y;
                mySeparation = rB.Y;
                normal = localDiffB.Y > 0.0f ? RotB.col2 : -RotB.col2;
            }

            // prepare for clipping
            Vector2 frontNormal = new Vector2();
            Vector2 sideNormal = new Vector2();

            float frontOffset = 0.0f, sideOffset1 = 0.0f, sideOffset2 = 0.0f;

            EdgeNumbers sideEdge1 = EdgeNumbers.NO_EDGE;
            EdgeNumbers sideEdge2 = EdgeNumbers.NO_EDGE;

            float side;

            // The chosen face is the reference. frontOffset places its plane, and the two side
            // planes bound its width. normal always points from A to B, so B faces negate it to
            // face A.
            switch (axis)
            {
                ////  FACE_A Cases
                case Axis.FACE_A_X:
                    // Set the front side normal to be the normal of the collision
                    frontNormal = normal;
                    // Find the front offset of the normal facing out by
                    // using the dot product of it with pos and adding the half scale of the reference face
                    frontOffset = MathPhysics.Dot(posA, frontNormal) + hA.X;
                    // Set the side normal facing directly
                    sideNormal = RotA.col2;
                    // find the offset of the normal
                    side = MathPhysics.Dot(posA, sideNormal);
                    // take the side and give it a negative
                    sideOffset1 = -side + hA.Y;
                    // take the side and give it a positive
                    sideOffset2 = side + hA.Y;
                    // set the edges being hit
                    sideEdge1 = EdgeNumbers.EDGE3;
                    // sideEdge1 and sideEdge2 are the ids recorded on points cut by the first and second
                    // side plane.
                    sideEdge2 = EdgeNumbers.EDGE1;
                    
                    // Compute which edge of face B is the incident
                    ComputeIncidentEdge(ref incidentEdge, ref hB, ref posB, ref RotB, ref frontNormal);

                    break;


                case Axis.FACE_A_Y:
                    // Set the front side normal to be the normal of the collision
                    frontNormal = normal;
                    // Find the front offset of the normal facing out by
                    // using the dot product of it with pos and adding the half scale of the reference face
                    frontOffset = MathPhysics.Dot(posA, frontNormal) + hA.Y;
                    // Set the side normal facing directly
                    sideNormal = RotA.col1;
                    // find the offset of the normal
                    side = MathPhysics.Dot(posA, sideNormal);
                    // take the side and give it a negative
                    sideOffset1 = -side + hA.X;
                    // take the side and give it a positive
                    sideOffset2 = side + hA.X;
                    // set the edges being hit
                    sideEdge1 = EdgeNumbers.EDGE2;
                    sideEdge2 = EdgeNumbers.EDGE4;

                    // Compute which edge of face B is the incident
                    ComputeIncidentEdge(ref incidentEdge, ref hB, ref posB, ref RotB, ref frontNormal);

                    break;

                ////  FACE_B Cases

                case Axis.FACE_B_X:
                    // Front side normal is facing out of face B
                    frontNormal = -normal;
                    // Find the front offset of the normal facing out by
                    // using the dot product of it with pos and adding the half scale of the reference face
                    frontOffset = MathPhysics.Dot(posB, frontNormal) + hB.X;
                    // Set the side normal facing face A
                    sideNormal = RotB.col2;
                    // find the offset of the normal
                    side = MathPhysics.Dot(posB, sideNormal);
                    // take the side and give it a negative
                    sideOffset1 = -side + hB.Y;
                    // take the side and give it a positive
                    sideOffset2 = side + hB.Y;
                    // set the edges being hit
                    sideEdge1 = EdgeNumbers.EDGE3;
                    sideEdge2 = EdgeNumbers.EDGE1;

                    // Compute which edge of face A is the incident
                    ComputeIncidentEdge(ref incidentEdge, ref hA, ref posA, ref RotA, ref frontNormal);

                    break;


                case Axis.FACE_B_Y:

                    // Front side normal is facing out of face B
                    frontNormal = -normal;
                    // Find the front offset of the normal facing out by
                    // using the dot product of it with pos and adding the half scale of the reference face
                    frontOffset = MathPhysics.Dot(posB, frontNormal) + hB.Y;
                    // Set the side normal facing face A
                    sideNormal = RotB.col1;
                    // find the offset of the normal
                    side = MathPhysics.Dot(posB, sideNormal);
                    // take the side and give it a negative
                    sideOffset1 = -side + hB.X;
                    // take the side and give it a positive
                    sideOffset2 = side + hB.X;
                    // set the edges being hit
                    sideEdge1 = EdgeNumbers.EDGE2;
                    sideEdge2 = EdgeNumbers.EDGE4;

                    // Compute which edge of face A is the incident
                    ComputeIncidentEdge(ref incidentEdge, ref hA, ref posA, ref RotA, ref frontNormal);

                    break;
            }

            // Clip the segment from the incidentEdge against the orthognal lines
            // Store the number of clipped vertices in np
            int np = ClipSegmentToLine(ref clipPoints1, incidentEdge, -sideNormal, sideOffset1, sideEdge1);

            // If its less than 2 (Invalid)
            if (np < 2)
            {
                // Fewer than two points means the incident edge lies mostly beyond a side plane,
                // so no contact is reported.
                return 0;
            }

            np = ClipSegmentToLine(ref clipPoints2, clipPoints1, sideNormal, sideOffset2, sideEdge2);

            // If its less than 2 (Invalid)
            if (np < 2)
            {
                return 0;
            }

            // At most two contacts, so the contacts array needs room for 2. Only points on or
            // behind the reference face count.
            int numContacts = 0;
            for (int i = 0; i < 2; ++i)
            {
                float tmpSeparation = MathPhysics.Dot(frontNormal, clipPoints2[i].v) - frontOffset;
                if (tmpSeparation <= 0.0f)
                {
                    contacts[numContacts].separation = tmpSeparation;
                    contacts[numContacts].normal = normal;
                    // Moves the point onto the reference face. Example: separation -0.2 shifts it
                    // 0.2 along frontNormal.
                    contacts[numContacts].position = clipPoints2[i].v - tmpSeparation * frontNormal;
                    contacts[numContacts].feature = clipPoints2[i].fp;
                    // Features found with B as reference are swapped back to A/B order.
                    if (axis == Axis.FACE_B_X || axis == Axis.FACE_B_Y) { Flip(ref contacts[numContacts].feature); }

                    ++numContacts;
                }
            }

            return numContacts;
        }
        #endregion

        // Local Collision Class Variables
        private ClipVertex[] incidentEdge = new ClipVertex[2];
        /// <summary>
        /// Two-vertex scratch buffers reused by every Collide call. The first clip writes
        /// clipPoints1, and the second reads it into clipPoints2.
        /// </summary>
        private ClipVertex[] clipPoints1 = new ClipVertex[2];
        private ClipVertex[] clipPoints2 = new ClipVertex[2];
    }
}
