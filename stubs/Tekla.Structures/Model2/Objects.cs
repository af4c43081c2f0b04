// Stand-in for the host's grids, reinforcement, tasks and scenarios (Grid, GridPlane, Reinforcement, SingleRebar, RebarGroup, RebarGeometry, Task, TaskDependency, HierarchicObject) read from model.xml.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Tekla.Structures.Geometry3d;

namespace Tekla.Structures.Geometry3d
{
    public class PolyLine
    {
        public ArrayList Points { get; set; } = new ArrayList();
    }
}

namespace Tekla.Structures.Model.Reinforcing
{
    internal static class NamespaceMarker
    {
    }
}

namespace Tekla.Structures.Model
{
    /// <summary>Base of the model's objects (named by the callers' aliases).</summary>
    public abstract class Object
    {
    }

    public abstract partial class ModelObject : Object
    {
        public enum ModelObjectEnum { UNKNOWN, GRID }

        internal Guid ParseGuid(XElement e, string name)
        {
            return e.Attribute(name) == null ? Guid.Empty : new Guid((string)e.Attribute(name));
        }

        internal ModelObject Find(Guid guid)
        {
            ModelObject found;
            return Data != null && Data.ByGuid.TryGetValue(guid, out found) ? found : null;
        }
    }

    public partial class ModelObjectSelector
    {
        public ModelObjectEnumerator GetAllObjectsWithType(ModelObject.ModelObjectEnum type)
        {
            // Objects match when their class name equals the enum name, ignoring case, so GRID
            // gives the Grid objects. Tekla's enum has many more object types than the two here.
            return new ModelObjectEnumerator(mData.Objects.Where(o => o.GetType().Name.Equals(type.ToString(), StringComparison.OrdinalIgnoreCase)));
        }
    }

    public class Plane
    {
        public Point Origin { get; set; } = new Point();
        public Vector AxisX { get; set; } = new Vector(1, 0, 0);
        public Vector AxisY { get; set; } = new Vector(0, 1, 0);
    }

    /// <summary>Coordinates: the first absolute, the rest steps ("n*d" repeats d n times); labels space separated.</summary>
    public class Grid : ModelObject
    {
        static readonly string[] msFields = { "CoordinateX", "CoordinateY", "CoordinateZ", "LabelX", "LabelY", "LabelZ" };
        static readonly string[] msExtensions = { "ExtensionLeftX", "ExtensionLeftY", "ExtensionLeftZ", "ExtensionRightX", "ExtensionRightY", "ExtensionRightZ" };

        public string CoordinateX { get; set; } = "0";
        public string CoordinateY { get; set; } = "0";
        public string CoordinateZ { get; set; } = "0";
        public string LabelX { get; set; } = "";
        public string LabelY { get; set; } = "";
        public string LabelZ { get; set; } = "";
        public double ExtensionLeftX { get; set; }
        public double ExtensionLeftY { get; set; }
        public double ExtensionLeftZ { get; set; }
        public double ExtensionRightX { get; set; }
        public double ExtensionRightY { get; set; }
        public double ExtensionRightZ { get; set; }

        internal static List<double> Coordinates(string text)
        {
            var result = new List<double>();
            foreach (string item in text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = item.Split('*');
                int count = parts.Length == 2 ? int.Parse(parts[0], CultureInfo.InvariantCulture) : 1;
                double step = double.Parse(parts[parts.Length - 1], CultureInfo.InvariantCulture);
                for (int i = 0; i < count; i++)
                    result.Add(result.Count == 0 ? step : result[result.Count - 1] + step);
            }
            return result;
        }

        internal override void ReadXml(XElement e)
        {
            base.ReadXml(e);
            foreach (string name in msFields)
                GetType().GetProperty(name).SetValue(this, (string)e.Attribute(name) ?? (name.StartsWith("C") ? "0" : ""));
            foreach (string name in msExtensions)
                GetType().GetProperty(name).SetValue(this, ParseDouble(e, name));
        }

        internal override void WriteXml(XElement e)
        {
            base.WriteXml(e);
            foreach (string name in msFields)
                e.SetAttributeValue(name, GetType().GetProperty(name).GetValue(this));
            foreach (string name in msExtensions)
                e.SetAttributeValue(name, Text((double)GetType().GetProperty(name).GetValue(this)));
        }
    }

    /// <summary>A plane of its grid (nested under it), found by Label on the grid's X, Y or Z labels; it spans the grid's other two directions.</summary>
    public class GridPlane : ModelObject
    {
        public string Label { get; set; } = "";
        public double ExtensionLeft { get; set; }
        public double ExtensionRight { get; set; }

        public Plane Plane
        {
            get
            {
                // The plane is derived on every read from the father grid rather than stored as in
                // Tekla. The first of the X, Y or Z label lists that holds Label picks the axis,
                // and First throws when none does. For example, with CoordinateX "0 2*3000",
                // LabelX "A B C" and Label "B", the origin x is 3000 and the plane spans the Y and
                // Z ranges.
                var grid = (Grid)Father;
                var c = new[] { Grid.Coordinates(grid.CoordinateX), Grid.Coordinates(grid.CoordinateY), Grid.Coordinates(grid.CoordinateZ) };
                var labels = new[] { grid.LabelX, grid.LabelY, grid.LabelZ }.Select(l => l.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).ToList()).ToArray();
                int axis = Enumerable.Range(0, 3).First(a => labels[a].Contains(Label));
                double[] origin = { c[0][0], c[1][0], c[2][0] };
                origin[axis] = c[axis][labels[axis].IndexOf(Label)];
                int u = axis == 0 ? 1 : 0, v = axis == 2 ? 1 : 2;
                var du = new double[3];
                var dv = new double[3];
                du[u] = c[u][c[u].Count - 1] - c[u][0];
                dv[v] = c[v][c[v].Count - 1] - c[v][0];
                Point o = new Point(origin[0], origin[1], origin[2]);
                return new Plane
                {
                    Origin = WorkPlaneHandler.ToCurrent(o),
                    AxisX = WorkPlaneHandler.DirToCurrent(new Vector(du[0], du[1], du[2])),
                    AxisY = WorkPlaneHandler.DirToCurrent(new Vector(dv[0], dv[1], dv[2]))
                };
            }
        }

        internal override void ReadXml(XElement e)
        {
            base.ReadXml(e);
            Label = (string)e.Attribute("Label") ?? "";
            ExtensionLeft = ParseDouble(e, "ExtensionLeft");
            ExtensionRight = ParseDouble(e, "ExtensionRight");
        }

        internal override void WriteXml(XElement e)
        {
            base.WriteXml(e);
            e.SetAttributeValue("Label", Label);
            e.SetAttributeValue("ExtensionLeft", Text(ExtensionLeft));
            e.SetAttributeValue("ExtensionRight", Text(ExtensionRight));
        }
    }

    public class RebarGeometry
    {
        public PolyLine Shape { get; set; } = new PolyLine();
        public double Diameter { get; set; }
    }

    /// <summary>Reinforcement of the part it is nested under; points global in the file, given in the current plane.</summary>
    public abstract class Reinforcement : ModelObject
    {
        public string Name { get; set; } = "";
        public int Class { get; set; }
        public string Grade { get; set; } = "";
        public string Size { get; set; } = "";
        internal List<Point> Points = new List<Point>();

        public abstract int GetNumberOfRebars();

        internal abstract IEnumerable<Point> Bar(int index);

        public RebarGeometry GetSingleRebar(int index, bool withHooks)
        {
            // withHooks is ignored, so the same points come back either way, whereas Tekla adds
            // the hook geometry when it is true.
            return new RebarGeometry
            {
                Shape = new PolyLine { Points = new ArrayList(Bar(index).Select(WorkPlaneHandler.ToCurrent).ToArray()) },
                Diameter = double.Parse(Size, CultureInfo.InvariantCulture)
            };
        }

        internal override void ReadXml(XElement e)
        {
            base.ReadXml(e);
            Name = (string)e.Attribute("Name") ?? "";
            Class = (int?)e.Attribute("Class") ?? 0;
            Grade = (string)e.Attribute("Grade") ?? "";
            Size = (string)e.Attribute("Size") ?? "0";
            Points = e.Elements("Point").Select(p => ModelStore.ParsePoint(p.Value)).ToList();
        }

        internal override void WriteXml(XElement e)
        {
            base.WriteXml(e);
            e.SetAttributeValue("Name", Name);
            e.SetAttributeValue("Class", Class);
            e.SetAttributeValue("Grade", Grade);
            e.SetAttributeValue("Size", Size);
            foreach (Point p in Points)
                e.Add(new XElement("Point", ModelStore.PointText(p)));
        }
    }

    public class SingleRebar : Reinforcement
    {
        public override int GetNumberOfRebars() { return 1; }

        internal override IEnumerable<Point> Bar(int index) { return Points; }
    }

    /// <summary>Bars of the first bar's shape, each moved by the next of Spacings along SpacingDirection.</summary>
    public class RebarGroup : Reinforcement
    {
        string mSpacings = "";
        Vector mDirection = new Vector(1, 0, 0);

        List<double> Offsets()
        {
            var offsets = new List<double> { 0 };
            foreach (double s in BoltGroup.Distances(mSpacings))
                offsets.Add(offsets[offsets.Count - 1] + s);
            return offsets;
        }

        public override int GetNumberOfRebars() { return Offsets().Count; }

        internal override IEnumerable<Point> Bar(int index)
        {
            Vector move = Offsets()[index] * mDirection.GetNormal();
            return Points.Select(p => p + move);
        }

        internal override void ReadXml(XElement e)
        {
            base.ReadXml(e);
            mSpacings = (string)e.Attribute("Spacings") ?? "";
            mDirection = new Vector(ModelStore.ParsePoint((string)e.Attribute("SpacingDirection") ?? "1 0 0"));
        }

        internal override void WriteXml(XElement e)
        {
            base.WriteXml(e);
            e.SetAttributeValue("Spacings", mSpacings);
            e.SetAttributeValue("SpacingDirection", ModelStore.PointText(mDirection));
        }
    }

    public class HierarchicObject : ModelObject
    {
        public string Name { get; set; } = "";

        internal override void ReadXml(XElement e)
        {
            base.ReadXml(e);
            Name = (string)e.Attribute("Name") ?? "";
        }

        internal override void WriteXml(XElement e)
        {
            base.WriteXml(e);
            e.SetAttributeValue("Name", Name);
        }
    }

    public class TaskScenario : HierarchicObject
    {
    }

    /// <summary>A task of a scenario; its children are the objects named in Members and the tasks nested under it.</summary>
    public class Task : ModelObject
    {
        static readonly string[] msDates = { "PlannedStartDate", "PlannedEndDate", "ActualStartDate", "ActualEndDate" };
        Guid mScenario;
        List<Guid> mMembers = new List<Guid>();

        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
        public DateTime PlannedStartDate { get; set; }
        public DateTime PlannedEndDate { get; set; }
        public DateTime ActualStartDate { get; set; }
        public DateTime ActualEndDate { get; set; }
        public int Completeness { get; set; }
        public bool Critical { get; set; }

        public TaskScenario Scenario { get { return Find(mScenario) as TaskScenario; } }

        public ModelObjectEnumerator GetFathers()
        {
            return new ModelObjectEnumerator(Father is Task ? new[] { Father } : new ModelObject[0]);
        }

        public ModelObjectEnumerator GetChildren()
        {
            return new ModelObjectEnumerator(mMembers.Select(Find).Where(o => o != null).Concat(Data.ChildrenOf(this).OfType<Task>()));
        }

        internal override void ReadXml(XElement e)
        {
            base.ReadXml(e);
            Name = (string)e.Attribute("Name") ?? "";
            Description = (string)e.Attribute("Description") ?? "";
            foreach (string name in msDates)
                if (e.Attribute(name) != null)
                    GetType().GetProperty(name).SetValue(this, DateTime.Parse((string)e.Attribute(name), CultureInfo.InvariantCulture));
            Completeness = (int?)e.Attribute("Completeness") ?? 0;
            Critical = (bool?)e.Attribute("Critical") ?? false;
            mScenario = ParseGuid(e, "Scenario");
            mMembers = ((string)e.Attribute("Members") ?? "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Select(g => new Guid(g)).ToList();
        }

        internal override void WriteXml(XElement e)
        {
            base.WriteXml(e);
            e.SetAttributeValue("Name", Name);
            e.SetAttributeValue("Description", Description);
            foreach (string name in msDates)
                e.SetAttributeValue(name, ((DateTime)GetType().GetProperty(name).GetValue(this)).ToString("s", CultureInfo.InvariantCulture));
            e.SetAttributeValue("Completeness", Completeness);
            e.SetAttributeValue("Critical", Critical);
            e.SetAttributeValue("Scenario", mScenario);
            e.SetAttributeValue("Members", string.Join(" ", mMembers));
        }
    }

    /// <summary>A link between two tasks (Primary, Secondary GUIDs).</summary>
    public class TaskDependency : ModelObject
    {
        Guid mPrimary, mSecondary;

        /// <summary>
        /// Primary and Secondary stay private here, with no public accessors, unlike Tekla's
        /// TaskDependency, which exposes both tasks as properties.
        /// </summary>
        internal override void ReadXml(XElement e)
        {
            base.ReadXml(e);
            mPrimary = ParseGuid(e, "Primary");
            mSecondary = ParseGuid(e, "Secondary");
        }

        internal override void WriteXml(XElement e)
        {
            base.WriteXml(e);
            e.SetAttributeValue("Primary", mPrimary);
            e.SetAttributeValue("Secondary", mSecondary);
        }
    }
}
