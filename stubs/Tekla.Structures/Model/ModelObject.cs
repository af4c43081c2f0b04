// Stand-in for the host's model objects (ModelObject, Part and its kinds, Assembly, Phase) read from model.xml.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Tekla.Structures.Geometry3d;

namespace Tekla.Structures.Model
{
    public abstract partial class ModelObject
    {
        internal ModelData Data;
        internal ModelObject Father;
        private Phase mPhase;
        private readonly Dictionary<string, object> mOwnUserProperties = new Dictionary<string, object>();
        private readonly Dictionary<string, object> mOwnReportProperties = new Dictionary<string, object>();

        public Identifier Identifier { get; set; } = new Identifier();

        internal virtual void ReadXml(XElement e)
        {
            Identifier.GUID = new Guid((string)e.Attribute("Guid"));
            Identifier.ID = (int?)e.Attribute("Id") ?? 0;
            foreach (XElement property in e.Elements("UserProperty"))
                mUserProperties[(string)property.Attribute("Name")] = ModelStore.ParseValue(property);
            foreach (XElement property in e.Elements("ReportProperty"))
                mReportProperties[(string)property.Attribute("Name")] = ModelStore.ParseValue(property);
            XElement phase = e.Element("Phase");
            if (phase != null)
                mPhase = new Phase { PhaseNumber = (int)phase.Attribute("Number"), PhaseName = (string)phase.Attribute("Name") ?? "" };
        }

        internal virtual void WriteXml(XElement e)
        {
            e.SetAttributeValue("Guid", Identifier.GUID.ToString());
            e.SetAttributeValue("Id", Identifier.ID);
            foreach (var property in mUserProperties)
                e.Add(ModelStore.PropertyElement("UserProperty", property.Key, property.Value));
            foreach (var property in mReportProperties)
                e.Add(ModelStore.PropertyElement("ReportProperty", property.Key, property.Value));
            if (mPhase != null)
                e.Add(new XElement("Phase", new XAttribute("Number", mPhase.PhaseNumber), new XAttribute("Name", mPhase.PhaseName ?? "")));
        }

        private static bool Get<T>(Dictionary<string, object> properties, string name, ref T value)
        {
            object found;
            if (!properties.TryGetValue(name, out found) || !(found is T))
                return false;
            value = (T)found;
            return true;
        }

        private static bool Fill<T>(Dictionary<string, object> properties, IEnumerable names, ref Hashtable values)
        {
            if (values == null)
                values = new Hashtable();
            foreach (var property in properties)
                if (property.Value is T && (names == null || names.Cast<object>().Contains(property.Key)))
                    values[property.Key] = property.Value;
            return true;
        }

        private bool Set(string name, object value)
        {
            mUserProperties[name] = value;
            return ModelStore.Save(this);
        }

        public bool GetUserProperty(string name, ref string value) { return Get(mUserProperties, name, ref value); }
        public bool GetUserProperty(string name, ref double value) { return Get(mUserProperties, name, ref value); }
        public bool GetUserProperty(string name, ref int value) { return Get(mUserProperties, name, ref value); }
        public bool SetUserProperty(string name, string value) { return Set(name, value); }
        public bool SetUserProperty(string name, double value) { return Set(name, value); }
        public bool SetUserProperty(string name, int value) { return Set(name, value); }
        public bool GetAllUserProperties(ref Hashtable values) { return Fill<object>(mUserProperties, null, ref values); }
        public bool GetStringUserProperties(ref Hashtable values) { return Fill<string>(mUserProperties, null, ref values); }
        public bool GetDoubleUserProperties(ref Hashtable values) { return Fill<double>(mUserProperties, null, ref values); }
        public bool GetIntegerUserProperties(ref Hashtable values) { return Fill<int>(mUserProperties, null, ref values); }

        /// <summary>
        /// Only names stored as ReportProperty elements in the file answer here, and any other name
        /// returns false; the host instead works out template attributes such as LENGTH or WEIGHT
        /// from the object itself.
        /// </summary>
        public bool GetReportProperty(string name, ref string value) { return Get(mReportProperties, name, ref value); }
        public bool GetReportProperty(string name, ref double value) { return Get(mReportProperties, name, ref value); }
        public bool GetReportProperty(string name, ref int value) { return Get(mReportProperties, name, ref value); }
        public bool GetStringReportProperties(ArrayList names, ref Hashtable values) { return Fill<string>(mReportProperties, names, ref values); }
        public bool GetDoubleReportProperties(ArrayList names, ref Hashtable values) { return Fill<double>(mReportProperties, names, ref values); }
        public bool GetIntegerReportProperties(ArrayList names, ref Hashtable values) { return Fill<int>(mReportProperties, names, ref values); }

        /// <summary>False when the model file gives the object no phase.</summary>
        public bool GetPhase(out Phase phase)
        {
            phase = mPhase == null ? null : new Phase { PhaseNumber = mPhase.PhaseNumber, PhaseName = mPhase.PhaseName };
            return mPhase != null;
        }

        public bool SetPhase(Phase phase)
        {
            mPhase = new Phase { PhaseNumber = phase.PhaseNumber, PhaseName = phase.PhaseName };
            return ModelStore.Save(this);
        }
    }

    public class Phase
    {
        public int PhaseNumber { get; set; }
        public string PhaseName { get; set; } = "";
    }

    public class Profile
    {
        public string ProfileString { get; set; } = "";
    }

    public class Material
    {
        public string MaterialString { get; set; } = "";
    }

    public abstract partial class Part : ModelObject
    {
        public string Name { get; set; } = "";
        public string Class { get; set; } = "";
        public string Finish { get; set; } = "";
        public Profile Profile { get; set; } = new Profile();
        public Material Material { get; set; } = new Material();

        public Assembly GetAssembly()
        {
            // Null for a part that is not nested inside an Assembly element of the file; in the
            // host every part belongs to an assembly.
            return Father as Assembly;
        }

        internal override void ReadXml(XElement e)
        {
            base.ReadXml(e);
            Name = (string)e.Attribute("Name") ?? "";
            Class = (string)e.Attribute("Class") ?? "";
            Finish = (string)e.Attribute("Finish") ?? "";
            Profile.ProfileString = (string)e.Attribute("Profile") ?? "";
            Material.MaterialString = (string)e.Attribute("Material") ?? "";
            ReadGeometry(e);
        }

        partial void ReadGeometry(XElement e);
        partial void WriteGeometry(XElement e);

        internal override void WriteXml(XElement e)
        {
            base.WriteXml(e);
            e.SetAttributeValue("Name", Name);
            e.SetAttributeValue("Class", Class);
            e.SetAttributeValue("Finish", Finish);
            e.SetAttributeValue("Profile", Profile.ProfileString);
            e.SetAttributeValue("Material", Material.MaterialString);
            WriteGeometry(e);
        }
    }

    public partial class Beam : Part
    {
        public Point StartPoint { get; set; } = new Point();
        public Point EndPoint { get; set; } = new Point();

        internal override void ReadXml(XElement e)
        {
            base.ReadXml(e);
            StartPoint = ModelStore.ParsePoint((string)e.Attribute("StartPoint") ?? "0 0 0");
            EndPoint = ModelStore.ParsePoint((string)e.Attribute("EndPoint") ?? "0 0 0");
        }

        internal override void WriteXml(XElement e)
        {
            base.WriteXml(e);
            e.SetAttributeValue("StartPoint", ModelStore.PointText(StartPoint));
            e.SetAttributeValue("EndPoint", ModelStore.PointText(EndPoint));
        }
    }

    public class Contour
    {
        public ArrayList ContourPoints { get; set; } = new ArrayList();

        internal void ReadXml(XElement e)
        {
            foreach (XElement point in e.Elements("ContourPoint"))
                ContourPoints.Add(new ContourPoint(ModelStore.ParsePoint(point.Value)));
        }

        internal void WriteXml(XElement e)
        {
            foreach (Point point in ContourPoints)
                e.Add(new XElement("ContourPoint", ModelStore.PointText(point)));
        }
    }

    public class ContourPoint : Point
    {
        public ContourPoint(Point point)
            : base(point)
        {
        }
    }

    public partial class ContourPlate : Part
    {
        public Contour Contour { get; set; } = new Contour();

        internal override void ReadXml(XElement e)
        {
            base.ReadXml(e);
            Contour.ReadXml(e);
        }

        internal override void WriteXml(XElement e)
        {
            base.WriteXml(e);
            Contour.WriteXml(e);
        }
    }

    public partial class PolyBeam : Part
    {
        public Contour Contour { get; set; } = new Contour();

        internal override void ReadXml(XElement e)
        {
            base.ReadXml(e);
            Contour.ReadXml(e);
        }

        internal override void WriteXml(XElement e)
        {
            base.WriteXml(e);
            Contour.WriteXml(e);
        }
    }

    public partial class Assembly : ModelObject
    {
        private Guid mMainPart;

        public enum AssemblyTypeEnum
        {
            IN_SITU_ASSEMBLY,
            PRECAST_ASSEMBLY,
            STEEL_ASSEMBLY,
            TIMBER_ASSEMBLY,
            UNKNOWN_ASSEMBLY
        }

        public string Name { get; set; } = "";
        internal AssemblyTypeEnum AssemblyType = AssemblyTypeEnum.STEEL_ASSEMBLY;

        internal override void ReadXml(XElement e)
        {
            base.ReadXml(e);
            Name = (string)e.Attribute("Name") ?? "";
            mMainPart = e.Attribute("MainPart") == null ? Guid.Empty : new Guid((string)e.Attribute("MainPart"));
            if (e.Attribute("Type") != null)
                AssemblyType = (AssemblyTypeEnum)Enum.Parse(typeof(AssemblyTypeEnum), (string)e.Attribute("Type"));
        }

        internal override void WriteXml(XElement e)
        {
            base.WriteXml(e);
            e.SetAttributeValue("Name", Name);
            if (mMainPart != Guid.Empty)
                e.SetAttributeValue("MainPart", mMainPart.ToString());
            e.SetAttributeValue("Type", AssemblyType.ToString());
        }

        /// <summary>The part named by MainPart, else the assembly's first part.</summary>
        public ModelObject GetMainPart()
        {
            ModelObject main;
            if (mMainPart != Guid.Empty && Data.ByGuid.TryGetValue(mMainPart, out main))
                return main;
            return Data.ChildrenOf(this).OfType<Part>().FirstOrDefault();
        }

        public ArrayList GetSecondaries()
        {
            ModelObject main = GetMainPart();
            return new ArrayList(Data.ChildrenOf(this).OfType<Part>().Where(p => p != main).ToArray());
        }

        public ArrayList GetSubAssemblies()
        {
            return new ArrayList(Data.ChildrenOf(this).OfType<Assembly>().ToArray());
        }

        public AssemblyTypeEnum GetAssemblyType()
        {
            return AssemblyType;
        }
    }
}
