/*
 * Runs a worst-case tolerance stack between two features of an assembly, and does the work on a
 * reduced copy instead of on the caller's assembly. Evaluate and IncompleteToleranceChains first
 * validate their input. ReducedAssembly then deep-clones the assembly and measurement, drops the
 * components and features the measurement does not depend on, and checks each remaining part's own
 * tolerancing. DeepClone receives three pairs of collections held in fields (parts, features,
 * annotations), and results computed on the clone are mapped back to the caller's objects by
 * position: an object's index in a "to" collection selects the item at the same index in the
 * matching "from" collection. After each run, the cloned parts are closed.
 */
#region Using Directives
using System;
using PrizMetrik.Geometry;
using PrizMetrik.GdtAnalysis;
using PrizMetrik.GdtAnalysisSupport;
using System.Collections.Generic;
using System.Runtime.InteropServices;
#endregion Using Directives

namespace SolidWorks.ToleranceAnalysisMinMax
{
    /// <summary>
    /// The ToleranceAnalysis computation object.
    /// <p/>The object is used to compute worst case for an assembly based upon a given measurement definition.
    /// </summary>
    /// <example><code>
    /// public void ToleranceAnalysisExample( TaToleranceAnalysis computeToleranceAnalysis, TaMeasurement measurement )
    /// {
    ///     TaToleranceAnalysisResult result = computeToleranceAnalysis.Evaluate( measurement );
    /// }
    /// </code></example>
    /// <see cref="TaAssembly"/>
    [Guid("80757AA6-7988-4B1A-A344-31415F0DC09F")]
    public class TaToleranceAnalysis
    {
        /// <summary>Assembly to act on</summary>
        private TaAssembly _assembly;

        /// <summary>Parts in the original assembly</summary>
        private TaAssemblyObjectCollection _fromParts = new TaAssemblyObjectCollection();

        /// <summary>Parts in the cloned assembly</summary>
        private TaAssemblyObjectCollection _toParts = new TaAssemblyObjectCollection();

        /// <summary>Features in the original assembly</summary>
        private GdtFeatureCollection _fromFeatures = new GdtFeatureCollection();

        /// <summary>Features in the cloned assembly</summary>
        private GdtFeatureCollection _toFeatures = new GdtFeatureCollection();

        /// <summary>Annotations in the original parts</summary>
        private GdtAnnotationCollection _fromAnnotations = new GdtAnnotationCollection();

        /// <summary>Annotations in the cloned parts</summary>
        private GdtAnnotationCollection _toAnnotations = new GdtAnnotationCollection();

        /// <summary>
        /// Create the computation object.
        /// </summary>
        public TaToleranceAnalysis()
        {

        }
        /// <summary>
        /// If enabled, construct subfeatures will be manipulated.
        /// </summary>
        /// <value><c>true</c> if enabled, <c>false</c> otherwise.</value>
        public bool ManipulateConstructSubFeatures
        {
            // Forwards to a static member of TaCreateActuals, so the value is shared by every
            // instance of this class and by every TaCreateActuals the analysis creates, rather
            // than being held per object.
            get { return TaCreateActuals.ManipulateConstructSubFeatures; }
            set { TaCreateActuals.ManipulateConstructSubFeatures = value; }
        }

        /// <summary>
        /// If enabled, 2010 enhancements will be enabled.
        /// </summary>
        /// <value><c>true</c> if enabled, <c>false</c> otherwise.</value>
        public bool EnableSW2010Enhancements
        {
            // Like ManipulateConstructSubFeatures, this is static state in TaCreateActuals, so
            // setting it through one instance changes it for all instances.
            get { return TaCreateActuals.SW2010Enhancements; }
            set { TaCreateActuals.SW2010Enhancements = value; }
        }

        /// <summary>
        /// Get and set the assembly to compute.
        /// </summary>
        /// <value>The <see cref="TaAssembly"/> to compute.</value>
        public TaAssembly Assembly
        {
            // Plain storage with no validation here; IsValid is only checked when Evaluate,
            // InvalidAssemblyComponents or IncompleteToleranceChains run, while ReducedAssembly
            // reads this field directly without checking it.
            get { return _assembly; }
            set { _assembly = value; }
        }

        /// <summary>
        /// Perform the evaluation.
        /// </summary>
        /// <param name="measurement"><see cref="TaMeasurement"/> to evaluate within.</param>
        /// <returns>Results of the <see cref="TaToleranceAnalysisStatus"/>.</returns>
        public TaToleranceAnalysisResult Evaluate(TaMeasurement measurement)
        {
            TaToleranceAnalysisResult result = new TaToleranceAnalysisResult();
            // The status starts as InvalidAssembly so that a null or invalid assembly falls
            // through both checks and is reported without any further code; each later branch
            // overwrites it.
            result.Status = TaToleranceAnalysisStatus.InvalidAssembly;

            if (_assembly != null && _assembly.IsValid())
            {
                // The measurement is only checked once the assembly has passed, so a call where
                // both are bad reports InvalidAssembly, not InvalidMeasurement.
                if (measurement != null && measurement.IsValid())
                {
                    // EvaluateAssembly sets result.Measurement and result.Status itself, using the
                    // status returned by ReducedAssembly.
                    EvaluateAssembly(measurement, result);
                }
                else
                {
                    result.Status = TaToleranceAnalysisStatus.InvalidMeasurement;
                }
            }
            return result;
        }

        /// <summary>
        /// Perform the reduction.
        /// </summary>
        /// <param name="measurement">Describes how to measure between <see cref="TaMeasurement"/>.</param>
        /// <param name="clonedMeasurement">Measurement on the reduced assembly.</param>
        /// <param name="assembly"><see cref="TaAssembly"/> to reduce</param>
        /// <returns>Results of the <see cref="TaToleranceAnalysisStatus"/>.</returns>
        public TaToleranceAnalysisStatus ReducedAssembly(TaMeasurement measurement, ref TaMeasurement clonedMeasurement, ref TaAssembly assembly)
        {
            TaToleranceAnalysisStatus status = TaToleranceAnalysisStatus.Successful;

            // Both the original measurement and this clone are handed to DeepClone, and every
            // later step (feature elimination and the returned clone) works on the cloned
            // measurement only.
            clonedMeasurement = measurement.Clone() as TaMeasurement;
            // The incoming value of the ref assembly argument is ignored: the clone is always
            // built from the _assembly field and then written back through the parameter. A null
            // result here means the deep clone produced nothing and yields CloneFailure.
            assembly = ReduceAssemblyComponents(measurement, clonedMeasurement, _assembly);
            if (assembly != null)
            {
                // Feature elimination only runs on a non-null clone and returns a further Clone of
                // it; a null return is also reported as CloneFailure.
                assembly = EliminateUnNeededFeatures(clonedMeasurement, assembly);
                status = assembly != null ? TaToleranceAnalysisStatus.Successful : TaToleranceAnalysisStatus.CloneFailure;

                if (status == TaToleranceAnalysisStatus.Successful)
                {
                    // Single-part verification runs last, on the already reduced and trimmed
                    // assembly, so only parts and features that survived the reduction can turn
                    // the status into InvalidTolerances. Outcomes: null clone gives CloneFailure;
                    // a part failing Verify gives InvalidTolerances; otherwise Successful.
                    status = SinglePartVerification(assembly) ? status : TaToleranceAnalysisStatus.InvalidTolerances;
                }
            }
            else
            {
                status = TaToleranceAnalysisStatus.CloneFailure;
            }
            return status;
        }

        /// <summary>
        /// Gets the invalid components in an <see cref="TaAssembly"/>.
        /// </summary>
        /// <returns>An <see cref="TaAssemblyObjectCollection"/> of components containing invalid tolerancing.</returns>
        public TaAssemblyObjectCollection InvalidAssemblyComponents()
        {
            TaAssemblyObjectCollection invalids = new TaAssemblyObjectCollection();
            // Components are only collected when an assembly exists and reports itself invalid;
            // for a null or valid assembly the result is an empty collection, never null, so
            // callers can iterate it without a check.
            if (_assembly != null && !_assembly.IsValid())
            {
                _assembly.InvalidAssemblyComponents(invalids);
            }

            return invalids;
        }

        /// <summary>
        /// Gets the <see cref="TaPartToleranceChainsCollection"/> for an <see cref="TaMeasurement"/> that cannot be resolved.
        /// </summary>
        /// <param name="measurement"><see cref="TaMeasurement"/> to test.</param>
        /// <returns>The <see cref="TaPartToleranceChainsCollection"/> that cannot be processed.</returns>
        /// SW2010 Enhancements
        /// With this new feature, TaToleranceAnalysis will now return a TaPartToleranceChainsCollection object containing chains
        /// that don't matchup between features in a part.
        public TaPartToleranceChainsCollection IncompleteToleranceChains(TaMeasurement measurement)
        {
            TaPartToleranceChainsCollection incompleteChains = new TaPartToleranceChainsCollection();
            // The same validity checks as Evaluate, but here a failure yields an empty collection
            // instead of a status.
            if (_assembly != null && _assembly.IsValid())
            {
                if (measurement != null && measurement.IsValid())
                {
                    TaMeasurement CloneMeasurement = null;
                    TaAssembly CloneAssembly = null;
                    // When reduction does not succeed no chains are reported, but the cleanup loop
                    // further down still runs over whatever _toParts currently holds.
                    if (ReducedAssembly(measurement, ref CloneMeasurement, ref CloneAssembly) == TaToleranceAnalysisStatus.Successful)
                    {
                        // Chains are built on the reduced clone and its cloned measurement; the
                        // new TaComputation is only used to construct the TaCreateActuals and is
                        // not configured here.
                        TaCreateActuals tca = new TaCreateActuals(new TaComputation());
                        TaPartToleranceChainsCollection chains = new TaPartToleranceChainsCollection();
                        tca.ToleranceChains(CloneAssembly, CloneMeasurement, chains);
                        for (int partindex = 0; partindex < chains.Count; partindex++)
                        {
                            TaPartToleranceChains curchains = chains[partindex];
                            TaPartToleranceChains partchains = new TaPartToleranceChains();
                            partchains.Part = curchains.Part;
                            // The chain's part belongs to the clone, and its position in _toParts
                            // selects the original at the same position in _fromParts. If it is
                            // not found, the cloned part stays as the reported part.
                            int partindex2 = _toParts.IndexOf(curchains.Part);
                            if (partindex2 >= 0)
                            {
                                partchains.Part = _fromParts[partindex2] as TaPart;
                            }
                            // Every from-chain of a part is tested against every to-chain of the
                            // same part, so 2 from-chains and 3 to-chains give 6 tests. Each
                            // disconnected pair adds one entry to FromChains and one to ToChains
                            // at the same index, keeping the two lists aligned.
                            for (int fromcnt = 0; fromcnt < curchains.FromChains.Count; fromcnt++)
                            {
                                GdtFeatureCollection fromchain = curchains.FromChains[fromcnt];
                                for (int tocnt = 0; tocnt < curchains.ToChains.Count; tocnt++)
                                {
                                    GdtFeatureCollection tochain = curchains.ToChains[tocnt];
                                    if (!ChainsConnected(fromchain, tochain))
                                    {
                                        GdtFeatureCollection curfromchain = new GdtFeatureCollection();
                                        GdtFeatureCollection curtochain = new GdtFeatureCollection();
                                        for (int i = 0; i < fromchain.Count; i++)
                                        {
                                            // Each cloned feature is replaced by the original at
                                            // the same index; this requires every chain feature to
                                            // be present in _toFeatures so that IndexOf finds a
                                            // position.
                                            curfromchain.Add(_fromFeatures[_toFeatures.IndexOf(fromchain[i])]);
                                        }
                                        for (int i = 0; i < tochain.Count; i++)
                                        {
                                            curtochain.Add(_fromFeatures[_toFeatures.IndexOf(tochain[i])]);
                                        }
                                        partchains.FromChains.Add(curfromchain);
                                        partchains.ToChains.Add(curtochain);
                                    }
                                }
                            }
                            // Only parts with at least one disconnected pair are reported, so the
                            // collection is empty when every pair connects.
                            if (partchains.FromChains.Count > 0)
                            {
                                incompleteChains.Add(partchains);
                            }
                        }
                    }
                    // Closing happens only after all clone objects have been read and mapped back.
                    // Entries that are not TaPart are skipped, and so are parts whose Part is
                    // null.
                    for (int i = 0; i < _toParts.Count; i++)
                    {
                        if (_toParts[i] is TaPart)
                        {
                            TaPart part = _toParts[i] as TaPart;
                            if (part != null && part.Part != null)
                            {
                                part.Part.Close();
                            }
                        }
                    }
                }
            }
            return incompleteChains;
        }

        /// <summary>
        /// Runs tolerance analysis on the assembly
        /// </summary>
        /// <param name="measurement">The measurement requested to solve tolerance analysis on</param>
        /// <param name="result">Will output the result of running tolerance analysis</param>
        private void EvaluateAssembly(TaMeasurement measurement, TaToleranceAnalysisResult result)
        {
            // The caller's measurement, not the clone, is stored on the result.
            result.Measurement = measurement;

            TaMeasurement CloneMeasurement = null;
            TaAssembly CloneAssembly = null;
            // The reduction status becomes the result status. The three computation passes only
            // run when it is Successful; otherwise the result keeps the failure status.
            result.Status = ReducedAssembly(measurement, ref CloneMeasurement, ref CloneAssembly);

            if (result.Status == TaToleranceAnalysisStatus.Successful)
            {
                TaComputation computation = new TaComputation();
                computation.Assembly = CloneAssembly;
                computation.Measurement = CloneMeasurement;

                // First run a nominal computation, so the nominal values can be stored *before* bestfits are computed.
                computation.Compute(TaComputeType.Nominal, result);
                // The Minimum and Maximum passes follow the nominal pass on the same computation
                // object and write into the same result; Close is called only after all three
                // passes.
                computation.Compute(TaComputeType.Minimum, result);
                computation.Compute(TaComputeType.Maximum, result);
                computation.Close();
            }
            // Everything the computation placed in the result refers to objects of the reduced
            // clone. This loop and the ones that follow replace those objects with the caller's
            // originals, by position in the parallel from/to collections.
            for (int i = 0; i < result.PartResultsMaximum.Count; i++)
            {
                // The part is remapped before its features, so the AssemblyMethod fallback below
                // takes the method from the original part rather than from the clone.
                result.PartResultsMaximum[i].AssemblyObject = _fromParts[_toParts.IndexOf(result.PartResultsMaximum[i].AssemblyObject)];
                for (int j = 0; j < result.PartResultsMaximum[i].AssemblyFeatures.Count; j++)
                {
                    // An entry carries either a feature, which is remapped by position, or, with
                    // no feature, an assembly method, which is replaced by the method of the
                    // now-original part. Entries with neither are left unchanged.
                    if (result.PartResultsMaximum[i].AssemblyFeatures[j].Feature != null)
                        result.PartResultsMaximum[i].AssemblyFeatures[j].Feature = _fromFeatures[_toFeatures.IndexOf(result.PartResultsMaximum[i].AssemblyFeatures[j].Feature)];
                    else if (result.PartResultsMaximum[i].AssemblyFeatures[j].AssemblyMethod != null)
                        result.PartResultsMaximum[i].AssemblyFeatures[j].AssemblyMethod = result.PartResultsMaximum[i].AssemblyObject.AssemblyMethod;
                    // Each annotation is replaced at its own index by RemoveAt followed by Insert,
                    // which keeps the count and order, so k stays valid and each entry is visited
                    // once. Example: [a', b'] becomes [a, b'] and then [a, b].
                    for (int k = 0; k < result.PartResultsMaximum[i].AssemblyFeatures[j].ContributingAnnotations.Count; k++)
                    {
                        GdtAnnotation ann = _fromAnnotations[_toAnnotations.IndexOf(result.PartResultsMaximum[i].AssemblyFeatures[j].ContributingAnnotations[k])];
                        result.PartResultsMaximum[i].AssemblyFeatures[j].ContributingAnnotations.RemoveAt(k);
                        result.PartResultsMaximum[i].AssemblyFeatures[j].ContributingAnnotations.Insert(k, ann);
                    }
                }
            }
            // The same remapping for the minimum-side part results, so both sides of the result
            // refer to the caller's objects.
            for (int i = 0; i < result.PartResultsMinimum.Count; i++)
            {
                result.PartResultsMinimum[i].AssemblyObject = _fromParts[_toParts.IndexOf(result.PartResultsMinimum[i].AssemblyObject)];
                for (int j = 0; j < result.PartResultsMinimum[i].AssemblyFeatures.Count; j++)
                {
                    if (result.PartResultsMinimum[i].AssemblyFeatures[j].Feature != null)
                        result.PartResultsMinimum[i].AssemblyFeatures[j].Feature = _fromFeatures[_toFeatures.IndexOf(result.PartResultsMinimum[i].AssemblyFeatures[j].Feature)];
                    else if (result.PartResultsMinimum[i].AssemblyFeatures[j].AssemblyMethod != null)
                        result.PartResultsMinimum[i].AssemblyFeatures[j].AssemblyMethod = result.PartResultsMinimum[i].AssemblyObject.AssemblyMethod;
                    for (int k = 0; k < result.PartResultsMinimum[i].AssemblyFeatures[j].ContributingAnnotations.Count; k++)
                    {
                        GdtAnnotation ann = _fromAnnotations[_toAnnotations.IndexOf(result.PartResultsMinimum[i].AssemblyFeatures[j].ContributingAnnotations[k])];
                        result.PartResultsMinimum[i].AssemblyFeatures[j].ContributingAnnotations.RemoveAt(k);
                        result.PartResultsMinimum[i].AssemblyFeatures[j].ContributingAnnotations.Insert(k, ann);
                    }
                }
            }

            // Contributors follow the same rule: the part first, then either the feature or, when
            // there is no feature, the original part's assembly method.
            for (int i = 0; i < result.ContributorsMaximum.Count; i++)
            {
                result.ContributorsMaximum[i].Part = _fromParts[_toParts.IndexOf(result.ContributorsMaximum[i].Part)];
                if (result.ContributorsMaximum[i].Feature != null)
                    result.ContributorsMaximum[i].Feature = _fromFeatures[_toFeatures.IndexOf(result.ContributorsMaximum[i].Feature)];
                else if (result.ContributorsMaximum[i].AssemblyMethod != null)
                    result.ContributorsMaximum[i].AssemblyMethod = result.ContributorsMaximum[i].Part.AssemblyMethod;
            }
            for (int i = 0; i < result.ContributorsMinimum.Count; i++)
            {
                result.ContributorsMinimum[i].Part = _fromParts[_toParts.IndexOf(result.ContributorsMinimum[i].Part)];
                if (result.ContributorsMinimum[i].Feature != null)
                    result.ContributorsMinimum[i].Feature = _fromFeatures[_toFeatures.IndexOf(result.ContributorsMinimum[i].Feature)];
                else if (result.ContributorsMinimum[i].AssemblyMethod != null)
                    result.ContributorsMinimum[i].AssemblyMethod = result.ContributorsMinimum[i].Part.AssemblyMethod;
            }
            // The cloned parts are closed last, after every result has been mapped back, matching
            // the cleanup in IncompleteToleranceChains.
            for (int i = 0; i < _toParts.Count; i++)
            {
                if (_toParts[i] is TaPart)
                {
                    TaPart part = _toParts[i] as TaPart;
                    if (part != null && part.Part != null)
                    {
                        part.Part.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Will create a clone of an assembly removing components that are superflus to the worst case solution.
        /// </summary>
        /// <param name="measurementOriginal">Original measurement that will be provided to the until clone the measurement.</param>
        /// <param name="measurementClone">Measure of the feature within the clone.</param>
        /// <param name="assembly">Original assembly that will be cloned without superflus components.</param>
        /// <returns>Cloned assembly that won't contain superflus components</returns>
        private TaAssembly ReduceAssemblyComponents(
            TaMeasurement measurementOriginal,
            TaMeasurement measurementClone,
            TaAssembly assembly)
        {
            // DeepClone is given the six mapping collections; within this class it is the only
            // call that receives them, and the later back-mapping depends on their matching
            // positions.
            TaAssembly copyAssembly = assembly.DeepClone(measurementOriginal, measurementClone, _fromParts, _toParts, _fromFeatures, _toFeatures, _fromAnnotations, _toAnnotations);
            if (copyAssembly != null)
            {
                // Both indices come from FindFeatureComponent, which returns 0 when no top-level
                // part contains the feature, so a feature that is not found is treated as lying in
                // the first part.
                int endIndex = FindFeatureComponent(measurementClone.ToFeature, copyAssembly);
                int startIndex = FindFeatureComponent(measurementClone.FromFeature, copyAssembly);
                // Parts after the later of the two indices are removed, walking from the end so
                // lower indices do not shift. Example: with 5 parts, the from feature in part 1
                // and the to feature in part 3, part 4 is removed and parts 0 to 3 remain.
                if (startIndex >= endIndex)
                {
                    for (int i = copyAssembly.AssemblyParts.Count - 1; i > startIndex; i--)
                    {
                        copyAssembly.AssemblyParts.Remove(i);
                    }
                }
                else
                {
                    for (int i = copyAssembly.AssemblyParts.Count - 1; i > endIndex; i--)
                    {
                        copyAssembly.AssemblyParts.Remove(i);
                    }
                }
                // When both features sit in the same part, the parts after it are already gone, so
                // removing index 0 until one part remains leaves exactly that part. Example: 5
                // parts, both features in part 2: trimming leaves 0 to 2, two removals leave the
                // original part 2 alone, and its AssemblyMethod is cleared.
                if (startIndex == endIndex)
                {
                    while (copyAssembly.AssemblyParts.Count > 1)
                    {
                        copyAssembly.AssemblyParts.Remove(0);
                    }
                    if (copyAssembly.AssemblyParts.Count > 0)
                    {
                        copyAssembly.AssemblyParts[0].AssemblyMethod = null;
                    }
                }
                else
                {
                    // The lower index becomes fromPart and the higher becomes toPart, whichever of
                    // them holds the measurement's From feature. With the earlier example,
                    // fromPart is part 1 and toPart is part 3.
                    TaAssemblyObject fromPart = copyAssembly.AssemblyParts[startIndex < endIndex ? startIndex : endIndex];
                    TaAssemblyObject toPart = copyAssembly.AssemblyParts[endIndex > startIndex ? endIndex : startIndex];
                    TaAssemblyObjectCollection required = RequiredAssemblyObjects(copyAssembly, fromPart, toPart);
                    // Parts not in the required set are dropped, walking backward so indices still
                    // to visit stay valid while items are removed.
                    for (int i = copyAssembly.AssemblyParts.Count - 1; i >= 0; i--)
                    {
                        if (!required.Contains(copyAssembly.AssemblyParts[i]))
                        {
                            copyAssembly.AssemblyParts.Remove(i);
                        }
                    }
                    if (copyAssembly.AssemblyParts.Count > 0)
                    {
                        // Whichever part ends up first has its assembly method cleared, as in the
                        // single-part case.
                        copyAssembly.AssemblyParts[0].AssemblyMethod = null;
                    }
                }
            }
            return copyAssembly;
        }

        /// <summary>
        /// Will find the component an annotation is included in.
        /// </summary>
        /// <param name="feature">The <see cref="GdtFeature"/> to find in the parts.</param>
        /// <param name="assembly">The <see cref="TaAssembly"/> to search for the feature.</param>
        /// <returns>Index of the component</returns>
        internal static int FindFeatureComponent(GdtFeature feature, TaAssembly assembly)
        {
            // Index 0 is both the first part and the not-found value, so callers cannot tell them
            // apart. Only top-level AssemblyParts are searched, through each part's
            // ContainsFeature, and the loop stops at the first hit.
            int index = 0;
            bool found = false;
            for (int i = 0; !found && i < assembly.AssemblyParts.Count; i++)
            {
                if (assembly.AssemblyParts[i].ContainsFeature(feature))
                {
                    index = i;
                    found = true;
                }
            }
            return index;
        }

        /// <summary>
        /// Determines the list of required a<see cref="TaAssemblyObjectCollection"/>
        /// </summary>
        /// <param name="assembly">The assembly</param>
        /// <param name="fromPart">The primary or sub<see cref="TaAssemblyObject"/>.</param>
        /// <param name="toPart">The part with the <see cref="TaMeasurement"/> to.</param>
        /// <returns>List of a<see cref="TaAssemblyObjectCollection"/> that are required.</returns>
        private TaAssemblyObjectCollection RequiredAssemblyObjects(TaAssembly assembly, TaAssemblyObject fromPart, TaAssemblyObject toPart)
        {
            TaAssemblyObjectCollection requiredParts = new TaAssemblyObjectCollection();

            // The first pass walks dependencies back from toPart and treats fromPart as a stop:
            // fromPart is listed if reached, but its own assembly method and subparts are not
            // followed.
            AddRequired(requiredParts, assembly, toPart, fromPart);
            // fromPart's dependencies are also walked when it was never reached from toPart, or
            // when something its method targets is already listed. In that case it is removed and
            // re-added with no stop part, so its targets and subparts are collected too;
            // AddRequired skips anything already listed.
            if (!requiredParts.Contains(fromPart) || FromSubordinateIn(requiredParts, assembly, fromPart))
            {
                if (requiredParts.Contains(fromPart))
                {
                    requiredParts.Remove(requiredParts.IndexOf(fromPart));
                }
                AddRequired(requiredParts, assembly, fromPart, null);
            }

            return requiredParts;
        }
        
        /// <summary>
        /// Verifies if a sub of the assembly is already included in the list.
        /// </summary>
        /// <param name="currentlist">Current cl<see cref="TaAssemblyObjectCollection"/> being verified.</param>
        /// <param name="assembly">The root assembly</param>
        /// <param name="fromPartOrSub">The part or sub in order to determine if the sub is already a currentlist</param>
        /// <returns>Indicates if the subs are already incl</returns>
        private bool FromSubordinateIn(TaAssemblyObjectCollection currentlist, TaAssembly assembly, TaAssemblyObject fromPartOrSub)
        {
            bool subAlreadyIncluded = false;
            // Only the given object's own assembly method is examined. Each feature in the
            // target's primary, secondary and tertiary sets is located to a top-level part, and
            // the answer becomes true as soon as such a part is in currentlist or, recursively,
            // depends on a listed part. No method or a null Target gives false.
            if (fromPartOrSub.AssemblyMethod != null)
            {
                for (int j = 0; !subAlreadyIncluded && fromPartOrSub.AssemblyMethod.Target != null && j < fromPartOrSub.AssemblyMethod.Target.PrimaryFeatures.Count; j++)
                {
                    TaAssemblyObject assemblyPart = assembly.AssemblyParts[FindFeatureComponent(fromPartOrSub.AssemblyMethod.Target.PrimaryFeatures[j].Feature, assembly)];
                    subAlreadyIncluded = currentlist.Contains(assemblyPart) || FromSubordinateIn(currentlist, assembly, assemblyPart);
                }
                for (int j = 0; !subAlreadyIncluded && fromPartOrSub.AssemblyMethod.Target != null && j < fromPartOrSub.AssemblyMethod.Target.SecondaryFeatures.Count; j++)
                {
                    TaAssemblyObject assemblyPart = assembly.AssemblyParts[FindFeatureComponent(fromPartOrSub.AssemblyMethod.Target.SecondaryFeatures[j].Feature, assembly)];
                    subAlreadyIncluded = currentlist.Contains(assemblyPart) || FromSubordinateIn(currentlist, assembly, assemblyPart);
                }
                for (int j = 0; !subAlreadyIncluded && fromPartOrSub.AssemblyMethod.Target != null && j < fromPartOrSub.AssemblyMethod.Target.TertiaryFeatures.Count; j++)
                {
                    TaAssemblyObject assemblyPart = assembly.AssemblyParts[FindFeatureComponent(fromPartOrSub.AssemblyMethod.Target.TertiaryFeatures[j].Feature, assembly)];
                    subAlreadyIncluded = currentlist.Contains(assemblyPart) || FromSubordinateIn(currentlist, assembly, assemblyPart);
                }
            }
            return subAlreadyIncluded;
        }

        /// <summary>
        /// Verifies the request item to to add does not validated all the subs and from part to validate to compute.
        /// </summary>
        /// <param name="currentlist">Current<see cref="TaAssemblyObjectCollection"/> being verified.</param>
        /// <param name="assembly">The root assembly.</param>
        /// <param name="toAdd">The <see cref="TaAssemblyObject"/> that is a candidate to be added.</param>
        /// <param name="fromPart">The from part to measure.</param>
        private void AddRequired(TaAssemblyObjectCollection currentlist, TaAssembly assembly, TaAssemblyObject toAdd, TaAssemblyObject fromPart)
        {
            // This membership test ends the recursion: an object already listed is neither added
            // nor expanded again, so circular method references stop after one visit.
            if (!currentlist.Contains(toAdd))
            {
                if (!currentlist.Contains(toAdd))
                {
                    currentlist.Add(toAdd);
                }

                // The stop part is listed but not expanded; when fromPart is null, every object
                // reached is expanded.
                if (!toAdd.Equals(fromPart))
                {
                    // Each feature the method targets, in primary, then secondary, then tertiary
                    // order, is located to its top-level part, which then becomes required as
                    // well. A null Target adds nothing.
                    if (toAdd.AssemblyMethod != null)
                    {
                        for (int j = 0; toAdd.AssemblyMethod.Target != null && j < toAdd.AssemblyMethod.Target.PrimaryFeatures.Count; j++)
                        {
                            AddRequired(currentlist, assembly, assembly.AssemblyParts[FindFeatureComponent(toAdd.AssemblyMethod.Target.PrimaryFeatures[j].Feature, assembly)], fromPart);
                        }
                        for (int j = 0; toAdd.AssemblyMethod.Target != null && j < toAdd.AssemblyMethod.Target.SecondaryFeatures.Count; j++)
                        {
                            AddRequired(currentlist, assembly, assembly.AssemblyParts[FindFeatureComponent(toAdd.AssemblyMethod.Target.SecondaryFeatures[j].Feature, assembly)], fromPart);
                        }
                        for (int j = 0; toAdd.AssemblyMethod.Target != null && j < toAdd.AssemblyMethod.Target.TertiaryFeatures.Count; j++)
                        {
                            AddRequired(currentlist, assembly, assembly.AssemblyParts[FindFeatureComponent(toAdd.AssemblyMethod.Target.TertiaryFeatures[j].Feature, assembly)], fromPart);
                        }
                    }
                    // A subassembly also requires all of its subparts, which are added to the list
                    // as they are, not as top-level parts.
                    if (toAdd is TaSubAssembly)
                    {
                        TaSubAssembly subAssembly = toAdd as TaSubAssembly;
                        for (int j = 0; j < subAssembly.SubParts.Count; j++)
                        {
                            AddRequired(currentlist, assembly, subAssembly.SubParts[j], fromPart);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Verifies the single parts of the components of the assembly.
        /// </summary>
        /// <param name="assembly">Assembly to verify the single components.</param>
        /// <returns><B>True</B> when only single components are within the assembly, <B>false</B> otherwise.</returns>
        internal static bool SinglePartVerification(TaAssembly assembly)
        {
            // The for-header does the work: after each empty body, status takes the verdict for
            // part i and i advances, so the loop stops at the first part that fails. An assembly
            // with no parts verifies as true.
            bool status = true;
            for (int i = 0; status && i < assembly.AssemblyParts.Count; status = SinglePartVerification(assembly.AssemblyParts[i]), i++) ;
            return status;
        }

        /// <summary>
        /// Verifies the part is a single part or an sub assembly and forwards the verification on.
        /// </summary>
        /// <param name="part">The <see cref="TaAssemblyObject"/> to verify if it is a single part or an sub assembly for further verification.</param>
        /// <returns><B>True</B> if the <see cref="TaAssemblyObject"/> has one part, <B>False</B> otherwise.</returns>
        private static bool SinglePartVerification(TaAssemblyObject part)
        {
            bool status = true;
            // A subassembly is checked by recursing into each subpart with the same
            // stop-at-first-failure loop; objects that are neither TaPart nor TaSubAssembly pass.
            if (part is TaSubAssembly)
            {
                TaSubAssembly sub = part as TaSubAssembly;
                for (int i = 0; status && i < sub.SubParts.Count; status = SinglePartVerification(sub.SubParts[i]), i++);
            }
            else if (part is TaPart)
            {
                TaPart partPart = part as TaPart;
                // The order is fixed: DetermineBetweenOrigins, SwapOrigins with its answer,
                // AllowBetweenSwap turned off, then Verify, whose verdict becomes the part's
                // result.
                GdtAnnotationCollection origins = partPart.SinglePartToleranceVerification.DetermineBetweenOrigins();
                partPart.SinglePartToleranceVerification.SwapOrigins( origins );
                partPart.SinglePartToleranceVerification.AllowBetweenSwap = false;
                status = partPart.SinglePartToleranceVerification.Verify();
            }
            return status;
        }

        /// <summary>
        /// Eliminates any annotations that are not needed.
        /// </summary>
        /// <param name="measurement">Measurement requested.</param>
        /// <param name="assembly">The assmbly to clean up.</param>
        /// <returns>An <see cref="TaAssembly"/> that has attempted to removed any unessentials.</returns>
        private TaAssembly EliminateUnNeededFeatures(TaMeasurement measurement, TaAssembly assembly)
        {
            // A Clone of the assembly is made and its parts are walked, while each per-object call
            // receives the uncloned assembly, which IsFeatureRequired uses for its assembly-method
            // checks. The per-part and per-subassembly methods edit the object they are given and
            // return that same object.
            TaAssembly tempAssembly = assembly.Clone() as TaAssembly;

            foreach (TaAssemblyObject assemblyObject in tempAssembly.AssemblyParts)
            {
                if (assemblyObject is TaPart)
                {
                    TaPart part = assemblyObject as TaPart;
                    part = EliminateUnNeededFeatures(measurement, assembly, part);
                }
                else if (assemblyObject is TaSubAssembly)
                {
                    TaSubAssembly subAssembly = assemblyObject as TaSubAssembly;
                    subAssembly = EliminateUnNeededFeatures(measurement, assembly, subAssembly);
                }
            }
            return tempAssembly;
        }

        /// <summary>
        /// Eliminates unnecessary features form the sub assembly.
        /// </summary>
        /// <param name="measurement">Measurement requested.</param>
        /// <param name="assembly">The assmbly to clean up.</param>
        /// <param name="subasm">The sub<see cref="TaSubAssembly"/> to look at for unnecessary features.</param>
        /// <returns>The resulting sub<see cref="TaSubAssembly"/> after removed unnecessary features</returns>
        private TaSubAssembly EliminateUnNeededFeatures(TaMeasurement measurement, TaAssembly assembly, TaSubAssembly subasm)
        {
            // Subparts are walked recursively: nested parts are pruned and nested subassemblies
            // recurse, so parts at every depth are processed.
            TaSubAssembly tempsubasm = subasm;
            for (int i = 0; i < tempsubasm.SubParts.Count; i++)
            {
                if (tempsubasm.SubParts[i] is TaPart)
                {
                    TaPart part = tempsubasm.SubParts[i] as TaPart;
                    part = EliminateUnNeededFeatures(measurement, assembly, part);
                }
                else if (tempsubasm.SubParts[i] is TaSubAssembly)
                {
                    TaSubAssembly subassm = tempsubasm.SubParts[i] as TaSubAssembly;
                    subassm = EliminateUnNeededFeatures(measurement, assembly, subassm);
                }
            }
            return tempsubasm;
        }

        /// <summary>
        /// Eliminates unnecessary features from the part.
        /// </summary>
        /// <param name="measurement">Measurement requested.</param>
        /// <param name="assembly">The assmbly to clean up.</param>
        /// <param name="part">The <see cref="TaPart"/> to look at for unnecessary features.</param>
        /// <returns>The resulting <see cref="TaPart"/> after removing unnecessary features</returns>
        private TaPart EliminateUnNeededFeatures(TaMeasurement measurement, TaAssembly assembly, TaPart part)
        {
            TaPart temppart = part;

            if (temppart != null)
            {
                //Pattern Checking
                GdtPersistancePairCollection patternFeatures = new GdtPersistancePairCollection();
                // First pass: each pattern feature that is itself required contributes its
                // referenced features. Those features are then protected from removal in the
                // second pass even when they are not required on their own.
                for (int i = 0; i < temppart.Part.Features.Count; i++)
                {
                    if (temppart.Part.Features[i] is GdtPattern)
                    {
                        GdtFeatureCollection checkedFeatures = new GdtFeatureCollection();
                        List<bool> checkanswers = new System.Collections.Generic.List<bool>();
                        if (IsFeatureRequired(measurement, assembly, temppart, temppart.Part.Features[i], checkedFeatures, checkanswers, false))
                        {
                            temppart.Part.Features[i].ReferencedFeatures(patternFeatures);
                        }
                    }
                }
                GdtFeatureCollection patternRefFeats = new GdtFeatureCollection();
                for (int i = 0; i < patternFeatures.Count; i++)
                {
                    // Pattern references come back as persistence pairs; their NamedObject is cast
                    // to GdtFeature, so anything that is not a feature becomes a null entry.
                    patternRefFeats.Add(patternFeatures[i].NamedObject as GdtFeature);
                }
                // The second pass walks from the end because RemoveFeature shrinks the list, and
                // going backward keeps the indices still to visit valid. Each check gets a fresh
                // memo, so answers for one feature do not carry over to the next.
                for (int i = temppart.Part.Features.Count - 1; i >= 0; i--)
                {
                    GdtFeatureCollection checkedFeatures = new GdtFeatureCollection();
                    List<bool> checkanswers = new System.Collections.Generic.List<bool>();
                    if (!IsFeatureRequired(measurement, assembly, part, temppart.Part.Features[i], checkedFeatures, checkanswers, false) && !patternRefFeats.Contains(temppart.Part.Features[i]))
                    {
                        // Annotations attached to the feature are removed first, also walking
                        // backward, so no annotation is left pointing at a removed feature.
                        for (int j = temppart.Part.Annotations.Count - 1; j >= 0; j--)
                        {
                            if (temppart.Part.Annotations[j].Feature == temppart.Part.Features[i])
                            {
                                temppart.Part.RemoveAnnotation(temppart.Part.Annotations[j]);
                            }
                        }
                        temppart.Part.RemoveFeature(temppart.Part.Features[i]);
                    }
                }

                //Recentroid the features
                for (int i = temppart.Part.Features.Count - 1; i >= 0; i--)
                {
                    // Centroids are recomputed only for the features that survived removal.
                    FixCentroids(temppart.Part.Features[i]);
                }
            }
            return temppart;
        }

        /// <summary>
        /// Fixes the nominal centroid of the currently computationally defined surface feature.  Nominals should be relative
        /// to the actual size, so this fixes that relationship.
        /// </summary>
        /// <param name="feat">The <see cref="GdtFeature"/>to fix the nominals on.</param>
        private void FixCentroids(GdtFeature feat)
        {
            // For planes, the nominal origin moves to the centre reported by SizeOfPlane while the
            // nominal direction I, J, K is kept; the computed normal, axes, height and width are
            // not used. Feature types not handled below are left unchanged.
            if (feat is GdtPlane || feat is GdtBestfitPlane)
            {
                GdtSimplePlane simplePlane = feat as GdtSimplePlane;

                GeoPoint center = new GeoPoint();
                GeoUnitVector norm = new GeoUnitVector();
                GeoUnitVector huAxis = new GeoUnitVector();
                GeoUnitVector hvAxis = new GeoUnitVector();
                double height = 0;
                double width = 0;

                TaCreateActuals.SizeOfPlane(simplePlane, ref center, ref norm, ref huAxis, ref hvAxis, ref height, ref width);

                // Create the new nominal plane using the new centroid
                GeoPlane newNominalPlane = simplePlane.GetNomPlane();
                newNominalPlane.XYZIJK(center.X, center.Y, center.Z, newNominalPlane.I, newNominalPlane.J, newNominalPlane.K);

                // Apply the new nominal plane
                simplePlane.SetNomPlane(newNominalPlane);
            }
            else if (feat is GdtCompoundWidth)
            {
                // A compound width is handled the same way: its open-slot nominal gets the
                // computed centre and keeps its direction and Width.
                GdtCompoundWidth compound = feat as GdtCompoundWidth;

                GeoPoint center = new GeoPoint();
                GeoUnitVector norm = new GeoUnitVector();
                GeoUnitVector length = new GeoUnitVector();
                GeoUnitVector width = new GeoUnitVector();
                double minorDiameter = 0;
                double majorDiameter = 0;

                TaCreateActuals.SizeOfCompoundWidth(compound, ref center, ref norm, ref length, ref width, ref minorDiameter, ref majorDiameter);

                GeoOpenSlot newNominalOpenSlot = compound.GetNomCompoundWidth();
                newNominalOpenSlot.XYZIJK(center.X, center.Y, center.Z, newNominalOpenSlot.I, newNominalOpenSlot.J, newNominalOpenSlot.K, newNominalOpenSlot.Width);

                compound.SetNomCompoundWidth(newNominalOpenSlot);
            }
            else if (feat is GdtSimpleCylinder)
            {
                // For cylinders, the centre from SizeOfCylinder replaces the nominal location, and
                // the direction and radius R are kept.
                GdtSimpleCylinder cylinder = feat as GdtSimpleCylinder;

                GeoPoint center = new GeoPoint();
                GeoUnitVector axis = new GeoUnitVector();
                double diameter = 0;
                GeoPoint axisStart = new GeoPoint();
                GeoPoint axisEnd = new GeoPoint();

                TaCreateActuals.SizeOfCylinder(cylinder, false, 0, ref center, ref axis, ref diameter, ref axisStart, ref axisEnd);

                GeoCylinder newNominalCylinder = cylinder.GetNomCylinder();
                newNominalCylinder.XYZIJKR(center.X, center.Y, center.Z, newNominalCylinder.I, newNominalCylinder.J, newNominalCylinder.K, newNominalCylinder.R);

                cylinder.SetNomCylinder(newNominalCylinder);
            }
            else if (feat is GdtIntersectLine)
            {
                // An intersect line's extent is taken from the corners of its defining planes;
                // only defining features that are simple planes contribute corners.
                GdtIntersectLine line = feat as GdtIntersectLine;
                GeoPointCollection points = new GeoPointCollection();

                if (line.GetPlaneFeature1().Feature is GdtSimplePlane)
                {
                    GeoPoint center = new GeoPoint();
                    GeoUnitVector norm = new GeoUnitVector();
                    GeoUnitVector huAxis = new GeoUnitVector();
                    GeoUnitVector hvAxis = new GeoUnitVector();
                    double height = 0;
                    double width = 0;

                    TaCreateActuals.SizeOfPlane(line.GetPlaneFeature1().Feature as GdtSimplePlane, ref center, ref norm, ref huAxis, ref hvAxis, ref height, ref width);

                    // The four corners are the centre plus or minus half the height along huAxis
                    // and plus or minus half the width along hvAxis. Example: centre (0,0,0),
                    // huAxis (1,0,0), hvAxis (0,1,0), height 4 and width 2 give (2,1,0), (2,-1,0),
                    // (-2,1,0) and (-2,-1,0).
                    points.Add(new GeoPoint(center.X + huAxis.I * height / 2 + hvAxis.I * width / 2, center.Y + huAxis.J * height / 2 + hvAxis.J * width / 2, center.Z + huAxis.K * height / 2 + hvAxis.K * width / 2));
                    points.Add(new GeoPoint(center.X + huAxis.I * height / 2 - hvAxis.I * width / 2, center.Y + huAxis.J * height / 2 - hvAxis.J * width / 2, center.Z + huAxis.K * height / 2 - hvAxis.K * width / 2));
                    points.Add(new GeoPoint(center.X - huAxis.I * height / 2 + hvAxis.I * width / 2, center.Y - huAxis.J * height / 2 + hvAxis.J * width / 2, center.Z - huAxis.K * height / 2 + hvAxis.K * width / 2));
                    points.Add(new GeoPoint(center.X - huAxis.I * height / 2 - hvAxis.I * width / 2, center.Y - huAxis.J * height / 2 - hvAxis.J * width / 2, center.Z - huAxis.K * height / 2 - hvAxis.K * width / 2));
                }
                if (line.GetPlaneFeature2().Feature is GdtSimplePlane)
                {
                    GeoPoint center = new GeoPoint();
                    GeoUnitVector norm = new GeoUnitVector();
                    GeoUnitVector huAxis = new GeoUnitVector();
                    GeoUnitVector hvAxis = new GeoUnitVector();
                    double height = 0;
                    double width = 0;

                    TaCreateActuals.SizeOfPlane(line.GetPlaneFeature2().Feature as GdtSimplePlane, ref center, ref norm, ref huAxis, ref hvAxis, ref height, ref width);

                    points.Add(new GeoPoint(center.X + huAxis.I * height / 2 + hvAxis.I * width / 2, center.Y + huAxis.J * height / 2 + hvAxis.J * width / 2, center.Z + huAxis.K * height / 2 + hvAxis.K * width / 2));
                    points.Add(new GeoPoint(center.X + huAxis.I * height / 2 - hvAxis.I * width / 2, center.Y + huAxis.J * height / 2 - hvAxis.J * width / 2, center.Z + huAxis.K * height / 2 - hvAxis.K * width / 2));
                    points.Add(new GeoPoint(center.X - huAxis.I * height / 2 + hvAxis.I * width / 2, center.Y - huAxis.J * height / 2 + hvAxis.J * width / 2, center.Z - huAxis.K * height / 2 + hvAxis.K * width / 2));
                    points.Add(new GeoPoint(center.X - huAxis.I * height / 2 - hvAxis.I * width / 2, center.Y - huAxis.J * height / 2 - hvAxis.J * width / 2, center.Z - huAxis.K * height / 2 - hvAxis.K * width / 2));
                }

                //now figure out the new centroid and length
                GeoLine nLine = line.GetNomLine();
                // This runs once at least one plane added its four corners; with no simple plane,
                // the line is left as it is.
                if (points.Count > 1)
                {
                    GeoVector norm = new GeoVector(nLine.I, nLine.J, nLine.K);
                    GeoPoint center = new GeoPoint(nLine.X, nLine.Y, nLine.Z);
                    double max = double.MinValue;
                    double min = double.MaxValue;
                    foreach (GeoPoint point in points)
                    {
                        // Each corner is projected onto the line direction, measured from the
                        // current nominal point, and min and max bound the extent along the line.
                        double dist = norm.Dot(new GeoVector(center, point));
                        if (dist < min)
                            min = dist;
                        if (dist > max)
                            max = dist;
                    }

                    // The length is the spread and the new origin is its midpoint. Example:
                    // distances -3, -1, 5 and 7 give NomLength 10 and midpoint 2, so the origin
                    // moves by 2 times the direction vector while the direction itself is kept.
                    line.NomLength = max - min;
                    double newlen = (max + min) / 2;
                    GeoPoint newcenter = new GeoPoint(center.X + norm.I * newlen, center.Y + norm.J * newlen, center.Z + norm.K * newlen);
                    // Both the nominal origin and the nominal line are set to the new centre so
                    // they agree.
                    line.SetNomOrigin(newcenter);
                    nLine.XYZIJK(newcenter.X, newcenter.Y, newcenter.Z, nLine.I, nLine.J, nLine.K);
                    line.SetNomLine(nLine);
                }
            }
        }

        /// <summary>
        /// Determines if a feature is required by the assembly and measurement rules that have been provided.
        /// </summary>
        /// <param name="measurement">Measurment requested.</param>
        /// <param name="assembly">The associated assembly rules.</param>
        /// <param name="part">Part the feature is within.</param>
        /// <param name="feature">Feature requested.</param>
        /// <param name="isChecked">List of features isChecked already.</param>
        /// <param name="checkanswers">Answers of whether the featured is checked.</param>
        /// <param name="patternSubCheck">If true, will examine pattern subfeatures for datums</param>
        /// <returns>Results whether or not the feature is required in the evaluation.</returns>
        private bool IsFeatureRequired(TaMeasurement measurement, TaAssembly assembly, TaPart part, GdtFeature feature, GdtFeatureCollection isChecked, List<bool> checkanswers, bool patternSubCheck)
        {
            bool isRequired = false;
            // Answers are memoised in isChecked and checkanswers, two parallel lists shared by the
            // whole recursion of one top-level call, and a feature seen before returns its stored
            // answer.
            if (isChecked.Contains(feature))
            {
                return checkanswers[isChecked.IndexOf(feature)];
            }
            // The feature is recorded as not required before any check, so a cycle that reaches it
            // again while it is still being evaluated gets false instead of recursing without end;
            // the real answer replaces this at the end.
            isChecked.Add(feature);
            checkanswers.Add(isRequired);
            // Direct reasons come first: the measurement uses the feature, or an assembly method
            // at any depth contains it.
            isRequired = measurement.ContainsFeature(feature);
            if (!isRequired)
            {
                isRequired = InAssemblyMethod(assembly.AssemblyParts, feature);
            }
            GdtObjectCollection annotations = feature.GetAppliedAnnotations();
            if (!isRequired)
            {
                // Annotation reasons: any datum makes the feature required, while a
                // distance-between, angle-between or tangency does so only when this feature is
                // its origin. The loop stops at the first annotation that gives true.
                for (int i = 0; !isRequired && i < annotations.Count; i++)
                {
                    if (annotations[i] is GdtDatum)
                    {
                        isRequired = true;
                    }
                    else if (annotations[i] is GdtDistanceBetween)
                    {
                        isRequired = (annotations[i] as GdtDistanceBetween).OriginFeature == feature;
                    }
                    else if (annotations[i] is GdtAngleBetween)
                    {
                        isRequired = (annotations[i] as GdtAngleBetween).OriginFeature == feature;
                    }
                    else if (annotations[i] is GdtTangency)
                    {
                        isRequired = (annotations[i] as GdtTangency).OriginFeature == feature;
                    }
                }
            }
            if (!isRequired)
            {
                // Composite features that carry annotations are required when one of their
                // constituents is. A pattern checks its subfeatures with patternSubCheck set,
                // which lets a compound hole inside a pattern be examined even with no annotations
                // of its own.
                if(feature is GdtPattern)
                {
                    if (feature.GetAppliedAnnotations().Count > 0)
                    {
                        GdtAppliedFeatureCollection subFeatures = (feature as GdtPattern).GetSubFeatures();
                        for (int i = 0; !isRequired && i < subFeatures.Count; i++)
                        {
                            GdtFeature subf = subFeatures[i].Feature;
                            isRequired = IsFeatureRequired(measurement, assembly, part, subf, isChecked, checkanswers, true);
                        }
                    }
                }
                else if (feature is GdtCompoundHole && (annotations.Count > 0 || patternSubCheck))
                {
                    // Compound hole: required as soon as any subfeature is, using the same
                    // header-driven loop that stops at the first true.
                    GdtAppliedFeatureCollection subfeatures = (feature as GdtCompoundHole).GetSubFeatures();
                    for (int i = 0; !isRequired && i < subfeatures.Count; isRequired = IsFeatureRequired(measurement, assembly, part, subfeatures[i].Feature, isChecked, checkanswers, false), i++);
                }
                else if (feature is GdtCompoundWidth && annotations.Count > 0)
                {
                    GdtCompoundWidth currentFeature = feature as GdtCompoundWidth;
                    // Width and wedge: either defining plane makes the feature required. Plane 2
                    // is skipped once plane 1 answers true, and a null plane is skipped.
                    GdtFeature planeFeature = currentFeature.GetPlaneFeature1();

                    if (planeFeature != null)
                    {
                        isRequired = IsFeatureRequired(measurement, assembly, part, planeFeature, isChecked, checkanswers, false);
                    }

                    planeFeature = currentFeature.GetPlaneFeature2();

                    if (!isRequired && planeFeature != null)
                    {
                        isRequired = IsFeatureRequired(measurement, assembly, part, planeFeature, isChecked, checkanswers, false);
                    }
                }
                else if (feature is GdtCompoundWedge && annotations.Count > 0)
                {
                    GdtCompoundWedge currentFeature = feature as GdtCompoundWedge;
                    GdtFeature planeFeature = currentFeature.GetPlaneFeature1();

                    if (planeFeature != null)
                    {
                        isRequired = IsFeatureRequired(measurement, assembly, part, planeFeature, isChecked, checkanswers, false);
                    }

                    planeFeature = currentFeature.GetPlaneFeature2();

                    if (!isRequired && planeFeature != null)
                    {
                        isRequired = IsFeatureRequired(measurement, assembly, part, planeFeature, isChecked, checkanswers, false);
                    }
                }
                else if (feature is GdtCompoundNotch && annotations.Count > 0)
                {
                    // Notch: its two planes and then its closed end, each checked only while the
                    // answer is still false.
                    GdtCompoundNotch notch = feature as GdtCompoundNotch;
                    GdtPlane planeFeature = notch.GetPlaneFeature1();

                    if (planeFeature != null)
                    {
                        isRequired = IsFeatureRequired(measurement, assembly, part, planeFeature, isChecked, checkanswers, false);
                    }

                    planeFeature = notch.GetPlaneFeature2();

                    if (!isRequired && planeFeature != null)
                    {
                        isRequired = IsFeatureRequired(measurement, assembly, part, planeFeature, isChecked, checkanswers, false);
                    }

                    GdtFeature endFeature = notch.GetClosedEndFeature() as GdtFeature;

                    if (!isRequired && endFeature != null)
                    {
                        isRequired = IsFeatureRequired(measurement, assembly, part, endFeature, isChecked, checkanswers, false);
                    }
                }
                else if (feature is GdtCompoundClosedSlot3D && annotations.Count > 0)
                {
                    // Three-dimensional closed slot: two planes, then both end features, in that
                    // order.
                    GdtCompoundClosedSlot3D currentFeature = feature as GdtCompoundClosedSlot3D;
                    GdtPlane planeFeature = currentFeature.GetPlaneFeature1();

                    if (planeFeature != null)
                    {
                        isRequired = IsFeatureRequired(measurement, assembly, part, planeFeature, isChecked, checkanswers, false);
                    }

                    planeFeature = currentFeature.GetPlaneFeature2();

                    if (!isRequired && planeFeature != null)
                    {
                        isRequired = IsFeatureRequired(measurement, assembly, part, planeFeature, isChecked, checkanswers, false);
                    }

                    GdtFeature endFeature = currentFeature.GetEndFeature1() as GdtFeature;

                    if (!isRequired && endFeature != null)
                    {
                        isRequired = IsFeatureRequired(measurement, assembly, part, endFeature, isChecked, checkanswers, false);
                    }

                    endFeature = currentFeature.GetEndFeature2() as GdtFeature;

                    if (!isRequired && endFeature != null)
                    {
                        isRequired = IsFeatureRequired(measurement, assembly, part, endFeature, isChecked, checkanswers, false);
                    }
                }
                else if (feature is GdtIntersectLine && annotations.Count > 0)
                {
                    GdtIntersectLine line = feature as GdtIntersectLine;

                    // Intersection line, plane and point: required when either of their two
                    // defining features is.
                    GdtFeature tempfeature = line.GetPlaneFeature1().Feature;

                    if (tempfeature != null)
                    {
                        isRequired = IsFeatureRequired(measurement, assembly, part, tempfeature, isChecked, checkanswers, false);
                    }
                    tempfeature = line.GetPlaneFeature2().Feature;

                    if (!isRequired && tempfeature != null)
                    {
                        isRequired = IsFeatureRequired(measurement, assembly, part, tempfeature, isChecked, checkanswers, false);
                    }
                }
                else if (feature is GdtIntersectPlane && annotations.Count > 0)
                {
                    GdtIntersectPlane plane = feature as GdtIntersectPlane;
                    GdtFeature tempfeature = plane.GetFeature1().Feature;

                    if (tempfeature != null)
                    {
                        isRequired = IsFeatureRequired(measurement, assembly, part, tempfeature, isChecked, checkanswers, false);
                    }
                    tempfeature = plane.GetFeature2().Feature;

                    if (!isRequired && tempfeature != null)
                    {
                        isRequired = IsFeatureRequired(measurement, assembly, part, tempfeature, isChecked, checkanswers, false);
                    }
                }
                else if (feature is GdtIntersectPoint && annotations.Count > 0)
                {
                    GdtIntersectPoint point = feature as GdtIntersectPoint;
                    GdtFeature tempfeature = point.GetFeature1().Feature;

                    if (tempfeature != null)
                    {
                        isRequired = IsFeatureRequired(measurement, assembly, part, tempfeature, isChecked, checkanswers, false);
                    }
                    tempfeature = point.GetFeature2().Feature;

                    if (!isRequired && tempfeature != null)
                    {
                        isRequired = IsFeatureRequired(measurement, assembly, part, tempfeature, isChecked, checkanswers, false);
                    }
                }
                else if (feature is GdtBestfitPlane && annotations.Count > 0)
                {
                    GdtBestfitPlane plane = feature as GdtBestfitPlane;
                    // Best-fit plane: the first required non-null subfeature ends the search.
                    foreach (GdtAppliedFeature appliedFeature in plane.GetSubFeatures())
                    {
                        GdtFeature subFeature = appliedFeature.Feature;
                        if (subFeature != null)
                        {
                            isRequired = IsFeatureRequired(measurement, assembly, part, subFeature, isChecked, checkanswers, false);
                            if (isRequired)
                            {
                                break;
                            }
                        }
                    }
                }

                if (!isRequired)
                {
                    // Then features built on this one: the feature is required when any feature
                    // that applies it is required, walking from the last. Intersection and
                    // best-fit features are always checked, other features only when they are not
                    // patterns.
                    GdtObjectCollection subfeats = new GdtObjectCollection();
                    subfeats = feature.GetAppliedFeatures();
                    for (int i = subfeats.Count - 1; !isRequired && i >= 0; i--)
                    {
                        if (subfeats[i] is GdtIntersectLine || subfeats[i] is GdtIntersectPoint || subfeats[i] is GdtIntersectPlane || subfeats[i] is GdtBestfitPlane)
                        {
                            GdtFeature subf = subfeats[i] as GdtFeature;
                            isRequired = IsFeatureRequired(measurement, assembly, part, subf, isChecked, checkanswers, false);
                        }
                        else if (subfeats[i] is GdtFeature && !(subfeats[i] is GdtPattern))
                        {
                            GdtFeature subf = subfeats[i] as GdtFeature;
                            isRequired = IsFeatureRequired(measurement, assembly, part, subf, isChecked, checkanswers, false);
                        }
                    }
                }
            }
            if (!isRequired)
            {
                // Last rule: the feature is required if it is the open-side reference of a
                // required notch that carries a length annotation. Every notch in the part is
                // evaluated for this, and those answers go into the same memo.
                for (int i = 0; !isRequired && i < part.Part.Features.Count; i++)
                {
                    if (part.Part.Features[i] is GdtCompoundNotch)
                    {
                        if(IsFeatureRequired(measurement, assembly, part, part.Part.Features[i], isChecked, checkanswers, false))
                        {
                            GdtCompoundNotch notch = part.Part.Features[i] as GdtCompoundNotch;
                            GdtFeature openreference = notch.GetOpenSideReferenceFeature();
                            if(openreference != null && openreference.Equals(feature))
                            {
                                GdtObjectCollection appliedAnnotations = (notch as GdtFeature).GetAppliedAnnotations();
                                for(int j = 0; j < appliedAnnotations.Count; j++)
                                {
                                    if(appliedAnnotations[j] is GdtLength)
                                    {
                                        isRequired = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The placeholder false stored on entry is replaced with the final answer.
            checkanswers[isChecked.IndexOf(feature)] = isRequired;
            return isRequired;
        }

        /// <summary>
        /// Does the current <see cref="GdtFeature"/> have an associated best fit?
        /// </summary>
        /// <param name="parts">Parts to check for an <see cref="TaAssemblyMethod"/> for the <see cref="GdtFeature"/>.</param>
        /// <param name="feature"><see cref="GdtFeature"/> to check for.</param>
        /// <returns>Indicates if the <see cref="GdtFeature"/> has an <see cref="TaAssemblyMethod"/>.</returns>
        private bool InAssemblyMethod(TaAssemblyObjectCollection parts, GdtFeature feature)
        {
            bool inAssemblyMethod = false;
            // Searches the given parts and, recursively, the subparts of subassemblies; the first
            // method that contains the feature ends the search with true.
            for (int i = 0; !inAssemblyMethod && parts.Count > i; i++)
            {
                if (parts[i].AssemblyMethod != null)
                {
                    inAssemblyMethod = parts[i].AssemblyMethod.ContainsFeature(feature);
                }
                if (!inAssemblyMethod && parts[i] is TaSubAssembly)
                {
                    TaSubAssembly subAssembly = parts[i] as TaSubAssembly;
                    inAssemblyMethod = InAssemblyMethod(subAssembly.SubParts, feature);
                }
            }
            return inAssemblyMethod;
        }

        /// <summary>
        /// Method will detect if all features that define a chain are actually connected or appear to be connected.
        /// </summary>
        /// <param name="partfromchain">List of features that define the chain on the from side.</param>
        /// <param name="parttochain">List of features that define the chain on the to side.</param>
        /// <returns>True if the two chains appear to be connected, false otherwise.</returns>
        private bool ChainsConnected(GdtFeatureCollection partfromchain, GdtFeatureCollection parttochain)
        {
            bool foundAMatch = false;
            // An empty chain on either side counts as connected, so such pairs are never reported;
            // this also keeps the [0] lookups below away from empty collections.
            if (partfromchain.Count == 0 || parttochain.Count == 0)
            {
                foundAMatch = true;
            }
            // A feature shared by both chains means connected; the |= update stops the loop at the
            // first shared one.
            for (int i = 0; !foundAMatch && i < partfromchain.Count; foundAMatch |= parttochain.Contains(partfromchain[i]), i++) ;
            if (!foundAMatch)
            {
                // Otherwise only the first feature of each chain is compared, by type and normal.
                // If either attribute query fails or yields a null normal, the chains count as not
                // connected.
                GdtFeatureAttributes queryFromType = new GdtFeatureAttributes();
                if (queryFromType.SetAttributes(partfromchain[0]))
                {
                    if (queryFromType.Normal != null)
                    {
                        GeoUnitVector fromNormal = queryFromType.Normal.Clone() as GeoUnitVector;
                        GdtFeatureAttributes.GdtFeatureType fromType = queryFromType.Type;
                        
                        GdtFeatureAttributes queryToType = new GdtFeatureAttributes();
                        if (queryToType.SetAttributes(parttochain[0]))
                        {
                            if (queryToType.Normal != null)
                            {
                                GeoUnitVector toNormal = queryToType.Normal.Clone() as GeoUnitVector;
                                GdtFeatureAttributes.GdtFeatureType toType = queryToType.Type;
                                // Only one-dimensional and two-dimensional types are compared; any
                                // other type on either side leaves the chains not connected.
                                switch (fromType)
                                {
                                    case GdtFeatureAttributes.GdtFeatureType.OneDimensional:
                                        switch (toType)
                                        {
                                            case GdtFeatureAttributes.GdtFeatureType.OneDimensional:
                                                {
                                                    // For two features of the same type, an absolute dot
                                                    // product below the threshold (normals close to
                                                    // perpendicular) means connected. Example: (0,0,1)
                                                    // against (1,0,0) gives 0, so they connect.
                                                    if (System.Math.Abs(fromNormal.Dot(toNormal)) < .01519224698779198)
                                                    {
                                                        foundAMatch = true;
                                                    }
                                                }
                                                break;
                                            case GdtFeatureAttributes.GdtFeatureType.TwoDimensional:
                                                {
                                                    // Mixed types connect when the absolute dot product
                                                    // exceeds the threshold, so the normals are nearly
                                                    // parallel or nearly opposite. Example: (0,0,1)
                                                    // against (0,0,-1) gives 1 after Abs, so they
                                                    // connect.
                                                    if (System.Math.Abs(fromNormal.Dot(toNormal)) > .984807753012208)
                                                    {
                                                        foundAMatch = true;
                                                    }
                                                }
                                                break;
                                        }
                                        break;
                                    case GdtFeatureAttributes.GdtFeatureType.TwoDimensional:
                                        switch (toType)
                                        {
                                            case GdtFeatureAttributes.GdtFeatureType.TwoDimensional:
                                                {
                                                    // Same rule as the one-dimensional pair: nearly
                                                    // perpendicular normals connect two-dimensional
                                                    // features.
                                                    if (System.Math.Abs(fromNormal.Dot(toNormal)) < .01519224698779198)
                                                    {
                                                        foundAMatch = true;
                                                    }
                                                }
                                                break;
                                            case GdtFeatureAttributes.GdtFeatureType.OneDimensional:
                                                {
                                                    // Mirror of the mixed case above, with the types
                                                    // swapped.
                                                    if (System.Math.Abs(fromNormal.Dot(toNormal)) > .984807753012208)
                                                    {
                                                        foundAMatch = true;
                                                    }
                                                }
                                                break;
                                        }
                                        break;
                                }
                            }

                        }
                    }
                }

            }
            return foundAMatch;
        }
    }
}
