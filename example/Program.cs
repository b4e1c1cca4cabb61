/*
 * Main needs at least two arguments, builds a trace reader from them, and evaluates the reader's
 * tolerance analysis against its measurement. That one result feeds all the printed values and
 * contributor lists. Invalid components and incomplete chains are asked of the analysis itself,
 * the chains with the same measurement. The optional third argument affects only the final write.
 */
using System;
using System.IO;
using SolidWorks.ToleranceAnalysisMinMax;

// Does the CAD host's part: reads a trace and its XML parts, evaluates the measurement read and
// prints the results; given an output folder, writes the trace with results there.
class Program
{
    static int Main(string[] args)
    {
        // With fewer than two arguments the program prints usage and exits with code 1; a full run
        // returns 0.
        if (args.Length < 2)
        {
            Console.WriteLine("usage: Example <trace file> <folder of XML parts> [output folder]");
            return 1;
        }
        // The reader takes the folder of XML parts first and the trace file second, the reverse of
        // the command-line order.
        TaTraceReader reader = new TaTraceReader(args[1], args[0]);
        TaToleranceAnalysis analysis = reader.ToleranceAnlysis;
        TaMeasurement measurement = reader.Measurement;
        TaToleranceAnalysisResult result = analysis.Evaluate(measurement);

        Console.WriteLine("Status:  " + result.Status);
        // Rounding to six decimal places applies only to the printed text; the result object keeps
        // full precision.
        Console.WriteLine("Nominal: " + Math.Round(result.NominalValue, 6));
        Console.WriteLine("Minimum: " + Math.Round(result.MinimumValue, 6));
        Console.WriteLine("Maximum: " + Math.Round(result.MaximumValue, 6));
        Console.WriteLine("RSS minimum: " + Math.Round(result.RssValueMinimum, 6));
        Console.WriteLine("RSS maximum: " + Math.Round(result.RssValueMaximum, 6));
        PrintContributors("Contributors to the minimum:", result.ContributorsMinimum);
        PrintContributors("Contributors to the maximum:", result.ContributorsMaximum);

        Console.WriteLine("Invalid components:");
        foreach (TaAssemblyObject component in analysis.InvalidAssemblyComponents())
        {
            Console.WriteLine("  " + component.Name);
        }
        Console.WriteLine("Incomplete tolerance chains:");
        TaPartToleranceChainsCollection chains = analysis.IncompleteToleranceChains(measurement);
        for (int i = 0; i < chains.Count; i++)
        {
            Console.WriteLine("  " + chains[i].Part.Name + ": " + chains[i].FromChains.Count + " chain(s)");
        }

        if (args.Length > 2)
        {
            // The output folder is created first if it does not exist, and the written trace
            // reuses the input trace's file name without its directory.
            Directory.CreateDirectory(args[2]);
            new TaTrace().CreateTraceWithResults(analysis.Assembly, result, args[2], Path.GetFileName(args[0]), true);
            Console.WriteLine("Trace with results written to " + args[2]);
        }
        return 0;
    }

    static void PrintContributors(string title, TaContributorCollection contributors)
    {
        Console.WriteLine(title);
        foreach (TaContributor contributor in contributors)
        {
            // A contributor with no feature is printed with the label for an assembly method.
            string feature = contributor.Feature != null ? contributor.Feature.Name : "(assembly method)";
            Console.WriteLine("  " + contributor.Part.Name + " / " + feature + ": " + Math.Round(contributor.Contribution, 6));
        }
    }
}
