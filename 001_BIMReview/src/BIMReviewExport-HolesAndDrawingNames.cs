using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Tekla.Structures;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Color = System.Drawing.Color;

namespace BIMReview
{
    internal sealed partial class BIMReviewExport
    {
        #region Hole counting
        /// <summary>
        /// Let's work out how many holes to create for the part based on its geometry and height and how many boltpositions are defined in the boltgroup
        /// </summary>
        /// <param name="teklaPart"></param>
        /// <param name="bolt"></param>
        /// <returns>a count of the holes that we should place</returns>
        private static int CalculateHoleCountForProfileWithFlanges(Part teklaPart, BoltGroup bolt)
        {
            // Counts each bolt position twice when the bolt segment reaches both flange test
            // points, meaning the bolts pass through both flanges. Otherwise it counts one hole
            // per position.
            CoordinateSystem boltPlane = bolt.GetCoordinateSystem();
            CoordinateSystem sys = teklaPart.GetCoordinateSystem();

            double halfCutLength = bolt.CutLength / 2.0;
            double halfHeight = 0.0;
            teklaPart.GetReportProperty("HEIGHT", ref halfHeight);
            halfHeight = halfHeight / 2.0;
            double flangeThickness = 0.0;
            teklaPart.GetReportProperty("PROFILE.FLANGE_THICKNESS", ref flangeThickness);

            // Profiles without a flange thickness report zero, so plate thickness is used in its
            // place.
            if (flangeThickness == 0.0)
                teklaPart.GetReportProperty("PROFILE.PLATE_THICKNESS", ref flangeThickness);

            // The bolt axis is the normal of the bolt plane. The web intersect is where the part
            // origin projects onto that axis.
            Vector boltNormal = Vector.Cross(boltPlane.AxisX, boltPlane.AxisY);
            var boltLine = new Line(boltPlane.Origin, boltPlane.Origin + (Point)boltNormal);
            Point webIntersect = Projection.PointToLine(sys.Origin, boltLine);

            Vector webVector = (new Line(boltPlane.Origin, webIntersect)).Direction;

            webVector.Normalize();

            // The bolt segment is CutLength long and centred on the bolt origin, along the
            // direction from the bolt origin toward the part axis.
            Point webStart = new Point(boltPlane.Origin) + halfCutLength * (Point)webVector;
            Point webEnd = new Point(boltPlane.Origin) - halfCutLength * (Point)webVector;

            var boltSegment = new LineSegment(webStart, webEnd);

            // This is half the height less one flange thickness, which is the inner face of each
            // flange. For example, height 300 and flange 10 place the test points 140 either side
            // of the web intersect.
            double distFromEdge = halfHeight - flangeThickness;
            Point testStart = new Point(webIntersect) + distFromEdge * (Point)webVector;
            Point testEnd = new Point(webIntersect) - distFromEdge * (Point)webVector;
            double startDistance = Distance.PointToLineSegment(testStart, boltSegment);
            double endDistance = Distance.PointToLineSegment(testEnd, boltSegment);

            // For now we only consider the case below we may need more rules in the future
            if (startDistance == 0.0 && endDistance == 0.0)
                return bolt.BoltPositions.Count * 2;

            return bolt.BoltPositions.Count;

        }

        /// <summary>
        /// Handle special profiles like plates
        /// </summary>
        /// <param name="teklaModel"></param>
        /// <param name="teklaPart"></param>
        /// <param name="bolt"></param>
        /// <returns></returns>
        private static int CalculateHoleCountForSpecialProfiles(Model teklaModel, Part teklaPart, BoltGroup bolt)
        {
            var holeDepths = new List<double>();

            // Solid and bolt positions are read in the bolt's coordinate system, so the bolt axis
            // is local Z.
            teklaModel.GetWorkPlaneHandler().SetCurrentTransformationPlane(new TransformationPlane(bolt.GetCoordinateSystem()));
            teklaPart.Select();

            var solid = teklaPart.GetSolid();

            bolt.Select();
                       
            // Each test segment is CutLength long and centred on a bolt position along local Z.
            var boltDepth = new Vector(0, 0, bolt.CutLength);

            foreach (Point p in bolt.BoltPositions)
            {
                Point sp = p - 0.5 * boltDepth;
                Point ep = p + 0.5 * boltDepth;
                ArrayList intersections = solid.Intersect(sp, ep);

                // for convex shapes like a rectangle or circle there should always
                // only be a point at the beginnging and a point at the end, but for non-convex shapes
                // there can be many points, let's skip those cases for now.
                if (intersections.Count % 2 != 0)
                    continue;

                // Intersections come in entry/exit pairs. Each pair gives one material thickness,
                // so a position can add several depths.
                for (int i = 0; i < intersections.Count; i = i + 2)
                {
                    holeDepths.Add(Distance.PointToPoint(intersections[i] as Point, intersections[i + 1] as Point));
                }
            }

            return holeDepths.Count;
        }
        #endregion

        #region Hole calculating
        /// <summary>
        /// Get the area and volume of the holes attached to the part
        /// </summary>
        /// <param name="teklaModel"></param>
        /// <param name="bolt"></param>
        /// <param name="teklaPart"></param>
        /// <param name="area"></param>
        /// <param name="volume"></param>
        private void CalculateSingleHoleAreaVolume(Model teklaModel, BoltGroup bolt, Part teklaPart, out double area, out double volume)
        {
            // Maps each slotted part to its index in the bolting order. That index later decides
            // slot rotation.
            Dictionary<Identifier, int> slottedPartIdentifiers = GetPartsThatHaveSlots(bolt);

            double boltGroupDiameter = 0;

            bolt.GetReportProperty("HOLE.DIAMETER", ref boltGroupDiameter);

            // get the hole height to accuratly calculate its wetted area
            // there is a DSTV problem with this number since the geometry can be off!
            double holeHeight = GetHoleHeight(teklaModel, teklaPart, bolt);

            // The radius squared is rounded to a whole number. Diameter 22
            // gives 121, and diameter 17 gives 72.25, which rounds to 72.
            double radiusSquared = Math.Round(Math.Pow(boltGroupDiameter / 2.0, 2));

            // if all else fails, the minimum we can report for a hole is its height and depth, be aware this is causing wetted area problems in DSTV but its the best we can do
            area = Math.PI * radiusSquared;
            // Volume is a plain cylinder: circle area times plate thickness at the hole.
            volume = area * holeHeight;

            // total area for block of metal with holes
            area = area * 2.0 - (Math.PI * boltGroupDiameter) * holeHeight;

            // If the part has slotted holes
            if (slottedPartIdentifiers.ContainsKey(teklaPart.Identifier))
            {
                // Both the area and the volume from the round-hole case are replaced here.
                SlottedBoltAreaVolume(bolt, slottedPartIdentifiers, teklaPart, holeHeight, boltGroupDiameter, out area, out volume);
            }
        }

        private double GetHoleHeight(Model teklaModel, Part teklaPart, BoltGroup bolt)
        {
            double holeHeight = 0.0;

            string teklaPartType = String.Empty;
            teklaPart.GetReportProperty("PROFILE_TYPE", ref teklaPartType);

            // Only web-and-flange profiles use catalogue thicknesses. Every other type measures
            // the solid.
            switch (IdentifyPartType(teklaPartType))
            {
                case ProfileTypes.ProfileWithWebAndFlanges:
                    holeHeight = HoleHeightForWebAndFlangeProfiles(teklaModel, teklaPart, bolt);
                    break;
                case ProfileTypes.SpecialProfiles:
                default:
                    holeHeight = HoleHeightForSpecialShapedParts(teklaModel, teklaPart, bolt);
                    break;
            }

            return holeHeight;
        }

        private double HoleHeightForSpecialShapedParts(Model teklaModel, Part teklaPart, BoltGroup bolt)
        {
            double height = 0.0;
            IEnumerable<double> holeDimensions = GetBoltHoleDepths(teklaModel, teklaPart, bolt);

            // Only the first measured depth is used. With no depths the height stays zero, so
            // volume and wall area are zero.
            if (holeDimensions.Count() > 0)
                height = holeDimensions.FirstOrDefault();

            return height;
        }

        private IEnumerable<double> GetBoltHoleDepths(Model teklaModel, Part teklaPart, BoltGroup bolt)
        {
            var holeDepths = new List<double>();

            try
            {
                teklaModel.GetWorkPlaneHandler().SetCurrentTransformationPlane(new TransformationPlane(bolt.GetCoordinateSystem()));
                teklaPart.Select();

                var solid = teklaPart.GetSolid();

                bolt.Select();

                var boltDepth = new Vector(0, 0, bolt.CutLength);

                foreach (Point p in bolt.BoltPositions)
                {
                    Point sp = p - 0.5 * boltDepth;
                    Point ep = p + 0.5 * boltDepth;
                    ArrayList intersections = solid.Intersect(sp, ep);

                    // for convex shapes like a rectangle or circle there should always
                    // only be a point at the beginnging and a point at the end, but for non-convex shapes
                    // there can be many points, let's skip those cases for now.
                    if (intersections.Count % 2 != 0)
                        continue;

                    for (int i = 0; i < intersections.Count; i = i + 2)
                    {
                        holeDepths.Add(Distance.PointToPoint(intersections[i] as Point, intersections[i + 1] as Point));
                    }
                }

                return holeDepths;
            }
            catch (Exception)
            {
                return holeDepths;
            }
        }

        private double HoleHeightForWebAndFlangeProfiles(Model teklaModel, Part teklaPart, BoltGroup bolt)
        {
            double holeHeight = 0.0;
            // GetBoltGroupLocation switches to the part plane, so the caller's plane is saved here
            // and put back afterwards.
            var currentPlane = teklaModel.GetWorkPlaneHandler().GetCurrentTransformationPlane();
            var boltLocation = GetBoltGroupLocation(teklaModel, teklaPart, bolt);
            teklaModel.GetWorkPlaneHandler().SetCurrentTransformationPlane(currentPlane);

            switch (boltLocation)
            {
                case BoltGroupLocation.BoltIsOnWeb:
                    teklaPart.GetReportProperty("PROFILE.WEB_THICKNESS", ref holeHeight);
                    if (holeHeight == 0.0)
                        teklaPart.GetReportProperty("PROFILE.PLATE_THICKNESS", ref holeHeight);
                    break;
                case BoltGroupLocation.BoltIsOnFlange:
                default:
                    teklaPart.GetReportProperty("PROFILE.FLANGE_THICKNESS", ref holeHeight);
                    if (holeHeight == 0.0)
                        teklaPart.GetReportProperty("PROFILE.PLATE_THICKNESS", ref holeHeight);
                    break;
            }

            return holeHeight;
        }

        private BoltGroupLocation GetBoltGroupLocation(Model teklaModel, Part teklaPart, BoltGroup bolt)
        {
            // In part coordinates, the plane through the origin with normal Z is treated as the
            // web plane test.
            teklaModel.GetWorkPlaneHandler().SetCurrentTransformationPlane(new TransformationPlane(teklaPart.GetCoordinateSystem()));

            if (bolt != null)
            {
                CoordinateSystem sys = bolt.GetCoordinateSystem();

                Vector boltNormal = Vector.Cross(sys.AxisX, sys.AxisY);
                var boltLine = new Line(sys.Origin, boltNormal);
                var profileWebPlane = new GeometricPlane(new Point(0, 0, 0), new Vector(0, 0, 1));

                // A bolt axis not parallel to the part's XY plane is classed as a web bolt. A
                // parallel axis with at least one position is classed as a flange bolt.
                bool parallel = Parallel.LineToPlane(boltLine, profileWebPlane);
                if (!parallel)
                    return BoltGroupLocation.BoltIsOnWeb;

                if (bolt.BoltPositions.Count > 0)
                {
                    return BoltGroupLocation.BoltIsOnFlange;
                }

                return BoltGroupLocation.BoltIsOnWeb;
            }
            else
            {
                // A null bolt falls back to flange thickness.
                return BoltGroupLocation.BoltIsOnFlange;
            }
        }

        private Dictionary<Identifier, int> GetPartsThatHaveSlots(BoltGroup bolt)
        {
            var slottedPartIdentifiers = new Dictionary<Identifier, int>();

            // Check if any of the holes contain slotted bolts
            if (
                bolt.Hole1 && bolt.Hole2 && bolt.Hole3 && bolt.Hole4 && bolt.Hole5
                    ||
                (bolt.SlottedHoleX > 0 && bolt.SlottedHoleY > 0 || bolt.HoleType == BoltGroup.BoltHoleTypeEnum.HOLE_TYPE_SLOTTED))
            {
                var partsToBolt = PartsBoltedInOrder(bolt);

                // HoleN applies to the Nth part in bolting order. Parts beyond the list length are
                // skipped.
                if (bolt.Hole1 && partsToBolt.Count > 0)
                    slottedPartIdentifiers.Add(partsToBolt[0].Identifier, 0);

                if (bolt.Hole2 && partsToBolt.Count > 1)
                    slottedPartIdentifiers.Add(partsToBolt[1].Identifier, 1);

                if (bolt.Hole3 && partsToBolt.Count > 2)
                    slottedPartIdentifiers.Add(partsToBolt[2].Identifier, 2);

                if (bolt.Hole4 && partsToBolt.Count > 3)
                    slottedPartIdentifiers.Add(partsToBolt[3].Identifier, 3);

                if (bolt.Hole5 && partsToBolt.Count > 4)
                    slottedPartIdentifiers.Add(partsToBolt[4].Identifier, 4);
            }
            return slottedPartIdentifiers;
        }

        public static List<Part> PartsBoltedInOrder(BoltGroup bolts)
        {
            // Get parts in the order of command line entry
            var orderedParts = new List<Part>();

            if (bolts != null && bolts.BoltPositions.Count > 0)
            {
                var firstBoltPosition = bolts.BoltPositions[0] as Point;
                if (firstBoltPosition != null)
                {
                    var boltCs = bolts.GetCoordinateSystem();
                    // Crossing Y with X gives the opposite of the bolt-plane normal. Half the cut
                    // length along it reaches one end of the bolt.
                    var boltVector = (0.5 * bolts.CutLength) * (Vector.Cross(boltCs.AxisY, boltCs.AxisX).GetNormal());
                    var boltEndPosition = firstBoltPosition + boltVector;

                    // This will be the line we use to order these bolts in parallel lines
                    var boltLine = new LineSegment(firstBoltPosition - boltVector, boltEndPosition);

                    // create a list of hierarchical bolts to check each part for bolt intersection
                    Dictionary<Identifier, Part> partsToCheck = new Dictionary<Identifier, Part>();

                    if (bolts.PartToBoltTo != null)
                        partsToCheck.Add(bolts.PartToBoltTo.Identifier, bolts.PartToBoltTo);

                    if (bolts.PartToBeBolted != null && !partsToCheck.ContainsKey(bolts.PartToBeBolted.Identifier))
                        partsToCheck.Add(bolts.PartToBeBolted.Identifier, bolts.PartToBeBolted);

                    foreach (Part part in bolts.GetOtherPartsToBolt())
                    {
                        if (part != null && !partsToCheck.ContainsKey(part.Identifier))
                        {
                            partsToCheck.Add(part.Identifier, part);
                        }
                    }

                    // Sorting by signed distance from the first bolt position gives the order the
                    // bolt passes through the parts.
                    var boltedParts = new SortedDictionary<double, Part>();
                    foreach (var candidatePart in partsToCheck.Values)
                    {
                        // Calculate the distantfrom the bolts first position to the parts first intersecting bolt face
                        var intersections = candidatePart.GetSolid().Intersect(boltLine);
                        // Even indices are entry points. (Count + 1) / 2 still reads the last
                        // entry when the count is odd.
                        int numIntersects = (intersections.Count + 1) / 2;
                        for (int i = 0; i < numIntersects; i++)
                        {
                            double dist = Distance.PointToPoint((Point)intersections[2 * i], firstBoltPosition);
                            // Negate the distance if these are not in the same direction (not very robust for every situation)
                            // This happens in cases where the first hole is past the first two parts being bolted together
                            // Example, with shims etc...
                            Vector diff = new Vector((Point)intersections[2 * i] - firstBoltPosition);
                            // A negative dot product flips the sign. Entry points on the far side
                            // of the first position then sort before it.
                            if (Vector.Dot(boltVector.GetNormal(), diff.GetNormal()) < 0)
                                dist = -dist;

                            // When two entries share a distance, the part seen first keeps the
                            // slot.
                            if (!boltedParts.ContainsKey(dist))
                            {
                                boltedParts.Add(dist, candidatePart);
                            }
                        }
                    }

                    if (boltedParts.Count >= 1)
                    {
                        // Distinct keeps the first occurrence, so a part entered several times is
                        // placed by its nearest entry.
                        orderedParts = boltedParts.Values.Distinct().ToList();
                    }
                }
            }

            return orderedParts;
        }

        public bool GetSlotDimensions(BoltGroup bolt, Dictionary<Identifier, int> slottedPartIdentifiers, Part teklaPart, out double dimensionX, out double dimensionY)
        {
            int partIndex = 0;

            // Parts without slots, near-zero slot sizes, or oversized holes report 1 × 1 and
            // false. Those dimensions then fall to the both-axes case below.
            if (!slottedPartIdentifiers.TryGetValue(teklaPart.Identifier, out partIndex) ||
                    (bolt.SlottedHoleX < 0.001 && bolt.SlottedHoleY < 0.001 || bolt.HoleType == BoltGroup.BoltHoleTypeEnum.HOLE_TYPE_OVERSIZED))
            {
                dimensionX = 1;
                dimensionY = 1;
                return false;
            }

            dimensionX = bolt.SlottedHoleX;
            dimensionY = bolt.SlottedHoleY;

            // With parallel slots every part uses X and Y as given.
            if (bolt.RotateSlots == BoltGroup.BoltRotateSlotsEnum.BOLT_ROTATE_SLOTS_PARALLEL)
                return true;

            // Indices count from zero, so the first part in bolting order is even. EVEN rotation
            // swaps X and Y on parts 0, 2 and 4, and ODD rotation swaps them on parts 1 and 3.
            if ((partIndex & 1) == 0)
            {
                if (bolt.RotateSlots == BoltGroup.BoltRotateSlotsEnum.BOLT_ROTATE_SLOTS_EVEN)
                {
                    dimensionX = bolt.SlottedHoleY;
                    dimensionY = bolt.SlottedHoleX;
                }
            }
            else
            {
                if (bolt.RotateSlots == BoltGroup.BoltRotateSlotsEnum.BOLT_ROTATE_SLOTS_ODD)
                {
                    dimensionX = bolt.SlottedHoleY;
                    dimensionY = bolt.SlottedHoleX;
                }
            }

            return true;
        }

        /// <summary>
        /// Calculate the area and volume for slotted holes
        /// </summary>
        /// <param name="bolt"></param>
        /// <param name="slottedPartIdentifiers"></param>
        /// <param name="teklaPart"></param>
        /// <param name="holeHeight"></param>
        /// <param name="boltGroupDiameter"></param>
        /// <param name="area"></param>
        /// <param name="volume"></param>
        private void SlottedBoltAreaVolume(BoltGroup bolt, Dictionary<Identifier, int> slottedPartIdentifiers, Part teklaPart, double holeHeight, double boltGroupDiameter, out double area, out double volume)
        {
            double radiusSquared = Math.Round(Math.Pow(boltGroupDiameter / 2.0, 2));
            area = Math.PI * radiusSquared;

            double slotDimensionX = 0.0;
            double slotDimensionY = 0.0;

            // The returned flag is ignored. The dimensions are used either way.
            GetSlotDimensions(bolt, slottedPartIdentifiers, teklaPart, out slotDimensionX, out slotDimensionY);

            switch (SlottedDirectionType(slotDimensionX, slotDimensionY))
            {
                case SlotDirection.SlotOnBothAxes:
                    // If the part has a slotted hole on both axes
                    double cornerRadiusSquared = Math.Round(Math.Pow(boltGroupDiameter / 2.0, 2));
                    double widthSlot = slotDimensionX + boltGroupDiameter;
                    double heightSlot = slotDimensionY + boltGroupDiameter;

                    // The rectangle of the slot plus the diameter, minus the four square corners
                    // that rounded ends remove, which is (4 − π)r². For X 20, Y 10 and diameter 22
                    // this gives 42 × 32 − 0.858 × 121 ≈ 1240.1.
                    area = (widthSlot * heightSlot) - (4.0 - Math.PI) * cornerRadiusSquared;
                    volume = area * holeHeight;

                    // One straight side along each axis; the wall has two of each.
                    double straightSidesLength = slotDimensionX + slotDimensionY;

                    // then account for the hole
                    area = (area * 2.0) - ((Math.PI * boltGroupDiameter) + (straightSidesLength * 2.0)) * holeHeight;
                    break;
                case SlotDirection.SlotOnXAxis:
                default:
                    // If the part has a slotted hole only on the x-axis
                    area = area + slotDimensionX * boltGroupDiameter;
                    volume = area * holeHeight;

                    // The wall is the circumference plus the two straight sides of the slot.
                    area = (area * 2.0) - ((Math.PI * boltGroupDiameter) + (slotDimensionX * 2.0)) * holeHeight;
                    break;
                case SlotDirection.SlotOnYAxis:
                    // If the part has a slotted hole only on the y-axis
                    area = area + slotDimensionY * boltGroupDiameter;
                    volume = area * holeHeight;

                    area = (area * 2.0) - ((Math.PI * boltGroupDiameter) + (slotDimensionY * 2.0)) * holeHeight;
                    break;
            }
        }

        private SlotDirection SlottedDirectionType(double slotDimensionX, double slotDimensionY)
        {
            // Exactly zero on one axis picks a single-axis slot. Zero on both axes, or non-zero on
            // both, gives the both-axes case.
            if (slotDimensionX != 0 && slotDimensionY == 0)
            {
                return SlotDirection.SlotOnXAxis;
            }

            if (slotDimensionY != 0 && slotDimensionX == 0)
            {
                return SlotDirection.SlotOnYAxis;
            }

            return SlotDirection.SlotOnBothAxes;
        }

        private Color GetClassColour(string classString)
        {
            try
            {
                // An empty class, a class of zero, and any class that cannot be parsed all share
                // the class-zero colour.
                if (String.IsNullOrEmpty(classString))
                {
                    return ClassZeroColour;
                }

                int classNumber = int.Parse(classString, System.Globalization.CultureInfo.InvariantCulture);

                if (classNumber == 0)
                {
                    return ClassZeroColour;
                }

                // The modulo wraps class numbers around the palette. A negative class gives a
                // negative index, which throws and is caught below as class zero.
                int colourIndex = classNumber % BIMReviewExport.NumberOfClasses;

                return ClassColours[colourIndex];
            }
            catch
            {
                return ClassZeroColour;
            }
        }
        #endregion
        #region Drawing File Naming

        /// <summary>
        /// Get the file extension that should be used as the drawing output type.
        /// </summary>
        /// <param name="drawingDirectory"></param>
        /// <returns></returns>
        private string GetCommonDrawingFileExtension(string drawingDirectory)
        {
            // Both patterns are searched recursively under the drawing directory.
            List<string> allDrawingFiles = GetMultipleFiles(drawingDirectory, "*.dwg|*.pdf").ToList<string>();

            int drawingTypeCount_dwg = allDrawingFiles.Where(file => file.EndsWith(".dwg", StringComparison.OrdinalIgnoreCase)).Count();
            int drawingTypeCount_pdf = allDrawingFiles.Where(file => file.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase)).Count();

            // With no DWG files the result is PDF, and with no files at all it is also PDF. A tie
            // goes to DWG.
            if (drawingTypeCount_dwg == 0)
            {
                return ".pdf";
            }
            if (drawingTypeCount_pdf == 0)
            {
                return ".dwg";
            }
            else if (drawingTypeCount_pdf <= drawingTypeCount_dwg)
            {
                return ".dwg";
            }
            else
            {
                return ".pdf";
            }
        }

        private List<string> GetMultipleFiles(string drawingDirectory, string filters)
        {
            // Filters are separated by '|'.
            List<String>[] filesForType = new List<string>[filters.Split(new char[] { '|' }).Count()];

            string[] types = filters.Split(new char[] { '|' });

            for (int i = 0; i < types.Length; i = i + 1)
            {
                // SelectMany repeats the search once per character of the pattern. The name map
                // below collapses those repeats.
                filesForType[i] = types[i].SelectMany(filter => Directory.GetFiles(drawingDirectory, types[i], SearchOption.AllDirectories)).ToList<string>();
            }

            Dictionary<string, string> nameFileMap = new Dictionary<string, string>();

            // Append all drawings starting with the preferred drawing type
            for (int typeIdx = 0; typeIdx < filesForType.Length; typeIdx = typeIdx + 1)
            {
                for (int fileIdx = 0; fileIdx < filesForType[typeIdx].Count; fileIdx = fileIdx + 1)
                {
                    for (int searchTextIdx = 0; searchTextIdx < filesForType[typeIdx][fileIdx].Length; searchTextIdx = searchTextIdx + 1)
                    {
                        string filename = Path.GetFileNameWithoutExtension(filesForType[typeIdx][fileIdx]);
                        // The first file found per name without extension wins, so a DWG shadows a
                        // PDF of the same name because DWG is listed first.
                        if (!nameFileMap.ContainsKey(filename))
                        {
                            nameFileMap.Add(filename, filesForType[typeIdx][fileIdx]);
                        }
                    }
                }
            }

            return nameFileMap.Values.ToList<string>();
        }

        private string RemoveInvalidChars(string part, string replacementChar)
        {
            // Make sure our part of string is without any just illegal path characters
            if (part.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
                foreach (var c in Path.GetInvalidPathChars()) part = part.Replace(c.ToString(), replacementChar);

            // Make sure our part of string is without any just illegal file name characters
            if (part.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                foreach (var c in Path.GetInvalidFileNameChars()) part = part.Replace(c.ToString(), replacementChar);
            return part;
        }

        private string GetDrawingPlotFileName(string plotFileNameTemplate, ArrayList templateInputValues, Hashtable templatePartValues)
        {
            // Tokenise the template by using % as a delimiter.
            foreach (string tokenValue in plotFileNameTemplate.Split(new char[] { '%' }, StringSplitOptions.RemoveEmptyEntries).ToList<string>())
            {
                string replacementChar = "_";


                string tokenOption = tokenValue;

                // Test for replacement options (a replacement option is appended to the end of the token).
                if (tokenOption.EndsWith(".-"))
                {
                    // Replace the escaped token-character '.' with '-'
                    tokenOption = tokenOption.Replace(".-", string.Empty);
                    replacementChar = "-";
                }
                else if (tokenOption.EndsWith("."))
                {
                    // Remove the escaped token-character '.'
                    tokenOption = tokenOption.Replace(".", string.Empty);
                    replacementChar = string.Empty;
                }
                else if (tokenOption.Contains("?"))
                {
                    // Test for conditional: remove everything after the conditional seperator char
                    int indexOf = tokenOption.IndexOf('?');
                    tokenOption = tokenOption.Substring(0, indexOf);
                }

                // Test for array indexing.
                bool isArrayValue = false;
                string tokenArrayIndex = string.Empty;
                // For an array token, the text after the colon is itself used as the lookup key
                // below.
                if (tokenOption.Contains(':'))
                {
                    isArrayValue = true;
                    int indexOf = tokenOption.IndexOf(':');
                    tokenArrayIndex = tokenOption.Substring(indexOf + 1);
                }

                // get the plot file name token value
                string reportKey = TemplateNameReportKeyMap[tokenOption];

                // if the token is a drawing name, and an associative name has already been calculated, use that name.
                if (!string.IsNullOrWhiteSpace(reportKey) && templatePartValues.ContainsKey(reportKey))
                {
                    switch (reportKey)
                    {
                        case "DRAWING.NAME_BASE":
                            // If the token is a drawing name, and an associative name has already been calculated, use that name.
                            string associativeName = string.Empty;
                            string assocNameValue = templatePartValues[reportKey].ToString();
                            string nameTokenReplacementChar = tokenValue.Replace("DRAWING_NAME", string.Empty).Replace("NAME", string.Empty);

                            if (!string.IsNullOrWhiteSpace(assocNameValue))
                            {
                                if (nameTokenReplacementChar == ".-")
                                {
                                    // We need to replace the "." with "-"
                                    associativeName = assocNameValue.Substring(1, assocNameValue.Length - 2).Replace('.', '-');
                                }
                                else if (nameTokenReplacementChar == ".")
                                {
                                    // Replace dots with empty string
                                    associativeName = assocNameValue.Substring(1, assocNameValue.Length - 2).Replace(".", string.Empty);
                                }
                                else
                                {
                                    // No escaped syntax, so replace "." with "_"
                                    associativeName = assocNameValue.Substring(1, assocNameValue.Length - 2).Replace('.', '_');
                                }
                            }

                            plotFileNameTemplate = plotFileNameTemplate.Replace("%" + tokenValue + "%", RemoveInvalidChars(associativeName, replacementChar));
                            break;
                        case "DRAWING.REVISION.NUMBER":
                            if (tokenValue.Contains("?"))
                            {
                                int indexOf = tokenValue.IndexOf('?');
                                string conditionalOutput = tokenValue.Substring(indexOf + 1);

                                // The revision value must be stored as a boxed int, or the cast
                                // throws.
                                if ((int)templatePartValues[reportKey] == 0)
                                {
                                    plotFileNameTemplate = plotFileNameTemplate.Replace("%" + tokenValue + "%", string.Empty);
                                }
                                else
                                {
                                    plotFileNameTemplate = plotFileNameTemplate.Replace("%" + tokenValue + "%", conditionalOutput);
                                }
                            }
                            else
                            {
                                int revisionValue = (int)templatePartValues[reportKey];

                                // A revision of zero or less is left out of the name.
                                if (revisionValue > 0)
                                {
                                    string revStr = revisionValue.ToString();
                                    plotFileNameTemplate = plotFileNameTemplate.Replace("%" + tokenValue + "%", revStr);
                                }
                                else
                                {
                                    plotFileNameTemplate = plotFileNameTemplate.Replace("%" + tokenValue + "%", string.Empty);
                                }
                            }
                            break;
                        case "DRAWING.REVISION.MARK":
                        case "DRAWING.TITLE":
                        case "DRAWING.USERDEFINED.DRAWING_USERFIELD_1":
                        case "DRAWING.USERDEFINED.DRAWING_USERFIELD_2":
                        case "DRAWING.USERDEFINED.DRAWING_USERFIELD_3":
                        case "DRAWING.USERDEFINED.DRAWING_USERFIELD_4":
                        case "DRAWING.USERDEFINED.DRAWING_USERFIELD_5":
                        case "DRAWING.USERDEFINED.DRAWING_USERFIELD_6":
                        case "DRAWING.USERDEFINED.DRAWING_USERFIELD_7":
                        case "DRAWING.USERDEFINED.DRAWING_USERFIELD_8":
                        case "DRAWING.USERDEFINED.DRAWING_USERFIELD_9":
                            // The parameter value was found in the report properties.
                            string reportValue = templatePartValues[reportKey].ToString();
                            plotFileNameTemplate = plotFileNameTemplate.Replace("%" + tokenValue + "%", RemoveInvalidChars(reportValue, replacementChar));
                            break;
                    }

                    // A mapped key always skips the later lookups, even when no case above matched
                    // it.
                    continue;
                }


                // If this is not the special case of template filename or revision, try the report keys
                //
                // Search the hashtable of tekla report properties first
                // note we can also test the value passed in with an array split. e.g. a token fileSplit could have an array split of ',' 
                // and a plot name %fileSplit:1% would give the first split.
                if (!string.IsNullOrWhiteSpace(tokenValue) && (templatePartValues.ContainsKey(tokenValue) || templatePartValues.ContainsKey(tokenArrayIndex)))
                {
                    // Array tokens are looked up by the text after the colon. Other tokens are
                    // looked up by their full text.
                    plotFileNameTemplate = plotFileNameTemplate.Replace("%" + tokenValue + "%", RemoveInvalidChars(isArrayValue ? templatePartValues[tokenArrayIndex].ToString() : templatePartValues[tokenValue].ToString(), replacementChar));
                    continue;
                }

                // This search for the (i.e. "GUID"), is just backup logic in case tokenValue is both a template name map value, and an input property name.
                if (!string.IsNullOrWhiteSpace(tokenValue) && TemplateNameReportKeyMap.Get(tokenOption) != null ||
                    (templateInputValues.Contains(tokenValue) && !templatePartValues.ContainsKey(tokenValue)) ||
                    (templateInputValues.Contains(tokenArrayIndex) && !templatePartValues.ContainsKey(tokenArrayIndex)))
                {
                    // Known tokens without a value are removed rather than left in the name.
                    plotFileNameTemplate = plotFileNameTemplate.Replace("%" + tokenValue + "%", string.Empty);
                }
            }

            // If for some reason the template was broken, strip out any control characters
            plotFileNameTemplate = plotFileNameTemplate.Replace("%", string.Empty);

            return plotFileNameTemplate;
        }
        #endregion
    }
}
