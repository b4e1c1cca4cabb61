/*
 * Defines a contributor record and a typed collection of them. TaContributorCollection wraps
 * CollectionBase's untyped list with TaContributor-typed add, insert, lookup and removal, plus a
 * read-only indexer. Each TaContributor pairs an assembly object with a GdtFeature, an assembly
 * method, an assembly feature and a numeric contribution, all held in plain properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using PrizMetrik.Geometry;
using PrizMetrik.GdtAnalysis;


namespace SolidWorks.ToleranceAnalysisMinMax
{
  [Guid("B13FC5EA-9883-4D4C-A7A5-C21CD583D9BE")]
  public class TaContributorCollection : System.Collections.CollectionBase
  {
    public void Add(TaContributor part)
    {
      List.Add(part);
    }
    public void Remove(int index)
    {
      List.RemoveAt(index);
    }
    public void CopyTo(TaContributorCollection myCollection, int index)
    {
      // The target is rebuilt rather than appended to. Its items keep their slots, then this
      // collection's items overwrite from index onward. Example: target [a, b, c], this [x, y] and
      // index 2 give length max(4, 3) = 4 and target [a, b, x, y]. An index past the target's end
      // leaves null slots, which are added as null entries.
      Array myArray;
      myArray = System.Array.CreateInstance(typeof(TaContributor), Math.Max(Count + index, myCollection.Count));
      for (int i = 0; i < myCollection.Count; i++)
      {
        myArray.SetValue(myCollection[i], i);
      }
      List.CopyTo(myArray, index);

      myCollection.Clear();
      for (int i = 0; i < myArray.Length; i++)
      {
        myCollection.Add((TaContributor)myArray.GetValue(i));
      }
    }
    /// <summary>
    /// Read-only; an out-of-range index throws from the underlying list.
    /// </summary>
    public TaContributor this[int index]
    {
      get
      {
        return (TaContributor)List[index];
      }
    }
    public void Insert(int index, TaContributor value)
    {
      // Insert adds an element into the collection at the index specified.
      List.Insert(index, value);
    }
    public int IndexOf(TaContributor value)
    {
      // Find the 0 based index of the requested entry.
      return List.IndexOf(value);
    }
    public bool Contains(TaContributor value)
    {
      // true if the entry is found in the collection; otherwise, false.
      return List.Contains(value);
    }


    public void Remove(TaContributor value)
    {
      List.Remove(value);
    }
  }

  /// <summary>
  /// Properties start null or zero; callers fill them after construction.
  /// </summary>
  [Guid("8129FBE3-59C5-4A05-94AC-A71ED2E8027E")]
  public class TaContributor
  {
    public TaContributor()
    {
    }

    private TaAssemblyObject _part;
    public TaAssemblyObject Part
    {
      get { return _part; }
      set { _part = value; }
    }

    private GdtFeature _feature;
    public GdtFeature Feature
    {
      get { return _feature; }
      set { _feature = value; }
    }

    private TaAssemblyMethod _assemblyMethod;
    public TaAssemblyMethod AssemblyMethod
    {
      get { return _assemblyMethod; }
      set { _assemblyMethod = value; }
    }

    private double _contribution;
    public double Contribution
    {
      get { return _contribution; }
      set { _contribution = value; }
    }

    private TaAssemblyFeature _assemblyFeature;
    public TaAssemblyFeature AssemblyFeature
    {
      get { return _assemblyFeature; }
      set { _assemblyFeature = value; }
    }
  }
}
