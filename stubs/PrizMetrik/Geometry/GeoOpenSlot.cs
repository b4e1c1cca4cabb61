// Stand-in for the outside PrizMetrik geometry library, written from the callers in src/.
using System;

namespace PrizMetrik.Geometry
{
    /// <summary>
    /// An open slot (width between two parallel faces): a point on its centre plane (X, Y, Z),
    /// the unit normal of that plane (I, J, K) and the width. Valid when it has a normal and a
    /// width that is not negative.
    /// </summary>
    public class GeoOpenSlot
    {
        private double _x;
        private double _y;
        private double _z;
        private double _i;
        private double _j;
        private double _k;
        private double _width;
        private bool _hasNormal;

        public GeoOpenSlot()
        {
        }

        public double X { get { return _x; } }

        public double Y { get { return _y; } }

        public double Z { get { return _z; } }

        public double I { get { return _i; } }

        public double J { get { return _j; } }

        public double K { get { return _k; } }

        public double Width { get { return _width; } }

        public bool IsValid { get { return _hasNormal && _width >= 0.0; } }

        public void XYZIJK(double x, double y, double z, double i, double j, double k, double width)
        {
            _x = x;
            _y = y;
            _z = z;
            _hasNormal = Geo.Normalize(ref i, ref j, ref k);
            _i = i;
            _j = j;
            _k = k;
            _width = width;
        }

        public GeoOpenSlot Clone()
        {
            GeoOpenSlot s = new GeoOpenSlot();
            s.XYZIJK(_x, _y, _z, _i, _j, _k, _width);
            return s;
        }

        public GeoOpenSlot Transform(GeoTransform transform)
        {
            double x;
            double y;
            double z;
            double i;
            double j;
            double k;
            transform.ApplyPoint(_x, _y, _z, out x, out y, out z);
            transform.ApplyDirection(_i, _j, _k, out i, out j, out k);
            GeoOpenSlot s = new GeoOpenSlot();
            s.XYZIJK(x, y, z, i, j, k, _width);
            return s;
        }
    }
}
