/*
 * Defines the Tekla Structures plugin that runs a BIMReview export. ExportStructuresData holds the
 * settings, bound by StructuresField names, and can flatten them into a name-to-value dictionary.
 * BIMReviewExportPlugin receives one such object, asks for no picked input, and on Run hands that
 * dictionary to BIMReviewExport, choosing the export method only by whether an output file path
 * was given.
 */
using System;
using System.Collections.Generic;
using Tekla.Structures.Plugins;

namespace BIMReview
{
    /// <summary>
    /// Each public field is paired with a const holding its attribute name, so code can refer to a
    /// setting through that const rather than a literal; the int fields carry the numeric settings.
    /// </summary>
    public class ExportStructuresData
    {
        public const string OutputFilePathKey = "output_file_path";
        [StructuresField(OutputFilePathKey)]
        public string output_file_path;

        public const string SelectedPartsKey = "selected_parts_only";
        [StructuresField(SelectedPartsKey)]
        public int selected_parts_only;

        public const string ExportDrawingsKey = "export_drawings";
        [StructuresField(ExportDrawingsKey)]
        public int export_drawings;

        public const string DrawingFileFolderKey = "drawing_file_folder";
        [StructuresField(DrawingFileFolderKey)]
        public string drawing_file_folder;

        public const string ExportCamFilesKey = "export_cam_files";
        [StructuresField(ExportCamFilesKey)]
        public int export_cam_files;

        public const string CamFileFolderKey = "cam_file_folder";
        [StructuresField(CamFileFolderKey)]
        public string cam_file_folder;

        public const string ExportGanttChartsKey = "export_gantt_charts";
        [StructuresField(ExportGanttChartsKey)]
        public int export_gantt_charts;

        public const string PlatesUsStyleKey = "plates_us_style";
        [StructuresField(PlatesUsStyleKey)]
        public int plates_us_style;

        public const string PlatePrefixKey = "plate_prefixes";
        [StructuresField(PlatePrefixKey)]
        public string plate_prefixes;

        public const string NewPlatePrefixKey = "new_prefix";
        [StructuresField(NewPlatePrefixKey)]
        public string new_prefix;

        public const string SplitBoltsKey = "split_bolts";
        [StructuresField(SplitBoltsKey)]
        public int split_bolts;

        public const string ReplaceInvalidProfileCharsKey = "invalid_chars";
        [StructuresField(ReplaceInvalidProfileCharsKey)]
        public int invalid_chars;

        public const string ReplacementCharKey = "replacement_char";
        [StructuresField(ReplacementCharKey)]
        public int replacement_char;

        public const string CompleteAssembliesKey = "complete_assemblies";
        [StructuresField(CompleteAssembliesKey)]
        public int complete_assemblies;

        public const string ExcludeBoltsKey = "exclude_bolts";
        [StructuresField(ExcludeBoltsKey)]
        public int exclude_bolts;

        public const string ExcludeHolesKey = "exclude_holes";
        [StructuresField(ExcludeHolesKey)]
        public int exclude_holes;

        public const string ExcludeWeldsKey = "exclude_welds";
        [StructuresField(ExcludeWeldsKey)]
        public int exclude_welds;

        public const string ExcludeCutsKey = "exclude_cuts";
        [StructuresField(ExcludeCutsKey)]
        public int exclude_cuts;

        public const string IncludeGAsKey = "include_gas";
        [StructuresField(IncludeGAsKey)]
        public int include_gas;

        public const string IncludeMultiKey = "include_multi";
        [StructuresField(IncludeMultiKey)]
        public int include_multi;

        public const string DrawingExtensionKey = "drawing_extension";
        [StructuresField(DrawingExtensionKey)]
        public int drawing_extension;

        /// <summary>
        /// Field name and attribute name differ here; DataAsDictionary keys this entry by
        /// obj_in_assem, not by the field name.
        /// </summary>
        public const string ObjectsInAssembliesKey = "obj_in_assem";
        [StructuresField(ObjectsInAssembliesKey)]
        public int objects_in_assemblies;

        public const string MergeGirdersKey = "merge_girder";
        [StructuresField(MergeGirdersKey)]
        public int merge_girder;

        public const string ModifiedWeightKey = "modified_weight";
        [StructuresField(ModifiedWeightKey)]
        public int modified_weight;

        /// <summary>
        /// Uses reflection over the public fields. The const key fields are public fields too, but
        /// they carry no StructuresField attribute and are skipped. Each remaining field adds one
        /// entry keyed by its attribute name and holding the field's current value, boxed for int
        /// fields. Two fields sharing an attribute name would make Add throw ArgumentException.
        /// </summary>
        public Dictionary<string, object> DataAsDictionary()
        {
            var outputDictionary = new Dictionary<string, object>();

            // GetFields returns fields in no guaranteed order, so nothing should depend on the
            // order of the resulting dictionary.
            foreach (var fieldInfo in typeof(ExportStructuresData).GetFields())
            {
                object[] attributes = fieldInfo.GetCustomAttributes(typeof(StructuresFieldAttribute), false);
                if (attributes.Length == 0)
                    continue; 
 
                // Only the first StructuresField attribute on a field is read.
                StructuresFieldAttribute structuresField = (StructuresFieldAttribute)attributes[0];
                outputDictionary.Add(structuresField.AttributeName, fieldInfo.GetValue(this));
            }

            return outputDictionary;
        }
    }

    [Plugin("BIMReviewExport")]
    [PluginUserInterface("BIMReview.ExportPluginForm")]
    [InputObjectDependency(PluginBase.InputObjectDependency.NOT_DEPENDENT)]
    public class BIMReviewExportPlugin : PluginBase
    {
        /// <summary>
        /// Set once in the constructor from the data object the plugin framework passes in.
        /// </summary>
        private readonly ExportStructuresData mInputData;

        public BIMReviewExportPlugin(ExportStructuresData data)
        {
            mInputData = data;
        }

        /// <summary>
        /// Returns an empty list, so the user is asked to pick nothing and Run gets no input
        /// definitions.
        /// </summary>
        public override List<InputDefinition> DefineInput()
        {
            var listOfInputDefinition = new List<InputDefinition>();
            return listOfInputDefinition;
        }

        /// <summary>
        /// The settings are flattened once and passed whole to the chosen export method. A null or
        /// empty output path selects ExportBIMReviewFile, and any other path selects
        /// CreateBIMReviewModel. Any exception is shown in a message box with its full text, and
        /// true is returned whether or not the export succeeded.
        /// </summary>
        public override bool Run(List<InputDefinition> Input)
        {
            try
            {
                var exportObject = new BIMReviewExport();
                var data = mInputData.DataAsDictionary();
                if (string.IsNullOrEmpty(mInputData.output_file_path))
                {
                    exportObject.ExportBIMReviewFile(data);
                }
                else
                {
                    exportObject.CreateBIMReviewModel(data);
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.ToString());
            }
            return true;
        }

        /// <summary>
        /// Dialog definition text: one tab holding the output_file_path attribute as an output-file
        /// field with a default value of Model.bswx; none of the other settings appear in it.
        /// </summary>
        public class UserInterfaceDefinition
        {
            public const string PluginInterface =
@"page(""TeklaStructures"","""")
{
    plugin(1, BIMReviewExportPlugin)
    {
        tab_page(""exporttest"", ""Export parameters"", 1)
        {
          attribute(""output_file_path"", ""Output file path"", file_out, ""%s"", none, none, ""0.0"", ""0.0"")
           {
              value(""Model.bswx"", 1)
           }
        }
    }
}
";
        }
    }
}
