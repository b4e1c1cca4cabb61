using System;
using System.Runtime.InteropServices;
using PrizMetrik.Geometry;


namespace SolidWorks.ToleranceAnalysisMinMax
{
  /// <summary>
  /// The result of one assembly component in a minimum or maximum evaluation:
  /// its features as moved by the analysis and the transform that placed it.
  /// </summary>
  [Guid("EA8A91AC-0C8E-474B-A2F1-CC6FFCF4B8F0")]
  public class TaAssemblyObjectResult
  {
    public TaAssemblyObjectResult()
    {
    }

    private TaAssemblyObject _assemblyObject;
    public TaAssemblyObject AssemblyObject
    {
      get { return _assemblyObject; }
      set { _assemblyObject = value; }
    }

    /// <summary>
    /// Created with the object and has no setter, so it is never null; results are filled in place.
    /// </summary>
    private TaAssemblyFeatureCollection _assemblyFeatures = new TaAssemblyFeatureCollection();
    public TaAssemblyFeatureCollection AssemblyFeatures
    {
      get { return _assemblyFeatures; }
    }

    /// <summary>
    /// Null until set.
    /// </summary>
    private GeoTransform _resultTransform;
    public GeoTransform ResultTransform
    {
      get { return _resultTransform; }
      set { _resultTransform = value; }
    }
  }
}
