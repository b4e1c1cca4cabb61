/*
 * Computes the rigid transform that carries a GD&T feature's nominal geometry onto its actual
 * geometry, so that actual positions can be derived from nominal ones. GetNomActFeatureTransform
 * checks the feature's runtime type and picks the first branch that matches. Point-like and
 * axis-like features build two coordinate frames inline, one at the nominal location and one at
 * the actual location, and combine them. Slots, notches, cones, cylinders, planes, open slots,
 * compound widths and wedges are handed to shape-specific helpers. A compound hole recurses into
 * its smallest nominal cylinder. Any other type falls through to a default-constructed transform.
 */
using PrizMetrik.GdtAnalysis;
using PrizMetrik.Geometry;

namespace SolidWorks.ToleranceAnalysisMinMax
{
    public partial class TaCreateActuals
    {
        /// <summary>
        /// Returns the nominal-to-actual transform for one feature. Only the first matching type
        /// test runs, so a feature that matches several of the tested types is handled by the
        /// earliest branch.
        /// </summary>
        internal static PrizMetrik.Geometry.GeoTransform GetNomActFeatureTransform(PrizMetrik.GdtAnalysis.GdtFeature feature)
        {
            // This default-constructed value is returned unchanged in several cases: a null
            // feature, a type that no branch tests, a compound hole where no cylinder is found,
            // and a compensated-point collection that is empty.
            PrizMetrik.Geometry.GeoTransform retval = new PrizMetrik.Geometry.GeoTransform();
            if (feature != null)
            {
                // Order matters here: the IMeasurePoints test comes last, so a feature that also
                // matches one of the earlier type tests never uses its compensated points.
                if (feature is PrizMetrik.GdtAnalysis.GdtSimpleCircle)
                {
                    PrizMetrik.GdtAnalysis.GdtSimpleCircle gFeature = feature as PrizMetrik.GdtAnalysis.GdtSimpleCircle;
                    PrizMetrik.Geometry.GeoCircle actCircle = gFeature.GetActCircle();
                    PrizMetrik.Geometry.GeoCircle nomCircle = gFeature.GetNomCircle();

                    // calc the transform from world to NOM (invert it)
                    PrizMetrik.Geometry.GeoTransform WToNom = new PrizMetrik.Geometry.GeoTransform();
                    // The frame is built from the circle center and two axes. gV3 is gVect crossed
                    // with gV2, so gV2 and gV3 both lie across the circle's I,J,K direction, and
                    // that direction is implied by them rather than passed.
                    PrizMetrik.Geometry.GeoPoint gPoint = new PrizMetrik.Geometry.GeoPoint(nomCircle.X, nomCircle.Y, nomCircle.Z);
                    PrizMetrik.Geometry.GeoVector gVect = new PrizMetrik.Geometry.GeoVector(nomCircle.I, nomCircle.J, nomCircle.K);
                    // gV2 depends only on the direction, so both frames choose their cross axes by
                    // the same rule. Any rotation the result carries therefore comes from the two
                    // directions differing, not from a spin of the circle about its own axis.
                    PrizMetrik.Geometry.GeoVector gV2 = gVect.PerpVector();
                    PrizMetrik.Geometry.GeoVector gV3 = gVect.Cross(gV2);
                    WToNom.Transform(gPoint, gV2, gV3);
                    
                    // calc the transform from world to ACT
                    PrizMetrik.Geometry.GeoTransform WToAct = new PrizMetrik.Geometry.GeoTransform();
                    // The locals are reused for the actual frame. This is only done after WToNom
                    // has already been built from the nominal values.
                    gPoint = new PrizMetrik.Geometry.GeoPoint(actCircle.X, actCircle.Y, actCircle.Z);
                    gVect = new PrizMetrik.Geometry.GeoVector(actCircle.I, actCircle.J, actCircle.K);
                    gV2 = gVect.PerpVector();
                    gV3 = gVect.Cross(gV2);
                    WToAct.Transform(gPoint, gV2, gV3);

                    // The inverted nominal frame is combined with the actual frame. When the
                    // actual circle matches the nominal one in both center and direction, the two
                    // frames are equal and the product is the identity.
                    retval = WToNom.Invert().Multiply(WToAct);
                }
                else if (feature is PrizMetrik.GdtAnalysis.GdtSimpleClosedSlot)
                {
                    PrizMetrik.GdtAnalysis.GdtSimpleClosedSlot gFeature = feature as PrizMetrik.GdtAnalysis.GdtSimpleClosedSlot;
                    PrizMetrik.Geometry.GeoClosedSlot actFeat = gFeature.GetActClosedSlot();
                    // Slot-shaped features are not built inline. Their nominal and actual shapes
                    // go to a dedicated helper, because a single point plus a direction does not
                    // describe them.
                    retval = ClosedSlotTransform(gFeature.GetNomClosedSlot(), actFeat);
                    
                }
                else if (feature is PrizMetrik.GdtAnalysis.GdtSimpleNotch)
                {
                    PrizMetrik.GdtAnalysis.GdtSimpleNotch gFeature = feature as PrizMetrik.GdtAnalysis.GdtSimpleNotch;
                    PrizMetrik.Geometry.GeoNotch actFeat = gFeature.GetActNotch();
                    retval = NotchTransform(gFeature.GetNomNotch(), actFeat);
                    
                }
                else if (feature is PrizMetrik.GdtAnalysis.GdtSimpleCone)
                {
                    PrizMetrik.GdtAnalysis.GdtSimpleCone gFeature = feature as PrizMetrik.GdtAnalysis.GdtSimpleCone;
                    PrizMetrik.Geometry.GeoCone actFeat = gFeature.GetActCone();
                    retval = ConeTransform(gFeature.GetNomCone(), actFeat);
                    
                }
                else if (feature is PrizMetrik.GdtAnalysis.GdtSimpleCylinder)
                {
                    PrizMetrik.GdtAnalysis.GdtSimpleCylinder gFeature = feature as PrizMetrik.GdtAnalysis.GdtSimpleCylinder;
                    PrizMetrik.Geometry.GeoCylinder actFeat = gFeature.GetActCylinder();
                    // Cylinders are delegated to CylinderTransform. This branch is also where the
                    // compound-hole recursion ends, since that recursion is passed a
                    // GdtSimpleCylinder.
                    retval = CylinderTransform(gFeature.GetNomCylinder(), actFeat);
                    
                }
                else if (feature is PrizMetrik.GdtAnalysis.GdtSimpleEllipse)
                {
                    PrizMetrik.GdtAnalysis.GdtSimpleEllipse gFeature = feature as PrizMetrik.GdtAnalysis.GdtSimpleEllipse;
                    PrizMetrik.Geometry.GeoEllipse actEllipse = gFeature.GetActEllipse();
                    // Ellipses follow the same construction as circles, using the ellipse center
                    // and its I,J,K direction.
                    PrizMetrik.Geometry.GeoEllipse nomEllipse = gFeature.GetNomEllipse();

                    // calc the transform from world to NOM (invert it)
                    PrizMetrik.Geometry.GeoTransform WToNom = new PrizMetrik.Geometry.GeoTransform();
                    PrizMetrik.Geometry.GeoPoint gPoint = new PrizMetrik.Geometry.GeoPoint(nomEllipse.X, nomEllipse.Y, nomEllipse.Z);
                    PrizMetrik.Geometry.GeoVector gVect = new PrizMetrik.Geometry.GeoVector(nomEllipse.I, nomEllipse.J, nomEllipse.K);
                    PrizMetrik.Geometry.GeoVector gV2 = gVect.PerpVector();
                    PrizMetrik.Geometry.GeoVector gV3 = gVect.Cross(gV2);
                    WToNom.Transform(gPoint, gV2, gV3);
                    
                    // calc the transform from world to ACT
                    PrizMetrik.Geometry.GeoTransform WToAct = new PrizMetrik.Geometry.GeoTransform();
                    gPoint = new PrizMetrik.Geometry.GeoPoint(actEllipse.X, actEllipse.Y, actEllipse.Z);
                    gVect = new PrizMetrik.Geometry.GeoVector(actEllipse.I, actEllipse.J, actEllipse.K);
                    gV2 = gVect.PerpVector();
                    gV3 = gVect.Cross(gV2);
                    WToAct.Transform(gPoint, gV2, gV3);

                    retval = WToNom.Invert().Multiply(WToAct);
                }
                else if (feature is PrizMetrik.GdtAnalysis.GdtSimpleLine)
                {
                    PrizMetrik.GdtAnalysis.GdtSimpleLine gFeature = feature as PrizMetrik.GdtAnalysis.GdtSimpleLine;
                    PrizMetrik.Geometry.GeoLine actLine = gFeature.GetActLine();
                    // For a line, X,Y,Z gives the frame origin and I,J,K gives the direction from
                    // which the cross axes are taken.
                    PrizMetrik.Geometry.GeoLine nomLine = gFeature.GetNomLine();

                    // calc the transform from world to NOM (invert it)
                    PrizMetrik.Geometry.GeoTransform WToNom = new PrizMetrik.Geometry.GeoTransform();
                    PrizMetrik.Geometry.GeoPoint gPoint = new PrizMetrik.Geometry.GeoPoint(nomLine.X, nomLine.Y, nomLine.Z);
                    PrizMetrik.Geometry.GeoVector gVect = new PrizMetrik.Geometry.GeoVector(nomLine.I, nomLine.J, nomLine.K);
                    PrizMetrik.Geometry.GeoVector gV2 = gVect.PerpVector();
                    PrizMetrik.Geometry.GeoVector gV3 = gVect.Cross(gV2);
                    WToNom.Transform(gPoint, gV2, gV3);

                    // calc the transform from world to ACT
                    PrizMetrik.Geometry.GeoTransform WToAct = new PrizMetrik.Geometry.GeoTransform();
                    gPoint = new PrizMetrik.Geometry.GeoPoint(actLine.X, actLine.Y, actLine.Z);
                    gVect = new PrizMetrik.Geometry.GeoVector(actLine.I, actLine.J, actLine.K);
                    gV2 = gVect.PerpVector();
                    gV3 = gVect.Cross(gV2);
                    WToAct.Transform(gPoint, gV2, gV3);

                    retval = WToNom.Invert().Multiply(WToAct);
                }
                else if (feature is PrizMetrik.GdtAnalysis.GdtSimplePlane)
                {
                    PrizMetrik.GdtAnalysis.GdtSimplePlane gFeature = feature as PrizMetrik.GdtAnalysis.GdtSimplePlane;
                    PrizMetrik.Geometry.GeoPlane actplane = gFeature.GetActPlane();
                    
                    // Planes are delegated to PlaneTransform, which receives the nominal plane and
                    // the actual plane.
                    retval = PlaneTransform(gFeature.GetNomPlane(), actplane);
                }
                else if (feature is PrizMetrik.GdtAnalysis.GdtSimplePoint)
                {
                    PrizMetrik.GdtAnalysis.GdtSimplePoint gFeature = feature as PrizMetrik.GdtAnalysis.GdtSimplePoint;
                    PrizMetrik.Geometry.GeoPoint actPoint = gFeature.GetActPoint();
                    PrizMetrik.Geometry.GeoPoint nomPoint = gFeature.GetNomPoint();                    

                    // calc the transform from world to NOM (invert it)
                    PrizMetrik.Geometry.GeoTransform WToNom = new PrizMetrik.Geometry.GeoTransform();
                    PrizMetrik.Geometry.GeoPoint gPoint = new PrizMetrik.Geometry.GeoPoint(nomPoint.X, nomPoint.Y, nomPoint.Z);
                    // A point has no direction, so a fixed Z direction is used for both frames.
                    // Both frames then share the same axes, and the result differs from the
                    // default only by the offset from the nominal point to the actual point.
                    PrizMetrik.Geometry.GeoVector gVect = new PrizMetrik.Geometry.GeoVector(0, 0, 1.0);
                    PrizMetrik.Geometry.GeoVector gV2 = gVect.PerpVector();
                    PrizMetrik.Geometry.GeoVector gV3 = gVect.Cross(gV2);
                    WToNom.Transform(gPoint, gV2, gV3);

                    // calc the transform from world to ACT
                    PrizMetrik.Geometry.GeoTransform WToAct = new PrizMetrik.Geometry.GeoTransform();
                    gPoint = new PrizMetrik.Geometry.GeoPoint(actPoint.X, actPoint.Y, actPoint.Z);
                    gVect = new PrizMetrik.Geometry.GeoVector(0, 0, 1.0);
                    gV2 = gVect.PerpVector();
                    gV3 = gVect.Cross(gV2);
                    WToAct.Transform(gPoint, gV2, gV3);

                    retval = WToNom.Invert().Multiply(WToAct);
                }

                else if (feature is PrizMetrik.GdtAnalysis.GdtSimpleSphere)
                {
                    PrizMetrik.GdtAnalysis.GdtSimpleSphere gFeature = feature as PrizMetrik.GdtAnalysis.GdtSimpleSphere;
                    PrizMetrik.Geometry.GeoSphere actFeat = gFeature.GetActSphere();
                    // Spheres use the same fixed-Z construction as points. Only the shift of the
                    // center is captured.
                    PrizMetrik.Geometry.GeoSphere nomFeat = gFeature.GetNomSphere();

                    // calc the transform from world to NOM (invert it)
                    PrizMetrik.Geometry.GeoTransform WToNom = new PrizMetrik.Geometry.GeoTransform();
                    PrizMetrik.Geometry.GeoPoint gPoint = new PrizMetrik.Geometry.GeoPoint(nomFeat.X, nomFeat.Y, nomFeat.Z);
                    PrizMetrik.Geometry.GeoVector gVect = new PrizMetrik.Geometry.GeoVector(0, 0, 1.0);
                    PrizMetrik.Geometry.GeoVector gV2 = gVect.PerpVector();
                    PrizMetrik.Geometry.GeoVector gV3 = gVect.Cross(gV2);
                    WToNom.Transform(gPoint, gV2, gV3);

                    // calc the transform from world to ACT
                    PrizMetrik.Geometry.GeoTransform WToAct = new PrizMetrik.Geometry.GeoTransform();
                    gPoint = new PrizMetrik.Geometry.GeoPoint(actFeat.X, actFeat.Y, actFeat.Z);
                    gVect = new PrizMetrik.Geometry.GeoVector(0, 0, 1.0);
                    gV2 = gVect.PerpVector();
                    gV3 = gVect.Cross(gV2);
                    WToAct.Transform(gPoint, gV2, gV3);

                    retval = WToNom.Invert().Multiply(WToAct);
                }

                else if (feature is PrizMetrik.GdtAnalysis.GdtEdgePoint)
                {
                    PrizMetrik.GdtAnalysis.GdtEdgePoint gFeature = feature as PrizMetrik.GdtAnalysis.GdtEdgePoint;
                    PrizMetrik.Geometry.GeoPoint actPoint = gFeature.GetActPoint();
                    PrizMetrik.Geometry.GeoPoint nomPoint = gFeature.GetNomPoint();
                    
                    // NOTE:  Since this is an edge point, the nom u & v have no bearing in NOM and ACT
                    // calc the transform from world to NOM (invert it)
                    // as there we have no normal vector we can benefit from, a dummy normal is
                    // just used to be be able to compute the orthogonal axes.     
                    PrizMetrik.Geometry.GeoTransform WToNom = new PrizMetrik.Geometry.GeoTransform();
                    PrizMetrik.Geometry.GeoPoint gPoint = new PrizMetrik.Geometry.GeoPoint(nomPoint.X, nomPoint.Y, nomPoint.Z);
                    PrizMetrik.Geometry.GeoVector gVect = new PrizMetrik.Geometry.GeoVector(0, 0, 1.0);
                    PrizMetrik.Geometry.GeoVector gV2 = gVect.PerpVector();
                    PrizMetrik.Geometry.GeoVector gV3 = gVect.Cross(gV2);
                    WToNom.Transform(gPoint, gV2, gV3);
                    
                    // calc the transform from world to ACT
                    PrizMetrik.Geometry.GeoTransform WToAct = new PrizMetrik.Geometry.GeoTransform();
                    gPoint = new PrizMetrik.Geometry.GeoPoint(actPoint.X, actPoint.Y, actPoint.Z);
                    gVect = new PrizMetrik.Geometry.GeoVector(0, 0, 1.0);
                    gV2 = gVect.PerpVector();
                    gV3 = gVect.Cross(gV2);
                    WToAct.Transform(gPoint, gV2, gV3);

                    retval = WToNom.Invert().Multiply(WToAct);
                }
                else if (feature is PrizMetrik.GdtAnalysis.GdtOpenSlot)
                {
                    PrizMetrik.GdtAnalysis.GdtOpenSlot gFeature = feature as PrizMetrik.GdtAnalysis.GdtOpenSlot;
                    PrizMetrik.Geometry.GeoOpenSlot actFeat = gFeature.GetActOpenSlot();
                    // Open slots go to OpenSlotTransform, which receives the nominal and actual
                    // open slots.
                    retval = OpenSlotTransform(gFeature.GetNomOpenSlot(), actFeat);
                    
                }
                else if (feature is PrizMetrik.GdtAnalysis.GdtCompoundWidth)
                {
                    PrizMetrik.GdtAnalysis.GdtCompoundWidth gFeature = feature as PrizMetrik.GdtAnalysis.GdtCompoundWidth;
                    // A compound width reports its nominal and actual shapes as GeoOpenSlot, so it
                    // reuses the open-slot helper.
                    PrizMetrik.Geometry.GeoOpenSlot actFeat = gFeature.GetActCompoundWidth();
                    retval = OpenSlotTransform(gFeature.GetNomCompoundWidth(), actFeat);
                    
                }
                else if (feature is PrizMetrik.GdtAnalysis.GdtCompoundWedge)
                {
                    PrizMetrik.GdtAnalysis.GdtCompoundWedge gFeature = feature as PrizMetrik.GdtAnalysis.GdtCompoundWedge;
                    PrizMetrik.Geometry.GeoWedge actFeat = gFeature.GetActCompoundWedge();
                    // Compound wedges are delegated to WedgeTransform.
                    retval = WedgeTransform(gFeature.GetNomCompoundWedge(), actFeat);
                    
                }
                else if (feature is PrizMetrik.GdtAnalysis.GdtCompoundHole)
                {
                    PrizMetrik.GdtAnalysis.GdtCompoundHole gFeature = feature as PrizMetrik.GdtAnalysis.GdtCompoundHole;

                    // find the smallest cylinder - the primary pattern to use as sub-feature actual transform
                    GdtAppliedFeatureCollection subFeatures = gFeature.GetSubFeatures();
                    // This large starting value means any real radius replaces it. Example: radii
                    // of 5, 3, 3 leave smallestSoFar at 3, and foundFeat is the first of the two
                    // radius-3 cylinders.
                    double smallestSoFar = 1e100;
                    GdtSimpleCylinder foundFeat = null;
                    for(int i=0;i<subFeatures.Count;i++)
                    {
                        // The test is against GdtCylinder, but foundFeat is assigned with an 'as'
                        // cast to GdtSimpleCylinder. foundFeat therefore holds a value only when
                        // that cast succeeds.
                        if(subFeatures[i].Feature is GdtCylinder)
                        {
                            PrizMetrik.Geometry.GeoCylinder nomCyl = 
                                (subFeatures[i].Feature as GdtCylinder).GetNomCylinder();
                            // The comparison is strict, so when two cylinders share the smallest
                            // radius, the earlier one is kept.
                            if(nomCyl.R< smallestSoFar)
                            {
                                smallestSoFar = nomCyl.R;
                                foundFeat = subFeatures[i].Feature as GdtSimpleCylinder;
                            }
                        }
                    }
                    if(foundFeat != null )
                    {
                        // The recursive call receives a GdtSimpleCylinder, so it lands in the
                        // cylinder branch above and does not recurse again.
                        retval = GetNomActFeatureTransform(foundFeat);
                    }
                }
                else if (feature is PrizMetrik.GdtAnalysis.IMeasurePoints)
                {
                    // This branch covers features that expose compensated measurement points and
                    // did not match any earlier type.
                    PrizMetrik.GdtAnalysis.CompPtCollection cpts = (feature as PrizMetrik.GdtAnalysis.IMeasurePoints).GetCompPts();
                    if (cpts.Count > 0)
                    {
                        // Only the first compensated point and its normals are used. Any other
                        // points in the collection do not affect the result.
                        PrizMetrik.Geometry.GeoPoint actPoint = cpts[0].GetActPoint();
                        PrizMetrik.Geometry.GeoPoint nomPoint = cpts[0].GetNomPoint();
                        PrizMetrik.Geometry.GeoUnitVector actVector = cpts[0].GetActNormal();
                        PrizMetrik.Geometry.GeoUnitVector nomVector = cpts[0].GetNomNormal();

                        // calc the transform from world to NOM (invert it)
                        PrizMetrik.Geometry.GeoTransform WToNom = new PrizMetrik.Geometry.GeoTransform();
                        PrizMetrik.Geometry.GeoPoint gPoint = new PrizMetrik.Geometry.GeoPoint(nomPoint.X, nomPoint.Y, nomPoint.Z);
                        // Here the nominal normal plays the role that the feature direction plays
                        // in the circle branch.
                        PrizMetrik.Geometry.GeoVector gVect = new PrizMetrik.Geometry.GeoVector(nomVector.I, nomVector.J, nomVector.K);
                        PrizMetrik.Geometry.GeoVector gV2 = gVect.PerpVector();
                        PrizMetrik.Geometry.GeoVector gV3 = gVect.Cross(gV2);
                        WToNom.Transform(gPoint, gV2, gV3);

                        // calc the transform from world to ACT
                        PrizMetrik.Geometry.GeoTransform WToAct = new PrizMetrik.Geometry.GeoTransform();
                        gPoint = new PrizMetrik.Geometry.GeoPoint(actPoint.X, actPoint.Y, actPoint.Z);
                        gVect = new PrizMetrik.Geometry.GeoVector(actVector.I, actVector.J, actVector.K);
                        gV2 = gVect.PerpVector();
                        gV3 = gVect.Cross(gV2);
                        WToAct.Transform(gPoint, gV2, gV3);

                        retval = WToNom.Invert().Multiply(WToAct);
                    }
                }
            }
            // The caller always receives a transform, never null, because retval starts as a
            // default instance and is only replaced.
            return retval;
        }
    }
}
