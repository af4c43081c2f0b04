// Stand-in for the host's Operation classes: macros are checked and reported, numbering returns.
using System;
using System.IO;
using Tekla.Structures.Model;

namespace Tekla.Structures.Model.Operations
{
    public static class Operation
    {
        /// <summary>Finds the macro in a modeling folder of XS_MACRO_DIRECTORY and reports it (console and macros.log in the model folder).</summary>
        public static bool RunMacro(string fileName)
        {
            string directories = null;
            if (!TeklaStructuresSettings.GetAdvancedOption("XS_MACRO_DIRECTORY", ref directories))
                return false;
            foreach (string directory in directories.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string path = Path.Combine(Path.Combine(directory, "modeling"), fileName);
                if (!File.Exists(path))
                    continue;
                string line = "RunMacro: " + path;
                Console.WriteLine(line);
                File.AppendAllText(Path.Combine(ModelStore.Current().Folder, "macros.log"), line + Environment.NewLine);
                return true;
            }
            return false;
        }
    }
}

namespace Tekla.Structures.ModelInternal
{
    public static class Operation
    {
        /// <summary>Host actions (e.g. "FullNumbering") have nothing to do in the stand-in.</summary>
        public static void dotStartAction(string action, string parameters)
        {
        }
    }
}
