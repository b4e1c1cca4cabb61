/*
 * Holds the per-feature state of an assembly min/max tolerance analysis: the size and length
 * ranges with their dimensions, the nominal shift, movement, transforms, the feature chain and the
 * contributing annotations. A typed list of these features sits alongside it. CheckBothDirections
 * works out from the assembly and the feature's applied GD&T objects whether a feature needs the
 * two-direction test, and keeps that answer. Setting Feature clears the kept answer. Clone copies
 * the fields shallowly, so most referenced objects stay shared between copies.
 */
#define SW2010

using PrizMetrik.Geometry;
using PrizMetrik.GdtAnalysis;
using PrizMetrik.GdtAnalysisSupport;

#region

using System;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.InteropServices;

#endregion

namespace SolidWorks.ToleranceAnalysisMinMax
{
    [Guid("307275F9-975D-491C-A5FB-64E3F1A8AA67")]
    public class TaAssemblyFeature : ICloneable
    {
        #region FIELDS

        /// <summary>
        /// The GD&amp;T feature this entry wraps; CheckBothDirections computes nothing while it is
        /// null.
        /// </summary>
        private GdtFeature _feature = null;
        private TaAssemblyMethod _assemblyMethod;
        private double _movementDistance;
        /// <summary>
        /// Every numeric field except _movementDistance, _evaluatedSize and _evaluatedSizeLength
        /// starts at 0.0 explicitly; those three get the default 0.0 anyway.
        /// </summary>
        private double _nominalShift = 0.0;
        private double _minimumSize = 0.0;
        private double _maximumSize = 0.0;
        private double _nominalSize = 0.0;
        private GdtAnnotation _sizeDimension = null;
        private bool _canChange = true;
        private bool _nominalShiftMotionAccountedFor = false;
        /// <summary>
        /// The "Length" fields mirror the size fields above for a second dimension: min, max,
        /// nominal, the driving annotation, and whether it may change.
        /// </summary>
        private double _minimumSizeLength = 0.0;
        private double _maximumSizeLength = 0.0;
        private double _nominalSizeLength = 0.0;
        private GdtAnnotation _sizeDimensionLength = null;
        private bool _canChangeLength = true;
        private GeoVector _movement = null;
        private GeoTransform _originTransform = null;
        /// <summary>
        /// Feature chain and reference count are internal, so only code in this assembly reads or
        /// writes them.
        /// </summary>
        private GdtFeatureCollection _chain = null;
        private int _chainReferences = 0;
        private double _evaluatedSize;
        private double _evaluatedSizeLength;
        /// <summary>
        /// Created once with the object and exposed only through a getter, so callers fill it in
        /// place rather than replacing it.
        /// </summary>
        private GdtAnnotationCollection _contributingAnnotations = new GdtAnnotationCollection();
        private bool _canHaveOrientation = false;
        private GeoTransform _featureTransform = null;
        /// <summary>
        /// Cache pair for CheckBothDirections: the answer is only meaningful once
        /// _checkTwoSizeKnown is true.
        /// </summary>
        private bool _checkTwoSizeAnswer = false;
        private bool _checkTwoSizeKnown = false;

        #endregion

        #region CODE ADDED BY SYSTEM GENERATED CODE

        public TaAssemblyFeature()
        {

        }

        public GdtFeature Feature
        {

            get
            {

                return this._feature;

            }

            set
            {

                // The cached two-direction answer depends on the feature, so assigning any
                // feature, including the same one, forces the next CheckBothDirections call to
                // recompute.
                this._feature = value;
                this._checkTwoSizeKnown = false;
            }

        }

        public TaAssemblyMethod AssemblyMethod
        {

            get
            {

                return this._assemblyMethod;

            }

            set
            {

                this._assemblyMethod = value;

            }

        }

        public double MovementDistance
        {

            get
            {

                return this._movementDistance;

            }

            set
            {

                this._movementDistance = value;
            }

        }

        public double NominalShift
        {

            get
            {

                return this._nominalShift;

            }

            set
            {

                this._nominalShift = value;
            }

        }

        public double MinimumSize
        {

            get
            {

                return this._minimumSize;

            }

            set
            {

                this._minimumSize = value;
            }

        }

        public double MaximumSize
        {

            get
            {

                return this._maximumSize;

            }

            set
            {

                this._maximumSize = value;
            }

        }

        public GdtAnnotation SizeDimension
        {

            get
            {

                return this._sizeDimension;

            }

            set
            {

                this._sizeDimension = value;

            }

        }

        public bool CanChangeSize
        {

            get
            {

                return this._canChange;

            }

            set
            {

                this._canChange = value;

            }

        }

        public bool NominalShiftMotionAccountedFor
        {

            get
            {

                return this._nominalShiftMotionAccountedFor;

            }

            set
            {

                this._nominalShiftMotionAccountedFor = value;

            }

        }

        public double MinimumSizeLength
        {

            get
            {

                return this._minimumSizeLength;

            }

            set
            {

                this._minimumSizeLength = value;
            }

        }
        public double MaximumSizeLength
        {

            get
            {

                return this._maximumSizeLength;

            }

            set
            {

                this._maximumSizeLength = value;
            }

        }

        public GdtAnnotation SizeDimensionLength
        {

            get
            {

                return this._sizeDimensionLength;

            }

            set
            {

                this._sizeDimensionLength = value;

            }

        }

        public bool CanChangeSizeLength
        {

            get
            {

                return this._canChangeLength;

            }

            set
            {

                this._canChangeLength = value;

            }

        }
        public GeoVector Movement
        {

            get
            {

                return this._movement;

            }

            set
            {

                this._movement = value;

            }

        }

        public GeoTransform OriginTransform
        {

            get
            {

                return this._originTransform;

            }

            set
            {

                this._originTransform = value;

            }

        }

        internal GdtFeatureCollection FeatureChain
        {

            get
            {

                return this._chain;

            }

            set
            {

                this._chain = value;

            }

        }

        internal int ChainReferences
        {

            get
            {

                return this._chainReferences;

            }

            set
            {

                this._chainReferences = value;

            }

        }

        public double EvaluatedSize
        {

            get
            {

                return this._evaluatedSize;

            }

            set
            {

                this._evaluatedSize = value;

            }

        }

        public double EvaluatedSizeLength
        {

            get
            {

                return this._evaluatedSizeLength;

            }

            set
            {

                this._evaluatedSizeLength = value;

            }

        }

        /// <summary>
        /// No setter, so every caller adds to and reads the same collection instance owned by this
        /// object.
        /// </summary>
        public GdtAnnotationCollection ContributingAnnotations
        {

            get
            {

                return this._contributingAnnotations;

            }

        }

        public double NominalSize
        {

            get
            {

                return this._nominalSize;

            }

            set
            {

                this._nominalSize = value;

            }

        }

        public double NominalSizeLength
        {

            get
            {

                return this._nominalSizeLength;

            }

            set
            {

                this._nominalSizeLength = value;

            }

        }

        public bool CanHaveOrientation
        {

            get
            {

                return this._canHaveOrientation;

            }

            set
            {

                this._canHaveOrientation = value;

            }

        }

        public GeoTransform FeatureTransform
        {

            get
            {

                return this._featureTransform;

            }

            set
            {

                this._featureTransform = value;

            }

        }

        /// <summary>
        /// Shallow copy: the feature, annotations, movement, transforms and chain are reference
        /// types (they are initialised to null), so the clone shares those objects with the source.
        /// The two-direction cache fields are not copied, so the clone starts unknown and
        /// recomputes on its first CheckBothDirections call.
        /// </summary>
        public object Clone()
        {

            TaAssemblyFeature myTaAssemblyFeature = new TaAssemblyFeature();

            myTaAssemblyFeature._feature = this._feature;

            myTaAssemblyFeature._assemblyMethod = this._assemblyMethod;

            myTaAssemblyFeature._movementDistance = this._movementDistance;

            myTaAssemblyFeature._nominalShift = this._nominalShift;

            myTaAssemblyFeature._minimumSize = this._minimumSize;

            myTaAssemblyFeature._maximumSize = this._maximumSize;

            myTaAssemblyFeature._nominalSize = this._nominalSize;

            myTaAssemblyFeature._sizeDimension = this._sizeDimension;

            myTaAssemblyFeature._canChange = this._canChange;

            myTaAssemblyFeature._nominalShiftMotionAccountedFor = this._nominalShiftMotionAccountedFor;

            myTaAssemblyFeature._minimumSizeLength = this._minimumSizeLength;

            myTaAssemblyFeature._maximumSizeLength = this._maximumSizeLength;

            myTaAssemblyFeature._nominalSizeLength = this._nominalSizeLength;

            myTaAssemblyFeature._sizeDimensionLength = this._sizeDimensionLength;

            myTaAssemblyFeature._canChangeLength = this._canChangeLength;

            myTaAssemblyFeature._movement = this._movement;

            myTaAssemblyFeature._originTransform = this._originTransform;

            myTaAssemblyFeature._chain = this._chain;

            myTaAssemblyFeature._chainReferences = this._chainReferences;

            myTaAssemblyFeature._evaluatedSize = this._evaluatedSize;

            myTaAssemblyFeature._evaluatedSizeLength = this._evaluatedSizeLength;

            myTaAssemblyFeature._canHaveOrientation = this._canHaveOrientation;

            myTaAssemblyFeature._featureTransform = this._featureTransform;

            // Gives the clone its own collection holding the same annotation objects, so adding or
            // removing on one copy does not change the other.
            for (int i = 0; i < this._contributingAnnotations.Count; i++)
            {
                myTaAssemblyFeature._contributingAnnotations.Add(this._contributingAnnotations[i]);
            }

            return myTaAssemblyFeature;

        }

        #endregion

        /// <summary>
        /// Returns true when any of four tests holds, checked in order until one succeeds: the
        /// assembly contains an intersect-line feature; a datum applied to the feature has
        /// annotations applied to it; an applied feature is a best-fit plane or an intersect
        /// circle, line or point; or, with the enhancements flag on, the feature is one of several
        /// primary, secondary or tertiary features of a source or target in its assembly methods.
        /// The result is cached; later calls ignore assy until Feature is set again.
        /// </summary>
        public bool CheckBothDirections(TaAssembly assy)
        {
            // With a null feature nothing is computed or marked known, so the current cached value
            // (false unless computed earlier) is returned and a later call with a feature set will
            // still evaluate.
            if (this._checkTwoSizeKnown == false && this._feature != null)
            {
                // Assembly-wide test first: if it is true, every per-feature test below is
                // skipped.
                this._checkTwoSizeAnswer = assy.ContainsFeatureType(typeof(GdtIntersectLine));
                if (this._checkTwoSizeAnswer == false)
                {
                    foreach (GdtObject myGdt in this._feature.GetAppliedAnnotations())
                    {
                        if (myGdt is GdtDatum)
                        {
                            // Only datums that themselves carry applied annotations count; a datum
                            // with an empty list does not.
                            if (((myGdt as GdtDatum) as GdtAnnotation).GetAppliedAnnotations().Count > 0)
                            {
                                this._checkTwoSizeAnswer = true;
                                break;
                            }
                        }
                    }
                }
                if (this._checkTwoSizeAnswer == false)
                {
                    foreach (GdtObject myGdt in this._feature.GetAppliedFeatures())
                    {
                        // Any one of these four applied feature types is enough, and break stops
                        // the scan at the first match.
                        if (myGdt is GdtBestfitPlane ||
                            myGdt is GdtIntersectCircle ||
                            myGdt is GdtIntersectLine ||
                            myGdt is GdtIntersectPoint)
                        {
                            this._checkTwoSizeAnswer = true;
                            break;
                        }
                    }
                }
                // The method-group test runs only when the static enhancements switch is on;
                // otherwise a false from the earlier tests is final.
                if (this._checkTwoSizeAnswer == false && TaCreateActuals.SW2010Enhancements)
                {
                    List<TaAssemblyMethod> myMethods = new List<TaAssemblyMethod>();
                    // The call fills myMethods in place; an empty list leaves the answer false.
                    assy.AssemblyMethodsForFeature(this._feature, myMethods);
                    for (int index = 0; index < myMethods.Count; index++)
                    {
                        TaAssemblyMethod myMethod = myMethods[index];
                        TaAssemblyPartFeatures mySource = myMethod.Source;
                        TaAssemblyPartFeatures myTarget = myMethod.Target;
                        // Groups of one feature are skipped even when that feature is this one;
                        // e.g. a source with two primary features where the second matches sets
                        // true, but a source with a single matching primary does not.
                        if (mySource.PrimaryFeatures.Count > 1)
                        {
                            for (int i = 0; i < mySource.PrimaryFeatures.Count; i++)
                            {
                                // Match is by Equals on the wrapped GdtFeature; break leaves only
                                // this inner loop, and the following "== false" guards skip the
                                // remaining groups.
                                if (this._feature.Equals(mySource.PrimaryFeatures[i].Feature))
                                {
                                    this._checkTwoSizeAnswer = true;
                                    break;
                                }
                            }
                        }
                        if (this._checkTwoSizeAnswer == false && mySource.SecondaryFeatures.Count > 1)
                        {
                            for (int i = 0; i < mySource.SecondaryFeatures.Count; i++)
                            {
                                if (this._feature.Equals(mySource.SecondaryFeatures[i].Feature))
                                {
                                    this._checkTwoSizeAnswer = true;
                                    break;
                                }
                            }
                        }
                        if (this._checkTwoSizeAnswer == false && mySource.TertiaryFeatures.Count > 1)
                        {
                            for (int i = 0; i < mySource.TertiaryFeatures.Count; i++)
                            {
                                if (this._feature.Equals(mySource.TertiaryFeatures[i].Feature))
                                {
                                    this._checkTwoSizeAnswer = true;
                                    break;
                                }
                            }
                        }
                        if (this._checkTwoSizeAnswer == false && myTarget.PrimaryFeatures.Count > 1)
                        {
                            for (int i = 0; i < myTarget.PrimaryFeatures.Count; i++)
                            {
                                if (this._feature.Equals(myTarget.PrimaryFeatures[i].Feature))
                                {
                                    this._checkTwoSizeAnswer = true;
                                    break;
                                }
                            }
                        }
                        if (this._checkTwoSizeAnswer == false && myTarget.SecondaryFeatures.Count > 1)
                        {
                            for (int i = 0; i < myTarget.SecondaryFeatures.Count; i++)
                            {
                                if (this._feature.Equals(myTarget.SecondaryFeatures[i].Feature))
                                {
                                    this._checkTwoSizeAnswer = true;
                                    break;
                                }
                            }
                        }
                        if (this._checkTwoSizeAnswer == false && myTarget.TertiaryFeatures.Count > 1)
                        {
                            for (int i = 0; i < myTarget.TertiaryFeatures.Count; i++)
                            {
                                if (this._feature.Equals(myTarget.TertiaryFeatures[i].Feature))
                                {
                                    this._checkTwoSizeAnswer = true;
                                    break;
                                }
                            }
                        }
                    }
                }
                // Marked known even when the answer is false, so later changes to the assembly or
                // annotations are not picked up until Feature is reassigned.
                this._checkTwoSizeKnown = true;
            }
            return this._checkTwoSizeAnswer;
        }

    }

    /// <summary>
    /// Typed wrapper over CollectionBase that stores TaAssemblyFeature items and casts them back on
    /// read.
    /// </summary>
    [Guid("411F2D95-3EED-488A-87CD-0C9CAFD64F6F")]
    public class TaAssemblyFeatureCollection : CollectionBase
    {
        public void Add(TaAssemblyFeature part)
        {

            this.List.Add(part);

        }

        /// <summary>
        /// Removes by position; an index outside 0..Count-1 raises ArgumentOutOfRangeException from
        /// the underlying list.
        /// </summary>
        public void Remove(int index)
        {

            List.RemoveAt(index);

        }

        /// <summary>
        /// Merges this list into myCollection starting at index, overwriting overlapping slots and
        /// growing the target as needed. Example: target holds 4 items, this holds 2, index 3: the
        /// array length is max(2+3, 4) = 5, the target's items fill slots 0..3, this list
        /// overwrites slots 3 and 4, and the target is rebuilt with 5 entries.
        /// </summary>
        public void CopyTo(TaAssemblyFeatureCollection myCollection, int index)
        {

            Array array = System.Array.CreateInstance(typeof(TaAssemblyFeature), Math.Max(Count + index, myCollection.Count));

            for (int i = 0; i < myCollection.Count; i++)
            {

                array.SetValue(myCollection[i], i);

            }

            // Written after the target's items so this list wins wherever the two ranges overlap.
            this.List.CopyTo(array, index);

            // The target is cleared and refilled from the array because a CollectionBase cannot be
            // resized or overwritten through Array.CopyTo directly.
            myCollection.Clear();

            for (int i = 0; i < array.Length; i++)
            {

                myCollection.Add((TaAssemblyFeature)array.GetValue(i));

            }

        }

        /// <summary>
        /// Read-only indexer; replacing an item needs Remove followed by Insert.
        /// </summary>
        public TaAssemblyFeature this[int index]
        {

            get
            {

                return (TaAssemblyFeature)(this.List[index]);

            }

        }

        #region Implementation of CollectionBase.

        public void Insert(int index, TaAssemblyFeature value)
        {

            this.List.Insert(index, value);

        }

        /// <summary>
        /// TaAssemblyFeature does not override Equals, so IndexOf, Contains and Remove match by
        /// reference; a clone is not found in place of its source.
        /// </summary>
        public int IndexOf(TaAssemblyFeature value)
        {

            return this.List.IndexOf(value);

        }

        public bool Contains(TaAssemblyFeature value)
        {

            return this.List.Contains(value);

        }

        /// <summary>
        /// CollectionBase raises ArgumentException when the item is not in the list, so check
        /// Contains first if absence is possible.
        /// </summary>
        public void Remove(TaAssemblyFeature value)
        {

            this.List.Remove(value);

        }

        #endregion

        public TaAssemblyFeatureCollection()
        {

        }

    }

}
