// Stand-in for the host's welds (BaseWeld, Weld, PolygonWeld, LogicalWeld, Welding.WeldGeometry): fields from model.xml, seams and weld solids computed from the parts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model.Welding;

namespace Tekla.Structures.Model
{
    public class Polygon
    {
        public ArrayList Points { get; set; } = new ArrayList();
    }

    public abstract class BaseWeld : ModelObject
    {
        public enum WeldTypeEnum
        {
            WELD_TYPE_NONE, WELD_TYPE_EDGE_FLANGE, WELD_TYPE_SQUARE_GROOVE_SQUARE_BUTT, WELD_TYPE_BEVEL_GROOVE_SINGLE_V_BUTT,
            WELD_TYPE_BEVEL_GROOVE_SINGLE_BEVEL_BUTT, WELD_TYPE_SINGLE_V_BUTT_WITH_BROAD_ROOT_FACE, WELD_TYPE_SINGLE_BEVEL_BUTT_WITH_BROAD_ROOT_FACE,
            WELD_TYPE_U_GROOVE_SINGLE_U_BUTT, WELD_TYPE_J_GROOVE_J_BUTT, WELD_TYPE_BEVEL_BACKING, WELD_TYPE_FILLET, WELD_TYPE_PLUG, WELD_TYPE_SPOT,
            WELD_TYPE_SEAM, WELD_TYPE_SLOT, WELD_TYPE_FLARE_BEVEL_GROOVE, WELD_TYPE_FLARE_V_GROOVE, WELD_TYPE_CORNER_FLANGE,
            WELD_TYPE_PARTIAL_PENETRATION_SINGLE_BEVEL_BUTT_PLUS_FILLET, WELD_TYPE_PARTIAL_PENETRATION_SQUARE_GROOVE_PLUS_FILLET, WELD_TYPE_MELT_THROUGH,
            WELD_TYPE_STEEP_FLANKED_BEVEL_GROOVE_SINGLE_V_BUTT, WELD_TYPE_STEEP_FLANKED_BEVEL_GROOVE_SINGLE_BEVEL_BUTT, WELD_TYPE_EDGE,
            WELD_TYPE_ISO_SURFACING, WELD_TYPE_FOLD, WELD_TYPE_INCLINED
        }
        public enum WeldContourEnum { WELD_CONTOUR_NONE, WELD_CONTOUR_FLUSH, WELD_CONTOUR_CONVEX, WELD_CONTOUR_CONCAVE }

        /// <summary>Both spellings that the callers use name one value.</summary>
        public enum WeldFinishEnum
        {
            FINISH_NONE, FINISH_GRIND, FINISH_FLUSH, FINISH_FAIR, FINISH_INCLUDING_ROOT_GRIND, FINISH_REMOVE_BACKING_BAR,
            WELD_FINISH_NONE = FINISH_NONE
        }
        public enum WeldElectrodeClassificationEnum
        {
            WELD_ELECTRODE_E60XX, WELD_ELECTRODE_E70XX, WELD_ELECTRODE_E80, WELD_ELECTRODE_E8018, WELD_ELECTRODE_E90, WELD_ELECTRODE_E9018, WELD_ELECTRODE_E100
        }
        public enum WeldNDTInspectionEnum { WELD_NDT_INSPECTION_A, WELD_NDT_INSPECTION_B, WELD_NDT_INSPECTION_C, WELD_NDT_INSPECTION_D, WELD_NDT_INSPECTION_E }
        public enum WeldProcessTypeEnum { WELD_PROCESS_SMAW, WELD_PROCESS_GMAW, WELD_PROCESS_FCAW, WELD_PROCESS_SAW, WELD_PROCESS_EGW, WELD_PROCESS_ESW }
        public enum WeldIntermittentTypeEnum { CONTINUOUS, CHAIN_INTERMITTENT, STAGGERED_INTERMITTENT }
        public enum WeldPlacementTypeEnum { PLACEMENT_AUTO, PLACEMENT_MAIN, PLACEMENT_SECONDARY }
        public enum WeldPreparationTypeEnum { PREPARATION_NONE, PREPARATION_AUTO, PREPARATION_MAIN, PREPARATION_SECONDARY }

        static readonly string[] msFields =
        {
            "TypeAbove", "TypeBelow", "AroundWeld", "ShopWeld", "ConnectAssemblies", "ReferenceText", "Standard", "ElectrodeClassification",
            "ElectrodeCoefficient", "ElectrodeStrength", "NDTInspection", "SizeAbove", "SizeBelow", "AngleAbove", "AngleBelow",
            "EffectiveThroatAbove", "EffectiveThroatBelow", "RootFaceAbove", "RootFaceBelow", "RootOpeningAbove", "RootOpeningBelow",
            "PitchAbove", "PitchBelow", "LengthAbove", "LengthBelow", "ContourAbove", "ContourBelow", "PrefixAboveLine", "PrefixBelowLine",
            "FinishAbove", "FinishBelow", "ProcessType", "IntermittentType", "Placement", "Preparation"
        };
        Guid mMain, mSecondary;

        public WeldTypeEnum TypeAbove { get; set; }
        public WeldTypeEnum TypeBelow { get; set; }
        public bool AroundWeld { get; set; }
        public bool ShopWeld { get; set; }
        public bool ConnectAssemblies { get; set; }
        public string ReferenceText { get; set; } = "";
        public string Standard { get; set; } = "";
        public WeldElectrodeClassificationEnum ElectrodeClassification { get; set; }
        public double ElectrodeCoefficient { get; set; }
        public double ElectrodeStrength { get; set; }
        public WeldNDTInspectionEnum NDTInspection { get; set; }
        public double SizeAbove { get; set; }
        public double SizeBelow { get; set; }
        public double AngleAbove { get; set; }
        public double AngleBelow { get; set; }
        public double EffectiveThroatAbove { get; set; }
        public double EffectiveThroatBelow { get; set; }
        public double RootFaceAbove { get; set; }
        public double RootFaceBelow { get; set; }
        public double RootOpeningAbove { get; set; }
        public double RootOpeningBelow { get; set; }
        public double PitchAbove { get; set; }
        public double PitchBelow { get; set; }
        public double LengthAbove { get; set; }
        public double LengthBelow { get; set; }
        public WeldContourEnum ContourAbove { get; set; }
        public WeldContourEnum ContourBelow { get; set; }
        public string PrefixAboveLine { get; set; } = "";
        public string PrefixBelowLine { get; set; } = "";
        public WeldFinishEnum FinishAbove { get; set; }
        public WeldFinishEnum FinishBelow { get; set; }
        public WeldProcessTypeEnum ProcessType { get; set; }
        public WeldIntermittentTypeEnum IntermittentType { get; set; }
        public WeldPlacementTypeEnum Placement { get; set; }
        public WeldPreparationTypeEnum Preparation { get; set; }

        /// <summary>
        /// These are read-only here. In Tekla Structures, MainObject and SecondaryObject can also
        /// be set, as is done before Insert.
        /// </summary>
        public ModelObject MainObject { get { return Find(mMain); } }
        public ModelObject SecondaryObject { get { return Find(mSecondary); } }

        /// <summary>Seams in global coordinates: (position, points), the weld's size on that side.</summary>
        internal abstract List<Tuple<WeldSeamPositionEnum, List<Point>>> GlobalSeams();

        /// <summary>Origin at the first seam's start, x along it, y along the main part's contact face normal.</summary>
        internal virtual CoordinateSystem GlobalCoordinateSystem()
        {
            var seams = GlobalSeams();
            if (seams.Count == 0)
                return new CoordinateSystem();
            List<Point> s = seams[0].Item2;
            Vector x = new Vector(s[1] - s[0]);
            Vector y = SeamNormal(s) ?? Shapes.Up(x);
            return new CoordinateSystem(s[0], x, y);
        }

        public CoordinateSystem GetCoordinateSystem()
        {
            return WorkPlaneHandler.ToCurrent(GlobalCoordinateSystem());
        }

        /// <summary>The seam polygons in the weld's own coordinate system.</summary>
        public ArrayList GetWeldGeometries()
        {
            var frame = new Frame(GlobalCoordinateSystem());
            var result = new ArrayList();
            foreach (var seam in GlobalSeams())
            {
                var polygon = new Polygon { Points = new ArrayList(seam.Item2.Select(frame.ToLocal).ToArray()) };
                result.Add(new WeldGeometry { Position = seam.Item1, Polygons = new ArrayList { polygon } });
            }
            return result;
        }

        /// <summary>A triangular bead of the side's size along each seam, on the main part beside the secondary one.</summary>
        public Solid GetSolid()
        {
            var vertices = new List<Point>();
            var faces = new List<int[][]>();
            Vector centre = Centre(SecondaryObject as Part);
            foreach (var seam in GlobalSeams())
            {
                // Every bead here is a right triangle of the side's size, whatever TypeAbove and
                // TypeBelow say. Tekla Structures shapes a weld's solid by its weld type.
                double size = seam.Item1 == WeldSeamPositionEnum.Bottom ? SizeBelow : SizeAbove;
                Vector normal = SeamNormal(seam.Item2);
                for (int i = 0; i + 1 < seam.Item2.Count && size > 0 && normal != null; i++)
                {
                    Point a = seam.Item2[i], b = seam.Item2[i + 1];
                    Vector x = new Vector(b - a).GetNormal();
                    Vector away = normal.Cross(x).GetNormal();
                    if (away.Dot(new Vector(centre - a)) > 0)
                        away = -1.0 * away;
                    Point[] tri = { new Point(a), a + size * away, a + size * normal };
                    // Counter-clockwise seen from the start end's outside (-x), swept along +x.
                    if (Vector.Cross(new Vector(tri[1] - tri[0]), new Vector(tri[2] - tri[0])).Dot(x) > 0)
                        tri = new[] { tri[0], tri[2], tri[1] };
                    int n = vertices.Count;
                    vertices.AddRange(tri);
                    vertices.AddRange(tri.Select(p => p + new Vector(b - a)));
                    faces.Add(new[] { new[] { n, n + 1, n + 2 } });
                    faces.Add(new[] { new[] { n + 5, n + 4, n + 3 } });
                    for (int k = 0; k < 3; k++)
                        faces.Add(new[] { new[] { n + (k + 1) % 3, n + k, n + 3 + k, n + 3 + (k + 1) % 3 } });
                }
            }
            return new Solid(vertices, faces).ToCurrent();
        }

        static Vector Centre(Part part)
        {
            if (part == null)
                return new Vector();
            var corners = part.GlobalSolid().Faces.SelectMany(f => f.Loops.SelectMany(l => l.Vertices)).ToList();
            return new Vector(corners.Aggregate(new Point(), (s, p) => s + p) * (1.0 / corners.Count));
        }

        /// <summary>Normal of the main part's face on which the seam lies, else null.</summary>
        internal Vector SeamNormal(List<Point> seam)
        {
            var main = MainObject as Part;
            if (main == null)
                return null;
            foreach (var face in main.GlobalSolid().Faces)
                if (seam.All(p => OnFace(face, p)))
                    return face.Normal;
            return null;
        }

        internal static bool OnFace(global::Tekla.Structures.Solid.Face face, Point p)
        {
            return Math.Abs(face.Normal.Dot(new Vector(p - face.Loops[0].Vertices[0]))) < 1e-6 && face.Contains(p);
        }

        internal override void ReadXml(XElement e)
        {
            base.ReadXml(e);
            foreach (string name in msFields)
            {
                var property = typeof(BaseWeld).GetProperty(name);
                var a = e.Attribute(name);
                if (a == null)
                    continue;
                Type t = property.PropertyType;
                property.SetValue(this, t.IsEnum ? Enum.Parse(t, a.Value) : t == typeof(double) ? ParseDouble(e, name) : Convert.ChangeType(t == typeof(bool) ? (object)(bool)a : a.Value, t));
            }
            mMain = e.Attribute("MainObject") == null ? Guid.Empty : new Guid((string)e.Attribute("MainObject"));
            mSecondary = e.Attribute("SecondaryObject") == null ? Guid.Empty : new Guid((string)e.Attribute("SecondaryObject"));
        }

        internal override void WriteXml(XElement e)
        {
            base.WriteXml(e);
            foreach (string name in msFields)
            {
                object value = typeof(BaseWeld).GetProperty(name).GetValue(this);
                e.SetAttributeValue(name, value is double ? Text((double)value) : value);
            }
            e.SetAttributeValue("MainObject", mMain);
            e.SetAttributeValue("SecondaryObject", mSecondary);
        }
    }

    /// <summary>A weld between two parts: its seams are the secondary part's edges that lie on a face of the main part.</summary>
    public class Weld : BaseWeld
    {
        /// <summary>The longest contact edge is the top seam; the contact edge parallel to it, farthest away, the bottom seam (none when AroundWeld: all edges are top seams).</summary>
        internal override List<Tuple<WeldSeamPositionEnum, List<Point>>> GlobalSeams()
        {
            var result = new List<Tuple<WeldSeamPositionEnum, List<Point>>>();
            var main = MainObject as Part;
            var secondary = SecondaryObject as Part;
            if (main == null || secondary == null)
                return result;
            var mainFaces = main.GlobalSolid().Faces;
            var edges = new List<List<Point>>();
            foreach (var face in secondary.GlobalSolid().Faces)
                foreach (var loop in face.Loops)
                    for (int i = 0; i < loop.Vertices.Count; i++)
                    {
                        Point a = loop.Vertices[i], b = loop.Vertices[(i + 1) % loop.Vertices.Count];
                        if (mainFaces.Any(f => OnFace(f, a) && OnFace(f, b)) && !edges.Any(g => g[0].Equals(b) && g[1].Equals(a)))
                            edges.Add(new List<Point> { a, b });
                    }
            if (edges.Count == 0)
                return result;
            if (AroundWeld)
                return edges.Select(g => Tuple.Create(WeldSeamPositionEnum.Top, g)).ToList();
            var top = edges.OrderByDescending(g => Distance.PointToPoint(g[0], g[1])).First();
            Vector dir = new Vector(top[1] - top[0]).GetNormal();
            result.Add(Tuple.Create(WeldSeamPositionEnum.Top, top));
            var bottom = edges.Where(g => g != top && Math.Abs(Math.Abs(new Vector(g[1] - g[0]).GetNormal().Dot(dir)) - 1) < 1e-9)
                .OrderByDescending(g => Distance.PointToLineSegment(g[0], new LineSegment(top[0], top[1]))).FirstOrDefault();
            if (bottom != null)
                result.Add(Tuple.Create(WeldSeamPositionEnum.Bottom, bottom));
            return result;
        }
    }

    /// <summary>A weld along the polygon given in the model file (global).</summary>
    public class PolygonWeld : BaseWeld
    {
        List<Point> mPoints = new List<Point>();

        /// <summary>
        /// This is read-only, and each read builds a new Polygon, so changes to the one returned
        /// are not kept. In Tekla Structures the Polygon can be set.
        /// </summary>
        public Polygon Polygon
        {
            get { return new Polygon { Points = new ArrayList(mPoints.Select(WorkPlaneHandler.ToCurrent).ToArray()) }; }
        }

        internal override List<Tuple<WeldSeamPositionEnum, List<Point>>> GlobalSeams()
        {
            return new List<Tuple<WeldSeamPositionEnum, List<Point>>> { Tuple.Create(WeldSeamPositionEnum.Top, mPoints) };
        }

        internal override void ReadXml(XElement e)
        {
            base.ReadXml(e);
            mPoints = e.Elements("Point").Select(p => ModelStore.ParsePoint(p.Value)).ToList();
        }

        internal override void WriteXml(XElement e)
        {
            base.WriteXml(e);
            foreach (Point p in mPoints)
                e.Add(new XElement("Point", ModelStore.PointText(p)));
        }
    }

    /// <summary>A group of welds (nested under it in the model file); its seams are theirs.</summary>
    public class LogicalWeld : BaseWeld
    {
        internal override List<Tuple<WeldSeamPositionEnum, List<Point>>> GlobalSeams()
        {
            return Data.ChildrenOf(this).OfType<BaseWeld>().SelectMany(w => w.GlobalSeams()).ToList();
        }
    }
}

namespace Tekla.Structures.Model.Welding
{
    public enum WeldSeamPositionEnum { Top, Bottom, Left, Right }

    public class WeldGeometry
    {
        public WeldSeamPositionEnum Position { get; set; }
        public ArrayList Polygons { get; set; } = new ArrayList();
    }
}
