// Stand-in for the outside PrizMetrik geometry library, written from the callers in src/.
using System;

namespace PrizMetrik.Geometry
{
    /// <summary>
    /// An infinite line: a point on it (X, Y, Z) and a unit direction (I, J, K). Valid once it
    /// has a direction; a new GeoLine() is not valid until set.
    /// </summary>
    public class GeoLine
    {
        private double _x;
        private double _y;
        private double _z;
        private double _i;
        private double _j;
        private double _k;
        private bool _valid;

        public GeoLine()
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

        public GeoLine Clone()
        {
            GeoLine l = new GeoLine();
            l.XYZIJK(_x, _y, _z, _i, _j, _k);
            return l;
        }

        /// <summary>The distance of the point from the line.</summary>
        public double Distance(GeoPoint point)
        {
            return point.Distance(GeoPoint.Project(point, this));
        }

        public GeoLine Transform(GeoTransform transform)
        {
            double x;
            double y;
            double z;
            double i;
            double j;
            double k;
            transform.ApplyPoint(_x, _y, _z, out x, out y, out z);
            transform.ApplyDirection(_i, _j, _k, out i, out j, out k);
            GeoLine l = new GeoLine();
            l.XYZIJK(x, y, z, i, j, k);
            return l;
        }

        public GeoLine InverseTransform(GeoTransform transform)
        {
            return Transform(transform.Invert());
        }

        /// <summary>
        /// The line where two planes meet, its point the one nearest the first plane's point;
        /// null when the planes are parallel.
        /// </summary>
        public static GeoLine Intersect(GeoPlane plane1, GeoPlane plane2)
        {
            double i = plane1.J * plane2.K - plane1.K * plane2.J;
            double j = plane1.K * plane2.I - plane1.I * plane2.K;
            double k = plane1.I * plane2.J - plane1.J * plane2.I;
            if (!Geo.Normalize(ref i, ref j, ref k))
            {
                return null;
            }
            // From the first plane's point, walk inside plane1, square to the line, to plane2.
            double wi = j * plane1.K - k * plane1.J;
            double wj = k * plane1.I - i * plane1.K;
            double wk = i * plane1.J - j * plane1.I;
            GeoLine walk = new GeoLine();
            walk.XYZIJK(plane1.X, plane1.Y, plane1.Z, wi, wj, wk);
            GeoPoint p = GeoPoint.Intersect(walk, plane2);
            if (p == null)
            {
                return null;
            }
            GeoLine line = new GeoLine();
            line.XYZIJK(p.X, p.Y, p.Z, i, j, k);
            return line;
        }
    }
}
