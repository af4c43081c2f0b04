/*
 * Converts Tekla bolt groups, grid planes and model grids into StruWalker entities and grid data
 * for this partial export class. A bolt group is handled as follows. The parts it connects go
 * through ProcessPart. Their hole extents along the bolt axis set where the head stack and the nut
 * stack sit. Head, shaft, washer and nut solids are then built at every bolt position and attached
 * to the model, with attributes and assembly membership. The shared sets mBoltMap, mGridLineLabels
 * and mGridLevelLabels record what was already exported, so repeated calls add nothing twice. Grid
 * coordinate strings are read as cumulative spacings, and a whole grid is written only when the
 * model has no grid lines yet.
 */
#region Using Directives

using AC.Applications.StruWalker.Controls;
using AC.Shared.Geometry;
using AC.Shared.Geometry.SolidModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using Tekla.Structures.Model;
using Tekla.Structures.Geometry3d;
using TCPoint = Tekla.Structures.Geometry3d.Point;
using Vector = Tekla.Structures.Geometry3d.Vector;
using Grid = Tekla.Structures.Model.Grid;
using Part = Tekla.Structures.Model.Part;
using Model = Tekla.Structures.Model.Model;
using Entity = AC.Applications.StruWalker.Controls.Entity;
using Body = AC.Applications.StruWalker.Controls.Body;
using BrepSolid = AC.Shared.Geometry.SolidModel.BrepSolid;
using Vector3 = AC.Shared.Geometry.Vector3;
using ACCoordinateSystem = AC.Shared.Geometry.CoordinateSystem;
using Matrix4 = AC.Shared.Geometry.Matrix4;
using Color = System.Drawing.Color;
using Weld = AC.Applications.StruWalker.Controls.Welding.Weld;
using BaseWeld = Tekla.Structures.Model.BaseWeld;

#endregion

namespace BIMReview
{
    internal sealed partial class BIMReviewExport
    {
        /// <summary>
        /// Maps a Tekla weld finish to the StruWalker weld finish. Most names carry over directly,
        /// but root grind becomes FINISH_ROOT_GRIND and backing-bar removal becomes
        /// FINISH_BACKING_BAR_REMOVAL.
        /// </summary>
        private static Weld.WeldFinishEnum ConvertWeldFinish(BaseWeld.WeldFinishEnum teklaWeldFinish)
        {
            switch (teklaWeldFinish)
            {
                case BaseWeld.WeldFinishEnum.FINISH_INCLUDING_ROOT_GRIND:
                    return Weld.WeldFinishEnum.FINISH_ROOT_GRIND;
                case BaseWeld.WeldFinishEnum.FINISH_FAIR:
                    return Weld.WeldFinishEnum.FINISH_FAIR;
                case BaseWeld.WeldFinishEnum.FINISH_FLUSH:
                    return Weld.WeldFinishEnum.FINISH_FLUSH;
                case BaseWeld.WeldFinishEnum.FINISH_GRIND:
                    return Weld.WeldFinishEnum.FINISH_GRIND;
                case BaseWeld.WeldFinishEnum.FINISH_NONE:
                    return Weld.WeldFinishEnum.FINISH_NONE;
                case BaseWeld.WeldFinishEnum.FINISH_REMOVE_BACKING_BAR:
                    return Weld.WeldFinishEnum.FINISH_BACKING_BAR_REMOVAL;
                // Any Tekla finish without its own case is exported as no finish rather than
                // raising an error.
                default:
                    return Weld.WeldFinishEnum.FINISH_NONE;
            }
        }

        /// <summary>
        /// Builds the geometry and entities for one bolt group. The whole body is skipped when
        /// bolts are excluded, the group is null, its Bolt flag is false, or its GUID is already in
        /// mBoltMap. The GUID is recorded only at the very end, so a second call for the same group
        /// does nothing.
        /// </summary>
        private void ProcessBoltGroup(BoltGroup teklaBoltGroup, StruWalkerModel struwalkerModel, Model teklaModel)
        {
            if (!mExcludeBolts && teklaBoltGroup != null &&
                teklaBoltGroup.Bolt && !mBoltMap.Contains(teklaBoltGroup.Identifier.GUID))
            {
                BrepSolid completeSolid = new BrepSolid();
                Hashtable doubleProps = new Hashtable();
                // The two casts below unbox these values, so both keys must come back in the
                // table. The string lookups use as, so a missing name just gives null.
                teklaBoltGroup.GetDoubleReportProperties(new ArrayList
                {
                    "LENGTH",
                    "DIAMETER"
                }, ref doubleProps);

                Hashtable stringProps = new Hashtable();
                teklaBoltGroup.GetStringReportProperties(new ArrayList
                {
                    "NAME",
                    "WASHER.NAME",
                    "NUT.NAME"
                }, ref stringProps);

                double length = (double)doubleProps["LENGTH"];
                double diameter = (double)doubleProps["DIAMETER"];
                string boltStandard = stringProps["NAME"] as string;
                string washerType = stringProps["WASHER.NAME"] as string;
                string nutType = stringProps["NUT.NAME"] as string;

                // The Z axis of the bolt group's coordinate system is the bolt axis. Hole points
                // are projected onto it as signed distances from the group origin.
                Tekla.Structures.Geometry3d.CoordinateSystem boltCs = teklaBoltGroup.GetCoordinateSystem();
                ACCoordinateSystem cs = ConvertCoordinateSystem(boltCs);
                Vector boltAxis = boltCs.AxisZ();

                // PartToBeBolted is always listed. PartToBoltTo and the other parts are listed
                // only if their GUID is not yet in mPartMap. Hole extents are measured only over
                // parts in this list.
                List<Part> partsToBeBolted = new List<Part>();
                partsToBeBolted.Add(teklaBoltGroup.PartToBeBolted);
                if (teklaBoltGroup.PartToBoltTo != null &&
                    !mPartMap.TryGetValue(teklaBoltGroup.PartToBoltTo.Identifier.GUID, out _))
                {
                    partsToBeBolted.Add(teklaBoltGroup.PartToBoltTo);
                }
                foreach (Part otherPart in teklaBoltGroup.OtherPartsToBolt)
                {
                    if (otherPart != null &&
                        !mPartMap.TryGetValue(otherPart.Identifier.GUID, out _))
                    {
                        partsToBeBolted.Add(otherPart);
                    }
                }
                // Duplicates are removed with PartComparer's equality, so a part reached through
                // two routes is processed and measured once.
                partsToBeBolted = partsToBeBolted.Distinct(new PartComparer()).ToList();

                // The two values start as sentinels and change only when some hole is found. Later
                // code tests them against double.MaxValue and double.MinValue to tell whether any
                // hole existed.
                double minSolidDistance = double.MaxValue;
                double maxSolidDistance = double.MinValue;
                foreach (Part part in partsToBeBolted)
                {
                    if (part != null)
                    {
                        // Each listed part is processed before its holes are read, with the last
                        // argument passed as false.
                        ProcessPart(part, struwalkerModel, teklaModel, false);

                        HoleCollection holes =
                            mBoltHoleManager.GetHoleCollection(
                                part.Identifier.GUID,
                                teklaBoltGroup.Identifier.GUID);
                        if (holes != null)
                        {
                            foreach (BoltHole hole in holes)
                            {
                                // The start point sets the upper extent and the end point the
                                // lower one. For example, plate A with its hole from 0 to -10 and
                                // plate B with its hole from -10 to -30 give max 0 and min -30.
                                double distStart = boltAxis.Dot((hole.StartPoint - boltCs.Origin).ToVector());
                                double distEnd = boltAxis.Dot((hole.EndPoint - boltCs.Origin).ToVector());
                                minSolidDistance = Math.Min(minSolidDistance, distEnd);
                                maxSolidDistance = Math.Max(maxSolidDistance, distStart);
                            }
                        }
                    }
                }

                // The screw type comes from the bolt standard name. It decides which head
                // dimensions are fetched and which head solid is built.
                ScrewItemType boltType = ScrewItemType.BoltXOX;
                if (teklaBoltGroup.Bolt)
                {
                    boltType = mBoltHoleManager.GetBoltType(boltStandard);
                }

                // Geometry is built only when at least one hole was measured, or when the type is
                // a stud. If neither holds, no entity is created, but the GUID is still recorded
                // below.
                if ((minSolidDistance < double.MaxValue && maxSolidDistance > double.MinValue) ||
                    boltType == ScrewItemType.Stud)
                {
                    // All dimensions default to zero and are filled only for the bolt type and
                    // parts present. A CSK bolt, for example, leaves boltHeadWidth and
                    // hexHeadDepth at zero.
                    double washerThickness = 0.0;
                    double washerDia1 = 0.0;
                    double washerDia2 = 0.0;
                    double boltHeadWidth = 0.0;
                    double boltHeadDepth = 0.0;
                    double hexHeadDepth = 0.0;
                    double nutWidth = 0.0;
                    double nutDepth = 0.0;
                    double nutDia2 = 0.0;

                    // XOX bolts and studs take head width and hex depth. CSK bolts take only head
                    // depth. Cup bolts take width and depth.
                    if (boltType == ScrewItemType.BoltXOX || boltType == ScrewItemType.Stud)
                    {
                        mBoltHoleManager.GetXOXBoltHeadParameters(boltStandard, diameter, out boltHeadWidth, out hexHeadDepth);
                    }
                    else if (boltType == ScrewItemType.BoltCSK)
                    {
                        mBoltHoleManager.GetCSKBoltHeadParameters(boltStandard, diameter, out boltHeadDepth);
                    }
                    else if (boltType == ScrewItemType.BoltCup)
                    {
                        mBoltHoleManager.GetCupHeadParameters(boltStandard, diameter, out boltHeadWidth, out boltHeadDepth);
                    }
                    // Washer dimensions are fetched once for the group and shared by all three
                    // washer slots. Nut dimensions are likewise shared by both nut slots.
                    if (teklaBoltGroup.Washer1 || teklaBoltGroup.Washer2 || teklaBoltGroup.Washer3)
                    {
                        mBoltHoleManager.GetWasherParameters(washerType, diameter, out washerThickness, out washerDia1, out washerDia2);
                    }
                    if (teklaBoltGroup.Nut1 || teklaBoltGroup.Nut2)
                    {
                        mBoltHoleManager.GetNutParameters(nutType, diameter, out nutWidth, out nutDepth, out nutDia2);
                    }

                    // Stays null when there is no part-to-bolt-to or its GUID is not in mPartMap.
                    // Its ParentAssembly, if any, later receives the bolt entities and supplies
                    // their assembly number.
                    Entity partToBoltToEntity = null;
                    if (teklaBoltGroup.PartToBoltTo != null)
                    {
                        mPartMap.TryGetValue(teklaBoltGroup.PartToBoltTo.Identifier.GUID, out partToBoltToEntity);
                    }
                    bool setBolt = false;
                    string boltSet = string.Empty;
                    int washerNumber = 0;
                    int nutNumber = 0;

                    // Each BoltSets entry maps a set name to a tuple of bolt standard, washer type
                    // and nut type. The loop does not stop at a match, so the last accepted entry
                    // sets boltSet.
                    if (BoltSets.Count > 0)
                    {
                        Hashtable boltSetProperties = new Hashtable();
                        if (teklaBoltGroup.GetStringReportProperties(TeklaAttributes.BoltSetStringReportProperties, ref boltSetProperties))
                        {
                            foreach (KeyValuePair<string, Tuple<string, string, string>> pair in BoltSets)
                            {
                                bool standardEqual = false;
                                bool washerEqual = false;
                                bool nutEqual = false;
                                // washerNumber and nutNumber are set by any entry whose standard
                                // matches and are never reset between entries. They can therefore
                                // keep a slot from an entry that was not accepted as the set.
                                if (Convert.ToString(boltSetProperties[TeklaAttributes.BoltStandardReportKey]) == pair.Value.Item1)
                                {
                                    standardEqual = true;
                                    // Washer slots are tried in order 1, 2, 3. The first enabled
                                    // slot whose report type equals the set's washer type is
                                    // taken.
                                    if (Convert.ToString(boltSetProperties[TeklaAttributes.WasherTypeReportKey]) == pair.Value.Item2 && teklaBoltGroup.Washer1)
                                    {
                                        washerNumber = 1;
                                        washerEqual = true;
                                    }
                                    else if (Convert.ToString(boltSetProperties[TeklaAttributes.WasherTwoTypeReportKey]) == pair.Value.Item2 && teklaBoltGroup.Washer2)
                                    {
                                        washerNumber = 2;
                                        washerEqual = true;
                                    }
                                    else if (Convert.ToString(boltSetProperties[TeklaAttributes.WasherThreeTypeReportKey]) == pair.Value.Item2 && teklaBoltGroup.Washer3)
                                    {
                                        washerNumber = 3;
                                        washerEqual = true;
                                    }
                                    // Nut slots are tried in order 1, 2. A set needs a nut match
                                    // to be accepted.
                                    if (Convert.ToString(boltSetProperties[TeklaAttributes.NutTypeReportKey]) == pair.Value.Item3 && teklaBoltGroup.Nut1)
                                    {
                                        nutNumber = 1;
                                        nutEqual = true;
                                    }
                                    else if (Convert.ToString(boltSetProperties[TeklaAttributes.NutTwoTypeReportKey]) == pair.Value.Item3 && teklaBoltGroup.Nut2)
                                    {
                                        nutNumber = 2;
                                        nutEqual = true;
                                    }
                                    if (standardEqual && nutEqual)
                                    {
                                        // The set is accepted when a washer matched, or when the
                                        // set names no washer type.
                                        if (washerEqual || string.IsNullOrWhiteSpace(pair.Value.Item2))
                                        {
                                            setBolt = true;
                                            boltSet = pair.Key;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Split-out solids are collected per slot across every bolt position. Each
                    // slot therefore becomes at most one entity for the whole group, and stays
                    // null when nothing was split into it.
                    BrepSolid washer1Solid = null;
                    BrepSolid washer2Solid = null;
                    BrepSolid washer3Solid = null;
                    BrepSolid nut1Solid = null;
                    BrepSolid nut2Solid = null;

                    // Every bolt position adds its own solids to the shared collectors, so one
                    // group yields one complete entity, not one per bolt.
                    foreach (TCPoint boltPosition in teklaBoltGroup.BoltPositions)
                    {
                        Vector3 origin = ConvertPosition(boltPosition);

                        // When holes were found and the type is not a stud, the head stack starts
                        // at the upper hole extent. Otherwise it starts at length plus head width.
                        // For example, a stud with length 100 and head width 30 starts 130 along
                        // the axis from the bolt position.
                        Vector3 headOrigin = origin + (maxSolidDistance > double.MinValue && boltType != ScrewItemType.Stud ? maxSolidDistance : length + boltHeadWidth) * cs.AxisZ;

                        // csShaft keeps cs's orientation. Only its origin is moved, first to the
                        // head side and later to the nut side.
                        ACCoordinateSystem csShaft = new ACCoordinateSystem(cs);
                        csShaft.Origin = headOrigin;

                        if (teklaBoltGroup.Washer1)
                        {
                            BrepSolid washerSolid = mBoltLogic.CreateWasher(csShaft, washerThickness, washerDia1, washerDia2);
                            // Washer 1 becomes a separate solid only when splitting is on and it
                            // is not the washer taken by a matched bolt set. A set-matched washer
                            // stays in the complete bolt solid.
                            if (washerSolid != null && mSplitBolts && (!setBolt || (setBolt && washerNumber != 1)))
                            {
                                if (washer1Solid == null)
                                {
                                    washer1Solid = new BrepSolid();
                                }
                                washer1Solid.MoveLumps(washerSolid);
                            }
                            else if (washerSolid != null)
                            {
                                completeSolid.MoveLumps(washerSolid);
                            }
                            // After washer 1 the origin advances by the washer thickness along +Z.
                            // For example, head origin 0 and thickness 4 put the shaft and head
                            // origin at 4.
                            csShaft.Origin += washerThickness * cs.AxisZ;
                        }
                        // XOX, cup and stud types get a separate shaft plus a head, hex for XOX
                        // and stud and cup-shaped for cup. CSK gets one combined solid. Any other
                        // type gets no shaft or head, only washers and nuts.
                        if (boltType == ScrewItemType.BoltXOX || boltType == ScrewItemType.BoltCup || boltType == ScrewItemType.Stud)
                        {
                            BrepSolid shaftSolid = mBoltLogic.CreateBoltShaft(csShaft, diameter, length);
                            if (shaftSolid != null)
                            {
                                completeSolid.MoveLumps(shaftSolid);
                            }
                            if (boltType == ScrewItemType.BoltXOX || boltType == ScrewItemType.Stud)
                            {
                                BrepSolid headSolid = mBoltLogic.CreateHexNut(csShaft, boltHeadWidth, hexHeadDepth);
                                if (headSolid != null)
                                {
                                    completeSolid.MoveLumps(headSolid);
                                }
                            }
                            else
                            {
                                BrepSolid headSolid = mBoltLogic.CreateCupHead(csShaft, boltHeadWidth, boltHeadDepth);
                                if (headSolid != null)
                                {
                                    completeSolid.MoveLumps(headSolid);
                                }
                            }
                        }
                        else if (boltType == ScrewItemType.BoltCSK)
                        {
                            BrepSolid shaftSolid = mBoltLogic.CreateCSKBolt(csShaft, diameter, boltHeadDepth, length);
                            if (shaftSolid != null)
                            {
                                completeSolid.MoveLumps(shaftSolid);
                            }
                        }

                        // The nut-side stack is restarted from the lower hole extent at this bolt
                        // position, independent of the head-side offsets.
                        csShaft.Origin = origin + minSolidDistance * cs.AxisZ;

                        // Each nut-side item first steps its own size in -Z and is then built
                        // there. For example, min -30, washer 4 and nut width 13 place washer 2 at
                        // -34, washer 3 at -38, nut 1 at -51 and nut 2 at -64.
                        if (teklaBoltGroup.Washer2)
                        {
                            csShaft.Origin = csShaft.Origin - washerThickness * cs.AxisZ;
                            BrepSolid washerSolid = mBoltLogic.CreateWasher(csShaft, washerThickness, washerDia1, washerDia2);
                            // Uses the same split rule as washer 1, but checked against slot 2 of
                            // the bolt set.
                            if (washerSolid != null && mSplitBolts && (!setBolt || (setBolt && washerNumber != 2)))
                            {
                                if (washer2Solid == null)
                                {
                                    washer2Solid = new BrepSolid();
                                }
                                washer2Solid.MoveLumps(washerSolid);
                            }
                            else if (washerSolid != null)
                            {
                                completeSolid.MoveLumps(washerSolid);
                            }
                        }
                        if (teklaBoltGroup.Washer3)
                        {
                            csShaft.Origin = csShaft.Origin - washerThickness * cs.AxisZ;
                            BrepSolid washerSolid = mBoltLogic.CreateWasher(csShaft, washerThickness, washerDia1, washerDia2);
                            if (washerSolid != null && mSplitBolts && (!setBolt || (setBolt && washerNumber != 3)))
                            {
                                if (washer3Solid == null)
                                {
                                    washer3Solid = new BrepSolid();
                                }
                                washer3Solid.MoveLumps(washerSolid);
                            }
                            else if (washerSolid != null)
                            {
                                completeSolid.MoveLumps(washerSolid);
                            }
                        }
                        if (teklaBoltGroup.Nut1)
                        {
                            // The nut offset uses nutWidth, the same value passed as the nut
                            // solid's first dimension.
                            csShaft.Origin = csShaft.Origin - nutWidth * cs.AxisZ;
                            BrepSolid nutSolid = mBoltLogic.CreateHexNut(csShaft, nutWidth, nutDepth);
                            if (nutSolid != null && mSplitBolts && (!setBolt || (setBolt && nutNumber != 1)))
                            {
                                if (nut1Solid == null)
                                {
                                    nut1Solid = new BrepSolid();
                                }
                                nut1Solid.MoveLumps(nutSolid);
                            }
                            else if (nutSolid != null)
                            {
                                completeSolid.MoveLumps(nutSolid);
                            }
                        }
                        if (teklaBoltGroup.Nut2)
                        {
                            csShaft.Origin = csShaft.Origin - nutWidth * cs.AxisZ;
                            BrepSolid nutSolid = mBoltLogic.CreateHexNut(csShaft, nutWidth, nutDepth);
                            if (nutSolid != null && mSplitBolts && (!setBolt || (setBolt && nutNumber != 2)))
                            {
                                if (nut2Solid == null)
                                {
                                    nut2Solid = new BrepSolid();
                                }
                                nut2Solid.MoveLumps(nutSolid);
                            }
                            else if (nutSolid != null)
                            {
                                completeSolid.MoveLumps(nutSolid);
                            }
                        }
                    }

                    // The complete solid holds every bolt's shaft and head plus all washers and
                    // nuts not split out. It becomes one blue entity with an identity transform,
                    // because the solids are already in model coordinates.
                    Body body = new Body(struwalkerModel, completeSolid, false);
                    Entity boltCompleteEntity = new Entity(struwalkerModel, body, Matrix4.Identity, Color.Blue);
                    // A bolt-set match puts the matched washer and nut attributes onto the
                    // complete bolt entity, because those items were merged into its solid rather
                    // than split out. Each washer and nut slot has its own report list.
                    if (setBolt)
                    {
                        switch (washerNumber)
                        {
                            case 1:
                                ApplyWasherAttributes(teklaBoltGroup, boltCompleteEntity, TeklaAttributes.WasherStringReportProperties, TeklaAttributes.WasherDoubleReportProperties);
                                break;
                            case 2:
                                ApplyWasherAttributes(teklaBoltGroup, boltCompleteEntity, TeklaAttributes.WasherTwoStringReportProperties, TeklaAttributes.WasherDoubleReportProperties);
                                break;
                            case 3:
                                ApplyWasherAttributes(teklaBoltGroup, boltCompleteEntity, TeklaAttributes.WasherThreeStringReportProperties, TeklaAttributes.WasherDoubleReportProperties);
                                break;
                        }
                        switch (nutNumber)
                        {
                            case 1:
                                ApplyNutAttributes(teklaBoltGroup, boltCompleteEntity, TeklaAttributes.NutStringReportProperties, TeklaAttributes.NutDoubleReportProperties);
                                break;
                            case 2:
                                ApplyNutAttributes(teklaBoltGroup, boltCompleteEntity, TeklaAttributes.NutTwoStringReportProperties, TeklaAttributes.NutDoubleReportProperties);
                                break;
                        }
                        boltCompleteEntity.SetAttribute<string>(BoltSetKey, boltSet);
                    }
                    // User attributes and report properties are applied only when some are
                    // configured, and the same two checks repeat for every split-out entity.
                    if (mUserAttributeLogic.UserAttributes.Count > 0)
                    {
                        mUserAttributeLogic.ApplyUserAttributes(teklaBoltGroup, boltCompleteEntity, struwalkerModel);
                    }
                    if (mUserAttributeLogic.ReportProperties.Count > 0)
                    {
                        mUserAttributeLogic.ApplyReportProperties(teklaBoltGroup, boltCompleteEntity, struwalkerModel);
                    }
                    // The complete bolt passes true and setBolt to ApplyAttributes. Split-out
                    // washers and nuts pass false, false.
                    ApplyAttributes(teklaBoltGroup, boltCompleteEntity, partToBoltToEntity == null ? null : partToBoltToEntity.ParentAssembly, true, setBolt);
                    // When the part-to-bolt-to has a parent assembly, its mark, if present, is
                    // copied as the assembly number and the entity joins that assembly. The entity
                    // is added to the model either way.
                    if (partToBoltToEntity != null && partToBoltToEntity.ParentAssembly != null)
                    {
                        object parentAssemblyMark = null;
                        if (partToBoltToEntity.ParentAssembly.GetAttribute<object>(MarkAttributeKey, ref parentAssemblyMark))
                        {
                            boltCompleteEntity.SetAttribute<object>(AssemblyNumberAttributeKey, parentAssemblyMark);
                        }
                        partToBoltToEntity.ParentAssembly.AddEntity(boltCompleteEntity);
                    }
                    struwalkerModel.AddEntity(boltCompleteEntity);

                    // Each split-out slot becomes its own entity. It gets the same attribute steps
                    // plus the washer or nut report list for its slot, and is parented to the
                    // complete bolt entity.
                    if (washer1Solid != null)
                    {
                        Body washer1Body = new Body(struwalkerModel, washer1Solid, false);
                        Entity washer1Entity = new Entity(struwalkerModel, washer1Body, Matrix4.Identity, Color.Blue);
                        if (mUserAttributeLogic.UserAttributes.Count > 0)
                        {
                            mUserAttributeLogic.ApplyUserAttributes(teklaBoltGroup, washer1Entity, struwalkerModel);
                        }
                        if (mUserAttributeLogic.ReportProperties.Count > 0)
                        {
                            mUserAttributeLogic.ApplyReportProperties(teklaBoltGroup, washer1Entity, struwalkerModel);
                        }
                        ApplyAttributes(teklaBoltGroup, washer1Entity, partToBoltToEntity == null ? null : partToBoltToEntity.ParentAssembly, false, false);
                        // Washer slots use their own string report list but share one double
                        // report list.
                        ApplyWasherAttributes(teklaBoltGroup, washer1Entity, TeklaAttributes.WasherStringReportProperties, TeklaAttributes.WasherDoubleReportProperties);
                        if (partToBoltToEntity != null && partToBoltToEntity.ParentAssembly != null)
                        {
                            object parentAssemblyMark = null;
                            if (partToBoltToEntity.ParentAssembly.GetAttribute<object>(MarkAttributeKey, ref parentAssemblyMark))
                            {
                                washer1Entity.SetAttribute<object>(AssemblyNumberAttributeKey, parentAssemblyMark);
                            }
                            partToBoltToEntity.ParentAssembly.AddEntity(washer1Entity);
                        }
                        washer1Entity.ParentEntity = boltCompleteEntity;
                        struwalkerModel.AddEntity(washer1Entity);
                    }

                    // Same steps as washer 1, with the slot-2 washer string list.
                    if (washer2Solid != null)
                    {
                        Body washer2Body = new Body(struwalkerModel, washer2Solid, false);
                        Entity washer2Entity = new Entity(struwalkerModel, washer2Body, Matrix4.Identity, Color.Blue);
                        if (mUserAttributeLogic.UserAttributes.Count > 0)
                        {
                            mUserAttributeLogic.ApplyUserAttributes(teklaBoltGroup, washer2Entity, struwalkerModel);
                        }
                        if (mUserAttributeLogic.ReportProperties.Count > 0)
                        {
                            mUserAttributeLogic.ApplyReportProperties(teklaBoltGroup, washer2Entity, struwalkerModel);
                        }
                        ApplyAttributes(teklaBoltGroup, washer2Entity, partToBoltToEntity == null ? null : partToBoltToEntity.ParentAssembly, false, false);
                        ApplyWasherAttributes(teklaBoltGroup, washer2Entity, TeklaAttributes.WasherTwoStringReportProperties, TeklaAttributes.WasherDoubleReportProperties);
                        if (partToBoltToEntity != null && partToBoltToEntity.ParentAssembly != null)
                        {
                            object parentAssemblyMark = null;
                            if (partToBoltToEntity.ParentAssembly.GetAttribute<object>(MarkAttributeKey, ref parentAssemblyMark))
                            {
                                washer2Entity.SetAttribute<object>(AssemblyNumberAttributeKey, parentAssemblyMark);
                            }
                            partToBoltToEntity.ParentAssembly.AddEntity(washer2Entity);
                        }
                        washer2Entity.ParentEntity = boltCompleteEntity;
                        struwalkerModel.AddEntity(washer2Entity);
                    }

                    // Same steps as washer 1, with the slot-3 washer string list.
                    if (washer3Solid != null)
                    {
                        Body washer3Body = new Body(struwalkerModel, washer3Solid, false);
                        Entity washer3Entity = new Entity(struwalkerModel, washer3Body, Matrix4.Identity, Color.Blue);
                        if (mUserAttributeLogic.UserAttributes.Count > 0)
                        {
                            mUserAttributeLogic.ApplyUserAttributes(teklaBoltGroup, washer3Entity, struwalkerModel);
                        }
                        if (mUserAttributeLogic.ReportProperties.Count > 0)
                        {
                            mUserAttributeLogic.ApplyReportProperties(teklaBoltGroup, washer3Entity, struwalkerModel);
                        }
                        ApplyAttributes(teklaBoltGroup, washer3Entity, partToBoltToEntity == null ? null : partToBoltToEntity.ParentAssembly, false, false);
                        ApplyWasherAttributes(teklaBoltGroup, washer3Entity, TeklaAttributes.WasherThreeStringReportProperties, TeklaAttributes.WasherDoubleReportProperties);
                        if (partToBoltToEntity != null && partToBoltToEntity.ParentAssembly != null)
                        {
                            object parentAssemblyMark = null;
                            if (partToBoltToEntity.ParentAssembly.GetAttribute<object>(MarkAttributeKey, ref parentAssemblyMark))
                            {
                                washer3Entity.SetAttribute<object>(AssemblyNumberAttributeKey, parentAssemblyMark);
                            }
                            partToBoltToEntity.ParentAssembly.AddEntity(washer3Entity);
                        }
                        washer3Entity.ParentEntity = boltCompleteEntity;
                        struwalkerModel.AddEntity(washer3Entity);
                    }

                    // Nut entities follow the washer steps, using the nut report lists for slot 1.
                    if (nut1Solid != null)
                    {
                        Body nut1Body = new Body(struwalkerModel, nut1Solid, false);
                        Entity nut1Entity = new Entity(struwalkerModel, nut1Body, Matrix4.Identity, Color.Blue);
                        if (mUserAttributeLogic.UserAttributes.Count > 0)
                        {
                            mUserAttributeLogic.ApplyUserAttributes(teklaBoltGroup, nut1Entity, struwalkerModel);
                        }
                        if (mUserAttributeLogic.ReportProperties.Count > 0)
                        {
                            mUserAttributeLogic.ApplyReportProperties(teklaBoltGroup, nut1Entity, struwalkerModel);
                        }
                        ApplyAttributes(teklaBoltGroup, nut1Entity, partToBoltToEntity == null ? null : partToBoltToEntity.ParentAssembly, false, false);
                        ApplyNutAttributes(teklaBoltGroup, nut1Entity, TeklaAttributes.NutStringReportProperties, TeklaAttributes.NutDoubleReportProperties);
                        if (partToBoltToEntity != null && partToBoltToEntity.ParentAssembly != null)
                        {
                            object parentAssemblyMark = null;
                            if (partToBoltToEntity.ParentAssembly.GetAttribute<object>(MarkAttributeKey, ref parentAssemblyMark))
                            {
                                nut1Entity.SetAttribute<object>(AssemblyNumberAttributeKey, parentAssemblyMark);
                            }
                            partToBoltToEntity.ParentAssembly.AddEntity(nut1Entity);
                        }
                        nut1Entity.ParentEntity = boltCompleteEntity;
                        struwalkerModel.AddEntity(nut1Entity);
                    }

                    // Same steps as nut 1, with the slot-2 nut string list.
                    if (nut2Solid != null)
                    {
                        Body nut2Body = new Body(struwalkerModel, nut2Solid, false);
                        Entity nut2Entity = new Entity(struwalkerModel, nut2Body, Matrix4.Identity, Color.Blue);
                        if (mUserAttributeLogic.UserAttributes.Count > 0)
                        {
                            mUserAttributeLogic.ApplyUserAttributes(teklaBoltGroup, nut2Entity, struwalkerModel);
                        }
                        if (mUserAttributeLogic.ReportProperties.Count > 0)
                        {
                            mUserAttributeLogic.ApplyReportProperties(teklaBoltGroup, nut2Entity, struwalkerModel);
                        }
                        ApplyAttributes(teklaBoltGroup, nut2Entity, partToBoltToEntity == null ? null : partToBoltToEntity.ParentAssembly, false, false);
                        ApplyNutAttributes(teklaBoltGroup, nut2Entity, TeklaAttributes.NutTwoStringReportProperties, TeklaAttributes.NutDoubleReportProperties);
                        if (partToBoltToEntity != null && partToBoltToEntity.ParentAssembly != null)
                        {
                            object parentAssemblyMark = null;
                            if (partToBoltToEntity.ParentAssembly.GetAttribute<object>(MarkAttributeKey, ref parentAssemblyMark))
                            {
                                nut2Entity.SetAttribute<object>(AssemblyNumberAttributeKey, parentAssemblyMark);
                            }
                            partToBoltToEntity.ParentAssembly.AddEntity(nut2Entity);
                        }
                        nut2Entity.ParentEntity = boltCompleteEntity;
                        struwalkerModel.AddEntity(nut2Entity);
                    }
                }

                // Recorded even when no geometry was built, so a group without holes is not
                // retried on later calls.
                mBoltMap.Add(teklaBoltGroup.Identifier.GUID);
            }
        }

        /// <summary>
        /// Exports one grid plane either as a grid line or as a grid level. Duplicate labels are
        /// suppressed through mGridLineLabels and mGridLevelLabels.
        /// </summary>
        private void ProcessGridPlane(GridPlane teklaGridPlane,
            StruWalkerModel struwalkerModel)
        {
            Vector3 origin = ConvertPosition(teklaGridPlane.Plane.Origin);
            Vector3 vecX = ConvertDirection(teklaGridPlane.Plane.AxisX);
            Vector3 vecY = ConvertDirection(teklaGridPlane.Plane.AxisY);

            // When the combined value of the two normalized plane axes against the global Z axis
            // has magnitude under 0.1, the plane becomes a grid line. Otherwise it becomes a level
            // at the origin's height.
            if (Math.Abs((vecX * vecY) % Vector3.ZAxis) < 0.1)
            {
                // A grid line's label is not checked for blank text, so planes sharing any label,
                // empty included, collapse to the first one exported.
                if (!mGridLineLabels.Contains(teklaGridPlane.Label))
                {
                    // The line runs from the origin minus ExtensionLeft to the origin plus the
                    // unnormalized AxisX plus ExtensionRight. For example, origin 0, AxisX
                    // (0,8000,0) and extensions 500 give a line from y -500 to y 8500.
                    Vector3 originHorizontal = origin - teklaGridPlane.ExtensionLeft * vecX;
                    Vector3 horizontalEnd = ConvertPosition(teklaGridPlane.Plane.Origin +
                        teklaGridPlane.Plane.AxisX) + teklaGridPlane.ExtensionRight * vecX;
                    GridLine gridLine = new GridLine(teklaGridPlane.Label, originHorizontal, horizontalEnd);
                    struwalkerModel.Grid.Lines.Add(gridLine);
                    mGridLineLabels.Add(teklaGridPlane.Label);
                }
            }
            else
            {
                // Blank labels give no level. Otherwise the first plane with a label sets that
                // level's elevation to its origin Z.
                if (!string.IsNullOrWhiteSpace(teklaGridPlane.Label))
                {
                    if (!mGridLevelLabels.Contains(teklaGridPlane.Label))
                    {
                        struwalkerModel.Grid.GridLevels.Add(teklaGridPlane.Label, origin.Z);
                        mGridLevelLabels.Add(teklaGridPlane.Label);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a complete StruWalker grid from the model grid's coordinate and label strings.
        /// The strings are parsed before the early return below, so malformed input raises even
        /// when the grid is then skipped.
        /// </summary>
        private void ProcessGrid(Grid teklaModelGrid, StruWalkerModel struwalkerModel)
        {
            List<double> gridCoordinatesX = ProcessGridCoordinates(
                teklaModelGrid.CoordinateX.Split(new char[] { ' ' },
                StringSplitOptions.RemoveEmptyEntries));
            List<double> gridCoordinatesY = ProcessGridCoordinates(
                teklaModelGrid.CoordinateY.Split(new char[] { ' ' },
                StringSplitOptions.RemoveEmptyEntries));
            List<double> gridCoordinatesZ = ProcessGridCoordinates(
                teklaModelGrid.CoordinateZ.Split(new char[] { ' ' },
                StringSplitOptions.RemoveEmptyEntries));

            List<string> gridLabelsX = new List<string>(teklaModelGrid.LabelX.Split(new char[] { ' ' },
                StringSplitOptions.RemoveEmptyEntries));
            List<string> gridLabelsY = new List<string>(teklaModelGrid.LabelY.Split(new char[] { ' ' },
                StringSplitOptions.RemoveEmptyEntries));
            List<string> gridLabelsZ = new List<string>(teklaModelGrid.LabelZ.Split(new char[] { ' ' },
                StringSplitOptions.RemoveEmptyEntries));

            AC.Applications.StruWalker.Controls.Grid grid = null;
            // An existing grid that already has lines is kept unchanged. An existing grid with no
            // lines is replaced, together with any levels it held.
            if (struwalkerModel.Grid != null && struwalkerModel.Grid.Lines.Count > 0)
            {
                return;
            }
            else
            {
                grid = new AC.Applications.StruWalker.Controls.Grid();
            }

            // First and Last need at least one X and one Y coordinate, or LINQ throws. For
            // example, Y values 0, 6000, 9000, 12000 with extensions 1000 give a span from -1000
            // to 13000.
            double minGridY = gridCoordinatesY.First() - teklaModelGrid.ExtensionLeftY;
            double maxGridY = gridCoordinatesY.Last() + teklaModelGrid.ExtensionRightY;
            double minGridX = gridCoordinatesX.First() - teklaModelGrid.ExtensionLeftX;
            double maxGridX = gridCoordinatesX.Last() + teklaModelGrid.ExtensionRightX;

            // Lines lie at height 0. Coordinates beyond the label count are skipped, and extra
            // labels are ignored.
            for (int i = 0; i < gridCoordinatesX.Count; i++)
            {
                if (i < gridLabelsX.Count)
                {
                    grid.AddGridLine(gridLabelsX[i], new Vector3(gridCoordinatesX[i], minGridY, 0), new Vector3(gridCoordinatesX[i], maxGridY, 0));
                }
            }
            for (int i = 0; i < gridCoordinatesY.Count; i++)
            {
                if (i < gridLabelsY.Count)
                {
                    grid.AddGridLine(gridLabelsY[i], new Vector3(minGridX, gridCoordinatesY[i], 0), new Vector3(maxGridX, gridCoordinatesY[i], 0));
                }
            }
            // Levels pair Z labels with Z coordinates in order, with the same count rule as the
            // lines.
            for (int i = 0; i < gridCoordinatesZ.Count; i++)
            {
                if (i < gridLabelsZ.Count)
                {
                    grid.GridLevels.Add(gridLabelsZ[i], gridCoordinatesZ[i]);
                }
            }

            struwalkerModel.Grid = grid;
        }

        /// <summary>
        /// Reads grid coordinate tokens as cumulative spacings starting from 0. A token n*d repeats
        /// spacing d n times. For example, tokens 0, 2*4000 and 3500 give 0, 4000, 8000, 11500.
        /// </summary>
        private List<double> ProcessGridCoordinates(string[] coordinates)
        {
            List<double> doubleCoords = new List<double>();
            foreach (string coordinate in coordinates)
            {
                if (coordinate.Contains('*'))
                {
                    string[] arrayCoords = coordinate.Split(new char[] { '*' }, StringSplitOptions.RemoveEmptyEntries);
                    // The multiplier is parsed with the current culture and the distance with the
                    // invariant culture. A parse failure propagates as an exception, and a
                    // multiplier of zero or less adds nothing.
                    int multiplier = int.Parse(arrayCoords[0]);
                    double distance = double.Parse(arrayCoords[1], CultureInfo.InvariantCulture);
                    for (int i = 1; i <= multiplier; i++)
                    {
                        // LastOrDefault gives 0 on an empty list, so the first value counts from
                        // the origin.
                        doubleCoords.Add(doubleCoords.LastOrDefault() + distance);
                    }
                }
                else
                {
                    doubleCoords.Add(doubleCoords.LastOrDefault() + double.Parse(coordinate, CultureInfo.InvariantCulture));
                }
            }
            return doubleCoords;
        }

        /// <summary>
        /// Returns the direction with unit length, so extension distances scaled by it are in model
        /// units.
        /// </summary>
        private Vector3 ConvertDirection(Vector vector)
        {
            Vector3 direction = new Vector3(vector.X, vector.Y, vector.Z);
            return direction.GetNormalizedCopy();
        }

        /// <summary>
        /// Copies the components without scaling or offset, so exported positions keep Tekla's
        /// units and origin.
        /// </summary>
        private Vector3 ConvertPosition(TCPoint point)
        {
            return new Vector3(point.X, point.Y, point.Z);
        }

    }
}
