/*
 * Imports attribute values from a BIMReview (.bswx) document into the open Tekla model.
 * ImportStruWalkerData deserializes the file with a temporary assembly resolver, checks that the
 * document's model ID matches the current model, and hands the document's first model to
 * ProcessStruWalkerModel. That method indexes entities and assemblies by their GUID attribute and
 * picks the attribute definitions whose keys start with EUA. It then calls the matching
 * ApplyAttributes overload for each indexed object. Each overload finds the Tekla object by GUID,
 * writes the EUA values as user properties, runs the shared UserAttributeLogic and updates the
 * object's phase.
 */
using System;
using System.Windows.Forms;
using Tekla.Structures;
using Tekla.Structures.Model;
using System.IO;
using AC.Applications.StruWalker.Controls;
using System.Linq;
using Tekla.Structures.Model.UI;
using ACELibrary;
using System.Collections.Generic;

namespace BIMReview
{
    using AC.Shared.Utility;
    using Assembly = AC.Applications.StruWalker.Controls.Assembly;

    internal class BIMReviewImport
    {
        /// <summary>
        /// One instance is shared by every ApplyAttributes call of this importer. It is used only
        /// when its UserAttributes list is non-empty, and for entities only when the Tekla object
        /// is a Part.
        /// </summary>
        UserAttributeLogic mUserAttributeLogic = new UserAttributeLogic();

        #region ##### Constructors #####
        public BIMReviewImport()
        {

        }
        #endregion

        #region ##### Properties/Fields #####

        /// <summary>
        /// These names are looked up among the parent model's attribute definitions with
        /// GetAttributeDefinitionByName, not read directly as attribute keys.
        /// </summary>
        static readonly string PhaseNumberAttributeKey = "Phase Number";
        static readonly string PhaseNameAttributeKey = "Phase Name";
        static readonly string LotNumberAttributeKey = "Lot Number";
        static readonly string LotNameAttributeKey = "Lot Name";
        /// <summary>
        /// This key is passed straight to GetAttribute to read each document object's Tekla GUID,
        /// which then indexes the object.
        /// </summary>
        static readonly string UniqueIdentifierAttributeKey = "GUID";

        #endregion

        #region ##### Events #####
        #endregion

        #region ##### Event Handlers #####
        #endregion

        #region ##### Methods #####

        /// <summary>
        /// Shows a single-file open dialog limited to .bswx files. Cancelling leaves the model
        /// untouched; only an OK result starts the import with the chosen path.
        /// </summary>
        internal void ImportStruWalkerFile()
        {
            using (OpenFileDialog openDialog = new OpenFileDialog())
            {
                openDialog.Multiselect = false;
                openDialog.Filter = "BIMReview file (*.bswx)|*.bswx";

                if (openDialog.ShowDialog() == DialogResult.OK)
                {
                    ImportStruWalkerData(openDialog.FileName);
                }
            }
        }

        /// <summary>
        /// Loads the file at assemblyFolder/assemblyName with Assembly.LoadFile, then searches the
        /// current domain for an assembly whose simple name equals the file name without its
        /// extension.
        /// </summary>
        private void LoadAssembly(string assemblyFolder, string assemblyName)
        {
            var path = Path.Combine(assemblyFolder, assemblyName);

            System.Reflection.Assembly.LoadFile(path);
            var assembly = AppDomain.CurrentDomain.GetAssemblies().ToList().Where(assembly1 => assembly1.GetName().Name == Path.GetFileNameWithoutExtension(assemblyName)).FirstOrDefault();
            // When no match is found, the whole file is read into memory and loaded from the byte
            // array instead.
            if (assembly == null)
            {
                byte[] data = null;
                using (FileStream stream = new FileStream(path, FileMode.Open))
                {
                    data = new byte[stream.Length];
                    stream.Read(data, 0, data.Length);
                    stream.Close();
                }

                if (data != null)
                {
                    var assemblyLoad = AppDomain.CurrentDomain.Load(data);
                    if (assemblyLoad != null)
                    {
                        Console.Write("Success");
                    }
                }
            }
        }
        /// <summary>
        /// Errors from deserializing or from the setup steps reach the outer catch and are shown as
        /// the full exception text. Errors during attribute transfer are caught inside and reported
        /// with the failure caption and message only.
        /// </summary>
        internal void ImportStruWalkerData(string importFilePath)
        {
            try
            {
                StruWalkerDocument struWalkerDocument = new StruWalkerDocument();
                // The resolver is attached only while deserializing. If deserialization throws,
                // the outer catch detaches it.
                AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
                struWalkerDocument = StruWalkerDocument.DeserializeFromFile(importFilePath, null);
                AppDomain.CurrentDomain.AssemblyResolve -= CurrentDomain_AssemblyResolve;
                // A null document ends the import without any message.
                if (struWalkerDocument != null)
                {
                    using (ProgressForm progressForm = new ProgressForm(@"Importing attribute data from BIMReview model, please wait"))
                    {
                        progressForm.StartPosition = FormStartPosition.CenterScreen;
                        progressForm.Show();
                        // If no connection to a running model exists, the import ends silently and
                        // the progress form is disposed by its using block.
                        Model teklaModel = new Model();
                        if (teklaModel.GetConnectionStatus())
                        {
                            // The model identity comes from the project's GUID user property. When
                            // that property is missing or blank, the project info's own GUID is
                            // used instead.
                            string teklaModelGuid = null;
                            if (teklaModel.GetProjectInfo() != null)
                            {
                                teklaModel.GetProjectInfo().GetUserProperty("GUID", ref teklaModelGuid);
                            }

                            if (string.IsNullOrWhiteSpace(teklaModelGuid))
                            {
                                teklaModelGuid = teklaModel.GetProjectInfo().GUID;
                            }

                            // Import proceeds only when three things hold: the IDs match exactly
                            // (ordinal, case-sensitive string equality, with a null Tekla GUID
                            // treated as empty), the document holds at least one model, and that
                            // first model came from Tekla. Any mismatch ends the import without a
                            // message.
                            if (struWalkerDocument.ModelID == (teklaModelGuid ?? string.Empty)
                                && struWalkerDocument.Models.Count > 0
                                && struWalkerDocument.Models[0].Source == StruWalkerModel.ModelSource.Tekla)
                            {
                                try
                                {
                                    progressForm.UpdateProgress(4);

                                    // Only Models[0] is imported; any further models in the
                                    // document are ignored.
                                    ProcessStruWalkerModel(struWalkerDocument.Models[0], teklaModel, progressForm);

                                    progressForm.Close();

                                    MessageBox.Show(BIMReviewStrings.ImportCompleteCaption);
                                }
                                catch (Exception ex)
                                {
                                    progressForm.Close();
                                    MessageBox.Show(string.Format("{0} : {1}",
                                        BIMReviewStrings.ImportFailedCaption, ex.Message));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AppDomain.CurrentDomain.AssemblyResolve -= CurrentDomain_AssemblyResolve;
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Runs four passes that share one progress counter: index entities by GUID, index
        /// assemblies by GUID, collect the EUA definitions, then apply attributes to each indexed
        /// entity and assembly.
        /// </summary>
        void ProcessStruWalkerModel(StruWalkerModel struWalkerModel, Model teklaModel, ProgressForm progressForm)
        {
            int progress = 0;
            // The four passes visit at most twice (entities + assemblies) items, and this step
            // size keeps the number of UpdateProgress(1) calls below 95. The +1 keeps the step at
            // least 1, so the modulo never divides by zero. Example: 100 entities and 50
            // assemblies give 300 / 95 = 3, plus 1 = 4, so an update comes every 4 items, at most
            // 75 in total.
            int itemsPerProgressStep = (struWalkerModel.Entities.Count + struWalkerModel.Assemblies.Count) * 2 / 95 + 1;
            Dictionary<string, Entity> entityGuidPairs = new Dictionary<string, Entity>();
            Dictionary<string, Assembly> assemblyGuidPairs = new Dictionary<string, Assembly>();

            foreach (Entity entity in struWalkerModel.Entities)
            {
                string entityGuid = null;
                // Objects without a GUID attribute are skipped but still counted for progress.
                // When two objects share a GUID, the first one seen is kept and later ones are
                // dropped.
                if (entity.GetAttribute(UniqueIdentifierAttributeKey, ref entityGuid))
                {
                    if (!entityGuidPairs.ContainsKey(entityGuid))
                    {
                        entityGuidPairs.Add(entityGuid, entity);
                    }
                }

                progress++;
                if (progress % itemsPerProgressStep == 0)
                {
                    progressForm.UpdateProgress(1);
                }
            }

            foreach (Assembly assembly in struWalkerModel.Assemblies)
            {
                string assemblyGuid = null;
                if (assembly.GetAttribute(UniqueIdentifierAttributeKey, ref assemblyGuid))
                {
                    if (!assemblyGuidPairs.ContainsKey(assemblyGuid))
                    {
                        assemblyGuidPairs.Add(assemblyGuid, assembly);
                    }
                }

                progress++;
                if (progress % itemsPerProgressStep == 0)
                {
                    progressForm.UpdateProgress(1);
                }
            }

            // Only definitions whose key is longer than three characters and starts with the
            // case-sensitive prefix EUA are transferred. A key of exactly EUA, or a null or
            // shorter key, is left out.
            List<AttributeDefinition> euaDefinitionList = new List<AttributeDefinition>();
            foreach (AttributeDefinition attributeDefinition in struWalkerModel.AttributeDefinitions)
            {
                string keyPreamble = string.Empty;
                if (!string.IsNullOrEmpty(attributeDefinition.Key) &&
                    attributeDefinition.Key.Length > 3)
                {
                    keyPreamble = attributeDefinition.Key.Substring(0, 3);
                }

                if (attributeDefinition.Key != null && keyPreamble == "EUA")
                {
                    euaDefinitionList.Add(attributeDefinition);
                }
            }

            // Each dictionary pass picks the Entity or the Assembly overload of ApplyAttributes
            // from the type of the pair's value.
            foreach (KeyValuePair<string, Entity> entityGuidPair in entityGuidPairs)
            {
                ApplyAttributes(entityGuidPair, teklaModel, euaDefinitionList);

                progress++;
                if (progress % itemsPerProgressStep == 0)
                {
                    progressForm.UpdateProgress(1);
                }
            }

            foreach (KeyValuePair<string, Assembly> assemblyGuidPair in assemblyGuidPairs)
            {
                ApplyAttributes(assemblyGuidPair, teklaModel, euaDefinitionList);

                progress++;
                if (progress % itemsPerProgressStep == 0)
                {
                    progressForm.UpdateProgress(1);
                }
            }
        }

        /// <summary>
        /// Resolves the Tekla object from the entity's GUID string. When no object with that GUID
        /// exists in the model, nothing is written for this entity.
        /// </summary>
        void ApplyAttributes(KeyValuePair<string, Entity> entityIdPair, Model teklaModel, List<AttributeDefinition> euaDefinitionList)
        {
            ModelObject modelObject = teklaModel.SelectModelObject(new Identifier(entityIdPair.Key));
            if (modelObject != null)
            {
                // Each EUA definition is dispatched on its declared data type. A value is written
                // only when GetAttribute reports that the entity holds it, so the MaxValue, false
                // and null starting values are never stored. Floats are widened to double before
                // writing.
                foreach (AttributeDefinition attributeDefinition in euaDefinitionList)
                {
                    if (attributeDefinition.DataType == typeof(float))
                    {
                        float value = float.MaxValue;
                        if (entityIdPair.Value.GetAttribute(attributeDefinition.Key, ref value))
                        {
                            modelObject.SetUserProperty(attributeDefinition.Name, (double)value);
                        }
                    }
                    else if (attributeDefinition.DataType == typeof(int))
                    {
                        int value = int.MaxValue;
                        if (entityIdPair.Value.GetAttribute(attributeDefinition.Key, ref value))
                        {
                            modelObject.SetUserProperty(attributeDefinition.Name, value);
                        }
                    }
                    else if (attributeDefinition.DataType == typeof(bool))
                    {
                        bool value = false;
                        if (entityIdPair.Value.GetAttribute(attributeDefinition.Key, ref value))
                        {
                            // Booleans are stored as the TrueCaption or FalseCaption strings, and
                            // dates as short date text formatted in the current culture.
                            modelObject.SetUserProperty(attributeDefinition.Name, value ? BIMReviewStrings.TrueCaption : BIMReviewStrings.FalseCaption);
                        }
                    }
                    else if (attributeDefinition.DataType == typeof(DateTime))
                    {
                        DateTime value = DateTime.MaxValue;
                        if (entityIdPair.Value.GetAttribute(attributeDefinition.Key, ref value))
                        {
                            modelObject.SetUserProperty(attributeDefinition.Name, value.ToShortDateString());
                        }
                    }
                    else if (attributeDefinition.DataType == typeof(string))
                    {
                        string value = null;
                        if (entityIdPair.Value.GetAttribute(attributeDefinition.Key, ref value))
                        {
                            modelObject.SetUserProperty(attributeDefinition.Name, value);
                        }
                    }
                    else
                    {
                        // Any other data type is read as an IUnit. Lengths, areas, volumes and
                        // masses are written in millimetre-based units or kilograms under the
                        // definition name plus a unit suffix; for example, a Length named Width
                        // becomes "Width [mm]". Other unit kinds are not written.
                        IUnit value = null;
                        if (entityIdPair.Value.GetAttribute(attributeDefinition.Key, ref value))
                        {
                            if (value is Length)
                            {
                                modelObject.SetUserProperty(attributeDefinition.Name + " [mm]", ((Length)value).Millimeters);
                            }
                            else if (value is Area)
                            {
                                modelObject.SetUserProperty(attributeDefinition.Name + " [mm²]", ((Area)value).MillimetersSquared);
                            }
                            else if (value is Volume)
                            {
                                modelObject.SetUserProperty(attributeDefinition.Name + " [mm³]", ((Volume)value).MillimetersCubed);
                            }
                            else if (value is Mass)
                            {
                                modelObject.SetUserProperty(attributeDefinition.Name + " [kg]", ((Mass)value).Kilograms);
                            }
                        }
                    }
                }

                // User attribute extraction runs only when the Tekla object is a Part, because it
                // is passed to ExtractUserAttributes cast to Part.
                if (this.mUserAttributeLogic.UserAttributes.Count > 0 && modelObject is Part)
                {
                    this.mUserAttributeLogic.ExtractUserAttributes((Part)modelObject, entityIdPair.Value, entityIdPair.Value.ParentModel);
                }

                AttributeDefinition phaseNumberAttributeDefinition = entityIdPair.Value.ParentModel.GetAttributeDefinitionByName(PhaseNumberAttributeKey);
                Phase phase = null;
                object phaseNumberObject = null;

                // The phase is updated only when the object reports its current phase and the
                // entity holds a phase number. The name is replaced only if a Phase Name
                // definition exists and the entity holds that value; otherwise the existing phase
                // name is kept.
                if (modelObject.GetPhase(out phase) &&
                    entityIdPair.Value.GetAttribute(phaseNumberAttributeDefinition, ref phaseNumberObject))
                {
                    object phaseName = null;
                    AttributeDefinition phaseNameAttributeDefinition = entityIdPair.Value.ParentModel.GetAttributeDefinitionByName(PhaseNameAttributeKey);
                    if (phaseNameAttributeDefinition != null &&
                        entityIdPair.Value.GetAttribute(phaseNameAttributeDefinition, ref phaseName))
                    {
                        phase.PhaseName = (string)phaseName;
                    }

                    // The stored phase number must be a boxed int, because it is unboxed directly.
                    phase.PhaseNumber = (int)phaseNumberObject;
                    modelObject.SetPhase(phase);
                }

                AttributeDefinition lotNumberAttributeDefinition = entityIdPair.Value.ParentModel.GetAttributeDefinitionByName(LotNumberAttributeKey);
                object lotNumber = null;
                entityIdPair.Value.GetAttribute(lotNumberAttributeDefinition, ref lotNumber);
                AttributeDefinition lotNameAttributeDefinition = entityIdPair.Value.ParentModel.GetAttributeDefinitionByName(LotNameAttributeKey);
                if (lotNameAttributeDefinition != null)
                {
                    object lotName = null;
                    entityIdPair.Value.GetAttribute(lotNameAttributeDefinition, ref lotName);
                }
            }
        }

        /// <summary>
        /// Mirrors the Entity overload for document assemblies. User attributes are extracted
        /// against the object cast to a Tekla Assembly, and afterwards only the phase is updated;
        /// no lot attributes are read.
        /// </summary>
        void ApplyAttributes(KeyValuePair<string, Assembly> assemblyIdPair, Model teklaModel, List<AttributeDefinition> euaDefinitionList)
        {
            ModelObject modelObject = teklaModel.SelectModelObject(new Identifier(assemblyIdPair.Key));
            if (modelObject != null)
            {
                foreach (AttributeDefinition attributeDefinition in euaDefinitionList)
                {
                    if (attributeDefinition.DataType == typeof(float))
                    {
                        float value = float.MaxValue;
                        if (assemblyIdPair.Value.GetAttribute(attributeDefinition.Key, ref value))
                        {
                            modelObject.SetUserProperty(attributeDefinition.Name, (double)value);
                        }
                    }
                    else if (attributeDefinition.DataType == typeof(int))
                    {
                        int value = int.MaxValue;
                        if (assemblyIdPair.Value.GetAttribute(attributeDefinition.Key, ref value))
                        {
                            modelObject.SetUserProperty(attributeDefinition.Name, value);
                        }
                    }
                    else if (attributeDefinition.DataType == typeof(bool))
                    {
                        bool value = false;
                        if (assemblyIdPair.Value.GetAttribute(attributeDefinition.Key, ref value))
                        {
                            modelObject.SetUserProperty(attributeDefinition.Name, value ? BIMReviewStrings.TrueCaption : BIMReviewStrings.FalseCaption);
                        }
                    }
                    else if (attributeDefinition.DataType == typeof(DateTime))
                    {
                        DateTime value = DateTime.MaxValue;
                        if (assemblyIdPair.Value.GetAttribute(attributeDefinition.Key, ref value))
                        {
                            modelObject.SetUserProperty(attributeDefinition.Name, value.ToShortDateString());
                        }
                    }
                    else if (attributeDefinition.DataType == typeof(string))
                    {
                        string value = null;
                        if (assemblyIdPair.Value.GetAttribute(attributeDefinition.Key, ref value))
                        {
                            modelObject.SetUserProperty(attributeDefinition.Name, value);
                        }
                    }
                    else
                    {
                        IUnit value = null;
                        if (assemblyIdPair.Value.GetAttribute(attributeDefinition.Key, ref value))
                        {
                            if (value is Length)
                            {
                                modelObject.SetUserProperty(attributeDefinition.Name + " [mm]", ((Length)value).Millimeters);
                            }
                            else if (value is Area)
                            {
                                modelObject.SetUserProperty(attributeDefinition.Name + " [mm²]", ((Area)value).MillimetersSquared);
                            }
                            else if (value is Volume)
                            {
                                modelObject.SetUserProperty(attributeDefinition.Name + " [mm³]", ((Volume)value).MillimetersCubed);
                            }
                            else if (value is Mass)
                            {
                                modelObject.SetUserProperty(attributeDefinition.Name + " [kg]", ((Mass)value).Kilograms);
                            }
                        }
                    }
                }

                if (this.mUserAttributeLogic.UserAttributes.Count > 0)
                {
                    this.mUserAttributeLogic.ExtractUserAttributes((Tekla.Structures.Model.Assembly)modelObject, assemblyIdPair.Value, assemblyIdPair.Value.ParentModel);
                }

                AttributeDefinition phaseNumberAttributeDefinition = assemblyIdPair.Value.ParentModel.GetAttributeDefinitionByName(PhaseNumberAttributeKey);
                Phase phase = null;
                object phaseNumberObject = null;
                if (modelObject.GetPhase(out phase) &&
                    assemblyIdPair.Value.GetAttribute(phaseNumberAttributeDefinition, ref phaseNumberObject))
                {
                    object phaseName = null;
                    AttributeDefinition phaseNameAttributeDefinition = assemblyIdPair.Value.ParentModel.GetAttributeDefinitionByName(PhaseNameAttributeKey);
                    if (phaseNameAttributeDefinition != null &&
                        assemblyIdPair.Value.GetAttribute(phaseNameAttributeDefinition, ref phaseName))
                    {
                        phase.PhaseName = (string)phaseName;
                    }

                    phase.PhaseNumber = (int)phaseNumberObject;
                    modelObject.SetPhase(phase);
                }
            }
        }

        /// <summary>
        /// Resolves assemblies that deserialization cannot find. It takes the simple name from the
        /// requested display name (for example "Foo.Bar, Version=..., Culture=neutral" gives
        /// "Foo.Bar") and loads the first Foo.Bar.dll found anywhere beneath this assembly's
        /// folder.
        /// </summary>
        private System.Reflection.Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            var dllFolder = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            string name = args.Name.Split(',')[0];

            try
            {
                // The search is recursive and ignores version and culture, so the first file with
                // a matching name wins. Any I/O or load exception is swallowed and treated as not
                // found.
                string[] files = Directory.GetFiles(dllFolder, name + ".dll", SearchOption.AllDirectories);
                var filepath = files.FirstOrDefault();
                if (!string.IsNullOrEmpty(filepath))
                {
                    System.Reflection.Assembly loadedAssembly = System.Reflection.Assembly.LoadFile(filepath);
                    if (loadedAssembly != null)
                    {
                        return loadedAssembly;
                    }
                }
            }
            catch
            { }

            // When nothing is found, the request is left unresolved.
            return null;
        }
        #endregion
    }
}
