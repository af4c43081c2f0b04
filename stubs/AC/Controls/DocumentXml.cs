// Stand-in for the maker's document file format (namespace AC.Applications.StruWalker.Controls.Model): XML helpers of the review file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using AC.Shared.Utility;

namespace AC.Applications.StruWalker.Controls.Model
{
    /// <summary>A list with positions, for writing references by index; the first Listed items are the owner's own list.</summary>
    internal class RefList<T> : List<T> where T : class
    {
        readonly Dictionary<T, int> mPositions = new Dictionary<T, int>();

        public RefList(IEnumerable<T> items)
        {
            foreach (var x in items) Reach(x);
            Listed = Count;
        }

        public int Listed { get; }

        public void Reach(T x)
        {
            if (x != null && !mPositions.ContainsKey(x)) { mPositions.Add(x, Count); Add(x); }
        }

        public int Position(T x) { return x != null && mPositions.TryGetValue(x, out int i) ? i : -1; }
    }

    /// <summary>Value and type encoding of the review file; other value types can be added by EncodeExtra/DecodeExtra.</summary>
    internal static partial class DocumentXml
    {
        static partial void EncodeExtra(object value, ref string type, ref string text);
        static partial void DecodeExtra(string type, string text, ref object value);

        public static Type FindType(string name)
        {
            var t = Type.GetType(name) ?? typeof(DocumentXml).Assembly.GetType(name);
            if (t == null) throw new InvalidDataException("Unknown attribute type " + name);
            return t;
        }

        public static void SetRef<T>(XElement e, string name, T x, RefList<T> list) where T : class
        {
            int i = list.Position(x);
            if (i >= 0) e.SetAttributeValue(name, i);
        }

        public static T Ref<T>(XElement e, string name, List<T> list) where T : class
        {
            var i = (int?)e.Attribute(name);
            return i == null ? null : list[i.Value];
        }

        public static void WriteAttributes(XElement e, Dictionary<AttributeDefinition, object> attributes, RefList<AttributeDefinition> defs)
        {
            foreach (var pair in attributes)
            {
                if (pair.Value == null) continue;
                string type = null, text = null;
                Encode(pair.Value, ref type, ref text);
                e.Add(new XElement("A", new XAttribute("D", defs.Position(pair.Key)), new XAttribute("T", type), new XAttribute("V", text)));
            }
        }

        public static void ReadAttributes(XElement e, Dictionary<AttributeDefinition, object> attributes, List<AttributeDefinition> defs)
        {
            foreach (var a in e.Elements("A"))
                attributes[defs[(int)a.Attribute("D")]] = Decode((string)a.Attribute("T"), (string)a.Attribute("V"));
        }

        static void Encode(object v, ref string type, ref string text)
        {
            if (v is string) { type = "string"; text = (string)v; }
            else if (v is int) { type = "int"; text = XmlConvert.ToString((int)v); }
            else if (v is float) { type = "float"; text = XmlConvert.ToString((float)v); }
            else if (v is double) { type = "double"; text = XmlConvert.ToString((double)v); }
            else if (v is bool) { type = "bool"; text = XmlConvert.ToString((bool)v); }
            else if (v is DateTime) { type = "DateTime"; text = XmlConvert.ToString((DateTime)v, XmlDateTimeSerializationMode.RoundtripKind); }
            else if (v is Length) { type = "Length"; text = XmlConvert.ToString(((Length)v).Millimeters); }
            else if (v is Area) { type = "Area"; text = XmlConvert.ToString(((Area)v).MillimetersSquared); }
            else if (v is Volume) { type = "Volume"; text = XmlConvert.ToString(((Volume)v).MillimetersCubed); }
            else if (v is Mass) { type = "Mass"; text = XmlConvert.ToString(((Mass)v).Kilograms); }
            else EncodeExtra(v, ref type, ref text);
            if (type == null) throw new NotSupportedException("Attribute value of type " + v.GetType() + " cannot be saved");
        }

        static object Decode(string type, string text)
        {
            switch (type)
            {
                case "string": return text;
                case "int": return XmlConvert.ToInt32(text);
                case "float": return XmlConvert.ToSingle(text);
                case "double": return XmlConvert.ToDouble(text);
                case "bool": return XmlConvert.ToBoolean(text);
                case "DateTime": return XmlConvert.ToDateTime(text, XmlDateTimeSerializationMode.RoundtripKind);
                case "Length": return (Length)XmlConvert.ToDouble(text);
                case "Area": return (Area)XmlConvert.ToDouble(text);
                case "Volume": return (Volume)XmlConvert.ToDouble(text);
                case "Mass": return (Mass)XmlConvert.ToDouble(text);
            }
            object value = null;
            DecodeExtra(type, text, ref value);
            if (value == null) throw new InvalidDataException("Unknown attribute value type " + type);
            return value;
        }
    }
}
