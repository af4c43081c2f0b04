/*
 * Walks a Tekla Structures model, or the current selection, and builds the matching StruCad Walker
 * grids, entities, assemblies, welds, bolts and holes, while also gathering scenario tasks and
 * task dependencies. ProcessTeklaModel runs fixed passes: grids, then parts, assemblies, welds and
 * tasks, then bolt groups, then deferred complex holes and plug or slot welds, and finally
 * assembly area, volume and weight totals. ProcessPart and ProcessAssembly call each other, and
 * the GUID-keyed mPartMap and mAssemblyMap let repeat calls return the stored result instead of
 * converting an object again. Holes are drilled into part solids at once when simple, or later by
 * ProcessBoltHoles once mBoltHoleManager has resolved complex ones. When drawing attachment is on,
 * matching drawing files found on disk are attached to parts and assemblies.
 */
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Linq;
using System;
using System.IO;
using System.Collections;
using Tekla.Structures;
using Tekla.Structures.Catalogs;
using Tekla.Structures.Dialog;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using AC.Applications.StruWalker.Controls;
using AC.Shared.Geometry;
using AC.Shared.Geometry.SolidModel;
using AC.Shared.Geometry.SolidModel.Engine;
using AC.Shared.Utility;
using AC.Shared.StruCad;
using BIMReview.Common.Core.Logging;
using Assembly = AC.Applications.StruWalker.Controls.Assembly;
using Grid = Tekla.Structures.Model.Grid;

namespace BIMReview
{
    /// <summary>
    /// Converts a Tekla Structures model into a StruCad Walker model
    /// </summary>
    internal sealed partial class BIMReviewExport
    {
        #region Public Methods

        /// <summary>
        /// Converts the given Tekla Structures model into a StruCad Walker model
        /// </summary>
        /// <param name="teklaModel">Tekla Structures Model</param>
        /// <param name="struwalkerModel">StruCad Walker Model</param>
        /// <param name="selectedObjectsOnly">Convert only the selected Tekla objects</param>
        /// <returns>true iff the conversion completed successfully</returns>
        internal bool ProcessTeklaModel(Model teklaModel, StruWalkerModel struwalkerModel, bool selectedObjectsOnly, ProgressForm progressForm)
        {
            mWorkPlaneHandler = teklaModel.GetWorkPlaneHandler();

            // Export attribute and property definitions are read from the model folder before any
            // object is converted, because ProcessPart and ProcessAssembly apply them only when
            // these lists are non-empty.
            mUserAttributeLogic.LoadExportAttributesFromFile(teklaModel.GetInfo().ModelPath);
            mUserAttributeLogic.LoadExportPropertiesFromFile(teklaModel.GetInfo().ModelPath);
  
            ModelObjectEnumerator moe = null;
            ModelObjectEnumerator grids = null;
            // In selection mode the enumerator holds whatever the user picked, of any type, and
            // grids stays null; grids and grid planes then arrive through moe and are handled by
            // their own branches in the first pass.
            if (selectedObjectsOnly)
            {
                moe = new Tekla.Structures.Model.UI.ModelObjectSelector().GetSelectedObjects();
            }
            else
            {
                ModelObjectSelector modelObjectSelector = teklaModel.GetModelObjectSelector();
                // A full export asks only for these types, and grids are fetched separately so
                // they can be converted before everything else. Grid planes are not in this list,
                // so the GridPlane branch below is reached only in selection mode.
                moe = modelObjectSelector.GetAllObjectsWithType(new Type[] { typeof(Part), 
                    typeof(Tekla.Structures.Model.Assembly), typeof(BoltGroup),typeof(Weld), 
                    typeof(PolygonWeld), typeof(LogicalWeld), 
                    typeof(Reinforcement), typeof(Task),typeof(TaskDependency)});

                grids = modelObjectSelector.GetAllObjectsWithType(ModelObject.ModelObjectEnum.GRID);
            }

            int processedObjects = 0;
            // Sets the progress step so the bar gets roughly 75 updates per pass, and the +1 keeps
            // it at least 1 for an empty model. Example: 300 objects give 300 / 75 + 1 = 5, so
            // every fifth counted object advances the bar, and the counter keeps running through
            // the second pass.
            int increment = moe.GetSize() / 75 + 1;

            try
            {

                // Hack...Build reference to all OBJECT="CONTINUOUS"/"INTERRUPTED" welds
                List<BaseWeld> continuousWelds = new List<BaseWeld>();


                // Process all grids first             
                if (grids != null)
                {
                    while (grids.MoveNext())
                    {                        
                        // Only Grid objects from the grid enumerator are converted; anything else
                        // it yields is passed over.
                        if (grids.Current is Grid)
                        {
                            ProcessGrid(grids.Current as Grid, struwalkerModel);
                        }
                    }
                }
                // First pass: every object except bolt groups. Parts and assemblies reach each
                // other recursively, so an object may already be converted by the time the
                // enumerator gets to it, and the maps then turn the call into a lookup.
                while (moe.MoveNext())
                {
                    try
                    {
                        if (moe.Current is Part)
                        {
                            ProcessPart(moe.Current as Part, struwalkerModel, teklaModel);
                        }
                        else if (moe.Current is Tekla.Structures.Model.Assembly)
                        {
                            // Passing true lets a top-level assembly walk its sub-assemblies and
                            // parts even when objects-in-assemblies export is set.
                            ProcessAssembly(moe.Current as Tekla.Structures.Model.Assembly, struwalkerModel, teklaModel, true);
                        }
                        else if (moe.Current is BaseWeld)
                        {
                            BaseWeld baseWeld = moe.Current as BaseWeld;
                            // Plug and slot welds are set aside here and converted only after bolt
                            // groups and bolt holes are done; all other welds are converted
                            // immediately.
                            if (baseWeld.TypeAbove == BaseWeld.WeldTypeEnum.WELD_TYPE_PLUG ||
                                baseWeld.TypeAbove == BaseWeld.WeldTypeEnum.WELD_TYPE_SLOT ||
                                baseWeld.TypeBelow == BaseWeld.WeldTypeEnum.WELD_TYPE_PLUG ||
                                baseWeld.TypeBelow == BaseWeld.WeldTypeEnum.WELD_TYPE_SLOT)
                            {
                                //Hack... This tweak works around an issue where Tekla can have INTERRUPTED/CONTINUOUS vs OBJECT=“INTERRUPTED”/OBJECT=“CONTINUOUS” welds defined
                                //at the same location (duplicate welds in location and length).
                                continuousWelds.Add(baseWeld);
                            }
                            else
                            {
                                ProcessWeld(baseWeld, struwalkerModel, teklaModel);
                            }
                        }
                        else if (moe.Current is GridPlane)
                        {
                            ProcessGridPlane(moe.Current as GridPlane, struwalkerModel);
                        }
                        else if (moe.Current is Grid)
                        {                            
                            ProcessGrid(moe.Current as Grid, struwalkerModel);
                        }
                        else if (moe.Current is Task)
                        {
                           Task task =  moe.Current as Task; 
                            if (task != null && task.Scenario != null)
                            {
                                // Tasks are only grouped here, by scenario identifier, into the
                                // lists in TeklaScenarioTaskMap; a task with no scenario is
                                // dropped.
                                if (TeklaScenarioTaskMap.ContainsKey(task.Scenario.Identifier.ID))
                                {
                                   TeklaScenarioTaskMap[task.Scenario.Identifier.ID].Add(task);
                                }
                                else
                                {
                                    List<Task> taskList = new List<Task>() {task};
                                    TeklaScenarioTaskMap.Add(task.Scenario.Identifier.ID, taskList);
                                }
                            }
                            
                        }
                        else if (moe.Current is TaskDependency)
                        {
                            // Task dependencies are only collected here, not converted.
                            TeklaTaskDependencies.Add(moe.Current as TaskDependency);
                        }
                    }
                    catch (ApplicationException ae)
                    {
                        // Silently ignore processing problem for this object
                        continue;
                    }
                    catch (InvalidCastException ice)
                    {
                        // Silently ignore processing problem for this object
                        continue;
                    }

                    // An object that threw ApplicationException or InvalidCastException skips this
                    // increment through continue, so the progress bar can finish short of full.
                    processedObjects++;
                    if (processedObjects % increment == 0)
                    {
                        progressForm.UpdateProgress(1);
                    }
                }
                // Split down to second pass, at least so the weld splitting is more simple
                moe.Reset();
                // Second pass over the same enumerator, after Reset, converts only bolt groups, so
                // every part and assembly from the first pass already exists when bolts are
                // placed.
                while (moe.MoveNext())
                {
                    try
                    {
                        // Objects of any other type are ignored in this pass but still counted for
                        // progress.
                        if (moe.Current is BoltGroup)
                        {                            
                            ProcessBoltGroup(moe.Current as BoltGroup, struwalkerModel, teklaModel);
                        }
                    }
                    catch (ApplicationException ae)
                    {
                        // Silently ignore processing problem for this object
                        continue;
                    }
                    catch (InvalidCastException e)
                    {
                        // Silently ignore processing problem for this object
                        continue;
                    }
                    processedObjects++;
                    if (processedObjects % increment == 0)
                    {
                        progressForm.UpdateProgress(1);
                    }
                }

                // Process bolt holes
                ProcessBoltHoles();

                // Complete hack to fix duplicate InterMitten/ContInuous welds
                foreach (BaseWeld bw in continuousWelds)
                {
                    // The deferred plug and slot welds are converted last, after ProcessBoltHoles
                    // has drilled the complex holes; each failure is swallowed on its own so the
                    // remaining welds still run.
                    try
                    {
                        ProcessWeld(bw, struwalkerModel, teklaModel);
                    }
                    catch (ApplicationException ae)
                    {
                        // Silently ignore processing problem for this object
                    }
                    catch (InvalidCastException e)
                    {
                        // Silently ignore processing problem for this object
                    }
                }

                //recalculate assembly attribute values
                RecalculateAssemblyAreaVolumeWeight(struwalkerModel);

                // True is returned even when individual objects were skipped by the per-object
                // catches.
                return true;
            }
            catch (Exception e)
            {
                // Any other exception aborts the whole conversion: it is logged, shown to the user
                // in a message box, and reported as false.
                Logger.Instance.LogMessage("ProcessTeklaModel Exception", LogMessageType.Error, null, e);

                System.Windows.Forms.MessageBox.Show(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Recalculates the assembly xs-area, xs-volume, xs-weight attribute value as sum of child values
        /// </summary>
        /// <param name="struwalkerModel">Model</param>
        private void RecalculateAssemblyAreaVolumeWeight(StruWalkerModel struwalkerModel)
        {
            // Totals are rewritten only when weight modification is enabled; otherwise assembly
            // attributes are left as they were.
            if (!mModifyWeights)
                return;

            AttributeDefinition areaDefinition = struwalkerModel.GetAttributeDefinition(AreaAttributeKey);
            AttributeDefinition volumeDefinition = struwalkerModel.GetAttributeDefinition(VolumeAttributeKey);
            AttributeDefinition weightDefinition = struwalkerModel.GetAttributeDefinition(WeightAttributeKey);

            // Each assembly's totals are built from entity attributes only, never from other
            // assemblies' stored totals, so the order in which assemblies are visited does not
            // change the result.
            foreach (Assembly assembly in struwalkerModel.Assemblies)
            {
                double totalAssemblyArea = 0;
                double totalAssemblyVolume = 0;
                double totalAssemblyWeight = 0;

                foreach (Entity entity in assembly.Entities)
                {
                    // An entity lacking an attribute adds 0. Area is summed in square millimetres,
                    // volume in cubic millimetres and weight in kilograms. Example: entities of 10
                    // kg and 5 kg plus a child assembly whose own entity weighs 3 kg give 18 kg.
                    totalAssemblyArea += entity.Attributes.ContainsKey(areaDefinition) ? ((Area)entity.Attributes[areaDefinition]).MillimetersSquared : 0;
                    totalAssemblyVolume += entity.Attributes.ContainsKey(volumeDefinition) ? ((Volume)entity.Attributes[volumeDefinition]).MillimetersCubed : 0;
                    totalAssemblyWeight += entity.Attributes.ContainsKey(weightDefinition) ? ((Mass)entity.Attributes[weightDefinition]).Kilograms : 0;
                }

                // For each subassembly returned here, only its own Entities are summed; the
                // subassembly's stored totals are not read.
                foreach (Assembly subassembly in assembly.GetChildAssemblies(true))
                {
                    double totalSubassemblyArea = 0;
                    double totalSubassemblyVolume = 0;
                    double totalSubassemblyWeight = 0;

                    foreach (Entity entity in subassembly.Entities)
                    {
                        totalSubassemblyArea += entity.Attributes.ContainsKey(areaDefinition) ? ((Area)entity.Attributes[areaDefinition]).MillimetersSquared : 0;
                        totalSubassemblyVolume += entity.Attributes.ContainsKey(volumeDefinition) ? ((Volume)entity.Attributes[volumeDefinition]).MillimetersCubed : 0;
                        totalSubassemblyWeight += entity.Attributes.ContainsKey(weightDefinition) ? ((Mass)entity.Attributes[weightDefinition]).Kilograms : 0;
                    }

                    totalAssemblyArea += totalSubassemblyArea;
                    totalAssemblyVolume += totalSubassemblyVolume;
                    totalAssemblyWeight += totalSubassemblyWeight;
                }

                // The sums replace any earlier attribute values, so an assembly with no entities
                // and no children gets 0 for all three.
                assembly.SetAttribute<Area>(AreaAttributeKey, totalAssemblyArea);
                assembly.SetAttribute<Volume>(VolumeAttributeKey, totalAssemblyVolume);
                assembly.SetAttribute<Mass>(WeightAttributeKey, totalAssemblyWeight);
            }
        }

        #endregion

        #region Bolt Processing

        /// <summary>
        /// Alters solid for hole processing using bolt hole manager logic.
        /// </summary>
        /// <param name="struwalkerSolid">Solid to modify</param>
        /// <param name="transformToPart">Transform from part coordinates to previous coordinate space</param>
        /// <param name="holeGroupCollection">Collection of holes to apply to solid</param>
        private void ProcessSolidHoles(BrepSolid struwalkerSolid, Matrix4 transformToPart, HoleGroupCollection holeGroupCollection)
        {                                        
            Matrix4 transformToPrev;
            // Hole points and directions come from the bolt hole manager in the outer frame; the
            // inverse of the part transform maps them into the frame the solid is held in.
            transformToPart.GetInverseAffine(out transformToPrev);

            // Every hole in a HoleCollection shares one bolt group coordinate system, radius,
            // countersink flag and optional slot definition.
            foreach (HoleCollection holeCollection in holeGroupCollection.HoleCollections.Values)
            {
                Tekla.Structures.Geometry3d.CoordinateSystem cs = holeCollection.BoltGroupCoords;
                
                foreach (BoltHole bh in holeCollection)
                {
                    // Holes marked as eliminated are skipped and leave no cut.
                    if (!bh.Eliminated)
                    {
                        // Directions use only the rotation part, Matrix3, so the translation does
                        // not shift them; points use the full matrix.
                        Vector3 axis = transformToPrev.Matrix3 * ConvertDirection(cs.AxisZ());
                        Vector3 startPoint = transformToPrev * ConvertPosition(bh.StartPoint);
                        Vector3 endPoint = transformToPrev * ConvertPosition(bh.EndPoint);

                        // The entry and exit circles belong to the same hole, so the drill
                        // runs from start point to end point.
                        Drill.Hole entryHole = new Drill.Hole(Drill.Hole.HoleShape.Circle, startPoint, axis, holeCollection.Radius);
                        // Both holes start with the collection radius; the branches below may then
                        // shrink the exit or turn the entry into a slot.
                        Drill.Hole exitHole = new Drill.Hole(Drill.Hole.HoleShape.Circle, endPoint, axis, holeCollection.Radius);

                        if (holeCollection.SlotDefinition == null)
                        {
                            // A countersunk round hole gets an exit half the entry size, e.g.
                            // radius 11 at entry and 5.5 at exit.
                            if (holeCollection.Countersunk)
                            {
                                // For angle holes this may need to be different for non-x/y... leave as is for now as it seems ok.
                                exitHole.Radius *= 0.5; 
                            }
                        }
                        else
                        {
                            // For slots only the entry hole takes the square shape, slot vector
                            // and half-width radius; the exit hole keeps the round collection
                            // radius.
                            if (holeCollection.SlotDefinition.Shape == SlotDefinition.ShapeEnum.Square)
                            {
                                entryHole.Shape = Drill.Hole.HoleShape.Square;
                            }
                            // The slot vector runs along the bolt group's X or Y axis scaled by
                            // the slot length, e.g. length 20 along X gives 20 times the
                            // transformed X axis. Any other direction leaves the slot vector
                            // unset.
                            if (holeCollection.SlotDefinition.Direction == SlotDefinition.DirectionEnum.X)
                            {
                                entryHole.SlotVector = holeCollection.SlotDefinition.Length * (transformToPrev.Matrix3 * ConvertDirection(cs.AxisX));
                            }
                            else if (holeCollection.SlotDefinition.Direction == SlotDefinition.DirectionEnum.Y)
                            {
                                entryHole.SlotVector = holeCollection.SlotDefinition.Length * (transformToPrev.Matrix3 * ConvertDirection(cs.AxisY));
                            }
                            entryHole.Radius = holeCollection.SlotDefinition.HalfWidth;
                        }

                        // The solid is cut in place, so the caller's BrepSolid holds the drilled
                        // result afterwards.
                        Drill.DrillHole(struwalkerSolid, entryHole, exitHole, false);
                    }
                }
            }            
        }

        /// <summary>
        /// Uses calculated bolt hole details to generate solid holes
        /// </summary>
        private void ProcessBoltHoles()
        {
            // With holes excluded, ProcessPart calculated no holes either, so there is nothing to
            // resolve.
            if (mExcludeHoles)
            {
                return;
            }
            
            // Complex holes must be resolved before their collections are read; simple collections
            // were already drilled in ProcessPart.
            mBoltHoleManager.ResolveComplexHoles();
            
            foreach (Guid guid in mPartMap.Keys)
            {
                HoleGroupCollection holeGroupCollection = mBoltHoleManager.GetHoleGroupCollection(guid);
                // Only parts with complex holes are drilled here, which keeps a hole from being
                // cut a second time.
                if (holeGroupCollection.ContainsComplex)
                {
                    Entity entity = null;
                    if (mPartMap.TryGetValue(guid, out entity))
                    {
                        // Extract global solid and transform to part coordinates.
                        BrepSolid struwalkerSolid = entity.Body.ExtractBrepSolid();
                        // The entity transform is passed as the part transform, just as
                        // ProcessPart passes the part coordinate system, so holes are placed the
                        // same way on both paths.
                        ProcessSolidHoles(struwalkerSolid, entity.EntityTransform, holeGroupCollection);                        
                        // Assigning the drilled solid back makes the body use it as its source
                        // solid from here on.
                        entity.Body.SourceSolid = struwalkerSolid;
                    }
                }
            }            
        }
        #endregion

        #region Part Processing

        /// <summary>
        /// Converts the given Tekla part into a StruCad Walker entity
        /// </summary>
        /// <param name="teklaPart">Tekla Structures Part</param>
        /// <param name="struwalkerModel">StruCad Walker Model</param>
        /// <param name="addToModel">Whether the new entity should be added to the model</param>
        /// <returns>The newly created StruCad Walker enitity</returns>
        private Entity ProcessPart(Part teklaPart, StruWalkerModel struwalkerModel, Model teklaModel, bool addToModel = true)
        {
            // A null part yields null.
            if (teklaPart != null)
            {
                Entity entity = null;

                // A part already in mPartMap returns its stored entity with no further work; this
                // includes girder parts, which map to their merged plate. Entities built with
                // addToModel false are never stored, so they are rebuilt on each call.
                if (!mPartMap.TryGetValue(teklaPart.Identifier.GUID, out entity))
                {
                    
                    // Attempt to get the most optimum solid form the Tekla Material
                    Solid.SolidCreationTypeEnum[] solidTypeOrder = new Solid.SolidCreationTypeEnum[]
                    {
                        Solid.SolidCreationTypeEnum.PLANECUTTED,
                        Solid.SolidCreationTypeEnum.FITTED,
                        Solid.SolidCreationTypeEnum.HIGH_ACCURACY,
                        Solid.SolidCreationTypeEnum.NORMAL_WITHOUT_EDGECHAMFERS,
                        Solid.SolidCreationTypeEnum.RAW,
                        Solid.SolidCreationTypeEnum.NORMAL
                    };
                    
                    // If we don't want holes or welds we can just grab teh raw solid
                    if (mExcludeWelds && mExcludeCuts)
                    {
                        // With welds and cuts both excluded, only the raw and normal solids are
                        // tried.
                        solidTypeOrder = new Solid.SolidCreationTypeEnum[]{Solid.SolidCreationTypeEnum.RAW, Solid.SolidCreationTypeEnum.NORMAL};
                    }

                    Solid teklaSolid = null;
                    BrepSolid struwalkerSolid = null;

                    // Solid forms are tried in order and the first one ExtractSolid turns into a
                    // BrepSolid wins, with teklaSolid keeping the matching Tekla solid for hole
                    // calculation. If every form fails, no entity is created, null is returned and
                    // the part is not mapped.
                    foreach (Solid.SolidCreationTypeEnum s in solidTypeOrder)
                    {
                        teklaSolid = teklaPart.GetSolid(s);
                        struwalkerSolid = ExtractSolid(teklaSolid);
                        
                        if (struwalkerSolid != null)
                        {
                            break;
                        }
                    }

                    //// Check to see whether struwalkerSolid is null
                    if (struwalkerSolid != null)
                    {
                        // The part's coordinate system is converted once and used for the solid
                        // transform, hole drilling and the entity transform.
                        AC.Shared.Geometry.CoordinateSystem coordinateSystemTransform = ConvertCoordinateSystem(teklaPart.GetCoordinateSystem());

                        // The solid is moved into the part's own coordinate system, the same
                        // transform the entity stores below.
                        struwalkerSolid.TransformGlobalToLocal(coordinateSystemTransform);

                        if (!mExcludeHoles)
                        {
                            // quick fix for strigner trying to get drilled around angled holes... but only wrt current cut-order
                            HoleGroupCollection holeGroupCollection = mBoltHoleManager.CalculateHoles(teklaPart, teklaSolid);
                            // Simple holes are drilled right away; a part with complex holes stays
                            // undrilled until ProcessBoltHoles runs after both passes, when the
                            // manager can resolve them.
                            if (!holeGroupCollection.ContainsComplex)
                            {
                                ProcessSolidHoles(struwalkerSolid, coordinateSystemTransform, holeGroupCollection);
                            }
                        }

                       
                        Body body = new Body(struwalkerModel, struwalkerSolid, false);
                        
                        entity = new Entity(struwalkerModel, body,
                            coordinateSystemTransform, GetClassColour(teklaPart.Class));
                        
                       
                        // User attributes and report properties are applied only when definitions
                        // were loaded from the model folder at the start of ProcessTeklaModel.
                        if (mUserAttributeLogic.UserAttributes.Count > 0)
                        {
                            mUserAttributeLogic.ApplyUserAttributes(teklaPart, entity,struwalkerModel);
                        }  


                      

                        // Apply Report Properties
                        if (mUserAttributeLogic.ReportProperties.Count > 0)
                        {
                            mUserAttributeLogic.ApplyReportProperties(teklaPart, entity, struwalkerModel);
                        }


                        Assembly assembly = null;
                        // Entities built for girder merging are not added to the model or the part
                        // map; only the merged plate is added later, and mapped to their parts.
                        if (addToModel)
                        {
                            // The part is mapped before its assembly is processed because
                            // ProcessAssembly may call ProcessPart for this same part; the map
                            // then returns this entity instead of building a second one.
                            struwalkerModel.AddEntity(entity);
                            mPartMap.Add(teklaPart.Identifier.GUID, entity);

                            if (mExportAsAssemblies || mExportObjectsInAssemblies)
                            {
                                Tekla.Structures.Model.Assembly teklaAssembly = teklaPart.GetAssembly();
                                if (teklaAssembly != null)
                                {
                                    // ProcessAssembly returns the stored assembly if it exists;
                                    // false means that under objects-in-assemblies export a newly
                                    // created assembly does not walk its own parts.
                                    assembly = ProcessAssembly(teklaAssembly, struwalkerModel, teklaModel, false);
                                    assembly.AddEntity(entity);
                                }
                            }
                        }

                        // Runs for every part with a solid, girder parts included; assembly is
                        // null when the part was not added to the model, the assembly options are
                        // off, or the part has no assembly.
                        ApplyAttributes(teklaPart, entity, assembly, teklaModel);

                        // The profile lookup reads the profile attribute written by
                        // ApplyAttributes, so it has to run after that call.
                        AC.Applications.StruWalker.Controls.Profiles.Profile profile = mProfileData.GetPartProfile(teklaPart, entity.Attributes[struwalkerModel.GetAttributeDefinition(ProfileAttributeKey)].ToString());
                        if (profile != null)
                        {
                            ApplyProfileAttributes(entity, profile);
                            struwalkerModel.AddProfile(profile);
                        }

                        bool isConcrete = false;
                        MaterialItemEnumerator materialItemEnum = new CatalogHandler().GetMaterialItems();
                        // The whole material catalog is scanned for each part; if several items
                        // share the part's material name, the last one decides whether the part
                        // counts as concrete.
                        while (materialItemEnum.MoveNext())
                        {
                           if(materialItemEnum.Current.MaterialName == teklaPart.Material.MaterialString)
                           {
                               isConcrete = materialItemEnum.Current.Type == MaterialItem.MaterialItemTypeEnum.MATERIAL_CONCRETE;
                           } 
                        }



                        if (AttachDrawingsChecked)
                        {
                            string plotFileName = null;
                            // Concrete and steel parts read their plot file name template from
                            // separate advanced options.
                            if (isConcrete)
                                TeklaStructuresSettings.GetAdvancedOption("XS_DRAWING_PLOT_FILE_NAME_C", ref plotFileName);
                            else
                                TeklaStructuresSettings.GetAdvancedOption("XS_DRAWING_PLOT_FILE_NAME_W", ref plotFileName);

                            // The template name list is cloned so names added for this part do not
                            // build up in DrawingTemplateNames across parts.
                            ArrayList templateNames = (ArrayList)DrawingTemplateNames.Clone();
                            // The pattern captures the text between a colon and the next percent
                            // sign, e.g. "%X:NAME%" yields NAME; each capture is requested both as
                            // a plain template name and with the DRAWING.USERDEFINED. prefix.
                            Regex r = new Regex("(?<=%*?:).*?(?=%)", RegexOptions.Singleline);
                            foreach (Match m in r.Matches(plotFileName))
                            {
                                templateNames.Add(m.Value);
                                templateNames.Add("DRAWING.USERDEFINED." + m.Value);
                            }

                            // User properties and the requested string and integer report
                            // properties go into one table that GetDrawingPlotFileName uses to
                            // fill in the template.
                            Hashtable reportProperties = new Hashtable();
                            teklaPart.GetAllUserProperties(ref reportProperties);
                            teklaPart.GetStringReportProperties(templateNames, ref reportProperties);
                            teklaPart.GetIntegerReportProperties(templateNames, ref reportProperties);
                         
                            plotFileName = GetDrawingPlotFileName(plotFileName, templateNames, reportProperties);

                            if (String.IsNullOrEmpty(DrawingOutputFolder))
                            {
                                // An empty output folder falls back to the model folder, and the
                                // fallback stays in the property for every later part and
                                // assembly.
                                DrawingOutputFolder = teklaModel.GetInfo().ModelPath;
                            }

                            // Drawings are searched only when the folder exists and the template
                            // produced a non-blank name.
                            if (Directory.Exists(DrawingOutputFolder) && !string.IsNullOrWhiteSpace(plotFileName))
                            {
                                bool miss = true;
                                // As for assemblies, characters not allowed in paths or file names
                                // are replaced with '_'.
                                foreach (char invChar in Path.GetInvalidPathChars().Concat(Path.GetInvalidFileNameChars()))
                                {
                                    plotFileName = plotFileName.Replace(invChar, '_');
                                }
                                FileInfo[] files = new FileInfo[0];
                                DirectoryInfo drawingsDirectory = new DirectoryInfo(DrawingOutputFolder);


                                // Without a configured extension the name is searched as .dxf,
                                // .dwg and .pdf; with one, only that extension is tried. The
                                // search covers all subfolders.
                                if (string.IsNullOrWhiteSpace(mDrawingExtension))
                                {
                                    files = drawingsDirectory.GetFiles(string.Format("{0}.dxf", plotFileName), SearchOption.AllDirectories);
                                    files = files.Concat(drawingsDirectory.GetFiles(string.Format("{0}.dwg", plotFileName), SearchOption.AllDirectories)).ToArray();
                                    files = files.Concat(drawingsDirectory.GetFiles(string.Format("{0}.pdf", plotFileName), SearchOption.AllDirectories)).ToArray();
                                }
                                else
                                {
                                    files = drawingsDirectory.GetFiles(string.Format("{0}.{1}", plotFileName, mDrawingExtension), SearchOption.AllDirectories);
                                }

                                // Every matching file is registered in the drawings container, but
                                // the drawing attribute holds one name, so with several matches
                                // the last file found is the one recorded.
                                foreach (FileInfo file in files)
                                {
                                    struwalkerModel.DrawingsContainer.GetOrAddDXFFile(file.FullName, DrawingFile.DrawingType.View);
                                    entity.Body.SetAttribute<string>(DrawingAttributeKey, Path.GetFileName(file.Name));
                                    miss = false;
                                }

                                // Names with no matching file are collected in
                                // mMissingDrawingFiles.
                                if (miss)
                                {
                                    mMissingDrawingFiles.Add(plotFileName);
                                }

                            }
                        }
                        if (addToModel)
                        {
                            // Reinforcing bars are attached here only for concrete parts under
                            // plain assembly export, and the bars go to this part's assembly.
                            if (isConcrete && mExportAsAssemblies && !mExportObjectsInAssemblies)
                            {
                                ModelObjectEnumerator reinforcingBars = teklaPart.GetReinforcements();
                                foreach (Reinforcement teklaReinforcingBars in reinforcingBars)
                                {
                                    ProcessReinforcement(teklaReinforcingBars, assembly, struwalkerModel);
                                }
                            }

                            if (mExportAsAssemblies && !mExportObjectsInAssemblies)
                            {
                                // Need to output studs if we are exporting to assemblies but have not chosen to export objects in assemblies
                                // because they will get missed with logic in ProcessBoltHoles()
                                ModelObjectEnumerator boltEnumerator = teklaPart.GetBolts();
                                foreach (BoltGroup teklaBoltGroup in boltEnumerator)
                                {
                                    // Only bolt groups bolted to this part are handled here, so a
                                    // group joining two parts goes through one of them; the NAME
                                    // report property feeds the stud check.
                                    if ((teklaBoltGroup != null) && teklaBoltGroup.PartToBoltTo.Identifier.GUID == teklaPart.Identifier.GUID)
                                    {
                                        Hashtable reportProperties = new Hashtable();
                                        teklaBoltGroup.GetStringReportProperties(new ArrayList(){"NAME"}, ref reportProperties);


                                        if (teklaBoltGroup.BoltType == BoltGroup.BoltTypeEnum.BOLT_TYPE_SITE ||
                                            teklaBoltGroup.BoltType == BoltGroup.BoltTypeEnum.BOLT_TYPE_WORKSHOP &&
                                            reportProperties.Count > 0 && mBoltHoleManager.GetBoltType(reportProperties["NAME"].ToString()) == ScrewItemType.Stud)
                                        {
                                            ProcessBoltGroup(teklaBoltGroup, struwalkerModel, teklaModel);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }                

                // Returns the stored or new entity, or null when no solid could be extracted.
                return entity;
            }
            return null;
        }

        #endregion

        #region Assembly Processing

        /// <summary>
        /// Converts the given Tekla assembly into a StruCad Walker assembly
        /// </summary>
        /// <param name="teklaAssembly">Tekla Structures Assembly</param>
        /// <param name="struwalkerModel">StruCad Walker Model</param>
        /// <param name="overrideObjectsInAssemblies">Whether this assembly should be exported when objects in assemblies setting is enabled</param>
        /// <returns>The newly created StruCad Walker assembly</returns>
        private Assembly ProcessAssembly(Tekla.Structures.Model.Assembly teklaAssembly, StruWalkerModel struwalkerModel, Model teklaModel, bool overrideObjectsInAssemblies = false)
        {
            Assembly assembly = null;

            // An assembly already in mAssemblyMap is returned as is, with attributes, parts and
            // drawings not handled again.
            if (!mAssemblyMap.TryGetValue(teklaAssembly.Identifier.GUID, out assembly))
            {
                assembly = new Assembly(struwalkerModel);

                struwalkerModel.AddAssembly(assembly);
                ApplyAttributes(teklaAssembly, assembly);


                // Apply User Attributes
                if (mUserAttributeLogic.UserAttributes.Count > 0)
                {
                    mUserAttributeLogic.ApplyUserAttributes(teklaAssembly, assembly,struwalkerModel);
                }

                // Apply Report Properties
                if (mUserAttributeLogic.ReportProperties.Count > 0)
                {
                    mUserAttributeLogic.ApplyReportProperties(teklaAssembly, assembly, struwalkerModel);
                }

                // The assembly is mapped before its children and parts are processed because
                // ProcessPart calls back into ProcessAssembly for the part's assembly; the map
                // makes that call return this assembly instead of recursing without end.
                mAssemblyMap.Add(teklaAssembly.Identifier.GUID, assembly);

                // Sub-assemblies and parts are walked unless objects-in-assemblies export is on
                // and the caller did not override it.
                if (!mExportObjectsInAssemblies || overrideObjectsInAssemblies)
                {
                    foreach (Tekla.Structures.Model.Assembly childAssembly in teklaAssembly.GetSubAssemblies())
                    {
                        // Child calls use the default override of false, and the parent link is
                        // set on the returned assembly whether it was new or already mapped.
                        ProcessAssembly(childAssembly, struwalkerModel, teklaModel).ParentAssembly = assembly;
                    }

                    // Build girder plate
                    if (mMergeGirders && teklaAssembly.Name == "GIRDER")
                    {
                        // Girder parts are built with addToModel false, so none of them is added
                        // to the model or the part map; only the merged plate appears in the
                        // export.
                        List<Entity> entities = new List<Entity>();
                        // The main part goes first in the list so that, when it yields a solid,
                        // its transform anchors the plate.
                        Part main = (Part)teklaAssembly.GetMainPart();
                        entities.Add(ProcessPart(main, struwalkerModel, teklaModel, false));
                        foreach (Part part in teklaAssembly.GetSecondaries())
                        {
                            entities.Add(ProcessPart(part, struwalkerModel, teklaModel, false));
                        }
                        // A part that gives no solid has no entity and is left out of the plate.
                        entities.RemoveAll(entity => entity == null);

                        // Now we've got our list of seperate parts, lets try to merge these together.

                        // Work out our common reference point for our entity parts, we're going to transform them all to this point as our overal enitiy transform.
                        
                        Matrix4 commonInverse = Matrix4.Identity;
                        // The first entity's transform becomes the plate's transform, and its
                        // inverse takes the other parts into that frame.
                        entities.First().EntityTransform.GetInverse(out commonInverse);

                        // Solids are read back from the entities' compressed source solids using
                        // the document's file version.
                        BrepSolid firstSolid = ((CompressedBrepSolid)entities.First().Body.SourceSolid).ExtractBrepSolid(struwalkerModel.ParentDocument.DocumentFileVersion);

                        for (int i = 1; i < entities.Count; i++)
                        {
                            // Every other part's solid is cloned before it is transformed, so the
                            // transform acts on the copy.
                            BrepSolid transformedSolid = ((CompressedBrepSolid)entities[i].Body.SourceSolid).ExtractBrepSolid(struwalkerModel.ParentDocument.DocumentFileVersion).Clone(); // DODGY clone to stop shiz crashing.
                            // commonInverse * EntityTransform takes a part's solid from its own
                            // local frame, through the global frame, into the first entity's local
                            // frame.
                            transformedSolid.Transform(commonInverse * entities[i].EntityTransform);
                            // MoveLumps gathers each transformed solid's lumps into firstSolid,
                            // which becomes the single body of the plate.
                            firstSolid.MoveLumps(transformedSolid);

                        }

                        Body flattenedBody = new Body(struwalkerModel,firstSolid,false);
                        // The plate takes its colour from the main part's class.
                        Entity plateEntity = new Entity(struwalkerModel, flattenedBody, entities.First().EntityTransform, GetClassColour(main.Class));

                        ApplyPlateGirderAttributes(teklaAssembly,plateEntity, entities, teklaModel);
                        assembly.AddEntity(plateEntity);
                        struwalkerModel.AddEntity(plateEntity);
                        // The girder's parts map to the plate, so they are not exported again on
                        // their own.
                        foreach (Entity girderEntity in entities)
                        {
                            // Each girder part's GUID, taken from the entity's InstanceID, is
                            // pointed at the plate; the indexer overwrites an existing entry
                            // instead of throwing.
                            mPartMap[new Guid(girderEntity.InstanceID)] = plateEntity;
                        }
                    }
                    else
                    {
                        // Without merging, every part is converted normally; with the assembly
                        // options on, each part re-enters this method through ProcessPart, finds
                        // this assembly in the map and adds itself to it.
                        ProcessPart((Part)teklaAssembly.GetMainPart(), struwalkerModel, teklaModel);
                        foreach (Part secondaryPart in teklaAssembly.GetSecondaries())
                        {
                            ProcessPart(secondaryPart, struwalkerModel, teklaModel);
                        }
                    }
                }

                // Drawings are looked up for every newly created assembly, including ones created
                // on demand by ProcessPart, using the assembly plot file name option.
                if (AttachDrawingsChecked)
                {
                    string plotFileName = null;
                    TeklaStructuresSettings.GetAdvancedOption("XS_DRAWING_PLOT_FILE_NAME_A", ref plotFileName);

                    // Same template expansion as for parts, built on a copy of
                    // DrawingTemplateNames.
                    ArrayList templateNames = (ArrayList)DrawingTemplateNames.Clone();
                    Regex r = new Regex("(?<=%*?:).*?(?=%)", RegexOptions.Singleline);
                    foreach (Match m in r.Matches(plotFileName))
                    {
                        templateNames.Add(m.Value);
                        templateNames.Add("DRAWING.USERDEFINED." + m.Value);
                    }

                    Hashtable reportProperties = new Hashtable();
                    teklaAssembly.GetAllUserProperties(ref reportProperties);
                    teklaAssembly.GetStringReportProperties(templateNames, ref reportProperties);
                    teklaAssembly.GetIntegerReportProperties(templateNames, ref reportProperties);
       
                    plotFileName = GetDrawingPlotFileName(plotFileName, templateNames, reportProperties);
                    
                    if (String.IsNullOrEmpty(DrawingOutputFolder))
                    {
                        DrawingOutputFolder = teklaModel.GetInfo().ModelPath;
                    }
                    
                    // Here only the folder is checked before the name is cleaned and searched.
                    if (Directory.Exists(DrawingOutputFolder))
                    {
                        bool miss = true;
                        // Characters invalid in paths, and then those invalid in file names, are
                        // replaced with '_' so the name can be used as a search pattern.
                        if (plotFileName.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
                        {
                            foreach (char invChar in Path.GetInvalidPathChars())
                            {
                                plotFileName = plotFileName.Replace(invChar, '_');
                            }
                        }
                        if (plotFileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                        {
                            foreach (char invChar in Path.GetInvalidFileNameChars())
                            {
                                plotFileName = plotFileName.Replace(invChar, '_');
                            }
                        }


                        FileInfo[] files = new FileInfo[0];
                        DirectoryInfo drawingsDirectory = new DirectoryInfo(DrawingOutputFolder);
                        if (string.IsNullOrWhiteSpace(mDrawingExtension))
                        {
                            files = drawingsDirectory.GetFiles(string.Format("{0}.dxf", plotFileName), SearchOption.AllDirectories);
                            files = files.Concat(drawingsDirectory.GetFiles(string.Format("{0}.dwg", plotFileName), SearchOption.AllDirectories)).ToArray();
                            files = files.Concat(drawingsDirectory.GetFiles(string.Format("{0}.pdf", plotFileName), SearchOption.AllDirectories)).ToArray();
                        }
                        else
                        {
                            files = drawingsDirectory.GetFiles(string.Format("{0}.{1}", plotFileName,mDrawingExtension), SearchOption.AllDirectories);
                        }

                        foreach (FileInfo file in files)
                        {
                            // Files are registered as assembly drawings; as with parts, the last
                            // match sets the drawing attribute.
                            struwalkerModel.DrawingsContainer.GetOrAddDXFFile(file.FullName, DrawingFile.DrawingType.Assembly);
                            assembly.SetAttribute<string>(DrawingAttributeKey, Path.GetFileName(file.Name));
                            miss = false;
                        }

                        if (miss)
                        {
                            mMissingDrawingFiles.Add(plotFileName);
                        }
                    }
                }
            }
            // Returns the mapped or newly created assembly.
            return assembly;
        }
        #endregion
    }
}
