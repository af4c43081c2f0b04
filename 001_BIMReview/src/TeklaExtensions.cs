/*
 * Adds small vector helpers on Tekla geometry types, plus a part comparer that treats two parts as
 * equal when their identifier IDs match, ignoring GUIDs.
 */
using System;
using System.Collections.Generic;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;

namespace BIMReview
{
    static class TeklaExtensions
    {

        internal static Vector AxisZ(this CoordinateSystem coords)
        {
            // AxisX (1,0,0) and AxisY (0,1,0) give (0,0,1); the cross product is normalized to
            // unit length.
            return coords.AxisX.Cross(coords.AxisY).GetNormal();
        }

        internal static Vector ToVector(this Point point)
        {
            return new Vector(point);
        }

        internal static double LengthSquared(this Vector vector)
        {
            // Skips the square root: (3,4,0) gives 25, while Length gives 5.
            return vector.X * vector.X + vector.Y * vector.Y + vector.Z * vector.Z;
        }

        internal static double Length(this Vector vector)
        {
            return Math.Sqrt(vector.X * vector.X + vector.Y * vector.Y + vector.Z * vector.Z);
        }
    }

    class PartComparer : IEqualityComparer<Part>
    {
        public int GetHashCode(Part part)
        {
            return part.Identifier.ID;
        }

        public bool Equals(Part a, Part b)
        {
            return a.Identifier.ID == b.Identifier.ID;
        }
    }
}
