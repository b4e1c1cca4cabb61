// Stand-in for the outside PrizMetrik library, written from its callers.
using System;
using PrizMetrik.Geometry;

namespace PrizMetrik.GdtAnalysis
{
    /// <summary>Position: a zone round the true position (cylindrical) or between parallel planes (planar) located from the datums.</summary>
    public class GdtPosition : GdtWithDatums
    {
        public enum GdtPositionZoneType
        {
            Cylindrical = 0,
            CYLINDRICAL = Cylindrical,
            CylindricalZone = Cylindrical,
            Diameter = Cylindrical,
            GdtPositionZoneDiameter = Cylindrical,
            Planar = 1,
            PLANAR = Planar,
            GdtPositionZonePlanar = Planar,
            /// <summary>Two planar zones square to each other, of different widths.</summary>
            PlanarBoxZone = 2,
            /// <summary>Two planar zones square to each other, of the same width.</summary>
            PlanarSquareZone = 3,
            /// <summary>A zone the same in every direction square to the feature (like a cylindrical one).</summary>
            Symmetric = 4
        }

        private GeoVector zoneVector = new GeoVector();

        public GdtPositionZoneType ZoneType { get; set; }

        public bool ProjectedZoneEnabled { get; set; }

        public double ProjectedZoneValue { get; set; }

        public bool IsoIntersectPlaneIndicator { get; set; }

        public bool IsoOrientationPlaneIndicator { get; set; }

        /// <summary>The direction across a planar zone as given (zero when none is).</summary>
        public GeoVector GetPlanarZoneVector()
        {
            return zoneVector.Clone();
        }

        public void SetPlanarZoneVector(GeoVector vector)
        {
            zoneVector = vector == null ? new GeoVector() : vector.Clone();
        }

        /// <summary>The direction across a planar zone: as given, else worked out from the feature and its datums.</summary>
        public GeoVector GetResolvedPlanarZoneVector()
        {
            return Zones.Resolve(this, zoneVector);
        }

        internal override double[] PlanarZone()
        {
            return ZoneType == GdtPositionZoneType.Cylindrical || ZoneType == GdtPositionZoneType.Symmetric ? null : V.Norm(V.Of(GetResolvedPlanarZoneVector()));
        }
    }

    /// <summary>Composite position: a pattern-locating (upper) tier and a feature-relating (lower) tier.</summary>
    public class GdtCompositePosition : GdtWithDatums
    {
        private GeoVector zoneVector = new GeoVector();

        public GdtPosition.GdtPositionZoneType ZoneType { get; set; }

        public double ToleranceLowerTier { get; set; }

        public GdtMCM ModifierLowerTier { get; set; }

        public bool IsoIntersectPlaneIndicator { get; set; }

        public bool IsoOrientationPlaneIndicator { get; set; }

        public GeoVector GetPlanarZoneVector()
        {
            return zoneVector.Clone();
        }

        public void SetPlanarZoneVector(GeoVector vector)
        {
            zoneVector = vector == null ? new GeoVector() : vector.Clone();
        }

        public GeoVector GetResolvedPlanarZoneVector()
        {
            return Zones.Resolve(this, zoneVector);
        }

        internal override double[] PlanarZone()
        {
            return ZoneType == GdtPosition.GdtPositionZoneType.Cylindrical || ZoneType == GdtPosition.GdtPositionZoneType.Symmetric ? null : V.Norm(V.Of(GetResolvedPlanarZoneVector()));
        }
    }

    /// <summary>Profile: a zone of width Tolerance about the true profile, OuterToleranceValue of it outside the material.</summary>
    public class GdtProfile : GdtWithDatums
    {
        private double? outer;

        /// <summary>The part of the zone outside the true profile (half the zone unless given).</summary>
        public double OuterToleranceValue
        {
            get { return outer ?? Tolerance / 2.0; }
            set { outer = value; }
        }

        internal override double[] PlanarZone()
        {
            FeatureGeometry g;
            return V.Geometry(Feature, false, out g) && g.IsPlane && g.HasDirection ? V.Norm(g.D) : null;
        }
    }

    public class GdtSurfaceProfile : GdtProfile
    {
    }

    /// <summary>Profile of a line: zones in the cross sections square to the zone vector.</summary>
    public class GdtLineProfile : GdtProfile
    {
        public enum GdtLineProfileCrossSectionTech
        {
            CrossSectionUndefined = 0,
            /// <summary>The cross sections are planes through the axis point.</summary>
            CrossSectionDefined = 1
        }

        private GeoUnitVector zoneVector = new GeoUnitVector();
        private GeoPoint axisPoint;

        public GdtLineProfileCrossSectionTech CrossSectionTechnique { get; set; }

        public bool IsoIntersectPlaneIndicator { get; set; }

        public bool IsoOrientationPlaneIndicator { get; set; }

        public void SetPlanarZoneVector(GeoUnitVector vector)
        {
            zoneVector = vector == null ? new GeoUnitVector() : vector.Clone();
        }

        public void SetAxisPoint(GeoPoint point)
        {
            axisPoint = point == null ? null : point.Clone();
        }

        /// <summary>The zone vector through the axis point (when the cross sections have one) or the feature's origin.</summary>
        public GeoLine GetResolvedZoneVector(ref bool isAxisSpecified)
        {
            return Zones.Line(this, zoneVector, axisPoint, CrossSectionTechnique == GdtLineProfileCrossSectionTech.CrossSectionDefined, ref isAxisSpecified);
        }
    }

    /// <summary>Composite surface profile: an upper tier (Tolerance) and a lower tier.</summary>
    public class GdtCompositeSurfaceProfile : GdtProfile
    {
        private double? outerLower;

        public double ToleranceLowerTier { get; set; }

        public double OuterToleranceValueLowerTier
        {
            get { return outerLower ?? ToleranceLowerTier / 2.0; }
            set { outerLower = value; }
        }
    }

    /// <summary>Composite line profile: an upper tier (Tolerance) and a lower tier.</summary>
    public class GdtCompositeLineProfile : GdtProfile
    {
        private double? outerLower;
        private GeoUnitVector zoneVector = new GeoUnitVector();
        private GeoPoint axisPoint;

        public double ToleranceLowerTier { get; set; }

        public double OuterToleranceValueLowerTier
        {
            get { return outerLower ?? ToleranceLowerTier / 2.0; }
            set { outerLower = value; }
        }

        public GdtLineProfile.GdtLineProfileCrossSectionTech CrossSectionTechnique { get; set; }

        public bool IsoIntersectPlaneIndicator { get; set; }

        public bool IsoOrientationPlaneIndicator { get; set; }

        public void SetPlanarZoneVector(GeoUnitVector vector)
        {
            zoneVector = vector == null ? new GeoUnitVector() : vector.Clone();
        }

        public void SetAxisPoint(GeoPoint point)
        {
            axisPoint = point == null ? null : point.Clone();
        }

        public GeoLine GetResolvedZoneVector(ref bool isAxisSpecified)
        {
            return Zones.Line(this, zoneVector, axisPoint, CrossSectionTechnique == GdtLineProfile.GdtLineProfileCrossSectionTech.CrossSectionDefined, ref isAxisSpecified);
        }
    }

    /// <summary>Orientation (parallelism, perpendicularity, angularity) to the datums.</summary>
    public class GdtOrientation : GdtWithDatums
    {
        public enum GdtOrientationZoneType
        {
            Cylindrical = 0,
            Planar = 1,
            /// <summary>Two planar zones, each to its own datum.</summary>
            Separate = 2
        }

        private GeoVector zoneVector = new GeoVector();

        public GdtOrientationZoneType ZoneType { get; set; }

        public bool ProjectedZoneEnabled { get; set; }

        public double ProjectedZoneValue { get; set; }

        public bool IsoIntersectPlaneIndicator { get; set; }

        public bool IsoOrientationPlaneIndicator { get; set; }

        /// <summary>The orientation error found by the last Evaluate: the width of the zone the actual feature takes up.</summary>
        public double MeasuredDeviation { get; private set; }

        public GeoVector GetPlanarZoneVector()
        {
            return zoneVector.Clone();
        }

        public void SetPlanarZoneVector(GeoVector vector)
        {
            zoneVector = vector == null ? new GeoVector() : vector.Clone();
        }

        public GeoVector GetResolvedPlanarZoneVector()
        {
            return Zones.Resolve(this, zoneVector);
        }

        /// <summary>
        /// Measures the actual feature against its ideal orientation (the nominal one carried by the datum
        /// frame's motion): the tilt times the feature's extent. False when the feature or its frame has no geometry.
        /// </summary>
        public bool Evaluate()
        {
            MeasuredDeviation = 0.0;
            FeatureGeometry nominal;
            FeatureGeometry actual;
            if (!V.Geometry(Feature, false, out nominal) || !V.Geometry(Feature, true, out actual) || !nominal.HasDirection || !actual.HasDirection)
            {
                return false;
            }
            GeoTransform motion = DatumMotion();
            if (HasDatums && motion == null)
            {
                return false;
            }
            double[] ideal = V.Norm(motion == null ? nominal.D : V.Rotate(nominal.D, motion));
            double cos = Math.Min(1.0, Math.Abs(V.Dot(ideal, V.Norm(actual.D))));
            MeasuredDeviation = Zones.Extent(Feature) * Math.Sqrt(1.0 - cos * cos);
            return true;
        }

        internal override double[] PlanarZone()
        {
            return ZoneType == GdtOrientationZoneType.Cylindrical ? null : V.Norm(V.Of(GetResolvedPlanarZoneVector()));
        }
    }

    /// <summary>Symmetry: the median points of the feature within a planar zone about the datum center plane.</summary>
    public class GdtSymmetry : GdtWithDatums
    {
        private GeoUnitVector zoneDirection = new GeoUnitVector();

        public bool IsoIntersectPlaneIndicator { get; set; }

        public bool IsoOrientationPlaneIndicator { get; set; }

        public void SetZoneDirection(GeoUnitVector direction)
        {
            zoneDirection = direction == null ? new GeoUnitVector() : direction.Clone();
        }

        /// <summary>The direction across the zone: as given, else the normal of a planar feature (not valid otherwise).</summary>
        public GeoUnitVector GetResolvedPlanarZoneVector()
        {
            FeatureGeometry g;
            if (zoneDirection.IsValid || !V.Geometry(Feature, false, out g) || !g.IsPlane || !g.HasDirection)
            {
                return zoneDirection.Clone();
            }
            return V.Unit(g.D);
        }

        internal override double[] PlanarZone()
        {
            GeoUnitVector v = GetResolvedPlanarZoneVector();
            return v.IsValid ? V.Of(v) : null;
        }
    }

    public class GdtConcentricity : GdtWithDatums
    {
    }

    public class GdtTotalRunout : GdtWithDatums
    {
    }

    public class GdtCircularRunout : GdtWithDatums
    {
    }

    /// <summary>Flatness; a per-unit-area flatness is checked along its length direction.</summary>
    public class GdtFlatness : GdtAnnotation
    {
        private GeoUnitVector lengthDirection = new GeoUnitVector();

        public GeoUnitVector GetPerUnitAreaLengthDirection()
        {
            return lengthDirection.Clone();
        }

        public void SetPerUnitAreaLengthDirection(GeoUnitVector direction)
        {
            lengthDirection = direction == null ? new GeoUnitVector() : direction.Clone();
        }
    }

    /// <summary>Straightness of line elements in the planes square to the zone vector.</summary>
    public class GdtStraightness : GdtAnnotation
    {
        private GeoUnitVector zoneVector = new GeoUnitVector();

        public bool IsoIntersectPlaneIndicator { get; set; }

        public bool IsoOrientationPlaneIndicator { get; set; }

        public void SetPlanarZoneVector(GeoUnitVector vector)
        {
            zoneVector = vector == null ? new GeoUnitVector() : vector.Clone();
        }

        /// <summary>The zone vector: as given, else the feature's direction (the normal of a plane, the axis of a line).</summary>
        public GeoUnitVector GetResolvedPlanarZoneVector()
        {
            FeatureGeometry g;
            if (zoneVector.IsValid || !V.Geometry(Feature, false, out g) || !g.HasDirection)
            {
                return zoneVector.Clone();
            }
            return V.Unit(g.D);
        }
    }

    /// <summary>Circularity; on a sphere, of the circles square to the sphere direction vector.</summary>
    public class GdtCircularity : GdtAnnotation
    {
        private GeoUnitVector sphereDirection = new GeoUnitVector();

        public GeoUnitVector GetSphereDirectionVector()
        {
            return sphereDirection.Clone();
        }

        public void SetSphereDirectionVector(GeoUnitVector direction)
        {
            sphereDirection = direction == null ? new GeoUnitVector() : direction.Clone();
        }
    }

    /// <summary>What the zone-carrying tolerances share.</summary>
    internal static class Zones
    {
        /// <summary>
        /// The given zone vector, or: the normal of a planar feature; for an axis or a point, the nominal
        /// datum frame's x square to the feature's direction.
        /// </summary>
        public static GeoVector Resolve(GdtWithDatums tolerance, GeoVector given)
        {
            double[] v = V.Norm(V.Of(given));
            FeatureGeometry g;
            if (v != null || !V.Geometry(tolerance.Feature, false, out g))
            {
                return given.Clone();
            }
            if (g.IsPlane && g.HasDirection)
            {
                return V.Vector(V.Norm(g.D));
            }
            GeoTransform frame = tolerance.VerifyNominalDatums();
            double[] x = frame == null ? V.Of(1, 0, 0) : V.Of(frame.R1C1, frame.R1C2, frame.R1C3);
            return V.Vector(g.HasDirection ? V.AnyPerp(V.Norm(g.D), x) : x);
        }

        public static GeoLine Line(GdtProfile profile, GeoUnitVector given, GeoPoint axisPoint, bool sectionsDefined, ref bool isAxisSpecified)
        {
            FeatureGeometry g;
            bool has = V.Geometry(profile.Feature, false, out g);
            double[] d = given.IsValid ? V.Of(given) : has && g.HasDirection ? V.Norm(g.D) : V.Of(0, 0, 0);
            isAxisSpecified = sectionsDefined && axisPoint != null;
            double[] p = isAxisSpecified ? V.Of(axisPoint) : has ? g.O : V.Of(0, 0, 0);
            GeoLine line = new GeoLine();
            line.XYZIJK(p[0], p[1], p[2], d[0], d[1], d[2]);
            return line;
        }

        /// <summary>How far the feature reaches across a tilt: the spread of its boundary or measured points, or the length of a cylinder.</summary>
        public static double Extent(GdtFeature f)
        {
            System.Collections.Generic.List<double[]> points = new System.Collections.Generic.List<double[]>();
            if (f is GdtSimplePlane)
            {
                foreach (GeoPoint p in ((GdtSimplePlane)f).GetBoundaryPoints())
                {
                    points.Add(V.Of(p));
                }
            }
            foreach (CompPt c in f.GetCompPts())
            {
                points.Add(V.Of(c.GetNomPoint()));
            }
            double extent = 0.0;
            for (int i = 0; i < points.Count; i++)
            {
                for (int j = i + 1; j < points.Count; j++)
                {
                    extent = Math.Max(extent, V.Length(V.Sub(points[i], points[j])));
                }
            }
            if (f is GdtCylinder)
            {
                GeoPlane top = ((GdtCylinder)f).GetNomTop();
                GeoPlane bottom = ((GdtCylinder)f).GetNomBottom();
                if (top.IsValid && bottom.IsValid)
                {
                    extent = Math.Max(extent, Math.Abs(bottom.Distance(new GeoPoint(top.X, top.Y, top.Z))));
                }
            }
            return extent;
        }
    }
}
