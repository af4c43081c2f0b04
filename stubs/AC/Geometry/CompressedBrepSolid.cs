// Stand-in for the maker's compact solid storage (AC.Shared.Geometry.SolidModel.Engine.CompressedBrepSolid).
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace AC.Shared.Geometry.SolidModel.Engine
{
    /// <summary>A BrepSolid packed into deflated binary: vertices, edges (with arcs), then lumps/shells/faces/loops/coedges by index.</summary>
    public class CompressedBrepSolid
    {
        public CompressedBrepSolid(byte[] data) { Data = data; }

        public byte[] Data { get; }

        public static implicit operator CompressedBrepSolid(BrepSolid solid)
        {
            if (solid == null) return null;
            var faces = solid.FaceList.ToList();
            var edges = faces.SelectMany(f => f.LoopList).SelectMany(l => l.CoedgeList).Select(c => c.Edge).Distinct().ToList();
            var vertices = edges.SelectMany(e => new[] { e.StartVertex, e.EndVertex }).Distinct().ToList();
            var vi = vertices.Select((v, i) => new { v, i }).ToDictionary(x => x.v, x => x.i);
            var ei = edges.Select((e, i) => new { e, i }).ToDictionary(x => x.e, x => x.i);
            var ms = new MemoryStream();
            using (var w = new BinaryWriter(new DeflateStream(ms, CompressionLevel.Optimal)))
            {
                w.Write(vertices.Count);
                foreach (var v in vertices) { Write(w, v.Position); w.Write(v.Tag); }
                w.Write(edges.Count);
                foreach (var e in edges)
                {
                    w.Write(vi[e.StartVertex]); w.Write(vi[e.EndVertex]); w.Write(e.Arc != null);
                    if (e.Arc != null) { Write(w, e.Arc.Centre); Write(w, e.Arc.Normal); w.Write(e.Arc.Radius); }
                }
                w.Write(solid.Lumps.Count);
                foreach (var lump in solid.Lumps)
                {
                    w.Write(lump.Shells.Count);
                    foreach (var shell in lump.Shells)
                    {
                        w.Write(shell.FaceList.Count);
                        foreach (var f in shell.FaceList)
                        {
                            w.Write(f.Plane != null);
                            if (f.Plane != null) { Write(w, f.Plane.Normal); w.Write(f.Plane.D); }
                            w.Write(f.LoopList.Count);
                            foreach (var l in f.LoopList)
                            {
                                var cs = l.CoedgeList.ToList();
                                w.Write(cs.Count);
                                foreach (var c in cs) { w.Write(ei[c.Edge]); w.Write(c.Sense == Coedge.Direction.Forward); }
                            }
                        }
                    }
                }
            }
            return new CompressedBrepSolid(ms.ToArray());
        }

        /// <summary>Unpacks a new BrepSolid; the packed form is the same for every file version.</summary>
        public BrepSolid ExtractBrepSolid(byte fileVersion)
        {
            var solid = new BrepSolid();
            using (var r = new BinaryReader(new DeflateStream(new MemoryStream(Data), CompressionMode.Decompress)))
            {
                var vertices = new Vertex[r.ReadInt32()];
                for (int i = 0; i < vertices.Length; i++) vertices[i] = new Vertex(Read(r), r.ReadInt32());
                var edges = new Edge[r.ReadInt32()];
                for (int i = 0; i < edges.Length; i++)
                {
                    Vertex s = vertices[r.ReadInt32()], e = vertices[r.ReadInt32()];
                    edges[i] = new Edge(s, e, r.ReadBoolean() ? new Arc(Read(r), Read(r), r.ReadDouble()) : null);
                }
                for (int lumps = r.ReadInt32(); lumps > 0; lumps--)
                {
                    var shells = new List<Shell>();
                    for (int n = r.ReadInt32(); n > 0; n--)
                    {
                        var shell = new Shell();
                        for (int faces = r.ReadInt32(); faces > 0; faces--)
                        {
                            var face = new Face(r.ReadBoolean() ? new Plane(Read(r), r.ReadDouble()) : null);
                            for (int loops = r.ReadInt32(); loops > 0; loops--)
                            {
                                var loop = face.AddLoop();
                                for (int c = r.ReadInt32(); c > 0; c--)
                                    loop.AddCoedge(edges[r.ReadInt32()], r.ReadBoolean() ? Coedge.Direction.Forward : Coedge.Direction.Backward);
                            }
                            shell.FaceList.Add(face);
                        }
                        shells.Add(shell);
                    }
                    var lump = new Lump(shells[0]);
                    lump.Shells.AddRange(shells.Skip(1));
                    solid.Lumps.Add(lump);
                }
            }
            return solid;
        }

        static void Write(BinaryWriter w, Vector3 v) { w.Write(v.X); w.Write(v.Y); w.Write(v.Z); }
        static Vector3 Read(BinaryReader r) { return new Vector3(r.ReadDouble(), r.ReadDouble(), r.ReadDouble()); }
    }
}
