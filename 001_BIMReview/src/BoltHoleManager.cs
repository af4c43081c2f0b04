/*
 * Keeps per-part hole data and the screw catalogue used to size bolt heads, nuts and washers. The
 * constructor reads screwdb.db from the model folder or the XS_PROFDB folder into four item lists.
 * GetBoltType and the Get…Parameters methods search those lists by exact name and fall back to
 * defaults derived from the bolt diameter. CalculateHoles builds and caches one
 * HoleGroupCollection per part GUID, passing this manager in, and the Get… hole methods only
 * return what is already cached.
 */
using System;
using System.Collections.Generic;
using ACELibrary;
using Tekla.Structures;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using System.IO;

namespace BIMReview
{
    internal class BoltHoleManager
    {
        /// <summary>
        /// If the model info is null, no database is read and every lookup falls back to its
        /// defaults.
        /// </summary>
        internal BoltHoleManager(Model model)
        {
            PartHoleGroups = new Dictionary<Guid, HoleGroupCollection>();
            ComplexBoltGroups = new Dictionary<Guid, ComplexBoltGroup>();
            
            ModelInfo modelInfo = model.GetInfo();
            if (modelInfo != null)
            {
                ReadScrewDBFile(modelInfo.ModelPath);
            }
        }

        internal Dictionary<Guid, HoleGroupCollection> PartHoleGroups { get; set; }
        internal Dictionary<Guid, ComplexBoltGroup> ComplexBoltGroups { get; set; }

        /// <summary>
        /// Builds the collection once per part GUID. Later calls return the cached collection and
        /// ignore the solid passed in.
        /// </summary>
        internal HoleGroupCollection CalculateHoles(Part part, Solid solid)
        {
            HoleGroupCollection holeGroups = null;
            if (!PartHoleGroups.TryGetValue(part.Identifier.GUID, out holeGroups))
            {
                holeGroups = new HoleGroupCollection(part, solid, this);
                PartHoleGroups.Add(part.Identifier.GUID, holeGroups);
            }

            return holeGroups;
        }

        /// <summary>
        /// Returns null for parts never passed to CalculateHoles. Otherwise EliminateHoles runs on
        /// the cached collection on every call before it is returned.
        /// </summary>
        internal HoleGroupCollection GetHoleGroupCollection(Guid partGuid)
        {
            HoleGroupCollection holeGroups = null;
            if (PartHoleGroups.TryGetValue(partGuid, out holeGroups))
            {
                holeGroups.EliminateHoles();
            }

            return holeGroups;
        }

        /// <summary>
        /// Returns null when either the part or the bolt group has no cached entry.
        /// </summary>
        internal HoleCollection GetHoleCollection(Guid partGuid, Guid boltGroupGuid)
        {
            HoleCollection holes = null;
            HoleGroupCollection holeGroups = null;
            if (PartHoleGroups.TryGetValue(partGuid, out holeGroups))
            {
                holeGroups.HoleCollections.TryGetValue(boltGroupGuid, out holes);
            }

            return holes;
        }

        /// <summary>
        /// Calls ResolveHoles on every complex group currently registered in ComplexBoltGroups.
        /// </summary>
        internal void ResolveComplexHoles()
        {
            foreach (ComplexBoltGroup complexBolt in ComplexBoltGroups.Values)
            {
                complexBolt.ResolveHoles();
            }
        }

        #region ##### Database handling #####

        List<BoltItem> mBoltItems = new List<BoltItem>();
        List<NutItem> mNutItems = new List<NutItem>();
        List<StudItem> mStudItems = new List<StudItem>();
        List<WasherItem> mWasherItems = new List<WasherItem>();
        
        /// <summary>
        /// Defaults to BoltXOX when no item matches. The stud list is searched after the bolt list,
        /// so a name present in both is reported as Stud.
        /// </summary>
        internal ScrewItemType GetBoltType(string name)
        {
            ScrewItemType itemType = ScrewItemType.BoltXOX;

            foreach (BoltItem boltItem in mBoltItems)
            {
                if (boltItem.Name == name)
                {
                    itemType = boltItem.Type;
                    break;
                }
            }

            foreach (StudItem studItem in mStudItems)
            {
                if (studItem.Name == name)
                {
                    itemType = ScrewItemType.Stud;
                    break;
                }
            }

            return itemType;
        }

        /// <summary>
        /// Defaults scale with the bolt diameter; for example, diameter 20 gives thickness 3, outer
        /// 40 and inner 20. The first washer with the given name replaces all three.
        /// </summary>
        internal void GetWasherParameters(string name, double boltDiameter, out double washerThickness,
            out double outerDiameter, out double innerDiameter)
        {
            washerThickness = 3.0;
            outerDiameter = 2.0 * boltDiameter;
            innerDiameter = boltDiameter;

            foreach (WasherItem washItem in mWasherItems)
            {
                if (washItem.Name == name)
                {
                    washerThickness = washItem.RealThick;
                    outerDiameter = washItem.OuterDiam;
                    innerDiameter = washItem.InnerDiam;
                    break;
                }
            }
        }

        /// <summary>
        /// A matching bolt always sets the height. The span size comes from SpanSize when positive,
        /// otherwise from sin 60° times TopDiam (TopDiam 30 gives about 25.98), otherwise the
        /// default is kept. The loop has no break, so the last matching item wins.
        /// </summary>
        internal void GetXOXBoltHeadParameters(string name, double boltDiameter, out double height, out double spanSize)
        {
            height = 10.0;
            spanSize = 1.5 * boltDiameter;  // For 30 and 45 degree bolt heads, this should be enough for our purposes, unless the database has been corrupted.

            foreach (BoltItem boltItem in mBoltItems)
            {
                if (boltItem.Name == name)
                {
                    height = boltItem.TopThick;
                    if (boltItem.SpanSize > 0.0)
                    {
                        spanSize = boltItem.SpanSize;
                    }
                    else if (boltItem.TopDiam > 0.0)
                    {
                        spanSize = Math.Sin(Math.PI / 3.0) * boltItem.TopDiam;
                    }
                }
            }
        }

        /// <summary>
        /// Only a positive TopDiam replaces the 2 × diameter default, and the last such match wins.
        /// </summary>
        internal void GetCSKBoltHeadParameters(string name, double boltDiameter,  out double diameter)
        {
            diameter = 2.0 * boltDiameter;

            foreach (BoltItem boltItem in mBoltItems)
            {
                if (boltItem.Name == name && boltItem.TopDiam > 0.0)
                {
                    diameter = boltItem.TopDiam;
                }
            }
        }

        /// <summary>
        /// Defaults scale with the bolt diameter; for example, 20 gives height 14 and diameter 50.
        /// A matching item overrides both with its stored values, even when they are zero.
        /// </summary>
        internal void GetCupHeadParameters(string name, double boltDiameter, out double height, out double diameter)
        {
            height = 0.7 * boltDiameter;
            diameter = boltDiameter * 2.5;

            foreach (BoltItem boltItem in mBoltItems)
            {
                if (boltItem.Name == name)
                {
                    height = boltItem.TopThick;
                    diameter = boltItem.TopDiam;
                }
            }
        }
        
        /// <summary>
        /// A matching nut replaces all three values, and the last match wins.
        /// </summary>
        internal void GetNutParameters(string name, double boltDiameter, out double height,
            out double spanSize, out double innerDiameter)
        {
            height = 10.0;
            spanSize = 1.5 * boltDiameter;  // For 30 and 45 degree bolt heads, this should be enough for our purposes, unless the database has been corrupted.
            innerDiameter = boltDiameter;

            foreach (NutItem nutItem in mNutItems)
            {
                if (nutItem.Name == name)
                {
                    height = nutItem.RealThick;
                    spanSize = nutItem.SpanSize;
                    innerDiameter = nutItem.InnerDiam;
                }
            }
        }

        /// <summary>
        /// A screwdb.db in the model folder takes precedence over one in the XS_PROFDB folder. If
        /// neither exists, or reading throws, the exception is swallowed and lookups use whatever
        /// the lists hold, falling back to defaults.
        /// </summary>
        private void ReadScrewDBFile(string modelPath)
        {
            try
            {
                string screwDBFile = Path.Combine(modelPath, "screwdb.db");
                if (!File.Exists(screwDBFile))
                {
                    string installationPath = null;
                    if (TeklaStructuresSettings.GetAdvancedOption("XS_PROFDB", ref installationPath))
                    {
                        screwDBFile = Path.Combine(installationPath, "screwdb.db");
                    }
                }
                if (File.Exists(screwDBFile))
                {
                    ScrewItem.ReadScrewDBFile(screwDBFile, mBoltItems, mNutItems, mStudItems, mWasherItems);
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion
    }
}
