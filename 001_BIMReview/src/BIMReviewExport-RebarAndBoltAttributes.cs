/*
 * Copies properties of Tekla reinforcement and bolt groups onto export entities, and totals the
 * bolt-hole area and volume of a part. Each attribute method asks the model object for batches of
 * string, double and integer report properties, one call per type. It then writes only the values
 * that came back, so a property the model does not report leaves the entity attribute unset. Rebar
 * marks are also collected in PositionEntityMap. Nut and washer names and materials are rewritten
 * through NutMaterialMap and WasherMaterialMap, falling back to the Name already stored on the
 * entity. CalculateHoleAreaVolumes saves the model's work plane before its per-bolt helpers run
 * and restores it afterwards.
 */
namespace BIMReview
{
    using AC.Applications.StruWalker.Controls;
    using AC.Shared.Geometry;
    using AC.Shared.Utility;
    using Tekla.Structures.Model;
    using Tekla.Structures.Model.UI;

    using System;
    using System.Linq;
    using System.Reflection;
    using System.Collections;
    using System.Windows.Forms;
    using System.Collections.Generic;

    internal sealed partial class BIMReviewExport
    {
        /// <summary>
        /// Applies the report properties of a reinforcement to a given entity.
        /// </summary>
        private void ApplyAttributes(Reinforcement teklaReinforcement,
                                     Entity struwalkerEntity,
                                     AC.Applications.StruWalker.Controls.Assembly struwalkerAssembly)
        {
            // The report property calls below fill these three tables and return a success flag.
            // Every later read checks both that flag and ContainsKey, so an absent property is
            // skipped instead of being cast from a null entry.
            var stringReportPropertiesOut = new Hashtable();
            var doubleReportPropertiesOut = new Hashtable();
            var integerReportPropertiesOut = new Hashtable();

            // Strings are requested with the rebar list, while doubles and integers use the part
            // lists. A key read below, such as length, weight, centre of gravity or lot number, is
            // only exported if it is among the requested names.
            var stringResult = teklaReinforcement.GetStringReportProperties(TeklaAttributes.RebarStringReportProperties, ref stringReportPropertiesOut);
            var doubleResult = teklaReinforcement.GetDoubleReportProperties(TeklaAttributes.PartDoubleReportProperties, ref doubleReportPropertiesOut);
            var integerResult = teklaReinforcement.GetIntegerReportProperties(TeklaAttributes.PartIntegerReportProperties, ref integerReportPropertiesOut);

            // Identification
            struwalkerEntity.SetAttribute(UniqueIdentifierAttributeKey, teklaReinforcement.Identifier.GUID.ToString());
            // The GUID string is written twice, as the unique-identifier attribute and as the
            // entity's instance ID, while the numeric ID goes to its own attribute.
            struwalkerEntity.SetAttribute(IdentifierAttributeKey, teklaReinforcement.Identifier.ID);
            struwalkerEntity.SetInstanceID(teklaReinforcement.Identifier.GUID.ToString());

            // The position text is passed through RemoveOutOfDateMarkSuffix before every use, so
            // the rebar number, the mark and the PositionEntityMap key all hold the same processed
            // text.
            if (stringResult && stringReportPropertiesOut.ContainsKey(TeklaAttributes.RebarPositionReportKey))
            {
                struwalkerEntity.SetAttribute<string>(RebarNumberAttributeKey,
                                     RemoveOutOfDateMarkSuffix(stringReportPropertiesOut[TeklaAttributes.RebarPositionReportKey].ToString()));
                struwalkerEntity.SetAttribute<string>(MarkAttributeKey, RemoveOutOfDateMarkSuffix(stringReportPropertiesOut[TeklaAttributes.RebarPositionReportKey].ToString()));
                // PositionEntityMap groups entities by processed mark. The first rebar with a
                // given mark creates a one-item list, and each later rebar with an equal mark is
                // appended to that list, so two bars reporting the same position share one entry.
                if (PositionEntityMap.ContainsKey(RemoveOutOfDateMarkSuffix(stringReportPropertiesOut[TeklaAttributes.RebarPositionReportKey].ToString())))
                {
                    PositionEntityMap[RemoveOutOfDateMarkSuffix(stringReportPropertiesOut[TeklaAttributes.RebarPositionReportKey].ToString())].Add(struwalkerEntity);
                }
                else
                {
                    PositionEntityMap.Add(RemoveOutOfDateMarkSuffix(stringReportPropertiesOut[TeklaAttributes.RebarPositionReportKey].ToString()), new List<Entity>{struwalkerEntity});
                }
            }

            // The preliminary mark is a user-defined property. It is written only when
            // GetUserProperty reports success; otherwise the attribute is left unset and the null
            // initial value is never stored.
            string prelimMark = null;
            if (teklaReinforcement.GetUserProperty(TeklaAttributes.PrelimMarkUserPropertyKey, ref prelimMark))
            {
                struwalkerEntity.SetAttribute<string>(PreliminaryMarkAttributeKey, prelimMark);
            }

            // Identification
            struwalkerEntity.SetAttribute<string>(NameAttributeKey, teklaReinforcement.Name);
            // The class number is stored as text, and the rebar grade fills the material
            // attribute.
            struwalkerEntity.SetAttribute<string>(ClassAttributeKey, teklaReinforcement.Class.ToString());
            struwalkerEntity.SetAttribute<string>(MaterialAttributeKey, teklaReinforcement.Grade);

            // Each dimensional value is unboxed from the table as a double and handed to the
            // matching typed Length, Area, Volume or Mass attribute. The same flag-and-key guard
            // repeats for every quantity, so each one is independent of the others.
            if (doubleResult && doubleReportPropertiesOut.ContainsKey(TeklaAttributes.LengthReportKey))
            {
                struwalkerEntity.SetAttribute<Length>(LengthAttributeKey,
                                     (double)doubleReportPropertiesOut[TeklaAttributes.LengthReportKey]);
            }

            if (doubleResult && doubleReportPropertiesOut.ContainsKey(TeklaAttributes.GrossLengthReportKey))
            {
                struwalkerEntity.SetAttribute<Length>(GrossLengthAttributeKey,
                                     (double)doubleReportPropertiesOut[TeklaAttributes.GrossLengthReportKey]);
            }

            if (doubleResult && doubleReportPropertiesOut.ContainsKey(TeklaAttributes.WidthReportKey))
            {
                struwalkerEntity.SetAttribute<Length>(WidthAttributeKey,
                                     (double)doubleReportPropertiesOut[TeklaAttributes.WidthReportKey]);
            }

            if (doubleResult && doubleReportPropertiesOut.ContainsKey(TeklaAttributes.HeightReportKey))
            {
                struwalkerEntity.SetAttribute<Length>(HeightAttributeKey,
                                     (double)doubleReportPropertiesOut[TeklaAttributes.HeightReportKey]);
            }

            if (doubleResult && doubleReportPropertiesOut.ContainsKey(TeklaAttributes.AreaReportKey))
            {
                struwalkerEntity.SetAttribute<Area>(AreaAttributeKey,
                                     (double)doubleReportPropertiesOut[TeklaAttributes.AreaReportKey]);
            }

            if (doubleResult && doubleReportPropertiesOut.ContainsKey(TeklaAttributes.VolumeReportKey))
            {
                struwalkerEntity.SetAttribute<Volume>(VolumeAttributeKey,
                                     (double)doubleReportPropertiesOut[TeklaAttributes.VolumeReportKey]);
            }

            if (doubleResult && doubleReportPropertiesOut.ContainsKey(TeklaAttributes.WeightReportKey))
            {
                struwalkerEntity.SetAttribute<Mass>(WeightAttributeKey,
                                     (double)doubleReportPropertiesOut[TeklaAttributes.WeightReportKey]);
            }

            if (doubleResult && doubleReportPropertiesOut.ContainsKey(TeklaAttributes.GrossWeightReportKey))
            {
                struwalkerEntity.SetAttribute<Mass>(GrossWeightAttributeKey,
                                     (double)doubleReportPropertiesOut[TeklaAttributes.GrossWeightReportKey]);
            }

            // The centre of gravity is written only when all three coordinates are present, so a
            // partial report never produces a vector with a defaulted axis.
            if (doubleResult &&
                doubleReportPropertiesOut.ContainsKey(TeklaAttributes.CogXReportKey) &&
                doubleReportPropertiesOut.ContainsKey(TeklaAttributes.CogYReportKey) &&
                doubleReportPropertiesOut.ContainsKey(TeklaAttributes.CogZReportKey))
            {
                var cogX = (double)doubleReportPropertiesOut[TeklaAttributes.CogXReportKey];
                var cogY = (double)doubleReportPropertiesOut[TeklaAttributes.CogYReportKey];
                var cogZ = (double)doubleReportPropertiesOut[TeklaAttributes.CogZReportKey];

                struwalkerEntity.SetAttribute<Vector3>(CentreOfGravityAttributeKey, new Vector3(cogX, cogY, cogZ));
            }

            // The phase number and name are written only when GetPhase succeeds. They go through
            // the Attributes indexer, with each definition looked up by name on the entity's
            // parent model.
            Phase tphase;
            if (teklaReinforcement.GetPhase(out tphase))
            {
                // Lot information
                struwalkerEntity.Attributes[struwalkerEntity.ParentModel.GetAttributeDefinitionByName(PhaseNumberAttributeKey)] = tphase.PhaseNumber;
                struwalkerEntity.Attributes[struwalkerEntity.ParentModel.GetAttributeDefinitionByName(PhaseNameAttributeKey)] = tphase.PhaseName;
            }

            // Lot data comes from one of two sources. With no assembly, the reinforcement's own
            // report properties are used. With an assembly, the lot number and name already stored
            // on that assembly entity are copied, so the bar carries the same lot values as its
            // assembly.
            if (struwalkerAssembly == null)
            {
                if (integerResult && integerReportPropertiesOut.ContainsKey(TeklaAttributes.LotNumberReportKey))
                {
                    struwalkerEntity.Attributes[struwalkerEntity.ParentModel.GetAttributeDefinitionByName(LotNumberAttributeKey)] = integerReportPropertiesOut[TeklaAttributes.LotNumberReportKey];
                }
                if (stringResult && stringReportPropertiesOut.ContainsKey(TeklaAttributes.LotNameReportKey))
                {
                    struwalkerEntity.Attributes[struwalkerEntity.ParentModel.GetAttributeDefinitionByName(LotNameAttributeKey)] = stringReportPropertiesOut[TeklaAttributes.LotNameReportKey];
                }
            }
            else
            {
                // lotId and lotName reach the entity only when the assembly's GetAttribute reports
                // success; the initial 0 and null are never written.
                int lotId = 0;
                if (struwalkerAssembly.GetAttribute<int>(struwalkerAssembly.ParentModel.GetAttributeDefinitionByName(LotNumberAttributeKey), ref lotId))
                {
                    struwalkerEntity.Attributes[struwalkerEntity.ParentModel.GetAttributeDefinitionByName(LotNumberAttributeKey)] = lotId;
                }
                string lotName = null;
                if (struwalkerAssembly.GetAttribute<string>(struwalkerAssembly.ParentModel.GetAttributeDefinitionByName(LotNameAttributeKey), ref lotName))
                {
                    struwalkerEntity.Attributes[struwalkerEntity.ParentModel.GetAttributeDefinitionByName(LotNameAttributeKey)] = lotName;
                }
            }
        }

        /// <summary>
        /// Writes the bolt group's own attributes. When setIdentifiers is false, the GUID, ID and
        /// instance ID are not written, leaving whatever the entity already holds. When boltSet is
        /// true, the set caption is appended to the reported name. Lot handling matches the
        /// reinforcement overload.
        /// </summary>
        private void ApplyAttributes(BoltGroup teklaBoltGroup,
                                     Entity struwalkerEntity,
                                     AC.Applications.StruWalker.Controls.Assembly struwalkerAssembly,
                                     bool setIdentifiers = true,
                                     bool boltSet = false)
        {
            var stringReportPropertiesOut = new Hashtable();
            var doubleReportPropertiesOut = new Hashtable();
            var integerReportPropertiesOut = new Hashtable();

            // All three requests here use the bolt lists, and each key read below must be among
            // them to be exported.
            var stringResult = teklaBoltGroup.GetStringReportProperties(TeklaAttributes.BoltStringReportProperties, ref stringReportPropertiesOut);
            var doubleResult = teklaBoltGroup.GetDoubleReportProperties(TeklaAttributes.BoltDoubleReportProperties, ref doubleReportPropertiesOut);
            var integerResult = teklaBoltGroup.GetIntegerReportProperties(TeklaAttributes.BoltIntegerReportProperties, ref integerReportPropertiesOut);
            
            if (setIdentifiers)
            {
                // Identification
                struwalkerEntity.SetAttribute(UniqueIdentifierAttributeKey, teklaBoltGroup.Identifier.GUID.ToString());
                struwalkerEntity.SetAttribute(IdentifierAttributeKey, teklaBoltGroup.Identifier.ID);
                struwalkerEntity.SetInstanceID(teklaBoltGroup.Identifier.GUID.ToString());
            }

            // The assembly position is passed through RemoveOutOfDateMarkSuffix before being
            // stored as the assembly number.
            if (stringResult && stringReportPropertiesOut.ContainsKey(TeklaAttributes.AssemblyPositionReportKey))
            {
                struwalkerEntity.SetAttribute<string>(AssemblyNumberAttributeKey, RemoveOutOfDateMarkSuffix(stringReportPropertiesOut[TeklaAttributes.AssemblyPositionReportKey].ToString()));
            }

            // Name and Profile receive the same text. For example, with boltSet true, a reported
            // name N becomes N followed by BIMReviewStrings.SetCaption in both attributes.
            if (stringResult && stringReportPropertiesOut.ContainsKey(TeklaAttributes.NamePropertyKey))
            {
                // Identification
                var profileName = boltSet ? stringReportPropertiesOut[TeklaAttributes.NamePropertyKey].ToString() + BIMReviewStrings.SetCaption :
                                            stringReportPropertiesOut[TeklaAttributes.NamePropertyKey].ToString();
                struwalkerEntity.SetAttribute<string>(NameAttributeKey, profileName);
                struwalkerEntity.SetAttribute<string>(ProfileAttributeKey, profileName);
            }
            if (stringResult && stringReportPropertiesOut.ContainsKey(TeklaAttributes.FinishPropertyKey))
            {
                // Finish is stored as the raw table object rather than converted to a string.
                struwalkerEntity.SetAttribute<object>(FinishAttributeKey, stringReportPropertiesOut[TeklaAttributes.FinishPropertyKey]);
            }
            // These values come straight from the bolt group and are written unconditionally. The
            // bolt standard fills both the material and the bolt-standard attributes.
            struwalkerEntity.SetAttribute<Length>(SizeAttributeKey, teklaBoltGroup.BoltSize);
            struwalkerEntity.SetAttribute<string>(MaterialAttributeKey, teklaBoltGroup.BoltStandard);
            struwalkerEntity.SetAttribute<string>(BoltStandardKey, teklaBoltGroup.BoltStandard);
            // Only the site bolt type maps to "Site"; every other BoltType value is written as
            // "Workshop".
            struwalkerEntity.SetAttribute<string>(BoltTypeKey, (teklaBoltGroup.BoltType == BoltGroup.BoltTypeEnum.BOLT_TYPE_SITE) ? "Site" : "Workshop");
            // The count is the number of bolt positions in the group, for example 4 for a group
            // with four positions.
            struwalkerEntity.SetAttribute<int>(BoltCountKey, teklaBoltGroup.BoltPositions.Count);

            if (doubleResult && doubleReportPropertiesOut.ContainsKey(TeklaAttributes.LengthReportKey))
            {
                struwalkerEntity.SetAttribute<Length>(LengthAttributeKey,
                                     (double)doubleReportPropertiesOut[TeklaAttributes.LengthReportKey]);
            }

            if (doubleResult && doubleReportPropertiesOut.ContainsKey(TeklaAttributes.GrossLengthReportKey))
            {
                struwalkerEntity.SetAttribute<Length>(GrossLengthAttributeKey,
                                     (double)doubleReportPropertiesOut[TeklaAttributes.GrossLengthReportKey]);
            }

            if (doubleResult && doubleReportPropertiesOut.ContainsKey(TeklaAttributes.WeightReportKey))
            {
                struwalkerEntity.SetAttribute<Mass>(WeightAttributeKey, (double)doubleReportPropertiesOut[TeklaAttributes.WeightReportKey]);
            }

            // As in the reinforcement overload, phase data is written only when GetPhase succeeds.
            Phase tphase;
            if (teklaBoltGroup.GetPhase(out tphase))
            {
                // Lot information
                struwalkerEntity.Attributes[struwalkerEntity.ParentModel.GetAttributeDefinitionByName(PhaseNumberAttributeKey)] = tphase.PhaseNumber;
                struwalkerEntity.Attributes[struwalkerEntity.ParentModel.GetAttributeDefinitionByName(PhaseNameAttributeKey)] = tphase.PhaseName;
            }

            // Every bolt-group entity gets the IFC mechanical fastener element type, whatever its
            // report data says.
            struwalkerEntity.SetAttribute<string>(ElementTypeAttributeKey, "IfcMechanicalFastener");

            // The lot number and name come from the bolt group's report properties when there is
            // no assembly, and from the assembly's stored attributes otherwise. In either case a
            // value is written only when it was actually found.
            if (struwalkerAssembly == null)
            {
                if (integerResult && integerReportPropertiesOut.ContainsKey(TeklaAttributes.LotNumberReportKey))
                {
                    struwalkerEntity.Attributes[struwalkerEntity.ParentModel.GetAttributeDefinitionByName(LotNumberAttributeKey)] = integerReportPropertiesOut[TeklaAttributes.LotNumberReportKey];
                }
                if (stringResult && stringReportPropertiesOut.ContainsKey(TeklaAttributes.LotNameReportKey))
                {
                    struwalkerEntity.Attributes[struwalkerEntity.ParentModel.GetAttributeDefinitionByName(LotNameAttributeKey)] = stringReportPropertiesOut[TeklaAttributes.LotNameReportKey];
                }
            }
            else
            {
                int lotId = 0;
                if (struwalkerAssembly.GetAttribute<int>(struwalkerAssembly.ParentModel.GetAttributeDefinitionByName(LotNumberAttributeKey), ref lotId))
                {
                    struwalkerEntity.Attributes[struwalkerEntity.ParentModel.GetAttributeDefinitionByName(LotNumberAttributeKey)] = lotId;
                }
                string lotName = null;
                if (struwalkerAssembly.GetAttribute<string>(struwalkerAssembly.ParentModel.GetAttributeDefinitionByName(LotNameAttributeKey), ref lotName))
                {
                    struwalkerEntity.Attributes[struwalkerEntity.ParentModel.GetAttributeDefinitionByName(LotNameAttributeKey)] = lotName;
                }
            }
        }

        /// <summary>
        /// Writes nut attributes onto an entity from report properties read with the caller's nut
        /// property lists. Material and name are derived from NutMaterialMap. The lookup key is the
        /// reported bolt standard or, when that is not a map key, the first slash-separated segment
        /// of the first bolt type value. When no nut name is reported, the Name already on the
        /// entity is used as the source, so the result depends on what earlier calls wrote there.
        /// </summary>
        private void ApplyNutAttributes(BoltGroup teklaBoltGroup,
                                        Entity struwalkerEntity,
                                        ArrayList nutStringProperties,
                                        ArrayList nutDoubleProperties)
        {
            // Only string and double properties are read here; this method writes no identifier,
            // phase or lot data.
            var stringReportPropertiesOut = new Hashtable();
            var doubleReportPropertiesOut = new Hashtable();

            var stringResult = teklaBoltGroup.GetStringReportProperties(nutStringProperties, ref stringReportPropertiesOut);
            var doubleResult = teklaBoltGroup.GetDoubleReportProperties(nutDoubleProperties, ref doubleReportPropertiesOut);

            // Weight, inner diameter and outer diameter are each written only when the double call
            // succeeded and the key is present.
            if (doubleResult && doubleReportPropertiesOut.ContainsKey(TeklaAttributes.NutWeightReportKey))
            {
                struwalkerEntity.SetAttribute<Mass>(WeightAttributeKey, (double)doubleReportPropertiesOut[TeklaAttributes.NutWeightReportKey]);
            }

            if (doubleResult && doubleReportPropertiesOut.ContainsKey(TeklaAttributes.NutInnerDiameterReportKey))
            {
                struwalkerEntity.SetAttribute<Length>(InnerDiameterKey, (double)doubleReportPropertiesOut[TeklaAttributes.NutInnerDiameterReportKey]);
            }

            // This starts at Length.Zero, so a name built below without a reported diameter still
            // formats a length, namely zero in mUnits.
            Length profileLengthDiameter = Length.Zero;

            if (doubleResult && doubleReportPropertiesOut.ContainsKey(TeklaAttributes.NutDiameterReportKey))
            {
                profileLengthDiameter = (double)doubleReportPropertiesOut[TeklaAttributes.NutDiameterReportKey];
                struwalkerEntity.SetAttribute<Length>(ProfileDiameterAttributeKey, profileLengthDiameter);
            }

            // Bolt Standard is used to look up the material as it is recognised.
            // If this is not recognised, then it refers to the the first part of a slash (/) seperated
            // list of possibilities.
            var nutMapStandard = Convert.ToString(stringReportPropertiesOut[TeklaAttributes.BoltStandardReportKey]);
            // Both values are read without checking stringResult or ContainsKey. Convert.ToString
            // turns a missing table entry into an empty string rather than throwing, so the map
            // test and the Split below still run.
            string boltType = Convert.ToString(stringReportPropertiesOut[TeklaAttributes.BoltTypeOneReportKey]);
            // For example, if the standard is not a map key and the bolt type is "X/Y", the lookup
            // key becomes "X"; a type without a slash is used whole.
            if (!NutMaterialMap.ContainsKey(nutMapStandard))
            {
                // In the case that the string is seperated: Use the first split as the Material populator.
                nutMapStandard = (boltType.Split(new char[] { '/' })).FirstOrDefault();
            }

            // The first nut type key takes precedence, and the second is read only when the first
            // is absent. Material becomes the mapped value when the map has a non-blank entry for
            // the key, and otherwise the nut type itself.
            string nutType = null;
            if (stringResult && stringReportPropertiesOut.ContainsKey(TeklaAttributes.NutTypeReportKey))
            {
                nutType = stringReportPropertiesOut[TeklaAttributes.NutTypeReportKey].ToString();
                struwalkerEntity.SetAttribute<string>(MaterialAttributeKey,
                                     (NutMaterialMap.ContainsKey(nutMapStandard) &&
                                      !string.IsNullOrWhiteSpace(NutMaterialMap[nutMapStandard]) ?
                                      NutMaterialMap[nutMapStandard] : nutType));
                struwalkerEntity.SetAttribute<string>(NutTypeKey, nutType);
            }
            else if (stringResult && stringReportPropertiesOut.ContainsKey(TeklaAttributes.NutTwoTypeReportKey))
            {
                nutType = stringReportPropertiesOut[TeklaAttributes.NutTwoTypeReportKey].ToString();
                struwalkerEntity.SetAttribute<string>(MaterialAttributeKey,
                                     (NutMaterialMap.ContainsKey(nutMapStandard) &&
                                      !string.IsNullOrWhiteSpace(NutMaterialMap[nutMapStandard]) ?
                                      NutMaterialMap[nutMapStandard] : nutType));
                struwalkerEntity.SetAttribute<string>(NutTypeKey, nutType);
            }

            // The name uses the same precedence as the type: the first nut's name key, then the
            // second.
            string nutName = null;
            if (stringResult && stringReportPropertiesOut.ContainsKey(TeklaAttributes.NutNameReportKey))
            {
                nutName = stringReportPropertiesOut[TeklaAttributes.NutNameReportKey].ToString();
            }
            else if (stringResult && stringReportPropertiesOut.ContainsKey(TeklaAttributes.NutTwoNameReportKey))
            {
                nutName = stringReportPropertiesOut[TeklaAttributes.NutTwoNameReportKey].ToString();
            }

            string currentProfileString = string.Empty;
            // Renaming happens only when a nut type and a non-blank mapped material both exist.
            // Otherwise a reported name is kept as it is.
            if (!string.IsNullOrWhiteSpace(nutName))
            {
                // In the case that there is a Nut Name:
                //      - Replace the nut type with the material
                //      - If the nut type is not found, then it is constructed based on the first element separated by a ' ', '-' or '_'
                //        and adding the profile diameter and material.
                if (!string.IsNullOrWhiteSpace(nutType))
                {
                    if (NutMaterialMap.ContainsKey(nutMapStandard) && !string.IsNullOrWhiteSpace(NutMaterialMap[nutMapStandard]))
                    {
                        // The type is replaced as written, then again with underscores turned into
                        // spaces, so either spelling in the name gives way to the material. For
                        // example, with type "NUT_A" and material "M", the name "NUT_A 20" becomes
                        // "M 20".
                        if (nutName.Contains(nutType))
                        {
                            nutName = nutName.Replace(nutType, NutMaterialMap[nutMapStandard]);
                            nutName = nutName.Replace(nutType.Replace('_', ' '), NutMaterialMap[nutMapStandard]);
                        }
                        else
                        {
                            // When the name does not contain the type, a new name is built from
                            // three parts: its first token when split on space, hyphen or
                            // underscore, the diameter formatted in mUnits, and the material. For
                            // example, "HN-20" with material "M" gives "HN", then the diameter,
                            // then "M".
                            string firstSectionOfName = ((nutName.Split(new char[] { ' ', '-', '_' }, StringSplitOptions.RemoveEmptyEntries)).FirstOrDefault<string>());

                            if (!string.IsNullOrWhiteSpace(firstSectionOfName))
                            {
                                nutName = string.Format("{0} {1} {2}", firstSectionOfName, profileLengthDiameter.ToString(mUnits), NutMaterialMap[nutMapStandard]);
                            }
                        }
                    }
                }
            }
            else if (struwalkerEntity.GetAttribute<string>(NameAttributeKey, ref currentProfileString))
            {
                // This branch is reached only when no nut name was reported and the entity already
                // has a Name, such as the one the bolt overload writes. That name goes through the
                // same replace-or-rebuild rules, and the result becomes nutName.
                if (!string.IsNullOrWhiteSpace(nutType))
                {
                    if (NutMaterialMap.ContainsKey(nutMapStandard) && !string.IsNullOrWhiteSpace(NutMaterialMap[nutMapStandard]))
                    {
                        if (currentProfileString.Contains(nutType))
                        {
                            nutName = currentProfileString.Replace(nutType, NutMaterialMap[nutMapStandard]);
                            nutName = nutName.Replace(nutType.Replace('_', ' '), NutMaterialMap[nutMapStandard]);
                        }
                        else
                        {
                            // Passing a single token to string.Join returns that token, so this
                            // yields the first token just as the nut-name branch does.
                            string firstSectionOfName = string.Join(" ", (currentProfileString.Split(new char[] { ' ', '-', '_' },
                                                                                                     StringSplitOptions.RemoveEmptyEntries)).FirstOrDefault<string>());

                            if (!string.IsNullOrWhiteSpace(firstSectionOfName))
                            {
                                nutName = string.Format("{0} {1} {2}", firstSectionOfName, profileLengthDiameter.ToString(mUnits), NutMaterialMap[nutMapStandard]);
                            }
                        }
                    }
                }
            }

            // Name and Profile are overwritten only when a non-blank name was found or built;
            // otherwise any existing values stay.
            if (!string.IsNullOrWhiteSpace(nutName))
            {
                struwalkerEntity.SetAttribute<string>(NameAttributeKey, nutName);
                struwalkerEntity.SetAttribute<string>(ProfileAttributeKey, nutName);
            }

            // The assembly number and bolt count are written after the naming steps and do not
            // depend on them.
            if (stringResult && stringReportPropertiesOut.ContainsKey(TeklaAttributes.AssemblyPositionReportKey))
            {
                struwalkerEntity.SetAttribute<string>(AssemblyNumberAttributeKey, RemoveOutOfDateMarkSuffix(stringReportPropertiesOut[TeklaAttributes.AssemblyPositionReportKey].ToString()));
            }

            // Bolt set quantities
            struwalkerEntity.SetAttribute<int>(BoltCountKey, teklaBoltGroup.BoltPositions.Count);
        }

        /// <summary>
        /// Washer counterpart of ApplyNutAttributes, using the same lookups with WasherMaterialMap.
        /// Here the type and the name each try three report keys in order, and the washer type
        /// attribute keeps the raw table object instead of a string.
        /// </summary>
        private void ApplyWasherAttributes(BoltGroup teklaBoltGroup,
                                        Entity struwalkerEntity,
                                        ArrayList washerStringProperties,
                                        ArrayList washerDoubleProperties)
        {
            // Only string and double properties are read, using the caller's washer property
            // lists.
            var stringReportPropertiesOut = new Hashtable();
            var doubleReportPropertiesOut = new Hashtable();

            var stringResult = teklaBoltGroup.GetStringReportProperties(washerStringProperties, ref stringReportPropertiesOut);
            var doubleResult = teklaBoltGroup.GetDoubleReportProperties(washerDoubleProperties, ref doubleReportPropertiesOut);

            // Weight, inner diameter and outer diameter are each written only when the double call
            // succeeded and the key is present.
            if (doubleResult && doubleReportPropertiesOut.ContainsKey(TeklaAttributes.WasherWeightReportKey))
            {
                struwalkerEntity.SetAttribute<Mass>(WeightAttributeKey, (double)doubleReportPropertiesOut[TeklaAttributes.WasherWeightReportKey]);
            }

            if (doubleResult && doubleReportPropertiesOut.ContainsKey(TeklaAttributes.WasherInnerDiameterReportKey))
            {
                struwalkerEntity.SetAttribute<Length>(InnerDiameterKey, (double)doubleReportPropertiesOut[TeklaAttributes.WasherInnerDiameterReportKey]);
            }

            // This starts at Length.Zero, so a built name still formats a diameter when none was
            // reported.
            Length profileLengthDiameter = Length.Zero;

            if (doubleResult && doubleReportPropertiesOut.ContainsKey(TeklaAttributes.WasherDiameterReportKey))
            {
                profileLengthDiameter = (double)doubleReportPropertiesOut[TeklaAttributes.WasherDiameterReportKey];
                struwalkerEntity.SetAttribute<Length>(ProfileDiameterAttributeKey, profileLengthDiameter);
            }

            // Bolt Standard is used to look up the material as it is recognised.
            // If this is not recognised, then it refers to the the first part of a slash (/) seperated
            // list of possibilities.
            var washerMapStandard = Convert.ToString(stringReportPropertiesOut[TeklaAttributes.BoltStandardReportKey]);
            // Read without checking the success flag; a missing entry becomes an empty string
            // through Convert.ToString. When the standard is not a key, the first slash-separated
            // segment of the bolt type is used instead, so "X/Y" gives "X".
            string boltType = Convert.ToString(stringReportPropertiesOut[TeklaAttributes.BoltTypeOneReportKey]);
            if (!WasherMaterialMap.ContainsKey(washerMapStandard))
            {
                // In the case that the string is seperated: Use the first split as the Material populator.
                washerMapStandard = (boltType.Split(new char[] { '/' })).FirstOrDefault();
            }

            // The type keys are tried first, second, third, and the first one present wins. It
            // sets the material, from the map when there is a non-blank entry and otherwise from
            // the type, and its raw value goes to the washer type attribute.
            string washerType = null;
            if (stringResult && stringReportPropertiesOut.ContainsKey(TeklaAttributes.WasherTypeReportKey))
            {
                washerType = stringReportPropertiesOut[TeklaAttributes.WasherTypeReportKey].ToString();
                struwalkerEntity.SetAttribute<string>(MaterialAttributeKey,
                                                      (WasherMaterialMap.ContainsKey(washerMapStandard) &&
                                                       !string.IsNullOrWhiteSpace(WasherMaterialMap[washerMapStandard]) ?
                                                       WasherMaterialMap[washerMapStandard] : washerType));
                struwalkerEntity.SetAttribute<object>(WasherTypeKey, stringReportPropertiesOut[TeklaAttributes.WasherTypeReportKey]);
            }
            else if (stringResult && stringReportPropertiesOut.ContainsKey(TeklaAttributes.WasherTwoTypeReportKey))
            {
                washerType = stringReportPropertiesOut[TeklaAttributes.WasherTwoTypeReportKey].ToString();
                struwalkerEntity.SetAttribute<string>(MaterialAttributeKey,
                                                      (WasherMaterialMap.ContainsKey(washerMapStandard) &&
                                                       !string.IsNullOrWhiteSpace(WasherMaterialMap[washerMapStandard]) ?
                                                       WasherMaterialMap[washerMapStandard] : washerType));
                struwalkerEntity.SetAttribute<object>(WasherTypeKey, stringReportPropertiesOut[TeklaAttributes.WasherTwoTypeReportKey]);
            }
            else if (stringResult && stringReportPropertiesOut.ContainsKey(TeklaAttributes.WasherThreeTypeReportKey))
            {
                washerType = stringReportPropertiesOut[TeklaAttributes.WasherThreeTypeReportKey].ToString();
                struwalkerEntity.SetAttribute<string>(MaterialAttributeKey,
                                                      (WasherMaterialMap.ContainsKey(washerMapStandard) &&
                                                       !string.IsNullOrWhiteSpace(WasherMaterialMap[washerMapStandard]) ?
                                                       WasherMaterialMap[washerMapStandard] : washerType));
                struwalkerEntity.SetAttribute<object>(WasherTypeKey, stringReportPropertiesOut[TeklaAttributes.WasherThreeTypeReportKey]);
            }

            // The name follows the same three-key precedence as the type.
            string washerName = null;
            if (stringResult && stringReportPropertiesOut.ContainsKey(TeklaAttributes.WasherNameReportKey))
            {
                washerName = stringReportPropertiesOut[TeklaAttributes.WasherNameReportKey].ToString();
            }
            else if (stringResult && stringReportPropertiesOut.ContainsKey(TeklaAttributes.WasherTwoNameReportKey))
            {
                washerName = stringReportPropertiesOut[TeklaAttributes.WasherTwoNameReportKey].ToString();
            }
            else if (stringResult && stringReportPropertiesOut.ContainsKey(TeklaAttributes.WasherThreeNameReportKey))
            {
                washerName = stringReportPropertiesOut[TeklaAttributes.WasherThreeNameReportKey].ToString();
            }

            string currentProfileString = string.Empty;
            // Renaming happens only when a washer type and a non-blank mapped material both exist.
            // Otherwise a reported name is kept as it is.
            if (!string.IsNullOrWhiteSpace(washerName))
            {
                // In the case that there is a Washer Name:
                //      - Replace the washer type with the material
                //      - If the washer type is not found, then it is constructed based on the first element separated by a ' ', '-' or '_'
                //        and adding the profile diameter and material.
                if (!string.IsNullOrWhiteSpace(washerType))
                {
                    if (WasherMaterialMap.ContainsKey(washerMapStandard) && !string.IsNullOrWhiteSpace(WasherMaterialMap[washerMapStandard]))
                    {
                        // Both the literal type and its underscore-to-space variant are replaced
                        // by the material. For example, type "W_A" and material "M" turn "W A 20"
                        // into "M 20".
                        if (washerName.Contains(washerType))
                        {
                            washerName = washerName.Replace(washerType, WasherMaterialMap[washerMapStandard]);
                            washerName = washerName.Replace((washerType.Replace('_', ' ')), WasherMaterialMap[washerMapStandard]);
                        }
                        else
                        {
                            // When the type is absent from the name, the name is rebuilt as its
                            // first token, the diameter in mUnits and the material, separated by
                            // single spaces.
                            string firstSectionOfName = string.Join(" ", (washerName.Split(new char[] { ' ', '-', '_' },
                                                                                           StringSplitOptions.RemoveEmptyEntries)).FirstOrDefault<string>());

                            if (!string.IsNullOrWhiteSpace(firstSectionOfName))
                            {
                                washerName = string.Format("{0} {1} {2}", firstSectionOfName, profileLengthDiameter.ToString(mUnits), WasherMaterialMap[washerMapStandard]);
                            }
                        }
                    }
                }
            }
            else if (struwalkerEntity.GetAttribute<string>(NameAttributeKey, ref currentProfileString))
            {
                // This branch is reached only without a reported washer name. The Name already on
                // the entity is rewritten by the same rules.
                if (!string.IsNullOrWhiteSpace(washerType))
                {
                    if (WasherMaterialMap.ContainsKey(washerMapStandard) && !string.IsNullOrWhiteSpace(WasherMaterialMap[washerMapStandard]))
                    {
                        if (currentProfileString.Contains(washerType))
                        {
                            washerName = currentProfileString.Replace(washerType, WasherMaterialMap[washerMapStandard]);
                            washerName = washerName.Replace((washerType.Replace('_', ' ')), WasherMaterialMap[washerMapStandard]);
                        }
                        else
                        {
                            string firstSectionOfName = string.Join(" ", (currentProfileString.Split(new char[] { ' ', '-', '_' },
                                                                                                     StringSplitOptions.RemoveEmptyEntries)).FirstOrDefault<string>());

                            if (!string.IsNullOrWhiteSpace(firstSectionOfName))
                            {
                                washerName = string.Format("{0} {1} {2}", firstSectionOfName, profileLengthDiameter.ToString(mUnits), WasherMaterialMap[washerMapStandard]);
                            }
                        }
                    }
                }
            }

            // Name and Profile change only when a non-blank washer name resulted.
            if (!string.IsNullOrWhiteSpace(washerName))
            {
                struwalkerEntity.SetAttribute<string>(NameAttributeKey, washerName);
                struwalkerEntity.SetAttribute<string>(ProfileAttributeKey, washerName);
            }

            // The assembly number and the position count are written regardless of the naming
            // outcome.
            if (stringResult && stringReportPropertiesOut.ContainsKey(TeklaAttributes.AssemblyPositionReportKey))
            {
                struwalkerEntity.SetAttribute<string>(AssemblyNumberAttributeKey, RemoveOutOfDateMarkSuffix(stringReportPropertiesOut[TeklaAttributes.AssemblyPositionReportKey].ToString()));
            }

            struwalkerEntity.SetAttribute<int>(BoltCountKey, teklaBoltGroup.BoltPositions.Count);
        }

        /// <summary>
        /// Totals the area and volume of the holes a part's bolt groups make. Each group's
        /// single-hole values are multiplied by that group's hole count for the part's profile
        /// type, and stud groups are skipped. For example, a group whose single hole has area 100
        /// and volume 1000, on a part where it makes 3 holes, adds 300 and 3000.
        /// </summary>
        private void CalculateHoleAreaVolumes(Model teklaModel, Part teklaPart, out double totalArea, out double totalVolume)
        {
            // The outputs start at zero, so a part with no bolts, or only studs, returns 0 for
            // both.
            totalArea = 0.0;
            totalVolume = 0.0;
            // Save the current TransformationPlane.
            // Boltholes are relative to the current cordinate system and this is reset when a part is selected.
            var savedTransformationPlane = teklaModel.GetWorkPlaneHandler().GetCurrentTransformationPlane();

            double holeArea = 0;
            double holeVolume = 0;

            // Total the area and volume of the bolt holes, skipping studs
            foreach (BoltGroup bolt in teklaPart.GetBolts())
            {
                // Null entries from GetBolts are skipped.
                if (bolt != null)
                {
                    // Only NAME is requested, because the bolt-hole manager classifies the group
                    // by that value. The Count check avoids reading NAME when the report call
                    // returned nothing.
                    var holeProperties = new ArrayList
                    {
                        "NAME"
                    };
                    var nameProperties = new Hashtable();
                    bolt.GetStringReportProperties(holeProperties, ref nameProperties);
                    if (nameProperties.Count > 0)
                    {
                        if (mBoltHoleManager.GetBoltType(nameProperties["NAME"].ToString()) == ScrewItemType.Stud)
                        {
                            continue;
                        }
                    }
                    // Both values are reset before each group, so values from the previous group
                    // cannot carry into this group's contribution.
                    holeArea = 0;
                    holeVolume = 0;
                    // The hole count comes from NumberOfBoltHoles and depends on the part's
                    // profile type, so the same group can count differently on different parts.
                    int numberOfBoltHoles = NumberOfBoltHoles(teklaModel, teklaPart, bolt);
                    CalculateSingleHoleAreaVolume(teklaModel, bolt, teklaPart, out holeArea, out holeVolume);
                    totalArea += holeArea * numberOfBoltHoles;
                    totalVolume += holeVolume * numberOfBoltHoles;
                }
            }
            // The plane captured before the loop is put back after all groups, so the caller has
            // the same work plane after this call as before it.
            teklaModel.GetWorkPlaneHandler().SetCurrentTransformationPlane(savedTransformationPlane);
        }


        /// <summary>
        /// Returns the relevant number of bolt holes for a given profile.
        /// </summary>
        /// <param name="teklaModel">The model the part belongs to.</param>
        /// <param name="teklaPart">The actual part which will be exported.</param>
        /// <param name="bolt">The bolt group making the holes.</param>
        /// <returns>The hole count for this given part.</returns>
        private int NumberOfBoltHoles(Model teklaModel, Part teklaPart, BoltGroup bolt)
        {
            int numberOfBoltHoles = 0;

            string profileType = string.Empty;
            // If the report property is not found, profileType stays empty, and IdentifyPartType
            // then classes the part as a special profile.
            teklaPart.GetReportProperty("PROFILE_TYPE", ref profileType);

            // Web-and-flange profiles and special profiles each have their own counting helper.
            // Plates and any other value count one hole per bolt position.
            switch (IdentifyPartType(profileType))
            {
                case ProfileTypes.ProfileWithWebAndFlanges:
                    numberOfBoltHoles = CalculateHoleCountForProfileWithFlanges(teklaPart, bolt);
                    break;
                case ProfileTypes.SpecialProfiles:
                    numberOfBoltHoles = CalculateHoleCountForSpecialProfiles(teklaModel, teklaPart, bolt);
                    break;
                case ProfileTypes.Plate:
                default:
                    // For a plate the count is simply the number of positions, for example 6 for a
                    // six-bolt group.
                    numberOfBoltHoles = bolt.BoltPositions.Count;
                    break;
            }
            return numberOfBoltHoles;
        }

        /// <summary>
        /// A factory method to set the <c>ProfileType</c> based upon a given part.
        /// </summary>
        /// <param name="profileType">The "PROFILE_TYPE" report attribute of the part.</param>
        /// <returns>The corresponding ProfileType based upon an identified grouping which is known by the plugin.</returns>
        private static ProfileTypes IdentifyPartType(string profileType)
        {
            // Matches are exact and case-sensitive. "I", "T" and "U" are web-and-flange profiles,
            // and "B" and "L" are plates. Every other value falls to special profiles; for example
            // "C", or an empty string, yields SpecialProfiles.
            if (new string[] { "I", "T", "U" }.Contains(profileType))
            {
                return ProfileTypes.ProfileWithWebAndFlanges;
            }
            else if (profileType == "B" || profileType == "L")
            {
                return ProfileTypes.Plate;
            }
            else
            {
                return ProfileTypes.SpecialProfiles;
            }
        }
    }
}
