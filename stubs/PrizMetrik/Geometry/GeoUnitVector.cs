// Stand-in for the outside PrizMetrik geometry library, written from the callers in src/.
using System;

namespace PrizMetrik.Geometry
{
    /// <summary>
    /// A direction: always normalised. Built from a zero vector it has no direction, reads (0, 0, 0)
    /// and is not valid.
    /// </summary>
    public class GeoUnitVector
    {
        private double _i;
        private double _j;
        private double _k;
        private bool _valid;

        public GeoUnitVector()
        {
        }

        public GeoUnitVector(double i, double j, double k)
        {
            IJK(i, j, k);
        }

        /// <summary>The direction from the first point to the second.</summary>
        public GeoUnitVector(GeoPoint from, GeoPoint to)
        {
            IJK(to.X - from.X, to.Y - from.Y, to.Z - from.Z);
        }

        public double I
        {
            get { return _i; }
        }

        public double J
        {
            get { return _j; }
        }

        public double K
        {
            get { return _k; }
        }

        public bool IsValid
        {
            get { return _valid; }
        }

        public void IJK(double i, double j, double k)
        {
            _valid = Geo.Normalize(ref i, ref j, ref k);
            _i = i;
            _j = j;
            _k = k;
        }

        public GeoUnitVector Clone()
        {
            return new GeoUnitVector(_i, _j, _k);
        }

        public double Dot(GeoUnitVector v)
        {
            return _i * v.I + _j * v.J + _k * v.K;
        }

        /// <summary>The normalised cross product (not valid when the two are parallel).</summary>
        public GeoUnitVector Cross(GeoUnitVector v)
        {
            return new GeoUnitVector(_j * v.K - _k * v.J, _k * v.I - _i * v.K, _i * v.J - _j * v.I);
        }

        /// <summary>A unit vector perpendicular to this one.</summary>
        public GeoUnitVector PerpVector()
        {
            double i;
            double j;
            double k;
            Geo.Perpendicular(_i, _j, _k, out i, out j, out k);
            return new GeoUnitVector(i, j, k);
        }

        /// <summary>This direction rotated about the axis by angle radians (right hand rule).</summary>
        public GeoUnitVector RotateAbout(GeoUnitVector axis, double angle)
        {
            double i;
            double j;
            double k;
            Geo.Rotate(_i, _j, _k, axis.I, axis.J, axis.K, angle, out i, out j, out k);
            return new GeoUnitVector(i, j, k);
        }

        public GeoUnitVector Transform(GeoTransform transform)
        {
            return transform.Apply(this);
        }

        public GeoUnitVector InverseTransform(GeoTransform transform)
        {
            return transform.Invert().Apply(this);
        }
    }
}
