// Stand-in for the outside PrizMetrik library, written from its callers.
using System;
using System.Collections.Generic;
using PrizMetrik.GdtAnalysisSupport;
using PrizMetrik.Geometry;

namespace PrizMetrik.GdtAnalysis
{
    /// <summary>
    /// Checks the tolerancing of one part and lists, for each feature, the tolerances that control each of
    /// its degrees of freedom, the features ordered datums first.
    /// </summary>
    /// <remarks>
    /// Each feature gets a frame (FeatureReferenceFrame): z along its normal or axis, x along the x of the
    /// datum frame of its first tolerance with datums (else along its first distance), square to z. A
    /// tolerance on the feature (or on a pattern it belongs to) counts as:
    /// location (position, composite position, profile with datums, symmetry, concentricity, runout,
    /// tangency): Z of a plane, X and Y of an axis, X, Y and Z of a point; a distance or composite
    /// distance between (on its feature, not its origin): the one of those its direction runs along most;
    /// orientation (orientation, angle between, and position, composite position, profile with datums,
    /// total runout): Rx and Ry of a plane or an axis (a pattern angle: Rz); size (diameter, radius,
    /// width, length, depth, thickness, angle size, cone angle, and a surface profile on a feature of
    /// size): SizeControls; form (flatness, straightness, circularity, cylindricity, profile without
    /// datums): FormControls. A datum feature with no tolerance has none. A feature built from others
    /// (intersection, best fit) has its origin fixed by them (X/Y/ZOriginConstraint).
    /// </remarks>
    public class GdtSinglePartToleranceVerification
    {
        private GdtVerifiedFeatureCollection sorted = new GdtVerifiedFeatureCollection();

        public GdtPart Part { get; set; }

        /// <summary>Whether Verify may first swap the origin and feature of distances whose origin is not located (DetermineBetweenOrigins).</summary>
        public bool AllowBetweenSwap { get; set; } = true;

        /// <summary>The part's features with their controls, from the last Verify: datum features first, then the features located from them.</summary>
        public GdtVerifiedFeatureCollection SortedFeatures
        {
            get { return sorted; }
        }

        /// <summary>
        /// The distances (and angles) between whose feature is located (a datum feature, or located by
        /// another tolerance) while their origin feature is not: they are written the wrong way round.
        /// </summary>
        public GdtAnnotationCollection DetermineBetweenOrigins()
        {
            GdtAnnotationCollection result = new GdtAnnotationCollection();
            foreach (GdtAnnotation a in Annotations())
            {
                GdtFeature origin = a is GdtDistanceBetween ? ((GdtDistanceBetween)a).OriginFeature : a is GdtAngleBetween ? ((GdtAngleBetween)a).OriginFeature : null;
                if (origin != null && a.Feature != null && Anchored(a.Feature, a) && !Anchored(origin, a))
                {
                    result.Add(a);
                }
            }
            return result;
        }

        /// <summary>Swaps the feature and the origin feature of these distances (reversing a given direction) and angles between.</summary>
        public void SwapOrigins(GdtAnnotationCollection annotations)
        {
            if (annotations == null)
            {
                return;
            }
            foreach (GdtAnnotation a in annotations)
            {
                GdtFeature f = a.Feature;
                if (a is GdtDistanceBetween)
                {
                    GdtDistanceBetween d = (GdtDistanceBetween)a;
                    d.ReverseDirection();
                    d.Feature = d.OriginFeature;
                    d.OriginFeature = f;
                }
                else if (a is GdtAngleBetween)
                {
                    GdtAngleBetween b = (GdtAngleBetween)a;
                    b.Feature = b.OriginFeature;
                    b.OriginFeature = f;
                }
            }
        }

        /// <summary>
        /// Classifies the controls of every feature into SortedFeatures; false when a tolerance's datum or
        /// origin does not resolve to a feature of the part (or there is no part).
        /// </summary>
        public bool Verify()
        {
            sorted = new GdtVerifiedFeatureCollection();
            if (Part == null)
            {
                return false;
            }
            if (AllowBetweenSwap)
            {
                SwapOrigins(DetermineBetweenOrigins());
            }
            bool ok = true;
            foreach (GdtAnnotation a in Annotations())
            {
                ok &= Resolves(a);
            }
            List<GdtVerifiedFeature> verified = new List<GdtVerifiedFeature>();
            Dictionary<GdtFeature, List<GdtFeature>> depends = new Dictionary<GdtFeature, List<GdtFeature>>();
            foreach (GdtFeature f in Part.Features)
            {
                if (f == null)
                {
                    continue;
                }
                GdtVerifiedFeature v = Classify(f);
                verified.Add(v);
                depends[f] = Dependencies(v);
            }
            foreach (GdtVerifiedFeature v in Order(verified, depends))
            {
                sorted.Add(v);
            }
            return ok;
        }

        private IEnumerable<GdtAnnotation> Annotations()
        {
            List<GdtAnnotation> list = new List<GdtAnnotation>();
            if (Part != null)
            {
                foreach (GdtAnnotation a in Part.Annotations)
                {
                    if (a != null && !a.IsSuppressed)
                    {
                        list.Add(a);
                    }
                }
            }
            return list;
        }

        private bool InPart(GdtFeature f)
        {
            if (f == null)
            {
                return false;
            }
            foreach (GdtFeature p in Part.Features)
            {
                if (p == f || V.Members(p).Contains(f))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Whether the annotation's datum features and origin features are features of the part.</summary>
        private bool Resolves(GdtAnnotation a)
        {
            if (a.Feature == null)
            {
                return !(a is GdtDatum);
            }
            if (!InPart(a.Feature))
            {
                return false;
            }
            if (a is GdtWithDatums)
            {
                foreach (GdtAppliedDatum d in ((GdtWithDatums)a).AllDatums())
                {
                    if (d.Datum == null || !InPart(d.Datum.Feature))
                    {
                        return false;
                    }
                }
            }
            foreach (GdtObject o in a.GetControllingFeatures())
            {
                if (!InPart(o as GdtFeature))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>Whether a feature is a datum feature or is located by a tolerance other than <paramref name="except"/>.</summary>
        private bool Anchored(GdtFeature f, GdtAnnotation except)
        {
            foreach (GdtAnnotation a in Annotations())
            {
                if (a == except || a.Feature == null || (a.Feature != f && !V.Members(a.Feature).Contains(f)))
                {
                    continue;
                }
                if (a is GdtDatum || a is GdtDistanceBetween || a is GdtCompositeDistanceBetween || a is GdtTangency
                    || a is GdtPosition || a is GdtCompositePosition || a is GdtSymmetry || a is GdtConcentricity
                    || (a is GdtProfile && ((GdtProfile)a).HasDatums))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>The tolerances on the feature, or on a pattern or compound hole it belongs to.</summary>
        private List<GdtAnnotation> Applied(GdtFeature f)
        {
            List<GdtAnnotation> list = new List<GdtAnnotation>();
            foreach (GdtAnnotation a in Annotations())
            {
                if (a.Feature != null && (a.Feature == f || (a.Feature != f && V.Members(a.Feature).Contains(f))))
                {
                    list.Add(a);
                }
            }
            return list;
        }

        private GdtVerifiedFeature Classify(GdtFeature f)
        {
            GdtVerifiedFeature v = new GdtVerifiedFeature(f);
            List<GdtAnnotation> applied = Applied(f);
            FeatureGeometry g;
            bool has = V.Geometry(f, false, out g);
            double[] z = has && g.HasDirection && (g.IsPlane || g.IsLine) ? V.Norm(g.D) : null;
            double[] hintX = null;
            double[] hintZ = null;
            foreach (GdtAnnotation a in applied)
            {
                GdtWithDatums w = a as GdtWithDatums;
                GeoTransform frame = w == null ? null : w.VerifyNominalDatums();
                if (frame != null)
                {
                    hintX = V.Of(frame.R1C1, frame.R1C2, frame.R1C3);
                    hintZ = V.Of(frame.R3C1, frame.R3C2, frame.R3C3);
                    break;
                }
            }
            foreach (GdtAnnotation a in applied)
            {
                double[] u = hintX == null ? Along(a) : null;
                hintX = hintX ?? (u == null || z == null || V.Length(V.Perp(u, z)) < 0.1 ? null : u);
            }
            z = z ?? hintZ ?? V.Of(0, 0, 1);
            double[] x = V.AnyPerp(z, hintX);
            double[] y = V.Cross(z, x);
            v.FeatureReferenceFrame = V.Frame(has ? g.O : V.Of(0, 0, 0), x, y, z);
            char kind = !has ? ' ' : g.IsPlane && g.HasDirection ? 'P' : g.IsLine && g.HasDirection ? 'L' : 'T';
            double size;
            bool ofSize = V.Size(f, false, out size);
            foreach (GdtAnnotation a in applied)
            {
                if (a is GdtDatum)
                {
                    continue;
                }
                if (a is GdtDistanceBetween || a is GdtCompositeDistanceBetween)
                {
                    double[] u = Along(a);
                    if (u == null)
                    {
                        Locate(v, kind, a);
                    }
                    else
                    {
                        LocateAlong(v, kind, a, u, x, y, z);
                    }
                }
                else if (a is GdtTangency)
                {
                    GeoUnitVector u = GdtDistanceBetween.Resolve(new GeoUnitVector(), ((GdtTangency)a).OriginFeature, f, false);
                    if (u.IsValid)
                    {
                        LocateAlong(v, kind, a, V.Of(u), x, y, z);
                    }
                    else
                    {
                        Locate(v, kind, a);
                    }
                }
                else if (a is GdtAngleBetween || a is GdtOrientation)
                {
                    Orient(v, kind, a);
                }
                else if (a is GdtPatternAngleBetween)
                {
                    v.RzControls.Add(a);
                }
                else if (a is GdtDimensionTolerance)
                {
                    v.SizeControls.Add(a);
                }
                else if (a is GdtProfile && !((GdtProfile)a).HasDatums)
                {
                    v.FormControls.Add(a);
                    if (a is GdtSurfaceProfile && ofSize)
                    {
                        v.SizeControls.Add(a);
                    }
                }
                else if (a is GdtWithDatums)
                {
                    Locate(v, kind, a);
                    if (a is GdtPosition || a is GdtCompositePosition || a is GdtProfile || a is GdtTotalRunout)
                    {
                        Orient(v, kind, a);
                    }
                    if (a is GdtSurfaceProfile && ofSize)
                    {
                        v.SizeControls.Add(a);
                    }
                }
                else
                {
                    v.FormControls.Add(a);
                }
            }
            if ((f is GdtIntersectLine || f is GdtIntersectPoint || f is GdtIntersectPlane || f is GdtIntersectCircle
                || f is GdtBestfitPlane || f is GdtBestfitCylinder || f is GdtBestfitCone || f is GdtBestfitLine)
                && f.ReferencedFeatures(null).Count > 0)
            {
                v.XOriginConstraint = true;
                v.YOriginConstraint = true;
                v.ZOriginConstraint = true;
            }
            return v;
        }

        /// <summary>The nominal direction a distance is measured along, or null.</summary>
        private static double[] Along(GdtAnnotation a)
        {
            GeoUnitVector u = a is GdtDistanceBetween ? ((GdtDistanceBetween)a).GetDirectionVector()
                : a is GdtCompositeDistanceBetween ? ((GdtCompositeDistanceBetween)a).GetDirectionVector() : null;
            return u != null && u.IsValid ? V.Of(u) : null;
        }

        private static void Locate(GdtVerifiedFeature v, char kind, GdtAnnotation a)
        {
            if (kind == 'P')
            {
                v.ZControls.Add(a);
                return;
            }
            v.XControls.Add(a);
            v.YControls.Add(a);
            if (kind != 'L')
            {
                v.ZControls.Add(a);
            }
        }

        /// <summary>Puts a distance on the degree of freedom of the feature its direction runs along most.</summary>
        private static void LocateAlong(GdtVerifiedFeature v, char kind, GdtAnnotation a, double[] u, double[] x, double[] y, double[] z)
        {
            double cx = Math.Abs(V.Dot(u, x));
            double cy = Math.Abs(V.Dot(u, y));
            double cz = Math.Abs(V.Dot(u, z));
            if (kind == 'P')
            {
                if (cz >= 0.1)
                {
                    v.ZControls.Add(a);
                }
            }
            else if (kind == 'L')
            {
                if (Math.Max(cx, cy) >= 0.1)
                {
                    (cx >= cy ? v.XControls : v.YControls).Add(a);
                }
            }
            else
            {
                (cx >= cy && cx >= cz ? v.XControls : cy >= cz ? v.YControls : v.ZControls).Add(a);
            }
        }

        private static void Orient(GdtVerifiedFeature v, char kind, GdtAnnotation a)
        {
            if (kind == 'P' || kind == 'L')
            {
                v.RxControls.Add(a);
                v.RyControls.Add(a);
            }
        }

        /// <summary>The features of the part this one is located, oriented or built from.</summary>
        private List<GdtFeature> Dependencies(GdtVerifiedFeature v)
        {
            List<GdtFeature> list = new List<GdtFeature>();
            foreach (GdtAnnotationCollection controls in new[] { v.XControls, v.YControls, v.ZControls, v.RxControls, v.RyControls, v.RzControls })
            {
                foreach (GdtAnnotation a in controls)
                {
                    foreach (GdtObject o in a.GetControllingFeatures())
                    {
                        Depend(list, v.Feature, o as GdtFeature);
                    }
                }
            }
            foreach (GdtPersistancePair p in v.Feature.ReferencedFeatures(null))
            {
                Depend(list, v.Feature, p.NamedObject as GdtFeature);
            }
            return list;
        }

        /// <summary>Records that f depends on the part feature that is (or holds) d.</summary>
        private void Depend(List<GdtFeature> list, GdtFeature f, GdtFeature d)
        {
            if (d == null || d == f)
            {
                return;
            }
            foreach (GdtFeature p in Part.Features)
            {
                if ((p == d || (p != f && V.Members(p).Contains(d) && !Part.Features.Contains(d))) && !list.Contains(p))
                {
                    list.Add(p);
                }
            }
        }

        /// <summary>
        /// Orders the features so that each comes after those it depends on (datum features first: primary,
        /// then secondary, then tertiary datum features, then the rest, each in part order); a cycle is
        /// broken at the first feature of the part left.
        /// </summary>
        private List<GdtVerifiedFeature> Order(List<GdtVerifiedFeature> verified, Dictionary<GdtFeature, List<GdtFeature>> depends)
        {
            Dictionary<GdtFeature, int> rank = DatumRanks();
            List<GdtVerifiedFeature> left = new List<GdtVerifiedFeature>(verified);
            List<GdtVerifiedFeature> result = new List<GdtVerifiedFeature>();
            HashSet<GdtFeature> placed = new HashSet<GdtFeature>();
            while (left.Count > 0)
            {
                List<GdtVerifiedFeature> ready = left.FindAll(v => depends[v.Feature].TrueForAll(d => placed.Contains(d) || !depends.ContainsKey(d)));
                if (ready.Count == 0)
                {
                    ready.Add(left[0]);
                }
                List<GdtVerifiedFeature> level = new List<GdtVerifiedFeature>(ready);
                level.Sort((a, b) =>
                {
                    int c = Rank(rank, a.Feature).CompareTo(Rank(rank, b.Feature));
                    return c != 0 ? c : verified.IndexOf(a).CompareTo(verified.IndexOf(b));
                });
                foreach (GdtVerifiedFeature v in level)
                {
                    result.Add(v);
                    placed.Add(v.Feature);
                    left.Remove(v);
                }
            }
            return result;
        }

        private static int Rank(Dictionary<GdtFeature, int> rank, GdtFeature f)
        {
            int r;
            return rank.TryGetValue(f, out r) ? r : 3;
        }

        /// <summary>0 for primary datum features, 1 secondary, 2 tertiary (the highest tier a feature is used in).</summary>
        private Dictionary<GdtFeature, int> DatumRanks()
        {
            Dictionary<GdtFeature, int> rank = new Dictionary<GdtFeature, int>();
            foreach (GdtAnnotation a in Annotations())
            {
                GdtWithDatums w = a as GdtWithDatums;
                if (w == null)
                {
                    continue;
                }
                GdtAppliedDatumCollection[] tiers = { w.GetPrimaryDatums(), w.GetSecondaryDatums(), w.GetTertiaryDatums() };
                for (int t = 0; t < tiers.Length; t++)
                {
                    foreach (GdtAppliedDatum d in tiers[t])
                    {
                        GdtFeature f = d == null || d.Datum == null ? null : d.Datum.Feature;
                        if (f != null && (!rank.ContainsKey(f) || rank[f] > t))
                        {
                            rank[f] = t;
                        }
                    }
                }
            }
            return rank;
        }
    }
}
