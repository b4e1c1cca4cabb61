/*
 * Builds worst-case actual geometry for closed slots and for features held by profile tolerances,
 * within a min/max tolerance analysis. MoveSimpleClosedSlot runs ClosedSlotShift for each usable
 * pairing of X and Y controls, keeps one winner per pass, and, with SW2010Enhancements, runs a
 * second pass with the direction reversed and keeps whichever pass gives the more extreme
 * in-process distance. When orientations are enabled it then tries tilted placements of the slot
 * around that position. MoveCompPoints offsets each measurement point by the tightest outer or
 * inner profile limit. Both methods record contributing annotations on the assembly feature and
 * report the move through movedist, nominalShift and AddFromPatterns; the remaining helpers walk
 * the assembly tree and reset actual geometry to nominal.
 */
using System;

using PrizMetrik.Geometry;
using PrizMetrik.GdtAnalysis;
using PrizMetrik.GdtAnalysisSupport;
using System.Collections;

namespace SolidWorks.ToleranceAnalysisMinMax
{
	public partial class TaCreateActuals
	{
    #region MMR Moves
    /// <summary>
    /// This puts the feature at its worst case position for closed slots.
    /// </summary>
    /// <param name="type">computation type</param>
    /// <param name="part">Part being computed</param>
    /// <param name="theVFeat">the feature we are changing</param>
    /// <param name="direction">the direction of tolerance evaluation</param>
    /// <param name="movedist">the distance the closed slot moved</param>
    /// <param name="nominalShift">the distance the closed slot moved from nominal toward the var metric</param>
    /// <param name="feature">object in the array for keeping track of differences</param>
    void MoveSimpleClosedSlot(
	    TaComputeType type, TaPart part, 
	    GdtVerifiedFeature theVFeat, 
	    GeoUnitVector direction, 
	    ref double movedist, ref double nominalShift,
	    TaAssemblyFeature feature)
    {
	    // Move distance that ClosedSlotShift reported for the winning candidate; it is added,
	    // unprojected, to movedist at the end.
	    double dBestDist = 0.0;
	    GeoTransform bestWorstCasePosition = new GeoTransform();// The return comp orientation
	    GeoVector bestMoveVector = new GeoVector();	// Needed for 3D tolerance comps
      // True when the last accepted X/Y pair used one annotation for both axes; while true, the
      // next pair in the same X row replaces it whatever its tolerance.
      bool bestFirstMove = false;             // The current move is optimal
      //variables for getting through the sided features
      GdtSimpleClosedSlot feat = theVFeat.Feature as GdtSimpleClosedSlot;
      // Nominal slot: the reference that every candidate transform is built from, and the source
      // of the normal and longitude vectors.
      GeoClosedSlot geoSlot = feat.GetNomClosedSlot();
      bool hasData = false;
      bool hasDataExternal = false;
      // When a flag is true the actual slot keeps its own size; when false, width/length hold half
      // sizes taken from the shift and are doubled when written back.
      bool sizeLengthOK = true;
      bool sizeWidthOK = true;
      // In-process distance of the first pass; the reversed pass must beat it to replace the
      // stored best values.
      double bestProcessDist = 0;
      // width and length are half sizes; every XYZIJK call below passes them multiplied by 2.0.
      double width = 0;
      double length = 0;
	    GdtAnnotation bestAnnotationConstraint = null;
      GdtAnnotation bestAnnotationConstraint2 = null; 
      GdtAnnotationCollection bestCoplanarControls = new GdtAnnotationCollection();
	    //closed slots
	    if((feat is GdtClosedSlot3D || feat is GdtClosedSlot || feat is GdtCompoundClosedSlot3D))
      {
	      // Only these three slot subtypes mark data as present; hasDataExternal copies their
	      // IsInner flag, and any other slot type leaves both false.
	      hasData = true;
	      if(feat is GdtClosedSlot)
          hasDataExternal = ((GdtClosedSlot)feat).IsInner;
	      else if(feat is GdtClosedSlot3D)
          hasDataExternal = ((GdtClosedSlot3D)feat).IsInner;
	      else if(feat is GdtCompoundClosedSlot3D)
          hasDataExternal = ((GdtCompoundClosedSlot3D)feat).IsInner;
      }
      // Uses the slot-type flags just computed and runs once, before either search pass.
      SetActualDatumToMCMBonus(part, theVFeat, feat, hasData,
        hasDataExternal, feature);
      bool findMax = type == TaComputeType.Maximum;

      // One pass by default; SW2010Enhancements adds a second pass with the evaluation direction
      // negated.
      int loopCount = 1;
      if(SW2010Enhancements)
        loopCount = 2;
      for(int loopIndex = 0; loopIndex < loopCount; loopIndex++)
      {
        // Per-pass direction taken from direction.Clone(); pass 1 negates this one, while the
        // caller's direction is what later goes to ComputeInprocessDistance and the final
        // projection.
        GeoUnitVector loopDirection = ((GeoUnitVector)direction.Clone());
        GdtAnnotationCollection coplanarControls = new GdtAnnotationCollection();
  	    double dDistMoved=0;
        double nominalShiftMin=0;
        double dMoveDistMin=0;
	      GeoTransform worstCasePosition = new GeoTransform();
        GeoVector moveVector = new GeoVector();
        double finalToleranceShift = 0.0;
        double finalLengthShift = 0.0;
        bool currentLengthOK = true;
        bool currentWidthOK = true;
	      GdtAnnotation currentAnnotationConstraint = null;
	      GdtAnnotation currentAnnotationConstraint2 = null; 
        // Second pass: reverse the direction so the search is repeated on the opposite side.
        if(loopIndex == 1)
        {
          loopDirection.IJK(-loopDirection.I, 
            -loopDirection.J, 
            -loopDirection.K);
        }
		    // Both axes have controls that are not origin constraints, so every X control is
		    // paired with every Y control; if XControlled or YControlled is false the loops run
		    // zero times and the pass keeps its identity transform and zero move.
		    if(theVFeat.XControls.Count>0 && 
			    !theVFeat.XOriginConstraint && 
			    theVFeat.YControls.Count>0 && 
			    !theVFeat.YOriginConstraint)
		    {
			    for(int a=0; theVFeat.XControlled && a<theVFeat.XControls.Count;a++)
			    {
            bestFirstMove = false;
				    for(int b=0; 
					    theVFeat.YControlled && b<theVFeat.YControls.Count;b++)
				    {
              double groupTolerance = 0.0;
              double groupMinimum = 0.0;
					    GeoTransform groupWorstCasePosition = 
							    new GeoTransform();
					    GeoVector currentGroupMoveVector = new GeoVector();
					    double dMoveDist = 0.0;
              bool currentLengthOKGroup = true;
              double finalToleranceShiftGroup = 0.0;
              bool currentWidthOKGroup = true;
              double finalLengthShiftGroup = 0.0;
              GdtAnnotationCollection coplanarControlsGroup = 
                new GdtAnnotationCollection();
					    // ClosedSlotShift returns everything through ref parameters and the two
					    // collections: the tolerance used for ranking, the nominal shift, the
					    // transform, the move vector, the size flags and shifts, and the coplanar
					    // controls.
					    ClosedSlotShift(type, theVFeat, 
						    theVFeat.XControls[a], 
						    theVFeat.YControls[b], loopDirection, 
						    ref groupTolerance, ref groupMinimum,
						    ref groupWorstCasePosition, 
						    currentGroupMoveVector, ref dMoveDist, 
						    feature, 
                ref currentWidthOKGroup,
                ref finalToleranceShiftGroup,
                ref currentLengthOKGroup,
                ref finalLengthShiftGroup,
                coplanarControlsGroup);
					    // Accept the pair when its tolerance is lower than the current best, when
					    // nothing has been accepted yet (dDistMoved is 0), or when the current
					    // best is a same-annotation pair. A zero tolerance leaves dDistMoved at 0,
					    // so the next pair replaces it.
					    if(groupTolerance < dDistMoved || dDistMoved == 0.0 || 
                bestFirstMove)
					    {
						    // Pairs that use one annotation for both X and Y pass this second test
						    // only when they replace a same-annotation best, when the caller's
						    // movedist and this pass's best are both 0, or in the reversed pass.
						    // Example: X=[A], Y=[A,B], movedist 0: (A,A) is accepted and sets
						    // bestFirstMove; (A,B) then replaces it regardless of tolerance and
						    // clears the flag.
						    if(bestFirstMove || 
							    (movedist == 0.0 && dDistMoved == 0.0) ||
							    loopIndex == 1 || 
							    !theVFeat.XControls[a].Equals(
							    theVFeat.YControls[b])) 
						    {
                  // Remember whether this winner is a same-annotation pair, so the next candidate
                  // may displace it.
                  bestFirstMove = theVFeat.XControls[a].Equals(
                    theVFeat.YControls[b]);
								  dDistMoved = groupTolerance; 
								  nominalShiftMin = groupMinimum;
								  worstCasePosition = 
									  groupWorstCasePosition;
								  moveVector = currentGroupMoveVector;
								  dMoveDistMin = dMoveDist;
                  currentLengthOK = currentLengthOKGroup;
                  finalToleranceShift = finalToleranceShiftGroup;
                  currentWidthOK = currentWidthOKGroup;
                  finalLengthShift = finalLengthShiftGroup;
								  currentAnnotationConstraint =  theVFeat.XControls[a];
								  currentAnnotationConstraint2 = theVFeat.YControls[b];
								  coplanarControls = coplanarControlsGroup;
							  }
						  }
				    }
			    }
		    }
		    else if(theVFeat.XControls.Count>0 && !theVFeat.XOriginConstraint)
		    {
			    // Only X controls apply: each control is passed to ClosedSlotShift as both the X
			    // and the Y control.
			    for(int a=0; a<theVFeat.XControls.Count;a++)
			    {
				    double dDistLim=0;
				    double minimum=0;
					  GeoTransform groupWorstCasePosition = new GeoTransform();
					  GeoVector groupMoveVector = new GeoVector();
					  double dDist = 0.0;
            bool currentLengthOKGroup = true;
            double finalToleranceShiftGroup = 0.0;
            bool currentWidthOKGroup = true;
            double finalLengthShiftGroup = 0.0;
            GdtAnnotationCollection coplanarControlsGroup = 
              new GdtAnnotationCollection();
            ClosedSlotShift(type, theVFeat, theVFeat.XControls[a], 
						    theVFeat.XControls[a],
						    loopDirection, ref dDistLim, ref minimum, 
						    ref groupWorstCasePosition, groupMoveVector,
						    ref dDist, feature,
                ref currentWidthOKGroup,
                ref finalToleranceShiftGroup,
                ref currentLengthOKGroup,
                ref finalLengthShiftGroup,
                coplanarControlsGroup);
					// Same acceptance rule as the paired case, without the same-annotation filter;
					// bestFirstMove is always cleared here.
					if(dDistLim < dDistMoved || dDistMoved == 0.0 || bestFirstMove)
					{
              bestFirstMove = false;
						  dDistMoved = dDistLim;
						  nominalShiftMin = minimum;
						  worstCasePosition = groupWorstCasePosition;
						  moveVector = groupMoveVector;
						  dMoveDistMin = dDist;
              currentLengthOK = currentLengthOKGroup;
              finalToleranceShift = finalToleranceShiftGroup;
              currentWidthOK = currentWidthOKGroup;
              finalLengthShift = finalLengthShiftGroup;
						  currentAnnotationConstraint = theVFeat.XControls[a];
              // Single-axis winner, so no second annotation is recorded.
              currentAnnotationConstraint2 = null;
              coplanarControls = coplanarControlsGroup;
					  }
			    }
		    }
		    else if(theVFeat.YControls.Count>0 && !theVFeat.YOriginConstraint)
		    {
			    // Mirror of the X-only case for when only usable Y controls exist.
			    for(int a=0;a<theVFeat.YControls.Count;a++)
			    {
					    double dDistLim=0;
					    double minimum=0;
					    GeoTransform groupWorstCasePosition = new GeoTransform();
  					  GeoVector groupMoveVector = new GeoVector();
					    double dDist = 0.0;				
              bool currentLengthOKGroup = true;
              double finalToleranceShiftGroup = 0.0;
              bool currentWidthOKGroup = true;
              double finalLengthShiftGroup = 0.0;
              GdtAnnotationCollection coplanarControlsGroup =
                           new GdtAnnotationCollection();
              ClosedSlotShift(type, theVFeat, theVFeat.YControls[a], 
						    theVFeat.YControls[a],
						    loopDirection, ref dDistLim, ref minimum, 
						    ref groupWorstCasePosition, groupMoveVector,
						    ref dDist, feature,
                ref currentWidthOKGroup,
                ref finalToleranceShiftGroup,
                ref currentLengthOKGroup,
                ref finalLengthShiftGroup,
                coplanarControlsGroup);
					if(dDistLim < dDistMoved || dDistMoved == 0.0 || bestFirstMove)
					{
              bestFirstMove = false;
              dDistMoved = dDistLim;
						  nominalShiftMin = minimum;
						  worstCasePosition = groupWorstCasePosition;
						  moveVector = groupMoveVector;
						  dMoveDistMin = dDist;
              currentLengthOK = currentLengthOKGroup;
              finalToleranceShift = finalToleranceShiftGroup;
              currentWidthOK = currentWidthOKGroup;
              finalLengthShift = finalLengthShiftGroup;
						  currentAnnotationConstraint = theVFeat.YControls[a];
              currentAnnotationConstraint2 = null;
              coplanarControls = coplanarControlsGroup;
					  }
			    }
		    }
        // Stays 0 in single-pass mode, so pass 0's results are kept without any distance
        // comparison.
        double newDist = 0.0; 
        if(loopCount > 1)
        {
          // Half sizes for this candidate: the actual slot's half width/length when the size check
          // passed, otherwise the shift values from ClosedSlotShift.
          width = currentWidthOK ? 
            feat.GetActClosedSlot().Width/2.0 : finalToleranceShift;
          length = currentLengthOK ? 
            feat.GetActClosedSlot().Length/2.0 : finalLengthShift;
          GeoClosedSlot slot = geoSlot.Transform(worstCasePosition);
          // Cosine between the shifted slot's normal and the nominal normal; it divides the move
          // below.
          double dirNormalDotMDir = (new GeoUnitVector(
            slot.I, slot.J, slot.K)).Dot(new GeoUnitVector(geoSlot.I, 
            geoSlot.J, geoSlot.K));
          GeoUnitVector moveDirection = new GeoUnitVector(
            loopDirection.I, loopDirection.J, loopDirection.K);
          // Length of the winning move along this pass's direction, taken as a magnitude so the
          // sign comes from loopDirection.
          double moveDotDir = Math.Abs(moveVector.Dot(
            new GeoVector(moveDirection.I, moveDirection.J, moveDirection.K)));
          // Move re-expressed purely along the pass direction, stretched by 1/cosine. Example:
          // move (0.1,0,0), direction (1,0,0), untilted slot (cosine 1) gives (0.1,0,0); with
          // cosine 0.5 it becomes (0.2,0,0).
          GeoVector alternateMoveVector = new GeoVector(
            moveDirection.I*moveDotDir/dirNormalDotMDir,
            moveDirection.J*moveDotDir/dirNormalDotMDir,
            moveDirection.K*moveDotDir/dirNormalDotMDir);
          // Shift the transformed slot by that move and give it the half sizes chosen above.
          slot.XYZIJK(slot.Type, slot.X+alternateMoveVector.I,
            slot.Y+alternateMoveVector.J, slot.Z + alternateMoveVector.K, 
            slot.I, slot.J, slot.K, slot.LongitudeI, slot.LongitudeJ, 
            slot.LongitudeK, length*2.0, width*2.0);
          // Transform from the nominal slot to this candidate, measured so the two passes can be
          // compared on the same scale.
          GeoTransform transform = ClosedSlotTransform(geoSlot, slot);
          newDist = _computation.ComputeInprocessDistance(type, part, feature, 
            transform, direction);
        }
        // Pass 0 always fills the best values; in single-pass mode it is the only pass.
        if(loopIndex == 0)
        {
          bestProcessDist = newDist;
  		    movedist=dDistMoved;
          nominalShift = nominalShiftMin;
		      bestWorstCasePosition = worstCasePosition;
		      dBestDist = dMoveDistMin;
          bestAnnotationConstraint = currentAnnotationConstraint;
          bestAnnotationConstraint2 = currentAnnotationConstraint2; 
		      bestMoveVector=moveVector;
          width = finalToleranceShift;
          length = finalLengthShift;
          sizeWidthOK = currentWidthOK;
          sizeLengthOK = currentLengthOK;
          // Copied item by item into the long-lived collection rather than keeping the pass's
          // collection.
          foreach(GdtAnnotation annotation in coplanarControls)
            bestCoplanarControls.Add(annotation);
	      }
        else
        {
          // The reversed pass wins only if it is more extreme by more than 1e-12; ties keep pass
          // 0.
          if((findMax && newDist-1e-12 > bestProcessDist) ||
            (!findMax && newDist+1e-12 < bestProcessDist))
		      {
			      movedist=dDistMoved;
			      nominalShift = nominalShiftMin;
			      dBestDist = dMoveDistMin;
			      bestWorstCasePosition = worstCasePosition;
			      bestAnnotationConstraint = currentAnnotationConstraint;
            bestAnnotationConstraint2 = currentAnnotationConstraint2;
            // Cleared first so only the winning pass's coplanar controls remain.
            bestCoplanarControls.Clear();
			      bestMoveVector=moveVector;
            width = finalToleranceShift;
            length = finalLengthShift;
            sizeWidthOK = currentWidthOK;
            sizeLengthOK = currentLengthOK;
            foreach(GdtAnnotation annotation in coplanarControls)
              bestCoplanarControls.Add(annotation);
          }
        }
      }
		  // Record the winning annotations on the feature; the second one is null when only one
		  // axis was controlled.
		  AddContributing(bestAnnotationConstraint, feature);
		  AddContributing(bestAnnotationConstraint2, feature);
		  for(int z=0;bestCoplanarControls!=null && 
        z<bestCoplanarControls.Count;z++)
		  {
			  AddContributing(bestCoplanarControls[z], feature);
		  }
      // Set to true for every closed slot handled here, before the orientation check.
      feature.CanHaveOrientation = true;
      // Orientation search runs only when the measurement does orientations and this feature is
      // oriented; otherwise the else branch just moves the slot.
      if(_computation.Measurement.DoOrientations && _computation.Measurement.OrientFeature(
        feature.Feature))
      {
		    // Go back to the actual half sizes where the size check passed; otherwise keep the
		    // shift values from the winning pass.
		    length = sizeLengthOK ? 
          feat.GetActClosedSlot().Length/2.0 : length;
		    width = sizeWidthOK ? 
          feat.GetActClosedSlot().Width/2.0 : width;
		    _computation.ComputeInprocessDistance(type, part, feature, 
          bestWorstCasePosition, direction);
		    // Actual slot placed at the winning transform; the width-direction move is applied to
		    // it below.
		    GeoClosedSlot actualSlot =
          feat.GetActClosedSlot().Transform(bestWorstCasePosition);
		    // this moves the actual in the direction of the evaluation
		    GeoVector dirNormal = new GeoVector(geoSlot.I, 
          geoSlot.J, geoSlot.K).Cross(new GeoVector(
          geoSlot.LongitudeI, geoSlot.LongitudeJ, geoSlot.LongitudeK));
		    // dirNormal is normal × longitude, the in-plane direction across the slot's width;
		    // flip it so it points along the winning move.
		    if(dirNormal.Dot(bestMoveVector) < 0)
          dirNormal.IJK(-dirNormal.I, -dirNormal.J, -dirNormal.K);
		    // Normalised through GeoUnitVector and copied back, so the dot product below is a true
		    // length.
		    GeoUnitVector dirNormalUnit = new GeoUnitVector(
          dirNormal.I, dirNormal.J, dirNormal.K);
		    dirNormal.IJK(dirNormalUnit.I, dirNormalUnit.J, dirNormalUnit.K);
		    // Part of the winning move that lies across the slot's width.
		    double dDirNormalDotBestMove = dirNormal.Dot(bestMoveVector);
		    // Remainder of the move with the width component removed.
		    GeoVector bestMovePart2 = new GeoVector(
          bestMoveVector.I-dirNormal.I*dDirNormalDotBestMove*1.0, 
          bestMoveVector.J-dirNormal.J*dDirNormalDotBestMove*1.0,
          bestMoveVector.K-dirNormal.K*dDirNormalDotBestMove*1.0);
		    // Width component and remainder recombined, giving the full move again. Example: move
		    // (0.2,0.1,0), dirNormal (1,0,0): component 0.2, remainder (0,0.1,0), sum (0.2,0.1,0).
		    GeoVector methodOneVector = 
          new GeoVector(dirNormal.I * dDirNormalDotBestMove + bestMovePart2.I*
          1.0,dirNormal.J*dDirNormalDotBestMove + bestMovePart2.J*1.0, 
          dirNormal.K*dDirNormalDotBestMove + bestMovePart2.K*1.0);
		    // Baseline candidate: actual slot moved by the full move and given the chosen half
		    // sizes.
		    actualSlot.XYZIJK(actualSlot.Type, actualSlot.X + 
          methodOneVector.I, actualSlot.Y + methodOneVector.J, 
          actualSlot.Z + methodOneVector.K, 
          actualSlot.I, actualSlot.J, actualSlot.K, actualSlot.LongitudeI, 
          actualSlot.LongitudeJ, actualSlot.LongitudeK, length*2.0, 
          width*2.0);
		    GeoTransform methodOneTransform = 
          ClosedSlotTransform(geoSlot, actualSlot);
		    // Distance of the baseline; each orientation candidate below must beat it by 1e-12 to
		    // replace methodOneSlot.
		    double dMethodOne = _computation.ComputeInprocessDistance(
          type, part, feature, methodOneTransform, direction);
		    //The following finds the best actual position in the tolerance interval and
		    //Continues to do so until it decides a position is best
		    //Once it decides, it looks about in the area to see if
		    //there is any orientation with a better result.
		    //Start with the max final size possible vs min dist moved to
		    //get as large of a tolerance interval to work with as we can
		    GeoClosedSlot methodOneSlot = actualSlot;
		    bool sizeVariableLengthAndDistOut = false;
		    double movedForProcess = 0.0;
		    GdtAnnotation coplanarTemp = null;
		    GdtAnnotation coplanarTemp2 = null;
		    // FindTheOrientation gets the nominal half width and returns the tolerance interval;
		    // it may also change sizeWidthOK and width through their refs, and sets coplanarTemp.
		    double toleranceInterval = FindTheOrientation(part, feat, theVFeat, 
          (geoSlot.Width)/2.0, true, hasDataExternal, 
          ref sizeWidthOK, ref width, 
          ref sizeVariableLengthAndDistOut, ref movedForProcess, ref coplanarTemp);
		    // Shift left over after centring the interval on the width-direction move, clamped at
		    // 0. Example: move 0.3, interval 0.4 gives 0.1; interval 1.0 gives −0.2, which becomes
		    // 0 and, when a constraint was chosen, also shrinks the interval to 0.3.
		    double dNominalShifty = dDirNormalDotBestMove-toleranceInterval/2.0;
		    if(bestAnnotationConstraint != null && dNominalShifty < 0.0)
		    {
			    dNominalShifty = 0.0;
			    toleranceInterval = dDirNormalDotBestMove;
		    }
		    else if(bestAnnotationConstraint == null && dNominalShifty<0.0)
		    {
			    dNominalShifty = 0.0;
		    }
        // No positive interval means the baseline stays as the result.
        if(toleranceInterval > 0.0)
        {
		      for(int j=0;j<_computation.Measurement.NbOrientations;j++)
		      {
			      // Evenly spaced angles; with NbOrientations 4 they are 0, π/2, π and 3π/2.
			      double angle = j*2.0*Math.PI/_computation.Measurement.NbOrientations;
			      double increments = 0.0;
			      ArrayList points = new ArrayList();
			      // Returns the axis to tilt about, the tilt angle through increments and the
			      // candidate points; a null axis skips this angle.
			      GeoUnitVector orientationAxis = GetOrientationVector(angle, 
            feat, toleranceInterval, ref increments, points);
			      if(orientationAxis != null)
			      {
				      for(int i=0;i<points.Count;i++)
				      {
					      // Each candidate starts from a copy of the nominal slot moved to the
					      // point, then goes through the winning transform.
					      GeoClosedSlot possibleSlot1 = geoSlot.Clone() as GeoClosedSlot;
					      GeoPoint point = points[i] as GeoPoint;
					      possibleSlot1.XYZIJK(possibleSlot1.Type, point.X, point.Y, point.Z, 
                  possibleSlot1.I, possibleSlot1.J, possibleSlot1.K, 
                  possibleSlot1.LongitudeI,
						      possibleSlot1.LongitudeJ, possibleSlot1.LongitudeK, 
                  possibleSlot1.Length, possibleSlot1.Width); 
					      actualSlot = possibleSlot1.Transform(bestWorstCasePosition);
					      // loc is the placed slot's width direction; tilting it by −increments
					      // about the axis gives a new width direction.
					      GeoUnitVector loc = 
                  new GeoUnitVector(actualSlot.I, actualSlot.J, 
                  actualSlot.K).Cross(new GeoUnitVector(actualSlot.LongitudeI, 
                  actualSlot.LongitudeJ, actualSlot.LongitudeK));
					      GeoUnitVector otherOri = loc.RotateAbout(orientationAxis, 
                  -increments);
					      // Rebuild a frame from the tilted direction: wtx = longitude × tilt
					      // becomes the slot normal and wty = tilt × wtx the longitude.
					      GeoUnitVector wtx = new GeoUnitVector(actualSlot.LongitudeI, 
                  actualSlot.LongitudeJ, actualSlot.LongitudeK).Cross(otherOri);
					      GeoUnitVector wty = otherOri.Cross(wtx);
					      // Offset with the width part reduced by (nominalShift − dNominalShifty),
					      // plus the remainder; it is subtracted from the position. nominalShift
					      // here is still the unprojected value from the winning pass.
					      methodOneVector = 
                  new GeoVector(dirNormal.I*(nominalShift-dNominalShifty) + 
						      bestMovePart2.I, dirNormal.J*(nominalShift-dNominalShifty) + 
                  bestMovePart2.J, dirNormal.K*(nominalShift-dNominalShifty) + 
                  bestMovePart2.K);
					      actualSlot.XYZIJK(actualSlot.Type, 
                  actualSlot.X-methodOneVector.I,
						      actualSlot.Y-methodOneVector.J, 
                  actualSlot.Z-methodOneVector.K, wtx.I, wtx.J, 
                  wtx.K,wty.I, wty.J, wty.K, length*2.0, width*2.0);
					      // Transform from nominal to this candidate; pos is the nominal slot
					      // under it, resized to the chosen half sizes and kept if it wins.
					      methodOneTransform = ClosedSlotTransform(geoSlot, actualSlot);
					      //comp at new place
					      GeoClosedSlot pos = 
                  geoSlot.Transform(methodOneTransform);
					      pos.XYZIJK(pos.Type, pos.X, pos.Y, pos.Z, 
                  pos.I, pos.J, pos.K, pos.LongitudeI,
						      pos.LongitudeJ, pos.LongitudeK, length*2.0, 
                  width*2.0);
					      double dist = _computation.ComputeInprocessDistance(type, 
                  part, feature, methodOneTransform, direction);
					      // Keep the candidate if it is more extreme than the best so far, by more
					      // than 1e-12 in the direction findMax selects.
					      if(findMax && dist-1e-12 > dMethodOne)
					      {
						      dMethodOne=dist;
						      methodOneSlot=pos;
						      coplanarTemp2 = coplanarTemp;
					      }
					      if(!findMax && dist+1e-12 < dMethodOne)
					      {
						      dMethodOne=dist;
						      methodOneSlot=pos;
						      coplanarTemp2 = coplanarTemp;
					      }
					      // Same point tilted the other way (+increments), reusing the offset
					      // computed for the first tilt.
					      actualSlot = possibleSlot1.Transform(bestWorstCasePosition);
					      otherOri = loc.RotateAbout(orientationAxis, increments);
					      wtx = new GeoUnitVector(actualSlot.LongitudeI, 
                  actualSlot.LongitudeJ, actualSlot.LongitudeK).Cross(otherOri);
					      wty = otherOri.Cross(wtx);
					      actualSlot.XYZIJK(actualSlot.Type, 
                  actualSlot.X-methodOneVector.I,
						      actualSlot.Y-methodOneVector.J, actualSlot.Z-methodOneVector.K, 
                  wtx.I, wtx.J, wtx.K, 
						      wty.I, wty.J, wty.K, length*2.0, width*2.0);
					      methodOneTransform=ClosedSlotTransform(geoSlot, actualSlot);
					      //compare distance knocked back with new distance
					      pos = geoSlot.Transform(methodOneTransform);
					      pos.XYZIJK(pos.Type, pos.X, pos.Y, pos.Z, 
                  pos.I, pos.J, pos.K, pos.LongitudeI,
						      pos.LongitudeJ, pos.LongitudeK, length*2.0, width*2.0);
					      dist = _computation.ComputeInprocessDistance(type, part, 
                  feature, methodOneTransform, direction);
					      if(findMax && dist-1e-12 > dMethodOne)
					      {
						      dMethodOne=dist;
						      methodOneSlot=pos;
						      coplanarTemp2 = coplanarTemp;
					      }
					      if(!findMax && dist+1e-12 < dMethodOne)
					      {
						      dMethodOne=dist;
						      methodOneSlot=pos;
						      coplanarTemp2 = coplanarTemp;
					      }
              }
				    }
			    }
		    }
	      // Only the coplanar annotation set when an orientation candidate won is recorded; it
	      // stays null if the baseline was kept.
	      AddContributing(coplanarTemp2, feature);
		    // The winning slot, or the baseline if no tilt beat it, becomes the actual geometry.
		    feat.SetActClosedSlot(methodOneSlot);
		    GeoClosedSlot nomCS = feat.GetNomClosedSlot();
		    GeoUnitVector nomDirNorm = new GeoUnitVector(
          nomCS.I, nomCS.J, nomCS.K);
		    // diameter will not scale
		    // projections will project the reported value on
		    // the normal
		    // if 3D this will project even less
		    double dot = Math.Abs(nomDirNorm.Dot(direction));
		    double dot1 = 1.0-dot*dot;
		    dot = Math.Sqrt(dot1 < 0.0 ? 0.0 : dot1);
		    movedist = movedist*dot + dBestDist;
        nominalShift = nominalShift*dot;
        // Receives methodOneVector, the offset from the most recent candidate calculation or the
        // baseline move if no tilt was tried.
        AddFromPatterns(bestAnnotationConstraint, bestAnnotationConstraint2,
          null, 
          movedist, nominalShift, bestWorstCasePosition, methodOneVector);
        feature.Movement=bestMoveVector;
        // Size can stay changeable only if it already was and the size check passed.
        feature.CanChangeSize = feature.CanChangeSize ? sizeWidthOK : false;
        feature.CanChangeSizeLength = feature.CanChangeSizeLength ? 
          sizeLengthOK : false;
      }
      else
      {
   	    // No orientation search: the actual slot goes through the winning transform, then moves by
   	    // the winning vector.
   	    GdtSimpleClosedSlot closed = theVFeat.Feature as GdtSimpleClosedSlot;
		    GeoClosedSlot nomCS = closed.GetNomClosedSlot();
		    GeoClosedSlot actualSlot=
          closed.GetActClosedSlot().Transform(bestWorstCasePosition);
		    // Length and width come from the actual slot when its size check passed, otherwise
		    // from the doubled half sizes.
		    actualSlot.XYZIJK(actualSlot.Type, actualSlot.X+bestMoveVector.I,
			    actualSlot.Y+bestMoveVector.J, actualSlot.Z+bestMoveVector.K, 
          actualSlot.I, actualSlot.J, actualSlot.K, actualSlot.LongitudeI,
			    actualSlot.LongitudeJ, actualSlot.LongitudeK, 
          (sizeLengthOK ? actualSlot.Length : length*2.0), 
          (sizeWidthOK ? actualSlot.Width : width*2.0));
        feature.CanChangeSize = sizeWidthOK;
        feature.CanChangeSizeLength = sizeLengthOK;
        closed.SetActClosedSlot(actualSlot);
		    GeoUnitVector nomDirNorm = new GeoUnitVector(
          nomCS.I, nomCS.J, nomCS.K);
		    // diameter will not scale
		    // projections will project the reported value on
		    // the normal
		    // if 3D this will project even less
		    double dot = Math.Abs(nomDirNorm.Dot(direction));
		    double dot1 = 1.0-dot*dot;
		    dot = Math.Sqrt(dot1 < 0.0 ? 0.0 : dot1);
		    // Same projection as in the orientation branch: movedist·sqrt(1 − (n·d)²) + dBestDist.
		    movedist = movedist*dot + dBestDist;
        nominalShift = nominalShift*dot;
        AddFromPatterns(bestAnnotationConstraint, bestAnnotationConstraint2,
          null, 
          movedist, nominalShift, bestWorstCasePosition, 
          bestMoveVector);
        feature.Movement=bestMoveVector;
        feature.CanChangeSize = feature.CanChangeSize ? sizeWidthOK : false;
        feature.CanChangeSizeLength = feature.CanChangeSizeLength ? sizeLengthOK : false;
      }
    }

    /// <summary>
    /// This puts the feature at its worst case position using a comp for 
    /// composite tol.
    /// </summary>
    /// <param name="part">Part being computed</param>
    /// <param name="theVFeat">the feature we are changing</param>
    /// <param name="direction">the direction of tolerance evaluation</param>
    /// <param name="movedist">the distance the closed slot moved</param>
    /// <param name="nominalShift">the distance the closed slot moved from
    /// nominal towards the var metric</param>
    void MoveCompPoints(TaPart part,
	    GdtVerifiedFeature theVFeat, 
	    GeoUnitVector direction, 
	    ref double movedist, ref double nominalShift,
	    TaAssemblyFeature feature)
    {
	    GeoTransform bestWorstCasePosition = new GeoTransform();
											    // The return comp orientation

	    double dDistMoved;							// The current distance moved

      GdtAnnotationCollection coplanarControls = new GdtAnnotationCollection();
	    // Collect each distinct profile annotation from the form, X, Y and Z controls; the
	    // Contains check stops one profile that controls several axes from being added twice.
	    GdtAnnotationCollection theProfiles=new GdtAnnotationCollection();
	    for(int c = 0; theVFeat.FormControlled && c < theVFeat.FormControls.Count; c++)
	    {
		    if(theVFeat.FormControls[c] is GdtProfile && !theProfiles.Contains(theVFeat.FormControls[c]))
			    theProfiles.Add(theVFeat.FormControls[c]);
	    }
	    for(int c = 0; theVFeat.XControlled && c < theVFeat.XControls.Count; c++)
	    {
		    if(theVFeat.XControls[c] is GdtProfile && !theProfiles.Contains(theVFeat.XControls[c]))
			    theProfiles.Add(theVFeat.XControls[c]);
	    }
	    for(int c = 0; theVFeat.YControlled && c < theVFeat.YControls.Count; c++)
	    {
		    if(theVFeat.YControls[c] is GdtProfile && !theProfiles.Contains(theVFeat.YControls[c]))
			    theProfiles.Add(theVFeat.YControls[c]);
	    }
	    for(int c = 0; theVFeat.ZControlled && c < theVFeat.ZControls.Count; c++)
	    {
		    if(theVFeat.ZControls[c] is GdtProfile && !theProfiles.Contains(theVFeat.ZControls[c]))
			    theProfiles.Add(theVFeat.ZControls[c]);
	    }
      // dOuterLimit is the smallest outer tolerance and dLimit the smallest inner part (Tolerance
      // − OuterToleranceValue); 0 means unset, so a profile whose value is 0 is replaced by the
      // next one.
      double dOuterLimit=0.0; 
      double dLimit = 0.0;
      GeoTransform outerOutTrans = null, outerInTrans = null;
      double dLimitOut = 0.0, dLimitIn = 0.0;
	    GdtAnnotation innerProf = null, outerProf = null;
	    GeoVector distMoved = new GeoVector();

	    for(int c = 0; c < theProfiles.Count; c++)
	    {
		    // Example: P1 tolerance 0.4, outer 0.1 and P2 tolerance 0.2, outer 0.15 give
		    // dOuterLimit 0.1 from P1 and dLimit 0.05 from P2, each with its own transform.
		    if((theProfiles[c] as GdtProfile).OuterToleranceValue < dOuterLimit || 
          dOuterLimit == 0.0)
		    {
			    dOuterLimit = (theProfiles[c] as GdtProfile).OuterToleranceValue;
          // Transform for the profile setting the outer limit; dLimitOut gets the distance moved,
          // and coplanarControls gathers results from every call.
          outerOutTrans = ComputeTransform(theProfiles[c] as GdtWithDatums, 
            direction, null, null, ref dLimitOut, coplanarControls, 
            _computation.Measurement.DoOrientations);
			    innerProf = theProfiles[c] as GdtProfile;
		    }
		    if((theProfiles[c] as GdtProfile).Tolerance
          - (theProfiles[c] as GdtProfile).OuterToleranceValue < dLimit || dLimit == 0.0)
		    {
			    dLimit = (theProfiles[c] as GdtProfile).Tolerance
            - (theProfiles[c] as GdtProfile).OuterToleranceValue;
          outerInTrans = ComputeTransform(theProfiles[c] as GdtWithDatums, 
            direction, null, null, ref dLimitIn, coplanarControls, 
            _computation.Measurement.DoOrientations);
			    outerProf = theProfiles[c] as GdtProfile;
		    }
		    // Composite profiles also compete using their lower-tier values, with the same
		    // 0-means-unset rule.
		    if(theProfiles[c] is GdtCompositeLineProfile)
		    {
			    if((theProfiles[c] as GdtCompositeLineProfile).OuterToleranceValueLowerTier < dOuterLimit || dOuterLimit == 0.0)
			    {
				    dOuterLimit = (theProfiles[c] as
            GdtCompositeLineProfile).OuterToleranceValueLowerTier;
  				  outerOutTrans = ComputeTransform(theProfiles[c] as GdtWithDatums, 
              direction, null, null, ref dLimitOut, coplanarControls,
              _computation.Measurement.DoOrientations);
				    innerProf = theProfiles[c] as GdtProfile;
			    }
			    if((theProfiles[c] as GdtCompositeLineProfile).ToleranceLowerTier - 
            (theProfiles[c] as GdtCompositeLineProfile).OuterToleranceValueLowerTier < dLimit ||
					    dLimit == 0.0)
			    {
				    dLimit = (theProfiles[c] as GdtCompositeLineProfile).ToleranceLowerTier - 
            (theProfiles[c] as GdtCompositeLineProfile).OuterToleranceValueLowerTier;
				    outerInTrans = ComputeTransform(theProfiles[c] as GdtWithDatums, 
              direction, null, null, ref dLimitIn, coplanarControls, 
              _computation.Measurement.DoOrientations);
				    outerProf = theProfiles[c] as GdtProfile;
			    }
		    }
		    else if(theProfiles[c] is GdtCompositeSurfaceProfile)
		    {
			    if((theProfiles[c] as GdtCompositeSurfaceProfile).OuterToleranceValueLowerTier 
            < dOuterLimit || dOuterLimit == 0.0)
			    {
				    dOuterLimit = (theProfiles[c] as 
            GdtCompositeSurfaceProfile).OuterToleranceValueLowerTier;
				    outerOutTrans = ComputeTransform(theProfiles[c] as GdtWithDatums, 
              direction, null, null, ref dLimitOut, coplanarControls, 
              _computation.Measurement.DoOrientations);
				    innerProf = theProfiles[c] as GdtProfile;
			    }
			    if((theProfiles[c] as GdtCompositeSurfaceProfile).ToleranceLowerTier - 
            (theProfiles[c] as GdtCompositeSurfaceProfile).OuterToleranceValueLowerTier 
            < dLimit || dLimit == 0.0)
			    {
				    dLimit = (theProfiles[c] as GdtCompositeSurfaceProfile).ToleranceLowerTier - 
            (theProfiles[c] as GdtCompositeSurfaceProfile).OuterToleranceValueLowerTier;
				    outerInTrans = 
              ComputeTransform(theProfiles[c] as GdtWithDatums, direction, null, null, 
              ref dLimitIn, coplanarControls, _computation.Measurement.DoOrientations);
				    outerProf = theProfiles[c] as GdtProfile;
			    }
		    }
	    }
	    // The feature's measurement points, each offset and written back through SetCompPts at the
	    // end.
	    CompPtCollection compPts = ((IMeasurePoints)theVFeat.Feature).GetCompPts();
	    bool firstGone=false;
	    bool secondGone = false;
	    for(int t=0;t<compPts.Count;t++)
	    {
		    // Get the moving direction and magnitude of closest dist for each pt
		    CompPt one = compPts[t];
		    GeoUnitVector normalized = one.GetNomNormal();
		    GeoPoint nominal= one.GetNomPoint();
		    // The actual normal is reset to the nominal normal; only the point moves.
		    one.SetActNormal(normalized);
		    // Points facing the evaluation direction move outward by dOuterLimit under the outer
		    // transform; the others move inward by dLimit under the inner one.
		    if(normalized.Dot(direction)>0)
		    {
			    GeoPoint actual = new GeoPoint(nominal.X + normalized.I * dOuterLimit, 
				    nominal.Y + normalized.J * dOuterLimit, 
				    nominal.Z + normalized.K * dOuterLimit);
			    actual = actual.Transform( outerOutTrans );
			    one.SetActPoint(actual);
			    // The first point sets the transform, distMoved and the base movedist.
			    // nominalShift is half the gap between limits, e.g. (0.1 − 0.05)/2 = 0.025.
			    if(t==0)
			    {
				    bestWorstCasePosition = outerOutTrans;
				    dDistMoved = dLimitOut;
				    movedist = dOuterLimit * 
                    Math.Abs(normalized.Dot(direction)) + dDistMoved;
				    nominalShift = (dOuterLimit-dLimit)/2.0;
                // Marks that the first point faced outward; after that, each later outward point
                // resets movedist and nominalShift to 0, and each inward point adds dLimit·|n·d|.
                secondGone = true;
					    distMoved.IJK(normalized.I * dOuterLimit, 
                    normalized.J * dOuterLimit, normalized.K * dOuterLimit);
			    }
			    else if(secondGone)
			    {
				    movedist = 0.0;
				    nominalShift = 0.0;
			    }
			    else 
			    {
				    movedist = movedist + dOuterLimit * 
                    Math.Abs(normalized.Dot(direction));
			    }
		    }
		    else
		    {
			    GeoPoint actual = new GeoPoint(nominal.X - normalized.I * dLimit, 
				    nominal.Y - normalized.J * dLimit, nominal.Z - normalized.K * dLimit);
			    actual = actual.Transform( outerInTrans );
			    one.SetActPoint(actual);
			    if(t == 0)
			    {
				    bestWorstCasePosition = outerInTrans;
				    dDistMoved = dLimitIn;
				    movedist = dLimit * Math.Abs(normalized.Dot(direction)) + dDistMoved;
				    nominalShift = (dOuterLimit-dLimit)/2.0;
				    // Marks that the first point faced inward; after that, each later inward point
				    // resets movedist and nominalShift to 0, and each outward point adds
				    // dOuterLimit·|n·d|.
				    firstGone = true;
				    distMoved.IJK(-normalized.I * dLimit, 
                    -normalized.J * dLimit, -normalized.K * dLimit);
			    }
			    else if(firstGone)
			    {
				    movedist = 0.0;
				    nominalShift = 0.0;
			    }
			    else 
			    {
				    movedist = movedist + dLimit * Math.Abs(normalized.Dot(direction));
			    }
		    }
	    }
      //Orientations don't matter since we are on the process size lines, aka no
		  //size comps
		  AddContributing(innerProf, feature);
		  // Both chosen profiles are recorded, followed by every coplanar control gathered by the
		  // ComputeTransform calls.
		  AddContributing(outerProf, feature);
      for(int a=0;coplanarControls!=null && a<coplanarControls.Count;a++)
		  {
			  AddContributing(coplanarControls[a], feature);
		  }
	    ((IMeasurePoints)theVFeat.Feature).SetCompPts(compPts);
      // The reported vector is the first point's offset along its normal.
      AddFromPatterns(innerProf, outerProf, null, 
        movedist, nominalShift, bestWorstCasePosition, distMoved);
      feature.Movement=distMoved;
    }
    #endregion

    /// <summary>
    /// Flattens the tree depth-first: parts are added as met, and each subassembly after its own
    /// contents. Example: [P1, S{P2}] yields [P1, P2, S].
    /// </summary>
    private void MakeAssemblyArray(TaAssemblyObjectCollection array, 
        TaAssemblyObjectCollection assembly)
    {
      for(int i=0;i<assembly.Count;i++)
      {
        if(assembly[i] is TaPart)
          array.Add(assembly[i]);
        else if(assembly[i] is TaSubAssembly)
        {
          TaSubAssembly sub = assembly[i] as TaSubAssembly;
          MakeAssemblyArray(array, sub.SubParts);
          array.Add(sub);
        }
      }
    }

    /// <summary>
    /// Returns the first part whose feature list holds the feature, recursing into subassemblies;
    /// the loop's comma expression stores each result and stops once one is non-null, and null
    /// comes back when none matches.
    /// </summary>
    private TaPart FindExpandedFeatureComponent(GdtFeature feature, 
      TaAssemblyObject asmobj)
    {
      TaPart found = null;
      if(asmobj is TaPart)
      {
        TaPart part = asmobj as TaPart;
        if(part.Part.Features.Contains(feature))
          found = part;
      }
      else if(asmobj is TaSubAssembly)
      {
        TaSubAssembly sub = asmobj as TaSubAssembly;
        for(int i=0;found==null && i<sub.SubParts.Count;
          found = FindExpandedFeatureComponent(feature, sub.SubParts[i]), i++);
      }
      return found;
    }

    /// <summary>
    /// Resets actual geometry to nominal for every feature of every part under this object; parts
    /// with a null Part are skipped.
    /// </summary>
    private void CreateNominalFeatureForAssemblyObject(TaAssemblyObject
      asmobj)
    {
      if(asmobj is TaPart)
      {
        TaPart part = asmobj as TaPart;
        if(part.Part != null)
        {
          for(int i=0;i<part.Part.Features.Count;i++)
          {
            CopyNominalToActual(part.Part.Features[i]);
          }
        }
      }
      else if(asmobj is TaSubAssembly)
      {
        TaSubAssembly sub = asmobj as TaSubAssembly;
        for(int i=0;i<sub.SubParts.Count;i++)
        {
          CreateNominalFeatureForAssemblyObject(sub.SubParts[i]);
        }
      }
    }


    void CreateActualFeature(TaComputeType type,
	    GdtPart part, GdtVerifiedFeature feature, TaMeasurement measurement,
	    GdtFeatureCollection from, GdtFeatureCollection to)
    {
	    // Only feature.Feature is used: its actual geometry is reset to nominal, and the type,
	    // part, measurement and collections play no part.
	    CopyNominalToActual(feature.Feature);
    }
	}
}
