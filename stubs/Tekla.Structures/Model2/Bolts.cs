// Stand-in for the host's bolt groups (BoltGroup, BoltArray, BoltCircle): fields from model.xml, positions computed from the group's points and spacing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Tekla.Structures.Geometry3d;

namespace Tekla.Structures.Model
{
    public abstract class BoltGroup : ModelObject
    {
        public enum BoltTypeEnum { BOLT_TYPE_SITE, BOLT_TYPE_WORKSHOP }
        public enum BoltHoleTypeEnum { HOLE_TYPE_OVERSIZED, HOLE_TYPE_SLOTTED }

        /// <summary>Both spellings that the callers use name one value.</summary>
        public enum BoltRotateSlotsEnum
        {
            BOLT_ROTATE_SLOTS_PARALLEL,
            BOLT_ROTATE_SLOTS_ODD,
            BOLT_ROTATE_SLOTS_EVEN,
            ROTATE_SLOTS_ODD = BOLT_ROTATE_SLOTS_ODD,
            ROTATE_SLOTS_EVEN = BOLT_ROTATE_SLOTS_EVEN
        }

        static readonly string[] msFlags = { "Bolt", "Washer1", "Washer2", "Washer3", "Nut1", "Nut2", "Hole1", "Hole2", "Hole3", "Hole4", "Hole5" };
        static readonly string[] msSizes = { "BoltSize", "Tolerance", "CutLength", "SlottedHoleX", "SlottedHoleY" };
        Guid mPartToBoltTo, mPartToBeBolted;
        List<Guid> mOtherParts = new List<Guid>();

        public bool Bolt { get; set; } = true;
        public bool Washer1 { get; set; }
        public bool Washer2 { get; set; }
        public bool Washer3 { get; set; }
        public bool Nut1 { get; set; }
        public bool Nut2 { get; set; }
        public bool Hole1 { get; set; }
        public bool Hole2 { get; set; }
        public bool Hole3 { get; set; }
        public bool Hole4 { get; set; }
        public bool Hole5 { get; set; }
        public double BoltSize { get; set; }
        public double Tolerance { get; set; }
        public double CutLength { get; set; }
        public double SlottedHoleX { get; set; }
        public double SlottedHoleY { get; set; }
        public string BoltStandard { get; set; } = "";
        public BoltTypeEnum BoltType { get; set; }
        public BoltHoleTypeEnum HoleType { get; set; }
        public BoltRotateSlotsEnum RotateSlots { get; set; }

        /// <summary>Group points and the bolt axis (global); the group's x axis runs from the first point to the second.</summary>
        internal Point FirstPosition = new Point(), SecondPosition = new Point(1, 0, 0);
        internal Vector Normal = new Vector(0, 0, 1);

        /// <summary>
        /// Tekla's PartToBoltTo and PartToBeBolted can also be set, but here they are read-only.
        /// Each is looked up by its stored GUID in the loaded model and gives null when that GUID
        /// is not found.
        /// </summary>
        public Part PartToBoltTo { get { return Find(mPartToBoltTo) as Part; } }
        public Part PartToBeBolted { get { return Find(mPartToBeBolted) as Part; } }
        public ArrayList OtherPartsToBolt { get { return new ArrayList(mOtherParts.Select(Find).OfType<Part>().ToArray()); } }

        public ArrayList GetOtherPartsToBolt()
        {
            return OtherPartsToBolt;
        }

        internal bool Bolts(Part part)
        {
            Guid g = part.Identifier.GUID;
            return g == mPartToBoltTo || g == mPartToBeBolted || mOtherParts.Contains(g);
        }

        /// <summary>Bolt axis is local z: the normal made square to the first-to-second direction.</summary>
        internal CoordinateSystem GlobalCoordinateSystem()
        {
            Vector x = new Vector(SecondPosition - FirstPosition);
            return new CoordinateSystem(FirstPosition, x, Normal.Cross(x));
        }

        public CoordinateSystem GetCoordinateSystem()
        {
            return WorkPlaneHandler.ToCurrent(GlobalCoordinateSystem());
        }

        /// <summary>Positions in the group's local x/y plane.</summary>
        internal abstract IEnumerable<Point> LocalPositions();

        /// <summary>Bolt positions in the current work plane.</summary>
        public ArrayList BoltPositions
        {
            get
            {
                // The positions are worked out again on every read from the group's points, normal
                // and spacings, whereas Tekla fills BoltPositions when the host inserts or selects
                // the group.
                var frame = new Frame(GlobalCoordinateSystem());
                return new ArrayList(LocalPositions().Select(p => WorkPlaneHandler.ToCurrent(frame.ToGlobal(p))).ToArray());
            }
        }

        internal static List<double> Distances(string text)
        {
            return (text ?? "0").Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToList();
        }

        internal override void ReadXml(XElement e)
        {
            base.ReadXml(e);
            foreach (string flag in msFlags)
                if (e.Attribute(flag) != null)
                    GetType().GetProperty(flag).SetValue(this, (bool)e.Attribute(flag));
            foreach (string size in msSizes)
                GetType().GetProperty(size).SetValue(this, ParseDouble(e, size));
            BoltStandard = (string)e.Attribute("BoltStandard") ?? "";
            BoltType = ParseEnum<BoltTypeEnum>(e, "BoltType");
            HoleType = ParseEnum<BoltHoleTypeEnum>(e, "HoleType");
            RotateSlots = ParseEnum<BoltRotateSlotsEnum>(e, "RotateSlots");
            FirstPosition = ModelStore.ParsePoint((string)e.Attribute("FirstPosition") ?? "0 0 0");
            SecondPosition = ModelStore.ParsePoint((string)e.Attribute("SecondPosition") ?? "1 0 0");
            Normal = new Vector(ModelStore.ParsePoint((string)e.Attribute("Normal") ?? "0 0 1"));
            mPartToBoltTo = e.Attribute("PartToBoltTo") == null ? Guid.Empty : new Guid((string)e.Attribute("PartToBoltTo"));
            mPartToBeBolted = e.Attribute("PartToBeBolted") == null ? Guid.Empty : new Guid((string)e.Attribute("PartToBeBolted"));
            mOtherParts = ((string)e.Attribute("OtherPartsToBolt") ?? "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Select(g => new Guid(g)).ToList();
        }

        internal override void WriteXml(XElement e)
        {
            base.WriteXml(e);
            foreach (string flag in msFlags)
                e.SetAttributeValue(flag, GetType().GetProperty(flag).GetValue(this));
            foreach (string size in msSizes)
                e.SetAttributeValue(size, Text((double)GetType().GetProperty(size).GetValue(this)));
            e.SetAttributeValue("BoltStandard", BoltStandard);
            e.SetAttributeValue("BoltType", BoltType);
            e.SetAttributeValue("HoleType", HoleType);
            e.SetAttributeValue("RotateSlots", RotateSlots);
            e.SetAttributeValue("FirstPosition", ModelStore.PointText(FirstPosition));
            e.SetAttributeValue("SecondPosition", ModelStore.PointText(SecondPosition));
            e.SetAttributeValue("Normal", ModelStore.PointText(Normal));
            e.SetAttributeValue("PartToBoltTo", mPartToBoltTo);
            e.SetAttributeValue("PartToBeBolted", mPartToBeBolted);
            e.SetAttributeValue("OtherPartsToBolt", string.Join(" ", mOtherParts));
        }
    }

    /// <summary>Rows along x: the first bolt StartPointOffset.Dx from the first point, then BoltDistX apart; columns BoltDistY apart, centred on the x axis.</summary>
    public class BoltArray : BoltGroup
    {
        internal string DistX = "0", DistY = "0";
        public Offset StartPointOffset { get; set; } = new Offset();

        internal override IEnumerable<Point> LocalPositions()
        {
            var xs = new List<double> { StartPointOffset.Dx };
            foreach (double d in Distances(DistX).Where(d => d != 0))
                xs.Add(xs[xs.Count - 1] + d);
            var ys = new List<double> { 0 };
            foreach (double d in Distances(DistY).Where(d => d != 0))
                ys.Add(ys[ys.Count - 1] + d);
            double centre = ys[ys.Count - 1] / 2;
            return xs.SelectMany(x => ys.Select(y => new Point(x, y - centre + StartPointOffset.Dy, StartPointOffset.Dz)));
        }

        internal override void ReadXml(XElement e)
        {
            base.ReadXml(e);
            DistX = (string)e.Attribute("BoltDistX") ?? "0";
            DistY = (string)e.Attribute("BoltDistY") ?? "0";
            Point o = ModelStore.ParsePoint((string)e.Attribute("StartPointOffset") ?? "0 0 0");
            StartPointOffset = new Offset { Dx = o.X, Dy = o.Y, Dz = o.Z };
        }

        internal override void WriteXml(XElement e)
        {
            base.WriteXml(e);
            e.SetAttributeValue("BoltDistX", DistX);
            e.SetAttributeValue("BoltDistY", DistY);
            e.SetAttributeValue("StartPointOffset", ModelStore.PointText(new Point(StartPointOffset.Dx, StartPointOffset.Dy, StartPointOffset.Dz)));
        }
    }

    /// <summary>NumberOfBolts evenly round a circle of Diameter centred on the first point, starting on the x axis.</summary>
    public class BoltCircle : BoltGroup
    {
        public double NumberOfBolts { get; set; }
        public double Diameter { get; set; }

        internal override IEnumerable<Point> LocalPositions()
        {
            int n = (int)NumberOfBolts;
            return Enumerable.Range(0, n).Select(i => new Point(Diameter / 2 * Math.Cos(2 * Math.PI * i / n), Diameter / 2 * Math.Sin(2 * Math.PI * i / n), 0));
        }

        internal override void ReadXml(XElement e)
        {
            base.ReadXml(e);
            NumberOfBolts = ParseDouble(e, "NumberOfBolts");
            Diameter = ParseDouble(e, "Diameter");
        }

        internal override void WriteXml(XElement e)
        {
            base.WriteXml(e);
            e.SetAttributeValue("NumberOfBolts", Text(NumberOfBolts));
            e.SetAttributeValue("Diameter", Text(Diameter));
        }
    }
}
