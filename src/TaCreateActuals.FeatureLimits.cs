/*
 * Derives size limits and material-condition bonuses for assembly features from a verified
 * feature's size controls. ComputeFeatureLimits reads each size control and writes maximum,
 * minimum and nominal sizes onto a TaAssemblyFeature: diameter or width fields normally, length
 * fields when the length flag is set. If no direct control sets them, it falls back to a profile
 * tolerance, and after that to a caller-supplied nominal. ComputeMcmBonusAdjustment turns the same
 * controls into the size bonus an MMC or LMC modifier allows away from a nominal.
 * SetActualDatumToMCMBonus finds the part's datum on a simple cylinder and the modifier it is
 * referenced with. When that modifier is MMC or LMC, it resizes the actual cylinder by the full
 * bonus and locks the feature's size.
 */
using System;
using System.Linq;
using PrizMetrik.GdtAnalysis;
using PrizMetrik.GdtAnalysisSupport;
using PrizMetrik.Geometry;

namespace SolidWorks.ToleranceAnalysisMinMax
{
    public partial class TaCreateActuals
    {
        #region Functions private

        /// <summary>
        /// The loop never breaks, so when several matching controls exist, the last one in
        /// SizeControls decides the result. The profile fallback is the exception: it only fills
        /// fields that are still empty. The nominal argument is not used inside the loop; it only
        /// fills gaps afterwards.
        /// </summary>
        private void ComputeFeatureLimits(GdtVerifiedFeature feature, double nominal, bool length, TaAssemblyFeature assyFeature)
        {
            for (int i = 0; i < feature.SizeControls.Count; ++i)
            {
                if (feature.SizeControls[i] is GdtDiameter && !length) //No LMC diameter
                {
                    GdtDiameter gd = feature.SizeControls[i] as GdtDiameter;
                    // SizeDimension keeps the original control rather than the clone, because the
                    // clone is released a few lines below.
                    assyFeature.SizeDimension = gd;
                    if (gd.Feature is GdtPattern) //Needs modification to actual datum size
                    {
                        // A control attached to a pattern is evaluated on a clone whose Feature is
                        // pointed at this assembly feature, so the limits come from the single
                        // feature instead of the pattern. The clone's Feature is cleared before
                        // ReleaseGdtObject, so the assembly feature is no longer linked to it when
                        // it is released. The radius, width, length, cone angle and angle branches
                        // below repeat this sequence.
                        GdtDiameter cgd = gd.Clone() as GdtDiameter;
                        cgd.Feature = assyFeature.Feature;
                        assyFeature.MaximumSize = cgd.GetUpperLimit();
                        assyFeature.MinimumSize = cgd.GetLowerLimit();
                        assyFeature.NominalSize = cgd.ComputeNominal();
                        assyFeature.SizeDimension = gd;
                        cgd.Feature = null;
                        GdtPart.ReleaseGdtObject(cgd);
                    }
                    else {
                        assyFeature.MaximumSize = gd.GetUpperLimit();
                        assyFeature.MinimumSize = gd.GetLowerLimit();
                        assyFeature.NominalSize = gd.ComputeNominal();
                    }
                }
                else if (feature.SizeControls[i] is GdtRadius && !length) //No LMC diameter
                {
                    // Radius limits are doubled so that every size stored here is a full diameter.
                    // For example, a radius upper limit of 5.05 gives a MaximumSize of 10.1.
                    GdtRadius gr = feature.SizeControls[i] as GdtRadius;
                    assyFeature.SizeDimension = gr;
                    if (gr.Feature is GdtPattern) //Needs modification to actual datum size
                    {
                        GdtRadius cgr = gr.Clone() as GdtRadius;
                        cgr.Feature = assyFeature.Feature;
                        assyFeature.MaximumSize = cgr.GetUpperLimit() * 2d;
                        assyFeature.MinimumSize = cgr.GetLowerLimit() * 2d;
                        assyFeature.NominalSize = cgr.ComputeNominal() * 2d;
                        cgr.Feature = null;
                        GdtPart.ReleaseGdtObject(cgr);
                    }
                    else {
                        assyFeature.MaximumSize = gr.GetUpperLimit() * 2d;
                        assyFeature.MinimumSize = gr.GetLowerLimit() * 2d;
                        assyFeature.NominalSize = gr.ComputeNominal() * 2d;
                    }
                }
                else if (feature.SizeControls[i] is GdtWidth && !length) //No LMC Width
                {
                    GdtWidth gw = feature.SizeControls[i] as GdtWidth;
                    assyFeature.SizeDimension = gw;
                    if (gw.Feature is GdtPattern) //Needs modification to actual datum size
                    {
                        GdtWidth cgw = gw.Clone() as GdtWidth;
                        cgw.Feature = assyFeature.Feature;
                        assyFeature.MaximumSize = cgw.GetUpperLimit();
                        assyFeature.MinimumSize = cgw.GetLowerLimit();
                        assyFeature.NominalSize = cgw.ComputeNominal();
                        cgw.Feature = null;
                        GdtPart.ReleaseGdtObject(cgw);
                    }
                    else {
                        assyFeature.MaximumSize = gw.GetUpperLimit();
                        assyFeature.MinimumSize = gw.GetLowerLimit();
                        assyFeature.NominalSize = gw.ComputeNominal();
                    }
                }
                else if (feature.SizeControls[i] is GdtDistanceBetween && !length) //No LMC Distance between (Datum plane)
                {
                    // Distance-between has no pattern handling; its limits are read directly. It
                    // is the only control accepted in both modes: this branch writes the width
                    // fields, and the next branch writes the length fields.
                    GdtDistanceBetween gdb = feature.SizeControls[i] as GdtDistanceBetween;
                    assyFeature.SizeDimension = gdb;
                    assyFeature.MaximumSize = gdb.GetUpperLimit();
                    assyFeature.MinimumSize = gdb.GetLowerLimit();
                    assyFeature.NominalSize = gdb.ComputeNominal();
                }
                else if (feature.SizeControls[i] is GdtDistanceBetween && length) //No LMC Distance between (Datum plane)
                {
                    GdtDistanceBetween gdb = feature.SizeControls[i] as GdtDistanceBetween;
                    assyFeature.SizeDimensionLength = gdb;
                    assyFeature.MaximumSizeLength = gdb.GetUpperLimit();
                    assyFeature.MinimumSizeLength = gdb.GetLowerLimit();
                    assyFeature.NominalSizeLength = gdb.ComputeNominal();
                }
                else if (feature.SizeControls[i] is GdtLength && length) //No LMC Length
                {
                    // A length control only applies when length is true, and it writes only the
                    // *Length fields.
                    GdtLength gle = feature.SizeControls[i] as GdtLength;
                    assyFeature.SizeDimensionLength = gle;
                    if (gle.Feature is GdtPattern) //Needs modification to actual datum size
                    {
                        GdtLength cgle = gle.Clone() as GdtLength;
                        cgle.Feature = assyFeature.Feature;
                        assyFeature.MaximumSizeLength = cgle.GetUpperLimit();
                        assyFeature.MinimumSizeLength = cgle.GetLowerLimit();
                        assyFeature.NominalSizeLength = cgle.ComputeNominal();
                        cgle.Feature = null;
                        GdtPart.ReleaseGdtObject(cgle);
                    }
                    else {
                        assyFeature.MaximumSizeLength = gle.GetUpperLimit();
                        assyFeature.MinimumSizeLength = gle.GetLowerLimit();
                        assyFeature.NominalSizeLength = gle.ComputeNominal();
                    }
                }
                else if (feature.SizeControls[i] is GdtConeAngle && !length) //No LMC diameter
                {
                    // Cone angle limits go into the same size fields as diameters, without
                    // doubling, so MaximumSize then holds an angle.
                    GdtConeAngle gc = feature.SizeControls[i] as GdtConeAngle;
                    assyFeature.SizeDimension = gc;
                    if (gc.Feature is GdtPattern) //Needs modification to actual datum size
                    {
                        GdtConeAngle cgc = gc.Clone() as GdtConeAngle;
                        cgc.Feature = assyFeature.Feature;
                        assyFeature.MaximumSize = cgc.GetUpperLimit();
                        assyFeature.MinimumSize = cgc.GetLowerLimit();
                        assyFeature.NominalSize = cgc.ComputeNominal();
                        cgc.Feature = null;
                        GdtPart.ReleaseGdtObject(cgc);
                    }
                    else {
                        assyFeature.MaximumSize = gc.GetUpperLimit();
                        assyFeature.MinimumSize = gc.GetLowerLimit();
                        assyFeature.NominalSize = gc.ComputeNominal();
                    }
                }
                else if (feature.SizeControls[i] is GdtAngleSize && !length) //angle between planes, or angle between lines
                {
                    // Angle-size limits are stored in the size fields as they are, like the cone
                    // angle.
                    GdtAngleSize ga = feature.SizeControls[i] as GdtAngleSize;
                    assyFeature.SizeDimension = ga;
                    if (ga.Feature is GdtPattern) //Needs modification to actual datum size
                    {
                        GdtAngleSize cga = ga.Clone() as GdtAngleSize;
                        cga.Feature = assyFeature.Feature;
                        assyFeature.MaximumSize = cga.GetUpperLimit();
                        assyFeature.MinimumSize = cga.GetLowerLimit();
                        assyFeature.NominalSize = cga.ComputeNominal();
                        cga.Feature = null;
                        GdtPart.ReleaseGdtObject(cga);
                    }
                    else {
                        assyFeature.MaximumSize = ga.GetUpperLimit();
                        assyFeature.MinimumSize = ga.GetLowerLimit();
                        assyFeature.NominalSize = ga.ComputeNominal();
                    }
                }
                else if (feature.SizeControls[i] is GdtProfile) //for circle, cyllinder, sphere, open & closed slot
                {
                    // The profile is used only if no earlier control in the loop has already set
                    // the dimension for this mode. A direct size control that comes after the
                    // profile in SizeControls still overwrites what the profile wrote.
                    if ((!length && assyFeature.SizeDimension == null) || (length && assyFeature.SizeDimensionLength == null))
                    {
                        GdtProfile gp = feature.SizeControls[i] as GdtProfile;
                        // The two tolerance bands are doubled because each one is applied on both
                        // sides of a diametral or width size. For example, Tolerance 0.2 and
                        // OuterToleranceValue 0.05 give outerTol 0.1 and innerTol 0.3.
                        double outerTol = gp.OuterToleranceValue * 2d;
                        double innerTol = (gp.Tolerance - gp.OuterToleranceValue) * 2d;
                        // The circle, cylinder, sphere and compound width branches write only the
                        // non-length fields, whatever the value of length. Only the closed slot
                        // branch switches to the length fields.
                        if (assyFeature.Feature is GdtCircle)
                        {
                        GdtCircle inCir = assyFeature.Feature as GdtCircle;
                        GeoCircle nominalCircle = inCir.GetNomCircle();
                        assyFeature.NominalSize = nominalCircle.R * 2;
                        assyFeature.SizeDimension = gp;
                        // For an inner feature, the outer band lowers the size and the inner band
                        // raises it. With nominal radius 5 and the bands above, NominalSize is 10,
                        // MinimumSize is 9.9 and MaximumSize is 10.3. For an outer feature the
                        // bands swap, giving 9.7 and 10.1.
                        if (inCir.IsInner)
                        {
                            assyFeature.MinimumSize = (assyFeature.NominalSize - outerTol);
                            assyFeature.MaximumSize = (assyFeature.NominalSize + innerTol);
                        }
                        else
                        {
                            assyFeature.MinimumSize = (assyFeature.NominalSize - innerTol);
                            assyFeature.MaximumSize = (assyFeature.NominalSize + outerTol);
                        }
                    }
                        else if (assyFeature.Feature is GdtCylinder)
                    {
                        GdtCylinder inCyl = assyFeature.Feature as GdtCylinder;
                        GeoCylinder nominalCyl = inCyl.GetNomCylinder();
                        // The cylinder's nominal diameter is its nominal radius doubled. The inner
                        // and outer rule is the same as for the circle.
                        assyFeature.NominalSize = nominalCyl.R * 2;
                        assyFeature.SizeDimension = gp;
                        if (inCyl.IsInner)
                        {
                            assyFeature.MinimumSize = (assyFeature.NominalSize - outerTol);
                            assyFeature.MaximumSize = (assyFeature.NominalSize + innerTol);
                        }
                        else
                        {
                            assyFeature.MinimumSize = (assyFeature.NominalSize - innerTol);
                            assyFeature.MaximumSize = (assyFeature.NominalSize + outerTol);
                        }
                    }
                        else if (assyFeature.Feature is GdtSphere)
                    {
                        GdtSphere inSph = assyFeature.Feature as GdtSphere;
                        GeoSphere nominalSph = inSph.GetNomSphere();
                        // The sphere follows the same rule, using its nominal radius doubled.
                        assyFeature.NominalSize = nominalSph.R * 2;
                        assyFeature.SizeDimension = gp;
                        if (inSph.IsInner)
                        {
                            assyFeature.MinimumSize = (assyFeature.NominalSize - outerTol);
                            assyFeature.MaximumSize = (assyFeature.NominalSize + innerTol);
                        }
                        else
                        {
                        assyFeature.MinimumSize = (assyFeature.NominalSize - innerTol);
                        assyFeature.MaximumSize = (assyFeature.NominalSize + outerTol);
                    }
                    }
                    else if (assyFeature.Feature is GdtCompoundClosedSlot3D)
                    {
                        GdtCompoundClosedSlot3D cs = assyFeature.Feature as GdtCompoundClosedSlot3D;
                        GeoClosedSlot nominalClosedSlot = cs.GetNomClosedSlot();
                        // A closed slot is the only profile case with a length branch: it uses the
                        // nominal slot length when length is true and the slot width otherwise.
                        // The inner and outer band rule stays the same.
                        if (length)
                        {
                            assyFeature.NominalSizeLength = nominalClosedSlot.Length;
                            assyFeature.SizeDimensionLength = gp;
                            if (cs.IsInner)
                            {
                                assyFeature.MinimumSizeLength = (assyFeature.NominalSizeLength - outerTol);
                                assyFeature.MaximumSizeLength = (assyFeature.NominalSizeLength + innerTol);
                            }
                            else
                            {
                                assyFeature.MinimumSizeLength = (assyFeature.NominalSizeLength - innerTol);
                                assyFeature.MaximumSizeLength = (assyFeature.NominalSizeLength + outerTol);
                            }
                        }
                        else
                        {
                        assyFeature.NominalSize = nominalClosedSlot.Width;
                            assyFeature.SizeDimension = gp;
                            if (cs.IsInner)
                            {
                                assyFeature.MinimumSize = (assyFeature.NominalSize - outerTol);
                                assyFeature.MaximumSize = (assyFeature.NominalSize + innerTol);
                            }
                            else
                            {
                            assyFeature.MinimumSize = (assyFeature.NominalSize - innerTol);
                            assyFeature.MaximumSize = (assyFeature.NominalSize + outerTol);
                        }
                    }
                    }
                    else if(assyFeature.Feature is GdtCompoundWidth)
                    {
                        GdtCompoundWidth ow = assyFeature.Feature as GdtCompoundWidth;
                        GeoOpenSlot nominalOw = ow.GetNomCompoundWidth();
                        // A compound width takes its nominal width from the nominal open slot and
                        // applies the same band rule.
                        assyFeature.NominalSize = nominalOw.Width;
                        assyFeature.SizeDimension = gp;
                        if (ow.IsInner)
                        {
                            assyFeature.MinimumSize = (assyFeature.NominalSize - outerTol);
                            assyFeature.MaximumSize = (assyFeature.NominalSize + innerTol);
                        }
                        else
                        {
                            assyFeature.MinimumSize = (assyFeature.NominalSize - innerTol);
                            assyFeature.MaximumSize = (assyFeature.NominalSize + outerTol);
                        }
                    }
                }
            }
            }
            // An exact 0 is treated as "not set", so a limit that was genuinely computed as 0 is
            // also replaced. If either limit is 0, both collapse to nominal, leaving no tolerance
            // range; with no usable control and a nominal of 8, both become 8. Only the non-length
            // fields get this fallback; the length fields stay as the loop left them.
            if (assyFeature.MaximumSize == 0 || assyFeature.MinimumSize == 0)
            {
                assyFeature.MaximumSize = nominal;
                assyFeature.MinimumSize = nominal;
            }
            // The nominal is checked separately from the limits, so a nominal computed by a
            // control is kept even when the limits fell back.
            if (assyFeature.NominalSize == 0)
            {
                assyFeature.NominalSize = nominal;
            }
        }





        /// <summary>
        /// Returns how far the size may move from nominal on the side a material-condition modifier
        /// grants. It returns 0 for modifiers other than MMC or LMC, and whenever canMCM is false.
        /// The nominal must be a full diameter or width, because radius limits are doubled before
        /// they are compared with it.
        /// </summary>
        private double ComputeMcmBonusAdjustment(GdtVerifiedFeature feature, GdtMCM mcm, double nominal, bool canMCM, bool isInner, bool length)
        {
            double bonus = 0d;
            // On two bools, the single & evaluates both sides but gives the same result as a
            // logical AND.
            if ((mcm == GdtMCM.LMC || mcm == GdtMCM.MMC) & canMCM)
            {
                // FullSize records that a direct size control was seen. Profile controls are
                // skipped once it is set, and the profile result is discarded at the end if it was
                // ever set.
                bool FullSize = false;
                bool hasProfile = false;
                double profileBonus = 0d;
                for (int i = 0; i < feature.SizeControls.Count; i++)
                {
                    if ((feature.SizeControls[i] is GdtDiameter) && !length)
                    {
                        FullSize = true;
                        GdtDiameter diameter = feature.SizeControls[i] as GdtDiameter;
                        // An inner feature at MMC and an outer feature at LMC both measure the
                        // bonus toward the upper limit. For example, with diameter limits 9.95 to
                        // 10.1 and nominal 10, an inner MMC gives 0.1 and an outer MMC gives 0.05.
                        // The radius and width branches use the same choice.
                        if ((isInner && mcm == GdtMCM.MMC) || (!isInner && mcm == GdtMCM.LMC))
                        {
                            bonus = diameter.GetUpperLimit() - nominal;
                        }
                        else
                        {
                            bonus = nominal - diameter.GetLowerLimit();
                        }
                    }
                    else if ((feature.SizeControls[i] is GdtRadius) && !length)
                    {
                        FullSize = true;
                        GdtRadius radius = feature.SizeControls[i] as GdtRadius;
                        if ((isInner && mcm == GdtMCM.MMC) || (!isInner && mcm == GdtMCM.LMC))
                        {
                            bonus = radius.GetUpperLimit() * 2d - nominal;
                        }
                        else
                        {
                            bonus = nominal - radius.GetLowerLimit() * 2d;
                        }
                    }
                    else if ((feature.SizeControls[i] is GdtWidth) && !length)
                    {
                        FullSize = true;
                        GdtWidth width = feature.SizeControls[i] as GdtWidth;
                        if ((isInner && mcm == GdtMCM.MMC) || (!isInner && mcm == GdtMCM.LMC))
                        {
                            bonus = width.GetUpperLimit() - nominal;
                        }
                        else
                        {
                            bonus = nominal - width.GetLowerLimit();
                        }
                    }
                    else if ((feature.SizeControls[i] is GdtLength) && length)
                    {
                        // A length control contributes no value, but it still suppresses any
                        // profile bonus. Diameter, radius and width are skipped in length mode, so
                        // a length control makes the result 0.
                        FullSize = true;
                    }
                    else if (feature.SizeControls[i] is GdtSurfaceProfile && !FullSize) //for Surf of plane datums
                    {
                        GdtSurfaceProfile gp = feature.SizeControls[i] as GdtSurfaceProfile;
                        GdtFeature gf = feature.Feature;
                        double outerTol = gp.OuterToleranceValue;
                        double innerTol = gp.Tolerance - gp.OuterToleranceValue;
                        double hsNominal = 0;
                        bool isMaximum = true;
                        if (GetNomHalfSize(gf, length, ref hsNominal, ref isMaximum))
                        {
                            double actualMaximum = (hsNominal + (isMaximum ? innerTol : outerTol)) * 2;
                            double actualMinimum = (hsNominal - (isMaximum ? outerTol : innerTol)) * 2;
                            if ((isInner && mcm == GdtMCM.MMC) || (!isInner && mcm == GdtMCM.LMC))
                            {
                                // When there are several surface profiles, the smallest bonus is
                                // kept. hasProfile lets the first one through, because
                                // profileBonus starts at 0 and would otherwise win every
                                // comparison.
                                if (!hasProfile || ((actualMaximum - nominal) < profileBonus))
                                {
                                    profileBonus = actualMaximum - nominal;
                                }
                            }
                            else
                            {
                                if (!hasProfile || ((nominal - actualMinimum) < profileBonus))
                                {
                                    profileBonus = nominal - actualMinimum;
                                }
                            }
                            hasProfile = true;
                        }
                    }
                }
                // The profile bonus is used only when no direct size control exists anywhere in
                // the list. Otherwise the last direct control has already set bonus.
                if (hasProfile && !FullSize)
                {
                    bonus = profileBonus;
                }
            }
            return bonus;
        }


        /// <summary>
        /// Applies a datum feature's MMC or LMC bonus to the actual geometry of a simple cylinder
        /// and then freezes the assembly feature's size. Nothing happens when canMCM is false, when
        /// no datum belonging to this part is found, or when the datum's modifiers conflict.
        /// </summary>
        private void SetActualDatumToMCMBonus(TaPart part, GdtVerifiedFeature feature, GdtSimpleCylinder scyl, bool canMCM, bool isInner, TaAssemblyFeature assyFeat)
        {
            if (canMCM) //Compute datum bonus
            {
                GdtDatum datumForTol = null;
                GdtObjectCollection coll = scyl.GetAppliedAnnotations();
                // Both loops stop as soon as datumForTol is set, so the first datum on the
                // cylinder that has an annotation on a feature of this part is chosen.
                for (int i = 0; datumForTol == null && i < coll.Count; ++i)
                {
                    if (coll[i] is GdtDatum)
                    {
                        GdtObjectCollection coll2 = (coll[i] as GdtDatum).GetAppliedAnnotations();
                        for (int j = 0; datumForTol == null && j < coll2.Count; ++j)
                        {
                            // Every entry in the datum's annotation collection is cast to
                            // GdtAnnotation before its Feature is read.
                            GdtFeature gdtf = (coll2[j] as GdtAnnotation).Feature;
                            if (part.Part.Features.Contains(gdtf))
                            {
                                datumForTol = coll[i] as GdtDatum;
                            }
                        }
                    }
                }
                if (datumForTol != null)
                {
                    // The modifier starts as RFS and is gathered from every feature control frame
                    // that references this datum as a primary, secondary or tertiary datum. RFS or
                    // Nothing can be replaced by the next reference's modifier, so the first other
                    // modifier found is kept. A later, different modifier that is neither RFS nor
                    // Nothing sets isSomethingWeird. For example, MMC in one frame and LMC in
                    // another is flagged, while MMC in two frames is not.
                    GdtMCM mcmForDatumBonus = GdtMCM.RFS;
                    bool isSomethingWeird = false;
                    coll = datumForTol.GetAppliedAnnotations();
                    for (int i = 0; i < coll.Count; ++i)
                    {
                        if (coll[i] is GdtWithDatums)
                        {
                            GdtWithDatums gwd = coll[i] as GdtWithDatums;
                            GdtAppliedDatumCollection primaryDatums = gwd.GetPrimaryDatums();
                            GdtAppliedDatumCollection secondaryDatums = gwd.GetSecondaryDatums();
                            GdtAppliedDatumCollection tertiaryDatums = gwd.GetTertiaryDatums();
                            for (int j = 0; j < primaryDatums.Count; ++j)
                            {
                                if (primaryDatums[j].Datum.Equals(datumForTol))
                                {
                                    if (mcmForDatumBonus == GdtMCM.RFS || mcmForDatumBonus == GdtMCM.Nothing)
                                    {
                                        mcmForDatumBonus = primaryDatums[j].Modifier;
                                    }
                                    else
                                    {
                                        if (mcmForDatumBonus != primaryDatums[j].Modifier && primaryDatums[j].Modifier != GdtMCM.RFS && primaryDatums[j].Modifier != GdtMCM.Nothing)
                                        {
                                            isSomethingWeird = true;
                                        }
                                    }
                                }
                            }
                            for (int j = 0; j < secondaryDatums.Count; ++j)
                            {
                                if (secondaryDatums[j].Datum.Equals(datumForTol))
                                {
                                    if (mcmForDatumBonus == GdtMCM.RFS || mcmForDatumBonus == GdtMCM.Nothing)
                                    {
                                        mcmForDatumBonus = secondaryDatums[j].Modifier;
                                    }
                                    else
                                    {
                                        if (mcmForDatumBonus != secondaryDatums[j].Modifier && secondaryDatums[j].Modifier != GdtMCM.RFS && secondaryDatums[j].Modifier != GdtMCM.Nothing)
                                        {
                                            isSomethingWeird = true;
                                        }
                                    }
                                }
                            }
                            for (int j = 0; j < tertiaryDatums.Count; ++j)
                            {
                                if (tertiaryDatums[j].Datum.Equals(datumForTol))
                                {
                                    if (mcmForDatumBonus == GdtMCM.RFS || mcmForDatumBonus == GdtMCM.Nothing)
                                    {
                                        mcmForDatumBonus = tertiaryDatums[j].Modifier;
                                    }
                                    else
                                    {
                                        if (mcmForDatumBonus != tertiaryDatums[j].Modifier && tertiaryDatums[j].Modifier != GdtMCM.RFS && tertiaryDatums[j].Modifier != GdtMCM.Nothing)
                                        {
                                            isSomethingWeird = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // When the modifiers conflict, no adjustment is made: the actual cylinder and
                    // CanChangeSize are left as they were.
                    if (!isSomethingWeird)
                    {
                        if (mcmForDatumBonus == GdtMCM.MMC || mcmForDatumBonus == GdtMCM.LMC)
                        {
                            GeoCylinder nomCylinder = scyl.GetNomCylinder();
                            GeoCylinder actCylinder = scyl.GetActCylinder();
                            double imNominal = nomCylinder.R * 2; //Value to be modified by MMC/LMC bonus
                            // Passing length as false limits the bonus to diameter, radius, width
                            // and surface profile controls. For example, a nominal radius of 5
                            // gives imNominal 10. A diameter upper limit of 10.1 with inner MMC
                            // gives a bonus of 0.1, so imNominal becomes 10.1 and the actual
                            // radius is set to 5.05.
                            double imMMCBonus = ComputeMcmBonusAdjustment(feature, mcmForDatumBonus, imNominal, canMCM, isInner, false);
                            if ((isInner && mcmForDatumBonus == GdtMCM.MMC) || (!isInner && mcmForDatumBonus == GdtMCM.LMC))
                            {
                                imNominal += imMMCBonus; //Use max bonus to compute actual size
                            }
                            else
                            {
                                imNominal -= imMMCBonus; //Use max bonus to compute actual size
                            }
                            // Only the radius is replaced: position X, Y, Z and axis I, J, K are
                            // passed back as they are. SetActCylinder then stores the result on
                            // the feature.
                            actCylinder.XYZIJKR(actCylinder.X, actCylinder.Y, actCylinder.Z, actCylinder.I, actCylinder.J, actCylinder.K, imNominal / 2);
                            scyl.SetActCylinder(actCylinder);
                            assyFeat.CanChangeSize = false; //Max bonus is taken; Can not vary
                        }
                    }
                }
            }
        }

        #endregion
    }
}
