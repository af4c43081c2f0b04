// Stand-in for the maker's review model (AC.Applications.StruWalker.Controls.StruWalkerModel, AttributeDefinition).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AC.Applications.StruWalker.Controls.Model;

namespace AC.Applications.StruWalker.Controls
{
    /// <summary>Names an attribute; values are set and read by its Key (user definitions may have none).</summary>
    public class AttributeDefinition
    {
        internal AttributeDefinition(string name, Type dataType, bool user)
        {
            Name = name;
            DataType = dataType;
            IsUserDefined = user;
            if (!user) Key = name;
        }

        public string Key { get; set; }
        public string Name { get; }
        public Type DataType { get; }
        internal bool IsUserDefined { get; }
    }

    /// <summary>One model of a review document: attribute definitions, entities and assemblies.</summary>
    public partial class StruWalkerModel
    {
        /// <summary>Where the model came from; TeklaStructures and Tekla are one value.</summary>
        public enum ModelSource { TeklaStructures, Tekla = TeklaStructures }

        public StruWalkerModel(ModelSource source) { Source = source; }

        public ModelSource Source { get; set; }
        public string Name { get; set; }
        public string Identifier { get; set; }
        public StruWalkerDocument ParentDocument { get; internal set; }
        public List<AttributeDefinition> AttributeDefinitions { get; } = new List<AttributeDefinition>();
        public List<Entity> Entities { get; } = new List<Entity>();
        public List<Assembly> Assemblies { get; } = new List<Assembly>();

        public AttributeDefinition GetAttributeDefinition(string key)
        {
            return AttributeDefinitions.FirstOrDefault(d => d.Key == key);
        }

        public AttributeDefinition GetAttributeDefinitionByName(string name)
        {
            return AttributeDefinitions.FirstOrDefault(d => d.Name == name);
        }

        /// <summary>Adds a definition whose key is its name, or returns the one with that key.</summary>
        public AttributeDefinition AddAttributeDefinition(string name, Type dataType)
        {
            return GetAttributeDefinition(name) ?? Add(new AttributeDefinition(name, dataType, false));
        }

        /// <summary>Adds a user definition; its key is left for the caller to set.</summary>
        public AttributeDefinition AddUserAttributeDefinition(string name, Type dataType)
        {
            return Add(new AttributeDefinition(name, dataType, true));
        }

        AttributeDefinition Add(AttributeDefinition d)
        {
            AttributeDefinitions.Add(d);
            return d;
        }

        public void AddEntity(Entity entity)
        {
            entity.ParentModel = this;
            Entities.Add(entity);
        }

        public void AddAssembly(Assembly assembly)
        {
            assembly.ParentModel = this;
            Assemblies.Add(assembly);
        }

        /// <summary>Definitions, entities and assemblies in file order (index = position) while the model is written or read.</summary>
        internal RefList<AttributeDefinition> FileDefinitions;
        internal RefList<Entity> FileEntities;
        internal RefList<Assembly> FileAssemblies;

        partial void WriteExtra(XElement e);
        partial void ReadExtra(XElement e);

        internal XElement ToXml()
        {
            var e = new XElement("Model", new XAttribute("Source", Source));
            if (Name != null) e.SetAttributeValue("Name", Name);
            if (Identifier != null) e.SetAttributeValue("Identifier", Identifier);
            foreach (var d in AttributeDefinitions)
            {
                var de = new XElement("AttributeDefinition", new XAttribute("Name", d.Name ?? ""),
                    new XAttribute("Type", d.DataType.FullName), new XAttribute("User", d.IsUserDefined));
                if (d.Key != null) de.SetAttributeValue("Key", d.Key);
                e.Add(de);
            }
            // Entities and assemblies reached only through assemblies or parents are written too (Listed="false").
            var entities = new RefList<Entity>(Entities);
            var assemblies = new RefList<Assembly>(Assemblies);
            for (int n = -1; n != entities.Count + assemblies.Count; )
            {
                n = entities.Count + assemblies.Count;
                for (int i = 0; i < assemblies.Count; i++)
                {
                    assemblies.Reach(assemblies[i].ParentAssembly);
                    foreach (var x in assemblies[i].Entities) entities.Reach(x);
                }
                for (int i = 0; i < entities.Count; i++)
                {
                    entities.Reach(entities[i].ParentEntity);
                    assemblies.Reach(entities[i].ParentAssembly);
                }
            }
            var defs = FileDefinitions = new RefList<AttributeDefinition>(AttributeDefinitions);
            FileEntities = entities;
            FileAssemblies = assemblies;
            foreach (var x in entities) e.Add(x.ToXml(defs, entities, assemblies));
            foreach (var a in assemblies) e.Add(a.ToXml(defs, entities, assemblies));
            WriteExtra(e);
            return e;
        }

        internal static StruWalkerModel FromXml(XElement e)
        {
            var m = new StruWalkerModel((ModelSource)Enum.Parse(typeof(ModelSource), (string)e.Attribute("Source")))
            {
                Name = (string)e.Attribute("Name"),
                Identifier = (string)e.Attribute("Identifier"),
            };
            foreach (var de in e.Elements("AttributeDefinition"))
            {
                var type = DocumentXml.FindType((string)de.Attribute("Type"));
                m.Add(new AttributeDefinition((string)de.Attribute("Name"), type, (bool)de.Attribute("User")) { Key = (string)de.Attribute("Key") });
            }
            var entityElements = e.Elements("Entity").ToList();
            var assemblyElements = e.Elements("Assembly").ToList();
            var entities = entityElements.Select(x => Entity.Create(m, x)).ToList();
            var assemblies = assemblyElements.Select(x => new Assembly(m)).ToList();
            m.FileDefinitions = new RefList<AttributeDefinition>(m.AttributeDefinitions);
            m.FileEntities = new RefList<Entity>(entities);
            m.FileAssemblies = new RefList<Assembly>(assemblies);
            for (int i = 0; i < assemblies.Count; i++) assemblies[i].ReadXml(assemblyElements[i], m.AttributeDefinitions, entities, assemblies);
            for (int i = 0; i < entities.Count; i++) entities[i].ReadXml(entityElements[i], m.AttributeDefinitions, entities, assemblies);
            for (int i = 0; i < entities.Count; i++) if ((bool?)entityElements[i].Attribute("Listed") != false) m.Entities.Add(entities[i]);
            for (int i = 0; i < assemblies.Count; i++) if ((bool?)assemblyElements[i].Attribute("Listed") != false) m.Assemblies.Add(assemblies[i]);
            m.ReadExtra(e);
            return m;
        }
    }
}
