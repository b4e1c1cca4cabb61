// Stand-in for the outside PrizMetrik geometry library, written from the callers in src/.
using System;

namespace PrizMetrik.Geometry
{
    /// <summary>A free vector (direction and length).</summary>
    public class GeoVector
    {
        public GeoVector()
        {
        }

        public GeoVector(double i, double j, double k)
        {
            I = i;
            J = j;
            K = k;
        }

        /// <summary>The vector from the first point to the second.</summary>
        public GeoVector(GeoPoint from, GeoPoint to)
        {
            I = to.X - from.X;
            J = to.Y - from.Y;
            K = to.Z - from.Z;
        }

        public double I { get; set; }

        public double J { get; set; }

        public double K { get; set; }

        public void IJK(double i, double j, double k)
        {
            I = i;
            J = j;
            K = k;
        }

        public GeoVector Clone()
        {
            return new GeoVector(I, J, K);
        }

        public double Length()
        {
            return Geo.Length(I, J, K);
        }

        public double Dot(GeoVector v)
        {
            return I * v.I + J * v.J + K * v.K;
        }

        public GeoVector Cross(GeoVector v)
        {
            return new GeoVector(J * v.K - K * v.J, K * v.I - I * v.K, I * v.J - J * v.I);
        }

        /// <summary>A unit vector perpendicular to this one.</summary>
        public GeoVector PerpVector()
        {
            double i;
            double j;
            double k;
            Geo.Perpendicular(I, J, K, out i, out j, out k);
            return new GeoVector(i, j, k);
        }

        public GeoVector Transform(GeoTransform transform)
        {
            return transform.Apply(this);
        }

        public GeoVector InverseTransform(GeoTransform transform)
        {
            return transform.Invert().Apply(this);
        }
    }
}
