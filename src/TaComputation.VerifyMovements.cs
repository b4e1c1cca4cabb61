/*
 * Copies actual geometry between GDT features and checks that the per-feature movement distances
 * of a tolerance trial add up to the expected measurement. VerifyMovements sums the distances of
 * the Maximum or Minimum part results and compares them with measurement minus rssNominal. On a
 * mismatch it resets the actuals of _fromFeatures to nominal and moves each matched feature to its
 * mid zone. It then measures each feature before and after CopyActualVerifyMovements applies its
 * final size, restores through MoveAndMeasure, and as a last resort scales the distances.
 * UndoCurrentTransformations walks _assembly's parts backwards and applies inverted result
 * transforms, recursing into subassemblies through UndoMoveAssemblyPart.
 */
using System;
using System.Collections.Generic;

using PrizMetrik.GdtAnalysis;
using PrizMetrik.Geometry;
using PrizMetrik.GdtAnalysisSupport;

namespace SolidWorks.ToleranceAnalysisMinMax
{
    /// <summary>
    /// Summary description for TaComputation.
    /// </summary>
    public partial class TaComputation
    {
        #region Copy
        /// <summary>
        /// Copy the actual properties from one feature to another.
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="moveCompoundSubfeatures"></param>
        private void CopyActual(GdtFeature from, GdtFeature to, bool moveCompoundSubfeatures)
        {
            // Only the first branch whose type pair matches runs. If the two features are of
            // different kinds, no geometry is copied, though the measure points below may still
            // be.
            if ((from is GdtSimpleCone) && (to is GdtSimpleCone))
            {
                GdtSimpleCone fromCone = from as GdtSimpleCone;
                GdtSimpleCone toCone = to as GdtSimpleCone;
                // Reads the source's actual cone and stores it as the target's actual cone. The
                // remaining simple-feature branches follow this same get-then-set pattern for
                // their own geometry type.
                GeoCone cone = fromCone.GetActCone();
                toCone.SetActCone(cone);
            }
            else if ((from is GdtSimpleCylinder) && (to is GdtSimpleCylinder))
            {
                GdtSimpleCylinder fromCylinder = from as GdtSimpleCylinder;
                GdtSimpleCylinder toCylinder = to as GdtSimpleCylinder;
                GeoCylinder cylinder = fromCylinder.GetActCylinder();
                toCylinder.SetActCylinder(cylinder);
            }
            else if ((from is GdtSimpleCircle) && (to is GdtSimpleCircle))
            {
                GdtSimpleCircle fromCircle = from as GdtSimpleCircle;
                GdtSimpleCircle toCircle = to as GdtSimpleCircle;
                GeoCircle circle = fromCircle.GetActCircle();
                toCircle.SetActCircle(circle);
            }
            else if ((from is GdtSimpleClosedSlot) && (to is GdtSimpleClosedSlot))
            {
                GdtSimpleClosedSlot fromCpp = from as GdtSimpleClosedSlot;
                GdtSimpleClosedSlot toCpp = to as GdtSimpleClosedSlot;
                GeoClosedSlot cpp = fromCpp.GetActClosedSlot();
                toCpp.SetActClosedSlot(cpp);
            }
            else if ((from is GdtSimpleEllipse) && (to is GdtSimpleEllipse))
            {
                GdtSimpleEllipse fromOval = from as GdtSimpleEllipse;
                GdtSimpleEllipse toOval = to as GdtSimpleEllipse;
                GeoEllipse oval = fromOval.GetActEllipse();
                toOval.SetActEllipse(oval);
            }
            else if ((from is GdtSimplePoint) && (to is GdtSimplePoint))
            {
                GdtSimplePoint fromPoint = from as GdtSimplePoint;
                GdtSimplePoint toPoint = to as GdtSimplePoint;
                GeoPoint point = fromPoint.GetActPoint();
                toPoint.SetActPoint(point);
            }
            else if ((from is GdtSimpleSphere) && (to is GdtSimpleSphere))
            {
                GdtSimpleSphere fromSphere = from as GdtSimpleSphere;
                GdtSimpleSphere toSphere = to as GdtSimpleSphere;
                GeoSphere sphere = fromSphere.GetActSphere();
                toSphere.SetActSphere(sphere);
            }
            else if ((from is GdtSimpleLine) && (to is GdtSimpleLine))
            {
                GdtSimpleLine fromLine = from as GdtSimpleLine;
                GdtSimpleLine toLine = to as GdtSimpleLine;
                GeoLine line = fromLine.GetActLine();
                toLine.SetActLine(line);
            }
            else if ((from is GdtSimplePlane) && (to is GdtSimplePlane))
            {
                GdtSimplePlane fromPlane = from as GdtSimplePlane;
                GdtSimplePlane toPlane = to as GdtSimplePlane;
                GeoPlane plane = fromPlane.GetActPlane();
                toPlane.SetActPlane(plane);
            }
            else if ((from is GdtOpenSlot) && (to is GdtOpenSlot))
            {
                GdtOpenSlot fromSlot = from as GdtOpenSlot;
                GdtOpenSlot toSlot = to as GdtOpenSlot;
                GeoOpenSlot slot = fromSlot.GetActOpenSlot();
                toSlot.SetActOpenSlot(slot);
            }                        
			else if ((from is GdtCompoundWidth) && (to is GdtCompoundWidth))
            {
				GdtCompoundWidth fromWidth = from as GdtCompoundWidth;
                GdtCompoundWidth toWidth = to as GdtCompoundWidth;
                GeoOpenSlot width = fromWidth.GetActCompoundWidth();
                // With moveCompoundSubfeatures true, the width goes through
                // TaCreateActuals.SetActualCompoundWidth, the same call CopyActualVerifyMovements
                // uses for compound widths. With false, only the compound's own actual width is
                // set.
                if( moveCompoundSubfeatures )
                    TaCreateActuals.SetActualCompoundWidth( toWidth, width );
                else
                    toWidth.SetActCompoundWidth( width );
            }                        
			else if ((from is GdtCompoundWedge) && (to is GdtCompoundWedge))
            {
				GdtCompoundWedge fromWedge = from as GdtCompoundWedge;
                GdtCompoundWedge toWedge = to as GdtCompoundWedge;
                GeoWedge wedge = fromWedge.GetActCompoundWedge();
                // Same choice as for compound widths: the flag selects
                // TaCreateActuals.SetActualCompoundWedge over the feature's own setter.
                if( moveCompoundSubfeatures )
                    TaCreateActuals.SetActualCompoundWedge( toWedge, wedge );
                else
                    toWedge.SetActCompoundWedge( wedge );
            }
			else if( (from is GdtSimpleNotch) && (to is GdtSimpleNotch) )
			{
                GdtSimpleNotch fromNotch = from as GdtSimpleNotch;
                GdtSimpleNotch toNotch = to as GdtSimpleNotch;
                GeoNotch notch = fromNotch.GetActNotch();
                toNotch.SetActNotch(notch);
			}

			// This is a separate if, not part of the chain above, so the point collection is
			// copied whenever both sides implement IMeasurePoints, whatever geometry branch ran.
			if ((from is IMeasurePoints) && (to is IMeasurePoints))
			{
                IMeasurePoints fromIMeasurePoints = from as IMeasurePoints;
                IMeasurePoints toIMeasurePoints = to as IMeasurePoints;
                CompPtCollection compPtCollection = fromIMeasurePoints.GetCompPts();
                toIMeasurePoints.SetCompPts(compPtCollection);
			}
        }

        /// <summary>
        /// Copy the actual to the measured size and location
        /// </summary>
        /// <param name="tafrom"></param>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="direction"></param>
        private void CopyActualVerifyMovements(TaPart part, TaAssemblyFeature tafrom, GdtFeature from, GdtFeature to, GeoUnitVector direction)
        {
			// When either evaluated size is nonzero, the target keeps its own position and axis
			// and takes the evaluated values as its size. Otherwise it takes its size from the
			// actual geometry of from. Type tests use tafrom.Feature, and every edit is made to
			// to, whatever the local variable names say.
			if( (tafrom.EvaluatedSize != 0) || (tafrom.EvaluatedSizeLength != 0) )
			{
                if ((tafrom.Feature is GdtSimpleCone) && (to is GdtSimpleCone))
                {
                    GdtSimpleCone fromCone = to as GdtSimpleCone;
                    GeoCone cone = fromCone.GetActCone();
                    // The evaluated size is passed as the cone's angle argument, the slot that the
                    // other branch fills with FullAngle.
                    cone.XYZIJKA(cone.X, cone.Y, cone.Z, cone.I, cone.J, cone.K, tafrom.EvaluatedSize);
                    fromCone.SetActCone(cone);
                }
                else if ((tafrom.Feature is GdtSimpleCylinder) && (to is GdtSimpleCylinder))
                {
                    GdtSimpleCylinder fromCylinder = to as GdtSimpleCylinder;
                    GeoCylinder cylinder = fromCylinder.GetActCylinder();
                    // EvaluatedSize is handled as a diameter. For example, 10.2 gives a radius of
                    // 5.1, while the position and axis of the cylinder stay as they were.
                    cylinder.XYZIJKR(cylinder.X, cylinder.Y, cylinder.Z, cylinder.I, cylinder.J, cylinder.K, tafrom.EvaluatedSize / 2);
                    fromCylinder.SetActCylinder(cylinder);
                }
                else if ((tafrom.Feature is GdtSimpleCircle) && (to is GdtSimpleCircle))
                {
                    GdtSimpleCircle fromCircle = to as GdtSimpleCircle;
                    GeoCircle circle = fromCircle.GetActCircle();
                    // As with the cylinder, the evaluated diameter is halved into the circle's
                    // radius.
                    circle.XYZIJKR(circle.X, circle.Y, circle.Z, circle.I, circle.J, circle.K, tafrom.EvaluatedSize / 2);
                    fromCircle.SetActCircle(circle);
                }
                else if ((tafrom.Feature is GdtSimpleClosedSlot) && (to is GdtSimpleClosedSlot))
                {
                    GdtSimpleClosedSlot fromCpp = to as GdtSimpleClosedSlot;
                    GeoClosedSlot cpp = fromCpp.GetActClosedSlot();
                    // The length takes EvaluatedSizeLength only when it is nonzero; otherwise the
                    // slot keeps its current length. For example, EvaluatedSize 4 with
                    // EvaluatedSizeLength 0 keeps the length and sets the width to 4.
                    cpp.XYZIJK( cpp.Type, cpp.X, cpp.Y, cpp.Z, cpp.I, cpp.J, cpp.K, cpp.LongitudeI, cpp.LongitudeJ, cpp.LongitudeK, (tafrom.EvaluatedSizeLength != 0) ? tafrom.EvaluatedSizeLength : cpp.Length, tafrom.EvaluatedSize);
                    fromCpp.SetActClosedSlot(cpp);
                }
                else if ((tafrom.Feature is GdtSimpleEllipse) && (to is GdtSimpleEllipse))
                {
                    GdtSimpleEllipse fromOval = to as GdtSimpleEllipse;
                    GeoEllipse oval = fromOval.GetActEllipse();
                    // Same length rule as the closed slot: a zero EvaluatedSizeLength keeps the
                    // ellipse's current length, and EvaluatedSize becomes the width argument.
                    oval.XYZIJK(oval.X, oval.Y, oval.Z, oval.I, oval.J, oval.K, oval.LongitudeI, oval.LongitudeJ, oval.LongitudeK, (tafrom.EvaluatedSizeLength != 0) ? tafrom.EvaluatedSizeLength : oval.Length, tafrom.EvaluatedSize);
                    fromOval.SetActEllipse(oval);
                }
                else if ((tafrom.Feature is GdtSimpleSphere) && (to is GdtSimpleSphere))
                {
                    GdtSimpleSphere fromSphere = to as GdtSimpleSphere;
                    GeoSphere sphere = fromSphere.GetActSphere();
                    // The sphere's centre is kept, and its radius is half the evaluated size.
                    sphere.XYZR(sphere.X, sphere.Y, sphere.Z, tafrom.EvaluatedSize / 2);
                    fromSphere.SetActSphere(sphere);
                }                
                else if ((tafrom.Feature is GdtOpenSlot) && (to is GdtOpenSlot))
                {
                    GdtOpenSlot fromOS = to as GdtOpenSlot;
                    GeoOpenSlot openSlot = fromOS.GetActOpenSlot();
                    // Unlike the round features, the open slot's width takes EvaluatedSize whole,
                    // without halving.
                    openSlot.XYZIJK(openSlot.X, openSlot.Y, openSlot.Z, openSlot.I, openSlot.J, openSlot.K, tafrom.EvaluatedSize);
                    fromOS.SetActOpenSlot(openSlot);
                }
                else if ((tafrom.Feature is GdtCompoundWidth) && (to is GdtCompoundWidth))
                {
                    GdtCompoundWidth fromCpw = to as GdtCompoundWidth;
                    GeoOpenSlot comp = fromCpw.GetActCompoundWidth();
                    comp.XYZIJK(comp.X, comp.Y, comp.Z, comp.I, comp.J, comp.K, tafrom.EvaluatedSize);
                    // Compound widths are written through TaCreateActuals.SetActualCompoundWidth,
                    // not through the feature's own setter.
                    TaCreateActuals.SetActualCompoundWidth(fromCpw, comp);
                }
                else if ((tafrom.Feature is GdtCompoundNotch) && (to is GdtCompoundNotch))
                {
                    // Tested before the simple notch branch, so a compound notch takes this path.
                    // Its geometry is read through a GdtSimpleNotch cast and written through
                    // TaCreateActuals.SetActualCompoundNotch.
                    GdtCompoundNotch fromCpn = to as GdtCompoundNotch;
                    GeoNotch comp = (fromCpn as GdtSimpleNotch).GetActNotch();
                    comp.XYZIJK(comp.Type, comp.X, comp.Y, comp.Z, comp.I, comp.J, comp.K, comp.LongitudeI, comp.LongitudeJ, comp.LongitudeK, (tafrom.EvaluatedSizeLength != 0) ? tafrom.EvaluatedSizeLength : comp.Length, tafrom.EvaluatedSize);
                    TaCreateActuals.SetActualCompoundNotch(fromCpn, comp);
                }
                else if ((tafrom.Feature is GdtSimpleNotch) && (to is GdtSimpleNotch))
                {
                    GdtSimpleNotch fromNotch = to as GdtSimpleNotch;
                    GeoNotch notch = fromNotch.GetActNotch();
                    notch.XYZIJK(notch.Type, notch.X, notch.Y, notch.Z, notch.I, notch.J, notch.K, notch.LongitudeI, notch.LongitudeJ, notch.LongitudeK, (tafrom.EvaluatedSizeLength != 0) ? tafrom.EvaluatedSizeLength : notch.Length, tafrom.EvaluatedSize);
                    fromNotch.SetActNotch(notch);
                }
			}
			else
			{
                // With no evaluated size, each branch keeps to's location and orientation and
                // copies only the size values from the actual geometry of from. Here from is cast
                // to the same type as to.
                if( (tafrom.Feature is GdtSimpleCone) && (to is GdtSimpleCone) )
                {
                    GdtSimpleCone fromCone = to as GdtSimpleCone;
                    GeoCone cone = fromCone.GetActCone();
                    GeoCone ncone = (from as GdtSimpleCone).GetActCone();
                    cone.XYZIJKA( cone.X, cone.Y, cone.Z, cone.I, cone.J, cone.K, ncone.FullAngle );
                    fromCone.SetActCone( cone );
                }
                else if( (tafrom.Feature is GdtSimpleCylinder) && (to is GdtSimpleCylinder) )
                {
                    GdtSimpleCylinder fromCylinder = to as GdtSimpleCylinder;
                    GeoCylinder cylinder = fromCylinder.GetActCylinder();
                    GeoCylinder ncylinder = (from as GdtSimpleCylinder).GetActCylinder();
                    cylinder.XYZIJKR( cylinder.X, cylinder.Y, cylinder.Z, cylinder.I, cylinder.J, cylinder.K, ncylinder.R );
                    fromCylinder.SetActCylinder( cylinder );
                }
                else if( (tafrom.Feature is GdtSimpleCircle) && (to is GdtSimpleCircle) )
                {
                    GdtSimpleCircle fromCircle = to as GdtSimpleCircle;
                    GeoCircle circle = fromCircle.GetActCircle();
                    GeoCircle ncircle = (from as GdtSimpleCircle).GetActCircle();
                    circle.XYZIJKR( circle.X, circle.Y, circle.Z, circle.I, circle.J, circle.K, ncircle.R );
                    fromCircle.SetActCircle( circle );
                }
                else if( (tafrom.Feature is GdtSimpleClosedSlot) && (to is GdtSimpleClosedSlot) )
                {
                    GdtSimpleClosedSlot fromCpp = to as GdtSimpleClosedSlot;
                    GeoClosedSlot cpp = fromCpp.GetActClosedSlot();
                    GeoClosedSlot ncpp = (from as GdtSimpleClosedSlot).GetActClosedSlot();
                    // Both the length and the width come from the source slot; the type, position
                    // and longitude direction stay those of the target.
                    cpp.XYZIJK( cpp.Type, cpp.X, cpp.Y, cpp.Z, cpp.I, cpp.J, cpp.K, cpp.LongitudeI, cpp.LongitudeJ, cpp.LongitudeK, ncpp.Length, ncpp.Width);
                    fromCpp.SetActClosedSlot( cpp );
                }
                else if( (tafrom.Feature is GdtSimpleEllipse) && (to is GdtSimpleEllipse) )
                {
                    GdtSimpleEllipse fromOval = to as GdtSimpleEllipse;
                    GeoEllipse oval = fromOval.GetActEllipse();
                    GeoEllipse noval = (from as GdtSimpleEllipse).GetActEllipse();
                    oval.XYZIJK( oval.X, oval.Y, oval.Z, oval.I, oval.J, oval.K, oval.LongitudeI, oval.LongitudeJ, oval.LongitudeK, noval.Length, noval.Width);
                    fromOval.SetActEllipse( oval );
                }
                else if( (tafrom.Feature is GdtSimpleSphere) && (to is GdtSimpleSphere) )
                {
                    GdtSimpleSphere fromSphere = to as GdtSimpleSphere;
                    GeoSphere sphere = fromSphere.GetActSphere();
                    GeoSphere nsphere = (from as GdtSimpleSphere).GetActSphere();
                    sphere.XYZR( sphere.X, sphere.Y, sphere.Z, nsphere.R );
                    fromSphere.SetActSphere( sphere );
                }
                else if( (tafrom.Feature is GdtOpenSlot) && (to is GdtOpenSlot) )
                {
                    GdtOpenSlot fromOS = to as GdtOpenSlot;
                    GeoOpenSlot openSlot = fromOS.GetActOpenSlot();
                    GeoOpenSlot nopenSlot = (from as GdtOpenSlot).GetActOpenSlot();
                    openSlot.XYZIJK( openSlot.X, openSlot.Y, openSlot.Z, openSlot.I, openSlot.J, openSlot.K, nopenSlot.Width);
                    fromOS.SetActOpenSlot( openSlot );
                }
			    else if( (tafrom.Feature is GdtCompoundWidth) && (to is GdtCompoundWidth) )
			    {
				    GdtCompoundWidth fromCpw = to as GdtCompoundWidth;
                    GeoOpenSlot comp = fromCpw.GetActCompoundWidth();
                    GeoOpenSlot ncomp = (from as GdtCompoundWidth).GetActCompoundWidth();
                    comp.XYZIJK(comp.X, comp.Y, comp.Z, comp.I, comp.J, comp.K, ncomp.Width);
                    // As in the evaluated branch, a compound width is written through
                    // TaCreateActuals so it is handled the same way in both cases.
                    TaCreateActuals.SetActualCompoundWidth( fromCpw, comp );
			    }
                else if( (tafrom.Feature is GdtSimpleNotch) && (to is GdtSimpleNotch) )
                {
                    GdtSimpleNotch fromNotch = to as GdtSimpleNotch;
                    GeoNotch notch = fromNotch.GetActNotch();
                    GeoNotch nnotch = (from as GdtSimpleNotch).GetActNotch();
                    notch.XYZIJK(notch.Type, notch.X, notch.Y, notch.Z, notch.I, notch.J, notch.K, notch.LongitudeI, notch.LongitudeJ, notch.LongitudeK, nnotch.Length, nnotch.Width);
                    fromNotch.SetActNotch( notch );
                }
			}
			
			// With a direction, the transform between the actual features to and from is found,
			// and dependent objects are moved only if any of its six components is nonzero.
			// Without one, the whole actual geometry and points of from are copied onto to through
			// CopyActual with moveCompoundSubfeatures true.
			if( direction != null )
			{
                CentroidPoint movementDetection = new CentroidPoint();
                GeoTransform transform = movementDetection.GetActFeatureTransform(to, from);
                // A fresh, empty collection is created on each call, so nothing from earlier calls
                // is passed through it.
                GdtFeatureCollection currentFeatures = new GdtFeatureCollection();
                double xMove = 0.0;
                double yMove = 0.0;
                double zMove = 0.0;
                double xAngle = 0.0;
                double yAngle = 0.0;
                double zAngle = 0.0;
                // The six components are written through ref parameters into the zero-initialised
                // locals above.
                transform.GetValues(ref xMove, ref yMove, ref zMove, ref xAngle, ref yAngle, ref zAngle);
				// This is an exact comparison with zero, so any nonzero component, however small,
				// triggers the move.
				if ((xMove != 0) ||
                    (yMove != 0) ||
                    (zMove != 0) ||
                    (xAngle != 0) ||
				    (yAngle != 0) ||
                    (zAngle != 0))
				{
                    MoveDependentObjectsInProcess(part, to, transform, currentFeatures, direction, true, false);
				}
			}
			else
				CopyActual(from, to, true);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Verify that matingset trials had movements that match the expected value and adjust accordingly.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="measurement"></param>
        /// <param name="result"></param>
        /// <param name="finals"></param>
        /// <param name="rssNominal"></param>
        private void VerifyMovements(TaComputeType type, double measurement, TaToleranceAnalysisResult result, GdtFeatureCollection finals, ref double rssNominal, out bool rssNominalSet)
        {
            // This stays false unless the rebuild path below measures the first feature of the
            // first result.
            rssNominalSet = false;
            // Maximum selects PartResultsMaximum, Nominal selects null, and any other type selects
            // PartResultsMinimum. For Nominal the whole body is skipped, so the null is never
            // used.
            TaAssemblyObjectResultCollection resultVerify = (type == TaComputeType.Maximum) 
                ? result.PartResultsMaximum : (type != TaComputeType.Nominal)
                ? result.PartResultsMinimum : null;
            if (type != TaComputeType.Nominal)
            {
                // The target is the measurement minus rssNominal. For example, a measurement of
                // 25.3 and an rssNominal of 25.0 expect the movements to sum to 0.3 within 0.0001.
                bool correct = VerifyMovementValue(measurement - rssNominal, resultVerify);

                if (!correct)
                {
                    //Copy nominals to actuals
                    for (int i = 0; i < _fromFeatures.Count; i++)
                    {
                        // Every feature in _fromFeatures is returned to its nominal actual before
                        // any feature is moved or re-measured.
                        TaCreateActuals.CopyNominalToActual(_fromFeatures[i]);
                    }

                    //Middle zone current transformation
                    for (int i = 0; !correct && i < resultVerify.Count; i++)
                    {
                        for (int j = 0; !correct && j < resultVerify[i].AssemblyFeatures.Count; j++)
                        {
                            TaAssemblyFeature currentFeature = resultVerify[i].AssemblyFeatures[j];
                            //Use computed features
                            if (currentFeature.Feature != null)
                            {
                                // Only result features that also appear in _fromFeatures are moved
                                // to the mid zone. Those that do not, or that have no Feature, are
                                // left alone.
                                int index = _fromFeatures.IndexOf(currentFeature.Feature);
                                if (index >= 0)
                                {
                                    // The as cast passes null when the result's assembly object is
                                    // not a TaPart.
                                    MoveToMidZone((resultVerify[i].AssemblyObject as TaPart), currentFeature, _fromFeatures[index]);
                                }
                            }
                        }
                    }
                    //Move it
                    for (int i = 0; !correct && i < resultVerify.Count; i++)
                    {
                        for (int j = 0; !correct && j < resultVerify[i].AssemblyFeatures.Count; j++)
                        {
                            TaAssemblyFeature currentFeature = resultVerify[i].AssemblyFeatures[j];
                            // A result object that is not a TaPart gives a null tpart here.
                            TaPart tpart = (resultVerify[i].AssemblyObject as TaPart);
                            //Use computed features
                            if (currentFeature.Feature != null)
                            {
                                // The same index is used into finals and into _fromFeatures, so
                                // the two collections must be parallel.
                                int index = _fromFeatures.IndexOf(currentFeature.Feature);
                                if (index >= 0)
                                {
                                    //Move it.
                                    GeoUnitVector direction = _measurement.Direction.Clone() as GeoUnitVector;
                                    // This is the baseline measurement before this feature's final
                                    // geometry is applied. Earlier features' changes are not
                                    // undone inside the loop, so each baseline already includes
                                    // them.
                                    double moveValueFirst = MoveAndMeasureInprocess(type, tpart, currentFeature, null, false, _fromFeatures, direction,false);

                                    // Only the first feature of the first result sets rssNominal.
                                    // If that feature has no match in _fromFeatures, rssNominal
                                    // keeps its passed-in value and rssNominalSet stays false.
                                    if (i == 0 && j == 0)
                                    {
                                        rssNominal = moveValueFirst;
                                        rssNominalSet = true;
                                    }
                                    // Applies the final geometry from finals onto the working
                                    // feature in _fromFeatures, using the same direction clone as
                                    // the baseline measurement.
                                    CopyActualVerifyMovements(tpart, currentFeature, finals[index], _fromFeatures[index], direction);
                                    // The difference between the two measurements is this
                                    // feature's own contribution. For example, a baseline of 25.00
                                    // and a second reading of 25.12 give a MovementDistance of
                                    // 0.12.
                                    double moveValueSecond = MoveAndMeasureInprocess(type, tpart, currentFeature, null, false, _fromFeatures, direction, false) - moveValueFirst;
                                    currentFeature.MovementDistance = moveValueSecond;
                                    currentFeature.NominalShift = 0;
                                    // A ChainReferences value above zero makes the feature part of
                                    // the scaling step below.
                                    currentFeature.ChainReferences = 10;
                                }
                                else
                                {
                                    // A feature that has a Feature but no match in _fromFeatures
                                    // is zeroed. Its shift and chain fields are reset only when it
                                    // had a nonzero distance.
                                    if (currentFeature.MovementDistance != 0)
                                    {
                                        currentFeature.MovementDistance = 0;
                                        currentFeature.NominalShift = 0;
                                        currentFeature.ChainReferences = 10;
                                    }
                                }
                            }
                            else
                            {
                                // Features with no Feature get a zero distance. Their NominalShift
                                // and ChainReferences are left unchanged.
                                currentFeature.MovementDistance = 0;
                            }
                        }
                    }

                    // This is checked again against the rssNominal that may have just been set
                    // from the first baseline.
                    correct = VerifyMovementValue(measurement - rssNominal, resultVerify);

                    //Cache dimensions
                    List<double> dims = new List<double>();
                    if (correct)
                    {
                        for (int i = 0; i < resultVerify.Count; i++)
                        {
                            for (int j = 0; j < resultVerify[i].AssemblyFeatures.Count; j++)
                            {
                                dims.Add(resultVerify[i].AssemblyFeatures[j].MovementDistance);
                            }
                        }
                    }

                    //Move nothing, restore nominal values.
                    GeoPoint mp = new GeoPoint();
                    // MoveAndMeasure gets a default GeoPoint, and its return value is ignored.
                    MoveAndMeasure(type, result, mp);

                    if (correct)
                    {
                        // dims is read with a running index in the same nested order in which it
                        // was filled. The result and feature counts therefore must not change
                        // between the two passes.
                        int index = 0;
                        for (int i = 0; i < resultVerify.Count; i++)
                        {
                            for (int j = 0; j < resultVerify[i].AssemblyFeatures.Count; j++)
                            {
                                resultVerify[i].AssemblyFeatures[j].MovementDistance = dims[index];
                                resultVerify[i].AssemblyFeatures[j].NominalShift = 0;
                                resultVerify[i].AssemblyFeatures[j].ChainReferences = 10;
                                index++;
                            }
                        }
                    }
                }
                // This runs when the first check failed and the rebuild did not fix it. It does
                // not run when the first check passed.
                if (!correct)
                {
                    //Scale the movements so that they add up to the expected value.
                    double sum = SumMovements(resultVerify);
                    // When the sum is zero or negative, the distances are left unscaled.
                    if (sum > 0)
                    {
                        // The ratio is always positive. For example, an expected 0.3 with a sum of
                        // 0.2 gives 1.5, so distances of 0.12 and 0.08 become 0.18 and 0.12.
                        double multiply = Math.Abs((measurement - rssNominal) / sum);
                        for (int i = 0; i < resultVerify.Count; i++)
                        {
                            for (int j = 0; j < resultVerify[i].AssemblyFeatures.Count; j++)
                            {
                                // Only features with an assembly method or a positive
                                // ChainReferences are scaled. This includes those the rebuild set
                                // to 10.
                                if ((resultVerify[i].AssemblyFeatures[j].AssemblyMethod != null) || (resultVerify[i].AssemblyFeatures[j].ChainReferences > 0))
                                {
                                    resultVerify[i].AssemblyFeatures[j].MovementDistance *= multiply;
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// UndoCurrentTransformations.
        /// Undo all the nominal transformations on the parts/subassemblies
        /// </summary>
        /// <param name="result"></param>
        private void UndoCurrentTransformations(TaAssemblyObjectResultCollection result)
        {
            // First, features that claim a nonzero distance but have a zero-length Movement vector
            // are cleared. Features with a null Movement are left as they are.
            for (int i = 0; i < result.Count; i++)
            {
                for (int j = 0; j < result[i].AssemblyFeatures.Count; j++)
                {
                    TaAssemblyFeature currentFeature = result[i].AssemblyFeatures[j];
                    if ((currentFeature.MovementDistance != 0) && (currentFeature.Movement != null) && (currentFeature.Movement.Length() == 0))
                    {
                        currentFeature.MovementDistance = 0;
                    }
                }
            }
            // Parts are walked from last to first, so later parts are moved back before the parts
            // listed ahead of them.
            for (int i = (_assembly.AssemblyParts.Count - 1); i >= 0; i--)
            {
                if (_assembly.AssemblyParts[i] is TaSubAssembly)
                {
                    TaSubAssembly subAssembly = _assembly.AssemblyParts[i] as TaSubAssembly;
                    // A subassembly's own sub-parts are undone first, before the subassembly
                    // itself is moved back.
                    UndoMoveAssemblyPart(subAssembly, result);
                }
                if (_assembly.AssemblyParts[i].AssemblyMethod != null)
                {
                    GeoTransform transform = null;
                    bool find = false;
                    // The loop stops at the first result entry whose assembly object equals the
                    // part, and takes the inverse of its transform. With no match, transform stays
                    // null and is still passed on.
                    for (int j = 0; !find && j < result.Count; j++)
                    {
                        if (result[j].AssemblyObject.Equals(_assembly.AssemblyParts[i]))
                        {
                            find = true;
                            transform = result[j].ResultTransform.Invert();
                        }
                    }
                    if (_assembly.AssemblyParts[i] is TaPart)
                    {
                        TaPart part = _assembly.AssemblyParts[i] as TaPart;
                        MoveAssemblyPart(part, transform);
                    }
                    else if (_assembly.AssemblyParts[i] is TaSubAssembly)
                    {
                        TaSubAssembly subAssembly = _assembly.AssemblyParts[i] as TaSubAssembly;
                        MoveAssemblyPart(subAssembly, transform);
                    }
                }
            }
        }
        /// <summary>
        /// Recursive movement undo of mating set constraints.
        /// </summary>
        /// <param name="subAssembly"></param>
        /// <param name="result"></param>
        private void UndoMoveAssemblyPart(TaSubAssembly subAssembly, TaAssemblyObjectResultCollection result)
        {
            // This uses the same reverse-order, depth-first pattern as UndoCurrentTransformations,
            // applied to one subassembly's SubParts.
            for (int i = (subAssembly.SubParts.Count - 1); i >= 0; i--)
            {
                if (subAssembly.SubParts[i] is TaSubAssembly)
                {
                    TaSubAssembly subSubAssembly = subAssembly.SubParts[i] as TaSubAssembly;
                    UndoMoveAssemblyPart(subSubAssembly, result);
                }
                if (subAssembly.SubParts[i].AssemblyMethod != null)
                {
                    GeoTransform transform = null;
                    bool find = false;
                    for (int j = 0; !find && j < result.Count; j++)
                    {
                        // Only the first matching result entry is used; its ResultTransform is
                        // inverted.
                        if (result[j].AssemblyObject.Equals(subAssembly.SubParts[i]))
                        {
                            find = true;
                            transform = result[j].ResultTransform.Invert();
                        }
                    }
                    if (subAssembly.SubParts[i] is TaPart)
                    {
                        TaPart part = subAssembly.SubParts[i] as TaPart;
                        MoveAssemblyPart(part, transform);
                    }
                    else if (subAssembly.SubParts[i] is TaSubAssembly)
                    {
                        TaSubAssembly subAssembly2 = subAssembly.SubParts[i] as TaSubAssembly;
                        MoveAssemblyPart(subAssembly2, transform);
                    }
                }
            }
        }
        /// <summary>
        /// Verify that the movements for a particular feature set equal each other.
        /// </summary>
        /// <param name="measurement">Expected value.</param>
        /// <param name="result"></param>
        /// <returns></returns>
        private bool VerifyMovementValue(double measurement, TaAssemblyObjectResultCollection result)
        {
            // The sum is compared with the absolute value of measurement, so the sign of
            // measurement does not count but the sign of the sum does. For example, with a
            // measurement of -0.3, a sum of 0.3 passes and a sum of -0.3 fails.
            double value = SumMovements(result);

            bool correct = true;

            // A fixed absolute tolerance of 0.0001 is used, whatever the size of the measurement.
            if (Math.Abs(value - Math.Abs(measurement)) > .0001)
            {
                correct = false;
            }
            return correct;
        }
        #endregion
    }
}
