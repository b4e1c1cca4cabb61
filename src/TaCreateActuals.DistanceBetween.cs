/*
 * Helpers for tolerance analysis that turn a distance-between annotation into nominal, upper and
 * lower values, and into a unit direction that points from its origin feature toward its measured
 * feature using actual data. A set of private helpers classifies a GD&T annotation by runtime type
 * checks for axis-shift use: whether it is one of the handled kinds, and its material modifier,
 * zone type, planar zone vector and tolerance.
 */
using System;
using PrizMetrik.Geometry;
using PrizMetrik.GdtAnalysis;
using PrizMetrik.GdtAnalysisSupport;

namespace SolidWorks.ToleranceAnalysisMinMax
{
    public partial class TaCreateActuals
    {
        /// <summary>
        /// Fills the three ref values and always returns true. A pattern annotation is evaluated on
        /// a clone whose Feature is swapped for the given member feat, so the limits belong to that
        /// member. The initial read of Nominal is overwritten in both branches.
        /// </summary>
        internal static bool DistanceBetween(GdtDistanceBetween distb, ref double nominal, 
            ref double upper, ref double lower, GdtFeature feat)
        {
            if (distb.Feature is GdtPattern)
            {
                GdtDistanceBetween patDisb = distb.Clone() as GdtDistanceBetween;
                patDisb.Feature = feat;
                upper = patDisb.GetUpperLimit();
                lower = patDisb.GetLowerLimit();
                nominal = patDisb.Nominal;
                // For basic-with-gross-plus dimensions the nominal is taken back from the upper
                // limit; for example, an upper limit of 10.3 with a plus tolerance of 0.3 gives a
                // nominal of 10.0.
                if (distb.Type == GdtDimensionTolerance.GdtDimensionType.GdtBasicWithGrossPlus)
                {
                    nominal = upper - patDisb.PlusTolerance;
                }
                else
                {
                    nominal = patDisb.ComputeNominal();
                }
                // Clears the clone's feature references before handing it to ReleaseGdtObject, so
                // the released clone no longer points at the pattern member or the origin.
                patDisb.Feature = null;
                patDisb.OriginFeature = null;
                GdtPart.ReleaseGdtObject(patDisb);
            }
            else
            {
                // Non-pattern annotations are read in place with the same nominal rule as the
                // pattern branch, so the original annotation is never modified.
                upper = distb.GetUpperLimit();
                lower = distb.GetLowerLimit();
                nominal = distb.Nominal;
                if (distb.Type == GdtDimensionTolerance.GdtDimensionType.GdtBasicWithGrossPlus)
                {
                    nominal = upper - distb.PlusTolerance;
                }
                else
                {
                    nominal = distb.ComputeNominal();
                }
            }
            return true;
        }

        /// <summary>
        /// Result points from the origin feature toward the measured feature; the feature's actual
        /// data gives its point, and the origin feature's actual data gives the origin point.
        /// </summary>
        internal static GeoUnitVector DistanceBetweenDirectionVector(GdtDistanceBetween distb)
        {
            GeoUnitVector dirVec = new GeoUnitVector();
            // Axial distances ignore the annotation's own direction and use the unit vector from
            // the origin point to the feature point; tmpdir is filled by each call but never read.
            if (distb.Dimension==GdtDistanceBetween.GdtDistanceDimension.GdtAxial)
            {
                GeoPoint point = new GeoPoint();
                GeoUnitVector tmpdir = new GeoUnitVector();
                distb.Feature.DistanceBetweenOriginData(
                    GdtActualNominal.GdtActualData, point, tmpdir);

                GeoPoint oriPoint = new GeoPoint();
                distb.OriginFeature.DistanceBetweenOriginData(
                   GdtActualNominal.GdtActualData, oriPoint, tmpdir);
                dirVec = new GeoUnitVector(oriPoint, point);
            }
            else if (distb.Dimension == GdtDistanceBetween.GdtDistanceDimension.GdtHorizontal)
            {
                dirVec = distb.GetDirectionVector();
                GeoPoint point = new GeoPoint();
                GeoPoint oriPoint = new GeoPoint();
                GeoUnitVector dir1 = new GeoUnitVector();
                GeoUnitVector dir2 = new GeoUnitVector();
                distb.Feature.DistanceBetweenOriginData(
                    GdtActualNominal.GdtActualData, point, dir1);
                GdtFeature.GdtDistanceBetweenOriginType otype = 
                    distb.OriginFeature.DistanceBetweenOriginData(
                   GdtActualNominal.GdtActualData, oriPoint, dir2);
                // With no valid direction on the annotation, the origin's direction is used when
                // the origin is cylindrical, otherwise the feature's direction.
                if (!dirVec.IsValid)
                {
                    if (otype == GdtFeature.GdtDistanceBetweenOriginType.GdtCylindrical)
                        dirVec = dir2;
                    else
                        dirVec = dir1;
                }
                // Reverses the vector when it points away from the feature; for example, an origin
                // at x=5 and a feature at x=2 give (-1,0,0), whose dot product with (1,0,0) is
                // negative, so the result becomes (-1,0,0).
                if (dirVec.Dot(new GeoUnitVector(oriPoint, point)) < 0)
                    dirVec.IJK(-dirVec.I, -dirVec.J, -dirVec.K);
            }
            else 
            {
                // Same resolution and orientation steps as the horizontal branch, applied to every
                // other dimension kind.
                dirVec = distb.GetDirectionVector();
                GeoPoint point = new GeoPoint();
                GeoPoint oriPoint = new GeoPoint();
                GeoUnitVector dir1 = new GeoUnitVector();
                GeoUnitVector dir2 = new GeoUnitVector();
                distb.Feature.DistanceBetweenOriginData(
                    GdtActualNominal.GdtActualData, point, dir1);
                GdtFeature.GdtDistanceBetweenOriginType otype = distb.OriginFeature.
                    DistanceBetweenOriginData(
                   GdtActualNominal.GdtActualData, oriPoint, dir2);
                if (!dirVec.IsValid)
                {
                    if (otype == GdtFeature.GdtDistanceBetweenOriginType.GdtCylindrical)
                        dirVec = dir2;
                    else
                        dirVec = dir1;
                }
                if (dirVec.Dot(new GeoUnitVector(oriPoint, point)) < 0)
                    dirVec.IJK(-dirVec.I, -dirVec.J, -dirVec.K);
            }
            return dirVec;
        }

        /// <summary>
        /// True only for position, symmetry, concentricity, total runout, profile and circular
        /// runout annotations; any other type, and null, give false.
        /// </summary>
        private bool AxisShiftPos(GdtAnnotation anno)
        {
            bool positionwithdatum = false;
            if (anno is GdtPosition || anno is GdtSymmetry ||
                anno is GdtConcentricity || anno is GdtTotalRunout || 
                anno is GdtProfile||anno is GdtCircularRunout)
            {
                positionwithdatum = true;
            }
            return positionwithdatum;
        }

        /// <summary>
        /// Only position, symmetry and concentricity carry a modifier here; total runout, profile,
        /// circular runout and any other type give GdtMcmNone.
        /// </summary>
        private GdtMCM AxisShiftModifier(GdtAnnotation anno)
        {
            GdtMCM modifier = GdtMCM.GdtMcmNone;
            if (anno is GdtPosition)
            {
                modifier = (anno as GdtPosition).Modifier;
            }
            else if (anno is GdtSymmetry)
            {
                modifier = (anno as GdtSymmetry).Modifier;
            }
            else if (anno is GdtConcentricity)
            {
                modifier = (anno as GdtConcentricity).Modifier;
            }
            else if (anno is GdtTotalRunout)
            {
                modifier = GdtMCM.GdtMcmNone;
            }

            return modifier;
        }

        /// <summary>
        /// Defaults to a diameter zone; symmetry is always planar, and only position reads its own
        /// zone type.
        /// </summary>
        private GdtPosition.GdtPositionZoneType AxisShiftZoneType(GdtAnnotation anno)
        {
            GdtPosition.GdtPositionZoneType zoneType = GdtPosition.GdtPositionZoneType.GdtPositionZoneDiameter;
            if (anno is GdtPosition)
            {
                zoneType = (anno as GdtPosition).ZoneType;
            }
            else if (anno is GdtSymmetry)
            {
                zoneType = GdtPosition.GdtPositionZoneType.GdtPositionZonePlanar;
            }
            else if (anno is GdtConcentricity)
            {
                zoneType = GdtPosition.GdtPositionZoneType.GdtPositionZoneDiameter;
            }
            else if (anno is GdtTotalRunout)
            {
                zoneType = GdtPosition.GdtPositionZoneType.GdtPositionZoneDiameter;
            }
            return zoneType;
        }

        /// <summary>
        /// Returns null for types other than position and symmetry, and for a symmetry that has
        /// neither a valid resolved vector nor a cylindrical feature.
        /// </summary>
        private GeoVector AxisShiftPlanarVector(GdtAnnotation anno)
        {
            GeoVector zoneVex = null;
            if (anno is GdtPosition)
            {
                zoneVex = (anno as GdtPosition).GetResolvedPlanarZoneVector();
            }
            else if (anno is GdtSymmetry)
            {
                GdtSymmetry sym = anno as GdtSymmetry;
                GeoUnitVector vec = sym.GetResolvedPlanarZoneVector();
                if (vec.IsValid)
                {
                    zoneVex = new GeoVector(vec.I, vec.J, vec.K);
                }
                else
                {
                    // The fallback reuses vec as the output for the feature's origin direction and
                    // keeps it only when the feature reports itself as cylindrical.
                    if (sym.Feature != null)
                    {
                        GeoPoint point = new GeoPoint();
                        if (sym.Feature.DistanceBetweenOriginData(GdtActualNominal.GdtActualData,
                            point, vec) == GdtFeature.GdtDistanceBetweenOriginType.GdtCylindrical)
                        {
                            zoneVex = new GeoVector(vec.I, vec.J, vec.K);
                        }
                    }
                }
            }
            return zoneVex;
        }

        /// <summary>
        /// Reads the tolerance of each kind AxisShiftPos accepts; any other type gives 0.
        /// </summary>
        private double AxisShiftTolerance(GdtAnnotation anno)
        {
            double tol = 0;
            if (anno is GdtPosition)
            {
                tol = (anno as GdtPosition).Tolerance;
            }
            else if (anno is GdtSymmetry)
            {
                tol = (anno as GdtSymmetry).Tolerance;
            }
            else if (anno is GdtConcentricity)
            {
                tol = (anno as GdtConcentricity).Tolerance;
            }
            else if (anno is GdtTotalRunout)
            {
                tol = (anno as GdtTotalRunout).Tolerance;
            }
            else if (anno is GdtCircularRunout)
            {
                tol = (anno as GdtCircularRunout).Tolerance;
            }
            else if (anno is GdtProfile)
            {
                tol = (anno as GdtProfile).Tolerance;
            }

            return tol;
        }
    }
}
