// Stand-in for the maker's solid operations (AC.Shared.Geometry.SolidModel): building from polygons, sweeping, drilling (BSP subtraction).
using System;
using System.Collections.Generic;
using System.Linq;

namespace AC.Shared.Geometry.SolidModel
{
    /// <summary>Builds solids from polygon faces; each face is a list of loops counter-clockwise about its outward normal (holes clockwise).</summary>
    internal static class SolidBuilder
    {
        internal static Vector3 Normal(List<Vector3> loop)
        {
            var n = Vector3.Zero;
            for (int i = 0; i < loop.Count; i++) n = n + loop[i] * loop[(i + 1) % loop.Count];
            return n;
        }

        internal static Lump Lump(IEnumerable<List<List<Vector3>>> faces)
        {
            var vertices = new Dictionary<string, Vertex>();
            var open = new Dictionary<Tuple<Vertex, Vertex>, Edge>();
            var result = new List<Face>();
            foreach (var loops in faces)
            {
                var acLoops = new List<Loop>();
                foreach (var polygon in loops)
                {
                    var vs = new List<Vertex>();
                    foreach (var p in polygon)
                    {
                        string key = string.Format("{0:F5} {1:F5} {2:F5}", p.X, p.Y, p.Z);
                        Vertex v;
                        if (!vertices.TryGetValue(key, out v)) vertices[key] = v = new Vertex(p);
                        if (vs.Count == 0 || vs[vs.Count - 1] != v) vs.Add(v);
                    }
                    if (vs.Count > 1 && vs[0] == vs[vs.Count - 1]) vs.RemoveAt(vs.Count - 1);
                    if (vs.Count < 3) continue;
                    var loop = new Loop();
                    for (int i = 0; i < vs.Count; i++)
                    {
                        Vertex a = vs[i], b = vs[(i + 1) % vs.Count];
                        Edge e;
                        if (open.TryGetValue(Tuple.Create(b, a), out e))
                        {
                            open.Remove(Tuple.Create(b, a));
                            loop.AddCoedge(e, Coedge.Direction.Backward);
                        }
                        else
                        {
                            open[Tuple.Create(a, b)] = e = new Edge(a, b);
                            loop.AddCoedge(e, Coedge.Direction.Forward);
                        }
                    }
                    acLoops.Add(loop);
                }
                if (acLoops.Count > 0)
                    result.Add(new Face(new Plane(loops[0][0], Normal(loops[0])), acLoops.ToArray()));
            }
            return new Lump(new Shell(result.ToArray()));
        }

        /// <summary>Prism: the loops (counter-clockwise about path, holes clockwise) swept along path.</summary>
        internal static Lump Prism(List<List<Vector3>> loops, Vector3 path)
        {
            var faces = new List<List<List<Vector3>>>
            {
                loops.Select(l => Enumerable.Reverse(l).ToList()).ToList(),
                loops.Select(l => l.Select(p => p + path).ToList()).ToList(),
            };
            foreach (var l in loops)
                for (int i = 0; i < l.Count; i++)
                {
                    Vector3 a = l[i], b = l[(i + 1) % l.Count];
                    faces.Add(new List<List<Vector3>> { new List<Vector3> { a, b, b + path, a + path } });
                }
            return Lump(faces);
        }

        /// <summary>Loft through rings of equal point count, each counter-clockwise about the direction from the first ring to the last.</summary>
        internal static Lump Loft(List<List<Vector3>> rings)
        {
            var faces = new List<List<List<Vector3>>>
            {
                new List<List<Vector3>> { Enumerable.Reverse(rings[0]).ToList() },
                new List<List<Vector3>> { rings[rings.Count - 1] },
            };
            for (int k = 0; k + 1 < rings.Count; k++)
                for (int i = 0; i < rings[k].Count; i++)
                {
                    int j = (i + 1) % rings[k].Count;
                    faces.Add(new List<List<Vector3>> { new List<Vector3> { rings[k][i], rings[k][j], rings[k + 1][j], rings[k + 1][i] } });
                }
            return Lump(faces);
        }

        /// <summary>Circle (or regular polygon of count corners) about centre, counter-clockwise about u*v.</summary>
        internal static List<Vector3> Ring(Vector3 centre, Vector3 u, Vector3 v, double radius, int count)
        {
            return Enumerable.Range(0, count).Select(i => centre + radius * (Math.Cos(2 * Math.PI * i / count) * u + Math.Sin(2 * Math.PI * i / count) * v)).ToList();
        }

        internal static Vector3 Perpendicular(Vector3 d)
        {
            var u = Vector3.XAxis * d;
            if (u.LengthSquared() < 0.2 * d.LengthSquared()) u = Vector3.YAxis * d;
            return u.GetNormalizedCopy();
        }
    }

    public static class Sweep
    {
        /// <summary>Sweeps a planar face (arcs faceted) along path; false when the face or path is degenerate.</summary>
        public static bool SweepFace(Face face, Vector3 path, out BrepSolid solid)
        {
            solid = null;
            var loops = face.LoopList.Select(l => l.Polygon()).Where(p => p.Count >= 3).ToList();
            if (loops.Count == 0 || path.LengthSquared() < 1e-12) return false;
            for (int i = 0; i < loops.Count; i++)
                if ((SolidBuilder.Normal(loops[i]) % path > 0) != (i == 0)) loops[i].Reverse();
            solid = new BrepSolid(SolidBuilder.Prism(loops, path));
            return true;
        }
    }

    public static class Drill
    {
        public class Hole
        {
            public enum HoleShape { Circle, Square }

            public Hole(HoleShape shape, Vector3 position, Vector3 axis, double radius)
            {
                Shape = shape; Position = position; Axis = axis; Radius = radius;
            }

            public HoleShape Shape { get; set; }
            public Vector3 Position { get; set; }
            public Vector3 Axis { get; set; }
            public double Radius { get; set; }
            /// <summary>Full length of the slot centre line (square: full side), centred on the position.</summary>
            public Vector3 SlotVector { get; set; }
        }

        /// <summary>
        /// Removes a hole from entry.Position to exit.Position. A plain round hole tapers from entry.Radius to exit.Radius;
        /// a slot or square hole keeps the entry's section. With throughAll the hole runs through the whole solid.
        /// </summary>
        public static void DrillHole(BrepSolid solid, Hole entry, Hole exit, bool throughAll)
        {
            Vector3 d = exit.Position - entry.Position;
            if (d.LengthSquared() < 1e-12) d = entry.Axis;
            d = d.GetNormalizedCopy();
            if (d.LengthSquared() == 0) return;
            double length = (exit.Position - entry.Position) % d;
            double extra = throughAll ? 1e6 : 0.1;
            Vector3 start = entry.Position - extra * d, end = exit.Position + extra * d;
            Vector3 slot = entry.SlotVector - (entry.SlotVector % d) * d;
            Vector3 u = slot.LengthSquared() > 1e-12 ? slot.GetNormalizedCopy() : SolidBuilder.Perpendicular(d), v = d * u;
            double half = 0.5 * slot.Length();
            List<Vector3> s1, s2;
            if (entry.Shape == Hole.HoleShape.Square)
            {
                double a = half > 0 ? half : entry.Radius, b = entry.Radius;
                s1 = new List<Vector3> { start + a * u - b * v, start + a * u + b * v, start - a * u + b * v, start - a * u - b * v };
            }
            else if (half > 0)
            {
                s1 = new List<Vector3>();
                for (int i = 0; i <= 8; i++)
                {
                    double t = Math.PI * (i / 8.0 - 0.5);
                    s1.Add(start + (half + entry.Radius * Math.Cos(t)) * u + entry.Radius * Math.Sin(t) * v);
                }
                s1.AddRange(s1.Select(p => 2 * start - p).ToList());
            }
            else
            {
                double slope = length > 0 ? (exit.Radius - entry.Radius) / length : 0;
                s1 = SolidBuilder.Ring(start, u, v, entry.Radius - extra * slope, 16);
                s2 = SolidBuilder.Ring(end, u, v, exit.Radius + extra * slope, 16);
                Subtract(solid, SolidBuilder.Loft(new List<List<Vector3>> { s1, s2 }));
                return;
            }
            s2 = s1.Select(p => p + (end - start)).ToList();
            Subtract(solid, SolidBuilder.Loft(new List<List<Vector3>> { s1, s2 }));
        }

        static void Subtract(BrepSolid solid, Lump tool)
        {
            var toolPolygons = Csg.Polygons(tool);
            var box = Csg.Box(toolPolygons);
            for (int i = 0; i < solid.Lumps.Count; i++)
            {
                var polygons = Csg.Polygons(solid.Lumps[i]);
                if (!Csg.Overlap(box, Csg.Box(polygons))) continue;
                var result = Csg.Subtract(polygons, toolPolygons);
                solid.Lumps[i] = SolidBuilder.Lump(result.Select(p => new List<List<Vector3>> { p.Points }));
            }
        }
    }

    /// <summary>Constructive solid geometry on convex polygons with a BSP tree.</summary>
    internal static class Csg
    {
        const double Eps = 1e-5;

        internal class Poly
        {
            internal List<Vector3> Points;
            internal Vector3 N;
            internal double W;

            internal Poly(List<Vector3> points, Vector3 n, double w) { Points = points; N = n; W = w; }

            internal static Poly Of(List<Vector3> points)
            {
                var n = SolidBuilder.Normal(points);
                if (n.LengthSquared() < 1e-18) return null;
                n = n.GetNormalizedCopy();
                return new Poly(points, n, n % points[0]);
            }

            internal Poly Flipped() { return new Poly(Enumerable.Reverse(Points).ToList(), -N, -W); }
        }

        class Node
        {
            Vector3 mN;
            double mW;
            bool mHasPlane;
            Node mFront, mBack;
            List<Poly> mPolys = new List<Poly>();

            internal Node(List<Poly> polys) { Build(polys); }

            internal void Invert()
            {
                mPolys = mPolys.Select(p => p.Flipped()).ToList();
                mN = -mN; mW = -mW;
                if (mFront != null) mFront.Invert();
                if (mBack != null) mBack.Invert();
                var t = mFront; mFront = mBack; mBack = t;
            }

            internal List<Poly> Clip(List<Poly> polys)
            {
                if (!mHasPlane) return new List<Poly>(polys);
                var front = new List<Poly>();
                var back = new List<Poly>();
                foreach (var p in polys) Split(mN, mW, p, front, back, front, back);
                front = mFront != null ? mFront.Clip(front) : front;
                back = mBack != null ? mBack.Clip(back) : new List<Poly>();
                front.AddRange(back);
                return front;
            }

            internal void ClipTo(Node bsp)
            {
                mPolys = bsp.Clip(mPolys);
                if (mFront != null) mFront.ClipTo(bsp);
                if (mBack != null) mBack.ClipTo(bsp);
            }

            internal List<Poly> All()
            {
                var all = new List<Poly>(mPolys);
                if (mFront != null) all.AddRange(mFront.All());
                if (mBack != null) all.AddRange(mBack.All());
                return all;
            }

            internal void Build(List<Poly> polys)
            {
                if (polys.Count == 0) return;
                if (!mHasPlane) { mN = polys[0].N; mW = polys[0].W; mHasPlane = true; }
                var front = new List<Poly>();
                var back = new List<Poly>();
                foreach (var p in polys) Split(mN, mW, p, mPolys, mPolys, front, back);
                if (front.Count > 0) (mFront ?? (mFront = new Node(new List<Poly>()))).Build(front);
                if (back.Count > 0) (mBack ?? (mBack = new Node(new List<Poly>()))).Build(back);
            }
        }

        static void Split(Vector3 n, double w, Poly p, List<Poly> coFront, List<Poly> coBack, List<Poly> front, List<Poly> back)
        {
            int type = 0;
            var types = new int[p.Points.Count];
            for (int i = 0; i < types.Length; i++)
            {
                double t = n % p.Points[i] - w;
                types[i] = t < -Eps ? 2 : t > Eps ? 1 : 0;
                type |= types[i];
            }
            if (type == 0) (n % p.N > 0 ? coFront : coBack).Add(p);
            else if (type == 1) front.Add(p);
            else if (type == 2) back.Add(p);
            else
            {
                var f = new List<Vector3>();
                var b = new List<Vector3>();
                for (int i = 0; i < types.Length; i++)
                {
                    int j = (i + 1) % types.Length;
                    Vector3 vi = p.Points[i], vj = p.Points[j];
                    if (types[i] != 2) f.Add(vi);
                    if (types[i] != 1) b.Add(vi);
                    if ((types[i] | types[j]) == 3)
                    {
                        double t = (w - n % vi) / (n % (vj - vi));
                        var v = vi + t * (vj - vi);
                        f.Add(v);
                        b.Add(v);
                    }
                }
                if (f.Count >= 3) front.Add(new Poly(f, p.N, p.W));
                if (b.Count >= 3) back.Add(new Poly(b, p.N, p.W));
            }
        }

        internal static List<Poly> Subtract(List<Poly> a, List<Poly> b)
        {
            var na = new Node(a);
            var nb = new Node(b);
            na.Invert();
            na.ClipTo(nb);
            nb.ClipTo(na);
            nb.Invert();
            nb.ClipTo(na);
            nb.Invert();
            na.Build(nb.All());
            na.Invert();
            return na.All();
        }

        /// <summary>Convex polygons of a lump's faces (concave faces and faces with holes are triangulated).</summary>
        internal static List<Poly> Polygons(Lump lump)
        {
            var result = new List<Poly>();
            foreach (var face in lump.Faces)
            {
                var loops = face.LoopList.Select(l => l.Polygon()).Where(l => l.Count >= 3).ToList();
                if (loops.Count == 0) continue;
                var n = SolidBuilder.Normal(loops[0]).GetNormalizedCopy();
                if (loops.Count == 1 && IsConvex(loops[0], n)) result.Add(Poly.Of(loops[0]));
                else result.AddRange(Triangulate(loops, n).Select(Poly.Of));
            }
            result.RemoveAll(p => p == null);
            return result;
        }

        static bool IsConvex(List<Vector3> l, Vector3 n)
        {
            for (int i = 0; i < l.Count; i++)
                if (((l[(i + 1) % l.Count] - l[i]) * (l[(i + 2) % l.Count] - l[(i + 1) % l.Count])) % n < -1e-9) return false;
            return true;
        }

        /// <summary>Ear clipping after joining each hole to the outer loop by a bridge.</summary>
        static List<List<Vector3>> Triangulate(List<List<Vector3>> loops, Vector3 n)
        {
            Vector3 u = SolidBuilder.Perpendicular(n), v = n * u;
            var poly = new List<Vector3>(loops[0]);
            foreach (var hole in loops.Skip(1).OrderByDescending(h => h.Max(p => p % u)))
            {
                int k = hole.IndexOf(hole.OrderByDescending(p => p % u).First());
                var candidates = Enumerable.Range(0, poly.Count).OrderBy(i => (poly[i] - hole[k]).LengthSquared());
                int best = candidates.FirstOrDefault(i => loops.Skip(1).Concat(new[] { poly }).All(l => !Crosses(hole[k], poly[i], l, u, v)));
                var bridge = new List<Vector3>();
                for (int i = 0; i <= hole.Count; i++) bridge.Add(hole[(k + i) % hole.Count]);
                bridge.Add(poly[best]);
                poly.InsertRange(best + 1, bridge);
            }
            var tris = new List<List<Vector3>>();
            for (int guard = 0; poly.Count > 3 && guard < 10000; guard++)
            {
                int ear = -1;
                for (int i = 0; i < poly.Count && ear < 0; i++)
                {
                    Vector3 a = poly[(i + poly.Count - 1) % poly.Count], b = poly[i], c = poly[(i + 1) % poly.Count];
                    double turn = ((b - a) * (c - b)) % n;
                    if (turn > 1e-12 && !poly.Any(p => !Same(p, a) && !Same(p, b) && !Same(p, c) && Inside(p, a, b, c, n))) ear = i;
                    else if (Math.Abs(turn) <= 1e-12 && (c - b) % (b - a) > 0) ear = i;
                }
                if (ear < 0) ear = 0;
                tris.Add(new List<Vector3> { poly[(ear + poly.Count - 1) % poly.Count], poly[ear], poly[(ear + 1) % poly.Count] });
                poly.RemoveAt(ear);
            }
            tris.Add(poly);
            return tris;
        }

        static bool Same(Vector3 a, Vector3 b) { return (a - b).LengthSquared() < 1e-18; }

        static bool Inside(Vector3 p, Vector3 a, Vector3 b, Vector3 c, Vector3 n)
        {
            return ((b - a) * (p - a)) % n >= 0 && ((c - b) * (p - b)) % n >= 0 && ((a - c) * (p - c)) % n >= 0;
        }

        /// <summary>True when segment p-q properly crosses an edge of loop l (in the plane's u,v coordinates).</summary>
        static bool Crosses(Vector3 p, Vector3 q, List<Vector3> l, Vector3 u, Vector3 v)
        {
            Func<Vector3, Vector3, Vector3, double> orient = (a, b, c) => ((b - a) % u) * ((c - a) % v) - ((b - a) % v) * ((c - a) % u);
            for (int i = 0; i < l.Count; i++)
            {
                Vector3 a = l[i], b = l[(i + 1) % l.Count];
                if (Same(a, p) || Same(a, q) || Same(b, p) || Same(b, q)) continue;
                if (orient(p, q, a) * orient(p, q, b) < 0 && orient(a, b, p) * orient(a, b, q) < 0) return true;
            }
            return false;
        }

        internal static Vector3[] Box(List<Poly> polys)
        {
            var pts = polys.SelectMany(p => p.Points).ToList();
            if (pts.Count == 0) return null;
            return new[] { new Vector3(pts.Min(p => p.X), pts.Min(p => p.Y), pts.Min(p => p.Z)), new Vector3(pts.Max(p => p.X), pts.Max(p => p.Y), pts.Max(p => p.Z)) };
        }

        internal static bool Overlap(Vector3[] a, Vector3[] b)
        {
            return a != null && b != null && a[0].X <= b[1].X && b[0].X <= a[1].X && a[0].Y <= b[1].Y && b[0].Y <= a[1].Y && a[0].Z <= b[1].Z && b[0].Z <= a[1].Z;
        }
    }
}
