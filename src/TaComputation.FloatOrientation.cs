/*
 * Estimates how far a measured in-process distance can move when floating cylindrical features
 * tilt within their diameter tolerance, and returns the datum transform for the best tilt found.
 * The method gathers floating cylinders from three feature sets. It builds a surface span along
 * the floating cylinders of otherAsmFeats and a float span from the diameter annotations, then
 * trims the float span against the surface span. Next it sweeps scan directions around the nominal
 * axis. For each direction it temporarily moves the target holes onto two tilted scan lines,
 * measures the distance, and moves them back. When a probe beats the best value so far, the holes
 * are moved the same way, the datum transform is read from VerifyActualDatums, and the holes are
 * restored.
 */
using System;
using PrizMetrik.GdtAnalysis;
using PrizMetrik.GdtAnalysisSupport;
using PrizMetrik.Geometry;

namespace SolidWorks.ToleranceAnalysisMinMax
{
    public partial class TaComputation
    {
        /// <summary>
        /// Returns dist − curr_d. Here dist is the largest (Maximum) or smallest (any other type)
        /// distance found over the sweep, and curr_d is the distance before any tilt. If no float
        /// span or no surface span can be built, it returns 0 and leaves acttrf as it was.
        /// Otherwise acttrf gets the transform saved for the last improving probe, or a new
        /// GeoTransform if no probe beat curr_d by more than 1e-6.
        /// </summary>
        double FindFloatOrientation(TaComputeType type, TaAssemblyPartFeatures asmFeats, GdtAnnotationCollection floatannos, TaAssemblyPartFeatures otherAsmFeats, TaAssemblyPartFeatures targefeats, ref GeoTransform acttrf)
        {
            // Stays 0 unless both spans exist when the final block is reached.
            var orientation = 0.0;
            // targetholes are moved only while a probe is measured, and holes are moved only while
            // a datum transform is read. Features that are not floating or not a GdtCylinder are
            // skipped, so either list can be empty; the matching move loops then do nothing.
            var targetholes = new GdtFeatureCollection();
            var holes = new GdtFeatureCollection();
            for (var i = 0; i < targefeats.PrimaryFeatures.Count; i++)
            {
                if (targefeats.PrimaryFeatures[i].IsFloating && targefeats.PrimaryFeatures[i].Feature is GdtCylinder)
                {
                    targetholes.Add(targefeats.PrimaryFeatures[i].Feature);
                }
            }
            for (var i = 0; i < asmFeats.PrimaryFeatures.Count; i++)
            {
                if (asmFeats.PrimaryFeatures[i].IsFloating && asmFeats.PrimaryFeatures[i].Feature is GdtCylinder)
                {
                    holes.Add(asmFeats.PrimaryFeatures[i].Feature);
                }
            }
            // Surface span: the extent along one axis of all floating cylinders of otherAsmFeats.
            // Each cylinder is measured between the points where its actual axis meets its nominal
            // bottom and top planes. If no cylinder qualifies, these stay null and the trimming
            // and the sweep below are skipped.
            GeoPoint floatsurfpt1 = null;
            GeoPoint floatsurfpt2 = null;
            GeoVector floatsurfvec = null;
            for (var i = 0; i < otherAsmFeats.PrimaryFeatures.Count; i++)
            {
                if (otherAsmFeats.PrimaryFeatures[i].IsFloating && otherAsmFeats.PrimaryFeatures[i].Feature is GdtCylinder)
                {
                    var cyl = otherAsmFeats.PrimaryFeatures[i].Feature as GdtCylinder;
                    var botplane = cyl.GetNomBottom();
                    var topplane = cyl.GetNomTop();
                    var actcyl = cyl.GetActCylinder();
                    // A cylinder without valid nominal end planes or a valid actual cylinder adds
                    // nothing to the span.
                    if (botplane != null && botplane.IsValid && topplane != null && topplane.IsValid && actcyl.IsValid)
                    {
                        var cenline = new GeoLine();
                        cenline.XYZIJK(actcyl.X, actcyl.Y, actcyl.Z, actcyl.I, actcyl.J, actcyl.K);
                        // The actual centerline is cut by the nominal end planes, so the span
                        // follows the real axis but has nominal length.
                        var tsurfpt1 = GeoPoint.Intersect(cenline, botplane);
                        var tsurfpt2 = GeoPoint.Intersect(cenline, topplane);
                        // The first valid cylinder fixes the span's direction, from its bottom hit
                        // to its top hit.
                        if (floatsurfvec == null)
                        {
                            floatsurfpt1 = tsurfpt1;
                            floatsurfpt2 = tsurfpt2;
                            floatsurfvec = new GeoVector(floatsurfpt1, floatsurfpt2);
                        }
                        else
                        {
                            // Each later cylinder's two hit points are projected onto the current
                            // direction, measured from floatsurfpt1.
                            var unit = new GeoUnitVector(floatsurfvec.I, floatsurfvec.J, floatsurfvec.K);
                            if (unit.IsValid)
                            {
                                GeoVector axisvec = new GeoVector(unit.I, unit.J, unit.K);
                                GeoVector vec1 = new GeoVector(floatsurfpt1, tsurfpt1);
                                GeoVector vec2 = new GeoVector(floatsurfpt1, tsurfpt2);
                                var d1 = axisvec.Dot(vec1);
                                var d2 = axisvec.Dot(vec2);
                                // maxdist starts at the current length and mindist at 0, so the
                                // span can only grow. Example: span 0..10 along +Z, new hits at z
                                // = −3 and z = 4 give mindist −3 and maxdist 10, so the span
                                // becomes −3..10.
                                var maxdist = floatsurfvec.Length();
                                var mindist = 0.0;
                                maxdist = Math.Max(d1, maxdist);
                                mindist = Math.Min(d1, mindist);
                                maxdist = Math.Max(d2, maxdist);
                                mindist = Math.Min(d2, mindist);
                                // The end is computed from the old floatsurfpt1 before the start
                                // moves. Swapping the two lines would shift the end by mindist.
                                // XYZ changes the point objects in place rather than creating new
                                // ones.
                                floatsurfpt2.XYZ(floatsurfpt1.X + axisvec.I * maxdist, floatsurfpt1.Y + axisvec.J * maxdist, floatsurfpt1.Z + axisvec.K * maxdist);
                                floatsurfpt1.XYZ(floatsurfpt1.X + axisvec.I * mindist, floatsurfpt1.Y + axisvec.J * mindist, floatsurfpt1.Z + axisvec.K * mindist);
                                floatsurfvec = new GeoVector(floatsurfpt1, floatsurfpt2);
                            }
                        }
                    }
                }
            }
            // Float span from the diameter annotations. fromshaft* hold the half-tolerance and
            // actual radius of the annotation that supplies the start end, and fromholes* hold
            // those of the annotation that supplies the far end.
            GeoPoint floatstartpt = null;
            GeoPoint floatendpt = null;
            var fromholesloc = 0.0;
            var fromshaftloc = 0.0;
            var fromholesrad = 0.0;
            var fromshaftrad = 0.0;
            var sinang = 0.0;
            var center = new GeoUnitVector();
            // With several annotations, the float span grows the same way as the surface span,
            // while each end remembers which annotation put it there.
            if (floatannos.Count > 1)
            {
                GeoVector floatvec = null;
                GeoPoint startcandidate = null;
                GeoPoint endcandidate = null;
                for (var i = 0; i < floatannos.Count; i++)
                {
                    var anno = floatannos[i];
                    if (anno.Feature is GdtCylinder && anno is GdtDiameter)
                    {
                        var dia = anno as GdtDiameter;
                        // Half the tolerance band, e.g. limits 10.04 and 9.98 give 0.03.
                        var tol = (dia.GetUpperLimit() - dia.GetLowerLimit()) / 2.0;
                        var cyl = anno.Feature as GdtCylinder;
                        var botplane = cyl.GetNomBottom();
                        var topplane = cyl.GetNomTop();
                        var actcyl = cyl.GetActCylinder();
                        var nomcyl = cyl.GetNomCylinder();
                        // Unlike the surface span, this path also requires a valid nominal
                        // cylinder, because its direction feeds center.
                        if (botplane != null && botplane.IsValid && topplane != null && topplane.IsValid && actcyl.IsValid && nomcyl.IsValid)
                        {
                            var cenline = new GeoLine();
                            cenline.XYZIJK(actcyl.X, actcyl.Y, actcyl.Z, actcyl.I, actcyl.J, actcyl.K);
                            var tsurfpt1 = GeoPoint.Intersect(cenline, botplane);
                            var tsurfpt2 = GeoPoint.Intersect(cenline, topplane);
                            // The first valid annotation supplies both ends, its tolerance and its
                            // radius. Its nominal axis direction becomes center, the axis the
                            // sweep rotates about.
                            if (floatvec == null)
                            {
                                fromholesloc = tol;
                                fromshaftloc = tol;
                                fromholesrad = actcyl.R;
                                fromshaftrad = actcyl.R;
                                floatstartpt = tsurfpt1;
                                floatendpt = tsurfpt2;
                                startcandidate = tsurfpt1;
                                endcandidate = tsurfpt2;
                                floatvec = new GeoVector(floatstartpt, floatendpt);
                                center.IJK(nomcyl.I, nomcyl.J, nomcyl.K);
                            }
                            else
                            {
                                // Later annotations are projected onto the current span direction
                                // from floatstartpt. Whenever an end moves outward, that
                                // annotation's tol, its radius and the actual hit point are
                                // recorded for that end.
                                var unit = new GeoUnitVector(floatvec.I, floatvec.J, floatvec.K);
                                if (unit.IsValid)
                                {
                                    GeoVector axisvec = new GeoVector(unit.I, unit.J, unit.K);
                                    GeoVector vec1 = new GeoVector(floatstartpt, tsurfpt1);
                                    GeoVector vec2 = new GeoVector(floatstartpt, tsurfpt2);
                                    var d1 = axisvec.Dot(vec1);
                                    var d2 = axisvec.Dot(vec2);
                                    var maxdist = floatvec.Length();
                                    var mindist = 0.0;
                                    // The comparisons are strict, so a hit that only ties the
                                    // current extreme keeps the earlier annotation's values.
                                    if (d1 > maxdist)
                                    {
                                        maxdist = d1;
                                        fromholesloc = tol;
                                        fromholesrad = actcyl.R;
                                        endcandidate = tsurfpt1;
                                    }
                                    if (d1 < mindist)
                                    {
                                        mindist = d1;
                                        fromshaftloc = tol;
                                        fromshaftrad = actcyl.R;
                                        startcandidate = tsurfpt1;
                                    }
                                    if (d2 > maxdist)
                                    {
                                        maxdist = d2;
                                        fromholesloc = tol;
                                        fromholesrad = actcyl.R;
                                        endcandidate = tsurfpt2;
                                    }
                                    if (d2 < mindist)
                                    {
                                        mindist = d2;
                                        fromshaftloc = tol;
                                        fromshaftrad = actcyl.R;
                                        startcandidate = tsurfpt2;
                                    }
                                    // The projected ends are kept only so later annotations are
                                    // compared against the grown span. End before start, because
                                    // both are computed from the old floatstartpt.
                                    floatendpt.XYZ(floatstartpt.X + axisvec.I * maxdist, floatstartpt.Y + axisvec.J * maxdist, floatstartpt.Z + axisvec.K * maxdist);
                                    floatstartpt.XYZ(floatstartpt.X + axisvec.I * mindist, floatstartpt.Y + axisvec.J * mindist, floatstartpt.Z + axisvec.K * mindist);
                                    floatvec = new GeoVector(floatstartpt, floatendpt);
                                }
                            }
                        }
                    }
                }
                // After the loop, the actual hit points of the extreme annotations replace the
                // projected ends. The span can therefore lean away from the first annotation's
                // axis.
                floatstartpt = startcandidate;
                floatendpt = endcandidate;
                // The angle in radians between the nominal axis and the start-to-end line, e.g. 0
                // when they are parallel. It is used only through cos(sinang) in the size
                // correction.
                sinang = Math.Abs(Math.Acos(center.Dot(new GeoUnitVector(startcandidate, endcandidate))));
            }
            else if (floatannos.Count == 1)
            {
                // With a single annotation, the span is that cylinder's actual axis between its
                // nominal planes, and both ends share its tolerance and radius.
                var anno = floatannos[0];
                if (anno.Feature is GdtCylinder && anno is GdtDiameter)
                {
                    var dia = anno as GdtDiameter;
                    var tol = (dia.GetUpperLimit() - dia.GetLowerLimit()) / 2.0;
                    var cyl = anno.Feature as GdtCylinder;
                    var botplane = cyl.GetNomBottom();
                    var topplane = cyl.GetNomTop();
                    var actcyl = cyl.GetActCylinder();
                    var nomcyl = cyl.GetNomCylinder();
                    if (botplane != null && botplane.IsValid && topplane != null && topplane.IsValid && actcyl.IsValid)
                    {
                        var cenline = new GeoLine();
                        cenline.XYZIJK(actcyl.X, actcyl.Y, actcyl.Z, actcyl.I, actcyl.J, actcyl.K);
                        floatstartpt = GeoPoint.Intersect(cenline, botplane);
                        floatendpt = GeoPoint.Intersect(cenline, topplane);
                        fromshaftloc = tol;
                        fromholesloc = tol;
                        fromshaftrad = actcyl.R;
                        fromholesrad = actcyl.R;
                        center.IJK(nomcyl.I, nomcyl.J, nomcyl.K);
                    }
                }
            }
            // Trims the float span against the surface span by projecting the surface ends onto
            // the float direction.
            if (floatstartpt != null && floatendpt != null && floatsurfpt1 != null && floatsurfpt2 != null)
            {
                var floaxisvec = new GeoVector(floatstartpt, floatendpt);
                var floaxisunit = new GeoUnitVector(floaxisvec.I, floaxisvec.J, floaxisvec.K);
                // floaxisvec is rescaled to the unit components, so every Length() call on it
                // below is the length of that rescaled vector, not the span length.
                floaxisvec.IJK(floaxisunit.I, floaxisunit.J, floaxisunit.K);
                var f1p1vec = new GeoVector(floatstartpt, floatsurfpt1);
                var f2p2vec = new GeoVector(floatendpt, floatsurfpt2);
                // ctp1d is the signed distance along the axis from the float start to the surface
                // start, and dbp2d from the float end to the surface end. Both are positive when
                // the surface point lies further along the axis.
                var ctp1d = floaxisvec.Dot(f1p1vec);
                var dbp2d = floaxisvec.Dot(f2p2vec);
                // When both projections are non-negative and below that length, both ends are
                // moved, each measured from floatstartpt. Which offset goes to which end depends
                // on which surface point is nearer its float end. The end is set first because
                // both lines read the unmoved floatstartpt.
                if (floaxisvec.Dot(f1p1vec) >= 0 && floaxisvec.Length() > ctp1d && floaxisvec.Dot(f2p2vec) >= 0 && floaxisvec.Length() > dbp2d)
                {
                    if (f1p1vec.Length() < f2p2vec.Length())
                    {
                        floatendpt.XYZ(floatstartpt.X + floaxisunit.I * dbp2d, floatstartpt.Y + floaxisunit.J * dbp2d, floatstartpt.Z + floaxisunit.K * dbp2d);
                        floatstartpt.XYZ(floatstartpt.X + floaxisunit.I * ctp1d, floatstartpt.Y + floaxisunit.J * ctp1d, floatstartpt.Z + floaxisunit.K * ctp1d);
                    }
                    else
                    {
                        floatendpt.XYZ(floatstartpt.X + floaxisunit.I * ctp1d, floatstartpt.Y + floaxisunit.J * ctp1d, floatstartpt.Z + floaxisunit.K * ctp1d);
                        floatstartpt.XYZ(floatstartpt.X + floaxisunit.I * dbp2d, floatstartpt.Y + floaxisunit.J * dbp2d, floatstartpt.Z + floaxisunit.K * dbp2d);
                    }
                }
                else if (floaxisvec.Dot(f1p1vec) >= 0 && floaxisvec.Length() >= ctp1d && floaxisvec.Dot(f2p2vec) >= 0 && floaxisvec.Length() < dbp2d)
                {
                    floatstartpt.XYZ(floatstartpt.X + floaxisunit.I * ctp1d, floatstartpt.Y + floaxisunit.J * ctp1d, floatstartpt.Z + floaxisunit.K * ctp1d);
                }
                else if (floaxisvec.Dot(f2p2vec) >= 0 && floaxisvec.Length() >= dbp2d && floaxisvec.Dot(f1p1vec) >= 0 && floaxisvec.Length() < ctp1d)
                {
                    floatendpt.XYZ(floatstartpt.X + floaxisunit.I * dbp2d, floatstartpt.Y + floaxisunit.J * dbp2d, floatstartpt.Z + floaxisunit.K * dbp2d);
                }
                else if (floaxisvec.Dot(f2p2vec) >= 0 && floaxisvec.Length() >= dbp2d && floaxisvec.Dot(f1p1vec) <= 0)
                {
                    floatendpt.XYZ(floatstartpt.X + floaxisunit.I * dbp2d, floatstartpt.Y + floaxisunit.J * dbp2d, floatstartpt.Z + floaxisunit.K * dbp2d);
                }
            }
            if (floatstartpt != null && floatendpt != null && floatsurfpt1 != null && floatsurfpt2 != null)
            {
                // Baseline distance with every feature in its current place; the same
                // Measurement.Direction is passed to every later measurement.
                var curr_d = ComputeInprocessDistance(type, null, null, null, Measurement.Direction);
                // Any type other than Maximum searches for a smaller distance.
                var maximize = type == TaComputeType.Maximum;
                var savetrf = new GeoTransform();
                var dist = curr_d;
                // If center was never set to a valid direction, no tilt is tried. The result is
                // then 0 and acttrf gets an empty transform.
                var refnomvec = new GeoUnitVector(center.I, center.J, center.K);
                if (refnomvec.IsValid)
                {
                    // A direction normal to the nominal axis; rotating it about that axis gives
                    // each scan direction.
                    var horint = refnomvec.PerpVector();
                    // Scale factors on the tilt offsets; at 1 each end is offset by its full
                    // half-tolerance.
                    double sizefudge1 = 1;
                    double sizefudge2 = 1;

                    // With this flag, the offsets shrink according to the span length and radii.
                    // Example: span 10, both radii 5, both half-tolerances 0.1 and sinang 0. Then
                    // legdelta ≈ 14.142, deltaAlpha ≈ 0.7854, deltaBeta ≈ asin(9.8/14.142) ≈
                    // 0.7655 and partangle ≈ 0.9998. distmidpttoaxis is 0, so sizefudge1 ≈ (0.1 −
                    // 4.9·0.0002)/0.1 ≈ 0.99.
                    if (TaCreateActuals.SW2010Enhancements)
                    {
                        double deltaSize = floatstartpt.Distance(floatendpt);
                        double legdelta = Math.Sqrt(deltaSize * deltaSize + (fromshaftrad + fromholesrad) * (fromshaftrad + fromholesrad));
                        double deltaAlpha = Math.Atan2(fromshaftrad + fromholesrad, deltaSize);
                        double deltaBeta = Math.Asin((fromshaftrad - fromshaftloc + (fromholesrad - fromholesloc)) / legdelta);
                        double partangle = Math.Cos(deltaAlpha - deltaBeta);
                        double majorangle = Math.Cos(sinang);
                        double distmidpttoaxis = deltaSize / 2 * (1 - majorangle);
                        // A zero half-tolerance keeps the factor at 1, which avoids dividing by
                        // zero.
                        if (fromshaftloc > 0)
                        {
                            sizefudge1 = (fromshaftloc - ((fromshaftrad - fromshaftloc) * (1 - partangle) + distmidpttoaxis)) / fromshaftloc;
                        }
                        if (fromholesloc > 0)
                        {
                            sizefudge2 = (fromholesloc - ((fromholesrad - fromholesloc) * (1 - partangle) + distmidpttoaxis)) / fromholesloc;
                        }
                    }

                    // Angles run 0, π/N, …, (N−1)π/N, e.g. N = 4 gives 0°, 45°, 90° and 135°. Half
                    // a turn suffices because each angle is probed with both tilt signs below.
                    for (var itors = 0; itors < Measurement.NbOrientations; itors++)
                    {
                        var orientangle = itors * Math.PI / Measurement.NbOrientations;
                        var scandir = horint.RotateAbout(refnomvec, orientangle);
                        if (scandir != null)
                        {
                            // Chooses whether holes are moved by a transform or by its inverse
                            // when a datum transform is read.
                            var notfixed = !targefeats.Equals(asmFeats);
                            // First tilt: the start is pushed along +scandir by the shaft offset
                            // and the end along −scandir by the hole offset, so the scan line
                            // crosses the float span diagonally.
                            var pointA = new GeoPoint(floatstartpt.X + scandir.I * (fromshaftloc * sizefudge1), floatstartpt.Y + scandir.J * (fromshaftloc * sizefudge1), floatstartpt.Z + scandir.K * (fromshaftloc * sizefudge1));
                            var pointB = new GeoPoint(floatendpt.X - scandir.I * (fromholesloc * sizefudge2), floatendpt.Y - scandir.J * (fromholesloc * sizefudge2), floatendpt.Z - scandir.K * (fromholesloc * sizefudge2));
                            var angvec = new GeoVector(pointA, pointB);
                            var scanline = new GeoLine();
                            scanline.XYZIJK(pointA.X, pointA.Y, pointA.Z, angvec.I, angvec.J, angvec.K);
                            // Each hole's transform and its inverse share an index, so every move
                            // can be undone.
                            var teststack = new System.Collections.Generic.List<GeoTransform>();
                            var inversestack = new System.Collections.Generic.List<GeoTransform>();
                            for (var i = 0; i < targetholes.Count; i++)
                            {
                                var cyl = (targetholes[i] as GdtCylinder).GetActCylinder();
                                var rotcircle = new GeoPlane();
                                rotcircle.XYZIJK(cyl.X, cyl.Y, cyl.Z, cyl.I, cyl.J, cyl.K);
                                // The scan line is cut with the plane through the hole's actual
                                // axis point and normal to its axis. If they do not meet, the axis
                                // point itself is used.
                                var plane = (GeoPoint.Intersect(scanline, rotcircle) != null) ? GeoPoint.Intersect(scanline, rotcircle) : new GeoPoint(cyl.X,cyl.Y,cyl.Z);
                                angvec = new GeoVector(pointA, pointB);
                                // fixtr is a frame at that point aligned with the scan line, and
                                // movetr is a frame at the hole's axis point aligned with its
                                // axis. movetr⁻¹·fixtr carries the hole from its own frame onto
                                // the scan line.
                                var perpvec1 = angvec.PerpVector();
                                var perpvec2 = angvec.Cross(perpvec1);
                                GeoTransform fixtr = new GeoTransform();
                                // using the fixed point on the ring
                                fixtr.Transform(plane, perpvec1, perpvec2);
                                angvec = new GeoVector(cyl.I, cyl.J, cyl.K);
                                perpvec1 = angvec.PerpVector();
                                perpvec2 = angvec.Cross(perpvec1);
                                GeoTransform movetr = new GeoTransform();
                                movetr.Transform(new GeoPoint(cyl.X, cyl.Y, cyl.Z), perpvec1, perpvec2);
                                teststack.Add(movetr.Invert().Multiply(fixtr));
                                inversestack.Add(teststack[i].Invert());
                                // MoveActFeat changes the actual feature in place, so the next
                                // measurement sees the tilted holes.
                                MoveActFeat(targetholes[i], teststack[i], false, false);
                            }
                            // Distance with the target holes on the first tilted line.
                            var mindist = ComputeInprocessDistance(type, null, null, null, Measurement.Direction);
                            // Every probe move is undone before anything else runs, so later
                            // probes and the datum step start from the unmoved features.
                            for (var i = 0; i < targetholes.Count; i++)
                            {
                                MoveActFeat(targetholes[i],inversestack[i], false, false);
                            }
                            // The 1e-6 margin stops ties and rounding noise from replacing the
                            // best value; on a tie the earlier orientation is kept.
                            if (maximize && (mindist > dist + 0.000001))
                            {
                                // The same transforms are built for holes of asmFeats. The holes
                                // are moved, VerifyActualDatums gives the transform, and the holes
                                // are moved back. When targefeats does not equal asmFeats, the
                                // inverse is applied first and the forward transform restores;
                                // otherwise the order is swapped.
                                var dtemp = new TaComputeTransform(asmFeats);
                                dist = mindist;
                                // The stacks are cleared so index kk matches holes rather than the
                                // earlier target holes.
                                teststack.Clear();
                                inversestack.Clear();
                                for (var kk = 0; kk < holes.Count; kk++)
                                {
                                    var cyl = (holes[kk] as GdtCylinder).GetActCylinder();
                                    var rotcircle = new GeoPlane();
                                    rotcircle.XYZIJK(cyl.X, cyl.Y, cyl.Z, cyl.I, cyl.J, cyl.K);
                                    var plane = GeoPoint.Intersect(scanline, rotcircle);
                                    angvec = new GeoVector(pointA, pointB);
                                    var perpvec1 = angvec.PerpVector();
                                    var perpvec2 = angvec.Cross(perpvec1);
                                    var fixtr = new GeoTransform();
                                    // using the fixed point on the ring
                                    fixtr.Transform(plane, perpvec1, perpvec2);
                                    angvec = new GeoVector(cyl.I, cyl.J, cyl.K);
                                    perpvec1 = angvec.PerpVector();
                                    perpvec2 = angvec.Cross(perpvec1);
                                    var movetr = new GeoTransform();
                                    movetr.Transform(new GeoPoint(cyl.X, cyl.Y, cyl.Z), perpvec1, perpvec2);
                                    teststack.Add(movetr.Invert().Multiply(fixtr));
                                    inversestack.Add(teststack[kk].Invert());
                                    MoveActFeat(holes[kk], notfixed ? inversestack[kk] : teststack[kk], false, false);
                                }
                                // Overwritten on every improvement, so savetrf always belongs to
                                // the probe that set dist.
                                savetrf = dtemp.Position.VerifyActualDatums();
                                for (var kk = 0; kk < holes.Count; kk++)
                                {
                                    MoveActFeat(holes[kk], notfixed ? teststack[kk] : inversestack[kk], false, false);
                                }
                                // Released only after the holes are back in place.
                                dtemp.ReleaseGdtObject();
                            }
                            // The minimizing path mirrors the one above, with the comparison
                            // reversed.
                            if (!maximize && (mindist < dist - 0.000001))
                            {
                                var htemp = new TaComputeTransform(asmFeats);
                                dist = mindist;
                                teststack.Clear();
                                inversestack.Clear();
                                for (var kk = 0; kk < holes.Count; kk++)
                                {
                                    var cyl = (holes[kk] as GdtCylinder).GetActCylinder();
                                    var rotcircle = new GeoPlane();
                                    rotcircle.XYZIJK(cyl.X, cyl.Y, cyl.Z, cyl.I, cyl.J, cyl.K);
                                    var plane = (GeoPoint.Intersect(scanline, rotcircle) != null) ? GeoPoint.Intersect(scanline, rotcircle) : new GeoPoint(cyl.X,cyl.Y,cyl.Z);
                                    angvec = new GeoVector(pointA, pointB);
                                    var perpvec1 = angvec.PerpVector();
                                    var perpvec2 = angvec.Cross(perpvec1);
                                    var fixtr = new GeoTransform();
                                    // using the fixed point on the ring
                                    fixtr.Transform(plane, perpvec1, perpvec2);
                                    angvec = new GeoVector(cyl.I, cyl.J, cyl.K);
                                    perpvec1 = angvec.PerpVector();
                                    perpvec2 = angvec.Cross(perpvec1);
                                    var movetr = new GeoTransform();
                                    movetr.Transform(new GeoPoint(cyl.X, cyl.Y, cyl.Z), perpvec1, perpvec2);
                                    teststack.Add(movetr.Invert().Multiply(fixtr));
                                    inversestack.Add(teststack[kk].Invert());
                                    MoveActFeat(holes[kk], notfixed ? inversestack[kk] : teststack[kk], false, false);
                                }
                                savetrf = htemp.Position.VerifyActualDatums();
                                for (var kk = 0; kk < holes.Count; kk++)
                                {
                                    MoveActFeat(holes[kk], notfixed ? teststack[kk] : inversestack[kk], false, false);
                                }
                                htemp.ReleaseGdtObject();
                            }

                            // Second tilt with the opposite signs, the mirror of the first line
                            // about the float span.
                            pointA = new GeoPoint(floatstartpt.X - scandir.I * (fromshaftloc * sizefudge1), floatstartpt.Y - scandir.J * (fromshaftloc * sizefudge1), floatstartpt.Z - scandir.K * (fromshaftloc * sizefudge1));
                            pointB = new GeoPoint(floatendpt.X + scandir.I * (fromholesloc * sizefudge2), floatendpt.Y + scandir.J * (fromholesloc * sizefudge2), floatendpt.Z + scandir.K * (fromholesloc * sizefudge2));
                            angvec = new GeoVector(pointA, pointB);
                            // The same GeoLine object is reset to the new tilt.
                            scanline.XYZIJK(pointA.X, pointA.Y, pointA.Z, angvec.I, angvec.J, angvec.K);
                            teststack.Clear();
                            inversestack.Clear();
                            for (var i = 0; i < targetholes.Count; i++)
                            {
                                var cyl = (targetholes[i] as GdtCylinder).GetActCylinder();
                                var rotcircle = new GeoPlane();
                                rotcircle.XYZIJK(cyl.X, cyl.Y, cyl.Z, cyl.I, cyl.J, cyl.K);
                                var plane = (GeoPoint.Intersect(scanline, rotcircle) != null) ? GeoPoint.Intersect(scanline, rotcircle) : new GeoPoint(cyl.X,cyl.Y,cyl.Z);
                                angvec = new GeoVector(pointA, pointB);
                                var perpvec1 = angvec.PerpVector();
                                var perpvec2 = angvec.Cross(perpvec1);
                                GeoTransform fixtr = new GeoTransform();
                                fixtr.Transform(plane, perpvec1, perpvec2);
                                angvec = new GeoVector(cyl.I, cyl.J, cyl.K);
                                perpvec1 = angvec.PerpVector();
                                perpvec2 = angvec.Cross(perpvec1);
                                GeoTransform movetr = new GeoTransform();
                                movetr.Transform(new GeoPoint(cyl.X, cyl.Y, cyl.Z), perpvec1, perpvec2);
                                teststack.Add(movetr.Invert().Multiply(fixtr));
                                inversestack.Add(teststack[i].Invert());
                                MoveActFeat(targetholes[i], teststack[i], false, false);
                            }
                            // Despite its name, this is just the opposite-tilt measurement; it is
                            // compared against the same running dist as the first.
                            var maxdist = ComputeInprocessDistance(type, null, null, null, Measurement.Direction);
                            for (var i = 0; i < targetholes.Count; i++)
                            {
                                MoveActFeat(targetholes[i], inversestack[i], false, false);
                            }
                            // As in the first tilt, the holes are moved onto the scan line only
                            // long enough to read the datum transform.
                            if (maximize && (maxdist > dist + 0.000001))
                            {
                                var mtemp = new TaComputeTransform(asmFeats);
                                dist = maxdist;
                                teststack.Clear();
                                inversestack.Clear();
                                for (var kk = 0; kk < holes.Count; kk++)
                                {
                                    var cyl = (holes[kk] as GdtCylinder).GetActCylinder();
                                    var rotcircle = new GeoPlane();
                                    rotcircle.XYZIJK(cyl.X, cyl.Y, cyl.Z, cyl.I, cyl.J, cyl.K);
                                    var plane = GeoPoint.Intersect(scanline, rotcircle);
                                    angvec = new GeoVector(pointA, pointB);
                                    var perpvec1 = angvec.PerpVector();
                                    var perpvec2 = angvec.Cross(perpvec1);
                                    var fixtr = new GeoTransform();
                                    fixtr.Transform(plane, perpvec1, perpvec2);
                                    angvec = new GeoVector(cyl.I, cyl.J, cyl.K);
                                    perpvec1 = angvec.PerpVector();
                                    perpvec2 = angvec.Cross(perpvec1);
                                    var movetr = new GeoTransform();
                                    movetr.Transform(new GeoPoint(cyl.X, cyl.Y, cyl.Z), perpvec1, perpvec2);
                                    teststack.Add(movetr.Invert().Multiply(fixtr));
                                    inversestack.Add(teststack[kk].Invert());
                                    MoveActFeat(holes[kk], notfixed ? inversestack[kk] : teststack[kk], false, false);
                                }
                                savetrf = mtemp.Position.VerifyActualDatums();
                                for (var kk = 0; kk < holes.Count; kk++)
                                {
                                    MoveActFeat(holes[kk], notfixed ? teststack[kk] : inversestack[kk], false, false);
                                }
                                mtemp.ReleaseGdtObject();
                            }
                            // The minimizing counterpart for the second tilt, using the same move,
                            // read, restore and release order.
                            if (!maximize && (maxdist < dist - 0.000001))
                            {
                                var ttemp = new TaComputeTransform(asmFeats);
                                dist = maxdist;
                                teststack.Clear();
                                inversestack.Clear();
                                for (var kk = 0; kk < holes.Count; kk++)
                                {
                                    var cyl = (holes[kk] as GdtCylinder).GetActCylinder();
                                    var rotcircle = new GeoPlane();
                                    rotcircle.XYZIJK(cyl.X, cyl.Y, cyl.Z, cyl.I, cyl.J, cyl.K);
                                    var plane = GeoPoint.Intersect(scanline, rotcircle);
                                    angvec = new GeoVector(pointA, pointB);
                                    var perpvec1 = angvec.PerpVector();
                                    var perpvec2 = angvec.Cross(perpvec1);
                                    var fixtr = new GeoTransform();
                                    fixtr.Transform(plane, perpvec1, perpvec2);
                                    angvec = new GeoVector(cyl.I, cyl.J, cyl.K);
                                    perpvec1 = angvec.PerpVector();
                                    perpvec2 = angvec.Cross(perpvec1);
                                    var movetr = new GeoTransform();
                                    movetr.Transform(new GeoPoint(cyl.X, cyl.Y, cyl.Z), perpvec1, perpvec2);
                                    teststack.Add(movetr.Invert().Multiply(fixtr));
                                    inversestack.Add(teststack[kk].Invert());
                                    MoveActFeat(holes[kk], notfixed ? inversestack[kk] : teststack[kk], false, false);
                                }
                                savetrf = ttemp.Position.VerifyActualDatums();
                                for (var kk = 0; kk < holes.Count; kk++)
                                {
                                    MoveActFeat(holes[kk], notfixed ? teststack[kk] : inversestack[kk], false, false);
                                }
                                ttemp.ReleaseGdtObject();
                            }
                        }
                    }
                }
                // The change from the baseline, e.g. curr_d 25.000 and best 25.037 give 0.037.
                // When minimizing, the result is zero or negative.
                orientation = dist - curr_d;
                // Set whenever both spans exist, even if no probe improved on curr_d.
                acttrf = savetrf;
            }
            return orientation;
        }
    }
}
