/*
 * Checks how the analysis judges an assembly: which components or tolerances fail to resolve,
 * which parts leave a tolerance chain open, which components a reduced assembly keeps, and where a
 * plane's centroid lands. Each test starts from two 10-high blocks, with Block2's Bottom mated on
 * Block1's Top, and then breaks or extends that stack.
 */
using PrizMetrik.GdtAnalysis;
using PrizMetrik.Geometry;
using SolidWorks.ToleranceAnalysisMinMax;
using Xunit;

namespace ToleranceAnalysisMinMax.Tests
{
    public class AssemblyJobTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own blocks and may
        /// change them freely; Block1 spans z 0 to 10 and Block2 spans z 10 to 20.
        /// </summary>
        private readonly TaPart _first = Blocks.Block("Block1", 0);
        private readonly TaPart _second = Blocks.Block("Block2", 10);
        private readonly TaToleranceAnalysis _analysis = new TaToleranceAnalysis();

        public AssemblyJobTests()
        {
            Blocks.StackOn(_second, _first);
            _analysis.Assembly = Blocks.Assembly(_first, _second);
        }

        [Fact]
        public void InvalidComponentsAreThePartsWhoseMateOrToleranceDoesNotResolve()
        {
            Assert.Empty(_analysis.InvalidAssemblyComponents());

            // Bottom is both Block2's mate source and the origin of its Height tolerance, so
            // removing it leaves only that block unresolved, and Evaluate stops with
            // InvalidAssembly.
            _second.Part.RemoveFeature(_second.Part.Features["Bottom"]);
            TaAssemblyObjectCollection invalids = _analysis.InvalidAssemblyComponents();
            Assert.Single(invalids);
            Assert.Same(_second, invalids[0]);
            Assert.Equal(TaToleranceAnalysisStatus.InvalidAssembly, _analysis.Evaluate(Blocks.Height(_first, _second)).Status);
        }

        [Fact]
        public void ToleranceThatRefersToAnotherPartFailsVerification()
        {
            // Annotations[1] is the Height tolerance because Block adds datum A first; pointing
            // its origin at Block1's Bottom makes one tolerance span two parts.
            GdtDistanceBetween height = (GdtDistanceBetween)_second.Part.Annotations[1];
            height.OriginFeature = _first.Part.Features["Bottom"];

            Assert.Equal(TaToleranceAnalysisStatus.InvalidTolerances, _analysis.Evaluate(Blocks.Height(_first, _second)).Status);
        }

        [Fact]
        public void IncompleteChainIsTheUntolerancedPartWithItsOriginalFeatures()
        {
            Assert.Empty(_analysis.IncompleteToleranceChains(Blocks.Height(_first, _second)));

            // The loose block has only datum A, so nothing links its Bottom to its Top, and its
            // one open chain starts from those two features.
            TaPart loose = Blocks.Block("Loose", 10, false);
            Blocks.StackOn(loose, _first);
            _analysis.Assembly = Blocks.Assembly(_first, loose);
            TaPartToleranceChainsCollection chains = _analysis.IncompleteToleranceChains(Blocks.Height(_first, loose));

            Assert.Single(chains);
            Assert.Same(loose, chains[0].Part);
            Assert.Same(loose.Part.Features["Bottom"], chains[0].FromChains[0][0]);
            Assert.Same(loose.Part.Features["Top"], chains[0].ToChains[0][0]);
        }

        [Fact]
        public void ReducedAssemblyLeavesOutTheBlockTheMeasurementDoesNotNeed()
        {
            // Beside sits on Block1's Top next to Block2, off the path from Block1's Bottom to
            // Block2's Top, so two parts are kept in their original order.
            TaPart beside = Blocks.Block("Beside", 10);
            Blocks.StackOn(beside, _first);
            _analysis.Assembly = Blocks.Assembly(_first, beside, _second);
            TaMeasurement reduced = null;
            TaAssembly assembly = null;

            TaToleranceAnalysisStatus status = _analysis.ReducedAssembly(Blocks.Height(_first, _second), ref reduced, ref assembly);

            Assert.Equal(TaToleranceAnalysisStatus.Successful, status);
            Assert.Equal(2, assembly.AssemblyParts.Count);
            Assert.Equal("Block1", assembly.AssemblyParts[0].Name);
            Assert.Equal("Block2", assembly.AssemblyParts[1].Name);
            // The kept Block2's mate still names features found in the reduced parts: its source
            // in Block2 and its target in Block1.
            Assert.True(assembly.AssemblyParts[1].ContainsFeature(assembly.AssemblyParts[1].AssemblyMethod.Source.PrimaryFeatures[0].Feature));
            Assert.True(assembly.AssemblyParts[0].ContainsFeature(assembly.AssemblyParts[1].AssemblyMethod.Target.PrimaryFeatures[0].Feature));
        }

        [Fact]
        public void ReducedAssemblyKeepsASubAssemblyMeasuredFrom()
        {
            // Sub takes Block2's mate, and the measurement is redirected to start at Block3's Top
            // inside the sub, so the sub, Block1 and Beside are all needed, with the sub still
            // second.
            TaPart third = Blocks.Block("Block3", 20);
            TaPart beside = Blocks.Block("Beside", 10);
            Blocks.StackOn(third, _second);
            Blocks.StackOn(beside, _first);
            TaSubAssembly sub = Blocks.Sub("Sub", _second, third);
            _analysis.Assembly = Blocks.Assembly(_first, sub, beside);
            TaMeasurement measurement = Blocks.Height(_first, beside);
            measurement.SetFromFeature(third, third.Part.Features["Top"], null, null);
            TaMeasurement reduced = null;
            TaAssembly assembly = null;

            TaToleranceAnalysisStatus status = _analysis.ReducedAssembly(measurement, ref reduced, ref assembly);

            Assert.Equal(TaToleranceAnalysisStatus.Successful, status);
            Assert.Equal(3, assembly.AssemblyParts.Count);
            Assert.Equal("Sub", assembly.AssemblyParts[1].Name);
        }

        [Fact]
        public void FirstSubAssemblyWithAMateIsInvalidAndListed()
        {
            // Sub takes Block1's empty mate and is then given Block2's, so the first component in
            // the assembly carries a mate; the sub is the one component listed.
            TaSubAssembly sub = Blocks.Sub("Sub", _first);
            sub.AssemblyMethod = _second.AssemblyMethod;
            _analysis.Assembly = Blocks.Assembly(sub, _second);

            Assert.Equal(TaToleranceAnalysisStatus.InvalidAssembly, _analysis.Evaluate(Blocks.Height(_first, _second)).Status);
            TaAssemblyObjectCollection invalids = _analysis.InvalidAssemblyComponents();
            Assert.Single(invalids);
            Assert.Same(sub, invalids[0]);
        }

        [Fact]
        public void CentroidFollowsTheActualPlane()
        {
            GdtPlane top = (GdtPlane)_second.Part.Features["Top"];
            GeoPlane actual = new GeoPlane();
            actual.XYZIJK(1, 2, 20.1, 0, 0, 1);
            top.SetActPlane(actual);
            CentroidPoint centroid = new CentroidPoint();

            // Point and vector follow the actual plane set at z 20.1, the nominal point stays at
            // 20, and the transform from Block1's Top carries z 10 up to 20.1.
            GeoPoint point = centroid.GetPoint(top);
            GeoUnitVector vector = centroid.GetVector(top);
            GeoPoint nominal = centroid.GetNomPoint(top);
            GeoPoint moved = new GeoPoint(0, 0, 10).Transform(centroid.GetActFeatureTransform(_first.Part.Features["Top"], top));

            Assert.Equal(20.1, point.Z, 12);
            Assert.Equal(1.0, vector.K, 12);
            Assert.Equal(20.0, nominal.Z, 12);
            Assert.Equal(20.1, moved.Z, 12);
        }
    }
}
