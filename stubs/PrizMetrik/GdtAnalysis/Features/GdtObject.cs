// Stand-in for the outside PrizMetrik library, written from its callers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrizMetrik.GdtAnalysis
{
    /// <summary>Whether a call works on the actual (as made) or on the nominal (as designed) geometry.</summary>
    public enum GdtActualNominal
    {
        Actual = 0,
        Nominal = 1,
        ACTUAL = Actual,
        GdtActual = Actual,
        GdtActualData = Actual,
        NOMINAL = Nominal,
        GdtNominal = Nominal,
        nominalAsDesigned = Nominal,
    }

    /// <summary>
    /// Common base of features and annotations: a name, a suppression flag, a user tag, the part that
    /// holds the object, and the back references of the objects that refer to this one.
    /// </summary>
    public abstract class GdtObject : ICloneable
    {
        private GdtObject owner;
        private List<GdtObject> referrers;
        private List<GdtObject> targets;
        private GdtPart part;

        public string Name { get; set; } = "";

        public bool IsSuppressed { get; set; }

        public object Tag { get; set; }

        /// <summary>The part whose Features or Annotations hold this object, if any.</summary>
        internal GdtPart Part
        {
            get { return Own().part; }
            set { Own().part = value; }
        }

        /// <summary>A shallow copy that is in no part and that no object refers to yet.</summary>
        public virtual object Clone()
        {
            GdtObject copy = (GdtObject)MemberwiseClone();
            foreach (GdtObject target in Own().targets)
            {
                copy.Refer(null, target);
            }
            return copy;
        }

        /// <summary>
        /// The object itself, its reference lists and part its own: a memberwise copy (however made) starts
        /// in no part with no references recorded.
        /// </summary>
        private GdtObject Own()
        {
            if (owner != this)
            {
                owner = this;
                referrers = new List<GdtObject>();
                targets = new List<GdtObject>();
                part = null;
            }
            return this;
        }

        /// <summary>
        /// The objects that refer to this one: the features built from it and the annotations on it or using
        /// it (those of its part, and any other that recorded the reference).
        /// </summary>
        public GdtObjectCollection GetGdtObjectReferences()
        {
            GdtObjectCollection result = new GdtObjectCollection();
            List<GdtObject> candidates = new List<GdtObject>();
            if (Part != null)
            {
                foreach (GdtFeature f in Part.Features)
                {
                    candidates.Add(f);
                }
                foreach (GdtAnnotation a in Part.Annotations)
                {
                    candidates.Add(a);
                }
            }
            candidates.AddRange(Own().referrers);
            foreach (GdtObject o in candidates)
            {
                if (o != null && o != this && !result.Contains(o) && GdtMember.References(o).Contains(this))
                {
                    result.Add(o);
                }
            }
            return result;
        }

        /// <summary>The annotations that refer to this object (on a feature or using it as origin or datum feature; using a datum).</summary>
        public GdtObjectCollection GetAppliedAnnotations()
        {
            GdtObjectCollection result = new GdtObjectCollection();
            foreach (GdtObject o in GetGdtObjectReferences())
            {
                if (o is GdtAnnotation)
                {
                    result.Add(o);
                }
            }
            return result;
        }

        /// <summary>Drops every reference this object keeps to other objects.</summary>
        public virtual void ReleaseFeatureReferences()
        {
            Unrefer();
        }

        /// <summary>Stops counting as a referrer of the objects this one refers to (its fields stay as they are).</summary>
        internal void Unrefer()
        {
            foreach (GdtObject target in Own().targets.ToArray())
            {
                Refer(target, null);
            }
        }

        /// <summary>
        /// Records that this object now refers to <paramref name="now"/> instead of <paramref name="old"/>
        /// (either may be null), so that the referred object can list its referrers.
        /// </summary>
        protected internal void Refer(GdtObject old, GdtObject now)
        {
            if (old != null && Own().targets.Remove(old))
            {
                old.Own().referrers.Remove(this);
            }
            if (now != null)
            {
                Own().targets.Add(now);
                now.Own().referrers.Add(this);
            }
        }

        internal void Release()
        {
            ReleaseFeatureReferences();
            foreach (GdtObject r in Own().referrers.ToArray())
            {
                r.Own().targets.Remove(this);
            }
            referrers.Clear();
        }
    }
}
