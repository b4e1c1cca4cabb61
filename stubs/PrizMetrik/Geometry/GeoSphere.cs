// Stand-in for the outside PrizMetrik geometry library, written from the callers in src/.
using System;

namespace PrizMetrik.Geometry
{
    /// <summary>A sphere: centre (X, Y, Z) and radius R.</summary>
    public class GeoSphere
    {
        private double _x;
        private double _y;
        private double _z;
        private double _r;

        public GeoSphere()
        {
        }

        public double X { get { return _x; } }

        public double Y { get { return _y; } }

        public double Z { get { return _z; } }

        public double R { get { return _r; } }

        public void XYZR(double x, double y, double z, double r)
        {
            _x = x;
            _y = y;
            _z = z;
            _r = r;
        }

        public GeoSphere Transform(GeoTransform transform)
        {
            double x;
            double y;
            double z;
            transform.ApplyPoint(_x, _y, _z, out x, out y, out z);
            GeoSphere s = new GeoSphere();
            s.XYZR(x, y, z, _r);
            return s;
        }
    }
}
