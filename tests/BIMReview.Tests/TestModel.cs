using System;
using System.Globalization;
using System.IO;
using System.Xml.Linq;

namespace BIMReview.Tests
{
    /// <summary>
    /// Writes a model folder (model.xml, format of stubs/Tekla.Structures/Model/ModelStore.cs) with the given
    /// content and points HOST_MODEL_PATH at it; Dispose clears the variable and deletes the folder.
    /// </summary>
    internal sealed class TestModel : IDisposable
    {
        public readonly string Folder;

        /// <param name="content">Children of the Model element: objects, AdvancedOption, View, Selection, ProjectInfo.</param>
        public TestModel(params object[] content)
        {
            Folder = Path.Combine(Path.GetTempPath(), "BIMReviewTest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            new XDocument(new XElement("Model", new XAttribute("Name", "TestModel"), new XAttribute("Version", "2016i"), content)).Save(FileName);
            Environment.SetEnvironmentVariable("HOST_MODEL_PATH", Folder);
        }

        public string FileName
        {
            get { return Path.Combine(Folder, "model.xml"); }
        }

        /// <summary>The model file as it is now (to check what was written back).</summary>
        public XDocument Read()
        {
            return XDocument.Load(FileName);
        }

        /// <summary>An object element, e.g. Object("Beam", guid, new XAttribute("Profile", "HEA300"), UserProperty("A", 1)).</summary>
        public static XElement Object(string kind, string guid, params object[] content)
        {
            return new XElement(kind, new XAttribute("Guid", guid), content);
        }

        /// <summary>A user property typed by the value (string, double or int).</summary>
        public static XElement UserProperty(string name, object value)
        {
            return Property("UserProperty", name, value);
        }

        public static XElement ReportProperty(string name, object value)
        {
            return Property("ReportProperty", name, value);
        }

        public static XElement Option(string name, string value)
        {
            return new XElement("AdvancedOption", new XAttribute("Name", name), new XAttribute("Value", value));
        }

        private static XElement Property(string element, string name, object value)
        {
            string type = value is double ? "double" : value is int ? "int" : "string";
            return new XElement(element, new XAttribute("Name", name), new XAttribute("Type", type),
                new XAttribute("Value", Convert.ToString(value, CultureInfo.InvariantCulture)));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("HOST_MODEL_PATH", null);
            Directory.Delete(Folder, true);
        }
    }
}
