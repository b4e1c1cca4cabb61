/*
 * Computes how far a compound wedge or a notch may shift under its location controls, applies that
 * shift to the feature's actual geometry, and returns the movement through the ref movedist and
 * nominalShift arguments and feature.Movement. Each method walks the feature's controls and keeps
 * the one with the smallest half-range, along with its transform and contributing annotations.
 * When orientations are enabled for the feature, tilted candidates built from FindTheOrientation
 * and GetOrientationVector are scored with _computation.ComputeInprocessDistance, and the best one
 * is kept. Otherwise the actual geometry is only translated. Both paths then scale the results by
 * the projection onto the measurement direction and pass them to AddFromPatterns, reading the
 * shared isFrom and fromPatterns state.
 */
using System;
using System.Collections;
using PrizMetrik.Geometry;
using PrizMetrik.GdtAnalysis;
using PrizMetrik.GdtAnalysisSupport;

namespace SolidWorks.ToleranceAnalysisMinMax
{
    public partial class TaCreateActuals
    {
        #region Private Methods and Data

        /// <summary>
        /// Shift a compound wedge.

        /// </summary>
        /// <param name="type">Maximum or Minumum minimization/maximization.</param>
        /// <param name="part">The part to move.</param>
        /// <param name="theVFeat">The GD&T feature associated with this wedge feature.</param>
        /// <param name="direction"></param>
        /// <param name="movedist">The mumuber of units the wedge was moved.
        /// A prmary parameter is altered when this call returns.</param>
        /// <param name="nominalShift"></param>
        /// <param name="feature">The feature data structure associated with
        /// this feature in the assembly.</param>
        private void MoveCompoundWedge(TaComputeType type, TaPart part, GdtVerifiedFeature theVFeat, GeoUnitVector direction, ref double movedist, ref double nominalShift, TaAssemblyFeature feature)
        {
            // Filled by the position-style ComputeTransform calls and reset to zero when a
            // from-pattern supplies the transform. It only adds to movedist on the non-orientation
            // path at the end.
            double shift = 0.0;
            // The as cast gives null for any other feature type, and the call on the next line
            // would then throw.
            GdtCompoundWedge gdtFeature = theVFeat.Feature as GdtCompoundWedge;
            GeoWedge nomWedge = gdtFeature.GetNomCompoundWedge();
            // The wedge axis is taken from the nominal wedge, so the actual wedge's current tilt
            // does not affect the chosen direction.
            GeoUnitVector wedgevector = new GeoUnitVector(nomWedge.I, nomWedge.J, nomWedge.K);
            // Decides whether the wedge axis already points into the same half-space as the
            // measurement direction.
            bool dirmaltest = wedgevector.Dot(direction) >= 0.0;
            GeoUnitVector datumDirection = wedgevector;
            if (!dirmaltest)
            {
                // Flips the axis so that datumDirection points with direction. For example, axis
                // (0,0,1) against direction (0,0,-1) gives dot -1, so datumDirection becomes
                // (0,0,-1).
                datumDirection.IJK(-datumDirection.I, -datumDirection.J, -datumDirection.K);
            }
            // Identity by default. If no control is selected below, the actual wedge is moved
            // without any datum transform.
            GeoTransform transform = new GeoTransform();
            GdtAnnotation controlToAlter = null;
            GdtAnnotation distanceBetweenControl = null;
            // Receives datum annotations from ComputeTransform so they can be recorded as
            // contributors after the loop.
            GdtAnnotationCollection zDatums = new GdtAnnotationCollection();

            // minimize/maximize the position location
            for (int i = 0; theVFeat.ZControlled && i < theVFeat.ZControls.Count; i++)
            {
                if (theVFeat.ZControls[i] is GdtDistanceBetween)
                {
                    GdtDistanceBetween datumDistance = theVFeat.ZControls[i] as GdtDistanceBetween;
                    double maxPosLoc = 0.0;
                    double minPosLoc = 0.0;
                    double nomPosLoc = 0.0;
                    
                    // Fills the nominal, maximum and minimum location of the feature relative to
                    // the distance-between origin.
                    DistanceBetween(datumDistance, ref nomPosLoc, ref maxPosLoc, ref minPosLoc, theVFeat.Feature);

                    // Uses the room toward the upper limit when the control's direction agrees
                    // with datumDirection, and the room toward the lower limit otherwise. For
                    // example, nom 10, max 10.2, min 9.9 gives 0.2 when aligned and 0.1 when
                    // opposed.
                    double mov = DistanceBetweenDirectionVector(datumDistance).Dot(datumDirection) > 0.0 ?
                        maxPosLoc - nomPosLoc : nomPosLoc - minPosLoc;

                    // The smallest room wins. movedist == 0 means nothing has been chosen yet, so
                    // the first control always wins, and a later control replaces a chosen zero. A
                    // nonzero movedist passed in by the caller acts as an upper bound.
                    if (mov < movedist || movedist == 0.0)
                    {
                        movedist = mov;
                        // The offset of the tolerance midpoint from nominal. With max 10.2, min
                        // 9.9 and nom 10, this is 0.05.
                        nominalShift = (maxPosLoc + minPosLoc) / 2.0 - nomPosLoc;
                        bool negate = DistanceBetweenDirectionVector(datumDistance).Dot(datumDirection) < 0.0;
                        // Keeps the sign when the opposed-direction flag matches a Minimum
                        // computation, and negates it otherwise. For example, Maximum with aligned
                        // directions gives false == false, so 0.05 stays 0.05.
                        nominalShift = nominalShift * ((negate == (type == TaComputeType.Minimum)) ? 1.0 : -1.0);
                        // The transform is built from the distance-between origin feature along
                        // the wedge axis rather than along the measurement direction.
                        transform = ComputeTransform(datumDistance.OriginFeature, wedgevector, true, null);
                        controlToAlter = theVFeat.ZControls[i];
                        distanceBetweenControl = null;
                    }
                }
                else if (theVFeat.ZControls[i] is GdtPosition)
                {
                    GdtPosition cntrl = theVFeat.ZControls[i] as GdtPosition;
                    double tol = cntrl.Tolerance;
                    double mov = 0.0;
                    // Half the position tolerance, so a 0.1 zone allows 0.05 of travel.
                    mov = ((tol + mov) / 2.0);
                    if (mov < movedist || movedist == 0.0)
                    {
                        movedist = mov;
                        nominalShift = 0.0;
                        // Also writes shift and appends the datums of this control to zDatums.
                        transform = ComputeTransform(cntrl, direction, null, wedgevector, ref shift, zDatums, _computation.Measurement.DoOrientations);
                        controlToAlter = theVFeat.ZControls[i];
                        distanceBetweenControl = null;
                    }

                    // Outside a from computation, if a from-pattern was already recorded for the
                    // controlled feature, its origin transform replaces the transform and shift is
                    // zeroed. This happens whether or not this control won the comparison above.
                    if (!isFrom)
                    {
                        bool found = false;
                        for (int z = 0; !found && z < fromPatterns.Count; z++)
                        {
                            if (fromPatterns[z].Feature.Equals(cntrl.Feature))
                            {
                                found = true;
                                transform = fromPatterns[z].OriginTransform;
                                shift = 0.0;
                            }
                        }
                    }
                }
                else if (theVFeat.ZControls[i] is GdtCompositePosition)
                {
                    GdtCompositePosition cntrl = theVFeat.ZControls[i] as GdtCompositePosition;
                    double tol = cntrl.Tolerance;
                    double mov = 0.0;
                    // Composite position follows the same half-tolerance and from-pattern rules as
                    // a plain position.
                    mov = ((tol + mov) / 2.0);
                    if (mov < movedist || movedist == 0.0)
                    {
                        movedist = mov;
                        nominalShift = 0.0;
                        transform = ComputeTransform(cntrl, direction, null, wedgevector, ref shift, zDatums, _computation.Measurement.DoOrientations);
                        controlToAlter = theVFeat.ZControls[i];
                        distanceBetweenControl = null;
                    }

                    if (!isFrom)
                    {
                        bool found = false;
                        for (int z = 0; !found && z < fromPatterns.Count; z++)
                        {
                            if (fromPatterns[z].Feature.Equals(cntrl.Feature))
                            {
                                found = true;
                                transform = fromPatterns[z].OriginTransform;
                                shift = 0.0;
                            }
                        }
                    }
                }
                else if (theVFeat.ZControls[i] is GdtSymmetry)
                {
                    GdtSymmetry cntrl = theVFeat.ZControls[i] as GdtSymmetry;
                    double tol = cntrl.Tolerance;
                    double mov = 0.0;
                    // Symmetry follows the same half-tolerance and from-pattern rules as a
                    // position.
                    mov = ((tol + mov) / 2.0);
                    if (mov < movedist || movedist == 0.0)
                    {
                        movedist = mov;
                        nominalShift = 0.0;
                        transform = ComputeTransform(cntrl, direction, null, wedgevector, ref shift, zDatums, _computation.Measurement.DoOrientations);
                        controlToAlter = theVFeat.ZControls[i];
                        distanceBetweenControl = null;
                    }

                    if (!isFrom)
                    {
                        bool found = false;
                        for (int z = 0; !found && z < fromPatterns.Count; z++)
                        {
                            if (fromPatterns[z].Feature.Equals(cntrl.Feature))
                            {
                                found = true;
                                transform = fromPatterns[z].OriginTransform;
                                shift = 0.0;
                            }
                        }
                    }
                }
            }

            // Records the winning control and all collected datums as contributors to the assembly
            // feature.
            AddContributing(controlToAlter, feature);
            AddContributing(distanceBetweenControl, feature);
            for (int i = 0; zDatums != null && i < zDatums.Count; i++)
            {
                AddContributing(zDatums[i], feature);
            }
            // Marks the feature as orientable even when the orientation search below does not run.
            feature.CanHaveOrientation = true;
            // The orientation search runs only when orientations are globally on and this feature
            // is selected for them. Otherwise the plain translation path after this block is used.
            if (_computation.Measurement.DoOrientations && _computation.Measurement.OrientFeature(feature.Feature))
            {
                bool doMax = (type == TaComputeType.Maximum);
                // The baseline score is the in-process distance with the chosen transform and no
                // extra translation or tilt. A candidate must beat it to be kept.
                double maxTolZone = _computation.ComputeInprocessDistance(type, part, feature, transform, direction);
                GeoWedge maxWedge = gdtFeature.GetActCompoundWedge().Transform(transform);
                GeoVector aVector = new GeoVector(datumDirection.I * movedist, datumDirection.J * movedist, datumDirection.K * movedist);
                // The reference candidate is the actual wedge under the transform, pushed by
                // movedist along datumDirection.
                maxWedge.XYZIJK(maxWedge.X + aVector.I, maxWedge.Y + aVector.J, maxWedge.Z + aVector.K, maxWedge.I, maxWedge.J, maxWedge.K, maxWedge.DirectionI, maxWedge.DirectionJ, maxWedge.DirectionK, maxWedge.Angle);
                GeoTransform tempTransform = WedgeTransform(nomWedge, maxWedge);
                // The score of the pure translation. The final movedist is measured as the gain
                // over this value.
                double tempTolZone = _computation.ComputeInprocessDistance(type, part, feature, tempTransform, direction);

                GeoWedge newWedge = maxWedge;
                bool found = false;
                double mmc = 0.0;
                GdtAnnotation control = null;
                GdtAnnotation datumFeature = null;
                bool foundinner = false;
                // Starts as the half nominal angle. FindTheOrientation may overwrite it, and it is
                // doubled wherever a candidate angle is set.
                double angle = nomWedge.Angle / 2.0;
                // Returns the available orientation travel and may set control to the datum
                // annotation that limits it, along with found, mmc and foundinner.
                double moved = FindTheOrientation(part, gdtFeature, theVFeat, nomWedge.Angle / 2.0,
                    true, gdtFeature.IsInner, ref foundinner, ref angle, ref found, ref mmc, ref control);
                // Translation left after spending half the orientation travel. movedist 0.05 with
                // moved 0.04 leaves 0.03. moved 0.12 gives -0.01, which is clamped to 0 below.
                double adjustMovedist = movedist - moved / 2.0;
                // When a limiting control exists and the orientation travel exceeds the
                // translation budget, the travel is also cut back to movedist.
                if (control != null && adjustMovedist < 0.0)
                {
                    adjustMovedist = 0.0;
                    moved = movedist;
                }
                else if (control == null && adjustMovedist < 0.0)
                {
                    adjustMovedist = 0.0;
                }
                // With no orientation travel, no candidates are tried. newWedge stays the
                // translated reference and maxTolZone stays the baseline.
                if (moved > 0.0)
                {
                    for (int n = 0; n < _computation.Measurement.NbOrientations; n++)
                    {
                        // Orientations are spread evenly around a full turn. Four orientations
                        // give 0, π/2, π and 3π/2. Zero orientations skip the loop.
                        double orientAngle = n * Math.PI * 2.0 /
                            _computation.Measurement.NbOrientations;
                        double angleShift = 0.0;
                        ArrayList points = new ArrayList();
                        // Returns the tilt axis for this angle, sets angleShift and fills points
                        // with candidate origins. A null axis skips this orientation.
                        GeoUnitVector orientAxis = GetOrientationVector(orientAngle, gdtFeature, moved, ref angleShift, points);
                        if (orientAxis != null)
                        {
                            for (int p = 0; p < points.Count; p++)
                            {
                                GeoWedge orientWedge = nomWedge.Clone() as GeoWedge;
                                GeoPoint point = points[p] as GeoPoint;
                                // Each candidate starts from the nominal wedge with its origin
                                // moved to the sample point, then mapped through the control
                                // transform.
                                orientWedge.XYZIJK(point.X, point.Y, point.Z, orientWedge.I, orientWedge.J, orientWedge.K, orientWedge.DirectionI, orientWedge.DirectionJ, orientWedge.DirectionK, orientWedge.Angle);
                                maxWedge = orientWedge.Transform(transform);
                                GeoUnitVector newI = new GeoUnitVector(maxWedge.I, maxWedge.J, maxWedge.K);
                                GeoUnitVector neI = newI.RotateAbout(orientAxis, -angleShift);
                                GeoUnitVector newD = new GeoUnitVector(maxWedge.DirectionI, maxWedge.DirectionJ, maxWedge.DirectionK).RotateAbout(orientAxis, -angleShift);
                                // The offset along datumDirection is nominalShift minus the
                                // remaining translation, and it is subtracted from the position
                                // below.
                                aVector = new GeoVector(datumDirection.I * (nominalShift - adjustMovedist), datumDirection.J * (nominalShift - adjustMovedist), datumDirection.K * (nominalShift - adjustMovedist));
                                // First candidate: the axis and the in-plane direction are both
                                // tilted by -angleShift, and the full angle is set to twice the
                                // half angle.
                                maxWedge.XYZIJK(maxWedge.X - aVector.I, maxWedge.Y - aVector.J, maxWedge.Z - aVector.K, neI.I, neI.J, neI.K, newD.I, newD.J, newD.K, angle * 2.0);

                                tempTransform = WedgeTransform(nomWedge, maxWedge);
                                // Rebuilding the wedge from the nominal through tempTransform
                                // makes the stored wedge match the transform that is scored. The
                                // angle is then set again.
                                maxWedge = nomWedge.Transform(tempTransform);
                                maxWedge.XYZIJK(maxWedge.X, maxWedge.Y, maxWedge.Z, maxWedge.I, maxWedge.J, maxWedge.K, maxWedge.DirectionI, maxWedge.DirectionJ, maxWedge.DirectionK, angle * 2.0);
                                double tempTol = _computation.ComputeInprocessDistance(type, part, feature, tempTransform, direction);
                                // The 1e-12 margin keeps ties from replacing an earlier result.
                                // Maximum keeps the larger score, Minimum the smaller.
                                if (doMax && tempTol - 1e-12 > maxTolZone)
                                {
                                    maxTolZone = tempTol;
                                    newWedge = maxWedge;
                                    datumFeature = control;
                                }
                                if (!doMax && tempTol + 1e-12 < maxTolZone)
                                {
                                    maxTolZone = tempTol;
                                    newWedge = maxWedge;
                                    datumFeature = control;
                                }

                                // Second candidate: the same point tilted the other way
                                // (+angleShift). Only the axis is rotated here, and aVector is
                                // reused from the first candidate.
                                maxWedge = orientWedge.Transform(transform);
                                neI = newI.RotateAbout(orientAxis, angleShift);
                                maxWedge.XYZIJK(maxWedge.X - aVector.I, maxWedge.Y - aVector.J, maxWedge.Z - aVector.K, neI.I, neI.J, neI.K, maxWedge.DirectionI, maxWedge.DirectionJ, maxWedge.DirectionK, maxWedge.Angle);

                                tempTransform = WedgeTransform(nomWedge, maxWedge);
                                maxWedge = nomWedge.Transform(tempTransform);
                                maxWedge.XYZIJK(maxWedge.X, maxWedge.Y, maxWedge.Z, maxWedge.I, maxWedge.J, maxWedge.K, maxWedge.DirectionI, maxWedge.DirectionJ, maxWedge.DirectionK, angle * 2.0);
                                // mmc is reused to hold this candidate's score, overwriting the
                                // value from FindTheOrientation.
                                mmc = _computation.ComputeInprocessDistance(type, part, feature, tempTransform, direction);
                                if (doMax && mmc - 1e-12 > maxTolZone)
                                {
                                    maxTolZone = mmc;
                                    newWedge = maxWedge;
                                    datumFeature = control;
                                }
                                if (!doMax && mmc + 1e-12 < maxTolZone)
                                {
                                    maxTolZone = mmc;
                                    newWedge = maxWedge;
                                    datumFeature = control;
                                }
                            }
                        }
                    }
                }
                // datumFeature is non-null only if some tilted candidate beat the baseline.
                AddContributing(datumFeature, feature);

                // Stores the winning wedge directly on the GD&T feature. The plain path below uses
                // SetActualCompoundWedge instead.
                gdtFeature.SetActCompoundWedge(newWedge);
                // Move the wedge the required amount  			
                double angleFraction = Math.Abs(wedgevector.Dot(direction));
                if (angleFraction < 0.00015230484360876083)
                {
                    shift = 0.0;
                }
                // Reports the gain over pure translation. A best score of 5.08 against a
                // translation score of 5.05 gives 0.03.
                movedist = maxTolZone - tempTolZone;
                // Scales the midpoint offset by the projection. 0.05 at a cosine of 0.5 becomes
                // 0.1, and it becomes 0 when nearly perpendicular.
                nominalShift = (angleFraction < 0.00015230484360876083) ? 0.0 :
                    nominalShift / Math.Abs(wedgevector.Dot(direction));

                aVector = new GeoVector(datumDirection.I * movedist, datumDirection.J * movedist, datumDirection.K * movedist);
                AddFromPatterns(controlToAlter, distanceBetweenControl,
                    null, movedist, nominalShift, transform, aVector);
                // The orientation path returns here, so the plain translation below never runs
                // after a search.
                feature.Movement = aVector;
                return;
            }
            // Plain path: the actual wedge is mapped through the chosen transform and translated
            // by the unscaled movedist along datumDirection.
            GeoWedge wedge = gdtFeature.GetActCompoundWedge().Transform(transform);
            GeoVector vector = new GeoVector(datumDirection.I * movedist, datumDirection.J * movedist, datumDirection.K * movedist);
            wedge.XYZIJK(wedge.X + vector.I, wedge.Y + vector.J,
                wedge.Z + vector.K, wedge.I, wedge.J, wedge.K, wedge.DirectionI,
                wedge.DirectionJ, wedge.DirectionK, wedge.Angle);
            SetActualCompoundWedge(gdtFeature, wedge);

            // Move the wedge the required amount  			
            double angFrac = Math.Abs(wedgevector.Dot(direction));
            if (angFrac < 0.00015230484360876083)
            {
                shift = 0.0;
            }
            // Rescales the travel onto the measurement direction and adds shift. movedist 0.05,
            // cosine 0.5 and shift 0.01 give 0.11. feature.Movement still uses the unscaled vector
            // built above.
            movedist = (angFrac < 0.00015230484360876083) ? 0.0 : movedist / angFrac + shift;
            nominalShift = (angFrac < 0.00015230484360876083) ? 0.0 :
                nominalShift / Math.Abs(wedgevector.Dot(direction));
            AddFromPatterns(controlToAlter, distanceBetweenControl,
                null, movedist, nominalShift, transform, vector);
            feature.Movement = vector;
        }

        /// <summary>
        /// Shift a Notch.
        /// </summary>
        /// <param name="type">Maximum or Minumum minimization/maximization.</param>
        /// <param name="part">The part to move.</param>
        /// <param name="theVFeat">The GD&T feature associated with this notch.</param>
        /// <param name="direction"></param>
        /// <param name="movedist">The mumuber of units the notch was moved.
        /// A prmary parameter is altered when this call returns.</param>
        /// <param name="nominalShift"></param>
        /// <param name="feature">The feature data structure associated with
        /// this feature in the assembly.</param>
        private void MoveNotch(TaComputeType type, TaPart part, GdtVerifiedFeature theVFeat, GeoUnitVector direction, ref double movedist, ref double nominalShift, TaAssemblyFeature feature)
        {
            // Same role as in the wedge method: set by ComputeTransform, zeroed by a from-pattern,
            // and used only in the final plain-path movedist.
            double shift = 0.0;
            GdtSimpleNotch gdtFeature = theVFeat.Feature as GdtSimpleNotch;
            bool inner = false;
            // Only GdtNotch and GdtCompoundNotch carry an inner flag. Any other simple notch is
            // treated as not inner.
            if (gdtFeature is GdtNotch)
            {
                inner = (gdtFeature as GdtNotch).IsInner;
            }
            else if (gdtFeature is GdtCompoundNotch)
            {
                inner = (gdtFeature as GdtCompoundNotch).IsInner;
            }
            GeoNotch nomNotch = gdtFeature.GetNomNotch();
            GeoUnitVector notchvector = new GeoUnitVector(nomNotch.I, nomNotch.J, nomNotch.K);
            // The cross product of the notch normal and its longitude gives the direction across
            // the notch, perpendicular to both.
            notchvector = notchvector.Cross(new GeoUnitVector(nomNotch.LongitudeI, nomNotch.LongitudeJ, nomNotch.LongitudeK));
            bool dirmaltest = notchvector.Dot(direction) >= 0.0;
            GeoUnitVector datumDirection = notchvector;
            if (!dirmaltest)
            {
                // Flips the across direction so it points with the measurement direction, as in
                // the wedge method.
                datumDirection.IJK(-datumDirection.I, -datumDirection.J, -datumDirection.K);
            }
            GeoTransform transform = new GeoTransform();

            // Both calls run before the control loop, preparing datum bonus state and size limits
            // from the nominal width.
            SetActualDatumToMCMBonus(part, theVFeat, gdtFeature, true, inner, feature);
            ComputeFeatureLimits(theVFeat, nomNotch.Width, false, feature);
            GdtAnnotation controlToAlter = null;
            GdtAnnotation distanceBetweenControl = null;
            // fixsize true keeps the notch's current width. When false, fixval holds half of the
            // width to impose.
            bool fixsize = true;
            double fixval = 0.0;
            GdtAnnotationCollection yDatums = new GdtAnnotationCollection();

            // minimize/maximize the position location
            // NOTE - this may have problems if there are MMC bonus datums in here, 
            //   since they may not be at their right MMC settings at this point!!!
            //    Do a simgle pass for calculating the amount to move.
            for (int i = 0; theVFeat.YControlled && i < theVFeat.YControls.Count; i++)
            {
                if (theVFeat.YControls[i] is GdtDistanceBetween)
                {
                    GdtDistanceBetween datumDistance = theVFeat.YControls[i] as GdtDistanceBetween;
                    double maxPosLoc = 0.0;
                    double minPosLoc = 0.0;
                    double nomPosLoc = 0.0;
                    DistanceBetween(datumDistance, ref nomPosLoc, ref maxPosLoc, ref minPosLoc, theVFeat.Feature);
                    double mov = DistanceBetweenDirectionVector(datumDistance).Dot(datumDirection) > 0.0 ?
                        maxPosLoc - nomPosLoc : nomPosLoc - minPosLoc;

                    if (mov < movedist || movedist == 0.0)
                    {
                        movedist = mov;
                        nominalShift = (maxPosLoc + minPosLoc) / 2.0 - nomPosLoc;
                        bool negate = DistanceBetweenDirectionVector(datumDistance).Dot(datumDirection) < 0.0;
                        nominalShift = nominalShift * ((negate == (type == TaComputeType.Minimum)) ? 1.0 : -1.0);
                        transform = ComputeTransform(datumDistance.OriginFeature, notchvector, true, null);
                        controlToAlter = theVFeat.YControls[i];
                        distanceBetweenControl = null;
                    }
                }
                else if (theVFeat.YControls[i] is GdtPosition)
                {
                    GdtPosition cntrl = theVFeat.YControls[i] as GdtPosition;
                    
                    bool fix = true;
                    double val = 0.0;
                    // Bonus tolerance from the control's modifier and the nominal width. It also
                    // reports through fix and val whether and how the size must be fixed.
                    double bonus = ComputeMcmBonus(theVFeat, cntrl.Modifier, nomNotch.Width, true, inner, false, ref fix, ref val);
                    // A nonzero bonus makes the size dimension a contributor. It is added even if
                    // this control does not win the comparison.
                    if (bonus != 0.0 && feature.SizeDimension is object)
                    {
                        yDatums.Add(feature.SizeDimension);
                    }

                    // Half of tolerance plus bonus. A tol of 0.1 with a bonus of 0.04 allows 0.07
                    // of travel.
                    double mov = (cntrl.Tolerance + bonus) / 2.0;
                    if (mov < movedist || movedist == 0.0)
                    {
                        movedist = mov;
                        nominalShift = 0.0;
                        // The size decision of the winning control is carried forward for the
                        // later width handling.
                        fixsize = fix;
                        fixval = val;
                        transform = ComputeTransform(cntrl, direction, null, notchvector, ref shift, yDatums, _computation.Measurement.DoOrientations);
                        controlToAlter = theVFeat.YControls[i];
                        distanceBetweenControl = null;
                    }

                    if (!isFrom)
                    {
                        bool found = false;
                        for (int z = 0; !found && z < fromPatterns.Count; z++)
                        {
                            if (fromPatterns[z].Feature.Equals(cntrl.Feature))
                            {
                                found = true;
                                transform = fromPatterns[z].OriginTransform;
                                shift = 0.0;
                            }
                        }
                    }
                }
                else if (theVFeat.YControls[i] is GdtCompositePosition)
                {
                    GdtCompositePosition cntrl = theVFeat.YControls[i] as GdtCompositePosition;
                    
                    bool fix = true;
                    double val = 0.0;
                    // Composite position uses the same bonus, selection and from-pattern logic as
                    // a plain position.
                    double bonus = ComputeMcmBonus(theVFeat, cntrl.Modifier, nomNotch.Width, true, inner, false, ref fix, ref val);
                    if (bonus != 0.0 && feature.SizeDimension is object)
                    {
                        yDatums.Add(feature.SizeDimension);
                    }

                    double mov = (cntrl.Tolerance + bonus) / 2.0;
                    if (mov < movedist || movedist == 0.0)
                    {
                        movedist = mov;
                        nominalShift = 0.0;
                        fixsize = fix;
                        fixval = val;
                        transform = ComputeTransform(cntrl, direction, null, notchvector, ref shift, yDatums, _computation.Measurement.DoOrientations);
                        controlToAlter = theVFeat.YControls[i];
                        distanceBetweenControl = null;
                    }

                    if (!isFrom)
                    {
                        bool found = false;
                        for (int z = 0; !found && z < fromPatterns.Count; z++)
                        {
                            if (fromPatterns[z].Feature.Equals(cntrl.Feature))
                            {
                                found = true;
                                transform = fromPatterns[z].OriginTransform;
                                shift = 0.0;
                            }
                        }
                    }
                }
            }
            AddContributing(controlToAlter, feature);
            AddContributing(distanceBetweenControl, feature);
            for (int i = 0; yDatums != null && i < yDatums.Count; i++)
            {
                AddContributing(yDatums[i], feature);
            }
            feature.CanHaveOrientation = true;
            // Only for a compound notch whose size is still fixed and which is the measurement's
            // From or To feature with a non-zero size usage: both size limits are tried and the
            // better one is kept.
            if (fixsize && feature.Feature is GdtCompoundNotch)
            {
                if (((_computation.Measurement.FromUsage != (GdtDistanceBetween.GdtDistanceFeatureOfSizeUsage)0) &&
                (_computation.Measurement.FromFeature.Equals(feature.Feature))) ||
                ((_computation.Measurement.ToUsage != (GdtDistanceBetween.GdtDistanceFeatureOfSizeUsage)0) &&
                (_computation.Measurement.ToFeature.Equals(feature.Feature))))
                {
                    // The width is set to MaximumSize and scored with an identity transform.
                    GeoNotch maxnotch = gdtFeature.GetActNotch();
                    maxnotch.XYZIJK(maxnotch.Type, maxnotch.X, maxnotch.Y,
                        maxnotch.Z, maxnotch.I, maxnotch.J, maxnotch.K,
                        maxnotch.LongitudeI, maxnotch.LongitudeJ,
                        maxnotch.LongitudeK, maxnotch.Length, feature.MaximumSize);
                    SetActualCompoundNotch(feature.Feature as GdtCompoundNotch, maxnotch);

                    double maxTolZone = _computation.ComputeInprocessDistance(type, part, feature,
                        new GeoTransform(), direction);
                    // The width is set to MinimumSize and scored. mmc now holds the minimum-size
                    // score.
                    maxnotch.XYZIJK(maxnotch.Type, maxnotch.X, maxnotch.Y,
                        maxnotch.Z, maxnotch.I, maxnotch.J, maxnotch.K,
                        maxnotch.LongitudeI, maxnotch.LongitudeJ,
                        maxnotch.LongitudeK, maxnotch.Length, feature.MinimumSize);
                    SetActualCompoundNotch(feature.Feature as GdtCompoundNotch, maxnotch);
                    double mmc = _computation.ComputeInprocessDistance(type, part, feature,
                        new GeoTransform(), direction);
                    // Minimum size is kept if it scores lower for Minimum or higher for Maximum.
                    // Ties and all other cases keep maximum size.
                    if ((type == TaComputeType.Minimum && mmc < maxTolZone) ||
                        (type == TaComputeType.Maximum && mmc > maxTolZone))
                    {
                        fixsize = false;
                        // The size is no longer fixed, and fixval becomes half the chosen width. A
                        // MinimumSize of 9.98 gives 4.99.
                        fixval = feature.MinimumSize / 2.0;
                        maxnotch.XYZIJK(maxnotch.Type, maxnotch.X, maxnotch.Y,
                            maxnotch.Z, maxnotch.I, maxnotch.J, maxnotch.K,
                            maxnotch.LongitudeI, maxnotch.LongitudeJ,
                            maxnotch.LongitudeK, maxnotch.Length, feature.MinimumSize);
                        SetActualCompoundNotch(feature.Feature as GdtCompoundNotch, maxnotch);
                    }
                    else
                    {
                        fixsize = false;
                        fixval = feature.MaximumSize / 2.0;
                        maxnotch.XYZIJK(maxnotch.Type, maxnotch.X, maxnotch.Y,
                            maxnotch.Z, maxnotch.I, maxnotch.J, maxnotch.K,
                            maxnotch.LongitudeI, maxnotch.LongitudeJ,
                            maxnotch.LongitudeK, maxnotch.Length, feature.MaximumSize);
                        SetActualCompoundNotch(feature.Feature as GdtCompoundNotch, maxnotch);
                    }
                }
            }
            if (_computation.Measurement.DoOrientations && _computation.Measurement.OrientFeature(feature.Feature))
            {
                // When the size is still fixed, the current actual width is used, so fixval * 2
                // reproduces it.
                fixval = fixsize ? gdtFeature.GetActNotch().Width / 2.0 : fixval;
                bool doMax = (type == TaComputeType.Maximum);
                double maxTolZone = _computation.ComputeInprocessDistance(type, part, feature, transform, direction);
                GeoNotch maxNotch = gdtFeature.GetActNotch().Transform(transform);
                // Unlike the wedge method, the reference translation here runs along direction
                // itself, with the width forced to fixval * 2.
                GeoVector aVector = new GeoVector(direction.I * movedist, direction.J * movedist, direction.K * movedist);
                maxNotch.XYZIJK(maxNotch.Type, maxNotch.X + aVector.I, maxNotch.Y + aVector.J,
                    maxNotch.Z + aVector.K, maxNotch.I, maxNotch.J, maxNotch.K,
                    maxNotch.LongitudeI, maxNotch.LongitudeJ, maxNotch.LongitudeK,
                    maxNotch.Length, fixval * 2.0);
                GeoTransform tempTransform = NotchTransform(nomNotch, maxNotch);
                double tempTolZone = _computation.ComputeInprocessDistance(type, part, feature, tempTransform, direction);

                GeoNotch newNotch = maxNotch;
                bool found = false;
                double mmc = 0.0;
                GdtAnnotation control = null;
                GdtAnnotation datumFeature = null;
                // Given the half nominal width, FindTheOrientation may change fixsize and fixval
                // through ref, and returns the orientation travel.
                double moved = FindTheOrientation(part, gdtFeature, theVFeat, nomNotch.Width / 2.0,
                    true, inner, ref fixsize, ref fixval, ref found, ref mmc, ref control);
                // Same clamping as for the wedge: 0.05 minus half of 0.04 leaves 0.03, and a
                // negative remainder becomes 0.
                double adjustMovedist = movedist - moved / 2.0;
                if (control != null && adjustMovedist < 0.0)
                {
                    adjustMovedist = 0.0;
                    moved = movedist;
                }
                else if (control == null && adjustMovedist < 0.0)
                {
                    adjustMovedist = 0.0;
                }
                if (moved > 0.0)
                {
                    for (int n = 0; n < _computation.Measurement.NbOrientations; n++)
                    {
                        // Orientations are spread evenly around a full turn. Zero orientations
                        // skip the search.
                        double orientAngle = n * Math.PI * 2.0 /
                            _computation.Measurement.NbOrientations;
                        double angleShift = 0.0;
                        ArrayList points = new ArrayList();
                        GeoUnitVector orientAxis = GetOrientationVector(orientAngle, gdtFeature, moved, ref angleShift, points);
                        if (orientAxis != null)
                        {
                            for (int p = 0; p < points.Count; p++)
                            {
                                GeoNotch orientNotch = nomNotch.Clone() as GeoNotch;
                                GeoPoint point = points[p] as GeoPoint;
                                // Each candidate is the nominal notch relocated to the sample
                                // point, keeping its frame, length and width.
                                orientNotch.XYZIJK(orientNotch.Type, point.X, point.Y, point.Z, orientNotch.I, orientNotch.J, orientNotch.K, orientNotch.LongitudeI, orientNotch.LongitudeJ, orientNotch.LongitudeK, orientNotch.Length, orientNotch.Width);
                                maxNotch = orientNotch.Transform(transform);
                                // The across direction of the transformed notch, which is the
                                // vector that gets tilted.
                                GeoUnitVector unitI = new GeoUnitVector(maxNotch.I, maxNotch.J, maxNotch.K).Cross(new GeoUnitVector(maxNotch.LongitudeI, maxNotch.LongitudeJ, maxNotch.LongitudeK));
                                // The across vector tilted by -angleShift about the orientation
                                // axis.
                                GeoUnitVector newI = unitI.RotateAbout(orientAxis, -angleShift);
                                // The new normal is rebuilt as longitude × tilted across vector.
                                GeoUnitVector newL = new GeoUnitVector(maxNotch.LongitudeI, maxNotch.LongitudeJ, maxNotch.LongitudeK).Cross(newI);
                                // The new longitude is rebuilt as the tilted across vector × the
                                // new normal, keeping the frame orthogonal.
                                GeoUnitVector neI = newI.Cross(newL);
                                aVector = new GeoVector(datumDirection.I * (nominalShift - adjustMovedist), datumDirection.J * (nominalShift - adjustMovedist), datumDirection.K * (nominalShift - adjustMovedist));
                                // The rebuilt frame goes into the normal and longitude slots, and
                                // the position is offset by nominalShift minus the remaining
                                // translation.
                                maxNotch.XYZIJK(maxNotch.Type, maxNotch.X - aVector.I, maxNotch.Y - aVector.J, maxNotch.Z - aVector.K, newL.I, newL.J, newL.K, neI.I, neI.J, neI.K, maxNotch.Length, maxNotch.Width);

                                tempTransform = NotchTransform(nomNotch, maxNotch);
                                maxNotch = nomNotch.Transform(tempTransform);
                                // Width is forced back to fixval * 2 after the nominal is mapped
                                // through the candidate transform.
                                maxNotch.XYZIJK(maxNotch.Type, maxNotch.X, maxNotch.Y, maxNotch.Z, maxNotch.I, maxNotch.J, maxNotch.K, maxNotch.LongitudeI, maxNotch.LongitudeJ, maxNotch.LongitudeK, maxNotch.Length, fixval * 2.0);
                                double tempTol = _computation.ComputeInprocessDistance(type, part, feature, tempTransform, direction);
                                // Same 1e-12 tie rule: Maximum keeps a strictly larger score,
                                // Minimum a strictly smaller one.
                                if (doMax && tempTol - 1e-12 > maxTolZone)
                                {
                                    maxTolZone = tempTol;
                                    newNotch = maxNotch;
                                    datumFeature = control;
                                }
                                if (!doMax && tempTol + 1e-12 < maxTolZone)
                                {
                                    maxTolZone = tempTol;
                                    newNotch = maxNotch;
                                    datumFeature = control;
                                }

                                maxNotch = orientNotch.Transform(transform);
                                // Second candidate, tilted by +angleShift, rebuilding the frame
                                // the same way and reusing aVector.
                                newI = unitI.RotateAbout(orientAxis, angleShift);
                                newL = new GeoUnitVector(maxNotch.LongitudeI, maxNotch.LongitudeJ, maxNotch.LongitudeK).Cross(newI);
                                neI = newI.Cross(newL);
                                maxNotch.XYZIJK(maxNotch.Type, maxNotch.X - aVector.I, maxNotch.Y - aVector.J, maxNotch.Z - aVector.K, newL.I, newL.J, newL.K, neI.I, neI.J, neI.K, maxNotch.Length, maxNotch.Width);

                                tempTransform = NotchTransform(nomNotch, maxNotch);
                                maxNotch = nomNotch.Transform(tempTransform);
                                maxNotch.XYZIJK(maxNotch.Type, maxNotch.X, maxNotch.Y, maxNotch.Z, maxNotch.I, maxNotch.J, maxNotch.K, maxNotch.LongitudeI, maxNotch.LongitudeJ, maxNotch.LongitudeK, maxNotch.Length, fixval * 2.0);
                                mmc = _computation.ComputeInprocessDistance(type, part, feature, tempTransform, direction);
                                if (doMax && mmc - 1e-12 > maxTolZone)
                                {
                                    maxTolZone = mmc;
                                    newNotch = maxNotch;
                                    datumFeature = control;
                                }
                                if (!doMax && mmc + 1e-12 < maxTolZone)
                                {
                                    maxTolZone = mmc;
                                    newNotch = maxNotch;
                                    datumFeature = control;
                                }
                            }
                        }
                    }
                }
                // Set only if a tilted candidate beat the baseline.
                AddContributing(datumFeature, feature);

                // Stores the winning notch on the GD&T feature.
                gdtFeature.SetActNotch(newNotch);
                // Move the notch the required amount  			
                double angleFraction = Math.Abs(notchvector.Dot(direction));
                // Below the fixed threshold the across direction is treated as perpendicular to
                // the measurement direction.
                if (angleFraction < 0.00015230484360876083)
                {
                    shift = 0.0;
                }
                // Gain of the best score over pure translation.
                movedist = maxTolZone - tempTolZone;
                // The midpoint offset is divided by the projection cosine, or 0 when nearly
                // perpendicular.
                nominalShift = (angleFraction < 0.00015230484360876083) ? 0.0 :
                    nominalShift / Math.Abs(notchvector.Dot(direction));

                aVector = new GeoVector(datumDirection.I * movedist, datumDirection.J * movedist, datumDirection.K * movedist);
                AddFromPatterns(controlToAlter, distanceBetweenControl,
                    null, movedist, nominalShift, transform, aVector);
                feature.Movement = aVector;
                // The orientation path returns here, so CanChangeSize at the end is not updated on
                // this path.
                return;
            }
            // Plain path: the actual notch is mapped through the transform and translated by the
            // unscaled movedist along datumDirection.
            GeoNotch notch = gdtFeature.GetActNotch().Transform(transform);
            GeoVector vector = new GeoVector(datumDirection.I * movedist, datumDirection.J * movedist,
                datumDirection.K * movedist);
            // Keeps the width when the size is fixed. Otherwise the width is set to twice fixval,
            // so 4.99 gives 9.98.
            notch.XYZIJK(notch.Type, notch.X + vector.I, notch.Y + vector.J,
                notch.Z + vector.K, notch.I, notch.J, notch.K,
                notch.LongitudeI, notch.LongitudeJ, notch.LongitudeK, notch.Length, fixsize ? notch.Width : fixval * 2.0);
            gdtFeature.SetActNotch(notch);
            // A compound notch is also updated through SetActualCompoundNotch after SetActNotch.
            if (gdtFeature is GdtCompoundNotch)
            {
                SetActualCompoundNotch(gdtFeature as GdtCompoundNotch, notch);
            }

            // Move the notch the required amount  			
            double angFrac = Math.Abs(notchvector.Dot(direction));
            if (angFrac < 0.00015230484360876083)
            {
                shift = 0.0;
            }
            // Scaled travel plus shift, for example 0.05 / 0.5 + 0.01 = 0.11. It is 0 when nearly
            // perpendicular.
            movedist = (angFrac < 0.00015230484360876083) ? 0.0 : movedist / angFrac + shift;
            nominalShift = (angFrac < 0.00015230484360876083) ? 0.0 :
                nominalShift / Math.Abs(notchvector.Dot(direction));
            AddFromPatterns(controlToAlter, distanceBetweenControl,
                null, movedist, nominalShift, transform, vector);
            feature.Movement = vector;
            // Equivalent to CanChangeSize && fixsize: a feature whose size was forced to a limit
            // can no longer change size, and false stays false.
            feature.CanChangeSize = feature.CanChangeSize ? fixsize : feature.CanChangeSize;
        }
        #endregion // Private Methods and Data
    }
}
