// Stand-in for the maker's entity geometry (AC.Applications.StruWalker.Controls.Body, Entity transform/body/colour) and its part of the review file.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using AC.Applications.StruWalker.Controls.Model;
using AC.Shared.Geometry;
using AC.Shared.Geometry.SolidModel;
using AC.Shared.Geometry.SolidModel.Engine;

namespace AC.Applications.StruWalker.Controls
{
    /// <summary>The solid of an entity (in the entity's local coordinates), kept compressed, with attributes of its own.</summary>
    public class Body : AttributeOwner
    {
        public Body(StruWalkerModel model, BrepSolid solid, bool unused) : base(model) { SourceSolid = solid; }

        public CompressedBrepSolid SourceSolid { get; set; }

        public BrepSolid ExtractBrepSolid()
        {
            return SourceSolid == null ? null : SourceSolid.ExtractBrepSolid(ParentModel.ParentDocument == null ? (byte)0 : ParentModel.ParentDocument.DocumentFileVersion);
        }

        internal XElement ToXml()
        {
            var e = new XElement("Body");
            if (SourceSolid != null) e.SetAttributeValue("Solid", Convert.ToBase64String(SourceSolid.Data));
            DocumentXml.WriteAttributes(e, Attributes, new RefList<AttributeDefinition>(ParentModel.AttributeDefinitions));
            return e;
        }

        internal static Body FromXml(StruWalkerModel model, XElement e)
        {
            var body = new Body(model, null, false);
            var solid = (string)e.Attribute("Solid");
            if (solid != null) body.SourceSolid = new CompressedBrepSolid(Convert.FromBase64String(solid));
            DocumentXml.ReadAttributes(e, body.Attributes, model.AttributeDefinitions);
            return body;
        }
    }

    public partial class Entity
    {
        public Entity(StruWalkerModel model, Body body, Matrix4 transform, Color color) : this(model)
        {
            Body = body;
            EntityTransform = transform;
            DisplayColor = color;
        }

        public Body Body { get; set; }
        /// <summary>Local (body) to global coordinates.</summary>
        public Matrix4 EntityTransform { get; set; } = Matrix4.Identity;
        public Color DisplayColor { get; set; }

        partial void WriteExtra(XElement e)
        {
            ParentModel.mWritten.Add(this);
            e.SetAttributeValue("Transform", DocumentXml.Format(EntityTransform));
            e.SetAttributeValue("Color", DisplayColor.ToArgb());
            if (Body != null) e.Add(Body.ToXml());
        }

        partial void ReadExtra(XElement e)
        {
            ParentModel.mRead.Add(this);
            var t = (string)e.Attribute("Transform");
            if (t != null) EntityTransform = DocumentXml.ParseMatrix(t);
            DisplayColor = Color.FromArgb((int?)e.Attribute("Color") ?? 0);
            var b = e.Element("Body");
            if (b != null) Body = Body.FromXml(ParentModel, b);
        }

        /// <summary>Kind-specific data, written after all entities so references to other entities can be given by index.</summary>
        internal virtual void WriteSpecial(XElement e) { }
        internal virtual void ReadSpecial(XElement e, List<Entity> entities) { }
    }

}

namespace AC.Applications.StruWalker.Controls.Model
{
    internal static partial class DocumentXml
    {
        static partial void EncodeExtra(object value, ref string type, ref string text)
        {
            if (value is Vector3) { type = "Vector3"; text = value.ToString(); }
        }

        static partial void DecodeExtra(string type, string text, ref object value)
        {
            if (type == "Vector3") value = Vector3.Parse(text);
        }

        internal static string Format(params double[] values)
        {
            return string.Join(" ", values.Select(v => v.ToString("R", CultureInfo.InvariantCulture)));
        }

        internal static double[] Numbers(string text)
        {
            return text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
        }

        internal static string Format(Matrix4 m)
        {
            var r = m.Matrix3;
            return Format(r.M11, r.M12, r.M13, r.M21, r.M22, r.M23, r.M31, r.M32, r.M33, m.Translation.X, m.Translation.Y, m.Translation.Z);
        }

        internal static Matrix4 ParseMatrix(string text)
        {
            var n = Numbers(text);
            return new Matrix4(new Matrix3 { M11 = n[0], M12 = n[1], M13 = n[2], M21 = n[3], M22 = n[4], M23 = n[5], M31 = n[6], M32 = n[7], M33 = n[8] }, new Vector3(n[9], n[10], n[11]));
        }
    }
}
