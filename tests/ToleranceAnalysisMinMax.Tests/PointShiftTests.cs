using PrizMetrik.GdtAnalysis;
using PrizMetrik.Geometry;
using SolidWorks.ToleranceAnalysisMinMax;
using Xunit;

namespace ToleranceAnalysisMinMax.Tests
{
    /// <summary>
    /// A point P at (20, 10, 5) on a plate with datums A (Bottom, z = 0), B (Left, x = 0) and C (Front, y = 0),
    /// located by a distance from Left of 20 +/- 0.5 along x and by a position of diameter 0.2 to A|B|C with a
    /// cylindrical zone. The distance comes first among the x controls, so PointShift gets it as tol1 and the
    /// position as tol2; the position half-zone 0.1 is the smaller of the two (0.5), so it is the one that binds.
    /// The measurement runs from Left to P along x: nominal 20, worst case 20 +/- 0.1.
    /// </summary>
    public class PointShiftTests
    {
        [Fact]
        public void PointByLooseDistanceAndTighterPositionMovesByThePositionHalfZone()
        {
            TaToleranceAnalysisResult result = Evaluate(0.5, Position(0.2));

            Assert.Equal(TaToleranceAnalysisStatus.Successful, result.Status);
            Assert.Equal(20.0, result.NominalValue, 9);
            Assert.Equal(19.9, result.MinimumValue, 9);
            Assert.Equal(20.1, result.MaximumValue, 9);
        }

        [Fact]
        public void PointByLooseDistanceAndTighterCompositePositionMovesByTheUpperTierHalfZone()
        {
            TaToleranceAnalysisResult result = Evaluate(0.5, CompositePosition(0.2, 0.1));

            Assert.Equal(19.9, result.MinimumValue, 9);
            Assert.Equal(20.1, result.MaximumValue, 9);
        }

        private static GdtWithDatums Position(double tolerance)
        {
            GdtPosition position = new GdtPosition();
            position.Name = "PointPosition";
            position.ZoneType = GdtPosition.GdtPositionZoneType.Cylindrical;
            position.Tolerance = tolerance;
            return position;
        }

        private static GdtWithDatums CompositePosition(double upper, double lower)
        {
            GdtCompositePosition position = new GdtCompositePosition();
            position.Name = "PointPosition";
            position.ZoneType = GdtPosition.GdtPositionZoneType.Cylindrical;
            position.Tolerance = upper;
            position.ToleranceLowerTier = lower;
            return position;
        }

        private static TaToleranceAnalysisResult Evaluate(double distanceTolerance, GdtWithDatums position)
        {
            GdtPart part = new GdtPart();
            part.Name = "Plate";
            GdtPlane bottom = Plane(part, "Bottom", 0, 0, -1);
            GdtPlane left = Plane(part, "Left", -1, 0, 0);
            GdtPlane front = Plane(part, "Front", 0, -1, 0);
            GdtPoint point = new GdtPoint();
            point.Name = "P";
            point.SetNomPoint(new GeoPoint(20, 10, 5));
            point.SetNomVector(new GeoUnitVector(1, 0, 0));
            part.Features.Add(point);
            GdtDatum a = Datum(part, "A", bottom);
            GdtDatum b = Datum(part, "B", left);
            GdtDatum c = Datum(part, "C", front);

            GdtDistanceBetween distance = new GdtDistanceBetween();
            distance.Name = "FromLeft";
            distance.OriginFeature = left;
            distance.Feature = point;
            distance.Nominal = 20;
            distance.PlusTolerance = distanceTolerance;
            distance.MinusTolerance = distanceTolerance;
            part.Annotations.Add(distance);

            position.Feature = point;
            position.SetPrimaryDatums(Tier(a));
            position.SetSecondaryDatums(Tier(b));
            position.SetTertiaryDatums(Tier(c));
            part.Annotations.Add(position);

            TaPart plate = new TaPart();
            plate.Name = "Plate";
            plate.Part = part;
            TaToleranceAnalysis analysis = new TaToleranceAnalysis();
            analysis.Assembly = Blocks.Assembly(plate);

            TaMeasurement measurement = new TaMeasurement();
            measurement.Name = "LeftToP";
            measurement.SetFromFeature(plate, left, null, null);
            measurement.SetToFeature(plate, point, null, null);
            measurement.Direction = new GeoUnitVector(1, 0, 0);
            return analysis.Evaluate(measurement);
        }

        private static GdtPlane Plane(GdtPart part, string name, double i, double j, double k)
        {
            GdtPlane plane = new GdtPlane();
            plane.Name = name;
            GeoPlane geometry = new GeoPlane();
            geometry.XYZIJK(0, 0, 0, i, j, k);
            plane.SetNomPlane(geometry);
            part.Features.Add(plane);
            return plane;
        }

        private static GdtDatum Datum(GdtPart part, string name, GdtFeature feature)
        {
            GdtDatum datum = new GdtDatum();
            datum.Name = name;
            datum.Feature = feature;
            part.Annotations.Add(datum);
            return datum;
        }

        private static GdtAppliedDatumCollection Tier(GdtDatum datum)
        {
            GdtAppliedDatumCollection tier = new GdtAppliedDatumCollection();
            tier.Add(new GdtAppliedDatum(datum, GdtMCM.GdtNoMCM));
            return tier;
        }
    }
}
