/*
 * Computes, for the nominal geometry of tolerance features, a direction vector, a pivot point and
 * the rotation angles that relate a tolerance zone to the feature's extent. SizeOfLine and
 * SizeOfCone turn a nominal line or cone into a centre, axis direction, length and two end points,
 * optionally lengthened by a projected zone. Each GetOrientationVector overload first sizes its
 * feature through a SizeOf helper. It then turns a rotation axis by the caller's angle about the
 * feature normal and returns the direction perpendicular to it, or null when the feature has no
 * usable size. Angles come back through ref parameters. The planar, width, wedge, notch and slot
 * overloads append their pivot to the caller's rotationpoints list, while the cylinder, line and
 * cone overloads return it through the ref center.
 */
using PrizMetrik.Geometry;
using PrizMetrik.GdtAnalysis;
using System;
using System.Collections;
using System.Linq;

namespace SolidWorks.ToleranceAnalysisMinMax
{
    public partial class TaCreateActuals
    {
        /// <summary>
        /// Direction and centre always come from the nominal line, and length starts at 0. Only a
        /// GdtIntersectLine with a positive NomLength gets a measured length, and only then are
        /// end1 and end2 assigned; for any other line both end points keep whatever the caller
        /// passed in.
        /// </summary>
        internal static void SizeOfLine(GdtSimpleLine slin, bool isProjected, double projectZone,
            ref GeoPoint center, ref GeoUnitVector normal, ref double length, ref GeoPoint end1, ref GeoPoint end2)
        {
            GeoLine nomLine = slin.GetNomLine();

            normal = new GeoUnitVector(nomLine.I, nomLine.J, nomLine.K);
            center = new GeoPoint(nomLine.X, nomLine.Y, nomLine.Z);
            length = 0;
            if (slin is GdtIntersectLine)
            {
                GeoLine axis = new GeoLine();
                GdtIntersectLine iline = slin as GdtIntersectLine;
                axis.XYZIJK(nomLine.X, nomLine.Y, nomLine.Z, nomLine.I, nomLine.J, nomLine.K);
                length = iline.NomLength;
                // Two planes perpendicular to the line are placed half the nominal length either
                // side of the nominal origin, and the axis is cut with each. The distance between
                // the two cuts becomes the length, so with NomLength 10 the cuts lie 5 on each
                // side of the origin and the length stays 10.
                if (length > 0)
                {
                    center = iline.GetNomOrigin();
                    GeoPlane topplane = new GeoPlane();
                    topplane.XYZIJK(center.X + nomLine.I * length / 2, center.Y + nomLine.J * length / 2, center.Z + nomLine.K * length / 2, nomLine.I, nomLine.J, nomLine.K);
                    GeoPlane botplane = new GeoPlane();
                    botplane.XYZIJK(center.X - nomLine.I * length / 2, center.Y - nomLine.J * length / 2, center.Z - nomLine.K * length / 2, nomLine.I, nomLine.J, nomLine.K);
                    GeoPoint botintersection = GeoPoint.Intersect(axis, botplane);
                    GeoPoint topintersection = GeoPoint.Intersect(axis, topplane);
                    // If either intersection fails, length keeps the NomLength value but center
                    // stays at the nominal origin and the end points are left unassigned.
                    if (botintersection != null && topintersection != null)
                    {
                        length = botintersection.Distance(topintersection);
                        // Projection extends only the top end: the top point is moved to bottom
                        // plus direction times the new length. For example, length 10 with
                        // projectZone 5 puts the top 15 from the bottom, and the centre computed
                        // below then sits 7.5 from the bottom.
                        if (isProjected)
                        {
                            length += projectZone;
                            GeoUnitVector projvect = new GeoUnitVector(botintersection, topintersection);
                            topintersection.XYZ(botintersection.X + projvect.I * length, botintersection.Y + projvect.J * length, botintersection.Z + projvect.K * length);
                        }
                        end1 = topintersection;
                        end2 = botintersection;
                        // The centre is recomputed as the midpoint of the final end points, so
                        // with projection it moves toward the extended end.
                        center.XYZ((topintersection.X + botintersection.X) / 2, (topintersection.Y + botintersection.Y) / 2, (topintersection.Z + botintersection.Z) / 2);
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same pattern as SizeOfLine, but takes the end planes from the cone's nominal
        /// bottom and top instead of building them from a length. Only GdtCone and GdtBestfitCone
        /// get a length and end points; any other cone type returns length 0 with the nominal axis
        /// and apex-side point.
        /// </summary>
        private void SizeOfCone(GdtSimpleCone scone, bool isProjected, double projectZone,
            ref GeoPoint center, ref GeoUnitVector normal, ref double length, ref GeoPoint end1, ref GeoPoint end2)
        {
            GeoCone nomCone = scone.GetNomCone();

            normal = new GeoUnitVector(nomCone.I, nomCone.J, nomCone.K);
            center = new GeoPoint(nomCone.X, nomCone.Y, nomCone.Z);
            length = 0;
            if (scone is GdtCone || scone is GdtBestfitCone)
            {
                GeoPlane botplane = null;
                GeoPlane topplane = null;
                GeoLine axis = new GeoLine();
                axis.XYZIJK(nomCone.X, nomCone.Y, nomCone.Z, nomCone.I, nomCone.J, nomCone.K);
                if (scone is GdtCone)
                {
                    GdtCone cone = scone as GdtCone;
                    botplane = cone.GetNomBottom();
                    topplane = cone.GetNomTop();
                }
                else if (scone is GdtBestfitCone)
                {
                    GdtBestfitCone cone = scone as GdtBestfitCone;
                    botplane = cone.GetNomBottom();
                    topplane = cone.GetNomTop();
                }
                // The length is the distance along the axis between its cuts with the bottom and
                // top planes. If either cut is null, length stays 0, which makes the cone overload
                // of GetOrientationVector return null.
                GeoPoint botintersection = GeoPoint.Intersect(axis, botplane);
                GeoPoint topintersection = GeoPoint.Intersect(axis, topplane);
                if (botintersection != null && topintersection != null)
                {
                    length = botintersection.Distance(topintersection);
                    if (isProjected)
                    {
                        length += projectZone;
                        GeoUnitVector projvect = new GeoUnitVector(botintersection, topintersection);
                        topintersection.XYZ(botintersection.X + projvect.I * length, botintersection.Y + projvect.J * length, botintersection.Z + projvect.K * length);
                    }
                    end1 = topintersection;
                    end2 = botintersection;
                    center.XYZ((topintersection.X + botintersection.X) / 2, (topintersection.Y + botintersection.Y) / 2, (topintersection.Z + botintersection.Z) / 2);
                }
            }

        }

        /// <summary>
        /// Planar overload. It uses the plane's size to find an in-plane rotation axis and beam
        /// direction, optionally re-anchors them on a nominal line that comes from a construct or
        /// from the tolerance's datum reference, and computes the allowable rotation from the
        /// farthest boundary point. It returns the beam direction, or null when SizeOfPlane yields
        /// no valid major/minor directions or sizes.
        /// </summary>
        private GeoUnitVector GetOrientationVector(TaPart part, double ang, GdtSimplePlane spln, double totzone, GdtAnnotation ortTol,
            ref double minrotang, ref double maxrotang, ArrayList rotationpoints)
        {
            GeoPointCollection spts = new GeoPointCollection();
            GeoPoint center = new GeoPoint();
            GeoUnitVector normal = new GeoUnitVector();
            GeoUnitVector major = new GeoUnitVector();
            GeoUnitVector minor = new GeoUnitVector();
            double majorsize = 0;
            double minorsize = 0;

            SizeOfPlane(spln, ref center, ref normal, ref major, ref minor, ref majorsize, ref minorsize);
            if (major.IsValid && minor.IsValid && minorsize > 0 && majorsize > 0)
            {
                // The rotation axis is the plane's major direction turned by ang about the normal.
                // The beam is perpendicular to both it and the normal, so it also lies in the
                // plane.
                GeoUnitVector loc_rotvect = major.RotateAbout(normal, ang);
                GeoUnitVector loc_beamvector = loc_rotvect.Cross(normal);
                // Real boundary points are used when there are at least three. Otherwise the four
                // corners of the major-by-minor rectangle around the centre stand in for the
                // outline.
                GeoPointCollection slocpts = spln.GetBoundaryPoints();
                if (slocpts.Count > 2)
                {
                    for (int par = 0; par < slocpts.Count; par++)
                    {
                        spts.Add(slocpts[par]);
                    }
                }
                else
                {
                    spts.Add(new GeoPoint(center.X + major.I * majorsize / 2 + minor.I * minorsize / 2,
                        center.Y + major.J * majorsize / 2 + minor.J * minorsize / 2,
                        center.Z + major.K * majorsize / 2 + minor.K * minorsize / 2));
                    spts.Add(new GeoPoint(center.X + -major.I * majorsize / 2 + minor.I * minorsize / 2,
                        center.Y + -major.J * majorsize / 2 + minor.J * minorsize / 2,
                        center.Z + -major.K * majorsize / 2 + minor.K * minorsize / 2));
                    spts.Add(new GeoPoint(center.X + -major.I * majorsize / 2 + -minor.I * minorsize / 2,
                        center.Y + -major.J * majorsize / 2 + -minor.J * minorsize / 2,
                        center.Z + -major.K * majorsize / 2 + -minor.K * minorsize / 2));
                    spts.Add(new GeoPoint(center.X + major.I * majorsize / 2 + -minor.I * minorsize / 2,
                        center.Y + major.J * majorsize / 2 + -minor.J * minorsize / 2,
                        center.Z + major.K * majorsize / 2 + -minor.K * minorsize / 2));
                }
                GeoLine nomline = null;
                //check if there's a slot or intersecting lines
                if (ManipulateConstructSubFeatures)
                {
                    // A nominal line is taken from the constructs only when exactly one
                    // GdtIntersectLine is found among them. With zero or several intersecting
                    // lines the choice would be ambiguous, so nomline stays null.
                    var cons = ConstructControl(part, spln);
                    int icon = 0;
                    GdtIntersectLine igdtc = null;
                    foreach (GdtFeature gcon in cons)
                    {
                        if (gcon is GdtIntersectLine)
                        {
                            icon++;
                            igdtc = gcon as GdtIntersectLine;
                        }
                    }
                    if (icon == 1)
                    {
                        nomline = igdtc.GetActLine();
                    }
                }
                // This branch runs only when no construct line was found. The GdtOrientation
                // branch below is tested whenever the first condition fails, even if a construct
                // line exists, but in that case the nomline block later overwrites its vectors.
                if (nomline == null && ortTol is GdtAngleBetween)
                {
                    GdtAngleBetween ort = ortTol as GdtAngleBetween;
                    GeoUnitVector refaxis = new GeoUnitVector();
                    if (ort.OriginFeature != null)
                    {
                        GeoPoint origin = new GeoPoint();
                        // The origin feature's nominal data fills origin and refaxis. The returned
                        // type decides whether the reference is treated as a line or as a plane.
                        GdtFeature.GdtDistanceBetweenOriginType gtype = ort.OriginFeature.DistanceBetweenOriginData(GdtActualNominal.NOMINAL, origin, refaxis);
                        GeoUnitVector orte3 = refaxis.Cross(normal);
                        GeoPlane spln_nom_plane = spln.GetNomPlane();
                        // For a line reference, the nominal line passes through the point where
                        // the reference axis pierces the nominal plane and runs along refaxis ×
                        // normal, which lies in the plane. A null pierce point, for example a
                        // reference axis parallel to the plane, leaves nomline null.
                        if (orte3.IsValid && gtype == GdtFeature.GdtDistanceBetweenOriginType.LINE)
                        {
                            GeoLine axis = new GeoLine();
                            axis.XYZIJK(origin.X, origin.Y, origin.Z, refaxis.I, refaxis.J, refaxis.K);
                            origin = GeoPoint.Intersect(axis, spln_nom_plane);
                            if (origin != null)
                            {
                                nomline = new GeoLine();
                                nomline.XYZIJK(origin.X, origin.Y, origin.Z, orte3.I, orte3.J, orte3.K);
                            }
                        }
                        else if (orte3.IsValid && gtype == GdtFeature.GdtDistanceBetweenOriginType.PLANE)
                        {
                            // For a plane reference, the nominal line is where the reference plane
                            // meets the feature's nominal plane.
                            GeoPlane plane = new GeoPlane();
                            plane.XYZIJK(origin.X, origin.Y, origin.Z, refaxis.I, refaxis.J, refaxis.K);
                            nomline = GeoLine.Intersect(plane, spln_nom_plane);
                        }
                    }
                }
                else if (ortTol is GdtOrientation)
                {
                    // The datum frame's Z axis is mapped into part space. The beam becomes refaxis
                    // × normal only when that axis is not almost parallel to the plane normal; the
                    // threshold just below 1 on the absolute dot product rejects near-parallel
                    // cases, where the cross product would be unstable.
                    GeoTransform ttrans = (ortTol as GdtOrientation).VerifyNominalDatums();
                    if (ttrans != null)
                    {
                        GeoUnitVector refaxis = new GeoUnitVector(0, 0, 1).Transform(ttrans);
                        GeoUnitVector orte3 = refaxis.Cross(normal);
                        if (orte3.IsValid && Math.Abs(refaxis.Dot(normal)) < 0.9999984769132877)
                        {
                            loc_beamvector = orte3;
                            loc_rotvect = normal.Cross(orte3);
                        }
                    }
                }
                // When a nominal line is known, the pivot moves onto it. The line direction is
                // projected into the plane ((normal × dir) × normal) to become the beam, and the
                // rotation axis is turned to stay perpendicular to it.
                if (nomline != null)
                {
                    GeoUnitVector dir = new GeoUnitVector(nomline.I, nomline.J, nomline.K);
                    loc_beamvector = normal.Cross(dir).Cross(normal);
                    loc_rotvect = normal.Cross(loc_beamvector);
                    center.XYZ(nomline.X, nomline.Y, nomline.Z);
                    rotationpoints.Add(center);
                    // maxlen is the largest absolute distance, measured along the rotation axis,
                    // from the pivot to any boundary point, i.e. the lever arm of the farthest
                    // point.
                    double maxlen = Math.Abs(new GeoVector(center, spts[0]).Dot(new GeoVector(loc_rotvect.I, loc_rotvect.J, loc_rotvect.K)));
                    for (int lens = 1; lens < spts.Count; lens++)
                    {
                        double newmax = Math.Abs(new GeoVector(center, spts[lens]).Dot(new GeoVector(loc_rotvect.I, loc_rotvect.J, loc_rotvect.K)));
                        if (newmax > maxlen)
                        {
                            maxlen = newmax;
                        }
                    }
                    // Here the full zone is used over the lever arm, because the pivot lies on the
                    // nominal line. For example, totzone 0.1 and maxlen 50 give atan2(0.1, 50) ≈
                    // 0.002 rad for both limits.
                    minrotang = Math.Atan2(totzone, maxlen);
                    maxrotang = minrotang;
                    // For an angle-between tolerance, the beam is flipped if needed so that it
                    // points opposite reference_axis × normal. This gives the rotation a
                    // consistent sign relative to the reference.
                    if (ortTol is GdtAngleBetween)
                    {
                        GdtAngleBetween oat = ortTol as GdtAngleBetween;
                        GeoUnitVector reference_axis = new GeoUnitVector();
                        if (oat.OriginFeature != null)
                        {
                            oat.OriginFeature.AngleBetweenOriginData(GdtActualNominal.NOMINAL, reference_axis);
                            GeoUnitVector orte3 = reference_axis.Cross(normal);
                            if (orte3.IsValid)
                            {
                                if (orte3.Dot(loc_beamvector) > 0)
                                {
                                    loc_beamvector.IJK(-loc_beamvector.I, -loc_beamvector.J, -loc_beamvector.K);
                                }
                            }
                        }
                        // The limits replace the geometric angles. Evaluate must run before
                        // MeasuredDeviation is read. For example, lower −0.5, upper 0.5 and
                        // measured 0.2 give minrotang 0.7 and maxrotang 0.3.
                        double lul = oat.GetUpperLimit();
                        double lll = oat.GetLowerLimit();
                        oat.Evaluate();
                        minrotang = oat.MeasuredDeviation - lll;
                        maxrotang = lul - oat.MeasuredDeviation;
                    }
                }
                else
                {
                    // Without a nominal line the pivot stays at the plane centre. Only half the
                    // zone is allowed over the lever arm, so totzone 0.1 with maxlen 50 gives
                    // atan2(0.05, 50) ≈ 0.001 rad for both limits.
                    double maxlen = Math.Abs(new GeoVector(center, spts[0]).Dot(new GeoVector(loc_rotvect.I, loc_rotvect.J, loc_rotvect.K)));
                    for (int lens = 1; lens < spts.Count; lens++)
                    {
                        double newmax = Math.Abs(new GeoVector(center, spts[lens]).Dot(new GeoVector(loc_rotvect.I, loc_rotvect.J, loc_rotvect.K)));
                        if (newmax > maxlen)
                        {
                            maxlen = newmax;
                        }
                    }
                    minrotang = maxrotang = Math.Atan2(totzone / 2, maxlen);
                    rotationpoints.Add(center);
                }
                return loc_beamvector;
            }
            return null;
        }

        /// <summary>
        /// Compound-width overload. It always uses the four rectangle corners from
        /// SizeOfCompoundWidth and a single symmetric angle. It returns null when the size data is
        /// invalid or not positive.
        /// </summary>
        private GeoUnitVector GetOrientationVector(double ang, GdtCompoundWidth cw, double totzone, ref double rotang, ArrayList rotationpoints)
        {
            GeoPointCollection spts = new GeoPointCollection();
            GeoPoint center = new GeoPoint();
            GeoUnitVector normal = new GeoUnitVector();
            GeoUnitVector major = new GeoUnitVector();
            GeoUnitVector minor = new GeoUnitVector();
            double majorsize = 0;
            double minorsize = 0;

            SizeOfCompoundWidth(cw, ref center, ref normal, ref major, ref minor, ref majorsize, ref minorsize);
            if (major.IsValid && minor.IsValid && minorsize > 0 && majorsize > 0)
            {
                GeoUnitVector loc_rotvect = major.RotateAbout(normal, ang);
                GeoUnitVector loc_beamvector = loc_rotvect.Cross(normal);
                spts.Add(new GeoPoint(center.X + major.I * majorsize / 2 + minor.I * minorsize / 2,
                        center.Y + major.J * majorsize / 2 + minor.J * minorsize / 2,
                        center.Z + major.K * majorsize / 2 + minor.K * minorsize / 2));
                spts.Add(new GeoPoint(center.X + -major.I * majorsize / 2 + minor.I * minorsize / 2,
                    center.Y + -major.J * majorsize / 2 + minor.J * minorsize / 2,
                    center.Z + -major.K * majorsize / 2 + minor.K * minorsize / 2));
                spts.Add(new GeoPoint(center.X + -major.I * majorsize / 2 + -minor.I * minorsize / 2,
                    center.Y + -major.J * majorsize / 2 + -minor.J * minorsize / 2,
                    center.Z + -major.K * majorsize / 2 + -minor.K * minorsize / 2));
                spts.Add(new GeoPoint(center.X + major.I * majorsize / 2 + -minor.I * minorsize / 2,
                    center.Y + major.J * majorsize / 2 + -minor.J * minorsize / 2,
                    center.Z + major.K * majorsize / 2 + -minor.K * minorsize / 2));
                // The running maximum starts from the signed projection of the first corner, and
                // then the larger of it and each later corner's absolute projection is kept. For a
                // 40 by 10 rectangle with ang 0, the rotation axis is the major direction, so the
                // corners project to ±20 and maxlen is 20.
                double maxlen = new GeoVector(center, spts[0]).Dot(new GeoVector(loc_rotvect.I, loc_rotvect.J, loc_rotvect.K));
                for (int lens = 1; lens < spts.Count; lens++)
                {
                    double newmax = Math.Abs(new GeoVector(center, spts[lens]).Dot(new GeoVector(loc_rotvect.I, loc_rotvect.J, loc_rotvect.K)));
                    if (newmax > maxlen)
                    {
                        maxlen = newmax;
                    }
                }
                // Half the zone over the lever arm: with totzone 0.2 and maxlen 20, rotang =
                // atan2(0.1, 20) ≈ 0.005 rad. The rectangle centre is recorded as the pivot.
                rotang = Math.Atan2(totzone / 2, maxlen);
                rotationpoints.Add(center);
                return loc_beamvector;
            }
            return null;
        }

        /// <summary>
        /// Compound-wedge overload. It matches the compound-width overload step for step but sizes
        /// the feature through SizeOfCompoundWedge, and it returns null under the same conditions.
        /// </summary>
        private GeoUnitVector GetOrientationVector(double ang, GdtCompoundWedge cw, double totzone, ref double rotang, ArrayList rotationpoints)
        {
            GeoPointCollection spts = new GeoPointCollection();
            GeoPoint center = new GeoPoint();
            GeoUnitVector normal = new GeoUnitVector();
            GeoUnitVector major = new GeoUnitVector();
            GeoUnitVector minor = new GeoUnitVector();
            double majorsize = 0;
            double minorsize = 0;

            SizeOfCompoundWedge(cw, ref center, ref normal, ref major, ref minor, ref majorsize, ref minorsize);
            if (major.IsValid && minor.IsValid && minorsize > 0 && majorsize > 0)
            {
                GeoUnitVector loc_rotvect = major.RotateAbout(normal, ang);
                GeoUnitVector loc_beamvector = loc_rotvect.Cross(normal);
                spts.Add(new GeoPoint(center.X + major.I * majorsize / 2 + minor.I * minorsize / 2,
                        center.Y + major.J * majorsize / 2 + minor.J * minorsize / 2,
                        center.Z + major.K * majorsize / 2 + minor.K * minorsize / 2));
                spts.Add(new GeoPoint(center.X + -major.I * majorsize / 2 + minor.I * minorsize / 2,
                    center.Y + -major.J * majorsize / 2 + minor.J * minorsize / 2,
                    center.Z + -major.K * majorsize / 2 + minor.K * minorsize / 2));
                spts.Add(new GeoPoint(center.X + -major.I * majorsize / 2 + -minor.I * minorsize / 2,
                    center.Y + -major.J * majorsize / 2 + -minor.J * minorsize / 2,
                    center.Z + -major.K * majorsize / 2 + -minor.K * minorsize / 2));
                spts.Add(new GeoPoint(center.X + major.I * majorsize / 2 + -minor.I * minorsize / 2,
                    center.Y + major.J * majorsize / 2 + -minor.J * minorsize / 2,
                    center.Z + major.K * majorsize / 2 + -minor.K * minorsize / 2));
                // The lever arm is the farthest corner along the rotation axis, using the same
                // mixed signed-then-absolute running maximum as the width overload.
                double maxlen = new GeoVector(center, spts[0]).Dot(new GeoVector(loc_rotvect.I, loc_rotvect.J, loc_rotvect.K));
                for (int lens = 1; lens < spts.Count; lens++)
                {
                    double newmax = Math.Abs(new GeoVector(center, spts[lens]).Dot(new GeoVector(loc_rotvect.I, loc_rotvect.J, loc_rotvect.K)));
                    if (newmax > maxlen)
                    {
                        maxlen = newmax;
                    }
                }
                // The angle is half the zone over the lever arm, and the centre from
                // SizeOfCompoundWedge becomes the pivot.
                rotang = Math.Atan2(totzone / 2, maxlen);
                rotationpoints.Add(center);
                return loc_beamvector;
            }
            return null;
        }

        /// <summary>
        /// Notch overload. It builds the same corner rectangle from SizeOfNotch and returns the
        /// beam perpendicular to the turned major direction, or null for invalid size data.
        /// </summary>
        private GeoUnitVector GetOrientationVector(double ang, GdtSimpleNotch snot, double totzone, ref double rotang, ArrayList rotationpoints)
        {
            GeoPointCollection spts = new GeoPointCollection();
            GeoPoint center = new GeoPoint();
            GeoUnitVector normal = new GeoUnitVector();
            GeoUnitVector major = new GeoUnitVector();
            GeoUnitVector minor = new GeoUnitVector();
            double majorsize = 0;
            double minorsize = 0;

            SizeOfNotch(snot, ref center, ref normal, ref major, ref minor, ref majorsize, ref minorsize);
            if (major.IsValid && minor.IsValid && minorsize > 0 && majorsize > 0)
            {
                GeoUnitVector loc_rotvect = major.RotateAbout(normal, ang);
                GeoUnitVector loc_beamvector = loc_rotvect.Cross(normal);
                spts.Add(new GeoPoint(center.X + major.I * majorsize / 2 + minor.I * minorsize / 2,
                        center.Y + major.J * majorsize / 2 + minor.J * minorsize / 2,
                        center.Z + major.K * majorsize / 2 + minor.K * minorsize / 2));
                spts.Add(new GeoPoint(center.X + -major.I * majorsize / 2 + minor.I * minorsize / 2,
                    center.Y + -major.J * majorsize / 2 + minor.J * minorsize / 2,
                    center.Z + -major.K * majorsize / 2 + minor.K * minorsize / 2));
                spts.Add(new GeoPoint(center.X + -major.I * majorsize / 2 + -minor.I * minorsize / 2,
                    center.Y + -major.J * majorsize / 2 + -minor.J * minorsize / 2,
                    center.Z + -major.K * majorsize / 2 + -minor.K * minorsize / 2));
                spts.Add(new GeoPoint(center.X + major.I * majorsize / 2 + -minor.I * minorsize / 2,
                    center.Y + major.J * majorsize / 2 + -minor.J * minorsize / 2,
                    center.Z + major.K * majorsize / 2 + -minor.K * minorsize / 2));
                // The rectangle corners are projected on the rotation axis to find the lever arm
                // for the half-zone angle below.
                double maxlen = new GeoVector(center, spts[0]).Dot(new GeoVector(loc_rotvect.I, loc_rotvect.J, loc_rotvect.K));
                for (int lens = 1; lens < spts.Count; lens++)
                {
                    double newmax = Math.Abs(new GeoVector(center, spts[lens]).Dot(new GeoVector(loc_rotvect.I, loc_rotvect.J, loc_rotvect.K)));
                    if (newmax > maxlen)
                    {
                        maxlen = newmax;
                    }
                }
                rotang = Math.Atan2(totzone / 2, maxlen);
                rotationpoints.Add(center);
                return loc_beamvector;
            }
            return null;
        }

        /// <summary>
        /// Closed-slot overload. It is identical in flow to the notch overload but takes its
        /// centre, directions and sizes from SizeOfClosedSlot.
        /// </summary>
        private GeoUnitVector GetOrientationVector(double ang, GdtSimpleClosedSlot snot, double totzone, ref double rotang, ArrayList rotationpoints)
        {
            GeoPointCollection spts = new GeoPointCollection();
            GeoPoint center = new GeoPoint();
            GeoUnitVector normal = new GeoUnitVector();
            GeoUnitVector major = new GeoUnitVector();
            GeoUnitVector minor = new GeoUnitVector();
            double majorsize = 0;
            double minorsize = 0;

            SizeOfClosedSlot(snot, ref center, ref normal, ref major, ref minor, ref majorsize, ref minorsize);
            if (major.IsValid && minor.IsValid && minorsize > 0 && majorsize > 0)
            {
                GeoUnitVector loc_rotvect = major.RotateAbout(normal, ang);
                GeoUnitVector loc_beamvector = loc_rotvect.Cross(normal);
                spts.Add(new GeoPoint(center.X + major.I * majorsize / 2 + minor.I * minorsize / 2,
                        center.Y + major.J * majorsize / 2 + minor.J * minorsize / 2,
                        center.Z + major.K * majorsize / 2 + minor.K * minorsize / 2));
                spts.Add(new GeoPoint(center.X + -major.I * majorsize / 2 + minor.I * minorsize / 2,
                    center.Y + -major.J * majorsize / 2 + minor.J * minorsize / 2,
                    center.Z + -major.K * majorsize / 2 + minor.K * minorsize / 2));
                spts.Add(new GeoPoint(center.X + -major.I * majorsize / 2 + -minor.I * minorsize / 2,
                    center.Y + -major.J * majorsize / 2 + -minor.J * minorsize / 2,
                    center.Z + -major.K * majorsize / 2 + -minor.K * minorsize / 2));
                spts.Add(new GeoPoint(center.X + major.I * majorsize / 2 + -minor.I * minorsize / 2,
                    center.Y + major.J * majorsize / 2 + -minor.J * minorsize / 2,
                    center.Z + major.K * majorsize / 2 + -minor.K * minorsize / 2));
                // The lever arm again comes from the corner projections, and the half-zone angle
                // and pivot follow from it.
                double maxlen = new GeoVector(center, spts[0]).Dot(new GeoVector(loc_rotvect.I, loc_rotvect.J, loc_rotvect.K));
                for (int lens = 1; lens < spts.Count; lens++)
                {
                    double newmax = Math.Abs(new GeoVector(center, spts[lens]).Dot(new GeoVector(loc_rotvect.I, loc_rotvect.J, loc_rotvect.K)));
                    if (newmax > maxlen)
                    {
                        maxlen = newmax;
                    }
                }
                rotang = Math.Atan2(totzone / 2, maxlen);
                rotationpoints.Add(center);
                return loc_beamvector;
            }
            return null;
        }

        /// <summary>
        /// Axis overload for cylinders. The centre and length come from SizeOfCylinder, and the
        /// rotation axis is aligned with the measurement direction where possible. The allowable
        /// rotation is corrected for how far the actual axis leans from the nominal one. It returns
        /// the turned beam direction, or null when the length is not positive or no rotation axis
        /// can be formed.
        /// </summary>
        private GeoUnitVector GetOrientationVector(double ang, GdtSimpleCylinder scyl, double totzone,
            bool isProjected, double projectValue, GeoUnitVector actAxis, ref double rotang, ref GeoPoint center)
        {
            GeoUnitVector normal = new GeoUnitVector();
            double length = 0;
            GeoPoint end1 = null;
            GeoPoint end2 = null;

            SizeOfCylinder(scyl, isProjected, projectValue, ref center, ref normal, ref length, ref end1, ref end2);

            // The default rotation axis is any vector perpendicular to the normal. When the
            // measurement direction is not parallel to the axis, it is replaced by that
            // direction's component perpendicular to the axis, because (normal × dir) × normal
            // equals it up to scale.
            GeoUnitVector loc_rotvect = normal.PerpVector();
            GeoUnitVector loc_beamvector = normal.Cross(_computation.Measurement.Direction);
            if (loc_beamvector.IsValid)
            {
                loc_rotvect = loc_beamvector.Cross(normal);
            }
            scyl.GetActCylinder();
            // newaxis is perpendicular to both the axis and the turned rotation vector. The actual
            // axis is then stripped of its component along newaxis; only the local copy changes,
            // because actAxis is not passed by ref.
            if (loc_rotvect.IsValid && length > 0)
            {
                GeoUnitVector newaxis = loc_rotvect.RotateAbout(normal, ang).Cross(normal);
                actAxis = newaxis.Cross(actAxis).Cross(newaxis);
                // newproj is the cosine of the lean between the nominal axis and the projected
                // actual axis. The zone is first widened by 1/newproj, and the clamp to 1 keeps
                // Acos defined when rounding pushes the value slightly above 1.
                double newproj = Math.Abs(normal.Dot(actAxis));
                double projang = 0;
                if (newproj > 0)
                {
                    totzone = totzone / newproj;
                    if (newproj > 1) { newproj = 1; }
                    projang = Math.Acos(newproj);
                    // The tilt already present (tan(projang) × length) is added to the zone, the
                    // full angle is taken over the length, and the existing tilt is subtracted.
                    // For example, newproj 0.8, totzone 0.1 and length 20 give zone 0.125, projang
                    // ≈ 0.6435, total zone 15.125 and rotang ≈ 0.0040 rad. With newproj 1 this
                    // reduces to atan2(totzone, length). When newproj is 0 no correction is made.
                    totzone = Math.Tan(projang) * length + totzone;
                }
                rotang = Math.Atan2(totzone, length) - projang;
                return newaxis;
            }
            return null;
        }

        /// <summary>
        /// Axis overload for lines. It matches the cylinder overload but sizes through SizeOfLine,
        /// so only intersecting lines with a positive nominal length produce a result; every other
        /// line returns null.
        /// </summary>
        private GeoUnitVector GetOrientationVector(double ang, GdtSimpleLine slin, double totzone,
            bool isProjected, double projectValue, GeoUnitVector actAxis, ref double rotang, ref GeoPoint center)
        {
            GeoUnitVector normal = new GeoUnitVector();
            double length = 0;
            GeoPoint end1 = null;
            GeoPoint end2 = null;

            SizeOfLine(slin, isProjected, projectValue, ref center, ref normal, ref length, ref end1, ref end2);

            // The rotation axis falls back to a perpendicular of the line direction when the
            // measurement direction runs along the line.
            GeoUnitVector loc_rotvect = normal.PerpVector();
            GeoUnitVector loc_beamvector = normal.Cross(_computation.Measurement.Direction);
            if (loc_beamvector.IsValid)
            {
                loc_rotvect = loc_beamvector.Cross(normal);
            }
            slin.GetActLine();
            if (loc_rotvect.IsValid && length > 0)
            {
                // The same lean correction as the cylinder overload turns the zone and length into
                // rotang, with the angle between nominal and projected actual direction
                // subtracted.
                GeoUnitVector newaxis = loc_rotvect.RotateAbout(normal, ang).Cross(normal);
                actAxis = newaxis.Cross(actAxis).Cross(newaxis);
                double newproj = Math.Abs(normal.Dot(actAxis));
                double projang = 0;
                if (newproj > 0)
                {
                    totzone = totzone / newproj;
                    if (newproj > 1) { newproj = 1; }
                    projang = Math.Acos(newproj);
                    totzone = Math.Tan(projang) * length + totzone;
                }
                rotang = Math.Atan2(totzone, length) - projang;
                return newaxis;
            }
            return null;
        }

        /// <summary>
        /// Axis overload for cones. It matches the cylinder overload but sizes through SizeOfCone.
        /// Cones other than GdtCone and GdtBestfitCone, or cones whose end planes miss the axis,
        /// give length 0 and therefore null.
        /// </summary>
        private GeoUnitVector GetOrientationVector(double ang, GdtSimpleCone scone, double totzone,
            bool isProjected, double projectValue, GeoUnitVector actAxis, ref double rotang, ref GeoPoint center)
        {
            GeoUnitVector normal = new GeoUnitVector();
            double length = 0;
            GeoPoint end1 = null;
            GeoPoint end2 = null;

            SizeOfCone(scone, isProjected, projectValue, ref center, ref normal, ref length, ref end1, ref end2);

            // The rotation axis is chosen from the measurement direction exactly as in the
            // cylinder and line overloads.
            GeoUnitVector loc_rotvect = normal.PerpVector();
            GeoUnitVector loc_beamvector = normal.Cross(_computation.Measurement.Direction);
            if (loc_beamvector.IsValid)
            {
                loc_rotvect = loc_beamvector.Cross(normal);
            }
            scone.GetActCone();
            if (loc_rotvect.IsValid && length > 0)
            {
                // newaxis is perpendicular to the cone axis. Removing its component from the
                // actual axis isolates the lean that affects this rotation.
                GeoUnitVector newaxis = loc_rotvect.RotateAbout(normal, ang).Cross(normal);
                actAxis = newaxis.Cross(actAxis).Cross(newaxis);
                double newproj = Math.Abs(normal.Dot(actAxis));
                double projang = 0;
                if (newproj > 0)
                {
                    totzone = totzone / newproj;
                    if (newproj > 1) { newproj = 1; }
                    projang = Math.Acos(newproj);
                    totzone = Math.Tan(projang) * length + totzone;
                }
                // The result is the zone-over-length angle minus the existing lean, computed as in
                // the cylinder overload.
                rotang = Math.Atan2(totzone, length) - projang;
                return newaxis;
            }
            return null;
        }

    }
}
