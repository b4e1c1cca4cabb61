/*
 * Moves the actual geometry of one planar feature to where an assembly measurement reaches its
 * minimum or maximum, and reports the move through the ref arguments, AddFromPatterns and the
 * assembly feature's Movement. A plane that belongs to a compound width, notch or closed slot and
 * has no controls of its own is moved by changing the compound's size. For width changes it tries
 * both size limits, measures each with ComputeInprocessDistance and keeps the more extreme one.
 * Any other plane takes the tightest of its distance-between, position or profile controls,
 * optionally in both normal directions, and may then be tilted through a sweep of orientations.
 * Both paths write the chosen plane back with SetActPlane and mark contributing annotations with
 * AddContributing, and the compound path also rewrites size flags on the compound's shared
 * assembly feature.
 */
namespace SolidWorks.ToleranceAnalysisMinMax
{
	using PrizMetrik.GdtAnalysis;
	using PrizMetrik.GdtAnalysisSupport;
	using PrizMetrik.Geometry;
	using System;
	using System.Collections;

	#region Actuals

	public partial class TaCreateActuals
	{
		#region Movements


		/// <summary>
		/// Places the plane at its extreme for the given compute type. On return movedist and
		/// nominalShift hold the move and the mid-tolerance offset passed to AddFromPatterns. On
		/// the early returns of the compound path, neither they nor feature.Movement are touched.
		/// </summary>
		private void MoveSimplePlane(TaComputeType type, TaPart part, GdtVerifiedFeature theVFeat, GeoUnitVector direction,
																ref double movedist, ref double nominalShift,
																TaAssemblyFeature feature)
		{
			// Non-null when the plane is a sub-feature of a compound; that, together with an empty
			// ZControls, selects the compound path below.
			GdtFeature theFeat = IsCompoundSubFeature(theVFeat.Feature);
			GdtSimplePlane theSimplePlane = theVFeat.Feature as GdtSimplePlane;
			GeoPlane nomPlane = theSimplePlane.GetNomPlane();
			GeoUnitVector normalVector = new GeoUnitVector(nomPlane.I, nomPlane.J, nomPlane.K);
			// A normal exactly perpendicular to the measuring direction (dot 0) counts as
			// same-direction for Minimum but not for Maximum, since Minimum tests >= and Maximum
			// tests >.
			var sameDirection = type == TaComputeType.Minimum ? (normalVector.Dot(direction) >= 0) : (normalVector.Dot(direction) > 0);
			if (SW2010Enhancements)
			{
				// Overrides the line above for near-perpendicular normals: with |dot| under 1e-12
				// the result is true only for Maximum, so dot 0 under Minimum now yields false
				// instead of true.
				sameDirection = Math.Abs(normalVector.Dot(direction)) < 1e-12 ? (type != TaComputeType.Minimum) : sameDirection;
			}
			GdtAnnotationCollection theADatums = new GdtAnnotationCollection();
			GeoTransform finalTransform = new GeoTransform();
			double shift;
			GeoUnitVector finalDirection;
			GdtAnnotation anno, theDatumAnno;
			double dist, nominalShiftCurrent;
			bool sameDirectionS;
			int loopCount;

			// Every path through this branch ends in a return, so a compound sub-plane without its
			// own controls never reaches the flat-plane code, even when nothing is moved.
			if (theFeat != null && theVFeat.ZControls.Count == 0) // if it is a compound feature then just move it; size limits are handled at simple level
			{
				//  verified compound feature
				GdtVerifiedFeature compoundVFeat = null;
				TaAssemblyFeature compoundTaFeature = null;
				double nom = 0;
				bool isLength = false;
				Boolean innerControl = true;
				// The method feature set is the assembly's method features plus the measurement's
				// from and to features. Membership in it decides the early exits and the size
				// flags set below.
				GdtFeatureCollection methodFeatures = new GdtFeatureCollection();
				_computation.Assembly.AssemblyMethodFeatures(methodFeatures);
				methodFeatures.Add(_computation.Measurement.FromFeature);
				methodFeatures.Add(_computation.Measurement.ToFeature);
				//find the veirfied feature corresponding to this feature 
				for (int i = 0; compoundVFeat == null && i < part.SinglePartToleranceVerification.SortedFeatures.Count; i++)
				{
					// The first sorted verified feature whose Feature equals the compound ends the
					// search. If none matches, compoundVFeat stays null and the size update below
					// is skipped.
					if (((object)part.SinglePartToleranceVerification.SortedFeatures[i].Feature).Equals(theFeat))
					{
						compoundVFeat = part.SinglePartToleranceVerification.SortedFeatures[i];
					}
				}
				compoundTaFeature = FindFeature(_assyFeatureCollection, theFeat);
				// Size is changed only if the compound may change size, or may change length and
				// is not a compound width. Otherwise the branch falls through to its final return
				// with nothing moved.
				if (compoundTaFeature.CanChangeSize || ((compoundTaFeature.CanChangeSizeLength && !(theFeat is GdtCompoundWidth))))
				{
					if (theFeat is GdtCompoundWidth)
					{
						GdtCompoundWidth theOWGTOL = theFeat as GdtCompoundWidth;
						isLength = false;
						nom = theOWGTOL.GetNomCompoundWidth().Width;
						innerControl = theOWGTOL.IsInner;
						// Returns early when exactly one side plane is a method feature and this
						// plane is not. For example, side 1 in the set with side 2 and this plane
						// outside gives 1 + 0 = 1, so nothing is moved.
						if((methodFeatures.Contains(theOWGTOL.GetPlaneFeature1())?1:0) + (methodFeatures.Contains(theOWGTOL.GetPlaneFeature2())?1:0)==1 && !methodFeatures.Contains(theVFeat.Feature))
						{
							return;
						}
						SetActualDatumToMCMBonus(part, compoundVFeat, theFeat as GdtCompoundWidth, true, innerControl, compoundTaFeature);
					}
					else if (theFeat is GdtCompoundNotch)
					{
						GdtCompoundNotch theAWGTOL = theFeat as GdtCompoundNotch;
						GeoNotch nomNotch = ((GdtSimpleNotch)theAWGTOL).GetNomNotch();
						if((methodFeatures.Contains(theAWGTOL.GetPlaneFeature1())?1:0) + (methodFeatures.Contains(theAWGTOL.GetPlaneFeature2())?1:0)==1 && !methodFeatures.Contains(theVFeat.Feature))
						{
							return;
						}
						// A notch plane is sized by width when it is one of the two sides and by
						// length when it is the closed end. Any other plane leaves nom at 0 and
						// isLength false.
						if(theVFeat.Feature.Equals(theAWGTOL.GetPlaneFeature1())||theVFeat.Feature.Equals(theAWGTOL.GetPlaneFeature2()))
						{
							isLength = false;
							nom = nomNotch.Width;
							SetActualDatumToMCMBonus(part, compoundVFeat, (GdtSimpleNotch)(theFeat as GdtCompoundNotch), true, theAWGTOL.IsInner, compoundTaFeature);
						}
						else if (theVFeat.Feature.Equals(theAWGTOL.GetClosedEndFeature()))
						{
							isLength = true;
							nom = nomNotch.Length;
						}
						innerControl = theAWGTOL.IsInner;
					}
					else if (theFeat is GdtCompoundClosedSlot3D)
					{
						GdtCompoundClosedSlot3D theAWGTOL = theFeat as GdtCompoundClosedSlot3D;
						GeoClosedSlot nomSlot = ((GdtSimpleClosedSlot)theAWGTOL).GetNomClosedSlot();
						if((methodFeatures.Contains(theAWGTOL.GetPlaneFeature1())?1:0) + (methodFeatures.Contains(theAWGTOL.GetPlaneFeature2())?1:0)==1 && !methodFeatures.Contains(theVFeat.Feature))
						{
							return;
						}
						if(theVFeat.Feature.Equals(theAWGTOL.GetPlaneFeature1())||theVFeat.Feature.Equals(theAWGTOL.GetPlaneFeature2()))
						{
							isLength = false;
							nom = nomSlot.Width;
							SetActualDatumToMCMBonus(part, compoundVFeat, (GdtSimpleClosedSlot)(theFeat as GdtCompoundClosedSlot3D), true, theAWGTOL.IsInner, compoundTaFeature);
						}
						else if (theVFeat.Feature.Equals(theAWGTOL.GetEndFeature1()) || theVFeat.Feature.Equals(theAWGTOL.GetEndFeature2()))
						{
							isLength = true;
							nom = nomSlot.Length;
						}
						innerControl = theAWGTOL.IsInner;
					}

					// The | binds tighter than &&, so this reads: both compound objects found and
					// (CanChangeSize or isLength).
					if (compoundVFeat != null && compoundTaFeature != null && compoundTaFeature.CanChangeSize | isLength)
					{
						ComputeFeatureLimits(compoundVFeat, nom, isLength, compoundTaFeature);
						double val = 0;
						// val is the limit that is extreme for this compute type: Minimum takes
						// the maximum size of an inner feature and the minimum of an outer one,
						// and Maximum the reverse. Only the notch-length and closed-slot branches
						// use it.
						if (type == TaComputeType.Minimum)
						{
							if (innerControl)
							{
								val = isLength ? compoundTaFeature.MaximumSizeLength : compoundTaFeature.MaximumSize;
							}
							else
							{
								val = isLength ? compoundTaFeature.MinimumSizeLength : compoundTaFeature.MinimumSize;
							}
						}
						else
						{
							if (innerControl)
							{
								val = isLength ? compoundTaFeature.MinimumSizeLength : compoundTaFeature.MinimumSize;
							}
							else
							{
								val = isLength ? compoundTaFeature.MaximumSizeLength : compoundTaFeature.MaximumSize;
							}
						}
						// Offset of the tolerance mid-point from nominal; e.g. limits 9.9 and 10.2
						// around nom 10 give 10.05 - 10 = 0.05.
						nominalShift = isLength ? (compoundTaFeature.MaximumSizeLength + compoundTaFeature.MinimumSizeLength) / 2 - nom : (compoundTaFeature.MaximumSize + compoundTaFeature.MinimumSize) / 2 - nom;

						// Set the size here
						if (theFeat is GdtCompoundWidth)
						{
							GdtCompoundWidth theOWGTOL = theFeat as GdtCompoundWidth;
							GeoOpenSlot owNom = theOWGTOL.GetActCompoundWidth();
							double owOrigWidth = owNom.Width;
							// When either side plane is a method feature, the whole size change is
							// taken as motion of this plane; otherwise it is split over both
							// sides. For example, an inner width of 10 set to a minimum of 9.9
							// gives movedist (9.9 - 10) / 2 = -0.05.
							compoundTaFeature.NominalShiftMotionAccountedFor = methodFeatures.Contains(theOWGTOL.GetPlaneFeature1()) || (methodFeatures.Contains(theOWGTOL.GetPlaneFeature2())) ? true : false;
							movedist = ((theOWGTOL.IsInner ? compoundTaFeature.MinimumSize : compoundTaFeature.MaximumSize) - owOrigWidth) / (compoundTaFeature.NominalShiftMotionAccountedFor ? 1 : 2);

							// check the actual definitions of explicit features will be used here.
							owNom.XYZIJK(owNom.X, owNom.Y, owNom.Z, owNom.I, owNom.J, owNom.K, theOWGTOL.IsInner ? compoundTaFeature.MinimumSize : compoundTaFeature.MaximumSize);
							// CanChangeSize is rewritten on the shared assembly feature, and the
							// size check near the start of this branch reads it on later calls. It
							// stays true only when neither side is a method feature and the
							// compound is the measurement's from or to feature.
							compoundTaFeature.CanChangeSize = !methodFeatures.Contains(theOWGTOL.GetPlaneFeature1()) && !methodFeatures.Contains(theOWGTOL.GetPlaneFeature2()) && (theFeat.Equals(_computation.Measurement.FromFeature) || theFeat.Equals(_computation.Measurement.ToFeature));
							compoundTaFeature.EvaluatedSize = theOWGTOL.IsInner ? compoundTaFeature.MinimumSize : compoundTaFeature.MaximumSize;
							// The actual plane is read only after the width is applied, and the
							// transform is rebuilt after each width change rather than reused.
							SetActualCompoundWidth(theFeat as GdtCompoundWidth, owNom);
							GeoPlane axialPlane = theSimplePlane.GetNomPlane();
							GeoPlane movingPlane = theSimplePlane.GetActPlane();
							finalTransform = PlaneTransform(axialPlane, movingPlane);
							// Measured at the first candidate width (minimum size for inner,
							// maximum for outer); the lines below repeat the same setup with the
							// opposite limit.
							double owAtOrigWidth = _computation.ComputeInprocessDistance(type, part, feature, finalTransform, direction);
							movedist = ((theOWGTOL.IsInner ? compoundTaFeature.MaximumSize : compoundTaFeature.MinimumSize) - owOrigWidth) / (compoundTaFeature.NominalShiftMotionAccountedFor ? 1 : 2);

							owNom.XYZIJK(owNom.X, owNom.Y, owNom.Z, owNom.I, owNom.J, owNom.K, theOWGTOL.IsInner ? compoundTaFeature.MaximumSize : compoundTaFeature.MinimumSize);
							compoundTaFeature.CanChangeSize = !methodFeatures.Contains(theOWGTOL.GetPlaneFeature1()) && !methodFeatures.Contains(theOWGTOL.GetPlaneFeature2()) && (theFeat.Equals(_computation.Measurement.FromFeature) || theFeat.Equals(_computation.Measurement.ToFeature));
							compoundTaFeature.EvaluatedSize = theOWGTOL.IsInner ? compoundTaFeature.MaximumSize : compoundTaFeature.MinimumSize;
							SetActualCompoundWidth(theFeat as GdtCompoundWidth, owNom);
							axialPlane = theSimplePlane.GetNomPlane();
							movingPlane = theSimplePlane.GetActPlane();
							finalTransform = PlaneTransform(axialPlane, movingPlane);
							double owAtMaxWidth = _computation.ComputeInprocessDistance(type, part, feature, finalTransform, direction);
							// The second candidate is kept unless the first gave the more extreme
							// distance (smaller for Minimum, larger for Maximum). In that case the
							// whole first setup is applied again, so the compound, its flags and
							// the transform end in the chosen state.
							if ((type == TaComputeType.Minimum && owAtOrigWidth < owAtMaxWidth) || (type == TaComputeType.Maximum && owAtOrigWidth > owAtMaxWidth))
							{
								movedist = ((theOWGTOL.IsInner ? compoundTaFeature.MinimumSize : compoundTaFeature.MaximumSize) - owOrigWidth) / (compoundTaFeature.NominalShiftMotionAccountedFor ? 1 : 2);
								owNom.XYZIJK(owNom.X, owNom.Y, owNom.Z, owNom.I, owNom.J, owNom.K, theOWGTOL.IsInner ? compoundTaFeature.MinimumSize : compoundTaFeature.MaximumSize);
								compoundTaFeature.CanChangeSize = !methodFeatures.Contains(theOWGTOL.GetPlaneFeature1()) && !methodFeatures.Contains(theOWGTOL.GetPlaneFeature2()) && (theFeat.Equals(_computation.Measurement.FromFeature) || theFeat.Equals(_computation.Measurement.ToFeature));
								compoundTaFeature.EvaluatedSize = theOWGTOL.IsInner ? compoundTaFeature.MinimumSize : compoundTaFeature.MaximumSize;
								SetActualCompoundWidth(theFeat as GdtCompoundWidth, owNom);
								axialPlane = theSimplePlane.GetNomPlane();
								movingPlane = theSimplePlane.GetActPlane();
								finalTransform = PlaneTransform(axialPlane, movingPlane);
							}

							// With a size dimension, the dimension is linked as contributing to
							// the compound and to the assembly features of both side planes.
							if (compoundTaFeature.SizeDimension != null)
							{
								AddContributing(compoundTaFeature.SizeDimension, compoundTaFeature);
								AddContributing(compoundTaFeature.SizeDimension, FindFeature(_assyFeatureCollection, (theFeat as GdtCompoundWidth).GetPlaneFeature1()));
								AddContributing(compoundTaFeature.SizeDimension, FindFeature(_assyFeatureCollection, (theFeat as GdtCompoundWidth).GetPlaneFeature2()));
							}
						}
						else if (theFeat is GdtCompoundNotch)
						{
							if (isLength)
							{
								GdtCompoundNotch theOWGTOL = theFeat as GdtCompoundNotch;
								GeoNotch owNom = ((GdtSimpleNotch)theOWGTOL).GetActNotch();

								// The notch length change is applied in full here, whereas the
								// closed slot below halves it.
								movedist = val - owNom.Length;
								GdtFeature openEndFeature = theOWGTOL.GetOpenSideReferenceFeature();
								GeoVector vectorToOpenEndFeature = new GeoVector();
								// the optimal solution could be accomplished analytically
								// but deliberately not doing that to preserve code base de-coupling
								if (openEndFeature != null)
								{
									GeoUnitVector widthDirection = new GeoUnitVector(owNom.I, owNom.J, owNom.K);
									GeoUnitVector planeNormal = new GeoUnitVector(owNom.LongitudeI, owNom.LongitudeJ, owNom.LongitudeK);
									// For unit w, (w × n) × w equals n − w(w·n): the part of the
									// plane normal perpendicular to the width direction, used as
									// the length direction.
									GeoUnitVector lengthDir = widthDirection.Cross(planeNormal).Cross(widthDirection);
									GeoTransform transform1 = ComputeTransform(openEndFeature, lengthDir, false, null);
									GeoPoint opp1 = new GeoPoint(owNom.X, owNom.Y, owNom.Z);
									GeoPoint opp2 = opp1.Transform(transform1);
									GeoVector actualMove = new GeoVector(opp1, opp2);
									// The notch origin's displacement under the open-end transform
									// is projected onto the measuring direction, and only that
									// component is added to the origin below. With no open-end
									// feature the offset stays zero.
									double dProjection = actualMove.Dot(new GeoVector(direction.I, direction.J, direction.K));
									vectorToOpenEndFeature.IJK(dProjection * direction.I, dProjection * direction.J, dProjection * direction.K);
								}
								owNom.XYZIJK(owNom.Type, owNom.X + vectorToOpenEndFeature.I, owNom.Y + vectorToOpenEndFeature.J,
										owNom.Z + vectorToOpenEndFeature.K, owNom.I, owNom.J, owNom.K, owNom.LongitudeI, owNom.LongitudeJ, owNom.LongitudeK,
										val, owNom.Width);
								// Length may change later only if the compound is the
								// measurement's from or to feature.
								compoundTaFeature.CanChangeSizeLength = theFeat.Equals(_computation.Measurement.FromFeature) || theFeat.Equals(_computation.Measurement.ToFeature);
								SetActualCompoundNotch(theOWGTOL, owNom);
								GeoPlane axialPlane = theSimplePlane.GetNomPlane();
								GeoPlane movingPlane = theSimplePlane.GetActPlane();
								finalTransform = PlaneTransform(axialPlane, movingPlane);

								if (compoundTaFeature.SizeDimensionLength != null)
								{
									AddContributing(compoundTaFeature.SizeDimensionLength, compoundTaFeature);
									// The length dimension is linked to this plane's assembly
									// feature rather than to end features, unlike the closed slot.
									AddContributing(compoundTaFeature.SizeDimensionLength, feature);
								}
							}
							else
							{
								GdtCompoundNotch aw = theFeat as GdtCompoundNotch;
								GeoNotch origNom = ((GdtSimpleNotch)aw).GetActNotch();
								double origWidth = origNom.Width;
								// Same two-candidate trial as for the compound width, applied to
								// the notch width while its length is kept.
								compoundTaFeature.NominalShiftMotionAccountedFor = (methodFeatures.Contains(aw.GetPlaneFeature1()) || methodFeatures.Contains(aw.GetPlaneFeature2())) ? true : false;
								movedist = ((aw.IsInner ? compoundTaFeature.MinimumSize : compoundTaFeature.MaximumSize) - origWidth) / (compoundTaFeature.NominalShiftMotionAccountedFor ? 1 : 2);

								// check the actual definitions of explicit features will be used here.
								origNom.XYZIJK(origNom.Type, origNom.X, origNom.Y, origNom.Z,
										origNom.I, origNom.J, origNom.K, origNom.LongitudeI, origNom.LongitudeJ, origNom.LongitudeK, origNom.Length,
										aw.IsInner ? compoundTaFeature.MinimumSize : compoundTaFeature.MaximumSize);
								compoundTaFeature.CanChangeSize = !methodFeatures.Contains(aw.GetPlaneFeature1()) && !methodFeatures.Contains(aw.GetPlaneFeature2()) && (theFeat.Equals(_computation.Measurement.FromFeature) || theFeat.Equals(_computation.Measurement.ToFeature));
								compoundTaFeature.EvaluatedSize = aw.IsInner ? compoundTaFeature.MinimumSize : compoundTaFeature.MaximumSize;
								SetActualCompoundNotch(theFeat as GdtCompoundNotch, origNom);
								GeoPlane axialPlane = theSimplePlane.GetNomPlane();
								GeoPlane movingPlane = theSimplePlane.GetActPlane();
								finalTransform = PlaneTransform(axialPlane, movingPlane);
								double awAtOrigWidth = _computation.ComputeInprocessDistance(type, part, feature, finalTransform, direction);
								movedist = ((aw.IsInner ? compoundTaFeature.MaximumSize : compoundTaFeature.MinimumSize) - origWidth) / (compoundTaFeature.NominalShiftMotionAccountedFor ? 1 : 2);

								origNom.XYZIJK(origNom.Type, origNom.X, origNom.Y, origNom.Z,
										origNom.I, origNom.J, origNom.K, origNom.LongitudeI, origNom.LongitudeJ, origNom.LongitudeK, origNom.Length,
										aw.IsInner ? compoundTaFeature.MaximumSize : compoundTaFeature.MinimumSize);
								compoundTaFeature.CanChangeSize = !methodFeatures.Contains(aw.GetPlaneFeature1()) && !methodFeatures.Contains(aw.GetPlaneFeature2()) && (theFeat.Equals(_computation.Measurement.FromFeature) || theFeat.Equals(_computation.Measurement.ToFeature));
								compoundTaFeature.EvaluatedSize = aw.IsInner ? compoundTaFeature.MaximumSize : compoundTaFeature.MinimumSize;
								SetActualCompoundNotch(theFeat as GdtCompoundNotch, origNom);
								axialPlane = theSimplePlane.GetNomPlane();
								movingPlane = theSimplePlane.GetActPlane();
								finalTransform = PlaneTransform(axialPlane, movingPlane);
								double awAtMaxWidth = _computation.ComputeInprocessDistance(type, part, feature, finalTransform, direction);
								if ((type == TaComputeType.Minimum && awAtOrigWidth < awAtMaxWidth) || (type == TaComputeType.Maximum && awAtOrigWidth > awAtMaxWidth))
								{
									movedist = ((aw.IsInner ? compoundTaFeature.MinimumSize : compoundTaFeature.MaximumSize) - origWidth) / (compoundTaFeature.NominalShiftMotionAccountedFor ? 1 : 2);
									origNom.XYZIJK(origNom.Type, origNom.X, origNom.Y, origNom.Z,
											origNom.I, origNom.J, origNom.K, origNom.LongitudeI, origNom.LongitudeJ, origNom.LongitudeK, origNom.Length,
											aw.IsInner ? compoundTaFeature.MinimumSize : compoundTaFeature.MaximumSize);
									compoundTaFeature.CanChangeSize = !methodFeatures.Contains(aw.GetPlaneFeature1()) && !methodFeatures.Contains(aw.GetPlaneFeature2()) && (theFeat.Equals(_computation.Measurement.FromFeature) || theFeat.Equals(_computation.Measurement.ToFeature));
									compoundTaFeature.EvaluatedSize = aw.IsInner ? compoundTaFeature.MinimumSize : compoundTaFeature.MaximumSize;
									SetActualCompoundNotch(theFeat as GdtCompoundNotch, origNom);
									axialPlane = theSimplePlane.GetNomPlane();
									movingPlane = theSimplePlane.GetActPlane();
									finalTransform = PlaneTransform(axialPlane, movingPlane);
								}

								if (compoundTaFeature.SizeDimension != null)
								{
									AddContributing(compoundTaFeature.SizeDimension, compoundTaFeature);
									AddContributing(compoundTaFeature.SizeDimension, FindFeature(_assyFeatureCollection, (theFeat as GdtCompoundNotch).GetPlaneFeature1()));
									AddContributing(compoundTaFeature.SizeDimension, FindFeature(_assyFeatureCollection, (theFeat as GdtCompoundNotch).GetPlaneFeature2()));
								}
							}
						}
						else if (theFeat is GdtCompoundClosedSlot3D)
						{
							if (isLength)
							{
								GeoClosedSlot owNom = ((GdtSimpleClosedSlot)(theFeat as GdtCompoundClosedSlot3D)).GetActClosedSlot();

								// Closed slot length and width changes are halved, one half per
								// end or side; e.g. a limit of 20.2 against an actual length of 20
								// gives 0.1.
								movedist = (val - owNom.Length) / 2;
								// check the actual definitions of explicit features will be used here.
								owNom.XYZIJK(owNom.Type, owNom.X, owNom.Y, owNom.Z,
										owNom.I, owNom.J, owNom.K, owNom.LongitudeI, owNom.LongitudeJ, owNom.LongitudeK, val,
										owNom.Width);
								compoundTaFeature.CanChangeSizeLength = theFeat.Equals(_computation.Measurement.FromFeature) || theFeat.Equals(_computation.Measurement.ToFeature);
								SetActualCompoundClosedSlot3D(theFeat as GdtCompoundClosedSlot3D, owNom);
								GeoPlane axialPlane = theSimplePlane.GetNomPlane();
								GeoPlane movingPlane = theSimplePlane.GetActPlane();
								finalTransform = PlaneTransform(axialPlane, movingPlane);
								if (compoundTaFeature.SizeDimensionLength != null)
								{
									AddContributing(compoundTaFeature.SizeDimensionLength, compoundTaFeature);
									AddContributing(compoundTaFeature.SizeDimensionLength, FindFeature(_assyFeatureCollection, (theFeat as GdtCompoundClosedSlot3D).GetEndFeature1() as GdtFeature));
									AddContributing(compoundTaFeature.SizeDimensionLength, FindFeature(_assyFeatureCollection, (theFeat as GdtCompoundClosedSlot3D).GetEndFeature2() as GdtFeature));
								}
							}
							else
							{
								GeoClosedSlot owNom = ((GdtSimpleClosedSlot)(theFeat as GdtCompoundClosedSlot3D)).GetActClosedSlot();

								movedist = (val - owNom.Width) / 2;
								// check the actual definitions of explicit features will be used here.
								owNom.XYZIJK(owNom.Type, owNom.X, owNom.Y, owNom.Z,
										owNom.I, owNom.J, owNom.K, owNom.LongitudeI, owNom.LongitudeJ, owNom.LongitudeK, owNom.Length,
										val);
								// Unlike the width and notch cases, there is no method-feature
								// test here: CanChangeSize depends only on being the from or to
								// feature.
								compoundTaFeature.CanChangeSize = theFeat.Equals(_computation.Measurement.FromFeature) || theFeat.Equals(_computation.Measurement.ToFeature);
								SetActualCompoundClosedSlot3D(theFeat as GdtCompoundClosedSlot3D, owNom);

								GeoPlane axialPlane = theSimplePlane.GetNomPlane();
								GeoPlane movingPlane = theSimplePlane.GetActPlane();
								finalTransform = PlaneTransform(axialPlane, movingPlane);
								if (compoundTaFeature.SizeDimension != null)
								{
									AddContributing(compoundTaFeature.SizeDimension, compoundTaFeature);
									AddContributing(compoundTaFeature.SizeDimension, FindFeature(_assyFeatureCollection, (theFeat as GdtCompoundClosedSlot3D).GetPlaneFeature1()));
									AddContributing(compoundTaFeature.SizeDimension, FindFeature(_assyFeatureCollection, (theFeat as GdtCompoundClosedSlot3D).GetPlaneFeature2()));
								}
							}
						}

						// Adjust the plane to move.
						GeoPlane cpnColourPlane = nomPlane.Transform(finalTransform);
						// The plane's actual geometry becomes the nominal plane under the last
						// transform built in the branches above.
						theSimplePlane.SetActPlane(cpnColourPlane);

						// nominalShift is scaled down by |normal · direction|; e.g. 0.05 with a
						// dot of 0.5 becomes 0.025. The flat-plane path divides by this factor
						// instead.
						nominalShift = nominalShift * Math.Abs(normalVector.Dot(direction));
						GeoVector totalMove = new GeoVector(0, 0, 0);
						// AddFromPatterns receives a zero vector, which is then stored as the
						// feature's movement.
						AddFromPatterns(null, null, null, movedist, nominalShift, finalTransform, totalMove);
						feature.Movement = totalMove;

						return;
					}
				}
				return;
			}

			// flat surface from 3D planes
			shift = 0;
			finalDirection = normalVector;
			anno = null;
			theDatumAnno = null; 
			dist = 0;
			theADatums.Clear();
			nominalShiftCurrent = 0;
			// sameDirectionS sets the preference used in every comparison below: larger distance
			// for Maximum, smaller for Minimum.
			sameDirectionS = type == TaComputeType.Maximum;

			// Two passes run when the feature must be checked both ways; pass 1 tries the opposite
			// normal direction.
			loopCount = feature.CheckBothDirections(_assembly) ? 2 : 1;
			for (int loop = 0; loop < loopCount; loop++)
			{
				GeoUnitVector tempFinalDirection = normalVector.Clone() as GeoUnitVector;
				double tempShift = 0;
				GdtAnnotationCollection tempADatums = new GdtAnnotationCollection();
				double tempDistance = 0;
				double tempMovedist = 0;
				double tempNominal = 0;
				GeoTransform tempFinalTransform = new GeoTransform();
				GdtAnnotation tempAnno = null;
				GdtAnnotation tempDatumAnno = null;

				if (!sameDirection)
					tempFinalDirection.IJK(-tempFinalDirection.I, -tempFinalDirection.J, -tempFinalDirection.K);
				// Pass 0 uses the normal, flipped when not sameDirection, and pass 1 flips that
				// again. So a plane that is not same-direction tries −normal, then +normal.
				if (loop == 1)
					tempFinalDirection.IJK(-tempFinalDirection.I, -tempFinalDirection.J, -tempFinalDirection.K);
				// Among the controls, the smallest dist1 wins. tempDistance 0 means nothing is
				// chosen yet, so a control giving 0 is replaced by the next one.
				for (int i = 0; theVFeat.ZControlled && i < theVFeat.ZControls.Count; ++i)
				{
					if (theVFeat.ZControls[i] is GdtDistanceBetween)
					{
						GdtDistanceBetween theD = theVFeat.ZControls[i] as GdtDistanceBetween;
						double nomDistance = 0, minDistance = 0, maxDistance = 0;
						DistanceBetween(theD, ref nomDistance, ref maxDistance, ref minDistance, theVFeat.Feature);
						// Uses the upper deviation when the dimension direction agrees with the
						// trial direction, else the lower one; e.g. nominal 20 with limits 19.8
						// and 20.3 gives 0.3 or 0.2.
						double dist1 = DistanceBetweenDirectionVector(theD).Dot(tempFinalDirection) > 0 ?
															maxDistance - nomDistance : nomDistance - minDistance;

						if (dist1 < tempDistance || tempDistance == 0)
						{
							tempMovedist = 0;
							tempShift = maxDistance - minDistance;
							tempDistance = dist1;
							// With that example the mid offset is 20.05 − 20 = 0.05. It is kept
							// when the dimension points against the trial direction under Minimum,
							// or along it under Maximum, and negated otherwise.
							tempNominal = (maxDistance + minDistance) / 2 - nomDistance;
							bool tempDirection = DistanceBetweenDirectionVector(theD).Dot(tempFinalDirection) < 0;
							tempNominal *= (tempDirection == (type == TaComputeType.Minimum)) ? 1 : -1;

							tempADatums.Clear();
							// A distance control moves the plane by a transform built from the
							// dimension's origin feature along the nominal normal.
							tempFinalTransform = ComputeTransform(theD.OriginFeature, normalVector, true, null);
							tempAnno = theVFeat.ZControls[i];
							tempDatumAnno = null;
						}
					}
					else if (theVFeat.ZControls[i] is GdtPosition)
					{
						GdtPosition theP = theVFeat.ZControls[i] as GdtPosition;
						// A position zone reaches half its tolerance either way; tempMovedist and
						// the datum list are filled by ComputeTransform.
						double dist1 = theP.Tolerance / 2;
						if (dist1 < tempDistance || tempDistance == 0)
						{
							tempShift = theP.Tolerance;
							tempDistance = dist1;
							tempNominal = 0;

							tempADatums.Clear();
							// hack from here
							tempFinalTransform = ComputeTransform(theP, direction, (GeoUnitVector)null, normalVector, ref tempMovedist, tempADatums, _computation.Measurement.DoOrientations);
							tempAnno = theVFeat.ZControls[i];
							tempDatumAnno = null;
						}
					}
					else if (theVFeat.ZControls[i] is GdtCompositePosition)
					{
						GdtCompositePosition theP = theVFeat.ZControls[i] as GdtCompositePosition;
						double dist1 = theP.Tolerance / 2;
						if (dist1 < tempDistance || tempDistance == 0)
						{
							tempShift = theP.Tolerance;
							tempDistance = dist1;
							tempNominal = 0;

							tempADatums.Clear();
							tempFinalTransform = ComputeTransform(theP, direction, (GeoUnitVector)null, normalVector, ref tempMovedist, tempADatums, _computation.Measurement.DoOrientations);
							tempAnno = theVFeat.ZControls[i];
							tempDatumAnno = null;
						}
					}
					else if (theVFeat.ZControls[i] is GdtProfile)
					{
						GdtProfile gdtp = theVFeat.ZControls[i] as GdtProfile;
						double val1 = gdtp.OuterToleranceValue;
						double val2 = gdtp.OuterToleranceValue - gdtp.Tolerance;
						// val1 and val2 are the outer and inner zone boundaries. For example,
						// tolerance 0.4 with outer value 0.3 gives 0.3 and −0.1, so dist1 is 0.3
						// along the normal or 0.1 against it, tempShift is 0.4, and tempNominal is
						// 0.1, negated below for Minimum.
						double dist1 = normalVector.Dot(tempFinalDirection) > 0 ? val1: -val2;

						if (dist1 < tempDistance || tempDistance == 0)
						{
							tempMovedist = 0;
							tempShift = val1 - val2;
							tempDistance = dist1;
							tempNominal = (val1 + val2) / 2;

							tempFinalTransform = ComputeTransform(gdtp, direction, (GeoUnitVector)null, normalVector, ref tempMovedist, tempADatums, _computation.Measurement.DoOrientations);
							// should apply nominal for hole geometry
							tempNominal *= type == TaComputeType.Maximum ? 1 : -1;
							tempAnno = theVFeat.ZControls[i];
							tempDatumAnno = null;
						}
					
						// When isFrom is false and the profiled feature belongs to a from-pattern,
						// that pattern's origin transform replaces the one chosen above. This runs
						// for every profile control, whether or not it was the one picked.
						if (!isFrom)   // Composite profile single feature
						{
							bool isFromFeature = false;

							for (int k = 0; !isFromFeature && k < fromPatterns.Count; k++)
							{
								if (fromPatterns[k].Feature.Equals(gdtp.Feature))
								{
									isFromFeature = true;
									tempFinalTransform = fromPatterns[k].OriginTransform;
									shift = 0;
								}
							}
							if (isFromFeature)
							{
								if (gdtp is GdtCompositeSurfaceProfile || gdtp is GdtCompositeLineProfile)
								{
									// Composite profiles then switch to the lower-tier tolerance;
									// e.g. lower tier 0.1 with tempDistance 0.3 gives tempShift
									// 0.1 and tempDistance −0.2.
									double tempShift1 = (gdtp is GdtCompositeSurfaceProfile) ? (gdtp as GdtCompositeSurfaceProfile).ToleranceLowerTier : (gdtp as GdtCompositeLineProfile).ToleranceLowerTier;
									tempShift = tempShift1;
									tempDistance = tempShift1 - tempDistance;
									tempNominal = 0;
								}
							}
						}
					}
				}
				// hack
				double actDist = 0;
				// Only a two-pass run needs a measurement per pass. With one pass, actDist stays 0
				// and pass 0 is taken as is.
				if (loopCount > 1)
				{
					GeoPlane cpnColourPlane = nomPlane.Transform(tempFinalTransform);
					// t4 is the cosine between the moved and nominal normals, and dividing by it
					// lengthens the offset for a tilted plane; e.g. 0.1 at t4 0.98 becomes about
					// 0.102.
					double t4 = new GeoUnitVector(cpnColourPlane.I, cpnColourPlane.J, cpnColourPlane.K).Dot(normalVector);
					GeoVector moveBack = new GeoVector(tempFinalDirection.I * tempDistance / t4,
								tempFinalDirection.J * tempDistance / t4,
								tempFinalDirection.K * tempDistance / t4);
					cpnColourPlane.XYZIJK(cpnColourPlane.X + moveBack.I, cpnColourPlane.Y + moveBack.J,
								cpnColourPlane.Z + moveBack.K, cpnColourPlane.I, cpnColourPlane.J, cpnColourPlane.K);
					GeoTransform moveTransform = PlaneTransform(nomPlane, cpnColourPlane);
					actDist = _computation.ComputeInprocessDistance(type, part, feature,
							moveTransform, direction);
				}
				// Pass 0 is always stored, and pass 1 replaces it only if it beats it by more than
				// 1e-12 in the preferred sense.
				if (loop == 0)
				{
					nominalShiftCurrent = actDist;
					finalDirection = tempFinalDirection; dist = tempShift; movedist = tempDistance;
					nominalShift = tempNominal; finalTransform = tempFinalTransform;
					shift = tempMovedist;
					anno = tempAnno;
					theDatumAnno = tempDatumAnno;
					foreach (GdtAnnotation anno1 in tempADatums)
						theADatums.Add(anno1);
				}
				else 
				{
					if ((sameDirectionS && actDist - 1e-12 > nominalShiftCurrent) || (!sameDirectionS && actDist + 1e-12 < nominalShiftCurrent))
					{
						finalDirection = tempFinalDirection; dist = tempShift; movedist = tempDistance;
						nominalShift = tempNominal; shift = tempMovedist;
						finalTransform = tempFinalTransform;
						anno = tempAnno;
						theDatumAnno = tempDatumAnno;
						theADatums.Clear();
						foreach (GdtAnnotation anno1 in tempADatums)
							theADatums.Add(anno1);
					}
				}


			}
			// anno stays null when no control was chosen.
			AddContributing(anno, feature);
					for (int k = 0; theADatums != null && k < theADatums.Count; k++)
					AddContributing(theADatums[k], feature);

			feature.CanHaveOrientation = true;


			// The orientation sweep runs only when the measurement asks for orientations and this
			// feature is one it orients.
			if (_computation.Measurement.DoOrientations && _computation.Measurement.OrientFeature(feature.Feature))
			{
				// Orient the plane, compute the max/min over all reasonable angles.
				double measure1 = _computation.ComputeInprocessDistance(type, part, feature, finalTransform, direction);


				// The starting extreme is the transformed plane pushed by movedist along
				// finalDirection, scaled by 1/t4. Its distance, measure2, is compared with every
				// tilt below, while measure1 above measures the transform alone.
				GeoPlane cpnColourPlane1 = nomPlane.Transform(finalTransform);
				double t4 = new GeoUnitVector(cpnColourPlane1.I, cpnColourPlane1.J, cpnColourPlane1.K).Dot(normalVector);
				GeoVector moveBack = new GeoVector(
						finalDirection.I * movedist / t4,
						finalDirection.J * movedist / t4,
						finalDirection.K * movedist / t4);
				cpnColourPlane1.XYZIJK(cpnColourPlane1.X + moveBack.I,
						cpnColourPlane1.Y + moveBack.J, cpnColourPlane1.Z + moveBack.K,
						cpnColourPlane1.I, cpnColourPlane1.J, cpnColourPlane1.K);
				GeoTransform moveTransform1 = PlaneTransform(nomPlane, cpnColourPlane1);
				double measure2 = _computation.ComputeInprocessDistance(type, part, feature,
						moveTransform1, direction);

				GeoPlane extremeMovingPlane = cpnColourPlane1;
				GdtAnnotation extremeAnno = null;
				GdtAnnotation extremeDAnno = null;
				// initialise in order to remove the IsDefaultAssigned error
				GeoPlane originalMoving = nomPlane.Transform(finalTransform);
				// The actual plane is swapped to the transformed plane only around
				// FindTheOrientation and then restored, so the lookup sees the moved plane while
				// the stored actual waits for the final SetActPlane.
				GeoPlane planarPlane = theSimplePlane.GetActPlane();
				theSimplePlane.SetActPlane(originalMoving);
				double localOrientation = FindTheOrientation(part, theSimplePlane, ref extremeAnno);
				theSimplePlane.SetActPlane(planarPlane);
				// Half the orientation zone is taken out of the move; e.g. movedist 0.1 with
				// orientation 0.3 gives −0.05, clamped to 0. With a chosen control, the
				// orientation zone is also replaced by that control's full width dist.
				double adjMoveDist = movedist - localOrientation / 2;
				if (anno != null && adjMoveDist < 0)
				{
					adjMoveDist = 0;
					localOrientation = dist;
				}
				else if (anno == null && adjMoveDist < 0)
				{
					adjMoveDist = 0;
				}
				// Without an orientation zone, no tilt is tried and the straight move stands.
				if (localOrientation > 0)
				{
					for (int localDegreeCounter = 0; localDegreeCounter < _computation.Measurement.NbOrientations; localDegreeCounter++ )
					{
						// The tilt axes are spread evenly over a full turn; e.g. NbOrientations 8
						// gives steps of π/4.
						double rotateAngle = localDegreeCounter * 2 * Math.PI / _computation.Measurement.NbOrientations;
						double rotate1 = 0;
						double rotate2 = 0;
						ArrayList localOrientationNominalPoints = new ArrayList();
						GeoUnitVector orientationVector = GetOrientationVector(part, rotateAngle,
								theSimplePlane, localOrientation, extremeAnno,
								ref rotate1, ref rotate2,
								localOrientationNominalPoints);
						if (orientationVector != null)
						{
							for (int i = 0; i < localOrientationNominalPoints.Count; i++)
							{
								// Then the tolerance zone is shifted to its nominal.
								GeoPlane nomPlaneLocal = nomPlane.Clone() as GeoPlane;
								// Each nominal point returned for the axis gives two trials: the
								// plane is moved to that point, tilted by −rotate1 and then by
								// +rotate2 about the axis, and measured each time.
								GeoPoint ppp = localOrientationNominalPoints[i] as GeoPoint;
								nomPlaneLocal.XYZIJK(ppp.X, ppp.Y, ppp.Z, nomPlaneLocal.I,
										nomPlaneLocal.J, nomPlaneLocal.K);
								cpnColourPlane1 = nomPlaneLocal.Transform(finalTransform);
								GeoUnitVector tempVector = new GeoUnitVector(cpnColourPlane1.I, cpnColourPlane1.J, cpnColourPlane1.K);
								// Rotate this tolerance zone by Max1, then by Max2.
								GeoUnitVector newFinal = tempVector.RotateAbout(orientationVector, (-rotate1));
								moveBack = new GeoVector(
										finalDirection.I * (nominalShift - adjMoveDist),
										finalDirection.J * (nominalShift - adjMoveDist),
										finalDirection.K * (nominalShift - adjMoveDist));
								// The tilted plane is shifted back by nominalShift − adjMoveDist
								// along finalDirection, divided by t4 here but not in the +rotate2
								// trial below.
								cpnColourPlane1.XYZIJK(cpnColourPlane1.X - moveBack.I / t4,
										cpnColourPlane1.Y - moveBack.J / t4, cpnColourPlane1.Z - moveBack.K / t4,
										newFinal.I, newFinal.J, newFinal.K);
								moveTransform1 = PlaneTransform(nomPlane, cpnColourPlane1);
								// The plane is rebuilt from the transform, so the plane recorded
								// as extreme is exactly the one that was measured.
								cpnColourPlane1 = nomPlane.Transform(moveTransform1);

								double measure3 = _computation.ComputeInprocessDistance(type, part, feature,
										moveTransform1,
										direction);
								// A trial is kept only when it beats the current extreme by more
								// than 1e-12: larger for Maximum, smaller for Minimum.
								if (sameDirectionS && measure3 - 1e-12 > measure2)
								{
									measure2 = measure3;
									extremeMovingPlane = cpnColourPlane1;
									extremeDAnno = extremeAnno;
								}
								if (!sameDirectionS && (measure3 + 1e-12 < measure2))
								{
									measure2 = measure3;
									extremeMovingPlane = cpnColourPlane1;
									extremeDAnno = extremeAnno;
								}

								cpnColourPlane1 = nomPlaneLocal.Transform(finalTransform);
								newFinal = tempVector.RotateAbout(orientationVector, (rotate2));
								cpnColourPlane1.XYZIJK(cpnColourPlane1.X - moveBack.I,
										cpnColourPlane1.Y - moveBack.J, cpnColourPlane1.Z - moveBack.K,
										newFinal.I, newFinal.J, newFinal.K);
								moveTransform1 = PlaneTransform(nomPlane, cpnColourPlane1);
								cpnColourPlane1 = nomPlane.Transform(moveTransform1);

								double measure4 = _computation.ComputeInprocessDistance(type, part, feature,
										moveTransform1,
										direction);
								if (sameDirectionS && measure4 - 1e-12 > measure2)
								{
									measure2 = measure4;
									extremeMovingPlane = cpnColourPlane1;
									extremeDAnno = extremeAnno;
								}
								if (!sameDirectionS && (measure4 + 1e-12 < measure2))
								{
									measure2 = measure4;
									extremeMovingPlane = cpnColourPlane1;
									extremeDAnno = extremeAnno;
								}
							}
						}
					}
				}
				// extremeDAnno stays null unless a tilt won.
				AddContributing(extremeDAnno, feature);
				theSimplePlane.SetActPlane(extremeMovingPlane);
				// nominalShift is divided by |normal · direction|, or set to 0 when that factor is
				// below the fixed threshold, which keeps a near-perpendicular plane from producing
				// a huge quotient.
				nominalShift = Math.Abs(normalVector.Dot(direction)) < 0.00015230484360876083 ? 0 : nominalShift / Math.Abs(normalVector.Dot(direction));
				// The reported move is the measured gain over the plain transform; e.g. measure1
				// 10.0 and measure2 10.15 give 0.15 along finalDirection.
				movedist = measure2 - measure1;
				moveBack = new GeoVector(
						finalDirection.I * movedist,
						finalDirection.J * movedist,
						finalDirection.K * movedist);
				AddFromPatterns(anno, theDatumAnno, null, movedist, nominalShift,
						finalTransform, moveBack);
				feature.Movement = moveBack;
			}
			else
			{
				// Without orientation, the plane is moved by movedist along finalDirection with no
				// 1/t4 scaling.
				GeoPlane cpnColourPlane1 = nomPlane.Transform(finalTransform);
				{
					GeoVector moveBack = new GeoVector(
							finalDirection.I * movedist,
							finalDirection.J * movedist,
							finalDirection.K * movedist);
					cpnColourPlane1.XYZIJK(cpnColourPlane1.X + moveBack.I,
							cpnColourPlane1.Y + moveBack.J, cpnColourPlane1.Z + moveBack.K,
							cpnColourPlane1.I, cpnColourPlane1.J, cpnColourPlane1.K);
					theSimplePlane.SetActPlane(cpnColourPlane1);

					// Converts to the measuring direction; e.g. movedist 0.1, scale 0.5 and shift
					// 0.02 give 0.1 / 0.5 + 0.02 = 0.22. Below the threshold, movedist, shift and
					// nominalShift become 0. The movement vector was built before this step, from
					// the unscaled movedist.
					double scale = Math.Abs(normalVector.Dot(direction));
					if (scale < 0.00015230484360876083)
						shift = 0;
					movedist = scale < 0.00015230484360876083 ? 0 : movedist / scale + shift;
					nominalShift = scale < 0.00015230484360876083 ? 0 : nominalShift / Math.Abs(normalVector.Dot(direction));

					AddFromPatterns(anno, theDatumAnno, null, movedist, nominalShift, finalTransform, moveBack);
					feature.Movement = moveBack;
				}
			}

		}

		#endregion
	}
	#endregion
}
