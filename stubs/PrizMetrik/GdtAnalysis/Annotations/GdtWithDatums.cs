// Stand-in for the outside PrizMetrik library, written from its callers.
using System;
using System.Collections.Generic;
using PrizMetrik.Geometry;

namespace PrizMetrik.GdtAnalysis
{
    /// <summary>
    /// Names the callers give to some datum classes of GdtWithDatums.GetDatumClassInfo (see there):
    /// the two-tier frames on a primary plane.
    /// </summary>
    public enum GdtDatumClass
    {
        ThreeWayLocating = 31,
        FourWayLocating = 32,
        RoundCenterLocating = 33,
        HexagonalCenterLocating = 34,
        SixWayLocating = 35,
        SquareCenterLocating = 36,
        ThreeAxisBestFit = 37,
        SixAxisBestFit = 39
    }

    /// <summary>
    /// A geometric tolerance that references datums: its datum reference frame, nominal and actual, the
    /// degrees of freedom that frame fixes and how far the toleranced feature may move in its zone.
    /// </summary>
    /// <remarks>
    /// Transforms follow GeoTransform (row vectors; a.Transform(b) = a.Invert().Multiply(b)).
    /// VerifyNominalDatums returns the nominal frame and VerifyActualDatums the actual frame (datum
    /// coordinates to world: origin, x, y and z axes of the frame in the world), so that
    /// VerifyNominalDatums().Transform(VerifyActualDatums()) is the motion that carries the part from its
    /// nominal onto its actual datums (the identity while the datum features are at nominal).
    /// The frame: a plane sets z to its normal and the origin onto itself; an axis sets z to its
    /// direction and the origin onto itself; a point sets the origin. Later datum features fix what is
    /// still free: the origin moves (within the directions still free) onto them, and x is set by the
    /// first one that gives a direction square to z (a plane normal, an axis, or the offset of an axis or
    /// point from the origin). What no datum fixes keeps the nominal frame's value in the actual frame.
    /// </remarks>
    public abstract class GdtWithDatums : GdtAnnotation
    {
        private GdtAppliedDatumCollection primary = new GdtAppliedDatumCollection();
        private GdtAppliedDatumCollection secondary = new GdtAppliedDatumCollection();
        private GdtAppliedDatumCollection tertiary = new GdtAppliedDatumCollection();

        public double Tolerance { get; set; }

        public GdtMCM Modifier { get; set; }

        public GdtAppliedDatumCollection GetPrimaryDatums()
        {
            return primary;
        }

        public GdtAppliedDatumCollection GetSecondaryDatums()
        {
            return secondary;
        }

        public GdtAppliedDatumCollection GetTertiaryDatums()
        {
            return tertiary;
        }

        public void SetPrimaryDatums(GdtAppliedDatumCollection datums)
        {
            primary = Swap(primary, datums);
        }

        public void SetSecondaryDatums(GdtAppliedDatumCollection datums)
        {
            secondary = Swap(secondary, datums);
        }

        public void SetTertiaryDatums(GdtAppliedDatumCollection datums)
        {
            tertiary = Swap(tertiary, datums);
        }

        /// <summary>The datum features of the frame.</summary>
        public override GdtObjectCollection GetControllingFeatures()
        {
            GdtObjectCollection result = new GdtObjectCollection();
            foreach (GdtAppliedDatum d in AllDatums())
            {
                if (d.Datum != null && d.Datum.Feature != null && !result.Contains(d.Datum.Feature))
                {
                    result.Add(d.Datum.Feature);
                }
            }
            return result;
        }

        public override object Clone()
        {
            GdtWithDatums copy = (GdtWithDatums)base.Clone();
            copy.primary = Copy(primary);
            copy.secondary = Copy(secondary);
            copy.tertiary = Copy(tertiary);
            return copy;
        }

        /// <summary>The nominal datum reference frame, or null when it has no datum feature.</summary>
        public GeoTransform VerifyNominalDatums()
        {
            Frame n = BuildFrame(false, null);
            return n == null ? null : n.Transform;
        }

        /// <summary>The actual datum reference frame, or null when it has no datum feature.</summary>
        public GeoTransform VerifyActualDatums()
        {
            Frame n = BuildFrame(false, null);
            Frame a = n == null ? null : BuildFrame(true, n);
            return a == null ? null : a.Transform;
        }

        /// <summary>
        /// The actual datum reference frame; <paramref name="limitedDOF"/> tells whether the datums leave
        /// some degree of freedom free, and <paramref name="zones"/> receives the datum references on which
        /// the frame may shift (those at a material condition).
        /// </summary>
        public GeoTransform VerifyActualDatumsLimitedDOF(ref bool limitedDOF, DatumZoneCollection zones)
        {
            Frame n = BuildFrame(false, null);
            if (n == null)
            {
                return null;
            }
            limitedDOF = n.Free.Count > 0 || !n.XFixed;
            foreach (GdtAppliedDatum d in AllDatums())
            {
                if (zones != null && d.AtMaterialCondition && d.Datum != null && d.Datum.Feature != null)
                {
                    zones.Add(d);
                }
            }
            return BuildFrame(true, n).Transform;
        }

        /// <summary>
        /// Which motions of the datum reference frame its datum features fix (true) or leave free (false):
        /// translations along and rotations (pitch, yaw, roll) about the frame's x, y and z.
        /// </summary>
        public void NominalDOFs(ref bool x, ref bool y, ref bool z, ref bool pitch, ref bool yaw, ref bool roll)
        {
            Frame n = BuildFrame(false, null);
            if (n == null)
            {
                x = y = z = pitch = yaw = roll = false;
                return;
            }
            x = !n.IsFree(n.X);
            y = !n.IsFree(n.Y);
            z = !n.IsFree(n.Z);
            pitch = n.ZFixed;
            yaw = n.ZFixed;
            roll = n.ZFixed && n.XFixed;
        }

        /// <summary>
        /// Classifies the datum reference frame by what its primary, secondary and tertiary datum features
        /// are (P plane, L axis, T point, S closed slot; '.' any), and tells whether a datum is referenced
        /// at a material condition.
        /// </summary>
        /// <remarks>
        /// Primary plane (30-39 two tiers, 300-399 three): P 30, PP 31, PT 33, PL 37, PS. 313, PLL 311,
        /// PLT 312, PLP 314, PPL 315, PPT 316, PT. 317, PPP 318.
        /// Primary axis (200-220): L 200, LP 212, LPP 211, LPL 214, LPT 216, LL. 218, LT. 220.
        /// Primary point: 100 + 10 s + t with s, t = 1 plane, 2 axis, 3 point, 0 none.
        /// No datum feature: 0.
        /// </remarks>
        public void GetDatumClassInfo(ref int datumClass, ref bool atMaterialCondition)
        {
            atMaterialCondition = false;
            foreach (GdtAppliedDatum d in AllDatums())
            {
                atMaterialCondition |= d.AtMaterialCondition;
            }
            string k = TierKind(primary) + TierKind(secondary) + TierKind(tertiary);
            datumClass = ClassOf(k);
        }

        /// <summary>
        /// How far the toleranced feature, with its datum reference frame, may move along
        /// <paramref name="direction"/>: the point of its tolerance zone (and of the shift the datums at a
        /// material condition allow) farthest that way. The zone is square to the axis
        /// <paramref name="centroidVector"/>, or along the plane normal <paramref name="normal"/>, or, when
        /// both are null, set by the feature itself; those directions (nominal) are carried to the actual
        /// frame <paramref name="transform"/>.
        /// </summary>
        public GeoVector DOFLimits(GeoUnitVector direction, GeoUnitVector centroidVector, GeoUnitVector normal, GeoTransform transform)
        {
            double[] total = V.Of(0, 0, 0);
            if (direction == null || !direction.IsValid)
            {
                return V.Vector(total);
            }
            double[] d = V.Of(direction);
            GeoTransform motion = null;
            GeoTransform nominal = transform == null ? null : VerifyNominalDatums();
            if (nominal != null)
            {
                motion = nominal.Transform(transform);
            }
            double half = Math.Abs(Tolerance) / 2.0;
            if (half > 0.0)
            {
                FeatureGeometry g;
                double[] axis = centroidVector != null && centroidVector.IsValid ? V.Of(centroidVector) : null;
                double[] plane = normal != null && normal.IsValid ? V.Of(normal) : null;
                bool ball = false;
                if (axis == null && plane == null && V.Geometry(Feature, false, out g))
                {
                    if (g.IsLine && g.HasDirection)
                    {
                        axis = V.Norm(g.D);
                    }
                    else if (g.IsPlane && g.HasDirection)
                    {
                        plane = V.Norm(g.D);
                    }
                    else
                    {
                        ball = true;
                    }
                }
                double[] slab = PlanarZone();
                if (axis != null && slab != null)
                {
                    plane = slab;
                    axis = null;
                }
                if (motion != null)
                {
                    axis = axis == null ? null : V.Rotate(axis, motion);
                    plane = plane == null ? null : V.Rotate(plane, motion);
                }
                total = V.Add(total, axis != null ? Disk(d, axis, half) : plane != null ? Slab(d, plane, half) : ball ? V.Mul(d, half) : V.Of(0, 0, 0));
            }
            foreach (GdtAppliedDatum ad in AllDatums())
            {
                total = V.Add(total, DatumShift(ad, d));
            }
            return V.Vector(total);
        }

        /// <summary>
        /// Whether the tolerance can be applied: it has a feature, its datums resolve to datum features,
        /// and material conditions stand only on features of size.
        /// </summary>
        public bool Check()
        {
            double size;
            if (Feature == null || ((Modifier == GdtMCM.MMC || Modifier == GdtMCM.LMC) && !V.Size(Feature, false, out size)))
            {
                return false;
            }
            foreach (GdtAppliedDatum d in AllDatums())
            {
                if (d == null || d.Datum == null || d.Datum.Feature == null || (d.AtMaterialCondition && !V.Size(d.Datum.Feature, false, out size)))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>The direction across a planar (two parallel planes) zone, or null for a zone round an axis.</summary>
        internal virtual double[] PlanarZone()
        {
            return null;
        }

        internal IEnumerable<GdtAppliedDatum> AllDatums()
        {
            foreach (GdtAppliedDatumCollection tier in new[] { primary, secondary, tertiary })
            {
                foreach (GdtAppliedDatum d in tier)
                {
                    if (d != null)
                    {
                        yield return d;
                    }
                }
            }
        }

        internal bool HasDatums
        {
            get { return primary.Count > 0; }
        }

        /// <summary>The nominal-to-actual motion of the datum reference frame, or null without datums.</summary>
        internal GeoTransform DatumMotion()
        {
            GeoTransform n = VerifyNominalDatums();
            GeoTransform a = VerifyActualDatums();
            return n == null || a == null ? null : n.Transform(a);
        }

        private GdtAppliedDatumCollection Swap(GdtAppliedDatumCollection old, GdtAppliedDatumCollection now)
        {
            foreach (GdtAppliedDatum d in old)
            {
                Refer(d == null ? null : d.Datum, null);
            }
            now = now ?? new GdtAppliedDatumCollection();
            foreach (GdtAppliedDatum d in now)
            {
                Refer(null, d == null ? null : d.Datum);
            }
            return now;
        }

        private static GdtAppliedDatumCollection Copy(GdtAppliedDatumCollection c)
        {
            GdtAppliedDatumCollection copy = new GdtAppliedDatumCollection();
            foreach (GdtAppliedDatum d in c)
            {
                copy.Add(d == null ? null : new GdtAppliedDatum(d.Datum, d.Modifier, d.Usage));
            }
            return copy;
        }

        /// <summary>The shift a datum referenced at a material condition allows along d: half the departure of the datum feature's actual size from that condition.</summary>
        private static double[] DatumShift(GdtAppliedDatum ad, double[] d)
        {
            GdtFeature f = ad.Datum == null ? null : ad.Datum.Feature;
            double actual;
            double lower;
            double upper;
            FeatureGeometry g;
            if (!ad.AtMaterialCondition || !V.Size(f, true, out actual) || !V.SizeLimits(f, out lower, out upper) || !V.Geometry(f, true, out g))
            {
                return V.Of(0, 0, 0);
            }
            bool mmcIsSmall = f.IsInner;
            double condition = (ad.Modifier == GdtMCM.MMC) == mmcIsSmall ? lower : upper;
            double shift = Math.Abs(actual - condition) / 2.0;
            if (g.IsLine && g.HasDirection)
            {
                return Disk(d, V.Norm(g.D), shift);
            }
            if (g.IsPlane && g.HasDirection)
            {
                return Slab(d, V.Norm(g.D), shift);
            }
            return V.Mul(d, shift);
        }

        /// <summary>The point of a disk of radius r square to the axis farthest along d.</summary>
        private static double[] Disk(double[] d, double[] axis, double r)
        {
            double[] u = V.Norm(V.Perp(d, V.Norm(axis)));
            return u == null ? V.Of(0, 0, 0) : V.Mul(u, r);
        }

        /// <summary>The point of a slab of half width h along the normal n farthest along d.</summary>
        private static double[] Slab(double[] d, double[] n, double h)
        {
            n = V.Norm(n);
            double s = V.Dot(d, n);
            return Math.Abs(s) < V.Eps ? V.Of(0, 0, 0) : V.Mul(n, s > 0 ? h : -h);
        }

        private static string TierKind(GdtAppliedDatumCollection tier)
        {
            foreach (GdtAppliedDatum d in tier)
            {
                FeatureGeometry g;
                GdtFeature f = d == null || d.Datum == null ? null : d.Datum.Feature;
                if (f is GdtSimpleClosedSlot)
                {
                    return "S";
                }
                if (V.Geometry(f, false, out g))
                {
                    return g.IsPlane && g.HasDirection ? "P" : g.IsLine && g.HasDirection ? "L" : "T";
                }
            }
            return "";
        }

        private static int ClassOf(string k)
        {
            if (k.Length == 0)
            {
                return 0;
            }
            if (k[0] == 'S')
            {
                k = "L" + k.Substring(1);
            }
            string s = k.Length > 1 ? k.Substring(1, 1) : "";
            string t = k.Length > 2 ? k.Substring(2, 1) : "";
            if (k[0] == 'P')
            {
                if (s == "S")
                {
                    return 313;
                }
                t = t == "S" ? "L" : t;
                switch (s + t)
                {
                    case "": return 30;
                    case "P": return 31;
                    case "T": return 33;
                    case "L": return 37;
                    case "LL": return 311;
                    case "LT": return 312;
                    case "LP": return 314;
                    case "PL": return 315;
                    case "PT": return 316;
                    case "PP": return 318;
                    default: return 317;
                }
            }
            if (k[0] == 'L')
            {
                s = s == "S" ? "L" : s;
                t = t == "S" ? "L" : t;
                switch (s + t)
                {
                    case "": return 200;
                    case "P": return 212;
                    case "PP": return 211;
                    case "PL": return 214;
                    case "PT": return 216;
                    default: return s == "L" ? 218 : 220;
                }
            }
            return 100 + 10 * Code(s) + Code(t);
        }

        private static int Code(string kind)
        {
            return kind == "P" ? 1 : kind == "L" || kind == "S" ? 2 : kind == "T" ? 3 : 0;
        }

        /// <summary>
        /// Sets up the datum reference frame from the nominal or the actual geometry of the datum features;
        /// the actual one starts from the nominal frame <paramref name="seed"/>, so what the datums leave
        /// free does not move.
        /// </summary>
        private Frame BuildFrame(bool actual, Frame seed)
        {
            List<FeatureGeometry> geometry = new List<FeatureGeometry>();
            bool hasPrimary = false;
            foreach (GdtAppliedDatumCollection tier in new[] { primary, secondary, tertiary })
            {
                foreach (GdtAppliedDatum d in tier)
                {
                    FeatureGeometry g;
                    if (d != null && d.Datum != null && V.Geometry(d.Datum.Feature, actual, out g))
                    {
                        geometry.Add(g);
                        hasPrimary |= tier == primary;
                    }
                }
            }
            if (!hasPrimary)
            {
                return null;
            }
            Frame f = new Frame();
            f.O = seed != null ? seed.O : geometry[0].O;
            f.Free = new List<double[]> { V.Of(1, 0, 0), V.Of(0, 1, 0), V.Of(0, 0, 1) };
            for (int i = 0; i < geometry.Count; i++)
            {
                FeatureGeometry g = geometry[i];
                double[] dir = (g.IsPlane || g.IsLine) && g.HasDirection ? V.Norm(g.D) : null;
                if (dir != null && g.IsPlane)
                {
                    f.Constrain(dir, g.O);
                }
                else if (dir != null)
                {
                    double[] u1 = V.AnyPerp(dir, f.Free.Count > 0 ? f.Free[0] : null);
                    f.Constrain(u1, g.O);
                    f.Constrain(V.Cross(dir, u1), g.O);
                }
                else
                {
                    f.Constrain(V.Of(1, 0, 0), g.O);
                    f.Constrain(V.Of(0, 1, 0), g.O);
                    f.Constrain(V.Of(0, 0, 1), g.O);
                }
                // The nominal frame decides which datum feature sets z and x, and how; the actual one follows it.
                double[] offset = V.Sub(g.O, f.O);
                if (!f.ZFixed && (seed == null || seed.ZFrom == i))
                {
                    bool byOffset = seed != null ? seed.ZByOffset : dir == null;
                    f.Z = byOffset ? V.Norm(offset) : dir;
                    f.ZFixed = f.Z != null;
                    f.ZFrom = f.ZFixed ? i : -1;
                    f.ZByOffset = byOffset;
                }
                else if (f.ZFixed && !f.XFixed && (seed == null || seed.XFrom == i))
                {
                    double[] u = dir == null ? null : V.Perp(dir, f.Z);
                    bool byOffset = seed != null ? seed.XByOffset : (u == null || V.Length(u) < 0.1) && !g.IsPlane;
                    u = byOffset ? V.Perp(offset, f.Z) : u;
                    f.X = u == null || V.Length(u) < (byOffset ? 1e-6 : 0.1) ? null : V.Norm(u);
                    f.XFixed = f.X != null;
                    f.XFrom = f.XFixed ? i : -1;
                    f.XByOffset = byOffset;
                }
            }
            if (!f.ZFixed)
            {
                f.Z = seed != null ? seed.Z : V.Of(0, 0, 1);
            }
            if (!f.XFixed)
            {
                f.X = V.AnyPerp(f.Z, seed != null ? seed.X : V.Of(1, 0, 0));
            }
            f.Y = V.Cross(f.Z, f.X);
            return f;
        }

        /// <summary>A datum reference frame being set up.</summary>
        private sealed class Frame
        {
            public double[] O;
            public double[] X;
            public double[] Y;
            public double[] Z;
            public bool XFixed;
            public bool ZFixed;

            /// <summary>Which datum feature set z and x (-1: none), and whether by its offset from the origin rather than its direction.</summary>
            public int ZFrom = -1;
            public int XFrom = -1;
            public bool ZByOffset;
            public bool XByOffset;

            /// <summary>An orthonormal basis of the translations no datum fixes yet.</summary>
            public List<double[]> Free;

            public GeoTransform Transform
            {
                get { return V.Frame(O, X, Y, Z); }
            }

            public bool IsFree(double[] v)
            {
                return V.Length(Project(v)) > 0.5;
            }

            /// <summary>Moves the origin, within the free translations, onto the plane through p square to m.</summary>
            public void Constrain(double[] m, double[] p)
            {
                double[] v = Project(m);
                double l = V.Length(v);
                if (l < 0.1)
                {
                    return;
                }
                v = V.Mul(v, 1.0 / l);
                O = V.Add(O, V.Mul(v, V.Dot(m, V.Sub(p, O)) / V.Dot(m, v)));
                List<double[]> rest = new List<double[]>();
                foreach (double[] b in Free)
                {
                    double[] u = V.Perp(b, v);
                    foreach (double[] r in rest)
                    {
                        u = V.Perp(u, r);
                    }
                    if (V.Length(u) > 1e-6)
                    {
                        rest.Add(V.Norm(u));
                    }
                }
                Free = rest;
            }

            private double[] Project(double[] m)
            {
                double[] v = V.Of(0, 0, 0);
                foreach (double[] b in Free)
                {
                    v = V.Add(v, V.Mul(b, V.Dot(m, b)));
                }
                return v;
            }
        }
    }
}
