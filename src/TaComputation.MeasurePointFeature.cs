/*
 * Maps a point on a toleranced feature from nominal to actual geometry for a minimum or maximum
 * computation, and accumulates how the feature's size moves that point. When a nominal point is
 * given, most shape cases express it as an axial or in-plane offset plus a fraction of the radius
 * or half width, then rebuild it on the actual geometry. When no nominal point is given but a
 * feature-of-size usage is, the incoming actual point is pushed to one side of the feature
 * instead. In both paths an optional TaAssemblyFeature collects evaluated size, shifts, movement
 * and chain counts, and may register its dimension through TaCreateActuals.AddContributing. A
 * compound hole recurses with its smallest cylinder.
 */
using System;

using PrizMetrik.Geometry;
using PrizMetrik.GdtAnalysis;
using GdtDistanceFeatureOfSizeUsage = PrizMetrik.GdtAnalysis.GdtDistanceBetween.GdtDistanceFeatureOfSizeUsage;

namespace SolidWorks.ToleranceAnalysisMinMax
{
    public partial class TaComputation
    {
        /// <summary>
        /// Returns true whenever theNomPoint is non-null or usage is not None, whatever the feature
        /// branch then does; false means neither path ran and nothing was written. Callers must
        /// pass a non-null theActPoint for every branch that calls XYZ on it, and in the usage path
        /// its incoming value is the starting point that gets shifted. theActPointMinimum,
        /// theActPointMaximum, moveDistMin and moveDistMax are written only where size change or
        /// motion is allowed, so elsewhere they keep the caller's values.
        /// </summary>
        bool MeasurePointFeature(TaComputeType type, bool isFrom, GdtDistanceFeatureOfSizeUsage usage, GeoPoint thisPointNominal, GeoPoint otherPoint, GeoPoint otherPointNominal, GeoVector measDir, GdtFeature feature, GeoPoint theNomPoint, TaAssemblyFeature assyfeat, bool motionallowed, ref GeoPoint theActPoint, ref GeoPoint theActPointMinimum, ref GeoPoint theActPointMaximum, ref double moveDistMin, ref double moveDistMax)
        {
            // Stays false only when theNomPoint is null and usage is None; both other paths set it
            // to true before looking at the feature, so a feature type with no matching branch
            // still yields true.
            bool highPointOk = false;

            // Nominal-point path: a known point on the nominal feature is located relative to the
            // nominal geometry and the same relative position is rebuilt on the actual geometry,
            // so the point follows the feature's actual size, position and orientation.
            if (theNomPoint != null)
            {
                highPointOk = true;

                // A null feature leaves every output untouched, yet the method still returns true
                // because highPointOk was set just above.
                if (feature != null)
                {
                    // The type tests run in order and only the first match is used, so a feature
                    // type that derives from one of the earlier types is handled by that earlier
                    // branch.
                    if (feature is GdtSimpleCircle)
                    {
                        GdtSimpleCircle simpCircle = feature as GdtSimpleCircle;
                        GeoCircle nomCirc = simpCircle.GetNomCircle();
                        // The nominal size is kept as a diameter because the assembly feature's
                        // MinimumSize and MaximumSize limits are diameters; every formula below
                        // halves them to radii.
                        double selectedNomSize = nomCirc.R * 2;

                        GeoPoint nomPoint = new GeoPoint(nomCirc.X, nomCirc.Y, nomCirc.Z);
                        GeoVector axis = new GeoVector(nomCirc.I, nomCirc.J, nomCirc.K);
                        GeoPlane nomPlane = new GeoPlane();
                        nomPlane.XYZIJK(nomCirc.X, nomCirc.Y, nomCirc.Z, nomCirc.I, nomCirc.J, nomCirc.K);
                        // The foot point is theNomPoint dropped onto the plane through the nominal
                        // centre normal to the axis, which splits the point into an axial part and
                        // a radial part.
                        GeoPoint footPoint = GeoPoint.Project(theNomPoint, nomPlane);
                        GeoVector nomVec = new GeoVector(nomPoint, footPoint);
                        // Axial offset of theNomPoint from that plane: the plane distance is used
                        // as is when the point lies on the side the axis points to and negated
                        // otherwise; a dot product of exactly 0 takes the negated branch.
                        double distSign = axis.Dot(new GeoVector(nomPoint, theNomPoint)) > 0.0 ? nomPlane.Distance(theNomPoint) : -nomPlane.Distance(theNomPoint);
                        // Radial distance from the nominal centre as a fraction of the nominal
                        // radius: a foot point 4 from the centre of a circle with R 5 gives 0.8. A
                        // zero nominal radius gives Infinity or NaN under double division rather
                        // than an exception.
                        double unitRest = Math.Sqrt(nomVec.I * nomVec.I + nomVec.J * nomVec.J + nomVec.K * nomVec.K) / nomCirc.R;

                        // From here nomCirc holds the actual circle, while selectedNomSize,
                        // unitRest and distSign keep the nominal values captured above, so this
                        // reassignment must stay after all of them.
                        nomCirc = simpCircle.GetActCircle();

                        // Rescales the radial fraction to the actual radius: 0.8 on an actual R of
                        // 5.1 gives 4.08.
                        double actRest = unitRest * nomCirc.R;

                        GeoPoint actPoint = new GeoPoint(nomCirc.X, nomCirc.Y, nomCirc.Z);
                        GeoUnitVector actAxis = new GeoUnitVector(nomCirc.I, nomCirc.J, nomCirc.K);
                        GeoUnitVector restDirection = new GeoUnitVector(nomVec.I, nomVec.J, nomVec.K);
                        // By the identity a×(r×a) = r(a·a) − a(a·r), this removes from the nominal
                        // radial direction its component along the actual axis, so a tilted actual
                        // circle still gets a radial direction lying in its own plane.
                        restDirection = actAxis.Cross(restDirection.Cross(actAxis));

                        // The actual point is the actual centre, plus the unscaled axial offset
                        // along the actual axis, plus the rescaled radial distance; only the
                        // radial part follows the size change.
                        theActPoint.XYZ(actPoint.X + actAxis.I * distSign + restDirection.I * actRest, actPoint.Y + actAxis.J * distSign + restDirection.J * actRest, actPoint.Z + actAxis.K * distSign + restDirection.K * actRest);

                        // Without an assembly feature only theActPoint is produced; the size
                        // bookkeeping and the minimum and maximum points below all depend on
                        // assyfeat.
                        if (assyfeat != null)
                        {
                            // EvaluatedSize is stored as a diameter so it can be compared directly
                            // with the MinimumSize and MaximumSize limits.
                            double actSize = nomCirc.R * 2;
                            assyfeat.EvaluatedSize = actSize;

                            // The non-short-circuit | evaluates both operands; with no side
                            // effects it acts as a logical OR, so motionallowed alone is enough to
                            // enter this branch even when the feature's size cannot change.
                            if (assyfeat.CanChangeSize | motionallowed)
                            {
                                // Half the offset of the tolerance midpoint from the nominal
                                // diameter, i.e. a radius offset: limits 10.1 and 10.3 on a
                                // nominal 10 give (10.2 − 10) / 2 = 0.1.
                                double nomSizeShiftedHalf = ((assyfeat.MaximumSize + assyfeat.MinimumSize) / 2 - selectedNomSize) / 2;
                                // NominalShift is accumulated, not assigned, so repeated calls
                                // with the same assembly feature keep adding to it.
                                assyfeat.NominalShift += nomSizeShiftedHalf;

                                // A new GeoPoint replaces whatever the caller passed by ref, so
                                // the caller's earlier object is not modified.
                                theActPointMinimum = new GeoPoint();
                                // The minimum-size point keeps the same centre, axis offset and
                                // direction but places the radial distance on the minimum radius:
                                // unitRest 0.8 with MinimumSize 10.1 gives 4.04.
                                actRest = unitRest * assyfeat.MinimumSize / 2;
                                theActPointMinimum.XYZ(actPoint.X + actAxis.I * distSign + restDirection.I * actRest, actPoint.Y + actAxis.J * distSign + restDirection.J * actRest, actPoint.Z + actAxis.K * distSign + restDirection.K * actRest);
                                // distToEdge plus nomSizeShiftedHalf reduces to (MinimumSize −
                                // nominal) / 2: with limits 10.1 and 10.3 and nominal 10 this is
                                // −0.05 + 0.1 = 0.05, the minimum radius 5.05 minus the nominal
                                // radius 5.
                                double distToEdge = (assyfeat.MinimumSize / 2) - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4;
                                // moveDistMin reads MovementDistance before the update further
                                // down, so it is relative to what earlier calls accumulated, not
                                // to this call's own increment.
                                moveDistMin = assyfeat.MovementDistance + (distToEdge + nomSizeShiftedHalf);
                                theActPointMaximum = new GeoPoint();
                                actRest = unitRest * assyfeat.MaximumSize / 2;
                                theActPointMaximum.XYZ(actPoint.X + actAxis.I * distSign + restDirection.I * actRest, actPoint.Y + actAxis.J * distSign + restDirection.J * actRest, actPoint.Z + actAxis.K * distSign + restDirection.K * actRest);
                                // The same reduction for the maximum: 0.05 + 0.1 = 0.15, the
                                // maximum radius 5.15 minus the nominal radius 5.
                                distToEdge = (assyfeat.MaximumSize / 2) - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4;
                                moveDistMax = assyfeat.MovementDistance + (distToEdge + nomSizeShiftedHalf);
                                // The increment reduces to actual radius minus nominal radius: an
                                // actual R of 5.12 with limits 10.1 and 10.3 and nominal 10 gives
                                // 5.12 − 5.1 + 0.1 = 0.12.
                                distToEdge = (nomCirc.R - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4);
                                // This update has to come after moveDistMin and moveDistMax;
                                // moving it earlier would fold this call's increment into both of
                                // them.
                                assyfeat.MovementDistance += (distToEdge + nomSizeShiftedHalf);
                                // ChainReferences counts each pass through this assembly feature,
                                // and the circle's size dimension is registered as contributing
                                // only in this motion branch.
                                ++assyfeat.ChainReferences;
                                TaCreateActuals.AddContributing(assyfeat.SizeDimension, assyfeat);
                            }
                            else if (!assyfeat.CanChangeSize)
                            {
                                // Reached only when CanChangeSize and motionallowed are both
                                // false. The same shift and movement increment are applied, but no
                                // minimum or maximum point is built, moveDistMin and moveDistMax
                                // are untouched and no dimension is registered.
                                double nomSizeShiftedHalf = ((assyfeat.MaximumSize + assyfeat.MinimumSize) / 2 - selectedNomSize) / 2;
                                assyfeat.NominalShift += nomSizeShiftedHalf;

                                // As in the motion branch, distToEdge plus the shift reduces to
                                // actual radius minus nominal radius.
                                double distToEdge = nomCirc.R - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4;
                                assyfeat.MovementDistance += (distToEdge + nomSizeShiftedHalf);
                                ++assyfeat.ChainReferences;
                            }
                        }
                    }
                    else if (feature is GdtSimpleClosedSlot)
                    {
                        GdtSimpleClosedSlot simpClosedSlot = feature as GdtSimpleClosedSlot;
                        GeoClosedSlot nomSlot = simpClosedSlot.GetNomClosedSlot();
                        // The nominal width drives the shift formulas; the length enters only
                        // through point placement and the MinimumSizeLength and MaximumSizeLength
                        // limits.
                        double selectedNomSize = nomSlot.Width;

                        GeoPoint nomPoint = new GeoPoint(nomSlot.X, nomSlot.Y, nomSlot.Z);
                        GeoVector widthFromPtToPt = new GeoVector(nomPoint, theNomPoint);
                        GeoVector slotAxis = new GeoVector(nomSlot.I, nomSlot.J, nomSlot.K);
                        GeoVector longitudeSlotAxis = new GeoVector(nomSlot.LongitudeI, nomSlot.LongitudeJ, nomSlot.LongitudeK);
                        // The width direction is the slot axis crossed with the length axis, so it
                        // runs across the slot in the slot's plane; its sign follows the operand
                        // order.
                        GeoVector widthSlotAxis = slotAxis.Cross(longitudeSlotAxis);
                        // wideDir and longDir keep the side of the nominal centre on which
                        // theNomPoint lies along each direction; a dot product of exactly 0 counts
                        // as the negative side.
                        bool wideDir = widthFromPtToPt.Dot(widthSlotAxis) > 0.0;
                        bool longDir = widthFromPtToPt.Dot(longitudeSlotAxis) > 0.0;
                        GeoPlane widthPlane = new GeoPlane();
                        GeoPlane longitudePlane = new GeoPlane();
                        widthPlane.XYZIJK(nomSlot.X, nomSlot.Y, nomSlot.Z, widthSlotAxis.I, widthSlotAxis.J, widthSlotAxis.K);
                        longitudePlane.XYZIJK(nomSlot.X, nomSlot.Y, nomSlot.Z, nomSlot.LongitudeI, nomSlot.LongitudeJ, nomSlot.LongitudeK);
                        GeoPoint widthFootPoint = GeoPoint.Project(theNomPoint, widthPlane);
                        GeoPoint longitudeFootPoint = GeoPoint.Project(theNomPoint, longitudePlane);
                        GeoVector widthNomVec = new GeoVector(nomPoint, widthFootPoint);
                        GeoVector longitudeNomVec = new GeoVector(nomPoint, longitudeFootPoint);
                        // The plane distances give theNomPoint's offset across the width and along
                        // the length; the side is restored later from wideDir and longDir after
                        // scaling.
                        double widthDistSign = widthPlane.Distance(theNomPoint);
                        double longitudeDistSign = longitudePlane.Distance(theNomPoint);
                        // Each offset becomes a fraction of the half size: 2 from the centre on a
                        // width of 8 gives 0.5, and 3 along a length of 20 gives 0.3.
                        double widthUnitRest = widthDistSign / (nomSlot.Width / 2);
                        double longitudeUnitRest = longitudeDistSign / (nomSlot.Length / 2);

                        // nomSlot now holds the actual slot; the fractions and side flags above
                        // keep their nominal values.
                        nomSlot = simpClosedSlot.GetActClosedSlot();
                        // The fractions are reapplied to the actual half sizes: 0.5 on an actual
                        // width of 8.2 gives 2.05, and 0.3 on an actual length of 20.4 gives 3.06.
                        double widthActRest = widthUnitRest * (nomSlot.Width / 2);
                        double longitudeActRest = longitudeUnitRest * (nomSlot.Length / 2);
                        // The side is reapplied only after scaling, so points on either side of
                        // the centre scale symmetrically.
                        widthActRest = wideDir ? widthActRest : -widthActRest;
                        longitudeActRest = longDir ? longitudeActRest : -longitudeActRest;
                        GeoLine actInternalAxis = new GeoLine();
                        actInternalAxis.XYZIJK(nomSlot.X, nomSlot.Y, nomSlot.Z, nomSlot.I, nomSlot.J, nomSlot.K);
                        GeoPoint actPoint = GeoPoint.Project(new GeoPoint(nomSlot.X, nomSlot.Y, nomSlot.Z), actInternalAxis);
                        GeoUnitVector actAxis = new GeoUnitVector(nomSlot.I, nomSlot.J, nomSlot.K);
                        GeoUnitVector actLongitudeAxis = new GeoUnitVector(nomSlot.LongitudeI, nomSlot.LongitudeJ, nomSlot.LongitudeK);
                        // The actual width direction is rebuilt from the actual slot axis and
                        // actual length axis, so the point follows the actual slot's orientation.
                        GeoUnitVector actWidthAxis = actAxis.Cross(actLongitudeAxis);

                        // The point lies in the plane through the actual centre spanned by the
                        // actual width and length directions; any offset of theNomPoint along the
                        // slot axis itself is not carried over.
                        theActPoint.XYZ(actPoint.X + actWidthAxis.I * widthActRest + actLongitudeAxis.I * longitudeActRest, actPoint.Y + actWidthAxis.J * widthActRest + actLongitudeAxis.J * longitudeActRest, actPoint.Z + actWidthAxis.K * widthActRest + actLongitudeAxis.K * longitudeActRest);

                        if (assyfeat != null)
                        {
                            double actSize = nomSlot.Width;
                            double actSizeLength = nomSlot.Length;
                            // Both the width and the length are stored, since both dimensions
                            // scale the point.
                            assyfeat.EvaluatedSize = actSize;
                            assyfeat.EvaluatedSizeLength = actSizeLength;

                            if (assyfeat.CanChangeSize | motionallowed)
                            {
                                double nomSizeShiftedHalf = ((assyfeat.MaximumSize + assyfeat.MinimumSize) / 2 - selectedNomSize) / 2;
                                assyfeat.NominalShift += nomSizeShiftedHalf;

                                theActPointMinimum = new GeoPoint();
                                // The minimum point uses MinimumSize for the width and
                                // MinimumSizeLength for the length, so both dimensions move to
                                // their lower limits together; the maximum point does the same
                                // with the upper limits.
                                widthActRest = widthUnitRest * assyfeat.MinimumSize / 2;
                                longitudeActRest = longitudeUnitRest * assyfeat.MinimumSizeLength / 2;
                                widthActRest = wideDir ? widthActRest : -widthActRest;
                                longitudeActRest = longDir ? longitudeActRest : -longitudeActRest;
                                theActPointMinimum.XYZ(actPoint.X + actWidthAxis.I * widthActRest + actLongitudeAxis.I * longitudeActRest, actPoint.Y + actWidthAxis.J * widthActRest + actLongitudeAxis.J * longitudeActRest, actPoint.Z + actWidthAxis.K * widthActRest + actLongitudeAxis.K * longitudeActRest);
                                // distToEdge and the shift use only the width limits; the length
                                // limits move the minimum and maximum points but not moveDistMin
                                // or moveDistMax.
                                double distToEdge = (assyfeat.MinimumSize / 2) - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4;
                                moveDistMin = assyfeat.MovementDistance + (distToEdge + nomSizeShiftedHalf);
                                theActPointMaximum = new GeoPoint();
                                widthActRest = widthUnitRest * assyfeat.MaximumSize / 2;
                                longitudeActRest = longitudeUnitRest * assyfeat.MaximumSizeLength / 2;
                                widthActRest = wideDir ? widthActRest : -widthActRest;
                                longitudeActRest = longDir ? longitudeActRest : -longitudeActRest;
                                theActPointMaximum.XYZ(actPoint.X + actWidthAxis.I * widthActRest + actLongitudeAxis.I * longitudeActRest, actPoint.Y + actWidthAxis.J * widthActRest + actLongitudeAxis.J * longitudeActRest, actPoint.Z + actWidthAxis.K * widthActRest + actLongitudeAxis.K * longitudeActRest);
                                distToEdge = (assyfeat.MaximumSize / 2) - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4;
                                moveDistMax = assyfeat.MovementDistance + (distToEdge + nomSizeShiftedHalf);
                                // The increment reduces to actual half width minus nominal half
                                // width, again applied after moveDistMin and moveDistMax are
                                // taken.
                                distToEdge = (nomSlot.Width / 2 - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4);
                                assyfeat.MovementDistance += (distToEdge + nomSizeShiftedHalf);
                                ++assyfeat.ChainReferences;
                                // Both the width and the length dimensions are registered,
                                // matching the two limits used for the minimum and maximum points.
                                TaCreateActuals.AddContributing(assyfeat.SizeDimension, assyfeat);
                                TaCreateActuals.AddContributing(assyfeat.SizeDimensionLength, assyfeat);
                            }
                            else if (!assyfeat.CanChangeSize)
                            {
                                double nomSizeShiftedHalf = ((assyfeat.MaximumSize + assyfeat.MinimumSize) / 2 - selectedNomSize) / 2;
                                assyfeat.NominalShift += nomSizeShiftedHalf;

                                // For a fixed size the increment is actual half width minus
                                // nominal half width, with no length term.
                                double distToEdge = nomSlot.Width / 2 - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4;
                                assyfeat.MovementDistance += (distToEdge + nomSizeShiftedHalf);
                                ++assyfeat.ChainReferences;
                            }
                        }
                    }
                    else if (feature is GdtSimpleCone)
                    {
                        GdtSimpleCone simpCone = feature as GdtSimpleCone;
                        GeoCone nomCone = simpCone.GetNomCone();
                        // For a cone the size is the full angle; Math.Tan takes radians, so
                        // FullAngle and the assembly feature's MinimumSize and MaximumSize are
                        // used as radians in this branch.
                        double selectedNomSize = nomCone.FullAngle;

                        GeoPoint nomPoint = new GeoPoint(nomCone.X, nomCone.Y, nomCone.Z);
                        GeoVector axis = new GeoVector(nomCone.I, nomCone.J, nomCone.K);
                        GeoPlane nomPlane = new GeoPlane();
                        nomPlane.XYZIJK(nomCone.X, nomCone.Y, nomCone.Z, nomCone.I, nomCone.J, nomCone.K);
                        GeoPoint footPoint = GeoPoint.Project(theNomPoint, nomPlane);
                        GeoVector nomVec = new GeoVector(nomPoint, footPoint);
                        // Axial offset from the plane through the cone's reference point normal to
                        // its axis, signed by which side of that plane the point lies on, as for
                        // the circle.
                        double distSign = axis.Dot(new GeoVector(nomPoint, theNomPoint)) > 0.0 ? nomPlane.Distance(theNomPoint) : -nomPlane.Distance(theNomPoint);

                        // cutSize is the radial distance that the nominal half angle opens over
                        // the axial offset: a full angle of π/2 gives tan(π/4) = 1, so an offset
                        // of 3 gives 3. When distSign is 0, cutSize is 0 and the next division
                        // yields Infinity or NaN.
                        double cutSize = distSign * Math.Tan(selectedNomSize / 2);
                        // A foot-point distance of 2.4 against cutSize 3 gives unitRest 0.8. A
                        // negative distSign makes cutSize and unitRest negative, and the later
                        // multiplication by distSign cancels that sign again.
                        double unitRest = Math.Sqrt(nomVec.I * nomVec.I + nomVec.J * nomVec.J + nomVec.K * nomVec.K) / cutSize;

                        nomCone = simpCone.GetActCone();
                        // Reapplies the fraction with the actual half angle at the same axial
                        // offset: with an actual full angle whose half-angle tangent is 1.04, 0.8
                        // × 3 × 1.04 gives 2.496. The axial offset itself is not rescaled.
                        double actSize = unitRest * distSign * Math.Tan(nomCone.FullAngle / 2);

                        GeoPoint actPoint = new GeoPoint(nomCone.X, nomCone.Y, nomCone.Z);
                        GeoUnitVector actAxis = new GeoUnitVector(nomCone.I, nomCone.J, nomCone.K);
                        GeoUnitVector restDirection = new GeoUnitVector(nomVec.I, nomVec.J, nomVec.K);
                        // Removes the actual-axis component from the nominal radial direction, as
                        // in the circle case.
                        restDirection = actAxis.Cross(restDirection.Cross(actAxis));

                        theActPoint.XYZ(actPoint.X + actAxis.I * distSign + restDirection.I * actSize, actPoint.Y + actAxis.J * distSign + restDirection.J * actSize, actPoint.Z + actAxis.K * distSign + restDirection.K * actSize);

                        if (assyfeat != null)
                        {
                            double actFullAngle = nomCone.FullAngle;
                            // EvaluatedSize holds the actual full angle here, not a length, so
                            // readers of this assembly feature get an angle for cones.
                            assyfeat.EvaluatedSize = actFullAngle;

                            if (assyfeat.CanChangeSize | motionallowed)
                            {
                                // The shift is the radial distance that half the angle offset
                                // opens at distSign; a tolerance midpoint equal to the nominal
                                // angle gives distSign × tan(0) = 0. Unlike the circle case it
                                // grows with the axial offset.
                                double nomSizeShiftedHalf = distSign * Math.Tan(((assyfeat.MaximumSize + assyfeat.MinimumSize) / 2 - selectedNomSize) / 2);
                                assyfeat.NominalShift += nomSizeShiftedHalf;

                                theActPointMinimum = new GeoPoint();
                                // nomSizeShiftedHalf2 is the radial distance at the minimum half
                                // angle; scaling it by unitRest puts the minimum point at the same
                                // fraction of that radius.
                                double nomSizeShiftedHalf2 = distSign * Math.Tan(assyfeat.MinimumSize / 2);
                                actSize = unitRest * nomSizeShiftedHalf2;
                                theActPointMinimum.XYZ(actPoint.X + actAxis.I * distSign + restDirection.I * actSize, actPoint.Y + actAxis.J * distSign + restDirection.J * actSize, actPoint.Z + actAxis.K * distSign + restDirection.K * actSize);
                                // Compares the minimum half-angle radius with the radius at the
                                // midpoint half angle (MaximumSize + MinimumSize) / 4, both taken
                                // at the same axial offset.
                                double distToEdge = nomSizeShiftedHalf2 - distSign * Math.Tan((assyfeat.MaximumSize + assyfeat.MinimumSize) / 4);
                                moveDistMin = assyfeat.MovementDistance + (distToEdge + nomSizeShiftedHalf);
                                theActPointMaximum = new GeoPoint();
                                // The maximum point's distance is computed directly;
                                // nomSizeShiftedHalf2 is refreshed to the same tangent term on the
                                // following line for the edge distance.
                                actSize = unitRest * distSign * Math.Tan(assyfeat.MaximumSize / 2);
                                theActPointMaximum.XYZ(actPoint.X + actAxis.I * distSign + restDirection.I * actSize, actPoint.Y + actAxis.J * distSign + restDirection.J * actSize, actPoint.Z + actAxis.K * distSign + restDirection.K * actSize);
                                nomSizeShiftedHalf2 = distSign * Math.Tan(assyfeat.MaximumSize / 2);
                                distToEdge = nomSizeShiftedHalf2 - distSign * Math.Tan((assyfeat.MaximumSize + assyfeat.MinimumSize) / 4);
                                moveDistMax = assyfeat.MovementDistance + (distToEdge + nomSizeShiftedHalf);
                                // The running movement adds the radius at the actual angle minus
                                // the radius at the midpoint angle, plus the shift, all at offset
                                // distSign; this comes after moveDistMin and moveDistMax read the
                                // old value.
                                nomSizeShiftedHalf2 = distSign * Math.Tan(nomCone.FullAngle / 2);
                                distToEdge = nomSizeShiftedHalf2 - distSign * Math.Tan((assyfeat.MaximumSize + assyfeat.MinimumSize) / 4);
                                assyfeat.MovementDistance += (distToEdge + nomSizeShiftedHalf);
                                ++assyfeat.ChainReferences;
                                TaCreateActuals.AddContributing(assyfeat.SizeDimension, assyfeat);
                            }
                            else if (!assyfeat.CanChangeSize)
                            {
                                double nomSizeShiftedHalf = distSign * Math.Tan(((assyfeat.MaximumSize + assyfeat.MinimumSize) / 2 - selectedNomSize) / 2);
                                assyfeat.NominalShift += nomSizeShiftedHalf;

                                // For a fixed size the same actual-angle increment is applied
                                // without minimum or maximum points.
                                double distToEdge = distSign * Math.Tan(nomCone.FullAngle / 2) - distSign * Math.Tan((assyfeat.MaximumSize + assyfeat.MinimumSize) / 4);
                                assyfeat.MovementDistance += (distToEdge + nomSizeShiftedHalf);
                                ++assyfeat.ChainReferences;
                            }
                        }
                    }
                    else if (feature is GdtSimpleCylinder)
                    {
                        GdtSimpleCylinder simpCylinder = feature as GdtSimpleCylinder;
                        GeoCylinder nomCylinder = simpCylinder.GetNomCylinder();
                        // The nominal size is the diameter; the cylinder's reference point may be
                        // replaced by an end below, but the radius-based formulas stay the same as
                        // for the circle.
                        double selectedNomSize = nomCylinder.R * 2;

                        GeoPoint nomPoint = new GeoPoint(nomCylinder.X, nomCylinder.Y, nomCylinder.Z);
                        GeoVector axis = new GeoVector(nomCylinder.I, nomCylinder.J, nomCylinder.K);

                        // chosenPoint records which reference the nominal step picked: 0 keeps the
                        // cylinder's own point, 1 the top-plane intersection, 2 the bottom one;
                        // the actual step repeats the same choice so both measure from the same
                        // end.
                        int chosenPoint = 0;
                        if (simpCylinder is GdtCylinder)
                        {
                            GdtCylinder cyl = simpCylinder as GdtCylinder;
                            GeoPlane top = cyl.GetNomTop();
                            GeoPlane botton = cyl.GetNomBottom();
                            // Both end planes and the axis line must be valid; otherwise the
                            // cylinder's own point stays the reference and chosenPoint stays 0.
                            if (top.IsValid && botton.IsValid)
                            {
                                GeoLine axis2 = new GeoLine();
                                axis2.XYZIJK(nomPoint.X, nomPoint.Y, nomPoint.Z, axis.I, axis.J, axis.K);
                                if (axis2.IsValid)
                                {
                                    GeoPoint tpoint = GeoPoint.Intersect(axis2, top);
                                    GeoPoint bpoint = GeoPoint.Intersect(axis2, botton);
                                    double diTop = tpoint.Distance(theNomPoint);
                                    double diBot = bpoint.Distance(theNomPoint);
                                    double d = nomPoint.Distance(theNomPoint);
                                    // An end is chosen only when theNomPoint is strictly nearer to
                                    // it than to the cylinder's point and to the other end:
                                    // distances 2, 8 and 5 to top, bottom and centre pick the top.
                                    // Equal distances fall through and keep the current reference.
                                    if (diTop < d && diTop < diBot)
                                    {
                                        nomPoint = tpoint;
                                        chosenPoint = 1;
                                    }
                                    else if (diBot < d && diBot < diTop)
                                    {
                                        nomPoint = bpoint;
                                        chosenPoint = 2;
                                    }
                                }
                            }
                        }

                        GeoPlane nomPlane = new GeoPlane();
                        // The reference plane passes through the chosen reference point, so
                        // distSign becomes the axial offset from that end rather than from the
                        // cylinder's own point.
                        nomPlane.XYZIJK(nomPoint.X, nomPoint.Y, nomPoint.Z, nomCylinder.I, nomCylinder.J, nomCylinder.K);
                        GeoPoint footPoint = GeoPoint.Project(theNomPoint, nomPlane);
                        GeoVector nomVec = new GeoVector(nomPoint, footPoint);
                        double distSign = axis.Dot(new GeoVector(nomPoint, theNomPoint)) > 0.0 ? nomPlane.Distance(theNomPoint) : -nomPlane.Distance(theNomPoint);
                        // Radial fraction against the nominal radius, measured from the axis
                        // through the chosen reference point.
                        double unitRest = Math.Sqrt(nomVec.I * nomVec.I + nomVec.J * nomVec.J + nomVec.K * nomVec.K) / nomCylinder.R;

                        // nomCylinder now holds the actual cylinder; selectedNomSize, unitRest and
                        // distSign keep their nominal values.
                        nomCylinder = simpCylinder.GetActCylinder();
                        double actRest = unitRest * nomCylinder.R;

                        GeoPoint actPoint = new GeoPoint(nomCylinder.X, nomCylinder.Y, nomCylinder.Z);
                        GeoUnitVector actAxis = new GeoUnitVector(nomCylinder.I, nomCylinder.J, nomCylinder.K);

                        if (simpCylinder is GdtCylinder)
                        {
                            GdtCylinder cyl = simpCylinder as GdtCylinder;
                            GeoPlane top = cyl.GetNomTop();
                            GeoPlane botton = cyl.GetNomBottom();
                            // The actual end is found by intersecting the actual axis line with
                            // the nominal top and bottom planes, the same planes the nominal step
                            // used.
                            if (top.IsValid && botton.IsValid)
                            {
                                GeoLine axis2 = new GeoLine();
                                axis2.XYZIJK(actPoint.X, actPoint.Y, actPoint.Z, actAxis.I, actAxis.J, actAxis.K);
                                if (axis2.IsValid)
                                {
                                    GeoPoint tpoint = GeoPoint.Intersect(axis2, top);
                                    GeoPoint bpoint = GeoPoint.Intersect(axis2, botton);
                                    // Applies the end picked in the nominal step; with chosenPoint
                                    // 0 the actual cylinder's own point is kept.
                                    if (chosenPoint == 1)
                                    {
                                        actPoint = tpoint;
                                    }
                                    else if (chosenPoint == 2)
                                    {
                                        actPoint = bpoint;
                                    }
                                }
                            }
                        }

                        GeoUnitVector restDirection = new GeoUnitVector(nomVec.I, nomVec.J, nomVec.K);
                        // Removes the actual-axis component from the nominal radial direction so
                        // the radial offset lies perpendicular to the actual axis.
                        restDirection = actAxis.Cross(restDirection.Cross(actAxis));

                        // Actual point is the actual reference, plus the nominal axial offset
                        // along the actual axis, plus the rescaled radial distance.
                        theActPoint.XYZ(actPoint.X + actAxis.I * distSign + restDirection.I * actRest, actPoint.Y + actAxis.J * distSign + restDirection.J * actRest, actPoint.Z + actAxis.K * distSign + restDirection.K * actRest);

                        if (assyfeat != null)
                        {
                            double actSize = nomCylinder.R * 2;
                            assyfeat.EvaluatedSize = actSize;

                            if (assyfeat.CanChangeSize | motionallowed)
                            {
                                double nomSizeShiftedHalf = ((assyfeat.MaximumSize + assyfeat.MinimumSize) / 2 - selectedNomSize) / 2;
                                // Flips the shift by direction: with s = measDir·nomVec, a Minimum
                                // computation flips when isFrom and s > 0 or when not isFrom and s
                                // < 0, and a Maximum computation flips in the two opposite cases.
                                // With s exactly 0 nothing flips.
                                if ((type == TaComputeType.Minimum && ((isFrom && measDir.Dot(nomVec) > 0) || (!isFrom && measDir.Dot(nomVec) < 0))) || (type == TaComputeType.Maximum && ((isFrom && measDir.Dot(nomVec) < 0) || (!isFrom && measDir.Dot(nomVec) > 0))))
                                {
                                    nomSizeShiftedHalf *= -1;
                                }
                                // The possibly flipped shift feeds NominalShift, moveDistMin,
                                // moveDistMax and MovementDistance alike; this direction test
                                // exists only in this cylinder branch.
                                assyfeat.NominalShift += nomSizeShiftedHalf;

                                theActPointMinimum = new GeoPoint();
                                actRest = unitRest * assyfeat.MinimumSize / 2;
                                theActPointMinimum.XYZ(actPoint.X + actAxis.I * distSign + restDirection.I * actRest, actPoint.Y + actAxis.J * distSign + restDirection.J * actRest, actPoint.Z + actAxis.K * distSign + restDirection.K * actRest);
                                double distToEdge = (assyfeat.MinimumSize / 2) - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4;
                                moveDistMin = assyfeat.MovementDistance + (distToEdge + nomSizeShiftedHalf);
                                theActPointMaximum = new GeoPoint();
                                actRest = unitRest * assyfeat.MaximumSize / 2;
                                theActPointMaximum.XYZ(actPoint.X + actAxis.I * distSign + restDirection.I * actRest, actPoint.Y + actAxis.J * distSign + restDirection.J * actRest, actPoint.Z + actAxis.K * distSign + restDirection.K * actRest);
                                distToEdge = (assyfeat.MaximumSize / 2) - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4;
                                moveDistMax = assyfeat.MovementDistance + (distToEdge + nomSizeShiftedHalf);
                                // Without the flip the increment reduces to actual radius minus
                                // nominal radius; with it, the shift term enters negated.
                                distToEdge = (nomCylinder.R - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4);
                                assyfeat.MovementDistance += (distToEdge + nomSizeShiftedHalf);
                                ++assyfeat.ChainReferences;
                                TaCreateActuals.AddContributing(assyfeat.SizeDimension, assyfeat);
                            }
                            else if (!assyfeat.CanChangeSize)
                            {
                                // The fixed-size branch applies the shift without the direction
                                // flip used in the motion branch.
                                double nomSizeShiftedHalf = ((assyfeat.MaximumSize + assyfeat.MinimumSize) / 2 - selectedNomSize) / 2;
                                assyfeat.NominalShift += nomSizeShiftedHalf;

                                double distToEdge = nomCylinder.R - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4;
                                assyfeat.MovementDistance += (distToEdge + nomSizeShiftedHalf);
                                ++assyfeat.ChainReferences;
                            }
                        }
                    }
                    else if (feature is GdtSimpleEllipse)
                    {
                        GdtSimpleEllipse simpEllipse = feature as GdtSimpleEllipse;
                        GeoEllipse nomEllipse = simpEllipse.GetActEllipse();
                    }
                    else if (feature is GdtSimpleLine)
                    {
                        GdtSimpleLine simpLine = feature as GdtSimpleLine;
                        GeoLine nomLine = simpLine.GetActLine();
                    }
                    else if (feature is GdtSimplePlane)
                    {
                        GdtSimplePlane simpPlane = feature as GdtSimplePlane;
                        GeoTransform trans = simpPlane.Tag as GeoTransform;
                        GeoPlane nomPlane = simpPlane.GetNomPlane();
                        GeoUnitVector nomPlaneAxis = new GeoUnitVector(nomPlane.I, nomPlane.J, nomPlane.K);
                        nomPlaneAxis = nomPlaneAxis.Transform(trans);
                        GeoLine theDir = new GeoLine();
                        GeoPoint transformed = theNomPoint.Transform(trans);
                        theDir.XYZIJK(transformed.X, transformed.Y, transformed.Z, nomPlaneAxis.I, nomPlaneAxis.J, nomPlaneAxis.K);
                        GeoPlane actPlane = simpPlane.GetActPlane();
                        GeoPoint intersection = GeoPoint.Intersect(theDir, actPlane);
                        if (intersection != null)
                        {
                            theActPoint = intersection;
                        }
                    }
                    else if (feature is GdtSimplePoint)
                    {
                        GdtSimplePoint simpPoint = feature as GdtSimplePoint;
                        GeoPoint nomPoint = simpPoint.GetActPoint();
                    }
                    else if (feature is GdtSimpleSphere)
                    {
                        GdtSimpleSphere simpSphere = feature as GdtSimpleSphere;
                        GeoSphere nomSphere = simpSphere.GetNomSphere();
                        // The sphere's nominal diameter drives the shift formulas in the same way
                        // as the circle's.
                        double selectedNomSize = nomSphere.R * 2;

                        GeoPoint nomPoint = new GeoPoint(nomSphere.X, nomSphere.Y, nomSphere.Z);
                        // A sphere has no axis, so the whole vector from the nominal centre to
                        // theNomPoint is the radial offset.
                        GeoVector nomVec = new GeoVector(nomPoint, theNomPoint);

                        // Fraction of the nominal radius: a point 4 from the centre of a sphere
                        // with R 5 gives 0.8.
                        double unitRest = Math.Sqrt(nomVec.I * nomVec.I + nomVec.J * nomVec.J + nomVec.K * nomVec.K) / nomSphere.R;

                        nomSphere = simpSphere.GetActSphere();
                        double actRest = unitRest * nomSphere.R;

                        GeoPoint actPoint = new GeoPoint(nomSphere.X, nomSphere.Y, nomSphere.Z);
                        // The direction stays the nominal one; only the distance follows the
                        // actual radius, and the actual centre supplies the origin.
                        GeoUnitVector restDirection = new GeoUnitVector(nomVec.I, nomVec.J, nomVec.K);

                        // With unitRest 0.8 and an actual R of 5.1, the point lies 4.08 from the
                        // actual centre along the nominal direction.
                        theActPoint.XYZ(actPoint.X + restDirection.I * actRest, actPoint.Y + restDirection.J * actRest, actPoint.Z + restDirection.K * actRest);

                        if (assyfeat != null)
                        {
                            double actSize = nomSphere.R * 2;
                            assyfeat.EvaluatedSize = actSize;

                            if (assyfeat.CanChangeSize | motionallowed)
                            {
                                double nomSizeShiftedHalf = ((assyfeat.MaximumSize + assyfeat.MinimumSize) / 2 - selectedNomSize) / 2;
                                assyfeat.NominalShift += nomSizeShiftedHalf;

                                theActPointMinimum = new GeoPoint();
                                // The minimum and maximum points follow the circle case without an
                                // axial term, and moveDistMin and moveDistMax again reduce to
                                // MovementDistance plus (limit − nominal) / 2.
                                actRest = unitRest * assyfeat.MinimumSize / 2;
                                theActPointMinimum.XYZ(actPoint.X + restDirection.I * actRest, actPoint.Y + restDirection.J * actRest, actPoint.Z + restDirection.K * actRest);
                                double distToEdge = (assyfeat.MinimumSize / 2) - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4;
                                moveDistMin = assyfeat.MovementDistance + (distToEdge + nomSizeShiftedHalf);
                                theActPointMaximum = new GeoPoint();
                                actRest = unitRest * assyfeat.MaximumSize / 2;
                                theActPointMaximum.XYZ(actPoint.X + restDirection.I * actRest, actPoint.Y + restDirection.J * actRest, actPoint.Z + restDirection.K * actRest);
                                distToEdge = (assyfeat.MaximumSize / 2) - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4;
                                moveDistMax = assyfeat.MovementDistance + (distToEdge + nomSizeShiftedHalf);
                                // The increment reduces to actual radius minus nominal radius and
                                // is added after the minimum and maximum movements are taken.
                                distToEdge = (nomSphere.R - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4);
                                assyfeat.MovementDistance += distToEdge + nomSizeShiftedHalf;
                                ++assyfeat.ChainReferences;
                                TaCreateActuals.AddContributing(assyfeat.SizeDimension, assyfeat);
                            }
                            else if (!assyfeat.CanChangeSize)
                            {
                                double nomSizeShiftedHalf = ((assyfeat.MaximumSize + assyfeat.MinimumSize) / 2 - selectedNomSize) / 2;
                                assyfeat.NominalShift += nomSizeShiftedHalf;

                                // Fixed-size sphere: the same increment, no minimum or maximum
                                // points.
                                double distToEdge = nomSphere.R - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4;
                                assyfeat.MovementDistance += (distToEdge + nomSizeShiftedHalf);
                                ++assyfeat.ChainReferences;
                            }
                        }
                    }
                    else if (feature is GdtEdgePoint)
                    {
                        GdtEdgePoint edgePoint = feature as GdtEdgePoint;
                        GeoPoint nomPoint = edgePoint.GetActPoint();
                    }
                    else if (feature is GdtOpenSlot)
                    {
                        GdtOpenSlot openSlot = feature as GdtOpenSlot;
                        GeoOpenSlot nomSlot = openSlot.GetNomOpenSlot();
                        // For an open slot the width is the only size; the slot's own I,J,K serves
                        // as the direction across it.
                        double selectedNomWidth = nomSlot.Width;

                        GeoPoint nomPoint = new GeoPoint(nomSlot.X, nomSlot.Y, nomSlot.Z);
                        GeoVector widthFromPtToPt = new GeoVector(nomPoint, theNomPoint);
                        GeoVector slotAxis = new GeoVector(nomSlot.I, nomSlot.J, nomSlot.K);
                        // wideDir keeps the side of the nominal centre the point lies on across
                        // the width; 0 counts as the negative side.
                        bool wideDir = widthFromPtToPt.Dot(slotAxis) > 0.0;
                        GeoPlane widthPlane = new GeoPlane();
                        widthPlane.XYZIJK(nomSlot.X, nomSlot.Y, nomSlot.Z, nomSlot.I, nomSlot.J, nomSlot.K);
                        GeoPoint widthFootPoint = GeoPoint.Project(theNomPoint, widthPlane);
                        // widthNomVec is the offset of theNomPoint within the plane through the
                        // centre; widthUnitRest scales only the distance across the width.
                        GeoVector widthNomVec = new GeoVector(nomPoint, widthFootPoint);
                        double widthDistSign = widthPlane.Distance(theNomPoint);
                        // Fraction of the nominal half width: 3 from the centre on a width of 10
                        // gives 0.6.
                        double widthUnitRest = widthDistSign / (nomSlot.Width / 2);

                        nomSlot = openSlot.GetActOpenSlot();
                        double widthActRest = widthUnitRest * (nomSlot.Width / 2);
                        widthActRest = wideDir ? widthActRest : -widthActRest;
                        // The actual base point is the actual centre plus the nominal in-plane
                        // offset, unscaled, so only the offset across the width follows the actual
                        // size.
                        GeoPoint actPoint = new GeoPoint(nomSlot.X + widthNomVec.I, nomSlot.Y + widthNomVec.J, nomSlot.Z + widthNomVec.K);
                        GeoUnitVector actAxis = new GeoUnitVector(nomSlot.I, nomSlot.J, nomSlot.K);

                        // The signed rescaled width offset along the actual direction completes
                        // the point: 0.6 on an actual width of 10.4 gives 3.12.
                        theActPoint.XYZ(actPoint.X + actAxis.I * widthActRest, actPoint.Y + actAxis.J * widthActRest, actPoint.Z + actAxis.K * widthActRest);

                        if (assyfeat != null)
                        {
                            double actSize = nomSlot.Width;
                            assyfeat.EvaluatedSize = actSize;

                            if (assyfeat.CanChangeSize | motionallowed)
                            {
                                double nomSizeShiftedHalf = ((assyfeat.MaximumSize + assyfeat.MinimumSize) / 2 - selectedNomWidth) / 2;
                                assyfeat.NominalShift += nomSizeShiftedHalf;

                                theActPointMinimum = new GeoPoint();
                                // The minimum and maximum points reuse the base point and the side
                                // flag with the width limits in place of the actual width.
                                actSize = widthUnitRest * assyfeat.MinimumSize / 2;
                                actSize = wideDir ? actSize : -actSize;
                                theActPointMinimum.XYZ(actPoint.X + actAxis.I * actSize, actPoint.Y + actAxis.J * actSize, actPoint.Z + actAxis.K * actSize);
                                // distToEdge plus the shift reduces to (MinimumSize − nominal
                                // width) / 2, matching the radius form of the round features.
                                double distToEdge = (assyfeat.MinimumSize / 2) - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4;
                                moveDistMin = assyfeat.MovementDistance + (distToEdge + nomSizeShiftedHalf);
                                theActPointMaximum = new GeoPoint();
                                actSize = widthUnitRest * assyfeat.MaximumSize / 2;
                                actSize = wideDir ? actSize : -actSize;
                                theActPointMaximum.XYZ(actPoint.X + actAxis.I * actSize, actPoint.Y + actAxis.J * actSize, actPoint.Z + actAxis.K * actSize);
                                distToEdge = (assyfeat.MaximumSize / 2) - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4;
                                moveDistMax = assyfeat.MovementDistance + (distToEdge + nomSizeShiftedHalf);

                                // The increment reduces to actual half width minus nominal half
                                // width and is applied after the minimum and maximum movements are
                                // read.
                                distToEdge = (nomSlot.Width / 2 - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4);

                                assyfeat.MovementDistance += (distToEdge + nomSizeShiftedHalf);
                                ++assyfeat.ChainReferences;
                                TaCreateActuals.AddContributing(assyfeat.SizeDimension, assyfeat);
                            }
                            else if (!assyfeat.CanChangeSize)
                            {
                                double nomSizeShiftedHalf = ((assyfeat.MaximumSize + assyfeat.MinimumSize) / 2 - selectedNomWidth) / 2;
                                assyfeat.NominalShift += nomSizeShiftedHalf;

                                // For a fixed size, exact double equality decides the sign: when
                                // the actual width, stored in EvaluatedSize just above, equals
                                // MinimumSize exactly, the increment is subtracted; any other
                                // value, even 1e-12 off, adds it.
                                double distToEdge = nomSlot.Width / 2 - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4;
                                if (assyfeat.EvaluatedSize == assyfeat.MinimumSize)
                                {
                                    assyfeat.MovementDistance -= (distToEdge + nomSizeShiftedHalf);
                                }
                                else
                                {
                                    assyfeat.MovementDistance += (distToEdge + nomSizeShiftedHalf);
                                }
                                ++assyfeat.ChainReferences;
                            }
                        }
                    }
                    else if (feature is GdtCompoundWidth)
                    {
                        GdtCompoundWidth cWidth = feature as GdtCompoundWidth;
                        GeoOpenSlot nomCompoundWidth = cWidth.GetNomCompoundWidth();
                        // The compound width is read as an open slot, so its placement follows the
                        // open-slot case above.
                        double selectedNomWidth = nomCompoundWidth.Width;

                        GeoPoint nomPoint = new GeoPoint(nomCompoundWidth.X, nomCompoundWidth.Y, nomCompoundWidth.Z);
                        GeoVector widthFromPtToPt = new GeoVector(nomPoint, theNomPoint);
                        GeoVector slotAxis = new GeoVector(nomCompoundWidth.I, nomCompoundWidth.J, nomCompoundWidth.K);
                        // The compound width's I,J,K serves as the direction across it; wideDir
                        // keeps the side of the nominal centre.
                        bool wideDir = widthFromPtToPt.Dot(slotAxis) > 0.0;
                        GeoPlane widthPlane = new GeoPlane();
                        widthPlane.XYZIJK(nomCompoundWidth.X, nomCompoundWidth.Y, nomCompoundWidth.Z, nomCompoundWidth.I, nomCompoundWidth.J, nomCompoundWidth.K);
                        GeoPoint widthFootPoint = GeoPoint.Project(theNomPoint, widthPlane);
                        GeoVector widthNomVec = new GeoVector(nomPoint, widthFootPoint);
                        double widthDistSign = widthPlane.Distance(theNomPoint);
                        double widthUnitRest = widthDistSign / (nomCompoundWidth.Width / 2);

                        nomCompoundWidth = cWidth.GetActCompoundWidth();
                        double widthActRest = widthUnitRest * (nomCompoundWidth.Width / 2);
                        widthActRest = wideDir ? widthActRest : -widthActRest;
                        // The base point carries the nominal in-plane offset unscaled; only the
                        // offset across the width follows the actual size.
                        GeoPoint actPoint = new GeoPoint(nomCompoundWidth.X + widthNomVec.I, nomCompoundWidth.Y + widthNomVec.J, nomCompoundWidth.Z + widthNomVec.K);
                        GeoUnitVector actAxis = new GeoUnitVector(nomCompoundWidth.I, nomCompoundWidth.J, nomCompoundWidth.K);

                        theActPoint.XYZ(actPoint.X + actAxis.I * widthActRest, actPoint.Y + actAxis.J * widthActRest, actPoint.Z + actAxis.K * widthActRest);

                        if (assyfeat != null)
                        {
                            assyfeat.EvaluatedSize = nomCompoundWidth.Width;

                            if (assyfeat.CanChangeSize | motionallowed)
                            {
                                // The motion branch matches the open slot, with moveDistMin and
                                // moveDistMax reducing to MovementDistance plus (limit − nominal
                                // width) / 2.
                                double nomSizeShiftedHalf = ((assyfeat.MaximumSize + assyfeat.MinimumSize) / 2 - selectedNomWidth) / 2;
                                assyfeat.NominalShift += nomSizeShiftedHalf;

                                theActPointMinimum = new GeoPoint();
                                widthActRest = widthUnitRest * assyfeat.MinimumSize / 2;
                                widthActRest = wideDir ? widthActRest : -widthActRest;
                                theActPointMinimum.XYZ(actPoint.X + actAxis.I * widthActRest, actPoint.Y + actAxis.J * widthActRest, actPoint.Z + actAxis.K * widthActRest);
                                double distToEdge = (assyfeat.MinimumSize / 2) - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4;
                                moveDistMin = assyfeat.MovementDistance + (distToEdge + nomSizeShiftedHalf);
                                theActPointMaximum = new GeoPoint();
                                widthActRest = widthUnitRest * assyfeat.MaximumSize / 2;
                                widthActRest = wideDir ? widthActRest : -widthActRest;
                                theActPointMaximum.XYZ(actPoint.X + actAxis.I * widthActRest, actPoint.Y + actAxis.J * widthActRest, actPoint.Z + actAxis.K * widthActRest);
                                distToEdge = (assyfeat.MaximumSize / 2) - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4;
                                moveDistMax = assyfeat.MovementDistance + (distToEdge + nomSizeShiftedHalf);

                                distToEdge = (nomCompoundWidth.Width / 2 - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4);
                                assyfeat.MovementDistance += (distToEdge + nomSizeShiftedHalf);
                                ++assyfeat.ChainReferences;
                                TaCreateActuals.AddContributing(assyfeat.SizeDimension, assyfeat);
                            }
                            else if (!assyfeat.CanChangeSize && !assyfeat.NominalShiftMotionAccountedFor)
                            {
                                // Besides a fixed size, this branch needs
                                // NominalShiftMotionAccountedFor to be false; when it is true and
                                // neither size change nor motion is allowed, NominalShift,
                                // MovementDistance and ChainReferences stay as they were.
                                double nomSizeShiftedHalf = ((assyfeat.MaximumSize + assyfeat.MinimumSize) / 2 - selectedNomWidth) / 2;
                                assyfeat.NominalShift += nomSizeShiftedHalf;

                                double distToEdge = nomCompoundWidth.Width / 2 - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4;
                                // As for the open slot, an exact match of EvaluatedSize with
                                // MinimumSize subtracts the increment and anything else adds it.
                                if (assyfeat.EvaluatedSize == assyfeat.MinimumSize)
                                {
                                    assyfeat.MovementDistance -= (distToEdge + nomSizeShiftedHalf);
                                }
                                else
                                {
                                    assyfeat.MovementDistance += (distToEdge + nomSizeShiftedHalf);
                                }
                                ++assyfeat.ChainReferences;
                            }
                        }
                    }
                    else if (feature is GdtSimpleNotch)
                    {
                        GdtSimpleNotch simpNotch = feature as GdtSimpleNotch;
                        GeoNotch nomNotch = simpNotch.GetNomNotch();
                        // For a notch the width is the only size used in the shift formulas.
                        double selectedNomWidth = nomNotch.Width;

                        GeoPoint nomPoint = new GeoPoint(nomNotch.X, nomNotch.Y, nomNotch.Z);
                        GeoVector widthFromPtToPt = new GeoVector(nomPoint, theNomPoint);
                        GeoVector notchAxis = new GeoVector(nomNotch.I, nomNotch.J, nomNotch.K);
                        GeoVector longitudeNotchAxis = new GeoVector(nomNotch.LongitudeI, nomNotch.LongitudeJ, nomNotch.LongitudeK);
                        // notchAxis is overwritten with the notch's I,J,K crossed with its length
                        // axis, giving the direction across the notch before wideDir is taken from
                        // it.
                        notchAxis = notchAxis.Cross(longitudeNotchAxis);
                        bool wideDir = widthFromPtToPt.Dot(notchAxis) > 0.0;
                        GeoPlane widthPlane = new GeoPlane();
                        widthPlane.XYZIJK(nomNotch.X, nomNotch.Y, nomNotch.Z, notchAxis.I, notchAxis.J, notchAxis.K);
                        GeoPoint widthFootPoint = GeoPoint.Project(theNomPoint, widthPlane);
                        GeoVector widthNomVec = new GeoVector(nomPoint, widthFootPoint);
                        double widthDistSign = widthPlane.Distance(theNomPoint);
                        // Fraction of the nominal half width: 1.5 from the centre on a width of 6
                        // gives 0.5.
                        double widthUnitRest = widthDistSign / (nomNotch.Width / 2);

                        // nomNotch now holds the actual notch; longitudeNotchAxis and the
                        // fractions keep their nominal values.
                        nomNotch = simpNotch.GetActNotch();
                        double widthActRest = widthUnitRest * (nomNotch.Width / 2);
                        widthActRest = wideDir ? widthActRest : -widthActRest;
                        // The base point is the actual origin plus the nominal in-plane offset,
                        // unscaled.
                        GeoPoint actPoint = new GeoPoint(nomNotch.X + widthNomVec.I, nomNotch.Y + widthNomVec.J, nomNotch.Z + widthNomVec.K);
                        // The actual width direction crosses the actual I,J,K with
                        // longitudeNotchAxis, which was built from the nominal notch before
                        // nomNotch was reassigned, so the length axis stays nominal here.
                        GeoVector actAxis = new GeoVector(nomNotch.I, nomNotch.J, nomNotch.K).Cross(longitudeNotchAxis);
                        GeoUnitVector actWidthAxis = new GeoUnitVector(actAxis.I, actAxis.J, actAxis.K);

                        // The signed rescaled width offset moves the base point across the actual
                        // notch: 0.5 on an actual width of 6.2 gives 1.55.
                        theActPoint.XYZ(actPoint.X + actWidthAxis.I * widthActRest, actPoint.Y + actWidthAxis.J * widthActRest, actPoint.Z + actWidthAxis.K * widthActRest);

                        if (assyfeat != null)
                        {
                            double actSize = nomNotch.Width;
                            assyfeat.EvaluatedSize = actSize;

                            if (assyfeat.CanChangeSize | motionallowed)
                            {
                                // The motion branch mirrors the open slot, using the notch width
                                // limits.
                                double nomSizeShiftedHalf = ((assyfeat.MaximumSize + assyfeat.MinimumSize) / 2 - selectedNomWidth) / 2;
                                assyfeat.NominalShift += nomSizeShiftedHalf;

                                theActPointMinimum = new GeoPoint();
                                actSize = widthUnitRest * assyfeat.MinimumSize / 2;
                                actSize = wideDir ? actSize : -actSize;
                                theActPointMinimum.XYZ(actPoint.X + actWidthAxis.I * actSize, actPoint.Y + actWidthAxis.J * actSize, actPoint.Z + actWidthAxis.K * actSize);
                                double distToEdge = (assyfeat.MinimumSize / 2) - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4;
                                moveDistMin = assyfeat.MovementDistance + (distToEdge + nomSizeShiftedHalf);
                                theActPointMaximum = new GeoPoint();
                                actSize = widthUnitRest * assyfeat.MaximumSize / 2;
                                actSize = wideDir ? actSize : -actSize;
                                theActPointMaximum.XYZ(actPoint.X + actWidthAxis.I * actSize, actPoint.Y + actWidthAxis.J * actSize, actPoint.Z + actWidthAxis.K * actSize);
                                distToEdge = (assyfeat.MaximumSize / 2) - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4;
                                moveDistMax = assyfeat.MovementDistance + (distToEdge + nomSizeShiftedHalf);

                                distToEdge = (nomNotch.Width / 2 - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4);
                                assyfeat.MovementDistance += (distToEdge + nomSizeShiftedHalf);
                                ++assyfeat.ChainReferences;
                                TaCreateActuals.AddContributing(assyfeat.SizeDimension, assyfeat);
                            }
                            else if (!assyfeat.CanChangeSize && !assyfeat.NominalShiftMotionAccountedFor)
                            {
                                // Like the compound width, the fixed-size notch branch is skipped
                                // when NominalShiftMotionAccountedFor is already set.
                                double nomSizeShiftedHalf = ((assyfeat.MaximumSize + assyfeat.MinimumSize) / 2 - selectedNomWidth) / 2;
                                assyfeat.NominalShift += nomSizeShiftedHalf;

                                double distToEdge = nomNotch.Width / 2 - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4;
                                // Exact equality with MinimumSize selects subtraction; any other
                                // width adds the increment.
                                if (assyfeat.EvaluatedSize == assyfeat.MinimumSize)
                                {
                                    assyfeat.MovementDistance -= (distToEdge + nomSizeShiftedHalf);
                                }
                                else
                                {
                                    assyfeat.MovementDistance += (distToEdge + nomSizeShiftedHalf);
                                }
                                ++assyfeat.ChainReferences;
                            }
                        }
                    }
                }
            }
            else if (usage != GdtDistanceFeatureOfSizeUsage.None)
            {
                // No nominal point is given, so the caller's theActPoint is the starting point and
                // each branch shifts it to one side of the feature along a side direction.
                highPointOk = true;

                // A null feature leaves theActPoint unchanged while the method still returns true.
                if (feature != null)
                {
                    // Separation of the two nominal end points measured along measDir; it decides
                    // below whether the side can be chosen by distance or must come from usage
                    // alone.
                    double orthDist = Math.Abs(measDir.Dot(new GeoVector(thisPointNominal, otherPointNominal)));

                    if (feature is GdtSimpleCircle)
                    {
                        GdtSimpleCircle simpCircle = feature as GdtSimpleCircle;
                        GeoCircle nomCircle = simpCircle.GetNomCircle();
                        // Nominal diameter, kept for the shift formulas before nomCircle is
                        // reassigned to the actual circle.
                        double selectedNomSize = nomCircle.R * 2;

                        GeoVector nomAxis = new GeoVector(nomCircle.I, nomCircle.J, nomCircle.K);
                        // (a×m)×a equals m(a·a) − a(a·m), the part of measDir perpendicular to the
                        // nominal axis, so the side direction lies in the circle's plane. A
                        // measDir parallel to the axis leaves a zero vector.
                        GeoVector nomVector = nomAxis.Cross(measDir).Cross(nomAxis);
                        GeoUnitVector normalizedRest = new GeoUnitVector(nomVector.I, nomVector.J, nomVector.K);
                        // The side direction is flipped so that its largest global component is
                        // positive, which makes it independent of measDir's sign: (−0.8, 0.6, 0)
                        // becomes (0.8, −0.6, 0), while (−0.6, 0.8, 0) is kept.
                        double testDot1 = normalizedRest.Dot(new GeoUnitVector(1.0, 0.0, 0.0));
                        double testDot2 = normalizedRest.Dot(new GeoUnitVector(0.0, 1.0, 0.0));
                        double testDot3 = normalizedRest.Dot(new GeoUnitVector(0.0, 0.0, 1.0));
                        if (Math.Abs(testDot1) > Math.Abs(testDot2) && Math.Abs(testDot1) > Math.Abs(testDot3))
                        {
                            if (normalizedRest.Dot(new GeoUnitVector(1.0, 0.0, 0.0)) < 0.0) { normalizedRest.IJK(normalizedRest.I * -1, normalizedRest.J * -1, normalizedRest.K * -1); }
                        }
                        else if (Math.Abs(testDot2) > Math.Abs(testDot1) && Math.Abs(testDot2) > Math.Abs(testDot3))
                        {
                            if (normalizedRest.Dot(new GeoUnitVector(0.0, 1.0, 0.0)) < 0.0) { normalizedRest.IJK(normalizedRest.I * -1, normalizedRest.J * -1, normalizedRest.K * -1); }
                        }
                        else if (normalizedRest.Dot(new GeoUnitVector(0.0, 0.0, 1.0)) < 0.0) { normalizedRest.IJK(normalizedRest.I * -1, normalizedRest.J * -1, normalizedRest.K * -1); }
                        // nomVector now holds the unit, sign-fixed components, which the actual
                        // side direction is aligned to below.
                        nomVector.IJK(normalizedRest.I, normalizedRest.J, normalizedRest.K);

                        // nomCircle now holds the actual circle; its radius is the side offset and
                        // its axis gives the actual side direction.
                        nomCircle = simpCircle.GetActCircle();

                        GeoVector actAxis = new GeoVector(nomCircle.I, nomCircle.J, nomCircle.K);
                        GeoVector actVector = actAxis.Cross(measDir).Cross(actAxis);
                        // The actual side direction is built the same way from the actual axis and
                        // turned to agree with the nominal one, so the + side refers to the same
                        // physical side in both.
                        if (actVector.Dot(nomVector) < 0.0) { actVector.IJK(actVector.I * -1, actVector.J * -1, actVector.K * -1); }
                        GeoUnitVector normalizedRestAct = new GeoUnitVector(actVector.I, actVector.J, actVector.K);

                        double odist1 = Math.Abs(measDir.Dot(new GeoVector(theActPoint, otherPoint)));
                        // odist2 and odist3 place a trial point one actual radius to either side
                        // of this nominal end point and measure how far along measDir each lies
                        // from the other nominal end point.
                        double odist2 = Math.Abs(measDir.Dot(new GeoVector(new GeoPoint(thisPointNominal.X + normalizedRestAct.I * nomCircle.R, thisPointNominal.Y + normalizedRestAct.J * nomCircle.R, thisPointNominal.Z + normalizedRestAct.K * nomCircle.R), otherPointNominal)));
                        double odist3 = Math.Abs(measDir.Dot(new GeoVector(new GeoPoint(thisPointNominal.X - normalizedRestAct.I * nomCircle.R, thisPointNominal.Y - normalizedRestAct.J * nomCircle.R, thisPointNominal.Z - normalizedRestAct.K * nomCircle.R), otherPointNominal)));

                        bool odd = false;
                        // With the end points within 1e-5 of each other along measDir, distance
                        // cannot separate the sides, so EndPoint2 takes the + side and any other
                        // usage the − side.
                        if (orthDist < 1e-5)
                        {
                            if (usage == GdtDistanceFeatureOfSizeUsage.EndPoint2)
                            {
                                odd = true;
                            }
                        }
                        else
                        {
                            // Otherwise EndPoint1 takes the side nearer the other end and
                            // EndPoint2 the farther one: odist2 = 9 and odist3 = 11 make EndPoint1
                            // odd (+ side, 9) and leave EndPoint2 on the − side (11). Equal
                            // distances, or any other usage value, leave odd false.
                            if ((usage == GdtDistanceFeatureOfSizeUsage.EndPoint1 && odist2 < odist3) || (usage == GdtDistanceFeatureOfSizeUsage.EndPoint2 && odist3 < odist2))
                            {
                                odd = true;
                            }
                        }

                        if (odd)
                        {
                            // The side offset starts as the actual radius and is clamped into half
                            // the tolerance limits below; without an assembly feature it stays
                            // unclamped.
                            double actSize = nomCircle.R;
                            if (assyfeat != null)
                            {
                                if (actSize < assyfeat.MinimumSize / 2)
                                {
                                    actSize = assyfeat.MinimumSize / 2;
                                }
                                // The upper clamp runs second: R 5.3 with limits 9.8 and 10.2
                                // becomes 5.1. If MinimumSize exceeded MaximumSize, the upper
                                // limit would win.
                                if (actSize > assyfeat.MaximumSize / 2)
                                {
                                    actSize = assyfeat.MaximumSize / 2;
                                }
                                // EvaluatedSize is the clamped diameter, 10.2 in that example, not
                                // the raw actual size.
                                assyfeat.EvaluatedSize = actSize * 2;

                                if (assyfeat.CanChangeSize | motionallowed)
                                {
                                    // The shift is half the offset of the tolerance midpoint from
                                    // the nominal diameter: limits 9.8 and 10.2 on nominal 10 give
                                    // 0.
                                    double nomSizeShiftedHalf = ((assyfeat.MaximumSize + assyfeat.MinimumSize) / 2 - selectedNomSize) / 2;
                                    assyfeat.NominalShift += nomSizeShiftedHalf;

                                    theActPointMinimum = new GeoPoint();
                                    double sideHeight = assyfeat.MinimumSize / 2;
                                    // The minimum and maximum points are offset from theActPoint
                                    // before it is moved at the end of the branch; moving that
                                    // final shift earlier would double the offset in both.
                                    theActPointMinimum.XYZ(theActPoint.X + normalizedRestAct.I * sideHeight, theActPoint.Y + normalizedRestAct.J * sideHeight, theActPoint.Z + normalizedRestAct.K * sideHeight);
                                    double distToEdge = (assyfeat.MinimumSize / 2) - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4;
                                    // The increment takes the sign of the running
                                    // MovementDistance, zero counting as positive:
                                    // MovementDistance −0.3 with an increment of 0.1 gives −0.4,
                                    // while 0.3 gives 0.4.
                                    moveDistMin = assyfeat.MovementDistance + (assyfeat.MovementDistance < 0 ? -(distToEdge + nomSizeShiftedHalf) : distToEdge + nomSizeShiftedHalf);
                                    theActPointMaximum = new GeoPoint();
                                    sideHeight = assyfeat.MaximumSize / 2;
                                    theActPointMaximum.XYZ(theActPoint.X + normalizedRestAct.I * sideHeight, theActPoint.Y + normalizedRestAct.J * sideHeight, theActPoint.Z + normalizedRestAct.K * sideHeight);
                                    distToEdge = (assyfeat.MaximumSize / 2) - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4;
                                    moveDistMax = assyfeat.MovementDistance + (assyfeat.MovementDistance < 0 ? -(distToEdge + nomSizeShiftedHalf) : distToEdge + nomSizeShiftedHalf);

                                    // Increment of actual radius minus mean radius plus shift,
                                    // with the same sign rule; applied after moveDistMin and
                                    // moveDistMax have read the earlier value.
                                    distToEdge = (nomCircle.R - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4);
                                    assyfeat.MovementDistance += assyfeat.MovementDistance < 0 ? -(distToEdge + nomSizeShiftedHalf) : distToEdge + nomSizeShiftedHalf;
                                    ++assyfeat.ChainReferences;
                                    TaCreateActuals.AddContributing(assyfeat.SizeDimension, assyfeat);
                                }
                                else if (!assyfeat.CanChangeSize)
                                {
                                    double nomSizeShiftedHalf = ((assyfeat.MaximumSize + assyfeat.MinimumSize) / 2 - selectedNomSize) / 2;
                                    assyfeat.NominalShift += nomSizeShiftedHalf;

                                    // A quarter of the tolerance band; together with the shift it
                                    // reduces to half MaximumSize minus half the nominal size:
                                    // limits 9.8 and 10.2 on nominal 10 give 0.1.
                                    double distToEdge = (assyfeat.MaximumSize - assyfeat.MinimumSize) / 4;
                                    // && binds tighter than || and both tighter than ?:, so the
                                    // increment is negated when MovementDistance < 0 in a Minimum
                                    // run or ≥ 0 in a Maximum run; 0.05 in a Maximum run with
                                    // increment 0.1 becomes −0.05.
                                    assyfeat.MovementDistance += assyfeat.MovementDistance < 0 && type == TaComputeType.Minimum || assyfeat.MovementDistance >= 0 && type == TaComputeType.Maximum ? -(distToEdge + nomSizeShiftedHalf) : (distToEdge + nomSizeShiftedHalf);
                                    ++assyfeat.ChainReferences;
                                }
                            }

                            // theActPoint moves by the clamped radius along the + side; this is
                            // the only write to theActPoint in the odd branch.
                            theActPoint.XYZ(theActPoint.X + normalizedRestAct.I * actSize, theActPoint.Y + normalizedRestAct.J * actSize, theActPoint.Z + normalizedRestAct.K * actSize);
                        }
                        else
                        {
                            // Mirror of the odd branch: the same clamping and bookkeeping, with
                            // theActPoint and the minimum and maximum points moved along the −
                            // side.
                            double actSize = nomCircle.R;
                            if (assyfeat != null)
                            {
                                if (actSize < assyfeat.MinimumSize / 2)
                                {
                                    actSize = assyfeat.MinimumSize / 2;
                                }
                                if (actSize > assyfeat.MaximumSize / 2)
                                {
                                    actSize = assyfeat.MaximumSize / 2;
                                }
                                assyfeat.EvaluatedSize = actSize * 2;

                                if (assyfeat.CanChangeSize | motionallowed)
                                {
                                    double nomSizeShiftedHalf = ((assyfeat.MaximumSize + assyfeat.MinimumSize) / 2 - selectedNomSize) / 2;
                                    assyfeat.NominalShift += nomSizeShiftedHalf;

                                    theActPointMinimum = new GeoPoint();
                                    double sideHeight = assyfeat.MinimumSize / 2;
                                    // Minimum and maximum points lie on the − side, at half the
                                    // respective limit from the unshifted theActPoint.
                                    theActPointMinimum.XYZ(theActPoint.X - normalizedRestAct.I * sideHeight, theActPoint.Y - normalizedRestAct.J * sideHeight, theActPoint.Z - normalizedRestAct.K * sideHeight);
                                    double distToEdge = (assyfeat.MinimumSize / 2) - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4;
                                    moveDistMin = assyfeat.MovementDistance + (assyfeat.MovementDistance < 0 ? -(distToEdge + nomSizeShiftedHalf) : distToEdge + nomSizeShiftedHalf);
                                    theActPointMaximum = new GeoPoint();
                                    sideHeight = assyfeat.MaximumSize / 2;
                                    theActPointMaximum.XYZ(theActPoint.X - normalizedRestAct.I * sideHeight, theActPoint.Y - normalizedRestAct.J * sideHeight, theActPoint.Z - normalizedRestAct.K * sideHeight);
                                    distToEdge = (assyfeat.MaximumSize / 2) - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4;
                                    moveDistMax = assyfeat.MovementDistance + (assyfeat.MovementDistance < 0 ? -(distToEdge + nomSizeShiftedHalf) : distToEdge + nomSizeShiftedHalf);

                                    distToEdge = (nomCircle.R - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4);
                                    assyfeat.MovementDistance += assyfeat.MovementDistance < 0 ? -(distToEdge + nomSizeShiftedHalf) : distToEdge + nomSizeShiftedHalf;
                                    ++assyfeat.ChainReferences;
                                    TaCreateActuals.AddContributing(assyfeat.SizeDimension, assyfeat);
                                }
                                else if (!assyfeat.CanChangeSize)
                                {
                                    double nomSizeShiftedHalf = ((assyfeat.MaximumSize + assyfeat.MinimumSize) / 2 - selectedNomSize) / 2;
                                    assyfeat.NominalShift += nomSizeShiftedHalf;

                                    double distToEdge = (assyfeat.MaximumSize - assyfeat.MinimumSize) / 4;
                                    assyfeat.MovementDistance += assyfeat.MovementDistance < 0 && type == TaComputeType.Minimum || assyfeat.MovementDistance >= 0 && type == TaComputeType.Maximum ? -(distToEdge + nomSizeShiftedHalf) : (distToEdge + nomSizeShiftedHalf);
                                    ++assyfeat.ChainReferences;
                                }
                            }

                            // Moves theActPoint by the clamped radius along the − side.
                            theActPoint.XYZ(theActPoint.X - normalizedRestAct.I * actSize, theActPoint.Y - normalizedRestAct.J * actSize, theActPoint.Z - normalizedRestAct.K * actSize);
                        }
                    }
                    else if (feature is GdtSimpleClosedSlot)
                    {
                        GdtSimpleClosedSlot simpClosedSlot = feature as GdtSimpleClosedSlot;
                        GeoClosedSlot nomSizeFeature = simpClosedSlot.GetNomClosedSlot();
                        // The nominal width is the default size; it is swapped for the nominal
                        // length below when the length faces the measurement.
                        double selectedNomWidth = nomSizeFeature.Width;

                        GeoClosedSlot actClosedSlot = simpClosedSlot.GetActClosedSlot();
                        GeoVector widthAxis = new GeoVector(actClosedSlot.I, actClosedSlot.J, actClosedSlot.K);
                        GeoVector longitudeAxis = new GeoVector(actClosedSlot.LongitudeI, actClosedSlot.LongitudeJ, actClosedSlot.LongitudeK);
                        // The actual slot supplies both axes; the width direction is its I,J,K
                        // crossed with its length axis.
                        widthAxis = widthAxis.Cross(longitudeAxis);
                        GeoUnitVector actWidthAxis = new GeoUnitVector(widthAxis.I, widthAxis.J, widthAxis.K);
                        GeoUnitVector actLongitudeAxis = new GeoUnitVector(longitudeAxis.I, longitudeAxis.J, longitudeAxis.K);
                        GeoUnitVector directionAxis = new GeoUnitVector(measDir.I, measDir.J, measDir.K);

                        // Compares how much measDir lies along each axis: measDir (0.6, 0.8, 0)
                        // against width (1, 0, 0) and length (0, 1, 0) gives 0.6 against 0.8, so
                        // the length is used. Equal magnitudes also select the length.
                        bool widthIsCloser = Math.Abs(directionAxis.Dot(actWidthAxis)) > Math.Abs(directionAxis.Dot(actLongitudeAxis));

                        double orthoDist1 = Math.Abs(measDir.Dot(new GeoVector(theActPoint, otherPoint)));

                        // The side offset is the actual half width or half length, taken without
                        // clamping to the limits.
                        double widthSide1 = widthIsCloser ? actClosedSlot.Width / 2 : actClosedSlot.Length / 2;
                        if (!widthIsCloser)
                        {
                            // When the length is chosen, actWidthAxis and selectedNomWidth are
                            // redirected to it, so the code below works on whichever dimension
                            // faces the measurement; the limit fields are switched separately at
                            // each step.
                            actWidthAxis = actLongitudeAxis;
                            selectedNomWidth = nomSizeFeature.Length;
                        }

                        // Trial points one actual half size to either side of this nominal end
                        // point, compared as in the circle case.
                        double odist2 = Math.Abs(measDir.Dot(new GeoVector(new GeoPoint(thisPointNominal.X + actWidthAxis.I * widthSide1, thisPointNominal.Y + actWidthAxis.J * widthSide1, thisPointNominal.Z + actWidthAxis.K * widthSide1), otherPointNominal)));
                        double odist3 = Math.Abs(measDir.Dot(new GeoVector(new GeoPoint(thisPointNominal.X - actWidthAxis.I * widthSide1, thisPointNominal.Y - actWidthAxis.J * widthSide1, thisPointNominal.Z - actWidthAxis.K * widthSide1), otherPointNominal)));

                        bool odd = false;
                        if (orthDist < 1e-5)
                        {
                            if (usage == GdtDistanceFeatureOfSizeUsage.EndPoint2)
                            {
                                odd = true;
                            }
                        }
                        else
                        {
                            // EndPoint1 takes the side nearer the other end and EndPoint2 the
                            // farther; ties and other usage values give the − side.
                            if ((usage == GdtDistanceFeatureOfSizeUsage.EndPoint1 && odist2 < odist3) || (usage == GdtDistanceFeatureOfSizeUsage.EndPoint2 && odist3 < odist2))
                            {
                                odd = true;
                            }
                        }

                        if (odd)
                        {
                            if (assyfeat != null)
                            {
                                // Both evaluated sizes are stored, whichever axis was chosen.
                                assyfeat.EvaluatedSize = actClosedSlot.Width;
                                assyfeat.EvaluatedSizeLength = actClosedSlot.Length;

                                // Size change is checked on the chosen dimension:
                                // CanChangeSizeLength governs when the length faces measDir.
                                if ((widthIsCloser ? assyfeat.CanChangeSize : assyfeat.CanChangeSizeLength) | motionallowed)
                                {
                                    double nomSizeShiftedHalf = ((assyfeat.MaximumSize + assyfeat.MinimumSize) / 2 - selectedNomWidth) / 2;
                                    if (!widthIsCloser)
                                    {
                                        // Along the length the shift uses the length limits
                                        // against the nominal length held in selectedNomWidth.
                                        nomSizeShiftedHalf = ((assyfeat.MaximumSizeLength + assyfeat.MinimumSizeLength) / 2 - selectedNomWidth) / 2;
                                    }

                                    assyfeat.NominalShift += nomSizeShiftedHalf;

                                    theActPointMinimum = new GeoPoint();
                                    double restSize = assyfeat.MinimumSize / 2;
                                    if (!widthIsCloser)
                                    {
                                        restSize = assyfeat.MinimumSizeLength / 2;
                                    }

                                    // The minimum point lies half the lower limit of the chosen
                                    // dimension from the unshifted theActPoint along the + side.
                                    theActPointMinimum.XYZ(theActPoint.X + actWidthAxis.I * restSize, theActPoint.Y + actWidthAxis.J * restSize, theActPoint.Z + actWidthAxis.K * restSize);
                                    double distToEdge = restSize - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4;
                                    if (!widthIsCloser)
                                    {
                                        // Edge distances switch to the length limits the same way,
                                        // so the minimum movement still reduces to (lower limit −
                                        // nominal) / 2 of the chosen dimension.
                                        distToEdge = restSize - (assyfeat.MaximumSizeLength + assyfeat.MinimumSizeLength) / 4;
                                    }

                                    moveDistMin = assyfeat.MovementDistance + (assyfeat.MovementDistance < 0 ? -(distToEdge + nomSizeShiftedHalf) : (distToEdge + nomSizeShiftedHalf));
                                    theActPointMaximum = new GeoPoint();
                                    restSize = assyfeat.MaximumSize / 2;
                                    if (!widthIsCloser)
                                    {
                                        restSize = assyfeat.MaximumSizeLength / 2;
                                    }

                                    theActPointMaximum.XYZ(theActPoint.X + actWidthAxis.I * restSize, theActPoint.Y + actWidthAxis.J * restSize, theActPoint.Z + actWidthAxis.K * restSize);
                                    distToEdge = restSize - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4;
                                    if (!widthIsCloser)
                                    {
                                        distToEdge = restSize - (assyfeat.MaximumSizeLength + assyfeat.MinimumSizeLength) / 4;
                                    }

                                    moveDistMax = assyfeat.MovementDistance + (assyfeat.MovementDistance < 0 ? -(distToEdge + nomSizeShiftedHalf) : (distToEdge + nomSizeShiftedHalf));

                                    // Actual half size of the chosen dimension minus its mean half
                                    // size; together with the shift this is actual minus nominal
                                    // half size.
                                    distToEdge = (actClosedSlot.Width / 2 - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4);
                                    if (!widthIsCloser)
                                    {
                                        distToEdge = (actClosedSlot.Length / 2 - (assyfeat.MaximumSizeLength + assyfeat.MinimumSizeLength) / 4);
                                    }

                                    assyfeat.MovementDistance += assyfeat.MovementDistance < 0 ? -(distToEdge + nomSizeShiftedHalf) : (distToEdge + nomSizeShiftedHalf);
                                    ++assyfeat.ChainReferences;
                                    // Registers only the dimension of the chosen axis.
                                    TaCreateActuals.AddContributing(widthIsCloser ? assyfeat.SizeDimension : assyfeat.SizeDimensionLength, assyfeat);
                                }
                                else if (!(widthIsCloser ? assyfeat.CanChangeSize : assyfeat.CanChangeSizeLength))
                                {
                                    double nomSizeShiftedHalf = ((assyfeat.MaximumSize + assyfeat.MinimumSize) / 2 - selectedNomWidth) / 2;
                                    if (!widthIsCloser)
                                    {
                                        nomSizeShiftedHalf = ((assyfeat.MaximumSizeLength + assyfeat.MinimumSizeLength) / 2 - selectedNomWidth) / 2;
                                    }

                                    assyfeat.NominalShift += nomSizeShiftedHalf;

                                    // A quarter of the chosen dimension's tolerance band; with the
                                    // shift it reduces to upper limit minus nominal, halved.
                                    double distToEdge = (assyfeat.MaximumSize - assyfeat.MinimumSize) / 4;
                                    if (!widthIsCloser)
                                    {
                                        distToEdge = (assyfeat.MaximumSizeLength - assyfeat.MinimumSizeLength) / 4;
                                    }

                                    assyfeat.MovementDistance += assyfeat.MovementDistance < 0 && type == TaComputeType.Minimum || assyfeat.MovementDistance >= 0 && type == TaComputeType.Maximum ? -(distToEdge + nomSizeShiftedHalf) : (distToEdge + nomSizeShiftedHalf);
                                    ++assyfeat.ChainReferences;
                                    // This fixed-size branch also registers the chosen dimension,
                                    // which the fixed-size branches of the other feature types in
                                    // this path do not do.
                                    TaCreateActuals.AddContributing(widthIsCloser ? assyfeat.SizeDimension : assyfeat.SizeDimensionLength, assyfeat);
                                }
                            }

                            // theActPoint moves by the actual half size, unclamped, along the +
                            // side of the chosen axis.
                            theActPoint.XYZ(theActPoint.X + actWidthAxis.I * widthSide1, theActPoint.Y + actWidthAxis.J * widthSide1, theActPoint.Z + actWidthAxis.K * widthSide1);
                        }
                        else
                        {
                            if (assyfeat != null)
                            {
                                assyfeat.EvaluatedSize = actClosedSlot.Width;
                                assyfeat.EvaluatedSizeLength = actClosedSlot.Length;

                                if ((widthIsCloser ? assyfeat.CanChangeSize : assyfeat.CanChangeSizeLength) | motionallowed)
                                {
                                    double nomSizeShiftedHalf = ((assyfeat.MaximumSize + assyfeat.MinimumSize) / 2 - selectedNomWidth) / 2;

                                    if (!widthIsCloser)
                                    {
                                        nomSizeShiftedHalf = ((assyfeat.MaximumSizeLength + assyfeat.MinimumSizeLength) / 2 - selectedNomWidth) / 2;
                                    }

                                    assyfeat.NominalShift += nomSizeShiftedHalf;

                                    theActPointMinimum = new GeoPoint();
                                    double restSize = assyfeat.MinimumSize / 2;
                                    if (!widthIsCloser)
                                    {
                                        restSize = assyfeat.MinimumSizeLength / 2;
                                    }

                                    // Mirror of the odd branch: the minimum and maximum points lie
                                    // on the − side of the chosen axis.
                                    theActPointMinimum.XYZ(theActPoint.X - actWidthAxis.I * restSize, theActPoint.Y - actWidthAxis.J * restSize, theActPoint.Z - actWidthAxis.K * restSize);
                                    double distToEdge = restSize - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4;

                                    if (!widthIsCloser)
                                    {
                                        distToEdge = restSize - (assyfeat.MaximumSizeLength + assyfeat.MinimumSizeLength) / 4;
                                    }

                                    moveDistMin = assyfeat.MovementDistance + (assyfeat.MovementDistance < 0 ? -(distToEdge + nomSizeShiftedHalf) : (distToEdge + nomSizeShiftedHalf));
                                    theActPointMaximum = new GeoPoint();
                                    restSize = assyfeat.MaximumSize / 2;

                                    if (!widthIsCloser)
                                    {
                                        restSize = assyfeat.MaximumSizeLength / 2;
                                    }

                                    theActPointMaximum.XYZ(theActPoint.X - actWidthAxis.I * restSize, theActPoint.Y - actWidthAxis.J * restSize, theActPoint.Z - actWidthAxis.K * restSize);
                                    distToEdge = restSize - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4;
                                    if (!widthIsCloser)
                                    {
                                        distToEdge = restSize - (assyfeat.MaximumSizeLength + assyfeat.MinimumSizeLength) / 4;
                                    }

                                    moveDistMax = assyfeat.MovementDistance + (assyfeat.MovementDistance < 0 ? -(distToEdge + nomSizeShiftedHalf) : (distToEdge + nomSizeShiftedHalf));

                                    distToEdge = (actClosedSlot.Width / 2 - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4);
                                    if (!widthIsCloser)
                                    {
                                        distToEdge = (actClosedSlot.Length / 2 - (assyfeat.MaximumSizeLength + assyfeat.MinimumSizeLength) / 4);
                                    }

                                    assyfeat.MovementDistance += assyfeat.MovementDistance < 0 ? -(distToEdge + nomSizeShiftedHalf) : (distToEdge + nomSizeShiftedHalf);
                                    ++assyfeat.ChainReferences;
                                    // As in the odd branch, the motion branch registers only the
                                    // chosen dimension.
                                    TaCreateActuals.AddContributing(widthIsCloser ? assyfeat.SizeDimension : assyfeat.SizeDimensionLength, assyfeat);
                                }
                                else if (!(widthIsCloser ? assyfeat.CanChangeSize : assyfeat.CanChangeSizeLength))
                                {
                                    double nomSizeShiftedHalf = ((assyfeat.MaximumSize + assyfeat.MinimumSize) / 2 - selectedNomWidth) / 2;
                                    if (!widthIsCloser)
                                    {
                                        nomSizeShiftedHalf = ((assyfeat.MaximumSizeLength + assyfeat.MinimumSizeLength) / 2 - selectedNomWidth) / 2;
                                    }

                                    assyfeat.NominalShift += nomSizeShiftedHalf;

                                    double distToEdge = (assyfeat.MaximumSize - assyfeat.MinimumSize) / 4;
                                    if (!widthIsCloser)
                                    {
                                        distToEdge = (assyfeat.MaximumSizeLength - assyfeat.MinimumSizeLength) / 4;
                                    }

                                    assyfeat.MovementDistance += assyfeat.MovementDistance < 0 && type == TaComputeType.Minimum || assyfeat.MovementDistance >= 0 && type == TaComputeType.Maximum ? -(distToEdge + nomSizeShiftedHalf) : (distToEdge + nomSizeShiftedHalf);
                                    ++assyfeat.ChainReferences;
                                    TaCreateActuals.AddContributing(widthIsCloser ? assyfeat.SizeDimension : assyfeat.SizeDimensionLength, assyfeat);
                                }
                            }

                            // theActPoint moves by the actual half size along the − side of the
                            // chosen axis.
                            theActPoint.XYZ(theActPoint.X - actWidthAxis.I * widthSide1, theActPoint.Y - actWidthAxis.J * widthSide1, theActPoint.Z - actWidthAxis.K * widthSide1);
                        }
                    }
                    else if (feature is GdtSimpleCylinder)
                    {
                        GdtSimpleCylinder simpCylinder = feature as GdtSimpleCylinder;
                        // The nominal cylinder is read first; its axis gives the reference side
                        // direction before the actual cylinder replaces it.
                        GeoCylinder nomCylinder = simpCylinder.GetNomCylinder();

                        // The end-point selection runs only when the static enhancement flag on
                        // TaCreateActuals and the measurement's DoOrientations are both set;
                        // otherwise theActPoint enters the side shift as passed.
                        if (TaCreateActuals.SW2010Enhancements && _measurement.DoOrientations)
                        {
                            // Only these two cylinder kinds expose top and bottom planes; any
                            // other cylinder type skips the end selection.
                            if ((feature is GdtCylinder) || (feature is GdtBestfitCylinder))
                            {
                                GeoCylinder actCylinder = simpCylinder.GetActCylinder();
                                GeoUnitVector axis2 = new GeoUnitVector(actCylinder.I, actCylinder.J, actCylinder.K);
                                GeoPoint centerPoint = new GeoPoint(actCylinder.X, actCylinder.Y, actCylinder.Z);

                                GeoLine axis = new GeoLine();
                                axis.XYZIJK(actCylinder.X, actCylinder.Y, actCylinder.Z, actCylinder.I, actCylinder.J, actCylinder.K);
                                GeoPointCollection iPoints = new GeoPointCollection();
                                GeoPlane bestfitBottom = new GeoPlane();
                                GeoPlane bestfitTop = new GeoPlane();
                                // Both kinds supply nominal top and bottom planes, which are
                                // intersected with the actual axis line.
                                if (feature is GdtBestfitCylinder)
                                {
                                    GdtBestfitCylinder bfCyl = feature as GdtBestfitCylinder;
                                    bestfitBottom = bfCyl.GetNomBottom();
                                    bestfitTop = bfCyl.GetNomTop();
                                }
                                else if (feature is GdtCylinder)
                                {
                                    GdtCylinder cyl = feature as GdtCylinder;
                                    bestfitBottom = cyl.GetNomBottom();
                                    bestfitTop = cyl.GetNomTop();
                                }
                                // A null intersection falls back to the actual centre point
                                // through ??, so both list entries are non-null.
                                GeoPoint iPointBottom = GeoPoint.Intersect(axis, bestfitBottom) ?? centerPoint;
                                GeoPoint iPointTop = GeoPoint.Intersect(axis, bestfitTop) ?? centerPoint;
                                iPoints.Add(iPointTop);
                                iPoints.Add(iPointBottom);

                                // The two end points are ranked by their dot product with the
                                // measurement's own direction from a clone of otherPoint; since
                                // the start point is shared, only their order along that direction
                                // matters.
                                GeoPoint widthTestPoint = otherPoint.Clone() as GeoPoint;
                                GeoVector measDir2 = new GeoVector(_measurement.Direction.I, _measurement.Direction.J, _measurement.Direction.K);

                                // Sentinel bounds: any finite dot product replaces both on the
                                // first point, so minDotPoint and maxDotPoint are set as soon as
                                // one point is compared.
                                double minDot = 1e100;
                                double maxDot = -1e100;
                                GeoPoint minDotPoint = null;
                                GeoPoint maxDotPoint = null;
                                foreach (GeoPoint point in iPoints)
                                {
                                    GeoPoint widthIPoint = point;
                                    GeoVector widthIPointVector = new GeoVector(widthTestPoint, widthIPoint);
                                    double val = measDir2.Dot(widthIPointVector);
                                    if (val > maxDot)
                                    {
                                        maxDot = val;
                                        maxDotPoint = point;
                                    }
                                    if (val < minDot)
                                    {
                                        minDot = val;
                                        minDotPoint = point;
                                    }
                                }
                                // A Maximum computation takes the end farthest along the direction
                                // and a Minimum one the nearest; any other type leaves theActPoint
                                // unchanged.
                                if (type == TaComputeType.Maximum)
                                {
                                    theActPoint.XYZ(maxDotPoint.X, maxDotPoint.Y, maxDotPoint.Z);
                                }
                                else if (type == TaComputeType.Minimum)
                                {
                                    theActPoint.XYZ(minDotPoint.X, minDotPoint.Y, minDotPoint.Z);
                                }
                            }
                        }

                        GeoVector nomAxis = new GeoVector(nomCylinder.I, nomCylinder.J, nomCylinder.K);
                        // The side direction is the part of measDir perpendicular to the nominal
                        // axis, made canonical as in the circle case below.
                        GeoVector nomVector = nomAxis.Cross(measDir).Cross(nomAxis);
                        GeoUnitVector normalizedRest = new GeoUnitVector(nomVector.I, nomVector.J, nomVector.K);
                        double testDot1 = normalizedRest.Dot(new GeoUnitVector(1.0, 0.0, 0.0));
                        double testDot2 = normalizedRest.Dot(new GeoUnitVector(0.0, 1.0, 0.0));
                        double testDot3 = normalizedRest.Dot(new GeoUnitVector(0.0, 0.0, 1.0));
                        // The same sign rule as for the circle: the largest global component is
                        // made positive, with the Z test as the fallback.
                        if (Math.Abs(testDot1) > Math.Abs(testDot2) && Math.Abs(testDot1) > Math.Abs(testDot3))
                        {
                            if (normalizedRest.Dot(new GeoUnitVector(1.0, 0.0, 0.0)) < 0.0) { normalizedRest.IJK(normalizedRest.I * -1, normalizedRest.J * -1, normalizedRest.K * -1); }
                        }
                        else if (Math.Abs(testDot2) > Math.Abs(testDot1) && Math.Abs(testDot2) > Math.Abs(testDot3))
                        {
                            if (normalizedRest.Dot(new GeoUnitVector(0.0, 1.0, 0.0)) < 0.0) { normalizedRest.IJK(normalizedRest.I * -1, normalizedRest.J * -1, normalizedRest.K * -1); }
                        }
                        else if (normalizedRest.Dot(new GeoUnitVector(0.0, 0.0, 1.0)) < 0.0) { normalizedRest.IJK(normalizedRest.I * -1, normalizedRest.J * -1, normalizedRest.K * -1); }
                        nomVector.IJK(normalizedRest.I, normalizedRest.J, normalizedRest.K);

                        // The nominal diameter is read before nomCylinder is replaced by the
                        // actual cylinder on the next line.
                        double selectedNomSize = nomCylinder.R * 2;

                        nomCylinder = simpCylinder.GetActCylinder();

                        GeoVector actAxis = new GeoVector(nomCylinder.I, nomCylinder.J, nomCylinder.K);
                        GeoVector actVector = actAxis.Cross(measDir).Cross(actAxis);
                        // The actual side direction is turned to agree with the canonical nominal
                        // one.
                        if (actVector.Dot(nomVector) < 0.0) { actVector.IJK(actVector.I * -1, actVector.J * -1, actVector.K * -1); }
                        GeoUnitVector normalizedRestAct = new GeoUnitVector(actVector.I, actVector.J, actVector.K);

                        double odist1 = Math.Abs(measDir.Dot(new GeoVector(theActPoint, otherPoint)));

                        // Trial points one actual radius to either side of this nominal end point
                        // decide the side as in the circle case.
                        double odist2 = Math.Abs(measDir.Dot(new GeoVector(new GeoPoint(thisPointNominal.X + normalizedRestAct.I * nomCylinder.R, thisPointNominal.Y + normalizedRestAct.J * nomCylinder.R, thisPointNominal.Z + normalizedRestAct.K * nomCylinder.R), otherPointNominal)));

                        double odist3 = Math.Abs(measDir.Dot(new GeoVector(new GeoPoint(thisPointNominal.X - normalizedRestAct.I * nomCylinder.R, thisPointNominal.Y - normalizedRestAct.J * nomCylinder.R, thisPointNominal.Z - normalizedRestAct.K * nomCylinder.R), otherPointNominal)));

                        bool odd = false;
                        if (orthDist < 1e-5)
                        {
                            if (usage == GdtDistanceFeatureOfSizeUsage.EndPoint2)
                            {
                                odd = true;
                            }
                        }
                        else
                        {
                            // EndPoint1 takes the side nearer the other end and EndPoint2 the
                            // farther; ties and other usage values give the − side.
                            if ((usage == GdtDistanceFeatureOfSizeUsage.EndPoint1 && odist2 < odist3) || (usage == GdtDistanceFeatureOfSizeUsage.EndPoint2 && odist3 < odist2))
                            {
                                odd = true;
                            }
                        }

                        if (odd)
                        {
                            // The side offset is the actual radius, clamped into half the
                            // tolerance limits when an assembly feature is present.
                            double actSize = nomCylinder.R;
                            if (assyfeat != null)
                            {
                                if (actSize < assyfeat.MinimumSize / 2)
                                {
                                    actSize = assyfeat.MinimumSize / 2;
                                }
                                if (actSize > assyfeat.MaximumSize / 2)
                                {
                                    actSize = assyfeat.MaximumSize / 2;
                                }
                                // EvaluatedSize holds the clamped diameter.
                                assyfeat.EvaluatedSize = actSize * 2;

                                if (assyfeat.CanChangeSize | motionallowed)
                                {
                                    double nomSizeShiftedHalf = ((assyfeat.MaximumSize + assyfeat.MinimumSize) / 2 - selectedNomSize) / 2;
                                    assyfeat.NominalShift += nomSizeShiftedHalf;

                                    theActPointMinimum = new GeoPoint();
                                    double sideHeight = assyfeat.MinimumSize / 2;
                                    // Minimum and maximum points are placed from the unshifted
                                    // theActPoint, which may already be the chosen end point from
                                    // above.
                                    theActPointMinimum.XYZ(theActPoint.X + normalizedRestAct.I * sideHeight, theActPoint.Y + normalizedRestAct.J * sideHeight, theActPoint.Z + normalizedRestAct.K * sideHeight);
                                    double distToEdge = (assyfeat.MinimumSize / 2) - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4;
                                    moveDistMin = assyfeat.MovementDistance + (assyfeat.MovementDistance < 0 ? -(distToEdge + nomSizeShiftedHalf) : distToEdge + nomSizeShiftedHalf);
                                    theActPointMaximum = new GeoPoint();
                                    sideHeight = assyfeat.MaximumSize / 2;
                                    theActPointMaximum.XYZ(theActPoint.X + normalizedRestAct.I * sideHeight, theActPoint.Y + normalizedRestAct.J * sideHeight, theActPoint.Z + normalizedRestAct.K * sideHeight);
                                    distToEdge = (assyfeat.MaximumSize / 2) - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4;
                                    moveDistMax = assyfeat.MovementDistance + (assyfeat.MovementDistance < 0 ? -(distToEdge + nomSizeShiftedHalf) : distToEdge + nomSizeShiftedHalf);
                                    distToEdge = (nomCylinder.R - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4);
                                    // Sign-following increment of actual radius minus nominal
                                    // radius, applied after moveDistMin and moveDistMax.
                                    assyfeat.MovementDistance += assyfeat.MovementDistance < 0 ? -(distToEdge + nomSizeShiftedHalf) : distToEdge + nomSizeShiftedHalf;
                                    ++assyfeat.ChainReferences;
                                    TaCreateActuals.AddContributing(assyfeat.SizeDimension, assyfeat);
                                }
                                else if (!assyfeat.CanChangeSize)
                                {
                                    double nomSizeShiftedHalf = ((assyfeat.MaximumSize + assyfeat.MinimumSize) / 2 - selectedNomSize) / 2;
                                    assyfeat.NominalShift += nomSizeShiftedHalf;

                                    double distToEdge = (assyfeat.MaximumSize - assyfeat.MinimumSize) / 4;
                                    // Fixed size: the quarter band plus shift reduces to half
                                    // MaximumSize minus half the nominal diameter, signed by
                                    // MovementDistance and type.
                                    assyfeat.MovementDistance += assyfeat.MovementDistance < 0 && type == TaComputeType.Minimum || assyfeat.MovementDistance >= 0 && type == TaComputeType.Maximum ? -(distToEdge + nomSizeShiftedHalf) : (distToEdge + nomSizeShiftedHalf);
                                    ++assyfeat.ChainReferences;
                                }
                            }

                            // Moves theActPoint by the clamped radius along the + side.
                            theActPoint.XYZ(theActPoint.X + normalizedRestAct.I * actSize, theActPoint.Y + normalizedRestAct.J * actSize, theActPoint.Z + normalizedRestAct.K * actSize);
                        }
                        else
                        {
                            // Mirror of the odd branch on the − side.
                            double actSize = nomCylinder.R;
                            if (assyfeat != null)
                            {
                                if (actSize < assyfeat.MinimumSize / 2)
                                {
                                    actSize = assyfeat.MinimumSize / 2;
                                }
                                if (actSize > assyfeat.MaximumSize / 2)
                                {
                                    actSize = assyfeat.MaximumSize / 2;
                                }
                                assyfeat.EvaluatedSize = actSize * 2;

                                if (assyfeat.CanChangeSize | motionallowed)
                                {
                                    double nomSizeShiftedHalf = ((assyfeat.MaximumSize + assyfeat.MinimumSize) / 2 - selectedNomSize) / 2;
                                    assyfeat.NominalShift += nomSizeShiftedHalf;

                                    theActPointMinimum = new GeoPoint();
                                    double sideHeight = assyfeat.MinimumSize / 2;
                                    theActPointMinimum.XYZ(theActPoint.X - normalizedRestAct.I * sideHeight, theActPoint.Y - normalizedRestAct.J * sideHeight, theActPoint.Z - normalizedRestAct.K * sideHeight);
                                    double distToEdge = (assyfeat.MinimumSize / 2) - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4;
                                    moveDistMin = assyfeat.MovementDistance + (assyfeat.MovementDistance < 0 ? -(distToEdge + nomSizeShiftedHalf) : distToEdge + nomSizeShiftedHalf);
                                    theActPointMaximum = new GeoPoint();
                                    sideHeight = assyfeat.MaximumSize / 2;
                                    theActPointMaximum.XYZ(theActPoint.X - normalizedRestAct.I * sideHeight, theActPoint.Y - normalizedRestAct.J * sideHeight, theActPoint.Z - normalizedRestAct.K * sideHeight);
                                    distToEdge = (assyfeat.MaximumSize / 2) - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4;
                                    moveDistMax = assyfeat.MovementDistance + (assyfeat.MovementDistance < 0 ? -(distToEdge + nomSizeShiftedHalf) : distToEdge + nomSizeShiftedHalf);
                                    distToEdge = (nomCylinder.R - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4);
                                    assyfeat.MovementDistance += assyfeat.MovementDistance < 0 ? -(distToEdge + nomSizeShiftedHalf) : distToEdge + nomSizeShiftedHalf;
                                    ++assyfeat.ChainReferences;
                                    TaCreateActuals.AddContributing(assyfeat.SizeDimension, assyfeat);
                                }
                                else if (!assyfeat.CanChangeSize)
                                {
                                    double nomSizeShiftedHalf = ((assyfeat.MaximumSize + assyfeat.MinimumSize) / 2 - selectedNomSize) / 2;
                                    assyfeat.NominalShift += nomSizeShiftedHalf;

                                    double distToEdge = (assyfeat.MaximumSize - assyfeat.MinimumSize) / 4;
                                    assyfeat.MovementDistance += assyfeat.MovementDistance < 0 && type == TaComputeType.Minimum || assyfeat.MovementDistance >= 0 && type == TaComputeType.Maximum ? -(distToEdge + nomSizeShiftedHalf) : (distToEdge + nomSizeShiftedHalf);
                                    ++assyfeat.ChainReferences;
                                }
                            }

                            // Moves theActPoint by the clamped radius along the − side.
                            theActPoint.XYZ(theActPoint.X - normalizedRestAct.I * actSize, theActPoint.Y - normalizedRestAct.J * actSize, theActPoint.Z - normalizedRestAct.K * actSize);
                        }
                    }
                    else if (feature is GdtSimpleEllipse)
                    {
                        GdtSimpleEllipse simpEllipse = feature as GdtSimpleEllipse;
                        GeoEllipse nomEllipse = simpEllipse.GetNomEllipse();
                        // selectedNomWidth comes from the nominal ellipse before it is replaced by
                        // the actual one; all later geometry uses the actual ellipse.
                        double selectedNomWidth = nomEllipse.Width;

                        nomEllipse = simpEllipse.GetActEllipse();
                        GeoVector widthAxis = new GeoVector(nomEllipse.I, nomEllipse.J, nomEllipse.K);
                        GeoVector longitudeAxis = new GeoVector(nomEllipse.LongitudeI, nomEllipse.LongitudeJ, nomEllipse.LongitudeK);

                        // The width direction is the actual ellipse's I,J,K crossed with its
                        // length axis.
                        widthAxis = widthAxis.Cross(longitudeAxis);
                        GeoUnitVector actWidthAxis = new GeoUnitVector(widthAxis.I, widthAxis.J, widthAxis.K);

                        double orthDist1 = Math.Abs(measDir.Dot(new GeoVector(theActPoint, otherPoint)));

                        // Trial points one actual half width to either side of this nominal end
                        // point decide the side.
                        double orthDist2 = Math.Abs(measDir.Dot(new GeoVector(new GeoPoint(thisPointNominal.X + actWidthAxis.I * nomEllipse.Width / 2, thisPointNominal.Y + actWidthAxis.J * nomEllipse.Width / 2, thisPointNominal.Z + actWidthAxis.K * nomEllipse.Width / 2), otherPointNominal)));
                        double orthDist3 = Math.Abs(measDir.Dot(new GeoVector(new GeoPoint(thisPointNominal.X - actWidthAxis.I * nomEllipse.Width / 2, thisPointNominal.Y - actWidthAxis.J * nomEllipse.Width / 2, thisPointNominal.Z - actWidthAxis.K * nomEllipse.Width / 2), otherPointNominal)));

                        bool odd = false;
                        if (orthDist < 1e-5)
                        {
                            if (usage == GdtDistanceFeatureOfSizeUsage.EndPoint2)
                            {
                                odd = true;
                            }
                        }
                        else
                        {
                            if ((usage == GdtDistanceFeatureOfSizeUsage.EndPoint1 && orthDist2 < orthDist3) || (usage == GdtDistanceFeatureOfSizeUsage.EndPoint2 && orthDist3 < orthDist2))
                            {
                                odd = true;
                            }
                        }

                        if (odd)
                        {
                            if (assyfeat != null)
                            {
                                // Width and length are both stored, though only the width limits
                                // enter the formulas below.
                                assyfeat.EvaluatedSize = nomEllipse.Width;
                                assyfeat.EvaluatedSizeLength = nomEllipse.Length;

                                // The shift here is the actual half width without clamping to the
                                // limits, unlike the circle and cylinder cases.
                                if (assyfeat.CanChangeSize | motionallowed)
                                {
                                    double nomSizeShiftedHalf = ((assyfeat.MaximumSize + assyfeat.MinimumSize) / 2 - selectedNomWidth) / 2;
                                    assyfeat.NominalShift += nomSizeShiftedHalf;

                                    theActPointMinimum = new GeoPoint();
                                    double restSize = assyfeat.MinimumSize / 2;
                                    theActPointMinimum.XYZ(theActPoint.X + actWidthAxis.I * restSize, theActPoint.Y + actWidthAxis.J * restSize, theActPoint.Z + actWidthAxis.K * restSize);
                                    double distToEdge = (assyfeat.MinimumSize / 2) - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4;
                                    moveDistMin = assyfeat.MovementDistance + (assyfeat.MovementDistance < 0 ? -(distToEdge + nomSizeShiftedHalf) : (distToEdge + nomSizeShiftedHalf));
                                    theActPointMaximum = new GeoPoint();
                                    restSize = assyfeat.MaximumSize / 2;
                                    theActPointMaximum.XYZ(theActPoint.X + actWidthAxis.I * restSize, theActPoint.Y + actWidthAxis.J * restSize, theActPoint.Z + actWidthAxis.K * restSize);
                                    distToEdge = (assyfeat.MaximumSize / 2) - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4;
                                    moveDistMax = assyfeat.MovementDistance + (assyfeat.MovementDistance < 0 ? -(distToEdge + nomSizeShiftedHalf) : (distToEdge + nomSizeShiftedHalf));

                                    // Actual half width minus mean half width plus shift,
                                    // following the sign of MovementDistance.
                                    distToEdge = (nomEllipse.Width / 2 - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4);
                                    assyfeat.MovementDistance += assyfeat.MovementDistance < 0 ? -(distToEdge + nomSizeShiftedHalf) : (distToEdge + nomSizeShiftedHalf);
                                    ++assyfeat.ChainReferences;
                                    TaCreateActuals.AddContributing(assyfeat.SizeDimension, assyfeat);
                                }
                                else if (!assyfeat.CanChangeSize)
                                {
                                    double nomSizeShiftedHalf = ((assyfeat.MaximumSize + assyfeat.MinimumSize) / 2 - selectedNomWidth) / 2;
                                    assyfeat.NominalShift += nomSizeShiftedHalf;

                                    double distToEdge = (assyfeat.MaximumSize - assyfeat.MinimumSize) / 4;
                                    // Fixed size: upper half width minus nominal half width,
                                    // signed by MovementDistance and type.
                                    assyfeat.MovementDistance += assyfeat.MovementDistance < 0 && type == TaComputeType.Minimum || assyfeat.MovementDistance >= 0 && type == TaComputeType.Maximum ? -(distToEdge + nomSizeShiftedHalf) : (distToEdge + nomSizeShiftedHalf);
                                    ++assyfeat.ChainReferences;
                                }
                            }

                            // Moves theActPoint by the actual half width along the + side.
                            theActPoint.XYZ(theActPoint.X + actWidthAxis.I * nomEllipse.Width / 2, theActPoint.Y + actWidthAxis.J * nomEllipse.Width / 2, theActPoint.Z + actWidthAxis.K * nomEllipse.Width / 2);
                        }
                        else
                        {
                            if (assyfeat != null)
                            {
                                assyfeat.EvaluatedSize = nomEllipse.Width;
                                assyfeat.EvaluatedSizeLength = nomEllipse.Length;

                                if (assyfeat.CanChangeSize | motionallowed)
                                {
                                    double nomSizeShiftedHalf = ((assyfeat.MaximumSize + assyfeat.MinimumSize) / 2 - selectedNomWidth) / 2;
                                    assyfeat.NominalShift += nomSizeShiftedHalf;

                                    theActPointMinimum = new GeoPoint();
                                    double restSize = assyfeat.MinimumSize / 2;
                                    theActPointMinimum.XYZ(theActPoint.X - actWidthAxis.I * restSize, theActPoint.Y - actWidthAxis.J * restSize, theActPoint.Z - actWidthAxis.K * restSize);
                                    double distToEdge = (assyfeat.MinimumSize / 2) - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4;
                                    moveDistMin = assyfeat.MovementDistance + (assyfeat.MovementDistance < 0 ? -(distToEdge + nomSizeShiftedHalf) : (distToEdge + nomSizeShiftedHalf));
                                    theActPointMaximum = new GeoPoint();
                                    restSize = assyfeat.MaximumSize / 2;
                                    theActPointMaximum.XYZ(theActPoint.X - actWidthAxis.I * restSize, theActPoint.Y - actWidthAxis.J * restSize, theActPoint.Z - actWidthAxis.K * restSize);
                                    distToEdge = (assyfeat.MaximumSize / 2) - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4;
                                    moveDistMax = assyfeat.MovementDistance + (assyfeat.MovementDistance < 0 ? -(distToEdge + nomSizeShiftedHalf) : (distToEdge + nomSizeShiftedHalf));

                                    distToEdge = (nomEllipse.Width / 2 - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4);
                                    assyfeat.MovementDistance += assyfeat.MovementDistance < 0 ? -(distToEdge + nomSizeShiftedHalf) : (distToEdge + nomSizeShiftedHalf);
                                    ++assyfeat.ChainReferences;
                                    TaCreateActuals.AddContributing(assyfeat.SizeDimension, assyfeat);
                                }
                                else if (!assyfeat.CanChangeSize)
                                {
                                    double nomSizeShiftedHalf = ((assyfeat.MaximumSize + assyfeat.MinimumSize) / 2 - selectedNomWidth) / 2;
                                    assyfeat.NominalShift += nomSizeShiftedHalf;

                                    double distToEdge = (assyfeat.MaximumSize - assyfeat.MinimumSize) / 4;
                                    assyfeat.MovementDistance += assyfeat.MovementDistance < 0 && type == TaComputeType.Minimum || assyfeat.MovementDistance >= 0 && type == TaComputeType.Maximum ? -(distToEdge + nomSizeShiftedHalf) : (distToEdge + nomSizeShiftedHalf);
                                    ++assyfeat.ChainReferences;
                                }
                            }

                            // Moves theActPoint by the actual half width along the − side.
                            theActPoint.XYZ(theActPoint.X - actWidthAxis.I * nomEllipse.Width / 2, theActPoint.Y - actWidthAxis.J * nomEllipse.Width / 2, theActPoint.Z - actWidthAxis.K * nomEllipse.Width / 2);
                        }
                    }
                    else if (feature is GdtSimpleSphere)
                    {
                        GdtSimpleSphere simpSphere = feature as GdtSimpleSphere;
                        GeoSphere nomSphere = simpSphere.GetNomSphere();
                        // The nominal diameter is read before the actual sphere replaces it.
                        double selectedNomSize = nomSphere.R * 2;

                        nomSphere = simpSphere.GetActSphere();
                        // A sphere has no axis, so the side direction is measDir itself, not made
                        // canonical; the + side therefore depends on which way measDir points.
                        GeoUnitVector normalizedRestAct = new GeoUnitVector(measDir.I, measDir.J, measDir.K);

                        double odist1 = Math.Abs(measDir.Dot(new GeoVector(theActPoint, otherPoint)));

                        // Trial points one actual radius along measDir to either side of this
                        // nominal end point decide the side.
                        double odist2 = Math.Abs(measDir.Dot(new GeoVector(new GeoPoint(thisPointNominal.X + normalizedRestAct.I * nomSphere.R, thisPointNominal.Y + normalizedRestAct.J * nomSphere.R, thisPointNominal.Z + normalizedRestAct.K * nomSphere.R), otherPointNominal)));

                        double odist3 = Math.Abs(measDir.Dot(new GeoVector(new GeoPoint(thisPointNominal.X - normalizedRestAct.I * nomSphere.R, thisPointNominal.Y - normalizedRestAct.J * nomSphere.R, thisPointNominal.Z - normalizedRestAct.K * nomSphere.R), otherPointNominal)));

                        bool odd = false;
                        if (orthDist < 1e-5)
                        {
                            if (usage == GdtDistanceFeatureOfSizeUsage.EndPoint2)
                            {
                                odd = true;
                            }
                        }
                        else
                        {
                            // EndPoint1 takes the side nearer the other end and EndPoint2 the
                            // farther; ties and other usage values give the − side.
                            if ((usage == GdtDistanceFeatureOfSizeUsage.EndPoint1 && odist2 < odist3) || (usage == GdtDistanceFeatureOfSizeUsage.EndPoint2 && odist3 < odist2))
                            {
                                odd = true;
                            }
                        }

                        if (odd)
                        {
                            // The side offset is the actual radius clamped into half the tolerance
                            // limits; EvaluatedSize then holds the clamped diameter.
                            double actSize = nomSphere.R;
                            if (assyfeat != null)
                            {
                                if (actSize < assyfeat.MinimumSize / 2)
                                {
                                    actSize = assyfeat.MinimumSize / 2;
                                }
                                if (actSize > assyfeat.MaximumSize / 2)
                                {
                                    actSize = assyfeat.MaximumSize / 2;
                                }
                                assyfeat.EvaluatedSize = actSize * 2;

                                if (assyfeat.CanChangeSize | motionallowed)
                                {
                                    double nomSizeShiftedHalf = ((assyfeat.MaximumSize + assyfeat.MinimumSize) / 2 - selectedNomSize) / 2;
                                    assyfeat.NominalShift += nomSizeShiftedHalf;

                                    theActPointMinimum = new GeoPoint();
                                    double sideHeight = assyfeat.MinimumSize / 2;
                                    theActPointMinimum.XYZ(theActPoint.X + normalizedRestAct.I * sideHeight, theActPoint.Y + normalizedRestAct.J * sideHeight, theActPoint.Z + normalizedRestAct.K * sideHeight);
                                    double distToEdge = (assyfeat.MinimumSize / 2) - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4;
                                    // Sign-following minimum movement, reducing in magnitude to
                                    // (MinimumSize − nominal) / 2.
                                    moveDistMin = assyfeat.MovementDistance + (assyfeat.MovementDistance < 0 ? -(distToEdge + nomSizeShiftedHalf) : distToEdge + nomSizeShiftedHalf);
                                    theActPointMaximum = new GeoPoint();
                                    sideHeight = assyfeat.MaximumSize / 2;
                                    theActPointMaximum.XYZ(theActPoint.X + normalizedRestAct.I * sideHeight, theActPoint.Y + normalizedRestAct.J * sideHeight, theActPoint.Z + normalizedRestAct.K * sideHeight);
                                    distToEdge = (assyfeat.MaximumSize / 2) - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4;
                                    moveDistMax = assyfeat.MovementDistance + (assyfeat.MovementDistance < 0 ? -(distToEdge + nomSizeShiftedHalf) : distToEdge + nomSizeShiftedHalf);
                                    distToEdge = (nomSphere.R - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4);
                                    assyfeat.MovementDistance += assyfeat.MovementDistance < 0 ? -(distToEdge + nomSizeShiftedHalf) : distToEdge + nomSizeShiftedHalf;
                                    ++assyfeat.ChainReferences;
                                    TaCreateActuals.AddContributing(assyfeat.SizeDimension, assyfeat);
                                }
                                else if (!assyfeat.CanChangeSize)
                                {
                                    double nomSizeShiftedHalf = ((assyfeat.MaximumSize + assyfeat.MinimumSize) / 2 - selectedNomSize) / 2;
                                    assyfeat.NominalShift += nomSizeShiftedHalf;

                                    double distToEdge = (assyfeat.MaximumSize - assyfeat.MinimumSize) / 4;
                                    assyfeat.MovementDistance += assyfeat.MovementDistance < 0 && type == TaComputeType.Minimum || assyfeat.MovementDistance >= 0 && type == TaComputeType.Maximum ? -(distToEdge + nomSizeShiftedHalf) : (distToEdge + nomSizeShiftedHalf);
                                    ++assyfeat.ChainReferences;
                                }
                            }

                            // Moves theActPoint by the clamped radius along measDir.
                            theActPoint.XYZ(theActPoint.X + normalizedRestAct.I * actSize, theActPoint.Y + normalizedRestAct.J * actSize, theActPoint.Z + normalizedRestAct.K * actSize);
                        }
                        else
                        {
                            // Mirror of the odd branch, moving against measDir.
                            double actSize = nomSphere.R;
                            if (assyfeat != null)
                            {
                                if (actSize < assyfeat.MinimumSize / 2)
                                {
                                    actSize = assyfeat.MinimumSize / 2;
                                }
                                if (actSize > assyfeat.MaximumSize / 2)
                                {
                                    actSize = assyfeat.MaximumSize / 2;
                                }
                                assyfeat.EvaluatedSize = actSize * 2;

                                if (assyfeat.CanChangeSize | motionallowed)
                                {
                                    double nomSizeShiftedHalf = ((assyfeat.MaximumSize + assyfeat.MinimumSize) / 2 - selectedNomSize) / 2;
                                    assyfeat.NominalShift += nomSizeShiftedHalf;

                                    theActPointMinimum = new GeoPoint();
                                    double sideHeight = assyfeat.MinimumSize / 2;
                                    theActPointMinimum.XYZ(theActPoint.X - normalizedRestAct.I * sideHeight, theActPoint.Y - normalizedRestAct.J * sideHeight, theActPoint.Z - normalizedRestAct.K * sideHeight);
                                    double distToEdge = (assyfeat.MinimumSize / 2) - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4;
                                    moveDistMin = assyfeat.MovementDistance + (assyfeat.MovementDistance < 0 ? -(distToEdge + nomSizeShiftedHalf) : distToEdge + nomSizeShiftedHalf);
                                    theActPointMaximum = new GeoPoint();
                                    sideHeight = assyfeat.MaximumSize / 2;
                                    theActPointMaximum.XYZ(theActPoint.X - normalizedRestAct.I * sideHeight, theActPoint.Y - normalizedRestAct.J * sideHeight, theActPoint.Z - normalizedRestAct.K * sideHeight);
                                    distToEdge = (assyfeat.MaximumSize / 2) - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4;
                                    moveDistMax = assyfeat.MovementDistance + (assyfeat.MovementDistance < 0 ? -(distToEdge + nomSizeShiftedHalf) : distToEdge + nomSizeShiftedHalf);
                                    distToEdge = (nomSphere.R - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4);
                                    assyfeat.MovementDistance += assyfeat.MovementDistance < 0 ? -(distToEdge + nomSizeShiftedHalf) : distToEdge + nomSizeShiftedHalf;
                                    ++assyfeat.ChainReferences;
                                    TaCreateActuals.AddContributing(assyfeat.SizeDimension, assyfeat);
                                }
                                else if (!assyfeat.CanChangeSize)
                                {
                                    double nomSizeShiftedHalf = ((assyfeat.MaximumSize + assyfeat.MinimumSize) / 2 - selectedNomSize) / 2;
                                    assyfeat.NominalShift += nomSizeShiftedHalf;

                                    double distToEdge = (assyfeat.MaximumSize - assyfeat.MinimumSize) / 4;
                                    assyfeat.MovementDistance += assyfeat.MovementDistance < 0 && type == TaComputeType.Minimum || assyfeat.MovementDistance >= 0 && type == TaComputeType.Maximum ? -(distToEdge + nomSizeShiftedHalf) : (distToEdge + nomSizeShiftedHalf);
                                    ++assyfeat.ChainReferences;
                                }
                            }

                            // Moves theActPoint by the clamped radius against measDir.
                            theActPoint.XYZ(theActPoint.X - normalizedRestAct.I * actSize, theActPoint.Y - normalizedRestAct.J * actSize, theActPoint.Z - normalizedRestAct.K * actSize);
                        }

                    }
                    else if (feature is GdtOpenSlot)
                    {
                        GdtOpenSlot openSlot = feature as GdtOpenSlot;
                        GeoOpenSlot nomSlot = openSlot.GetNomOpenSlot();
                        // The nominal width is read before the actual open slot replaces it.
                        double selectedNomWidth = nomSlot.Width;

                        nomSlot = openSlot.GetActOpenSlot();
                        GeoVector slotAxis = new GeoVector(nomSlot.I, nomSlot.J, nomSlot.K);
                        // The actual slot's I,J,K is used directly as the direction across the
                        // width.
                        GeoUnitVector actAxis = new GeoUnitVector(slotAxis.I, slotAxis.J, slotAxis.K);

                        double orthDist1 = Math.Abs(measDir.Dot(new GeoVector(theActPoint, otherPoint)));

                        // Trial points one actual half width to either side of this nominal end
                        // point decide the side.
                        double orthDist2 = Math.Abs(measDir.Dot(new GeoVector(new GeoPoint(thisPointNominal.X + actAxis.I * nomSlot.Width / 2, thisPointNominal.Y + actAxis.J * nomSlot.Width / 2, thisPointNominal.Z + actAxis.K * nomSlot.Width / 2), otherPointNominal)));
                        double orthDist3 = Math.Abs(measDir.Dot(new GeoVector(new GeoPoint(thisPointNominal.X - actAxis.I * nomSlot.Width / 2, thisPointNominal.Y - actAxis.J * nomSlot.Width / 2, thisPointNominal.Z - actAxis.K * nomSlot.Width / 2), otherPointNominal)));

                        bool odd = false;
                        if (orthDist < 1e-5)
                        {
                            if (usage == GdtDistanceFeatureOfSizeUsage.EndPoint2)
                            {
                                odd = true;
                            }
                        }
                        else
                        {
                            if ((usage == GdtDistanceFeatureOfSizeUsage.EndPoint1 && orthDist2 < orthDist3) || (usage == GdtDistanceFeatureOfSizeUsage.EndPoint2 && orthDist3 < orthDist2))
                            {
                                odd = true;
                            }
                        }

                        if (odd)
                        {
                            // The side offset is the actual half width, clamped into half the
                            // tolerance limits when an assembly feature is present.
                            double actSize = nomSlot.Width / 2;
                            if (assyfeat != null)
                            {
                                if (actSize < assyfeat.MinimumSize / 2)
                                {
                                    actSize = assyfeat.MinimumSize / 2;
                                }
                                if (actSize > assyfeat.MaximumSize / 2)
                                {
                                    actSize = assyfeat.MaximumSize / 2;
                                }
                                // In this branch EvaluatedSize is the clamped width doubled.
                                assyfeat.EvaluatedSize = actSize * 2;

                                if (assyfeat.CanChangeSize | motionallowed)
                                {
                                    double nomSizeShiftedHalf = ((assyfeat.MaximumSize + assyfeat.MinimumSize) / 2 - selectedNomWidth) / 2;
                                    assyfeat.NominalShift += nomSizeShiftedHalf;

                                    theActPointMinimum = new GeoPoint();
                                    double sideHeight = assyfeat.MinimumSize / 2;
                                    theActPointMinimum.XYZ(theActPoint.X + actAxis.I * sideHeight, theActPoint.Y + actAxis.J * sideHeight, theActPoint.Z + actAxis.K * sideHeight);
                                    double distToEdge = (assyfeat.MinimumSize / 2) - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4;
                                    moveDistMin = assyfeat.MovementDistance + (assyfeat.MovementDistance < 0 ? -(distToEdge + nomSizeShiftedHalf) : (distToEdge + nomSizeShiftedHalf));
                                    theActPointMaximum = new GeoPoint();
                                    sideHeight = assyfeat.MaximumSize / 2;
                                    theActPointMaximum.XYZ(theActPoint.X + actAxis.I * sideHeight, theActPoint.Y + actAxis.J * sideHeight, theActPoint.Z + actAxis.K * sideHeight);
                                    distToEdge = (assyfeat.MaximumSize / 2) - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4;
                                    moveDistMax = assyfeat.MovementDistance + (assyfeat.MovementDistance < 0 ? -(distToEdge + nomSizeShiftedHalf) : (distToEdge + nomSizeShiftedHalf));

                                    distToEdge = (nomSlot.Width / 2 - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4);
                                    assyfeat.MovementDistance += assyfeat.MovementDistance < 0 ? -(distToEdge + nomSizeShiftedHalf) : (distToEdge + nomSizeShiftedHalf);
                                    ++assyfeat.ChainReferences;
                                    TaCreateActuals.AddContributing(assyfeat.SizeDimension, assyfeat);
                                }
                                else if (!assyfeat.CanChangeSize)
                                {
                                    double nomSizeShiftedHalf = ((assyfeat.MaximumSize + assyfeat.MinimumSize) / 2 - selectedNomWidth) / 2;
                                    assyfeat.NominalShift += nomSizeShiftedHalf;

                                    double distToEdge = (assyfeat.MaximumSize - assyfeat.MinimumSize) / 4;
                                    // Fixed size: upper half width minus nominal half width,
                                    // signed by MovementDistance and type.
                                    assyfeat.MovementDistance += assyfeat.MovementDistance < 0 && type == TaComputeType.Minimum || assyfeat.MovementDistance >= 0 && type == TaComputeType.Maximum ? -(distToEdge + nomSizeShiftedHalf) : (distToEdge + nomSizeShiftedHalf);
                                    ++assyfeat.ChainReferences;
                                }
                            }

                            // Moves theActPoint by the clamped half width along the + side.
                            theActPoint.XYZ(theActPoint.X + actAxis.I * actSize, theActPoint.Y + actAxis.J * actSize, theActPoint.Z + actAxis.K * actSize);
                        }
                        else
                        {
                            double actSize = nomSlot.Width / 2;
                            if (assyfeat != null)
                            {
                                if (actSize < assyfeat.MinimumSize / 2)
                                {
                                    actSize = assyfeat.MinimumSize / 2;
                                }
                                if (actSize > assyfeat.MaximumSize / 2)
                                {
                                    actSize = assyfeat.MaximumSize / 2;
                                }
                                // Here EvaluatedSize takes the actual width itself; the clamp
                                // above only limits how far theActPoint moves.
                                assyfeat.EvaluatedSize = nomSlot.Width;

                                if (assyfeat.CanChangeSize | motionallowed)
                                {
                                    double nomSizeShiftedHalf = ((assyfeat.MaximumSize + assyfeat.MinimumSize) / 2 - selectedNomWidth) / 2;
                                    assyfeat.NominalShift += nomSizeShiftedHalf;

                                    theActPointMinimum = new GeoPoint();
                                    double sideHeight = assyfeat.MinimumSize / 2;
                                    theActPointMinimum.XYZ(theActPoint.X - actAxis.I * sideHeight, theActPoint.Y - actAxis.J * sideHeight, theActPoint.Z - actAxis.K * sideHeight);
                                    double distToEdge = (assyfeat.MinimumSize / 2) - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4;
                                    moveDistMin = assyfeat.MovementDistance + (assyfeat.MovementDistance < 0 ? -(distToEdge + nomSizeShiftedHalf) : (distToEdge + nomSizeShiftedHalf));
                                    theActPointMaximum = new GeoPoint();
                                    sideHeight = assyfeat.MaximumSize / 2;
                                    theActPointMaximum.XYZ(theActPoint.X - actAxis.I * sideHeight, theActPoint.Y - actAxis.J * sideHeight, theActPoint.Z - actAxis.K * sideHeight);
                                    distToEdge = (assyfeat.MaximumSize / 2) - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4;
                                    moveDistMax = assyfeat.MovementDistance + (assyfeat.MovementDistance < 0 ? -(distToEdge + nomSizeShiftedHalf) : (distToEdge + nomSizeShiftedHalf));

                                    distToEdge = (nomSlot.Width / 2 - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4);
                                    assyfeat.MovementDistance += assyfeat.MovementDistance < 0 ? -(distToEdge + nomSizeShiftedHalf) : (distToEdge + nomSizeShiftedHalf);
                                    ++assyfeat.ChainReferences;
                                    TaCreateActuals.AddContributing(assyfeat.SizeDimension, assyfeat);
                                }
                                else if (!assyfeat.CanChangeSize)
                                {
                                    double nomSizeShiftedHalf = ((assyfeat.MaximumSize + assyfeat.MinimumSize) / 2 - selectedNomWidth) / 2;
                                    assyfeat.NominalShift += nomSizeShiftedHalf;

                                    double distToEdge = (assyfeat.MaximumSize - assyfeat.MinimumSize) / 4;
                                    assyfeat.MovementDistance += assyfeat.MovementDistance < 0 && type == TaComputeType.Minimum || assyfeat.MovementDistance >= 0 && type == TaComputeType.Maximum ? -(distToEdge + nomSizeShiftedHalf) : (distToEdge + nomSizeShiftedHalf);
                                    ++assyfeat.ChainReferences;
                                }
                            }

                            // Moves theActPoint by the clamped half width along the − side.
                            theActPoint.XYZ(theActPoint.X - actAxis.I * actSize, theActPoint.Y - actAxis.J * actSize, theActPoint.Z - actAxis.K * actSize);
                        }
                    }
                    else if (feature is GdtCompoundWidth)
                    {
                        GdtCompoundWidth cWidth = feature as GdtCompoundWidth;
                        GeoOpenSlot nomSizeFeature = cWidth.GetNomCompoundWidth();
                        double selectedNomWidth = nomSizeFeature.Width;

                        // The nominal width was kept above; from here nomSizeFeature is the actual
                        // compound width.
                        nomSizeFeature = cWidth.GetActCompoundWidth();

                        GeoVector widthAxis = new GeoVector(nomSizeFeature.I, nomSizeFeature.J, nomSizeFeature.K);

                        GeoUnitVector actWidthAxis = new GeoUnitVector(widthAxis.I, widthAxis.J, widthAxis.K);
                        double orthoDist1;

                        // Here either the orientation setting or the enhancement flag is enough to
                        // pick an extreme comparison point, whereas the cylinder branch needs
                        // both.
                        if (Measurement.DoOrientations || TaCreateActuals.SW2010Enhancements)
                        {
                            // The result decides whether ClearCompPts is called on the same
                            // feature once the comparison points have been read.
                            bool isHighPoint = SetHighPoints(feature, null, null);

                            CompPtCollection allCompPts = new CompPtCollection();
                            GeoPlane compPlane = new GeoPlane();
                            // The projection plane passes through the actual compound width's
                            // origin with its I,J,K as normal.
                            compPlane.XYZIJK(nomSizeFeature.X, nomSizeFeature.Y, nomSizeFeature.Z, nomSizeFeature.I, nomSizeFeature.J,
                                    nomSizeFeature.K);
                            // Each comparison point of the first plane is projected onto compPlane
                            // and written back with SetActPoint before being collected; a feature
                            // that is not a GdtPlane, or an invalid compPlane, adds no points.
                            GdtPlane pl = cWidth.GetPlaneFeature1() as GdtPlane;
                            if (pl != null && compPlane.IsValid)
                            {
                                foreach (CompPt comp in pl.GetCompPts())
                                {
                                    GeoPoint footPt = GeoPoint.Project(comp.GetActPoint(), compPlane);
                                    comp.SetActPoint(footPt);
                                    allCompPts.Add(comp);
                                }
                            }
                            // The second plane's comparison points are projected and collected the
                            // same way, so both faces compete for the extreme.
                            pl = cWidth.GetPlaneFeature2() as GdtPlane;
                            if (pl != null && compPlane.IsValid)
                            {
                                foreach (CompPt comp in pl.GetCompPts())
                                {
                                    GeoPoint footPt = GeoPoint.Project(comp.GetActPoint(), compPlane);
                                    comp.SetActPoint(footPt);
                                    allCompPts.Add(comp);
                                }
                            }
                            GeoPoint zeroPt = new GeoPoint();
                            double minDot = 1e100;
                            double maxDot = -1e100;
                            CompPt pointMinDot = null;
                            CompPt pointMaxDot = null;
                            // Collected points are ranked by their dot product with measDir from
                            // one shared start point, so only their order along measDir counts.
                            foreach (CompPt comp in allCompPts)
                            {
                                GeoPoint nomPt = comp.GetNomPoint();
                                GeoPoint actPt = comp.GetActPoint();
                                GeoVector v = new GeoVector(zeroPt, comp.GetActPoint());
                                double val = measDir.Dot(v);
                                if (val > maxDot)
                                {
                                    maxDot = val;
                                    pointMaxDot = comp;
                                }
                                if (val < minDot)
                                {
                                    minDot = val;
                                    pointMinDot = comp;
                                }
                            }
                            // The point farthest along measDir is taken for a Maximum run at the
                            // 'to' end or a Minimum run at the 'from' end, the nearest otherwise.
                            // An empty collection leaves both candidates null and theActPoint as
                            // it was.
                            if ((type == TaComputeType.Maximum && !isFrom) || (type == TaComputeType.Minimum && isFrom))
                            {
                                if (pointMinDot != null)
                                {
                                    GeoPoint actPoint = pointMaxDot.GetActPoint();
                                    theActPoint.XYZ(actPoint.X, actPoint.Y, actPoint.Z);
                                }
                            }
                            else
                            {
                                if (pointMaxDot != null)
                                {
                                    GeoPoint actPoint = pointMinDot.GetActPoint();
                                    theActPoint.XYZ(actPoint.X, actPoint.Y, actPoint.Z);
                                }
                            }
                            // Clears the comparison points only when SetHighPoints reported true
                            // above.
                            if (isHighPoint)
                            {
                                ClearCompPts(feature);
                            }
                        }

                        orthoDist1 = Math.Abs(measDir.Dot(new GeoVector(theActPoint, otherPoint)));

                        // Trial points one actual half width to either side of this nominal end
                        // point decide the side, as for the open slot.
                        double orthDist2 = Math.Abs(measDir.Dot(new GeoVector(new GeoPoint(thisPointNominal.X + actWidthAxis.I * nomSizeFeature.Width / 2, thisPointNominal.Y + actWidthAxis.J * nomSizeFeature.Width / 2, thisPointNominal.Z + actWidthAxis.K * nomSizeFeature.Width / 2), otherPointNominal)));
                        double orthDist3 = Math.Abs(measDir.Dot(new GeoVector(new GeoPoint(thisPointNominal.X - actWidthAxis.I * nomSizeFeature.Width / 2, thisPointNominal.Y - actWidthAxis.J * nomSizeFeature.Width / 2, thisPointNominal.Z - actWidthAxis.K * nomSizeFeature.Width / 2), otherPointNominal)));

                        bool odd = false;
                        if (orthDist < 1e-5)
                        {
                            if (usage == GdtDistanceFeatureOfSizeUsage.EndPoint2)
                            {
                                odd = true;
                            }
                        }
                        else
                        {
                            if ((usage == GdtDistanceFeatureOfSizeUsage.EndPoint1 && orthDist2 < orthDist3) || (usage == GdtDistanceFeatureOfSizeUsage.EndPoint2 && orthDist3 < orthDist2))
                            {
                                odd = true;
                            }
                        }

                        if (odd)
                        {
                            // The side offset is the actual half width, clamped into half the
                            // tolerance limits; EvaluatedSize then holds the clamped width.
                            double restSize = nomSizeFeature.Width / 2;
                            if (assyfeat != null)
                            {
                                if (restSize < assyfeat.MinimumSize / 2)
                                {
                                    restSize = assyfeat.MinimumSize / 2;
                                }
                                if (restSize > assyfeat.MaximumSize / 2)
                                {
                                    restSize = assyfeat.MaximumSize / 2;
                                }
                                assyfeat.EvaluatedSize = restSize * 2;

                                if (assyfeat.CanChangeSize | motionallowed)
                                {
                                    // Motion branch as for the open slot, with the sign of each
                                    // increment following MovementDistance.
                                    double nomSizeShiftedHalf = ((assyfeat.MaximumSize + assyfeat.MinimumSize) / 2 - selectedNomWidth) / 2;
                                    assyfeat.NominalShift += nomSizeShiftedHalf;

                                    theActPointMinimum = new GeoPoint();
                                    double sideHeight = assyfeat.MinimumSize / 2;
                                    theActPointMinimum.XYZ(theActPoint.X + actWidthAxis.I * sideHeight, theActPoint.Y + actWidthAxis.J * sideHeight, theActPoint.Z + actWidthAxis.K * sideHeight);
                                    double distToEdge = (assyfeat.MinimumSize / 2) - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4;
                                    moveDistMin = assyfeat.MovementDistance + (assyfeat.MovementDistance < 0 ? -(distToEdge + nomSizeShiftedHalf) : (distToEdge + nomSizeShiftedHalf));
                                    theActPointMaximum = new GeoPoint();
                                    sideHeight = assyfeat.MaximumSize / 2;
                                    theActPointMaximum.XYZ(theActPoint.X + actWidthAxis.I * sideHeight, theActPoint.Y + actWidthAxis.J * sideHeight, theActPoint.Z + actWidthAxis.K * sideHeight);
                                    distToEdge = (assyfeat.MaximumSize / 2) - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4;
                                    moveDistMax = assyfeat.MovementDistance + (assyfeat.MovementDistance < 0 ? -(distToEdge + nomSizeShiftedHalf) : (distToEdge + nomSizeShiftedHalf));

                                    distToEdge = (nomSizeFeature.Width / 2 - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4);
                                    assyfeat.MovementDistance += assyfeat.MovementDistance < 0 ? -(distToEdge + nomSizeShiftedHalf) : (distToEdge + nomSizeShiftedHalf);
                                    ++assyfeat.ChainReferences;
                                    TaCreateActuals.AddContributing(assyfeat.SizeDimension, assyfeat);
                                }
                                else if (!assyfeat.CanChangeSize && !assyfeat.NominalShiftMotionAccountedFor)
                                {
                                    // The fixed-size branch is skipped once
                                    // NominalShiftMotionAccountedFor is set, leaving the
                                    // bookkeeping unchanged.
                                    double nomSizeShiftedHalf = ((assyfeat.MaximumSize + assyfeat.MinimumSize) / 2 - selectedNomWidth) / 2;
                                    assyfeat.NominalShift += nomSizeShiftedHalf;

                                    double distToEdge = (assyfeat.MaximumSize - assyfeat.MinimumSize) / 4;
                                    assyfeat.MovementDistance += assyfeat.MovementDistance < 0 && type == TaComputeType.Minimum || assyfeat.MovementDistance >= 0 && type == TaComputeType.Maximum ? -(distToEdge + nomSizeShiftedHalf) : (distToEdge + nomSizeShiftedHalf);
                                    ++assyfeat.ChainReferences;
                                }
                            }

                            // Moves theActPoint by the clamped half width along the + side.
                            theActPoint.XYZ(theActPoint.X + actWidthAxis.I * restSize, theActPoint.Y + actWidthAxis.J * restSize, theActPoint.Z + actWidthAxis.K * restSize);
                        }
                        else
                        {
                            double restSize = nomSizeFeature.Width / 2;
                            if (assyfeat != null)
                            {
                                if (restSize < assyfeat.MinimumSize / 2)
                                {
                                    restSize = assyfeat.MinimumSize / 2;
                                }
                                if (restSize > assyfeat.MaximumSize / 2)
                                {
                                    restSize = assyfeat.MaximumSize / 2;
                                }
                                assyfeat.EvaluatedSize = restSize * 2;

                                if (assyfeat.CanChangeSize | motionallowed)
                                {
                                    double nomSizeShiftedHalf = ((assyfeat.MaximumSize + assyfeat.MinimumSize) / 2 - selectedNomWidth) / 2;
                                    assyfeat.NominalShift += nomSizeShiftedHalf;

                                    theActPointMinimum = new GeoPoint();
                                    double sideHeight = assyfeat.MinimumSize / 2;
                                    theActPointMinimum.XYZ(theActPoint.X - actWidthAxis.I * sideHeight, theActPoint.Y - actWidthAxis.J * sideHeight, theActPoint.Z - actWidthAxis.K * sideHeight);
                                    double distToEdge = (assyfeat.MinimumSize / 2) - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4;
                                    moveDistMin = assyfeat.MovementDistance + (assyfeat.MovementDistance < 0 ? -(distToEdge + nomSizeShiftedHalf) : (distToEdge + nomSizeShiftedHalf));
                                    theActPointMaximum = new GeoPoint();
                                    sideHeight = assyfeat.MaximumSize / 2;
                                    theActPointMaximum.XYZ(theActPoint.X - actWidthAxis.I * sideHeight, theActPoint.Y - actWidthAxis.J * sideHeight, theActPoint.Z - actWidthAxis.K * sideHeight);
                                    distToEdge = (assyfeat.MaximumSize / 2) - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4;
                                    moveDistMax = assyfeat.MovementDistance + (assyfeat.MovementDistance < 0 ? -(distToEdge + nomSizeShiftedHalf) : (distToEdge + nomSizeShiftedHalf));

                                    distToEdge = (nomSizeFeature.Width / 2 - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4);
                                    assyfeat.MovementDistance += assyfeat.MovementDistance < 0 ? -(distToEdge + nomSizeShiftedHalf) : (distToEdge + nomSizeShiftedHalf);
                                    ++assyfeat.ChainReferences;
                                    TaCreateActuals.AddContributing(assyfeat.SizeDimension, assyfeat);
                                }
                                else if (!assyfeat.CanChangeSize && !assyfeat.NominalShiftMotionAccountedFor)
                                {
                                    double nomSizeShiftedHalf = ((assyfeat.MaximumSize + assyfeat.MinimumSize) / 2 - selectedNomWidth) / 2;
                                    assyfeat.NominalShift += nomSizeShiftedHalf;

                                    double distToEdge = (assyfeat.MaximumSize - assyfeat.MinimumSize) / 4;
                                    assyfeat.MovementDistance += assyfeat.MovementDistance < 0 && type == TaComputeType.Minimum || assyfeat.MovementDistance >= 0 && type == TaComputeType.Maximum ? -(distToEdge + nomSizeShiftedHalf) : (distToEdge + nomSizeShiftedHalf);
                                    ++assyfeat.ChainReferences;
                                }
                            }

                            // Moves theActPoint by the clamped half width along the − side.
                            theActPoint.XYZ(theActPoint.X - actWidthAxis.I * restSize, theActPoint.Y - actWidthAxis.J * restSize, theActPoint.Z - actWidthAxis.K * restSize);
                        }
                    }
                    else if (feature is GdtSimpleNotch)
                    {
                        GdtSimpleNotch simpNotch = feature as GdtSimpleNotch;
                        GeoNotch nomNotch = simpNotch.GetNomNotch();
                        // The nominal width is read before the actual notch replaces it.
                        double selectedNomWidth = nomNotch.Width;

                        nomNotch = simpNotch.GetActNotch();
                        GeoVector widthAxis = new GeoVector(nomNotch.I, nomNotch.J, nomNotch.K);
                        GeoVector longitudeAxis = new GeoVector(nomNotch.LongitudeI, nomNotch.LongitudeJ, nomNotch.LongitudeK);

                        // The width direction is the actual notch's I,J,K crossed with its actual
                        // length axis.
                        widthAxis = widthAxis.Cross(longitudeAxis);
                        GeoUnitVector actWidthAxis = new GeoUnitVector(widthAxis.I, widthAxis.J, widthAxis.K);

                        double orthoDist1 = Math.Abs(measDir.Dot(new GeoVector(theActPoint, otherPoint)));

                        // Trial points one actual half width to either side of this nominal end
                        // point decide the side.
                        double orthDist2 = Math.Abs(measDir.Dot(new GeoVector(new GeoPoint(thisPointNominal.X + actWidthAxis.I * nomNotch.Width / 2, thisPointNominal.Y + actWidthAxis.J * nomNotch.Width / 2, thisPointNominal.Z + actWidthAxis.K * nomNotch.Width / 2), otherPointNominal)));
                        double orthDist3 = Math.Abs(measDir.Dot(new GeoVector(new GeoPoint(thisPointNominal.X - actWidthAxis.I * nomNotch.Width / 2, thisPointNominal.Y - actWidthAxis.J * nomNotch.Width / 2, thisPointNominal.Z - actWidthAxis.K * nomNotch.Width / 2), otherPointNominal)));

                        bool odd = false;
                        if (orthDist < 1e-5)
                        {
                            if (usage == GdtDistanceFeatureOfSizeUsage.EndPoint2)
                            {
                                odd = true;
                            }
                        }
                        else
                        {
                            if ((usage == GdtDistanceFeatureOfSizeUsage.EndPoint1 && orthDist2 < orthDist3) || (usage == GdtDistanceFeatureOfSizeUsage.EndPoint2 && orthDist3 < orthDist2))
                            {
                                odd = true;
                            }
                        }

                        if (odd)
                        {
                            // The side offset is the actual half width, clamped into half the
                            // tolerance limits when an assembly feature is present.
                            double restSize = nomNotch.Width / 2;
                            if (assyfeat != null)
                            {
                                if (restSize < assyfeat.MinimumSize / 2)
                                {
                                    restSize = assyfeat.MinimumSize / 2;
                                }
                                if (restSize > assyfeat.MaximumSize / 2)
                                {
                                    restSize = assyfeat.MaximumSize / 2;
                                }
                                assyfeat.EvaluatedSize = restSize * 2;

                                if (assyfeat.CanChangeSize | motionallowed)
                                {
                                    double nomSizeShiftedHalf = ((assyfeat.MaximumSize + assyfeat.MinimumSize) / 2 - selectedNomWidth) / 2;
                                    assyfeat.NominalShift += nomSizeShiftedHalf;

                                    theActPointMinimum = new GeoPoint();
                                    double sideHeight = assyfeat.MinimumSize / 2;
                                    theActPointMinimum.XYZ(theActPoint.X + actWidthAxis.I * sideHeight, theActPoint.Y + actWidthAxis.J * sideHeight, theActPoint.Z + actWidthAxis.K * sideHeight);
                                    double distToEdge = (assyfeat.MinimumSize / 2) - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4;
                                    moveDistMin = assyfeat.MovementDistance + (assyfeat.MovementDistance < 0 ? -(distToEdge + nomSizeShiftedHalf) : (distToEdge + nomSizeShiftedHalf));
                                    theActPointMaximum = new GeoPoint();
                                    sideHeight = assyfeat.MaximumSize / 2;
                                    theActPointMaximum.XYZ(theActPoint.X + actWidthAxis.I * sideHeight, theActPoint.Y + actWidthAxis.J * sideHeight, theActPoint.Z + actWidthAxis.K * sideHeight);
                                    distToEdge = (assyfeat.MaximumSize / 2) - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4;
                                    moveDistMax = assyfeat.MovementDistance + (assyfeat.MovementDistance < 0 ? -(distToEdge + nomSizeShiftedHalf) : (distToEdge + nomSizeShiftedHalf));

                                    distToEdge = (nomNotch.Width / 2 - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4);
                                    assyfeat.MovementDistance += assyfeat.MovementDistance < 0 ? -(distToEdge + nomSizeShiftedHalf) : (distToEdge + nomSizeShiftedHalf);
                                    ++assyfeat.ChainReferences;
                                    TaCreateActuals.AddContributing(assyfeat.SizeDimension, assyfeat);
                                }
                                else if (!assyfeat.CanChangeSize && !assyfeat.NominalShiftMotionAccountedFor)
                                {
                                    // As with the compound width, the fixed-size notch branch is
                                    // skipped when NominalShiftMotionAccountedFor is set.
                                    double nomSizeShiftedHalf = ((assyfeat.MaximumSize + assyfeat.MinimumSize) / 2 - selectedNomWidth) / 2;
                                    assyfeat.NominalShift += nomSizeShiftedHalf;

                                    double distToEdge = (assyfeat.MaximumSize - assyfeat.MinimumSize) / 4;
                                    assyfeat.MovementDistance += assyfeat.MovementDistance < 0 && type == TaComputeType.Minimum || assyfeat.MovementDistance >= 0 && type == TaComputeType.Maximum ? -(distToEdge + nomSizeShiftedHalf) : (distToEdge + nomSizeShiftedHalf);
                                    ++assyfeat.ChainReferences;
                                }
                            }

                            // Moves theActPoint by the clamped half width along the + side.
                            theActPoint.XYZ(theActPoint.X + actWidthAxis.I * restSize, theActPoint.Y + actWidthAxis.J * restSize, theActPoint.Z + actWidthAxis.K * restSize);
                        }
                        else
                        {
                            double restSize = nomNotch.Width / 2;
                            if (assyfeat != null)
                            {
                                if (restSize < assyfeat.MinimumSize / 2)
                                {
                                    restSize = assyfeat.MinimumSize / 2;
                                }
                                if (restSize > assyfeat.MaximumSize / 2)
                                {
                                    restSize = assyfeat.MaximumSize / 2;
                                }
                                assyfeat.EvaluatedSize = restSize * 2;

                                if (assyfeat.CanChangeSize | motionallowed)
                                {
                                    double nomSizeShiftedHalf = ((assyfeat.MaximumSize + assyfeat.MinimumSize) / 2 - selectedNomWidth) / 2;
                                    assyfeat.NominalShift += nomSizeShiftedHalf;

                                    theActPointMinimum = new GeoPoint();
                                    double sideHeight = assyfeat.MinimumSize / 2;
                                    theActPointMinimum.XYZ(theActPoint.X - actWidthAxis.I * sideHeight, theActPoint.Y - actWidthAxis.J * sideHeight, theActPoint.Z - actWidthAxis.K * sideHeight);
                                    double distToEdge = (assyfeat.MinimumSize / 2) - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4;
                                    moveDistMin = assyfeat.MovementDistance + (assyfeat.MovementDistance < 0 ? -(distToEdge + nomSizeShiftedHalf) : (distToEdge + nomSizeShiftedHalf));
                                    theActPointMaximum = new GeoPoint();
                                    sideHeight = assyfeat.MaximumSize / 2;
                                    theActPointMaximum.XYZ(theActPoint.X - actWidthAxis.I * sideHeight, theActPoint.Y - actWidthAxis.J * sideHeight, theActPoint.Z - actWidthAxis.K * sideHeight);
                                    distToEdge = (assyfeat.MaximumSize / 2) - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4;
                                    moveDistMax = assyfeat.MovementDistance + (assyfeat.MovementDistance < 0 ? -(distToEdge + nomSizeShiftedHalf) : (distToEdge + nomSizeShiftedHalf));

                                    distToEdge = (nomNotch.Width / 2 - (assyfeat.MaximumSize + assyfeat.MinimumSize) / 4);
                                    assyfeat.MovementDistance += assyfeat.MovementDistance < 0 ? -(distToEdge + nomSizeShiftedHalf) : (distToEdge + nomSizeShiftedHalf);
                                    ++assyfeat.ChainReferences;
                                    TaCreateActuals.AddContributing(assyfeat.SizeDimension, assyfeat);
                                }
                                else if (!assyfeat.CanChangeSize && !assyfeat.NominalShiftMotionAccountedFor)
                                {
                                    double nomSizeShiftedHalf = ((assyfeat.MaximumSize + assyfeat.MinimumSize) / 2 - selectedNomWidth) / 2;
                                    assyfeat.NominalShift += nomSizeShiftedHalf;

                                    double distToEdge = (assyfeat.MaximumSize - assyfeat.MinimumSize) / 4;
                                    assyfeat.MovementDistance += assyfeat.MovementDistance < 0 && type == TaComputeType.Minimum || assyfeat.MovementDistance >= 0 && type == TaComputeType.Maximum ? -(distToEdge + nomSizeShiftedHalf) : (distToEdge + nomSizeShiftedHalf);
                                    ++assyfeat.ChainReferences;
                                }
                            }

                            // Moves theActPoint by the clamped half width along the − side.
                            theActPoint.XYZ(theActPoint.X - actWidthAxis.I * restSize, theActPoint.Y - actWidthAxis.J * restSize, theActPoint.Z - actWidthAxis.K * restSize);
                        }
                    }
                    else if (feature is GdtCompoundHole)
                    {
                        GdtCylinder gdtCylinder = null;
                        // Sentinel above any real radius, so the first cylinder sub-feature always
                        // becomes the candidate.
                        double MinRadius = 1e102;
                        GdtAppliedFeatureCollection appliedFeatures = (feature as GdtCompoundHole).GetSubFeatures();
                        for (int i = 0; i < appliedFeatures.Count; i++)
                        {
                            // Only GdtCylinder sub-features count; the smallest nominal radius
                            // wins, and on equal radii the first one stays because the comparison
                            // is strict.
                            if (appliedFeatures[i].Feature is GdtCylinder)
                            {
                                GdtCylinder nextCylinder = appliedFeatures[i].Feature as GdtCylinder;
                                GeoCylinder nomCyl = nextCylinder.GetNomCylinder();
                                if (nomCyl.R < MinRadius)
                                {
                                    MinRadius = nomCyl.R;
                                    gdtCylinder = nextCylinder;
                                }
                            }
                        }

                        if (gdtCylinder != null)
                        {
                            // Recurses with every argument unchanged except the feature;
                            // theNomPoint is null here, so the call takes the usage path again and
                            // writes theActPoint and the other ref outputs directly. Its boolean
                            // result is discarded, and with no cylinder sub-feature nothing
                            // changes.
                            MeasurePointFeature(type, isFrom, usage, thisPointNominal, otherPoint, otherPointNominal, measDir, gdtCylinder, theNomPoint, assyfeat, motionallowed, ref theActPoint, ref theActPointMinimum, ref theActPointMaximum, ref moveDistMin, ref moveDistMax);
                        }
                    }
                }
            }
            // Reports only which path was entered, not whether the chosen branch produced a point.
            return highPointOk;
        }
    }
}
