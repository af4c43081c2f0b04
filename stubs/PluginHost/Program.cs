// Stand-in for the host's part in starting a plug-in: sets the selection, shows the plug-in's dialog and runs the plug-in with its values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Tekla.Structures;
using Tekla.Structures.Dialog;
using Tekla.Structures.Model;
using Tekla.Structures.Plugins;

namespace PluginHost
{
    public static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("Usage: PluginHost select <GUID>... | PluginHost <plug-in name> [attribute=value...]");
                return 2;
            }
            if (args[0] == "select")
                return Select(args.Skip(1)) ? 0 : 1;
            if (args.Length == 1)
                return ShowDialog(args[0]) ? 0 : 1;
            var values = args.Skip(1).Select(a => a.Split(new[] { '=' }, 2)).ToDictionary(p => p[0], p => (object)(p.Length > 1 ? p[1] : ""));
            return Start(args[0], values) ? 0 : 1;
        }

        /// <summary>Makes the objects with these GUIDs the model's selection, as a user's pick would.</summary>
        public static bool Select(IEnumerable<string> guids)
        {
            var model = new Model();
            if (!model.GetConnectionStatus())
            {
                Console.Error.WriteLine("No model: set HOST_MODEL_PATH to a folder holding model.xml.");
                return false;
            }
            var objects = new ArrayList();
            foreach (string guid in guids)
            {
                ModelObject found = model.SelectModelObject(new Identifier(guid));
                if (found == null)
                {
                    Console.Error.WriteLine("No object with GUID " + guid);
                    return false;
                }
                objects.Add(found);
            }
            return new Tekla.Structures.Model.UI.ModelObjectSelector().Select(objects);
        }

        /// <summary>The class with this [Plugin] name in BIMReview.dll beside this program.</summary>
        public static Type FindPlugin(string name)
        {
            System.Reflection.Assembly library = System.Reflection.Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location), "BIMReview.dll"));
            Type plugin = library.GetTypes().FirstOrDefault(t => t.GetCustomAttributes(typeof(PluginAttribute), false).Cast<PluginAttribute>().Any(a => a.Name == name));
            if (plugin == null)
                throw new ArgumentException("No plug-in named " + name + " in " + library.Location);
            return plugin;
        }

        /// <summary>Shows the plug-in's [PluginUserInterface] dialog; its Modify runs the plug-in with the dialog's values.</summary>
        public static bool ShowDialog(string name)
        {
            Type plugin = FindPlugin(name);
            var userInterface = (PluginUserInterfaceAttribute)plugin.GetCustomAttributes(typeof(PluginUserInterfaceAttribute), false).First();
            using (var form = (PluginFormBase)Activator.CreateInstance(plugin.Assembly.GetType(userInterface.Description, true)))
            {
                bool result = false;
                form.Host = values => result = Run(plugin, values);
                form.ShowDialog();
                return result;
            }
        }

        /// <summary>Runs the plug-in with the given attribute values, without its dialog.</summary>
        public static bool Start(string name, IDictionary<string, object> values)
        {
            return Run(FindPlugin(name), values);
        }

        private static bool Run(Type plugin, IDictionary<string, object> values)
        {
            ConstructorInfo constructor = plugin.GetConstructors().First();
            object[] arguments = constructor.GetParameters().Select(p => Data(p.ParameterType, values)).ToArray();
            var instance = (PluginBase)constructor.Invoke(arguments);
            bool result = instance.Run(instance.DefineInput());
            Console.WriteLine(plugin.Name + ".Run returned " + result);
            return result;
        }

        /// <summary>The plug-in's data object, filled by StructuresField names; strings "" and numbers 0 where no value is given.</summary>
        private static object Data(Type type, IDictionary<string, object> values)
        {
            object data = Activator.CreateInstance(type);
            foreach (FieldInfo field in type.GetFields())
            {
                var attribute = (StructuresFieldAttribute)field.GetCustomAttributes(typeof(StructuresFieldAttribute), false).FirstOrDefault();
                if (attribute == null)
                    continue;
                object value;
                if (!values.TryGetValue(attribute.AttributeName, out value) || value == null || value as string == "")
                    value = field.FieldType == typeof(string) ? "" : Activator.CreateInstance(field.FieldType);
                field.SetValue(data, Convert.ChangeType(value, field.FieldType, CultureInfo.InvariantCulture));
            }
            return data;
        }
    }
}
