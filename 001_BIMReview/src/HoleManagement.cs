/*
 * Builds, per part, the bolt holes that each of its bolt groups cuts through the part's solid, and
 * flags holes that overlap holes of another group. HoleGroupCollection walks the part's bolt
 * groups, skips studs and GUIDs already seen, and builds a HoleCollection for each. That
 * constructor intersects a line through each bolt position with the solid and keeps the entry and
 * exit points. Complex groups (countersunk, or slotted with a hole flag set) are also registered
 * in the BoltHoleManager's shared ComplexBoltGroups dictionary. EliminateHoles then works on the
 * finished dictionary to mark overlaps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Tekla.Structures.Model;
using Tekla.Structures.Geometry3d;

namespace BIMReview
{
    /// <summary>
    /// Holds one bolt group's holes through one solid, together with the group's shared radius,
    /// coordinate system and complexity flags.
    /// </summary>
    internal class HoleCollection : List<BoltHole>
    {
        #region Constructors

        internal HoleCollection(BoltGroup boltGroup, Solid solid, BoltHoleManager boltHoleManager)
        {
            // The group's coordinate system supplies the axis each bolt line runs along and the
            // origin used for the height comparison below.
            BoltGroupCoords = boltGroup.GetCoordinateSystem();

            Hashtable ht = new Hashtable();
            boltGroup.GetStringReportProperties(new ArrayList() { "NAME" }, ref ht);
            string boltName = ht["NAME"] as string;

            // Radius is half of bolt size plus tolerance, e.g. size 20 and tolerance 2 give 11.
            Radius = 0.5 * (boltGroup.BoltSize + boltGroup.Tolerance);
            Countersunk = false;
            // A countersunk bolt type makes the group complex; otherwise Complex keeps its default
            // of false.
            if (boltHoleManager.GetBoltType(boltName) == ScrewItemType.BoltCSK)
            {
                Complex = true;
                Countersunk = true;
            }

            // Slot sizes only make the group complex when at least one of the five hole flags is
            // set.
            if (boltGroup.Hole1 || boltGroup.Hole2 || boltGroup.Hole3 || boltGroup.Hole4 || boltGroup.Hole5)
            {
                if (boltGroup.SlottedHoleX > 0 || boltGroup.SlottedHoleY > 0)
                    Complex = true;
            }

            Vector axisZ = BoltGroupCoords.AxisZ();

            foreach (Point boltPos in boltGroup.BoltPositions)
            {
                // The segment spans CutLength centred on the bolt position, e.g. CutLength 100
                // reaches 50 to either side along the Z axis.
                Point p1 = boltPos + 0.5 * boltGroup.CutLength * axisZ;
                Point p2 = boltPos - 0.5 * boltGroup.CutLength * axisZ;

                var line = new LineSegment(p1, p2);

                var intersectionPoints = solid.Intersect(line);

                // Only an exact entry and exit pair gives a hole; zero, one or more than two
                // crossings leave this bolt without a hole.
                if (intersectionPoints.Count == 2)
                {
                    Point first = intersectionPoints[0] as Point;
                    Point second = intersectionPoints[1] as Point;

                    // Heights are projections on the group's Z axis measured from its origin, and
                    // the higher point is passed first, so heights 30 and -10 give BoltHole(first,
                    // second).
                    double firstHeight = axisZ.Dot((first - BoltGroupCoords.Origin).ToVector());
                    double secondHeight = axisZ.Dot((second - BoltGroupCoords.Origin).ToVector());

                    if (firstHeight > secondHeight)
                        Add(new BoltHole(first, second));
                    else
                        Add(new BoltHole(second, first));
                }
            }
        }

        #endregion

        #region Properties

        internal bool Countersunk { get; set; }

        internal double Radius { get; set; }

        internal bool Complex { get; set; }

        internal CoordinateSystem BoltGroupCoords { get; set; }

        internal SlotDefinition SlotDefinition { get; set; }

        #endregion
    }

    internal class HoleGroupCollection
    {
        #region Constructors

        /// <summary>
        /// Builds one HoleCollection per distinct bolt group GUID of the part, and sets
        /// ContainsComplex when any of them is complex.
        /// </summary>
        internal HoleGroupCollection(Part part, Solid solid, BoltHoleManager boltHoleManager)
        {
            HoleCollections = new Dictionary<Guid, HoleCollection>();
            ContainsComplex = false;

            ModelObjectEnumerator boltEnum = part.GetBolts();

            while (boltEnum.MoveNext())
            {
                BoltGroup boltGroup = boltEnum.Current as BoltGroup;

                // Groups with an empty GUID are skipped; the GUID keys both HoleCollections and
                // ComplexBoltGroups.
                if (boltGroup != null && boltGroup.Identifier.GUID != Guid.Empty)
                {
                    Hashtable ht = new Hashtable();
                    boltGroup.GetStringReportProperties(new ArrayList() { "NAME" }, ref ht);

                    // If NAME is not reported, the stud check is skipped and the group is
                    // processed.
                    if (ht.Count > 0)
                    {
                        ScrewItemType boltType = boltHoleManager.GetBoltType(ht["NAME"].ToString());

                        if (boltType == ScrewItemType.Stud)
                            continue;
                    }

                    // A GUID already seen is not built twice, so the first occurrence wins.
                    if (HoleCollections.ContainsKey(boltGroup.Identifier.GUID))
                        continue;
                    else
                    {
                        HoleCollection newHC = new HoleCollection(boltGroup, solid, boltHoleManager);
                        HoleCollections.Add(boltGroup.Identifier.GUID, newHC);

                        if (newHC.Complex)
                            ContainsComplex = true;

                        #region Complex Bolts

                        if (newHC.Complex)
                        {
                            ComplexBoltGroup matchedCBG = null;

                            // ComplexBoltGroups lives on the manager, so one ComplexBoltGroup
                            // collects the HoleCollections of every part built with the same
                            // manager that the group crosses.
                            if (!boltHoleManager.ComplexBoltGroups.TryGetValue(boltGroup.Identifier.GUID, out matchedCBG))
                            {
                                matchedCBG = new ComplexBoltGroup(boltGroup, newHC.Countersunk);
                                boltHoleManager.ComplexBoltGroups.Add(boltGroup.Identifier.GUID, matchedCBG);
                            }

                            matchedCBG.HoleCollectionList.Add(newHC);
                        }

                        #endregion
                    }
                }
            }
        }

        #endregion

        #region Properties

        internal Dictionary<Guid, HoleCollection> HoleCollections { get; set; }

        internal bool ContainsComplex { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Compares each ordered pair of different collections, every hole against every hole, and
        /// marks the second collection's hole eliminated when Contains reports true with both
        /// radii. Since both orders are visited, either hole of a pair can be marked. Holes within
        /// one collection are never compared, and flags are only set, never cleared.
        /// </summary>
        internal void EliminateHoles()
        {
            var valuesArr = HoleCollections.Values.ToArray();

            for (var i = 0; i < valuesArr.Length; i++)
            {
                for (var j = 0; j < valuesArr.Length; j++)
                {
                    if (i == j)
                        continue;
                    else
                    {
                        HoleCollection h1 = valuesArr[i];
                        HoleCollection h2 = valuesArr[j];

                        foreach (BoltHole boltHole1 in h1)
                        {
                            foreach (BoltHole boltHole2 in h2)
                            {
                                if (boltHole1.Contains(boltHole2, h1.Radius, h2.Radius))
                                    boltHole2.Eliminated = true;
                            }
                        }
                    }
                }
            }
        }

        #endregion
    }
}
