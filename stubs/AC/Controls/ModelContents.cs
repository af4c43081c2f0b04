// Stand-in for the maker's model contents beside entities (AC.Applications.StruWalker.Controls: Grid, drawing and NC file references, Gantt charts, profiles, weld standard) and their part of the review file.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AC.Applications.StruWalker.Controls.Model;
using AC.Applications.StruWalker.Controls.Profiles;
using AC.Applications.StruWalker.Controls.Welding;
using AC.Shared.Geometry;
using AC.Shared.Utility;

namespace AC.Applications.StruWalker.Controls
{
    public partial class StruWalkerModel
    {
        internal readonly List<Entity> mWritten = new List<Entity>();
        internal readonly List<Entity> mRead = new List<Entity>();
        List<Entity> mWrittenOrder;

        /// <summary>Position of an entity among the entity elements written by the current SerializeToFile.</summary>
        internal int WrittenIndex(Entity entity) { return mWrittenOrder.IndexOf(entity); }

        public Weld.WeldStandard WeldStandard { get; set; }
        public Matrix4 ModelTransform { get; set; } = Matrix4.Identity;
        public Grid Grid { get; set; } = new Grid();
        public DrawingsContainer DrawingsContainer { get; } = new DrawingsContainer();
        public CamFileContainer CamFileContainer { get; } = new CamFileContainer();
        public Dictionary<AttributeDefinition, GanttChartDocument> GanttCharts { get; } = new Dictionary<AttributeDefinition, GanttChartDocument>();
        public List<Profile> Profiles { get; } = new List<Profile>();

        /// <summary>Adds the profile unless one of the same type and name is there.</summary>
        public void AddProfile(Profile profile)
        {
            if (!Profiles.Any(p => p.GetType() == profile.GetType() && p.Name == profile.Name)) Profiles.Add(profile);
        }

        partial void WriteExtra(XElement e)
        {
            var written = mWrittenOrder = mWritten.ToList();
            mWritten.Clear();
            var elements = e.Elements("Entity").ToList();
            for (int i = 0; i < written.Count; i++) written[i].WriteSpecial(elements[i]);
            e.SetAttributeValue("WeldStandard", WeldStandard);
            e.SetAttributeValue("ModelTransform", DocumentXml.Format(ModelTransform));
            if (Grid != null) e.Add(Grid.ToXml());
            e.Add(new XElement("Drawings", DrawingsContainer.Files.Select(f => new XElement("Drawing", new XAttribute("Path", f.Path), new XAttribute("Type", f.Type)))));
            e.Add(new XElement("CamFiles", CamFileContainer.Files.Select(f => new XElement("CamFile", new XAttribute("Folder", f.First), new XAttribute("Name", f.Second)))));
            foreach (var g in GanttCharts) e.Add(g.Value.ToXml(AttributeDefinitions.IndexOf(g.Key), written));
            foreach (var p in Profiles) e.Add(p.ToXml());
        }

        partial void ReadExtra(XElement e)
        {
            var read = mRead.ToList();
            mRead.Clear();
            var elements = e.Elements("Entity").ToList();
            for (int i = 0; i < read.Count; i++) read[i].ReadSpecial(elements[i], read);
            WeldStandard = (Weld.WeldStandard)Enum.Parse(typeof(Weld.WeldStandard), (string)e.Attribute("WeldStandard"));
            ModelTransform = DocumentXml.ParseMatrix((string)e.Attribute("ModelTransform"));
            var grid = e.Element("Grid");
            Grid = grid == null ? null : Grid.FromXml(grid);
            foreach (var d in e.Element("Drawings").Elements())
                DrawingsContainer.GetOrAddDXFFile((string)d.Attribute("Path"), (DrawingFile.DrawingType)Enum.Parse(typeof(DrawingFile.DrawingType), (string)d.Attribute("Type")));
            foreach (var c in e.Element("CamFiles").Elements()) CamFileContainer.AddCamFile((string)c.Attribute("Folder"), (string)c.Attribute("Name"));
            foreach (var g in e.Elements("GanttChart"))
            {
                var chart = GanttChartDocument.FromXml(g, this, read);
                GanttCharts.Add(chart.Definition, chart);
            }
            foreach (var p in e.Elements("Profile")) Profiles.Add(Profile.FromXml(p));
        }
    }

    public class GridLine
    {
        public GridLine(string label, Vector3 start, Vector3 end) { Label = label; Start = start; End = end; }
        public string Label { get; }
        public Vector3 Start { get; }
        public Vector3 End { get; }
    }

    /// <summary>Labelled levels (heights) of a grid.</summary>
    public class GridLevels : List<KeyValuePair<string, double>>
    {
        public void Add(string label, double z) { Add(new KeyValuePair<string, double>(label, z)); }
    }

    public class Grid
    {
        public List<GridLine> Lines { get; } = new List<GridLine>();
        public GridLevels GridLevels { get; } = new GridLevels();

        public void AddGridLine(string label, Vector3 start, Vector3 end) { Lines.Add(new GridLine(label, start, end)); }

        internal XElement ToXml()
        {
            return new XElement("Grid",
                Lines.Select(l => new XElement("Line", new XAttribute("Label", l.Label ?? ""), new XAttribute("Start", l.Start), new XAttribute("End", l.End))),
                GridLevels.Select(l => new XElement("Level", new XAttribute("Label", l.Key ?? ""), new XAttribute("Z", l.Value))));
        }

        internal static Grid FromXml(XElement e)
        {
            var grid = new Grid();
            foreach (var l in e.Elements("Line")) grid.AddGridLine((string)l.Attribute("Label"), Vector3.Parse((string)l.Attribute("Start")), Vector3.Parse((string)l.Attribute("End")));
            foreach (var l in e.Elements("Level")) grid.GridLevels.Add((string)l.Attribute("Label"), (double)l.Attribute("Z"));
            return grid;
        }
    }

    /// <summary>A drawing file referenced by the model (by full path).</summary>
    public class DrawingFile
    {
        /// <summary>0 means no drawing type.</summary>
        public enum DrawingType { View = 1, Assembly = 2, GeneralArrangement = 3, Multi = 4 }

        public DrawingFile(string path, DrawingType type) { Path = path; Type = type; }
        public string Path { get; }
        public DrawingType Type { get; }
    }

    public class DrawingsContainer
    {
        public List<DrawingFile> Files { get; } = new List<DrawingFile>();

        /// <summary>The reference to this file (paths compared without case), added when new.</summary>
        public DrawingFile GetOrAddDXFFile(string path, DrawingFile.DrawingType type)
        {
            var file = Files.FirstOrDefault(f => string.Equals(f.Path, path, StringComparison.OrdinalIgnoreCase));
            if (file == null) Files.Add(file = new DrawingFile(path, type));
            return file;
        }
    }

    /// <summary>NC (CAM) files referenced by the model as folder and file name; each pair once.</summary>
    public class CamFileContainer
    {
        public List<Pair<string, string>> Files { get; } = new List<Pair<string, string>>();

        public void AddCamFile(string folder, string fileName)
        {
            if (!Files.Any(f => f.First == folder && f.Second == fileName)) Files.Add(new Pair<string, string>(folder, fileName));
        }
    }

    /// <summary>A Gantt chart: project/task tables, the entities of each task (by task ID text) and the weekly working times.</summary>
    public class GanttChartDocument
    {
        public GanttChartDocument(AttributeDefinition definition, StruWalkerModel model, DataSet data, Dictionary<object, List<Entity>> entityIDMap, Dictionary<string, Pair<bool, List<DateTime>>> weekdaySchedule)
        {
            Definition = definition;
            ParentModel = model;
            Data = data;
            TaskEntities = entityIDMap.ToDictionary(p => p.Key.ToString(), p => p.Value);
            WeekdaySchedule = weekdaySchedule;
        }

        public AttributeDefinition Definition { get; }
        public StruWalkerModel ParentModel { get; }
        public DataSet Data { get; }
        public Dictionary<string, List<Entity>> TaskEntities { get; }
        public Dictionary<string, Pair<bool, List<DateTime>>> WeekdaySchedule { get; }

        internal XElement ToXml(int definition, List<Entity> entities)
        {
            var text = new StringWriter();
            Data.WriteXml(text, XmlWriteMode.WriteSchema);
            return new XElement("GanttChart", new XAttribute("Definition", definition),
                new XElement("Data", XElement.Parse(text.ToString())),
                TaskEntities.Select(t => new XElement("Task", new XAttribute("ID", t.Key), new XAttribute("Entities", string.Join(" ", t.Value.Select(x => entities.IndexOf(x)))))),
                WeekdaySchedule.Select(d => new XElement("Day", new XAttribute("Name", d.Key), new XAttribute("Working", d.Value.First),
                    d.Value.Second.Select(t => new XElement("Time", t)))));
        }

        internal static GanttChartDocument FromXml(XElement e, StruWalkerModel model, List<Entity> entities)
        {
            var data = new DataSet();
            data.ReadXml(e.Element("Data").Elements().First().CreateReader(), XmlReadMode.ReadSchema);
            var map = e.Elements("Task").ToDictionary(t => (object)(string)t.Attribute("ID"),
                t => ((string)t.Attribute("Entities")).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(i => entities[int.Parse(i)]).ToList());
            var days = e.Elements("Day").ToDictionary(d => (string)d.Attribute("Name"),
                d => new Pair<bool, List<DateTime>>((bool)d.Attribute("Working"), d.Elements("Time").Select(t => (DateTime)t).ToList()));
            return new GanttChartDocument(model.AttributeDefinitions[(int)e.Attribute("Definition")], model, data, map, days);
        }
    }
}
