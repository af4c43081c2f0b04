// Stand-in for the host's Tekla.Structures.Geometry3d points and vectors (plain 3D math).
using System;

namespace Tekla.Structures.Geometry3d
{
    public class Point
    {
        public double X;
        public double Y;
        public double Z;

        public Point()
        {
        }

        public Point(double x, double y, double z = 0.0)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public Point(Point point)
        {
            X = point.X;
            Y = point.Y;
            Z = point.Z;
        }

        public static Point operator +(Point a, Point b) { return new Point(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static Point operator -(Point a, Point b) { return new Point(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static Point operator *(double d, Point a) { return new Point(d * a.X, d * a.Y, d * a.Z); }
        public static Point operator *(Point a, double d) { return d * a; }

        public override bool Equals(object obj)
        {
            var p = obj as Point;
            return p != null && p.X == X && p.Y == Y && p.Z == Z;
        }

        // + 0.0 turns -0.0 into 0.0 so that equal points hash alike.
        public override int GetHashCode()
        {
            return ((X + 0.0).GetHashCode() * 397 ^ (Y + 0.0).GetHashCode()) * 397 ^ (Z + 0.0).GetHashCode();
        }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:0.000}, {1:0.000}, {2:0.000})", X, Y, Z);
        }
    }

    public class Vector : Point
    {
        public Vector()
        {
        }

        public Vector(double x, double y, double z)
            : base(x, y, z)
        {
        }

        public Vector(Point point)
            : base(point)
        {
        }

        public static Vector operator *(double d, Vector a) { return new Vector(d * a.X, d * a.Y, d * a.Z); }
        public static Vector operator *(Vector a, double d) { return d * a; }

        public double GetLength()
        {
            return Math.Sqrt(X * X + Y * Y + Z * Z);
        }

        public static Vector Cross(Vector a, Vector b)
        {
            return new Vector(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        public Vector Cross(Vector b) { return Cross(this, b); }

        public static double Dot(Vector a, Vector b) { return a.X * b.X + a.Y * b.Y + a.Z * b.Z; }

        public double Dot(Vector b) { return Dot(this, b); }

        public Vector GetNormal()
        {
            double l = GetLength();
            return l == 0.0 ? new Vector(this) : new Vector(X / l, Y / l, Z / l);
        }

        /// <summary>Scales this vector to unit length in place; returns the new length.</summary>
        public double Normalize()
        {
            double l = GetLength();
            if (l == 0.0) return 0.0;
            X /= l; Y /= l; Z /= l;
            return 1.0;
        }
    }

    public class CoordinateSystem
    {
        public Point Origin = new Point();
        public Vector AxisX = new Vector(1, 0, 0);
        public Vector AxisY = new Vector(0, 1, 0);

        public CoordinateSystem()
        {
        }

        public CoordinateSystem(Point origin, Vector axisX, Vector axisY)
        {
            Origin = origin;
            AxisX = axisX;
            AxisY = axisY;
        }
    }
}
