/*
 * Computes, for a minimum or maximum extreme, where a simple line feature ends up and how far it
 * moves along the analysis direction. AxisShift is tried for each X/Y control pair, or for each
 * single control, and one candidate shift is kept. For an intersect line with SW2010Enhancements
 * on, the search runs again with the direction reversed, and the pass with the more extreme
 * in-process distance wins. When the measurement orients this feature, the kept position is tilted
 * at evenly spaced angles and the most extreme tilt sets the actual line. Otherwise the actual
 * line is simply transformed and shifted. Both paths scale the results by the sine of the
 * line-to-direction angle, then report contributors, patterns and feature.Movement.
 */
using System;
using System.Linq;
using System.Resources;
using PrizMetrik.GdtAnalysis;
using PrizMetrik.GdtAnalysisSupport;
using PrizMetrik.Geometry;

namespace SolidWorks.ToleranceAnalysisMinMax
{
    public partial class TaCreateActuals
    {
        /// <summary>Moves a simple Line.</summary>
        /// <param name="type">The type of extreme to compute for.</param>
        /// <param name="part">The part holding the feature.</param>
        /// <param name="theVFeat">The verified feature.</param>
        /// <param name="direction">The direction compute extreme for.</param>
        /// <param name="movedist">Return The length of the move.</param>
        /// <param name="nominalShift">Return the transform for the move due to contributors.</param>
        /// <param name="feature">The assembly feature.</param>
        private void MoveSimpleLine(TaComputeType type, TaPart part, GdtVerifiedFeature theVFeat, GeoUnitVector direction, ref double movedist, ref double nominalShift, TaAssemblyFeature feature)
        {
            // Comes from the actz of the kept candidate and is added to movedist at the end; the
            // orientation path zeroes it when the line is nearly parallel to direction.
            double transferDist = 0.0;
            // The verified feature must hold a GdtSimpleLine: the cast gives null otherwise, and
            // GetNomLine would then throw.
            GdtSimpleLine feat = theVFeat.Feature as GdtSimpleLine;
            // Neither flag changes in this method, so every AxisShift call gets false for both.
            bool xfixed = false;
            bool yfixed = false;

            GeoLine nomline = feat.GetNomLine();
            // The nominal axis is what AxisShift works against, and its dot product with direction
            // sets the final sine scaling.
            GeoUnitVector nomdir = new GeoUnitVector(nomline.I, nomline.J, nomline.K);
            GeoTransform retTransform = new GeoTransform();
            GeoVector retMovePoint = new GeoVector();
            // True after a candidate whose X and Y controls are the same annotation; while true,
            // the next candidate replaces the stored one whatever its size.
            bool retUsed = false;
            GdtAnnotation retXGdt = null;
            GdtAnnotation retYGdt = null;
            GdtAnnotationCollection retGdts = new GdtAnnotationCollection();
            // Holds the in-process distance of pass 0 so pass 1 can be compared with it, for both
            // minimum and maximum.
            double maxDist = 0.0;
            bool isMax = (type == TaComputeType.Maximum);

            // Two passes run only for a GdtIntersectLine with SW2010Enhancements on; every other
            // line gets one pass and never reaches the comparison at the end of the loop.
            int nb = SW2010Enhancements && feat is GdtIntersectLine ? 2 : 1;

            for (int i = 0; i < nb; i++)
            {
                // The pass 1 negation acts on subDirection, while the later
                // ComputeInprocessDistance calls still use the unnegated direction.
                GeoUnitVector subDirection = direction.Clone() as GeoUnitVector;

                GdtAnnotationCollection subGdts = new GdtAnnotationCollection();
                double subMoveDist = 0.0;
                double subTransferDist = 0.0;
                double subzpos = 0.0;
                GeoTransform subTransform = new GeoTransform();
                GeoVector subVector = new GeoVector();
                double subOriZ = 0.0;
                bool subUsed = false;
                GdtAnnotation subXGdt = null;
                GdtAnnotation subYGdt = null;

                if (i == 1)
                {
                    // The second pass looks for the shift in the opposite sense.
                    subDirection.IJK(-subDirection.I, -subDirection.J, -subDirection.K);
                }
                // First compute the distance required to move it
                if (theVFeat.XControls.Count > 0 && theVFeat.YControls.Count > 0)
                {
                    // If XControlled or YControlled is false, these loops run zero times and the
                    // pass records no candidate, leaving subMoveDist at 0.
                    for (int ixo = 0; theVFeat.XControlled && ixo < theVFeat.XControls.Count; ixo++)
                    {
                        // Reset for each X control, so a same-annotation pair only influences
                        // candidates paired with that X control.
                        retUsed = false;
                        for (int iyo = 0; theVFeat.YControlled && iyo < theVFeat.YControls.Count; iyo++)
                        {
                            double dist = 0.0;
                            double xyDist = 0.0;
                            GeoTransform moveTransform = new GeoTransform();
                            GeoVector nominalShiftDir = new GeoVector();
                            double actz = 0.0;
                            bool usedThis = true;
                            double nominalNormShift = 0.0;
                            GdtAnnotationCollection gdts = new GdtAnnotationCollection();

                            // AxisShift fills xyDist (compared below), dist (becomes
                            // nominalShift), moveTransform, nominalShiftDir (filled in place,
                            // becomes retMovePoint), actz (transfer distance), usedThis,
                            // nominalNormShift and the annotation collection.
                            AxisShift(type, theVFeat, theVFeat.XControls[ixo], theVFeat.YControls[iyo], nomdir, 0.0,
                                            xfixed, yfixed, subDirection, ref xyDist, ref dist, ref moveTransform, nominalShiftDir, ref actz, feature, ref usedThis, ref nominalNormShift, gdts);

                            // A zero stored distance is treated as nothing stored yet. For
                            // example, candidates 0.0, 0.3 and 0.1 give 0.0 first, 0.3 replaces it
                            // because the stored value is 0, and 0.1 < 0.3 replaces that, so 0.1
                            // is kept.
                            if (xyDist < subMoveDist || subMoveDist == 0.0 || retUsed)
                            {
                                //
                                //  this if statement is huge, but there is a lot to it, we want to know
                                //  simply if the dist that was just computed is the max, or the min.
                                //
                                // if we got here, xyDist is smaller than xydist that we've seen so far.
                                // however, we might get here if we've had a lot of dists that are zero.
                                if (retUsed || (((movedist == 0.0 && subMoveDist == 0.0) || (i == 1 || !theVFeat.XControls[ixo].Equals(theVFeat.YControls[iyo])))))
                                {
                                    // A pair with the same annotation for X and Y is accepted only
                                    // when nothing is recorded yet, on the reversed pass, or
                                    // straight after another same-annotation pair. Marking it here
                                    // lets the next differing pair override it.
                                    retUsed = theVFeat.XControls[ixo].Equals(theVFeat.YControls[iyo]);
                                    subMoveDist = xyDist;
                                    subzpos = dist;
                                    subTransform = moveTransform;
                                    subVector = nominalShiftDir;
                                    subTransferDist = actz;
                                    subUsed = usedThis;
                                    subOriZ = nominalNormShift;
                                    subXGdt = theVFeat.XControls[ixo];
                                    subYGdt = theVFeat.YControls[iyo];
                                    subGdts = gdts;
                                }
                            }
                        }
                    }
                }
                else if (theVFeat.XControls.Count > 0)
                {
                    // With only X controls, each control is passed as both the X and the Y control
                    // of AxisShift.
                    for (int ixo = 0; ixo < theVFeat.XControls.Count; ixo++)
                    {
                        double dist = 0.0;
                        double xyDist = 0.0;
                        GeoTransform moveTransform = new GeoTransform();
                        GeoVector nominalShiftDir = new GeoVector();
                        double actz = 0.0;
                        bool usedThis = true;
                        double nominalNormShift = 0.0;
                        GdtAnnotationCollection gdts = new GdtAnnotationCollection();

                        AxisShift(type, theVFeat, theVFeat.XControls[ixo], theVFeat.XControls[ixo], nomdir, 0.0,
                                        xfixed, yfixed, subDirection, ref xyDist, ref dist, ref moveTransform, nominalShiftDir, ref actz, feature, ref usedThis, ref nominalNormShift, gdts);
                        if (xyDist < subMoveDist || subMoveDist == 0.0 || retUsed)
                        {
                            // Once this is true, the condition above holds for each later control
                            // in this loop, so each one replaces the stored result.
                            retUsed = true;
                            subMoveDist = xyDist;
                            subzpos = dist;
                            subTransform = moveTransform;
                            subVector = nominalShiftDir;
                            subTransferDist = actz;
                            subUsed = usedThis;
                            subOriZ = nominalNormShift;
                            subXGdt = theVFeat.XControls[ixo];
                            subYGdt = null;
                            subGdts = gdts;
                        }
                    }
                }
                else if (theVFeat.YControls.Count > 0)
                {
                    // Y-only controls are stored in the X annotation slot, so the retXGdt check in
                    // the orientation path also sees them.
                    for (int ixo = 0; ixo < theVFeat.YControls.Count; ixo++)
                    {
                        double dist = 0.0;
                        double xyDist = 0.0;
                        GeoTransform moveTransform = new GeoTransform();
                        GeoVector nominalShiftDir = new GeoVector();
                        double actz = 0.0;
                        bool usedThis = true;
                        double nominalNormShift = 0.0;
                        GdtAnnotationCollection gdts = new GdtAnnotationCollection();

                        AxisShift(type, theVFeat, theVFeat.YControls[ixo], theVFeat.YControls[ixo], nomdir, 0.0,
                                        xfixed, yfixed, subDirection, ref xyDist, ref dist, ref moveTransform, nominalShiftDir, ref actz, feature, ref usedThis, ref nominalNormShift, gdts);
                        if (xyDist < subMoveDist || subMoveDist == 0.0 || retUsed)
                        {
                            retUsed = true;
                            subMoveDist = xyDist;
                            subzpos = dist;
                            subTransform = moveTransform;
                            subVector = nominalShiftDir;
                            subTransferDist = actz;
                            subUsed = usedThis;
                            subOriZ = nominalNormShift;
                            subXGdt = theVFeat.YControls[ixo];
                            subYGdt = null;
                            subGdts = gdts;
                        }
                    }
                }
                // Stays 0 for a single pass, where no comparison between passes happens.
                double checkDist = 0.0;

                if (nb > 1)
                {
                    //
                    // convert line
                    //
                    GeoLine checkLine = nomline.Transform(subTransform);
                    // The candidate actual line is the nominal line under subTransform, translated
                    // by the shift vector. Its in-process distance is measured with the caller's
                    // direction, not the reversed one.
                    checkLine.XYZIJK(checkLine.X + subVector.I, checkLine.Y + subVector.J, checkLine.Z + subVector.K, checkLine.I, checkLine.J, checkLine.K);
                    GeoTransform checkTrans = LineTransform(nomline, checkLine);
                    checkDist = _computation.ComputeInprocessDistance(type, part, feature, checkTrans, direction);
                }
                if (i == 0)
                {
                    // Pass 0 always sets the baseline and the outputs; pass 1 can only replace
                    // them.
                    maxDist = checkDist;

                    movedist = subMoveDist;
                    nominalShift = subzpos;
                    retTransform = subTransform;
                    transferDist = subTransferDist;
                    retXGdt = subXGdt;
                    retYGdt = subYGdt;
                    retMovePoint = subVector;
                    foreach (GdtAnnotation gdt in subGdts)
                    {
                        retGdts.Add(gdt);
                    }
                }
                else if (isMax && checkDist - (1.0e-012) > maxDist || !isMax && checkDist + (1.0e-012) < maxDist)
                {
                    // Pass 1 wins only if it is more extreme by more than 1e-12 in the sense of
                    // type; a tie keeps pass 0. In the condition, && binds before ||, so each side
                    // is one whole test.
                    movedist = subMoveDist;
                    nominalShift = subzpos;
                    transferDist = subTransferDist;
                    retTransform = subTransform;
                    retXGdt = subXGdt;
                    retYGdt = subYGdt;
                    // Clearing keeps only the winning pass's annotations as contributors.
                    retGdts.Clear();
                    retMovePoint = subVector;
                    foreach (GdtAnnotation gdt in subGdts)
                    {
                        retGdts.Add(gdt);
                    }
                }
            }
            // retYGdt is null for single-axis controls, and both can be null when no control was
            // found.
            AddContributing(retXGdt, feature);
            AddContributing(retYGdt, feature);
            if (retGdts != null)
            {
                for (int i = 0; i < retGdts.Count; i++)
                {
                    AddContributing(retGdts[i], feature);
                }
            }
            // Set before the branch, so it holds whether or not orientations are sampled.
            feature.CanHaveOrientation = true;

            if (_computation.Measurement.DoOrientations && _computation.Measurement.OrientFeature(feature.Feature))
            {
                // Baseline distance for the kept transform without tilt; the final movedist is
                // measured relative to it.
                double inprocessDist = _computation.ComputeInprocessDistance(type, part, feature, retTransform, direction);

                GeoLine tline = nomline.Transform(retTransform);
                // Cosine between the transformed and nominal axes; dividing the shift by it
                // lengthens the shift along a tilted line. For example, a shift of 0.2 with
                // dotprod 0.98 becomes about 0.204.
                double dotprod = new GeoUnitVector(tline.I, tline.J, tline.K).Dot(new GeoUnitVector(nomline.I, nomline.J, nomline.K));

                GeoUnitVector vec2 = new GeoUnitVector(retMovePoint.I, retMovePoint.J, retMovePoint.K);
                double length = retMovePoint.Length();

                GeoVector vec = new GeoVector(vec2.I * length / dotprod, vec2.J * length / dotprod, vec2.K * length / dotprod);
                tline.XYZIJK(tline.X + vec.I, tline.Y + vec.J, tline.Z + vec.K, tline.I, tline.J, tline.K);

                GeoTransform theOriTransform = LineTransform(nomline, tline);

                // The untilted shifted line is the starting best; a tilt replaces it only if
                // strictly more extreme.
                double oriinprocessDist = _computation.ComputeInprocessDistance(type, part, feature, theOriTransform, direction);

                GeoLine oriline = tline;
                GeoUnitVector tempTVector = new GeoUnitVector(tline.I, tline.J, tline.K);

                bool resultOriInDistTol = false;
                double tempInProcessDist = 0.0;
                GdtAnnotation tempGdtAnnotation = null;
                GdtAnnotation oriGdtAnnotation = null;
                // Returns the orientation span and fills the tolerance flag, a distance and the
                // annotation that any winning tilt is credited to.
                double orientationSpan = FindTheOrientation(part, feat, theVFeat, ref resultOriInDistTol, ref tempInProcessDist, ref tempGdtAnnotation);
                // Half the span is taken off the position move. With movedist 0.3 and span 0.2
                // this gives 0.2. With span 0.8 it gives -0.1, which is clamped to 0, and when an
                // X annotation exists the span is cut to 0.3.
                double checkMoveDist = movedist - orientationSpan / 2.0;
                if (retXGdt != null && checkMoveDist < 0.0)
                {
                    checkMoveDist = 0.0;
                    orientationSpan = movedist;
                }
                else if (retXGdt == null && checkMoveDist < 0.0)
                {
                    checkMoveDist = (0.0);
                }
                // Samples NbOrientations evenly spaced angles; with 4 they are 0, π/2, π and 3π/2.
                // With none, the line from the untilted shift is the result.
                for (int passIt = 0; passIt < _computation.Measurement.NbOrientations; passIt++)
                {
                    double angle = (passIt * 2.0 * Math.PI) / _computation.Measurement.NbOrientations;
                    double zangle = 0.0;
                    GeoPoint ppoint = new GeoPoint();
                    GeoUnitVector newVec = GetOrientationVector(angle, feat, orientationSpan, resultOriInDistTol,
                        tempInProcessDist, tempTVector, ref zangle, ref ppoint);
                    // An angle for which no orientation vector is produced is skipped.
                    if (newVec != null)
                    {
                        GeoLine tempLine = nomline.Clone() as GeoLine;
                        // The nominal line is moved to the sample point with its direction
                        // unchanged, then carried by the kept transform.
                        tempLine.XYZIJK(ppoint.X, ppoint.Y, ppoint.Z, tempLine.I, tempLine.J, tempLine.K);
                        // transform the original to the new moved matrix
                        tline = tempLine.Transform(retTransform);
                        //
                        // find WHERE the line is as if the vector started at the location of the
                        //  orientation, point might not be on the line, but that doesn't matter, it is just a starting point
                        //  this is so we can then move it -indist/2 toward the origin and then indist/2 to go away.
                        //
                        GeoPlane p = new GeoPlane();
                        // A plane through the sample point, normal to the nominal axis, is
                        // intersected with the transformed line to fix where the tilt pivots.
                        p.XYZIJK(ppoint.X, ppoint.Y, ppoint.Z, tempLine.I, tempLine.J, tempLine.K);
                        GeoLine l1 = new GeoLine();
                        l1.XYZIJK(tline.X, tline.Y, tline.Z, tline.I, tline.J, tline.K);
                        GeoPoint newPoint = GeoPoint.Intersect(l1, p);
                        tline.XYZIJK(newPoint.X, newPoint.Y, newPoint.Z, tline.I, tline.J, tline.K);

                        //
                        // now we know the direction that we would want to see the shift at, so take 
                        //  that direction and use it for our line.
                        GeoUnitVector newNormal = new GeoUnitVector(tline.I, tline.J, tline.K);
                        // The first trial tilts by -zangle about newVec; the second, further down,
                        // tilts by +zangle, so both sides of each angle are tried.
                        GeoUnitVector curDir = newNormal.RotateAbout(newVec, -zangle);

                        //
                        // in case we are using composites, compute the true look at the value
                        // and shift.   We know that it alread have been shifted in the direction
                        // of it's normal.
                        //
                        GeoUnitVector vec1 = new GeoUnitVector(retMovePoint.I, retMovePoint.J, retMovePoint.K);
                        // Shifts back by nominalShift less the reduced move, stretched by
                        // 1/dotprod like the shift above. This vec is reused for the second tilt.
                        vec = new GeoVector(vec1.I * (nominalShift - checkMoveDist) / dotprod,
                            vec1.J * (nominalShift - checkMoveDist) / dotprod, vec1.K * (nominalShift - checkMoveDist) / dotprod);

                        tline.XYZIJK(tline.X - vec.I, tline.Y - vec.J, tline.Z - vec.K, curDir.I, curDir.J, curDir.K);

                        theOriTransform = LineTransform(nomline, tline);

                        double checkdist = _computation.ComputeInprocessDistance(type, part, feature, theOriTransform, direction);

                        // Only a strict improvement beyond 1e-12 replaces the best, so earlier
                        // samples win ties.
                        if (isMax && checkdist - (1.0e-012) > oriinprocessDist)
                        {
                            oriinprocessDist = checkdist;
                            oriline = tline;
                            oriGdtAnnotation = tempGdtAnnotation;
                        }
                        if (!isMax && checkdist + (1.0e-012) < oriinprocessDist)
                        {
                            oriinprocessDist = checkdist;
                            oriline = tline;
                            oriGdtAnnotation = tempGdtAnnotation;
                        }
                        // Rebuilt from the sample line because tline was overwritten by the first
                        // tilt; the same pivot point and back-shift are applied.
                        tline = tempLine.Transform(retTransform);

                        tline.XYZIJK(newPoint.X, newPoint.Y, newPoint.Z, tline.I, tline.J, tline.K);
                        curDir = newNormal.RotateAbout(newVec, zangle);
                        tline.XYZIJK(tline.X - vec.I, tline.Y - vec.J, tline.Z - vec.K, curDir.I, curDir.J, curDir.K);

                        theOriTransform = LineTransform(nomline, tline);

                        double checkdist2 = _computation.ComputeInprocessDistance(type, part, feature, theOriTransform, direction);

                        if (isMax && checkdist2 - (1.0e-012) > oriinprocessDist)
                        {
                            oriinprocessDist = checkdist2;
                            oriline = tline;
                            oriGdtAnnotation = tempGdtAnnotation;
                        }
                        if (!isMax && checkdist2 + (1.0e-012) < oriinprocessDist)
                        {
                            oriinprocessDist = checkdist2;
                            oriline = tline;
                            oriGdtAnnotation = tempGdtAnnotation;
                        }
                    }
                }
                // Null when no tilt beat the untilted line.
                AddContributing(oriGdtAnnotation, feature);

                feat.SetActLine(oriline);


                if (Math.Abs(nomdir.Dot(direction)) > 0.9998476951563913)// if < 1 degree between
                {
                    transferDist = 0;
                }

                // movedist becomes the extra in-process distance the tilt search reached over the
                // untilted kept shift.
                movedist = oriinprocessDist - inprocessDist;

                // rdot is turned from the cosine into the sine of the angle between the line and
                // direction. The clamp guards against rounding pushing 1 - cos² below zero.
                double rdot = Math.Abs(nomdir.Dot(direction));
                double temp = 1.0 - rdot * rdot;
                rdot = Math.Sqrt(temp < 0 ? 0.0 : temp);
                // For example, a line at 60° to direction gives sine 0.866, so a move of 0.1
                // becomes 0.0866 plus the transfer distance.
                movedist = movedist * rdot + transferDist;
                nominalShift = nominalShift * rdot;

                AddFromPatterns(retXGdt, retYGdt, null, movedist, nominalShift, retTransform, retMovePoint);
                feature.Movement = retMovePoint;
                return;
            }
            else
            {
                // This path starts from the current actual line, not the nominal one, and applies
                // the kept transform and shift to it.
                GeoLine tline = feat.GetActLine().Transform(retTransform);
                tline.XYZIJK(tline.X + retMovePoint.I, tline.Y + retMovePoint.J, tline.Z + retMovePoint.K, tline.I, tline.J, tline.K);
                feat.SetActLine(tline);

                //
                // since there isn't a distance impact, this movedist really isn't relevant.
                //  the only part that is relevant is the transferDist.
                //
                double rdot = Math.Abs(nomdir.Dot(direction));
                double temp = 1.0 - rdot * rdot;
                rdot = Math.Sqrt(temp < 0 ? 0.0 : temp);
                // A line parallel to direction gives rdot 0, leaving only transferDist; a
                // perpendicular line keeps the full move.
                movedist = movedist * rdot + transferDist;
                nominalShift = nominalShift * rdot;

                AddFromPatterns(retXGdt, retYGdt, null, movedist, nominalShift, retTransform, retMovePoint);
                feature.Movement = retMovePoint;
            }
        }
    }
}
