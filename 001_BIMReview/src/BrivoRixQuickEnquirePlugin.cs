/*
 * A Tekla plugin that starts the BIMReviewStatusV2016i.exe program with the -enquire argument when
 * it runs. The program must sit beside the plugin's own assembly. The plugin defines no input
 * objects. Run returns true once the process is launched and does not wait for it or check its
 * exit.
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

using AC.Shared.StruCad;


namespace BIMReview
{
    [Plugin("BrivoRixQuickEnquire"), InputObjectDependency(InputObjectDependency.INDEPENDENT)]
    [PluginUserInterface("BIMReview.StatusPluginForm")]
    public class BrivoRixQuickEnquirePlugin : PluginBase
    {
        #region Plugin functions
        public override List<InputDefinition> DefineInput()
        {
            List<InputDefinition> inputs = new List<InputDefinition>();
            return inputs;
        }

        public override bool Run(List<InputDefinition> Input)
        {
            // The path comes from the folder of the executing assembly, so the program must be
            // installed alongside the plugin.
            string exePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "BIMReviewStatusV2016i.exe");
            ProcessStartInfo startInfo = new ProcessStartInfo(exePath, "-enquire");
            Process.Start(startInfo);
            return true;
        }
        #endregion
    }
}
