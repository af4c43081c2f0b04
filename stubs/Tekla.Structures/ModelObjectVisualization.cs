// Stand-in for the host's temporary object colouring (Model.UI.ModelObjectVisualization, Color): records the colours in <model folder>/colours.xml.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Tekla.Structures.Model.UI
{
    public class Color
    {
        public Color(double red, double green, double blue) { Red = red; Green = green; Blue = blue; }
        public double Red { get; set; }
        public double Green { get; set; }
        public double Blue { get; set; }
    }

    public static class ModelObjectVisualization
    {
        private static string FileName { get { return Path.Combine(new Model().GetInfo().ModelPath, "colours.xml"); } }

        public static bool SetTemporaryState(List<ModelObject> modelObjects, Color color)
        {
            string file = FileName;
            XElement root = File.Exists(file) ? XElement.Load(file) : new XElement("Colours");
            foreach (ModelObject modelObject in modelObjects)
            {
                string guid = modelObject.Identifier.GUID.ToString();
                root.Elements("Object").Where(e => (string)e.Attribute("Guid") == guid).Remove();
                root.Add(new XElement("Object", new XAttribute("Guid", guid),
                    new XAttribute("Color", string.Format(CultureInfo.InvariantCulture, "{0:0.###} {1:0.###} {2:0.###}", color.Red, color.Green, color.Blue))));
            }
            root.Save(file);
            return true;
        }

        public static bool ClearAllTemporaryStates()
        {
            // Deletes only the record file, unlike the host, which resets the temporary colours in
            // its model views; File.Delete ignores a missing file.
            File.Delete(FileName);
            return true;
        }
    }
}
