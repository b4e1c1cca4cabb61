/*
 * Pairs a TaPart with two separate lists of feature collections, exposed as FromChains and
 * ToChains. Both lists are created with the object and have no setter, so callers can only fill
 * them through the getters.
 */
using System;
using PrizMetrik.Geometry;
using PrizMetrik.GdtAnalysisSupport;
using System.Runtime.InteropServices;

namespace SolidWorks.ToleranceAnalysisMinMax
{
  [Guid("D98907D5-C165-48E4-92FA-C9AE065D5D47")]  // Unique GUID for the clas
	public class TaPartToleranceChains
	{
    TaPart _part;
    GdtFeatureCollectionCollection _fromChains = new GdtFeatureCollectionCollection();
    GdtFeatureCollectionCollection _toChains = new GdtFeatureCollectionCollection();


		public TaPartToleranceChains()
		{
   }

    public GdtFeatureCollectionCollection FromChains
    {
      get
      {
        return _fromChains;
      }
    }

    public GdtFeatureCollectionCollection ToChains
    {
      get
      {
        return _toChains;
      }
    }

    public TaPart Part 
    {
      get
      {
        return _part;
      }
      set
      {
        _part = value;
      }
    }
	}
}
