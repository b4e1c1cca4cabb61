// Stand-in for the outside PrizMetrik geometry library, written from the callers in src/.
using System.Collections;

namespace PrizMetrik.Geometry
{
    /// <summary>An ordered list of points.</summary>
    public class GeoPointCollection : CollectionBase
    {
        public GeoPoint this[int index]
        {
            get { return (GeoPoint)List[index]; }
            set { List[index] = value; }
        }

        public int Add(GeoPoint point)
        {
            return List.Add(point);
        }
    }
}
