/*
 * Exports the connected Tekla Structures model to a zipped .bswx document and writes a text log
 * next to it. ExportBIMReviewFile asks for the output path and file version, then hands an options
 * dictionary to CreateBIMReviewModel. That method copies the options into fields, connects to the
 * model, logs the settings, and builds a StruWalkerDocument from Tekla advanced options and two
 * XML mapping files. It then calls ProcessTeklaModel, optionally attaches drawings, CAM files and
 * Gantt charts, checks marks, and serialises the result. Warnings gathered in mWarningMessages
 * along the way are shown to the user once the file has been written.
 */
using AC.Applications.StruWalker.Controls;
using AC.Shared.Geometry;
using AC.Shared.Utility;
using Tekla.Structures;
using Tekla.Structures.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using BIMReview.Common.Core.Logging;
using AC.Shared.StruCad;
using System.Xml.Linq;
using Tekla.Structures.ModelInternal;
using Assembly = AC.Applications.StruWalker.Controls.Assembly;
using WeldStandard = AC.Applications.StruWalker.Controls.Welding.Weld.WeldStandard;

namespace BIMReview
{
    internal sealed partial class BIMReviewExport
    {
        /// <summary>
        /// Static, so the value is shared by every instance and kept between exports. Null means
        /// DefaultFileVersion is used both for logging and for the document.
        /// </summary>
        public static byte? BIMReviewFileVersion { get; set; }

        private bool mExportUSStylePlateProfiles;
        /// <summary>
        /// Assigned only when the "new_prefix" option is present and not blank; otherwise it keeps
        /// its current value, which starts as null.
        /// </summary>
        private string mNewPlatePrefix;
        private bool mUsingFlatProps;
        private bool mSplitBolts;
        private bool mShowInchMarkInProfileActive;
        private bool mReplaceInvalidProfileChars;
        /// <summary>
        /// Starts as Metric and is overwritten from the XS_IMPERIAL advanced option during each
        /// export, so other methods can read the model's units.
        /// </summary>
        private UnitsOfMeasurement mUnits = UnitsOfMeasurement.Metric;
        private bool mMergeGirders;
        private bool mModifyWeights;
        private bool mExportAsAssemblies;
        private bool mExportObjectsInAssemblies;
        /// <summary>
        /// Each flag is true when its option value is greater than zero.
        /// </summary>
        private bool mExcludeBolts, mExcludeHoles, mExcludeWelds, mExcludeCuts;
        private bool mIncludeGAs, mIncludeMultis;

        private HashSet<Guid> mBoltMap = new HashSet<Guid>();

        // Map of Tekla object Guids to our Entities
        Dictionary<Guid, Entity> mPartMap = new Dictionary<Guid, Entity>();

        // Map of Tekla assembly Guids to our Assemblies
        Dictionary<Guid, Assembly> mAssemblyMap = new Dictionary<Guid, Assembly>();

        /// <summary>
        /// Filled by splitting the "plate_prefixes" option on commas with empty entries dropped, so
        /// "PL,FL," gives ["PL", "FL"].
        /// </summary>
        List<string> mGridLineLabels = new List<string>();
        List<string> mGridLevelLabels = new List<string>();
        List<string> mPlateProfilePrefixes = new List<string>();
        /// <summary>
        /// Overwritten from the XS_FLAT_PREFIX advanced option during export.
        /// </summary>
        string mFlatPrefix = string.Empty;
        /// <summary>
        /// The default used until the "replacement_char" option selects an entry of
        /// SubstituteChars.
        /// </summary>
        char mSubstituteProfileChar = (char)0x007E; // tilde ~

        BoltHoleManager mBoltHoleManager;
        ProfileData mProfileData;
        BoltLogic mBoltLogic;
        WorkPlaneHandler mWorkPlaneHandler;

        /// <summary>
        /// A set, so a drawing file reported missing several times is listed once in the log.
        /// </summary>
        HashSet<string> mMissingDrawingFiles = new HashSet<string>();
        /// <summary>
        /// Picked from DrawingExtensions by the "drawing_extension" option index.
        /// </summary>
        string mDrawingExtension = string.Empty;

        UserAttributeLogic mUserAttributeLogic = new UserAttributeLogic();

        /// <summary>
        /// Grows through AddUserWarningMessage and is shown only when the export succeeds.
        /// </summary>
        string mWarningMessages = string.Empty;

        /// <summary>
        /// The template attribute names that TemplateNameReportKeyMap resolves to; each value in
        /// that map is one of these thirteen names.
        /// </summary>
        private readonly ArrayList DrawingTemplateNames = new ArrayList
            {
                                "DRAWING.NAME_BASE",
                                "DRAWING.REVISION.NUMBER",
                                "DRAWING.REVISION.MARK",
                                "DRAWING.TITLE",
                                "DRAWING.USERDEFINED.DRAWING_USERFIELD_1",
                                "DRAWING.USERDEFINED.DRAWING_USERFIELD_2",
                                "DRAWING.USERDEFINED.DRAWING_USERFIELD_3",
                                "DRAWING.USERDEFINED.DRAWING_USERFIELD_4",
                                "DRAWING.USERDEFINED.DRAWING_USERFIELD_5",
                                "DRAWING.USERDEFINED.DRAWING_USERFIELD_6",
                                "DRAWING.USERDEFINED.DRAWING_USERFIELD_7",
                                "DRAWING.USERDEFINED.DRAWING_USERFIELD_8",
                                "DRAWING.USERDEFINED.DRAWING_USERFIELD_9",
            };

        /// <summary>
        /// Several report keys resolve to the same template attribute, so "REV", "REVISION" and
        /// "DRAWING_REVISION" all give DRAWING.REVISION.NUMBER. A NameValueCollection built with
        /// its default constructor matches keys regardless of case.
        /// </summary>
        private readonly NameValueCollection TemplateNameReportKeyMap = new NameValueCollection 
        {
            { "NAME", "DRAWING.NAME_BASE" },
            { "DRAWING_NAME", "DRAWING.NAME_BASE" },
            { "REVISION", "DRAWING.REVISION.NUMBER" },
            { "REVISION_NUMBER", "DRAWING.REVISION.NUMBER" },
            { "DRAWING_REVISION", "DRAWING.REVISION.NUMBER" },
            { "REV", "DRAWING.REVISION.NUMBER" },
            { "REV_MARK", "DRAWING.REVISION.MARK" },
            { "REVISION_MARK", "DRAWING.REVISION.MARK" },
            { "DRAWING_REVISION_MARK", "DRAWING.REVISION.MARK" },
            { "TITLE", "DRAWING.TITLE" },
            { "DRAWING_TITLE", "DRAWING.TITLE" },
            { "UDA:DRAWING_USERFIELD_1", "DRAWING.USERDEFINED.DRAWING_USERFIELD_1" },
            { "UDA:DRAWING_USERFIELD_2", "DRAWING.USERDEFINED.DRAWING_USERFIELD_2" },
            { "UDA:DRAWING_USERFIELD_3", "DRAWING.USERDEFINED.DRAWING_USERFIELD_3" },
            { "UDA:DRAWING_USERFIELD_4", "DRAWING.USERDEFINED.DRAWING_USERFIELD_4" },
            { "UDA:DRAWING_USERFIELD_5", "DRAWING.USERDEFINED.DRAWING_USERFIELD_5" },
            { "UDA:DRAWING_USERFIELD_6", "DRAWING.USERDEFINED.DRAWING_USERFIELD_6" },
            { "UDA:DRAWING_USERFIELD_7", "DRAWING.USERDEFINED.DRAWING_USERFIELD_7" },
            { "UDA:DRAWING_USERFIELD_8", "DRAWING.USERDEFINED.DRAWING_USERFIELD_8" },
            { "UDA:DRAWING_USERFIELD_9", "DRAWING.USERDEFINED.DRAWING_USERFIELD_9" },
        };

        /// <summary>
        /// Empties the five shared collections, so entries left by an earlier export in the same
        /// process start over for this instance.
        /// </summary>
        public BIMReviewExport()
        {
            #region Clear static caches

            ProcessedAssemblyIDs.Clear();
            PositionEntityMap.Clear();
            PositionAssemblyMap.Clear();
            TeklaTaskDependencies.Clear();
            TeklaScenarioTaskMap.Clear();

            #endregion
        }

        private void ClearWarningMessages()
        {
            mWarningMessages = "";
        }

        /// <summary>
        /// Callers here pass text that already ends in a newline, so each entry becomes the text, a
        /// line break, the separator and another line break.
        /// </summary>
        private void AddUserWarningMessage(string warning)
        {
            mWarningMessages += warning;
            mWarningMessages += msWarningMessageSeperator + Environment.NewLine;
        }

        /// <summary>
        /// Does nothing if the dialog is cancelled; in that case BIMReviewFileVersion is not
        /// changed either. The bool returned by CreateBIMReviewModel is not used.
        /// </summary>
        internal void ExportBIMReviewFile(Dictionary<string, object> options)
        {
            ClearWarningMessages();
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                // All four filters share the same extension; only their position tells the
                // versions apart, because FilterIndex is 1-based and maps 1 to V8, 2 to V6, 3 to
                // V8.2 and 4 to V8.3.
                dlg.Filter = StruCadSystemStrings.StruWalkerFileCaption + " V8 (*.bswx)|*.bswx|" + StruCadSystemStrings.StruWalkerFileCaption + " V6 (*.bswx)|*.bswx|" + StruCadSystemStrings.StruWalkerFileCaption + " V8.2 (*.bswx)|*.bswx|" + StruCadSystemStrings.StruWalkerFileCaption + " V8.3 (*.bswx)|*.bswx";
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    if (dlg.FilterIndex == 1) // V8 selected
                    {
                        BIMReviewFileVersion = (byte)StruWalkerDocument.FileVersion.V8;
                    }
                    else if (dlg.FilterIndex == 2) // V6 selected
                    {
                        BIMReviewFileVersion = (byte)StruWalkerDocument.FileVersion.V6;
                    }
                    else if (dlg.FilterIndex == 4) // V8.3 selected
                    {
                        BIMReviewFileVersion = (byte)StruWalkerDocument.FileVersion.V8_3;
                    }
                    else
                    {
                        // Reached for FilterIndex 3, the V8.2 entry.
                        BIMReviewFileVersion = (byte)StruWalkerDocument.FileVersion.V8_2;
                    }
                    // Writes into the caller's dictionary; CreateBIMReviewModel reads this key for
                    // both the output file and the log path.
                    options["output_file_path"] = dlg.FileName;
                    CreateBIMReviewModel(options);
                }
            }
        }

        /// <summary>
        /// The options must hold boxed ints for every flag and index read with an (int) cast, and
        /// strings for the folders and prefixes. A missing required key throws
        /// KeyNotFoundException, and a wrong type throws InvalidCastException. "new_prefix" is
        /// optional, and "cam_file_folder" is read only when CAM export is on. Returns false when
        /// no model is connected; otherwise it returns the result of ProcessTeklaModel, ANDed with
        /// the CAM result when that step runs.
        /// </summary>
        internal bool CreateBIMReviewModel(Dictionary<string, object> options)
        {
            bool success = true;
            // Any value above zero means yes; zero or a negative value means no.
            mExportUSStylePlateProfiles = (int)options["plates_us_style"] > 0;
            mPlateProfilePrefixes = options["plate_prefixes"].ToString().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            if (options.ContainsKey("new_prefix") && !string.IsNullOrWhiteSpace(options["new_prefix"].ToString()))
            {
                mNewPlatePrefix = options["new_prefix"].ToString();
            }

            mSplitBolts = (int)options["split_bolts"] > 0;
            mMergeGirders = (int)options["merge_girder"] > 0;
            mModifyWeights = (int)options["modified_weight"] > 0;
            mReplaceInvalidProfileChars = (int)options["invalid_chars"] > 0;
            // A negative index falls back to the first substitute character.
            mSubstituteProfileChar = (int)options["replacement_char"] >= 0 ? SubstituteChars[(int)options["replacement_char"]] : SubstituteChars[0];

            using (ProgressForm progress = new ProgressForm("Exporting BIMReview model, please wait"))
            {
                // The progress form is owned by the process's main window when that window is a
                // WinForms control; otherwise FromHandle returns null and the form is shown
                // without an owner.
                Control ctl = Control.FromHandle(Process.GetCurrentProcess().MainWindowHandle);
                progress.Show(ctl);
                progress.Show();

                Model model;
                // Creating the Model, or asking for its status, fails when Tekla Structures is not
                // running. Both paths return false before any log file is opened, and the using
                // block still disposes the progress form.
                try
                {
                    model = new Model();
                    if (!model.GetConnectionStatus())
                    {
                        return false;
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                    return false;
                }

                #region Start logging results

                string logFilePath = options["output_file_path"].ToString();
                // Every ".bswx" in the path is replaced, in any case, so "model.bswx" gives
                // "model_Log.txt" in the same folder.
                logFilePath = System.Text.RegularExpressions.Regex.Replace(logFilePath, @"\.bswx", "_Log.txt", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                // If this is an empty string then where the file should be written...
                var directory = Path.GetDirectoryName(logFilePath);
                // GetDirectoryName returns an empty string for a bare name such as
                // "model_Log.txt", so the log becomes ".\\model_Log.txt" in the current working
                // folder.
                if (directory == null || directory.Length == 0)
                {
                    logFilePath = ".\\" + logFilePath;
                }

                Logger.Instance.SetLoggingLevel(LogDetailLevel.info);
                // FileMode.Create replaces any log left by an earlier export to the same output
                // file.
                TextFileLogger fileLogger = new TextFileLogger(logFilePath, FileMode.Create);
                // From here until UnregisterObserver, every Logger.Instance message is also
                // written to this file.
                Logger.Instance.RegisterObserver(fileLogger);

                Logger.Instance.LogMessage(msLogSeperator, LogMessageType.Information);
                Logger.Instance.LogMessage("BimReview Export Log " + DateTime.Now.ToString("dddd, dd MMMM yyyy HH:mm:ss"),
                                           LogMessageType.Information);
                Logger.Instance.LogMessage(msLogSeperator, LogMessageType.Information);

                // Each pair is a log label and its options key; keys that are absent are skipped
                // rather than logged.
                var optionsToLog = new[]
                    {
                        new Tuple<string, string>("Selected_Objects_Only", "selected_parts_only"),
                        new Tuple<string, string>("Attach_Drawing_Files", "export_drawings"),
                        new Tuple<string, string>("Attach_NC_Files", "export_cam_files"),
                        new Tuple<string, string>("Attach_Gant_Charts", "export_gantt_charts"),
                        new Tuple<string, string>("Plates_Us_Style", "plates_us_style"),
                        new Tuple<string, string>("Split_Bolts", "split_bolts"),
                        new Tuple<string, string>("Complete_Assemblies", "complete_assemblies"),
                        new Tuple<string, string>("Exclude_Bolts", "exclude_bolts"),
                        new Tuple<string, string>("Exclude_Holes", "exclude_holes"),
                        new Tuple<string, string>("Exclude_Welds", "exclude_welds"),
                        new Tuple<string, string>("Exclude_Cuts", "exclude_cuts"),
                        new Tuple<string, string>("Include_Gas", "include_gas"),
                        new Tuple<string, string>("Include_Multi", "include_multi"),
                        new Tuple<string, string>("Objects_In_Assemblies", "obj_in_assem")
                    };

                var pathsToLog = new[]
                    {
                        new Tuple<string, string>("Output_File_Path", "output_file_path"),
                        new Tuple<string, string>("Drawing_File_Folder", "drawing_file_folder"),
                        new Tuple<string, string>("NC_File_Folder", "cam_file_folder"),
                        new Tuple<string, string>("Plate_Prefixes", "plate_prefixes"),
                        new Tuple<string, string>("New_Prefix", "new_prefix")
                    };

                Logger.Instance.LogMessage("BIMREVIEW EXPORT SETTINGS", LogMessageType.Information);

                foreach (var option in optionsToLog)
                {
                    // Padding to 64 and turning the spaces into dots draws a dotted leader after
                    // the label. "Split_Bolts" gets 53 dots, for example. The labels contain no
                    // spaces, so only the padding changes.
                    string name = option.Item1.PadRight(64);
                    string key = option.Item2;
                    if (options.ContainsKey(key))
                    {
                        name = name.Replace(" ", ".");
                        int value = (int) options[key];
                        // "No " keeps a trailing space so both answers are three characters wide
                        // and the bracketed raw values line up.
                        string action = value > 0 ? "Yes" : "No ";
                        Logger.Instance.LogMessage(name + " " + action + "          [" + value + "]",
                                                   LogMessageType.Information);
                    }
                }

                foreach (var path in pathsToLog)
                {
                    string name = path.Item1.PadRight(64);
                    string key = path.Item2;
                    if (options.ContainsKey(key))
                    {
                        name = name.Replace(" ", ".");
                        // A null path value is logged as an empty pair of quotes.
                        string pathValue = (string)options[key];
                        Logger.Instance.LogMessage(name + " \"" + pathValue + "\"",
                                                   LogMessageType.Information);
                    }
                }

                string selectedVersion = "BimReviewFileVersion";
                selectedVersion = selectedVersion.PadRight(64);
                selectedVersion = selectedVersion.Replace(" ", ".");
                int version = BIMReviewFileVersion == null ? DefaultFileVersion : (byte)BIMReviewFileVersion;
                string defaultFlag = BIMReviewFileVersion == null ? " [Default]" : "";
                selectedVersion += " " + version + defaultFlag;
                Logger.Instance.LogMessage(selectedVersion, LogMessageType.Information);
                Logger.Instance.LogMessage(msLogSeperator, LogMessageType.Information);

                string programVersion = TeklaStructuresInfo.GetCurrentProgramVersion();
                string versionLabel = "TEKLA VERSION".PadRight(64);
                versionLabel = versionLabel.Replace(" ", ".");
                // Written straight to the file logger rather than through Logger.Instance, so the
                // Tekla version and the heading below reach only this log file.
                fileLogger.LogMessage(versionLabel + " " + programVersion, LogMessageType.Information);

                fileLogger.LogMessage("RELEVENT TEKLA ADVANCED OPTIONS", LogMessageType.Information);

                string[] advancedOptions = new string[] { "XS_USE_ASSEMBLY_NUMBER_FOR", "XS_UNIQUE_ASSEMBLY_NUMBERS", "XS_UNIQUE_NUMBERS" };
                foreach (string opt in advancedOptions)
                {
                    string optionValue = null;
                    // A lookup that throws is ignored and only that option is left out; an option
                    // the call reports as not found is also omitted.
                    try
                    {
                        if (TeklaStructuresSettings.GetAdvancedOption(opt,
                                                                      ref optionValue))
                        {
                            string option = opt.PadRight(64);
                            option = option.Replace(" ", ".");
                            Logger.Instance.LogMessage(option + " " + optionValue, LogMessageType.Information);
                        }
                    }
                    catch
                    {
                    }
                }

                Logger.Instance.LogMessage(msLogSeperator, LogMessageType.Information);

                #endregion

                progress.UpdateProgress(1);

                #region Full number check.

                // Answering Yes runs Tekla's full numbering before any model object is read; No
                // leaves the current numbering as it is.
                if (MessageBox.Show(BIMReviewStrings.NumberingPromptCaption, "BIMReview",
                    MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    Operation.dotStartAction("FullNumbering", "");
                }

                #endregion

                progress.UpdateProgress(2);

                // Prefers the project's "GUID" user property and falls back to the project GUID
                // when that is blank. With no project info it stays null and the document gets an
                // empty ModelID.
                string modelIdentifier = null;
                if (model.GetProjectInfo() != null)
                {
                    model.GetProjectInfo().GetUserProperty("GUID", ref modelIdentifier);
                    if (string.IsNullOrWhiteSpace(modelIdentifier))
                    {
                        modelIdentifier = model.GetProjectInfo().GUID;
                    }
                }

                StruWalkerDocument struwalkerFile = new StruWalkerDocument(BIMReviewFileVersion == null ? (byte)DefaultFileVersion : (byte)BIMReviewFileVersion)
                {
                    ModelID = modelIdentifier ?? string.Empty,
                    AmbientColor = Color.FromArgb(64, 64, 64),
                };
                // Only this one model is added, and each later step addresses it through
                // Models.First(). Attribute definitions are created before any entities are added.
                struwalkerFile.AddModel(new StruWalkerModel(StruWalkerModel.ModelSource.TeklaStructures));
                this.CreateAttributeDefinitions(struwalkerFile.Models.First());

                // Check advanced option for weld marks
                bool useAisc = false;
                // If the option cannot be read, the model's weld standard is left unchanged.
                if (TeklaStructuresSettings.GetAdvancedOption("XS_AISC_WELD_MARK", ref useAisc))
                {
                    struwalkerFile.Models.First().WeldStandard = useAisc
                                                                     ? WeldStandard.AmericanInstituteOfSteelConstruction
                                                                     : WeldStandard.InternationalStandardsOrganisation;
                }

                // Set the name of the first model to match
                struwalkerFile.Models.First().Name = model.GetInfo().ModelName;
                // Without a stored identifier, each export gets a fresh random Guid.
                if (string.IsNullOrEmpty(struwalkerFile.Models.First().Identifier))
                {
                    struwalkerFile.Models.First().Identifier = Guid.NewGuid().ToString();
                }
                progress.UpdateProgress(5);

                string modelUnits = null;
                TeklaStructuresSettings.GetAdvancedOption("XS_IMPERIAL", ref modelUnits);
                // Only the text "true" in any case selects Imperial, so "TRUE" gives Imperial
                // while "1", an empty value or a missing option gives Metric.
                struwalkerFile.Units = !string.IsNullOrEmpty(modelUnits) && modelUnits.ToLower() == "true"
                                           ? UnitsOfMeasurement.Imperial
                                           : UnitsOfMeasurement.Metric;
                mUnits = struwalkerFile.Units;

                TeklaStructuresSettings.GetAdvancedOption("XSR_SHOW_INCH_MARK_IN_PROFILE_NAMES", ref mShowInchMarkInProfileActive);
                TeklaStructuresSettings.GetAdvancedOption("XS_FLAT_PREFIX", ref mFlatPrefix);
                TeklaStructuresSettings.GetAdvancedOption("XS_USE_FLAT_DESIGNATION", ref mUsingFlatProps);

                // These helpers are rebuilt on each export; the hole manager is bound to the model
                // connected above.
                mBoltLogic = new BoltLogic();
                mBoltHoleManager = new BoltHoleManager(model);
                mProfileData = new ProfileData();

                AttachDrawingsChecked = (int)options["export_drawings"] > 0;
                DrawingOutputFolder = options["drawing_file_folder"].ToString();

                mExportAsAssemblies = (int)options["complete_assemblies"] > 0;
                mExportObjectsInAssemblies = (int)options["obj_in_assem"] > 0;
                mExcludeBolts = (int)options["exclude_bolts"] > 0;
                mExcludeHoles = (int)options["exclude_holes"] > 0;
                mExcludeWelds = (int)options["exclude_welds"] > 0;
                mExcludeCuts = (int)options["exclude_cuts"] > 0;
                mIncludeGAs = (int)options["include_gas"] > 0;
                mIncludeMultis = (int)options["include_multi"] > 0;

                int iExt = (int)options["drawing_extension"];
                // A negative index falls back to the first extension.
                mDrawingExtension = DrawingExtensions[iExt < 0 ? 0 : iExt];

                {
                    // Bolt mappings for user defined bolts
                    string commonApps = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    // Optional mapping files are read from the shared application-data folder for
                    // all users.
                    commonApps = Path.Combine(commonApps, "BrivoRix Ltd\\BIMReview\\");
                    string boltsets = Path.Combine(commonApps, "Tekla\\Bolt.sets");
                    // The map is cleared only when the file exists; otherwise its current contents
                    // are kept. Each BoltSet needs Name and Type attributes, and Type needs at
                    // least three comma-separated values, so Type="A,B,C" maps to ("A", "B", "C").
                    // Values past the third are ignored, and fewer than three throws.
                    if (File.Exists(boltsets))
                    {
                        BoltSets.Clear();
                        var doc = LoadSettingsXml(boltsets);
                        var bolts = doc.Elements("BoltSet");
                        foreach (var bolt in bolts)
                        {
                            var boltTypes = bolt.Attribute("Type").Value.Split(new char[] { ',' });
                            BoltSets.Add(bolt.Attribute("Name").Value, Tuple.Create<string, string, string>(boltTypes[0], boltTypes[1], boltTypes[2]));
                        }
                    }
                }

                {
                    // Nut/Washer/Material mappings
                    string commonApps = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    commonApps = Path.Combine(commonApps, "BrivoRix Ltd\\BIMReview\\");
                    string nutmaterial = Path.Combine(commonApps, "Tekla\\NutMaterial.map");
                    if (File.Exists(nutmaterial))
                    {
                        // Each NutMaterialPair maps its Nut to a Material. A washer material is
                        // recorded only when the optional WasherMaterial attribute is present.
                        NutMaterialMap.Clear();
                        WasherMaterialMap.Clear();

                        var doc = LoadSettingsXml(nutmaterial);
                        var pairs = doc.Elements("NutMaterialPair");
                        foreach (var pair in pairs)
                        {
                            NutMaterialMap.Add(pair.Attribute("Nut").Value, pair.Attribute("Material").Value);
                            if (pair.Attribute("WasherMaterial") != null)
                            {
                                WasherMaterialMap.Add(pair.Attribute("Nut").Value, pair.Attribute("WasherMaterial").Value);
                            }
                        }
                    }

                }

        
                // The main conversion step; the flag limits it to the objects selected in Tekla.
                success = ProcessTeklaModel(model, struwalkerFile.Models.First(), (int)options["selected_parts_only"] > 0, progress);

                // Reset model transform in case we did partial export
                struwalkerFile.Models.First().ModelTransform = Matrix4.Identity;

                // The missing-files section is logged only after drawings have been attached, so
                // it lists everything that step could not find.
                if ((int)options["export_drawings"] > 0)
                {
                    AttachAdditionalDrawings(model, struwalkerFile.Models.First(), options["drawing_file_folder"].ToString());

                    if (mMissingDrawingFiles.Count > 0)
                    {
                        Logger.Instance.LogMessage(string.Empty, LogMessageType.Information);
                        Logger.Instance.LogMessage("MISSING DRAWING FILES:", LogMessageType.Information);
                        foreach (string missingFile in mMissingDrawingFiles)
                        {
                            Logger.Instance.LogMessage("Drawing= " + missingFile, LogMessageType.Information);
                        }
                        Logger.Instance.LogMessage(msLogSeperator, LogMessageType.Information);
                    }
                }

                if ((int)options["export_cam_files"] > 0)
                {
                    // A CAM failure turns the overall result false, yet the document is still
                    // serialised below.
                    success &= CreateAndAttachCamFiles(model, struwalkerFile.Models.First(), (int)options["selected_parts_only"] > 0,
                        options["cam_file_folder"].ToString(), fileLogger);
                }

                progress.UpdateProgress(10);

                if ((int)options["export_gantt_charts"] > 0)
                {
                    CreateGanttCharts(model, struwalkerFile.Models.First());
                }

                progress.UpdateProgress(5);

                // Runs before serialisation so that its warnings reach the final message box.
                VerifyMarksForBrivoRix(struwalkerFile.Models.First());

                // XS_GRID_COLOR is read as three space-separated fractions. For example, "0.0 0.5
                // 1.0" gives r = 0, g = 127 (255 × 0.5 = 127.5, truncated by the cast) and b =
                // 255. A missing option, fewer than three tokens, a parse error, or a fraction
                // above 1 that pushes a channel past 255 all end in the catch and give black.
                try
                {
                    // Get the Grid line colour
                    string gridColour = null;
                    TeklaStructuresSettings.GetAdvancedOption("XS_GRID_COLOR", ref gridColour);
                    string[] tokens = gridColour.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    int r = (int)(255 * float.Parse(tokens[0], System.Globalization.CultureInfo.InvariantCulture));
                    int g = (int)(255 * float.Parse(tokens[1], System.Globalization.CultureInfo.InvariantCulture));
                    int b = (int)(255 * float.Parse(tokens[2], System.Globalization.CultureInfo.InvariantCulture));
                    struwalkerFile.GridColor = Color.FromArgb(r, g, b);
                }
                catch
                {
                    struwalkerFile.GridColor = Color.Black;
                }
                struwalkerFile.DisplayGrid = true;

                // Written even when success is false; a failure only changes the message shown
                // afterwards.
                struwalkerFile.SerializeToFile(options["output_file_path"].ToString(), StruWalkerDocument.FileFormat.Zip, new AdditionalSerialisedData());

                Logger.Instance.UnregisterObserver(fileLogger);

                // Warnings are displayed only on success; on failure they are not shown.
                if (success)
                {
                    string caption = String.Format("{0} : {1}", BIMReviewStrings.ExportCompleteCaption,
                                                    options["output_file_path"].ToString());
                    if (mWarningMessages != null && mWarningMessages.Length>0)
                    {
                        MessageScrollBox.Show(caption + Environment.NewLine + Environment.NewLine + BIMReviewStrings.WarningsCaption + Environment.NewLine + msWarningMessageSeperator + Environment.NewLine + mWarningMessages);
                    }
                    else
                    {
                        MessageScrollBox.Show(caption);
                    }
                }
                else
                {
                    MessageBox.Show(BIMReviewStrings.ExportFailedCaption);
                }
            }
            return success;
        }

        /// <summary>
        /// DTD processing is prohibited and no resolver is set, so a file containing a DOCTYPE
        /// throws XmlException and no external resource is fetched. The reader is disposed after
        /// loading, and callers receive the root element, whose direct children they enumerate.
        /// </summary>
        private static XElement LoadSettingsXml(string path)
        {
            XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            using (XmlReader reader = XmlReader.Create(path, settings))
            {
                return XElement.Load(reader);
            }
        }

        /// <summary>
        /// Adds at most two warnings. The first is added when an assembly mark matches a part mark
        /// under MarkEqualityComparer. The second is added when two marks differ only in letter
        /// case.
        /// </summary>
        private void VerifyMarksForBrivoRix(StruWalkerModel struwalkerModel)
        {
            List<string> marks = new List<string>();
            // Reused as the ref target for every GetAttribute call; it is read only when a call
            // returns true.
            string mark = null;
            HashSet<string> ObjectMarks = new HashSet<string>(new MarkEqualityComparer());
            //Add Entitys with "Mark" to comparision list
            foreach (var entity in struwalkerModel.Entities)
            {
                if (entity.GetAttribute<string>(MarkAttributeKey, ref mark))
                {
                    ObjectMarks.Add(mark);
                    marks.Add(mark);
                }
            }

            //Handle duplicate Mark for Assembly with case sensitivity
            int duplicateAssemblyMarksCount = 0;
            HashSet<string> AssemblyMarks = new HashSet<string>(new MarkEqualityComparer());
            // An assembly mark reaches ObjectMarks only the first time AssemblyMarks accepts it,
            // so repeats among assemblies alone are not counted. Only a clash with an entity mark
            // increases the count; an entity "B1" and an assembly "B1" give a count of 1.
            foreach (var assembly in struwalkerModel.Assemblies)
            {
                if (assembly.GetAttribute<string>(MarkAttributeKey, ref mark))
                {
                    marks.Add(mark);
                    //for comparing duplicate assembely marks
                    if (AssemblyMarks.Add(mark))
                    {
                        if (!ObjectMarks.Add(mark))
                        {
                            duplicateAssemblyMarksCount++;
                        }
                    }
                }
            }
            if (duplicateAssemblyMarksCount > 0)
            {
                AddUserWarningMessage(BIMReviewStrings.DuplicateMarksWarningCaption + Environment.NewLine);
            }
            //setting for case insesitivity
            List<string> exactCheck = marks.Distinct().ToList();
            List<string> ignoreCaseCheck = marks.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            if (exactCheck.Count > ignoreCaseCheck.Count)
            {
                AddUserWarningMessage(BIMReviewStrings.CaseInsensitiveMarksWarningCaption + Environment.NewLine);
            }
        }
    }
}
