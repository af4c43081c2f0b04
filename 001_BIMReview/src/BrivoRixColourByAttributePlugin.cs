/*
 * A Tekla plugin that starts the BIMReviewStatusV2016i.exe program with the -colour argument when
 * it runs. The program must sit beside the plugin's own assembly. The plugin takes no model input.
 * Run returns true as soon as the process is launched, without waiting for the program to finish
 * or checking its result.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Diagnostics;

using Tekla.Structures.Dialog;
using Tekla.Structures.Plugins;
using Tekla.Structures;


using TSD = Tekla.Structures.Drawing;

using TSM = Tekla.Structures.Model;

using TSMUI = Tekla.Structures.Model.UI;

using TSG = Tekla.Structures.Geometry3d;

namespace BIMReview
{
    [Plugin("BrivoRixColourByAttribute"), InputObjectDependency(InputObjectDependency.INDEPENDENT)]
    [PluginUserInterface("BIMReview.StatusPluginForm")]
    public class BrivoRixColourByAttributePlugin : PluginBase
    {
        #region Plugin functions
        public override List<InputDefinition> DefineInput()
        {
            List<InputDefinition> inputs = new List<InputDefinition>();
            return inputs;
        }

        public override bool Run(List<InputDefinition> Input)
        {
            // The path is built from the folder of this assembly, so the program has to be
            // deployed in the same folder as the plugin.
            string exePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "BIMReviewStatusV2016i.exe");
            ProcessStartInfo startInfo = new ProcessStartInfo(exePath, "-colour");
            Process.Start(startInfo);
            return true;
        }
        #endregion
    }
}
