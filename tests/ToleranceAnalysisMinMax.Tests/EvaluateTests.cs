/*
 * Evaluates measurements end to end and compares nominal, minimum and maximum with values worked
 * out by hand. The stack and pin cases load their assembly and measurement from trace files in the
 * example data. The other cases build blocks in code, one with its datum on top and one whose
 * measured feature is removed.
 */
using System.IO;
using SolidWorks.ToleranceAnalysisMinMax;
using Xunit;

namespace ToleranceAnalysisMinMax.Tests
{
    public class EvaluateTests
    {
        [Fact]
        public void StackOfTwoBlocksGivesTheHandCalculatedLimits()
        {
            // Blocks.Data walks up from the test binaries until it finds the example data folder.
            string dir = Blocks.Data("stack");
            TaTraceReader reader = new TaTraceReader(dir, Path.Combine(dir, "stack.trc"));

            TaToleranceAnalysisResult result = reader.ToleranceAnlysis.Evaluate(reader.Measurement);

            Assert.Equal(TaToleranceAnalysisStatus.Successful, result.Status);
            Assert.Equal(20.0, result.NominalValue, 9);
            Assert.Equal(19.8, result.MinimumValue, 9);
            Assert.Equal(20.2, result.MaximumValue, 9);
        }

        [Fact]
        public void StackGivesTheSameLimitsWithThe2010Enhancements()
        {
            string dir = Blocks.Data("stack");
            TaTraceReader reader = new TaTraceReader(dir, Path.Combine(dir, "stack.trc"));
            // The flag is switched off again in finally so it cannot carry over into later tests,
            // even when Evaluate throws.
            reader.ToleranceAnlysis.EnableSW2010Enhancements = true;
            TaToleranceAnalysisResult result;
            try
            {
                result = reader.ToleranceAnlysis.Evaluate(reader.Measurement);
            }
            finally
            {
                reader.ToleranceAnlysis.EnableSW2010Enhancements = false;
            }

            // Turning the flag on leaves the stack's limits unchanged at 0.2 either side of 20.
            Assert.Equal(19.8, result.MinimumValue, 9);
            Assert.Equal(20.2, result.MaximumValue, 9);
        }

        [Fact]
        public void BlockLocatedFromItsTopMovesByItsMatedBottom()
        {
            TaPart first = Blocks.Block("Block1", 0);
            // Block2 has datum A on its Top and its Bottom located 10 +/- 0.1 from it. The mate
            // holds Block2's Bottom, so its Top moves by that tolerance, and the total is still 20
            // +/- 0.2.
            TaPart second = Blocks.Block("Block2", 10, true, true);
            Blocks.StackOn(second, first);
            TaToleranceAnalysis analysis = new TaToleranceAnalysis();
            analysis.Assembly = Blocks.Assembly(first, second);

            TaToleranceAnalysisResult result = analysis.Evaluate(Blocks.Height(first, second));

            Assert.Equal(19.8, result.MinimumValue, 9);
            Assert.Equal(20.2, result.MaximumValue, 9);
        }

        [Fact]
        public void PinThroughTwoPlatesGivesTheHandCalculatedLimits()
        {
            string dir = Blocks.Data("pin");
            TaTraceReader reader = new TaTraceReader(dir, Path.Combine(dir, "pin.trc"));

            TaToleranceAnalysisResult result = reader.ToleranceAnlysis.Evaluate(reader.Measurement);

            Assert.Equal(TaToleranceAnalysisStatus.Successful, result.Status);
            Assert.Equal(5.0, result.NominalValue, 9);
            Assert.Equal(4.5, result.MinimumValue, 9);
            Assert.Equal(5.5, result.MaximumValue, 9);
        }

        [Fact]
        public void MeasurementWithoutToFeatureIsInvalid()
        {
            TaPart first = Blocks.Block("Block1", 0);
            TaPart second = Blocks.Block("Block2", 10);
            Blocks.StackOn(second, first);
            TaMeasurement measurement = Blocks.Height(first, second);
            // The measurement was made before Top was removed, so it names a feature the part no
            // longer holds, and Evaluate reports InvalidMeasurement for it.
            second.Part.RemoveFeature(second.Part.Features["Top"]);
            TaToleranceAnalysis analysis = new TaToleranceAnalysis();
            analysis.Assembly = Blocks.Assembly(first, second);

            TaToleranceAnalysisResult result = analysis.Evaluate(measurement);

            Assert.Equal(TaToleranceAnalysisStatus.InvalidMeasurement, result.Status);
        }
    }
}
