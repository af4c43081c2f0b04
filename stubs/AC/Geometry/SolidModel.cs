// Stand-in for the maker's boundary-representation solid model (AC.Shared.Geometry.SolidModel): topology and transforms.
using System;
using System.Collections.Generic;
using System.Linq;

namespace AC.Shared.Geometry.SolidModel
{
    public class Vertex
    {
        public Vertex(Vector3 position) { Position = position; }
        public Vertex(Vector3 position, int tag) : this(position) { Tag = tag; }
        public Vector3 Position { get; set; }
        public int Tag { get; set; }
    }

    /// <summary>Circle geometry of an edge, running counter-clockwise about Normal.</summary>
    public class Arc
    {
        public Arc(Vector3 centre, Vector3 normal, double radius) { Centre = centre; Normal = normal.GetNormalizedCopy(); Radius = radius; }
        public Vector3 Centre { get; }
        public Vector3 Normal { get; }
        public double Radius { get; }
    }

    public class Edge
    {
        public Edge(Vertex start, Vertex end) : this(start, end, null) { }
        public Edge(Vertex start, Vertex end, Arc arc) { StartVertex = start; EndVertex = end; Arc = arc; }
        public Vertex StartVertex { get; internal set; }
        public Vertex EndVertex { get; internal set; }
        public Arc Arc { get; internal set; }

        /// <summary>Points from the start up to (not including) the end; an arc is split into segments of at most 22.5 degrees.</summary>
        internal List<Vector3> Points()
        {
            var pts = new List<Vector3> { StartVertex.Position };
            if (Arc == null) return pts;
            Vector3 n = Arc.Normal, a = StartVertex.Position - Arc.Centre, b = EndVertex.Position - Arc.Centre;
            double angle = Math.Atan2(n % (a * b), a % b);
            if (angle <= 1e-9) angle += 2 * Math.PI;
            int count = Math.Max(2, (int)Math.Ceiling(angle / (Math.PI / 8)));
            Vector3 u = a.GetNormalizedCopy(), v = n * u;
            for (int i = 1; i < count; i++)
            {
                double t = angle * i / count;
                pts.Add(Arc.Centre + Arc.Radius * (Math.Cos(t) * u + Math.Sin(t) * v));
            }
            return pts;
        }
    }

    public class Coedge
    {
        public enum Direction { Forward, Backward }

        public Coedge(Loop owner, Edge edge, Direction sense) { Owner = owner; Edge = edge; Sense = sense; }
        public Loop Owner { get; internal set; }
        public Edge Edge { get; internal set; }
        public Direction Sense { get; internal set; }
        public Vertex StartVertex { get { return Sense == Direction.Forward ? Edge.StartVertex : Edge.EndVertex; } }
        public Vertex EndVertex { get { return Sense == Direction.Forward ? Edge.EndVertex : Edge.StartVertex; } }

        internal List<Vector3> Points()
        {
            var pts = Edge.Points();
            if (Sense == Direction.Backward)
            {
                pts.Add(Edge.EndVertex.Position);
                pts.Reverse();
                pts.RemoveAt(pts.Count - 1);
            }
            return pts;
        }
    }

    public class Loop
    {
        readonly List<Coedge> mCoedges = new List<Coedge>();

        public Loop(params Coedge[] coedges) { foreach (var c in coedges) AddCoedge(c); }
        public IEnumerable<Coedge> CoedgeList { get { return mCoedges; } }

        public Coedge AddCoedge(Edge edge, Coedge.Direction sense) { return AddCoedge(new Coedge(this, edge, sense)); }

        public Coedge AddCoedge(Coedge coedge)
        {
            coedge.Owner = this;
            mCoedges.Add(coedge);
            return coedge;
        }

        /// <summary>The loop as a polygon (arcs faceted).</summary>
        internal List<Vector3> Polygon() { return mCoedges.SelectMany(c => c.Points()).ToList(); }
        internal void Compact() { mCoedges.TrimExcess(); }
    }

    /// <summary>Plane Normal % x == D.</summary>
    public class Plane
    {
        public Plane(Vector3 point, Vector3 normal) : this(normal, normal.GetNormalizedCopy() % point) { }
        public Plane(Vector3 normal, double d) { Normal = normal.GetNormalizedCopy(); D = d; }
        public Vector3 Normal { get; }
        public double D { get; }
    }

    public class Face
    {
        public Face(Plane plane, params Loop[] loops) { Plane = plane; LoopList = new List<Loop>(loops); }
        public Plane Plane { get; internal set; }
        public List<Loop> LoopList { get; }

        public Loop AddLoop()
        {
            var loop = new Loop();
            LoopList.Add(loop);
            return loop;
        }
    }

    public class Shell
    {
        public Shell(params Face[] faces) { FaceList = new List<Face>(faces); }
        public List<Face> FaceList { get; }
    }

    public class Lump
    {
        public Lump(Shell shell) { Shells = new List<Shell> { shell }; }
        public List<Shell> Shells { get; }
        internal IEnumerable<Face> Faces { get { return Shells.SelectMany(s => s.FaceList); } }
    }

    /// <summary>A solid as lumps of shells of faces bounded by loops of coedges over shared edges and vertices.</summary>
    public class BrepSolid
    {
        public BrepSolid() { }
        public BrepSolid(Lump lump) { Lumps.Add(lump); }

        public List<Lump> Lumps { get; } = new List<Lump>();
        public IEnumerable<Face> FaceList { get { return Lumps.SelectMany(l => l.Faces); } }
        IEnumerable<Coedge> Coedges { get { return FaceList.SelectMany(f => f.LoopList).SelectMany(l => l.CoedgeList); } }

        public void AddFace(Face face)
        {
            if (Lumps.Count == 0) Lumps.Add(new Lump(new Shell()));
            Lumps[Lumps.Count - 1].Shells.Last().FaceList.Add(face);
        }

        /// <summary>True when there are faces and every edge is used once forward and once backward.</summary>
        public bool IsClosed
        {
            get
            {
                var uses = new Dictionary<Edge, int>();
                foreach (var c in Coedges)
                {
                    int u;
                    uses.TryGetValue(c.Edge, out u);
                    uses[c.Edge] = u + (c.Sense == Coedge.Direction.Forward ? 1 : 16);
                }
                return uses.Count > 0 && uses.Values.All(u => u == 17);
            }
        }

        public void CompactMemoryUsage()
        {
            Lumps.TrimExcess();
            foreach (var l in Lumps)
                foreach (var s in l.Shells)
                {
                    s.FaceList.TrimExcess();
                    foreach (var f in s.FaceList) foreach (var loop in f.LoopList) loop.Compact();
                }
        }

        /// <summary>Applies the transform to every vertex, arc and face plane.</summary>
        public void Transform(Matrix4 m)
        {
            Matrix3 normalMatrix;
            m.Matrix3.GetInverse(out normalMatrix);
            normalMatrix = normalMatrix.Transpose();
            double scale = Math.Pow(Math.Abs(m.Matrix3.Determinant()), 1.0 / 3);
            var vertices = new HashSet<Vertex>();
            var edges = new HashSet<Edge>();
            foreach (var c in Coedges)
            {
                edges.Add(c.Edge);
                vertices.Add(c.Edge.StartVertex);
                vertices.Add(c.Edge.EndVertex);
            }
            foreach (var v in vertices) v.Position = m * v.Position;
            foreach (var e in edges)
                if (e.Arc != null) e.Arc = new Arc(m * e.Arc.Centre, normalMatrix * e.Arc.Normal, e.Arc.Radius * scale);
            foreach (var f in FaceList)
                if (f.Plane != null) f.Plane = new Plane(m * (f.Plane.D * f.Plane.Normal), normalMatrix * f.Plane.Normal);
        }

        public void TransformGlobalToLocal(CoordinateSystem cs)
        {
            Matrix4 inverse;
            ((Matrix4)cs).GetInverseAffine(out inverse);
            Transform(inverse);
        }

        /// <summary>Moves all lumps of source into this solid, leaving source empty.</summary>
        public void MoveLumps(BrepSolid source)
        {
            Lumps.AddRange(source.Lumps);
            source.Lumps.Clear();
        }

        /// <summary>Deep copy (vertices and edges are copied, shared as in the original).</summary>
        public BrepSolid Clone()
        {
            var vertices = new Dictionary<Vertex, Vertex>();
            var edges = new Dictionary<Edge, Edge>();
            Func<Vertex, Vertex> cv = v =>
            {
                Vertex copy;
                if (!vertices.TryGetValue(v, out copy)) vertices[v] = copy = new Vertex(v.Position, v.Tag);
                return copy;
            };
            var clone = new BrepSolid();
            foreach (var lump in Lumps)
            {
                var shells = lump.Shells.Select(s => new Shell(s.FaceList.Select(f => new Face(f.Plane, f.LoopList.Select(l => new Loop(l.CoedgeList.Select(c =>
                {
                    Edge e;
                    if (!edges.TryGetValue(c.Edge, out e)) edges[c.Edge] = e = new Edge(cv(c.Edge.StartVertex), cv(c.Edge.EndVertex), c.Edge.Arc);
                    return new Coedge(null, e, c.Sense);
                }).ToArray())).ToArray())).ToArray())).ToList();
                var copy = new Lump(shells[0]);
                copy.Shells.AddRange(shells.Skip(1));
                clone.Lumps.Add(copy);
            }
            return clone;
        }
    }

    /// <summary>Joins a solid built from separate face polygons into shared vertices and edges.</summary>
    public static class FacetedSolid
    {
        public static void StitchSolid(BrepSolid solid)
        {
            var vertices = new Dictionary<Vector3, Vertex>();
            var open = new List<Edge>();
            Func<Vertex, Vertex> shared = v =>
            {
                Vertex s;
                if (!vertices.TryGetValue(v.Position, out s)) vertices[v.Position] = s = v;
                return s;
            };
            foreach (var loop in solid.FaceList.SelectMany(f => f.LoopList))
                foreach (var c in loop.CoedgeList)
                {
                    Vertex a = shared(c.StartVertex), b = shared(c.EndVertex);
                    Edge e = open.FirstOrDefault(x => x.StartVertex == b && x.EndVertex == a);
                    if (e != null)
                    {
                        open.Remove(e);
                        c.Sense = Coedge.Direction.Backward;
                    }
                    else
                    {
                        e = new Edge(a, b, c.Edge.Arc);
                        open.Add(e);
                        c.Sense = Coedge.Direction.Forward;
                    }
                    c.Edge = e;
                }
        }
    }
}
