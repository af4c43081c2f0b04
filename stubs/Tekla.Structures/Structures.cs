// Stand-in for the host's Tekla.Structures namespace: identifiers, advanced options and program version.
using System;
using System.Runtime.CompilerServices;
using Tekla.Structures.Model;

[assembly: InternalsVisibleTo("PluginHost")]

namespace Tekla.Structures
{
    public class Identifier
    {
        public int ID;
        public Guid GUID;

        public Identifier()
        {
        }

        public Identifier(int id)
        {
            ID = id;
        }

        public Identifier(string guid)
        {
            GUID = new Guid(guid);
        }

        public Identifier(Guid guid)
        {
            GUID = guid;
        }

        public override bool Equals(object obj)
        {
            var other = obj as Identifier;
            return other != null && other.ID == ID && other.GUID == GUID;
        }

        public override int GetHashCode()
        {
            return ID ^ GUID.GetHashCode();
        }
    }

    public static class TeklaStructuresSettings
    {
        /// <summary>False when the open model's file does not set the option.</summary>
        public static bool GetAdvancedOption(string name, ref string value)
        {
            var data = ModelStore.Current();
            string text;
            if (data == null || !data.Options.TryGetValue(name, out text))
                return false;
            value = text;
            return true;
        }

        public static bool GetAdvancedOption(string name, ref bool value)
        {
            string text = null;
            if (!GetAdvancedOption(name, ref text))
                return false;
            text = text.Trim().ToUpperInvariant();
            value = text == "TRUE" || text == "1";
            return true;
        }
    }

    public static class TeklaStructuresInfo
    {
        /// <summary>
        /// Taken from the open model's data here and empty with no model open, unlike Tekla, which
        /// reports the running program's version.
        /// </summary>
        public static string GetCurrentProgramVersion()
        {
            var data = ModelStore.Current();
            return data == null ? "" : data.Version;
        }
    }
}
