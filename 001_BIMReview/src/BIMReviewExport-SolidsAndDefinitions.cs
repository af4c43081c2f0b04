/*
 * Converts Tekla model objects into geometry and attribute definitions for a StruWalkerModel.
 * Coordinate systems are rebuilt as perpendicular AC axes. All rebars of one reinforcement object
 * become one BrepSolid: a circular profile is swept along each polyline segment, and that solid
 * becomes a single entity. Part solids are rebuilt from Tekla face, loop and vertex enumerators in
 * one of two ways: loose edges are stitched afterwards (OldExtractSolid), or vertices are shared
 * and each edge is paired with its reverse (ExtractSolid). CreateAttributeDefinitions registers
 * typed attribute keys on the model, and two string helpers clean profile text and marks using the
 * class's fields and constants.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using AC.Applications.StruWalker.Controls;
using AC.Shared.Geometry;
using AC.Shared.Geometry.SolidModel;
using AC.Shared.Utility;

namespace BIMReview
{
    internal sealed partial class BIMReviewExport
    {
        #region Private methods

        /// <summary>
        /// Converts a <c>CoordinateSystem</c> between Tekla API coordinate system and an internal BIMReview coordinate system.
        /// </summary>
        /// <param name="teklaCoords">The input Tekla coordinate system.</param>
        /// <returns>The converted AC coordinate system.</returns>
        private AC.Shared.Geometry.CoordinateSystem ConvertCoordinateSystem(Tekla.Structures.Geometry3d.CoordinateSystem teklaCoords)
        {
            // Axes go through ConvertDirection while the origin goes through ConvertPosition, so
            // the two kinds of value stay separate.
            Vector3 xAxis = ConvertDirection(teklaCoords.AxisX);
            Vector3 yAxis = ConvertDirection(teklaCoords.AxisY);

            // The vector product of the converted X and Y gives Z, which is normalised. Y is then
            // recomputed as Z × X, so all three axes are mutually perpendicular even when the
            // incoming Y is not exactly perpendicular to X. X itself is used as converted.
            Vector3 zAxis = (xAxis * yAxis).GetNormalizedCopy();
            yAxis = zAxis * xAxis;

            Vector3 origin = ConvertPosition(teklaCoords.Origin);

            return new AC.Shared.Geometry.CoordinateSystem(xAxis, yAxis, zAxis, origin);
        }

        void ProcessReinforcement(Tekla.Structures.Model.Reinforcement reinforcement, AC.Applications.StruWalker.Controls.Assembly struwalkerAssembly, StruWalkerModel struwalkerModel)
        {
            // One solid collects the sweeps of every rebar in this reinforcement, so the whole set
            // becomes a single body and entity rather than one per bar.
            AC.Shared.Geometry.SolidModel.BrepSolid rebarSolid = new AC.Shared.Geometry.SolidModel.BrepSolid();

            // Loop through all rebars in the reinforcement object
            int rebarCount = reinforcement.GetNumberOfRebars();
            // GetSingleRebar is called for each index in turn, and indices whose geometry is null
            // are skipped. With zero rebars the empty solid still becomes an entity below.
            for (int i = 0; i < rebarCount; i++)
            {
                // Get single rebar
                RebarGeometry singleRebarGeometry = reinforcement.GetSingleRebar(i, true);
                if (singleRebarGeometry != null)
                {
                    // Create solid done manually since the rebar solid isn't guaranteed to be closed which can cause
                    // a virtual machine exception on the AC 'StitchSolid' call.
                    CreateRebarSolid(ref rebarSolid, singleRebarGeometry.Shape.Points, singleRebarGeometry.Diameter.ToString());
                }
            }

            // The sweeps are built from raw rebar point coordinates, so the entity is placed with
            // the identity matrix. Its colour comes from GetClassColour applied to the
            // reinforcement class as a string.
            AC.Applications.StruWalker.Controls.Body body = new AC.Applications.StruWalker.Controls.Body(struwalkerModel, rebarSolid, false);
            AC.Applications.StruWalker.Controls.Entity rebarEntity = new AC.Applications.StruWalker.Controls.Entity(struwalkerModel, body, Matrix4.Identity, GetClassColour(reinforcement.Class.ToString()));
            ApplyAttributes(reinforcement, rebarEntity, struwalkerAssembly);

            // The entity is attached to the assembly only when one is given, but it is added to
            // the model in every case.
            if (struwalkerAssembly != null)
            {
                struwalkerAssembly.AddEntity(rebarEntity);
            }

            struwalkerModel.AddEntity(rebarEntity);
        }

        /// <summary>
        /// Builds a BrepSolid face by face from the Tekla solid, creating separate Vertex objects
        /// for every edge end, and then stitches it. Returns null unless the result is closed and
        /// has at least one face.
        /// </summary>
        BrepSolid OldExtractSolid(Tekla.Structures.Model.Solid partSolid)
        {
            AC.Shared.Geometry.SolidModel.BrepSolid partBrepSolid = new AC.Shared.Geometry.SolidModel.BrepSolid();

            Tekla.Structures.Solid.FaceEnumerator faceEnum = partSolid.GetFaceEnumerator();

            while (faceEnum.MoveNext())
            {
                Tekla.Structures.Solid.Face subFace = faceEnum.Current;

                if (subFace != null)
                {
                    Tekla.Structures.Geometry3d.Vector subNormal = subFace.Normal;

                    // Each face plane takes only the Tekla face normal, with 0 as the second
                    // argument, so no point of the face is used to position the plane here.
                    AC.Shared.Geometry.SolidModel.Face tempFace = new AC.Shared.Geometry.SolidModel.Face(new AC.Shared.Geometry.SolidModel.Plane(new Vector3(subNormal.X, subNormal.Y, subNormal.Z), 0));

                    Tekla.Structures.Solid.LoopEnumerator loopEnum = subFace.GetLoopEnumerator();

                    while (loopEnum.MoveNext())
                    {
                        // The loop is added to the face before the Tekla loop is checked for null,
                        // so a null Tekla loop leaves an empty loop on the face.
                        AC.Shared.Geometry.SolidModel.Loop tempLoop = tempFace.AddLoop();

                        Tekla.Structures.Solid.Loop subLoop = loopEnum.Current;

                        if (subLoop != null)
                        {
                            List<AC.Shared.Geometry.Vector3> posList = new List<AC.Shared.Geometry.Vector3>();

                            Tekla.Structures.Solid.VertexEnumerator vertEnum = subLoop.GetVertexEnumerator();

                            while (vertEnum.MoveNext())
                            {
                                Tekla.Structures.Geometry3d.Point vertex = vertEnum.Current;

                                // Coordinates are copied raw into AC vectors, without
                                // ConvertPosition.
                                posList.Add(new AC.Shared.Geometry.Vector3(vertex.X, vertex.Y, vertex.Z));
                            }

                            AC.Shared.Geometry.Vector3 tempStart = new AC.Shared.Geometry.Vector3();
                            AC.Shared.Geometry.Vector3 tempNext = new AC.Shared.Geometry.Vector3();

                            // Edges are emitted while walking the vertex list backwards. Each edge
                            // runs from the following vertex (wrapping to the first) to the
                            // current one, which reverses the Tekla winding. For vertices [A, B,
                            // C], i = 2 gives A→C, i = 1 gives C→B and i = 0 gives B→A.
                            for (int i = posList.Count - 1; i > -1; i--)
                            {
                                if ((i + 1) == posList.Count)
                                {
                                    tempStart = posList[0];
                                }
                                else
                                {
                                    tempStart = posList[i + 1];
                                }

                                tempNext = posList[i];

                                tempLoop.AddCoedge(new AC.Shared.Geometry.SolidModel.Edge(new AC.Shared.Geometry.SolidModel.Vertex(tempStart), new AC.Shared.Geometry.SolidModel.Vertex(tempNext)), AC.Shared.Geometry.SolidModel.Coedge.Direction.Forward);
                            }
                        }
                    }

                    partBrepSolid.AddFace(tempFace);
                }
            }

            // At this point no Vertex or Edge object is shared between faces. IsClosed is tested
            // only after StitchSolid and CompactMemoryUsage have run on the solid.
            AC.Shared.Geometry.SolidModel.FacetedSolid.StitchSolid(partBrepSolid);

            partBrepSolid.CompactMemoryUsage();

            if (!partBrepSolid.IsClosed)
            {
                return null;
            }
            else
            {
                // An empty face list yields null, so a non-null result always has at least one
                // face and reported itself closed.
                if (partBrepSolid.FaceList.Count() > 0)
                {
                    return partBrepSolid;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Extracts the <c>BrepSolid</c> based on the provided <c>Tekla.Structures.Model.Solid</c>.
        /// </summary>
        /// <param name="teklaSolid">The solid.</param>
        /// <returns>The extracted solid, or null if the faces could not be closed.</returns>
        BrepSolid ExtractSolid(Tekla.Structures.Model.Solid teklaSolid)
        {
            // A null Tekla solid yields null immediately, the same result as geometry whose edges
            // cannot all be paired.
            if (teklaSolid == null)
            {
                return null;
            }

            // Keys are Tekla points, so any vertex met again with an equal Point reuses the same
            // AC Vertex across loops and faces. That shared identity is what lets the edge search
            // below recognise an edge already made by a neighbouring face.
            Dictionary<Point, AC.Shared.Geometry.SolidModel.Vertex> teklaToAcVertices = new Dictionary<Point, AC.Shared.Geometry.SolidModel.Vertex>();

            // Holds edges that have been created once and not yet matched by a reverse traversal.
            // An edge is removed when its second use is found, so on a closed, consistently
            // oriented solid this list ends up empty.
            List<AC.Shared.Geometry.SolidModel.Edge> allEdges = new List<AC.Shared.Geometry.SolidModel.Edge>();

            Tekla.Structures.Solid.FaceEnumerator faceEnum = teklaSolid.GetFaceEnumerator();

            List<AC.Shared.Geometry.SolidModel.Face> allAcFaces = new List<AC.Shared.Geometry.SolidModel.Face>();

            while (faceEnum.MoveNext())
            {
                Tekla.Structures.Solid.Face tsFace = faceEnum.Current;

                Tekla.Structures.Solid.LoopEnumerator loopEnum = tsFace.GetLoopEnumerator();

                List<AC.Shared.Geometry.SolidModel.Loop> allAcLoops = new List<AC.Shared.Geometry.SolidModel.Loop>();

                while (loopEnum.MoveNext())
                {
                    Tekla.Structures.Solid.VertexEnumerator vertEnum = loopEnum.Current.GetVertexEnumerator();

                    List<AC.Shared.Geometry.SolidModel.Vertex> tempVertices = new List<AC.Shared.Geometry.SolidModel.Vertex>();

                    while (vertEnum.MoveNext())
                    {
                        Tekla.Structures.Geometry3d.Point tsVertex = vertEnum.Current;

                        AC.Shared.Geometry.SolidModel.Vertex acVertex = null;

                        if (!teklaToAcVertices.TryGetValue(tsVertex, out acVertex))
                        {
                            // New vertices go through ConvertPosition, so this path works in
                            // converted coordinates, unlike OldExtractSolid.
                            acVertex = new AC.Shared.Geometry.SolidModel.Vertex(ConvertPosition(tsVertex));

                            teklaToAcVertices.Add(tsVertex, acVertex);
                        }

                        tempVertices.Add(acVertex);
                    }

                    // Geometry is broken for models with this orientation: Rotation=Above and Position=Top

                    // Tekla.Structures.Solid has loops in near-reverse order (counter-clockwise order with "Forward" hexa coedge directions) that was used before
                    // The result: geometry is broken. E.g. TopPlate is a circle in outer C.S. but it's definitely a rectangle in BIMReview.
                    // Solution: the loop nodes order is changed to achive counter-clockwise or clockwise order (depending on the previous sign).
                    tempVertices.Reverse();

                    // Because of reverse order we head "backward" through newly created coedge's
                    var loopCoedges = new List<AC.Shared.Geometry.SolidModel.Coedge>();
                    // Each vertex is joined to the next, with the modulo wrapping the last vertex
                    // back to the first. For three vertices [A, B, C] this gives A→B, B→C and C→A,
                    // because i = 2 uses (2 + 1) % 3 = 0.
                    for (int i = 0; i < tempVertices.Count; i++)
                    {
                        var nextTempVertex = tempVertices[(i + 1) % tempVertices.Count];
                        var currentTempVertex = tempVertices[i];

                        AC.Shared.Geometry.SolidModel.Edge acBackwardEdge = null;
                        // This is a linear search over the unmatched edges. An edge shared by two
                        // faces is traversed in opposite directions, so a neighbouring face's A→B
                        // is found here when this loop goes from B to A.
                        foreach (var acEdgeInList in allEdges)
                        {
                            // Must compare BACKWARD edge
                            var backwardSameEdge = acEdgeInList.EndVertex == currentTempVertex && acEdgeInList.StartVertex == nextTempVertex;
                            if (backwardSameEdge)
                            {
                                acBackwardEdge = acEdgeInList;
                                break;
                            }
                        }

                        // The first sighting of a vertex pair creates a Forward edge. The reverse
                        // sighting reuses that edge Backward and removes it from the unmatched
                        // list. Two loops running the same way along an edge never match, because
                        // only the reverse direction is searched, so both edges stay unmatched and
                        // the solid is rejected.
                        if (acBackwardEdge == null)
                        {
                            // Create new edge (previous one does not exists)
                            var acNewEdge = new AC.Shared.Geometry.SolidModel.Edge(currentTempVertex, nextTempVertex);
                            allEdges.Add(acNewEdge);
                            loopCoedges.Add(new AC.Shared.Geometry.SolidModel.Coedge(null, acNewEdge, AC.Shared.Geometry.SolidModel.Coedge.Direction.Forward));
                        }
                        else
                        {
                            // Use backward travelling edge, remove from list
                            allEdges.Remove(acBackwardEdge);
                            loopCoedges.Add(new AC.Shared.Geometry.SolidModel.Coedge(null, acBackwardEdge, AC.Shared.Geometry.SolidModel.Coedge.Direction.Backward));
                        }
                    }

                    allAcLoops.Add(new AC.Shared.Geometry.SolidModel.Loop(loopCoedges.ToArray()));
                }

                // The face plane passes through the start vertex of the first coedge of the first
                // loop and uses the converted Tekla normal. First() throws on a face without loops
                // or a loop without vertices.
                AC.Shared.Geometry.Vector3 normal = ConvertDirection(tsFace.Normal);

                AC.Shared.Geometry.SolidModel.Plane acPlane = new AC.Shared.Geometry.SolidModel.Plane(allAcLoops.First().CoedgeList.First().StartVertex.Position, normal);

                // Create AC Faces for every TS face
                allAcFaces.Add(new AC.Shared.Geometry.SolidModel.Face(acPlane, allAcLoops.ToArray()));
            }

            // A solid is built only if there was at least one face and every edge was matched in
            // both directions. Any unmatched edge, meaning an open or inconsistently oriented
            // surface, returns null instead.
            if (allAcFaces.Count > 0 && allEdges.Count == 0)
            {
                // All faces go into a single shell wrapped in a single lump.
                AC.Shared.Geometry.SolidModel.Shell newShell = new AC.Shared.Geometry.SolidModel.Shell(allAcFaces.ToArray());
                AC.Shared.Geometry.SolidModel.BrepSolid partDetailedSolid = new AC.Shared.Geometry.SolidModel.BrepSolid(new Lump(newShell));

                return partDetailedSolid;
            }

            return null;
        }


        private void CreateRebarSolid(ref BrepSolid rebarSolid, System.Collections.ArrayList rebarPoints, string rebarSize)
        {
            // Starting at 1 means each iteration handles the segment from point i - 1 to point i.
            // A polyline with n points gives n - 1 sweeps, and one with fewer than two points adds
            // nothing. Each ArrayList entry is cast to a Tekla Point.
            for (int i = 1; i < rebarPoints.Count; i++)
            {
                Point previous = (Point)rebarPoints[i - 1];
                // Segment vectors use raw Tekla coordinates, matching the identity placement of
                // the rebar entity.
                Vector3 segmentStart = new Vector3(previous.X, previous.Y, previous.Z);

                Point currentPoint = (Point)rebarPoints[i];
                Vector3 segment = new Vector3(currentPoint.X, currentPoint.Y, currentPoint.Z) - segmentStart;

                AC.Shared.Geometry.SolidModel.BrepSolid sweepSolid;

                AC.Shared.Geometry.Vector3 direction = segment.GetNormalizedCopy();
                // The circular profile lies in a plane whose normal is the segment direction, so
                // sweeping it along the segment vector gives a cylinder covering exactly that
                // segment.
                AC.Shared.Geometry.SolidModel.Face profileFace = new AC.Shared.Geometry.SolidModel.Face(new AC.Shared.Geometry.SolidModel.Plane(direction, direction % Vector3.Zero));

                AC.Shared.Geometry.SolidModel.Loop profileLoop = profileFace.AddLoop();

                // A radial vector is needed to place the circle's start point. The product with
                // the X axis has squared length sin²θ, where θ is the angle between the unit
                // direction and X. Below 0.2 (θ under about 26.6°) the Y axis is used instead. For
                // direction (1, 0, 0) the X product is zero, and Y × X gives (0, 0, −1).
                Vector3 orthogonal = Vector3.XAxis * direction;

                if (orthogonal.LengthSquared() < 0.2)
                {
                    orthogonal = Vector3.YAxis * direction;
                }

                orthogonal = orthogonal.GetNormalizedCopy();

                // The diameter text produced by ToString in ProcessReinforcement is parsed back
                // here and halved. A diameter of 16 gives a radius of 8, which places the loop
                // vertex 8 units from the segment start along the radial vector.
                double rebarRadius = System.Convert.ToDouble(rebarSize) / 2;
                AC.Shared.Geometry.SolidModel.Vertex loopEnd = new AC.Shared.Geometry.SolidModel.Vertex(segmentStart + (rebarRadius * orthogonal), 1);
                // The edge starts and ends at the same vertex and follows an Arc centred at the
                // segment start, with axis −direction and the rebar radius. The whole profile is
                // therefore one closed circular edge, used Backward in the loop.
                AC.Shared.Geometry.SolidModel.Edge loopEdge = new AC.Shared.Geometry.SolidModel.Edge(loopEnd, loopEnd, new AC.Shared.Geometry.SolidModel.Arc(segmentStart, -direction, rebarRadius));
                profileLoop.AddCoedge(new AC.Shared.Geometry.SolidModel.Coedge(profileLoop, loopEdge, AC.Shared.Geometry.SolidModel.Coedge.Direction.Backward));

                // If SweepFace fails, that segment is left out and the remaining segments are
                // still swept. Each successful sweep has its lumps moved into the shared rebar
                // solid.
                if (AC.Shared.Geometry.SolidModel.Sweep.SweepFace(profileFace, segment, out sweepSolid))
                {
                    rebarSolid.MoveLumps(sweepSolid);
                }
            }
        }

        private void CreateAttributeDefinitions(StruWalkerModel struwalkerModel)
        {
            // Registers one typed definition per key on the model. The four phase and lot keys are
            // the only ones added as user attribute definitions, and weld definitions are handed
            // to Weld.EnsureAttributeDefinitions at the end.
            struwalkerModel.AddAttributeDefinition(UniqueIdentifierAttributeKey, typeof(string));
            struwalkerModel.AddAttributeDefinition(IdentifierAttributeKey, typeof(int));
            struwalkerModel.AddAttributeDefinition(AssemblyNumberAttributeKey, typeof(string));
            struwalkerModel.AddAttributeDefinition(AssemblyTypeAttributeKey, typeof(string));
            struwalkerModel.AddAttributeDefinition(MainPartNumberAttributeKey, typeof(string));
            struwalkerModel.AddAttributeDefinition(PartNumberAttributeKey, typeof(string));
            struwalkerModel.AddAttributeDefinition(RebarNumberAttributeKey, typeof(string));
            struwalkerModel.AddAttributeDefinition(MarkAttributeKey, typeof(string));
            struwalkerModel.AddAttributeDefinition(PreliminaryMarkAttributeKey, typeof(string));
            struwalkerModel.AddAttributeDefinition(NameAttributeKey, typeof(string));
            struwalkerModel.AddAttributeDefinition(ClassAttributeKey, typeof(string));
            struwalkerModel.AddAttributeDefinition(FinishAttributeKey, typeof(string));
            struwalkerModel.AddAttributeDefinition(MaterialAttributeKey, typeof(string));
            struwalkerModel.AddAttributeDefinition(ProfileAttributeKey, typeof(string));
            struwalkerModel.AddAttributeDefinition(ProfileTypeAttributeKey, typeof(string));
            struwalkerModel.AddAttributeDefinition(ElementTypeAttributeKey, typeof(string));
            struwalkerModel.AddAttributeDefinition(PolyBeamAttributeKey, typeof(bool));
            struwalkerModel.AddAttributeDefinition(CamberingAttributeKey, typeof(double));
            struwalkerModel.AddAttributeDefinition(LengthAttributeKey, typeof(AC.Shared.Utility.Length));
            struwalkerModel.AddAttributeDefinition(GrossLengthAttributeKey, typeof(AC.Shared.Utility.Length));
            struwalkerModel.AddAttributeDefinition(WidthAttributeKey, typeof(AC.Shared.Utility.Length));
            struwalkerModel.AddAttributeDefinition(HeightAttributeKey, typeof(AC.Shared.Utility.Length));
            struwalkerModel.AddAttributeDefinition(SizeAttributeKey, typeof(AC.Shared.Utility.Length));
            struwalkerModel.AddAttributeDefinition(RadiusAttributeKey, typeof(AC.Shared.Utility.Length));
            struwalkerModel.AddAttributeDefinition(InnerDiameterKey, typeof(AC.Shared.Utility.Length));
            struwalkerModel.AddAttributeDefinition(AreaAttributeKey, typeof(AC.Shared.Utility.Area));
            struwalkerModel.AddAttributeDefinition(VolumeAttributeKey, typeof(AC.Shared.Utility.Volume));
            struwalkerModel.AddAttributeDefinition(WeightAttributeKey, typeof(AC.Shared.Utility.Mass));
            struwalkerModel.AddAttributeDefinition(NetWeightAttributeKey, typeof(AC.Shared.Utility.Mass));
            struwalkerModel.AddAttributeDefinition(GrossWeightAttributeKey, typeof(AC.Shared.Utility.Mass));
            struwalkerModel.AddAttributeDefinition(DensityAttributeKey, typeof(double));
            struwalkerModel.AddAttributeDefinition(CentreOfGravityAttributeKey, typeof(AC.Shared.Geometry.Vector3));
            struwalkerModel.AddUserAttributeDefinition(PhaseNumberAttributeKey, typeof(int));
            struwalkerModel.AddUserAttributeDefinition(PhaseNameAttributeKey, typeof(string));
            struwalkerModel.AddUserAttributeDefinition(LotNumberAttributeKey, typeof(int));
            struwalkerModel.AddUserAttributeDefinition(LotNameAttributeKey, typeof(string));
            struwalkerModel.AddAttributeDefinition(ExecutionClassAttributeKey, typeof(string));
            struwalkerModel.AddAttributeDefinition(CenterLineStartPointAttributeKey, typeof(AC.Shared.Geometry.Vector3));
            struwalkerModel.AddAttributeDefinition(CenterLineEndPointAttributeKey, typeof(AC.Shared.Geometry.Vector3));
            struwalkerModel.AddAttributeDefinition(StartPointAttributeKey, typeof(AC.Shared.Geometry.Vector3));
            struwalkerModel.AddAttributeDefinition(EndPointAttributeKey, typeof(AC.Shared.Geometry.Vector3));
            struwalkerModel.AddAttributeDefinition(StartOffsetAttributeKey, typeof(AC.Shared.Geometry.Vector3));
            struwalkerModel.AddAttributeDefinition(EndOffsetAttributeKey, typeof(AC.Shared.Geometry.Vector3));
            struwalkerModel.AddAttributeDefinition(DepthAttributeKey, typeof(string));
            struwalkerModel.AddAttributeDefinition(DepthOffsetAttributeKey, typeof(double));
            struwalkerModel.AddAttributeDefinition(PlaneAttributeKey, typeof(string));
            struwalkerModel.AddAttributeDefinition(PlaneOffsetAttributeKey, typeof(double));
            struwalkerModel.AddAttributeDefinition(RotationAttributeKey, typeof(string));
            struwalkerModel.AddAttributeDefinition(RotationOffsetAttributeKey, typeof(double));
            struwalkerModel.AddAttributeDefinition(ProfileDiameterAttributeKey, typeof(AC.Shared.Utility.Length));
            struwalkerModel.AddAttributeDefinition(ProfileThicknessAttributeKey, typeof(AC.Shared.Utility.Length));
            struwalkerModel.AddAttributeDefinition(ProfileFlangeSlopeAttributeKey, typeof(double));
            struwalkerModel.AddAttributeDefinition(ProfileFlangeThicknessOneAttributeKey, typeof(AC.Shared.Utility.Length));
            struwalkerModel.AddAttributeDefinition(ProfileFlangeThicknessTwoAttributeKey, typeof(AC.Shared.Utility.Length));
            struwalkerModel.AddAttributeDefinition(ProfileRoundingRadiusOneAttributeKey, typeof(double));
            struwalkerModel.AddAttributeDefinition(ProfileRoundingRadiusTwoAttributeKey, typeof(double));
            struwalkerModel.AddAttributeDefinition(ProfileWebThicknessAttributeKey, typeof(AC.Shared.Utility.Length));
            struwalkerModel.AddAttributeDefinition(DrawingAttributeKey, typeof(string));
            struwalkerModel.AddAttributeDefinition(DrawingDateCreatedAttributeKey, typeof(DateTime));
            struwalkerModel.AddAttributeDefinition(DrawingDateModifiedAttributeKey, typeof(DateTime));
            struwalkerModel.AddAttributeDefinition(DrawingDateIssuedAttributeKey, typeof(DateTime));
            struwalkerModel.AddAttributeDefinition(DrawingRevisionAttributeKey, typeof(string));
            struwalkerModel.AddAttributeDefinition(DrawingRevisionNumberAttributeKey, typeof(int));
            struwalkerModel.AddAttributeDefinition(DrawingRevisionDateAttributeKey, typeof(DateTime));
            struwalkerModel.AddAttributeDefinition(CamFileAttributeKey, typeof(string));
            struwalkerModel.AddAttributeDefinition(BoltSetKey, typeof(string));
            struwalkerModel.AddAttributeDefinition(BoltStandardKey, typeof(string));
            struwalkerModel.AddAttributeDefinition(BoltTypeKey, typeof(string));
            struwalkerModel.AddAttributeDefinition(BoltCountKey, typeof(int));
            struwalkerModel.AddAttributeDefinition(NutTypeKey, typeof(string));
            struwalkerModel.AddAttributeDefinition(WasherTypeKey, typeof(string));

            AC.Applications.StruWalker.Controls.Welding.Weld.EnsureAttributeDefinitions(struwalkerModel);
        }

        /// <summary>
        /// Substitutes the invalid characters based user substitution settings.
        /// </summary>
        /// <param name="invalidCharString">The invalid character string.</param>
        /// <returns>A string with invalid characters replaced based on settings.</returns>
        private string SubstituteInvalidCharacters(string invalidCharString)
        {
            if (mReplaceInvalidProfileChars)
            {
                // When substitution is enabled, the platform's set of characters invalid in file
                // names is passed to the Replace overload together with mSubstituteProfileChar.
                // When it is disabled, the string comes back unchanged.
                char[] invalidChars = Path.GetInvalidFileNameChars();
                return invalidCharString.Replace(invalidChars, mSubstituteProfileChar);
            }

            return invalidCharString;
        }

        private string RemoveOutOfDateMarkSuffix(string mark)
        {
            // The suffix is removed only when the mark ends with it, but Replace then removes
            // every occurrence of the suffix in the mark, not only the trailing one. A null mark
            // throws on EndsWith.
            if (mark.EndsWith(OutOfDateMarkSuffix))
            {
                return mark.Replace(OutOfDateMarkSuffix, string.Empty);
            }

            return mark;
        }

        #endregion Private methods
    }
}
