// Stand-in for the outside PrizMetrik geometry library, written from the callers in src/.
using System;

namespace PrizMetrik.Geometry
{
    /// <summary>A circle: centre (X, Y, Z), unit normal of its plane (I, J, K) and radius R.</summary>
    public class GeoCircle
    {
        private double _x;
        private double _y;
        private double _z;
        private double _i;
        private double _j;
        private double _k;
        private double _r;

        public GeoCircle()
        {
        }

        public double X { get { return _x; } }

        public double Y { get { return _y; } }

        public double Z { get { return _z; } }

        public double I { get { return _i; } }

        public double J { get { return _j; } }

        public double K { get { return _k; } }

        public double R { get { return _r; } }

        public void XYZIJKR(double x, double y, double z, double i, double j, double k, double r)
        {
            _x = x;
            _y = y;
            _z = z;
            Geo.Normalize(ref i, ref j, ref k);
            _i = i;
            _j = j;
            _k = k;
            _r = r;
        }

        public GeoCircle Transform(GeoTransform transform)
        {
            double x;
            double y;
            double z;
            double i;
            double j;
            double k;
            transform.ApplyPoint(_x, _y, _z, out x, out y, out z);
            transform.ApplyDirection(_i, _j, _k, out i, out j, out k);
            GeoCircle c = new GeoCircle();
            c.XYZIJKR(x, y, z, i, j, k, _r);
            return c;
        }
    }
}
