/*
 * Registers a Tekla plugin that needs no picked input and imports a BIMReview file whose path
 * comes from the plugin's input_file_path field. Run creates a BIMReviewImport and passes that
 * path to ImportStruWalkerData, showing any exception that escapes in a message box.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Tekla.Structures.Model.UI;
using Tekla.Structures.Plugins;

namespace BIMReview
{
    public class ImportStructuresData
    {
        [StructuresField("input_file_path")]
        public string input_file_path;
    }

    [Plugin("BIMReviewImport")]
    [PluginUserInterface("BIMReview.ImportPluginForm")]
    [InputObjectDependency(PluginBase.InputObjectDependency.INDEPENDENT)]
    public class BIMReviewImportPlugin : PluginBase
    {
        #region Fields
        private readonly ImportStructuresData mInputData;
        #endregion

        public BIMReviewImportPlugin(ImportStructuresData data)
        {
            this.mInputData = data;
        }

        public override List<InputDefinition> DefineInput()
        {
            List<InputDefinition> inputDefinitions = new List<InputDefinition>();
            return inputDefinitions;
        }

        public override bool Run(List<InputDefinition> Input)
        {
            try
            {
                BIMReviewImport bimReviewImport = new BIMReviewImport();
                bimReviewImport.ImportStruWalkerData(this.mInputData.input_file_path);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }

            // Run reports success even after an error, because failures are only shown to the
            // user.
            return true;
        }
    }
}
