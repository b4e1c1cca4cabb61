/*
 * Picks, for a minimum or maximum analysis, which way along _floatDir the floating target features
 * should shift. Floating features from the primary, secondary and tertiary lists are gathered, the
 * position reports how far they can move each way along that axis, and each candidate shift is
 * tried in turn. Each trial moves the features, measures the in-process distance and moves them
 * back before the next one.
 */
using PrizMetrik.Geometry;
using PrizMetrik.GdtAnalysis;
using PrizMetrik.GdtAnalysisSupport;

namespace SolidWorks.ToleranceAnalysisMinMax
{
    /// <summary>
    /// Whole computation of min/max tolerance analysis
    /// </summary>
    public partial class TaComputation
    {
        #region private functions
        /// <summary>
        /// Find minimum or maximum float vector of target features
        /// </summary>
        /// <param name="type">Min or max</param>
        /// <param name="pos">position of target</param>
        /// <param name="acttrf">Actual transform of target</param>
        /// <param name="opposite">Move opposite if this is true</param>
        /// <param name="targefeats">Target features</param>
        /// <returns></returns>
        GeoVector FindFloatVector(TaComputeType type, GdtPosition pos, GeoTransform acttrf, bool opposite, TaAssemblyPartFeatures targefeats)
        {
            // Nominal analysis has no float, so a zero vector is returned and no feature is moved.
            if (type == TaComputeType.Nominal) return new GeoVector();

            // Only features flagged as floating go into the collection, taken in primary,
            // secondary, tertiary order.
            GdtFeatureCollection collection = new GdtFeatureCollection();
            for (int i = 0; i < targefeats.PrimaryFeatures.Count; i++)
            {
                if (targefeats.PrimaryFeatures[i].IsFloating)
                {
                    collection.Add(targefeats.PrimaryFeatures[i].Feature);
                }
            }
            for (int i = 0; i < targefeats.SecondaryFeatures.Count; i++)
            {
                if (targefeats.SecondaryFeatures[i].IsFloating)
                {
                    collection.Add(targefeats.SecondaryFeatures[i].Feature);
                }
            }
            for (int i = 0; i < targefeats.TertiaryFeatures.Count; i++)
            {
                if (targefeats.TertiaryFeatures[i].IsFloating)
                {
                    collection.Add(targefeats.TertiaryFeatures[i].Feature);
                }
            }

            // The limits are computed against a clone, not against acttrf itself.
            var localact = acttrf.Clone() as GeoTransform;
            // zaxis is the reachable shift along _floatDir; reverse is the shift along the same
            // axis with every component negated.
            var zaxis = pos.DOFLimits(_floatDir, null, null, localact);
            var reverse = pos.DOFLimits(new GeoUnitVector(-_floatDir.I, -_floatDir.J, -_floatDir.K), null, null, localact);

            //+ direction
            GeoTransform trf = new GeoTransform(1, 0, 0, 0, 1, 0, 0, 0, 1, zaxis.I, zaxis.J, zaxis.K);
            // A translation-only transform inverts to the negated offset, so applying rever puts
            // each feature back where it was. Without it the minus trial would start from the
            // shifted position.
            GeoTransform rever= trf.Invert();
            for (int i = 0; i < collection.Count; i++)
            {
                MoveActFeat(collection[i],trf, false, false);
            }
            var dist1 = ComputeInprocessDistance(type, null, null, null, Measurement.Direction);
            for (int i = 0; i < collection.Count; i++)
            {
                MoveActFeat(collection[i], rever, false, false);
            }

            //- direction
            trf = new GeoTransform(1, 0, 0, 0, 1, 0, 0, 0, 1, reverse.I, reverse.J, reverse.K);
            rever = trf.Invert();
            for (int i = 0; i < collection.Count; i++)
            {
                MoveActFeat(collection[i], trf, false, false);
            }
            var dist2= ComputeInprocessDistance(type, null, null, null, Measurement.Direction);
            for (int i = 0; i < collection.Count; i++)
            {
                MoveActFeat(collection[i], rever, false, false);
            }

            // On equal distances zaxis wins. For example, with dist1 = 2.0 and dist2 = 3.5,
            // Minimum returns zaxis and Maximum returns reverse.
            if ((dist1 <= dist2 && type == TaComputeType.Minimum) || 
                (dist1 >= dist2 && type == TaComputeType.Maximum))
            {
                return zaxis;
            }
            else
            {
                return reverse;
            }
        }
        #endregion
    }
}
