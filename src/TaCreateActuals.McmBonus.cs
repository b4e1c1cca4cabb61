/*
 * Works out how a feature's size tolerance affects the actual boundary in a min/max tolerance
 * analysis: it picks the half size to use and the bonus tolerance that a maximum or least material
 * condition modifier grants. ComputeDistB and ComputeMcmBonus read the feature's size controls and
 * share two ref values with the caller: canChangeSize, which says whether the half size may still
 * be chosen, and actualRadius, the chosen half size. Whichever of the two runs first with
 * canChangeSize true fixes actualRadius and clears the flag. A later ComputeMcmBonus call then
 * measures the bonus against that fixed size instead of granting the full size range.
 * GetNomHalfSize supplies the nominal half size and inner/outer flag that ComputeMcmBonus needs
 * when only surface profiles control the size.
 */
using System;
using System.Runtime.CompilerServices;
using PrizMetrik.GdtAnalysis;
using PrizMetrik.Geometry;
using PrizMetrik.GdtAnalysisSupport;
namespace SolidWorks.ToleranceAnalysisMinMax
{
    #region Actual creation

    //******************************************************
    /// <summary>
    /// This class creates the actual boundary.
    /// </summary>

    public partial class TaCreateActuals
    {
        /// <summary>
        /// Change the half size of feature if Distance between Direction Vector is available.
        /// </summary>
        void ComputeDistB(
            GdtVerifiedFeature feature,
            GdtDistanceBetween distb,
            GeoUnitVector direction,
            ref bool canChangeSize,
            ref double actualRadius)
        {
            // Runs only when the distance-between measurement uses this feature as a feature of
            // size and the half size has not been fixed yet; otherwise actualRadius and
            // canChangeSize are left as they came in.
            if (distb.FeatureFosUsage != GdtDistanceBetween.GdtDistanceFeatureOfSizeUsage.None && canChangeSize)
            {
                // canChangeSize is tested only before this loop, so every diameter, radius or
                // width control in the list writes actualRadius, and the last one in the list
                // decides the result.
                for (int i = 0; i < feature.SizeControls.Count; ++i)
                {
                    if (feature.SizeControls[i] is GdtDiameter)
                    {
                        GdtDiameter sc = feature.SizeControls[i] as GdtDiameter;
                        // A size control owned by a pattern is cloned and bound to this single
                        // feature so that its limits are read for this member of the pattern; the
                        // clone is detached and released once the limits have been read.
                        if (sc.Feature is GdtPattern)
                        {
                            GdtDiameter pattSc = sc.Clone() as GdtDiameter;
                            pattSc.Feature = feature.Feature;

                            canChangeSize = false;
                            // The upper limit is used when the measurement direction points the
                            // same way as the distance-between vector with FromFeature usage, or
                            // the opposite way with ToFeature usage; every other case, including a
                            // dot product of exactly zero, uses the lower limit.
                            if ((DistanceBetweenDirectionVector(distb).Dot(direction) > 0 && distb.FeatureFosUsage == GdtDistanceBetween.GdtDistanceFeatureOfSizeUsage.FromFeature)
                                || (DistanceBetweenDirectionVector(distb).Dot(direction) < 0 && distb.FeatureFosUsage == GdtDistanceBetween.GdtDistanceFeatureOfSizeUsage.ToFeature))
                            {
                                // A diameter limit is a full size, so it is halved: a diameter of
                                // 10.0 to 10.2 gives 5.1 for the upper case or 5.0 for the lower
                                // case.
                                actualRadius = pattSc.GetUpperLimit() / 2;
                            }
                            else
                            {
                                actualRadius = pattSc.GetLowerLimit() / 2;
                            }

                            // Clearing the feature link before release keeps the temporary clone
                            // from remaining attached to the real feature.
                            pattSc.Feature = null;
                            GdtPart.ReleaseGdtObject(pattSc);
                        }
                        else
                        {
                            // The same upper/lower choice as the pattern branch, read straight
                            // from the feature's own diameter control.
                            canChangeSize = false;
                            if ((DistanceBetweenDirectionVector(distb).Dot(direction) > 0 && distb.FeatureFosUsage == GdtDistanceBetween.GdtDistanceFeatureOfSizeUsage.FromFeature)
                                || (DistanceBetweenDirectionVector(distb).Dot(direction) < 0 && distb.FeatureFosUsage == GdtDistanceBetween.GdtDistanceFeatureOfSizeUsage.ToFeature))
                            {
                                actualRadius = sc.GetUpperLimit() / 2;
                            }
                            else
                            {
                                actualRadius = sc.GetLowerLimit() / 2;
                            }
                        }
                    }
                    else if (feature.SizeControls[i] is GdtRadius)
                    {
                        // Radius controls already give a half size, so their limits are copied
                        // into actualRadius without halving.
                        GdtRadius sc = feature.SizeControls[i] as GdtRadius;
                        if (sc.Feature is GdtPattern)
                        {
                            GdtRadius pattSc = sc.Clone() as GdtRadius;
                            pattSc.Feature = feature.Feature;

                            canChangeSize = false;
                            if ((DistanceBetweenDirectionVector(distb).Dot(direction) > 0 && distb.FeatureFosUsage == GdtDistanceBetween.GdtDistanceFeatureOfSizeUsage.FromFeature)
                                || (DistanceBetweenDirectionVector(distb).Dot(direction) < 0 && distb.FeatureFosUsage == GdtDistanceBetween.GdtDistanceFeatureOfSizeUsage.ToFeature))
                            {
                                // For example, a radius of 5.0 to 5.1 gives actualRadius 5.1 in
                                // the upper case.
                                actualRadius = pattSc.GetUpperLimit();
                            }
                            else
                            {
                                actualRadius = pattSc.GetLowerLimit();
                            }

                            pattSc.Feature = null;
                            GdtPart.ReleaseGdtObject(pattSc);
                        }
                        else
                        {
                            canChangeSize = false;
                            if ((DistanceBetweenDirectionVector(distb).Dot(direction) > 0 && distb.FeatureFosUsage == GdtDistanceBetween.GdtDistanceFeatureOfSizeUsage.FromFeature)
                                || (DistanceBetweenDirectionVector(distb).Dot(direction) < 0 && distb.FeatureFosUsage == GdtDistanceBetween.GdtDistanceFeatureOfSizeUsage.ToFeature))
                            {
                                actualRadius = sc.GetUpperLimit();
                            }
                            else
                            {
                                actualRadius = sc.GetLowerLimit();
                            }
                        }
                    }
                    else if (feature.SizeControls[i] is GdtWidth)
                    {
                        // A width is a full size like a diameter, so its limits are halved to give
                        // the half size.
                        GdtWidth sc = feature.SizeControls[i] as GdtWidth;
                        if (sc.Feature is GdtPattern)
                        {
                            GdtWidth pattSc = sc.Clone() as GdtWidth;
                            pattSc.Feature = feature.Feature;

                            canChangeSize = false;
                            if ((DistanceBetweenDirectionVector(distb).Dot(direction) > 0 && distb.FeatureFosUsage == GdtDistanceBetween.GdtDistanceFeatureOfSizeUsage.FromFeature)
                                || (DistanceBetweenDirectionVector(distb).Dot(direction) < 0 && distb.FeatureFosUsage == GdtDistanceBetween.GdtDistanceFeatureOfSizeUsage.ToFeature))
                            {
                                actualRadius = pattSc.GetUpperLimit() / 2;
                            }
                            else
                            {
                                actualRadius = pattSc.GetLowerLimit() / 2;
                            }

                            pattSc.Feature = null;
                            GdtPart.ReleaseGdtObject(pattSc);
                        }
                        else
                        {
                            canChangeSize = false;
                            if ((DistanceBetweenDirectionVector(distb).Dot(direction) > 0 && distb.FeatureFosUsage == GdtDistanceBetween.GdtDistanceFeatureOfSizeUsage.FromFeature)
                                || (DistanceBetweenDirectionVector(distb).Dot(direction) < 0 && distb.FeatureFosUsage == GdtDistanceBetween.GdtDistanceFeatureOfSizeUsage.ToFeature))
                            {
                                actualRadius = sc.GetUpperLimit() / 2;
                            }
                            else
                            {
                                actualRadius = sc.GetLowerLimit() / 2;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Compute the MCM value of the feature.
        /// </summary>
        double ComputeMcmBonus(
            GdtVerifiedFeature feature,
            GdtMCM mcm,
            double nominal,
            bool canMCM,
            bool isInner,
            bool length,
            ref bool canChangeSize,
            ref double actualRadius)
        {
            // Stays 0 when the modifier is neither MMC nor LMC, when canMCM is false, when the
            // feature is the datum end of the measurement, or when no matching size control is
            // found.
            double mcmBonus = 0;

            // if datum feature, then do not change bonus tolerance depending on material condition modifier.
            bool datum = _computation.Measurement.FromUsage == GdtDistanceBetween.GdtDistanceFeatureOfSizeUsage.ToFeature
                && !isInner && this._computation.Measurement.FromFeature.Equals(feature.Feature)
                || _computation.Measurement.ToUsage == GdtDistanceBetween.GdtDistanceFeatureOfSizeUsage.ToFeature
                && !isInner && this._computation.Measurement.ToFeature.Equals(feature.Feature);

            // Because && binds tighter than ||, the datum test above is true when either
            // measurement end uses ToFeature for an outer feature that is this feature; only
            // non-datum features with an MMC or LMC modifier get a bonus.
            if ((mcm == GdtMCM.MaximumMaterialCondition ||
                mcm == GdtMCM.LeastMaterialCondition)
                && canMCM
                && !datum)
            {
                // getSC records that a real size control matched; hadSurfSC, surfMyBonus and
                // surfMmeasBonusMin collect the surface-profile fallback, which is used only if no
                // size control matched anywhere in the list.
                bool getSC = false;
                bool hadSurfSC = false;
                double surfMyBonus = 0;
                double surfMmeasBonusMin = 0;
                // mcmBonus is reassigned by each matching size control, so the last one in the
                // list wins. canChangeSize is cleared by the first one, so later ones measure
                // against the size it fixed.
                for (int s = 0; s < feature.SizeControls.Count; ++s)
                {
                    // Diameter, radius and width controls are used only when length is false, and
                    // length controls only when length is true.
                    if (feature.SizeControls[s] is GdtDiameter && !length)
                    {
                        getSC = true;
                        GdtDiameter sc = feature.SizeControls[s] as GdtDiameter;
                        if (sc.Feature is GdtPattern)
                        {
                            GdtDiameter pattSc = sc.Clone() as GdtDiameter;
                            pattSc.Feature = feature.Feature;

                            // On the first use the half size is set to the limit that leaves the
                            // most material allowed by the modifier, and the bonus is the full
                            // size range. Example: a hole (inner) of 10.0 to 10.2 at MMC gives
                            // actualRadius 5.1 and a bonus of 0.2.
                            if (canChangeSize)
                            {
                                canChangeSize = false;
                                // Upper limit for MMC on an inner feature or LMC on an outer
                                // feature; lower limit for the other two combinations.
                                if ((mcm == GdtMCM.MaximumMaterialCondition && isInner ||
                                mcm == GdtMCM.LeastMaterialCondition && !isInner))
                                {
                                    actualRadius = pattSc.GetUpperLimit() / 2;
                                }
                                else
                                {
                                    actualRadius = pattSc.GetLowerLimit() / 2;
                                }
                                mcmBonus = pattSc.GetUpperLimit() - pattSc.GetLowerLimit();
                            }
                            else if ((mcm == GdtMCM.MaximumMaterialCondition && isInner ||
                                mcm == GdtMCM.LeastMaterialCondition && !isInner))
                            {
                                // When the size is already fixed, the bonus is the distance from
                                // the fixed size to the lower limit: with actualRadius 5.05 and a
                                // lower limit of 10.0 this gives 10.1 - 10.0 = 0.1.
                                mcmBonus = actualRadius * 2 - pattSc.GetLowerLimit();
                            }
                            else
                            {
                                // The opposite combinations measure from the fixed size up to the
                                // upper limit: upper 10.2 with actualRadius 5.05 gives 10.2 - 10.1
                                // = 0.1.
                                mcmBonus = pattSc.GetUpperLimit() - actualRadius * 2;
                            }


                            pattSc.Feature = null;
                            GdtPart.ReleaseGdtObject(pattSc);
                        }
                        else
                        {
                            if (canChangeSize)
                            {

                                canChangeSize = false;
                                if ((mcm == GdtMCM.MaximumMaterialCondition && isInner ||
                                mcm == GdtMCM.LeastMaterialCondition && !isInner))
                                {
                                    actualRadius = sc.GetUpperLimit() / 2;
                                }
                                else
                                {
                                    actualRadius = sc.GetLowerLimit() / 2;
                                }

                                mcmBonus = sc.GetUpperLimit() - sc.GetLowerLimit();
                            }
                            else if ((mcm == GdtMCM.MaximumMaterialCondition && isInner ||
                                mcm == GdtMCM.LeastMaterialCondition && !isInner))
                            {
                                mcmBonus = actualRadius * 2 - sc.GetLowerLimit();
                            }
                            else
                            {
                                mcmBonus = sc.GetUpperLimit() - actualRadius * 2;
                            }
                        }
                    }
                    else if (feature.SizeControls[s] is GdtRadius && !length)
                    {
                        // A radius range is doubled so that the bonus is always expressed on the
                        // full size, matching the diameter and width branches.
                        getSC = true;
                        GdtRadius sc = feature.SizeControls[s] as GdtRadius;
                        if (sc.Feature is GdtPattern)
                        {
                            GdtRadius pattSc = sc.Clone() as GdtRadius;
                            pattSc.Feature = feature.Feature;

                            if (canChangeSize)
                            {
                                canChangeSize = false;
                                if ((mcm == GdtMCM.MaximumMaterialCondition && isInner ||
                                mcm == GdtMCM.LeastMaterialCondition && !isInner))
                                {
                                    actualRadius = pattSc.GetUpperLimit();
                                }
                                else
                                {
                                    actualRadius = pattSc.GetLowerLimit();
                                }
                                // Example: a radius of 5.0 to 5.1 gives a bonus of (5.1 - 5.0) * 2
                                // = 0.2, while actualRadius takes the limit itself without
                                // halving.
                                mcmBonus = (pattSc.GetUpperLimit() - pattSc.GetLowerLimit()) * 2;
                            }
                            else if ((mcm == GdtMCM.MaximumMaterialCondition && isInner ||
                                mcm == GdtMCM.LeastMaterialCondition && !isInner))
                            {
                                // The fixed half size is compared with the radius limit directly
                                // and the difference is then doubled: actualRadius 5.05 and lower
                                // 5.0 give 0.1.
                                mcmBonus = (actualRadius - pattSc.GetLowerLimit()) * 2;
                            }
                            else
                            {
                                mcmBonus = (pattSc.GetUpperLimit() - actualRadius) * 2;
                            }

                            pattSc.Feature = null;
                            GdtPart.ReleaseGdtObject(pattSc);
                        }
                        else
                        {
                            if (canChangeSize)
                            {
                                canChangeSize = false;
                                if ((mcm == GdtMCM.MaximumMaterialCondition && isInner ||
                                mcm == GdtMCM.LeastMaterialCondition && !isInner))
                                {
                                    actualRadius = sc.GetUpperLimit();
                                }
                                else
                                {
                                    actualRadius = sc.GetLowerLimit();
                                }

                                mcmBonus = (sc.GetUpperLimit() - sc.GetLowerLimit()) * 2;
                            }
                            else if ((mcm == GdtMCM.MaximumMaterialCondition && isInner ||
                                mcm == GdtMCM.LeastMaterialCondition && !isInner))
                            {
                                mcmBonus = (actualRadius - sc.GetLowerLimit()) * 2;
                            }
                            else
                            {
                                mcmBonus = (sc.GetUpperLimit() - actualRadius) * 2;
                            }
                        }
                    }
                    else if (feature.SizeControls[s] is GdtWidth && !length)
                    {
                        // Width limits are full sizes, handled the same way as a diameter: they
                        // are halved for actualRadius and used as they stand for the bonus.
                        getSC = true;
                        GdtWidth sc = feature.SizeControls[s] as GdtWidth;
                        if (sc.Feature is GdtPattern)
                        {
                            GdtWidth pattSc = sc.Clone() as GdtWidth;
                            pattSc.Feature = feature.Feature;

                            if (canChangeSize)
                            {
                                canChangeSize = false;
                                if ((mcm == GdtMCM.MaximumMaterialCondition && isInner ||
                                mcm == GdtMCM.LeastMaterialCondition && !isInner))
                                {
                                    actualRadius = pattSc.GetUpperLimit() / 2;
                                }
                                else
                                {
                                    actualRadius = pattSc.GetLowerLimit() / 2;
                                }
                                mcmBonus = pattSc.GetUpperLimit() - pattSc.GetLowerLimit();
                            }
                            else if ((mcm == GdtMCM.MaximumMaterialCondition && isInner ||
                                mcm == GdtMCM.LeastMaterialCondition && !isInner))
                            {
                                mcmBonus = actualRadius * 2 - pattSc.GetLowerLimit();
                            }
                            else
                            {
                                mcmBonus = pattSc.GetUpperLimit() - actualRadius * 2;
                            }

                            pattSc.Feature = null;
                            GdtPart.ReleaseGdtObject(pattSc);
                        }
                        else
                        {
                            if (canChangeSize)
                            {
                                canChangeSize = false;
                                if ((mcm == GdtMCM.MaximumMaterialCondition && isInner ||
                                mcm == GdtMCM.LeastMaterialCondition && !isInner))
                                {
                                    actualRadius = sc.GetUpperLimit() / 2;
                                }
                                else
                                {
                                    actualRadius = sc.GetLowerLimit() / 2;
                                }
                                mcmBonus = sc.GetUpperLimit() - sc.GetLowerLimit();
                            }
                            else if ((mcm == GdtMCM.MaximumMaterialCondition && isInner ||
                                mcm == GdtMCM.LeastMaterialCondition && !isInner))
                            {
                                mcmBonus = actualRadius * 2 - sc.GetLowerLimit();
                            }
                            else
                            {
                                mcmBonus = sc.GetUpperLimit() - actualRadius * 2;
                            }
                        }
                    }
                    else if (feature.SizeControls[s] is GdtLength && length)
                    {
                        // A length control is treated like a full size: its limits are halved into
                        // actualRadius and the bonus uses the full length range.
                        getSC = true;
                        GdtLength sc = feature.SizeControls[s] as GdtLength;
                        if (sc.Feature is GdtPattern)
                        {
                            GdtLength pattSc = sc.Clone() as GdtLength;
                            pattSc.Feature = feature.Feature;
                            if (canChangeSize)
                            {
                                canChangeSize = false;
                                if ((mcm == GdtMCM.MaximumMaterialCondition && isInner ||
                                mcm == GdtMCM.LeastMaterialCondition && !isInner))
                                {
                                    actualRadius = pattSc.GetUpperLimit() / 2;
                                }
                                else
                                {
                                    actualRadius = pattSc.GetLowerLimit() / 2;
                                }
                                mcmBonus = pattSc.GetUpperLimit() - pattSc.GetLowerLimit();
                            }
                            else if ((mcm == GdtMCM.MaximumMaterialCondition && isInner ||
                                mcm == GdtMCM.LeastMaterialCondition && !isInner))
                            {
                                mcmBonus = actualRadius * 2 - pattSc.GetLowerLimit();
                            }
                            else
                            {
                                mcmBonus = pattSc.GetUpperLimit() - actualRadius * 2;
                            }

                            pattSc.Feature = null;
                            GdtPart.ReleaseGdtObject(pattSc);
                        }
                        else
                        {
                            if (canChangeSize)
                            {
                                canChangeSize = false;
                                if ((mcm == GdtMCM.MaximumMaterialCondition && isInner ||
                                mcm == GdtMCM.LeastMaterialCondition && !isInner))
                                {
                                    actualRadius = sc.GetUpperLimit() / 2;
                                }
                                else
                                {
                                    actualRadius = sc.GetLowerLimit() / 2;
                                }
                                mcmBonus = sc.GetUpperLimit() - sc.GetLowerLimit();
                            }
                            else if ((mcm == GdtMCM.MaximumMaterialCondition && isInner ||
                                mcm == GdtMCM.LeastMaterialCondition && !isInner))
                            {
                                mcmBonus = actualRadius * 2 - sc.GetLowerLimit();
                            }
                            else
                            {
                                mcmBonus = sc.GetUpperLimit() - actualRadius * 2;
                            }
                        }
                    }
                    else if (feature.SizeControls[s] is GdtSurfaceProfile && !getSC)
                    {
                        // Surface profiles are considered only while no size control has matched
                        // earlier in the list. If a size control matches later, the final check
                        // below discards the profile results.
                        GdtSurfaceProfile sc = feature.SizeControls[s] as GdtSurfaceProfile;
                        GdtFeature feat = feature.Feature;

                        // The outer tolerance zone is totd and the inner zone is whatever remains
                        // of the total profile tolerance.
                        double totd = sc.OuterToleranceValue;
                        double inntol = sc.Tolerance - sc.OuterToleranceValue;
                        double halfsize = 0;
                        bool isinner = true;
                        // The nominal half size and inner/outer flag come from the feature's
                        // nominal geometry; features of other types return false and the profile
                        // is skipped without setting hadSurfSC.
                        bool exists = this.GetNomHalfSize(feat, length, ref halfsize, ref isinner);

                        if (exists)
                        {
                            // The inner zone adds to an inner feature's size and the outer zone
                            // subtracts from it; an outer feature swaps them. Example: halfsize 5,
                            // Tolerance 0.4, outer 0.1, inner: upper (5 + 0.3) * 2 = 10.6, lower
                            // (5 - 0.1) * 2 = 9.8.
                            double uppsurfTol = (halfsize + ((isinner) ? inntol : totd)) * 2;
                            double lowsurfTol = (halfsize - ((isinner) ? totd : inntol)) * 2;
                            // canChangeSize is not cleared inside this loop, so every profile is
                            // compared and the one with the smallest size range sets the half
                            // size.
                            if (canChangeSize)
                            {

                                // if new surf_tol is smaller than min bonus
                                if (!hadSurfSC || uppsurfTol - lowsurfTol < surfMmeasBonusMin)
                                {
                                    // The upper or lower choice uses the isInner parameter, not
                                    // the isinner value read from the nominal geometry.
                                    if ((mcm == GdtMCM.MaximumMaterialCondition && isInner ||
                                    mcm == GdtMCM.LeastMaterialCondition && !isInner))
                                    {
                                        // Half of the profile-derived full size becomes the half
                                        // size candidate; with the example above the MMC inner
                                        // case gives 10.6 / 2 = 5.3.
                                        surfMyBonus = uppsurfTol / 2;
                                    }
                                    else
                                    {
                                        surfMyBonus = lowsurfTol / 2;
                                    }
                                    // The candidate bonus is the full profile size range, 10.6 -
                                    // 9.8 = 0.8 in the example, which is twice the total profile
                                    // tolerance.
                                    surfMmeasBonusMin = uppsurfTol - lowsurfTol;
                                }
                            }
                            else if ((mcm == GdtMCM.MaximumMaterialCondition && isInner ||
                                mcm == GdtMCM.LeastMaterialCondition && !isInner))
                            {
                                // With the size already fixed, the smallest gap between the fixed
                                // size and the lower profile size is kept across all profiles.
                                if (!hadSurfSC || (actualRadius * 2 - lowsurfTol) < surfMmeasBonusMin)
                                {
                                    surfMmeasBonusMin = actualRadius * 2 - lowsurfTol;
                                }
                            }
                            else
                            {
                                // The same minimum is kept for the gap from the fixed size up to
                                // the upper profile size.
                                if (!hadSurfSC || (uppsurfTol - actualRadius * 2) < surfMmeasBonusMin)
                                {
                                    surfMmeasBonusMin = uppsurfTol - actualRadius * 2;
                                }
                            }
                            // Set only after a profile with known nominal geometry has been
                            // processed, so the first such profile always initialises the minimum.
                            hadSurfSC = true;
                        }
                    }
                }

                // Profile results replace mcmBonus only when no diameter, radius, width or length
                // control matched; if canChangeSize was false, actualRadius keeps the value fixed
                // earlier and only the bonus is taken.
                if (hadSurfSC && !getSC)
                {
                    if (canChangeSize)
                    {
                        // surfMyBonus already holds a half size (half of the chosen profile size),
                        // so it is assigned to actualRadius as it stands.
                        actualRadius = surfMyBonus;
                        canChangeSize = false;
                    }
                    mcmBonus = surfMmeasBonusMin;
                }
            }
            // Returns a full-size bonus value; actualRadius and canChangeSize have been updated
            // through the ref parameters where a size control or profile allowed it.
            return mcmBonus;
        }

        /// <summary>
        /// Get the half size of size feature and whether it is inner feature or not.
        /// </summary>
        bool GetNomHalfSize(
            GdtFeature feat,
            bool length,
            ref double halfsize,
            ref bool isinner)
        {
            // halfsize and isinner are written only when the feature type is recognised; otherwise
            // the caller's values stay untouched and false is returned.
            bool exists = false;

            // Types are tested in this order and the first match wins, with each compound variant
            // tested before the plain one of the same shape.
            if (feat is GdtCompoundWidth)
            {
                GdtCompoundWidth gCompW = feat as GdtCompoundWidth;
                GeoOpenSlot openslot = gCompW.GetNomCompoundWidth();
                // Open slots and compound widths always use half the width; the length flag has no
                // effect for them.
                halfsize = openslot.Width / 2;
                isinner = gCompW.IsInner;
                exists = true;
            }
            else if (feat is GdtOpenSlot)
            {
                GdtOpenSlot gOpenslot = feat as GdtOpenSlot;
                GeoOpenSlot openslot = gOpenslot.GetNomOpenSlot();
                halfsize = openslot.Width / 2;
                isinner = gOpenslot.IsInner;
                exists = true;
            }
            else if (feat is GdtCompoundNotch)
            {
                GdtCompoundNotch gCompN = feat as GdtCompoundNotch;
                GeoNotch gnotch = gCompN.GetNomNotch();
                // Notches and closed slots honour the length flag and take half the nominal length
                // instead of half the width when it is set.
                halfsize = length ? gnotch.Length / 2 : gnotch.Width / 2;
                isinner = gCompN.IsInner;
                exists = true;
            }
            else if (feat is GdtNotch)
            {
                GdtNotch gNotch = feat as GdtNotch;
                GeoNotch gnotch = gNotch.GetNomNotch();
                halfsize = length ? gnotch.Length / 2 : gnotch.Width / 2;
                isinner = gNotch.IsInner;
                exists = true;
            }
            else if (feat is GdtCompoundClosedSlot3D)
            {
                GdtCompoundClosedSlot3D gCompCS = feat as GdtCompoundClosedSlot3D;
                GeoClosedSlot closedSlot = gCompCS.GetNomClosedSlot();
                halfsize = length ? closedSlot.Length / 2 : closedSlot.Width / 2;
                isinner = gCompCS.IsInner;
                exists = true;
            }
            else if (feat is GdtClosedSlot3D)
            {
                GdtClosedSlot3D gClosedslot = feat as GdtClosedSlot3D;
                GeoClosedSlot closedSlot = gClosedslot.GetNomClosedSlot();
                halfsize = length ? closedSlot.Length / 2 : closedSlot.Width / 2;
                isinner = gClosedslot.IsInner;
                exists = true;
            }
            else if (feat is GdtCylinder)
            {
                GdtCylinder gCylinder = feat as GdtCylinder;
                GeoCylinder cylinder = gCylinder.GetNomCylinder();
                // Cylinders, circles and spheres use their nominal radius as the half size and
                // ignore the length flag.
                halfsize = cylinder.R;
                isinner = gCylinder.IsInner;
                exists = true;
            }
            else if (feat is GdtCircle)
            {
                GdtCircle gCircle = feat as GdtCircle;
                GeoCircle circle = gCircle.GetNomCircle();
                halfsize = circle.R;
                isinner = gCircle.IsInner;
                exists = true;
            }
            else if (feat is GdtSphere)
            {
                GdtSphere gSphere = feat as GdtSphere;
                GeoSphere sphere = gSphere.GetNomSphere();
                halfsize = sphere.R;
                isinner = gSphere.IsInner;
                exists = true;
            }

            // True means halfsize and isinner were filled from the feature's nominal geometry.
            return exists;
        }
    }
    #endregion
}
