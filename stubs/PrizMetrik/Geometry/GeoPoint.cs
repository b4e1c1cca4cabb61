// Stand-in for the outside PrizMetrik geometry library, written from the callers in src/.
using System;

namespace PrizMetrik.Geometry
{
    /// <summary>A point in space.</summary>
    public class GeoPoint
    {
        public GeoPoint()
        {
        }

        public GeoPoint(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }

        public void XYZ(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public GeoPoint Clone()
        {
            return new GeoPoint(X, Y, Z);
        }

        public double Distance(GeoPoint point)
        {
            double dx = point.X - X;
            double dy = point.Y - Y;
            double dz = point.Z - Z;
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        public GeoPoint Transform(GeoTransform transform)
        {
            return transform.Apply(this);
        }

        public GeoPoint InverseTransform(GeoTransform transform)
        {
            return transform.Invert().Apply(this);
        }

        /// <summary>The foot of the perpendicular from the point to the plane.</summary>
        public static GeoPoint Project(GeoPoint point, GeoPlane plane)
        {
            double d = plane.Distance(point);
            return new GeoPoint(point.X - d * plane.I, point.Y - d * plane.J, point.Z - d * plane.K);
        }

        /// <summary>The foot of the perpendicular from the point to the line.</summary>
        public static GeoPoint Project(GeoPoint point, GeoLine line)
        {
            double t = (point.X - line.X) * line.I + (point.Y - line.Y) * line.J + (point.Z - line.Z) * line.K;
            return new GeoPoint(line.X + t * line.I, line.Y + t * line.J, line.Z + t * line.K);
        }

        /// <summary>Where the line meets the plane; null when they are parallel.</summary>
        public static GeoPoint Intersect(GeoLine line, GeoPlane plane)
        {
            double den = line.I * plane.I + line.J * plane.J + line.K * plane.K;
            if (Math.Abs(den) < Geo.AngleTolerance)
            {
                return null;
            }
            double t = ((plane.X - line.X) * plane.I + (plane.Y - line.Y) * plane.J + (plane.Z - line.Z) * plane.K) / den;
            return new GeoPoint(line.X + t * line.I, line.Y + t * line.J, line.Z + t * line.K);
        }

        /// <summary>
        /// Where two lines meet: the point of the first line nearest the second (the same point
        /// when they cross, the foot of their common perpendicular when they are skew); null
        /// when they are parallel.
        /// </summary>
        public static GeoPoint Intersect(GeoLine line1, GeoLine line2)
        {
            GeoPoint p1;
            GeoPoint p2;
            if (!Geo.ClosestPoints(line1, line2, out p1, out p2))
            {
                return null;
            }
            return p1;
        }
    }
}
