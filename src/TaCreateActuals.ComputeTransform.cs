/*
 * Sets a GD&T feature's actual geometry equal to its nominal geometry, and computes the
 * GeoTransform that carries a nominal datum frame onto an actual one. The first ComputeTransform
 * makes a throwaway GdtPosition whose only primary datum is the given feature. It may temporarily
 * re-aim a line, cylinder or cone axis into the plane of the nominal axis and the requested
 * direction, reads the nominal and actual frames, releases the temporary objects, and puts the
 * original actual geometry back. For a plane with an axis point, it re-anchors both frames near
 * that point. The second ComputeTransform uses a tolerance's own datum collections, limits degrees
 * of freedom, shifts the actual frame, and reports the shift along the given direction through
 * datumShift.
 */
using PrizMetrik.GdtAnalysis;
using PrizMetrik.GdtAnalysisSupport;
using PrizMetrik.Geometry;
using System;
using System.Collections;
using System.Runtime.InteropServices;
namespace SolidWorks.ToleranceAnalysisMinMax
{
    public partial class TaCreateActuals
    {
        #region Common


        /// <summary>
        /// Picks the first type test that matches, reads that shape's nominal geometry and writes
        /// it back as the actual geometry. A null feature, or a type matched by no branch, leaves
        /// everything unchanged.
        /// </summary>
        internal static void CopyNominalToActual(GdtFeature feat)
        {
            if (feat != null)
            {
                if (feat is GdtSimpleCone)
                {
                    GdtSimpleCone cn = (feat as GdtSimpleCone);
                    GeoCone featCone = cn.GetNomCone(); cn.SetActCone(featCone);
                }
                else if (feat is GdtSimpleCylinder)
                {
                    GdtSimpleCylinder cy = (feat as GdtSimpleCylinder);
                    GeoCylinder featCyl = cy.GetNomCylinder(); cy.SetActCylinder(featCyl);
                }
                else if (feat is GdtSimpleCircle)
                {
                    GdtSimpleCircle ci = (feat as GdtSimpleCircle);
                    GeoCircle featCir = ci.GetNomCircle(); ci.SetActCircle(featCir);
                }
                else if (feat is GdtSimpleClosedSlot)
                {
                    GdtSimpleClosedSlot cs = (feat as GdtSimpleClosedSlot);
                    GeoClosedSlot featCSlot = cs.GetNomClosedSlot(); cs.SetActClosedSlot(featCSlot);
                }
                else if (feat is GdtSimpleEllipse)
                {
                    GdtSimpleEllipse el = (feat as GdtSimpleEllipse);
                    GeoEllipse featElps = el.GetNomEllipse(); el.SetActEllipse(featElps);
                }
                else if (feat is GdtSimplePoint)
                {
                    GdtSimplePoint p = (feat as GdtSimplePoint);
                    // Points carry a direction as well as a location, so both are copied.
                    GeoPoint featPoint = p.GetNomPoint();
                    GeoUnitVector featPlane = p.GetNomVector();
                    p.SetActPoint(featPoint);
                    p.SetActVector(featPlane);
                }
                else if (feat is GdtSimpleSphere)
                {
                    GdtSimpleSphere sp = (feat as GdtSimpleSphere);
                    GeoSphere featSph = sp.GetNomSphere(); sp.SetActSphere(featSph);
                }
                else if (feat is GdtSimpleLine)
                {
                    GdtSimpleLine lin = (feat as GdtSimpleLine);
                    GeoLine featLin = lin.GetNomLine(); lin.SetActLine(featLin);
                }
                else if (feat is GdtSimplePlane)
                {
                    GdtSimplePlane pl = (feat as GdtSimplePlane);
                    GeoPlane featPlane = pl.GetNomPlane();
                    pl.SetActPlane(featPlane);
                    // Planes also get a freshly constructed GeoTransform in Tag, replacing
                    // whatever Tag held before.
                    pl.Tag = new GeoTransform();
                }
                else if (feat is GdtOpenSlot)
                {
                    GdtOpenSlot os = (feat as GdtOpenSlot);
                    GeoOpenSlot featSlot = os.GetNomOpenSlot(); os.SetActOpenSlot(featSlot);
                }
                else if (feat is GdtCompoundWidth)
                {
                    GdtCompoundWidth cw = (feat as GdtCompoundWidth);
                    // A compound width keeps its geometry as a GeoOpenSlot, the same shape type as
                    // the open slot branch above.
                    GeoOpenSlot featSlot = cw.GetNomCompoundWidth(); cw.SetActCompoundWidth(featSlot);
                }
                else if (feat is GdtCompoundWedge)
                {
                    GdtCompoundWedge cw = (feat as GdtCompoundWedge);
                    GeoWedge featWedge = cw.GetNomCompoundWedge(); cw.SetActCompoundWedge(featWedge);
                }
                else if (feat is GdtSimpleNotch)
                {
                    GdtSimpleNotch nc = (feat as GdtSimpleNotch);
                    GeoNotch featNotch = nc.GetNomNotch(); nc.SetActNotch(featNotch);
                }
                else if (feat is GdtEdgePoint)
                {
                    GdtEdgePoint ep = (feat as GdtEdgePoint);
                    GeoPoint featPoint = ep.GetNomPoint(); ep.SetActPoint(featPoint);
                    GeoUnitVector featVector = ep.GetNomVector(); ep.SetActVector(featVector);
                    // Edge points have a second vector, the adjacent surface normal, which is
                    // copied too.
                    featVector = ep.GetNomAdjacentSurfaceVector(); ep.SetActAdjacentSurfaceVector(featVector);
                }
                else if (feat is GdtSurface || feat is GdtCurve)
                {
                    // Surfaces and curves have no single shape; each compensated point's actual
                    // point and normal are set from its nominal ones. A feature that is not
                    // IMeasurePoints is left untouched.
                    IMeasurePoints surf = feat as IMeasurePoints;
                    if (surf != null)
                    {
                        CompPtCollection comppts = surf.GetCompPts();
                        for (int i = 0; i < comppts.Count; i++)
                        {
                            GeoPoint compPoint = comppts[i].GetNomPoint();
                            GeoUnitVector compNormal = comppts[i].GetNomNormal();
                            comppts[i].SetActPoint(compPoint);
                            comppts[i].SetActNormal(compNormal);
                        }
                        // The edited collection is handed back through SetCompPts so the feature
                        // holds the updated points.
                        surf.SetCompPts(comppts);
                    }
                }
            }
        }

        /// <summary>
        /// Returns noms.Transform(acts) for a one-datum frame built on feature. dirVect only steers
        /// the axis re-aiming of lines, cylinders and cones, and axispt only matters for planes.
        /// The feature's actual geometry is changed during the call and restored before the return.
        /// </summary>
        internal static GeoTransform ComputeTransform(GdtFeature feature, GeoUnitVector dirVect, bool evalConstructs, GeoPoint axispt = null)
        {
	        GeoTransform trans = new GeoTransform();
	        // set up a dummy target
	        GdtPosition pos = new GdtPosition();
	        GdtAppliedDatumCollection primaryDatums = new GdtAppliedDatumCollection();
	        GdtAppliedDatumCollection scndryDatums = new GdtAppliedDatumCollection();
	        GdtAppliedDatumCollection tertDatums = new GdtAppliedDatumCollection();
	        GdtDatum datum = new GdtDatum();
	        // The feature becomes the only datum of the temporary position.
	        datum.Feature = feature;
	        // still need to eval temporary nominal geometry
	        if (evalConstructs && !(feature is IMeasurePoints))
		        feature.Evaluate();
	        GeoLine origin_orientedLine = null;
	        GeoCylinder origin_orientedCylinder = null;
	        GeoCone origin_orientedCone = null;
	        // orient the geometry of the line and cylinder to match the
	        //feature or pattern direction, but hold the position fixed
	        if (feature is GdtIntersectLine)
	        {
		        GdtIntersectLine aLine = (GdtIntersectLine)feature;
		        // get the current geometry
		        GeoLine actLine = aLine.GetActLine();

		        GeoUnitVector actDirect = new GeoUnitVector(actLine.I, actLine.J, actLine.K);
		        // get the nominals
		        GeoLine nomLine = aLine.GetNomLine();
		        GeoUnitVector nomDirect = new GeoUnitVector(nomLine.I, nomLine.J, nomLine.K);

		        // tmp_nom_act is normal to the plane spanned by the nominal axis and dirVect.
		        // Example: nominal axis (0,0,1) and dirVect (1,0,0) give (0,1,0).
		        GeoUnitVector tmp_nom_act = nomDirect.Cross(dirVect);
		        if (tmp_nom_act.IsValid)
		        {
			        // planar is the normal of the plane through the actual position that contains
			        // both the actual axis and tmp_nom_act. In the example, actual axis (a,b,c)
			        // gives planar (c,0,-a).
			        GeoUnitVector planar = tmp_nom_act.Cross(actDirect);
			        if (planar.IsValid)
			        {
				        GeoPlane planar_plane = new GeoPlane();
				        planar_plane.XYZIJK(actLine.X, actLine.Y, actLine.Z, planar.I, planar.J, planar.K);

				        GeoLine lin1 = new GeoLine();
				        // axial1 runs from the nominal point across the nominal axis, inside the
				        // nominal/dirVect plane: (0,1,0)×(0,0,1) = (1,0,0).
				        GeoUnitVector axial1 = tmp_nom_act.Cross(nomDirect);
				        // axial2 is the actual axis with its tmp_nom_act component removed:
				        // (c,0,-a)×(0,1,0) = (a,0,c). An actual axis of (0.1,0.2,0.97) therefore
				        // becomes (0.1,0,0.97).
				        GeoUnitVector axial2 = planar.Cross(tmp_nom_act);
				        if (axial1.IsValid && axial2.IsValid)
				        {
					        lin1.XYZIJK(nomLine.X, nomLine.Y, nomLine.Z, axial1.I, axial1.J, axial1.K);

					        GeoPoint int1;
					        // The new anchor is where the line across the nominal axis meets the
					        // actual plane. If any cross product or this intersection fails, the
					        // feature is left as is and origin_orientedLine stays null.
					        if ((int1 = GeoPoint.Intersect(lin1, planar_plane)) != null)
					        {
						        // Keeps the feature's unmodified actual line so it can be restored
						        // once the frames have been read.
						        origin_orientedLine = aLine.GetActLine();
						        // Flips axial2 when needed so the re-aimed axis keeps the sense of
						        // the actual axis.
						        if (axial2.Dot(actDirect) < 0)
							        axial2.IJK(-axial2.I, -axial2.J, -axial2.K);
						        // restore the position, and set the oriented orientation
						        actLine.XYZIJK(int1.X, int1.Y, int1.Z, axial2.I, axial2.J, axial2.K);
						        aLine.SetActLine(actLine);
					        }
				        }
			        }
		        }
	        }
	        else if (feature is GdtCylinder)
	        {
		        GdtCylinder aCyl = (GdtCylinder)feature;
		        // get the current geometry
		        GeoCylinder actCyl = aCyl.GetActCylinder();

		        GeoUnitVector actAxis = new GeoUnitVector(actCyl.I, actCyl.J, actCyl.K);
		        // get the nominals
		        GeoCylinder nomCyl = aCyl.GetNomCylinder();
		        GeoUnitVector nomAxis = new GeoUnitVector(nomCyl.I, nomCyl.J, nomCyl.K);

		        // Same construction as the line branch, applied to the cylinder axis.
		        GeoUnitVector tmp_nom_act = nomAxis.Cross(dirVect);
		        if (tmp_nom_act.IsValid)
		        {
			        GeoUnitVector planar = tmp_nom_act.Cross(actAxis);
			        if (planar.IsValid)
			        {
				        GeoPlane planar_plane = new GeoPlane();
				        planar_plane.XYZIJK(actCyl.X, actCyl.Y, actCyl.Z, planar.I, planar.J, planar.K);

				        GeoLine lin1 = new GeoLine();
				        GeoUnitVector axial1 = tmp_nom_act.Cross(nomAxis);
				        GeoUnitVector axial2 = planar.Cross(tmp_nom_act);
				        if (axial1.IsValid && axial2.IsValid)
				        {
					        lin1.XYZIJK(nomCyl.X, nomCyl.Y, nomCyl.Z, axial1.I, axial1.J, axial1.K);

					        GeoPoint int1;
					        if ((int1 = GeoPoint.Intersect(lin1, planar_plane)) != null)
					        {
						        // Keeps the unmodified actual cylinder so it can be restored
						        // later. Its radius R is reused so only the position and axis
						        // change.
						        origin_orientedCylinder = aCyl.GetActCylinder();
						        if (axial2.Dot(actAxis) < 0)
							        axial2.IJK(-axial2.I, -axial2.J, -axial2.K);
						        // restore the position, and set the oriented orientation
						        actCyl.XYZIJKR(int1.X, int1.Y, int1.Z, axial2.I, axial2.J, axial2.K, origin_orientedCylinder.R);
						        aCyl.SetActCylinder(actCyl);
					        }
				        }
			        }
		        }
	        }
	        else if (feature is GdtCone)
	        {
		        GdtCone aCone = (GdtCone)feature;
		        // get the current geometry
		        GeoCone actCone = aCone.GetActCone();

		        GeoUnitVector actAxis = new GeoUnitVector(actCone.I, actCone.J, actCone.K);
		        // get the nominals
		        GeoCone nomCone = aCone.GetNomCone();
		        GeoUnitVector nomAxis = new GeoUnitVector(nomCone.I, nomCone.J, nomCone.K);

		        // Same construction as the line branch, applied to the cone axis.
		        GeoUnitVector tmp_nom_act = nomAxis.Cross(dirVect);
		        if (tmp_nom_act.IsValid)
		        {
			        GeoUnitVector planar = tmp_nom_act.Cross(actAxis);
			        if (planar.IsValid)
			        {
				        GeoPlane planar_plane = new GeoPlane();
				        planar_plane.XYZIJK(actCone.X, actCone.Y, actCone.Z, planar.I, planar.J, planar.K);

				        GeoLine lin1 = new GeoLine();
				        GeoUnitVector axial1 = tmp_nom_act.Cross(nomAxis);
				        GeoUnitVector axial2 = planar.Cross(tmp_nom_act);
				        if (axial1.IsValid && axial2.IsValid)
				        {
					        lin1.XYZIJK(nomCone.X, nomCone.Y, nomCone.Z, axial1.I, axial1.J, axial1.K);

					        GeoPoint int1;
					        if ((int1 = GeoPoint.Intersect(lin1, planar_plane)) != null)
					        {
						        // Keeps the unmodified actual cone. Its FullAngle is reused so
						        // only the position and axis change.
						        origin_orientedCone = aCone.GetActCone();
						        if (axial2.Dot(actAxis) < 0)
							        axial2.IJK(-axial2.I, -axial2.J, -axial2.K);
						        // restore the position, and set the oriented orientation
						        actCone.XYZIJKA(int1.X, int1.Y, int1.Z, axial2.I, axial2.J, axial2.K, origin_orientedCone.FullAngle);
						        aCone.SetActCone(actCone);
					        }
				        }
			        }
		        }
	        }
	        // The datum is applied with no material modifier. The secondary and tertiary
	        // collections stay empty.
	        primaryDatums.Add(new GdtAppliedDatum(datum, GdtMCM.NONE));

	        pos.SetPrimaryDatums(primaryDatums);
	        pos.SetSecondaryDatums(scndryDatums);
	        pos.SetTertiaryDatums(tertDatums);

	        // Both frames must be read while the datums are still attached and before anything is
	        // released.
	        GeoTransform noms = pos.VerifyNominalDatums();
	        GeoTransform acts = pos.VerifyActualDatums();

	        // get rid of TA DLL memory
	        pos.SetPrimaryDatums(null);
	        // Datums and the datum's feature are detached before the datum and then the position
	        // are released.
	        pos.SetSecondaryDatums(null);
	        pos.SetTertiaryDatums(null);
	        datum.Feature = null;
	        GdtPart.ReleaseGdtObject(datum);
	        GdtPart.ReleaseGdtObject(pos);
	        // move current as close as possible to nominal
	        trans = noms.Transform(acts);

	        // Branches are exclusive, so at most one saved shape is restored. The returned
	        // transform reflects the re-aimed axis, while the feature keeps its real actual
	        // geometry.
	        if (origin_orientedLine != null)
	        {
		        ((GdtSimpleLine)feature as GdtIntersectLine).SetActLine(origin_orientedLine);
	        }
	        else if (origin_orientedCylinder != null)
	        {
		        ((GdtSimpleCylinder)feature as GdtCylinder).SetActCylinder(origin_orientedCylinder);
	        }
	        else if (origin_orientedCone != null)
	        {
		        ((GdtSimpleCone)feature as GdtCone).SetActCone(origin_orientedCone);
	        }
	        // fix the position of a plane near its origin
	        if (axispt != null && feature is GdtSimplePlane)
	        {
		        // Plane case with axispt: the frames are re-anchored near axispt. Example: nominal
		        // plane z=0, actual plane through (0,0,0.1) with normal +Z, axispt (5,5,2).
		        GdtSimplePlane aPlane = (GdtSimplePlane)feature;
		        GeoPlane nomPlane = aPlane.GetNomPlane();
		        GeoPlane actPlane = aPlane.GetActPlane();
		        // nomPnt is axispt projected onto the nominal plane: (5,5,0) in the example.
		        GeoPoint nomPnt = GeoPoint.Project(axispt, nomPlane);
		        // get vector between points
		        GeoVector vecti = new GeoVector(nomPnt, axispt);
		        // dd is the distance from axispt to the nominal plane, here 2. When axispt lies on
		        // the nominal plane, dd is 0 and the datum-frame transform is returned unchanged.
		        double dd = vecti.Length();
		        if (dd > 0)
		        {
			        // dd turns negative when axispt lies on the side opposite the actual plane's
			        // normal, so the offset plane below moves the matching way.
			        if (vecti.Dot(new GeoVector(actPlane.I, actPlane.J, actPlane.K)) < 0)
				        dd = -dd;

			        // create a plane that's parallel to the current position
			        GeoPlane dummy = new GeoPlane();
			        // The dummy plane is the actual plane moved dd along its own normal: through
			        // (0,0,2.1) in the example.
			        dummy.XYZIJK(actPlane.X + actPlane.I * dd, actPlane.Y + actPlane.J * dd, actPlane.Z + actPlane.K * dd, actPlane.I, actPlane.J, actPlane.K);
			        // make a ray from point to parallel plane
			        GeoLine lint = new GeoLine();
			        // The ray from axispt along vecti meets the dummy at (5,5,2.1). Projecting
			        // that onto the actual plane gives nomPnt2 = (5,5,0.1).
			        lint.XYZIJK(axispt.X, axispt.Y, axispt.Z, vecti.I, vecti.J, vecti.K);
			        // shoot the ray at the dummy
			        GeoPoint inter = GeoPoint.Intersect(lint, dummy);
			        // use the intersection for the new anchor point
			        GeoPoint nomPnt2 = GeoPoint.Project(inter, actPlane);
			        // get the vectors of x and y nominals

			        GeoVector xvect = new GeoVector(1, 0, 0);
			        // The unit X and Y axes are passed through each frame, so the two calls below
			        // give nomPnt and nomPnt2 with each frame's own axes. The transform is then
			        // recomputed from those frames.
			        GeoVector yvect = new GeoVector(0, 1, 0);
			        //nomPnt, xvect, yvect project to nominals
			        noms.Transform(nomPnt, xvect.Transform(noms), yvect.Transform(noms));
			        // nomPnt2, xvect, yvect project to actuals
			        acts.Transform(nomPnt2, xvect.Transform(acts), yvect.Transform(acts));
			        trans = noms.Transform(acts);
		        }
	        }
	        return trans;
        }
        #endregion
        /// <summary>
        /// Builds the frame from the tolerance's primary, secondary and tertiary datums. It returns
        /// a default GeoTransform, with datumShift unchanged, when either frame is null. It also
        /// appends the size and profile annotations of MAX/MIN datum features to
        /// additionalControls.
        /// </summary>
        internal static GeoTransform ComputeTransform(GdtWithDatums tolerance, GeoUnitVector direction, GeoUnitVector axisVec, GeoUnitVector planeVec, ref double datumShift, GdtAnnotationCollection additionalControls, bool doOrientation)
        {
	        GeoTransform trans = new GeoTransform();

	        // set up a dummy target
	        GdtPosition pos = new GdtPosition();
	        pos.SetPrimaryDatums(tolerance.GetPrimaryDatums());
	        pos.SetSecondaryDatums(tolerance.GetSecondaryDatums());
	        pos.SetTertiaryDatums(tolerance.GetTertiaryDatums());
	        //get the local nominals

	        GdtAppliedDatumCollection primaryDatums = pos.GetPrimaryDatums();
	        GdtAppliedDatumCollection scndryDatums = pos.GetSecondaryDatums();
	        GdtAppliedDatumCollection tertDatums = pos.GetTertiaryDatums();

	        // The nominal frame is read before any high points are set.
	        GeoTransform noms = pos.VerifyNominalDatums();

	        // need to evaluate/remember any applicable high point feature pts---
	        ArrayList primaryFeatPtFlags = new ArrayList();
	        ArrayList scndryFeatPtFlags = new ArrayList();
	        ArrayList tertFeatPtFlags = new ArrayList();

	        // The class check runs only when doOrientation or SW2010Enhancements is true.
	        if (doOrientation || SW2010Enhancements) // any callout orientation may need it
	        {
		        int cls = 0;
		        bool envlp = false;
		        pos.GetDatumClassInfo(ref cls, ref envlp);
		        // Only datum class values 30–39 or 300–399 set high points. For example, 35 or 310
		        // do, while 40 or 299 do not.
		        if ((cls >= 30 && cls <= 39) || (cls >= 300 && cls <= 399))
		        {
			        for (int i = 0; i < primaryDatums.Count; i++)
				        primaryFeatPtFlags.Add(TaComputation.SetHighPoints(((GdtAnnotation)primaryDatums[i].Datum).Feature, null, null));
			        for (int j = 0; j < scndryDatums.Count; j++)
				        scndryFeatPtFlags.Add(TaComputation.SetHighPoints(((GdtAnnotation)scndryDatums[j].Datum).Feature, null, null));
			        for (int k = 0; k < tertDatums.Count; k++)
				        tertFeatPtFlags.Add(TaComputation.SetHighPoints(((GdtAnnotation)tertDatums[k].Datum).Feature, null, null));
		        }
	        }
	        // now we can transform-maximize
	        bool limitedDOFSpec = false;
	        DatumZoneCollection datumZones = new DatumZoneCollection();
	        // datumZones starts empty and is passed to the limited-DOF evaluation. limitedDOFSpec
	        // receives a flag that this method does not read further.
	        GeoTransform acts = pos.VerifyActualDatumsLimitedDOF(ref limitedDOFSpec, datumZones);

	        if (noms != null && acts != null)
	        {
		        // Xf is the allowed shift of the actual frame. A null result means no shift, and
		        // the annotation collection is skipped.
		        GeoVector Xf = pos.DOFLimits(direction, axisVec, planeVec, acts);
		        if (Xf == null)
			        Xf = new GeoVector(0, 0, 0);
		        else
		        {
			        // go plow each datum for Max/min callouts
			        foreach (GdtAppliedDatum ap in tolerance.GetPrimaryDatums())
			        {
				        // Only MAX or MIN datums contribute. Each diameter, radius, width, length
				        // or surface-profile annotation on their feature is appended without any
				        // duplicate check.
				        if (ap.Modifier == GdtMCM.MAX || ap.Modifier == GdtMCM.MIN)
				        {
					        if (ap.Datum != null && ((GdtAnnotation)ap.Datum).Feature != null)
					        {
						        GdtObjectCollection feaBOS2 = ((GdtAnnotation)ap.Datum).Feature.GetAppliedAnnotations();
						        for (int kl2 = 0; kl2 < feaBOS2.Count; kl2++)
						        {
							        if (feaBOS2[kl2] is GdtDiameter || feaBOS2[kl2] is GdtRadius ||
								        feaBOS2[kl2] is GdtWidth || feaBOS2[kl2] is GdtLength ||
								        feaBOS2[kl2] is GdtSurfaceProfile)
				                        additionalControls.Add(feaBOS2[kl2] as GdtAnnotation);
						        }
					        }
				        }
			        }
			        // Same collection for the secondary datums.
			        foreach (GdtAppliedDatum ap in tolerance.GetSecondaryDatums())
			        {
				        if (ap.Modifier == GdtMCM.MAX || ap.Modifier == GdtMCM.MIN)
				        {
					        if (ap.Datum != null && ((GdtAnnotation)ap.Datum).Feature != null)
					        {
						        GdtObjectCollection feaBOS2 = ((GdtAnnotation)ap.Datum).Feature.GetAppliedAnnotations();
						        for (int kl2 = 0; kl2 < feaBOS2.Count; kl2++)
						        {
							        if (feaBOS2[kl2] is GdtDiameter || feaBOS2[kl2] is GdtRadius ||
								        feaBOS2[kl2] is GdtWidth || feaBOS2[kl2] is GdtLength ||
								        feaBOS2[kl2] is GdtSurfaceProfile)
				                        additionalControls.Add(feaBOS2[kl2] as GdtAnnotation);
						        }
					        }
				        }
			        }
			        // Same collection for the tertiary datums.
			        foreach (GdtAppliedDatum ap in tolerance.GetTertiaryDatums())
			        {
				        if (ap.Modifier == GdtMCM.MAX || ap.Modifier == GdtMCM.MIN)
				        {
					        if (ap.Datum != null && ((GdtAnnotation)ap.Datum).Feature != null)
					        {
						        GdtObjectCollection feaBOS2 = ((GdtAnnotation)ap.Datum).Feature.GetAppliedAnnotations();
						        for (int kl2 = 0; kl2 < feaBOS2.Count; kl2++)
						        {
							        if (feaBOS2[kl2] is GdtDiameter || feaBOS2[kl2] is GdtRadius ||
								        feaBOS2[kl2] is GdtWidth || feaBOS2[kl2] is GdtLength ||
								        feaBOS2[kl2] is GdtSurfaceProfile)
				                        additionalControls.Add(feaBOS2[kl2] as GdtAnnotation);
						        }
					        }
				        }
			        }
		        }
		        // datum shift	   negative tells SolidWorks to adjust frame
		        GeoVector dir = new GeoVector(direction.I, direction.J, direction.K);
		        // datumShift is only the component of Xf along direction. Example: direction
		        // (1,0,0) and Xf (0.02,0.01,0) give 0.02.
		        datumShift = dir.Dot(Xf);
		        // The actual frame origin is moved by the full Xf vector, not just its component
		        // along direction.
		        GeoVector shift = new GeoVector(Xf.I, Xf.J, Xf.K);
		        //acting against my frame (pushing datum zone outside the nominal ideal)
		        acts.XYZ(acts.X + shift.I, acts.Y + shift.J, acts.Z + shift.K);
		        trans = noms.Transform(acts);
	        }

	        // Features whose high points were set get an empty point collection again. A false
	        // flag leaves the feature untouched.
	        for (int i = 0; i < primaryFeatPtFlags.Count; i++)
	        {
		        if ((bool)primaryFeatPtFlags[i])
		        {
			        IMeasurePoints mp = ((GdtAnnotation)primaryDatums[i].Datum).Feature as IMeasurePoints;
			        if (mp != null)
				        mp.SetCompPts(new CompPtCollection());
		        }
	        }
	        // Same reset for secondary datum features.
	        for (int j = 0; j < scndryFeatPtFlags.Count; j++)
	        {
		        if ((bool)scndryFeatPtFlags[j])
		        {
			        IMeasurePoints mp = ((GdtAnnotation)scndryDatums[j].Datum).Feature as IMeasurePoints;
			        if (mp != null)
				        mp.SetCompPts(new CompPtCollection());
		        }
	        }
	        // Same reset for tertiary datum features.
	        for (int k = 0; k < tertFeatPtFlags.Count; k++)
	        {
		        if ((bool)tertFeatPtFlags[k])
		        {
			        IMeasurePoints mp = ((GdtAnnotation)tertDatums[k].Datum).Feature as IMeasurePoints;
			        if (mp != null)
				        mp.SetCompPts(new CompPtCollection());
		        }
	        }

	        // The tolerance's collections are detached from the temporary position before it is
	        // released, so only the position itself is released here.
	        pos.SetPrimaryDatums(null);
	        pos.SetSecondaryDatums(null);
	        pos.SetTertiaryDatums(null);
	        GdtPart.ReleaseGdtObject(pos);
	        return trans;
        }
    }
}
