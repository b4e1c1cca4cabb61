// Stand-in for the outside PrizMetrik geometry library, written from the callers in src/.

namespace PrizMetrik.Geometry
{
    /// <summary>A closed slot (a slot with two ends).</summary>
    public class GeoClosedSlot : GeoSlotShape<GeoClosedSlot, GeoClosedSlot.GdtClosedSlotType>
    {
        public enum GdtClosedSlotType
        {
            Standard
        }
    }
}
