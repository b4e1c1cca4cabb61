/*
 * Builds a position datum reference frame for one tolerance computation from the primary,
 * secondary and tertiary features of an assembly part-feature set. Construct walks the three lists
 * in that order. TangentFeature replaces tangent entries with synthetic contact features,
 * CloneFeature moves features of transformed parts into place, and each result is wrapped in a
 * pooled datum before the three sets go to one GdtPosition. Every field is static, so all
 * instances share one position, one datum pool, one created-feature list and one validity flag.
 * TangentFeature can also fix a sized feature at its minimum or maximum size and update that
 * feature's assembly result entry. ReleaseGdtObject undoes the datum assignments and frees every
 * created feature.
 */
using System;
using System.Collections.Generic;
using PrizMetrik.Geometry;
using PrizMetrik.GdtAnalysis;
using PrizMetrik.GdtAnalysisSupport;

namespace SolidWorks.ToleranceAnalysisMinMax
{
    /// <summary>
    /// Instances hold no state of their own, because every field is static. Constructing a second
    /// instance rebuilds the frame, so Position and Isvalid read through the first instance then
    /// return the newer frame.
    /// </summary>
    class TaComputeTransform
    {
        #region " Constructors "

        /// <summary>
        /// Nominal computation with no direction and no result collection. Every size-fixing block
        /// in TangentFeature needs both, so this path never changes an assembly result entry or an
        /// actual feature size.
        /// </summary>
        public TaComputeTransform(TaAssemblyPartFeatures feats)
        {
            Construct(TaComputeType.Nominal, feats, null, null);
        }

        /// <summary>
        /// Full computation. With both direction and result supplied, TangentFeature can fix
        /// sizable tangent features at a size limit and record shifts on their result entries. The
        /// type argument only steers tangent cylinders whose preferred side conflicts with another
        /// still-resizable tangent cylinder in the same list.
        /// </summary>
        public TaComputeTransform(TaComputeType type, TaAssemblyPartFeatures feats,
            GeoUnitVector direction, TaAssemblyObjectResultCollection result)
        {
            Construct(type,feats, direction, result);
        }

        #endregion

        #region " Public Methods "

        /// <summary>
        /// Rebuilds the shared frame in place. It first frees every feature created by the previous
        /// call, then builds the primary, secondary and tertiary applied-datum sets in that order,
        /// assigns them to _position, and finally may change the tertiary usage. One running
        /// datumIndex draws datums from the _datums pool. With two primary, one secondary and one
        /// tertiary feature, the datums at indexes 0 and 1, then 2, then 3 are used, and the pool
        /// grows only when it is too short.
        /// </summary>
        private void Construct(TaComputeType type, TaAssemblyPartFeatures feats,
            GeoUnitVector direction, TaAssemblyObjectResultCollection result)
        {
            // _isValid starts true on each call and only moves to false during it. A feature
            // missing from its part's collection, or a tangent feature that cannot be built, turns
            // it off for the rest of the call.
            _isValid = true;

            // *** RELEASE EXISTING FEATURES AND DATUMS ***************************
            for (int i = 0; i < _createdFeats.Count; i++)
            {
                ((GdtObject)_createdFeats[i]).ReleaseFeatureReferences();
                // Each feature's references are dropped before the object itself is released.
                // Clearing the list afterwards means clones, flipped planes and tangent lines from
                // the last call are released exactly once here.
                GdtPart.ReleaseGdtObject((GdtObject)_createdFeats[i]);
            }

            _createdFeats.Clear();

            // Each call creates fresh datum-set collections, while the GdtDatum objects placed in
            // them come from the persistent pool.
            GdtAppliedDatumCollection primaryAppDatums = new GdtAppliedDatumCollection();
            GdtAppliedDatumCollection secondaryAppDatums = new GdtAppliedDatumCollection();
            GdtAppliedDatumCollection tertiaryAppDatums = new GdtAppliedDatumCollection();

            // *** Primary Features *******************************************************
            int datumIndex = 0;
            // This flag stays true only while every primary feature seen so far is a
            // GdtCompoundClosedSlot3D. Once it turns false, the if below stops re-testing it.
            bool hasOnlyPlane = true;

            // Unlike the secondary and tertiary loops, this loop does not test _isValid in its
            // condition. It leaves early only through the break taken when a tangent feature
            // cannot be built.
            for (int i = 0; i < feats.PrimaryFeatures.Count; i++)
            {
                GdtDatum currDatum = null;
                // Reuses the pooled datum at datumIndex when the pool is long enough; otherwise it
                // creates a datum and appends it. Because the index only grows, the pool holds at
                // least datumIndex entries after every step.
                if (_datums.Count > datumIndex)
                {
                    currDatum = _datums[datumIndex] as GdtDatum;
                }
                else
                {
                    currDatum = new GdtDatum();
                    _datums.Add(currDatum);
                }
                datumIndex++;

                // fea starts as the part's own feature. It may be replaced by a tangent line or
                // cylinder, by a clone moved into assembly position, or by both, before it is
                // stored in the datum.
                GdtFeature fea = feats.PrimaryFeatures[i].Feature;

                if (hasOnlyPlane)
                    hasOnlyPlane = feats.PrimaryFeatures[i].Feature is GdtCompoundClosedSlot3D;

                // Once _isValid is false it stays false. Otherwise it becomes whether the part's
                // own Features collection contains this feature. The loop carries on either way,
                // so the datum is still built for a missing feature.
                _isValid = !_isValid ? _isValid :
                    feats.PrimaryFeatures[i].Part.Part.Features.Contains(feats.PrimaryFeatures[i].Feature);

                // The default usage stays in place unless a tangent replacement comes back as a
                // GdtLine.
                GdtAppliedDatum.GdtDatumUsage usage = default(GdtAppliedDatum.GdtDatumUsage);

                // Flagged tangent contacts call TangentFeature with fromPlane false, and entries
                // listed in PlaneAsTangentLine call it with fromPlane true. An entry that is both
                // goes through this first branch only.
                if (feats.PrimaryFeatures[i].IsTangent)
                {
                    // The shared _createdFeats list is handed in, so any line or cylinder built
                    // for the contact is released together with the clones on the next Construct
                    // or ReleaseGdtObject.
                    fea = TangentFeature(type, false, feats, feats.PrimaryFeatures, feats.PrimaryFeatures[i], _createdFeats, direction, result);
                    if (fea == null)
                    {
                        // A null result comes from a failed point projection. The frame is marked
                        // invalid and the remaining primary features are skipped. The secondary
                        // and tertiary loops test _isValid, so they add nothing, and the partial
                        // sets are still assigned below.
                        _isValid = false;
                        break;
                    }
                    // A GdtLine replacement marks the datum as tangent-restricted without break. A
                    // GdtCylinder built for a V-block contact, or an untouched feature, keeps the
                    // default usage.
                    if (fea is GdtLine)
                        usage = GdtAppliedDatum.GdtDatumUsage.TangentRestrictedFeatureWithoutBreak;
                }
                else if (feats.PlaneAsTangentLine.Contains(feats.PrimaryFeatures[i]))
                {
                    // Same handling as the tangent branch, but fromPlane true makes TangentFeature
                    // read the contact from the matching PlaneTangentLines entry rather than from
                    // TangentPoint and TangentVector.
                    fea = TangentFeature(type, true, feats, feats.PrimaryFeatures, feats.PrimaryFeatures[i], _createdFeats, direction, result);
                    if (fea == null)
                    {
                        _isValid = false;
                        break;
                    }
                    if (fea is GdtLine)
                        usage = GdtAppliedDatum.GdtDatumUsage.TangentRestrictedFeatureWithoutBreak;
                }


                // if the part is transformed clone the feature and move to the final position
                if (feats.PrimaryFeatures[i].Part.Transform != null)
                    fea = CloneFeature(fea, feats.PrimaryFeatures[i].Part.Transform);

                // The clone step runs after the tangent step. TangentFeature brings its contact
                // into the part's own frame with the inverse part transform, so the line it builds
                // there ends up in assembly position once it is cloned and moved by the same
                // transform.
                currDatum.Feature = fea;

                // Every applied datum is built with no material condition modifier.
                primaryAppDatums.Add(new GdtAppliedDatum(currDatum, GdtMCM.None, usage));
            }

            // When there is more than one primary datum and all of them are compound closed 3D
            // slots, each one is re-marked as a member of one shared first feature set.
            if (primaryAppDatums.Count > 1 & hasOnlyPlane)
            {
                foreach (GdtAppliedDatum appDatum in primaryAppDatums)
                {
                    // The datum and modifier are passed back unchanged, so only the usage differs.
                    appDatum.SetDatumUsage(appDatum.Datum, appDatum.Modifier, GdtAppliedDatum.GdtDatumUsage.SharedFirstFeatureSet);
                }
            }

            // *** Secondary Features *******************************************************
            hasOnlyPlane = true;

            // From here on, the loop also stops as soon as _isValid is false, whether a missing
            // feature or a failed tangent build caused it.
            for (int i = 0; _isValid && i < feats.SecondaryFeatures.Count; i++)
            {
                GdtDatum currDatum = null;
                // datumIndex carries on from where the primary loop ended, so a secondary datum
                // never reuses a pooled GdtDatum already taken by a primary one in this call.
                if (_datums.Count > datumIndex)
                {
                    currDatum = _datums[datumIndex] as GdtDatum;
                }
                else
                {
                    currDatum = new GdtDatum();
                    _datums.Add(currDatum);
                }
                datumIndex++;

                GdtFeature fea = feats.SecondaryFeatures[i].Feature;

                // The flag was reset to true above, so a mixed primary list does not prevent
                // grouping of the secondary slots.
                if (hasOnlyPlane)
                    hasOnlyPlane = feats.SecondaryFeatures[i].Feature is GdtCompoundClosedSlot3D;

                // Same membership test as the primary loop. Because it runs before the loop
                // condition is checked again, a missing secondary feature still gets its datum
                // built before the loop stops.
                _isValid = !_isValid ? _isValid :
                    feats.SecondaryFeatures[i].Part.Part.Features.Contains(feats.SecondaryFeatures[i].Feature);

                GdtAppliedDatum.GdtDatumUsage usage = default(GdtAppliedDatum.GdtDatumUsage);

                if (feats.SecondaryFeatures[i].IsTangent)
                {
                    // Secondary tangent contacts are built against the secondary list, which
                    // TangentFeature searches for competing planes and cylinders.
                    fea = TangentFeature(type, false, feats, feats.SecondaryFeatures, feats.SecondaryFeatures[i], _createdFeats, direction, result);
                    if (fea == null)
                    {
                        _isValid = false;
                        break;
                    }
                    if (fea is GdtLine)
                        usage = GdtAppliedDatum.GdtDatumUsage.TangentRestrictedFeatureWithoutBreak;
                }
                else if (feats.PlaneAsTangentLine.Contains(feats.SecondaryFeatures[i]))
                {
                    // Planes listed as tangent lines pass fromPlane true here as well, with the
                    // same null and usage handling as the primary loop.
                    fea = TangentFeature(type, true, feats, feats.SecondaryFeatures, feats.SecondaryFeatures[i], _createdFeats, direction, result);
                    if (fea == null)
                    {
                        _isValid = false;
                        break;
                    }
                    if (fea is GdtLine)
                        usage = GdtAppliedDatum.GdtDatumUsage.TangentRestrictedFeatureWithoutBreak;
                }

                // if the part is transformed clone the feature and move to the final position
                if (feats.SecondaryFeatures[i].Part.Transform != null)
                    fea = CloneFeature(fea, feats.SecondaryFeatures[i].Part.Transform);

                // Under SecPlaneSameNormal the secondary plane is replaced by a copy whose nominal
                // and actual normals are reversed while its origin stays put. For example, a
                // normal of (0,0,1) becomes (0,0,-1). Features that are not cloneable, or whose
                // clone is not a GdtPlane, pass through unchanged.
                if (feats.SecondaryCondition ==
                    TaAssemblyPartFeatures.eSecondaryCondition.SecPlaneSameNormal)
                {
                    ICloneable cl = fea as ICloneable;
                    if (cl != null)
                    {
                        // The clone is taken from fea after the optional assembly move. When the
                        // part has a transform, the flip therefore applies to the already moved
                        // copy, and both copies end up in _createdFeats.
                        GdtPlane plane = cl.Clone() as GdtPlane;
                        if(plane != null)
                        {
                            GeoPlane actPlane = plane.GetActPlane();
                            // Keeps X, Y and Z, negates I, J and K, and stores the plane back
                            // through SetActPlane. The nominal plane below gets the same
                            // treatment.
                            actPlane.XYZIJK(actPlane.X, actPlane.Y, actPlane.Z, 
                                -actPlane.I ,-actPlane.J  ,-actPlane.K);
                            plane.SetActPlane(actPlane);

                            GeoPlane nomPlane = plane.GetNomPlane();
                            nomPlane.XYZIJK(nomPlane.X, nomPlane.Y, nomPlane.Z, 
                                -nomPlane.I ,-nomPlane.J  ,-nomPlane.K);
                            plane.SetNomPlane(nomPlane);
                            fea = plane;
                            // The flipped copy is tracked in _createdFeats, so it is released with
                            // every other created feature.
                            _createdFeats.Add(plane);
                        }
                    }
                }

                // The datum always ends up holding the last replacement: flipped plane, clone,
                // tangent feature, or the original part feature.
                currDatum.Feature = fea;

                secondaryAppDatums.Add(new GdtAppliedDatum(currDatum, GdtMCM.None, usage));
            }

            // The secondary grouping rule mirrors the primary one: more than one secondary datum,
            // and every one a compound closed 3D slot.
            if (secondaryAppDatums.Count > 1 & hasOnlyPlane)
            {
                foreach (GdtAppliedDatum appDatum in secondaryAppDatums)
                {
                    appDatum.SetDatumUsage(appDatum.Datum, appDatum.Modifier, GdtAppliedDatum.GdtDatumUsage.SharedFirstFeatureSet);
                }
            }

            // *** Tertiary Features *******************************************************
            GeoClosedSlot nominalUnitCSlot = null;
            // The tertiary loop keeps no grouping flag. Instead it remembers a lone compound
            // closed 3D slot for the alignment check that runs after the datums are assigned.
            for (int i = 0; _isValid && i < feats.TertiaryFeatures.Count; i++)
            {
                GdtDatum currDatum = null;
                if (_datums.Count > datumIndex)
                {
                    currDatum = _datums[datumIndex] as GdtDatum;
                }
                else
                {
                    currDatum = new GdtDatum();
                    _datums.Add(currDatum);
                }
                datumIndex++;

                GdtFeature fea = feats.TertiaryFeatures[i].Feature;

                // Membership test for tertiary features. A failure here ends this loop on its next
                // condition check.
                _isValid = !_isValid ? _isValid :
                    feats.TertiaryFeatures[i].Part.Part.Features.Contains(feats.TertiaryFeatures[i].Feature);

                GdtAppliedDatum.GdtDatumUsage usage = default(GdtAppliedDatum.GdtDatumUsage);

                if (feats.TertiaryFeatures[i].IsTangent)
                {
                    // Tertiary tangent contacts use the tertiary list as their competitor list.
                    fea = TangentFeature(type, false, feats, feats.TertiaryFeatures, feats.TertiaryFeatures[i], _createdFeats, direction, result);
                    if (fea == null)
                    {
                        _isValid = false;
                        break;
                    }
                    if (fea is GdtLine)
                        usage = GdtAppliedDatum.GdtDatumUsage.TangentRestrictedFeatureWithoutBreak;
                }
                else if (feats.PlaneAsTangentLine.Contains(feats.TertiaryFeatures[i]))
                {
                    fea = TangentFeature(type, true, feats, feats.TertiaryFeatures, feats.TertiaryFeatures[i], _createdFeats, direction, result);
                    if (fea == null)
                    {
                        _isValid = false;
                        break;
                    }
                    if (fea is GdtLine)
                        usage = GdtAppliedDatum.GdtDatumUsage.TangentRestrictedFeatureWithoutBreak;
                }

                // if the part is transformed clone the feature and move to the final position
                if (feats.TertiaryFeatures[i].Part.Transform != null)
                    fea = CloneFeature(fea, feats.TertiaryFeatures[i].Part.Transform);

                // Same normal flip as the secondary case, selected by TerPlaneSameNormal.
                if (feats.TertiaryCondition ==
                    TaAssemblyPartFeatures.eTertiaryCondition.TerPlaneSameNormal)
                {
                    ICloneable cl = fea as ICloneable;
                    if (cl != null)
                    {
                        GdtPlane plane = cl.Clone() as GdtPlane;
                        if(plane != null)
                        {
                            GeoPlane actPlane = plane.GetActPlane();
                            actPlane.XYZIJK(actPlane.X, actPlane.Y, actPlane.Z, 
                                -actPlane.I ,-actPlane.J  ,-actPlane.K);
                            plane.SetActPlane(actPlane);

                            GeoPlane nomPlane = plane.GetNomPlane();
                            nomPlane.XYZIJK(nomPlane.X, nomPlane.Y, nomPlane.Z, 
                                -nomPlane.I ,-nomPlane.J  ,-nomPlane.K);
                            plane.SetNomPlane(nomPlane);
                            fea = plane;
                            _createdFeats.Add(plane);
                        }
                    }
                }

                // The nominal closed slot is kept only when the tertiary list has exactly one
                // entry and the final fea is a GdtCompoundClosedSlot3D. With two tertiary slots
                // nominalUnitCSlot stays null and the later check never runs.
                if (feats.TertiaryFeatures.Count == 1 &&
                    fea is GdtCompoundClosedSlot3D)
                {
                    nominalUnitCSlot = ((GdtCompoundClosedSlot3D)(fea as GdtCompoundClosedSlot3D)).GetNomClosedSlot();
                }

                currDatum.Feature = fea;
                // Tertiary datums always get the usage chosen above, which is default or
                // tangent-restricted. Only the check below can change it afterwards.
                tertiaryAppDatums.Add(new GdtAppliedDatum(currDatum, GdtMCM.None, usage));
            }

            // *** DATUM ASSIGMENT ****************************************************
            _position.SetPrimaryDatums(primaryAppDatums);
            // All three sets are assigned even when _isValid is false, so Position always reflects
            // what was built, which may be partial or empty.
            _position.SetSecondaryDatums(secondaryAppDatums);
            _position.SetTertiaryDatums(tertiaryAppDatums);

            // The alignment check runs only for a single tertiary compound closed 3D slot.
            if (nominalUnitCSlot != null)
            {
                int primClass = 0;
                bool notused = false;
                // primClass receives the first value reported by GetDatumClassInfo. The second
                // value is not read here.
                _position.GetDatumClassInfo(ref primClass, ref notused);

                // The check continues only when the reported datum class equals 313.
                if (primClass == 313)
                {
                    // VerifyNominalDatums yields a transform whose X, Y and Z are read as a point.
                    // A null transform skips the check.
                    GeoTransform t = _position.VerifyNominalDatums();
                    if (t != null)
                    {
                        GeoPoint axisPoint = new GeoPoint(t.X, t.Y, t.Z);
                        GeoUnitVector axisPrimAx = new GeoUnitVector(1.0, 0.0, 0.0);
                        axisPrimAx.Transform(t);
                        // csPrimAx is the slot's normal and csLongAx its longitude. Their cross
                        // product is the normal of a plane through the slot centre that contains
                        // both directions. For a normal of (0,0,1) and a longitude of (1,0,0), the
                        // cross product is (0,1,0), giving the plane y = slot Y.
                        GeoUnitVector csPrimAx = new GeoUnitVector(nominalUnitCSlot.I, nominalUnitCSlot.J, nominalUnitCSlot.K);
                        GeoUnitVector csLongAx = new GeoUnitVector(nominalUnitCSlot.LongitudeI, nominalUnitCSlot.LongitudeJ, nominalUnitCSlot.LongitudeK);
                        csLongAx = csPrimAx.Cross(csLongAx);
                        GeoPlane csPlane = new GeoPlane();
                        csPlane.XYZIJK(nominalUnitCSlot.X, nominalUnitCSlot.Y, nominalUnitCSlot.Z, csLongAx.I, csLongAx.J, csLongAx.K);
                        // Math.Abs makes the test independent of side. The point from the
                        // transform counts as lying on that plane when it is within 0.0001 of it.
                        double dist = Math.Abs(csPlane.Distance(axisPoint));
                        if (dist < 0.0001)
                        {
                            // Only the first tertiary datum is re-marked SharedFirstFeatureSet,
                            // and the tertiary set is then passed to SetTertiaryDatums a second
                            // time.
                            tertiaryAppDatums[0].SetDatumUsage(tertiaryAppDatums[0].Datum, tertiaryAppDatums[0].Modifier,
                                GdtAppliedDatum.GdtDatumUsage.SharedFirstFeatureSet);
                            _position.SetTertiaryDatums(tertiaryAppDatums);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Returns a copy of feat moved by trf. When feat is not ICloneable, it returns feat
        /// itself, unmoved. Every copy, including copies of a compound hole's bottom and
        /// sub-features, is appended to _createdFeats, so all of them are released by the next
        /// Construct or ReleaseGdtObject.
        /// </summary>
        private GdtFeature CloneFeature(GdtFeature feat, GeoTransform trf)
        {
            GdtFeature outFeat = feat;
            ICloneable cl = feat as ICloneable;
            if (cl != null)
            {
                // for the rest of the cases only the position on the space of the feature
                // has to be moved to a new location
                outFeat = cl.Clone() as GdtFeature;
                // The copy is recorded at once, before its children are cloned.
                _createdFeats.Add(outFeat);

                // special case where the compound holes need the transformation of all
                // their children
                if (outFeat is GdtCompoundHole)
                {
                    // hole reads the children from the source feature, and newHole receives fresh
                    // collections. The source hole is only read.
                    GdtCompoundHole hole = feat as GdtCompoundHole;
                    GdtCompoundHole newHole = outFeat as GdtCompoundHole;

                    GdtAppliedFeatureCollection subFeats = hole.GetSubFeatures();
                    GdtAppliedFeatureCollection newSubFeats = new GdtAppliedFeatureCollection();
                    // A compound hole without a bottom feature keeps whatever bottom its clone
                    // already carries.
                    GdtFeature bottomFeature = hole.GetBottomFeature();
                    if (bottomFeature != null)
                    {
                        // Recursive call: the bottom feature gets its own clone, its own
                        // _createdFeats entry and the same trf applied before it is attached to
                        // newHole.
                        GdtFeature newBot = CloneFeature(bottomFeature, trf);
                        newHole.SetBottomFeature(newBot);
                    }

                    foreach (GdtAppliedFeature fea in subFeats)
                    {
                        // Each sub-feature is cloned and moved the same way, and its ActualNominal
                        // value is carried over into the new GdtAppliedFeature.
                        GdtAppliedFeature actFea = new GdtAppliedFeature(CloneFeature(fea.Feature, trf), fea.ActualNominal);
                        newSubFeats.Add(actFea);
                    }
                    // The rebuilt collection replaces the clone's sub-features, so the clone
                    // refers only to moved copies.
                    newHole.SetSubFeatures(newSubFeats);
                }

                // common behavior for all the features
                TaAssembly.TransformFeature(trf, outFeat);
            }
            // The top-level copy is transformed after its children are replaced. The children were
            // already moved by their own recursive calls. A non-cloneable input comes back
            // untouched.
            return outFeat;
        }

        #endregion

        #region " Public Properties "

        /// <summary>
        /// Returns the shared static position, so every instance sees the frame built by the most
        /// recent Construct.
        /// </summary>
        public GdtPosition Position
        {
            get { return _position; }
        }

        /// <summary>
        /// Reports the outcome of the most recent Construct on any instance. It is false before the
        /// first one.
        /// </summary>
        public Boolean Isvalid
        {
            get { return _isValid; }
        }

        #endregion

        #region " Release Methods "

        /// <summary>
        /// Undoes a Construct. It clears the Feature of every datum in the three sets, sets the
        /// three sets to null, then releases and forgets every created feature. Datums are detached
        /// before the features are released, so no datum keeps a link to a released clone or
        /// tangent line. The _datums pool itself stays for reuse.
        /// </summary>
        public void ReleaseGdtObject()
        {
            GdtAppliedDatumCollection primaryDatums = _position.GetPrimaryDatums();
            GdtAppliedDatumCollection secondaryDatums = _position.GetSecondaryDatums();
            GdtAppliedDatumCollection tertiaryDatums = _position.GetTertiaryDatums();
            for (int i = 0; i < primaryDatums.Count; i++)
            {
                // Datums are pooled objects. Nulling Feature drops their link to a part feature or
                // a created feature, while the GdtDatum stays in _datums for the next Construct.
                primaryDatums[i].Datum.Feature = null;
            }
            for (int j = 0; j < secondaryDatums.Count; j++)
            {
                secondaryDatums[j].Datum.Feature = null;
            }
            for (int k = 0; k < tertiaryDatums.Count; k++)
            {
                tertiaryDatums[k].Datum.Feature = null;
            }
            // The three sets are set to null only after their datums have been detached above.
            _position.SetPrimaryDatums(null);
            _position.SetSecondaryDatums(null);
            _position.SetTertiaryDatums(null);
            for (int l = 0; l < _createdFeats.Count; l++)
            {
                // This is the same release pair used at the start of Construct. The list is
                // cleared afterwards, so a later Construct finds nothing left to release.
                _createdFeats[l].ReleaseFeatureReferences();
                GdtPart.ReleaseGdtObject(_createdFeats[l]);
            }
            _createdFeats.Clear();
        }

        #endregion

        #region " Private methods "

        /// <summary>
        /// Replaces one tangent datum feature with a synthetic feature at the contact. For notches,
        /// slots, widths, wedges, circles, spheres, planes, intersect lines and most cylinders it
        /// builds a GdtLine; for V-block cases it builds a GdtCylinder. It first finds a contact
        /// point and direction, moves them into part coordinates, then branches on the feature
        /// type. Any other type is returned unchanged. Each created feature is added to
        /// createdFeats, and a null return always comes from a failed projection.
        /// </summary>
        internal static GdtFeature TangentFeature(TaComputeType type, Boolean fromPlane,
            TaAssemblyPartFeatures feats, TaAssemblyPartFeatureCollection pstfeats,
            TaAssemblyPartFeature pf, GdtFeatureCollection createdFeats,
            GeoUnitVector direction, TaAssemblyObjectResultCollection result)
        {
            // outFeat starts as the original feature. When no type branch below matches, it is
            // returned as is.
            GdtFeature outFeat = pf.Feature;
            // nomCenter and nomVector hold the contact used for the nominal line. actCenter and
            // actVector are filled only on the PlaneTangentLines paths and otherwise keep their
            // default construction.
            GeoPoint nomCenter = new GeoPoint();
            GeoVector nomVector = new GeoVector();
            GeoPoint actCenter = new GeoPoint();
            GeoVector actVector = new GeoVector();

            // Set only on the TangentPoint path, when pf is listed in TangentVBlock. The cylinder
            // and plane branches read it to build a cylinder instead of a line.
            Boolean hasTangentVBlock = false;     // nos indica si un tangente es un vblock 
                                                // en cuyo caso se tranforma en un cilindro
            if (fromPlane)
            {
                // pf's position in PlaneAsTangentLine selects the matching entry in
                // PlaneTangentLines, so the two lists must stay index-aligned.
                int index = feats.PlaneAsTangentLine.IndexOf(pf);
                // When the matching entry is not a GdtIntersectLine, both centres and both vectors
                // keep their defaults.
                GdtIntersectLine strLine = feats.PlaneTangentLines[index] as GdtIntersectLine;
                if (strLine != null)
                {
                    // The actual line is preferred, with the nominal line as the fallback when the
                    // actual one is invalid. That line feeds nomCenter and nomVector, while
                    // actCenter and actVector always come from the nominal line.
                    GeoLine line = strLine.GetActLine();
                    if (!line.IsValid)
                        line = strLine.GetNomLine();

                    nomCenter.XYZ(line.X, line.Y, line.Z);
                    nomVector.IJK(line.I, line.J, line.K);

                    line = strLine.GetNomLine();
                    actCenter.XYZ(line.X, line.Y, line.Z);
                    actVector.IJK(line.I, line.J, line.K);
                }
            }
            else
            {
                // Without fromPlane, the contact is taken from the part-feature's stored tangent
                // point and vector.
                nomCenter = pf.TangentPoint.Clone() as GeoPoint;
                nomVector = pf.TangentVector.Clone() as GeoVector;

                // V-block membership takes precedence. A pf listed both there and in
                // PlaneAsTangentLine only sets the flag.
                if (feats.TangentVBlock.Contains(pf))
                {
                    hasTangentVBlock = true;
                }
                else if (feats.PlaneAsTangentLine.Contains(pf))
                {
                    int index = feats.PlaneAsTangentLine.IndexOf(pf);
                    // With a cylinder partner, the contact becomes that cylinder's axis. The
                    // actual axis, or the nominal one when the actual is invalid, goes into
                    // nomCenter and nomVector; the nominal axis goes into actCenter and actVector.
                    // fromPlane is then switched on, so later branches use actCenter.
                    if (feats.PlaneTangentLines[index] is GdtSimpleCylinder)
                    {
                        GdtSimpleCylinder cyl = feats.PlaneTangentLines[index] as GdtSimpleCylinder;

                        GeoCylinder nomCyl = cyl.GetActCylinder();
                        if (!nomCyl.IsValid)
                            nomCyl = cyl.GetNomCylinder();

                        nomCenter.XYZ(nomCyl.X, nomCyl.Y, nomCyl.Z);
                        nomVector.IJK(nomCyl.I, nomCyl.J, nomCyl.K);

                        nomCyl = cyl.GetNomCylinder();
                        actCenter.XYZ(nomCyl.X, nomCyl.Y, nomCyl.Z);
                        actVector.IJK(nomCyl.I, nomCyl.J, nomCyl.K);

                        fromPlane = true;
                    }
                    else if (feats.PlaneTangentLines[index] is GdtSimplePlane)
                    {
                        // With a plane partner, pf's own feature is read as a GdtSimpleCylinder.
                        // The stored tangent contact is copied into actCenter and actVector, and
                        // nomCenter becomes the cylinder's actual axis point projected onto the
                        // plane.
                        GdtSimpleCylinder cyl = pf.Feature as GdtSimpleCylinder;
                        GdtSimplePlane plane = feats.PlaneTangentLines[index] as GdtSimplePlane;
                        actCenter.XYZ(nomCenter.X, nomCenter.Y, nomCenter.Z);
                        actVector.IJK(nomVector.I, nomVector.J, nomVector.K);
                        GeoPlane geoPlane = plane.GetActPlane();
                        GeoCylinder geoCyl = cyl.GetActCylinder();
                        GeoUnitVector pNormal = new GeoUnitVector(geoPlane.I, geoPlane.J, geoPlane.K);
                        GeoUnitVector cNormal = new GeoUnitVector(geoCyl.I, geoCyl.J, geoCyl.K);
                        // Crossing the plane normal with the axis and then with the plane normal
                        // again keeps the part of the cylinder axis lying in the plane. For
                        // example, plane normal (0,0,1) and axis (1,0,1) give (0,1,0) and then
                        // (1,0,0).
                        GeoUnitVector nNormal = pNormal.Cross(cNormal).Cross(pNormal);
                        GeoPoint pInt = GeoPoint.Project(new GeoPoint(geoCyl.X, geoCyl.Y, geoCyl.Z), geoPlane);
                        nomCenter.XYZ(pInt.X, pInt.Y, pInt.Z);
                        nomVector.IJK(nNormal.I, nNormal.J, nNormal.K);

                        // This path also switches fromPlane on, so the cylinder and plane branches
                        // use actCenter for the nominal line.
                        fromPlane = true;
                    }
                }
            }

            // The inverse part transform moves all four contact values into the part's own frame,
            // which is the frame the feature geometry below is read in. Construct later moves the
            // built feature forward with the same transform.
            if (pf.Part.Transform != null)
            {
                nomCenter = nomCenter.InverseTransform(pf.Part.Transform);
                nomVector = nomVector.InverseTransform(pf.Part.Transform);
                actCenter = actCenter.InverseTransform(pf.Part.Transform);
                actVector = actVector.InverseTransform(pf.Part.Transform);
            }

            // Notch: the contact is matched to the nearer of the two side planes or, when closer,
            // to the notch end, and a zero-length GdtLine is built there.
            if (outFeat is GdtSimpleNotch)
            {
                GdtSimpleNotch strNotch = outFeat as GdtSimpleNotch;
                // Both the nominal and actual notches are read up front. The actual one may be
                // resized and written back by the sizing blocks below.
                GeoNotch nomNotch = strNotch.GetNomNotch();
                GeoNotch actNotch = strNotch.GetActNotch();
                GeoUnitVector nomNotchBky =
                    new GeoUnitVector(nomNotch.I, nomNotch.J, nomNotch.K);
                GeoUnitVector actNotchBky =
                    new GeoUnitVector(actNotch.I, actNotch.J, actNotch.K);
                GeoUnitVector nomNotchDir =
                    new GeoUnitVector(nomNotch.LongitudeI, nomNotch.LongitudeJ, nomNotch.LongitudeK);
                // The notch normal crossed with the nominal longitude gives the across-width
                // direction. Both the nominal and actual versions use the nominal longitude.
                nomNotchBky = nomNotchBky.Cross(nomNotchDir);
                actNotchBky = actNotchBky.Cross(nomNotchDir);

                GeoPoint nomPoint = new GeoPoint(nomNotch.X, nomNotch.Y, nomNotch.Z);
                GeoPoint actPoint = new GeoPoint(actNotch.X, actNotch.Y, actNotch.Z);
                GeoPlane lowNotchPlane = new GeoPlane();

                // The + side plane sits width/2 along the width direction from the centre, and the
                // − side plane sits width/2 against it. Both share that direction as their normal,
                // so a width of 8 puts each plane 4 from the centre.
                lowNotchPlane.XYZIJK(nomPoint.X + nomNotchBky.I * nomNotch.Width / 2.0,
                    nomPoint.Y + nomNotchBky.J * nomNotch.Width / 2.0,
                    nomPoint.Z + nomNotchBky.K * nomNotch.Width / 2.0,
                    nomNotchBky.I, nomNotchBky.J, nomNotchBky.K);

                // The actual side planes repeat the construction with the actual centre, width
                // direction and width.
                GeoPlane lowActPlane = new GeoPlane();
                lowActPlane.XYZIJK(actPoint.X + actNotchBky.I * actNotch.Width / 2.0,
                    actPoint.Y + actNotchBky.J * actNotch.Width / 2.0,
                    actPoint.Z + actNotchBky.K * actNotch.Width / 2.0,
                    actNotchBky.I, actNotchBky.J, actNotchBky.K);

                GeoPlane upperNotchPlane = new GeoPlane();
                upperNotchPlane.XYZIJK(nomPoint.X - nomNotchBky.I * nomNotch.Width / 2.0,
                    nomPoint.Y - nomNotchBky.J * nomNotch.Width / 2.0,
                    nomPoint.Z - nomNotchBky.K * nomNotch.Width / 2.0,
                    nomNotchBky.I, nomNotchBky.J, nomNotchBky.K);

                GeoPlane upperActPlane = new GeoPlane();
                upperActPlane.XYZIJK(actPoint.X - actNotchBky.I * actNotch.Width / 2.0,
                    actPoint.Y - actNotchBky.J * actNotch.Width / 2.0,
                    actPoint.Z - actNotchBky.K * actNotch.Width / 2.0,
                    actNotchBky.I, actNotchBky.J, actNotchBky.K);
                // Calculo de que lado del notch es mas conveniente
                double lowDist = lowNotchPlane.Distance(nomCenter);
                // The side is chosen from nominal geometry alone, using the contact's distances to
                // the two nominal side planes.
                double upDist = upperNotchPlane.Distance(nomCenter);
                
                // Every notch line gets a nominal length of zero.
                double zeroLength = 0.0;

                // Line directions are the contact vector with its component along the width
                // direction removed, computed as a cross product with the width direction followed
                // by a cross product back. For example, direction (0,0,1) and contact vector
                // (1,0,1) give (1,0,0). The actual direction uses the actual width direction.
                GeoUnitVector lowNotchDir = nomNotchBky.Cross(
                    new GeoUnitVector(nomVector.I, nomVector.J, nomVector.K)).Cross(nomNotchBky);
                GeoUnitVector upNotchDir = actNotchBky.Cross(
                    new GeoUnitVector(nomVector.I, nomVector.J, nomVector.K)).Cross(actNotchBky);

                // A standard notch has a rounded end, modelled as a line at Length/2 − Width/2
                // along the longitude. A length of 30 and a width of 10 put it 10 from the centre.
                if(nomNotch.Type == GeoNotch.GdtNotchType.Standard)
                {
                    GeoLine lowCenterLine = new GeoLine();
                    lowCenterLine.XYZIJK(
                        nomPoint.X + nomNotchDir.I * (nomNotch.Length/2.0 - nomNotch.Width/2.0),
                        nomPoint.Y + nomNotchDir.J * (nomNotch.Length/2.0 - nomNotch.Width/2.0), 
                        nomPoint.Z + nomNotchDir.K * (nomNotch.Length/2.0 - nomNotch.Width/2.0),
                        lowNotchDir.I, lowNotchDir.J, lowNotchDir.K);

                    GeoLine upCenterLine = new GeoLine();
                    upCenterLine.XYZIJK(
                        actPoint.X + nomNotchDir.I * (actNotch.Length/2.0 - actNotch.Width/2.0),
                        actPoint.Y + nomNotchDir.J * (actNotch.Length/2.0 - actNotch.Width/2.0), 
                        actPoint.Z + nomNotchDir.K * (actNotch.Length/2.0 - actNotch.Width/2.0),
                        upNotchDir.I, upNotchDir.J, upNotchDir.K);
                    
                    // lenDist is the distance to the end line less the radius width/2. The lower
                    // side wins ties first, then the upper side, and the end is used only when it
                    // is strictly closer than both sides.
                    double lenDist = lowCenterLine.Distance(nomCenter) - nomNotch.Width/2;

                    if(lowDist <= upDist && lowDist <= lenDist)
                    {
                        GdtLine outLine = new GdtLine();
                        GeoLine nLine = new GeoLine();
                        GeoPoint inpn = GeoPoint.Project(nomCenter, lowNotchPlane);
                        // A failed projection aborts the whole build with null, and Construct then
                        // marks the frame invalid.
                        if (inpn == null) return null;
                        nLine.XYZIJK(inpn.X, inpn.Y, inpn.Z, lowNotchDir.I, lowNotchDir.J, lowNotchDir.K);

                        // The nominal line passes through the foot of the contact on the chosen
                        // nominal side plane and runs along the in-plane contact direction.
                        outLine.SetNomLine(nLine);

                        // hace el cálculo para ver el lado que corresponde poner
                        // de forma que acerque el resultado a las nominal cuando hay
                        // dimensionamiento del elemento
                        if (direction != null && result != null)
                        {
                            // Sizing runs only with both a direction and a result. If the notch
                            // has an assembly entry that can still change size, its actual side
                            // plane is rebuilt at half the minimum or half the maximum size from
                            // the actual centre.
                            GeoVector vdir = new GeoVector(direction.I, direction.J, direction.K);

                            // outFeat is still the original notch at this point, so the lookup
                            // finds the notch's own assembly entry rather than the new line.
                            TaAssemblyFeature ff =
                                FindAssemblyResultObject(outFeat, result);
                            if (ff != null)
                            {
                                if (ff.CanChangeSize)
                                {
                                    // plane1 and plane2 sit half the minimum and half the maximum
                                    // size along the actual width direction on the + side. A
                                    // maximum of 10.2 puts plane2 5.1 from the actual centre.
                                    GeoPlane plane1 = new GeoPlane();
                                    GeoPlane plane2 = new GeoPlane();
                                    plane1.XYZIJK(actPoint.X + actNotchBky.I * ff.MinimumSize / 2.0,
                                            actPoint.Y + actNotchBky.J * ff.MinimumSize / 2.0,
                                            actPoint.Z + actNotchBky.K * ff.MinimumSize / 2.0,
                                            actNotchBky.I, actNotchBky.J, actNotchBky.K);

                                    plane2.XYZIJK(actPoint.X + actNotchBky.I * ff.MaximumSize / 2.0,
                                            actPoint.Y + actNotchBky.J * ff.MaximumSize / 2.0,
                                            actPoint.Z + actNotchBky.K * ff.MaximumSize / 2.0,
                                            actNotchBky.I, actNotchBky.J, actNotchBky.K);
                                    // actDir runs from the nominal notch centre to the contact. A
                                    // negative dot product with the analysis direction selects the
                                    // minimum size; zero or positive selects the maximum.
                                    GeoVector actDir = new GeoVector(nomPoint, nomCenter);
                                    if (actDir.Dot(vdir) < 0.0)
                                    {
                                        lowActPlane = plane1;
                                        ff.EvaluatedSize = ff.MinimumSize;
                                        // Clearing CanChangeSize means any later tangent use of
                                        // the same feature skips sizing. The actual notch width is
                                        // replaced by the chosen limit and stored back through
                                        // SetActNotch.
                                        ff.CanChangeSize = false;
                                        actNotch.XYZIJK(actNotch.Type , actNotch.X, actNotch.Y, actNotch.Z, actNotch.I, actNotch.J,
                                            actNotch.K, actNotch.LongitudeI, actNotch.LongitudeJ, actNotch.LongitudeK,
                                            actNotch.Length, ff.MinimumSize);
                                        strNotch.SetActNotch(actNotch);
                                        // shift1 is the mean of the two limits minus the nominal
                                        // width, and shift2 is half of it. Limits of 10.0 and 10.2
                                        // with a width of 10.0 give shift1 0.1 and shift2 0.05,
                                        // which is added to NominalShift.
                                        double shift1 = (ff.MaximumSize + ff.MinimumSize) / 2 - nomNotch.Width;
                                        double shift2 = shift1 / 2;
                                        ff.NominalShift += shift2;
                                        
                                        // Calcula el desplazamiento del punto del renglon para compensar
                                        // dado que no es simetrico
                                        double desp = (ff.MaximumSize - ff.MinimumSize)/4.0;
                                        // desp is a quarter of the size range. With the same
                                        // limits, desp is 0.05, so MovementDistance drops by 0.05
                                        // + 0.05 = 0.1 on the minimum side and rises by 0.1 on the
                                        // maximum side.
                                        ff.MovementDistance -= (desp + shift2);
                                        // ChainReferences counts every sizing applied to this
                                        // entry. The size dimension is added to
                                        // ContributingAnnotations at most once.
                                        ff.ChainReferences++;
                                        if (ff.SizeDimension != null && !ff.ContributingAnnotations.Contains(ff.SizeDimension))
                                        {
                                            ff.ContributingAnnotations.Add(ff.SizeDimension);
                                        }
                                    }
                                    else
                                    {
                                        // Maximum side: same bookkeeping with the maximum limit,
                                        // except that MovementDistance grows instead of shrinking.
                                        lowActPlane = plane2;
                                        ff.EvaluatedSize = ff.MaximumSize;
                                        ff.CanChangeSize = false;
                                        actNotch.XYZIJK(actNotch.Type , actNotch.X, actNotch.Y, actNotch.Z, actNotch.I, actNotch.J,
                                            actNotch.K, actNotch.LongitudeI, actNotch.LongitudeJ, actNotch.LongitudeK,
                                            actNotch.Length, ff.MaximumSize);
                                        strNotch.SetActNotch(actNotch);
                                        double shift1 = (ff.MaximumSize + ff.MinimumSize) / 2 - nomNotch.Width;
                                        double shift2 = shift1 / 2;
                                        ff.NominalShift += shift2;

                                        // Calcula el desplazamiento del punto del renglon para compensar
                                        // dado que no es simetrico
                                        double desp = (ff.MaximumSize - ff.MinimumSize)/4.0;
                                        ff.MovementDistance += (desp + shift2);
                                        ff.ChainReferences++;
                                        if (ff.SizeDimension != null && !ff.ContributingAnnotations.Contains(ff.SizeDimension))
                                        {
                                            ff.ContributingAnnotations.Add(ff.SizeDimension);
                                        }
                                    }
                                }
                            }
                        }

                        // When the chosen actual side plane is valid, the actual line passes
                        // through the contact's foot on it, runs along the actual in-plane
                        // direction, and takes the plane normal as its actual normal.
                        if(lowActPlane.IsValid)
                        {
                            inpn = GeoPoint.Project(nomCenter, lowActPlane);
                            nLine.XYZIJK(inpn.X, inpn.Y, inpn.Z, upNotchDir.I, upNotchDir.J,
                                upNotchDir.K);
                            outLine.SetActLine(nLine);
                            outLine.SetActNormal(new GeoUnitVector(lowActPlane.I,
                                lowActPlane.J, lowActPlane.K));
                        }
                        outLine.SetActNormal(new GeoUnitVector(lowActPlane.I,
                                lowActPlane.J, lowActPlane.K));
                        // The nominal origin and normal come from the chosen nominal side plane,
                        // not from the contact.
                        outLine.SetNomOrigin(new GeoPoint(lowNotchPlane.X, lowNotchPlane.Y, lowNotchPlane.Z));
                        outLine.SetNomNormal(new GeoUnitVector(lowNotchPlane.I, lowNotchPlane.J,
                            lowNotchPlane.K));
                        outLine.NomLength = zeroLength;
                        // The finished line is registered in createdFeats and returned in place of
                        // the notch.
                        createdFeats.Add(outLine);
                        outFeat = outLine;
                    }
                    else if(upDist <= lowDist && upDist <= lenDist)
                    {
                        // Upper side: the same construction on the − side plane. Its nominal line
                        // still runs along lowNotchDir, while its actual line uses upNotchDir.
                        GdtLine outLine = new GdtLine();
                        GeoLine nLine = new GeoLine();
                        GeoPoint inpn = GeoPoint.Project(nomCenter, upperNotchPlane);
                        if (inpn == null) return null;
                        nLine.XYZIJK(inpn.X, inpn.Y, inpn.Z, lowNotchDir.I, lowNotchDir.J, lowNotchDir.K);

                        outLine.SetNomLine(nLine);

                        // hace el cálculo para ver el lado que corresponde poner
                        // de forma que acerque el resultado a las nominal cuando hay
                        // dimensionamiento del elemento
                        if (direction != null && result != null)
                        {
                            GeoVector vdir = new GeoVector(direction.I, direction.J, direction.K);

                            TaAssemblyFeature ff =
                                FindAssemblyResultObject(outFeat, result);
                            if (ff != null)
                            {
                                if (ff.CanChangeSize)
                                {
                                    GeoPlane plane1 = new GeoPlane();
                                    GeoPlane plane2 = new GeoPlane();
                                    // The sizing planes are offset by half a limit against the
                                    // width direction, mirroring the lower side. A minimum of 9.8
                                    // puts plane1 4.9 on the − side of the actual centre.
                                    plane1.XYZIJK(actPoint.X - actNotchBky.I * ff.MinimumSize / 2.0,
                                            actPoint.Y - actNotchBky.J * ff.MinimumSize / 2.0,
                                            actPoint.Z - actNotchBky.K * ff.MinimumSize / 2.0,
                                            actNotchBky.I, actNotchBky.J, actNotchBky.K);

                                    plane2.XYZIJK(actPoint.X - actNotchBky.I * ff.MaximumSize / 2.0,
                                            actPoint.Y - actNotchBky.J * ff.MaximumSize / 2.0,
                                            actPoint.Z - actNotchBky.K * ff.MaximumSize / 2.0,
                                            actNotchBky.I, actNotchBky.J, actNotchBky.K);
                                    GeoVector actDir = new GeoVector(nomPoint, nomCenter);
                                    if (actDir.Dot(vdir) < 0.0)
                                    {
                                        upperActPlane = plane1;
                                        ff.EvaluatedSize = ff.MinimumSize;
                                        ff.CanChangeSize = false;
                                        actNotch.XYZIJK(actNotch.Type , actNotch.X, actNotch.Y, actNotch.Z, actNotch.I, actNotch.J,
                                            actNotch.K, actNotch.LongitudeI, actNotch.LongitudeJ, actNotch.LongitudeK,
                                            actNotch.Length, ff.MinimumSize);
                                        strNotch.SetActNotch(actNotch);
                                        double shift1 = (ff.MaximumSize + ff.MinimumSize) / 2 - nomNotch.Width;
                                        double shift2 = shift1 / 2.0;
                                        ff.NominalShift += shift2;
                                        
                                        // Calcula el desplazamiento del punto del renglon para compensar
                                        // dado que no es simetrico
                                        double desp = (ff.MaximumSize - ff.MinimumSize)/4.0;
                                        ff.MovementDistance -= (desp + shift2);
                                        ff.ChainReferences++;
                                        if (ff.SizeDimension != null && !ff.ContributingAnnotations.Contains(ff.SizeDimension))
                                        {
                                            ff.ContributingAnnotations.Add(ff.SizeDimension);
                                        }
                                    }
                                    else
                                    {
                                        upperActPlane = plane2;
                                        ff.EvaluatedSize = ff.MaximumSize;
                                        ff.CanChangeSize = false;
                                        actNotch.XYZIJK(actNotch.Type , actNotch.X, actNotch.Y, actNotch.Z, actNotch.I, actNotch.J,
                                            actNotch.K, actNotch.LongitudeI, actNotch.LongitudeJ, actNotch.LongitudeK,
                                            actNotch.Length, ff.MaximumSize);
                                        strNotch.SetActNotch(actNotch);
                                        double shift1 = (ff.MaximumSize + ff.MinimumSize) / 2 - nomNotch.Width;
                                        double shift2 = shift1 / 2.0;
                                        ff.NominalShift += shift2;

                                        // Calcula el desplazamiento del punto del renglon para compensar
                                        // dado que no es simetrico
                                        double desp = (ff.MaximumSize - ff.MinimumSize)/4.0;
                                        ff.MovementDistance += (desp + shift2);
                                        ff.ChainReferences++;
                                        if (ff.SizeDimension != null && !ff.ContributingAnnotations.Contains(ff.SizeDimension))
                                        {
                                            ff.ContributingAnnotations.Add(ff.SizeDimension);
                                        }
                                    }
                                }
                            }
                        }

                        if (upperActPlane.IsValid)
                        {
                            inpn = GeoPoint.Project(nomCenter, upperActPlane);
                            nLine.XYZIJK(inpn.X, inpn.Y, inpn.Z, upNotchDir.I, upNotchDir.J,
                                upNotchDir.K);
                            outLine.SetActLine(nLine);
                            outLine.SetActNormal(new GeoUnitVector(upperActPlane.I,
                                upperActPlane.J, upperActPlane.K));
                        }
                        // The upper branch takes its nominal origin and normal from the − side
                        // nominal plane.
                        outLine.SetNomOrigin(new GeoPoint(upperNotchPlane.X, upperNotchPlane.Y, upperNotchPlane.Z));
                        outLine.SetNomNormal(new GeoUnitVector(upperNotchPlane.I, upperNotchPlane.J,
                            upperNotchPlane.K));
                        outLine.NomLength = zeroLength;
                        createdFeats.Add(outLine);
                        outFeat = outLine;
                    }
                    else
                    {
                        // Rounded end: no size is fixed on this path, even when a direction and
                        // result are given.
                        GdtLine outLine = new GdtLine();
                        // The foot of the contact on the nominal end line anchors the nominal
                        // line, and the actual foot is that point projected onto the actual end
                        // line.
                        GeoPoint nomPoint2 = GeoPoint.Project(nomCenter, lowCenterLine);
                        if (nomPoint2 == null) return null;
                        GeoPoint actPoint2 = GeoPoint.Project(nomPoint2, upCenterLine);

                        // The guide normal points from the end-line foot toward the contact.
                        // Offsetting by width/2 along it places the line on the rounded surface
                        // facing the contact.
                        GeoUnitVector normalGuia = new GeoUnitVector(nomPoint2, nomCenter);
                        
                        GeoLine guideLine = new GeoLine();
                        guideLine.XYZIJK(nomPoint2.X + normalGuia.I*nomNotch.Width/2.0, 
                            nomPoint2.Y + normalGuia.J*nomNotch.Width/2.0,
                            nomPoint2.Z + normalGuia.K*nomNotch.Width/2.0,
                            lowNotchDir.I, lowNotchDir.J, lowNotchDir.K);

                        // The nominal normal and origin both come from the guide construction, not
                        // from a side plane.
                        outLine.SetNomLine(guideLine);
                        outLine.SetNomNormal(normalGuia);

                        GeoUnitVector norm2 = new GeoUnitVector(upCenterLine.I, upCenterLine.J,
                            upCenterLine.K);
                        // The actual normal is the guide normal with its component along the
                        // actual end line removed.
                        norm2 = norm2.Cross(normalGuia).Cross(norm2);
                        outLine.SetActNormal(norm2);
                        outLine.SetNomOrigin(new GeoPoint(guideLine.X, guideLine.Y, guideLine.Z));
                        outLine.NomLength = zeroLength;

                        // guideLine is reused for the actual line, built from the actual foot, the
                        // actual width and upNotchDir.
                        guideLine.XYZIJK(actPoint2.X + normalGuia.I*actNotch.Width/2.0, 
                            actPoint2.Y + normalGuia.J*actNotch.Width/2.0,
                            actPoint2.Z + normalGuia.K*actNotch.Width/2.0,
                            upNotchDir.I, upNotchDir.J, upNotchDir.K);
                        outLine.SetActLine(guideLine);

                        createdFeats.Add(outLine);
                        outFeat = outLine;
                    }
                }
                else
                {
                    // Non-standard notch: the end is flat, a plane at Length/2 along the longitude
                    // with the longitude as its normal. A length of 30 puts it 15 from the centre,
                    // and lenDist is the plain distance to it with no radius subtracted.
                    GeoPlane lowCenterPlane = new GeoPlane();
                    lowCenterPlane.XYZIJK(
                        nomPoint.X + nomNotchDir.I * (nomNotch.Length/2.0),
                        nomPoint.Y + nomNotchDir.J * (nomNotch.Length/2.0), 
                        nomPoint.Z + nomNotchDir.K * (nomNotch.Length/2.0),
                        nomNotchDir.I, nomNotchDir.J, nomNotchDir.K);

                    GeoPlane upCenterPlane = new GeoPlane();
                    upCenterPlane.XYZIJK(
                        actPoint.X + nomNotchDir.I * (actNotch.Length/2.0),
                        actPoint.Y + nomNotchDir.J * (actNotch.Length/2.0), 
                        actPoint.Z + nomNotchDir.K * (actNotch.Length/2.0),
                        nomNotchDir.I, nomNotchDir.J, nomNotchDir.K);

                    double lenDist = lowCenterPlane.Distance(nomCenter);

                    // Same tie order as the standard notch: lower side, then upper side, then the
                    // flat end.
                    if (lowDist <= upDist && lowDist <= lenDist)
                    {
                        GdtLine outLine = new GdtLine();
                        GeoLine nLine = new GeoLine();
                        GeoPoint inpn = GeoPoint.Project(nomCenter, lowNotchPlane);
                        if (inpn == null) return null;
                        nLine.XYZIJK(inpn.X, inpn.Y, inpn.Z, lowNotchDir.I, lowNotchDir.J, lowNotchDir.K);

                        outLine.SetNomLine(nLine);

                        // hace el cálculo para ver el lado que corresponde poner
                        // de forma que acerque el resultado a las nominal cuando hay
                        // dimensionamiento del elemento
                        if (direction != null && result != null)
                        {
                            GeoVector vdir = new GeoVector(direction.I, direction.J, direction.K);

                            TaAssemblyFeature ff =
                                FindAssemblyResultObject(outFeat, result);
                            if (ff != null)
                            {
                                if (ff.CanChangeSize)
                                {
                                    GeoPlane plane1 = new GeoPlane();
                                    GeoPlane plane2 = new GeoPlane();
                                    plane1.XYZIJK(actPoint.X + actNotchBky.I * ff.MinimumSize / 2.0,
                                            actPoint.Y + actNotchBky.J * ff.MinimumSize / 2.0,
                                            actPoint.Z + actNotchBky.K * ff.MinimumSize / 2.0,
                                            actNotchBky.I, actNotchBky.J, actNotchBky.K);

                                    plane2.XYZIJK(actPoint.X + actNotchBky.I * ff.MaximumSize / 2.0,
                                            actPoint.Y + actNotchBky.J * ff.MaximumSize / 2.0,
                                            actPoint.Z + actNotchBky.K * ff.MaximumSize / 2.0,
                                            actNotchBky.I, actNotchBky.J, actNotchBky.K);
                                    GeoVector actDir = new GeoVector(nomPoint, nomCenter);
                                    // Same sign rule as before: a negative dot product of
                                    // centre-to-contact with the direction picks the minimum limit
                                    // on this + side.
                                    if (actDir.Dot(vdir) < 0.0)
                                    {
                                        lowActPlane = plane1;
                                        ff.EvaluatedSize = ff.MinimumSize;
                                        ff.CanChangeSize = false;
                                        actNotch.XYZIJK(actNotch.Type , actNotch.X, actNotch.Y, actNotch.Z, actNotch.I, actNotch.J,
                                            actNotch.K, actNotch.LongitudeI, actNotch.LongitudeJ, actNotch.LongitudeK,
                                            actNotch.Length, ff.MinimumSize);
                                        strNotch.SetActNotch(actNotch);
                                        double shift1 = (ff.MaximumSize + ff.MinimumSize) / 2 - nomNotch.Width;
                                        double shift2 = shift1 / 2;
                                        ff.NominalShift += shift2;
                                        
                                        // Calcula el desplazamiento del punto del renglon para compensar
                                        // dado que no es simetrico
                                        double desp = (ff.MaximumSize - ff.MinimumSize)/4.0;
                                        ff.MovementDistance -= (desp + shift2);
                                        ff.ChainReferences++;
                                        if (ff.SizeDimension != null && !ff.ContributingAnnotations.Contains(ff.SizeDimension))
                                        {
                                            ff.ContributingAnnotations.Add(ff.SizeDimension);
                                        }
                                    }
                                    else
                                    {
                                        lowActPlane = plane2;
                                        ff.EvaluatedSize = ff.MaximumSize;
                                        ff.CanChangeSize = false;
                                        actNotch.XYZIJK(actNotch.Type , actNotch.X, actNotch.Y, actNotch.Z, actNotch.I, actNotch.J,
                                            actNotch.K, actNotch.LongitudeI, actNotch.LongitudeJ, actNotch.LongitudeK,
                                            actNotch.Length, ff.MaximumSize);
                                        strNotch.SetActNotch(actNotch);
                                        double shift1 = (ff.MaximumSize + ff.MinimumSize) / 2 - nomNotch.Width;
                                        double shift2 = shift1 / 2;
                                        ff.NominalShift += shift2;

                                        // Calcula el desplazamiento del punto del renglon para compensar
                                        // dado que no es simetrico
                                        double desp = (ff.MaximumSize - ff.MinimumSize)/4.0;
                                        ff.MovementDistance += (desp + shift2);
                                        ff.ChainReferences++;
                                        if (ff.SizeDimension != null && !ff.ContributingAnnotations.Contains(ff.SizeDimension))
                                        {
                                            ff.ContributingAnnotations.Add(ff.SizeDimension);
                                        }
                                    }
                                }
                            }
                        }

                        if (lowActPlane.IsValid)
                        {
                            inpn = GeoPoint.Project(nomCenter, lowActPlane);
                            nLine.XYZIJK(inpn.X, inpn.Y, inpn.Z, upNotchDir.I, upNotchDir.J,
                                upNotchDir.K);
                            outLine.SetActLine(nLine);
                            outLine.SetActNormal(new GeoUnitVector(lowActPlane.I,
                                lowActPlane.J, lowActPlane.K));
                        }
                        outLine.SetNomOrigin(new GeoPoint(lowNotchPlane.X, lowNotchPlane.Y, lowNotchPlane.Z));
                        outLine.SetNomNormal(new GeoUnitVector(lowNotchPlane.I, lowNotchPlane.J,
                            lowNotchPlane.K));
                        outLine.NomLength = zeroLength;
                        createdFeats.Add(outLine);
                        outFeat = outLine;
                    }
                    else if (upDist <= lowDist && upDist <= lenDist)
                    {
                        // − side of a flat-ended notch. The construction matches the standard
                        // upper branch, using the − side sizing planes.
                        GdtLine outLine = new GdtLine();
                        GeoLine nLine = new GeoLine();
                        GeoPoint inpn = GeoPoint.Project(nomCenter, upperNotchPlane);
                        if (inpn == null) return null;
                        nLine.XYZIJK(inpn.X, inpn.Y, inpn.Z, lowNotchDir.I, lowNotchDir.J, lowNotchDir.K);

                        outLine.SetNomLine(nLine);

                        // hace el cálculo para ver el lado que corresponde poner
                        // de forma que acerque el resultado a las nominal cuando hay
                        // dimensionamiento del elemento
                        if (direction != null && result != null)
                        {
                            GeoVector vdir = new GeoVector(direction.I, direction.J, direction.K);

                            TaAssemblyFeature ff =
                                FindAssemblyResultObject(outFeat, result);
                            if (ff != null)
                            {
                                if (ff.CanChangeSize)
                                {
                                    GeoPlane plane1 = new GeoPlane();
                                    GeoPlane plane2 = new GeoPlane();
                                    plane1.XYZIJK(actPoint.X - actNotchBky.I * ff.MinimumSize / 2.0,
                                            actPoint.Y - actNotchBky.J * ff.MinimumSize / 2.0,
                                            actPoint.Z - actNotchBky.K * ff.MinimumSize / 2.0,
                                            actNotchBky.I, actNotchBky.J, actNotchBky.K);

                                    plane2.XYZIJK(actPoint.X - actNotchBky.I * ff.MaximumSize / 2.0,
                                            actPoint.Y - actNotchBky.J * ff.MaximumSize / 2.0,
                                            actPoint.Z - actNotchBky.K * ff.MaximumSize / 2.0,
                                            actNotchBky.I, actNotchBky.J, actNotchBky.K);
                                    GeoVector actDir = new GeoVector(nomPoint, nomCenter);
                                    if (actDir.Dot(vdir) < 0.0)
                                    {
                                        upperActPlane = plane1;
                                        ff.EvaluatedSize = ff.MinimumSize;
                                        ff.CanChangeSize = false;
                                        actNotch.XYZIJK(actNotch.Type , actNotch.X, actNotch.Y, actNotch.Z, actNotch.I, actNotch.J,
                                            actNotch.K, actNotch.LongitudeI, actNotch.LongitudeJ, actNotch.LongitudeK,
                                            actNotch.Length, ff.MinimumSize);
                                        strNotch.SetActNotch(actNotch);
                                        double shift1 = (ff.MaximumSize + ff.MinimumSize) / 2 - nomNotch.Width;
                                        double shift2 = shift1 / 2.0;
                                        ff.NominalShift += shift2;

                                        // Calcula el desplazamiento del punto del renglon para compensar
                                        // dado que no es simetrico
                                        double desp = (ff.MaximumSize - ff.MinimumSize) / 4.0;
                                        ff.MovementDistance -= (desp + shift2);
                                        ff.ChainReferences++;
                                        if (ff.SizeDimension != null && !ff.ContributingAnnotations.Contains(ff.SizeDimension))
                                        {
                                            ff.ContributingAnnotations.Add(ff.SizeDimension);
                                        }
                                    }
                                    else
                                    {
                                        upperActPlane = plane2;
                                        ff.EvaluatedSize = ff.MaximumSize;
                                        ff.CanChangeSize = false;
                                        actNotch.XYZIJK(actNotch.Type , actNotch.X, actNotch.Y, actNotch.Z, actNotch.I, actNotch.J,
                                            actNotch.K, actNotch.LongitudeI, actNotch.LongitudeJ, actNotch.LongitudeK,
                                            actNotch.Length, ff.MaximumSize);
                                        strNotch.SetActNotch(actNotch);
                                        double shift1 = (ff.MaximumSize + ff.MinimumSize) / 2 - nomNotch.Width;
                                        double shift2 = shift1 / 2.0;
                                        ff.NominalShift += shift2;

                                        // Calcula el desplazamiento del punto del renglon para compensar
                                        // dado que no es simetrico
                                        double desp = (ff.MaximumSize - ff.MinimumSize) / 4.0;
                                        ff.MovementDistance += (desp + shift2);
                                        ff.ChainReferences++;
                                        if (ff.SizeDimension != null && !ff.ContributingAnnotations.Contains(ff.SizeDimension))
                                        {
                                            ff.ContributingAnnotations.Add(ff.SizeDimension);
                                        }
                                    }
                                }
                            }
                        }

                        if (upperActPlane.IsValid)
                        {
                            inpn = GeoPoint.Project(nomCenter, upperActPlane);
                            nLine.XYZIJK(inpn.X, inpn.Y, inpn.Z, upNotchDir.I, upNotchDir.J,
                                upNotchDir.K);
                            outLine.SetActLine(nLine);
                            outLine.SetActNormal(new GeoUnitVector(upperActPlane.I,
                                upperActPlane.J, upperActPlane.K));
                        }
                        outLine.SetNomOrigin(new GeoPoint(upperNotchPlane.X, upperNotchPlane.Y, upperNotchPlane.Z));
                        outLine.SetNomNormal(new GeoUnitVector(upperNotchPlane.I, upperNotchPlane.J,
                            upperNotchPlane.K));
                        outLine.NomLength = zeroLength;
                        createdFeats.Add(outLine);
                        outFeat = outLine;
                    }
                    else
                    {
                        // Flat end: the nominal line lies on the nominal end plane and the actual
                        // line on the actual end plane, and each takes its normal from its own
                        // plane. No size is fixed here.
                        GdtLine outLine = new GdtLine();
                        GeoLine nLine = new GeoLine();
                        GeoPoint inpn = GeoPoint.Project(nomCenter, lowCenterPlane);
                        if (inpn == null) return null;
                        nLine.XYZIJK(inpn.X, inpn.Y, inpn.Z, lowNotchDir.I, lowNotchDir.J, lowNotchDir.K);

                        outLine.SetNomLine(nLine);

                        // The actual end plane's projection is not null-checked before its
                        // coordinates are read.
                        inpn = GeoPoint.Project(nomCenter, upCenterPlane);
                        nLine.XYZIJK(inpn.X, inpn.Y, inpn.Z, upNotchDir.I, upNotchDir.J, upNotchDir.K);
                        outLine.SetActLine(nLine);

                        outLine.SetNomOrigin(new GeoPoint(lowCenterPlane.X, lowCenterPlane.Y, lowCenterPlane.Z));
                        outLine.SetNomNormal(new GeoUnitVector(lowCenterPlane.I, lowCenterPlane.J,
                            lowCenterPlane.K));
                        outLine.SetActNormal(new GeoUnitVector(upCenterPlane.I, upCenterPlane.J,
                            upCenterPlane.K));
                        outLine.NomLength = zeroLength;
                        createdFeats.Add(outLine);
                        outFeat = outLine;
                    }
                }
            }
            else if (outFeat is GdtOpenSlot)
            {
                // Open slot: only the two side planes compete, with ties going to the + side. The
                // line's nominal length is the slot's nominal height instead of zero.
                GdtOpenSlot strOpenS = outFeat as GdtOpenSlot;
                GeoOpenSlot nomOpenS = strOpenS.GetNomOpenSlot();
                GeoOpenSlot actOpenS = strOpenS.GetActOpenSlot();

                // The slot's own I, J, K serve directly as the width direction, with no cross
                // product with the longitude as in the notch case.
                GeoUnitVector nomOpenlotBky =
                    new GeoUnitVector(nomOpenS.I, nomOpenS.J, nomOpenS.K);
                GeoUnitVector actOpenlotBky =
                    new GeoUnitVector(actOpenS.I, actOpenS.J, actOpenS.K);

                GeoUnitVector nomOpenlotDir = strOpenS.GetNomLongitude();

                GeoPoint nomPoint = new GeoPoint(nomOpenS.X, nomOpenS.Y, nomOpenS.Z);
                GeoPoint actPoint = new GeoPoint(actOpenS.X, actOpenS.Y, actOpenS.Z);
                GeoPlane lowOpenSPlane = new GeoPlane();

                // Side planes lie width/2 either way along the width direction. A width of 6 puts
                // them 3 from the centre.
                lowOpenSPlane.XYZIJK(nomPoint.X + nomOpenlotBky.I * nomOpenS.Width / 2.0,
                    nomPoint.Y + nomOpenlotBky.J * nomOpenS.Width / 2.0,
                    nomPoint.Z + nomOpenlotBky.K * nomOpenS.Width / 2.0,
                    nomOpenlotBky.I, nomOpenlotBky.J, nomOpenlotBky.K);

                GeoPlane lowActPlane = new GeoPlane();
                lowActPlane.XYZIJK(actPoint.X + actOpenlotBky.I * actOpenS.Width / 2.0,
                    actPoint.Y + actOpenlotBky.J * actOpenS.Width / 2.0,
                    actPoint.Z + actOpenlotBky.K * actOpenS.Width / 2.0,
                    actOpenlotBky.I, actOpenlotBky.J, actOpenlotBky.K);

                GeoPlane upperOpenSPlane = new GeoPlane();
                upperOpenSPlane.XYZIJK(nomPoint.X - nomOpenlotBky.I * nomOpenS.Width / 2.0,
                    nomPoint.Y - nomOpenlotBky.J * nomOpenS.Width / 2.0,
                    nomPoint.Z - nomOpenlotBky.K * nomOpenS.Width / 2.0,
                    nomOpenlotBky.I, nomOpenlotBky.J, nomOpenlotBky.K);

                GeoPlane upperActPlane = new GeoPlane();
                upperActPlane.XYZIJK(actPoint.X - actOpenlotBky.I * actOpenS.Width / 2.0,
                    actPoint.Y - actOpenlotBky.J * actOpenS.Width / 2.0,
                    actPoint.Z - actOpenlotBky.K * actOpenS.Width / 2.0,
                    actOpenlotBky.I, actOpenlotBky.J, actOpenlotBky.K);

                // Calculo de que lado del slot es mas conveniente
                double lowDist = lowOpenSPlane.Distance(nomCenter);
                double upDist = upperOpenSPlane.Distance(nomCenter);


                // The line directions are the contact vector made perpendicular to the nominal and
                // actual width directions respectively.
                GeoUnitVector lowOSDir = nomOpenlotBky.Cross(
                    new GeoUnitVector(nomVector.I, nomVector.J, nomVector.K)).Cross(nomOpenlotBky);
                GeoUnitVector upOSDir = actOpenlotBky.Cross(
                    new GeoUnitVector(nomVector.I, nomVector.J, nomVector.K)).Cross(actOpenlotBky);

                // Open slots have no end candidate, so the side with the smaller distance wins
                // outright.
                if (lowDist <= upDist)
                {
                    GdtLine outLine = new GdtLine();
                    GeoLine nLine = new GeoLine();
                    GeoPoint inpn = GeoPoint.Project(nomCenter, lowOpenSPlane);
                    if (inpn == null) return null;
                    nLine.XYZIJK(inpn.X, inpn.Y, inpn.Z, lowOSDir.I, lowOSDir.J, lowOSDir.K);

                    outLine.SetNomLine(nLine);

                    // Same min or max choice as for notches, but the actual open slot is rebuilt
                    // with the chosen width and stored through SetActOpenSlot.
                    if (direction != null && result != null)
                    {
                        GeoVector vdir = new GeoVector(direction.I, direction.J, direction.K);

                        TaAssemblyFeature ff =
                            FindAssemblyResultObject(outFeat, result);
                        if (ff != null)
                        {
                            if (ff.CanChangeSize)
                            {
                                GeoPlane plane1 = new GeoPlane();
                                GeoPlane plane2 = new GeoPlane();
                                plane1.XYZIJK(actPoint.X + actOpenlotBky.I * ff.MinimumSize / 2.0,
                                        actPoint.Y + actOpenlotBky.J * ff.MinimumSize / 2.0,
                                        actPoint.Z + actOpenlotBky.K * ff.MinimumSize / 2.0,
                                        actOpenlotBky.I, actOpenlotBky.J, actOpenlotBky.K);

                                plane2.XYZIJK(actPoint.X + actOpenlotBky.I * ff.MaximumSize / 2.0,
                                        actPoint.Y + actOpenlotBky.J * ff.MaximumSize / 2.0,
                                        actPoint.Z + actOpenlotBky.K * ff.MaximumSize / 2.0,
                                        actOpenlotBky.I, actOpenlotBky.J, actOpenlotBky.K);
                                GeoVector actDir = new GeoVector(nomPoint, nomCenter);
                                if (actDir.Dot(vdir) < 0.0)
                                {
                                    lowActPlane = plane1;
                                    ff.EvaluatedSize = ff.MinimumSize;
                                    ff.CanChangeSize = false;
                                    actOpenS.XYZIJK(actOpenS.X, actOpenS.Y, actOpenS.Z,
                                        actOpenS.I, actOpenS.J, actOpenS.K,
                                        ff.MinimumSize);
                                    strOpenS.SetActOpenSlot(actOpenS);
                                    // Limits of 5.9 and 6.1 with a nominal width of 6.0 give
                                    // shift1 0 and shift2 0 but desp 0.05, so only the 0.05
                                    // movement applies.
                                    double shift1 = (ff.MaximumSize + ff.MinimumSize) / 2 -
                                        nomOpenS.Width;
                                    double shift2 = shift1 / 2;
                                    ff.NominalShift += shift2;

                                    // Calcula el desplazamiento del punto del renglon para compensar
                                    // dado que no es simetrico
                                    double desp = (ff.MaximumSize - ff.MinimumSize)/4.0;
                                    ff.MovementDistance -= (desp + shift2);
                                    ff.ChainReferences++;
                                    if (ff.SizeDimension != null && !ff.ContributingAnnotations.Contains(ff.SizeDimension))
                                    {
                                        ff.ContributingAnnotations.Add(ff.SizeDimension);
                                    }
                                }
                                else
                                {
                                    lowActPlane = plane2;
                                    ff.EvaluatedSize = ff.MaximumSize;
                                    ff.CanChangeSize = false;
                                    actOpenS.XYZIJK(actOpenS.X, actOpenS.Y, actOpenS.Z,
                                        actOpenS.I, actOpenS.J, actOpenS.K,
                                        ff.MaximumSize);
                                    strOpenS.SetActOpenSlot(actOpenS);
                                    double shift1 = (ff.MaximumSize + ff.MinimumSize) / 2 -
                                        nomOpenS.Width;
                                    double shift2 = shift1 / 2;
                                    ff.NominalShift += shift2;

                                    // Calcula el desplazamiento del punto del renglon para compensar
                                    // dado que no es simetrico
                                    double desp = (ff.MaximumSize - ff.MinimumSize)/4.0;
                                    ff.MovementDistance += (desp + shift2);
                                    ff.ChainReferences++;
                                    if (ff.SizeDimension != null && !ff.ContributingAnnotations.Contains(ff.SizeDimension))
                                    {
                                        ff.ContributingAnnotations.Add(ff.SizeDimension);
                                    }
                                }
                            }
                        }
                    }

                    if (lowActPlane.IsValid)
                    {
                        inpn = GeoPoint.Project(nomCenter, lowActPlane);
                        nLine.XYZIJK(inpn.X, inpn.Y, inpn.Z, upOSDir.I, upOSDir.J,
                            upOSDir.K);
                        outLine.SetActLine(nLine);
                        outLine.SetActNormal(new GeoUnitVector(lowActPlane.I,
                            lowActPlane.J, lowActPlane.K));
                    }
                    outLine.SetNomOrigin(new GeoPoint(lowOpenSPlane.X, lowOpenSPlane.Y, lowOpenSPlane.Z));
                    outLine.SetNomNormal(new GeoUnitVector(lowOpenSPlane.I, lowOpenSPlane.J,
                        lowOpenSPlane.K));
                    // Open-slot lines use the slot's nominal height as their nominal length.
                    outLine.NomLength = strOpenS.NomHeight;
                    createdFeats.Add(outLine);
                    outFeat = outLine;
                }
                else
                {
                    GdtLine outLine = new GdtLine();
                    GeoLine nLine = new GeoLine();
                    // − side of the open slot. The sizing planes below are offset against the
                    // width direction.
                    GeoPoint inpn = GeoPoint.Project(nomCenter, upperOpenSPlane);
                    if (inpn == null) return null;
                    nLine.XYZIJK(inpn.X, inpn.Y, inpn.Z, lowOSDir.I, lowOSDir.J, lowOSDir.K);

                    outLine.SetNomLine(nLine);

                    if (direction != null && result != null)
                    {
                        GeoVector vdir = new GeoVector(direction.I, direction.J, direction.K);

                        TaAssemblyFeature ff =
                            FindAssemblyResultObject(outFeat, result);
                        if (ff != null)
                        {
                            if (ff.CanChangeSize)
                            {
                                GeoPlane plane1 = new GeoPlane();
                                GeoPlane plane2 = new GeoPlane();
                                plane1.XYZIJK(actPoint.X - actOpenlotBky.I * ff.MinimumSize / 2.0,
                                        actPoint.Y - actOpenlotBky.J * ff.MinimumSize / 2.0,
                                        actPoint.Z - actOpenlotBky.K * ff.MinimumSize / 2.0,
                                        actOpenlotBky.I, actOpenlotBky.J, actOpenlotBky.K);

                                plane2.XYZIJK(actPoint.X - actOpenlotBky.I * ff.MaximumSize / 2.0,
                                        actPoint.Y - actOpenlotBky.J * ff.MaximumSize / 2.0,
                                        actPoint.Z - actOpenlotBky.K * ff.MaximumSize / 2.0,
                                        actOpenlotBky.I, actOpenlotBky.J, actOpenlotBky.K);
                                GeoVector actDir = new GeoVector(nomPoint, nomCenter);
                                if (actDir.Dot(vdir) < 0.0)
                                {
                                    upperActPlane = plane1;
                                    ff.EvaluatedSize = ff.MinimumSize;
                                    ff.CanChangeSize = false;
                                    actOpenS.XYZIJK(actOpenS.X, actOpenS.Y, actOpenS.Z,
                                        actOpenS.I, actOpenS.J, actOpenS.K,
                                        ff.MinimumSize);
                                    strOpenS.SetActOpenSlot(actOpenS);
                                    double shift1 = (ff.MaximumSize + ff.MinimumSize) / 2 -
                                        nomOpenS.Width;
                                    double shift2 = shift1 / 2;
                                    ff.NominalShift += shift2;

                                    // Calcula el desplazamiento del punto del renglon para compensar
                                    // dado que no es simetrico
                                    double desp = (ff.MaximumSize - ff.MinimumSize)/4.0;
                                    ff.MovementDistance -= (desp + shift2);
                                    ff.ChainReferences++;
                                    if (ff.SizeDimension != null && !ff.ContributingAnnotations.Contains(ff.SizeDimension))
                                    {
                                        ff.ContributingAnnotations.Add(ff.SizeDimension);
                                    }
                                }
                                else
                                {
                                    upperActPlane = plane2;
                                    ff.EvaluatedSize = ff.MaximumSize;
                                    ff.CanChangeSize = false;
                                    actOpenS.XYZIJK(actOpenS.X, actOpenS.Y, actOpenS.Z,
                                        actOpenS.I, actOpenS.J, actOpenS.K,
                                        ff.MaximumSize);
                                    strOpenS.SetActOpenSlot(actOpenS);
                                    double shift1 = (ff.MaximumSize + ff.MinimumSize) / 2 -
                                        nomOpenS.Width;
                                    double shift2 = shift1 / 2;
                                    ff.NominalShift += shift2;

                                    // Calcula el desplazamiento del punto del renglon para compensar
                                    // dado que no es simetrico
                                    double desp = (ff.MaximumSize - ff.MinimumSize)/4.0;
                                    ff.MovementDistance += (desp + shift2);
                                    ff.ChainReferences++;
                                    if (ff.SizeDimension != null && !ff.ContributingAnnotations.Contains(ff.SizeDimension))
                                    {
                                        ff.ContributingAnnotations.Add(ff.SizeDimension);
                                    }
                                }
                            }
                        }
                    }

                    if (upperActPlane.IsValid)
                    {
                        inpn = GeoPoint.Project(nomCenter, upperActPlane);
                        nLine.XYZIJK(inpn.X, inpn.Y, inpn.Z, upOSDir.I, upOSDir.J,
                            upOSDir.K);
                        outLine.SetActLine(nLine);
                        outLine.SetActNormal(new GeoUnitVector(upperActPlane.I,
                            upperActPlane.J, upperActPlane.K));
                    }
                    outLine.SetNomOrigin(new GeoPoint(upperOpenSPlane.X, upperOpenSPlane.Y, upperOpenSPlane.Z));
                    outLine.SetNomNormal(new GeoUnitVector(upperOpenSPlane.I, upperOpenSPlane.J,
                        upperOpenSPlane.K));
                    outLine.NomLength = strOpenS.NomHeight;
                    createdFeats.Add(outLine);
                    outFeat = outLine;
                }
            }
            else if (outFeat is GdtCompoundWidth)
            {
                // Compound width: read through its nominal and actual open-slot shapes and handled
                // like an open slot. The resized actual is written back through
                // TaCreateActuals.SetActualCompoundWidth.
                GdtCompoundWidth strCompWidth = outFeat as GdtCompoundWidth;
                GeoOpenSlot nomOpenS = strCompWidth.GetNomCompoundWidth();
                GeoOpenSlot actOpenS = strCompWidth.GetActCompoundWidth();

                GeoUnitVector nomOpenlotBky =
                    new GeoUnitVector(nomOpenS.I, nomOpenS.J, nomOpenS.K);
                GeoUnitVector actOpenlotBky =
                    new GeoUnitVector(actOpenS.I, actOpenS.J, actOpenS.K);

                GeoUnitVector nomOpenlotDir = strCompWidth.GetNomLongitude();

                GeoPoint nomPoint = new GeoPoint(nomOpenS.X, nomOpenS.Y, nomOpenS.Z);
                GeoPoint actPoint = new GeoPoint(actOpenS.X, actOpenS.Y, actOpenS.Z);
                GeoPlane lowOpenSPlane = new GeoPlane();

                lowOpenSPlane.XYZIJK(nomPoint.X + nomOpenlotBky.I * nomOpenS.Width / 2.0,
                    nomPoint.Y + nomOpenlotBky.J * nomOpenS.Width / 2.0,
                    nomPoint.Z + nomOpenlotBky.K * nomOpenS.Width / 2.0,
                    nomOpenlotBky.I, nomOpenlotBky.J, nomOpenlotBky.K);

                GeoPlane lowActPlane = new GeoPlane();
                lowActPlane.XYZIJK(actPoint.X + actOpenlotBky.I * actOpenS.Width / 2.0,
                    actPoint.Y + actOpenlotBky.J * actOpenS.Width / 2.0,
                    actPoint.Z + actOpenlotBky.K * actOpenS.Width / 2.0,
                    actOpenlotBky.I, actOpenlotBky.J, actOpenlotBky.K);

                GeoPlane upperOpenSPlane = new GeoPlane();
                upperOpenSPlane.XYZIJK(nomPoint.X - nomOpenlotBky.I * nomOpenS.Width / 2.0,
                    nomPoint.Y - nomOpenlotBky.J * nomOpenS.Width / 2.0,
                    nomPoint.Z - nomOpenlotBky.K * nomOpenS.Width / 2.0,
                    nomOpenlotBky.I, nomOpenlotBky.J, nomOpenlotBky.K);

                GeoPlane upperActPlane = new GeoPlane();
                upperActPlane.XYZIJK(actPoint.X - actOpenlotBky.I * actOpenS.Width / 2.0,
                    actPoint.Y - actOpenlotBky.J * actOpenS.Width / 2.0,
                    actPoint.Z - actOpenlotBky.K * actOpenS.Width / 2.0,
                    actOpenlotBky.I, actOpenlotBky.J, actOpenlotBky.K);

                // Calculo de que lado del ancho es mas conveniente
                double lowDist = lowOpenSPlane.Distance(nomCenter);
                // Only the two nominal side-plane distances decide the side, with ties going to
                // the + side.
                double upDist = upperOpenSPlane.Distance(nomCenter);

                GeoUnitVector lowOSDir = nomOpenlotBky.Cross(
                    new GeoUnitVector(nomVector.I, nomVector.J, nomVector.K)).Cross(nomOpenlotBky);
                GeoUnitVector upOSDir = actOpenlotBky.Cross(
                    new GeoUnitVector(nomVector.I, nomVector.J, nomVector.K)).Cross(actOpenlotBky);

                if (lowDist <= upDist)
                {
                    GdtLine outLine = new GdtLine();
                    GeoLine nLine = new GeoLine();
                    GeoPoint inpn = GeoPoint.Project(nomCenter, lowOpenSPlane);
                    if (inpn == null) return null;
                    nLine.XYZIJK(inpn.X, inpn.Y, inpn.Z, lowOSDir.I, lowOSDir.J, lowOSDir.K);

                    outLine.SetNomLine(nLine);

                    if (direction != null && result != null)
                    {
                        GeoVector vdir = new GeoVector(direction.I, direction.J, direction.K);

                        TaAssemblyFeature ff =
                            FindAssemblyResultObject(outFeat, result);
                        if (ff != null)
                        {
                            if (ff.CanChangeSize)
                            {
                                GeoPlane plane1 = new GeoPlane();
                                GeoPlane plane2 = new GeoPlane();
                                plane1.XYZIJK(actPoint.X + actOpenlotBky.I * ff.MinimumSize / 2.0,
                                        actPoint.Y + actOpenlotBky.J * ff.MinimumSize / 2.0,
                                        actPoint.Z + actOpenlotBky.K * ff.MinimumSize / 2.0,
                                        actOpenlotBky.I, actOpenlotBky.J, actOpenlotBky.K);

                                plane2.XYZIJK(actPoint.X + actOpenlotBky.I * ff.MaximumSize / 2.0,
                                        actPoint.Y + actOpenlotBky.J * ff.MaximumSize / 2.0,
                                        actPoint.Z + actOpenlotBky.K * ff.MaximumSize / 2.0,
                                        actOpenlotBky.I, actOpenlotBky.J, actOpenlotBky.K);
                                GeoVector actDir = new GeoVector(nomPoint, nomCenter);
                                if (actDir.Dot(vdir) < 0.0)
                                {
                                    lowActPlane = plane1;
                                    ff.EvaluatedSize = ff.MinimumSize;
                                    ff.CanChangeSize = false;
                                    actOpenS.XYZIJK(actOpenS.X, actOpenS.Y, actOpenS.Z,
                                        actOpenS.I, actOpenS.J, actOpenS.K,
                                        ff.MinimumSize);
                                    // The resized shape is handed to TaCreateActuals rather than
                                    // set directly on the compound width.
                                    TaCreateActuals.SetActualCompoundWidth(strCompWidth,
                                        actOpenS);
                                    double shift1 = (ff.MaximumSize + ff.MinimumSize) / 2 -
                                        nomOpenS.Width;
                                    double shift2 = shift1 / 2;
                                    ff.NominalShift += shift2;

                                    // Calcula el desplazamiento del punto del renglon para compensar
                                    // dado que no es simetrico
                                    double desp = (ff.MaximumSize - ff.MinimumSize)/4.0;
                                    ff.MovementDistance -= (desp + shift2);
                                    ff.ChainReferences++;
                                    if (ff.SizeDimension != null && !ff.ContributingAnnotations.Contains(ff.SizeDimension))
                                    {
                                        ff.ContributingAnnotations.Add(ff.SizeDimension);
                                    }
                                }
                                else
                                {
                                    lowActPlane = plane2;
                                    ff.EvaluatedSize = ff.MaximumSize;
                                    ff.CanChangeSize = false;
                                    actOpenS.XYZIJK(actOpenS.X, actOpenS.Y, actOpenS.Z,
                                        actOpenS.I, actOpenS.J, actOpenS.K,
                                        ff.MaximumSize);
                                    TaCreateActuals.SetActualCompoundWidth(strCompWidth,
                                        actOpenS);
                                    double shift1 = (ff.MaximumSize + ff.MinimumSize) / 2 -
                                        nomOpenS.Width;
                                    double shift2 = shift1 / 2;
                                    ff.NominalShift += shift2;

                                    // Calcula el desplazamiento del punto del renglon para compensar
                                    // dado que no es simetrico
                                    double desp = (ff.MaximumSize - ff.MinimumSize)/4.0;
                                    ff.MovementDistance += (desp + shift2);
                                    ff.ChainReferences++;
                                    if (ff.SizeDimension != null && !ff.ContributingAnnotations.Contains(ff.SizeDimension))
                                    {
                                        ff.ContributingAnnotations.Add(ff.SizeDimension);
                                    }
                                }
                            }
                        }
                    }

                    if (lowActPlane.IsValid)
                    {
                        inpn = GeoPoint.Project(nomCenter, lowActPlane);
                        nLine.XYZIJK(inpn.X, inpn.Y, inpn.Z, upOSDir.I, upOSDir.J,
                            upOSDir.K);
                        outLine.SetActLine(nLine);
                        outLine.SetActNormal(new GeoUnitVector(lowActPlane.I,
                            lowActPlane.J, lowActPlane.K));
                    }
                    outLine.SetNomOrigin(new GeoPoint(lowOpenSPlane.X, lowOpenSPlane.Y, lowOpenSPlane.Z));
                    outLine.SetNomNormal(new GeoUnitVector(lowOpenSPlane.I, lowOpenSPlane.J,
                        lowOpenSPlane.K));
                    // The compound width's nominal height becomes the line's nominal length.
                    outLine.NomLength = strCompWidth.NomHeight;
                    createdFeats.Add(outLine);
                    outFeat = outLine;
                }
                else
                {
                    GdtLine outLine = new GdtLine();
                    GeoLine nLine = new GeoLine();
                    GeoPoint inpn = GeoPoint.Project(nomCenter, upperOpenSPlane);
                    if (inpn == null) return null;
                    nLine.XYZIJK(inpn.X, inpn.Y, inpn.Z, lowOSDir.I, lowOSDir.J, lowOSDir.K);

                    outLine.SetNomLine(nLine);

                    if (direction != null && result != null)
                    {
                        GeoVector vdir = new GeoVector(direction.I, direction.J, direction.K);

                        TaAssemblyFeature ff =
                            FindAssemblyResultObject(outFeat, result);
                        if (ff != null)
                        {
                            if (ff.CanChangeSize)
                            {
                                GeoPlane plane1 = new GeoPlane();
                                GeoPlane plane2 = new GeoPlane();
                                plane1.XYZIJK(actPoint.X - actOpenlotBky.I * ff.MinimumSize / 2.0,
                                        actPoint.Y - actOpenlotBky.J * ff.MinimumSize / 2.0,
                                        actPoint.Z - actOpenlotBky.K * ff.MinimumSize / 2.0,
                                        actOpenlotBky.I, actOpenlotBky.J, actOpenlotBky.K);

                                plane2.XYZIJK(actPoint.X - actOpenlotBky.I * ff.MaximumSize / 2.0,
                                        actPoint.Y - actOpenlotBky.J * ff.MaximumSize / 2.0,
                                        actPoint.Z - actOpenlotBky.K * ff.MaximumSize / 2.0,
                                        actOpenlotBky.I, actOpenlotBky.J, actOpenlotBky.K);
                                GeoVector actDir = new GeoVector(nomPoint, nomCenter);
                                if (actDir.Dot(vdir) < 0.0)
                                {
                                    upperActPlane = plane1;
                                    ff.EvaluatedSize = ff.MinimumSize;
                                    ff.CanChangeSize = false;
                                    actOpenS.XYZIJK(actOpenS.X, actOpenS.Y, actOpenS.Z,
                                        actOpenS.I, actOpenS.J, actOpenS.K,
                                        ff.MinimumSize);
                                    TaCreateActuals.SetActualCompoundWidth(strCompWidth,
                                        actOpenS);
                                    double shift1 = (ff.MaximumSize + ff.MinimumSize) / 2 -
                                        nomOpenS.Width;
                                    double shift2 = shift1 / 2;
                                    ff.NominalShift += shift2;

                                    // Calcula el desplazamiento del punto del renglon para compensar
                                    // dado que no es simetrico
                                    double desp = (ff.MaximumSize - ff.MinimumSize)/4.0;
                                    ff.MovementDistance -= (desp + shift2);
                                    ff.ChainReferences++;
                                    if (ff.SizeDimension != null && !ff.ContributingAnnotations.Contains(ff.SizeDimension))
                                    {
                                        ff.ContributingAnnotations.Add(ff.SizeDimension);
                                    }
                                }
                                else
                                {
                                    upperActPlane = plane2;
                                    ff.EvaluatedSize = ff.MaximumSize;
                                    ff.CanChangeSize = false;
                                    actOpenS.XYZIJK(actOpenS.X, actOpenS.Y, actOpenS.Z,
                                        actOpenS.I, actOpenS.J, actOpenS.K,
                                        ff.MaximumSize);
                                    TaCreateActuals.SetActualCompoundWidth(strCompWidth,
                                        actOpenS);
                                    double shift1 = (ff.MaximumSize + ff.MinimumSize) / 2 -
                                        nomOpenS.Width;
                                    double shift2 = shift1 / 2;
                                    ff.NominalShift += shift2;

                                    // Calcula el desplazamiento del punto del renglon para compensar
                                    // dado que no es simetrico
                                    double desp = (ff.MaximumSize - ff.MinimumSize)/4.0;
                                    ff.MovementDistance += (desp + shift2);
                                    ff.ChainReferences++;
                                    if (ff.SizeDimension != null && !ff.ContributingAnnotations.Contains(ff.SizeDimension))
                                    {
                                        ff.ContributingAnnotations.Add(ff.SizeDimension);
                                    }
                                }
                            }
                        }
                    }

                    if (upperActPlane.IsValid)
                    {
                        inpn = GeoPoint.Project(nomCenter, upperActPlane);
                        nLine.XYZIJK(inpn.X, inpn.Y, inpn.Z, upOSDir.I, upOSDir.J,
                            upOSDir.K);
                        outLine.SetActLine(nLine);
                        outLine.SetActNormal(new GeoUnitVector(upperActPlane.I,
                            upperActPlane.J, upperActPlane.K));
                    }
                    outLine.SetNomOrigin(new GeoPoint(upperOpenSPlane.X, upperOpenSPlane.Y, upperOpenSPlane.Z));
                    outLine.SetNomNormal(new GeoUnitVector(upperOpenSPlane.I, upperOpenSPlane.J,
                        upperOpenSPlane.K));
                    outLine.NomLength = strCompWidth.NomHeight;
                    createdFeats.Add(outLine);
                    outFeat = outLine;
                }
            }
            else if (outFeat is GdtCompoundWedge)
            {
                // Wedge: two flank planes pass through the wedge origin. Their normals are the
                // symmetry vector rotated by plus and minus half the wedge angle about the
                // symmetry vector crossed with the wedge direction, and the nearer nominal flank
                // is used.
                GdtCompoundWedge cwe = outFeat as GdtCompoundWedge;
                GeoWedge nWe = cwe.GetNomCompoundWedge();
                GeoWedge aWe = cwe.GetActCompoundWedge();

                GeoUnitVector nWeSym = new GeoUnitVector(nWe.I, nWe.J, nWe.K);
                GeoUnitVector aWeSym = new GeoUnitVector(aWe.I, aWe.J, aWe.K);
                GeoPoint origNomPoint = new GeoPoint(nWe.X, nWe.Y, nWe.Z);
                GeoPoint origActPoint = new GeoPoint(aWe.X, aWe.Y, aWe.Z);
                GeoPlane symPlane = new GeoPlane();

                GeoUnitVector nomRotNormal =
                    nWeSym.Cross(new GeoUnitVector(nWe.DirectionI, nWe.DirectionJ, nWe.DirectionK));
                GeoUnitVector actRotNormal =
                    aWeSym.Cross(new GeoUnitVector(aWe.DirectionI, aWe.DirectionJ, aWe.DirectionK));

                // Rotating by Angle/2 each way splits the wedge angle symmetrically. An angle A
                // gives flank normals A/2 on either side of the symmetry vector.
                GeoUnitVector nomSym1 = nWeSym.RotateAbout(nomRotNormal, nWe.Angle / 2.0);
                GeoUnitVector nomSym2 = nWeSym.RotateAbout(nomRotNormal, -nWe.Angle / 2.0);
                GeoUnitVector actSym1 = aWeSym.RotateAbout(actRotNormal, aWe.Angle / 2.0);
                GeoUnitVector actSym2 = aWeSym.RotateAbout(actRotNormal, -aWe.Angle / 2.0);

                symPlane.XYZIJK(origNomPoint.X, origNomPoint.Y, origNomPoint.Z,
                    nomSym1.I, nomSym1.J, nomSym1.K);

                GeoPlane origActPlane = new GeoPlane();
                origActPlane.XYZIJK(origActPoint.X, origActPoint.Y, origActPoint.Z,
                    actSym1.I, actSym1.J, actSym1.K);

                GeoPlane symPlane2 = new GeoPlane();
                symPlane2.XYZIJK(origNomPoint.X, origNomPoint.Y, origNomPoint.Z,
                    nomSym2.I, nomSym2.J, nomSym2.K);

                GeoPlane actPlane2 = new GeoPlane();
                actPlane2.XYZIJK(origActPoint.X, origActPoint.Y, origActPoint.Z,
                    actSym2.I, actSym2.J, actSym2.K);

                // Each distance is from the contact to a nominal flank plane, and ties go to the
                // first flank.
                double distance1 = symPlane.Distance(nomCenter);
                double distance2 = symPlane2.Distance(nomCenter);
                // nomFlatBis and actFlatBis are the contact vector made perpendicular to the
                // nominal and actual symmetry vectors.
                GeoUnitVector nomFlatBis = nWeSym.Cross(
                    new GeoUnitVector(nomVector.I, nomVector.J, nomVector.K)).Cross(nWeSym);
                GeoUnitVector actFlatBis = aWeSym.Cross(
                    new GeoUnitVector(nomVector.I, nomVector.J, nomVector.K)).Cross(aWeSym);

                if (distance1 <= distance2)
                {
                    GdtLine outLine = new GdtLine();
                    GeoLine nLine = new GeoLine();
                    // The nominal line passes through the contact's foot on the first nominal
                    // flank.
                    GeoPoint inpn = GeoPoint.Project(nomCenter, symPlane);
                    if (inpn == null) return null;
                    nLine.XYZIJK(inpn.X, inpn.Y, inpn.Z, nomFlatBis.I, nomFlatBis.J, nomFlatBis.K);

                    outLine.SetNomLine(nLine);

                    if (direction != null && result != null)
                    {
                        GeoVector vdir = new GeoVector(direction.I, direction.J, direction.K);

                        TaAssemblyFeature ff =
                            FindAssemblyResultObject(outFeat, result);
                    }

                    // The actual line is built on the matching actual flank when that plane is
                    // valid.
                    if (origActPlane.IsValid)
                    {
                        inpn = GeoPoint.Project(nomCenter, origActPlane);
                        nLine.XYZIJK(inpn.X, inpn.Y, inpn.Z, actFlatBis.I, actFlatBis.J,
                            actFlatBis.K);
                        outLine.SetActLine(nLine);
                        outLine.SetActNormal(new GeoUnitVector(origActPlane.I,
                            origActPlane.J, origActPlane.K));
                    }
                    outLine.SetNomOrigin(new GeoPoint(symPlane.X, symPlane.Y, symPlane.Z));
                    outLine.SetNomNormal(new GeoUnitVector(symPlane.I, symPlane.J,
                        symPlane.K));
                    // Wedge lines take the wedge's nominal height as their nominal length.
                    outLine.NomLength = cwe.NomHeight;
                    createdFeats.Add(outLine);
                    outFeat = outLine;
                }
                else
                {
                    GdtLine outLine = new GdtLine();
                    GeoLine nLine = new GeoLine();
                    // Second flank: same construction on the − rotated planes.
                    GeoPoint inpn = GeoPoint.Project(nomCenter, symPlane2);
                    if (inpn == null) return null;
                    nLine.XYZIJK(inpn.X, inpn.Y, inpn.Z, nomFlatBis.I, nomFlatBis.J, nomFlatBis.K);

                    outLine.SetNomLine(nLine);

                    if (direction != null && result != null)
                    {
                        GeoVector vdir = new GeoVector(direction.I, direction.J, direction.K);

                        TaAssemblyFeature ff =
                            FindAssemblyResultObject(outFeat, result);
                    }

                    if (actPlane2.IsValid)
                    {
                        inpn = GeoPoint.Project(nomCenter, actPlane2);
                        nLine.XYZIJK(inpn.X, inpn.Y, inpn.Z, actFlatBis.I, actFlatBis.J,
                            actFlatBis.K);
                        outLine.SetActLine(nLine);
                        outLine.SetActNormal(new GeoUnitVector(actPlane2.I,
                            actPlane2.J, actPlane2.K));
                    }
                    outLine.SetNomOrigin(new GeoPoint(symPlane2.X, symPlane2.Y, symPlane2.Z));
                    outLine.SetNomNormal(new GeoUnitVector(symPlane2.I, symPlane2.J,
                        symPlane2.K));
                    outLine.NomLength = cwe.NomHeight;
                    createdFeats.Add(outLine);
                    outFeat = outLine;
                }
            }
            else if (outFeat is GdtSimpleCircle)
            {
                // Circle: the tangent plane lies at the circle edge facing the contact. Its normal
                // is the in-plane direction from the contact toward the circle centre.
                GdtSimpleCircle cwe = outFeat as GdtSimpleCircle;
                GeoCircle nWe = cwe.GetNomCircle();
                GeoCircle aWe = cwe.GetActCircle();

                GeoUnitVector normNom = new GeoUnitVector(nWe.I, nWe.J, nWe.K);
                GeoUnitVector normAct = new GeoUnitVector(aWe.I, aWe.J, aWe.K);
                GeoPoint nomCircleCenter = new GeoPoint(nWe.X, nWe.Y, nWe.Z);
                GeoPoint actCircleCenter = new GeoPoint(aWe.X, aWe.Y, aWe.Z);

                // The vector from the contact to the centre is reduced to its part lying in the
                // circle's plane. With centre at the origin, radius 5, normal (0,0,1) and contact
                // at (10,0,0), it is (-1,0,0).
                GeoUnitVector vecAxis = normNom.Cross(new GeoUnitVector(nomCenter,
                    nomCircleCenter)).Cross(normNom);
                vecAxis.Cross(normNom);
                // The actual axis direction is the nominal one made perpendicular to the actual
                // circle normal.
                GeoUnitVector vecAxisAct = normAct.Cross(vecAxis).Cross(normAct);

                GeoPlane plnOutNom = new GeoPlane();
                // The plane point is the centre minus the direction times R. In the example that
                // is (5,0,0), the edge nearest the contact.
                plnOutNom.XYZIJK(nomCircleCenter.X - vecAxis.I * nWe.R,
                    nomCircleCenter.Y - vecAxis.J * nWe.R,
                    nomCircleCenter.Z - vecAxis.K * nWe.R,
                    vecAxis.I, vecAxis.J, vecAxis.K);
                GeoPlane plnOutAct = new GeoPlane();
                plnOutAct.XYZIJK(actCircleCenter.X - vecAxisAct.I * aWe.R,
                    actCircleCenter.Y - vecAxisAct.J * aWe.R,
                    actCircleCenter.Z - vecAxisAct.K * aWe.R,
                    vecAxisAct.I, vecAxisAct.J, vecAxisAct.K);

                GdtLine outLine = new GdtLine();
                GeoLine nLine = new GeoLine();

                GeoPoint inpn = GeoPoint.Project(nomCenter, plnOutNom);
                if (inpn == null) return null;
                // The nominal line runs along the circle normal through the contact's foot on that
                // edge plane, with a nominal length of zero.
                nLine.XYZIJK(inpn.X, inpn.Y, inpn.Z, normNom.I, normNom.J, normNom.K);

                outLine.SetNomLine(nLine);

                if (direction != null && result != null)
                {
                    GeoVector vdir = new GeoVector(direction.I, direction.J, direction.K);

                    TaAssemblyFeature ff =
                        FindAssemblyResultObject(outFeat, result);
                    if (ff != null)
                    {
                        if (ff.CanChangeSize)
                        {
                            GeoPlane plane1 = new GeoPlane();
                            GeoPlane plane2 = new GeoPlane();
                            // Sizing planes lie half a limit from the actual centre on the contact
                            // side. Sizes here are diameters.
                            plane1.XYZIJK(actCircleCenter.X - vecAxisAct.I * ff.MinimumSize / 2.0,
                                    actCircleCenter.Y - vecAxisAct.J * ff.MinimumSize / 2.0,
                                    actCircleCenter.Z - vecAxisAct.K * ff.MinimumSize / 2.0,
                                    vecAxisAct.I, vecAxisAct.J, vecAxisAct.K);

                            plane2.XYZIJK(actCircleCenter.X - vecAxisAct.I * ff.MaximumSize / 2.0,
                                    actCircleCenter.Y - vecAxisAct.J * ff.MaximumSize / 2.0,
                                    actCircleCenter.Z - vecAxisAct.K * ff.MaximumSize / 2.0,
                                    vecAxisAct.I, vecAxisAct.J, vecAxisAct.K);
                            GeoVector actDir = new GeoVector(nomCircleCenter, nomCenter);
                            if (actDir.Dot(vdir) < 0.0)
                            {
                                plnOutAct = plane1;
                                ff.EvaluatedSize = ff.MinimumSize;
                                ff.CanChangeSize = false;
                                // The actual radius becomes half the chosen limit. shift1
                                // subtracts the nominal diameter 2R, so limits of 19.8 and 20.2
                                // with R 10 give shift1 0 and desp 0.1, and the minimum side sets
                                // the radius to 9.9.
                                aWe.XYZIJKR(aWe.X, aWe.Y, aWe.Z, aWe.I, aWe.J, aWe.K,
                                    ff.MinimumSize / 2);
                                cwe.SetActCircle(aWe);
                                double shift1 = (ff.MaximumSize + ff.MinimumSize) / 2.0 - nWe.R * 2;
                                double shift2 = shift1 / 2;
                                ff.NominalShift += shift2;
                                double desp = (ff.MaximumSize - ff.MinimumSize) / 4.0;
                                ff.MovementDistance -= (desp + shift2);
                                ff.ChainReferences++;
                                if (ff.SizeDimension != null && !ff.ContributingAnnotations.Contains(ff.SizeDimension))
                                {
                                    ff.ContributingAnnotations.Add(ff.SizeDimension);
                                }
                            }
                            else
                            {
                                plnOutAct = plane2;
                                ff.EvaluatedSize = ff.MaximumSize;
                                ff.CanChangeSize = false;
                                aWe.XYZIJKR(aWe.X, aWe.Y, aWe.Z, aWe.I, aWe.J, aWe.K,
                                    ff.MaximumSize / 2);
                                cwe.SetActCircle(aWe);
                                double shift1 = (ff.MaximumSize + ff.MinimumSize) / 2.0 - nWe.R * 2;
                                double shift2 = shift1 / 2;
                                ff.NominalShift += shift2;
                                double desp = (ff.MaximumSize - ff.MinimumSize) / 4.0;
                                ff.MovementDistance += (desp + shift2);
                                ff.ChainReferences++;
                                if (ff.SizeDimension != null && !ff.ContributingAnnotations.Contains(ff.SizeDimension))
                                {
                                    ff.ContributingAnnotations.Add(ff.SizeDimension);
                                }
                            }
                        }
                    }
                }

                // The actual line follows the actual circle normal through the contact's foot on
                // the chosen actual plane.
                if (plnOutAct.IsValid)
                {
                    inpn = GeoPoint.Project(nomCenter, plnOutAct);
                    nLine.XYZIJK(inpn.X, inpn.Y, inpn.Z, normAct.I, normAct.J, normAct.K);
                    outLine.SetActLine(nLine);
                    outLine.SetActNormal(new GeoUnitVector(plnOutAct.I,
                        plnOutAct.J, plnOutAct.K));
                }
                outLine.SetNomOrigin(new GeoPoint(plnOutNom.X, plnOutNom.Y, plnOutNom.Z));
                outLine.SetNomNormal(new GeoUnitVector(plnOutNom.I, plnOutNom.J,
                    plnOutNom.K));
                outLine.NomLength = 0.0;
                createdFeats.Add(outLine);
                outFeat = outLine;

            }
            else if (outFeat is GdtSimpleCylinder)
            {
                // Cylinder: the same edge-plane construction as the circle, around the axis. When
                // fromPlane is set, actCenter orients the plane and places the nominal line.
                GdtSimpleCylinder cwe = outFeat as GdtSimpleCylinder;
                GeoCylinder nWe = cwe.GetNomCylinder();
                GeoCylinder aWe = cwe.GetActCylinder();

                GeoUnitVector normNom = new GeoUnitVector(nWe.I, nWe.J, nWe.K);
                GeoUnitVector normAct = new GeoUnitVector(aWe.I, aWe.J, aWe.K);
                GeoPoint nomCircleCenter = new GeoPoint(nWe.X, nWe.Y, nWe.Z);
                GeoPoint actCircleCenter = new GeoPoint(aWe.X, aWe.Y, aWe.Z);

                // The vector from the contact centre to the cylinder point is reduced to its part
                // perpendicular to the nominal axis.
                GeoUnitVector vecAxis = normNom.Cross(new GeoUnitVector(
                    (fromPlane ? actCenter : nomCenter), nomCircleCenter)).Cross(normNom);
                GeoUnitVector vecAxisAct = normAct.Cross(vecAxis).Cross(normAct);

                GeoPlane plnOutNom = new GeoPlane();
                // The nominal tangent plane lies one nominal radius from the axis point toward the
                // contact.
                plnOutNom.XYZIJK(nomCircleCenter.X - vecAxis.I * nWe.R,
                    nomCircleCenter.Y - vecAxis.J * nWe.R,
                    nomCircleCenter.Z - vecAxis.K * nWe.R,
                    vecAxis.I, vecAxis.J, vecAxis.K);
                GeoPlane plnOutAct = new GeoPlane();
                plnOutAct.XYZIJK(actCircleCenter.X - vecAxisAct.I * aWe.R,
                    actCircleCenter.Y - vecAxisAct.J * aWe.R,
                    actCircleCenter.Z - vecAxisAct.K * aWe.R,
                    vecAxisAct.I, vecAxisAct.J, vecAxisAct.K);

                // hace el cálculo para ver el lado que corresponde poner
                // de forma que acerque el resultado a las nominal cuando hay
                // dimensionamiento del elemento
                if (direction != null && result != null)
                {
                    // For cylinders, the usual sign test can be overridden by a conflicting
                    // tangent cylinder in the same datum list.
                    GeoVector vdir = new GeoVector(direction.I, direction.J, direction.K);

                    TaAssemblyFeature ff =
                        FindAssemblyResultObject(outFeat, result);
                    if (ff != null)
                    {
                        if (ff.CanChangeSize)
                        {
                            GeoPlane plane1 = new GeoPlane();
                            GeoPlane plane2 = new GeoPlane();
                            plane1.XYZIJK(actCircleCenter.X - vecAxisAct.I * ff.MinimumSize / 2.0,
                                    actCircleCenter.Y - vecAxisAct.J * ff.MinimumSize / 2.0,
                                    actCircleCenter.Z - vecAxisAct.K * ff.MinimumSize / 2.0,
                                    vecAxisAct.I, vecAxisAct.J, vecAxisAct.K);


                            plane2.XYZIJK(actCircleCenter.X - vecAxisAct.I * ff.MaximumSize / 2.0,
                                    actCircleCenter.Y - vecAxisAct.J * ff.MaximumSize / 2.0,
                                    actCircleCenter.Z - vecAxisAct.K * ff.MaximumSize / 2.0,
                                    vecAxisAct.I, vecAxisAct.J, vecAxisAct.K);
                            GeoVector actDir = new GeoVector(nomCircleCenter, nomCenter);
                            // useMin starts from the sign of the centre-to-contact vector dotted
                            // with the direction. A negative value means minimum.
                            bool useMin = actDir.Dot(vdir) < 0.0;
                            bool existedOwnPrimary = false;

                            // Only a non-empty list is scanned. With calls from Construct,
                            // pstfeats is the list pf came from, so it is never empty there.
                            if (pstfeats.Count > 0)
                            {
                                // se busca si hay algún tangente que tenga 
                                // prioridad primaria en su cálculo
                                for (int i = 0; i < pstfeats.Count; i++)
                                {
                                    // Only tangent cylinder entries whose assembly entry can still
                                    // change size are considered.
                                    if (pstfeats[i].IsTangent &&
                                       pstfeats[i].Feature is GdtSimpleCylinder)
                                    {
                                        TaAssemblyFeature tasty =
                                            FindAssemblyResultObject(pstfeats[i].Feature, result);
                                        if (tasty != null && tasty.CanChangeSize)
                                        {
                                            GeoCylinder cilTg =
                                                (pstfeats[i].Feature as GdtSimpleCylinder).GetNomCylinder();
                                            // cilvec runs from that cylinder's nominal centre to
                                            // its stored tangent point.
                                            GeoVector cilvec = new GeoVector(
                                                new GeoPoint(cilTg.X, cilTg.Y, cilTg.Z),
                                                pstfeats[i].TangentPoint);
                                            // A conflict is a cylinder whose side relative to the
                                            // direction is the opposite of this contact's side.
                                            // The first one found ends the search.
                                            if (!useMin && cilvec.Dot(vdir) < 0.0 
                                                || useMin && !(cilvec.Dot(vdir) < 0.0))
                                            {
                                                existedOwnPrimary = true;
                                                break;
                                            }
                                        }
                                    }
                                }

                                if (existedOwnPrimary)
                                {
                                    // On a conflict the geometry no longer decides:
                                    // TaComputeType.Minimum selects the minimum limit and any
                                    // other type selects the maximum.
                                    useMin = type == TaComputeType.Minimum;
                                }
                            }

                            if (useMin)
                            {
                                plnOutAct = plane1;
                                ff.EvaluatedSize = ff.MinimumSize;
                                ff.CanChangeSize = false;
                                // The actual cylinder radius is set to half the chosen limit and
                                // stored through SetActCylinder, using the same bookkeeping as the
                                // circle.
                                aWe.XYZIJKR(aWe.X, aWe.Y, aWe.Z, aWe.I, aWe.J, aWe.K,
                                    ff.MinimumSize / 2.0);
                                cwe.SetActCylinder(aWe);
                                double shift1 = (ff.MaximumSize + ff.MinimumSize) / 2.0 - nWe.R * 2;
                                double shift2 = shift1 / 2;
                                ff.NominalShift += shift2;
                                double desp = (ff.MaximumSize - ff.MinimumSize) / 4.0;
                                ff.MovementDistance -= (desp + shift2);
                                ff.ChainReferences++;
                                if (ff.SizeDimension != null && !ff.ContributingAnnotations.Contains(ff.SizeDimension))
                                {
                                    ff.ContributingAnnotations.Add(ff.SizeDimension);
                                }
                            }
                            else
                            {
                                plnOutAct = plane2;
                                ff.EvaluatedSize = ff.MaximumSize;
                                ff.CanChangeSize = false;
                                aWe.XYZIJKR(aWe.X, aWe.Y, aWe.Z, aWe.I, aWe.J, aWe.K,
                                    ff.MaximumSize / 2.0);
                                cwe.SetActCylinder(aWe);
                                double shift1 = (ff.MaximumSize + ff.MinimumSize) / 2.0 - nWe.R * 2;
                                double shift2 = shift1 / 2;
                                ff.NominalShift += shift2;
                                double desp = (ff.MaximumSize - ff.MinimumSize) / 4.0;
                                ff.MovementDistance += (desp + shift2);
                                ff.ChainReferences++;
                                if (ff.SizeDimension != null && !ff.ContributingAnnotations.Contains(ff.SizeDimension))
                                {
                                    ff.ContributingAnnotations.Add(ff.SizeDimension);
                                }
                            }
                        }
                    }
                }

                // For a V-block contact the result is a new GdtCylinder that carries the nominal
                // and actual cylinders. The actual one is read after the sizing block, so it
                // includes any radius fixed above.
                if (hasTangentVBlock)
                {
                    GdtSimpleCylinder strCylinder = outFeat as GdtSimpleCylinder;
                    GeoCylinder nomCyl = strCylinder.GetNomCylinder();
                    GeoCylinder actCyl = strCylinder.GetActCylinder();
                    GdtCylinder outCyl = new GdtCylinder();
                    GeoPlane nTop = null;
                    GeoPlane nBottom = null;

                    // Top and bottom planes are copied only from GdtCylinder or GdtBestfitCylinder
                    // sources. Other cylinder types leave both null.
                    if (strCylinder is GdtCylinder)
                    {
                        GdtCylinder cTemp = strCylinder as GdtCylinder;
                        nTop = cTemp.GetNomTop();
                        nBottom = cTemp.GetNomBottom();
                    }
                    else if (strCylinder is GdtBestfitCylinder)
                    {
                        GdtBestfitCylinder cTemp = strCylinder as GdtBestfitCylinder;
                        nTop = cTemp.GetNomTop();
                        nBottom = cTemp.GetNomBottom();
                    }
                    outCyl.SetNomCylinder(nomCyl);
                    outCyl.SetActCylinder(actCyl);
                    outCyl.SetNomBottom(nBottom);
                    outCyl.SetNomTop(nTop);

                    // The new cylinder is registered like a line and returned in place of the
                    // source. Construct then keeps the default datum usage because it is not a
                    // GdtLine.
                    createdFeats.Add(outCyl);
                    outFeat = outCyl;

                }
                else
                {
                    GdtLine outLine = new GdtLine();
                    GeoLine nLine = new GeoLine();

                    // The nominal foot uses actCenter when fromPlane is set and nomCenter
                    // otherwise. The actual foot below always uses nomCenter.
                    GeoPoint inpn = GeoPoint.Project((fromPlane ? actCenter : nomCenter), plnOutNom);
                    if (inpn == null) return null;
                    nLine.XYZIJK(inpn.X, inpn.Y, inpn.Z, normNom.I, normNom.J, normNom.K);

                    outLine.SetNomLine(nLine);
                    if (plnOutAct.IsValid)
                    {
                        inpn = GeoPoint.Project(nomCenter, plnOutAct);
                        nLine.XYZIJK(inpn.X, inpn.Y, inpn.Z, normAct.I, normAct.J, normAct.K);
                        outLine.SetActLine(nLine);
                        outLine.SetActNormal(new GeoUnitVector(plnOutAct.I,
                            plnOutAct.J, plnOutAct.K));
                    }
                    outLine.SetNomOrigin(new GeoPoint(plnOutNom.X, plnOutNom.Y, plnOutNom.Z));
                    outLine.SetNomNormal(new GeoUnitVector(plnOutNom.I, plnOutNom.J,
                        plnOutNom.K));
                    outLine.NomLength = 0.0;
                    createdFeats.Add(outLine);
                    outFeat = outLine;
                }
            }
            else if (outFeat is GdtSimpleSphere)
            {
                // Sphere: a tangent plane one radius from the centre, with vecAxis as its normal.
                // The line direction is the contact vector made perpendicular to that normal.
                GdtSimpleSphere cwe = outFeat as GdtSimpleSphere;
                GeoSphere nWe = cwe.GetNomSphere();
                GeoSphere aWe = cwe.GetActSphere();

                GeoPoint nomCircleCenter = new GeoPoint(nWe.X, nWe.Y, nWe.Z);
                GeoPoint actCircleCenter = new GeoPoint(aWe.X, aWe.Y, aWe.Z);

                GeoUnitVector vecAxis = new GeoUnitVector(nomCenter, nomCircleCenter);
                vecAxis.PerpVector();
                // The actual plane reuses the nominal direction through a clone, since a sphere
                // has no orientation of its own.
                GeoUnitVector vecAxisAct = vecAxis.Clone() as GeoUnitVector;

                GeoPlane plnOutNom = new GeoPlane();
                plnOutNom.XYZIJK(nomCircleCenter.X - vecAxis.I * nWe.R,
                    nomCircleCenter.Y - vecAxis.J * nWe.R,
                    nomCircleCenter.Z - vecAxis.K * nWe.R,
                    vecAxis.I, vecAxis.J, vecAxis.K);
                GeoPlane plnOutAct = new GeoPlane();
                plnOutAct.XYZIJK(actCircleCenter.X - vecAxisAct.I * aWe.R,
                    actCircleCenter.Y - vecAxisAct.J * aWe.R,
                    actCircleCenter.Z - vecAxisAct.K * aWe.R,
                    vecAxisAct.I, vecAxisAct.J, vecAxisAct.K);

                // gdir1 and gdir2 are the contact vector made perpendicular to the nominal and
                // actual plane normals.
                GeoUnitVector gdir1 =
                    vecAxis.Cross(new GeoUnitVector(nomVector.I, nomVector.J, nomVector.K)).Cross(vecAxis);
                GeoUnitVector gdir2 =
                    vecAxisAct.Cross(new GeoUnitVector(nomVector.I, nomVector.J, nomVector.K)).Cross(vecAxisAct);

                GdtLine outLine = new GdtLine();
                GeoLine nLine = new GeoLine();

                GeoPoint inpn = GeoPoint.Project(nomCenter, plnOutNom);
                if (inpn == null) return null;
                nLine.XYZIJK(inpn.X, inpn.Y, inpn.Z, gdir1.I, gdir1.J, gdir1.K);

                outLine.SetNomLine(nLine);

                if (direction != null && result != null)
                {
                    GeoVector vdir = new GeoVector(direction.I, direction.J, direction.K);

                    TaAssemblyFeature ff =
                        FindAssemblyResultObject(outFeat, result);
                    if (ff != null)
                    {
                        if (ff.CanChangeSize)
                        {
                            GeoPlane plane1 = new GeoPlane();
                            GeoPlane plane2 = new GeoPlane();
                            plane1.XYZIJK(actCircleCenter.X - vecAxisAct.I * ff.MinimumSize / 2.0,
                                    actCircleCenter.Y - vecAxisAct.J * ff.MinimumSize / 2.0,
                                    actCircleCenter.Z - vecAxisAct.K * ff.MinimumSize / 2.0,
                                    vecAxisAct.I, vecAxisAct.J, vecAxisAct.K);


                            plane2.XYZIJK(actCircleCenter.X - vecAxisAct.I * ff.MaximumSize / 2.0,
                                    actCircleCenter.Y - vecAxisAct.J * ff.MaximumSize / 2.0,
                                    actCircleCenter.Z - vecAxisAct.K * ff.MaximumSize / 2.0,
                                    vecAxisAct.I, vecAxisAct.J, vecAxisAct.K);
                            // The side is chosen from the vector from the nominal sphere centre to
                            // the contact.
                            GeoVector actDir = new GeoVector(nomCircleCenter, nomCenter);
                            if (actDir.Dot(vdir) < 0.0)
                            {
                                plnOutAct = plane1;
                                ff.EvaluatedSize = ff.MinimumSize;
                                ff.CanChangeSize = false;
                                // XYZR keeps the centre and sets the actual radius to half the
                                // chosen size. The diameter bookkeeping matches the circle.
                                aWe.XYZR(aWe.X, aWe.Y, aWe.Z,
                                    ff.MinimumSize / 2.0);
                                cwe.SetActSphere(aWe);
                                double shift1 = (ff.MaximumSize + ff.MinimumSize) / 2.0 - nWe.R * 2;
                                double shift2 = shift1 / 2;
                                ff.NominalShift += shift2;
                                double desp = (ff.MaximumSize - ff.MinimumSize) / 4.0;
                                ff.MovementDistance -= (desp + shift2);
                                ff.ChainReferences++;
                                if (ff.SizeDimension != null && !ff.ContributingAnnotations.Contains(ff.SizeDimension))
                                {
                                    ff.ContributingAnnotations.Add(ff.SizeDimension);
                                }
                            }
                            else
                            {
                                plnOutAct = plane2;
                                ff.EvaluatedSize = ff.MaximumSize;
                                ff.CanChangeSize = false;
                                aWe.XYZR(aWe.X, aWe.Y, aWe.Z,
                                    ff.MaximumSize / 2.0);
                                cwe.SetActSphere(aWe);
                                double shift1 = (ff.MaximumSize + ff.MinimumSize) / 2.0 - nWe.R * 2;
                                double shift2 = shift1 / 2;
                                ff.NominalShift += shift2;
                                double desp = (ff.MaximumSize - ff.MinimumSize) / 4.0;
                                ff.MovementDistance += (desp + shift2);
                                ff.ChainReferences++;
                                if (ff.SizeDimension != null && !ff.ContributingAnnotations.Contains(ff.SizeDimension))
                                {
                                    ff.ContributingAnnotations.Add(ff.SizeDimension);
                                }
                            }
                        }
                    }
                }



                if (plnOutAct.IsValid)
                {
                    inpn = GeoPoint.Project(nomCenter, plnOutAct);
                    nLine.XYZIJK(inpn.X, inpn.Y, inpn.Z, gdir2.I, gdir2.J, gdir2.K);
                    outLine.SetActLine(nLine);
                    outLine.SetActNormal(new GeoUnitVector(plnOutAct.I,
                        plnOutAct.J, plnOutAct.K));
                }
                // The nominal origin and normal come from the nominal tangent plane, and the
                // nominal length is zero.
                outLine.SetNomOrigin(new GeoPoint(plnOutNom.X, plnOutNom.Y, plnOutNom.Z));
                outLine.SetNomNormal(new GeoUnitVector(plnOutNom.I, plnOutNom.J,
                    plnOutNom.K));
                outLine.NomLength = 0.0;
                createdFeats.Add(outLine);
                outFeat = outLine;

            }
            else if (outFeat is GdtSimplePlane)
            {
                // Plane: for a V-block plane with valid planes and cylinder, this branch tries to
                // place the V-block cylinder where it touches two planes of the same list.
                // Otherwise it builds a GdtLine on the plane.
                Boolean fromCylinder = false;
                if (hasTangentVBlock)
                {
                    GdtSimplePlane sPlane = outFeat as GdtSimplePlane;
                    GeoPlane nPlane = sPlane.GetNomPlane();
                    GeoPlane aPlane = sPlane.GetActPlane();

                    // obtiene el cilindro del Tangent planar
                    int index = feats.TangentVBlock.IndexOf(pf);
                    // TangentVBlock and TangentVBlockCylinders are index-aligned, and pf's index
                    // picks its cylinder.
                    GdtSimpleCylinder strCyl = feats.TangentVBlockCylinders[index];
                    GeoCylinder nCyl = strCyl.GetNomCylinder();
                    GeoCylinder aCyl = strCyl.GetActCylinder();
                    // All four shapes must be valid. Otherwise the branch falls through to the
                    // plain line construction.
                    if (nPlane.IsValid && aPlane.IsValid && nCyl.IsValid && aCyl.IsValid)
                    {
                        //intenta encontrar si hay otro plano tangente
                        List<GdtSimplePlane> test_arr = new List<GdtSimplePlane>();
                        // Every GdtSimplePlane in pstfeats is collected. With calls from Construct
                        // this includes pf's own plane.
                        foreach (TaAssemblyPartFeature fa in pstfeats)
                        {
                            if (fa.Feature is GdtSimplePlane)
                            {
                                test_arr.Add(fa.Feature as GdtSimplePlane);
                                double d1 =
                                    (fa.Feature as GdtSimplePlane).GetActPlane().Distance(
                                    new GeoPoint(aCyl.X, aCyl.Y, aCyl.Z));
                            }
                        }

                        // hay más de un plano encontrado y se calcula el punto
                        // para el cruce del cilindro
                        if (test_arr.Count > 1)
                        {
                            // The first collected plane is paired with each later one. The first
                            // pair whose nominal planes meet in a valid line is used, and the loop
                            // stops after building the cylinder.
                            for (int i = 1; i < test_arr.Count; i++)
                            {
                                GeoPlane gp1 = test_arr[0].GetNomPlane();
                                GeoPlane gp2 = test_arr[i].GetNomPlane();

                                GeoLine gl = GeoLine.Intersect(gp1, gp2);
                                if (gl != null && gl.IsValid)
                                {
                                    // The intersection is recomputed from the actual planes, and
                                    // their normals give the placement.
                                    gp1 = test_arr[0].GetActPlane();
                                    gp2 = test_arr[i].GetActPlane();
                                    gl = GeoLine.Intersect(gp1, gp2);
                                    GeoUnitVector g1 = new GeoUnitVector(gp1.I, gp1.J, gp1.K);
                                    GeoUnitVector g2 = new GeoUnitVector(gp2.I, gp2.J, gp2.K);
                                    GeoUnitVector g3 = new GeoUnitVector(g1.I + g2.I,
                                        g1.J + g2.J, g1.K + g2.K);
                                    // g4 is the cosine between the actual normals. The range check
                                    // keeps Acos defined.
                                    double g4 = g1.Dot(g2);
                                    if (g4 >= -1.0 && g4 <= 1.0)
                                    {
                                        // g0 is half the angle between the normals, and the axis
                                        // is placed R / sin(g0) from the intersection along the
                                        // sum of the normals. Perpendicular planes give π/4 and
                                        // sin 0.7071, so R 5 puts the axis about 7.07 away.
                                        // Parallel normals give g0 0 and are skipped.
                                        double g0 = System.Math.Acos(g1.Dot(g2)) / 2.0;
                                        if (g0!= 0)
                                        {
                                            Double tan_value = System.Math.Sin(g0);
                                            Double distance = aCyl.R / tan_value;
                                            GeoPoint gp = new GeoPoint(
                                            gl.X + g3.I * distance,
                                            gl.Y + g3.J * distance,
                                            gl.Z + g3.K * distance);

                                            GdtCylinder cTemp = new GdtCylinder();
                                            GeoCylinder cyl1 = new GeoCylinder();
                                            GeoCylinder cyl2 = new GeoCylinder();
                                            cyl1.XYZIJKR(nCyl.X, nCyl.Y, nCyl.Z, nCyl.I, nCyl.J, nCyl.K, nCyl.R);
                                            // The new actual cylinder runs along the actual
                                            // intersection line with the actual radius. The
                                            // nominal cylinder copies the V-block cylinder's
                                            // nominal.
                                            cyl2.XYZIJKR(gp.X, gp.Y, gp.Z, gl.I, gl.J, gl.K, aCyl.R);
                                            cTemp.SetActCylinder(cyl2);
                                            cTemp.SetNomCylinder(cyl1);

                                            GeoPlane nTop = null;
                                            GeoPlane nBottom = null;

                                            if (strCyl is GdtCylinder)
                                            {
                                                GdtCylinder cyTemp = strCyl as GdtCylinder;
                                                nTop = cyTemp.GetNomTop();
                                                nBottom = cyTemp.GetNomBottom();
                                            }
                                            else if (strCyl is GdtBestfitCylinder)
                                            {
                                                GdtBestfitCylinder cyTemp = strCyl as GdtBestfitCylinder;
                                                nTop = cyTemp.GetNomTop();
                                                nBottom = cyTemp.GetNomBottom();
                                            }
                                            // The end planes are taken from a GdtCylinder or
                                            // GdtBestfitCylinder source and stay null for any
                                            // other type.
                                            cTemp.SetNomBottom(nBottom);
                                            cTemp.SetNomTop(nTop);

                                            createdFeats.Add(cTemp);
                                            outFeat = cTemp;
                                            // fromCylinder suppresses the plain line construction
                                            // below.
                                            fromCylinder = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Fallback for ordinary planes, and for V-block planes where no usable pair was
                // found.
                if (!fromCylinder)
                {
                    GdtSimplePlane sPlane = outFeat as GdtSimplePlane;
                    GeoPlane nPlane = sPlane.GetNomPlane();
                    GeoPlane aPlane = sPlane.GetActPlane();
                    GeoUnitVector nNormal = new GeoUnitVector(nPlane.I, nPlane.J, nPlane.K);
                    GeoUnitVector aNormal = new GeoUnitVector(aPlane.I, aPlane.J, aPlane.K);

                    GdtLine outLine = new GdtLine();
                    GeoLine nLine = new GeoLine();

                    // With fromPlane set, both the nominal foot and the nominal direction come
                    // from actCenter and actVector instead.
                    GeoPoint inpn = GeoPoint.Project(nomCenter, nPlane);
                    if (fromPlane)
                        inpn = GeoPoint.Project(actCenter, nPlane);
                    if (inpn == null) return null;

                    // The line direction is the contact vector made perpendicular to the plane
                    // normal.
                    GeoUnitVector gSymDir =
                        nNormal.Cross(new GeoUnitVector(nomVector.I, nomVector.J, nomVector.K)).Cross(nNormal);
                    if (fromPlane)
                        gSymDir =
                            nNormal.Cross(new GeoUnitVector(actVector.I, actVector.J, actVector.K)).Cross(nNormal);

                    nLine.XYZIJK(inpn.X, inpn.Y, inpn.Z, gSymDir.I, gSymDir.J, gSymDir.K);

                    outLine.SetNomLine(nLine);
                    outLine.SetNomNormal(nNormal);

                    if (aPlane.IsValid)
                    {
                        // The actual line always uses nomCenter and nomVector, even when fromPlane
                        // is set.
                        inpn = GeoPoint.Project(nomCenter, aPlane);
                        gSymDir =
                            aNormal.Cross(new GeoUnitVector(nomVector.I, nomVector.J, nomVector.K)).Cross(aNormal);
                        nLine.XYZIJK(inpn.X, inpn.Y, inpn.Z, gSymDir.I, gSymDir.J, gSymDir.K);
                        outLine.SetActLine(nLine);
                        outLine.SetActNormal(aNormal);
                    }


                    // The nominal origin is the plane's own point, and the nominal length is zero.
                    outLine.SetNomOrigin(new GeoPoint(nPlane.X, nPlane.Y, nPlane.Z));
                    outLine.NomLength = 0.0;
                    createdFeats.Add(outLine);
                    outFeat = outLine;

                }
            }
            else if (outFeat is GdtSimpleClosedSlot)
            {
                // Closed slot: there are four candidates, the two side planes and the two ends,
                // all measured on nominal geometry. The nearest one to the contact decides where
                // the line goes, and only the side-plane choices can fix a size.
                GdtSimpleClosedSlot strClosedS = outFeat as GdtSimpleClosedSlot;
                GeoClosedSlot nomClosedS = strClosedS.GetNomClosedSlot();
                GeoClosedSlot actClosedS = strClosedS.GetActClosedSlot();

                GeoUnitVector nWeSym = new GeoUnitVector(nomClosedS.I, nomClosedS.J, nomClosedS.K);
                GeoUnitVector aWeSym = new GeoUnitVector(actClosedS.I, actClosedS.J, actClosedS.K);
                GeoUnitVector nomNotchDir =
                    new GeoUnitVector(nomClosedS.LongitudeI, nomClosedS.LongitudeJ, nomClosedS.LongitudeK);

                // The slot normal crossed with the nominal longitude gives the across-width
                // direction for both the nominal and actual slots.
                nWeSym = nWeSym.Cross(nomNotchDir);
                aWeSym = aWeSym.Cross(nomNotchDir);

                GeoPoint origNomPoint = new GeoPoint(nomClosedS.X, nomClosedS.Y, nomClosedS.Z);
                GeoPoint origActPoint = new GeoPoint(actClosedS.X, actClosedS.Y, actClosedS.Z);
                GeoPlane nomCSPlane = new GeoPlane();

                // Side planes lie width/2 either way along that direction. A width of 12 puts them
                // 6 from the centre.
                nomCSPlane.XYZIJK(origNomPoint.X + nWeSym.I * nomClosedS.Width / 2.0,
                    origNomPoint.Y + nWeSym.J * nomClosedS.Width / 2.0,
                    origNomPoint.Z + nWeSym.K * nomClosedS.Width / 2.0,
                    nWeSym.I, nWeSym.J, nWeSym.K);

                GeoPlane actPlaneP = new GeoPlane();
                actPlaneP.XYZIJK(origActPoint.X + aWeSym.I * actClosedS.Width / 2.0,
                    origActPoint.Y + aWeSym.J * actClosedS.Width / 2.0,
                    origActPoint.Z + aWeSym.K * actClosedS.Width / 2.0,
                    aWeSym.I, aWeSym.J, aWeSym.K);

                GeoPlane nomCSPlane2 = new GeoPlane();
                nomCSPlane2.XYZIJK(origNomPoint.X - nWeSym.I * nomClosedS.Width / 2.0,
                    origNomPoint.Y - nWeSym.J * nomClosedS.Width / 2.0,
                    origNomPoint.Z - nWeSym.K * nomClosedS.Width / 2.0,
                    nWeSym.I, nWeSym.J, nWeSym.K);

                GeoPlane actPlane2P = new GeoPlane();
                actPlane2P.XYZIJK(origActPoint.X - aWeSym.I * actClosedS.Width / 2.0,
                    origActPoint.Y - aWeSym.J * actClosedS.Width / 2.0,
                    origActPoint.Z - aWeSym.K * actClosedS.Width / 2.0,
                    aWeSym.I, aWeSym.J, aWeSym.K);


                double distance1 = nomCSPlane.Distance(nomCenter);
                double distance2 = nomCSPlane2.Distance(nomCenter);

                // outNorm is the nominal length given to every side line and every flat-end line.
                // The rounded-end lines leave NomLength unset.
                Double outNorm = 0.0;

                if (nomClosedS.Type == GeoClosedSlot.GdtClosedSlotType.Standard)
                {
                    // Initial directions for the end lines are the width direction crossed with
                    // the longitude.
                    GeoUnitVector lowOSDir = nWeSym.Cross(nomNotchDir);
                    GeoUnitVector upOSDir = nWeSym.Cross(nomNotchDir);

                    // The two rounded ends are lines at ±(Length/2 − Width/2) along the longitude.
                    // A length of 40 and a width of 12 put them 14 from the centre.
                    GeoLine lowCenterLine = new GeoLine();
                    lowCenterLine.XYZIJK(
                        origNomPoint.X + nomNotchDir.I * (nomClosedS.Length / 2.0 - nomClosedS.Width / 2.0),
                        origNomPoint.Y + nomNotchDir.J * (nomClosedS.Length / 2.0 - nomClosedS.Width / 2.0),
                        origNomPoint.Z + nomNotchDir.K * (nomClosedS.Length / 2.0 - nomClosedS.Width / 2.0),
                        lowOSDir.I, lowOSDir.J, lowOSDir.K);

                    GeoLine upCenterLine = new GeoLine();
                    upCenterLine.XYZIJK(
                        origActPoint.X + nomNotchDir.I * (actClosedS.Length / 2.0 - actClosedS.Width / 2.0),
                        origActPoint.Y + nomNotchDir.J * (actClosedS.Length / 2.0 - actClosedS.Width / 2.0),
                        origActPoint.Z + nomNotchDir.K * (actClosedS.Length / 2.0 - actClosedS.Width / 2.0),
                        upOSDir.I, upOSDir.J, upOSDir.K);

                    // lenDist and lenDistB are the distances to the two end lines, each less the
                    // radius width/2.
                    double lenDist = lowCenterLine.Distance(nomCenter) - nomClosedS.Width / 2;

                    GeoLine lowCenterLineB = new GeoLine();
                    lowCenterLineB.XYZIJK(
                        origNomPoint.X - nomNotchDir.I * (nomClosedS.Length / 2.0 - nomClosedS.Width / 2.0),
                        origNomPoint.Y - nomNotchDir.J * (nomClosedS.Length / 2.0 - nomClosedS.Width / 2.0),
                        origNomPoint.Z - nomNotchDir.K * (nomClosedS.Length / 2.0 - nomClosedS.Width / 2.0),
                        lowOSDir.I, lowOSDir.J, lowOSDir.K);

                    GeoLine upCenterLineB = new GeoLine();
                    upCenterLineB.XYZIJK(
                        origActPoint.X - nomNotchDir.I * (actClosedS.Length / 2.0 - actClosedS.Width / 2.0),
                        origActPoint.Y - nomNotchDir.J * (actClosedS.Length / 2.0 - actClosedS.Width / 2.0),
                        origActPoint.Z - nomNotchDir.K * (actClosedS.Length / 2.0 - actClosedS.Width / 2.0),
                        upOSDir.I, upOSDir.J, upOSDir.K);

                    double lenDistB = lowCenterLineB.Distance(nomCenter) - nomClosedS.Width / 2;

                    // Side 1 must be no farther than side 2 and end A and strictly closer than end
                    // B. Side 2 and end A accept ties with all others, and end B takes whatever
                    // remains.
                    if (distance1 <= distance2 && distance1 <= lenDist && distance1 < lenDistB)
                    {
                        GdtLine outLine = new GdtLine();
                        GeoLine nLine = new GeoLine();
                        GeoPoint inpn = GeoPoint.Project(nomCenter, nomCSPlane);
                        if (inpn == null) return null;
                        nLine.XYZIJK(inpn.X, inpn.Y, inpn.Z, lowOSDir.I, lowOSDir.J, lowOSDir.K);

                        outLine.SetNomLine(nLine);

                        // Once the nominal line is set, the directions are replaced by the contact
                        // vector made perpendicular to the nominal and actual width directions.
                        // The actual line below uses upOSDir.
                        lowOSDir = nWeSym.Cross(
                            new GeoUnitVector(nomVector.I, nomVector.J, nomVector.K)).Cross(nWeSym);
                        upOSDir = aWeSym.Cross(
                            new GeoUnitVector(nomVector.I, nomVector.J, nomVector.K)).Cross(aWeSym);

                        if (direction != null && result != null)
                        {
                            GeoVector vdir = new GeoVector(direction.I, direction.J, direction.K);
                            TaAssemblyFeature ff =
                                FindAssemblyResultObject(outFeat, result);
                            if (ff != null)
                            {
                                if (ff.CanChangeSize)
                                {
                                    GeoPlane plane1 = new GeoPlane();
                                    GeoPlane plane2 = new GeoPlane();
                                    // Sizing planes lie half a limit along the actual width
                                    // direction. A maximum of 12.2 puts plane2 6.1 from the actual
                                    // centre.
                                    plane1.XYZIJK(origActPoint.X + aWeSym.I * ff.MinimumSize / 2.0,
                                            origActPoint.Y + aWeSym.J * ff.MinimumSize / 2.0,
                                            origActPoint.Z + aWeSym.K * ff.MinimumSize / 2.0,
                                            aWeSym.I, aWeSym.J, aWeSym.K);

                                    plane2.XYZIJK(origActPoint.X + aWeSym.I * ff.MaximumSize / 2.0,
                                            origActPoint.Y + aWeSym.J * ff.MaximumSize / 2.0,
                                            origActPoint.Z + aWeSym.K * ff.MaximumSize / 2.0,
                                            aWeSym.I, aWeSym.J, aWeSym.K);
                                    GeoVector actDir = new GeoVector(origNomPoint, nomCenter);
                                    if (actDir.Dot(vdir) < 0.0)
                                    {
                                        actPlaneP = plane1;
                                        ff.EvaluatedSize = ff.MinimumSize;
                                        ff.CanChangeSize = false;
                                        // The actual closed slot is rebuilt with its type,
                                        // position, longitude and length unchanged and the chosen
                                        // width, then stored back.
                                        actClosedS.XYZIJK(actClosedS.Type, actClosedS.X, actClosedS.Y,
                                            actClosedS.Z, actClosedS.I, actClosedS.J, actClosedS.K,
                                             actClosedS.LongitudeI, actClosedS.LongitudeJ, actClosedS.LongitudeK,
                                             actClosedS.Length,
                                            ff.MinimumSize);
                                        strClosedS.SetActClosedSlot(actClosedS);
                                        double shift1 = (ff.MaximumSize + ff.MinimumSize) / 2 -
                                            nomClosedS.Width;
                                        double shift2 = shift1 / 2;
                                        ff.NominalShift += shift2;

                                        // Calcula el desplazamiento del punto del renglon para compensar
                                        // dado que no es simetrico
                                        double desp = (ff.MaximumSize - ff.MinimumSize)/4.0;
                                        ff.MovementDistance -= (desp + shift2);
                                        ff.ChainReferences++;
                                        if (ff.SizeDimension != null && !ff.ContributingAnnotations.Contains(ff.SizeDimension))
                                        {
                                            ff.ContributingAnnotations.Add(ff.SizeDimension);
                                        }
                                    }
                                    else
                                    {
                                        actPlaneP = plane2;
                                        ff.EvaluatedSize = ff.MaximumSize;
                                        ff.CanChangeSize = false;
                                        actClosedS.XYZIJK(actClosedS.Type, actClosedS.X, actClosedS.Y,
                                             actClosedS.Z, actClosedS.I, actClosedS.J, actClosedS.K,
                                             actClosedS.LongitudeI, actClosedS.LongitudeJ, actClosedS.LongitudeK,
                                             actClosedS.Length,
                                             ff.MaximumSize);
                                        strClosedS.SetActClosedSlot(actClosedS);
                                        double shift1 = (ff.MaximumSize + ff.MinimumSize) / 2 -
                                            nomClosedS.Width;
                                        double shift2 = shift1 / 2;
                                        ff.NominalShift += shift2;

                                        // Calcula el desplazamiento del punto del renglon para compensar
                                        // dado que no es simetrico
                                        double desp = (ff.MaximumSize - ff.MinimumSize)/4.0;
                                        ff.MovementDistance += (desp + shift2);
                                        ff.ChainReferences++;
                                        if (ff.SizeDimension != null && !ff.ContributingAnnotations.Contains(ff.SizeDimension))
                                        {
                                            ff.ContributingAnnotations.Add(ff.SizeDimension);
                                        }
                                    }
                                }
                            }
                        }

                        if (actPlaneP.IsValid)
                        {
                            inpn = GeoPoint.Project(nomCenter, actPlaneP);
                            nLine.XYZIJK(inpn.X, inpn.Y, inpn.Z, upOSDir.I, upOSDir.J,
                                upOSDir.K);
                            outLine.SetActLine(nLine);
                            outLine.SetActNormal(new GeoUnitVector(actPlaneP.I,
                                actPlaneP.J, actPlaneP.K));
                        }
                        outLine.SetNomOrigin(new GeoPoint(nomCSPlane.X, nomCSPlane.Y, nomCSPlane.Z));
                        outLine.SetNomNormal(new GeoUnitVector(nomCSPlane.I, nomCSPlane.J,
                            nomCSPlane.K));
                        // Side lines of a closed slot get a nominal length of zero through
                        // outNorm.
                        outLine.NomLength = outNorm;
                        createdFeats.Add(outLine);
                        outFeat = outLine;
                    }
                    else if (distance2 <= distance1 && distance2 <= lenDist && distance2 <= lenDistB)
                    {
                        GdtLine outLine = new GdtLine();
                        GeoLine nLine = new GeoLine();
                        // − side: the same construction on the second plane, with the sizing
                        // planes offset against the width direction.
                        GeoPoint inpn = GeoPoint.Project(nomCenter, nomCSPlane2);
                        if (inpn == null) return null;
                        nLine.XYZIJK(inpn.X, inpn.Y, inpn.Z, lowOSDir.I, lowOSDir.J, lowOSDir.K);

                        outLine.SetNomLine(nLine);

                        lowOSDir = nWeSym.Cross(
                            new GeoUnitVector(nomVector.I, nomVector.J, nomVector.K)).Cross(nWeSym);
                        upOSDir = aWeSym.Cross(
                            new GeoUnitVector(nomVector.I, nomVector.J, nomVector.K)).Cross(aWeSym);

                        if (direction != null && result != null)
                        {
                            GeoVector vdir = new GeoVector(direction.I, direction.J, direction.K);

                            TaAssemblyFeature ff =
                                FindAssemblyResultObject(outFeat, result);
                            if (ff != null)
                            {
                                if (ff.CanChangeSize)
                                {
                                    GeoPlane plane1 = new GeoPlane();
                                    GeoPlane plane2 = new GeoPlane();
                                    plane1.XYZIJK(origActPoint.X - aWeSym.I * ff.MinimumSize / 2.0,
                                            origActPoint.Y - aWeSym.J * ff.MinimumSize / 2.0,
                                            origActPoint.Z - aWeSym.K * ff.MinimumSize / 2.0,
                                            aWeSym.I, aWeSym.J, aWeSym.K);

                                    plane2.XYZIJK(origActPoint.X - aWeSym.I * ff.MaximumSize / 2.0,
                                            origActPoint.Y - aWeSym.J * ff.MaximumSize / 2.0,
                                            origActPoint.Z - aWeSym.K * ff.MaximumSize / 2.0,
                                            aWeSym.I, aWeSym.J, aWeSym.K);
                                    GeoVector actDir = new GeoVector(origNomPoint, nomCenter);
                                    if (actDir.Dot(vdir) < 0.0)
                                    {
                                        actPlane2P = plane1;
                                        ff.EvaluatedSize = ff.MinimumSize;
                                        ff.CanChangeSize = false;
                                        actClosedS.XYZIJK(actClosedS.Type, actClosedS.X, actClosedS.Y,
                                            actClosedS.Z, actClosedS.I, actClosedS.J, actClosedS.K,
                                            actClosedS.LongitudeI, actClosedS.LongitudeJ, actClosedS.LongitudeK,
                                            actClosedS.Length,
                                            ff.MinimumSize);
                                        strClosedS.SetActClosedSlot(actClosedS);
                                        double shift1 = (ff.MaximumSize + ff.MinimumSize) / 2 -
                                            nomClosedS.Width;
                                        double shift2 = shift1 / 2;
                                        ff.NominalShift += shift2;

                                        // Calcula el desplazamiento del punto del renglon para compensar
                                        // dado que no es simetrico
                                        double desp = (ff.MaximumSize - ff.MinimumSize)/4.0;
                                        ff.MovementDistance -= (desp + shift2);
                                        ff.ChainReferences++;
                                        if (ff.SizeDimension != null && !ff.ContributingAnnotations.Contains(ff.SizeDimension))
                                        {
                                            ff.ContributingAnnotations.Add(ff.SizeDimension);
                                        }
                                    }
                                    else
                                    {
                                        actPlane2P = plane2;
                                        ff.EvaluatedSize = ff.MaximumSize;
                                        ff.CanChangeSize = false;
                                        actClosedS.XYZIJK(actClosedS.Type, actClosedS.X, actClosedS.Y,
                                            actClosedS.Z, actClosedS.I, actClosedS.J, actClosedS.K,
                                            actClosedS.LongitudeI, actClosedS.LongitudeJ, actClosedS.LongitudeK,
                                            actClosedS.Length,
                                            ff.MaximumSize);
                                        strClosedS.SetActClosedSlot(actClosedS);
                                        double shift1 = (ff.MaximumSize + ff.MinimumSize) / 2 -
                                            nomClosedS.Width;
                                        double shift2 = shift1 / 2;
                                        ff.NominalShift += shift2;

                                        // Calcula el desplazamiento del punto del renglon para compensar
                                        // dado que no es simetrico
                                        double desp = (ff.MaximumSize - ff.MinimumSize)/4.0;
                                        ff.MovementDistance += (desp + shift2);
                                        ff.ChainReferences++;
                                        if (ff.SizeDimension != null && !ff.ContributingAnnotations.Contains(ff.SizeDimension))
                                        {
                                            ff.ContributingAnnotations.Add(ff.SizeDimension);
                                        }
                                    }
                                }
                            }
                        }

                        if (actPlane2P.IsValid)
                        {
                            inpn = GeoPoint.Project(nomCenter, actPlane2P);
                            nLine.XYZIJK(inpn.X, inpn.Y, inpn.Z, upOSDir.I, upOSDir.J,
                                upOSDir.K);
                            outLine.SetActLine(nLine);
                            outLine.SetActNormal(new GeoUnitVector(actPlane2P.I,
                                actPlane2P.J, actPlane2P.K));
                        }
                        outLine.SetNomOrigin(new GeoPoint(nomCSPlane2.X, nomCSPlane2.Y, nomCSPlane2.Z));
                        outLine.SetNomNormal(new GeoUnitVector(nomCSPlane2.I, nomCSPlane2.J,
                            nomCSPlane2.K));
                        outLine.NomLength = outNorm;
                        createdFeats.Add(outLine);
                        outFeat = outLine;
                    }
                    else if (lenDist <= distance1 && lenDist <= distance2 && lenDist <= lenDistB)
                    {
                        // End A: a guide normal from the nominal end-line foot to the contact,
                        // with the line placed one radius along it. No size is fixed.
                        GdtLine outLine = new GdtLine();
                        GeoLine nLine = new GeoLine();

                        GeoPoint nomPoint2 = GeoPoint.Project(nomCenter, lowCenterLine);
                        if (nomPoint2 == null) return null;

                        GeoUnitVector normalGuia = new GeoUnitVector(nomPoint2, nomCenter);

                        nLine.XYZIJK(nomPoint2.X + normalGuia.I * nomClosedS.Width / 2.0,
                            nomPoint2.Y + normalGuia.J * nomClosedS.Width / 2.0,
                            nomPoint2.Z + normalGuia.K * nomClosedS.Width / 2.0,
                            lowOSDir.I, lowOSDir.J, lowOSDir.K);

                        outLine.SetNomLine(nLine);

                        outLine.SetNomNormal(normalGuia);

                        // The actual foot is the nominal foot projected onto the actual end line,
                        // and the actual guide normal points from it to the contact. Both lines
                        // keep lowOSDir.
                        GeoPoint actPoint2 = GeoPoint.Project(nomPoint2, upCenterLine);
                        normalGuia = new GeoUnitVector(actPoint2, nomCenter);

                        nLine.XYZIJK(actPoint2.X + normalGuia.I * actClosedS.Width / 2.0,
                            actPoint2.Y + normalGuia.J * actClosedS.Width / 2.0,
                            actPoint2.Z + normalGuia.K * actClosedS.Width / 2.0,
                            lowOSDir.I, lowOSDir.J, lowOSDir.K);
                        outLine.SetActLine(nLine);
                        outLine.SetActNormal(normalGuia);

                        createdFeats.Add(outLine);
                        outFeat = outLine;
                    }
                    else
                    {
                        // End B: the same guide construction on the − end.
                        GdtLine outLine = new GdtLine();
                        GeoLine nLine = new GeoLine();

                        GeoPoint nomPoint2 = GeoPoint.Project(nomCenter, lowCenterLineB);
                        if (nomPoint2 == null) return null;

                        GeoUnitVector normalGuia = new GeoUnitVector(nomPoint2, nomCenter);

                        nLine.XYZIJK(nomPoint2.X + normalGuia.I * nomClosedS.Width / 2.0,
                            nomPoint2.Y + normalGuia.J * nomClosedS.Width / 2.0,
                            nomPoint2.Z + normalGuia.K * nomClosedS.Width / 2.0,
                            lowOSDir.I, lowOSDir.J, lowOSDir.K);

                        outLine.SetNomLine(nLine);

                        outLine.SetNomNormal(normalGuia);

                        GeoPoint actPoint2 = GeoPoint.Project(nomPoint2, upCenterLineB);
                        normalGuia = new GeoUnitVector(actPoint2, nomCenter);

                        nLine.XYZIJK(actPoint2.X + normalGuia.I * actClosedS.Width / 2.0,
                            actPoint2.Y + normalGuia.J * actClosedS.Width / 2.0,
                            actPoint2.Z + normalGuia.K * actClosedS.Width / 2.0,
                            lowOSDir.I, lowOSDir.J, lowOSDir.K);
                        outLine.SetActLine(nLine);
                        outLine.SetActNormal(normalGuia);

                        createdFeats.Add(outLine);
                        outFeat = outLine;
                    }
                }
                else
                {
                    // Non-standard closed slot: flat ends are planes at ±Length/2 along the
                    // longitude, with the − end's normal reversed. A length of 40 puts them 20
                    // either side of the centre.
                    GeoPlane lowCenterPlane = new GeoPlane();
                    lowCenterPlane.XYZIJK(
                        origNomPoint.X + nomNotchDir.I * (nomClosedS.Length / 2.0),
                        origNomPoint.Y + nomNotchDir.J * (nomClosedS.Length / 2.0),
                        origNomPoint.Z + nomNotchDir.K * (nomClosedS.Length / 2.0),
                        nomNotchDir.I, nomNotchDir.J, nomNotchDir.K);

                    GeoPlane upCenterPlane = new GeoPlane();
                    upCenterPlane.XYZIJK(
                        origActPoint.X + nomNotchDir.I * (actClosedS.Length / 2.0),
                        origActPoint.Y + nomNotchDir.J * (actClosedS.Length / 2.0),
                        origActPoint.Z + nomNotchDir.K * (actClosedS.Length / 2.0),
                        nomNotchDir.I, nomNotchDir.J, nomNotchDir.K);

                    double lenDist = lowCenterPlane.Distance(nomCenter);

                    GeoPlane lowLenPlane = new GeoPlane();
                    lowLenPlane.XYZIJK(
                        origNomPoint.X - nomNotchDir.I * (nomClosedS.Length / 2.0),
                        origNomPoint.Y - nomNotchDir.J * (nomClosedS.Length / 2.0),
                        origNomPoint.Z - nomNotchDir.K * (nomClosedS.Length / 2.0),
                        -nomNotchDir.I, -nomNotchDir.J, -nomNotchDir.K);

                    GeoPlane upLenPlane = new GeoPlane();
                    upLenPlane.XYZIJK(
                        origActPoint.X - nomNotchDir.I * (actClosedS.Length / 2.0),
                        origActPoint.Y - nomNotchDir.J * (actClosedS.Length / 2.0),
                        origActPoint.Z - nomNotchDir.K * (actClosedS.Length / 2.0),
                        -nomNotchDir.I, -nomNotchDir.J, -nomNotchDir.K);
                    double lenDistB = lowLenPlane.Distance(nomCenter);


                    // Here all four tests accept ties, so side 1 wins any tie it is part of.
                    if (distance1 <= distance2 && distance1 <= lenDist && distance1 <= lenDistB)
                    {
                        GdtLine outLine = new GdtLine();
                        GeoLine nLine = new GeoLine();
                        GeoPoint inpn = GeoPoint.Project(nomCenter, nomCSPlane);
                        if (inpn == null) return null;

                        // The line directions come from the chosen planes' normals, read before
                        // any sizing replaces the actual plane.
                        nWeSym = new GeoUnitVector(nomCSPlane.I, nomCSPlane.J, nomCSPlane.K);
                        aWeSym = new GeoUnitVector(actPlaneP.I, actPlaneP.J, actPlaneP.K);
                        GeoUnitVector lowOSDir = nWeSym.Cross(
                            new GeoUnitVector(nomVector.I, nomVector.J, nomVector.K)).Cross(nWeSym);
                        GeoUnitVector upOSDir = aWeSym.Cross(
                            new GeoUnitVector(nomVector.I, nomVector.J, nomVector.K)).Cross(aWeSym);

                        nLine.XYZIJK(inpn.X, inpn.Y, inpn.Z, lowOSDir.I, lowOSDir.J, lowOSDir.K);

                        outLine.SetNomLine(nLine);

                        if (direction != null && result != null)
                        {
                            GeoVector vdir = new GeoVector(direction.I, direction.J, direction.K);

                            TaAssemblyFeature ff =
                                FindAssemblyResultObject(outFeat, result);
                            if (ff != null)
                            {
                                if (ff.CanChangeSize)
                                {
                                    GeoPlane plane1 = new GeoPlane();
                                    GeoPlane plane2 = new GeoPlane();
                                    // Same min or max sizing as the standard closed slot, applied
                                    // to the + side actual plane.
                                    plane1.XYZIJK(origActPoint.X + aWeSym.I * ff.MinimumSize / 2.0,
                                            origActPoint.Y + aWeSym.J * ff.MinimumSize / 2.0,
                                            origActPoint.Z + aWeSym.K * ff.MinimumSize / 2.0,
                                            aWeSym.I, aWeSym.J, aWeSym.K);

                                    plane2.XYZIJK(origActPoint.X + aWeSym.I * ff.MaximumSize / 2.0,
                                            origActPoint.Y + aWeSym.J * ff.MaximumSize / 2.0,
                                            origActPoint.Z + aWeSym.K * ff.MaximumSize / 2.0,
                                            aWeSym.I, aWeSym.J, aWeSym.K);
                                    GeoVector actDir = new GeoVector(origNomPoint, nomCenter);
                                    if (actDir.Dot(vdir) < 0.0)
                                    {
                                        actPlaneP = plane1;
                                        ff.EvaluatedSize = ff.MinimumSize;
                                        ff.CanChangeSize = false;
                                        actClosedS.XYZIJK(actClosedS.Type, actClosedS.X, actClosedS.Y,
                                            actClosedS.Z, actClosedS.I, actClosedS.J, actClosedS.K,
                                            actClosedS.LongitudeI, actClosedS.LongitudeJ, actClosedS.LongitudeK,
                                            actClosedS.Length,
                                            ff.MinimumSize);
                                        strClosedS.SetActClosedSlot(actClosedS);
                                        double shift1 = (ff.MaximumSize + ff.MinimumSize) / 2 -
                                            nomClosedS.Width;
                                        double shift2 = shift1 / 2;
                                        ff.NominalShift += shift2;

                                        // Calcula el desplazamiento del punto del renglon para compensar
                                        // dado que no es simetrico
                                        double desp = (ff.MaximumSize - ff.MinimumSize)/4.0;
                                        ff.MovementDistance -= (desp + shift2);
                                        ff.ChainReferences++;
                                        if (ff.SizeDimension != null && !ff.ContributingAnnotations.Contains(ff.SizeDimension))
                                        {
                                            ff.ContributingAnnotations.Add(ff.SizeDimension);
                                        }
                                    }
                                    else
                                    {
                                        actPlaneP = plane2;
                                        ff.EvaluatedSize = ff.MaximumSize;
                                        ff.CanChangeSize = false;
                                        actClosedS.XYZIJK(actClosedS.Type, actClosedS.X, actClosedS.Y,
                                            actClosedS.Z, actClosedS.I, actClosedS.J, actClosedS.K,
                                            actClosedS.LongitudeI, actClosedS.LongitudeJ, actClosedS.LongitudeK,
                                            actClosedS.Length,
                                            ff.MaximumSize);
                                        strClosedS.SetActClosedSlot(actClosedS);
                                        double shift1 = (ff.MaximumSize + ff.MinimumSize) / 2 -
                                            nomClosedS.Width;
                                        double shift2 = shift1 / 2;
                                        ff.NominalShift += shift2;

                                        // Calcula el desplazamiento del punto del renglon para compensar
                                        // dado que no es simetrico
                                        double desp = (ff.MaximumSize - ff.MinimumSize)/4.0;
                                        ff.MovementDistance += (desp + shift2);
                                        ff.ChainReferences++;
                                        if (ff.SizeDimension != null && !ff.ContributingAnnotations.Contains(ff.SizeDimension))
                                        {
                                            ff.ContributingAnnotations.Add(ff.SizeDimension);
                                        }
                                    }
                                }
                            }
                        }

                        if (actPlaneP.IsValid)
                        {
                            inpn = GeoPoint.Project(nomCenter, actPlaneP);
                            nLine.XYZIJK(inpn.X, inpn.Y, inpn.Z, upOSDir.I, upOSDir.J,
                                upOSDir.K);
                            outLine.SetActLine(nLine);
                            outLine.SetActNormal(new GeoUnitVector(actPlaneP.I,
                                actPlaneP.J, actPlaneP.K));
                        }
                        outLine.SetNomOrigin(new GeoPoint(nomCSPlane.X, nomCSPlane.Y, nomCSPlane.Z));
                        outLine.SetNomNormal(new GeoUnitVector(nomCSPlane.I, nomCSPlane.J,
                            nomCSPlane.K));
                        outLine.NomLength = outNorm;
                        createdFeats.Add(outLine);
                        outFeat = outLine;
                    }
                    else if (distance2 <= distance1 && distance2 <= lenDist && distance2 <= lenDistB)
                    {
                        // − side of a flat-ended closed slot, built from the second nominal and
                        // actual planes.
                        GdtLine outLine = new GdtLine();
                        GeoLine nLine = new GeoLine();
                        GeoPoint inpn = GeoPoint.Project(nomCenter, nomCSPlane2);
                        if (inpn == null) return null;

                        nWeSym = new GeoUnitVector(nomCSPlane2.I, nomCSPlane2.J, nomCSPlane2.K);
                        aWeSym = new GeoUnitVector(actPlane2P.I, actPlane2P.J, actPlane2P.K);
                        GeoUnitVector lowOSDir = nWeSym.Cross(
                            new GeoUnitVector(nomVector.I, nomVector.J, nomVector.K)).Cross(nWeSym);
                        GeoUnitVector upOSDir = aWeSym.Cross(
                            new GeoUnitVector(nomVector.I, nomVector.J, nomVector.K)).Cross(aWeSym);

                        nLine.XYZIJK(inpn.X, inpn.Y, inpn.Z, lowOSDir.I, lowOSDir.J, lowOSDir.K);

                        outLine.SetNomLine(nLine);

                        if (direction != null && result != null)
                        {
                            GeoVector vdir = new GeoVector(direction.I, direction.J, direction.K);

                            TaAssemblyFeature ff =
                                FindAssemblyResultObject(outFeat, result);
                            if (ff != null)
                            {
                                if (ff.CanChangeSize)
                                {
                                    GeoPlane plane1 = new GeoPlane();
                                    GeoPlane plane2 = new GeoPlane();
                                    plane1.XYZIJK(origActPoint.X - aWeSym.I * ff.MinimumSize / 2.0,
                                            origActPoint.Y - aWeSym.J * ff.MinimumSize / 2.0,
                                            origActPoint.Z - aWeSym.K * ff.MinimumSize / 2.0,
                                            aWeSym.I, aWeSym.J, aWeSym.K);

                                    plane2.XYZIJK(origActPoint.X - aWeSym.I * ff.MaximumSize / 2.0,
                                            origActPoint.Y - aWeSym.J * ff.MaximumSize / 2.0,
                                            origActPoint.Z - aWeSym.K * ff.MaximumSize / 2.0,
                                            aWeSym.I, aWeSym.J, aWeSym.K);
                                    GeoVector actDir = new GeoVector(origNomPoint, nomCenter);
                                    if (actDir.Dot(vdir) < 0.0)
                                    {
                                        actPlane2P = plane1;
                                        ff.EvaluatedSize = ff.MinimumSize;
                                        ff.CanChangeSize = false;
                                        actClosedS.XYZIJK(actClosedS.Type, actClosedS.X, actClosedS.Y,
                                            actClosedS.Z, actClosedS.I, actClosedS.J, actClosedS.K,
                                            actClosedS.LongitudeI, actClosedS.LongitudeJ, actClosedS.LongitudeK,
                                            actClosedS.Length,
                                            ff.MinimumSize);
                                        strClosedS.SetActClosedSlot(actClosedS);
                                        double shift1 = (ff.MaximumSize + ff.MinimumSize) / 2 -
                                            nomClosedS.Width;
                                        double shift2 = shift1 / 2;
                                        ff.NominalShift += shift2;

                                        // Calcula el desplazamiento del punto del renglon para compensar
                                        // dado que no es simetrico
                                        double desp = (ff.MaximumSize - ff.MinimumSize)/4.0;
                                        ff.MovementDistance -= (desp + shift2);
                                        ff.ChainReferences++;
                                        if (ff.SizeDimension != null && !ff.ContributingAnnotations.Contains(ff.SizeDimension))
                                        {
                                            ff.ContributingAnnotations.Add(ff.SizeDimension);
                                        }
                                    }
                                    else
                                    {
                                        actPlane2P = plane2;
                                        ff.EvaluatedSize = ff.MaximumSize;
                                        ff.CanChangeSize = false;
                                        actClosedS.XYZIJK(actClosedS.Type, actClosedS.X, actClosedS.Y,
                                            actClosedS.Z, actClosedS.I, actClosedS.J, actClosedS.K,
                                            actClosedS.LongitudeI, actClosedS.LongitudeJ, actClosedS.LongitudeK,
                                            actClosedS.Length,
                                            ff.MaximumSize);
                                        strClosedS.SetActClosedSlot(actClosedS);
                                        double shift1 = (ff.MaximumSize + ff.MinimumSize) / 2 -
                                            nomClosedS.Width;
                                        double shift2 = shift1 / 2;
                                        ff.NominalShift += shift2;

                                        // Calcula el desplazamiento del punto del renglon para compensar
                                        // dado que no es simetrico
                                        double desp = (ff.MaximumSize - ff.MinimumSize)/4.0;
                                        ff.MovementDistance += (desp + shift2);
                                        ff.ChainReferences++;
                                        if (ff.SizeDimension != null && !ff.ContributingAnnotations.Contains(ff.SizeDimension))
                                        {
                                            ff.ContributingAnnotations.Add(ff.SizeDimension);
                                        }
                                    }
                                }
                            }
                        }

                        if (actPlane2P.IsValid)
                        {
                            inpn = GeoPoint.Project(nomCenter, actPlane2P);
                            nLine.XYZIJK(inpn.X, inpn.Y, inpn.Z, upOSDir.I, upOSDir.J,
                                upOSDir.K);
                            outLine.SetActLine(nLine);
                            outLine.SetActNormal(new GeoUnitVector(actPlane2P.I,
                                actPlane2P.J, actPlane2P.K));
                        }
                        outLine.SetNomOrigin(new GeoPoint(nomCSPlane2.X, nomCSPlane2.Y, nomCSPlane2.Z));
                        outLine.SetNomNormal(new GeoUnitVector(nomCSPlane2.I, nomCSPlane2.J, nomCSPlane2.K));
                        outLine.NomLength = outNorm;
                        createdFeats.Add(outLine);
                        outFeat = outLine;
                    }
                    else if (lenDist <= distance1 && lenDist <= distance2 && lenDist <= lenDistB)
                    {
                        // Flat end A: the nominal and actual lines sit on the two + end planes. No
                        // size is fixed.
                        GdtLine outLine = new GdtLine();
                        GeoLine nLine = new GeoLine();
                        GeoPoint inpn = GeoPoint.Project(nomCenter, lowCenterPlane);
                        if (inpn == null) return null;

                        nWeSym = new GeoUnitVector(lowCenterPlane.I, lowCenterPlane.J, lowCenterPlane.K);
                        aWeSym = new GeoUnitVector(upCenterPlane.I, upCenterPlane.J, upCenterPlane.K);
                        GeoUnitVector lowOSDir = nWeSym.Cross(
                            new GeoUnitVector(nomVector.I, nomVector.J, nomVector.K)).Cross(nWeSym);
                        GeoUnitVector upOSDir = aWeSym.Cross(
                            new GeoUnitVector(nomVector.I, nomVector.J, nomVector.K)).Cross(aWeSym);

                        nLine.XYZIJK(inpn.X, inpn.Y, inpn.Z, lowOSDir.I, lowOSDir.J, lowOSDir.K);

                        outLine.SetNomLine(nLine);

                        // The actual line is set only when the actual end plane is valid.
                        if (upCenterPlane.IsValid)
                        {
                            inpn = GeoPoint.Project(nomCenter, upCenterPlane);
                            nLine.XYZIJK(inpn.X, inpn.Y, inpn.Z, upOSDir.I, upOSDir.J,
                                upOSDir.K);
                            outLine.SetActLine(nLine);
                            outLine.SetActNormal(new GeoUnitVector(upCenterPlane.I,
                                upCenterPlane.J, upCenterPlane.K));
                        }
                        outLine.SetNomOrigin(new GeoPoint(lowCenterPlane.X, lowCenterPlane.Y, lowCenterPlane.Z));
                        outLine.SetNomNormal(new GeoUnitVector(lowCenterPlane.I, lowCenterPlane.J,
                            lowCenterPlane.K));
                        outLine.NomLength = outNorm;
                        createdFeats.Add(outLine);
                        outFeat = outLine;
                    }
                    else
                    {
                        // Flat end B: the same construction on the reversed − end planes.
                        GdtLine outLine = new GdtLine();
                        GeoLine nLine = new GeoLine();
                        GeoPoint inpn = GeoPoint.Project(nomCenter, lowLenPlane);
                        if (inpn == null) return null;

                        nWeSym = new GeoUnitVector(lowLenPlane.I, lowLenPlane.J, lowLenPlane.K);
                        aWeSym = new GeoUnitVector(upLenPlane.I, upLenPlane.J, upLenPlane.K);
                        GeoUnitVector lowOSDir = nWeSym.Cross(
                            new GeoUnitVector(nomVector.I, nomVector.J, nomVector.K)).Cross(nWeSym);
                        GeoUnitVector upOSDir = aWeSym.Cross(
                            new GeoUnitVector(nomVector.I, nomVector.J, nomVector.K)).Cross(aWeSym);

                        nLine.XYZIJK(inpn.X, inpn.Y, inpn.Z, lowOSDir.I, lowOSDir.J, lowOSDir.K);

                        outLine.SetNomLine(nLine);

                        if (upLenPlane.IsValid)
                        {
                            inpn = GeoPoint.Project(nomCenter, upLenPlane);
                            nLine.XYZIJK(inpn.X, inpn.Y, inpn.Z, upOSDir.I, upOSDir.J,
                                upOSDir.K);
                            outLine.SetActLine(nLine);
                            outLine.SetActNormal(new GeoUnitVector(upLenPlane.I,
                                upLenPlane.J, upLenPlane.K));
                        }
                        outLine.SetNomOrigin(new GeoPoint(lowLenPlane.X, lowLenPlane.Y, lowLenPlane.Z));
                        outLine.SetNomNormal(new GeoUnitVector(lowLenPlane.I, lowLenPlane.J,
                            lowLenPlane.K));
                        outLine.NomLength = outNorm;
                        createdFeats.Add(outLine);
                        outFeat = outLine;
                    }
                }
            }
            else if (outFeat is GdtIntersectLine)
            {
                // Intersect line: the contact is projected onto the nominal and actual lines,
                // which keep their own directions. Both normals are the contact vector.
                GdtIntersectLine strLine = outFeat as GdtIntersectLine;
                GeoLine nomLine = strLine.GetNomLine();
                GeoLine actLine = strLine.GetActLine();

                GeoUnitVector gSymDir = new GeoUnitVector(nomVector.I, nomVector.J, nomVector.K);
                GeoUnitVector outNorm = new GeoUnitVector(nomVector.I, nomVector.J, nomVector.K);

                GdtLine outLine = new GdtLine();
                GeoLine nLine = new GeoLine();

                // The nominal line is rebuilt through the contact's foot on the source nominal
                // line.
                GeoPoint inpn = GeoPoint.Project(nomCenter, nomLine);
                if (inpn == null) return null;
                nLine.XYZIJK(inpn.X, inpn.Y, inpn.Z, nomLine.I, nomLine.J, nomLine.K);
                outLine.SetNomLine(nLine);

                outLine.SetNomNormal(gSymDir);

                // An invalid actual line leaves the new line without actual geometry.
                if (actLine.IsValid)
                {
                    inpn = GeoPoint.Project(nomCenter, actLine);
                    nLine.XYZIJK(inpn.X, inpn.Y, inpn.Z, actLine.I, actLine.J, actLine.K);
                    outLine.SetActLine(nLine);
                    outLine.SetActNormal(outNorm);
                }


                outLine.SetNomOrigin(new GeoPoint(nomLine.X, nomLine.Y, nomLine.Z));
                // The source line's nominal length is copied across.
                outLine.NomLength = strLine.NomLength;
                createdFeats.Add(outLine);
                outFeat = outLine;
            }
            // Returns the replacement registered in createdFeats, or the original feature when no
            // type branch applied.
            return outFeat;
        }
               
        /// <summary>
        /// Linear search over every result object's AssemblyFeatures for the first entry whose
        /// Feature equals feature. It returns null for a null feature or when nothing matches, and
        /// both loops stop as soon as a match is found.
        /// </summary>
        private static TaAssemblyFeature FindAssemblyResultObject(GdtFeature feature,
            TaAssemblyObjectResultCollection result)
        {
            TaAssemblyFeature outFeat = null;
            for (int i = 0; (outFeat == null && i < result.Count); i++)
            {
                for (int j = 0; (outFeat == null && j < result[i].AssemblyFeatures.Count); j++)
                {
                    if (feature != null && result[i].AssemblyFeatures[j].Feature != null &&
                        result[i].AssemblyFeatures[j].Feature.Equals(feature))
                    {
                        outFeat = result[i].AssemblyFeatures[j];
                    }
                }
            }
            return outFeat;
        }

        #endregion

        #region " Properties"

        /// <summary>
        /// One static position shared by all instances and rebuilt by each Construct.
        /// </summary>
        private static GdtPosition _position = new GdtPosition();

        /// <summary>
        /// Tracks every feature this class creates, whether clones, flipped planes, tangent lines
        /// or cylinders, until the next Construct or ReleaseGdtObject releases it.
        /// </summary>
        private static GdtFeatureCollection _createdFeats = new GdtFeatureCollection();

        /// <summary>
        /// Pool of GdtDatum objects reused by index across Construct calls. It only ever grows.
        /// </summary>
        private static GdtAnnotationCollection _datums = new GdtAnnotationCollection();

        /// <summary>
        /// Starts false, so Isvalid reads false until an instance has been constructed.
        /// </summary>
        private static Boolean _isValid = false;

        #endregion
    }
}
