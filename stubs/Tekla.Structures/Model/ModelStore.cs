// Stand-in for the host's model database: model.xml in the folder named by HOST_MODEL_PATH, read and written back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Tekla.Structures.Geometry3d;

namespace Tekla.Structures.Model
{
    /// <summary>One reading of model.xml: model name, options, views, selection and objects.</summary>
    internal class ModelData
    {
        internal string FileName;
        internal string Folder;
        internal DateTime Stamp;
        internal long Length;
        internal string Name;
        internal string Version;
        internal XElement ProjectInfo;
        internal readonly Dictionary<string, string> Options = new Dictionary<string, string>();
        internal readonly List<string> Views = new List<string>();
        internal readonly List<Guid> Selection = new List<Guid>();
        internal readonly List<ModelObject> Objects = new List<ModelObject>();
        internal readonly Dictionary<Guid, ModelObject> ByGuid = new Dictionary<Guid, ModelObject>();
        internal readonly Dictionary<int, ModelObject> ById = new Dictionary<int, ModelObject>();

        internal IEnumerable<ModelObject> ChildrenOf(ModelObject father)
        {
            return Objects.Where(o => o.Father == father);
        }
    }

    internal static class ModelStore
    {
        internal const string Variable = "HOST_MODEL_PATH";
        private static readonly object mLock = new object();
        private static ModelData mCache;

        internal static string FilePath()
        {
            string folder = Environment.GetEnvironmentVariable(Variable);
            if (string.IsNullOrEmpty(folder))
                return null;
            string file = Path.Combine(folder, "model.xml");
            return File.Exists(file) ? file : null;
        }

        /// <summary>The open model as the file now holds it; null when no model folder is set or found.</summary>
        internal static ModelData Current()
        {
            string file = FilePath();
            if (file == null)
                return null;
            lock (mLock)
            {
                var info = new FileInfo(file);
                if (mCache == null || mCache.FileName != file || mCache.Stamp != info.LastWriteTimeUtc || mCache.Length != info.Length)
                    mCache = Load(file, info);
                return mCache;
            }
        }

        /// <summary>Reads the file, retrying while another process is writing it.</summary>
        private static XDocument Read(string file)
        {
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                        return XDocument.Load(stream);
                }
                catch (Exception e) when ((e is IOException || e is System.Xml.XmlException) && attempt < 20)
                {
                    Thread.Sleep(50);
                }
            }
        }

        private static ModelData Load(string file, FileInfo info)
        {
            XElement root = Read(file).Root;
            var data = new ModelData { FileName = file, Folder = Path.GetDirectoryName(file), Stamp = info.LastWriteTimeUtc, Length = info.Length };
            data.Name = (string)root.Attribute("Name") ?? Path.GetFileName(data.Folder);
            data.Version = (string)root.Attribute("Version") ?? "";
            data.ProjectInfo = root.Element("ProjectInfo") ?? new XElement("ProjectInfo");
            foreach (XElement option in root.Elements("AdvancedOption"))
                data.Options[(string)option.Attribute("Name")] = ((string)option.Attribute("Value") ?? "").Replace("%MODEL%", data.Folder);
            foreach (XElement view in root.Elements("View"))
                data.Views.Add((string)view.Attribute("Name"));
            XElement selection = root.Element("Selection");
            if (selection != null)
                data.Selection.AddRange(selection.Value.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Select(g => new Guid(g)));
            LoadObjects(root, null, data);
            return data;
        }

        /// <summary>Each element named after a ModelObject class of this namespace is one object; nested ones belong to their father.</summary>
        private static void LoadObjects(XElement parent, ModelObject father, ModelData data)
        {
            foreach (XElement element in parent.Elements())
            {
                Type type = ObjectType(element.Name.LocalName);
                if (type == null)
                    continue;
                var modelObject = (ModelObject)Activator.CreateInstance(type, true);
                modelObject.Data = data;
                modelObject.Father = father;
                modelObject.ReadXml(element);
                if (modelObject.Identifier.ID == 0)
                    modelObject.Identifier.ID = data.Objects.Count + 1;
                data.Objects.Add(modelObject);
                data.ByGuid[modelObject.Identifier.GUID] = modelObject;
                data.ById[modelObject.Identifier.ID] = modelObject;
                LoadObjects(element, modelObject, data);
            }
        }

        private static Type ObjectType(string name)
        {
            Type type = typeof(ModelObject).Assembly.GetType("Tekla.Structures.Model." + name);
            return type != null && !type.IsAbstract && typeof(ModelObject).IsAssignableFrom(type) ? type : null;
        }

        /// <summary>Applies a change to the file as it is now, so other processes' changes are kept.</summary>
        internal static bool Update(Action<XElement> change)
        {
            string file = FilePath();
            if (file == null)
                return false;
            lock (mLock)
            {
                XDocument document = Read(file);
                change(document.Root);
                string temporary = file + "." + System.Diagnostics.Process.GetCurrentProcess().Id + ".tmp";
                document.Save(temporary);
                File.Copy(temporary, file, true);
                File.Delete(temporary);
                mCache = null;
            }
            return true;
        }

        /// <summary>Writes the object's own fields back over its element (nested objects stay).</summary>
        internal static bool Save(ModelObject modelObject)
        {
            return Update(root =>
            {
                XElement element = root.Descendants().First(e => ObjectType(e.Name.LocalName) != null
                    && (string)e.Attribute("Guid") != null && new Guid((string)e.Attribute("Guid")) == modelObject.Identifier.GUID);
                element.RemoveAttributes();
                element.Elements().Where(e => ObjectType(e.Name.LocalName) == null).Remove();
                modelObject.WriteXml(element);
            });
        }

        internal static object ParseValue(XElement property)
        {
            string value = (string)property.Attribute("Value") ?? "";
            switch ((string)property.Attribute("Type"))
            {
                case "double": return double.Parse(value, CultureInfo.InvariantCulture);
                case "int": return int.Parse(value, CultureInfo.InvariantCulture);
                default: return value;
            }
        }

        internal static XElement PropertyElement(string elementName, string name, object value)
        {
            string type = value is double ? "double" : value is int ? "int" : "string";
            return new XElement(elementName, new XAttribute("Name", name), new XAttribute("Type", type),
                new XAttribute("Value", Convert.ToString(value, CultureInfo.InvariantCulture)));
        }

        internal static Point ParsePoint(string text)
        {
            double[] c = text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            return new Point(c[0], c[1], c[2]);
        }

        internal static string PointText(Point point)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", point.X, point.Y, point.Z);
        }
    }
}
