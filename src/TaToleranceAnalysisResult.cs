/*
 * Holds the outcome of one min/max tolerance analysis as a plain property bag: minimum, maximum
 * and nominal values, an RSS value for each side, the measurement, the status, and a per-part
 * result collection, a contributor collection and a point for each side. The four collections are
 * created with the object and exposed only through getters, so callers fill them in place. The
 * scalar values, status, measurement and points are set through setters.
 */
using PrizMetrik.Geometry;
using System.Runtime.InteropServices;

namespace SolidWorks.ToleranceAnalysisMinMax
{
    /// <summary>
    /// Fixes the GUID that COM interop uses for this class.
    /// </summary>
    [GuidAttribute("75294C25-726B-4966-AC2D-E50DA42E106F")]
    public class TaToleranceAnalysisResult
    {
        /// <summary>
        /// Created once here and never reassigned, so every read of PartResultsMinimum returns this
        /// same instance.
        /// </summary>
        private TaAssemblyObjectResultCollection _assemblyPartResultsMinimum = new TaAssemblyObjectResultCollection();
        private TaAssemblyObjectResultCollection _assemblyPartResultsMaximum = new TaAssemblyObjectResultCollection();

        /// <summary>
        /// These doubles stay 0 until set, and nothing checks that minimum, nominal and maximum are
        /// in order.
        /// </summary>
        private double _minimumValue;
        private double _maximumValue;
        private double _nominalValue;
        private double _rssValueMinimum;
        private double _rssValueMaximum;
        /// <summary>
        /// Null until a caller assigns a measurement.
        /// </summary>
        private TaMeasurement _measurement;
        /// <summary>
        /// Holds the enum's zero value until set.
        /// </summary>
        private TaToleranceAnalysisStatus _status;
        private TaContributorCollection _contributorsMinimum = new TaContributorCollection();
        private TaContributorCollection _contributorsMaximum = new TaContributorCollection();
        /// <summary>
        /// Unlike the collections, the points start as fresh objects but can be replaced through
        /// the NominalPoint setters.
        /// </summary>
        private GeoPoint _minimumPoint = new GeoPoint();
        private GeoPoint _maximumPoint = new GeoPoint();

        public TaToleranceAnalysisResult()
        {
        }

        public TaToleranceAnalysisStatus Status
        {
            get { return this._status; }
            set { this._status = value; }
        }

        public double MinimumValue
        {
            get { return this._minimumValue; }
            set { this._minimumValue = value; }
        }

        public double MaximumValue
        {
            get { return this._maximumValue; }
            set { this._maximumValue = value; }
        }

        public double NominalValue
        {
            get { return this._nominalValue; }
            set { this._nominalValue = value; }
        }

        public TaMeasurement Measurement
        {
            get { return this._measurement; }
            set { this._measurement = value; }
        }

        public TaAssemblyObjectResultCollection PartResultsMinimum
        {
            get { return this._assemblyPartResultsMinimum; }
        }

        public TaAssemblyObjectResultCollection PartResultsMaximum
        {
            get { return this._assemblyPartResultsMaximum; }
        }

        public TaContributorCollection ContributorsMinimum
        {
            get { return _contributorsMinimum; }
        }

        public TaContributorCollection ContributorsMaximum
        {
            get { return _contributorsMaximum; }
        }

        public double RssValueMinimum
        {
            get
            {
                return this._rssValueMinimum;
            }
            set
            {
                this._rssValueMinimum = value;
            }
        }

        public double RssValueMaximum
        {
            get
            {
                return this._rssValueMaximum;
            }
            set
            {
                this._rssValueMaximum = value;
            }
        }

        public PrizMetrik.Geometry.GeoPoint NominalPointMaximum
        {
            get
            {
                return _maximumPoint;
            }
            set
            {
                _maximumPoint = value;
            }
        }

        public PrizMetrik.Geometry.GeoPoint NominalPointMinimum
        {
            get
            {
                return _minimumPoint;
            }
            set
            {
                _minimumPoint = value;
            }
        }
    }
}
