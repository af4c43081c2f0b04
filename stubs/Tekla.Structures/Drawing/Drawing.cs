// Stand-in for the host's drawings (Tekla.Structures.Drawing): the drawing list of model.xml (<DrawingData Kind= Name=>, its properties as any object's).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Tekla.Structures.Model;

namespace Tekla.Structures.Model
{
    /// <summary>A drawing's record in the model file; its properties answer by its ID like any object's.</summary>
    internal class DrawingData : ModelObject
    {
        internal XElement Element;

        internal override void ReadXml(XElement e)
        {
            base.ReadXml(e);
            Element = new XElement(e);
        }

        internal override void WriteXml(XElement e)
        {
            base.WriteXml(e);
            foreach (XAttribute a in Element.Attributes().Where(a => e.Attribute(a.Name) == null))
                e.SetAttributeValue(a.Name, a.Value);
        }
    }
}

namespace Tekla.Structures.Drawing
{
    public abstract class Drawing
    {
        internal DrawingData Data;

        internal Identifier Identifier { get { return Data.Identifier; } }

        public string Name { get { return (string)Data.Element.Attribute("Name") ?? ""; } }
    }

    public class GADrawing : Drawing { }
    public class MultiDrawing : Drawing { }
    public class AssemblyDrawing : Drawing { }
    public class SinglePartDrawing : Drawing { }
    public class CastUnitDrawing : Drawing { }

    public class DrawingHandler
    {
        /// <summary>All drawings of the open model, each of the class its Kind names.</summary>
        public DrawingEnumerator GetDrawings()
        {
            ModelData data = ModelStore.Current();
            var drawings = data == null ? new List<Drawing>() : data.Objects.OfType<DrawingData>().Select(d =>
            {
                var drawing = (Drawing)Activator.CreateInstance(typeof(Drawing).Assembly.GetType("Tekla.Structures.Drawing." + (string)d.Element.Attribute("Kind")));
                drawing.Data = d;
                return drawing;
            }).ToList();
            return new DrawingEnumerator(drawings);
        }
    }

    public class DrawingEnumerator : IEnumerator
    {
        readonly List<Drawing> mDrawings;
        int mIndex = -1;

        internal DrawingEnumerator(List<Drawing> drawings)
        {
            mDrawings = drawings;
        }

        /// <summary>Whether instances are fetched while enumerating; they always are here.</summary>
        public bool SelectInstances { get; set; } = true;

        public Drawing Current { get { return mDrawings[mIndex]; } }

        object IEnumerator.Current { get { return Current; } }

        public bool MoveNext() { return ++mIndex < mDrawings.Count; }

        public void Reset() { mIndex = -1; }
    }
}
