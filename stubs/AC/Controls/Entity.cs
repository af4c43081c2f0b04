// Stand-in for the maker's review model items (AC.Applications.StruWalker.Controls.Entity, Assembly) and their attribute values.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using AC.Applications.StruWalker.Controls.Model;

namespace AC.Applications.StruWalker.Controls
{
    /// <summary>Base of items carrying attribute values, set and read by definition key or by definition.</summary>
    public abstract class AttributeOwner
    {
        protected AttributeOwner(StruWalkerModel model) { ParentModel = model; }

        public StruWalkerModel ParentModel { get; internal set; }
        public Dictionary<AttributeDefinition, object> Attributes { get; } = new Dictionary<AttributeDefinition, object>();

        /// <summary>Sets the value under the definition with this key (made of type T when the model has none); null clears it.</summary>
        public void SetAttribute<T>(string key, T value)
        {
            var definition = ParentModel.GetAttributeDefinition(key) ?? ParentModel.AddAttributeDefinition(key, typeof(T));
            if (value == null) Attributes.Remove(definition);
            else Attributes[definition] = value;
        }

        public bool GetAttribute<T>(string key, ref T value)
        {
            return GetAttribute(ParentModel.GetAttributeDefinition(key), ref value);
        }

        /// <summary>False (value untouched) when the definition is null, has no value here, or its value is no T.</summary>
        public bool GetAttribute<T>(AttributeDefinition definition, ref T value)
        {
            object o;
            if (definition == null || !Attributes.TryGetValue(definition, out o) || !(o is T)) return false;
            value = (T)o;
            return true;
        }
    }

    /// <summary>A model element (part, bolt, weld, …) of a review model.</summary>
    public partial class Entity : AttributeOwner
    {
        internal Entity(StruWalkerModel model) : base(model) { }

        public string InstanceID { get; private set; }
        public Assembly ParentAssembly { get; set; }
        public Entity ParentEntity { get; set; }

        public void SetInstanceID(string id) { InstanceID = id; }

        partial void WriteExtra(XElement e);
        partial void ReadExtra(XElement e);

        internal XElement ToXml(RefList<AttributeDefinition> defs, RefList<Entity> entities, RefList<Assembly> assemblies)
        {
            var e = new XElement("Entity");
            if (GetType() != typeof(Entity)) e.SetAttributeValue("Type", GetType().FullName);
            if (entities.Position(this) >= entities.Listed) e.SetAttributeValue("Listed", false);
            if (InstanceID != null) e.SetAttributeValue("InstanceID", InstanceID);
            DocumentXml.SetRef(e, "Assembly", ParentAssembly, assemblies);
            DocumentXml.SetRef(e, "ParentEntity", ParentEntity, entities);
            DocumentXml.WriteAttributes(e, Attributes, defs);
            WriteExtra(e);
            return e;
        }

        /// <summary>Makes the entity of the element's type; subclasses need a constructor taking the model.</summary>
        internal static Entity Create(StruWalkerModel model, XElement e)
        {
            var type = (string)e.Attribute("Type");
            if (type == null) return new Entity(model);
            return (Entity)Activator.CreateInstance(DocumentXml.FindType(type), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { model }, null);
        }

        internal void ReadXml(XElement e, List<AttributeDefinition> defs, List<Entity> entities, List<Assembly> assemblies)
        {
            InstanceID = (string)e.Attribute("InstanceID");
            ParentAssembly = DocumentXml.Ref(e, "Assembly", assemblies);
            ParentEntity = DocumentXml.Ref(e, "ParentEntity", entities);
            DocumentXml.ReadAttributes(e, Attributes, defs);
            ReadExtra(e);
        }
    }

    /// <summary>An assembly of a review model: its entities and its place in the assembly hierarchy.</summary>
    public partial class Assembly : AttributeOwner
    {
        public Assembly(StruWalkerModel model) : base(model) { }

        public string InstanceID { get; set; }
        public Assembly ParentAssembly { get; set; }
        public List<Entity> Entities { get; } = new List<Entity>();

        public void AddEntity(Entity entity)
        {
            entity.ParentAssembly = this;
            Entities.Add(entity);
        }

        public IEnumerable<Assembly> GetChildAssemblies(bool recursive)
        {
            var children = ParentModel.Assemblies.Where(a => a.ParentAssembly == this).ToList();
            return recursive ? children.Concat(children.SelectMany(a => a.GetChildAssemblies(true))).ToList() : children;
        }

        partial void WriteExtra(XElement e);
        partial void ReadExtra(XElement e);

        internal XElement ToXml(RefList<AttributeDefinition> defs, RefList<Entity> entities, RefList<Assembly> assemblies)
        {
            var e = new XElement("Assembly");
            if (assemblies.Position(this) >= assemblies.Listed) e.SetAttributeValue("Listed", false);
            if (InstanceID != null) e.SetAttributeValue("InstanceID", InstanceID);
            DocumentXml.SetRef(e, "ParentAssembly", ParentAssembly, assemblies);
            e.SetAttributeValue("Entities", string.Join(" ", Entities.Select(entities.Position)));
            DocumentXml.WriteAttributes(e, Attributes, defs);
            WriteExtra(e);
            return e;
        }

        internal void ReadXml(XElement e, List<AttributeDefinition> defs, List<Entity> entities, List<Assembly> assemblies)
        {
            InstanceID = (string)e.Attribute("InstanceID");
            ParentAssembly = DocumentXml.Ref(e, "ParentAssembly", assemblies);
            foreach (var i in ((string)e.Attribute("Entities")).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)) Entities.Add(entities[int.Parse(i)]);
            DocumentXml.ReadAttributes(e, Attributes, defs);
            ReadExtra(e);
        }
    }
}
