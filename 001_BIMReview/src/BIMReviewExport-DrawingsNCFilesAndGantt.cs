/*
 * Links files produced outside the model export to the exported StruWalker model, and builds Gantt
 * data from scheduled tasks. AttachAdditionalDrawings works out plot file names for GA and multi
 * drawings from the advanced-option templates through GetDrawingPlotFileName, looks for matching
 * files under the drawing output folder, registers them and tags the assemblies of a multi
 * drawing's home position. CreateAndAttachCamFiles matches NC files to parts by position name, and
 * by the GUID map that GetTlmpGuidXmlFileName locates, then logs and reports attached,
 * conflicting, missing and unused files. CreateGanttCharts turns each scenario's root tasks into a
 * DataSet of projects and tasks, and ProcessTaskChildren recurses through subtasks and tags the
 * parts and assemblies each task holds. The shared maps (PositionAssemblyMap, PositionEntityMap,
 * mPartMap, mAssemblyMap, TeklaScenarioTaskMap) are only read here and are not filled.
 */
namespace BIMReview
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;
    using System.Xml.Linq;

    using AC.Applications.StruWalker.Controls;
    using AC.Shared.Geometry;
    using AC.Shared.StruCad;
    using AC.Shared.Utility;
    using BIMReview.Common.Core;
    using BIMReview.Common.Core.Logging;

    using Tekla.Structures;
    using Tekla.Structures.Catalogs;
    using Tekla.Structures.Drawing;
    using Tekla.Structures.Model;
    using Tekla.Structures.Model.UI;

    using ArrayList = System.Collections.ArrayList;
    using GADrawing = Tekla.Structures.Drawing.GADrawing;
    using MultiDrawing = Tekla.Structures.Drawing.MultiDrawing;

    internal sealed partial class BIMReviewExport
    {
        #region Methods

        /// <summary>
        /// Walks every drawing in the model, works out the plot file name it would have been saved
        /// under, and searches the output folder tree for that file. Each file found is registered
        /// in the model's drawings container. For multi drawings it is also appended to the drawing
        /// attribute of the assemblies of the home position. Names with no file found go to
        /// mMissingDrawingFiles.
        /// </summary>
        private void AttachAdditionalDrawings(Model teklaModel, StruWalkerModel struwalkerModel, string drawingsFolderPath)
        {
            DrawingEnumerator drawings = new DrawingHandler().GetDrawings();
            // Enumerates drawing objects without selecting them in the drawing list.
            drawings.SelectInstances = false;

            string multiDrawingNameTemplate = null;
            string gaDrawingNameTemplate = null;
            // The multi and GA templates come from the XS_DRAWING_PLOT_FILE_NAME_M and _G advanced
            // options. A blank template turns off that drawing kind even when its include flag is
            // set.
            Tekla.Structures.TeklaStructuresSettings.GetAdvancedOption("XS_DRAWING_PLOT_FILE_NAME_M", ref multiDrawingNameTemplate);
            Tekla.Structures.TeklaStructuresSettings.GetAdvancedOption("XS_DRAWING_PLOT_FILE_NAME_G", ref gaDrawingNameTemplate);

            string name = null;
            AC.Applications.StruWalker.Controls.DrawingFile.DrawingType drawingType = 0;
            while (drawings.MoveNext())
            {
                // Reset on every pass so that a drawing that is neither GA nor multi (or whose
                // kind is excluded) keeps name null and type 0, and the check further down skips
                // it.
                name = null;
                drawingType = 0;

                Drawing d = drawings.Current;

                GADrawing gad = d as GADrawing;
                if (mIncludeGAs && gad != null && !string.IsNullOrWhiteSpace(gaDrawingNameTemplate))
                {
                    name = GetDrawingPlotFileName(gad, gaDrawingNameTemplate);
                    drawingType = AC.Applications.StruWalker.Controls.DrawingFile.DrawingType.GeneralArrangement;
                }

                // The multi check runs after the GA check, so if both branches matched, the multi
                // name and type would be the ones kept.
                MultiDrawing multiDrawing = d as MultiDrawing;
                if (mIncludeMultis && multiDrawing != null && !string.IsNullOrWhiteSpace(multiDrawingNameTemplate))
                {
                    name = GetDrawingPlotFileName(multiDrawing, multiDrawingNameTemplate);
                    drawingType = AC.Applications.StruWalker.Controls.DrawingFile.DrawingType.Multi;
                }

                if (name != null && drawingType != 0)
                {
                    // The fallback is written back to DrawingOutputFolder, so it is set only once
                    // and every later drawing (and later caller) reuses the model folder.
                    if (string.IsNullOrEmpty(DrawingOutputFolder))
                    {
                        DrawingOutputFolder = teklaModel.GetInfo().ModelPath;
                    }

                    if (Directory.Exists(DrawingOutputFolder) && !string.IsNullOrWhiteSpace(name))
                    {
                        string homePosition = null;
                        bool isHomePositionValid = false;
                        if (multiDrawing != null)
                        {
                            // The home position is the first non-empty dot-separated segment of
                            // the multi drawing name, e.g. "A12.1" gives "A12" and ".A12" also
                            // gives "A12". Only a position present in PositionAssemblyMap enables
                            // assembly tagging.
                            homePosition = multiDrawing.Name.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
                            if (homePosition != null)
                            {
                                isHomePositionValid = PositionAssemblyMap.ContainsKey(homePosition);
                            }
                        }

                        bool isMissingDrawingFile = true;
                        // Each invalid path or file name character becomes '_', e.g. "B/3" becomes
                        // "B_3". The file name set includes '*' and '?', so after this step the
                        // name acts as a literal in the GetFiles search pattern, not as a
                        // wildcard.
                        if (name.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
                        {
                            foreach (char c in Path.GetInvalidPathChars())
                            {
                                name = name.Replace(c, '_');
                            }
                        }

                        if (name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                        {
                            foreach (char c in Path.GetInvalidFileNameChars())
                            {
                                name = name.Replace(c, '_');
                            }
                        }

                        //  find and attach any drawing file extension
                        var drwFiles = new FileInfo[] { };
                    
                        DirectoryInfo drawingFolderInfo = new DirectoryInfo(DrawingOutputFolder);
                        // With no configured extension, dxf, dwg and pdf files of that name are
                        // all collected, in that order, from the folder and every subfolder.
                        // Otherwise only the configured extension is searched.
                        if (string.IsNullOrWhiteSpace(mDrawingExtension))
                        {
                            drwFiles = drawingFolderInfo.GetFiles(string.Format("{0}.dxf", name), SearchOption.AllDirectories);
                            drwFiles = drwFiles.Concat(drawingFolderInfo.GetFiles(string.Format("{0}.dwg", name), SearchOption.AllDirectories)).ToArray();
                            drwFiles = drwFiles.Concat(drawingFolderInfo.GetFiles(string.Format("{0}.pdf", name), SearchOption.AllDirectories)).ToArray();
                        }
                        else
                        {
                            drwFiles = drawingFolderInfo.GetFiles(string.Format("{0}.{1}", name, mDrawingExtension), SearchOption.AllDirectories);
                        }

                        foreach (FileInfo f in drwFiles)
                        {
                            // Registration happens for every file found, whether or not it can be
                            // tied to a home position.
                            struwalkerModel.DrawingsContainer.GetOrAddDXFFile(f.FullName, drawingType);

                            if (isHomePositionValid)
                            {
                                foreach (AC.Applications.StruWalker.Controls.Assembly assembly in PositionAssemblyMap[homePosition])
                                {
                                    string drawingFiles = null;
                                    // The attribute holds a ';'-separated list of file names. If
                                    // an assembly already has "A12.dwg" and the file found is
                                    // A12.pdf, the result is "A12.dwg;A12.pdf". A missing or blank
                                    // attribute starts the list with this file alone.
                                    if (assembly.GetAttribute<string>(DrawingAttributeKey, ref drawingFiles))
                                    {
                                        if (string.IsNullOrWhiteSpace(drawingFiles))
                                        {
                                            drawingFiles = f.Name;
                                        }
                                        else
                                        {
                                            drawingFiles = string.Concat(drawingFiles, ';', f.Name);
                                        }
                                    }
                                    else
                                    {
                                        drawingFiles = f.Name;
                                    }

                                    assembly.SetAttribute<string>(DrawingAttributeKey, drawingFiles);
                                }
                            }

                            isMissingDrawingFile = false;
                        }

                        // The sanitised name is recorded, not the raw template result.
                        if (isMissingDrawingFile)
                        {
                            mMissingDrawingFiles.Add(name);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Builds the plot file name for a drawing from a name template. It reads the drawing's
        /// non-public Identifier through reflection and puts it on a new Beam, so that the
        /// model-object property calls below can be used to query the drawing's properties. The
        /// collected property table and name list are then passed to the three-argument overload,
        /// which produces the final name.
        /// </summary>
        internal string GetDrawingPlotFileName(Drawing drawing, string drawingTemplate)
        {
            DrawingHandler drawingHandler = new DrawingHandler();

            Identifier id = (Identifier)drawing.GetType().GetProperty("Identifier", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(drawing, null);
            Beam dummyObject = new Beam();
            dummyObject.Identifier = id;

            // Clones the shared template name list so that names added for this template never
            // build up in DrawingTemplateNames across calls.
            ArrayList templatePropertyNames = (ArrayList)DrawingTemplateNames.Clone();

            // Captures the text between a ':' and the next '%', so for a template token
            // "%UDA:REV%" the match is "REV". Each match is added both as itself and as
            // "DRAWING.USERDEFINED.REV", so either name can be looked up.
            Regex regEx = new Regex("(?<=%*?:).*?(?=%)", RegexOptions.Singleline);
            MatchCollection matches = regEx.Matches(drawingTemplate);
            foreach (Match m in matches)
            {
                templatePropertyNames.Add(m.Value);
                templatePropertyNames.Add("DRAWING.USERDEFINED." + m.Value);
            }

            Hashtable propertyTable = new Hashtable();
            // User properties go in first; string and integer report properties then fill the same
            // table under the names collected in templatePropertyNames.
            dummyObject.GetAllUserProperties(ref propertyTable);
            dummyObject.GetStringReportProperties(templatePropertyNames, ref propertyTable);
            dummyObject.GetIntegerReportProperties(templatePropertyNames, ref propertyTable);

            // Substitution of the table values into the template is done by the overload.
            return GetDrawingPlotFileName(drawingTemplate, templatePropertyNames, propertyTable);
        }

        /// <summary>
        /// Resolves the NC file folder, attaches NC files to entities by GUID map and by position
        /// name, then logs and raises one user warning covering missing, case-conflicting and
        /// unused files. It returns false only when the folder path is empty or cannot be created.
        /// Warnings do not change the result.
        /// </summary>
        private bool CreateAndAttachCamFiles(Model teklaModel, StruWalkerModel struwalkerModel, bool selectedObjectsOnly, string camfolderPath, ILogger logger)
        {
            bool success = true;
            DirectoryInfo camFolderInfo = null;
            if (camfolderPath == null || camfolderPath.Length == 0)
            {
                logger.LogMessage(msLogSeperator, LogMessageType.Info);
                logger.LogMessage("NC File Folder Invalid - FAIL", LogMessageType.Info);
                MessageBox.Show(BIMReviewStrings.ErrorCaption + Environment.NewLine + BIMReviewStrings.NCFilePathNotValid);
                success = false;
            }
            else
            {
                // CreateDirectory creates the folder if it does not exist and returns it if it
                // does. The Exists check afterwards confirms the folder is really there.
                camFolderInfo = Directory.CreateDirectory(camfolderPath);
                if (!Directory.Exists(camFolderInfo.FullName))
                {
                    logger.LogMessage(msLogSeperator, LogMessageType.Info);
                    logger.LogMessage("NC File Folder Invalid - FAIL", LogMessageType.Info);
                    MessageBox.Show(BIMReviewStrings.ErrorCaption + Environment.NewLine + BIMReviewStrings.NCFilePathNotValid);
                    success = false;
                }
            }

            if (success)
            {
                // When a TLMP GUID map file exists, its own directory replaces the configured NC
                // folder. This affects the GUID attachments here and also the *.nc* search and the
                // logged folder below.
                string tlmpGuidXmlFileName = GetTlmpGuidXmlFileName(teklaModel);
                if (tlmpGuidXmlFileName != null && File.Exists(tlmpGuidXmlFileName))
                {
                    camFolderInfo = new FileInfo(tlmpGuidXmlFileName).Directory;

                    var tlmpGuidXml = XElement.Load(tlmpGuidXmlFileName);
                    if (tlmpGuidXml != null)
                    {
                        foreach (var node in tlmpGuidXml.Elements("Map"))
                        {
                            // Each Map element pairs a part GUID with an NC file name. A malformed
                            // GUID string makes the Guid constructor throw a FormatException. Only
                            // GUIDs of exported parts (keys of mPartMap) are attached.
                            string strGuid = node.Attribute("GUID").Value;
                            var guid = new Guid(strGuid);
                            if (mPartMap.ContainsKey(guid))
                            {
                                string camFilename = node.Attribute("FileName").Value;
                                mPartMap[guid].Body.SetAttribute(CamFileAttributeKey, camFilename);
                                struwalkerModel.CamFileContainer.AddCamFile(camFolderInfo.FullName, camFilename);
                            }
                        }
                    }
                }

                logger.LogMessage("NC File Folder Resolved As: \"" + camFolderInfo.FullName + "\"", LogMessageType.Info);

                List<Tuple<string, string>> conflictingPartNameList = new List<Tuple<string, string>>();
                List<string> missingPartNameList = new List<string>();

                // Every position starts as missing and is removed once a file with an exactly
                // matching name is found. What is left is then checked for case-only conflicts.
                foreach (string positionKey in PositionEntityMap.Keys)
                {
                    missingPartNameList.Add(positionKey);
                }

                List<Tuple<int, FileInfo>> usedFileInfoList = new List<Tuple<int, FileInfo>>();
                List<Tuple<int, FileInfo>> unusedFileInfoList = new List<Tuple<int, FileInfo>>();

                // The "*.nc*" pattern picks up any extension starting with "nc" in the folder and
                // its subfolders. The file name has the extension removed and is passed through
                // RemoveOutOfDateMarkSuffix before it is compared with position keys.
                List<FileInfo> ncFiles = camFolderInfo.GetFiles("*.nc*", SearchOption.AllDirectories).ToList();
                foreach (FileInfo fInfo in ncFiles)
                {
                    int instancesOfFile = 0;
                    string fileName = RemoveOutOfDateMarkSuffix(Path.GetFileNameWithoutExtension(fInfo.FullName));

                    if (PositionEntityMap.ContainsKey(fileName))
                    {
                        string mainFileName = Path.GetFileName(fInfo.FullName);
                        foreach (Entity oEntity in PositionEntityMap[fileName])
                        {
                            // Every entity of the position gets the same file name, and each one
                            // adds to the instance count. For example, a position with three
                            // entities gives Instances=3.
                            oEntity.Body.SetAttribute(CamFileAttributeKey, mainFileName);
                            struwalkerModel.CamFileContainer.AddCamFile(Path.GetDirectoryName(fInfo.FullName), mainFileName);
                            instancesOfFile++;
                        }

                        missingPartNameList.Remove(fileName);
                    }

                    // A file that matched no position (or a position with no entities) is listed
                    // as unused. All others are listed as attached together with their count.
                    if (instancesOfFile == 0)
                    {
                        unusedFileInfoList.Add(new Tuple<int, FileInfo>(instancesOfFile, fInfo));
                    }
                    else
                    {
                        usedFileInfoList.Add(new Tuple<int, FileInfo>(instancesOfFile, fInfo));
                    }
                }

                logger.LogMessage("", LogMessageType.Info);
                logger.LogMessage("ATTACHED NC FILES:", LogMessageType.Info);
                foreach (Tuple<int, FileInfo> fileInfoTuple in usedFileInfoList)
                {
                    string instances = "Instances=" + fileInfoTuple.Item1;
                    // The timestamp is shown as two-digit day, full month name, four-digit year
                    // and 24-hour time.
                    string modificationTime = "Modified=" + fileInfoTuple.Item2.LastWriteTime.ToString("dd MMMM yyyy HH:mm:ss");

                    // Padding "Instances=N" to 14 characters keeps the " | " separators aligned in
                    // the log for counts of up to four digits.
                    instances = instances.PadRight(14);
                    logger.LogMessage(instances + " | " + modificationTime + " | " + fileInfoTuple.Item2.FullName, LogMessageType.Info);
                }
                logger.LogMessage(msLogSeperator, LogMessageType.Info);


                if (missingPartNameList.Count > 0)
                {
                    foreach (string missingPartName in missingPartNameList)
                    {
                        // A remaining position conflicts with a file whose name differs only in
                        // case, e.g. position "p10" and file "P10". Only the first such file per
                        // position is recorded.
                        string missingPartNameLower = missingPartName.ToLower();
                        foreach (FileInfo fInfo in ncFiles)
                        {
                            string fileName = RemoveOutOfDateMarkSuffix(Path.GetFileNameWithoutExtension(fInfo.FullName));
                            if (missingPartNameLower.CompareTo(fileName.ToLower()) == 0)
                            {
                                conflictingPartNameList.Add(new Tuple<string, string>(missingPartName, fileName));
                                break;
                            }
                        }
                    }

                    if (conflictingPartNameList.Count > 0)
                    {
                        logger.LogMessage("", LogMessageType.Info);
                        logger.LogMessage("CONFLICTING NC FILES (CASE INSENSITIVE):", LogMessageType.Info);
                        logger.LogMessage("(e.g. 'p10' and 'P10' are conflicting filenames):", LogMessageType.Info);
                        foreach (Tuple<string, string> conflictTuple in conflictingPartNameList)
                        {
                            string missingPartName = conflictTuple.Item1;
                            string conflictName = conflictTuple.Item2;

                            string entityList = "";
                            // Lists at most seven InstanceIDs. With three entities the result is
                            // "id0,id1,id2". With nine, a comma follows each of the first seven,
                            // and "..." is added after the seventh, giving "id0,...,id6,...".
                            for (int i = 0; i < PositionEntityMap[missingPartName].Count && i < 7; i++)
                            {
                                Entity oEntity = PositionEntityMap[missingPartName][i];

                                entityList += oEntity.InstanceID;
                                if (i != PositionEntityMap[missingPartName].Count - 1)
                                {
                                    entityList += ",";
                                }

                                if (i == 6 && PositionEntityMap[missingPartName].Count > 7)
                                {
                                    entityList += "...";
                                }
                            }

                            string part = "Part:" + missingPartName;
                            part = part.PadRight(14);
                            string foundName = conflictName;
                            foundName = foundName.PadRight(9);

                            logger.LogMessage(part + " conflicted with " + foundName + " | EntityGuids = " + entityList, LogMessageType.Info);
                            // Conflicting positions leave the missing list here, so the missing
                            // section and the warning below report only positions with no file at
                            // all, even ignoring case.
                            missingPartNameList.Remove(missingPartName);
                        }
                        logger.LogMessage(msLogSeperator, LogMessageType.Info);
                    }

                    if (missingPartNameList.Count > 0)
                    {
                        logger.LogMessage("", LogMessageType.Info);
                        logger.LogMessage("MISSING NC FILES:", LogMessageType.Info);
                        if (missingPartNameList.Count > 0)
                        {
                            foreach (string missingPartName in missingPartNameList)
                            {
                                string entityList = "";
                                for (int i = 0; i < PositionEntityMap[missingPartName].Count && i < 7; i++)
                                {
                                    Entity oEntity = PositionEntityMap[missingPartName][i];

                                    entityList += oEntity.InstanceID;
                                    if (i != PositionEntityMap[missingPartName].Count - 1)
                                    {
                                        entityList += ",";
                                    }

                                    if (i == 6 && PositionEntityMap[missingPartName].Count > 7)
                                    {
                                        entityList += "...";
                                    }
                                }

                                string part = "Part:" + missingPartName;
                                part = part.PadRight(14);
                                logger.LogMessage(part + " | EntityGuids = " + entityList, LogMessageType.Info);
                            }
                        }
                        logger.LogMessage(msLogSeperator, LogMessageType.Info);
                    }

                    // This section sits inside the missing-parts branch, so unused files are
                    // written to the log only when at least one position lacked an exact match.
                    // The user warning below does not depend on that.
                    if (unusedFileInfoList.Count > 0)
                    {
                        logger.LogMessage("", LogMessageType.Info);
                        logger.LogMessage("UNUSED NC FILES:", LogMessageType.Info);
                        foreach (Tuple<int, FileInfo> fileInfoTuple in unusedFileInfoList)
                        {
                            string instances = "Instances=" + fileInfoTuple.Item1;
                            string modificationTime = "Modified=" + fileInfoTuple.Item2.LastWriteTime.ToString("dd MMMM yyyy HH:mm:ss");

                            instances = instances.PadRight(14);
                            logger.LogMessage(instances + " | " + modificationTime + " | " + fileInfoTuple.Item2.FullName, LogMessageType.Info);
                        }
                        logger.LogMessage(msLogSeperator, LogMessageType.Info);
                    }
                }

                // Sections are added in the order missing, conflicting, unused. A separator line
                // is put after a section only when a later section will follow, so the message
                // never ends with a separator.
                if (unusedFileInfoList.Count > 0
                    || missingPartNameList.Count > 0
                    || conflictingPartNameList.Count > 0)
                {
                    string warningMessage = "";
                    if (missingPartNameList.Count > 0)
                    {
                        warningMessage += BIMReviewStrings.MissingNCFilesPartsCaption + Environment.NewLine;
                        foreach (string missingName in missingPartNameList)
                        {
                            warningMessage += string.Format(BIMReviewStrings.MissingNCFilesSingleCaption, missingName) + Environment.NewLine;
                        }

                        if (unusedFileInfoList.Count > 0 || conflictingPartNameList.Count > 0)
                        {
                            warningMessage += msWarningMessageSeperator + Environment.NewLine;
                        }
                    }

                    if (conflictingPartNameList.Count > 0)
                    {
                        warningMessage += BIMReviewStrings.MissingNCFilesConflictCaption + Environment.NewLine;
                        foreach (Tuple<string, string> conflictTuple in conflictingPartNameList)
                        {
                            string missingPartName = conflictTuple.Item1;
                            string conflictName = conflictTuple.Item2;

                            warningMessage += string.Format(BIMReviewStrings.NCFileConflictedPartNameCaption, missingPartName, conflictName) + Environment.NewLine;
                        }

                        if (unusedFileInfoList.Count > 0)
                        {
                            warningMessage += msWarningMessageSeperator + Environment.NewLine;
                        }
                    }

                    if (unusedFileInfoList.Count > 0)
                    {
                        warningMessage += BIMReviewStrings.NCFilesNotUsedCaption + Environment.NewLine;
                        foreach (Tuple<int, FileInfo> fileInfoTuple in unusedFileInfoList)
                        {
                            string fileName = fileInfoTuple.Item2.FullName;
                            warningMessage += fileName + Environment.NewLine;
                        }
                    }
                    AddUserWarningMessage(warningMessage);
                }
            }

            return success;
        }

        /// <summary>
        /// Locates the GUID map written alongside DSTV output. It reads TLMPCfg.xml in the model
        /// folder, takes the "value" of the appSettings add entries keyed DirOutputDSTV and
        /// FilenameGUIDXML (a later duplicate key overwrites an earlier one), and combines them
        /// under the model path. Folder "DSTV" and file "guids.xml" give
        /// "&lt;model&gt;\DSTV\guids.xml". It returns null when the config file or its appSettings
        /// element is absent.
        /// </summary>
        private string GetTlmpGuidXmlFileName(Model teklaModel)
        {
            string tlmpConfigFilePath = Path.Combine(teklaModel.GetInfo().ModelPath, "TLMPCfg.xml");

            if (File.Exists(tlmpConfigFilePath))
            {
                string folderPath = string.Empty;
                string filename = string.Empty;

                var tlmpConfig = XElement.Load(tlmpConfigFilePath);
                if (tlmpConfig != null)
                {
                    var appSettings = tlmpConfig.Element("appSettings");
                    if (appSettings != null)
                    {
                        foreach (var node in appSettings.Elements("add"))
                        {
                            if (node.Attribute("key") != null && node.Attribute("key").Value == "DirOutputDSTV")
                            {
                                folderPath = node.Attribute("value").Value;
                            }
                            else if (node.Attribute("key") != null && node.Attribute("key").Value == "FilenameGUIDXML")
                            {
                                filename = node.Attribute("value").Value;
                            }
                        }

                        // If both keys are absent, both parts stay empty and the result is the
                        // model folder itself. The caller's File.Exists check then fails and the
                        // GUID map is skipped. A rooted DirOutputDSTV value replaces the model
                        // path, as Path.Combine does.
                        return Path.Combine(teklaModel.GetInfo().ModelPath, Path.Combine(folderPath, filename));
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Builds one Gantt chart per scenario in TeklaScenarioTaskMap. Working-day hours come from
        /// the non-working-days file, a new planned-date user attribute is defined, and the root
        /// tasks with their descendant subtasks, parts and assemblies are written into a projects
        /// and tasks DataSet. This is wrapped in a GanttChartDocument that is stored under that
        /// attribute definition. If the file cannot be read, nothing is built.
        /// </summary>
        private void CreateGanttCharts(Model teklaModel, StruWalkerModel struwalkerModel)
        {
            Dictionary<string, Pair<bool, List<DateTime>>> nonWorkingDays = ReadNonWorkingDaysFile(teklaModel);
            if (nonWorkingDays == null)
            {
                return;
            }

            // Uses the times of the first enumerated entry whose flag is true. First throws if no
            // entry has the flag set, and the four index reads below need at least four times.
            List<DateTime> workingDayTimes = nonWorkingDays
                .Where(workingDay => workingDay.Value.First)
                .Select(workingDay => workingDay.Value.Second)
                .First();
            // Indices 0–1 are taken as the morning span and 2–3 as the afternoon span. For
            // 08:00–12:00 and 13:00–17:00 that is 4 + 4 = 8 hours. HoursInWorkingDay must be set
            // here before any PLAN_WORK conversion in ProcessPlannedChildTask.
            double morningHours = workingDayTimes[1].Subtract(workingDayTimes[0]).TotalHours;
            double afternoonHours = workingDayTimes[3].Subtract(workingDayTimes[2]).TotalHours;
            HoursInWorkingDay = morningHours + afternoonHours;


            HierarchicObject activeTask = null;
            foreach (var scenarioTask in TeklaScenarioTaskMap)
            {
                // Each scenario gets its own DataSet and entity map, so tasks and entity links
                // never mix between charts.
                DataSet ganttDataSet = new DataSet();
                InitialiseGanttDataSet(ref ganttDataSet);

                Dictionary<object, List<Entity>> entityIDMap = new Dictionary<object, List<Entity>>();

                // The scenario key is the id of the scenario object in the model. If it no longer
                // resolves to an object, that scenario is skipped.
                activeTask = (HierarchicObject)teklaModel.SelectModelObject(new Identifier(scenarioTask.Key));
                if (activeTask != null)
                {
                    var definition = struwalkerModel.AddUserAttributeDefinition(activeTask.Name + " - " + BIMReviewStrings.PlannedCaption, typeof(string));
                    // The key is "EUA" plus the definition name. ProcessTaskChildren writes entity
                    // attributes under "EUA" plus the project key, which is this same definition
                    // name, so the tags land on this attribute.
                    definition.Key = "EUA" + definition.Name;

                    Guid projectID = Guid.NewGuid();
                    // The earliest planned start of all the scenario's tasks becomes the project
                    // start time.
                    DateTime earliestTaskStart = scenarioTask.Value.Select(task => task.PlannedStartDate).Min(startDate => startDate);

                    foreach (Tekla.Structures.Model.Task child in scenarioTask.Value)
                    {
                        // Only tasks without fathers are added here. Nested tasks are reached
                        // through ProcessTaskChildren, under their parent's TaskID.
                        if (child.GetFathers().GetSize() == 0)
                        {
                            Guid taskID = Guid.NewGuid();
                            float percentComplete = child.Completeness;

                            double planWorkProperty = 0.0;
                            TimeSpan durationFinal;
                            if (child.GetUserProperty("PLAN_WORK", ref planWorkProperty))
                            {
                                // PLAN_WORK is read as hours of work and turned into days of
                                // working time. 16 hours with an 8-hour day gives a duration of 2
                                // days. Without the property, the span from planned start to
                                // planned end is used instead.
                                durationFinal = TimeSpan.FromDays(planWorkProperty / HoursInWorkingDay);
                            }
                            else
                            {
                                durationFinal = child.PlannedEndDate.Subtract(child.PlannedStartDate);
                            }

                            // Values go in the column order set by InitialiseGanttDataSet. The
                            // root has no ParentTaskID, the planned start also fills
                            // TaskConstraintDateTime, Critical goes into TaskMilestone and the
                            // name into TaskTag. AllProperties, the last column, gets no value.
                            ganttDataSet.Tables["Tasks"].Rows.Add(taskID, definition.Name, child.Name, child.Description, child.PlannedStartDate, durationFinal, null, percentComplete, "6", child.PlannedStartDate, null, child.Critical, child.Name);

                            ProcessTaskChildren(child.GetChildren(), child.Name, ref ganttDataSet, ref entityIDMap, taskID, definition.Name, true, teklaModel);
                        }
                    }

                    // The project row uses the definition name both as its key and its name. This
                    // matches the ProjectKey written into every task row of this chart.
                    ganttDataSet.Tables["Projects"].Rows.Add(projectID, definition.Name, definition.Name, earliestTaskStart);
                    struwalkerModel.GanttCharts.Add(definition, new GanttChartDocument(definition, struwalkerModel, ganttDataSet, entityIDMap, nonWorkingDays));
                }
            }
        }

        /// <summary>
        /// Adds a subtask row under parentTaskID using planned dates, with the same PLAN_WORK rule
        /// as the root tasks, and then recurses in planned mode into its children.
        /// </summary>
        private void ProcessPlannedChildTask(Tekla.Structures.Model.Task teklaTask, string taskName, ref DataSet ganttDataSet, ref Dictionary<object, List<Entity>> entityIDMap, Guid parentTaskID, string projectKey, Model teklaModel)
        {
            Guid taskID = Guid.NewGuid();
            float percentComplete = teklaTask.Completeness;

            double planWorkProperty = 0.0;
            TimeSpan durationFinal;
            if (teklaTask.GetUserProperty("PLAN_WORK", ref planWorkProperty))
            {
                durationFinal = TimeSpan.FromDays(planWorkProperty / HoursInWorkingDay);
            }
            else
            {
                durationFinal = teklaTask.PlannedEndDate.Subtract(teklaTask.PlannedStartDate);
            }

            ganttDataSet.Tables["Tasks"].Rows.Add(taskID, projectKey, teklaTask.Name, teklaTask.Description, teklaTask.PlannedStartDate, durationFinal, parentTaskID, percentComplete, "6", teklaTask.PlannedStartDate, null, teklaTask.Critical, teklaTask.Name);
            ProcessTaskChildren(teklaTask.GetChildren(), teklaTask.Name, ref ganttDataSet, ref entityIDMap, taskID, projectKey, true, teklaModel);
        }

        /// <summary>
        /// Like the planned version, but it always uses the actual start and end dates, ignores
        /// PLAN_WORK, and passes planned false so that every descendant also uses actual dates.
        /// </summary>
        private void ProcessActualChildTask(Tekla.Structures.Model.Task teklaTask, string taskName, ref DataSet ganttDataSet, ref Dictionary<object, List<Entity>> entityIDMap, Guid parentTaskID, string projectKey, Model teklaModel)
        {
            Guid taskID = Guid.NewGuid();
            float percentComplete = teklaTask.Completeness;

            TimeSpan durationFinal;
            durationFinal = teklaTask.ActualEndDate.Subtract(teklaTask.ActualStartDate);

            ganttDataSet.Tables["Tasks"].Rows.Add(taskID, projectKey, teklaTask.Name, teklaTask.Description, teklaTask.ActualStartDate, durationFinal, parentTaskID, percentComplete, "6", teklaTask.ActualStartDate, null, teklaTask.Critical, teklaTask.Name);
            ProcessTaskChildren(teklaTask.GetChildren(), teklaTask.Name, ref ganttDataSet, ref entityIDMap, taskID, projectKey, false, teklaModel);
        }

        /// <summary>
        /// Goes through one task's children. Parts and assemblies are tagged with the task name
        /// under attribute "EUA"+projectKey and collected under taskID in entityIDMap. Child tasks
        /// are handed back to the planned or actual row builder, chosen by the planned flag, which
        /// recurses into this method again.
        /// </summary>
        private void ProcessTaskChildren(ModelObjectEnumerator teklaTaskChildren, string taskName, ref DataSet ganttDataSet, ref Dictionary<object, List<Entity>> entityIDMap, Guid taskID, string projectKey, bool planned, Model teklaModel)
        {
            while (teklaTaskChildren.MoveNext())
            {
                if (teklaTaskChildren.Current is Tekla.Structures.Model.Part)
                {
                    string guid = null;
                    teklaTaskChildren.Current.GetReportProperty("GUID", ref guid);
                    // The part's entity is looked up by model GUID in mPartMap, so only parts that
                    // were exported can be linked.
                    Entity correspondingEntity = mPartMap[teklaTaskChildren.Current.Identifier.GUID];

                    correspondingEntity.SetAttribute("EUA" + projectKey, taskName);

                    // A task with several children keeps a single list, so all its parts and
                    // assemblies gather under the same TaskID key.
                    if (entityIDMap.ContainsKey(taskID))
                    {
                        entityIDMap[taskID].Add(correspondingEntity);
                    }
                    else
                    {
                        entityIDMap.Add(taskID, new List<Entity> { correspondingEntity });
                    }
                }
                else if (teklaTaskChildren.Current is Tekla.Structures.Model.Assembly)
                {
                    string guid = null;
                    teklaTaskChildren.Current.GetReportProperty("GUID", ref guid);
                    // Every entity of the mapped assembly is tagged. The list is a fresh copy, so
                    // storing it in entityIDMap and later AddRange calls never change the
                    // assembly's own entity collection.
                    List<Entity> correspondingEntityList = mAssemblyMap[teklaTaskChildren.Current.Identifier.GUID].Entities.ToList();
                    foreach (Entity subEntity in correspondingEntityList)
                    {
                        subEntity.SetAttribute("EUA" + projectKey, taskName);
                    }

                    if (entityIDMap.ContainsKey(taskID))
                    {
                        entityIDMap[taskID].AddRange(correspondingEntityList);
                    }
                    else
                    {
                        entityIDMap.Add(taskID, correspondingEntityList);
                    }
                }
                else if (teklaTaskChildren.Current is Tekla.Structures.Model.Task)
                {
                    Tekla.Structures.Model.Task teklaChildTask = (Tekla.Structures.Model.Task)teklaTaskChildren.Current;
                    if (planned)
                    {
                        ProcessPlannedChildTask(teklaChildTask, teklaChildTask.Name, ref ganttDataSet, ref entityIDMap, taskID, projectKey, teklaModel);
                    }
                    else
                    {
                        ProcessActualChildTask(teklaChildTask, teklaChildTask.Name, ref ganttDataSet, ref entityIDMap, taskID, projectKey, teklaModel);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the two tables the Gantt chart reads. Columns added without a type default to
        /// string. Only the date, duration and AllProperties columns carry explicit types. Row
        /// values elsewhere in the class are passed by position, so the column order here must
        /// match those Rows.Add calls.
        /// </summary>
        private void InitialiseGanttDataSet(ref DataSet ganttDataSet)
        {
            DataTable oDataTable = ganttDataSet.Tables.Add("Projects");
            oDataTable.Columns.Add("ProjectID");
            oDataTable.Columns.Add("ProjectKey");
            oDataTable.Columns.Add("ProjectName");
            oDataTable.Columns.Add("ProjectStartTime", typeof(DateTime));

            oDataTable = ganttDataSet.Tables.Add("Tasks");
            oDataTable.Columns.Add("TaskID");
            oDataTable.Columns.Add("ProjectKey");
            oDataTable.Columns.Add("TaskName");
            oDataTable.Columns.Add("TaskNotes");
            oDataTable.Columns.Add("TaskStartTime", typeof(DateTime));
            oDataTable.Columns.Add("TaskDuration", typeof(TimeSpan));
            oDataTable.Columns.Add("ParentTaskID");
            oDataTable.Columns.Add("TaskPercentComplete");
            oDataTable.Columns.Add("TaskConstraint");
            oDataTable.Columns.Add("TaskConstraintDateTime", typeof(DateTime));
            oDataTable.Columns.Add("TaskDeadline", typeof(DateTime));
            oDataTable.Columns.Add("TaskMilestone");
            oDataTable.Columns.Add("TaskTag");
            oDataTable.Columns.Add("AllProperties", typeof(byte[]));
        }
        #endregion
    }
}
