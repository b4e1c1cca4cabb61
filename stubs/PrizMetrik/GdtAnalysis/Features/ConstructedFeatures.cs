// Stand-in for the outside PrizMetrik library, written from its callers.
using System;
using System.Collections.Generic;
using PrizMetrik.Geometry;
using OriginType = PrizMetrik.GdtAnalysis.GdtFeature.GdtDistanceBetweenOriginType;

namespace PrizMetrik.GdtAnalysis
{
    /// <summary>Where an applied feature is: its origin and direction, as the feature gives them for distances.</summary>
    internal struct Located
    {
        public OriginType Type;
        public double[] O;
        public double[] D;

        public static Located Of(GdtAppliedFeature a, bool actual)
        {
            Located l = new Located();
            if (a != null && a.Feature != null)
            {
                l.Type = a.Feature.OriginData(actual && a.ActualNominal == GdtActualNominal.Actual, out l.O, out l.D);
                if (l.D != null)
                {
                    l.D = Vec.Unit(l.D);
                }
            }
            return l;
        }

        public bool Is(OriginType t) => Type == t && O != null && (t == OriginType.GdtOriginPoint || (D != null && Vec.Length(D) > 0.5));
    }

    /// <summary>The line where two planes meet.</summary>
    public partial class GdtIntersectLine : GdtSimpleLine
    {
        private GdtAppliedFeature plane1;
        private GdtAppliedFeature plane2;

        public GdtAppliedFeature GetPlaneFeature1() => Copy(plane1);
        internal void SetPlaneFeature1(GdtAppliedFeature value) => plane1 = Swap(plane1, value);
        public GdtAppliedFeature GetPlaneFeature2() => Copy(plane2);
        internal void SetPlaneFeature2(GdtAppliedFeature value) => plane2 = Swap(plane2, value);

        /// <summary>Intersects the two planes' nominal or actual geometry; the line stays centred on the nominal origin.</summary>
        public bool Compute(GdtActualNominal which)
        {
            bool actual = which == GdtActualNominal.Actual;
            Located a = Located.Of(plane1, actual);
            Located b = Located.Of(plane2, actual);
            if (!a.Is(OriginType.GdtOriginPlane) || !b.Is(OriginType.GdtOriginPlane))
            {
                return false;
            }
            double[] dir = Vec.Cross(a.D, b.D);
            if (Vec.Length(dir) < 1e-9)
            {
                return false;
            }
            dir = Vec.Unit(dir);
            double h1 = Vec.Dot(a.D, a.O);
            double h2 = Vec.Dot(b.D, b.O);
            double c = Vec.Dot(a.D, b.D);
            double det = 1.0 - c * c;
            double[] p = Vec.Scale(Vec.Add(Vec.Scale(a.D, h1 - h2 * c), Vec.Scale(b.D, h2 - h1 * c)), 1.0 / det);
            double[] centre = Vec.Of(GetNomOrigin());
            p = Vec.Add(p, Vec.Scale(dir, Vec.Dot(Vec.Sub(centre, p), dir)));
            GeoLine previous = GetNomLine();
            if (previous.I * dir[0] + previous.J * dir[1] + previous.K * dir[2] < 0)
            {
                dir = Vec.Scale(dir, -1);
            }
            GeoLine line = new GeoLine();
            line.XYZIJK(p[0], p[1], p[2], dir[0], dir[1], dir[2]);
            if (actual)
            {
                SetActLine(line);
            }
            else
            {
                SetNomLine(line);
                SetNomOrigin(Vec.Point(p));
            }
            return true;
        }

        public override bool Evaluate() => Compute(GdtActualNominal.Nominal) & Compute(GdtActualNominal.Actual);

        internal override List<GdtFeature> Sources()
        {
            List<GdtFeature> list = new List<GdtFeature>();
            AddSource(list, plane1?.Feature);
            AddSource(list, plane2?.Feature);
            return list;
        }

        internal override void Remap(Func<GdtFeature, GdtFeature> map)
        {
            plane1 = Remap(plane1, map);
            plane2 = Remap(plane2, map);
        }
    }

    /// <summary>The point where two features meet (a line or an axis through a plane, or two axes).</summary>
    public partial class GdtIntersectPoint : GdtSimplePoint
    {
        private GdtAppliedFeature feature1;
        private GdtAppliedFeature feature2;

        public GdtAppliedFeature GetFeature1() => Copy(feature1);
        public void SetFeature1(GdtAppliedFeature value) => feature1 = Swap(feature1, value);
        public GdtAppliedFeature GetFeature2() => Copy(feature2);
        public void SetFeature2(GdtAppliedFeature value) => feature2 = Swap(feature2, value);

        public bool Compute(GdtActualNominal which)
        {
            bool actual = which == GdtActualNominal.Actual;
            Located a = Located.Of(feature1, actual);
            Located b = Located.Of(feature2, actual);
            if (b.Is(OriginType.GdtOriginPoint) && !a.Is(OriginType.GdtOriginPoint) || a.Is(OriginType.GdtOriginPlane) && b.Is(OriginType.GdtOriginLine))
            {
                Located t = a;
                a = b;
                b = t;
            }
            double[] p;
            double[] v;
            if (a.Is(OriginType.GdtOriginPoint))
            {
                p = a.O;
                v = a.D != null && Vec.Length(a.D) > 0.5 ? a.D : b.D;
            }
            else if (a.Is(OriginType.GdtOriginLine) && b.Is(OriginType.GdtOriginPlane))
            {
                double den = Vec.Dot(a.D, b.D);
                if (Math.Abs(den) < 1e-12)
                {
                    return false;
                }
                p = Vec.Add(a.O, Vec.Scale(a.D, Vec.Dot(Vec.Sub(b.O, a.O), b.D) / den));
                v = a.D;
            }
            else if (a.Is(OriginType.GdtOriginLine) && b.Is(OriginType.GdtOriginLine))
            {
                double[] w = Vec.Sub(a.O, b.O);
                double ab = Vec.Dot(a.D, b.D);
                double den = 1.0 - ab * ab;
                if (den < 1e-12)
                {
                    return false;
                }
                double d = Vec.Dot(a.D, w);
                double e = Vec.Dot(b.D, w);
                double[] pa = Vec.Add(a.O, Vec.Scale(a.D, (ab * e - d) / den));
                double[] pb = Vec.Add(b.O, Vec.Scale(b.D, (e - ab * d) / den));
                p = Vec.Scale(Vec.Add(pa, pb), 0.5);
                v = a.D;
            }
            else
            {
                return false;
            }
            if (actual)
            {
                SetActPoint(Vec.Point(p));
                if (v != null)
                {
                    SetActVector(Vec.UnitVector(v));
                }
            }
            else
            {
                SetNomPoint(Vec.Point(p));
                if (v != null)
                {
                    SetNomVector(Vec.UnitVector(v));
                }
            }
            return true;
        }

        public override bool Evaluate() => Compute(GdtActualNominal.Nominal) & Compute(GdtActualNominal.Actual);

        internal override List<GdtFeature> Sources()
        {
            List<GdtFeature> list = new List<GdtFeature>();
            AddSource(list, feature1?.Feature);
            AddSource(list, feature2?.Feature);
            return list;
        }

        internal override void Remap(Func<GdtFeature, GdtFeature> map)
        {
            feature1 = Remap(feature1, map);
            feature2 = Remap(feature2, map);
        }
    }

    /// <summary>The plane through two features (two axes, an axis and a point, a plane and an axis, two parallel planes' middle).</summary>
    public partial class GdtIntersectPlane : GdtSimplePlane
    {
        private GdtAppliedFeature feature1;
        private GdtAppliedFeature feature2;

        public GdtAppliedFeature GetFeature1() => Copy(feature1);
        internal void SetFeature1(GdtAppliedFeature value) => feature1 = Swap(feature1, value);
        public GdtAppliedFeature GetFeature2() => Copy(feature2);
        internal void SetFeature2(GdtAppliedFeature value) => feature2 = Swap(feature2, value);

        public bool Compute(GdtActualNominal which)
        {
            bool actual = which == GdtActualNominal.Actual;
            Located a = Located.Of(feature1, actual);
            Located b = Located.Of(feature2, actual);
            if (b.Is(OriginType.GdtOriginLine) && !a.Is(OriginType.GdtOriginLine) || b.Is(OriginType.GdtOriginPlane) && a.Is(OriginType.GdtOriginPoint))
            {
                Located t = a;
                a = b;
                b = t;
            }
            double[] o;
            double[] n;
            if (a.Is(OriginType.GdtOriginLine) && b.Is(OriginType.GdtOriginLine))
            {
                o = a.O;
                n = Vec.Cross(a.D, b.D);
                if (Vec.Length(n) < 1e-9)
                {
                    n = Vec.Cross(a.D, Vec.Sub(b.O, a.O));
                }
            }
            else if (a.Is(OriginType.GdtOriginLine) && b.Is(OriginType.GdtOriginPoint))
            {
                o = a.O;
                n = Vec.Cross(a.D, Vec.Sub(b.O, a.O));
            }
            else if (a.Is(OriginType.GdtOriginLine) && b.Is(OriginType.GdtOriginPlane))
            {
                o = a.O;
                n = Vec.Cross(b.D, a.D);
            }
            else if (a.Is(OriginType.GdtOriginPlane) && b.Is(OriginType.GdtOriginPoint))
            {
                o = b.O;
                n = a.D;
            }
            else if (a.Is(OriginType.GdtOriginPlane) && b.Is(OriginType.GdtOriginPlane) && Vec.Length(Vec.Cross(a.D, b.D)) < 1e-9)
            {
                o = Vec.Scale(Vec.Add(a.O, b.O), 0.5);
                n = a.D;
            }
            else
            {
                return false;
            }
            if (Vec.Length(n) < 1e-9)
            {
                return false;
            }
            n = Vec.Unit(n);
            GeoPlane previous = GetNomPlane();
            if (previous.I * n[0] + previous.J * n[1] + previous.K * n[2] < 0)
            {
                n = Vec.Scale(n, -1);
            }
            GeoPlane plane = new GeoPlane();
            plane.XYZIJK(o[0], o[1], o[2], n[0], n[1], n[2]);
            if (actual)
            {
                SetActPlane(plane);
            }
            else
            {
                SetNomPlane(plane);
            }
            return true;
        }

        public override bool Evaluate() => Compute(GdtActualNominal.Nominal) & Compute(GdtActualNominal.Actual);

        internal override List<GdtFeature> Sources()
        {
            List<GdtFeature> list = new List<GdtFeature>();
            AddSource(list, feature1?.Feature);
            AddSource(list, feature2?.Feature);
            return list;
        }

        internal override void Remap(Func<GdtFeature, GdtFeature> map)
        {
            feature1 = Remap(feature1, map);
            feature2 = Remap(feature2, map);
        }
    }

    /// <summary>The circle where a plane cuts a cylinder, a cone or a sphere.</summary>
    public partial class GdtIntersectCircle : GdtSimpleCircle
    {
        private GdtAppliedFeature feature1;
        private GdtAppliedFeature feature2;

        internal GdtAppliedFeature GetFeature1() => Copy(feature1);
        internal void SetFeature1(GdtAppliedFeature value) => feature1 = Swap(feature1, value);
        internal GdtAppliedFeature GetFeature2() => Copy(feature2);
        internal void SetFeature2(GdtAppliedFeature value) => feature2 = Swap(feature2, value);

        public bool Compute(GdtActualNominal which)
        {
            bool actual = which == GdtActualNominal.Actual;
            GdtAppliedFeature planeFeature = feature1?.Feature is GdtSimplePlane ? feature1 : feature2;
            GdtAppliedFeature body = planeFeature == feature1 ? feature2 : feature1;
            Located pl = Located.Of(planeFeature, actual);
            if (!pl.Is(OriginType.GdtOriginPlane) || body == null)
            {
                return false;
            }
            bool bodyActual = actual && body.ActualNominal == GdtActualNominal.Actual;
            double[] centre;
            double r;
            double[] n = pl.D;
            if (body.Feature is GdtSimpleCylinder)
            {
                GeoCylinder c = bodyActual ? ((GdtSimpleCylinder)body.Feature).GetActCylinder() : ((GdtSimpleCylinder)body.Feature).GetNomCylinder();
                double[] d = Vec.Unit(Vec.Of(c.I, c.J, c.K));
                double[] o = Vec.Of(c.X, c.Y, c.Z);
                double den = Vec.Dot(d, n);
                if (Math.Abs(den) < 1e-12)
                {
                    return false;
                }
                centre = Vec.Add(o, Vec.Scale(d, Vec.Dot(Vec.Sub(pl.O, o), n) / den));
                r = c.R;
            }
            else if (body.Feature is GdtSimpleCone)
            {
                GeoCone c = bodyActual ? ((GdtSimpleCone)body.Feature).GetActCone() : ((GdtSimpleCone)body.Feature).GetNomCone();
                double[] d = Vec.Unit(Vec.Of(c.I, c.J, c.K));
                double[] apex = Vec.Of(c.X, c.Y, c.Z);
                double den = Vec.Dot(d, n);
                if (Math.Abs(den) < 1e-12)
                {
                    return false;
                }
                centre = Vec.Add(apex, Vec.Scale(d, Vec.Dot(Vec.Sub(pl.O, apex), n) / den));
                r = Vec.Length(Vec.Sub(centre, apex)) * Math.Tan(c.FullAngle / 2.0);
            }
            else if (body.Feature is GdtSimpleSphere)
            {
                GeoSphere s = bodyActual ? ((GdtSimpleSphere)body.Feature).GetActSphere() : ((GdtSimpleSphere)body.Feature).GetNomSphere();
                double[] o = Vec.Of(s.X, s.Y, s.Z);
                double h = Vec.Dot(Vec.Sub(o, pl.O), n);
                if (Math.Abs(h) > s.R)
                {
                    return false;
                }
                centre = Vec.Sub(o, Vec.Scale(n, h));
                r = Math.Sqrt(s.R * s.R - h * h);
            }
            else
            {
                return false;
            }
            GeoCircle circle = new GeoCircle();
            circle.XYZIJKR(centre[0], centre[1], centre[2], n[0], n[1], n[2], r);
            if (actual)
            {
                SetActCircle(circle);
            }
            else
            {
                SetNomCircle(circle);
            }
            return true;
        }

        public override bool Evaluate() => Compute(GdtActualNominal.Nominal) & Compute(GdtActualNominal.Actual);

        internal override List<GdtFeature> Sources()
        {
            List<GdtFeature> list = new List<GdtFeature>();
            AddSource(list, feature1?.Feature);
            AddSource(list, feature2?.Feature);
            return list;
        }

        internal override void Remap(Func<GdtFeature, GdtFeature> map)
        {
            feature1 = Remap(feature1, map);
            feature2 = Remap(feature2, map);
        }
    }

    /// <summary>The least-squares plane of its sub-features (the boundary points of planes, the origins of the others).</summary>
    public partial class GdtBestfitPlane : GdtSimplePlane, IGdtSubFeatures
    {
        private GdtAppliedFeatureCollection subFeatures = new GdtAppliedFeatureCollection();

        public GdtAppliedFeatureCollection GetSubFeatures() => CopyApplied(subFeatures);
        public void SetSubFeatures(GdtAppliedFeatureCollection value) => subFeatures = Swap(subFeatures, value);

        public bool Compute(GdtActualNominal which)
        {
            bool actual = which == GdtActualNominal.Actual;
            GeoPointCollection points = new GeoPointCollection();
            foreach (GdtAppliedFeature a in subFeatures)
            {
                bool act = actual && a.ActualNominal == GdtActualNominal.Actual;
                GdtSimplePlane sp = a.Feature as GdtSimplePlane;
                GeoPointCollection boundary = sp?.GetBoundaryPoints();
                if (boundary != null && boundary.Count > 0)
                {
                    // Each nominal boundary point, moved along the nominal normal onto the plane used.
                    GeoPlane nom = sp.GetNomPlane();
                    GeoPlane used = act ? sp.GetActPlane() : nom;
                    double[] nn = Vec.Unit(Vec.Of(nom.I, nom.J, nom.K));
                    double[] un = Vec.Unit(Vec.Of(used.I, used.J, used.K));
                    double den = Vec.Dot(nn, un);
                    foreach (GeoPoint bp in boundary)
                    {
                        double[] q = Vec.Of(bp);
                        if (Math.Abs(den) > 1e-12)
                        {
                            q = Vec.Add(q, Vec.Scale(nn, Vec.Dot(Vec.Sub(Vec.Of(used.X, used.Y, used.Z), q), un) / den));
                        }
                        points.Add(Vec.Point(q));
                    }
                }
                else
                {
                    Located l = Located.Of(a, actual);
                    if (l.O != null)
                    {
                        points.Add(Vec.Point(l.O));
                    }
                }
            }
            if (points.Count < 3)
            {
                return false;
            }
            GeoPlane fit = new GeoPlane();
            new LeastSquares().Plane(points, fit);
            if (!fit.IsValid)
            {
                return false;
            }
            GeoPlane previous = GetNomPlane();
            if (previous.I * fit.I + previous.J * fit.J + previous.K * fit.K < 0)
            {
                fit.XYZIJK(fit.X, fit.Y, fit.Z, -fit.I, -fit.J, -fit.K);
            }
            if (actual)
            {
                SetActPlane(fit);
            }
            else
            {
                SetNomPlane(fit);
            }
            return true;
        }

        public override bool Evaluate() => Compute(GdtActualNominal.Nominal) & Compute(GdtActualNominal.Actual);

        internal override List<GdtFeature> Sources()
        {
            List<GdtFeature> list = new List<GdtFeature>();
            AddSources(list, subFeatures);
            return list;
        }

        internal override void Remap(Func<GdtFeature, GdtFeature> map)
        {
            subFeatures = Remap(subFeatures, map);
        }
    }

    public partial class GdtBestfitCylinder : GdtSimpleCylinder
    {
        private GeoPlane nomBottom = new GeoPlane();
        private GeoPlane nomTop = new GeoPlane();

        public GeoPlane GetNomBottom() => Copy(nomBottom);
        public void SetNomBottom(GeoPlane value) => nomBottom = Copy(value);
        public GeoPlane GetNomTop() => Copy(nomTop);
        public void SetNomTop(GeoPlane value) => nomTop = Copy(value);
    }

    public partial class GdtBestfitCone : GdtSimpleCone
    {
        private GeoPlane nomBottom = new GeoPlane();
        private GeoPlane nomTop = new GeoPlane();

        public GeoPlane GetNomBottom() => Copy(nomBottom);
        public void SetNomBottom(GeoPlane value) => nomBottom = Copy(value);
        public GeoPlane GetNomTop() => Copy(nomTop);
        public void SetNomTop(GeoPlane value) => nomTop = Copy(value);
    }

    public partial class GdtBestfitLine : GdtSimpleLine
    {
    }
}
