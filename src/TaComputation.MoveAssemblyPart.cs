/*
 * Computes rigid-body transforms for the parts and sub-assemblies of a tolerance analysis from
 * their mate definitions and applies them to each feature's actual geometry, then turns the
 * recorded feature movements into an RSS value and percent contributions. MoveAssemblyPart(type,
 * subAssembly, result) walks the sub-assembly tree depth-first: it adjusts floating hole and pin
 * sizes, composes the source and target transforms from ComputeTransform, stores the composite in
 * the maximum or minimum part results, and moves the part or sub-assembly by it.
 * MoveAssemblyPartInProcess follows the same walk but takes its transforms from
 * ComputeTransformInProcess, which composes the nominal and actual datum reference frames. The
 * delta overloads push one transform down to every part, and MoveActFeat rewrites each feature's
 * actual shape. The class fields _measurement and _fromChainFeatures steer which features are
 * chained and which measured points travel with a part.
 */
namespace SolidWorks.ToleranceAnalysisMinMax
{
    using System;
    using System.Collections;
    using PrizMetrik.Geometry;
    using PrizMetrik.GdtAnalysis;
    using PrizMetrik.GdtAnalysisSupport;

    /// <summary>
    /// The TaComputation class provides the minimum and maximum computations for a tolerance analysis.
    /// </summary>
    public partial class TaComputation
    {
        #region Computation Transform

        /// <summary>
        /// Computes the primary, secondary and tertiary datum plane shifts to set up a datum alignment or coordinate system.
        /// </summary>
        /// <param name="asmobj">The assembly object defining the datum alignment features</param>
        /// <param name="asmFeats">The assembly object's target features for the datum alignment</param>
        /// <param name="partTrf">The proposed part transformation</param>
        /// <returns>The computed transform</returns>
        private GeoTransform ComputeTransformInProcess(TaAssemblyObject asmobj, TaAssemblyPartFeatures asmFeats, GeoTransform partTrf)
        {
            // Default-constructed transform that is returned as it is whenever the nominal or the
            // actual datum frame cannot be established below.
            GeoTransform trf = new GeoTransform();

            // Every datum query below goes through transform.Position cast to GdtWithDatums, so
            // ReleaseGdtObject at the end must come after all of them.
            TaComputeTransform transform = new TaComputeTransform(asmFeats);
            // The nominal frame is read before any high points are set, so only the actual frame
            // below is affected by the temporary points.
            GeoTransform nomTrf = ((GdtWithDatums)transform.Position).VerifyNominalDatums();

            // Each list holds one boxed bool per datum, in the same order as the matching datum
            // collection, so entry i is later paired with datum i when clearing; the lists stay
            // empty when the datum-class branch is skipped, and then nothing is cleared.
            ArrayList PriHandledCompPts = new ArrayList();
            ArrayList SecHandledCompPts = new ArrayList();
            ArrayList TerHandledCompPts = new ArrayList();

            GdtAppliedDatumCollection pridatums = ((GdtWithDatums)transform.Position).GetPrimaryDatums();
            GdtAppliedDatumCollection secdatums = ((GdtWithDatums)transform.Position).GetSecondaryDatums();
            GdtAppliedDatumCollection terdatums = ((GdtWithDatums)transform.Position).GetTertiaryDatums();

            // High points are set only when orientations are measured or the SW2010 enhancements
            // flag is on, and then only for the datum classes tested next.
            if (_measurement.DoOrientations || TaCreateActuals.SW2010Enhancements)
            {
                // Both values are filled by reference from the datum reference frame.
                int DatumClass = 0;
                bool DatumHighpoints = false;
                ((GdtWithDatums)transform.Position).GetDatumClassInfo(ref DatumClass, ref DatumHighpoints);
                // Besides the listed locating classes, every class whose value lies between
                // ThreeAxisBestFit and SixAxisBestFit inclusive is accepted.
                if (DatumClass == (int)GdtDatumClass.ThreeWayLocating ||
                    DatumClass == (int)GdtDatumClass.FourWayLocating ||
                    DatumClass == (int)GdtDatumClass.RoundCenterLocating ||
                    DatumClass == (int)GdtDatumClass.HexagonalCenterLocating ||
                    DatumClass == (int)GdtDatumClass.SixWayLocating ||
                    DatumClass == (int)GdtDatumClass.SquareCenterLocating ||
                    (DatumClass >= (int)GdtDatumClass.ThreeAxisBestFit && DatumClass <= (int)GdtDatumClass.SixAxisBestFit))
                {
                    // Primary datums get no boundary points, only the proposed part transform.
                    for (int index = 0; index < pridatums.Count; index++)
                    {
                        PriHandledCompPts.Add(SetHighPoints(pridatums[index].Datum.Feature, null, partTrf));
                    }
                    for (int index = 0; index < secdatums.Count; index++)
                    {
                        // Computed substitute boundary points from the assembly features take
                        // precedence; a plane's own boundary points are used only when none were
                        // computed, and a non-plane datum without computed points passes null.
                        GeoPointCollection comp_pts = asmFeats.GetComputedSubstituteSecondaryBoundaryPoints();
                        if (secdatums[index].Datum.Feature is GdtPlane gdt_plane && comp_pts == null) comp_pts = gdt_plane.GetBoundaryPoints();
                        if (TaCreateActuals.SW2010Enhancements)
                        {
                            // With the enhancements on, the boundary points are carried through
                            // the proposed part transform before the high points are set.
                            comp_pts = asmFeats.TransformSecondaryBoundaryPoints(partTrf, comp_pts);
                        }
                        // The value returned here is unboxed as bool further down and decides
                        // whether ClearCompPts runs for this datum.
                        SecHandledCompPts.Add(SetHighPoints(secdatums[index].Datum.Feature, comp_pts, partTrf));
                    }
                    for (int index = 0; index < terdatums.Count; index++)
                    {
                        GeoPointCollection comp_pts = asmFeats.GetComputedSubstituteTertiaryBoundaryPoints();
                        if (terdatums[index].Datum.Feature is GdtPlane gdt_plane && comp_pts == null) comp_pts = gdt_plane.GetBoundaryPoints();
                        if (TaCreateActuals.SW2010Enhancements)
                        {
                            comp_pts = asmFeats.TransformTertiaryBoundaryPoints(partTrf, comp_pts);
                        }
                        // Same rule as the secondary loop, using the tertiary substitute points
                        // and their transform.
                        TerHandledCompPts.Add(SetHighPoints(terdatums[index].Datum.Feature, comp_pts, partTrf));
                    }
                }
            }

            // verify the datum reference frame has actual data
            GeoTransform actTrf = ((GdtWithDatums)transform.Position).VerifyActualDatums();

            // Clearing runs only after VerifyActualDatums has read the high points, so the
            // temporary computed points shape the actual frame without staying on the datum
            // features afterwards.
            for (int index = 0; index < PriHandledCompPts.Count; index++)
            {
                if ((bool)PriHandledCompPts[index])
                    ClearCompPts(pridatums[index].Datum.Feature);
            }
            for (int index = 0; index < SecHandledCompPts.Count; index++)
            {
                if ((bool)SecHandledCompPts[index])
                    ClearCompPts(secdatums[index].Datum.Feature);
            }
            for (int index = 0; index < TerHandledCompPts.Count; index++)
            {
                if ((bool)TerHandledCompPts[index])
                    ClearCompPts(terdatums[index].Datum.Feature);
            }

            // if either nominal or actual datums are not defined, then no move must be made
            if (nomTrf != null && actTrf != null)
            {
                // The returned move is the nominal frame composed with the actual frame.
                trf = nomTrf.Transform(actTrf);
            }
            // The GDT object is released on every path, including when trf stays at its default.
            transform.ReleaseGdtObject();
            return trf;
        }

        /// <summary>
        /// Moves all parts comprising a tolerance analysis, as determined by the mate constraints themselves
        /// </summary>
        private void MoveAssemblyPart(TaComputeType type, TaSubAssembly subAssembly, TaToleranceAnalysisResult result)
        {
            // Children are visited in order; a child sub-assembly is recursed into first so its
            // inner parts are placed, and then, if it has its own AssemblyMethod, it is moved as a
            // whole, carrying the already placed inner parts along.
            for (int index = 0; index < subAssembly.SubParts.Count; index++)
            {
                // move sub-assemblies
                if (subAssembly.SubParts[index] is TaSubAssembly)
                {
                    TaSubAssembly subAssy = (subAssembly.SubParts[index] as TaSubAssembly);
                    MoveAssemblyPart(type, subAssy, result);
                }

                // move parts
                if (subAssembly.SubParts[index].AssemblyMethod != null)
                {
                    // Floating hole, pin and fastener sizes are adjusted for this object's mate
                    // before either transform is computed.
                    FixHolePinFastenerSizes(type, result, subAssembly.SubParts[index].AssemblyMethod);

                    // Stays true only if every target primary, secondary and tertiary feature is
                    // in _fromChainFeatures; once false the ternary keeps it false. Empty target
                    // lists leave it true. Example: target features A and B with only A chained
                    // gives true after A and false after B.
                    bool sourceIsFromPart = true;

                    foreach (TaAssemblyPartFeature feature in subAssembly.SubParts[index].AssemblyMethod.Target.PrimaryFeatures)
                    {
                        sourceIsFromPart = sourceIsFromPart ? _fromChainFeatures.Contains(feature.Feature) : sourceIsFromPart;
                    }

                    foreach (TaAssemblyPartFeature feature in subAssembly.SubParts[index].AssemblyMethod.Target.SecondaryFeatures)
                    {
                        sourceIsFromPart = sourceIsFromPart ? _fromChainFeatures.Contains(feature.Feature) : sourceIsFromPart;
                    }

                    foreach (TaAssemblyPartFeature feature in subAssembly.SubParts[index].AssemblyMethod.Target.TertiaryFeatures)
                    {
                        sourceIsFromPart = sourceIsFromPart ? _fromChainFeatures.Contains(feature.Feature) : sourceIsFromPart;
                    }

                    // Source and target are computed with opposite bool flags and opposite chain
                    // flags, each naming the other side as its mating object; the trailing null
                    // means no proposed transform is supplied yet.
                    GeoTransform sourcePartTrf = this.ComputeTransform(subAssembly.SubParts[index], subAssembly.SubParts[index].AssemblyMethod.Source, type, result, true, subAssembly.SubParts[index].AssemblyMethod.Target, !sourceIsFromPart, null);
                    GeoTransform targetPartTrf = this.ComputeTransform(subAssembly.SubParts[index], subAssembly.SubParts[index].AssemblyMethod.Target, type, result, false, subAssembly.SubParts[index].AssemblyMethod.Source, sourceIsFromPart, null);

                    // The composite of the source and target transforms is the move applied to
                    // this object.
                    GeoTransform trf = sourcePartTrf.Transform(targetPartTrf);

                    // With the enhancements on, the source side is computed again with the first
                    // composite as its proposed transform and re-composed with the unchanged
                    // target transform, so the final move comes from this second pass.
                    if (TaCreateActuals.SW2010Enhancements)
                    {
                        // call compute transform a second time
                        trf = this.ComputeTransform(subAssembly.SubParts[index], subAssembly.SubParts[index].AssemblyMethod.Source, type, result, true, subAssembly.SubParts[index].AssemblyMethod.Target, !sourceIsFromPart, trf).Transform(targetPartTrf);
                    }

                    // save the result transform in a collection results for the assembly object
                    TaAssemblyObjectResultCollection results = new TaAssemblyObjectResultCollection();
                    // For Nominal, results stays a new empty collection, so the lookup below finds
                    // nothing and no transform is stored; Maximum uses the maximum results and
                    // every other type the minimum results.
                    switch (type)
                    {
                        case TaComputeType.Nominal:
                            break;
                        case TaComputeType.Maximum:
                            results = result.PartResultsMaximum;
                            break;
                        default:
                            results = result.PartResultsMinimum;
                            break;
                    }
                    if (results != null)
                    {
                        bool found = false;
                        // Matching uses Equals on the assembly object, and found stops the loop,
                        // so only the first matching entry receives the transform.
                        for (int i = 0; !found && i < results.Count; i++)
                        {
                            if (results[i].AssemblyObject.Equals(subAssembly.SubParts[index]))
                            {
                                found = true;
                                results[i].ResultTransform = trf;
                            }
                        }
                    }

                    // move the part
                    if (subAssembly.SubParts[index] is TaPart)
                    {
                        // The same transform is applied as a delta; for a sub-assembly it reaches
                        // every descendant part, and children of any other type are not moved.
                        TaPart part = subAssembly.SubParts[index] as TaPart;
                        MoveAssemblyPart(part, trf);
                    }
                    else if (subAssembly.SubParts[index] is TaSubAssembly)
                    {
                        TaSubAssembly subAssy = (subAssembly.SubParts[index] as TaSubAssembly);
                        MoveAssemblyPart(subAssy, trf);
                    }
                }
            }
        }

        /// <summary>
        /// Moves all parts and sub-assemblies, including "ground" parts, as required by the mate definitions comprising a tolerance analysis
        /// </summary>
        private void MoveAssemblyPartInProcess(TaSubAssembly subAssembly)
        {
            // Same tree walk as the result-recording MoveAssemblyPart, but without fastener sizing
            // or stored results, and with transforms taken from the datum reference frames.
            for (int subPartIndex = 0; subPartIndex < subAssembly.SubParts.Count; subPartIndex++)
            {
                // move sub-assemblies
                if (subAssembly.SubParts[subPartIndex] is TaSubAssembly)
                {
                    TaSubAssembly subAssy = (subAssembly.SubParts[subPartIndex] as TaSubAssembly);
                    MoveAssemblyPartInProcess(subAssy);
                }

                // move parts
                if (subAssembly.SubParts[subPartIndex].AssemblyMethod != null)
                {
                    // First pass for both sides with no proposed part transform.
                    GeoTransform mime1ActTrf = this.ComputeTransformInProcess(subAssembly.SubParts[subPartIndex], subAssembly.SubParts[subPartIndex].AssemblyMethod.Source, null);
                    GeoTransform mime2ActTrf = this.ComputeTransformInProcess(subAssembly.SubParts[subPartIndex], subAssembly.SubParts[subPartIndex].AssemblyMethod.Target, null);

                    GeoTransform trf = mime1ActTrf.Transform(mime2ActTrf);
                    // Second pass: the first composite is fed back as the proposed transform for
                    // the source only, and the result is composed with the target transform from
                    // the first pass.
                    trf = this.ComputeTransformInProcess(subAssembly.SubParts[subPartIndex], subAssembly.SubParts[subPartIndex].AssemblyMethod.Source, trf).Transform(mime2ActTrf);

                    // move the part
                    if (subAssembly.SubParts[subPartIndex] is TaPart)
                    {
                        TaPart part = subAssembly.SubParts[subPartIndex] as TaPart;
                        MoveAssemblyPart(part, trf);
                    }
                    else if (subAssembly.SubParts[subPartIndex] is TaSubAssembly)
                    {
                        TaSubAssembly subAssy = (subAssembly.SubParts[subPartIndex] as TaSubAssembly);
                        MoveAssemblyPart(subAssy, trf);
                    }
                }
            }
        }

        /// <summary>
        /// Moves an assembly object and its parts by a given delta
        /// </summary>
        private void MoveAssemblyPart(TaSubAssembly subAssembly, GeoTransform delta)
        {
            // move parts
            for (int subPartIndex = 0; subPartIndex < subAssembly.SubParts.Count; subPartIndex++)
            {
                // Every descendant part receives the same delta; the sub-assembly itself has no
                // geometry moved here, and children that are neither parts nor sub-assemblies are
                // skipped.
                if (subAssembly.SubParts[subPartIndex] is TaPart)
                {
                    TaPart part = subAssembly.SubParts[subPartIndex] as TaPart;
                    MoveAssemblyPart(part, delta);
                }
                else if (subAssembly.SubParts[subPartIndex] is TaSubAssembly)
                {
                    TaSubAssembly subAssy = (subAssembly.SubParts[subPartIndex] as TaSubAssembly);
                    MoveAssemblyPart(subAssy, delta);
                }
            }
        }

        /// <summary>
        /// Moves a part and its features by a given delta
        /// </summary>
        private void MoveAssemblyPart(TaPart part, GeoTransform delta)
        {
            // Works directly on the GdtPart's feature list, so every feature of the part moves in
            // place.
            GdtPart pPart = part.Part;

            // move part the same way as parent assembly
            foreach (GdtFeature feat in pPart.Features)
            {
                // Pattern and compound-hole sub-features are not descended into here, while
                // compound slots, widths and wedges are set through the TaCreateActuals setters.
                this.MoveActFeat(feat, delta, false, true);
                // A simple plane also carries a GeoTransform in its Tag, which is composed with
                // the same delta so it stays in step with the moved plane.
                if (feat is GdtSimplePlane)
                {
                    GdtSimplePlane plane = feat as GdtSimplePlane;
                    GeoTransform planeTrf = plane.Tag as GeoTransform;
                    planeTrf = planeTrf.Transform(delta);
                    plane.Tag = planeTrf;
                }
            }

            // bring along the measured actual and computed points after move
            if (_measurement.FromPoint != null && pPart.Features.Contains(_measurement.FromFeature))
            {
                // The measurement's from-feature points move only when a from point is set and
                // that feature belongs to this part; each computed point's actual position is
                // transformed and written back in place.
                if (_measurement.FromFeature is IMeasurePoints measurePoints)
                {
                    CompPtCollection compPts = measurePoints.GetCompPts();
                    for (int i = 0; i < compPts.Count; i++)
                    {
                        GeoPoint pt = compPts[i].GetActPoint().Transform(delta);
                        compPts[i].SetActPoint(pt);
                    }
                }
            }
            if (_measurement.ToPoint != null && pPart.Features.Contains(_measurement.ToFeature))
            {
                // Same rule for the to-feature: its computed points follow the part only when a to
                // point is set and the feature is on this part.
                if (_measurement.ToFeature is IMeasurePoints measurePoints)
                {
                    CompPtCollection compPts = measurePoints.GetCompPts();
                    for (int i = 0; i < compPts.Count; i++)
                    {
                        GeoPoint pt = compPts[i].GetActPoint().Transform(delta);
                        compPts[i].SetActPoint(pt);
                    }
                }
            }
        }

        /// <summary>
        /// Moves a feature by a given delta
        /// </summary>
        private void MoveActFeat(GdtFeature feat, GeoTransform delta, bool movePatternSubs, bool moveCompoundSubs)
        {
            // Only the first branch whose type test matches runs; each one reads the actual
            // geometry, transforms it by delta and writes it back through the feature's setter.
            if (feat is GdtSimpleCone)
            {
                GdtSimpleCone simplecone = feat as GdtSimpleCone;
                GeoCone cone = simplecone.GetActCone();
                cone = cone.Transform(delta);
                simplecone.SetActCone(cone);
            }
            else if (feat is GdtSimpleCylinder)
            {
                GdtSimpleCylinder simplecylinder = feat as GdtSimpleCylinder;
                GeoCylinder cylinder = simplecylinder.GetActCylinder();
                cylinder = cylinder.Transform(delta);
                simplecylinder.SetActCylinder(cylinder);
            }
            else if (feat is GdtSimpleCircle)
            {
                GdtSimpleCircle simplecircle = feat as GdtSimpleCircle;
                GeoCircle circle = simplecircle.GetActCircle();
                circle = circle.Transform(delta);
                simplecircle.SetActCircle(circle);
            }
            else if (feat is GdtCompoundClosedSlot3D)
            {
                GdtCompoundClosedSlot3D compoundCS = feat as GdtCompoundClosedSlot3D;
                GeoClosedSlot compoundcs = compoundCS.GetActClosedSlot();
                compoundcs = compoundcs.Transform(delta);
                // Compound closed slots, like the other slot, width, wedge and notch shapes below,
                // are written back only when the transformed shape is valid; otherwise the feature
                // keeps its earlier actual geometry.
                if (compoundcs.IsValid)
                {
                    // moveCompoundSubs selects the TaCreateActuals setter, which receives the
                    // compound feature and the moved slot, instead of setting only the compound's
                    // own actual slot.
                    if (moveCompoundSubs)
                    {
                        TaCreateActuals.SetActualCompoundClosedSlot3D(compoundCS, compoundcs);
                    }
                    else
                    {
                        compoundCS.SetActClosedSlot(compoundcs);
                    }
                }
            }
            else if (feat is GdtSimpleClosedSlot)
            {
                GdtSimpleClosedSlot simplecs = feat as GdtSimpleClosedSlot;
                GeoClosedSlot cs = simplecs.GetActClosedSlot();
                cs = cs.Transform(delta);
                if (cs.IsValid)
                {
                    simplecs.SetActClosedSlot(cs);
                }
            }
            else if (feat is GdtSimpleEllipse)
            {
                GdtSimpleEllipse simpleellipse = feat as GdtSimpleEllipse;
                GeoEllipse ellipse = simpleellipse.GetActEllipse();
                ellipse = ellipse.Transform(delta);
                simpleellipse.SetActEllipse(ellipse);
            }
            else if (feat is GdtSimplePoint)
            {
                GdtSimplePoint simplepoint = feat as GdtSimplePoint;
                GeoPoint pt = simplepoint.GetActPoint();
                GeoUnitVector uv = simplepoint.GetActVector();
                // The point and its direction vector are both transformed so the vector stays
                // aligned with the moved part.
                pt = pt.Transform(delta);
                uv = uv.Transform(delta);
                simplepoint.SetActPoint(pt);
                simplepoint.SetActVector(uv);
            }
            else if (feat is GdtSimpleSphere)
            {
                GdtSimpleSphere simplesphere = feat as GdtSimpleSphere;
                GeoSphere sphere = simplesphere.GetActSphere();
                sphere = sphere.Transform(delta);
                simplesphere.SetActSphere(sphere);
            }
            else if (feat is GdtSimpleLine)
            {
                GdtSimpleLine simpleline = feat as GdtSimpleLine;
                GeoLine line = simpleline.GetActLine();
                line = line.Transform(delta);
                simpleline.SetActLine(line);
            }
            else if (feat is GdtSimplePlane)
            {
                GdtSimplePlane simpleplane = feat as GdtSimplePlane;
                GeoPlane plane = simpleplane.GetActPlane();
                plane = plane.Transform(delta);
                simpleplane.SetActPlane(plane);
            }
            else if (feat is GdtOpenSlot)
            {
                GdtOpenSlot openslot = feat as GdtOpenSlot;
                GeoOpenSlot os = openslot.GetActOpenSlot();
                os = os.Transform(delta);
                openslot.SetActOpenSlot(os);
            }
            else if (feat is GdtCompoundWidth)
            {
                GdtCompoundWidth compoundwidth = feat as GdtCompoundWidth;
                GeoOpenSlot cw = compoundwidth.GetActCompoundWidth();
                cw = cw.Transform(delta);
                if (cw.IsValid)
                {
                    // Same choice as for closed slots: the TaCreateActuals setter when
                    // moveCompoundSubs is set, otherwise only the compound width itself.
                    if (moveCompoundSubs)
                    {
                        TaCreateActuals.SetActualCompoundWidth(compoundwidth, cw);
                    }
                    else
                    {
                        compoundwidth.SetActCompoundWidth(cw);
                    }
                }
            }
            else if (feat is GdtCompoundWedge)
            {
                GdtCompoundWedge compoundwedge = feat as GdtCompoundWedge;
                GeoWedge cw = compoundwedge.GetActCompoundWedge();
                cw = cw.Transform(delta);
                if (cw.IsValid)
                {
                    if (moveCompoundSubs)
                    {
                        TaCreateActuals.SetActualCompoundWedge(compoundwedge, cw);
                    }
                    else
                    {
                        compoundwedge.SetActCompoundWedge(cw);
                    }
                }
            }
            else if (feat is GdtSimpleNotch)
            {
                GdtSimpleNotch simplenotch = feat as GdtSimpleNotch;
                GeoNotch n = simplenotch.GetActNotch();
                n = n.Transform(delta);
                if (n.IsValid)
                {
                    simplenotch.SetActNotch(n);
                }
            }
            else if (movePatternSubs &&  feat is GdtPattern)
            {
                // Patterns and compound holes are handled only when movePatternSubs is set, by
                // recursing into each sub-feature with both flags unchanged; when it is clear
                // these features match no branch and are not moved.
                GdtAppliedFeatureCollection subs = (feat as GdtPattern).GetSubFeatures();
                for (int index = 0; index < subs.Count; index++)
                {
                    this.MoveActFeat(subs[index].Feature, delta, movePatternSubs, moveCompoundSubs);
                }
            }
            else if (movePatternSubs &&  feat is GdtCompoundHole)
            {
                GdtAppliedFeatureCollection subs = (feat as GdtCompoundHole).GetSubFeatures();
                for (int index = 0; index < subs.Count; index++)
                {
                    this.MoveActFeat(subs[index].Feature, delta, movePatternSubs, moveCompoundSubs);
                }
            }
        }

        #endregion

        #region Minimum And Maximum

        /// <summary>
        /// Computes RSS value of all feature movements to move an assembly part to its minimum or maximum allowable configuration
        /// </summary>
        private double Rss(bool minimum, TaAssemblyObjectResultCollection result, bool nonominalShift, ref double nominalShift)
        {
            // Returns the square root of the sum of squared per-feature distances across all
            // assembly objects, and returns the summed nominal shift of the counted features
            // through the ref argument; a null result gives 0 for both.
            double rss = 0;
            nominalShift = 0;

            if (result != null)
            {
                for (int index1 = 0; index1 < result.Count; index1++)
                {
                    for (int index2 = 0; index2 < result[index1].AssemblyFeatures.Count; index2++)
                    {
                        // add to RSS for:
                        // anything in a chain (chainreferences > 0)
                        // anything in a mate constraint (involved in mating parts/assembly objects)
                        if (result[index1].AssemblyFeatures[index2].ChainReferences > 0 || result[index1].AssemblyFeatures[index2].AssemblyMethod != null)

                        {
                            // if this alternate approach is specified, then ignore any nominal shift in the computation
                            double dNominalShift = nonominalShift ? 0 : result[index1].AssemblyFeatures[index2].NominalShift;
                            // Default distance is the movement less the nominal shift, taken as an
                            // absolute value.
                            double dDistance = Math.Abs(result[index1].AssemblyFeatures[index2].MovementDistance - dNominalShift);
                            // When minimizing with a positive movement, or maximizing with a
                            // negative one, magnitudes are subtracted instead. Example: movement
                            // 0.3 and shift -0.1 give 0.4 by default but 0.2 when minimizing.
                            if ((minimum && result[index1].AssemblyFeatures[index2].MovementDistance > 0) ||
                                (!minimum && result[index1].AssemblyFeatures[index2].MovementDistance < 0))
                            {
                                dDistance = Math.Abs(Math.Abs(result[index1].AssemblyFeatures[index2].MovementDistance) - Math.Abs(dNominalShift));
                            }

                            // The ref total collects the nominal shift only of the features
                            // counted in the RSS, and stays 0 when nonominalShift is set.
                            nominalShift = nominalShift + (nonominalShift ? 0 : result[index1].AssemblyFeatures[index2].NominalShift);

                            rss += dDistance * dDistance;
                        }
                        else
                        {
                            // Features neither in a chain nor in a mate have their movement and
                            // shift reset to zero in the result collection itself, so later
                            // readers of these results see zero for them.
                            result[index1].AssemblyFeatures[index2].MovementDistance = 0;
                            result[index1].AssemblyFeatures[index2].NominalShift     = 0;
                        }
                    }
                }
                // Example: two counted distances of 0.3 and 0.4 give the square root of 0.09 plus
                // 0.16, which is 0.5.
                rss = Math.Sqrt(rss);
            }

            return rss;
        }

        /// <summary>
        /// Computes the percent contribution of all features moved in a tolerance analysis to a particular analysis measurement
        /// </summary>
        private void Contributor(double measurement, TaAssemblyObjectResultCollection result, TaContributorCollection contributors)
        {
            // One contributor is added for every feature of every object, including features
            // outside any chain or mate, which keep the default contribution. Part is null when
            // the assembly object is not a TaPart.
            if (result != null && contributors != null)
            {
                double sumMovement = SumMovements(result);

                for (int index1 = 0; index1 < result.Count; index1++)
                {
                    for (int index2 = 0; index2 < result[index1].AssemblyFeatures.Count; index2++)
                    {
                        TaContributor contributor = new TaContributor();
                        contributor.Feature          = result[index1].AssemblyFeatures[index2].Feature;
                        contributor.AssemblyMethod   = result[index1].AssemblyFeatures[index2].AssemblyMethod;
                        contributor.Part             = result[index1].AssemblyObject as TaPart;
                        contributor.AssemblyFeature  = result[index1].AssemblyFeatures[index2];
                        // The measurement is used only as a zero check; a zero measurement or zero
                        // movement sum leaves every contribution at its default.
                        if (sumMovement != 0 && measurement != 0)
                        {
                            // if feature is in a chain
                            if (contributor.AssemblyMethod != null || result[index1].AssemblyFeatures[index2].ChainReferences > 0)
                            {
                                // Contribution is the absolute movement as a percentage of the
                                // absolute summed movement. Example: movement -0.2 with a sum of
                                // 0.8 gives 25.
                                contributor.Contribution = Math.Abs(result[index1].AssemblyFeatures[index2].MovementDistance) / Math.Abs(sumMovement) * 100;
                            }
                        }
                        contributors.Add(contributor);
                    }
                }
            }
        }

        /// <summary>
        /// For each of the primary, secondary and tertiary levels, source and target features are
        /// paired by index and FixHolePinFastener runs only when both are floating; surplus
        /// features on the longer side are then each paired with the last feature of the shorter
        /// side. Example: three source and one target primary give (s0,t0) if both float, then
        /// (s1,t0) and (s2,t0).
        /// </summary>
        private void FixHolePinFastenerSizes(TaComputeType type, TaToleranceAnalysisResult result, TaAssemblyMethod asmMethod)
        {
            // for floating fasteners, fix the holes to the largest hole size and pins to the largest pin size
            // to make sure everything can assemble
            for (int index = 0; index < asmMethod.Source.PrimaryFeatures.Count && index < asmMethod.Target.PrimaryFeatures.Count; index++)
            {
                if (asmMethod.Source.PrimaryFeatures[index].IsFloating &&
                    asmMethod.Target.PrimaryFeatures[index].IsFloating)
                {
                    FixHolePinFastener(type, result, asmMethod.Source.PrimaryFeatures[index], asmMethod.Target.PrimaryFeatures[index]);
                }
            }
            // The surplus pairings make no IsFloating check, and they are skipped entirely when
            // the shorter side has no features.
            if (asmMethod.Source.PrimaryFeatures.Count != asmMethod.Target.PrimaryFeatures.Count)
            {
                if (asmMethod.Source.PrimaryFeatures.Count > asmMethod.Target.PrimaryFeatures.Count)
                {
                    for (int index = asmMethod.Target.PrimaryFeatures.Count; asmMethod.Target.PrimaryFeatures.Count > 0 && index < asmMethod.Source.PrimaryFeatures.Count; index ++)
                    {
                        FixHolePinFastener(type, result, asmMethod.Source.PrimaryFeatures[index], asmMethod.Target.PrimaryFeatures[asmMethod.Target.PrimaryFeatures.Count - 1]);
                    }
                }
                else
                {
                    for (int index = asmMethod.Source.PrimaryFeatures.Count; asmMethod.Source.PrimaryFeatures.Count > 0 && index < asmMethod.Target.PrimaryFeatures.Count; index++)
                    {
                        FixHolePinFastener(type, result, asmMethod.Source.PrimaryFeatures[asmMethod.Source.PrimaryFeatures.Count - 1], asmMethod.Target.PrimaryFeatures[index]);
                    }
                }
            }

            // Secondary features follow the same pairing rule as the primary level.
            for (int index = 0; index < asmMethod.Source.SecondaryFeatures.Count && index < asmMethod.Target.SecondaryFeatures.Count; index++)
            {
                if (asmMethod.Source.SecondaryFeatures[index].IsFloating &&
                    asmMethod.Target.SecondaryFeatures[index].IsFloating)
                {
                    FixHolePinFastener(type, result, asmMethod.Source.SecondaryFeatures[index], asmMethod.Target.SecondaryFeatures[index]);
                }
            }
            if (asmMethod.Source.SecondaryFeatures.Count != asmMethod.Target.SecondaryFeatures.Count)
            {
                if (asmMethod.Source.SecondaryFeatures.Count > asmMethod.Target.SecondaryFeatures.Count)
                {
                    for (int index = asmMethod.Target.SecondaryFeatures.Count; asmMethod.Target.SecondaryFeatures.Count > 0 && index < asmMethod.Source.SecondaryFeatures.Count; index ++)
                    {
                        FixHolePinFastener(type, result, asmMethod.Source.SecondaryFeatures[index], asmMethod.Target.SecondaryFeatures[asmMethod.Target.SecondaryFeatures.Count - 1]);
                    }
                }
                else
                {
                    for (int index = asmMethod.Source.SecondaryFeatures.Count; asmMethod.Source.SecondaryFeatures.Count > 0 && index < asmMethod.Target.SecondaryFeatures.Count; index++)
                    {
                        FixHolePinFastener(type, result, asmMethod.Source.SecondaryFeatures[asmMethod.Source.SecondaryFeatures.Count - 1], asmMethod.Target.SecondaryFeatures[index]);
                    }
                }
            }

            // Tertiary features follow the same pairing rule, including the unchecked surplus
            // pairings with the last feature of the shorter side.
            for (int index = 0; index < asmMethod.Source.TertiaryFeatures.Count && index < asmMethod.Target.TertiaryFeatures.Count; index++)
            {
                if (asmMethod.Source.TertiaryFeatures[index].IsFloating &&
                    asmMethod.Target.TertiaryFeatures[index].IsFloating)
                {
                    FixHolePinFastener(type, result, asmMethod.Source.TertiaryFeatures[index], asmMethod.Target.TertiaryFeatures[index]);
                }
            }
            if (asmMethod.Source.TertiaryFeatures.Count != asmMethod.Target.TertiaryFeatures.Count)
            {
                if (asmMethod.Source.TertiaryFeatures.Count > asmMethod.Target.TertiaryFeatures.Count)
                {
                    for (int index = asmMethod.Target.TertiaryFeatures.Count; asmMethod.Target.TertiaryFeatures.Count > 0 && index < asmMethod.Source.TertiaryFeatures.Count; index ++)
                    {
                        FixHolePinFastener(type, result, asmMethod.Source.TertiaryFeatures[index], asmMethod.Target.TertiaryFeatures[asmMethod.Target.TertiaryFeatures.Count - 1]);
                    }
                }
                else
                {
                    for (int index = asmMethod.Source.TertiaryFeatures.Count; asmMethod.Source.TertiaryFeatures.Count > 0 && index < asmMethod.Target.TertiaryFeatures.Count; index++)
                    {
                        FixHolePinFastener(type, result, asmMethod.Source.TertiaryFeatures[asmMethod.Source.TertiaryFeatures.Count - 1], asmMethod.Target.TertiaryFeatures[index]);
                    }
                }
            }
        }

        #endregion
    }
}
