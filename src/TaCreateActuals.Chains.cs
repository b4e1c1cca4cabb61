/*
 * Builds and trims the feature chains used in an assembly tolerance stack. FindFeatureChain
 * follows a part feature through ExplodeFeature to everything it depends on: datums of its
 * annotations, referenced features, compound parents and, when enabled, construction features. It
 * then returns that set in the order of the part's SortedFeatures. RequiredChain takes two such
 * ordered chains, finds their deepest common feature, and keeps only the features after it that
 * still matter along the stack direction. TaAssemblyFeatureCollection is shared state: FindFeature
 * grows it on demand, and RequiredChain can overwrite MovementDistance values in it when two
 * chains meet at a pattern.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using PrizMetrik.Geometry;
using PrizMetrik.GdtAnalysisSupport;
using System.Diagnostics.CodeAnalysis;
using PrizMetrik.GdtAnalysis;

namespace SolidWorks.ToleranceAnalysisMinMax
{
    public partial class TaCreateActuals
    {

        /// <summary>
        /// Returns the features that must stay in the stack when chains `from` and `to` are joined.
        /// It finds their deepest shared feature, keeps what follows it in each chain, and handles
        /// a shared pattern specially. If the chains share nothing, only the last feature of each
        /// is kept.
        /// </summary>
        private GdtFeatureCollection RequiredChain(GdtFeatureCollection from, GdtFeatureCollection to, TaAssemblyFeatureCollection features, GeoUnitVector direction, ArrayList toChain)
        {
            GdtFeatureCollection newChain = new GdtFeatureCollection();
            // Set once a usable common feature is found; both search loops stop on it.
            Boolean commonFoundFlag = false;
            int fromMatchIndex = 0;
            int toMatchIndex = 0;

            // Scans both chains from the end, so the match with the highest `from` index wins,
            // then the highest `to` index. Example: with from = [A,B,C] and to = [A,B,D], B is
            // found before A, so fromMatchIndex = toMatchIndex = 1.
            for (int fIndex = from.Count - 1; commonFoundFlag == false && fIndex >= 0; fIndex--)
            {
                for (int tIndex = to.Count - 1; commonFoundFlag == false && tIndex >= 0; tIndex--)
                {
                    if (from[fIndex].Equals(to[tIndex]))
                    {
                        // An equal feature is accepted unless both chains also hold some of its
                        // compound sub features. If both carry the subs, the search moves on to a
                        // shallower match.
                        if (!CompoundSubsExist(from, fIndex) || !CompoundSubsExist(to, tIndex))
                        {
                            commonFoundFlag = true;
                            fromMatchIndex = fIndex;
                            toMatchIndex = tIndex;
                        }
                    }
                }
            }
            // One CentroidPoint helper serves every nominal-versus-actual centroid and axis query
            // below.
            CentroidPoint centroidPoint = new CentroidPoint();
            if (commonFoundFlag)
            {
                // Walks `from` after the match. Non-last elements may be dropped by the projection
                // test, while the last element is always kept.
                for (int a = fromMatchIndex + 1; a < from.Count; a++)
                {
                    if (a < from.Count - 1)
                    {
                        // The lookup uses the last feature of the chain, not from[a]. FindFeature
                        // appends a new entry when the feature is not yet in `features`, so this
                        // call can grow the shared collection.
                        TaAssemblyFeature con = FindFeature(features, from[from.Count - 1]);
                        if (con != null)
                        {
                            double constraintDist = Math.Abs(con.MovementDistance);
                            // For patterns and compound features the centroid test is skipped, and
                            // from[a] is kept together with any of its compound subs that are in
                            // `from`.
                            if (con.Feature is GdtPattern || con.Feature is GdtCompoundWidth || con.Feature is GdtCompoundNotch || con.Feature is GdtCompoundClosedSlot3D || con.Feature is GdtCompoundWedge)
                            {
                                newChain.Add(from[a]);
                                RequiredCompoundSubs(newChain, from, a);
                            }
                            else
                            {
                                // The offset between nominal and actual centroid of the end
                                // feature, projected onto the stack direction, is compared with
                                // its absolute movement distance.
                                GeoPoint cen = centroidPoint.GetPoint(con.Feature);
                                GeoVector cenDist = new GeoVector(centroidPoint.GetNomPoint(con.Feature), cen);
                                double dProj = Math.Abs(cenDist.Dot(new GeoVector(direction.I, direction.J, direction.K)));
                                // If the movement is fully explained along the direction, the
                                // intermediate features are skipped. Example: from.Count = 5,
                                // match at 1, test true at a = 2. Then a becomes 4 and only
                                // from[4] is added; the loop's increment ends it, so from[3] is
                                // never visited.
                                if (Math.Abs(constraintDist - dProj) < 0.000001)
                                {
                                    // Setting the loop variable here both selects the last element
                                    // and ends the loop after this pass.
                                    a = from.Count - 1;
                                    newChain.Add(from[a]);
                                }
                                else
                                {
                                    newChain.Add(from[a]);
                                }
                            }
                        }
                    }
                    else
                    {
                        // The last element of the chain is always added, along with its compound
                        // subs present in `from`.
                        newChain.Add(from[a]);
                        RequiredCompoundSubs(newChain, from, a);
                    }
                }
                // Same trimming for the `to` chain. Its type list is wider than the `from` loop's.
                for (int a = toMatchIndex + 1; a < to.Count; a++)
                {
                    {
                        if (a < to.Count - 1)
                        {
                            TaAssemblyFeature con = FindFeature(features, to[to.Count - 1]);
                            if (con != null)
                            {
                                double constraintDist = Math.Abs(con.MovementDistance);
                                // Unlike the `from` loop, intersection lines, planes and points
                                // and best-fit planes also skip the centroid test.
                                // RequiredCompoundSubs handles their sub features.
                                if (con.Feature is GdtPattern || con.Feature is GdtCompoundWidth || con.Feature is GdtCompoundWedge || con.Feature is GdtCompoundNotch || con.Feature is GdtCompoundClosedSlot3D ||
                                    con.Feature is GdtIntersectLine || con.Feature is GdtIntersectPlane || con.Feature is GdtIntersectPoint || con.Feature is GdtBestfitPlane)
                                {
                                    newChain.Add(to[a]);
                                    RequiredCompoundSubs(newChain, to, a);
                                }
                                else
                                {
                                    GeoPoint cen = centroidPoint.GetPoint(con.Feature);
                                    GeoVector cenDist = new GeoVector(centroidPoint.GetNomPoint(con.Feature), cen);
                                    double dProj = Math.Abs(cenDist.Dot(new GeoVector(direction.I, direction.J, direction.K)));
                                    if (Math.Abs(constraintDist - dProj) < 0.000001)
                                    {
                                        a = to.Count - 1;
                                        newChain.Add(to[a]);
                                    }
                                    else {
                                        newChain.Add(to[a]);
                                    }
                                }
                            }
                        }
                        else
                        {
                            newChain.Add(to[a]);
                            RequiredCompoundSubs(newChain, to, a);
                        }
                    }
                }
                // Extra step when the shared feature is a pattern that is not at the start of
                // either chain. Index 0 is excluded because the features just before the match are
                // read below.
                if (fromMatchIndex > 0 && toMatchIndex > 0 && ((from[fromMatchIndex] is GdtPattern)) && ((to[toMatchIndex]).Equals(from[fromMatchIndex])))
                {
                    // The flag stays true only if no other chain in toChain shares a pre-match
                    // `from` feature whose axis has a non-negligible component along the
                    // direction.
                    Boolean flag = true;
                    for (int i = 0; flag && i < toChain.Count; i++)
                    {
                        // The chain equal to `to` itself is skipped; only the other chains in
                        // toChain are checked.
                        if (!(toChain[i].Equals(to)))
                        {
                            GdtFeatureCollection vals = toChain[i] as GdtFeatureCollection;
                            for (int j = 0; flag && j < vals.Count; j++)
                            {
                                for (int k = 0; flag && k < fromMatchIndex; k++)
                                {
                                    if ((vals[j]).Equals(from[k]))
                                    {
                                        GeoUnitVector v = centroidPoint.GetVector(from[k]);
                                        // A null axis from GetVector never clears the flag.
                                        // Otherwise any absolute dot product above the small
                                        // threshold does.
                                        if (v != null && (Math.Abs(v.Dot(direction)) > 0.00015230484360876083))
                                        {
                                            flag = false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    Boolean found = false;
                    // The pattern must also appear in the fromPatterns member before movement is
                    // redistributed. Only the first matching entry is used.
                    for (int j = 0; flag && !found && j < fromPatterns.Count; j++)
                    {
                        if ((fromPatterns[j].Feature).Equals(from[fromMatchIndex]))
                        {
                            found = true;
                            // The features just before the shared pattern in each chain are looked
                            // up, and FindFeature creates them in `features` if absent.
                            TaAssemblyFeature constraintFrom = FindFeature(features, from[fromMatchIndex - 1]);
                            TaAssemblyFeature constraintTo = FindFeature(features, to[toMatchIndex - 1]);
                            GeoVector v = new GeoVector();
                            // If either movement is null, v stays the default-constructed
                            // GeoVector, and its length is used as is.
                            if (constraintFrom.Movement != null && constraintTo.Movement != null)
                                v = new GeoVector(constraintFrom.Movement.I - constraintTo.Movement.I, constraintFrom.Movement.J - constraintTo.Movement.J, constraintFrom.Movement.K - constraintTo.Movement.K);
                            double len = v.Length();
                            // The gap between the two movements is split evenly. Example:
                            // movements (0.2,0,0) and (-0.2,0,0) differ by (0.4,0,0), with length
                            // 0.4, so each side gets 0.2.
                            constraintTo.MovementDistance = len / 2;
                            constraintFrom.MovementDistance = len / 2;
                            // Both pre-pattern features join the result, appended after the
                            // trimmed tails.
                            newChain.Add(from[fromMatchIndex - 1]);
                            newChain.Add(to[toMatchIndex - 1]);
                        }
                    }
                }
            }
            else
            {
                // With no usable common feature, only the end feature of each chain is kept.
                newChain.Add(from[from.Count - 1]);
                newChain.Add(to[to.Count - 1]);
            }
            return newChain;
        }

        /// <summary>
        /// Reports whether coll[index] is a compound width, wedge, closed slot or notch with at
        /// least one of its sub features also in coll. Every listed sub is checked, and any hit
        /// gives true. Other feature types always give false.
        /// </summary>
        private Boolean CompoundSubsExist(GdtFeatureCollection coll, int index)
        {
            Boolean found = false;
            if (coll[index] is GdtCompoundWidth)
            {
                GdtFeature recFeat = ((GdtCompoundWidth)(coll[index])).GetPlaneFeature1();
                if (coll.Contains(recFeat))
                {
                    found = true;
                }
                recFeat = ((GdtCompoundWidth)(coll[index])).GetPlaneFeature2();
                if (coll.Contains(recFeat))
                {
                    found = true;
                }
            }
            else if (coll[index] is GdtCompoundWedge)
            {
                GdtFeature recFeat = ((GdtCompoundWedge)(coll[index])).GetPlaneFeature1();
                if (coll.Contains(recFeat))
                {
                    found = true;
                }
                recFeat = ((GdtCompoundWedge)(coll[index])).GetPlaneFeature2();
                if (coll.Contains(recFeat))
                {
                    found = true;
                }
            }
            else if (coll[index] is GdtCompoundClosedSlot3D)
            {
                GdtFeature recFeat = ((GdtCompoundClosedSlot3D)(coll[index])).GetPlaneFeature1();
                if (coll.Contains(recFeat))
                {
                    found = true;
                }
                recFeat = ((GdtCompoundClosedSlot3D)(coll[index])).GetPlaneFeature2();
                if (coll.Contains(recFeat))
                {
                    found = true;
                }
                // The end features are cast with `as`, so a non-GdtFeature result becomes null
                // before the Contains check.
                recFeat = ((GdtCompoundClosedSlot3D)(coll[index])).GetEndFeature1() as GdtFeature;
                if (coll.Contains(recFeat))
                {
                    found = true;
                }
                recFeat = ((GdtCompoundClosedSlot3D)(coll[index])).GetEndFeature2() as GdtFeature;
                if (coll.Contains(recFeat))
                {
                    found = true;
                }
            }
            else if (coll[index] is GdtCompoundNotch)
            {
                GdtFeature recFeat = ((GdtCompoundNotch)(coll[index])).GetPlaneFeature1();
                if (coll.Contains(recFeat))
                {
                    found = true;
                }
                recFeat = ((GdtCompoundNotch)(coll[index])).GetPlaneFeature2();
                if (coll.Contains(recFeat))
                {
                    found = true;
                }
                recFeat = ((GdtCompoundNotch)(coll[index])).GetClosedEndFeature() as GdtFeature;
                if (coll.Contains(recFeat))
                {
                    found = true;
                }
            }
            return found;
        }

        /// <summary>
        /// Appends to reqs each sub feature of coll[index] that also appears in coll. It covers the
        /// compound types, intersection lines, planes and points, and best-fit planes. Subs that
        /// are not in coll are ignored, and reqs is never cleared.
        /// </summary>
        private void RequiredCompoundSubs(GdtFeatureCollection reqs, GdtFeatureCollection coll, int index)
        {
            if (coll[index] is GdtCompoundWidth)
            {
                GdtFeature recFeat = ((GdtCompoundWidth)(coll[index])).GetPlaneFeature1();
                if (coll.Contains(recFeat))
                {
                    reqs.Add(recFeat);
                }
                recFeat = ((GdtCompoundWidth)(coll[index])).GetPlaneFeature2();
                if (coll.Contains(recFeat))
                {
                    reqs.Add(recFeat);
                }
            }
            else if (coll[index] is GdtCompoundWedge)
            {
                GdtFeature recFeat = ((GdtCompoundWedge)(coll[index])).GetPlaneFeature1();
                if (coll.Contains(recFeat))
                {
                    reqs.Add(recFeat);
                }
                recFeat = ((GdtCompoundWedge)(coll[index])).GetPlaneFeature2();
                if (coll.Contains(recFeat))
                {
                    reqs.Add(recFeat);
                }
            }
            else if (coll[index] is GdtCompoundClosedSlot3D)
            {
                GdtFeature recFeat = ((GdtCompoundClosedSlot3D)(coll[index])).GetPlaneFeature1();
                if (coll.Contains(recFeat))
                {
                    reqs.Add(recFeat);
                }
                recFeat = ((GdtCompoundClosedSlot3D)(coll[index])).GetPlaneFeature2();
                if (coll.Contains(recFeat))
                {
                    reqs.Add(recFeat);
                }
                recFeat = ((GdtCompoundClosedSlot3D)(coll[index])).GetEndFeature1() as GdtFeature;
                if (coll.Contains(recFeat))
                {
                    reqs.Add(recFeat);
                }
                recFeat = ((GdtCompoundClosedSlot3D)(coll[index])).GetEndFeature2() as GdtFeature;
                if (coll.Contains(recFeat))
                {
                    reqs.Add(recFeat);
                }
            }
            else if (coll[index] is GdtCompoundNotch)
            {
                GdtFeature recFeat = ((GdtCompoundNotch)(coll[index])).GetPlaneFeature1();
                if (coll.Contains(recFeat))
                {
                    reqs.Add(recFeat);
                }
                recFeat = ((GdtCompoundNotch)(coll[index])).GetPlaneFeature2();
                if (coll.Contains(recFeat))
                {
                    reqs.Add(recFeat);
                }
                recFeat = ((GdtCompoundNotch)(coll[index])).GetClosedEndFeature() as GdtFeature;
                if (coll.Contains(recFeat))
                {
                    reqs.Add(recFeat);
                }
            }

            // These checks are separate ifs rather than else-ifs, but each tests a different type,
            // so in practice one block runs per feature.
            if (coll[index] is GdtIntersectLine)
            {
                // Intersection constructors return applied-feature wrappers; `.Feature` unwraps
                // them to the GdtFeature stored in the chain.
                GdtFeature recFeat = ((GdtIntersectLine)(coll[index])).GetPlaneFeature1().Feature;
                if (coll.Contains(recFeat))
                {
                    reqs.Add(recFeat);
                }
                recFeat = ((GdtIntersectLine)(coll[index])).GetPlaneFeature2().Feature;
                if (coll.Contains(recFeat))
                {
                    reqs.Add(recFeat);
                }
            }
            if (coll[index] is GdtIntersectPlane)
            {
                GdtFeature recFeat = ((GdtIntersectPlane)(coll[index])).GetFeature1().Feature;
                if (coll.Contains(recFeat))
                {
                    reqs.Add(recFeat);
                }
                recFeat = ((GdtIntersectPlane)(coll[index])).GetFeature2().Feature;
                if (coll.Contains(recFeat))
                {
                    reqs.Add(recFeat);
                }
            }
            if (coll[index] is GdtIntersectPoint)
            {
                GdtFeature recFeat = ((GdtIntersectPoint)(coll[index])).GetFeature1().Feature;
                if (coll.Contains(recFeat))
                {
                    reqs.Add(recFeat);
                }
                recFeat = ((GdtIntersectPoint)(coll[index])).GetFeature2().Feature;
                if (coll.Contains(recFeat))
                {
                    reqs.Add(recFeat);
                }
            }
            if (coll[index] is GdtBestfitPlane)
            {
                // A best-fit plane can have any number of sub features; each one present in coll
                // is added in GetSubFeatures order.
                foreach (GdtAppliedFeature appliedFeat in (((GdtBestfitPlane)(coll[index])).GetSubFeatures()))
                {
                    if (coll.Contains((appliedFeat.Feature)))
                    {
                        reqs.Add(appliedFeat.Feature);
                    }
                }
            }
        }
        /// <summary>
        /// Linear search by Equals on the wrapped feature, stopping at the first match. It never
        /// returns null.
        /// </summary>
        private TaAssemblyFeature FindFeature(TaAssemblyFeatureCollection features, GdtFeature feature)
        {
            TaAssemblyFeature tmp = null;
            for (int a = 0; tmp == null && a < features.Count; a++)
            {
                if ((features[a].Feature).Equals(feature))
                {
                    tmp = features[a];
                }
            }
            // A missing feature gets a fresh TaAssemblyFeature added to `features`, so later
            // lookups return that same entry.
            if (tmp == null)
            {
                tmp = new TaAssemblyFeature();
                tmp.Feature = feature;
                features.Add(tmp);
            }
            return tmp;
        }

        /// <summary>
        /// Collects everything the feature depends on and returns it in the order of the part's
        /// SortedFeatures. Features reached by the explosion but absent from SortedFeatures are not
        /// in the result.
        /// </summary>
        private GdtFeatureCollection FindFeatureChain(TaPart part, GdtFeature feature)
        {
            GdtFeatureCollection chain = new GdtFeatureCollection();
            GdtFeatureCollection constructionFeats = new GdtFeatureCollection();
            ExplodeFeature(part, feature, constructionFeats);
            // The discovery order of ExplodeFeature is discarded here; SortedFeatures decides the
            // chain order.
            for (int a = 0; a < part.SinglePartToleranceVerification.SortedFeatures.Count; a++)
            {
                if (constructionFeats.Contains(part.SinglePartToleranceVerification.SortedFeatures[a].Feature))
                {
                    chain.Add(part.SinglePartToleranceVerification.SortedFeatures[a].Feature);
                }
            }
            return chain;
        }
        /// <summary>
        /// Depth-first collection of every feature this one depends on. Each feature is added to
        /// list before recursing, so a feature already in list is not revisited and cycles between
        /// features end.
        /// </summary>
        void ExplodeFeature(TaPart part, GdtFeature feature, GdtFeatureCollection list)
        {
            if (!list.Contains(feature))
            {
                list.Add(feature);

                GdtObjectCollection applied = new GdtObjectCollection();
                // Annotations come from the feature itself and from any patterns or compound holes
                // it belongs to. See AppliedTolerances.
                AppliedTolerances(feature, applied);
                for (int i = 0; i < applied.Count; i++)
                {
                    GdtAnnotation applist = applied[i] as GdtAnnotation;
                    if (applist != null)
                    {
                        // Datum or controlling features of each annotation are followed
                        // recursively.
                        GdtObjectCollection controlling = applist.GetControllingFeatures();
                        for (int b = 0; b < controlling.Count; b++)
                        {
                            ExplodeFeature(part, controlling[b] as GdtFeature, list);
                        }
                        
                        // For position, composite position and profile controls on a pattern or
                        // compound hole, that feature is added directly, without recursing into
                        // it.
                        if (applist is GdtPosition || applist is GdtCompositePosition || applist is GdtProfile)
                        {
                            if (applist.Feature is GdtPattern || applist.Feature is GdtCompoundHole)
                            {
                                list.Add(applist.Feature);
                            }
                        }
                        
                    }
                }

                // Features the geometry itself references, such as defining sub features, are
                // followed as well.
                GdtPersistancePairCollection refFeatures = new GdtPersistancePairCollection();
                refFeatures = feature.ReferencedFeatures(refFeatures);
                for (int i = 0; i < refFeatures.Count; i++)
                {
                    GdtPersistancePair pair = refFeatures[i];
                    ExplodeFeature(part, pair.NamedObject as GdtFeature, list);
                }
                // A notch's open-side reference is followed only when a GdtLength annotation is
                // among those gathered above.
                if (feature is GdtCompoundNotch)
                {
                    GdtFeature openSide = (feature as GdtCompoundNotch).GetOpenSideReferenceFeature();
                    Boolean length = false;
                    for (int i = 0; i < applied.Count; i++)
                    {
                        if (applied[i] is GdtLength)
                        {
                            length = true;
                            break;
                        }
                    }
                    if ((openSide != null) & length)
                    {
                        ExplodeFeature(part, openSide, list);
                    }
                }
                // If the feature is a required sub of a compound, the compound is followed too, so
                // its other subs get collected.
                GdtFeature compFeat = IsCompoundSubFeature(feature);
                if (compFeat != null)
                {
                    ExplodeFeature(part, compFeat, list);
                }

                // Construction features are followed only when the ManipulateConstructSubFeatures
                // member is set.
                if (ManipulateConstructSubFeatures)
                {
                    GdtFeatureCollection constructions = ConstructControl(part, feature);
                    for (int i = 0; i < constructions.Count; i++)
                    {
                        ExplodeFeature(part, constructions[i], list);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the intersection and best-fit constructions that reference inFeature and can
        /// supply a degree of freedom inFeature leaves open. In each case the verification data of
        /// both features must exist, inFeature must be free in the relevant axis, and the
        /// construction must be controlled.
        /// </summary>
        static GdtFeatureCollection ConstructControl(TaPart part, GdtFeature inFeature)
        {
            GdtFeatureCollection constructionFeatures = new GdtFeatureCollection();
            GdtObjectCollection references = inFeature.GetGdtObjectReferences();
            for (int b = 0; b < references.Count; b++)
            { 
                if ((references[b]) is GdtIntersectLine)
                {
                    GdtFeature constFeat = references[b] as GdtFeature;
                    GdtVerifiedFeature thisVerInfo = part.SinglePartToleranceVerification.SortedFeatures[inFeature];
                        
                    GdtVerifiedFeature constVerInfo = part.SinglePartToleranceVerification.SortedFeatures[constFeat];

                    // Intersection line: inFeature has no Z controls and no Z origin constraint,
                    // and the line has an X or Y control.
                    if (thisVerInfo != null && constVerInfo != null && thisVerInfo.ZControls.Count == 0 && thisVerInfo.ZOriginConstraint == false )
                        {
                            if (constVerInfo.XControls.Count > 0 || constVerInfo.YControls.Count > 0)
                            {
                                constructionFeatures.Add(constFeat);
                            }
                        }
                    // The same construction is also accepted when the only Z control is a
                    // tangency. This excludes the case above, since the Z count is 0 there and 1
                    // here, so a line is added at most once per reference.
                    if (thisVerInfo != null && constVerInfo != null && thisVerInfo.ZControls.Count == 1 && thisVerInfo.ZControls[0] is GdtTangency && thisVerInfo.ZOriginConstraint == false && (constVerInfo.XControls.Count > 0 || constVerInfo.YControls.Count > 0))
                    {
                        constructionFeatures.Add(constFeat);
                    }
                }
                else if (references[b] is GdtIntersectPoint)
                {
                    GdtFeature constFeat = references[b] as GdtFeature;
                    GdtVerifiedFeature thisVerInfo = part.SinglePartToleranceVerification.SortedFeatures[inFeature];

                    GdtVerifiedFeature constVerInfo = part.SinglePartToleranceVerification.SortedFeatures[constFeat];

                    // For an intersection point referencing a plane, the plane must be free in Z.
                    // The point must have both X and Y controls, or a Z control.
                    if (inFeature is GdtPlane)
                    {
                        if (thisVerInfo != null && constVerInfo != null && thisVerInfo.ZControls.Count == 0 && thisVerInfo.ZOriginConstraint == false && ((constVerInfo.XControls.Count > 0 && constVerInfo.YControls.Count > 0) || (constVerInfo.ZControls.Count > 0)))
                        {
                            // Local axes are mapped through each feature's reference frame so that
                            // the plane normal and the point's axes can be compared.
                            GeoUnitVector normThis = new GeoUnitVector(0,0,1).Transform(thisVerInfo.FeatureReferenceFrame);
                            GeoUnitVector normThatX = new GeoUnitVector(1, 0, 0).Transform(constVerInfo.FeatureReferenceFrame);
                            GeoUnitVector normThatY = new GeoUnitVector(0, 1, 0).Transform(constVerInfo.FeatureReferenceFrame);
                            GeoUnitVector normThatZ = new GeoUnitVector(0, 0, 1).Transform(constVerInfo.FeatureReferenceFrame);
                            // A controlled axis of the point must be within about 45 degrees of
                            // the plane normal, either way. For unit vectors, |dot| >= 0.7071
                            // means the angle is 45 degrees or less from parallel or antiparallel.
                            if ((constVerInfo.XControls.Count > 0 && Math.Abs(normThis.Dot(normThatX)) >= 0.7071) ||
                                (constVerInfo.YControls.Count > 0 && Math.Abs(normThis.Dot(normThatY)) >= 0.7071) ||
                                (constVerInfo.ZControls.Count > 0 && Math.Abs(normThis.Dot(normThatZ)) >= 0.7071))
                            {
                                constructionFeatures.Add(constFeat);
                            }
                        }
                    }
                    else
                    {
                        // For non-plane features, && binds tighter than ||. The feature must be
                        // free in X or free in Y, and the point needs any control at all.
                        if (thisVerInfo != null && constVerInfo != null && (thisVerInfo.XControls.Count == 0 && thisVerInfo.XOriginConstraint == false || thisVerInfo.YControls.Count == 0 && thisVerInfo.YOriginConstraint == false) && (constVerInfo.XControls.Count > 0 || constVerInfo.YControls.Count > 0 || constVerInfo.ZControls.Count > 0))
                        {
                            constructionFeatures.Add(constFeat);
                        }
                    }
                }
                else if (references[b] is GdtIntersectPlane && inFeature is GdtSimpleCone)
                {
                    // An intersection plane counts for a simple cone only when the cone is free in
                    // Z and the plane has a Z control.
                    GdtFeature constFeat = references[b] as GdtFeature;
                    GdtVerifiedFeature thisVerInfo = part.SinglePartToleranceVerification.SortedFeatures[inFeature];

                    GdtVerifiedFeature constVerInfo = part.SinglePartToleranceVerification.SortedFeatures[constFeat];
                    if (thisVerInfo != null && constVerInfo != null && thisVerInfo.ZControls.Count == 0 && thisVerInfo.ZOriginConstraint == false && constVerInfo.ZControls.Count > 0)
                    {
                        constructionFeatures.Add(constFeat);
                    }
                }
                else if (references[b] is GdtBestfitPlane && inFeature is GdtSimplePlane)
                {
                    // Same Z rule for a best-fit plane referencing a simple plane.
                    GdtFeature constFeat = references[b] as GdtFeature;
                    GdtVerifiedFeature thisVerInfo = part.SinglePartToleranceVerification.SortedFeatures[inFeature];
                    GdtVerifiedFeature constVerInfo = part.SinglePartToleranceVerification.SortedFeatures[constFeat];
                    if (thisVerInfo != null && constVerInfo != null && thisVerInfo.ZControls.Count == 0 && thisVerInfo.ZOriginConstraint == false && constVerInfo.ZControls.Count > 0)
                    {
                        constructionFeatures.Add(constFeat);
                    }
                }
            }
            return constructionFeatures;
        }

        /// <summary>
        /// Returns the first compound slot, notch, width or wedge applied to feat that does not
        /// list feat among its not-required references. It returns null when there is none.
        /// </summary>
        internal static GdtFeature IsCompoundSubFeature(GdtFeature feat)
        {
            GdtFeature compFeat = null;
            foreach (GdtObject obj in (feat.GetAppliedFeatures()))
            {
                if (obj is GdtCompoundClosedSlot3D || obj is GdtCompoundNotch || obj is GdtCompoundWidth || obj is GdtCompoundWedge)
                {
                    // A sub that the compound marks as not required does not tie feat to that
                    // compound.
                    if (!(((GdtFeature)(obj)).GetNotRequiredReferenceFeatures()).Contains(feat))
                    {
                        compFeat = obj as GdtFeature;
                        break;
                    }
                }
            }
            return compFeat;
        }

        /// <summary>
        /// Appends to `applied` the annotations on feat, then recursively those on any pattern or
        /// compound hole feat belongs to. Nesting such as a pattern of patterns is followed.
        /// Existing entries in `applied` are kept, and duplicates are not filtered.
        /// </summary>
        internal static void AppliedTolerances(GdtFeature feat, GdtObjectCollection applied)
        {
            GdtObjectCollection coll = feat.GetAppliedAnnotations();
            for (int a = 0; a < coll.Count; a++)
            {
                applied.Add(coll[a]);
            }

            GdtObjectCollection featColl = feat.GetAppliedFeatures();
            for (int a = 0; a < featColl.Count; a++)
            {
                // Only patterns and compound holes pass their tolerances down; other applied
                // features are ignored.
                if (featColl[a] is GdtPattern)
                {
                    AppliedTolerances(featColl[a] as GdtFeature, applied);
                }
                else if (featColl[a] is GdtCompoundHole)
                {
                    AppliedTolerances(featColl[a] as GdtFeature, applied);
                }
            }
        }
    }
}
