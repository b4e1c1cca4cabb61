using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using PrizMetrik.Geometry;
using PrizMetrik.GdtAnalysis;
using PrizMetrik.GdtAnalysisSupport;


namespace SolidWorks.ToleranceAnalysisMinMax
{
  /// <summary>
  /// One side (source or target) of an assembly method: the mating features taken as
  /// primary, secondary and tertiary datums, and what TaAssemblyMethod.InitializeForUsage
  /// and the computation derive from them (tangent mates, V-blocks, substitute contact
  /// points of the secondary plane).
  /// </summary>
  [Guid("D76F25A5-7E33-409E-BA1E-7C1EFB080FC7")]
  public class TaAssemblyPartFeatures
  {
    /// <summary>
    /// How the secondary datum plane meets its mate.
    /// </summary>
    public enum eSecondaryCondition
    {
      /// <summary>The planes face each other; the whole plane is the datum.</summary>
      Normal,
      /// <summary>The plane's normal points the same way as its mate's: the datum is the plane turned over.</summary>
      SecPlaneSameNormal,
      /// <summary>The planes face each other but meet only at some boundary points: those points are the datum.</summary>
      SecPlaneOppNormalEnclosed
    }

    /// <summary>
    /// How the tertiary datum plane meets its mate (as eSecondaryCondition).
    /// </summary>
    public enum eTertiaryCondition
    {
      Normal,
      TerPlaneSameNormal,
      TerPlaneOppNormalEnclosed
    }

    public TaAssemblyPartFeatures()
    {
    }

    private TaAssemblyPartFeatureCollection _primaryFeatures = new TaAssemblyPartFeatureCollection();
    public TaAssemblyPartFeatureCollection PrimaryFeatures
    {
      get { return _primaryFeatures; }
    }

    private TaAssemblyPartFeatureCollection _secondaryFeatures = new TaAssemblyPartFeatureCollection();
    public TaAssemblyPartFeatureCollection SecondaryFeatures
    {
      get { return _secondaryFeatures; }
    }

    private TaAssemblyPartFeatureCollection _tertiaryFeatures = new TaAssemblyPartFeatureCollection();
    public TaAssemblyPartFeatureCollection TertiaryFeatures
    {
      get { return _tertiaryFeatures; }
    }

    /// <summary>
    /// Starts Normal, so a new side uses the whole secondary plane as its datum.
    /// </summary>
    private eSecondaryCondition _secondaryCondition = eSecondaryCondition.Normal;
    public eSecondaryCondition SecondaryCondition
    {
      get { return _secondaryCondition; }
      set { _secondaryCondition = value; }
    }

    private eTertiaryCondition _tertiaryCondition = eTertiaryCondition.Normal;
    public eTertiaryCondition TertiaryCondition
    {
      get { return _tertiaryCondition; }
      set { _tertiaryCondition = value; }
    }

    private bool _hasTangent;
    /// <summary>
    /// True when one of the features mates by tangency (set by TaAssemblyMethod.InitializeForUsage).
    /// </summary>
    public bool HasTangent
    {
      get { return _hasTangent; }
      set { _hasTangent = value; }
    }

    #region Tangent mates

    private TaAssemblyPartFeatureCollection _planeAsTangentLine = new TaAssemblyPartFeatureCollection();
    /// <summary>
    /// Features of this side that touch their mate along a line (a plane against a line or
    /// cylinder, or a tangent cylinder against a plane). PlaneTangentLines holds, at the
    /// same index, the mating feature of the other side.
    /// </summary>
    public TaAssemblyPartFeatureCollection PlaneAsTangentLine
    {
      get { return _planeAsTangentLine; }
    }

    /// <summary>
    /// Paired by index with PlaneAsTangentLine. Add to both together, or every later pair shifts.
    /// </summary>
    private GdtFeatureCollection _planeTangentLines = new GdtFeatureCollection();
    /// <summary>
    /// The other side's feature (intersect line, cylinder or plane) mating the
    /// PlaneAsTangentLine feature of the same index.
    /// </summary>
    public GdtFeatureCollection PlaneTangentLines
    {
      get { return _planeTangentLines; }
    }

    private TaAssemblyPartFeatureCollection _tangentVBlock = new TaAssemblyPartFeatureCollection();
    /// <summary>
    /// Features of this side in a V-block: one cylinder tangent to two or more non-parallel
    /// planes. On the planes' side TangentVBlockCylinders holds, at the same index, the
    /// other side's cylinder; on the cylinder's side TangentVBlockPlanes holds the other
    /// side's plane.
    /// </summary>
    public TaAssemblyPartFeatureCollection TangentVBlock
    {
      get { return _tangentVBlock; }
    }

    /// <summary>
    /// Add together with the matching TangentVBlock entry so the indexes stay paired; the same
    /// holds for TangentVBlockPlanes.
    /// </summary>
    private List<GdtSimpleCylinder> _tangentVBlockCylinders = new List<GdtSimpleCylinder>();
    public List<GdtSimpleCylinder> TangentVBlockCylinders
    {
      get { return _tangentVBlockCylinders; }
    }

    private List<GdtSimplePlane> _tangentVBlockPlanes = new List<GdtSimplePlane>();
    public List<GdtSimplePlane> TangentVBlockPlanes
    {
      get { return _tangentVBlockPlanes; }
    }

    #endregion

    #region Boundary points

    /// <summary>
    /// Used only when it holds at least one point; an empty collection counts as no substitute.
    /// </summary>
    private GeoPointCollection _substituteSecondaryBoundaryPoints = new GeoPointCollection();
    /// <summary>
    /// The boundary points of the secondary plane, in the plane's own coordinates, that
    /// alone meet the mating plane. Used while SecondaryCondition is SecPlaneOppNormalEnclosed.
    /// </summary>
    public GeoPointCollection SubstituteSecondaryBoundaryPoints
    {
      get { return _substituteSecondaryBoundaryPoints; }
    }

    /// <summary>
    /// The points that stand for the secondary datum plane's boundary: the substitute points
    /// while the plane meets its mate only there (SecPlaneOppNormalEnclosed), else null
    /// (the plane's own boundary points apply).
    /// </summary>
    public GeoPointCollection GetComputedSubstituteSecondaryBoundaryPoints()
    {
      GeoPointCollection result = null;
      // Both tests matter. SetPlaneHighPoints clears the plane's boundary points for any non-null
      // substitute, so an empty collection here would leave the plane with no points and no
      // comparison points. Null keeps the plane's own points.
      if (_secondaryCondition == eSecondaryCondition.SecPlaneOppNormalEnclosed &&
        _substituteSecondaryBoundaryPoints.Count > 0)
      {
        // Copied so the plane's boundary, which takes these points, shares no GeoPoint with this
        // object.
        result = CopyPoints(_substituteSecondaryBoundaryPoints);
      }
      return result;
    }

    /// <summary>
    /// As GetComputedSubstituteSecondaryBoundaryPoints, for the tertiary datum plane. The
    /// computation substitutes points for the secondary plane only, so the tertiary plane's
    /// own boundary points always apply: null.
    /// </summary>
    public GeoPointCollection GetComputedSubstituteTertiaryBoundaryPoints()
    {
      return null;
    }

    /// <summary>
    /// The boundary points of the secondary datum plane made ready to be set as its high
    /// points with the part transform trf: TaComputation.SetHighPoints places each point
    /// with trf (or, when trf is null, with the plane's own accumulated transform), so the
    /// points are handed over in the plane's coordinates, as new points, never the plane's
    /// own collection (SetHighPoints clears the plane's boundary points before adding these).
    /// </summary>
    public GeoPointCollection TransformSecondaryBoundaryPoints(GeoTransform trf, GeoPointCollection points)
    {
      return CopyPoints(points);
    }

    /// <summary>
    /// As TransformSecondaryBoundaryPoints, for the tertiary datum plane.
    /// </summary>
    public GeoPointCollection TransformTertiaryBoundaryPoints(GeoTransform trf, GeoPointCollection points)
    {
      return CopyPoints(points);
    }

    /// <summary>
    /// Null in gives null; an empty collection gives a new empty one. Each point is rebuilt from X,
    /// Y and Z, so the copy shares no GeoPoint with the source.
    /// </summary>
    private static GeoPointCollection CopyPoints(GeoPointCollection points)
    {
      GeoPointCollection copy = null;
      if (points != null)
      {
        copy = new GeoPointCollection();
        foreach (GeoPoint pt in points)
        {
          copy.Add(new GeoPoint(pt.X, pt.Y, pt.Z));
        }
      }
      return copy;
    }

    #endregion

    /// <summary>
    /// True when this side can locate a part: it has primary features, tertiary ones only
    /// after secondary ones, and each feature belongs to the part it names.
    /// </summary>
    public bool IsValid()
    {
      // Tertiary features need secondary ones. For example, primary 1, secondary 0, tertiary 1
      // fails, and primary 1, secondary 1, tertiary 0 passes. No primary always fails.
      bool valid = _primaryFeatures.Count > 0 &&
        (_tertiaryFeatures.Count == 0 || _secondaryFeatures.Count > 0);
      // Each check runs only while the earlier ones passed.
      valid = valid && AreValid(_primaryFeatures);
      valid = valid && AreValid(_secondaryFeatures);
      valid = valid && AreValid(_tertiaryFeatures);
      return valid;
    }

    private static bool AreValid(TaAssemblyPartFeatureCollection features)
    {
      bool valid = true;
      // An empty collection passes; the loop stops at the first failing entry.
      for (int i = 0; valid && i < features.Count; i++)
      {
        TaAssemblyPartFeature pf = features[i];
        // Null entries fail rather than throw. The feature must be in the feature list of the part
        // it names, so a feature of another part fails.
        valid = pf != null && pf.Feature != null && pf.Part != null && pf.Part.Part != null &&
          pf.Part.Part.Features.Contains(pf.Feature);
      }
      return valid;
    }
  }
}
