// Stand-in for the outside PrizMetrik library, written from its callers.
using System;
using System.Collections;
using System.Collections.Generic;
using PrizMetrik.Geometry;

namespace PrizMetrik.GdtAnalysis
{
    /// <summary>
    /// A distance from the origin feature to the feature: along the direction vector when one is given
    /// (square to a plane or axis origin when NormalTo), else square to the origin plane or axis.
    /// </summary>
    public class GdtDistanceBetween : GdtDimensionTolerance
    {
        /// <summary>Which side of a feature of size a distance or measurement uses; None uses the feature as such.</summary>
        public enum GdtDistanceFeatureOfSizeUsage
        {
            None = 0,
            GdtSingleFeatureOfSize = None,
            UseActual = None,
            FromFeature = 1,
            EndPoint1 = FromFeature,
            MinimumSide = FromFeature,
            ToFeature = 2,
            EndPoint2 = ToFeature,
            MaximumSide = ToFeature,
            Size = None
        }

        public enum GdtDistanceBetweenDirection
        {
            /// <summary>Along the direction vector, with sign.</summary>
            GdtInDirectionWithSign = 0,
            /// <summary>Along a specified direction vector.</summary>
            Specify = 1
        }

        public enum GdtDistanceDimension
        {
            GdtDistanceTypeUnspecified = 0,
            Linear = 1,
            GdtHorizontal = 2,
            /// <summary>Along the line from the origin to the feature.</summary>
            GdtAxial = 3
        }

        public enum GdtDistanceComputeAnswerBy
        {
            /// <summary>From the features' origins.</summary>
            GdtComputeFromAll = 0,
            /// <summary>From the measured points of the feature: the least and the most (two results).</summary>
            GdtComputeFromLessOrMoreMaterial = 1
        }

        private GdtFeature originFeature;
        private GeoUnitVector direction = new GeoUnitVector();
        private GdtDistanceBetweenResultCollection results = new GdtDistanceBetweenResultCollection();

        public GdtFeature OriginFeature
        {
            get { return originFeature; }
            set { SetReference(ref originFeature, value); }
        }

        public bool NormalTo { get; set; }

        public GdtDistanceBetweenDirection Direction { get; set; }

        public GdtDistanceDimension Dimension { get; set; }

        public GdtDistanceComputeAnswerBy ComputeAnswerBy { get; set; }

        public GdtDistanceFeatureOfSizeUsage FeatureFosUsage { get; set; }

        /// <summary>
        /// The direction vector: as given, else worked out from the nominal geometry (the origin plane's
        /// normal, the square from the origin axis, or the line from the origin point) pointing to the
        /// feature; not valid when neither is there.
        /// </summary>
        public GeoUnitVector GetDirectionVector()
        {
            return Resolve(direction, originFeature, Feature, Dimension == GdtDistanceDimension.GdtAxial);
        }

        public void SetDirectionVector(GeoUnitVector vector)
        {
            direction = vector == null ? new GeoUnitVector() : vector.Clone();
        }

        /// <summary>Reverses the given direction vector (when one is given).</summary>
        internal void ReverseDirection()
        {
            if (direction.IsValid)
            {
                direction = new GeoUnitVector(-direction.I, -direction.J, -direction.K);
            }
        }

        /// <summary>
        /// Measures the actual distance. From all: one result, at the feature's origin. From less or more
        /// material: the least and the most over the feature's measured points (false when it has none).
        /// Each result is signed by side, not by any vector: positive on the side of the origin the
        /// feature nominally lies on, negative past the origin (the caller orients it along its own
        /// direction, and takes two results of opposite sign as a feature crossing the origin).
        /// </summary>
        public bool Evaluate()
        {
            results = new GdtDistanceBetweenResultCollection();
            FeatureGeometry o;
            FeatureGeometry f;
            FeatureGeometry on;
            FeatureGeometry fn;
            if (!V.Geometry(originFeature, true, out o) || !V.Geometry(Feature, true, out f)
                || !V.Geometry(originFeature, false, out on) || !V.Geometry(Feature, false, out fn))
            {
                return false;
            }
            double[] dir = Along(o, f);
            double side = V.Distance(on, fn.O, fn, Along(on, fn), NormalTo) < 0.0 ? -1.0 : 1.0;
            if (ComputeAnswerBy == GdtDistanceComputeAnswerBy.GdtComputeFromAll)
            {
                results.Add(new GdtDistanceBetweenResult(side * V.Distance(o, f.O, f, dir, NormalTo), V.Point(fn.O), V.Point(f.O)));
                return true;
            }
            GdtDistanceBetweenResult least = null;
            GdtDistanceBetweenResult most = null;
            foreach (CompPt c in Feature.GetCompPts())
            {
                GdtDistanceBetweenResult r = new GdtDistanceBetweenResult(side * V.Distance(o, V.Of(c.GetActPoint()), f, dir, NormalTo), c.GetNomPoint(), c.GetActPoint());
                least = least == null || r.MeasuredResult < least.MeasuredResult ? r : least;
                most = most == null || r.MeasuredResult > most.MeasuredResult ? r : most;
            }
            if (least == null)
            {
                return false;
            }
            results.Add(least);
            results.Add(most);
            return true;
        }

        /// <summary>The results of the last Evaluate.</summary>
        public GdtDistanceBetweenResultCollection GetResults()
        {
            return results;
        }

        public override GdtObjectCollection GetControllingFeatures()
        {
            return Controlling(originFeature, null);
        }

        public override object Clone()
        {
            GdtDistanceBetween copy = (GdtDistanceBetween)base.Clone();
            copy.results = new GdtDistanceBetweenResultCollection();
            return copy;
        }

        /// <summary>The nominal or actual distance, as a size (the sign only tells the side).</summary>
        internal override bool Measure(bool actual, out double value)
        {
            return Signed(actual, out value) && (value = Math.Abs(value)) >= 0.0;
        }

        /// <summary>The nominal or actual distance, signed along the direction it is measured in.</summary>
        internal bool Signed(bool actual, out double value)
        {
            FeatureGeometry o;
            FeatureGeometry f;
            value = 0.0;
            if (!V.Geometry(originFeature, actual, out o) || !V.Geometry(Feature, actual, out f))
            {
                return false;
            }
            value = V.Distance(o, f.O, f, Along(o, f), NormalTo);
            return true;
        }

        /// <summary>The direction the distance is measured along: the given one, or the axial one, or none (square to the origin).</summary>
        internal double[] Along(FeatureGeometry origin, FeatureGeometry feature)
        {
            if (direction.IsValid)
            {
                return V.Of(direction);
            }
            return Dimension == GdtDistanceDimension.GdtAxial ? V.Norm(V.Sub(feature.O, origin.O)) : null;
        }

        internal static GeoUnitVector Resolve(GeoUnitVector given, GdtFeature origin, GdtFeature feature, bool axial)
        {
            FeatureGeometry o;
            FeatureGeometry f;
            if (given.IsValid || !V.Geometry(origin, false, out o) || !V.Geometry(feature, false, out f))
            {
                return given.Clone();
            }
            double[] w = V.Sub(f.O, o.O);
            double[] d = axial ? null : o.IsPlane && o.HasDirection ? V.Norm(o.D)
                : o.IsLine && o.HasDirection ? V.Norm(V.Perp(w, V.Norm(o.D)))
                : f.IsPlane && f.HasDirection ? V.Norm(f.D) : null;
            d = d ?? V.Norm(w);
            if (d == null)
            {
                return new GeoUnitVector();
            }
            return V.Unit(V.Dot(d, w) < 0.0 ? V.Mul(d, -1.0) : d);
        }

        internal static GdtObjectCollection Controlling(GdtFeature a, GdtFeature b)
        {
            GdtObjectCollection result = new GdtObjectCollection();
            foreach (GdtFeature f in new[] { a, b })
            {
                if (f != null && !result.Contains(f))
                {
                    result.Add(f);
                }
            }
            return result;
        }
    }

    /// <summary>One measured distance: its value and where it was taken on the feature, nominally and actually.</summary>
    public class GdtDistanceBetweenResult
    {
        internal GdtDistanceBetweenResult(double measured, GeoPoint nominalPoint, GeoPoint actualPoint)
        {
            MeasuredResult = measured;
            NominalPoint = nominalPoint;
            ActualPoint = actualPoint;
        }

        /// <summary>The distance, positive on the side of the origin the feature nominally lies on.</summary>
        public double MeasuredResult { get; private set; }

        public GeoPoint NominalPoint { get; private set; }

        public GeoPoint ActualPoint { get; private set; }
    }

    public class GdtDistanceBetweenResultCollection : CollectionBase
    {
        public GdtDistanceBetweenResult this[int index]
        {
            get { return (GdtDistanceBetweenResult)List[index]; }
        }

        internal void Add(GdtDistanceBetweenResult result)
        {
            List.Add(result);
        }
    }

    /// <summary>
    /// A composite distance to a pattern: the upper tier locates the pattern from the origin feature
    /// (the limits of this dimension), the lower tier relates the pattern's features to each other
    /// (ToleranceLowerTier wide, centered on their nominal spacing).
    /// </summary>
    public class GdtCompositeDistanceBetween : GdtDimensionTolerance
    {
        private GdtFeature originFeature;
        private GdtFeature originIntraFeature;
        private GeoUnitVector direction = new GeoUnitVector();

        public GdtFeature OriginFeature
        {
            get { return originFeature; }
            set { SetReference(ref originFeature, value); }
        }

        /// <summary>The feature of the pattern the lower tier is measured from.</summary>
        public GdtFeature OriginFeatureIntraFeature
        {
            get { return originIntraFeature; }
            set { SetReference(ref originIntraFeature, value); }
        }

        /// <summary>The width of the lower tier's tolerance zone.</summary>
        public double ToleranceLowerTier { get; set; }

        /// <summary>The direction vector: as given, else worked out as for a distance between from the origin feature to the feature.</summary>
        public GeoUnitVector GetDirectionVector()
        {
            return GdtDistanceBetween.Resolve(direction, originFeature, Feature, false);
        }

        public void SetDirectionVector(GeoUnitVector vector)
        {
            direction = vector == null ? new GeoUnitVector() : vector.Clone();
        }

        /// <summary>The upper tier as a distance between from the origin feature to the pattern.</summary>
        public GdtDistanceBetween PatternLocatingDistanceBetween()
        {
            GdtDistanceBetween d = Tier();
            d.Nominal = Nominal;
            d.UpperLimit = UpperLimit;
            d.LowerLimit = LowerLimit;
            d.PlusTolerance = PlusTolerance;
            d.MinusTolerance = MinusTolerance;
            d.Feature = Feature;
            d.OriginFeature = originFeature;
            return d;
        }

        /// <summary>The lower tier as a distance between (between two features of the pattern, set by the caller).</summary>
        public GdtDistanceBetween FeatureLocatingDistanceBetween()
        {
            GdtDistanceBetween d = Tier();
            d.PlusTolerance = ToleranceLowerTier / 2.0;
            d.MinusTolerance = ToleranceLowerTier / 2.0;
            return d;
        }

        /// <summary>
        /// Chains the features of the pattern in order along the direction vector (else from the first to
        /// the farthest): children1[i] to children2[i] are neighbours. False when the feature is no pattern.
        /// </summary>
        public bool SortChain(GdtObjectCollection children1, GdtObjectCollection children2)
        {
            List<GdtFeature> members = V.Members(Feature);
            List<double[]> origins = new List<double[]>();
            foreach (GdtFeature m in members)
            {
                FeatureGeometry g;
                if (!V.Geometry(m, false, out g))
                {
                    return false;
                }
                origins.Add(g.O);
            }
            if (members.Count < 2)
            {
                return false;
            }
            double[] far = origins[1];
            foreach (double[] p in origins)
            {
                far = V.Length(V.Sub(p, origins[0])) > V.Length(V.Sub(far, origins[0])) ? p : far;
            }
            double[] axis = direction.IsValid ? V.Of(direction) : V.Norm(V.Sub(far, origins[0]));
            if (axis == null)
            {
                return false;
            }
            List<int> order = new List<int>();
            for (int i = 0; i < members.Count; i++)
            {
                order.Add(i);
            }
            order.Sort((a, b) => V.Dot(origins[a], axis).CompareTo(V.Dot(origins[b], axis)));
            for (int i = 0; i + 1 < order.Count; i++)
            {
                children1.Add(members[order[i]]);
                children2.Add(members[order[i + 1]]);
            }
            return true;
        }

        public override GdtObjectCollection GetControllingFeatures()
        {
            return GdtDistanceBetween.Controlling(originFeature, originIntraFeature);
        }

        private GdtDistanceBetween Tier()
        {
            GdtDistanceBetween d = new GdtDistanceBetween();
            d.Name = Name;
            d.Type = Type;
            d.LimitsAndFitsCode = LimitsAndFitsCode;
            d.BlockToleranceDecimalPlaces = BlockToleranceDecimalPlaces;
            d.BlockTolerances = BlockTolerances;
            d.Dimension = GdtDistanceBetween.GdtDistanceDimension.Linear;
            d.SetDirectionVector(direction);
            d.Direction = direction.IsValid ? GdtDistanceBetween.GdtDistanceBetweenDirection.Specify : GdtDistanceBetween.GdtDistanceBetweenDirection.GdtInDirectionWithSign;
            return d;
        }
    }

    /// <summary>
    /// An angle (radians) between the directions of the origin feature and the feature (plane normals,
    /// axes), seen in the plane square to the direction vector when one is given.
    /// </summary>
    public class GdtAngleBetween : GdtDimensionTolerance
    {
        private GdtFeature originFeature;
        private GeoUnitVector direction = new GeoUnitVector();

        public GdtFeature OriginFeature
        {
            get { return originFeature; }
            set { SetReference(ref originFeature, value); }
        }

        /// <summary>The actual angle found by the last Evaluate.</summary>
        public double MeasuredDeviation { get; private set; }

        /// <summary>The direction vector: as given, else the normal of the plane of the two nominal directions (not valid when they are parallel).</summary>
        public GeoUnitVector GetDirectionVector()
        {
            FeatureGeometry o;
            FeatureGeometry f;
            if (direction.IsValid || !V.Geometry(originFeature, false, out o) || !V.Geometry(Feature, false, out f) || !o.HasDirection || !f.HasDirection)
            {
                return direction.Clone();
            }
            return V.Unit(V.Cross(o.D, f.D));
        }

        public void SetDirectionVector(GeoUnitVector vector)
        {
            direction = vector == null ? new GeoUnitVector() : vector.Clone();
        }

        /// <summary>Measures the actual angle into MeasuredDeviation; false when either feature has no direction.</summary>
        public bool Evaluate()
        {
            double value;
            bool ok = Measure(true, out value);
            MeasuredDeviation = ok ? value : 0.0;
            return ok;
        }

        public override GdtObjectCollection GetControllingFeatures()
        {
            return GdtDistanceBetween.Controlling(originFeature, null);
        }

        /// <summary>
        /// The angle between the two directions, or its supplement: the one nearer the nominal (the given
        /// Nominal, else the middle of the limits, else the acute one); the actual follows the nominal's choice.
        /// </summary>
        internal override bool Measure(bool actual, out double value)
        {
            value = 0.0;
            double theta;
            if (!Raw(actual, out theta))
            {
                return false;
            }
            double reference;
            if (actual && Raw(false, out reference))
            {
                reference = Nominal != 0.0 ? Nominal : Near(reference, UpperLimit != 0.0 || LowerLimit != 0.0 ? (UpperLimit + LowerLimit) / 2.0 : 0.0);
            }
            else
            {
                reference = Nominal != 0.0 ? Nominal : UpperLimit != 0.0 || LowerLimit != 0.0 ? (UpperLimit + LowerLimit) / 2.0 : 0.0;
            }
            value = Near(theta, reference);
            return true;
        }

        private static double Near(double theta, double reference)
        {
            return Math.Abs(theta - reference) <= Math.Abs(Math.PI - theta - reference) ? theta : Math.PI - theta;
        }

        private bool Raw(bool actual, out double theta)
        {
            FeatureGeometry o;
            FeatureGeometry f;
            theta = 0.0;
            if (!V.Geometry(originFeature, actual, out o) || !V.Geometry(Feature, actual, out f) || !o.HasDirection || !f.HasDirection)
            {
                return false;
            }
            double[] a = V.Norm(o.D);
            double[] b = V.Norm(f.D);
            if (direction.IsValid)
            {
                double[] n = V.Of(direction);
                a = V.Norm(V.Perp(a, n)) ?? a;
                b = V.Norm(V.Perp(b, n)) ?? b;
            }
            theta = Math.Acos(Math.Max(-1.0, Math.Min(1.0, V.Dot(a, b))));
            return true;
        }
    }

    /// <summary>The angle between neighbouring features of a circular pattern.</summary>
    public class GdtPatternAngleBetween : GdtDimensionTolerance
    {
    }

    /// <summary>The feature touches the origin feature.</summary>
    public class GdtTangency : GdtAnnotation
    {
        private GdtFeature originFeature;

        public GdtFeature OriginFeature
        {
            get { return originFeature; }
            set { SetReference(ref originFeature, value); }
        }

        public override GdtObjectCollection GetControllingFeatures()
        {
            return GdtDistanceBetween.Controlling(originFeature, null);
        }
    }
}
