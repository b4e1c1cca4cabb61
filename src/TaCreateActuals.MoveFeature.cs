/*
 * Finds the verified counterpart of a GD&T feature in a part's single-part tolerance verification
 * and moves it along a given direction. It then dispatches to a type-specific Move handler. Each
 * handler writes the computed displacement and the nominal shift back through ref parameters, and
 * that displacement is what MoveFeature returns.
 */
using System;
using System.Runtime.InteropServices;

using PrizMetrik.GdtAnalysisSupport;
using PrizMetrik.GdtAnalysis;
using PrizMetrik.Geometry;

namespace SolidWorks.ToleranceAnalysisMinMax
{
    public partial class TaCreateActuals
    {
        /// <summary>
        /// Returns the displacement chosen by the handler for the feature's runtime type, or 0 when
        /// the feature is not among the part's sorted verified features; nominalShift is always
        /// overwritten.
        /// </summary>
        private double MoveFeature(TaComputeType type, TaPart part, GdtFeature feature, GeoPoint origin, GeoUnitVector direction, ref double nominalShift, TaAssemblyFeature assyfeat)
        {
            double ret = 0;
            // Reset up front so a caller never keeps a stale nominal shift when no matching
            // feature is found.
            nominalShift = 0;
            GdtVerifiedFeature actualFeat = null;
            // The loop condition ends the scan at the first sorted feature whose Feature equals
            // the argument, so later equal entries are ignored.
            for (int i = 0; actualFeat == null && i < part.SinglePartToleranceVerification.SortedFeatures.Count; i++)
            {
                if ((part.SinglePartToleranceVerification.SortedFeatures[i].Feature).Equals(feature))
                {
                    actualFeat = part.SinglePartToleranceVerification.SortedFeatures[i];
                }
            }

            // With no match, no handler runs and the method returns 0 with nominalShift at 0.
            if (actualFeat != null)
            {
                // This else-if chain runs only the handler for the first type test that succeeds.
                if (actualFeat.Feature is GdtSimplePlane)
                {
                    MoveSimplePlane(type, part, actualFeat, direction, ref ret, ref nominalShift, assyfeat);
                }
                else if (actualFeat.Feature is GdtOpenSlot)
                {
                    MoveOpenSlot(type, part, actualFeat, direction, ref ret, ref nominalShift, assyfeat);
                }
                else if (actualFeat.Feature is GdtCompoundWidth)
                {
                    MoveCompoundWidth(type, part, actualFeat, direction, ref ret, ref nominalShift, assyfeat);
                }
                else if (actualFeat.Feature is GdtCompoundWedge)
                {
                    MoveCompoundWedge(type, part, actualFeat, direction, ref ret, ref nominalShift, assyfeat);
                }
                else if (actualFeat.Feature is GdtSimpleCylinder)
                {
                    MoveSimpleCylinder(type, part, actualFeat, direction, ref ret, ref nominalShift, assyfeat);
                }
                else if (actualFeat.Feature is GdtSimpleSphere)
                {
                    MoveSimpleSphere(type, part, actualFeat, direction, ref ret, ref nominalShift, assyfeat);
                }
                else if (actualFeat.Feature is GdtSimpleCone)
                {
                    MoveSimpleCone(type, part, actualFeat, direction, ref ret, ref nominalShift, assyfeat);
                }
                else if (actualFeat.Feature is GdtSimpleClosedSlot)
                {
                    MoveSimpleClosedSlot(type, part, actualFeat, direction, ref ret, ref nominalShift, assyfeat);
                }
                else if (actualFeat.Feature is GdtSimpleLine)
                {
                    MoveSimpleLine(type, part, actualFeat, direction, ref ret, ref nominalShift, assyfeat);
                }
                else if (actualFeat.Feature is GdtSurface || actualFeat.Feature is GdtCurve)
                {

                    MoveCompPoints(part, actualFeat, direction, ref ret, ref nominalShift, assyfeat);
                }
                else if (actualFeat.Feature is GdtSimpleNotch)
                {
                    MoveNotch(type, part, actualFeat, direction, ref ret, ref nominalShift, assyfeat);
                }

                // This test stands outside the chain, so MoveSimplePoint also runs for a feature
                // that matched an earlier branch, as long as it is a GdtSimplePoint.
                if (actualFeat.Feature is GdtSimplePoint)
                {
                    MoveSimplePoint(type, part, actualFeat, direction, ref ret, ref nominalShift, assyfeat);
                }
            }
            // ret holds the last value a handler wrote, or 0 if none ran.
            return ret;
        }


    };
}
