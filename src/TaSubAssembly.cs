/*
 * Groups child components, which are parts or nested subassemblies, into one node of the assembly
 * tree and applies the part rules recursively. Children are checked in order: the first with
 * isFirst true, each later one with false. Feature lookups search the children, so the node's own
 * assembly method is checked against features owned anywhere below it. Feature and method
 * collection handle this node's method first and then each child. Cloning copies the child list
 * but not the children themselves.
 */
using System;
using System.Collections.Generic;
using PrizMetrik.Geometry;
using PrizMetrik.GdtAnalysis;
using PrizMetrik.GdtAnalysisSupport;
using System.Runtime.InteropServices;

namespace SolidWorks.ToleranceAnalysisMinMax
{
  [Guid("6B5503C1-5AC0-4CF6-9440-B86324E04101")]  // Unique GUID for the clas
  public class TaSubAssembly : TaAssemblyObject, ICloneable
  {
    /// <summary>
    /// Order matters here: the child at index 0 is treated as the first component during validation
    /// and reporting.
    /// </summary>
    TaAssemblyObjectCollection _subparts = new TaAssemblyObjectCollection();

    public TaSubAssembly()
      : base()
    {
    }

    public TaAssemblyObjectCollection SubParts
    {
      get
      {
        return _subparts;
      }
    }


    /// <summary>
    /// An empty subassembly is never valid. All children must pass first. The node then follows the
    /// part rule: in first position it needs no method; in any later position it needs a valid
    /// method whose source datum features are found among the children.
    /// </summary>
    public override bool IsValid(bool isFirst)
    {
      bool res = false;

      if (_subparts.Count > 0)
      {
        res = true;
        // subparts validation division: the first one is with respect 
        // to former parent component, others with respect to first one
        for (int i = 0; res && i < _subparts.Count; i++)
          res = _subparts[i].IsValid(i == 0);
        if (res)
        {
          if (isFirst)
          { 
            res = AssemblyMethod == null;
          }
          else
          {
            if (AssemblyMethod != null && AssemblyMethod.IsValid())
            {
              res = true;
              for (int i = 0; res && i < AssemblyMethod.Source.PrimaryFeatures.Count; i++)
              {
                if (!ContainsFeature(AssemblyMethod.Source.PrimaryFeatures[i].Feature))
                  res = false;
              }
              for (int i = 0; res && i < AssemblyMethod.Source.SecondaryFeatures.Count; i++)
              {
                if (!ContainsFeature(AssemblyMethod.Source.SecondaryFeatures[i].Feature))
                  res = false;
              }
              for (int i = 0; res && i < AssemblyMethod.Source.TertiaryFeatures.Count; i++)
              {
                if (!ContainsFeature(AssemblyMethod.Source.TertiaryFeatures[i].Feature))
                  res = false;
              }
            }
            else
              res = false;
          }
        }
      }
      return res;
    }

    /// <summary>
    /// Returns true as soon as any child, searched in order, owns the feature; returns false when
    /// there are no children.
    /// </summary>
    public override bool ContainsFeature(GdtFeature feature)
    {
      bool res = false;

      for (int i = 0; !res && i < _subparts.Count; i++)
        res = _subparts[i].ContainsFeature(feature);

      return res;
    }



    /// <summary>
    /// Every child reports its own problems first. IsValid then re-checks this node together with
    /// its children. A node that fails only because of a child is added only if its own method is
    /// present in first position, or is missing, invalid or lacking a source feature in a later
    /// position.
    /// </summary>
    public override void InvalidAssemblyComponents(bool isFirst, TaAssemblyObjectCollection invalids)
    {
      if (_subparts.Count > 0)
      {
        for (int i = 0; i < _subparts.Count; i++)
          _subparts[i].InvalidAssemblyComponents(i == 0, invalids);
        if (!IsValid(isFirst))
        {
          if (isFirst)
          { 
            if (AssemblyMethod != null)
              invalids.Add(this);
          }
          else
          {
            if (AssemblyMethod != null)
            {
              if (AssemblyMethod.IsValid())
              {
                for (int i = 0; i < AssemblyMethod.Source.PrimaryFeatures.Count; i++)
                {
                  if (!ContainsFeature(AssemblyMethod.Source.PrimaryFeatures[i].Feature))
                    invalids.Add(this);
                }
                for (int i = 0; i < AssemblyMethod.Source.SecondaryFeatures.Count; i++)
                {
                  if (!ContainsFeature(AssemblyMethod.Source.SecondaryFeatures[i].Feature))
                    invalids.Add(this);
                }
                for (int i = 0; i < AssemblyMethod.Source.TertiaryFeatures.Count; i++)
                {
                  if (!ContainsFeature(AssemblyMethod.Source.TertiaryFeatures[i].Feature))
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
      }
      return;
    }

    /// <summary>
    /// Adds this node's own source and target features, then recurses so that each child adds its
    /// features to the same collection.
    /// </summary>
    public override void AssemblyMethodFeatures(GdtFeatureCollection assyFeatures)
    {
      if (AssemblyMethod != null)
      {
        bool isUpDn;
        GdtFeatureCollection srcFeat = AssemblyMethod.AllSourceFeatures(new GeoPoint(), out isUpDn);
        for (int i = 0; i < srcFeat.Count; i++)
        {
          if (!assyFeatures.Contains(srcFeat[i]))
            assyFeatures.Add(srcFeat[i]);
        }
        srcFeat = AssemblyMethod.AllTargetFeatures();
        for (int i = 0; i < srcFeat.Count; i++)
        {
          if (!assyFeatures.Contains(srcFeat[i]))
            assyFeatures.Add(srcFeat[i]);
        }
      }
      if (_subparts.Count > 0)
      {
        for (int i = 0; i < _subparts.Count; i++)
          _subparts[i].AssemblyMethodFeatures(assyFeatures);
      }
    }

    /// <summary>
    /// Checks this node's own method first, then each child's, so methods are appended from the top
    /// of the tree downward.
    /// </summary>
    internal override void AssemblyMethodsForFeature(GdtFeature feature, List<TaAssemblyMethod> methods)
    {
      if (AssemblyMethod != null)
      {
        bool isUpDn;
        GdtFeatureCollection srcFeat = AssemblyMethod.AllSourceFeatures(new GeoPoint(), out isUpDn);
        if (srcFeat.Contains(feature))
        {
          methods.Add(AssemblyMethod);
        }
        if (AssemblyMethod.AllTargetFeatures().Contains(feature))
        {
          methods.Add(AssemblyMethod);
        }
      }
      if (_subparts.Count > 0)
      {
        for (int i = 0; i < _subparts.Count; i++)
          _subparts[i].AssemblyMethodsForFeature(feature, methods);
      }
    }

    /// <summary>
    /// Asks the children in order and stops at the first match; with no children the result is
    /// false.
    /// </summary>
    internal override bool ContainsFeatureType(Type feature)
    {
      bool foundType = false;

      for (int i = 0; !foundType && i < _subparts.Count; i++)
      {
        foundType = _subparts[i].ContainsFeatureType(feature);
      }
      return foundType;
    }

    #region ICloneable Members

    /// <summary>
    /// The clone holds the same child objects, not copies, so a change to a child through either
    /// tree shows in both. Only the child list itself is new.
    /// </summary>
    public override object Clone()
    {
      TaSubAssembly clone = new TaSubAssembly();      
      clone.AssemblyMethod = AssemblyMethod;
      clone.Name = Name;
      for (int i = 0; i < SubParts.Count; i++)
        clone.SubParts.Add(SubParts[i]);
      return clone;
    }
    #endregion
  }
}
