/*
 * Builds float-size annotations for fastened features while the minimum and maximum tolerance
 * cases are evaluated. ApplyFloatSize finds the assembly feature in the min or max part results
 * that matches the original feature. For a circle, cylinder, width, closed slot or notch, it then
 * builds a diameter or width size annotation. One bound of that annotation is the fastener
 * diameter and the other is the feature's limit size or actual size. If the assembly feature may
 * still change size, the method also rewrites the geometry of both the working feature and the
 * assembly feature to that limit, locks the size and adds the feature to the floated collection.
 * Inline compound holes recurse onto their smallest cylinder, and FindAssemblyFeature does the
 * same results lookup but matches the given feature directly.
 */
namespace SolidWorks.ToleranceAnalysisMinMax
{
    using System;
    

    #region Computation Structures and Classes
    public partial class TaComputation
    {

        /// <summary>
        /// Fills createdSize with the size annotation for the float between Fastener and a feature.
        /// origFeat is the object matched against the result collections, while feature supplies
        /// the geometry and the runtime type that picks a branch. createdSize is assigned only when
        /// a matching assembly feature exists and the feature is a handled kind. Otherwise the
        /// caller's value is left as it was, including for compound holes that are not inline or
        /// have no cylinder sub-feature. A Nominal type never writes it, because no lookup is done.
        /// </summary>
        private void ApplyFloatSize(TaComputeType type, PrizMetrik.GdtAnalysis.GdtFeature feature, PrizMetrik.GdtAnalysis.GdtFeature origFeat,
            TaAssemblyPartFeature Fastener, TaToleranceAnalysisResult results, TaAssemblyFeatureCollection floated, bool measurementFeature, ref PrizMetrik.GdtAnalysis.GdtAnnotation createdSize)
        {

            TaAssemblyFeature asmFeature = null;
            TaAssemblyObjectResultCollection partResults = null;
            // Minimum and Maximum keep separate result sets, so the floated size is looked up in,
            // and written back to, the set of the case being computed.
            switch (type)
            {
                case TaComputeType.Minimum:
                    partResults = results.PartResultsMinimum;
                    break;
                case TaComputeType.Maximum:
                    partResults = results.PartResultsMaximum;
                    break;
                default:
                    break;
            }
            if (type != TaComputeType.Nominal)
            {
                // Both loop conditions stop at the first match, so if several assembly features
                // equal origFeat, the earliest part and earliest feature win. The comparison is
                // against origFeat, not feature; feature only has to be non-null for a match to
                // count.
                for (int w = 0; asmFeature == null && w < partResults.Count; w++)
                {
                    for (int f = 0; asmFeature == null && f < partResults[w].AssemblyFeatures.Count; f++)
                    {
                        if (feature != null)
                        {
                            if (partResults[w].AssemblyFeatures[f].Feature != null)
                            {
                                if (partResults[w].AssemblyFeatures[f].Feature.Equals(origFeat))
                                {
                                    asmFeature = partResults[w].AssemblyFeatures[f];

                                }
                            }
                        }
                    }
                }
            }

            // These type checks run in this order and the first match wins. Every branch also
            // needs asmFeature, so with no match in the results nothing below runs.
            if (asmFeature != null && feature is PrizMetrik.GdtAnalysis.GdtCircle)
            {
                PrizMetrik.GdtAnalysis.GdtCircle circ = feature as PrizMetrik.GdtAnalysis.GdtCircle;
                // The new annotation is bound to the working feature and marked as a size
                // dimension; its two limits are filled in below depending on whether the circle is
                // inner or outer.
                PrizMetrik.GdtAnalysis.GdtDiameter diam = new PrizMetrik.GdtAnalysis.GdtDiameter();
                diam.Feature = feature;
                diam.Type = PrizMetrik.GdtAnalysis.GdtDimensionTolerance.GdtDimensionType.Size;
                // circleCir holds the actual circle and serves as the template when the radius
                // changes, so the centre and axis values are carried over unchanged.
                PrizMetrik.Geometry.GeoCircle circleCir = circ.GetActCircle();

                // For an inner circle, the fastener diameter is the lower bound and the hole size
                // is the upper bound, so the annotation spans the range between the two.
                if (circ.IsInner)
                {

                    // CanChangeSize true means this feature's size has not been fixed yet, so the
                    // hole is taken at its MaximumSize. The flag is then cleared, so a later call
                    // for the same assembly feature falls to the else branch and reads the actual
                    // size instead.
                    if (asmFeature.CanChangeSize)
                    {
                        diam.UpperLimit = asmFeature.MaximumSize;
                        // XYZIJKR takes a radius, hence the halving. For example, a MaximumSize of
                        // 10.2 gives R = 5.1, with position and direction copied from the current
                        // circle.
                        circleCir.XYZIJKR(circleCir.X, circleCir.Y, circleCir.Z, circleCir.I, circleCir.J, circleCir.K, diam.UpperLimit / 2);

                        // Both the working circle and the assembly feature's circle get the new
                        // geometry, so later reads from either one see the floated size. The
                        // assembly feature's Feature must be a GdtCircle here, because the result
                        // of the as-cast is used directly.
                        circ.SetActCircle(circleCir);

                        (asmFeature.Feature as PrizMetrik.GdtAnalysis.GdtCircle).SetActCircle(circleCir);

                        // Clearing the flag, storing EvaluatedSize and adding to floated happen
                        // together, so each feature this method adds to floated carries its fixed
                        // evaluated size.
                        asmFeature.CanChangeSize = false;
                        asmFeature.EvaluatedSize = diam.UpperLimit;
                        floated.Add(asmFeature);
                        // For a measurement feature, the size dimension is recorded as
                        // contributing. The Contains check keeps it from being listed twice, and a
                        // null SizeDimension is skipped.
                        if (measurementFeature)
                        {
                            if (asmFeature.SizeDimension != null)
                            {
                                if (!asmFeature.ContributingAnnotations.Contains(asmFeature.SizeDimension))
                                    asmFeature.ContributingAnnotations.Add(asmFeature.SizeDimension);
                            }
                        }
                    }
                    else
                    {
                        // The size is already fixed, so the actual circle supplies the diameter as
                        // 2R; that circle may hold a size written by an earlier float.
                        diam.UpperLimit = (circleCir.R * 2.0);
                    }
                    diam.LowerLimit = Fastener.FastenerDiameter;
                    // This clamp keeps UpperLimit at or above the fastener diameter. For example,
                    // a hole of 9.8 with a fastener of 10.0 gives limits of 10.0 to 10.0. Only the
                    // annotation is clamped; geometry written above keeps the unclamped size.
                    if (diam.UpperLimit < diam.LowerLimit)
                        diam.UpperLimit = diam.LowerLimit;
                }
                else
                {
                    // For an outer circle the roles swap: the fastener diameter is the upper
                    // bound, and MinimumSize or the actual size is the lower bound.
                    diam.UpperLimit = Fastener.FastenerDiameter;

                    // Uses MinimumSize when the size is still free, then fixes it the same way as
                    // the inner case, halving the limit to get the radius.
                    if (asmFeature.CanChangeSize)
                    {
                        diam.LowerLimit = asmFeature.MinimumSize;
                        circleCir.XYZIJKR(circleCir.X, circleCir.Y, circleCir.Z, circleCir.I, circleCir.J, circleCir.K, diam.LowerLimit / 2);


                        circ.SetActCircle(circleCir);

                        (asmFeature.Feature as PrizMetrik.GdtAnalysis.GdtCircle).SetActCircle(circleCir);

                        asmFeature.CanChangeSize = false;
                        asmFeature.EvaluatedSize = diam.LowerLimit;
                        floated.Add(asmFeature);

                        if (measurementFeature)
                        {
                            if (asmFeature.SizeDimension != null)
                            {
                                if (!asmFeature.ContributingAnnotations.Contains(asmFeature.SizeDimension))
                                    asmFeature.ContributingAnnotations.Add(asmFeature.SizeDimension);
                            }
                        }
                    }
                    else
                    {
                        diam.LowerLimit = (circleCir.R * 2.0);
                    }
                    // This mirror clamp pulls a lower limit above the fastener diameter down to
                    // it. For example, a boss of 10.1 with a fastener of 10.0 gives limits of 10.0
                    // to 10.0.
                    if (diam.LowerLimit > diam.UpperLimit)
                        diam.LowerLimit = diam.UpperLimit;
                }
                // createdSize is assigned only after both limits are set.
                createdSize = diam;

            }
            else if (asmFeature != null && feature is PrizMetrik.GdtAnalysis.GdtCylinder)
            {
                // The cylinder branch follows the circle branch step for step, using the actual
                // cylinder and its radius.
                PrizMetrik.GdtAnalysis.GdtCylinder cyl = feature as PrizMetrik.GdtAnalysis.GdtCylinder;
                PrizMetrik.GdtAnalysis.GdtDiameter diam = new PrizMetrik.GdtAnalysis.GdtDiameter();
                diam.Feature = feature;
                diam.Type = PrizMetrik.GdtAnalysis.GdtDimensionTolerance.GdtDimensionType.Size;
                PrizMetrik.Geometry.GeoCylinder cyls = cyl.GetActCylinder();

                if (cyl.IsInner)
                {

                    if (asmFeature.CanChangeSize)
                    {
                        diam.UpperLimit = asmFeature.MaximumSize;
                        // As for circles, the diameter is halved for the R argument, and the
                        // cylinder's axis point and direction are copied unchanged.
                        cyls.XYZIJKR(cyls.X, cyls.Y, cyls.Z, cyls.I, cyls.J, cyls.K, diam.UpperLimit / 2);

                        asmFeature.EvaluatedSize = diam.UpperLimit;

                        cyl.SetActCylinder(cyls);

                        (asmFeature.Feature as PrizMetrik.GdtAnalysis.GdtCylinder).SetActCylinder(cyls);

                        asmFeature.CanChangeSize = false;
                        asmFeature.EvaluatedSize = diam.UpperLimit;
                        floated.Add(asmFeature);
                        if (measurementFeature)
                        {
                            if (asmFeature.SizeDimension != null)
                            {
                                if (!asmFeature.ContributingAnnotations.Contains(asmFeature.SizeDimension))
                                    asmFeature.ContributingAnnotations.Add(asmFeature.SizeDimension);
                            }
                        }
                    }
                    else
                    {
                        diam.UpperLimit = (cyls.R * 2.0);
                    }
                    // For example, an inner cylinder with a MaximumSize of 8.4 and a fastener of
                    // 8.0 yields limits of 8.0 to 8.4.
                    diam.LowerLimit = Fastener.FastenerDiameter;
                    if (diam.UpperLimit < diam.LowerLimit)
                        diam.UpperLimit = diam.LowerLimit;
                }
                else
                {
                    // For an outer cylinder the fastener diameter caps the range, and the lower
                    // bound comes from MinimumSize or from 2R of the actual cylinder.
                    diam.UpperLimit = Fastener.FastenerDiameter;

                    if (asmFeature.CanChangeSize)
                    {
                        diam.LowerLimit = asmFeature.MinimumSize;
                        cyls.XYZIJKR(cyls.X, cyls.Y, cyls.Z, cyls.I, cyls.J, cyls.K, diam.LowerLimit / 2);

                       
                        cyl.SetActCylinder(cyls);

                        (asmFeature.Feature as PrizMetrik.GdtAnalysis.GdtCylinder).SetActCylinder(cyls);

                        asmFeature.CanChangeSize = false;
                        asmFeature.EvaluatedSize = diam.LowerLimit;
                        floated.Add(asmFeature);
                        if (measurementFeature)
                        {
                            if (asmFeature.SizeDimension != null)
                            {
                                if (!asmFeature.ContributingAnnotations.Contains(asmFeature.SizeDimension))
                                    asmFeature.ContributingAnnotations.Add(asmFeature.SizeDimension);
                            }
                        }
                    }
                    else
                    {
                        diam.LowerLimit = (cyls.R * 2.0);
                    }
                    // A lower limit above the fastener diameter is pulled down so the limits never
                    // cross.
                    if (diam.LowerLimit > diam.UpperLimit)
                        diam.LowerLimit = diam.UpperLimit;

                }
                // Handing back a GdtDiameter bound to the cylinder feature.
                createdSize = diam;
            }
            else if (asmFeature != null && feature is PrizMetrik.GdtAnalysis.GdtCompoundWidth)
            {
                // An open slot uses a GdtWidth annotation instead of a diameter, and its geometry
                // is the GeoOpenSlot read as the actual compound width.
                PrizMetrik.GdtAnalysis.GdtCompoundWidth slot = feature as PrizMetrik.GdtAnalysis.GdtCompoundWidth;
                PrizMetrik.GdtAnalysis.GdtWidth widt = new PrizMetrik.GdtAnalysis.GdtWidth();
                widt.Feature = feature;
                widt.Type = PrizMetrik.GdtAnalysis.GdtDimensionTolerance.GdtDimensionType.Size;
                PrizMetrik.Geometry.GeoOpenSlot slt = slot.GetActCompoundWidth();

                if (slot.IsInner)
                {

                    if (asmFeature.CanChangeSize)
                    {
                        widt.UpperLimit = asmFeature.MaximumSize;
                        // Unlike circles and cylinders, the size is passed whole, not halved,
                        // matching the slt.Width read in the else branch. For example, a
                        // MaximumSize of 6.3 passes 6.3.
                        slt.XYZIJK(slt.X, slt.Y, slt.Z, slt.I, slt.J, slt.K, widt.UpperLimit);
                                              

                        slot.SetActCompoundWidth(slt);

                        (asmFeature.Feature as PrizMetrik.GdtAnalysis.GdtCompoundWidth).SetActCompoundWidth(slt);

                        asmFeature.CanChangeSize = false;
                        asmFeature.EvaluatedSize = widt.UpperLimit;
                        floated.Add(asmFeature);
                        if (measurementFeature)
                        {
                            if (asmFeature.SizeDimension != null)
                            {
                                if (!asmFeature.ContributingAnnotations.Contains(asmFeature.SizeDimension))
                                    asmFeature.ContributingAnnotations.Add(asmFeature.SizeDimension);
                            }
                        }
                    }
                    else
                    {
                        widt.UpperLimit = (slt.Width);
                    }
                    // The fastener diameter is compared directly with the slot width. For example,
                    // a width of 6.0 with a fastener of 6.2 raises the upper limit to 6.2.
                    widt.LowerLimit = Fastener.FastenerDiameter;
                    if (widt.UpperLimit < widt.LowerLimit)
                        widt.UpperLimit = widt.LowerLimit;
                }
                else
                {
                    // For an outer width the fastener diameter is the upper bound, and MinimumSize
                    // or the actual width is the lower bound.
                    widt.UpperLimit = Fastener.FastenerDiameter;

                    if (asmFeature.CanChangeSize)
                    {
                        widt.LowerLimit = asmFeature.MinimumSize;
                        slt.XYZIJK(slt.X, slt.Y, slt.Z, slt.I, slt.J, slt.K, widt.LowerLimit);
                        slot.SetActCompoundWidth(slt);

                        (asmFeature.Feature as PrizMetrik.GdtAnalysis.GdtCompoundWidth).SetActCompoundWidth(slt);

                        asmFeature.CanChangeSize = false;
                        asmFeature.EvaluatedSize = widt.LowerLimit;
                        floated.Add(asmFeature);
                        if (measurementFeature)
                        {
                            if (asmFeature.SizeDimension != null)
                            {
                                if (!asmFeature.ContributingAnnotations.Contains(asmFeature.SizeDimension))
                                    asmFeature.ContributingAnnotations.Add(asmFeature.SizeDimension);
                            }
                        }
                    }
                    else
                    {
                        widt.LowerLimit = (slt.Width);
                    }
                    // Keeps the lower width limit no greater than the fastener diameter.
                    if (widt.LowerLimit > widt.UpperLimit)
                        widt.LowerLimit = widt.UpperLimit;

                }
                createdSize = widt;
            }
            else if (asmFeature != null && feature is PrizMetrik.GdtAnalysis.GdtCompoundClosedSlot3D)
            {
                // A closed slot is handled like the open slot, but its geometry also carries a
                // type, a longitudinal direction and a length.
                PrizMetrik.GdtAnalysis.GdtCompoundClosedSlot3D slot = feature as PrizMetrik.GdtAnalysis.GdtCompoundClosedSlot3D;
                PrizMetrik.GdtAnalysis.GdtWidth widt = new PrizMetrik.GdtAnalysis.GdtWidth();
                widt.Feature = feature;
                widt.Type = PrizMetrik.GdtAnalysis.GdtDimensionTolerance.GdtDimensionType.Size;
                PrizMetrik.Geometry.GeoClosedSlot slt = slot.GetActClosedSlot();

                if (slot.IsInner)
                {

                    if (asmFeature.CanChangeSize)
                    {
                        widt.UpperLimit = asmFeature.MaximumSize;
                        // Every geometry value is copied from the current slot except the last
                        // argument, which takes the full width limit.
                        slt.XYZIJK(slt.Type, slt.X, slt.Y, slt.Z, slt.I, slt.J, slt.K, slt.LongitudeI, slt.LongitudeJ, slt.LongitudeK, slt.Length, widt.UpperLimit);


                        slot.SetActClosedSlot(slt);


                        (asmFeature.Feature as PrizMetrik.GdtAnalysis.GdtCompoundClosedSlot3D).SetActClosedSlot(slt);

                        asmFeature.CanChangeSize = false;
                        asmFeature.EvaluatedSize = widt.UpperLimit;
                        floated.Add(asmFeature);
                        if (measurementFeature)
                        {
                            if (asmFeature.SizeDimension != null)
                            {
                                if (!asmFeature.ContributingAnnotations.Contains(asmFeature.SizeDimension))
                                    asmFeature.ContributingAnnotations.Add(asmFeature.SizeDimension);
                            }
                        }
                    }
                    else
                    {
                        widt.UpperLimit = (slt.Width);
                    }
                    widt.LowerLimit = Fastener.FastenerDiameter;
                    if (widt.UpperLimit < widt.LowerLimit)
                        widt.UpperLimit = widt.LowerLimit;
                }
                else
                {
                    widt.UpperLimit = Fastener.FastenerDiameter;

                    if (asmFeature.CanChangeSize)
                    {
                        widt.LowerLimit = asmFeature.MinimumSize;
                        slt.XYZIJK(slt.Type, slt.X, slt.Y, slt.Z, slt.I, slt.J, slt.K, slt.LongitudeI, slt.LongitudeJ, slt.LongitudeK, slt.Length, widt.LowerLimit);
                        slot.SetActClosedSlot(slt);

                        (asmFeature.Feature as PrizMetrik.GdtAnalysis.GdtCompoundClosedSlot3D).SetActClosedSlot(slt);

                        asmFeature.CanChangeSize = false;
                        asmFeature.EvaluatedSize = widt.LowerLimit;
                        floated.Add(asmFeature);
                        if (measurementFeature)
                        {
                            if (asmFeature.SizeDimension != null)
                            {
                                if (!asmFeature.ContributingAnnotations.Contains(asmFeature.SizeDimension))
                                    asmFeature.ContributingAnnotations.Add(asmFeature.SizeDimension);
                            }
                        }
                    }
                    else
                    {
                        widt.LowerLimit = (slt.Width);
                    }
                    if (widt.LowerLimit > widt.UpperLimit)
                        widt.LowerLimit = widt.UpperLimit;

                }
                createdSize = widt;
            }
            else if (asmFeature != null && feature is PrizMetrik.GdtAnalysis.GdtCompoundNotch)
            {
                // A notch is handled like the closed slot, with the same geometry arguments and
                // the same inner and outer bounds.
                PrizMetrik.GdtAnalysis.GdtCompoundNotch slot = feature as PrizMetrik.GdtAnalysis.GdtCompoundNotch;
                PrizMetrik.GdtAnalysis.GdtWidth widt = new PrizMetrik.GdtAnalysis.GdtWidth();
                widt.Feature = feature;
                widt.Type = PrizMetrik.GdtAnalysis.GdtDimensionTolerance.GdtDimensionType.Size;
                PrizMetrik.Geometry.GeoNotch slt = slot.GetActNotch();

                if (slot.IsInner)
                {

                    if (asmFeature.CanChangeSize)
                    {
                        widt.UpperLimit = asmFeature.MaximumSize;
                        // Only the width changes; type, position, direction, longitudinal
                        // direction and length are carried over.
                        slt.XYZIJK(slt.Type, slt.X, slt.Y, slt.Z, slt.I, slt.J, slt.K, slt.LongitudeI, slt.LongitudeJ, slt.LongitudeK, slt.Length, widt.UpperLimit);                      


                        slot.SetActNotch(slt);

                        (asmFeature.Feature as PrizMetrik.GdtAnalysis.GdtCompoundNotch).SetActNotch(slt);

                        asmFeature.CanChangeSize = false;
                        asmFeature.EvaluatedSize = widt.UpperLimit;
                        floated.Add(asmFeature);
                        if (measurementFeature)
                        {
                            if (asmFeature.SizeDimension != null)
                            {
                                if (!asmFeature.ContributingAnnotations.Contains(asmFeature.SizeDimension))
                                    asmFeature.ContributingAnnotations.Add(asmFeature.SizeDimension);
                            }
                        }
                    }
                    else
                    {
                        widt.UpperLimit = (slt.Width);
                    }
                    widt.LowerLimit = Fastener.FastenerDiameter;
                    if (widt.UpperLimit < widt.LowerLimit)
                        widt.UpperLimit = widt.LowerLimit;
                }
                else
                {
                    widt.UpperLimit = Fastener.FastenerDiameter;

                    if (asmFeature.CanChangeSize)
                    {
                        widt.LowerLimit = asmFeature.MinimumSize;
                        slt.XYZIJK(slt.Type, slt.X, slt.Y, slt.Z, slt.I, slt.J, slt.K, slt.LongitudeI, slt.LongitudeJ, slt.LongitudeK, slt.Length, widt.LowerLimit);
                        slot.SetActNotch(slt);

                        (asmFeature.Feature as PrizMetrik.GdtAnalysis.GdtCompoundNotch).SetActNotch(slt);

                        asmFeature.CanChangeSize = false;
                        asmFeature.EvaluatedSize = widt.LowerLimit;
                        floated.Add(asmFeature);
                        if (measurementFeature)
                        {
                            if (asmFeature.SizeDimension != null)
                            {
                                if (!asmFeature.ContributingAnnotations.Contains(asmFeature.SizeDimension))
                                    asmFeature.ContributingAnnotations.Add(asmFeature.SizeDimension);
                            }
                        }
                    }
                    else
                    {
                        widt.LowerLimit = (slt.Width);
                    }
                    if (widt.LowerLimit > widt.UpperLimit)
                        widt.LowerLimit = widt.UpperLimit;

                }
                createdSize = widt;
            }
            else if (asmFeature != null && feature is PrizMetrik.GdtAnalysis.GdtCompoundHole)
            {
                // Only inline compound holes, plain or with a step change, are floated; other
                // compound types leave createdSize untouched.
                PrizMetrik.GdtAnalysis.GdtCompoundHole comp = feature as PrizMetrik.GdtAnalysis.GdtCompoundHole;
                if (comp.CompoundType() == PrizMetrik.GdtAnalysis.GdtCompoundHole.GdtCompoundHoleType.InLine || comp.CompoundType() == PrizMetrik.GdtAnalysis.GdtCompoundHole.GdtCompoundHoleType.InLineWithStepChange)
                {
                    PrizMetrik.GdtAnalysis.GdtAppliedFeatureCollection feat = comp.GetSubFeatures();
                    PrizMetrik.GdtAnalysis.GdtCylinder applyFeat = null;

                    // Finds the cylinder sub-feature with the smallest nominal radius, skipping
                    // sub-features that are not cylinders. The strict comparison keeps the first
                    // on ties; for example, radii 5, 3, 3 pick index 1.
                    double smallest = Double.MaxValue;
                    int idx = 0;
                    for (int i = 0; i < feat.Count; i++)
                    {

                        PrizMetrik.GdtAnalysis.GdtAppliedFeature f = feat[i];

                        if (f.Feature is PrizMetrik.GdtAnalysis.GdtCylinder)
                        {
                            PrizMetrik.GdtAnalysis.GdtCylinder cylindr = f.Feature as PrizMetrik.GdtAnalysis.GdtCylinder;
                            PrizMetrik.Geometry.GeoCylinder cyl = cylindr.GetNomCylinder();
                            if (cyl.R < smallest)
                            {
                                smallest = cyl.R;
                                applyFeat = cylindr;
                                idx = i;
                            }
                        }
                    }
                    // With no cylinder sub-feature, nothing is written and createdSize keeps the
                    // caller's value.
                    if (applyFeat != null)
                    {
                        // idx is a position in the working feature's sub-feature list and picks
                        // the original sub-feature at the same index, so both lists must hold
                        // their sub-features in the same order.
                        PrizMetrik.GdtAnalysis.GdtAppliedFeatureCollection origSubFeatures = (origFeat as PrizMetrik.GdtAnalysis.GdtCompoundHole).GetSubFeatures();
                        // The recursive call pairs the sub-cylinder with its original, so the
                        // lookup now matches that sub-feature in the results, and the cylinder
                        // branch fills createdSize. The compound's own asmFeature only gates entry
                        // to this branch.
                        this.ApplyFloatSize(type, applyFeat, origSubFeatures[idx].Feature, Fastener, results, floated, measurementFeature, ref createdSize);

                    }

                }
            }
        }
        /// <summary>
        /// Returns the first assembly feature in the Minimum or Maximum results whose Feature
        /// equals the given feature. It returns null when none matches, when feature is null or
        /// when type is Nominal.
        /// </summary>
        private TaAssemblyFeature FindAssemblyFeature(TaComputeType type,PrizMetrik.GdtAnalysis.GdtFeature feature, TaToleranceAnalysisResult results)
        {



            TaAssemblyFeature asmFeature = null;
            TaAssemblyObjectResultCollection partResults = null;
            switch (type)
            {
                case TaComputeType.Minimum:
                    partResults = results.PartResultsMinimum;
                    break;
                case TaComputeType.Maximum:
                    partResults = results.PartResultsMaximum;
                    break;
                default:
                    break;
            }
            if (type != TaComputeType.Nominal)
            {
                // Both loop conditions stop at the first match, so the earliest part and earliest
                // feature win when several are equal.
                for (int w = 0; asmFeature == null && w < partResults.Count; w++)
                {
                    for (int f = 0; asmFeature == null && f < partResults[w].AssemblyFeatures.Count; f++)
                    {
                        if (feature != null)
                        {
                            if (partResults[w].AssemblyFeatures[f].Feature != null)
                            {
                                if (partResults[w].AssemblyFeatures[f].Feature.Equals(feature))
                                {
                                    asmFeature = partResults[w].AssemblyFeatures[f];
                                    
                                }
                            }
                        }
                    }
                }
            }
            // Callers must allow for a null result.
            return asmFeature;

        }
    }
    #endregion
}
