/*
 * Computes the transform by which a floating part's datum features may move in a minimum or
 * maximum tolerance analysis, and records that movement in the analysis results. The compute type
 * picks a result collection and a signed measurement direction, and a TaComputeTransform built
 * from them supplies the GdtPosition whose datums are fitted. Floating datum features at each tier
 * are cloned, resized through ApplyFloatSize and reapplied at MMC. Nominal and actual datum frames
 * are then verified, with high points set around the actual fit. The DOF-limit move is compared
 * with the FindFloatOrientation result, the larger one updates the results, and every cloned
 * object is released before returning.
 */
using PrizMetrik.Geometry;
using PrizMetrik.GdtAnalysis;
using PrizMetrik.GdtAnalysisSupport;
using System;
using System.Collections;

namespace SolidWorks.ToleranceAnalysisMinMax
{
	public partial class TaComputation
	{
		#region Function: ComputeTransform
		/*
		 * This function computes the movement of features for floating parts.  If partTrf is not nothing then perform a bidirectional calculation |Max A - Min B|.
		 */
		private GeoTransform ComputeTransform(TaAssemblyObject asmobj, TaAssemblyPartFeatures asmFeats, TaComputeType type, TaToleranceAnalysisResult result, bool isSource, TaAssemblyPartFeatures otheAsmFeats, bool dofBenefitDir, GeoTransform partTrf)
		{
			// Only reassigned when both verified datum transforms exist, so otherwise this
			// default-constructed transform is what the method returns.
			GeoTransform trf = new GeoTransform();
			TaAssemblyObjectResultCollection resultCollection = null;
			GeoUnitVector direction = null;
			// For Nominal, resultCollection and direction stay null and are passed that way into
			// TaComputeTransform.
			if(type != TaComputeType.Nominal)
			{
				if(type == TaComputeType.Maximum)
				{
					resultCollection = result.PartResultsMaximum;
					// Maximum looks along the negated measurement direction and Minimum along a
					// clone of it; both are new vectors, so the in-place flip below never alters
					// _measurement.Direction.
					direction = new GeoUnitVector(-this._measurement.Direction.I, -this._measurement.Direction.J, -this._measurement.Direction.K);
				}
				else
				{
					resultCollection = result.PartResultsMinimum;
					direction = this._measurement.Direction.Clone() as GeoUnitVector;
				}
			}
			if(!isSource && direction != null)
			{
				// The non-source side of the bidirectional calculation looks the other way: a
				// Minimum run on a non-source part with direction (0,0,1) ends up with (0,0,-1),
				// the same as Maximum on the source.
				direction.IJK(-direction.I, -direction.J, -direction.K);
			}
			// Unlike resultCollection this is never null, since Nominal takes the minimum results;
			// movement, size flags and chain resets below are written here.
			TaAssemblyObjectResultCollection objResultCollection = type == TaComputeType.Maximum ? result.PartResultsMaximum : result.PartResultsMinimum;

			// Supplies the position whose datum collections are edited below and written back
			// before the datum frames are verified.
			TaComputeTransform compTransform = new TaComputeTransform(type, asmFeats, direction, resultCollection);
			GdtPosition gdtpos = compTransform.Position;
			// Each datum collection is indexed in step with the matching asmFeats feature list, so
			// it must hold at least as many entries as that list.
			GdtAppliedDatumCollection gdtAppPrimDatums = gdtpos.GetPrimaryDatums();
			GdtAppliedDatumCollection gdtAppSecDatums = gdtpos.GetSecondaryDatums();
			GdtAppliedDatumCollection gdtAppTerDatums = gdtpos.GetTertiaryDatums();

			// Set when a datum at that tier is the measurement's from or to feature; this decides
			// the flag passed to ApplyFloatSize and whether size-change flags are set later.
			GdtFeature fromFeat = null;
			GdtFeature secFeat = null;
			GdtFeature terFeat = null;

			// Every cloned feature and created annotation is kept here and released at the end,
			// once the position no longer needs them.
			ArrayList createdGdtObjs = new ArrayList();
			GdtAnnotationCollection allNewDims = new GdtAnnotationCollection();
			// Filled by ApplyFloatSize; later supplies contributing annotations and has
			// CanChangeSize reset.
			TaAssemblyFeatureCollection allFloatDims = new TaAssemblyFeatureCollection();

			// The three tier loops match, except that only the primary loop feeds allNewDims for
			// orientation work.
			for (int i=0; i<asmFeats.PrimaryFeatures.Count; i++)
			{
				GdtDatum gDatum = gdtAppPrimDatums[i].Datum;

				// Checked before the datum's feature is swapped for its clone, so fromFeat holds
				// the original object that result entries can match with Equals.
				if(gDatum.Feature.Equals(this._measurement.FromFeature) || gDatum.Feature.Equals(this._measurement.ToFeature))
				{
					fromFeat = gDatum.Feature;
				}

				// Non-floating datums keep their feature and material condition as they were.
				if(asmFeats.PrimaryFeatures[i].IsFloating)
				{
					// A feature that does not support cloning is not replaced or added to
					// createdGdtObjs, but it is still set to MMC and resized below.
					ICloneable ctrlObj = asmFeats.PrimaryFeatures[i].Feature as ICloneable;
					if (ctrlObj != null)
					{
						//Clone the tolerance feature
						gDatum.Feature = ctrlObj.Clone() as GdtFeature;
						// The clone becomes the datum feature, so size changes land on a copy and
						// not on the assembly's own feature; CopyActual carries the actual
						// geometry across.
						this.CopyActual(asmFeats.PrimaryFeatures[i].Feature, gDatum.Feature, false);

						createdGdtObjs.Add(gDatum.Feature);
						// Each pattern sub-feature is cloned and resized against gFeat, the
						// original captured before SetAppliedFeature replaces it.
						if (gDatum.Feature is GdtPattern) //Support Float Patterns
						{
							GdtPattern pattern = gDatum.Feature as GdtPattern;
							GdtAppliedFeatureCollection subFeats = pattern.GetSubFeatures();
							foreach (GdtAppliedFeature appFeat in subFeats)
							{
								GdtFeature gFeat = appFeat.Feature;
								ctrlObj = appFeat.Feature as ICloneable;
								if (ctrlObj != null)
								{
									appFeat.SetAppliedFeature(ctrlObj.Clone() as GdtFeature, appFeat.ActualNominal);
									// ctrlObj still points at the original sub-feature here, so
									// actuals flow from the original to the new clone.
									this.CopyActual(ctrlObj as GdtFeature, appFeat.Feature, false);

									createdGdtObjs.Add(appFeat.Feature);

									GdtAnnotation subAnno = null;
									this.ApplyFloatSize(type, appFeat.Feature, gFeat, asmFeats.PrimaryFeatures[i], result, allFloatDims, fromFeat != null, ref subAnno);
									if (subAnno != null)
									{
										createdGdtObjs.Add(subAnno);
									}
								}
							}
							// Writes the cloned sub-features back into the pattern clone.
							pattern.SetSubFeatures(subFeats);
						}
					}
					// The floating datum is reapplied at maximum material condition for the fits
					// that follow.
					gdtAppPrimDatums[i].SetDatum(gDatum, GdtMCM.MMC);

					{
						GdtAnnotation newDim = null;
						// Resizes the datum clone for the compute type against the original
						// feature; any annotation created is tracked for release.
						this.ApplyFloatSize(type, gDatum.Feature, asmFeats.PrimaryFeatures[i].Feature, asmFeats.PrimaryFeatures[i], result, allFloatDims, fromFeat != null, ref newDim);
						if (newDim != null)
						{
							createdGdtObjs.Add(newDim);
						}
						// Dimensions are gathered only at the primary tier, and only when
						// orientations are computed, for FindFloatOrientation.
						if (this._measurement.DoOrientations && newDim != null)
						{
							allNewDims.Add(newDim);
						}
					}
				}
			}
			for (int i=0; i<asmFeats.SecondaryFeatures.Count; i++)
			{
				GdtDatum gDatum = gdtAppSecDatums[i].Datum;
				if(gDatum.Feature.Equals(this._measurement.FromFeature) || gDatum.Feature.Equals(this._measurement.ToFeature))
				{
					secFeat = gDatum.Feature;
				}

				if(asmFeats.SecondaryFeatures[i].IsFloating)
				{
					ICloneable ctrlObj = asmFeats.SecondaryFeatures[i].Feature as ICloneable;
					if (ctrlObj != null)
					{
						//Clone the tolerance feature
						gDatum.Feature = ctrlObj.Clone() as GdtFeature;
						this.CopyActual(asmFeats.SecondaryFeatures[i].Feature, gDatum.Feature, false);

						createdGdtObjs.Add(gDatum.Feature);
						if (gDatum.Feature is GdtPattern) //Support Float Patterns
						{
							GdtPattern pattern = gDatum.Feature as GdtPattern;
							GdtAppliedFeatureCollection subFeats = pattern.GetSubFeatures();
							foreach (GdtAppliedFeature appFeat in subFeats)
							{
								GdtFeature gFeat = appFeat.Feature;
								ctrlObj = appFeat.Feature as ICloneable;
								if (ctrlObj != null)
								{
									appFeat.SetAppliedFeature(ctrlObj.Clone() as GdtFeature, appFeat.ActualNominal);
									this.CopyActual(ctrlObj as GdtFeature, appFeat.Feature, false);

									createdGdtObjs.Add(appFeat.Feature);

									GdtAnnotation subAnno = null;
									this.ApplyFloatSize(type, appFeat.Feature, gFeat, asmFeats.SecondaryFeatures[i], result, allFloatDims, secFeat != null, ref subAnno);
									if (subAnno != null)
									{
										createdGdtObjs.Add(subAnno);
									}
								}
							}
							pattern.SetSubFeatures(subFeats);
						}
					}
					gdtAppSecDatums[i].SetDatum(gDatum, GdtMCM.MMC);

					{
						GdtAnnotation newDim = null;
						this.ApplyFloatSize(type, gDatum.Feature, asmFeats.SecondaryFeatures[i].Feature, asmFeats.SecondaryFeatures[i], result, allFloatDims, secFeat != null, ref newDim);
						if (newDim != null)
						{
							createdGdtObjs.Add(newDim);
						}
					}
				}
			}
			for (int i=0; i<asmFeats.TertiaryFeatures.Count; i++)
			{
				GdtDatum gDatum = gdtAppTerDatums[i].Datum;

				if(gDatum.Feature.Equals(this._measurement.FromFeature) || gDatum.Feature.Equals(this._measurement.ToFeature))
				{
					terFeat = gDatum.Feature;
				}

				if(asmFeats.TertiaryFeatures[i].IsFloating)
				{
					ICloneable ctrlObj = asmFeats.TertiaryFeatures[i].Feature as ICloneable;
					if (ctrlObj != null)
					{
						//Clone the tolerance feature
						gDatum.Feature = ctrlObj.Clone() as GdtFeature;
						this.CopyActual(asmFeats.TertiaryFeatures[i].Feature, gDatum.Feature, false);

						createdGdtObjs.Add(gDatum.Feature);
						if (gDatum.Feature is GdtPattern) //Support Float Patterns
						{
							GdtPattern pattern = gDatum.Feature as GdtPattern;
							GdtAppliedFeatureCollection subFeats = pattern.GetSubFeatures();
							foreach (GdtAppliedFeature appFeat in subFeats)
							{
								GdtFeature gFeat = appFeat.Feature;
								ctrlObj = appFeat.Feature as ICloneable;
								if (ctrlObj != null)
								{
									appFeat.SetAppliedFeature(ctrlObj.Clone() as GdtFeature, appFeat.ActualNominal);
									this.CopyActual(ctrlObj as GdtFeature, appFeat.Feature, false);

									createdGdtObjs.Add(appFeat.Feature);

									GdtAnnotation subAnno = null;
									this.ApplyFloatSize(type, appFeat.Feature, gFeat, asmFeats.TertiaryFeatures[i], result, allFloatDims, terFeat != null, ref subAnno);
									if (subAnno != null)
									{
										createdGdtObjs.Add(subAnno);
									}
								}
							}
							pattern.SetSubFeatures(subFeats);
						}
					}
					gdtAppTerDatums[i].SetDatum(gDatum, GdtMCM.MMC);

					{
						GdtAnnotation newDim = null;
						this.ApplyFloatSize(type, gDatum.Feature, asmFeats.TertiaryFeatures[i].Feature, asmFeats.TertiaryFeatures[i], result, allFloatDims, terFeat != null, ref newDim);
						if (newDim != null)
						{
							createdGdtObjs.Add(newDim);
						}
					}
				}
			}

			// Writes the edited collections back so both verifications see the clones and MMC
			// settings.
			gdtpos.SetPrimaryDatums(gdtAppPrimDatums);
			gdtpos.SetSecondaryDatums(gdtAppSecDatums);
			gdtpos.SetTertiaryDatums(gdtAppTerDatums);

			// Nominal frame, taken before any high points are set; its axes drive the direction
			// tests and it is composed with the actual frame at the end.
			GeoTransform nomTrf = gdtpos.VerifyNominalDatums();
			// One flag per datum, returned by SetHighPoints; the lists stay empty when the class
			// test fails, and the clearing loops then do nothing.
			ArrayList hadFloatingFeat = new ArrayList();
			ArrayList hadFloatingFeat2 = new ArrayList();
			ArrayList hadFloatingFeat3 = new ArrayList();

			int datumClass = 0;
			if(this._measurement.DoOrientations || TaCreateActuals.SW2010Enhancements)
			{
				bool hasEitherStates = false;
				gdtpos.GetDatumClassInfo(ref datumClass, ref hasEitherStates);
				// Only these class codes from GetDatumClassInfo get high points; class 31
				// qualifies only with more than one primary datum.
				if((datumClass == 211) || (datumClass == 212) || (datumClass == 214) || (datumClass == 216) || (datumClass == 218) || (datumClass == 220) || (datumClass == 31 && gdtAppPrimDatums.Count > 1) || (datumClass >= 314 && datumClass <= 318))
				{
					for(int i=0; i<gdtAppPrimDatums.Count; i++)
					{
						hadFloatingFeat.Add(SetHighPoints(gdtAppPrimDatums[i].Datum.Feature, null, partTrf));
					}
					for(int i=0; i<gdtAppSecDatums.Count; i++)
					{
						// Precomputed substitute boundary points come first; a plane's own
						// boundary points are used only when none exist.
						GeoPointCollection bPts = asmFeats.GetComputedSubstituteSecondaryBoundaryPoints();
						GdtPlane gPlane = gdtAppSecDatums[i].Datum.Feature as GdtPlane;

						// Under the enclosed opposite-normal condition no part transform is
						// applied to the boundary points or to the high points.
						GeoTransform trfToUse = asmFeats.SecondaryCondition == TaAssemblyPartFeatures.eSecondaryCondition.SecPlaneOppNormalEnclosed ? null : partTrf;
						if (gPlane != null && bPts == null)
						{
							bPts = gPlane.GetBoundaryPoints();
						}

						// With the enhancement flag set, the boundary points are first moved by
						// the chosen transform.
						if (TaCreateActuals.SW2010Enhancements)
						{
							bPts = asmFeats.TransformSecondaryBoundaryPoints(trfToUse, bPts);
						}
						hadFloatingFeat2.Add(SetHighPoints(gdtAppSecDatums[i].Datum.Feature, bPts, trfToUse));
					}
					for(int i=0; i<gdtAppTerDatums.Count; i++)
					{
						GeoPointCollection bPts = asmFeats.GetComputedSubstituteTertiaryBoundaryPoints();
						GdtPlane gPlane = gdtAppTerDatums[i].Datum.Feature as GdtPlane;
						GeoTransform trfToUse = asmFeats.TertiaryCondition == TaAssemblyPartFeatures.eTertiaryCondition.TerPlaneOppNormalEnclosed ? null : partTrf;
						if (gPlane != null && bPts == null)
						{
							bPts = gPlane.GetBoundaryPoints();
						}

						if (TaCreateActuals.SW2010Enhancements)
						{
							bPts = asmFeats.TransformTertiaryBoundaryPoints(trfToUse, bPts);
						}
						hadFloatingFeat3.Add(SetHighPoints(gdtAppTerDatums[i].Datum.Feature, bPts, trfToUse));
					}
				}
			}

			// High points must be in place for this fit and are cleared right after it.
			GeoTransform actTrf = gdtpos.VerifyActualDatums();

			// Indices line up with the datum collections because each flag list was filled one
			// entry per datum in the same order.
			for(int i=0; i<hadFloatingFeat.Count; i++)
			{
				if((bool)hadFloatingFeat[i])
				{
					ClearCompPts(gdtAppPrimDatums[i].Datum.Feature);
				}
			}
			for(int i=0; i<hadFloatingFeat2.Count; i++)
			{
				if((bool)hadFloatingFeat2[i])
				{
					ClearCompPts(gdtAppSecDatums[i].Datum.Feature);
				}
			}
			for(int i=0; i<hadFloatingFeat3.Count; i++)
			{
				if((bool)hadFloatingFeat3[i])
				{
					ClearCompPts(gdtAppTerDatums[i].Datum.Feature);
				}
			}

			// World axes carried into the nominal datum frame, later compared with the measurement
			// direction.
			GeoUnitVector nomDatX = new GeoUnitVector(1.0, 0.0, 0.0);
			GeoUnitVector nomDatY = new GeoUnitVector(0.0, 1.0, 0.0);
			GeoUnitVector nomDatZ = new GeoUnitVector(0.0, 0.0, 1.0);

			nomDatX = nomDatX.Transform(nomTrf);
			nomDatY = nomDatY.Transform(nomTrf);
			nomDatZ = nomDatZ.Transform(nomTrf);

			//Update the GDT information in the Feature Control Frame
			if (nomTrf != null && actTrf != null)
			{
				// Stays zero-length for Nominal, since neither movement branch runs.
				GeoVector legalMoveVec = new GeoVector(); //Legal movement

				// DOFLimits and FindFloatOrientation work on this copy, so actTrf keeps the
				// verified fit until one result is chosen.
				GeoTransform moveTrf = actTrf.Clone() as GeoTransform;

				// Maximum without DOF benefit, or Minimum with it, moves along _floatDir; the
				// other two cases move opposite, e.g. Minimum with dofBenefitDir false takes
				// -_floatDir.
				if((type == TaComputeType.Maximum && !dofBenefitDir) || (type == TaComputeType.Minimum && dofBenefitDir)) //increase shift value
				{
					GeoUnitVector planeDir = new GeoUnitVector(this._floatDir.I, this._floatDir.J, this._floatDir.K);
					// In the bidirectional case the float direction is first brought into the
					// part's frame.
					if (partTrf != null)
						planeDir = planeDir.Transform(partTrf);
					legalMoveVec = gdtpos.DOFLimits(planeDir, null, null, moveTrf); //Movement Vector in the first plane direction

					// For datum class 37 with cylindrical secondary datums on both parts, the move
					// grows by centerDist times tan(|angle between axis and planeDir − 90°|): an
					// axis at 60° to planeDir gives dot 0.5, a 30° difference, and with centerDist
					// 10 adds about 5.77.
					if (partTrf != null && datumClass == 37 && asmFeats.SecondaryFeatures.Count > 0 && otheAsmFeats.SecondaryFeatures.Count > 0)
					{
						GdtFeature gFeat1 = asmFeats.SecondaryFeatures[0].Feature;
						GdtFeature gFeat2 = otheAsmFeats.SecondaryFeatures[0].Feature;
						if (gFeat1 is GdtCylinder && gFeat2 is GdtCylinder)
						{
							GdtCylinder cyl1 = gFeat1 as GdtCylinder;
							GdtCylinder cyl2 = gFeat2 as GdtCylinder;

							GeoCylinder gc1 = cyl1.GetNomCylinder();
							GeoCylinder gc2 = cyl2.GetNomCylinder();

							double centerDist = new GeoPoint(gc1.X, gc1.Y, gc1.Z).Distance(new GeoPoint(gc2.X, gc2.Y, gc2.Z));

							GeoUnitVector cylDirVec = new GeoUnitVector(gc1.I, gc1.J, gc1.K);

							double dot = Math.Abs(cylDirVec.Dot(planeDir));
							dot = dot < 0 ? 0 : dot > 1 ? 1 : dot;
							double increaseLength = Math.Tan(Math.Abs(Math.Acos(dot) - (Math.PI / 2.0))) * centerDist;

							// Direction is kept and only the length changes: a legal move of
							// length 2 plus 5.77 becomes 7.77 along the same line.
							GeoUnitVector legalMoveUnitVec = new GeoUnitVector(legalMoveVec.I, legalMoveVec.J, legalMoveVec.K);
							double legalMoveLen = legalMoveVec.Length() + increaseLength;

							legalMoveVec.IJK(legalMoveUnitVec.I * legalMoveLen, legalMoveUnitVec.J * legalMoveLen, legalMoveUnitVec.K * legalMoveLen);
						}
					}
				}
				else if(type != TaComputeType.Nominal) //decrease shift value
				{
					GeoUnitVector planeDir = new GeoUnitVector(-this._floatDir.I, -this._floatDir.J, -this._floatDir.K);
					if (partTrf != null)
						planeDir = planeDir.Transform(partTrf);

					legalMoveVec = gdtpos.DOFLimits(planeDir, null, null, moveTrf); //Movement Vector in the opposite direction

					// Same lengthening as the forward branch, measured against the reversed
					// planeDir.
					if (partTrf != null && datumClass == 37 && asmFeats.SecondaryFeatures.Count > 0 && otheAsmFeats.SecondaryFeatures.Count > 0)
					{
						GdtFeature gFeat1 = asmFeats.SecondaryFeatures[0].Feature;
						GdtFeature gFeat2 = otheAsmFeats.SecondaryFeatures[0].Feature;
						if (gFeat1 is GdtCylinder && gFeat2 is GdtCylinder)
						{
							GdtCylinder cyl1 = gFeat1 as GdtCylinder;
							GdtCylinder cyl2 = gFeat2 as GdtCylinder;

							GeoCylinder gc1 = cyl1.GetNomCylinder();
							GeoCylinder gc2 = cyl2.GetNomCylinder();

							double centerDist = new GeoPoint(gc1.X, gc1.Y, gc1.Z).Distance(new GeoPoint(gc2.X, gc2.Y, gc2.Z));

							GeoUnitVector cylDirVec = new GeoUnitVector(gc1.I, gc1.J, gc1.K);

							double dot = Math.Abs(cylDirVec.Dot(planeDir));
							dot = dot < 0 ? 0 : dot > 1 ? 1 : dot;
							double increaseLength = Math.Tan(Math.Abs(Math.Acos(dot) - (Math.PI / 2.0))) * centerDist;


							GeoUnitVector legalMoveUnitVec = new GeoUnitVector(legalMoveVec.I, legalMoveVec.J, legalMoveVec.K);
							double legalMoveLen = legalMoveVec.Length() + increaseLength;

							legalMoveVec.IJK(legalMoveUnitVec.I * legalMoveLen, legalMoveUnitVec.J * legalMoveLen, legalMoveUnitVec.K * legalMoveLen);
						}
					}
				}

				// With orientations on, the position's object is released before
				// FindFloatOrientation runs.
				if(this._measurement.DoOrientations)
					compTransform.ReleaseGdtObject();

				// Returns a signed distance along _floatDir and may update moveTrf; the reference
				// features are the other part's when this is the source, else this part's own.
				double moveDist = this.FindFloatOrientation(type, asmFeats, allNewDims, otheAsmFeats, isSource ? otheAsmFeats : asmFeats, ref moveTrf);

				// A fresh compute transform, released at the end of the method.
				compTransform = new TaComputeTransform(type, asmFeats, direction, resultCollection);

				// The larger move wins: with a legal length of 0.2 and moveDist −0.3, legalMoveVec
				// becomes −0.3·_floatDir and moveTrf replaces actTrf; otherwise the legal move is
				// added to actTrf's translation.
				if(Math.Abs(moveDist) > legalMoveVec.Length())
				{
					legalMoveVec.IJK(this._floatDir.I * moveDist, this._floatDir.J * moveDist, this._floatDir.K * moveDist);

					actTrf = moveTrf;
				}
				else
				{
					actTrf.XYZ(actTrf.X + legalMoveVec.I, actTrf.Y + legalMoveVec.J, actTrf.Z + legalMoveVec.K);
				}

				// Movement is recorded in the results only in the one-sided case.
				if (legalMoveVec.Length() > 0 && partTrf == null)
				{
					bool addedFloatCR = false;
					// Only the first result entry for asmobj is updated; its assembly features are
					// scanned from the end and the last one with the same assembly method
					// accumulates distance and vector.
					for (int i=0; !addedFloatCR && i<objResultCollection.Count; i++)
					{
						if (objResultCollection[i].AssemblyObject.Equals(asmobj))
						{
							addedFloatCR = true;
							bool addedFeature = false;
							for (int j=objResultCollection[i].AssemblyFeatures.Count - 1; !addedFeature && j>=0; j--)
							{
								if (asmobj.AssemblyMethod.Equals(objResultCollection[i].AssemblyFeatures[j].AssemblyMethod))
								{
									addedFeature = true;
									objResultCollection[i].AssemblyFeatures[j].MovementDistance += legalMoveVec.Length();
									objResultCollection[i].AssemblyFeatures[j].Movement.IJK(objResultCollection[i].AssemblyFeatures[j].Movement.I + legalMoveVec.I, objResultCollection[i].AssemblyFeatures[j].Movement.J + legalMoveVec.J, objResultCollection[i].AssemblyFeatures[j].Movement.K + legalMoveVec.K);

									// Float size dimensions become contributing annotations,
									// skipping ones already listed.
									foreach (TaAssemblyFeature tempFeat in allFloatDims)
									{
										if (tempFeat.SizeDimension != null && !objResultCollection[i].AssemblyFeatures[j].ContributingAnnotations.Contains(tempFeat.SizeDimension))
										{
											objResultCollection[i].AssemblyFeatures[j].ContributingAnnotations.Add(tempFeat.SizeDimension);
										}
									}
								}
							}
							// With no matching entry, an entry with no feature but carrying this
							// movement is appended.
							if (!addedFeature)
							{
								TaAssemblyFeature newFeature = new TaAssemblyFeature();
								newFeature.Feature = null;
								newFeature.MovementDistance = legalMoveVec.Length();
								newFeature.Movement = legalMoveVec;
								newFeature.AssemblyMethod = asmobj.AssemblyMethod;
								objResultCollection[i].AssemblyFeatures.Add(newFeature);

								foreach (TaAssemblyFeature tempFeat in allFloatDims)
								{
									if (tempFeat.SizeDimension != null && !newFeature.ContributingAnnotations.Contains(tempFeat.SizeDimension))
									{
										newFeature.ContributingAnnotations.Add(tempFeat.SizeDimension);
									}
								}
							}
						}
					}
				}

				//Create a covariant transform using both the new and updated information
				trf = nomTrf.Transform(actTrf);


				// The DOF check that follows runs only one-sided, for non-nominal types and
				// without orientations.
				if(type != TaComputeType.Nominal && !this._measurement.DoOrientations && partTrf == null)
				{
					#region solve for possibly floating features
					/*
					 * After computing the movement for the floating features, there may still be some features that can move that weren't captured in the exact move.
					 * To consider those is, store off one set of features, attempt to move with DOFS of 111, 100, 010, and 001.  From those moves, anything remaining floating
					 * in those directions gets added individually.
					 */

					bool t3x = true;
					bool t3y = true;
					bool t3z = true;
					bool t3pitch = true;
					bool t3yaw = true;
					bool t3roll = true;
					// Flags are read with all three tiers, then with the tertiary removed, then
					// with only the primary; the tests below treat a false flag as a direction
					// locked by the datums present. gdtpos keeps only its primary datums
					// afterwards.
					gdtpos.NominalDOFs(ref t3x, ref t3y, ref t3z, ref t3pitch, ref t3yaw, ref t3roll);

					gdtpos.SetTertiaryDatums(new GdtAppliedDatumCollection());

					bool t2x = true;
					bool t2y = true;
					bool t2z = true;
					bool t2pitch = true;
					bool t2yaw = true;
					bool t2roll = true;
					gdtpos.NominalDOFs(ref t2x, ref t2y, ref t2z, ref t2pitch, ref t2yaw, ref t2roll);

					gdtpos.SetSecondaryDatums(new GdtAppliedDatumCollection());

					bool t1x = true;
					bool t1y = true;
					bool t1z = true;
					bool t1pitch = true;
					bool t1yaw = true;
					bool t1roll = true;
					gdtpos.NominalDOFs(ref t1x, ref t1y, ref t1z, ref t1pitch, ref t1yaw, ref t1roll);

					//Test 111
					bool t1Float = false;
					bool t2Float = false;
					bool t3Float = false;

					// The primary tier floats when it alone locks any translation.
					if (!t1x || !t1y || !t1z)
					{
						t1Float = true;
					}
					// The secondary floats when it locks a translation the primary left free,
					// unless the primary locks an axis nearly parallel to the measurement: primary
					// locks x and nomDatX·direction is 1, so t2Float returns to false.
					if ((t1x && !t2x) || (t1y && !t2y) || (t1z && !t2z))
					{
						t2Float = true;
						if (!t1x && Math.Abs(nomDatX.Dot(this._measurement.Direction)) > 0.9998476951563913) //0.99 89952	(7 Degrees)	0.99 98476 (1 Degree)
						{
							t2Float = false;
						}
						if (!t1y && Math.Abs(nomDatY.Dot(this._measurement.Direction)) > 0.9998476951563913) //0.99 89952	(7 Degrees)	0.99 98476 (1 Degree)
						{
							t2Float = false;
						}
						if (!t1z && Math.Abs(nomDatZ.Dot(this._measurement.Direction)) > 0.9998476951563913) //0.99 89952	(7 Degrees)	0.99 98476 (1 Degree)
						{
							t2Float = false;
						}
					}
					// The tertiary floats when it locks a translation left free by the secondary,
					// unless the first free axis, tested in x, y, z order, is nearly perpendicular
					// to the measurement direction.
					if ((t2x && !t3x) || (t2y && !t3y) || (t2z && !t3z))
					{
						t3Float = true;
						if (t2x)
						{
							if (Math.Abs(nomDatX.Dot(this._measurement.Direction)) < 0.00015230484360876083) //0.01 0002477957570	(0.008726646 Degrees) //0.00 01523048436	(0.00008726646 Degrees)
							{
								t3Float = false;
							}
						}
						else if (t2y)
						{
							if (Math.Abs(nomDatY.Dot(this._measurement.Direction)) < 0.00015230484360876083) //0.01 0002477957570	(0.008726646 Degrees) //0.00 01523048436	(0.00008726646 Degrees)
							{
								t3Float = false;
							}
						}
						else if (t2z)
						{
							if (Math.Abs(nomDatZ.Dot(this._measurement.Direction)) < 0.00015230484360876083) //0.01 0002477957570	(0.008726646 Degrees) //0.00 01523048436	(0.00008726646 Degrees)
							{
								t3Float = false;
							}
						}
					}

					//Test 100
					GdtFeatureCollection floatingFeats1 = new GdtFeatureCollection();

					//Test 010
					GdtFeatureCollection floatingFeats2 = new GdtFeatureCollection();

					// Only tiers with exactly one feature count: a floating tier adds its feature
					// to floatingFeats1 when it is the from or to feature and not tangent; a
					// non-floating tier adds it to floatingFeats2 when it is neither.
					if (asmFeats.PrimaryFeatures.Count == 1)
					{
						int featIdx = 0;
						if (t1Float)
						{
							// only include it if the belongs to the current parts float to feature
							if ((this._measurement.ToFeature.Equals(asmFeats.PrimaryFeatures[featIdx].Feature) || this._measurement.FromFeature.Equals(asmFeats.PrimaryFeatures[featIdx].Feature)) && !asmFeats.PrimaryFeatures[featIdx].IsTangent)
							{
								floatingFeats1.Add(asmFeats.PrimaryFeatures[featIdx].Feature);
							}
						}
						else
						{
							if (!this._measurement.ToFeature.Equals(asmFeats.PrimaryFeatures[featIdx].Feature) && !this._measurement.FromFeature.Equals(asmFeats.PrimaryFeatures[featIdx].Feature))
							{
								floatingFeats2.Add(asmFeats.PrimaryFeatures[featIdx].Feature);
							}
						}
					}
					if (asmFeats.SecondaryFeatures.Count == 1)
					{
						int featIdx = 0;
						if (t2Float)
						{
							// only include it if the belongs to the current parts float to feature
							if ((this._measurement.ToFeature.Equals(asmFeats.SecondaryFeatures[featIdx].Feature) || this._measurement.FromFeature.Equals(asmFeats.SecondaryFeatures[featIdx].Feature)) && !asmFeats.SecondaryFeatures[featIdx].IsTangent)
							{
								floatingFeats1.Add(asmFeats.SecondaryFeatures[featIdx].Feature);
							}
						}
						else
						{
							if (!this._measurement.ToFeature.Equals(asmFeats.SecondaryFeatures[featIdx].Feature) && !this._measurement.FromFeature.Equals(asmFeats.SecondaryFeatures[featIdx].Feature))
							{
								floatingFeats2.Add(asmFeats.SecondaryFeatures[featIdx].Feature);
							}
						}
					}
					if (asmFeats.TertiaryFeatures.Count == 1)
					{
						int featIdx = 0;
						if (t3Float)
						{
							// only include it if the belongs to the current parts float to feature
							if ((this._measurement.ToFeature.Equals(asmFeats.TertiaryFeatures[featIdx].Feature) || this._measurement.FromFeature.Equals(asmFeats.TertiaryFeatures[featIdx].Feature)) && !asmFeats.TertiaryFeatures[featIdx].IsTangent)
							{
								floatingFeats1.Add(asmFeats.TertiaryFeatures[featIdx].Feature);
							}
						}
						else
						{
							if (!this._measurement.ToFeature.Equals(asmFeats.TertiaryFeatures[featIdx].Feature) && !this._measurement.FromFeature.Equals(asmFeats.TertiaryFeatures[featIdx].Feature))
							{
								floatingFeats2.Add(asmFeats.TertiaryFeatures[featIdx].Feature);
							}
						}
					}
				
					// The first result entry matching the tier's from/to feature is marked as able
					// to change size.
					if (fromFeat != null && t1Float)
					{
						bool found = false;
						for (int k=0; !found && k<objResultCollection.Count; k++)
						{
							for (int l=0; !found && l<objResultCollection[k].AssemblyFeatures.Count; l++)
							{
								if (fromFeat.Equals(objResultCollection[k].AssemblyFeatures[l].Feature))
								{
									found = true;
									objResultCollection[k].AssemblyFeatures[l].CanChangeSize = true;
									objResultCollection[k].AssemblyFeatures[l].CanChangeSizeLength = true;
								}
							}
						}
					}
					if (secFeat != null && t2Float)
					{
						bool found = false;
						for (int k=0; !found && k<objResultCollection.Count; k++)
						{
							for (int l=0; !found && l<objResultCollection[k].AssemblyFeatures.Count; l++)
							{
								if (secFeat.Equals(objResultCollection[k].AssemblyFeatures[l].Feature))
								{
									found = true;
									objResultCollection[k].AssemblyFeatures[l].CanChangeSize = true;
									objResultCollection[k].AssemblyFeatures[l].CanChangeSizeLength = true;
								}
							}
						}
					}
					if (terFeat != null && t3Float)
					{
						bool found = false;
						for (int k=0; !found && k<objResultCollection.Count; k++)
						{
							for (int l=0; !found && l<objResultCollection[k].AssemblyFeatures.Count; l++)
							{
								if (terFeat.Equals(objResultCollection[k].AssemblyFeatures[l].Feature))
								{
									found = true;
									objResultCollection[k].AssemblyFeatures[l].CanChangeSize = true;
									objResultCollection[k].AssemblyFeatures[l].CanChangeSizeLength = true;
								}
							}
						}
					}

					// The first entry matching each floatingFeats1 feature is zeroed, and each
					// feature in its chain loses one reference; a chain entry at 2 drops to 1 and
					// stays, while one at 1 drops to 0 and has its shift and distance cleared.
					for (int i=0; i<floatingFeats1.Count; i++)
					{
						bool found = false;
						for (int k=0; !found && k<objResultCollection.Count; k++)
						{
							for (int l=0; !found && l<objResultCollection[k].AssemblyFeatures.Count; l++)
							{
								if (floatingFeats1[i].Equals(objResultCollection[k].AssemblyFeatures[l].Feature))
								{
									objResultCollection[k].AssemblyFeatures[l].NominalShift = 0;
									objResultCollection[k].AssemblyFeatures[l].MovementDistance = 0;
									objResultCollection[k].AssemblyFeatures[l].ChainReferences = 0;
									for (int j = 0; objResultCollection[k].AssemblyFeatures[l].FeatureChain != null && j < objResultCollection[k].AssemblyFeatures[l].FeatureChain.Count; j++)
									{
										bool featChainFound = false;
										for (int g=0; !featChainFound && g<objResultCollection[k].AssemblyFeatures.Count; g++)
										{
											if (objResultCollection[k].AssemblyFeatures[l].FeatureChain[j].Equals(objResultCollection[k].AssemblyFeatures[g].Feature))
											{
												featChainFound = true;
												if (objResultCollection[k].AssemblyFeatures[g].ChainReferences > 0)
												{
													objResultCollection[k].AssemblyFeatures[g].ChainReferences--;
												}
												if (objResultCollection[k].AssemblyFeatures[g].ChainReferences <= 0)
												{
													objResultCollection[k].AssemblyFeatures[g].NominalShift = 0;
													objResultCollection[k].AssemblyFeatures[g].MovementDistance = 0;
													objResultCollection[k].AssemblyFeatures[g].ChainReferences = 0;
												}
											}
										}
									}
									found = true;
								}
							}
						}
					}
					// Entries are touched only while ChainReferences is above zero; the search
					// goes on past an entry whose count stays positive, so later entries for the
					// same feature are decremented too, and only an entry that reaches zero also
					// cascades through its chain.
					for (int i=0; i<floatingFeats2.Count; i++)
					{
						bool found = false;
						for (int k=0; !found && k<objResultCollection.Count; k++)
						{
							for (int l=0; !found && l<objResultCollection[k].AssemblyFeatures.Count; l++)
							{
								if (floatingFeats2[i].Equals(objResultCollection[k].AssemblyFeatures[l].Feature) && objResultCollection[k].AssemblyFeatures[l].ChainReferences > 0)
								{
									objResultCollection[k].AssemblyFeatures[l].ChainReferences--;
									if (objResultCollection[k].AssemblyFeatures[l].ChainReferences <= 0)
									{
										objResultCollection[k].AssemblyFeatures[l].NominalShift = 0;
										objResultCollection[k].AssemblyFeatures[l].MovementDistance = 0;
										objResultCollection[k].AssemblyFeatures[l].ChainReferences = 0;
										for (int j = 0; objResultCollection[k].AssemblyFeatures[l].FeatureChain != null && j < objResultCollection[k].AssemblyFeatures[l].FeatureChain.Count; j++)
										{
											bool featChainFound = false;
											for (int g=0; !featChainFound && g<objResultCollection[k].AssemblyFeatures.Count; g++)
											{
												if (objResultCollection[k].AssemblyFeatures[l].FeatureChain[j].Equals(objResultCollection[k].AssemblyFeatures[g].Feature))
												{
													featChainFound = true;
													if (objResultCollection[k].AssemblyFeatures[g].ChainReferences > 0)
													{
														objResultCollection[k].AssemblyFeatures[g].ChainReferences--;
													}
													if (objResultCollection[k].AssemblyFeatures[g].ChainReferences <= 0)
													{
														objResultCollection[k].AssemblyFeatures[g].NominalShift = 0;
														objResultCollection[k].AssemblyFeatures[g].MovementDistance = 0;
														objResultCollection[k].AssemblyFeatures[g].ChainReferences = 0;
													}
												}
											}
										}
										found = true;
									}
								}
							}
						}
					}
					#endregion
				}
				// Reset for every float size entry whenever both datum frames were found.
				foreach(object o in allFloatDims)
				{
					((TaAssemblyFeature)o).CanChangeSize = false;
				}
			}

			// Releases the compute transform's object first, then each clone and annotation made
			// above.
			compTransform.ReleaseGdtObject();

			for(int i=0; i<createdGdtObjs.Count; i++)
			{
				GdtPart.ReleaseGdtObject(createdGdtObjs[i] as GdtObject);
			}

			// Holds nominal composed with actual when both frames exist, else the default
			// transform.
			return trf;
		}
		#endregion
	}
}
