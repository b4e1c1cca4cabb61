// Stand-in for the outside PrizMetrik library, written from its callers.
using System;
using System.Collections.Generic;
using PrizMetrik.GdtAnalysisSupport;
using PrizMetrik.Geometry;

namespace PrizMetrik.GdtAnalysis
{
    /// <summary>A width between two parallel faces (a slot or a tab) made of the two plane features.</summary>
    public partial class GdtCompoundWidth : GdtFeature
    {
        private NomAct<GeoOpenSlot> width = new NomAct<GeoOpenSlot>(Copy, new GeoOpenSlot());
        private GeoUnitVector nomLongitude = new GeoUnitVector();
        private GeoPoint nomOrigin = new GeoPoint();
        private GdtPlane plane1;
        private GdtPlane plane2;

        public double NomHeight { get; set; }

        public GeoOpenSlot GetNomCompoundWidth() => width.Nom;
        public void SetNomCompoundWidth(GeoOpenSlot value) => width.Nom = value;
        public GeoOpenSlot GetActCompoundWidth() => width.Act;
        public void SetActCompoundWidth(GeoOpenSlot value) => width.Act = value;
        public GeoUnitVector GetNomLongitude() => Copy(nomLongitude);
        public void SetNomLongitude(GeoUnitVector value) => nomLongitude = Copy(value);
        public GeoPoint GetNomOrigin() => Copy(nomOrigin);
        public void SetNomOrigin(GeoPoint value) => nomOrigin = Copy(value);
        public GdtPlane GetPlaneFeature1() => plane1;
        internal void SetPlaneFeature1(GdtPlane value) => plane1 = Swap(plane1, value);
        public GdtPlane GetPlaneFeature2() => plane2;
        internal void SetPlaneFeature2(GdtPlane value) => plane2 = Swap(plane2, value);

        protected override void CopyState()
        {
            width = width.Clone();
            nomLongitude = Copy(nomLongitude);
            nomOrigin = Copy(nomOrigin);
        }

        internal override List<GdtFeature> Sources()
        {
            List<GdtFeature> list = new List<GdtFeature>();
            AddSource(list, plane1);
            AddSource(list, plane2);
            return list;
        }

        internal override void Remap(Func<GdtFeature, GdtFeature> map)
        {
            SetPlaneFeature1(map(plane1) as GdtPlane);
            SetPlaneFeature2(map(plane2) as GdtPlane);
        }

        internal override GdtDistanceBetweenOriginType OriginData(bool actual, out double[] origin, out double[] direction)
        {
            GeoOpenSlot s = width.Peek(actual);
            origin = Vec.Of(s.X, s.Y, s.Z);
            direction = Vec.Of(s.I, s.J, s.K);
            return GdtDistanceBetweenOriginType.GdtOriginPlane;
        }
    }

    /// <summary>A V between two inclined faces, made of the two plane features.</summary>
    public partial class GdtCompoundWedge : GdtFeature
    {
        private NomAct<GeoWedge> wedge = new NomAct<GeoWedge>(Copy, new GeoWedge());
        private GeoPoint nomOrigin = new GeoPoint();
        private GdtPlane plane1;
        private GdtPlane plane2;

        public double NomHeight { get; set; }

        public GeoWedge GetNomCompoundWedge() => wedge.Nom;
        public void SetNomCompoundWedge(GeoWedge value) => wedge.Nom = value;
        public GeoWedge GetActCompoundWedge() => wedge.Act;
        public void SetActCompoundWedge(GeoWedge value) => wedge.Act = value;
        public GeoPoint GetNomOrigin() => Copy(nomOrigin);
        public void SetNomOrigin(GeoPoint value) => nomOrigin = Copy(value);
        public GdtPlane GetPlaneFeature1() => plane1;
        internal void SetPlaneFeature1(GdtPlane value) => plane1 = Swap(plane1, value);
        public GdtPlane GetPlaneFeature2() => plane2;
        internal void SetPlaneFeature2(GdtPlane value) => plane2 = Swap(plane2, value);

        protected override void CopyState()
        {
            wedge = wedge.Clone();
            nomOrigin = Copy(nomOrigin);
        }

        internal override List<GdtFeature> Sources()
        {
            List<GdtFeature> list = new List<GdtFeature>();
            AddSource(list, plane1);
            AddSource(list, plane2);
            return list;
        }

        internal override void Remap(Func<GdtFeature, GdtFeature> map)
        {
            SetPlaneFeature1(map(plane1) as GdtPlane);
            SetPlaneFeature2(map(plane2) as GdtPlane);
        }

        internal override GdtDistanceBetweenOriginType OriginData(bool actual, out double[] origin, out double[] direction)
        {
            GeoWedge w = wedge.Peek(actual);
            origin = Vec.Of(w.X, w.Y, w.Z);
            direction = Vec.Of(w.I, w.J, w.K);
            return GdtDistanceBetweenOriginType.GdtOriginPlane;
        }
    }

    /// <summary>A notch made of two side planes and a closed end, open towards a reference feature.</summary>
    public partial class GdtCompoundNotch : GdtSimpleNotch
    {
        private GeoPlane nomBottom = new GeoPlane();
        private GdtPlane plane1;
        private GdtPlane plane2;
        private GdtFeature closedEnd;
        private GdtFeature openSideReference;
        private GdtFeature topReference;

        public GeoPlane GetNomBottom() => Copy(nomBottom);
        public void SetNomBottom(GeoPlane value) => nomBottom = Copy(value);
        public GdtPlane GetPlaneFeature1() => plane1;
        internal void SetPlaneFeature1(GdtPlane value) => plane1 = Swap(plane1, value);
        public GdtPlane GetPlaneFeature2() => plane2;
        internal void SetPlaneFeature2(GdtPlane value) => plane2 = Swap(plane2, value);

        /// <summary>The face (a plane or a cylinder) that closes the notch.</summary>
        public GdtFeature GetClosedEndFeature() => closedEnd;
        internal void SetClosedEndFeature(GdtFeature value) => closedEnd = Swap(closedEnd, value);

        /// <summary>The face the notch opens onto.</summary>
        public GdtFeature GetOpenSideReferenceFeature() => openSideReference;
        internal void SetOpenSideReferenceFeature(GdtFeature value) => openSideReference = Swap(openSideReference, value);

        /// <summary>The face the notch's top is referred to.</summary>
        public GdtFeature GetTopReferenceFeature() => topReference;
        internal void SetTopReferenceFeature(GdtFeature value) => topReference = Swap(topReference, value);

        internal override List<GdtFeature> Sources()
        {
            List<GdtFeature> list = new List<GdtFeature>();
            AddSource(list, plane1);
            AddSource(list, plane2);
            AddSource(list, closedEnd);
            AddSource(list, openSideReference);
            AddSource(list, topReference);
            return list;
        }

        internal override void Remap(Func<GdtFeature, GdtFeature> map)
        {
            SetPlaneFeature1(map(plane1) as GdtPlane);
            SetPlaneFeature2(map(plane2) as GdtPlane);
            SetClosedEndFeature(map(closedEnd));
            SetOpenSideReferenceFeature(map(openSideReference));
            SetTopReferenceFeature(map(topReference));
        }

        public override GdtFeatureCollection GetNotRequiredReferenceFeatures()
        {
            GdtFeatureCollection c = new GdtFeatureCollection();
            if (openSideReference != null)
            {
                c.Add(openSideReference);
            }
            if (topReference != null && !c.Contains(topReference))
            {
                c.Add(topReference);
            }
            return c;
        }
    }

    /// <summary>A closed slot made of two side planes and two end faces, between a bottom and a top.</summary>
    public partial class GdtCompoundClosedSlot3D : GdtSimpleClosedSlot
    {
        private GeoPlane nomBottom = new GeoPlane();
        private GeoPlane nomTop = new GeoPlane();
        private GdtPlane plane1;
        private GdtPlane plane2;
        private GdtFeature end1;
        private GdtFeature end2;

        public GeoPlane GetNomBottom() => Copy(nomBottom);
        public void SetNomBottom(GeoPlane value) => nomBottom = Copy(value);
        public GeoPlane GetNomTop() => Copy(nomTop);
        public void SetNomTop(GeoPlane value) => nomTop = Copy(value);
        public GdtPlane GetPlaneFeature1() => plane1;
        internal void SetPlaneFeature1(GdtPlane value) => plane1 = Swap(plane1, value);
        public GdtPlane GetPlaneFeature2() => plane2;
        internal void SetPlaneFeature2(GdtPlane value) => plane2 = Swap(plane2, value);

        /// <summary>The faces (planes or cylinders) that close the slot's ends.</summary>
        public GdtFeature GetEndFeature1() => end1;
        internal void SetEndFeature1(GdtFeature value) => end1 = Swap(end1, value);
        public GdtFeature GetEndFeature2() => end2;
        internal void SetEndFeature2(GdtFeature value) => end2 = Swap(end2, value);

        internal override List<GdtFeature> Sources()
        {
            List<GdtFeature> list = new List<GdtFeature>();
            AddSource(list, plane1);
            AddSource(list, plane2);
            AddSource(list, end1);
            AddSource(list, end2);
            return list;
        }

        internal override void Remap(Func<GdtFeature, GdtFeature> map)
        {
            SetPlaneFeature1(map(plane1) as GdtPlane);
            SetPlaneFeature2(map(plane2) as GdtPlane);
            SetEndFeature1(map(end1));
            SetEndFeature2(map(end2));
        }
    }

    /// <summary>A hole made of coaxial cylinders (steps, a thread and its relief), with an optional bottom face.</summary>
    public partial class GdtCompoundHole : GdtFeature, IGdtSubFeatures
    {
        public enum GdtCompoundHoleType
        {
            /// <summary>The sub-features are not all coaxial cylinders.</summary>
            NotInLine = 0,
            /// <summary>Coaxial cylinders of one radius.</summary>
            InLine = 1,
            /// <summary>Coaxial cylinders of several radii.</summary>
            InLineWithStepChange = 2,
            /// <summary>Coaxial cylinders, one of them threaded.</summary>
            ThreadWithRelief = 3,
        }

        private GdtAppliedFeatureCollection subFeatures = new GdtAppliedFeatureCollection();
        private GdtFeature bottom;

        public GdtAppliedFeatureCollection GetSubFeatures() => CopyApplied(subFeatures);
        public void SetSubFeatures(GdtAppliedFeatureCollection value) => subFeatures = Swap(subFeatures, value);
        public GdtFeature GetBottomFeature() => bottom;
        public void SetBottomFeature(GdtFeature value) => bottom = Swap(bottom, value);

        /// <summary>What the sub-features make: told from their nominal cylinders.</summary>
        public GdtCompoundHoleType CompoundType()
        {
            List<GeoCylinder> cylinders = new List<GeoCylinder>();
            bool threaded = false;
            foreach (GdtAppliedFeature a in subFeatures)
            {
                GdtSimpleCylinder c = a.Feature as GdtSimpleCylinder;
                if (c == null)
                {
                    return GdtCompoundHoleType.NotInLine;
                }
                cylinders.Add(c.GetNomCylinder());
                threaded |= c is GdtCylinder && ((GdtCylinder)c).IsThreaded;
            }
            if (cylinders.Count == 0)
            {
                return GdtCompoundHoleType.NotInLine;
            }
            GeoCylinder first = cylinders[0];
            double[] axis = Vec.Unit(Vec.Of(first.I, first.J, first.K));
            double[] o = Vec.Of(first.X, first.Y, first.Z);
            bool sameRadius = true;
            foreach (GeoCylinder c in cylinders)
            {
                double[] d = Vec.Unit(Vec.Of(c.I, c.J, c.K));
                double[] off = Vec.Sub(Vec.Of(c.X, c.Y, c.Z), o);
                if (Vec.Length(Vec.Cross(axis, d)) > 1e-6 || Vec.Length(Vec.Cross(axis, off)) > 1e-6)
                {
                    return GdtCompoundHoleType.NotInLine;
                }
                sameRadius &= Math.Abs(c.R - first.R) <= 1e-9;
            }
            if (threaded)
            {
                return GdtCompoundHoleType.ThreadWithRelief;
            }
            return sameRadius ? GdtCompoundHoleType.InLine : GdtCompoundHoleType.InLineWithStepChange;
        }

        internal override List<GdtFeature> Sources()
        {
            List<GdtFeature> list = new List<GdtFeature>();
            AddSources(list, subFeatures);
            AddSource(list, bottom);
            return list;
        }

        internal override void Remap(Func<GdtFeature, GdtFeature> map)
        {
            subFeatures = Remap(subFeatures, map);
            SetBottomFeature(map(bottom));
        }

        internal override GdtDistanceBetweenOriginType OriginData(bool actual, out double[] origin, out double[] direction)
        {
            origin = null;
            direction = null;
            return subFeatures.Count == 0 || subFeatures[0].Feature == null
                ? GdtDistanceBetweenOriginType.None
                : subFeatures[0].Feature.OriginData(actual, out origin, out direction);
        }
    }

    /// <summary>An extrusion (a boss or a pocket) from a reference face to a bottom face.</summary>
    public partial class GdtExtrude : GdtFeature
    {
        private GdtFeature bottom;
        private GdtFeature reference;

        public GdtFeature GetBottomFeature() => bottom;
        internal void SetBottomFeature(GdtFeature value) => bottom = Swap(bottom, value);
        public GdtFeature GetReferenceFeature() => reference;
        internal void SetReferenceFeature(GdtFeature value) => reference = Swap(reference, value);

        internal override List<GdtFeature> Sources()
        {
            List<GdtFeature> list = new List<GdtFeature>();
            AddSource(list, bottom);
            AddSource(list, reference);
            return list;
        }

        internal override void Remap(Func<GdtFeature, GdtFeature> map)
        {
            SetBottomFeature(map(bottom));
            SetReferenceFeature(map(reference));
        }

        internal override GdtDistanceBetweenOriginType OriginData(bool actual, out double[] origin, out double[] direction)
        {
            origin = null;
            direction = null;
            return bottom == null ? GdtDistanceBetweenOriginType.None : bottom.OriginData(actual, out origin, out direction);
        }
    }

    /// <summary>A pattern of like features (holes on a bolt circle, a row of slots).</summary>
    public partial class GdtPattern : GdtFeature, IGdtSubFeatures
    {
        private GdtAppliedFeatureCollection subFeatures = new GdtAppliedFeatureCollection();

        /// <summary>A number the host attaches to the pattern (a material condition code for a part tolerance).</summary>
        public int UserAttribute { get; set; }

        public GdtAppliedFeatureCollection GetSubFeatures() => CopyApplied(subFeatures);
        public void SetSubFeatures(GdtAppliedFeatureCollection value) => subFeatures = Swap(subFeatures, value);

        /// <summary>
        /// Whether the nominal centres of the sub-features lie on one circle (at least three, not in a line);
        /// if so <paramref name="circle"/> is set to it, its normal along the sub-features' direction.
        /// </summary>
        public bool IsCircularPattern(GeoCircle circle)
        {
            List<double[]> centres = new List<double[]>();
            double[] dir = null;
            foreach (GdtAppliedFeature a in subFeatures)
            {
                double[] o;
                double[] d;
                if (a.Feature == null || a.Feature.OriginData(false, out o, out d) == GdtDistanceBetweenOriginType.None)
                {
                    return false;
                }
                centres.Add(o);
                if (dir == null && d != null && Vec.Length(d) > Vec.Tol)
                {
                    dir = Vec.Unit(d);
                }
            }
            if (centres.Count < 3)
            {
                return false;
            }
            if (dir != null)
            {
                // Axial sub-features: put every centre into the plane normal to the axis through the first.
                for (int i = 1; i < centres.Count; i++)
                {
                    double[] off = Vec.Sub(centres[i], centres[0]);
                    centres[i] = Vec.Sub(centres[i], Vec.Scale(dir, Vec.Dot(off, dir)));
                }
            }
            double[] p0 = centres[0];
            double[] n = null;
            double[] p1 = null;
            double[] p2 = null;
            for (int i = 1; i < centres.Count && n == null; i++)
            {
                for (int j = i + 1; j < centres.Count && n == null; j++)
                {
                    double[] c = Vec.Cross(Vec.Sub(centres[i], p0), Vec.Sub(centres[j], p0));
                    if (Vec.Length(c) > 1e-9)
                    {
                        n = Vec.Unit(c);
                        p1 = centres[i];
                        p2 = centres[j];
                    }
                }
            }
            if (n == null)
            {
                return false;
            }
            // Circumcentre of p0, p1, p2.
            double[] a1 = Vec.Sub(p1, p0);
            double[] b1 = Vec.Sub(p2, p0);
            double[] axb = Vec.Cross(a1, b1);
            double[] num = Vec.Add(Vec.Scale(Vec.Cross(axb, a1), Vec.Dot(b1, b1)), Vec.Scale(Vec.Cross(b1, axb), Vec.Dot(a1, a1)));
            double[] centre = Vec.Add(p0, Vec.Scale(num, 1.0 / (2.0 * Vec.Dot(axb, axb))));
            double r = Vec.Length(Vec.Sub(p0, centre));
            foreach (double[] c in centres)
            {
                if (Math.Abs(Vec.Dot(Vec.Sub(c, centre), n)) > 1e-6 || Math.Abs(Vec.Length(Vec.Sub(c, centre)) - r) > 1e-6)
                {
                    return false;
                }
            }
            if (dir != null)
            {
                n = Vec.Dot(n, dir) < 0 ? Vec.Scale(n, -1) : n;
            }
            circle.XYZIJKR(centre[0], centre[1], centre[2], n[0], n[1], n[2], r);
            return true;
        }

        internal override List<GdtFeature> Sources()
        {
            List<GdtFeature> list = new List<GdtFeature>();
            AddSources(list, subFeatures);
            return list;
        }

        internal override void Remap(Func<GdtFeature, GdtFeature> map)
        {
            subFeatures = Remap(subFeatures, map);
        }

        internal override GdtDistanceBetweenOriginType OriginData(bool actual, out double[] origin, out double[] direction)
        {
            origin = null;
            direction = null;
            int n = 0;
            double[] sum = new double[3];
            foreach (GdtAppliedFeature a in subFeatures)
            {
                double[] o;
                double[] d;
                if (a.Feature != null && a.Feature.OriginData(actual && a.ActualNominal == GdtActualNominal.Actual, out o, out d) != GdtDistanceBetweenOriginType.None)
                {
                    sum = Vec.Add(sum, o);
                    direction = direction ?? d;
                    n++;
                }
            }
            if (n == 0)
            {
                return GdtDistanceBetweenOriginType.None;
            }
            origin = Vec.Scale(sum, 1.0 / n);
            return GdtDistanceBetweenOriginType.GdtOriginPoint;
        }
    }
}
