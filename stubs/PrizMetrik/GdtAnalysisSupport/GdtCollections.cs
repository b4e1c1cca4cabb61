// Stand-in for the outside PrizMetrik library, written from its callers.
using System.Collections;
using PrizMetrik.GdtAnalysis;
using PrizMetrik.GdtAnalysisSupport;

namespace PrizMetrik.GdtAnalysisSupport
{
    /// <summary>Typed list over CollectionBase: the members the collections' callers use.</summary>
    public abstract class GdtCollection<T> : CollectionBase where T : class
    {
        public T this[int index]
        {
            get { return (T)List[index]; }
            set { List[index] = value; }
        }

        public int Add(T value)
        {
            return List.Add(value);
        }

        public void Insert(int index, T value)
        {
            List.Insert(index, value);
        }

        public void Remove(T value)
        {
            List.Remove(value);
        }

        public bool Contains(T value)
        {
            return List.Contains(value);
        }

        public int IndexOf(T value)
        {
            return List.IndexOf(value);
        }
    }

    /// <summary>Features; the Features of a part also tell each feature which part holds it.</summary>
    public class GdtFeatureCollection : GdtCollection<GdtFeature>
    {
        internal GdtPart Owner { get; set; }

        /// <summary>The first feature of that name, or null.</summary>
        public GdtFeature this[string name]
        {
            get
            {
                foreach (GdtFeature f in List)
                {
                    if (f != null && f.Name == name)
                    {
                        return f;
                    }
                }
                return null;
            }
        }

        /// <summary>Puts this collection's features into <paramref name="target"/> from position <paramref name="index"/> on.</summary>
        public void CopyTo(GdtFeatureCollection target, int index)
        {
            while (target.Count > index)
            {
                target.RemoveAt(target.Count - 1);
            }
            foreach (GdtFeature f in List)
            {
                target.Add(f);
            }
        }

        protected override void OnInsertComplete(int index, object value)
        {
            GdtPart.Adopt(Owner, value as GdtObject);
        }

        protected override void OnSetComplete(int index, object oldValue, object newValue)
        {
            GdtPart.Disown(Owner, oldValue as GdtObject);
            GdtPart.Adopt(Owner, newValue as GdtObject);
        }

        protected override void OnRemoveComplete(int index, object value)
        {
            GdtPart.Disown(Owner, value as GdtObject);
        }

        protected override void OnClear()
        {
            foreach (object o in List)
            {
                GdtPart.Disown(Owner, o as GdtObject);
            }
        }
    }

    /// <summary>Chains of features.</summary>
    public class GdtFeatureCollectionCollection : GdtCollection<GdtFeatureCollection>
    {
    }

    /// <summary>What a single-part verification found for one feature: the tolerances that control each degree of freedom.</summary>
    public class GdtVerifiedFeature
    {
        public GdtVerifiedFeature(GdtFeature feature)
        {
            Feature = feature;
        }

        public GdtFeature Feature { get; set; }

        /// <summary>The frame of the feature's datum reference frame (z along the feature's direction).</summary>
        public PrizMetrik.Geometry.GeoTransform FeatureReferenceFrame { get; set; }

        public GdtAnnotationCollection XControls { get; } = new GdtAnnotationCollection();

        public GdtAnnotationCollection YControls { get; } = new GdtAnnotationCollection();

        public GdtAnnotationCollection ZControls { get; } = new GdtAnnotationCollection();

        public GdtAnnotationCollection RxControls { get; } = new GdtAnnotationCollection();

        public GdtAnnotationCollection RyControls { get; } = new GdtAnnotationCollection();

        public GdtAnnotationCollection RzControls { get; } = new GdtAnnotationCollection();

        public GdtAnnotationCollection SizeControls { get; } = new GdtAnnotationCollection();

        public GdtAnnotationCollection FormControls { get; } = new GdtAnnotationCollection();

        public bool XControlled
        {
            get { return XControls.Count > 0; }
        }

        public bool YControlled
        {
            get { return YControls.Count > 0; }
        }

        public bool ZControlled
        {
            get { return ZControls.Count > 0; }
        }

        public bool FormControlled
        {
            get { return FormControls.Count > 0; }
        }

        /// <summary>The x origin of the feature is fixed by a feature it is built from rather than by a tolerance.</summary>
        public bool XOriginConstraint { get; set; }

        public bool YOriginConstraint { get; set; }

        public bool ZOriginConstraint { get; set; }
    }
}

namespace PrizMetrik.GdtAnalysis
{
    public class GdtObjectCollection : GdtCollection<GdtObject>
    {
    }

    /// <summary>Annotations; the Annotations of a part also tell each annotation which part holds it.</summary>
    public class GdtAnnotationCollection : GdtCollection<GdtAnnotation>
    {
        internal GdtPart Owner { get; set; }

        protected override void OnInsertComplete(int index, object value)
        {
            GdtPart.Adopt(Owner, value as GdtObject);
        }

        protected override void OnSetComplete(int index, object oldValue, object newValue)
        {
            GdtPart.Disown(Owner, oldValue as GdtObject);
            GdtPart.Adopt(Owner, newValue as GdtObject);
        }

        protected override void OnRemoveComplete(int index, object value)
        {
            GdtPart.Disown(Owner, value as GdtObject);
        }

        protected override void OnClear()
        {
            foreach (object o in List)
            {
                GdtPart.Disown(Owner, o as GdtObject);
            }
        }
    }

    /// <summary>A feature as another feature (a pattern, a compound, a best fit) uses it: through its actual or its nominal geometry.</summary>
    public class GdtAppliedFeature
    {
        public GdtAppliedFeature()
        {
        }

        public GdtAppliedFeature(GdtFeature feature, GdtActualNominal actualNominal)
        {
            SetAppliedFeature(feature, actualNominal);
        }

        public GdtFeature Feature { get; private set; }

        public GdtActualNominal ActualNominal { get; private set; }

        public void SetAppliedFeature(GdtFeature feature, GdtActualNominal actualNominal)
        {
            Feature = feature;
            ActualNominal = actualNominal;
        }
    }

    public class GdtAppliedFeatureCollection : GdtCollection<GdtAppliedFeature>
    {
    }

    /// <summary>An object that another refers to.</summary>
    public class GdtPersistancePair
    {
        public GdtPersistancePair(GdtObject namedObject)
        {
            NamedObject = namedObject;
        }

        public GdtObject NamedObject { get; }
    }

    public class GdtPersistancePairCollection : GdtCollection<GdtPersistancePair>
    {
    }

    public class GdtVerifiedFeatureCollection : GdtCollection<GdtVerifiedFeature>
    {
        /// <summary>The entry of that feature, or null.</summary>
        public GdtVerifiedFeature this[GdtFeature feature]
        {
            get
            {
                foreach (GdtVerifiedFeature v in List)
                {
                    if (v != null && v.Feature == feature)
                    {
                        return v;
                    }
                }
                return null;
            }
        }
    }

    public class CompPtCollection : GdtCollection<CompPt>
    {
    }
}
