/*
 * Describes one measurement between a feature on a "from" part and a feature on a "to" part,
 * measured along a direction. It also stores tolerance values, a criteria, a feature-of-size usage
 * for each end, and orientation-analysis settings. SetFromFeature and SetToFeature fill the ends.
 * IsValid then checks that the parts, features, direction and points fit together, and adds extra
 * rules for each criteria. AnalyzeOrientations and OrientFeature work on shared orientation state
 * that is only changed through AnalyzeOrientations. Clone rebuilds a copy through the same
 * setters.
 */
using System;
using System.Runtime.InteropServices;
using PrizMetrik.GdtAnalysis;

namespace SolidWorks.ToleranceAnalysisMinMax
{
    /// <summary>
    /// These Guid attributes fix the identities exposed through COM interop, so changing them
    /// changes what COM clients see.
    /// </summary>
    [Guid("69694947-DF46-42B5-B10A-DC46DFF53867")]
    public class TaMeasurement : ICloneable
    {
        [Guid("1454D0B7-0084-495A-B406-1DC0A3D8C188")]
        public enum TaMeasurementType
        {
            NoTolerance,
            PlusMinusTolerance,
            LimitTolerance
        }

        /// <summary>
        /// IsValid applies a different extra check depending on which of these two values is set.
        /// </summary>
        [Guid("CB052FF7-14BC-4C3A-AA74-E027854009A9")]
        public enum TaMeasurementCriteria
        {
            MaxMin,
            Hole2HoleFastener
        }

        /// <summary>
        /// The parts are assigned only through SetFromFeature and SetToFeature. IsValid requires
        /// each end's feature to be in its own part's Features collection.
        /// </summary>
        private TaPart _fromPart = null;
        private TaPart _toPart = null;

        private PrizMetrik.GdtAnalysis.GdtFeature _to = null;
        private PrizMetrik.GdtAnalysis.GdtFeature _from = null;
        /// <summary>
        /// IsValid requires this direction to be non-null and to report IsValid. The setter itself
        /// does no checking.
        /// </summary>
        private PrizMetrik.Geometry.GeoUnitVector _direction = null;

        /// <summary>
        /// Whether these points are non-null matters to IsValid: a point disqualifies
        /// Hole2HoleFastener, and under MaxMin it rules out any usage other than Size.
        /// </summary>
        private PrizMetrik.Geometry.GeoPoint _toPoint = null;
        private PrizMetrik.Geometry.GeoUnitVector _toPointVector = null;

        private PrizMetrik.Geometry.GeoPoint _fromPoint = null;
        private PrizMetrik.Geometry.GeoUnitVector _fromPointVector = null;

        /// <summary>
        /// The tolerance fields below are only stored here and copied by Clone. No logic in this
        /// class reads them.
        /// </summary>
        private TaMeasurementType _measurementType = TaMeasurementType.NoTolerance;
        private double _plusTolerance = 0;
        private double _minusTolerance = 0;

        private double _upperLimit = 0;
        private double _lowerLimit = 0;

        private string _name = "";
        private TaMeasurementCriteria _criteria = TaMeasurementCriteria.MaxMin;

        /// <summary>
        /// Both usages default to Size, which passes the extra IsValid checks without needing a
        /// feature of size.
        /// </summary>
        private PrizMetrik.GdtAnalysis.GdtDistanceBetween.GdtDistanceFeatureOfSizeUsage _fromUsage =
            PrizMetrik.GdtAnalysis.GdtDistanceBetween.GdtDistanceFeatureOfSizeUsage.Size;
        private PrizMetrik.GdtAnalysis.GdtDistanceBetween.GdtDistanceFeatureOfSizeUsage _toUsage =
            PrizMetrik.GdtAnalysis.GdtDistanceBetween.GdtDistanceFeatureOfSizeUsage.Size;

        /// <summary>
        /// These orientation fields are written only by AnalyzeOrientations. The default count of 4
        /// is also the value restored when orientations are disabled.
        /// </summary>
        private bool _doOrientations = false;
        private bool _bImpliedOrientations = false;
        private int _nbOrientations = 4;
        private bool _bNormalTo = true;

        /// <summary>
        /// A null collection while orientations are enabled means that OrientFeature accepts every
        /// feature.
        /// </summary>
        private PrizMetrik.GdtAnalysisSupport.GdtFeatureCollection _orientationFeatures = null;

        public TaPart ToPart { get { return _toPart; } }
        public TaPart FromPart { get { return _fromPart; } }
        public PrizMetrik.GdtAnalysis.GdtFeature ToFeature { get { return _to; } }
        public PrizMetrik.GdtAnalysis.GdtFeature FromFeature { get { return _from; } }
        public PrizMetrik.Geometry.GeoUnitVector Direction { get { return _direction; } set { _direction = value; } }
        public bool NormalTo { get { return _bNormalTo; } set { _bNormalTo = value; } }

        public PrizMetrik.Geometry.GeoPoint ToPoint { get { return _toPoint; } }
        public PrizMetrik.Geometry.GeoUnitVector ToPointVector { get { return _toPointVector; } }

        public PrizMetrik.Geometry.GeoPoint FromPoint { get { return _fromPoint; } }
        public PrizMetrik.Geometry.GeoUnitVector FromPointVector { get { return _fromPointVector; } }

        public TaMeasurementType MeasurementType { get { return _measurementType; } set { _measurementType = value; } }

        public double PlusTolerance {  get { return _plusTolerance; } set { _plusTolerance = value; } }
        public double MinusTolerance { get { return _minusTolerance; } set { _minusTolerance = value; } }

        public double UpperLimit { get { return _upperLimit; } set { _upperLimit = value; } }
        public double LowerLimit { get { return _lowerLimit; } set { _lowerLimit = value; } }

        public string Name { get { return _name; } set { _name = value; } }

        public PrizMetrik.GdtAnalysis.GdtDistanceBetween.GdtDistanceFeatureOfSizeUsage FromUsage { get { return _fromUsage; } set { _fromUsage = value; } }

        public PrizMetrik.GdtAnalysis.GdtDistanceBetween.GdtDistanceFeatureOfSizeUsage ToUsage { get { return _toUsage; } set { _toUsage = value; } }

        public TaMeasurementCriteria Criteria { get { return _criteria; } set { _criteria = value; } }

        /// <summary>
        /// There are three cases. enable with a count above 0 stores all four arguments. Not enable
        /// resets to off, a count of 4, no feature list and not implied. enable with a count of 0
        /// or less keeps the previous on/off flag and count, but still sets the implied flag and
        /// clears the feature list.
        /// </summary>
        public void AnalyzeOrientations(bool enable, int nbOrientations, bool impliedOrientations, 
            PrizMetrik.GdtAnalysisSupport.GdtFeatureCollection specificFeatsOnly)
        {
            // This is assigned before the branches so that the enable-with-nonpositive-count case,
            // which matches neither branch, still records the implied flag.
            _bImpliedOrientations = impliedOrientations; //impliedOrientations can be true, even if enable is false

            _orientationFeatures = null;
            
            if(enable && nbOrientations > 0)
            {
                _doOrientations = enable;
                _nbOrientations = nbOrientations;
                _bImpliedOrientations = impliedOrientations;
                _orientationFeatures = specificFeatsOnly;
            }
            else if(!enable)
            {
                _doOrientations = enable;
                _nbOrientations = 4;
                _orientationFeatures = null;
                _bImpliedOrientations = false;
            }
        }

        public bool DoOrientations { get { return _doOrientations; } }
        public bool ImpliedOrientations { get { return _bImpliedOrientations; } }

        public int NbOrientations { get { return _nbOrientations; } }

        public PrizMetrik.GdtAnalysisSupport.GdtFeatureCollection SpecifiedOrientationFeatures { get { return _orientationFeatures; } }

        /// <summary>
        /// Returns true only while orientations are enabled, and then either for every feature (no
        /// list given) or only for features contained in the list.
        /// </summary>
        internal bool OrientFeature(PrizMetrik.GdtAnalysis.GdtFeature input)
        {
            bool retVal = false;

            if (_doOrientations)
            {
                if (_orientationFeatures == null)
                {
                    retVal = true;
                }
                else
                {
                    if (_orientationFeatures.Contains(input))
                        retVal = true;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Sets the "to" end. A null part leaves the previous part in place. A null feature returns
        /// false and keeps the previous feature and point. The point and vector are stored as given
        /// even when they are null.
        /// </summary>
        public bool SetToFeature(TaPart part, PrizMetrik.GdtAnalysis.GdtFeature feature,
            PrizMetrik.Geometry.GeoPoint point, PrizMetrik.Geometry.GeoUnitVector vector)
        {
            bool retVal = false;

            if (part != null)
            {
                _toPart = part;
            }

            if (feature != null)
            {
                _to = feature;

                _toPoint = point;
                _toPointVector = vector;
                retVal = true;
            }

            // Curves and surfaces need both a point and a vector. Without them the method returns
            // false, although the feature, point and vector have already been stored.
            if (feature is PrizMetrik.GdtAnalysis.GdtCurve || feature is PrizMetrik.GdtAnalysis.GdtSurface)
            {
                if (point == null || vector == null)
                    retVal = false;
            }

            return retVal;
        }

        /// <summary>
        /// Mirrors SetToFeature for the "from" end, with the same null handling and the same
        /// curve/surface rule.
        /// </summary>
        public bool SetFromFeature(TaPart part, PrizMetrik.GdtAnalysis.GdtFeature feature,
            PrizMetrik.Geometry.GeoPoint point, PrizMetrik.Geometry.GeoUnitVector vector)
        {
            bool retVal = false;

            if (part != null)
            {
                _fromPart = part;
            }

            if (feature != null)
            {
                _from = feature;

                _fromPoint = point;
                _fromPointVector = vector;
                retVal = true;
            }

            if (feature is PrizMetrik.GdtAnalysis.GdtCurve || feature is PrizMetrik.GdtAnalysis.GdtSurface)
            {
                if (point == null || vector == null)
                    retVal = false;
            }

            return retVal;
        }

        /// <summary>
        /// Base validity requires both parts, both features and a valid direction. Each feature
        /// must belong to its own part, and neither may be an extrude. The criteria-specific checks
        /// run only after the base check has passed.
        /// </summary>
        public bool IsValid()
        {
            bool retVal = false;

            if (_toPart != null && _fromPart != null && _to != null && _from != null && _direction != null &&
                _direction.IsValid)
            {
                if (_toPart.Part.Features.Contains(_to) && _fromPart.Part.Features.Contains(_from))
                {
                    if (!(_to is PrizMetrik.GdtAnalysis.GdtExtrude) && !(_from is PrizMetrik.GdtAnalysis.GdtExtrude))
                        retVal = true;
                }
            }

            // additional validation for Hole2HolefastenerCriteria
            if (retVal && Criteria == TaMeasurementCriteria.Hole2HoleFastener)
            {
                // both must be cylinders currently
                // parallel within 10 degrees currently
                // feature of size
                // no axes or points
                // Internal/External pair cylinders only

                PrizMetrik.Geometry.GeoUnitVector toDir = null;
                PrizMetrik.Geometry.GeoUnitVector fromDir = null;

                bool toInternal = false;
                bool fromInternal = false;

                double toRadius = 0.0;
                double fromRadius = 0.0;

                PrizMetrik.Geometry.GeoLine fromAxis = null;
                PrizMetrik.Geometry.GeoPoint toLoc = null;

                // The nominal geometry is moved by the part transform when one is set, so that
                // both ends are compared in a common space.
                if (_to is PrizMetrik.GdtAnalysis.GdtCylinder)
                {
                    GdtCylinder gCyl = _to as PrizMetrik.GdtAnalysis.GdtCylinder;
                    PrizMetrik.Geometry.GeoCylinder c1 = gCyl.GetNomCylinder();
                    if (_toPart.Transform != null)
                    {
                        c1 = c1.Transform(_toPart.Transform);
                    }

                    toInternal = gCyl.IsInner;
                    toDir = new PrizMetrik.Geometry.GeoUnitVector(c1.I, c1.J, c1.K);
                    toLoc = new PrizMetrik.Geometry.GeoPoint(c1.X, c1.Y, c1.Z);
                    // toRadius holds twice R, and the distance checks below divide it by 2 again.
                    toRadius = c1.R * 2;
                }
                else if (_to is PrizMetrik.GdtAnalysis.GdtCircle)
                {
                    GdtCircle cir = _to as PrizMetrik.GdtAnalysis.GdtCircle;
                    PrizMetrik.Geometry.GeoCircle circle = cir.GetNomCircle();
                    if (_toPart.Transform != null)
                    {
                        circle = circle.Transform(_toPart.Transform);
                    }
                    toInternal = cir.IsInner;
                    toDir = new PrizMetrik.Geometry.GeoUnitVector(circle.I, circle.J, circle.K);
                    toLoc = new PrizMetrik.Geometry.GeoPoint(circle.X, circle.Y, circle.Z);
                    toRadius = circle.R * 2;

                }

                if (_from is PrizMetrik.GdtAnalysis.GdtCylinder)
                {
                    GdtCylinder gCyl = _from as PrizMetrik.GdtAnalysis.GdtCylinder;
                    PrizMetrik.Geometry.GeoCylinder c1 = gCyl.GetNomCylinder();
                    if (_fromPart.Transform != null)
                    {
                        c1 = c1.Transform(_fromPart.Transform);
                    }

                    fromInternal = gCyl.IsInner;
                    fromDir = new PrizMetrik.Geometry.GeoUnitVector(c1.I, c1.J, c1.K);
                    // The "from" end becomes an infinite axis line, so that the distance to the
                    // "to" center is measured from that axis.
                    fromAxis = new PrizMetrik.Geometry.GeoLine();
                    fromAxis.XYZIJK(c1.X, c1.Y, c1.Z, c1.I, c1.J, c1.K);
                    fromRadius = c1.R * 2;
                }
                else if (_from is PrizMetrik.GdtAnalysis.GdtCircle)
                {
                    GdtCircle cir = _from as PrizMetrik.GdtAnalysis.GdtCircle;
                    PrizMetrik.Geometry.GeoCircle circle = cir.GetNomCircle();
                    if (_fromPart.Transform != null)
                    {
                        circle = circle.Transform(_fromPart.Transform);
                    }
                    fromInternal = cir.IsInner;
                    fromDir = new PrizMetrik.Geometry.GeoUnitVector(circle.I, circle.J, circle.K);
                    fromAxis = new PrizMetrik.Geometry.GeoLine();
                    fromAxis.XYZIJK(circle.X, circle.Y, circle.Z, circle.I, circle.J, circle.K);
                    fromRadius = circle.R * 2;

                }

                // The constant is the cosine of 10 degrees, matching the 10-degree rule above.
                // Math.Abs also accepts axes pointing in opposite directions. A null toDir or
                // fromDir means an end is neither a cylinder nor a circle.
                if (toDir == null || fromDir == null || Math.Abs(toDir.Dot(fromDir)) < 0.98480775301220802 ||
                    FromPoint != null || ToPoint != null || !fromInternal || !toInternal ||
                    FromUsage != PrizMetrik.GdtAnalysis.GdtDistanceBetween.GdtDistanceFeatureOfSizeUsage.Size ||
                    ToUsage != PrizMetrik.GdtAnalysis.GdtDistanceBetween.GdtDistanceFeatureOfSizeUsage.Size)
                {
                    retVal = false;
                }
                else
                {
                    double min = -1.0;

                    // Calc the min and max distances - check for valid fastener
                    double d = fromAxis.Distance(toLoc);

                    // Example: R values of 5 and 3 (fromRadius 10, toRadius 6). If d=1, then
                    // 2-1>0, so min=6. If d=3, then min=5+3-3=5. If d=9, then min=5+3-9=-1, which
                    // fails.
                    if (Math.Abs((fromRadius / 2) - (toRadius / 2)) - d > 0)
                    {
                        min = Math.Min(fromRadius, toRadius);
                    }
                    else
                    {
                        min = fromRadius / 2 + toRadius / 2 - d;
                    }

                    // A zero or negative min marks the pair as invalid for this criteria.
                    if (min <= 0)
                    {
                        retVal = false;
                    }
                }
            }
            // additional validation for extreme limit criteria
            if(retVal && Criteria == TaMeasurementCriteria.MaxMin)
            {
                // if either direct point or an edge point - then no difference using only max or min usage and
                // no need to adjust
                if (FromUsage != PrizMetrik.GdtAnalysis.GdtDistanceBetween.GdtDistanceFeatureOfSizeUsage.Size)
                {
                    // When a point is given, a usage other than Size is rejected outright.
                    // Otherwise the feature must pass IsFeatureOfSize.
                    if (FromPoint != null)    // either edge or point
                        retVal = false;
                    else
                    {
                        // must be fos
                        if (!IsFeatureOfSize(_from))
                            retVal = false;
                    }
                }
                if (ToUsage != PrizMetrik.GdtAnalysis.GdtDistanceBetween.GdtDistanceFeatureOfSizeUsage.Size)
                {
                    if (ToPoint != null)
                        retVal = false;
                    else
                    {
                        // must be fos
                        if (!IsFeatureOfSize(_to))
                            retVal = false;
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Returns true for the ten tested types and any types derived from them, and false for
        /// everything else, including null.
        /// </summary>
        private bool IsFeatureOfSize(PrizMetrik.GdtAnalysis.GdtFeature feat)
        {
            bool rVal = false;
            if (feat is PrizMetrik.GdtAnalysis.GdtSimpleCircle)
                rVal = true;
            else if (feat is PrizMetrik.GdtAnalysis.GdtSimpleClosedSlot)
                rVal = true;
            else if (feat is PrizMetrik.GdtAnalysis.GdtSimpleCylinder)
                rVal = true;
            else if (feat is PrizMetrik.GdtAnalysis.GdtSimpleEllipse)
                rVal = true;
            else if (feat is PrizMetrik.GdtAnalysis.GdtSimpleSphere)
                rVal = true;
            else if (feat is PrizMetrik.GdtAnalysis.GdtOpenSlot)
                rVal = true;
            else if (feat is PrizMetrik.GdtAnalysis.GdtCompoundWidth)
                rVal = true;
            else if (feat is PrizMetrik.GdtAnalysis.GdtSimpleNotch)
                rVal = true;
            else if (feat is PrizMetrik.GdtAnalysis.GdtCompoundNotch)
                rVal = true;
            else if (feat is PrizMetrik.GdtAnalysis.GdtCompoundHole)
                rVal = true;
            return rVal;
        }

        /// <summary>
        /// Compares the given feature with both ends using ==. An end that is null is skipped, so
        /// passing null never returns true.
        /// </summary>
        public bool ContainsFeature(PrizMetrik.GdtAnalysis.GdtFeature feature)
        {
            bool retVal = false;

            if (_to != null)
                retVal = (feature == _to);

            if (_from != null && !retVal)
                retVal = (feature == _from);

            return retVal;
        }

        #region cloning code
        ///
        /// Clone the class.
        ///
        public object Clone()
        {
            // The copy is rebuilt through the public setters and AnalyzeOrientations, so the copy
            // goes through the same rules as any other instance.
            TaMeasurement retVal = new TaMeasurement();

            // The parts, features, points and vectors are passed by reference, so the clone shares
            // those objects with the source.
            retVal.SetFromFeature(FromPart, FromFeature, FromPoint, FromPointVector);
            retVal.SetToFeature(ToPart, ToFeature, ToPoint, ToPointVector);

            // The direction is the only geometry that is cloned here, so changing it on the copy
            // does not affect the source.
            retVal.Direction = Direction != null ? Direction.Clone() as PrizMetrik.Geometry.GeoUnitVector : null;
            retVal.Criteria = Criteria;
            retVal.FromUsage = FromUsage;
            retVal.ToUsage = ToUsage;

            PrizMetrik.GdtAnalysisSupport.GdtFeatureCollection features = null;
            // The orientation feature list is copied into a new collection, so adding to or
            // removing from one list does not change the other.
            if(SpecifiedOrientationFeatures != null)
            {
                features = new PrizMetrik.GdtAnalysisSupport.GdtFeatureCollection();
                SpecifiedOrientationFeatures.CopyTo(features, 0);
            }

            retVal.AnalyzeOrientations(DoOrientations, NbOrientations, ImpliedOrientations, features);
            retVal.NormalTo = NormalTo;
            retVal.Name = Name;
            retVal.Criteria = Criteria;
            retVal.MeasurementType = MeasurementType;
            retVal.PlusTolerance = PlusTolerance;
            retVal.MinusTolerance = MinusTolerance;
            retVal.UpperLimit = UpperLimit;
            retVal.LowerLimit = LowerLimit;

            return retVal;
        }
        #endregion
    }
}
