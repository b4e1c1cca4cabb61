// Stand-in for the outside PrizMetrik library, written from its callers.
using System;

namespace PrizMetrik.GdtAnalysis
{
    /// <summary>
    /// A toleranced dimension. Its limits are UpperLimit and LowerLimit when either is given, else the
    /// nominal (Nominal, or the value measured on the nominal geometry) plus PlusTolerance and minus
    /// MinusTolerance (taken as a size).
    /// </summary>
    public abstract class GdtDimensionTolerance : GdtAnnotation
    {
        public enum GdtDimensionType
        {
            /// <summary>Limits of size.</summary>
            Size = 0,
            /// <summary>Nominal with plus and minus tolerances.</summary>
            GdtYPP = 1,
            /// <summary>A basic value with a gross plus tolerance.</summary>
            GdtBasicWithGrossPlus = 2
        }

        public enum GdtPatternTreatmentType
        {
            None = 0,
            /// <summary>The dimension applies to each feature of the pattern from the pattern's center.</summary>
            SixteenSeventyTreatment = 1
        }

        public GdtDimensionType Type { get; set; }

        public double Nominal { get; set; }

        public double UpperLimit { get; set; }

        public double LowerLimit { get; set; }

        public double PlusTolerance { get; set; }

        public double MinusTolerance { get; set; }

        public string LimitsAndFitsCode { get; set; }

        public int BlockToleranceDecimalPlaces { get; set; }

        public bool BlockTolerances { get; set; }

        public GdtPatternTreatmentType PatternTreatment { get; set; }

        public double GetUpperLimit()
        {
            return HasLimits ? UpperLimit : Base() + PlusTolerance;
        }

        public double GetLowerLimit()
        {
            return HasLimits ? LowerLimit : Base() - Math.Abs(MinusTolerance);
        }

        /// <summary>The value measured on the nominal geometry of the feature(s), or Nominal when there is none to measure.</summary>
        public double ComputeNominal()
        {
            double value;
            return Measure(false, out value) ? value : Nominal;
        }

        /// <summary>The dimension measured on the nominal or the actual geometry.</summary>
        internal virtual bool Measure(bool actual, out double value)
        {
            value = 0.0;
            return false;
        }

        private bool HasLimits
        {
            get { return UpperLimit != 0.0 || LowerLimit != 0.0; }
        }

        private double Base()
        {
            return Nominal != 0.0 ? Nominal : ComputeNominal();
        }
    }

    /// <summary>The diameter of a round feature (of the first feature of a pattern).</summary>
    public class GdtDiameter : GdtDimensionTolerance
    {
        internal override bool Measure(bool actual, out double value)
        {
            return Round(Feature) && V.Size(V.Members(Feature)[0], actual, out value) || Fail(out value);
        }

        internal static bool Round(GdtFeature f)
        {
            GdtFeature m = f == null ? null : V.Members(f)[0];
            return m is GdtSimpleCylinder || m is GdtSimpleSphere || m is GdtSimpleCircle;
        }

        internal static bool Fail(out double value)
        {
            value = 0.0;
            return false;
        }
    }

    public class GdtRadius : GdtDimensionTolerance
    {
        internal override bool Measure(bool actual, out double value)
        {
            if (GdtDiameter.Round(Feature) && V.Size(V.Members(Feature)[0], actual, out value))
            {
                value /= 2.0;
                return true;
            }
            return GdtDiameter.Fail(out value);
        }
    }

    /// <summary>The width of a slot, notch or pair of planes.</summary>
    public class GdtWidth : GdtDimensionTolerance
    {
        internal override bool Measure(bool actual, out double value)
        {
            return !GdtDiameter.Round(Feature) && V.Size(Feature, actual, out value) || GdtDiameter.Fail(out value);
        }
    }

    /// <summary>The length of a closed slot or a notch, or of a cylinder between its end planes.</summary>
    public class GdtLength : GdtDimensionTolerance
    {
        internal override bool Measure(bool actual, out double value)
        {
            GdtFeature f = Feature == null ? null : V.Members(Feature)[0];
            if (f is GdtSimpleClosedSlot)
            {
                GdtSimpleClosedSlot s = (GdtSimpleClosedSlot)f;
                value = (actual ? s.GetActClosedSlot() : s.GetNomClosedSlot()).Length;
                return true;
            }
            if (f is GdtSimpleNotch)
            {
                GdtSimpleNotch n = (GdtSimpleNotch)f;
                value = (actual ? n.GetActNotch() : n.GetNomNotch()).Length;
                return true;
            }
            if (f is GdtCylinder)
            {
                value = Zones.Extent(f);
                return value > 0.0;
            }
            return GdtDiameter.Fail(out value);
        }
    }

    /// <summary>The depth of an extrusion: from its reference feature to its bottom.</summary>
    public class GdtDepth : GdtDimensionTolerance
    {
        internal override bool Measure(bool actual, out double value)
        {
            GdtExtrude e = Feature as GdtExtrude;
            return e != null && Between(e.GetReferenceFeature(), e.GetBottomFeature(), actual, out value) || GdtDiameter.Fail(out value);
        }

        /// <summary>The distance between two features square to the first.</summary>
        internal static bool Between(GdtFeature from, GdtFeature to, bool actual, out double value)
        {
            FeatureGeometry a;
            FeatureGeometry b;
            value = 0.0;
            if (!V.Geometry(from, actual, out a) || !V.Geometry(to, actual, out b))
            {
                return false;
            }
            value = Math.Abs(V.Distance(a, b.O, b, null, true));
            return true;
        }
    }

    /// <summary>A wall thickness: from the origin feature to the feature.</summary>
    public class GdtThickness : GdtDimensionTolerance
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

        internal override bool Measure(bool actual, out double value)
        {
            return GdtDepth.Between(originFeature, Feature, actual, out value);
        }
    }

    /// <summary>The angle of a wedge.</summary>
    public class GdtAngleSize : GdtDimensionTolerance
    {
        internal override bool Measure(bool actual, out double value)
        {
            GdtCompoundWedge w = Feature as GdtCompoundWedge;
            value = w == null ? 0.0 : (actual ? w.GetActCompoundWedge() : w.GetNomCompoundWedge()).Angle;
            return w != null;
        }
    }

    /// <summary>The full angle of a cone.</summary>
    public class GdtConeAngle : GdtDimensionTolerance
    {
        internal override bool Measure(bool actual, out double value)
        {
            GdtSimpleCone c = Feature as GdtSimpleCone;
            value = c == null ? 0.0 : (actual ? c.GetActCone() : c.GetNomCone()).FullAngle;
            return c != null;
        }
    }
}
