// Stand-in for the maker's review document (AC.Applications.StruWalker.Controls.StruWalkerDocument) and its zip file.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Xml.Linq;
using AC.Applications.StruWalker.Controls.Model;
using AC.Shared.Utility;

namespace AC.Applications.StruWalker.Controls
{
    public class AdditionalSerialisedData
    {
    }

    /// <summary>The review document: models plus display settings; saved as a zip holding one XML document.</summary>
    public partial class StruWalkerDocument
    {
        public enum FileVersion : byte { V6 = 6, V8 = 8, V8_2 = 82, V8_3 = 83 }
        public enum FileFormat { Zip }

        const string EntryName = "document.xml";

        public StruWalkerDocument() : this((byte)FileVersion.V8) { }
        public StruWalkerDocument(byte version) { DocumentFileVersion = version; }

        public byte DocumentFileVersion { get; set; }
        public string ModelID { get; set; }
        public UnitsOfMeasurement Units { get; set; }
        public Color AmbientColor { get; set; }
        public Color GridColor { get; set; }
        public bool DisplayGrid { get; set; }
        public List<StruWalkerModel> Models { get; } = new List<StruWalkerModel>();

        public void AddModel(StruWalkerModel model)
        {
            model.ParentDocument = this;
            Models.Add(model);
        }

        partial void WriteExtra(XElement e);
        partial void ReadExtra(XElement e);

        public void SerializeToFile(string path, FileFormat format, AdditionalSerialisedData additionalData)
        {
            var e = new XElement("StruWalkerDocument",
                new XAttribute("Version", DocumentFileVersion), new XAttribute("Units", Units),
                new XAttribute("AmbientColor", AmbientColor.ToArgb()), new XAttribute("GridColor", GridColor.ToArgb()),
                new XAttribute("DisplayGrid", DisplayGrid));
            if (ModelID != null) e.SetAttributeValue("ModelID", ModelID);
            foreach (var m in Models) e.Add(m.ToXml());
            WriteExtra(e);
            using (var file = File.Create(path))
            using (var zip = new ZipArchive(file, ZipArchiveMode.Create))
            using (var s = zip.CreateEntry(EntryName).Open())
                new XDocument(e).Save(s);
        }

        /// <summary>Reads a file written by SerializeToFile; throws InvalidDataException (or an IO exception) when it cannot.</summary>
        public static StruWalkerDocument DeserializeFromFile(string path, AdditionalSerialisedData additionalData)
        {
            XElement e;
            using (var zip = new ZipArchive(File.OpenRead(path), ZipArchiveMode.Read))
            {
                var entry = zip.GetEntry(EntryName);
                if (entry == null) throw new InvalidDataException("Not a review file: " + path);
                using (var s = entry.Open()) e = XDocument.Load(s).Root;
            }
            if (e.Name != "StruWalkerDocument") throw new InvalidDataException("Not a review file: " + path);
            var doc = new StruWalkerDocument((byte)(int)e.Attribute("Version"))
            {
                ModelID = (string)e.Attribute("ModelID"),
                Units = (UnitsOfMeasurement)Enum.Parse(typeof(UnitsOfMeasurement), (string)e.Attribute("Units")),
                AmbientColor = Color.FromArgb((int)e.Attribute("AmbientColor")),
                GridColor = Color.FromArgb((int)e.Attribute("GridColor")),
                DisplayGrid = (bool)e.Attribute("DisplayGrid"),
            };
            foreach (var m in e.Elements("Model")) doc.AddModel(StruWalkerModel.FromXml(m));
            doc.ReadExtra(e);
            return doc;
        }
    }
}
