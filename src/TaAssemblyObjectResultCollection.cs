/*
 * Holds the per-component results of an evaluation in insertion order; Add stores each result and
 * the indexer casts it back.
 */
using System;
using System.Runtime.InteropServices;


namespace SolidWorks.ToleranceAnalysisMinMax
{
  [Guid("01F3A8F9-CAAA-45FA-BAE6-8F731E7BDDE3")]
  public class TaAssemblyObjectResultCollection : System.Collections.CollectionBase
  {
    public void Add(TaAssemblyObjectResult result)
    {
      List.Add(result);
    }
    public TaAssemblyObjectResult this[int index]
    {
      get
      {
        // An index outside zero to Count minus one throws ArgumentOutOfRangeException.
        return (TaAssemblyObjectResult)List[index];
      }
    }
  }
}
