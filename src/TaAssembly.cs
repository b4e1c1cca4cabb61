/*
 * Keeps an ordered, named set of parts and subassemblies and passes validation, invalid-component
 * collection, assembly-method gathering and feature-type queries down to each member in order. Its
 * main job is DeepClone, which copies the assembly, rebuilds every part's GdtPart and records
 * matching original/clone pairs, at the same index, in from/to collections for parts, features and
 * annotations. While cloning a part it applies the part's transform to nominal geometry and zone
 * vectors. It rewrites several annotation kinds into plainer distance, radius, position and datum
 * annotations, and replaces threaded compound holes and, under a static flag, unconstrained
 * bestfit planes. It then adds a pattern feature for any part tolerance. After every clone exists,
 * measurement features and assembly-method features are mapped onto the clones by position, so
 * these steps depend on clones keeping the order of the originals.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using PrizMetrik.Geometry;
using PrizMetrik.GdtAnalysis;
using PrizMetrik.GdtAnalysisSupport;

namespace SolidWorks.ToleranceAnalysisMinMax
{
	#region TaAssembly
	/// <summary>
	/// Class holding assembly information
	/// </summary>
	[Guid("6F37B194-2CFB-4829-B8E3-FBF45A2FF08B")]
	public class TaAssembly : ICloneable
	{
		#region Attributes
		/// <summary>
		/// Name copied by Clone; empty until a caller sets it.
		/// </summary>
		private string						_name = "";
		/// <summary>
		/// Ordered members of the assembly. Order matters: the first entry is passed true by
		/// IsValid and InvalidAssemblyComponents, and the deep-clone helpers find each clone at the
		/// same index as its original. The shown code never reassigns this field.
		/// </summary>
		private TaAssemblyObjectCollection	_assemblyObjects = new TaAssemblyObjectCollection();
		#endregion

		#region Constructor
		/// <summary>
		/// Constructor
		/// </summary>
		public TaAssembly()
		{
		}
		#endregion

		#region Properties
		/// <summary>
		/// Name of assembly
		/// </summary>
		public string Name
		{
			get {return _name;}
			set {_name = value;}
		}

		/// <summary>
		/// Holds list of assembly parts or subassemblies
		/// </summary>
		public TaAssemblyObjectCollection AssemblyParts
		{
			// Getter only; callers change the returned collection in place, as Clone and DeepClone
			// do when they add and clear entries.
			get {return _assemblyObjects;}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Determines if the assembly is valid for tolerance analysis
		/// </summary>
		/// <returns></returns>
		public bool IsValid()
		{
			// Starts false, so an empty collection is reported invalid.
			bool valid = false;
			if (_assemblyObjects != null && _assemblyObjects.Count > 0)
			{
				valid = true;
				// Stops at the first invalid member; for example, with three members where the
				// second fails, the third is never checked. Only index 0 receives true.
				for (int index=0; valid && index < _assemblyObjects.Count; index++)
				{
					valid = _assemblyObjects[index].IsValid(index==0);
				}
			}
			return valid;
		}

		/// <summary>
		/// When the assembly is invalid this adds all invalid 
		/// components to the supplied list
		/// </summary>
		/// <param name="invalids">List of all invalid components</param>
		public void InvalidAssemblyComponents(TaAssemblyObjectCollection invalids)
		{
			if (_assemblyObjects != null)
			{
				// Unlike IsValid, this visits every member even after one is found invalid, so the
				// caller's list gathers all of them; only the first member is told it is first.
				for (int index=0; index < _assemblyObjects.Count; index++)
				{
					_assemblyObjects[index].InvalidAssemblyComponents(index==0,invalids);
				}
			}
		}

		/// <summary>
		/// Determines the assembly methods of all the parts
		/// </summary>
		/// <param name="assyFeatures"></param>
		public void AssemblyMethodFeatures(GdtFeatureCollection assyFeatures)
		{
			if (_assemblyObjects != null)
			{
				// Each member adds its own method features to assyFeatures; the collection is not
				// cleared here, so results join whatever the caller already put in it.
				for (int index=0; index < _assemblyObjects.Count; index++)
				{
					_assemblyObjects[index].AssemblyMethodFeatures(assyFeatures);
				}
			}
		}
		#endregion

		#region ICloneable Members
		/// <summary>
		/// Clones itself.
		/// </summary>
		/// <returns>Clone of itself</returns>
		public object Clone()
		{
			// Shallow copy: the clone's collection holds the very same member objects as this one,
			// so changes made through either assembly's members show in both. DeepClone replaces
			// them afterwards.
			TaAssembly clone = new TaAssembly();

			clone.Name = Name;
			for (int index = 0; index < _assemblyObjects.Count; index++)
			{
				TaAssemblyObject asmobj = _assemblyObjects[index];
				clone.AssemblyParts.Add(asmobj);
			}

			return clone;
		}
		#endregion

		#region Implementation
		/// <summary>
		/// Builds a copy whose parts, features and annotations are new objects, filling the from/to
		/// collections as parallel lists where entry i of a "from" list is the original of entry i
		/// of the matching "to" list. The part and feature lists are cleared first, but the
		/// annotation lists are not, so their pairs are appended to what the caller passes. Returns
		/// null if any top-level member fails to clone.
		/// </summary>
		internal TaAssembly DeepClone(TaMeasurement origMeas, TaMeasurement cloneMeasurement, 
			 TaAssemblyObjectCollection fromParts, TaAssemblyObjectCollection toParts, 
			 GdtFeatureCollection fromFeatures, GdtFeatureCollection toFeatures,
			 GdtAnnotationCollection fromAnnotations, GdtAnnotationCollection toAnnotations)
		{


			fromParts.Clear();
			toParts.Clear();
			fromFeatures.Clear();
			toFeatures.Clear();
			// Start from the shallow copy; its members are still shared and are swapped for deep
			// clones below.
			TaAssembly clone = Clone() as TaAssembly;
			TaAssemblyObjectCollection childAsmObjects = new TaAssemblyObjectCollection();

			// The null test ends the loop as soon as one member fails, and that null is then
			// returned.
			for (int index=0; clone != null && index < clone.AssemblyParts.Count; index++)
			{
				TaAssemblyObject asmObj = CloneAssemblyObject(clone.AssemblyParts[index],
					fromParts, toParts, fromFeatures,toFeatures, fromAnnotations, toAnnotations);

				if (asmObj != null)
				{
					childAsmObjects.Add(asmObj);
				}
				else
				{
					clone = null;
				}
			}
			if (clone != null)
			{
				// Drop the shared members and put in the deep clones in the same order, which the
				// re-assign steps below depend on.
				clone.AssemblyParts.Clear();
				for (int index = 0; index < childAsmObjects.Count; index++)
				{
					clone.AssemblyParts.Add(childAsmObjects[index]);
				}

				// Re-assign assembly methods
				ReAssignMeasurementFeatures(AssemblyParts, clone.AssemblyParts, origMeas, cloneMeasurement);
				ReAssignAssemblyFeatures(AssemblyParts, clone.AssemblyParts);
			}

			return clone;
		}

		/// <summary>
		/// Clones one member. A subassembly is copied, recorded in the part lists before its
		/// children (so parents come before children), and has its subparts replaced by recursively
		/// cloned ones. A part gets its GdtPart rebuilt by ClonePart, its transform applied, and
		/// its plane and bestfit data adjusted. Returns null when a part's GdtPart could not be
		/// cloned.
		/// </summary>
		private TaAssemblyObject CloneAssemblyObject(TaAssemblyObject asmobj, 
			TaAssemblyObjectCollection fromParts, TaAssemblyObjectCollection toParts, 
			GdtFeatureCollection fromFeatures, GdtFeatureCollection toFeatures,
			GdtAnnotationCollection fromAnnotations, GdtAnnotationCollection toAnnotations)
		{
			TaAssemblyObject clone = asmobj.Clone() as TaAssemblyObject;
			
			if (clone is TaSubAssembly)
			{
				TaSubAssembly subasm = (clone as TaSubAssembly);
				// toParts and fromParts are always added to together, keeping them aligned index
				// for index.
				toParts.Add(subasm);
				fromParts.Add(asmobj);

				TaAssemblyObjectCollection assyparts = new TaAssemblyObjectCollection();

				for (int index=0; index < subasm.SubParts.Count; index++)
				{
					assyparts.Add(CloneAssemblyObject(subasm.SubParts[index],
						 fromParts, toParts, fromFeatures, toFeatures, fromAnnotations, toAnnotations));
				}
				// Swap the subassembly's copied children for the deep clones, keeping their order.
				subasm.SubParts.Clear();
				for (int index=0; index < assyparts.Count; index++)
				{
					subasm.SubParts.Add(assyparts[index]);
				}
			}
			else if (clone is TaPart)
			{
				TaPart taPart = (clone as TaPart);
				// The cloned part receives a newly built GdtPart; the original part's feature
				// objects go into fromFeatures inside ClonePart.
				taPart.Part = ClonePart(taPart.Part, fromFeatures, toFeatures, 
					 fromAnnotations, toAnnotations);

				// The pair is recorded even when the part clone is null, so the lists stay
				// aligned.
				toParts.Add(taPart);
				fromParts.Add(asmobj);
				if (taPart.Part == null)
				{
					clone = null;
				}

				// Transform the cloned part's geometry once; TransformFeatureAndTolerances also
				// sets the clone's Transform to null, so it is not applied a second time.
				if (taPart.Part != null && taPart.Transform != null)
				{
					TransformFeatureAndTolerances(taPart);
				}

				// Every simple plane gets a newly built GeoTransform as its Tag, and every bestfit
				// plane has its sub-features rebuilt below.
				for (int index=0; index < taPart.Part.Features.Count; index++)
				{
					// Reset all simple planes Transforms to zero
					if (taPart.Part.Features[index] is GdtSimplePlane)
					{
						(taPart.Part.Features[index] as GdtSimplePlane).Tag = new GeoTransform();
					}

					// Set BestFit Vector's to ActNom of Actual
					if (taPart.Part.Features[index] is GdtBestfitPlane)
					{
						GdtBestfitPlane bfp = (taPart.Part.Features[index] as GdtBestfitPlane);
						GdtAppliedFeatureCollection subfeats = bfp.GetSubFeatures();
						for (int fi=0; fi < subfeats.Count; fi++)
						{
							GdtAppliedFeature gaf = subfeats[fi];
							// Each sub-feature entry is rebuilt with the same feature but marked
							// Actual; the edited collection is then written back through
							// SetSubFeatures after the loop.
							subfeats[fi] = new GdtAppliedFeature(gaf.Feature, GdtActualNominal.Actual);
						}
						bfp.SetSubFeatures(subfeats);
					}
				}
			}

			return clone;
		}

		/// <summary>
		/// Clones a GdtPart and rewrites its annotations and some features. Three local lists work
		/// together: deleteAnnotations holds new annotations that will be added to the clone,
		/// diaOrRadAnnotations holds, at the same index, the original annotation each one replaces,
		/// and addToLibrary holds clone annotations that are detached and removed. The part
		/// tolerance step runs at the end.
		/// </summary>
		private GdtPart ClonePart(GdtPart part, GdtFeatureCollection fromFeatures, GdtFeatureCollection toFeatures,
			GdtAnnotationCollection fromAnnotations, GdtAnnotationCollection toAnnotations)
		{
			GdtPart clone;

			// For clone add all current features to the column/spec tables
			for (int index=0; index < part.Features.Count; index++)
			{
				// Originals are recorded before cloning, and the clone's features are recorded in
				// the same order below, so fromFeatures[i] pairs with toFeatures[i].
				fromFeatures.Add(part.Features[index]);
			}
			clone = part.Clone() as GdtPart;
			for (int index=0; clone != null && index < clone.Features.Count; index++)
			{
				// The cloned features start with empty comparison-point collections.
				if (clone.Features[index] is IMeasurePoints)
				{
					(clone.Features[index] as IMeasurePoints).SetCompPts(new CompPtCollection());
				}
				toFeatures.Add(clone.Features[index]);
			}
			if (clone != null)
			{
				GdtAnnotationCollection deleteAnnotations = new GdtAnnotationCollection();
				GdtAnnotationCollection diaOrRadAnnotations = new GdtAnnotationCollection();
				GdtAnnotationCollection addToLibrary = new GdtAnnotationCollection();
				// Reads the clone's annotation list without changing it; additions and removals
				// are only collected here and applied after the loop.
				foreach (GdtAnnotation anno in clone.Annotations)
				{
					if (anno is GdtCompositeDistanceBetween)
					{
						GdtCompositeDistanceBetween composite = (anno as GdtCompositeDistanceBetween);

						// When both origin features are set, a pattern-locating distance is built
						// from OriginFeature to OriginFeatureIntraFeature.
						if (composite.OriginFeatureIntraFeature != null && composite.OriginFeature != null)
						{
							GdtDistanceBetween speclocde = composite.PatternLocatingDistanceBetween();
							speclocde.Feature = composite.OriginFeatureIntraFeature;
							speclocde.OriginFeature = composite.OriginFeature;
							deleteAnnotations.Add(speclocde);
							// The original is found by the composite's index in the clone, which
							// assumes part.Annotations and clone.Annotations line up index for
							// index.
							diaOrRadAnnotations.Add(part.Annotations[clone.Annotations.IndexOf(composite)]);
						}

						GdtObjectCollection children1 = new GdtObjectCollection();
						GdtObjectCollection children2 = new GdtObjectCollection();
						// SortChain fills two lists whose entries pair by index; each pair becomes
						// one feature-locating distance from children1[i] to children2[i]. Unequal
						// counts skip this step.
						if (composite.SortChain(children1, children2) &&
							children1.Count == children2.Count)
						{
							for (int index = 0; index < children1.Count; index++)
							{
								GdtDistanceBetween dimtol = composite.FeatureLocatingDistanceBetween();
								dimtol.Feature = children2[index] as GdtFeature;
								dimtol.OriginFeature = children1[index] as GdtFeature;
								// A nominal of 0.001 or less means the two features nearly
								// coincide; for example, a nominal of 0 makes the feature-locating
								// distance useless, so it is unhooked and replaced by a
								// pattern-locating distance from the composite's OriginFeature to
								// children2[i].
								if (dimtol.ComputeNominal() <= 0.001) // If zero specify locating
								{
									dimtol.Feature = null;
									dimtol.OriginFeature = null;
									dimtol = composite.PatternLocatingDistanceBetween();
									dimtol.Feature = children2[index] as GdtFeature;
									dimtol.OriginFeature = composite.OriginFeature;
								}
								deleteAnnotations.Add(dimtol);
								diaOrRadAnnotations.Add(part.Annotations[clone.Annotations.IndexOf(composite)]);
							}
						}

						// All feature links are cleared and the composite joins addToLibrary, so
						// it is removed from the clone's annotations after the loop.
						composite.Feature = null;
						composite.OriginFeature = null;
						composite.OriginFeatureIntraFeature = null;
						addToLibrary.Add(composite);
					}
					else if (anno is GdtDepth)
					{
						// Only a depth on an extrude is rewritten; other depths stay in the clone
						// unchanged.
						if (anno.Feature is GdtExtrude)
						{
							GdtDepth depth = (anno as GdtDepth);
							GdtExtrude extrude = (anno.Feature as GdtExtrude);
							// The depth becomes a linear distance, measured normal to the
							// reference, from the extrude's reference feature to its bottom
							// feature, with all tolerance settings copied from the depth.
							GdtDistanceBetween dist = new GdtDistanceBetween();
							dist.Name = depth.Name;
							dist.Type = depth.Type;
							dist.UpperLimit = depth.UpperLimit;
							dist.LowerLimit = depth.LowerLimit;
							dist.PlusTolerance = depth.PlusTolerance;
							dist.MinusTolerance = depth.MinusTolerance;
							dist.LimitsAndFitsCode = depth.LimitsAndFitsCode;
							dist.BlockToleranceDecimalPlaces = depth.BlockToleranceDecimalPlaces;
							dist.BlockTolerances = depth.BlockTolerances;
							dist.Dimension = GdtDistanceBetween.GdtDistanceDimension.Linear;
							dist.Feature = extrude.GetBottomFeature();
							dist.OriginFeature = extrude.GetReferenceFeature();
							dist.NormalTo = true;
							dist.Nominal = depth.Nominal;
							dist.IsSuppressed = depth.IsSuppressed;
							depth.Feature = null;

							addToLibrary.Add(depth);
							deleteAnnotations.Add(dist);
							diaOrRadAnnotations.Add(part.Annotations[clone.Annotations.IndexOf(depth)]);
						}
					}
					else if (anno is GdtThickness)
					{
						// A thickness becomes three annotations: a radius on the same feature with
						// the thickness tolerances, a datum on the thickness's origin feature, and
						// a zero-tolerance cylindrical position at MMC that references that datum.
						GdtThickness thick = (anno as GdtThickness);
						GdtRadius rad = new GdtRadius();
						GdtPosition location = new GdtPosition();
						GdtDatum datum = new GdtDatum();
						rad.UpperLimit = thick.UpperLimit;
						rad.LowerLimit = thick.LowerLimit;
						rad.PlusTolerance = thick.PlusTolerance;
						rad.MinusTolerance = thick.MinusTolerance;
						rad.LimitsAndFitsCode = thick.LimitsAndFitsCode;
						rad.BlockToleranceDecimalPlaces = thick.BlockToleranceDecimalPlaces;
						rad.BlockTolerances = thick.BlockTolerances;
						rad.Feature = thick.Feature;
						rad.Type = thick.Type;
						datum.Feature = (anno as GdtThickness).OriginFeature;
						GdtObjectCollection children = datum.Feature.GetAppliedAnnotations();
						bool bMCMRad = false;
						// The datum gets MMC only when its feature already has a diameter or
						// radius annotation.
						foreach (GdtObject child in children)
						{
							if (child is GdtDiameter ||
								child is GdtRadius )
							{
								bMCMRad = true;
								break;
							}
						}
						location.Feature = thick.Feature;
						location.Tolerance = 0.00;
						location.ZoneType = GdtPosition.GdtPositionZoneType.Cylindrical;
						location.Modifier = GdtMCM.MMC;
						GdtAppliedDatumCollection datums = new GdtAppliedDatumCollection();
						datums.Add(new GdtAppliedDatum(datum, bMCMRad ? GdtMCM.MMC : GdtMCM.None));
						location.SetPrimaryDatums(datums);
						// If the position fails Check with that datum modifier, the datum is
						// retried without a modifier.
						if (!location.Check())
						{  // DatumFeature YZ not allowed MCM when a radial zone
							datums.Clear();
							datums.Add(new GdtAppliedDatum(datum, GdtMCM.None));
						}
						// Set the datums again so the position holds the final choice.
						location.SetPrimaryDatums(datums);

						addToLibrary.Add(thick);
						deleteAnnotations.Add(rad);
						// All three replacements are paired with the same original thickness so
						// the pair lists stay aligned.
						diaOrRadAnnotations.Add(part.Annotations[clone.Annotations.IndexOf(thick)]);
						deleteAnnotations.Add(location);
						diaOrRadAnnotations.Add(part.Annotations[clone.Annotations.IndexOf(thick)]);
						deleteAnnotations.Add(datum);
						diaOrRadAnnotations.Add(part.Annotations[clone.Annotations.IndexOf(thick)]);
					}
					else if (anno.Feature != null &&
							 anno.Feature is GdtPattern)
					{
						// A circular pattern is rewritten only when it carries a pattern angle, or
						// a diameter or radius with SixteenSeventyTreatment.
						if( (anno is GdtPatternAngleBetween) ||
							(anno is GdtDiameter && ((anno as GdtDiameter).PatternTreatment == GdtDimensionTolerance.GdtPatternTreatmentType.SixteenSeventyTreatment)) ||
							(anno is GdtRadius && ((anno as GdtRadius).PatternTreatment == GdtDimensionTolerance.GdtPatternTreatmentType.SixteenSeventyTreatment)))
						{
							// first we need to locate the pattern center point
							GdtPattern pattern = (anno.Feature as GdtPattern);
							GeoCircle circle = new GeoCircle();
							// IsCircularPattern fills circle with the pattern's center, axis and
							// radius; a non-circular pattern is left as is.
							if (pattern.IsCircularPattern(circle))
							{
								// define a common FOS point that holds the center point
								GdtCylinder center = new GdtCylinder();
								center.Name = "PatternCenter";
								GeoCylinder cyl = new GeoCylinder();
								// A nominal cylinder is built through the circle center along its
								// axis with radius circle.R, giving the features of the pattern
								// one shared center.
								cyl.XYZIJKR(circle.X, circle.Y, circle.Z, circle.I, circle.J, circle.K, circle.R);
								GeoUnitVector normal = new GeoUnitVector(circle.I, circle.J, circle.K);
								center.SetNomCylinder(cyl); 

								// replace anything on the pattern with a SIF one
								for (int index=0; index < clone.Annotations.Count; index++)
								{
									// Every annotation on this pattern is either moved to the
									// center feature or detached below. Because of this, later
									// annotations in the outer loop no longer point at the
									// pattern, except any that are not ICloneable.
									if ((clone.Annotations[index].Feature != null) &&
										(clone.Annotations[index].Feature.Equals(pattern)))
									{
										if ((clone.Annotations[index] is GdtDistanceBetween) &&
											((clone.Annotations[index] as GdtDistanceBetween).PatternTreatment == GdtDimensionTolerance.GdtPatternTreatmentType.SixteenSeventyTreatment))
										{
											GdtDistanceBetween distbet = (clone.Annotations[index] as GdtDistanceBetween);
											// A distance with that treatment is pointed at the
											// center and loses the treatment.
											distbet.Feature = center;
											distbet.PatternTreatment = GdtDimensionTolerance.GdtPatternTreatmentType.None;
										}
										else if ((clone.Annotations[index] is GdtDiameter) &&
											((clone.Annotations[index] as GdtDiameter).PatternTreatment == GdtDimensionTolerance.GdtPatternTreatmentType.SixteenSeventyTreatment))
										{
											GdtDiameter diam = (clone.Annotations[index] as GdtDiameter);

											// Add the diameter measurements to the library
											foreach (GdtAppliedFeature subfeat in pattern.GetSubFeatures())
											{
												GdtDistanceBetween distbet = new GdtDistanceBetween();
												distbet.Name = "DiamReplacement";
												distbet.OriginFeature = center;
												distbet.Feature = subfeat.Feature;
												distbet.Type = diam.Type;
												// Diameter limits are halved to radial values; for
												// example, limits of 50.2 and 49.8 become 25.1 and
												// 24.9 for each center-to-instance distance.
												distbet.UpperLimit = diam.UpperLimit/2.0;
												distbet.LowerLimit = diam.LowerLimit/2.0;
												distbet.PlusTolerance = diam.PlusTolerance/2.0;
												distbet.MinusTolerance = diam.MinusTolerance/2.0;
												distbet.LimitsAndFitsCode = diam.LimitsAndFitsCode;
												distbet.BlockToleranceDecimalPlaces = diam.BlockToleranceDecimalPlaces;
												distbet.BlockTolerances = diam.BlockTolerances;
												distbet.Dimension = GdtDistanceBetween.GdtDistanceDimension.Linear;
												distbet.NormalTo = true;
												distbet.Nominal = diam.Nominal;
												distbet.IsSuppressed = diam.IsSuppressed;
												CentroidPoint centroid = new CentroidPoint();
												GeoPoint subfeatPt = centroid.GetNomPoint(subfeat.Feature);
												GeoUnitVector span = new GeoUnitVector(subfeatPt.X - circle.X, subfeatPt.Y - circle.Y, subfeatPt.Z - circle.Z);
												distbet.Direction = GdtDistanceBetween.GdtDistanceBetweenDirection.Specify;
												// normal × span × normal keeps only the part of the
												// center-to-instance vector that lies at right
												// angles to the pattern axis, so each distance is
												// measured radially in the pattern's plane.
												distbet.SetDirectionVector(normal.Cross(span).Cross(normal));
												deleteAnnotations.Add(distbet);
												diaOrRadAnnotations.Add(part.Annotations[clone.Annotations.IndexOf(diam)]);
											}

											// remove the diameter from the clone.  We've added it to the library
											diam.Feature = null;
											addToLibrary.Add(diam);
										}										
										else if ((clone.Annotations[index] is GdtRadius) &&
											((clone.Annotations[index] as GdtRadius).PatternTreatment == GdtDimensionTolerance.GdtPatternTreatmentType.SixteenSeventyTreatment))
										{
											GdtRadius rad = (clone.Annotations[index] as GdtRadius);

											// Add the radius measurements to the library
											foreach (GdtAppliedFeature subfeat in pattern.GetSubFeatures())
											{
												GdtDistanceBetween distbet = new GdtDistanceBetween();
												distbet.OriginFeature = center;
												distbet.Feature = subfeat.Feature;
												distbet.Name = "RadReplacement";
												distbet.Type = rad.Type;
												// Unlike the diameter case, radius limits and
												// tolerances are copied unchanged.
												distbet.UpperLimit = rad.UpperLimit;
												distbet.LowerLimit = rad.LowerLimit;
												distbet.PlusTolerance = rad.PlusTolerance;
												distbet.MinusTolerance = rad.MinusTolerance;
												distbet.LimitsAndFitsCode = rad.LimitsAndFitsCode;
												distbet.BlockToleranceDecimalPlaces = rad.BlockToleranceDecimalPlaces;
												distbet.BlockTolerances = rad.BlockTolerances;
												distbet.Dimension = GdtDistanceBetween.GdtDistanceDimension.Linear;
												distbet.NormalTo = true;
												distbet.Nominal = rad.Nominal;
												distbet.IsSuppressed = rad.IsSuppressed;
												CentroidPoint centroid = new CentroidPoint();
												GeoPoint subfeatPt = centroid.GetNomPoint(subfeat.Feature);
												GeoUnitVector span = new GeoUnitVector(subfeatPt.X - circle.X, subfeatPt.Y - circle.Y, subfeatPt.Z - circle.Z);
												distbet.Direction = GdtDistanceBetween.GdtDistanceBetweenDirection.Specify;
												distbet.SetDirectionVector(normal.Cross(span).Cross(normal));
												deleteAnnotations.Add(distbet);
												diaOrRadAnnotations.Add(part.Annotations[clone.Annotations.IndexOf(rad)]);
											}

											// remove the Radius from the clone.  We've added it to the library
											rad.Feature = null;
											addToLibrary.Add(rad);
										}
										else if (clone.Annotations[index] is GdtPatternAngleBetween)
										{
											GdtPatternAngleBetween patAngBetw = (clone.Annotations[index] as GdtPatternAngleBetween);
											patAngBetw.Feature = null;
											// A pattern angle is detached and removed, with no
											// replacement.
											addToLibrary.Add(patAngBetw);
										}
										else
										{
											// We do need to replicate this for all the pattern instances
											GdtAnnotation origAnno = clone.Annotations[index];
					
											ICloneable cloner = clone.Annotations[index] as ICloneable;
											if (cloner != null)
											{
												// Any other annotation on the pattern is copied once
												// per pattern instance, each copy on one instance,
												// and the original is then detached and removed.
												foreach (GdtAppliedFeature subfeat in pattern.GetSubFeatures())
												{
													GdtAnnotation repAnno = cloner.Clone() as GdtAnnotation;
													repAnno.Feature = subfeat.Feature;
													deleteAnnotations.Add(repAnno);
													diaOrRadAnnotations.Add(part.Annotations[clone.Annotations.IndexOf(clone.Annotations[index])]);
												}
												addToLibrary.Add(origAnno);
												origAnno.Feature = null;
											}
										}
									}
								}

								// replace the pattern in any features with the new center point
								int findex = toFeatures.IndexOf(pattern);
								toFeatures.RemoveAt(findex);
								toFeatures.Insert(findex, center);

								int featIndex = clone.Features.IndexOf(pattern);
								clone.RemoveFeature(pattern);
								clone.Features.Insert(featIndex, center);
							}
						}
					}
				}
				// Pairs are recorded before the library annotations are removed, so removed
				// annotations still appear in toAnnotations next to their originals.
				for (int index=0; index < clone.Annotations.Count; index++)
				{
					fromAnnotations.Add(part.Annotations[index]);
					toAnnotations.Add(clone.Annotations[index]);
				}
				foreach (GdtAnnotation anno in addToLibrary)
				{
					clone.Annotations.Remove(anno);
				}
				// Replacement annotations are added to the clone and paired with the originals
				// they came from.
				for (int index=0; index < deleteAnnotations.Count; index++)
				{
					clone.Annotations.Add(deleteAnnotations[index]);
					fromAnnotations.Add(diaOrRadAnnotations[index]);
					toAnnotations.Add(deleteAnnotations[index]);
				}
			}
			if (clone != null)
			{
				// Remove any compound features
				for (int index=0; index < toFeatures.Count; index++)
				{
					if (toFeatures[index] is GdtCompoundHole)
					{
						GdtCompoundHole hole = (toFeatures[index] as GdtCompoundHole);

						// A thread-with-relief hole becomes one cylinder built from its cylinder
						// sub-features.
						if (hole.CompoundType() == GdtCompoundHole.GdtCompoundHoleType.ThreadWithRelief)
						{
							GdtCylinder cyl = new GdtCylinder();
							cyl.Name = hole.Name;
							cyl.IsSuppressed = hole.IsSuppressed;
							GdtAppliedFeatureCollection subfeats = hole.GetSubFeatures();
							GdtFeatureCollection cylfeats = new GdtFeatureCollection();
							for (int subindex=0; subindex < subfeats.Count; subindex++)
							{
								if (subfeats[subindex].Feature is GdtCylinder)
								{
									cylfeats.Add(subfeats[subindex].Feature);
								}
							}
							// With no cylinder sub-features, the new cylinder gets no nominal
							// geometry here but still replaces the hole.
							if (cylfeats.Count > 0)
							{
								GdtCylinder first = cylfeats[0] as GdtCylinder;
								GeoCylinder firstNomCyl = first.GetNomCylinder();
								GeoPlane topPlane = first.GetNomTop();
								GeoPlane bottomPlane = first.GetNomBottom();
								GeoLine centerline = new GeoLine();
								centerline.XYZIJK(firstNomCyl.X, firstNomCyl.Y, firstNomCyl.Z, firstNomCyl.I, firstNomCyl.J, firstNomCyl.K);
								GeoPoint bottom = GeoPoint.Intersect(centerline, bottomPlane);
								GeoPoint top = GeoPoint.Intersect(centerline, topPlane);
								cyl.IsInner = first.IsInner;
								cyl.IsThreaded = first.IsThreaded;
								if (bottom != null && 
									top != null)
								{
									// Positions along the axis are measured as dot products with
									// vec, the first cylinder's bottom-to-top vector. If vec is 10
									// long, its bottom is 0 and its top 100. A sub-cylinder with
									// its bottom 5 below gives −50 and supplies the bottom plane;
									// a top 8 along gives 80 and leaves the top unchanged.
									GeoVector vec = new GeoVector(bottom, top);

									double dBotDist = vec.Dot(new GeoVector(bottom, bottom));
									double dTopDist = vec.Dot(new GeoVector(bottom, top));
									for (int subindex=1; subindex < cylfeats.Count; subindex++)
									{
										first = cylfeats[subindex] as GdtCylinder;
										GeoPlane subTop = first.GetNomTop();
										GeoPlane subBottom = first.GetNomBottom();
										GeoPoint subBott = GeoPoint.Intersect(centerline, subBottom);
										GeoPoint subTopp = GeoPoint.Intersect(centerline, subTop);
										if (subBott != null && 
											subTopp != null)
										{
											double dSubBotDist = vec.Dot(new GeoVector(bottom, subBott));
											double dSubTopDist = vec.Dot(new GeoVector(bottom, subTopp));
											if (dSubBotDist < dBotDist)
											{
												dBotDist = dSubBotDist;
												bottomPlane = subBottom;
											}
											if (dSubTopDist > dTopDist)
											{
												dTopDist = dSubTopDist;
												topPlane = subTop;
											}
										}
									}
								}

								// The merged cylinder uses the first cylinder's axis and radius
								// and the outermost planes found; if either intersection failed,
								// the first cylinder's own planes remain.
								cyl.SetNomCylinder(firstNomCyl);
								cyl.SetNomTop(topPlane);
								cyl.SetNomBottom(bottomPlane);

								// Intersect points that used any merged sub-cylinder are pointed
								// at the new cylinder, keeping their actual/nominal flag.
								foreach (GdtFeature feat in cylfeats)
								{
									GdtObjectCollection intersectPts = feat.GetAppliedFeatures();
									for (int index2=0; index2 < intersectPts.Count; index2++)
									{
										GdtIntersectPoint intersect = (intersectPts[index2] as GdtIntersectPoint);
										if (intersect != null)
										{
											GdtAppliedFeature repFeature1 = intersect.GetFeature1();
											if (feat.Equals(repFeature1.Feature))
											{
												repFeature1.SetAppliedFeature(cyl,repFeature1.ActualNominal);
												intersect.SetFeature1(repFeature1);
											}
											GdtAppliedFeature repFeature2 = intersect.GetFeature2();
											if (feat.Equals(repFeature2.Feature))
											{
												repFeature2.SetAppliedFeature(cyl,repFeature2.ActualNominal);
												intersect.SetFeature2(repFeature2);
											}
										}
									}
								}
							}

							// Annotations on the hole are moved to the cylinder, including origin
							// and intra-feature links.
							GdtObjectCollection children = hole.GetAppliedAnnotations();
							for (int index2=0; index2 < children.Count; index2++)
							{
								GdtAnnotation anno = children[index2] as GdtAnnotation;
								if (hole.Equals(anno.Feature))
								{
									anno.Feature = cyl;
								}	
								if (anno is GdtDistanceBetween)
								{
									GdtDistanceBetween distbet = (anno as GdtDistanceBetween);
									if (hole.Equals(distbet.OriginFeature))
									{
										distbet.OriginFeature = cyl;
									}
								}
								else if (anno is GdtAngleBetween)
								{
									GdtAngleBetween anglebet = (anno as GdtAngleBetween);
									if (hole.Equals(anglebet.OriginFeature))
									{
										anglebet.OriginFeature = cyl;
									}
								}
								else if (anno is GdtCompositeDistanceBetween)
								{
									GdtCompositeDistanceBetween compDistBet = (anno as GdtCompositeDistanceBetween);
									if (hole.Equals(compDistBet.OriginFeature))
									{
										compDistBet.OriginFeature = cyl;
									}
									if (hole.Equals(compDistBet.OriginFeatureIntraFeature))
									{
										compDistBet.OriginFeatureIntraFeature = cyl;
									}
								}
							}
							// Features built from the hole as a sub-feature get the cylinder
							// instead.
							children = hole.GetAppliedFeatures();
							for (int index2=0; index2 < children.Count; index2++)
							{
								IGdtSubFeatures intersect = children[index2] as IGdtSubFeatures;
								if (intersect != null)
								{
									GdtAppliedFeatureCollection thread_relief = intersect.GetSubFeatures();
									for (int subindex=0; subindex < thread_relief.Count; subindex++)
									{
										if (hole.Equals(thread_relief[subindex].Feature))
										{
											thread_relief[subindex].SetAppliedFeature(cyl, thread_relief[subindex].ActualNominal);
										}
									}
									intersect.SetSubFeatures(thread_relief);
								}
							}

							// The cylinder takes the hole's slot so it still pairs with the
							// original hole in fromFeatures.
							toFeatures.RemoveAt(index);
							toFeatures.Insert(index, cyl); 

							int featindex = clone.Features.IndexOf(hole);
							clone.RemoveFeature(hole);
							clone.Features.Insert(featindex, cyl);
						}
					}
					// Applies only while the static SW2010Enhancements flag is set.
					if (toFeatures[index] is GdtBestfitPlane &&
						TaCreateActuals.SW2010Enhancements)
					{
						// If no datums are specified then the nominal would
						// be the bestfit.  So lets convert it to a pattern
						GdtBestfitPlane bfp = (toFeatures[index] as GdtBestfitPlane);
						// Conversion is skipped if a datum on the plane has its own annotations,
						// or if the plane is the origin of a distance, angle or composite
						// distance, or the feature of an orientation annotation.
						GdtObjectCollection children = bfp.GetAppliedAnnotations();
						bool convert = true;
						foreach (GdtObject child in children)
						{
							if (child is GdtDatum)
							{
								if ((child as GdtDatum).GetAppliedAnnotations().Count > 0)
								{
									convert = false;
									break;
								}
							}
							else if (child is GdtDistanceBetween)
							{
								GdtDistanceBetween distbet = (child as GdtDistanceBetween);
								if (toFeatures[index].Equals(distbet.OriginFeature))
								{
									convert = false;
									break;
								}
							}
							else if (child is GdtAngleBetween)
							{
								GdtAngleBetween anglebet = (child as GdtAngleBetween);
								if (toFeatures[index].Equals(anglebet.OriginFeature))
								{
									convert = false;
									break;
								}
							}
							else if (child is GdtOrientation)
							{
								GdtOrientation orientation = (child as GdtOrientation);
								if (toFeatures[index].Equals(orientation.Feature))
								{
									convert = false;
									break;
								}
							}
							else if (child is GdtCompositeDistanceBetween)
							{
								GdtCompositeDistanceBetween compdistbet = (child as GdtCompositeDistanceBetween);
								if (toFeatures[index].Equals(compdistbet.OriginFeature))
								{
									convert = false;
									break;
								}
								else if (toFeatures[index].Equals(compdistbet.OriginFeatureIntraFeature))
								{
									convert = false;
									break;
								}

							}
						}
						if (convert)
						{
							// The pattern takes the plane's name, suppression and sub-features,
							// and annotations on the plane are moved to it.
							GdtPattern pattern = new GdtPattern();
							pattern.Name = bfp.Name;
							pattern.IsSuppressed = bfp.IsSuppressed;
							GdtAppliedFeatureCollection subfeats = bfp.GetSubFeatures();
							pattern.SetSubFeatures(subfeats);
							GdtObjectCollection patAnno = bfp.GetAppliedAnnotations();
							for (int index2=0; index2 < patAnno.Count; index2++)
							{
								GdtAnnotation anno = patAnno[index2] as GdtAnnotation;
								if (bfp.Equals(anno.Feature))
								{
									anno.Feature = pattern;
								}
							}

							// Same-slot replacement keeps toFeatures aligned with fromFeatures and
							// keeps the clone's feature order.
							toFeatures.RemoveAt(index);
							toFeatures.Insert(index, pattern);

							int index3 = clone.Features.IndexOf(bfp);
							clone.RemoveFeature(bfp);
							clone.Features.Insert(index3, pattern);
						}
					}
				}
			}

			// Runs after the feature rewrites so the tolerance check sees the final clone
			// features.
			AddPartTolerance(part, clone, fromFeatures, toFeatures, fromAnnotations, toAnnotations);

			return clone;
		}

		/// <summary>
		/// Re-assign the clone measurement settings.
		/// </summary>
		/// <param name="assemblyOriginal"></param>
		/// <param name="assemblyClone"></param>
		/// <param name="measurementOriginal"></param>
		/// <param name="measurementClone"></param>
		/// <returns></returns>
		private int ReAssignMeasurementFeatures(TaAssemblyObjectCollection assemblyOriginal, 
			TaAssemblyObjectCollection assemblyClone, TaMeasurement measurementOriginal, TaMeasurement measurementClone)
		{
			// Counts matches so the search can stop early and so a subassembly's matches add into
			// its parent's total.
			int count = 0;
			// Example: with one orientation feature, expected is 3; once the from, to and
			// orientation features are found, later members are not visited.
			int expected = 2; // from and to features
			if (measurementOriginal.SpecifiedOrientationFeatures != null)
			{
				expected += measurementOriginal.SpecifiedOrientationFeatures.Count;
				// Only the top-level call clears the clone's orientation list, so recursive calls
				// for subassemblies add to it instead of wiping it.
				if (ReferenceEquals(assemblyOriginal, _assemblyObjects))
				{
					measurementClone.SpecifiedOrientationFeatures.Clear();
				}
			}
			for (int index=0; count < expected && index < assemblyOriginal.Count; index++)
			{
				if (assemblyOriginal[index] is TaPart)
				{
					TaPart origPart = (assemblyOriginal[index] as TaPart);
					// Cloned Parts are added in the same order as original
					TaPart clonedPart = (assemblyClone[index] as TaPart);
					// From may not be in the measurement
					if (assemblyOriginal[index].Equals(measurementOriginal.FromPart))
					{
						count++;
						// Cloned Feature (GdtPart added at same index)
						int index2 = origPart.Part.Features.IndexOf(measurementOriginal.FromFeature);
						GdtFeature cloned = clonedPart.Part.Features[index2];
						// The clone's existing from point and vector are kept; only the part and
						// feature are swapped.
						measurementClone.SetFromFeature(assemblyClone[index] as TaPart,cloned,measurementClone.FromPoint,measurementClone.FromPointVector);
					}
					// To may not be in the measurement
					if (assemblyOriginal[index].Equals(measurementOriginal.ToPart))
					{
						count++;
						// Cloned Feature (GdtPart added at same index)
						int index2 = origPart.Part.Features.IndexOf(measurementOriginal.ToFeature);
						GdtFeature cloned = clonedPart.Part.Features[index2];
						measurementClone.SetToFeature(assemblyClone[index] as TaPart,cloned,measurementClone.ToPoint,measurementClone.ToPointVector);
					}
					// Orientation features may not be in the measurement
					if (measurementOriginal.SpecifiedOrientationFeatures != null)
					{
						foreach (GdtFeature ofeat in measurementOriginal.SpecifiedOrientationFeatures)
						{
							if (origPart.Part.Features.Contains(ofeat))
							{
								int index2 = origPart.Part.Features.IndexOf(ofeat);
								GdtFeature cloned = clonedPart.Part.Features[index2];
								measurementClone.SpecifiedOrientationFeatures.Add(cloned);
								count ++;
							}
						}
					}
				}
				else if (assemblyOriginal[index] is TaSubAssembly)
				{
					TaSubAssembly orig = assemblyOriginal[index] as TaSubAssembly;
					TaSubAssembly given = assemblyClone[index] as TaSubAssembly;
					// Recurse with the matching subassemblies and add their matches to this
					// level's count.
					count += ReAssignMeasurementFeatures(orig.SubParts, given.SubParts, 
						measurementOriginal, measurementClone);
				}
			}
			return count;
		}

		/// <summary>
		/// Re-assign GdtFeatures in the assembly method
		/// </summary>
		/// <param name="assemblyOriginal"></param>
		/// <param name="assemblyClone"></param>
		private void ReAssignAssemblyFeatures(TaAssemblyObjectCollection assemblyOriginal, 
			TaAssemblyObjectCollection assemblyClone)
		{
			// For each member with an assembly method, builds a new method whose six feature lists
			// (source and target, each with primary, secondary and tertiary) point at cloned parts
			// and features. FindClones finds each part, and each feature is taken at the same
			// index in the cloned part.
			for (int index=0; index < assemblyOriginal.Count; index++)
			{
				if (assemblyOriginal[index].AssemblyMethod != null)
				{
					TaAssemblyMethod cloneMethod = new TaAssemblyMethod();
					cloneMethod.Source = new TaAssemblyPartFeatures();
					cloneMethod.Target = new TaAssemblyPartFeatures();
					for (int findex=0; findex < assemblyOriginal[index].AssemblyMethod.Source.PrimaryFeatures.Count; findex++)
					{
						TaAssemblyPartFeature feature = new TaAssemblyPartFeature();
						TaPart clonePart = null;
						// FindClones searches only the collections passed at this level and the
						// subassemblies below them.
						FindClones(assemblyOriginal, assemblyClone, assemblyOriginal[index].AssemblyMethod.Source.PrimaryFeatures[findex].Part, ref clonePart);
						feature.Part = clonePart;
						// Index of the original feature in its original part, reused to pick the
						// cloned feature.
						int cindex = assemblyOriginal[index].AssemblyMethod.Source.PrimaryFeatures[findex].Part.Part.Features.IndexOf(assemblyOriginal[index].AssemblyMethod.Source.PrimaryFeatures[findex].Feature);
						feature.Feature = clonePart.Part.Features[cindex];
						feature.FastenerDiameter = assemblyOriginal[index].AssemblyMethod.Source.PrimaryFeatures[findex].FastenerDiameter;
						feature.IsFloating = assemblyOriginal[index].AssemblyMethod.Source.PrimaryFeatures[findex].IsFloating;
						feature.SetTangentMate(assemblyOriginal[index].AssemblyMethod.Source.PrimaryFeatures[findex].IsTangent, 
							assemblyOriginal[index].AssemblyMethod.Source.PrimaryFeatures[findex].TangentPoint,
							assemblyOriginal[index].AssemblyMethod.Source.PrimaryFeatures[findex].TangentVector);
						cloneMethod.Source.PrimaryFeatures.Add(feature);
					}
					for (int findex=0; findex < assemblyOriginal[index].AssemblyMethod.Target.PrimaryFeatures.Count; findex++)
					{
						TaAssemblyPartFeature feature = new TaAssemblyPartFeature();
						TaPart clonePart = null;
						FindClones(assemblyOriginal, assemblyClone, assemblyOriginal[index].AssemblyMethod.Target.PrimaryFeatures[findex].Part, ref clonePart);
						feature.Part = clonePart;
						int cindex = assemblyOriginal[index].AssemblyMethod.Target.PrimaryFeatures[findex].Part.Part.Features.IndexOf(assemblyOriginal[index].AssemblyMethod.Target.PrimaryFeatures[findex].Feature);
						feature.Feature = clonePart.Part.Features[cindex];
						feature.FastenerDiameter = assemblyOriginal[index].AssemblyMethod.Target.PrimaryFeatures[findex].FastenerDiameter;
						feature.IsFloating = assemblyOriginal[index].AssemblyMethod.Target.PrimaryFeatures[findex].IsFloating;
						feature.SetTangentMate(assemblyOriginal[index].AssemblyMethod.Target.PrimaryFeatures[findex].IsTangent, 
							assemblyOriginal[index].AssemblyMethod.Target.PrimaryFeatures[findex].TangentPoint,
							assemblyOriginal[index].AssemblyMethod.Target.PrimaryFeatures[findex].TangentVector);
						cloneMethod.Target.PrimaryFeatures.Add(feature);
					}
					for (int findex=0; findex < assemblyOriginal[index].AssemblyMethod.Source.SecondaryFeatures.Count; findex++)
					{
						TaAssemblyPartFeature feature = new TaAssemblyPartFeature();
						TaPart clonePart = null;
						FindClones(assemblyOriginal, assemblyClone, assemblyOriginal[index].AssemblyMethod.Source.SecondaryFeatures[findex].Part, ref clonePart);
						feature.Part = clonePart;
						int cindex = assemblyOriginal[index].AssemblyMethod.Source.SecondaryFeatures[findex].Part.Part.Features.IndexOf(assemblyOriginal[index].AssemblyMethod.Source.SecondaryFeatures[findex].Feature);
						feature.Feature = clonePart.Part.Features[cindex];
						feature.FastenerDiameter = assemblyOriginal[index].AssemblyMethod.Source.SecondaryFeatures[findex].FastenerDiameter;
						feature.IsFloating = assemblyOriginal[index].AssemblyMethod.Source.SecondaryFeatures[findex].IsFloating;
						feature.SetTangentMate(assemblyOriginal[index].AssemblyMethod.Source.SecondaryFeatures[findex].IsTangent, 
							assemblyOriginal[index].AssemblyMethod.Source.SecondaryFeatures[findex].TangentPoint,
							assemblyOriginal[index].AssemblyMethod.Source.SecondaryFeatures[findex].TangentVector);
						cloneMethod.Source.SecondaryFeatures.Add(feature);
					}
					for (int findex=0; findex < assemblyOriginal[index].AssemblyMethod.Target.SecondaryFeatures.Count; findex++)
					{
						TaAssemblyPartFeature feature = new TaAssemblyPartFeature();
						TaPart clonePart = null;
						FindClones(assemblyOriginal, assemblyClone, assemblyOriginal[index].AssemblyMethod.Target.SecondaryFeatures[findex].Part, ref clonePart);
						feature.Part = clonePart;
						int cindex = assemblyOriginal[index].AssemblyMethod.Target.SecondaryFeatures[findex].Part.Part.Features.IndexOf(assemblyOriginal[index].AssemblyMethod.Target.SecondaryFeatures[findex].Feature);
						feature.Feature = clonePart.Part.Features[cindex];
						feature.FastenerDiameter = assemblyOriginal[index].AssemblyMethod.Target.SecondaryFeatures[findex].FastenerDiameter;
						feature.IsFloating = assemblyOriginal[index].AssemblyMethod.Target.SecondaryFeatures[findex].IsFloating;
						feature.SetTangentMate(assemblyOriginal[index].AssemblyMethod.Target.SecondaryFeatures[findex].IsTangent, 
							assemblyOriginal[index].AssemblyMethod.Target.SecondaryFeatures[findex].TangentPoint,
							assemblyOriginal[index].AssemblyMethod.Target.SecondaryFeatures[findex].TangentVector);
						cloneMethod.Target.SecondaryFeatures.Add(feature);
					}
					for (int findex=0; findex < assemblyOriginal[index].AssemblyMethod.Source.TertiaryFeatures.Count; findex++)
					{
						TaAssemblyPartFeature feature = new TaAssemblyPartFeature();
						TaPart clonePart = null;
						FindClones(assemblyOriginal, assemblyClone, assemblyOriginal[index].AssemblyMethod.Source.TertiaryFeatures[findex].Part, ref clonePart);
						feature.Part = clonePart;
						int cindex = assemblyOriginal[index].AssemblyMethod.Source.TertiaryFeatures[findex].Part.Part.Features.IndexOf(assemblyOriginal[index].AssemblyMethod.Source.TertiaryFeatures[findex].Feature);
						feature.Feature = clonePart.Part.Features[cindex];
						feature.FastenerDiameter = assemblyOriginal[index].AssemblyMethod.Source.TertiaryFeatures[findex].FastenerDiameter;
						feature.IsFloating = assemblyOriginal[index].AssemblyMethod.Source.TertiaryFeatures[findex].IsFloating;
						feature.SetTangentMate(assemblyOriginal[index].AssemblyMethod.Source.TertiaryFeatures[findex].IsTangent, 
							assemblyOriginal[index].AssemblyMethod.Source.TertiaryFeatures[findex].TangentPoint,
							assemblyOriginal[index].AssemblyMethod.Source.TertiaryFeatures[findex].TangentVector);
						cloneMethod.Source.TertiaryFeatures.Add(feature);
					}
					for (int findex=0; findex < assemblyOriginal[index].AssemblyMethod.Target.TertiaryFeatures.Count; findex++)
					{
						TaAssemblyPartFeature feature = new TaAssemblyPartFeature();
						TaPart clonePart = null;
						FindClones(assemblyOriginal, assemblyClone, assemblyOriginal[index].AssemblyMethod.Target.TertiaryFeatures[findex].Part, ref clonePart);
						feature.Part = clonePart;
						int cindex = assemblyOriginal[index].AssemblyMethod.Target.TertiaryFeatures[findex].Part.Part.Features.IndexOf(assemblyOriginal[index].AssemblyMethod.Target.TertiaryFeatures[findex].Feature);
						feature.Feature = clonePart.Part.Features[cindex];
						feature.FastenerDiameter = assemblyOriginal[index].AssemblyMethod.Target.TertiaryFeatures[findex].FastenerDiameter;
						feature.IsFloating = assemblyOriginal[index].AssemblyMethod.Target.TertiaryFeatures[findex].IsFloating;
						feature.SetTangentMate(assemblyOriginal[index].AssemblyMethod.Target.TertiaryFeatures[findex].IsTangent, 
							assemblyOriginal[index].AssemblyMethod.Target.TertiaryFeatures[findex].TangentPoint,
							assemblyOriginal[index].AssemblyMethod.Target.TertiaryFeatures[findex].TangentVector);
						cloneMethod.Target.TertiaryFeatures.Add(feature);
					}
					// The new method is attached before InitializeForUsage runs on it.
					assemblyClone[index].AssemblyMethod = cloneMethod;
					assemblyClone[index].AssemblyMethod.InitializeForUsage();
				}
				// A subassembly's own method is handled above; its children are handled by
				// recursing.
				if (assemblyOriginal[index] is TaSubAssembly)
				{
					TaSubAssembly orig = assemblyOriginal[index] as TaSubAssembly;
					TaSubAssembly given = assemblyClone[index] as TaSubAssembly;
					ReAssignAssemblyFeatures(orig.SubParts, given.SubParts);
				}
			}
		}

		/// <summary>
		/// Find the clone part
		/// </summary>
		/// <param name="assemblyOriginal"></param>
		/// <param name="assemblyClone"></param>
		/// <param name="original"></param>
		/// <param name="clone"></param>
		private void FindClones(TaAssemblyObjectCollection assemblyOriginal, 
			TaAssemblyObjectCollection assemblyClone, TaPart original, ref TaPart clone)
		{
			// Depth-first search by index that stops at the first member equal to original; the
			// match is read from the clone collection at the same position.
			clone = null;
			for (int index=0; clone == null && index < assemblyOriginal.Count; index++)
			{
				if (assemblyOriginal[index] is TaPart)
				{
					if (assemblyOriginal[index].Equals(original))
					{
						clone = assemblyClone[index] as TaPart;
					}
				}
				else if (assemblyOriginal[index] is TaSubAssembly)
				{
					TaSubAssembly orig = assemblyOriginal[index] as TaSubAssembly;
					TaSubAssembly given = assemblyClone[index] as TaSubAssembly;
					FindClones(orig.SubParts, given.SubParts, original, ref clone);
				}
			}
		}

		/// <summary>
		/// Applies the part's transform to every feature's nominal geometry and then to annotation
		/// zone vectors, and clears Transform afterwards so the same transform is not applied
		/// again.
		/// </summary>
		private void TransformFeatureAndTolerances(TaPart part)
		{
			GeoTransform trf = part.Transform;
			if (trf != null)
			{
				int count = part.Part.Features.Count;
				for (int index=0; index < count; index++)
				{
					TransformFeature(trf, part.Part.Features[index]);
				}

				// If any orientation or position annotations need the zone transforms
				count = part.Part.Annotations.Count;
				for (int index=0; index < count; index++)
				{
					TransformAnnotation(trf, part.Part.Annotations[index]);
				}
				part.Transform = null;
			}
		}

		/// <summary>
		/// Each handled annotation kind has its direction vector mapped through the transform.
		/// Orientation, straightness, position, symmetry and profile kinds also clear both Iso
		/// indicator flags. The first type test that matches wins, and annotation kinds not listed
		/// are left unchanged.
		/// </summary>
		private void TransformAnnotation(GeoTransform trf, GdtAnnotation anno)
		{
			// Transform orientation zone
			if (anno is GdtOrientation)
			{
				GdtOrientation orient = anno as GdtOrientation;
				GeoVector vec = orient.GetResolvedPlanarZoneVector();
				vec = vec.Transform(trf);
				orient.SetPlanarZoneVector(vec);
				// Reset these
				orient.IsoIntersectPlaneIndicator = false;
				orient.IsoOrientationPlaneIndicator = false;
				return;
			}
			// Transform orientation zone
			else if (anno is GdtStraightness)
			{
				GdtStraightness orient = anno as GdtStraightness;
				GeoUnitVector vec = orient.GetResolvedPlanarZoneVector();
				vec = vec.Transform(trf);
				orient.SetPlanarZoneVector(vec);
				// Reset these
				orient.IsoIntersectPlaneIndicator = false;
				orient.IsoOrientationPlaneIndicator = false;
				return;
			}
			// Transform flatness zone vector
			else if (anno is GdtFlatness)
			{
				GdtFlatness flat = anno as GdtFlatness;
				GeoUnitVector vec = flat.GetPerUnitAreaLengthDirection();
				vec = vec.Transform(trf);
				flat.SetPerUnitAreaLengthDirection(vec);
				return;
			}
			// Transform circularity zone vector
			else if (anno is GdtCircularity)
			{
				GdtCircularity flat = anno as GdtCircularity;
				GeoUnitVector vec = flat.GetSphereDirectionVector();
				vec = vec.Transform(trf);
				flat.SetSphereDirectionVector(vec);
				return;
			}
			// Transform position zone
			else if (anno is GdtPosition)
			{
				GdtPosition position = anno as GdtPosition;
				GeoVector vec = position.GetResolvedPlanarZoneVector();
				vec = vec.Transform(trf);
				position.SetPlanarZoneVector(vec);
				// Reset these
				position.IsoIntersectPlaneIndicator = false;
				position.IsoOrientationPlaneIndicator = false;
				return;
			}
			// Transform position zone
			else if (anno is GdtCompositePosition)
			{
				GdtCompositePosition position = anno as GdtCompositePosition;
				GeoVector vec = position.GetResolvedPlanarZoneVector();
				vec = vec.Transform(trf);
				position.SetPlanarZoneVector(vec);
				// Reset these
				position.IsoIntersectPlaneIndicator = false;
				position.IsoOrientationPlaneIndicator = false;
				return;
			}
			// Transform position zone
			else if (anno is GdtSymmetry)
			{
				GdtSymmetry position = anno as GdtSymmetry;
				GeoUnitVector vec = position.GetResolvedPlanarZoneVector();
				vec = vec.Transform(trf);
				position.SetZoneDirection(vec);
				// Reset these
				position.IsoIntersectPlaneIndicator = false;
				position.IsoOrientationPlaneIndicator = false;
				return;
			}
			// Transform position zone
			else if (anno is GdtLineProfile)
			{
				GdtLineProfile position = anno as GdtLineProfile;
				bool isAxisSpecified = false;
				// isAxisSpecified is set by the call; when true the profile becomes cross-section
				// defined and its axis point is transformed along with the direction.
				GeoLine line = position.GetResolvedZoneVector(ref isAxisSpecified);
				GeoUnitVector uvec = new GeoUnitVector(line.I, line.J, line.K).Transform(trf);
				position.SetPlanarZoneVector(uvec);
				if(isAxisSpecified)
				{
					position.CrossSectionTechnique = GdtLineProfile.GdtLineProfileCrossSectionTech.CrossSectionDefined;
					position.SetAxisPoint((new GeoPoint(line.X,line.Y,line.Z)).Transform(trf));
				}

				// Reset these
				position.IsoIntersectPlaneIndicator = false;
				position.IsoOrientationPlaneIndicator = false;
				return;
			}
			// Transform position zone
			else if (anno is GdtCompositeLineProfile)
			{
				GdtCompositeLineProfile position = anno as GdtCompositeLineProfile;
				bool isAxisSpecified = false;
				GeoLine line = position.GetResolvedZoneVector(ref isAxisSpecified);
				GeoUnitVector uvec = new GeoUnitVector(line.I, line.J, line.K).Transform(trf);
				position.SetPlanarZoneVector(uvec);
				if(isAxisSpecified)
				{
					position.CrossSectionTechnique = GdtLineProfile.GdtLineProfileCrossSectionTech.CrossSectionDefined;
					position.SetAxisPoint((new GeoPoint(line.X,line.Y,line.Z)).Transform(trf));
				}
				// Reset these
				position.IsoIntersectPlaneIndicator = false;
				position.IsoOrientationPlaneIndicator = false;
				return;
			}
			else if (anno is GdtDistanceBetween)
			{
				GdtDistanceBetween distbet = anno as GdtDistanceBetween;
				GeoUnitVector vec = distbet.GetDirectionVector();
				vec = vec.Transform(trf);
				distbet.SetDirectionVector(vec);
				return;
			}
			else if (anno is GdtAngleBetween)
			{
				GdtAngleBetween anglebet = anno as GdtAngleBetween;
				GeoUnitVector vec = anglebet.GetDirectionVector();
				vec = vec.Transform(trf);
				anglebet.SetDirectionVector(vec);
				return;
			}
		}

		/// <summary>
		/// Transforms the nominal geometry of one feature. Derived kinds are tested inside their
		/// base-kind branch so that their extra top, bottom, normal, longitude or origin data is
		/// transformed too. Comparison points are handled separately at the end for any feature
		/// that has them.
		/// </summary>
		internal static void TransformFeature(GeoTransform trf, GdtFeature feat)
		{
			if (feat is GdtSimpleCone)
			{
				GdtSimpleCone cone = feat as GdtSimpleCone;

				GeoCone gcone = cone.GetNomCone();
				gcone = gcone.Transform(trf);
				cone.SetNomCone(gcone);

				if (feat is GdtBestfitCone)
				{
					GdtBestfitCone bestfitcone = feat as GdtBestfitCone;
					GeoPlane plane = bestfitcone.GetNomBottom();
					plane = plane.Transform(trf);
					bestfitcone.SetNomBottom(plane);
					plane = bestfitcone.GetNomTop();
					plane = plane.Transform(trf);
					bestfitcone.SetNomTop(plane);
				}
				else if (feat is GdtCone)
				{
					GdtCone conefeat = feat as GdtCone;
					GeoPlane plane = conefeat.GetNomBottom();
					plane = plane.Transform(trf);
					conefeat.SetNomBottom(plane);
					plane = conefeat.GetNomTop();
					plane = plane.Transform(trf);
					conefeat.SetNomTop(plane);

				}
			}
			else if (feat is GdtSimpleCylinder)
			{
				GdtSimpleCylinder cylinder = feat as GdtSimpleCylinder;

				GeoCylinder gcone = cylinder.GetNomCylinder();
				gcone = gcone.Transform(trf);
				cylinder.SetNomCylinder(gcone);

				if (feat is GdtBestfitCylinder)
				{
					GdtBestfitCylinder bestfitcylinder = feat as GdtBestfitCylinder;
					GeoPlane plane = bestfitcylinder.GetNomBottom();
					plane = plane.Transform(trf);
					bestfitcylinder.SetNomBottom(plane);
					plane = bestfitcylinder.GetNomTop();
					plane = plane.Transform(trf);
					bestfitcylinder.SetNomTop(plane);
				}
				else if (feat is GdtCylinder)
				{
					GdtCylinder cyl = feat as GdtCylinder;
					GeoPlane plane = cyl.GetNomBottom();
					plane = plane.Transform(trf);
					cyl.SetNomBottom(plane);
					plane = cyl.GetNomTop();
					plane = plane.Transform(trf);
					cyl.SetNomTop(plane);

				}
			}
			else if (feat is GdtSimpleCircle)
			{
				GdtSimpleCircle circle = feat as GdtSimpleCircle;
				GeoCircle geocircle = circle.GetNomCircle();
				geocircle = geocircle.Transform(trf);
				circle.SetNomCircle(geocircle);
			}
			else if (feat is GdtSimpleClosedSlot)
			{
				GdtSimpleClosedSlot closedSlot = feat as GdtSimpleClosedSlot;
				GeoClosedSlot geoclosedslot = closedSlot.GetNomClosedSlot();
				geoclosedslot = geoclosedslot.Transform(trf);
				closedSlot.SetNomClosedSlot(geoclosedslot);

				if (feat is GdtClosedSlot3D)
				{
					GdtClosedSlot3D closedslot3d = feat as GdtClosedSlot3D;
					GeoPlane plane = closedslot3d.GetNomBottom();
					plane = plane.Transform(trf);
					closedslot3d.SetNomBottom(plane);
					plane = closedslot3d.GetNomTop();
					plane = plane.Transform(trf);
					closedslot3d.SetNomTop(plane);
				}
				else if (feat is GdtCompoundClosedSlot3D)
				{
					GdtCompoundClosedSlot3D closedslot3d = feat as GdtCompoundClosedSlot3D;
					GeoPlane plane = closedslot3d.GetNomBottom();
					plane = plane.Transform(trf);
					closedslot3d.SetNomBottom(plane);
					plane = closedslot3d.GetNomTop();
					plane = plane.Transform(trf);
					closedslot3d.SetNomTop(plane);
				}
			}
			else if (feat is GdtSimpleEllipse)
			{
				GdtSimpleEllipse ellipse = feat as GdtSimpleEllipse;
				GeoEllipse geoellipse = ellipse.GetNomEllipse();
				geoellipse = geoellipse.Transform(trf);
				ellipse.SetNomEllipse(geoellipse);
			}
			else if (feat is GdtSimplePoint)
			{
				GdtSimplePoint point = feat as GdtSimplePoint;
				GeoPoint geopoint = point.GetNomPoint();
				// A point's position and normal are both transformed.
				GeoUnitVector normal = point.GetNomVector();
				geopoint = geopoint.Transform(trf);
				normal = normal.Transform(trf);
				point.SetNomPoint(geopoint);
				point.SetNomVector(normal);
			}
			else if (feat is GdtSimpleSphere)
			{
				GdtSimpleSphere sphere = feat as GdtSimpleSphere;
				GeoSphere geosphere = sphere.GetNomSphere();
				geosphere = geosphere.Transform(trf);
				sphere.SetNomSphere(geosphere);
			}
			else if (feat is GdtSimpleLine)
			{
				GdtSimpleLine line = feat as GdtSimpleLine;
				GeoLine geoline = line.GetNomLine();
				geoline = geoline.Transform(trf);
				line.SetNomLine(geoline);

				if (feat is GdtBestfitLine)
				{
					GdtBestfitLine bestfit = feat as GdtBestfitLine;
					GeoUnitVector vec = bestfit.GetNomNormal();
					vec = vec.Transform(trf);
					bestfit.SetNomNormal(vec);
					GeoPoint pt = bestfit.GetNomOrigin();
					pt = pt.Transform(trf);
					bestfit.SetNomOrigin(pt);
				}
				else if (feat is GdtLine)
				{
					GdtLine bestfit = feat as GdtLine;
					GeoUnitVector vec = bestfit.GetNomNormal();
					vec = vec.Transform(trf);
					bestfit.SetNomNormal(vec);
					GeoPoint pt = bestfit.GetNomOrigin();
					pt = pt.Transform(trf);
					bestfit.SetNomOrigin(pt);

				}
			}
			else if (feat is GdtSimplePlane)
			{
				GdtSimplePlane plane = feat as GdtSimplePlane;
				GeoPlane geoplane = plane.GetNomPlane();
				geoplane = geoplane.Transform(trf);
				plane.SetNomPlane(geoplane);

				// Boundary points are changed in place and then written back through
				// SetBoundaryPoints.
				GeoPointCollection bndPts = plane.GetBoundaryPoints();
				foreach (GeoPoint bndPt in bndPts)
				{
					GeoPoint bpt = bndPt.Transform(trf);
					bndPt.XYZ(bpt.X, bpt.Y, bpt.Z);
				}
				plane.SetBoundaryPoints(bndPts, false);

				if (feat is GdtBestfitPlane)
				{
					GdtBestfitPlane bestfit = feat as GdtBestfitPlane;
					GeoUnitVector vec = bestfit.GetNomLongitude();
					vec = vec.Transform(trf);
					bestfit.SetNomLongitude(vec);
					GeoPoint pt = bestfit.GetNomOrigin();
					pt = pt.Transform(trf);
					bestfit.SetNomOrigin(pt);
				}
				else if (feat is GdtPlane)
				{
					GdtPlane bestfit = feat as GdtPlane;
					GeoUnitVector vec = bestfit.GetNomLongitude();
					vec = vec.Transform(trf);
					bestfit.SetNomLongitude(vec);
					GeoPoint pt = bestfit.GetNomOrigin();
					pt = pt.Transform(trf);
					bestfit.SetNomOrigin(pt);
				}
			}
			else if (feat is GdtOpenSlot)
			{
				GdtOpenSlot plane = feat as GdtOpenSlot;
				GeoOpenSlot geoopenslot = plane.GetNomOpenSlot();
				geoopenslot = geoopenslot.Transform(trf);
				plane.SetNomOpenSlot(geoopenslot);
				GeoUnitVector vec = plane.GetNomLongitude();
				vec = vec.Transform(trf);
				plane.SetNomLongitude(vec);
				GeoPoint pt = plane.GetNomOrigin();
				pt = pt.Transform(trf);
				plane.SetNomOrigin(pt);
			}
			else if (feat is GdtCompoundWidth)
			{
				GdtCompoundWidth width = feat as GdtCompoundWidth;
				GeoOpenSlot geoopenslot = width.GetNomCompoundWidth();
				geoopenslot = geoopenslot.Transform(trf);
				width.SetNomCompoundWidth(geoopenslot);
				GeoUnitVector vec = width.GetNomLongitude();
				vec = vec.Transform(trf);
				width.SetNomLongitude(vec);
				GeoPoint pt = width.GetNomOrigin();
				pt = pt.Transform(trf);
				width.SetNomOrigin(pt);
			}
			else if (feat is GdtCompoundWedge)
			{
				GdtCompoundWedge plane = feat as GdtCompoundWedge;
				GeoWedge geowedge = plane.GetNomCompoundWedge();
				geowedge = geowedge.Transform(trf);
				plane.SetNomCompoundWedge(geowedge);
				GeoPoint pt = plane.GetNomOrigin();
				pt = pt.Transform(trf);
				plane.SetNomOrigin(pt);
			}
			else if (feat is GdtSimpleNotch)
			{
				GdtSimpleNotch notch = feat as GdtSimpleNotch;
				GeoNotch geonotch = notch.GetNomNotch();
				geonotch = geonotch.Transform(trf);
				notch.SetNomNotch(geonotch);

				if (feat is GdtNotch)
				{
					GdtNotch cyl = feat as GdtNotch;
					GeoPlane plane = cyl.GetNomBottom();
					plane = plane.Transform(trf);
					cyl.SetNomBottom(plane);
				}
				else if (feat is GdtCompoundNotch)
				{
					GdtCompoundNotch cyl = feat as GdtCompoundNotch;
					GeoPlane plane = cyl.GetNomBottom();
					plane = plane.Transform(trf);
					cyl.SetNomBottom(plane);
				}
			}
			// This check is separate from the chain above, so a feature of any handled kind also
			// has its comparison points and normals transformed.
			if (feat is IMeasurePoints)
			{
				IMeasurePoints gdtmeas = feat as IMeasurePoints;
				CompPtCollection list = gdtmeas.GetCompPts();
				for (int index = 0; index < list.Count; index++)
				{
					GeoPoint pt = list[index].GetNomPoint().Transform(trf);
					GeoUnitVector normal = list[index].GetNomNormal().Transform(trf);
					list[index].SetNomPoint(pt);
					list[index].SetNomNormal(normal);
				}
				gdtmeas.SetCompPts(list);
			}
		}

		/// <summary>
		/// Determines all the assembly methods for the supplied feature.
		/// </summary>
		/// <param name="feature"></param>
		///<param name="methods"></param>
		internal void AssemblyMethodsForFeature(GdtFeature feature, List<TaAssemblyMethod> methods)
		{
			if (_assemblyObjects != null)
			{
				// Each member adds the methods that use feature to the caller's list; the list is
				// not cleared here.
				for (int index=0; index < _assemblyObjects.Count; index++)
				{
					_assemblyObjects[index].AssemblyMethodsForFeature(feature,methods);
				}
			}
		}

		/// <summary>
		/// Determines if any assembly object contains a feature of the supplied type.
		/// </summary>
		/// <param name="feature"></param>
		/// <returns></returns>
		internal bool ContainsFeatureType(Type feature)
		{
			bool bContains = false;
			if (_assemblyObjects != null)
			{
				// Stops at the first member that reports the type.
				for (int index=0; !bContains && index < _assemblyObjects.Count; index++)
				{
					bContains = _assemblyObjects[index].ContainsFeatureType(feature);
				}
			}
			return bContains;
		}
		
		/// <summary>
		/// Turns a part tolerance into a tolerance on a new pattern feature. The pattern is made of
		/// the clone's features that the single-part verification finds with no X, Y or Z control.
		/// The tolerance and the pattern are added to the clone and to the pair lists.
		/// </summary>
		private void AddPartTolerance(GdtPart fromPart, GdtPart toPart, GdtFeatureCollection fromFeatures, 
			GdtFeatureCollection toFeatures, GdtAnnotationCollection fromAnnotations, GdtAnnotationCollection toAnnotations)
		{
			if (toPart.PartTolerance != null &&
				!toPart.PartTolerance.IsSuppressed)
			{
				// A tolerance already on a pattern is left alone.
				bool isExportedPartTolerance = (toPart.PartTolerance.Feature != null) && (toPart.PartTolerance.Feature is GdtPattern);
				if (!isExportedPartTolerance)
				{
					// Suppressed during verification; it is turned back on only if a pattern is
					// built, so a failed check or fully controlled features leave it suppressed.
					toPart.PartTolerance.IsSuppressed = true;
					GdtSinglePartToleranceVerification verify = new GdtSinglePartToleranceVerification();
					verify.Part = toPart;
					if (verify.Verify())
					{
						GdtVerifiedFeatureCollection sortedFeatures = verify.SortedFeatures;

						// Build our pattern with just the features not controlled
						GdtAppliedFeatureCollection clonedPatternSubFeats = new GdtAppliedFeatureCollection();

						foreach (GdtVerifiedFeature verifiedfeat in sortedFeatures)
						{
							// Only features with no control in any axis join the pattern, each
							// marked Actual.
							if ((verifiedfeat.XControls.Count==0) &&
								(verifiedfeat.YControls.Count==0) &&
								(verifiedfeat.ZControls.Count==0) )
							{
								GdtAppliedFeature tobeAddedFeat = new GdtAppliedFeature();
								tobeAddedFeat.SetAppliedFeature(verifiedfeat.Feature, GdtActualNominal.Actual);
								clonedPatternSubFeats.Add(tobeAddedFeat);
							}
						}
						if (clonedPatternSubFeats.Count > 0) // we have features not controlled
						{	
							GdtPattern tolfeature = new GdtPattern();
							tolfeature.SetSubFeatures(clonedPatternSubFeats);
							// Copy the material condition attribute and add tolerance to library
							tolfeature.UserAttribute = toPart.PartTolerance.Tag != null &&
								toPart.PartTolerance.Tag.GetType() == typeof(int) ? (int)toPart.PartTolerance.Tag : 0;
							tolfeature.Name = "PartPatternFeature";
							toPart.Features.Add(tolfeature);
							toPart.PartTolerance.Feature = tolfeature;
							toPart.PartTolerance.IsSuppressed = false;
							toPart.Annotations.Add(toPart.PartTolerance);

							toFeatures.Add(tolfeature);
							toAnnotations.Add(toPart.PartTolerance);

							// Add fromfeatures/annotations so a table can be created
							fromFeatures.Add(tolfeature);
							fromAnnotations.Add(fromPart.PartTolerance);
						}
					}
				}
			}
		}
		#endregion
	}
	#endregion
}
