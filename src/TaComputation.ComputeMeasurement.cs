/*
 * Runs one measurement pass of the tolerance analysis for the nominal, minimum or maximum case and
 * stores the outcome in the result object. ComputeMeasurement makes sure the cloned assembly
 * exists. For non-nominal runs it snapshots the from-features, then moves and measures. It
 * refreshes each assembly feature's transform and lets VerifyMovements check the motion, which can
 * adjust the nominal value. When a fixed debug directory exists, it writes a text dump of the
 * moved features for the minimum or maximum case, ignoring any error. Last, it writes the measured
 * value, nominal point, RSS figure and contributors into the result fields for the run type.
 */
namespace SolidWorks.ToleranceAnalysisMinMax
{
    using System;
    using System.IO;
    using PrizMetrik.Geometry;
    using PrizMetrik.GdtAnalysis;
    using PrizMetrik.GdtAnalysisSupport;

    public partial class TaComputation
    {
        /// <summary>
        /// Called by Compute after CreateActuals. For Minimum and Maximum runs it reads
        /// result.NominalValue, which only the Nominal branch at the end of this method writes. A
        /// Nominal pass on the same result has to come first, so that the RSS base and the
        /// contributor deviation are measured from a real nominal value.
        /// </summary>
        private void ComputeMeasurement(TaComputeType type, TaToleranceAnalysisResult result)
        {
            // Builds the cloned assembly and fills _fromFeatures only on the first call; later
            // calls reuse the same clones.
            CloneInProcess();
            GdtFeatureCollection gdtFeatureCollection = new GdtFeatureCollection();
            // Nominal runs skip this loop, so the collection stays empty. Otherwise each
            // from-feature adds a clone when it implements ICloneable, or the instance itself when
            // it does not. The collection is taken before MoveAndMeasure, so the clones keep the
            // feature state from before this pass moves anything.
            for (int i = 0; type != TaComputeType.Nominal && i < _fromFeatures.Count; i++)
            {
                if (_fromFeatures[i] is System.ICloneable)
                {
                    System.ICloneable clone = _fromFeatures[i] as System.ICloneable;
                    gdtFeatureCollection.Add(clone.Clone() as GdtFeature);
                }
                else
                {
                    gdtFeatureCollection.Add(_fromFeatures[i]);
                }
            }
            // Handed to MoveAndMeasure; its coordinates are copied into NominalPointMinimum or
            // NominalPointMaximum at the end of the method.
            GeoPoint nomPoint = new GeoPoint();
            // value is this run's measurement; at the end it becomes NominalValue, MinimumValue or
            // MaximumValue depending on type.
            double value = MoveAndMeasure(type, result, nomPoint);
            // val starts as the stored nominal value and is passed by reference to
            // VerifyMovements, which may change it. The adjusted val is the base of both RSS sums
            // further down.
            double val = result.NominalValue;
            // Set only through VerifyMovements' out parameter and then passed on to Rss.
            bool primaryFaceIntersection;

            // Re-derives FeatureTransform for every assembly feature in this run type's result set
            // from the feature as it stands after MoveAndMeasure, before VerifyMovements runs.
            // Nominal runs update neither set.
            if (type == TaComputeType.Minimum)
            {
                foreach (TaAssemblyObjectResult assemblyObjectResult in result.PartResultsMinimum)
                {
                    foreach (TaAssemblyFeature assemblyFeature in assemblyObjectResult.AssemblyFeatures)
                    {
                        assemblyFeature.FeatureTransform = TaCreateActuals.GetNomActFeatureTransform(assemblyFeature.Feature);
                    }
                }
            }
            else if (type == TaComputeType.Maximum)
            {
                foreach (TaAssemblyObjectResult assemblyObjectResult in result.PartResultsMaximum)
                {
                    foreach (TaAssemblyFeature assemblyFeature in assemblyObjectResult.AssemblyFeatures)
                    {
                        assemblyFeature.FeatureTransform = TaCreateActuals.GetNomActFeatureTransform(assemblyFeature.Feature);
                    }
                }
            }

            // Receives the pre-move snapshot, may update val, and sets primaryFaceIntersection.
            VerifyMovements(type, value, result, gdtFeatureCollection, ref val, out primaryFaceIntersection);
            // Once VerifyMovements has used the snapshot, this releases each entry's feature
            // references and then the entry itself. The loop is skipped for Nominal runs, whose
            // collection is empty.
            for (int i = 0; type != TaComputeType.Nominal && i < gdtFeatureCollection.Count; i++)
            {
                gdtFeatureCollection[i].ReleaseFeatureReferences();
                GdtPart.ReleaseGdtObject(gdtFeatureCollection[i]);
            }

            // The dump is diagnostic only. Any exception inside it is caught and discarded, so a
            // failing write or geometry call does not keep the result fields below from being
            // filled.
            try
            {
                // debug dump TA features
                if (Directory.Exists(@"C:\DumpTAFeats"))
                {
                    // Only Maximum and Minimum runs produce a dump, each to its own file. The file
                    // is overwritten on every run because append is false.
                    if (type == TaComputeType.Maximum)
                    {
                        StreamWriter sw = new StreamWriter(@"C:\DumpTAFeats\MaxFeats.txt", false);

                        for (int r = 0; r < result.PartResultsMaximum.Count; r++)
                        {
                            // rectify defaults to a freshly constructed transform and is replaced
                            // by the part's ResultTransform when there is one. The p-prefixed
                            // columns are actual coordinates passed through the inverse of this
                            // transform.
                            GeoTransform rectify = new GeoTransform();
                            if (result.PartResultsMaximum[r].ResultTransform != null)
                            {
                                rectify = result.PartResultsMaximum[r].ResultTransform;
                            }
                            // Parts placed by an assembly method also list their tangent lines:
                            // one for each entry of PlaneAsTangentLine on the source side, then
                            // the same on the target side.
                            if (result.PartResultsMaximum[r].AssemblyObject.AssemblyMethod != null)
                            {
                                // Passed to every TangentFeature call for this part and released
                                // after both loops.
                                GdtFeatureCollection assemblyFeatures = new GdtFeatureCollection();
                                TaAssemblyMethod am = result.PartResultsMaximum[r].AssemblyObject.AssemblyMethod;
                                for (int a = 0; a < am.Source.PlaneAsTangentLine.Count; a++)
                                {
                                    // The line is built for the Maximum case. A result that is not
                                    // a GdtLine becomes null and is skipped.
                                    GdtLine line = TaComputeTransform.TangentFeature(TaComputeType.Maximum, true,
                                        am.Source, am.Source.PrimaryFeatures, am.Source.PlaneAsTangentLine[a], assemblyFeatures, null, null) as GdtLine;
                                    if (line != null)
                                    {
                                        // point of tangent line
                                        CentroidPoint cp = new CentroidPoint();
                                        // Each tangent line is written as its nominal and actual
                                        // point plus the I, J, K direction. Positions use three
                                        // decimals and directions six.
                                        GeoPoint pt = cp.GetPoint(line);
                                        GeoPoint np = cp.GetNomPoint(line);

                                        // vector of tangent line 
                                        GeoLine tangent = line.GetActLine();
                                        GeoUnitVector vt = new GeoUnitVector(tangent.I, tangent.J, tangent.K);
                                        tangent = line.GetNomLine();
                                        GeoUnitVector nv = new GeoUnitVector(tangent.I, tangent.J, tangent.K);

                                        // vt is always a newly constructed vector, so in effect
                                        // this test skips lines whose actual point is null.
                                        if (pt != null && vt != null)
                                        {
                                            sw.WriteLine("Part {0} Feature {1} Tangent.Line", am.Source.PlaneAsTangentLine[a].Part.Name,
                                                    am.Source.PlaneAsTangentLine[a].Feature.Name);
                                            sw.WriteLine("Nominal X {0:F3} Y {1:F3} Z {2:F3} I {3:F6} J {4:F6} K {5:F6}",
                                                    np.X, np.Y, np.Z, nv.I, nv.J, nv.K);
                                            sw.WriteLine("Actual X {0:F3} Y {1:F3} Z {2:F3} I {3:F6} J {4:F6} K {5:F6}",
                                                   pt.X, pt.Y, pt.Z, vt.I, vt.J, vt.K);
                                            sw.WriteLine("End");
                                        }
                                    }
                                }
                                // Same output for the target side of the assembly method, using
                                // the same helper collection.
                                for (int a = 0; a < am.Target.PlaneAsTangentLine.Count; a++)
                                {
                                    GdtLine line = TaComputeTransform.TangentFeature(TaComputeType.Maximum, true,
                                        am.Target, am.Target.PrimaryFeatures, am.Target.PlaneAsTangentLine[a],
                                            assemblyFeatures, null, null) as GdtLine;
                                    if (line != null)
                                    {
                                        CentroidPoint cp = new CentroidPoint();
                                        GeoPoint pt = cp.GetPoint(line);
                                        GeoPoint np = cp.GetNomPoint(line);

                                        // vector of tangent line 
                                        GeoLine tangent = line.GetActLine();
                                        GeoUnitVector vt = new GeoUnitVector(tangent.I, tangent.J, tangent.K);
                                        tangent = line.GetNomLine();
                                        GeoUnitVector nv = new GeoUnitVector(tangent.I, tangent.J, tangent.K);

                                        if (pt != null && vt != null)
                                        {
                                            sw.WriteLine("Part {0} Feature {1} Tangent.Line", am.Target.PlaneAsTangentLine[a].Part.Name,
                                                    am.Target.PlaneAsTangentLine[a].Feature.Name);
                                            sw.WriteLine("Nominal X {0:F3} Y {1:F3} Z {2:F3} I {3:F6} J {4:F6} K {5:F6}",
                                                    np.X, np.Y, np.Z, nv.I, nv.J, nv.K);
                                            sw.WriteLine("Actual X {0:F3} Y {1:F3} Z {2:F3} I {3:F6} J {4:F6} K {5:F6}",
                                                   pt.X, pt.Y, pt.Z, vt.I, vt.J, vt.K);
                                            sw.WriteLine("End");
                                        }
                                    }
                                }
                                // Frees the helper features gathered by both TangentFeature loops
                                // for this part.
                                for (int af = 0; af < assemblyFeatures.Count; af++)
                                {
                                    GdtPart.ReleaseGdtObject(assemblyFeatures[af]);
                                }
                            }
                            // Each assembly feature with a non-null Feature gets a block that
                            // opens with the part name, feature name and runtime type and closes
                            // with End.
                            for (int i = 0; i < result.PartResultsMaximum[r].AssemblyFeatures.Count; i++)
                            {
                                if (result.PartResultsMaximum[r].AssemblyFeatures[i].Feature != null)
                                {
                                    sw.WriteLine("Part {0} Feature {1} {2}", result.PartResultsMaximum[r].AssemblyObject.Name,
                                        result.PartResultsMaximum[r].AssemblyFeatures[i].Feature.Name,
                                        result.PartResultsMaximum[r].AssemblyFeatures[i].Feature.GetType());
                                    CentroidPoint cp = new CentroidPoint();
                                    // Intersect points, lines and circles and best-fit planes are
                                    // recomputed from actual values before CentroidPoint reads
                                    // them. Other types are read as they stand.
                                    if (result.PartResultsMaximum[r].AssemblyFeatures[i].Feature is GdtIntersectPoint)
                                    {
                                        (result.PartResultsMaximum[r].AssemblyFeatures[i].Feature as GdtIntersectPoint)
                                            .Compute(GdtActualNominal.GdtActual);
                                    }
                                    else if (result.PartResultsMaximum[r].AssemblyFeatures[i].Feature is GdtIntersectLine)
                                    {
                                        (result.PartResultsMaximum[r].AssemblyFeatures[i].Feature as GdtIntersectLine)
                                            .Compute(GdtActualNominal.GdtActual);
                                    }
                                    else if (result.PartResultsMaximum[r].AssemblyFeatures[i].Feature is GdtIntersectCircle)
                                    {
                                        (result.PartResultsMaximum[r].AssemblyFeatures[i].Feature as GdtIntersectCircle)
                                            .Compute(GdtActualNominal.GdtActual);
                                    }
                                    else if (result.PartResultsMaximum[r].AssemblyFeatures[i].Feature is GdtBestfitPlane)
                                    {
                                        (result.PartResultsMaximum[r].AssemblyFeatures[i].Feature as GdtBestfitPlane)
                                            .Compute(GdtActualNominal.GdtActual);
                                    }
                                    // pt and np are the actual and nominal centroid points and vt
                                    // the actual direction. The rectified pp and pv are written on
                                    // the Nominal line, and Motion is the feature's
                                    // MovementDistance.
                                    GeoPoint pt = cp.GetPoint(result.PartResultsMaximum[r].AssemblyFeatures[i].Feature);
                                    GeoPoint np = cp.GetNomPoint(result.PartResultsMaximum[r].AssemblyFeatures[i].Feature);
                                    GeoUnitVector vt = cp.GetVector(result.PartResultsMaximum[r].AssemblyFeatures[i].Feature);
                                    if (pt != null && vt != null)
                                    {
                                        GeoPoint pp = pt.InverseTransform(rectify);
                                        GeoUnitVector pv = vt.InverseTransform(rectify);
                                        sw.WriteLine("Nominal X {0:F3} Y {1:F3} Z {2:F3} pX {3:F3} pY {4:F3} pZ {5:F3} pI {6:F6} pJ {7:F6} pK {8:F6}",
                                            np.X, np.Y, np.Z, pp.X, pp.Y, pp.Z, pv.I, pv.J, pv.K);
                                        sw.WriteLine("Actual X {0:F3} Y {1:F3} Z {2:F3} I {3:F6} J {4:F6} K {5:F6} Motion {6:F3}",
                                            pt.X, pt.Y, pt.Z, vt.I, vt.J, vt.K, result.PartResultsMaximum[r].AssemblyFeatures[i].MovementDistance);
                                    }
                                    // For a simple plane, each boundary point is carried by the
                                    // transform kept in Tag. It is then projected onto the actual
                                    // plane along the nominal normal under the same transform,
                                    // giving one Point line per boundary point in actual and
                                    // rectified coordinates.
                                    if (result.PartResultsMaximum[r].AssemblyFeatures[i].Feature is GdtSimplePlane)
                                    {
                                        GdtSimplePlane splane = result.PartResultsMaximum[r].AssemblyFeatures[i].Feature as GdtSimplePlane;
                                        GeoPlane plane = splane.GetActPlane();
                                        GeoPlane norm = splane.GetNomPlane();
                                        GeoTransform tm = splane.Tag as GeoTransform;
                                        norm = norm.Transform(tm);
                                        GeoLine looking = new GeoLine();
                                        GeoPointCollection edge = splane.GetBoundaryPoints();
                                        for (int b = 0; b < edge.Count; b++)
                                        {
                                            GeoPoint point = edge[b];
                                            point = point.Transform(tm);
                                            looking.XYZIJK(point.X, point.Y, point.Z, norm.I, norm.J, norm.K);
                                            point = GeoPoint.Intersect(looking, plane);
                                            GeoPoint pp = point.InverseTransform(rectify);
                                            sw.WriteLine("Point{0} X {1:F3} Y {2:F3} Z {3:F3} pX {4:F3} pY {5:F3} pZ {6:F3}",
                                                b.ToString(), point.X, point.Y, point.Z, pp.X, pp.Y, pp.Z);
                                        }
                                    }
                                    else if (result.PartResultsMaximum[r].AssemblyFeatures[i].Feature is GdtCylinder)
                                    {
                                        GdtCylinder cyl = result.PartResultsMaximum[r].AssemblyFeatures[i].Feature as GdtCylinder;
                                        // The actual axis is clipped by the nominal top and bottom
                                        // planes, both as it stands and after the inverse rectify
                                        // transform. The pair of lines is written only if all four
                                        // intersections exist, and the Top line also carries the
                                        // actual radius.
                                        GeoPlane top = cyl.GetNomTop();
                                        GeoPlane bot = cyl.GetNomBottom();
                                        GeoLine line = new GeoLine();
                                        GeoCylinder circle = cyl.GetActCylinder();
                                        line.XYZIJK(circle.X, circle.Y, circle.Z, circle.I, circle.J, circle.K);
                                        GeoPoint tpt = GeoPoint.Intersect(line, top);
                                        GeoPoint bpt = GeoPoint.Intersect(line, bot);
                                        GeoLine rect = line.InverseTransform(rectify);
                                        GeoPoint ptpm = GeoPoint.Intersect(rect, top);
                                        GeoPoint pbpm = GeoPoint.Intersect(rect, bot);
                                        if (tpt != null && bpt != null && ptpm != null && pbpm != null)
                                        {
                                            sw.WriteLine("Top X {0:F3} Y {1:F3} Z {2:F3} pX {3:F3} pY {4:F3} pZ {5:F3} R {6:F3}",
                                                tpt.X, tpt.Y, tpt.Z, ptpm.X, ptpm.Y, ptpm.Z, circle.R);
                                            sw.WriteLine("Bot X {0:F3} Y {1:F3} Z {2:F3} pX {3:F3} pY {4:F3} pZ {5:F3}",
                                                bpt.X, bpt.Y, bpt.Z, pbpm.X, pbpm.Y, pbpm.Z);
                                        }
                                    }
                                    else if (result.PartResultsMaximum[r].AssemblyFeatures[i].Feature is GdtIntersectLine)
                                    {
                                        // An intersect line has no top or bottom planes, so two
                                        // are built perpendicular to its nominal direction, half
                                        // the nominal length on either side of the nominal origin.
                                        // With NomLength 20, len is 10 and the planes sit 10 units
                                        // before and after the origin along the line.
                                        GdtIntersectLine cyl = result.PartResultsMaximum[r].AssemblyFeatures[i].Feature as GdtIntersectLine;
                                        GeoPoint center = cyl.GetNomOrigin();
                                        GeoLine line = cyl.GetNomLine();
                                        double len = cyl.NomLength / 2.0;
                                        GeoPlane top = new GeoPlane();
                                        top.XYZIJK(center.X + line.I * len, center.Y + line.J * len, center.Z + line.K * len, line.I, line.J, line.K);
                                        GeoPlane bot = new GeoPlane();
                                        bot.XYZIJK(center.X - line.I * len, center.Y - line.J * len, center.Z - line.K * len, line.I, line.J, line.K);
                                        GeoLine circle = cyl.GetActLine();
                                        GeoPoint tpt = GeoPoint.Intersect(circle, top);
                                        GeoPoint bpt = GeoPoint.Intersect(circle, bot);
                                        GeoLine rect = circle.InverseTransform(rectify);
                                        GeoPoint ptpm = GeoPoint.Intersect(rect, top);
                                        GeoPoint pbpm = GeoPoint.Intersect(rect, bot);
                                        if (tpt != null && bpt != null && ptpm != null && pbpm != null)
                                        {
                                            sw.WriteLine("Top X {0:F3} Y {1:F3} Z {2:F3} pX {3:F3} pY {4:F3} pZ {5:F3}",
                                                tpt.X, tpt.Y, tpt.Z, ptpm.X, ptpm.Y, ptpm.Z);
                                            sw.WriteLine("Bot X {0:F3} Y {1:F3} Z {2:F3} pX {3:F3} pY {4:F3} pZ {5:F3}",
                                                bpt.X, bpt.Y, bpt.Z, pbpm.X, pbpm.Y, pbpm.Z);
                                        }
                                    }
                                    else if (result.PartResultsMaximum[r].AssemblyFeatures[i].Feature is GdtCone)
                                    {
                                        // Same clipping as for the cylinder, using the actual cone
                                        // axis; no radius is written.
                                        GdtCone cone = result.PartResultsMaximum[r].AssemblyFeatures[i].Feature as GdtCone;
                                        GeoPlane top = cone.GetNomTop();
                                        GeoPlane bot = cone.GetNomBottom();
                                        GeoLine line = new GeoLine();
                                        GeoCone circle = cone.GetActCone();
                                        line.XYZIJK(circle.X, circle.Y, circle.Z, circle.I, circle.J, circle.K);
                                        GeoPoint tpt = GeoPoint.Intersect(line, top);
                                        GeoPoint bpt = GeoPoint.Intersect(line, bot);
                                        GeoLine rect = line.InverseTransform(rectify);
                                        GeoPoint ptpm = GeoPoint.Intersect(rect, top);
                                        GeoPoint pbpm = GeoPoint.Intersect(rect, bot);
                                        if (tpt != null && bpt != null && ptpm != null && pbpm != null)
                                        {
                                            sw.WriteLine("Top X {0:F3} Y {1:F3} Z {2:F3} pX {3:F3} pY {4:F3} pZ {5:F3}",
                                                tpt.X, tpt.Y, tpt.Z, ptpm.X, ptpm.Y, ptpm.Z);
                                            sw.WriteLine("Bot X {0:F3} Y {1:F3} Z {2:F3} pX {3:F3} pY {4:F3} pZ {5:F3}",
                                                bpt.X, bpt.Y, bpt.Z, pbpm.X, pbpm.Y, pbpm.Z);
                                        }
                                    }
                                    // Closes the block of every feature with a non-null Feature,
                                    // even when no coordinate lines were written for it.
                                    sw.WriteLine("End");
                                }
                            }
                        }
                        // Close flushes the dump to disk.
                        sw.Close();
                    }
                    else if (type == TaComputeType.Minimum)
                    {
                        // Mirror of the Maximum dump for the minimum result set, written to its
                        // own file.
                        StreamWriter sw = new StreamWriter(@"C:\DumpTAFeats\MinFeats.txt", false);

                        for (int r = 0; r < result.PartResultsMinimum.Count; r++)
                        {
                            GeoTransform rectify = new GeoTransform();
                            if (result.PartResultsMinimum[r].ResultTransform != null)
                            {
                                rectify = result.PartResultsMinimum[r].ResultTransform;
                            }
                            if (result.PartResultsMinimum[r].AssemblyObject.AssemblyMethod != null)
                            {
                                GdtFeatureCollection assemblyFeatures = new GdtFeatureCollection();
                                TaAssemblyMethod am = result.PartResultsMinimum[r].AssemblyObject.AssemblyMethod;
                                for (int a = 0; a < am.Source.PlaneAsTangentLine.Count; a++)
                                {
                                    // The tangent line is built for the Minimum case, matching the
                                    // result set being dumped.
                                    GdtLine line = TaComputeTransform.TangentFeature(TaComputeType.Minimum, true,
                                        am.Source, am.Source.PrimaryFeatures, am.Source.PlaneAsTangentLine[a], assemblyFeatures, null, null) as GdtLine;
                                    if (line != null)
                                    {
                                        // point of tangent line
                                        CentroidPoint cp = new CentroidPoint();
                                        GeoPoint pt = cp.GetPoint(line);
                                        GeoPoint np = cp.GetNomPoint(line);

                                        // vector of tangent line 
                                        GeoLine tangent = line.GetActLine();
                                        GeoUnitVector vt = new GeoUnitVector(tangent.I, tangent.J, tangent.K);
                                        tangent = line.GetNomLine();
                                        GeoUnitVector nv = new GeoUnitVector(tangent.I, tangent.J, tangent.K);

                                        if (pt != null && vt != null)
                                        {
                                            sw.WriteLine("Part {0} Feature {1} Tangent.Line", am.Source.PlaneAsTangentLine[a].Part.Name,
                                                    am.Source.PlaneAsTangentLine[a].Feature.Name);
                                            sw.WriteLine("Nominal X {0:F3} Y {1:F3} Z {2:F3} I {3:F6} J {4:F6} K {5:F6}",
                                                    np.X, np.Y, np.Z, nv.I, nv.J, nv.K);
                                            sw.WriteLine("Actual X {0:F3} Y {1:F3} Z {2:F3} I {3:F6} J {4:F6} K {5:F6}",
                                                   pt.X, pt.Y, pt.Z, vt.I, vt.J, vt.K);
                                            sw.WriteLine("End");
                                        }
                                    }
                                }
                                for (int a = 0; a < am.Target.PlaneAsTangentLine.Count; a++)
                                {
                                    GdtLine line = TaComputeTransform.TangentFeature(TaComputeType.Minimum, true,
                                        am.Target, am.Target.PrimaryFeatures, am.Target.PlaneAsTangentLine[a],
                                            assemblyFeatures, null, null) as GdtLine;
                                    if (line != null)
                                    {
                                        CentroidPoint cp = new CentroidPoint();
                                        GeoPoint pt = cp.GetPoint(line);
                                        GeoPoint np = cp.GetNomPoint(line);

                                        // vector of tangent line 
                                        GeoLine tangent = line.GetActLine();
                                        GeoUnitVector vt = new GeoUnitVector(tangent.I, tangent.J, tangent.K);
                                        tangent = line.GetNomLine();
                                        GeoUnitVector nv = new GeoUnitVector(tangent.I, tangent.J, tangent.K);

                                        if (pt != null && vt != null)
                                        {
                                            sw.WriteLine("Part {0} Feature {1} Tangent.Line", am.Target.PlaneAsTangentLine[a].Part.Name,
                                                    am.Target.PlaneAsTangentLine[a].Feature.Name);
                                            sw.WriteLine("Nominal X {0:F3} Y {1:F3} Z {2:F3} I {3:F6} J {4:F6} K {5:F6}",
                                                    np.X, np.Y, np.Z, nv.I, nv.J, nv.K);
                                            sw.WriteLine("Actual X {0:F3} Y {1:F3} Z {2:F3} I {3:F6} J {4:F6} K {5:F6}",
                                                   pt.X, pt.Y, pt.Z, vt.I, vt.J, vt.K);
                                            sw.WriteLine("End");
                                        }
                                    }
                                }
                                // Frees the helper features from both Minimum tangent-line loops
                                // for this part.
                                for (int af = 0; af < assemblyFeatures.Count; af++)
                                {
                                    GdtPart.ReleaseGdtObject(assemblyFeatures[af]);
                                }
                            }
                            // Feature blocks for the minimum set follow the same layout as the
                            // maximum ones.
                            for (int i = 0; i < result.PartResultsMinimum[r].AssemblyFeatures.Count; i++)
                            {
                                if (result.PartResultsMinimum[r].AssemblyFeatures[i].Feature != null)
                                {
                                    sw.WriteLine("Part {0} Feature {1} {2}", result.PartResultsMinimum[r].AssemblyObject.Name,
                                        result.PartResultsMinimum[r].AssemblyFeatures[i].Feature.Name,
                                        result.PartResultsMinimum[r].AssemblyFeatures[i].Feature.GetType());
                                    CentroidPoint cp = new CentroidPoint();
                                    // Constructed features are recomputed from actual values
                                    // before their centroid is read, as in the maximum dump.
                                    if (result.PartResultsMinimum[r].AssemblyFeatures[i].Feature is GdtIntersectPoint)
                                    {
                                        (result.PartResultsMinimum[r].AssemblyFeatures[i].Feature as GdtIntersectPoint)
                                            .Compute(GdtActualNominal.GdtActual);
                                    }
                                    else if (result.PartResultsMinimum[r].AssemblyFeatures[i].Feature is GdtIntersectLine)
                                    {
                                        (result.PartResultsMinimum[r].AssemblyFeatures[i].Feature as GdtIntersectLine)
                                            .Compute(GdtActualNominal.GdtActual);
                                    }
                                    else if (result.PartResultsMinimum[r].AssemblyFeatures[i].Feature is GdtIntersectCircle)
                                    {
                                        (result.PartResultsMinimum[r].AssemblyFeatures[i].Feature as GdtIntersectCircle)
                                            .Compute(GdtActualNominal.GdtActual);
                                    }
                                    else if (result.PartResultsMinimum[r].AssemblyFeatures[i].Feature is GdtBestfitPlane)
                                    {
                                        (result.PartResultsMinimum[r].AssemblyFeatures[i].Feature as GdtBestfitPlane)
                                            .Compute(GdtActualNominal.GdtActual);
                                    }
                                    GeoPoint pt = cp.GetPoint(result.PartResultsMinimum[r].AssemblyFeatures[i].Feature);
                                    GeoPoint np = cp.GetNomPoint(result.PartResultsMinimum[r].AssemblyFeatures[i].Feature);
                                    GeoUnitVector vt = cp.GetVector(result.PartResultsMinimum[r].AssemblyFeatures[i].Feature);
                                    if (pt != null && vt != null)
                                    {
                                        GeoPoint pp = pt.InverseTransform(rectify);
                                        GeoUnitVector pv = vt.InverseTransform(rectify);
                                        sw.WriteLine("Nominal X {0:F3} Y {1:F3} Z {2:F3} pX {3:F3} pY {4:F3} pZ {5:F3} pI {6:F6} pJ {7:F6} pK {8:F6}",
                                            np.X, np.Y, np.Z, pp.X, pp.Y, pp.Z, pv.I, pv.J, pv.K);
                                        sw.WriteLine("Actual X {0:F3} Y {1:F3} Z {2:F3} I {3:F6} J {4:F6} K {5:F6} Motion {6:F3}",
                                            pt.X, pt.Y, pt.Z, vt.I, vt.J, vt.K, result.PartResultsMinimum[r].AssemblyFeatures[i].MovementDistance);
                                    }
                                    // Boundary points of a simple plane are projected onto the
                                    // actual plane, as in the maximum dump.
                                    if (result.PartResultsMinimum[r].AssemblyFeatures[i].Feature is GdtSimplePlane)
                                    {
                                        GdtSimplePlane splane = result.PartResultsMinimum[r].AssemblyFeatures[i].Feature as GdtSimplePlane;
                                        GeoPlane plane = splane.GetActPlane();
                                        GeoPlane norm = splane.GetNomPlane();
                                        GeoTransform tm = splane.Tag as GeoTransform;
                                        norm = norm.Transform(tm);
                                        GeoLine looking = new GeoLine();
                                        GeoPointCollection edge = splane.GetBoundaryPoints();
                                        for (int b = 0; b < edge.Count; b++)
                                        {
                                            GeoPoint point = edge[b];
                                            point = point.Transform(tm);
                                            looking.XYZIJK(point.X, point.Y, point.Z, norm.I, norm.J, norm.K);
                                            point = GeoPoint.Intersect(looking, plane);
                                            GeoPoint pp = point.InverseTransform(rectify);
                                            sw.WriteLine("Point{0} X {1:F3} Y {2:F3} Z {3:F3} pX {4:F3} pY {5:F3} pZ {6:F3}",
                                                b.ToString(), point.X, point.Y, point.Z, pp.X, pp.Y, pp.Z);
                                        }
                                    }
                                    else if (result.PartResultsMinimum[r].AssemblyFeatures[i].Feature is GdtCylinder)
                                    {
                                        // The cylinder's actual axis is clipped by its nominal end
                                        // planes, directly and after the inverse rectify
                                        // transform.
                                        GdtCylinder cyl = result.PartResultsMinimum[r].AssemblyFeatures[i].Feature as GdtCylinder;
                                        GeoPlane top = cyl.GetNomTop();
                                        GeoPlane bot = cyl.GetNomBottom();
                                        GeoLine line = new GeoLine();
                                        GeoCylinder circle = cyl.GetActCylinder();
                                        line.XYZIJK(circle.X, circle.Y, circle.Z, circle.I, circle.J, circle.K);
                                        GeoPoint tpt = GeoPoint.Intersect(line, top);
                                        GeoPoint bpt = GeoPoint.Intersect(line, bot);
                                        GeoLine rect = line.InverseTransform(rectify);
                                        GeoPoint ptpm = GeoPoint.Intersect(rect, top);
                                        GeoPoint pbpm = GeoPoint.Intersect(rect, bot);
                                        if (tpt != null && bpt != null && ptpm != null && pbpm != null)
                                        {
                                            sw.WriteLine("Top X {0:F3} Y {1:F3} Z {2:F3} pX {3:F3} pY {4:F3} pZ {5:F3} R {6:F3}",
                                                tpt.X, tpt.Y, tpt.Z, ptpm.X, ptpm.Y, ptpm.Z, circle.R);
                                            sw.WriteLine("Bot X {0:F3} Y {1:F3} Z {2:F3} pX {3:F3} pY {4:F3} pZ {5:F3}",
                                                bpt.X, bpt.Y, bpt.Z, pbpm.X, pbpm.Y, pbpm.Z);
                                        }
                                    }
                                    else if (result.PartResultsMinimum[r].AssemblyFeatures[i].Feature is GdtIntersectLine)
                                    {
                                        // The end planes are built half the nominal length either
                                        // side of the nominal origin, as in the maximum dump.
                                        GdtIntersectLine cyl = result.PartResultsMinimum[r].AssemblyFeatures[i].Feature as GdtIntersectLine;
                                        GeoPoint center = cyl.GetNomOrigin();
                                        GeoLine line = cyl.GetNomLine();
                                        double len = cyl.NomLength / 2.0;
                                        GeoPlane top = new GeoPlane();
                                        top.XYZIJK(center.X + line.I * len, center.Y + line.J * len, center.Z + line.K * len, line.I, line.J, line.K);
                                        GeoPlane bot = new GeoPlane();
                                        bot.XYZIJK(center.X - line.I * len, center.Y - line.J * len, center.Z - line.K * len, line.I, line.J, line.K);
                                        GeoLine circle = cyl.GetActLine();
                                        GeoPoint tpt = GeoPoint.Intersect(circle, top);
                                        GeoPoint bpt = GeoPoint.Intersect(circle, bot);
                                        GeoLine rect = circle.InverseTransform(rectify);
                                        GeoPoint ptpm = GeoPoint.Intersect(rect, top);
                                        GeoPoint pbpm = GeoPoint.Intersect(rect, bot);
                                        if (tpt != null && bpt != null && ptpm != null && pbpm != null)
                                        {
                                            sw.WriteLine("Top X {0:F3} Y {1:F3} Z {2:F3} pX {3:F3} pY {4:F3} pZ {5:F3}",
                                                tpt.X, tpt.Y, tpt.Z, ptpm.X, ptpm.Y, ptpm.Z);
                                            sw.WriteLine("Bot X {0:F3} Y {1:F3} Z {2:F3} pX {3:F3} pY {4:F3} pZ {5:F3}",
                                                bpt.X, bpt.Y, bpt.Z, pbpm.X, pbpm.Y, pbpm.Z);
                                        }
                                    }
                                    else if (result.PartResultsMinimum[r].AssemblyFeatures[i].Feature is GdtCone)
                                    {
                                        // The cone's actual axis is clipped the same way as the
                                        // cylinder's, without a radius.
                                        GdtCone cone = result.PartResultsMinimum[r].AssemblyFeatures[i].Feature as GdtCone;
                                        GeoPlane top = cone.GetNomTop();
                                        GeoPlane bot = cone.GetNomBottom();
                                        GeoLine line = new GeoLine();
                                        GeoCone circle = cone.GetActCone();
                                        line.XYZIJK(circle.X, circle.Y, circle.Z, circle.I, circle.J, circle.K);
                                        GeoPoint tpt = GeoPoint.Intersect(line, top);
                                        GeoPoint bpt = GeoPoint.Intersect(line, bot);
                                        GeoLine rect = line.InverseTransform(rectify);
                                        GeoPoint ptpm = GeoPoint.Intersect(rect, top);
                                        GeoPoint pbpm = GeoPoint.Intersect(rect, bot);
                                        if (tpt != null && bpt != null && ptpm != null && pbpm != null)
                                        {
                                            sw.WriteLine("Top X {0:F3} Y {1:F3} Z {2:F3} pX {3:F3} pY {4:F3} pZ {5:F3}",
                                                tpt.X, tpt.Y, tpt.Z, ptpm.X, ptpm.Y, ptpm.Z);
                                            sw.WriteLine("Bot X {0:F3} Y {1:F3} Z {2:F3} pX {3:F3} pY {4:F3} pZ {5:F3}",
                                                bpt.X, bpt.Y, bpt.Z, pbpm.X, pbpm.Y, pbpm.Z);
                                        }
                                    }
                                    // Closes the block of every feature with a non-null Feature.
                                    sw.WriteLine("End");
                                }
                            }
                        }
                        sw.Close();
                    }
                }
            }
            catch (Exception)
            {
            }
            // The measured value goes into the result field for the run type; a Nominal run stores
            // nothing else.
            if (type == TaComputeType.Nominal)
            {
                result.NominalValue = value;
            }
            else if (type == TaComputeType.Minimum)
            {
                result.NominalPointMinimum.XYZ(nomPoint.X, nomPoint.Y, nomPoint.Z);
                result.MinimumValue = value;
                double max = 0.0;
                // min is the value Rss returns and max is what it writes through the reference.
                // With val 10, max 0.3 and min 0.1, the RSS minimum is 10 + 0.3 - 0.1 = 10.2.
                double min = Rss(true, result.PartResultsMinimum, primaryFaceIntersection, ref max);
                result.RssValueMinimum = val + max - min;
                // Contributors get this run's deviation from the stored nominal value: a nominal
                // of 10 and a minimum of 9.6 pass -0.4.
                Contributor(value - result.NominalValue, result.PartResultsMinimum, result.ContributorsMinimum);
            }
            else if (type == TaComputeType.Maximum)
            {
                result.NominalPointMaximum.XYZ(nomPoint.X, nomPoint.Y, nomPoint.Z);
                result.MaximumValue = value;
                double max = 0.0;
                // Rss gets false for the maximum set, where the minimum set passed true.
                double min = Rss(false, result.PartResultsMaximum, primaryFaceIntersection, ref max);
                // With the MaxMin criterion the second sum is added instead of subtracted. With
                // val 10, max 0.3 and min 0.1, that gives 10.4 here and 10.2 for any other
                // criterion.
                if (_measurement.Criteria == TaMeasurement.TaMeasurementCriteria.MaxMin)
                {
                    result.RssValueMaximum = val + max + min;
                }
                else
                {
                    result.RssValueMaximum = val + max - min;
                }
                // The deviation from nominal is positive when the maximum exceeds the nominal
                // value: 10.5 against 10 passes 0.5.
                Contributor(value - result.NominalValue, result.PartResultsMaximum, result.ContributorsMaximum);
            }
        }
    }
}
