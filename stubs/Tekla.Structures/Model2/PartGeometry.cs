// Stand-in for the host's part geometry (solid, coordinate system, centre line, position, deforming, offsets, bolts and rebar of a part).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Tekla.Structures.Geometry3d;

namespace Tekla.Structures.Model
{
    public class Position
    {
        public enum DepthEnum { MIDDLE, FRONT, BEHIND }
        public enum PlaneEnum { MIDDLE, LEFT, RIGHT }
        public enum RotationEnum { FRONT, TOP, BACK, BELOW }

        public DepthEnum Depth { get; set; }
        public double DepthOffset { get; set; }
        public PlaneEnum Plane { get; set; }
        public double PlaneOffset { get; set; }
        public RotationEnum Rotation { get; set; }
        public double RotationOffset { get; set; }
    }

    public class DeformingData
    {
        public double Cambering { get; set; }
    }

    public class Offset
    {
        public double Dx { get; set; }
        public double Dy { get; set; }
        public double Dz { get; set; }
    }

    public abstract partial class ModelObject
    {
        /// <summary>Coordinates are given in the current work plane whenever they are read, so there is nothing to fetch.</summary>
        public bool Select()
        {
            // Unlike Tekla Structures, where Select reads the object's properties from the model
            // by its identifier, this stub refreshes nothing and only reports whether the object
            // came from the loaded model.
            return Data != null;
        }

        internal static T ParseEnum<T>(XElement e, string name) where T : struct
        {
            return e.Attribute(name) == null ? default(T) : (T)Enum.Parse(typeof(T), (string)e.Attribute(name));
        }

        internal static double ParseDouble(XElement e, string name)
        {
            return e.Attribute(name) == null ? 0.0 : double.Parse((string)e.Attribute(name), CultureInfo.InvariantCulture);
        }

        internal static string Text(double value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }
    }

    public abstract partial class Part
    {
        public enum CastUnitTypeEnum { CAST_IN_PLACE, PRECAST }

        public Position Position { get; set; } = new Position();
        public DeformingData DeformingData { get; set; } = new DeformingData();

        partial void ReadGeometry(XElement e)
        {
            Position.Depth = ParseEnum<Position.DepthEnum>(e, "Depth");
            Position.Plane = ParseEnum<Position.PlaneEnum>(e, "Plane");
            Position.Rotation = ParseEnum<Position.RotationEnum>(e, "Rotation");
            Position.DepthOffset = ParseDouble(e, "DepthOffset");
            Position.PlaneOffset = ParseDouble(e, "PlaneOffset");
            Position.RotationOffset = ParseDouble(e, "RotationOffset");
            DeformingData.Cambering = ParseDouble(e, "Cambering");
            var beam = this as Beam;
            if (beam != null)
            {
                beam.StartPointOffset = ReadOffset(e, "StartPointOffset");
                beam.EndPointOffset = ReadOffset(e, "EndPointOffset");
            }
        }

        partial void WriteGeometry(XElement e)
        {
            e.SetAttributeValue("Depth", Position.Depth);
            e.SetAttributeValue("Plane", Position.Plane);
            e.SetAttributeValue("Rotation", Position.Rotation);
            e.SetAttributeValue("DepthOffset", Text(Position.DepthOffset));
            e.SetAttributeValue("PlaneOffset", Text(Position.PlaneOffset));
            e.SetAttributeValue("RotationOffset", Text(Position.RotationOffset));
            e.SetAttributeValue("Cambering", Text(DeformingData.Cambering));
            var beam = this as Beam;
            if (beam != null)
            {
                e.SetAttributeValue("StartPointOffset", ModelStore.PointText(new Point(beam.StartPointOffset.Dx, beam.StartPointOffset.Dy, beam.StartPointOffset.Dz)));
                e.SetAttributeValue("EndPointOffset", ModelStore.PointText(new Point(beam.EndPointOffset.Dx, beam.EndPointOffset.Dy, beam.EndPointOffset.Dz)));
            }
        }

        static Offset ReadOffset(XElement e, string name)
        {
            Point p = ModelStore.ParsePoint((string)e.Attribute(name) ?? "0 0 0");
            return new Offset { Dx = p.X, Dy = p.Y, Dz = p.Z };
        }

        /// <summary>Reference line (beams: start and end less their offsets in the member's axes; poly beams: their points) in global coordinates.</summary>
        internal List<Point> GlobalPath()
        {
            var beam = this as Beam;
            if (beam != null)
            {
                Vector x = new Vector(beam.EndPoint - beam.StartPoint).GetNormal(), y = Shapes.Up(x), z = x.Cross(y);
                Func<Point, Offset, Point> shift = (p, o) => p + o.Dx * x + o.Dy * y + o.Dz * z;
                return new List<Point> { shift(beam.StartPoint, beam.StartPointOffset), shift(beam.EndPoint, beam.EndPointOffset) };
            }
            var poly = this as PolyBeam;
            if (poly != null)
                return poly.Contour.ContourPoints.Cast<Point>().Select(p => new Point(p)).ToList();
            return ((ContourPlate)this).Contour.ContourPoints.Cast<Point>().Select(p => new Point(p)).ToList();
        }

        internal double PlateThickness()
        {
            return Shapes.Section(Profile.ProfileString)[0].Select(c => c[0]).Max() * 2;
        }

        /// <summary>The part's solid in global coordinates; all creation types give the same solid.</summary>
        internal Solid GlobalSolid()
        {
            if (this is ContourPlate)
            {
                string profile = Profile.ProfileString;
                var number = System.Text.RegularExpressions.Regex.Match(profile, @"\d+(\.\d+)?");
                double thickness = Catalogs.CatalogData.Profile(profile) == null && number.Success ? double.Parse(number.Value, CultureInfo.InvariantCulture) : PlateThickness();
                return Shapes.Plate(GlobalPath(), thickness);
            }
            return Shapes.Sweep(Shapes.Section(Profile.ProfileString), GlobalPath());
        }

        /// <summary>Null for a plate of fewer than three contour points, which the host cannot build.</summary>
        public Solid GetSolid()
        {
            return this is ContourPlate && GlobalPath().Count < 3 ? null : GlobalSolid().ToCurrent();
        }

        public Solid GetSolid(Solid.SolidCreationTypeEnum type)
        {
            // The creation type is ignored, so every type gives the same uncut solid, whereas
            // Tekla Structures builds a different solid for each type, for example a raw solid
            // without cuts and fittings.
            return GetSolid();
        }

        /// <summary>Global: members start at their first point along their first segment, y up; plates in their contour's plane.</summary>
        internal CoordinateSystem GlobalCoordinateSystem()
        {
            List<Point> path = GlobalPath();
            Vector x = new Vector(path[1] - path[0]);
            Vector y = this is ContourPlate ? Solid.Newell(path).Cross(x) : Shapes.Up(x);
            return new CoordinateSystem(path[0], x, y);
        }

        public CoordinateSystem GetCoordinateSystem()
        {
            return WorkPlaneHandler.ToCurrent(GlobalCoordinateSystem());
        }

        /// <summary>Members: their reference points; plates: the middle line of the contour's extent along the plate's x axis.</summary>
        public ArrayList GetCenterLine(bool withCutsFittings)
        {
            // The withCutsFittings argument is ignored and the line comes from the uncut reference
            // geometry, whereas Tekla Structures changes the centre line for cuts and fittings
            // when the argument is true.
            List<Point> path = GlobalPath();
            if (this is ContourPlate)
            {
                var frame = new Frame(GlobalCoordinateSystem());
                List<Point> local = path.Select(frame.ToLocal).ToList();
                double midY = (local.Min(p => p.Y) + local.Max(p => p.Y)) / 2;
                path = new List<Point> { frame.ToGlobal(new Point(local.Min(p => p.X), midY, 0)), frame.ToGlobal(new Point(local.Max(p => p.X), midY, 0)) };
            }
            return new ArrayList(path.Select(WorkPlaneHandler.ToCurrent).ToArray());
        }

        /// <summary>Bolt groups that bolt this part.</summary>
        public ModelObjectEnumerator GetBolts()
        {
            return new ModelObjectEnumerator(Data.Objects.OfType<BoltGroup>().Where(b => b.Bolts(this)));
        }

        /// <summary>Reinforcement held by this part (nested under it in the model file).</summary>
        public ModelObjectEnumerator GetReinforcements()
        {
            return new ModelObjectEnumerator(Data.ChildrenOf(this).OfType<Reinforcement>());
        }
    }

    public partial class Beam
    {
        public Offset StartPointOffset { get; set; } = new Offset();
        public Offset EndPointOffset { get; set; } = new Offset();
    }
}

namespace Tekla.Structures.Model
{
    public abstract partial class ModelObject
    {
        /// <summary>An object made by the caller (not read from the model) answers with the properties of the model's object (or drawing) of its identifier.</summary>
        ModelObject Resolved()
        {
            ModelData data = Data == null ? ModelStore.Current() : null;
            ModelObject found;
            if (data != null && (Identifier.GUID != Guid.Empty ? data.ByGuid.TryGetValue(Identifier.GUID, out found) : data.ById.TryGetValue(Identifier.ID, out found)))
                return found;
            return this;
        }

        Dictionary<string, object> mUserProperties { get { return Resolved().mOwnUserProperties; } }
        Dictionary<string, object> mReportProperties { get { return Resolved().mOwnReportProperties; } }
    }
}
