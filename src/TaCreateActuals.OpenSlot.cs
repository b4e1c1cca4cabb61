/*
 * Places the actual geometry of an open slot or a compound width for a minimum or maximum
 * tolerance stack, and reports how far it moved. Each method scans the feature's controls and
 * keeps whichever one gives the smaller movement. The chosen control supplies the move distance,
 * nominal shift, transform and width rule. The methods then register contributing annotations and
 * move the actual geometry along the requested direction. They scale the result by the axis
 * projection and report it through AddFromPatterns and feature.Movement. When orientations are
 * enabled for the feature, compound width also samples tilted placements and keeps the extreme
 * in-process distance, using the shared _computation, isFrom and fromPatterns state.
 */
namespace SolidWorks.ToleranceAnalysisMinMax
{
    using PrizMetrik.GdtAnalysis;
    using PrizMetrik.GdtAnalysisSupport;
    using PrizMetrik.Geometry;
    using System;
    using System.Collections;

    public partial class TaCreateActuals
    {
        /// <summary>
        /// movedist and nominalShift are read and written. An incoming movedist of 0 means no
        /// candidate yet, so the first control always wins. A later control wins only if its value
        /// is smaller than the current one, or if the current one is 0 again. On return movedist is
        /// the distance along direction: movedist / axisFactor + offset. For example, 0.15 / 0.5 +
        /// 0.02 gives 0.32.
        /// </summary>
        private void MoveOpenSlot(TaComputeType type, TaPart part, GdtVerifiedFeature theVFeat, GeoUnitVector direction, ref double movedist, ref double nominalShift, TaAssemblyFeature feature)
        {
            double offset = 0.0;
            GdtOpenSlot openSlot = theVFeat.Feature as GdtOpenSlot;
            GeoOpenSlot nomOpenSlot = openSlot.GetNomOpenSlot();
            GeoUnitVector nominalAxis = new GeoUnitVector(nomOpenSlot.I, nomOpenSlot.J, nomOpenSlot.K);
            // alignedAxis is the nominal axis, flipped when needed so that it points into the same
            // half-space as direction. The distance-between sign tests below are judged against
            // this axis, not against the raw nominal axis.
            bool sameDirection = nominalAxis.Dot(direction) >= 0.0;
            GeoUnitVector alignedAxis = nominalAxis;
            if (!sameDirection)
            {
                alignedAxis.IJK(-alignedAxis.I, -alignedAxis.J, -alignedAxis.K);
            }
            // This default-constructed transform stays in effect when no control is selected and
            // no pattern transform replaces it.
            GeoTransform transform = new GeoTransform();
            // The datum bonus and the feature limits are set up before the scan, on every call,
            // even when the feature has no controls.
            this.SetActualDatumToMCMBonus(part, theVFeat, openSlot, true, openSlot.IsInner, feature);
            ComputeFeatureLimits(theVFeat, nomOpenSlot.Width, false, feature);
            GdtAnnotation controlling = null;
            GdtAnnotation secondary = null;
            bool canChangeSize = true;
            double halfWidth = 0.0;
            GdtAnnotationCollection contributing = new GdtAnnotationCollection();
            // When ZControlled is false, the loop body never runs and ZControls is not read.
            for (int index = 0; theVFeat.ZControlled && index < theVFeat.ZControls.Count; index++)
            {
                if (theVFeat.ZControls[index] is GdtDistanceBetween)
                {
                    GdtDistanceBetween distanceBetween = theVFeat.ZControls[index] as GdtDistanceBetween;
                    double actual = 0.0;
                    double lowerLimit = 0.0;
                    double upperLimit = 0.0;
                    DistanceBetween(distanceBetween, ref upperLimit, ref actual, ref lowerLimit, theVFeat.Feature);
                    // If the distance vector points along alignedAxis, the candidate is actual -
                    // upperLimit; otherwise it is upperLimit - lowerLimit. With actual 10.2,
                    // upperLimit 10.5 and lowerLimit 9.5, the aligned case gives -0.3 and the
                    // other case gives 1.0. A negative candidate passes the less-than test against
                    // any positive current value.
                    double distance = ((DistanceBetweenDirectionVector(distanceBetween).Dot(alignedAxis) > 0.0) ? (actual - upperLimit) : (upperLimit - lowerLimit));
                    if (distance < movedist || movedist == 0.0)
                    {
                        movedist = distance;
                        // The shift is the midpoint of actual and lowerLimit minus upperLimit.
                        // With the numbers above, (10.2 + 9.5) / 2 - 10.5 = -0.65. The sign is
                        // kept for Minimum when the vector opposes alignedAxis, or for Maximum
                        // when it does not, and is negated otherwise.
                        nominalShift = (actual + lowerLimit) / 2.0 - upperLimit;
                        bool opposite = DistanceBetweenDirectionVector(distanceBetween).Dot(alignedAxis) < 0.0;
                        nominalShift *= (opposite == (type == TaComputeType.Minimum)) ? 1 : (-1);
                        // A distance-between control takes its transform from its origin feature
                        // and leaves offset unchanged.
                        transform = ComputeTransform(distanceBetween.OriginFeature, nominalAxis, true, null);
                        controlling = theVFeat.ZControls[index];
                        // secondary is reset each time a new control is chosen, so only the
                        // winning control is recorded as controlling.
                        secondary = null;
                    }
                    continue;
                }
                if (theVFeat.ZControls[index] is GdtPosition)
                {
                    GdtPosition position = theVFeat.ZControls[index] as GdtPosition;
                    bool attemptedChange = true;
                    double addedToTol = 0.0;
                    // Besides the returned bonus, attemptedChange and addedToTol come back by ref.
                    // If this control wins, they decide whether the actual width is kept or
                    // replaced by twice addedToTol.
                    double positionBonus = ComputeMcmBonus(theVFeat, position.Modifier, nomOpenSlot.Width, canMCM: true, openSlot.IsInner, length: false, ref attemptedChange, ref addedToTol);
                    // The size dimension is collected whenever the bonus is nonzero, even if this
                    // control is not selected. It can be collected once per bonused control.
                    if (positionBonus != 0.0 && feature.SizeDimension != null)
                    {
                        contributing.Add(feature.SizeDimension);
                    }
                    // Half of the tolerance zone plus bonus. A tolerance of 0.2 with a bonus of
                    // 0.1 gives 0.15.
                    double positionMove = (position.Tolerance + positionBonus) / 2.0;
                    if (positionMove < movedist || movedist == 0.0)
                    {
                        movedist = positionMove;
                        nominalShift = 0.0;
                        canChangeSize = attemptedChange;
                        halfWidth = addedToTol;
                        // This overload also writes offset, which is added to movedist at the end
                        // unless the axis factor is below the threshold.
                        transform = ComputeTransform(position, direction, null, nominalAxis, ref offset, contributing, _computation.Measurement.DoOrientations);
                        controlling = theVFeat.ZControls[index];
                        secondary = null;
                    }
                    // This pattern lookup runs whether or not this control was selected. A pattern
                    // entry for the same feature replaces transform with its origin transform and
                    // clears offset, so a later matching control overrides an earlier choice of
                    // transform.
                    if (!isFrom)
                    {
                        bool found = false;
                        for (int patternIndex = 0; !found && patternIndex < fromPatterns.Count; patternIndex++)
                        {
                            if (fromPatterns[patternIndex].Feature.Equals(((GdtAnnotation)position).Feature))
                            {
                                found = true;
                                transform = fromPatterns[patternIndex].OriginTransform;
                                offset = 0.0;
                            }
                        }
                    }
                    continue;
                }
                // Controls that are not a distance-between, position or composite position are
                // ignored here.
                if (!(theVFeat.ZControls[index] is GdtCompositePosition))
                {
                    continue;
                }
                // A composite position is handled exactly like a plain position: it computes a
                // bonus, competes on half of tolerance plus bonus, and looks up a pattern
                // transform.
                GdtCompositePosition compositePosition = theVFeat.ZControls[index] as GdtCompositePosition;
                bool compositeAttemptedChange = true;
                double compositeAddedToTol = 0.0;
                double compositeBonus = ComputeMcmBonus(theVFeat, compositePosition.Modifier, nomOpenSlot.Width, canMCM: true, openSlot.IsInner, length: false, ref compositeAttemptedChange, ref compositeAddedToTol);
                if (compositeBonus != 0.0 && feature.SizeDimension != null)
                {
                    contributing.Add(feature.SizeDimension);
                }
                double compositeMove = (compositePosition.Tolerance + compositeBonus) / 2.0;
                if (compositeMove < movedist || movedist == 0.0)
                {
                    movedist = compositeMove;
                    nominalShift = 0.0;
                    canChangeSize = compositeAttemptedChange;
                    halfWidth = compositeAddedToTol;
                    transform = ComputeTransform(compositePosition, direction, null, nominalAxis, ref offset, contributing, _computation.Measurement.DoOrientations);
                    controlling = theVFeat.ZControls[index];
                    secondary = null;
                }
                if (isFrom)
                {
                    continue;
                }
                bool compositeFound = false;
                for (int compositePattern = 0; !compositeFound && compositePattern < fromPatterns.Count; compositePattern++)
                {
                    if (fromPatterns[compositePattern].Feature.Equals(((GdtAnnotation)compositePosition).Feature))
                    {
                        compositeFound = true;
                        transform = fromPatterns[compositePattern].OriginTransform;
                        offset = 0.0;
                    }
                }
            }
            // The winning control, the possibly null secondary and every collected size dimension
            // are registered on the assembly feature, in that order.
            AddContributing(controlling, feature);
            AddContributing(secondary, feature);
            for (int contributorIndex = 0; contributing != null && contributorIndex < contributing.Count; contributorIndex++)
            {
                AddContributing(contributing[contributorIndex], feature);
            }
            // The actual slot is mapped by the chosen transform and then shifted by the unscaled
            // movedist along direction. The width is kept when size may change; otherwise it
            // becomes 2 * halfWidth, so a halfWidth of 2.5 gives 5.
            GeoOpenSlot actualSlot = openSlot.GetActOpenSlot().Transform(transform);
            GeoVector move = new GeoVector(direction.I * movedist, direction.J * movedist, direction.K * movedist);
            actualSlot.XYZIJK(actualSlot.X + move.I, actualSlot.Y + move.J, actualSlot.Z + move.K, actualSlot.I, actualSlot.J, actualSlot.K, canChangeSize ? actualSlot.Width : (halfWidth * 2.0));
            openSlot.SetActOpenSlot(actualSlot);
            // axisFactor is the absolute cosine between the nominal axis and direction. Below the
            // fixed threshold, offset, movedist and nominalShift are all zeroed, which also avoids
            // dividing by a near-zero factor.
            double axisFactor = Math.Abs(nominalAxis.Dot(direction));
            if (axisFactor < 0.00015230484360876083)
            {
                offset = 0.0;
            }
            // The move vector above was built before this conversion, so feature.Movement carries
            // the pre-conversion length while AddFromPatterns receives the converted movedist.
            movedist = ((axisFactor < 0.00015230484360876083) ? 0.0 : (movedist / axisFactor + offset));
            nominalShift = ((axisFactor < 0.00015230484360876083) ? 0.0 : (nominalShift / Math.Abs(nominalAxis.Dot(direction))));
            AddFromPatterns(controlling, secondary, null, movedist, nominalShift, transform, move);
            feature.Movement = move;
            // CanChangeSize can only go from true to false; once false, it stays false across
            // calls.
            feature.CanChangeSize = (feature.CanChangeSize ? canChangeSize : feature.CanChangeSize);
        }

        /// <summary>
        /// Follows the same selection flow as MoveOpenSlot and adds symmetry controls. It also has
        /// a second path that searches tilted placements when orientations apply to this feature.
        /// In the orientation path, movedist on return is the change in in-process distance between
        /// the unmoved and the best placement, not the projected move.
        /// </summary>
        private void MoveCompoundWidth(TaComputeType type, TaPart part, GdtVerifiedFeature theVFeat, GeoUnitVector direction, ref double movedist, ref double nominalShift, TaAssemblyFeature feature)
        {
            double offset = 0.0;
            GdtCompoundWidth compoundWidth = theVFeat.Feature as GdtCompoundWidth;
            GeoOpenSlot nomCompoundWidth = compoundWidth.GetNomCompoundWidth();
            GeoUnitVector nominalAxis = new GeoUnitVector(nomCompoundWidth.I, nomCompoundWidth.J, nomCompoundWidth.K);
            bool sameDirection = nominalAxis.Dot(direction) >= 0.0;
            GeoUnitVector alignedAxis = nominalAxis;
            if (!sameDirection)
            {
                alignedAxis.IJK(-alignedAxis.I, -alignedAxis.J, -alignedAxis.K);
            }
            GeoTransform transform = new GeoTransform();
            this.SetActualDatumToMCMBonus(part, theVFeat, compoundWidth, true, compoundWidth.IsInner, feature);
            ComputeFeatureLimits(theVFeat, nomCompoundWidth.Width, false, feature);
            GdtAnnotation controlling = null;
            GdtAnnotation secondary = null;
            bool canChangeSize = true;
            double halfWidth = 0.0;
            GdtAnnotationCollection contributing = new GdtAnnotationCollection();
            for (int index = 0; theVFeat.ZControlled && index < theVFeat.ZControls.Count; index++)
            {
                if (theVFeat.ZControls[index] is GdtDistanceBetween)
                {
                    GdtDistanceBetween distanceBetween = theVFeat.ZControls[index] as GdtDistanceBetween;
                    double actual = 0.0;
                    double lowerLimit = 0.0;
                    double upperLimit = 0.0;
                    DistanceBetween(distanceBetween, ref upperLimit, ref actual, ref lowerLimit, theVFeat.Feature);
                    double distance = ((DistanceBetweenDirectionVector(distanceBetween).Dot(alignedAxis) > 0.0) ? (actual - upperLimit) : (upperLimit - lowerLimit));
                    if (distance < movedist || movedist == 0.0)
                    {
                        movedist = distance;
                        nominalShift = (actual + lowerLimit) / 2.0 - upperLimit;
                        bool opposite = DistanceBetweenDirectionVector(distanceBetween).Dot(alignedAxis) < 0.0;
                        nominalShift *= (opposite == (type == TaComputeType.Minimum)) ? 1 : (-1);
                        transform = ComputeTransform(distanceBetween.OriginFeature, nominalAxis, true, null);
                        controlling = theVFeat.ZControls[index];
                        secondary = null;
                    }
                    continue;
                }
                if (theVFeat.ZControls[index] is GdtPosition)
                {
                    GdtPosition position = theVFeat.ZControls[index] as GdtPosition;
                    bool attemptedChange = true;
                    double addedToTol = 0.0;
                    double positionBonus = ComputeMcmBonus(theVFeat, position.Modifier, nomCompoundWidth.Width, canMCM: true, compoundWidth.IsInner, length: false, ref attemptedChange, ref addedToTol);
                    if (positionBonus != 0.0 && feature.SizeDimension != null)
                    {
                        contributing.Add(feature.SizeDimension);
                    }
                    double positionMove = (position.Tolerance + positionBonus) / 2.0;
                    if (positionMove < movedist || movedist == 0.0)
                    {
                        movedist = positionMove;
                        nominalShift = 0.0;
                        canChangeSize = attemptedChange;
                        halfWidth = addedToTol;
                        transform = ComputeTransform(position, direction, null, nominalAxis, ref offset, contributing, _computation.Measurement.DoOrientations);
                        controlling = theVFeat.ZControls[index];
                        secondary = null;
                    }
                    if (!isFrom)
                    {
                        bool found = false;
                        for (int patternIndex = 0; !found && patternIndex < fromPatterns.Count; patternIndex++)
                        {
                            if (fromPatterns[patternIndex].Feature.Equals(((GdtAnnotation)position).Feature))
                            {
                                found = true;
                                transform = fromPatterns[patternIndex].OriginTransform;
                                offset = 0.0;
                            }
                        }
                    }
                    continue;
                }
                // A composite position competes the same way as a plain position, including the
                // pattern lookup that can override transform.
                if (theVFeat.ZControls[index] is GdtCompositePosition)
                {
                    GdtCompositePosition compositePosition = theVFeat.ZControls[index] as GdtCompositePosition;
                    bool compositeAttemptedChange = true;
                    double compositeAddedToTol = 0.0;
                    double compositeBonus = ComputeMcmBonus(theVFeat, compositePosition.Modifier, nomCompoundWidth.Width, canMCM: true, compoundWidth.IsInner, length: false, ref compositeAttemptedChange, ref compositeAddedToTol);
                    if (compositeBonus != 0.0 && feature.SizeDimension != null)
                    {
                        contributing.Add(feature.SizeDimension);
                    }
                    double compositeMove = (compositePosition.Tolerance + compositeBonus) / 2.0;
                    if (compositeMove < movedist || movedist == 0.0)
                    {
                        movedist = compositeMove;
                        nominalShift = 0.0;
                        canChangeSize = compositeAttemptedChange;
                        halfWidth = compositeAddedToTol;
                        transform = ComputeTransform(compositePosition, direction, null, nominalAxis, ref offset, contributing, _computation.Measurement.DoOrientations);
                        controlling = theVFeat.ZControls[index];
                        secondary = null;
                    }
                    if (!isFrom)
                    {
                        bool compositeFound = false;
                        for (int compositePattern = 0; !compositeFound && compositePattern < fromPatterns.Count; compositePattern++)
                        {
                            if (fromPatterns[compositePattern].Feature.Equals(((GdtAnnotation)compositePosition).Feature))
                            {
                                compositeFound = true;
                                transform = fromPatterns[compositePattern].OriginTransform;
                                offset = 0.0;
                            }
                        }
                    }
                    continue;
                }
                // Symmetry is handled only for compound width. Any other control type is skipped.
                if (!(theVFeat.ZControls[index] is GdtSymmetry))
                {
                    continue;
                }
                GdtSymmetry symmetry = theVFeat.ZControls[index] as GdtSymmetry;
                bool symmetryAttemptedChange = true;
                double symmetryAddedToTol = 0.0;
                double symmetryBonus = ComputeMcmBonus(theVFeat, symmetry.Modifier, nomCompoundWidth.Width, canMCM: true, compoundWidth.IsInner, length: false, ref symmetryAttemptedChange, ref symmetryAddedToTol);
                if (symmetryBonus != 0.0 && feature.SizeDimension != null)
                {
                    contributing.Add(feature.SizeDimension);
                }
                // A symmetry candidate is half of its tolerance plus bonus, the same as the
                // position cases.
                double symmetryMove = (symmetry.Tolerance + symmetryBonus) / 2.0;
                if (symmetryMove < movedist || movedist == 0.0)
                {
                    movedist = symmetryMove;
                    nominalShift = 0.0;
                    canChangeSize = symmetryAttemptedChange;
                    halfWidth = symmetryAddedToTol;
                    transform = ComputeTransform(symmetry, direction, null, nominalAxis, ref offset, contributing, _computation.Measurement.DoOrientations);
                    controlling = theVFeat.ZControls[index];
                    secondary = null;
                }
                if (isFrom)
                {
                    continue;
                }
                bool symmetryFound = false;
                for (int symmetryPattern = 0; !symmetryFound && symmetryPattern < fromPatterns.Count; symmetryPattern++)
                {
                    if (fromPatterns[symmetryPattern].Feature.Equals(((GdtAnnotation)symmetry).Feature))
                    {
                        symmetryFound = true;
                        transform = fromPatterns[symmetryPattern].OriginTransform;
                        offset = 0.0;
                    }
                }
            }
            // Contributors are registered before the orientation search. A winning orientation
            // control is added separately after the search.
            AddContributing(controlling, feature);
            AddContributing(secondary, feature);
            for (int contributorIndex = 0; contributing != null && contributorIndex < contributing.Count; contributorIndex++)
            {
                AddContributing(contributing[contributorIndex], feature);
            }
            // Orientation is marked as possible for every compound width, whichever branch runs
            // below.
            feature.CanHaveOrientation = true;
            // The search runs only when orientations are enabled globally and OrientFeature
            // accepts this feature; otherwise the plain translation branch below is used.
            if (_computation.Measurement.DoOrientations && _computation.Measurement.OrientFeature(feature.Feature))
            {
                // When size may change, halfWidth is reset from the current actual width, so an
                // actual width of 6 gives 3. Otherwise the value from the chosen control is kept.
                halfWidth = (canChangeSize ? (compoundWidth.GetActCompoundWidth().Width / 2.0) : halfWidth);
                bool computeMax = type == TaComputeType.Maximum;
                // startDistance is measured with the control transform before any move. It is the
                // baseline that the final movedist is measured from.
                double startDistance = _computation.ComputeInprocessDistance(type, part, feature, transform, direction);
                GeoOpenSlot slot = compoundWidth.GetActCompoundWidth().Transform(transform);
                if (!canChangeSize)
                {
                    slot.XYZIJK(slot.X, slot.Y, slot.Z, slot.I, slot.J, slot.K, halfWidth * 2.0);
                }
                // Unlike the plain branch, this translation runs along alignedAxis rather than
                // direction.
                GeoVector vMove = new GeoVector(alignedAxis.I * movedist, alignedAxis.J * movedist, alignedAxis.K * movedist);
                slot.XYZIJK(slot.X + vMove.I, slot.Y + vMove.J, slot.Z + vMove.K, slot.I, slot.J, slot.K, slot.Width);
                // The translated, unrotated slot is the first best candidate, so a search that
                // finds nothing better keeps it.
                GeoTransform candidateTransform = OpenSlotTransform(nomCompoundWidth, slot);
                double bestDistance = _computation.ComputeInprocessDistance(type, part, feature, candidateTransform, direction);
                GeoOpenSlot bestSlot = slot;
                bool orientationFlag = false;
                double seed = 0.0;
                GdtAnnotation orientationControl = null;
                GdtAnnotation bestControl = null;
                // FindTheOrientation can also rewrite canChangeSize and halfWidth by ref, and it
                // reports the orientation control that any tilted winner is credited to.
                double orientationTol = FindTheOrientation(part, compoundWidth, theVFeat, nomCompoundWidth.Width / 2.0, canMCM: true, compoundWidth.IsInner, ref canChangeSize, ref halfWidth, ref orientationFlag, ref seed, ref orientationControl);
                // Half of the orientation tolerance is taken out of the translation budget. For
                // example, movedist 0.15 with orientationTol 0.1 leaves 0.10. If this goes
                // negative with a controlling control present, the budget is 0 and orientationTol
                // is capped at movedist. So movedist 0.05 with orientationTol 0.2 becomes
                // remaining 0 and orientationTol 0.05.
                double remaining = movedist - orientationTol / 2.0;
                if (controlling != null && remaining < 0.0)
                {
                    remaining = 0.0;
                    orientationTol = movedist;
                }
                else if (controlling == null && remaining < 0.0)
                {
                    remaining = 0.0;
                }
                // With no orientation tolerance, no tilted candidates are tried and the initial
                // slot stays best.
                if (orientationTol > 0.0)
                {
                    for (int i = 0; i < _computation.Measurement.NbOrientations; i++)
                    {
                        // The angles are evenly spaced around a full turn. For NbOrientations 4
                        // they are 0, π/2, π and 3π/2. A count of 0 runs no iterations.
                        double radians = i * 2.0 * Math.PI / _computation.Measurement.NbOrientations;
                        double theOrientation = 0.0;
                        ArrayList points = new ArrayList();
                        // GetOrientationVector fills points and theOrientation for this angle. A
                        // null vector skips the angle entirely.
                        GeoUnitVector orientationVector = GetOrientationVector(radians, compoundWidth, orientationTol, ref theOrientation, points);
                        if (orientationVector == null)
                        {
                            continue;
                        }
                        for (int j = 0; j < points.Count; j++)
                        {
                            // Each sample point gets a fresh clone of the nominal slot, moved to
                            // that point and mapped by the control transform, so the candidates do
                            // not build on each other.
                            GeoOpenSlot nominalCopy = nomCompoundWidth.Clone() as GeoOpenSlot;
                            GeoPoint point = points[j] as GeoPoint;
                            nominalCopy.XYZIJK(point.X, point.Y, point.Z, nominalCopy.I, nominalCopy.J, nominalCopy.K, nominalCopy.Width);
                            slot = nominalCopy.Transform(transform);
                            GeoUnitVector axis = new GeoUnitVector(slot.I, slot.J, slot.K);
                            GeoUnitVector rotatedAxis = axis.RotateAbout(orientationVector, 0.0 - theOrientation);
                            // The offset along alignedAxis is nominalShift - remaining, and it is
                            // subtracted from the position. The same vector is reused for both
                            // tilt directions.
                            vMove = new GeoVector(alignedAxis.I * (nominalShift - remaining), alignedAxis.J * (nominalShift - remaining), alignedAxis.K * (nominalShift - remaining));
                            slot.XYZIJK(slot.X - vMove.I, slot.Y - vMove.J, slot.Z - vMove.K, rotatedAxis.I, rotatedAxis.J, rotatedAxis.K, halfWidth * 2.0);
                            // The tilted slot is turned into a transform from the nominal slot.
                            // The stored candidate is the nominal slot mapped by that transform,
                            // with its width forced to 2 * halfWidth.
                            candidateTransform = OpenSlotTransform(nomCompoundWidth, slot);
                            slot = nomCompoundWidth.Transform(candidateTransform);
                            slot.XYZIJK(slot.X, slot.Y, slot.Z, slot.I, slot.J, slot.K, halfWidth * 2.0);
                            double theValue = _computation.ComputeInprocessDistance(type, part, feature, candidateTransform, direction);
                            // A candidate must beat the best by more than 1e-12: higher for
                            // Maximum, lower for Minimum. Ties keep the earlier candidate.
                            if (computeMax && theValue - 1e-12 > bestDistance)
                            {
                                bestDistance = theValue;
                                bestSlot = slot;
                                // bestControl is set only when a tilted candidate wins, so it
                                // stays null if the initial slot remains best.
                                bestControl = orientationControl;
                            }
                            if (!computeMax && theValue + 1e-12 < bestDistance)
                            {
                                bestDistance = theValue;
                                bestSlot = slot;
                                bestControl = orientationControl;
                            }
                            // This second candidate tilts by +theOrientation, the mirror of the
                            // first tilt. Its width is again forced to 2 * halfWidth after the
                            // transform.
                            slot = nominalCopy.Transform(transform);
                            rotatedAxis = axis.RotateAbout(orientationVector, theOrientation);
                            slot.XYZIJK(slot.X - vMove.I, slot.Y - vMove.J, slot.Z - vMove.K, rotatedAxis.I, rotatedAxis.J, rotatedAxis.K, slot.Width);
                            candidateTransform = OpenSlotTransform(nomCompoundWidth, slot);
                            slot = nomCompoundWidth.Transform(candidateTransform);
                            slot.XYZIJK(slot.X, slot.Y, slot.Z, slot.I, slot.J, slot.K, halfWidth * 2.0);
                            double theValue2 = _computation.ComputeInprocessDistance(type, part, feature, candidateTransform, direction);
                            if (computeMax && theValue2 - 1e-12 > bestDistance)
                            {
                                bestDistance = theValue2;
                                bestSlot = slot;
                                bestControl = orientationControl;
                            }
                            if (!computeMax && theValue2 + 1e-12 < bestDistance)
                            {
                                bestDistance = theValue2;
                                bestSlot = slot;
                                bestControl = orientationControl;
                            }
                        }
                    }
                }
                AddContributing(bestControl, feature);
                // The winning placement becomes the actual compound width.
                compoundWidth.SetActCompoundWidth(bestSlot);
                double axisFactor = Math.Abs(nominalAxis.Dot(direction));
                if (axisFactor < 0.00015230484360876083)
                {
                    offset = 0.0;
                }
                // movedist is the gain in in-process distance. For example, bestDistance 12.4 with
                // startDistance 12.1 gives 0.3.
                movedist = bestDistance - startDistance;
                // nominalShift is still divided by the axis factor, or zeroed below the threshold,
                // as in the plain branch.
                nominalShift = ((axisFactor < 0.00015230484360876083) ? 0.0 : (nominalShift / Math.Abs(nominalAxis.Dot(direction))));
                // The reported movement uses the new movedist along alignedAxis.
                vMove = new GeoVector(alignedAxis.I * movedist, alignedAxis.J * movedist, alignedAxis.K * movedist);
                AddFromPatterns(controlling, secondary, null, movedist, nominalShift, transform, vMove);
                feature.Movement = vMove;
                feature.CanChangeSize = (feature.CanChangeSize ? canChangeSize : feature.CanChangeSize);
            }
            else
            {
                // Without orientations, this matches MoveOpenSlot: transform, translate by
                // movedist along direction, apply the width rule, then convert movedist by the
                // axis factor and offset. The result is stored through SetActualCompoundWidth
                // instead of directly on the feature.
                GeoOpenSlot actualSlot = compoundWidth.GetActCompoundWidth().Transform(transform);
                GeoVector move = new GeoVector(direction.I * movedist, direction.J * movedist, direction.K * movedist);
                actualSlot.XYZIJK(actualSlot.X + move.I, actualSlot.Y + move.J, actualSlot.Z + move.K, actualSlot.I, actualSlot.J, actualSlot.K, canChangeSize ? actualSlot.Width : (halfWidth * 2.0));
                SetActualCompoundWidth(compoundWidth, actualSlot);
                double axisFactor = Math.Abs(nominalAxis.Dot(direction));
                if (axisFactor < 0.00015230484360876083)
                {
                    offset = 0.0;
                }
                // With movedist 0.15, axisFactor 0.5 and offset 0, the reported movedist is 0.3.
                // The move vector was already built from 0.15.
                movedist = ((axisFactor < 0.00015230484360876083) ? 0.0 : (movedist / axisFactor + offset));
                nominalShift = ((axisFactor < 0.00015230484360876083) ? 0.0 : (nominalShift / Math.Abs(nominalAxis.Dot(direction))));
                AddFromPatterns(controlling, secondary, null, movedist, nominalShift, transform, move);
                feature.Movement = move;
                feature.CanChangeSize = (feature.CanChangeSize ? canChangeSize : feature.CanChangeSize);
            }
        }
    }
}
