// Stand-in for the outside PrizMetrik geometry library, written from the callers in src/.
using System;

namespace PrizMetrik.Geometry
{
    /// <summary>
    /// A plane: a point on it (X, Y, Z) and a unit normal (I, J, K). Valid once it has a normal;
    /// a new GeoPlane() is not valid until set.
    /// </summary>
    public class GeoPlane
    {
        private double _x;
        private double _y;
        private double _z;
        private double _i;
        private double _j;
        private double _k;
        private bool _valid;

        public GeoPlane()
        {
        }

        public double X { get { return _x; } }

        public double Y { get { return _y; } }

        public double Z { get { return _z; } }

        public double I { get { return _i; } }

        public double J { get { return _j; } }

        public double K { get { return _k; } }

        public bool IsValid { get { return _valid; } }

        public void XYZIJK(double x, double y, double z, double i, double j, double k)
        {
            _x = x;
            _y = y;
            _z = z;
            _valid = Geo.Normalize(ref i, ref j, ref k);
            _i = i;
            _j = j;
            _k = k;
        }

        public GeoPlane Clone()
        {
            GeoPlane p = new GeoPlane();
            p.XYZIJK(_x, _y, _z, _i, _j, _k);
            return p;
        }

        /// <summary>The signed distance of the point from the plane, positive on the side the normal points to.</summary>
        public double Distance(GeoPoint point)
        {
            return (point.X - _x) * _i + (point.Y - _y) * _j + (point.Z - _z) * _k;
        }

        public GeoPlane Transform(GeoTransform transform)
        {
            double x;
            double y;
            double z;
            double i;
            double j;
            double k;
            transform.ApplyPoint(_x, _y, _z, out x, out y, out z);
            transform.ApplyDirection(_i, _j, _k, out i, out j, out k);
            GeoPlane p = new GeoPlane();
            p.XYZIJK(x, y, z, i, j, k);
            return p;
        }
    }
}
