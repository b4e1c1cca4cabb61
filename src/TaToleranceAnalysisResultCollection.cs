using System;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.InteropServices;

namespace SolidWorks.ToleranceAnalysisMinMax
{
    /// <summary>
    /// Typed list of TaToleranceAnalysisResult over CollectionBase. The indexer is read-only, so an
    /// entry is replaced through Remove and Insert.
    /// </summary>
    [GuidAttribute("1DCF866C-26D1-429B-8437-7F46B491DBFD")]
    public class TaToleranceAnalysisResultCollection : CollectionBase
    {
        /// <summary>
        /// Add a result to the collection.
        /// </summary>
        /// <param name="part">
        /// The result to add.
        /// </param>
        public void Add(TaToleranceAnalysisResult part)
        {
            List.Add(part);
        }

        /// <summary>
        /// Removes a result from the collection.
        /// </summary>
        /// <param name="index">
        /// The index of the result to remove.
        /// </param>
        public void Remove(int index)
        {
            List.RemoveAt(index);
        }

        /// <summary>
        /// Merges this collection into myCollection at index and replaces myCollection's contents.
        /// Example: target of 5, this of 2, index 1 gives 5 items with positions 1 and 2
        /// overwritten. Target of 2, this of 3, index 4 gives 7 slots, and slots 2 and 3 are added
        /// as null.
        /// </summary>
        public void CopyTo(TaToleranceAnalysisResultCollection myCollection, int index)
        {
            Array myArray = Array.CreateInstance(typeof(TaToleranceAnalysisResult), Math.Max(Count + index, myCollection.Count));
            for (int i = 0; i < myCollection.Count; i++)
            {
                myArray.SetValue(myCollection[i], i);
            }
            List.CopyTo(myArray, index);
            myCollection.Clear();
            for (int i = 0; i < myArray.Length; i++)
            {
                myCollection.Add((TaToleranceAnalysisResult)myArray.GetValue(i));
            }
        }

        /// <summary>
        /// Reference the result at the supplied index.
        /// </summary>
        public TaToleranceAnalysisResult this[int index]
        {
            get { return ((TaToleranceAnalysisResult)List[index]); }
        }

        public void Insert(int index, TaToleranceAnalysisResult value)
        {
            List.Insert(index, value);
        }

        public int IndexOf(TaToleranceAnalysisResult value)
        {
            return List.IndexOf(value);
        }

        public bool Contains(TaToleranceAnalysisResult value)
        {
            return List.Contains(value);
        }

        public void Remove(TaToleranceAnalysisResult value)
        {
            List.Remove(value);
        }
    }
}
