/*
 * Holds the state of one tolerance-analysis computation: the measurement and assembly it works on,
 * and a deep clone of both, built once, on which features are moved and measured. Compute creates
 * the actual features and runs the measurement pass. ComputeInprocessDistance runs a single
 * move-and-measure on the clones for one changed feature. MoveDependentObjectsInProcess carries a
 * feature's movement to features linked to it through datums, distance-between tolerances or
 * constructed features, recursing with a list of features already moved. CloneInProcess pairs
 * original and cloned parts and features by index, and Close closes the cloned parts.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

using PrizMetrik.GdtAnalysis;
using PrizMetrik.GdtAnalysisSupport;
using PrizMetrik.Geometry;

namespace SolidWorks.ToleranceAnalysisMinMax
{
	public partial class TaComputation 
	{
		#region Internal Variables

		/// <summary>
		/// Set through the Measurement and Assembly properties. Compute and
		/// ComputeInprocessDistance do nothing while either is null.
		/// </summary>
		private TaMeasurement _measurement;
		private TaAssembly _assembly;
		/// <summary>
		/// DeepClone puts the original parts in _fromParts and their clones in _toParts at matching
		/// indexes, so entry ip of one corresponds to entry ip of the other. CloneInProcess and
		/// Close rely on that alignment.
		/// </summary>
		private TaAssemblyObjectCollection _toParts = new TaAssemblyObjectCollection();
		private TaAssemblyObjectCollection _fromParts = new TaAssemblyObjectCollection();
		/// <summary>
		/// Non-null once CloneInProcess has run. That null check is what limits cloning to a single
		/// pass.
		/// </summary>
		private TaAssembly _assemblyClone;
		private TaMeasurement _measurementClone;
		/// <summary>
		/// DeepClone fills this with original features and _toFeatures with their clones at
		/// matching indexes. ComputeMeasurement snapshots _fromFeatures, and
		/// ComputeInprocessDistance passes it on.
		/// </summary>
		private GdtFeatureCollection _fromFeatures;
		private GdtFeatureCollection _toFeatures;
		/// <summary>
		/// Set by Compute to the result object of the current run.
		/// </summary>
		private TaToleranceAnalysisResult _result;
		private GdtFeatureCollection _fromChainFeatures = new GdtFeatureCollection();
		private GeoUnitVector _floatDir = new GeoUnitVector();
		#endregion
		public TaComputation()
		{		}
		/// <summary>
		/// Closes the Part of each TaPart in the cloned set. Entries of other types, and TaParts
		/// without a Part, are skipped.
		/// </summary>
		public void Close()
		{
			for (int i = 0; i < _toParts.Count; i++)
			{
				if (_toParts[i] is TaPart)
				{
					TaPart p = _toParts[i] as TaPart;
					if (p != null && p.Part != null)
					{
						p.Part.Close();
					}
				}
			}
		}
		#region Public Properties

		public TaMeasurement Measurement
		{
			get
			{
				return _measurement;
			}
			set
			{
				_measurement = value;
			}
		}
		public TaAssembly Assembly
		{
			get
			{
				return _assembly;
			}
			set
			{
				_assembly = value;
			}
		}
		#endregion

		/// <summary>
		/// Does nothing unless both Assembly and Measurement are set. CreateActuals runs first with
		/// the same type and result, then ComputeMeasurement measures and fills the result.
		/// </summary>
		public void Compute(TaComputeType type, TaToleranceAnalysisResult result)
		{
			if (_assembly != null && _measurement != null)
			{
				_result = result;

				this.CreateActuals(type, result);

				this.ComputeMeasurement(type, result);
			}


		}

		/// <summary>
		/// Moves feat by trf and adds it to done. It then goes through each tolerance applied to
		/// feat and moves the features that depend on it by the transform their own tolerance
		/// implies, recursing with the same done list. The datum and distance-between branches skip
		/// features already in done. firstCall is true only at the top of a chain, and it gates the
		/// constructed-feature pass at the end. moveCompoundSubs is passed unchanged to every
		/// MoveActFeat and recursive call.
		/// </summary>
		private void MoveDependentObjectsInProcess(TaPart part, GdtFeature feat, GeoTransform trf, GdtFeatureCollection done, GeoUnitVector direction, bool firstCall, bool moveCompoundSubs)
		{
			MoveActFeat(feat, trf, true, moveCompoundSubs);
			done.Add(feat);
			GdtObjectCollection tolerances = new GdtObjectCollection();
			TaCreateActuals.AppliedTolerances(feat, tolerances);
			for (int i = 0; i < tolerances.Count; i++)
			{
				// A datum on feat lets other frames reference feat. Each referencing frame with
				// datums, except orientation frames, has its controlled feature moved by the
				// change in its datum reference frame.
				if (tolerances[i] is GdtDatum)
				{
					//if dependent is a datum set , move the datum features
					GdtObjectCollection dependentFrames = tolerances[i].GetGdtObjectReferences();
					for (int j = 0; j < dependentFrames.Count; j++)
					{
						if (dependentFrames[j] is GdtWithDatums && !(dependentFrames[j] is GdtOrientation))
						{
							GdtWithDatums g = dependentFrames[j] as GdtWithDatums;	//primary tol defining datum(s)

							// Moves feat back to its position before trf, so that pa2 below
							// captures the datum reference frame as it was before the move: the
							// nominal frame composed with the actual one.
							MoveActFeat(feat, trf.Invert(), true, moveCompoundSubs);
							ArrayList primaryHPts = new ArrayList();	//extra points for each primary datum, if certain SW2010 datums with special hole processing to retain
							ArrayList secondaryHPts = new ArrayList();
							ArrayList tertiaryHPts = new ArrayList();
							GdtAppliedDatumCollection priDat = g.GetPrimaryDatums();
							GdtAppliedDatumCollection secDat = g.GetSecondaryDatums();
							GdtAppliedDatumCollection terDat = g.GetTertiaryDatums();

							GeoTransform pa = g.VerifyNominalDatums();
							GeoTransform pa1 = g.VerifyActualDatums();		//first calc needed to initialize external values
							GeoTransform pa2 = new GeoTransform();
							if (pa != null && pa1 != null)
							{
								pa2 = pa.Transform(pa1);
							}

							// Re-applies trf so the evaluation below sees the moved datum.
							MoveActFeat(feat, trf, true, moveCompoundSubs);

							// For datum class values 30 to 39 or 300 to 399, SetHighPoints is
							// called on every primary, secondary and tertiary datum feature. Its
							// bool result is stored at the same index, so the ClearCompPts calls
							// below act only where it returned true.
							if (TaCreateActuals.SW2010Enhancements)	//temporarily add points to datum holes to fix 3934.
							{
								int pclass = 0;
								bool gl = false;
								g.GetDatumClassInfo(ref pclass, ref gl);
								if ((pclass >= 30 && pclass <= 39) || (pclass >= 300 && pclass <= 399))
								{
									for (int ipd = 0; ipd < priDat.Count; ipd++)
									{
										primaryHPts.Add(SetHighPoints(priDat[ipd].Datum.Feature, null, null));
									}
									for (int isd = 0; isd < secDat.Count; isd++)
									{
										secondaryHPts.Add(SetHighPoints(secDat[isd].Datum.Feature, null, null));
									}
									for (int itd = 0; itd < terDat.Count; itd++)
									{
										tertiaryHPts.Add(SetHighPoints(terDat[itd].Datum.Feature, null, null));
									}
								}
							}

							// The moved frame is evaluated with limited degrees of freedom. pd2
							// stays a freshly constructed transform when either evaluation returns
							// null.
							GeoTransform pd = g.VerifyNominalDatums();
							bool invalid = false;
							DatumZoneCollection ddc = new DatumZoneCollection();
							GeoTransform pd1 = g.VerifyActualDatumsLimitedDOF(ref invalid, ddc);
							GeoTransform pd2 = new GeoTransform();
							if (pd != null & pd1 != null)
							{
								//move actual datums to nominal limited by plane's direction
								GdtFeature datFeat = g.Feature;
								// A pattern is replaced by its first sub-feature until a
								// non-pattern is reached. An empty pattern yields null and skips
								// the adjustment.
								while (datFeat is GdtPattern)
								{
									GdtAppliedFeatureCollection subfeats = (datFeat as GdtPattern).GetSubFeatures();
									datFeat = subfeats.Count > 0 ? subfeats[0].Feature : null;
								}
								if (datFeat != null)
								{
									//affect only "simple" features, not composites
									CentroidPoint c = new CentroidPoint();
									GeoUnitVector cent = c.GetVector(datFeat);
									GeoUnitVector norm = null;
									// For these simpler feature kinds, the CentroidPoint vector is
									// passed to DOFLimits as a normal rather than as an axis.
									if (datFeat is GdtLine || datFeat is GdtSimplePlane || datFeat is GdtSimplePoint || datFeat is GdtOpenSlot || datFeat is GdtCompoundWidth || datFeat is GdtCompoundWedge)
									{
										norm = cent;
										cent = null;
									}
									GeoVector move = g.DOFLimits(direction, cent, norm, pd1);
									move = new GeoVector(0d, 0d, 0d);
									move.IJK(move.I, move.J, move.K);
									pd1.XYZ(pd1.X + move.I, pd1.Y + move.J, pd1.Z + move.K);
								}
								pd2 = pd.Transform(pd1);
							}

							// Removes the extra points from each datum feature whose SetHighPoints
							// call returned true. The lists are empty when the class test did not
							// apply.
							for (int ip = 0; ip < primaryHPts.Count; ip++)	//if extra points added, remove them
							{
								if ((bool)primaryHPts[ip] == true)
								{
									ClearCompPts(priDat[ip].Datum.Feature);
								}
							}
							for (int iss = 0; iss < secondaryHPts.Count; iss++)
							{
								if ((bool)secondaryHPts[iss] == true)
								{
									ClearCompPts(secDat[iss].Datum.Feature);
								}
							}
							for (int it = 0; it < tertiaryHPts.Count; it++)
							{
								if ((bool)tertiaryHPts[it] == true)
								{
									ClearCompPts(terDat[it].Datum.Feature);
								}
							}

							// p is the change of the datum frame: the inverse of the frame before
							// the move times the frame after it. It is applied to the feature the
							// frame controls.
							GeoTransform p = pa2.Invert().Multiply(pd2);
							// Stops the recursion from returning to features already moved in this
							// chain, such as features that reference each other as datums.
							if (!done.Contains(g.Feature))
							{
								MoveDependentObjectsInProcess(part, g.Feature, p, done, direction, false, moveCompoundSubs);
							}
						}
					}
				}
				else if (tolerances[i] is GdtDistanceBetween)
				{
					// A distance-between tolerance whose origin is feat carries the movement to
					// the feature it measures. The origin is ignored when ControlsSize reports
					// that the distance is the size of a compound feature.
					GdtDistanceBetween distb = tolerances[i] as GdtDistanceBetween;

					GdtFeatureCollection originFeatures = new GdtFeatureCollection();
					if (distb.OriginFeature != null && !ControlsSize(distb))
					{
						originFeatures.Add(distb.OriginFeature);
						//if origin feature is composite hole, need to test subfeatures since measurement may be on them
						if (distb.OriginFeature is GdtCompoundHole)
						{
							// For a compound hole origin, the sub-cylinder with the smallest
							// nominal radius also counts as an origin: with sub-radii 5 and 3, the
							// radius-3 cylinder is added.
							GdtAppliedFeatureCollection subfeats = (distb.OriginFeature as GdtCompoundHole).GetSubFeatures();
							GdtCylinder s1 = null;
							double r = double.MaxValue;
							foreach (GdtAppliedFeature subfeat in subfeats)
							{
								if (subfeat.Feature is GdtCylinder)
								{
									GdtCylinder cyl = subfeat.Feature as GdtCylinder;
									GeoCylinder c = cyl.GetNomCylinder();
									if (c.R < r)
									{
										r = c.R;
										s1 = cyl;
									}
								}
							}
							if (s1 != null)
							{
								originFeatures.Add(s1);
							}
						}
					}

					if (originFeatures.Contains(feat) && distb.Feature != null && !done.Contains(distb.Feature))
					{
						GeoPoint op = new GeoPoint();
						GeoUnitVector dir = new GeoUnitVector();
						// op keeps the nominal origin point only when the origin type is
						// nominalToDistanceBetweenOrigin; otherwise it is null.
						if (distb.Feature.DistanceBetweenOriginData(GdtActualNominal.nominalAsDesigned, op, dir) !=
							GdtFeature.GdtDistanceBetweenOriginType.nominalToDistanceBetweenOrigin)
						{
							op = null;
						}

						//first assume MOVGBL applies and use original transformation
						MoveActFeat(feat, trf.Invert(), true, moveCompoundSubs);
						//determine direction vector for distance derived as distance between actual values of
						//distance between origin data
						GeoUnitVector disdir = TaCreateActuals.DistanceBetweenDirectionVector(distb);
						// pe is the transform along the distance direction with feat moved back to
						// its position before trf.
						GeoTransform pe = TaCreateActuals.ComputeTransform(feat, disdir, false, op);

						MoveActFeat(feat, trf, true, moveCompoundSubs);
						//determine direction vector for distance derived as distance between actual values of
						//distance between origin data
						disdir = TaCreateActuals.DistanceBetweenDirectionVector(distb);
						// pf is the same transform with feat at its moved position.
						GeoTransform pf = TaCreateActuals.ComputeTransform(feat, disdir, false, op);

						// pg is the change from pe to pf. It is applied to the measured feature,
						// and the recursion carries it on from there.
						GeoTransform pg = pe.Invert().Multiply(pf);
						//The transform needs to be used when moving GenToleranceSchemes.
						MoveDependentObjectsInProcess(part, distb.Feature, pg, done, direction, false, moveCompoundSubs);
					}
				}
				else if (tolerances[i] is GdtAngleBetween)
				{
					// Angle-between tolerances cause no movement here.
					GdtAngleBetween angb = tolerances[i] as GdtAngleBetween;
					if ((feat as GdtFeature).Equals(angb.OriginFeature))
					{
						//move the angle between origin control too, if it's origin feature at nominal size is feat
						//Nothing much to do, since angl will already be automatically marked moved.
					}
				}
			}

			// Runs only at the top of a chain and only when ManipulateConstructSubFeatures is set.
			// Intersect and best-fit features of the part are processed whether or not they use
			// feat; a compound notch only when feat is its open side.
			if (TaCreateActuals.ManipulateConstructSubFeatures && firstCall)
			{
				//if a constructed feature, move underlying features too
				foreach (GdtFeature f in part.Part.Features)
				{
					if (f is GdtIntersectPlane || f is GdtIntersectLine || f is GdtIntersectPoint ||
						 f is GdtBestfitPlane || f is GdtCompoundNotch)
					{
						if (f is GdtIntersectLine)
						{
							// Both plane features are cast to GdtPlane. The line is moved against
							// each plane only when both are simple planes.
							GdtIntersectLine il = f as GdtIntersectLine;
							GdtFeature f1 = il.GetPlaneFeature1().Feature;
							GeoPlane p11 = ((GdtPlane)f1).GetActPlane();
							GeoPlane p12 = ((GdtPlane)f1).GetNomPlane();
							GdtFeature f2 = il.GetPlaneFeature2().Feature;
							GeoPlane p21 = ((GdtPlane)f2).GetActPlane();
							GeoPlane p22 = ((GdtPlane)f2).GetNomPlane();
							if (f1 is GdtSimplePlane && f2 is GdtSimplePlane)
							{
								TaCreateActuals.MoveConstructedIntersectLine(part, il, f1, f2);
								TaCreateActuals.MoveConstructedIntersectLine(part, il, f2, f1);
							}

							p11 = ((GdtPlane)f1).GetActPlane();		//2nd calc to retrieve moved values
							p21 = ((GdtPlane)f2).GetActPlane();
							GeoLine l1 = il.GetActLine();
							// Evaluate rebuilds the actual line from the moved planes, and ti is
							// the transform from the old line to the new one.
							il.Evaluate();
							GeoLine l2 = il.GetActLine();
							GeoTransform ti = TaCreateActuals.LineTransform(l1, l2);
							// Undoes the move that Evaluate made, because the recursive call below
							// begins by applying ti itself and then propagates it with a fresh
							// done list.
							MoveActFeat(il, ti.Invert(), false, moveCompoundSubs);
							GdtFeatureCollection inDone = new GdtFeatureCollection();
							MoveDependentObjectsInProcess(part, il, ti, inDone, direction, false, moveCompoundSubs);
						}
						else if (f is GdtIntersectPoint)
						{
							// Same scheme as the intersect line, with the transform taken between
							// the old and re-evaluated actual points.
							GdtIntersectPoint ip = f as GdtIntersectPoint;
							GdtFeature f1 = ip.GetFeature1().Feature;
							GdtFeature f2 = ip.GetFeature2().Feature;
							TaCreateActuals.MoveConstructedIntersectPoint(part, ip, f1, f2);
							TaCreateActuals.MoveConstructedIntersectPoint(part, ip, f2, f1);
							GeoPoint p1 = (ip as GdtSimplePoint).GetActPoint();
							ip.Evaluate();
							GeoPoint p2 = (ip as GdtSimplePoint).GetActPoint();
							GeoTransform t = TaCreateActuals.PointTransform(p1, p2);
							MoveActFeat(ip, t.Invert(), false, moveCompoundSubs);
							GdtFeatureCollection inDone = new GdtFeatureCollection();
							MoveDependentObjectsInProcess(part, ip, t, inDone, direction, false, moveCompoundSubs);
						}
						else if (f is GdtIntersectPlane)
						{
							// Intersect planes are moved against both features, but nothing that
							// depends on them is propagated.
							GdtIntersectPlane ip = f as GdtIntersectPlane;
							GdtFeature f1 = ip.GetFeature1().Feature;
							GdtFeature f2 = ip.GetFeature2().Feature;
							TaCreateActuals.MoveConstructedIntersectPlane(part, ip, f1, f2);
							TaCreateActuals.MoveConstructedIntersectPlane(part, ip, f2, f1);
						}
						else if (f is GdtBestfitPlane)
						{
							// Each sub-feature of a best-fit plane is moved through
							// MoveConstructedBestfitPlane, and the transform it reports is
							// propagated from that sub-feature with a fresh done list.
							GdtBestfitPlane bp = f as GdtBestfitPlane;
							GdtAppliedFeatureCollection baf = bp.GetSubFeatures();
							foreach (GdtAppliedFeature af in baf)
							{
								GeoTransform trfill;
								TaCreateActuals.MoveConstructedBestfitPlane(part, bp, af.Feature, out trfill);
								//trfill needs to be used when moving GenToleranceSchemes, too
								GdtFeatureCollection innDone = new GdtFeatureCollection();
								MoveDependentObjectsInProcess(part, af.Feature, trfill, innDone, direction, false, moveCompoundSubs);
							}
						}
						else if (f is GdtCompoundNotch)
						{
							// When feat is the notch's open-side reference, the closed-end feature
							// is moved by the same trf. Otherwise nothing happens.
							GdtCompoundNotch cnf = f as GdtCompoundNotch;
							GdtFeature openFeat = cnf.GetOpenSideReferenceFeature();
							GdtFeature closedFeat = (cnf.GetClosedEndFeature()) as GdtFeature;
							if (openFeat != null && closedFeat != null)
							{
								if (openFeat.Equals(feat))	//if this feature is open side of the notch, move the closed feature
								{
									GdtFeatureCollection innDone = new GdtFeatureCollection();
									MoveDependentObjectsInProcess(part, closedFeat, trf, innDone, direction, false, moveCompoundSubs);
								}
							}
						}
					}
				}
			}

		}

		/// <summary>
		/// Returns true when distb.Feature is a sub-feature of a compound width, closed slot or
		/// notch and the distance runs between that compound's two plane features in either order,
		/// or between a closed slot's two end features. For a compound width with planes A and B, a
		/// distance from A to B or from B to A gives true, and a distance from A to another plane
		/// gives false. A feature that is not a compound sub-feature gives false.
		/// </summary>
		private bool ControlsSize(GdtDistanceBetween distb)
		{
			//test if distance between value controls the feature argument as a composite of itself
			//return false if controls distance it's not a composite part of
			bool yes = false;
			GdtFeature f = TaCreateActuals.IsCompoundSubFeature(distb.Feature);
			if (f != null)
			{
				if (f is GdtCompoundWidth)
				{
					GdtCompoundWidth cw = f as GdtCompoundWidth;
					if (distb.Feature.Equals(cw.GetPlaneFeature1()) && distb.OriginFeature.Equals(cw.GetPlaneFeature2()) ||
						 distb.Feature.Equals(cw.GetPlaneFeature2()) && distb.OriginFeature.Equals(cw.GetPlaneFeature1()))
					{
						yes = true;
					}
				}
				else if (f is GdtCompoundClosedSlot3D)
				{
					GdtCompoundClosedSlot3D cs = f as GdtCompoundClosedSlot3D;
					if (distb.Feature.Equals(cs.GetPlaneFeature1()) && distb.OriginFeature.Equals(cs.GetPlaneFeature2()) ||
						 distb.Feature.Equals(cs.GetPlaneFeature2()) && distb.OriginFeature.Equals(cs.GetPlaneFeature1()))
					{
						yes = true;
					}
					if (distb.Feature.Equals(cs.GetEndFeature1()) && distb.OriginFeature.Equals(cs.GetEndFeature2()) ||
						 distb.Feature.Equals(cs.GetEndFeature2()) && distb.OriginFeature.Equals(cs.GetEndFeature1()))
					{
						yes = true;
					}
				}
				else if (f is GdtCompoundNotch)
				{
					GdtCompoundNotch cn = f as GdtCompoundNotch;
					if (distb.Feature.Equals(cn.GetPlaneFeature1()) && distb.OriginFeature.Equals(cn.GetPlaneFeature2()) ||
						 distb.Feature.Equals(cn.GetPlaneFeature2()) && distb.OriginFeature.Equals(cn.GetPlaneFeature1()))
					{
						yes = true;
					}
				}
			}
			return yes;
		}

		/// <summary>
		/// Figure out how much the specified scenario changes the measurement. Don't modify any of the data you were passed.
		/// </summary>
		/// <param name="type">Type of measurement</param>
		/// <param name="part">Part whose feature has changed</param>
		/// <param name="feat">Feature that has changed</param>
		/// <param name="trf">Transformation describing the new location of part</param>
		/// <returns>Amount the path changes</returns>
		public double ComputeInprocessDistance(TaComputeType type, TaPart part, TaAssemblyFeature feat, GeoTransform trf, GeoUnitVector direction)
		{
			double change = 0.0;

			if (_assembly != null && _measurement != null)
			{
				CloneInProcess();

				change = MoveAndMeasureInprocess(type, part, feat, trf, true, _fromFeatures, direction, true);

			}
			return change;
		}

		/// <summary>
		/// Builds the clones once. The measurement is cloned, the assembly is deep-cloned into
		/// index-aligned original and clone lists, and the cloned measurement's from and to ends
		/// are pointed at the cloned part and feature.
		/// </summary>
		private void CloneInProcess()
		{
			if (_assemblyClone == null)
			{
				_fromFeatures = new GdtFeatureCollection();
				_toFeatures = new GdtFeatureCollection();
				GdtAnnotationCollection c1 = new GdtAnnotationCollection();
				GdtAnnotationCollection c2 = new GdtAnnotationCollection();

				_measurementClone = _measurement.Clone() as TaMeasurement;


				// Emptied so that DeepClone's part entries start at index 0 in both lists and stay
				// aligned with each other.
				_toParts.Clear();
				_fromParts.Clear();
				_assemblyClone = _assembly.DeepClone(_measurement, _measurementClone, _fromParts, _toParts,
					_fromFeatures, _toFeatures, c1, c2);

				// For the original feature the measurement starts from, the cloned feature at the
				// same index and the clone of FromPart, found by matching in _fromParts, become
				// the cloned measurement's from end. The stored point and vector are reused
				// unchanged. The to end is matched the same way.
				for (int i = 0; i < _fromFeatures.Count; i++)
				{
					if (_fromFeatures[i].Equals(_measurement.FromFeature))
					{
						for (int ip = 0; ip < _fromParts.Count; ip++)
						{
							if (_fromParts[ip].Equals(_measurement.FromPart))
							{
								_measurementClone.SetFromFeature(_toParts[ip] as TaPart, _toFeatures[i], _measurement.FromPoint, _measurement.FromPointVector);
							}
						}
					}
					if (_fromFeatures[i].Equals(_measurement.ToFeature))
					{
						for (int ip = 0; ip < _fromParts.Count; ip++)
						{
							if (_fromParts[ip].Equals(_measurement.ToPart))
							{
								_measurementClone.SetToFeature(_toParts[ip] as TaPart, _toFeatures[i], _measurement.ToPoint, _measurement.ToPointVector);
							}
						}
					}
				}

				// Runs once on the newly built cloned assembly, before any move uses it.
				TaToleranceAnalysis.SinglePartVerification(_assemblyClone);
			}
		}

	}
}
