// Stand-in for the outside PrizMetrik geometry library, written from the callers in src/.
//
// Conventions (read off the callers):
// - A transform is a 3x3 rotation R (R1C1..R3C3) and a translation (X, Y, Z). Points are row
//   vectors: p' = p * R + (X, Y, Z). So row 1 of R is where the x axis goes, row 2 the y axis,
//   row 3 the z axis, and (X, Y, Z) is where the origin goes: a transform is also a frame
//   (placement) of local axes in the world, as TaTraceReader reads it ("X", "Y", "Z" rows, then
//   the location) and TaTrace writes it. The 12-argument constructor takes R1C1, R1C2, R1C3,
//   R2C1, ..., R3C3, X, Y, Z in that order.
// - Vectors and unit vectors take the rotation only.
// - a.Multiply(b) is the composition: first a, then b (matrix a * b with row vectors); so
//   cumulative.Multiply(step) appends step.
// - a.Transform(b) is the motion that carries the frame a onto the frame b: a.Invert().Multiply(b).
//   So nominalFrame.Transform(actualFrame) moves a feature from its nominal onto its actual place
//   (as n.Invert().Multiply(a) does), and of two such motions, s.Transform(t) undoes s, then does t
//   (a part mated by its features s onto features t).
// - t.Invert() returns the inverse and leaves t alone; Multiply and Transform return new
//   transforms too. t.Transform(origin, xDir, yDir) sets t in place to the frame with that
//   origin, x along xDir, y along the part of yDir square to xDir, z = x cross y.
// - obj.Transform(t) of any geometry returns a moved copy, obj.InverseTransform(t) the copy
//   moved by t.Invert(); the original is not changed.
// - GetValues(rx, ry, rz, tx, ty, tz): the rotation as angles in radians about the fixed x,
//   then y, then z axes, and the translation.
using System;

namespace PrizMetrik.Geometry
{
    public class GeoTransform
    {
        private readonly double[,] _r = new double[3, 3];

        /// <summary>The identity.</summary>
        public GeoTransform()
        {
            _r[0, 0] = 1.0;
            _r[1, 1] = 1.0;
            _r[2, 2] = 1.0;
        }

        public GeoTransform(double r1c1, double r1c2, double r1c3,
            double r2c1, double r2c2, double r2c3,
            double r3c1, double r3c2, double r3c3,
            double x, double y, double z)
        {
            _r[0, 0] = r1c1;
            _r[0, 1] = r1c2;
            _r[0, 2] = r1c3;
            _r[1, 0] = r2c1;
            _r[1, 1] = r2c2;
            _r[1, 2] = r2c3;
            _r[2, 0] = r3c1;
            _r[2, 1] = r3c2;
            _r[2, 2] = r3c3;
            X = x;
            Y = y;
            Z = z;
        }

        public double R1C1 { get { return _r[0, 0]; } }

        public double R1C2 { get { return _r[0, 1]; } }

        public double R1C3 { get { return _r[0, 2]; } }

        public double R2C1 { get { return _r[1, 0]; } }

        public double R2C2 { get { return _r[1, 1]; } }

        public double R2C3 { get { return _r[1, 2]; } }

        public double R3C1 { get { return _r[2, 0]; } }

        public double R3C2 { get { return _r[2, 1]; } }

        public double R3C3 { get { return _r[2, 2]; } }

        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }

        /// <summary>Sets the translation.</summary>
        public void XYZ(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public GeoTransform Clone()
        {
            return new GeoTransform(_r[0, 0], _r[0, 1], _r[0, 2], _r[1, 0], _r[1, 1], _r[1, 2],
                _r[2, 0], _r[2, 1], _r[2, 2], X, Y, Z);
        }

        /// <summary>First this, then other.</summary>
        public GeoTransform Multiply(GeoTransform other)
        {
            GeoTransform result = new GeoTransform();
            for (int row = 0; row < 3; row++)
            {
                for (int col = 0; col < 3; col++)
                {
                    result._r[row, col] = _r[row, 0] * other._r[0, col] + _r[row, 1] * other._r[1, col] + _r[row, 2] * other._r[2, col];
                }
            }
            result.X = X * other._r[0, 0] + Y * other._r[1, 0] + Z * other._r[2, 0] + other.X;
            result.Y = X * other._r[0, 1] + Y * other._r[1, 1] + Z * other._r[2, 1] + other.Y;
            result.Z = X * other._r[0, 2] + Y * other._r[1, 2] + Z * other._r[2, 2] + other.Z;
            return result;
        }

        /// <summary>The motion that carries this frame onto the frame other: first this inverted, then other.</summary>
        public GeoTransform Transform(GeoTransform other)
        {
            return Invert().Multiply(other);
        }

        /// <summary>The inverse (a general 3x3 inverse, so it holds for any non-singular matrix).</summary>
        public GeoTransform Invert()
        {
            double[,] a = _r;
            double c00 = a[1, 1] * a[2, 2] - a[1, 2] * a[2, 1];
            double c01 = a[1, 2] * a[2, 0] - a[1, 0] * a[2, 2];
            double c02 = a[1, 0] * a[2, 1] - a[1, 1] * a[2, 0];
            double det = a[0, 0] * c00 + a[0, 1] * c01 + a[0, 2] * c02;
            if (Math.Abs(det) < 1e-300)
            {
                throw new InvalidOperationException("The transform is singular.");
            }
            GeoTransform result = new GeoTransform();
            double[,] b = result._r;
            b[0, 0] = c00 / det;
            b[1, 0] = c01 / det;
            b[2, 0] = c02 / det;
            b[0, 1] = (a[0, 2] * a[2, 1] - a[0, 1] * a[2, 2]) / det;
            b[1, 1] = (a[0, 0] * a[2, 2] - a[0, 2] * a[2, 0]) / det;
            b[2, 1] = (a[0, 1] * a[2, 0] - a[0, 0] * a[2, 1]) / det;
            b[0, 2] = (a[0, 1] * a[1, 2] - a[0, 2] * a[1, 1]) / det;
            b[1, 2] = (a[0, 2] * a[1, 0] - a[0, 0] * a[1, 2]) / det;
            b[2, 2] = (a[0, 0] * a[1, 1] - a[0, 1] * a[1, 0]) / det;
            result.X = -(X * b[0, 0] + Y * b[1, 0] + Z * b[2, 0]);
            result.Y = -(X * b[0, 1] + Y * b[1, 1] + Z * b[2, 1]);
            result.Z = -(X * b[0, 2] + Y * b[1, 2] + Z * b[2, 2]);
            return result;
        }

        /// <summary>
        /// Sets this transform to the frame at origin with x along xDir and y along the part of
        /// yDir square to xDir; z = x cross y.
        /// </summary>
        public void Transform(GeoPoint origin, GeoVector xDir, GeoVector yDir)
        {
            double xi = xDir.I;
            double xj = xDir.J;
            double xk = xDir.K;
            if (!Geo.Normalize(ref xi, ref xj, ref xk))
            {
                throw new ArgumentException("The x direction of a frame has no length.");
            }
            double d = yDir.I * xi + yDir.J * xj + yDir.K * xk;
            double yi = yDir.I - d * xi;
            double yj = yDir.J - d * xj;
            double yk = yDir.K - d * xk;
            if (!Geo.Normalize(ref yi, ref yj, ref yk))
            {
                Geo.Perpendicular(xi, xj, xk, out yi, out yj, out yk);
            }
            _r[0, 0] = xi;
            _r[0, 1] = xj;
            _r[0, 2] = xk;
            _r[1, 0] = yi;
            _r[1, 1] = yj;
            _r[1, 2] = yk;
            _r[2, 0] = xj * yk - xk * yj;
            _r[2, 1] = xk * yi - xi * yk;
            _r[2, 2] = xi * yj - xj * yi;
            X = origin.X;
            Y = origin.Y;
            Z = origin.Z;
        }

        /// <summary>
        /// The rotation as angles (radians) about the fixed x, then y, then z axes, and the translation.
        /// </summary>
        public void GetValues(ref double xAngle, ref double yAngle, ref double zAngle, ref double x, ref double y, ref double z)
        {
            // With row vectors p' = p * R, R = Rx * Ry * Rz for rotations about x, then y, then z,
            // where the elementary rotation about z by c has row 1 (cos c, sin c, 0).
            double sy = -_r[0, 2];
            if (sy > 1.0)
            {
                sy = 1.0;
            }
            else if (sy < -1.0)
            {
                sy = -1.0;
            }
            yAngle = Math.Asin(sy);
            if (Math.Abs(sy) < 1.0 - 1e-12)
            {
                xAngle = Math.Atan2(_r[1, 2], _r[2, 2]);
                zAngle = Math.Atan2(_r[0, 1], _r[0, 0]);
            }
            else
            {
                // Gimbal lock: only the sum (or difference) of x and z is fixed; put it all in z.
                xAngle = 0.0;
                zAngle = Math.Atan2(-_r[1, 0], _r[1, 1]);
            }
            x = X;
            y = Y;
            z = Z;
        }

        internal GeoPoint Apply(GeoPoint p)
        {
            return new GeoPoint(
                p.X * _r[0, 0] + p.Y * _r[1, 0] + p.Z * _r[2, 0] + X,
                p.X * _r[0, 1] + p.Y * _r[1, 1] + p.Z * _r[2, 1] + Y,
                p.X * _r[0, 2] + p.Y * _r[1, 2] + p.Z * _r[2, 2] + Z);
        }

        internal void ApplyPoint(double x, double y, double z, out double tx, out double ty, out double tz)
        {
            tx = x * _r[0, 0] + y * _r[1, 0] + z * _r[2, 0] + X;
            ty = x * _r[0, 1] + y * _r[1, 1] + z * _r[2, 1] + Y;
            tz = x * _r[0, 2] + y * _r[1, 2] + z * _r[2, 2] + Z;
        }

        internal void ApplyVector(double i, double j, double k, out double ti, out double tj, out double tk)
        {
            ti = i * _r[0, 0] + j * _r[1, 0] + k * _r[2, 0];
            tj = i * _r[0, 1] + j * _r[1, 1] + k * _r[2, 1];
            tk = i * _r[0, 2] + j * _r[1, 2] + k * _r[2, 2];
        }

        /// <summary>Moves a direction and normalises it again (a scaled matrix keeps it unit).</summary>
        internal void ApplyDirection(double i, double j, double k, out double ti, out double tj, out double tk)
        {
            ApplyVector(i, j, k, out ti, out tj, out tk);
            Geo.Normalize(ref ti, ref tj, ref tk);
        }

        internal GeoVector Apply(GeoVector v)
        {
            double i;
            double j;
            double k;
            ApplyVector(v.I, v.J, v.K, out i, out j, out k);
            return new GeoVector(i, j, k);
        }

        internal GeoUnitVector Apply(GeoUnitVector v)
        {
            double i;
            double j;
            double k;
            ApplyVector(v.I, v.J, v.K, out i, out j, out k);
            return new GeoUnitVector(i, j, k);
        }
    }
}
