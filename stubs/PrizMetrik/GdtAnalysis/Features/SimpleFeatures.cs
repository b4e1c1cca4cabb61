// Stand-in for the outside PrizMetrik library, written from its callers.
using PrizMetrik.GdtAnalysisSupport;
using PrizMetrik.Geometry;

namespace PrizMetrik.GdtAnalysis
{
    public partial class GdtSimplePlane : GdtFeature
    {
        private NomAct<GeoPlane> plane = new NomAct<GeoPlane>(Copy, new GeoPlane());
        private GeoPointCollection boundary = new GeoPointCollection();
        private GeoUnitVector nomLongitude = new GeoUnitVector();
        private GeoPoint nomOrigin = new GeoPoint();

        /// <summary>Nominal extent of the face along its longitude.</summary>
        public double NomLength { get; set; }

        /// <summary>Nominal extent of the face across its longitude.</summary>
        public double NomWidth { get; set; }

        public GeoPlane GetNomPlane() => plane.Nom;
        public void SetNomPlane(GeoPlane value) => plane.Nom = value;
        public GeoPlane GetActPlane() => plane.Act;
        public void SetActPlane(GeoPlane value) => plane.Act = value;

        /// <summary>The nominal points of the face's boundary.</summary>
        public GeoPointCollection GetBoundaryPoints() => Copy(boundary);

        /// <summary>Sets the nominal boundary points; with <paramref name="projectOnPlane"/> each is first projected onto the nominal plane.</summary>
        public void SetBoundaryPoints(GeoPointCollection points, bool projectOnPlane)
        {
            boundary = Copy(points);
            if (projectOnPlane)
            {
                GeoPlane p = plane.Peek(false);
                double[] n = Vec.Unit(Vec.Of(p.I, p.J, p.K));
                double[] o = Vec.Of(p.X, p.Y, p.Z);
                foreach (GeoPoint pt in boundary)
                {
                    double[] q = Vec.Of(pt);
                    q = Vec.Sub(q, Vec.Scale(n, Vec.Dot(Vec.Sub(q, o), n)));
                    pt.XYZ(q[0], q[1], q[2]);
                }
            }
        }

        /// <summary>Nominal direction of the face's length (invalid when the face has none).</summary>
        public GeoUnitVector GetNomLongitude() => Copy(nomLongitude);
        public void SetNomLongitude(GeoUnitVector value) => nomLongitude = Copy(value);

        /// <summary>Nominal centre of the face's rectangle.</summary>
        public GeoPoint GetNomOrigin() => Copy(nomOrigin);
        public void SetNomOrigin(GeoPoint value) => nomOrigin = Copy(value);

        protected override void CopyState()
        {
            plane = plane.Clone();
            boundary = Copy(boundary);
            nomLongitude = Copy(nomLongitude);
            nomOrigin = Copy(nomOrigin);
        }

        internal override GdtDistanceBetweenOriginType OriginData(bool actual, out double[] origin, out double[] direction)
        {
            GeoPlane p = plane.Peek(actual);
            origin = Vec.Of(p.X, p.Y, p.Z);
            direction = Vec.Of(p.I, p.J, p.K);
            return GdtDistanceBetweenOriginType.GdtOriginPlane;
        }
    }

    public partial class GdtPlane : GdtSimplePlane
    {
        /// <summary>How Evaluate derives the actual plane.</summary>
        public enum GdtPlaneEvalTech
        {
            /// <summary>The actual plane is the one set.</summary>
            AsSet = 0,
            /// <summary>The actual plane is the least-squares plane of the actual measured points.</summary>
            BestFit = 1,
        }

        public GdtPlaneEvalTech DesiredComputationTechnique { get; set; }

        public override bool Evaluate()
        {
            CompPtCollection pts = GetCompPts();
            if (DesiredComputationTechnique != GdtPlaneEvalTech.BestFit || pts.Count < 3)
            {
                return true;
            }
            GeoPointCollection actual = new GeoPointCollection();
            foreach (CompPt c in pts)
            {
                actual.Add(c.GetActPoint());
            }
            GeoPlane fit = new GeoPlane();
            new LeastSquares().Plane(actual, fit);
            if (!fit.IsValid)
            {
                return false;
            }
            GeoPlane nom = GetNomPlane();
            if (fit.I * nom.I + fit.J * nom.J + fit.K * nom.K < 0)
            {
                fit.XYZIJK(fit.X, fit.Y, fit.Z, -fit.I, -fit.J, -fit.K);
            }
            SetActPlane(fit);
            return true;
        }
    }

    public partial class GdtSimpleCylinder : GdtFeature
    {
        private NomAct<GeoCylinder> cylinder = new NomAct<GeoCylinder>(Copy, new GeoCylinder());

        public GeoCylinder GetNomCylinder() => cylinder.Nom;
        public void SetNomCylinder(GeoCylinder value) => cylinder.Nom = value;
        public GeoCylinder GetActCylinder() => cylinder.Act;
        public void SetActCylinder(GeoCylinder value) => cylinder.Act = value;

        protected override void CopyState()
        {
            cylinder = cylinder.Clone();
        }

        internal override GdtDistanceBetweenOriginType OriginData(bool actual, out double[] origin, out double[] direction)
        {
            GeoCylinder c = cylinder.Peek(actual);
            origin = Vec.Of(c.X, c.Y, c.Z);
            direction = Vec.Of(c.I, c.J, c.K);
            return GdtDistanceBetweenOriginType.GdtOriginLine;
        }
    }

    public partial class GdtCylinder : GdtSimpleCylinder
    {
        private GeoPlane nomBottom = new GeoPlane();
        private GeoPlane nomTop = new GeoPlane();

        public bool IsThreaded { get; set; }

        /// <summary>Nominal plane that ends the cylinder at its bottom.</summary>
        public GeoPlane GetNomBottom() => Copy(nomBottom);
        public void SetNomBottom(GeoPlane value) => nomBottom = Copy(value);
        public GeoPlane GetNomTop() => Copy(nomTop);
        public void SetNomTop(GeoPlane value) => nomTop = Copy(value);
    }

    public partial class GdtSimpleCone : GdtFeature
    {
        private NomAct<GeoCone> cone = new NomAct<GeoCone>(Copy, new GeoCone());

        public GeoCone GetNomCone() => cone.Nom;
        public void SetNomCone(GeoCone value) => cone.Nom = value;
        public GeoCone GetActCone() => cone.Act;
        public void SetActCone(GeoCone value) => cone.Act = value;

        protected override void CopyState()
        {
            cone = cone.Clone();
        }

        internal override GdtDistanceBetweenOriginType OriginData(bool actual, out double[] origin, out double[] direction)
        {
            GeoCone c = cone.Peek(actual);
            origin = Vec.Of(c.X, c.Y, c.Z);
            direction = Vec.Of(c.I, c.J, c.K);
            return GdtDistanceBetweenOriginType.GdtOriginLine;
        }
    }

    public partial class GdtCone : GdtSimpleCone
    {
        private GeoPlane nomBottom = new GeoPlane();
        private GeoPlane nomTop = new GeoPlane();

        public GeoPlane GetNomBottom() => Copy(nomBottom);
        public void SetNomBottom(GeoPlane value) => nomBottom = Copy(value);
        public GeoPlane GetNomTop() => Copy(nomTop);
        public void SetNomTop(GeoPlane value) => nomTop = Copy(value);
    }

    public partial class GdtSimpleSphere : GdtFeature
    {
        private NomAct<GeoSphere> sphere = new NomAct<GeoSphere>(Copy, new GeoSphere());

        public GeoSphere GetNomSphere() => sphere.Nom;
        public void SetNomSphere(GeoSphere value) => sphere.Nom = value;
        public GeoSphere GetActSphere() => sphere.Act;
        public void SetActSphere(GeoSphere value) => sphere.Act = value;

        protected override void CopyState()
        {
            sphere = sphere.Clone();
        }

        internal override GdtDistanceBetweenOriginType OriginData(bool actual, out double[] origin, out double[] direction)
        {
            GeoSphere s = sphere.Peek(actual);
            origin = Vec.Of(s.X, s.Y, s.Z);
            direction = null;
            return GdtDistanceBetweenOriginType.GdtOriginPoint;
        }
    }

    public partial class GdtSphere : GdtSimpleSphere
    {
    }

    public partial class GdtSimpleCircle : GdtFeature
    {
        private NomAct<GeoCircle> circle = new NomAct<GeoCircle>(Copy, new GeoCircle());

        public GeoCircle GetNomCircle() => circle.Nom;
        public void SetNomCircle(GeoCircle value) => circle.Nom = value;
        public GeoCircle GetActCircle() => circle.Act;
        public void SetActCircle(GeoCircle value) => circle.Act = value;

        protected override void CopyState()
        {
            circle = circle.Clone();
        }

        internal override GdtDistanceBetweenOriginType OriginData(bool actual, out double[] origin, out double[] direction)
        {
            GeoCircle c = circle.Peek(actual);
            origin = Vec.Of(c.X, c.Y, c.Z);
            direction = Vec.Of(c.I, c.J, c.K);
            return GdtDistanceBetweenOriginType.GdtOriginLine;
        }
    }

    public partial class GdtCircle : GdtSimpleCircle
    {
    }

    public partial class GdtSimpleEllipse : GdtFeature
    {
        private NomAct<GeoEllipse> ellipse = new NomAct<GeoEllipse>(Copy, new GeoEllipse());

        public GeoEllipse GetNomEllipse() => ellipse.Nom;
        public void SetNomEllipse(GeoEllipse value) => ellipse.Nom = value;
        public GeoEllipse GetActEllipse() => ellipse.Act;
        public void SetActEllipse(GeoEllipse value) => ellipse.Act = value;

        protected override void CopyState()
        {
            ellipse = ellipse.Clone();
        }

        internal override GdtDistanceBetweenOriginType OriginData(bool actual, out double[] origin, out double[] direction)
        {
            GeoEllipse e = ellipse.Peek(actual);
            origin = Vec.Of(e.X, e.Y, e.Z);
            direction = Vec.Of(e.I, e.J, e.K);
            return GdtDistanceBetweenOriginType.GdtOriginLine;
        }
    }

    public partial class GdtSimpleLine : GdtFeature
    {
        private NomAct<GeoLine> line = new NomAct<GeoLine>(Copy, new GeoLine());
        private NomAct<GeoUnitVector> normal = new NomAct<GeoUnitVector>(Copy, new GeoUnitVector());
        private GeoPoint nomOrigin = new GeoPoint();

        /// <summary>Nominal length of the line segment, centred on its nominal origin.</summary>
        public double NomLength { get; set; }

        public GeoLine GetNomLine() => line.Nom;
        public void SetNomLine(GeoLine value) => line.Nom = value;
        public GeoLine GetActLine() => line.Act;
        public void SetActLine(GeoLine value) => line.Act = value;

        /// <summary>Direction normal to the line in the face it lies on.</summary>
        public GeoUnitVector GetNomNormal() => normal.Nom;
        public void SetNomNormal(GeoUnitVector value) => normal.Nom = value;
        public void SetActNormal(GeoUnitVector value) => normal.Act = value;

        /// <summary>Nominal centre of the line segment.</summary>
        public GeoPoint GetNomOrigin() => Copy(nomOrigin);
        public void SetNomOrigin(GeoPoint value) => nomOrigin = Copy(value);

        protected override void CopyState()
        {
            line = line.Clone();
            normal = normal.Clone();
            nomOrigin = Copy(nomOrigin);
        }

        internal override GdtDistanceBetweenOriginType OriginData(bool actual, out double[] origin, out double[] direction)
        {
            GeoLine l = line.Peek(actual);
            origin = Vec.Of(l.X, l.Y, l.Z);
            direction = Vec.Of(l.I, l.J, l.K);
            return GdtDistanceBetweenOriginType.GdtOriginLine;
        }
    }

    public partial class GdtLine : GdtSimpleLine
    {
    }

    public partial class GdtSimplePoint : GdtFeature
    {
        private NomAct<GeoPoint> point = new NomAct<GeoPoint>(Copy, new GeoPoint());
        private NomAct<GeoUnitVector> vector = new NomAct<GeoUnitVector>(Copy, new GeoUnitVector());

        public GeoPoint GetNomPoint() => point.Nom;
        public void SetNomPoint(GeoPoint value) => point.Nom = value;
        public GeoPoint GetActPoint() => point.Act;
        public void SetActPoint(GeoPoint value) => point.Act = value;

        /// <summary>The direction the point is measured along.</summary>
        public GeoUnitVector GetNomVector() => vector.Nom;
        public void SetNomVector(GeoUnitVector value) => vector.Nom = value;
        public GeoUnitVector GetActVector() => vector.Act;
        public void SetActVector(GeoUnitVector value) => vector.Act = value;

        protected override void CopyState()
        {
            point = point.Clone();
            vector = vector.Clone();
        }

        internal override GdtDistanceBetweenOriginType OriginData(bool actual, out double[] origin, out double[] direction)
        {
            origin = Vec.Of(point.Peek(actual));
            direction = Vec.Of(vector.Peek(actual));
            return GdtDistanceBetweenOriginType.GdtOriginPoint;
        }
    }

    public partial class GdtPoint : GdtSimplePoint
    {
    }

    /// <summary>A point on an edge, with the direction it is measured along and the normal of the surface beside the edge.</summary>
    public partial class GdtEdgePoint : GdtFeature
    {
        private NomAct<GeoPoint> point = new NomAct<GeoPoint>(Copy, new GeoPoint());
        private NomAct<GeoUnitVector> vector = new NomAct<GeoUnitVector>(Copy, new GeoUnitVector());
        private NomAct<GeoUnitVector> adjacent = new NomAct<GeoUnitVector>(Copy, new GeoUnitVector());

        public GeoPoint GetNomPoint() => point.Nom;
        internal void SetNomPoint(GeoPoint value) => point.Nom = value;
        public GeoPoint GetActPoint() => point.Act;
        public void SetActPoint(GeoPoint value) => point.Act = value;
        public GeoUnitVector GetNomVector() => vector.Nom;
        internal void SetNomVector(GeoUnitVector value) => vector.Nom = value;
        public GeoUnitVector GetActVector() => vector.Act;
        public void SetActVector(GeoUnitVector value) => vector.Act = value;
        public GeoUnitVector GetNomAdjacentSurfaceVector() => adjacent.Nom;
        internal void SetNomAdjacentSurfaceVector(GeoUnitVector value) => adjacent.Nom = value;
        public void SetActAdjacentSurfaceVector(GeoUnitVector value) => adjacent.Act = value;

        protected override void CopyState()
        {
            point = point.Clone();
            vector = vector.Clone();
            adjacent = adjacent.Clone();
        }

        internal override GdtDistanceBetweenOriginType OriginData(bool actual, out double[] origin, out double[] direction)
        {
            origin = Vec.Of(point.Peek(actual));
            direction = Vec.Of(vector.Peek(actual));
            return GdtDistanceBetweenOriginType.GdtOriginPoint;
        }
    }

    public partial class GdtOpenSlot : GdtFeature
    {
        private NomAct<GeoOpenSlot> slot = new NomAct<GeoOpenSlot>(Copy, new GeoOpenSlot());
        private GeoUnitVector nomLongitude = new GeoUnitVector();
        private GeoPoint nomOrigin = new GeoPoint();

        /// <summary>Nominal depth of the slot's walls.</summary>
        public double NomHeight { get; set; }

        public GeoOpenSlot GetNomOpenSlot() => slot.Nom;
        public void SetNomOpenSlot(GeoOpenSlot value) => slot.Nom = value;
        public GeoOpenSlot GetActOpenSlot() => slot.Act;
        public void SetActOpenSlot(GeoOpenSlot value) => slot.Act = value;
        public GeoUnitVector GetNomLongitude() => Copy(nomLongitude);
        public void SetNomLongitude(GeoUnitVector value) => nomLongitude = Copy(value);
        public GeoPoint GetNomOrigin() => Copy(nomOrigin);
        public void SetNomOrigin(GeoPoint value) => nomOrigin = Copy(value);

        protected override void CopyState()
        {
            slot = slot.Clone();
            nomLongitude = Copy(nomLongitude);
            nomOrigin = Copy(nomOrigin);
        }

        internal override GdtDistanceBetweenOriginType OriginData(bool actual, out double[] origin, out double[] direction)
        {
            GeoOpenSlot s = slot.Peek(actual);
            origin = Vec.Of(s.X, s.Y, s.Z);
            direction = Vec.Of(s.I, s.J, s.K);
            return GdtDistanceBetweenOriginType.GdtOriginPlane;
        }
    }

    public partial class GdtSimpleClosedSlot : GdtFeature
    {
        private NomAct<GeoClosedSlot> slot = new NomAct<GeoClosedSlot>(Copy, new GeoClosedSlot());

        public GeoClosedSlot GetNomClosedSlot() => slot.Nom;
        public void SetNomClosedSlot(GeoClosedSlot value) => slot.Nom = value;
        public GeoClosedSlot GetActClosedSlot() => slot.Act;
        public void SetActClosedSlot(GeoClosedSlot value) => slot.Act = value;

        protected override void CopyState()
        {
            slot = slot.Clone();
        }

        internal override GdtDistanceBetweenOriginType OriginData(bool actual, out double[] origin, out double[] direction)
        {
            GeoClosedSlot s = slot.Peek(actual);
            origin = Vec.Of(s.X, s.Y, s.Z);
            direction = Vec.Of(s.I, s.J, s.K);
            return GdtDistanceBetweenOriginType.GdtOriginLine;
        }
    }

    public partial class GdtClosedSlot : GdtSimpleClosedSlot
    {
    }

    public partial class GdtClosedSlot3D : GdtSimpleClosedSlot
    {
        private GeoPlane nomBottom = new GeoPlane();
        private GeoPlane nomTop = new GeoPlane();

        public GeoPlane GetNomBottom() => Copy(nomBottom);
        public void SetNomBottom(GeoPlane value) => nomBottom = Copy(value);
        public GeoPlane GetNomTop() => Copy(nomTop);
        public void SetNomTop(GeoPlane value) => nomTop = Copy(value);
    }

    public partial class GdtSimpleNotch : GdtFeature
    {
        private NomAct<GeoNotch> notch = new NomAct<GeoNotch>(Copy, new GeoNotch());

        public GeoNotch GetNomNotch() => notch.Nom;
        public void SetNomNotch(GeoNotch value) => notch.Nom = value;
        public GeoNotch GetActNotch() => notch.Act;
        public void SetActNotch(GeoNotch value) => notch.Act = value;

        protected override void CopyState()
        {
            notch = notch.Clone();
        }

        internal override GdtDistanceBetweenOriginType OriginData(bool actual, out double[] origin, out double[] direction)
        {
            GeoNotch n = notch.Peek(actual);
            origin = Vec.Of(n.X, n.Y, n.Z);
            direction = Vec.Of(n.I, n.J, n.K);
            return GdtDistanceBetweenOriginType.GdtOriginLine;
        }
    }

    public partial class GdtNotch : GdtSimpleNotch
    {
        private GeoPlane nomBottom = new GeoPlane();
        private GdtFeature topReference;

        public GeoPlane GetNomBottom() => Copy(nomBottom);
        public void SetNomBottom(GeoPlane value) => nomBottom = Copy(value);

        /// <summary>The feature the notch's top (its open end's height) is referred to.</summary>
        public GdtFeature GetTopReferenceFeature() => topReference;
        internal void SetTopReferenceFeature(GdtFeature value) => topReference = Swap(topReference, value);

        internal override System.Collections.Generic.List<GdtFeature> Sources()
        {
            System.Collections.Generic.List<GdtFeature> list = base.Sources();
            AddSource(list, topReference);
            return list;
        }

        internal override void Remap(System.Func<GdtFeature, GdtFeature> map)
        {
            if (topReference != null)
            {
                SetTopReferenceFeature(map(topReference));
            }
        }

        public override GdtFeatureCollection GetNotRequiredReferenceFeatures()
        {
            GdtFeatureCollection c = base.GetNotRequiredReferenceFeatures();
            if (topReference != null)
            {
                c.Add(topReference);
            }
            return c;
        }
    }

    /// <summary>A free-form surface, known by its measured points.</summary>
    public partial class GdtSurface : GdtFeature
    {
    }

    /// <summary>A free-form curve, known by its measured points.</summary>
    public partial class GdtCurve : GdtFeature
    {
    }
}
