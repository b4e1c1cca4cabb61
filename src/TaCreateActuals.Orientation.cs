/*
 * Picks, for one feature, the tightest control that limits its orientation, and returns that
 * control's zone as a linear value. It also reports through ref parameters the winning annotation
 * and whether that annotation has a projected zone. Five overloads cover simple lines, compound
 * widths, compound wedges, simple notches and simple closed slots. Each overload first measures
 * the feature with its SizeOf helper, then scans the candidate annotations and converts each kind
 * to a zone width. Distance-between, profile and position candidates count only when
 * _computation.Measurement.ImpliedOrientations is set, and 0 is returned when nothing qualifies.
 */
using System;

using PrizMetrik.Geometry;
using PrizMetrik.GdtAnalysis;
using PrizMetrik.GdtAnalysisSupport;
using SolidWorks.ToleranceAnalysisMinMax;



namespace SolidWorks.ToleranceAnalysisMinMax
{
    /// *******************************************************************************************
    //     The class "TaCreateActuals" defines all objects and functions needed to create Actual
    //     feature for a scenario.
    /// *******************************************************************************************
    public partial class TaCreateActuals
    {
        /// *******************************************************************************************
        //     FindTheOrientation
        /// *******************************************************************************************
        private double FindTheOrientation(TaPart part, GdtSimpleLine slin, GdtVerifiedFeature theFeat, 
                                          ref bool isProjected, ref double projectedValue, ref GdtAnnotation ortTol)
        {
            // The 1e+100 sentinel lets the first qualifying candidate always win the strict
            // less-than comparison. The projection outputs are cleared up front, so a null line or
            // an empty control set reports no projected zone. ortTol is not cleared, so if no
            // candidate wins it keeps whatever the caller passed in.
            double ortTolVal = 1e+100;
            isProjected = false;
            projectedValue = 0.0;

            // For a null line the whole search is skipped, and the sentinel check at the end turns
            // the result into 0.
            if(slin!=null)
            {
                GeoPoint la = new GeoPoint();
                GeoUnitVector lv = new GeoUnitVector();
                double locRho = 0.0;
                GeoPoint locGamma = null;
                GeoPoint locPostGamma = null;
                // Only locRho is read after this call, as the line length that turns an angular
                // range into a linear zone, so the sizing must run before the loop.
                SizeOfLine(slin, false, 0.0, ref la, ref lv, ref locRho, ref locGamma, ref locPostGamma);


                // Gathers every control on the three rotational and three translational degrees of
                // freedom into one collection. A control that constrains several axes is then
                // judged only once.
                GdtObjectCollection ortColl = new GdtObjectCollection();

                // The Contains check drops duplicates. Insertion order runs Rx, Ry, Rz, X, Y, Z,
                // and with the strict less-than below, the earlier candidate wins a tie.
                for (int kk = 0; kk < theFeat.RxControls.Count; kk++)
                    if (!ortColl.Contains(theFeat.RxControls[kk]))
                        ortColl.Add(theFeat.RxControls[kk]);
                for (int kk = 0; kk < theFeat.RyControls.Count; kk++)
                    if (!ortColl.Contains(theFeat.RyControls[kk]))
                        ortColl.Add(theFeat.RyControls[kk]);
                for (int kk = 0; kk < theFeat.RzControls.Count; kk++)
                    if (!ortColl.Contains(theFeat.RzControls[kk]))
                        ortColl.Add(theFeat.RzControls[kk]);
                for (int kk = 0; kk < theFeat.XControls.Count; kk++)
                    if (!ortColl.Contains(theFeat.XControls[kk]))
                        ortColl.Add(theFeat.XControls[kk]);
                for (int kk = 0; kk < theFeat.YControls.Count; kk++)
                    if (!ortColl.Contains(theFeat.YControls[kk]))
                        ortColl.Add(theFeat.YControls[kk]);
                for (int kk = 0; kk < theFeat.ZControls.Count; kk++)
                    if (!ortColl.Contains(theFeat.ZControls[kk]))
                        ortColl.Add(theFeat.ZControls[kk]);


                // Linear minimum search. Each branch computes tolVal for one annotation kind and
                // replaces the running best only when it is strictly smaller.
                for(int k=0; k<ortColl.Count; k++)
                {
                    // Entries that are not annotations become null here and match no branch, so
                    // they are skipped.
                    GdtAnnotation ortTolCheck = ortColl[k] as GdtAnnotation;
                    // An orientation control's tolerance is already a linear zone, so it is
                    // compared directly. It is the only branch here that carries projected-zone
                    // data besides position.
                    if (ortTolCheck is GdtOrientation)
                    {
                        GdtOrientation orientation = ortTolCheck as GdtOrientation;
                        double tolVal = orientation.Tolerance;
                        if (tolVal < ortTolVal)
                        {
                            isProjected = orientation.ProjectedZoneEnabled;
                            projectedValue = orientation.ProjectedZoneValue;
                            ortTolVal = tolVal;
                            ortTol = orientation;
                        }
                    }
                    else if (ortTolCheck is GdtAngleBetween)
                    {
                        GdtAngleBetween angleBetween = ortTolCheck as GdtAngleBetween;
                        // Half the angular range acts like a plus-or-minus angle, and tan of it
                        // times the line length gives the linear drift over that length. For
                        // example, limits of +0.01 and -0.01 on a 50-long line give 50 * tan(0.01)
                        // ≈ 0.50. Math.Tan works in radians, so the limits are taken as radians.
                        double tolVal = locRho * System.Math.Tan((angleBetween.GetUpperLimit() - angleBetween.GetLowerLimit()) / 2.0);
                        if (tolVal < ortTolVal)
                        {
                            isProjected = false;
                            projectedValue = 0.0;
                            ortTolVal = tolVal;
                            ortTol = angleBetween;
                        }
                    }
                    else if (_computation.Measurement.ImpliedOrientations && (ortTolCheck is GdtDistanceBetween))
                    {
                        // Reached only when implied orientations are enabled and the earlier kinds
                        // did not match.
                        GdtDistanceBetween distanceBetween = ortTolCheck as GdtDistanceBetween;
                        // Full width of the distance band, for example 0.25 - 0.05 = 0.20.
                        double tolVal = distanceBetween.GetUpperLimit() - distanceBetween.GetLowerLimit();
                        // Projects the distance control's direction onto the measurement
                        // direction. The absolute value keeps opposite-facing directions from
                        // turning the result negative.
                        double denominator = System.Math.Abs(DistanceBetweenDirectionVector(distanceBetween).Dot(_computation.Measurement.Direction));
                        // A zero dot product means the control is perpendicular to the measurement
                        // and says nothing about it. That candidate is skipped, which also avoids
                        // dividing by zero.
                        if (denominator > 0.0)
                        {
                            // Dividing by the cosine stretches the band into the measurement
                            // direction. For example, 0.20 / 0.5 = 0.40.
                            tolVal /= denominator;
                            if (tolVal < ortTolVal)
                            {
                                isProjected = false;
                                projectedValue = 0.0;
                                ortTolVal = tolVal;
                                ortTol = distanceBetween;
                            }
                        }

                    }
                    else if (_computation.Measurement.ImpliedOrientations && AxisShiftPos(ortTolCheck))
                    {
                        // AxisShiftPos decides which other controls act on the axis.
                        // AxisShiftTolerance supplies their zone, which competes like the others.
                        double tolVal = AxisShiftTolerance(ortTolCheck);
                        double modVal = (double)AxisShiftModifier(ortTolCheck);
                        if (tolVal < ortTolVal)
                        {
                            ortTolVal = tolVal;

                            // Only a position control carries projected-zone data. Any other
                            // axis-shift control clears it, so a flag left by an earlier winner
                            // cannot stick.
                            if (ortTolCheck is GdtPosition)
                            {
                                GdtPosition position = ortTolCheck as GdtPosition;
                                isProjected = position.ProjectedZoneEnabled;
                                projectedValue = position.ProjectedZoneValue;
                            }
                            else
                            {
                                isProjected = false;
                                projectedValue = 0.0;
                            }

                            ortTol = ortTolCheck;
                        }
                    }
                }
            }

            // No qualifying candidate leaves the sentinel in place, so 0 is returned as "no
            // orientation limit".
            if (ortTolVal >= 1e+100)
                ortTolVal = 0.0;


            return ortTolVal;
        }


        /// *******************************************************************************************
        //     FindTheOrientation
        /// *******************************************************************************************
        private double FindTheOrientation(TaPart part, GdtCompoundWidth spln, GdtVerifiedFeature theFeat, double nominalHalfWidth,
                                          bool canMCM, bool isInner, ref bool canChangeSize, ref double actualHalfWidth, 
                                          ref bool isProjected, ref double projectedValue, ref GdtAnnotation ortTol)
        {
            // Width variant. It reads the annotations applied to the feature itself, not the
            // degree-of-freedom lists, and adds material-condition bonus to orientation and
            // position zones.
            double ortTolVal = 1e+100;
            isProjected = false;
            projectedValue = 0.0;
            
            if(spln!=null)
            {
                // Every applied annotation is a candidate. The angle and distance branches below
                // still check that this feature is the toleranced one.
                GdtObjectCollection cntrlColl = spln.GetAppliedAnnotations();

                GeoPoint la = new GeoPoint();
                GeoUnitVector v = new GeoUnitVector();
                GeoUnitVector v2 = new GeoUnitVector();
                GeoUnitVector v3 = new GeoUnitVector();
                double dimension1 = 0.0, dimension2 = 0.0;
                // Fills the two in-plane directions v2 and v3 and the two extents dimension1 and
                // dimension2. The angle branch scales by these, so this must come before the loop.
                SizeOfCompoundWidth(spln, ref la, ref v, ref v2, ref v3, ref dimension1, ref dimension2);


                for (int k = 0; k < cntrlColl.Count; k++)
                {
                    GdtAnnotation ortTolCheck = cntrlColl[k] as GdtAnnotation;
                    // An orientation control's zone grows by the bonus ComputeMcmBonus returns for
                    // its modifier.
                    if (ortTolCheck is GdtOrientation)
                    {
                        GdtOrientation orientation = ortTolCheck as GdtOrientation;
                        // The bonus is computed for every orientation candidate before comparison,
                        // not only for the eventual winner. canChangeSize and actualHalfWidth are
                        // passed by reference to each such call.
                        double mcmVal = ComputeMcmBonus(theFeat, orientation.Modifier, nominalHalfWidth, canMCM, isInner, false,
                                                        ref canChangeSize, ref actualHalfWidth);
                        double tolVal = orientation.Tolerance + mcmVal;

                        if (tolVal < ortTolVal)
                        {
                            isProjected = orientation.ProjectedZoneEnabled;
                            projectedValue = orientation.ProjectedZoneValue;
                            ortTolVal = tolVal;
                            ortTol = orientation;
                        }
                    }
                    else if (ortTolCheck is GdtAngleBetween)
                    {
                        GdtAngleBetween angleBetween = ortTolCheck as GdtAngleBetween;

                        // An angle-between may be attached here as its origin feature. Only when
                        // this feature is the one being toleranced does the angle limit its
                        // orientation.
                        if (spln.Equals(angleBetween.Feature))
                        {
                            GeoUnitVector normVec = new GeoUnitVector();
                            // The origin type decides which length turns the angle into a zone. A
                            // Projection origin uses the feature's extent seen along normVec, and
                            // any other type uses dimension1 alone.
                            if (angleBetween.OriginFeature.AngleBetweenOriginData(GdtActualNominal.Nominal, normVec) == GdtFeature.GdtAngleBetweenOriginType.Projection)
                            {
                                // Weights each extent by how far its direction leans toward
                                // normVec. For example, dot 0.6 with dimension2 = 10 gives 6, and
                                // dot 0.8 with dimension1 = 20 gives 16.
                                double v3Dimension = normVec.Dot(v3) * dimension2;
                                double v2Dimension = normVec.Dot(v2) * dimension1;

                                // Combines both weighted extents into one effective length.
                                // Continuing the example, sqrt(36 + 256) ≈ 17.09.
                                double projDimension = System.Math.Sqrt(v3Dimension * v3Dimension + v2Dimension * v2Dimension);

                                // Same half-range tangent rule as for lines. For example, 17.09 *
                                // tan(0.01) ≈ 0.171.
                                double tolVal = projDimension * System.Math.Tan((angleBetween.GetUpperLimit() - angleBetween.GetLowerLimit()) / 2.0);

                                if (tolVal < ortTolVal)
                                {
                                    isProjected = false;
                                    projectedValue = 0.0;
                                    ortTolVal = tolVal;
                                    ortTol = angleBetween;
                                }
                            }
                            else
                            {
                                // Without a projection origin, the first extent alone sets the
                                // lever arm for the angle.
                                double tolVal = dimension1 * System.Math.Tan((angleBetween.GetUpperLimit() - angleBetween.GetLowerLimit()) / 2.0);

                                if (tolVal < ortTolVal)
                                {
                                    isProjected = false;
                                    projectedValue = 0.0;
                                    ortTolVal = tolVal;
                                    ortTol = angleBetween;
                                }
                            }
                        }
                    }
                    else if (_computation.Measurement.ImpliedOrientations && (ortTolCheck is GdtDistanceBetween))
                    {
                        GdtDistanceBetween distanceBetween = ortTolCheck as GdtDistanceBetween;

                        // Same ownership check as for angle-between. A distance measured from this
                        // feature does not tighten it.
                        if (spln.Equals(distanceBetween.Feature))
                        {
                            // The band width is used as is, without the direction scaling the line
                            // variant applies.
                            double tolVal = distanceBetween.GetUpperLimit() - distanceBetween.GetLowerLimit();

                            if (tolVal < ortTolVal)
                            {
                                isProjected = false;
                                projectedValue = 0.0;
                                ortTolVal = tolVal;
                                ortTol = distanceBetween;
                            }
                        }
                    }
                    else if (_computation.Measurement.ImpliedOrientations && (ortTolCheck is GdtProfile))
                    {
                        GdtProfile profile = ortTolCheck as GdtProfile;

                        // A profile zone, when implied orientations are on, bounds orientation
                        // too, so its tolerance is compared unchanged.
                        double tolVal = profile.Tolerance;
                        if (tolVal < ortTolVal)
                        {
                            isProjected = false;
                            projectedValue = 0.0;
                            ortTolVal = tolVal;
                            ortTol = profile;
                        }
                    }
                    else if (_computation.Measurement.ImpliedOrientations && (ortTolCheck is GdtPosition))
                    {
                        GdtPosition position = ortTolCheck as GdtPosition;
                        // A position zone plus its material-condition bonus competes with the
                        // others. As with orientation, its projected-zone data goes out with it
                        // when it wins.
                        double mcmVal = ComputeMcmBonus(theFeat, position.Modifier, nominalHalfWidth, canMCM, isInner, false,
                                                        ref canChangeSize, ref actualHalfWidth);
                        double tolVal = position.Tolerance + mcmVal;

                        if (tolVal < ortTolVal)
                        {
                            isProjected = position.ProjectedZoneEnabled;
                            projectedValue = position.ProjectedZoneValue;
                            ortTolVal = tolVal;
                            ortTol = position;
                        }
                    }
                }
            }

            // An empty annotation collection or a null feature lands here with the sentinel and
            // yields 0.
            if (ortTolVal >= 1e+100)
                ortTolVal = 0.0;

            return ortTolVal;
        }


        /// *******************************************************************************************
        //     FindTheOrientation
        /// *******************************************************************************************
        private double FindTheOrientation(TaPart part, GdtCompoundWedge spln, GdtVerifiedFeature theFeat, double nominalHalfWidth,
                                          bool canMCM, bool isInner, ref bool canChangeSize, ref double actualHalfWidth, 
                                          ref bool isProjected, ref double projectedValue, ref GdtAnnotation ortTol)
        {
            // Wedge variant. It follows the width variant step by step, except that
            // SizeOfCompoundWedge supplies the directions and extents. Only the orientation and
            // position branches write isProjected and projectedValue.
            double ortTolVal = 1e+100;
            isProjected = false;
            projectedValue = 0.0;
            
            if(spln!=null)
            {
                // Candidates come straight from the wedge's own applied annotations.
                GdtObjectCollection cntrlColl = spln.GetAppliedAnnotations();

                GeoPoint la = new GeoPoint();
                GeoUnitVector v = new GeoUnitVector();
                GeoUnitVector v2 = new GeoUnitVector();
                GeoUnitVector v3 = new GeoUnitVector();
                double dimension1 = 0.0, dimension2 = 0.0;
                // v2, v3, dimension1 and dimension2 feed the angle-between conversion below, so
                // sizing has to happen first.
                SizeOfCompoundWedge(spln, ref la, ref v, ref v2, ref v3, ref dimension1, ref dimension2);


                for (int k = 0; k < cntrlColl.Count; k++)
                {
                    GdtAnnotation ortTolCheck = cntrlColl[k] as GdtAnnotation;
                    if (ortTolCheck is GdtOrientation)
                    {
                        GdtOrientation orientation = ortTolCheck as GdtOrientation;
                        // ComputeMcmBonus runs for each orientation candidate and may update
                        // canChangeSize and actualHalfWidth through its ref arguments. Its
                        // returned bonus widens the zone.
                        double mcmVal = ComputeMcmBonus(theFeat, orientation.Modifier, nominalHalfWidth, canMCM, isInner, false,
                                                        ref canChangeSize, ref actualHalfWidth);
                        double tolVal = orientation.Tolerance + mcmVal;

                        if (tolVal < ortTolVal)
                        {
                            isProjected = orientation.ProjectedZoneEnabled;
                            projectedValue = orientation.ProjectedZoneValue;
                            ortTolVal = tolVal;
                            ortTol = orientation;
                        }
                    }
                    else if (ortTolCheck is GdtAngleBetween)
                    {
                        GdtAngleBetween angleBetween = ortTolCheck as GdtAngleBetween;

                        // Angle-between controls count only when the wedge is their toleranced
                        // feature, not their origin.
                        if (spln.Equals(angleBetween.Feature))
                        {
                            GeoUnitVector normVec = new GeoUnitVector();
                            // A Projection origin takes the wedge's extent along normVec as the
                            // lever arm. Otherwise dimension1 is used directly.
                            if (angleBetween.OriginFeature.AngleBetweenOriginData(GdtActualNominal.Nominal, normVec) == GdtFeature.GdtAngleBetweenOriginType.Projection)
                            {
                                double v3Dimension = normVec.Dot(v3) * dimension2;
                                double v2Dimension = normVec.Dot(v2) * dimension1;

                                // The combined length is written back into dimension1. Any
                                // angle-between handled later in the same loop reads this value
                                // instead of the sizing result.
                                dimension1 = System.Math.Sqrt(v3Dimension * v3Dimension + v2Dimension * v2Dimension);

                                double tolVal = dimension1 * System.Math.Tan((angleBetween.GetUpperLimit() - angleBetween.GetLowerLimit()) / 2.0);

                                if (tolVal < ortTolVal)
                                {
                                    ortTolVal = tolVal;
                                    ortTol = angleBetween;
                                }
                            }
                            else
                            {
                                // Lever arm is dimension1 as it stands at this point in the loop.
                                // For example, 20 * tan(0.005) ≈ 0.10.
                                double tolVal = dimension1 * System.Math.Tan((angleBetween.GetUpperLimit() - angleBetween.GetLowerLimit()) / 2.0);

                                if (tolVal < ortTolVal)
                                {
                                    ortTolVal = tolVal;
                                    ortTol = angleBetween;
                                }
                            }
                        }
                    }
                    else if (_computation.Measurement.ImpliedOrientations && (ortTolCheck is GdtDistanceBetween))
                    {
                        GdtDistanceBetween distanceBetween = ortTolCheck as GdtDistanceBetween;

                        // A distance-between counts only when it names this wedge as its feature.
                        // Its full band width then competes directly.
                        if (spln.Equals(distanceBetween.Feature))
                        {
                            double tolVal = distanceBetween.GetUpperLimit() - distanceBetween.GetLowerLimit();

                            if (tolVal < ortTolVal)
                            {
                                ortTolVal = tolVal;
                                ortTol = distanceBetween;
                            }
                        }
                    }
                    else if (_computation.Measurement.ImpliedOrientations && (ortTolCheck is GdtProfile))
                    {
                        GdtProfile profile = ortTolCheck as GdtProfile;

                        // Profile tolerance is compared as a plain linear zone.
                        double tolVal = profile.Tolerance;
                        if (tolVal < ortTolVal)
                        {
                            ortTolVal = tolVal;
                            ortTol = profile;
                        }
                    }
                    else if (_computation.Measurement.ImpliedOrientations && (ortTolCheck is GdtPosition))
                    {
                        GdtPosition position = ortTolCheck as GdtPosition;
                        // Position follows the orientation pattern: the tolerance plus bonus
                        // competes, and a winner also reports its projected-zone data.
                        double mcmVal = ComputeMcmBonus(theFeat, position.Modifier, nominalHalfWidth, canMCM, isInner, false,
                                                        ref canChangeSize, ref actualHalfWidth);
                        double tolVal = position.Tolerance + mcmVal;

                        if (tolVal < ortTolVal)
                        {
                            isProjected = position.ProjectedZoneEnabled;
                            projectedValue = position.ProjectedZoneValue;
                            ortTolVal = tolVal;
                            ortTol = position;
                        }
                    }
                }
            }

            // Maps "nothing found" to 0 so callers see no orientation allowance.
            if (ortTolVal >= 1e+100)
                ortTolVal = 0.0;

            return ortTolVal;
        }


        /// *******************************************************************************************
        //     FindTheOrientation
        /// *******************************************************************************************
        private double FindTheOrientation(TaPart part, GdtSimpleNotch spln, GdtVerifiedFeature theFeat, double nominalHalfWidth,
                                          bool canMCM, bool isInner, ref bool canChangeSize, ref double actualHalfWidth,
                                          ref bool isProjected, ref double projectedValue, ref GdtAnnotation ortTol)
        {
            // Notch variant. It has the same candidate rules as the wedge variant, with
            // SizeOfNotch providing the geometry.
            double ortTolVal = 1e+100;
            isProjected = false;
            projectedValue = 0.0;
            
            if(spln!=null)
            {
                GdtObjectCollection cntrlColl = spln.GetAppliedAnnotations();

                GeoPoint la = new GeoPoint();
                GeoUnitVector v = new GeoUnitVector();
                GeoUnitVector v2 = new GeoUnitVector();
                GeoUnitVector v3 = new GeoUnitVector();
                double dimension1 = 0.0, dimension2 = 0.0;
                // The notch's in-plane directions and two extents are needed before the loop by
                // the angle conversion.
                SizeOfNotch(spln, ref la, ref v, ref v2, ref v3, ref dimension1, ref dimension2);


                for (int k = 0; k < cntrlColl.Count; k++)
                {
                    GdtAnnotation ortTolCheck = cntrlColl[k] as GdtAnnotation;
                    if (ortTolCheck is GdtOrientation)
                    {
                        GdtOrientation orientation = ortTolCheck as GdtOrientation;
                        // Each orientation candidate gets its own bonus call, and the zone
                        // compared is tolerance plus bonus. For example, 0.05 + 0.02 = 0.07.
                        double mcmVal = ComputeMcmBonus(theFeat, orientation.Modifier, nominalHalfWidth, canMCM, isInner, false,
                                                        ref canChangeSize, ref actualHalfWidth);
                        double tolVal = orientation.Tolerance + mcmVal;

                        if (tolVal < ortTolVal)
                        {
                            isProjected = orientation.ProjectedZoneEnabled;
                            projectedValue = orientation.ProjectedZoneValue;
                            ortTolVal = tolVal;
                            ortTol = orientation;
                        }
                    }
                    else if (ortTolCheck is GdtAngleBetween)
                    {
                        GdtAngleBetween angleBetween = ortTolCheck as GdtAngleBetween;

                        // Skips angle-between controls where the notch is only the origin.
                        if (spln.Equals(angleBetween.Feature))
                        {
                            GeoUnitVector normVec = new GeoUnitVector();
                            // The origin's data chooses between a projected length along normVec
                            // and plain dimension1.
                            if (angleBetween.OriginFeature.AngleBetweenOriginData(GdtActualNominal.Nominal, normVec) == GdtFeature.GdtAngleBetweenOriginType.Projection)
                            {
                                double v3Dimension = normVec.Dot(v3) * dimension2;
                                double v2Dimension = normVec.Dot(v2) * dimension1;

                                // As in the wedge variant, the projected length replaces
                                // dimension1 for the rest of this call.
                                dimension1 = System.Math.Sqrt(v3Dimension * v3Dimension + v2Dimension * v2Dimension);

                                double tolVal = dimension1 * System.Math.Tan((angleBetween.GetUpperLimit() - angleBetween.GetLowerLimit()) / 2.0);

                                if (tolVal < ortTolVal)
                                {
                                    ortTolVal = tolVal;
                                    ortTol = angleBetween;
                                }
                            }
                            else
                            {
                                // Uses dimension1 as the lever arm, so a zero extent turns any
                                // angle into a zero zone that then wins the minimum.
                                double tolVal = dimension1 * System.Math.Tan((angleBetween.GetUpperLimit() - angleBetween.GetLowerLimit()) / 2.0);

                                if (tolVal < ortTolVal)
                                {
                                    ortTolVal = tolVal;
                                    ortTol = angleBetween;
                                }
                            }
                        }
                    }
                    else if (_computation.Measurement.ImpliedOrientations && (ortTolCheck is GdtDistanceBetween))
                    {
                        GdtDistanceBetween distanceBetween = ortTolCheck as GdtDistanceBetween;

                        // Only distance controls on this notch are turned into a zone, taken as
                        // upper limit minus lower limit.
                        if (spln.Equals(distanceBetween.Feature))
                        {
                            double tolVal = distanceBetween.GetUpperLimit() - distanceBetween.GetLowerLimit();

                            if (tolVal < ortTolVal)
                            {
                                ortTolVal = tolVal;
                                ortTol = distanceBetween;
                            }
                        }
                    }
                    else if (_computation.Measurement.ImpliedOrientations && (ortTolCheck is GdtProfile))
                    {
                        GdtProfile profile = ortTolCheck as GdtProfile;

                        // Profile tolerance competes unchanged when implied orientations are on.
                        double tolVal = profile.Tolerance;
                        if (tolVal < ortTolVal)
                        {
                            ortTolVal = tolVal;
                            ortTol = profile;
                        }
                    }
                    else if (_computation.Measurement.ImpliedOrientations && (ortTolCheck is GdtPosition))
                    {
                        GdtPosition position = ortTolCheck as GdtPosition;
                        // Position zone plus its material-condition bonus. A winning position also
                        // reports its projected-zone flag and value.
                        double mcmVal = ComputeMcmBonus(theFeat, position.Modifier, nominalHalfWidth, canMCM, isInner, false,
                                                        ref canChangeSize, ref actualHalfWidth);
                        double tolVal = position.Tolerance + mcmVal;

                        if (tolVal < ortTolVal)
                        {
                            isProjected = position.ProjectedZoneEnabled;
                            projectedValue = position.ProjectedZoneValue;
                            ortTolVal = tolVal;
                            ortTol = position;
                        }
                    }
                }
            }

            // No winner leaves the sentinel, which is replaced by 0.
            if (ortTolVal >= 1e+100)
                ortTolVal = 0.0;

            return ortTolVal;
        }


        /// *******************************************************************************************
        //     FindTheOrientation
        /// *******************************************************************************************
        private double FindTheOrientation(TaPart part, GdtSimpleClosedSlot spln, GdtVerifiedFeature theFeat, double nominalHalfWidth,
                                          bool canMCM, bool isInner, ref bool canChangeSize, ref double actualHalfWidth,
                                          ref bool isProjected, ref double projectedValue, ref GdtAnnotation ortTol)
        {
            // Closed-slot variant. It matches the notch and wedge variants, with SizeOfClosedSlot
            // supplying the geometry.
            double ortTolVal = 1e+100;
            isProjected = false;
            projectedValue = 0.0;
            
            if(spln!=null)
            {
                GdtObjectCollection cntrlColl = spln.GetAppliedAnnotations();

                GeoPoint la = new GeoPoint();
                GeoUnitVector v = new GeoUnitVector();
                GeoUnitVector v2 = new GeoUnitVector();
                GeoUnitVector v3 = new GeoUnitVector();
                double dimension1 = 0.0, dimension2 = 0.0;
                // The slot's directions and extents must be known before any angle-between can be
                // converted to a length.
                SizeOfClosedSlot(spln, ref la, ref v, ref v2, ref v3, ref dimension1, ref dimension2);


                for (int k = 0; k < cntrlColl.Count; k++)
                {
                    GdtAnnotation ortTolCheck = cntrlColl[k] as GdtAnnotation;
                    if (ortTolCheck is GdtOrientation)
                    {
                        GdtOrientation orientation = ortTolCheck as GdtOrientation;
                        // The bonus is added before comparison, so a modifier can make an
                        // otherwise tighter orientation control lose.
                        double mcmVal = ComputeMcmBonus(theFeat, orientation.Modifier, nominalHalfWidth, canMCM, isInner, false,
                                                        ref canChangeSize, ref actualHalfWidth);
                        double tolVal = orientation.Tolerance + mcmVal;

                        if (tolVal < ortTolVal)
                        {
                            isProjected = orientation.ProjectedZoneEnabled;
                            projectedValue = orientation.ProjectedZoneValue;
                            ortTolVal = tolVal;
                            ortTol = orientation;
                        }
                    }
                    else if (ortTolCheck is GdtAngleBetween)
                    {
                        GdtAngleBetween angleBetween = ortTolCheck as GdtAngleBetween;

                        // Angle-between controls where the slot is the origin rather than the
                        // toleranced feature are ignored.
                        if (spln.Equals(angleBetween.Feature))
                        {
                            GeoUnitVector normVec = new GeoUnitVector();
                            // With a Projection origin the lever arm is the slot's extent seen
                            // along normVec. Otherwise it is dimension1.
                            if (angleBetween.OriginFeature.AngleBetweenOriginData(GdtActualNominal.Nominal, normVec) == GdtFeature.GdtAngleBetweenOriginType.Projection)
                            {
                                double v3Dimension = normVec.Dot(v3) * dimension2;
                                double v2Dimension = normVec.Dot(v2) * dimension1;

                                // This sqrt result overwrites dimension1, which any later
                                // angle-between in this loop then uses.
                                dimension1 = System.Math.Sqrt(v3Dimension * v3Dimension + v2Dimension * v2Dimension);

                                double tolVal = dimension1 * System.Math.Tan((angleBetween.GetUpperLimit() - angleBetween.GetLowerLimit()) / 2.0);

                                if (tolVal < ortTolVal)
                                {
                                    ortTolVal = tolVal;
                                    ortTol = angleBetween;
                                }
                            }
                            else
                            {
                                // Half the angular range times dimension1 gives the linear zone.
                                // With equal limits the range is zero and the zone is 0.
                                double tolVal = dimension1 * System.Math.Tan((angleBetween.GetUpperLimit() - angleBetween.GetLowerLimit()) / 2.0);

                                if (tolVal < ortTolVal)
                                {
                                    ortTolVal = tolVal;
                                    ortTol = angleBetween;
                                }
                            }
                        }
                    }
                    else if (_computation.Measurement.ImpliedOrientations && (ortTolCheck is GdtDistanceBetween))
                    {
                        GdtDistanceBetween distanceBetween = ortTolCheck as GdtDistanceBetween;

                        // Only distance controls whose feature is this slot contribute, as their
                        // full band width.
                        if (spln.Equals(distanceBetween.Feature))
                        {
                            double tolVal = distanceBetween.GetUpperLimit() - distanceBetween.GetLowerLimit();

                            if (tolVal < ortTolVal)
                            {
                                ortTolVal = tolVal;
                                ortTol = distanceBetween;
                            }
                        }
                    }
                    else if (_computation.Measurement.ImpliedOrientations && (ortTolCheck is GdtProfile))
                    {
                        GdtProfile profile = ortTolCheck as GdtProfile;

                        // Profile tolerance is taken directly as the zone width.
                        double tolVal = profile.Tolerance;
                        if (tolVal < ortTolVal)
                        {
                            ortTolVal = tolVal;
                            ortTol = profile;
                        }
                    }
                    else if (_computation.Measurement.ImpliedOrientations && (ortTolCheck is GdtPosition))
                    {
                        GdtPosition position = ortTolCheck as GdtPosition;
                        // Position candidates get the same bonus treatment as orientation
                        // candidates before the minimum test.
                        double mcmVal = ComputeMcmBonus(theFeat, position.Modifier, nominalHalfWidth, canMCM, isInner, false,
                                                        ref canChangeSize, ref actualHalfWidth);
                        double tolVal = position.Tolerance + mcmVal;

                        if (tolVal < ortTolVal)
                        {
                            isProjected = position.ProjectedZoneEnabled;
                            projectedValue = position.ProjectedZoneValue;
                            ortTolVal = tolVal;
                            ortTol = position;
                        }
                    }
                }
            }

            // If no annotation qualified, 0 is returned instead of the sentinel.
            if (ortTolVal >= 1e+100)
                ortTolVal = 0.0;

            return ortTolVal;
        }
    }
}
