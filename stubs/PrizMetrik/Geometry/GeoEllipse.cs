// Stand-in for the outside PrizMetrik geometry library, written from the callers in src/.
using System;

namespace PrizMetrik.Geometry
{
    /// <summary>
    /// An ellipse: centre (X, Y, Z), unit normal of its plane (I, J, K), unit direction of the
    /// major axis (LongitudeI, LongitudeJ, LongitudeK), major diameter Length and minor diameter Width.
    /// </summary>
    public class GeoEllipse
    {
        private double _x;
        private double _y;
        private double _z;
        private double _i;
        private double _j;
        private double _k;
        private double _li;
        private double _lj;
        private double _lk;
        private double _length;
        private double _width;

        public GeoEllipse()
        {
        }

        public double X { get { return _x; } }

        public double Y { get { return _y; } }

        public double Z { get { return _z; } }

        public double I { get { return _i; } }

        public double J { get { return _j; } }

        public double K { get { return _k; } }

        public double LongitudeI { get { return _li; } }

        public double LongitudeJ { get { return _lj; } }

        public double LongitudeK { get { return _lk; } }

        public double Length { get { return _length; } }

        public double Width { get { return _width; } }

        public void XYZIJK(double x, double y, double z, double i, double j, double k,
            double longitudeI, double longitudeJ, double longitudeK, double length, double width)
        {
            _x = x;
            _y = y;
            _z = z;
            Geo.Normalize(ref i, ref j, ref k);
            Geo.Normalize(ref longitudeI, ref longitudeJ, ref longitudeK);
            _i = i;
            _j = j;
            _k = k;
            _li = longitudeI;
            _lj = longitudeJ;
            _lk = longitudeK;
            _length = length;
            _width = width;
        }

        public GeoEllipse Transform(GeoTransform transform)
        {
            double x;
            double y;
            double z;
            double i;
            double j;
            double k;
            double li;
            double lj;
            double lk;
            transform.ApplyPoint(_x, _y, _z, out x, out y, out z);
            transform.ApplyDirection(_i, _j, _k, out i, out j, out k);
            transform.ApplyDirection(_li, _lj, _lk, out li, out lj, out lk);
            GeoEllipse e = new GeoEllipse();
            e.XYZIJK(x, y, z, i, j, k, li, lj, lk, _length, _width);
            return e;
        }
    }
}
