using System;
using System.IO;
using PrizMetrik.GdtAnalysis;
using PrizMetrik.Geometry;
using SolidWorks.ToleranceAnalysisMinMax;

namespace ToleranceAnalysisMinMax.Tests
{
    /// <summary>Builds what the CAD host hands the engine: blocks 10 high stacked along z.</summary>
    internal static class Blocks
    {
        /// <summary>The folder of the example's input files.</summary>
        public static string Data(string name)
        {
            string dir = AppContext.BaseDirectory;
            // Walks up from the test output folder until it finds example/data. If no folder has
            // it, GetDirectoryName returns null at the root and Path.Combine throws.
            while (!Directory.Exists(Path.Combine(dir, "example", "data")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            return Path.Combine(dir, "example", "data", name);
        }

        /// <summary>
        /// A block from z0 to z0 + 10: Bottom is datum A and Top is located to it by 10 +/- 0.1 when toleranced;
        /// the other way round when the datum is on top.
        /// </summary>
        public static TaPart Block(string name, double z0, bool toleranced = true, bool datumOnTop = false)
        {
            GdtPart part = new GdtPart();
            part.Name = name;
            // The normals point outward, down for Bottom and up for Top.
            GdtPlane bottom = Plane(part, "Bottom", z0, -1);
            GdtPlane top = Plane(part, "Top", z0 + 10, 1);
            // The datum is always added first, so tests can reach the Height tolerance at
            // Annotations[1].
            GdtDatum a = new GdtDatum();
            a.Name = "A";
            a.Feature = datumOnTop ? top : bottom;
            part.Annotations.Add(a);
            if (toleranced)
            {
                GdtDistanceBetween height = new GdtDistanceBetween();
                height.Name = "Height";
                height.Feature = datumOnTop ? bottom : top;
                height.OriginFeature = datumOnTop ? top : bottom;
                // Nominal 10, plus or minus 0.1, so each block is between 9.9 and 10.1 high.
                height.Nominal = 10;
                height.PlusTolerance = 0.1;
                height.MinusTolerance = 0.1;
                part.Annotations.Add(height);
            }
            TaPart block = new TaPart();
            block.Name = name;
            block.Part = part;
            return block;
        }

        /// <summary>Mates the Bottom of block on the Top of base.</summary>
        public static void StackOn(TaPart block, TaPart baseBlock)
        {
            TaAssemblyMethod method = new TaAssemblyMethod();
            method.Source = new TaAssemblyPartFeatures();
            // Source holds the features of the part being placed, and Target holds the features of
            // the part it is placed on.
            method.Source.PrimaryFeatures.Add(Mate(block, block.Part.Features["Bottom"]));
            method.Target = new TaAssemblyPartFeatures();
            method.Target.PrimaryFeatures.Add(Mate(baseBlock, baseBlock.Part.Features["Top"]));
            block.AssemblyMethod = method;
        }

        /// <summary>Measures from the Bottom of the first part to the Top of the last, along z.</summary>
        public static TaMeasurement Height(TaPart from, TaPart to)
        {
            TaMeasurement measurement = new TaMeasurement();
            measurement.Name = "Height";
            measurement.SetFromFeature(from, from.Part.Features["Bottom"], null, null);
            measurement.SetToFeature(to, to.Part.Features["Top"], null, null);
            // Along +z, so the value is To minus From in height, 20 for two stacked blocks.
            measurement.Direction = new GeoUnitVector(0, 0, 1);
            return measurement;
        }

        /// <summary>A sub-assembly of parts placed as its first part was: that part's mate moves to it.</summary>
        public static TaSubAssembly Sub(string name, params TaAssemblyObject[] parts)
        {
            TaSubAssembly sub = new TaSubAssembly();
            sub.Name = name;
            foreach (TaAssemblyObject part in parts)
            {
                sub.SubParts.Add(part);
            }
            // Moving the mate leaves it on the sub-assembly only, so its first part keeps no
            // placement of its own. parts must not be empty.
            sub.AssemblyMethod = parts[0].AssemblyMethod;
            parts[0].AssemblyMethod = null;
            return sub;
        }

        /// <summary>
        /// Order is kept, and the first part is the base, which has no mate.
        /// </summary>
        public static TaAssembly Assembly(params TaAssemblyObject[] parts)
        {
            TaAssembly assembly = new TaAssembly();
            assembly.Name = "Stack";
            foreach (TaAssemblyObject part in parts)
            {
                assembly.AssemblyParts.Add(part);
            }
            return assembly;
        }

        private static TaAssemblyPartFeature Mate(TaPart part, GdtFeature feature)
        {
            TaAssemblyPartFeature mate = new TaAssemblyPartFeature();
            mate.Part = part;
            mate.Feature = feature;
            return mate;
        }

        private static GdtPlane Plane(GdtPart part, string name, double z, double k)
        {
            GdtPlane plane = new GdtPlane();
            plane.Name = name;
            GeoPlane geometry = new GeoPlane();
            geometry.XYZIJK(0, 0, z, 0, 0, k);
            plane.SetNomPlane(geometry);
            // A 10 by 10 square centred on the z axis, so the centroid sits at x 0 and y 0 at the
            // plane's height.
            GeoPointCollection boundary = new GeoPointCollection();
            boundary.Add(new GeoPoint(-5, -5, z));
            boundary.Add(new GeoPoint(5, -5, z));
            boundary.Add(new GeoPoint(5, 5, z));
            boundary.Add(new GeoPoint(-5, 5, z));
            plane.SetBoundaryPoints(boundary, false);
            part.Features.Add(plane);
            return plane;
        }
    }
}
