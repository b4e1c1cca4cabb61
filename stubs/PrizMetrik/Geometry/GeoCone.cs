// Stand-in for the outside PrizMetrik geometry library, written from the callers in src/.
using System;

namespace PrizMetrik.Geometry
{
    /// <summary>A cone: apex (X, Y, Z), unit axis (I, J, K) and full (included) angle.</summary>
    public class GeoCone
    {
        private double _x;
        private double _y;
        private double _z;
        private double _i;
        private double _j;
        private double _k;
        private double _angle;

        public GeoCone()
        {
        }

        public double X { get { return _x; } }

        public double Y { get { return _y; } }

        public double Z { get { return _z; } }

        public double I { get { return _i; } }

        public double J { get { return _j; } }

        public double K { get { return _k; } }

        public double FullAngle { get { return _angle; } }

        public void XYZIJKA(double x, double y, double z, double i, double j, double k, double fullAngle)
        {
            _x = x;
            _y = y;
            _z = z;
            Geo.Normalize(ref i, ref j, ref k);
            _i = i;
            _j = j;
            _k = k;
            _angle = fullAngle;
        }

        public GeoCone Clone()
        {
            GeoCone c = new GeoCone();
            c.XYZIJKA(_x, _y, _z, _i, _j, _k, _angle);
            return c;
        }

        public GeoCone Transform(GeoTransform transform)
        {
            double x;
            double y;
            double z;
            double i;
            double j;
            double k;
            transform.ApplyPoint(_x, _y, _z, out x, out y, out z);
            transform.ApplyDirection(_i, _j, _k, out i, out j, out k);
            GeoCone c = new GeoCone();
            c.XYZIJKA(x, y, z, i, j, k, _angle);
            return c;
        }
    }
}
