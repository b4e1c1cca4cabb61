using System;
using PrizMetrik.Geometry;
using PrizMetrik.GdtAnalysis;
using PrizMetrik.GdtAnalysisSupport;
using System.Runtime.InteropServices;

namespace SolidWorks.ToleranceAnalysisMinMax
{
    public partial class TaCreateActuals
    {
        ////////////////////////////////////////
        //
        //  Variables for the From method
        //
        ////////////////////////////////////////

        /////////////////////////////////////////
        //
        //  Create the actual feature of size features
        //
        //  slt   The annotated slot
        //  act   The actual geometry of the datum feature
        //
        /////////////////////////////////////////
        internal static void SetActualCompoundClosedSlot3D(GdtCompoundClosedSlot3D slt, GeoClosedSlot act)
        {
            // The transformation between the slot and the nominal feature
            GeoClosedSlot nom = ((GdtSimpleClosedSlot)slt).GetNomClosedSlot();
            GeoTransform ntrf = new GeoTransform();
            GeoPoint zero = new GeoPoint(nom.X, nom.Y, nom.Z);
            GeoVector i = new GeoVector(nom.I, nom.J, nom.K);
            GeoVector j = new GeoVector(nom.LongitudeI, nom.LongitudeJ, nom.LongitudeK);
            GeoVector k = i.Cross(j);
            ntrf.Transform(zero, j, k);

            // The transformation between the slot and the actual feature
            GeoTransform atrf = new GeoTransform();
            zero = new GeoPoint(act.X, act.Y, act.Z);
            i = new GeoVector(act.I, act.J, act.K);
            j = new GeoVector(act.LongitudeI, act.LongitudeJ, act.LongitudeK);
            k = i.Cross(j);
            GeoPlane nomslot1 = new GeoPlane();
            nomslot1.XYZIJK(act.X, act.Y, act.Z, k.I, k.J, k.K);

            GeoPlane nomslot2 = new GeoPlane();
            nomslot2.XYZIJK(act.X, act.Y, act.Z, act.LongitudeI, act.LongitudeJ, act.LongitudeK);
            atrf.Transform(zero, j, k);

            // The transformation between the actual compound slot and the actual size features
            GeoTransform atrfsize = ntrf.Invert().Multiply(atrf);

            // First plane feature
            GdtPlane end = slt.GetPlaneFeature1();
            if (end != null)
            {
                GeoPlane act2 = ((GdtSimplePlane)end).GetNomPlane();
                act2 = act2.Transform(atrfsize);
                GeoPoint point = new GeoPoint(act2.X, act2.Y, act2.Z);
                GeoPoint closest = GeoPoint.Project(point, nomslot1);
                GeoUnitVector gunit = new GeoUnitVector(closest, point);
                point.XYZ(closest.X + gunit.I * act.Width / 2.0, closest.Y + gunit.J * act.Width / 2.0, closest.Z + gunit.K * act.Width / 2.0);
                act2.XYZIJK(point.X, point.Y, point.Z, act2.I, act2.J, act2.K);

                ((GdtSimplePlane)end).SetActPlane(act2);
            }

            // Second plane feature
            end = slt.GetPlaneFeature2();
            if (end != null)
            {
                GeoPlane act2 = ((GdtSimplePlane)end).GetNomPlane();
                act2 = act2.Transform(atrfsize);
                GeoPoint point = new GeoPoint(act2.X, act2.Y, act2.Z);
                GeoPoint closest = GeoPoint.Project(point, nomslot1);
                GeoUnitVector gunit = new GeoUnitVector(closest, point);
                point.XYZ(closest.X + gunit.I * act.Width / 2.0, closest.Y + gunit.J * act.Width / 2.0, closest.Z + gunit.K * act.Width / 2.0);
                act2.XYZIJK(point.X, point.Y, point.Z, act2.I, act2.J, act2.K);

                ((GdtSimplePlane)end).SetActPlane(act2);
            }

            // First end feature
            IMeasurePoints cyl = slt.GetEndFeature1();
            if (cyl is GdtCylinder)
            {
                GdtCylinder cyl2 = cyl as GdtCylinder;
                GeoCylinder act2 = ((GdtSimpleCylinder)cyl2).GetNomCylinder();
                act2 = act2.Transform(atrfsize);
                GeoPoint point = new GeoPoint(act2.X, act2.Y, act2.Z);
                GeoPoint closest = GeoPoint.Project(point, nomslot2);
                GeoUnitVector gunit = new GeoUnitVector(closest, point);
                point.XYZ(closest.X + gunit.I * (act.Length - act.Width) / 2.0, closest.Y + gunit.J * (act.Length - act.Width) / 2.0, closest.Z + gunit.K * (act.Length - act.Width) / 2.0);
                act2.XYZIJKR(point.X, point.Y, point.Z, act2.I, act2.J, act2.K, act.Width / 2.0);

                ((GdtSimpleCylinder)cyl2).SetActCylinder(act2);
            }
            else if (cyl is GdtPlane)
            {
                GdtPlane slot = cyl as GdtPlane;
                GeoPlane act2 = ((GdtSimplePlane)slot).GetNomPlane();
                act2 = act2.Transform(atrfsize);
                GeoPoint point = new GeoPoint(act2.X, act2.Y, act2.Z);
                GeoPoint closest = GeoPoint.Project(point, nomslot2);
                GeoUnitVector gunit = new GeoUnitVector(closest, point);
                point.XYZ(closest.X + gunit.I * act.Length / 2.0, closest.Y + gunit.J * act.Length / 2.0, closest.Z + gunit.K * act.Length / 2.0);
                act2.XYZIJK(point.X, point.Y, point.Z, act2.I, act2.J, act2.K);

                ((GdtSimplePlane)slot).SetActPlane(act2);
            }

            // Second end feature
            cyl = slt.GetEndFeature2();
            if (cyl is GdtCylinder)
            {
                GdtCylinder cyl2 = cyl as GdtCylinder;
                GeoCylinder act2 = ((GdtSimpleCylinder)cyl2).GetNomCylinder();
                act2 = act2.Transform(atrfsize);
                GeoPoint point = new GeoPoint(act2.X, act2.Y, act2.Z);
                GeoPoint closest = GeoPoint.Project(point, nomslot2);
                GeoUnitVector gunit = new GeoUnitVector(closest, point);
                point.XYZ(closest.X + gunit.I * (act.Length - act.Width) / 2.0, closest.Y + gunit.J * (act.Length - act.Width) / 2.0, closest.Z + gunit.K * (act.Length - act.Width) / 2.0);
                act2.XYZIJKR(point.X, point.Y, point.Z, act2.I, act2.J, act2.K, act.Width / 2.0);

                ((GdtSimpleCylinder)cyl2).SetActCylinder(act2);
            }
            else if (cyl is GdtPlane)
            {
                GdtPlane slot = cyl as GdtPlane;
                GeoPlane act2 = ((GdtSimplePlane)slot).GetNomPlane();
                act2 = act2.Transform(atrfsize);
                GeoPoint point = new GeoPoint(act2.X, act2.Y, act2.Z);
                GeoPoint closest = GeoPoint.Project(point, nomslot2);
                GeoUnitVector gunit = new GeoUnitVector(closest, point);
                point.XYZ(closest.X + gunit.I * act.Length / 2.0, closest.Y + gunit.J * act.Length / 2.0, closest.Z + gunit.K * act.Length / 2.0);
                act2.XYZIJK(point.X, point.Y, point.Z, act2.I, act2.J, act2.K);

                ((GdtSimplePlane)slot).SetActPlane(act2);
            }

            // Finally, store the actual geometry on the feature of size
            ((GdtSimpleClosedSlot)slt).SetActClosedSlot(act);
        }

        /////////////////////////////////////////
        //
        //  This method calculates the nominal shift for size
        //  features and the actual feature of size for notches
        //
        //  part      The part containing the feature and nominal
        //  feature   The feature with the nominal shift of bonus tolerance 
        //  slt       The notch with the feature of size
        //  canMCM    If we can convert the bonus tolerance for the feature of size
        //  isInner   True if the feature is an inner size feature
        //  assyFeat  The nominal shift will change the actual size - is that computed or measured?
        //
        /////////////////////////////////////////
        void SetActualDatumToMCMBonus(TaPart part, GdtVerifiedFeature feature, GdtSimpleNotch slt, bool canMCM, bool isInner, TaAssemblyFeature assyFeat)
        {
            // The nominal shift can be converted to bonus size if MCM is used in the datum identifier
            if (canMCM)
            {
                // Retrieve the datum with the MCM symbol
                GdtDatum datum = null;
                GdtObjectCollection col = ((GdtFeature)slt).GetAppliedAnnotations();
                for (int i = 0; datum == null && i < col.Count; i++)
                {
                    if (col[i] is GdtDatum)
                    {
                        GdtObjectCollection col1 = ((col[i] as GdtDatum) as GdtAnnotation).GetAppliedAnnotations();
                        for (int j = 0; datum == null && j < col1.Count; j++)
                        {
                            GdtFeature feat = (col1[j] as GdtAnnotation).Feature;
                            if (part.Part.Features.Contains(feat))
                            {
                                datum = col[i] as GdtDatum;
                            }
                        }
                    }
                }

                // Verify there is only one MCM modifier on the datum identifier
                if (datum != null)
                {
                    GdtMCM modify = GdtMCM.GdtNoMCM;
                    bool foundequal = false;
                    col = ((GdtAnnotation)datum).GetAppliedAnnotations();
                    for (int i = 0; i < col.Count; i++)
                    {
                        if (col[i] is GdtWithDatums)
                        {
                            GdtWithDatums withdat = col[i] as GdtWithDatums;
                            GdtAppliedDatumCollection aplcol1 = withdat.GetPrimaryDatums();
                            GdtAppliedDatumCollection aplcol2 = withdat.GetSecondaryDatums();
                            GdtAppliedDatumCollection aplcol3 = withdat.GetTertiaryDatums();

                            for (int j = 0; j < aplcol1.Count; j++)
                            {
                                // Check the the datum is correct
                                if (aplcol1[j].Datum.Equals(datum))
                                {
                                    // Check that the MCM modifiers are the same
                                    if (modify == GdtMCM.GdtNoMCM || modify == GdtMCM.GdtMMC)
                                    {
                                        modify = aplcol1[j].Modifier;
                                    }
                                    else if (modify != aplcol1[j].Modifier && aplcol1[j].Modifier != GdtMCM.GdtNoMCM && aplcol1[j].Modifier != GdtMCM.GdtMMC)
                                    {
                                        foundequal = true;
                                    }
                                }
                            }
                            for (int j = 0; j < aplcol2.Count; j++)
                            {
                                // Check the the datum is correct
                                if (aplcol2[j].Datum.Equals(datum))
                                {
                                    // Check that the MCM modifiers are the same
                                    if (modify == GdtMCM.GdtNoMCM || modify == GdtMCM.GdtMMC)
                                    {
                                        modify = aplcol2[j].Modifier;
                                    }
                                    else if (modify != aplcol2[j].Modifier && aplcol2[j].Modifier != GdtMCM.GdtNoMCM && aplcol2[j].Modifier != GdtMCM.GdtMMC)
                                    {
                                        foundequal = true;
                                    }
                                }
                            }
                            for (int j = 0; j < aplcol3.Count; j++)
                            {
                                // Check the the datum is correct
                                if (aplcol3[j].Datum.Equals(datum))
                                {
                                    // Check that the MCM modifiers are the same
                                    if (modify == GdtMCM.GdtNoMCM || modify == GdtMCM.GdtMMC)
                                    {
                                        modify = aplcol3[j].Modifier;
                                    }
                                    else if (modify != aplcol3[j].Modifier && aplcol3[j].Modifier != GdtMCM.GdtNoMCM && aplcol3[j].Modifier != GdtMCM.GdtMMC)
                                    {
                                        foundequal = true;
                                    }
                                }
                            }
                        }
                    }

                    // Compute the bonus tolerance if we didn't find a problem
                    if (!foundequal)
                    {
                        // Compute the bonus tolerance actual feature
                        if (modify == GdtMCM.GdtLMC || modify == GdtMCM.GdtRFS)
                        {
                            GeoNotch nom = slt.GetNomNotch();
                            GeoNotch act = slt.GetNomNotch();
                            double width = nom.Width;

                            // Compute the bonus tolerance in the width (or diameter) of the notch
                            double widthadj = ComputeMcmBonusAdjustment(feature, modify, width, canMCM, isInner, false);

                            // Adjust the assembly feature 
                            if (isInner && modify == GdtMCM.GdtRFS ||
                                !isInner && modify == GdtMCM.GdtLMC)
                            {
                                width += widthadj;
                            }
                            else
                            {
                                width -= widthadj;
                            }

                            act.XYZIJK(act.Type, act.X, act.Y, act.Z, act.I, act.J, act.K, act.LongitudeI, act.LongitudeJ, act.LongitudeK, act.Length, width);

                            slt.SetActNotch(act);

                            assyFeat.CanChangeSize = false;
                        }
                    }
                }
            }
        }

        /////////////////////////////////////////
        //
        //  This method calculates the nominal shift for size
        //  features and the actual feature of size for slots
        //
        //  part      The part containing the feature and nominal
        //  feature   The feature with the nominal shift of bonus tolerance 
        //  slt       The slot with the feature of size
        //  canMCM    If we can convert the bonus tolerance for the feature of size
        //  isInner   True if the feature is an inner size feature
        //  assyFeat  The nominal shift will change the actual size - is that computed or measured?
        //
        /////////////////////////////////////////
        void SetActualDatumToMCMBonus(TaPart part, GdtVerifiedFeature feature, GdtSimpleClosedSlot slt, bool canMCM, bool isInner, TaAssemblyFeature assyFeat)
        {
            // The nominal shift can be converted to bonus size if MCM is used in the datum identifier
            if (canMCM)
            {
                // Retrieve the datum with the MCM symbol
                GdtDatum datum = null;
                GdtObjectCollection col = ((GdtFeature)slt).GetAppliedAnnotations();
                for (int i = 0; datum == null && i < col.Count; i++)
                {
                    if (col[i] is GdtDatum)
                    {
                        GdtObjectCollection col1 = ((col[i] as GdtDatum) as GdtAnnotation).GetAppliedAnnotations();
                        for (int j = 0; datum == null && j < col1.Count; j++)
                        {
                            GdtFeature feat = (col1[j] as GdtAnnotation).Feature;
                            if (part.Part.Features.Contains(feat))
                            {
                                datum = col[i] as GdtDatum;
                            }
                        }
                    }
                }

                // Verify there is only one MCM modifier on the datum identifier
                if (datum != null)
                {
                    GdtMCM modify = GdtMCM.GdtNoMCM;
                    bool foundequal = false;
                    col = ((GdtAnnotation)datum).GetAppliedAnnotations();
                    for (int i = 0; i < col.Count; i++)
                    {
                        if (col[i] is GdtWithDatums)
                        {
                            GdtWithDatums withdat = col[i] as GdtWithDatums;
                            GdtAppliedDatumCollection aplcol1 = withdat.GetPrimaryDatums();
                            GdtAppliedDatumCollection aplcol2 = withdat.GetSecondaryDatums();
                            GdtAppliedDatumCollection aplcol3 = withdat.GetTertiaryDatums();

                            for (int j = 0; j < aplcol1.Count; j++)
                            {
                                // Check the the datum is correct
                                if (aplcol1[j].Datum.Equals(datum))
                                {
                                    // Check that the MCM modifiers are the same
                                    if (modify == GdtMCM.GdtNoMCM || modify == GdtMCM.GdtMMC)
                                    {
                                        modify = aplcol1[j].Modifier;
                                    }
                                    else if (modify != aplcol1[j].Modifier && aplcol1[j].Modifier != GdtMCM.GdtNoMCM && aplcol1[j].Modifier != GdtMCM.GdtMMC)
                                    {
                                        foundequal = true;
                                    }
                                }
                            }
                            for (int j = 0; j < aplcol2.Count; j++)
                            {
                                // Check the the datum is correct
                                if (aplcol2[j].Datum.Equals(datum))
                                {
                                    // Check that the MCM modifiers are the same
                                    if (modify == GdtMCM.GdtNoMCM || modify == GdtMCM.GdtMMC)
                                    {
                                        modify = aplcol2[j].Modifier;
                                    }
                                    else if (modify != aplcol2[j].Modifier && aplcol2[j].Modifier != GdtMCM.GdtNoMCM && aplcol2[j].Modifier != GdtMCM.GdtMMC)
                                    {
                                        foundequal = true;
                                    }
                                }
                            }
                            for (int j = 0; j < aplcol3.Count; j++)
                            {
                                // Check the the datum is correct
                                if (aplcol3[j].Datum.Equals(datum))
                                {
                                    // Check that the MCM modifiers are the same
                                    if (modify == GdtMCM.GdtNoMCM || modify == GdtMCM.GdtMMC)
                                    {
                                        modify = aplcol3[j].Modifier;
                                    }
                                    else if (modify != aplcol3[j].Modifier && aplcol3[j].Modifier != GdtMCM.GdtNoMCM && aplcol3[j].Modifier != GdtMCM.GdtMMC)
                                    {
                                        foundequal = true;
                                    }
                                }
                            }
                        }
                    }

                    // Compute the bonus tolerance if we didn't find a problem
                    if (!foundequal)
                    {
                        // Compute the bonus tolerance actual feature
                        if (modify == GdtMCM.GdtLMC || modify == GdtMCM.GdtRFS)
                        {
                            GeoClosedSlot nom = slt.GetNomClosedSlot();
                            GeoClosedSlot act = slt.GetNomClosedSlot();
                            double width = nom.Width;
                            double length = nom.Length;

                            // Compute the bonus tolerance in the width and length of the slot
                            double widthadj = ComputeMcmBonusAdjustment(feature, modify, width, canMCM, isInner, false);
                            double lenadj = ComputeMcmBonusAdjustment(feature, modify, length, canMCM, isInner, true);

                            // Adjust the assembly feature 
                            if (isInner && modify == GdtMCM.GdtRFS ||
                                !isInner && modify == GdtMCM.GdtLMC)
                            {
                                width += widthadj;
                                length += lenadj;
                            }
                            else
                            {
                                width -= widthadj;
                                length -= lenadj;
                            }

                            act.XYZIJK(act.Type, act.X, act.Y, act.Z, act.I, act.J, act.K, act.LongitudeI, act.LongitudeJ, act.LongitudeK, length, width);

                            slt.SetActClosedSlot(act);

                            assyFeat.CanChangeSize = false;
                        }
                    }
                }
            }
        }

        /////////////////////////////////////////
        //
        //  Add the patterns that may move
        //
        //  tolerance1   The first control
        //  tolerance2   The second control
        //  tolerance3   The third control
        //  movedist     The distance the feature may move
        //  nominalShift The shift to make the nominal and actual tolerances the same
        //  trf          The transformation to our world coordinates
        //  movement     The direction the feature is allowed to move
        //
        /////////////////////////////////////////
        void AddFromPatterns(GdtAnnotation tolerance1, GdtAnnotation tolerance2, GdtAnnotation tolerance3,
            double movedist, double nominalShift, GeoTransform trf, GeoVector movement)
        {
            if (isFrom)
            {
                // Go to the next feature of tolerance in the datums
                if (tolerance1 is GdtPosition ||
                    tolerance1 is GdtCompositePosition ||
                    tolerance1 is GdtProfile)
                {
                    // Add any patterns to the first position contol
                    if (tolerance1.Feature is GdtPattern)
                    {
                        bool found = false;
                        for (int j = 0; !found && j < fromPatterns.Count; j++)
                        {
                            // Don't add if the pattern was already added
                            if (fromPatterns[j].Feature.Equals(tolerance1.Feature))
                            {
                                found = true;
                            }
                        }

                        // Add if the pattern is not already there
                        if (!found)
                        {
                            TaAssemblyFeature feat = new TaAssemblyFeature();
                            feat.Feature = tolerance1.Feature;
                            feat.MovementDistance = -movedist;
                            feat.NominalShift = nominalShift;
                            feat.OriginTransform = trf;
                            feat.Movement = movement;
                            fromPatterns.Add(feat);
                        }
                    }
                }
                if (tolerance2 is GdtPosition ||
                  tolerance2 is GdtCompositePosition ||
                  tolerance2 is GdtProfile)
                {
                    // Add any patterns to the second position contol
                    if (tolerance2.Feature is GdtPattern)
                    {
                        bool found = false;
                        for (int j = 0; !found && j < fromPatterns.Count; j++)
                        {
                            // Don't add if the pattern was already added
                            if (fromPatterns[j].Feature.Equals(tolerance2.Feature))
                            {
                                found = true;
                            }
                        }

                        // Add if the pattern is not already there
                        if (!found)
                        {
                            TaAssemblyFeature feat = new TaAssemblyFeature();
                            feat.Feature = tolerance2.Feature;
                            feat.MovementDistance = -movedist;
                            feat.NominalShift = nominalShift;
                            feat.OriginTransform = trf;
                            feat.Movement = movement;
                            fromPatterns.Add(feat);
                        }
                    }
                }

                // Go to the next feature of tolerance in the datums
                if (tolerance3 is GdtPosition ||
                    tolerance3 is GdtCompositePosition ||
                    tolerance3 is GdtProfile)
                {
                    // Add any patterns to the third position contol
                    if (tolerance3.Feature is GdtPattern)
                    {
                        bool found = false;
                        for (int j = 0; !found && j < fromPatterns.Count; j++)
                        {
                            // Don't add if the pattern was already added
                            if (fromPatterns[j].Feature.Equals(tolerance3.Feature))
                            {
                                found = true;
                            }
                        }

                        // Add if the pattern is not already there
                        if (!found)
                        {
                            TaAssemblyFeature feat = new TaAssemblyFeature();
                            feat.Feature = tolerance3.Feature;
                            feat.MovementDistance = -movedist;
                            feat.NominalShift = nominalShift;
                            feat.OriginTransform = trf;
                            feat.Movement = movement;
                            fromPatterns.Add(feat);
                        }
                    }
                }
            }
        }

        /////////////////////////////////////////
        //
        //  Add a contributing feature to the list for this result
        //
        /////////////////////////////////////////
        internal static void AddContributing(GdtAnnotation anno, TaAssemblyFeature feat)
        {
            if (anno != null)
            {
                if (!feat.ContributingAnnotations.Contains(anno))
                {
                    feat.ContributingAnnotations.Add(anno);
                }
            }
        }
    }
}
