// Stand-in for the outside PrizMetrik library, written from its callers.
using PrizMetrik.Geometry;

namespace PrizMetrik.GdtAnalysis
{
    /// <summary>A measured point of a surface: where it is actually and where it is nominally, with the normals there.</summary>
    public class CompPt
    {
        private GeoPoint actPoint;
        private GeoUnitVector actNormal;
        private GeoPoint nomPoint;
        private GeoUnitVector nomNormal;

        public CompPt(GeoPoint actPoint, GeoUnitVector actNormal, GeoPoint nomPoint, GeoUnitVector nomNormal)
        {
            this.actPoint = GdtFeature.Copy(actPoint);
            this.actNormal = GdtFeature.Copy(actNormal);
            this.nomPoint = GdtFeature.Copy(nomPoint);
            this.nomNormal = GdtFeature.Copy(nomNormal);
        }

        public GeoPoint GetActPoint()
        {
            return GdtFeature.Copy(actPoint);
        }

        public void SetActPoint(GeoPoint point)
        {
            actPoint = GdtFeature.Copy(point);
        }

        public GeoUnitVector GetActNormal()
        {
            return GdtFeature.Copy(actNormal);
        }

        public void SetActNormal(GeoUnitVector normal)
        {
            actNormal = GdtFeature.Copy(normal);
        }

        public GeoPoint GetNomPoint()
        {
            return GdtFeature.Copy(nomPoint);
        }

        public void SetNomPoint(GeoPoint point)
        {
            nomPoint = GdtFeature.Copy(point);
        }

        public GeoUnitVector GetNomNormal()
        {
            return GdtFeature.Copy(nomNormal);
        }

        public void SetNomNormal(GeoUnitVector normal)
        {
            nomNormal = GdtFeature.Copy(normal);
        }

        internal GeoPoint ActPoint => actPoint;
        internal GeoUnitVector ActNormal => actNormal;
        internal GeoPoint NomPoint => nomPoint;
        internal GeoUnitVector NomNormal => nomNormal;

        internal CompPt Copy()
        {
            return new CompPt(actPoint, actNormal, nomPoint, nomNormal);
        }
    }

    /// <summary>An object with measured points (the surfaces and the curves measured on).</summary>
    public interface IMeasurePoints
    {
        CompPtCollection GetCompPts();

        void SetCompPts(CompPtCollection points);
    }
}
