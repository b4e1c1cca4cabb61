using System;
using System.Runtime.InteropServices;
using PrizMetrik.Geometry;
using PrizMetrik.GdtAnalysis;


namespace SolidWorks.ToleranceAnalysisMinMax
{
  /// <summary>
  /// One feature of a part taking part in an assembly method (a mate), with how it mates:
  /// floating (fastener clearance), fastener diameter, and for a tangent mate the point
  /// and direction of tangency.
  /// </summary>
  [Guid("BCE33850-2628-47ED-BC9E-9D280635657C")]
  public class TaAssemblyPartFeature
  {
    public TaAssemblyPartFeature()
    {
    }

    private TaPart _part;
    public TaPart Part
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

    private bool _isFloating;
    public bool IsFloating
    {
      get { return _isFloating; }
      set { _isFloating = value; }
    }

    private double _fastenerDiameter;
    public double FastenerDiameter
    {
      get { return _fastenerDiameter; }
      set { _fastenerDiameter = value; }
    }

    /// <summary>
    /// IsTangent, TangentPoint and TangentVector have no setters. SetTangentMate sets all three in
    /// one call so they cannot drift apart.
    /// </summary>
    private bool _isTangent;
    public bool IsTangent
    {
      get { return _isTangent; }
    }

    private GeoPoint _tangentPoint;
    /// <summary>
    /// The point of tangency, in the part's coordinates.
    /// </summary>
    public GeoPoint TangentPoint
    {
      get { return _tangentPoint; }
    }

    private GeoVector _tangentVector;
    /// <summary>
    /// The direction of the tangent mate at TangentPoint, in the part's coordinates.
    /// </summary>
    public GeoVector TangentVector
    {
      get { return _tangentVector; }
    }

    /// <summary>
    /// Sets whether the feature mates by tangency, and where (point and direction).
    /// </summary>
    public void SetTangentMate(bool isTangent, GeoPoint tangentPoint, GeoVector tangentVector)
    {
      // Nothing ties the point and vector to isTangent: a non-tangent mate can carry them, and a
      // tangent one can be given null.
      _isTangent = isTangent;
      _tangentPoint = tangentPoint;
      _tangentVector = tangentVector;
    }
  }
}
