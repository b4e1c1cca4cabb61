/*
 * Computes a size or overlap value between two round features of a measurement, and as it does so
 * adds nominal shift and movement to the assembly features involved. The From feature gives an
 * axis line and the To feature a center point, both taken from actual geometry. A feature's size
 * is its assembly feature's minimum size when that size can change, and otherwise its actual
 * diameter. The method changes the assembly features passed in, so calling it twice for one
 * measurement adds the shifts twice.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using PrizMetrik.GdtAnalysis;
using PrizMetrik.Geometry;

namespace SolidWorks.ToleranceAnalysisMinMax
{
  [Guid("7E0587D3-2307-4065-825B-D6FA7C7A5268")]
  public partial class TaComputation
  {
    private static GdtDistanceBetween _distb = new GdtDistanceBetween();
    private static GdtPoint _fromGdtPoint = new GdtPoint();
    private static GdtPoint _toGdtPoint = new GdtPoint();

    /// <summary>
    /// Returns 0 when either feature is neither a GdtCircle nor a GdtCylinder, because the line or
    /// the point then stays null and the distance step is skipped.
    /// </summary>
    private double MaxFastenerCalculation(TaComputeType type, TaMeasurement measurement, TaAssemblyFeature assyfeatfrom, TaAssemblyFeature assyfeatto)
    {
      double theResult = 0.0;
      double FromFeatureSize = 0, ToFeatureSize = 0;
      GeoLine FromGdtLine = null;
      GeoPoint ToGdtPoint = null;
      double fromNominal = 0, fromMovementDistance = 0;
      double toNominal = 0, toMovementDistance = 0;

      if (measurement.FromFeature is GdtCircle)
      {
        GdtCircle FromCire = measurement.FromFeature as GdtCircle;

        GeoCircle item = ((GdtSimpleCircle)FromCire).GetActCircle();
        FromGdtLine = new GeoLine();
        // The actual circle's center and axis direction define the From line, which the distance
        // test below measures against.
        FromGdtLine.XYZIJK(item.X, item.Y, item.Z, item.I, item.J, item.K);

        item = ((GdtSimpleCircle)FromCire).GetNomCircle();
        double fromNominalSize = item.R * 2;

        if (assyfeatfrom != null && assyfeatfrom.CanChangeSize)
        {
          // With a size range, the feature is taken at its minimum size. fromNominal is half the
          // offset of the mid size from the nominal diameter, and the movement is a quarter of the
          // range. Example: min 10.0, max 10.2 and nominal diameter 10 give fromNominal 0.05 and
          // fromMovementDistance 0.05.
          FromFeatureSize = assyfeatfrom.MinimumSize;
          fromNominal = ((assyfeatfrom.MaximumSize + assyfeatfrom.MinimumSize) / 2 - fromNominalSize) / 2;
          fromMovementDistance = (assyfeatfrom.MaximumSize - assyfeatfrom.MinimumSize) / 4;
        }
        else
        {
          item = ((GdtSimpleCircle)FromCire).GetActCircle();
          FromFeatureSize = item.R * 2;
        }
      }
      else if (measurement.FromFeature is GdtCylinder)
      {
        // Same derivation as the circle branch, using the cylinder's axis and radius.
        GdtCylinder FromCylinder = measurement.FromFeature as GdtCylinder;

        GeoCylinder item = ((GdtSimpleCylinder)FromCylinder).GetActCylinder();
        FromGdtLine = new GeoLine();
        FromGdtLine.XYZIJK(item.X, item.Y, item.Z, item.I, item.J, item.K);

        item = ((GdtSimpleCylinder)FromCylinder).GetNomCylinder();
        double fromNominalSize = item.R * 2;

        if (assyfeatfrom != null && assyfeatfrom.CanChangeSize)
        {
          FromFeatureSize = assyfeatfrom.MinimumSize;
          fromNominal = ((assyfeatfrom.MaximumSize + assyfeatfrom.MinimumSize) / 2 - fromNominalSize) / 2;
          fromMovementDistance = (assyfeatfrom.MaximumSize - assyfeatfrom.MinimumSize) / 4;
        }
        else
        {
          item = ((GdtSimpleCylinder)FromCylinder).GetActCylinder();
          FromFeatureSize = item.R * 2;
        }
      }

      if (measurement.ToFeature is GdtCircle)
      {
        GdtCircle ToCircle = measurement.ToFeature as GdtCircle;

        GeoCircle item = ((GdtSimpleCircle)ToCircle).GetActCircle();
        // Only the center of the To feature is used; its axis direction plays no part.
        ToGdtPoint = new GeoPoint(item.X, item.Y, item.Z);

        item = ((GdtSimpleCircle)ToCircle).GetNomCircle();
        double toNominalSize = item.R * 2;

        // Same size rules as for the From feature: minimum size with nominal and movement offsets
        // when the size can change, otherwise the actual diameter.
        if (assyfeatto != null && assyfeatto.CanChangeSize)
        {
          ToFeatureSize = assyfeatto.MinimumSize;
          toNominal = ((assyfeatto.MaximumSize + assyfeatto.MinimumSize) / 2 - toNominalSize) / 2;
          toMovementDistance = (assyfeatto.MaximumSize - assyfeatto.MinimumSize) / 4;
        }
        else
        {
          item = ((GdtSimpleCircle)ToCircle).GetActCircle();
          ToFeatureSize = item.R * 2;
        }
      }
      else if (measurement.ToFeature is GdtCylinder)
      {
        GdtCylinder ToCylinder = measurement.ToFeature as GdtCylinder;

        GeoCylinder item = ((GdtSimpleCylinder)ToCylinder).GetActCylinder();
        ToGdtPoint = new GeoPoint(item.X, item.Y, item.Z);

        item = ((GdtSimpleCylinder)ToCylinder).GetNomCylinder();
        double toNominalSize = item.R * 2;

        if (assyfeatto != null && assyfeatto.CanChangeSize)
        {
          ToFeatureSize = assyfeatto.MinimumSize;
          toNominal = ((assyfeatto.MaximumSize + assyfeatto.MinimumSize) / 2 - toNominalSize) / 2;
          toMovementDistance = (assyfeatto.MaximumSize - assyfeatto.MinimumSize) / 4;
        }
        else
        {
          item = ((GdtSimpleCylinder)ToCylinder).GetActCylinder();
          ToFeatureSize = item.R * 2;
        }
      }

      if ((FromGdtLine != null) && (ToGdtPoint != null))
      {
        double dist = FromGdtLine.Distance(ToGdtPoint);
        // Slip fit holds when the difference of radii exceeds the axis-to-center distance, so the
        // smaller feature lies within the larger. Example: sizes 10 and 6 with dist 1 give |5 − 3|
        // − 1 = 1 > 0, so the result is the smaller size, 6.
        if ((Math.Abs(FromFeatureSize / 2 - ToFeatureSize / 2) - dist) > 0) //"Slip Fit" condition
          {
          theResult = Math.Min(FromFeatureSize, ToFeatureSize);

          // Only the smaller feature is charged. From is charged when it is non-null and strictly
          // smaller; otherwise To is charged if it is present, so equal sizes go to To. Movement
          // adds the nominal shift on top of the quarter-range movement, and ChainReferences
          // counts how many times the feature was charged.
          if (assyfeatfrom != null & FromFeatureSize < ToFeatureSize)
          {
            assyfeatfrom.NominalShift += fromNominal;
            assyfeatfrom.MovementDistance += fromMovementDistance + fromNominal;
            assyfeatfrom.ChainReferences++;
          }
          else if (assyfeatto != null)
          {
            assyfeatto.NominalShift += toNominal;
            assyfeatto.MovementDistance += toMovementDistance + toNominal;
            assyfeatto.ChainReferences++;
          }
        }
        else
        {
          // Otherwise the result is the sum of the radii minus the distance. Example: sizes 10 and
          // 6 with dist 3 fail the slip test (2 − 3 < 0) and give 5 + 3 − 3 = 5.
          theResult = FromFeatureSize / 2 + ToFeatureSize / 2 - dist;

          // Both assembly features are charged here, and only when both are non-null; if either is
          // null, neither is updated.
          if (assyfeatfrom != null & assyfeatto != null)
          {
            assyfeatfrom.NominalShift += fromNominal;
            assyfeatfrom.MovementDistance += fromMovementDistance + fromNominal;
            assyfeatfrom.ChainReferences++;
            assyfeatto.NominalShift += toNominal;
            assyfeatto.MovementDistance += toMovementDistance + toNominal;
            assyfeatto.ChainReferences++;
          }
        }
      }

      return theResult;
    }
  }
}
