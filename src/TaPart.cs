/*
 * Wraps one GdtPart as a leaf of the assembly tree, together with its placement transform and a
 * tolerance-verification object that always points at the same part. Validation, invalid-component
 * reporting and the feature lookups each ask whether the features named by the inherited
 * AssemblyMethod's source datums (primary, secondary, tertiary) belong to this part's feature
 * list. The parent passes an isFirst flag that decides which rule applies. The first component
 * must have no assembly method. Every later component must have a valid method whose source
 * features this part owns. Clone gives a new part that refers to the same objects.
 */
using System;
using System.Collections.Generic;
using PrizMetrik.Geometry;
using PrizMetrik.GdtAnalysis;
using PrizMetrik.GdtAnalysisSupport;
using System.Runtime.InteropServices;

namespace SolidWorks.ToleranceAnalysisMinMax
{
  [Guid("C58C5CF6-9EC1-4192-82C3-273C30B3E187")]  // Unique GUID for the clas
	public class TaPart : TaAssemblyObject, ICloneable
  {
    GdtPart _part; 
    GeoTransform _trf;
    /// <summary>
    /// Created once per instance and never replaced. Only its Part is changed, by the Part setter,
    /// so it always checks the current part.
    /// </summary>
    GdtSinglePartToleranceVerification _sptv = new GdtSinglePartToleranceVerification(); 


    public TaPart()
    {
    }

    public GdtPart Part
    {
      get
      {
        return _part;
      }
      set
      {                 
        _part = value;
        // Keeps the verification object in step with the part; assigning null passes null on as
        // well.
        _sptv.Part = _part;
      }
    }

    public GeoTransform Transform
    {
      get
      {
        return _trf;
      }
      set
      {
        _trf = value;
      }
    }

    public GdtSinglePartToleranceVerification SinglePartToleranceVerification
    {
      get
      {
        return _sptv;
      }
    }





    /// <summary>
    /// Returns false whenever no part is set. In first position, valid means having no assembly
    /// method. Otherwise the method must exist, report itself valid, and have every source datum
    /// feature in this part. Each loop stops as soon as res turns false.
    /// </summary>
    public override bool IsValid(bool isFirst)
    {
      bool res = false;
      
      if(_part!=null)
      {
        if(isFirst)
        { 
          if(AssemblyMethod==null)                      
            res = true;            
        }
        else
        {
          if(AssemblyMethod!=null && AssemblyMethod.IsValid())
          {
            res = true;
            for(int i=0; res && i<AssemblyMethod.Source.PrimaryFeatures.Count; i++)
            {
              if(!ContainsFeature(AssemblyMethod.Source.PrimaryFeatures[i].Feature))
                res = false;
            }
            for(int i=0; res && i<AssemblyMethod.Source.SecondaryFeatures.Count; i++)
            {
              if(!ContainsFeature(AssemblyMethod.Source.SecondaryFeatures[i].Feature))
                res = false;
            }
            for(int i=0; res && i<AssemblyMethod.Source.TertiaryFeatures.Count; i++)
            {
              if(!ContainsFeature(AssemblyMethod.Source.TertiaryFeatures[i].Feature))
                res = false;
            }
          }                      
        }                    
      }
      return res;
    }

    /// <summary>
    /// Checks whether the feature is in the part's feature list; returns false when no part is set.
    /// </summary>
    public override bool ContainsFeature(GdtFeature feature)
    {
      bool res = false;
      if(_part!=null)
      {
        res = _part.Features.Contains(feature);
      }
      return res;
    }



    /// <summary>
    /// Uses the same rules as IsValid but does not stop early. It adds this part once per missing
    /// source feature, so a part lacking two datum features is added twice. Nothing is added when
    /// no part is set.
    /// </summary>
    public override void InvalidAssemblyComponents(bool isFirst, TaAssemblyObjectCollection invalids)
    {
      if(_part!=null)
      {
        if(isFirst)
        { 
          if(AssemblyMethod!=null)                      
            invalids.Add(this);
        }
        else
        {
          if(AssemblyMethod!=null)
          {
            if(AssemblyMethod.IsValid())
            {              
              for(int i=0; i<AssemblyMethod.Source.PrimaryFeatures.Count; i++)
              {
                if(!ContainsFeature(AssemblyMethod.Source.PrimaryFeatures[i].Feature))
                  invalids.Add(this);                  
              }
              for(int i=0; i<AssemblyMethod.Source.SecondaryFeatures.Count; i++)
              {
                if(!ContainsFeature(AssemblyMethod.Source.SecondaryFeatures[i].Feature))
                  invalids.Add(this);
              }
              for(int i=0; i<AssemblyMethod.Source.TertiaryFeatures.Count; i++)
              {
                if(!ContainsFeature(AssemblyMethod.Source.TertiaryFeatures[i].Feature))
                  invalids.Add(this);
              }
            }
            else
              invalids.Add(this);            
          }
          else
            invalids.Add(this);          
        }                    
      }
      return;
    }

    /// <summary>
    /// Adds every source and target feature of this part's assembly method to assyFeatures,
    /// skipping any already present, so repeated calls across components add no feature twice.
    /// </summary>
    public override void AssemblyMethodFeatures(GdtFeatureCollection assyFeatures)
    {
      if(AssemblyMethod!=null)
      {
        bool isUpDn;
        // Only the returned feature list is used here; the fresh default GeoPoint and the isUpDn
        // output play no further part.
        GdtFeatureCollection srcFeat = AssemblyMethod.AllSourceFeatures(new GeoPoint(), out isUpDn);
        for(int i=0; i<srcFeat.Count; i++)
        {
          if(!assyFeatures.Contains(srcFeat[i]))
            assyFeatures.Add(srcFeat[i]);
        }
        srcFeat = AssemblyMethod.AllTargetFeatures();
        for(int i=0; i<srcFeat.Count; i++)
        {
          if(!assyFeatures.Contains(srcFeat[i]))
            assyFeatures.Add(srcFeat[i]);
        }        
      }
    }

    /// <summary>
    /// Appends the method once if the feature is among its sources and again if it is among its
    /// targets, so a feature on both sides lists the method twice.
    /// </summary>
    internal override void AssemblyMethodsForFeature(GdtFeature feature, List<TaAssemblyMethod> methods)
    {
      if(AssemblyMethod!=null)
      {
        bool isUpDn;
        GdtFeatureCollection srcFeat = AssemblyMethod.AllSourceFeatures(new GeoPoint(), out isUpDn);
        if(srcFeat.Contains(feature))
        {
          methods.Add(AssemblyMethod);
        }
        if(AssemblyMethod.AllTargetFeatures().Contains(feature))
        {
          methods.Add(AssemblyMethod);
        }                
      }
    }
      
    /// <summary>
    /// Compares exact runtime types, so an instance of a subclass of the requested type does not
    /// match.
    /// </summary>
    internal override bool ContainsFeatureType(Type feature)
    {
      bool foundType = false;
      foreach(GdtFeature feat in _part.Features)
      {
        if(feat.GetType().Equals(feature))
        {
          foundType = true;
          break;
        }
      }
      return foundType;
    }

    #region ICloneable Members

    /// <summary>
    /// A shallow copy: the clone shares the part, method, transform and name. It gets its own
    /// verification object, which the Part setter points at the shared part.
    /// </summary>
    public override object Clone()
    {
      TaPart clone = new TaPart();
      clone.Part = Part;      
      clone.AssemblyMethod = AssemblyMethod;     
      clone.Transform = Transform;
      clone.Name = Name;           
      return clone;      
    }

    #endregion
  }
}
