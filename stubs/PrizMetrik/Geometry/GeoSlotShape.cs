// Stand-in for the outside PrizMetrik geometry library, written from the callers in src/.
using System;

namespace PrizMetrik.Geometry
{
    /// <summary>
    /// What a closed slot and a notch share: centre (X, Y, Z), unit normal (I, J, K), unit longitude direction
    /// (LongitudeI, LongitudeJ, LongitudeK), length along the longitude and width across it.
    /// Valid when both directions are defined and not parallel and the sizes are not negative.
    /// </summary>
    public abstract class GeoSlotShape<TShape, TType> where TShape : GeoSlotShape<TShape, TType>, new()
    {
        private TType _type;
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
        private bool _hasDirections;

        public TType Type { get { return _type; } }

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

        public bool IsValid
        {
            get
            {
                double c = Math.Abs(_i * _li + _j * _lj + _k * _lk);
                return _hasDirections && c < 1.0 - 1e-9 && _length >= 0.0 && _width >= 0.0;
            }
        }

        public void XYZIJK(TType type, double x, double y, double z, double i, double j, double k,
            double longitudeI, double longitudeJ, double longitudeK, double length, double width)
        {
            _type = type;
            _x = x;
            _y = y;
            _z = z;
            bool normal = Geo.Normalize(ref i, ref j, ref k);
            bool longitude = Geo.Normalize(ref longitudeI, ref longitudeJ, ref longitudeK);
            _hasDirections = normal && longitude;
            _i = i;
            _j = j;
            _k = k;
            _li = longitudeI;
            _lj = longitudeJ;
            _lk = longitudeK;
            _length = length;
            _width = width;
        }

        public TShape Clone()
        {
            TShape s = new TShape();
            s.XYZIJK(_type, _x, _y, _z, _i, _j, _k, _li, _lj, _lk, _length, _width);
            return s;
        }

        public TShape Transform(GeoTransform transform)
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
            TShape s = new TShape();
            s.XYZIJK(_type, x, y, z, i, j, k, li, lj, lk, _length, _width);
            return s;
        }
    }
}
