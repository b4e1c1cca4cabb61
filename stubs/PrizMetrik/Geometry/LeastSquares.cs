// Stand-in for the outside PrizMetrik geometry library, written from the callers in src/.
using System;

namespace PrizMetrik.Geometry
{
    /// <summary>
    /// Least-squares (orthogonal distance) fits of a point, a line and a plane to points. Each fit
    /// fills the object it is given and returns true; when the points do not define that kind
    /// (too few, all on one point, all on one line for a plane) it returns false and leaves the
    /// object as it was (a new plane or line stays not valid).
    /// </summary>
    public class LeastSquares
    {
        /// <summary>Relative size under which a spread of the points counts as none.</summary>
        private const double Degenerate = 1e-12;

        /// <summary>The centroid.</summary>
        public bool Point(GeoPointCollection points, GeoPoint result)
        {
            if (points == null || points.Count == 0)
            {
                return false;
            }
            GeoPoint c = Centroid(points);
            result.XYZ(c.X, c.Y, c.Z);
            return true;
        }

        /// <summary>
        /// Through the centroid along the direction of greatest spread, pointing from the first
        /// point towards the last.
        /// </summary>
        public bool Line(GeoPointCollection points, GeoLine result)
        {
            if (points == null || points.Count < 2)
            {
                return false;
            }
            GeoPoint c = Centroid(points);
            double[] values;
            double[,] vectors;
            Eigen(Scatter(points, c), out values, out vectors);
            if (values[2] <= Coincident(points))
            {
                return false;
            }
            double i = vectors[0, 2];
            double j = vectors[1, 2];
            double k = vectors[2, 2];
            GeoPoint first = points[0];
            GeoPoint last = points[points.Count - 1];
            if ((last.X - first.X) * i + (last.Y - first.Y) * j + (last.Z - first.Z) * k < 0.0)
            {
                i = -i;
                j = -j;
                k = -k;
            }
            result.XYZIJK(c.X, c.Y, c.Z, i, j, k);
            return true;
        }

        /// <summary>
        /// Through the centroid, normal along the direction of least spread. The normal follows
        /// the right hand rule round the points in their order; when that gives no direction,
        /// its largest component is positive.
        /// </summary>
        public bool Plane(GeoPointCollection points, GeoPlane result)
        {
            if (points == null || points.Count < 3)
            {
                return false;
            }
            GeoPoint c = Centroid(points);
            double[] values;
            double[,] vectors;
            Eigen(Scatter(points, c), out values, out vectors);
            if (values[2] <= 0.0 || values[1] <= Degenerate * values[2])
            {
                return false;
            }
            double i = vectors[0, 0];
            double j = vectors[1, 0];
            double k = vectors[2, 0];

            // Newell's normal of the point sequence gives the winding.
            double ni = 0.0;
            double nj = 0.0;
            double nk = 0.0;
            for (int n = 0; n < points.Count; n++)
            {
                GeoPoint a = points[n];
                GeoPoint b = points[(n + 1) % points.Count];
                ni += (a.Y - b.Y) * (a.Z + b.Z);
                nj += (a.Z - b.Z) * (a.X + b.X);
                nk += (a.X - b.X) * (a.Y + b.Y);
            }
            double winding = ni * i + nj * j + nk * k;
            bool flip;
            if (Math.Abs(winding) > Degenerate * values[2])
            {
                flip = winding < 0.0;
            }
            else
            {
                double big = Math.Abs(i) >= Math.Abs(j) ? (Math.Abs(i) >= Math.Abs(k) ? i : k) : (Math.Abs(j) >= Math.Abs(k) ? j : k);
                flip = big < 0.0;
            }
            if (flip)
            {
                i = -i;
                j = -j;
                k = -k;
            }
            result.XYZIJK(c.X, c.Y, c.Z, i, j, k);
            return true;
        }

        private static GeoPoint Centroid(GeoPointCollection points)
        {
            double x = 0.0;
            double y = 0.0;
            double z = 0.0;
            foreach (GeoPoint p in points)
            {
                x += p.X;
                y += p.Y;
                z += p.Z;
            }
            return new GeoPoint(x / points.Count, y / points.Count, z / points.Count);
        }

        /// <summary>The spread under which the points count as one point.</summary>
        private static double Coincident(GeoPointCollection points)
        {
            double s = 1.0;
            foreach (GeoPoint p in points)
            {
                s = Math.Max(s, Math.Max(Math.Abs(p.X), Math.Max(Math.Abs(p.Y), Math.Abs(p.Z))));
            }
            double d = Degenerate * s;
            return d * d * points.Count;
        }

        private static double[,] Scatter(GeoPointCollection points, GeoPoint c)
        {
            double[,] m = new double[3, 3];
            foreach (GeoPoint p in points)
            {
                double[] d = { p.X - c.X, p.Y - c.Y, p.Z - c.Z };
                for (int r = 0; r < 3; r++)
                {
                    for (int s = 0; s < 3; s++)
                    {
                        m[r, s] += d[r] * d[s];
                    }
                }
            }
            return m;
        }

        /// <summary>
        /// Eigenvalues (ascending) and unit eigenvectors (columns, same order) of a symmetric 3x3
        /// matrix, by Jacobi rotations.
        /// </summary>
        private static void Eigen(double[,] matrix, out double[] values, out double[,] vectors)
        {
            double[,] a = (double[,])matrix.Clone();
            double[,] v = { { 1.0, 0.0, 0.0 }, { 0.0, 1.0, 0.0 }, { 0.0, 0.0, 1.0 } };
            for (int sweep = 0; sweep < 50; sweep++)
            {
                double off = Math.Abs(a[0, 1]) + Math.Abs(a[0, 2]) + Math.Abs(a[1, 2]);
                if (off == 0.0)
                {
                    break;
                }
                for (int p = 0; p < 2; p++)
                {
                    for (int q = p + 1; q < 3; q++)
                    {
                        if (a[p, q] == 0.0)
                        {
                            continue;
                        }
                        double theta = (a[q, q] - a[p, p]) / (2.0 * a[p, q]);
                        double t = Math.Sign(theta) / (Math.Abs(theta) + Math.Sqrt(theta * theta + 1.0));
                        if (theta == 0.0)
                        {
                            t = 1.0;
                        }
                        double c = 1.0 / Math.Sqrt(t * t + 1.0);
                        double s = t * c;
                        for (int r = 0; r < 3; r++)
                        {
                            double arp = a[r, p];
                            double arq = a[r, q];
                            a[r, p] = c * arp - s * arq;
                            a[r, q] = s * arp + c * arq;
                        }
                        for (int r = 0; r < 3; r++)
                        {
                            double apr = a[p, r];
                            double aqr = a[q, r];
                            a[p, r] = c * apr - s * aqr;
                            a[q, r] = s * apr + c * aqr;
                        }
                        for (int r = 0; r < 3; r++)
                        {
                            double vrp = v[r, p];
                            double vrq = v[r, q];
                            v[r, p] = c * vrp - s * vrq;
                            v[r, q] = s * vrp + c * vrq;
                        }
                    }
                }
            }
            int[] order = { 0, 1, 2 };
            Array.Sort(new[] { a[0, 0], a[1, 1], a[2, 2] }, order);
            values = new double[3];
            vectors = new double[3, 3];
            for (int n = 0; n < 3; n++)
            {
                values[n] = a[order[n], order[n]];
                for (int r = 0; r < 3; r++)
                {
                    vectors[r, n] = v[r, order[n]];
                }
            }
        }
    }
}
