/*
 * Part of TaComputation that sums feature movements, prepares actual geometry for a Minimum or
 * Maximum run, and measures the distance between the measurement's from and to features.
 * CreateActuals appends the measurement's picked points to curve and surface features before the
 * actuals are created. ComputeDistance later reads the first measure point of such a feature back,
 * or asks MeasurePointFeature for a point on each side. For non-Minimum runs it then tries the
 * lower and upper size points of each side, and writes the evaluated size, movement and nominal
 * point of the winning combination onto the matched assembly features and the caller's point.
 * SetHighPoints and ClearCompPts build and reset the per-plane point sets carried by plane and
 * compound features.
 */
using System;
using PrizMetrik.Geometry;
using PrizMetrik.GdtAnalysis;
using PrizMetrik.GdtAnalysisSupport;

namespace SolidWorks.ToleranceAnalysisMinMax
{
    /// <summary>
    /// TaComputation class
    /// </summary>
    public partial class TaComputation
    {
        //
        //-------------Distribution Functions-----------------
        //
        double SumMovements(TaAssemblyObjectResultCollection result)
        {
            // Adds the absolute MovementDistance of every assembly feature in every part result
            // that has an assembly method or is referenced by at least one chain. Other features
            // add nothing. Signs are dropped, so movements of -0.2 and 0.3 give 0.5, and an empty
            // collection gives 0.
            double sum = 0;
            for (int i = 0; i < result.Count; ++i)
            {
                for (int j = 0; j < result[i].AssemblyFeatures.Count; ++j)
                {
                    if (result[i].AssemblyFeatures[j].AssemblyMethod != null
                        || result[i].AssemblyFeatures[j].ChainReferences > 0)
                        sum += Math.Abs(result[i].AssemblyFeatures[j].MovementDistance);
                }
            }
            return sum;
        }

        //
        //------------------TA functions-----------------------
        //              

        void CreateActuals(TaComputeType type, TaToleranceAnalysisResult result)
        {
            TaCreateActuals actuals = new TaCreateActuals(this);

            // Only Minimum runs attach the picked points to the features. A side is handled only
            // when its feature is a surface or curve, both a point and a vector are set, and the
            // feature implements IMeasurePoints; otherwise it is left as it is.
            if (type == TaComputeType.Minimum)
            {            
                GdtFeature feat = _measurement.FromFeature;
                if (feat != null && (feat is GdtSurface || feat is GdtCurve)
                                 && _measurement.FromPoint != null
                                 && _measurement.FromPointVector != null)

                {
                    IMeasurePoints meas = feat as IMeasurePoints;
                    if (meas != null)
                    {
                        // The picked point and vector are passed for both the first and the second
                        // pair of the CompPt, so both pairs start out equal.
                        CompPt comp = new CompPt(_measurement.FromPoint,
                                _measurement.FromPointVector,
                                _measurement.FromPoint, _measurement.FromPointVector);
                        // The collection is read, extended and written back through SetCompPts, so
                        // the new entry lands after whatever GetCompPts returned.
                        CompPtCollection c = meas.GetCompPts();
                        c.Add(comp);
                        meas.SetCompPts(c);
                    }
                }

                // Same steps for the to side, using ToPoint and ToPointVector.
                feat = _measurement.ToFeature;
                if (feat != null && (feat is GdtSurface || feat is GdtCurve)
                                 && _measurement.ToPoint != null
                                 && _measurement.ToPointVector != null)

                {
                    IMeasurePoints meas = feat as IMeasurePoints;
                    if (meas != null)
                    {
                        CompPt comp = new CompPt(_measurement.ToPoint,
                                _measurement.ToPointVector,
                                _measurement.ToPoint, _measurement.ToPointVector);
                        CompPtCollection c = meas.GetCompPts();
                        c.Add(comp);
                        meas.SetCompPts(c);
                    }
                }
            }

            // The chain feature list is emptied before each Create call so features gathered by an
            // earlier run do not carry over. The points attached above are in place before Create
            // runs.
            _fromChainFeatures.Clear();
            actuals.Create(type, _assembly, _measurement, result, _fromChainFeatures, _floatDir);
        }
        
        /// <summary>
        /// Returns the from-to distance of the measurement for the given run type. It starts from
        /// the feature centroids and lets each side replace its point, either from its first
        /// measure point (curves and surfaces with a picked point) or through MeasurePointFeature.
        /// It then takes DistanceBetweenMeasurement of the two points. Hole-to-hole fastener
        /// measurements are then replaced by MaxFastenerCalculation. Other non-Minimum runs also
        /// try the size-limit points and keep the largest Maximum result, updating the matched
        /// features and nomPoint to match.
        /// </summary>
        double ComputeDistance(TaComputeType type, 
                               TaToleranceAnalysisResult results, 
                               GeoPoint nomPoint)
        {
            double distance = -99999;
            // The actual and nominal centroids of both features are taken up front. The actual
            // ones are the default points whenever no side-specific point replaces them.
            CentroidPoint centroidPoint = new CentroidPoint();
            GeoPoint fromPoint = centroidPoint.GetPoint(_measurement.FromFeature);
            GeoPoint fromNomPoint = centroidPoint.GetNomPoint(_measurement.FromFeature);
            GeoPoint fromUpPoint = null;
            GeoPoint fromLowPoint = null;
            double fromUpMovement = 0;
            double fromLowMovement = 0;
            TaAssemblyFeature fromFeat = null;
            TaAssemblyFeature toFeat = null;

            GeoPoint toPoint = centroidPoint.GetPoint(_measurement.ToFeature);
            GeoPoint toNomPoint = centroidPoint.GetNomPoint(_measurement.ToFeature);
            GeoPoint toUpPoint = null;
            GeoPoint toLowPoint = null;
            double toUpMovement = 0;
            double toLowMovement = 0;

            // These flags tell DistanceBetweenMeasurement whether each point came from a measure
            // point or from MeasurePointFeature rather than from the centroid default.
            bool fromActChanged = false;
            bool toActChanged = false;

            if (type == TaComputeType.Maximum)
            {
                for (int i = 0; i < results.PartResultsMaximum[0].AssemblyFeatures.Count; ++i)
                {
                    string fName = results.PartResultsMaximum[0].AssemblyFeatures[i].Feature.Name;
                    GeoPoint pPoint = centroidPoint.GetPoint(results.PartResultsMaximum[0].AssemblyFeatures[i].Feature);
                }
            }
           
            GeoVector vec = new GeoVector(fromPoint, toPoint);
            // The measurement direction is copied into a vector and passed to MeasurePointFeature
            // and to every distance evaluation.
            GeoVector measDir = new GeoVector(_measurement.Direction.I, 
                                              _measurement.Direction.J, 
                                              _measurement.Direction.K);

            if (type != TaComputeType.Minimum)
            {
                // The assembly features are looked up only when some side will need them: a picked
                // point, a size usage other than UseActual, or the fastener criterion.
                if (_measurement.FromPoint != null || _measurement.ToPoint != null 
                    || _measurement.ToUsage != GdtDistanceBetween.GdtDistanceFeatureOfSizeUsage.UseActual
                    || _measurement.FromUsage != GdtDistanceBetween.GdtDistanceFeatureOfSizeUsage.UseActual
                    || _measurement.Criteria == TaMeasurement.TaMeasurementCriteria.Hole2HoleFastener)
                {
                    // Maximum runs search the maximum part results; any other non-Minimum type
                    // searches the minimum ones.
                    TaAssemblyObjectResultCollection res = type == TaComputeType.Maximum ? 
                                                            results.PartResultsMaximum : 
                                                            results.PartResultsMinimum;
                    // The loops stop early once both features are found, but only when both usages
                    // are UseActual. Otherwise every entry is scanned and a later match overwrites
                    // an earlier one.
                    for (int i = 0; (fromFeat == null || toFeat == null
                                   || _measurement.ToUsage != GdtDistanceBetween.GdtDistanceFeatureOfSizeUsage.UseActual
                                   || _measurement.FromUsage != GdtDistanceBetween.GdtDistanceFeatureOfSizeUsage.UseActual) 
                                   && i < res.Count; ++i)
                    {
                        for (int j = 0; (fromFeat == null || toFeat == null
                                        || _measurement.ToUsage != GdtDistanceBetween.GdtDistanceFeatureOfSizeUsage.UseActual
                                        || _measurement.FromUsage != GdtDistanceBetween.GdtDistanceFeatureOfSizeUsage.UseActual) 
                                        && j < res[i].AssemblyFeatures.Count; ++j)
                        {
                            // Each side is matched only under its own conditions, so fromFeat or
                            // toFeat can stay null, for example when only ToPoint is set. Matching
                            // compares the measurement's feature with Equals.
                            if (_measurement.FromPoint != null 
                                || _measurement.FromUsage != GdtDistanceBetween.GdtDistanceFeatureOfSizeUsage.UseActual
                                || _measurement.Criteria == TaMeasurement.TaMeasurementCriteria.Hole2HoleFastener)
                            {
                                if (_measurement.FromFeature.Equals(res[i].AssemblyFeatures[j].Feature))
                                    fromFeat = res[i].AssemblyFeatures[j];
                            }

                            if (_measurement.ToPoint != null 
                                || _measurement.ToUsage != GdtDistanceBetween.GdtDistanceFeatureOfSizeUsage.UseActual
                                || _measurement.Criteria == TaMeasurement.TaMeasurementCriteria.Hole2HoleFastener)
                            {
                                if (_measurement.ToFeature.Equals(res[i].AssemblyFeatures[j].Feature))
                                    toFeat = res[i].AssemblyFeatures[j];
                            }
                        }
                    }
                }
            }
                        
            // Curves and surfaces with a picked point use the actual point of the first entry in
            // their measure points, so that collection is expected to be filled already. Every
            // other case goes to MeasurePointFeature, which gets the opposite side's points and
            // may replace fromPoint and fill the up and low alternatives and their movements
            // through the ref parameters.
            if ((_measurement.FromFeature is GdtCurve || _measurement.FromFeature is GdtSurface)
                && _measurement.FromPoint != null)
            {
                IMeasurePoints meas = _measurement.FromFeature as IMeasurePoints; 
                if (meas != null)
                {
                    CompPtCollection c = meas.GetCompPts();
                    // If the first entry is null, fromPoint stays the centroid and fromActChanged
                    // stays false.
                    if (c[0] != null)
                    {
                        fromPoint = c[0].GetActPoint();
                        fromActChanged = true;
                    }
                }
            }
            else if (MeasurePointFeature(type,
                                         true,
                                         _measurement.FromUsage,
                                         fromNomPoint,
                                         toPoint,
                                         toNomPoint,
                                         measDir,
                                         _measurement.FromFeature,
                                         _measurement.FromPoint,
                                         fromFeat,
                                         _measurement.FromFeature.Equals(_measurement.ToFeature),
                                         ref fromPoint,
                                         ref fromUpPoint,
                                         ref fromLowPoint,
                                         ref fromUpMovement,
                                         ref fromLowMovement))
                    fromActChanged = true;

            // The to side runs after the from side and is passed fromPoint, which may already hold
            // the replaced from point, while the from side was given the to centroid. Swapping
            // these two blocks would change what each side is measured against.
            if ((_measurement.ToFeature is GdtCurve || _measurement.ToFeature is GdtSurface)
                && _measurement.ToPoint != null)
            {
                IMeasurePoints meas = _measurement.ToFeature as IMeasurePoints;
                if (meas != null)
                {
                    CompPtCollection c = meas.GetCompPts();
                    if (c[0] != null)
                    {
                        toPoint = c[0].GetActPoint();
                        toActChanged = true;
                    }
                }
            }
            else if (MeasurePointFeature(type,
                                         false,
                                         _measurement.ToUsage,
                                         toNomPoint,
                                         fromPoint,
                                         fromNomPoint,
                                         measDir,
                                         _measurement.ToFeature,
                                         _measurement.ToPoint,
                                         toFeat,
                                         _measurement.FromFeature.Equals(_measurement.ToFeature),
                                         ref toPoint,
                                         ref toUpPoint,
                                         ref toLowPoint,
                                         ref toUpMovement,
                                         ref toLowMovement))
                toActChanged = true;

            // The base distance uses the points chosen above. nomPoint is handed in here and, in
            // the size-point tests below, overwritten with the point of any winning candidate.
            distance = DistanceBetweenMeasurement(type, 
                                                  _measurement,
                                                  fromActChanged,
                                                  toActChanged,
                                                  fromPoint, toPoint,
                                                  measDir, 
                                                  nomPoint);

            // For fastener measurements this base value is discarded and the result comes from
            // MaxFastenerCalculation with the two matched features, either of which is null if it
            // was not found in the part results.
            if (_measurement.Criteria == TaMeasurement.TaMeasurementCriteria.Hole2HoleFastener)
                distance = MaxFastenerCalculation(type, _measurement, fromFeat, toFeat);
            else if (type != TaComputeType.Minimum)
            {
                // emptyPoint is shared by all candidate calls. A winning candidate copies it into
                // nomPoint right after its own call, so a later losing call cannot leak into
                // nomPoint.
                GeoPoint emptyPoint = new GeoPoint();
                
                // Candidates are tried in a fixed order: the lower from point alone and with each
                // to point, the upper from point likewise, then each to point with the chosen
                // fromPoint. Each is compared with the best so far, so a base of 10.0 followed by
                // candidates of 10.2, 10.1 and 10.4 leaves 10.4.
                if (fromLowPoint != null)
                {
                    double temp = DistanceBetweenMeasurement(type, 
                                                             _measurement,
                                                             true,
                                                             toActChanged,
                                                             fromLowPoint, toPoint, 
                                                             measDir, 
                                                             emptyPoint);
                    // Inside this branch type is never Minimum, so only the Maximum half of the
                    // test can pass. A candidate wins only on a Maximum run and only if it is
                    // strictly larger, so ties keep the earlier result.
                    if ((temp < distance && type == TaComputeType.Minimum)
                        || (temp > distance && type == TaComputeType.Maximum))
                    {
                        distance = temp;
                        // A winning lower from point records the from feature at its minimum size
                        // and length and its lower movement. fromFeat is used without a check, so
                        // a lower point is expected only when the from feature was matched above.
                        fromFeat.EvaluatedSize = fromFeat.MinimumSize;
                        fromFeat.EvaluatedSizeLength = fromFeat.MinimumSizeLength;
                        nomPoint.XYZ(emptyPoint.X, emptyPoint.Y, emptyPoint.Z);
                        fromFeat.MovementDistance = fromLowMovement;
                    }

                    // Pairs the lower from point with the lower to point, and both sides are then
                    // treated as changed.
                    if (toLowPoint != null)
                    {
                        temp = DistanceBetweenMeasurement(type,
                                                          _measurement,
                                                          true,
                                                          true,
                                                          fromLowPoint, toLowPoint, 
                                                          measDir, 
                                                          emptyPoint);

                        if ((temp < distance && type == TaComputeType.Minimum)
                            || (temp > distance && type == TaComputeType.Maximum))
                        {
                            distance = temp;
                            fromFeat.EvaluatedSize = fromFeat.MinimumSize;
                            fromFeat.EvaluatedSizeLength = fromFeat.MinimumSizeLength;
                            toFeat.EvaluatedSize = toFeat.MinimumSize;
                            toFeat.EvaluatedSizeLength = toFeat.MinimumSizeLength;
                            nomPoint.XYZ(emptyPoint.X, emptyPoint.Y, emptyPoint.Z);
                            fromFeat.MovementDistance = fromLowMovement;
                            toFeat.MovementDistance = toLowMovement;
                        }
                    }
                    // Lower from point with upper to point: the to feature is recorded at its
                    // maximum size and upper movement.
                    if (toUpPoint != null)
                    {
                        temp = DistanceBetweenMeasurement(type,
                                                          _measurement,
                                                          true, 
                                                          true,
                                                          fromLowPoint, toUpPoint, 
                                                          measDir, 
                                                          emptyPoint);
                        if ((temp < distance && type == TaComputeType.Minimum)
                            || (temp > distance && type == TaComputeType.Maximum))
                        {
                            distance = temp;
                            fromFeat.EvaluatedSize = fromFeat.MinimumSize;
                            fromFeat.EvaluatedSizeLength = fromFeat.MinimumSizeLength;
                            toFeat.EvaluatedSize = toFeat.MaximumSize;
                            toFeat.EvaluatedSizeLength = toFeat.MaximumSizeLength;
                            nomPoint.XYZ(emptyPoint.X, emptyPoint.Y, emptyPoint.Z);
                            fromFeat.MovementDistance = fromLowMovement;
                            toFeat.MovementDistance = toUpMovement;
                        }
                    }
                }

                // Same three tests for the upper from point, which records the from feature at its
                // maximum size and its upper movement.
                if (fromUpPoint != null)
                {
                    double temp = DistanceBetweenMeasurement(type,
                                                             _measurement,
                                                             true,
                                                             toActChanged,
                                                             fromUpPoint, toPoint, 
                                                             measDir, 
                                                             emptyPoint);
                    if ((temp < distance && type == TaComputeType.Minimum)
                        || (temp > distance && type == TaComputeType.Maximum))
                    {
                        distance = temp;
                        fromFeat.EvaluatedSize = fromFeat.MaximumSize;
                        fromFeat.EvaluatedSizeLength = fromFeat.MaximumSizeLength;
                        nomPoint.XYZ(emptyPoint.X, emptyPoint.Y, emptyPoint.Z);
                        fromFeat.MovementDistance = fromUpMovement;
                    }
                    if (toLowPoint != null)
                    {
                        temp = DistanceBetweenMeasurement(type,
                                                          _measurement,
                                                          true,
                                                          true,
                                                          fromUpPoint, toLowPoint, 
                                                          measDir, 
                                                          emptyPoint);
                        if ((temp < distance && type == TaComputeType.Minimum)
                            || (temp > distance && type == TaComputeType.Maximum))
                        {
                            distance = temp;
                            fromFeat.EvaluatedSize = fromFeat.MaximumSize;
                            fromFeat.EvaluatedSizeLength = fromFeat.MaximumSizeLength;
                            toFeat.EvaluatedSize = toFeat.MinimumSize;
                            toFeat.EvaluatedSizeLength = toFeat.MinimumSizeLength;
                            nomPoint.XYZ(emptyPoint.X, emptyPoint.Y, emptyPoint.Z);
                            fromFeat.MovementDistance = fromUpMovement;
                            toFeat.MovementDistance = toLowMovement;
                        }
                    }

                    if (toUpPoint != null)
                    {
                        temp = DistanceBetweenMeasurement(type,
                                                          _measurement,
                                                          true,
                                                          true,
                                                          fromUpPoint, toUpPoint, 
                                                          measDir, 
                                                          emptyPoint);                        
                        if ((temp < distance && type == TaComputeType.Minimum)
                            || (temp > distance && type == TaComputeType.Maximum))
                        {
                            distance = temp;
                            fromFeat.EvaluatedSize = fromFeat.MaximumSize;
                            fromFeat.EvaluatedSizeLength = fromFeat.MaximumSizeLength;
                            toFeat.EvaluatedSize = toFeat.MaximumSize;
                            toFeat.EvaluatedSizeLength = toFeat.MaximumSizeLength;
                            nomPoint.XYZ(emptyPoint.X, emptyPoint.Y, emptyPoint.Z);
                            fromFeat.MovementDistance = fromUpMovement;
                            toFeat.MovementDistance = toUpMovement;
                        }
                    }
                }

                // To-only candidates keep the from point chosen before and its own changed flag.
                // When one wins, only the to feature's fields are updated.
                if (toLowPoint != null)
                {
                    double temp = DistanceBetweenMeasurement(type,
                                                             _measurement,
                                                             fromActChanged,
                                                             true,
                                                             fromPoint, toLowPoint, 
                                                             measDir, 
                                                             emptyPoint);
                    if ((temp < distance && type == TaComputeType.Minimum)
                        || (temp > distance && type == TaComputeType.Maximum))
                    {
                        distance = temp;
                        toFeat.EvaluatedSize = toFeat.MinimumSize;
                        toFeat.EvaluatedSizeLength = toFeat.MinimumSizeLength;
                        nomPoint.XYZ(emptyPoint.X, emptyPoint.Y, emptyPoint.Z);
                        toFeat.MovementDistance = toLowMovement;
                    }
                }

                if (toUpPoint != null)
                {
                    double temp = DistanceBetweenMeasurement(type,
                                                             _measurement,
                                                             fromActChanged,
                                                             true,
                                                             fromPoint, toUpPoint, 
                                                             measDir, 
                                                             emptyPoint);
                    if ((temp < distance && type == TaComputeType.Minimum)
                        || (temp > distance && type == TaComputeType.Maximum))
                    {
                        distance = temp;
                        toFeat.EvaluatedSize = toFeat.MaximumSize;
                        toFeat.EvaluatedSizeLength = toFeat.MaximumSizeLength;
                        nomPoint.XYZ(emptyPoint.X, emptyPoint.Y, emptyPoint.Z);
                        toFeat.MovementDistance = toUpMovement;
                    }
                }
            }
            
            // For Minimum runs this is the base DistanceBetweenMeasurement value; for fastener
            // measurements it is the MaxFastenerCalculation value.
            return distance;
        }

        /// <summary>
        /// Fills the measure points of a plane, or of both planes of a compound width, wedge or 3D
        /// closed slot, and returns true if any plane got new points. Only a plain plane uses
        /// substitutePoints; compound features pass null so each plane uses its own boundary
        /// points. Any other feature type returns false with nothing changed.
        /// </summary>
        internal static bool SetHighPoints(GdtFeature feat, GeoPointCollection substitutePoints, GeoTransform partTrf)
        {
            bool ret = false;

            if (feat is GdtPlane)
            {
                ret = SetPlaneHighPoints(feat, substitutePoints, partTrf);
            }
            else if (feat is GdtCompoundWidth)
            {
                GdtCompoundWidth comp = feat as GdtCompoundWidth;
                GdtFeature p1 = comp.GetPlaneFeature1();
                GdtFeature p2 = comp.GetPlaneFeature2();

                ret = SetPlaneHighPoints(p1, null, partTrf);
                // The new call sits before "|| ret" so it always runs; putting ret first would
                // skip the second plane once the first had succeeded.
                ret = SetPlaneHighPoints(p2, null, partTrf) || ret;
            }
            else if (feat is GdtCompoundWedge)
            {
                GdtCompoundWedge comp = feat as GdtCompoundWedge;
                GdtFeature p1 = comp.GetPlaneFeature1();
                GdtFeature p2 = comp.GetPlaneFeature2();

                ret = SetPlaneHighPoints(p1, null, partTrf);
                ret = SetPlaneHighPoints(p2, null, partTrf) || ret;
            }
            else if (feat is GdtCompoundClosedSlot3D)
            {
                GdtCompoundClosedSlot3D comp = feat as GdtCompoundClosedSlot3D;
                GdtPlane p1 = comp.GetPlaneFeature1();
                GdtPlane p2 = comp.GetPlaneFeature2();

                ret = SetPlaneHighPoints(p1, null, partTrf);
                ret = SetPlaneHighPoints(p2, null, partTrf) || ret;
            }
            
            return ret;
        }

        /// <summary>
        /// Empties the measure points of a plane, or of both planes of a compound width, wedge,
        /// notch or 3D closed slot. SetPlaneHighPoints fills only a plane whose collection is
        /// empty, so clearing is what lets the points be rebuilt. Other feature types are left as
        /// they are.
        /// </summary>
        private static void ClearCompPts(GdtFeature feat)
        {
            if (feat is GdtPlane)
            {
                ClearPlaneCompPts(feat);
            }
            else if (feat is GdtCompoundWidth)
            {
                GdtCompoundWidth comp = feat as GdtCompoundWidth;
                GdtFeature p1 = comp.GetPlaneFeature1();
                GdtFeature p2 = comp.GetPlaneFeature2();

                ClearPlaneCompPts(p1);
                ClearPlaneCompPts(p2);
            }
            else if (feat is GdtCompoundWedge)
            {
                GdtCompoundWedge comp = feat as GdtCompoundWedge;
                GdtFeature p1 = comp.GetPlaneFeature1();
                GdtFeature p2 = comp.GetPlaneFeature2();

                ClearPlaneCompPts(p1);
                ClearPlaneCompPts(p2);
            }
            else if (feat is GdtCompoundNotch)
            {
                GdtCompoundNotch comp = feat as GdtCompoundNotch;
                GdtPlane p1 = comp.GetPlaneFeature1();
                GdtPlane p2 = comp.GetPlaneFeature2();

                ClearPlaneCompPts(p1);
                ClearPlaneCompPts(p2);
            }
            else if (feat is GdtCompoundClosedSlot3D)
            {
                GdtCompoundClosedSlot3D comp = feat as GdtCompoundClosedSlot3D;
                GdtPlane p1 = comp.GetPlaneFeature1();
                GdtPlane p2 = comp.GetPlaneFeature2();

                ClearPlaneCompPts(p1);
                ClearPlaneCompPts(p2);
            }
        }

        private static void ClearPlaneCompPts(GdtFeature feat)
        {
            // Features that do not implement IMeasurePoints, and null, are skipped by the as-cast.
            IMeasurePoints pts = feat as IMeasurePoints;
            if (pts != null)
            {
                pts.SetCompPts(new CompPtCollection());
            }
        }

        /// <summary>
        /// Builds one CompPt per boundary point of a plane. Each pairs the point on the nominal
        /// plane with the point where a line through it, along the nominal normal, meets the actual
        /// plane. It then switches the plane to best-fit evaluation. Returns true only if points
        /// were added; non-planes, planes without boundary points and planes whose collection
        /// already has entries return false.
        /// </summary>
        private static bool SetPlaneHighPoints(GdtFeature feat, GeoPointCollection substitutepts, GeoTransform partTrf)
        {
            bool ret = false;
            GdtPlane plane = feat as GdtPlane;

            if (plane != null)
            {
                GeoPointCollection BoundaryPoints = plane.GetBoundaryPoints();
                // Substitute points replace the contents of the collection returned by
                // GetBoundaryPoints instead of being added to it. An empty substitute set leaves
                // no points, so nothing is built.
                if (substitutepts != null)
                {
                    BoundaryPoints.Clear();
                    foreach (GeoPoint pt in substitutepts)
                    {
                        BoundaryPoints.Add(pt);
                    }
                }

                IMeasurePoints measure = plane as IMeasurePoints;
                if (measure != null && BoundaryPoints.Count > 0)
                {
                    CompPtCollection comp = measure.GetCompPts();
                    
                    // Existing entries are never added to, so repeated calls without ClearCompPts
                    // do not duplicate points.
                    if (comp.Count == 0)
                    {
                        // An explicit part transform takes precedence; otherwise the transform
                        // stored in the plane's Tag is used.
                        GeoTransform featTrf = partTrf == null ? plane.Tag as GeoTransform : partTrf;

                        GeoPlane nom = plane.GetNomPlane();
                        GeoUnitVector nomVec = new GeoUnitVector(nom.I, nom.J, nom.K);
                        // Only the nominal normal and the boundary points are transformed; the
                        // actual plane and its normal are used as GetActPlane returns them.
                        nomVec = nomVec.Transform(featTrf);
                        GeoPlane act = plane.GetActPlane();
                        GeoUnitVector actVec = new GeoUnitVector(act.I, act.J, act.K);
                        for (int i = 0; i < BoundaryPoints.Count; i++)
                        {
                            GeoPoint pt = BoundaryPoints[i];
                            // Example: a boundary point transformed to (0,0,0), with nominal
                            // normal (0,0,1) and an actual plane at z = 0.05, gives an actual
                            // point (0,0,0.05). That point is stored with the actual normal next
                            // to the nominal point and normal.
                            pt = pt.Transform(featTrf);
                            GeoLine ln = new GeoLine();
                            ln.XYZIJK(pt.X, pt.Y, pt.Z, nomVec.I, nomVec.J, nomVec.K);
                            CompPt c = new CompPt(GeoPoint.Intersect(ln, act),
                                                  actVec,
                                                  pt, nomVec);
                            comp.Add(c);
                            ret = true;
                        }
                        // The collection is written back only after all points are added, and the
                        // best-fit technique is set only when points were built.
                        measure.SetCompPts(comp);
                        if (plane != null)
                            plane.DesiredComputationTechnique = GdtPlane.GdtPlaneEvalTech.BestFit;
                    }
                }                
            }

            return ret;
        }
    }
}
