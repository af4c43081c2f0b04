// Stand-in for the maker's bolt solid builder (BoltLogic): shaft, heads, nuts and washers on a coordinate system.
using System;
using System.Collections.Generic;
using System.Linq;
using AC.Shared.Geometry.SolidModel;

namespace AC.Shared.Geometry
{
    /// <summary>Builds bolt parts as solids; +AxisZ of the coordinate system points from the grip towards the head.</summary>
    public class BoltLogic
    {
        const int Segments = 16;

        /// <summary>Ring from the origin along +AxisZ.</summary>
        public BrepSolid CreateWasher(CoordinateSystem cs, double thickness, double outerDiameter, double innerDiameter)
        {
            if (thickness <= 0 || outerDiameter <= 0) return null;
            var loops = new List<List<Vector3>> { Ring(cs, 0, 0.5 * outerDiameter, Segments) };
            if (innerDiameter > 0 && innerDiameter < outerDiameter)
                loops.Add(Enumerable.Reverse(Ring(cs, 0, 0.5 * innerDiameter, Segments)).ToList());
            return new BrepSolid(SolidBuilder.Prism(loops, thickness * Axis(cs)));
        }

        /// <summary>Cylinder from the origin along -AxisZ (into the grip).</summary>
        public BrepSolid CreateBoltShaft(CoordinateSystem cs, double diameter, double length)
        {
            if (diameter <= 0 || length <= 0) return null;
            return Loft(cs, new[] { -length, 0 }, new[] { 0.5 * diameter, 0.5 * diameter });
        }

        /// <summary>Hexagonal prism (span across flats) from the origin along +AxisZ.</summary>
        public BrepSolid CreateHexNut(CoordinateSystem cs, double height, double acrossFlats)
        {
            if (height <= 0 || acrossFlats <= 0) return null;
            return new BrepSolid(SolidBuilder.Prism(new List<List<Vector3>> { Ring(cs, 0, acrossFlats / Math.Sqrt(3), 6) }, height * Axis(cs)));
        }

        /// <summary>Domed head (spherical cap of the given height and base diameter) from the origin along +AxisZ.</summary>
        public BrepSolid CreateCupHead(CoordinateSystem cs, double height, double diameter)
        {
            if (height <= 0 || diameter <= 0) return null;
            double a = 0.5 * diameter, r = (a * a + height * height) / (2 * height);
            var z = new[] { 0, 0.4 * height, 0.7 * height, 0.9 * height, height };
            return Loft(cs, z, z.Select(h => Math.Sqrt(Math.Max(0, r * r - (h - height + r) * (h - height + r)))).ToArray());
        }

        /// <summary>Countersunk bolt: 90 degree cone head sunk below the origin, shaft on along -AxisZ to the length.</summary>
        public BrepSolid CreateCSKBolt(CoordinateSystem cs, double shaftDiameter, double headDiameter, double length)
        {
            if (shaftDiameter <= 0 || length <= 0) return null;
            double rs = 0.5 * shaftDiameter, rh = Math.Max(rs, 0.5 * headDiameter), depth = Math.Min(rh - rs, length);
            if (depth <= 0) return CreateBoltShaft(cs, shaftDiameter, length);
            return Loft(cs, new[] { -length, -depth, 0 }, new[] { rs, rs, rh });
        }

        static Vector3 Axis(CoordinateSystem cs) { return cs.AxisZ.GetNormalizedCopy(); }

        static List<Vector3> Ring(CoordinateSystem cs, double z, double radius, int count)
        {
            Vector3 u = cs.AxisX.GetNormalizedCopy(), w = Axis(cs), v = w * u;
            return SolidBuilder.Ring(cs.Origin + z * w, u, v, radius, count);
        }

        /// <summary>Solid of revolution through rings at heights z (ascending) with radii r (at least 0.001, so a dome keeps a tiny flat top).</summary>
        static BrepSolid Loft(CoordinateSystem cs, double[] z, double[] r)
        {
            var rings = new List<List<Vector3>>();
            for (int i = 0; i < z.Length; i++)
                rings.Add(Ring(cs, z[i], Math.Max(r[i], 1e-3), Segments));
            return new BrepSolid(SolidBuilder.Loft(rings));
        }
    }
}
