/*
 * Converts one Tekla weld into a StruWalker weld entity for the BIMReview export and adds it to
 * the model. ProcessWeld first resolves both connected parts through ProcessPart, then gathers
 * report properties, seam geometry and symbol data into a WeldInputData, choosing sides and size
 * definitions by the model's weld standard. Geometry comes either from a polygon weld's point list
 * or from the seam polygons of a plain weld, and that choice decides which creation overload runs.
 * The static Convert methods map Tekla enums onto StruWalker enums, turning unmatched values into
 * Undefined or None. A weld is exported only when both parts yield entities and creation returns a
 * non-null weld.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using AC.Applications.StruWalker.Controls;
using AC.Applications.StruWalker.Controls.Welding;
using AC.Shared.Geometry;
using AC.Shared.StruCad;
using AC.Shared.Utility;
using Identifier = Tekla.Structures.Identifier;
using ModelObject = Tekla.Structures.Model.ModelObject;
using Point = Tekla.Structures.Geometry3d.Point;
using Polygon = Tekla.Structures.Model.Polygon;
using Vector = Tekla.Structures.Geometry3d.Vector;
using Weld = AC.Applications.StruWalker.Controls.Welding.Weld;
using WeldGeometry = Tekla.Structures.Model.Welding.WeldGeometry;
using WeldSeamPositionEnum = Tekla.Structures.Model.Welding.WeldSeamPositionEnum;

namespace BIMReview
{
    ///<summary>
    ///BIMReview Exporter for Tekla Structures V2016i
    ///</summary>
    internal sealed partial class BIMReviewExport
    {
        /// <summary>
        /// Returns the new weld entity, or null when welds are excluded, when either connected part
        /// yields no entity, or when weld creation itself returns null. Both parts go through
        /// ProcessPart with true before the null check, so the main part is processed even if the
        /// secondary one then yields nothing.
        /// </summary>
        private Entity ProcessWeld(Tekla.Structures.Model.BaseWeld teklaWeld, StruWalkerModel struwalkerModel, Tekla.Structures.Model.Model teklaModel)
        {
            // Checked before any part is processed, so excluded welds cause no part export work
            // here.
            if (mExcludeWelds) return null;
            Entity ownerEntity = ProcessPart(teklaWeld.MainObject as Tekla.Structures.Model.Part, struwalkerModel, teklaModel, true);
            Entity secondaryEntity = ProcessPart(teklaWeld.SecondaryObject as Tekla.Structures.Model.Part, struwalkerModel, teklaModel, true);
            if (ownerEntity == null || secondaryEntity == null) return null;
            // The weld's local coordinate system is converted once here and reused both to move
            // seam polygon points into global space and as input to weld creation.
            var weldCoordinateSystem = ConvertCoordinateSystem(teklaWeld.GetCoordinateSystem());
            // One Hashtable is filled by both the double and the string report calls, so after the
            // second call it holds keys from both sets; each value is read only if its key is
            // present, leaving the defaults 0.0 and "" otherwise.
            Hashtable reportProperties = new Hashtable();
            double weldingLength = 0.0;
            teklaWeld.GetDoubleReportProperties(TeklaAttributes.WeldDoubleReportProperties, ref reportProperties);
            if (reportProperties.ContainsKey(TeklaAttributes.WeldLength1))
                weldingLength = (double)reportProperties[TeklaAttributes.WeldLength1];
            if (reportProperties.ContainsKey(TeklaAttributes.WeldLength2)) { double dummy = (double)reportProperties[TeklaAttributes.WeldLength2]; }
            string weldErrorList = "";
            teklaWeld.GetStringReportProperties(TeklaAttributes.WeldStringReportProperties, ref reportProperties);
            if (reportProperties.ContainsKey(TeklaAttributes.WeldErrorList))
                weldErrorList = (string)reportProperties[TeklaAttributes.WeldErrorList];

            // Stays null unless the weld is a polygon weld; a null here later selects the creation
            // call driven by the above and below seam line lists instead of a single point chain.
            Vector3[] linePoints = null;
            List<Vector3[]> fieldWeldAboveLines = new List<Vector3[]>();
            List<Vector3[]> fieldWeldBelowLines = new List<Vector3[]>();
            if (teklaWeld is Tekla.Structures.Model.PolygonWeld)
            {
                // Polygon weld points go through ConvertPosition only, with no local-to-global
                // step, unlike the seam polygons of a plain weld below.
                Tekla.Structures.Model.PolygonWeld polygonWeld = teklaWeld as Tekla.Structures.Model.PolygonWeld;
                linePoints = new Vector3[polygonWeld.Polygon.Points.Count];
                for (int i = 0; i < polygonWeld.Polygon.Points.Count; ++i)
                {
                    linePoints[i] = ConvertPosition(polygonWeld.Polygon.Points[i] as Point);
                    if (i > 0) weldingLength += (linePoints[i] - linePoints[i - 1]).Length();
                }
            }
            else if (teklaWeld is Tekla.Structures.Model.LogicalWeld)
            {
            }
            else if (teklaWeld is Tekla.Structures.Model.Weld)
            {
                // Each weld geometry can carry several polygons; each polygon becomes one chain of
                // global points and is kept only if the seam side it belongs to has a weld type,
                // so seams on a side without a type are dropped.
                var weldGeometries = teklaWeld.GetWeldGeometries();
                foreach (WeldGeometry weldGeometry in weldGeometries)
                {
                    foreach (Polygon polygon in weldGeometry.Polygons)
                    {
                        Vector3[] weldPolygon = new Vector3[polygon.Points.Count];
                        for (int i = 0; i < polygon.Points.Count; ++i)
                        {
                            Vector3 localPosition = ConvertPosition(polygon.Points[i] as Point);
                            weldPolygon[i] = weldCoordinateSystem.PositionLocalToGlobal(localPosition);
                        }

                        // Under ISO a Top seam pairs with TypeAbove and a Bottom seam with
                        // TypeBelow; under any other standard the pairing is swapped. For example,
                        // a weld with only TypeAbove set keeps its Top seams as above lines under
                        // ISO, but otherwise keeps only its Bottom seams, as below lines. Seams
                        // with any other position are ignored.
                        if (struwalkerModel.WeldStandard == Weld.WeldStandard.ISO)
                        {
                            if (weldGeometry.Position == WeldSeamPositionEnum.Top && teklaWeld.TypeAbove != Tekla.Structures.Model.BaseWeld.WeldTypeEnum.WELD_TYPE_NONE)
                                fieldWeldAboveLines.Add(weldPolygon);
                            else if (weldGeometry.Position == WeldSeamPositionEnum.Bottom && teklaWeld.TypeBelow != Tekla.Structures.Model.BaseWeld.WeldTypeEnum.WELD_TYPE_NONE)
                                fieldWeldBelowLines.Add(weldPolygon);
                        }
                        else
                        {
                            if (weldGeometry.Position == WeldSeamPositionEnum.Top && teklaWeld.TypeBelow != Tekla.Structures.Model.BaseWeld.WeldTypeEnum.WELD_TYPE_NONE)
                                fieldWeldAboveLines.Add(weldPolygon);
                            else if (weldGeometry.Position == WeldSeamPositionEnum.Bottom && teklaWeld.TypeAbove != Tekla.Structures.Model.BaseWeld.WeldTypeEnum.WELD_TYPE_NONE)
                                fieldWeldBelowLines.Add(weldPolygon);
                        }
                    }
                }
            }

            // Built field by field from the Tekla weld; the above and below parameter blocks are
            // read separately, and a few values are merged across the two sides further down.
            WeldInputData weldInputData = new WeldInputData();
            weldInputData.Around = teklaWeld.AroundWeld;
            // Sides is always set to both, whatever the Tekla weld holds.
            weldInputData.Sides = WeldInputData.SidesEnum.SidesBoth;
            weldInputData.ReferenceText = teklaWeld.ReferenceText;
            weldInputData.Standard = teklaWeld.Standard;
            weldInputData.ElectrodeClassification = ConvertWeldElectrodeClassification(teklaWeld.ElectrodeClassification);
            weldInputData.ElectrodeCoefficient = teklaWeld.ElectrodeCoefficient;
            weldInputData.ElectrodeStrength = teklaWeld.ElectrodeStrength;
            weldInputData.NDTInspection = ConvertWeldNDTInspection(teklaWeld.NDTInspection);
            weldInputData.ShopWeld = teklaWeld.ShopWeld;
            weldInputData.Above.WeldType = ConvertWeldType(teklaWeld.TypeAbove);
            weldInputData.Above.Size = (Length)teklaWeld.SizeAbove;
            weldInputData.Above.GrooveAngle = teklaWeld.AngleAbove;
            weldInputData.Above.Contour = ConvertWeldContour(teklaWeld.ContourAbove);
            weldInputData.Above.EffectiveThroat = (Length)teklaWeld.EffectiveThroatAbove;
            // Only fillet welds get a size definition. Under AWS the default is Leg, switched to
            // Throat by an "a" or "s" prefix; under ISO the default is Throat, switched to Leg by
            // a "z" prefix. Under any other standard SizeDefinition keeps whatever WeldParameters
            // starts with.
            if (weldInputData.Above.WeldType == Weld.WeldTypeEnum.Fillet)
            {
                if (struwalkerModel.WeldStandard == Weld.WeldStandard.AWS)
                {
                    weldInputData.Above.SizeDefinition = Weld.WeldSizeDefinitionEnum.Leg;
                    if (teklaWeld.PrefixAboveLine == "a" || teklaWeld.PrefixAboveLine == "s")
                        weldInputData.Above.SizeDefinition = Weld.WeldSizeDefinitionEnum.Throat;
                }
                else if (struwalkerModel.WeldStandard == Weld.WeldStandard.ISO)
                {
                    weldInputData.Above.SizeDefinition = Weld.WeldSizeDefinitionEnum.Throat;
                    if (teklaWeld.PrefixAboveLine == "z")
                        weldInputData.Above.SizeDefinition = Weld.WeldSizeDefinitionEnum.Leg;
                }
            }
            weldInputData.Below.WeldType = ConvertWeldType(teklaWeld.TypeBelow);
            weldInputData.Below.Size = (Length)teklaWeld.SizeBelow;
            weldInputData.Below.GrooveAngle = teklaWeld.AngleBelow;
            weldInputData.Below.Contour = ConvertWeldContour(teklaWeld.ContourBelow);
            weldInputData.Below.EffectiveThroat = (Length)teklaWeld.EffectiveThroatBelow;
            // Same size-definition rule as for the above side, read from PrefixBelowLine instead.
            if (weldInputData.Below.WeldType == Weld.WeldTypeEnum.Fillet)
            {
                if (struwalkerModel.WeldStandard == Weld.WeldStandard.AWS)
                {
                    weldInputData.Below.SizeDefinition = Weld.WeldSizeDefinitionEnum.Leg;
                    if (teklaWeld.PrefixBelowLine == "a" || teklaWeld.PrefixBelowLine == "s")
                        weldInputData.Below.SizeDefinition = Weld.WeldSizeDefinitionEnum.Throat;
                }
                else if (struwalkerModel.WeldStandard == Weld.WeldStandard.ISO)
                {
                    weldInputData.Below.SizeDefinition = Weld.WeldSizeDefinitionEnum.Throat;
                    if (teklaWeld.PrefixBelowLine == "z")
                        weldInputData.Below.SizeDefinition = Weld.WeldSizeDefinitionEnum.Leg;
                }
            }
            // Only one finish is kept for the whole weld: the above finish wins whenever it is
            // set, the below finish is used only otherwise, and with neither set Finish keeps its
            // default.
            if (teklaWeld.FinishAbove != Tekla.Structures.Model.BaseWeld.WeldFinishEnum.WELD_FINISH_NONE)
                weldInputData.Finish = ConvertWeldFinish(teklaWeld.FinishAbove);
            else if (teklaWeld.FinishBelow != Tekla.Structures.Model.BaseWeld.WeldFinishEnum.WELD_FINISH_NONE)
                weldInputData.Finish = ConvertWeldFinish(teklaWeld.FinishBelow);
            // Root face and root opening are single values for the whole weld, so the larger of
            // the two sides is kept; root openings of 2 above and 3 below give 3.
            weldInputData.RootFace = (Length)Math.Max(teklaWeld.RootFaceAbove, teklaWeld.RootFaceBelow);
            weldInputData.RootOpening = (Length)Math.Max(teklaWeld.RootOpeningAbove, teklaWeld.RootOpeningBelow);
            // Tekla holds one process type per weld, so both sides get the same converted process.
            weldInputData.Above.WeldProcess = ConvertWeldProcess(teklaWeld.ProcessType);
            weldInputData.Below.WeldProcess = weldInputData.Above.WeldProcess;
            // Stitch data is filled only for non-continuous welds; for a continuous weld Stitch
            // and its lengths keep their defaults.
            if (teklaWeld.IntermittentType != Tekla.Structures.Model.BaseWeld.WeldIntermittentTypeEnum.CONTINUOUS)
            {
                // A side counts as stitched only when both its pitch and its length are positive;
                // a zero or negative value on either leaves the side unstitched and its stitch
                // length and pitch unset.
                weldInputData.Above.Stitch = (teklaWeld.PitchAbove > 0 && teklaWeld.LengthAbove > 0);
                if (weldInputData.Above.Stitch)
                {
                    weldInputData.Above.StitchLength = (Length)teklaWeld.LengthAbove;
                    weldInputData.Above.StitchPitch = (Length)teklaWeld.PitchAbove;
                }
                weldInputData.Below.Stitch = (teklaWeld.PitchBelow > 0 && teklaWeld.LengthBelow > 0);
                if (weldInputData.Below.Stitch)
                {
                    weldInputData.Below.StitchLength = (Length)teklaWeld.LengthBelow;
                    weldInputData.Below.StitchPitch = (Length)teklaWeld.PitchBelow;
                }
                // Staggered welds get an offset on one side only: the above side under AWS, the
                // below side under ISO, and only when that side is stitched. Under any other
                // standard no offset is set.
                if (teklaWeld.IntermittentType == Tekla.Structures.Model.BaseWeld.WeldIntermittentTypeEnum.STAGGERED_INTERMITTENT)
                {
                    if (struwalkerModel.WeldStandard == Weld.WeldStandard.AWS && weldInputData.Above.Stitch)
                    {
                        // With length 100 and pitch 150, 2 × 100 = 200 exceeds 150, so the offset
                        // is −75; with length 50 and pitch 150, 100 does not exceed 150, so it is
                        // +75.
                        if ((2 * (double)weldInputData.Above.StitchLength) > (double)weldInputData.Above.StitchPitch)
                            weldInputData.Above.StitchOffset = (Length)(-0.5 * (double)weldInputData.Above.StitchPitch);
                        else
                            weldInputData.Above.StitchOffset = (Length)(0.5 * (double)weldInputData.Above.StitchPitch);
                    }
                    else if (struwalkerModel.WeldStandard == Weld.WeldStandard.ISO && weldInputData.Below.Stitch)
                    {
                        // Uses half of pitch plus length: with length 50 and pitch 100 the offset
                        // is +75; with length 120 and pitch 100 the length exceeds the pitch and
                        // the offset becomes −110.
                        if ((double)weldInputData.Below.StitchLength > (double)weldInputData.Below.StitchPitch)
                            weldInputData.Below.StitchOffset = (Length)(-0.5 * ((double)weldInputData.Below.StitchPitch + (double)weldInputData.Below.StitchLength));
                        else
                            weldInputData.Below.StitchOffset = (Length)(0.5 * ((double)weldInputData.Below.StitchPitch + (double)weldInputData.Below.StitchLength));
                    }
                }
            }

            // These four values and the solid are bundled into SupplementalWeldDataTekla, which
            // reaches only the export creation calls, not the older CreateWeld overloads.
            Weld.SupplementalWeldDataTekla.WeldTypeEnum supplementalWeldType = Weld.SupplementalWeldDataTekla.WeldTypeEnum.WeldTypeUndefined;
            Weld.SupplementalWeldDataTekla.WeldPlacementTypeEnum supplementalWeldPlacementType = Weld.SupplementalWeldDataTekla.WeldPlacementTypeEnum.WeldPlacementTypeUndefined;
            Weld.SupplementalWeldDataTekla.WeldPreparationTypeEnum supplementalWeldPreparationType = Weld.SupplementalWeldDataTekla.WeldPreparationTypeEnum.WeldPreparationTypeUndefined;
            bool supplementalWeldConnectAssembly = false;

            // The first matching check wins, in the order polygon weld, logical weld, plain weld;
            // any other weld class stays Undefined.
            if (teklaWeld is Tekla.Structures.Model.PolygonWeld)
            {
                supplementalWeldType = Weld.SupplementalWeldDataTekla.WeldTypeEnum.WeldTypePolygonWeld;
            }
            else if (teklaWeld is Tekla.Structures.Model.LogicalWeld)
            {
                supplementalWeldType = Weld.SupplementalWeldDataTekla.WeldTypeEnum.WeldTypeLogicalWeld;
            }
            else if (teklaWeld is Tekla.Structures.Model.Weld)
            {
                supplementalWeldType = Weld.SupplementalWeldDataTekla.WeldTypeEnum.WeldTypeWeld;
            }
            else
                supplementalWeldType = Weld.SupplementalWeldDataTekla.WeldTypeEnum.WeldTypeUndefined;

            // The three listed Tekla placements map one to one; any other value becomes Undefined.
            switch (teklaWeld.Placement)
            {
                case Tekla.Structures.Model.BaseWeld.WeldPlacementTypeEnum.PLACEMENT_AUTO:
                    supplementalWeldPlacementType = Weld.SupplementalWeldDataTekla.WeldPlacementTypeEnum.WeldPlacementWorkPoint;
                    break;
                case Tekla.Structures.Model.BaseWeld.WeldPlacementTypeEnum.PLACEMENT_MAIN:
                    supplementalWeldPlacementType = Weld.SupplementalWeldDataTekla.WeldPlacementTypeEnum.WeldPlacementWeldShrink;
                    break;
                case Tekla.Structures.Model.BaseWeld.WeldPlacementTypeEnum.PLACEMENT_SECONDARY:
                    supplementalWeldPlacementType = Weld.SupplementalWeldDataTekla.WeldPlacementTypeEnum.WeldPlacementWorkingPlane;
                    break;
                default:
                    supplementalWeldPlacementType = Weld.SupplementalWeldDataTekla.WeldPlacementTypeEnum.WeldPlacementTypeUndefined;
                    break;
            }

            // The four listed Tekla preparations map one to one; any other value becomes
            // Undefined.
            switch (teklaWeld.Preparation)
            {
                case Tekla.Structures.Model.BaseWeld.WeldPreparationTypeEnum.PREPARATION_NONE:
                    supplementalWeldPreparationType = Weld.SupplementalWeldDataTekla.WeldPreparationTypeEnum.WeldPreparationNone;
                    break;
                case Tekla.Structures.Model.BaseWeld.WeldPreparationTypeEnum.PREPARATION_AUTO:
                    supplementalWeldPreparationType = Weld.SupplementalWeldDataTekla.WeldPreparationTypeEnum.WeldPreparationType1;
                    break;
                case Tekla.Structures.Model.BaseWeld.WeldPreparationTypeEnum.PREPARATION_MAIN:
                    supplementalWeldPreparationType = Weld.SupplementalWeldDataTekla.WeldPreparationTypeEnum.WeldPreparationType2;
                    break;
                case Tekla.Structures.Model.BaseWeld.WeldPreparationTypeEnum.PREPARATION_SECONDARY:
                    supplementalWeldPreparationType = Weld.SupplementalWeldDataTekla.WeldPreparationTypeEnum.WeldPreparationType3;
                    break;
                default:
                    supplementalWeldPreparationType = Weld.SupplementalWeldDataTekla.WeldPreparationTypeEnum.WeldPreparationTypeUndefined;
                    break;
            }

            supplementalWeldConnectAssembly = teklaWeld.ConnectAssemblies;

            // The weld solid is extracted before creation and stored in the supplemental data; it
            // is cleared only once creation has returned a weld.
            AC.Shared.Geometry.SolidModel.BrepSolid solid = ExtractSolid(teklaWeld.GetSolid());

            Weld.SupplementalWeldDataTekla supplementalWeldDataTekla = new Weld.SupplementalWeldDataTekla(
                supplementalWeldType,
                supplementalWeldConnectAssembly,
                supplementalWeldPlacementType,
                supplementalWeldPreparationType,
                solid);

            Weld exportedWeld = null;

            // A static flag on Weld selects between the export creation call and the older
            // CreateWeld overloads; only the export call receives the error list and the
            // supplemental data.
            if (Weld.ms_ExportUsingNewWeldCalculator)
            {
                // Leg orientations are left null and the same null is passed for both sides.
                List<WeldLegOrientation?[]> weldLegOrientations = null;

                // Plain and logical welds arrive here with their collected seam lists; a logical
                // weld collects no seams in this method, so both of its lists are empty.
                if (linePoints == null)
                {
                    exportedWeld = Weld.CreateWeldForExport(struwalkerModel, ownerEntity, secondaryEntity, weldCoordinateSystem, weldInputData, fieldWeldAboveLines, fieldWeldBelowLines, weldLegOrientations, weldLegOrientations, weldErrorList, supplementalWeldDataTekla);
                }
                else
                {
                    // A polygon weld has a single point chain that must be assigned to one side.
                    // The deciding side is Above under ISO and Below otherwise, the same swap as
                    // in the seam pairing for plain welds.
                    WeldParameters calcWeldParameters = struwalkerModel.WeldStandard == Weld.WeldStandard.ISO ? weldInputData.Above : weldInputData.Below;
                    WeldParameters refWeldParameters = struwalkerModel.WeldStandard == Weld.WeldStandard.ISO ? weldInputData.Below : weldInputData.Above;

                    bool calcTypeNone = (calcWeldParameters == null || calcWeldParameters.WeldType == Weld.WeldTypeEnum.None);
                    bool refTypeNone;
                    if (refWeldParameters != null)
                        refTypeNone = (refWeldParameters.WeldType == Weld.WeldTypeEnum.None);
                    else
                        refTypeNone = true;

                    List<Vector3[]> aboveLines = null;
                    List<Vector3[]> belowLines = null;
                    // If the deciding side is null or has no weld type the chain goes into the
                    // below list, otherwise into the above list; the other list is passed empty,
                    // never null.
                    if (calcTypeNone)
                    {
                        aboveLines = new List<Vector3[]>();
                        belowLines = new List<Vector3[]> { linePoints };
                    }
                    else
                    {
                        aboveLines = new List<Vector3[]> { linePoints };
                        belowLines = new List<Vector3[]>();

                    }

                    exportedWeld = Weld.CreateWeldForExport(struwalkerModel, ownerEntity, secondaryEntity, weldCoordinateSystem, weldInputData, aboveLines, belowLines, weldLegOrientations, weldLegOrientations, weldErrorList, supplementalWeldDataTekla);
                }
            }
            else
            {
                // The older path splits the same way: seam lists for plain and logical welds, the
                // raw polygon chain with false for polygon welds.
                if (linePoints == null)
                {
                    exportedWeld = Weld.CreateWeld(struwalkerModel, ownerEntity, secondaryEntity, weldCoordinateSystem, weldInputData, fieldWeldAboveLines, fieldWeldBelowLines);
                }
                else
                {
                    exportedWeld = Weld.CreateWeld(struwalkerModel, ownerEntity, secondaryEntity, weldCoordinateSystem, weldInputData, linePoints, false);
                }
            }

            if (exportedWeld != null)
            {
                // The solid is dropped from the supplemental data once a weld exists.
                supplementalWeldDataTekla.ClearSolid();

                // Every exported weld is drawn in magenta and marked as an as-drawn weld.
                exportedWeld.DisplayColor = System.Drawing.Color.Magenta;
                exportedWeld.SetHistory(Weld.WeldHistoryEnum.AsDrawnWeld, false);
                // The Tekla GUID serves as both the unique-identifier attribute and the instance
                // ID, while the numeric ID goes into its own attribute; name and element type are
                // fixed strings for every weld.
                exportedWeld.SetAttribute(UniqueIdentifierAttributeKey, teklaWeld.Identifier.GUID.ToString());
                exportedWeld.SetAttribute(IdentifierAttributeKey, teklaWeld.Identifier.ID);
                exportedWeld.SetAttribute(NameAttributeKey, "WELD");
                exportedWeld.SetAttribute(ElementTypeAttributeKey, "IfcFastener");
                exportedWeld.SetInstanceID(teklaWeld.Identifier.GUID.ToString());
                // The weld is registered in the model first, then linked to the owner part as its
                // parent, and also added to the owner's assembly when that part has one.
                struwalkerModel.AddEntity(exportedWeld);
                exportedWeld.ParentEntity = ownerEntity;
                if (ownerEntity.ParentAssembly != null) ownerEntity.ParentAssembly.AddEntity(exportedWeld);
            }

            return exportedWeld;
        }

        /// <summary>
        /// Maps the six listed Tekla process types; every other value becomes Undefined.
        /// </summary>
        private static Weld.WeldProcessEnum ConvertWeldProcess(Tekla.Structures.Model.BaseWeld.WeldProcessTypeEnum teklaWeldProcess)
        {
            switch (teklaWeldProcess)
            {
                case Tekla.Structures.Model.BaseWeld.WeldProcessTypeEnum.WELD_PROCESS_EGW: return Weld.WeldProcessEnum.ElectroGas;
                case Tekla.Structures.Model.BaseWeld.WeldProcessTypeEnum.WELD_PROCESS_ESW: return Weld.WeldProcessEnum.ElectroSlag;
                case Tekla.Structures.Model.BaseWeld.WeldProcessTypeEnum.WELD_PROCESS_FCAW: return Weld.WeldProcessEnum.FluxCoreArc;
                case Tekla.Structures.Model.BaseWeld.WeldProcessTypeEnum.WELD_PROCESS_GMAW: return Weld.WeldProcessEnum.GasMetalArc;
                case Tekla.Structures.Model.BaseWeld.WeldProcessTypeEnum.WELD_PROCESS_SAW: return Weld.WeldProcessEnum.SubmergedArc;
                case Tekla.Structures.Model.BaseWeld.WeldProcessTypeEnum.WELD_PROCESS_SMAW: return Weld.WeldProcessEnum.ShieldedMetalArc;
                default: return Weld.WeldProcessEnum.Undefined;
            }
        }

        /// <summary>
        /// Inspection levels A to E map in order to 100 percent and two-way to five-way random;
        /// anything else becomes Undefined.
        /// </summary>
        private static Weld.WeldNDTInspectionEnum ConvertWeldNDTInspection(Tekla.Structures.Model.BaseWeld.WeldNDTInspectionEnum teklaWeldNDTInspection)
        {
            switch (teklaWeldNDTInspection)
            {
                case Tekla.Structures.Model.BaseWeld.WeldNDTInspectionEnum.WELD_NDT_INSPECTION_A: return Weld.WeldNDTInspectionEnum.Percent100;
                case Tekla.Structures.Model.BaseWeld.WeldNDTInspectionEnum.WELD_NDT_INSPECTION_B: return Weld.WeldNDTInspectionEnum.TwoWayRandom;
                case Tekla.Structures.Model.BaseWeld.WeldNDTInspectionEnum.WELD_NDT_INSPECTION_C: return Weld.WeldNDTInspectionEnum.ThreeWayRandom;
                case Tekla.Structures.Model.BaseWeld.WeldNDTInspectionEnum.WELD_NDT_INSPECTION_D: return Weld.WeldNDTInspectionEnum.FourWayRandom;
                case Tekla.Structures.Model.BaseWeld.WeldNDTInspectionEnum.WELD_NDT_INSPECTION_E: return Weld.WeldNDTInspectionEnum.FiveWayRandom;
                default: return Weld.WeldNDTInspectionEnum.Undefined;
            }
        }

        /// <summary>
        /// E80 and E8018 both map to E8018C3, so the result cannot be mapped back to a single Tekla
        /// code; unlisted codes become Undefined.
        /// </summary>
        private static Weld.WeldElectrodeClassificationEnum ConvertWeldElectrodeClassification(Tekla.Structures.Model.BaseWeld.WeldElectrodeClassificationEnum teklaWeldElectrodeClassification)
        {
            switch (teklaWeldElectrodeClassification)
            {
                case Tekla.Structures.Model.BaseWeld.WeldElectrodeClassificationEnum.WELD_ELECTRODE_E60XX: return Weld.WeldElectrodeClassificationEnum.E60XX;
                case Tekla.Structures.Model.BaseWeld.WeldElectrodeClassificationEnum.WELD_ELECTRODE_E70XX: return Weld.WeldElectrodeClassificationEnum.E70XX;
                case Tekla.Structures.Model.BaseWeld.WeldElectrodeClassificationEnum.WELD_ELECTRODE_E80: return Weld.WeldElectrodeClassificationEnum.E8018C3;
                case Tekla.Structures.Model.BaseWeld.WeldElectrodeClassificationEnum.WELD_ELECTRODE_E8018: return Weld.WeldElectrodeClassificationEnum.E8018C3;
                case Tekla.Structures.Model.BaseWeld.WeldElectrodeClassificationEnum.WELD_ELECTRODE_E90: return Weld.WeldElectrodeClassificationEnum.E90XX;
                case Tekla.Structures.Model.BaseWeld.WeldElectrodeClassificationEnum.WELD_ELECTRODE_E9018: return Weld.WeldElectrodeClassificationEnum.E9018M;
                case Tekla.Structures.Model.BaseWeld.WeldElectrodeClassificationEnum.WELD_ELECTRODE_E100: return Weld.WeldElectrodeClassificationEnum.E10013;
                default: return Weld.WeldElectrodeClassificationEnum.Undefined;
            }
        }

        /// <summary>
        /// Unlisted Tekla types fall back to None, the same as WELD_TYPE_NONE, so an unmapped type
        /// makes that side count as having no weld in the fillet checks and in the side choice for
        /// polygon welds.
        /// </summary>
        private static Weld.WeldTypeEnum ConvertWeldType(Tekla.Structures.Model.BaseWeld.WeldTypeEnum teklaWeldType)
        {
            switch (teklaWeldType)
            {
                case Tekla.Structures.Model.BaseWeld.WeldTypeEnum.WELD_TYPE_NONE: return Weld.WeldTypeEnum.None;
                case Tekla.Structures.Model.BaseWeld.WeldTypeEnum.WELD_TYPE_EDGE_FLANGE: return Weld.WeldTypeEnum.EdgeFlange;
                case Tekla.Structures.Model.BaseWeld.WeldTypeEnum.WELD_TYPE_SQUARE_GROOVE_SQUARE_BUTT: return Weld.WeldTypeEnum.SquareGroove;
                case Tekla.Structures.Model.BaseWeld.WeldTypeEnum.WELD_TYPE_BEVEL_GROOVE_SINGLE_V_BUTT: return Weld.WeldTypeEnum.VGroove;
                case Tekla.Structures.Model.BaseWeld.WeldTypeEnum.WELD_TYPE_BEVEL_GROOVE_SINGLE_BEVEL_BUTT: return Weld.WeldTypeEnum.BevelGroove;
                case Tekla.Structures.Model.BaseWeld.WeldTypeEnum.WELD_TYPE_SINGLE_V_BUTT_WITH_BROAD_ROOT_FACE: return Weld.WeldTypeEnum.VGrooveBroadRootFace;
                case Tekla.Structures.Model.BaseWeld.WeldTypeEnum.WELD_TYPE_SINGLE_BEVEL_BUTT_WITH_BROAD_ROOT_FACE: return Weld.WeldTypeEnum.BevelGrooveBroadRootFace;
                case Tekla.Structures.Model.BaseWeld.WeldTypeEnum.WELD_TYPE_U_GROOVE_SINGLE_U_BUTT: return Weld.WeldTypeEnum.UGroove;
                case Tekla.Structures.Model.BaseWeld.WeldTypeEnum.WELD_TYPE_J_GROOVE_J_BUTT: return Weld.WeldTypeEnum.JGroove;
                case Tekla.Structures.Model.BaseWeld.WeldTypeEnum.WELD_TYPE_BEVEL_BACKING: return Weld.WeldTypeEnum.Back;
                case Tekla.Structures.Model.BaseWeld.WeldTypeEnum.WELD_TYPE_FILLET: return Weld.WeldTypeEnum.Fillet;
                case Tekla.Structures.Model.BaseWeld.WeldTypeEnum.WELD_TYPE_PLUG: return Weld.WeldTypeEnum.Plug;
                case Tekla.Structures.Model.BaseWeld.WeldTypeEnum.WELD_TYPE_SPOT: return Weld.WeldTypeEnum.Spot;
                case Tekla.Structures.Model.BaseWeld.WeldTypeEnum.WELD_TYPE_SEAM: return Weld.WeldTypeEnum.Seam;
                case Tekla.Structures.Model.BaseWeld.WeldTypeEnum.WELD_TYPE_SLOT: return Weld.WeldTypeEnum.Slot;
                case Tekla.Structures.Model.BaseWeld.WeldTypeEnum.WELD_TYPE_FLARE_BEVEL_GROOVE: return Weld.WeldTypeEnum.FlareBevelGroove;
                case Tekla.Structures.Model.BaseWeld.WeldTypeEnum.WELD_TYPE_FLARE_V_GROOVE: return Weld.WeldTypeEnum.FlareVGroove;
                case Tekla.Structures.Model.BaseWeld.WeldTypeEnum.WELD_TYPE_CORNER_FLANGE: return Weld.WeldTypeEnum.CornerFlange;
                case Tekla.Structures.Model.BaseWeld.WeldTypeEnum.WELD_TYPE_PARTIAL_PENETRATION_SINGLE_BEVEL_BUTT_PLUS_FILLET: return Weld.WeldTypeEnum.PartialPenetrationBevelPlusFillet;
                case Tekla.Structures.Model.BaseWeld.WeldTypeEnum.WELD_TYPE_PARTIAL_PENETRATION_SQUARE_GROOVE_PLUS_FILLET: return Weld.WeldTypeEnum.PartialPenetrationSquarePlusFillet;
                case Tekla.Structures.Model.BaseWeld.WeldTypeEnum.WELD_TYPE_MELT_THROUGH: return Weld.WeldTypeEnum.MeltThrough;
                case Tekla.Structures.Model.BaseWeld.WeldTypeEnum.WELD_TYPE_STEEP_FLANKED_BEVEL_GROOVE_SINGLE_V_BUTT: return Weld.WeldTypeEnum.SteepFlankedVGroove;
                case Tekla.Structures.Model.BaseWeld.WeldTypeEnum.WELD_TYPE_STEEP_FLANKED_BEVEL_GROOVE_SINGLE_BEVEL_BUTT: return Weld.WeldTypeEnum.SteepFlankedBevelGroove;
                case Tekla.Structures.Model.BaseWeld.WeldTypeEnum.WELD_TYPE_EDGE: return Weld.WeldTypeEnum.Edge;
                case Tekla.Structures.Model.BaseWeld.WeldTypeEnum.WELD_TYPE_ISO_SURFACING: return Weld.WeldTypeEnum.Surfacing;
                case Tekla.Structures.Model.BaseWeld.WeldTypeEnum.WELD_TYPE_FOLD: return Weld.WeldTypeEnum.Fold;
                case Tekla.Structures.Model.BaseWeld.WeldTypeEnum.WELD_TYPE_INCLINED: return Weld.WeldTypeEnum.Inclined;
                default: return Weld.WeldTypeEnum.None;
            }
        }

        /// <summary>
        /// WELD_CONTOUR_NONE and any unlisted contour both map to None.
        /// </summary>
        private static Weld.WeldContourEnum ConvertWeldContour(Tekla.Structures.Model.BaseWeld.WeldContourEnum teklaWeldContour)
        {
            switch (teklaWeldContour)
            {
                case Tekla.Structures.Model.BaseWeld.WeldContourEnum.WELD_CONTOUR_CONCAVE: return Weld.WeldContourEnum.Concave;
                case Tekla.Structures.Model.BaseWeld.WeldContourEnum.WELD_CONTOUR_CONVEX: return Weld.WeldContourEnum.Convex;
                case Tekla.Structures.Model.BaseWeld.WeldContourEnum.WELD_CONTOUR_FLUSH: return Weld.WeldContourEnum.Flush;
                case Tekla.Structures.Model.BaseWeld.WeldContourEnum.WELD_CONTOUR_NONE: return Weld.WeldContourEnum.None;
                default: return Weld.WeldContourEnum.None;
            }
        }
    }
}
