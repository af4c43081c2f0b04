/*
 * Copies a Tekla part's identity, marks, dimensions, profile text, areas, weights, geometry,
 * phase, lot and drawing data onto an exported entity as named attributes. ApplyAttributes reads
 * the part's string, double and integer report tables once, and every later step uses the tables
 * plus a presence check, so a missing value just leaves its attribute unwritten. Two collections
 * persist across parts: PositionEntityMap groups entities by cleaned part mark, and
 * mPlateDimensionProfileMap remembers the profile text of each plate size so later plates with the
 * same three dimensions, in any order, reuse it. ApplyProfileAttributes separately writes
 * cross-section dimensions chosen by profile shape.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AC.Applications.StruWalker.Controls;
using AC.Applications.StruWalker.Controls.Profiles;
using AC.Shared.Geometry;
using AC.Shared.Utility;
using Tekla.Structures;
using Tekla.Structures.Catalogs;
using Tekla.Structures.Dialog;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Assembly = AC.Applications.StruWalker.Controls.Assembly;
using Profile = AC.Applications.StruWalker.Controls.Profiles.Profile;
using Point = Tekla.Structures.Geometry3d.Point;

namespace BIMReview {
    internal sealed partial class BIMReviewExport {
        #region Attributes

        /// <summary>
        /// Steps run in a fixed order: length, width and height must be read before the plate block
        /// matches them, a profile set by the prefix block stops the later formatting block, and
        /// hole area and cutout volume are computed before net area, volume and weights use them.
        /// </summary>
        private void ApplyAttributes(Part teklaPart, Entity struwalkerEntity, Assembly struwalkerAssembly, Model teklaModel) {
            var objectStringReportProperties = new Hashtable();
            var doubleReportProperties = new Hashtable();
            var integerReportProperties = new Hashtable();
            // Each call reports whether the table was filled. Later reads test both this flag and
            // ContainsKey, so a missing table or key skips only that attribute.
            bool hasStringReports = teklaPart.GetStringReportProperties(TeklaAttributes.PartStringReportProperties, ref objectStringReportProperties);
            bool hasDoubleReports = teklaPart.GetDoubleReportProperties(TeklaAttributes.PartDoubleReportProperties, ref doubleReportProperties);
            bool hasIntegerReports = teklaPart.GetIntegerReportProperties(TeklaAttributes.PartIntegerReportProperties, ref integerReportProperties);

            // Object Identifier and GUID
            struwalkerEntity.SetAttribute<string>(UniqueIdentifierAttributeKey, teklaPart.Identifier.GUID.ToString());
            // The GUID string is written twice, once as an attribute and once as the entity's
            // instance ID; the numeric model ID is kept beside it.
            struwalkerEntity.SetAttribute<int>(IdentifierAttributeKey, teklaPart.Identifier.ID);
            struwalkerEntity.SetInstanceID(teklaPart.Identifier.GUID.ToString());

            // Assembly Number
            if (hasStringReports && objectStringReportProperties.ContainsKey(TeklaAttributes.AssemblyPositionReportKey)) {
                // The assembly mark goes through RemoveOutOfDateMarkSuffix, the same call applied
                // to the part mark below, so stored marks are handled alike.
                struwalkerEntity.SetAttribute<string>(AssemblyNumberAttributeKey, RemoveOutOfDateMarkSuffix(objectStringReportProperties[TeklaAttributes.AssemblyPositionReportKey].ToString()));
            }

            // Preliminary Assembly Number
            string prelimAssemblyMark = null;
            // The preliminary part mark further down writes the same PreliminaryMarkAttributeKey,
            // so when both user properties exist the part value replaces this one.
            if (teklaPart.GetUserProperty(TeklaAttributes.PrelimAssemblyMarkUserPropertyKey, ref prelimAssemblyMark)) {
                struwalkerEntity.SetAttribute<string>(PreliminaryMarkAttributeKey, prelimAssemblyMark);
            }

            // Part Number
            if (hasStringReports && objectStringReportProperties.ContainsKey(TeklaAttributes.PartPositionReportKey)) {
                // The cleaned part position is stored under both the part-number key and the mark
                // key.
                struwalkerEntity.SetAttribute<string>(PartNumberAttributeKey, RemoveOutOfDateMarkSuffix(objectStringReportProperties[TeklaAttributes.PartPositionReportKey].ToString()));
                struwalkerEntity.SetAttribute<string>(MarkAttributeKey, RemoveOutOfDateMarkSuffix(objectStringReportProperties[TeklaAttributes.PartPositionReportKey].ToString()));
                // Entities with the same cleaned part mark share one list: the first creates it,
                // later ones are appended, so a mark used by three parts maps to three entities.
                if (!PositionEntityMap.ContainsKey(RemoveOutOfDateMarkSuffix(objectStringReportProperties[TeklaAttributes.PartPositionReportKey].ToString()))) {
                    PositionEntityMap.Add(RemoveOutOfDateMarkSuffix(objectStringReportProperties[TeklaAttributes.PartPositionReportKey].ToString()), new List<Entity> { struwalkerEntity });
                }
                else {
                    PositionEntityMap[RemoveOutOfDateMarkSuffix(objectStringReportProperties[TeklaAttributes.PartPositionReportKey].ToString())].Add(struwalkerEntity);
                }
            }

            // Preliminary Part Number
            string prelimMark = null;
            if (teklaPart.GetUserProperty(TeklaAttributes.PrelimMarkUserPropertyKey, ref prelimMark)) {
                struwalkerEntity.SetAttribute<string>(PreliminaryMarkAttributeKey, prelimMark);
            }

            // Object Name
            struwalkerEntity.SetAttribute<string>(NameAttributeKey, teklaPart.Name);

            // Object Class
            struwalkerEntity.SetAttribute<string>(ClassAttributeKey, teklaPart.Class);

            // Object Finish
            struwalkerEntity.SetAttribute<string>(FinishAttributeKey, teklaPart.Finish);

            // Object Material
            struwalkerEntity.SetAttribute<string>(MaterialAttributeKey, teklaPart.Material.MaterialString);

            // Cambering
            struwalkerEntity.SetAttribute<double>(CamberingAttributeKey, teklaPart.DeformingData.Cambering);

            // Length
            double partLength = double.NaN;
            // Each dimension stays NaN when not reported. NaN means "unknown" below and keeps the
            // part out of the plate dimension cache.
            if (hasDoubleReports && doubleReportProperties.ContainsKey(TeklaAttributes.LengthReportKey)) {
                partLength = (double)doubleReportProperties[TeklaAttributes.LengthReportKey];
                struwalkerEntity.SetAttribute<Length>(LengthAttributeKey, (Length)partLength);
            }

            // Width
            double partWidth = double.NaN;
            if (hasDoubleReports && doubleReportProperties.ContainsKey(TeklaAttributes.WidthReportKey)) {
                partWidth = (double)doubleReportProperties[TeklaAttributes.WidthReportKey];
                struwalkerEntity.SetAttribute<Length>(WidthAttributeKey, (Length)partWidth);
            }

            // Height
            double partHeight = double.NaN;
            if (hasDoubleReports && doubleReportProperties.ContainsKey(TeklaAttributes.HeightReportKey)) {
                partHeight = (double)doubleReportProperties[TeklaAttributes.HeightReportKey];
                struwalkerEntity.SetAttribute<Length>(HeightAttributeKey, (Length)partHeight);
            }

            // Profile
            string partProfile = teklaPart.Profile.ProfileString;
            // A profile string from the report table takes precedence over the part's own profile
            // string.
            if (hasStringReports && objectStringReportProperties.ContainsKey(TeklaAttributes.ProfilePropertyKey)) {
                partProfile = objectStringReportProperties[TeklaAttributes.ProfilePropertyKey].ToString();
            }
            // Stays null unless the formatting block below runs. The profile-type lookup later
            // falls back to the part's own profile string when it is null.
            string formattedProfile = null;

            // Plate handling runs only when the profile-type report value is exactly "B"; other
            // parts keep the profile text as read above.
            if (hasStringReports && objectStringReportProperties.ContainsKey(TeklaAttributes.ProfileType) && objectStringReportProperties[TeklaAttributes.ProfileType].ToString() == "B") {
                if (mUsingFlatProps) {
                    // With mUsingFlatProps on, the profile text is split on '*' and the second
                    // piece becomes the height. For example "X*25" gives 25. That piece must parse
                    // as a number in invariant-culture format.
                    var actualPartProfile = partProfile.Split('*');
                    if (actualPartProfile.Length > 1) {
                        var actualThickness = double.Parse(actualPartProfile[1], System.Globalization.CultureInfo.InvariantCulture);
                        partHeight = actualThickness;
                        struwalkerEntity.SetAttribute<Length>(HeightAttributeKey, (Length)actualThickness);
                    }
                }

                // Records whether a cached profile was found, so only sizes not yet seen are added
                // to the cache.
                bool replaced = false;
                if (!double.IsNaN(partLength) && !double.IsNaN(partWidth) && !double.IsNaN(partHeight)) {
                    foreach (KeyValuePair<Tuple<double, double, double>, string> pair in mPlateDimensionProfileMap) {
                        // The list is rebuilt for each cached entry because matching removes
                        // values from it. Rounding to three decimals keeps tiny floating
                        // differences from splitting otherwise equal sizes.
                        List<double> dimensions = new List<double> { Math.Round(partLength, 3), Math.Round(partWidth, 3), Math.Round(partHeight, 3) };
                        // Each key value removes one equal value, so order does not matter: a part
                        // of 300, 20, 500 matches a key of 500, 300, 20. Remove takes only one
                        // occurrence, so part 20, 20, 300 against key 20, 300, 300 leaves one 20
                        // and does not match.
                        if (dimensions.Contains(pair.Key.Item1)) {
                            dimensions.Remove(pair.Key.Item1);
                        }
                        if (dimensions.Contains(pair.Key.Item2)) {
                            dimensions.Remove(pair.Key.Item2);
                        }
                        if (dimensions.Contains(pair.Key.Item3)) {
                            dimensions.Remove(pair.Key.Item3);
                        }
                        // All three values consumed means the same plate size. The first such
                        // entry's profile text replaces this part's profile, so equal plates
                        // export the same string.
                        if (dimensions.Count == 0) {
                            partProfile = pair.Value;
                            replaced = true;
                            break;
                        }
                    }
                }
                if (!replaced) {
                    if (!double.IsNaN(partLength) && !double.IsNaN(partWidth) && !double.IsNaN(partHeight)) {
                        // An equal key would already have matched in the loop above, so this adds
                        // only sizes the cache has not seen. Parts with any unknown dimension are
                        // neither matched nor cached.
                        mPlateDimensionProfileMap.Add(new Tuple<double, double, double>(Math.Round(partLength, 3), Math.Round(partWidth, 3), Math.Round(partHeight, 3)), partProfile);
                    }
                }

                // Prefix rewriting needs US-style output or a new prefix, at least one known plate
                // prefix, and a reported width. The width is used for the US-style text.
                if (mExportUSStylePlateProfiles || !string.IsNullOrWhiteSpace(mNewPlatePrefix)) {
                    if (mPlateProfilePrefixes.Count > 0) {
                        if (hasDoubleReports && doubleReportProperties.ContainsKey(TeklaAttributes.WidthReportKey)) {
                            string prefix = string.Empty;
                            string replacement = string.Empty;
                            // Longer prefixes are tried first, so a profile starting with both
                            // "PLT" and "PL" takes "PLT".
                            foreach (var iPrefix in mPlateProfilePrefixes.OrderByDescending(p => p.Length)) {
                                if (partProfile.StartsWith(iPrefix)) {
                                    prefix = iPrefix;
                                    // Without a new prefix the matched prefix is kept as its own
                                    // replacement. With one, the new prefix replaces it.
                                    if (string.IsNullOrWhiteSpace(mNewPlatePrefix)) {
                                        replacement = iPrefix;
                                        break;
                                    }
                                    replacement = mNewPlatePrefix;
                                    break;
                                }
                            }
                            // An empty replacement means no prefix matched. The profile attribute
                            // is then left unset, and the formatting block below handles the
                            // profile.
                            if (!string.IsNullOrWhiteSpace(replacement)) {
                                var profileText = replacement;
                                // US style builds the whole text from the prefix plus the plate
                                // width. Everything else in the original profile string is
                                // dropped.
                                if (mExportUSStylePlateProfiles) {
                                    var plateWidthRaw = (Length)(double)doubleReportProperties[TeklaAttributes.WidthReportKey];
                                    if (struwalkerEntity.ParentModel.ParentDocument.Units == UnitsOfMeasurement.Metric) {
                                        // Metric documents append the width in millimetres with
                                        // one decimal; a width of 250 gives "250.0".
                                        profileText += plateWidthRaw.Millimeters.ToString("#0.0");
                                    }
                                    else {
                                        var onlyInches = false;
                                        var feet = 0;
                                        var inches = 0;
                                        var numerator = 0;
                                        var denominator = 16;
                                        string widthSuffix = string.Empty;
                                        // Splits the width into feet, whole inches and a numerator
                                        // over sixteenths.
                                        plateWidthRaw.GetFeetAndInches(out onlyInches, out feet, out inches, out numerator, denominator);

                                        // Feet are folded into inches, so 1 ft 3 in becomes 15.
                                        if (feet > 0) {
                                            inches += feet * 12;
                                        }
                                        // Whole inches are followed by an inch mark when there is
                                        // no fraction, or by a space before the fraction.
                                        if (inches != 0) {
                                            widthSuffix += inches.ToString();
                                            widthSuffix += numerator == 0 ? "\"" : " ";
                                        }
                                        if (numerator != 0) {
                                            widthSuffix += (feet != 0 && inches == 0) ? "0 " : string.Empty;
                                            // The fraction is reduced by its greatest common
                                            // divisor: 8/16 has divisor 8 and becomes 1/2. So 15
                                            // inches plus 8 sixteenths gives "15 1/2\"".
                                            var gcd = GetGCD(numerator, denominator);
                                            if (gcd > 1) {
                                                numerator /= gcd;
                                                denominator /= gcd;
                                            }
                                            widthSuffix += numerator.ToString() + "/" + denominator.ToString() + "\"";
                                        }
                                        profileText += widthSuffix;

                                        // When inch marks are not shown, every quote character is
                                        // stripped from the finished text, prefix included.
                                        if (!mShowInchMarkInProfileActive) {
                                            profileText = profileText.Replace("\"", string.Empty);
                                        }
                                    }
                                }
                                else {
                                    // Without US style, string.Replace swaps every occurrence of
                                    // the prefix text in the profile, not only the leading one.
                                    profileText = partProfile.Replace(prefix, replacement);
                                }
                                // Setting the attribute here makes the check below find it, so
                                // unit conversion and character substitution are skipped for this
                                // text.
                                struwalkerEntity.SetAttribute<string>(ProfileAttributeKey, profileText);
                            }
                        }
                    }
                }
            }
            object profileAttribute = null;
            // Runs only when no profile attribute exists yet, which covers non-plate parts and
            // plates the prefix block left unchanged.
            if (!struwalkerEntity.GetAttribute<object>(ProfileAttributeKey, ref profileAttribute)) {
                try {
                    string imperialOption = null;
                    // Conversion to current units happens only when the XS_IMPERIAL advanced
                    // option reads "true" (any case) and inch marks are enabled; otherwise the
                    // text is used as is.
                    TeklaStructuresSettings.GetAdvancedOption("XS_IMPERIAL", ref imperialOption);
                    if (!string.IsNullOrEmpty(imperialOption) && imperialOption.ToLower() == "true" && mShowInchMarkInProfileActive) {
                        ProfileConversion.ConvertToCurrentUnits(partProfile, ref formattedProfile);
                    }
                    else {
                        formattedProfile = partProfile;
                    }
                    // If formattedProfile is still null, nothing is written on this path.
                    if (formattedProfile != null) {
                        if (mReplaceInvalidProfileChars) {
                            formattedProfile = SubstituteInvalidCharacters(formattedProfile);
                        }
                        struwalkerEntity.SetAttribute<string>(ProfileAttributeKey, formattedProfile);
                    }
                }
                catch (Exception) {
                    // Any exception from the option lookup, the conversion or the substitution
                    // falls back to the unconverted profile text, optionally with invalid
                    // characters substituted.
                    if (mReplaceInvalidProfileChars) {
                        partProfile = SubstituteInvalidCharacters(partProfile);
                    }
                    struwalkerEntity.SetAttribute<string>(ProfileAttributeKey, partProfile);
                }
            }

            // Profile Type
            var profileItem = new LibraryProfileItem();
            // The lookup uses the formatted profile when one was produced. Otherwise it uses the
            // part's own profile string, not the cached or report-supplied one.
            profileItem.Select(formattedProfile ?? teklaPart.Profile.ProfileString);
            var profileItemType = profileItem.ProfileItemType.ToString();
            // Keeps the enum name after its first underscore, so "A_B" gives "B". A name without
            // '_' gives IndexOf -1 and is kept whole.
            struwalkerEntity.SetAttribute<string>(ProfileTypeAttributeKey, profileItemType.Substring(profileItemType.IndexOf('_') + 1));

            // Poly Beam
            if (hasIntegerReports && integerReportProperties.ContainsKey(TeklaAttributes.IsPolyBeamPropertyKey)) {
                // The poly-beam flag is true only for the exact value 1; any other integer gives
                // false.
                struwalkerEntity.SetAttribute<bool>(PolyBeamAttributeKey, (int)integerReportProperties[TeklaAttributes.IsPolyBeamPropertyKey] == 1);
            }

            // Gross Length
            if (hasDoubleReports && doubleReportProperties.ContainsKey(TeklaAttributes.GrossLengthReportKey)) {
                struwalkerEntity.SetAttribute<Length>(GrossLengthAttributeKey, (Length)(double)doubleReportProperties[TeklaAttributes.GrossLengthReportKey]);
            }

            // Radius (Faceted Curved)
            if (hasDoubleReports && doubleReportProperties.ContainsKey(TeklaAttributes.RadiusReportKey)) {
                struwalkerEntity.SetAttribute<Length>(RadiusAttributeKey, (Length)(double)doubleReportProperties[TeklaAttributes.RadiusReportKey]);
            }

            double holeArea = 0;
            double cutoutVolume = 0;

            // Hole area and cutout volume are computed once here and shared by net area, net
            // volume and both weight adjustments below.
            CalculateHoleAreaVolumes(teklaModel, teklaPart, out holeArea, out cutoutVolume);

            // Net Area
            if (hasDoubleReports && doubleReportProperties.ContainsKey(TeklaAttributes.AreaReportKey)) {
                double raw = (double)doubleReportProperties[TeklaAttributes.AreaReportKey];
                // Holes are subtracted only when mModifyWeights is on; otherwise the reported area
                // is stored unchanged. The volume below follows the same rule.
                struwalkerEntity.SetAttribute<Area>(AreaAttributeKey, (Area)(mModifyWeights ? (raw - holeArea) : raw));
            }

            // Net Volume
            if (hasDoubleReports && doubleReportProperties.ContainsKey(TeklaAttributes.VolumeReportKey)) {
                double raw = (double)doubleReportProperties[TeklaAttributes.VolumeReportKey];
                struwalkerEntity.SetAttribute<Volume>(VolumeAttributeKey, (Volume)(mModifyWeights ? (raw - cutoutVolume) : raw));
            }

            double material_densityKgM = 0;
            if (hasDoubleReports) {
                // Plate density is preferred over profile density. With neither, density stays 0,
                // which disables the weight adjustments, yet the 0 is still stored.
                if (doubleReportProperties.ContainsKey(TeklaAttributes.PlateDensity)) {
                    material_densityKgM = (double)doubleReportProperties[TeklaAttributes.PlateDensity];
                }
                else if (doubleReportProperties.ContainsKey(TeklaAttributes.ProfileDensity)) {
                    material_densityKgM = (double)doubleReportProperties[TeklaAttributes.ProfileDensity];
                }

                struwalkerEntity.SetAttribute<double>(DensityAttributeKey, material_densityKgM);
            }
            // Divides the cutout volume by 1e9 to match the per-cubic-metre density. For example
            // 2,000,000 becomes 0.002, and with density 8000 the weights lose 16.
            double holeVolumeM3 = cutoutVolume / 1e+9;

            // Weight
            if (hasDoubleReports && doubleReportProperties.ContainsKey(TeklaAttributes.WeightReportKey)) {
                // Weight is reduced by holes only for "B" profile types; other parts keep the
                // reported weight.
                if (hasStringReports && objectStringReportProperties.ContainsKey(TeklaAttributes.ProfileType) && objectStringReportProperties[TeklaAttributes.ProfileType].ToString() == "B") {
                    double raw_weight = (double)doubleReportProperties[TeklaAttributes.WeightReportKey];
                    if (material_densityKgM > 0 && mModifyWeights) {
                        raw_weight -= material_densityKgM * holeVolumeM3;
                    }
                    struwalkerEntity.SetAttribute<Mass>(WeightAttributeKey, (Mass)(raw_weight));
                }
                else {
                    struwalkerEntity.SetAttribute<Mass>(WeightAttributeKey, (Mass)(double)doubleReportProperties[TeklaAttributes.WeightReportKey]);
                }
            }

            // Net Weight
            if (hasDoubleReports && doubleReportProperties.ContainsKey(TeklaAttributes.NetWeightReportKey)) {
                double raw_weight = (double)doubleReportProperties[TeklaAttributes.NetWeightReportKey];
                // Unlike the weight above, net weight is reduced for every profile type when
                // density is positive and mModifyWeights is on.
                if (material_densityKgM > 0 && mModifyWeights) {
                    raw_weight -= material_densityKgM * holeVolumeM3;
                }
                struwalkerEntity.SetAttribute<Mass>(NetWeightAttributeKey, (Mass)raw_weight);
            }

            // Gross Weight
            if (hasDoubleReports && doubleReportProperties.ContainsKey(TeklaAttributes.GrossWeightReportKey)) {
                struwalkerEntity.SetAttribute<Mass>(GrossWeightAttributeKey, (Mass)(double)doubleReportProperties[TeklaAttributes.GrossWeightReportKey]);
            }

            // Centre of Gravity
            if (hasDoubleReports && doubleReportProperties.ContainsKey(TeklaAttributes.CogXReportKey) && doubleReportProperties.ContainsKey(TeklaAttributes.CogYReportKey) && doubleReportProperties.ContainsKey(TeklaAttributes.CogZReportKey)) {
                double x = (double)doubleReportProperties[TeklaAttributes.CogXReportKey];
                double y = (double)doubleReportProperties[TeklaAttributes.CogYReportKey];
                double z = (double)doubleReportProperties[TeklaAttributes.CogZReportKey];
                struwalkerEntity.SetAttribute<Vector3>(CentreOfGravityAttributeKey, new Vector3(x, y, z));
            }

            Phase phase;
            // Phase number and name are set through the Attributes indexer, using the model's
            // attribute definitions looked up by name.
            if (teklaPart.GetPhase(out phase)) {
                struwalkerEntity.Attributes[struwalkerEntity.ParentModel.GetAttributeDefinitionByName(PhaseNumberAttributeKey)] = phase.PhaseNumber;
                struwalkerEntity.Attributes[struwalkerEntity.ParentModel.GetAttributeDefinitionByName(PhaseNameAttributeKey)] = phase.PhaseName;
            }

            // The first and last points of the centre line are used as its start and end points.
            var centerLine = teklaPart.GetCenterLine(false);
            // The centre line is read in model coordinates (no local transform), and only its two
            // ends are kept.
            var clStartPoint = (Point)centerLine[0];
            var clEndPoint = (Point)centerLine[centerLine.Count - 1];
            struwalkerEntity.SetAttribute<Vector3>(CenterLineStartPointAttributeKey, new Vector3(clStartPoint.X, clStartPoint.Y, clStartPoint.Z));
            struwalkerEntity.SetAttribute<Vector3>(CenterLineEndPointAttributeKey, new Vector3(clEndPoint.X, clEndPoint.Y, clEndPoint.Z));

            // Only beams have start and end points and their offsets; other parts get just the
            // centre line ends.
            if (teklaPart is Beam) {
                var beamPart = teklaPart as Beam;
                struwalkerEntity.SetAttribute<Vector3>(StartPointAttributeKey, new Vector3(beamPart.StartPoint.X, beamPart.StartPoint.Y, beamPart.StartPoint.Z));
                struwalkerEntity.SetAttribute<Vector3>(EndPointAttributeKey, new Vector3(beamPart.EndPoint.X, beamPart.EndPoint.Y, beamPart.EndPoint.Z));
                struwalkerEntity.SetAttribute<Vector3>(StartOffsetAttributeKey, new Vector3(beamPart.StartPointOffset.Dx, beamPart.StartPointOffset.Dy, beamPart.StartPointOffset.Dz));
                struwalkerEntity.SetAttribute<Vector3>(EndOffsetAttributeKey, new Vector3(beamPart.EndPointOffset.Dx, beamPart.EndPointOffset.Dy, beamPart.EndPointOffset.Dz));
            }

            // Depth, plane and rotation enums are stored as their names, and their offsets as
            // plain doubles.
            struwalkerEntity.SetAttribute<string>(DepthAttributeKey, teklaPart.Position.Depth.ToString());
            struwalkerEntity.SetAttribute<double>(DepthOffsetAttributeKey, teklaPart.Position.DepthOffset);

            struwalkerEntity.SetAttribute<string>(PlaneAttributeKey, teklaPart.Position.Plane.ToString());
            struwalkerEntity.SetAttribute<double>(PlaneOffsetAttributeKey, teklaPart.Position.PlaneOffset);

            struwalkerEntity.SetAttribute<string>(RotationAttributeKey, teklaPart.Position.Rotation.ToString());
            struwalkerEntity.SetAttribute<double>(RotationOffsetAttributeKey, teklaPart.Position.RotationOffset);

            // Parts with no assembly take lot number and name from their own reports, storing the
            // raw report objects. Otherwise the values are copied from the assembly's attributes,
            // so every part of an assembly carries the assembly's lot.
            if (struwalkerAssembly == null) {
                if (hasIntegerReports && integerReportProperties.ContainsKey(TeklaAttributes.LotNumberReportKey)) {
                    struwalkerEntity.Attributes[struwalkerEntity.ParentModel.GetAttributeDefinitionByName(LotNumberAttributeKey)] = integerReportProperties[TeklaAttributes.LotNumberReportKey];
                }
                if (hasStringReports && objectStringReportProperties.ContainsKey(TeklaAttributes.LotNameReportKey)) {
                    struwalkerEntity.Attributes[struwalkerEntity.ParentModel.GetAttributeDefinitionByName(LotNameAttributeKey)] = objectStringReportProperties[TeklaAttributes.LotNameReportKey];
                }
            }
            else {
                int lotnumber = 0;
                if (struwalkerAssembly.GetAttribute<int>(struwalkerAssembly.ParentModel.GetAttributeDefinitionByName(LotNumberAttributeKey), ref lotnumber)) {
                    struwalkerEntity.Attributes[struwalkerAssembly.ParentModel.GetAttributeDefinitionByName(LotNumberAttributeKey)] = lotnumber;
                }
                string lotname = null;
                if (struwalkerAssembly.GetAttribute<string>(struwalkerAssembly.ParentModel.GetAttributeDefinitionByName(LotNameAttributeKey), ref lotname)) {
                    struwalkerEntity.Attributes[struwalkerAssembly.ParentModel.GetAttributeDefinitionByName(LotNameAttributeKey)] = lotname;
                }
            }

            // Revision number and revision text are stored as the raw report objects through
            // SetAttribute of object.
            if (hasIntegerReports && integerReportProperties.ContainsKey(TeklaAttributes.DrawingRevisionNumberReportKey)) {
                struwalkerEntity.SetAttribute<object>(DrawingRevisionNumberAttributeKey, integerReportProperties[TeklaAttributes.DrawingRevisionNumberReportKey]);
            }
            if (hasStringReports && objectStringReportProperties.ContainsKey(TeklaAttributes.DrawingRevisionReportKey)) {
                struwalkerEntity.SetAttribute<object>(DrawingRevisionAttributeKey, objectStringReportProperties[TeklaAttributes.DrawingRevisionReportKey]);
            }
            if (hasIntegerReports && integerReportProperties.ContainsKey(TeklaAttributes.DrawingRevisionDateReportKey)) {
                // Each drawing date is an integer count of seconds added to
                // UserAttributeLogic.UnixEpochTime, so 86400 gives one day after that epoch. The
                // unboxing cast requires the stored value to be an int.
                struwalkerEntity.SetAttribute<DateTime>(DrawingRevisionDateAttributeKey, UserAttributeLogic.UnixEpochTime.AddSeconds((int)integerReportProperties[TeklaAttributes.DrawingRevisionDateReportKey]));
            }
            if (hasIntegerReports && integerReportProperties.ContainsKey(TeklaAttributes.DrawingCreateDateReportKey)) {
                struwalkerEntity.SetAttribute<DateTime>(DrawingDateCreatedAttributeKey, UserAttributeLogic.UnixEpochTime.AddSeconds((int)integerReportProperties[TeklaAttributes.DrawingCreateDateReportKey]));
            }
            if (hasIntegerReports && integerReportProperties.ContainsKey(TeklaAttributes.DrawingModifyDateReportKey)) {
                struwalkerEntity.SetAttribute<DateTime>(DrawingDateModifiedAttributeKey, UserAttributeLogic.UnixEpochTime.AddSeconds((int)integerReportProperties[TeklaAttributes.DrawingModifyDateReportKey]));
            }
            if (hasIntegerReports && integerReportProperties.ContainsKey(TeklaAttributes.DrawingIssueDateReportKey)) {
                struwalkerEntity.SetAttribute<DateTime>(DrawingDateIssuedAttributeKey, UserAttributeLogic.UnixEpochTime.AddSeconds((int)integerReportProperties[TeklaAttributes.DrawingIssueDateReportKey]));
            }
        }

        /// <summary>
        /// Writes cross-section dimensions by profile shape, casting the profile to the matching
        /// class. Radii and slopes are stored as doubles and thicknesses as lengths; shapes without
        /// a case write nothing.
        /// </summary>
        private void ApplyProfileAttributes(Entity struwalkerEntity, Profile partProfile) {
            switch (partProfile.Shape) {
                case Profile.ShapeEnum.I: {
                        var iProfile = (IProfile)partProfile;
                        struwalkerEntity.SetAttribute<double>(ProfileFlangeSlopeAttributeKey, iProfile.FlangeSlope);
                        struwalkerEntity.SetAttribute<Length>(ProfileFlangeThicknessOneAttributeKey, (Length)iProfile.FlangeThickness);
                        struwalkerEntity.SetAttribute<double>(ProfileRoundingRadiusOneAttributeKey, iProfile.FilletRadius);
                        struwalkerEntity.SetAttribute<double>(ProfileRoundingRadiusTwoAttributeKey, iProfile.FlangeEdgeRadius);
                        struwalkerEntity.SetAttribute<Length>(ProfileWebThicknessAttributeKey, (Length)iProfile.WebThickness);
                        break;
                    }
                case Profile.ShapeEnum.Pipe: {
                        var pipeProfile = (CHSProfile)partProfile;
                        // The diameter is twice the outer radius, so a radius of 50 gives 100.
                        struwalkerEntity.SetAttribute<Length>(ProfileDiameterAttributeKey, (Length)(pipeProfile.OuterRadius * 2));
                        struwalkerEntity.SetAttribute<Length>(ProfileThicknessAttributeKey, (Length)pipeProfile.Thickness);
                        break;
                    }
                case Profile.ShapeEnum.Rhs: {
                        var rhsProfile = (RHSProfile)partProfile;
                        // For rectangular hollow sections, radius one is the inner fillet and
                        // radius two is the outer fillet.
                        struwalkerEntity.SetAttribute<double>(ProfileRoundingRadiusOneAttributeKey, rhsProfile.InnerFilletRadius);
                        struwalkerEntity.SetAttribute<double>(ProfileRoundingRadiusTwoAttributeKey, rhsProfile.OuterFilletRadius);
                        struwalkerEntity.SetAttribute<Length>(ProfileThicknessAttributeKey, (Length)rhsProfile.Thickness);
                        break;
                    }
                case Profile.ShapeEnum.L: {
                        var lProfile = (LProfile)partProfile;
                        struwalkerEntity.SetAttribute<double>(ProfileRoundingRadiusOneAttributeKey, lProfile.FilletRadius);
                        struwalkerEntity.SetAttribute<double>(ProfileRoundingRadiusTwoAttributeKey, lProfile.EdgeRadius);
                        // Angles have a single thickness, stored under the web-thickness key.
                        struwalkerEntity.SetAttribute<Length>(ProfileWebThicknessAttributeKey, (Length)lProfile.Thickness);
                        break;
                    }
                case Profile.ShapeEnum.T: {
                        var tProfile = (TProfile)partProfile;
                        struwalkerEntity.SetAttribute<double>(ProfileFlangeSlopeAttributeKey, tProfile.FlangeSlope);
                        struwalkerEntity.SetAttribute<Length>(ProfileFlangeThicknessOneAttributeKey, (Length)tProfile.FlangeThickness);
                        struwalkerEntity.SetAttribute<double>(ProfileRoundingRadiusOneAttributeKey, tProfile.FilletRadius);
                        struwalkerEntity.SetAttribute<double>(ProfileRoundingRadiusTwoAttributeKey, tProfile.FlangeEdgeRadius);
                        struwalkerEntity.SetAttribute<Length>(ProfileWebThicknessAttributeKey, (Length)tProfile.WebThickness);
                        break;
                    }
                case Profile.ShapeEnum.C: {
                        var cProfile = (UProfile)partProfile;
                        struwalkerEntity.SetAttribute<double>(ProfileFlangeSlopeAttributeKey, cProfile.FlangeSlope);
                        struwalkerEntity.SetAttribute<Length>(ProfileFlangeThicknessOneAttributeKey, (Length)cProfile.FlangeThickness);
                        struwalkerEntity.SetAttribute<double>(ProfileRoundingRadiusOneAttributeKey, cProfile.FilletRadius);
                        struwalkerEntity.SetAttribute<double>(ProfileRoundingRadiusTwoAttributeKey, cProfile.EdgeRadius);
                        struwalkerEntity.SetAttribute<Length>(ProfileWebThicknessAttributeKey, (Length)cProfile.WebThickness);
                        break;
                    }
                default:
                    break;
            }
        }

        #endregion Attributes
    }
}
