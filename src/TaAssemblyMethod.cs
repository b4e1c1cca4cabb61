/*
 * Pairs a source and a target TaAssemblyPartFeatures and prepares tangent and datum data on them
 * for later tolerance calculations. InitializeForUsage does the setup, and only when
 * TaCreateActuals.SW2010Enhancements is on. It stores the source datum class and runs a
 * nominal-frame comparison of single secondary or tertiary planes. It then clears and rebuilds
 * each side's PlaneAsTangentLine, PlaneTangentLines and TangentVBlock lists by walking the
 * primary, secondary and tertiary tiers index by index, and it sets each side's HasTangent flag.
 * AllSourceFeatures reads the stored datum class, so it depends on InitializeForUsage having run
 * first. The other members only query the two feature sets.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using PrizMetrik.Geometry;
using PrizMetrik.GdtAnalysisSupport;
using PrizMetrik.GdtAnalysis;


namespace SolidWorks.ToleranceAnalysisMinMax
{
	/// <summary>
	/// The fixed Guid gives the class a stable identity when it is exposed through COM interop.
	/// </summary>
	[Guid("DA287113-B826-472C-8A93-DBABCE600FB5")]
	public class TaAssemblyMethod
	{
		// Constructor
		public TaAssemblyMethod()
		{
		}

		// Fields
        private TaAssemblyPartFeatures _source;
        /// <summary>
        /// _target is the second half of the pair, next to _source. InitializeForUsage writes
        /// derived lists and flags into both of them, and it dereferences _target only after a null
        /// check.
        /// </summary>
        private TaAssemblyPartFeatures _target;
        /// <summary>
        /// Stays -1 until InitializeForUsage fills it through GetDatumClassInfo. AllSourceFeatures
        /// compares it with 0x137, so while it is -1 the source secondary and tertiary features
        /// keep their default order.
        /// </summary>
        private int _sourceDatumType = -1;

        // Properties
        public TaAssemblyPartFeatures Source
        {
            get
            {
                return this._source;
            }
            // Assigning a new source does not refresh _sourceDatumType or the derived tangent
            // lists. InitializeForUsage must run again before AllSourceFeatures gives results that
            // match the new source.
            set
            {
                this._source = value;
            }
        }

        public TaAssemblyPartFeatures Target
        {
            get
            {
                return this._target;
            }
            // Like Source, setting Target leaves the tangent lists built by an earlier
            // InitializeForUsage call on the previous objects untouched.
            set
            {
                this._target = value;
            }
        }

        /// <summary>
        /// Builds the derived state that later calculations read from Source and Target. Every step
        /// is gated on TaCreateActuals.SW2010Enhancements. The datum-class lookup needs only a
        /// source. The datum comparison and the tangent-list rebuild also need a target. Calling it
        /// twice is harmless for the lists, because they are cleared before they are refilled.
        /// </summary>
        internal void InitializeForUsage()
        {
            // Reads the source datum class into _sourceDatumType. The transform object is used
            // only for this query.
            if (TaCreateActuals.SW2010Enhancements && (this._source != null))
            {
                TaComputeTransform transform = new TaComputeTransform(this._source);
                bool synth = false;
                // The synth flag is required by the call's signature but is not used afterwards.
                transform.Position.GetDatumClassInfo(ref this._sourceDatumType, ref synth);
                // The datum class is read before the transform's GDT object is released, because
                // Position belongs to that object.
                transform.ReleaseGdtObject();
            }
            // Every block below dereferences both _source and _target, so both must be present.
            if ((TaCreateActuals.SW2010Enhancements && (this._source != null)) && (this._target != null))
            {
                // The comparison runs only when each side has exactly one secondary feature and
                // both are planes, or exactly one tertiary feature and both are planes. A count of
                // 0 or 2 on either side skips it.
                if ((((this._source.SecondaryFeatures.Count == 1) && (this._target.SecondaryFeatures.Count == 1)) && !((this._source.SecondaryFeatures[0].Feature as GdtPlane) == null) && !((this._target.SecondaryFeatures[0].Feature as GdtPlane) == null)) || ((((this._source.TertiaryFeatures.Count == 1) && (this._target.TertiaryFeatures.Count == 1)) && !((this._source.TertiaryFeatures[0].Feature as GdtPlane) == null)) && !((this._target.TertiaryFeatures[0].Feature as GdtPlane) == null)))
                {
                    TaComputeTransform transform2 = new TaComputeTransform(this._source);
                    // VerifyNominalDatums returns the nominal datum frame of the source. The
                    // origin and the X and Z unit vectors mapped through it give that frame's
                    // location and orientation in shared coordinates.
                    GeoTransform xform = transform2.Position.VerifyNominalDatums();
                    GeoPoint locp = new GeoPoint(0.0, 0.0, 0.0).Transform(xform);
                    GeoUnitVector locux = new GeoUnitVector(1.0, 0.0, 0.0).Transform(xform);
                    GeoUnitVector locuz = new GeoUnitVector(0.0, 0.0, 1.0).Transform(xform);
                    int datumclass = 0;
                    bool synth = false;
                    transform2.Position.GetDatumClassInfo(ref datumclass, ref synth);
                    transform2.ReleaseGdtObject();
                    // The same frame extraction is repeated for the target, so both frames can be
                    // compared point to point and axis to axis.
                    TaComputeTransform transform3 = new TaComputeTransform(this._target);
                    GeoTransform xform1 = transform3.Position.VerifyNominalDatums();
                    GeoPoint locp1 = new GeoPoint(0.0, 0.0, 0.0).Transform(xform1);
                    GeoUnitVector locux1 = new GeoUnitVector(1.0, 0.0, 0.0).Transform(xform1);
                    GeoUnitVector locuz1 = new GeoUnitVector(0.0, 0.0, 1.0).Transform(xform1);
                    int datumClass1 = 0;
                    bool synth1 = false;
                    transform3.Position.GetDatumClassInfo(ref datumClass1, ref synth1);
                    transform3.ReleaseGdtObject();
                    // Frames are compared only when both sides report the same datum class, since
                    // the switch below branches on the source class alone.
                    if (datumclass == datumClass1)
                    {
                        // This check is repeated because the outer condition may have been met
                        // through the tertiary tier alone, and the secondary features must not be
                        // indexed then.
                        if (((this._source.SecondaryFeatures.Count == 1) && (this._target.SecondaryFeatures.Count == 1)) && !((this._source.SecondaryFeatures[0].Feature as GdtPlane) == null) && !((this._target.SecondaryFeatures[0].Feature as GdtPlane) == null))
                        {
                            bool swap = false;
                            // Each group of datum class codes chooses which shape is built from
                            // the source frame, a plane or a line, for the coincidence test. Any
                            // other class leaves swap false.
                            switch (datumclass)
                            {
                                case 0xD4:
                                case 0x13B:
                                case 0x13C:
                                case 0x13D:
                                case 0x13E:
                                    {
                                        // The plane passes through the source origin, with the
                                        // source Z axis as its normal.
                                        GeoPlane gpnom = new GeoPlane();
                                        gpnom.XYZIJK(locp.X, locp.Y, locp.Z, locuz.I, locuz.J, locuz.K);
                                        // Coincidence requires the target origin within 0.0001 of
                                        // the source plane, and both the X and the Z axes parallel
                                        // or opposite. Absolute dot products are used, so locux
                                        // (1,0,0) against locux1 (-1,0,0) gives |-1| = 1, above
                                        // the threshold, and still counts as aligned.
                                        if (((gpnom.Distance(locp1) < 0.0001) && (Math.Abs(locux.Dot(locux1)) > 0.99999847691328768)) && (Math.Abs(locuz.Dot(locuz1)) > 0.99999847691328768))
                                        {
                                            swap = true;
                                        }
                                        break;
                                    }

                                case 0xD6:
                                case 0xD8:
                                case 0xDA:
                                case 0xDC:
                                    {
                                        // For these classes only an axis matters. A line along the
                                        // source Z axis is tested instead, and the X axes are
                                        // ignored.
                                        GeoLine gpnom1 = new GeoLine();
                                        gpnom1.XYZIJK(locp.X, locp.Y, locp.Z, locuz.I, locuz.J, locuz.K);
                                        // The target origin must lie within 0.0001 of the source
                                        // axis line, and the Z axes must be parallel or opposite.
                                        if ((gpnom1.Distance(locp1) < 0.0001) && (Math.Abs(locuz.Dot(locuz1)) > 0.99999847691328768))
                                        {
                                            swap = true;
                                        }
                                        break;
                                    }
                            }
                            // When the frames coincide, both secondary planes are evaluated in
                            // assembly coordinates, with their nominal planes, normals and
                            // boundary points.
                            if (swap)
                            {
                                GdtPlane srcplane = this._source.SecondaryFeatures[0].Feature as GdtPlane;
                                GdtPlane tgtplane = this._target.SecondaryFeatures[0].Feature as GdtPlane;
                                GdtFeatureCollection toDelete = new GdtFeatureCollection();
                                // A part with a transform has its plane cloned before moving it.
                                // The stored feature stays in part coordinates, and only the moved
                                // copy goes into toDelete.
                                if (this._source.SecondaryFeatures[0].Part.Transform != null)
                                {
                                    ICloneable t = srcplane;
                                    if (t != null)
                                    {
                                        srcplane = (t.Clone() as GdtPlane);
                                        toDelete.Add(srcplane);
                                        // TransformFeature moves the clone into assembly
                                        // coordinates. If the part has no transform, the stored
                                        // plane is read as it is.
                                        TaAssembly.TransformFeature(this._source.SecondaryFeatures[0].Part.Transform, srcplane);
                                    }
                                }
                                if (this._target.SecondaryFeatures[0].Part.Transform != null)
                                {
                                    ICloneable t1 = tgtplane;
                                    if (t1 != null)
                                    {
                                        tgtplane = (t1.Clone() as GdtPlane);
                                        toDelete.Add(tgtplane);
                                        TaAssembly.TransformFeature(this._target.SecondaryFeatures[0].Part.Transform, tgtplane);
                                    }
                                }
                                // These reads use whichever plane object was chosen above, either
                                // the moved clone or the stored feature.
                                GeoPlane srcnom = (srcplane as GdtSimplePlane).GetNomPlane();
                                GeoVector srcnnormal = new GeoVector(srcnom.I, srcnom.J, srcnom.K);
                                GeoPlane tgtnom = (tgtplane as GdtSimplePlane).GetNomPlane();
                                GeoVector tgtnnormal = new GeoVector(tgtnom.I, tgtnom.J, tgtnom.K);
                                GeoPointCollection srcboundpts = (srcplane as GdtSimplePlane).GetBoundaryPoints();
                                GeoPointCollection tgtboundpts = (tgtplane as GdtSimplePlane).GetBoundaryPoints();
                                // Releases only the clones made here, so this runs zero, one or
                                // two times. Stored features are never released by this method.
                                for (int j = 0; j < toDelete.Count; j++)
                                {
                                    toDelete[j].ReleaseFeatureReferences();
                                    GdtPart.ReleaseGdtObject(toDelete[j]);
                                }
                            }
                        }
                        // This is the tertiary counterpart of the secondary check. It runs
                        // separately, so both tiers can be handled in one call when each has a
                        // single plane on both sides.
                        if (((this._source.TertiaryFeatures.Count == 1) && (this._target.TertiaryFeatures.Count == 1)) && !((this._source.TertiaryFeatures[0].Feature as GdtPlane) == null) && !((this._target.TertiaryFeatures[0].Feature as GdtPlane) == null))
                        {
                            bool swap1 = false;
                            // Class 0x13E appears in both switches, so a pair with that class can
                            // go through both the secondary and the tertiary test.
                            switch (datumclass)
                            {
                                case 0xD3:
                                case 0x13A:
                                case 0x13E:
                                    {
                                        // This plane is built from the target frame's origin and Z
                                        // axis. swap1 needs the distance test and both axis tests
                                        // to pass.
                                        GeoPlane gpnom2 = new GeoPlane();
                                        gpnom2.XYZIJK(locp1.X, locp1.Y, locp1.Z, locuz1.I, locuz1.J, locuz1.K);
                                        if (((gpnom2.Distance(locp1) < 0.0001) && (Math.Abs(locux.Dot(locux1)) > 0.99999847691328768)) && (Math.Abs(locuz.Dot(locuz1)) > 0.99999847691328768))
                                        {
                                            swap1 = true;
                                        }
                                        break;
                                    }
                            }
                            if (swap1)
                            {
                                GdtPlane srcplane1 = this._source.TertiaryFeatures[0].Feature as GdtPlane;
                                GdtPlane tgtplane1 = this._target.TertiaryFeatures[0].Feature as GdtPlane;
                                GdtFeatureCollection toDelete1 = new GdtFeatureCollection();
                                // The clone-then-transform steps match the secondary branch, with
                                // clones tracked in toDelete1 for release.
                                if (this._source.TertiaryFeatures[0].Part.Transform != null)
                                {
                                    ICloneable t2 = srcplane1;
                                    if (t2 != null)
                                    {
                                        srcplane1 = (t2.Clone() as GdtPlane);
                                        toDelete1.Add(srcplane1);
                                        TaAssembly.TransformFeature(this._source.TertiaryFeatures[0].Part.Transform, srcplane1);
                                    }
                                }
                                if (this._target.TertiaryFeatures[0].Part.Transform != null)
                                {
                                    ICloneable t3 = tgtplane1;
                                    if (t3 != null)
                                    {
                                        tgtplane1 = (t3.Clone() as GdtPlane);
                                        toDelete1.Add(tgtplane1);
                                        TaAssembly.TransformFeature(this._target.TertiaryFeatures[0].Part.Transform, tgtplane1);
                                    }
                                }
                                GeoPlane srcnom1 = (srcplane1 as GdtSimplePlane).GetNomPlane();
                                GeoVector srcnnormal1 = new GeoVector(srcnom1.I, srcnom1.J, srcnom1.K);
                                GeoPlane tgtnom1 = (tgtplane1 as GdtSimplePlane).GetNomPlane();
                                GeoVector tgtnnormal1 = new GeoVector(tgtnom1.I, tgtnom1.J, tgtnom1.K);
                                GeoPointCollection srcboundpts1 = (srcplane1 as GdtSimplePlane).GetBoundaryPoints();
                                GeoPointCollection tgtboundpts1 = (tgtplane1 as GdtSimplePlane).GetBoundaryPoints();
                                // Frees the temporary tertiary clones once their nominal data has
                                // been read.
                                for (int k = 0; k < toDelete1.Count; k++)
                                {
                                    toDelete1[k].ReleaseFeatureReferences();
                                    GdtPart.ReleaseGdtObject(toDelete1[k]);
                                }
                            }
                        }
                    }
                }
                // Clears every derived list on both sides first, so repeated calls rebuild them
                // and do not add duplicates.
                if (TaCreateActuals.SW2010Enhancements)
                {
                    this._source.PlaneAsTangentLine.Clear();
                    this._source.PlaneTangentLines.Clear();
                    this._target.PlaneTangentLines.Clear();
                    this._target.PlaneAsTangentLine.Clear();
                    this._source.TangentVBlock.Clear();
                    this._source.TangentVBlockCylinders.Clear();
                    this._source.TangentVBlockPlanes.Clear();
                    this._target.TangentVBlock.Clear();
                    this._target.TangentVBlockCylinders.Clear();
                    this._target.TangentVBlockPlanes.Clear();
                    // Primary features are paired by index only when both sides have the same
                    // count. Otherwise this tier adds nothing to the tangent lists.
                    if (this._source.PrimaryFeatures.Count == this._target.PrimaryFeatures.Count)
                    {
                        List<GdtSimpleCylinder> sourcecylinder = new List<GdtSimpleCylinder>();
                        List<GdtSimpleCylinder> targetcylinder = new List<GdtSimpleCylinder>();
                        List<GdtSimplePlane> sourceplane = new List<GdtSimplePlane>();
                        List<GdtSimplePlane> targetplane = new List<GdtSimplePlane>();
                        // The four local lists collect tangent cylinder/plane pairs for this tier
                        // only. They feed the V-block test after the loop.
                        for (int i = 0; i < this._source.PrimaryFeatures.Count; i++)
                        {
                            // A plane facing an intersect line is recorded on the plane's side.
                            // The plane's feature record goes to PlaneAsTangentLine and the line
                            // to PlaneTangentLines, so the two lists grow in step and share
                            // indexes.
                            if ((this._source.PrimaryFeatures[i].Feature is GdtIntersectLine) && (this._target.PrimaryFeatures[i].Feature is GdtPlane))
                            {
                                this._target.PlaneAsTangentLine.Add(this._target.PrimaryFeatures[i]);
                                GdtIntersectLine tl = this._source.PrimaryFeatures[i].Feature as GdtIntersectLine;
                                this._target.PlaneTangentLines.Add(tl);
                            }
                            else if ((this._source.PrimaryFeatures[i].Feature is GdtPlane) && (this._target.PrimaryFeatures[i].Feature is GdtIntersectLine))
                            {
                                this._source.PlaneAsTangentLine.Add(this._source.PrimaryFeatures[i]);
                                GdtIntersectLine tl = this._target.PrimaryFeatures[i].Feature as GdtIntersectLine;
                                this._source.PlaneTangentLines.Add(tl);
                            }
                            // A pair counts only when both sides are flagged IsTangent, one a
                            // simple cylinder and the other a simple plane. The plane's side
                            // records the pair in its tangent-line lists, and the local lists keep
                            // the cylinder and plane for the V-block test.
                            if ((this._source.PrimaryFeatures[i].IsTangent && (this._source.PrimaryFeatures[i].Feature is GdtSimpleCylinder)) && (this._target.PrimaryFeatures[i].IsTangent && (this._target.PrimaryFeatures[i].Feature is GdtSimplePlane)))
                            {
                                sourcecylinder.Add(this._source.PrimaryFeatures[i].Feature as GdtSimpleCylinder);
                                targetplane.Add(this._target.PrimaryFeatures[i].Feature as GdtSimplePlane);
                                this._target.PlaneAsTangentLine.Add(this._target.PrimaryFeatures[i]);
                                this._target.PlaneTangentLines.Add(this._source.PrimaryFeatures[i].Feature);
                            }
                            else if ((this._target.PrimaryFeatures[i].IsTangent && (this._target.PrimaryFeatures[i].Feature is GdtSimpleCylinder)) && (this._source.PrimaryFeatures[i].IsTangent && (this._source.PrimaryFeatures[i].Feature is GdtSimplePlane)))
                            {
                                targetcylinder.Add(this._target.PrimaryFeatures[i].Feature as GdtSimpleCylinder);
                                sourceplane.Add(this._source.PrimaryFeatures[i].Feature as GdtSimplePlane);
                                this._source.PlaneAsTangentLine.Add(this._source.PrimaryFeatures[i]);
                                this._source.PlaneTangentLines.Add(this._target.PrimaryFeatures[i].Feature);
                            }
                        }
                        // A V-block needs more than one pair on this tier, and every index must
                        // hold a source plane facing a target cylinder. Example: 2 primaries on
                        // each side, both tangent plane/cylinder pairs, give sourceplane.Count 2,
                        // which equals the target count and targetcylinder.Count.
                        if ((((sourceplane.Count > 1) && (sourceplane.Count == this._target.PrimaryFeatures.Count)) && (targetcylinder.Count == sourceplane.Count)))
                        {
                            bool valid = true;
                            // Every target cylinder must equal the first one, so the planes all
                            // touch the same cylinder. One different cylinder sets valid to false
                            // and stops the loop.
                            for (int i = 1; i < targetcylinder.Count; i++)
                            {
                                if (targetcylinder[0].Equals(targetcylinder[i]) == false)
                                {
                                    valid = false;
                                    break;
                                }
                            }
                            GeoLine commonline = null;
                            // Intersects the first plane with each later plane. commonline keeps
                            // the last valid intersection line and stays null when no pair of
                            // planes gives one.
                            for (int i = 1; i < sourceplane.Count; i++)
                            {
                                GeoPlane gp1 = sourceplane[0].GetNomPlane();
                                GeoPlane gp2 = sourceplane[i].GetNomPlane();
                                GeoLine gpintersectAxis = GeoLine.Intersect(gp1, gp2);
                                if ((gpintersectAxis != null) && gpintersectAxis.IsValid)
                                {
                                    commonline = gpintersectAxis;
                                }
                            }
                            // The V-block lists are filled only for one shared cylinder with
                            // planes that meet along a line.
                            if (valid && (commonline != null))
                            {
                                // Entries are added in index order, so TangentVBlock[i] on the
                                // source lines up with TangentVBlockCylinders[i], and the same
                                // holds for the target's planes. targetcylinder has one entry per
                                // feature here, so indexing by i is in range.
                                for (int i = 0; i < this._source.PrimaryFeatures.Count; i++)
                                {
                                    this._source.TangentVBlock.Add(this._source.PrimaryFeatures[i]);
                                    this._source.TangentVBlockCylinders.Add(targetcylinder[i]);
                                    this._target.TangentVBlock.Add(this._target.PrimaryFeatures[i]);
                                    this._target.TangentVBlockPlanes.Add(sourceplane[i]);
                                }
                            }
                        }
                        else if ((((targetplane.Count > 1) && (targetplane.Count == this._target.PrimaryFeatures.Count)) && (sourcecylinder.Count == targetplane.Count)))
                        {
                            // This mirrors the case above with the sides swapped: source
                            // cylinders, all equal to the first, face target planes that must meet
                            // along a line.
                            bool valid = true;
                            for (int i = 1; i < sourcecylinder.Count; i++)
                            {
                                if (sourcecylinder[0].Equals(sourcecylinder[i]) == false)
                                {
                                    valid = false;
                                    break;
                                }
                            }
                            GeoLine commonline = null;
                            for (int i = 1; i < targetplane.Count; i++)
                            {
                                GeoPlane gp1 = targetplane[0].GetNomPlane();
                                GeoPlane gp2 = targetplane[i].GetNomPlane();
                                GeoLine gpintersectAxis = GeoLine.Intersect(gp1, gp2);
                                if ((gpintersectAxis != null) && gpintersectAxis.IsValid)
                                {
                                    commonline = gpintersectAxis;
                                }
                            }
                            if (valid && (commonline != null))
                            {
                                // The target side gets the cylinder lists and the source side gets
                                // the planes, the opposite of the preceding branch.
                                for (int i = 0; i < this._target.PrimaryFeatures.Count; i++)
                                {
                                    this._target.TangentVBlock.Add(this._target.PrimaryFeatures[i]);
                                    this._target.TangentVBlockCylinders.Add(sourcecylinder[i]);
                                    this._source.TangentVBlock.Add(this._source.PrimaryFeatures[i]);
                                    this._source.TangentVBlockPlanes.Add(targetplane[i]);
                                }
                            }
                        }
                    }
                    // The secondary tier goes through the same pairing and V-block test as the
                    // primary tier, with its own fresh local lists.
                    if (this._source.SecondaryFeatures.Count == this._target.SecondaryFeatures.Count)
                    {
                        List<GdtSimpleCylinder> sourcecylinder = new List<GdtSimpleCylinder>();
                        List<GdtSimpleCylinder> targetcylinder = new List<GdtSimpleCylinder>();
                        List<GdtSimplePlane> sourceplane = new List<GdtSimplePlane>();
                        List<GdtSimplePlane> targetplane = new List<GdtSimplePlane>();
                        for (int i = 0; i < this._source.SecondaryFeatures.Count; i++)
                        {
                            if ((this._source.SecondaryFeatures[i].Feature is GdtIntersectLine) && (this._target.SecondaryFeatures[i].Feature is GdtPlane))
                            {
                                this._target.PlaneAsTangentLine.Add(this._target.SecondaryFeatures[i]);
                                GdtIntersectLine tl = this._source.SecondaryFeatures[i].Feature as GdtIntersectLine;
                                this._target.PlaneTangentLines.Add(tl);
                            }
                            else if ((this._source.SecondaryFeatures[i].Feature is GdtPlane) && (this._target.SecondaryFeatures[i].Feature is GdtIntersectLine))
                            {
                                this._source.PlaneAsTangentLine.Add(this._source.SecondaryFeatures[i]);
                                GdtIntersectLine tl = this._target.SecondaryFeatures[i].Feature as GdtIntersectLine;
                                this._source.PlaneTangentLines.Add(tl);
                            }
                            // As for primaries, only the plane's side records a tangent
                            // cylinder/plane pair in its PlaneAsTangentLine and PlaneTangentLines.
                            if ((this._source.SecondaryFeatures[i].IsTangent && (this._source.SecondaryFeatures[i].Feature is GdtSimpleCylinder)) && (this._target.SecondaryFeatures[i].IsTangent && (this._target.SecondaryFeatures[i].Feature is GdtSimplePlane)))
                            {
                                sourcecylinder.Add(this._source.SecondaryFeatures[i].Feature as GdtSimpleCylinder);
                                targetplane.Add(this._target.SecondaryFeatures[i].Feature as GdtSimplePlane);
                                this._target.PlaneAsTangentLine.Add(this._target.SecondaryFeatures[i]);
                                this._target.PlaneTangentLines.Add(this._source.SecondaryFeatures[i].Feature);
                            }
                            else if ((this._target.SecondaryFeatures[i].IsTangent && (this._target.SecondaryFeatures[i].Feature is GdtSimpleCylinder)) && (this._source.SecondaryFeatures[i].IsTangent && (this._source.SecondaryFeatures[i].Feature is GdtSimplePlane)))
                            {
                                targetcylinder.Add(this._target.SecondaryFeatures[i].Feature as GdtSimpleCylinder);
                                sourceplane.Add(this._source.SecondaryFeatures[i].Feature as GdtSimplePlane);
                                this._source.PlaneAsTangentLine.Add(this._source.SecondaryFeatures[i]);
                                this._source.PlaneTangentLines.Add(this._target.SecondaryFeatures[i].Feature);
                            }
                        }
                        // Counts are checked against the secondary tier, so a V-block found here
                        // is built from secondary features only.
                        if ((((sourceplane.Count > 1) && (sourceplane.Count == this._target.SecondaryFeatures.Count)) && (targetcylinder.Count == sourceplane.Count)))
                        {
                            bool valid = true;
                            for (int i = 1; i < targetcylinder.Count; i++)
                            {
                                if (targetcylinder[0].Equals(targetcylinder[i]) == false)
                                {
                                    valid = false;
                                    break;
                                }
                            }
                            GeoLine commonline = null;
                            for (int i = 1; i < sourceplane.Count; i++)
                            {
                                GeoPlane gp1 = sourceplane[0].GetNomPlane();
                                GeoPlane gp2 = sourceplane[i].GetNomPlane();
                                GeoLine gpintersectAxis = GeoLine.Intersect(gp1, gp2);
                                if ((gpintersectAxis != null) && gpintersectAxis.IsValid)
                                {
                                    commonline = gpintersectAxis;
                                }
                            }
                            if (valid && (commonline != null))
                            {
                                // Appends after any primary V-block entries, so one side's
                                // TangentVBlock can hold entries from several tiers in tier order.
                                for (int i = 0; i < this._source.SecondaryFeatures.Count; i++)
                                {
                                    this._source.TangentVBlock.Add(this._source.SecondaryFeatures[i]);
                                    this._source.TangentVBlockCylinders.Add(targetcylinder[i]);
                                    this._target.TangentVBlock.Add(this._target.SecondaryFeatures[i]);
                                    this._target.TangentVBlockPlanes.Add(sourceplane[i]);
                                }
                            }
                        }
                        else if ((((targetplane.Count > 1) && (targetplane.Count == this._target.SecondaryFeatures.Count)) && (sourcecylinder.Count == targetplane.Count)))
                        {
                            bool valid = true;
                            for (int i = 1; i < sourcecylinder.Count; i++)
                            {
                                if (sourcecylinder[0].Equals(sourcecylinder[i]) == false)
                                {
                                    valid = false;
                                    break;
                                }
                            }
                            GeoLine commonline = null;
                            for (int i = 1; i < targetplane.Count; i++)
                            {
                                GeoPlane gp1 = targetplane[0].GetNomPlane();
                                GeoPlane gp2 = targetplane[i].GetNomPlane();
                                GeoLine gpintersectAxis = GeoLine.Intersect(gp1, gp2);
                                if ((gpintersectAxis != null) && gpintersectAxis.IsValid)
                                {
                                    commonline = gpintersectAxis;
                                }
                            }
                            if (valid && (commonline != null))
                            {
                                for (int i = 0; i < this._target.SecondaryFeatures.Count; i++)
                                {
                                    this._target.TangentVBlock.Add(this._target.SecondaryFeatures[i]);
                                    this._target.TangentVBlockCylinders.Add(sourcecylinder[i]);
                                    this._source.TangentVBlock.Add(this._source.SecondaryFeatures[i]);
                                    this._source.TangentVBlockPlanes.Add(targetplane[i]);
                                }
                            }
                        }
                    }
                    // The tertiary tier repeats the pairing, with one difference in the tangent
                    // cylinder/plane branches below.
                    if (this._source.TertiaryFeatures.Count == this._target.TertiaryFeatures.Count)
                    {
                        List<GdtSimpleCylinder> sourcecylinder = new List<GdtSimpleCylinder>();
                        List<GdtSimpleCylinder> targetcylinder = new List<GdtSimpleCylinder>();
                        List<GdtSimplePlane> sourceplane = new List<GdtSimplePlane>();
                        List<GdtSimplePlane> targetplane = new List<GdtSimplePlane>();
                        for (int i = 0; i < this._source.TertiaryFeatures.Count; i++)
                        {
                            if ((this._source.TertiaryFeatures[i].Feature is GdtIntersectLine) && (this._target.TertiaryFeatures[i].Feature is GdtPlane))
                            {
                                this._target.PlaneAsTangentLine.Add(this._target.TertiaryFeatures[i]);
                                GdtIntersectLine tl = this._source.TertiaryFeatures[i].Feature as GdtIntersectLine;
                                this._target.PlaneTangentLines.Add(tl);
                            }
                            else if ((this._source.TertiaryFeatures[i].Feature is GdtPlane) && (this._target.TertiaryFeatures[i].Feature is GdtIntersectLine))
                            {
                                this._source.PlaneAsTangentLine.Add(this._source.TertiaryFeatures[i]);
                                GdtIntersectLine tl = this._target.TertiaryFeatures[i].Feature as GdtIntersectLine;
                                this._source.PlaneTangentLines.Add(tl);
                            }
                            if ((this._source.TertiaryFeatures[i].IsTangent && (this._source.TertiaryFeatures[i].Feature is GdtSimpleCylinder)) && (this._target.TertiaryFeatures[i].IsTangent && (this._target.TertiaryFeatures[i].Feature is GdtSimplePlane)))
                            {
                                sourcecylinder.Add(this._source.TertiaryFeatures[i].Feature as GdtSimpleCylinder);
                                targetplane.Add(this._target.TertiaryFeatures[i].Feature as GdtSimplePlane);
                                this._target.PlaneAsTangentLine.Add(this._target.TertiaryFeatures[i]);
                                this._target.PlaneTangentLines.Add(this._source.TertiaryFeatures[i].Feature);
                                // Unlike the primary and secondary tiers, the cylinder's side also
                                // records the pair, with its own feature in PlaneAsTangentLine and
                                // the facing plane in PlaneTangentLines.
                                this._source.PlaneAsTangentLine.Add(this._source.TertiaryFeatures[i]);
                                this._source.PlaneTangentLines.Add(this._target.TertiaryFeatures[i].Feature);
                            }
                            else if ((this._target.TertiaryFeatures[i].IsTangent && (this._target.TertiaryFeatures[i].Feature is GdtSimpleCylinder)) && (this._source.TertiaryFeatures[i].IsTangent && (this._source.TertiaryFeatures[i].Feature is GdtSimplePlane)))
                            {
                                targetcylinder.Add(this._target.TertiaryFeatures[i].Feature as GdtSimpleCylinder);
                                sourceplane.Add(this._source.TertiaryFeatures[i].Feature as GdtSimplePlane);
                                this._source.PlaneAsTangentLine.Add(this._source.TertiaryFeatures[i]);
                                this._source.PlaneTangentLines.Add(this._target.TertiaryFeatures[i].Feature);
                                // The target side is recorded too, so a tertiary tangent pair adds
                                // one entry to both sides' lists.
                                this._target.PlaneAsTangentLine.Add(this._target.TertiaryFeatures[i]);
                                this._target.PlaneTangentLines.Add(this._source.TertiaryFeatures[i].Feature);
                            }
                        }
                        // The V-block test for tertiary features works as for the other tiers,
                        // with the counts taken from TertiaryFeatures.
                        if ((((sourceplane.Count > 1) && (sourceplane.Count == this._target.TertiaryFeatures.Count)) && (targetcylinder.Count == sourceplane.Count)))
                        {
                            bool valid = true;
                            for (int i = 1; i < targetcylinder.Count; i++)
                            {
                                if (targetcylinder[0].Equals(targetcylinder[i]) == false)
                                {
                                    valid = false;
                                    break;
                                }
                            }
                            GeoLine commonline = null;
                            for (int i = 1; i < sourceplane.Count; i++)
                            {
                                GeoPlane gp1 = sourceplane[0].GetNomPlane();
                                GeoPlane gp2 = sourceplane[i].GetNomPlane();
                                GeoLine gpintersectAxis = GeoLine.Intersect(gp1, gp2);
                                if ((gpintersectAxis != null) && gpintersectAxis.IsValid)
                                {
                                    commonline = gpintersectAxis;
                                }
                            }
                            // V-block entries from this tier go after those of the primary and
                            // secondary tiers.
                            if (valid && (commonline != null))
                            {
                                for (int i = 0; i < this._source.TertiaryFeatures.Count; i++)
                                {
                                    this._source.TangentVBlock.Add(this._source.TertiaryFeatures[i]);
                                    this._source.TangentVBlockCylinders.Add(targetcylinder[i]);
                                    this._target.TangentVBlock.Add(this._target.TertiaryFeatures[i]);
                                    this._target.TangentVBlockPlanes.Add(sourceplane[i]);
                                }
                            }
                        }
                        else if ((((targetplane.Count > 1) && (targetplane.Count == this._target.TertiaryFeatures.Count)) && (sourcecylinder.Count == targetplane.Count)))
                        {
                            bool valid = true;
                            for (int i = 1; i < sourcecylinder.Count; i++)
                            {
                                if (sourcecylinder[0].Equals(sourcecylinder[i]) == false)
                                {
                                    valid = false;
                                    break;
                                }
                            }
                            GeoLine commonline = null;
                            for (int i = 1; i < targetplane.Count; i++)
                            {
                                GeoPlane gp1 = targetplane[0].GetNomPlane();
                                GeoPlane gp2 = targetplane[i].GetNomPlane();
                                GeoLine gpintersectAxis = GeoLine.Intersect(gp1, gp2);
                                if ((gpintersectAxis != null) && gpintersectAxis.IsValid)
                                {
                                    commonline = gpintersectAxis;
                                }
                            }
                            if (valid && (commonline != null))
                            {
                                for (int i = 0; i < this._target.TertiaryFeatures.Count; i++)
                                {
                                    this._target.TangentVBlock.Add(this._target.TertiaryFeatures[i]);
                                    this._target.TangentVBlockCylinders.Add(sourcecylinder[i]);
                                    this._source.TangentVBlock.Add(this._source.TertiaryFeatures[i]);
                                    this._source.TangentVBlockPlanes.Add(targetplane[i]);
                                }
                            }
                        }
                    }
                    // HasTangent becomes true when any feature in any tier of that side is flagged
                    // IsTangent, whether or not it joined a pair above. The loop conditions and
                    // the breaks stop the scan at the first hit.
                    bool hastangent = false;
                    for (int i = 0; ((hastangent == false) && (i < this._source.PrimaryFeatures.Count)); i++)
                    {
                        if (this._source.PrimaryFeatures[i].IsTangent == true)
                        {
                            hastangent = true;
                            break;
                        }
                    }
                    for (int i = 0; ((hastangent == false) && (i < this._source.SecondaryFeatures.Count)); i++)
                    {
                        if (this._source.SecondaryFeatures[i].IsTangent == true)
                        {
                            hastangent = true;
                            break;
                        }
                    }
                    for (int i = 0; ((hastangent == false) && (i < this._source.TertiaryFeatures.Count)); i++)
                    {
                        if (this._source.TertiaryFeatures[i].IsTangent == true)
                        {
                            hastangent = true;
                            break;
                        }
                    }
                    // An empty side, or one with no tangent feature, ends with HasTangent false.
                    this._source.HasTangent = hastangent;
                    // The flag is reset so the target's result does not inherit the source's.
                    hastangent = false;
                    for (int i = 0; ((hastangent == false) && (i < this._target.PrimaryFeatures.Count)); i++)
                    {
                        if (this._target.PrimaryFeatures[i].IsTangent == true)
                        {
                            hastangent = true;
                            break;
                        }
                    }
                    for (int i = 0; ((hastangent == false) && (i < this._target.SecondaryFeatures.Count)); i++)
                    {
                        if (this._target.SecondaryFeatures[i].IsTangent == true)
                        {
                            hastangent = true;
                            break;
                        }
                    }
                    for (int i = 0; ((hastangent == false) && (i < this._target.TertiaryFeatures.Count)); i++)
                    {
                        if (this._target.TertiaryFeatures[i].IsTangent == true)
                        {
                            hastangent = true;
                            break;
                        }
                    }
                    this._target.HasTangent = hastangent;
                }
            }
        }

        /// <summary>
        /// True only when both sides are present and each reports itself valid. The &amp;&amp;
        /// operators keep IsValid from being called on a null side.
        /// </summary>
        public bool IsValid()
        {
            bool result = false;
            if (((this._source != null) && (this._target != null)) && (this._source.IsValid() && this._target.IsValid()))
            {
                result = true;
            }
            return result;
        }


		/// <summary>
		/// Looks for the feature in all three source tiers and then all three target tiers,
		/// counting members of pattern features. The target is searched only when the source gave
		/// no match.
		/// </summary>
		public bool ContainsFeature(GdtFeature feature)
		{
			bool result = false;
			if (this._source != null)
			{
				result = ((result || this.UsesFeature(feature, this._source.PrimaryFeatures)) || this.UsesFeature(feature, this._source.SecondaryFeatures)) || this.UsesFeature(feature, this._source.TertiaryFeatures);
			}
			if ((this._target != null) & !result)
			{
				result = ((result || this.UsesFeature(feature, this._target.PrimaryFeatures)) || this.UsesFeature(feature, this._target.SecondaryFeatures)) || this.UsesFeature(feature, this._target.TertiaryFeatures);
			}
			return result;
		}
		
		/// <summary>
		/// Compares the feature with each entry using Equals and stops at the first match. For a
		/// GdtPattern entry it also compares the pattern's sub-features, one level deep. An empty
		/// collection returns false, and feature must be non-null whenever feats has entries.
		/// </summary>
		private bool UsesFeature(GdtFeature feature, TaAssemblyPartFeatureCollection feats)
		{
			bool result = false;
			int i = 0;
			while (!result && i < feats.Count)
			{
				result = feature.Equals(feats[i].Feature);
				if (!result && feats[i].Feature is GdtPattern)
				{
					int j = 0;
					GdtAppliedFeatureCollection pfeats = (feats[i].Feature as GdtPattern).GetSubFeatures();
					while (!result && j < pfeats.Count)
					{
						result = feature.Equals(pfeats[j].Feature);
						j++;
					}
				}
				i++;
			}
			return result;
		}

        /// <summary>
        /// Lists the source features in the order primary, secondary, tertiary. swap reports
        /// whether the last two tiers were exchanged, and it is set to false even when the source
        /// is null and the result is empty.
        /// </summary>
        public GdtFeatureCollection AllSourceFeatures(GeoPoint center, out bool swap)
        {
            GdtFeatureCollection result = new GdtFeatureCollection();
            swap = false;
            if (this._source != null)
            {
                // Reordering is considered only when InitializeForUsage stored datum class 0x137
                // and the source has exactly one secondary and one tertiary feature.
                if ((this._sourceDatumType == 0x137) && ((this._source.SecondaryFeatures.Count == 1) && (this._source.TertiaryFeatures.Count == 1)))
                {
                    CentroidPoint cp = new CentroidPoint();
                    GeoPoint cps = cp.GetNomPoint(this._source.SecondaryFeatures[0].Feature);
                    GeoPoint cpt = cp.GetNomPoint(this._source.TertiaryFeatures[0].Feature);
                    GeoVector st = new GeoVector(cps, cpt);
                    // Both centroids are projected onto the secondary-to-tertiary direction, and
                    // the one nearer to center goes first. Example: cps (0,0,0), cpt (10,0,0),
                    // center (8,0,0) give |(10,0,0)·(-8,0,0)| = 80 and |(10,0,0)·(2,0,0)| = 20. 80
                    // > 20, so swap is true and the tertiary feature is listed before the
                    // secondary.
                    swap = Math.Abs(st.Dot(new GeoVector(center, cps))) > Math.Abs(st.Dot(new GeoVector(center, cpt)));
                }
                for (int i = 0; i < this._source.PrimaryFeatures.Count; i++)
                {
                    result.Add(this._source.PrimaryFeatures[i].Feature);
                }
                // Primary features always come first, whatever the swap.
                if (swap)
                {
                    for (int i = 0; i < this._source.TertiaryFeatures.Count; i++)
                    {
                        result.Add(this._source.TertiaryFeatures[i].Feature);
                    }
                    for (int i = 0; i < this._source.SecondaryFeatures.Count; i++)
                    {
                        result.Add(this._source.SecondaryFeatures[i].Feature);
                    }
                }
                else
                {
                    for (int i = 0; i < this._source.SecondaryFeatures.Count; i++)
                    {
                        result.Add(this._source.SecondaryFeatures[i].Feature);
                    }
                    for (int i = 0; i < this._source.TertiaryFeatures.Count; i++)
                    {
                        result.Add(this._source.TertiaryFeatures[i].Feature);
                    }
                }
            }
            return result;
        }

		/// <summary>
		/// Lists the target features primary, secondary, tertiary, with no reordering. Pattern
		/// features appear as the pattern itself, not its sub-features, and a null target gives an
		/// empty collection.
		/// </summary>
		public GdtFeatureCollection AllTargetFeatures()
		{
			GdtFeatureCollection features = new GdtFeatureCollection();
			if (this._target != null)
			{
				for (int i = 0; i < this._target.PrimaryFeatures.Count; i++)
				{
					features.Add(this._target.PrimaryFeatures[i].Feature);
				}
				for (int i = 0; i < this._target.SecondaryFeatures.Count; i++)
				{
					features.Add(this._target.SecondaryFeatures[i].Feature);
				}
				for (int i = 0; i < this._target.TertiaryFeatures.Count; i++)
				{
					features.Add(this._target.TertiaryFeatures[i].Feature);
				}
			}
			return features;
		}
	}
}
