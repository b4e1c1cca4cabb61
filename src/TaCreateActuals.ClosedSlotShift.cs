/*
 * Works out how far a closed slot (plain, 3D or compound 3D) may shift across its axis under a
 * pair of location controls, for a minimum or maximum tolerance-stack run. The first control
 * (position, composite position or distance-between) sets the base transform. The second control
 * bounds the shift: equal diameter zones give half the smaller total tolerance, planar bands at a
 * clear angle give a corner displacement, and near-parallel bands give the tighter one. Results go
 * out through the ref parameters and the caller's movement vector. Material bonuses come from
 * ComputeMcmBonus, and when isFrom is false a fromPatterns entry for the controlling feature can
 * replace the transform.
 */
using PrizMetrik.Geometry;
using PrizMetrik.GdtAnalysis;
using PrizMetrik.GdtAnalysisSupport;
using System;

namespace SolidWorks.ToleranceAnalysisMinMax
{
    public partial class TaCreateActuals
    {
        /// <summary>
        /// Handle translations for a closed slot.
        /// </summary>
        private void ClosedSlotShift(TaComputeType type, GdtVerifiedFeature theFeat, GdtAnnotation tol1, GdtAnnotation tol2, GeoUnitVector direction, ref double howmuch,
            ref double nomshift, ref GeoTransform trf, GeoVector movement, ref double datumShift, TaAssemblyFeature feature,
            ref bool canChangeSizeWidth, ref double halfWidth, ref bool canChangeSizeLength, ref double halfLength, GdtAnnotationCollection additionalControls)
        {
            // Initialize values.
            howmuch = 0.0;
            // Both amounts are zeroed first. A feature that is not a slot, or a tolerance pair no
            // branch handles, therefore reports no shift. trf, datumShift and movement keep
            // whatever the caller passed until some branch writes them.
            nomshift = 0.0;

            // Now compute the shift.
            GeoClosedSlot closedSlotNom = null;
            // Defaults that hold until a recognised slot type overwrites them. innerFeature and
            // isClosedSlot are passed on to every ComputeMcmBonus call below. slotAxisZ is the
            // plane normal that every later shift is projected against.
            bool innerFeature = true;
            GeoUnitVector slotAxisZ = null;
            bool isClosedSlot = false;

            // All three slot feature kinds are handled the same way: each supplies its nominal
            // slot, its inner flag and the direction components used as the slot axis. Only the
            // cast differs.
            if (theFeat.Feature is GdtClosedSlot)
            {
                GdtClosedSlot tmpClosedSlot = (GdtClosedSlot)(theFeat.Feature as GdtClosedSlot);
                closedSlotNom = tmpClosedSlot.GetNomClosedSlot();
                innerFeature = tmpClosedSlot.IsInner;
                // The slot axis is built from the nominal slot's I, J, K. Every later direction is
                // reduced to its component perpendicular to this axis with the pattern
                // axis.Cross(v).Cross(axis), which for a unit axis a equals v − (v·a)a.
                slotAxisZ = new GeoUnitVector(closedSlotNom.I, closedSlotNom.J, closedSlotNom.K);
                isClosedSlot = true;
            }
            else if (theFeat.Feature is GdtClosedSlot3D)
            {
                GdtClosedSlot3D tmpClosedSlot = (GdtClosedSlot3D)(theFeat.Feature as GdtClosedSlot3D);
                closedSlotNom = tmpClosedSlot.GetNomClosedSlot();
                innerFeature = tmpClosedSlot.IsInner;
                slotAxisZ = new GeoUnitVector(closedSlotNom.I, closedSlotNom.J, closedSlotNom.K);
                isClosedSlot = true;
            }
            else if (theFeat.Feature is GdtCompoundClosedSlot3D)
            {
                GdtCompoundClosedSlot3D tmpClosedSlot = (GdtCompoundClosedSlot3D)(theFeat.Feature as GdtCompoundClosedSlot3D);
                closedSlotNom = tmpClosedSlot.GetNomClosedSlot();
                innerFeature = tmpClosedSlot.IsInner;
                slotAxisZ = new GeoUnitVector(closedSlotNom.I, closedSlotNom.J, closedSlotNom.K);
                isClosedSlot = true;
            }
            else if (closedSlotNom == null) 
            {
                return;
            }

            // Limits are computed for the width (flag false) and then the length (flag true). They
            // run for every recognised slot before any tolerance is examined. The same false/true
            // convention marks width and length in every later ComputeMcmBonus call.
            ComputeFeatureLimits(theFeat, closedSlotNom.Width, false, feature);
            ComputeFeatureLimits(theFeat, closedSlotNom.Length, true, feature);

            // Top-level dispatch on the first control. Each of the three accepted kinds sets the
            // base transform and then dispatches again on tol2. If tol1 is none of them, only the
            // feature limits above have been computed.
            if (tol1 is GdtPosition)
            {
                // Returns a new transform that represents the all the datum movement.
                GdtPosition position1 = tol1 as GdtPosition;
                // The position's datum transform replaces whatever trf held. ComputeTransform gets
                // the shift direction and the slot axis, writes datumShift by ref and receives
                // additionalControls, before the bonus steps below add size dimensions to that
                // same collection.
                trf = ComputeTransform(position1, direction, slotAxisZ, null, ref datumShift, additionalControls, 
                    _computation.Measurement.DoOrientations);

                // The material-condition bonus is taken separately for width and length. Each call
                // may also update the matching canChangeSize flag and half-size by ref. So a later
                // call for the second control sees the values left by this one.
                double position1BonusAmountWidth = ComputeMcmBonus(theFeat, position1.Modifier, closedSlotNom.Width, isClosedSlot, innerFeature, false,
                                                     ref canChangeSizeWidth, ref halfWidth);

                // A nonzero width bonus means the shift depends on the slot's actual width. The
                // width size dimension, when the feature has one, is therefore added to
                // additionalControls. The length check below does the same with
                // SizeDimensionLength.
                if (position1BonusAmountWidth != 0.0)
                {
                    if (feature.SizeDimension != null)
                        additionalControls.Add(feature.SizeDimension);
                }

                double position1BonusAmountLength = ComputeMcmBonus(theFeat, position1.Modifier, closedSlotNom.Length, isClosedSlot, innerFeature, true,
                                                      ref canChangeSizeLength, ref halfLength);
                if (position1BonusAmountLength != 0.0)
                {
                    if (feature.SizeDimensionLength != null)
                        additionalControls.Add(feature.SizeDimensionLength);
                }
                // Only the smaller of the two bonuses is used for this control. For example, a
                // width bonus of 0.05 and a length bonus of 0.08 give 0.05. A zero bonus on either
                // axis wipes out the bonus entirely.
                double position1BonusAmount = (position1BonusAmountWidth < position1BonusAmountLength ? position1BonusAmountWidth : position1BonusAmountLength);

                // The second control decides how far the slot moves within the frame set by the
                // first. A position or composite position adds its own bonus. A distance-between
                // brings a toleranced distance.
                if (tol2 is GdtPosition)
                {
                    GdtPosition position2 = tol2 as GdtPosition;
                    double position2BonusAmountWidth = ComputeMcmBonus(theFeat, position2.Modifier, closedSlotNom.Width, isClosedSlot, innerFeature, false,
                                                         ref canChangeSizeWidth, ref halfWidth);
                    if (position2BonusAmountWidth != 0.0)
                    {
                        if (feature.SizeDimension != null)
                            additionalControls.Add(feature.SizeDimension);
                    }

                    double position2BonusAmountLength = ComputeMcmBonus(theFeat, position2.Modifier, closedSlotNom.Length, isClosedSlot, innerFeature, true,
                                                         ref canChangeSizeLength, ref halfLength);
                    if (position2BonusAmountLength != 0.0)
                    {
                        if (feature.SizeDimensionLength != null)
                            additionalControls.Add(feature.SizeDimensionLength);
                    }

                    double position2BonusAmount = (position2BonusAmountWidth < position2BonusAmountLength ? position2BonusAmountWidth : position2BonusAmountLength);

                    // Diameter and symmetric zones are only combined when both controls use the
                    // same zone type. Mixed types leave howmuch at zero and movement untouched,
                    // apart from the planar check below.
                    if (position1.ZoneType == position2.ZoneType)
                    {
                        if (position1.ZoneType == GdtPosition.GdtPositionZoneType.Diameter || position1.ZoneType == GdtPosition.GdtPositionZoneType.Symmetric)
                        {
                            // The shift is half of the smaller total tolerance, bonus included.
                            // For example, 0.3 + 0.1 against 0.5 + 0 picks 0.4 and gives howmuch =
                            // 0.2. A tie keeps the second control's value, which is the same
                            // number.
                            howmuch = ((position2.Tolerance + position2BonusAmount) / 2.0);
                            if ((position1.Tolerance + position1BonusAmount) < (position2.Tolerance + position2BonusAmount))
                            {
                                howmuch = ((position1.Tolerance + position1BonusAmount) / 2.0);
                            }

                            // The shift direction is reduced to its part perpendicular to the slot
                            // axis. For axis (0,0,1) and direction (0.6,0,0.8), the cross products
                            // give a vector along (1,0,0). If direction lies along the axis there
                            // is no such part, and the IsValid check leaves movement as it was.
                            GeoUnitVector slotAxisCrossDir = slotAxisZ.Cross(direction);
                            if (slotAxisCrossDir.IsValid)
                            {
                                slotAxisCrossDir = slotAxisCrossDir.Cross(slotAxisZ);
                                movement.IJK(slotAxisCrossDir.I * howmuch, slotAxisCrossDir.J * howmuch, slotAxisCrossDir.K * howmuch);
                            }
                        }
                    }
                    // Two planar zones. Each band is taken as the line of its resolved zone
                    // vector, projected into the plane across the slot axis. What happens next
                    // depends on whether the two bands are clearly crossed or nearly parallel.
                    if (position1.ZoneType == position2.ZoneType && position1.ZoneType == GdtPosition.GdtPositionZoneType.Planar)
                    {

                        GeoVector zoneVec1s = position1.GetResolvedPlanarZoneVector();
                        GeoVector zoneVec2s = position2.GetResolvedPlanarZoneVector();
                        GeoUnitVector zoneVec1 = new GeoUnitVector(zoneVec1s.I, zoneVec1s.J, zoneVec1s.K);
                        GeoUnitVector zoneVec2 = new GeoUnitVector(zoneVec2s.I, zoneVec2s.J, zoneVec2s.K);
                        // Unit vectors have a dot product equal to the cosine of their angle. So
                        // an absolute dot product below cos10 means the bands are far enough from
                        // parallel by that threshold to form a corner. Otherwise the near-parallel
                        // fallback in the else branch is used.
                        if (zoneVec1.IsValid && zoneVec2.IsValid && Math.Abs(zoneVec1.Dot(zoneVec2)) < cos10)
                        {
                            // The shift direction and both zone vectors are projected
                            // perpendicular to the slot axis. The corner is only built if all
                            // three projections are valid. If any is not, nothing is written and
                            // howmuch stays zero.
                            GeoUnitVector slotAxisCrossDir = slotAxisZ.Cross(direction);
                            zoneVec1 = slotAxisZ.Cross(zoneVec1);
                            zoneVec2 = slotAxisZ.Cross(zoneVec2);
                            if (slotAxisCrossDir.IsValid && zoneVec1.IsValid && zoneVec2.IsValid)
                            {
                                slotAxisCrossDir = slotAxisCrossDir.Cross(slotAxisZ);
                                zoneVec1 = zoneVec1.Cross(slotAxisZ);
                                zoneVec2 = zoneVec2.Cross(slotAxisZ);

                                // dom0 is the first band's half-width, signed so that it points
                                // the same way as the shift direction along zoneVec1. With
                                // zoneVec1 = (1,0,0), shift direction (1,0,0) and a total of 0.2,
                                // dom0 = +0.1.
                                double dom0 = ((double)position1.Tolerance + position1BonusAmount) / 2.0 * (slotAxisCrossDir.Dot(zoneVec1) > 0.0 ? 1.0 : -1.0);
                                GeoUnitVector mvmt1CrossDir2Nom = zoneVec1.Cross(zoneVec2);
                                // mvmt1In2DirPerp lies in the plane and is perpendicular to
                                // zoneVec1, so movement along it stays on the first band's edge.
                                // Dividing by its dot with zoneVec2 converts the second band's
                                // half-width into distance along this line.
                                GeoUnitVector mvmt1In2DirPerp = mvmt1CrossDir2Nom.Cross(zoneVec1);
                                double mvm1Amt = ((double)position2.Tolerance + position2BonusAmount) / 2.0 / Math.Abs(mvmt1In2DirPerp.Dot(zoneVec2));
                                double mvm2Amt = ((double)position1.Tolerance + position1BonusAmount) / 2.0 / Math.Abs(mvmt1In2DirPerp.Dot(zoneVec2));
                                // For bands 60 degrees apart that pass the cos10 test, with
                                // unit-length results: the dot is 0.866. A half-width of 0.2 gives
                                // mvm1Amt = 0.231, and 0.1 gives mvm2Amt = 0.1155. h = 0.01333 −
                                // 0.01 = 0.00333, whose root 0.0577 brings mvm1Amt to 0.289.
                                double h = mvm2Amt * mvm2Amt - dom0 * dom0;

                                // Rounding can make h slightly negative when the bands are
                                // perpendicular, because mvm2Amt then equals dom0 exactly. The
                                // clamp keeps Math.Sqrt from returning NaN, which would otherwise
                                // spread into movement and howmuch.
                                if (h < 0.0)
                                    h = 0.0;

                                double commitProfile = Math.Sqrt(h);
                                mvm1Amt += commitProfile;
                                // The distance along the perpendicular takes the sign that agrees
                                // with the shift direction. For perpendicular bands with shift
                                // direction (1,0,0) and perpendicular (0,1,0), the dot is zero,
                                // which is not above zero, so the factor is −1.
                                mvm1Amt *= (slotAxisCrossDir.Dot(mvmt1In2DirPerp) > 0.0 ? 1.0 : -1.0);
                                // Movement is the corner: dom0 along the first band's normal plus
                                // mvm1Amt along the perpendicular. For example, dom0 0.1 and
                                // mvm1Amt −0.2 with axes x and y give (0.1, −0.2, 0).
                                movement.IJK(zoneVec1.I * dom0 + mvmt1In2DirPerp.I * mvm1Amt,
                                         zoneVec1.J * dom0 + mvmt1In2DirPerp.J * mvm1Amt,
                                         zoneVec1.K * dom0 + mvmt1In2DirPerp.K * mvm1Amt);
                                // howmuch is the size of the corner's component along the
                                // projected shift direction. For movement (0.1, −0.2, 0) and
                                // direction (1,0,0) that is 0.1. The sign is dropped, and the
                                // direction stays in the movement vector.
                                howmuch = Math.Abs(movement.Dot(new GeoVector(slotAxisCrossDir.I, slotAxisCrossDir.J, slotAxisCrossDir.K)));
                            }
                        }
                        else
                        {
                            // Near-parallel or unusable bands fall back to half the smaller total
                            // tolerance, as in the diameter case. The direction, though, comes
                            // from the first zone vector rather than from the shift direction.
                            howmuch = ((position2.Tolerance + position2BonusAmount) / 2.0);
                            if ((position1.Tolerance + position1BonusAmount) < (position2.Tolerance + position2BonusAmount))
                            {
                                howmuch = ((position1.Tolerance + position1BonusAmount) / 2.0);
                            }

                            GeoUnitVector slotAxisCrossDir = slotAxisZ.Cross(zoneVec1);
                            if (slotAxisCrossDir.IsValid)
                            {
                                slotAxisCrossDir = slotAxisCrossDir.Cross(slotAxisZ);
                                // The zone normal may point against the requested direction. It is
                                // negated component by component so the shift has the requested
                                // sense. This keeps movement along the band's normal but on the
                                // side of direction.
                                if (slotAxisCrossDir.Dot(direction) < 0.0)
                                {
                                    double negVal = slotAxisCrossDir.I * (-1.0);
                                    slotAxisCrossDir.IJK(negVal, slotAxisCrossDir.J * (-1.0), slotAxisCrossDir.K * (-1.0));
                                }
                                movement.IJK(slotAxisCrossDir.I * howmuch, slotAxisCrossDir.J * howmuch, slotAxisCrossDir.K * howmuch);
                            }
                        }

                    }

                    // When isFrom is false, fromPatterns is scanned for the first entry whose
                    // Feature equals the first control's feature. A match swaps trf for that
                    // entry's OriginTransform and zeroes datumShift. An empty list, or no match,
                    // leaves both as computed.
                    if (!isFrom)
                    {
                        bool foundFrom = false;
                        int fromPatIdx = 0;
                        while (!foundFrom && fromPatIdx < fromPatterns.Count)
                        {
                            if (fromPatterns[fromPatIdx].Feature.Equals(position1.Feature))
                            {
                                foundFrom = true;
                                trf = fromPatterns[fromPatIdx].OriginTransform;
                                datumShift = 0.0;
                            }
                            fromPatIdx++;
                        }
                    }
                }
                else if (tol2 is GdtCompositePosition)
                {
                    // A composite second control follows the position logic above, with one
                    // difference: only equal Diameter zones take the half-tolerance path here.
                    // Symmetric zones get no shift in this branch.
                    GdtCompositePosition position2 = tol2 as GdtCompositePosition;

                    double position2BonusAmountWidth = ComputeMcmBonus(theFeat, position2.Modifier, closedSlotNom.Width, isClosedSlot, innerFeature, false,
                                                         ref canChangeSizeWidth, ref halfWidth);
                    if (position2BonusAmountWidth != 0.0)
                    {
                        if (feature.SizeDimension != null)
                            additionalControls.Add(feature.SizeDimension);
                    }

                    double position2BonusAmountLength = ComputeMcmBonus(theFeat, position2.Modifier, closedSlotNom.Length, isClosedSlot, innerFeature, true,
                                                         ref canChangeSizeLength, ref halfLength);
                    if (position2BonusAmountLength != 0.0)
                    {
                        if (feature.SizeDimensionLength != null)
                            additionalControls.Add(feature.SizeDimensionLength);
                    }

                    // Same width-versus-length minimum as for the first control. The bonuses for
                    // the two controls are kept apart and added only to their own tolerance.
                    double position2BonusAmount = (position2BonusAmountWidth < position2BonusAmountLength ? position2BonusAmountWidth : position2BonusAmountLength);

                    // Half of the smaller of the two totals, along the shift direction projected
                    // across the slot axis. Unlike the position-position case, a symmetric pair
                    // falls through both conditions and leaves howmuch at zero.
                    if (position1.ZoneType == position2.ZoneType && position1.ZoneType == GdtPosition.GdtPositionZoneType.Diameter)
                    {
                        howmuch = ((position2.Tolerance + position2BonusAmount) / 2.0);
                        if ((position1.Tolerance + position1BonusAmount) < (position2.Tolerance + position2BonusAmount))
                        {
                            howmuch = ((position1.Tolerance + position1BonusAmount) / 2.0);
                        }
                        GeoUnitVector slotAxisCrossDir = slotAxisZ.Cross(direction);
                        if (slotAxisCrossDir.IsValid)
                        {
                            slotAxisCrossDir = slotAxisCrossDir.Cross(slotAxisZ);
                            movement.IJK(slotAxisCrossDir.I * howmuch, slotAxisCrossDir.J * howmuch, slotAxisCrossDir.K * howmuch);
                        }
                    }
                    else if (position1.ZoneType == position2.ZoneType && position1.ZoneType == GdtPosition.GdtPositionZoneType.Planar)
                    {
                        // Same two-band corner as the position-position planar case.
                        // commitOriginal plays the part of dom0, mvmtPerpendicular the part of the
                        // in-plane perpendicular, and mvmtInDirection1 the distance along it.
                        GeoVector planarVec1s = position1.GetResolvedPlanarZoneVector();
                        GeoVector zoneVec2s = position2.GetResolvedPlanarZoneVector();

                        GeoUnitVector zoneVec1 = new GeoUnitVector(planarVec1s.I, planarVec1s.J, planarVec1s.K);
                        GeoUnitVector zoneVec2 = new GeoUnitVector(zoneVec2s.I, zoneVec2s.J, zoneVec2s.K);
                        if (zoneVec1.IsValid && zoneVec2.IsValid && Math.Abs(zoneVec1.Dot(zoneVec2)) < cos10)
                        {
                            GeoUnitVector slotAxisCrossDir = slotAxisZ.Cross(direction);

                            zoneVec1 = slotAxisZ.Cross(zoneVec1);
                            zoneVec2 = slotAxisZ.Cross(zoneVec2);
                            if (slotAxisCrossDir.IsValid && zoneVec1.IsValid && zoneVec2.IsValid)
                            {
                                slotAxisCrossDir = slotAxisCrossDir.Cross(slotAxisZ);
                                zoneVec1 = zoneVec1.Cross(slotAxisZ);
                                zoneVec2 = zoneVec2.Cross(slotAxisZ);
                                double commitOriginal = ((double)position1.Tolerance + position1BonusAmount) / 2.0 * (slotAxisCrossDir.Dot(zoneVec1) > 0.0 ? 1.0 : -1.0);
                                GeoUnitVector mvmtCrossNominal = zoneVec1.Cross(zoneVec2);
                                GeoUnitVector mvmtPerpendicular = mvmtCrossNominal.Cross(zoneVec1);
                                double mvmtInDirection1 = ((double)position2.Tolerance + position2BonusAmount) / 2.0 / Math.Abs(mvmtPerpendicular.Dot(zoneVec2));
                                double mvmtInDirection2 = ((double)position1.Tolerance + position1BonusAmount) / 2.0 / Math.Abs(mvmtPerpendicular.Dot(zoneVec2));
                                // Clamped before the square root for the same reason as above: for
                                // perpendicular bands the two squared terms are equal, and
                                // rounding could make their difference slightly negative.
                                double h = mvmtInDirection2 * mvmtInDirection2 - commitOriginal * commitOriginal;

                                if (h < 0.0)
                                    h = 0.0;

                                double commitProfile = Math.Sqrt(h);
                                mvmtInDirection1 += commitProfile;
                                mvmtInDirection1 *= (slotAxisCrossDir.Dot(mvmtPerpendicular) > 0.0 ? 1.0 : -1.0);
                                movement.IJK(zoneVec1.I * commitOriginal + mvmtPerpendicular.I * mvmtInDirection1,
                                         zoneVec1.J * commitOriginal + mvmtPerpendicular.J * mvmtInDirection1,
                                         zoneVec1.K * commitOriginal + mvmtPerpendicular.K * mvmtInDirection1);
                                howmuch = Math.Abs(movement.Dot(new GeoVector(slotAxisCrossDir.I, slotAxisCrossDir.J, slotAxisCrossDir.K)));
                            }
                        }
                        else
                        {
                            // Near-parallel fallback. Half the smaller total tolerance, along the
                            // first zone's normal projected across the slot axis, and flipped if
                            // it opposes direction.
                            howmuch = ((double)position2.Tolerance + position2BonusAmount) / 2.0;
                            if ((position1.Tolerance + position1BonusAmount) < (position2.Tolerance + position2BonusAmount))
                            {
                                howmuch = ((double)position1.Tolerance + position1BonusAmount) / 2.0;
                            }
                            GeoUnitVector slotAxisCrossDir = slotAxisZ.Cross(zoneVec1);
                            if (slotAxisCrossDir.IsValid)
                            {
                                slotAxisCrossDir = slotAxisCrossDir.Cross(slotAxisZ);
                                if (slotAxisCrossDir.Dot(direction) < 0.0)
                                {
                                    slotAxisCrossDir.IJK(slotAxisCrossDir.I * -1.0, slotAxisCrossDir.J * -1.0, slotAxisCrossDir.K * -1.0);
                                }
                                movement.IJK(slotAxisCrossDir.I * howmuch, slotAxisCrossDir.J * howmuch, slotAxisCrossDir.K * howmuch);
                            }
                        }
                    }

                    // Same fromPatterns lookup keyed on the first control's feature. It can
                    // replace the transform set at the top of this branch.
                    if (!isFrom)
                    {
                        bool foundFrom = false;
                        int fromPatIdx = 0;
                        while (!foundFrom && fromPatIdx < fromPatterns.Count)
                        {
                            if (fromPatterns[fromPatIdx].Feature.Equals(position1.Feature))
                            {
                                foundFrom = true;
                                trf = fromPatterns[fromPatIdx].OriginTransform;
                                datumShift = 0.0;
                            }
                            fromPatIdx++;
                        }
                    }
                }
                else if (tol2 is GdtDistanceBetween)
                {
                    // A distance-between as second control. Its size consequences go through
                    // ComputeDistB. Only the width flag and half-width are passed, so the length
                    // outputs keep the values left by the first control's bonus.
                    GdtDistanceBetween distanceBetween = tol2 as GdtDistanceBetween;
                    ComputeDistB(theFeat, distanceBetween, direction, ref canChangeSizeWidth, ref halfWidth);
                    // Only a planar position zone is combined geometrically with the distance
                    // direction. Any other zone type goes to the else branch further down, which
                    // builds its amounts from local values.
                    if (position1.ZoneType == GdtPosition.GdtPositionZoneType.Planar)
                    {
                        GeoVector localVec1s = position1.GetResolvedPlanarZoneVector();
                        GeoUnitVector localVec1 = new GeoUnitVector(localVec1s.I, localVec1s.J, localVec1s.K);

                        // The distance-between supplies its own direction vector, which plays the
                        // part of the second zone's normal. It is tested against the position zone
                        // with the same cos10 angle check as two planar zones.
                        GeoUnitVector localVec2 = DistanceBetweenDirectionVector(distanceBetween);

                        if (localVec1.IsValid && localVec2.IsValid && Math.Abs(localVec1.Dot(localVec2)) < cos10)
                        {
                            GeoUnitVector localVec1CrossDir = slotAxisZ.Cross(direction);
                            localVec1 = slotAxisZ.Cross(localVec1);
                            localVec2 = slotAxisZ.Cross(localVec2);
                            if (localVec1CrossDir.IsValid && localVec1.IsValid && localVec2.IsValid)
                            {
                                localVec1CrossDir = localVec1CrossDir.Cross(slotAxisZ);
                                localVec1 = localVec1.Cross(slotAxisZ);
                                localVec2 = localVec2.Cross(slotAxisZ);
                                double distBetweenMin = 0.0;
                                double distBetweenMax = 0.0;
                                double distBetweenNom = 0.0;
                                // Signed half-width of the position band, plus bonus, oriented
                                // toward the shift direction along localVec1. The line further
                                // down applies the same ±1 factor again, which squares to 1 and
                                // leaves the plain half-width.
                                double dom0Local = ((double)position1.Tolerance + position1BonusAmount) / 2.0 * (localVec1CrossDir.Dot(localVec1) > 0.0 ? 1.0 : -1.0);
                                double adjMax = 0.0, adjMin = 0.0;
                                // DistanceBetween fills the nominal, minimum and maximum distance
                                // through its ref arguments. theFeat.Feature is passed along as
                                // well. The three locals start at zero so they are assigned before
                                // the call.
                                DistanceBetween(distanceBetween, ref distBetweenNom, ref distBetweenMin, ref distBetweenMax, theFeat.Feature);
                                // totalWork is how far the distance can fall short of, or exceed,
                                // its nominal, depending on whether its direction points along the
                                // shift. With nominal 10, minimum 9.9 and maximum 10.2: along
                                // gives −0.1, against gives −0.2.
                                double totalWork = (localVec2.Dot(localVec1CrossDir) >= 0 ? (distBetweenMin - distBetweenNom) : (distBetweenNom - distBetweenMax));
                                // ajustment is the offset of the tolerance midpoint from nominal.
                                // With the figures above, (9.9 + 10.2) / 2 − 10 = 0.05. Its sign
                                // is set next from the run type and whether the projected
                                // direction was reversed.
                                double ajustment = ((distBetweenMin + distBetweenMax) / 2.0 - distBetweenNom);

                                bool doFlip = (DistanceBetweenDirectionVector(distanceBetween).Dot(localVec2) < 0.0);
                                // The midpoint offset keeps its sign when doFlip matches a Minimum
                                // run, and is negated otherwise. doFlip is true when the projected
                                // direction localVec2 opposes the distance-between's own
                                // direction, so a reversed projection swaps which run type keeps
                                // the sign.
                                ajustment *= ((doFlip == (type == TaComputeType.Minimum)) ? 1.0 : -1.0);
                                // The distance-between origin's transform is composed onto the
                                // position's datum transform, not put in its place. That way both
                                // controls' references are carried in trf.
                                trf = trf.Multiply(ComputeTransform(distanceBetween.OriginFeature, localVec2, true));

                                GeoUnitVector dot3Vec = localVec1.Cross(localVec2);
                                dom0Local *= (localVec1CrossDir.Dot(localVec1) > 0.0 ? 1.0 : -1.0);
                                // dot3Vec lies in the plane, perpendicular to the position band.
                                // Moving along it keeps the slot on that band's edge while taking
                                // up the distance tolerance.
                                dot3Vec = dot3Vec.Cross(localVec1);
                                // Dividing by the dot of dot3Vec with the distance direction
                                // converts the distance deviation into travel along dot3Vec. The
                                // closer to parallel the two directions, the larger the travel.
                                totalWork /= Math.Abs(dot3Vec.Dot(localVec2));
                                adjMin = dom0Local / Math.Abs(dot3Vec.Dot(localVec2));
                                double s = adjMin * adjMin - dom0Local * dom0Local;
                                if (s < 0.0) s = 0.0;
                                double sqrtS = Math.Sqrt(s);
                                totalWork += sqrtS;
                                // adjMax is zero at this point, so the signed value, adjMin and s
                                // all come out zero. The second square root is then zero, and tv1
                                // reduces to dot3Vec scaled by the divided ajustment.
                                adjMax *= (localVec1CrossDir.Dot(localVec1) > 0.0 ? 1.0 : -1.0);
                                ajustment /= Math.Abs(dot3Vec.Dot(localVec2));
                                adjMin = adjMax / Math.Abs(dot3Vec.Dot(localVec2));
                                s = adjMin * adjMin - adjMax * adjMax;
                                if (s < 0.0) s = 0.0;
                                sqrtS = Math.Sqrt(s);
                                GeoVector tv1 = new GeoVector(localVec1.I * adjMax + dot3Vec.I * ajustment, localVec1.J * adjMax + dot3Vec.J * ajustment, localVec1.K * adjMax + dot3Vec.K * ajustment);
                                // nomshift is the size of the midpoint offset's component along
                                // the projected shift direction. It is then added into totalWork,
                                // so the corner includes the offset of the distance's midpoint
                                // from nominal.
                                nomshift = Math.Abs(tv1.Dot(new GeoVector(localVec1CrossDir.I, localVec1CrossDir.J, localVec1CrossDir.K)));
                                totalWork += nomshift + sqrtS;
                                totalWork *= (localVec1CrossDir.Dot(dot3Vec) > 0.0 ? 1.0 : -1.0);
                                // Movement combines the position half-width along the band normal
                                // with totalWork along dot3Vec. howmuch is its size along the
                                // projected shift direction, as in the two-band cases.
                                movement.IJK(localVec1.I * dom0Local + dot3Vec.I * totalWork,
                                         localVec1.J * dom0Local + dot3Vec.J * totalWork,
                                         localVec1.K * dom0Local + dot3Vec.K * totalWork);
                                howmuch = Math.Abs(movement.Dot(new GeoVector(localVec1CrossDir.I, localVec1CrossDir.J, localVec1CrossDir.K)));
                            }
                        }
                        else
                        {
                            // Near-parallel position and distance directions. Both are projected
                            // across the slot axis, and the smaller of the position half-width and
                            // the distance deviation decides the shift. No corner is formed.
                            localVec2 = slotAxisZ.Cross(localVec2);
                            localVec1 = slotAxisZ.Cross(localVec1);
                            GeoUnitVector crossdir2 = slotAxisZ.Cross(direction);
                            crossdir2 = crossdir2.Cross(slotAxisZ);
                            double distBetweenMin = 0.0;
                            double distBetweenMax = 0.0;
                            double distBetweenNom = 0.0;
                            // tob1 and tob2 record whether each projected direction points along
                            // the shift direction. They are used later to flip the chosen
                            // direction to the same side.
                            bool tob1 = localVec1.Dot(crossdir2) >= 0.0;
                            double dom0Local = ((double)position1.Tolerance + position1BonusAmount) / 2.0 * (crossdir2.Dot(localVec1) > 0.0 ? 1.0 : -1.0);
                            double adjMax = 0.0;
                            DistanceBetween(distanceBetween, ref distBetweenNom, ref distBetweenMin, ref distBetweenMax, theFeat.Feature);
                            bool tob2 = (localVec2.Dot(crossdir2) >= 0.0);
                            double totalWork = (tob2 ? (distBetweenMin - distBetweenNom) : (distBetweenNom - distBetweenMax));
                            double ajustment = ((distBetweenMin + distBetweenMax) / 2.0 - distBetweenNom);

                            // The position band wins when its signed half-width is below the
                            // distance deviation. For example, 0.1 against −0.1 picks the distance
                            // side, and the transform is then taken from the distance-between
                            // origin.
                            if (dom0Local < totalWork)
                            {
                                crossdir2 = slotAxisZ.Cross(localVec1);
                                if (crossdir2.IsValid)
                                {
                                    crossdir2 = crossdir2.Cross(slotAxisZ);
                                    if (!tob1)
                                    {
                                        crossdir2.IJK(crossdir2.I * -1.0, crossdir2.J * -1.0, crossdir2.K * -1.0);
                                    }
                                }
                                movement.IJK(crossdir2.I * dom0Local, crossdir2.J * dom0Local, crossdir2.K * dom0Local
                                );

                                // Taking the position side leaves nomshift at adjMax, which is
                                // zero here. So no midpoint offset is reported, and trf keeps the
                                // datum transform from ComputeTransform.
                                nomshift = adjMax;
                                howmuch = dom0Local;
                            }
                            else
                            {
                                crossdir2 = slotAxisZ.Cross(localVec2);
                                if (crossdir2.IsValid)
                                {
                                    crossdir2 = crossdir2.Cross(slotAxisZ);
                                    if (!tob2)
                                    {
                                        crossdir2.IJK(crossdir2.I * -1.0, crossdir2.J * -1.0, crossdir2.K * -1.0);
                                    }
                                }
                                // Taking the distance side replaces trf with the distance-between
                                // origin's transform rather than composing it. The movement is the
                                // distance deviation along its projected direction, and nomshift
                                // is the unsigned midpoint offset.
                                trf = ComputeTransform(distanceBetween.OriginFeature, localVec2, true);
                                movement.IJK(crossdir2.I * totalWork, crossdir2.J * totalWork, crossdir2.K * totalWork);

                                nomshift = ajustment;
                                howmuch = totalWork;
                            }
                        }
                    }
                    else
                    {
                        // Position zone that is not planar, with a distance-between. gMin, adjMin
                        // and adjMax start at zero, so batchTwo and g1nAppl both evaluate to zero.
                        // With a non-negative half tolerance the else branch then runs.
                        double gMax = (position1.Tolerance + position1BonusAmount) / 2.0;
                        double gMin = 0.0;
                        double adjMax = 0.0, adjMin = 0.0;
                        GeoUnitVector tlv3 = DistanceBetweenDirectionVector(distanceBetween);
                        tlv3 = slotAxisZ.Cross(tlv3);
                        GeoUnitVector crossdir2 = slotAxisZ.Cross(direction);
                        // batchTwo is built like totalWork above, but from the zero-initialised
                        // locals instead of DistanceBetween output. Which expression is used
                        // depends on the projected distance direction relative to the shift.
                        double batchTwo = tlv3.Dot(crossdir2) >= 0.0 ? gMin - adjMin : adjMin - adjMax;
                        double g1nAppl = (gMin + adjMax) / 2.0 - adjMin;

                        if (gMax < batchTwo)
                        {
                            if (crossdir2.IsValid)
                            {
                                crossdir2 = crossdir2.Cross(slotAxisZ);
                                howmuch = gMax;
                                movement.IJK(crossdir2.I * howmuch, crossdir2.J * howmuch, crossdir2.K * howmuch
                            );
                            }
                        }
                        else
                        {
                            crossdir2 = slotAxisZ.Cross(tlv3);
                            if (crossdir2.IsValid)
                            {
                                crossdir2 = crossdir2.Cross(slotAxisZ);
                            }
                            // This side takes its transform from the distance-between origin,
                            // using the projected distance direction, and sets movement, nomshift
                            // and howmuch from batchTwo and g1nAppl.
                            trf = ComputeTransform(distanceBetween.OriginFeature, tlv3, true);
                            movement.IJK(crossdir2.I * batchTwo, crossdir2.J * batchTwo, crossdir2.K * batchTwo
                        );
                            nomshift = g1nAppl;
                            howmuch = batchTwo;
                        }
                    }
                }

                // This lookup runs after whichever tol2 branch executed, including when tol2
                // matched none of them. So a fromPatterns match for the first control's feature
                // always has the final say on trf and datumShift.
                if (!isFrom)
                {
                    bool foundFrom = false;
                    int fromPatIdx = 0;
                    while (!foundFrom && fromPatIdx < fromPatterns.Count)
                    {
                        if (fromPatterns[fromPatIdx].Feature.Equals(position1.Feature))
                        {
                            foundFrom = true;
                            trf = fromPatterns[fromPatIdx].OriginTransform;
                            datumShift = 0.0;
                        }
                        fromPatIdx++;
                    }
                }
            }
            else if (tol1 is GdtCompositePosition)
            {
                // A composite position as the first control. It follows the same steps as a plain
                // position: datum transform first, then width and length bonuses, then dispatch on
                // tol2. The fromPatterns lookup is done once, at the end.
                GdtCompositePosition compositePosition1 = tol1 as GdtCompositePosition;
                trf = ComputeTransform(compositePosition1, direction, slotAxisZ, null, ref datumShift, additionalControls, 
                    _computation.Measurement.DoOrientations);

                double position1BonusAmountWidth = ComputeMcmBonus(theFeat, compositePosition1.Modifier, closedSlotNom.Width, isClosedSlot, innerFeature, false,
                                                     ref canChangeSizeWidth, ref halfWidth);
                if (position1BonusAmountWidth != 0.0)
                {
                    if (feature.SizeDimension != null)
                        additionalControls.Add(feature.SizeDimension);
                }

                double position1BonusAmountLength = ComputeMcmBonus(theFeat, compositePosition1.Modifier, closedSlotNom.Length, isClosedSlot, innerFeature, true,
                                                     ref canChangeSizeLength, ref halfLength);
                if (position1BonusAmountLength != 0.0)
                {
                    if (feature.SizeDimensionLength != null)
                        additionalControls.Add(feature.SizeDimensionLength);
                }
                // Smaller of the composite's width and length bonus, added to its tolerance in
                // every branch below.
                double position1BonusAmount = (position1BonusAmountWidth < position1BonusAmountLength ? position1BonusAmountWidth : position1BonusAmountLength);


                if (tol2 is GdtPosition)
                {
                    GdtPosition position2 = tol2 as GdtPosition;

                    double position2BonusAmountWidth = ComputeMcmBonus(theFeat, position2.Modifier, closedSlotNom.Width, isClosedSlot, innerFeature, false,
                                                     ref canChangeSizeWidth, ref halfWidth);
                    if (position2BonusAmountWidth != 0.0)
                    {
                        if (feature.SizeDimension != null)
                            additionalControls.Add(feature.SizeDimension);
                    }

                    double position2BonusAmountLength = ComputeMcmBonus(theFeat, position2.Modifier, closedSlotNom.Length, isClosedSlot, innerFeature, true,
                                                     ref canChangeSizeLength, ref halfLength);
                    if (position2BonusAmountLength != 0.0)
                    {
                        if (feature.SizeDimensionLength != null)
                            additionalControls.Add(feature.SizeDimensionLength);
                    }

                    double position2BonusAmount = (position2BonusAmountWidth < position2BonusAmountLength ? position2BonusAmountWidth : position2BonusAmountLength);

                    // Composite first, plain position second. Only equal Diameter zones take the
                    // half-smaller-tolerance path, projected across the slot axis.
                    if (compositePosition1.ZoneType == position2.ZoneType && compositePosition1.ZoneType == GdtPosition.GdtPositionZoneType.Diameter)
                    {
                        howmuch = ((position2.Tolerance + position2BonusAmount) / 2.0);
                        if ((compositePosition1.Tolerance + position1BonusAmount) < (position2.Tolerance + position2BonusAmount))
                        {
                            howmuch = ((compositePosition1.Tolerance + position1BonusAmount) / 2.0);
                        }
                        GeoUnitVector slotAxisCrossDir = slotAxisZ.Cross(direction);
                        if (slotAxisCrossDir.IsValid)
                        {
                            slotAxisCrossDir = slotAxisCrossDir.Cross(slotAxisZ);
                            movement.IJK(slotAxisCrossDir.I * howmuch, slotAxisCrossDir.J * howmuch, slotAxisCrossDir.K * howmuch);
                        }
                    }
                    else if (compositePosition1.ZoneType == position2.ZoneType && compositePosition1.ZoneType == GdtPosition.GdtPositionZoneType.Planar)
                    {
                        // The composite's zone vector comes from GetResolvedPlanarZoneVector here,
                        // just as for the plain position. The corner then follows the two-band
                        // method: y is the signed half-width, vec3Perp the in-plane perpendicular,
                        // and t the travel along it.
                        GeoVector compositeZoneVec = compositePosition1.GetResolvedPlanarZoneVector();
                        GeoVector position2ZoneVec = position2.GetResolvedPlanarZoneVector();
                        GeoUnitVector zoneVec1 = new GeoUnitVector(compositeZoneVec.I, compositeZoneVec.J, compositeZoneVec.K);
                        GeoUnitVector zoneVec2 = new GeoUnitVector(position2ZoneVec.I, position2ZoneVec.J, position2ZoneVec.K);

                        if (zoneVec1.IsValid && zoneVec2.IsValid && Math.Abs(zoneVec1.Dot(zoneVec2)) < cos10)
                        {
                            GeoUnitVector slotAxisCrossDir = slotAxisZ.Cross(direction);
                            zoneVec1 = slotAxisZ.Cross(zoneVec1);
                            zoneVec2 = slotAxisZ.Cross(zoneVec2);
                            if (slotAxisCrossDir.IsValid && zoneVec1.IsValid && zoneVec2.IsValid)
                            {
                                slotAxisCrossDir = slotAxisCrossDir.Cross(slotAxisZ);
                                zoneVec1 = zoneVec1.Cross(slotAxisZ);
                                zoneVec2 = zoneVec2.Cross(slotAxisZ);
                                double y = ((double)compositePosition1.Tolerance + position1BonusAmount) / 2.0 * (slotAxisCrossDir.Dot(zoneVec1) > 0.0 ? 1.0 : -1.0);
                                GeoUnitVector slotAxisCrossVec1 = zoneVec1.Cross(zoneVec2);
                                GeoUnitVector vec3Perp = slotAxisCrossVec1.Cross(zoneVec1);
                                double t = ((double)position2.Tolerance + position2BonusAmount) / 2.0 / Math.Abs(vec3Perp.Dot(zoneVec2));
                                double s = ((double)compositePosition1.Tolerance + position1BonusAmount) / 2.0 / Math.Abs(vec3Perp.Dot(zoneVec2));
                                // h is s² − y², and the magnitude of y equals the same half-width
                                // as the numerator of s. For perpendicular bands it is therefore
                                // zero. Otherwise it grows as the bands lean toward each other. It
                                // is clamped before the square root.
                                double h = s * s - y * y;

                                if (h < 0.0)
                                    h = 0.0;

                                double sqrtH = Math.Sqrt(h);
                                t += sqrtH;
                                t *= (slotAxisCrossDir.Dot(vec3Perp) > 0.0 ? 1.0 : -1.0);
                                movement.IJK(zoneVec1.I * y + vec3Perp.I * t,
                                         zoneVec1.J * y + vec3Perp.J * t,
                                         zoneVec1.K * y + vec3Perp.K * t);
                                howmuch = Math.Abs(movement.Dot(new GeoVector(slotAxisCrossDir.I, slotAxisCrossDir.J, slotAxisCrossDir.K)));
                            }
                        }
                        else
                        {
                            // Near-parallel or unusable bands fall back to half the smaller total,
                            // along the composite zone's projected normal, turned to agree with
                            // direction.
                            howmuch = ((position2.Tolerance + position2BonusAmount) / 2.0);
                            if ((compositePosition1.Tolerance + position1BonusAmount) < (position2.Tolerance + position2BonusAmount))
                            {
                                howmuch = ((compositePosition1.Tolerance + position1BonusAmount) / 2.0);
                            }
                            GeoUnitVector slotAxisCrossDir = slotAxisZ.Cross(zoneVec1);
                            if (slotAxisCrossDir.IsValid)
                            {
                                slotAxisCrossDir = slotAxisCrossDir.Cross(slotAxisZ);
                                if (slotAxisCrossDir.Dot(direction) < 0.0)
                                {
                                    slotAxisCrossDir.IJK(slotAxisCrossDir.I * -1.0, slotAxisCrossDir.J * -1.0, slotAxisCrossDir.K * -1.0);
                                }
                                movement.IJK(slotAxisCrossDir.I * howmuch, slotAxisCrossDir.J * howmuch, slotAxisCrossDir.K * howmuch);
                            }
                        }
                    }
                }
                else if (tol2 is GdtCompositePosition)
                {
                    // Two composite positions. The bonus handling, diameter rule and corner method
                    // are those of the composite-position branch above, with both tolerances
                    // coming from composite controls.
                    GdtCompositePosition compositePosition2 = tol2 as GdtCompositePosition;

                    double position2BonusAmountWidth = ComputeMcmBonus(theFeat, compositePosition2.Modifier, closedSlotNom.Width, isClosedSlot, innerFeature, false,
                                                         ref canChangeSizeWidth, ref halfWidth);
                    if (position2BonusAmountWidth != 0.0)
                    {
                        if (feature.SizeDimension != null)
                            additionalControls.Add(feature.SizeDimension);
                    }

                    double position2BonusAmountLength = ComputeMcmBonus(theFeat, compositePosition2.Modifier, closedSlotNom.Length, isClosedSlot, innerFeature, true,
                                                         ref canChangeSizeLength, ref halfLength);
                    if (position2BonusAmountLength != 0.0)
                    {
                        if (feature.SizeDimensionLength != null)
                            additionalControls.Add(feature.SizeDimensionLength);
                    }

                    double position2BonusAmount = (position2BonusAmountWidth < position2BonusAmountLength ? position2BonusAmountWidth : position2BonusAmountLength);

                    if (compositePosition1.ZoneType == compositePosition2.ZoneType && compositePosition1.ZoneType == GdtPosition.GdtPositionZoneType.Diameter)
                    {
                        howmuch = ((compositePosition2.Tolerance + position2BonusAmount) / 2.0);
                        if ((compositePosition1.Tolerance + position1BonusAmount) < (compositePosition2.Tolerance + position2BonusAmount))
                        {
                            howmuch = ((compositePosition1.Tolerance + position1BonusAmount) / 2.0);
                        }
                        GeoUnitVector slotAxisCrossDir = slotAxisZ.Cross(direction);
                        if (slotAxisCrossDir.IsValid)
                        {
                            slotAxisCrossDir = slotAxisCrossDir.Cross(slotAxisZ);
                            movement.IJK(slotAxisCrossDir.I * howmuch, slotAxisCrossDir.J * howmuch, slotAxisCrossDir.K * howmuch);
                        }
                    }
                    else if (compositePosition1.ZoneType == compositePosition2.ZoneType && compositePosition1.ZoneType == GdtPosition.GdtPositionZoneType.Planar)
                    {
                        // In this pairing both zone vectors come from GetPlanarZoneVector rather
                        // than GetResolvedPlanarZoneVector. So the directions fed into the corner
                        // are whatever that method returns for each composite.
                        GeoVector zoneVec1s = compositePosition1.GetPlanarZoneVector();
                        GeoVector zoneVec2s = compositePosition2.GetPlanarZoneVector();
                        GeoUnitVector zoneVec1 = new GeoUnitVector(zoneVec1s.I, zoneVec1s.J, zoneVec1s.K);
                        GeoUnitVector zoneVec2 = new GeoUnitVector(zoneVec2s.I, zoneVec2s.J, zoneVec2s.K);
                        if (zoneVec1.IsValid && zoneVec2.IsValid && Math.Abs(zoneVec1.Dot(zoneVec2)) < cos10)
                        {
                            GeoUnitVector slotAxisCrossDir = slotAxisZ.Cross(direction);

                            zoneVec1 = slotAxisZ.Cross(zoneVec1);
                            zoneVec2 = slotAxisZ.Cross(zoneVec2);
                            if (slotAxisCrossDir.IsValid && zoneVec1.IsValid && zoneVec2.IsValid)
                            {
                                slotAxisCrossDir = slotAxisCrossDir.Cross(slotAxisZ);
                                zoneVec1 = zoneVec1.Cross(slotAxisZ);
                                zoneVec2 = zoneVec2.Cross(slotAxisZ);
                                double y = ((double)compositePosition1.Tolerance + position1BonusAmount) / 2.0 * (slotAxisCrossDir.Dot(zoneVec1) > 0.0 ? 1.0 : -1.0);
                                GeoUnitVector slotAxisCrossVec1 = zoneVec1.Cross(zoneVec2);
                                GeoUnitVector vec3Perp = slotAxisCrossVec1.Cross(zoneVec1);
                                double t = ((double)compositePosition2.Tolerance + position2BonusAmount) / 2.0 / Math.Abs(vec3Perp.Dot(zoneVec2));
                                double s = ((double)compositePosition1.Tolerance + position1BonusAmount) / 2.0 / Math.Abs(vec3Perp.Dot(zoneVec2));
                                double h = s * s - y * y;

                                // Same clamp as in the other corners, keeping the square root real
                                // when rounding pushes s² − y² just below zero.
                                if (h < 0.0) h = 0.0;

                                double h3j = Math.Sqrt(h);
                                t += h3j;
                                t *= (slotAxisCrossDir.Dot(vec3Perp) > 0.0 ? 1.0 : -1.0);
                                movement.IJK(zoneVec1.I * y + vec3Perp.I * t,
                                         zoneVec1.J * y + vec3Perp.J * t,
                                         zoneVec1.K * y + vec3Perp.K * t);
                                howmuch = Math.Abs(movement.Dot(new GeoVector(slotAxisCrossDir.I, slotAxisCrossDir.J, slotAxisCrossDir.K)));
                            }
                        }
                        else
                        {
                            // Near-parallel fallback for two composites: half the smaller total,
                            // along the first composite's projected zone normal, flipped toward
                            // direction.
                            howmuch = ((compositePosition2.Tolerance + position2BonusAmount) / 2.0);
                            if ((compositePosition1.Tolerance + position1BonusAmount) < (compositePosition2.Tolerance + position2BonusAmount))
                            {
                                howmuch = ((compositePosition1.Tolerance + position1BonusAmount) / 2.0);
                            }
                            GeoUnitVector slotAxisCrossDir = slotAxisZ.Cross(zoneVec1);
                            if (slotAxisCrossDir.IsValid)
                            {
                                slotAxisCrossDir = slotAxisCrossDir.Cross(slotAxisZ);
                                if (slotAxisCrossDir.Dot(direction) < 0.0)
                                {
                                    slotAxisCrossDir.IJK(slotAxisCrossDir.I * -1.0, slotAxisCrossDir.J * -1.0, slotAxisCrossDir.K * -1.0);
                                }
                                movement.IJK(slotAxisCrossDir.I * howmuch, slotAxisCrossDir.J * howmuch, slotAxisCrossDir.K * howmuch);
                            }
                        }
                    }
                }
                else if (tol2 is GdtDistanceBetween)
                {
                    // Composite first, distance-between second. ComputeDistB updates the width
                    // outputs. A planar composite zone is then combined with the distance
                    // direction; any other zone type uses local values only.
                    GdtDistanceBetween distanceBetween = tol2 as GdtDistanceBetween;
                    ComputeDistB(theFeat, distanceBetween, direction, ref canChangeSizeWidth, ref halfWidth);
                    if (compositePosition1.ZoneType == GdtPosition.GdtPositionZoneType.Planar)
                    {
                        // This branch reads the composite's zone through GetPlanarZoneVector. Both
                        // the cos10 test and the projections below use that vector.
                        GeoVector compositeZoneVec = compositePosition1.GetPlanarZoneVector();
                        GeoUnitVector zoneVec1 = new GeoUnitVector(compositeZoneVec.I, compositeZoneVec.J, compositeZoneVec.K);
                        GeoUnitVector dbVec2 = DistanceBetweenDirectionVector(distanceBetween);
                        if (zoneVec1.IsValid && dbVec2.IsValid && Math.Abs(zoneVec1.Dot(dbVec2)) < cos10)
                        {
                            GeoUnitVector slotAxisCrossDir = slotAxisZ.Cross(direction);
                            zoneVec1 = slotAxisZ.Cross(zoneVec1);
                            dbVec2 = slotAxisZ.Cross(dbVec2);
                            if (slotAxisCrossDir.IsValid && zoneVec1.IsValid && dbVec2.IsValid)
                            {
                                slotAxisCrossDir = slotAxisCrossDir.Cross(slotAxisZ);
                                zoneVec1 = zoneVec1.Cross(slotAxisZ);
                                dbVec2 = dbVec2.Cross(slotAxisZ);
                                double distBetweenMin = 0.0;
                                double distBetweenMax = 0.0;
                                double distBetweenNom = 0.0;
                                double y = ((double)compositePosition1.Tolerance + position1BonusAmount) / 2.0 * (slotAxisCrossDir.Dot(zoneVec1) > 0.0 ? 1.0 : -1.0);
                                double adjMax = 0, adjMin = 0;
                                // The distance's nominal, minimum and maximum fill the locals.
                                // totalWork and ajustment then follow the example given for the
                                // position case: −0.1 or −0.2 deviation and a 0.05 midpoint offset
                                // for 10 with limits 9.9 and 10.2.
                                DistanceBetween(distanceBetween, ref distBetweenNom, ref distBetweenMin, ref distBetweenMax, theFeat.Feature);

                                double totalWork = (dbVec2.Dot(slotAxisCrossDir) >= 0 ? (distBetweenMin - distBetweenNom) : (distBetweenNom - distBetweenMax));
                                double ajustment = ((distBetweenMin + distBetweenMax) / 2.0 - distBetweenNom);
                                bool doFlip = (DistanceBetweenDirectionVector(distanceBetween).Dot(dbVec2) < 0.0);
                                ajustment *= ((doFlip == (type == TaComputeType.Minimum)) ? 1.0 : -1.0);
                                // The distance-between origin's transform is composed onto the
                                // composite's datum transform, so trf reflects both references.
                                trf = trf.Multiply(ComputeTransform(distanceBetween.OriginFeature, dbVec2, true));

                                GeoUnitVector dot3Vec = zoneVec1.Cross(dbVec2);
                                // Applying the ±1 orientation factor a second time restores y to
                                // the unsigned half-width. Later the corner adds y along the
                                // projected zone normal with that positive sign.
                                y *= (slotAxisCrossDir.Dot(zoneVec1) > 0.0 ? 1.0 : -1.0);
                                dot3Vec = dot3Vec.Cross(zoneVec1);
                                totalWork /= Math.Abs(dot3Vec.Dot(dbVec2));
                                adjMin = y / Math.Abs(dot3Vec.Dot(dbVec2));
                                double s = adjMin * adjMin - y * y;
                                if (s < 0.0)
                                {
                                    s = 0.0;
                                }
                                double sqrt = Math.Sqrt(s);
                                totalWork += sqrt;
                                // adjMax is zero, so after this line and the next ones adjMin and
                                // s are zero as well. tv1 then depends only on ajustment along
                                // dot3Vec.
                                adjMax *= (slotAxisCrossDir.Dot(zoneVec1) > 0.0 ? 1.0 : -1.0);
                                ajustment /= Math.Abs(dot3Vec.Dot(dbVec2));
                                adjMin = adjMax / Math.Abs(dot3Vec.Dot(dbVec2));
                                s = adjMin * adjMin - adjMax * adjMax;
                                if (s < 0.0)
                                {
                                    s = 0.0;
                                }
                                sqrt = Math.Sqrt(s);
                                GeoVector tv1 = new GeoVector(zoneVec1.I * adjMax + dot3Vec.I * ajustment, zoneVec1.J * adjMax + dot3Vec.J * ajustment, zoneVec1.K * adjMax + dot3Vec.K * ajustment);
                                // nomshift is the midpoint offset's size along the shift
                                // direction. It is added into totalWork together with the first
                                // root before the final sign is applied.
                                nomshift = Math.Abs(tv1.Dot(new GeoVector(slotAxisCrossDir.I, slotAxisCrossDir.J, slotAxisCrossDir.K)));
                                totalWork += nomshift + sqrt;
                                totalWork *= (slotAxisCrossDir.Dot(dot3Vec) > 0.0 ? 1.0 : -1.0);
                                movement.IJK(zoneVec1.I * y + dot3Vec.I * totalWork,
                                         zoneVec1.J * y + dot3Vec.J * totalWork,
                                         zoneVec1.K * y + dot3Vec.K * totalWork);
                                howmuch = Math.Abs(movement.Dot(new GeoVector(slotAxisCrossDir.I, slotAxisCrossDir.J, slotAxisCrossDir.K)));
                            }
                        }
                        else
                        {
                            // Near-parallel composite and distance directions: whichever of the
                            // signed half-width y and the deviation totalWork is smaller decides
                            // the shift side and its amount.
                            zoneVec1 = slotAxisZ.Cross(zoneVec1);
                            dbVec2 = slotAxisZ.Cross(dbVec2);
                            GeoUnitVector slotAxisCrossDir = slotAxisZ.Cross(direction);
                            slotAxisCrossDir = slotAxisCrossDir.Cross(slotAxisZ);
                            double distBetweenMin = 0.0;
                            double distBetweenMax = 0.0;
                            double distBetweenNom = 0.0;
                            bool zoneAlongDir = zoneVec1.Dot(slotAxisCrossDir) >= 0.0;
                            double y = ((double)compositePosition1.Tolerance + position1BonusAmount) / 2.0 * (slotAxisCrossDir.Dot(zoneVec1) > 0.0 ? 1.0 : -1.0);
                            double adjMax = 0;
                            DistanceBetween(distanceBetween, ref distBetweenNom, ref distBetweenMin, ref distBetweenMax, theFeat.Feature);
                            bool dbAlongDir = dbVec2.Dot(slotAxisCrossDir) >= 0.0;
                            double totalWork = (dbAlongDir ? (distBetweenMin - distBetweenNom) : (distBetweenNom - distBetweenMax));
                            double ajustment = ((distBetweenMin + distBetweenMax) / 2.0 - distBetweenNom);
                            // On the composite side, movement is y along the composite's projected
                            // normal and nomshift is adjMax (zero). trf keeps the composite's
                            // datum transform.
                            if (y < totalWork)
                            {
                                slotAxisCrossDir = slotAxisZ.Cross(zoneVec1);
                                if (slotAxisCrossDir.IsValid)
                                {
                                    slotAxisCrossDir = slotAxisCrossDir.Cross(slotAxisZ);
                                    if (!zoneAlongDir)
                                    {
                                        slotAxisCrossDir.IJK(slotAxisCrossDir.I * -1.0, slotAxisCrossDir.J * -1.0, slotAxisCrossDir.K * -1.0);
                                    }
                                }
                                movement.IJK(slotAxisCrossDir.I * y, slotAxisCrossDir.J * y, slotAxisCrossDir.K * y);
                                nomshift = adjMax;
                                howmuch = y;
                            }
                            else
                            {
                                slotAxisCrossDir = slotAxisZ.Cross(dbVec2);
                                if (slotAxisCrossDir.IsValid)
                                {
                                    slotAxisCrossDir = slotAxisCrossDir.Cross(slotAxisZ);
                                    if (!dbAlongDir)
                                    {
                                        slotAxisCrossDir.IJK(slotAxisCrossDir.I * -1.0, slotAxisCrossDir.J * -1.0, slotAxisCrossDir.K * -1.0);
                                    }
                                }
                                // On the distance side, trf is replaced by the distance origin's
                                // transform. Movement is totalWork along the projected distance
                                // direction, and nomshift is the signed midpoint offset.
                                trf = ComputeTransform(distanceBetween.OriginFeature, dbVec2, true);
                                movement.IJK(slotAxisCrossDir.I * totalWork, slotAxisCrossDir.J * totalWork, slotAxisCrossDir.K * totalWork);
                                nomshift = ajustment;
                                howmuch = totalWork;
                            }
                        }
                    }
                    else
                    {
                        // Non-planar composite zone with a distance-between. commit1 is the half
                        // tolerance. batchWork and t1bAdjustment come from locals initialised to
                        // zero, so both are zero.
                        double commit1 = ((double)compositePosition1.Tolerance + position1BonusAmount) / 2.0;
                        double gMin = 0.0;
                        double adjMin = 0, adjMax = 0;
                        GeoUnitVector slotAxisCrossDir = slotAxisZ.Cross(DistanceBetweenDirectionVector(distanceBetween));
                        GeoUnitVector nomDir = slotAxisZ.Cross(direction);
                        double batchWork = slotAxisCrossDir.Dot(nomDir) >= 0.0 ? gMin - adjMin : adjMin - adjMax;
                        double t1bAdjustment = ((gMin + adjMax) / 2.0 - adjMin);
                        // With commit1 non-negative and batchWork zero, the else side runs. It
                        // takes the distance origin's transform and writes a zero movement and
                        // zero nomshift.
                        if (commit1 < batchWork)
                        {
                            if (nomDir.IsValid)
                            {
                                nomDir = nomDir.Cross(slotAxisZ);
                                howmuch = commit1;
                                movement.IJK(nomDir.I * howmuch, nomDir.J * howmuch, nomDir.K * howmuch
                            );
                            }
                        }
                        else
                        {
                            nomDir = slotAxisZ.Cross(slotAxisCrossDir);
                            if (nomDir.IsValid)
                            {
                                nomDir = nomDir.Cross(slotAxisZ);
                            }
                            trf = ComputeTransform(distanceBetween.OriginFeature, slotAxisCrossDir, true);
                            movement.IJK(nomDir.I * batchWork, nomDir.J * batchWork, nomDir.K * batchWork
                        );
                            nomshift = t1bAdjustment;
                            howmuch = batchWork;
                        }
                    }
                }

                // fromPatterns lookup keyed on the composite's feature. It runs after every tol2
                // branch for a composite first control and can replace trf and zero datumShift.
                if (!isFrom)
                {
                    bool foundFrom = false;
                    int fromPatIdx = 0;
                    while (!foundFrom && fromPatIdx < fromPatterns.Count)
                    {
                        if (fromPatterns[fromPatIdx].Feature.Equals(compositePosition1.Feature))
                        {
                            foundFrom = true;
                            trf = fromPatterns[fromPatIdx].OriginTransform;
                            datumShift = 0.0;
                        }
                        fromPatIdx++;
                    }
                }
            }
            else if (tol1 is GdtDistanceBetween)
            {
                // A distance-between as the first control. Its direction vector is captured once
                // here and then reused, and later projected, by every tol2 branch below.
                GdtDistanceBetween distanceBetween1 = tol1 as GdtDistanceBetween;
                GeoUnitVector dbVec = DistanceBetweenDirectionVector(distanceBetween1);

                // Unlike the position cases, the base transform comes from the distance-between
                // origin feature along its direction. ComputeDistB then updates the width flag and
                // half-width.
                trf = ComputeTransform(distanceBetween1.OriginFeature, dbVec, true);
                ComputeDistB(theFeat, distanceBetween1, direction, ref canChangeSizeWidth, ref halfWidth);

                // Distance first, position second. The position's bonus is added to its tolerance,
                // and its zone, if planar, is combined with the distance direction.
                if (tol2 is GdtPosition)
                {
                    GdtPosition position2 = tol2 as GdtPosition;
                    double position2BonusAmountWidth = ComputeMcmBonus(theFeat, position2.Modifier, closedSlotNom.Width, isClosedSlot, innerFeature, false,
                                                         ref canChangeSizeWidth, ref halfWidth);
                    if (position2BonusAmountWidth != 0.0)
                    {
                        if (feature.SizeDimension != null)
                            additionalControls.Add(feature.SizeDimension);
                    }

                    double position2BonusAmountLength = ComputeMcmBonus(theFeat, position2.Modifier, closedSlotNom.Length, isClosedSlot, innerFeature, true,
                                                         ref canChangeSizeLength, ref halfLength);
                    if (position2BonusAmountLength != 0.0)
                    {
                        if (feature.SizeDimensionLength != null)
                            additionalControls.Add(feature.SizeDimensionLength);
                    }

                    double position2BonusAmount = (position2BonusAmountWidth < position2BonusAmountLength ? position2BonusAmountWidth : position2BonusAmountLength);

                    // Only a planar position zone is combined with the distance direction. Other
                    // zone types go to the else further down, which builds its amounts from
                    // locals.
                    if (position2.ZoneType == GdtPosition.GdtPositionZoneType.Planar)
                    {
                        GeoVector zoneVec2s = position2.GetResolvedPlanarZoneVector();
                        GeoUnitVector zoneVec2 = new GeoUnitVector(zoneVec2s.I, zoneVec2s.J, zoneVec2s.K);
                        if (dbVec.IsValid && zoneVec2.IsValid && Math.Abs(dbVec.Dot(zoneVec2)) < cos10)
                        {
                            GeoUnitVector qvec1 = slotAxisZ.Cross(direction);
                            dbVec = slotAxisZ.Cross(dbVec);
                            zoneVec2 = slotAxisZ.Cross(zoneVec2);
                            if (qvec1.IsValid && dbVec.IsValid && zoneVec2.IsValid)
                            {
                                qvec1 = qvec1.Cross(slotAxisZ);
                                dbVec = dbVec.Cross(slotAxisZ);
                                zoneVec2 = zoneVec2.Cross(slotAxisZ);
                                double distBetweenMin = 0.0;
                                double distBetweenMax = 0.0;
                                double distBetweenNom = 0.0;
                                // dbAlongDir chooses min − nom or nom − max for totalWork, as in
                                // the other distance cases. s is the position's signed half-width
                                // toward the shift direction.
                                bool dbAlongDir = dbVec.Dot(qvec1) >= 0.0;
                                double s = ((double)position2.Tolerance + position2BonusAmount) / 2.0 * (qvec1.Dot(zoneVec2) > 0.0 ? 1.0 : -1.0);
                                double adjMax = 0;
                                DistanceBetween(distanceBetween1, ref distBetweenNom, ref distBetweenMin, ref distBetweenMax, theFeat.Feature);
                                double totalWork = (dbAlongDir ? (distBetweenMin - distBetweenNom) : (distBetweenNom - distBetweenMax));
                                double ajustment = ((distBetweenMin + distBetweenMax) / 2.0 - distBetweenNom);
                                bool doFlip = (DistanceBetweenDirectionVector(distanceBetween1).Dot(dbVec) < 0.0);
                                // As elsewhere, the midpoint offset keeps its sign when doFlip
                                // equals a Minimum run, and is negated otherwise.
                                ajustment *= ((doFlip == (type == TaComputeType.Minimum)) ? 1.0 : -1.0);
                                // The position's datum transform is composed onto the distance
                                // origin's transform. ComputeTransform also writes datumShift and
                                // may add to additionalControls.
                                trf = trf.Multiply(ComputeTransform(position2, direction, slotAxisZ, null, ref datumShift, additionalControls, 
                                    _computation.Measurement.DoOrientations));

                                // The roles are swapped compared with the position-first corner.
                                // The distance direction is the fixed edge, and mvmt1CrossDir2Nom
                                // is the in-plane perpendicular to it along which the position
                                // band's half-width is taken up.
                                GeoUnitVector mvmt1CrossDir2Nom = dbVec.Cross(zoneVec2);
                                totalWork *= (qvec1.Dot(dbVec) > 0.0 ? 1.0 : -1.0);
                                mvmt1CrossDir2Nom = mvmt1CrossDir2Nom.Cross(dbVec);
                                s /= Math.Abs(mvmt1CrossDir2Nom.Dot(zoneVec2));
                                double mvmInAmt = totalWork / Math.Abs(mvmt1CrossDir2Nom.Dot(zoneVec2));
                                // u compares the converted deviation with the raw one and is
                                // clamped at zero. For perpendicular directions both match, so u
                                // is zero and s gets nothing extra.
                                double u = mvmInAmt * mvmInAmt - totalWork * totalWork;
                                if (u < 0.0)
                                {
                                    u = 0.0;
                                }
                                double uSqrt = Math.Sqrt(u);
                                s += uSqrt;
                                // ajustment gets the same orientation sign as totalWork. adjMax is
                                // zero, so tv1 below is just the signed midpoint offset along the
                                // distance direction.
                                ajustment *= (qvec1.Dot(dbVec) > 0.0 ? 1.0 : -1.0);
                                adjMax /= Math.Abs(mvmt1CrossDir2Nom.Dot(zoneVec2));
                                double otherMvmInAmt = ajustment / Math.Abs(mvmt1CrossDir2Nom.Dot(zoneVec2));
                                u = otherMvmInAmt * otherMvmInAmt - ajustment * ajustment;
                                if (u < 0.0)
                                {
                                    u = 0.0;
                                }
                                uSqrt = Math.Sqrt(u);
                                GeoVector tv1 = new GeoVector(dbVec.I * ajustment + mvmt1CrossDir2Nom.I * adjMax, dbVec.J * ajustment + mvmt1CrossDir2Nom.J * adjMax, dbVec.K * ajustment + mvmt1CrossDir2Nom.K * adjMax);
                                // nomshift is the midpoint offset's size along the shift
                                // direction. It is added to s before s takes its final sign toward
                                // the shift.
                                nomshift = Math.Abs(tv1.Dot(new GeoVector(qvec1.I, qvec1.J, qvec1.K)));
                                s += nomshift + uSqrt;
                                s *= (qvec1.Dot(mvmt1CrossDir2Nom) > 0.0 ? 1.0 : -1.0);
                                // Movement is the signed deviation along the distance direction
                                // plus s along the perpendicular. howmuch is its size along the
                                // shift direction.
                                movement.IJK(dbVec.I * totalWork + mvmt1CrossDir2Nom.I * s, dbVec.J * totalWork + mvmt1CrossDir2Nom.J * s, dbVec.K * totalWork + mvmt1CrossDir2Nom.K * s);
                                howmuch = Math.Abs(movement.Dot(new GeoVector(qvec1.I, qvec1.J, qvec1.K)));
                            }
                        }
                        else
                        {
                            // Near-parallel or unusable directions. The smaller of the distance
                            // deviation and the position's signed half-width decides which control
                            // fixes the shift.
                            dbVec = slotAxisZ.Cross(dbVec);
                            zoneVec2 = slotAxisZ.Cross(zoneVec2);
                            GeoUnitVector qvec1 = slotAxisZ.Cross(direction);
                            qvec1 = qvec1.Cross(slotAxisZ);

                            double distBetweenMin = 0.0;
                            double distBetweenMax = 0.0;
                            double distBetweenNom = 0.0;
                            bool zoneAlongDir = zoneVec2.Dot(qvec1) >= 0.0;
                            double sdom0 = ((double)position2.Tolerance + position2BonusAmount) / 2.0 * (qvec1.Dot(zoneVec2) > 0.0 ? 1.0 : -1.0);
                            double adjMax = 0;
                            DistanceBetween(distanceBetween1, ref distBetweenNom, ref distBetweenMin, ref distBetweenMax, theFeat.Feature);
                            bool xfer = dbVec.Dot(qvec1) >= 0.0;
                            double totalWork = (xfer ? (distBetweenMin - distBetweenNom) : (distBetweenNom - distBetweenMax));
                            double ajustment = ((distBetweenMin + distBetweenMax) / 2.0 - distBetweenNom);

                            // The distance side wins when its deviation is below the position
                            // half-width. Example: −0.1 against 0.1 picks the distance side, with
                            // movement −0.1 along the projected distance direction and nomshift
                            // the midpoint offset.
                            if (totalWork < sdom0)
                            {
                                qvec1 = slotAxisZ.Cross(dbVec);
                                if (qvec1.IsValid)
                                {
                                    qvec1 = qvec1.Cross(slotAxisZ);
                                    if (!xfer)
                                    {
                                        qvec1.IJK(qvec1.I * -1.0, qvec1.J * -1.0, qvec1.K * -1.0
                                        );
                                    }
                                }
                                movement.IJK(qvec1.I * totalWork, qvec1.J * totalWork, qvec1.K * totalWork
                                );
                                nomshift = ajustment;
                                howmuch = totalWork;
                            }
                            else
                            {
                                qvec1 = slotAxisZ.Cross(zoneVec2);
                                if (qvec1.IsValid)
                                {
                                    qvec1 = qvec1.Cross(slotAxisZ);
                                    if (!zoneAlongDir)
                                    {
                                        double negVal = qvec1.I * -1.0;
                                        qvec1.IJK(negVal, qvec1.J * -1.0, qvec1.K * -1.0);
                                    }
                                }
                                // On the position side the transform is recomputed from the
                                // distance origin. Movement is the position half-width along its
                                // projected normal, and nomshift is adjMax, which is zero.
                                trf = ComputeTransform(distanceBetween1.OriginFeature, dbVec, true);
                                movement.IJK(qvec1.I * sdom0, qvec1.J * sdom0, qvec1.K * sdom0);
                                nomshift = adjMax;
                                howmuch = sdom0;
                            }
                        }
                        // Lookup keyed on the second control's feature, because here the position
                        // is the second control. It runs only in this planar branch and in the
                        // non-planar branch below.
                        if (!isFrom)
                        {
                            bool foundFrom = false;
                            int fromPatIdx = 0;
                            while (!foundFrom && fromPatIdx < fromPatterns.Count)
                            {
                                if (fromPatterns[fromPatIdx].Feature.Equals(position2.Feature))
                                {
                                    foundFrom = true;
                                    trf = fromPatterns[fromPatIdx].OriginTransform;
                                    datumShift = 0.0;
                                }
                                fromPatIdx++;
                            }
                        }
                    }
                    else
                    {
                        // Non-planar position with a distance-between first. g and g1Adjustment
                        // come from zero locals, so both are zero. With a positive half tolerance,
                        // the first branch then runs.
                        double halfTol = (position2.Tolerance + position2BonusAmount) / 2.0;
                        double gMin = 0.0;
                        double adjMax = 0.0, adjMin = 0.0;
                        dbVec = slotAxisZ.Cross(dbVec);
                        GeoUnitVector tlv3 = slotAxisZ.Cross(direction);
                        double g = dbVec.Dot(tlv3) >= 0.0 ? gMin - adjMin : adjMin - adjMax;
                        double g1Adjustment = (gMin + adjMax) / 2.0 - adjMin;

                        // When g is below the half tolerance, movement and howmuch take g along
                        // the projected shift direction. Otherwise the distance origin's transform
                        // is used with the same g.
                        if (g < halfTol)
                        {
                            if (tlv3.IsValid)
                            {
                                tlv3 = tlv3.Cross(slotAxisZ);
                                howmuch = g;
                                movement.IJK(tlv3.I * howmuch, tlv3.J * howmuch, tlv3.K * howmuch
                            );
                            }
                        }
                        else
                        {
                            tlv3 = slotAxisZ.Cross(dbVec);
                            if (tlv3.IsValid)
                            {
                                tlv3 = tlv3.Cross(slotAxisZ);
                            }
                            trf = ComputeTransform(distanceBetween1.OriginFeature, dbVec, true);
                            movement.IJK(tlv3.I * g, tlv3.J * g, tlv3.K * g
                        );
                            nomshift = g1Adjustment;
                            howmuch = g;
                        }
                        if (!isFrom)
                        {
                            bool foundFrom = false;
                            int fromPatIdx = 0;
                            while (!foundFrom && fromPatIdx < fromPatterns.Count)
                            {
                                if (fromPatterns[fromPatIdx].Feature.Equals(position2.Feature))
                                {
                                    foundFrom = true;
                                    trf = fromPatterns[fromPatIdx].OriginTransform;
                                    datumShift = 0.0;
                                }
                                fromPatIdx++;
                            }
                        }
                    }
                }
                else if (tol2 is GdtCompositePosition)
                {
                    // Distance first, composite second. This mirrors the distance-position branch,
                    // with the composite's bonus and its zone vector from GetPlanarZoneVector.
                    GdtCompositePosition compositePosition2 = tol2 as GdtCompositePosition;
                    double position2BonusAmountWidth = ComputeMcmBonus(theFeat, compositePosition2.Modifier, closedSlotNom.Width, isClosedSlot, innerFeature, false,
                                                                       ref canChangeSizeWidth, ref halfWidth);
                    if (position2BonusAmountWidth != 0.0)
                    {
                        if (feature.SizeDimension != null)
                            additionalControls.Add(feature.SizeDimension);
                    }

                    double position2BonusAmountLength = ComputeMcmBonus(theFeat, compositePosition2.Modifier, closedSlotNom.Length, isClosedSlot, innerFeature, true,
                                                                       ref canChangeSizeLength, ref halfLength);
                    if (position2BonusAmountLength != 0.0)
                    {
                        if (feature.SizeDimensionLength != null)
                            additionalControls.Add(feature.SizeDimensionLength);
                    }

                    double position2BonusAmount = (position2BonusAmountWidth < position2BonusAmountLength ? position2BonusAmountWidth : position2BonusAmountLength);

                    if (compositePosition2.ZoneType == GdtPosition.GdtPositionZoneType.Planar)
                    {
                        GeoVector zoneVec2s = compositePosition2.GetPlanarZoneVector();
                        GeoUnitVector zoneVec2 = new GeoUnitVector(zoneVec2s.I, zoneVec2s.J, zoneVec2s.K);
                        if (dbVec.IsValid && zoneVec2.IsValid && Math.Abs(dbVec.Dot(zoneVec2)) < cos10)
                        {
                            GeoUnitVector slotAxisCrossDir = slotAxisZ.Cross(direction);
                            dbVec = slotAxisZ.Cross(dbVec);
                            zoneVec2 = slotAxisZ.Cross(zoneVec2);
                            if (slotAxisCrossDir.IsValid && dbVec.IsValid && zoneVec2.IsValid)
                            {
                                slotAxisCrossDir = slotAxisCrossDir.Cross(slotAxisZ);
                                dbVec = dbVec.Cross(slotAxisZ);
                                zoneVec2 = zoneVec2.Cross(slotAxisZ);
                                double distBetweenMin = 0.0;
                                double distBetweenMax = 0.0;
                                double distBetweenNom = 0.0;
                                bool dbAlongDir = dbVec.Dot(slotAxisCrossDir) >= 0.0;
                                double zeroTol = ((double)compositePosition2.Tolerance + position2BonusAmount) / 2.0 * (slotAxisCrossDir.Dot(zoneVec2) > 0.0 ? 1.0 : -1.0);
                                double adjMax = 0;
                                DistanceBetween(distanceBetween1, ref distBetweenNom, ref distBetweenMin, ref distBetweenMax, theFeat.Feature);
                                double totalWork = (dbAlongDir ? (distBetweenMin - distBetweenNom) : (distBetweenNom - distBetweenMax));
                                double ajustment = ((distBetweenMin + distBetweenMax) / 2.0 - distBetweenNom);
                                // The composite's datum transform is composed onto the distance
                                // origin's transform and writes datumShift. Then the corner is
                                // built with the distance direction as the fixed edge.
                                trf = trf.Multiply(ComputeTransform(compositePosition2, direction, slotAxisZ, null, ref datumShift, additionalControls, 
                                    _computation.Measurement.DoOrientations));

                                GeoUnitVector totalWorkCrossPerp = dbVec.Cross(zoneVec2);
                                totalWork *= (slotAxisCrossDir.Dot(dbVec) > 0.0 ? 1.0 : -1.0);
                                totalWorkCrossPerp = totalWorkCrossPerp.Cross(dbVec);
                                // zeroTol is the composite's signed half-width, converted to
                                // travel along totalWorkCrossPerp. The root of the clamped b is
                                // then added, followed by nomshift.
                                zeroTol /= Math.Abs(totalWorkCrossPerp.Dot(zoneVec2));
                                double mvmtInAmt = totalWork / Math.Abs(totalWorkCrossPerp.Dot(zoneVec2));
                                double b = mvmtInAmt * mvmtInAmt - totalWork * totalWork;
                                if (b < 0.0) b = 0.0;
                                double sqrtB = Math.Sqrt(b);
                                zeroTol += sqrtB;
                                ajustment *= (slotAxisCrossDir.Dot(dbVec) > 0.0 ? 1.0 : -1.0);
                                adjMax /= Math.Abs(totalWorkCrossPerp.Dot(zoneVec2));
                                double ajustmentMvmtAmt = ajustment / Math.Abs(totalWorkCrossPerp.Dot(zoneVec2));
                                b = ajustmentMvmtAmt * ajustmentMvmtAmt - ajustment * ajustment;
                                if (b < 0.0) b = 0;
                                sqrtB = Math.Sqrt(b);
                                GeoVector tv1 = new GeoVector(dbVec.I * ajustment + totalWorkCrossPerp.I * adjMax,
                                                           dbVec.J * ajustment + totalWorkCrossPerp.J * adjMax,
                                                           dbVec.K * ajustment + totalWorkCrossPerp.K * adjMax);
                                nomshift = Math.Abs(tv1.Dot(new GeoVector(slotAxisCrossDir.I, slotAxisCrossDir.J, slotAxisCrossDir.K)));
                                // adjMax is zero, so tv1 is the signed midpoint offset along the
                                // distance direction. Its projection, nomshift, and the second
                                // root are added before zeroTol takes its sign toward the shift.
                                zeroTol += nomshift + sqrtB;
                                zeroTol *= (slotAxisCrossDir.Dot(totalWorkCrossPerp) > 0.0 ? 1.0 : -1.0);
                                movement.IJK(dbVec.I * totalWork + totalWorkCrossPerp.I * zeroTol,
                                         dbVec.J * totalWork + totalWorkCrossPerp.J * zeroTol,
                                         dbVec.K * totalWork + totalWorkCrossPerp.K * zeroTol);
                                howmuch = Math.Abs(movement.Dot(new GeoVector(slotAxisCrossDir.I, slotAxisCrossDir.J, slotAxisCrossDir.K)));
                            }
                        }
                        else
                        {
                            dbVec = slotAxisZ.Cross(dbVec);
                            zoneVec2 = slotAxisZ.Cross(zoneVec2);
                            GeoUnitVector slotAxisCrossDir = slotAxisZ.Cross(direction);
                            slotAxisCrossDir = slotAxisCrossDir.Cross(slotAxisZ);
                            double distBetweenMin = 0.0;
                            double distBetweenMax = 0.0;
                            double distBetweenNom = 0.0;
                            bool zoneAlongDir = zoneVec2.Dot(slotAxisCrossDir) >= 0.0;
                            double y = ((double)compositePosition2.Tolerance + position2BonusAmount) / 2.0 * (slotAxisCrossDir.Dot(zoneVec2) > 0.0 ? 1.0 : -1.0);
                            double adjMax = 0;
                            DistanceBetween(distanceBetween1, ref distBetweenNom, ref distBetweenMin, ref distBetweenMax, theFeat.Feature);
                            bool dbAlongDir = dbVec.Dot(slotAxisCrossDir) >= 0.0;
                            double totalWork = (dbAlongDir ? (distBetweenMin - distBetweenNom) : (distBetweenNom - distBetweenMax));
                            double ajustment = ((distBetweenMin + distBetweenMax) / 2.0 - distBetweenNom);
                            // Near-parallel distance and composite directions: the smaller of the
                            // deviation and the composite's signed half-width picks the control
                            // and the direction of the shift.
                            if (totalWork < y)
                            {
                                slotAxisCrossDir = slotAxisZ.Cross(dbVec);
                                if (slotAxisCrossDir.IsValid)
                                {
                                    slotAxisCrossDir = slotAxisCrossDir.Cross(slotAxisZ);
                                    if (!dbAlongDir)
                                    {
                                        slotAxisCrossDir.IJK(slotAxisCrossDir.I * -1.0, slotAxisCrossDir.J * -1.0, slotAxisCrossDir.K * -1.0);
                                    }
                                }
                                movement.IJK(slotAxisCrossDir.I * totalWork, slotAxisCrossDir.J * totalWork, slotAxisCrossDir.K * totalWork);
                                nomshift = ajustment;
                                howmuch = totalWork;
                            }
                            else
                            {
                                slotAxisCrossDir = slotAxisZ.Cross(zoneVec2);
                                if (slotAxisCrossDir.IsValid)
                                {
                                    slotAxisCrossDir = slotAxisCrossDir.Cross(slotAxisZ);
                                    if (!zoneAlongDir)
                                    {
                                        slotAxisCrossDir.IJK(slotAxisCrossDir.I * -1.0, slotAxisCrossDir.J * -1.0, slotAxisCrossDir.K * -1.0);
                                    }
                                }
                                // On the composite side trf is recomputed from the distance
                                // origin. nomshift is adjMax, which is zero, and howmuch is the
                                // composite's signed half-width.
                                trf = ComputeTransform(distanceBetween1.OriginFeature, dbVec, true);
                                movement.IJK(slotAxisCrossDir.I * y, slotAxisCrossDir.J * y, slotAxisCrossDir.K * y
                            );
                                nomshift = adjMax;
                                howmuch = y;
                            }
                        }
                        // fromPatterns lookup keyed on the composite's feature, because the
                        // composite is the second control here.
                        if (!isFrom)
                        {
                            bool foundFrom = false;
                            int fromPatIdx = 0;
                            while (!foundFrom && fromPatIdx < fromPatterns.Count)
                            {
                                if (fromPatterns[fromPatIdx].Feature.Equals(compositePosition2.Feature))
                                {
                                    foundFrom = true;
                                    trf = fromPatterns[fromPatIdx].OriginTransform;
                                    datumShift = 0.0;
                                }
                                fromPatIdx++;
                            }
                        }
                    }
                    else
                    {
                        // Non-planar composite with a distance first. g and g1Adjustment are zero
                        // from their locals, and g is compared with the composite half tolerance
                        // as in the position version above.
                        double halfTol = (compositePosition2.Tolerance + position2BonusAmount) / 2.0;
                        double gMin = 0.0;
                        double adjMax = 0.0, adjMin = 0.0;
                        dbVec = slotAxisZ.Cross(dbVec);
                        GeoUnitVector tlv3 = slotAxisZ.Cross(direction);
                        double g = dbVec.Dot(tlv3) >= 0.0 ? gMin - adjMin : adjMin - adjMax;
                        double g1Adjustment = (gMin + adjMax) / 2.0 - adjMin;

                        if (g < halfTol)
                        {
                            if (tlv3.IsValid)
                            {
                                tlv3 = tlv3.Cross(slotAxisZ);
                                howmuch = g;
                                movement.IJK(tlv3.I * howmuch, tlv3.J * howmuch, tlv3.K * howmuch
                            );
                            }
                        }
                        else
                        {
                            tlv3 = slotAxisZ.Cross(dbVec);
                            if (tlv3.IsValid)
                            {
                                tlv3 = tlv3.Cross(slotAxisZ);
                            }
                            trf = ComputeTransform(distanceBetween1.OriginFeature, dbVec, true);
                            movement.IJK(tlv3.I * g, tlv3.J * g, tlv3.K * g
                        );
                            nomshift = g1Adjustment;
                            howmuch = g;
                        }
                        if (!isFrom)
                        {
                            bool foundFrom = false;
                            int fromPatIdx = 0;
                            while (!foundFrom && fromPatIdx < fromPatterns.Count)
                            {
                                if (fromPatterns[fromPatIdx].Feature.Equals(compositePosition2.Feature))
                                {
                                    foundFrom = true;
                                    trf = fromPatterns[fromPatIdx].OriginTransform;
                                    datumShift = 0.0;
                                }
                                fromPatIdx++;
                            }
                        }
                    }
                }
                else if (tol2 is GdtDistanceBetween)
                {
                    // Two distance-betweens. ComputeDistB runs for the second one as well,
                    // updating the width outputs again. Its direction is then tested against the
                    // first with the cos10 check.
                    GdtDistanceBetween distanceBetween2 = tol2 as GdtDistanceBetween;
                    ComputeDistB(theFeat, distanceBetween2, direction, ref canChangeSizeWidth, ref halfWidth);
                    GeoUnitVector dbVec2 = DistanceBetweenDirectionVector(distanceBetween2);
                    if (dbVec.IsValid && dbVec2.IsValid && Math.Abs(dbVec.Dot(dbVec2)) < cos10)
                    {
                        GeoUnitVector qvec1 = slotAxisZ.Cross(direction);
                        dbVec = slotAxisZ.Cross(dbVec);
                        dbVec2 = slotAxisZ.Cross(dbVec2);
                        if (qvec1.IsValid && dbVec.IsValid && dbVec2.IsValid)
                        {
                            qvec1 = qvec1.Cross(slotAxisZ);
                            dbVec = dbVec.Cross(slotAxisZ);
                            dbVec2 = dbVec2.Cross(slotAxisZ);
                            double distBetweenMin = 0.0;
                            double distBetweenMax = 0.0;
                            double distBetweenNom = 0.0;
                            // The first distance's nominal, minimum and maximum fill the shared
                            // locals. totalWork and ajustment are taken from them before the
                            // second call overwrites the same variables.
                            DistanceBetween(distanceBetween1, ref distBetweenNom, ref distBetweenMin, ref distBetweenMax, theFeat.Feature);
                            double totalWork = (dbVec.Dot(qvec1) >= 0 ? (distBetweenMin - distBetweenNom) : (distBetweenNom - distBetweenMax));
                            double ajustment = ((distBetweenMin + distBetweenMax) / 2.0 - distBetweenNom);
                            bool doFlip = (DistanceBetweenDirectionVector(distanceBetween1).Dot(dbVec) < 0.0);
                            ajustment *= ((doFlip == (type == TaComputeType.Minimum)) ? 1.0 : -1.0);
                            // trf is first replaced by the first distance's origin transform, and
                            // then the second distance's origin transform is composed onto it.
                            trf = ComputeTransform(distanceBetween1.OriginFeature, dbVec, true);
                            // The locals are reused for the second distance. final and unknown1
                            // are its deviation and its signed midpoint offset, with the
                            // Minimum/doFlip sign rule applied to the second direction.
                            DistanceBetween(distanceBetween2, ref distBetweenNom, ref distBetweenMin, ref distBetweenMax, theFeat.Feature);
                            double final = (dbVec2.Dot(qvec1) >= 0 ? (distBetweenMin - distBetweenNom) : (distBetweenNom - distBetweenMax));
                            double unknown1 = ((distBetweenMin + distBetweenMax) / 2.0 - distBetweenNom);
                            doFlip = (DistanceBetweenDirectionVector(distanceBetween2).Dot(dbVec2) < 0.0);
                            unknown1 *= ((doFlip == (type == TaComputeType.Minimum)) ? 1.0 : -1.0);
                            trf = trf.Multiply(ComputeTransform(distanceBetween2.OriginFeature, dbVec2, true));

                            // mvmt2Perpish lies in the plane, perpendicular to the first distance
                            // direction. final, the second deviation converted to travel along it,
                            // forms the second leg of the corner.
                            GeoUnitVector mvmt2Perpish = dbVec.Cross(dbVec2);
                            totalWork *= (qvec1.Dot(dbVec) > 0.0 ? 1.0 : -1.0);
                            mvmt2Perpish = mvmt2Perpish.Cross(dbVec);
                            final /= Math.Abs(mvmt2Perpish.Dot(dbVec2));
                            double workRatio = totalWork / Math.Abs(mvmt2Perpish.Dot(dbVec2));
                            double u = workRatio * workRatio - totalWork * totalWork;
                            if (u < 0.0)
                            {
                                u = 0.0;
                            }
                            double uSqrt = Math.Sqrt(u);
                            final += uSqrt;
                            ajustment *= (qvec1.Dot(dbVec) > 0.0 ? 1.0 : -1.0);
                            unknown1 /= Math.Abs(mvmt2Perpish.Dot(dbVec2));
                            double ajustmentRatio = ajustment / Math.Abs(mvmt2Perpish.Dot(dbVec2));
                            u = ajustmentRatio * ajustmentRatio - ajustment * ajustment;
                            if (u < 0.0)
                            {
                                u = 0.0;
                            }
                            uSqrt = Math.Sqrt(u);
                            // tv1 combines the first midpoint offset along dbVec with the second,
                            // divided, along the perpendicular. Its size along the shift direction
                            // becomes nomshift and is added to final.
                            GeoVector tv1 = new GeoVector(dbVec.I * ajustment + mvmt2Perpish.I * unknown1,
                                                       dbVec.J * ajustment + mvmt2Perpish.J * unknown1,
                                                       dbVec.K * ajustment + mvmt2Perpish.K * unknown1);

                            nomshift = Math.Abs(tv1.Dot(new GeoVector(qvec1.I, qvec1.J, qvec1.K)));
                            final += nomshift + uSqrt;
                            final *= (qvec1.Dot(mvmt2Perpish) > 0.0 ? 1.0 : -1.0);
                            movement.IJK(dbVec.I * totalWork + mvmt2Perpish.I * final,
                                     dbVec.J * totalWork + mvmt2Perpish.J * final,
                                     dbVec.K * totalWork + mvmt2Perpish.K * final);
                            // howmuch is the size of the corner's component along the projected
                            // shift direction. Movement carries the signed first deviation and the
                            // signed second leg.
                            howmuch = Math.Abs(movement.Dot(new GeoVector(qvec1.I, qvec1.J, qvec1.K)));
                        }
                    }
                    else
                    {
                        // Near-parallel distance directions. Both deviations and both signed
                        // midpoint offsets are computed, and the smaller deviation picks which
                        // distance fixes the shift.
                        GeoUnitVector qvec1In2Perp = slotAxisZ.Cross(direction);
                        qvec1In2Perp = qvec1In2Perp.Cross(slotAxisZ);
                        double distBetweenMin = 0.0;
                        double distBetweenMax = 0.0;
                        double distBetweenNom = 0.0;
                        DistanceBetween(distanceBetween1, ref distBetweenNom, ref distBetweenMin, ref distBetweenMax, theFeat.Feature);
                        bool inFeat = dbVec.Dot(qvec1In2Perp) >= 0.0;
                        double totalWork = (inFeat ? (distBetweenMin - distBetweenNom) : (distBetweenNom - distBetweenMax));
                        double ajustment = ((distBetweenMin + distBetweenMax) / 2.0 - distBetweenNom);
                        bool doFlip = (DistanceBetweenDirectionVector(distanceBetween1).Dot(dbVec) < 0.0);
                        ajustment *= ((doFlip == (type == TaComputeType.Minimum)) ? 1.0 : -1.0);
                        // The second call overwrites nominal, minimum and maximum. The first
                        // distance's values survive only in totalWork and ajustment.
                        DistanceBetween(distanceBetween2, ref distBetweenNom, ref distBetweenMin, ref distBetweenMax, theFeat.Feature);
                        bool tob2 = dbVec2.Dot(qvec1In2Perp) >= 0.0;
                        double final = (tob2 ? (distBetweenMin - distBetweenNom) : (distBetweenNom - distBetweenMax));
                        double unknown1 = ((distBetweenMin + distBetweenMax) / 2.0 - distBetweenNom);
                        doFlip = (DistanceBetweenDirectionVector(distanceBetween2).Dot(dbVec2) < 0.0);
                        unknown1 *= ((doFlip == (type == TaComputeType.Minimum)) ? 1.0 : -1.0);

                        // If the first deviation is smaller, its origin transform, direction and
                        // midpoint offset are used. For example, −0.2 against −0.1 picks the first
                        // distance.
                        if (totalWork < final)
                        {
                            qvec1In2Perp = slotAxisZ.Cross(dbVec);
                            if (qvec1In2Perp.IsValid)
                            {
                                qvec1In2Perp = qvec1In2Perp.Cross(slotAxisZ);
                                if (!inFeat)
                                {
                                    qvec1In2Perp.IJK(qvec1In2Perp.I * -1.0, qvec1In2Perp.J * -1.0, qvec1In2Perp.K * -1.0);
                                }
                            }
                            trf = ComputeTransform(distanceBetween1.OriginFeature, dbVec, true);
                            movement.IJK(qvec1In2Perp.I * totalWork, qvec1In2Perp.J * totalWork, qvec1In2Perp.K * totalWork
                        );
                            nomshift = ajustment;
                            howmuch = totalWork;
                        }
                        else
                        {
                            qvec1In2Perp = slotAxisZ.Cross(dbVec2);
                            if (qvec1In2Perp.IsValid)
                            {
                                qvec1In2Perp = qvec1In2Perp.Cross(slotAxisZ);
                                if (!tob2)
                                {
                                    qvec1In2Perp.IJK(qvec1In2Perp.I * -1.0, qvec1In2Perp.J * -1.0, qvec1In2Perp.K * -1.0
                                );
                                }
                            }
                            // Otherwise the second distance supplies the transform, the direction
                            // (flipped toward the shift when tob2 is false) and its signed
                            // midpoint offset as nomshift.
                            trf = ComputeTransform(distanceBetween2.OriginFeature, dbVec2, true);

                            movement.IJK(qvec1In2Perp.I * final, qvec1In2Perp.J * final, qvec1In2Perp.K * final
                        );
                            nomshift = unknown1;
                            howmuch = final;
                        }
                    }
                }
            }
        }
    }
}
