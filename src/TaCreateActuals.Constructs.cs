/*
 * Moves the actual geometry of planes, cylinders and cones so it agrees with measured constructed
 * features: intersect lines, intersect points and best-fit planes. Most of the static methods
 * follow one pattern. They call ConstructControl for the feature being moved and go on only if the
 * constructed feature is in that collection. They then gather points from the constructed
 * features' actual geometry, fit or project them with LeastSquares and GeoPoint, and write the
 * result back through SetActPlane, SetActCylinder or SetActCone. UpdateTangentIntersectLine
 * instead refits a plane through its single intersect line and the tangent points on a cylinder.
 * New normals and axes are flipped where needed to agree with an existing actual or nominal
 * direction.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using PrizMetrik.GdtAnalysis;
using PrizMetrik.GdtAnalysisSupport;

using PrizMetrik.Geometry;

namespace SolidWorks.ToleranceAnalysisMinMax
{
    public partial class TaCreateActuals
    {
        /// <summary>
        /// Refits the actual plane pln so it holds its applied intersect line and touches the
        /// actual cylinder cyl at two tangent points. There is one tangent point in each of two
        /// cross-sections perpendicular to the cylinder axis.
        /// </summary>
        private void UpdateTangentIntersectLine(PrizMetrik.GdtAnalysis.GdtPlane pln, PrizMetrik.GdtAnalysis.GdtCylinder cyl)
        {
            GdtObjectCollection f = pln.GetAppliedFeatures();
            List<GdtIntersectLine> iLines = new List<GdtIntersectLine>();
            foreach (GdtObject o in f)
            {
                if (o is GdtIntersectLine)
                {
                    iLines.Add(o as GdtIntersectLine);
                }
            }

            // With zero or more than one GdtIntersectLine among the plane's applied features, the
            // method returns without changing anything.
            if (iLines.Count == 1)
            {
                double dRad = 0;
                GeoPoint ptCylAxisOnPlane = null;
                GeoPoint ptCylAxis = null;
                GeoPoint ptCylCenter = null;
                GeoUnitVector uvCylAxis = null;
                GeoCylinder cyAct = cyl.GetActCylinder();

                // Get the center of the cylinder from the actual measurement.
                SizeOfCylinder(cyl, false, 0, ref ptCylCenter, ref uvCylAxis, ref dRad, ref ptCylAxisOnPlane, ref ptCylAxis);

                GeoLine glInter = iLines[0].GetActLine();

                // plnTest1 and plnTest2 are cross-section planes perpendicular to the cylinder
                // axis, through the two axis points filled by SizeOfCylinder; each one yields one
                // tangent point.
                GeoPlane plnTest1 = new GeoPlane();
                plnTest1.XYZIJK(ptCylAxisOnPlane.X, ptCylAxisOnPlane.Y, ptCylAxisOnPlane.Z, uvCylAxis.I, uvCylAxis.J, uvCylAxis.K);

                GeoPlane plnTest2 = new GeoPlane();
                plnTest2.XYZIJK(ptCylAxis.X, ptCylAxis.Y, ptCylAxis.Z, uvCylAxis.I, uvCylAxis.J, uvCylAxis.K);

                // uvProj points from the axis point toward the current actual plane, and it
                // decides on which side of the axis the tangent points are taken.
                GeoPoint ptProj = GeoPoint.Project(ptCylAxisOnPlane, pln.GetActPlane());
                GeoUnitVector uvProj = new GeoUnitVector(ptCylAxisOnPlane, ptProj);

                // The first two fit points are where the intersect line pierces the two
                // cross-sections; index 0 is also used by the fallback below.
                GeoPoint ptInter1 = GeoPoint.Intersect(glInter, plnTest1);
                GeoPoint ptInter2 = GeoPoint.Intersect(glInter, plnTest2);
                GeoPointCollection pcPoints = new GeoPointCollection();
                pcPoints.Add(ptInter1);
                pcPoints.Add(ptInter2);

                // glInter is reused to hold the actual cylinder axis, so the axis points below lie
                // on cyAct's axis, while the cross-section planes stay where SizeOfCylinder put
                // them.
                glInter.XYZIJK(cyAct.X, cyAct.Y, cyAct.Z, cyAct.I, cyAct.J, cyAct.K);

                ptCylAxisOnPlane = GeoPoint.Intersect(glInter, plnTest1);
                ptCylAxis = GeoPoint.Intersect(glInter, plnTest2);

                // A tangent from an outside point works as follows. A is the distance from the
                // axis point to the line point and B is the tangent length. alpha0 is the tangent
                // point's offset across the center-to-point direction, and beta0, equal to R*R/A,
                // is its offset along it. Example: R=3, A=5 gives B=4, alpha0=2.4, beta0=1.8. A
                // must be at least R, or Math.Sqrt returns NaN.
                double A = ptCylAxisOnPlane.Distance(ptInter1);
                double B = Math.Sqrt(A * A - cyAct.R * cyAct.R);
                double alpha0 = cyAct.R * B / A;
                double beta0 = Math.Sqrt(cyAct.R * cyAct.R - alpha0 * alpha0);

                // uv1 runs from the axis toward the line point. uv2 lies in the cross-section
                // perpendicular to it and is flipped toward uvProj, so the tangent point on the
                // plane's side is chosen.
                GeoUnitVector uv1 = new GeoUnitVector(ptCylAxisOnPlane, ptInter1);
                GeoUnitVector uv2 = uvCylAxis.Cross(uv1);
                if (uv2.Dot(uvProj) < 0) uv2.IJK(-uv2.I, -uv2.J, -uv2.K);
                pcPoints.Add(new GeoPoint(
                    ptCylAxisOnPlane.X + beta0 * uv1.I + alpha0 * uv2.I,
                    ptCylAxisOnPlane.Y + beta0 * uv1.J + alpha0 * uv2.J,
                    ptCylAxisOnPlane.Z + beta0 * uv1.K + alpha0 * uv2.K));

                // Same construction in the second cross-section, giving the fourth fit point at
                // index 3.
                A = ptCylAxis.Distance(ptInter2);
                B = Math.Sqrt(A * A - cyAct.R * cyAct.R);
                alpha0 = cyAct.R * B / A;
                beta0 = Math.Sqrt(cyAct.R * cyAct.R - alpha0 * alpha0);
                uv1 = new GeoUnitVector(ptCylAxis, ptInter2);
                uv2 = uvCylAxis.Cross(uv1);
                if (uv2.Dot(uvProj) < 0) uv2.IJK(-uv2.I, -uv2.J, -uv2.K);
                pcPoints.Add(new GeoPoint(
                    ptCylAxis.X + beta0 * uv1.I + alpha0 * uv2.I,
                    ptCylAxis.Y + beta0 * uv1.J + alpha0 * uv2.J,
                    ptCylAxis.Z + beta0 * uv1.K + alpha0 * uv2.K));

                // A least-squares plane through the two line points and the two tangent points
                // becomes the new actual plane when the fit reports it valid.
                GeoPlane plnPrime = new GeoPlane();
                LeastSquares lsq = new LeastSquares();
                lsq.Plane(pcPoints, plnPrime);

                if (plnPrime.IsValid)
                {
                    pln.SetActPlane(plnPrime);
                }
                else
                {
                    // We have two points on the line of the actual plane.
                    uv1 = new GeoUnitVector(pcPoints[0], pcPoints[2]);

                    // We need the direction that is normal to that line and the cylinder axis.
                    uv2 = uv1.Cross(uvCylAxis);

                    // The fallback normal is perpendicular to both the line from point 0 to
                    // tangent point 2 and the cylinder axis. It is flipped to agree with the
                    // existing actual normal so the plane's side does not reverse, and the plane
                    // passes through tangent point 2.
                    GeoPlane plnAct = pln.GetActPlane();
                    GeoUnitVector uvActPlane = new GeoUnitVector(plnAct.I, plnAct.J, plnAct.K);
                    if (uv2.Dot(uvActPlane) < 0) uv2.IJK(-uv2.I, -uv2.J, -uv2.K);
                    plnAct.XYZIJK(pcPoints[2].X, pcPoints[2].Y, pcPoints[2].Z, uv2.I, uv2.J, uv2.K);
                    pln.SetActPlane(plnAct);
                }
            }
        }

        /// <summary>
        /// Shifts and tilts the actual plane theFeat to fit the intersect lines in its
        /// ConstructControl collection, provided that collection contains line. OppositePln only
        /// helps choose which defining plane a line's points are projected onto.
        /// </summary>
        internal static void MoveConstructedIntersectLine(TaPart part, PrizMetrik.GdtAnalysis.GdtIntersectLine line, PrizMetrik.GdtAnalysis.GdtFeature theFeat, PrizMetrik.GdtAnalysis.GdtFeature OppositePln)
        {
            PrizMetrik.GdtAnalysisSupport.GdtFeatureCollection hFC = ConstructControl(part, theFeat);
            if (hFC.Contains(line))
            {
                GeoPointCollection pcPoints = new GeoPointCollection();

                // Every GdtIntersectLine in the collection contributes points, not only the one
                // passed in; other feature types are skipped.
                foreach (GdtFeature hAnnotation in hFC)
                {
                    if (hAnnotation is GdtIntersectLine)
                    {
                        GdtIntersectLine hLine = hAnnotation as GdtIntersectLine;

                        // hVFLine is looked up only to check below whether the line has both X and
                        // Y controls.
                        GdtVerifiedFeature hVFLine = part.SinglePartToleranceVerification.SortedFeatures[hLine];
                        GeoLine glTest = hLine.GetActLine();
                        // Without a nominal length, a single point is used: the actual line
                        // origin.
                        GeoPoint hPt1 = new GeoPoint(glTest.X, glTest.Y, glTest.Z);
                        GeoPoint hPt2 = null;
                        // With a nominal length, it takes the spot where the actual line crosses
                        // the plane through the nominal origin normal to the nominal direction.
                        // The two points are where the line meets copies of that plane offset half
                        // the length either side along the actual direction. Example: NomLength 10
                        // offsets the planes 5 each way from that spot.
                        if (hLine.NomLength > 0)
                        {
                            GeoLine hLineNom = hLine.GetNomLine();
                            GeoPlane hPlaneTest = new GeoPlane();
                            hPt2 = new GeoPoint(glTest.X, glTest.Y, glTest.Z);
                            GeoPoint hPt = hLine.GetNomOrigin();
                            hPlaneTest.XYZIJK(hPt.X, hPt.Y, hPt.Z, hLineNom.I, hLineNom.J, hLineNom.K);
                            hPt = GeoPoint.Intersect(glTest, hPlaneTest);
                            hPlaneTest.XYZIJK(hPt.X + glTest.I * hLine.NomLength / 2, hPt.Y + glTest.J * hLine.NomLength / 2, hPt.Z + glTest.K * hLine.NomLength / 2,
                                hLineNom.I, hLineNom.J, hLineNom.K);
                            hPt1 = GeoPoint.Intersect(glTest, hPlaneTest);
                            hPlaneTest.XYZIJK(hPt.X - glTest.I * hLine.NomLength / 2, hPt.Y - glTest.J * hLine.NomLength / 2, hPt.Z - glTest.K * hLine.NomLength / 2,
                                hLineNom.I, hLineNom.J, hLineNom.K);
                            hPt2 = GeoPoint.Intersect(glTest, hPlaneTest);
                        }

                        // When the line lacks X or Y controls, its points are projected onto the
                        // actual plane of one of its two defining features, chosen by comparing
                        // theFeat and OppositePln with them. The chosen feature must be a
                        // GdtSimplePlane, or the as-cast gives null.
                        if (hVFLine.XControls.Count <= 0 || hVFLine.YControls.Count <= 0)
                        {
                            // theFeat is not plane feature 1, so the points go onto plane feature
                            // 1.
                            if (!theFeat.Equals(hLine.GetPlaneFeature1().Feature))
                            {
                                GeoPlane hPlane = ((hLine.GetPlaneFeature1().Feature as GdtSimplePlane).GetActPlane());
                                hPt1 = GeoPoint.Project(hPt1, hPlane);
                                if (hPt2 != null)
                                    hPt2 = GeoPoint.Project(hPt2, hPlane);
                            }
                            else if (!OppositePln.Equals(hLine.GetPlaneFeature2().Feature))
                            {
                                // Reached when theFeat is plane feature 1 but OppositePln is not
                                // plane feature 2; the projection is onto plane feature 1, that is
                                // onto theFeat itself.
                                GeoPlane hPlane = ((hLine.GetPlaneFeature1().Feature as GdtSimplePlane).GetActPlane());
                                hPt1 = GeoPoint.Project(hPt1, hPlane);
                                if (hPt2 != null)
                                    hPt2 = GeoPoint.Project(hPt2, hPlane);
                            }
                            else if (!theFeat.Equals(hLine.GetPlaneFeature2().Feature))
                            {
                                // Reached when theFeat is feature 1 and OppositePln is feature 2,
                                // but theFeat is not feature 2; the points go onto feature 2.
                                GeoPlane hPlane = ((hLine.GetPlaneFeature2().Feature as GdtSimplePlane).GetActPlane());
                                hPt1 = GeoPoint.Project(hPt1, hPlane);
                                if (hPt2 != null)
                                    hPt2 = GeoPoint.Project(hPt2, hPlane);
                            }
                            else if (!OppositePln.Equals(hLine.GetPlaneFeature1().Feature))
                            {
                                GeoPlane hPlane = ((hLine.GetPlaneFeature2().Feature as GdtSimplePlane).GetActPlane());
                                hPt1 = GeoPoint.Project(hPt1, hPlane);
                                if (hPt2 != null)
                                    hPt2 = GeoPoint.Project(hPt2, hPlane);
                            }
                            else // No plane found
                            {
                                // Leaving the foreach drops this line's points and every line
                                // after it; points already collected are still fitted below.
                                break; // out of loop
                            }
                        }

                        // Points are added whether or not they were projected above.
                        pcPoints.Add(hPt1);

                        if (hPt2 != null)
                        {
                            pcPoints.Add(hPt2);
                        }
                    }
                }

                // With no points the actual plane is left untouched. theFeat is cast to
                // GdtSimplePlane here and must be one.
                if (pcPoints.Count > 0)
                {
                    GdtSimplePlane pl = theFeat as GdtSimplePlane;
                    GeoPlane plnAct = pl.GetActPlane();
                    GeoPlane plnNom = pl.GetNomPlane();

                    if (pcPoints.Count > 0)
                    {
                        // uvPlaneAct, the current actual normal, is the reference direction for
                        // the orientation flips below.
                        GeoVector uvPlaneAct = new GeoVector(plnAct.I, plnAct.J, plnAct.K);
                        GeoPlane plnPrime = new GeoPlane();
                        GeoLine glPrime = new GeoLine();
                        GeoPoint ptPrime = new GeoPoint();
                        LeastSquares lsq = new LeastSquares();
                        // The fit tries a plane first, then a line, then a single point; the first
                        // one that succeeds rewrites plnAct in place.
                        if (lsq.Plane(pcPoints, plnPrime))
                        {
                            // The new origin is the nominal origin dropped onto the fitted plane,
                            // so the origin does not drift within the plane; the normal is flipped
                            // to match the current one.
                            GeoPoint hPt = GeoPoint.Project(new GeoPoint(plnNom.X, plnNom.Y, plnNom.Z), plnPrime);

                            GeoVector uv = new GeoVector(plnPrime.I, plnPrime.J, plnPrime.K);
                            if (uv.Dot(uvPlaneAct) < 0) uv.IJK(-uv.I, -uv.J, -uv.K);

                            plnAct.XYZIJK(hPt.X, hPt.Y, hPt.Z, uv.I, uv.J, uv.K);
                        }
                        else if (lsq.Line(pcPoints, glPrime))
                        {
                            // uv2 = (d x n) x d is the part of the actual normal n perpendicular
                            // to the fitted direction d. The resulting plane therefore contains
                            // the fitted line and tilts as little as possible from the current
                            // plane.
                            GeoVector uv1 = new GeoVector(glPrime.I, glPrime.J, glPrime.K);
                            GeoVector uv2 = uv1.Cross(uvPlaneAct).Cross(uv1);

                            GeoPlane plnPoint = new GeoPlane();
                            plnPoint.XYZIJK(glPrime.X, glPrime.Y, glPrime.Z, uv2.I, uv2.J, uv2.K);

                            GeoPoint hPt = GeoPoint.Project(new GeoPoint(plnNom.X, plnNom.Y, plnNom.Z), plnPoint);

                            if (uv2.Dot(uvPlaneAct) < 0) uv2.IJK(-uv2.I, -uv2.J, -uv2.K);

                            plnAct.XYZIJK(hPt.X, hPt.Y, hPt.Z, uv2.I, uv2.J, uv2.K);
                        }
                        else if (lsq.Point(pcPoints, ptPrime))
                        {
                            // Only the first point is used. Its signed distance from the actual
                            // plane along the normal moves the origin, and the normal is kept.
                            // Example: normal (0,0,1), origin at z=0, point at z=0.2 moves the
                            // origin to z=0.2.
                            GeoVector uv = new GeoVector(GeoPoint.Project(pcPoints[0], plnAct), pcPoints[0]);
                            double distance = uvPlaneAct.Dot(uv);
                            GeoPoint hPt = new GeoPoint(
                                plnAct.X + plnAct.I * distance, plnAct.Y + plnAct.J * distance, plnAct.Z + plnAct.K * distance);
                            plnAct.XYZIJK(hPt.X, hPt.Y, hPt.Z, plnAct.I, plnAct.J, plnAct.K);
                        }
                    }

                    // Written back even when no fit succeeded, in which case the plane passed is
                    // the one read above.
                    pl.SetActPlane(plnAct);
                }
            }
        }

        /// <summary>
        /// Moves the actual plane, cylinder or cone theFeat to follow the actual positions of the
        /// intersect points in its ConstructControl collection, when that collection contains
        /// point.
        /// </summary>
        internal static void MoveConstructedIntersectPoint(TaPart part, PrizMetrik.GdtAnalysis.GdtIntersectPoint point, PrizMetrik.GdtAnalysis.GdtFeature theFeat, PrizMetrik.GdtAnalysis.GdtFeature OppositeFeat)
        {
            PrizMetrik.GdtAnalysisSupport.GdtFeatureCollection hFC = ConstructControl(part, theFeat);
            if (hFC.Contains(point))
            {
                if (theFeat is GdtSimplePlane)
                {
                    GeoPointCollection pcPoints = new GeoPointCollection();

                    foreach (GdtFeature hFeature in hFC)
                    {
                        if (hFeature is GdtIntersectPoint)
                        {
                            GdtIntersectPoint hAnPoint = hFeature as GdtIntersectPoint;
                            GeoPoint hPt = hAnPoint.GetActPoint();
                            // Only intersect points built from theFeat, as feature 1 or feature 2,
                            // are gathered.
                            if (theFeat.Equals(hAnPoint.GetFeature1().Feature))
                            {
                                pcPoints.Add(hAnPoint.GetActPoint());
                            }
                            else if (theFeat.Equals(hAnPoint.GetFeature2().Feature))
                            {
                                pcPoints.Add(hAnPoint.GetActPoint());
                            }
                        }
                    }

                    // The plane moves only when there is exactly one point. Its normal is kept and
                    // its origin slides along the normal: the plane is first placed through the
                    // point, then the old origin is projected onto it. Example: normal (0,0,1),
                    // origin (1,2,0), point (5,5,0.3) gives new origin (1,2,0.3).
                    if (pcPoints.Count == 1)
                    {
                        GdtSimplePlane pl = theFeat as GdtSimplePlane;
                        GeoPlane plnAct = pl.GetActPlane();
                        GeoPoint hPtOld = new GeoPoint(plnAct.X, plnAct.Y, plnAct.Z);

                        plnAct.XYZIJK(pcPoints[0].X, pcPoints[0].Y, pcPoints[0].Z, plnAct.I, plnAct.J, plnAct.K);
                        GeoPoint hPtProj = GeoPoint.Project(hPtOld, plnAct);
                        plnAct.XYZIJK(hPtProj.X, hPtProj.Y, hPtProj.Z, plnAct.I, plnAct.J, plnAct.K);
                        pl.SetActPlane(plnAct);
                    }

                }
                else if (theFeat is GdtSimpleCylinder || theFeat is GdtSimpleCone)
                {
                    // The axis defaults to +Z and is replaced by the nominal cylinder or cone
                    // axis; it steers the projection lines built for each point.
                    GeoUnitVector uvCylAxis = new GeoUnitVector(0.0, 0.0, 1.0);
                    if (theFeat is GdtSimpleCylinder)
                    {
                        GeoCylinder cyNom = (theFeat as GdtSimpleCylinder).GetNomCylinder();
                        uvCylAxis.IJK(cyNom.I, cyNom.J, cyNom.K);
                    }
                    else if (theFeat is GdtSimpleCone)
                    {
                        GeoCone coNom = (theFeat as GdtSimpleCone).GetNomCone();
                        uvCylAxis.IJK(coNom.I, coNom.J, coNom.K);
                    }

                    GeoPointCollection pcPoints = new GeoPointCollection();
                    GeoPointCollection pcPntsNom = new GeoPointCollection();
                    foreach (GdtFeature o in hFC)
                    {
                        if (o is GdtIntersectPoint)
                        {
                            GdtIntersectPoint hAnPoint = o as GdtIntersectPoint;
                            // The GdtDistanceBetween annotations on the point choose the fallback
                            // path below when the nominal-to-actual direction is not valid.
                            GdtObjectCollection f = o.GetAppliedAnnotations();
                            List<GdtDistanceBetween> dimensions = new List<GdtDistanceBetween>();
                            foreach (GdtObject o1 in f)
                            {
                                if (o1 is GdtDistanceBetween)
                                {
                                    dimensions.Add(o1 as GdtDistanceBetween);
                                }
                            }
                            GeoPoint ptPointNom = hAnPoint.GetNomPoint();

                            // uvNom is the direction from the nominal point to the actual point.
                            GeoUnitVector uvNom = new GeoUnitVector(hAnPoint.GetNomPoint(), hAnPoint.GetActPoint());
                            // When theFeat is feature 1, feature 2 serves as the control plane; if
                            // it is not a GdtSimplePlane the actual point is kept as is.
                            if (theFeat.Equals(hAnPoint.GetFeature1().Feature))
                            {
                                GdtSimplePlane pl2 = hAnPoint.GetFeature2().Feature as GdtSimplePlane;
                                GeoPoint hPoint = hAnPoint.GetActPoint();
                                if (pl2 != null)
                                {
                                    GeoPlane plnControl = pl2.GetActPlane();
                                    if (uvNom.IsValid)
                                    {
                                        // (uvNom x axis) x uvNom is the part of the axis
                                        // perpendicular to uvNom. The actual point is carried
                                        // along it onto the control plane and stays where it is if
                                        // the line does not meet the plane.
                                        GeoUnitVector uvPredAxis = uvNom.Cross(uvCylAxis).Cross(uvNom);
                                        if (uvPredAxis.IsValid)
                                        {
                                            GeoLine glPred = new GeoLine();
                                            glPred.XYZIJK(hPoint.X, hPoint.Y, hPoint.Z, uvPredAxis.I, uvPredAxis.J, uvPredAxis.K);
                                            hPoint = GeoPoint.Intersect(glPred, plnControl);

                                            if (hPoint == null)
                                            {
                                                hPoint = hAnPoint.GetActPoint();
                                            }
                                        }
                                    }
                                    else if (dimensions.Count == 1)
                                    {
                                        // With exactly one distance dimension, its nominal is
                                        // recomputed first. The line then starts from the nominal
                                        // point and runs along the part of the axis perpendicular
                                        // to the dimension direction.
                                        GdtDistanceBetween di = dimensions[0];

                                        di.ComputeNominal();
                                        GeoPoint hpt = hAnPoint.GetNomPoint();
                                        GeoUnitVector uv = DistanceBetweenDirectionVector(di);
                                        GeoUnitVector uv1 = uv.Cross(uvCylAxis).Cross(uv);
                                        if (uv1.IsValid)
                                        {
                                            GeoLine glPred = new GeoLine();
                                            glPred.XYZIJK(hpt.X, hpt.Y, hpt.Z, uv1.I, uv1.J, uv1.K);
                                            hPoint = GeoPoint.Intersect(glPred, plnControl);

                                            if (hPoint == null)
                                            {
                                                hPoint = hAnPoint.GetActPoint();
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Otherwise the actual point is moved along the axis
                                        // itself onto the control plane.
                                        if (uvCylAxis.IsValid)
                                        {
                                            GeoLine glPred = new GeoLine();
                                            glPred.XYZIJK(hPoint.X, hPoint.Y, hPoint.Z, uvCylAxis.I, uvCylAxis.J, uvCylAxis.K);
                                            hPoint = GeoPoint.Intersect(glPred, plnControl);

                                            if (hPoint == null)
                                            {
                                                hPoint = hAnPoint.GetActPoint();
                                            }
                                        }
                                    }
                                }

                                // pcPoints and pcPntsNom are appended together, so index i in each
                                // belongs to the same intersect point; the cone case relies on
                                // that pairing.
                                pcPoints.Add(hPoint);
                                pcPntsNom.Add(hAnPoint.GetNomPoint());
                            }
                            else if (theFeat.Equals(hAnPoint.GetFeature2().Feature))
                            {
                                // Mirror of the branch above, with feature 1 as the control plane.
                                GdtSimplePlane pl1 = hAnPoint.GetFeature1().Feature as GdtSimplePlane;
                                GeoPoint hPoint = hAnPoint.GetActPoint();

                                if (pl1 != null)
                                {
                                    GeoPlane plnControl = pl1.GetActPlane();
                                    if (uvNom.IsValid)
                                    {
                                        GeoUnitVector uvPredAxis = uvNom.Cross(uvCylAxis).Cross(uvNom);
                                        if (uvPredAxis.IsValid)
                                        {
                                            GeoLine glPred = new GeoLine();
                                            glPred.XYZIJK(hPoint.X, hPoint.Y, hPoint.Z, uvPredAxis.I, uvPredAxis.J, uvPredAxis.K);
                                            hPoint = GeoPoint.Intersect(glPred, plnControl);

                                            if (hPoint == null)
                                            {
                                                hPoint = hAnPoint.GetActPoint();
                                            }
                                        }
                                    }
                                    else if (dimensions.Count == 1)
                                    {
                                        GdtDistanceBetween di = dimensions[0];

                                        di.ComputeNominal();
                                        GeoPoint hpt = hAnPoint.GetNomPoint();
                                        GeoUnitVector uv = DistanceBetweenDirectionVector(di);
                                        GeoUnitVector uv1 = uv.Cross(uvCylAxis).Cross(uv);
                                        if (uv1.IsValid)
                                        {
                                            GeoLine glPred = new GeoLine();
                                            glPred.XYZIJK(hpt.X, hpt.Y, hpt.Z, uv1.I, uv1.J, uv1.K);
                                            hPoint = GeoPoint.Intersect(glPred, plnControl);

                                            if (hPoint == null)
                                            {
                                                hPoint = hAnPoint.GetActPoint();
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (uvCylAxis.IsValid)
                                        {
                                            GeoLine glPred = new GeoLine();
                                            glPred.XYZIJK(hPoint.X, hPoint.Y, hPoint.Z, uvCylAxis.I, uvCylAxis.J, uvCylAxis.K);
                                            hPoint = GeoPoint.Intersect(glPred, plnControl);

                                            if (hPoint == null)
                                            {
                                                hPoint = hAnPoint.GetActPoint();
                                            }
                                        }
                                    }
                                }
                                
                                pcPoints.Add(hPoint);
                                pcPntsNom.Add(hAnPoint.GetNomPoint());
                            }
                        }
                    }

                    // The feature moves only when one or two points were collected.
                    if (pcPoints.Count > 0 && pcPoints.Count <= 2) // No more than 2 points in the control.
                    {
                        if (theFeat is GdtSimpleCylinder)
                        {
                            GdtSimpleCylinder hCy = theFeat as GdtSimpleCylinder;
                            GeoCylinder cyAct = hCy.GetActCylinder();
                            // With one point the axis is the actual axis; with two it runs from
                            // point 0 to point 1. Either way it is flipped to agree with the
                            // actual axis.
                            uvCylAxis = new GeoUnitVector(cyAct.I, cyAct.J, cyAct.K);
                            if (pcPoints.Count > 1)
                                uvCylAxis = new GeoUnitVector(pcPoints[0], pcPoints[1]);
                            if (uvCylAxis.Dot(new GeoUnitVector(cyAct.I, cyAct.J, cyAct.K)) < 0) uvCylAxis.IJK(-uvCylAxis.I, -uvCylAxis.J, -uvCylAxis.K);
                            GeoCylinder cyNom = hCy.GetNomCylinder();

                            // The new origin is where a line through point 0 along the new axis
                            // meets the plane through the nominal origin perpendicular to the
                            // nominal axis. The origin thus stays in the nominal cross-section,
                            // and the radius is kept.
                            GeoLine glPred = new GeoLine();
                            glPred.XYZIJK(pcPoints[0].X, pcPoints[0].Y, pcPoints[0].Z, uvCylAxis.I, uvCylAxis.J, uvCylAxis.K);

                            GeoPlane plnPred = new GeoPlane();
                            plnPred.XYZIJK(cyNom.X, cyNom.Y, cyNom.Z, cyNom.I, cyNom.J, cyNom.K);

                            GeoPoint hPoint = GeoPoint.Intersect(glPred, plnPred);

                            cyAct.XYZIJKR(hPoint.X, hPoint.Y, hPoint.Z, uvCylAxis.I, uvCylAxis.J, uvCylAxis.K, cyAct.R);

                            hCy.SetActCylinder(cyAct);
                        }
                        else if (theFeat is GdtSimpleCone)
                        {
                            GdtSimpleCone hCone = theFeat as GdtSimpleCone;
                            GeoCone coAct = hCone.GetActCone();
                            uvCylAxis = new GeoUnitVector(coAct.I, coAct.J, coAct.K);
                            if (pcPoints.Count > 1)
                                uvCylAxis = new GeoUnitVector(pcPoints[0], pcPoints[1]);
                            if (uvCylAxis.Dot(new GeoUnitVector(coAct.I, coAct.J, coAct.K)) < 0) uvCylAxis.IJK(-uvCylAxis.I, -uvCylAxis.J, -uvCylAxis.K);
                            GeoCone coNom = hCone.GetNomCone();
                            // The cone origin is placed relative to whichever nominal point lies
                            // nearer the nominal origin. dD2 is MaxValue when there is only one
                            // point, so point 0 is chosen.
                            GeoPoint ptNom = new GeoPoint(coNom.X, coNom.Y, coNom.Z);
                            double dD1 = ptNom.Distance(pcPntsNom[0]); // NOTE: pcPntsNom[0] is non-empty, because pcPoints.Count>0
                            double dD2 = double.MaxValue;
                            if (pcPntsNom.Count > 1)
                                dD2 = ptNom.Distance(pcPntsNom[1]);
                            // The straight-line nominal distance is negated when the nominal point
                            // lies ahead along the axis, so the origin is set that far behind the
                            // matching actual point. Example: nominal origin (0,0,0), nominal
                            // point (0,0,4) and axis +Z give dD1=-4; actual point (0.1,0,4.2) then
                            // gives origin (0.1,0,0.2).
                            if (dD1 < dD2)
                            {
                                if (uvCylAxis.Dot(new GeoUnitVector(ptNom, pcPntsNom[0])) > 0) dD1 = -dD1; // NOTE: pcPntsNom[0] is non-empty, because pcPoints.Count>0
                                ptNom.XYZ(pcPoints[0].X + uvCylAxis.I * dD1, pcPoints[0].Y + uvCylAxis.J * dD1, pcPoints[0].Z + uvCylAxis.K * dD1);
                            }
                            else
                            {
                                if (uvCylAxis.Dot(new GeoUnitVector(ptNom, pcPntsNom[1])) > 0) dD2 = -dD2; // NOTE: pcPntsNom[1] is non-empty, because pcPntsNom.Count>1
                                ptNom.XYZ(pcPoints[1].X + uvCylAxis.I * dD2, pcPoints[1].Y + uvCylAxis.J * dD2, pcPoints[1].Z + uvCylAxis.K * dD2);
                            }
                            // The full angle is kept; only position and axis change.
                            coAct.XYZIJKA(ptNom.X, ptNom.Y, ptNom.Z, uvCylAxis.I, uvCylAxis.J, uvCylAxis.K, coAct.FullAngle);
                            hCone.SetActCone(coAct);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks whether plane is in theFeat's ConstructControl collection but changes no
        /// geometry, for a cone or any other feature type.
        /// </summary>
        internal static void MoveConstructedIntersectPlane(TaPart part, PrizMetrik.GdtAnalysis.GdtIntersectPlane plane, PrizMetrik.GdtAnalysis.GdtFeature theFeat, PrizMetrik.GdtAnalysis.GdtFeature OppositeFeat)
        {
            PrizMetrik.GdtAnalysisSupport.GdtFeatureCollection hFC = ConstructControl(part, theFeat);
            if (hFC.Contains(plane))
            {
                if (theFeat is PrizMetrik.GdtAnalysis.GdtSimpleCone)
                {
                    // Report tool is not allow this operate.
                    // The problem of update plane to interrelate with the cone, is in that the actual cone construct from a square.
                    // In actual measurement, it can not measure top of the cone accurately, for this can not stand above the cone.
                }
            }
        }

        /// <summary>
        /// Places the actual plane theFeat on the measured best-fit plane and returns in trf what
        /// PlaneTransform computes from the nominal plane and that new actual plane. trf stays a
        /// new GeoTransform when plane is not in the collection or theFeat is not a GdtSimplePlane.
        /// </summary>
        internal static void MoveConstructedBestfitPlane(TaPart part, PrizMetrik.GdtAnalysis.GdtBestfitPlane plane, PrizMetrik.GdtAnalysis.GdtFeature theFeat, out GeoTransform trf)
        {
            trf = new GeoTransform();
            PrizMetrik.GdtAnalysisSupport.GdtFeatureCollection hFC = ConstructControl(part, theFeat);
            if (hFC.Contains(plane))
            {
                if (theFeat is GdtSimplePlane)
                {
                    GdtSimplePlane pl = theFeat as GdtSimplePlane;
                    GeoPlane plnAct = plane.GetActPlane();
                    GeoPlane plnNom = pl.GetNomPlane();
                    GeoPlane plnPl = pl.GetActPlane();

                    GeoLine glPred = new GeoLine();
                    GeoVector uvNom = new GeoVector(plnNom.I, plnNom.J, plnNom.K);

                    // The new origin is where the line through the nominal origin along the
                    // nominal normal meets the best-fit plane; that plane must not be parallel to
                    // the nominal normal for the intersection to exist.
                    glPred.XYZIJK(plnNom.X, plnNom.Y, plnNom.Z, plnNom.I, plnNom.J, plnNom.K);
                    GeoPoint ptInter = GeoPoint.Intersect(glPred, plnAct);

                    // The best-fit normal is flipped to agree with the nominal normal, so the
                    // feature keeps its nominal side.
                    GeoVector uv0 = new GeoVector(plnAct.I, plnAct.J, plnAct.K);
                    if (uvNom.Dot(uv0) < 0) uv0.IJK(-uv0.I, -uv0.J, -uv0.K);
                    plnPl.XYZIJK(ptInter.X, ptInter.Y, ptInter.Z, uv0.I, uv0.J, uv0.K);

                    // trf is computed from plnNom and the repositioned plnPl before that plane is
                    // set as the actual plane.
                    trf = PlaneTransform(plnNom, plnPl);
                    pl.SetActPlane(plnPl);
                }
            }
        }
    }
}
