using PrizMetrik.GdtAnalysis;
using PrizMetrik.GdtAnalysisSupport;
using PrizMetrik.Geometry;
using SolidWorks.ToleranceAnalysisMinMax;
using Xunit;

namespace ToleranceAnalysisMinMax.Tests
{
    /// <summary>
    /// Point-like features of one plate with datums A (Bottom, z = 0), B (Left, x = 0) and C (Front, y = 0),
    /// located by distances and by a cylindrical position to A|B|C, measured along x.
    /// </summary>
    public class PointShiftTests
    {
        /// <summary>
        /// A point P at (20, 10, 5), 20 +/- 0.5 from Left, with a position of diameter 0.2. The distance comes first
        /// among the x controls, so PointShift gets it as tol1 and the position as tol2; the position half-zone 0.1
        /// is the smaller, so it binds: 20 +/- 0.1.
        /// </summary>
        [Fact]
        public void PointByLooseDistanceAndTighterPositionMovesByThePositionHalfZone()
        {
            TaToleranceAnalysisResult result = PointFromLeft(Position(0.2));

            Assert.Equal(TaToleranceAnalysisStatus.Successful, result.Status);
            Assert.Equal(20.0, result.NominalValue, 9);
            Assert.Equal(19.9, result.MinimumValue, 9);
            Assert.Equal(20.1, result.MaximumValue, 9);
        }

        [Fact]
        public void PointByLooseDistanceAndTighterCompositePositionMovesByTheUpperTierHalfZone()
        {
            GdtCompositePosition position = new GdtCompositePosition();
            position.ZoneType = GdtPosition.GdtPositionZoneType.Cylindrical;
            position.Tolerance = 0.2;
            position.ToleranceLowerTier = 0.1;

            TaToleranceAnalysisResult result = PointFromLeft(position);

            Assert.Equal(19.9, result.MinimumValue, 9);
            Assert.Equal(20.1, result.MaximumValue, 9);
        }

        /// <summary>
        /// Spheres S1 at x = 10 and S2 at x = 30 form a pattern with a position of diameter 0.2. S1 is also
        /// 5 +/- 0.05 from a Step that is 5 +/- 0.1 from Left, and 10 +/- 0.05 from Front. The distances come before
        /// the position, so S1's chosen controls are (S1x, S1y, pattern position): the pattern is only the third.
        /// </summary>
        [Fact]
        public void PatternReachedOnlyAsThirdControlLendsItsOriginToTheOtherMember()
        {
            GdtPart part = Plate();
            GdtPlane step = Plane(part, "Step", 5, -1, 0, 0);
            GdtSphere s1 = Sphere(part, "S1", 10);
            GdtSphere s2 = Sphere(part, "S2", 30);
            GdtPattern pattern = new GdtPattern();
            pattern.Name = "Pattern";
            GdtAppliedFeatureCollection members = new GdtAppliedFeatureCollection();
            members.Add(new GdtAppliedFeature(s1, GdtActualNominal.Nominal));
            members.Add(new GdtAppliedFeature(s2, GdtActualNominal.Nominal));
            pattern.SetSubFeatures(members);
            part.Features.Add(pattern);
            Distance(part, part.Features["Left"], step, 5, 0.1, new GeoUnitVector(1, 0, 0));
            Distance(part, step, s1, 5, 0.05, new GeoUnitVector(1, 0, 0));
            Distance(part, part.Features["Front"], s1, 10, 0.05, new GeoUnitVector(0, 1, 0));
            Locate(part, Position(0.2), pattern);

            TaToleranceAnalysisResult result = Evaluate(part, s1, s2);

            // S2 takes the pattern's origin transform from S1 (the Step shift), so the Step's 0.1 is counted
            // once: 20 +/- (0.1 + 0.05). Without the pattern in fromPatterns it was 20 +/- 0.25.
            Assert.Equal(TaToleranceAnalysisStatus.Successful, result.Status);
            Assert.Equal(20.0, result.NominalValue, 9);
            Assert.Equal(19.85, result.MinimumValue, 9);
            Assert.Equal(20.15, result.MaximumValue, 9);
        }

        private static GdtWithDatums Position(double tolerance)
        {
            GdtPosition position = new GdtPosition();
            position.ZoneType = GdtPosition.GdtPositionZoneType.Cylindrical;
            position.Tolerance = tolerance;
            return position;
        }

        private static TaToleranceAnalysisResult PointFromLeft(GdtWithDatums position)
        {
            GdtPart part = Plate();
            GdtPoint point = new GdtPoint();
            point.Name = "P";
            point.SetNomPoint(new GeoPoint(20, 10, 5));
            point.SetNomVector(new GeoUnitVector(1, 0, 0));
            part.Features.Add(point);
            Distance(part, part.Features["Left"], point, 20, 0.5, new GeoUnitVector(1, 0, 0));
            Locate(part, position, point);
            return Evaluate(part, part.Features["Left"], point);
        }

        private static TaToleranceAnalysisResult Evaluate(GdtPart part, GdtFeature from, GdtFeature to)
        {
            TaPart plate = new TaPart();
            plate.Name = "Plate";
            plate.Part = part;
            TaToleranceAnalysis analysis = new TaToleranceAnalysis();
            analysis.Assembly = Blocks.Assembly(plate);

            TaMeasurement measurement = new TaMeasurement();
            measurement.Name = "Along x";
            measurement.SetFromFeature(plate, from, null, null);
            measurement.SetToFeature(plate, to, null, null);
            measurement.Direction = new GeoUnitVector(1, 0, 0);
            return analysis.Evaluate(measurement);
        }

        /// <summary>The plate's planes Bottom, Left and Front as datums A, B and C, its first three annotations.</summary>
        private static GdtPart Plate()
        {
            GdtPart part = new GdtPart();
            part.Name = "Plate";
            Datum(part, "A", Plane(part, "Bottom", 0, 0, 0, -1));
            Datum(part, "B", Plane(part, "Left", 0, -1, 0, 0));
            Datum(part, "C", Plane(part, "Front", 0, 0, -1, 0));
            return part;
        }

        private static void Datum(GdtPart part, string name, GdtFeature feature)
        {
            GdtDatum datum = new GdtDatum();
            datum.Name = name;
            datum.Feature = feature;
            part.Annotations.Add(datum);
        }

        private static GdtPlane Plane(GdtPart part, string name, double x, double i, double j, double k)
        {
            GdtPlane plane = new GdtPlane();
            plane.Name = name;
            GeoPlane geometry = new GeoPlane();
            geometry.XYZIJK(x, 0, 0, i, j, k);
            plane.SetNomPlane(geometry);
            part.Features.Add(plane);
            return plane;
        }

        private static GdtSphere Sphere(GdtPart part, string name, double x)
        {
            GdtSphere sphere = new GdtSphere();
            sphere.Name = name;
            GeoSphere geometry = new GeoSphere();
            geometry.XYZR(x, 10, 5, 2);
            sphere.SetNomSphere(geometry);
            part.Features.Add(sphere);
            return sphere;
        }

        private static void Distance(GdtPart part, GdtFeature origin, GdtFeature feature, double nominal, double tolerance, GeoUnitVector direction)
        {
            GdtDistanceBetween distance = new GdtDistanceBetween();
            distance.Feature = feature;
            distance.OriginFeature = origin;
            distance.Nominal = nominal;
            distance.PlusTolerance = tolerance;
            distance.MinusTolerance = tolerance;
            distance.SetDirectionVector(direction);
            part.Annotations.Add(distance);
        }

        private static void Locate(GdtPart part, GdtWithDatums position, GdtFeature feature)
        {
            position.Feature = feature;
            position.SetPrimaryDatums(Tier((GdtDatum)part.Annotations[0]));
            position.SetSecondaryDatums(Tier((GdtDatum)part.Annotations[1]));
            position.SetTertiaryDatums(Tier((GdtDatum)part.Annotations[2]));
            part.Annotations.Add(position);
        }

        private static GdtAppliedDatumCollection Tier(GdtDatum datum)
        {
            GdtAppliedDatumCollection tier = new GdtAppliedDatumCollection();
            tier.Add(new GdtAppliedDatum(datum, GdtMCM.GdtNoMCM));
            return tier;
        }
    }
}
