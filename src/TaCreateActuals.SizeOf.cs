/*
 * Works out the geometric extents a tolerance analysis needs for a feature: the tightest
 * orientation-like control on a verified feature, and the center, frame directions and size of
 * planes, notches, closed slots, compound widths, compound wedges and cylinders. Each size method
 * follows one pattern: it seeds its ref outputs from the feature's nominal geometry, then refines
 * length, width and center. It refines them either by intersecting an axis line with bottom and
 * top planes, or by projecting boundary points onto the longitude and latitude directions. The
 * compound width and wedge methods call SizeOfPlane on each of their two planes before pooling the
 * points. FindTheOrientation reads the cone length from SizeOfCone before it compares angular
 * controls.
 */
namespace SolidWorks.ToleranceAnalysisMinMax {

    /// <summary>
    /// Common methods of computation for a Tolerance Analysis.
    /// </summary>
    public partial class TaCreateActuals
    {
        /// <summary>
        /// Tries to determine orientation
        /// </summary>
        /// <param name="scone"></param>
        /// <param name="theFeat"></param>
        private double FindTheOrientation(
            TaPart part, PrizMetrik.GdtAnalysis.GdtSimpleCone scone,
            PrizMetrik.GdtAnalysisSupport.GdtVerifiedFeature theFeat,
            ref bool isProjected, ref double projectedValue,
            ref PrizMetrik.GdtAnalysis.GdtAnnotation ortTol )
        {
            // Sentinel far above any real tolerance, so the first qualifying control with a
            // smaller value replaces it; if nothing replaces it, the method returns 0 instead.
            double curSmaller = 1e100; // Just a big number
            // Both projected-zone outputs are reset first, so a caller sees false and 0 when no
            // orientation or position control wins, including when the cone is null.
            isProjected = false;   // default for the zone
            projectedValue=0.0;    // default value
            // A null cone skips the whole search, which leaves the sentinel and so a result of 0;
            // ortTol then keeps whatever the caller passed in.
            if (scone != null) {
                PrizMetrik.Geometry.GeoPoint greaterOrigin = new PrizMetrik.Geometry.GeoPoint();
                PrizMetrik.Geometry.GeoUnitVector greaterAxis = new PrizMetrik.Geometry.GeoUnitVector();
                double greaterLength = 0.0;
                PrizMetrik.Geometry.GeoPoint greaterEnd1 = null, greaterEnd2 = null;
                // Only greaterLength from this call is used afterwards; it scales the angular band
                // of a GdtAngleBetween into a linear zone.
                SizeOfCone(scone, false, 0, ref greaterOrigin, ref greaterAxis, ref greaterLength,
                    ref greaterEnd1, ref greaterEnd2);
                // Try to catch the smaller orientation
                // along the axis, search in unrepeaded controls

                PrizMetrik.GdtAnalysis.GdtObjectCollection listAux = new PrizMetrik.GdtAnalysis.GdtObjectCollection();
                int ii;
                for (ii = 0; ii<theFeat.RxControls.Count;ii++)
                {
                    if (!listAux.Contains(theFeat.RxControls[ii]))
                    {
                        listAux.Add(theFeat.RxControls[ii]);
                    }
                }
                for (ii=0; ii<theFeat.RyControls.Count; ii++)
                {
                    if (!listAux.Contains(theFeat.RyControls[ii]))
                    {
                        listAux.Add(theFeat.RyControls[ii]);
                    }
                }
                for (ii=0; ii<theFeat.RzControls.Count; ii++)
                {
                    if (!listAux.Contains(theFeat.RzControls[ii]))
                    {
                        listAux.Add(theFeat.RzControls[ii]);
                    }
                }
                for (ii = 0; ii<theFeat.XControls.Count; ii++)
                {
                    if (!listAux.Contains(theFeat.XControls[ii]))
                    {
                        listAux.Add(theFeat.XControls[ii]);
                    }
                }
                for (ii = 0; ii<theFeat.YControls.Count; ii++)
                {
                    if (!listAux.Contains(theFeat.YControls[ii]))
                    {
                        listAux.Add(theFeat.YControls[ii]);
                    }
                }
                for (ii = 0; ii<theFeat.ZControls.Count; ii++)
                {
                    if (!listAux.Contains(theFeat.ZControls[ii]))
                    {
                        listAux.Add(theFeat.ZControls[ii]);
                    }
                }
                // Picks the control with the smallest linear zone. The comparison is strict, so
                // among equal values the earliest in listAux wins, and ortTol, isProjected and
                // projectedValue are updated together from that winner.
                for (ii = 0; ii < listAux.Count; ii++)
                {
                    // Branch order matters: an object that is a GdtOrientation is never tested as
                    // one of the later kinds.
                    PrizMetrik.GdtAnalysis.GdtAnnotation ortC = listAux[ii] as PrizMetrik.GdtAnalysis.GdtAnnotation;
                    // Orientation planar
                    if (ortC is PrizMetrik.GdtAnalysis.GdtOrientation)
                    {
                        PrizMetrik.GdtAnalysis.GdtOrientation orientTol = ortC as PrizMetrik.GdtAnalysis.GdtOrientation;
                        // The orientation tolerance is compared directly as a linear zone, and its
                        // projected-zone settings travel with it when it wins.
                        double curValue = orientTol.Tolerance;
                        if (curValue < curSmaller)
                        {
                            isProjected = orientTol.ProjectedZoneEnabled;
                            projectedValue = orientTol.ProjectedZoneValue;
                            curSmaller = curValue;
                            ortTol = orientTol;
                        }
                    }
                    // Angularity, not acurate determination
                    else if (ortC is PrizMetrik.GdtAnalysis.GdtAngleBetween)
                    {
                        PrizMetrik.GdtAnalysis.GdtAngleBetween angularTol = ortC as PrizMetrik.GdtAnalysis.GdtAngleBetween;
                        // Converts the angular band into a linear deviation over the cone length:
                        // half the band as an angle, then length times its tangent. Math.Tan takes
                        // radians, so the limits are treated as radians. Example: limits -0.01 and
                        // 0.01 with greaterLength 50 give 50 * tan(0.01), about 0.5.
                        double curValue = greaterLength * System.Math.Tan((angularTol.GetUpperLimit() - angularTol.GetLowerLimit()) / 2);
                        if (curValue < curSmaller)
                        {
                            // Angular controls carry no projected zone here, so the outputs are
                            // cleared in case an earlier winner had set them.
                            isProjected = false;
                            projectedValue = 0.0;
                            curSmaller = curValue;
                            ortTol = angularTol;
                        }
                    }
                    // Perpendicularity, not acurate determination
                    else if (_computation.Measurement.ImpliedOrientations &&
                        ortC is PrizMetrik.GdtAnalysis.GdtDistanceBetween)
                    {
                        // Reached only when the measurement setting ImpliedOrientations is on and
                        // the control is a GdtDistanceBetween.
                        PrizMetrik.GdtAnalysis.GdtDistanceBetween orthogonTol = ortC as PrizMetrik.GdtAnalysis.GdtDistanceBetween;
                        // The candidate is the whole band, not half of it: limits 9.9 and 10.1
                        // give 0.2.
                        double curValue = orthogonTol.GetUpperLimit() - orthogonTol.GetLowerLimit();
                        if (curValue < curSmaller)
                        {
                            isProjected = false;
                            projectedValue = 0.0;
                            curSmaller = curValue;
                            ortTol = orthogonTol;
                        }
                    }
                    else if (_computation.Measurement.ImpliedOrientations && AxisShiftPos(ortC))
                    {
                        // Axis shift position
                        double curValue = AxisShiftTolerance(ortC);
                        // Axis-shift controls, also gated by ImpliedOrientations, compete with the
                        // value from AxisShiftTolerance; only a GdtPosition brings projected-zone
                        // data, and any other kind clears it.
                        if (curValue < curSmaller)
                        {
                            curSmaller = curValue;
                            ortTol = ortC;
                            if (ortC is PrizMetrik.GdtAnalysis.GdtPosition)
                            {
                                PrizMetrik.GdtAnalysis.GdtPosition pTol = ortC as PrizMetrik.GdtAnalysis.GdtPosition;
                                isProjected = pTol.ProjectedZoneEnabled;
                                projectedValue = pTol.ProjectedZoneValue;
                            }
                            else
                            {
                                isProjected = false;
                                projectedValue = 0.0;
                            }
                        }
                    }
                }
            }
            // No qualifying control replaced the sentinel, or the cone was null, so 0 is returned
            // rather than the huge placeholder.
            if (curSmaller >= 1e100)
            {
                curSmaller = 0;
            }
            return curSmaller;
        }
        #region Local variable and sizes determination

        /// <summary>
        /// Determines the length, width and normal of a plane
        /// </summary>
        /// <param name="spln"></param>
        /// <param name="normal"></param>
        /// <param name="length"></param>
        /// <param name="width"></param>
        internal static void SizeOfPlane(
            PrizMetrik.GdtAnalysis.GdtSimplePlane spln,
            ref PrizMetrik.Geometry.GeoPoint center,
            ref PrizMetrik.Geometry.GeoUnitVector normal,
            ref PrizMetrik.Geometry.GeoUnitVector longitude,
            ref PrizMetrik.Geometry.GeoUnitVector latitude,
            ref double length,
            ref double width)
        {
            // Seeds every output from the nominal plane: normal from its direction, an arbitrary
            // perpendicular pair for longitude and latitude, the plane's own point as a
            // provisional center, and zero size.
            PrizMetrik.Geometry.GeoPlane nom = spln.GetNomPlane();
            // define normal, center and init longitude and latitude
            normal = new PrizMetrik.Geometry.GeoUnitVector(nom.I, nom.J, nom.K);
            longitude = normal.PerpVector(); // a perpendicular vector for longitude
            // Latitude is normal cross longitude, so longitude, latitude and normal form a
            // right-handed frame when longitude is a unit vector perpendicular to normal.
            latitude = normal.Cross(longitude); // latitude
            center = new PrizMetrik.Geometry.GeoPoint(nom.X, nom.Y, nom.Z); // Semi valid, a rectangle center must be defined
            length = 0;
            width = 0;
            // Only GdtPlane and GdtBestfitPlane offer a nominal longitude, length, width and
            // origin; other plane kinds keep the arbitrary frame and zero size unless boundary
            // points exist.
            if (spln is PrizMetrik.GdtAnalysis.GdtPlane)
            {
                PrizMetrik.GdtAnalysis.GdtPlane planeFeat = spln as PrizMetrik.GdtAnalysis.GdtPlane;
                PrizMetrik.Geometry.GeoUnitVector longOri = planeFeat.GetNomLongitude();
                // An invalid nominal longitude leaves the arbitrary frame and zero size from above
                // in place.
                if (longOri.IsValid)
                {
                    longitude = longOri;
                    latitude = normal.Cross(longitude);
                    length = planeFeat.NomLength;
                    width = planeFeat.NomWidth;
                    // The nominal origin may lie off the plane, so the next step projects it onto
                    // the plane; the boundary measurement below then uses this point as its
                    // reference.
                    center = planeFeat.GetNomOrigin(); // Semi valid, a rectangle center must be defined
                    // Projects if not in the plane
                    center = PrizMetrik.Geometry.GeoPoint.Project(center, nom);
                }
            }
            else if (spln is PrizMetrik.GdtAnalysis.GdtBestfitPlane)
            {
                // Best-fit planes take the same path as GdtPlane: a valid nominal longitude
                // switches to the nominal frame, size and projected origin.
                PrizMetrik.GdtAnalysis.GdtBestfitPlane bfPlaneFeat = spln as PrizMetrik.GdtAnalysis.GdtBestfitPlane;
                PrizMetrik.Geometry.GeoUnitVector longOri = bfPlaneFeat.GetNomLongitude();
                if (longOri.IsValid)
                {
                    longitude = longOri;
                    latitude = normal.Cross(longitude);
                    length = bfPlaneFeat.NomLength;
                    width = bfPlaneFeat.NomWidth;
                    center = bfPlaneFeat.GetNomOrigin(); // Semi valid, a rectangle center must be defined
                    // Projects if not in the plane
                    center = PrizMetrik.Geometry.GeoPoint.Project(center, nom);
                }
            }
            // Try to measure the size
            PrizMetrik.Geometry.GeoPointCollection pts = spln.GetBoundaryPoints();
            // With at least three boundary points, the measured size overrides the nominal one:
            // each point is measured along longitude and latitude from the provisional center, and
            // the extremes give the size and a recentered point. With two or fewer points the
            // values above stand.
            if (pts.Count > 2)
            {
                // Measure the plane size
                PrizMetrik.Geometry.GeoVector vecLong = new PrizMetrik.Geometry.GeoVector(longitude.I, longitude.J, longitude.K);
                PrizMetrik.Geometry.GeoVector vecLat = new PrizMetrik.Geometry.GeoVector(latitude.I, latitude.J, latitude.K);
                // The extremes start at opposite ends of the double range so the first point sets
                // all four.
                double maxLong = double.MinValue, minLong = double.MaxValue;
                double maxLat = double.MinValue, minLat = double.MaxValue;
                for (int ii = 0; ii < pts.Count; ii++)
                {
                    // Offset from the provisional center to the point; its dot products with the
                    // unit directions are the signed distances along each axis.
                    PrizMetrik.Geometry.GeoVector vecPart = new PrizMetrik.Geometry.GeoVector(center, pts[ii]);
                    double measLat = vecPart.Dot(vecLat);
                    double measLong = vecPart.Dot(vecLong);
                    if (measLat > maxLat)
                    {
                        maxLat = measLat;
                    }
                    if (measLat < minLat)
                    {
                        minLat = measLat;
                    }
                    if (measLong > maxLong)
                    {
                        maxLong = measLong;
                    }
                    if (measLong < minLong)
                    {
                        minLong = measLong;
                    }
                }
                // The midpoints of the extremes are the shift from the provisional center to the
                // middle of the bounding rectangle. Example: longitude readings from -3 to 7 give
                // deltaLong 2 and length 10, so the center moves 2 along longitude.
                double deltaLat = (maxLat + minLat) / 2;
                double deltaLong = (maxLong + minLong) / 2;
                // Center is reset by XYZ using shifts computed from its old coordinates; the shift
                // lies in the span of longitude and latitude, so a center on the plane stays on
                // it.
                center.XYZ(center.X + vecLat.I * deltaLat + vecLong.I * deltaLong,
                    center.Y + vecLat.J * deltaLat + vecLong.J * deltaLong,
                    center.Z + vecLat.K * deltaLat + vecLong.K * deltaLong);
                // Length is the extent along longitude and width the extent along latitude;
                // neither is negative, since every point updates both the max and the min tests.
                length = maxLong - minLong;
                width = maxLat - minLat;
            }
        }

        /// <summary>
        /// Determines the length, width and normal of a notch
        /// </summary>
        /// <param name="spln"></param>
        /// <param name="normal"></param>
        /// <param name="length"></param>
        /// <param name="width"></param>
        internal static void SizeOfNotch(
            PrizMetrik.GdtAnalysis.GdtSimpleNotch spln,
            ref PrizMetrik.Geometry.GeoPoint center,
            ref PrizMetrik.Geometry.GeoUnitVector normal,
            ref PrizMetrik.Geometry.GeoUnitVector longitude,
            ref PrizMetrik.Geometry.GeoUnitVector latitude,
            ref double length,
            ref double width)
        {
            // The nominal notch supplies longitude directly and its I, J, K as latitude; normal is
            // latitude cross longitude. Length comes from the nominal notch, while width is
            // measured below and stays 0 if it cannot be.
            PrizMetrik.Geometry.GeoNotch nom = spln.GetNomNotch();
            // define normal, center 
            longitude = new PrizMetrik.Geometry.GeoUnitVector(nom.LongitudeI, nom.LongitudeJ, nom.LongitudeK);
            latitude = new PrizMetrik.Geometry.GeoUnitVector(nom.I, nom.J, nom.K);
            normal = latitude.Cross(longitude);
            center = new PrizMetrik.Geometry.GeoPoint(nom.X, nom.Y, nom.Z);
            length = nom.Length;
            width = 0;
            if (spln is PrizMetrik.GdtAnalysis.GdtNotch || spln is PrizMetrik.GdtAnalysis.GdtCompoundNotch)
            {
                PrizMetrik.Geometry.GeoPlane bottomPlane = null;
                PrizMetrik.Geometry.GeoPlane topPlane = null;
                // An unbounded line through the nominal point along latitude; its hits on the
                // bottom and top planes give the two ends of the width.
                PrizMetrik.Geometry.GeoLine axis = new PrizMetrik.Geometry.GeoLine(); //only to make the intersection
                axis.XYZIJK(nom.X, nom.Y, nom.Z, latitude.I, latitude.J, latitude.K);
                if (spln is PrizMetrik.GdtAnalysis.GdtNotch)
                {
                    PrizMetrik.GdtAnalysis.GdtNotch cyl = spln as PrizMetrik.GdtAnalysis.GdtNotch;
                    bottomPlane = cyl.GetNomBottom();
                    // The notch's top is not held as a plane; it is built from the top reference
                    // feature's origin data.
                    PrizMetrik.GdtAnalysis.GdtFeature theBase = cyl.GetTopReferenceFeature();
                    PrizMetrik.Geometry.GeoPoint topOri = new PrizMetrik.Geometry.GeoPoint();
                    PrizMetrik.Geometry.GeoUnitVector topAxis = new PrizMetrik.Geometry.GeoUnitVector();
                    // The point and direction objects passed in are read afterwards as the top
                    // plane's origin and normal. When the reference feature reports a self plane,
                    // its own direction is used; otherwise the plane through topOri is built
                    // perpendicular to latitude.
                    if (theBase.DistanceBetweenOriginData(0, topOri, topAxis) ==
                                    PrizMetrik.GdtAnalysis.GdtFeature.GdtDistanceBetweenOriginType.gdtDistanceBetweenOrgSelfPlane)
                    {
                        topPlane = new PrizMetrik.Geometry.GeoPlane();
                        topPlane.XYZIJK(topOri.X, topOri.Y, topOri.Z, topAxis.I, topAxis.J, topAxis.K);
                    }
                    else
                    {
                        topPlane = new PrizMetrik.Geometry.GeoPlane();
                        topPlane.XYZIJK(topOri.X, topOri.Y, topOri.Z, latitude.I, latitude.J, latitude.K);
                    }
                }
                else if (spln is PrizMetrik.GdtAnalysis.GdtCompoundNotch)
                {
                    // Same top-plane construction as the GdtNotch branch, for the compound kind.
                    PrizMetrik.GdtAnalysis.GdtCompoundNotch cyl = spln as PrizMetrik.GdtAnalysis.GdtCompoundNotch;
                    bottomPlane = cyl.GetNomBottom();
                    PrizMetrik.GdtAnalysis.GdtFeature theBase = cyl.GetTopReferenceFeature();
                    PrizMetrik.Geometry.GeoPoint topOri = new PrizMetrik.Geometry.GeoPoint();
                    PrizMetrik.Geometry.GeoUnitVector topAxis = new PrizMetrik.Geometry.GeoUnitVector();
                    if (theBase.DistanceBetweenOriginData(0, topOri, topAxis) ==
                                    PrizMetrik.GdtAnalysis.GdtFeature.GdtDistanceBetweenOriginType.gdtDistanceBetweenOrgSelfPlane)
                    {
                        topPlane = new PrizMetrik.Geometry.GeoPlane();
                        topPlane.XYZIJK(topOri.X, topOri.Y, topOri.Z, topAxis.I, topAxis.J, topAxis.K);
                    }
                    else
                    {
                        topPlane = new PrizMetrik.Geometry.GeoPlane();
                        topPlane.XYZIJK(topOri.X, topOri.Y, topOri.Z, latitude.I, latitude.J, latitude.K);
                    }
                }
                // Intersect both planes
                PrizMetrik.Geometry.GeoPoint end1 = PrizMetrik.Geometry.GeoPoint.Intersect(axis, bottomPlane);
                PrizMetrik.Geometry.GeoPoint end2 = PrizMetrik.Geometry.GeoPoint.Intersect(axis, topPlane);
                // If the axis misses either plane, the intersection is null and width stays 0 with
                // the nominal center. Otherwise width is the distance between the two hits and the
                // center moves to their midpoint. Example: hits at latitude offsets 1 and 5 give
                // width 4 and a center at offset 3.
                if ((null != end1) && (null != end2))
                {
                    width = end2.Distance(end1);
                    center.XYZ((end2.X + end1.X) / 2, (end2.Y + end1.Y) / 2, (end2.Z + end1.Z) / 2);
                }
            }
        }

        /// <summary>
        /// Determines the length, width and normal of a Closed Slot
        /// </summary>
        /// <param name="spln"></param>
        /// <param name="normal"></param>
        /// <param name="length"></param>
        /// <param name="width"></param>
        internal static void SizeOfClosedSlot(
            PrizMetrik.GdtAnalysis.GdtSimpleClosedSlot spln,
            ref PrizMetrik.Geometry.GeoPoint center,
            ref PrizMetrik.Geometry.GeoUnitVector normal,
            ref PrizMetrik.Geometry.GeoUnitVector longitude,
            ref PrizMetrik.Geometry.GeoUnitVector latitude,
            ref double length,
            ref double width)
        {
            // Frame and length are seeded from the nominal closed slot as for a notch: longitude
            // from the slot, latitude from its I, J, K, normal as their cross product, and width
            // 0.
            PrizMetrik.Geometry.GeoClosedSlot nom = spln.GetNomClosedSlot();
            // define normal, center 
            longitude = new PrizMetrik.Geometry.GeoUnitVector(nom.LongitudeI, nom.LongitudeJ, nom.LongitudeK);
            latitude = new PrizMetrik.Geometry.GeoUnitVector(nom.I, nom.J, nom.K);
            normal = latitude.Cross(longitude);
            center = new PrizMetrik.Geometry.GeoPoint(nom.X, nom.Y, nom.Z);
            length = nom.Length;
            width = 0;
            // Only the two 3D closed slot kinds carry bottom and top planes; any other kind
            // returns with width 0 and the nominal center.
            if (spln is PrizMetrik.GdtAnalysis.GdtClosedSlot3D || spln is PrizMetrik.GdtAnalysis.GdtCompoundClosedSlot3D)
            {
                PrizMetrik.Geometry.GeoPlane bottomPlane=null;
                PrizMetrik.Geometry.GeoPlane topPlane=null;
                PrizMetrik.Geometry.GeoLine axis = new PrizMetrik.Geometry.GeoLine(); //only to make the intersection
                axis.XYZIJK(nom.X, nom.Y, nom.Z, latitude.I, latitude.J, latitude.K);
                if (spln is PrizMetrik.GdtAnalysis.GdtClosedSlot3D)
                {
                    PrizMetrik.GdtAnalysis.GdtClosedSlot3D cyl = spln as PrizMetrik.GdtAnalysis.GdtClosedSlot3D;
                    bottomPlane = cyl.GetNomBottom();
                    // Unlike the notch, both bounding planes come straight from the feature.
                    topPlane = cyl.GetNomTop();
                }
                else if (spln is PrizMetrik.GdtAnalysis.GdtCompoundClosedSlot3D)
                {
                    PrizMetrik.GdtAnalysis.GdtCompoundClosedSlot3D cyl = spln as PrizMetrik.GdtAnalysis.GdtCompoundClosedSlot3D;
                    bottomPlane = cyl.GetNomBottom();
                    topPlane = cyl.GetNomTop();
                }
                // Intersect both planes
                PrizMetrik.Geometry.GeoPoint end1 = PrizMetrik.Geometry.GeoPoint.Intersect(axis, bottomPlane);
                PrizMetrik.Geometry.GeoPoint end2 = PrizMetrik.Geometry.GeoPoint.Intersect(axis, topPlane);
                // Width is the distance between the two axis hits and the center is their
                // midpoint; a null hit leaves width 0 and the nominal center.
                if ((null != end1) && (null != end2))
                {
                    width = end2.Distance(end1);
                    center.XYZ((end2.X+end1.X)/2, (end2.Y+end1.Y)/2, (end2.Z+end1.Z)/2);
                }
            }
        }

        /// <summary>
        /// Determines the length, width and normal of a compound width
        /// </summary>
        /// <param name="spln"></param>
        /// <param name="normal"></param>
        /// <param name="length"></param>
        /// <param name="width"></param>
        internal static void SizeOfCompoundWidth(
            PrizMetrik.GdtAnalysis.GdtCompoundWidth spln,
            ref PrizMetrik.Geometry.GeoPoint center,
            ref PrizMetrik.Geometry.GeoUnitVector normal,
            ref PrizMetrik.Geometry.GeoUnitVector longitude,
            ref PrizMetrik.Geometry.GeoUnitVector latitude,
            ref double length,
            ref double width)
        {
            // Both sides must be GdtPlane features; if either cast fails, nothing is assigned and
            // every ref argument keeps the caller's value.
            PrizMetrik.GdtAnalysis.GdtPlane xPlane = spln.GetPlaneFeature1() as PrizMetrik.GdtAnalysis.GdtPlane;
            PrizMetrik.GdtAnalysis.GdtPlane yPlane = spln.GetPlaneFeature2() as PrizMetrik.GdtAnalysis.GdtPlane;
            if (null != xPlane && null != yPlane)
            {
                // Boundary points are read here from each plane and pooled unchanged below.
                PrizMetrik.Geometry.GeoPointCollection pointsX = xPlane.GetBoundaryPoints();
                PrizMetrik.Geometry.GeoPointCollection pointsY = yPlane.GetBoundaryPoints();

                // define normal, center 
                PrizMetrik.Geometry.GeoOpenSlot nom = spln.GetNomCompoundWidth();
                normal = new PrizMetrik.Geometry.GeoUnitVector(nom.I, nom.J, nom.K);
                center = new PrizMetrik.Geometry.GeoPoint(nom.X, nom.Y, nom.Z);
                PrizMetrik.Geometry.GeoPoint centerX=null, centerY=null;
                PrizMetrik.Geometry.GeoUnitVector normX=null, normY=null;
                PrizMetrik.Geometry.GeoUnitVector longX=null, latX=null;
                PrizMetrik.Geometry.GeoUnitVector longY = null, latY = null;
                double lengthX=0, lengthY=0, widthX=0, widthY=0;
                // The first plane must be sized before the direction choice, because its longitude
                // and latitude are the fallback frame.
                SizeOfPlane(xPlane, ref centerX, ref normX, ref longX, ref latX, ref lengthX, ref widthX);
                // Force into nominal direction
                PrizMetrik.Geometry.GeoUnitVector longDirX = spln.GetNomLongitude();
                // A valid nominal longitude wins, and latitude is rebuilt from the compound
                // normal; otherwise the first plane's own frame is adopted unchanged.
                if (longDirX.IsValid)
                {
                    longitude = longDirX;
                    latitude = normal.Cross(longitude);
                }
                else
                {
                    longitude = longX;
                    latitude = latX;
                }
                // The second plane is sized only for the corner fallback below; its frame is not
                // used for the measurement.
                SizeOfPlane(yPlane, ref centerY, ref normY, ref longY, ref latY, ref lengthY, ref widthY);
                // Evaluates all parameters
                //  1- maybe unify the points, to make a shared rectangle evaluation
                PrizMetrik.Geometry.GeoPointCollection points = new PrizMetrik.Geometry.GeoPointCollection();
                // Each plane adds either its boundary points or, when it has none, the four
                // corners of its SizeOfPlane rectangle, so the pooled set is never empty and the
                // min/max search sets all four bounds.
                if (pointsX.Count>0)
                {
                    foreach (PrizMetrik.Geometry.GeoPoint pr in pointsX)
                    {
                        points.Add(pr);
                    }
                }
                else
                {
                    // Make a rectangle
                    points.Add(new PrizMetrik.Geometry.GeoPoint(centerX.X + longX.I * lengthX / 2 + latX.I * widthX / 2,
                        centerX.Y + longX.J * lengthX / 2 + latX.J * widthX / 2,
                        centerX.Z + longX.K * lengthX / 2 + latX.K * widthX / 2));
                    // Corners are the plane center plus or minus half length along longitude and
                    // plus or minus half width along latitude. Example: center at the origin,
                    // longitude along X, latitude along Y, length 4 and width 2 give corners at
                    // (±2, ±1, 0); a plane of zero size gives four copies of its center.
                    points.Add(new PrizMetrik.Geometry.GeoPoint(centerX.X + longX.I * lengthX / 2 - latX.I * widthX / 2,
                        centerX.Y + longX.J * lengthX / 2 - latX.J * widthX / 2,
                        centerX.Z + longX.K * lengthX / 2 - latX.K * widthX / 2));
                    points.Add(new PrizMetrik.Geometry.GeoPoint(centerX.X - longX.I * lengthX / 2 + latX.I * widthX / 2,
                        centerX.Y - longX.J * lengthX / 2 + latX.J * widthX / 2,
                        centerX.Z - longX.K * lengthX / 2 + latX.K * widthX / 2));
                    points.Add(new PrizMetrik.Geometry.GeoPoint(centerX.X - longX.I * lengthX / 2 - latX.I * widthX / 2,
                        centerX.Y - longX.J * lengthX / 2 - latX.J * widthX / 2,
                        centerX.Z - longX.K * lengthX / 2 - latX.K * widthX / 2));
                }
                // The second plane is pooled the same way, from its own frame and size.
                if (pointsY.Count>0)
                {
                    foreach (PrizMetrik.Geometry.GeoPoint pr in pointsY)
                    {
                        points.Add(pr);
                    }
                }
                else
                {
                    // Make a rectangle
                    points.Add(new PrizMetrik.Geometry.GeoPoint(centerY.X + longY.I * lengthY / 2 + latY.I * widthY / 2,
                        centerY.Y + longY.J * lengthY / 2 + latY.J * widthY / 2,
                        centerY.Z + longY.K * lengthY / 2 + latY.K * widthY / 2));
                    points.Add(new PrizMetrik.Geometry.GeoPoint(centerY.X + longY.I * lengthY / 2 - latY.I * widthY / 2,
                        centerY.Y + longY.J * lengthY / 2 - latY.J * widthY / 2,
                        centerY.Z + longY.K * lengthY / 2 - latY.K * widthY / 2));
                    points.Add(new PrizMetrik.Geometry.GeoPoint(centerY.X - longY.I * lengthY / 2 + latY.I * widthY / 2,
                        centerY.Y - longY.J * lengthY / 2 + latY.J * widthY / 2,
                        centerY.Z - longY.K * lengthY / 2 + latY.K * widthY / 2));
                    points.Add(new PrizMetrik.Geometry.GeoPoint(centerY.X - longY.I * lengthY / 2 - latY.I * widthY / 2,
                        centerY.Y - longY.J * lengthY / 2 - latY.J * widthY / 2,
                        centerY.Z - longY.K * lengthY / 2 - latY.K * widthY / 2));
                }

                // 2 - analyze the rectangle size
                PrizMetrik.Geometry.GeoVector vecLong = new PrizMetrik.Geometry.GeoVector(longitude.I, longitude.J, longitude.K);
                // Points from both planes are measured in the one chosen frame, so length and
                // width describe a single rectangle enclosing both faces once projected onto that
                // frame.
                PrizMetrik.Geometry.GeoVector vecLat = new PrizMetrik.Geometry.GeoVector(latitude.I, latitude.J, latitude.K);
                double maxLong = double.MinValue, minLong = double.MaxValue;
                double maxLat = double.MinValue, minLat = double.MaxValue;
                for (int ii = 0; ii < points.Count;ii++)
                {
                    PrizMetrik.Geometry.GeoVector vecPart = new PrizMetrik.Geometry.GeoVector(center, points[ii]);
                    double measLat = vecPart.Dot(vecLat);
                    double measLong = vecPart.Dot(vecLong);
                    if (measLat > maxLat)
                    {
                        maxLat = measLat;
                    }
                    if (measLat < minLat)
                    {
                        minLat = measLat;
                    }
                    if (measLong>maxLong)
                    {
                        maxLong = measLong;
                    }
                    if (measLong<minLong)
                    {
                        minLong = measLong;
                    }
                }
                // As in SizeOfPlane, the midpoints of the extremes shift the nominal center to the
                // middle of the enclosing rectangle; the center's offset along the normal is left
                // untouched.
                double deltaLat = (maxLat+minLat) / 2;
                double deltaLong = (maxLong+minLong) / 2;
                center.XYZ(center.X+ vecLat.I*deltaLat + vecLong.I*deltaLong,
                    center.Y + vecLat.J * deltaLat + vecLong.J * deltaLong,
                    center.Z + vecLat.K * deltaLat + vecLong.K * deltaLong);
                length = maxLong - minLong;
                width = maxLat - minLat;
            }
        }


        /// <summary>
        /// Determines the length, width and normal of a compound wedge
        /// </summary>
        /// <param name="spln"></param>
        /// <param name="normal"></param>
        /// <param name="length"></param>
        /// <param name="width"></param>
        internal static void SizeOfCompoundWedge(
            PrizMetrik.GdtAnalysis.GdtCompoundWedge spln,
            ref PrizMetrik.Geometry.GeoPoint center,
            ref PrizMetrik.Geometry.GeoUnitVector normal,
            ref PrizMetrik.Geometry.GeoUnitVector longitude,
            ref PrizMetrik.Geometry.GeoUnitVector latitude,
            ref double length,
            ref double width)
        {
            // Uses the same pooling scheme as SizeOfCompoundWidth, but takes its nominal frame
            // from the compound wedge; if either side is not a GdtPlane, nothing is assigned.
            PrizMetrik.GdtAnalysis.GdtPlane xPlane = spln.GetPlaneFeature1() as PrizMetrik.GdtAnalysis.GdtPlane;
            PrizMetrik.GdtAnalysis.GdtPlane yPlane = spln.GetPlaneFeature2() as PrizMetrik.GdtAnalysis.GdtPlane;
            if (null != xPlane && null != yPlane)
            {
                PrizMetrik.Geometry.GeoPointCollection pointsX = xPlane.GetBoundaryPoints();
                PrizMetrik.Geometry.GeoPointCollection pointsY = yPlane.GetBoundaryPoints();

                // define normal, center 
                PrizMetrik.Geometry.GeoWedge nom = spln.GetNomCompoundWedge();
                normal = new PrizMetrik.Geometry.GeoUnitVector(nom.I, nom.J, nom.K);
                center = new PrizMetrik.Geometry.GeoPoint(nom.X, nom.Y, nom.Z);
                PrizMetrik.Geometry.GeoPoint centerX = null, centerY = null;
                PrizMetrik.Geometry.GeoUnitVector normX = null, normY = null;
                PrizMetrik.Geometry.GeoUnitVector longX = null, latX = null;
                PrizMetrik.Geometry.GeoUnitVector longY = null, latY = null;
                double lengthX = 0, lengthY = 0, widthX = 0, widthY = 0;
                SizeOfPlane(xPlane, ref centerX, ref normX, ref longX, ref latX, ref lengthX, ref widthX);
                // Force into nominal direction
                PrizMetrik.Geometry.GeoUnitVector longDirX = new PrizMetrik.Geometry.GeoUnitVector(nom.DirectionI, nom.DirectionJ, nom.DirectionK);
                if (longDirX.IsValid)
                {
                    longitude = longDirX;
                    latitude = normal.Cross(longitude);
                }
                else
                {
                    longitude = longX;
                    latitude = latX;
                }
                // Sized only so its corners can stand in when it has no boundary points.
                SizeOfPlane(yPlane, ref centerY, ref normY, ref longY, ref latY, ref lengthY, ref widthY);
                // Evaluates all parameters
                //  1- maybe unify the points, to make a shared rectangle evaluation
                PrizMetrik.Geometry.GeoPointCollection points = new PrizMetrik.Geometry.GeoPointCollection();
                // Each plane adds its boundary points or its four rectangle corners, so the set is
                // never empty when the extremes are sought.
                if (pointsX.Count > 0)
                {
                    foreach (PrizMetrik.Geometry.GeoPoint pr in pointsX)
                    {
                        points.Add(pr);
                    }
                }
                else
                {
                    // Make a rectangle
                    points.Add(new PrizMetrik.Geometry.GeoPoint(centerX.X + longX.I * lengthX / 2 + latX.I * widthX / 2,
                        centerX.Y + longX.J * lengthX / 2 + latX.J * widthX / 2,
                        centerX.Z + longX.K * lengthX / 2 + latX.K * widthX / 2));
                    points.Add(new PrizMetrik.Geometry.GeoPoint(centerX.X + longX.I * lengthX / 2 - latX.I * widthX / 2,
                        centerX.Y + longX.J * lengthX / 2 - latX.J * widthX / 2,
                        centerX.Z + longX.K * lengthX / 2 - latX.K * widthX / 2));
                    points.Add(new PrizMetrik.Geometry.GeoPoint(centerX.X - longX.I * lengthX / 2 + latX.I * widthX / 2,
                        centerX.Y - longX.J * lengthX / 2 + latX.J * widthX / 2,
                        centerX.Z - longX.K * lengthX / 2 + latX.K * widthX / 2));
                    points.Add(new PrizMetrik.Geometry.GeoPoint(centerX.X - longX.I * lengthX / 2 - latX.I * widthX / 2,
                        centerX.Y - longX.J * lengthX / 2 - latX.J * widthX / 2,
                        centerX.Z - longX.K * lengthX / 2 - latX.K * widthX / 2));
                }
                if (pointsY.Count > 0)
                {
                    foreach (PrizMetrik.Geometry.GeoPoint pr in pointsY)
                    {
                        points.Add(pr);
                    }
                }
                else
                {
                    // Make a rectangle
                    points.Add(new PrizMetrik.Geometry.GeoPoint(centerY.X + longY.I * lengthY / 2 + latY.I * widthY / 2,
                        centerY.Y + longY.J * lengthY / 2 + latY.J * widthY / 2,
                        centerY.Z + longY.K * lengthY / 2 + latY.K * widthY / 2));
                    points.Add(new PrizMetrik.Geometry.GeoPoint(centerY.X + longY.I * lengthY / 2 - latY.I * widthY / 2,
                        centerY.Y + longY.J * lengthY / 2 - latY.J * widthY / 2,
                        centerY.Z + longY.K * lengthY / 2 - latY.K * widthY / 2));
                    points.Add(new PrizMetrik.Geometry.GeoPoint(centerY.X - longY.I * lengthY / 2 + latY.I * widthY / 2,
                        centerY.Y - longY.J * lengthY / 2 + latY.J * widthY / 2,
                        centerY.Z - longY.K * lengthY / 2 + latY.K * widthY / 2));
                    points.Add(new PrizMetrik.Geometry.GeoPoint(centerY.X - longY.I * lengthY / 2 - latY.I * widthY / 2,
                        centerY.Y - longY.J * lengthY / 2 - latY.J * widthY / 2,
                        centerY.Z - longY.K * lengthY / 2 - latY.K * widthY / 2));
                }

                // 2 - analyze the rectangle size
                PrizMetrik.Geometry.GeoVector vecLong = new PrizMetrik.Geometry.GeoVector(longitude.I, longitude.J, longitude.K);
                // Both planes' points are measured in the single chosen frame, relative to the
                // nominal wedge center.
                PrizMetrik.Geometry.GeoVector vecLat = new PrizMetrik.Geometry.GeoVector(latitude.I, latitude.J, latitude.K);
                double maxLong = double.MinValue, minLong = double.MaxValue;
                double maxLat = double.MinValue, minLat = double.MaxValue;
                for (int ii = 0; ii < points.Count; ii++)
                {
                    PrizMetrik.Geometry.GeoVector vecPart = new PrizMetrik.Geometry.GeoVector(center, points[ii]);
                    double measLat = vecPart.Dot(vecLat);
                    double measLong = vecPart.Dot(vecLong);
                    if (measLat > maxLat)
                    {
                        maxLat = measLat;
                    }
                    if (measLat < minLat)
                    {
                        minLat = measLat;
                    }
                    if (measLong > maxLong)
                    {
                        maxLong = measLong;
                    }
                    if (measLong < minLong)
                    {
                        minLong = measLong;
                    }
                }
                // The middle of the enclosing rectangle becomes the new center; length and width
                // are its extents along longitude and latitude.
                double deltaLat = (maxLat + minLat) / 2;
                double deltaLong = (maxLong + minLong) / 2;
                center.XYZ(center.X + vecLat.I * deltaLat + vecLong.I * deltaLong,
                    center.Y + vecLat.J * deltaLat + vecLong.J * deltaLong,
                    center.Z + vecLat.K * deltaLat + vecLong.K * deltaLong);
                length = maxLong - minLong;
                width = maxLat - minLat;
            }
        }


        /// <summary>
        /// Determines the length a normal of a cylinder
        /// </summary>
        /// <param name="scyl"></param>
        /// <param name="normal"></param>
        /// <param name="length"></param>
        internal static void SizeOfCylinder(
            PrizMetrik.GdtAnalysis.GdtSimpleCylinder scyl,
            bool isProjected, double projectZone,
            ref PrizMetrik.Geometry.GeoPoint center,
            ref PrizMetrik.Geometry.GeoUnitVector normal,
            ref double length,
            ref PrizMetrik.Geometry.GeoPoint end1,
            ref PrizMetrik.Geometry.GeoPoint end2)
        {
            // Normal and center start from the nominal cylinder and length at 0; end1 and end2 are
            // assigned only when both end planes are hit, otherwise they keep the caller's values.
            PrizMetrik.Geometry.GeoCylinder nom = scyl.GetNomCylinder();
            // define normal, center and length
            normal = new PrizMetrik.Geometry.GeoUnitVector(nom.I, nom.J, nom.K);
            center = new PrizMetrik.Geometry.GeoPoint(nom.X, nom.Y, nom.Z);
            length = 0;
            // Only GdtCylinder and GdtBestfitCylinder have bottom and top planes; any other kind
            // returns length 0.
            if (scyl is PrizMetrik.GdtAnalysis.GdtCylinder || scyl is PrizMetrik.GdtAnalysis.GdtBestfitCylinder)
            {
                PrizMetrik.Geometry.GeoPlane bottomPlane = null;
                PrizMetrik.Geometry.GeoPlane topPlane = null;
                PrizMetrik.Geometry.GeoLine axis = new PrizMetrik.Geometry.GeoLine(); //only to make the intersection
                // The axis line runs through the nominal point along the nominal direction and is
                // intersected with the two end planes.
                axis.XYZIJK(nom.X, nom.Y, nom.Z, nom.I, nom.J, nom.K);
                if (scyl is PrizMetrik.GdtAnalysis.GdtCylinder)
                {
                    PrizMetrik.GdtAnalysis.GdtCylinder cyl = scyl as PrizMetrik.GdtAnalysis.GdtCylinder;
                    bottomPlane = cyl.GetNomBottom();
                    topPlane = cyl.GetNomTop();
                }
                else if (scyl is PrizMetrik.GdtAnalysis.GdtBestfitCylinder)
                {
                    PrizMetrik.GdtAnalysis.GdtBestfitCylinder cyl = scyl as PrizMetrik.GdtAnalysis.GdtBestfitCylinder;
                    bottomPlane = cyl.GetNomBottom();
                    topPlane = cyl.GetNomTop();
                }
                // Intersect both planes
                PrizMetrik.Geometry.GeoPoint e1 = PrizMetrik.Geometry.GeoPoint.Intersect(axis, bottomPlane);
                PrizMetrik.Geometry.GeoPoint e2 = PrizMetrik.Geometry.GeoPoint.Intersect(axis, topPlane);
                // A null intersection skips the end and center update and leaves length at 0.
                if ((null != e1) && (null != e2))
                {
                    length = e1.Distance(e2);
                    // With a projected zone, the length grows by projectZone and e2 is moved that
                    // far beyond its hit, along the direction from e1 to e2. Example: e1 at z 0,
                    // e2 at z 20 and projectZone 5 give length 25 and e2 at z 25.
                    if (isProjected)
                    {
                        length = length + projectZone;
                        // The direction must be taken before e2 is moved, since the next line
                        // overwrites e2's coordinates.
                        PrizMetrik.Geometry.GeoUnitVector axisN = new PrizMetrik.Geometry.GeoUnitVector(e1, e2);
                        e2.XYZ(e1.X + axisN.I * length, e1.Y + axisN.J * length, e1.Z + axisN.K * length);
                    }
                    // The ends are handed out in reverse, so end1 is the top or projected end and
                    // end2 the bottom end; end1 refers to the same point object that was moved
                    // above.
                    end1 = e2; // swapped values, to satisfy orientation start from end1
                    end2 = e1;
                    // The center is the midpoint of the possibly extended segment, so a projected
                    // zone shifts it too; in the example above it lands at z 12.5.
                    center.XYZ((e2.X + e1.X) / 2, (e2.Y + e1.Y) / 2, (e2.Z + e1.Z) / 2);
                }
            }
        }
        #endregion
    }
}
