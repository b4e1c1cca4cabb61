/*
 * Writes a plain-text trace of a tolerance-analysis setup to one file and can also write each
 * part's GdtPart as an XML file beside it. The trace holds the measurement, the min/max results
 * when present, the assembly part tree with assembly methods and transforms, and plane boundary
 * points. Each public entry point stores its inputs in instance fields and resolves the output
 * directory with SetDirectory. It then runs a private writer through Invariant, so numbers and the
 * timestamp are formatted in the invariant culture. The Output methods all write through the
 * shared _sw and must run between its creation and Close. XML file naming depends on
 * _useTaPartNames and _count, and both carry over between calls on the same instance.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using PrizMetrik.GdtAnalysis;
using PrizMetrik.Geometry;

namespace SolidWorks.ToleranceAnalysisMinMax
{
	/// <summary>
	/// Summary description for TaTrace.
	/// </summary>
	[Guid("83F73437-13FB-4F6B-82A0-A97BF8B947DB")]
	public class TaTrace
	{
		#region private member variables

		/// <summary>
		/// Assembly being traced. Its top-level AssemblyParts drive the part tree, the boundary
		/// point section and XML output when no reduction is done.
		/// </summary>
		private TaAssembly _asm;
		/// <summary>
		/// Holds the assembly produced by ReducedAssembly when XML files are written after a traced
		/// analysis result.
		/// </summary>
		private TaAssembly _reducedAsm;
		/// <summary>
		/// Analysis result to report. It stays null for a trace without results, and OutputResults
		/// then writes nothing.
		/// </summary>
		private TaToleranceAnalysisResult _res;
		/// <summary>
		/// Measurement written in the MEASUREMENT section. With results, it comes from the result
		/// when the result carries one.
		/// </summary>
		private TaMeasurement _meas;
		/// <summary>
		/// When true, the private writers also emit one XML file per part after the trace file is
		/// closed.
		/// </summary>
		private bool _xmlFiles = false;
		private System.IO.StreamWriter _sw; // writes to the trace file
		/// <summary>
		/// Output folder for the trace and XML files, set only through SetDirectory so an empty
		/// input becomes "C:".
		/// </summary>
		private string _dir = "";
		/// <summary>
		/// Trace file name, combined with _dir. An existing file of that name is overwritten.
		/// </summary>
		private string _fileName = "";
		/// <summary>
		/// Counter used to build fallback XML names such as "Part3". It increases for every part
		/// written, named or not, and is never reset on this instance.
		/// </summary>
		private long _count = 1;
		/// <summary>
		/// Selects the XML file name source. True uses the assembly part's own name, and false uses
		/// the name of its underlying GdtPart.
		/// </summary>
		private bool _useTaPartNames = true;

		#endregion

		#region constructor

		/// <summary>
		/// Default constructor for TaTrace.
		/// </summary>
		public TaTrace()
		{
		}

		#endregion

		#region public traceFile methods

		/// <summary>
		/// Creates a trace file from just an assembly and measurement.
		/// No analysis results are generated.
		/// </summary>
		/// <param name="assembly"></param>
		/// <param name="measurement"></param>
		/// <param name="directory"></param>
		/// <param name="fileName"></param>
		public void CreateTrace(TaAssembly assembly,
			TaMeasurement measurement,
			String directory,
			String fileName,
			bool xmlFiles)
		{
			// Null inputs make the call do nothing, and no file or folder is created.
			if (assembly != null && measurement != null)
			{
				this._asm = assembly;
				this._meas = measurement;
				// Clears any result left by an earlier call on this instance, so only this call's
				// data is kept.
				this._res= null;

				this._fileName = fileName;
				this._xmlFiles = xmlFiles;

				SetDirectory(directory);
				// Runs the writer with CurrentCulture switched to invariant, so 1.5 is written as
				// "1.5" rather than "1,5" whatever the user's locale.
				Invariant(PrivateCreateTrace);
			}
		}

		/// <summary>
		/// Creates a trace file from an assembly and results.
		/// If just an assembly is traced, the measurement associated
		/// with the results will be used. The resulting traceFile
		/// will repeat the measurement information.
		/// </summary>
		/// <param name="assembly"></param>
		/// <param name="res"></param>
		/// <param name="directory"></param>
		/// <param name="fileName"></param>
		public void CreateTraceWithResults(TaAssembly assembly,
			TaToleranceAnalysisResult res,
			String directory,
			String fileName,
			bool xmlFiles)
		{
			if (assembly != null && res != null)
			{
				this._asm = assembly;
				// When the result has no measurement, _meas keeps whatever it held before, which
				// may be null or a measurement from an earlier call.
				if (res.Measurement != null)
				{
					this._meas = res.Measurement;
				}
				this._res = res;
				this._fileName = fileName;
				this._dir = directory;
				this._xmlFiles = xmlFiles;
				
				// SetDirectory replaces the _dir value assigned just above, turning an empty
				// string into "C:".
				SetDirectory(directory);
				Invariant(PrivateCreateTraceWithResults);
			}
		}


		/// <summary>
		/// Writes only XML files, with no trace file. Files are named after the GdtPart names, and
		/// parts inside sub-assemblies are reached recursively through WriteXmlFile.
		/// </summary>
		public void CreateXmlFiles(TaAssembly assembly, String directory)
		{
			if (assembly != null)
			{
				_useTaPartNames = false;
				SetDirectory(directory);

				foreach(TaAssemblyObject asmObj in assembly.AssemblyParts)
				{
					WriteXmlFile(asmObj);
				}
			}
		}

		#endregion

		#region private methods

		/// <summary>Runs a write or read of a trace file with numbers in the invariant culture.</summary>
		internal static void Invariant(Action action)
		{
			// Saves the caller's culture so it can be restored afterwards.
			System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
			System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
			try
			{
				action();
			}
			finally
			{
				// The finally block restores the culture even if the action throws, so a failed
				// write does not leave the thread in the invariant culture.
				System.Globalization.CultureInfo.CurrentCulture = culture;
			}
		}

		/// <summary>
		/// Writes the trace with sections in this order: measurement, results, parts, boundary
		/// points. It then optionally writes XML for the reduced assembly instead of the full one.
		/// </summary>
		private void PrivateCreateTraceWithResults()
		{
			// write the trace file
			string filepath = System.IO.Path.Combine(_dir, _fileName);	
			// Passing false to StreamWriter truncates any existing file, so each trace replaces
			// the previous one.
			_sw = new System.IO.StreamWriter(filepath, false);

			_sw.WriteLine("TaToleranceAnalysis TraceFileWithResults: " + System.DateTime.Now.ToString());

			OutputMeasurement();
			OutputResults();
			OutputAssemblyParts();
			OutputBoundaryPoints();
			_sw.Close();

			// write the XML files
			if (_xmlFiles)
			{
				// For the reduced assembly, XML files are named after the assembly part names
				// rather than the GdtPart names.
				_useTaPartNames = true;
				
				// the analysis may have changed the assembly, so the reduced assembly
				// is determined again from a copy
				this._reducedAsm = new TaAssembly();
				this._reducedAsm = this._asm.Clone() as TaAssembly;

				// determine reduced assembly
				TaMeasurement meas = new TaMeasurement();
				meas = this._meas.Clone() as TaMeasurement;

				TaToleranceAnalysis toleranceAnalysis = new TaToleranceAnalysis();
				toleranceAnalysis.Assembly = this._reducedAsm;
				TaToleranceAnalysisStatus status;
				// ReducedAssembly fills _reducedAsm through its ref parameter. The XML files are
				// written only when the returned status's name is "Successful", and otherwise no
				// XML output is produced.
				status = toleranceAnalysis.ReducedAssembly(meas, ref meas, ref _reducedAsm);
				if (status.ToString() == "Successful")
				{
						foreach(TaAssemblyObject asmObj in this._reducedAsm.AssemblyParts)
						{
							WriteXmlFile(asmObj);
						}
				}
			}
		}

		/// <summary>
		/// Same layout as the results trace but without the results section. XML output here covers
		/// the full assembly, named by GdtPart.
		/// </summary>
		private void PrivateCreateTrace()
		{
			// write the trace file
			string filepath = System.IO.Path.Combine(_dir, _fileName);
			_sw = new System.IO.StreamWriter(filepath, false);

			_sw.WriteLine("TaToleranceAnalysis TraceFile: " + System.DateTime.Now.ToString());

			OutputMeasurement();
			OutputAssemblyParts();
			OutputBoundaryPoints();
			_sw.Close();

			// write the XML files
			if (_xmlFiles)
			{
				// Parts are named by their GdtPart in this path, and unnamed ones fall back to
				// "Part" plus _count.
				_useTaPartNames = false;
				foreach(TaAssemblyObject asmObj in _asm.AssemblyParts)
				{
					WriteXmlFile(asmObj);
				}
			}
		}


		/// <summary>
		/// Writes every top-level assembly object. Sub-assemblies are expanded recursively by
		/// OutputAssemblyObject.
		/// </summary>
		private void OutputAssemblyParts()
		{
			_sw.WriteLine("ASSEMBLY PARTS");
			_sw.WriteLine("--------------");
			foreach(TaAssemblyObject asmObj in _asm.AssemblyParts)
			{
				OutputAssemblyObject(asmObj);
			}
		}

		/// <summary>
		/// Handles two kinds of object. A TaPart gets its names, assembly method and transform. A
		/// TaSubAssembly gets a list of its children and is then recursed into. Other object types
		/// produce no output.
		/// </summary>
		private void OutputAssemblyObject(TaAssemblyObject asmObj)
		{
			if( asmObj is TaPart)
			{
				TaPart part = asmObj as TaPart;
				_sw.WriteLine("");
				_sw.WriteLine("Assembly Part= \"" + ValidFilename(GetName(part.Name)) + "\"");
				_sw.WriteLine("");
				_sw.WriteLine("  GdtPart= \"" + ValidFilename(GetName(part.Part.Name)) + "\"");
				if (part.AssemblyMethod != null)
				{
					OutputAssemblyMethod(part.AssemblyMethod);
				}
				else
				{
					_sw.WriteLine("");
					_sw.WriteLine("  Assembly method not defined");
				}
				_sw.WriteLine("");
				_sw.WriteLine("  Part Transform");
				if (part.Transform != null)
				{
					GeoTransform t = part.Transform;
					// The first three lines are the rotation rows R1 to R3, and the fourth line is
					// the X, Y, Z translation.
					_sw.WriteLine("      " + t.R1C1.ToString() + ",  " + t.R1C2.ToString() + ",  " + t.R1C3.ToString());
					_sw.WriteLine("      " + t.R2C1.ToString() + ",  " + t.R2C2.ToString() + ",  " + t.R2C3.ToString());
					_sw.WriteLine("      " + t.R3C1.ToString() + ",  " + t.R3C2.ToString() + ",  " + t.R3C3.ToString());
					_sw.WriteLine("      " + t.X.ToString() + ",  " + t.Y.ToString() + ",  " + t.Z.ToString());
				}
				else
				{
					_sw.WriteLine("    Part transform not defined");
				}
				
				_sw.WriteLine("");
				_sw.WriteLine("  end");
				
			}
			if( asmObj is TaSubAssembly)
			{
				TaSubAssembly sub = asmObj as TaSubAssembly;
				_sw.WriteLine("");
				_sw.WriteLine("SubAssembly: \"" + ValidFilename(sub.Name) + "\"");
				_sw.WriteLine("");

				_sw.WriteLine("  SubAssembly Parts:");
				// Lists only the direct children's names here. Their full blocks follow after the
				// sub-assembly's "end".
				foreach(TaAssemblyObject asmObj2 in sub.SubParts)
				{
					if (asmObj2 is TaPart)
					{
						_sw.WriteLine("    TaPart= \"" + ValidFilename(asmObj2.Name) + "\"");
					}
					if (asmObj2 is TaSubAssembly)
					{
						_sw.WriteLine("    SubAssembly= \"" + ValidFilename(asmObj2.Name) + "\"");
					}
				}
				_sw.WriteLine("    end sub");

				if (sub.AssemblyMethod != null)
				{
					OutputAssemblyMethod(sub.AssemblyMethod);
				}				
				
				_sw.WriteLine("");
				_sw.WriteLine("  end");
				_sw.WriteLine("");

				// Recursion writes each child's full block, so nested sub-assemblies appear
				// depth-first after their parent's summary.
				foreach(TaAssemblyObject asmObj2 in sub.SubParts)
				{
					OutputAssemblyObject(asmObj2);
				}
			
				_sw.WriteLine("");
			}
		}



		/// <summary>
		/// Writes measurement details only when IsValid passes, because the body dereferences
		/// FromPart, ToPart and the features. Otherwise it reports whether the measurement was null
		/// or invalid.
		/// </summary>
		private void OutputMeasurement()
		{
			_sw.WriteLine("");
			_sw.WriteLine("MEASUREMENT:");
			_sw.WriteLine("------------");

			if ( _meas != null && _meas.IsValid() )
			{
				_sw.WriteLine("");
				_sw.WriteLine("Measurement Name= \"" + GetName(_meas.Name) + "\"");
				_sw.WriteLine("");
				_sw.WriteLine("From TaPart=       \"" + ValidFilename(_meas.FromPart.Name) + "\"");
				_sw.WriteLine("From GdtPart=      \"" + ValidFilename(_meas.FromPart.Part.Name) + "\"");
				_sw.WriteLine("From Feature=      \"" + _meas.FromFeature.Name + "\"");
				// Points and vectors may be absent, and the word Null is printed instead so the
				// trace stays line-for-line readable.
				if (_meas.FromPoint != null)
				{
					GeoPoint p = _meas.FromPoint;
					_sw.WriteLine("From Point=        " + p.X.ToString() + ", " + p.Y.ToString() + ", " + p.Z.ToString());
				}
				else
				{
					_sw.WriteLine("From Point=         Null");
				}
				if (_meas.FromPointVector != null)
				{
					GeoUnitVector v = _meas.FromPointVector;
					_sw.WriteLine("From Point Vector= " + v.I.ToString() + ", " + v.J.ToString() + ", " + v.K.ToString());
				}
				else
				{
					_sw.WriteLine("From Point Vector=  Null");
				}
				_sw.WriteLine("From FOS Usage=    \"" + _meas.FromUsage.ToString() + "\"");
				_sw.WriteLine("");

				_sw.WriteLine("To TaPart=         \"" + ValidFilename(_meas.ToPart.Name) + "\"");
				_sw.WriteLine("To GdtPart=        \"" + ValidFilename(_meas.ToPart.Part.Name) + "\"");
				_sw.WriteLine("To Feature=        \"" + _meas.ToFeature.Name + "\"");
				if (_meas.ToPoint != null)
				{
					GeoPoint p = _meas.ToPoint;
					_sw.WriteLine("To Point=          " + p.X.ToString() + ", " + p.Y.ToString() + ", " + p.Z.ToString());
				}
				else
				{
					_sw.WriteLine("To Point=           Null");
				}
				if (_meas.ToPointVector != null)
				{
					GeoUnitVector v = _meas.ToPointVector;
					_sw.WriteLine("To Point Vector=   " + v.I.ToString() + ", " + v.J.ToString() + ", " + v.K.ToString());
				}
				else
				{
					_sw.WriteLine("To Point Vector=    Null");
				}
				_sw.WriteLine("To FOS Usage=      \"" + _meas.ToUsage.ToString() + "\"");
				_sw.WriteLine("");

				_sw.WriteLine("DoOrientations=        \"" + _meas.DoOrientations.ToString() + "\"");
				_sw.WriteLine("NbOrienations=        \"" + _meas.NbOrientations.ToString() + "\"");
				_sw.WriteLine("ImpliedOrientations=  \"" + _meas.ImpliedOrientations.ToString() + "\"");
				_sw.WriteLine("");

				_sw.WriteLine("Measurement Direction= " + _meas.Direction.I.ToString() + ",  " + _meas.Direction.J.ToString() + ",  " + _meas.Direction.K.ToString());
				_sw.WriteLine("NormalTo= \"" + _meas.NormalTo.ToString() + "\"");
				_sw.WriteLine("");
			}
			else
			{
				_sw.WriteLine("");
				if (_meas != null)
				{
					_sw.WriteLine("The Measurement is InValid");
				}
				else
				{
					_sw.WriteLine("The Measurement is NULL");
				}
				_sw.WriteLine("");
			}
		}


		/// <summary>
		/// Writes nothing when there is no result. On success it writes the five summary values,
		/// the min and max contributor tables, and per-object feature movements. On any other
		/// status it writes only the status name.
		/// </summary>
		private void OutputResults()
		{
			if (_res != null)
			{
				_sw.WriteLine("");
				_sw.WriteLine("MEASUREMENT RESULTS:");
				_sw.WriteLine("--------------------");

				_sw.WriteLine("");
				_sw.Write("Status: ");
				TaToleranceAnalysisStatus resultStatus = _res.Status;
				if (_res.Status == TaToleranceAnalysisStatus.Successful)
				{
					_sw.WriteLine(resultStatus.ToString());
					_sw.WriteLine("");
					_sw.WriteLine("".PadRight(14) + "Nominal".PadRight(13) + "Minimum".PadRight(13) + "Maximum".PadRight(14) + "RssMin".PadRight(13) + "RssMax");
					// Each value uses F5, giving five decimals, and is padded on the left to 13
					// characters. For example, 0.12 becomes "0.12000" preceded by six spaces.
					_sw.WriteLine("Results:" +
						_res.NominalValue.ToString("F5").PadLeft(13) +
						_res.MinimumValue.ToString("F5").PadLeft(13) +
						_res.MaximumValue.ToString("F5").PadLeft(13) +
						_res.RssValueMinimum.ToString("F5").PadLeft(13) +
						_res.RssValueMaximum.ToString("F5").PadLeft(13));
					_sw.WriteLine("");

					_sw.WriteLine("Minimum Contributors");
					_sw.WriteLine("  " + "TaPart".PadRight(20) + "GdtPart".PadRight(20) + "Feature".PadRight(20) +
						"% Contribution");
					foreach(TaContributor c in _res.ContributorsMinimum)
					{
						TaPart p = c.Part as TaPart;
						// A contributor without a feature gets a 20-space blank column, so its
						// contribution stays in the same column as the other rows.
						if (c.Feature != null)
						{
							_sw.WriteLine("  " + ValidFilename(GetName(p.Name)).PadRight(20) +
								ValidFilename(GetName(p.Part.Name)).PadRight(20) +
								GetName(c.Feature.Name).PadRight(20) +
								c.Contribution.ToString("F5").PadLeft(10));
						}
						else
						{
							_sw.WriteLine("  " + ValidFilename(GetName(p.Name)).PadRight(20) +
								ValidFilename(GetName(p.Part.Name)).PadRight(20) + "".PadRight(20) +
								c.Contribution.ToString("F5").PadLeft(10));
						}
					}
					_sw.WriteLine("");
					
					_sw.WriteLine("Maximum Contributors");
					_sw.WriteLine("  " + "TaPart".PadRight(20) + "GdtPart".PadRight(20) + "Feature".PadRight(20) +
						"% Contribution");
					foreach(TaContributor c in _res.ContributorsMaximum)
					{
						TaPart p = c.Part as TaPart;
						if (c.Feature != null)
						{
							_sw.WriteLine("  " + ValidFilename(GetName(p.Name)).PadRight(20) +
								ValidFilename(GetName(p.Part.Name)).PadRight(20) +
								GetName(c.Feature.Name).PadRight(20) +
								c.Contribution.ToString("F5").PadLeft(10));
						}
						else
						{
							_sw.WriteLine("  " + ValidFilename(GetName(p.Name)).PadRight(20) +
								ValidFilename(GetName(p.Part.Name)).PadRight(20) + "".PadRight(20) +
								c.Contribution.ToString("F5").PadLeft(10));
						}
					}
					_sw.WriteLine("");
					
					_sw.WriteLine("Assembly Object Results Minimum:");
					foreach(TaAssemblyObjectResult r in _res.PartResultsMinimum)
					{
						// The heading starts with two spaces and adds the object name plus " - "
						// when the name is non-empty. It then adds the GdtPart name for parts,
						// giving for example "  P1 - G1", or "  G1" when P1 is empty.
						string s = "  ";
						if(r.AssemblyObject.Name != "")
						{
							s = s + ValidFilename(r.AssemblyObject.Name) + " - ";
						}
						TaPart p = r.AssemblyObject as TaPart;
						if(p != null)
						{
							s = s + ValidFilename(p.Part.Name);
						}						
						_sw.WriteLine("");
						_sw.WriteLine(s);
						_sw.WriteLine("    Feature".PadRight(23) + "Movement".PadRight(13) + "Nom Shift".PadRight(20) + "Vector(ijk)");

						foreach(TaAssemblyFeature f in r.AssemblyFeatures)
						{
							if (f.Feature != null)
							{
								_sw.Write("    " +
									GetName(f.Feature.Name).PadRight(15) +
									f.MovementDistance.ToString("F5").PadLeft(12) +
									f.NominalShift.ToString("F5").PadLeft(14));
							}
							else
							{
								// The 19 spaces equal the 4-space indent plus the 15-character
								// feature column, keeping movement and shift aligned with rows
								// that have a feature.
								_sw.Write("".PadRight(19) +
									f.MovementDistance.ToString("F5").PadLeft(12) +
									f.NominalShift.ToString("F5").PadLeft(14));
							}
							// The movement vector is optional. Without it the row ends after the
							// nominal shift.
							if (f.Movement != null)
							{
								_sw.Write(" " +
									f.Movement.I.ToString("F5").PadLeft(10) +
									f.Movement.J.ToString("F5").PadLeft(10) +
									f.Movement.K.ToString("F5").PadLeft(10));
							}											
							_sw.WriteLine("");
						}
					}
					_sw.WriteLine("");
					_sw.WriteLine("Assembly Object Results Maximum:");
					// Same layout as the minimum section, filled from the maximum-case part
					// results.
					foreach(TaAssemblyObjectResult r in _res.PartResultsMaximum)
					{
						string s = "  ";
						if(r.AssemblyObject.Name != "")
						{
							s = s + ValidFilename(r.AssemblyObject.Name) + " - ";
						}
						TaPart p = r.AssemblyObject as TaPart;
						if(p != null)
						{
							s = s + ValidFilename(p.Part.Name);
						}						
						_sw.WriteLine("");
						_sw.WriteLine(s);
						_sw.WriteLine("    Feature".PadRight(23) + "Movement".PadRight(13) + "Nom Shift".PadRight(20) + "Vector(ijk)");

						foreach(TaAssemblyFeature f in r.AssemblyFeatures)
						{
							if (f.Feature != null)
							{
								_sw.Write("    " +
									ValidFilename(GetName(f.Feature.Name)).PadRight(15) +
									f.MovementDistance.ToString("F5").PadLeft(12) +
									f.NominalShift.ToString("F5").PadLeft(14));
							}
							else
							{
								_sw.Write("".PadRight(19) +
									f.MovementDistance.ToString("F5").PadLeft(12) +
									f.NominalShift.ToString("F5").PadLeft(14));
							}
							if (f.Movement != null)
							{
								_sw.Write(" " +
									f.Movement.I.ToString("F5").PadLeft(10) +
									f.Movement.J.ToString("F5").PadLeft(10) +
									f.Movement.K.ToString("F5").PadLeft(10));
							}											
							_sw.WriteLine("");
						}
					}
					_sw.WriteLine("");
				}
				else
				{
					_sw.WriteLine(_res.Status.ToString());
					ErrorMessageCollection errors = new ErrorMessageCollection();
					if (errors.Count == 1)
					{
						_sw.WriteLine("    " + errors[0].ToString());
					}
					_sw.WriteLine("");
				}
			}
		}

		/// <summary>
		/// Writes one block per feature for Source and Target, each split into primary, secondary
		/// and tertiary. All six blocks share one layout, and tangent point and vector lines appear
		/// only for features marked tangent.
		/// </summary>
		private void OutputAssemblyMethod(TaAssemblyMethod asmMethod)
		{
			if (asmMethod != null)
			{
				// source features - primary
				foreach(TaAssemblyPartFeature partFeature in asmMethod.Source.PrimaryFeatures)
				{
					_sw.WriteLine("");
					_sw.WriteLine("  Source Primary");
					_sw.WriteLine("    TaPart=   \"" + ValidFilename(GetName(partFeature.Part.Name)) +  "\"");
					_sw.WriteLine("    GdtPart=  \"" + ValidFilename(GetName(partFeature.Part.Part.Name)) + "\"");
					_sw.WriteLine("    Feature=  \"" + GetName(partFeature.Feature.Name) + "\"");
					_sw.WriteLine("    IsFloat=  \"" + partFeature.IsFloating.ToString() + "\"");
					_sw.WriteLine("    Fastener= \"" + partFeature.FastenerDiameter.ToString() + "\"");
					// TangentPoint and TangentVector are read only when IsTangent is set.
					if (partFeature.IsTangent)
					{
						_sw.WriteLine("    IsTangent=  \"" + partFeature.IsTangent.ToString() + "\"");
						_sw.WriteLine("    TangentPoint=  " + partFeature.TangentPoint.X.ToString() + ", " + partFeature.TangentPoint.Y.ToString() + ", " + partFeature.TangentPoint.Z.ToString());
						_sw.WriteLine("    TangentVector=  " + partFeature.TangentVector.I.ToString() + ", " + partFeature.TangentVector.J.ToString() + ", " + partFeature.TangentVector.K.ToString());
					}
				}

				// source features- secondary
				foreach(TaAssemblyPartFeature partFeature in asmMethod.Source.SecondaryFeatures)
				{
					_sw.WriteLine("");
					_sw.WriteLine("  Source Secondary");
					_sw.WriteLine("    TaPart=  \"" + ValidFilename(GetName(partFeature.Part.Name)) + "\"");
					_sw.WriteLine("    GdtPart= \"" + ValidFilename(GetName(partFeature.Part.Part.Name)) + "\"");
					_sw.WriteLine("    Feature=  \"" + GetName(partFeature.Feature.Name) + "\"");
					_sw.WriteLine("    IsFloat=  \"" + partFeature.IsFloating.ToString() + "\"");
					_sw.WriteLine("    Fastener= \"" + partFeature.FastenerDiameter.ToString() + "\"");
					if (partFeature.IsTangent)
					{
						_sw.WriteLine("    IsTangent=  \"" + partFeature.IsTangent.ToString() + "\"");
						_sw.WriteLine("    TangentPoint=  " + partFeature.TangentPoint.X.ToString() + ", " + partFeature.TangentPoint.Y.ToString() + ", " + partFeature.TangentPoint.Z.ToString());
						_sw.WriteLine("    TangentVector=  " + partFeature.TangentVector.I.ToString() + ", " + partFeature.TangentVector.J.ToString() + ", " + partFeature.TangentVector.K.ToString());
					}
				}

				// source features - tertiary
				foreach(TaAssemblyPartFeature partFeature in asmMethod.Source.TertiaryFeatures)
				{
					_sw.WriteLine("");
					_sw.WriteLine("  Source Tertiary");
					_sw.WriteLine("    TaPart=  \"" + ValidFilename(GetName(partFeature.Part.Name)) + "\"");
					_sw.WriteLine("    GdtPart= \"" + ValidFilename(GetName(partFeature.Part.Part.Name)) + "\"");
					_sw.WriteLine("    Feature=  \"" + GetName(partFeature.Feature.Name) + "\"");
					_sw.WriteLine("    IsFloat=  \"" + partFeature.IsFloating.ToString() + "\"");
					_sw.WriteLine("    Fastener= \"" + partFeature.FastenerDiameter.ToString() + "\"");
					if (partFeature.IsTangent)
					{
						_sw.WriteLine("    IsTangent=  \"" + partFeature.IsTangent.ToString() + "\"");
						_sw.WriteLine("    TangentPoint=  " + partFeature.TangentPoint.X.ToString() + ", " + partFeature.TangentPoint.Y.ToString() + ", " + partFeature.TangentPoint.Z.ToString());
						_sw.WriteLine("    TangentVector=  " + partFeature.TangentVector.I.ToString() + ", " + partFeature.TangentVector.J.ToString() + ", " + partFeature.TangentVector.K.ToString());
					}
				}

				// target features - primary
				foreach(TaAssemblyPartFeature partFeature in asmMethod.Target.PrimaryFeatures)
				{
					_sw.WriteLine("");
					_sw.WriteLine("  Target Primary");
					_sw.WriteLine("    TaPart=  \"" + ValidFilename(GetName(partFeature.Part.Name)) + "\"");
					_sw.WriteLine("    GdtPart= \"" + ValidFilename(GetName(partFeature.Part.Part.Name)) + "\"");
					_sw.WriteLine("    Feature= \"" + GetName(partFeature.Feature.Name) + "\"");
					_sw.WriteLine("    IsFloat=  \"" + partFeature.IsFloating.ToString() + "\"");
					_sw.WriteLine("    Fastener= \"" + partFeature.FastenerDiameter.ToString() + "\"");
					if (partFeature.IsTangent)
					{
						_sw.WriteLine("    IsTangent=  \"" + partFeature.IsTangent.ToString() + "\"");
						_sw.WriteLine("    TangentPoint=  " + partFeature.TangentPoint.X.ToString() + ", " + partFeature.TangentPoint.Y.ToString() + ", " + partFeature.TangentPoint.Z.ToString());
						_sw.WriteLine("    TangentVector=  " + partFeature.TangentVector.I.ToString() + ", " + partFeature.TangentVector.J.ToString() + ", " + partFeature.TangentVector.K.ToString());
					}
				}

				// target features - secondary
				foreach(TaAssemblyPartFeature partFeature in asmMethod.Target.SecondaryFeatures)
				{
					_sw.WriteLine("");
					_sw.WriteLine("  Target Secondary");
					_sw.WriteLine("    TaPart=  \"" + ValidFilename(GetName(partFeature.Part.Name)) + "\"");
					_sw.WriteLine("    GdtPart= \"" + ValidFilename(GetName(partFeature.Part.Part.Name)) + "\"");
					_sw.WriteLine("    Feature= \"" + GetName(partFeature.Feature.Name) + "\"");
					_sw.WriteLine("    IsFloat=  \"" + partFeature.IsFloating.ToString() + "\"");
					_sw.WriteLine("    Fastener= \"" + partFeature.FastenerDiameter.ToString() + "\"");
					if (partFeature.IsTangent)
					{
						_sw.WriteLine("    IsTangent=  \"" + partFeature.IsTangent.ToString() + "\"");
						_sw.WriteLine("    TangentPoint=  " + partFeature.TangentPoint.X.ToString() + ", " + partFeature.TangentPoint.Y.ToString() + ", " + partFeature.TangentPoint.Z.ToString());
						_sw.WriteLine("    TangentVector=  " + partFeature.TangentVector.I.ToString() + ", " + partFeature.TangentVector.J.ToString() + ", " + partFeature.TangentVector.K.ToString());
					}
				}


				// target features - tertiary
				foreach(TaAssemblyPartFeature partFeature in asmMethod.Target.TertiaryFeatures)
				{
					_sw.WriteLine("");
					_sw.WriteLine("  Target Tertiary");
					_sw.WriteLine("    TaPart=  \"" + ValidFilename(GetName(partFeature.Part.Name)) + "\"");
					_sw.WriteLine("    GdtPart= \"" + ValidFilename(GetName(partFeature.Part.Part.Name)) + "\"");
					_sw.WriteLine("    Feature= \"" + GetName(partFeature.Feature.Name) + "\"");
					_sw.WriteLine("    IsFloat=  \"" + partFeature.IsFloating.ToString() + "\"");
					_sw.WriteLine("    Fastener= \"" + partFeature.FastenerDiameter.ToString() + "\"");
					if (partFeature.IsTangent)
					{
						_sw.WriteLine("    IsTangent=  \"" + partFeature.IsTangent.ToString() + "\"");
						_sw.WriteLine("    TangentPoint=  " + partFeature.TangentPoint.X.ToString() + ", " + partFeature.TangentPoint.Y.ToString() + ", " + partFeature.TangentPoint.Z.ToString());
						_sw.WriteLine("    TangentVector=  " + partFeature.TangentVector.I.ToString() + ", " + partFeature.TangentVector.J.ToString() + ", " + partFeature.TangentVector.K.ToString());
					}
				}
			}
			else
			{
				_sw.WriteLine("");
				_sw.WriteLine("  An assembly method is not defined");
			}
		}

		/// <summary>
		/// Covers only top-level TaPart objects, and parts inside sub-assemblies are not visited.
		/// Only GdtSimplePlane features with at least one boundary point are written.
		/// </summary>
		private void OutputBoundaryPoints()
		{
			_sw.WriteLine("");
			_sw.WriteLine("BOUNDARY POINTS");
			_sw.WriteLine("---------------");

			foreach(TaAssemblyObject o in _asm.AssemblyParts)
			{
				TaPart part = o as TaPart;
				if (part != null)
				{
					// The part header is written lazily on the first plane that has points. A part
					// with no such plane produces no block and no closing "end".
					bool bFirst = true;

					foreach (GdtFeature f in part.Part.Features)
					{
						if (f is GdtSimplePlane)
						{
							GeoPointCollection bps = (f as GdtSimplePlane).GetBoundaryPoints();
							if (bps.Count > 0)
							{
								if (bFirst)
								{
									_sw.WriteLine("");
									_sw.WriteLine("Boundary Points= \"" + ValidFilename(part.Name) + "\"");
									_sw.WriteLine("GdtPart= \"" + ValidFilename(part.Part.Name) + "\"");
									bFirst = false;
								}

								_sw.WriteLine("Feature= \"" + f.Name + "\"");

								foreach(GeoPoint p in bps)
								{
									_sw.WriteLine("  " + p.X.ToString() + ", " + p.Y.ToString() + ", " + p.Z.ToString());
								}
								_sw.WriteLine("  end");
							}
						}
					}

					if (!bFirst)
					{
						_sw.WriteLine("end");
					}
				}
			}
		}

		/// <summary>
		/// Writes one XML file per TaPart and returns. A TaSubAssembly recurses into its children,
		/// so the whole tree under it is written.
		/// </summary>
		private void WriteXmlFile(TaAssemblyObject asmObj)
		{
			TaPart part = asmObj as TaPart;
			if (part != null)
			{
				// get and fix filename
				string filename;
				string filepath;

				filename = "";
				// An empty chosen name falls back to "Part" plus the counter. For example, the
				// third part written gets "Part3.xml" when its name is empty.
				if (_useTaPartNames)
				{
					if (part.Name == "")
					{
						filename = "Part" + _count.ToString();
					}
					else
					{
						filename = ValidFilename(part.Name);
					}
				}
				else
				{
					if (part.Part.Name == "")
					{
						filename = "Part" + _count.ToString();
					}
					else
					{
						filename = ValidFilename(part.Part.Name);
					}
				}

				// create output file
				filepath = System.IO.Path.Combine(_dir, filename + ".xml");
				// The file is written by the part's own WriteXml. A later part whose name reduces
				// to the same file name writes over the earlier file.
				part.Part.WriteXml(filepath);
				_count++;
				return;
			}

			TaSubAssembly sub = asmObj as TaSubAssembly;
			if (sub != null)
			{
				foreach(TaAssemblyObject o in sub.SubParts)
				{
					WriteXmlFile(o);
				}
			}
		}

		/// <summary>
		/// An empty directory maps to "C:". Otherwise the folder is created if missing, and any
		/// creation error is swallowed, so a failure only shows up later when a file is opened.
		/// </summary>
		private void SetDirectory(string directory)
		{
			if (directory != "")
			{
				// make sure the directory exist
				string dir = directory;
				try
				{
					if (!System.IO.Directory.Exists(dir))
					{
						System.IO.Directory.CreateDirectory(dir);
					}
				}
				catch {} // errors are ignored
			}
			else
			{
				directory = "C:";
			}
			_dir = directory;
		}

		/// <summary>
		/// Replaces an empty name with "n/a" so the quoted fields in the trace are never blank. Any
		/// other value is returned unchanged.
		/// </summary>
		private string GetName(string str)
		{
			string name = "n/a";
			if (str != "")
			{
				name = str;
			}

			return name;
		}

		/// <summary>
		/// Removes invalid file-name characters one at a time, searching again from the start after
		/// each removal. For example, "a:b" has ':' at index 1, which is removed to give "ab".
		/// </summary>
		private string ValidFilename(string str)
		{
			string s = str;
			while (s.IndexOfAny(Path.GetInvalidFileNameChars()) > 0)
			{
				int n = s.IndexOfAny(Path.GetInvalidFileNameChars());
				s = s.Remove(n, 1);
			}

			return s;
		}

		/// <summary>
		/// Opens the trace file, overwriting it, and writes a timestamped header line. _sw is left
		/// open for further writes.
		/// </summary>
		private void AddHeader()
		{
			// write the trace file
			string filepath = System.IO.Path.Combine(_dir, _fileName);	
			_sw = new System.IO.StreamWriter(filepath, false);
			
			_sw.WriteLine("TaToleranceAnalysis Trace File: " + System.DateTime.Now.ToString());
		}
		#endregion
	}
}
