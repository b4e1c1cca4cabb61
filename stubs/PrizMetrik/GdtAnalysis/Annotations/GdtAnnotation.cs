// Stand-in for the outside PrizMetrik library, written from its callers.
using System.Collections;

namespace PrizMetrik.GdtAnalysis
{
    /// <summary>Material condition modifier; the several spellings of a value are aliases.</summary>
    public enum GdtMCM
    {
        GdtNoMCM = 0,
        GdtMcmNone = GdtNoMCM,
        NONE = GdtNoMCM,
        None = GdtNoMCM,
        Nothing = GdtNoMCM,
        gdtMcmUnspecified = GdtNoMCM,
        GdtMMC = 1,
        MMC = GdtMMC,
        MaximumMaterialCondition = GdtMMC,
        gdtMMcm = GdtMMC,
        MAX = GdtMMC,
        GdtLMC = 2,
        LMC = GdtLMC,
        LeastMaterialCondition = GdtLMC,
        gdtLMcm = GdtLMC,
        MIN = GdtLMC,
        GdtRFS = 3,
        RFS = GdtRFS,
        gdtRfsMcm = GdtRFS
    }

    /// <summary>A tolerance or a datum applied to a feature of a part.</summary>
    public abstract class GdtAnnotation : GdtObject
    {
        private GdtFeature feature;

        /// <summary>The feature the annotation applies to (for a datum: the datum feature).</summary>
        public GdtFeature Feature
        {
            get { return feature; }
            set
            {
                Refer(feature, value);
                feature = value;
            }
        }

        /// <summary>The features that this annotation locates or orients its feature from (origin and datum features).</summary>
        public virtual GdtObjectCollection GetControllingFeatures()
        {
            return new GdtObjectCollection();
        }

        /// <summary>Sets a feature reference field and records the reference.</summary>
        internal void SetReference(ref GdtFeature field, GdtFeature value)
        {
            Refer(field, value);
            field = value;
        }
    }

    /// <summary>A feature made of other features (a pattern, a compound hole, a best fit).</summary>
    public interface IGdtSubFeatures
    {
        GdtAppliedFeatureCollection GetSubFeatures();

        void SetSubFeatures(GdtAppliedFeatureCollection subFeatures);
    }

    /// <summary>The error messages of the last failed analysis step (nothing here records any).</summary>
    public class ErrorMessageCollection : CollectionBase
    {
        public string this[int index]
        {
            get { return (string)List[index]; }
        }
    }
}
