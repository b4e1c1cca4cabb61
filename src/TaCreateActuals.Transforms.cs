/*
 * Computes how far measured "actual" features have moved from their nominal counterparts, and
 * finds the tightest orientation-type tolerance on a plane or a cylinder. Each transform method
 * builds a local frame for the nominal feature and one for the actual feature. It then returns the
 * inverted nominal frame multiplied by the actual frame, the relative move between them. The two
 * FindTheOrientation overloads scan GD&T annotations and keep the smallest candidate as a linear
 * zone width. Through a ref parameter they also report which annotation produced it.
 */
using System;

using PrizMetrik.GdtAnalysis;
using PrizMetrik.GdtAnalysisSupport;
using PrizMetrik.Geometry;

namespace SolidWorks.ToleranceAnalysisMinMax
{
    public partial class TaCreateActuals
    {
        /// <summary>
        /// The frame origin is the plane's location point. Its two in-plane axes are PerpVector of
        /// the normal and the normal crossed with that vector. The nominal and actual axes are each
        /// derived from their own normal, so the in-plane rotation of the result depends on what
        /// PerpVector picks for each.
        /// </summary>
        private static GeoTransform PlaneTransform(GeoPlane nom, GeoPlane act)
        {
            //nominal 
            GeoTransform nomTrans = new GeoTransform();
            GeoPoint nomPt = new GeoPoint(nom.X, nom.Y, nom.Z);
            GeoVector nomVec = new GeoVector(nom.I, nom.J, nom.K);

            GeoVector nomVec2 = nomVec.PerpVector();
            GeoVector nomVec3 = nomVec.Cross(nomVec2);
            nomTrans.Transform(nomPt, nomVec2, nomVec3);

            GeoTransform actTrans = new GeoTransform();
            nomPt = new GeoPoint(act.X, act.Y, act.Z);
            nomVec = new GeoVector(act.I, act.J, act.K);

            nomVec2 = nomVec.PerpVector();
            nomVec3 = nomVec.Cross(nomVec2);
            actTrans.Transform(nomPt, nomVec2, nomVec3);

            return nomTrans.Invert().Multiply(actTrans);
        }
        /// <summary>
        /// The frame axes are built exactly as for a plane. The actual origin, however, is not the
        /// actual slot's own point: it is where a line through the nominal point, along the nominal
        /// normal, meets the actual plane. Only displacement along the nominal normal is kept. For
        /// example, nominal (0,0,0) with normal (0,0,1) and actual point (5,3,0.2) with the same
        /// normal gives origin (0,0,0.2), so no in-plane shift appears.
        /// </summary>
        private static GeoTransform OpenSlotTransform(GeoOpenSlot nom, GeoOpenSlot act)
        {
            //nominal 
            GeoTransform nomTrans = new GeoTransform();
            GeoPoint nomPt = new GeoPoint(nom.X, nom.Y, nom.Z);
            GeoVector nomVec = new GeoVector(nom.I, nom.J, nom.K);

            GeoVector nomVec2 = nomVec.PerpVector();
            GeoVector nomVec3 = nomVec.Cross(nomVec2);
            nomTrans.Transform(nomPt, nomVec2, nomVec3);

            GeoTransform actTrans = new GeoTransform();
            GeoLine nomLine = new GeoLine();
            nomLine.XYZIJK(nom.X, nom.Y, nom.Z, nom.I, nom.J, nom.K);


            GeoPlane actPln = new GeoPlane();
            actPln.XYZIJK(act.X, act.Y, act.Z, act.I, act.J, act.K);
            nomPt = GeoPoint.Intersect(nomLine, actPln);
            nomVec = new GeoVector(act.I, act.J, act.K);

            nomVec2 = nomVec.PerpVector();
            nomVec3 = nomVec.Cross(nomVec2);
            actTrans.Transform(nomPt, nomVec2, nomVec3);

            return nomTrans.Invert().Multiply(actTrans);
        }
        /// <summary>
        /// Unlike the plane case, the second axis is the feature's stored Direction vector, not
        /// PerpVector. Rotation about the normal therefore follows the wedge's own direction. Both
        /// origins are the features' own points, so translation in every direction is kept.
        /// </summary>
        private static GeoTransform WedgeTransform(GeoWedge nom, GeoWedge act)
        {
            //nominal 
            GeoTransform nomTrans = new GeoTransform();
            GeoPoint nomPt = new GeoPoint(nom.X, nom.Y, nom.Z);
            GeoVector nomVec = new GeoVector(nom.I, nom.J, nom.K);
            GeoVector nomVec2 = new GeoVector(nom.DirectionI, nom.DirectionJ, nom.DirectionK);

            GeoVector nomVec3 = nomVec.Cross(nomVec2);
            nomTrans.Transform(nomPt, nomVec2, nomVec3);

            GeoTransform actTrans = new GeoTransform();
            nomPt = new GeoPoint(act.X, act.Y, act.Z);
            nomVec = new GeoVector(act.I, act.J, act.K);
            nomVec2 = new GeoVector(act.DirectionI, act.DirectionJ, act.DirectionK);

            nomVec3 = nomVec.Cross(nomVec2);
            actTrans.Transform(nomPt, nomVec2, nomVec3);

            return nomTrans.Invert().Multiply(actTrans);
        }
        /// <summary>
        /// The second axis is the longitude vector and the third is normal × longitude, the
        /// across-notch direction. The actual origin is the point where a line through the nominal
        /// point along the nominal across-notch direction meets the actual plane through the actual
        /// point. That plane is normal to the actual across-notch direction. Only shift across the
        /// notch is carried into the result.
        /// </summary>
        private static GeoTransform NotchTransform(GeoNotch nom, GeoNotch act)
        {
            //nominal 
            GeoTransform nomTrans = new GeoTransform();
            GeoPoint nomPt = new GeoPoint(nom.X, nom.Y, nom.Z);
            GeoVector nomVec = new GeoVector(nom.I, nom.J, nom.K);
            GeoVector nomVec2 = new GeoVector(nom.LongitudeI, nom.LongitudeJ, nom.LongitudeK);

            GeoVector nomVec3 = nomVec.Cross(nomVec2);
            nomTrans.Transform(nomPt, nomVec2, nomVec3);

            GeoTransform actTrans = new GeoTransform();
            GeoLine nomLine = new GeoLine();
            nomLine.XYZIJK(nom.X, nom.Y, nom.Z, nomVec3.I, nomVec3.J, nomVec3.K);

            GeoPlane actPln = new GeoPlane();
            nomVec = new GeoVector(act.I, act.J, act.K);
            nomVec2 = new GeoVector(act.LongitudeI, act.LongitudeJ, act.LongitudeK);

            nomVec3 = nomVec.Cross(nomVec2);
            actPln.XYZIJK(act.X, act.Y, act.Z, nomVec3.I, nomVec3.J, nomVec3.K);

            nomPt = GeoPoint.Intersect(nomLine, actPln);
            nomVec = new GeoVector(act.I, act.J, act.K);
            nomVec2 = new GeoVector(act.LongitudeI, act.LongitudeJ, act.LongitudeK);

            nomVec3 = nomVec.Cross(nomVec2);
            actTrans.Transform(nomPt, nomVec2, nomVec3);

            return nomTrans.Invert().Multiply(actTrans);
        }
        /// <summary>
        /// Same construction as NotchTransform. Only displacement along normal × longitude reaches
        /// the origin; shift along the longitude or along the normal is dropped.
        /// </summary>
        private static GeoTransform ClosedSlotTransform(GeoClosedSlot nom, GeoClosedSlot act)
        {
            //nominal 
            GeoTransform nomTrans = new GeoTransform();
            GeoPoint nomPt = new GeoPoint(nom.X, nom.Y, nom.Z);
            GeoVector nomVec = new GeoVector(nom.I, nom.J, nom.K);
            GeoVector nomVec2 = new GeoVector(nom.LongitudeI, nom.LongitudeJ, nom.LongitudeK);

            GeoVector nomVec3 = nomVec.Cross(nomVec2);
            nomTrans.Transform(nomPt, nomVec2, nomVec3);

            GeoTransform actTrans = new GeoTransform();
            GeoLine nomLine = new GeoLine();
            nomLine.XYZIJK(nom.X, nom.Y, nom.Z, nomVec3.I, nomVec3.J, nomVec3.K);

            GeoPlane actPln = new GeoPlane();
            nomVec = new GeoVector(act.I, act.J, act.K);
            nomVec2 = new GeoVector(act.LongitudeI, act.LongitudeJ, act.LongitudeK);

            nomVec3 = nomVec.Cross(nomVec2);
            actPln.XYZIJK(act.X, act.Y, act.Z, nomVec3.I, nomVec3.J, nomVec3.K);

            nomPt = GeoPoint.Intersect(nomLine, actPln);
            nomVec = new GeoVector(act.I, act.J, act.K);
            nomVec2 = new GeoVector(act.LongitudeI, act.LongitudeJ, act.LongitudeK);

            nomVec3 = nomVec.Cross(nomVec2);
            actTrans.Transform(nomPt, nomVec2, nomVec3);

            return nomTrans.Invert().Multiply(actTrans);
        }
        /// <summary>
        /// The actual origin is the point on the actual axis nearest the nominal point, measured
        /// perpendicular to the nominal axis. Because of this, sliding along the axis does not
        /// count as movement. The frame axes come from PerpVector of each axis direction.
        /// </summary>
        private static GeoTransform CylinderTransform(GeoCylinder nom, GeoCylinder act)
        {
            //nominal 
            GeoTransform nomTrans = new GeoTransform();
            GeoPoint nomPt = new GeoPoint(nom.X, nom.Y, nom.Z);
            GeoVector nomVec = new GeoVector(nom.I, nom.J, nom.K);

            GeoVector nomVec2 = nomVec.PerpVector();
            GeoVector nomVec3 = nomVec.Cross(nomVec2);
            nomTrans.Transform(nomPt, nomVec2, nomVec3);

            GeoTransform actTrans = new GeoTransform();
            // The result actVec2 is zero-length when the two axes are parallel. It is tested below
            // to choose between intersection and projection.
            GeoVector actVec = new GeoVector(act.I, act.J, act.K);
            GeoVector actVec2 = nomVec.Cross(actVec);
            // Despite its name, nomLine is the actual axis: it passes through the actual point
            // along the actual direction.
            GeoLine nomLine = new GeoLine();
            nomLine.XYZIJK(act.X, act.Y, act.Z, act.I, act.J, act.K);
            if (actVec2.Length() > 1e-12)
            {
                // The result actVec3 is perpendicular to the nominal axis and lies in the plane
                // spanned by both axis directions. A line from the nominal point along it is meant
                // to reach the actual axis.
                GeoVector actVec3 = actVec2.Cross(nomVec);
                GeoLine actLine = new GeoLine();
                actLine.XYZIJK(nomPt.X, nomPt.Y, nomPt.Z, actVec3.I, actVec3.J, actVec3.K);
                nomPt = GeoPoint.Intersect(nomLine, actLine);
            }
            else
            {
                nomPt = GeoPoint.Project(nomPt, nomLine); // point on actual axis closest to nominal point
            }
            // If Intersect finds no point (for example, skewed axes that never meet), the code
            // falls back to the actual feature's own location point.
            if (nomPt == null)
            {
                nomPt = new GeoPoint(act.X, act.Y, act.Z);
            }

            nomVec = new GeoVector(act.I, act.J, act.K);

            nomVec2 = nomVec.PerpVector();
            nomVec3 = nomVec.Cross(nomVec2);
            actTrans.Transform(nomPt, nomVec2, nomVec3);

            return nomTrans.Invert().Multiply(actTrans);
        }
        /// <summary>
        /// The same algorithm as CylinderTransform, applied to a line. The origin on the actual
        /// line is found from the nominal point, so motion along the line is ignored.
        /// </summary>
        internal static GeoTransform LineTransform(GeoLine nom, GeoLine act)
        {
            //nominal 
            GeoTransform nomTrans = new GeoTransform();
            GeoPoint nomPt = new GeoPoint(nom.X, nom.Y, nom.Z);
            GeoVector nomVec = new GeoVector(nom.I, nom.J, nom.K);

            GeoVector nomVec2 = nomVec.PerpVector();
            GeoVector nomVec3 = nomVec.Cross(nomVec2);
            nomTrans.Transform(nomPt, nomVec2, nomVec3);

            GeoTransform actTrans = new GeoTransform();
            GeoVector actVec = new GeoVector(act.I, act.J, act.K);
            // A cross-product length at or below 1e-12 treats the directions as parallel. In that
            // case the nominal point is projected onto the actual line instead of intersecting it.
            GeoVector actVec2 = nomVec.Cross(actVec);
            GeoLine nomLine = new GeoLine();
            nomLine.XYZIJK(act.X, act.Y, act.Z, act.I, act.J, act.K);
            if (actVec2.Length() > 1e-12)
            {
                GeoVector actVec3 = actVec2.Cross(nomVec);
                GeoLine actLine = new GeoLine();
                actLine.XYZIJK(nomPt.X, nomPt.Y, nomPt.Z, actVec3.I, actVec3.J, actVec3.K);
                nomPt = GeoPoint.Intersect(nomLine, actLine);
            }
            else
            {
                nomPt = GeoPoint.Project(nomPt, nomLine); // point on actual axis closest to nominal point
            }
            // Falls back to the actual line's point when neither intersection nor projection
            // yields one.
            if (nomPt == null)
            {
                nomPt = new GeoPoint(act.X, act.Y, act.Z);
            }

            nomVec = new GeoVector(act.I, act.J, act.K);

            nomVec2 = nomVec.PerpVector();
            nomVec3 = nomVec.Cross(nomVec2);
            actTrans.Transform(nomPt, nomVec2, nomVec3);

            return nomTrans.Invert().Multiply(actTrans);
        }
        /// <summary>
        /// Both frames use the fixed direction (0,0,1) and share the same axes. The result is
        /// therefore a pure translation from the nominal point to the actual point.
        /// </summary>
        internal static GeoTransform PointTransform(GeoPoint nom, GeoPoint act)
        {
            //nominal 
            GeoTransform nomTrans = new GeoTransform();
            GeoPoint nomPt = new GeoPoint(nom.X, nom.Y, nom.Z);
            GeoVector nomVec = new GeoVector(0, 0, 1);

            GeoVector nomVec2 = nomVec.PerpVector();
            GeoVector nomVec3 = nomVec.Cross(nomVec2);
            nomTrans.Transform(nomPt, nomVec2, nomVec3);

            GeoTransform actTrans = new GeoTransform();
            nomPt = new GeoPoint(act.X, act.Y, act.Z);
            nomVec = new GeoVector(0, 0, 1);

            nomVec2 = nomVec.PerpVector();
            nomVec3 = nomVec.Cross(nomVec2);
            actTrans.Transform(nomPt, nomVec2, nomVec3);

            return nomTrans.Invert().Multiply(actTrans);
        }
        /// <summary>
        /// The same algorithm as CylinderTransform, applied to cone axes. Position along the axis
        /// is replaced by the point on the actual axis found from the nominal point.
        /// </summary>
        private static GeoTransform ConeTransform(GeoCone nom, GeoCone act)
        {
            //nominal 
            GeoTransform nomTrans = new GeoTransform();
            GeoPoint nomPt = new GeoPoint(nom.X, nom.Y, nom.Z);
            GeoVector nomVec = new GeoVector(nom.I, nom.J, nom.K);

            GeoVector nomVec2 = nomVec.PerpVector();
            GeoVector nomVec3 = nomVec.Cross(nomVec2);
            nomTrans.Transform(nomPt, nomVec2, nomVec3);

            GeoTransform actTrans = new GeoTransform();
            GeoVector actVec = new GeoVector(act.I, act.J, act.K);
            GeoVector actVec2 = nomVec.Cross(actVec);
            GeoLine nomLine = new GeoLine();
            nomLine.XYZIJK(act.X, act.Y, act.Z, act.I, act.J, act.K);
            // Axes counted as non-parallel (cross length above 1e-12) are intersected. Parallel
            // axes fall back to projecting the nominal point onto the actual axis.
            if (actVec2.Length() > 1e-12)
            {
                GeoVector actVec3 = actVec2.Cross(nomVec);
                GeoLine actLine = new GeoLine();
                actLine.XYZIJK(nomPt.X, nomPt.Y, nomPt.Z, actVec3.I, actVec3.J, actVec3.K);
                nomPt = GeoPoint.Intersect(nomLine, actLine);
            }
            else
            {
                nomPt = GeoPoint.Project(nomPt, nomLine); // point on actual axis closest to nominal point
            }
            if (nomPt == null)
            {
                nomPt = new GeoPoint(act.X, act.Y, act.Z);
            }

            nomVec = new GeoVector(act.I, act.J, act.K);

            nomVec2 = nomVec.PerpVector();
            nomVec3 = nomVec.Cross(nomVec2);
            actTrans.Transform(nomPt, nomVec2, nomVec3);

            return nomTrans.Invert().Multiply(actTrans);
        }
        /// <summary>
        /// Returns the smallest orientation-type zone found among the plane's applied annotations
        /// and sets ortTol to the annotation that gave it. A null plane, or one with no qualifying
        /// annotation, returns 0 and leaves ortTol unchanged.
        /// </summary>
        double FindTheOrientation(TaPart part, GdtSimplePlane spln, ref GdtAnnotation ortTol)
        {
            // 1e100 is a "nothing found yet" sentinel: any real candidate is smaller and replaces
            // it.
            double result = 1e100;
            if (spln != null)
            {
                GdtObjectCollection cr = spln.GetAppliedAnnotations();
                GeoPoint ptOrigin = new GeoPoint();
                GeoUnitVector minDirection = new GeoUnitVector();
                GeoUnitVector maxDirection = new GeoUnitVector();
                GeoUnitVector normdirection = new GeoUnitVector();
                double lengthofPlane = 0;
                double widthofPlane = 0;

                // Fills in the plane's origin, its min, max and normal directions, and its length
                // and width. The angle-between branch below needs these to turn an angle into a
                // linear width.
                SizeOfPlane(spln, ref ptOrigin, ref minDirection, ref maxDirection, ref normdirection, ref lengthofPlane, ref widthofPlane);

                for (int i = 0; i < cr.Count; ++i)
                {
                    GdtAnnotation ga = cr[i] as GdtAnnotation;
                    if (ga is GdtOrientation)
                    {
                        GdtOrientation go = ga as GdtOrientation;
                        double tol = go.Tolerance;
                        if (SW2010Enhancements)
                            tol = go.Evaluate() ? go.Tolerance - go.MeasuredDeviation > 0 ? go.Tolerance - go.MeasuredDeviation : 0 : 0;
                        if (tol < result)
                        {
                            result = tol;
                            ortTol = go;
                        }
                    }
                    else if (ga is GdtAngleBetween)
                    {
                        GdtAngleBetween gab = ga as GdtAngleBetween;
                        // Angle-between annotations count only when this plane is the constrained
                        // feature, not the origin feature.
                        if (spln.Equals(gab.Feature))
                        {
                            GeoUnitVector originDirection = new GeoUnitVector();
                            if (gab.OriginFeature.AngleBetweenOriginData(GdtActualNominal.Actual, originDirection) == GdtFeature.GdtAngleBetweenOriginType.GDT_ABCT_Vertex)
                            {
                                // For a vertex origin, the effective length is recomputed from
                                // projections of the origin direction crossed with minDirection
                                // onto the normal and max directions. That length replaces
                                // lengthofPlane for this and every later annotation in the loop.
                                originDirection = originDirection.Cross(minDirection);
                                double xprojMax = originDirection.Dot(normdirection) * lengthofPlane;
                                double xprojMin = originDirection.Dot(maxDirection) * widthofPlane;
                                lengthofPlane = Math.Sqrt(xprojMax * xprojMax + xprojMin * xprojMin);

                                // The angular range is converted to a linear zone across the
                                // length using half the range. For length 50 and a range of 0.002
                                // rad, this gives 50·tan(0.001) ≈ 0.05.
                                double uplim = lengthofPlane * Math.Tan((gab.GetUpperLimit() - gab.GetLowerLimit()) / 2);
                                if (uplim < result)
                                {
                                    result = uplim;
                                    ortTol = ga;
                                }
                            }
                            else
                            {
                                // For non-vertex origins, the full angular range is used rather
                                // than half. Length 50 and range 0.002 rad give about 0.1.
                                double uplim = lengthofPlane * Math.Tan(gab.GetUpperLimit() - gab.GetLowerLimit());
                                if (uplim < result)
                                {
                                    result = uplim;
                                    ortTol = ga;
                                }
                            }
                        }
                    }
                    else if (_computation.Measurement.ImpliedOrientations)
                    {
                        // Distance-between and profile annotations count as orientation limits
                        // only when the ImpliedOrientations measurement setting is on.
                        if (ga is GdtDistanceBetween)
                        {
                            GdtDistanceBetween gdb = ga as GdtDistanceBetween;
                            if (spln.Equals(gdb.Feature))
                            {
                                // The width is the upper limit minus the lower limit; for limits
                                // 10.2 and 9.9 it is 0.3.
                                double uplim = gdb.GetUpperLimit() - gdb.GetLowerLimit();
                                if (uplim < result)
                                {
                                    result = uplim;
                                    ortTol = ga;
                                }
                            }
                        }
                        else if (ga is GdtProfile)
                        {
                            GdtProfile gp = ga as GdtProfile;
                            double tol = gp.Tolerance;
                            if (tol < result)
                            {
                                result = tol;
                                ortTol = gp;
                            }
                        }
                    }
                }
            }

            // This turns the untouched sentinel into 0. In double precision 1e100 - 1 equals
            // 1e100, so the test is effectively result >= 1e100.
            if (result >= (1e100 - 1))
                result = 0;

            return result;
        }
        /// <summary>
        /// The cylinder version of the search. It also adds material-condition bonus, scales planar
        /// zones to the measurement direction, and reports whether the winning zone is projected.
        /// isProjected and projectedValue are reset first, and then follow whichever annotation
        /// becomes the minimum.
        /// </summary>
        double FindTheOrientation(TaPart part, GdtSimpleCylinder scyl, GeoUnitVector measurementdir, GdtVerifiedFeature theFeat, double nominal, bool canMCM, bool isInner, ref bool canChangeSize, ref double actualRadius, ref bool isProjected, ref double projectedValue, ref GdtAnnotation ortTol)
        {
            double result = 1e100;

            isProjected = false;
            projectedValue = 0;

            if (scyl != null)
            {
                GeoPoint origin = new GeoPoint();
                GeoUnitVector axisdirection = new GeoUnitVector();
                double cylinderLength = 0;

                //length of cylinder
                GeoPoint pt1 = null;
                GeoPoint pt2 = null;
                // Only cylinderLength is used later, as the lever arm for angle-between limits.
                SizeOfCylinder(scyl, false, 0.0, ref origin, ref axisdirection, ref cylinderLength, ref pt1, ref pt2);

                // Merges the controls from all six degree-of-freedom lists into one collection. An
                // annotation that controls several freedoms is checked only once.
                GdtObjectCollection cr = new GdtObjectCollection();
                for (int i = 0; i < theFeat.RxControls.Count; ++i)
                {
                    if (!cr.Contains(theFeat.RxControls[i]))
                        cr.Add(theFeat.RxControls[i]);
                }
                for (int i = 0; i < theFeat.RyControls.Count; ++i)
                {
                    if (!cr.Contains(theFeat.RyControls[i]))
                        cr.Add(theFeat.RyControls[i]);
                }
                for (int i = 0; i < theFeat.RzControls.Count; ++i)
                {
                    if (!cr.Contains(theFeat.RzControls[i]))
                        cr.Add(theFeat.RzControls[i]);
                }
                for (int i = 0; i < theFeat.XControls.Count; ++i)
                {
                    if (!cr.Contains(theFeat.XControls[i]))
                        cr.Add(theFeat.XControls[i]);
                }
                for (int i = 0; i < theFeat.YControls.Count; ++i)
                {
                    if (!cr.Contains(theFeat.YControls[i]))
                        cr.Add(theFeat.YControls[i]);
                }
                for (int i = 0; i < theFeat.ZControls.Count; ++i)
                {
                    if (!cr.Contains(theFeat.ZControls[i]))
                        cr.Add(theFeat.ZControls[i]);
                }

                for (int i = 0; i < cr.Count; ++i)
                {
                    GdtAnnotation ga = cr[i] as GdtAnnotation;
                    if (ga is GdtOrientation)
                    {
                        GdtOrientation go = ga as GdtOrientation;

                        // ComputeMcmBonus receives canChangeSize and actualRadius by reference. It
                        // is called for every orientation and axis-shift annotation, including
                        // ones that do not end up as the minimum.
                        double mcmBonus = ComputeMcmBonus(theFeat, go.Modifier, nominal, canMCM, isInner, false, ref canChangeSize, ref actualRadius);
                        double tol = go.Tolerance + mcmBonus;

                        if (go.ZoneType == GdtOrientation.GdtOrientationZoneType.Planar || go.ZoneType == GdtOrientation.GdtOrientationZoneType.Separate)
                        {
                            GeoVector gv = go.GetPlanarZoneVector();
                            GeoUnitVector vec = new GeoUnitVector(gv.I, gv.J, gv.K);
                            // Planar or separate zones limit only one direction, so the width is
                            // scaled by |cos| of the angle between the zone vector and
                            // measurementdir. A zone of 0.1 at 60° to the measurement direction
                            // gives 0.05; a zone perpendicular to it gives 0.
                            tol *= Math.Abs(vec.Dot(measurementdir));
                        }

                        if (tol < result)
                        {
                            isProjected = go.ProjectedZoneEnabled;
                            projectedValue = go.ProjectedZoneValue;
                            result = tol;
                            ortTol = go;
                        }
                    }
                    else if (ga is GdtAngleBetween)
                    {
                        GdtAngleBetween gab = ga as GdtAngleBetween;
                        // Unlike the plane overload, there is no check that the cylinder is the
                        // constrained feature. The half-range is always used, with the cylinder
                        // length as the arm.
                        double uplim = cylinderLength * Math.Tan((gab.GetUpperLimit() - gab.GetLowerLimit()) / 2);
                        if (uplim < result)
                        {
                            result = uplim;
                            ortTol = ga;
                            isProjected = false;
                            projectedValue = 0;
                        }
                    }
                    else if (_computation.Measurement.ImpliedOrientations)
                    {
                        // Distance-between and axis-shift annotations count only when the
                        // ImpliedOrientations setting is on.
                        if (ga is GdtDistanceBetween)
                        {
                            GdtDistanceBetween gdb = ga as GdtDistanceBetween;
                            double uplim = gdb.GetUpperLimit() - gdb.GetLowerLimit();
                            if (uplim < result)
                            {
                                result = uplim;
                                ortTol = ga;
                                isProjected = false;
                                projectedValue = 0;
                            }
                        }
                        else if (AxisShiftPos(ga))
                        {
                            // AxisShiftTolerance and AxisShiftModifier give the base tolerance and
                            // the material modifier for this annotation. The bonus is added before
                            // comparing, as for orientation tolerances.
                            double tol = AxisShiftTolerance(ga);
                            GdtMCM modif = AxisShiftModifier(ga);
                            double mcmBonus = ComputeMcmBonus(theFeat, modif, nominal, canMCM, isInner, false, ref canChangeSize, ref actualRadius);

                            tol += mcmBonus;
                            if (tol < result)
                            {
                                result = tol;
                                // Only a position tolerance carries a projected zone. Any other
                                // axis-shift annotation clears the projected outputs when it wins.
                                if (ga is GdtPosition)
                                {
                                    GdtPosition gp = ga as GdtPosition;
                                    isProjected = gp.ProjectedZoneEnabled;
                                    projectedValue = gp.ProjectedZoneValue;
                                }
                                else
                                {
                                    isProjected = false;
                                    projectedValue = 0;
                                }
                                ortTol = ga;
                            }
                        }
                    }
                }
            }

            // When no candidate replaced the sentinel, the result becomes 0. isProjected and
            // projectedValue then keep their reset values.
            if (result >= (1e100 - 1))
                result = 0;
            return result;
        }
    }
}
