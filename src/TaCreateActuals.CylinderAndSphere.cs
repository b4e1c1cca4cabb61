/*
 * Computes where the actual geometry of a simple cylinder or sphere ends up for a min/max
 * tolerance analysis along a measurement direction. Each method tries the feature's controlling
 * annotations, grouped by X, Y and Z, and calls AxisShift (cylinder) or PointShift (sphere) for
 * each candidate. It keeps the candidate with the smallest reported shift. The cylinder path can
 * also run a reversed-direction pass and an orientation search, scoring poses with
 * ComputeInprocessDistance and keeping the larger value for Maximum and the smaller otherwise.
 * Both methods then write the chosen actual geometry back to the feature, register the
 * contributing annotations, call AddFromPatterns, and return the shift through the ref arguments.
 */
using System;
using System.Linq;
using PrizMetrik.Geometry;
using PrizMetrik.GdtAnalysis;
using PrizMetrik.GdtAnalysisSupport;

namespace SolidWorks.ToleranceAnalysisMinMax
{
    public partial class TaCreateActuals
    {
        #region Cylindrical Feature Movements
        // NOTE: Actuals can be moved in the Z and not just X and Y when there are only 2 parallel primary datums. (right now)
        private void MoveSimpleCylinder(TaComputeType type, TaPart part, GdtVerifiedFeature theVFeat, GeoUnitVector direction, ref double movedist, ref double nominalShift, TaAssemblyFeature feature)
        {
            // Places the actual cylinder of theVFeat and returns its shift in movedist and
            // nominalShift. The incoming value of movedist is also read by the pair filter below,
            // where zero counts as "no result yet". changevect holds the em value of the chosen
            // AxisShift candidate and is added to movedist at the very end.
            double changevect = 0;
            GdtSimpleCylinder sCylFeat = theVFeat.Feature as GdtSimpleCylinder;
            bool isCylinder = false;
            bool isInner = false;
            // Only a GdtCylinder supplies IsInner and IsThreaded. Any other GdtSimpleCylinder
            // keeps both flags false, and a threaded cylinder also gets isCylinder false.
            if (sCylFeat as GdtCylinder != null)
            {
                GdtCylinder cylFeat = sCylFeat as GdtCylinder;
                isInner = cylFeat.IsInner;
                isCylinder = !cylFeat.IsThreaded;
            }


            GeoCylinder NomCyl = sCylFeat.GetNomCylinder();
            // The nominal axis is passed to every AxisShift call. At the end it scales the result
            // by the angle between the axis and the measurement direction.
            GeoUnitVector zaxis = new GeoUnitVector(NomCyl.I, NomCyl.J, NomCyl.K);

            GeoTransform xform = new GeoTransform();
            GeoVector actMovVector = new GeoVector();
            bool containXY = false;

            // This runs before any AxisShift call, so every candidate below sees the datum state
            // it sets.
            SetActualDatumToMCMBonus(part, theVFeat, sCylFeat, isCylinder, isInner, feature);
            GdtAnnotation xControl = null;
            GdtAnnotation yControl = null;


            // After the passes, true keeps the actual cylinder's own radius and false forces
            // oldRadius, the radius reported by the chosen candidate.
            bool CanChangeSize = true; //bool setting for whether the feature changes size or not.
            double oldRadius = 0; double tolvalue = 0;

            // The diameter given here is twice the nominal radius, the same value later passed to
            // each AxisShift call.
            ComputeFeatureLimits(theVFeat, NomCyl.R * 2, false, feature);

            GdtAnnotationCollection dotted = new GdtAnnotationCollection();

            // True only for Maximum. A larger in-process value then counts as better in every
            // comparison below; for other compute types a smaller value wins.
            bool average = (type == TaComputeType.Maximum);
            // One pass, or two when SW2010Enhancements is set. Pass 1 repeats the candidate search
            // with the direction negated. Its choice replaces pass 0's only if its measured value
            // is better by more than 1e-12.
            for (int passCount = SW2010Enhancements ? 2 : 1, j = 0; j < passCount; j++)
            {
                GeoUnitVector newDir = direction.Clone() as GeoUnitVector;
                // Per-pass candidate state, reset each pass so the reversed pass starts without
                // pass 0's pick.
                GdtAnnotationCollection currDot = new GdtAnnotationCollection();
                double currDist = 0;
                double nsft = 0;
                double currEm = 0;
                GeoTransform currXform = new GeoTransform();
                GeoVector currMov = new GeoVector();
                double currRadius = 0;
                bool currSize = true;
                GdtAnnotation currXControl = null;
                GdtAnnotation currYControl = null;
                // Only the search direction given to AxisShift is negated. The in-process
                // measurement further down still uses the caller's direction.
                if (j == 1)
                {
                    newDir.IJK(-newDir.I, -newDir.J, -newDir.K);
                }

                // Set once any pair or single control is evaluated. When an X/Y pair was
                // evaluated, the X-only and Y-only searches are skipped.
                bool usedMin = false;
                //See if we can correct on the X and the Y.
                if (theVFeat.XControls.Count > 0 && theVFeat.YControls.Count > 0)
                {
                    // The outer loop runs only while XControlled holds, and the inner loop only
                    // while YControlled holds. If either flag is false, no pair is tried and
                    // usedMin stays false.
                    for (int i = 0; (theVFeat.XControlled && (i < theVFeat.XControls.Count)); i++)
                    {
                        if (theVFeat.XControls[i] is GdtTangency)
                        {
                            // Don't worry about these yet, because we don't know what balloon value they
                            // will have. (ie balloon number of contact point, etc.)
                            continue;
                        }
                        // Reset for each X control, so the "same annotation for both axes" state
                        // carries only across the Y controls of one X control.
                        containXY = false;
                        for (int k = 0; (theVFeat.YControlled && (k < theVFeat.YControls.Count)); k++)
                        {
                            if (theVFeat.YControls[k] is GdtTangency)
                            {
                                // Don't worry about these yet, because we don't know what balloon value they
                                // will have. (ie balloon number of contact point, etc.)
                                continue;
                            }
                            usedMin = true;
                            double yDist = 0;
                            double nsftY = 0;
                            double emY = 0;
                            GeoTransform xformY = new GeoTransform();
                            GeoVector movY = new GeoVector();
                            bool currSizeY = true;
                            double radiusY = 0;
                            GdtAnnotationCollection dotY = new GdtAnnotationCollection();
                            // AxisShift fills the distance, nominal shift, transform, move vector
                            // (movY is passed in to be filled), em value, size flag, radius and
                            // dotted annotations for this X/Y pair.
                            AxisShift(type, theVFeat, theVFeat.XControls[i], theVFeat.YControls[k],
                                zaxis, NomCyl.R * 2.0, isCylinder, isInner, newDir, ref yDist, ref nsftY, ref xformY, movY, ref emY, feature, ref currSizeY, ref radiusY, dotY);
                            // A candidate is taken if it is shorter than the current best, or if
                            // nothing is chosen yet (currDist zero). Example: pairs giving 0.03,
                            // then 0.01, then 0.02 keep 0.01. A zero distance counts as "none", so
                            // it never blocks a later candidate.
                            if ((yDist < currDist || currDist == 0) || containXY)
                            {
                                // A pair whose X and Y are the same annotation passes only when
                                // containXY holds, when both movedist and currDist are zero, or on
                                // the reversed pass. A pair of two different annotations always
                                // passes.
                                if (containXY || ((movedist == 0 && currDist == 0) || (j == 1 || !theVFeat.XControls[i].Equals(theVFeat.YControls[k]))))
                                {
                                    // Records whether the chosen pair uses one annotation for both
                                    // axes.
                                    containXY = theVFeat.XControls[i].Equals(theVFeat.YControls[k]);
                                    currDist = yDist;
                                    currDot = dotY;
                                    currEm = emY;
                                    currXform = xformY;
                                    currMov = movY;
                                    nsft = nsftY;
                                    currSize = currSizeY;
                                    currRadius = radiusY;
                                    currXControl = theVFeat.XControls[i];
                                    currYControl = theVFeat.YControls[k];
                                }
                            }
                        }
                    }
                }

                //Get only ones from X if not used minimum.
                if (!usedMin && theVFeat.XControls.Count > 0)
                {
                    // Reached only when no X/Y pair was evaluated. Each non-tangency X control is
                    // passed to AxisShift as both the X and the Y control.
                    for (int i = 0; i < theVFeat.XControls.Count; i++)
                    {
                        if (theVFeat.XControls[i] is GdtTangency)
                        {
                            // Don't worry about these yet, because we don't know what balloon value they
                            // will have. (ie balloon number of contact point, etc.)
                            continue;
                        }
                        usedMin = true;
                        double xDist = 0;
                        double nsftX = 0;
                        double emX = 0;
                        GeoTransform xformX = new GeoTransform();
                        GeoVector movX = new GeoVector();
                        bool currSizeX = true;
                        double radiusX = 0;
                        GdtAnnotationCollection dotX = new GdtAnnotationCollection();
                        AxisShift(type, theVFeat, theVFeat.XControls[i], theVFeat.XControls[i],
                            zaxis, NomCyl.R * 2.0, isCylinder, isInner, newDir, ref xDist, ref nsftX, ref xformX, movX, ref emX, feature, ref currSizeX, ref radiusX, dotX);
                        if ((xDist < currDist || currDist == 0) || containXY)
                        {
                            containXY = true;
                            currDist = xDist;
                            currDot = dotX;
                            currEm = emX;
                            currXform = xformX;
                            currMov = movX;
                            nsft = nsftX;
                            currSize = currSizeX;
                            currRadius = radiusX;
                            currXControl = theVFeat.XControls[i];
                            // A single control won, so the second control slot is cleared.
                            currYControl = null;
                        }
                    }
                }

                //Get only ones from Y if not used minimum.
                if (!usedMin && theVFeat.YControls.Count > 0)
                {
                    // Same search over Y controls, reached only when neither a pair nor an X
                    // control was evaluated.
                    for (int i = 0; i < theVFeat.YControls.Count; i++)
                    {
                        if (theVFeat.YControls[i] is GdtTangency)
                        {
                            // Don't worry about these yet, because we don't know what balloon value they
                            // will have. (ie balloon number of contact point, etc.)

                            continue;
                        }
                        usedMin = true;
                        double yDist = 0;
                        double nsftY = 0;
                        double emY = 0;
                        GeoTransform xformY = new GeoTransform();
                        GeoVector movY = new GeoVector();
                        bool currSizeY = true;
                        double radiusY = 0;
                        GdtAnnotationCollection dotY = new GdtAnnotationCollection();

                        AxisShift(type, theVFeat, theVFeat.YControls[i], theVFeat.YControls[i],
                            zaxis, NomCyl.R * 2.0, isCylinder, isInner, newDir, ref yDist, ref nsftY, ref xformY, movY, ref emY, feature, ref currSizeY, ref radiusY, dotY);
                        if ((yDist < currDist || currDist == 0) || containXY)
                        {
                            containXY = true;
                            currDist = yDist;
                            currDot = dotY;
                            currEm = emY;
                            currXform = xformY;
                            currMov = movY;
                            nsft = nsftY;
                            currSize = currSizeY;
                            currRadius = radiusY;
                            // The Y control goes into the first slot, so AddContributing and
                            // AddFromPatterns see it as the primary control.
                            currXControl = theVFeat.YControls[i];
                            currYControl = null;
                        }
                    }
                }

                //Second Pass.  Compute the Actuals to max the inprocess dimension.
                double meas = 0;
                // Scoring only happens with two passes. With one pass, meas stays 0, tolvalue
                // becomes 0 and the pass-0 choice is final.
                if (passCount > 1)
                {
                    // On pass 0, CanChangeSize is still its initial true, so the actual radius is
                    // read. On pass 1, it holds pass 0's size flag, and oldRadius may be the
                    // pass-0 candidate radius instead.
                    oldRadius = CanChangeSize ? sCylFeat.GetActCylinder().R : oldRadius;
                    GeoCylinder measCyl = NomCyl.Transform(currXform);
                    // Cosine between the transformed and nominal axes. Dividing the shift by it
                    // lengthens the move for a tilted axis; e.g. cosangle 0.5 doubles it.
                    double cosangle = new GeoUnitVector(measCyl.I, measCyl.J, measCyl.K).Dot(new GeoUnitVector(NomCyl.I, NomCyl.J, NomCyl.K));
                    GeoUnitVector measdir = new GeoUnitVector(newDir.I, newDir.J, newDir.K);
                    // Size of the chosen move along the search direction. Example: currMov (0.02,
                    // 0.01, 0) and newDir (-1, 0, 0) give 0.02. With cosangle 1, the cylinder is
                    // shifted 0.02 along -X.
                    double distort = Math.Abs(currMov.Dot(new GeoVector(measdir.I, measdir.J, measdir.K)));
                    GeoVector movvect = new GeoVector(measdir.I * distort / cosangle, measdir.J * distort / cosangle, measdir.K * distort / cosangle);
                    measCyl.XYZIJKR(measCyl.X + movvect.I, measCyl.Y + movvect.J, measCyl.Z + movvect.K, measCyl.I, measCyl.J, measCyl.K, oldRadius);
                    GeoTransform xf2 = CylinderTransform(NomCyl, measCyl);
                    // Both passes are scored along the caller's direction, so their values can be
                    // compared.
                    meas = _computation.ComputeInprocessDistance(type, part, feature, xf2, direction);

                }

                // Pass 0 is always recorded, and its measured value becomes the baseline tolvalue
                // for pass 1.
                if (j == 0)
                {
                    tolvalue = meas;
                    movedist = currDist;
                    nominalShift = nsft;
                    changevect = currEm;
                    xform = currXform;
                    xControl = currXControl;
                    yControl = currYControl;
                    actMovVector = currMov;
                    oldRadius = currRadius;
                    CanChangeSize = currSize;
                    foreach (GdtAnnotation dot in currDot)
                    {
                        dotted.Add(dot);
                    }
                }
                else if ((average && meas - 1e-12 > tolvalue) || (!average && meas + 1e-12 < tolvalue))
                {
                    // The reversed pass replaces pass 0 only when strictly better beyond 1e-12, so
                    // a tie keeps the pass-0 candidate.
                    movedist = currDist;
                    nominalShift = nsft;
                    changevect = currEm;
                    xform = currXform;
                    xControl = currXControl;
                    yControl = currYControl;
                    // Cleared so only the winning pass's dotted annotations are registered.
                    dotted.Clear();
                    actMovVector = currMov;
                    oldRadius = currRadius;
                    CanChangeSize = currSize;
                    foreach (GdtAnnotation dot in currDot)
                    {
                        dotted.Add(dot);
                    }

                }


            }
            #region Annotations
            // yControl is null whenever a single-axis candidate won. Both control slots are null
            // when every control was a tangency.
            AddContributing(xControl, feature);
            AddContributing(yControl, feature);
            for (int i = 0; dotted != null && i < dotted.Count; ++i)
            {
                AddContributing(dotted[i], feature);
            }
            #endregion

            // Set before the orientation check, so it holds in both branches below.
            feature.CanHaveOrientation = true;
            // The orientation search runs only when the measurement enables orientations and
            // accepts this feature. Otherwise the else branch applies xform and actMovVector
            // directly.
            if (_computation.Measurement.DoOrientations && _computation.Measurement.OrientFeature(feature.Feature))
            {
                // Refreshes oldRadius from the actual cylinder when size may change, so every
                // orientation pose below uses the same radius.
                oldRadius = CanChangeSize ? sCylFeat.GetActCylinder().R : oldRadius;

                // Get the min or max inprocess value without orientations
                double initialMeasure = _computation.ComputeInprocessDistance(type, part, feature, xform, direction);

                // Compute an orientation from the current nominal type
                // For all orientations, is it better than previous settings
                GeoCylinder measCyl = NomCyl.Transform(xform);
                // Rebuilds the chosen pose with the same tilt correction, but moves by the full
                // length of actMovVector along its own direction. newMeasure is the score each
                // orientation must beat.
                double cosangle = new GeoUnitVector(measCyl.I, measCyl.J, measCyl.K).Dot(new GeoUnitVector(NomCyl.I, NomCyl.J, NomCyl.K));
                GeoUnitVector measdir = new GeoUnitVector(actMovVector.I, actMovVector.J, actMovVector.K);
                double distort = actMovVector.Length();
                GeoVector movvect = new GeoVector(measdir.I * distort / cosangle, measdir.J * distort / cosangle, measdir.K * distort / cosangle);
                measCyl.XYZIJKR(measCyl.X + movvect.I, measCyl.Y + movvect.J, measCyl.Z + movvect.K, measCyl.I, measCyl.J, measCyl.K, oldRadius);
                GeoTransform xf3 = CylinderTransform(NomCyl, measCyl);
                // newMeasure starts as this pose's score. The final movedist is its value after
                // the search minus initialMeasure.
                double newMeasure = _computation.ComputeInprocessDistance(type, part, feature, xf3, direction);

                // currentBest starts as this pose, so SetActCylinder receives it even if no
                // orientation scores better.
                GeoCylinder currentBest = measCyl;
                // Ability to rotate the Measure Cyl
                GeoUnitVector orientVector = new GeoUnitVector(measCyl.I, measCyl.J, measCyl.K);
                // These are filled by FindTheOrientation through its ref parameters.
                bool XYHasTangencies = false;
                double OldDeviation = 0;
                GdtAnnotation oldTangency = null;
                GdtAnnotation newTangency = null;
                //Check for possible explosion of projected tolerance zone.  If it explodes, bring it back...these should be orthogonal
                double xtra = FindTheOrientation(part, sCylFeat, direction, theVFeat, NomCyl.R * 2.0, isCylinder, isInner, ref CanChangeSize, ref oldRadius, ref XYHasTangencies, ref OldDeviation, ref oldTangency);
                // The part of movedist left after half of xtra. Example: movedist 0.04, xtra 0.02
                // gives 0.03. With movedist 0.01 and xtra 0.03 it is -0.005, which is clamped to
                // 0; with an xControl, xtra is also cut to 0.01.
                double startShift = movedist - (xtra / 2.0);
                if (xControl != null && startShift < 0.0)
                {
                    startShift = 0;
                    xtra = movedist;
                }
                else if (xControl == null && startShift < 0)
                {
                    startShift = 0.0;
                }
                // Samples NbOrientations evenly spaced angles; four gives 0, π/2, π and 3π/2. Each
                // sample is tried with both signs of the returned rotation angle.
                for (int i = 0; i < _computation.Measurement.NbOrientations; ++i)
                {
                    //Nominal*Convert(Orient)*Actual
                    //Nominal*Convert(Orient)*Orient^-1*measCyl
                    //+Tangent Shift
                    double ang = i * (2 * Math.PI) / _computation.Measurement.NbOrientations;
                    double whatwhat = 0;
                    GeoPoint centerOrient = new GeoPoint();
                    // A null result skips this angle. Otherwise it yields the rotation axis, the
                    // rotation angle in whatwhat, and the pivot point centerOrient.
                    GeoUnitVector orient = GetOrientationVector(ang, sCylFeat, xtra, XYHasTangencies, OldDeviation, orientVector, ref whatwhat, ref centerOrient);
                    if (orient != null)
                    {
                        // The nominal cylinder is moved to centerOrient, keeping its nominal axis
                        // and radius, and then placed with the chosen transform.
                        GeoCylinder newMeasure1 = NomCyl.Clone() as GeoCylinder;
                        newMeasure1.XYZIJKR(centerOrient.X, centerOrient.Y, centerOrient.Z, newMeasure1.I, newMeasure1.J, newMeasure1.K, newMeasure1.R);
                        //No changes in size yet
                        measCyl = newMeasure1.Transform(xform);

                        //Find the intersection of plane and line.
                        GeoPlane orientPlane = new GeoPlane();
                        // The plane passes through centerOrient with the nominal axis as its
                        // normal. Intersecting the placed axis with it gives the pivot point for
                        // the rotation.
                        orientPlane.XYZIJK(centerOrient.X, centerOrient.Y, centerOrient.Z, newMeasure1.I, newMeasure1.J, newMeasure1.K);


                        GeoLine aLine = new GeoLine();
                        aLine.XYZIJK(measCyl.X, measCyl.Y, measCyl.Z, measCyl.I, measCyl.J, measCyl.K);
                        GeoPoint movePoint = GeoPoint.Intersect(aLine, orientPlane);
                        measCyl.XYZIJKR(movePoint.X, movePoint.Y, movePoint.Z, measCyl.I, measCyl.J, measCyl.K, oldRadius);
                        GeoUnitVector neworient = new GeoUnitVector(measCyl.I, measCyl.J, measCyl.K);
                        // Rotated by -whatwhat here and by +whatwhat in the second trial below.
                        GeoUnitVector neworient1 = neworient.RotateAbout(orient, -whatwhat);
                        // The cylinder is pulled back along the chosen move's direction by
                        // (nominalShift - startShift)/cosangle. Example: nominalShift 0.03,
                        // startShift 0.01 and cosangle 1 pull it back 0.02.
                        GeoUnitVector newMove = new GeoUnitVector(actMovVector.I, actMovVector.J, actMovVector.K);
                        //Move it over by the val we need for measurement
                        movvect = new GeoVector(newMove.I * (nominalShift - startShift) / cosangle, newMove.J * (nominalShift - startShift) / cosangle,
                            newMove.K * (nominalShift - startShift) / cosangle);

                        measCyl.XYZIJKR(measCyl.X - movvect.I, measCyl.Y - movvect.J, measCyl.Z - movvect.K, neworient1.I, neworient1.J, neworient1.K, measCyl.R);
                        GeoTransform xf1 = CylinderTransform(NomCyl, measCyl);
                        double orientMeasure = _computation.ComputeInprocessDistance(type, part, feature, xf1, direction);
                        // Same strict 1e-12 rule as the pass comparison. newTangency takes
                        // FindTheOrientation's tangency only when some orientation wins.
                        if (average && orientMeasure - 1e-12 > newMeasure)
                        {
                            newMeasure = orientMeasure;
                            currentBest = measCyl;
                            newTangency = oldTangency;

                        }
                        else if (!average && orientMeasure + 1e-12 < newMeasure)
                        {
                            newMeasure = orientMeasure;
                            currentBest = measCyl;
                            newTangency = oldTangency;

                        }

                        // measCyl was changed by the first trial, so it is rebuilt from
                        // newMeasure1. The pivot point and pull-back vector from the first trial
                        // are reused.
                        measCyl = newMeasure1.Transform(xform);
                        measCyl.XYZIJKR(movePoint.X, movePoint.Y, movePoint.Z, measCyl.I, measCyl.J, measCyl.K, oldRadius);
                        neworient1 = neworient.RotateAbout(orient, whatwhat);
                        //Move it over by the val we need for measurement
                        measCyl.XYZIJKR(measCyl.X - movvect.I, measCyl.Y - movvect.J, measCyl.Z - movvect.K, neworient1.I, neworient1.J, neworient1.K, measCyl.R);
                        xf1 = CylinderTransform(NomCyl, measCyl);
                        orientMeasure = _computation.ComputeInprocessDistance(type, part, feature, xf1, direction);
                        if (average && orientMeasure - 1e-12 > newMeasure)
                        {
                            newMeasure = orientMeasure;
                            currentBest = measCyl;
                            newTangency = oldTangency;
                        }
                        else if (!average && orientMeasure + 1e-12 < newMeasure)
                        {
                            newMeasure = orientMeasure;
                            currentBest = measCyl;
                            newTangency = oldTangency;
                        }
                        
                    }
                }
                // newTangency is still null if no orientation beat the starting pose.
                AddContributing(newTangency, feature);

                // Set act cylinder
                sCylFeat.SetActCylinder(currentBest);
                //If perpendicular to measurement, then the center of the circle doesn't matter
                if (Math.Abs(zaxis.Dot(direction)) > 0.9998476951563913)
                {
                    // Only when the nominal axis is within this threshold of the direction is the
                    // em contribution dropped. This happens in the orientation branch only.
                    changevect = 0;
                }
                // Replaces the AxisShift distance with the gain of the best orientation pose over
                // the unoriented score.
                movedist = newMeasure - initialMeasure;

                // dotArg becomes the sine of the angle between the axis and the direction. The
                // clamp guards against rounding making 1 - dot² slightly negative. Example: dot
                // 0.6 gives 0.8, so a movedist of 0.01 becomes 0.008 plus changevect.
                double dotArg = Math.Abs(zaxis.Dot(direction));
                double kSinTerm = 1 - (dotArg * dotArg);
                dotArg = Math.Sqrt(kSinTerm < 0 ? 0 : kSinTerm);

                movedist = (movedist * dotArg) + changevect;
                nominalShift = nominalShift * dotArg;

                // Cylinders have no third control, so the Z slot is null.
                AddFromPatterns(xControl, yControl, null, movedist, nominalShift, xform, actMovVector);
                feature.Movement = actMovVector;
                // The feature's flag only moves from true to false: once false, it stays false
                // whatever this candidate reports.
                feature.CanChangeSize = feature.CanChangeSize ? CanChangeSize : feature.CanChangeSize;
            }
            else
            {
                // Without orientations, the actual cylinder is placed by the chosen transform and
                // then translated by actMovVector. It keeps its radius if size may change,
                // otherwise it takes the chosen candidate's radius.
                GeoCylinder newCyl = sCylFeat.GetActCylinder().Transform(xform);
                newCyl.XYZIJKR(newCyl.X + actMovVector.I, newCyl.Y + actMovVector.J, newCyl.Z + actMovVector.K, newCyl.I, newCyl.J, newCyl.K, CanChangeSize ? newCyl.R : oldRadius);
                sCylFeat.SetActCylinder(newCyl);
                double dotArg = Math.Abs(zaxis.Dot(direction));
                double kSinTerm = 1 - (dotArg * dotArg);
                dotArg = Math.Sqrt(kSinTerm < 0 ? 0 : kSinTerm);
                // Here movedist is still the chosen AxisShift distance. It is scaled by the same
                // sine, and changevect is added without the near-parallel check.
                movedist = (movedist * dotArg) + changevect;
                nominalShift = nominalShift * dotArg;
                AddFromPatterns(xControl, yControl, null, movedist, nominalShift, xform, actMovVector);
                feature.Movement = actMovVector;
                feature.CanChangeSize = feature.CanChangeSize ? CanChangeSize : feature.CanChangeSize;
            }
        }
        #endregion

        #region Spherical Feature Movements
        /// <summary>
        /// Places the actual sphere of theVFeat from its X, Y and Z controls through PointShift and
        /// returns the shift. The incoming movedist acts as the best distance so far, and zero
        /// means none chosen yet. Unlike the cylinder, there is no reversed pass, no orientation
        /// search and no tangency skip.
        /// </summary>
        private void MoveSimpleSphere(TaComputeType type, TaPart part, GdtVerifiedFeature theVFeat, GeoUnitVector direction, ref double movedist, ref double nominalShift, TaAssemblyFeature feature)
        {
            double changevect = 0;
            GdtSimpleSphere sSphFeat = theVFeat.Feature as GdtSimpleSphere;
            bool isSphere = false;
            bool isInner = false;
            // isSphere is true only for a GdtSphere. Any other simple sphere passes false for both
            // flags.
            if (sSphFeat as GdtSphere != null)
            {
                GdtSphere cylFeat = sSphFeat as GdtSphere;
                isInner = cylFeat.IsInner;
                isSphere = true;
            }

            GeoSphere NomSphere = sSphFeat.GetNomSphere();
            GeoTransform xform = new GeoTransform();
            GeoVector actMovVector = new GeoVector();
            bool containXYZ = false;

            // Runs before any PointShift call, so every candidate sees the datum state it sets.
            SetActualDatumToMCMBonus(part, theVFeat, sSphFeat, isSphere, isInner, feature);
            GdtAnnotation xControl = null;
            GdtAnnotation yControl = null;
            GdtAnnotation zControl = null;
            bool CanChangeSize = true; //bool setting for whether the feature changes size or not.
            double newRadius = 0;
            
            // Stays null when the feature has no controls; the annotation loop below checks for
            // null.
            GdtAnnotationCollection dotted = null;
            // Only one branch runs: all three axes give triples. Otherwise the first of X+Y, X+Z
            // or Y+Z with controls gives pairs. Otherwise a single axis is tried in X, Y, Z order.
            // Absent axes are passed to PointShift as null.
            if (theVFeat.XControls.Count > 0 && theVFeat.YControls.Count > 0 && theVFeat.ZControls.Count > 0)
            {
                // The multi-axis loops are gated by the XControlled, YControlled and ZControlled
                // flags; the single-axis loops further down are not.
                for (int i = 0; (theVFeat.XControlled && (i < theVFeat.XControls.Count)); i++)
                {
                    for (int j = 0; (theVFeat.YControlled && (j < theVFeat.YControls.Count)); j++)
                    {
                        containXYZ = false;
                        for (int k = 0; (theVFeat.ZControlled && (k < theVFeat.ZControls.Count)); k++)
                        {
                            double newDist = 0;
                            double nsft = 0;
                            double em = 0;
                            GeoTransform xform3 = new GeoTransform();
                            GeoVector actMovVector3 = new GeoVector();
                            bool CanChangeSize3 = true;
                            double newRadius3 = 0;
                            GdtAnnotationCollection dotted3 = new GdtAnnotationCollection();
                            PointShift(type, theVFeat, theVFeat.XControls[i], theVFeat.YControls[j], theVFeat.ZControls[k], NomSphere.R * 2.0, isSphere, isInner, direction, ref newDist, ref nsft, ref xform3, actMovVector3, ref em, feature, ref CanChangeSize3, ref newRadius3, dotted3);
                            // Taken if shorter than the best, if no best yet (movedist zero), or
                            // if containXYZ holds. Because movedist is a ref argument, a nonzero
                            // value from the caller must be beaten.
                            if ((newDist < movedist) || (movedist == 0) || (containXYZ))
                            {
                                // Rejected only when X equals both Y and Z, movedist is nonzero
                                // and containXYZ is false. Any triple with a distinct annotation
                                // passes.
                                if ((containXYZ) || (movedist == 0) || (!theVFeat.XControls[i].Equals(theVFeat.YControls[j]) || (!theVFeat.XControls[i].Equals(theVFeat.ZControls[k]))))
                                {
                                    // Records whether one annotation controls all three axes.
                                    containXYZ = (theVFeat.XControls[i].Equals(theVFeat.YControls[j]) && theVFeat.XControls[i].Equals(theVFeat.ZControls[k]));
                                    movedist = newDist;
                                    nominalShift = nsft;
                                    xform = xform3;
                                    actMovVector = actMovVector3;
                                    changevect = em;
                                    CanChangeSize = CanChangeSize3;
                                    newRadius = newRadius3;
                                    xControl = theVFeat.XControls[i];
                                    yControl = theVFeat.YControls[j];
                                    zControl = theVFeat.ZControls[k];
                                    dotted = dotted3;
                                }
                            }
                        }
                    }
                }
            }
            else if (theVFeat.XControls.Count > 0 && theVFeat.YControls.Count > 0)
            {
                for (int i = 0; (theVFeat.XControlled && (i < theVFeat.XControls.Count)); i++)
                {
                    containXYZ = false;

                    for (int j = 0; (theVFeat.YControlled && (j < theVFeat.YControls.Count)); j++)
                    {
                        double newDist = 0;
                        double nsft = 0;
                        double em = 0;
                        GeoTransform xform3 = new GeoTransform();
                        GeoVector actMovVector3 = new GeoVector();
                        bool CanChangeSize3 = true;
                        double newRadius3 = 0;
                        GdtAnnotationCollection dotted2 = new GdtAnnotationCollection();
                        PointShift(type, theVFeat, theVFeat.XControls[i], theVFeat.YControls[j], null, NomSphere.R * 2.0, isSphere, isInner, direction, ref newDist, ref nsft, ref xform3, actMovVector3, ref em, feature, ref CanChangeSize3, ref newRadius3, dotted2);
                        if ((newDist < movedist) || (movedist == 0) || (containXYZ))
                        {
                            if ((containXYZ) || (movedist == 0) || (!theVFeat.XControls[i].Equals(theVFeat.YControls[j])))
                            {
                                // Records whether one annotation controls both X and Y in the
                                // chosen pair.
                                containXYZ = (theVFeat.XControls[i].Equals(theVFeat.YControls[j]));
                                movedist = newDist;
                                nominalShift = nsft;
                                xform = xform3;
                                actMovVector = actMovVector3;
                                changevect = em;
                                xControl = theVFeat.XControls[i];
                                yControl = theVFeat.YControls[j];
                                zControl = null;
                                CanChangeSize = CanChangeSize3;
                                newRadius = newRadius3;
                                dotted = dotted2;
                            }
                        }
                    }
                }
            }
            else if (theVFeat.XControls.Count > 0 && theVFeat.ZControls.Count > 0)
            {
                for (int i = 0; (theVFeat.XControlled && (i < theVFeat.XControls.Count)); i++)
                {
                    containXYZ = false;

                    for (int j = 0; (theVFeat.ZControlled && (j < theVFeat.ZControls.Count)); j++)
                    {
                        double newDist = 0;
                        double nsft = 0;
                        double em = 0;
                        GeoTransform xform3 = new GeoTransform();
                        GeoVector actMovVector3 = new GeoVector();
                        bool CanChangeSize3 = true;
                        double newRadius3 = 0;
                        GdtAnnotationCollection dotted3 = new GdtAnnotationCollection();
                        // The Z control is passed as PointShift's second control and kept in the
                        // yControl slot.
                        PointShift(type, theVFeat, theVFeat.XControls[i], theVFeat.ZControls[j], null, NomSphere.R * 2.0, isSphere, isInner, direction, ref newDist, ref nsft, ref xform3, actMovVector3, ref em, feature, ref CanChangeSize3, ref newRadius3, dotted3);
                        if ((newDist < movedist) || (movedist == 0) || (containXYZ))
                        {
                            if ((containXYZ) || (movedist == 0) || (!theVFeat.XControls[i].Equals(theVFeat.ZControls[j])))
                            {
                                containXYZ = (theVFeat.XControls[i].Equals(theVFeat.ZControls[j]));
                                movedist = newDist;
                                nominalShift = nsft;
                                xform = xform3;
                                actMovVector = actMovVector3;
                                changevect = em;
                                xControl = theVFeat.XControls[i];
                                // The slots are positional, so the Z control of this pair becomes
                                // yControl.
                                yControl = theVFeat.ZControls[j];
                                zControl = null;
                                CanChangeSize = CanChangeSize3;
                                newRadius = newRadius3;
                                dotted = dotted3;
                            }
                        }
                    }
                }
            }
            else if (theVFeat.YControls.Count > 0 && theVFeat.ZControls.Count > 0)
            {
                for (int i = 0; (theVFeat.YControlled && (i < theVFeat.YControls.Count)); i++)
                {
                    containXYZ = false;

                    for (int j = 0; (theVFeat.ZControlled && (j < theVFeat.ZControls.Count)); j++)
                    {
                        double newDist = 0;
                        double nsft = 0;
                        double em = 0;
                        GeoTransform xform3 = new GeoTransform();
                        GeoVector actMovVector3 = new GeoVector();
                        bool CanChangeSize3 = true;
                        double newRadius3 = 0;
                        GdtAnnotationCollection dotted2 = new GdtAnnotationCollection();
                        // Y and Z fill the first two slots of PointShift and of the stored
                        // controls.
                        PointShift(type, theVFeat, theVFeat.YControls[i], theVFeat.ZControls[j], null, NomSphere.R * 2.0, isSphere, isInner, direction, ref newDist, ref nsft, ref xform3, actMovVector3, ref em, feature, ref CanChangeSize3, ref newRadius3, dotted2);
                        if ((newDist < movedist) || (movedist == 0) || (containXYZ))
                        {
                            if ((containXYZ) || (movedist == 0) || (!theVFeat.YControls[i].Equals(theVFeat.ZControls[j])))
                            {
                                containXYZ = (theVFeat.YControls[i].Equals(theVFeat.ZControls[j]));
                                movedist = newDist;
                                nominalShift = nsft;
                                xform = xform3;
                                actMovVector = actMovVector3;
                                changevect = em;
                                xControl = theVFeat.YControls[i];
                                yControl = theVFeat.ZControls[j];
                                zControl = null;
                                CanChangeSize = CanChangeSize3;
                                newRadius = newRadius3;
                                dotted = dotted2;
                            }
                        }
                    }
                }
            }
            else if (theVFeat.XControls.Count > 0)
            {
                // Single-axis search over X controls, reached only when no two-axis combination
                // had controls.
                containXYZ = false;

                for (int i = 0; (i < theVFeat.XControls.Count); i++)
                {
                    double newDist = 0;
                    double nsft = 0;
                    double em = 0;
                    GeoTransform xform3 = new GeoTransform();
                    GeoVector actMovVector3 = new GeoVector();
                    bool CanChangeSize3 = true;
                    double newRadius3 = 0;
                    GdtAnnotationCollection dotted3 = new GdtAnnotationCollection();

                    // Only the first control is given; PointShift receives null for the other two.
                    PointShift(type, theVFeat, theVFeat.XControls[i], null, null, NomSphere.R * 2.0, isSphere, isInner, direction, ref newDist, ref nsft, ref xform3, actMovVector3, ref em, feature, ref CanChangeSize3, ref newRadius3, dotted3);
                    if ((newDist < movedist) || (movedist == 0) || (containXYZ))
                    {
                        containXYZ = true;
                        movedist = newDist;
                        nominalShift = nsft;
                        xform = xform3;
                        actMovVector = actMovVector3;
                        changevect = em;
                        CanChangeSize = CanChangeSize3;
                        newRadius = newRadius3;
                        xControl = theVFeat.XControls[i];
                        yControl = null;
                        zControl = null;
                        dotted = dotted3;

                    }
                }
            }
            else if (theVFeat.YControls.Count > 0)
            {
                containXYZ = false;

                for (int i = 0; (i < theVFeat.YControls.Count); i++)
                {
                    double newDist = 0;
                    double nsft = 0;
                    double em = 0;
                    GeoTransform xform3 = new GeoTransform();
                    GeoVector actMovVector3 = new GeoVector();
                    bool CanChangeSize3 = true;
                    double newRadius3 = 0;
                    GdtAnnotationCollection dotted3 = new GdtAnnotationCollection();
                    // Same single-axis search over Y, stored in the first slot.
                    PointShift(type, theVFeat, theVFeat.YControls[i], null, null, NomSphere.R * 2.0, isSphere, isInner, direction, ref newDist, ref nsft, ref xform3, actMovVector3, ref em, feature, ref CanChangeSize3, ref newRadius3, dotted3);
                    if ((newDist < movedist) || (movedist == 0) || (containXYZ))
                    {
                        containXYZ = true;
                        movedist = newDist;
                        nominalShift = nsft;
                        xform = xform3;
                        actMovVector = actMovVector3;
                        changevect = em;
                        CanChangeSize = CanChangeSize3;
                        newRadius = newRadius3;
                        xControl = theVFeat.YControls[i];
                        yControl = null;
                        zControl = null;
                        dotted = dotted3;
                    }
                }
            }
            else if (theVFeat.ZControls.Count > 0)
            {
                containXYZ = false;

                for (int i = 0; (i < theVFeat.ZControls.Count); i++)
                {
                    double newDist = 0;
                    double nsft = 0;
                    double em = 0;
                    GeoTransform xform3 = new GeoTransform();
                    GeoVector actMovVector3 = new GeoVector();
                    bool CanChangeSize3 = true;
                    double newRadius3 = 0;
                    GdtAnnotationCollection dotted3 = new GdtAnnotationCollection();
                    // Same single-axis search over Z, stored in the first slot.
                    PointShift(type, theVFeat, theVFeat.ZControls[i], null, null, NomSphere.R * 2.0, isSphere, isInner, direction, ref newDist, ref nsft, ref xform3, actMovVector3, ref em, feature, ref CanChangeSize3, ref newRadius3, dotted3);
                    if ((newDist < movedist) || (movedist == 0) || (containXYZ))
                    {
                        containXYZ = true;
                        movedist = newDist;
                        nominalShift = nsft;
                        xform = xform3;
                        actMovVector = actMovVector3;
                        changevect = em;
                        CanChangeSize = CanChangeSize3;
                        newRadius = newRadius3;
                        xControl = theVFeat.ZControls[i];
                        yControl = null;
                        zControl = null;
                        dotted = dotted3;
                    }
                }
            }
            #region Annotations
            // Slots left null by the chosen branch are passed as null.
            AddContributing(xControl, feature);
            AddContributing(yControl, feature);
            AddContributing(zControl, feature);
            for (int i = 0; dotted != null && i < dotted.Count; ++i)
            {
                AddContributing(dotted[i], feature);
            }
            #endregion

            // The actual sphere is placed by the chosen transform and then translated by
            // actMovVector. It keeps its radius if size may change, otherwise it takes the chosen
            // candidate's radius.
            GeoSphere newCyl = sSphFeat.GetActSphere().Transform(xform);
            newCyl.XYZR(newCyl.X + actMovVector.I, newCyl.Y + actMovVector.J, newCyl.Z + actMovVector.K, CanChangeSize ? newCyl.R : newRadius);
            sSphFeat.SetActSphere(newCyl);

            // Unlike the cylinder, no direction scaling is applied; the em value is added
            // directly. Example: 0.02 plus 0.005 gives 0.025.
            movedist = movedist + changevect;

            // All three control slots are passed, so a chosen triple reaches AddFromPatterns in
            // full.
            AddFromPatterns(xControl, yControl, zControl, movedist, nominalShift, xform, actMovVector);

            feature.Movement = actMovVector;
            // As for the cylinder, the feature's size flag can only be turned off here, never back
            // on.
            feature.CanChangeSize = feature.CanChangeSize ? CanChangeSize : feature.CanChangeSize;
        }
        #endregion
    }
}
