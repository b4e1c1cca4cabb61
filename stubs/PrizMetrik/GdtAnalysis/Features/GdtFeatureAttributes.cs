// Stand-in for the outside PrizMetrik library, written from its callers.
using PrizMetrik.Geometry;

namespace PrizMetrik.GdtAnalysis
{
    /// <summary>How a feature can move: along one direction (a face: its normal) or across one (an axis: its direction).</summary>
    public class GdtFeatureAttributes
    {
        public enum GdtFeatureType
        {
            None = 0,
            /// <summary>Located along its normal only (a plane, a width).</summary>
            OneDimensional = 1,
            /// <summary>Located in the two directions across its axis (a cylinder, a line, a circle).</summary>
            TwoDimensional = 2,
        }

        public GdtFeatureType Type { get; private set; }

        /// <summary>The normal of a one-dimensional feature, the axis of a two-dimensional one; null until set.</summary>
        public GeoUnitVector Normal { get; private set; }

        /// <summary>Reads the attributes off the feature's nominal geometry; false when it has neither a normal nor an axis.</summary>
        public bool SetAttributes(GdtFeature feature)
        {
            Type = GdtFeatureType.None;
            Normal = null;
            double[] o;
            double[] d = null;
            GdtFeature.GdtDistanceBetweenOriginType t = feature == null
                ? GdtFeature.GdtDistanceBetweenOriginType.None
                : feature.OriginData(false, out o, out d);
            if (d == null || Vec.Length(d) <= Vec.Tol)
            {
                return false;
            }
            if (t == GdtFeature.GdtDistanceBetweenOriginType.GdtOriginPlane)
            {
                Type = GdtFeatureType.OneDimensional;
            }
            else if (t == GdtFeature.GdtDistanceBetweenOriginType.GdtOriginLine)
            {
                Type = GdtFeatureType.TwoDimensional;
            }
            else
            {
                return false;
            }
            Normal = Vec.UnitVector(Vec.Unit(d));
            return true;
        }
    }
}
