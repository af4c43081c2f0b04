// Stand-in for the host's Tekla.Structures.Geometry3d lines, planes, distances and projections (plain 3D math).
using System;
using System.Collections.Generic;

namespace Tekla.Structures.Geometry3d
{
    public class Line
    {
        public Point Origin;
        public Vector Direction;

        public Line(Point p1, Point p2)
        {
            Origin = new Point(p1);
            Direction = new Vector(p2 - p1);
        }

        public Line(Point origin, Vector direction)
        {
            Origin = new Point(origin);
            Direction = new Vector(direction);
        }
    }

    public class LineSegment
    {
        public Point Point1;
        public Point Point2;

        public LineSegment(Point p1, Point p2)
        {
            Point1 = p1;
            Point2 = p2;
        }
    }

    public class GeometricPlane
    {
        public Point Origin;
        public Vector Normal;

        public GeometricPlane(Point origin, Vector normal)
        {
            Origin = origin;
            Normal = normal;
        }
    }

    public static class Projection
    {
        public static Point PointToLine(Point point, Line line)
        {
            Vector d = line.Direction.GetNormal();
            return line.Origin + d * d.Dot(new Vector(point - line.Origin));
        }
    }

    public static class Distance
    {
        const double Epsilon = 1e-6;

        public static double PointToPoint(Point a, Point b)
        {
            return new Vector(a - b).GetLength();
        }

        /// <summary>Distance to the nearest point of the segment; 0 within a millionth of a millimetre.</summary>
        public static double PointToLineSegment(Point point, LineSegment segment)
        {
            Vector d = new Vector(segment.Point2 - segment.Point1);
            double l2 = d.Dot(d);
            double t = l2 == 0.0 ? 0.0 : Math.Max(0.0, Math.Min(1.0, d.Dot(new Vector(point - segment.Point1)) / l2));
            double dist = PointToPoint(point, segment.Point1 + t * d);
            return dist < Epsilon ? 0.0 : dist;
        }
    }

    public static class Parallel
    {
        public static bool LineToPlane(Line line, GeometricPlane plane)
        {
            return Math.Abs(line.Direction.GetNormal().Dot(plane.Normal.GetNormal())) < 1e-9;
        }
    }

    /// <summary>Point list (named by the callers' aliases).</summary>
    public class PointList : List<Point>
    {
    }

    /// <summary>Polycurve (named by the callers' aliases).</summary>
    public class Polycurve
    {
    }

    /// <summary>Maps points between global coordinates and a coordinate system's local ones (orthonormalised axes).</summary>
    internal class Frame
    {
        readonly Point mOrigin;
        readonly Vector mX, mY, mZ;

        internal Frame(CoordinateSystem cs)
        {
            mOrigin = new Point(cs.Origin);
            mX = cs.AxisX.GetNormal();
            mZ = cs.AxisX.Cross(cs.AxisY).GetNormal();
            mY = mZ.Cross(mX);
        }

        internal Point ToLocal(Point p)
        {
            var d = new Vector(p - mOrigin);
            return new Point(d.Dot(mX), d.Dot(mY), d.Dot(mZ));
        }

        internal Point ToGlobal(Point p)
        {
            return mOrigin + p.X * mX + p.Y * mY + p.Z * mZ;
        }

        internal Vector DirToLocal(Vector v)
        {
            return new Vector(v.Dot(mX), v.Dot(mY), v.Dot(mZ));
        }
    }
}
