// Stand-in for the host's solid modelling: profile cross-sections swept along a path, plate contours extruded by their thickness.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Tekla.Structures.Catalogs;
using Tekla.Structures.Geometry3d;

namespace Tekla.Structures.Model
{
    internal static class Shapes
    {
        /// <summary>
        /// Cross-section loops in (height, width) coordinates: the outer loop counter-clockwise, holes clockwise.
        /// Sizes come from the catalogue item of that name, else from the numbers in the name (PL, RHS/SHS, CHS/PD, D, L, plain h*b).
        /// </summary>
        internal static List<List<double[]>> Section(string profile)
        {
            XElement item = CatalogData.Profile(profile);
            Func<string, double> p = n => item == null || item.Attribute(n) == null ? 0.0 : double.Parse((string)item.Attribute(n), CultureInfo.InvariantCulture);
            string kind;
            double h, b, tw, tf;
            if (item != null)
            {
                kind = ((string)item.Attribute("Type")).Substring(8);
                h = p("HEIGHT") + p("DIAMETER"); b = p("WIDTH"); tw = p("WEB_THICKNESS"); tf = p("FLANGE_THICKNESS");
                if (b == 0) b = h;
                if (tw == 0) tw = p("PLATE_THICKNESS");
                if (tf == 0) tf = tw;
            }
            else
            {
                double[] n = Regex.Matches(profile, @"\d+(\.\d+)?").Cast<Match>().Select(m => double.Parse(m.Value, CultureInfo.InvariantCulture)).ToArray();
                string prefix = Regex.Match(profile, "^[A-Za-z]*").Value.ToUpperInvariant();
                double n0 = n.Length > 0 ? n[0] : 10, n1 = n.Length > 1 ? n[1] : n0, n2 = n.Length > 2 ? n[2] : 0;
                switch (prefix)
                {
                    case "RHS": case "SHS": case "TUBE":
                        kind = "P"; h = n0; b = n.Length > 2 ? n1 : n0; tw = tf = n.Length > 2 ? n2 : n1; break;
                    case "CHS": case "PD":
                        kind = "PD"; h = b = n0; tw = tf = n1 == n0 ? 0 : n1; break;
                    case "D":
                        kind = "D"; h = b = n0; tw = tf = 0; break;
                    case "L":
                        kind = "L"; h = n0; b = n.Length > 2 ? n1 : n0; tw = tf = n.Length > 2 ? n2 : n1; break;
                    default:
                        kind = "PL"; h = n0; b = n1; tw = tf = 0; break;
                }
            }
            var outer = new List<double[]>();
            var loops = new List<List<double[]>> { outer };
            Action<double, double> add = (w, y) => outer.Add(new[] { y, w });
            double H = h / 2, B = b / 2;
            switch (kind)
            {
                case "I":
                    foreach (var c in new[] { -B, -H, B, -H, B, -H + tf, tw / 2, -H + tf, tw / 2, H - tf, B, H - tf, B, H, -B, H, -B, H - tf, -tw / 2, H - tf, -tw / 2, -H + tf, -B, -H + tf }.Pairs()) add(c[0], c[1]);
                    break;
                case "U": case "C":
                    foreach (var c in new[] { -B, -H, B, -H, B, -H + tf, -B + tw, -H + tf, -B + tw, H - tf, B, H - tf, B, H, -B, H }.Pairs()) add(c[0], c[1]);
                    break;
                case "L":
                    foreach (var c in new[] { -B, -H, B, -H, B, -H + tf, -B + tw, -H + tf, -B + tw, H, -B, H }.Pairs()) add(c[0], c[1]);
                    break;
                case "T":
                    foreach (var c in new[] { -tw / 2, -H, tw / 2, -H, tw / 2, H - tf, B, H - tf, B, H, -B, H, -B, H - tf, -tw / 2, H - tf }.Pairs()) add(c[0], c[1]);
                    break;
                case "D": case "PD":
                    for (int i = 0; i < 16; i++)
                        add(B * Math.Cos(i * Math.PI / 8), H * Math.Sin(i * Math.PI / 8));
                    break;
                // Any profile kind not handled above becomes a plain rectangle of height by width,
                // whereas Tekla Structures builds the profile's real cross-section.
                default:
                    foreach (var c in new[] { -B, -H, B, -H, B, H, -B, H }.Pairs()) add(c[0], c[1]);
                    break;
            }
            // Drawn counter-clockwise in (width, height); stored as (height, width), which mirrors, so reversed.
            outer.Reverse();
            if ((kind == "P" || kind == "PD") && tw > 0 && tw < Math.Min(H, B))
            {
                var inner = outer.Select(c => kind == "PD" ? new[] { c[0] * (H - tw) / H, c[1] * (B - tw) / B }
                    : new[] { c[0] - Math.Sign(c[0]) * tw, c[1] - Math.Sign(c[1]) * tw }).Reverse().ToList();
                loops.Add(inner);
            }
            return loops;
        }

        static IEnumerable<double[]> Pairs(this double[] values)
        {
            for (int i = 0; i + 1 < values.Length; i += 2)
                yield return new[] { values[i], values[i + 1] };
        }

        /// <summary>Local y axis of a member along dir: global Z made square to it (global X for vertical members).</summary>
        internal static Vector Up(Vector dir)
        {
            Vector x = dir.GetNormal();
            Vector up = Math.Abs(x.Z) > 0.999 ? new Vector(1, 0, 0) : new Vector(0, 0, 1);
            return new Vector(up - up.Dot(x) * x).GetNormal();
        }

        /// <summary>v turned by the rotation that takes direction a to direction b (frames follow the path without twisting).</summary>
        static Vector Turn(Vector v, Vector a, Vector b)
        {
            Vector k = a.Cross(b);
            double sin = k.GetLength(), cos = a.Dot(b);
            if (sin < 1e-12)
                return v;
            k = k.GetNormal();
            return new Vector(cos * v + sin * k.Cross(v) + (k.Dot(v) * (1 - cos)) * k);
        }

        /// <summary>The section swept along the path with mitred joints (global coordinates).</summary>
        internal static Solid Sweep(List<List<double[]>> section, IList<Point> path)
        {
            int n = path.Count;
            var d = new List<Vector>();
            var y = new List<Vector>();
            var z = new List<Vector>();
            for (int j = 0; j + 1 < n; j++)
            {
                d.Add(new Vector(path[j + 1] - path[j]).GetNormal());
                y.Add(j == 0 ? Up(d[0]) : Turn(y[j - 1], d[j - 1], d[j]));
                z.Add(d[j].Cross(y[j]));
            }
            var rings = new List<List<Point>>();
            for (int i = 0; i < n; i++)
            {
                int j = Math.Min(i, n - 2), k = Math.Max(i - 1, 0);
                var ring = new List<Point>();
                foreach (double[] c in section.SelectMany(l => l))
                {
                    if (i == 0 || i == n - 1)
                    {
                        ring.Add(path[i] + c[0] * y[j] + c[1] * z[j]);
                        continue;
                    }
                    Point q = path[k] + c[0] * y[k] + c[1] * z[k];
                    Vector m = new Vector(d[k] + d[i]).GetNormal();
                    ring.Add(q + m.Dot(new Vector(path[i] - q)) / m.Dot(d[k]) * d[k]);
                }
                rings.Add(ring);
            }
            return Rings(rings, section.Select(l => l.Count).ToArray());
        }

        /// <summary>A plate: the contour (with its outward side seen counter-clockwise) offset half the thickness each way.</summary>
        internal static Solid Plate(IList<Point> contour, double thickness)
        {
            Vector n = Solid.Newell(contour);
            Vector half = 0.5 * thickness * n;
            return Rings(new List<List<Point>> { contour.Select(c => c - half).ToList(), contour.Select(c => c + half).ToList() }, new[] { contour.Count });
        }

        /// <summary>Closes rings of corresponding points (loops concatenated) with side faces and two caps.</summary>
        static Solid Rings(List<List<Point>> rings, int[] loopSizes)
        {
            int per = rings[0].Count, last = rings.Count - 1;
            var vertices = rings.SelectMany(r => r).ToList();
            var faces = new List<int[][]>();
            var start = new List<int[]>();
            var end = new List<int[]>();
            int first = 0;
            foreach (int size in loopSizes)
            {
                int[] loop = Enumerable.Range(first, size).ToArray();
                end.Add(loop.Select(i => last * per + i).ToArray());
                start.Add(loop.Reverse().ToArray());
                for (int r = 0; r < last; r++)
                    for (int m = 0; m < size; m++)
                    {
                        int a = first + m, b = first + (m + 1) % size;
                        faces.Add(new[] { new[] { r * per + a, r * per + b, (r + 1) * per + b, (r + 1) * per + a } });
                    }
                first += size;
            }
            faces.Add(start.ToArray());
            faces.Add(end.ToArray());
            return new Solid(vertices, faces);
        }
    }
}
