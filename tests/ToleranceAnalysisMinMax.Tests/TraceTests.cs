/*
 * Builds block stacks with the shared Blocks helpers, writes them with TaTrace into a temporary
 * directory, reads each file back with TaTraceReader and checks that parts, features, annotations,
 * mates and the measurement come back with the same values and links. The last test evaluates a
 * stored trace, writes it again with its result and expects the replay to give the same values.
 * xUnit makes a new instance for each test, so each test gets its own directory, created in the
 * constructor and removed in Dispose.
 */
using System;
using System.Globalization;
using System.IO;
using PrizMetrik.GdtAnalysis;
using PrizMetrik.Geometry;
using SolidWorks.ToleranceAnalysisMinMax;
using Xunit;

namespace ToleranceAnalysisMinMax.Tests
{
    public class TraceTests : IDisposable
    {
        /// <summary>
        /// A new GUID per instance means no two tests write trace files into the same directory.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "ta-trace-" + Guid.NewGuid().ToString("N"));

        public TraceTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            // The recursive delete also removes the trace files the test wrote there.
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void TraceReadsBackToTheSamePartsFeaturesAndMeasurement()
        {
            TaPart first = Blocks.Block("Block1", 0);
            TaPart second = Blocks.Block("Block2", 10);
            Blocks.StackOn(second, first);
            TaMeasurement measurement = Blocks.Height(first, second);
            // 0.36² + 0.48² + 0.8² = 0.1296 + 0.2304 + 0.64 = 1, so this is already a unit vector,
            // and its decimals show whether the components survive writing and reading.
            measurement.Direction = new GeoUnitVector(0.36, 0.48, 0.8);
            CultureInfo culture = CultureInfo.CurrentCulture;
            // de-DE writes a comma as the decimal separator, so the trace is written and read
            // under it to show the file does not depend on the current culture; the finally
            // restores the culture even if either step throws.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            TaTraceReader reader;
            try
            {
                new TaTrace().CreateTrace(Blocks.Assembly(first, second), measurement, _dir, "stack.trc", true);
                reader = new TaTraceReader(_dir, Path.Combine(_dir, "stack.trc"));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }

            TaAssemblyObjectCollection parts = reader.ToleranceAnlysis.Assembly.AssemblyParts;
            Assert.Equal(2, parts.Count);
            TaPart readSecond = (TaPart)parts[1];
            Assert.Equal("Block2", readSecond.Name);
            GdtPlane top = (GdtPlane)readSecond.Part.Features["Top"];
            Assert.Equal(20.0, top.GetNomPlane().Z, 12);
            Assert.Equal(0.1, ((GdtDistanceBetween)readSecond.Part.Annotations[1]).PlusTolerance, 12);
            // Assert.Same, not Equal: the reader must link mates and the measurement to the very
            // feature and part objects it built.
            Assert.Same(readSecond.Part.Features["Bottom"], readSecond.AssemblyMethod.Source.PrimaryFeatures[0].Feature);
            Assert.Same(parts[0], readSecond.AssemblyMethod.Target.PrimaryFeatures[0].Part);
            TaMeasurement read = reader.Measurement;
            Assert.Same(top, read.ToFeature);
            Assert.Same(((TaPart)parts[0]).Part.Features["Bottom"], read.FromFeature);
            Assert.Equal(0.36, read.Direction.I, 12);
            Assert.Equal(0.48, read.Direction.J, 12);
            Assert.Equal(0.8, read.Direction.K, 12);
        }

        [Fact]
        public void TraceReadsBackNestedSubAssemblies()
        {
            TaPart first = Blocks.Block("Block1", 0);
            TaPart second = Blocks.Block("Block2", 10);
            TaPart third = Blocks.Block("Block3", 20);
            Blocks.StackOn(second, first);
            Blocks.StackOn(third, second);
            TaSubAssembly sub = Blocks.Sub("Sub", second, Blocks.Sub("Inner", third));
            new TaTrace().CreateTrace(Blocks.Assembly(first, sub), Blocks.Height(first, third), _dir, "nested.trc", true);

            TaTraceReader reader = new TaTraceReader(_dir, Path.Combine(_dir, "nested.trc"));

            TaAssemblyObjectCollection parts = reader.ToleranceAnlysis.Assembly.AssemblyParts;
            // Only Block1 and Sub are at the top level; Block3 sits one level deeper, inside
            // Inner.
            Assert.Equal(2, parts.Count);
            TaSubAssembly readSub = (TaSubAssembly)parts[1];
            Assert.Equal("Block2", readSub.SubParts[0].Name);
            Assert.Equal("Block3", ((TaSubAssembly)readSub.SubParts[1]).SubParts[0].Name);
        }

        [Fact]
        public void TraceWithResultsReplaysToTheSameValues()
        {
            string data = Blocks.Data("stack");
            TaTraceReader reader = new TaTraceReader(data, Path.Combine(data, "stack.trc"));
            TaToleranceAnalysisResult first = reader.ToleranceAnlysis.Evaluate(reader.Measurement);

            // Only the result is passed here, not the measurement, yet the replay reads a
            // measurement back, so the result must carry enough to evaluate again.
            new TaTrace().CreateTraceWithResults(reader.ToleranceAnlysis.Assembly, first, _dir, "replay.trc", true);
            TaTraceReader replay = new TaTraceReader(_dir, Path.Combine(_dir, "replay.trc"));
            TaToleranceAnalysisResult second = replay.ToleranceAnlysis.Evaluate(replay.Measurement);

            Assert.Equal(TaToleranceAnalysisStatus.Successful, second.Status);
            Assert.Equal(first.NominalValue, second.NominalValue, 9);
            Assert.Equal(first.MinimumValue, second.MinimumValue, 9);
            Assert.Equal(first.MaximumValue, second.MaximumValue, 9);
        }
    }
}
