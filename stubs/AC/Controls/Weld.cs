// Stand-in for the maker's welds (AC.Applications.StruWalker.Controls.Welding: Weld, WeldInputData, WeldParameters) and their part of the review file.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using AC.Shared.Geometry;
using AC.Shared.Geometry.SolidModel;
using AC.Shared.Utility;

namespace AC.Applications.StruWalker.Controls.Welding
{
    public struct WeldLegOrientation
    {
    }

    /// <summary>The symbol data of one side (arrow/other) of a weld.</summary>
    public class WeldParameters
    {
        public Weld.WeldTypeEnum WeldType { get; set; }
        public Length Size { get; set; }
        public double GrooveAngle { get; set; }
        public Weld.WeldContourEnum Contour { get; set; }
        public Length EffectiveThroat { get; set; }
        public Weld.WeldSizeDefinitionEnum SizeDefinition { get; set; }
        public Weld.WeldProcessEnum WeldProcess { get; set; }
        public bool Stitch { get; set; }
        public Length StitchLength { get; set; }
        public Length StitchPitch { get; set; }
        public Length StitchOffset { get; set; }
    }

    public class WeldInputData
    {
        public enum SidesEnum { SidesAbove, SidesBelow, SidesBoth }

        public bool Around { get; set; }
        public SidesEnum Sides { get; set; }
        public string ReferenceText { get; set; }
        public string Standard { get; set; }
        public Weld.WeldElectrodeClassificationEnum ElectrodeClassification { get; set; }
        public double ElectrodeCoefficient { get; set; }
        public double ElectrodeStrength { get; set; }
        public Weld.WeldNDTInspectionEnum NDTInspection { get; set; }
        public bool ShopWeld { get; set; }
        public Weld.WeldFinishEnum Finish { get; set; }
        public Length RootFace { get; set; }
        public Length RootOpening { get; set; }
        public WeldParameters Above { get; set; } = new WeldParameters();
        public WeldParameters Below { get; set; } = new WeldParameters();
    }

    /// <summary>A weld between an owner and a secondary entity: its symbol data, seam lines (global) and solid.</summary>
    public class Weld : Entity
    {
        /// <summary>The export writes the long names and reads the short ones: each pair is one value.</summary>
        public enum WeldStandard { ISO = 0, InternationalStandardsOrganisation = ISO, AWS = 1, AmericanInstituteOfSteelConstruction = AWS }
        public enum WeldTypeEnum { None, EdgeFlange, SquareGroove, VGroove, BevelGroove, VGrooveBroadRootFace, BevelGrooveBroadRootFace, UGroove, JGroove, Back, Fillet, Plug, Spot, Seam, Slot, FlareBevelGroove, FlareVGroove, CornerFlange, PartialPenetrationBevelPlusFillet, PartialPenetrationSquarePlusFillet, MeltThrough, SteepFlankedVGroove, SteepFlankedBevelGroove, Edge, Surfacing, Fold, Inclined }
        public enum WeldSizeDefinitionEnum { Leg, Throat }
        public enum WeldContourEnum { None, Concave, Convex, Flush }
        public enum WeldProcessEnum { Undefined, ElectroGas, ElectroSlag, FluxCoreArc, GasMetalArc, SubmergedArc, ShieldedMetalArc }
        public enum WeldNDTInspectionEnum { Undefined, Percent100, TwoWayRandom, ThreeWayRandom, FourWayRandom, FiveWayRandom }
        public enum WeldElectrodeClassificationEnum { Undefined, E60XX, E70XX, E8018C3, E90XX, E9018M, E10013 }
        public enum WeldFinishEnum { FINISH_NONE, FINISH_ROOT_GRIND, FINISH_FAIR, FINISH_FLUSH, FINISH_GRIND, FINISH_BACKING_BAR_REMOVAL }
        public enum WeldHistoryEnum { AsDrawnWeld }

        /// <summary>How the source weld was modelled, with its solid (dropped by ClearSolid once the weld is made).</summary>
        public class SupplementalWeldDataTekla
        {
            public enum WeldTypeEnum { WeldTypeUndefined, WeldTypePolygonWeld, WeldTypeLogicalWeld, WeldTypeWeld }
            public enum WeldPlacementTypeEnum { WeldPlacementTypeUndefined, WeldPlacementWorkPoint, WeldPlacementWeldShrink, WeldPlacementWorkingPlane }
            public enum WeldPreparationTypeEnum { WeldPreparationTypeUndefined, WeldPreparationNone, WeldPreparationType1, WeldPreparationType2, WeldPreparationType3 }

            public SupplementalWeldDataTekla(WeldTypeEnum type, bool connectAssemblies, WeldPlacementTypeEnum placement, WeldPreparationTypeEnum preparation, BrepSolid solid)
            {
                Type = type; ConnectAssemblies = connectAssemblies; Placement = placement; Preparation = preparation; Solid = solid;
            }

            public WeldTypeEnum Type { get; set; }
            public bool ConnectAssemblies { get; set; }
            public WeldPlacementTypeEnum Placement { get; set; }
            public WeldPreparationTypeEnum Preparation { get; set; }
            public BrepSolid Solid { get; private set; }

            public void ClearSolid() { Solid = null; }
        }

        public static bool ms_ExportUsingNewWeldCalculator = true;

        internal Weld(StruWalkerModel model) : base(model) { }

        public WeldInputData InputData { get; private set; }
        public Entity SecondaryEntity { get; private set; }
        public List<Vector3[]> AboveLines { get; private set; } = new List<Vector3[]>();
        public List<Vector3[]> BelowLines { get; private set; } = new List<Vector3[]>();
        public string ErrorList { get; private set; }
        public SupplementalWeldDataTekla Supplemental { get; private set; }
        public WeldHistoryEnum History { get; private set; }

        public static void EnsureAttributeDefinitions(StruWalkerModel model)
        {
            model.AddAttributeDefinition("GUID", typeof(string));
            model.AddAttributeDefinition("ID", typeof(int));
            model.AddAttributeDefinition("Name", typeof(string));
            model.AddAttributeDefinition("ElementType", typeof(string));
        }

        public static Weld CreateWeldForExport(StruWalkerModel model, Entity owner, Entity secondary, CoordinateSystem cs, WeldInputData input, List<Vector3[]> above, List<Vector3[]> below,
            List<WeldLegOrientation?[]> aboveLegs, List<WeldLegOrientation?[]> belowLegs, string errorList, SupplementalWeldDataTekla supplemental)
        {
            var weld = CreateWeld(model, owner, secondary, cs, input, above, below, supplemental == null ? null : supplemental.Solid);
            if (weld != null)
            {
                weld.ErrorList = errorList;
                weld.Supplemental = supplemental;
            }
            return weld;
        }

        public static Weld CreateWeld(StruWalkerModel model, Entity owner, Entity secondary, CoordinateSystem cs, WeldInputData input, List<Vector3[]> above, List<Vector3[]> below)
        {
            return CreateWeld(model, owner, secondary, cs, input, above, below, null);
        }

        /// <summary>A weld along one polyline, on the side that has a weld type (above when both or neither do); closed repeats the first point.</summary>
        public static Weld CreateWeld(StruWalkerModel model, Entity owner, Entity secondary, CoordinateSystem cs, WeldInputData input, Vector3[] polyline, bool closed)
        {
            if (closed && polyline.Length > 0) polyline = polyline.Concat(new[] { polyline[0] }).ToArray();
            bool below = input.Above.WeldType == WeldTypeEnum.None && input.Below.WeldType != WeldTypeEnum.None;
            var line = new List<Vector3[]> { polyline };
            return CreateWeld(model, owner, secondary, cs, input, below ? new List<Vector3[]>() : line, below ? line : new List<Vector3[]>(), null);
        }

        /// <summary>
        /// The weld body is the given solid, else a square bar of the weld size along each seam line; null when there is neither
        /// solid nor seam line. The body is kept in the weld's local coordinates.
        /// </summary>
        static Weld CreateWeld(StruWalkerModel model, Entity owner, Entity secondary, CoordinateSystem cs, WeldInputData input, List<Vector3[]> above, List<Vector3[]> below, BrepSolid solid)
        {
            above = above ?? new List<Vector3[]>();
            below = below ?? new List<Vector3[]>();
            if (solid == null)
            {
                solid = new BrepSolid();
                AddSeams(solid, above, input.Above.Size);
                AddSeams(solid, below, input.Below.Size);
            }
            else solid = solid.Clone();
            if (!solid.Lumps.Any()) return null;
            solid.TransformGlobalToLocal(cs);
            return new Weld(model)
            {
                Body = new Body(model, solid, false),
                EntityTransform = cs,
                InputData = input,
                SecondaryEntity = secondary,
                ParentEntity = owner,
                AboveLines = above,
                BelowLines = below,
            };
        }

        static void AddSeams(BrepSolid solid, List<Vector3[]> lines, double size)
        {
            if (size <= 0) size = 1;
            foreach (var line in lines)
                for (int i = 1; i < line.Length; i++)
                {
                    Vector3 path = line[i] - line[i - 1];
                    if (path.LengthSquared() < 1e-12) continue;
                    Vector3 u = SolidBuilder.Perpendicular(path), v = path.GetNormalizedCopy() * u;
                    solid.Lumps.Add(SolidBuilder.Prism(new List<List<Vector3>> { SolidBuilder.Ring(line[i - 1], u, v, size / Math.Sqrt(2), 4) }, path));
                }
        }

        public void SetHistory(WeldHistoryEnum history, bool unused) { History = history; }

        internal override void WriteSpecial(XElement e)
        {
            e.SetAttributeValue("History", History);
            if (SecondaryEntity != null) e.SetAttributeValue("Secondary", ParentModel.WrittenIndex(SecondaryEntity));
            if (ErrorList != null) e.SetAttributeValue("ErrorList", ErrorList);
            if (InputData != null)
                e.Add(new XElement("WeldInput", Properties(InputData), new XElement("Above", Properties(InputData.Above)), new XElement("Below", Properties(InputData.Below))));
            e.Add(Lines("AboveLine", AboveLines), Lines("BelowLine", BelowLines));
            if (Supplemental != null) e.Add(new XElement("Supplemental", Properties(Supplemental)));
        }

        internal override void ReadSpecial(XElement e, List<Entity> entities)
        {
            History = (WeldHistoryEnum)Enum.Parse(typeof(WeldHistoryEnum), (string)e.Attribute("History"));
            var secondary = (int?)e.Attribute("Secondary");
            if (secondary != null) SecondaryEntity = entities[secondary.Value];
            ErrorList = (string)e.Attribute("ErrorList");
            var input = e.Element("WeldInput");
            if (input != null)
            {
                InputData = new WeldInputData();
                SetProperties(InputData, input);
                SetProperties(InputData.Above, input.Element("Above"));
                SetProperties(InputData.Below, input.Element("Below"));
            }
            AboveLines = e.Elements("AboveLine").Select(ReadLine).ToList();
            BelowLines = e.Elements("BelowLine").Select(ReadLine).ToList();
            var s = e.Element("Supplemental");
            if (s != null)
            {
                Supplemental = new SupplementalWeldDataTekla(0, false, 0, 0, null);
                SetProperties(Supplemental, s);
            }
        }

        static IEnumerable<XElement> Lines(string name, List<Vector3[]> lines)
        {
            return lines.Select(l => new XElement(name, string.Join(";", l.Select(p => p.ToString()))));
        }

        static Vector3[] ReadLine(XElement e)
        {
            return e.Value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(Vector3.Parse).ToArray();
        }

        /// <summary>Writable enum, bool, string, double and Length properties as XML attributes.</summary>
        static IEnumerable<XAttribute> Properties(object o)
        {
            foreach (var p in o.GetType().GetProperties().Where(p => p.GetSetMethod() != null))
            {
                var v = p.GetValue(o);
                if (v is Length) v = ((Length)v).Millimeters;
                if (v is double || v is bool || v is string || v is Enum) yield return new XAttribute(p.Name, v is double ? ((double)v).ToString("R", CultureInfo.InvariantCulture) : v.ToString());
            }
        }

        static void SetProperties(object o, XElement e)
        {
            foreach (var p in o.GetType().GetProperties().Where(p => p.GetSetMethod() != null))
            {
                var a = (string)e.Attribute(p.Name);
                if (a == null) continue;
                var t = p.PropertyType;
                object v = t.IsEnum ? Enum.Parse(t, a) : t == typeof(bool) ? bool.Parse(a) : t == typeof(string) ? a
                    : t == typeof(Length) ? (Length)double.Parse(a, CultureInfo.InvariantCulture) : (object)double.Parse(a, CultureInfo.InvariantCulture);
                p.SetValue(o, v);
            }
        }
    }
}
