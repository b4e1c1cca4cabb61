/*
 * Finds how far a vertex point feature or a simple conic feature moves for a Minimum or Maximum
 * run, moves its actual geometry, and records what contributed. Each mover tries the feature's X,
 * Y and Z control annotations through PointShift or AxisShift and keeps one candidate's distance,
 * shift frame, shift vector and rollup. The actual geometry is then moved by that frame, followed
 * by the shift vector. The chosen annotations and datums go to AddContributing, and the final
 * distance goes to AddFromPatterns. The cone mover can also score a reversed-direction pass and a
 * ring of tilted orientations with ComputeInprocessDistance, keeping the larger score for Maximum
 * or the smaller for Minimum.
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
        /// Move a simple (vertex) point FP in the direction indicated.
        /// </summary>
        /// <param name="type">Minimum or Maximum.</param>
        /// <param name="part">The part containing the FP.</param>
        /// <param name="theVFeat">The FP and controls to be moved..</param>
        /// <param name="direction">The process direction.</param>
        /// <param name="movedist">The total distance to move.</param>
        /// <param name="nominalShift">The tolerance distance.</param>
        /// <param name="feature">Summary storage.</param>
        private void MoveSimplePoint(TaComputeType type, TaPart part, GdtVerifiedFeature theVFeat,
                                       GeoUnitVector direction, ref double movedist,
                                       ref double nominalShift, TaAssemblyFeature feature)
        {
            // Extra distance from the kept candidate's rollup. It is added to movedist only after
            // the point has moved, so the geometry shift and the reported distance differ by this
            // amount.
            double rollupDistance = 0;

            // The cast assumes the verified feature holds a GdtSimplePoint; the point's actual
            // position is read and replaced at the end.
            GdtSimplePoint thePoint = theVFeat.Feature as GdtSimplePoint;
            bool checkContainmentX = false;
            bool checkContainmentY = false;
            GeoPoint nomPoint = thePoint.GetNomPoint();

            // The best* locals hold the candidate kept so far. If no branch below records a
            // candidate, they keep the freshly constructed transform and vector and null
            // annotations, and the point is still moved by those values.
            GeoTransform bestTranform = new GeoTransform();
            GeoVector bestShiftVector = new GeoVector();
            // Set when the kept candidate used one annotation for every axis involved. While it is
            // set, the next candidate examined replaces it whatever its distance.
            bool best = false;
            GdtAnnotation bestdatX = null;
            GdtAnnotation bestdatY = null;
            GdtAnnotation bestdatZ = null;

            // Stays null if no candidate is recorded; the contributing loop below checks for that.
            GdtAnnotationCollection bestdatums = null;

            // Branches run from the richest combination down: all three axes, then each pair, then
            // each single axis. Only the first branch whose lists are all non-empty runs.
            if (theVFeat.XControls.Count > 0 && theVFeat.YControls.Count > 0 && theVFeat.ZControls.Count > 0)
            {
                // Each loop also requires its axis's Controlled flag; when a flag is false that
                // loop does not run and no triple is tried. Every X, Y, Z triple is passed to
                // PointShift, which fills the this* locals for that combination.
                for (int i = 0; theVFeat.XControlled && i < theVFeat.XControls.Count; ++i) {
                    for (int j = 0; theVFeat.YControlled && j < theVFeat.YControls.Count; ++j) {
                        // Reset for each Y control, so a kept triple that used one annotation for
                        // all axes forces replacement only for later Z controls under the same X
                        // and Y pair.
                        best = false;
                        for (int k = 0; theVFeat.ZControlled && k < theVFeat.ZControls.Count; ++k) {
                            double thisdist = 0;
                            double thisnom = 0;
                            double thisrollup = 0;

                            GeoTransform thisShiftFrame = new GeoTransform();
                            GeoVector thisShiftVector = new GeoVector();
                            bool thisIndependent = true;
                            double thisStateChange = 0;

                            GdtAnnotationCollection thisdatums = new GdtAnnotationCollection();

                            // Move the point along it's direction and call Move FP to calculate the
                            // distance that is needed.
                            PointShift(type, theVFeat, theVFeat.XControls[i], theVFeat.YControls[j], theVFeat.ZControls[k], 0,
                                       checkContainmentX, checkContainmentY, direction, ref thisdist, ref thisnom,
                                       ref thisShiftFrame, thisShiftVector, ref thisrollup, feature, ref thisIndependent,
                                       ref thisStateChange, thisdatums);

                            // Keep the lowest value if there is one (maximum process) or largest (minimum process).
                            if ((thisdist < movedist || movedist == 0) || best)
                                if (!best && movedist != 0 && (theVFeat.XControls[i].Equals(theVFeat.YControls[j]) &&
                                                               theVFeat.XControls[i].Equals(theVFeat.ZControls[k])))
                                    continue;
                                else {
                                    // Reached when the triple's distance is below movedist, when
                                    // movedist is still zero, or when the kept triple was marked
                                    // best. A triple using one annotation for all three axes is
                                    // skipped if a distance is already held and best is not set.
                                    // Example: movedist starts at 0, triple A gives 0.30 and is
                                    // kept, B gives 0.20 and replaces it, C gives 0.25 and is
                                    // ignored.
                                    best = theVFeat.XControls[i].Equals(theVFeat.YControls[j]) &&
                                           theVFeat.XControls[i].Equals(theVFeat.ZControls[k]);

                                    // movedist and nominalShift are caller refs, so kept values go
                                    // straight back out; a nonzero incoming movedist is the bar
                                    // the first triple must beat.
                                    movedist = thisdist;
                                    nominalShift = thisnom;

                                    bestTranform = thisShiftFrame;
                                    bestShiftVector = thisShiftVector;
                                    rollupDistance = thisrollup;

                                    bestdatX = theVFeat.XControls[i];
                                    bestdatY = theVFeat.YControls[j];
                                    bestdatZ = theVFeat.ZControls[k];

                                    // Datums gathered by PointShift for this triple; they are
                                    // added as contributing once the search ends.
                                    bestdatums = thisdatums;
                                }
                        }
                    }
                }
            }
            else if (theVFeat.XControls.Count > 0 && theVFeat.YControls.Count > 0)
            {
                // Same pair search without Z, with null passed as the third control. best is reset
                // for each X control, so it forces replacement only among the remaining Y controls
                // of that X.
                for (int i = 0; theVFeat.XControlled && i < theVFeat.XControls.Count; ++i) {
                    best = false;
                    for (int j = 0; theVFeat.YControlled && j < theVFeat.YControls.Count; ++j) {
                        double thisdist = 0;
                        double thisnom = 0;
                        double thisrollup = 0;

                        GeoTransform thisShiftFrame = new GeoTransform();
                        GeoVector thisShiftVector = new GeoVector();
                        bool thisIndependent = true;
                        double thisStateChange = 0;

                        GdtAnnotationCollection thisdatums = new GdtAnnotationCollection();

                        // Move the point along it's direction and call Move FP to calculate the
                        // distance that is needed.
                        PointShift(type, theVFeat, theVFeat.XControls[i], theVFeat.YControls[j], null, 0,
                                   checkContainmentX, checkContainmentY, direction, ref thisdist, ref thisnom,
                                   ref thisShiftFrame, thisShiftVector, ref thisrollup, feature, ref thisIndependent,
                                   ref thisStateChange, thisdatums);

                        // Keep the lowest value if there is one (maximum process) or largest (minimum process).
                        if ((thisdist < movedist || movedist == 0) || best)
                            if (!best && movedist != 0 && (theVFeat.XControls[i].Equals(theVFeat.YControls[j])))
                                continue;
                            else {
                                // A pair that shares one annotation for X and Y marks the kept
                                // result as best; such a pair arriving after another pair has set
                                // a distance, with best clear, is skipped instead.
                                best = theVFeat.XControls[i].Equals(theVFeat.YControls[j]);

                                movedist = thisdist;
                                nominalShift = thisnom;
                                bestTranform = thisShiftFrame;
                                bestShiftVector = thisShiftVector;
                                rollupDistance = thisrollup;
                                bestdatX = theVFeat.XControls[i];
                                bestdatY = theVFeat.YControls[j];
                                bestdatZ = null;

                                bestdatums = thisdatums;
                            }
                    }
                }
            }
            else if (theVFeat.XControls.Count > 0 && theVFeat.ZControls.Count > 0)
            {
                // X with Z pair: the Z control goes in PointShift's second control slot and into
                // bestdatY, so the best* slots record pair order rather than axis.
                for (int i = 0; theVFeat.XControlled && i < theVFeat.XControls.Count; ++i) {
                    best = false;
                    for (int j = 0; theVFeat.ZControlled && j < theVFeat.ZControls.Count; ++j) {
                        double thisdist = 0;
                        double thisnom = 0;
                        double thisrollup = 0;

                        GeoTransform thisShiftFrame = new GeoTransform();
                        GeoVector thisShiftVector = new GeoVector();
                        bool thisIndependent = true;
                        double thisStateChange = 0.0;

                        GdtAnnotationCollection thisdatums = new GdtAnnotationCollection();

                        // Move the point along it's direction and call Move FP to calculate the
                        // distance that is needed.
                        PointShift(type, theVFeat, theVFeat.XControls[i], theVFeat.ZControls[j], null, 0,
                                   checkContainmentX, checkContainmentY, direction, ref thisdist, ref thisnom,
                                   ref thisShiftFrame, thisShiftVector, ref thisrollup, feature, ref thisIndependent,
                                   ref thisStateChange, thisdatums);

                        // Keep the lowest value if there is one (maximum process) or largest (minimum process).
                        if ((thisdist < movedist || movedist == 0) || best)
                            if (!best && movedist != 0 && (theVFeat.XControls[i].Equals(theVFeat.ZControls[j])))
                                continue;
                            else {
                                best = theVFeat.XControls[i].Equals(theVFeat.ZControls[j]);

                                movedist = thisdist;
                                nominalShift = thisnom;
                                bestTranform = thisShiftFrame;
                                bestShiftVector = thisShiftVector;
                                rollupDistance = thisrollup;
                                bestdatX = theVFeat.XControls[i];
                                bestdatY = theVFeat.ZControls[j];
                                bestdatZ = null;

                                bestdatums = thisdatums;
                            }
                    }
                }
            }
            else if (theVFeat.YControls.Count > 0 && theVFeat.ZControls.Count > 0)
            {
                // Y with Z pair, reached only when no X controls exist: Y goes to the first slot
                // and bestdatX, Z to the second slot and bestdatY.
                for (int i = 0; theVFeat.YControlled && i < theVFeat.YControls.Count; ++i) {
                    best = false;
                    for (int j = 0; theVFeat.ZControlled && j < theVFeat.ZControls.Count; ++j) {
                        double thisdist = 0;
                        double thisnom = 0;
                        double thisrollup = 0;

                        GeoTransform thisShiftFrame = new GeoTransform();
                        GeoVector thisShiftVector = new GeoVector();
                        bool thisIndependent = true;
                        double thisStateChange = 0.0;

                        GdtAnnotationCollection thisdatums = new GdtAnnotationCollection();
                        //Move the point along it's direction and call Move FP to calculate the
                        //distance that is needed.
                        PointShift(type, theVFeat, theVFeat.YControls[i], theVFeat.ZControls[j], null, 0,
                                   checkContainmentX, checkContainmentY, direction, ref thisdist, ref thisnom,
                                   ref thisShiftFrame, thisShiftVector, ref thisrollup, feature, ref thisIndependent,
                                   ref thisStateChange, thisdatums);

                        // Keep the lowest value if there is one (maximum process) or largest (minimum process).
                        if ((thisdist < movedist || movedist == 0) || best)
                            if (!best && movedist != 0 && (theVFeat.YControls[i].Equals(theVFeat.ZControls[j])))
                                continue;
                            else {
                                best = theVFeat.YControls[i].Equals(theVFeat.ZControls[j]);

                                movedist = thisdist;
                                nominalShift = thisnom;
                                bestTranform = thisShiftFrame;
                                bestShiftVector = thisShiftVector;
                                rollupDistance = thisrollup;
                                bestdatX = theVFeat.YControls[i];
                                bestdatY = theVFeat.ZControls[j];
                                bestdatZ = null;

                                bestdatums = thisdatums;
                            }
                    }
                }
            }
            else if (theVFeat.XControls.Count > 0)
            {
                // Single-axis search: no Controlled flag is checked here, and once one control is
                // taken best stays true, so every later control replaces it. With movedist
                // starting at 0 the last control in the list is kept; for example, controls giving
                // 0.2 then 0.5 leave 0.5.
                best = false;
                for (int i = 0; i < theVFeat.XControls.Count; ++i) {
                    double thisdist = 0;
                    double thisnom = 0;
                    GeoTransform thisShiftFrame = new GeoTransform();
                    GeoVector thisShiftVector = new GeoVector();
                    double thisrollup = 0;

                    bool thisIndependent = true;
                    double thisStateChange = 0.0;

                    GdtAnnotationCollection thisdatums = new GdtAnnotationCollection();
                    PointShift(type, theVFeat, theVFeat.XControls[i], null, null, 0,
                               checkContainmentX, checkContainmentY, direction,
                               ref thisdist, ref thisnom, ref thisShiftFrame, thisShiftVector,
                               ref thisrollup, feature, ref thisIndependent, ref thisStateChange, thisdatums);

                    if ((thisdist < movedist || movedist == 0) || best) {
                        best = true;
                        movedist = thisdist;
                        nominalShift = thisnom;
                        bestTranform = thisShiftFrame;
                        bestShiftVector = thisShiftVector;
                        rollupDistance = thisrollup;

                        bestdatX = theVFeat.XControls[i];
                        bestdatY = null;
                        bestdatZ = null;

                        bestdatums = thisdatums;
                    }
                }
            }
            else if (theVFeat.YControls.Count > 0)
            {
                // Same rule for a lone Y list, with the Y control stored in bestdatX.
                best = false;
                for (int i = 0; i < theVFeat.YControls.Count; ++i) {
                    double thisdist = 0;
                    double thisnom = 0;
                    GeoTransform thisShiftFrame = new GeoTransform();
                    GeoVector thisShiftVector = new GeoVector();
                    double thisrollup = 0;

                    bool thisIndependent = true;
                    double thisStateChange = 0.0;

                    GdtAnnotationCollection thisdatums = new GdtAnnotationCollection();
                    PointShift(type, theVFeat, theVFeat.YControls[i], null, null, 0,
                               checkContainmentX, checkContainmentY, direction,
                               ref thisdist, ref thisnom, ref thisShiftFrame, thisShiftVector,
                               ref thisrollup, feature, ref thisIndependent, ref thisStateChange, thisdatums);

                    if ((thisdist < movedist || movedist == 0) || best) {
                        best = true;
                        movedist = thisdist;
                        nominalShift = thisnom;
                        bestTranform = thisShiftFrame;
                        bestShiftVector = thisShiftVector;
                        rollupDistance = thisrollup;

                        bestdatX = theVFeat.YControls[i];
                        bestdatY = null;
                        bestdatZ = null;

                        bestdatums = thisdatums;
                    }
                }
            }
            else if (theVFeat.ZControls.Count > 0)
            {
                // Same rule for a lone Z list, with the Z control stored in bestdatX.
                best = false;
                for (int i = 0; i < theVFeat.ZControls.Count; ++i)
                {
                    double thisdist = 0;
                    double thisnom = 0;
                    GeoTransform thisShiftFrame = new GeoTransform();
                    GeoVector thisShiftVector = new GeoVector();
                    double thisrollup = 0;

                    bool thisIndependent = true;
                    double thisStateChange = 0.0;

                    GdtAnnotationCollection thisdatums = new GdtAnnotationCollection();
                    PointShift(type, theVFeat, theVFeat.ZControls[i], null, null, 0,
                                checkContainmentX, checkContainmentY, direction,
                                ref thisdist, ref thisnom, ref thisShiftFrame, thisShiftVector,
                                ref thisrollup, feature, ref thisIndependent, ref thisStateChange, thisdatums);

                    if ((thisdist < movedist || movedist == 0) || best)
                    {
                        best = true;
                        movedist = thisdist;
                        nominalShift = thisnom;
                        bestTranform = thisShiftFrame;
                        bestShiftVector = thisShiftVector;
                        rollupDistance = thisrollup;

                        bestdatX = theVFeat.ZControls[i];
                        bestdatY = null;
                        bestdatZ = null;

                        bestdatums = thisdatums;
                    }
                }
            }

            // Rollup....
            AddContributing(bestdatX, feature);
            // All three slots are passed whether or not a candidate filled them, so unused slots
            // reach AddContributing as null.
            AddContributing(bestdatY, feature);
            AddContributing(bestdatZ, feature);

            // The null check covers the case where no branch recorded a candidate.
            for (int i = 0; bestdatums != null && i < bestdatums.Count; ++i)
                AddContributing(bestdatums[i], feature);

            // The shift frame is applied to the actual point first and the shift vector is added
            // afterwards. Swapping the order would put the translation through the transform as
            // well.
            GeoPoint modActPoint = thePoint.GetActPoint().Transform(bestTranform);
            modActPoint.XYZ(modActPoint.X + bestShiftVector.I, modActPoint.Y + bestShiftVector.J,
                            modActPoint.Z + bestShiftVector.K);
            // The actual position is overwritten, so a later call starts from this moved position.
            thePoint.SetActPoint(modActPoint);

            // Rollup is added after the point was moved, so it only changes the distance reported
            // to AddFromPatterns.
            movedist += rollupDistance;
            AddFromPatterns(bestdatX, bestdatY, bestdatZ, movedist, nominalShift, bestTranform, bestShiftVector);
            feature.Movement = bestShiftVector;
            // A point records a movement but is never marked as able to change size.
            feature.CanChangeSize = false;
        } //End Move SimplePoint FP


        /// <summary>
        /// Move a simple conic (simple cone, sphere) FP in the direction indicated.
        /// </summary>
        /// <param name="type">Minimum or Maximum.</param>
        /// <param name="part">The part containing the FP.</param>
        /// <param name="theVFeat">The FP and controls to be moved..</param>
        /// <param name="direction">The process direction.</param>
        /// <param name="movedist">The total distance to move.</param>
        /// <param name="nominalShift">The tolerance distance.</param>
        /// <param name="feature">Summary storage.</param>
        private void MoveSimpleCone(TaComputeType type, TaPart part, GdtVerifiedFeature theVFeat,
                                     GeoUnitVector direction, ref double movedist,
                                     ref double nominalShift, TaAssemblyFeature feature)
        {
            // Rollup of the kept candidate. It is cleared later when the cone axis is nearly
            // parallel to the direction during an orientation search.
            double rollupDistance = 0;

            // The cast assumes a GdtSimpleCone; only a GdtCone supplies IsInner, and any other
            // conic keeps isInner false.
            GdtSimpleCone theCone = theVFeat.Feature as GdtSimpleCone;
            bool checkContainmentX = false;

            bool isInner = false;
            if (theCone is GdtCone)
                isInner = (theCone as GdtCone).IsInner;

            // Nominal axis as a unit vector. It is handed to AxisShift and later used to scale
            // movedist by the axis's angle to the direction.
            GeoCone nomCone = theCone.GetNomCone();
            GeoUnitVector nominalVector = new GeoUnitVector(nomCone.I, nomCone.J, nomCone.K);            

            GeoTransform bestTranform = new GeoTransform();
            GeoVector bestShiftVector = new GeoVector();

            GdtAnnotation bestdatX = null;
            GdtAnnotation bestdatY = null;

            // best plays the same role as in MoveSimplePoint; independent holds the kept
            // candidate's flag and later limits CanChangeSize.
            bool best = false;
            bool independent = true;

            // Starts empty and is refilled element by element from the winning pass.
            GdtAnnotationCollection bestdatums = new GdtAnnotationCollection();
            
            // With SW2010Enhancements, a forward pass and a reversed pass run (pass 1 negates the
            // direction) and the better one is kept. Otherwise only the forward pass runs and
            // altDist stays 0.
            bool calcFwdAndReverse = SW2010Enhancements;
            int normalLoopCount = calcFwdAndReverse ? 2 : 1;

            double reverseDist = 0.0;
            // For Maximum the pass with the larger in-process distance wins, for Minimum the
            // smaller; the same rule scores orientations below.
            bool thisTakeReverse = type == TaComputeType.Maximum;
            for (int loop = 0; loop < normalLoopCount; loop++) {

                // Each pass starts from a fresh clone of direction; only the second pass negates
                // that clone.
                GeoUnitVector thisDirection = direction.Clone() as GeoUnitVector;

                // All this* values start at zero each pass, so the first candidate of a pass is
                // always taken.
                GdtAnnotationCollection thisDatums = new GdtAnnotationCollection();
                double thisDist = 0;
                double thisnom = 0;
                double thisrollup = 0;

                GeoTransform thisShiftFrame = new GeoTransform();
                GeoVector thisShiftVector = new GeoVector();

                double thisStateChange = 0;
                bool thisIndependent = true;

                GdtAnnotation thisdatX = null;
                GdtAnnotation thisdatY = null;

                if (loop == 1) {
                    //This now really makes a difference.
                    thisDirection.IJK(-thisDirection.I, -thisDirection.J, -thisDirection.K);
                }

                // Pair search across X and Y controls with AxisShift, guarded by the Controlled
                // flags as in the point mover; Z controls are not consulted for a cone.
                if (theVFeat.XControls.Count > 0 && theVFeat.YControls.Count > 0) {
                    for (int i = 0; theVFeat.XControlled && i < theVFeat.XControls.Count; ++i) {
                        best = false;
                        for (int j = 0; theVFeat.YControlled && j < theVFeat.YControls.Count; ++j) {
                            // pointer variables for calling AxisShift function
                            double curShift = 0;
                            double curNomShift = 0;
                            double curRollupValue = 0;
                            GeoTransform curShiftTransform = new GeoTransform();
                            GeoVector curShiftVector = new GeoVector();
                            bool curIsIndependent = true;
                            double curStateChange = 0;
                            GdtAnnotationCollection curDatums = new GdtAnnotationCollection();
                            // AxisShift returns the candidate's distance in curNomShift and its
                            // tolerance shift in curShift. The comparison below uses curNomShift,
                            // and curShift becomes thisnom and later nominalShift.
                            AxisShift(type, theVFeat, theVFeat.XControls[i], theVFeat.YControls[j],
                                      nominalVector, nomCone.FullAngle, checkContainmentX,
                                      isInner, thisDirection, ref curNomShift, ref curShift,
                                      ref curShiftTransform, curShiftVector, ref curRollupValue, 
                                      feature, ref curIsIndependent, ref curStateChange,
                                      curDatums);

                            if ((curNomShift < thisDist || thisDist == 0) || best)
                                if (!best && (movedist != 0 || thisDist != 0) && loop != 1 &&
                                    theVFeat.XControls[i].Equals(theVFeat.YControls[j]))
                                    continue;
                                else {
                                    // Skipping a shared X and Y annotation happens only on the
                                    // forward pass and only once a distance is held, in this pass
                                    // or in movedist. On the reverse pass such a pair is always
                                    // eligible.
                                    best = theVFeat.XControls[i].Equals(theVFeat.YControls[j]);

                                    thisDist = curNomShift;
                                    thisnom = curShift;
                                    thisShiftFrame = curShiftTransform;
                                    thisShiftVector = curShiftVector;
                                    thisrollup = curRollupValue;
                                    thisIndependent = curIsIndependent;
                                    thisStateChange = curStateChange;

                                    thisdatX = theVFeat.XControls[i];
                                    thisdatY = theVFeat.YControls[j];

                                    thisDatums = curDatums;
                                }
                        }
                    }
                }
                else if (theVFeat.XControls.Count > 0) {
                    // With only X controls, each control is passed to AxisShift as both first and
                    // second control. As in the point mover, every control after the first one
                    // taken replaces it.
                    for (int j = 0; j < theVFeat.XControls.Count; ++j) {
                        // pointer variables for AxisShift() function
                        double curShift = 0;
                        double curNomShift = 0;
                        GeoTransform curShiftFrame = new GeoTransform();
                        GeoVector curShiftVector = new GeoVector();
                        double curRollupValue = 0;
                        bool curIndependent = true;
                        double curStateChange = 0;
                        GdtAnnotationCollection curDatums = new GdtAnnotationCollection();
                        AxisShift(type, theVFeat, theVFeat.XControls[j], theVFeat.XControls[j],
                                    nominalVector, nomCone.FullAngle, checkContainmentX,
                                    isInner, thisDirection,
                                    ref curNomShift, ref curShift, ref curShiftFrame, curShiftVector,
                                    ref curRollupValue, feature, ref curIndependent, ref curStateChange,
                                    curDatums);

                        if ((curNomShift < thisDist || thisDist == 0) || best) {
                            best = true;
                            thisDist = curNomShift;
                            thisnom = curShift;
                            thisShiftFrame = curShiftFrame;
                            thisShiftVector = curShiftVector;
                            thisrollup = curRollupValue;
                            thisIndependent = curIndependent;
                            thisStateChange = curStateChange;

                            thisdatX = theVFeat.XControls[j];
                            thisdatY = null;

                            thisDatums = curDatums;
                        }
                    }
                }

                else if (theVFeat.YControls.Count > 0) {
                    // A lone Y list is handled like the lone X list, with the Y control stored in
                    // thisdatX.
                    for (int j = 0; j < theVFeat.YControls.Count; ++j) {
                        //pointer variables for AxisShift() function
                        double curShift = 0;
                        double curNomShift = 0;
                        GeoTransform curShiftFrame = new GeoTransform();
                        GeoVector curShiftVector = new GeoVector();
                        double curRollupValue = 0;
                        bool curIndependent = true;
                        double curStateChange = 0;
                        GdtAnnotationCollection curDatums = new GdtAnnotationCollection();
                        AxisShift(type, theVFeat, theVFeat.YControls[j], theVFeat.YControls[j],
                                    nominalVector, nomCone.FullAngle, checkContainmentX,
                                    isInner, thisDirection,
                                    ref curNomShift, ref curShift, ref curShiftFrame, curShiftVector,
                                    ref curRollupValue, feature, ref curIndependent, ref curStateChange,
                                    curDatums);

                        if ((curNomShift < thisDist || thisDist == 0) || best) {
                            best = true;
                            thisDist = curNomShift;
                            thisnom = curShift;
                            thisShiftFrame = curShiftFrame;
                            thisShiftVector = curShiftVector;
                            thisrollup = curRollupValue;
                            thisIndependent = curIndependent;
                            thisStateChange = curStateChange;

                            thisdatX = theVFeat.YControls[j];
                            thisdatY = null;

                            thisDatums = curDatums;
                        }
                    }
                }

                // Stays 0 on a single pass, which makes the loop-0 result final.
                double altDist = 0.0;
                if (normalLoopCount > 1) //If we are doing FWD/REV (SW2010) then always recalculate the distance
                {
                    //Now find the distance the other way.
                    GeoCone newCone = theCone.GetActCone();
                    // The actual cone supplies the full angle; the nominal cone moved by this
                    // pass's shift frame supplies position and axis.
                    double fullAngle = newCone.FullAngle;
                    GeoCone tranCone = nomCone.Transform(thisShiftFrame);

                    // Try transforming a copy of the orientation around. 
                    double dotRatio = (new GeoUnitVector(tranCone.I, tranCone.J, tranCone.K)).Dot((new GeoUnitVector(nomCone.I, nomCone.J, nomCone.K)));
                    // dotRatio is the cosine between the shifted and nominal axes.
                    // transShiftLength is the shift vector's component along this pass's
                    // direction, taken as positive.
                    GeoUnitVector unitDirection = new GeoUnitVector(thisDirection.I, thisDirection.J, thisDirection.K);
                    double transShiftLength = Math.Abs(thisShiftVector.Dot(new GeoVector(unitDirection.I, unitDirection.J, unitDirection.K)));
                    // The along-direction shift is lengthened by 1/dotRatio to cover the tilt.
                    // Example: a shift component of 0.10 and dotRatio 0.8 give a 0.125 move along
                    // the direction.
                    GeoVector transVector = new GeoVector(unitDirection.I * transShiftLength / dotRatio,
                                                          unitDirection.J * transShiftLength / dotRatio,
                                                          unitDirection.K * transShiftLength / dotRatio);

                    tranCone.XYZIJKA(tranCone.X + transVector.I, tranCone.Y + transVector.J, tranCone.Z + transVector.K,
                                     tranCone.I, tranCone.J, tranCone.K, fullAngle);

                    // ConeTransform turns the nominal and shifted cone pair into a transform that
                    // ComputeInprocessDistance can score.
                    GeoTransform transWith = ConeTransform(nomCone, tranCone);

                    // The caller's direction, not the negated one, is passed here, so both passes
                    // are measured against the same process direction.
                    altDist = _computation.ComputeInprocessDistance(type, part, feature, transWith, direction);
                }

                // The forward pass always becomes the provisional result, and its score is stored
                // as the bar for the reverse pass.
                if (loop == 0) {
                    reverseDist = altDist;

                    movedist = thisDist;
                    nominalShift = thisnom;
                    bestTranform = thisShiftFrame;
                    bestShiftVector = thisShiftVector;
                    rollupDistance = thisrollup;

                    independent = thisIndependent;

                    bestdatX = thisdatX;
                    bestdatY = thisdatY;

                    // Datums are copied into bestdatums, so the reverse pass's new collection
                    // takes over only if that pass wins.
                    bestdatums.Clear();
                    for (int i = 0; i < thisDatums.Count; i++)
                        bestdatums.Add(thisDatums[i]);
                }
                else if (thisTakeReverse && altDist - 1e-12 > reverseDist ||
                         !thisTakeReverse && altDist + 1e-12 < reverseDist) {
                    // The reverse pass replaces the forward result only when its score beats
                    // reverseDist by more than 1e-12 in the preferred direction. Example: forward
                    // 0.40 and reverse 0.45 take the reverse pass for Maximum; for Minimum the
                    // forward 0.40 stays.
                    movedist = thisDist;
                    nominalShift = thisnom;
                    bestTranform = thisShiftFrame;
                    bestShiftVector = thisShiftVector;
                    rollupDistance = thisrollup;

                    independent = thisIndependent;

                    bestdatX = thisdatX;
                    bestdatY = thisdatY;

                    bestdatums.Clear();
                    for (int i = 0; i < thisDatums.Count; i++)
                        bestdatums.Add(thisDatums[i]);
                }
            }

            //Do not clear contributing data because it is written only once per feature control frame.

            // Now add all controlling datums to contributing.
            AddContributing(bestdatX, feature);
            AddContributing(bestdatY, feature);

            // bestdatums is never null here, so the loop covers every datum from the winning pass.
            for (int i = 0; bestdatums != null && i < bestdatums.Count; ++i)
                AddContributing(bestdatums[i], feature);


            // Set for every cone, whether or not the orientation search runs.
            feature.CanHaveOrientation = true;

            // Begin orientation search if we are supposed to.
            if (_computation.Measurement.DoOrientations && _computation.Measurement.OrientFeature(feature.Feature)) {
                // Need to move the cone back to the original place, and then find a new shift.
                double baseDistance = _computation.ComputeInprocessDistance(type, part, feature, bestTranform, direction);

                // baseDistance above scores the chosen shift frame alone and is later subtracted
                // from the best orientation score. The shifted nominal cone here rebuilds the
                // unrotated placement.
                GeoCone moveBackCone = nomCone.Transform(bestTranform);

                double dotRatio =
                    (new GeoUnitVector(moveBackCone.I, moveBackCone.J, moveBackCone.K)).Dot(
                        (new GeoUnitVector(nomCone.I, nomCone.J, nomCone.K)));
                // Unlike the per-pass calculation, this uses the full shift vector length along
                // its own direction, then divides by dotRatio.
                GeoUnitVector unitTransShiftVector = new GeoUnitVector(bestShiftVector.I, bestShiftVector.J,
                                                                       bestShiftVector.K);
                double transShiftLength = bestShiftVector.Length();
                GeoVector transVector = new GeoVector(unitTransShiftVector.I * transShiftLength / dotRatio,
                                                      unitTransShiftVector.J * transShiftLength / dotRatio,
                                                      unitTransShiftVector.K * transShiftLength / dotRatio);

                moveBackCone.XYZIJKA(moveBackCone.X + transVector.I, moveBackCone.Y + transVector.J,
                                     moveBackCone.Z + transVector.K,
                                     moveBackCone.I, moveBackCone.J, moveBackCone.K, moveBackCone.FullAngle);

                GeoTransform backTransform = ConeTransform(nomCone, moveBackCone);

                // Score of the unrotated placement. An orientation is kept only if it beats this
                // by more than 1e-12, so with no better orientation maxCone stays this cone.
                double bestOrientDistance = _computation.ComputeInprocessDistance(type, part, feature, backTransform,
                                                                                  direction);
                GeoCone maxCone = moveBackCone;

                // The shifted cone's axis, passed to GetOrientationVector for every angle.
                GeoUnitVector normalVector = new GeoUnitVector(moveBackCone.I, moveBackCone.J, moveBackCone.K);

                bool noRollUp = false;
                double rollupValue = 0.0;
                GdtAnnotation orientDatum = null;
                GdtAnnotation bestOrientDatum = null;
                // FindTheOrientation returns the tilt allowance and fills noRollUp, rollupValue
                // and orientDatum, all reused for each angle.
                double startingAngle = FindTheOrientation(part, theCone, theVFeat, ref noRollUp,
                                                          ref rollupValue, ref orientDatum);

                // Since we will turn the cone away from the starting point, must increase startingAngle
                double shift = movedist - startingAngle / 2;
                // shift is what remains of movedist after half the tilt allowance. When negative
                // it is clamped to 0, and if a first control exists the allowance is cut to
                // movedist. Example: movedist 0.1 and startingAngle 0.3 give shift -0.05, so shift
                // becomes 0 and startingAngle 0.1 with a control, or stays 0.3 without.
                if (bestdatX != null && shift < 0) {
                    shift = 0;
                    startingAngle = movedist;
                }
                else if (bestdatX == null && shift < 0) {
                    shift = 0;
                }

                // Angles are spread evenly around a full turn; with NbOrientations 8, theta steps
                // by pi/4. A count of zero or less runs no angles and leaves maxCone unrotated.
                for (int i = 0; i < _computation.Measurement.NbOrientations; i++) {
                    double theta = i * (2 * Math.PI) / _computation.Measurement.NbOrientations;

                    double bestThetaPortion = 0;
                    GeoPoint bestenterPoint = new GeoPoint();
                    // GetOrientationVector returns the rotation axis for this angle or null, and
                    // fills the rotation amount and the entry point the trial cones are placed
                    // from.
                    GeoUnitVector localVector = GetOrientationVector(theta, theCone, startingAngle, 
                                                                     noRollUp, rollupValue, normalVector,
                                                                     ref bestThetaPortion, ref bestenterPoint);

                    // portionFromRev below is measured to the current maxCone origin. That origin
                    // moves as better orientations are found, so later angles back off from the
                    // latest kept cone.
                    if (localVector != null) {
                        // Distance of the point from the current best cone position.
                        double portionFromRev = bestenterPoint.Distance(new GeoPoint(maxCone.X, maxCone.Y, maxCone.Z));

                        // Calculate A = current state.
                        // Clone the nominal cone; find the best place to put it.
                        GeoCone localANomCone = nomCone.Clone() as GeoCone;

                        // The origional cone position is used.  We are changing the point and theta.
                        // This becomes the A cone.
                        localANomCone.XYZIJKA(bestenterPoint.X, bestenterPoint.Y, bestenterPoint.Z,
                                              localANomCone.I, localANomCone.J, localANomCone.K, 
                                              localANomCone.FullAngle);

                        // Apply the base shift, then consider the orientation rotation, concentric with the cone.
                        // The base shift brings the cone back to the original place.
                        moveBackCone = localANomCone.Transform(bestTranform);

                        // Project the point back to the axis in case it was offset.
                        GeoPlane projPlane = new GeoPlane();
                        // The plane through the entry point, normal to the nominal axis, meets the
                        // shifted axis line at the point the trial cones are rebuilt from.
                        projPlane.XYZIJK(bestenterPoint.X, bestenterPoint.Y, bestenterPoint.Z, 
                                         localANomCone.I, localANomCone.J, localANomCone.K);
                        GeoLine projLine = new GeoLine();
                        projLine.XYZIJK(moveBackCone.X, moveBackCone.Y, moveBackCone.Z, moveBackCone.I,
                                        moveBackCone.J, moveBackCone.K);
                        // projPoint is reused by the second trial cone, so both rotations start
                        // from the same axis point.
                        GeoPoint projPoint = GeoPoint.Intersect(projLine, projPlane);

                        // Update the point.
                        moveBackCone.XYZIJKA(projPoint.X, projPoint.Y, projPoint.Z, moveBackCone.I, moveBackCone.J,
                                             moveBackCone.K, moveBackCone.FullAngle);
                        GeoUnitVector localMoveBackUnit = new GeoUnitVector(moveBackCone.I, moveBackCone.J, moveBackCone.K);

                        // The A trial rotates the axis by the negative portion about localVector;
                        // the C trial below uses the positive portion.
                        GeoUnitVector afterrollVector = localMoveBackUnit.RotateAbout(localVector, -bestThetaPortion);

                        // Shift the new A cone back to the original spot along the cone axis.
                        transVector = new GeoVector(unitTransShiftVector.I * (nominalShift - shift) / dotRatio,
                                                          unitTransShiftVector.J * (nominalShift - shift) / dotRatio,
                                                          unitTransShiftVector.K * (nominalShift - shift) / dotRatio);

                        // transVector is rebuilt with (nominalShift - shift)/dotRatio and is
                        // reused unchanged by the C trial. Example: nominalShift 0.2, shift 0.05
                        // and dotRatio 1 give a 0.15 pull-back along the shift direction.
                        moveBackCone.XYZIJKA(moveBackCone.X - transVector.I,
                                             moveBackCone.Y - transVector.J, moveBackCone.Z - transVector.K,
                                             afterrollVector.I, afterrollVector.J, afterrollVector.K,
                                             moveBackCone.FullAngle);

                        // Back up the cone away from the point by a multiple of the normal vector, so we are on the 
                        // cone surface instead of at the point where the cone becomes 0 width.
                        // Note: don't apply the base shift for this cone.
                        moveBackCone.XYZIJKA(moveBackCone.X - moveBackCone.I * portionFromRev,
                                             moveBackCone.Y - moveBackCone.J * portionFromRev,
                                             moveBackCone.Z - moveBackCone.K * portionFromRev,
                                             moveBackCone.I, moveBackCone.J, moveBackCone.K, 
                                             moveBackCone.FullAngle);

                        // Bring it back.
                        backTransform = ConeTransform(nomCone, moveBackCone);

                        // Each trial is scored with the same type and original direction as
                        // baseDistance, so the scores are comparable.
                        double newDistance = _computation.ComputeInprocessDistance(type, part, feature, backTransform, direction);

                        // An improvement records the cone itself, not a transform. orientDatum is
                        // the same for every angle, so bestOrientDatum ends as either it or null.
                        if ((thisTakeReverse && newDistance - 1e-12 > bestOrientDistance) ||
                            (!thisTakeReverse && newDistance + 1e-12 < bestOrientDistance)) {
                            bestOrientDistance = newDistance;
                            maxCone = moveBackCone;
                            bestOrientDatum = orientDatum;
                        }

                        // Now repeat for C, but we have already moved back to after the base shift here.
                        // Note: don't apply the base shift for this cone.
                        // Undo the rotation shift.
                        moveBackCone = localANomCone.Transform(bestTranform);
                        // Rebuilt from the base-shifted A cone and projPoint, so the C trial does
                        // not inherit A's rotation or offsets.
                        moveBackCone.XYZIJKA(projPoint.X, projPoint.Y, projPoint.Z, moveBackCone.I, moveBackCone.J,
                                             moveBackCone.K, moveBackCone.FullAngle);

                        // The only change here is the opposite direction of rotation.
                        afterrollVector = localMoveBackUnit.RotateAbout(localVector, bestThetaPortion);

                        // Shift the new A cone back to the original spot along the cone axis.
                        moveBackCone.XYZIJKA(moveBackCone.X - transVector.I, moveBackCone.Y - transVector.J, 
                                             moveBackCone.Z - transVector.K, afterrollVector.I, afterrollVector.J,
                                             afterrollVector.K, moveBackCone.FullAngle);

                        // Back up the cone away from the point by a multiple of the normal vector, so we are on the 
                        // cone surface instead of at the point where the cone becomes 0 width.
                        moveBackCone.XYZIJKA(moveBackCone.X - moveBackCone.I * portionFromRev,
                                             moveBackCone.Y - moveBackCone.J * portionFromRev,
                                             moveBackCone.Z - moveBackCone.K * portionFromRev,
                                             moveBackCone.I, moveBackCone.J, moveBackCone.K, 
                                             moveBackCone.FullAngle);

                        // Bring it back.
                        backTransform = ConeTransform(nomCone, moveBackCone);
                        newDistance = _computation.ComputeInprocessDistance(type, part, feature, backTransform,
                                                                            direction);

                        // Same acceptance rule as for A. A is tried first, so if C is within 1e-12
                        // of an accepted A, A keeps the place.
                        if ((thisTakeReverse && newDistance - 1e-12 > bestOrientDistance) ||
                            (!thisTakeReverse && newDistance + 1e-12 < bestOrientDistance)) {
                            bestOrientDistance = newDistance;
                            maxCone = moveBackCone;
                            bestOrientDatum = orientDatum;
                        }
                    }
                }
                // Null when no orientation beat the unrotated score.
                AddContributing(bestOrientDatum, feature);


                // The actual cone is replaced outright by the kept placement rather than
                // transformed from its current actual state.
                theCone.SetActCone(maxCone);
                
                // No rollup when the cone axis is nearly parallel to the direction.
                if (Math.Abs(nominalVector.Dot(direction)) > 0.9998476951563913) {
                    // The threshold is a cosine very close to 1, so only an axis almost aligned
                    // with the direction drops rollup.
                    rollupDistance = 0;
                }

                // Distance gained by orientation relative to the plain shift; zero when no
                // orientation improved.
                movedist = bestOrientDistance - baseDistance;

                // Now recalculate movedist based on the nominal difference between the feature origin and the shift vector.
                double nominalCos = Math.Abs(nominalVector.Dot(direction));
                // 1 - cos^2 is clamped at 0 before the square root because rounding can make it
                // slightly negative. nominalCos then holds the sine of the axis-to-direction
                // angle.
                double nominalAngle = 1 - nominalCos * nominalCos;
                nominalCos = Math.Sqrt(nominalAngle < 0 ? 0 : nominalAngle);

                // Example: an axis at 60 degrees to the direction gives a sine of about 0.866, so
                // movedist 0.2 becomes about 0.173 plus rollup, and nominalShift is scaled the
                // same way. An axis along the direction gives 0, and only rollup remains.
                movedist = movedist * nominalCos + rollupDistance;
                nominalShift = nominalShift * nominalCos;
                AddFromPatterns(bestdatX, bestdatY, null, movedist, nominalShift, bestTranform, bestShiftVector);
                // Movement is set only on the orientation path; the plain path below leaves it
                // unchanged.
                feature.Movement = bestShiftVector;
                // This can only clear CanChangeSize: it stays false if already false, and
                // otherwise takes the kept candidate's independent flag.
                feature.CanChangeSize = feature.CanChangeSize ? independent : feature.CanChangeSize;
            } else {
                //we need to move the cone
                GeoCone actCone = theCone.GetActCone().Transform(bestTranform);
                // Without orientation the actual cone is moved like the point. The shift frame
                // goes first, then the shift vector is added to its origin, keeping the
                // transformed axis and angle.
                actCone.XYZIJKA(actCone.X + bestShiftVector.I, actCone.Y + bestShiftVector.J, actCone.Z + bestShiftVector.K,
                                actCone.I, actCone.J, actCone.K, actCone.FullAngle);//shift the cone by the shiftVector amount
                theCone.SetActCone(actCone);


                //Recalculate movedist based on the nominal difference between the feature origin and the shift vector.
                double nominalCos = Math.Abs(nominalVector.Dot(direction));
                double nominalAngle = 1 - nominalCos * nominalCos;
                nominalCos = Math.Sqrt(nominalAngle < 0 ? 0 : nominalAngle);

                // Here movedist is still the AxisShift distance of the winning pass, scaled by the
                // same sine factor before rollup is added.
                movedist = movedist * nominalCos + rollupDistance;
                nominalShift = nominalShift * nominalCos;
                AddFromPatterns(bestdatX, bestdatY, null, movedist, nominalShift, bestTranform, bestShiftVector);
                feature.CanChangeSize = feature.CanChangeSize ? independent : feature.CanChangeSize;
            }
        } //End MoveSimpleCone FP
    }
}
