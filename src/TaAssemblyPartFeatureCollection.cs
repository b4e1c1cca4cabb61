using System;
using System.Runtime.InteropServices;


namespace SolidWorks.ToleranceAnalysisMinMax
{
  [Guid("CFDFA012-BFE9-4B62-9F3A-2B293362C455")]
  public class TaAssemblyPartFeatureCollection : System.Collections.CollectionBase
  {
    public void Add(TaAssemblyPartFeature feature)
    {
      List.Add(feature);
    }
    public TaAssemblyPartFeature this[int index]
    {
      get
      {
        return (TaAssemblyPartFeature)List[index];
      }
    }
    /// <summary>
    /// TaAssemblyPartFeature has no Equals override, so IndexOf and Contains find the same instance
    /// only, not an equal copy.
    /// </summary>
    public int IndexOf(TaAssemblyPartFeature value)
    {
      // Find the 0 based index of the requested entry.
      return List.IndexOf(value);
    }
    public bool Contains(TaAssemblyPartFeature value)
    {
      // true if the entry is found in the collection; otherwise, false.
      return List.Contains(value);
    }
  }
}
