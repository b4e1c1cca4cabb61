/*
 * Computes the signed distance between a measurement's from and to features along the measurement
 * direction, for a nominal, minimum or maximum compute type. ComputeDistanceInProcess looks up
 * matching assembly features in the part results log, settles which point stands in for each side,
 * then calls DistanceBetweenMeasurement first with those points and then with every pairing of
 * high and low points, keeping the most extreme value. DistanceBetweenMeasurement configures the
 * shared _distb, _fromGdtPoint and _toGdtPoint objects, evaluates them and derives the sign. It
 * clears the origin and feature references it set before returning. Comp points placed by
 * SetHighPoints must exist before they are read and are removed by ClearCompPts afterwards.
 */
using System;

namespace SolidWorks.ToleranceAnalysisMinMax;

public partial class TaComputation
{
    /// <summary>
    /// Returns the signed distance between the measurement's two sides along measDir and writes the
    /// nominal point of the chosen result into nomPoint. When fromGdtPoint or toGdtPoint is true,
    /// the static _fromGdtPoint or _toGdtPoint object is loaded with fromPointNormal or
    /// toPointNormal and used in place of that side's feature. For minimum and maximum it may also
    /// set the from side to an extreme comp point or cylinder end point. If the evaluator yields no
    /// results, it falls back to projecting the raw point difference onto measDir.
    /// </summary>
    private static double DistanceBetweenMeasurement(
        TaComputeType type,
        TaMeasurement measurement,
        bool fromGdtPoint,
        bool toGdtPoint,
        PrizMetrik.Geometry.GeoPoint fromPointNormal,
        PrizMetrik.Geometry.GeoPoint toPointNormal,
        PrizMetrik.Geometry.GeoVector measDir,
        PrizMetrik.Geometry.GeoPoint nomPoint
    )
    {
        double result = 0.0;

        PrizMetrik.Geometry.GeoPoint origin = new();
        PrizMetrik.Geometry.GeoUnitVector normalVector = new();
        // Only the returned origin kind is used below; it decides whether a normal-to single
        // feature of size keeps its own line or plane as the origin.
        PrizMetrik.GdtAnalysis.GdtFeature.GdtDistanceBetweenOriginType oType =
            measurement.FromFeature.DistanceBetweenOriginData(
                PrizMetrik.GdtAnalysis.GdtActualNominal.GdtActual,
                origin,
                normalVector
            );

        // For a normal-to measurement from a single feature of size whose origin is a plane or a
        // line, the point substitution is dropped so the feature itself becomes the evaluator's
        // origin. That lets the sign step further down project the actual result point onto that
        // line or plane.
        if (
            measurement.NormalTo
            && PrizMetrik
                .GdtAnalysis.GdtDistanceBetween
                .GdtDistanceFeatureOfSizeUsage.GdtSingleFeatureOfSize == measurement.FromUsage
        )
        {
            if (
                oType
                == PrizMetrik.GdtAnalysis.GdtFeature.GdtDistanceBetweenOriginType.GdtOriginPlane
                || oType
                    == PrizMetrik
                        .GdtAnalysis
                        .GdtFeature
                        .GdtDistanceBetweenOriginType
                        .GdtOriginLine
            )
            {
                fromGdtPoint = false;
            }
        }

        // A substituted from point gets identical nominal and actual positions and direction
        // vectors, both taken from fromPointNormal and measDir.
        if (fromGdtPoint)
        {
            _fromGdtPoint.SetNomPoint(fromPointNormal);
            _fromGdtPoint.SetNomVector(
                new PrizMetrik.Geometry.GeoUnitVector(measDir.I, measDir.J, measDir.K)
            );

            _fromGdtPoint.SetActPoint(fromPointNormal);
            _fromGdtPoint.SetActVector(
                new PrizMetrik.Geometry.GeoUnitVector(measDir.I, measDir.J, measDir.K)
            );
        }
        else
        {
            // Only minimum and maximum runs that are not normal-to, and have orientations on or
            // the SW2010Enhancements flag set, replace a plane or compound width origin with one
            // of its extreme comp points.
            if (!measurement.NormalTo && type != TaComputeType.Nominal)
            {
                if (measurement.DoOrientations || TaCreateActuals.SW2010Enhancements)
                {
                    if (
                        measurement.FromUsage
                        == PrizMetrik
                            .GdtAnalysis.GdtDistanceBetween.GdtDistanceFeatureOfSizeUsage.GdtSingleFeatureOfSize
                    )
                    {
                        if (
                            measurement.FromFeature is PrizMetrik.GdtAnalysis.GdtPlane
                            || measurement.FromFeature
                                is PrizMetrik.GdtAnalysis.GdtCompoundWidth
                        )
                        {
                            // SetHighPoints has to run before the comp points are read; its return
                            // value decides whether ClearCompPts is called once the extreme point
                            // has been chosen.
                            bool bChanged = SetHighPoints(measurement.FromFeature, null, null);
                            PrizMetrik.GdtAnalysis.CompPtCollection points = new();

                            if (measurement.FromFeature is PrizMetrik.GdtAnalysis.GdtPlane)
                            {
                                points =
                                    (
                                        measurement.FromFeature as PrizMetrik.GdtAnalysis.GdtPlane
                                    ).GetCompPts();
                            }
                            else if (
                                measurement.FromFeature
                                is PrizMetrik.GdtAnalysis.GdtCompoundWidth
                            )
                            {
                                // For a compound width, the comp points of both member planes are
                                // projected onto the plane built from the actual compound width
                                // and gathered into one collection. SetActPoint is called on each
                                // returned comp point with its projected position.
                                PrizMetrik.GdtAnalysis.GdtCompoundWidth cw =
                                    measurement.FromFeature as PrizMetrik.GdtAnalysis.GdtCompoundWidth;

                                PrizMetrik.GdtAnalysis.GdtPlane p1 =
                                    cw.GetPlaneFeature1() as PrizMetrik.GdtAnalysis.GdtPlane;
                                PrizMetrik.Geometry.GeoOpenSlot s = cw.GetActCompoundWidth();
                                PrizMetrik.Geometry.GeoPlane c1 = new();
                                // The plane takes its location and normal straight from the open
                                // slot's X, Y, Z and I, J, K values.
                                c1.XYZIJK(s.X, s.Y, s.Z, s.I, s.J, s.K);

                                // A member plane that is missing, or an invalid slot plane,
                                // contributes no points. If nothing is gathered, hpoint and lpoint
                                // stay null and the from side keeps its current setting.
                                if (p1 is not null && c1.IsValid)
                                {
                                    foreach (PrizMetrik.GdtAnalysis.CompPt comp in p1.GetCompPts())
                                    {
                                        PrizMetrik.Geometry.GeoPoint p =
                                            PrizMetrik.Geometry.GeoPoint.Project(
                                                comp.GetActPoint(),
                                                c1
                                            );
                                        comp.SetActPoint(p);
                                        points.Add(comp);
                                    }
                                }

                                p1 = cw.GetPlaneFeature2() as PrizMetrik.GdtAnalysis.GdtPlane;
                                if (p1 is not null && c1.IsValid)
                                {
                                    foreach (PrizMetrik.GdtAnalysis.CompPt comp in p1.GetCompPts())
                                    {
                                        PrizMetrik.Geometry.GeoPoint p =
                                            PrizMetrik.Geometry.GeoPoint.Project(
                                                comp.GetActPoint(),
                                                c1
                                            );
                                        comp.SetActPoint(p);
                                        points.Add(comp);
                                    }
                                }
                            }

                            // Calculate distance of comppoints and see if we have the high or low for the current actual nominal
                            PrizMetrik.Geometry.GeoPoint ptCenter = new();
                            // Each point is ranked by the dot product of measurement.Direction
                            // with the vector from ptCenter to it. Every point is offset from the
                            // same ptCenter, so the ranking does not depend on where ptCenter
                            // lies.
                            PrizMetrik.Geometry.GeoVector vecFromPt = new(
                                measurement.Direction.I,
                                measurement.Direction.J,
                                measurement.Direction.K
                            );

                            // baseplane_high starts at 1e100 and tracks the smallest dot product,
                            // recorded in hpoint; baseplane_low starts at -1e100 and tracks the
                            // largest, recorded in lpoint. Example: dot products 2, -1 and 5 give
                            // hpoint at -1 and lpoint at 5. Because the comparisons are strict,
                            // the first point seen wins a tie.
                            double baseplane_high = 1e100;
                            double baseplane_low = -1e100;
                            PrizMetrik.GdtAnalysis.CompPt hpoint = null;
                            PrizMetrik.GdtAnalysis.CompPt lpoint = null;

                            foreach (PrizMetrik.GdtAnalysis.CompPt pt in points)
                            {
                                PrizMetrik.Geometry.GeoPoint p = pt.GetActPoint();
                                PrizMetrik.Geometry.GeoVector v = new(ptCenter, p);
                                double dsum = vecFromPt.Dot(v);
                                if (dsum > baseplane_low)
                                {
                                    baseplane_low = dsum;
                                    lpoint = pt;
                                }
                                if (dsum < baseplane_high)
                                {
                                    baseplane_high = dsum;
                                    hpoint = pt;
                                }
                            }

                            // Maximum uses hpoint, the smallest projection, and Minimum uses
                            // lpoint, the largest. The comp point's nominal position feeds the
                            // nominal side and its actual position feeds the actual side. Setting
                            // fromGdtPoint makes _fromGdtPoint the evaluator's origin.
                            if (type == TaComputeType.Maximum && hpoint is not null)
                            {
                                _fromGdtPoint.SetNomPoint(hpoint.GetNomPoint());
                                _fromGdtPoint.SetNomVector(
                                    new PrizMetrik.Geometry.GeoUnitVector(
                                        measDir.I,
                                        measDir.J,
                                        measDir.K
                                    )
                                );

                                _fromGdtPoint.SetActPoint(hpoint.GetActPoint());
                                _fromGdtPoint.SetActVector(
                                    new PrizMetrik.Geometry.GeoUnitVector(
                                        measDir.I,
                                        measDir.J,
                                        measDir.K
                                    )
                                );

                                fromGdtPoint = true;
                            }
                            else if (type == TaComputeType.Minimum && lpoint is not null)
                            {
                                _fromGdtPoint.SetNomPoint(lpoint.GetNomPoint());
                                _fromGdtPoint.SetNomVector(
                                    new PrizMetrik.Geometry.GeoUnitVector(
                                        measDir.I,
                                        measDir.J,
                                        measDir.K
                                    )
                                );

                                _fromGdtPoint.SetActPoint(lpoint.GetActPoint());
                                _fromGdtPoint.SetActVector(
                                    new PrizMetrik.Geometry.GeoUnitVector(
                                        measDir.I,
                                        measDir.J,
                                        measDir.K
                                    )
                                );

                                fromGdtPoint = true;
                            }

                            // Comp points are cleared only after both extremes have been read from
                            // them.
                            if (bChanged)
                            {
                                ClearCompPts(measurement.FromFeature);
                            }
                        }
                    }
                }
            }

            // The same gate then checks for a cylinder origin. If it matches, the point chosen
            // here becomes the from point.
            if (!measurement.NormalTo && type != TaComputeType.Nominal)
            {
                if (measurement.DoOrientations || TaCreateActuals.SW2010Enhancements)
                {
                    if (
                        measurement.FromUsage
                            == PrizMetrik
                                .GdtAnalysis.GdtDistanceBetween.GdtDistanceFeatureOfSizeUsage.GdtSingleFeatureOfSize
                        && measurement.FromFeature is PrizMetrik.GdtAnalysis.GdtCylinder
                    )
                    {
                        PrizMetrik.GdtAnalysis.GdtCylinder gCyl =
                            measurement.FromFeature as PrizMetrik.GdtAnalysis.GdtCylinder;

                        PrizMetrik.Geometry.GeoCylinder cyl = gCyl.GetActCylinder();

                        // Make line out of cylinder
                        PrizMetrik.Geometry.GeoLine cylLine = new();
                        // The actual cylinder's axis becomes a line that is intersected with the
                        // nominal end planes, giving one point per end.
                        cylLine.XYZIJK(cyl.X, cyl.Y, cyl.Z, cyl.I, cyl.J, cyl.K);

                        // Get the top and bottom planes nominal
                        PrizMetrik.Geometry.GeoPlane cylPlaneBottom = gCyl.GetNomBottom();
                        // ptA is where the axis meets the nominal bottom plane, and ptB is where
                        // it meets the nominal top plane.
                        PrizMetrik.Geometry.GeoPlane cylPlaneTop = gCyl.GetNomTop();

                        // Intersect line through center to plane, making points A and B.
                        PrizMetrik.Geometry.GeoPoint ptA = PrizMetrik.Geometry.GeoPoint.Intersect(
                            cylLine,
                            cylPlaneBottom
                        );
                        PrizMetrik.Geometry.GeoPoint ptB = PrizMetrik.Geometry.GeoPoint.Intersect(
                            cylLine,
                            cylPlaneTop
                        );

                        // Temporary point collection for our two points.
                        PrizMetrik.Geometry.GeoPointCollection ptsCyl = new()
                        {
                            ptB,
                            ptA,
                        };
                        // ptHigh is the common reference for both end points, so only their
                        // relative projections along the direction matter.
                        PrizMetrik.Geometry.GeoPoint ptHigh = new();
                        PrizMetrik.Geometry.GeoVector vecDirFromPt = new(
                            measurement.Direction.I,
                            measurement.Direction.J,
                            measurement.Direction.K
                        );

                        // The same sentinel scheme as for comp points applies: ptHighest ends at
                        // the smaller dot product and ptLowest at the larger. Example with
                        // direction (0,0,1), ptB at z 10 and ptA at z 0: ptB is seen first and
                        // sets both, then ptA's 0 replaces ptHighest, so Maximum uses ptA and
                        // Minimum uses ptB.
                        double dHighest = 1e+100;
                        double dLowest = -1e+100;
                        // Calculate the Dot product of the D direction for each point to center point to see the higest and lowest.
                        PrizMetrik.Geometry.GeoPoint ptHighest = null;
                        PrizMetrik.Geometry.GeoPoint ptLowest = null;

                        foreach (PrizMetrik.Geometry.GeoPoint point in ptsCyl)
                        {
                            PrizMetrik.Geometry.GeoPoint p = point;
                            PrizMetrik.Geometry.GeoVector v = new(ptHigh, p);
                            double d = vecDirFromPt.Dot(v);
                            if (d > dLowest)
                            {
                                dLowest = d;
                                ptLowest = point;
                            }

                            if (d < dHighest)
                            {
                                dHighest = d;
                                ptHighest = point;
                            }
                        }

                        // Depending on the type calculation, adjust the points appropriately
                        if (type == TaComputeType.Maximum)
                        {
                            // Here the nominal and actual positions both come from the same point
                            // on the actual axis.
                            _fromGdtPoint.SetNomPoint(ptHighest);
                            _fromGdtPoint.SetNomVector(
                                new PrizMetrik.Geometry.GeoUnitVector(
                                    measDir.I,
                                    measDir.J,
                                    measDir.K
                                )
                            );

                            _fromGdtPoint.SetActPoint(ptHighest);
                            _fromGdtPoint.SetActVector(
                                new PrizMetrik.Geometry.GeoUnitVector(
                                    measDir.I,
                                    measDir.J,
                                    measDir.K
                                )
                            );

                            fromGdtPoint = true;
                        }
                        else if (type == TaComputeType.Minimum)
                        {
                            _fromGdtPoint.SetNomPoint(ptLowest);
                            _fromGdtPoint.SetNomVector(
                                new PrizMetrik.Geometry.GeoUnitVector(
                                    measDir.I,
                                    measDir.J,
                                    measDir.K
                                )
                            );

                            _fromGdtPoint.SetActPoint(ptLowest);
                            _fromGdtPoint.SetActVector(
                                new PrizMetrik.Geometry.GeoUnitVector(
                                    measDir.I,
                                    measDir.J,
                                    measDir.K
                                )
                            );

                            fromGdtPoint = true;
                        }
                    }
                }
            }
        }

        // A substituted to point is loaded the same way as the from point, with coincident nominal
        // and actual data.
        if (toGdtPoint)
        {
            _toGdtPoint.SetNomPoint(toPointNormal);
            _toGdtPoint.SetNomVector(
                new PrizMetrik.Geometry.GeoUnitVector(measDir.I, measDir.J, measDir.K)
            );

            _toGdtPoint.SetActPoint(toPointNormal);
            _toGdtPoint.SetActVector(
                new PrizMetrik.Geometry.GeoUnitVector(measDir.I, measDir.J, measDir.K)
            );
        }

        // The evaluator is set to a signed distance in a direction, with an unspecified dimension
        // kind and the GdtYPP dimension type, on every call.
        _distb.Direction =
            PrizMetrik
                .GdtAnalysis.GdtDistanceBetween.GdtDistanceBetweenDirection.GdtInDirectionWithSign;
        _distb.Dimension =
            PrizMetrik
                .GdtAnalysis.GdtDistanceBetween.GdtDistanceDimension.GdtDistanceTypeUnspecified;

        // Minimum and maximum runs with orientations or the enhancement flag compute from the less
        // or more material side. Nominal runs, and runs with neither setting, compute from all
        // points.
        _distb.ComputeAnswerBy =
            (measurement.DoOrientations || TaCreateActuals.SW2010Enhancements)
            && type != TaComputeType.Nominal
                ? PrizMetrik
                    .GdtAnalysis.GdtDistanceBetween.GdtDistanceComputeAnswerBy.GdtComputeFromLessOrMoreMaterial
                : PrizMetrik
                    .GdtAnalysis.GdtDistanceBetween.GdtDistanceComputeAnswerBy.GdtComputeFromAll;

        _distb.Type = PrizMetrik.GdtAnalysis.GdtDimensionTolerance.GdtDimensionType.GdtYPP;

        // Each side uses its loaded point object when its flag is set, and otherwise the
        // measurement's own feature.
        _distb.OriginFeature = fromGdtPoint ? _fromGdtPoint : measurement.FromFeature;
        _distb.Feature = toGdtPoint ? _toGdtPoint : measurement.ToFeature;

        _distb.NormalTo = measurement.NormalTo;

        bool bChanged2 = false;
        // High points are set on the to feature only when it is a real feature (not a substituted
        // point) that is a simple plane or compound width, and only in less or more material mode.
        // bChanged2 decides whether they are cleared after evaluation.
        if (
            !toGdtPoint
            && _distb.ComputeAnswerBy
                != PrizMetrik
                    .GdtAnalysis.GdtDistanceBetween.GdtDistanceComputeAnswerBy.GdtComputeFromAll
        )
        {
            if (
                _distb.Feature is PrizMetrik.GdtAnalysis.GdtSimplePlane
                || _distb.Feature is PrizMetrik.GdtAnalysis.GdtCompoundWidth
            )
            {
                bChanged2 = SetHighPoints(_distb.Feature, null, null);
            }
        }

        // The direction vector is applied after the origin and feature have been assigned.
        _distb.SetDirectionVector(measurement.Direction);

        // If the less or more material evaluation fails, a single retry is made with
        // compute-from-all and its return value is ignored. Results are read either way, and an
        // empty collection leads to the fallback branch.
        if (!_distb.Evaluate())
        {
            if (
                _distb.ComputeAnswerBy
                != PrizMetrik
                    .GdtAnalysis.GdtDistanceBetween.GdtDistanceComputeAnswerBy.GdtComputeFromAll
            )
            {
                _distb.ComputeAnswerBy =
                    PrizMetrik
                        .GdtAnalysis.GdtDistanceBetween.GdtDistanceComputeAnswerBy.GdtComputeFromAll;
                _ = _distb.Evaluate();
            }
        }

        // High points on the to feature are cleared only after Evaluate, which relies on them.
        if (bChanged2)
        {
            ClearCompPts(_distb.Feature);
        }

        PrizMetrik.GdtAnalysis.GdtDistanceBetweenResultCollection results = _distb.GetResults();
        if (results.Count > 0)
        {
            // A single result is made positive, while several results keep their signs for the min
            // and max comparison. Example: one result of -3.2 becomes 3.2, and results -0.4 and
            // 0.6 stay as they are. The sign is applied afterwards from the geometry.
            result = results.Count > 1 ? results[0].MeasuredResult : Math.Abs(results[0].MeasuredResult);
            // nomPoint is the caller's object and is updated in place, first from the first
            // result.
            nomPoint.XYZ(
                results[0].NominalPoint.X,
                results[0].NominalPoint.Y,
                results[0].NominalPoint.Z
            );

            // Compute the sign if the from feature is a point
            // and is normal to something
            PrizMetrik.Geometry.GeoPoint position = new();
            PrizMetrik.Geometry.GeoUnitVector normal = new();
            // Nominal origin data of the chosen origin fills position and normal. These describe
            // the origin's point and direction for the sign calculation.
            PrizMetrik.GdtAnalysis.GdtFeature.GdtDistanceBetweenOriginType oType2 =
                _distb.OriginFeature.DistanceBetweenOriginData(
                    PrizMetrik.GdtAnalysis.GdtActualNominal.GdtNominal,
                    position,
                    normal
                );

            // For normal-to measurements the reference position is moved to the foot of the first
            // result's actual point on the origin line or plane. Otherwise the nominal origin
            // position is used as it is.
            if (measurement.NormalTo)
            {
                if (
                    oType2
                    == PrizMetrik
                        .GdtAnalysis
                        .GdtFeature
                        .GdtDistanceBetweenOriginType
                        .GdtOriginLine
                )
                {
                    PrizMetrik.Geometry.GeoLine line = new();
                    line.XYZIJK(position.X, position.Y, position.Z, normal.I, normal.J, normal.K);

                    position = PrizMetrik.Geometry.GeoPoint.Project(results[0].ActualPoint, line);
                }
                else if (
                    oType2
                    == PrizMetrik
                        .GdtAnalysis
                        .GdtFeature
                        .GdtDistanceBetweenOriginType
                        .GdtOriginPlane
                )
                {
                    PrizMetrik.Geometry.GeoPlane plane = new();
                    plane.XYZIJK(position.X, position.Y, position.Z, normal.I, normal.J, normal.K);

                    position = PrizMetrik.Geometry.GeoPoint.Project(results[0].ActualPoint, plane);
                }
            }

            // The sign comes from the vector running from the reference position to toPointNormal,
            // projected onto measDir.
            PrizMetrik.Geometry.GeoVector vector = new(position, toPointNormal);

            bool bMinMaxSign = false;
            // When the first two results of a minimum or maximum run straddle zero, their own
            // signs are trusted and no sign flip is applied. Example: -0.4 and 0.6 set
            // bMinMaxSign, while 0.4 and 0.6 do not.
            if (results.Count > 1 && type != TaComputeType.Nominal)
            {
                if (
                    (results[0].MeasuredResult < 0.0d && results[1].MeasuredResult >= 0.0d)
                    || (results[0].MeasuredResult >= 0.0d && results[1].MeasuredResult < 0.0d)
                )
                {
                    bMinMaxSign = true;
                }
            }

            // A negative projection flips the first result. Example: result 3.2 with ddist -5
            // gives -3.2.
            double ddist = vector.Dot(measDir);
            if (!bMinMaxSign)
            {
                if (ddist < 0.0)
                {
                    result = -result;
                }
            }

            // Nominal runs skip this loop, so only the first result counts. Minimum and maximum
            // runs apply the same flip to every further result and keep the lowest or highest one,
            // moving nomPoint to that result's nominal point.
            for (int i = 1; i < results.Count && type != TaComputeType.Nominal; i++)
            {
                double tmp = results[i].MeasuredResult;
                if (!bMinMaxSign)
                {
                    if (ddist < 0.0)
                    {
                        tmp = -tmp;
                    }
                }

                if (type == TaComputeType.Minimum && tmp < result)
                {
                    result = tmp;
                    nomPoint.XYZ(
                        results[i].NominalPoint.X,
                        results[i].NominalPoint.Y,
                        results[i].NominalPoint.Z
                    );

                    _ = results[i].NominalPoint;
                }
                else if (type == TaComputeType.Maximum && tmp > result)
                {
                    result = tmp;
                    nomPoint.XYZ(
                        results[i].NominalPoint.X,
                        results[i].NominalPoint.Y,
                        results[i].NominalPoint.Z
                    );

                    _ = results[i].NominalPoint;
                }
            }
        }
        else
        {
            // We didn't get a result, so calculate it ourselves...

            PrizMetrik.Geometry.GeoVector vector = new(fromPointNormal, toPointNormal);
            // With no evaluator results, the distance is the plain projection of toPointNormal
            // minus fromPointNormal onto measDir, whichever flags were passed.
            result = vector.Dot(measDir);
        }

        // Make sure to clear out these objects as they will be static and can cause crashes.
        _distb.OriginFeature = null;
        _distb.Feature = null;

        return result;
    }

    /// <summary>
    /// Returns the nominal, minimum or maximum distance for the current measurement. Lookups
    /// against the assembly log use _measurement, and all geometry comes from _measurementClone.
    /// resizeMeasurementFeatures is copied onto the size-change flags of any assembly feature that
    /// is found.
    /// </summary>
    private double ComputeDistanceInProcess(TaComputeType type, bool resizeMeasurementFeatures)
    {
        // This starting value is always replaced by the first DistanceBetweenMeasurement call
        // below.
        double distance = -99999;

        TaAssemblyFeature fromAssemblyFeature = null;
        TaAssemblyFeature toAssemblyFeature = null;

        // The actual and nominal centroids of each feature are the default measure points until a
        // comp point or MeasurePointFeature replaces them.
        CentroidPoint cp = new();
        PrizMetrik.Geometry.GeoPoint fromActPointCentroid = cp.GetPoint(
            _measurementClone.FromFeature
        );
        PrizMetrik.Geometry.GeoPoint fromNomPointCentroid = cp.GetNomPoint(
            _measurementClone.FromFeature
        );

        // These are filled by reference in MeasurePointFeature. A non-null high or low point adds
        // extra distance evaluations for minimum and maximum runs.
        PrizMetrik.Geometry.GeoPoint fromHighPoint = null;
        PrizMetrik.Geometry.GeoPoint fromLowPoint = null;

        double fromHighPointDist = 0;
        double fromLowPointDist = 0;

        PrizMetrik.Geometry.GeoPoint toActPointCentroid = cp.GetPoint(_measurementClone.ToFeature);
        PrizMetrik.Geometry.GeoPoint toNomPointCentroid = cp.GetNomPoint(_measurementClone.ToFeature);

        PrizMetrik.Geometry.GeoPoint toHighPoint = null;
        PrizMetrik.Geometry.GeoPoint toLowPoint = null;

        double toHighPointDist = 0;
        double toLowPointDist = 0;

        bool fromPointMeasure = false;
        bool toPointMeasure = false;

        // The assembly log is searched only for minimum and maximum runs where a point is given or
        // either side is not used as a single feature of size. In nominal runs both assembly
        // features stay null.
        if (type != TaComputeType.Nominal)
        {
            if (
                _measurement.FromPoint is not null
                || _measurement.ToPoint is not null
                || _measurement.ToUsage
                != PrizMetrik
                    .GdtAnalysis.GdtDistanceBetween.GdtDistanceFeatureOfSizeUsage.GdtSingleFeatureOfSize
                || _measurement.FromUsage
                != PrizMetrik
                    .GdtAnalysis.GdtDistanceBetween.GdtDistanceFeatureOfSizeUsage.GdtSingleFeatureOfSize
            )
            {
                // The log that is searched matches the compute type, either the maximum or the
                // minimum part results.
                TaAssemblyObjectResultCollection assemblyLog =
                    type == TaComputeType.Maximum
                        ? _result.PartResultsMaximum
                        : _result.PartResultsMinimum;

                // The loop stops early once both features are found, but only when both usages are
                // single feature of size. Otherwise it scans the whole log, and a later match
                // replaces an earlier one.
                for (
                    int i = 0;
                    ((fromAssemblyFeature == null) || (toAssemblyFeature == null)
                    || _measurement.ToUsage
                    != PrizMetrik
                        .GdtAnalysis.GdtDistanceBetween.GdtDistanceFeatureOfSizeUsage.GdtSingleFeatureOfSize
                    || _measurement.FromUsage
                    != PrizMetrik
                        .GdtAnalysis.GdtDistanceBetween.GdtDistanceFeatureOfSizeUsage.GdtSingleFeatureOfSize)
                    && i < assemblyLog.Count;
                    i++
                )
                {
                    for (
                        int j = 0;
                        ((fromAssemblyFeature == null) || (toAssemblyFeature == null)
                        || _measurement.ToUsage
                        != PrizMetrik
                            .GdtAnalysis
                            .GdtDistanceBetween
                            .GdtDistanceFeatureOfSizeUsage
                            .GdtSingleFeatureOfSize
                        || _measurement.FromUsage
                        != PrizMetrik
                            .GdtAnalysis
                            .GdtDistanceBetween
                            .GdtDistanceFeatureOfSizeUsage
                            .GdtSingleFeatureOfSize)
                        && j < assemblyLog[i].AssemblyFeatures.Count;
                        j++
                    )
                    {
                        // The from side is matched only when it has a FromPoint or is not a single
                        // feature of size. A matching entry is cloned, its Feature is pointed at
                        // the clone's feature, and its size-change flags are set from
                        // resizeMeasurementFeatures.
                        if (
                            _measurement.FromPoint is not null
                            || _measurement.FromUsage
                            != PrizMetrik
                                .GdtAnalysis
                                .GdtDistanceBetween
                                .GdtDistanceFeatureOfSizeUsage
                                .GdtSingleFeatureOfSize
                        )
                        {
                            if (_measurement.FromFeature.Equals(assemblyLog[i].AssemblyFeatures[j].Feature))
                            {
                                fromAssemblyFeature =
                                    assemblyLog[i].AssemblyFeatures[j].Clone() as TaAssemblyFeature;
                                fromAssemblyFeature.Feature = _measurementClone.FromFeature;
                                fromAssemblyFeature.CanChangeSize = resizeMeasurementFeatures;
                                fromAssemblyFeature.CanChangeSizeLength = resizeMeasurementFeatures;
                            }
                        }

                        // The to side follows the same rules using ToPoint and ToUsage.
                        if (
                            _measurement.ToPoint is not null
                            || _measurement.ToUsage
                            != PrizMetrik
                                .GdtAnalysis
                                .GdtDistanceBetween
                                .GdtDistanceFeatureOfSizeUsage
                                .GdtSingleFeatureOfSize
                        )
                        {
                            if (_measurement.ToFeature.Equals(assemblyLog[i].AssemblyFeatures[j].Feature))
                            {
                                toAssemblyFeature =
                                    assemblyLog[i].AssemblyFeatures[j].Clone() as TaAssemblyFeature;
                                toAssemblyFeature.Feature = _measurementClone.ToFeature;
                                toAssemblyFeature.CanChangeSize = resizeMeasurementFeatures;
                                toAssemblyFeature.CanChangeSizeLength = resizeMeasurementFeatures;
                            }
                        }
                    }
                }
            }
        }

        // vecDir is a plain vector copy of the clone's direction. It is passed to every distance
        // call as measDir.
        PrizMetrik.Geometry.GeoVector vecDir = new(
            _measurementClone.Direction.I,
            _measurementClone.Direction.J,
            _measurementClone.Direction.K
        );

        // A curve or surface with a FromPoint uses its first comp point's actual position as the
        // from point. Any other feature is resolved by MeasurePointFeature, which is given the
        // other side's centroids and whether both sides are the same feature.
        if (
            (_measurementClone.FromFeature is PrizMetrik.GdtAnalysis.GdtCurve
            || _measurementClone.FromFeature is PrizMetrik.GdtAnalysis.GdtSurface)
            && _measurementClone.FromPoint is not null
        )
        {
            if (_measurementClone.FromFeature is PrizMetrik.GdtAnalysis.IMeasurePoints fromMeasurePoints)
            {
                PrizMetrik.GdtAnalysis.CompPtCollection fromCompPts = fromMeasurePoints.GetCompPts();
                if (fromCompPts[0] is not null)
                {
                    fromActPointCentroid = fromCompPts[0].GetActPoint();
                    fromPointMeasure = true;
                }
            }
        }
        else if (
            MeasurePointFeature(
                type,
                true,
                _measurementClone.FromUsage,
                fromNomPointCentroid,
                toActPointCentroid,
                toNomPointCentroid,
                vecDir,
                _measurementClone.FromFeature,
                _measurementClone.FromPoint,
                fromAssemblyFeature,
                _measurementClone.FromFeature.Equals(_measurementClone.ToFeature),
                ref fromActPointCentroid,
                ref fromHighPoint,
                ref fromLowPoint,
                ref fromHighPointDist,
                ref fromLowPointDist
            )
        )
        {
            // A true return from MeasurePointFeature means fromActPointCentroid now holds a point
            // to substitute for the from feature.
            fromPointMeasure = true;
        }

        // The to side is resolved after the from side, so MeasurePointFeature here receives the
        // from point that may already have been replaced.
        if (
            (_measurementClone.ToFeature is PrizMetrik.GdtAnalysis.GdtCurve
            || _measurementClone.ToFeature is PrizMetrik.GdtAnalysis.GdtSurface)
            && _measurementClone.ToPoint is not null
        )
        {
            if (_measurementClone.ToFeature is PrizMetrik.GdtAnalysis.IMeasurePoints toMeasurePoints)
            {
                PrizMetrik.GdtAnalysis.CompPtCollection toCompPts = toMeasurePoints.GetCompPts();
                if (toCompPts[0] is not null)
                {
                    toActPointCentroid = toCompPts[0].GetActPoint();
                    toPointMeasure = true;
                }
            }
        }
        else if (
            MeasurePointFeature(
                type,
                false,
                _measurementClone.ToUsage,
                toNomPointCentroid,
                fromActPointCentroid,
                fromNomPointCentroid,
                vecDir,
                _measurementClone.ToFeature,
                _measurementClone.ToPoint,
                toAssemblyFeature,
                _measurementClone.FromFeature.Equals(_measurementClone.ToFeature),
                ref toActPointCentroid,
                ref toHighPoint,
                ref toLowPoint,
                ref toHighPointDist,
                ref toLowPointDist
            )
        )
        {
            toPointMeasure = true;
        }

        PrizMetrik.Geometry.GeoPoint nomPoint = new();
        // The first evaluation pairs the two resolved points, or the features, according to the
        // measure flags.
        distance = DistanceBetweenMeasurement(
            type,
            _measurementClone,
            fromPointMeasure,
            toPointMeasure,
            fromActPointCentroid,
            toActPointCentroid,
            vecDir,
            nomPoint
        );

        // Hole-to-hole fastener measurements take their distance entirely from
        // MaxFastenerCalculation, using the assembly features found above. The distance just
        // computed is replaced.
        if (_measurement.Criteria == TaMeasurement.TaMeasurementCriteria.Hole2HoleFastener)
        {
            distance = MaxFastenerCalculation(
                type,
                _measurementClone,
                fromAssemblyFeature,
                toAssemblyFeature
            );
        }
        else if (type != TaComputeType.Nominal)
        {
            // Minimum and maximum runs then try each pairing involving high or low points: three
            // with fromHighPoint, three with fromLowPoint and two with the from centroid. That is
            // up to eight more evaluations, and the most extreme value is kept.
            if (fromHighPoint is not null)
            {
                // A high or low point is always passed with its flag set to true, so it is used as
                // a point rather than as the feature.
                double d = DistanceBetweenMeasurement(
                    type,
                    _measurementClone,
                    true,
                    toPointMeasure,
                    fromHighPoint,
                    toActPointCentroid,
                    vecDir,
                    nomPoint
                );

                // The kept value only moves in the direction of the compute type. Example for
                // Minimum: a current 4.1 and a new 3.9 give 3.9, while a new 4.3 leaves 4.1.
                if ((d < distance && type == TaComputeType.Minimum) || (d > distance && type == TaComputeType.Maximum))
                {
                    distance = d;
                }

                if (toHighPoint is not null)
                {
                    d = DistanceBetweenMeasurement(
                        type,
                        _measurementClone,
                        true,
                        true,
                        fromHighPoint,
                        toHighPoint,
                        vecDir,
                        nomPoint
                    );

                    if ((d < distance && type == TaComputeType.Minimum) || (d > distance && type == TaComputeType.Maximum))
                    {
                        distance = d;
                    }
                }

                if (toLowPoint is not null)
                {
                    d = DistanceBetweenMeasurement(
                        type,
                        _measurementClone,
                        true,
                        true,
                        fromHighPoint,
                        toLowPoint,
                        vecDir,
                        nomPoint
                    );

                    if ((d < distance && type == TaComputeType.Minimum) || (d > distance && type == TaComputeType.Maximum))
                    {
                        distance = d;
                    }
                }
            }

            // The low from point is paired with the to centroid and with both to extremes, in the
            // same way as the high from point.
            if (fromLowPoint is not null)
            {
                double d = DistanceBetweenMeasurement(
                    type,
                    _measurementClone,
                    true,
                    toPointMeasure,
                    fromLowPoint,
                    toActPointCentroid,
                    vecDir,
                    nomPoint
                );

                if ((d < distance && type == TaComputeType.Minimum) || (d > distance && type == TaComputeType.Maximum))
                {
                    distance = d;
                }

                if (toHighPoint is not null)
                {
                    d = DistanceBetweenMeasurement(
                        type,
                        _measurementClone,
                        true,
                        true,
                        fromLowPoint,
                        toHighPoint,
                        vecDir,
                        nomPoint
                    );

                    if ((d < distance && type == TaComputeType.Minimum) || (d > distance && type == TaComputeType.Maximum))
                    {
                        distance = d;
                    }
                }

                if (toLowPoint is not null)
                {
                    d = DistanceBetweenMeasurement(
                        type,
                        _measurementClone,
                        true,
                        true,
                        fromLowPoint,
                        toLowPoint,
                        vecDir,
                        nomPoint
                    );

                    if ((d < distance && type == TaComputeType.Minimum) || (d > distance && type == TaComputeType.Maximum))
                    {
                        distance = d;
                    }
                }
            }

            // Pairings with the from centroid reuse fromPointMeasure, so the from side remains the
            // feature unless a measure point was resolved for it.
            if (toHighPoint is not null)
            {
                double d = DistanceBetweenMeasurement(
                    type,
                    _measurementClone,
                    fromPointMeasure,
                    true,
                    fromActPointCentroid,
                    toHighPoint,
                    vecDir,
                    nomPoint
                );

                if ((d < distance && type == TaComputeType.Minimum) || (d > distance && type == TaComputeType.Maximum))
                {
                    distance = d;
                }
            }

            if (toLowPoint is not null)
            {
                double d = DistanceBetweenMeasurement(
                    type,
                    _measurementClone,
                    fromPointMeasure,
                    true,
                    fromActPointCentroid,
                    toLowPoint,
                    vecDir,
                    nomPoint
                );

                if ((d < distance && type == TaComputeType.Minimum) || (d > distance && type == TaComputeType.Maximum))
                {
                    distance = d;
                }
            }
        }

        // For nominal runs this is the single centroid-to-centroid result, unless the fastener
        // calculation replaced it.
        return distance;
    }
}
