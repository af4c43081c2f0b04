// Stand-in for the maker's geometry library (AC.Shared.Geometry): vectors, matrices, coordinate systems.
using System;
using System.Globalization;

namespace AC.Shared.Geometry
{
    /// <summary>A 3D point or direction; * is the cross product and % the dot product.</summary>
    public struct Vector3
    {
        public double X, Y, Z;

        public Vector3(double x, double y, double z) { X = x; Y = y; Z = z; }

        public static readonly Vector3 Zero = new Vector3(0, 0, 0);
        public static readonly Vector3 XAxis = new Vector3(1, 0, 0);
        public static readonly Vector3 YAxis = new Vector3(0, 1, 0);
        public static readonly Vector3 ZAxis = new Vector3(0, 0, 1);

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static Vector3 operator -(Vector3 a) { return new Vector3(-a.X, -a.Y, -a.Z); }
        public static Vector3 operator *(double s, Vector3 a) { return new Vector3(s * a.X, s * a.Y, s * a.Z); }
        public static Vector3 operator *(Vector3 a, double s) { return s * a; }
        public static Vector3 operator *(Vector3 a, Vector3 b) { return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X); }
        public static double operator %(Vector3 a, Vector3 b) { return a.X * b.X + a.Y * b.Y + a.Z * b.Z; }

        public double LengthSquared() { return this % this; }
        public double Length() { return Math.Sqrt(LengthSquared()); }

        /// <summary>Unit vector in the same direction (the zero vector stays zero).</summary>
        public Vector3 GetNormalizedCopy()
        {
            double l = Length();
            return l > 0 ? (1 / l) * this : this;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0:R} {1:R} {2:R}", X, Y, Z);
        }

        public static Vector3 Parse(string s)
        {
            var p = s.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            return new Vector3(double.Parse(p[0], CultureInfo.InvariantCulture), double.Parse(p[1], CultureInfo.InvariantCulture), double.Parse(p[2], CultureInfo.InvariantCulture));
        }
    }

    /// <summary>3x3 matrix (rotation/scale part of a transform), row-major.</summary>
    public struct Matrix3
    {
        public double M11, M12, M13, M21, M22, M23, M31, M32, M33;

        /// <summary>Matrix whose columns are the given vectors.</summary>
        public static Matrix3 FromColumns(Vector3 c1, Vector3 c2, Vector3 c3)
        {
            return new Matrix3 { M11 = c1.X, M21 = c1.Y, M31 = c1.Z, M12 = c2.X, M22 = c2.Y, M32 = c2.Z, M13 = c3.X, M23 = c3.Y, M33 = c3.Z };
        }

        public static Matrix3 Identity { get { return FromColumns(Vector3.XAxis, Vector3.YAxis, Vector3.ZAxis); } }

        public Vector3 Row(int i) { return i == 0 ? new Vector3(M11, M12, M13) : i == 1 ? new Vector3(M21, M22, M23) : new Vector3(M31, M32, M33); }
        public Vector3 Column(int i) { return i == 0 ? new Vector3(M11, M21, M31) : i == 1 ? new Vector3(M12, M22, M32) : new Vector3(M13, M23, M33); }

        public double Determinant() { return Row(0) % (Row(1) * Row(2)); }

        public static Vector3 operator *(Matrix3 m, Vector3 v) { return new Vector3(m.Row(0) % v, m.Row(1) % v, m.Row(2) % v); }

        public static Matrix3 operator *(Matrix3 a, Matrix3 b) { return FromColumns(a * b.Column(0), a * b.Column(1), a * b.Column(2)); }

        public Matrix3 Transpose() { return FromColumns(Row(0), Row(1), Row(2)); }

        /// <summary>Inverse by cofactors; false (and zero matrix) when singular.</summary>
        public bool GetInverse(out Matrix3 inverse)
        {
            double det = Determinant();
            inverse = new Matrix3();
            if (Math.Abs(det) < 1e-300) return false;
            Vector3 r0 = Row(0), r1 = Row(1), r2 = Row(2);
            // Columns of the inverse are the cross products of the rows divided by the determinant.
            inverse = FromColumns((1 / det) * (r1 * r2), (1 / det) * (r2 * r0), (1 / det) * (r0 * r1));
            return true;
        }
    }

    /// <summary>Affine 4x4 transform: the Matrix3 part then the translation (bottom row 0 0 0 1).</summary>
    public struct Matrix4
    {
        public Matrix3 Matrix3;
        public Vector3 Translation;

        public Matrix4(Matrix3 m, Vector3 t) { Matrix3 = m; Translation = t; }

        public static Matrix4 Identity { get { return new Matrix4(Matrix3.Identity, Vector3.Zero); } }

        /// <summary>Transforms a point (translation included).</summary>
        public static Vector3 operator *(Matrix4 m, Vector3 p) { return m.Matrix3 * p + m.Translation; }

        public static Matrix4 operator *(Matrix4 a, Matrix4 b) { return new Matrix4(a.Matrix3 * b.Matrix3, a * b.Translation); }

        /// <summary>Inverse of an affine transform; false when singular.</summary>
        public bool GetInverseAffine(out Matrix4 inverse)
        {
            Matrix3 mi;
            bool ok = Matrix3.GetInverse(out mi);
            inverse = new Matrix4(mi, -(mi * Translation));
            return ok;
        }

        /// <summary>Full inverse; every Matrix4 here has the affine bottom row, so it is the affine inverse.</summary>
        public bool GetInverse(out Matrix4 inverse) { return GetInverseAffine(out inverse); }
    }

    /// <summary>A frame: origin and three axes; local coordinates map to Origin + x*AxisX + y*AxisY + z*AxisZ.</summary>
    public class CoordinateSystem
    {
        public CoordinateSystem() : this(Vector3.XAxis, Vector3.YAxis, Vector3.ZAxis, Vector3.Zero) { }

        public CoordinateSystem(Vector3 xAxis, Vector3 yAxis, Vector3 zAxis, Vector3 origin)
        {
            AxisX = xAxis; AxisY = yAxis; AxisZ = zAxis; Origin = origin;
        }

        public CoordinateSystem(CoordinateSystem other) : this(other.AxisX, other.AxisY, other.AxisZ, other.Origin) { }

        public Vector3 Origin { get; set; }
        public Vector3 AxisX { get; set; }
        public Vector3 AxisY { get; set; }
        public Vector3 AxisZ { get; set; }

        public Vector3 PositionLocalToGlobal(Vector3 p) { return (Matrix4)this * p; }

        /// <summary>The local-to-global transform of this frame.</summary>
        public static implicit operator Matrix4(CoordinateSystem cs)
        {
            return new Matrix4(Matrix3.FromColumns(cs.AxisX, cs.AxisY, cs.AxisZ), cs.Origin);
        }
    }
}
