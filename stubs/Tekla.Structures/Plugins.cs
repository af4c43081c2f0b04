// Stand-in for the host's plug-in framework (Tekla.Structures.Plugins): base class and attributes.
using System;
using System.Collections.Generic;

namespace Tekla.Structures.Plugins
{
    public abstract class PluginBase
    {
        public enum InputObjectDependency
        {
            INDEPENDENT,
            NOT_DEPENDENT,
            POST_MODEL
        }

        /// <summary>
        /// Empty in this stub, unlike Tekla's InputDefinition, which carries the picked points or
        /// object identifiers that Run receives.
        /// </summary>
        public class InputDefinition
        {
        }

        public abstract List<InputDefinition> DefineInput();

        public abstract bool Run(List<InputDefinition> Input);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
        public PluginAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class PluginUserInterfaceAttribute : Attribute
    {
        public PluginUserInterfaceAttribute(string description)
        {
            Description = description;
        }

        public string Description { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class InputObjectDependencyAttribute : Attribute
    {
        public InputObjectDependencyAttribute(PluginBase.InputObjectDependency type)
        {
            Type = type;
        }

        public PluginBase.InputObjectDependency Type { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class StructuresFieldAttribute : Attribute
    {
        public StructuresFieldAttribute(string attributeName)
        {
            AttributeName = attributeName;
        }

        public string AttributeName { get; private set; }
    }
}
