// Stand-in for the outside PrizMetrik library, written from its callers.
using System;
using System.Collections.Generic;
using PrizMetrik.GdtAnalysisSupport;
using PrizMetrik.Geometry;

namespace PrizMetrik.GdtAnalysis
{
    /// <summary>
    /// A geometric feature of a part. Each kind keeps its nominal and its actual geometry apart; until the
    /// actual is set it follows the nominal. Features built from others (compounds, patterns, intersections,
    /// best fits) refer to them, so that each feature can list the features and annotations applied to it.
    /// </summary>
    public class GdtFeature : GdtObject, IMeasurePoints
    {
        /// <summary>What the origin and direction given by DistanceBetweenOriginData are.</summary>
        public enum GdtDistanceBetweenOriginType
        {
            None = 0,
            /// <summary>A point on the feature's plane (or mid-plane) and its normal.</summary>
            GdtOriginPlane = 1,
            /// <summary>A point on the feature's axis and the axis direction.</summary>
            GdtOriginLine = 2,
            /// <summary>The feature's own point (centre) and its direction.</summary>
            GdtOriginPoint = 3,
            PLANE = GdtOriginPlane,
            gdtDistanceBetweenOrgSelfPlane = GdtOriginPlane,
            LINE = GdtOriginLine,
            GdtCylindrical = GdtOriginLine,
            PLANE_ORIGIN = GdtOriginPoint,
            OriginatesOnFeatEoc = GdtOriginPoint,
            nominalToDistanceBetweenOrigin = GdtOriginPoint,
        }

        /// <summary>What the direction given by AngleBetweenOriginData is.</summary>
        public enum GdtAngleBetweenOriginType
        {
            None = 0,
            /// <summary>The feature's axis: angles to it are measured in projection.</summary>
            Projection = 1,
            GDT_ABCT_Vertex = Projection,
        }

        private CompPtCollection compPts = new CompPtCollection();

        /// <summary>Whether the feature is an inner one (a hole, a slot) rather than an outer one (a boss, a tab).</summary>
        public bool IsInner { get; set; }

        public CompPtCollection GetCompPts()
        {
            return CopyCompPts(compPts);
        }

        public void SetCompPts(CompPtCollection points)
        {
            compPts = CopyCompPts(points);
        }

        /// <summary>The features built from this one (patterns, compounds, intersections, best fits).</summary>
        public GdtObjectCollection GetAppliedFeatures()
        {
            GdtObjectCollection result = new GdtObjectCollection();
            foreach (GdtObject o in GetGdtObjectReferences())
            {
                if (o is GdtFeature)
                {
                    result.Add(o);
                }
            }
            return result;
        }

        /// <summary>Adds a pair for each feature this one is built from, and returns the collection.</summary>
        public GdtPersistancePairCollection ReferencedFeatures(GdtPersistancePairCollection pairs)
        {
            if (pairs == null)
            {
                pairs = new GdtPersistancePairCollection();
            }
            foreach (GdtFeature f in Sources())
            {
                pairs.Add(new GdtPersistancePair(f));
            }
            return pairs;
        }

        /// <summary>The features this one refers to that do not define its shape (reference and end features).</summary>
        public virtual GdtFeatureCollection GetNotRequiredReferenceFeatures()
        {
            return new GdtFeatureCollection();
        }

        /// <summary>
        /// Fills <paramref name="origin"/> and <paramref name="direction"/> with the origin that a distance
        /// between is measured from on this feature, and tells what kind of origin it is.
        /// </summary>
        public GdtDistanceBetweenOriginType DistanceBetweenOriginData(GdtActualNominal which, GeoPoint origin, GeoUnitVector direction)
        {
            double[] o;
            double[] d;
            GdtDistanceBetweenOriginType type = OriginData(which == GdtActualNominal.Actual, out o, out d);
            if (type != GdtDistanceBetweenOriginType.None)
            {
                origin?.XYZ(o[0], o[1], o[2]);
                if (d != null && Vec.Length(d) > Vec.Tol)
                {
                    d = Vec.Unit(d);
                    direction?.IJK(d[0], d[1], d[2]);
                }
            }
            return type;
        }

        /// <summary>Fills <paramref name="direction"/> with the direction an angle between is measured from on this feature.</summary>
        public GdtAngleBetweenOriginType AngleBetweenOriginData(GdtActualNominal which, GeoUnitVector direction)
        {
            double[] o;
            double[] d;
            GdtDistanceBetweenOriginType type = OriginData(which == GdtActualNominal.Actual, out o, out d);
            if (d == null || Vec.Length(d) <= Vec.Tol || (type != GdtDistanceBetweenOriginType.GdtOriginLine && type != GdtDistanceBetweenOriginType.GdtOriginPlane))
            {
                return GdtAngleBetweenOriginType.None;
            }
            d = Vec.Unit(d);
            direction?.IJK(d[0], d[1], d[2]);
            return type == GdtDistanceBetweenOriginType.GdtOriginLine ? GdtAngleBetweenOriginType.Projection : GdtAngleBetweenOriginType.None;
        }

        /// <summary>Derives the geometry of a feature built from others again; a plain feature has nothing to derive.</summary>
        public virtual bool Evaluate()
        {
            return true;
        }

        public override void ReleaseFeatureReferences()
        {
            ClearSources();
            base.ReleaseFeatureReferences();
        }

        public override object Clone()
        {
            GdtFeature copy = (GdtFeature)base.Clone();
            copy.compPts = CopyCompPts(compPts);
            copy.CopyState();
            return copy;
        }

        /// <summary>Replaces the shared geometry of a fresh memberwise clone with copies.</summary>
        protected virtual void CopyState()
        {
        }

        /// <summary>The features this one is built from, in a fixed order.</summary>
        internal virtual List<GdtFeature> Sources()
        {
            return new List<GdtFeature>();
        }

        /// <summary>Points each reference at map(reference).</summary>
        internal virtual void Remap(Func<GdtFeature, GdtFeature> map)
        {
        }

        /// <summary>Drops the references to the features this one is built from.</summary>
        internal virtual void ClearSources()
        {
            Remap(f => null);
        }

        /// <summary>Origin and direction of the feature for distances, as plain coordinates.</summary>
        internal virtual GdtDistanceBetweenOriginType OriginData(bool actual, out double[] origin, out double[] direction)
        {
            origin = null;
            direction = null;
            CompPtCollection pts = compPts;
            if (pts.Count == 0)
            {
                return GdtDistanceBetweenOriginType.None;
            }
            origin = new double[3];
            direction = new double[3];
            foreach (CompPt c in pts)
            {
                GeoPoint p = actual ? c.GetActPoint() : c.GetNomPoint();
                GeoUnitVector n = c.GetNomNormal();
                origin = Vec.Add(origin, Vec.Of(p));
                if (n != null)
                {
                    direction = Vec.Add(direction, Vec.Of(n));
                }
            }
            origin = Vec.Scale(origin, 1.0 / pts.Count);
            return GdtDistanceBetweenOriginType.GdtOriginPoint;
        }

        /// <summary>Changes one reference field, keeping the back references right.</summary>
        protected T Swap<T>(T old, T now) where T : GdtObject
        {
            Refer(old, now);
            return now;
        }

        protected GdtAppliedFeature Swap(GdtAppliedFeature old, GdtAppliedFeature now)
        {
            Refer(old?.Feature, now?.Feature);
            return now == null ? null : new GdtAppliedFeature(now.Feature, now.ActualNominal);
        }

        protected GdtAppliedFeatureCollection Swap(GdtAppliedFeatureCollection old, GdtAppliedFeatureCollection now)
        {
            GdtAppliedFeatureCollection result = new GdtAppliedFeatureCollection();
            if (old != null)
            {
                foreach (GdtAppliedFeature a in old)
                {
                    Refer(a.Feature, null);
                }
            }
            if (now != null)
            {
                foreach (GdtAppliedFeature a in now)
                {
                    Refer(null, a.Feature);
                    result.Add(new GdtAppliedFeature(a.Feature, a.ActualNominal));
                }
            }
            return result;
        }

        protected GdtAppliedFeature Remap(GdtAppliedFeature a, Func<GdtFeature, GdtFeature> map)
        {
            return a == null ? null : Swap(a, new GdtAppliedFeature(map(a.Feature), a.ActualNominal));
        }

        protected GdtAppliedFeatureCollection Remap(GdtAppliedFeatureCollection c, Func<GdtFeature, GdtFeature> map)
        {
            GdtAppliedFeatureCollection now = new GdtAppliedFeatureCollection();
            foreach (GdtAppliedFeature a in c)
            {
                GdtFeature f = map(a.Feature);
                if (f != null)
                {
                    now.Add(new GdtAppliedFeature(f, a.ActualNominal));
                }
            }
            return Swap(c, now);
        }

        protected static GdtAppliedFeatureCollection CopyApplied(GdtAppliedFeatureCollection c)
        {
            GdtAppliedFeatureCollection result = new GdtAppliedFeatureCollection();
            foreach (GdtAppliedFeature a in c)
            {
                result.Add(new GdtAppliedFeature(a.Feature, a.ActualNominal));
            }
            return result;
        }

        protected static void AddSource(List<GdtFeature> list, GdtFeature f)
        {
            if (f != null)
            {
                list.Add(f);
            }
        }

        protected static void AddSources(List<GdtFeature> list, GdtAppliedFeatureCollection c)
        {
            foreach (GdtAppliedFeature a in c)
            {
                AddSource(list, a.Feature);
            }
        }

        internal static CompPtCollection CopyCompPts(CompPtCollection c)
        {
            CompPtCollection result = new CompPtCollection();
            if (c != null)
            {
                foreach (CompPt p in c)
                {
                    result.Add(p.Copy());
                }
            }
            return result;
        }

        internal static GdtAppliedFeature Copy(GdtAppliedFeature a) => a == null ? null : new GdtAppliedFeature(a.Feature, a.ActualNominal);
        internal static GeoPoint Copy(GeoPoint g) => g == null ? null : (GeoPoint)g.Clone();
        internal static GeoUnitVector Copy(GeoUnitVector g) => g == null ? null : (GeoUnitVector)g.Clone();
        internal static GeoPlane Copy(GeoPlane g) => g == null ? null : (GeoPlane)g.Clone();
        internal static GeoLine Copy(GeoLine g) => g == null ? null : (GeoLine)g.Clone();
        internal static GeoCircle Copy(GeoCircle g)
        {
            GeoCircle c = g == null ? null : new GeoCircle();
            c?.XYZIJKR(g.X, g.Y, g.Z, g.I, g.J, g.K, g.R);
            return c;
        }

        internal static GeoCylinder Copy(GeoCylinder g) => g == null ? null : (GeoCylinder)g.Clone();
        internal static GeoCone Copy(GeoCone g) => g == null ? null : (GeoCone)g.Clone();
        internal static GeoSphere Copy(GeoSphere g)
        {
            GeoSphere c = g == null ? null : new GeoSphere();
            c?.XYZR(g.X, g.Y, g.Z, g.R);
            return c;
        }

        internal static GeoEllipse Copy(GeoEllipse g)
        {
            GeoEllipse c = g == null ? null : new GeoEllipse();
            c?.XYZIJK(g.X, g.Y, g.Z, g.I, g.J, g.K, g.LongitudeI, g.LongitudeJ, g.LongitudeK, g.Length, g.Width);
            return c;
        }

        internal static GeoOpenSlot Copy(GeoOpenSlot g) => g == null ? null : (GeoOpenSlot)g.Clone();
        internal static GeoClosedSlot Copy(GeoClosedSlot g) => g == null ? null : (GeoClosedSlot)g.Clone();
        internal static GeoNotch Copy(GeoNotch g) => g == null ? null : (GeoNotch)g.Clone();
        internal static GeoWedge Copy(GeoWedge g) => g == null ? null : (GeoWedge)g.Clone();

        internal static GeoPointCollection Copy(GeoPointCollection c)
        {
            GeoPointCollection result = new GeoPointCollection();
            if (c != null)
            {
                foreach (GeoPoint p in c)
                {
                    result.Add(Copy(p));
                }
            }
            return result;
        }
    }

    /// <summary>A nominal and an actual value of one geometry; the actual follows the nominal until it is set.</summary>
    internal sealed class NomAct<T> where T : class
    {
        private readonly Func<T, T> copy;
        private T nom;
        private T act;

        public NomAct(Func<T, T> copy, T initial)
        {
            this.copy = copy;
            nom = initial;
        }

        public T Nom
        {
            get { return copy(nom); }
            set { nom = copy(value); }
        }

        public T Act
        {
            get { return copy(act ?? nom); }
            set { act = copy(value); }
        }

        /// <summary>The stored value, not a copy, for reading only.</summary>
        public T Peek(bool actual)
        {
            return actual ? (act ?? nom) : nom;
        }

        public NomAct<T> Clone()
        {
            NomAct<T> c = new NomAct<T>(copy, copy(nom));
            c.act = copy(act);
            return c;
        }
    }

    /// <summary>Plain 3-vector arithmetic on double[3].</summary>
    internal static class Vec
    {
        public const double Tol = 1e-12;

        public static double[] Of(GeoPoint p) => new[] { p.X, p.Y, p.Z };
        public static double[] Of(GeoUnitVector v) => new[] { v.I, v.J, v.K };
        public static double[] Of(double x, double y, double z) => new[] { x, y, z };
        public static double[] Add(double[] a, double[] b) => new[] { a[0] + b[0], a[1] + b[1], a[2] + b[2] };
        public static double[] Sub(double[] a, double[] b) => new[] { a[0] - b[0], a[1] - b[1], a[2] - b[2] };
        public static double[] Scale(double[] a, double s) => new[] { a[0] * s, a[1] * s, a[2] * s };
        public static double Dot(double[] a, double[] b) => a[0] * b[0] + a[1] * b[1] + a[2] * b[2];
        public static double[] Cross(double[] a, double[] b) => new[] { a[1] * b[2] - a[2] * b[1], a[2] * b[0] - a[0] * b[2], a[0] * b[1] - a[1] * b[0] };
        public static double Length(double[] a) => Math.Sqrt(Dot(a, a));

        public static double[] Unit(double[] a)
        {
            double l = Length(a);
            return l > Tol ? Scale(a, 1.0 / l) : new double[3];
        }

        public static GeoPoint Point(double[] a) => new GeoPoint(a[0], a[1], a[2]);
        public static GeoUnitVector UnitVector(double[] a) => new GeoUnitVector(a[0], a[1], a[2]);
    }
}
