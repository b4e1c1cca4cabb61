/*
 * Makes a mating pair of features agree on one fastener diameter for a minimum or maximum
 * tolerance run. For each feature it works out three things: whether it is round (circle or
 * cylinder) or a width type (compound width, closed slot or notch), whether it is inner, and its
 * size. The size starts as the nominal diameter or width and is replaced by the size the matching
 * assembly feature holds in the run's result collection, when one is found. Width types are only
 * sized while TaCreateActuals.SW2010Enhancements is set. From the two sizes the method derives a
 * diameter, or copies an already positive FastenerDiameter across, and writes it to both features
 * in place.
 */
using System;
using PrizMetrik.GdtAnalysis;
using System.Runtime.InteropServices;

namespace SolidWorks.ToleranceAnalysisMinMax
{
    public partial class TaComputation
    {
        /// <summary>
        /// Changes only source.FastenerDiameter and target.FastenerDiameter; results is only read.
        /// The branches that copy an existing value favour source: when both diameters are already
        /// positive, target is overwritten with source's value.
        /// </summary>
        private void FixHolePinFastener(TaComputeType type, TaToleranceAnalysisResult results, TaAssemblyPartFeature source, TaAssemblyPartFeature target)
        {
            // Nominal runs leave any fastener diameter untouched; every other compute type goes on
            // to the sizing below.
            if (type == TaComputeType.Nominal)
                return;

            // A feature of none of the listed types, or a width type while the enhancements flag
            // is off, keeps these defaults: not round, not inner, size 0. Those defaults decide
            // which of the pairing branches at the end can be reached.
            bool sourceInner = false;
            bool targetInner = false;
            double sourceSize = 0.0;
            double targetSize = 0.0;
            bool sourceHole = false;
            bool targetHole = false;

            // Round source: the nominal diameter is twice the nominal radius, so R 4.0 gives 8.0
            // until a result size replaces it.
            if (source.Feature is GdtCircle)
            {
                GdtCircle c = source.Feature as GdtCircle;

                sourceInner = c.IsInner;
                sourceSize = c.GetNomCircle().R * 2;
                sourceHole = true;

                TaAssemblyFeature sourceF = null;
                TaAssemblyObjectResultCollection assemblyResults;
                // Maximum runs search PartResultsMaximum; every other non-nominal type, including
                // the minimum run, searches PartResultsMinimum.
                switch (type)
                {
                    case TaComputeType.Maximum:
                        assemblyResults = results.PartResultsMaximum;
                        break;
                    default:
                        assemblyResults = results.PartResultsMinimum;
                        break;
                }

                // Both loop conditions test sourceF, so the scan ends at the first matching
                // assembly feature across all parts; any later match is ignored.
                for (int x = 0; sourceF == null && x < assemblyResults.Count; x++)
                {
                    for (int z = 0; sourceF == null && z < assemblyResults[x].AssemblyFeatures.Count; z++)
                    {
                        // The null check keeps Equals from being called on assembly features that
                        // carry no GD&T feature. Matching is by Equals against the source's own
                        // feature object.
                        if (assemblyResults[x].AssemblyFeatures[z].Feature != null && assemblyResults[x].AssemblyFeatures[z].Feature.Equals(source.Feature))
                        {
                            sourceF = assemblyResults[x].AssemblyFeatures[z];
                        }
                    }
                }

                // Without a match the nominal size stays. With one, an inner feature takes
                // MaximumSize and an outer one MinimumSize: a hole with result sizes 9.9 to 10.1
                // reads 10.1, and a pin with the same sizes reads 9.9.
                if (sourceF != null)
                {
                    sourceSize = sourceInner ? sourceF.MaximumSize : sourceF.MinimumSize;
                }

            }
            else if (source.Feature is GdtCylinder)
            {
                // Cylinder source: same steps as the circle case, with the diameter taken as twice
                // the nominal cylinder radius.
                GdtCylinder c = source.Feature as GdtCylinder;

                sourceInner = c.IsInner;
                sourceSize = c.GetNomCylinder().R * 2;
                sourceHole = true;

                TaAssemblyFeature sourceF = null;
                TaAssemblyObjectResultCollection assemblyResults;
                switch (type)
                {
                    case TaComputeType.Maximum:
                        assemblyResults = results.PartResultsMaximum;
                        break;
                    default:
                        assemblyResults = results.PartResultsMinimum;
                        break;
                }

                for (int x = 0; sourceF == null && x < assemblyResults.Count; x++)
                {
                    for (int z = 0; sourceF == null && z < assemblyResults[x].AssemblyFeatures.Count; z++)
                    {
                        if (assemblyResults[x].AssemblyFeatures[z].Feature != null && assemblyResults[x].AssemblyFeatures[z].Feature.Equals(source.Feature))
                        {
                            sourceF = assemblyResults[x].AssemblyFeatures[z];
                        }
                    }
                }

                if (sourceF != null)
                {
                    sourceSize = sourceInner ? sourceF.MaximumSize : sourceF.MinimumSize;
                }

            }
            else if (source.Feature is GdtCompoundWidth)
            {
                // Width types are sized only when this flag is set. Otherwise the source keeps the
                // defaults and counts as neither round nor inner.
                if (TaCreateActuals.SW2010Enhancements)
                {
                    GdtCompoundWidth c = source.Feature as GdtCompoundWidth;

                    sourceInner = c.IsInner;
                    // Width types set hole to false and use the nominal width as the size instead
                    // of a diameter; the lookup that follows works the same as for round features.
                    sourceSize = c.GetNomCompoundWidth().Width;
                    sourceHole = false;

                    TaAssemblyFeature sourceF = null;
                    TaAssemblyObjectResultCollection assemblyResults;
                    switch (type)
                    {
                        case TaComputeType.Maximum:
                            assemblyResults = results.PartResultsMaximum;
                            break;
                        default:
                            assemblyResults = results.PartResultsMinimum;
                            break;
                    }

                    for (int x = 0; sourceF == null && x < assemblyResults.Count; x++)
                    {
                        for (int z = 0; sourceF == null && z < assemblyResults[x].AssemblyFeatures.Count; z++)
                        {
                            if (assemblyResults[x].AssemblyFeatures[z].Feature != null && assemblyResults[x].AssemblyFeatures[z].Feature.Equals(source.Feature))
                            {
                                sourceF = assemblyResults[x].AssemblyFeatures[z];
                            }
                        }
                    }

                    if (sourceF != null)
                    {
                        sourceSize = sourceInner ? sourceF.MaximumSize : sourceF.MinimumSize;
                    }
                }
            }
            else if (source.Feature is GdtCompoundClosedSlot3D)
            {
                if (TaCreateActuals.SW2010Enhancements)
                {
                    GdtCompoundClosedSlot3D c = source.Feature as GdtCompoundClosedSlot3D;

                    sourceInner = c.IsInner;
                    // The size is read through the simple closed slot view of the compound slot,
                    // using its nominal width.
                    sourceSize = (c as GdtSimpleClosedSlot).GetNomClosedSlot().Width;
                    sourceHole = false;

                    TaAssemblyFeature sourceF = null;
                    TaAssemblyObjectResultCollection assemblyResults;
                    switch (type)
                    {
                        case TaComputeType.Maximum:
                            assemblyResults = results.PartResultsMaximum;
                            break;
                        default:
                            assemblyResults = results.PartResultsMinimum;
                            break;
                    }

                    for (int x = 0; sourceF == null && x < assemblyResults.Count; x++)
                    {
                        for (int z = 0; sourceF == null && z < assemblyResults[x].AssemblyFeatures.Count; z++)
                        {
                            if (assemblyResults[x].AssemblyFeatures[z].Feature != null && assemblyResults[x].AssemblyFeatures[z].Feature.Equals(source.Feature))
                            {
                                sourceF = assemblyResults[x].AssemblyFeatures[z];
                            }
                        }
                    }

                    if (sourceF != null)
                    {
                        sourceSize = sourceInner ? sourceF.MaximumSize : sourceF.MinimumSize;
                    }
                }
            }
            else if (source.Feature is GdtCompoundNotch)
            {
                if (TaCreateActuals.SW2010Enhancements)
                {
                    GdtCompoundNotch c = source.Feature as GdtCompoundNotch;

                    sourceInner = c.IsInner;
                    // Likewise, the notch size comes from the nominal width of the simple notch
                    // view of the compound notch.
                    sourceSize = (c as GdtSimpleNotch).GetNomNotch().Width;
                    sourceHole = false;

                    TaAssemblyFeature sourceF = null;
                    TaAssemblyObjectResultCollection assemblyResults;
                    switch (type)
                    {
                        case TaComputeType.Maximum:
                            assemblyResults = results.PartResultsMaximum;
                            break;
                        default:
                            assemblyResults = results.PartResultsMinimum;
                            break;
                    }

                    for (int x = 0; sourceF == null && x < assemblyResults.Count; x++)
                    {
                        for (int z = 0; sourceF == null && z < assemblyResults[x].AssemblyFeatures.Count; z++)
                        {
                            if (assemblyResults[x].AssemblyFeatures[z].Feature != null && assemblyResults[x].AssemblyFeatures[z].Feature.Equals(source.Feature))
                            {
                                sourceF = assemblyResults[x].AssemblyFeatures[z];
                            }
                        }
                    }

                    if (sourceF != null)
                    {
                        sourceSize = sourceInner ? sourceF.MaximumSize : sourceF.MinimumSize;
                    }
                }
            }

            // The target is classified by the same rules as the source, with its own lookup in the
            // same result collection for this run.
            if (target.Feature is GdtCircle)
            {
                GdtCircle c = target.Feature as GdtCircle;

                targetInner = c.IsInner;
                targetSize = c.GetNomCircle().R * 2;
                targetHole = true;

                TaAssemblyFeature targetF = null;
                TaAssemblyObjectResultCollection assemblyResults;
                switch (type)
                {
                    case TaComputeType.Maximum:
                        assemblyResults = results.PartResultsMaximum;
                        break;
                    default:
                        assemblyResults = results.PartResultsMinimum;
                        break;
                }

                for (int x = 0; targetF == null && x < assemblyResults.Count; x++)
                {
                    for (int z = 0; targetF == null && z < assemblyResults[x].AssemblyFeatures.Count; z++)
                    {
                        if (assemblyResults[x].AssemblyFeatures[z].Feature != null && assemblyResults[x].AssemblyFeatures[z].Feature.Equals(target.Feature))
                        {
                            targetF = assemblyResults[x].AssemblyFeatures[z];
                        }
                    }
                }

                if (targetF != null)
                {
                    targetSize = targetInner ? targetF.MaximumSize : targetF.MinimumSize;
                }
            }
            else if (target.Feature is GdtCylinder)
            {
                GdtCylinder c = target.Feature as GdtCylinder;

                targetInner = c.IsInner;
                targetSize = c.GetNomCylinder().R * 2;
                targetHole = true;

                TaAssemblyFeature targetF = null;
                TaAssemblyObjectResultCollection assemblyResults;
                switch (type)
                {
                    case TaComputeType.Maximum:
                        assemblyResults = results.PartResultsMaximum;
                        break;
                    default:
                        assemblyResults = results.PartResultsMinimum;
                        break;
                }

                for (int x = 0; targetF == null && x < assemblyResults.Count; x++)
                {
                    for (int z = 0; targetF == null && z < assemblyResults[x].AssemblyFeatures.Count; z++)
                    {
                        if (assemblyResults[x].AssemblyFeatures[z].Feature != null && assemblyResults[x].AssemblyFeatures[z].Feature.Equals(target.Feature))
                        {
                            targetF = assemblyResults[x].AssemblyFeatures[z];
                        }
                    }
                }

                if (targetF != null)
                {
                    targetSize = targetInner ? targetF.MaximumSize : targetF.MinimumSize;
                }
            }
            else if (target.Feature is GdtCompoundWidth)
            {
                if (TaCreateActuals.SW2010Enhancements)
                {
                    GdtCompoundWidth c = target.Feature as GdtCompoundWidth;

                    targetInner = c.IsInner;
                    targetSize = c.GetNomCompoundWidth().Width;
                    targetHole = false;

                    TaAssemblyFeature targetF = null;
                    TaAssemblyObjectResultCollection assemblyResults;
                    switch (type)
                    {
                        case TaComputeType.Maximum:
                            assemblyResults = results.PartResultsMaximum;
                            break;
                        default:
                            assemblyResults = results.PartResultsMinimum;
                            break;
                    }

                    for (int x = 0; targetF == null && x < assemblyResults.Count; x++)
                    {
                        for (int z = 0; targetF == null && z < assemblyResults[x].AssemblyFeatures.Count; z++)
                        {
                            if (assemblyResults[x].AssemblyFeatures[z].Feature != null && assemblyResults[x].AssemblyFeatures[z].Feature.Equals(target.Feature))
                            {
                                targetF = assemblyResults[x].AssemblyFeatures[z];
                            }
                        }
                    }

                    if (targetF != null)
                    {
                        targetSize = targetInner ? targetF.MaximumSize : targetF.MinimumSize;
                    }
                }
            }
            else if (target.Feature is GdtCompoundClosedSlot3D)
            {
                if (TaCreateActuals.SW2010Enhancements)
                {
                    GdtCompoundClosedSlot3D c = target.Feature as GdtCompoundClosedSlot3D;

                    targetInner = c.IsInner;
                    targetSize = (c as GdtSimpleClosedSlot).GetNomClosedSlot().Width;
                    targetHole = false;

                    TaAssemblyFeature targetF = null;
                    TaAssemblyObjectResultCollection assemblyResults;
                    switch (type)
                    {
                        case TaComputeType.Maximum:
                            assemblyResults = results.PartResultsMaximum;
                            break;
                        default:
                            assemblyResults = results.PartResultsMinimum;
                            break;
                    }

                    for (int x = 0; targetF == null && x < assemblyResults.Count; x++)
                    {
                        for (int z = 0; targetF == null && z < assemblyResults[x].AssemblyFeatures.Count; z++)
                        {
                            if (assemblyResults[x].AssemblyFeatures[z].Feature != null && assemblyResults[x].AssemblyFeatures[z].Feature.Equals(target.Feature))
                            {
                                targetF = assemblyResults[x].AssemblyFeatures[z];
                            }
                        }
                    }

                    if (targetF != null)
                    {
                        targetSize = targetInner ? targetF.MaximumSize : targetF.MinimumSize;
                    }
                }
            }
            else if (target.Feature is GdtCompoundNotch)
            {
                if (TaCreateActuals.SW2010Enhancements)
                {
                    GdtCompoundNotch c = target.Feature as GdtCompoundNotch;

                    targetInner = c.IsInner;
                    targetSize = (c as GdtSimpleNotch).GetNomNotch().Width;
                    targetHole = false;

                    TaAssemblyFeature targetF = null;
                    TaAssemblyObjectResultCollection assemblyResults;
                    switch (type)
                    {
                        case TaComputeType.Maximum:
                            assemblyResults = results.PartResultsMaximum;
                            break;
                        default:
                            assemblyResults = results.PartResultsMinimum;
                            break;
                    }

                    for (int x = 0; targetF == null && x < assemblyResults.Count; x++)
                    {
                        for (int z = 0; targetF == null && z < assemblyResults[x].AssemblyFeatures.Count; z++)
                        {
                            if (assemblyResults[x].AssemblyFeatures[z].Feature != null && assemblyResults[x].AssemblyFeatures[z].Feature.Equals(target.Feature))
                            {
                                targetF = assemblyResults[x].AssemblyFeatures[z];
                            }
                        }
                    }

                    if (targetF != null)
                    {
                        targetSize = targetInner ? targetF.MaximumSize : targetF.MinimumSize;
                    }
                }
            }

            // First case: both round, one inner and one outer, such as a pin in a hole. The & on
            // bools evaluates both operands, but the result is the same as &&.
            if ((sourceHole & targetHole) && (targetInner != sourceInner))
            {
                // A diameter is derived only when neither side holds a positive one, and it is the
                // outer feature's size: an inner 10.1 with an outer 9.9 gives 9.9 to both.
                if (source.FastenerDiameter <= 0.000 && target.FastenerDiameter <= 0.000)
                {
                    // Because the two inner flags differ here, sourceInner being true means the
                    // target is the outer feature.
                    if (sourceInner)
                    {
                        source.FastenerDiameter = targetSize;
                        target.FastenerDiameter = targetSize;
                    }
                    else
                    {
                        source.FastenerDiameter = sourceSize;
                        target.FastenerDiameter = sourceSize;
                    }
                }
                else if (source.FastenerDiameter > 0.000)
                {
                    // Otherwise the positive diameter is shared across. Source is tested first, so
                    // its value wins even when target also holds a positive one.
                    target.FastenerDiameter = source.FastenerDiameter;
                }
                else if (target.FastenerDiameter > 0.000)
                {
                    // Reached only when source's diameter is zero or below, so the target's
                    // positive value is copied onto it.
                    source.FastenerDiameter = target.FastenerDiameter;
                }
            }
            else if ((sourceHole == false & targetHole == false) && (targetInner != sourceInner))
            {
                // Second case: two non-round features, one inner and one outer. Widths go through
                // the same rules as diameters in the first case, so the outer feature's width is
                // shared when neither side has a value yet.
                if (source.FastenerDiameter <= 0.000 && target.FastenerDiameter <= 0.000)
                {
                    if (sourceInner)
                    {
                        source.FastenerDiameter = targetSize;
                        target.FastenerDiameter = targetSize;
                    }
                    else
                    {
                        source.FastenerDiameter = sourceSize;
                        target.FastenerDiameter = sourceSize;
                    }
                }
                else if (source.FastenerDiameter > 0.000)
                {
                    target.FastenerDiameter = source.FastenerDiameter;
                }
                else if (target.FastenerDiameter > 0.000)
                {
                    source.FastenerDiameter = target.FastenerDiameter;
                }
            }
            else if (sourceHole & targetHole)
            {
                // Third case: both round with equal inner flags, since differing pairs took the
                // first case. Only a pair of inner features gets a diameter; two outer features
                // are left unchanged.
                if (targetInner)
                {
                    // This test needs exactly zero on both sides rather than zero or below, and
                    // nothing is copied when either side already holds a value.
                    if (sourceInner && source.FastenerDiameter == 0.000 && target.FastenerDiameter == 0.000)
                    {
                        // The smaller of the two sizes is used: 10.2 and 10.5 give 10.2 to both.
                        // Equal sizes take the target's, which is the same number.
                        if (sourceSize < targetSize)
                        {
                            source.FastenerDiameter = sourceSize;
                            target.FastenerDiameter = sourceSize;
                        }
                        else
                        {
                            source.FastenerDiameter = targetSize;
                            target.FastenerDiameter = targetSize;
                        }
                    }
                }
            }
            else if ((sourceHole == true && targetHole == false && targetInner == true && sourceInner == false) ||
                     (sourceHole == false && targetHole == true && targetInner == false && sourceInner == true))
            {
                // Fourth case: an outer round feature paired with an inner width feature, in
                // either order. The round feature's size is used, so an outer cylinder of 6.0 in a
                // slot of 6.4 gives 6.0. Mixed pairs whose round feature is inner match no case
                // and stay unchanged.
                if (source.FastenerDiameter <= 0.000 && target.FastenerDiameter <= 0.000)
                {
                    // sourceHole tells which side is round: true in the first pattern of the
                    // condition, false in the second.
                    source.FastenerDiameter = sourceHole ? sourceSize : targetSize;
                    target.FastenerDiameter = sourceHole ? sourceSize : targetSize;
                }
                else if (source.FastenerDiameter > 0.000)
                {
                    // As in the earlier cases, an existing positive diameter is shared, with
                    // source checked before target.
                    target.FastenerDiameter = source.FastenerDiameter;
                }
                else if (target.FastenerDiameter > 0.000)
                {
                    source.FastenerDiameter = target.FastenerDiameter;
                }
            }
        }
    }
}
