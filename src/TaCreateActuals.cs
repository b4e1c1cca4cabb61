using System;
using System.Runtime.InteropServices;
using PrizMetrik.GdtAnalysis;
using PrizMetrik.GdtAnalysisSupport;
using PrizMetrik.Geometry;

namespace SolidWorks.ToleranceAnalysisMinMax
{
	/// <summary>
	/// Deals with the minimum and maximum manipulations of an assembly to
	/// determine the min and max actual/real values for the measurements.
	/// </summary>
	[Guid("58E9F721-F22E-40DE-8AD0-87E423738834")]
	public partial class TaCreateActuals
	{
		/// <summary>
		/// Static, so the setting applies to every instance in the process.
		/// </summary>
		public static bool ManipulateConstructSubFeatures = false;

		/// <summary>
		/// Static and shared by all instances.
		/// </summary>
		internal static bool SW2010Enhancements = false;
		/// <summary>
		/// Cosine of 10 degrees.
		/// </summary>
		private const double cos10 = 0.984807753012208;

		//=================================================================================
		/// <summary>
		/// The computational engine the actuals are created from.
		/// </summary>
		//=================================================================================
		private TaComputation _computation = null;

		//=================================================================================
		/// <summary>
		/// Creates an actuals engine out of the coputational engine - 
		/// Actuals just follow the part tolerance zones, and if a part has no tolerance
		/// it is just reduced to a point, other wise it is allowed to move to the limits.
		/// </summary>
		//=================================================================================
		public TaCreateActuals(TaComputation compEngine)
		{
			_computation = compEngine;
		}

		/// <summary>
		/// Creates the nominal features of the assembly and, unless only actuals are
		/// wanted, manipulates the assembly along the measurement.
		/// </summary>
		public void Create(TaComputeType type, TaAssembly assembly,
			TaMeasurement measurement, TaToleranceAnalysisResult result,
			PrizMetrik.GdtAnalysisSupport.GdtFeatureCollection fromChainFeatures,
			PrizMetrik.Geometry.GeoUnitVector floatDir)
		{
			// With a null assembly or measurement nothing is created and no results are written.
			if (assembly != null && measurement != null)
			{
				this._assembly = assembly;
				// loop through each assi thing
				for (int lc=0; lc<assembly.AssemblyParts.Count; lc++) 
				{
					// Nominal features are created for every top-level part whatever the compute
					// type.
					CreateNominalFeatureForAssemblyObject(assembly.AssemblyParts[lc]);
				}
				// Nominal stops after the nominal features. Every other type also manipulates the
				// assembly.
				if (type != TaComputeType.Nominal) 
				{
					ManipulateAssemblyWithRawMeasurement(type, assembly, measurement, result, 
						fromChainFeatures, floatDir);
				}
			}
		}
		//=================================================================================
		/// <summary>
		/// Creates tolerrance chains for the assembly.
		/// </summary>
		//=================================================================================
		internal void ToleranceChains(TaAssembly assembly, TaMeasurement measurement,
			TaPartToleranceChainsCollection chains)
		{
			// Emptying the lists forces the first FindFromTos call to rebuild them for the array
			// ordered below. _done is recreated there.
			_froms = new GdtFeatureCollectionCollection();
			_tos = new GdtFeatureCollectionCollection();
			_done = null;
			TaPart fromPart = null, toPart = null;
			TaMeasurement measure = null;
			// finds the from part to part, and the measurement (maybe inversed)
			SetMeasurement(assembly, measurement, ref measure, ref fromPart, ref toPart);

			TaAssemblyObjectCollection taArray = new TaAssemblyObjectCollection();
			MakeAssemblyArray(taArray, assembly.AssemblyParts);
			// order the assembly so each level is represented twice
			taArray = OrderAssembly(taArray, fromPart, toPart); 
			// Only parts get chains. Sub-assemblies still take up indices, so lc lines up with the
			// entries in _froms and _tos.
			for (int lc=0; lc<taArray.Count; lc++)
			{
				if ((taArray[lc] as TaPart) != null)
				{
					GdtFeatureCollection toPoints = new GdtFeatureCollection();
					GdtFeatureCollection fromPoints = new GdtFeatureCollection();
					FindFromTos(taArray, lc, fromPart, toPart, measure,
						toPoints, fromPoints);
					TaPartToleranceChains tCh = new TaPartToleranceChains();
					tCh.Part = taArray[lc] as TaPart;
					for (int lg=0; lg<fromPoints.Count; lg++)
					{
						// bah, have to find the feature in the part that fits the from
						GdtFeatureCollection coll = FindFeatureChain(taArray[lc] as TaPart, fromPoints[lg]);
						tCh.FromChains.Add(coll);
					}
					for (int lg=0; lg<toPoints.Count; lg++)
					{
						GdtFeatureCollection coll = FindFeatureChain(taArray[lc] as TaPart, toPoints[lg]);
						tCh.ToChains.Add(coll);
					}
					chains.Add(tCh);
				}
			} // for each thing in assembly
		}
		//=================================================================================
		/// <summary>
		/// Finds the part measurement and to and from parts
		/// </summary>
		//=================================================================================
		private void SetMeasurement(TaAssembly assembly, TaMeasurement measurement,
			ref TaMeasurement measure, ref TaPart fromPart, ref TaPart toPart)
		{
			if (assembly != null && measurement != null)
			{
				int indFrom = TaToleranceAnalysis.FindFeatureComponent(measurement.FromFeature, assembly);
				int indTo = TaToleranceAnalysis.FindFeatureComponent(measurement.ToFeature, assembly);
				
				// The from/to setters below are called on the clone, not on measurement. After the
				// swap, the from side is always the component with the lower or equal index.
				measure = measurement.Clone() as TaMeasurement;
				if (indFrom > indTo) 
				{ // flip it around
					int temp = indTo;
					indTo = indFrom;
					indFrom = temp;
					measure.SetFromFeature(measurement.ToPart, measurement.ToFeature,
						measurement.ToPoint, measurement.ToPointVector);
					measure.SetToFeature(measurement.FromPart, measurement.FromFeature,
						measurement.FromPoint, measurement.FromPointVector);
					// Negating the direction keeps it pointing from the new from feature toward
					// the new to feature once the two are swapped.
					measure.Direction.IJK(measure.Direction.I * - 1,
						measure.Direction.J * -1, measure.Direction.K * -1);
				}
				fromPart = FindExpandedFeatureComponent(measure.FromFeature, 
					assembly.AssemblyParts[indFrom]);
				toPart = FindExpandedFeatureComponent(measure.ToFeature,
					assembly.AssemblyParts[indTo]);
			}
		}
		//=================================================================================
		/// <summary>
		/// Manipulates the direction of the measurement to the minimum and maximum position
		/// adjusts all parts along the way.
		/// </summary>
		//=================================================================================
		private void ManipulateAssemblyWithRawMeasurement(TaComputeType type, TaAssembly assembly,
			TaMeasurement measurement, TaToleranceAnalysisResult result,
			PrizMetrik.GdtAnalysisSupport.GdtFeatureCollection fromChainFeatures,
			PrizMetrik.Geometry.GeoUnitVector floatDir)
		{
			TaPart fromPart = null, toPart = null;
			TaMeasurement measure = null;
			SetMeasurement(assembly, measurement, ref measure, ref fromPart, ref toPart);
			ManipulateAssembly(type, assembly, fromPart, toPart, measure, result, fromChainFeatures);
			// floatDir receives the direction of the possibly swapped measurement, so it can be
			// the reverse of measurement.Direction.
			floatDir.IJK(measure.Direction.I,
				measure.Direction.J, measure.Direction.K);
		}
		//=================================================================================
		/// <summary>
		/// Manipulates an assembly, to find min and max of a particular direction
		/// </summary>
		//=================================================================================
		private void ManipulateAssembly(TaComputeType type, TaAssembly assembly, 
			TaPart fromPart, TaPart toPart, TaMeasurement measurement,
			TaToleranceAnalysisResult result, 
			PrizMetrik.GdtAnalysisSupport.GdtFeatureCollection fromChainFeatures)
		{
			//adjust results
			TaAssemblyObjectCollection taArray = new TaAssemblyObjectCollection();
			// creates the assembly as a set of assembly objects
			MakeAssemblyArray(taArray, assembly.AssemblyParts);
			// order the assembly so each level is represented twice
			taArray = OrderAssembly(taArray, fromPart, toPart); 
			// Only Minimum switches to the minimum results. Any other non-nominal type writes to
			// the maximum results.
			TaAssemblyObjectResultCollection aoResults = result.PartResultsMaximum;
			if (type == TaComputeType.Minimum) 
			{
				aoResults = result.PartResultsMinimum;
			}
			_froms = new GdtFeatureCollectionCollection();
			_tos = new GdtFeatureCollectionCollection();
			_done = null;

			for (int lb=0; lb<taArray.Count; lb++) 
			{
				// should only be called when nothing has been run before
				aoResults.Add(new TaAssemblyObjectResult());
				// Indexing by lb assumes aoResults was empty on entry, so result entry lb matches
				// ordered object lb. Sub-assemblies get an entry too but are not manipulated.
				aoResults[lb].AssemblyObject = taArray[lb];
				if (taArray[lb] as TaPart != null)
				{
					GdtFeatureCollection toPoints = new GdtFeatureCollection();
					GdtFeatureCollection fromPoints = new GdtFeatureCollection();
					FindFromTos(taArray, lb, fromPart, toPart, measurement,
						toPoints, fromPoints);
					TaAssemblyFeatureCollection posAssyFeatureCollection = aoResults[lb].AssemblyFeatures; 
					ManipulatePart(type, taArray[lb] as TaPart, toPoints, fromPoints, 
						measurement, posAssyFeatureCollection, fromChainFeatures);
				}
			} // for each part
		}
		//=================================================================================
		/// <summary>
		/// Orders the assembly so each part is referenced twice
		/// </summary>
		//=================================================================================
		private TaAssemblyObjectCollection OrderAssembly(TaAssemblyObjectCollection taArray,
			TaPart fromPart, TaPart toPart)
		{
			TaAssemblyObjectCollection result = new TaAssemblyObjectCollection();
			// Ordering starts from the from part, so its chain of assembly-method targets comes
			// first.
			TaAssemblyObject theObject = fromPart;
			// The loop stops once every object is placed, or at the break when nothing unplaced
			// remains.
			while (result.Count != taArray.Count) 
			{
				// The search runs only when no object is pending. It picks the first object not
				// yet placed.
				for (int lc=0; theObject == null && lc < taArray.Count; lc++)
				{
					if (!result.Contains(taArray[lc])) 
					{
						theObject = taArray[lc];
					}
				}
				// if there is still no good object to work with break
				if (theObject == null) 
				{
					break;
				}
				AddObjectOrderAssembly(theObject, result);
				// Clearing theObject makes the next pass search for another unplaced object
				// instead of re-adding this one.
				theObject = null; // make sure it loops correctly
			}
			return result;
		}
		//=================================================================================
		/// <summary>
		/// for adding an object to the ordered assembly
		/// </summary>
		//=================================================================================
		private void AddObjectOrderAssembly(TaAssemblyObject theObject,TaAssemblyObjectCollection ret)
		{
			// The Contains check keeps each object in the result once, even when several targets
			// lead to it.
			if (!ret.Contains(theObject))
			{
				// Targets are added depth-first, primary, then secondary, then tertiary, before
				// the object itself. So anything an object is placed against comes earlier in the
				// order. Objects without a method or target are added with no dependencies.
				if (theObject.AssemblyMethod != null && theObject.AssemblyMethod.Target != null) 
					// a sub-assembly without an assembly method would be grounded
				{
					TaAssemblyPartFeatureCollection thecol = theObject.AssemblyMethod.Target.PrimaryFeatures;
					for (int lc=0; lc<thecol.Count; lc++) 
					{
						AddObjectOrderAssembly(thecol[lc].Part, ret);
					}
					thecol = theObject.AssemblyMethod.Target.SecondaryFeatures;
					for (int lc = 0; lc < thecol.Count; lc++) 
					{
						AddObjectOrderAssembly(thecol[lc].Part, ret);
					}
					thecol = theObject.AssemblyMethod.Target.TertiaryFeatures;
					for (int lc = 0; lc < thecol.Count; lc++) 
					{
						AddObjectOrderAssembly(thecol[lc].Part, ret);
					}
				}
				ret.Add(theObject);
			}
		}
		//=================================================================================
		/// <summary>
		/// Adds all froms for an assembly.
		/// </summary>
		//=================================================================================
		private void AddFroms(TaAssemblyObjectCollection assembly, int theindex, GdtFeature feature)
		{
			if (feature != null)
			{
				// A feature goes into at most one of _froms or _tos for an object, and whichever
				// call reaches it first decides which. This makes the order of the recursive calls
				// below significant.
				if (!_froms[theindex].Contains(feature) && !_tos[theindex].Contains(feature))
				{
					_froms[theindex].Add(feature);
				}
				TaAssemblyObject thisObj = assembly[theindex];
				// _done makes each object's assembly method expand only once, which also bounds
				// the recursion through target parts. It is set only after the targets have been
				// walked.
				if (thisObj.AssemblyMethod != null && !_done[theindex])
				{
					bool successfullyFoundFromPlane = false;
					CentroidPoint centPoint = new CentroidPoint();
					// The reference point is the nominal point of the computation's from feature,
					// or a default GeoPoint when there is no measurement. The returned flag
					// decides whether tertiary or secondary targets are visited first.
					GdtFeatureCollection spFeats = thisObj.AssemblyMethod.AllSourceFeatures(
						(this._computation.Measurement != null) ?
						(centPoint.GetNomPoint(this._computation.Measurement.FromFeature)) : new GeoPoint(), 
						out successfullyFoundFromPlane);
					for (int lc=0; lc<spFeats.Count; lc++) 
					{
						if (!_froms[theindex].Contains(spFeats[lc]) && !_tos[theindex].Contains(spFeats[lc]))
						{
							// The source features of an object reached from its from side are the
							// ones it mates through, so they land on the opposite list. AddTos
							// mirrors this by putting them into _froms.
							_tos[theindex].Add(spFeats[lc]);
						}
					}
					for (int lc=0; lc < thisObj.AssemblyMethod.Target.PrimaryFeatures.Count; lc++) 
					{
						if (thisObj.AssemblyMethod.Target.PrimaryFeatures[lc].Part != null) 
						{ // this is just an additional check
							int ind = this.FindIndexForComponent(assembly, 
								thisObj.AssemblyMethod.Target.PrimaryFeatures[lc].Part);
							AddFroms(assembly, ind, 
								thisObj.AssemblyMethod.Target.PrimaryFeatures[lc].Feature);
						}
					}
					// Because the first list a feature lands in wins, the feature set visited
					// first keeps its classification. The later set only fills in what is left.
					if (successfullyFoundFromPlane) // twist minise the tertiary and toards the secondary
					{
						for (int lc=0; lc < thisObj.AssemblyMethod.Target.TertiaryFeatures.Count; lc++) 
						{
							if (thisObj.AssemblyMethod.Target.TertiaryFeatures[lc].Part != null) 
							{ // this is just an additional check
								int ind = this.FindIndexForComponent(assembly, 
									thisObj.AssemblyMethod.Target.TertiaryFeatures[lc].Part);
								AddFroms(assembly, ind, 
									thisObj.AssemblyMethod.Target.TertiaryFeatures[lc].Feature);
							}
						}
						for (int lc=0; lc < thisObj.AssemblyMethod.Target.SecondaryFeatures.Count; lc++) 
						{
							if (thisObj.AssemblyMethod.Target.SecondaryFeatures[lc].Part != null) 
							{ // this is just an additional check
								int ind = this.FindIndexForComponent(assembly, 
									thisObj.AssemblyMethod.Target.SecondaryFeatures[lc].Part);
								AddFroms(assembly, ind, 
									thisObj.AssemblyMethod.Target.SecondaryFeatures[lc].Feature);
							}
						}
					}
					else // twist minised the secondary and towards the tertiary
					{
						for (int lc=0; lc < thisObj.AssemblyMethod.Target.SecondaryFeatures.Count; lc++) 
						{
							if (thisObj.AssemblyMethod.Target.SecondaryFeatures[lc].Part != null) 
							{ // this is just an additional check
								int ind = this.FindIndexForComponent(assembly, 
									thisObj.AssemblyMethod.Target.SecondaryFeatures[lc].Part);
								AddFroms(assembly, ind, 
									thisObj.AssemblyMethod.Target.SecondaryFeatures[lc].Feature);
							}
						}
						for (int lc=0; lc < thisObj.AssemblyMethod.Target.TertiaryFeatures.Count; lc++) 
						{
							if (thisObj.AssemblyMethod.Target.TertiaryFeatures[lc].Part != null) 
							{ // this is just an additional check
								int ind = this.FindIndexForComponent(assembly, 
									thisObj.AssemblyMethod.Target.TertiaryFeatures[lc].Part);
								AddFroms(assembly, ind, 
									thisObj.AssemblyMethod.Target.TertiaryFeatures[lc].Feature);
							}
						}
					}
					_done[theindex] = true;
				}
				// basically refills the froms and tos out.
				// So the from and to points are the ones of the two planes used with some constraint
				TaSubAssembly myParent = null; int indd = 0;
				// The parent is the first sub-assembly in the array whose SubParts holds this
				// object. indd is its index, so the parent's own _done flag is shared with its
				// place in the ordered array.
				for (int lc=0; myParent == null && lc<assembly.Count; lc++) 
				{
					if (assembly[lc] as TaSubAssembly != null) 
					{
						TaSubAssembly sa = assembly[lc] as TaSubAssembly;
						if (sa.SubParts.Contains(thisObj)) 
						{
							myParent = sa; indd = lc;
						}
					}
				}
				if (myParent != null && myParent.AssemblyMethod != null && !_done[indd]) 
				{
					// The parent is marked done before recursing so the calls below cannot expand
					// it a second time.
					_done[indd] = true;
					// The parent's source features go to the opposite list, as with an object's
					// own source features. Its target features stay on the same list as the
					// feature that led here.
					for (int lc=0; lc<myParent.AssemblyMethod.Source.PrimaryFeatures.Count; lc++) 
					{
						if (myParent.AssemblyMethod.Source.PrimaryFeatures[lc].Part != null) 
						{ // this is just an additional check
							int ind = FindIndexForComponent(assembly, 
								myParent.AssemblyMethod.Source.PrimaryFeatures[lc].Part);
							AddTos(assembly, ind, 
								myParent.AssemblyMethod.Source.PrimaryFeatures[lc].Feature);
						}
					}
					for (int lc=0; lc<myParent.AssemblyMethod.Source.SecondaryFeatures.Count; lc++) 
					{
						if (myParent.AssemblyMethod.Source.SecondaryFeatures[lc].Part != null) 
						{ // this is just an additional check
							int ind = FindIndexForComponent(assembly, 
								myParent.AssemblyMethod.Source.SecondaryFeatures[lc].Part);
							AddTos(assembly, ind, 
								myParent.AssemblyMethod.Source.SecondaryFeatures[lc].Feature);
						}
					}
					for (int lc=0; lc<myParent.AssemblyMethod.Source.TertiaryFeatures.Count; lc++) 
					{
						if (myParent.AssemblyMethod.Source.TertiaryFeatures[lc].Part != null) 
						{ // this is just an additional check
							int ind = FindIndexForComponent(assembly, 
								myParent.AssemblyMethod.Source.TertiaryFeatures[lc].Part);
							AddTos(assembly, ind, 
								myParent.AssemblyMethod.Source.TertiaryFeatures[lc].Feature);
						}
					}
					

					for (int lc=0; lc<myParent.AssemblyMethod.Target.PrimaryFeatures.Count; lc++) 
					{ // go to other side scan and find
						if (myParent.AssemblyMethod.Target.PrimaryFeatures[lc].Part != null) 
						{ // this is just an additional check
							int ind = this.FindIndexForComponent(assembly, 
								myParent.AssemblyMethod.Target.PrimaryFeatures[lc].Part);
							AddFroms(assembly, ind, 
								myParent.AssemblyMethod.Target.PrimaryFeatures[lc].Feature);
						}
					}
					for (int lc=0; lc<myParent.AssemblyMethod.Target.SecondaryFeatures.Count; lc++) 
					{
						if (myParent.AssemblyMethod.Target.SecondaryFeatures[lc].Part != null) 
						{ // this is just an additional check
							int ind = FindIndexForComponent(assembly, 
								myParent.AssemblyMethod.Target.SecondaryFeatures[lc].Part);
							AddFroms(assembly, ind, 
								myParent.AssemblyMethod.Target.SecondaryFeatures[lc].Feature);
						}
					}
					for (int lc=0; lc<myParent.AssemblyMethod.Target.TertiaryFeatures.Count; lc++) 
					{
						if (myParent.AssemblyMethod.Target.TertiaryFeatures[lc].Part != null) 
						{ // this is just an additional check
							int ind = FindIndexForComponent(assembly, 
								myParent.AssemblyMethod.Target.TertiaryFeatures[lc].Part);
							AddFroms(assembly, ind, 
								myParent.AssemblyMethod.Target.TertiaryFeatures[lc].Feature);
						}
					}
				}
			}
		} // adding a froms
		//=================================================================================
		/// <summary>
		/// Adds all tos for an assembly.
		/// </summary>
		//=================================================================================
		private void AddTos(TaAssemblyObjectCollection assembly, int theindex, GdtFeature feature)
		{
			if (feature != null)
			{
				if (!_froms[theindex].Contains(feature) && !_tos[theindex].Contains(feature))
				{
					_tos[theindex].Add(feature);
				}
				TaAssemblyObject thisObj = assembly[theindex];
				if (thisObj.AssemblyMethod != null && !_done[theindex])
				{
					bool successfullyFoundFromPlane = false;
					CentroidPoint centPoint = new CentroidPoint();
					GdtFeatureCollection spFeats = thisObj.AssemblyMethod.AllSourceFeatures(
						(this._computation.Measurement != null) ?
						(centPoint.GetNomPoint(this._computation.Measurement.FromFeature)) : new GeoPoint(), 
						out successfullyFoundFromPlane);
					for (int lc=0; lc<spFeats.Count; lc++) 
					{
						if (!_froms[theindex].Contains(spFeats[lc]) && !_tos[theindex].Contains(spFeats[lc]))
						{
							_froms[theindex].Add(spFeats[lc]);
						}
					}
					for (int lc=0; lc < thisObj.AssemblyMethod.Target.PrimaryFeatures.Count; lc++) 
					{
						if (thisObj.AssemblyMethod.Target.PrimaryFeatures[lc].Part != null) 
						{ // this is just an additional check
							int ind = this.FindIndexForComponent(assembly, 
								thisObj.AssemblyMethod.Target.PrimaryFeatures[lc].Part);
							AddTos(assembly, ind, 
								thisObj.AssemblyMethod.Target.PrimaryFeatures[lc].Feature);
						}
					}
					if (successfullyFoundFromPlane) // twist minise the tertiary and toards the secondary
					{
						for (int lc=0; lc < thisObj.AssemblyMethod.Target.TertiaryFeatures.Count; lc++) 
						{
							if (thisObj.AssemblyMethod.Target.TertiaryFeatures[lc].Part != null) 
							{ // this is just an additional check
								int ind = this.FindIndexForComponent(assembly, 
									thisObj.AssemblyMethod.Target.TertiaryFeatures[lc].Part);
								AddTos(assembly, ind, 
									thisObj.AssemblyMethod.Target.TertiaryFeatures[lc].Feature);
							}
						}
						for (int lc=0; lc < thisObj.AssemblyMethod.Target.SecondaryFeatures.Count; lc++) 
						{
							if (thisObj.AssemblyMethod.Target.SecondaryFeatures[lc].Part != null) 
							{ // this is just an additional check
								int ind = this.FindIndexForComponent(assembly, 
									thisObj.AssemblyMethod.Target.SecondaryFeatures[lc].Part);
								AddTos(assembly, ind, 
									thisObj.AssemblyMethod.Target.SecondaryFeatures[lc].Feature);
							}
						}
					}
					else // twist minised the secondary and towards the tertiary
					{
						for (int lc=0; lc < thisObj.AssemblyMethod.Target.SecondaryFeatures.Count; lc++) 
						{
							if (thisObj.AssemblyMethod.Target.SecondaryFeatures[lc].Part != null) 
							{ // this is just an additional check
								int ind = this.FindIndexForComponent(assembly, 
									thisObj.AssemblyMethod.Target.SecondaryFeatures[lc].Part);
								AddTos(assembly, ind, 
									thisObj.AssemblyMethod.Target.SecondaryFeatures[lc].Feature);
							}
						}
						for (int lc=0; lc < thisObj.AssemblyMethod.Target.TertiaryFeatures.Count; lc++) 
						{
							if (thisObj.AssemblyMethod.Target.TertiaryFeatures[lc].Part != null) 
							{ // this is just an additional check
								int ind = this.FindIndexForComponent(assembly, 
									thisObj.AssemblyMethod.Target.TertiaryFeatures[lc].Part);
								AddTos(assembly, ind, 
									thisObj.AssemblyMethod.Target.TertiaryFeatures[lc].Feature);
							}
						}
					}
					_done[theindex] = true;
				}
				// basically refills the froms and tos out.
				// So the from and to points are the ones of the two planes used with some constraint
				TaSubAssembly myParent = null; int indd = 0;
				for (int lc=0; myParent == null && lc<assembly.Count; lc++) 
				{
					if (assembly[lc] as TaSubAssembly != null) 
					{
						TaSubAssembly sa = assembly[lc] as TaSubAssembly;
						if (sa.SubParts.Contains(thisObj)) 
						{
							myParent = sa; indd = lc;
						}
					}
				}
				if (myParent != null && myParent.AssemblyMethod != null && !_done[indd]) 
				{
					_done[indd] = true;
					for (int lc=0; lc<myParent.AssemblyMethod.Source.PrimaryFeatures.Count; lc++) 
					{
						if (myParent.AssemblyMethod.Source.PrimaryFeatures[lc].Part != null) 
						{ // this is just an additional check
							int ind = FindIndexForComponent(assembly, 
								myParent.AssemblyMethod.Source.PrimaryFeatures[lc].Part);
							AddFroms(assembly, ind, 
								myParent.AssemblyMethod.Source.PrimaryFeatures[lc].Feature);
						}
					}
					for (int lc=0; lc<myParent.AssemblyMethod.Source.SecondaryFeatures.Count; lc++) 
					{
						if (myParent.AssemblyMethod.Source.SecondaryFeatures[lc].Part != null) 
						{ // this is just an additional check
							int ind = FindIndexForComponent(assembly, 
								myParent.AssemblyMethod.Source.SecondaryFeatures[lc].Part);
							AddFroms(assembly, ind, 
								myParent.AssemblyMethod.Source.SecondaryFeatures[lc].Feature);
						}
					}
					for (int lc=0; lc<myParent.AssemblyMethod.Source.TertiaryFeatures.Count; lc++) 
					{
						if (myParent.AssemblyMethod.Source.TertiaryFeatures[lc].Part != null) 
						{ // this is just an additional check
							int ind = FindIndexForComponent(assembly, 
								myParent.AssemblyMethod.Source.TertiaryFeatures[lc].Part);
							AddFroms(assembly, ind, 
								myParent.AssemblyMethod.Source.TertiaryFeatures[lc].Feature);
						}
					}
					

					for (int lc=0; lc<myParent.AssemblyMethod.Target.PrimaryFeatures.Count; lc++) 
					{ // go to other side scan and find
						if (myParent.AssemblyMethod.Target.PrimaryFeatures[lc].Part != null) 
						{ // this is just an additional check
							int ind = this.FindIndexForComponent(assembly, 
								myParent.AssemblyMethod.Target.PrimaryFeatures[lc].Part);
							AddTos(assembly, ind, 
								myParent.AssemblyMethod.Target.PrimaryFeatures[lc].Feature);
						}
					}
					for (int lc=0; lc<myParent.AssemblyMethod.Target.SecondaryFeatures.Count; lc++) 
					{
						if (myParent.AssemblyMethod.Target.SecondaryFeatures[lc].Part != null) 
						{ // this is just an additional check
							int ind = FindIndexForComponent(assembly, 
								myParent.AssemblyMethod.Target.SecondaryFeatures[lc].Part);
							AddTos(assembly, ind, 
								myParent.AssemblyMethod.Target.SecondaryFeatures[lc].Feature);
						}
					}
					for (int lc=0; lc<myParent.AssemblyMethod.Target.TertiaryFeatures.Count; lc++) 
					{
						if (myParent.AssemblyMethod.Target.TertiaryFeatures[lc].Part != null) 
						{ // this is just an additional check
							int ind = FindIndexForComponent(assembly, 
								myParent.AssemblyMethod.Target.TertiaryFeatures[lc].Part);
							AddTos(assembly, ind, 
								myParent.AssemblyMethod.Target.TertiaryFeatures[lc].Feature);
						}
					}
				}
			}
		}// add tos recursive

		//=================================================================================
		/// <summary>
		/// Finds the froms and tos for a part
		/// </summary>
		//=================================================================================
		private void FindFromTos(TaAssemblyObjectCollection assembly, int index, TaPart fromPart, 
			TaPart toPart, TaMeasurement measurement, GdtFeatureCollection toPoints,
			GdtFeatureCollection fromPoints)
		{
			// sees if this has been currently done and if so just adds it
			if (_froms.Count == _tos.Count && index < _froms.Count)
			{
				// Features are appended without duplicates to the caller's collections. These are
				// not cleared here, so callers pass fresh ones.
				for (int lc=0; lc<_tos[index].Count; lc++)
				{
					if (!toPoints.Contains(_tos[index][lc])) 
					{
						toPoints.Add(_tos[index][lc]);
					}
				}
				for (int lc=0; lc<_froms[index].Count; lc++) 
				{
					if (!fromPoints.Contains(_froms[index][lc])) 
					{
						fromPoints.Add(_froms[index][lc]);
					}
				}					
			}
			else 
			{
				// The cache is keyed only on the list sizes, not on which array built it. This is
				// why ToleranceChains and ManipulateAssembly empty _froms and _tos before working
				// on a newly ordered array.
				_froms.Clear();
				_tos.Clear();
				// _done is sized together with _froms and _tos so all three stay parallel to the
				// ordered array.
				_done = new bool[assembly.Count];
				for (int lc=0; lc<assembly.Count; lc++) 
				{
					_froms.Add(new GdtFeatureCollection());
					_tos.Add(new GdtFeatureCollection());
					_done[lc] = false;
				}
				// dirty cheat, these must be added at all costs
				int ind = FindIndexForComponent(assembly, fromPart);
				AddFroms(assembly, ind, measurement.FromFeature);
				ind = FindIndexForComponent(assembly, toPart);
				AddTos(assembly, ind, measurement.ToFeature);
				// This recursive call takes the cached branch, because both lists now hold
				// assembly.Count entries. It only ends if index is below assembly.Count, which
				// every caller meets by passing a loop index over the same array.
				FindFromTos(assembly, index, fromPart, toPart, measurement, toPoints, fromPoints);
			}
		} // find from tos
		//=================================================================================
		/// <summary>
		/// Finds the index for an assembly object in an assembly
		/// </summary>
		//=================================================================================
		private int FindIndexForComponent(TaAssemblyObjectCollection assembly, TaAssemblyObject asmobj)
		{
			// Matching uses asmobj.Equals, so asmobj must not be null. -1 is returned when no
			// element matches.
			bool found = false; int ret = -1;
			for (int lc=0; !found && lc < assembly.Count; lc++) 
			{
				if (asmobj.Equals(assembly[lc]))
				{
					found = true; 
					ret = lc;
				}
			}
			return ret;
		}
		private TaAssemblyFeatureCollection _assyFeatureCollection;
		private TaAssembly _assembly;
		private TaAssemblyFeatureCollection fromPatterns = new TaAssemblyFeatureCollection();
		private bool isFrom = false;
		/// <summary>
		/// _froms, _tos and _done are indexed in parallel with the ordered assembly array last
		/// passed to FindFromTos.
		/// </summary>
		private PrizMetrik.GdtAnalysisSupport.GdtFeatureCollectionCollection
			_froms = new PrizMetrik.GdtAnalysisSupport.GdtFeatureCollectionCollection();
		private PrizMetrik.GdtAnalysisSupport.GdtFeatureCollectionCollection
			_tos = new PrizMetrik.GdtAnalysisSupport.GdtFeatureCollectionCollection();
		private bool[] _done = null;
	} // the end of the class ta min max for the assembly
}
