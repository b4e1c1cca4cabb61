// Stand-in for the outside PrizMetrik geometry library, written from the callers in src/.
using System;

namespace PrizMetrik.Geometry
{
    /// <summary>
    /// A wedge (two faces meeting at an angle): a point on its apex line (X, Y, Z), the unit
    /// normal of its bisecting plane (I, J, K), the unit direction of the apex line
    /// (DirectionI, DirectionJ, DirectionK) and the full angle between the faces. Valid when both
    /// directions are defined and not parallel.
    /// </summary>
    public class GeoWedge
    {
        private double _x;
        private double _y;
        private double _z;
        private double _i;
        private double _j;
        private double _k;
        private double _di;
        private double _dj;
        private double _dk;
        private double _angle;
        private bool _hasDirections;

        public GeoWedge()
        {
        }

        public double X { get { return _x; } }

        public double Y { get { return _y; } }

        public double Z { get { return _z; } }

        public double I { get { return _i; } }

        public double J { get { return _j; } }

        public double K { get { return _k; } }

        public double DirectionI { get { return _di; } }

        public double DirectionJ { get { return _dj; } }

        public double DirectionK { get { return _dk; } }

        public double Angle { get { return _angle; } }

        public bool IsValid
        {
            get { return _hasDirections && Math.Abs(_i * _di + _j * _dj + _k * _dk) < 1.0 - 1e-9; }
        }

        public void XYZIJK(double x, double y, double z, double i, double j, double k,
            double directionI, double directionJ, double directionK, double angle)
        {
            _x = x;
            _y = y;
            _z = z;
            bool normal = Geo.Normalize(ref i, ref j, ref k);
            bool direction = Geo.Normalize(ref directionI, ref directionJ, ref directionK);
            _hasDirections = normal && direction;
            _i = i;
            _j = j;
            _k = k;
            _di = directionI;
            _dj = directionJ;
            _dk = directionK;
            _angle = angle;
        }

        public GeoWedge Clone()
        {
            GeoWedge w = new GeoWedge();
            w.XYZIJK(_x, _y, _z, _i, _j, _k, _di, _dj, _dk, _angle);
            return w;
        }

        public GeoWedge Transform(GeoTransform transform)
        {
            double x;
            double y;
            double z;
            double i;
            double j;
            double k;
            double di;
            double dj;
            double dk;
            transform.ApplyPoint(_x, _y, _z, out x, out y, out z);
            transform.ApplyDirection(_i, _j, _k, out i, out j, out k);
            transform.ApplyDirection(_di, _dj, _dk, out di, out dj, out dk);
            GeoWedge w = new GeoWedge();
            w.XYZIJK(x, y, z, i, j, k, di, dj, dk, _angle);
            return w;
        }
    }
}
