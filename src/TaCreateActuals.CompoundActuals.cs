/*
 * Applies an MCM bonus from a datum reference to the actual size of sphere, open-slot and
 * compound-width features, and rebuilds the actual sub-features of compound width, wedge and notch
 * features from their actual composite shape. Each SetActualDatumToMCMBonus overload finds a datum
 * on the feature that is linked to a feature of the given part. It collects the modifier with
 * which control frames cite that datum. When a single gdtLMcm or gdtMMcm modifier results, it
 * grows or shrinks the nominal size by the amount from ComputeMcmBonusAdjustment and writes that
 * size into the actual geometry. The SetActualCompound* helpers each build a frame on the nominal
 * and on the actual shape, carry the nominal sub-features through the transform between them, and
 * set the actual composite last.
 */
namespace SolidWorks.ToleranceAnalysisMinMax
{
    public partial class TaCreateActuals
    {

        /// <summary>
        /// Sphere overload: resizes the actual sphere's diameter by the MCM bonus from a datum
        /// reference and leaves its actual center where it was. It does nothing when canMCM is
        /// false, when no qualifying datum is found, when control frames cite the datum with
        /// conflicting modifiers, or when the resolved modifier is neither gdtLMcm nor gdtMMcm. The
        /// two other overloads follow the same steps and differ only in the geometry they read and
        /// write.
        /// </summary>
        private void SetActualDatumToMCMBonus(TaPart part, PrizMetrik.GdtAnalysisSupport.GdtVerifiedFeature feature, PrizMetrik.GdtAnalysis.GdtSimpleSphere ssph, bool canMCM, bool isInner, TaAssemblyFeature assyFeat)
        {
            // All work depends on this flag. It is also passed on to ComputeMcmBonusAdjustment,
            // where it is always true.
            if (canMCM)
            {
                PrizMetrik.GdtAnalysis.GdtDatum datum = null;
                PrizMetrik.GdtAnalysis.GdtObjectCollection annots;
                // Both loops test datum == null, so the search ends at the first datum on the
                // sphere with at least one applied annotation whose feature belongs to this part.
                // Later datums are never looked at.
                for (int inAn = 0; (datum == null) && (inAn < ((System.Collections.CollectionBase)(ssph.GetAppliedAnnotations())).Count); inAn++)
                {
                    if (ssph.GetAppliedAnnotations()[inAn] is PrizMetrik.GdtAnalysis.GdtDatum)
                    {
                        // These are the annotations hung on that datum. Only their Feature is
                        // compared against the part's feature list.
                        annots = ((PrizMetrik.GdtAnalysis.GdtAnnotation)(ssph.GetAppliedAnnotations()[inAn] as PrizMetrik.GdtAnalysis.GdtDatum)).GetAppliedAnnotations();
                        for (int inAp = 0; (datum == null) && (inAp < ((System.Collections.CollectionBase)annots).Count); inAp++)
                        {
                            PrizMetrik.GdtAnalysis.GdtFeature annoFtr = (annots[inAp] as PrizMetrik.GdtAnalysis.GdtAnnotation).Feature;
                            // Membership in part.Part.Features is the only test. A datum that is
                            // used only by annotations on other parts' features is skipped.
                            if (part.Part.Features.Contains(annoFtr))
                            {
                                datum = ssph.GetAppliedAnnotations()[inAn] as PrizMetrik.GdtAnalysis.GdtDatum;
                            }
                        }
                    }
                }

                // With no datum found, the actual sphere and assyFeat are left untouched.
                if (datum != null)
                {
                    // The modifier starts as gdtMcmUnspecified. It is replaced only while it is
                    // still unspecified or gdtRfsMcm, so the first gdtLMcm or gdtMMcm met becomes
                    // fixed. For example, references R, M, R give gdtMMcm, and M then L sets
                    // DifferentMCMs.
                    PrizMetrik.GdtAnalysis.GdtMCM bonusMCM = PrizMetrik.GdtAnalysis.GdtMCM.gdtMcmUnspecified;
                    bool DifferentMCMs = false;

                    // Every GdtWithDatums annotation on the datum is scanned, and its primary,
                    // secondary and tertiary references go through the same rule. So the order of
                    // the scan decides which modifier is taken first.
                    annots = ((PrizMetrik.GdtAnalysis.GdtAnnotation)datum).GetAppliedAnnotations();
                    for (int inAn = 0; inAn < ((System.Collections.CollectionBase)annots).Count; inAn++)
                    {
                        if (annots[inAn] is PrizMetrik.GdtAnalysis.GdtWithDatums)
                        {
                            PrizMetrik.GdtAnalysis.GdtWithDatums annoWD = annots[inAn] as PrizMetrik.GdtAnalysis.GdtWithDatums;
                            PrizMetrik.GdtAnalysis.GdtAppliedDatumCollection ads;

                            // Check Primary Datums
                            ads = annoWD.GetPrimaryDatums();
                            for (int ad = 0; ad < ((System.Collections.CollectionBase)ads).Count; ad++)
                            {
                                // Only references that point at this exact datum count. References
                                // to other datums in the same frame are ignored.
                                if (ads[ad].Datum.Equals(datum))
                                {
                                    if (bonusMCM == PrizMetrik.GdtAnalysis.GdtMCM.gdtMcmUnspecified || bonusMCM == PrizMetrik.GdtAnalysis.GdtMCM.gdtRfsMcm)
                                    {
                                        bonusMCM = ads[ad].Modifier;
                                    }
                                    else if (bonusMCM != ads[ad].Modifier && ads[ad].Modifier != PrizMetrik.GdtAnalysis.GdtMCM.gdtMcmUnspecified && ads[ad].Modifier != PrizMetrik.GdtAnalysis.GdtMCM.gdtRfsMcm)
                                    {
                                        DifferentMCMs = true;
                                    }
                                }
                            }

                            // Check Secondary Datums
                            ads = annoWD.GetSecondaryDatums();
                            for (int ad = 0; ad < ((System.Collections.CollectionBase)ads).Count; ad++)
                            {
                                if (ads[ad].Datum.Equals(datum))
                                {
                                    if (bonusMCM == PrizMetrik.GdtAnalysis.GdtMCM.gdtMcmUnspecified || bonusMCM == PrizMetrik.GdtAnalysis.GdtMCM.gdtRfsMcm)
                                    {
                                        bonusMCM = ads[ad].Modifier;
                                    }
                                    else if (bonusMCM != ads[ad].Modifier && ads[ad].Modifier != PrizMetrik.GdtAnalysis.GdtMCM.gdtMcmUnspecified && ads[ad].Modifier != PrizMetrik.GdtAnalysis.GdtMCM.gdtRfsMcm)
                                    {
                                        DifferentMCMs = true;
                                    }
                                }
                            }

                            // Check Tertiary Datums
                            ads = annoWD.GetTertiaryDatums();
                            for (int ad = 0; ad < ((System.Collections.CollectionBase)ads).Count; ad++)
                            {
                                if (ads[ad].Datum.Equals(datum))
                                {
                                    if (bonusMCM == PrizMetrik.GdtAnalysis.GdtMCM.gdtMcmUnspecified || bonusMCM == PrizMetrik.GdtAnalysis.GdtMCM.gdtRfsMcm)
                                    {
                                        bonusMCM = ads[ad].Modifier;
                                    }
                                    else if (bonusMCM != ads[ad].Modifier && ads[ad].Modifier != PrizMetrik.GdtAnalysis.GdtMCM.gdtMcmUnspecified && ads[ad].Modifier != PrizMetrik.GdtAnalysis.GdtMCM.gdtRfsMcm)
                                    {
                                        DifferentMCMs = true;
                                    }
                                }
                            }
                        }
                    }


                    // A conflict means no bonus is applied at all, even though one modifier was
                    // already recorded.
                    if (!DifferentMCMs)
                    {
                        // Unspecified and gdtRfsMcm results fall through here with no change.
                        if (bonusMCM == PrizMetrik.GdtAnalysis.GdtMCM.gdtLMcm || bonusMCM == PrizMetrik.GdtAnalysis.GdtMCM.gdtMMcm)
                        {
                            PrizMetrik.Geometry.GeoSphere ns = ssph.GetNomSphere();
                            PrizMetrik.Geometry.GeoSphere act = ssph.GetActSphere();

                            // Size comes from the nominal radius, not from the current actual
                            // sphere. A previous actual size is therefore not added to, and the
                            // result is nominal plus or minus the bonus.
                            double size = ns.R * 2.0;
                            // The trailing false and the resolved modifier choose how
                            // ComputeMcmBonusAdjustment computes the amount. Its result is used
                            // below as a magnitude whose sign is set by the branch.
                            double amt = ComputeMcmBonusAdjustment(feature, bonusMCM, size, canMCM, isInner, false);

                            // Example: isInner with gdtMMcm, nominal R 5, amt 0.2 gives size 10.2.
                            // The same numbers with an outer feature and gdtMMcm give 9.8.
                            if ((isInner && bonusMCM == PrizMetrik.GdtAnalysis.GdtMCM.gdtMMcm) || (!isInner && bonusMCM == PrizMetrik.GdtAnalysis.GdtMCM.gdtLMcm))
                            {
                                //this is an actual Hole
                                size += amt;
                            }
                            else
                            {
                                //this is an Actual Shaft
                                size -= amt;
                            }

                            // The actual center X, Y, Z is kept; only the radius becomes size /
                            // 2.0, for example 5.1 for a size of 10.2.
                            act.XYZR(act.X, act.Y, act.Z, size / 2.0);
                            ssph.SetActSphere(act);
                            // The flag is cleared only when the bonus has actually been written.
                            // All early exits leave it as it was.
                            assyFeat.CanChangeSize = false;
                        }
                    }
                }

            }
        }
        /// <summary>
        /// Open-slot overload: the same datum search and modifier rule as the sphere overload,
        /// applied to the slot width. The actual slot's position and direction are kept, and only
        /// its width is replaced.
        /// </summary>
        private void SetActualDatumToMCMBonus(TaPart part, PrizMetrik.GdtAnalysisSupport.GdtVerifiedFeature feature, PrizMetrik.GdtAnalysis.GdtOpenSlot slt, bool canMCM, bool isInner, TaAssemblyFeature assyFeat)
        {
            if (canMCM)
            {
                PrizMetrik.GdtAnalysis.GdtDatum datum = null;
                PrizMetrik.GdtAnalysis.GdtObjectCollection annots;
                // The first datum on the slot that is tied to a feature of this part wins, exactly
                // as for the sphere.
                for (int inAn = 0; datum == null && inAn < ((System.Collections.CollectionBase)(slt.GetAppliedAnnotations())).Count; inAn++)
                {
                    if (slt.GetAppliedAnnotations()[inAn] is PrizMetrik.GdtAnalysis.GdtDatum)
                    {
                        annots = ((PrizMetrik.GdtAnalysis.GdtAnnotation)(slt.GetAppliedAnnotations()[inAn] as PrizMetrik.GdtAnalysis.GdtDatum)).GetAppliedAnnotations();
                        for (int inAp = 0; datum == null && inAp < ((System.Collections.CollectionBase)annots).Count; inAp++)
                        {
                            PrizMetrik.GdtAnalysis.GdtFeature annoFtr = (annots[inAp] as PrizMetrik.GdtAnalysis.GdtAnnotation).Feature;
                            // The same part-membership test decides whether this datum is used.
                            if (part.Part.Features.Contains(annoFtr))
                            {
                                datum = slt.GetAppliedAnnotations()[inAn] as PrizMetrik.GdtAnalysis.GdtDatum;
                            }
                        }
                    }
                }

                if (datum != null)
                {
                    // The modifier starts unspecified and the rule below is the same as for the
                    // sphere: the first material modifier sticks, and a different one sets the
                    // conflict flag.
                    PrizMetrik.GdtAnalysis.GdtMCM bonusMCM = PrizMetrik.GdtAnalysis.GdtMCM.gdtMcmUnspecified;
                    bool DifferentMCMs = false;

                    annots = ((PrizMetrik.GdtAnalysis.GdtAnnotation)datum).GetAppliedAnnotations();
                    for (int inAn = 0; inAn < ((System.Collections.CollectionBase)annots).Count; inAn++)
                    {
                        if (annots[inAn] is PrizMetrik.GdtAnalysis.GdtWithDatums)
                        {
                            PrizMetrik.GdtAnalysis.GdtWithDatums annoWD = annots[inAn] as PrizMetrik.GdtAnalysis.GdtWithDatums;
                            PrizMetrik.GdtAnalysis.GdtAppliedDatumCollection ads;

                            // Check Primary Datums
                            ads = annoWD.GetPrimaryDatums();
                            // Primary references to this datum come first in the scan, so a
                            // material modifier there fixes the result before secondary or
                            // tertiary ones are read.
                            for (int ad = 0; ad < ((System.Collections.CollectionBase)ads).Count; ad++)
                            {
                                if (ads[ad].Datum.Equals(datum))
                                {
                                    if (bonusMCM == PrizMetrik.GdtAnalysis.GdtMCM.gdtMcmUnspecified || bonusMCM == PrizMetrik.GdtAnalysis.GdtMCM.gdtRfsMcm)
                                    {
                                        bonusMCM = ads[ad].Modifier;
                                    }
                                    else if (bonusMCM != ads[ad].Modifier && ads[ad].Modifier != PrizMetrik.GdtAnalysis.GdtMCM.gdtMcmUnspecified && ads[ad].Modifier != PrizMetrik.GdtAnalysis.GdtMCM.gdtRfsMcm)
                                    {
                                        DifferentMCMs = true;
                                    }
                                }
                            }
                            // Check Secondary Datums
                            ads = annoWD.GetSecondaryDatums();
                            for (int ad = 0; ad < ((System.Collections.CollectionBase)ads).Count; ad++)
                            {
                                if (ads[ad].Datum.Equals(datum))
                                {
                                    if (bonusMCM == PrizMetrik.GdtAnalysis.GdtMCM.gdtMcmUnspecified || bonusMCM == PrizMetrik.GdtAnalysis.GdtMCM.gdtRfsMcm)
                                    {
                                        bonusMCM = ads[ad].Modifier;
                                    }
                                    else if (bonusMCM != ads[ad].Modifier && ads[ad].Modifier != PrizMetrik.GdtAnalysis.GdtMCM.gdtMcmUnspecified && ads[ad].Modifier != PrizMetrik.GdtAnalysis.GdtMCM.gdtRfsMcm)
                                    {
                                        DifferentMCMs = true;
                                    }
                                }
                            }

                            // Check Tertiary Datums
                            ads = annoWD.GetTertiaryDatums();
                            for (int ad = 0; ad < ((System.Collections.CollectionBase)ads).Count; ad++)
                            {
                                if (ads[ad].Datum.Equals(datum))
                                {
                                    if (bonusMCM == PrizMetrik.GdtAnalysis.GdtMCM.gdtMcmUnspecified || bonusMCM == PrizMetrik.GdtAnalysis.GdtMCM.gdtRfsMcm)
                                    {
                                        bonusMCM = ads[ad].Modifier;
                                    }
                                    else if (bonusMCM != ads[ad].Modifier && ads[ad].Modifier != PrizMetrik.GdtAnalysis.GdtMCM.gdtMcmUnspecified && ads[ad].Modifier != PrizMetrik.GdtAnalysis.GdtMCM.gdtRfsMcm)
                                    {
                                        DifferentMCMs = true;
                                    }
                                }
                            }
                        }
                    }


                    // Any conflict leaves the actual slot unchanged.
                    if (!DifferentMCMs)
                    {
                        if (bonusMCM == PrizMetrik.GdtAnalysis.GdtMCM.gdtLMcm || bonusMCM == PrizMetrik.GdtAnalysis.GdtMCM.gdtMMcm)
                        {
                            PrizMetrik.Geometry.GeoOpenSlot ns = slt.GetNomOpenSlot();
                            PrizMetrik.Geometry.GeoOpenSlot act = slt.GetActOpenSlot();

                            // The width is taken from the nominal slot, so repeated calls do not
                            // compound the bonus onto an earlier actual width.
                            double size = ns.Width;
                            double amt = ComputeMcmBonusAdjustment(feature, bonusMCM, size, canMCM, isInner, false);

                            // Example: an outer slot with gdtLMcm, nominal width 8, amt 0.1 gives
                            // size 8.1. With gdtMMcm it gives 7.9.
                            if ((isInner && bonusMCM == PrizMetrik.GdtAnalysis.GdtMCM.gdtMMcm) || (!isInner && bonusMCM == PrizMetrik.GdtAnalysis.GdtMCM.gdtLMcm))
                            {
                                //this is an actual Hole
                                size += amt;
                            }
                            else
                            {
                                //this is an Actual Shaft
                                size -= amt;
                            }

                            // Origin and direction are copied from the actual slot, so only the
                            // width changes.
                            act.XYZIJK(act.X, act.Y, act.Z, act.I, act.J, act.K, size);
                            slt.SetActOpenSlot(act);
                            // Set only on this successful path.
                            assyFeat.CanChangeSize = false;
                        }
                    }
                }

            }
        }
        /// <summary>
        /// Compound-width overload: the same search and modifier rule as the others. It writes
        /// through SetActualCompoundWidth rather than directly, so the two bounding planes are
        /// moved to match the new width.
        /// </summary>
        private void SetActualDatumToMCMBonus(TaPart part, PrizMetrik.GdtAnalysisSupport.GdtVerifiedFeature feature, PrizMetrik.GdtAnalysis.GdtCompoundWidth slt, bool canMCM, bool isInner, TaAssemblyFeature assyFeat)
        {
            if (canMCM)
            {
                PrizMetrik.GdtAnalysis.GdtDatum datum = null;
                PrizMetrik.GdtAnalysis.GdtObjectCollection annots;
                // Stops at the first datum on the compound width whose annotations reach a feature
                // of this part.
                for (int inAn = 0; datum == null && inAn < ((System.Collections.CollectionBase)(slt.GetAppliedAnnotations())).Count; inAn++)
                {
                    if (slt.GetAppliedAnnotations()[inAn] is PrizMetrik.GdtAnalysis.GdtDatum)
                    {
                        annots = ((PrizMetrik.GdtAnalysis.GdtAnnotation)(slt.GetAppliedAnnotations()[inAn] as PrizMetrik.GdtAnalysis.GdtDatum)).GetAppliedAnnotations();
                        for (int inAp = 0; datum == null && inAp < ((System.Collections.CollectionBase)annots).Count; inAp++)
                        {
                            PrizMetrik.GdtAnalysis.GdtFeature annoFtr = (annots[inAp] as PrizMetrik.GdtAnalysis.GdtAnnotation).Feature;
                            // A datum is used only if one of its annotations has a feature in this
                            // part.
                            if (part.Part.Features.Contains(annoFtr))
                            {
                                datum = slt.GetAppliedAnnotations()[inAn] as PrizMetrik.GdtAnalysis.GdtDatum;
                            }
                        }
                    }
                }

                if (datum != null)
                {
                    // The same accumulation as the sphere overload. The first gdtLMcm or gdtMMcm
                    // fixes the value, and unspecified or gdtRfsMcm never override it.
                    PrizMetrik.GdtAnalysis.GdtMCM bonusMCM = PrizMetrik.GdtAnalysis.GdtMCM.gdtMcmUnspecified;
                    bool DifferentMCMs = false;

                    annots = ((PrizMetrik.GdtAnalysis.GdtAnnotation)datum).GetAppliedAnnotations();
                    for (int inAn = 0; inAn < ((System.Collections.CollectionBase)annots).Count; inAn++)
                    {
                        if (annots[inAn] is PrizMetrik.GdtAnalysis.GdtWithDatums)
                        {
                            PrizMetrik.GdtAnalysis.GdtWithDatums annoWD = annots[inAn] as PrizMetrik.GdtAnalysis.GdtWithDatums;
                            PrizMetrik.GdtAnalysis.GdtAppliedDatumCollection ads;

                            // Check Primary Datums
                            ads = annoWD.GetPrimaryDatums();
                            // All three tiers of each frame are checked against this datum.
                            for (int ad = 0; ad < ((System.Collections.CollectionBase)ads).Count; ad++)
                            {
                                if (ads[ad].Datum.Equals(datum))
                                {
                                    if (bonusMCM == PrizMetrik.GdtAnalysis.GdtMCM.gdtMcmUnspecified || bonusMCM == PrizMetrik.GdtAnalysis.GdtMCM.gdtRfsMcm)
                                    {
                                        bonusMCM = ads[ad].Modifier;
                                    }
                                    else if (bonusMCM != ads[ad].Modifier && ads[ad].Modifier != PrizMetrik.GdtAnalysis.GdtMCM.gdtMcmUnspecified && ads[ad].Modifier != PrizMetrik.GdtAnalysis.GdtMCM.gdtRfsMcm)
                                    {
                                        DifferentMCMs = true;
                                    }
                                }
                            }
                            // Check Secondary Datums
                            ads = annoWD.GetSecondaryDatums();
                            for (int ad = 0; ad < ((System.Collections.CollectionBase)ads).Count; ad++)
                            {
                                if (ads[ad].Datum.Equals(datum))
                                {
                                    if (bonusMCM == PrizMetrik.GdtAnalysis.GdtMCM.gdtMcmUnspecified || bonusMCM == PrizMetrik.GdtAnalysis.GdtMCM.gdtRfsMcm)
                                    {
                                        bonusMCM = ads[ad].Modifier;
                                    }
                                    else if (bonusMCM != ads[ad].Modifier && ads[ad].Modifier != PrizMetrik.GdtAnalysis.GdtMCM.gdtMcmUnspecified && ads[ad].Modifier != PrizMetrik.GdtAnalysis.GdtMCM.gdtRfsMcm)
                                    {
                                        DifferentMCMs = true;
                                    }
                                }
                            }

                            // Check Tertiary Datums
                            ads = annoWD.GetTertiaryDatums();
                            for (int ad = 0; ad < ((System.Collections.CollectionBase)ads).Count; ad++)
                            {
                                if (ads[ad].Datum.Equals(datum))
                                {
                                    if (bonusMCM == PrizMetrik.GdtAnalysis.GdtMCM.gdtMcmUnspecified || bonusMCM == PrizMetrik.GdtAnalysis.GdtMCM.gdtRfsMcm)
                                    {
                                        bonusMCM = ads[ad].Modifier;
                                    }
                                    else if (bonusMCM != ads[ad].Modifier && ads[ad].Modifier != PrizMetrik.GdtAnalysis.GdtMCM.gdtMcmUnspecified && ads[ad].Modifier != PrizMetrik.GdtAnalysis.GdtMCM.gdtRfsMcm)
                                    {
                                        DifferentMCMs = true;
                                    }
                                }
                            }
                        }
                    }


                    // Conflicting modifiers leave everything unchanged.
                    if (!DifferentMCMs)
                    {
                        if (bonusMCM == PrizMetrik.GdtAnalysis.GdtMCM.gdtLMcm || bonusMCM == PrizMetrik.GdtAnalysis.GdtMCM.gdtMMcm)
                        {
                            PrizMetrik.Geometry.GeoOpenSlot ns = slt.GetNomCompoundWidth();
                            PrizMetrik.Geometry.GeoOpenSlot act = slt.GetActCompoundWidth();

                            // The nominal width is the base, as in the open-slot overload.
                            double size = ns.Width;
                            double amt = ComputeMcmBonusAdjustment(feature, bonusMCM, size, canMCM, isInner, false);
                            // Example: an inner width with gdtMMcm, nominal 12, amt 0.3 gives
                            // 12.3, and the planes below end up 6.15 either side of the mid plane.
                            if ((isInner && bonusMCM == PrizMetrik.GdtAnalysis.GdtMCM.gdtMMcm) || (!isInner && bonusMCM == PrizMetrik.GdtAnalysis.GdtMCM.gdtLMcm))
                            {
                                //this is an actual Hole
                                size += amt;
                            }
                            else
                            {
                                //this is an Actual Shaft
                                size -= amt;
                            }

                            act.XYZIJK(act.X, act.Y, act.Z, act.I, act.J, act.K, size);
                            // This helper moves both planes and then stores act. Calling
                            // slt.SetActCompoundWidth alone would leave the planes at their old
                            // positions.
                            SetActualCompoundWidth(slt, act);
                            // Cleared only after the width and planes have been updated.
                            assyFeat.CanChangeSize = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds a compound width's two bounding planes from a given actual composite and then
        /// stores that composite. Each plane is moved by the nominal-to-actual transform. It is
        /// then pushed out to exactly half of act.Width from the actual mid plane, on the side
        /// where the moved plane lies. Plane features that are not GdtPlane are left untouched.
        /// </summary>
        internal static void SetActualCompoundWidth(PrizMetrik.GdtAnalysis.GdtCompoundWidth slt, PrizMetrik.Geometry.GeoOpenSlot act)
        {
            //local variables
            PrizMetrik.Geometry.GeoOpenSlot ns = slt.GetNomCompoundWidth();

            //create the nominal transform
            PrizMetrik.Geometry.GeoTransform n = new PrizMetrik.Geometry.GeoTransform();
            // The nominal frame starts at the nominal slot's origin, with the slot direction I, J,
            // K as its first axis.
            PrizMetrik.Geometry.GeoPoint nO = new PrizMetrik.Geometry.GeoPoint(ns.X, ns.Y, ns.Z);
            PrizMetrik.Geometry.GeoVector nX = new PrizMetrik.Geometry.GeoVector(ns.I, ns.J, ns.K);
            // The slot has only one direction, so the second axis is any vector perpendicular to
            // it, and the third axis completes the frame by cross product.
            PrizMetrik.Geometry.GeoVector nY = nX.PerpVector();
            PrizMetrik.Geometry.GeoVector nZ = nX.Cross(nY);
            n.Transform(nO, nY, nZ);

            //create the actual transform
            PrizMetrik.Geometry.GeoTransform a = new PrizMetrik.Geometry.GeoTransform();
            // The actual frame is built the same way from the actual composite's origin and
            // direction, so the difference between the two frames gives the rigid move of the
            // feature.
            PrizMetrik.Geometry.GeoPoint aO = new PrizMetrik.Geometry.GeoPoint(act.X, act.Y, act.Z);
            PrizMetrik.Geometry.GeoVector aX = new PrizMetrik.Geometry.GeoVector(act.I, act.J, act.K);
            PrizMetrik.Geometry.GeoPlane ap = new PrizMetrik.Geometry.GeoPlane();
            // The mid plane passes through the actual origin with the actual direction as its
            // normal. Both bounding planes are measured from it.
            ap.XYZIJK(act.X, act.Y, act.Z, act.I, act.J, act.K);
            // nY and nZ are reused here for the actual frame's axes, which are derived from aX and
            // not from the nominal direction.
            nY = aX.PerpVector();
            nZ = aX.Cross(nY);
            a.Transform(aO, nY, nZ);

            //get the object transform -- from nom to act
            PrizMetrik.Geometry.GeoTransform t = n.Invert().Multiply(a);

            //adjust the plane features
            PrizMetrik.GdtAnalysis.GdtPlane p1 = slt.GetPlaneFeature1() as PrizMetrik.GdtAnalysis.GdtPlane;
            // A missing or non-plane first feature is skipped, and the second plane is still
            // processed.
            if (p1 != null)
            {
                PrizMetrik.Geometry.GeoPlane nP1 = p1.GetNomPlane();
                // Carrying the nominal plane through t keeps its offset from the mid plane and its
                // orientation relative to the composite, as the actual pose requires.
                nP1 = nP1.Transform(t);
                PrizMetrik.Geometry.GeoPoint ap1O = new PrizMetrik.Geometry.GeoPoint(nP1.X, nP1.Y, nP1.Z);
                // Projecting the moved origin onto the mid plane gives the foot point. The unit
                // vector from that foot point back to the origin says which side of the mid plane
                // this plane belongs on.
                PrizMetrik.Geometry.GeoPoint pj = PrizMetrik.Geometry.GeoPoint.Project(ap1O, ap);
                PrizMetrik.Geometry.GeoUnitVector aImp = new PrizMetrik.Geometry.GeoUnitVector(pj, ap1O);
                // The origin is reset to half the actual width from the mid plane along that side.
                // Example: width 10.2 puts the plane origin 5.1 from the mid plane, whatever its
                // nominal offset was.
                ap1O.XYZ(pj.X + aImp.I * act.Width / 2.0, pj.Y + aImp.J * act.Width / 2.0, pj.Z + aImp.K * act.Width / 2.0);
                // The moved normal is kept; only the origin is replaced by the width-corrected
                // point.
                nP1.XYZIJK(ap1O.X, ap1O.Y, ap1O.Z, nP1.I, nP1.J, nP1.K);
                p1.SetActPlane(nP1);
            }
            // The second plane gets the same treatment. Since it lies on the other side of the mid
            // plane, it ends up 5.1 the other way for the same 10.2 width.
            PrizMetrik.GdtAnalysis.GdtPlane p2 = slt.GetPlaneFeature2() as PrizMetrik.GdtAnalysis.GdtPlane;
            if (p2 != null)
            {
                PrizMetrik.Geometry.GeoPlane nP2 = p2.GetNomPlane();
                nP2 = nP2.Transform(t);
                PrizMetrik.Geometry.GeoPoint ap2O = new PrizMetrik.Geometry.GeoPoint(nP2.X, nP2.Y, nP2.Z);
                PrizMetrik.Geometry.GeoPoint pj = PrizMetrik.Geometry.GeoPoint.Project(ap2O, ap);
                PrizMetrik.Geometry.GeoUnitVector aImp = new PrizMetrik.Geometry.GeoUnitVector(pj, ap2O);
                ap2O.XYZ(pj.X + aImp.I * act.Width / 2.0, pj.Y + aImp.J * act.Width / 2.0, pj.Z + aImp.K * act.Width / 2.0);
                nP2.XYZIJK(ap2O.X, ap2O.Y, ap2O.Z, nP2.I, nP2.J, nP2.K);
                p2.SetActPlane(nP2);
            }
            // The composite is stored after both planes, with the origin, direction and width
            // exactly as given.
            slt.SetActCompoundWidth(act);
        }

        /// <summary>
        /// Moves a compound wedge's two bounding planes rigidly with the composite and then stores
        /// the actual wedge. Unlike the width and notch helpers, no width offset is applied. Each
        /// plane keeps the origin and normal it gets from the nominal-to-actual transform.
        /// </summary>
        internal static void SetActualCompoundWedge(PrizMetrik.GdtAnalysis.GdtCompoundWedge wdg, PrizMetrik.Geometry.GeoWedge act)
        {
            //local variables
            PrizMetrik.Geometry.GeoWedge ns = wdg.GetNomCompoundWedge();

            //create the nominal transform
            PrizMetrik.Geometry.GeoTransform n = new PrizMetrik.Geometry.GeoTransform();
            PrizMetrik.Geometry.GeoPoint nO = new PrizMetrik.Geometry.GeoPoint(ns.X, ns.Y, ns.Z);
            PrizMetrik.Geometry.GeoVector nX = new PrizMetrik.Geometry.GeoVector(ns.I, ns.J, ns.K);
            // A wedge carries its own second direction, so the frame uses DirectionI, DirectionJ,
            // DirectionK rather than an arbitrary perpendicular. This fixes the rotation about the
            // main axis.
            PrizMetrik.Geometry.GeoVector nY = new PrizMetrik.Geometry.GeoVector(ns.DirectionI, ns.DirectionJ, ns.DirectionK);
            PrizMetrik.Geometry.GeoVector nZ = nX.Cross(nY);
            n.Transform(nO, nY, nZ);

            //create the actual transform
            PrizMetrik.Geometry.GeoTransform a = new PrizMetrik.Geometry.GeoTransform();
            PrizMetrik.Geometry.GeoPoint aO = new PrizMetrik.Geometry.GeoPoint(act.X, act.Y, act.Z);
            PrizMetrik.Geometry.GeoVector aX = new PrizMetrik.Geometry.GeoVector(act.I, act.J, act.K);
            PrizMetrik.Geometry.GeoPlane ap = new PrizMetrik.Geometry.GeoPlane();
            ap.XYZIJK(act.X, act.Y, act.Z, act.I, act.J, act.K);
            // The actual frame likewise takes the actual wedge's Direction vector, so a twist of
            // the wedge about its axis is carried into t.
            nY = new PrizMetrik.Geometry.GeoVector(act.DirectionI, act.DirectionJ, act.DirectionK);
            nZ = aX.Cross(nY);
            a.Transform(aO, nY, nZ);

            //get the object transform -- from nom to act
            PrizMetrik.Geometry.GeoTransform t = n.Invert().Multiply(a);

            //adjust the plane features
            PrizMetrik.GdtAnalysis.GdtPlane p1 = wdg.GetPlaneFeature1() as PrizMetrik.GdtAnalysis.GdtPlane;
            // Non-plane or missing plane features are skipped.
            if (p1 != null)
            {
                PrizMetrik.Geometry.GeoPlane nP1 = p1.GetNomPlane();
                // The transformed nominal plane is the actual plane. Its origin and normal are
                // written back unchanged below.
                nP1 = nP1.Transform(t);
                PrizMetrik.Geometry.GeoPoint ap1O = new PrizMetrik.Geometry.GeoPoint(nP1.X, nP1.Y, nP1.Z);
                PrizMetrik.Geometry.GeoPoint pj = PrizMetrik.Geometry.GeoPoint.Project(ap1O, ap);
                PrizMetrik.Geometry.GeoUnitVector aImp = new PrizMetrik.Geometry.GeoUnitVector(pj, ap1O);
                nP1.XYZIJK(ap1O.X, ap1O.Y, ap1O.Z, nP1.I, nP1.J, nP1.K);
                p1.SetActPlane(nP1);
            }
            // The second plane is moved by the same transform as the first, so the angle between
            // the two is kept from nominal.
            PrizMetrik.GdtAnalysis.GdtPlane p2 = wdg.GetPlaneFeature2() as PrizMetrik.GdtAnalysis.GdtPlane;
            if (p2 != null)
            {
                PrizMetrik.Geometry.GeoPlane nP2 = p2.GetNomPlane();
                nP2 = nP2.Transform(t);
                PrizMetrik.Geometry.GeoPoint ap2O = new PrizMetrik.Geometry.GeoPoint(nP2.X, nP2.Y, nP2.Z);
                PrizMetrik.Geometry.GeoPoint pj = PrizMetrik.Geometry.GeoPoint.Project(ap2O, ap);
                PrizMetrik.Geometry.GeoUnitVector aImp = new PrizMetrik.Geometry.GeoUnitVector(pj, ap2O);
                nP2.XYZIJK(ap2O.X, ap2O.Y, ap2O.Z, nP2.I, nP2.J, nP2.K);
                p2.SetActPlane(nP2);
            }
            // The actual wedge is stored only after both planes are set.
            wdg.SetActCompoundWedge(act);
        }

        /// <summary>
        /// Rebuilds a compound notch's side planes and closed end from the actual notch, and then
        /// stores the actual notch. Side planes are placed half of act.Width from a mid plane. The
        /// closed end is placed along the longitude direction using the actual length. The end is
        /// handled only when it is a GdtCylinder or a GdtPlane; any other type is left as it was.
        /// </summary>
        internal static void SetActualCompoundNotch(PrizMetrik.GdtAnalysis.GdtCompoundNotch slt, PrizMetrik.Geometry.GeoNotch act)
        {
            //local variables
            PrizMetrik.Geometry.GeoNotch ns = slt.GetNomNotch();

            //create the nominal transform
            PrizMetrik.Geometry.GeoTransform n = new PrizMetrik.Geometry.GeoTransform();
            PrizMetrik.Geometry.GeoPoint nO = new PrizMetrik.Geometry.GeoPoint(ns.X, ns.Y, ns.Z);
            PrizMetrik.Geometry.GeoVector nX = new PrizMetrik.Geometry.GeoVector(ns.I, ns.J, ns.K);
            // The notch's Longitude vector serves as the second frame axis, so the frame follows
            // the notch's length direction.
            PrizMetrik.Geometry.GeoVector nY = new PrizMetrik.Geometry.GeoVector(ns.LongitudeI, ns.LongitudeJ, ns.LongitudeK);
            PrizMetrik.Geometry.GeoVector nZ = nX.Cross(nY);
            n.Transform(nO, nY, nZ);

            //create the actual transform
            PrizMetrik.Geometry.GeoTransform a = new PrizMetrik.Geometry.GeoTransform();
            PrizMetrik.Geometry.GeoPoint aO = new PrizMetrik.Geometry.GeoPoint(act.X, act.Y, act.Z);
            PrizMetrik.Geometry.GeoVector aX = new PrizMetrik.Geometry.GeoVector(act.I, act.J, act.K);
            PrizMetrik.Geometry.GeoPlane ap = new PrizMetrik.Geometry.GeoPlane();
            // The mid plane between the side walls has as its normal the cross product of the
            // notch direction and its longitude. This is the plane the side planes are offset
            // from.
            PrizMetrik.Geometry.GeoUnitVector ax = new PrizMetrik.Geometry.GeoUnitVector(act.I, act.J, act.K).Cross(new PrizMetrik.Geometry.GeoUnitVector(act.LongitudeI, act.LongitudeJ, act.LongitudeK));
            ap.XYZIJK(act.X, act.Y, act.Z, ax.I, ax.J, ax.K);
            PrizMetrik.Geometry.GeoPlane ap2 = new PrizMetrik.Geometry.GeoPlane();
            // This second plane, normal to the longitude through the actual origin, is the
            // reference from which the closed end is placed along the notch length.
            ap2.XYZIJK(act.X, act.Y, act.Z, act.LongitudeI, act.LongitudeJ, act.LongitudeK);
            nY = new PrizMetrik.Geometry.GeoVector(act.LongitudeI, act.LongitudeJ, act.LongitudeK);
            nZ = aX.Cross(nY);
            a.Transform(aO, nY, nZ);

            //get the object transform -- from nom to act
            PrizMetrik.Geometry.GeoTransform t = n.Invert().Multiply(a);

            //adjust the plane features
            PrizMetrik.GdtAnalysis.GdtPlane p1 = slt.GetPlaneFeature1();
            // Side planes are placed as in SetActualCompoundWidth: move by t, then put half of
            // act.Width from the mid plane on their own side.
            if (p1 != null)
            {
                PrizMetrik.Geometry.GeoPlane nP1 = p1.GetNomPlane();
                nP1 = nP1.Transform(t);
                PrizMetrik.Geometry.GeoPoint ap1O = new PrizMetrik.Geometry.GeoPoint(nP1.X, nP1.Y, nP1.Z);
                PrizMetrik.Geometry.GeoPoint pj = PrizMetrik.Geometry.GeoPoint.Project(ap1O, ap);
                PrizMetrik.Geometry.GeoUnitVector aImp = new PrizMetrik.Geometry.GeoUnitVector(pj, ap1O);
                // Example: act.Width 6 puts this plane's origin 3 from the mid plane.
                ap1O.XYZ(pj.X + aImp.I * act.Width / 2.0, pj.Y + aImp.J * act.Width / 2.0, pj.Z + aImp.K * act.Width / 2.0);
                nP1.XYZIJK(ap1O.X, ap1O.Y, ap1O.Z, nP1.I, nP1.J, nP1.K);
                p1.SetActPlane(nP1);
            }

            // The second side plane mirrors the first and lands on the opposite side of the mid
            // plane.
            PrizMetrik.GdtAnalysis.GdtPlane p2 = slt.GetPlaneFeature2();
            if (p2 != null)
            {
                PrizMetrik.Geometry.GeoPlane nP2 = p2.GetNomPlane();
                nP2 = nP2.Transform(t);
                PrizMetrik.Geometry.GeoPoint ap2O = new PrizMetrik.Geometry.GeoPoint(nP2.X, nP2.Y, nP2.Z);
                PrizMetrik.Geometry.GeoPoint pj = PrizMetrik.Geometry.GeoPoint.Project(ap2O, ap);
                PrizMetrik.Geometry.GeoUnitVector aImp = new PrizMetrik.Geometry.GeoUnitVector(pj, ap2O);
                ap2O.XYZ(pj.X + aImp.I * act.Width / 2.0, pj.Y + aImp.J * act.Width / 2.0, pj.Z + aImp.K * act.Width / 2.0);
                nP2.XYZIJK(ap2O.X, ap2O.Y, ap2O.Z, nP2.I, nP2.J, nP2.K);
                p2.SetActPlane(nP2);
            }

            // The closed end may be a cylinder or a plane. The two cases place it differently, and
            // the cylinder case also resizes it.
            PrizMetrik.GdtAnalysis.IMeasurePoints ceFtr = slt.GetClosedEndFeature();
            if (ceFtr is PrizMetrik.GdtAnalysis.GdtCylinder)
            {
                PrizMetrik.Geometry.GeoCylinder nCF = (ceFtr as PrizMetrik.GdtAnalysis.GdtCylinder).GetNomCylinder();
                nCF = nCF.Transform(t);
                PrizMetrik.Geometry.GeoPoint ap2O = new PrizMetrik.Geometry.GeoPoint(nCF.X, nCF.Y, nCF.Z);
                PrizMetrik.Geometry.GeoPoint pj = PrizMetrik.Geometry.GeoPoint.Project(ap2O, ap2);
                PrizMetrik.Geometry.GeoUnitVector aImp = new PrizMetrik.Geometry.GeoUnitVector(pj, ap2O);
                // The cylinder axis is set (Length - Width) / 2 from the longitude reference
                // plane, so its far wall reaches Length / 2. Example: Length 30, Width 6 puts the
                // axis 12 away, and 12 plus a radius of 3 is 15.
                ap2O.XYZ(pj.X + aImp.I * (act.Length - act.Width) / 2.0, pj.Y + aImp.J * (act.Length - act.Width) / 2.0, pj.Z + aImp.K * (act.Length - act.Width) / 2.0);
                // The radius is set to half the actual width so the rounded end matches the side
                // walls. The moved axis direction is kept.
                nCF.XYZIJKR(ap2O.X, ap2O.Y, ap2O.Z, nCF.I, nCF.J, nCF.K, act.Width / 2.0);
                (ceFtr as PrizMetrik.GdtAnalysis.GdtCylinder).SetActCylinder(nCF);
            }
            else if (ceFtr is PrizMetrik.GdtAnalysis.GdtPlane)
            {
                // A planar end is moved by t and then placed along the longitude.
                PrizMetrik.GdtAnalysis.GdtPlane ceP = ceFtr as PrizMetrik.GdtAnalysis.GdtPlane;
                PrizMetrik.Geometry.GeoPlane cep2 = ceP.GetNomPlane();
                cep2 = cep2.Transform(t);
                PrizMetrik.Geometry.GeoPoint ap2O = new PrizMetrik.Geometry.GeoPoint(cep2.X, cep2.Y, cep2.Z);
                PrizMetrik.Geometry.GeoPoint pj = PrizMetrik.Geometry.GeoPoint.Project(ap2O, ap2);
                PrizMetrik.Geometry.GeoUnitVector aImp = new PrizMetrik.Geometry.GeoUnitVector(pj, ap2O);
                // Example: nominal length 30 and actual 30.4 give 15 + 0.4 = 15.4. The whole
                // length change is added to the nominal half length.
                double pdOffset = ((ns.Length) / 2.0) + (act.Length - ns.Length);
                // The origin is moved to that distance from the longitude reference plane, on the
                // side where the moved plane lies, and the normal is kept.
                ap2O.XYZ(pj.X + aImp.I * pdOffset, pj.Y + aImp.J * pdOffset, pj.Z + aImp.K * pdOffset);
                cep2.XYZIJK(ap2O.X, ap2O.Y, ap2O.Z, cep2.I, cep2.J, cep2.K);
                ceP.SetActPlane(cep2);
            }

            // The actual notch is stored last, after all of its sub-features have been set.
            slt.SetActNotch(act);
        }
    }
}
