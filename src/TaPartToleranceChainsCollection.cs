/*
 * A typed list of TaPartToleranceChains built on CollectionBase; each member casts to or forwards
 * to the untyped inner List.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace SolidWorks.ToleranceAnalysisMinMax
{
  [Guid("C84D70AB-378B-4A11-9D2C-1040E1455D17")]  // Unique GUID for the class
	public class TaPartToleranceChainsCollection : CollectionBase
  {
    public void Add(TaPartToleranceChains part)
    {
      List.Add(part);
    }

    public void Remove(int index)
    {
      List.RemoveAt(index);
    }

    /// <summary>
    /// Merges this collection into myCollection starting at index. First, myCollection's items are
    /// copied into an array of Max(Count + index, myCollection.Count) slots. Next, this
    /// collection's items overwrite the array from index onward. Finally, myCollection is refilled
    /// from the array. Example: a target of 3 items, this collection of 2, and index 2 give 4
    /// slots; slot 2 is overwritten and slot 3 is added. Any slots left unfilled become null
    /// entries.
    /// </summary>
    public void CopyTo(TaPartToleranceChainsCollection myCollection, int index)
    {
      Array myArray = Array.CreateInstance( typeof(TaPartToleranceChains), Math.Max(Count + index, myCollection.Count));
      for (int i=0;i<myCollection.Count;i++)
        myArray.SetValue(myCollection[i],i);
      List.CopyTo(myArray,index);
      myCollection.Clear();
      for (int i=0;i<myArray.Length;i++)
        myCollection.Add((TaPartToleranceChains)myArray.GetValue(i));
    }

    public TaPartToleranceChains this[int index] 
		{
      get 
			{
        return((TaPartToleranceChains)List[index]);
      }
    }

    public void Insert(int index, TaPartToleranceChains value)
		{
      List.Insert(index, value);
    }

    public int IndexOf(TaPartToleranceChains value)
		{
      return List.IndexOf(value);
    }

    public bool Contains(TaPartToleranceChains value) 
    {
      return List.Contains(value);
    }

    public void Remove (TaPartToleranceChains value) 
    { 
      List.Remove(value);
    }
	}
}
