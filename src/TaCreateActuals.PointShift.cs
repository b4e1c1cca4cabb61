/*
 * Works out how far a feature's point may shift under stacked location controls, given as a
 * movement vector, its absolute reach along direction (howmuch), a nominal offset (nomshift) and a
 * transform (trf). tol1 picks the outer branch, tol2 the control it is paired with, and tol3 an
 * optional third distance-between. Equal cylindrical or box zones keep the smaller half-zone,
 * crossing planar zones combine through a cross-product axis and a Pythagoras step, and parallel
 * mixes let the smaller value decide. Unless isFrom is set, a fromPatterns match swaps trf, zeroes
 * datumShift and may move composites to their lower tier.
 */
using System;

using PrizMetrik.Geometry;
using PrizMetrik.GdtAnalysis;
using PrizMetrik.GdtAnalysisSupport;

namespace SolidWorks.ToleranceAnalysisMinMax
{
    public partial class TaCreateActuals
    {
        /// <summary>
        /// tol1 selects the outer branch by type and tol2 the inner one; tol3 is read only when
        /// tol1 and tol2 are both distance-between controls. nominal, canMCM and isInner go
        /// straight to ComputeMcmBonus. canChangeSize and radius are threaded by ref through every
        /// ComputeMcmBonus and ComputeDistB call, so each call sees what the one before it left.
        /// type matters only in the sign given to distance-between mid offsets. movement is never
        /// reassigned, only written through IJK, so the caller's instance carries the result out.
        /// </summary>
        private void PointShift(TaComputeType type, GdtVerifiedFeature theFeat, GdtAnnotation tol1, GdtAnnotation tol2,
                        GdtAnnotation tol3, double nominal, bool canMCM, bool isInner, GeoUnitVector direction, ref double howmuch,
                        ref double nomshift, ref GeoTransform trf, GeoVector movement, ref double datumShift, TaAssemblyFeature feature, ref bool canChangeSize, ref double radius, GdtAnnotationCollection additionalControls)
        {
            // howmuch and nomshift start at zero so paths that never set them report no shift.
            // Such paths include a tol1 of none of the three handled types (null included), zone
            // types that differ between tol1 and tol2, and a tol2 that matches no inner branch.
            // trf, movement and datumShift are not reset here, so those paths leave them as passed
            // in or as ComputeTransform set them.
            howmuch = 0.0;
            nomshift = 0.0;

            //gather subfeature limits
            ComputeFeatureLimits(theFeat, nominal, false, feature);

            GeoPoint distBetweenOrigin = new GeoPoint();
            GeoUnitVector distBetweenDir = new GeoUnitVector();
            // DistanceBetweenOriginData is asked for the actual geometry and handed the two fresh
            // objects; the origin type it returns decides whether the point is kept.
            GdtFeature.GdtDistanceBetweenOriginType brObt = theFeat.Feature.DistanceBetweenOriginData(GdtActualNominal.Actual, distBetweenOrigin, distBetweenDir);
            // Only an OriginatesOnFeatEoc origin keeps its point. Any other type nulls it, and
            // every later ComputeTransform call for a distance-between origin then receives null
            // instead of a point.
            if (brObt != GdtFeature.GdtDistanceBetweenOriginType.OriginatesOnFeatEoc)
                distBetweenOrigin = null;

            //First, primary control
            if (tol1 is GdtPosition)
            {
                // Type tests run in the order GdtPosition, GdtCompositePosition,
                // GdtDistanceBetween, so an annotation that passes more than one test takes the
                // first branch it matches. The same order holds for tol2 inside each outer branch.
                GdtPosition posTol = tol1 as GdtPosition;
                // trf starts as the position control's transform for direction. ComputeTransform
                // also receives datumShift by ref and the additionalControls collection, so either
                // may change before any zone arithmetic runs.
                trf = ComputeTransform(posTol, direction, null, null, ref datumShift, additionalControls, _computation.Measurement.DoOrientations);
                //MCM bonus
                double bonus = ComputeMcmBonus(theFeat, posTol.Modifier, nominal, canMCM, isInner, false, ref canChangeSize, ref radius);
                // A nonzero bonus makes the feature's size part of the result, so its size
                // dimension joins additionalControls. Nothing checks for an entry already present,
                // so one call can add the same dimension once for each nonzero bonus. A feature
                // with no size dimension keeps the bonus but adds nothing.
                if (bonus != 0.0 && feature.SizeDimension != null)
                    additionalControls.Add(feature.SizeDimension);
                if (tol2 is GdtPosition)
                {
                    GdtPosition firstTol = tol2 as GdtPosition;
                    // tol2's bonus uses its own modifier with the same nominal, canMCM and
                    // isInner, after the first call has already had its chance to change
                    // canChangeSize and radius.
                    double firstBonus = ComputeMcmBonus(theFeat, firstTol.Modifier, nominal, canMCM, isInner, false, ref canChangeSize, ref radius);
                    if (firstBonus != 0.0 && feature.SizeDimension != null)
                        additionalControls.Add(feature.SizeDimension);
                    // Both zones must be cylindrical. The combined radius is half of the smaller
                    // tolerance-plus-bonus sum, and the shift is taken straight along direction.
                    if (posTol.ZoneType == firstTol.ZoneType && posTol.ZoneType == GdtPosition.GdtPositionZoneType.CylindricalZone)
                    {
                        //The smallest of both is the tolerance zone diameter
                        howmuch = (firstTol.Tolerance + firstBonus) / 2;
                        // Example: posTol 0.2 with bonus 0.05 gives 0.25, and firstTol 0.1 with no
                        // bonus gives 0.1. Because 0.25 is not smaller, howmuch stays at 0.1 / 2 =
                        // 0.05, the radius of the tighter cylinder. On equal sums the first
                        // assignment stands, which is the same value.
                        if (posTol.Tolerance + bonus < firstTol.Tolerance + firstBonus) howmuch = (posTol.Tolerance + bonus) / 2;
                        GeoUnitVector useDir = direction;
                        // With an invalid direction, movement keeps its incoming value while
                        // howmuch still reports the radius.
                        if (useDir.IsValid)
                        {
                            movement.IJK(useDir.I * howmuch, useDir.J * howmuch, useDir.K * howmuch);
                        }
                        // The fromPatterns lookup runs only when the isFrom field is false. The
                        // loop condition stops at the first entry whose Feature equals
                        // posTol.Feature, so with several matching entries the earliest one
                        // supplies the transform.
                        if (!isFrom)
                        {
                            //We need to check if the Primary Ref feature's Pattern is a From, then we don't get Actuals
                            bool foundInFrom = false;
                            int k = 0;
                            while (!foundInFrom && k < fromPatterns.Count)
                            {
                                if (fromPatterns[k].Feature.Equals(posTol.Feature))
                                {
                                    foundInFrom = true;
                                    // A match discards the ComputeTransform result in favour of
                                    // the pattern's OriginTransform and zeroes datumShift, but
                                    // keeps the howmuch and movement just computed.
                                    trf = fromPatterns[k].OriginTransform;
                                    datumShift = 0.0;
                                }
                                k++;
                            }
                            // No code follows the branch chain, so this return ends the call just
                            // as falling through would. It only matters if statements are added
                            // after the branches.
                            if (foundInFrom) return;
                        }
                    }
                    //2 d planar zones
                    else if (posTol.ZoneType == firstTol.ZoneType && posTol.ZoneType == GdtPosition.GdtPositionZoneType.PlanarSquareZone)
                    {
                        // Each zone's orientation comes from GetResolvedPlanarZoneVector and is
                        // wrapped as a unit vector. IsValid is tested next, so an invalid vector
                        // sends the pair to the else branch further down.
                        GeoVector vec1 = posTol.GetResolvedPlanarZoneVector();
                        GeoVector vec2 = firstTol.GetResolvedPlanarZoneVector();
                        GeoUnitVector dir1 = new GeoUnitVector(vec1.I, vec1.J, vec1.K);
                        GeoUnitVector dir2 = new GeoUnitVector(vec2.I, vec2.J, vec2.K);
                        //There is a usable direction, if the zone vectors are not on the same orientation
                        if (dir1.IsValid && dir2.IsValid && Math.Abs(dir1.Dot(dir2)) < cos10)
                        {
                            // When the two slabs cross, the point can reach a corner of their
                            // overlap. The shift is therefore built from a part along dir1 and a
                            // part along an axis at right angles to dir1 in the plane of dir1 and
                            // dir2.
                            GeoUnitVector useDir = direction;
                            double hlf = (posTol.Tolerance + bonus) / 2.0;
                            // hlf1 is the first zone's half-width, signed toward direction along
                            // dir1; a dot of exactly zero counts as the negative side.
                            double hlf1 = hlf * (useDir.Dot(dir1) > 0 ? 1 : -1);
                            GeoUnitVector normalToZone = dir1.Cross(dir2);
                            // (dir1 × dir2) × dir1 expands to dir2 minus its dir1 component, so
                            // normalToZone lies in the dir1–dir2 plane at right angles to dir1.
                            // Once normalized as a unit vector, its dot with dir2 is the sine of
                            // the angle between dir1 and dir2, which is the factor used below.
                            normalToZone = normalToZone.Cross(dir1);
                            // Dividing a half-width measured along dir2 by that sine turns it into
                            // a reach along normalToZone. For perpendicular zones the factor is 1
                            // and the value is unchanged; as the zones approach the parallel
                            // threshold the reach grows.
                            hlf = (firstTol.Tolerance + firstBonus) / 2.0 / Math.Abs(normalToZone.Dot(dir2));
                            double halfi = (posTol.Tolerance + bonus) / 2.0 / Math.Abs(normalToZone.Dot(dir2));
                            //Pythagoras
                            double rad = halfi * halfi - hlf1 * hlf1;
                            // halfi is hlf1's size divided by the same sine, so halfi² − hlf1²
                            // equals hlf1² times the squared cotangent of the angle. hlf2 is how
                            // much farther along normalToZone the slanted second zone lets the
                            // corner go when it is moved hlf1 along dir1. A negative rad from
                            // rounding is clamped to zero, so Math.Sqrt is not given a negative
                            // number.
                            double hlf2 = Math.Sqrt(rad < 0 ? 0 : rad);
                            //Now, should it be added or subtracted?
                            hlf += hlf2;
                            // The normal part takes direction's side of normalToZone, with a zero
                            // dot again treated as negative.
                            hlf *= useDir.Dot(normalToZone) > 0 ? 1 : -1;
                            // Example: dir1 = X and dir2 = Y give normalToZone = Y and a factor of
                            // 1. posTol 0.2 gives hlf1 = 0.1, firstTol 0.4 gives hlf = 0.2, and
                            // rad = 0.01 − 0.01 = 0. With direction (0.7071, 0.7071, 0), movement
                            // is (0.1, 0.2, 0) and howmuch = 0.3 × 0.7071 ≈ 0.212.
                            movement.IJK(dir1.I * hlf1 + normalToZone.I * hlf, dir1.J * hlf1 + normalToZone.J * hlf, dir1.K * hlf1 + normalToZone.K * hlf);
                            // howmuch is the absolute projection of the corner movement on
                            // direction, so it is not negative even when movement leans away from
                            // direction.
                            howmuch = Math.Abs(movement.Dot(new GeoVector(useDir.I, useDir.J, useDir.K)));
                            if (!isFrom)
                            {
                                //We need to check if the Primary Ref feature's Pattern is a From, then we don't get Actuals
                                bool foundInFrom = false;
                                int k = 0;
                                while (!foundInFrom && k < fromPatterns.Count)
                                {
                                    if (fromPatterns[k].Feature.Equals(posTol.Feature))
                                    {
                                        foundInFrom = true;
                                        // This is the same lookup as for the cylindrical pair. A
                                        // match keeps the corner result but swaps in the pattern's
                                        // transform and clears datumShift.
                                        trf = fromPatterns[k].OriginTransform;
                                        datumShift = 0.0;
                                    }
                                    k++;
                                }
                                if (foundInFrom) return;
                            }
                        }
                        else
                        {
                            //The smallest of both is the tolerance zone diameter
                            howmuch = (firstTol.Tolerance + firstBonus) / 2;
                            // Parallel or invalid zone directions cannot form a corner. The pair
                            // is treated like a single slab of the smaller half-width, chosen the
                            // same way as for cylinders.
                            if (posTol.Tolerance + bonus < firstTol.Tolerance + firstBonus) howmuch = (posTol.Tolerance + bonus) / 2;
                            // This shift runs along dir1 rather than direction, flipped when dir1
                            // points away from direction so that movement sits on direction's
                            // side; a dot of exactly zero leaves dir1 unflipped. If dir1 is
                            // invalid, movement is not written and howmuch still holds the
                            // half-width.
                            GeoUnitVector useDir = dir1;
                            if (useDir.IsValid)
                            {
                                if (useDir.Dot(direction) < 0)
                                {
                                    useDir.IJK(useDir.I * -1, useDir.J * -1, useDir.K * -1);
                                }
                                movement.IJK(useDir.I * howmuch, useDir.J * howmuch, useDir.K * howmuch);
                            }
                            if (!isFrom)
                            {
                                //We need to check if the Primary Ref feature's Pattern is a From, then we don't get Actuals
                                bool foundInFrom = false;
                                int k = 0;
                                while (!foundInFrom && k < fromPatterns.Count)
                                {
                                    if (fromPatterns[k].Feature.Equals(posTol.Feature))
                                    {
                                        foundInFrom = true;
                                        trf = fromPatterns[k].OriginTransform;
                                        datumShift = 0.0;
                                    }
                                    k++;
                                }
                                if (foundInFrom) return;
                            }
                        }
                    }
                    //3d planar zone?
                    else if (posTol.ZoneType == firstTol.ZoneType && posTol.ZoneType == GdtPosition.GdtPositionZoneType.PlanarBoxZone)
                    {
                        // Box zones also keep the smaller half-zone, and movement is scaled
                        // straight from direction. This branch performs no IsValid test on
                        // direction before writing movement.
                        howmuch = (firstTol.Tolerance + firstBonus)/2;
                        if (posTol.Tolerance + bonus < firstTol.Tolerance + firstBonus) howmuch = (posTol.Tolerance + bonus) / 2;
                        movement.IJK(direction.I * howmuch, direction.J * howmuch, direction.K * howmuch);
                        if (!isFrom)
                        {
                            //We need to check if the Primary Ref feature's Pattern is a From, then we don't get Actuals
                            bool foundInFrom = false;
                            int k = 0;
                            while (!foundInFrom && k < fromPatterns.Count)
                            {
                                if (fromPatterns[k].Feature.Equals(posTol.Feature))
                                {
                                    foundInFrom = true;
                                    trf = fromPatterns[k].OriginTransform;
                                    datumShift = 0.0;
                                }
                                k++;
                            }
                            if (foundInFrom) return;
                        }
                    }

                }
                else if (tol2 is GdtCompositePosition)//lower tier of location
                {
                    // Against a composite tol2, the upper tier (Tolerance, Modifier) is used
                    // first. The lower tier (ToleranceLowerTier, ModifierLowerTier) is read only
                    // after posTol's feature is found in fromPatterns.
                    GdtCompositePosition firstTol = tol2 as GdtCompositePosition;
                    double firstBonus = ComputeMcmBonus(theFeat, firstTol.Modifier, nominal, canMCM, isInner, false, ref canChangeSize, ref radius);
                    if (firstBonus != 0.0 && feature.SizeDimension != null)
                        additionalControls.Add(feature.SizeDimension);
                    if (posTol.ZoneType == firstTol.ZoneType && posTol.ZoneType == GdtPosition.GdtPositionZoneType.CylindricalZone)
                    {
                        // Cylindrical pair: the same smaller-half rule as the position pair, using
                        // firstTol's upper tier.
                        howmuch = (firstTol.Tolerance + firstBonus) / 2;
                        if (posTol.Tolerance + bonus < firstTol.Tolerance + firstBonus) howmuch = (posTol.Tolerance + bonus) / 2;
                        GeoUnitVector useDir = direction;
                        if (useDir.IsValid) movement.IJK(useDir.I * howmuch, useDir.J * howmuch, useDir.K * howmuch);
                        if (!isFrom)
                        {
                            //We need to check if the Primary Ref feature's Pattern is a From, then we don't get Actuals
                            bool foundInFrom = false;
                            // This for loop stops on the first match, just like the while loops
                            // elsewhere.
                            for (int k = 0; !foundInFrom && k < fromPatterns.Count; k++)
                                if (fromPatterns[k].Feature.Equals(posTol.Feature))
                                {
                                    foundInFrom = true;
                                    trf = fromPatterns[k].OriginTransform;
                                    datumShift = 0.0;
                                }
                            if (foundInFrom)
                            {
                                // On a match the result is redone against firstTol's lower tier.
                                // ModifierLowerTier gives a fresh bonus that replaces firstBonus
                                // and can add the size dimension again, while posTol keeps its
                                // single tolerance and first bonus.
                                firstBonus = ComputeMcmBonus(theFeat, firstTol.ModifierLowerTier, nominal, canMCM, isInner, false, ref canChangeSize, ref radius);
                                if (firstBonus != 0.0 && feature.SizeDimension != null)
                                    additionalControls.Add(feature.SizeDimension);
                                howmuch = (firstTol.ToleranceLowerTier + firstBonus) / 2;
                                // Example: posTol 0.3 and firstTol with upper 0.5 and lower 0.1,
                                // no bonuses. Before the match howmuch is 0.15, because 0.3 < 0.5.
                                // After the match 0.3 is not below 0.1, so howmuch becomes 0.1 / 2
                                // = 0.05.
                                if (posTol.Tolerance + bonus < firstTol.ToleranceLowerTier + firstBonus) howmuch = (posTol.Tolerance + bonus) / 2;
                                useDir = direction;
                                // movement is rewritten along direction with the lower-tier radius
                                // when direction is valid; otherwise only howmuch changes.
                                if (useDir.IsValid) movement.IJK(useDir.I * howmuch, useDir.J * howmuch, useDir.K * howmuch);
                                return;
                            }
                        }
                    }
                    //2 d planar zones
                    else if (posTol.ZoneType == firstTol.ZoneType && posTol.ZoneType == GdtPosition.GdtPositionZoneType.PlanarSquareZone)
                    {
                        // Planar pair with a composite tol2: the crossing test and corner
                        // arithmetic match the position pair. The block below runs only for a
                        // valid direction, so an invalid one leaves howmuch at zero and also skips
                        // the fromPatterns lookup.
                        GeoVector vec1 = posTol.GetResolvedPlanarZoneVector();
                        GeoVector vec2 = firstTol.GetResolvedPlanarZoneVector();
                        GeoUnitVector dir1 = new GeoUnitVector(vec1.I, vec1.J, vec1.K);
                        GeoUnitVector dir2 = new GeoUnitVector(vec2.I, vec2.J, vec2.K);
                        //There is a usable direction, if the zone vectors are not on the same orientation
                        if (dir1.IsValid && dir2.IsValid && Math.Abs(dir1.Dot(dir2)) < cos10)
                        {
                            GeoUnitVector useDir = direction;
                            if (useDir.IsValid)
                            {
                                double hlf = (posTol.Tolerance + bonus) / 2.0;
                                double hlf1 = hlf * (useDir.Dot(dir1) > 0 ? 1 : -1);
                                GeoUnitVector normalToZone = dir1.Cross(dir2);
                                normalToZone = normalToZone.Cross(dir1);
                                // hlf comes from firstTol's upper tier here. hlf1, normalToZone
                                // and hlf2 are kept for the lower-tier pass that follows a match.
                                hlf = (firstTol.Tolerance + firstBonus) / 2.0 / Math.Abs(normalToZone.Dot(dir2));
                                double halfi = (posTol.Tolerance + bonus) / 2.0 / Math.Abs(normalToZone.Dot(dir2));
                                //Pythagoras
                                double rad = halfi * halfi - hlf1 * hlf1;
                                double hlf2 = Math.Sqrt(rad < 0 ? 0 : rad);
                                //Now, should it be added or subtracted?
                                hlf += hlf2;
                                hlf *= useDir.Dot(normalToZone) > 0 ? 1 : -1;
                                movement.IJK(dir1.I * hlf1 + normalToZone.I * hlf, dir1.J * hlf1 + normalToZone.J * hlf, dir1.K * hlf1 + normalToZone.K * hlf);
                                howmuch = Math.Abs(movement.Dot(new GeoVector(useDir.I, useDir.J, useDir.K)));
                                if (!isFrom)
                                {
                                    //We need to check if the Primary Ref feature's Pattern is a From, then we don't get Actuals
                                    bool foundInFrom = false;
                                    for (int k = 0; !foundInFrom && k < fromPatterns.Count; k++)
                                        if (fromPatterns[k].Feature.Equals(posTol.Feature))
                                        {
                                            foundInFrom = true;
                                            trf = fromPatterns[k].OriginTransform;
                                            datumShift = 0.0;
                                        }
                                    if (foundInFrom)
                                    {
                                        firstBonus = ComputeMcmBonus(theFeat, firstTol.ModifierLowerTier, nominal, canMCM, isInner, false, ref canChangeSize, ref radius);
                                        if (firstBonus != 0.0 && feature.SizeDimension != null)
                                            additionalControls.Add(feature.SizeDimension);
                                        // On a match only the second zone's part is rebuilt. hlf
                                        // uses firstTol's lower tier with the same sine factor,
                                        // hlf1 and hlf2 from the upper-tier pass are reused, and
                                        // howmuch is reprojected. Example: dir1 = X, dir2 = Y,
                                        // direction (0.7071, 0.7071, 0), posTol 0.2 and a lower
                                        // tier of 0.1 give hlf1 0.1, hlf 0.05, movement (0.1,
                                        // 0.05, 0) and howmuch ≈ 0.106.
                                        hlf = (firstTol.ToleranceLowerTier + firstBonus) / 2.0 / Math.Abs(normalToZone.Dot(dir2));
                                        hlf += hlf2;
                                        hlf *= useDir.Dot(normalToZone) > 0 ? 1 : -1;
                                        movement.IJK(dir1.I * hlf1 + normalToZone.I * hlf, dir1.J * hlf1 + normalToZone.J * hlf, dir1.K * hlf1 + normalToZone.K * hlf);
                                        howmuch = Math.Abs(movement.Dot(new GeoVector(useDir.I, useDir.J, useDir.K)));
                                        return;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Parallel or invalid planar directions: the smaller half-zone along
                            // dir1, flipped toward direction, as in the position pair.
                            howmuch = (firstTol.Tolerance + firstBonus) / 2;
                            if (posTol.Tolerance + bonus < firstTol.Tolerance + firstBonus) howmuch = (posTol.Tolerance + bonus) / 2;
                            GeoUnitVector useDir = dir1;
                            if (useDir.IsValid)
                            {
                                if (useDir.Dot(direction) < 0) useDir.IJK(useDir.I * -1, useDir.J * -1, useDir.K * -1);
                                movement.IJK(useDir.I * howmuch, useDir.J * howmuch, useDir.K * howmuch);
                            }
                            if (!isFrom)
                            {
                                //We need to check if the Primary Ref feature's Pattern is a From, then we don't get Actuals
                                bool foundInFrom = false;
                                for (int k = 0; !foundInFrom && k < fromPatterns.Count; k++)
                                    if (fromPatterns[k].Feature.Equals(posTol.Feature))
                                    {
                                        foundInFrom = true;
                                        trf = fromPatterns[k].OriginTransform;
                                        datumShift = 0.0;
                                    }
                                if (foundInFrom)
                                {
                                    // The lower-tier pass compares posTol against firstTol's lower
                                    // tier. It writes movement along direction itself, not along
                                    // the flipped dir1 used just above.
                                    firstBonus = ComputeMcmBonus(theFeat, firstTol.ModifierLowerTier, nominal, canMCM, isInner, false, ref canChangeSize, ref radius);
                                    if (firstBonus != 0.0 && feature.SizeDimension != null)
                                        additionalControls.Add(feature.SizeDimension);
                                    howmuch = (firstTol.ToleranceLowerTier + firstBonus) / 2;
                                    if (posTol.Tolerance + bonus < firstTol.ToleranceLowerTier + firstBonus) howmuch = (posTol.Tolerance + bonus) / 2;
                                    useDir = direction;
                                    if (useDir.IsValid) movement.IJK(useDir.I * howmuch, useDir.J * howmuch, useDir.K * howmuch);
                                    return;
                                }
                            }
                        }
                    }
                    //planar zone a.k.a 3d
                    else if (posTol.ZoneType == firstTol.ZoneType && posTol.ZoneType == GdtPosition.GdtPositionZoneType.PlanarBoxZone)
                    {
                        // Box zones with a composite tol2: a match only swaps trf and clears
                        // datumShift, and firstTol's lower tier is not consulted.
                        howmuch = (firstTol.Tolerance + firstBonus)/2;
                        if (posTol.Tolerance + bonus < firstTol.Tolerance + firstBonus) howmuch = (posTol.Tolerance + bonus) / 2;
                        movement.IJK(direction.I * howmuch, direction.J * howmuch, direction.K * howmuch);
                        if (!isFrom)
                        {
                            //We need to check if the Primary Ref feature's Pattern is a From, then we don't get Actuals
                            bool foundInFrom = false;
                            int k = 0;
                            while (!foundInFrom && k < fromPatterns.Count)
                            {
                                if (fromPatterns[k].Feature.Equals(posTol.Feature))
                                {
                                    foundInFrom = true;
                                    trf = fromPatterns[k].OriginTransform;
                                    datumShift = 0.0;
                                }
                                k++;
                            }
                            if (foundInFrom) return;
                        }
                    }
                }
                else if (tol2 is GdtDistanceBetween P1)
                {
                    // ComputeDistB runs for P1 before the zone type is checked. It therefore runs
                    // for every zone type and can update canChangeSize and radius ahead of the
                    // arithmetic below.
                    ComputeDistB(theFeat, P1, direction, ref canChangeSize, ref radius);
                    if (posTol.ZoneType == GdtPosition.GdtPositionZoneType.PlanarSquareZone)
                    {
                        // dsVec is the position zone's orientation and distBetweenVec is the
                        // distance-between axis. The pair counts as crossing when the absolute dot
                        // of the two is under cos10.
                        GeoVector dataSurfPlane = posTol.GetResolvedPlanarZoneVector();
                        GeoUnitVector dsVec = new GeoUnitVector(dataSurfPlane.I, dataSurfPlane.J, dataSurfPlane.K);
                        //Is there a use for direction
                        GeoUnitVector distBetweenVec = DistanceBetweenDirectionVector(P1);
                        //There is a usable direction, if the zone vectors are not on the same orientation
                        if (dsVec.IsValid && distBetweenVec.IsValid && Math.Abs(dsVec.Dot(distBetweenVec)) < cos10)
                        {
                            GeoUnitVector useDir = direction;
                            double outer = 0, inner = 0;
                            double negF = 0;
                            double dot = dsVec.Dot(useDir);
                            double hlf = (posTol.Tolerance + bonus) / 2.0;
                            double zero = 0;
                            // DistanceBetween fills negF, outer and inner. The half-range toward
                            // direction is outer − negF, or negF − inner when direction leans
                            // against distBetweenVec. mid is how far the limits' midpoint sits
                            // from negF. Example: outer 10.3, inner 9.9 and negF 10.0 give hlf1
                            // 0.3 toward the axis, 0.1 against it, and mid 0.1.
                            DistanceBetween(P1, ref negF, ref outer, ref inner, theFeat.Feature);
                            double hlf1 = distBetweenVec.Dot(useDir) >= 0 ? outer - negF : negF - inner;
                            double mid = (outer + inner) / 2.0 - negF;
                            bool isInverse = DistanceBetweenDirectionVector(P1).Dot(distBetweenVec) < 0;
                            // isInverse compares P1's direction vector with distBetweenVec, which
                            // came from the same call. mid keeps its sign when isInverse equals
                            // (type == TaComputeType.Minimum) and is negated otherwise. For a
                            // given isInverse, Minimum and the other compute types therefore push
                            // the nominal offset opposite ways.
                            mid *= isInverse == (type == TaComputeType.Minimum) ? 1 : -1;
                            // trf is composed here, not replaced. The position transform is
                            // multiplied by the transform from P1's origin feature along
                            // distBetweenVec, which uses distBetweenOrigin and that may be null.
                            trf = trf.Multiply(ComputeTransform(P1.OriginFeature, distBetweenVec, true, distBetweenOrigin));
                            GeoUnitVector normalToZone = dsVec.Cross(distBetweenVec);
                            hlf *= useDir.Dot(dsVec) > 0 ? 1 : -1;
                            // normalToZone, built as (dsVec × distBetweenVec) × dsVec, is the part
                            // of distBetweenVec at right angles to dsVec. The position half-width
                            // hlf was signed toward direction along dsVec just before.
                            normalToZone = normalToZone.Cross(dsVec);
                            hlf1 /= Math.Abs(normalToZone.Dot(distBetweenVec));
                            double left = hlf / Math.Abs(normalToZone.Dot(distBetweenVec));
                            //Pythagoras
                            double rad = left * left - hlf * hlf;
                            // hlf1 becomes a reach along normalToZone. left² − hlf² equals hlf²
                            // times the squared cotangent of the dsVec–distBetweenVec angle, so
                            // hlf2 is the extra reach the position zone's slant adds, clamped at
                            // zero before the root.
                            double hlf2 = Math.Sqrt(rad < 0 ? 0 : rad);
                            hlf1 += hlf2;
                            zero *= useDir.Dot(dsVec) > 0 ? 1 : -1;
                            mid /= Math.Abs(normalToZone.Dot(distBetweenVec));
                            double midvalue = zero / Math.Abs(normalToZone.Dot(distBetweenVec));
                            //Pythagoras
                            rad = midvalue * midvalue - zero * zero;
                            hlf2 = Math.Sqrt(rad < 0 ? 0 : rad);
                            // zero starts at 0 and is only sign-flipped, so pattern has no dsVec
                            // part and reduces to mid along normalToZone. midvalue is zero over
                            // the sine factor, which makes the second hlf2 zero whenever that
                            // factor is nonzero. nomshift is the absolute projection of pattern on
                            // direction.
                            GeoVector pattern = new GeoVector(dsVec.I * zero + normalToZone.I * mid, dsVec.J * zero + normalToZone.J * mid, dsVec.K * zero + normalToZone.K * mid);
                            nomshift = Math.Abs(pattern.Dot(new GeoVector(useDir.I, useDir.J, useDir.K)));
                            // The distance-between reach grows by the nominal offset and that
                            // second term, then takes direction's side of normalToZone.
                            hlf1 += nomshift + hlf2;
                            hlf1 *= useDir.Dot(normalToZone) > 0 ? 1 : -1;
                            // movement combines the position half-width along dsVec with the
                            // distance-between reach along normalToZone; howmuch is its absolute
                            // projection on direction.
                            movement.IJK(dsVec.I * hlf + normalToZone.I * hlf1, dsVec.J * hlf + normalToZone.J * hlf1, dsVec.K * hlf + normalToZone.K * hlf1);
                            howmuch = Math.Abs(movement.Dot(new GeoVector(useDir.I, useDir.J, useDir.K)));
                            if (!isFrom)
                            {
                                //We need to check if the Primary Ref feature's Pattern is a From, then we don't get Actuals
                                bool foundInFrom = false;
                                int k = 0;
                                while (!foundInFrom && k < fromPatterns.Count)
                                {
                                    // A fromPatterns match here replaces the composed trf
                                    // entirely. The distance-between transform multiplied in above
                                    // is dropped together with the position transform.
                                    if (fromPatterns[k].Feature.Equals(posTol.Feature))
                                    {
                                        foundInFrom = true;
                                        trf = fromPatterns[k].OriginTransform;
                                        datumShift = 0.0;
                                    }
                                    k++;
                                }
                                if (foundInFrom) return;
                            }
                        }
                        else
                        {
                            GeoUnitVector useDir = direction;
                            double outer = 0, inner = 0;
                            double negF = 0;
                            // isPositive and isPositive1 record direction's side of dsVec and of
                            // distBetweenVec, and decide the flips below.
                            bool isPositive = dsVec.Dot(useDir) >= 0;
                            double hlf = (posTol.Tolerance + bonus) / 2.0 * (useDir.Dot(dsVec) > 0 ? 1 : -1);
                            double zero = 0;
                            DistanceBetween(P1, ref negF, ref outer, ref inner, theFeat.Feature);
                            bool isPositive1 = distBetweenVec.Dot(useDir) >= 0;
                            double hlf1 = isPositive1 ? outer - negF : negF - inner;
                            double mid = (outer + inner) / 2.0 - negF;
                            // Parallel or invalid axes: the two controls are not combined and the
                            // smaller signed value decides. Example: position 0.2 gives hlf 0.1,
                            // and limits 9.9 and 10.3 around negF 10.1 give hlf1 0.2 toward outer.
                            // The position wins, so movement is 0.1 along dsVec, nomshift 0 and
                            // howmuch 0.1. On a tie the distance-between branch is taken.
                            if (hlf < hlf1)
                            {
                                useDir = dsVec;
                                if (useDir.IsValid && !isPositive)
                                    useDir.IJK(useDir.I * -1, useDir.J * -1, useDir.K * -1);
                                movement.IJK(useDir.I * hlf, useDir.J * hlf, useDir.K * hlf);
                                nomshift = zero;
                                howmuch = hlf;
                            }
                            else
                            {
                                // When the distance-between decides, movement runs along
                                // distBetweenVec flipped toward direction. trf is replaced, not
                                // composed, by the distance-between origin transform, and nomshift
                                // is mid as computed from the limits.
                                useDir = distBetweenVec;
                                if (useDir.IsValid && !isPositive1)
                                    useDir.IJK(useDir.I * -1, useDir.J * -1, useDir.K * -1);
                                trf = ComputeTransform(P1.OriginFeature, distBetweenVec, true, distBetweenOrigin);
                                movement.IJK(useDir.I * hlf1, useDir.J * hlf1, useDir.K * hlf1);
                                nomshift = mid;
                                howmuch = hlf1;
                            }
                            if (!isFrom)
                            {
                                //We need to check if the Primary Ref feature's Pattern is a From, then we don't get Actuals
                                bool foundInFrom = false;
                                int k = 0;
                                while (!foundInFrom && k < fromPatterns.Count)
                                {
                                    if (fromPatterns[k].Feature.Equals(posTol.Feature))
                                    {
                                        foundInFrom = true;
                                        trf = fromPatterns[k].OriginTransform;
                                        datumShift = 0.0;
                                    }
                                    k++;
                                }
                                if (foundInFrom) return;
                            }
                        }
                    }
                    else
                    {
                        // Non-planar position zones get no crossing geometry. The half-width is
                        // compared with the distance-between half-range and the smaller one
                        // decides.
                        double hlf = (posTol.Tolerance + bonus) / 2.0;
                        double outer = 0, inner = 0;
                        double mid = 0;
                        GeoUnitVector distBetweenVec = DistanceBetweenDirectionVector(P1);
                        GeoUnitVector useDir = direction;
                        DistanceBetween(P1, ref mid, ref outer, ref inner, theFeat.Feature);
                        double hlf1 = distBetweenVec.Dot(useDir) >= 0 ? outer - mid : mid - inner;
                        double usedMid = (outer + inner) / 2.0 - mid;
                        // If the position is smaller, movement goes along direction and the
                        // position transform stays in trf. With an invalid direction, movement and
                        // howmuch are not written and howmuch stays zero.
                        if (hlf < hlf1)
                        {
                            if (useDir.IsValid)
                            {
                                howmuch = hlf;
                                movement.IJK(useDir.I * howmuch, useDir.J * howmuch, useDir.K * howmuch);
                            }
                        }
                        else
                        {
                            // Otherwise the distance-between decides. movement follows
                            // distBetweenVec as returned, scaled by hlf1; trf becomes the
                            // distance-between origin transform and nomshift is usedMid.
                            useDir = distBetweenVec;
                            trf = ComputeTransform(P1.OriginFeature, distBetweenVec, true, distBetweenOrigin);
                            movement.IJK(useDir.I * hlf1, useDir.J * hlf1, useDir.K * hlf1);
                            nomshift = usedMid;
                            howmuch = hlf1;
                        }
                        if (!isFrom)
                        {
                            //We need to check if the Primary Ref feature's Pattern is a From, then we don't get Actuals
                            bool foundInFrom = false;
                            int k = 0;
                            while (!foundInFrom && k < fromPatterns.Count)
                            {
                                if (fromPatterns[k].Feature.Equals(posTol.Feature))
                                {
                                    foundInFrom = true;
                                    trf = fromPatterns[k].OriginTransform;
                                    datumShift = 0.0;
                                }
                                k++;
                            }
                            if (foundInFrom) return;
                        }
                    }
                }
            }

            else if (tol1 is GdtCompositePosition compPosTol)
            {
                // A composite primary: trf comes from ComputeTransform on compPosTol, and the
                // bonus below uses its Modifier. ToleranceLowerTier and ModifierLowerTier are read
                // only after a fromPatterns match, in the branches that handle one.
                trf = ComputeTransform(compPosTol, direction, null, null, ref datumShift, additionalControls, _computation.Measurement.DoOrientations);
                //MCM bonus
                double bonus = ComputeMcmBonus(theFeat, compPosTol.Modifier, nominal, canMCM, isInner, false, ref canChangeSize, ref radius);
                if (bonus != 0.0 && feature.SizeDimension != null)
                    additionalControls.Add(feature.SizeDimension);
                if (tol2 is GdtPosition)//second tier of location
                {
                    // Against a plain position in tol2, only compPosTol has a lower tier. After a
                    // match, firstTol keeps its single tolerance and first bonus.
                    GdtPosition firstTol = tol2 as GdtPosition;
                    double firstBonus = ComputeMcmBonus(theFeat, firstTol.Modifier, nominal, canMCM, isInner, false, ref canChangeSize, ref radius);
                    if (firstBonus != 0.0 && feature.SizeDimension != null)
                        additionalControls.Add(feature.SizeDimension);
                    if (compPosTol.ZoneType == firstTol.ZoneType && compPosTol.ZoneType == GdtPosition.GdtPositionZoneType.CylindricalZone)
                    {
                        howmuch = (firstTol.Tolerance + firstBonus) / 2;
                        if (compPosTol.Tolerance + bonus < firstTol.Tolerance + firstBonus) howmuch = (compPosTol.Tolerance + bonus) / 2;
                        GeoUnitVector useDir = direction;
                        if (useDir.IsValid) movement.IJK(useDir.I * howmuch, useDir.J * howmuch, useDir.K * howmuch);
                        if (!isFrom)
                        {
                            //We need to check if the Primary Ref feature's Pattern is a From, then we don't get Actuals
                            bool foundInFrom = false;
                            for (int k = 0; !foundInFrom && k < fromPatterns.Count; k++)
                                if (fromPatterns[k].Feature.Equals(compPosTol.Feature))
                                {
                                    foundInFrom = true;
                                    trf = fromPatterns[k].OriginTransform;
                                    datumShift = 0.0;
                                }
                            if (foundInFrom)
                            {
                                // The lower-tier bonus overwrites bonus, so the upper-tier bonus
                                // is no longer available in this branch, and the size dimension
                                // may be added again.
                                bonus = ComputeMcmBonus(theFeat, compPosTol.ModifierLowerTier, nominal, canMCM, isInner, false, ref canChangeSize, ref radius);
                                if (bonus != 0.0 && feature.SizeDimension != null)
                                    additionalControls.Add(feature.SizeDimension);
                                howmuch = (firstTol.Tolerance + firstBonus) / 2;
                                // Example: compPosTol with upper 0.4 and lower 0.1, firstTol 0.2,
                                // no bonuses. Before a match howmuch is 0.1, the position's 0.2
                                // halved. After a match 0.1 < 0.2, so howmuch becomes 0.05.
                                if (compPosTol.ToleranceLowerTier + bonus < firstTol.Tolerance + firstBonus) howmuch = (compPosTol.ToleranceLowerTier + bonus) / 2;
                                useDir = direction;
                                if (useDir.IsValid) movement.IJK(useDir.I * howmuch, useDir.J * howmuch, useDir.K * howmuch);
                                return;
                            }
                        }
                    }
                    //2 d planar zones
                    else if (compPosTol.ZoneType == firstTol.ZoneType && compPosTol.ZoneType == GdtPosition.GdtPositionZoneType.PlanarSquareZone)
                    {
                        GeoVector vec1 = compPosTol.GetResolvedPlanarZoneVector();
                        GeoVector vec2 = firstTol.GetResolvedPlanarZoneVector();
                        GeoUnitVector dir1 = new GeoUnitVector(vec1.I, vec1.J, vec1.K);
                        GeoUnitVector dir2 = new GeoUnitVector(vec2.I, vec2.J, vec2.K);
                        //There is a usable direction, if the zone vectors are not on the same orientation
                        if (dir1.IsValid && dir2.IsValid && Math.Abs(dir1.Dot(dir2)) < cos10)
                        {
                            GeoUnitVector useDir = direction;
                            // hlf1 is compPosTol's upper-tier half-width, signed toward direction
                            // along dir1. The corner steps that follow are those of the position
                            // pair, with direction used as given.
                            double hlf1 = (compPosTol.Tolerance + bonus) / 2.0 * (useDir.Dot(dir1) > 0 ? 1 : -1);
                            GeoUnitVector normalToZone = dir1.Cross(dir2);
                            normalToZone = normalToZone.Cross(dir1);
                            double hlf = (firstTol.Tolerance + firstBonus) / 2.0 / Math.Abs(normalToZone.Dot(dir2));
                            double halfi = (compPosTol.Tolerance + bonus) / 2.0 / Math.Abs(normalToZone.Dot(dir2));
                            //Pythagoras
                            double rad = halfi * halfi - hlf1 * hlf1;
                            double hlf2 = Math.Sqrt(rad < 0 ? 0 : rad);
                            hlf += hlf2;
                            hlf *= useDir.Dot(normalToZone) > 0 ? 1 : -1;
                            movement.IJK(dir1.I * hlf1 + normalToZone.I * hlf, dir1.J * hlf1 + normalToZone.J * hlf, dir1.K * hlf1 + normalToZone.K * hlf);
                            howmuch = Math.Abs(movement.Dot(new GeoVector(useDir.I, useDir.J, useDir.K)));
                            if (!isFrom)
                            {
                                //We need to check if the Primary Ref feature's Pattern is a From, then we don't get Actuals
                                bool foundInFrom = false;
                                for (int k = 0; !foundInFrom && k < fromPatterns.Count; k++)
                                    if (fromPatterns[k].Feature.Equals(compPosTol.Feature))
                                    {
                                        foundInFrom = true;
                                        trf = fromPatterns[k].OriginTransform;
                                        datumShift = 0.0;
                                    }
                                if (foundInFrom)
                                {
                                    bonus = ComputeMcmBonus(theFeat, compPosTol.ModifierLowerTier, nominal, canMCM, isInner, false, ref canChangeSize, ref radius);
                                    if (bonus != 0.0 && feature.SizeDimension != null)
                                        additionalControls.Add(feature.SizeDimension);
                                    // On a match the whole corner is rebuilt. hlf1 and halfi take
                                    // compPosTol's lower tier, hlf restarts from firstTol's upper
                                    // values, and the same normalToZone and sine factor are
                                    // reused.
                                    hlf1 = (compPosTol.ToleranceLowerTier + bonus) / 2.0 * (useDir.Dot(dir1) > 0 ? 1 : -1);
                                    hlf = (firstTol.Tolerance + firstBonus) / 2.0 / Math.Abs(normalToZone.Dot(dir2));
                                    halfi = (compPosTol.ToleranceLowerTier + bonus) / 2.0 / Math.Abs(normalToZone.Dot(dir2));
                                    //Pythagoras
                                    rad = halfi * halfi - hlf1 * hlf1;
                                    hlf2 = Math.Sqrt(rad < 0 ? 0 : rad);
                                    hlf += hlf2;
                                    hlf *= useDir.Dot(normalToZone) > 0 ? 1 : -1;
                                    movement.IJK(dir1.I * hlf1 + normalToZone.I * hlf, dir1.J * hlf1 + normalToZone.J * hlf, dir1.K * hlf1 + normalToZone.K * hlf);
                                    howmuch = Math.Abs(movement.Dot(new GeoVector(useDir.I, useDir.J, useDir.K)));
                                    return;
                                }
                            }
                        }
                        else
                        {
                            // Parallel or invalid planar directions: the smaller upper-tier
                            // half-zone along dir1, flipped toward direction.
                            howmuch = (firstTol.Tolerance + firstBonus) / 2.0;
                            if (compPosTol.Tolerance + bonus < firstTol.Tolerance + firstBonus) howmuch = (compPosTol.Tolerance + bonus) / 2;
                            GeoUnitVector useDir = dir1;
                            if (useDir.IsValid)
                            {
                                if (useDir.Dot(direction) < 0) useDir.IJK(useDir.I * -1, useDir.J * -1, useDir.K * -1);
                                movement.IJK(useDir.I * howmuch, useDir.J * howmuch, useDir.K * howmuch);
                            }
                            if (!isFrom)
                            {
                                //We need to check if the Primary Ref feature's Pattern is a From, then we don't get Actuals
                                bool foundInFrom = false;
                                for (int k = 0; !foundInFrom && k < fromPatterns.Count; k++)
                                    if (fromPatterns[k].Feature.Equals(compPosTol.Feature))
                                    {
                                        foundInFrom = true;
                                        trf = fromPatterns[k].OriginTransform;
                                        datumShift = 0.0;
                                    }
                                if (foundInFrom)
                                {
                                    bonus = ComputeMcmBonus(theFeat, compPosTol.ModifierLowerTier, nominal, canMCM, isInner, false, ref canChangeSize, ref radius);
                                    if (bonus != 0.0 && feature.SizeDimension != null)
                                        additionalControls.Add(feature.SizeDimension);
                                    // After a match, the lower tier of compPosTol is compared with
                                    // firstTol, and the shift moves along direction instead of
                                    // dir1.
                                    howmuch = (firstTol.Tolerance + firstBonus) / 2;
                                    if (compPosTol.ToleranceLowerTier + bonus < firstTol.Tolerance + firstBonus) howmuch = (compPosTol.ToleranceLowerTier + bonus) / 2;
                                    useDir = direction;
                                    if (useDir.IsValid) movement.IJK(useDir.I * howmuch, useDir.J * howmuch, useDir.K * howmuch);
                                    return;
                                }
                            }
                        }
                    }
                    //planar zone?
                    else if (compPosTol.ZoneType == firstTol.ZoneType && compPosTol.ZoneType == GdtPosition.GdtPositionZoneType.PlanarBoxZone)
                    {
                        // Box zones: the smaller upper-tier half-zone along direction. A match
                        // swaps only trf and datumShift and does not read the lower tier.
                        howmuch = (firstTol.Tolerance + firstBonus) / 2;
                        if (compPosTol.Tolerance + bonus < firstTol.Tolerance + firstBonus) howmuch = (compPosTol.Tolerance + bonus) / 2;
                        movement.IJK(direction.I * howmuch, direction.J * howmuch, direction.K * howmuch);
                        if (!isFrom)
                        {
                            //We need to check if the Primary Ref feature's Pattern is a From, then we don't get Actuals
                            bool foundInFrom = false;
                            int k = 0;
                            while (!foundInFrom && k < fromPatterns.Count)
                            {
                                if (fromPatterns[k].Feature.Equals(compPosTol.Feature))
                                {
                                    foundInFrom = true;
                                    trf = fromPatterns[k].OriginTransform;
                                    datumShift = 0.0;
                                }
                                k++;
                            }
                            if (foundInFrom) return;
                        }
                    }

                }
                else if (tol2 is GdtCompositePosition)
                {
                    // Both controls are composite, so each has an upper and a lower tier. The
                    // upper tiers drive the first pass, and both drop to their lower tiers after a
                    // match.
                    GdtCompositePosition firstTol = tol2 as GdtCompositePosition;
                    double firstBonus = ComputeMcmBonus(theFeat, firstTol.Modifier, nominal, canMCM, isInner, false, ref canChangeSize, ref radius);
                    if (firstBonus != 0.0 && feature.SizeDimension != null)
                        additionalControls.Add(feature.SizeDimension);
                    if (compPosTol.ZoneType == firstTol.ZoneType && compPosTol.ZoneType == GdtPosition.GdtPositionZoneType.CylindricalZone)
                    {
                        howmuch = (firstTol.Tolerance + firstBonus) / 2;
                        if (compPosTol.Tolerance + bonus < firstTol.Tolerance + firstBonus) howmuch = (compPosTol.Tolerance + bonus) / 2;
                        GeoUnitVector useDir = direction;
                        if (useDir.IsValid) movement.IJK(useDir.I * howmuch, useDir.J * howmuch, useDir.K * howmuch);
                        if (!isFrom)
                        {
                            //We need to check if the Primary Ref feature's Pattern is a From, then we don't get Actuals
                            bool foundInFrom = false;
                            // hit keeps the matched pattern entry so its Movement can be added to
                            // the lower-tier shift.
                            TaAssemblyFeature hit = null;
                            for (int k = 0; !foundInFrom && k < fromPatterns.Count; k++)
                                if (fromPatterns[k].Feature.Equals(compPosTol.Feature))
                                {
                                    foundInFrom = true;
                                    trf = fromPatterns[k].OriginTransform;
                                    datumShift = 0.0;
                                    hit = fromPatterns[k];
                                }
                            if (foundInFrom)
                            {
                                bonus = ComputeMcmBonus(theFeat, compPosTol.ModifierLowerTier, nominal, canMCM, isInner, false, ref canChangeSize, ref radius);
                                if (bonus != 0.0 && feature.SizeDimension != null)
                                    additionalControls.Add(feature.SizeDimension);
                                firstBonus = ComputeMcmBonus(theFeat, firstTol.ModifierLowerTier, nominal, canMCM, isInner, false, ref canChangeSize, ref radius);
                                if (firstBonus != 0.0 && feature.SizeDimension != null)
                                    additionalControls.Add(feature.SizeDimension);
                                // Both tiers drop: each control gets a fresh ModifierLowerTier
                                // bonus, each able to add the size dimension, and the smaller
                                // lower-tier sum sets howmuch.
                                howmuch = (firstTol.ToleranceLowerTier + firstBonus) / 2;
                                if (compPosTol.ToleranceLowerTier + bonus < firstTol.ToleranceLowerTier + firstBonus) howmuch = (compPosTol.ToleranceLowerTier + bonus) / 2;
                                useDir = direction;
                                // The matched pattern's own Movement is added to movement but not
                                // to howmuch. Example: lower tiers 0.1 and 0.06, no bonus,
                                // direction X and hit.Movement (0.01, 0, 0) give howmuch = 0.03
                                // while movement = (0.04, 0, 0).
                                if (useDir.IsValid) movement.IJK(useDir.I * howmuch + hit.Movement.I, useDir.J * howmuch + hit.Movement.J, useDir.K * howmuch + hit.Movement.K);
                                return;
                            }
                        }
                    }
                    //2 d planar zones
                    else if (compPosTol.ZoneType == firstTol.ZoneType && compPosTol.ZoneType == GdtPosition.GdtPositionZoneType.PlanarSquareZone)
                    {
                        // Zone vectors for this pairing come from GetPlanarZoneVector.
                        GeoVector vec1 = compPosTol.GetPlanarZoneVector();
                        GeoVector vec2 = firstTol.GetPlanarZoneVector();
                        GeoUnitVector dir1 = new GeoUnitVector(vec1.I, vec1.J, vec1.K);
                        GeoUnitVector dir2 = new GeoUnitVector(vec2.I, vec2.J, vec2.K);
                        //There is a usable direction, if the zone vectors are not on the same orientation
                        if (dir1.IsValid && dir2.IsValid && Math.Abs(dir1.Dot(dir2)) < cos10)
                        {
                            GeoUnitVector useDir = direction;
                            double hlf1 = (compPosTol.Tolerance + bonus) / 2.0 * (useDir.Dot(dir1) > 0 ? 1 : -1);
                            GeoUnitVector normalToZone = dir1.Cross(dir2);
                            normalToZone = normalToZone.Cross(dir1);
                            double hlf = (firstTol.Tolerance + firstBonus) / 2.0 / Math.Abs(normalToZone.Dot(dir2));
                            double halfi = (compPosTol.Tolerance + bonus) / 2.0 / Math.Abs(normalToZone.Dot(dir2));
                            //Pythagoras
                            double rad = halfi * halfi - hlf1 * hlf1;
                            double hlf2 = Math.Sqrt(rad < 0 ? 0 : rad);
                            hlf += hlf2;
                            hlf *= useDir.Dot(normalToZone) > 0 ? 1 : -1;
                            movement.IJK(dir1.I * hlf1 + normalToZone.I * hlf, dir1.J * hlf1 + normalToZone.J * hlf, dir1.K * hlf1 + normalToZone.K * hlf);
                            howmuch = Math.Abs(movement.Dot(new GeoVector(useDir.I, useDir.J, useDir.K)));
                            if (!isFrom)
                            {
                                //We need to check if the Primary Ref feature's Pattern is a From, then we don't get Actuals
                                bool foundInFrom = false;
                                TaAssemblyFeature hit = null;
                                for (int k = 0; !foundInFrom && k < fromPatterns.Count; k++)
                                    if (fromPatterns[k].Feature.Equals(compPosTol.Feature))
                                    {
                                        foundInFrom = true;
                                        trf = fromPatterns[k].OriginTransform;
                                        datumShift = 0.0;
                                        hit = fromPatterns[k];
                                    }
                                if (foundInFrom)
                                {
                                    bonus = ComputeMcmBonus(theFeat, compPosTol.ModifierLowerTier, nominal, canMCM, isInner, false, ref canChangeSize, ref radius);
                                    if (bonus != 0.0 && feature.SizeDimension != null)
                                        additionalControls.Add(feature.SizeDimension);
                                    firstBonus = ComputeMcmBonus(theFeat, firstTol.ModifierLowerTier, nominal, canMCM, isInner, false, ref canChangeSize, ref radius);
                                    if (firstBonus != 0.0 && feature.SizeDimension != null)
                                        additionalControls.Add(feature.SizeDimension);
                                    howmuch = (firstTol.ToleranceLowerTier + firstBonus) / 2;
                                    hlf1 = (compPosTol.ToleranceLowerTier + bonus) / 2.0 * (useDir.Dot(dir1) > 0 ? 1 : -1);
                                    // The lower-tier corner is rebuilt from both lower tiers and
                                    // hit.Movement is added. howmuch is then reprojected from the
                                    // combined vector, so in this branch howmuch includes the
                                    // pattern's movement.
                                    hlf = (firstTol.ToleranceLowerTier + firstBonus) / 2.0 / Math.Abs(normalToZone.Dot(dir2));
                                    halfi = (compPosTol.ToleranceLowerTier + bonus) / 2.0 / Math.Abs(normalToZone.Dot(dir2));
                                    //Pythagoras
                                    rad = halfi * halfi - hlf1 * hlf1;
                                    hlf2 = Math.Sqrt(rad < 0 ? 0 : rad);
                                    hlf += hlf2;
                                    hlf *= useDir.Dot(normalToZone) > 0 ? 1 : -1;
                                    movement.IJK(dir1.I * hlf1 + normalToZone.I * hlf + hit.Movement.I, dir1.J * hlf1 + normalToZone.J * hlf + hit.Movement.J,
                                        dir1.K * hlf1 + normalToZone.K * hlf + hit.Movement.K);
                                    howmuch = Math.Abs(movement.Dot(new GeoVector(useDir.I, useDir.J, useDir.K)));
                                    return;
                                }
                            }
                        }
                        else
                        {
                            howmuch = (firstTol.Tolerance + firstBonus) / 2.0;
                            if (compPosTol.Tolerance + bonus < firstTol.Tolerance + firstBonus) howmuch = (compPosTol.Tolerance + bonus) / 2;
                            GeoUnitVector useDir = dir1;
                            if (useDir.IsValid)
                            {
                                // Parallel or invalid planar directions: the smaller upper-tier
                                // half-zone along dir1, flipped toward direction.
                                if (useDir.Dot(direction) < 0) useDir.IJK(useDir.I * -1, useDir.J * -1, useDir.K * -1);
                                movement.IJK(useDir.I * howmuch, useDir.J * howmuch, useDir.K * howmuch);
                            }
                            if (!isFrom)
                            {
                                //We need to check if the Primary Ref feature's Pattern is a From, then we don't get Actuals
                                bool foundInFrom = false;
                                TaAssemblyFeature hit = null;
                                for (int k = 0; !foundInFrom && k < fromPatterns.Count; k++)
                                    if (fromPatterns[k].Feature.Equals(compPosTol.Feature))
                                    {
                                        foundInFrom = true;
                                        trf = fromPatterns[k].OriginTransform;
                                        datumShift = 0.0;
                                        hit = fromPatterns[k];
                                    }
                                if (foundInFrom)
                                {
                                    bonus = ComputeMcmBonus(theFeat, compPosTol.ModifierLowerTier, nominal, canMCM, isInner, false, ref canChangeSize, ref radius);
                                    if (bonus != 0.0 && feature.SizeDimension != null)
                                        additionalControls.Add(feature.SizeDimension);
                                    firstBonus = ComputeMcmBonus(theFeat, firstTol.ModifierLowerTier, nominal, canMCM, isInner, false, ref canChangeSize, ref radius);
                                    if (firstBonus != 0.0 && feature.SizeDimension != null)
                                        additionalControls.Add(feature.SizeDimension);
                                    howmuch = (firstTol.ToleranceLowerTier + firstBonus) / 2;
                                    if (compPosTol.ToleranceLowerTier + bonus < firstTol.ToleranceLowerTier + firstBonus) howmuch = (compPosTol.ToleranceLowerTier + bonus) / 2;
                                    useDir = direction;
                                    // After a match both lower tiers set howmuch, and movement
                                    // runs along direction plus hit.Movement; hit.Movement again
                                    // stays out of howmuch.
                                    if (useDir.IsValid) movement.IJK(useDir.I * howmuch + hit.Movement.I, useDir.J * howmuch + hit.Movement.J, useDir.K * howmuch + hit.Movement.K);
                                    return;
                                }
                            }
                        }
                    }
                    //3d planar zones
                    else if (compPosTol.ZoneType == firstTol.ZoneType && compPosTol.ZoneType == GdtPosition.GdtPositionZoneType.PlanarBoxZone)
                    {
                        // Box zones with two composites use upper tiers only. A match swaps trf
                        // and datumShift and returns.
                        howmuch = (firstTol.Tolerance + firstBonus) / 2;
                        if (compPosTol.Tolerance + bonus < firstTol.Tolerance + firstBonus) howmuch = (compPosTol.Tolerance + bonus) / 2;
                        movement.IJK(direction.I * howmuch, direction.J * howmuch, direction.K * howmuch);
                        if (!isFrom)
                        {
                            //We need to check if the Primary Ref feature's Pattern is a From, then we don't get Actuals
                            bool foundInFrom = false;
                            int k = 0;
                            while (!foundInFrom && k < fromPatterns.Count)
                            {
                                if (fromPatterns[k].Feature.Equals(compPosTol.Feature))
                                {
                                    foundInFrom = true;
                                    trf = fromPatterns[k].OriginTransform;
                                    datumShift = 0.0;
                                }
                                k++;
                            }
                            if (foundInFrom) return;
                        }
                    }
                }
                else if (tol2 is GdtDistanceBetween)
                {
                    GdtDistanceBetween fromDist = tol2 as GdtDistanceBetween;
                    // ComputeDistB runs for the distance-between before the zone check, as in the
                    // position-primary branch.
                    ComputeDistB(theFeat, fromDist, direction, ref canChangeSize, ref radius);
                    if (compPosTol.ZoneType == GdtPosition.GdtPositionZoneType.PlanarSquareZone)
                    {
                        // The zone vector here comes from GetPlanarZoneVector.
                        GeoVector dataSurfPlane = compPosTol.GetPlanarZoneVector();
                        GeoUnitVector dsVec = new GeoUnitVector(dataSurfPlane.I, dataSurfPlane.J, dataSurfPlane.K);
                        //Is there a use for direction
                        GeoUnitVector distBetweenVec = DistanceBetweenDirectionVector(fromDist);
                        //There is a usable direction, if the zone vectors are not on the same orientation
                        if (dsVec.IsValid && distBetweenVec.IsValid && Math.Abs(dsVec.Dot(distBetweenVec)) < cos10)
                        {
                            GeoUnitVector useDir = direction;
                            double outer = 0, inner = 0;
                            double midval = 0;
                            double dot = dsVec.Dot(useDir);
                            double hlf = (compPosTol.Tolerance + bonus) / 2.0;
                            double zero = 0;
                            // This uses the same crossing arithmetic as the position case above.
                            // midval is the value the limits are measured from and usedMid is the
                            // signed midpoint offset. outer, midval and inner are kept for a
                            // possible lower-tier pass.
                            DistanceBetween(fromDist, ref midval, ref outer, ref inner, theFeat.Feature);
                            double hlf1 = distBetweenVec.Dot(useDir) >= 0 ? outer - midval : midval - inner;
                            double usedMid = (outer + inner) / 2.0 - midval;
                            bool isInverse = DistanceBetweenDirectionVector(fromDist).Dot(distBetweenVec) < 0;
                            usedMid *= isInverse == (type == TaComputeType.Minimum) ? 1 : -1;
                            // trf becomes the composite's transform multiplied by the
                            // distance-between origin transform.
                            trf = trf.Multiply(ComputeTransform(fromDist.OriginFeature, distBetweenVec, true, distBetweenOrigin));
                            GeoUnitVector normalToZone = dsVec.Cross(distBetweenVec);
                            hlf *= useDir.Dot(dsVec) > 0 ? 1 : -1;
                            normalToZone = normalToZone.Cross(dsVec);
                            hlf1 /= Math.Abs(normalToZone.Dot(distBetweenVec));
                            double midvalue = hlf / Math.Abs(normalToZone.Dot(distBetweenVec));
                            //Pythagoras
                            double rad = midvalue * midvalue - hlf * hlf;
                            double hlf2 = Math.Sqrt(rad < 0 ? 0 : rad);
                            hlf1 += hlf2;
                            zero *= useDir.Dot(dsVec) > 0 ? 1 : -1;
                            usedMid /= Math.Abs(normalToZone.Dot(distBetweenVec));
                            double usedMidvalue = zero / Math.Abs(normalToZone.Dot(distBetweenVec));
                            //Pythagoras
                            rad = usedMidvalue * usedMidvalue - zero * zero;
                            hlf2 = Math.Sqrt(rad < 0 ? 0 : rad);
                            GeoVector pattern = new GeoVector(dsVec.I * zero + normalToZone.I * usedMid, dsVec.J * zero + normalToZone.J * usedMid, dsVec.K * zero + normalToZone.K * usedMid);
                            nomshift = Math.Abs(pattern.Dot(new GeoVector(useDir.I, useDir.J, useDir.K)));
                            hlf1 += nomshift + hlf2;
                            hlf1 *= useDir.Dot(normalToZone) > 0 ? 1 : -1;
                            movement.IJK(dsVec.I * hlf + normalToZone.I * hlf1, dsVec.J * hlf + normalToZone.J * hlf1, dsVec.K * hlf + normalToZone.K * hlf1);
                            howmuch = Math.Abs(movement.Dot(new GeoVector(useDir.I, useDir.J, useDir.K)));
                            if (!isFrom)
                            {
                                //We need to check if the Primary Ref feature's Pattern is a From, then we don't get Actuals
                                bool foundInFrom = false;
                                for (int k = 0; !foundInFrom && k < fromPatterns.Count; k++)
                                    if (fromPatterns[k].Feature.Equals(compPosTol.Feature))
                                    {
                                        foundInFrom = true;
                                        trf = fromPatterns[k].OriginTransform;
                                        datumShift = 0.0;
                                    }
                                if (foundInFrom)
                                {
                                    bonus = ComputeMcmBonus(theFeat, compPosTol.ModifierLowerTier, nominal, canMCM, isInner, false, ref canChangeSize, ref radius);
                                    if (bonus != 0.0 && feature.SizeDimension != null)
                                        additionalControls.Add(feature.SizeDimension);
                                    // After a match the corner is redone with compPosTol's lower
                                    // tier in hlf. hlf1 and usedMid are rebuilt from the saved
                                    // limits and rescaled by the same sine factor, while trf stays
                                    // the pattern's OriginTransform set by the lookup.
                                    hlf = (compPosTol.ToleranceLowerTier + bonus) / 2.0;
                                    zero = 0;
                                    hlf1 = distBetweenVec.Dot(useDir) >= 0 ? outer - midval : midval - inner;
                                    usedMid = (outer + inner) / 2.0 - midval;
                                    hlf *= useDir.Dot(dsVec) > 0 ? 1 : -1;
                                    hlf1 /= Math.Abs(normalToZone.Dot(distBetweenVec));
                                    midvalue = hlf / Math.Abs(normalToZone.Dot(distBetweenVec));
                                    //Pythagoras
                                    rad = midvalue * midvalue - hlf * hlf;
                                    hlf2 = Math.Sqrt(rad < 0 ? 0 : rad);
                                    hlf1 += hlf2;
                                    zero *= useDir.Dot(dsVec) > 0 ? 1 : -1;
                                    usedMid /= Math.Abs(normalToZone.Dot(distBetweenVec));
                                    usedMidvalue = zero / Math.Abs(normalToZone.Dot(distBetweenVec));
                                    //Pythagoras
                                    rad = usedMidvalue * usedMidvalue - zero * zero;
                                    hlf2 = Math.Sqrt(rad < 0 ? 0 : rad);
                                    pattern = new GeoVector(dsVec.I * zero + normalToZone.I * usedMid, dsVec.J * zero + normalToZone.J * usedMid, dsVec.K * zero + normalToZone.K * usedMid);
                                    nomshift = Math.Abs(pattern.Dot(new GeoVector(useDir.I, useDir.J, useDir.K)));
                                    hlf1 += nomshift + hlf2;
                                    hlf1 *= useDir.Dot(normalToZone) > 0 ? 1 : -1;
                                    movement.IJK(dsVec.I * hlf + normalToZone.I * hlf1, dsVec.J * hlf + normalToZone.J * hlf1, dsVec.K * hlf + normalToZone.K * hlf1);
                                    howmuch = Math.Abs(movement.Dot(new GeoVector(useDir.I, useDir.J, useDir.K)));
                                    return;
                                }
                            }
                        }
                        else
                        {
                            GeoUnitVector useDir = direction;
                            double outer = 0, inner = 0;
                            double mid = 0;
                            bool isPositive = dsVec.Dot(useDir) >= 0;
                            // hlf is the composite's upper-tier half-width, signed toward
                            // direction along dsVec. midval stays 0, so a position win reports
                            // nomshift 0.
                            double hlf = (compPosTol.Tolerance + bonus) / 2.0 * (useDir.Dot(dsVec) > 0 ? 1 : -1);
                            double midval = 0;
                            DistanceBetween(fromDist, ref mid, ref outer, ref inner, theFeat.Feature);
                            bool isPositive1 = distBetweenVec.Dot(useDir) >= 0;
                            double hlf1 = isPositive1 ? outer - mid : mid - inner;
                            double usedMid = (outer + inner) / 2.0 - mid;
                            // The smaller value decides, with ties going to the distance-between.
                            if (hlf < hlf1)
                            {
                                useDir = dsVec;
                                if (useDir.IsValid)
                                    if (!isPositive)
                                        useDir.IJK(useDir.I * -1, useDir.J * -1, useDir.K * -1);
                                movement.IJK(useDir.I * hlf, useDir.J * hlf, useDir.K * hlf);
                                nomshift = midval;
                                howmuch = hlf;
                                if (!isFrom)
                                {
                                    //We need to check if the Primary Ref feature's Pattern is a From, then we don't get Actuals
                                    bool foundInFrom = false;
                                    for (int k = 0; !foundInFrom && k < fromPatterns.Count; k++)
                                        if (fromPatterns[k].Feature.Equals(compPosTol.Feature))
                                        {
                                            foundInFrom = true;
                                            trf = fromPatterns[k].OriginTransform;
                                            datumShift = 0.0;
                                        }
                                    if (foundInFrom)
                                    {
                                        bonus = ComputeMcmBonus(theFeat, compPosTol.ModifierLowerTier, nominal, canMCM, isInner, false, ref canChangeSize, ref radius);
                                        if (bonus != 0.0 && feature.SizeDimension != null)
                                            additionalControls.Add(feature.SizeDimension);
                                        // After a match, the lower-tier half-width replaces hlf,
                                        // signed by the chosen useDir against dsVec. movement,
                                        // nomshift and howmuch are written from it.
                                        hlf = (compPosTol.ToleranceLowerTier + bonus) / 2.0 * (useDir.Dot(dsVec) > 0 ? 1 : -1);
                                        midval = 0;
                                        hlf1 = isPositive1 ? outer - mid : mid - inner;
                                        usedMid = (outer + inner) / 2.0 - mid;
                                        movement.IJK(useDir.I * hlf, useDir.J * hlf, useDir.K * hlf);
                                        nomshift = midval;
                                        howmuch = hlf;
                                        return;
                                    }
                                }
                            }
                            else
                            {
                                // Distance-between wins: movement runs along distBetweenVec as
                                // returned, trf is replaced by the distance-between origin
                                // transform, and nomshift is usedMid.
                                useDir = distBetweenVec;
                                trf = ComputeTransform(fromDist.OriginFeature, distBetweenVec, true, distBetweenOrigin);
                                movement.IJK(useDir.I * hlf1, useDir.J * hlf1, useDir.K * hlf1);
                                nomshift = usedMid;
                                howmuch = hlf1;
                                if (!isFrom)
                                {
                                    //We need to check if the Primary Ref feature's Pattern is a From, then we don't get Actuals
                                    bool foundInFrom = false;
                                    for (int k = 0; !foundInFrom && k < fromPatterns.Count; k++)
                                        if (fromPatterns[k].Feature.Equals(compPosTol.Feature))
                                        {
                                            foundInFrom = true;
                                            trf = fromPatterns[k].OriginTransform;
                                            datumShift = 0.0;
                                        }
                                    if (foundInFrom)
                                    {
                                        // A match refreshes bonus from the lower tier, which can
                                        // add the size dimension. It rewrites movement, nomshift
                                        // and howmuch from the saved limits along distBetweenVec.
                                        bonus = ComputeMcmBonus(theFeat, compPosTol.ModifierLowerTier, nominal, canMCM, isInner, false, ref canChangeSize, ref radius);
                                        if (bonus != 0.0 && feature.SizeDimension != null)
                                            additionalControls.Add(feature.SizeDimension);
                                        hlf = (compPosTol.ToleranceLowerTier + bonus) / 2.0 * (useDir.Dot(dsVec) > 0 ? 1 : -1);
                                        midval = 0;
                                        hlf1 = isPositive1 ? outer - mid : mid - inner;
                                        usedMid = (outer + inner) / 2.0 - mid;
                                        movement.IJK(useDir.I * hlf1, useDir.J * hlf1, useDir.K * hlf1);
                                        nomshift = usedMid;
                                        howmuch = hlf1;
                                        return;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        double hlf = (compPosTol.Tolerance + bonus) / 2.0;
                        double outer = 0, inner = 0;
                        double mid = 0;
                        GeoUnitVector distBetweenVec = DistanceBetweenDirectionVector(fromDist);
                        GeoUnitVector useDir = direction;
                        DistanceBetween(fromDist, ref mid, ref outer, ref inner, theFeat.Feature);
                        // Non-planar composite zone: the half-width is compared against the
                        // distance-between half-range, and the smaller wins.
                        double hlf1 = distBetweenVec.Dot(useDir) >= 0 ? outer - mid : mid - inner;
                        double usedMid = (outer + inner) / 2.0 - mid;
                        if (hlf < hlf1)
                        {
                            // Position wins only with a valid direction. Then a match recomputes
                            // howmuch as half of the lower-tier tolerance plus its bonus, with no
                            // comparison against hlf1. Example: a lower tier of 0.08 with no bonus
                            // gives howmuch 0.04.
                            if (useDir.IsValid)
                            {
                                howmuch = hlf;
                                movement.IJK(useDir.I * howmuch, useDir.J * howmuch, useDir.K * howmuch);
                                if (!isFrom)
                                {
                                    //We need to check if the Primary Ref feature's Pattern is a From, then we don't get Actuals
                                    bool foundInFrom = false;
                                    for (int k = 0; !foundInFrom && k < fromPatterns.Count; k++)
                                        if (fromPatterns[k].Feature.Equals(compPosTol.Feature))
                                        {
                                            foundInFrom = true;
                                            trf = fromPatterns[k].OriginTransform;
                                            datumShift = 0.0;
                                        }
                                    if (foundInFrom)
                                    {
                                        bonus = ComputeMcmBonus(theFeat, compPosTol.ModifierLowerTier, nominal, canMCM, isInner, false, ref canChangeSize, ref radius);
                                        if (bonus != 0.0 && feature.SizeDimension != null)
                                            additionalControls.Add(feature.SizeDimension);
                                        howmuch = (compPosTol.ToleranceLowerTier + bonus) / 2;
                                        movement.IJK(useDir.I * howmuch, useDir.J * howmuch, useDir.K * howmuch);
                                        return;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Distance-between wins: movement runs along distBetweenVec, trf is
                            // replaced, and the call returns without a fromPatterns lookup.
                            useDir = distBetweenVec;
                            trf = ComputeTransform(fromDist.OriginFeature, distBetweenVec, true, distBetweenOrigin);
                            movement.IJK(useDir.I * hlf1, useDir.J * hlf1, useDir.K * hlf1);
                            nomshift = usedMid;
                            howmuch = hlf1;
                            return;
                        }
                    }
                }
            }

            else if (tol1 is GdtDistanceBetween P2)
            {
                // A distance-between primary: P2Direction is its axis, and trf starts as the
                // transform from P2's origin feature along it. ComputeDistB runs before tol2 is
                // examined.
                GeoUnitVector P2Direction = DistanceBetweenDirectionVector(P2);
                trf = ComputeTransform(P2.OriginFeature, P2Direction, true, distBetweenOrigin);
                ComputeDistB(theFeat, P2, direction, ref canChangeSize, ref radius);
                if (tol2 is GdtPosition)
                {
                    GdtPosition P2posTol = tol2 as GdtPosition;
                    double P2posBonus = ComputeMcmBonus(theFeat, P2posTol.Modifier, nominal, canMCM, isInner, false, ref canChangeSize, ref radius);
                    if (P2posBonus != 0.0 && feature.SizeDimension != null)
                        additionalControls.Add(feature.SizeDimension);
                    // With a planar position zone the roles reverse compared with the
                    // position-primary case: P2Direction is the base axis and the position zone is
                    // the slanted one.
                    if (P2posTol.ZoneType == GdtPosition.GdtPositionZoneType.PlanarSquareZone)//2d zone
                    {
                        GeoVector planeVec = P2posTol.GetResolvedPlanarZoneVector();
                        GeoUnitVector zoneVector = new GeoUnitVector(planeVec.I, planeVec.J, planeVec.K);
                        if (P2Direction.IsValid && zoneVector.IsValid && Math.Abs(P2Direction.Dot(zoneVector)) < cos10)
                        {
                            GeoUnitVector useDir = direction;
                            double outer = 0, inner = 0;
                            double midValue = 0;
                            bool isPosit = P2Direction.Dot(useDir) >= 0;
                            double hlf = (P2posTol.Tolerance + P2posBonus) / 2.0 * (useDir.Dot(zoneVector) > 0 ? 1 : -1);
                            double zlMid = 0;
                            DistanceBetween(P2, ref midValue, ref outer, ref inner, theFeat.Feature);
                            double dot = P2Direction.Dot(useDir);
                            // hlf1 is P2's half-range toward direction and uMid the midpoint
                            // offset, signed next by isInv against (type == Minimum) as elsewhere.
                            double hlf1 = isPosit ? outer - midValue : midValue - inner;
                            double uMid = (outer + inner) / 2.0 - midValue;
                            bool isInv = DistanceBetweenDirectionVector(P2).Dot(P2Direction) < 0;
                            uMid *= isInv == (type == TaComputeType.Minimum) ? 1 : -1;
                            // trf is the distance-between transform multiplied by the position's
                            // ComputeTransform result, the reverse order of the position-primary
                            // branch. That call can change datumShift and additionalControls.
                            trf = trf.Multiply(ComputeTransform(P2posTol, direction, null, null, ref datumShift, additionalControls, _computation.Measurement.DoOrientations));
                            GeoUnitVector normalToZone = P2Direction.Cross(zoneVector);
                            hlf1 *= useDir.Dot(P2Direction) > 0 ? 1 : -1;
                            // normalToZone = (P2Direction × zoneVector) × P2Direction is the part
                            // of zoneVector at right angles to P2Direction. hlf1 has just been
                            // signed toward direction along P2Direction.
                            normalToZone = normalToZone.Cross(P2Direction);
                            hlf /= Math.Abs(normalToZone.Dot(zoneVector));
                            double hlfmid = hlf1 / Math.Abs(normalToZone.Dot(zoneVector));
                            //Pythagoras
                            double rad = hlfmid * hlfmid - hlf1 * hlf1;
                            // The position half-width becomes a reach along normalToZone. The
                            // Pythagoras term from hlf1 equals |hlf1| times the cotangent of the
                            // angle between the axes, clamped at zero before the root.
                            double hlf2 = Math.Sqrt(rad < 0 ? 0 : rad);
                            hlf += hlf2;
                            uMid *= useDir.Dot(P2Direction) > 0 ? 1 : -1;
                            zlMid /= Math.Abs(normalToZone.Dot(zoneVector));
                            double usedMid = uMid / Math.Abs(normalToZone.Dot(zoneVector));
                            //Pythagoras
                            rad = usedMid * usedMid - uMid * uMid;
                            hlf2 = Math.Sqrt(rad < 0 ? 0 : rad);
                            // zlMid starts at 0 and is only divided, so for a nonzero sine factor
                            // pattern is just uMid along P2Direction after uMid takes direction's
                            // side. nomshift is its absolute projection on direction.
                            GeoVector pattern = new GeoVector(P2Direction.I * uMid + normalToZone.I * zlMid, P2Direction.J * uMid + normalToZone.J * zlMid, P2Direction.K * uMid + normalToZone.K * zlMid);
                            nomshift = Math.Abs(pattern.Dot(new GeoVector(useDir.I, useDir.J, useDir.K)));
                            // hlf grows by nomshift and by the second Pythagoras term from uMid,
                            // then takes direction's side of normalToZone. movement is hlf1 along
                            // P2Direction plus hlf along normalToZone.
                            hlf += nomshift + hlf2;
                            hlf *= useDir.Dot(normalToZone) > 0 ? 1 : -1;
                            movement.IJK(P2Direction.I * hlf1 + normalToZone.I * hlf, P2Direction.J * hlf1 + normalToZone.J * hlf, P2Direction.K * hlf1 + normalToZone.K * hlf);
                            howmuch = Math.Abs(movement.Dot(new GeoVector(useDir.I, useDir.J, useDir.K)));
                            if (!isFrom)
                            {
                                //We need to check if the Primary Ref feature's Pattern is a From, then we don't get Actuals
                                bool foundInFrom = false;
                                int k = 0;
                                while (!foundInFrom && k < fromPatterns.Count)
                                {
                                    // In this branch the lookup keys on the position control in
                                    // tol2, and a match replaces the composed trf with the
                                    // pattern's transform.
                                    if (fromPatterns[k].Feature.Equals(P2posTol.Feature))
                                    {
                                        foundInFrom = true;
                                        trf = fromPatterns[k].OriginTransform;
                                        datumShift = 0.0;
                                    }
                                    k++;
                                }
                                if (foundInFrom) return;
                            }
                        }
                        else
                        {
                            GeoUnitVector useDir = direction;
                            double outer = 0, inner = 0;
                            double midValue = 0;
                            bool isPositive = zoneVector.Dot(useDir) >= 0;
                            double hlf = (P2posTol.Tolerance + P2posBonus) / 2.0 * (useDir.Dot(zoneVector) > 0 ? 1 : -1);
                            double zero = 0;
                            DistanceBetween(P2, ref midValue, ref outer, ref inner, theFeat.Feature);
                            bool isPositive1 = P2Direction.Dot(useDir) >= 0;
                            double hlf1 = isPositive1 ? outer - midValue : midValue - inner;
                            double usedMid = (outer + inner) / 2.0 - midValue;
                            // Parallel or invalid axes: the smaller value decides. The test is
                            // hlf1 < hlf, so on a tie the position wins here, while the
                            // position-primary branches give ties to the distance-between.
                            if (hlf1 < hlf)
                            {
                                // Distance-between wins: movement runs along P2Direction flipped
                                // toward direction, trf stays P2's origin transform, and nomshift
                                // is usedMid.
                                useDir = P2Direction;
                                if (useDir.IsValid && !isPositive1)
                                    useDir.IJK(useDir.I * -1, useDir.J * -1, useDir.K * -1);
                                movement.IJK(useDir.I * hlf1, useDir.J * hlf1, useDir.K * hlf1);
                                nomshift = usedMid;
                                howmuch = hlf1;
                            }
                            else
                            {
                                useDir = zoneVector;
                                if (useDir.IsValid && !isPositive)
                                    useDir.IJK(useDir.I * -1, useDir.J * -1, useDir.K * -1);
                                // Position wins: movement runs along zoneVector flipped toward
                                // direction, and trf is rebuilt from P2's origin feature with the
                                // same arguments as at the start of this branch. nomshift is 0.
                                trf = ComputeTransform(P2.OriginFeature, P2Direction, true, distBetweenOrigin);
                                movement.IJK(useDir.I * hlf, useDir.J * hlf, useDir.K * hlf);
                                nomshift = zero;
                                howmuch = hlf;
                            }
                            if (!isFrom)
                            {
                                //We need to check if the Primary Ref feature's Pattern is a From, then we don't get Actuals
                                bool foundInFrom = false;
                                int k = 0;
                                while (!foundInFrom && k < fromPatterns.Count)
                                {
                                    if (fromPatterns[k].Feature.Equals(P2posTol.Feature))
                                    {
                                        foundInFrom = true;
                                        trf = fromPatterns[k].OriginTransform;
                                        datumShift = 0.0;
                                    }
                                    k++;
                                }
                                if (foundInFrom) return;
                            }
                        }
                    }
                    else
                    {
                        double hlf = (P2posTol.Tolerance + P2posBonus) / 2.0;
                        double outer = 0, inner = 0;
                        double mid = 0;
                        GeoUnitVector useDir = direction;
                        DistanceBetween(P2, ref mid, ref outer, ref inner, theFeat.Feature);
                        double hlf1 = P2Direction.Dot(useDir) >= 0 ? outer - mid : mid - inner;
                        double usedMid = (outer + inner) / 2.0 - mid;
                        // Non-planar position zone: if the distance-between half-range is smaller,
                        // movement goes along direction by hlf1 when direction is valid. In that
                        // case trf and nomshift keep P2's origin transform and zero.
                        if (hlf1 < hlf)
                        {
                            if (useDir.IsValid)
                            {
                                howmuch = hlf1;
                                movement.IJK(useDir.I * howmuch, useDir.J * howmuch, useDir.K * howmuch);
                            }
                        }
                        else
                        {
                            // Otherwise movement runs along P2Direction flipped toward direction
                            // but is scaled by the position half-width hlf, and nomshift is set to
                            // usedMid.
                            useDir = P2Direction;
                            trf = ComputeTransform(P2.OriginFeature, P2Direction, true, distBetweenOrigin);
                            if (useDir.IsValid && P2Direction.Dot(direction) < 0)
                                useDir.IJK(useDir.I * -1, useDir.J * -1, useDir.K * -1);
                            movement.IJK(useDir.I * hlf, useDir.J * hlf, useDir.K * hlf);
                            nomshift = usedMid;
                            howmuch = hlf;
                        }
                        if (!isFrom)
                        {
                            //We need to check if the Primary Ref feature's Pattern is a From, then we don't get Actuals
                            bool foundInFrom = false;
                            int k = 0;
                            while (!foundInFrom && k < fromPatterns.Count)
                            {
                                if (fromPatterns[k].Feature.Equals(P2posTol.Feature))
                                {
                                    foundInFrom = true;
                                    trf = fromPatterns[k].OriginTransform;
                                    datumShift = 0.0;
                                }
                                k++;
                            }
                            if (foundInFrom) return;
                        }
                    }
                }
                else if (tol2 is GdtCompositePosition)
                {
                    // A composite tol2 follows the plain-position steps with its upper tier. This
                    // branch never reads the lower tier, even after a fromPatterns match.
                    GdtCompositePosition P2CompoTol = tol2 as GdtCompositePosition;
                    double P2CompoBonus = ComputeMcmBonus(theFeat, P2CompoTol.Modifier, nominal, canMCM, isInner, false, ref canChangeSize, ref radius);
                    if (P2CompoBonus != 0.0 && feature.SizeDimension != null)
                        additionalControls.Add(feature.SizeDimension);
                    if (P2CompoTol.ZoneType == GdtPosition.GdtPositionZoneType.PlanarSquareZone)//2d zone
                    {
                        GeoVector planeVec = P2CompoTol.GetPlanarZoneVector();
                        GeoUnitVector zoneVector = new GeoUnitVector(planeVec.I, planeVec.J, planeVec.K);
                        if (P2Direction.IsValid && zoneVector.IsValid && Math.Abs(P2Direction.Dot(zoneVector)) < cos10)
                        {
                            GeoUnitVector useDir = direction;
                            double outer = 0, inner = 0;
                            double midValue = 0;
                            bool isPosit = P2Direction.Dot(useDir) >= 0;
                            double hlf = (P2CompoTol.Tolerance + P2CompoBonus) / 2.0 * (useDir.Dot(zoneVector) > 0 ? 1 : -1);
                            double zlMid = 0;
                            DistanceBetween(P2, ref midValue, ref outer, ref inner, theFeat.Feature);
                            double dot = P2Direction.Dot(useDir);
                            double hlf1 = isPosit ? outer - midValue : midValue - inner;
                            double uMid = (outer + inner) / 2.0 - midValue;
                            // trf is composed with the composite's transform, and ComputeTransform
                            // can again change datumShift and additionalControls.
                            trf = trf.Multiply(ComputeTransform(P2CompoTol, direction, null, null, ref datumShift, additionalControls, _computation.Measurement.DoOrientations));
                            GeoUnitVector normalToZone = P2Direction.Cross(zoneVector);
                            hlf1 *= useDir.Dot(P2Direction) > 0 ? 1 : -1;
                            normalToZone = normalToZone.Cross(P2Direction);
                            hlf /= Math.Abs(normalToZone.Dot(zoneVector));
                            double HalfMid = hlf1 / Math.Abs(normalToZone.Dot(zoneVector));
                            //Pythagoras
                            double rad = HalfMid * HalfMid - hlf1 * hlf1;
                            double hlf2 = Math.Sqrt(rad < 0 ? 0 : rad);
                            hlf += hlf2;
                            uMid *= useDir.Dot(P2Direction) > 0 ? 1 : -1;
                            zlMid /= Math.Abs(normalToZone.Dot(zoneVector));
                            double usedMid = uMid / Math.Abs(normalToZone.Dot(zoneVector));
                            //Pythagoras
                            rad = usedMid * usedMid - uMid * uMid;
                            hlf2 = Math.Sqrt(rad < 0 ? 0 : rad);
                            GeoVector pattern = new GeoVector(P2Direction.I * uMid + normalToZone.I * zlMid, P2Direction.J * uMid + normalToZone.J * zlMid, P2Direction.K * uMid + normalToZone.K * zlMid);
                            nomshift = Math.Abs(pattern.Dot(new GeoVector(useDir.I, useDir.J, useDir.K)));
                            hlf += nomshift + hlf2;
                            hlf *= useDir.Dot(normalToZone) > 0 ? 1 : -1;
                            movement.IJK(P2Direction.I * hlf1 + normalToZone.I * hlf, P2Direction.J * hlf1 + normalToZone.J * hlf, P2Direction.K * hlf1 + normalToZone.K * hlf);
                            howmuch = Math.Abs(movement.Dot(new GeoVector(useDir.I, useDir.J, useDir.K)));
                            if (!isFrom)
                            {
                                //We need to check if the Primary Ref feature's Pattern is a From, then we don't get Actuals
                                bool foundInFrom = false;
                                int k = 0;
                                while (!foundInFrom && k < fromPatterns.Count)
                                {
                                    // The lookup keys on the composite in tol2; a match replaces
                                    // trf and zeroes datumShift only.
                                    if (fromPatterns[k].Feature.Equals(P2CompoTol.Feature))
                                    {
                                        foundInFrom = true;
                                        trf = fromPatterns[k].OriginTransform;
                                        datumShift = 0.0;
                                    }
                                    k++;
                                }
                                if (foundInFrom) return;
                            }
                        }
                        else
                        {
                            GeoUnitVector useDir = direction;
                            double outer = 0, inner = 0;
                            double midValue = 0;
                            bool isPositive = zoneVector.Dot(useDir) >= 0;
                            double hlf = (P2CompoTol.Tolerance + P2CompoBonus) / 2.0 * (useDir.Dot(zoneVector) > 0 ? 1 : -1);
                            double zero = 0;
                            DistanceBetween(P2, ref midValue, ref outer, ref inner, theFeat.Feature);
                            bool isPositive1 = P2Direction.Dot(useDir) >= 0;
                            double hlf1 = isPositive1 ? outer - midValue : midValue - inner;
                            double usedMid = (outer + inner) / 2.0 - midValue;
                            // Parallel or invalid axes: the smaller value decides, and a tie goes
                            // to the position.
                            if (hlf1 < hlf)
                            {
                                useDir = P2Direction;
                                if (useDir.IsValid && !isPositive1)
                                    useDir.IJK(useDir.I * -1, useDir.J * -1, useDir.K * -1);
                                movement.IJK(useDir.I * hlf1, useDir.J * hlf1, useDir.K * hlf1);
                                nomshift = usedMid;
                                howmuch = hlf1;
                            }
                            else
                            {
                                useDir = zoneVector;
                                if (useDir.IsValid && !isPositive)
                                    useDir.IJK(useDir.I * -1, useDir.J * -1, useDir.K * -1);
                                trf = ComputeTransform(P2.OriginFeature, P2Direction, true, distBetweenOrigin);
                                movement.IJK(useDir.I * hlf, useDir.J * hlf, useDir.K * hlf);
                                nomshift = zero;
                                howmuch = hlf;
                            }
                            if (!isFrom)
                            {
                                //We need to check if the Primary Ref feature's Pattern is a From, then we don't get Actuals
                                bool foundInFrom = false;
                                int k = 0;
                                while (!foundInFrom && k < fromPatterns.Count)
                                {
                                    if (fromPatterns[k].Feature.Equals(P2CompoTol.Feature))
                                    {
                                        foundInFrom = true;
                                        trf = fromPatterns[k].OriginTransform;
                                        datumShift = 0.0;
                                    }
                                    k++;
                                }
                                if (foundInFrom) return;
                            }
                        }
                    }
                    else
                    {
                        double hlf = (P2CompoTol.Tolerance + P2CompoBonus) / 2.0;
                        double outer = 0, inner = 0;
                        double mid = 0;
                        GeoUnitVector useDir = direction;
                        DistanceBetween(P2, ref mid, ref outer, ref inner, theFeat.Feature);
                        double hlf1 = P2Direction.Dot(useDir) >= 0 ? outer - mid : mid - inner;
                        double usedMid = (outer + inner) / 2.0 - mid;
                        // Non-planar composite zone: the same choice as the plain-position case,
                        // with movement scaled by the position half-width when the
                        // distance-between does not win.
                        if (hlf1 < hlf)
                        {
                            if (useDir.IsValid)
                            {
                                howmuch = hlf1;
                                movement.IJK(useDir.I * howmuch, useDir.J * howmuch, useDir.K * howmuch);
                            }
                        }
                        else
                        {
                            useDir = P2Direction;
                            trf = ComputeTransform(P2.OriginFeature, P2Direction, true, distBetweenOrigin);
                            if (useDir.IsValid && P2Direction.Dot(direction) < 0)
                                useDir.IJK(useDir.I * -1, useDir.J * -1, useDir.K * -1);
                            movement.IJK(useDir.I * hlf, useDir.J * hlf, useDir.K * hlf);
                            nomshift = usedMid;
                            howmuch = hlf;
                        }
                        if (!isFrom)
                        {
                            //We need to check if the Primary Ref feature's Pattern is a From, then we don't get Actuals
                            bool foundInFrom = false;
                            int k = 0;
                            while (!foundInFrom && k < fromPatterns.Count)
                            {
                                if (fromPatterns[k].Feature.Equals(P2CompoTol.Feature))
                                {
                                    foundInFrom = true;
                                    trf = fromPatterns[k].OriginTransform;
                                    datumShift = 0.0;
                                }
                                k++;
                            }
                            if (foundInFrom) return;
                        }
                    }
                }
                else if (tol2 is GdtDistanceBetween)
                {
                    // Two distance-between controls: ComputeDistB runs for the second before tol3
                    // is checked. No fromPatterns lookup happens anywhere in this branch, and
                    // every path ends in a return.
                    GdtDistanceBetween secondDist = tol2 as GdtDistanceBetween;
                    ComputeDistB(theFeat, secondDist, direction, ref canChangeSize, ref radius);
                    GeoUnitVector secondDir = DistanceBetweenDirectionVector(secondDist);
                    // tol3 enters the arithmetic only when it is also a distance-between and all
                    // three axes cross pairwise.
                    if (tol3 is GdtDistanceBetween)
                    {
                        GdtDistanceBetween thirdDist = tol3 as GdtDistanceBetween;
                        ComputeDistB(theFeat, thirdDist, direction, ref canChangeSize, ref radius);
                        GeoUnitVector thirdDir = DistanceBetweenDirectionVector(thirdDist);
                        //There is a usable direction, if no two of the vectors are on the same orientation
                        if (P2Direction.IsValid && secondDir.IsValid && thirdDir.IsValid && Math.Abs(P2Direction.Dot(secondDir)) < cos10
                            && Math.Abs(P2Direction.Dot(thirdDir)) < cos10 && Math.Abs(secondDir.Dot(thirdDir)) < cos10)
                        {
                            // Three crossing axes: P2Direction is the base, and normalToZone1 and
                            // normalToZone2 are the parts of secondDir and thirdDir at right
                            // angles to it.
                            GeoUnitVector useDir = direction;
                            double outer = 0, inner = 0;
                            double mid = 0;
                            // Each DistanceBetween call overwrites mid, outer and inner, so each
                            // half-range and mid offset must be taken right after its own call.
                            // Reordering the calls would mix one control's limits into another's
                            // values.
                            DistanceBetween(P2, ref mid, ref outer, ref inner, theFeat.Feature);
                            double hlf = P2Direction.Dot(useDir) >= 0 ? outer - mid : mid - inner;
                            double usedMid = (outer + inner) / 2.0 - mid;
                            bool isInverse = DistanceBetweenDirectionVector(P2).Dot(P2Direction) < 0;
                            usedMid *= isInverse == (type == TaComputeType.Minimum) ? 1 : -1;
                            trf = ComputeTransform(P2.OriginFeature, P2Direction, true, distBetweenOrigin);
                            DistanceBetween(secondDist, ref mid, ref outer, ref inner, theFeat.Feature);
                            double hlf1 = secondDir.Dot(useDir) >= 0 ? outer - mid : mid - inner;
                            double usedMid1 = (outer + inner) / 2.0 - mid;
                            isInverse = DistanceBetweenDirectionVector(secondDist).Dot(secondDir) < 0;
                            usedMid1 *= isInverse == (type == TaComputeType.Minimum) ? 1 : -1;
                            // trf ends up as P2's transform times the second's times the third's,
                            // in that order, replacing the transform set when the branch started.
                            trf = trf.Multiply(ComputeTransform(secondDist.OriginFeature, secondDir, true, distBetweenOrigin));
                            DistanceBetween(thirdDist, ref mid, ref outer, ref inner, theFeat.Feature);
                            double hlf2 = thirdDir.Dot(useDir) >= 0 ? outer - mid : mid - inner;
                            double usedMid2 = (outer + inner) / 2.0 - mid;
                            isInverse = DistanceBetweenDirectionVector(thirdDist).Dot(thirdDir) < 0;
                            usedMid2 *= isInverse == (type == TaComputeType.Minimum) ? 1 : -1;
                            trf = trf.Multiply(ComputeTransform(thirdDist.OriginFeature, thirdDir, true, distBetweenOrigin));
                            GeoUnitVector normalToZone1 = P2Direction.Cross(secondDir);
                            GeoUnitVector normalToZone2 = P2Direction.Cross(thirdDir);
                            hlf *= useDir.Dot(P2Direction) > 0 ? 1 : -1;
                            normalToZone1 = normalToZone1.Cross(P2Direction);
                            normalToZone2 = normalToZone2.Cross(P2Direction);
                            hlf1 /= Math.Abs(normalToZone1.Dot(secondDir));
                            hlf2 /= Math.Abs(normalToZone2.Dot(thirdDir));
                            // hlf1 and hlf2 become reaches along their normals. Each gains its
                            // Pythagoras term from the base half-range hlf, that is |hlf| times
                            // the cotangent of the angle between P2Direction and the second or
                            // third axis.
                            double side = hlf / Math.Abs(normalToZone1.Dot(secondDir));
                            //Pythagoras
                            double rad = side * side - hlf * hlf;
                            double root = Math.Sqrt(rad < 0 ? 0 : rad);
                            hlf1 += root;
                            side = hlf / Math.Abs(normalToZone2.Dot(thirdDir));
                            //Pythagoras
                            rad = side * side - hlf * hlf;
                            root = Math.Sqrt(rad < 0 ? 0 : rad);
                            hlf2 += root;
                            usedMid *= useDir.Dot(P2Direction) > 0 ? 1 : -1;
                            usedMid1 /= Math.Abs(normalToZone1.Dot(secondDir));
                            usedMid2 /= Math.Abs(normalToZone2.Dot(thirdDir));
                            // pattern sums the three signed mid offsets along their axes. nomshift
                            // is its absolute projection on direction and feeds both normal
                            // reaches, each of which also gains a cotangent term built from
                            // usedMid.
                            GeoVector pattern = new GeoVector(P2Direction.I * usedMid + normalToZone1.I * usedMid1 + normalToZone2.I * usedMid2,
                                P2Direction.J * usedMid + normalToZone1.J * usedMid1 + normalToZone2.J * usedMid2,
                                P2Direction.K * usedMid + normalToZone1.K * usedMid1 + normalToZone2.K * usedMid2);
                            nomshift = Math.Abs(pattern.Dot(new GeoVector(useDir.I, useDir.J, useDir.K)));
                            side = usedMid / Math.Abs(normalToZone1.Dot(secondDir));
                            //Pythagoras
                            rad = side * side - usedMid * usedMid;
                            root = Math.Sqrt(rad < 0 ? 0 : rad);
                            hlf1 += nomshift + root;
                            hlf1 *= useDir.Dot(normalToZone1) > 0 ? 1 : -1;
                            side = usedMid / Math.Abs(normalToZone2.Dot(thirdDir));
                            //Pythagoras
                            rad = side * side - usedMid * usedMid;
                            root = Math.Sqrt(rad < 0 ? 0 : rad);
                            hlf2 += nomshift + root;
                            hlf2 *= useDir.Dot(normalToZone2) > 0 ? 1 : -1;
                            // movement adds the base reach and both normal reaches; howmuch is its
                            // absolute projection on direction.
                            movement.IJK(P2Direction.I * hlf + normalToZone1.I * hlf1 + normalToZone2.I * hlf2,
                                P2Direction.J * hlf + normalToZone1.J * hlf1 + normalToZone2.J * hlf2,
                                P2Direction.K * hlf + normalToZone1.K * hlf1 + normalToZone2.K * hlf2);
                            howmuch = Math.Abs(movement.Dot(new GeoVector(useDir.I, useDir.J, useDir.K)));
                            return;
                        }
                        else
                        {
                            // If any pair of axes is near parallel or invalid, tol3 is ignored and
                            // only P2 and the second distance-between are compared. The smaller
                            // half-range wins and a tie goes to the second.
                            GeoUnitVector useDir = direction;
                            double outer = 0, inner = 0;
                            double mid = 0;
                            DistanceBetween(P2, ref mid, ref outer, ref inner, theFeat.Feature);
                            bool isPositive = P2Direction.Dot(useDir) >= 0;
                            double hlf = isPositive ? outer - mid : mid - inner;
                            double usedMid = (outer + inner) / 2.0 - mid;
                            DistanceBetween(secondDist, ref mid, ref outer, ref inner, theFeat.Feature);
                            bool isPositive1 = secondDir.Dot(useDir) >= 0;
                            double hlf1 = isPositive1 ? outer - mid : mid - inner;
                            double usedMid1 = (outer + inner) / 2.0 - mid;
                            if (hlf < hlf1)
                            {
                                useDir = P2Direction;
                                if (useDir.IsValid && !isPositive)
                                    useDir.IJK(useDir.I * -1, useDir.J * -1, useDir.K * -1);
                                // The winning axis is flipped toward direction, its origin
                                // transform replaces trf, and its mid offset becomes nomshift.
                                trf = ComputeTransform(P2.OriginFeature, P2Direction, true, distBetweenOrigin);
                                movement.IJK(useDir.I * hlf, useDir.J * hlf, useDir.K * hlf);
                                nomshift = usedMid;
                                howmuch = hlf;
                                return;
                            }
                            useDir = secondDir;
                            if (useDir.IsValid && !isPositive1)
                                useDir.IJK(useDir.I * -1, useDir.J * -1, useDir.K * -1);
                            trf = ComputeTransform(secondDist.OriginFeature, secondDir, true, distBetweenOrigin);
                            movement.IJK(useDir.I * hlf1, useDir.J * hlf1, useDir.K * hlf1);
                            nomshift = usedMid1;
                            howmuch = hlf1;
                            return;
                        }
                    }
                    //There is a usable direction, if the vectors are not on the same orientation
                    else if (P2Direction.IsValid && secondDir.IsValid && Math.Abs(P2Direction.Dot(secondDir)) < cos10)
                    {
                        // Two crossing distance-between axes: the same base-plus-normal
                        // construction as the three-axis case, with one normal, normalToZone =
                        // (P2Direction × secondDir) × P2Direction.
                        GeoUnitVector useDir = direction;
                        double outer = 0, inner = 0;
                        double mid = 0;
                        DistanceBetween(P2, ref mid, ref outer, ref inner, theFeat.Feature);
                        double hlf = P2Direction.Dot(useDir) >= 0 ? outer - mid : mid - inner;
                        double usedMid = (outer + inner) / 2.0 - mid;
                        bool isInverse = DistanceBetweenDirectionVector(P2).Dot(P2Direction) < 0;
                        usedMid *= isInverse == (type == TaComputeType.Minimum) ? 1 : -1;
                        trf = ComputeTransform(P2.OriginFeature, P2Direction, true, distBetweenOrigin);
                        DistanceBetween(secondDist, ref mid, ref outer, ref inner, theFeat.Feature);
                        double hlf1 = secondDir.Dot(useDir) >= 0 ? outer - mid : mid - inner;
                        double usedMid1 = (outer + inner) / 2.0 - mid;
                        isInverse = DistanceBetweenDirectionVector(secondDist).Dot(secondDir) < 0;
                        usedMid1 *= isInverse == (type == TaComputeType.Minimum) ? 1 : -1;
                        trf = trf.Multiply(ComputeTransform(secondDist.OriginFeature, secondDir, true, distBetweenOrigin));
                        GeoUnitVector normalToZone = P2Direction.Cross(secondDir);
                        hlf *= useDir.Dot(P2Direction) > 0 ? 1 : -1;
                        normalToZone = normalToZone.Cross(P2Direction);
                        hlf1 /= Math.Abs(normalToZone.Dot(secondDir));
                        double side = hlf / Math.Abs(normalToZone.Dot(secondDir));
                        //Pythagoras
                        double rad = side * side - hlf * hlf;
                        double root = Math.Sqrt(rad < 0 ? 0 : rad);
                        hlf1 += root;
                        usedMid *= useDir.Dot(P2Direction) > 0 ? 1 : -1;
                        usedMid1 /= Math.Abs(normalToZone.Dot(secondDir));
                        side = usedMid / Math.Abs(normalToZone.Dot(secondDir));
                        //Pythagoras
                        rad = side * side - usedMid * usedMid;
                        root = Math.Sqrt(rad < 0 ? 0 : rad);
                        // pattern holds both signed mid offsets. Its projection nomshift, plus the
                        // cotangent term from usedMid, extends the normal reach before movement is
                        // assembled.
                        GeoVector pattern = new GeoVector(P2Direction.I * usedMid + normalToZone.I * usedMid1, P2Direction.J * usedMid + normalToZone.J * usedMid1, P2Direction.K * usedMid + normalToZone.K * usedMid1);
                        nomshift = Math.Abs(pattern.Dot(new GeoVector(useDir.I, useDir.J, useDir.K)));
                        hlf1 += nomshift + root;
                        hlf1 *= useDir.Dot(normalToZone) > 0 ? 1 : -1;
                        movement.IJK(P2Direction.I * hlf + normalToZone.I * hlf1, P2Direction.J * hlf + normalToZone.J * hlf1, P2Direction.K * hlf + normalToZone.K * hlf1);
                        howmuch = Math.Abs(movement.Dot(new GeoVector(useDir.I, useDir.J, useDir.K)));
                        return;
                    }
                    else
                    {
                        // Parallel or invalid axes: the smaller half-range of the two
                        // distance-between controls decides, and a tie goes to the second.
                        GeoUnitVector useDir = direction;
                        double outer = 0, inner = 0;
                        double mid = 0;
                        DistanceBetween(P2, ref mid, ref outer, ref inner, theFeat.Feature);
                        bool isPositive = P2Direction.Dot(useDir) >= 0;
                        double hlf = isPositive ? outer - mid : mid - inner;
                        double usedMid = (outer + inner) / 2.0 - mid;
                        DistanceBetween(secondDist, ref mid, ref outer, ref inner, theFeat.Feature);
                        bool isPositive1 = secondDir.Dot(useDir) >= 0;
                        double hlf1 = isPositive1 ? outer - mid : mid - inner;
                        double usedMid1 = (outer + inner) / 2.0 - mid;
                        if (hlf < hlf1)
                        {
                            useDir = P2Direction;
                            if (useDir.IsValid && !isPositive)
                                useDir.IJK(useDir.I * -1, useDir.J * -1, useDir.K * -1);
                            trf = ComputeTransform(P2.OriginFeature, P2Direction, true, distBetweenOrigin);
                            movement.IJK(useDir.I * hlf, useDir.J * hlf, useDir.K * hlf);
                            nomshift = usedMid;
                            howmuch = hlf;
                            return;
                        }
                        useDir = secondDir;
                        if (useDir.IsValid && !isPositive1)
                            useDir.IJK(useDir.I * -1, useDir.J * -1, useDir.K * -1);
                        trf = ComputeTransform(secondDist.OriginFeature, secondDir, true, distBetweenOrigin);
                        movement.IJK(useDir.I * hlf1, useDir.J * hlf1, useDir.K * hlf1);
                        nomshift = usedMid1;
                        howmuch = hlf1;
                        return;
                    }
                }
                else
                {
                    // tol2 is none of the handled types, null included, so P2 acts alone.
                    double outer = 0, mid = 0, inner = 0;
                    GeoUnitVector useDir = direction;
                    DistanceBetween(P2, ref mid, ref outer, ref inner, theFeat.Feature);
                    // isPositive must be taken from direction before useDir is replaced by
                    // P2Direction; otherwise the test would compare P2Direction with itself.
                    bool isPositive = P2Direction.Dot(useDir) >= 0;
                    useDir = P2Direction;
                    if (useDir.IsValid && !isPositive)
                        useDir.IJK(useDir.I * -1, useDir.J * -1, useDir.K * -1);
                    double hlf = isPositive ? outer - mid : mid - inner;
                    double usedMid = (outer + inner) / 2.0 - mid;
                    bool inv = DistanceBetweenDirectionVector(P2).Dot(P2Direction) < 0;
                    usedMid *= inv == (type == TaComputeType.Minimum) ? 1 : -1;
                    trf = ComputeTransform(P2.OriginFeature, P2Direction, true, distBetweenOrigin);
                    // Example: outer 10.3, inner 9.9 and mid 10.05, with direction along
                    // P2Direction, give hlf 0.25 and usedMid 0.05 before its sign step. movement
                    // is then 0.25 along P2Direction and howmuch is 0.25.
                    movement.IJK(useDir.I * hlf, useDir.J * hlf, useDir.K * hlf);
                    nomshift = usedMid;
                    howmuch = hlf;
                }
            }
        }
    }
}
