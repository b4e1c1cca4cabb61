using System;
using System.Runtime.InteropServices;


namespace SolidWorks.ToleranceAnalysisMinMax
{
  /// <summary>
  /// Keeps entries in the order added. The indexer casts, so anything added through the untyped
  /// IList must be a TaAssemblyObject.
  /// </summary>
  [Guid("0977ADA1-D8A6-4DD3-AB43-06AD14F6FED9")]
  public class TaAssemblyObjectCollection : System.Collections.CollectionBase
  {
    public void Add(TaAssemblyObject part)
    {
      List.Add(part);
    }
    /// <summary>
    /// Throws ArgumentOutOfRangeException for an index outside 0 to Count - 1.
    /// </summary>
    public void Remove(int index)
    {
      List.RemoveAt(index);
    }
    public TaAssemblyObject this[int index]
    {
      get
      {
        return (TaAssemblyObject)List[index];
      }
    }
    public int IndexOf(TaAssemblyObject value)
    {
      // Find the 0 based index of the requested entry.
      return List.IndexOf(value);
    }
    public bool Contains(TaAssemblyObject value)
    {
      // true if the entry is found in the collection; otherwise, false.
      return List.Contains(value);
    }
    /// <summary>
    /// Removes only the first equal entry. CollectionBase throws ArgumentException when there is
    /// none.
    /// </summary>
    public void Remove(TaAssemblyObject value)
    {
      List.Remove(value);
    }
  }
}
