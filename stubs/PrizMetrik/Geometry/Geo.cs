// Stand-in for the outside PrizMetrik geometry library, written from the callers in src/.
using System;

namespace PrizMetrik.Geometry
{
    /// <summary>Tolerances and small helpers shared by the geometry types.</summary>
    internal static class Geo
    {
        internal const double AngleTolerance = 1e-12;

        internal static double Length(double i, double j, double k)
        {
            return Math.Sqrt(i * i + j * j + k * k);
        }

        /// <summary>Normalises (i, j, k) in place; false when it has no direction.</summary>
        internal static bool Normalize(ref double i, ref double j, ref double k)
        {
            double len = Length(i, j, k);
            if (len < AngleTolerance)
            {
                i = 0.0;
                j = 0.0;
                k = 0.0;
                return false;
            }
            i /= len;
            j /= len;
            k /= len;
            return true;
        }

        /// <summary>A unit vector perpendicular to (i, j, k), built from the axis it is least aligned with.</summary>
        internal static void Perpendicular(double i, double j, double k, out double pi, out double pj, out double pk)
        {
            double ai = Math.Abs(i);
            double aj = Math.Abs(j);
            double ak = Math.Abs(k);
            if (ai <= aj && ai <= ak)
            {
                // (1,0,0) x v
                pi = 0.0;
                pj = -k;
                pk = j;
            }
            else if (aj <= ak)
            {
                // (0,1,0) x v
                pi = k;
                pj = 0.0;
                pk = -i;
            }
            else
            {
                // (0,0,1) x v
                pi = -j;
                pj = i;
                pk = 0.0;
            }
            Normalize(ref pi, ref pj, ref pk);
        }

        /// <summary>Rotates (i, j, k) about the unit axis (ai, aj, ak) by angle radians (right hand rule).</summary>
        internal static void Rotate(double i, double j, double k, double ai, double aj, double ak, double angle,
            out double ri, out double rj, out double rk)
        {
            double c = Math.Cos(angle);
            double s = Math.Sin(angle);
            double dot = ai * i + aj * j + ak * k;
            double ci = aj * k - ak * j;
            double cj = ak * i - ai * k;
            double ck = ai * j - aj * i;
            ri = i * c + ci * s + ai * dot * (1.0 - c);
            rj = j * c + cj * s + aj * dot * (1.0 - c);
            rk = k * c + ck * s + ak * dot * (1.0 - c);
        }

        /// <summary>
        /// The closest points of two lines (unit directions); false when the lines are parallel.
        /// </summary>
        internal static bool ClosestPoints(GeoLine a, GeoLine b, out GeoPoint pa, out GeoPoint pb)
        {
            double wx = a.X - b.X;
            double wy = a.Y - b.Y;
            double wz = a.Z - b.Z;
            double ab = a.I * b.I + a.J * b.J + a.K * b.K;
            double d = a.I * wx + a.J * wy + a.K * wz;
            double e = b.I * wx + b.J * wy + b.K * wz;
            double den = 1.0 - ab * ab;
            if (den < AngleTolerance)
            {
                pa = null;
                pb = null;
                return false;
            }
            double s = (ab * e - d) / den;
            double t = (e - ab * d) / den;
            pa = new GeoPoint(a.X + s * a.I, a.Y + s * a.J, a.Z + s * a.K);
            pb = new GeoPoint(b.X + t * b.I, b.Y + t * b.J, b.Z + t * b.K);
            return true;
        }
    }
}
