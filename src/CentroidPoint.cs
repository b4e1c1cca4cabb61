/*
 * Finds the position, direction and relative placement of measured GD&T features by reading their
 * actual or nominal geometry. GetPoint and GetNomPoint return a feature's reference point from its
 * actual or nominal geometry, and GetVector returns its direction. GetActFeatureTransform turns
 * two features of the same kind into coordinate frames and combines them into one transform. Each
 * method picks its branch by the runtime type of the feature, and the first matching test wins.
 * Compound holes defer to their narrowest cylinder, found by nominal radius, and patterns defer to
 * their first sub-feature. The class keeps no state between calls, so calls may come in any order.
 */
using System;
using System.Linq;
using PrizMetrik.GdtAnalysis;
using PrizMetrik.Geometry;
using System.Runtime.InteropServices;

namespace SolidWorks.ToleranceAnalysisMinMax
{
    /// <summary>
    /// Gives the class a fixed GUID so COM interop sees the same identity every time the assembly
    /// is registered.
    /// </summary>
    [Guid("5B50600E-DBC3-4481-BDF1-1868C67B12D8")]
    public class CentroidPoint
    {
        public CentroidPoint()
        {
        }
        /// <summary>
        /// Returns the feature's reference point from its actual (measured) geometry. A null
        /// feature gives a default-constructed point, while an unsupported type gives null, so
        /// callers must handle both. The new point is filled by XYZ rather than returning the
        /// geometry's own point object, except in the compound-hole branch, which returns whatever
        /// the recursive call returns.
        /// </summary>
        public GeoPoint GetPoint(GdtFeature feature)
        {
            // This default instance is what comes back when the feature is null or when a compound
            // hole has no usable cylinder.
            GeoPoint point = new GeoPoint();
            if (feature != null)
            {
                // The type tests run in this order and stop at the first match, so a feature that
                // satisfies two tests takes the earlier branch. Reordering the tests can change
                // the result for such a feature.
                if (feature is GdtSimpleCircle)
                {
                    // For circle-like features the reference point is the centre stored in X, Y, Z
                    // of the actual fitted geometry.
                    GeoCircle circle = (feature as GdtSimpleCircle).GetActCircle();
                    point.XYZ(circle.X, circle.Y, circle.Z);
                }
                else if (feature is GdtSimpleClosedSlot)
                {
                    GeoClosedSlot slot = (feature as GdtSimpleClosedSlot).GetActClosedSlot();
                    point.XYZ(slot.X, slot.Y, slot.Z);
                }
                else if (feature is GdtSimpleNotch)
                {
                    GeoNotch notch = (feature as GdtSimpleNotch).GetActNotch();
                    point.XYZ(notch.X, notch.Y, notch.Z);
                }
                else if (feature is GdtSimpleCone)
                {
                    // The cone branch starts with the cone's stored X, Y, Z. That value stays the
                    // result unless the richer GdtCone data below lets the code compute a midpoint
                    // instead.
                    GdtSimpleCone cone = feature as GdtSimpleCone;
                    GeoCone geoCone = cone.GetActCone();
                    point.XYZ(geoCone.X, geoCone.Y, geoCone.Z);
                    // Only a GdtCone exposes top and bottom bounding planes. A cone that passes
                    // the GdtSimpleCone test without being a GdtCone keeps the stored point.
                    if (cone is GdtCone)
                    {
                        GdtCone localCone = cone as GdtCone;
                        // The bounding planes come from the nominal definition even though the
                        // cone axis is the actual one. The midpoint is therefore measured along
                        // the actual axis between the nominal top and bottom.
                        GeoPlane top = localCone.GetNomTop();
                        GeoPlane bottom = localCone.GetNomBottom();
                        // Both planes must exist and report IsValid. If either fails, the stored
                        // cone point is kept and no intersection is attempted.
                        if (top != null && top.IsValid && bottom != null && bottom.IsValid)
                        {
                            GeoLine line = new GeoLine();
                            // Builds an infinite line through the cone's stored point along its
                            // axis direction I, J, K, so it can be cut by the two planes.
                            line.XYZIJK(geoCone.X, geoCone.Y, geoCone.Z, geoCone.I, geoCone.J, geoCone.K);
                            GeoPoint topPnt = GeoPoint.Intersect(line, top);
                            GeoPoint botPnt = GeoPoint.Intersect(line, bottom);
                            // Intersect may give null, for example when the axis is parallel to a
                            // plane. In that case the stored cone point is kept rather than a
                            // half-computed midpoint.
                            if (topPnt != null && botPnt != null)
                            {
                                // Takes the average of the two plane hits. For example, with the
                                // axis along Z, top at z = 10 and bottom at z = 2, the result is z
                                // = (10 + 2) / 2 = 6, halfway along the cone's length.
                                point.XYZ((topPnt.X + botPnt.X) / 2, (topPnt.Y + botPnt.Y) / 2, (topPnt.Z + botPnt.Z) / 2);
                            }
                        }
                    }
                }
                else if (feature is GdtSimpleCylinder)
                {
                    // For a cylinder the point is the stored axis point of the actual fit, not a
                    // midpoint along its length as the cone branch computes.
                    GeoCylinder cylinder = (feature as GdtSimpleCylinder).GetActCylinder();
                    point.XYZ(cylinder.X, cylinder.Y, cylinder.Z);
                }
                else if (feature is GdtSimpleEllipse)
                {
                    GeoEllipse ellipse = (feature as GdtSimpleEllipse).GetActEllipse();
                    point.XYZ(ellipse.X, ellipse.Y, ellipse.Z);
                }
                else if (feature is GdtSimpleLine)
                {
                    // A line gives its stored X, Y, Z, which is one point on the line rather than
                    // a centre.
                    GeoLine line = (feature as GdtSimpleLine).GetActLine();
                    point.XYZ(line.X, line.Y, line.Z);
                }
                else if (feature is GdtSimplePlane)
                {
                    // A plane likewise gives its stored X, Y, Z, a point lying on the fitted
                    // plane.
                    GeoPlane plane = (feature as GdtSimplePlane).GetActPlane();
                    point.XYZ(plane.X, plane.Y, plane.Z);
                }
                else if (feature is GdtSimplePoint)
                {
                    GeoPoint fpoint = (feature as GdtSimplePoint).GetActPoint();
                    point.XYZ(fpoint.X, fpoint.Y, fpoint.Z);
                }
                else if (feature is GdtSimpleSphere)
                {
                    GeoSphere sphere = (feature as GdtSimpleSphere).GetActSphere();
                    point.XYZ(sphere.X, sphere.Y, sphere.Z);
                }
                else if (feature is GdtEdgePoint)
                {
                    // Edge points return their actual point directly, the same way as simple
                    // points.
                    GeoPoint epnt = (feature as GdtEdgePoint).GetActPoint();
                    point.XYZ(epnt.X, epnt.Y, epnt.Z);
                }
                else if (feature is GdtOpenSlot)
                {
                    GeoOpenSlot slot = (feature as GdtOpenSlot).GetActOpenSlot();
                    point.XYZ(slot.X, slot.Y, slot.Z);
                }
                else if (feature is GdtCompoundWidth)
                {
                    // Compound widths are read back as a GeoOpenSlot, so their point comes from
                    // the same fields an open slot uses.
                    GeoOpenSlot slot = (feature as GdtCompoundWidth).GetActCompoundWidth();
                    point.XYZ(slot.X, slot.Y, slot.Z);
                }
                else if (feature is GdtCompoundWedge)
                {
                    // Wedges give the stored X, Y, Z of the actual compound wedge.
                    GeoWedge wedge = (feature as GdtCompoundWedge).GetActCompoundWedge();
                    point.XYZ(wedge.X, wedge.Y, wedge.Z);
                }
                else if (feature is GdtCompoundHole)
                {
                    // A compound hole has no single point of its own. It delegates to the
                    // sub-feature cylinder with the smallest nominal radius.
                    GdtAppliedFeatureCollection collection = (feature as GdtCompoundHole).GetSubFeatures();
                    // Starts the search above any real radius, so the first cylinder found always
                    // replaces it.
                    double minRadius = 1e100;
                    GdtSimpleCylinder innerSimpForBase = null;
                    for (int i = 0; i < collection.Count; i++)
                    {
                        // Only GdtCylinder sub-features take part. Other sub-features in the
                        // collection are skipped.
                        if (collection[i].Feature is GdtCylinder)
                        {
                            GeoCylinder cyl = (collection[i].Feature as GdtCylinder).GetNomCylinder();
                            // The radius used is the nominal one even in this actual-point method,
                            // so the choice of cylinder does not depend on measurement. The
                            // comparison is strict, so ties keep the earlier entry: radii 5, 3, 3
                            // select index 1.
                            if (cyl.R < minRadius)
                            {
                                minRadius = cyl.R;
                                // The chosen cylinder is recast as GdtSimpleCylinder for the
                                // recursive call. If that cast gives null, the search result is
                                // lost for this entry.
                                innerSimpForBase = collection[i].Feature as GdtSimpleCylinder;
                            }
                        }
                    }
                    // With no qualifying cylinder, for example an empty collection, the default
                    // point from the start of the method is returned.
                    if (innerSimpForBase != null)
                    {
                        // Recursing with the cylinder lands in the GdtSimpleCylinder branch, so
                        // the hole's point is that cylinder's actual axis point.
                        point = GetPoint(innerSimpForBase);
                    }
                }
                else
                {
                    // Any type not listed above gives null, unlike a null feature, which gives the
                    // default point.
                    point = null;
                }
            }
            return point;
        }
        /// <summary>
        /// Returns the feature's direction as a unit vector, usually the I, J, K of its actual
        /// geometry. Like GetPoint, a null feature gives a default vector and an unsupported type
        /// gives null. It also handles patterns, which GetPoint does not.
        /// </summary>
        public GeoUnitVector GetVector(GdtFeature feature)
        {
            // Returned as-is for a null feature, an empty pattern, or a compound hole with no
            // usable cylinder.
            GeoUnitVector vector = new GeoUnitVector();
            if (feature != null)
            {
                if (feature is GdtSimpleCircle)
                {
                    GeoCircle circle = (feature as GdtSimpleCircle).GetActCircle();
                    vector.IJK(circle.I, circle.J, circle.K);
                }
                else if (feature is GdtSimpleClosedSlot)
                {
                    GeoClosedSlot slot = (feature as GdtSimpleClosedSlot).GetActClosedSlot();
                    vector.IJK(slot.I, slot.J, slot.K);
                }
                else if (feature is GdtSimpleNotch)
                {
                    GeoNotch notch = (feature as GdtSimpleNotch).GetActNotch();
                    vector.IJK(notch.I, notch.J, notch.K);
                }
                else if (feature is GdtSimpleCone)
                {
                    // The cone direction is its axis. No midpoint work is needed here because
                    // direction does not depend on the bounding planes.
                    GeoCone cone = (feature as GdtSimpleCone).GetActCone();
                    vector.IJK(cone.I, cone.J, cone.K);
                }
                else if (feature is GdtSimpleCylinder)
                {
                    GeoCylinder cylinder = (feature as GdtSimpleCylinder).GetActCylinder();
                    vector.IJK(cylinder.I, cylinder.J, cylinder.K);
                }
                else if (feature is GdtSimpleEllipse)
                {
                    GeoEllipse ellipse = (feature as GdtSimpleEllipse).GetActEllipse();
                    vector.IJK(ellipse.I, ellipse.J, ellipse.K);
                }
                else if (feature is GdtLine)
                {
                    // Tested before GdtSimpleLine, so a feature matching both uses the nominal
                    // normal of the GdtLine instead of the actual line direction. This is the only
                    // nominal value read in this method.
                    GeoUnitVector nominal = (feature as GdtLine).GetNomNormal();
                    vector.IJK(nominal.I, nominal.J, nominal.K);
                }
                else if (feature is GdtSimpleLine)
                {
                    GeoLine line = (feature as GdtSimpleLine).GetActLine();
                    // Other simple lines use the direction of the actual fitted line.
                    vector.IJK(line.I, line.J, line.K);
                }
                else if (feature is GdtSimplePlane)
                {
                    GeoPlane plane = (feature as GdtSimplePlane).GetActPlane();
                    // A plane's I, J, K is used as its direction, taken as the plane normal from
                    // the geometry.
                    vector.IJK(plane.I, plane.J, plane.K);
                }
                else if (feature is GdtPoint)
                {
                    // Tested before the plain GdtSimplePoint branch, so a GdtPoint uses its
                    // measured vector while other simple points fall through to the fixed default.
                    GeoUnitVector v = (feature as GdtSimplePoint).GetActVector();
                    vector.IJK(v.I, v.J, v.K);
                }
                else if (feature is GdtSimplePoint)
                {
                    // Points without a vector of their own get +Z, so every simple point still
                    // yields a direction.
                    vector.IJK(0, 0, 1);
                }
                else if (feature is GdtSimpleSphere)
                {
                    // A sphere has no axis, so it uses the same fixed +Z as plain points.
                    vector.IJK(0, 0, 1);
                }
                else if (feature is GdtEdgePoint)
                {
                    GeoUnitVector v = (feature as GdtEdgePoint).GetActVector();
                    // Edge points carry their own measured vector, which is copied component by
                    // component.
                    vector.IJK(v.I, v.J, v.K);
                }
                else if (feature is GdtOpenSlot)
                {
                    GeoOpenSlot slot = (feature as GdtOpenSlot).GetActOpenSlot();
                    vector.IJK(slot.I, slot.J, slot.K);
                }
                else if (feature is GdtCompoundWidth)
                {
                    // Compound widths reuse open-slot geometry, as in GetPoint.
                    GeoOpenSlot slot = (feature as GdtCompoundWidth).GetActCompoundWidth();
                    vector.IJK(slot.I, slot.J, slot.K);
                }
                else if (feature is GdtCompoundWedge)
                {
                    GeoWedge wedge = (feature as GdtCompoundWedge).GetActCompoundWedge();
                    vector.IJK(wedge.I, wedge.J, wedge.K);
                }
                else if (feature is GdtCompoundHole)
                {
                    // Uses the same smallest-nominal-radius search as GetPoint, so the point and
                    // the vector of a compound hole come from the same cylinder.
                    GdtAppliedFeatureCollection collection = (feature as GdtCompoundHole).GetSubFeatures();
                    double minRadius = 1e100;
                    GdtSimpleCylinder innerSimpForVect = null;
                    for (int i = 0; i < collection.Count; i++)
                    {
                        if (collection[i].Feature is GdtCylinder)
                        {
                            GeoCylinder cyl = (collection[i].Feature as GdtCylinder).GetNomCylinder();
                            if (cyl.R < minRadius)
                            {
                                minRadius = cyl.R;
                                innerSimpForVect = collection[i].Feature as GdtSimpleCylinder;
                            }
                        }
                    }
                    if (innerSimpForVect != null)
                    {
                        // The recursive call reaches the cylinder branch and returns that
                        // cylinder's actual axis direction.
                        vector = GetVector(innerSimpForVect);
                    }
                }
                else if (feature is GdtPattern)
                {
                    // A pattern is given the direction of its first sub-feature only. All members
                    // are treated as sharing one orientation, and later members are not examined.
                    GdtAppliedFeatureCollection coll = (feature as GdtPattern).GetSubFeatures();
                    if(coll.Count > 0)
                    {
                        // A null first entry leaves the default vector. The code does not fall
                        // back to the next entry.
                        if (coll[0].Feature != null)
                        {
                            GdtFeature fea = coll[0].Feature;
                            // Recursion lets the first member be any supported type, including a
                            // compound hole or another pattern, which is resolved the same way.
                            vector = GetVector(fea);
                        }
                    }
                }
                else
                {
                    // Unsupported types give null, as in GetPoint.
                    vector = null;
                }
            }
            return vector;
        }

        /// <summary>
        /// Same dispatch as GetPoint, but every branch reads the nominal (designed) geometry
        /// through the GetNom calls. Null and unsupported inputs behave the same as in GetPoint:
        /// default point and null.
        /// </summary>
        public GeoPoint GetNomPoint(GdtFeature feature)
        {
            GeoPoint point = new GeoPoint();
            if (feature != null)
            {
                if (feature is GdtSimpleCircle)
                {
                    GeoCircle circle = (feature as GdtSimpleCircle).GetNomCircle();
                    point.XYZ(circle.X, circle.Y, circle.Z);
                }
                else if (feature is GdtSimpleClosedSlot)
                {
                    GeoClosedSlot slot = (feature as GdtSimpleClosedSlot).GetNomClosedSlot();
                    point.XYZ(slot.X, slot.Y, slot.Z);
                }
                else if (feature is GdtSimpleNotch)
                {
                    GeoNotch notch = (feature as GdtSimpleNotch).GetNomNotch();
                    point.XYZ(notch.X, notch.Y, notch.Z);
                }
                else if (feature is GdtSimpleCone)
                {
                    GdtSimpleCone cone = feature as GdtSimpleCone;
                    // Starts from the nominal cone's stored point. Both the axis and the bounding
                    // planes are now nominal, so the midpoint is fully nominal.
                    GeoCone geoCone = cone.GetNomCone();
                    point.XYZ(geoCone.X, geoCone.Y, geoCone.Z);
                    if (cone is GdtCone)
                    {
                        GdtCone localCone = cone as GdtCone;
                        GeoPlane top = localCone.GetNomTop();
                        GeoPlane bottom = localCone.GetNomBottom();
                        if (top != null && top.IsValid && bottom != null && bottom.IsValid)
                        {
                            GeoLine line = new GeoLine();
                            line.XYZIJK(geoCone.X, geoCone.Y, geoCone.Z, geoCone.I, geoCone.J, geoCone.K);
                            GeoPoint topPnt = GeoPoint.Intersect(line, top);
                            GeoPoint botPnt = GeoPoint.Intersect(line, bottom);
                            if (topPnt != null && botPnt != null)
                            {
                                // Same midpoint as in GetPoint: with planes cut at z = 10 and z =
                                // 2 along a Z axis, the result is z = 6.
                                point.XYZ((topPnt.X + botPnt.X) / 2, (topPnt.Y + botPnt.Y) / 2, (topPnt.Z + botPnt.Z) / 2);
                            }
                        }
                    }
                }
                else if (feature is GdtSimpleCylinder)
                {
                    GeoCylinder cylinder = (feature as GdtSimpleCylinder).GetNomCylinder();
                    point.XYZ(cylinder.X, cylinder.Y, cylinder.Z);
                }
                else if (feature is GdtSimpleEllipse)
                {
                    GeoEllipse ellipse = (feature as GdtSimpleEllipse).GetNomEllipse();
                    point.XYZ(ellipse.X, ellipse.Y, ellipse.Z);
                }
                else if (feature is GdtSimpleLine)
                {
                    GeoLine line = (feature as GdtSimpleLine).GetNomLine();
                    point.XYZ(line.X, line.Y, line.Z);
                }
                else if (feature is GdtSimplePlane)
                {
                    GeoPlane plane = (feature as GdtSimplePlane).GetNomPlane();
                    point.XYZ(plane.X, plane.Y, plane.Z);
                }
                else if (feature is GdtSimplePoint)
                {
                    GeoPoint fpoint = (feature as GdtSimplePoint).GetNomPoint();
                    point.XYZ(fpoint.X, fpoint.Y, fpoint.Z);
                }
                else if (feature is GdtSimpleSphere)
                {
                    GeoSphere sphere = (feature as GdtSimpleSphere).GetNomSphere();
                    point.XYZ(sphere.X, sphere.Y, sphere.Z);
                }
                else if (feature is GdtEdgePoint)
                {
                    GeoPoint epnt = (feature as GdtEdgePoint).GetNomPoint();
                    point.XYZ(epnt.X, epnt.Y, epnt.Z);
                }
                else if (feature is GdtOpenSlot)
                {
                    GeoOpenSlot slot = (feature as GdtOpenSlot).GetNomOpenSlot();
                    point.XYZ(slot.X, slot.Y, slot.Z);
                }
                else if (feature is GdtCompoundWidth)
                {
                    GeoOpenSlot slot = (feature as GdtCompoundWidth).GetNomCompoundWidth();
                    point.XYZ(slot.X, slot.Y, slot.Z);
                }
                else if (feature is GdtCompoundWedge)
                {
                    GeoWedge wedge = (feature as GdtCompoundWedge).GetNomCompoundWedge();
                    point.XYZ(wedge.X, wedge.Y, wedge.Z);
                }
                else if (feature is GdtCompoundHole)
                {
                    // Same smallest-radius cylinder search as the other methods. Because the
                    // search already uses nominal radii, all three methods pick the same cylinder
                    // for a given hole.
                    GdtAppliedFeatureCollection collection = (feature as GdtCompoundHole).GetSubFeatures();
                    double minRadius = 1e100;
                    GdtSimpleCylinder innerSimpForNomPoint = null;
                    for (int i = 0; i < collection.Count; i++)
                    {
                        if (collection[i].Feature is GdtCylinder)
                        {
                            GeoCylinder cyl = (collection[i].Feature as GdtCylinder).GetNomCylinder();
                            if (cyl.R < minRadius)
                            {
                                minRadius = cyl.R;
                                innerSimpForNomPoint = collection[i].Feature as GdtSimpleCylinder;
                            }
                        }
                    }
                    if (innerSimpForNomPoint != null)
                    {
                        // Recursing gives the chosen cylinder's nominal axis point.
                        point = GetNomPoint(innerSimpForNomPoint);
                    }
                }
                else
                {
                    point = null;
                }
            }
            return point;
        }

        /// <summary>
        /// Builds a coordinate frame for each of two features of the same kind and combines them
        /// into one transform. Each frame's origin is the feature's actual point, and its in-plane
        /// axes are derived from the feature's direction. If either feature is null, or the two are
        /// of different kinds, the default-constructed transform is returned unchanged.
        /// </summary>
        public GeoTransform GetActFeatureTransform(GdtFeature feature1, GdtFeature feature2)
        {
            // The result for null inputs, mismatched kinds, or a compound-hole pair with no usable
            // cylinders.
            GeoTransform transform = new GeoTransform();

            if (feature1 != null && feature2 != null)
            {
                // Both features must pass the same type test. A circle paired with a cylinder
                // falls through every branch and gives the default transform.
                if (feature1 is GdtSimpleCircle && feature2 is GdtSimpleCircle)
                {
                    // The numbering is crossed: circle1 comes from feature2 and circle2 from
                    // feature1. As a result, part1 below is feature1's frame and part2 is
                    // feature2's frame.
                    GeoCircle circle1 = (feature2 as GdtSimpleCircle).GetActCircle();
                    GeoCircle circle2 = (feature1 as GdtSimpleCircle).GetActCircle();
                    GeoTransform part1 = new GeoTransform();
                    GeoPoint point = new GeoPoint(circle2.X, circle2.Y, circle2.Z);
                    GeoVector axis = new GeoVector(circle2.I, circle2.J, circle2.K);
                    // PerpVector depends only on the axis. Any rotation of the circle about its
                    // own axis therefore has no effect on this frame.
                    GeoVector vecJ = axis.PerpVector();
                    // The cross product gives the third direction, at right angles to both the
                    // axis and vecJ.
                    GeoVector vecK = axis.Cross(vecJ);
                    // Sets part1 from an origin and two directions. The axis itself is implied
                    // through vecK and is not passed.
                    part1.Transform(point, vecJ, vecK);
                    GeoTransform part2 = new GeoTransform();
                    point = new GeoPoint(circle1.X, circle1.Y, circle1.Z);
                    axis = new GeoVector(circle1.I, circle1.J, circle1.K);
                    vecJ = axis.PerpVector();
                    vecK = axis.Cross(vecJ);
                    part2.Transform(point, vecJ, vecK);
                    // Inverts feature1's frame and multiplies it by feature2's frame. This yields
                    // a single transform tied to feature1's frame. Swapping part1 and part2 here
                    // would give the opposite relation.
                    transform = part1.Invert().Multiply(part2);
                }
                else if (feature1 is GdtSimpleClosedSlot && feature2 is GdtSimpleClosedSlot)
                {
                    GeoClosedSlot temp1 = (feature2 as GdtSimpleClosedSlot).GetActClosedSlot();
                    GeoClosedSlot temp2 = (feature1 as GdtSimpleClosedSlot).GetActClosedSlot();
                    GeoTransform part1 = new GeoTransform();
                    GeoPoint point = new GeoPoint(temp2.X, temp2.Y, temp2.Z);
                    GeoVector axis = new GeoVector(temp2.I, temp2.J, temp2.K);
                    // Closed slots supply their own longitude direction as vecJ. Unlike circles,
                    // the frame therefore follows the slot's rotation about its axis.
                    GeoVector vecJ = new GeoVector(temp2.LongitudeI, temp2.LongitudeJ, temp2.LongitudeK);
                    GeoVector vecK = axis.Cross(vecJ);
                    part1.Transform(point, vecJ, vecK);
                    GeoTransform part2 = new GeoTransform();
                    point = new GeoPoint(temp1.X, temp1.Y, temp1.Z);
                    axis = new GeoVector(temp1.I, temp1.J, temp1.K);
                    vecJ = new GeoVector(temp1.LongitudeI, temp1.LongitudeJ, temp1.LongitudeK);
                    vecK = axis.Cross(vecJ);
                    part2.Transform(point, vecJ, vecK);
                    transform = part1.Invert().Multiply(part2);
                }
                else if (feature1 is GdtSimpleNotch && feature2 is GdtSimpleNotch)
                {
                    GeoNotch temp1 = (feature2 as GdtSimpleNotch).GetActNotch();
                    GeoNotch temp2 = (feature1 as GdtSimpleNotch).GetActNotch();
                    GeoTransform part1 = new GeoTransform();
                    GeoPoint point = new GeoPoint(temp2.X, temp2.Y, temp2.Z);
                    GeoVector axis = new GeoVector(temp2.I, temp2.J, temp2.K);
                    // Notches also use their longitude direction, so their in-plane orientation is
                    // kept, as for closed slots.
                    GeoVector vecJ = new GeoVector(temp2.LongitudeI, temp2.LongitudeJ, temp2.LongitudeK);
                    GeoVector vecK = axis.Cross(vecJ);
                    part1.Transform(point, vecJ, vecK);
                    GeoTransform part2 = new GeoTransform();
                    point = new GeoPoint(temp1.X, temp1.Y, temp1.Z);
                    axis = new GeoVector(temp1.I, temp1.J, temp1.K);
                    vecJ = new GeoVector(temp1.LongitudeI, temp1.LongitudeJ, temp1.LongitudeK);
                    vecK = axis.Cross(vecJ);
                    part2.Transform(point, vecJ, vecK);
                    transform = part1.Invert().Multiply(part2);
                }
                else if (feature1 is GdtSimpleCone && feature2 is GdtSimpleCone)
                {
                    GeoCone cone1 = (feature2 as GdtSimpleCone).GetActCone();
                    GeoCone cone2 = (feature1 as GdtSimpleCone).GetActCone();
                    GeoTransform part1 = new GeoTransform();
                    GeoPoint point = new GeoPoint(cone2.X, cone2.Y, cone2.Z);
                    GeoVector axis = new GeoVector(cone2.I, cone2.J, cone2.K);
                    // Cones, like circles, take vecJ from PerpVector, so only the axis and the
                    // point shape the frame.
                    GeoVector vecJ = axis.PerpVector();
                    GeoVector vecK = axis.Cross(vecJ);
                    part1.Transform(point, vecJ, vecK);
                    GeoTransform part2 = new GeoTransform();
                    point = new GeoPoint(cone1.X, cone1.Y, cone1.Z);
                    axis = new GeoVector(cone1.I, cone1.J, cone1.K);
                    vecJ = axis.PerpVector();
                    vecK = axis.Cross(vecJ);
                    part2.Transform(point, vecJ, vecK);
                    transform = part1.Invert().Multiply(part2);
                }
                else if (feature1 is GdtSimpleCylinder && feature2 is GdtSimpleCylinder)
                {
                    GeoCylinder cylinder1 = (feature2 as GdtSimpleCylinder).GetActCylinder();
                    GeoCylinder cylinder2 = (feature1 as GdtSimpleCylinder).GetActCylinder();
                    GeoTransform part1 = new GeoTransform();
                    GeoPoint point = new GeoPoint(cylinder2.X, cylinder2.Y, cylinder2.Z);
                    GeoVector axis = new GeoVector(cylinder2.I, cylinder2.J, cylinder2.K);
                    GeoVector vecJ = axis.PerpVector();
                    GeoVector vecK = axis.Cross(vecJ);
                    part1.Transform(point, vecJ, vecK);
                    GeoTransform part2 = new GeoTransform();
                    point = new GeoPoint(cylinder1.X, cylinder1.Y, cylinder1.Z);
                    axis = new GeoVector(cylinder1.I, cylinder1.J, cylinder1.K);
                    vecJ = axis.PerpVector();
                    vecK = axis.Cross(vecJ);
                    part2.Transform(point, vecJ, vecK);
                    transform = part1.Invert().Multiply(part2);
                }
                else if (feature1 is GdtSimpleEllipse && feature2 is GdtSimpleEllipse)
                {
                    GeoEllipse ellipse1 = (feature2 as GdtSimpleEllipse).GetActEllipse();
                    GeoEllipse ellipse2 = (feature1 as GdtSimpleEllipse).GetActEllipse();
                    GeoTransform part1 = new GeoTransform();
                    GeoPoint point = new GeoPoint(ellipse2.X, ellipse2.Y, ellipse2.Z);
                    GeoVector axis = new GeoVector(ellipse2.I, ellipse2.J, ellipse2.K);
                    GeoVector vecJ = axis.PerpVector();
                    GeoVector vecK = axis.Cross(vecJ);
                    part1.Transform(point, vecJ, vecK);
                    GeoTransform part2 = new GeoTransform();
                    point = new GeoPoint(ellipse1.X, ellipse1.Y, ellipse1.Z);
                    axis = new GeoVector(ellipse1.I, ellipse1.J, ellipse1.K);
                    vecJ = axis.PerpVector();
                    vecK = axis.Cross(vecJ);
                    part2.Transform(point, vecJ, vecK);
                    transform = part1.Invert().Multiply(part2);
                }
                else if (feature1 is GdtSimpleLine && feature2 is GdtSimpleLine)
                {
                    GeoLine temp1 = (feature2 as GdtSimpleLine).GetActLine();
                    GeoLine temp2 = (feature1 as GdtSimpleLine).GetActLine();
                    GeoTransform part1 = new GeoTransform();
                    GeoPoint point = new GeoPoint(temp2.X, temp2.Y, temp2.Z);
                    GeoVector axis = new GeoVector(temp2.I, temp2.J, temp2.K);
                    GeoVector vecJ = axis.PerpVector();
                    GeoVector vecK = axis.Cross(vecJ);
                    part1.Transform(point, vecJ, vecK);
                    GeoTransform part2 = new GeoTransform();
                    point = new GeoPoint(temp1.X, temp1.Y, temp1.Z);
                    axis = new GeoVector(temp1.I, temp1.J, temp1.K);
                    vecJ = axis.PerpVector();
                    vecK = axis.Cross(vecJ);
                    part2.Transform(point, vecJ, vecK);
                    transform = part1.Invert().Multiply(part2);
                }
                else if (feature1 is GdtSimplePlane && feature2 is GdtSimplePlane)
                {
                    GeoPlane temp1 = (feature2 as GdtSimplePlane).GetActPlane();
                    GeoPlane temp2 = (feature1 as GdtSimplePlane).GetActPlane();
                    GeoTransform part1 = new GeoTransform();
                    GeoPoint point = new GeoPoint(temp2.X, temp2.Y, temp2.Z);
                    GeoVector axis = new GeoVector(temp2.I, temp2.J, temp2.K);
                    // For planes the stored I, J, K serves as the axis. The frame therefore holds
                    // the plane's point and normal, but not any rotation within the plane.
                    GeoVector vecJ = axis.PerpVector();
                    GeoVector vecK = axis.Cross(vecJ);
                    part1.Transform(point, vecJ, vecK);
                    GeoTransform part2 = new GeoTransform();
                    point = new GeoPoint(temp1.X, temp1.Y, temp1.Z);
                    axis = new GeoVector(temp1.I, temp1.J, temp1.K);
                    vecJ = axis.PerpVector();
                    vecK = axis.Cross(vecJ);
                    part2.Transform(point, vecJ, vecK);
                    transform = part1.Invert().Multiply(part2);
                }
                else if (feature1 is GdtSimplePoint && feature2 is GdtSimplePoint)
                {
                    GeoPoint temp1 = (feature2 as GdtSimplePoint).GetActPoint();
                    GeoPoint temp2 = (feature1 as GdtSimplePoint).GetActPoint();
                    GeoTransform part1 = new GeoTransform();
                    GeoPoint point = new GeoPoint(temp2.X, temp2.Y, temp2.Z);
                    // Points have no direction, so both frames use the fixed +Z axis. The two
                    // frames are oriented alike and differ only in origin, so the result reflects
                    // the offset between the two points.
                    GeoVector axis = new GeoVector(0, 0, 1);
                    GeoVector vecJ = axis.PerpVector();
                    GeoVector vecK = axis.Cross(vecJ);
                    part1.Transform(point, vecJ, vecK);
                    GeoTransform part2 = new GeoTransform();
                    point = new GeoPoint(temp1.X, temp1.Y, temp1.Z);
                    axis = new GeoVector(0, 0, 1);
                    vecJ = axis.PerpVector();
                    vecK = axis.Cross(vecJ);
                    part2.Transform(point, vecJ, vecK);
                    transform = part1.Invert().Multiply(part2);
                }
                else if (feature1 is GdtSimpleSphere && feature2 is GdtSimpleSphere)
                {
                    GeoSphere temp1 = (feature2 as GdtSimpleSphere).GetActSphere();
                    GeoSphere temp2 = (feature1 as GdtSimpleSphere).GetActSphere();
                    GeoTransform part1 = new GeoTransform();
                    GeoPoint point = new GeoPoint(temp2.X, temp2.Y, temp2.Z);
                    // Spheres use the same fixed +Z as points, so only their centres differ.
                    GeoVector axis = new GeoVector(0, 0, 1);
                    GeoVector vecJ = axis.PerpVector();
                    GeoVector vecK = axis.Cross(vecJ);
                    part1.Transform(point, vecJ, vecK);
                    GeoTransform part2 = new GeoTransform();
                    point = new GeoPoint(temp1.X, temp1.Y, temp1.Z);
                    axis = new GeoVector(0, 0, 1);
                    vecJ = axis.PerpVector();
                    vecK = axis.Cross(vecJ);
                    part2.Transform(point, vecJ, vecK);
                    transform = part1.Invert().Multiply(part2);
                }
                else if (feature1 is GdtEdgePoint && feature2 is GdtEdgePoint)
                {
                    GeoPoint temp1 = (feature2 as GdtEdgePoint).GetActPoint();
                    GeoPoint temp2 = (feature1 as GdtEdgePoint).GetActPoint();
                    GeoTransform part1 = new GeoTransform();
                    GeoPoint point = new GeoPoint(temp2.X, temp2.Y, temp2.Z);
                    // Edge points ignore their measured vectors here and use fixed +Z, unlike
                    // GetVector, which returns their own vector.
                    GeoVector axis = new GeoVector(0, 0, 1);
                    GeoVector vecJ = axis.PerpVector();
                    GeoVector vecK = axis.Cross(vecJ);
                    part1.Transform(point, vecJ, vecK);
                    GeoTransform part2 = new GeoTransform();
                    point = new GeoPoint(temp1.X, temp1.Y, temp1.Z);
                    axis = new GeoVector(0, 0, 1);
                    vecJ = axis.PerpVector();
                    vecK = axis.Cross(vecJ);
                    part2.Transform(point, vecJ, vecK);
                    transform = part1.Invert().Multiply(part2);
                }
                else if (feature1 is GdtOpenSlot && feature2 is GdtOpenSlot)
                {
                    GeoOpenSlot temp1 = (feature2 as GdtOpenSlot).GetActOpenSlot();
                    GeoOpenSlot temp2 = (feature1 as GdtOpenSlot).GetActOpenSlot();
                    GeoTransform part1 = new GeoTransform();
                    GeoPoint point = new GeoPoint(temp2.X, temp2.Y, temp2.Z);
                    GeoVector axis = new GeoVector(temp2.I, temp2.J, temp2.K);
                    // Open slots use PerpVector, not a longitude direction, so rotation about the
                    // axis is not captured.
                    GeoVector vecJ = axis.PerpVector();
                    GeoVector vecK = axis.Cross(vecJ);
                    part1.Transform(point, vecJ, vecK);
                    GeoTransform part2 = new GeoTransform();
                    point = new GeoPoint(temp1.X, temp1.Y, temp1.Z);
                    axis = new GeoVector(temp1.I, temp1.J, temp1.K);
                    vecJ = axis.PerpVector();
                    vecK = axis.Cross(vecJ);
                    part2.Transform(point, vecJ, vecK);
                    transform = part1.Invert().Multiply(part2);
                }
                else if (feature1 is GdtCompoundWidth && feature2 is GdtCompoundWidth)
                {
                    GeoOpenSlot temp1 = (feature2 as GdtCompoundWidth).GetActCompoundWidth();
                    GeoOpenSlot temp2 = (feature1 as GdtCompoundWidth).GetActCompoundWidth();
                    GeoTransform part1 = new GeoTransform();
                    GeoPoint point = new GeoPoint(temp2.X, temp2.Y, temp2.Z);
                    GeoVector axis = new GeoVector(temp2.I, temp2.J, temp2.K);
                    // Compound widths are handled the same way as open slots.
                    GeoVector vecJ = axis.PerpVector();
                    GeoVector vecK = axis.Cross(vecJ);
                    part1.Transform(point, vecJ, vecK);
                    GeoTransform part2 = new GeoTransform();
                    point = new GeoPoint(temp1.X, temp1.Y, temp1.Z);
                    axis = new GeoVector(temp1.I, temp1.J, temp1.K);
                    vecJ = axis.PerpVector();
                    vecK = axis.Cross(vecJ);
                    part2.Transform(point, vecJ, vecK);
                    transform = part1.Invert().Multiply(part2);
                }
                else if (feature1 is GdtCompoundWedge && feature2 is GdtCompoundWedge)
                {
                    GeoWedge temp1 = (feature2 as GdtCompoundWedge).GetActCompoundWedge();
                    GeoWedge temp2 = (feature1 as GdtCompoundWedge).GetActCompoundWedge();
                    GeoTransform part1 = new GeoTransform();
                    GeoPoint point = new GeoPoint(temp2.X, temp2.Y, temp2.Z);
                    GeoVector axis = new GeoVector(temp2.I, temp2.J, temp2.K);
                    // Wedges pass their own direction in place of a perpendicular. The frame
                    // therefore follows the wedge's rotation about its axis, as the longitude does
                    // for slots.
                    GeoVector direction = new GeoVector(temp2.DirectionI, temp2.DirectionJ, temp2.DirectionK);
                    GeoVector vecK = axis.Cross(direction);
                    part1.Transform(point, direction, vecK);
                    GeoTransform part2 = new GeoTransform();
                    point = new GeoPoint(temp1.X, temp1.Y, temp1.Z);
                    axis = new GeoVector(temp1.I, temp1.J, temp1.K);
                    direction = new GeoVector(temp1.DirectionI, temp1.DirectionJ, temp1.DirectionK);
                    vecK = axis.Cross(direction);
                    part2.Transform(point, direction, vecK);
                    transform = part1.Invert().Multiply(part2);
                }
                else if (feature1 is GdtCompoundHole && feature2 is GdtCompoundHole)
                {
                    // For two compound holes, the transform is the one between their narrowest
                    // cylinders.
                    GdtAppliedFeatureCollection collection1 = (feature1 as GdtCompoundHole).GetSubFeatures();
                    GdtAppliedFeatureCollection collection2 = (feature2 as GdtCompoundHole).GetSubFeatures();
                    // A single radius search runs over feature1's sub-features only. feature2's
                    // radii are never compared.
                    double minRadius = 1e100;
                    GdtSimpleCylinder innerSimp1forTrans = null;
                    GdtSimpleCylinder innerSimp2forTrans = null;
                    for (int i = 0; i < collection1.Count; i++)
                    {
                        if (collection1[i].Feature is GdtCylinder)
                        {
                            GeoCylinder cyl = (collection1[i].Feature as GdtCylinder).GetNomCylinder();
                            if (cyl.R < minRadius)
                            {
                                minRadius = cyl.R;
                                innerSimp1forTrans = collection1[i].Feature as GdtSimpleCylinder;
                                // The partner in feature2 is taken at the same index i. The two
                                // holes must therefore list their sub-features in the same order,
                                // and collection2 must have at least as many entries as
                                // collection1.
                                innerSimp2forTrans = collection2[i].Feature as GdtSimpleCylinder;
                            }
                        }
                    }
                    // Both picks must be GdtSimpleCylinder. Otherwise the default transform is
                    // returned.
                    if (innerSimp1forTrans != null && innerSimp2forTrans != null)
                    {
                        // The recursive call lands in the cylinder branch and gives the transform
                        // between the two chosen cylinders' actual axes.
                        transform = GetActFeatureTransform(innerSimp1forTrans, innerSimp2forTrans);
                    }
                }
            }
            // Returns the combined transform, or the default one when no branch matched.
            return transform;
        }
    }
}
