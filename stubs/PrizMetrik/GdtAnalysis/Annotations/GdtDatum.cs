// Stand-in for the outside PrizMetrik library, written from its callers.
using System.Collections;

namespace PrizMetrik.GdtAnalysis
{
    /// <summary>A datum: its Feature is the datum feature; the tolerances that use it are its applied annotations.</summary>
    public class GdtDatum : GdtAnnotation
    {
    }

    /// <summary>A datum referenced in a feature control frame, with its material condition.</summary>
    public class GdtAppliedDatum
    {
        /// <summary>How the datum feature takes part in the datum reference frame.</summary>
        public enum GdtDatumUsage
        {
            /// <summary>The datum feature on its own.</summary>
            Normal = 0,
            /// <summary>The datum features of the tier form one set (e.g. coplanar faces, a pattern).</summary>
            SharedFirstFeatureSet = 1,
            /// <summary>A tangent line standing for the datum feature.</summary>
            TangentRestrictedFeatureWithoutBreak = 2
        }

        public GdtAppliedDatum(GdtDatum datum, GdtMCM modifier)
            : this(datum, modifier, GdtDatumUsage.Normal)
        {
        }

        public GdtAppliedDatum(GdtDatum datum, GdtMCM modifier, GdtDatumUsage usage)
        {
            SetDatumUsage(datum, modifier, usage);
        }

        public GdtDatum Datum { get; private set; }

        public GdtMCM Modifier { get; private set; }

        internal GdtDatumUsage Usage { get; private set; }

        public void SetDatum(GdtDatum datum, GdtMCM modifier)
        {
            Datum = datum;
            Modifier = modifier;
        }

        public void SetDatumUsage(GdtDatum datum, GdtMCM modifier, GdtDatumUsage usage)
        {
            SetDatum(datum, modifier);
            Usage = usage;
        }

        /// <summary>Whether the datum feature is referenced at a material condition, so that the frame may shift on it.</summary>
        internal bool AtMaterialCondition
        {
            get { return Modifier == GdtMCM.MMC || Modifier == GdtMCM.LMC; }
        }
    }

    public class GdtAppliedDatumCollection : CollectionBase
    {
        public GdtAppliedDatum this[int index]
        {
            get { return (GdtAppliedDatum)List[index]; }
        }

        public int Add(GdtAppliedDatum datum)
        {
            return List.Add(datum);
        }
    }

    /// <summary>
    /// The datum references of a frame that carry a material condition: the frame may shift on them by
    /// the departure of the datum feature from its material condition size.
    /// </summary>
    public class DatumZoneCollection : CollectionBase
    {
        internal void Add(GdtAppliedDatum datum)
        {
            List.Add(datum);
        }
    }
}
