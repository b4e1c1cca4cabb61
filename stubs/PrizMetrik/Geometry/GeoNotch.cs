// Stand-in for the outside PrizMetrik geometry library, written from the callers in src/.

namespace PrizMetrik.Geometry
{
    /// <summary>A notch (a slot open at one end).</summary>
    public class GeoNotch : GeoSlotShape<GeoNotch, GeoNotch.GdtNotchType>
    {
        public enum GdtNotchType
        {
            Standard
        }
    }
}
