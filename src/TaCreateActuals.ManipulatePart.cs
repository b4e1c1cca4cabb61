/*
 * Moves one part's features to a minimum or maximum position along a measurement and records the
 * results on the part's assembly features. ManipulatePart is called once per part by
 * ManipulateAssembly. It first moves every feature in the chains leading to the part's from
 * points, then those leading to its to points, calling MoveConstructs after each move and
 * MoveTangents once all moves are done. It then links chains onto their end features, counts chain
 * references, and zeroes the movement of features that RequiredChain does not keep. The donefeats
 * collection records what has moved, and constructs and tangent planes are only touched once all
 * their inputs are in it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PrizMetrik.GdtAnalysis;
using PrizMetrik.GdtAnalysisSupport;
using PrizMetrik.Geometry;
using System.Diagnostics.CodeAnalysis;

namespace SolidWorks.ToleranceAnalysisMinMax
{
    public partial class TaCreateActuals
    {
        /// <summary>
        /// toPoints and fromPoints are the part features found by FindFromTos. The features
        /// collection is this part's result set and receives NominalShift, MovementDistance,
        /// FeatureChain and ChainReferences for each moved feature. fromChainFeatures is the same
        /// collection for every part of the run, so it gathers from-side features across the whole
        /// assembly. Any type other than Maximum follows the Minimum sign rules below.
        /// </summary>
        private void ManipulatePart( TaComputeType type, TaPart part, GdtFeatureCollection toPoints, GdtFeatureCollection fromPoints, TaMeasurement measurement, TaAssemblyFeatureCollection features, GdtFeatureCollection fromChainFeatures )
        {
            // Used once, to pick the reference point that every MoveFeature call of this part
            // shares.
            CentroidPoint centroids = new CentroidPoint();

            // fromPatterns is a field shared with the move helpers, so it is emptied at the start
            // of each part to keep one part's entries out of the next.
            fromPatterns.Clear();

            // The centroid of the first sorted verified feature is computed once and reused for
            // every feature moved in both passes. This assumes the part has at least one sorted
            // feature.
            GeoPoint centroid = centroids.GetPoint(part.SinglePartToleranceVerification.SortedFeatures[0].Feature);
            // donefeats holds every feature already moved. It stops a feature shared by several
            // chains from being moved twice, and it gates MoveConstructs and MoveTangents.
            GdtFeatureCollection donefeats = new GdtFeatureCollection();
            // One chain per from point and per to point, kept in point order for the pairing step
            // after the moves.
            ArrayList fromchains = new ArrayList();
            ArrayList tochains = new ArrayList();
            // isFrom is a field, so the helpers called during the first pass can see that from
            // chains are being moved. It is reset to false before the to pass.
            isFrom = true;

            for (int i = 0; i < fromPoints.Count; i ++)
            {
                // FindFeatureChain gives the part features leading to this point, and they are
                // moved in chain order.
                GdtFeatureCollection chain = FindFeatureChain( part, fromPoints[ i ] );
                fromchains.Add( chain );

                for (int j = 0; j < chain.Count; j ++)
                {
                    // A feature already moved through an earlier chain keeps its first movement.
                    if ( ! donefeats.Contains( chain[ j ] ) )
                    {
                        TaAssemblyFeature move = FindFeature( features, chain[ j ] );
                        // For Maximum, from features are pushed against the measurement direction
                        // and to features along it, so the two sides move apart. For Minimum both
                        // flips are reversed and the sides move toward each other.
                        GeoUnitVector dir = measurement.Direction.Clone() as GeoUnitVector;
                        if (type == TaComputeType.Maximum)
                        {
                            dir.IJK(-dir.I, -dir.J, -dir.K);
                        }

                        double nominalShift = 0.0;
                        // Stored in a field because MoveTangents looks up cylinder assembly
                        // features through it rather than through a parameter.
                        _assyFeatureCollection = features;
                        // MoveFeature returns the distance moved and reports the nominal shift
                        // through the ref argument, which starts at zero for each feature.
                        double distance = MoveFeature(type, part, chain[j], centroid, dir, ref nominalShift, move );
                        move.NominalShift = nominalShift;
                        // The stored sign follows the same flip as the direction. Maximum stores
                        // -distance in the from pass and +distance in the to pass, and Minimum
                        // does the reverse. For example, a returned 0.3 is stored as -0.3 for a
                        // Maximum from move.
                        if (type == TaComputeType.Maximum)
                        {
                            move.MovementDistance = -distance;
                        }
                        else
                        {
                            move.MovementDistance = distance;
                        }
                        // Only from-pass features go into fromChainFeatures.
                        fromChainFeatures.Add( chain[ j ] );
                        donefeats.Add( chain[ j ] );
                        // With addtoDone false, constructs are moved but not recorded as done.
                        // Since donefeats only grows, a construct whose references are complete is
                        // moved again after every later feature.
                        MoveConstructs(false, part, donefeats);
                    }
                }
            }

            // The to pass reuses donefeats, so a feature that lies in both a from chain and a to
            // chain keeps its from movement and is not moved again.
            isFrom = false;
            for (int i = 0; i < toPoints.Count; i ++)
            {
                GdtFeatureCollection chain = FindFeatureChain( part, toPoints[ i ] );
                tochains.Add( chain );

                for (int j = 0; j < chain.Count; j ++)
                {
                    if ( ! donefeats.Contains( chain[ j ] ) )
                    {
                        TaAssemblyFeature move = FindFeature( features, chain[ j ] );
                        GeoUnitVector dir = measurement.Direction.Clone() as GeoUnitVector;
                        // Mirror of the from pass: the direction is reversed for Minimum instead
                        // of Maximum.
                        if (type == TaComputeType.Minimum)
                        {
                            dir.IJK(-dir.I, -dir.J, -dir.K);
                        }
                        double nominalShift = 0.0;
                        double distance = MoveFeature(type, part, chain[j], centroid, dir, ref nominalShift, move );
                        move.NominalShift = nominalShift;
                        if (type == TaComputeType.Maximum)
                        {
                            move.MovementDistance = distance;
                        }
                        else
                        {
                            move.MovementDistance = -distance;
                        }
                        donefeats.Add( chain[ j ] );
                        MoveConstructs(false, part, donefeats);
                    }
                }
            }
            // With addtoDone true, each construct whose references have all moved is added to
            // donefeats. This lets later constructs in the same loop that refer to it proceed, and
            // makes it visible to MoveTangents.
            MoveConstructs(true, part, donefeats);
            // Tangent planes are adjusted last because they need the plane and every tangent
            // cylinder already in donefeats.
            MoveTangents(type, part, donefeats, measurement.Direction);

            // Gathers, over all from/to pairs, the features RequiredChain returns. Chain features
            // left out of it are reset to zero movement at the end.
            GdtFeatureCollection featuresToClear = new GdtFeatureCollection();
            // With no from chains, the to chains are linked on their own in the else branch and
            // nothing is reset.
            if ( fromchains.Count > 0 )
            {
                // Every from chain is paired with every to chain, so two from chains and three to
                // chains give six pairs. If there are no to chains, the inner loop never runs: no
                // chain is linked, and every from feature is zeroed below.
                for ( int j = 0; j < fromchains.Count; j ++ )
                {
                    GdtFeatureCollection from = fromchains[ j ] as GdtFeatureCollection;
                    for ( int i = 0; i < tochains.Count; i ++ )
                    {
                        GdtFeatureCollection to = tochains[ i ] as GdtFeatureCollection;
                        if ( from.Count > 0 )
                        {
                            // The last feature of a from chain gets the chain itself. With several
                            // to chains this assignment repeats with the same value.
                            TaAssemblyFeature assyFeature = FindFeature( features, from[ from.Count - 1 ] );
                            assyFeature.FeatureChain = from;
                            // Each from feature's ChainReferences rises once per pair; the loops
                            // below take it back unless the feature is kept.
                            for ( int k = 0; k < from.Count; k ++ )
                            {
                                TaAssemblyFeature chainFeature = FindFeature( features, from[ k ] );
                                chainFeature.ChainReferences ++;
                            }
                        }
                        // The last feature of a to chain gets a new collection holding the from
                        // chain followed by the to chain, so its chain runs from the from point to
                        // the to point. With several from chains, the pair handled last decides
                        // the content.
                        if ( to.Count > 0 )
                        {
                            TaAssemblyFeature assyFeature = FindFeature( features, to[ to.Count - 1 ] );

                            assyFeature.FeatureChain = new GdtFeatureCollection();
                            for ( int k = 0; k < from.Count; k ++ )
                            {
                                assyFeature.FeatureChain.Add( from[ k ] );
                            }
                            for ( int k = 0; k < to.Count; k ++ )
                            {
                                assyFeature.FeatureChain.Add( to[ k ] );
                            }

                            for ( int k = 0; k < to.Count; k ++ )
                            {
                                TaAssemblyFeature chainFeature = FindFeature( features, to[ k ] );
                                chainFeature.ChainReferences ++;
                            }
                        }

                        // RequiredChain picks the features of this pair that stay relevant along
                        // the measurement direction. Its results are merged into featuresToClear
                        // without duplicates.
                        GdtFeatureCollection required = RequiredChain( from, to, features, measurement.Direction, tochains );
                        for ( int t = 0; t < required.Count; t ++ )
                        {
                            if ( ! featuresToClear.Contains( required[ t ] ) )
                            {
                                featuresToClear.Add( required[ t ] );
                            }
                        }
                        // Counts added for this pair are taken back for features not in
                        // featuresToClear, never below zero. The check sees only features gathered
                        // so far, so a feature that a later pair requires still loses its counts
                        // from earlier pairs.
                        for ( int k = 0; k < from.Count; k ++ )
                        {
                            if ( ! featuresToClear.Contains( from[ k ] ) )
                            {
                                TaAssemblyFeature chainFeature = FindFeature( features, from[ k ] );
                                if ( chainFeature.ChainReferences > 0 )
                                {
                                    chainFeature.ChainReferences --;
                                }
                            }
                        }
                        for ( int k = 0; k < to.Count; k ++ )
                        {
                            if ( ! featuresToClear.Contains( to[ k ] ) )
                            {
                                TaAssemblyFeature chainFeature = FindFeature( features, to[ k ] );
                                if ( chainFeature.ChainReferences > 0 )
                                {
                                    chainFeature.ChainReferences --;
                                }
                            }
                        }
                    }
                }
                // clearFeatures can hold a feature more than once when chains share it; resetting
                // it twice has the same effect.
                GdtFeatureCollection clearFeatures = new GdtFeatureCollection();
                for ( int j=0; j < fromchains.Count; j ++ )
                {
                    GdtFeatureCollection chain = fromchains[ j ] as GdtFeatureCollection;
                    for ( int i=0; i < chain.Count; i ++ )
                    {
                        if ( ! featuresToClear.Contains( chain[ i ] ) )
                        {
                            clearFeatures.Add( chain[ i ] );
                        }
                    }
                }
                for ( int j=0; j < tochains.Count; j ++ )
                {
                    GdtFeatureCollection chain = tochains[ j ] as GdtFeatureCollection;
                    for ( int i=0; i < chain.Count; i ++ )
                    {
                        if ( ! featuresToClear.Contains( chain[ i ] ) )
                        {
                            clearFeatures.Add( chain[ i ] );
                        }
                    }
                }
                // Features not kept by any pair lose the shift and distance recorded in the
                // passes. The null check covers chain features with no matching assembly feature.
                for ( int i=0; i < clearFeatures.Count; i ++ )
                {
                    TaAssemblyFeature feature = FindFeature( features, clearFeatures[ i ] );
                    if ( feature != null )
                    {
                        feature.NominalShift = 0;
                        feature.MovementDistance = 0;
                    }
                }
            }
            else
            {
                // tochains already has the nominal shift and movement distance
                // Just need to assign the feature chains to the last one
                for ( int j = 0; j < tochains.Count; j ++ )
                {
                    GdtFeatureCollection to = tochains[ j ] as GdtFeatureCollection;
                    if ( to.Count > 0 )
                    {
                        // Unlike the paired branch, this only links and counts: no counts are
                        // taken back and no movement is reset.
                        TaAssemblyFeature assyFeature = FindFeature( features, to[ to.Count - 1 ] );

                        assyFeature.FeatureChain = new GdtFeatureCollection();
                        for ( int k = 0; k < to.Count; k ++ )
                        {
                            assyFeature.FeatureChain.Add( to[ k ] );
                        }

                        for ( int k = 0; k < to.Count; k ++ )
                        {
                            TaAssemblyFeature chainFeature = FindFeature( features, to[ k ] );
                            chainFeature.ChainReferences ++;
                        }
                    }
                }
            }


            // Manipulate construct features - afterwards to make sure the wireframe is
            // update before building a bestfit plane
            if ( ManipulateConstructSubFeatures == true )
            {
                // Recomputes actuals for intersect lines, points, planes and bestfit planes in the
                // part's feature order. Intersect circles are not recomputed here.
                foreach (GdtFeature tmp in part.Part.Features)
                {
                    if (tmp is GdtIntersectLine)
                    {
                        GdtIntersectLine intersect = tmp as GdtIntersectLine;
                        intersect.Compute(GdtActualNominal.Actual);
                    }
                    else if (tmp is GdtIntersectPoint)
                    {
                        GdtIntersectPoint intersect = tmp as GdtIntersectPoint;
                        intersect.Compute(GdtActualNominal.Actual);
                    }
                    else if (tmp is GdtIntersectPlane)
                    {
                        GdtIntersectPlane intersect = tmp as GdtIntersectPlane;
                        intersect.Compute(GdtActualNominal.Actual);
                    }
                    else if (tmp is GdtBestfitPlane)
                    {
                        GdtBestfitPlane bestfit = tmp as GdtBestfitPlane;
                        bestfit.Compute(GdtActualNominal.Actual);
                    }
                }
            }
        }

        /// <summary>
        /// Moves each constructed feature of the part whose defining features have all moved, so
        /// constructs follow the features they are built from. It is called after every single move
        /// with addtoDone false and once at the end with addtoDone true.
        /// </summary>
        private void MoveConstructs(bool addtoDone, TaPart part, GdtFeatureCollection donefeats)
        {
            GeoTransform tr;
            foreach( GdtFeature obj in part.Part.Features )
            {
                // Only these five constructed types are considered; every other feature is left
                // alone.
                if ( obj is GdtIntersectCircle
                    || obj is GdtIntersectLine
                    || obj is GdtIntersectPoint
                    || obj is GdtIntersectPlane
                    || obj is GdtBestfitPlane )
                {
                    GdtPersistancePairCollection features = new GdtPersistancePairCollection();
                    // ReferencedFeatures fills and returns the pairs naming the features the
                    // construct is built from.
                    features = obj.ReferencedFeatures(features);
                    bool goahead = true;
                    // A construct proceeds only when each referenced feature is already in
                    // donefeats. A construct with no references always proceeds.
                    foreach (GdtPersistancePair t in features)
                    {
                        if (!donefeats.Contains(t.NamedObject as GdtFeature))
                        {
                            goahead = false;
                            break;
                        }
                    }

                    if (goahead)
                    {
                        // Adding while walking the feature list lets a construct that appears
                        // later in the list and refers to this one proceed in the same call.
                        if(addtoDone)
                            donefeats.Add(obj);

                        if (obj is GdtIntersectLine)
                        {
                            GdtIntersectLine line = obj as GdtIntersectLine;
                            GdtFeature feature1 = line.GetPlaneFeature1().Feature;
                            GdtFeature feature2 = line.GetPlaneFeature2().Feature;

                            // Intersect lines move only when both defining features are simple
                            // planes. The helper runs twice with the features swapped, so each
                            // plane is passed first once.
                            if (feature1 is GdtSimplePlane && feature2 is GdtSimplePlane)
                            {
                                MoveConstructedIntersectLine(part, line, feature1, feature2);
                                MoveConstructedIntersectLine(part, line, feature2, feature1);
                            }
                        }
                        else if (obj is GdtIntersectPoint)
                        {
                            GdtIntersectPoint point = obj as GdtIntersectPoint;
                            GdtFeature feature1 = point.GetFeature1().Feature;
                            GdtFeature feature2 = point.GetFeature2().Feature;

                            // Points and planes also run with both orders of their two defining
                            // features, but with no type check on those features.
                            MoveConstructedIntersectPoint(part, point, feature1, feature2);
                            MoveConstructedIntersectPoint(part, point, feature2, feature1);
                        }
                        else if (obj is GdtIntersectPlane)
                        {
                            GdtIntersectPlane plane = obj as GdtIntersectPlane;
                            GdtFeature feature1 = plane.GetFeature1().Feature;
                            GdtFeature feature2 = plane.GetFeature2().Feature;


                            MoveConstructedIntersectPlane(part, plane, feature1, feature2);
                            MoveConstructedIntersectPlane(part, plane, feature2, feature1);
                        }
                        else if (obj is GdtBestfitPlane)
                        {
                            GdtBestfitPlane plane = obj as GdtBestfitPlane;

                            // A bestfit plane is moved once per sub-feature, in sub-feature order.
                            foreach (GdtAppliedFeature af in plane.GetSubFeatures())
                            {
                                MoveConstructedBestfitPlane(part, plane, af.Feature, out tr);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Repositions planes held only by tangency controls against the cylinders they touch. For
        /// a single tangent cylinder, the plane is shifted to it, and the cylinder's size may be
        /// fixed to whichever limit gives the wanted extreme distance. For several cylinders, the
        /// plane is refit through offset cylinder end points. It reads cylinder assembly features
        /// through _assyFeatureCollection and measures with the computation engine's in-process
        /// distance.
        /// </summary>
        private void MoveTangents(TaComputeType type, TaPart part, GdtFeatureCollection donefeats, GeoUnitVector direction)
        {
            foreach (GdtFeature obj in part.Part.Features)
            {
                // Only planes whose Z controls are all tangencies are handled; a single
                // non-tangency control skips the plane entirely.
                if (obj is GdtPlane)
                {
                    GdtVerifiedFeature vfeat = part.SinglePartToleranceVerification.SortedFeatures[obj];
                    if (vfeat.ZControlled)
                    {
                        bool notTangency = false;
                        GdtFeatureCollection tangents = new GdtFeatureCollection();
                        int numControls = 0;
                        // For each tangency, the feature on the other end is collected: the
                        // controlled feature when this plane is not it, otherwise the origin
                        // feature. A tangency whose two ends are both this plane adds nothing.
                        foreach (GdtAnnotation ann in vfeat.ZControls)
                        {
                            if (!(ann is GdtTangency))
                            {
                                notTangency = true;
                                break;
                            }
                            else
                            {
                                numControls++;
                                GdtTangency tan = ann as GdtTangency;
                                if (!(obj.Equals(tan.Feature)))
                                {
                                    tangents.Add(tan.Feature);
                                }
                                else if (!(obj.Equals(tan.OriginFeature)))
                                {
                                    tangents.Add(tan.OriginFeature);
                                }
                            }
                        }
                        if (notTangency == false)
                        {
                            // The plane itself and every tangent feature must have moved. With no
                            // Z controls the tangent list is empty, and neither branch below runs.
                            bool goahead = donefeats.Contains(obj);
                            foreach (GdtFeature feat in tangents)
                            {
                                if (!donefeats.Contains(feat))
                                {
                                    goahead = false;
                                    break;
                                }
                            }

                            if (goahead)
                            {
                                GdtPlane plane = obj as GdtPlane;

                                if (tangents.Count.Equals(1))
                                {
                                    // The single tangent feature is treated as a simple cylinder.
                                    GdtCylinder cyl = tangents[0] as GdtCylinder;
                                    GeoPlane nomplane = (plane as GdtSimplePlane).GetNomPlane();
                                    GeoCylinder nomcyl = (cyl as GdtSimpleCylinder).GetNomCylinder();
                                    // normalCheck records which side of the nominal plane the
                                    // nominal cylinder axis point lies on, from the sign of its
                                    // dot product with the plane normal. It picks the sign of
                                    // every plane shift below.
                                    GeoVector check1 = new GeoVector(new GeoPoint(nomcyl.X, nomcyl.Y, nomcyl.Z), new GeoPoint(nomplane.X, nomplane.Y, nomplane.Z));
                                    bool normalCheck = (check1.Dot(new GeoVector(nomplane.I, nomplane.J, nomplane.K)) > 0);

                                    GeoPlane act = (plane as GdtSimplePlane).GetActPlane();
                                    // The cylinder's assembly feature is found through the field
                                    // set by ManipulatePart, and its CanChangeSize flag picks the
                                    // branch below.
                                    TaAssemblyFeature assyFeat1 = FindFeature(_assyFeatureCollection, cyl);

                                    GeoCylinder actCyl = (cyl as GdtSimpleCylinder).GetActCylinder();
                                    double distToCycAxis = act.Distance(new GeoPoint(actCyl.X, actCyl.Y, actCyl.Z));

                                    // A fixed-size cylinder only drags the plane along its own
                                    // normal, by the gap between the radius and the axis distance.
                                    // For example, R = 5 and a distance of 7 give a shift of -2
                                    // when normalCheck is true and +2 when it is false.
                                    if (assyFeat1.CanChangeSize == false)
                                    {
                                        double distanceToMove = (normalCheck == true) ? actCyl.R - distToCycAxis : distToCycAxis - actCyl.R;
                                        act.XYZIJK(act.X + act.I * distanceToMove,
                                                   act.Y + act.J * distanceToMove,
                                                   act.Z + act.K * distanceToMove,
                                                   act.I, act.J, act.K);
                                        (plane as GdtSimplePlane).SetActPlane(act);
                                    }
                                    else
                                    {
                                        // A cylinder that can still change size is tried at both
                                        // limits, measuring the in-process distance each time. The
                                        // original radius is kept for the tie case.
                                        double origRadius = actCyl.R;

                                        _computation.ComputeInprocessDistance(type, part, assyFeat1, new GeoTransform(), direction);
                                        // MaximumSize and MinimumSize are treated as diameters and
                                        // halved to radii. Each trial shifts the plane from its
                                        // current position, writes plane and cylinder back, and
                                        // refreshes the tangent intersect line before measuring.
                                        actCyl.XYZIJKR(actCyl.X, actCyl.Y, actCyl.Z, actCyl.I, actCyl.J, actCyl.K, (assyFeat1.MaximumSize / 2));
                                        distToCycAxis = act.Distance(new GeoPoint(actCyl.X, actCyl.Y, actCyl.Z));
                                        double distanceToMove = (normalCheck == true) ? actCyl.R - distToCycAxis : distToCycAxis - actCyl.R;
                                        act.XYZIJK(act.X + act.I * distanceToMove,
                                           act.Y + act.J * distanceToMove,
                                           act.Z + act.K * distanceToMove,
                                           act.I, act.J, act.K);
                                        (plane as GdtSimplePlane).SetActPlane(act);
                                        (cyl as GdtSimpleCylinder).SetActCylinder(actCyl);
                                        UpdateTangentIntersectLine(plane, cyl);
                                        double distMax = _computation.ComputeInprocessDistance(type, part, assyFeat1, new GeoTransform(), direction);

                                        actCyl.XYZIJKR(actCyl.X, actCyl.Y, actCyl.Z, actCyl.I, actCyl.J, actCyl.K, (assyFeat1.MinimumSize / 2));
                                        distToCycAxis = act.Distance(new GeoPoint(actCyl.X, actCyl.Y, actCyl.Z));
                                        distanceToMove = (normalCheck == true) ? actCyl.R - distToCycAxis : distToCycAxis - actCyl.R;
                                        act.XYZIJK(act.X + act.I * distanceToMove,
                                           act.Y + act.J * distanceToMove,
                                           act.Z + act.K * distanceToMove,
                                           act.I, act.J, act.K);
                                        (plane as GdtSimplePlane).SetActPlane(act);
                                        (cyl as GdtSimpleCylinder).SetActCylinder(actCyl);
                                        UpdateTangentIntersectLine(plane, cyl);
                                        double distMin = _computation.ComputeInprocessDistance(type, part, assyFeat1, new GeoTransform(), direction);

                                        // The size is now fixed at the minimum tried last. The
                                        // branches below either keep it, switch to the maximum, or
                                        // undo the fix.
                                        assyFeat1.CanChangeSize = false;
                                        assyFeat1.EvaluatedSize = actCyl.R * 2;
                                        // Equal distances mean size does not change the
                                        // measurement. The original radius is restored, the
                                        // cylinder stays free to change size, and EvaluatedSize
                                        // returns to 0.
                                        if (distMax.Equals(distMin))
                                        {
                                            // No difference, move it to nominal
                                            actCyl.XYZIJKR(actCyl.X, actCyl.Y, actCyl.Z, actCyl.I, actCyl.J, actCyl.K, (origRadius));
                                            distToCycAxis = act.Distance(new GeoPoint(actCyl.X, actCyl.Y, actCyl.Z));
                                            distanceToMove = (normalCheck == true) ? actCyl.R - distToCycAxis : distToCycAxis - actCyl.R;
                                            act.XYZIJK(act.X + act.I * distanceToMove,
                                                act.Y + act.J * distanceToMove,
                                                act.Z + act.K * distanceToMove,
                                                act.I, act.J, act.K);
                                            (plane as GdtSimplePlane).SetActPlane(act);
                                            (cyl as GdtSimpleCylinder).SetActCylinder(actCyl);
                                            assyFeat1.CanChangeSize = true;
                                            assyFeat1.EvaluatedSize = 0;
                                        }
                                        else
                                        {
                                            // Set size based on distances
                                            if ((type.Equals(TaComputeType.Maximum) && distMax > distMin) || (type.Equals(TaComputeType.Minimum) && distMin > distMax))
                                            {
                                                actCyl.XYZIJKR(actCyl.X, actCyl.Y, actCyl.Z, actCyl.I, actCyl.J, actCyl.K, assyFeat1.MaximumSize / 2);
                                                distToCycAxis = act.Distance(new GeoPoint(actCyl.X, actCyl.Y, actCyl.Z));
                                                distanceToMove = (normalCheck == true) ? actCyl.R - distToCycAxis : distToCycAxis - actCyl.R;
                                                act.XYZIJK(act.X + act.I * distanceToMove,
                                                    act.Y + act.J * distanceToMove,
                                                    act.Z + act.K * distanceToMove,
                                                    act.I, act.J, act.K);
                                                (plane as GdtSimplePlane).SetActPlane(act);
                                                (cyl as GdtSimpleCylinder).SetActCylinder(actCyl);
                                                assyFeat1.EvaluatedSize = actCyl.R * 2;
                                            }

                                            // After the size is chosen, a cylinder with both X and
                                            // Y controls is checked for a tangency to another
                                            // plane.
                                            GdtVerifiedFeature feature = part.SinglePartToleranceVerification.SortedFeatures[(GdtFeature)cyl];
                                            if (feature != null && feature.XControls.Count > 0 && feature.YControls.Count > 0)
                                            {
                                                List<GdtTangency> tangentControls = new List<GdtTangency>();
                                                // A tangency is taken from a control list only when
                                                // that list has exactly one entry, and the same
                                                // tangency is not added twice.
                                                if (feature.XControls.Count.Equals(1))
                                                {
                                                    if ((feature.XControls[0] is GdtTangency) && !tangentControls.Contains(feature.XControls[0] as GdtTangency))
                                                    {
                                                        tangentControls.Add(feature.XControls[0] as GdtTangency);
                                                    }
                                                }
                                                if (feature.YControls.Count.Equals(1))
                                                {
                                                    if ((feature.YControls[0] is GdtTangency) && !tangentControls.Contains(feature.YControls[0] as GdtTangency))
                                                    {
                                                        tangentControls.Add(feature.YControls[0] as GdtTangency);
                                                    }
                                                }

                                                if (tangentControls.Count.Equals(1))
                                                {
                                                    // Only one of the cylinders is in a tangency control
                                                    // OK to set up the other cylinder
                                                    GdtPlane otherPlane = null;
                                                    // The other plane is whichever end of the tangency
                                                    // is not this cylinder. If that end is not a plane,
                                                    // otherPlane stays null and nothing moves.
                                                    if (cyl.Equals(tangentControls[0].Feature))
                                                    {
                                                        otherPlane = tangentControls[0].OriginFeature as GdtPlane;
                                                    }
                                                    else if (cyl.Equals(tangentControls[0].OriginFeature))
                                                    {
                                                        otherPlane = tangentControls[0].Feature as GdtPlane;
                                                    }

                                                    if (otherPlane != null)
                                                    {
                                                        double solidRadius = actCyl.R;
                                                        act = (otherPlane as GdtSimplePlane).GetActPlane();
                                                        // Gap between the other plane and the cylinder
                                                        // surface: the axis distance minus the radius.
                                                        double distToPlane = act.Distance(new GeoPoint(actCyl.X, actCyl.Y, actCyl.Z)) - solidRadius;

                                                        // The axis is shifted along that plane's normal by
                                                        // the gap, keeping radius and axis direction. For
                                                        // example, an axis distance of 8 and a radius of 5
                                                        // give a shift of 3 along the normal.
                                                        actCyl.XYZIJKR(actCyl.X + act.I * distToPlane,
                                                            actCyl.Y + act.J * distToPlane,
                                                            actCyl.Z + act.K * distToPlane,
                                                            actCyl.I, actCyl.J, actCyl.K, actCyl.R);
                                                        (cyl as GdtSimpleCylinder).SetActCylinder(actCyl);
                                                    }
                                                }
                                            }
                                        }

                                    }
                                    // CanChangeSize is false for a fixed cylinder or after a size
                                    // was chosen, so the intersect line is refreshed for the final
                                    // plane. In the tie case it is true again and this update is
                                    // skipped.
                                    if (assyFeat1.CanChangeSize == false)
                                        UpdateTangentIntersectLine(plane, cyl);
                                }
                                else if (tangents.Count > 1)
                                {
                                    // With several tangent cylinders the plane is refit. Each
                                    // cylinder gives its two end points offset by its radius along
                                    // the nominal plane normal, so two cylinders give four points
                                    // for the least-squares fit.
                                    GeoPointCollection actPts = new GeoPointCollection();
                                    GeoPlane nomplane = (plane as GdtSimplePlane).GetNomPlane();
                                    // Each tangent is taken as a cylinder; null entries are
                                    // skipped and add no points.
                                    foreach (GdtCylinder cylinder in tangents)
                                    {
                                        if (cylinder != null)
                                        {
                                            TaAssemblyFeature tempAssyFeat = FindFeature(_assyFeatureCollection, cylinder);

                                            GeoCylinder nomcyl = (cylinder as GdtSimpleCylinder).GetNomCylinder();
                                            GeoVector check1 = new GeoVector(new GeoPoint(nomcyl.X, nomcyl.Y, nomcyl.Z), new GeoPoint(nomplane.X, nomplane.Y, nomplane.Z));
                                            bool normalCheck = (check1.Dot(new GeoVector(nomplane.I, nomplane.J, nomplane.K)) > 0);
                                            double solidRadius = 0;
                                            GeoPoint pt1 = null;
                                            GeoPoint pt2 = null;

                                            GeoPoint otherCenter = null;
                                            GeoPoint center = null;
                                            GeoUnitVector axis = null;

                                            // Sets solid radius, end points of xylinder, and center point of cylinder
                                            SizeOfCylinder(cylinder, false, 0, ref center, ref axis, ref solidRadius, ref pt1, ref pt2);
                                            GeoCylinder actcyl = (cylinder as GdtSimpleCylinder).GetActCylinder();

                                            // A fixed-size cylinder contributes its end points
                                            // offset by its actual radius, with no size
                                            // evaluation.
                                            if (tempAssyFeat.CanChangeSize == false)
                                            {
                                                double r = actcyl.R;
                                                pt1.XYZ(pt1.X + nomplane.I * r,
                                                        pt1.Y + nomplane.J * r,
                                                        pt1.Z + nomplane.K * r);
                                                pt2.XYZ(pt2.X + nomplane.I * r,
                                                        pt2.Y + nomplane.J * r,
                                                        pt2.Z + nomplane.K * r);
                                                actPts.Add(pt1);
                                                actPts.Add(pt2);
                                            }
                                            else
                                            {
                                                // Evaluated as in the single case, but the nominal
                                                // plane object is the one shifted and written as the
                                                // actual plane. Because nomplane is shared by this
                                                // loop, its shifts carry over to the next cylinder.
                                                double origRadius = actcyl.R;

                                                _computation.ComputeInprocessDistance(type, part, tempAssyFeat, new GeoTransform(), direction);
                                                actcyl.XYZIJKR(actcyl.X, actcyl.Y, actcyl.Z, actcyl.I, actcyl.J, actcyl.K, (tempAssyFeat.MaximumSize / 2));
                                                double distToCycAxis = nomplane.Distance(new GeoPoint(actcyl.X, actcyl.Y, actcyl.Z));

                                                double distanceToMove = (normalCheck == true) ? actcyl.R - distToCycAxis : distToCycAxis - actcyl.R;
                                                nomplane.XYZIJK(nomplane.X + nomplane.I * distanceToMove,
                                                   nomplane.Y + nomplane.J * distanceToMove,
                                                   nomplane.Z + nomplane.K * distanceToMove,
                                                   nomplane.I, nomplane.J, nomplane.K);
                                                (plane as GdtSimplePlane).SetActPlane(nomplane);
                                                (cylinder as GdtSimpleCylinder).SetActCylinder(actcyl);
                                                double distMax = _computation.ComputeInprocessDistance(type, part, tempAssyFeat, new GeoTransform(), direction);

                                                actcyl.XYZIJKR(actcyl.X, actcyl.Y, actcyl.Z, actcyl.I, actcyl.J, actcyl.K, (tempAssyFeat.MinimumSize / 2));
                                                distToCycAxis = nomplane.Distance(new GeoPoint(actcyl.X, actcyl.Y, actcyl.Z));

                                                distanceToMove = (normalCheck == true) ? actcyl.R - distToCycAxis : distToCycAxis - actcyl.R;
                                                nomplane.XYZIJK(nomplane.X + nomplane.I * distanceToMove,
                                                   nomplane.Y + nomplane.J * distanceToMove,
                                                   nomplane.Z + nomplane.K * distanceToMove,
                                                   nomplane.I, nomplane.J, nomplane.K);
                                                (plane as GdtSimplePlane).SetActPlane(nomplane);
                                                (cylinder as GdtSimpleCylinder).SetActCylinder(actcyl);
                                                double distMin = _computation.ComputeInprocessDistance(type, part, tempAssyFeat, new GeoTransform(), direction);

                                                tempAssyFeat.CanChangeSize = false;
                                                tempAssyFeat.EvaluatedSize = actcyl.R * 2;
                                                // Same size choice as the single case. Here only the
                                                // cylinder is written back when the maximum is
                                                // chosen or a tie restores the original radius,
                                                // while nomplane is still shifted for the end points
                                                // below.
                                                if ((type.Equals(TaComputeType.Maximum) && distMax > distMin) || (type.Equals(TaComputeType.Minimum) && distMin > distMax))
                                                {
                                                    // Set size based on distances
                                                    actcyl.XYZIJKR(actcyl.X, actcyl.Y, actcyl.Z, actcyl.I, actcyl.J, actcyl.K, tempAssyFeat.MaximumSize / 2);
                                                    distToCycAxis = nomplane.Distance(new GeoPoint(actcyl.X, actcyl.Y, actcyl.Z));
                                                    distanceToMove = (normalCheck == true) ? actcyl.R - distToCycAxis : distToCycAxis - actcyl.R;
                                                    nomplane.XYZIJK(nomplane.X + nomplane.I * distanceToMove,
                                                        nomplane.Y + nomplane.J * distanceToMove,
                                                        nomplane.Z + nomplane.K * distanceToMove,
                                                        nomplane.I, nomplane.J, nomplane.K);
                                                    (cylinder as GdtSimpleCylinder).SetActCylinder(actcyl);
                                                    tempAssyFeat.EvaluatedSize = actcyl.R * 2;
                                                }
                                                else if (distMax.Equals(distMin))
                                                {
                                                    // No difference, move it to nominal
                                                    actcyl.XYZIJKR(actcyl.X, actcyl.Y, actcyl.Z, actcyl.I, actcyl.J, actcyl.K, (origRadius));
                                                    distToCycAxis = nomplane.Distance(new GeoPoint(actcyl.X, actcyl.Y, actcyl.Z));
                                                    distanceToMove = (normalCheck == true) ? actcyl.R - distToCycAxis : distToCycAxis - actcyl.R;
                                                    nomplane.XYZIJK(nomplane.X + nomplane.I * distanceToMove,
                                                        nomplane.Y + nomplane.J * distanceToMove,
                                                        nomplane.Z + nomplane.K * distanceToMove,
                                                        nomplane.I, nomplane.J, nomplane.K);
                                                    (cylinder as GdtSimpleCylinder).SetActCylinder(actcyl);
                                                    // In a tie the cylinder stays free to change size,
                                                    // and EvaluatedSize returns to 0.
                                                    tempAssyFeat.CanChangeSize = true;
                                                    tempAssyFeat.EvaluatedSize = 0;
                                                }

                                                // Reset the end points of the cylinders
                                                distanceToMove = actcyl.R;
                                                // The offset uses the radius finally chosen above,
                                                // so the fitted plane follows the evaluated size.
                                                pt1.XYZ(pt1.X + nomplane.I * distanceToMove,
                                                        pt1.Y + nomplane.J * distanceToMove,
                                                        pt1.Z + nomplane.K * distanceToMove);
                                                pt2.XYZ(pt2.X + nomplane.I * distanceToMove,
                                                        pt2.Y + nomplane.J * distanceToMove,
                                                        pt2.Z + nomplane.K * distanceToMove);
                                                actPts.Add(pt1);
                                                actPts.Add(pt2);
                                            }
                                        }
                                    }

                                    // Do a least squares of the cylinder end points
                                    GeoPlane result = new GeoPlane();
                                    LeastSquares ls = new LeastSquares();
                                    // ls.Plane writes the fit into result, and its IsValid flag
                                    // decides whether the fit can be used.
                                    ls.Plane(actPts, result);

                                    if (result.IsValid)
                                    {
                                        (plane as GdtSimplePlane).SetActPlane(result);
                                    }
                                    else
                                    {
                                        // When the fit is invalid, the plane is instead shifted
                                        // against the first tangent cylinder alone, as in the
                                        // fixed-size single case, with no size evaluation.
                                        GdtCylinder cyl = tangents[0] as GdtCylinder;

                                        nomplane = (plane as GdtSimplePlane).GetNomPlane();
                                        GeoCylinder nomcyl = (cyl as GdtSimpleCylinder).GetNomCylinder();
                                        GeoVector check1 = new GeoVector(new GeoPoint(nomcyl.X, nomcyl.Y, nomcyl.Z), new GeoPoint(nomplane.X, nomplane.Y, nomplane.Z));
                                        bool normalCheck = (check1.Dot(new GeoVector(nomplane.I, nomplane.J, nomplane.K)) > 0);

                                        GeoPlane act = (plane as GdtSimplePlane).GetActPlane();
                                        GeoCylinder actCyl = (cyl as GdtSimpleCylinder).GetActCylinder();
                                        double distToCycAxis = act.Distance(new GeoPoint(actCyl.X, actCyl.Y, actCyl.Z));

                                        double distanceToMove = (normalCheck == true) ? actCyl.R - distToCycAxis : distToCycAxis - actCyl.R;
                                        act.XYZIJK(act.X + act.I * distanceToMove,
                                                   act.Y + act.J * distanceToMove,
                                                   act.Z + act.K * distanceToMove,
                                                   act.I, act.J, act.K);
                                        (plane as GdtSimplePlane).SetActPlane(act);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
