using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using PrizMetrik.GdtAnalysis;
using PrizMetrik.GdtAnalysisSupport;


namespace SolidWorks.ToleranceAnalysisMinMax
{
  /// <summary>
  /// A component of a TaAssembly: a part (TaPart) or a subassembly (TaSubAssembly),
  /// with its name and the assembly method that mates it to the components before it.
  /// </summary>
  [Guid("3E21C9D1-CDBB-4C1D-A926-F9783608C5CB")]
  public abstract class TaAssemblyObject
  {
    /// <summary>
    /// Starts as "" rather than null, so Name reads empty until it is set.
    /// </summary>
    private string _name = "";
    private TaAssemblyMethod _assemblyMethod;

    protected TaAssemblyObject()
    {
    }

    public string Name
    {
      get { return _name; }
      set { _name = value; }
    }

    /// <summary>
    /// How the component is mated to the ones before it; null for the first component.
    /// </summary>
    public TaAssemblyMethod AssemblyMethod
    {
      get { return _assemblyMethod; }
      set { _assemblyMethod = value; }
    }

    /// <summary>
    /// isFirst says whether the component comes first, the one that has no AssemblyMethod.
    /// </summary>
    public abstract bool IsValid(bool isFirst);

    public abstract bool ContainsFeature(GdtFeature feature);

    public abstract void InvalidAssemblyComponents(bool isFirst, TaAssemblyObjectCollection invalids);

    public abstract void AssemblyMethodFeatures(GdtFeatureCollection assyFeatures);

    internal abstract void AssemblyMethodsForFeature(GdtFeature feature, List<TaAssemblyMethod> methods);

    internal abstract bool ContainsFeatureType(Type feature);

    /// <summary>
    /// Returns object, so callers cast the copy back to TaAssemblyObject.
    /// </summary>
    public abstract object Clone();
  }
}
