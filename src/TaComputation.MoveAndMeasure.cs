/*
 * Places each part of an assembly according to its mating method and then measures the resulting
 * distance, working either on the live assembly or on a clone for in-process reports; it also
 * moves a feature's actual into the middle of its tolerance zone. MoveAndMeasure goes through the
 * parts in list order and builds one transform for each part from a source-side and a target-side
 * transform. It refines that transform for tangent contacts and for a secondary plane's near side,
 * moves the part, and records the transform in the maximum or minimum results before calling
 * ComputeDistance. MoveAndMeasureInprocess first copies actuals onto the cloned features and moves
 * the features that depend on the chosen one. It then repeats the per-part placement on the clone
 * and calls ComputeDistanceInProcess. Both read shared fields such as _assembly, _assemblyClone,
 * _fromParts, _toParts, _fromFeatures and _toFeatures, which must be set up before either is
 * called.
 */
using System;
using System.Collections.Generic;
using Math = System.Math;
using ApplicationException = System.ApplicationException;
using DateTime = System.DateTime;

using PrizMetrik.Geometry;

using PrizMetrik.GdtAnalysis;
using PrizMetrik.GdtAnalysisSupport;

#region SWAssembly-managed

namespace SolidWorks.ToleranceAnalysisMinMax
{
	/// <summary>
	/// The class for computing the min / max extents of a 3D assembly.
	/// </summary>
	public partial class TaComputation
	{
		#region Assembly Part Transforms

		/// <summary>
		/// Move each assembly part for computing minimum and
		/// maximum.
		/// </summary>
		private double MoveAndMeasure(TaComputeType type,
			TaToleranceAnalysisResult result,
			GeoPoint nomPoint)
		{
			// Parts are processed strictly in list order, and each part is moved before the loop
			// reaches the next one.
			for (int i = 0; i < _assembly.AssemblyParts.Count; i++)
			{
				// apply transform for subassembly parts
				if (_assembly.AssemblyParts[i] is TaSubAssembly)
				{
					// A subassembly has its inner parts moved by the type-aware overload first,
					// whether or not it has an assembly method of its own.
					TaSubAssembly sub = _assembly.AssemblyParts[i] as TaSubAssembly;
					MoveAssemblyPart(type, sub, result);
				}

				// A part with no assembly method stays where it is, apart from the subassembly
				// step above, and no result transform is recorded for it.
				if (_assembly.AssemblyParts[i].AssemblyMethod != null)
				{
					// Fix hole, pin, fastener size notes back to status where they were before measuring (this might be nominal also)
					FixHolePinFastenerSizes(type, result, _assembly.AssemblyParts[i].AssemblyMethod);

					// Check whether movement is permitted (does fromFeature dependent on sourceFeature?)
					bool canChangeActual = !_measurement.FromPart.Equals(_fromParts[0]) &&
						!_measurement.ToPart.Equals(_fromParts[0]);

					// is canChangeActual valid anymore with target
					foreach (TaAssemblyPartFeature testfeat in _assembly.AssemblyParts[i].AssemblyMethod.Target.PrimaryFeatures)
						canChangeActual = canChangeActual ? _fromChainFeatures.Contains(testfeat.Feature) : canChangeActual;
					// As in the primary loop above, the flag stays true only while every target
					// feature, whether primary, secondary or tertiary, is in _fromChainFeatures.
					// Once it turns false it stays false, and it can only start true when neither
					// measured part is _fromParts[0].
					foreach (TaAssemblyPartFeature testfeat in _assembly.AssemblyParts[i].AssemblyMethod.Target.SecondaryFeatures)
						canChangeActual = canChangeActual ? _fromChainFeatures.Contains(testfeat.Feature) : canChangeActual;
					foreach (TaAssemblyPartFeature testfeat in _assembly.AssemblyParts[i].AssemblyMethod.Target.TertiaryFeatures)
						canChangeActual = canChangeActual ? _fromChainFeatures.Contains(testfeat.Feature) : canChangeActual;

					// Compute transforms
					GeoTransform trf1 = ComputeTransform(_assembly.AssemblyParts[i],
						_assembly.AssemblyParts[i].AssemblyMethod.Source, type, result, true,
						_assembly.AssemblyParts[i].AssemblyMethod.Target, !canChangeActual, null);

					// The flag goes inverted to the source-side call and unchanged to the
					// target-side call, so the two calls always receive opposite values.
					GeoTransform trf2 = ComputeTransform(_assembly.AssemblyParts[i],
						_assembly.AssemblyParts[i].AssemblyMethod.Target, type, result, false,
						_assembly.AssemblyParts[i].AssemblyMethod.Source, canChangeActual, null);

					// After Method Transform
					GeoTransform afterTrf = trf1.Transform(trf2);

					{
						// Check if tertiary transform works in SW2010 mode
						double xrot = 0.0;
						double yrot = 0.0;
						double zrot = 0.0;
						double xmov = 0.0;
						double ymov = 0.0;
						double zmov = 0.0;
						// Only the translation part of trf2 is tested below; the rotation values
						// are read but not used.
						trf2.GetValues(ref xrot, ref yrot, ref zrot, ref xmov, ref ymov, ref zmov);

						// When TaCreateActuals.SW2010Enhancements is set and trf2 still translates
						// by more than 1e-06 on any axis, the source transform is recomputed with
						// the first composite passed as its last argument and combined with trf2
						// again. Otherwise the first composite is kept.
						if (TaCreateActuals.SW2010Enhancements)
						{
							if ((Math.Abs(xmov) > 1e-06) ||
								(Math.Abs(ymov) > 1e-06) ||
								(Math.Abs(zmov) > 1e-06))
							{
								afterTrf = ComputeTransform(_assembly.AssemblyParts[i],
									_assembly.AssemblyParts[i].AssemblyMethod.Source, type, result, true,
									_assembly.AssemblyParts[i].AssemblyMethod.Target, !canChangeActual, afterTrf).
									Transform(trf2);
							}
						}

						// adjust tertiary plane to near side if necessary (if outside plane)
						if (TaCreateActuals.SW2010Enhancements && type != TaComputeType.Nominal &&
							_assembly.AssemblyParts[i].AssemblyMethod.Target.SecondaryCondition == TaAssemblyPartFeatures.eSecondaryCondition.SecPlaneSameNormal)
						{
							// The target's secondary plane is read as an actual plane, while the
							// boundary points come from the source's secondary plane; both
							// features are cast to GdtSimplePlane.
							GeoPlane targPlane = ((GdtSimplePlane)_assembly.AssemblyParts[i].AssemblyMethod.Target.SecondaryFeatures[0].Feature).GetActPlane();
							GeoPointCollection boundPoints = ((GdtSimplePlane)_assembly.AssemblyParts[i].AssemblyMethod.Source.SecondaryFeatures[0].Feature).GetBoundaryPoints();

							// With no boundary points the composite transform is left unchanged.
							if (boundPoints.Count > 0)
							{
								double distn = Double.PositiveInfinity;
								// Distances are taken along the reversed target normal, so a
								// positive value means the moved point lies on the side opposite
								// the plane's normal.
								GeoVector normalDirection = new GeoVector(-targPlane.I, -targPlane.J, -targPlane.K);
								List<double> boundDistances = new List<double>();

								foreach (GeoPoint bp in boundPoints)
								{
									GeoPoint movedBP = bp.Transform(afterTrf);
									GeoVector dist = new GeoVector(GeoPoint.Project(movedBP, targPlane), movedBP);

									double d = normalDirection.Dot(dist);
									boundDistances.Add(d);
									// distn ends as the smallest signed distance; for example,
									// distances 0.3, 0.1 and 0.1000005 give 0.1.
									if (d < distn)
										distn = d;
								}

								// The transform is redone only when even the closest point is more
								// than 1e-06 off, which means every moved boundary point lies off
								// the plane on that side. The source must also have no substitute
								// points yet and a Normal secondary condition.
								if ((distn > 1e-06) &&
									(_assembly.AssemblyParts[i].AssemblyMethod.Source.SubstituteSecondaryBoundaryPoints.Count == 0) &&
									(_assembly.AssemblyParts[i].AssemblyMethod.Source.SecondaryCondition == TaAssemblyPartFeatures.eSecondaryCondition.Normal))
								{
									_assembly.AssemblyParts[i].AssemblyMethod.Source.SubstituteSecondaryBoundaryPoints.Clear();

									for (int b = 0; b < boundDistances.Count; b++)
									{
										// Points within 1e-06 of the minimum become substitutes;
										// with 0.3, 0.1 and 0.1000005, the last two are taken.
										if (Math.Abs(boundDistances[b] - distn) < 1e-06)
											_assembly.AssemblyParts[i].AssemblyMethod.Source.SubstituteSecondaryBoundaryPoints.Add(boundPoints[b]);
									}

									if (_assembly.AssemblyParts[i].AssemblyMethod.Source.SubstituteSecondaryBoundaryPoints.Count > 0)
									{
										// The enclosed condition and the substitute points exist
										// only for this one ComputeTransform call. Afterwards the
										// source is reset to Normal with an empty list, so later
										// calls and later parts see the source as it was; the
										// reset must come after the recomputation.
										_assembly.AssemblyParts[i].AssemblyMethod.Source.SecondaryCondition =
											TaAssemblyPartFeatures.eSecondaryCondition.SecPlaneOppNormalEnclosed;
										afterTrf = ComputeTransform(_assembly.AssemblyParts[i],
											_assembly.AssemblyParts[i].AssemblyMethod.Source, type, result, true,
											_assembly.AssemblyParts[i].AssemblyMethod.Target, !canChangeActual, null).
											Transform(trf2);
										_assembly.AssemblyParts[i].AssemblyMethod.Source.SecondaryCondition =
											TaAssemblyPartFeatures.eSecondaryCondition.Normal;
										_assembly.AssemblyParts[i].AssemblyMethod.Source.SubstituteSecondaryBoundaryPoints.Clear();
									}
								}
							}
						}
					}

					// The part is moved once with the composite before the tangent refinement
					// below recomputes any transforms.
					if (_assembly.AssemblyParts[i] is TaPart)
					{
						TaPart part = _assembly.AssemblyParts[i] as TaPart;
						MoveAssemblyPart(part, afterTrf);
					}
					else if (_assembly.AssemblyParts[i] is TaSubAssembly)
					{
						TaSubAssembly sub = _assembly.AssemblyParts[i] as TaSubAssembly;
						MoveAssemblyPart(sub, afterTrf);
					}

					// added to support rotation about tangents
					if (type != TaComputeType.Nominal)
					{
						if (_assembly.AssemblyParts[i].AssemblyMethod.Target.HasTangent ||
							_assembly.AssemblyParts[i].AssemblyMethod.Target.PlaneAsTangentLine.Count > 0 ||
							_assembly.AssemblyParts[i].AssemblyMethod.Source.HasTangent ||
							_assembly.AssemblyParts[i].AssemblyMethod.Source.PlaneAsTangentLine.Count > 0)
						{
							GeoTransform cumulativeTrf = afterTrf.Clone() as GeoTransform;
							bool trfOkay = false;
							// This loop runs at most ten passes. Each pass recomputes both
							// transforms from the part's current state, moves the part by the new
							// step and folds that step into cumulativeTrf. It stops once a step's
							// translation is below 1e-06 on every axis; rotation is not checked.
							for (int count = 0; !trfOkay && count < 10; count++)
							{
								GeoTransform sourceTrf = ComputeTransform(_assembly.AssemblyParts[i],
									_assembly.AssemblyParts[i].AssemblyMethod.Source, type, result, true,
									_assembly.AssemblyParts[i].AssemblyMethod.Target, !canChangeActual, null);

								trf2 = ComputeTransform(_assembly.AssemblyParts[i],
									_assembly.AssemblyParts[i].AssemblyMethod.Target, type, result, false,
									_assembly.AssemblyParts[i].AssemblyMethod.Source, canChangeActual, null);

								afterTrf = sourceTrf.Transform(trf2);

								if (_assembly.AssemblyParts[i] is TaPart)
								{
									TaPart part = _assembly.AssemblyParts[i] as TaPart;
									MoveAssemblyPart(part, afterTrf);
								}
								else if (_assembly.AssemblyParts[i] is TaSubAssembly)
								{
									TaSubAssembly sub = _assembly.AssemblyParts[i] as TaSubAssembly;
									MoveAssemblyPart(sub, afterTrf);
								}

								cumulativeTrf = cumulativeTrf.Transform(afterTrf);

								double xrot = 0.0;
								double yrot = 0.0;
								double zrot = 0.0;
								double xmov = 0.0;
								double ymov = 0.0;
								double zmov = 0.0;
								afterTrf.GetValues(ref xrot, ref yrot, ref zrot, ref xmov, ref ymov, ref zmov);
								trfOkay = Math.Abs(xmov) < 1e-06 &&
									Math.Abs(ymov) < 1e-06 &&
									Math.Abs(zmov) < 1e-06;
							}

							// After ten passes the loop ends even without reaching that limit. The
							// recorded transform combines the first composite with every
							// refinement step, not just the last one.
							afterTrf = cumulativeTrf;
						}
					}

					switch(type)
					{
						case TaComputeType.Nominal:
							break;
						// Nominal runs store nothing. Maximum goes to the maximum list, and any
						// other type, not only Minimum, falls to the default branch and the
						// minimum list.
						case TaComputeType.Maximum:
							foreach (TaAssemblyObjectResult aor in result.PartResultsMaximum)
							{
								// Only the first result entry that matches this part receives the
								// transform; if none matches, nothing is recorded.
								if (aor.AssemblyObject.Equals(_assembly.AssemblyParts[i]))
								{
									aor.ResultTransform = afterTrf;
									break;
								}
							}
							break;
						default:
							foreach (TaAssemblyObjectResult aor in result.PartResultsMinimum)
							{
								if (aor.AssemblyObject.Equals(_assembly.AssemblyParts[i]))
								{
									aor.ResultTransform = afterTrf;
									break;
								}
							}
							break;
					}
				}
			}

			// The distance is measured only after every part has been placed.
			return ComputeDistance(type, result, nomPoint);
		}

		/// <summary>
		/// Moves each assembly part for computing minimum and
		/// maximum in process assembly report.
		/// </summary>
		private double MoveAndMeasureInprocess(TaComputeType type,
			TaPart part, TaAssemblyFeature feat, GeoTransform trf,
			bool canChangeSize,
			GdtFeatureCollection fromFeatures, GeoUnitVector direction,
			bool moveCompoundSubfeatures)
		{
			// actFeat starts as the live feature and is swapped for its clone in the loop below.
			// When feat is null it stays null, and no dependent features are moved.
			GdtFeature actFeat = feat != null ? feat.Feature : null;

			// Create actuals for cloned parts first
			for (int i = 0; i < _toFeatures.Count; i++)
			{
				// The loop runs to _toFeatures.Count, so fromFeatures and _fromFeatures must each
				// hold at least that many entries, lined up by index with the clones.
				CopyActual(fromFeatures[i],
					_toFeatures[i], moveCompoundSubfeatures);

				// clear tag to prevent the search engine from considering
				// this plane to have been moved
				if (_toFeatures[i] is GdtSimplePlane)
				{
					(_toFeatures[i] as GdtSimplePlane).Tag = new GeoTransform();
				}

				// Position i pairs a source feature with its clone, so a match here redirects the
				// later move onto the clone.
				if (_fromFeatures[i].Equals(actFeat))
					actFeat = _toFeatures[i];
			}

			TaPart tp = part;

			if (part != null)
			{
				// The part is mapped to its clone by its index in _fromParts; if it is not found,
				// or _toParts is too short, tp stays the original part.
				int tpIndex = _fromParts.IndexOf(part);

				if (tpIndex >= 0 && tpIndex < _toParts.Count)
				{
					tp = _toParts[tpIndex] as TaPart;
				}
			}

			// Dependent features move only when a part, a feature and a transform are all present;
			// otherwise the clones keep the copied actuals unchanged.
			if (tp != null && actFeat != null && trf != null)
			{
				// Move all cloned dependent features
				GdtFeatureCollection clonedDependentFeatures =
					new GdtFeatureCollection();

				MoveDependentObjectsInProcess(tp, actFeat,
					trf, clonedDependentFeatures, direction, true,
					moveCompoundSubfeatures);
			}

			// This follows the same placement as MoveAndMeasure, applied to the clone, but without
			// canChangeActual, the hole, pin and fastener size resets, the near-side plane step or
			// any stored result transforms.
			for (int i = 0; i < _assemblyClone.AssemblyParts.Count; i++)
			{
				// apply transform for subassembly parts
				if (_assemblyClone.AssemblyParts[i] is TaSubAssembly)
				{
					TaSubAssembly sub = _assemblyClone.AssemblyParts[i] as TaSubAssembly;
					MoveAssemblyPartInProcess(sub);
				}

				if (_assemblyClone.AssemblyParts[i].AssemblyMethod != null)
				{
					// Compute transforms
					GeoTransform trf1 = ComputeTransformInProcess(
						_assemblyClone.AssemblyParts[i],
						_assemblyClone.AssemblyParts[i].AssemblyMethod.Source,
						null);

					GeoTransform trf2 = ComputeTransformInProcess(
						_assemblyClone.AssemblyParts[i],
						_assemblyClone.AssemblyParts[i].AssemblyMethod.Target,
						null);

					// After Method Transform
					GeoTransform afterTrf = trf1.Transform(trf2);

					// Unlike the live path, the source transform is always recomputed with the
					// first composite passed in, whatever the enhancements flag or trf2's
					// translation.
					afterTrf = ComputeTransformInProcess(
						_assemblyClone.AssemblyParts[i],
						_assemblyClone.AssemblyParts[i].AssemblyMethod.Source,
						afterTrf).Transform(trf2);

					if (_assemblyClone.AssemblyParts[i] is TaPart)
					{
						TaPart part2 = _assemblyClone.AssemblyParts[i] as TaPart;
						MoveAssemblyPart(part2, afterTrf);
					}
					else if (_assemblyClone.AssemblyParts[i] is TaSubAssembly)
					{
						TaSubAssembly sub = _assemblyClone.AssemblyParts[i] as TaSubAssembly;
						MoveAssemblyPart(sub, afterTrf);
					}

					// added to support rotation about tangents
					if (type != TaComputeType.Nominal)
					{
						if (_assemblyClone.AssemblyParts[i].AssemblyMethod.Target.HasTangent ||
							_assemblyClone.AssemblyParts[i].AssemblyMethod.Target.PlaneAsTangentLine.Count > 0 ||
							_assemblyClone.AssemblyParts[i].AssemblyMethod.Source.HasTangent ||
							_assemblyClone.AssemblyParts[i].AssemblyMethod.Source.PlaneAsTangentLine.Count > 0)
						{
							GeoTransform cumulativeTrf = afterTrf.Clone() as GeoTransform;
							bool trfOkay = false;
							// This is the same ten-pass tangent refinement as in MoveAndMeasure,
							// with each step moving the cloned part.
							for (int count = 0; !trfOkay && count < 10; count++)
							{
								GeoTransform sourceTrf = ComputeTransformInProcess(
									_assemblyClone.AssemblyParts[i],
									_assemblyClone.AssemblyParts[i].AssemblyMethod.Source,
									null);

								trf2 = ComputeTransformInProcess(
									_assemblyClone.AssemblyParts[i],
									_assemblyClone.AssemblyParts[i].AssemblyMethod.Target,
									null);

								afterTrf = sourceTrf.Transform(trf2);

								if (_assembly.AssemblyParts[i] is TaPart)
								{
									TaPart part2 = _assemblyClone.AssemblyParts[i] as TaPart;
									MoveAssemblyPart(part2, afterTrf);
								}
								else if (_assembly.AssemblyParts[i] is TaSubAssembly)
								{
									TaSubAssembly sub = _assemblyClone.AssemblyParts[i] as TaSubAssembly;
									MoveAssemblyPart(sub, afterTrf);
								}

								cumulativeTrf = cumulativeTrf.Transform(afterTrf);

								double xrot = 0.0;
								double yrot = 0.0;
								double zrot = 0.0;
								double xmov = 0.0;
								double ymov = 0.0;
								double zmov = 0.0;
								afterTrf.GetValues(ref xrot, ref yrot, ref zrot, ref xmov, ref ymov, ref zmov);
								trfOkay = Math.Abs(xmov) < 1e-06 &&
									Math.Abs(ymov) < 1e-06 &&
									Math.Abs(zmov) < 1e-06;
							}

							afterTrf = cumulativeTrf;
						}
					}
				}
			}

			// The distance is measured on the clone once all parts are placed; canChangeSize is
			// used only here.
			double distance = ComputeDistanceInProcess(type, canChangeSize);

			return distance;
		}

		#endregion Assembly Part Transforms

		/// <summary>
		/// Move size actual feature to middle tolerance zone (for inprocess measurement).
		/// </summary>
		private void MoveToMidZone(TaPart part, TaAssemblyFeature tafeat, GdtFeature feat)
		{
			// find controlling distance between dimension for moving feature
			// this makes actual feature about middle of tolerance zone for feature
			GdtVerifiedFeature drivingFeature = null;

			// The first verified feature whose Feature equals tafeat.Feature drives the move. If
			// none is found, the translation stays zero but the sizes below are still set to their
			// mid values.
			for (int i = 0; drivingFeature == null && i < part.SinglePartToleranceVerification.SortedFeatures.Count; i++)
			{
				if (part.SinglePartToleranceVerification.SortedFeatures[i].Feature.Equals(tafeat.Feature))
				{
					drivingFeature = part.SinglePartToleranceVerification.SortedFeatures[i];
				}
			}

			GeoVector translateVector = new GeoVector(0.0, 0.0, 0.0);

			if (drivingFeature != null)
			{
				GdtDistanceBetween xDim = null;
				GdtDistanceBetween yDim = null;

				// Only the first distance-between control on each of X, Y and Z is used. The Y and
				// Z searches skip controls already taken on an earlier axis, so one dimension is
				// never applied twice.
				for (int i = 0; i < drivingFeature.XControls.Count; i++)
				{
					if (drivingFeature.XControls[i] is GdtDistanceBetween)
					{
						double distBetween = 0.0;
						double upperDist = 0.0;
						double lowerDist = 0.0;

						TaCreateActuals.DistanceBetween(drivingFeature.XControls[i] as GdtDistanceBetween,
							ref distBetween, ref upperDist, ref lowerDist, drivingFeature.Feature);

						// distDiff is the shift from the current distance to the middle of its
						// limits; with upper 10.1, lower 9.9 and a current value of 10.05, it is
						// 10.0 - 10.05 = -0.05 along the control's direction.
						double distDiff = ((upperDist + lowerDist) / 2.0) - distBetween;

						GeoUnitVector distUnitVect = TaCreateActuals.DistanceBetweenDirectionVector(
							drivingFeature.XControls[i] as GdtDistanceBetween);

						// Shifts from the three axes add up, so the feature receives the sum of up
						// to three moves.
						translateVector.IJK(translateVector.I + distUnitVect.I * distDiff,
							translateVector.J + distUnitVect.J * distDiff,
							translateVector.K + distUnitVect.K * distDiff);

						xDim = drivingFeature.XControls[i] as GdtDistanceBetween;
						break;
					}
				}

				for (int i = 0; i < drivingFeature.YControls.Count; i++)
				{
					if (drivingFeature.YControls[i] is GdtDistanceBetween &&
						!drivingFeature.YControls[i].Equals(xDim))
					{
						double distBetween = 0.0;
						double upperDist = 0.0;
						double lowerDist = 0.0;

						TaCreateActuals.DistanceBetween(drivingFeature.YControls[i] as GdtDistanceBetween,
							ref distBetween, ref upperDist, ref lowerDist, drivingFeature.Feature);

						double distDiff = ((upperDist + lowerDist) / 2.0) - distBetween;

						GeoUnitVector distUnitVect = TaCreateActuals.DistanceBetweenDirectionVector(
							drivingFeature.YControls[i] as GdtDistanceBetween);

						translateVector.IJK(translateVector.I + distUnitVect.I * distDiff,
							translateVector.J + distUnitVect.J * distDiff,
							translateVector.K + distUnitVect.K * distDiff);

						yDim = drivingFeature.YControls[i] as GdtDistanceBetween;
						break;
					}
				}

				for (int i = 0; i < drivingFeature.ZControls.Count; i++)
				{
					if (drivingFeature.ZControls[i] is GdtDistanceBetween &&
						!drivingFeature.ZControls[i].Equals(xDim) && 
						!drivingFeature.ZControls[i].Equals(yDim))
					{
						double distBetween = 0.0;
						double upperDist = 0.0;
						double lowerDist = 0.0;

						TaCreateActuals.DistanceBetween(drivingFeature.ZControls[i] as GdtDistanceBetween,
							ref distBetween, ref upperDist, ref lowerDist, drivingFeature.Feature);

						double distDiff = ((upperDist + lowerDist) / 2.0) - distBetween;

						GeoUnitVector distUnitVect = TaCreateActuals.DistanceBetweenDirectionVector(
							drivingFeature.ZControls[i] as GdtDistanceBetween);

						translateVector.IJK(translateVector.I + distUnitVect.I * distDiff,
							translateVector.J + distUnitVect.J * distDiff,
							translateVector.K + distUnitVect.K * distDiff);
						
						// The Z control is not kept, because no later search needs to exclude it.
						break;
					}
				}
			}

			// translate feature
			if (feat is GdtSimpleCone)
			{
				// feat receives the move and sizes, while the controls and size limits come from
				// tafeat. In every branch only the center moves and the axis directions are kept;
				// the cone's last argument is the plain midpoint of the two sizes.
				GdtSimpleCone conefeat = feat as GdtSimpleCone;
				GeoCone cone = conefeat.GetActCone();
				double midSize = (tafeat.MaximumSize + tafeat.MinimumSize) / 2.0;

				cone.XYZIJKA(cone.X + translateVector.I, cone.Y + translateVector.J, cone.Z + translateVector.K,
					cone.I, cone.J, cone.K, midSize);
				conefeat.SetActCone(cone);
			}
			else if (feat is GdtSimpleCylinder)
			{
				GdtSimpleCylinder cylfeat = feat as GdtSimpleCylinder;
				GeoCylinder cyl = cylfeat.GetActCylinder();
				// Here the midpoint is halved again: sizes 10.2 and 9.8 give (10.2 + 9.8) / 4 =
				// 5.0, not 10.0. The circle and sphere branches do the same.
				double midSize = (tafeat.MaximumSize + tafeat.MinimumSize) / 4.0;

				cyl.XYZIJKR(cyl.X + translateVector.I, cyl.Y + translateVector.J, cyl.Z + translateVector.K,
					cyl.I, cyl.J, cyl.K, midSize);
				cylfeat.SetActCylinder(cyl);
			}
			else if (feat is GdtSimpleCircle)
			{
				GdtSimpleCircle circleFeat = feat as GdtSimpleCircle;
				GeoCircle circle = circleFeat.GetActCircle();
				double midSize = (tafeat.MaximumSize + tafeat.MinimumSize) / 4.0;

				circle.XYZIJKR(circle.X + translateVector.I, circle.Y + translateVector.J, circle.Z + translateVector.K,
					circle.I, circle.J, circle.K, midSize);
				circleFeat.SetActCircle(circle);
			}
			else if (feat is GdtSimpleClosedSlot)
			{
				GdtSimpleClosedSlot slotfeat = feat as GdtSimpleClosedSlot;
				GeoClosedSlot slot = slotfeat.GetActClosedSlot();
				double midSize = (tafeat.MaximumSize + tafeat.MinimumSize) / 2.0;
				double midSizeLength = (tafeat.MaximumSizeLength + tafeat.MinimumSizeLength) / 2.0;
				// A mid width or length of zero, for example when both limits are 0, keeps the
				// slot's current width or length instead.
				midSize = midSize == 0.0 ? slot.Width : midSize;
				midSizeLength = midSizeLength == 0.0 ? slot.Length : midSizeLength;

				slot.XYZIJK(slot.Type, slot.X + translateVector.I, slot.Y + translateVector.J, slot.Z + translateVector.K,
					slot.I, slot.J, slot.K,
					slot.LongitudeI, slot.LongitudeJ, slot.LongitudeK,
					midSizeLength, midSize);
				slotfeat.SetActClosedSlot(slot);
			}
			else if (feat is GdtSimpleEllipse)
			{
				GdtSimpleEllipse ellipsefeat = feat as GdtSimpleEllipse;
				GeoEllipse ellipse = ellipsefeat.GetActEllipse();
				double midSize = (tafeat.MaximumSize + tafeat.MinimumSize) / 2.0;
				// The ellipse has no zero fallback, so zero limits set both of its sizes to 0.
				double midSizeLength = (tafeat.MaximumSizeLength + tafeat.MinimumSizeLength) / 2.0;

				ellipse.XYZIJK(ellipse.X + translateVector.I, ellipse.Y + translateVector.J, ellipse.Z + translateVector.K,
					ellipse.I, ellipse.J, ellipse.K,
					ellipse.LongitudeI, ellipse.LongitudeJ, ellipse.LongitudeK,
					midSizeLength, midSize);
				ellipsefeat.SetActEllipse(ellipse);
			}
			else if (feat is GdtSimpleSphere)
			{
				GdtSimpleSphere spherefeat = feat as GdtSimpleSphere;
				GeoSphere sphere = spherefeat.GetActSphere();
				double midSize = (tafeat.MaximumSize + tafeat.MinimumSize) / 4.0;

				sphere.XYZR(sphere.X + translateVector.I, sphere.Y + translateVector.J, sphere.Z + translateVector.K,
					midSize);
				spherefeat.SetActSphere(sphere);
			}
			else if (feat is GdtOpenSlot)
			{
				GdtOpenSlot slotfeat = feat as GdtOpenSlot;
				GeoOpenSlot openslot = slotfeat.GetActOpenSlot();
				double midSize = (tafeat.MaximumSize + tafeat.MinimumSize) / 2.0;

				openslot.XYZIJK(openslot.X + translateVector.I, openslot.Y + translateVector.J, openslot.Z + translateVector.K,
					openslot.I, openslot.J, openslot.K,
					midSize);
				slotfeat.SetActOpenSlot(openslot);
			}
			else if (feat is GdtCompoundWidth)
			{
				GdtCompoundWidth cwfeat = feat as GdtCompoundWidth;
				GeoOpenSlot cw = cwfeat.GetActCompoundWidth();
				double midSize = (tafeat.MaximumSize + tafeat.MinimumSize) / 2.0;

				cw.XYZIJK(cw.X + translateVector.I, cw.Y + translateVector.J, cw.Z + translateVector.K,
					cw.I, cw.J, cw.K,
					midSize);
				// Open slots and compound widths take a single size, and the compound width is
				// written back through TaCreateActuals rather than through a setter on the
				// feature.
				TaCreateActuals.SetActualCompoundWidth(cwfeat, cw);
			}
			else if (feat is GdtSimpleNotch)
			{
				GdtSimpleNotch notchfeat = feat as GdtSimpleNotch;
				GeoNotch notch = notchfeat.GetActNotch();
				double midSize = (tafeat.MaximumSize + tafeat.MinimumSize) / 2.0;
				// The notch uses the same zero fallback as the closed slot, for both width and
				// length.
				midSize = midSize == 0.0 ? notch.Width : midSize;
				double midSizeLength = (tafeat.MaximumSizeLength + tafeat.MinimumSizeLength) / 2.0;
				midSizeLength = midSizeLength == 0.0 ? notch.Length : midSizeLength;

				notch.XYZIJK(notch.Type, notch.X + translateVector.I, notch.Y + translateVector.J, notch.Z + translateVector.K,
					notch.I, notch.J, notch.K,
					notch.LongitudeI, notch.LongitudeJ, notch.LongitudeK,
					midSizeLength, midSize);
				notchfeat.SetActNotch(notch);
			}
			else if (feat is GdtSimplePoint)
			{
				// Points, lines and planes carry no size, so they are only translated, and any
				// feature type not listed here is left unchanged.
				GdtSimplePoint pointfeat = feat as GdtSimplePoint;
				GeoPoint pt = pointfeat.GetActPoint();

				pt.XYZ(pt.X + translateVector.I, pt.Y + translateVector.J, pt.Z + translateVector.K);
				pointfeat.SetActPoint(pt);
			}
			else if (feat is GdtSimpleLine)
			{
				GdtSimpleLine linefeat = feat as GdtSimpleLine;
				GeoLine line = linefeat.GetActLine();

				line.XYZIJK(line.X + translateVector.I, line.Y + translateVector.J, line.Z + translateVector.K,
					line.I, line.J, line.K);
				linefeat.SetActLine(line);
			}
			else if (feat is GdtSimplePlane)
			{
				GdtSimplePlane planefeat = feat as GdtSimplePlane;
				GeoPlane plane = planefeat.GetActPlane();

				plane.XYZIJK(plane.X + translateVector.I, plane.Y + translateVector.J, plane.Z + translateVector.K,
					plane.I, plane.J, plane.K);
				planefeat.SetActPlane(plane);
			}
		}
	}
}

#endregion SWAssembly-managed
