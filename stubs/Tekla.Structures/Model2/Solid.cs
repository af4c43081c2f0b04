// Stand-in for the host's solids (Tekla.Structures.Model.Solid and the Tekla.Structures.Solid face/loop/vertex enumerators): closed planar polyhedra.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Tekla.Structures.Geometry3d;
using TSSolid = Tekla.Structures.Solid;

namespace Tekla.Structures.Model
{
    public class Solid
    {
        public enum SolidCreationTypeEnum
        {
            RAW,
            FITTED,
            NORMAL,
            HIGH_ACCURACY,
            PLANECUTTED,
            NORMAL_WITHOUT_EDGECHAMFERS
        }

        internal readonly List<TSSolid.Face> Faces = new List<TSSolid.Face>();

        /// <summary>
        /// Builds the solid from shared vertices and faces given as loops of vertex indices (first loop outer),
        /// each counter-clockwise seen from outside; the enumerators hand them out clockwise, the outward normal beside.
        /// </summary>
        internal Solid(IList<Point> vertices, IEnumerable<int[][]> faces)
        {
            foreach (int[][] loops in faces)
            {
                Vector n = Newell(loops[0].Select(i => vertices[i]).ToList());
                Faces.Add(new TSSolid.Face(n, loops.Select(l => new TSSolid.Loop(l.Reverse().Select(i => vertices[i]).ToList())).ToList()));
            }
        }

        Solid()
        {
        }

        /// <summary>This solid (global) in the current work plane; shared corners stay shared.</summary>
        internal Solid ToCurrent()
        {
            var map = new Dictionary<Point, Point>();
            Func<Point, Point> m = p => { Point q; if (!map.TryGetValue(p, out q)) map[p] = q = WorkPlaneHandler.ToCurrent(p); return q; };
            var solid = new Solid();
            foreach (TSSolid.Face f in Faces)
                solid.Faces.Add(new TSSolid.Face(WorkPlaneHandler.DirToCurrent(f.Normal), f.Loops.Select(l => new TSSolid.Loop(l.Vertices.Select(m).ToList())).ToList()));
            return solid;
        }

        internal static Vector Newell(IList<Point> p)
        {
            var n = new Vector();
            for (int i = 0; i < p.Count; i++)
            {
                Point a = p[i], b = p[(i + 1) % p.Count];
                n.X += (a.Y - b.Y) * (a.Z + b.Z);
                n.Y += (a.Z - b.Z) * (a.X + b.X);
                n.Z += (a.X - b.X) * (a.Y + b.Y);
            }
            return n.GetNormal();
        }

        public TSSolid.FaceEnumerator GetFaceEnumerator()
        {
            return new TSSolid.FaceEnumerator(Faces);
        }

        public ArrayList Intersect(LineSegment segment)
        {
            return Intersect(segment.Point1, segment.Point2);
        }

        /// <summary>Points where the segment crosses the faces, ordered from p1 to p2 (a point on an edge counts once).</summary>
        public ArrayList Intersect(Point p1, Point p2)
        {
            var d = new Vector(p2 - p1);
            double length = d.GetLength();
            var hits = new List<double>();
            foreach (TSSolid.Face face in Faces)
            {
                Point o = face.Loops[0].Vertices[0];
                double den = face.Normal.Dot(d);
                if (Math.Abs(den) < 1e-12 * length)
                    continue;
                double t = face.Normal.Dot(new Vector(o - p1)) / den;
                if (t < -1e-9 || t > 1 + 1e-9)
                    continue;
                Point x = p1 + t * d;
                if (face.Contains(x))
                    hits.Add(t);
            }
            hits.Sort();
            var result = new ArrayList();
            double last = double.NegativeInfinity;
            foreach (double t in hits)
            {
                if ((t - last) * length > 1e-6)
                    result.Add(p1 + t * d);
                last = t;
            }
            return result;
        }
    }
}

namespace Tekla.Structures.Solid
{
    public class Face
    {
        public Vector Normal { get; private set; }
        internal readonly List<Loop> Loops;

        internal Face(Vector normal, List<Loop> loops)
        {
            Normal = normal;
            Loops = loops;
        }

        public LoopEnumerator GetLoopEnumerator()
        {
            return new LoopEnumerator(Loops);
        }

        /// <summary>Even-odd test of a point in the face's plane over all its loops, in the plane's dominant projection.</summary>
        internal bool Contains(Point p)
        {
            double ax = Math.Abs(Normal.X), ay = Math.Abs(Normal.Y), az = Math.Abs(Normal.Z);
            Func<Point, double> u, v;
            if (az >= ax && az >= ay) { u = q => q.X; v = q => q.Y; }
            else if (ay >= ax) { u = q => q.Z; v = q => q.X; }
            else { u = q => q.Y; v = q => q.Z; }
            bool inside = false;
            foreach (Loop loop in Loops)
            {
                List<Point> l = loop.Vertices;
                for (int i = 0, j = l.Count - 1; i < l.Count; j = i++)
                {
                    double ui = u(l[i]), vi = v(l[i]), uj = u(l[j]), vj = v(l[j]);
                    if (OnEdge(u(p), v(p), ui, vi, uj, vj))
                        return true;
                    if ((vi > v(p)) != (vj > v(p)) && u(p) < (uj - ui) * (v(p) - vi) / (vj - vi) + ui)
                        inside = !inside;
                }
            }
            return inside;
        }

        static bool OnEdge(double pu, double pv, double au, double av, double bu, double bv)
        {
            double du = bu - au, dv = bv - av, l2 = du * du + dv * dv;
            if (l2 == 0.0)
                return false;
            double t = ((pu - au) * du + (pv - av) * dv) / l2;
            if (t < 0 || t > 1)
                return false;
            double eu = au + t * du - pu, ev = av + t * dv - pv;
            return eu * eu + ev * ev < 1e-12;
        }
    }

    public class Loop
    {
        internal readonly List<Point> Vertices;

        internal Loop(List<Point> vertices)
        {
            Vertices = vertices;
        }

        public VertexEnumerator GetVertexEnumerator()
        {
            return new VertexEnumerator(Vertices);
        }
    }

    public class SolidEnumerator<T> : IEnumerator
    {
        readonly IList<T> mItems;
        int mIndex = -1;

        internal SolidEnumerator(IList<T> items)
        {
            mItems = items;
        }

        public T Current
        {
            get { return mItems[mIndex]; }
        }

        object IEnumerator.Current
        {
            get { return Current; }
        }

        public bool MoveNext()
        {
            return ++mIndex < mItems.Count;
        }

        public void Reset()
        {
            mIndex = -1;
        }
    }

    public class FaceEnumerator : SolidEnumerator<Face>
    {
        internal FaceEnumerator(IList<Face> faces) : base(faces) { }
    }

    public class LoopEnumerator : SolidEnumerator<Loop>
    {
        internal LoopEnumerator(IList<Loop> loops) : base(loops) { }
    }

    public class VertexEnumerator : SolidEnumerator<Point>
    {
        internal VertexEnumerator(IList<Point> vertices) : base(vertices) { }
    }
}
