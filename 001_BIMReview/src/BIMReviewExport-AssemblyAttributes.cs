/*
 * Maps Tekla Structures assembly data onto struWalker entities for export. ApplyAttributes reads
 * an assembly's string, double and integer report properties and its user properties in batches,
 * then writes each value that is present as a typed attribute on a struWalker Assembly.
 * ApplyPlateGirderAttributes does the same for a merged plate girder: it takes identity from the
 * main part, builds a PG profile string from the flange and web items, and sums their quantities.
 * Both methods register the entity under its processed position mark in a shared map, so entities
 * with the same mark are grouped across calls. The girder method reads dimensions and quantities
 * that must already be set on the item entities. Most values Tekla does not report leave their
 * attribute unset, but the girder totals and profile fall back to zero.
 */
using AC.Applications.StruWalker.Controls;
using AC.Shared.Geometry;
using AC.Shared.StruCad;
using AC.Shared.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MSAssembly = Tekla.Structures.Model.Assembly;
using MSModel = Tekla.Structures.Model.Model;
using MSPart = Tekla.Structures.Model.Part;
using MSPhase = Tekla.Structures.Model.Phase;

namespace BIMReview
{
    internal sealed partial class BIMReviewExport
    {
        /// <summary>
		///     Performs attribute mapping for assemblies.
		///     This function retrieves report properties in addition to user and cost properties for
		///     Tekla assemblies, and maps them to the struwalker assemblies.
		/// </summary>
		/// <param name="teklaAssembly">Tekla Structures assembly to retrieve attributes from</param>
		/// <param name="struwalkerAssembly">struWalker entity to attach attributes to</param>
        private void ApplyAttributes(MSAssembly teklaAssembly, AC.Applications.StruWalker.Controls.Assembly struwalkerAssembly)
        {
            //Retrieve report properties
            Hashtable stringReportProperties = new Hashtable();
            Hashtable doubleReportProperties = new Hashtable();
            Hashtable intReportProperties = new Hashtable();

			// Each batch call fills its hashtable from the requested key list and returns a flag.
			// Every later read tests both that flag and ContainsKey, so a property that is absent
			// only skips its own attribute.
			bool stringReportPropertiesExist =
				teklaAssembly.GetStringReportProperties(TeklaAttributes.AssemblyStringReportProperties,
					ref stringReportProperties);
			bool doubleReportPropertiesExist =
				teklaAssembly.GetDoubleReportProperties(TeklaAttributes.AssemblyDoubleReportProperties,
					ref doubleReportProperties);
			bool intReportPropertiesExist =
				teklaAssembly.GetIntegerReportProperties(TeklaAttributes.AssemblyIntegerReportProperties,
					ref intReportProperties);

            //Retrieve user attributes
			Hashtable intUserProperties = new Hashtable();
			// The whole table of integer user properties is read, but only the execution class
			// entry is used from it.
			if (teklaAssembly.GetIntegerUserProperties(ref intUserProperties))
			{
				if (intUserProperties.ContainsKey("EN1090_EXC_ASSEMBLY"))
				{
					// The stored integer is used as an index into ExecutionClassStrings, so a
					// value of 2 selects ExecutionClassStrings[2]. The value must be a boxed int
					// for the cast to work, and an index outside the collection's range throws.
					struwalkerAssembly.SetAttribute<string>(ExecutionClassAttributeKey,
						ExecutionClassStrings[(int) intUserProperties["EN1090_EXC_ASSEMBLY"]]);
				}
			}

            //Retrieve string user attributes
			Hashtable stringUserProperties = new Hashtable();
            bool stringUserPropertiesExist = teklaAssembly.GetStringUserProperties(ref stringUserProperties);
            if(stringUserPropertiesExist && stringUserProperties.ContainsKey("W_FINISH"))
            {
                // No type argument is given, so T is inferred as object from the Hashtable indexer
                // and the raw stored value is written unchanged.
                struwalkerAssembly.SetAttribute("Paint Code", stringUserProperties["W_FINISH"]);
            }
            if (stringUserPropertiesExist && stringUserProperties.ContainsKey("USER_PHASE"))
                {
                    // USER_PHASE is written to the phase name attribute here. If GetPhase succeeds
                    // further down, the Tekla phase name overwrites it, so this value remains only
                    // for assemblies whose phase cannot be read.
                    struwalkerAssembly.Attributes[struwalkerAssembly.ParentModel.GetAttributeDefinitionByName(PhaseNameAttributeKey)] = stringUserProperties["USER_PHASE"];
                }

           if (stringUserPropertiesExist && stringUserProperties.ContainsKey("cambering"))
                {
                    struwalkerAssembly.SetAttribute<double>(CamberingAttributeKey, Convert.ToDouble(stringUserProperties["cambering"]));
                }

            //Basic ModelObject properties
            struwalkerAssembly.SetAttribute<string>(UniqueIdentifierAttributeKey, teklaAssembly.Identifier.GUID.ToString());
            // The GUID text and the numeric ID are kept as separate attributes, and InstanceID
            // takes the same GUID string as the unique identifier attribute.
            struwalkerAssembly.SetAttribute<int>(IdentifierAttributeKey, teklaAssembly.Identifier.ID);
            struwalkerAssembly.InstanceID = teklaAssembly.Identifier.GUID.ToString();
            // The position mark is passed through RemoveOutOfDateMarkSuffix, and the result is
            // stored as both the assembly number and the mark.
            if (stringReportPropertiesExist && stringReportProperties.ContainsKey(TeklaAttributes.AssemblyPositionReportKey))
            {
                struwalkerAssembly.SetAttribute<string>(AssemblyNumberAttributeKey,
                    RemoveOutOfDateMarkSuffix(stringReportProperties[TeklaAttributes.AssemblyPositionReportKey].ToString()));
                struwalkerAssembly.SetAttribute<string>(MarkAttributeKey,
                    RemoveOutOfDateMarkSuffix(stringReportProperties[TeklaAttributes.AssemblyPositionReportKey].ToString()));
                // PositionAssemblyMap groups assemblies by the processed mark across calls. The
                // first assembly with a mark creates a one-element list, and later ones are
                // appended, so two assemblies reporting the same mark end up in one list of two.
                // Raw marks that RemoveOutOfDateMarkSuffix turns into the same text also share a
                // list.
                if (PositionAssemblyMap.ContainsKey(RemoveOutOfDateMarkSuffix(stringReportProperties[TeklaAttributes.AssemblyPositionReportKey].ToString())))
                {
                    PositionAssemblyMap[RemoveOutOfDateMarkSuffix(stringReportProperties[TeklaAttributes.AssemblyPositionReportKey].ToString())].Add(struwalkerAssembly);
                }
                else
                {
                    PositionAssemblyMap.Add(RemoveOutOfDateMarkSuffix(stringReportProperties[TeklaAttributes.AssemblyPositionReportKey].ToString()), new List<AC.Applications.StruWalker.Controls.Assembly> { struwalkerAssembly });
                }
            }

            string prelimMark = null;
            // The preliminary mark is written only when GetUserProperty reports success; otherwise
            // the attribute is left unset.
            if (teklaAssembly.GetUserProperty(TeklaAttributes.PrelimMarkUserPropertyKey, ref prelimMark))
            {
                struwalkerAssembly.SetAttribute<string>(PreliminaryMarkAttributeKey, prelimMark);
            }
            // The assembly type is written for every assembly, so AssemblyTypeStrings must hold an
            // entry for whatever GetAssemblyType returns.
            struwalkerAssembly.SetAttribute<string>(AssemblyTypeAttributeKey, AssemblyTypeStrings[teklaAssembly.GetAssemblyType()]);

            // Girders exported in merged mode take the main part number from the assembly
            // position, when it is reported. All other assemblies read it from the main part's own
            // position report.
            if(mMergeGirders && teklaAssembly.Name == "GIRDER")
			{
                if (stringReportPropertiesExist && stringReportProperties.ContainsKey(TeklaAttributes.AssemblyPositionReportKey))
                {
                    struwalkerAssembly.SetAttribute<string>(MainPartNumberAttributeKey, RemoveOutOfDateMarkSuffix((stringReportProperties[TeklaAttributes.AssemblyPositionReportKey]).ToString()));
                }
			}
			else
			{
                string teklaMarkString = null;
                // The as cast yields null when the main part is not a Part. In that case the main
                // part number stays unset and nothing throws.
                MSPart mainPart = teklaAssembly.GetMainPart() as MSPart;
                if(mainPart != null && mainPart.GetReportProperty(TeklaAttributes.PartPositionReportKey, ref teklaMarkString))
				{
                    struwalkerAssembly.SetAttribute<string>(MainPartNumberAttributeKey, RemoveOutOfDateMarkSuffix(teklaMarkString));
				}
			}

            // The name is written unconditionally, so an empty Tekla name becomes an empty
            // attribute.
            struwalkerAssembly.SetAttribute<string>(NameAttributeKey, teklaAssembly.Name);

			// Each double report value is unboxed with a (double) cast and stored as its unit
			// type: Length for the five dimensions, Area, Volume and Mass for the rest. The cast
			// requires the table to hold a boxed double.
			if (doubleReportPropertiesExist && doubleReportProperties.ContainsKey(TeklaAttributes.LengthReportKey))
            {
                struwalkerAssembly.SetAttribute<Length>(LengthAttributeKey, (double)doubleReportProperties[TeklaAttributes.LengthReportKey]);
            }
            if (doubleReportPropertiesExist && doubleReportProperties.ContainsKey(TeklaAttributes.GrossLengthReportKey))
            {
                struwalkerAssembly.SetAttribute<Length>(GrossLengthAttributeKey, (double)doubleReportProperties[TeklaAttributes.GrossLengthReportKey]);
            }
            if (doubleReportPropertiesExist && doubleReportProperties.ContainsKey(TeklaAttributes.WidthReportKey))
            {
                struwalkerAssembly.SetAttribute<Length>(WidthAttributeKey, (double)doubleReportProperties[TeklaAttributes.WidthReportKey]);
            }
            if (doubleReportPropertiesExist && doubleReportProperties.ContainsKey(TeklaAttributes.HeightReportKey))
            {
                struwalkerAssembly.SetAttribute<Length>(HeightAttributeKey, (double)doubleReportProperties[TeklaAttributes.HeightReportKey]);
            }
            if (doubleReportPropertiesExist && doubleReportProperties.ContainsKey(TeklaAttributes.RadiusReportKey))
            {
                struwalkerAssembly.SetAttribute<Length>(RadiusAttributeKey, (double)doubleReportProperties[TeklaAttributes.RadiusReportKey]);
            }
            if (doubleReportPropertiesExist && doubleReportProperties.ContainsKey(TeklaAttributes.AreaReportKey))
            {
                struwalkerAssembly.SetAttribute<Area>(AreaAttributeKey, (double)doubleReportProperties[TeklaAttributes.AreaReportKey]);
            }
            if (doubleReportPropertiesExist && doubleReportProperties.ContainsKey(TeklaAttributes.VolumeReportKey))
            {
                struwalkerAssembly.SetAttribute<Volume>(VolumeAttributeKey, (double)doubleReportProperties[TeklaAttributes.VolumeReportKey]);
            }
            if (doubleReportPropertiesExist && doubleReportProperties.ContainsKey(TeklaAttributes.WeightReportKey))
            {
                struwalkerAssembly.SetAttribute<Mass>(WeightAttributeKey, (double)doubleReportProperties[TeklaAttributes.WeightReportKey]);
            }
            if (doubleReportPropertiesExist && doubleReportProperties.ContainsKey(TeklaAttributes.GrossWeightReportKey))
            {
                struwalkerAssembly.SetAttribute<Mass>(GrossWeightAttributeKey, (double)doubleReportProperties[TeklaAttributes.GrossWeightReportKey]);
            }

			// The centre of gravity is written only when all three coordinates are present; a
			// partial set writes nothing.
			if (doubleReportPropertiesExist && doubleReportProperties.ContainsKey(TeklaAttributes.CogXReportKey) && doubleReportProperties.ContainsKey(TeklaAttributes.CogYReportKey) && doubleReportProperties.ContainsKey(TeklaAttributes.CogZReportKey))
			{
				double cogx = (double) doubleReportProperties[TeklaAttributes.CogXReportKey];
				double cogy = (double) doubleReportProperties[TeklaAttributes.CogYReportKey];
				double cogz = (double) doubleReportProperties[TeklaAttributes.CogZReportKey];
                struwalkerAssembly.SetAttribute<Vector3>(CentreOfGravityAttributeKey, new Vector3(cogx, cogy, cogz));
            }

			MSPhase assemblyPhase;
			// Phase number and name come from the Tekla phase object. Because this runs after the
			// USER_PHASE step, the phase name here wins whenever GetPhase succeeds.
			if (teklaAssembly.GetPhase(out assemblyPhase))
			{
			    struwalkerAssembly.Attributes[struwalkerAssembly.ParentModel.GetAttributeDefinitionByName(PhaseNumberAttributeKey)] = assemblyPhase.PhaseNumber;
                struwalkerAssembly.Attributes[struwalkerAssembly.ParentModel.GetAttributeDefinitionByName(PhaseNameAttributeKey)] = assemblyPhase.PhaseName;
			}

			// Lot number and lot name are set through the attribute definition looked up by name
			// on the parent model, and they store the raw hashtable value.
			if(intReportPropertiesExist && intReportProperties.ContainsKey(TeklaAttributes.LotNumberReportKey))
			{
                struwalkerAssembly.Attributes[struwalkerAssembly.ParentModel.GetAttributeDefinitionByName(LotNumberAttributeKey)] = intReportProperties[TeklaAttributes.LotNumberReportKey];
			}
			if(stringReportPropertiesExist && stringReportProperties.ContainsKey(TeklaAttributes.LotNameReportKey))
			{
			    struwalkerAssembly.Attributes[struwalkerAssembly.ParentModel.GetAttributeDefinitionByName(LotNameAttributeKey)] = stringReportProperties[TeklaAttributes.LotNameReportKey];
			}

			// T is object here, so the boxed revision number and the revision string are kept with
			// their original types.
			if(intReportPropertiesExist && intReportProperties.ContainsKey(TeklaAttributes.DrawingRevisionNumberReportKey))
			{
                struwalkerAssembly.SetAttribute<object>(DrawingRevisionNumberAttributeKey, intReportProperties[TeklaAttributes.DrawingRevisionNumberReportKey]);
			}
			if(stringReportPropertiesExist && stringReportProperties.ContainsKey(TeklaAttributes.DrawingRevisionReportKey))
			{
                struwalkerAssembly.SetAttribute<object>(DrawingRevisionAttributeKey, stringReportProperties[TeklaAttributes.DrawingRevisionReportKey]);
			}
			// A report value of 86400, for example, gives UnixEpochTime plus one day. The value
			// must be a boxed int, and a negative value gives a time before the epoch.
			if(intReportPropertiesExist && intReportProperties.ContainsKey(TeklaAttributes.DrawingRevisionDateReportKey))
			{
                //Unix epoch time is in seconds (obviously)
                struwalkerAssembly.SetAttribute<DateTime>(DrawingRevisionDateAttributeKey, UserAttributeLogic.UnixEpochTime.AddSeconds((int)intReportProperties[TeklaAttributes.DrawingRevisionDateReportKey]));
			}
			// Creation, modification and issue dates use the same seconds-to-DateTime conversion,
			// each only when its own key was reported.
			if(intReportPropertiesExist && intReportProperties.ContainsKey(TeklaAttributes.DrawingCreateDateReportKey))
			{
                //Unix epoch time is in seconds (obviously)
                struwalkerAssembly.SetAttribute<DateTime>(DrawingDateCreatedAttributeKey, UserAttributeLogic.UnixEpochTime.AddSeconds((int)intReportProperties[TeklaAttributes.DrawingCreateDateReportKey]));
			}
			if(intReportPropertiesExist && intReportProperties.ContainsKey(TeklaAttributes.DrawingModifyDateReportKey))
			{
                //Unix epoch time is in seconds (obviously)
                struwalkerAssembly.SetAttribute<DateTime>(DrawingDateModifiedAttributeKey, UserAttributeLogic.UnixEpochTime.AddSeconds((int)intReportProperties[TeklaAttributes.DrawingModifyDateReportKey]));
			}
			if(intReportPropertiesExist && intReportProperties.ContainsKey(TeklaAttributes.DrawingIssueDateReportKey))
			{
                //Unix epoch time is in seconds (obviously)
                struwalkerAssembly.SetAttribute<DateTime>(DrawingDateIssuedAttributeKey, UserAttributeLogic.UnixEpochTime.AddSeconds((int)intReportProperties[TeklaAttributes.DrawingIssueDateReportKey]));
			}
		}

        /// <summary>
		///     Performs attribute mapping for a merged plate girder.
		///     This function retrieves report and user properties of the Tekla girder assembly and its main part,
		///     sums the quantities of the girder items and maps the results to the complete girder entity.
		/// </summary>
		/// <param name="teklaAssembly">Tekla Structures girder assembly to retrieve attributes from</param>
		/// <param name="completeGirderEntity">struWalker entity representing the whole girder</param>
		/// <param name="girderItems">struWalker entities of the girder's flanges and web</param>
		/// <param name="teklaModel">Tekla Structures model</param>
        private void ApplyPlateGirderAttributes(MSAssembly teklaAssembly, Entity completeGirderEntity, List<Entity> girderItems, MSModel teklaModel)
        {
            //Retrieve report properties
            Hashtable stringAssemblyReportProperties = new Hashtable();
            // These assembly-level report values supply the girder's mark, overall size, centre of
            // gravity, lot and drawing data.
            Hashtable doubleAssemblyReportProperties = new Hashtable();
            Hashtable intAssemblyReportProperties = new Hashtable();

            bool stringAssemblyReportPropertiesExist = teklaAssembly.GetStringReportProperties(TeklaAttributes.AssemblyStringReportProperties,
                    ref stringAssemblyReportProperties);
            bool doubleAssemblyReportPropertiesExist = teklaAssembly.GetDoubleReportProperties(TeklaAttributes.AssemblyDoubleReportProperties,
                    ref doubleAssemblyReportProperties);
            bool intAssemblyReportPropertiesExist = teklaAssembly.GetIntegerReportProperties(TeklaAttributes.AssemblyIntegerReportProperties,
                    ref intAssemblyReportProperties);
            Hashtable stringPartReportProperties = new Hashtable();
            Hashtable doublePartReportProperties = new Hashtable();
            Hashtable intPartReportProperties = new Hashtable();

            // A direct cast is used, so the main part must be a Part. Otherwise an
            // InvalidCastException ends the method before any attribute is set on the girder.
            MSPart mainPart = (MSPart)teklaAssembly.GetMainPart();
            mainPart.GetStringReportProperties(TeklaAttributes.PartStringReportProperties,
                    ref stringPartReportProperties);
            mainPart.GetDoubleReportProperties(TeklaAttributes.PartDoubleReportProperties,
                    ref doublePartReportProperties);
            mainPart.GetIntegerReportProperties(TeklaAttributes.PartIntegerReportProperties,
                    ref intPartReportProperties);
            // retrieve attributes not included in report properties 
            // class, finish, materia, name

            completeGirderEntity.SetAttribute<string>(ClassAttributeKey, mainPart.Class);
            // Class, finish and material are read from the main part object rather than from
            // report properties.
            completeGirderEntity.SetAttribute<string>(FinishAttributeKey, mainPart.Finish);
            completeGirderEntity.SetAttribute<string>(MaterialAttributeKey, mainPart.Material.MaterialString);

            //Retrieve user attributes
            Hashtable intAssemblyUserProperties = new Hashtable();
            teklaAssembly.GetIntegerUserProperties(ref intAssemblyUserProperties);

            //Retrieve string user attributes
            Hashtable stringUserProperties = new Hashtable();
            bool stringUserPropertiesExist = teklaAssembly.GetStringUserProperties(ref stringUserProperties);
            // Paint code, phase name and cambering follow the same rules as in ApplyAttributes.
            // USER_PHASE is again replaced by the Tekla phase name when GetPhase succeeds further
            // down.
            if (stringUserPropertiesExist && stringUserProperties.ContainsKey("W_FINISH"))
            {
                completeGirderEntity.SetAttribute("Paint Code", stringUserProperties["W_FINISH"]);
            }
            if (stringUserPropertiesExist && stringUserProperties.ContainsKey("USER_PHASE"))
            {
                completeGirderEntity.Attributes[completeGirderEntity.ParentModel.GetAttributeDefinitionByName(PhaseNameAttributeKey)] = stringUserProperties["USER_PHASE"];
            }

            if (stringUserPropertiesExist && stringUserProperties.ContainsKey("cambering"))
            {
                completeGirderEntity.SetAttribute<double>(CamberingAttributeKey, Convert.ToDouble(stringUserProperties["cambering"]));
            }

            //Basic ModelObject properties
            completeGirderEntity.SetAttribute<string>(UniqueIdentifierAttributeKey, mainPart.Identifier.GUID.ToString());
            completeGirderEntity.SetAttribute<int>(IdentifierAttributeKey, mainPart.Identifier.ID);
            completeGirderEntity.SetInstanceID(mainPart.Identifier.GUID.ToString());
            // The processed assembly mark is written as the assembly number, the part number and
            // the mark, so all three agree on a merged girder.
            if (stringAssemblyReportPropertiesExist && stringAssemblyReportProperties.ContainsKey(TeklaAttributes.AssemblyPositionReportKey))
            {
                completeGirderEntity.SetAttribute<string>(AssemblyNumberAttributeKey,
                    RemoveOutOfDateMarkSuffix(stringAssemblyReportProperties[TeklaAttributes.AssemblyPositionReportKey].ToString()));

                completeGirderEntity.SetAttribute<string>(PartNumberAttributeKey,
                    RemoveOutOfDateMarkSuffix(stringAssemblyReportProperties[TeklaAttributes.AssemblyPositionReportKey].ToString()));

                    completeGirderEntity.SetAttribute<string>(MarkAttributeKey,
                    RemoveOutOfDateMarkSuffix(stringAssemblyReportProperties[TeklaAttributes.AssemblyPositionReportKey].ToString()));
                // PositionEntityMap groups girders by processed mark in the same way
                // PositionAssemblyMap groups assemblies, but it holds Entity lists.
                if (PositionEntityMap.ContainsKey(RemoveOutOfDateMarkSuffix(stringAssemblyReportProperties[TeklaAttributes.AssemblyPositionReportKey].ToString())))
                {
                    PositionEntityMap[RemoveOutOfDateMarkSuffix(stringAssemblyReportProperties[TeklaAttributes.AssemblyPositionReportKey].ToString())].Add(completeGirderEntity);
                }
                else
                {
                    PositionEntityMap.Add(RemoveOutOfDateMarkSuffix(stringAssemblyReportProperties[TeklaAttributes.AssemblyPositionReportKey].ToString()), new List<Entity> { completeGirderEntity });
                }
            }

            string prelimMark = null;
            if (teklaAssembly.GetUserProperty(TeklaAttributes.PrelimMarkUserPropertyKey, ref prelimMark))
            {
                completeGirderEntity.SetAttribute<string>(PreliminaryMarkAttributeKey, prelimMark);
            }
            completeGirderEntity.SetAttribute<string>(NameAttributeKey, teklaAssembly.Name);
            // The accumulators start at zero. A flange or web item that is missing, or lacks an
            // attribute, leaves its field at zero, and that zero then appears in the profile
            // string.
            double teklaGirderHeight = 0;
            double bottomFlangeWidth = 0;
            double bottomFlangeHeight = 0;
            double topFlangeWidth = 0;
            double topFlangeThickness = 0;
            double webThickness = 0;
            double totalArea = 0;
            double totalVolume = 0;
            double totalWeight = 0;
            double totalNetWeight = 0;
            double totalGrossWeight = 0;

            // Each item is classified by its name attribute as TOP, WEB or BOTTOM. Items with no
            // readable name add nothing, not even to the totals. Items with any other name skip
            // the dimensions but still add to the totals.
            foreach (var beam in girderItems)
            {
                string memberType = string.Empty;
                if (beam.GetAttribute<string>(NameAttributeKey, ref memberType))
                {
                    // Fresh Length values are made for each item. The two locals swap roles
                    // between the TOP and BOTTOM cases, but each assignment reads the variable
                    // that was just filled.
                    Length dimension = new Length();
                    Length otherDimension = new Length();
                    switch (memberType)
                    {
                        case "TOP":
                            // For the top flange, the item's width is the flange width and its
                            // height is the flange thickness.
                            if (beam.GetAttribute<Length>(WidthAttributeKey, ref otherDimension))
                            {
                                topFlangeWidth = otherDimension;
                            }
                            if (beam.GetAttribute<Length>(HeightAttributeKey, ref dimension))
                            {
                                topFlangeThickness = dimension;
                            }
                            break;
                        case "WEB":
                            // For the web, only the item's width is read, and it is taken as the
                            // web thickness.
                            if (beam.GetAttribute<Length>(WidthAttributeKey, ref dimension))
                            {
                                webThickness = dimension;
                            }
                            break;
                        case "BOTTOM":
                            // For the bottom flange, the width and height are read; the height
                            // becomes the fourth field of the profile.
                            if (beam.GetAttribute<Length>(WidthAttributeKey, ref dimension))
                            {
                                bottomFlangeWidth = dimension;
                            }
                            if (beam.GetAttribute<Length>(HeightAttributeKey, ref otherDimension))
                            {
                                bottomFlangeHeight = otherDimension;
                            }
                            break;
                        default:
                            break;
                    }
                    // Quantities are summed over every named item. If two items share a name such
                    // as TOP, the dimensions come from the last one, while both still add to the
                    // totals.
                    Area itemArea = 0;
                    if (beam.GetAttribute<Area>(AreaAttributeKey, ref itemArea))
                    {
                        totalArea += itemArea;
                    }
                    Volume itemVolume = 0;
                    if (beam.GetAttribute<Volume>(VolumeAttributeKey, ref itemVolume))
                    {
                        totalVolume += itemVolume;
                    }
                    Mass itemWeight = 0;
                    if (beam.GetAttribute<Mass>(WeightAttributeKey, ref itemWeight))
                    {
                        totalWeight += itemWeight;
                    }
                    Mass itemNetWeight = 0;
                    if (beam.GetAttribute<Mass>(NetWeightAttributeKey, ref itemNetWeight))
                    {
                        totalNetWeight += itemNetWeight;
                    }
                    Mass itemGrossWeight = 0;
                    if (beam.GetAttribute<Mass>(GrossWeightAttributeKey, ref itemGrossWeight))
                    {
                        totalGrossWeight += itemGrossWeight;  
                    }   
                }
            }
            if(doubleAssemblyReportPropertiesExist && doubleAssemblyReportProperties.ContainsKey(TeklaAttributes.LengthReportKey))
            {
                completeGirderEntity.SetAttribute<Length>(LengthAttributeKey, (double)doubleAssemblyReportProperties[TeklaAttributes.LengthReportKey]);
            }
            if(doubleAssemblyReportPropertiesExist && doubleAssemblyReportProperties.ContainsKey(TeklaAttributes.GrossLengthReportKey))
            {
                completeGirderEntity.SetAttribute<Length>(GrossLengthAttributeKey, (double)doubleAssemblyReportProperties[TeklaAttributes.GrossLengthReportKey]);
            }
            if(doubleAssemblyReportPropertiesExist && doubleAssemblyReportProperties.ContainsKey(TeklaAttributes.WidthReportKey))
            {
                completeGirderEntity.SetAttribute<Length>(WidthAttributeKey, (double)doubleAssemblyReportProperties[TeklaAttributes.WidthReportKey]);
            }
            if (doubleAssemblyReportPropertiesExist && doubleAssemblyReportProperties.ContainsKey(TeklaAttributes.HeightReportKey))
            {
                // The girder height comes from the assembly report, not from the items; without it
                // the first profile field is 0.
                teklaGirderHeight = (double)doubleAssemblyReportProperties[TeklaAttributes.HeightReportKey];
                completeGirderEntity.SetAttribute<Length>(HeightAttributeKey, teklaGirderHeight);
            }
            // Take height 1200.4, top thickness 25.5, top width 400, bottom height 30, bottom
            // width 500 and web 12.5. This gives "PG1200-26-400-30-500-13". AwayFromZero turns
            // 12.5 into 13, where default rounding to even would give 12.
            var profileString = string.Format("PG{0}-{1}-{2}-{3}-{4}-{5}",
                   (int)Math.Round(teklaGirderHeight, MidpointRounding.AwayFromZero),
                   (int)Math.Round(topFlangeThickness, MidpointRounding.AwayFromZero),
                   (int)Math.Round(topFlangeWidth, MidpointRounding.AwayFromZero),
                   (int)Math.Round(bottomFlangeHeight, MidpointRounding.AwayFromZero),
                   (int)Math.Round(bottomFlangeWidth, MidpointRounding.AwayFromZero),
                   (int)Math.Round(webThickness, MidpointRounding.AwayFromZero));

            completeGirderEntity.SetAttribute<string>(ProfileAttributeKey, profileString);
            
            // These quantities come from summing the items, not from assembly report values, and
            // they are written even when zero. An empty girderItems list, for example, gives area,
            // volume and all three masses of 0.
            completeGirderEntity.SetAttribute<Area>(AreaAttributeKey, totalArea);
            completeGirderEntity.SetAttribute<Volume>(VolumeAttributeKey, totalVolume);
            completeGirderEntity.SetAttribute<Mass>(WeightAttributeKey, totalWeight);
            completeGirderEntity.SetAttribute<Mass>(NetWeightAttributeKey, totalNetWeight);   
            completeGirderEntity.SetAttribute<Mass>(GrossWeightAttributeKey, totalGrossWeight);
            // The centre of gravity comes from the assembly report and needs all three
            // coordinates, as in ApplyAttributes.
            if(doubleAssemblyReportPropertiesExist && doubleAssemblyReportProperties.ContainsKey(TeklaAttributes.CogXReportKey) && doubleAssemblyReportProperties.ContainsKey(TeklaAttributes.CogYReportKey) && doubleAssemblyReportProperties.ContainsKey(TeklaAttributes.CogZReportKey))
            {
                double cogx = (double)doubleAssemblyReportProperties[TeklaAttributes.CogXReportKey];
                double cogy = (double)doubleAssemblyReportProperties[TeklaAttributes.CogYReportKey];
                double cogz = (double)doubleAssemblyReportProperties[TeklaAttributes.CogZReportKey];
                completeGirderEntity.SetAttribute<Vector3>(CentreOfGravityAttributeKey, new Vector3(cogx, cogy, cogz));
            }

            MSPhase assemblyPhase;
            // The phase name set here overwrites any USER_PHASE value written earlier on the
            // girder.
            if (teklaAssembly.GetPhase(out assemblyPhase))
            {
                completeGirderEntity.Attributes[completeGirderEntity.ParentModel.GetAttributeDefinitionByName(PhaseNumberAttributeKey)] = assemblyPhase.PhaseNumber;
                completeGirderEntity.Attributes[completeGirderEntity.ParentModel.GetAttributeDefinitionByName(PhaseNameAttributeKey)] = assemblyPhase.PhaseName;
            }

            // Lot values are taken from the assembly report and stored raw through definitions
            // looked up on the parent model.
            if (intAssemblyReportPropertiesExist && intAssemblyReportProperties.ContainsKey(TeklaAttributes.LotNumberReportKey))
            {
                completeGirderEntity.Attributes[completeGirderEntity.ParentModel.GetAttributeDefinitionByName(LotNumberAttributeKey)] = intAssemblyReportProperties[TeklaAttributes.LotNumberReportKey];
            }
            if (stringAssemblyReportPropertiesExist && stringAssemblyReportProperties.ContainsKey(TeklaAttributes.LotNameReportKey))
            {
                completeGirderEntity.Attributes[completeGirderEntity.ParentModel.GetAttributeDefinitionByName(LotNameAttributeKey)] = stringAssemblyReportProperties[TeklaAttributes.LotNameReportKey];
            }

            // The revision number and revision text are kept as boxed objects; the dates below
            // convert integer seconds from UserAttributeLogic.UnixEpochTime.
            if (intAssemblyReportPropertiesExist && intAssemblyReportProperties.ContainsKey(TeklaAttributes.DrawingRevisionNumberReportKey))
            {
                completeGirderEntity.SetAttribute<object>(DrawingRevisionNumberAttributeKey, intAssemblyReportProperties[TeklaAttributes.DrawingRevisionNumberReportKey]);
            }
            if (stringAssemblyReportPropertiesExist && stringAssemblyReportProperties.ContainsKey(TeklaAttributes.DrawingRevisionReportKey))
            {
                completeGirderEntity.SetAttribute<object>(DrawingRevisionAttributeKey, stringAssemblyReportProperties[TeklaAttributes.DrawingRevisionReportKey]);
            }
            if (intAssemblyReportPropertiesExist && intAssemblyReportProperties.ContainsKey(TeklaAttributes.DrawingRevisionDateReportKey))
            {
                //Unix epoch time is in seconds (obviously)
                completeGirderEntity.SetAttribute<DateTime>(DrawingRevisionDateAttributeKey, UserAttributeLogic.UnixEpochTime.AddSeconds((int)intAssemblyReportProperties[TeklaAttributes.DrawingRevisionDateReportKey]));
            }
            if (intAssemblyReportPropertiesExist && intAssemblyReportProperties.ContainsKey(TeklaAttributes.DrawingCreateDateReportKey))
            {
                //Unix epoch time is in seconds (obviously)
                completeGirderEntity.SetAttribute<DateTime>(DrawingDateCreatedAttributeKey, UserAttributeLogic.UnixEpochTime.AddSeconds((int)intAssemblyReportProperties[TeklaAttributes.DrawingCreateDateReportKey]));
            }
            if (intAssemblyReportPropertiesExist && intAssemblyReportProperties.ContainsKey(TeklaAttributes.DrawingModifyDateReportKey))
            {
                //Unix epoch time is in seconds (obviously)
                completeGirderEntity.SetAttribute<DateTime>(DrawingDateModifiedAttributeKey, UserAttributeLogic.UnixEpochTime.AddSeconds((int)intAssemblyReportProperties[TeklaAttributes.DrawingModifyDateReportKey]));
            }
            // The issue date is the last attribute set. An exception in any earlier step leaves
            // the girder partly mapped, because attributes are written as they are read.
            if (intAssemblyReportPropertiesExist && intAssemblyReportProperties.ContainsKey(TeklaAttributes.DrawingIssueDateReportKey))
            {
                //Unix epoch time is in seconds (obviously)
                completeGirderEntity.SetAttribute<DateTime>(DrawingDateIssuedAttributeKey, UserAttributeLogic.UnixEpochTime.AddSeconds((int)intAssemblyReportProperties[TeklaAttributes.DrawingIssueDateReportKey]));
            }

        }
    }
}
