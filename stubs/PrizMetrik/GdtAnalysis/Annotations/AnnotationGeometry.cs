// Stand-in for the outside PrizMetrik library, written from its callers.
using System;
using System.Collections.Generic;
using PrizMetrik.Geometry;

namespace PrizMetrik.GdtAnalysis
{
    /// <summary>What an annotation sees of a feature: a plane (point, normal), a line (point, direction) or a point.</summary>
    internal struct FeatureGeometry
    {
        public GdtFeature.GdtDistanceBetweenOriginType Kind;
        public double[] O;
        public double[] D;

        public bool IsPlane
        {
            get { return Kind == GdtFeature.GdtDistanceBetweenOriginType.GdtOriginPlane; }
        }

        public bool IsLine
        {
            get { return Kind == GdtFeature.GdtDistanceBetweenOriginType.GdtOriginLine; }
        }

        public bool HasDirection
        {
            get { return D != null && V.Length(D) > V.Eps; }
        }
    }

    /// <summary>Plain 3-vector arithmetic and the feature queries the annotations share.</summary>
    internal static class V
    {
        public const double Eps = 1e-9;

        public static double[] Of(double x, double y, double z) => new[] { x, y, z };
        public static double[] Of(GeoPoint p) => new[] { p.X, p.Y, p.Z };
        public static double[] Of(GeoUnitVector u) => new[] { u.I, u.J, u.K };
        public static double[] Of(GeoVector u) => new[] { u.I, u.J, u.K };
        public static double[] Add(double[] a, double[] b) => new[] { a[0] + b[0], a[1] + b[1], a[2] + b[2] };
        public static double[] Sub(double[] a, double[] b) => new[] { a[0] - b[0], a[1] - b[1], a[2] - b[2] };
        public static double[] Mul(double[] a, double s) => new[] { a[0] * s, a[1] * s, a[2] * s };
        public static double Dot(double[] a, double[] b) => a[0] * b[0] + a[1] * b[1] + a[2] * b[2];
        public static double[] Cross(double[] a, double[] b) => new[] { a[1] * b[2] - a[2] * b[1], a[2] * b[0] - a[0] * b[2], a[0] * b[1] - a[1] * b[0] };
        public static double Length(double[] a) => Math.Sqrt(Dot(a, a));
        public static GeoPoint Point(double[] a) => new GeoPoint(a[0], a[1], a[2]);
        public static GeoVector Vector(double[] a) => new GeoVector(a[0], a[1], a[2]);
        public static GeoUnitVector Unit(double[] a) => new GeoUnitVector(a[0], a[1], a[2]);

        public static double[] Norm(double[] a)
        {
            double l = Length(a);
            return l > Eps ? Mul(a, 1.0 / l) : null;
        }

        /// <summary>The part of a square to the unit vector n.</summary>
        public static double[] Perp(double[] a, double[] n) => Sub(a, Mul(n, Dot(a, n)));

        /// <summary>The rotation of a vector by a transform (row vectors: v * R).</summary>
        public static double[] Rotate(double[] a, GeoTransform t)
        {
            return new[]
            {
                a[0] * t.R1C1 + a[1] * t.R2C1 + a[2] * t.R3C1,
                a[0] * t.R1C2 + a[1] * t.R2C2 + a[2] * t.R3C2,
                a[0] * t.R1C3 + a[1] * t.R2C3 + a[2] * t.R3C3
            };
        }

        /// <summary>The plane, line or point of a feature, from its nominal or its actual geometry.</summary>
        public static bool Geometry(GdtFeature f, bool actual, out FeatureGeometry g)
        {
            g = new FeatureGeometry();
            if (f == null)
            {
                return false;
            }
            GeoPoint o = new GeoPoint();
            GeoUnitVector d = new GeoUnitVector();
            g.Kind = f.DistanceBetweenOriginData(actual ? GdtActualNominal.Actual : GdtActualNominal.Nominal, o, d);
            g.O = Of(o);
            g.D = d.IsValid ? Of(d) : null;
            return g.Kind != GdtFeature.GdtDistanceBetweenOriginType.None;
        }

        /// <summary>The features a pattern or compound hole is made of, or the feature itself.</summary>
        public static List<GdtFeature> Members(GdtFeature f)
        {
            List<GdtFeature> list = new List<GdtFeature>();
            IGdtSubFeatures subs = f as IGdtSubFeatures;
            if ((f is GdtPattern || f is GdtCompoundHole) && subs != null)
            {
                foreach (GdtAppliedFeature a in subs.GetSubFeatures())
                {
                    if (a.Feature != null)
                    {
                        list.Add(a.Feature);
                    }
                }
            }
            if (list.Count == 0 && f != null)
            {
                list.Add(f);
            }
            return list;
        }

        /// <summary>
        /// The size of a feature of size (diameter of a round feature, width of a slot, notch or pair of
        /// planes), or false for a feature that has none.
        /// </summary>
        public static bool Size(GdtFeature f, bool actual, out double size)
        {
            size = 0.0;
            if (f is GdtSimpleCylinder)
            {
                GdtSimpleCylinder c = (GdtSimpleCylinder)f;
                size = 2.0 * (actual ? c.GetActCylinder() : c.GetNomCylinder()).R;
            }
            else if (f is GdtSimpleSphere)
            {
                GdtSimpleSphere s = (GdtSimpleSphere)f;
                size = 2.0 * (actual ? s.GetActSphere() : s.GetNomSphere()).R;
            }
            else if (f is GdtSimpleCircle)
            {
                GdtSimpleCircle c = (GdtSimpleCircle)f;
                size = 2.0 * (actual ? c.GetActCircle() : c.GetNomCircle()).R;
            }
            else if (f is GdtCompoundWidth)
            {
                GdtCompoundWidth w = (GdtCompoundWidth)f;
                size = (actual ? w.GetActCompoundWidth() : w.GetNomCompoundWidth()).Width;
            }
            else if (f is GdtOpenSlot)
            {
                GdtOpenSlot s = (GdtOpenSlot)f;
                size = (actual ? s.GetActOpenSlot() : s.GetNomOpenSlot()).Width;
            }
            else if (f is GdtSimpleClosedSlot)
            {
                GdtSimpleClosedSlot s = (GdtSimpleClosedSlot)f;
                size = (actual ? s.GetActClosedSlot() : s.GetNomClosedSlot()).Width;
            }
            else if (f is GdtSimpleNotch)
            {
                GdtSimpleNotch n = (GdtSimpleNotch)f;
                size = (actual ? n.GetActNotch() : n.GetNomNotch()).Width;
            }
            else
            {
                List<GdtFeature> members = Members(f);
                return members.Count > 0 && members[0] != f && Size(members[0], actual, out size);
            }
            return true;
        }

        /// <summary>The size tolerance applied to a feature of size, as (lower, upper) limits of its size.</summary>
        public static bool SizeLimits(GdtFeature f, out double lower, out double upper)
        {
            lower = 0.0;
            upper = 0.0;
            if (f == null)
            {
                return false;
            }
            foreach (GdtObject o in f.GetAppliedAnnotations())
            {
                GdtDimensionTolerance d = o as GdtDimensionTolerance;
                if (d == null || d.IsSuppressed || d.Feature != f)
                {
                    continue;
                }
                double scale = d is GdtRadius ? 2.0 : 1.0;
                if (d is GdtDiameter || d is GdtRadius || d is GdtWidth)
                {
                    lower = d.GetLowerLimit() * scale;
                    upper = d.GetUpperLimit() * scale;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The distance from a feature point p to the origin geometry: along the given direction when there
        /// is one and the distance is not square to the origin, else square to it.
        /// </summary>
        public static double Distance(FeatureGeometry origin, double[] p, FeatureGeometry feature, double[] dir, bool normalTo)
        {
            double[] w = Sub(p, origin.O);
            if (origin.IsPlane && origin.HasDirection)
            {
                double[] n = Norm(origin.D);
                double nd = dir == null ? 0.0 : Dot(n, dir);
                if (dir == null || normalTo)
                {
                    return Dot(n, w);
                }
                return Math.Abs(nd) > Eps ? Dot(n, w) / nd : Dot(w, dir);
            }
            if (origin.IsLine && origin.HasDirection)
            {
                double[] v = Perp(w, Norm(origin.D));
                return dir == null || normalTo ? Length(v) : Dot(v, dir);
            }
            if (dir != null)
            {
                return Dot(w, dir);
            }
            if (feature.IsPlane && feature.HasDirection)
            {
                return Dot(Norm(feature.D), w);
            }
            return Length(w);
        }

        /// <summary>A frame (rows x, y, z, then the origin) as a transform.</summary>
        public static GeoTransform Frame(double[] o, double[] x, double[] y, double[] z)
        {
            return new GeoTransform(x[0], x[1], x[2], y[0], y[1], y[2], z[0], z[1], z[2], o[0], o[1], o[2]);
        }

        /// <summary>A unit vector square to n (n must be a unit vector).</summary>
        public static double[] AnyPerp(double[] n, double[] hint)
        {
            double[] u = hint == null ? null : Norm(Perp(hint, n));
            if (u == null)
            {
                u = Norm(Perp(Of(1, 0, 0), n)) ?? Norm(Perp(Of(0, 1, 0), n));
            }
            return u;
        }
    }
}
