using System;
using System.IO;
using System.Runtime.InteropServices;

using PrizMetrik.Geometry;
using PrizMetrik.GdtAnalysis;
using PrizMetrik.GdtAnalysisSupport;

namespace SolidWorks.ToleranceAnalysisMinMax
{
	/// <summary>
	/// Builds a TaToleranceAnalysis and a TaMeasurement from a text trace file. Part definitions
	/// are loaded from XML files in the part directory.
	/// </summary>
	[Guid("B11B22A5-FFC8-4916-8D04-B2869475167E")]
	public class TaTraceReader
	{
		public TaTraceReader()
		{
		}

		public TaTraceReader(string xmlPartDirectory, string traceFile)
		{
			AssignFileInformation( xmlPartDirectory, traceFile);
		}

		/// <summary>
		/// Replaces the assembly before reading, so parts from an earlier file are not kept. If the
		/// file is missing or has no header, the assembly stays empty.
		/// </summary>
		public void AssignFileInformation(string xmlPartDirectory, string traceFile)
		{
			_ta.Assembly = new TaAssembly();
			this._traceFile = traceFile;
			this._xmlPartDir = xmlPartDirectory;

			TaTrace.Invariant(ReadTrace);
			return;
		}

		public TaToleranceAnalysis ToleranceAnlysis
		{
			get{return _ta;}
		}

		public TaMeasurement Measurement
		{
			get{return _meas;}
		}

		/// <summary>
		/// The first header line found decides whether part transforms are applied and where
		/// GdtParts are loaded from.
		/// </summary>
		private void ReadTrace()
		{
			if(!System.IO.File.Exists(_traceFile))
			{
				Console.WriteLine("The specified trace file does not exit: " + this._traceFile);
				return;
			}

			_sr = new System.IO.StreamReader(_traceFile);

			string strLine = "";
			bool foundTrcFile = false;

			// look for trace file identifiers
			while((strLine=_sr.ReadLine())!=null && foundTrcFile==false)
			{
				if(strLine.StartsWith("TaToleranceAnalysis TraceFile:"))
				{
					_traceFileWithResults = false;
					foundTrcFile = true;
					break;
				}

				if(strLine.StartsWith("TaToleranceAnalysis TraceFileWithResults:"))
				{
					_traceFileWithResults = true;
					foundTrcFile = true;
					break;
				}
			}

			_sr.Close();

			// found a trace file so let's read it
			if(foundTrcFile==true)
			{
				// Each pass reopens the file and scans it from the start, so the order of the
				// passes matters. Assembly methods are matched by name against top-level entries
				// only, so they must be set before ReadSubAssemblyParts moves parts into
				// subassemblies. The measurement and boundary points need parts with GdtParts
				// already set.
				ReadParts();
				ReadAssemblyMethods();
				ReadSubAssemblyParts();
				ReadMeasurement();
				ReadBoundaryPoints();
			}

		}

		private void ReadParts()
		{
			// All parts and subassemblies are first added at the top level. Nesting is applied
			// later in ReadSubAssemblyParts.
			_sr = new System.IO.StreamReader(_traceFile);
			string strLine = "";

			// look for the assembly definition
			while((strLine=_sr.ReadLine())!=null )
			{
				// Do not look at stuff in a subassembly
				if(strLine.StartsWith("Assembly Part"))
				{
					TaPart part = new TaPart();
					// get the name of this part
					part.Name = this.GetQuotedString(strLine);

					 // keep reading until find the an end of assembly part
					while (!strLine.StartsWith("  end")
							&& ((strLine=_sr.ReadLine())!=null))
					{
						if(strLine.StartsWith("  GdtPart"))
						{
							// set the gdt part pointer now
							string partName = GetQuotedString(strLine);

							SetGdtPart(part, partName);
						}

						// the part transform of this part is only useful if we are not reading results
						else if(strLine.StartsWith("  Part Transform"))
						{	
							// The four transform lines are always consumed to keep the reader in
							// place. They are only applied to a trace without results.
							strLine = _sr.ReadLine();
													   
							if(!strLine.StartsWith("    Part transform not defined"))
							{
							
								strLine = strLine.Replace(" ", "");
								// Each row is "a,b,c" once spaces are removed: X, Y and Z axes,
								// then the location.
								string[] X = (strLine).Split(new Char [] {','});
							
								strLine = _sr.ReadLine();
								strLine = strLine.Replace(" ", "");
								string[] Y = (strLine).Split(new Char [] {','});

								strLine = _sr.ReadLine();
								strLine = strLine.Replace(" ", "");
								string[] Z = (strLine).Split(new Char [] {','});
							
								strLine = _sr.ReadLine();
								strLine = strLine.Replace(" ", "");
								string[] Loc = (strLine).Split(new Char [] {','});

								GeoTransform trans = new GeoTransform(Convert.ToDouble(X[0]), Convert.ToDouble(X[1]), Convert.ToDouble(X[2]),
																		Convert.ToDouble(Y[0]), Convert.ToDouble(Y[1]), Convert.ToDouble(Y[2]),
																		Convert.ToDouble(Z[0]), Convert.ToDouble(Z[1]), Convert.ToDouble(Z[2]),
																		Convert.ToDouble(Loc[0]), Convert.ToDouble(Loc[1]), Convert.ToDouble(Loc[2]));

								if( this._traceFileWithResults == false)
										part.Transform = trans;
							}
						}

					}

					// Add the part now that it is set
					_ta.Assembly.AssemblyParts.Add(part);
				}


				// Make a sub assemly and add to the tolerance analysis sub assembly collection
				else if(strLine.StartsWith("SubAssembly"))
				{
					TaSubAssembly subAssembly = new TaSubAssembly();
					subAssembly.Name = GetQuotedString(strLine);

					_ta.Assembly.AssemblyParts.Add(subAssembly);
				}
			 }
			
			_sr.Close();
			
		}

		private void ReadSubAssemblyParts()
		{
			// Moves each listed part or nested subassembly out of the top-level list and into its
			// parent's SubParts. Lookup by name then goes through GetTaPart and
			// GetSubAsmFromSubAsm.
			_sr = new System.IO.StreamReader(_traceFile);
			string strLine = "";

			// look for the subassemblies that were made above
			while((strLine=_sr.ReadLine())!=null )
			{
				// Do not look at stuff in a subassembly
				if(strLine.StartsWith("SubAssembly"))
				{
					TaSubAssembly subAsm = null;
					string name = GetQuotedString(strLine);

					for(int i=0; i<_ta.Assembly.AssemblyParts.Count; i++)
					{

						if( _ta.Assembly.AssemblyParts[i].Name == name && _ta.Assembly.AssemblyParts[i] is TaSubAssembly )
						{
							subAsm = _ta.Assembly.AssemblyParts[i] as TaSubAssembly;
							// Setting i past Count ends the search at the first match.
							i=_ta.Assembly.AssemblyParts.Count+1;
						}
						// it may be nested in a sub assembly
						else if( _ta.Assembly.AssemblyParts[i] is TaSubAssembly )
						{
							subAsm = GetSubAsmFromSubAsm(name, _ta.Assembly.AssemblyParts[i] as TaSubAssembly);
							if(subAsm!=null)
								i=_ta.Assembly.AssemblyParts.Count+1;
						}
						
					}
					
					bool endOfSubAssemblyFound = false;
					// keep reading until find the an end of subassembly
					while ( !endOfSubAssemblyFound
							&& ((strLine=_sr.ReadLine())!=null))
					{
						
						if(strLine.StartsWith("    TaPart"))
						{
							// get the part and put it into the subassembly collection
							TaPart taPart = GetTaPart(GetQuotedString(strLine));
							subAsm.SubParts.Add(taPart);

							// remove this part from the main tolerance analysis assembly parts list
							this._ta.Assembly.AssemblyParts.Remove(taPart);
						}
						else if(strLine.StartsWith("    SubAssembly"))
						{							
							name = GetQuotedString(strLine);
							
							for(int i=0; i<_ta.Assembly.AssemblyParts.Count; i++)
							{
								if( _ta.Assembly.AssemblyParts[i].Name == name && _ta.Assembly.AssemblyParts[i] is TaSubAssembly )
								{
									// get the subassmbly and put it into the subassembly collection
									TaSubAssembly tsa = _ta.Assembly.AssemblyParts[i] as TaSubAssembly;
									subAsm.SubParts.Add(tsa);
									
									// remove this part from the main tolerance analysis assembly parts list
									this._ta.Assembly.AssemblyParts.Remove(tsa);
									i=_ta.Assembly.AssemblyParts.Count+1;
								}
							}

							
						}
						else if(strLine.StartsWith("    end sub"))
						{
							endOfSubAssemblyFound=true;
						}
					}
				}
			}
			
			_sr.Close();
		}

		private void ReadAssemblyMethods()
		{
			// A method block ends at a line starting with "  end". The six-line layout read by
			// GetAssemblyPartFeature must match exactly, or later lines are misread.
			_sr = new System.IO.StreamReader(_traceFile);
			string strLine = "";

			// look for the assembly method
			while((strLine=_sr.ReadLine())!=null )
			{
				if(strLine.StartsWith("Assembly Part") || strLine.StartsWith("SubAssembly"))
				{
					
					string name = GetQuotedString(strLine);

					TaAssemblyMethod am = new TaAssemblyMethod();
					am.Source = new TaAssemblyPartFeatures();
					am.Target = new TaAssemblyPartFeatures();

					bool noDefinedMethod = false;
					// keep reading until find the end of the assmebly method
					while ( !strLine.StartsWith("  end")
							&& ((strLine=_sr.ReadLine())!=null))
					{
						TaAssemblyPartFeature APF;

						if (strLine.StartsWith("  Source Primary"))
						{
							APF = GetAssemblyPartFeature();

							am.Source.PrimaryFeatures.Add(APF);
						}
						else if (strLine.StartsWith("  Source Secondary"))
						{
							APF = GetAssemblyPartFeature();

							am.Source.SecondaryFeatures.Add(APF);
						}
						else if (strLine.StartsWith("  Source Tertiary"))
						{
							APF = GetAssemblyPartFeature();

							am.Source.TertiaryFeatures.Add(APF);

						}
						else if (strLine.StartsWith("  Target Primary"))
						{
							APF = GetAssemblyPartFeature();

							am.Target.PrimaryFeatures.Add(APF);

						}
						else if (strLine.StartsWith("  Target Secondary"))
						{
							APF = GetAssemblyPartFeature();

							am.Target.SecondaryFeatures.Add(APF);
						}
						else if (strLine.StartsWith("  Target Tertiary"))
						{
							APF = GetAssemblyPartFeature();

							am.Target.TertiaryFeatures.Add(APF);

						}
						else if(strLine.StartsWith("  Assembly method not defined"))
						{
							noDefinedMethod = true;
						}
					}

					// set the assembly method for this part

					if(noDefinedMethod == false)
					{
						for(int i=0; i<_ta.Assembly.AssemblyParts.Count; i++)
						{
							if( _ta.Assembly.AssemblyParts[i].Name == name )
							{
								_ta.Assembly.AssemblyParts[i].AssemblyMethod = am;
								i=_ta.Assembly.AssemblyParts.Count+1;
							}
						}
					}

				}
			}
			
			_sr.Close();

		}

		private void ReadMeasurement()
		{
			// Only the first MEASUREMENT block is read. The "NormalTo" line ends it, so that line
			// must come last in the block.
			_sr = new System.IO.StreamReader(_traceFile);
			string strLine = "";
			bool foundEndMeasurement = false;

			// look for the measurement definition
			while((strLine=_sr.ReadLine())!=null && foundEndMeasurement==false)
			{
				if(strLine.StartsWith("MEASUREMENT"))
				{
					_meas = new TaMeasurement();

					// keep reading the measurement until the end of a measurement block
					while ( ((strLine=_sr.ReadLine())!=null) && foundEndMeasurement==false)
					{
						if(strLine.StartsWith("Measurement Name"))
						{	
							_meas.Name = GetQuotedString(strLine);
						}
						else if(strLine.StartsWith("From TaPart"))
						{	
							string ftaPart = GetQuotedString(strLine);

							// feature will cause error otherwise
							string fname = GetQuotedString(_sr.ReadLine());

							string featureName = GetQuotedString(_sr.ReadLine());

							// if the origin is not null
							GeoPoint fo = null;
							strLine = _sr.ReadLine();
							// IndexOf returns -1 when "Null" is absent, so the values are parsed
							// only when it is not present. A value line has the form "label = x,
							// y, z", so index 0 is the label.
							if(strLine.IndexOf("Null", 1)<1)
							{
								strLine.Replace(" ", "");
								string[] X = (strLine).Split(new Char [] {',', '='});

								fo = new GeoPoint(Convert.ToDouble(X[1]), Convert.ToDouble(X[2]), Convert.ToDouble(X[3]));
							}

							// if the unit vector is not null
							GeoUnitVector fuv = null;
							strLine = _sr.ReadLine();
							if(strLine.IndexOf("Null", 1)<1)
							{
								strLine.Replace(" ", "");
								string[] Y = (strLine).Split(new Char [] {',', '='});
							
							 	fuv = new GeoUnitVector(Convert.ToDouble(Y[1]), Convert.ToDouble(Y[2]), Convert.ToDouble(Y[3]));
							}

							string fosUsage = GetQuotedString(_sr.ReadLine());

							TaPart fPart = GetTaPart(ftaPart);

							_meas.SetFromFeature(fPart, fPart.Part.Features[featureName], fo, fuv);
							_meas.FromUsage = this.GetFosUsage(fosUsage);
						}
						else if(strLine.StartsWith("To TaPart"))
						{	
							string ftaPart = GetQuotedString(strLine);

							// feature name messes up if these lines are not read in
							string fname = GetQuotedString(_sr.ReadLine());
							string featureName = GetQuotedString(_sr.ReadLine());

							// if the origin is not null
							GeoPoint fo = null;
							strLine = _sr.ReadLine();
							if(strLine.IndexOf("Null", 1)<1)
							{
								strLine.Replace(" ", "");
								string[] X = (strLine).Split(new Char [] {',', '='});

								fo = new GeoPoint(Convert.ToDouble(X[1]), Convert.ToDouble(X[2]), Convert.ToDouble(X[3]));
							}

							// if the unit vector is not null
							GeoUnitVector fuv = null;
							strLine = _sr.ReadLine();
							if(strLine.IndexOf("Null", 1)<1)
							{
								strLine.Replace(" ", "");
								string[] Y = (strLine).Split(new Char [] {',', '='});
							
							 	fuv = new GeoUnitVector(Convert.ToDouble(Y[1]), Convert.ToDouble(Y[2]), Convert.ToDouble(Y[3]));
							}

							string fosUsage = GetQuotedString(_sr.ReadLine());

							TaPart fPart = GetTaPart(ftaPart);

							_meas.SetToFeature(fPart, fPart.Part.Features[featureName], fo, fuv);
							_meas.ToUsage = this.GetFosUsage(fosUsage);
						}
						else if(strLine.StartsWith("DoOrientations"))
						{	
							 _doOrientations = (GetQuotedString(strLine)=="True")?true:false;
						
							// DoOrientations is followed by two lines: the candidate count and the
							// parallelness flag. Flags are true only for the exact text "True".
							int numCandidates = Convert.ToInt32(GetQuotedString(_sr.ReadLine()));

							bool includeParallelness = (GetQuotedString(_sr.ReadLine())=="True")?true:false; 

							// the util gdt feature collection is not read in at all
							GdtFeatureCollection gfc = null;
							_meas.AnalyzeOrientations(_doOrientations, numCandidates, includeParallelness, gfc);
						
						}
						else if(strLine.StartsWith("Measurement Direction"))
						{	
							strLine.Replace(" ", "");
							string[] Y = (strLine).Split(new Char [] {',', '='});
						
							GeoUnitVector guv = new GeoUnitVector(Convert.ToDouble(Y[1]), Convert.ToDouble(Y[2]), Convert.ToDouble(Y[3]));
							_meas.Direction = guv;
						}
						else if(strLine.StartsWith("NormalTo"))
						{	
							// set the normal to flag of the measurement
							_meas.NormalTo = (GetQuotedString(strLine)=="True")?true:false;

							foundEndMeasurement = true;
						}

					}
				}
			}
			
			_sr.Close();

		}

		private void ReadBoundaryPoints()
		{

			// A "Boundary Points" block ends at a line starting with "end". Each "Feature"
			// sub-block ends at "  end", which does not end the outer block. If the part is not
			// found, the whole block is skipped. If a feature is not a GdtSimplePlane, the outer
			// loop passes over its point lines.
			_sr = new System.IO.StreamReader(_traceFile);
			string strLine = "";

			// look for the boundary points definition
			while((strLine=_sr.ReadLine())!=null )
			{
				if(strLine.StartsWith("Boundary Points"))
				{
					TaPart nextPart = new TaPart();
					nextPart = GetTaPart(GetQuotedString(strLine));
					if(nextPart!=null)
					{
						while((strLine=_sr.ReadLine())!=null && !strLine.StartsWith("end"))
						{
							if(strLine.StartsWith("Feature"))
							{
								GdtSimplePlane plane = nextPart.Part.Features[GetQuotedString(strLine)] as GdtSimplePlane;
								if(plane!=null)
								{
									GeoPointCollection bPoints = new GeoPointCollection();
									while((strLine=_sr.ReadLine())!=null && !strLine.StartsWith("  end"))
									{
										// read the points
										strLine = strLine.Replace(" ", "");
										// Each point line is "x,y,z" once spaces are removed.
										string[] X = (strLine).Split(new Char [] {','});

										GeoPoint p = new GeoPoint(Convert.ToDouble(X[0]), Convert.ToDouble(X[1]), Convert.ToDouble(X[2]));
										bPoints.Add(p);
									}

									plane.SetBoundaryPoints(bPoints, true);
								}
							}
						}
					}
				}
			}
			
			_sr.Close();
		}

		/// <summary>
		/// Returns the text between the first two double quotes, for example "M1" from Measurement
		/// Name "M1". It returns an empty string for no quote, a single quote, empty quotes or a
		/// null line, since the exception is caught.
		/// </summary>
		private string GetQuotedString(string line)
		{

			string token = "";

			try
			{

			int first = line.IndexOf("\"") + 1;

			int last = line.IndexOf("\"", first);

			// if not the empty string return the
			if(first<last)
				token = line.Substring(first, last-first);
			}
			catch
			{  }

			return token;
		}

		private void SetGdtPart(TaPart tpart, string partName)
		{
			// if reading results then gdt parts may be different from 
			// original gdt part files. So read from file
			if(_traceFileWithResults==true)
			{
				GdtPart gp = new GdtPart();
				gp.ReadXml(this._xmlPartDir + @"//" + tpart.Name + ".xml");
				tpart.Part = gp;
			}

			// otherwise this is the Tolerance Analysis trace file, and it should create the
			// file such that the gdt part values are not included
			// use an existing part if the files already exists
			else
			{

				// first search for a pre-defined GdtPart
				bool partFound = false;
				// The search does not stop at the first match, so the last top-level part with
				// that GdtPart name wins.
				foreach(TaAssemblyObject tao in this.ToleranceAnlysis.Assembly.AssemblyParts)
				{
					if(tao is TaPart)
					{
						TaPart tp = tao as TaPart;
						if(tp.Part.Name == partName)
						{
							tpart.Part = tp.Part;
							partFound = true;
						}
					}
				}

				// for the case of a second gdt part file called by a different name, but same part (the inspection assembly)
				if(	partFound==false )
				{
					GdtPart gp = new GdtPart();
					gp.ReadXml(this._xmlPartDir + @"//" + partName + ".xml");
					tpart.Part = gp;
				}
			}
		}

		/// <summary>
		/// Consumes exactly six lines in order: the part, an unused name, the feature, the floating
		/// flag, the fastener diameter and the tangent-mate flag. Two more lines, the origin and
		/// then the vector, follow only when the flag is "True".
		/// </summary>
		private TaAssemblyPartFeature GetAssemblyPartFeature()
		{
			TaAssemblyPartFeature apf = new TaAssemblyPartFeature();
											
			string tpName = GetQuotedString(_sr.ReadLine());
			string fName = GetQuotedString(_sr.ReadLine());
			string fSPFeature = GetQuotedString(_sr.ReadLine());
			string isFloating = GetQuotedString(_sr.ReadLine());
			string fastDia = GetQuotedString(_sr.ReadLine());
											
			// if anything but null
			string tangMate = GetQuotedString(_sr.ReadLine());

			apf.Part = this.GetTaPart(tpName);
			apf.Feature = apf.Part.Part.Features[fSPFeature];
			apf.IsFloating = (isFloating=="True")?true:false;
			apf.FastenerDiameter = Convert.ToDouble(fastDia);

			if(tangMate != "" && tangMate=="True")
			{
				string strLine = _sr.ReadLine();
				string strLine2 = _sr.ReadLine();

				strLine.Replace(" ", "");
				string[] X = (strLine).Split(new Char [] {',', '='});

				GeoPoint mateOrigin = new GeoPoint(Convert.ToDouble(X[1]), Convert.ToDouble(X[2]), Convert.ToDouble(X[3]));

				strLine2.Replace(" ", "");
				X = (strLine2).Split(new Char [] {',', '='});
							
				GeoVector mateVect = new GeoVector(Convert.ToDouble(X[1]), Convert.ToDouble(X[2]), Convert.ToDouble(X[3]));

				apf.SetTangentMate((tangMate=="True")?true:false, mateOrigin, mateVect);
			}
			
			return apf;
		}

		/// <summary>
		/// Depth-first search through top-level entries and nested subassemblies. It returns the
		/// first TaPart with that name, or null.
		/// </summary>
		private TaPart GetTaPart(string partName)
		{
			TaPart foundPart = null;

			for(int i=0; (foundPart==null) && i<_ta.Assembly.AssemblyParts.Count; i++)
			{
				if(_ta.Assembly.AssemblyParts[i] is TaPart)
				{
					TaPart tp= (_ta.Assembly.AssemblyParts[i] as TaPart);

					if(tp.Name == partName)
					{
						foundPart = tp;
					}
				}
				// it may be in a sub assembly
				else if(_ta.Assembly.AssemblyParts[i] is TaSubAssembly)
				{
					foundPart = GetTaPartFromSubAsm(partName, _ta.Assembly.AssemblyParts[i] as TaSubAssembly);
				}
			}

			return foundPart;

		}

		private TaPart GetTaPartFromSubAsm(string partName, TaSubAssembly subasm)
		{
			TaPart foundPart = null;

			for(int i=0; (foundPart==null) && i<subasm.SubParts.Count; i++)
			{
				if(subasm.SubParts[i] is TaPart)
				{
					TaPart tp= (subasm.SubParts[i] as TaPart);

					if(tp.Name == partName)
					{
						foundPart = tp;
					}
				}
				// it may be in a sub assembly
				else if(subasm.SubParts[i] is TaSubAssembly)
				{
					foundPart = GetTaPartFromSubAsm(partName, subasm.SubParts[i] as TaSubAssembly);
				}
			}

			return foundPart;

		}

		/// <summary>
		/// Searches only below subasm, never subasm itself. It returns the first nested match, or
		/// null.
		/// </summary>
		private TaSubAssembly GetSubAsmFromSubAsm(string name, TaSubAssembly subasm)
		{
			TaSubAssembly found = null;

			for(int i=0; (found==null) && i<subasm.SubParts.Count; i++)
			{
				TaSubAssembly tsa = subasm.SubParts[i] as TaSubAssembly;
				if(tsa!=null)
					found = (tsa.Name == name) ? tsa : GetSubAsmFromSubAsm(name, tsa);
			}

			return found;
		}

		/// <summary>
		/// Exact, case-sensitive match. Any other text, including an empty string, maps to None.
		/// </summary>
		private GdtDistanceBetween.GdtDistanceFeatureOfSizeUsage GetFosUsage(string fosUsage)
		{
			GdtDistanceBetween.GdtDistanceFeatureOfSizeUsage usage = GdtDistanceBetween.GdtDistanceFeatureOfSizeUsage.None;
				
			if(fosUsage=="MinimumSide")
				usage = GdtDistanceBetween.GdtDistanceFeatureOfSizeUsage.MinimumSide;
			else if(fosUsage=="MaximumSide")
				usage = GdtDistanceBetween.GdtDistanceFeatureOfSizeUsage.MaximumSide;
			
			return usage;
		}

		// these are the attributes
		private bool		_traceFileWithResults;
		private bool		_doOrientations;	

		// a reader is needed
		private System.IO.StreamReader _sr;

		// this is what's read from a trace file
		private TaToleranceAnalysis  _ta = new TaToleranceAnalysis();
		private TaMeasurement _meas;

		// where do we get the parts from?
		private string _xmlPartDir = "";
		private string _traceFile = "";

	}

	[Guid("69DDC6EC-3467-4F70-B103-E26B969BC807")]
	public enum TaToleranceAnalysisStatus
	{
		Successful,
		MinimumCalculationFailure,
		MaximumCalculationFailure,
		InvalidAssembly,
		InvalidMeasurement,
		InvalidTolerances,
		CloneFailure
	}

	[Guid("85A9612E-28E1-4B99-A482-22CC613593A0")]
	public enum TaComputeType
	{
		Nominal,
		Minimum,
		Maximum
	}
}
