using System;
using PrizMetrik.GdtAnalysis;
using PrizMetrik.GdtAnalysisSupport;
using PrizMetrik.Geometry;

namespace SolidWorks.ToleranceAnalysisMinMax
{
    public partial class TaCreateActuals
    {
        private void AxisShift(TaComputeType type, GdtVerifiedFeature theFeat, GdtAnnotation tol1, GdtAnnotation tol2, GeoUnitVector axis, double nominal, bool canMCM, bool isInner, GeoUnitVector direction, ref double howmuch, ref double nomshift, ref GeoTransform trf, GeoVector movement, ref double datumShift, TaAssemblyFeature feature, ref bool canChangeSize, ref double radius, GdtAnnotationCollection additionalControls)
        {
            howmuch = 0.0;
            nomshift = 0.0;
            ComputeFeatureLimits(theFeat, nominal, false, feature);
            GeoPoint actDatumOrigin = new GeoPoint();
            GeoUnitVector actDatumAxis = new GeoUnitVector();
            if (theFeat.Feature.DistanceBetweenOriginData(GdtActualNominal.ACTUAL, actDatumOrigin, actDatumAxis) != GdtFeature.GdtDistanceBetweenOriginType.PLANE_ORIGIN)
                actDatumOrigin = null;

            // Positional case. Not handling runout case yet.
            // (Projected) Profile positional case does not uses datum axis shift.
            if (AxisShiftPos(tol1) && !(feature.SizeDimension is GdtProfile && tol1 is GdtProfile))
            {
                GdtWithDatums twd = tol1 as GdtWithDatums;
                trf = ComputeTransform(twd, direction, axis, null, ref datumShift, additionalControls, _computation.Measurement.DoOrientations);
                // Bonus
                GdtMCM mod = AxisShiftModifier(tol1);
                double s = AxisShiftTolerance(tol1);
                double bonus = ComputeMcmBonus(theFeat, mod, nominal, canMCM, isInner, false, ref canChangeSize, ref radius);
                if (bonus != 0.0 && feature.SizeDimension != null)
                    additionalControls.Add(feature.SizeDimension);

                // (Projected) Profile positional case shift case does not uses datum axis shift.
                if (AxisShiftPos(tol2) && !(feature.SizeDimension is GdtProfile && tol2 is GdtProfile)) // At least one tolerance is positionnal
                {
                    GdtMCM mod2 = AxisShiftModifier(tol2);
                    double s2 = AxisShiftTolerance(tol2);

                    // Bonus
                    double bonus2 = ComputeMcmBonus(theFeat, mod2, nominal, canMCM, isInner, false, ref canChangeSize, ref radius);
                    if (bonus2 != 0.0 && feature.SizeDimension != null)
                        additionalControls.Add(feature.SizeDimension);

                    GdtPosition.GdtPositionZoneType zonetype = AxisShiftZoneType(tol1);
                    GdtPosition.GdtPositionZoneType zonetype2 = AxisShiftZoneType(tol2);
                    if (zonetype == zonetype2 && zonetype == GdtPosition.GdtPositionZoneType.CYLINDRICAL) // axial zone
                    {
                        // Use both tolerances
                        howmuch = (s2 + bonus2) / 2.0;

                        // Unless mcm forces to choose one...
                        if (s + bonus < s2 + bonus2)
                            howmuch = (s + bonus) / 2.0;

                        GeoUnitVector ma = axis.Cross(direction);
                        if (ma.IsValid)
                        {
                            ma = ma.Cross(axis);
                            movement.IJK(ma.I * howmuch, ma.J * howmuch, ma.K * howmuch);
                        }

                        if (isFrom)
                            // This transform in this case is only used for computing feature datum shift.
                            // The feature transform is calculated with patterns apart.
                            return;

                        // Compute datum shift for patterned features.
                        bool foundFrom = false;
                        for (int j = 0; !foundFrom && j < fromPatterns.Count; ++j)
                            if (fromPatterns[j].Feature.Equals(twd.Feature))
                            {
                                foundFrom = true;
                                trf = fromPatterns[j].OriginTransform;
                                datumShift = 0.0;
                            }

                        if (foundFrom)
                            return; 
                    }
                    else if (zonetype == zonetype2 && zonetype == GdtPosition.GdtPositionZoneType.PLANAR) // planar zone
                    {
                        GeoVector azonevec = AxisShiftPlanarVector(tol1);
                        GeoVector azonevec2 = AxisShiftPlanarVector(tol2);
                        GeoUnitVector azonesurface = new GeoUnitVector(azonevec.I, azonevec.J, azonevec.K);
                        GeoUnitVector azonesurface2 = new GeoUnitVector(azonevec2.I, azonevec2.J, azonevec2.K);
                        if (azonesurface.IsValid && azonesurface2.IsValid && Math.Abs(azonesurface.Dot(azonesurface2)) < cos10)
                        {
                            // First shift by max(si)/2, both on nom and member direction (pythagore needed)

                            GeoUnitVector ma = axis.Cross(direction);
                            azonesurface = axis.Cross(azonesurface);
                            azonesurface2 = axis.Cross(azonesurface2);
                            if (!ma.IsValid || !azonesurface.IsValid || !azonesurface2.IsValid)
                                return; // An axis is not normal to its movement's direction

                            ma = ma.Cross(axis);
                            azonesurface = azonesurface.Cross(axis);
                            azonesurface2 = azonesurface2.Cross(axis);

                            // on nom axis or direction
                            double nom1 = (s + bonus) / 2.0 * (ma.Dot(azonesurface) > 0.0 ? 1.0 : -1.0);

                            // then normally to the nom axis, using radius is needed, otherwise too, need pythagore
                            GeoUnitVector onmdirection = azonesurface.Cross(azonesurface2);
                            onmdirection = onmdirection.Cross(azonesurface);

                            double on = (s2 + bonus2) / 2.0 / Math.Abs(onmdirection.Dot(azonesurface2));
                            double cateta2 = (s + bonus) / 2.0 / Math.Abs(onmdirection.Dot(azonesurface2)); // Avoid issues when members shifts between nom and on directions
                            double soquequeda = cateta2 * cateta2 - nom1 * nom1;
                            double cateta1 = Math.Sqrt(soquequeda < 0.0 ? 0.0 : soquequeda); // Avoid issues when member shifts any distance
                            // Max shift on normal axis
                            on += cateta1;
                            on *= ma.Dot(onmdirection) > 0.0 ? 1.0 : -1.0;

                            movement.IJK(azonesurface.I * nom1 + onmdirection.I * on, azonesurface.J * nom1 + onmdirection.J * on, azonesurface.K * nom1 + onmdirection.K * on);
                            howmuch = Math.Abs(movement.Dot(new GeoVector(ma.I, ma.J, ma.K)));

                            if (isFrom)
                                // This transform in this case is only used for computing feature datum shift.
                                // The feature transform is calculated with patterns apart.
                                return;

                            // Compute datum shift for patterned features.
                            bool foundFrom = false;
                            for (int j = 0; !foundFrom && j < fromPatterns.Count; ++j)
                                if (fromPatterns[j].Feature.Equals(twd.Feature))
                                {
                                    foundFrom = true;
                                    trf = fromPatterns[j].OriginTransform;
                                    datumShift = 0.0;
                                }

                            if (foundFrom)
                                return; // Pattern found!
                        }
                        else
                        {
                            howmuch = (s2 + bonus2) / 2.0; // Choosing tolerance
                            if (s + bonus < s2 + bonus2)
                                howmuch = (s + bonus) / 2.0;
                            GeoUnitVector ndirection = axis.Cross(azonesurface);
                            if (ndirection.IsValid)
                            {
                                ndirection = ndirection.Cross(axis);
                                if (ndirection.Dot(direction) < 0.0)
                                    ndirection.IJK(ndirection.I * -1.0, ndirection.J * -1.0, ndirection.K * -1.0); // Reversed direction
                                movement.IJK(ndirection.I * howmuch, ndirection.J * howmuch, ndirection.K * howmuch);
                            }

                            if (isFrom)
                                // This transform in this case is only used for computing feature datum shift.
                                // The feature transform is calculated with patterns apart.
                                return;

                            // Compute datum shift for patterned features.
                            bool foundFrom = false;
                            for (int j = 0; !foundFrom && j < fromPatterns.Count; ++j)
                                if (fromPatterns[j].Feature.Equals(twd.Feature))
                                {
                                    foundFrom = true;
                                    trf = fromPatterns[j].OriginTransform;
                                    datumShift = 0.0;
                                }

                            if (foundFrom)
                                return; // Pattern found!
                        }
                    }

                    return;
                }

                // Just tolerance1
                if (tol2 is GdtCompositePosition) // Uses lower-tiers only.
                {
                    GdtCompositePosition composite2 = tol2 as GdtCompositePosition;
                    double s2 = ComputeMcmBonus(theFeat, composite2.Modifier, nominal, canMCM, isInner, false, ref canChangeSize, ref radius); // Uses lower-tiers only.
                    if (s2 != 0.0 && feature.SizeDimension != null)
                        additionalControls.Add(feature.SizeDimension);

                    GdtPosition.GdtPositionZoneType zonetype = AxisShiftZoneType(tol1);

                    if (zonetype == composite2.ZoneType && zonetype == GdtPosition.GdtPositionZoneType.CYLINDRICAL) // axial zone
                    {
                        // Use both tolerances
                        howmuch = (composite2.Tolerance + s2) / 2.0;

                        // Unless mcm forces to choose one...
                        if (s + bonus < composite2.Tolerance + s2)
                            howmuch = (s + bonus) / 2.0;

                        GeoUnitVector ma = axis.Cross(direction);
                        if (ma.IsValid)
                        {
                            ma = ma.Cross(axis);
                            movement.IJK(ma.I * howmuch, ma.J * howmuch, ma.K * howmuch);
                        }
                        if (isFrom)
                            // This transform in this case is only used for computing feature datum shift.
                            // The feature transform is calculated with patterns apart.
                            return;

                        // Compute datum shift for patterned features.
                        bool foundFrom = false;
                        for (int j = 0; !foundFrom && j < fromPatterns.Count; ++j)
                            if (fromPatterns[j].Feature.Equals(tol1.Feature))
                            {
                                foundFrom = true;
                                trf = fromPatterns[j].OriginTransform;
                                datumShift = 0.0;
                            }

                        if (!foundFrom)
                            return; // No pattern found

                        // It is used just lower tier. In fact, should be the absolute lower
                        // of all the patterns. Skipped for simplicity.
                        s2 = ComputeMcmBonus(theFeat, composite2.ModifierLowerTier, nominal, canMCM, isInner, false, ref canChangeSize, ref radius);
                        if (s2 != 0.0 && feature.SizeDimension != null)
                            additionalControls.Add(feature.SizeDimension);

                        // Bonus applied if fits.
                        howmuch = (composite2.ToleranceLowerTier + s2) / 2.0;

                        // Unless mcm forces to choose one...
                        if (s + bonus < composite2.ToleranceLowerTier + s2)
                            howmuch = (s + bonus) / 2.0;

                        ma = axis.Cross(direction);
                        if (ma.IsValid)
                        {
                            ma = ma.Cross(axis);
                            movement.IJK(ma.I * howmuch, ma.J * howmuch, ma.K * howmuch);
                        }
                        return;
                    }
                    else if (zonetype == composite2.ZoneType && zonetype == GdtPosition.GdtPositionZoneType.PLANAR) // planar zone
                    {
                        GeoVector azonevec = AxisShiftPlanarVector(tol1);
                        GeoVector azonevec2 = composite2.GetPlanarZoneVector();
                        GeoUnitVector azonesurface = new GeoUnitVector(azonevec.I, azonevec.J, azonevec.K);
                        GeoUnitVector azonesurface2 = new GeoUnitVector(azonevec2.I, azonevec2.J, azonevec2.K);
                        if (azonesurface.IsValid && azonesurface2.IsValid && Math.Abs(azonesurface.Dot(azonesurface2)) < cos10)
                        {
                            // First shift by max(si)/2, both on nom and member direction (pythagore needed)

                            GeoUnitVector ma = axis.Cross(direction);
                            azonesurface = axis.Cross(azonesurface);
                            azonesurface2 = axis.Cross(azonesurface2);
                            if (!ma.IsValid || !azonesurface.IsValid || !azonesurface2.IsValid)
                                return; // An axis is not normal to its movement's direction

                            ma = ma.Cross(axis);
                            azonesurface = azonesurface.Cross(axis);
                            azonesurface2 = azonesurface2.Cross(axis);

                            // on nom axis or direction
                            double nom1 = (s + bonus) / 2.0 * (ma.Dot(azonesurface) > 0.0 ? 1.0 : -1.0);

                            // then normally to the nom axis, using radius is needed, otherwise too, need pythagore
                            GeoUnitVector onmdirection = azonesurface.Cross(azonesurface2);
                            onmdirection = onmdirection.Cross(azonesurface);

                            double on = (composite2.Tolerance + s2) / 2.0 / Math.Abs(onmdirection.Dot(azonesurface2));
                            double cateta2 = (s + bonus) / 2.0 / Math.Abs(onmdirection.Dot(azonesurface2)); // Avoid issues when members shifts between nom and on directions
                            double soquequeda = cateta2 * cateta2 - nom1 * nom1;
                            double cateta1 = Math.Sqrt(soquequeda < 0.0 ? 0.0 : soquequeda); // Avoid issues when member shifts any distance
                            // Max shift on normal axis
                            on += cateta1;
                            on *= ma.Dot(onmdirection) > 0.0 ? 1.0 : -1.0;

                            movement.IJK(azonesurface.I * nom1 + onmdirection.I * on, azonesurface.J * nom1 + onmdirection.J * on, azonesurface.K * nom1 + onmdirection.K * on);
                            howmuch = Math.Abs(movement.Dot(new GeoVector(ma.I, ma.J, ma.K)));

                            if (isFrom)
                                // This transform in this case is only used for computing feature datum shift.
                                // The feature transform is calculated with patterns apart.
                                return;

                            // Compute datum shift for patterned features.
                            bool foundFrom = false;
                            for (int j = 0; !foundFrom && j < fromPatterns.Count; ++j)
                                if (fromPatterns[j].Feature.Equals(tol1.Feature))
                                {
                                    foundFrom = true;
                                    trf = fromPatterns[j].OriginTransform;
                                    datumShift = 0.0;
                                }

                            if (!foundFrom)
                                return; // No pattern found

                            // It is used just lower tier. In fact, should be the absolute lower
                            // of all the patterns. Skipped for simplicity.
                            s2 = ComputeMcmBonus(theFeat, composite2.ModifierLowerTier, nominal, canMCM, isInner, false, ref canChangeSize, ref radius);
                            if (s2 != 0.0 && feature.SizeDimension != null)
                                additionalControls.Add(feature.SizeDimension);

                            // then normally to the nom axis, using radius is needed, otherwise too, need pythagore
                            on = (composite2.ToleranceLowerTier + s2) / 2.0 / Math.Abs(onmdirection.Dot(azonesurface2));
                            // Max shift on normal axis
                            on += cateta1;
                            on *= ma.Dot(onmdirection) > 0.0 ? 1.0 : -1.0;

                            movement.IJK(azonesurface.I * nom1 + onmdirection.I * on, azonesurface.J * nom1 + onmdirection.J * on, azonesurface.K * nom1 + onmdirection.K * on);
                            howmuch = Math.Abs(movement.Dot(new GeoVector(ma.I, ma.J, ma.K)));
                            return;
                        }
                        else // Not contained tolerance zones, first one will apply (constraint only applies to plug features).
                        {
                            howmuch = (composite2.Tolerance + s2) / 2.0; // Choosing tolerance
                            if (s + bonus < composite2.Tolerance + s2)
                                howmuch = (s + bonus) / 2.0;
                            GeoUnitVector ndirection = axis.Cross(azonesurface);
                            if (ndirection.IsValid)
                            {
                                ndirection = ndirection.Cross(axis);
                                if (ndirection.Dot(direction) < 0.0)
                                    ndirection.IJK(ndirection.I * -1.0, ndirection.J * -1.0, ndirection.K * -1.0); // Reversed direction
                                movement.IJK(ndirection.I * howmuch, ndirection.J * howmuch, ndirection.K * howmuch);
                            }

                            if (isFrom)
                                // This transform in this case is only used for computing feature datum shift.
                                // The feature transform is calculated with patterns apart.
                                return;

                            bool foundFrom = false;
                            for (int j = 0; !foundFrom && j < fromPatterns.Count; ++j)
                                if (fromPatterns[j].Feature.Equals(tol1.Feature))
                                {
                                    foundFrom = true;
                                    trf = fromPatterns[j].OriginTransform;
                                    datumShift = 0.0;
                                }

                            if (!foundFrom)
                                return; // No pattern found

                            // It is used just lower tier. In fact, should be the absolute lower
                            // of all the patterns. Skipped for simplicity.
                            s2 = ComputeMcmBonus(theFeat, composite2.ModifierLowerTier, nominal, canMCM, isInner, false, ref canChangeSize, ref radius);
                            if (s2 != 0.0 && feature.SizeDimension != null)
                                additionalControls.Add(feature.SizeDimension);

                            // Bigger tolerance zone, now...
                            howmuch = (composite2.ToleranceLowerTier + s2) / 2.0;

                            // Unless mcm forces to choose one...
                            if (s + bonus < composite2.ToleranceLowerTier + s2)
                                howmuch = (s + bonus) / 2.0;
                            ndirection = axis.Cross(direction);
                            if (ndirection.IsValid)
                            {
                                ndirection = ndirection.Cross(axis);
                                movement.IJK(ndirection.I * howmuch, ndirection.J * howmuch, ndirection.K * howmuch);
                            }
                            return;
                        }
                    }
                }
                // Last possibility is a distance between, but in this case,
                // tol1 applies to features, and tol2 to datum feature.
                else if (tol2 is GdtDistanceBetween) // Positionnal distance between.
                {
                    GdtDistanceBetween dist2 = tol2 as GdtDistanceBetween;
                    ComputeDistB(theFeat, dist2, direction, ref canChangeSize, ref radius);

                    if (AxisShiftZoneType(tol1) == GdtPosition.GdtPositionZoneType.PLANAR) // planar zone
                    {
                        GeoVector azonevec = AxisShiftPlanarVector(tol1);
                        GeoUnitVector azonesurface = new GeoUnitVector(azonevec.I, azonevec.J, azonevec.K);
                        GeoUnitVector azonesurface2 = DistanceBetweenDirectionVector(dist2);
                        if (azonesurface.IsValid && azonesurface2.IsValid && Math.Abs(azonesurface.Dot(azonesurface2)) < cos10)
                        {
                            GeoUnitVector ma = axis.Cross(direction);
                            azonesurface = axis.Cross(azonesurface);
                            azonesurface2 = axis.Cross(azonesurface2);
                            if (!ma.IsValid || !azonesurface.IsValid || !azonesurface2.IsValid)
                                return; // An axis is not normal to its movement's direction

                            ma = ma.Cross(axis);
                            azonesurface = azonesurface.Cross(axis);
                            azonesurface2 = azonesurface2.Cross(axis);

                            double m1 = 0.0, m2 = 0.0, mindist2 = 0.0;
                            double nom = (s + bonus) / 2.0 * (ma.Dot(azonesurface) > 0.0 ? 1.0 : -1.0);
                            double nom1 = 0.0;
                            DistanceBetween(dist2, ref mindist2, ref m1, ref m2, theFeat.Feature);
                            double on = azonesurface2.Dot(ma) > 0.0 || (!(azonesurface2.Dot(ma) < 0.0) && _computation.Measurement.Direction.Dot(direction) > 0.0) ? m1 - mindist2 : mindist2 - m2;
                            // Shift using " ( Max + Min) / 2.0" like methods.
                            double onshift = (m1 + m2) / 2.0 - mindist2;
                            bool flip = DistanceBetweenDirectionVector(dist2).Dot(azonesurface) < 0.0;
                            onshift *= flip == (type == TaComputeType.Minimum) ? 1.0 : -1.0;
                            trf = trf.Multiply(ComputeTransform(dist2.OriginFeature, azonesurface2, true, actDatumOrigin));

                            // then normally to the nom axis, using radius is needed, otherwise too, need pythagore
                            GeoUnitVector onmdirection = azonesurface.Cross(azonesurface2);
                            nom *= ma.Dot(azonesurface) > 0.0 ? 1.0 : -1.0;
                            onmdirection = onmdirection.Cross(azonesurface);
                            on /= Math.Abs(onmdirection.Dot(azonesurface2));
                            double cateta2 = nom / Math.Abs(onmdirection.Dot(azonesurface2));
                            double soquequeda = cateta2 * cateta2 - nom * nom;
                            double cateta1 = Math.Sqrt(soquequeda < 0.0 ? 0.0 : soquequeda); // Avoid issues when member shifts any distance
                            // Max shift on normal axis
                            on += cateta1;
                            nom1 *= ma.Dot(azonesurface) > 0.0 ? 1.0 : -1.0;
                            onshift /= Math.Abs(onmdirection.Dot(azonesurface2));
                            cateta2 = nom1 / Math.Abs(onmdirection.Dot(azonesurface2));
                            soquequeda = cateta2 * cateta2 - nom1 * nom1;
                            cateta1 = Math.Sqrt(soquequeda < 0.0 ? 0.0 : soquequeda);

                            // Check tolerance...
                            GeoVector fm = new GeoVector(azonesurface.I * nom1 + onmdirection.I * onshift, azonesurface.J * nom1 + onmdirection.J * onshift, azonesurface.K * nom1 + onmdirection.K * onshift);
                            nomshift = Math.Abs(fm.Dot(new GeoVector(ma.I, ma.J, ma.K)));
                            on += nomshift + cateta1;

                            on *= ma.Dot(onmdirection) > 0.0 ? 1.0 : -1.0;
                            movement.IJK(azonesurface.I * nom + onmdirection.I * on, azonesurface.J * nom + onmdirection.J * on, azonesurface.K * nom + onmdirection.K * on);
                            howmuch = Math.Abs(movement.Dot(new GeoVector(ma.I, ma.J, ma.K)));

                            if (isFrom)
                                // This transform in this case is only used for computing feature datum shift.
                                // The feature transform is calculated with patterns apart.
                                return;

                            // Compute datum shift for patterned features.
                            bool foundFrom = false;
                            for (int j = 0; !foundFrom && j < fromPatterns.Count; ++j)
                                if (fromPatterns[j].Feature.Equals(tol1.Feature))
                                {
                                    foundFrom = true;
                                    trf = fromPatterns[j].OriginTransform;
                                    datumShift = 0.0;
                                }
                        }
                        else // Not contained tolerance zones, first one will apply.
                        {
                            azonesurface = axis.Cross(azonesurface);
                            azonesurface2 = axis.Cross(azonesurface2);
                            GeoUnitVector maxdir = axis.Cross(direction);
                            maxdir = maxdir.Cross(axis);
                            double m1 = 0.0, m2 = 0.0, mindist2 = 0.0;
                            // Check sign.
                            bool sameway = azonesurface.Dot(maxdir) > 0.0 || (!(azonesurface.Dot(maxdir) < 0.0) && _computation.Measurement.Direction.Dot(direction) > 0.0);
                            double mindist = (s + bonus) / 2.0 * (maxdir.Dot(azonesurface) > 0.0 ? 1.0 : -1.0); // Force gap misalignment
                            double membershift = 0.0;
                            DistanceBetween(dist2, ref mindist2, ref m1, ref m2, theFeat.Feature);
                            bool sameway2 = azonesurface2.Dot(maxdir) > 0.0 || (!(azonesurface2.Dot(maxdir) < 0.0) && _computation.Measurement.Direction.Dot(direction) > 0.0);
                            double mindist3 = sameway2 ? m1 - mindist2 : mindist2 - m2;
                            double mindist4 = (m1 + m2) / 2.0 - mindist2;
                            bool flip = DistanceBetweenDirectionVector(dist2).Dot(azonesurface) < 0.0;
                            mindist4 *= flip == (type == TaComputeType.Minimum) ? 1.0 : -1.0;
                            if (mindist < mindist3) // Move member, by normal datum
                            {
                                maxdir = axis.Cross(azonesurface);
                                if (maxdir.IsValid)
                                {
                                    maxdir = maxdir.Cross(axis);
                                    if (!sameway)
                                        maxdir.IJK(maxdir.I * -1.0, maxdir.J * -1.0, maxdir.K * -1.0);
                                }
                                movement.IJK(maxdir.I * mindist, maxdir.J * mindist, maxdir.K * mindist);
                                nomshift = membershift;
                                howmuch = mindist;
                            }
                            else // Shift extreme member to datum measured direction, applying shifting in datum.
                            {
                                maxdir = axis.Cross(azonesurface2);
                                if (maxdir.IsValid)
                                {
                                    maxdir = maxdir.Cross(axis);
                                    if (!sameway2)
                                        maxdir.IJK(maxdir.I * -1.0, maxdir.J * -1.0, maxdir.K * -1.0);
                                }
                                trf = ComputeTransform(dist2.OriginFeature, azonesurface2, true, actDatumOrigin);
                                movement.IJK(maxdir.I * mindist3, maxdir.J * mindist3, maxdir.K * mindist3);
                                nomshift = mindist4;
                                howmuch = mindist3;
                            }
                            if (isFrom)
                                // This transform in this case is only used for computing feature datum shift.
                                // The feature transform is calculated with patterns apart.
                                return;

                            // Compute datum shift for patterned features.
                            bool foundFrom = false;
                            for (int j = 0; !foundFrom && j < fromPatterns.Count; ++j)
                                if (fromPatterns[j].Feature.Equals(tol1.Feature))
                                {
                                    foundFrom = true;
                                    trf = fromPatterns[j].OriginTransform;
                                    datumShift = 0.0;
                                }
                        }
                    }
                    else
                    {
                        // Last possibility, not aligned zones.
                        // Balance both, that is mean, and use middle point of measured values
                        // to perform other kind of shift.
                        double mindist = (s + bonus) / 2.0; // Force gap misalignment
                        double m1 = 0.0, m2 = 0.0, m3 = 0.0;
                        GeoUnitVector mindir = DistanceBetweenDirectionVector(dist2);
                        mindir = axis.Cross(mindir);
                        GeoUnitVector maxdir = axis.Cross(direction);
                        // Check sign.
                        double mindist3 = mindir.Dot(maxdir) > 0.0 || (!(mindir.Dot(maxdir) < 0.0) && _computation.Measurement.Direction.Dot(direction) > 0.0) ? m1 - m3 : m3 - m2;
                        double mindist4 = (m1 + m2) / 2.0 - m3;
                        bool flip = DistanceBetweenDirectionVector(dist2).Dot(mindir) < 0.0;
                        mindist4 *= flip == (type == TaComputeType.Minimum) ? 1.0 : -1.0;
                        if (mindist < mindist3) // Move member, by normal datum
                        {
                            if (maxdir.IsValid)
                            {
                                maxdir = maxdir.Cross(axis);
                                howmuch = mindist;
                                movement.IJK(maxdir.I * howmuch, maxdir.J * howmuch, maxdir.K * howmuch);
                            }
                        }
                        else // Shift extreme member to datum measured direction, applying shifting in datum.
                        {
                            maxdir = axis.Cross(mindir);
                            if (maxdir.IsValid)
                                maxdir = maxdir.Cross(axis);
                            trf = ComputeTransform(dist2.OriginFeature, mindir, true, actDatumOrigin);
                            movement.IJK(maxdir.I * mindist3, maxdir.J * mindist3, maxdir.K * mindist3);
                            nomshift = mindist4;
                            howmuch = mindist3;
                        }
                        if (isFrom)
                            // This transform in this case is only used for computing feature datum shift.
                            // The feature transform is calculated with patterns apart.
                            return;

                        // Compute datum shift for patterned features.
                        bool foundFrom = false;
                        for (int j = 0; !foundFrom && j < fromPatterns.Count; ++j)
                            if (fromPatterns[j].Feature.Equals(tol1.Feature))
                            {
                                foundFrom = true;
                                trf = fromPatterns[j].OriginTransform;
                                datumShift = 0.0;
                            }
                    }
                }
            }
            else if (tol1 is GdtCompositePosition) // The rest will uses top-tiers, except distance between child
            {
                GdtCompositePosition composite = tol1 as GdtCompositePosition;
                trf = ComputeTransform(composite, direction, axis, null, ref datumShift, additionalControls, _computation.Measurement.DoOrientations);

                // Uses top tier with bonus.
                double s = ComputeMcmBonus(theFeat, composite.Modifier, nominal, canMCM, isInner, false, ref canChangeSize, ref radius);
                if (s != 0.0 && feature.SizeDimension != null)
                    additionalControls.Add(feature.SizeDimension);

                if (AxisShiftPos(tol2)) // Positionnal
                {
                    GdtMCM mod2 = AxisShiftModifier(tol2);
                    double s2 = AxisShiftTolerance(tol2);
                    GdtPosition.GdtPositionZoneType zonetype2 = AxisShiftZoneType(tol2);

                    // Bonus
                    double bonus2 = ComputeMcmBonus(theFeat, mod2, nominal, canMCM, isInner, false, ref canChangeSize, ref radius);
                    if (bonus2 != 0.0 && feature.SizeDimension != null)
                        additionalControls.Add(feature.SizeDimension);

                    if (composite.ZoneType == zonetype2 && composite.ZoneType == GdtPosition.GdtPositionZoneType.CYLINDRICAL) // axial zone
                    {
                        // Use both tolerances
                        howmuch = (s2 + bonus2) / 2.0;

                        // Unless mcm forces to choose one...
                        if (composite.Tolerance + s < s2 + bonus2)
                            howmuch = (composite.Tolerance + s) / 2.0;

                        GeoUnitVector ma = axis.Cross(direction);
                        if (ma.IsValid)
                        {
                            ma = ma.Cross(axis);
                            movement.IJK(ma.I * howmuch, ma.J * howmuch, ma.K * howmuch);
                        }

                        if (isFrom)
                            // This transform in this case is only used for computing feature datum shift.
                            // The feature transform is calculated with patterns apart.
                            return;

                        // Compute datum shift for patterned features.
                        bool foundFrom = false;
                        for (int j = 0; !foundFrom && j < fromPatterns.Count; ++j)
                            if (fromPatterns[j].Feature.Equals(composite.Feature))
                            {
                                foundFrom = true;
                                trf = fromPatterns[j].OriginTransform;
                                datumShift = 0.0;
                            }

                        if (!foundFrom)
                            return; // No pattern found

                        // Second call for lower tier only
                        s = ComputeMcmBonus(theFeat, composite.ModifierLowerTier, nominal, canMCM, isInner, false, ref canChangeSize, ref radius);
                        if (s != 0.0 && feature.SizeDimension != null)
                            additionalControls.Add(feature.SizeDimension);

                        // Bonus applied if fits.
                        howmuch = (s2 + bonus2) / 2.0;

                        // Unless mcm forces to choose one...
                        if (composite.ToleranceLowerTier + s < s2 + bonus2)
                            howmuch = (composite.ToleranceLowerTier + s) / 2.0;

                        ma = axis.Cross(direction);
                        if (ma.IsValid)
                        {
                            ma = ma.Cross(axis);
                            movement.IJK(ma.I * howmuch, ma.J * howmuch, ma.K * howmuch);
                        }
                    }
                    else if (composite.ZoneType == zonetype2 && composite.ZoneType == GdtPosition.GdtPositionZoneType.PLANAR) // planar zone
                    {
                        GeoVector azonevec = composite.GetPlanarZoneVector();
                        GeoVector azonevec2 = AxisShiftPlanarVector(tol2);
                        GeoUnitVector azonesurface = new GeoUnitVector(azonevec.I, azonevec.J, azonevec.K);
                        GeoUnitVector azonesurface2 = new GeoUnitVector(azonevec2.I, azonevec2.J, azonevec2.K);
                        if (azonesurface.IsValid && azonesurface2.IsValid && Math.Abs(azonesurface.Dot(azonesurface2)) < cos10)
                        {
                            // First shift by max(si)/2, both on nom and member direction (pythagore needed)

                            GeoUnitVector ma = axis.Cross(direction);
                            azonesurface = axis.Cross(azonesurface);
                            azonesurface2 = axis.Cross(azonesurface2);
                            if (!ma.IsValid || !azonesurface.IsValid || !azonesurface2.IsValid)
                                return; // An axis is not normal to its movement's direction

                            ma = ma.Cross(axis);
                            azonesurface = azonesurface.Cross(axis);
                            azonesurface2 = azonesurface2.Cross(axis);

                            // on nom axis or direction
                            double nom1 = (composite.Tolerance + s) / 2.0 * (ma.Dot(azonesurface) > 0.0 ? 1.0 : -1.0);

                            // then normally to the nom axis, using radius is needed, otherwise too, need pythagore
                            GeoUnitVector onmdirection = azonesurface.Cross(azonesurface2);
                            onmdirection = onmdirection.Cross(azonesurface);

                            double on = (s2 + bonus2) / 2.0 / Math.Abs(onmdirection.Dot(azonesurface2));
                            double cateta2 = (s + composite.Tolerance) / 2.0 / Math.Abs(onmdirection.Dot(azonesurface2)); // Avoid issues when members shifts between nom and on directions
                            double soquequeda = cateta2 * cateta2 - nom1 * nom1;
                            double cateta1 = Math.Sqrt(soquequeda < 0.0 ? 0.0 : soquequeda); // Avoid issues when member shifts any distance
                            // Max shift on normal axis
                            on += cateta1;
                            on *= ma.Dot(onmdirection) > 0.0 ? 1.0 : -1.0;

                            movement.IJK(azonesurface.I * nom1 + onmdirection.I * on, azonesurface.J * nom1 + onmdirection.J * on, azonesurface.K * nom1 + onmdirection.K * on);
                            howmuch = Math.Abs(movement.Dot(new GeoVector(ma.I, ma.J, ma.K)));

                            if (isFrom)
                                // This transform in this case is only used for computing feature datum shift.
                                // The feature transform is calculated with patterns apart.
                                return;

                            // Compute datum shift for patterned features.
                            bool foundFrom = false;
                            for (int j = 0; !foundFrom && j < fromPatterns.Count; ++j)
                                if (fromPatterns[j].Feature.Equals(composite.Feature))
                                {
                                    foundFrom = true;
                                    trf = fromPatterns[j].OriginTransform;
                                    datumShift = 0.0;
                                }

                            if (!foundFrom)
                                return; // No pattern found

                            // Second call for lower tier only
                            s = ComputeMcmBonus(theFeat, composite.ModifierLowerTier, nominal, canMCM, isInner, false, ref canChangeSize, ref radius);
                            if (s != 0.0 && feature.SizeDimension != null)
                                additionalControls.Add(feature.SizeDimension);

                            // First shift by max(si)/2, both on nom and member direction (pythagore needed)

                            // on nom axis or direction
                            nom1 = (composite.ToleranceLowerTier + s) / 2.0 * (ma.Dot(azonesurface) > 0.0 ? 1.0 : -1.0);

                            // then normally to the nom axis, using radius is needed, otherwise too, need pythagore
                            on = (s2 + bonus2) / 2.0 / Math.Abs(onmdirection.Dot(azonesurface2));
                            cateta2 = (composite.ToleranceLowerTier + s) / 2.0 / Math.Abs(onmdirection.Dot(azonesurface2)); // Avoid issues when members shifts between nom and on directions
                            soquequeda = cateta2 * cateta2 - nom1 * nom1;
                            cateta1 = Math.Sqrt(soquequeda < 0.0 ? 0.0 : soquequeda); // Avoid issues when member shifts any distance
                            // Max shift on normal axis
                            on += cateta1;
                            on *= ma.Dot(onmdirection) > 0.0 ? 1.0 : -1.0;

                            movement.IJK(azonesurface.I * nom1 + onmdirection.I * on, azonesurface.J * nom1 + onmdirection.J * on, azonesurface.K * nom1 + onmdirection.K * on);
                            howmuch = Math.Abs(movement.Dot(new GeoVector(ma.I, ma.J, ma.K)));
                        }
                        else // Not contained tolerance zones, first one will apply.
                        {
                            howmuch = (s2 + bonus2) / 2.0; // Choosing tolerance
                            if (composite.Tolerance + s < s2 + bonus2)
                                howmuch = (composite.Tolerance + s) / 2.0;
                            GeoUnitVector ndirection = axis.Cross(azonesurface);
                            if (ndirection.IsValid)
                            {
                                ndirection = ndirection.Cross(axis);
                                if (ndirection.Dot(direction) < 0.0)
                                    ndirection.IJK(ndirection.I * -1.0, ndirection.J * -1.0, ndirection.K * -1.0); // Reversed direction
                                movement.IJK(ndirection.I * howmuch, ndirection.J * howmuch, ndirection.K * howmuch);
                            }

                            if (isFrom)
                                // This transform in this case is only used for computing feature datum shift.
                                // The feature transform is calculated with patterns apart.
                                return;

                            // Compute datum shift for patterned features.
                            bool foundFrom = false;
                            for (int j = 0; !foundFrom && j < fromPatterns.Count; ++j)
                                if (fromPatterns[j].Feature.Equals(composite.Feature))
                                {
                                    foundFrom = true;
                                    trf = fromPatterns[j].OriginTransform;
                                    datumShift = 0.0;
                                }

                            if (!foundFrom)
                                return; // No pattern found

                            // Second call for lower tier only
                            s = ComputeMcmBonus(theFeat, composite.ModifierLowerTier, nominal, canMCM, isInner, false, ref canChangeSize, ref radius);
                            if (s != 0.0 && feature.SizeDimension != null)
                                additionalControls.Add(feature.SizeDimension);

                            // Bigger tolerance zone, now...
                            howmuch = (s2 + bonus2) / 2.0;

                            // Unless mcm forces to choose one...
                            if (composite.ToleranceLowerTier + s < s2 + bonus2)
                                howmuch = (composite.ToleranceLowerTier + s) / 2.0;
                            ndirection = axis.Cross(direction);
                            if (ndirection.IsValid)
                            {
                                ndirection = ndirection.Cross(axis);
                                movement.IJK(ndirection.I * howmuch, ndirection.J * howmuch, ndirection.K * howmuch);
                            }
                        }
                    }
                }
                else if (tol2 is GdtCompositePosition) // Uses both tiers.
                {
                    GdtCompositePosition composite2 = tol2 as GdtCompositePosition;
                    double s2 = ComputeMcmBonus(theFeat, composite2.Modifier, nominal, canMCM, isInner, false, ref canChangeSize, ref radius);
                    if (s2 != 0.0 && feature.SizeDimension != null)
                        additionalControls.Add(feature.SizeDimension);

                    if (composite.ZoneType == composite2.ZoneType && composite.ZoneType == GdtPosition.GdtPositionZoneType.CYLINDRICAL) // axial zone
                    {
                        // Use both tolerances
                        howmuch = (composite2.Tolerance + s2) / 2.0;

                        // Unless mcm forces to choose one...
                        if (composite.Tolerance + s < composite2.Tolerance + s2)
                            howmuch = (composite.Tolerance + s) / 2.0;

                        GeoUnitVector ma = axis.Cross(direction);
                        if (ma.IsValid)
                        {
                            ma = ma.Cross(axis);
                            movement.IJK(ma.I * howmuch, ma.J * howmuch, ma.K * howmuch);
                        }

                        if (isFrom)
                            // This transform in this case is only used for computing feature datum shift.
                            // The feature transform is calculated with patterns apart.
                            return;

                        // Compute datum shift for patterned features.
                        bool foundFrom = false;
                        TaAssemblyFeature afeatFrom = null;
                        for (int j = 0; !foundFrom && j < fromPatterns.Count; ++j)
                            if (fromPatterns[j].Feature.Equals(composite.Feature))
                            {
                                foundFrom = true;
                                trf = fromPatterns[j].OriginTransform;
                                datumShift = 0.0;
                                afeatFrom = fromPatterns[j];
                            }

                        if (!foundFrom)
                            return; // No pattern found

                        // It is used just lower tier. In fact, should be the absolute lower
                        // of all the patterns. Skipped for simplicity.
                        s = ComputeMcmBonus(theFeat, composite.ModifierLowerTier, nominal, canMCM, isInner, false, ref canChangeSize, ref radius);
                        if (s != 0.0 && feature.SizeDimension != null)
                            additionalControls.Add(feature.SizeDimension);

                        // It is used just lower tier. In fact, should be the absolute lower
                        // of all the patterns. Skipped for simplicity.
                        s2 = ComputeMcmBonus(theFeat, composite2.ModifierLowerTier, nominal, canMCM, isInner, false, ref canChangeSize, ref radius);
                        if (s2 != 0.0 && feature.SizeDimension != null)
                            additionalControls.Add(feature.SizeDimension);

                        // Bonus applied if fits.
                        howmuch = (composite2.ToleranceLowerTier + s2) / 2.0;

                        // Unless mcm forces to choose one...
                        if (composite.ToleranceLowerTier + s < composite2.ToleranceLowerTier + s2)
                            howmuch = (composite.ToleranceLowerTier + s) / 2.0;

                        ma = axis.Cross(direction);
                        if (ma.IsValid)
                        {
                            ma = ma.Cross(axis);
                            movement.IJK(ma.I * howmuch + afeatFrom.Movement.I, ma.J * howmuch + afeatFrom.Movement.J, ma.K * howmuch + afeatFrom.Movement.K);
                        }
                    }
                    else if (composite.ZoneType == composite2.ZoneType && composite.ZoneType == GdtPosition.GdtPositionZoneType.PLANAR)
                    {
                        GeoVector azonevec = composite.GetPlanarZoneVector();
                        GeoVector azonevec2 = composite2.GetPlanarZoneVector();
                        GeoUnitVector azonesurface = new GeoUnitVector(azonevec.I, azonevec.J, azonevec.K);
                        GeoUnitVector azonesurface2 = new GeoUnitVector(azonevec2.I, azonevec2.J, azonevec2.K);
                        if (azonesurface.IsValid && azonesurface2.IsValid && Math.Abs(azonesurface.Dot(azonesurface2)) < cos10)
                        {
                            // First shift by max(si)/2, both on nom and member direction (pythagore needed)

                            GeoUnitVector ma = axis.Cross(direction);
                            azonesurface = axis.Cross(azonesurface);
                            azonesurface2 = axis.Cross(azonesurface2);
                            if (!ma.IsValid || !azonesurface.IsValid || !azonesurface2.IsValid)
                                return; // An axis is not normal to its movement's direction

                            ma = ma.Cross(axis);
                            azonesurface = azonesurface.Cross(axis);
                            azonesurface2 = azonesurface2.Cross(axis);

                            // on nom axis or direction
                            double nom1 = (composite.Tolerance + s) / 2.0 * (ma.Dot(azonesurface) > 0.0 ? 1.0 : -1.0);

                            // then normally to the nom axis, using radius is needed, otherwise too, need pythagore
                            GeoUnitVector onmdirection = azonesurface.Cross(azonesurface2);
                            onmdirection = onmdirection.Cross(azonesurface);

                            double on = (composite2.Tolerance + s2) / 2.0 / Math.Abs(onmdirection.Dot(azonesurface2));
                            double cateta2 = (composite.Tolerance + s) / 2.0 / Math.Abs(onmdirection.Dot(azonesurface2)); // Avoid issues when members shifts between nom and on directions
                            double soquequeda = cateta2 * cateta2 - nom1 * nom1;
                            double cateta1 = Math.Sqrt(soquequeda < 0.0 ? 0.0 : soquequeda); // Avoid issues when member shifts any distance
                            // Max shift on normal axis
                            on += cateta1;
                            on *= ma.Dot(onmdirection) > 0.0 ? 1.0 : -1.0;

                            movement.IJK(azonesurface.I * nom1 + onmdirection.I * on, azonesurface.J * nom1 + onmdirection.J * on, azonesurface.K * nom1 + onmdirection.K * on);
                            howmuch = Math.Abs(movement.Dot(new GeoVector(ma.I, ma.J, ma.K)));

                            if (isFrom)
                                // This transform in this case is only used for computing feature datum shift.
                                // The feature transform is calculated with patterns apart.
                                return;

                            // Compute datum shift for patterned features.
                            bool foundFrom = false;
                            TaAssemblyFeature afeatFrom = null;
                            for (int j = 0; !foundFrom && j < fromPatterns.Count; ++j)
                                if (fromPatterns[j].Feature.Equals(composite.Feature))
                                {
                                    foundFrom = true;
                                    trf = fromPatterns[j].OriginTransform;
                                    datumShift = 0.0;
                                    afeatFrom = fromPatterns[j];
                                }

                            if (!foundFrom)
                                return; // No pattern found

                            // It is used just lower tier. In fact, should be the absolute lower
                            // of all the patterns. Skipped for simplicity.
                            s = ComputeMcmBonus(theFeat, composite.ModifierLowerTier, nominal, canMCM, isInner, false, ref canChangeSize, ref radius);
                            if (s != 0.0 && feature.SizeDimension != null)
                                additionalControls.Add(feature.SizeDimension);

                            // It is used just lower tier. In fact, should be the absolute lower
                            // of all the patterns. Skipped for simplicity.
                            s2 = ComputeMcmBonus(theFeat, composite2.ModifierLowerTier, nominal, canMCM, isInner, false, ref canChangeSize, ref radius);
                            if (s2 != 0.0 && feature.SizeDimension != null)
                                additionalControls.Add(feature.SizeDimension);

                            // Bonus applied if fits.
                            howmuch = (composite2.ToleranceLowerTier + s2) / 2.0;
                            // First shift by max(si)/2, both on nom and member direction (pythagore needed)

                            // on nom axis or direction
                            nom1 = (composite.ToleranceLowerTier + s) / 2.0 * (ma.Dot(azonesurface) > 0.0 ? 1.0 : -1.0);

                            // then normally to the nom axis, using radius is needed, otherwise too, need pythagore
                            on = (composite2.ToleranceLowerTier + s2) / 2.0 / Math.Abs(onmdirection.Dot(azonesurface2));
                            cateta2 = (composite.ToleranceLowerTier + s) / 2.0 / Math.Abs(onmdirection.Dot(azonesurface2)); // Avoid issues when members shifts between nom and on directions
                            soquequeda = cateta2 * cateta2 - nom1 * nom1;
                            cateta1 = Math.Sqrt(soquequeda < 0.0 ? 0.0 : soquequeda); // Avoid issues when member shifts any distance
                            // Max shift on normal axis
                            on += cateta1;
                            on *= ma.Dot(onmdirection) > 0.0 ? 1.0 : -1.0;

                            movement.IJK(azonesurface.I * nom1 + onmdirection.I * on + afeatFrom.Movement.I, azonesurface.J * nom1 + onmdirection.J * on + afeatFrom.Movement.J, azonesurface.K * nom1 + onmdirection.K * on + afeatFrom.Movement.K);
                            howmuch = Math.Abs(movement.Dot(new GeoVector(ma.I, ma.J, ma.K)));
                        }
                        else // Not contained tolerance zones, first one will apply (constraint only applies to plug features).
                        {
                            howmuch = (composite2.Tolerance + s2) / 2.0; // Choosing tolerance
                            if (composite.Tolerance + s < composite2.Tolerance + s2)
                                howmuch = (composite.Tolerance + s) / 2.0;
                            GeoUnitVector ndirection = axis.Cross(azonesurface);
                            if (ndirection.IsValid)
                            {
                                ndirection = ndirection.Cross(axis);
                                if (ndirection.Dot(direction) < 0.0)
                                    ndirection.IJK(ndirection.I * -1.0, ndirection.J * -1.0, ndirection.K * -1.0); // Reversed direction
                                movement.IJK(ndirection.I * howmuch, ndirection.J * howmuch, ndirection.K * howmuch);
                            }

                            if (isFrom)
                                // This transform in this case is only used for computing feature datum shift.
                                // The feature transform is calculated with patterns apart.
                                return;

                            // Compute datum shift for patterned features.
                            bool foundFrom = false;
                            TaAssemblyFeature afeatFrom = null;
                            for (int j = 0; !foundFrom && j < fromPatterns.Count; ++j)
                                if (fromPatterns[j].Feature.Equals(composite.Feature))
                                {
                                    foundFrom = true;
                                    trf = fromPatterns[j].OriginTransform;
                                    datumShift = 0.0;
                                    afeatFrom = fromPatterns[j];
                                }

                            if (!foundFrom)
                                return; // No pattern found

                            // It is used just lower tier. In fact, should be the absolute lower
                            // of all the patterns. Skipped for simplicity.
                            s = ComputeMcmBonus(theFeat, composite.ModifierLowerTier, nominal, canMCM, isInner, false, ref canChangeSize, ref radius);
                            if (s != 0.0 && feature.SizeDimension != null)
                                additionalControls.Add(feature.SizeDimension);

                            // It is used just lower tier. In fact, should be the absolute lower
                            // of all the patterns. Skipped for simplicity.
                            s2 = ComputeMcmBonus(theFeat, composite2.ModifierLowerTier, nominal, canMCM, isInner, false, ref canChangeSize, ref radius);
                            if (s2 != 0.0 && feature.SizeDimension != null)
                                additionalControls.Add(feature.SizeDimension);

                            // Bigger tolerance zone, now...
                            howmuch = (composite2.ToleranceLowerTier + s2) / 2.0;

                            // Unless mcm forces to choose one...
                            if (composite.ToleranceLowerTier + s < composite2.ToleranceLowerTier + s2)
                                howmuch = (composite.ToleranceLowerTier + s) / 2.0;
                            ndirection = axis.Cross(direction);
                            if (ndirection.IsValid)
                            {
                                ndirection = ndirection.Cross(axis);
                                movement.IJK(ndirection.I * howmuch + afeatFrom.Movement.I, ndirection.J * howmuch + afeatFrom.Movement.J, ndirection.K * howmuch + afeatFrom.Movement.K);
                            }
                        }
                    }
                }
                else if (tol2 is GdtDistanceBetween) // Positionnal distance between.
                {
                    GdtDistanceBetween dist2 = tol2 as GdtDistanceBetween;
                    ComputeDistB(theFeat, dist2, direction, ref canChangeSize, ref radius);
                    if (composite.ZoneType == GdtPosition.GdtPositionZoneType.PLANAR) // planar zone
                    {
                        GeoVector azonevec = composite.GetPlanarZoneVector();
                        GeoUnitVector azonesurface = new GeoUnitVector(azonevec.I, azonevec.J, azonevec.K);
                        GeoUnitVector azonesurface2 = DistanceBetweenDirectionVector(dist2);
                        if (azonesurface.IsValid && azonesurface2.IsValid && Math.Abs(azonesurface.Dot(azonesurface2)) < cos10)
                        {
                            GeoUnitVector ma = axis.Cross(direction);
                            azonesurface = axis.Cross(azonesurface);
                            azonesurface2 = axis.Cross(azonesurface2);
                            if (!ma.IsValid || !azonesurface.IsValid || !azonesurface2.IsValid)
                                return; // An axis is not normal to its movement's direction

                            ma = ma.Cross(axis);
                            azonesurface = azonesurface.Cross(axis);
                            azonesurface2 = azonesurface2.Cross(axis);

                            double m1 = 0.0, m2 = 0.0, mindist2 = 0.0;
                            double nom = (composite.Tolerance + s) / 2.0 * (ma.Dot(azonesurface) > 0.0 ? 1.0 : -1.0);
                            double nom1 = 0.0;
                            DistanceBetween(dist2, ref mindist2, ref m1, ref m2, theFeat.Feature);
                            bool sameway = azonesurface2.Dot(ma) > 0.0 || (!(azonesurface2.Dot(ma) < 0.0) && _computation.Measurement.Direction.Dot(direction) > 0.0);
                            double on = sameway ? m1 - mindist2 : mindist2 - m2;
                            // Shift using " ( Max + Min) / 2.0" like methods.
                            double onshift = (m1 + m2) / 2.0 - mindist2;
                            bool flip = DistanceBetweenDirectionVector(dist2).Dot(azonesurface2) < 0.0;
                            onshift *= flip == (type == TaComputeType.Minimum) ? 1.0 : -1.0;
                            trf = trf.Multiply(ComputeTransform(dist2.OriginFeature, azonesurface2, true, actDatumOrigin));

                            // then normally to the nom axis, using radius is needed, otherwise too, need pythagore
                            GeoUnitVector onmdirection = azonesurface.Cross(azonesurface2);
                            nom *= ma.Dot(azonesurface) > 0.0 ? 1.0 : -1.0;
                            onmdirection = onmdirection.Cross(azonesurface);
                            on /= Math.Abs(onmdirection.Dot(azonesurface2));
                            double cateta2 = nom / Math.Abs(onmdirection.Dot(azonesurface2));
                            double soquequeda = cateta2 * cateta2 - nom * nom;
                            double cateta1 = Math.Sqrt(soquequeda < 0.0 ? 0.0 : soquequeda); // Avoid issues when member shifts any distance
                            // Max shift on normal axis
                            on += cateta1;
                            nom1 *= ma.Dot(azonesurface) > 0.0 ? 1.0 : -1.0;
                            onshift /= Math.Abs(onmdirection.Dot(azonesurface2));
                            cateta2 = nom1 / Math.Abs(onmdirection.Dot(azonesurface2));
                            soquequeda = cateta2 * cateta2 - nom1 * nom1;
                            cateta1 = Math.Sqrt(soquequeda < 0.0 ? 0.0 : soquequeda);

                            // Check tolerance...
                            GeoVector fm = new GeoVector(azonesurface.I * nom1 + onmdirection.I * onshift, azonesurface.J * nom1 + onmdirection.J * onshift, azonesurface.K * nom1 + onmdirection.K * onshift);
                            nomshift = Math.Abs(fm.Dot(new GeoVector(ma.I, ma.J, ma.K)));
                            on += nomshift + cateta1;

                            on *= ma.Dot(onmdirection) > 0.0 ? 1.0 : -1.0;
                            movement.IJK(azonesurface.I * nom + onmdirection.I * on, azonesurface.J * nom + onmdirection.J * on, azonesurface.K * nom + onmdirection.K * on);
                            howmuch = Math.Abs(movement.Dot(new GeoVector(ma.I, ma.J, ma.K)));

                            if (isFrom)
                                // This transform in this case is only used for computing feature datum shift.
                                // The feature transform is calculated with patterns apart.
                                return;

                            // Compute datum shift for patterned features.
                            bool foundFrom = false;
                            for (int j = 0; !foundFrom && j < fromPatterns.Count; ++j)
                                if (fromPatterns[j].Feature.Equals(composite.Feature))
                                {
                                    foundFrom = true;
                                    trf = fromPatterns[j].OriginTransform;
                                    datumShift = 0.0;
                                }

                            if (!foundFrom)
                                return; // No pattern found. No bottom tier.

                            // Second call for lower tier only
                            s = ComputeMcmBonus(theFeat, composite.ModifierLowerTier, nominal, canMCM, isInner, false, ref canChangeSize, ref radius);
                            if (s != 0.0 && feature.SizeDimension != null)
                                additionalControls.Add(feature.SizeDimension);

                            nom = (composite.ToleranceLowerTier + s) / 2.0 * (ma.Dot(azonesurface) > 0.0 ? 1.0 : -1.0);
                            nom1 = 0.0;
                            on = sameway ? m1 - mindist2 : mindist2 - m2;
                            onshift = (m1 + m2) / 2.0 - mindist2;
                            nom *= ma.Dot(azonesurface) > 0.0 ? 1.0 : -1.0;
                            on /= Math.Abs(onmdirection.Dot(azonesurface2));
                            cateta2 = nom / Math.Abs(onmdirection.Dot(azonesurface2));
                            soquequeda = cateta2 * cateta2 - nom * nom;
                            cateta1 = Math.Sqrt(soquequeda < 0.0 ? 0.0 : soquequeda); // Avoid issues when member shifts any distance
                            // Max shift on normal axis
                            on += cateta1;
                            nom1 *= ma.Dot(azonesurface) > 0.0 ? 1.0 : -1.0;
                            onshift /= Math.Abs(onmdirection.Dot(azonesurface2));
                            cateta2 = nom1 / Math.Abs(onmdirection.Dot(azonesurface2));
                            soquequeda = cateta2 * cateta2 - nom1 * nom1;
                            cateta1 = Math.Sqrt(soquequeda < 0.0 ? 0.0 : soquequeda);

                            // Check tolerance...
                            fm = new GeoVector(azonesurface.I * nom1 + onmdirection.I * onshift, azonesurface.J * nom1 + onmdirection.J * onshift, azonesurface.K * nom1 + onmdirection.K * onshift);
                            nomshift = Math.Abs(fm.Dot(new GeoVector(ma.I, ma.J, ma.K)));
                            on += nomshift + cateta1;

                            on *= ma.Dot(onmdirection) > 0.0 ? 1.0 : -1.0;
                            movement.IJK(azonesurface.I * nom + onmdirection.I * on, azonesurface.J * nom + onmdirection.J * on, azonesurface.K * nom + onmdirection.K * on);
                            howmuch = Math.Abs(movement.Dot(new GeoVector(ma.I, ma.J, ma.K)));
                        }
                        else // Not contained tolerance zones, first one will apply.
                        {
                            azonesurface = axis.Cross(azonesurface);
                            azonesurface2 = axis.Cross(azonesurface2);
                            GeoUnitVector maxdir = axis.Cross(direction);
                            maxdir = maxdir.Cross(axis);
                            double m1 = 0.0, m2 = 0.0, mindist2 = 0.0;
                            // Check sign.
                            bool sameway = azonesurface.Dot(maxdir) > 0.0 || (!(azonesurface.Dot(maxdir) < 0.0) && _computation.Measurement.Direction.Dot(direction) > 0.0);
                            double mindist = (composite.Tolerance + s) / 2.0 * (maxdir.Dot(azonesurface) > 0.0 ? 1.0 : -1.0); // Force gap misalignment
                            double membershift = 0.0;
                            DistanceBetween(dist2, ref mindist2, ref m1, ref m2, theFeat.Feature);
                            bool sameway2 = azonesurface2.Dot(maxdir) > 0.0 || (!(azonesurface2.Dot(maxdir) < 0.0) && _computation.Measurement.Direction.Dot(direction) > 0.0);
                            double mindist3 = sameway2 ? m1 - mindist2 : mindist2 - m2;
                            double mindist4 = (m1 + m2) / 2.0 - mindist2;
                            bool flip = DistanceBetweenDirectionVector(dist2).Dot(azonesurface2) < 0.0;
                            mindist4 *= flip == (type == TaComputeType.Minimum) ? 1.0 : -1.0;
                            if (mindist < mindist3) // Move member, by normal datum
                            {
                                maxdir = axis.Cross(azonesurface);
                                if (maxdir.IsValid)
                                {
                                    maxdir = maxdir.Cross(axis);
                                    if (!sameway)
                                        maxdir.IJK(maxdir.I * -1.0, maxdir.J * -1.0, maxdir.K * -1.0);
                                }
                                movement.IJK(maxdir.I * mindist, maxdir.J * mindist, maxdir.K * mindist);
                                nomshift = membershift;
                                howmuch = mindist;
                                if (isFrom)
                                    // This transform in this case is only used for computing feature datum shift.
                                    // The feature transform is calculated with patterns apart.
                                    return;

                                // Compute datum shift for patterned features.
                                bool foundFrom = false;
                                for (int j = 0; !foundFrom && j < fromPatterns.Count; ++j)
                                    if (fromPatterns[j].Feature.Equals(composite.Feature))
                                    {
                                        foundFrom = true;
                                        trf = fromPatterns[j].OriginTransform;
                                        datumShift = 0.0;
                                    }

                                if (!foundFrom)
                                    return; // No pattern found. No bottom tier.

                                s = ComputeMcmBonus(theFeat, composite.ModifierLowerTier, nominal, canMCM, isInner, false, ref canChangeSize, ref radius);
                                if (s != 0.0 && feature.SizeDimension != null)
                                    additionalControls.Add(feature.SizeDimension);
                                mindist = (composite.ToleranceLowerTier + s) / 2.0 * (maxdir.Dot(azonesurface) > 0.0 ? 1.0 : -1.0); // Force gap misalignment
                                movement.IJK(maxdir.I * mindist, maxdir.J * mindist, maxdir.K * mindist);
                                nomshift = membershift;
                                howmuch = mindist;
                            }
                            else // Shift extreme member to datum measured direction, applying shifting in datum.
                            {
                                maxdir = axis.Cross(azonesurface2);
                                if (maxdir.IsValid)
                                    maxdir = maxdir.Cross(axis);
                                trf = ComputeTransform(dist2.OriginFeature, azonesurface2, true, actDatumOrigin);
                                movement.IJK(maxdir.I * mindist3, maxdir.J * mindist3, maxdir.K * mindist3);
                                nomshift = mindist4;
                                howmuch = mindist3;
                                if (isFrom)
                                    // This transform in this case is only used for computing feature datum shift.
                                    // The feature transform is calculated with patterns apart.
                                    return;

                                // Compute datum shift for patterned features.
                                bool foundFrom = false;
                                for (int j = 0; !foundFrom && j < fromPatterns.Count; ++j)
                                    if (fromPatterns[j].Feature.Equals(composite.Feature))
                                    {
                                        foundFrom = true;
                                        trf = fromPatterns[j].OriginTransform;
                                        datumShift = 0.0;
                                    }

                                if (!foundFrom)
                                    return; // No pattern found. No bottom tier.

                                s = ComputeMcmBonus(theFeat, composite.ModifierLowerTier, nominal, canMCM, isInner, false, ref canChangeSize, ref radius);
                                if (s != 0.0 && feature.SizeDimension != null)
                                    additionalControls.Add(feature.SizeDimension);
                                mindist3 = sameway2 ? m1 - mindist2 : mindist2 - m2;
                                mindist4 = (m1 + m2) / 2.0 - mindist2;
                                movement.IJK(maxdir.I * mindist3, maxdir.J * mindist3, maxdir.K * mindist3);
                                nomshift = mindist4;
                                howmuch = mindist3;
                            }
                        }
                    }
                    else
                    {
                        // Last possibility, not aligned zones.
                        // Balance both, that is mean, and use middle point of measured values
                        // to perform other kind of shift.
                        double mindist = (composite.Tolerance + s) / 2.0; // Force gap misalignment
                        double m1 = 0.0, m2 = 0.0, m3 = 0.0;
                        GeoUnitVector mindir = DistanceBetweenDirectionVector(dist2);
                        mindir = axis.Cross(mindir);
                        GeoUnitVector maxdir = axis.Cross(direction);
                        // Check sign.
                        double mindist2 = mindir.Dot(maxdir) > 0.0 || (!(mindir.Dot(maxdir) < 0.0) && _computation.Measurement.Direction.Dot(direction) > 0.0) ? m1 - m3 : m3 - m2;
                        double mindist3 = (m1 + m2) / 2.0 - m3;
                        bool flip = DistanceBetweenDirectionVector(dist2).Dot(mindir) < 0.0;
                        mindist3 *= flip == (type == TaComputeType.Minimum) ? 1.0 : -1.0;
                        if (mindist < mindist2) // Move member, by normal datum
                        {
                            if (maxdir.IsValid)
                            {
                                maxdir = maxdir.Cross(axis);
                                howmuch = mindist;
                                movement.IJK(maxdir.I * howmuch, maxdir.J * howmuch, maxdir.K * howmuch);
                                if (isFrom)
                                    // This transform in this case is only used for computing feature datum shift.
                                    // The feature transform is calculated with patterns apart.
                                    return;

                                // Compute datum shift for patterned features.
                                bool foundFrom = false;
                                for (int j = 0; !foundFrom && j < fromPatterns.Count; ++j)
                                    if (fromPatterns[j].Feature.Equals(composite.Feature))
                                    {
                                        foundFrom = true;
                                        trf = fromPatterns[j].OriginTransform;
                                        datumShift = 0.0;
                                    }

                                if (!foundFrom)
                                    return; // No pattern found. No bottom tier.

                                s = ComputeMcmBonus(theFeat, composite.ModifierLowerTier, nominal, canMCM, isInner, false, ref canChangeSize, ref radius);
                                if (s != 0.0 && feature.SizeDimension != null)
                                    additionalControls.Add(feature.SizeDimension);
                                howmuch = (composite.ToleranceLowerTier + s) / 2.0;
                                movement.IJK(maxdir.I * howmuch, maxdir.J * howmuch, maxdir.K * howmuch);
                            }
                        }
                        else // Shift extreme member to datum measured direction, applying shifting in datum.
                        {
                            maxdir = axis.Cross(mindir);
                            if (maxdir.IsValid)
                                maxdir = maxdir.Cross(axis);
                            trf = ComputeTransform(dist2.OriginFeature, mindir, true, actDatumOrigin);
                            movement.IJK(maxdir.I * mindist2, maxdir.J * mindist2, maxdir.K * mindist2);
                            nomshift = mindist3;
                            howmuch = mindist2;
                        }
                    }
                }
            }
            else if (tol1 is GdtDistanceBetween)
            {
                GdtDistanceBetween dist = tol1 as GdtDistanceBetween;
                ComputeDistB(theFeat, dist, direction, ref canChangeSize, ref radius);
                GeoUnitVector mindir = DistanceBetweenDirectionVector(dist);
                trf = ComputeTransform(dist.OriginFeature, mindir, true, actDatumOrigin);

                if (AxisShiftPos(tol2)) // Positional.
                {
                    GdtWithDatums twd = tol2 as GdtWithDatums;
                    GdtMCM mod2 = AxisShiftModifier(tol2);
                    double s2 = AxisShiftTolerance(tol2);
                    GdtPosition.GdtPositionZoneType zonetype2 = AxisShiftZoneType(tol2);

                    // Bonus
                    double bonus2 = ComputeMcmBonus(theFeat, mod2, nominal, canMCM, isInner, false, ref canChangeSize, ref radius);
                    if (bonus2 != 0.0 && feature.SizeDimension != null)
                        additionalControls.Add(feature.SizeDimension);

                    if (zonetype2 == GdtPosition.GdtPositionZoneType.PLANAR) // planar zone
                    {
                        GeoVector azonevec2 = AxisShiftPlanarVector(tol2);
                        GeoUnitVector azonesurface2 = new GeoUnitVector(azonevec2.I, azonevec2.J, azonevec2.K);
                        if (mindir.IsValid && azonesurface2.IsValid && Math.Abs(mindir.Dot(azonesurface2)) < cos10)
                        {
                            GeoUnitVector ma = axis.Cross(direction);
                            mindir = axis.Cross(mindir);
                            azonesurface2 = axis.Cross(azonesurface2);
                            if (!ma.IsValid || !mindir.IsValid || !azonesurface2.IsValid)
                                return; // An axis is not normal to its movement's direction

                            ma = ma.Cross(axis);
                            mindir = mindir.Cross(axis);
                            azonesurface2 = azonesurface2.Cross(axis);

                            double m1 = 0.0, m2 = 0.0, mindist2 = 0.0;
                            bool sameway = azonesurface2.Dot(ma) > 0.0 || (!(azonesurface2.Dot(ma) < 0.0) && _computation.Measurement.Direction.Dot(direction) > 0.0);
                            double on = (s2 + bonus2) / 2.0 * (ma.Dot(azonesurface2) > 0.0 ? 1.0 : -1.0);
                            double onshift = 0.0;
                            DistanceBetween(dist, ref mindist2, ref m1, ref m2, theFeat.Feature);
                            double nom = sameway ? m1 - mindist2 : mindist2 - m2;
                            // Shift using " ( Max + Min) / 2.0" like methods.
                            double nomdiff = (m1 + m2) / 2.0 - mindist2;
                            bool flip = DistanceBetweenDirectionVector(dist).Dot(mindir) < 0.0;
                            nomdiff *= flip == (type == TaComputeType.Minimum) ? 1.0 : -1.0;
                            trf = trf.Multiply(ComputeTransform(twd, direction, axis, null, ref datumShift, additionalControls, _computation.Measurement.DoOrientations));

                            // then normally to the nom axis, using radius is needed, otherwise too, need pythagore
                            GeoUnitVector onmdirection = mindir.Cross(azonesurface2);
                            nom *= ma.Dot(mindir) > 0.0 ? 1.0 : -1.0;
                            onmdirection = onmdirection.Cross(mindir);
                            on /= Math.Abs(onmdirection.Dot(azonesurface2));
                            double cateta2 = nom / Math.Abs(onmdirection.Dot(azonesurface2));
                            double soquequeda = cateta2 * cateta2 - nom * nom;
                            double cateta1 = Math.Sqrt(soquequeda < 0.0 ? 0.0 : soquequeda); // Avoid issues when member shifts any distance
                            // Max shift on normal axis
                            on += cateta1;
                            nomdiff *= ma.Dot(mindir) > 0.0 ? 1.0 : -1.0;
                            onshift /= Math.Abs(onmdirection.Dot(azonesurface2));
                            cateta2 = nomdiff / Math.Abs(onmdirection.Dot(azonesurface2));
                            soquequeda = cateta2 * cateta2 - nomdiff * nomdiff;
                            cateta1 = Math.Sqrt(soquequeda < 0.0 ? 0.0 : soquequeda);

                            // Check tolerance...
                            GeoVector fm = new GeoVector(mindir.I * nomdiff + onmdirection.I * onshift, mindir.J * nomdiff + onmdirection.J * onshift, mindir.K * nomdiff + onmdirection.K * onshift);
                            nomshift = Math.Abs(fm.Dot(new GeoVector(ma.I, ma.J, ma.K)));
                            on += nomshift + cateta1;
                            on *= ma.Dot(onmdirection) > 0.0 ? 1.0 : -1.0;

                            movement.IJK(mindir.I * nom + onmdirection.I * on, mindir.J * nom + onmdirection.J * on, mindir.K * nom + onmdirection.K * on);
                            howmuch = Math.Abs(movement.Dot(new GeoVector(ma.I, ma.J, ma.K)));

                            if (isFrom)
                                // This transform in this case is only used for computing feature datum shift.
                                // The feature transform is calculated with patterns apart.
                                return;

                            // Compute datum shift for patterned features.
                            bool foundFrom = false;
                            for (int j = 0; !foundFrom && j < fromPatterns.Count; ++j)
                                if (fromPatterns[j].Feature.Equals(twd.Feature))
                                {
                                    foundFrom = true;
                                    trf = fromPatterns[j].OriginTransform;
                                    datumShift = 0.0;
                                }
                        }
                        else // Not contained tolerance zones, first one will apply.
                        {
                            mindir = axis.Cross(mindir);
                            azonesurface2 = axis.Cross(azonesurface2);
                            GeoUnitVector maxdir = axis.Cross(direction);
                            maxdir = maxdir.Cross(axis);
                            double m1 = 0.0, m2 = 0.0, mindist2 = 0.0;
                            // Check sign.
                            bool sameway2 = azonesurface2.Dot(maxdir) > 0.0 || (!(azonesurface2.Dot(maxdir) < 0.0) && _computation.Measurement.Direction.Dot(direction) > 0.0);
                            double maxdist = (s2 + bonus2) / 2.0 * (maxdir.Dot(azonesurface2) > 0.0 ? 1.0 : -1.0);
                            double maxshift = 0.0;
                            DistanceBetween(dist, ref mindist2, ref m1, ref m2, theFeat.Feature);
                            bool sameway = mindir.Dot(maxdir) > 0.0 || (!(mindir.Dot(maxdir) < 0.0) && _computation.Measurement.Direction.Dot(direction) > 0.0);
                            double mindist3 = sameway ? m1 - mindist2 : mindist2 - m2;
                            double mindist4 = (m1 + m2) / 2.0 - mindist2;
                            bool flip = DistanceBetweenDirectionVector(dist).Dot(mindir) < 0.0;
                            mindist4 *= flip == (type == TaComputeType.Minimum) ? 1.0 : -1.0;
                            if (mindist3 < maxdist)
                            {
                                maxdir = axis.Cross(mindir);
                                if (maxdir.IsValid)
                                {
                                    maxdir = maxdir.Cross(axis);
                                    if (!sameway)
                                        maxdir.IJK(maxdir.I * -1.0, maxdir.J * -1.0, maxdir.K * -1.0);
                                }
                                movement.IJK(maxdir.I * mindist3, maxdir.J * mindist3, maxdir.K * mindist3);
                                nomshift = mindist4;
                                howmuch = mindist3;
                            }
                            else
                            {
                                maxdir = axis.Cross(azonesurface2);
                                if (maxdir.IsValid)
                                {
                                    maxdir = maxdir.Cross(axis);
                                    if (!sameway2)
                                        maxdir.IJK(maxdir.I * -1.0, maxdir.J * -1.0, maxdir.K * -1.0);
                                }
                                trf = ComputeTransform(dist.OriginFeature, mindir, true, actDatumOrigin);
                                movement.IJK(maxdir.I * maxdist, maxdir.J * maxdist, maxdir.K * maxdist);
                                nomshift = maxshift;
                                howmuch = maxdist;
                            }
                            if (isFrom)
                                // This transform in this case is only used for computing feature datum shift.
                                // The feature transform is calculated with patterns apart.
                                return;

                            // Compute datum shift for patterned features.
                            bool foundFrom = false;
                            for (int j = 0; !foundFrom && j < fromPatterns.Count; ++j)
                                if (fromPatterns[j].Feature.Equals(twd.Feature))
                                {
                                    foundFrom = true;
                                    trf = fromPatterns[j].OriginTransform;
                                    datumShift = 0.0;
                                }
                        }
                    }
                    else
                    {
                        double mindist = (s2 + bonus2) / 2.0; // Force gap misalignment
                        double m1 = 0.0, m2 = 0.0, m3 = 0.0;
                        mindir = axis.Cross(mindir);
                        GeoUnitVector maxdir = axis.Cross(direction);
                        // Check sign.
                        double mindist2 = mindir.Dot(maxdir) > 0.0 || (!(mindir.Dot(maxdir) < 0.0) && _computation.Measurement.Direction.Dot(direction) > 0.0) ? m1 - m3 : m3 - m2;
                        double mindist3 = (m1 + m2) / 2.0 - m3;
                        if (mindist2 < mindist)
                        {
                            if (maxdir.IsValid)
                            {
                                maxdir = maxdir.Cross(axis);
                                howmuch = mindist2;
                                movement.IJK(maxdir.I * howmuch, maxdir.J * howmuch, maxdir.K * howmuch);
                            }
                        }
                        else // Shift extreme member to datum measured direction, applying shifting in datum.
                        {
                            maxdir = axis.Cross(mindir);
                            if (maxdir.IsValid)
                                maxdir = maxdir.Cross(axis);
                            trf = ComputeTransform(dist.OriginFeature, mindir, true, actDatumOrigin);
                            movement.IJK(maxdir.I * mindist2, maxdir.J * mindist2, maxdir.K * mindist2);
                            nomshift = mindist3;
                            howmuch = mindist2;
                        }
                        if (isFrom)
                            // This transform in this case is only used for computing feature datum shift.
                            // The feature transform is calculated with patterns apart.
                            return;

                        // Compute datum shift for patterned features.
                        bool foundFrom = false;
                        for (int j = 0; !foundFrom && j < fromPatterns.Count; ++j)
                            if (fromPatterns[j].Feature.Equals(twd.Feature))
                            {
                                foundFrom = true;
                                trf = fromPatterns[j].OriginTransform;
                                datumShift = 0.0;
                            }
                    }
                }
                else if (tol2 is GdtCompositePosition) // Composite tops
                {
                    GdtCompositePosition composite = tol2 as GdtCompositePosition;
                    double s = ComputeMcmBonus(theFeat, composite.Modifier, nominal, canMCM, isInner, false, ref canChangeSize, ref radius);
                    if (s != 0.0 && feature.SizeDimension != null)
                        additionalControls.Add(feature.SizeDimension);

                    if (composite.ZoneType == GdtPosition.GdtPositionZoneType.PLANAR) // planar zone
                    {
                        GeoVector azonevec = composite.GetPlanarZoneVector();
                        GeoUnitVector azonesurface = new GeoUnitVector(azonevec.I, azonevec.J, azonevec.K);
                        if (mindir.IsValid && azonesurface.IsValid && Math.Abs(mindir.Dot(azonesurface)) < cos10)
                        {
                            GeoUnitVector ma = axis.Cross(direction);
                            mindir = axis.Cross(mindir);
                            azonesurface = axis.Cross(azonesurface);
                            if (!ma.IsValid || !mindir.IsValid || !azonesurface.IsValid)
                                return; // An axis is not normal to its movement's direction

                            ma = ma.Cross(axis);
                            mindir = mindir.Cross(axis);
                            azonesurface = azonesurface.Cross(axis);

                            double m1 = 0.0, m2 = 0.0, mindist2 = 0.0;
                            bool sameway = azonesurface.Dot(ma) > 0.0 || (!(azonesurface.Dot(ma) < 0.0) && _computation.Measurement.Direction.Dot(direction) > 0.0);
                            double on = (composite.Tolerance + s) / 2.0 * (ma.Dot(azonesurface) > 0.0 ? 1.0 : -1.0);
                            double onshift = 0.0;
                            DistanceBetween(dist, ref mindist2, ref m1, ref m2, theFeat.Feature);
                            double nom = sameway ? m1 - mindist2 : mindist2 - m2;
                            // Shift using " ( Max + Min) / 2.0" like methods.
                            double nomdiff = (m1 + m2) / 2.0 - mindist2;
                            trf = trf.Multiply(ComputeTransform(composite, direction, axis, null, ref datumShift, additionalControls, _computation.Measurement.DoOrientations));

                            // then normally to the nom axis, using radius is needed, otherwise too, need pythagore
                            GeoUnitVector onmdirection = mindir.Cross(azonesurface);
                            nom *= ma.Dot(mindir) > 0.0 ? 1.0 : -1.0;
                            onmdirection = onmdirection.Cross(mindir);
                            on /= Math.Abs(onmdirection.Dot(azonesurface));
                            double cateta2 = nom / Math.Abs(onmdirection.Dot(azonesurface));
                            double soquequeda = cateta2 * cateta2 - nom * nom;
                            double cateta1 = Math.Sqrt(soquequeda < 0.0 ? 0.0 : soquequeda); // Avoid issues when member shifts any distance
                            // Max shift on normal axis
                            on += cateta1;
                            nomdiff *= ma.Dot(mindir) > 0.0 ? 1.0 : -1.0;
                            onshift /= Math.Abs(onmdirection.Dot(azonesurface));
                            cateta2 = nomdiff / Math.Abs(onmdirection.Dot(azonesurface));
                            soquequeda = cateta2 * cateta2 - nomdiff * nomdiff;
                            cateta1 = Math.Sqrt(soquequeda < 0.0 ? 0.0 : soquequeda);

                            // Check tolerance...
                            GeoVector fm = new GeoVector(mindir.I * nomdiff + onmdirection.I * onshift, mindir.J * nomdiff + onmdirection.J * onshift, mindir.K * nomdiff + onmdirection.K * onshift);
                            nomshift = Math.Abs(fm.Dot(new GeoVector(ma.I, ma.J, ma.K)));
                            on += nomshift + cateta1;
                            on *= ma.Dot(onmdirection) > 0.0 ? 1.0 : -1.0;

                            movement.IJK(mindir.I * nom + onmdirection.I * on, mindir.J * nom + onmdirection.J * on, mindir.K * nom + onmdirection.K * on);
                            howmuch = Math.Abs(movement.Dot(new GeoVector(ma.I, ma.J, ma.K)));

                            if (isFrom)
                                // This transform in this case is only used for computing feature datum shift.
                                // The feature transform is calculated with patterns apart.
                                return;

                            // Compute datum shift for patterned features.
                            bool foundFrom = false;
                            for (int j = 0; !foundFrom && j < fromPatterns.Count; ++j)
                                if (fromPatterns[j].Feature.Equals(composite.Feature))
                                {
                                    foundFrom = true;
                                    trf = fromPatterns[j].OriginTransform;
                                    datumShift = 0.0;
                                }
                        }
                        else // Not contained tolerance zones, first one will apply.
                        {
                            mindir = axis.Cross(mindir);
                            azonesurface = axis.Cross(azonesurface);
                            GeoUnitVector maxdir = axis.Cross(direction);
                            maxdir = maxdir.Cross(axis);
                            double m1 = 0.0, m2 = 0.0, mindist2 = 0.0;
                            // Check sign.
                            bool sameway2 = azonesurface.Dot(maxdir) > 0.0 || (!(azonesurface.Dot(maxdir) < 0.0) && _computation.Measurement.Direction.Dot(direction) > 0.0);
                            double maxdist = (composite.Tolerance + s) / 2.0 * (maxdir.Dot(azonesurface) > 0.0 ? 1.0 : -1.0);
                            double maxshift = 0.0;
                            DistanceBetween(dist, ref mindist2, ref m1, ref m2, theFeat.Feature);
                            bool sameway = mindir.Dot(maxdir) > 0.0 || (!(mindir.Dot(maxdir) < 0.0) && _computation.Measurement.Direction.Dot(direction) > 0.0);
                            double mindist3 = sameway ? m1 - mindist2 : mindist2 - m2;
                            double mindist4 = (m1 + m2) / 2.0 - mindist2;
                            if (mindist3 < maxdist)
                            {
                                maxdir = axis.Cross(mindir);
                                if (maxdir.IsValid)
                                {
                                    maxdir = maxdir.Cross(axis);
                                    if (!sameway)
                                        maxdir.IJK(maxdir.I * -1.0, maxdir.J * -1.0, maxdir.K * -1.0);
                                }
                                movement.IJK(maxdir.I * mindist3, maxdir.J * mindist3, maxdir.K * mindist3);
                                nomshift = mindist4;
                                howmuch = mindist3;
                            }
                            else
                            {
                                maxdir = axis.Cross(azonesurface);
                                if (maxdir.IsValid)
                                {
                                    maxdir = maxdir.Cross(axis);
                                    if (!sameway2)
                                        maxdir.IJK(maxdir.I * -1.0, maxdir.J * -1.0, maxdir.K * -1.0);
                                }
                                trf = ComputeTransform(dist.OriginFeature, mindir, true, actDatumOrigin);
                                movement.IJK(maxdir.I * maxdist, maxdir.J * maxdist, maxdir.K * maxdist);
                                nomshift = maxshift;
                                howmuch = maxdist;
                            }
                            if (isFrom)
                                // This transform in this case is only used for computing feature datum shift.
                                // The feature transform is calculated with patterns apart.
                                return;

                            // Compute datum shift for patterned features.
                            bool foundFrom = false;
                            for (int j = 0; !foundFrom && j < fromPatterns.Count; ++j)
                                if (fromPatterns[j].Feature.Equals(composite.Feature))
                                {
                                    foundFrom = true;
                                    trf = fromPatterns[j].OriginTransform;
                                    datumShift = 0.0;
                                }
                        }
                    }
                    else
                    {
                        // Last possibility, not aligned zones.
                        // Balance both, that is mean, and use middle point of measured values
                        // to perform other kind of shift.
                        double mindist = (composite.Tolerance + s) / 2.0; // Force gap misalignment
                        double m1 = 0.0, m2 = 0.0, m3 = 0.0;
                        mindir = axis.Cross(mindir);
                        GeoUnitVector maxdir = axis.Cross(direction);
                        // Check sign.
                        double mindist2 = mindir.Dot(maxdir) > 0.0 || (!(mindir.Dot(maxdir) < 0.0) && _computation.Measurement.Direction.Dot(direction) > 0.0) ? m1 - m3 : m3 - m2;
                        double mindist3 = (m1 + m2) / 2.0 - m3;
                        if (mindist2 < mindist)
                        {
                            if (maxdir.IsValid)
                            {
                                maxdir = maxdir.Cross(axis);
                                howmuch = mindist2;
                                movement.IJK(maxdir.I * howmuch, maxdir.J * howmuch, maxdir.K * howmuch);
                            }
                        }
                        else // Shift extreme member to datum measured direction, applying shifting in datum.
                        {
                            maxdir = axis.Cross(mindir);
                            if (maxdir.IsValid)
                                maxdir = maxdir.Cross(axis);
                            trf = ComputeTransform(dist.OriginFeature, mindir, true, actDatumOrigin);
                            movement.IJK(maxdir.I * mindist2, maxdir.J * mindist2, maxdir.K * mindist2);
                            nomshift = mindist3;
                            howmuch = mindist2;
                        }
                        if (isFrom)
                            // This transform in this case is only used for computing feature datum shift.
                            // The feature transform is calculated with patterns apart.
                            return;

                        // Compute datum shift for patterned features.
                        bool foundFrom = false;
                        for (int j = 0; !foundFrom && j < fromPatterns.Count; ++j)
                            if (fromPatterns[j].Feature.Equals(composite.Feature))
                            {
                                foundFrom = true;
                                trf = fromPatterns[j].OriginTransform;
                                datumShift = 0.0;
                            }
                    }
                }
                else if (tol2 is GdtDistanceBetween) // Non positional distance between
                {
                    GdtDistanceBetween dist2 = tol2 as GdtDistanceBetween;
                    ComputeDistB(theFeat, dist2, direction, ref canChangeSize, ref radius);

                    // Not going to try too much other cases here, participants are expected
                    // to be mostly aligned. Also tolerances are there...

                    GeoUnitVector maxdir2 = DistanceBetweenDirectionVector(dist2);
                    if (mindir.IsValid && maxdir2.IsValid && Math.Abs(mindir.Dot(maxdir2)) < cos10)
                    {
                        GeoUnitVector ma = axis.Cross(direction);
                        mindir = axis.Cross(mindir);
                        maxdir2 = axis.Cross(maxdir2);
                        if (!ma.IsValid || !mindir.IsValid || !maxdir2.IsValid)
                            return; // An axis is not normal to its movement's direction

                        ma = ma.Cross(axis);
                        mindir = mindir.Cross(axis);
                        maxdir2 = maxdir2.Cross(axis);

                        double m1 = 0.0, m2 = 0.0, m = 0.0;
                        DistanceBetween(dist, ref m, ref m1, ref m2, theFeat.Feature);
                        double nom = mindir.Dot(ma) > 0.0 || (!(mindir.Dot(ma) < 0.0) && _computation.Measurement.Direction.Dot(direction) > 0.0) ? m1 - m : m - m2;
                        // Shift using " ( Max + Min) / 2.0" like methods.
                        double nomdiff = (m1 + m2) / 2.0 - m;
                        bool flip = DistanceBetweenDirectionVector(dist).Dot(mindir) < 0.0;
                        nomdiff *= flip == (type == TaComputeType.Minimum) ? 1.0 : -1.0;
                        trf = ComputeTransform(dist.OriginFeature, mindir, true, actDatumOrigin);
                        DistanceBetween(dist2, ref m, ref m1, ref m2, theFeat.Feature);
                        double on = maxdir2.Dot(ma) > 0.0 || (!(maxdir2.Dot(ma) < 0.0) && _computation.Measurement.Direction.Dot(direction) > 0.0) ? m1 - m : m - m2;
                        double ondiff = (m1 + m2) / 2.0 - m;
                        flip = DistanceBetweenDirectionVector(dist2).Dot(maxdir2) < 0.0;
                        ondiff *= flip == (type == TaComputeType.Minimum) ? 1.0 : -1.0;
                        trf = trf.Multiply(ComputeTransform(dist2.OriginFeature, maxdir2, true, actDatumOrigin));

                        // then normally to the nom axis, using radius is needed, otherwise too, need pythagore
                        GeoUnitVector onmdirection = mindir.Cross(maxdir2);
                        nom *= ma.Dot(mindir) > 0.0 ? 1.0 : -1.0;
                        onmdirection = onmdirection.Cross(mindir);
                        on /= Math.Abs(onmdirection.Dot(maxdir2));
                        double cateta2 = nom / Math.Abs(onmdirection.Dot(maxdir2));
                        double soquequeda = cateta2 * cateta2 - nom * nom;
                        double cateta1 = Math.Sqrt(soquequeda < 0.0 ? 0.0 : soquequeda); // Avoid issues when member shifts any distance
                        // Max shift on normal axis
                        on += cateta1;
                        nomdiff *= ma.Dot(mindir) > 0.0 ? 1.0 : -1.0;
                        ondiff /= Math.Abs(onmdirection.Dot(maxdir2));
                        cateta2 = nomdiff / Math.Abs(onmdirection.Dot(maxdir2));
                        soquequeda = cateta2 * cateta2 - nomdiff * nomdiff;
                        cateta1 = Math.Sqrt(soquequeda < 0.0 ? 0.0 : soquequeda);

                        // Check tolerance...
                        GeoVector fm = new GeoVector(mindir.I * nomdiff + onmdirection.I * ondiff, mindir.J * nomdiff + onmdirection.J * ondiff, mindir.K * nomdiff + onmdirection.K * ondiff);
                        nomshift = Math.Abs(fm.Dot(new GeoVector(ma.I, ma.J, ma.K)));
                        on += nomshift + cateta1;
                        on *= ma.Dot(onmdirection) >= 0.0 ? 1.0 : -1.0;

                        movement.IJK(mindir.I * nom + onmdirection.I * on, mindir.J * nom + onmdirection.J * on, mindir.K * nom + onmdirection.K * on);
                        howmuch = Math.Abs(movement.Dot(new GeoVector(ma.I, ma.J, ma.K)));
                    }
                    else
                    {
                        GeoUnitVector maxdir = axis.Cross(direction);
                        maxdir = maxdir.Cross(axis);
                        double m1 = 0.0, m2 = 0.0, m = 0.0;
                        DistanceBetween(dist, ref m, ref m1, ref m2, theFeat.Feature);
                        bool sameway = mindir.Dot(maxdir) > 0.0 || (!(mindir.Dot(maxdir) < 0.0) && _computation.Measurement.Direction.Dot(direction) > 0.0);
                        double mindist = sameway ? m1 - m : m - m2;
                        double mindistshift = (m1 + m2) / 2.0 - m;
                        DistanceBetween(dist2, ref m, ref m1, ref m2, theFeat.Feature);
                        bool sameway2 = maxdir2.Dot(maxdir) > 0.0 || (!(maxdir2.Dot(maxdir) < 0.0) && _computation.Measurement.Direction.Dot(direction) > 0.0);
                        double maxdist = sameway2 ? m1 - m : m - m2;
                        double maxdistshift = (m1 + m2) / 2.0 - m;

                        if (mindist < maxdist)
                        {
                            maxdir = axis.Cross(mindir);
                            if (maxdir.IsValid)
                            {
                                maxdir = maxdir.Cross(axis);
                                if (!sameway)
                                    maxdir.IJK(maxdir.I * -1.0, maxdir.J * -1.0, maxdir.K * -1.0);
                            }
                            trf = ComputeTransform(dist.OriginFeature, mindir, true, actDatumOrigin);
                            movement.IJK(maxdir.I * mindist, maxdir.J * mindist, maxdir.K * mindist);
                            nomshift = mindistshift;
                            howmuch = mindist;
                        }
                        else
                        {
                            maxdir = axis.Cross(maxdir2);
                            if (maxdir.IsValid)
                            {
                                maxdir = maxdir.Cross(axis);
                                if (!sameway2)
                                    maxdir.IJK(maxdir.I * -1.0, maxdir.J * -1.0, maxdir.K * -1.0);
                            }
                            trf = ComputeTransform(dist2.OriginFeature, maxdir2, true, actDatumOrigin);
                            movement.IJK(maxdir.I * maxdist, maxdir.J * maxdist, maxdir.K * maxdist);
                            nomshift = maxdistshift;
                            howmuch = maxdist;
                        }
                    }
                }
            }
        }
    }
}
