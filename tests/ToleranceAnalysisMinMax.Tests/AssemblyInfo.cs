using Xunit;

// The engine keeps options in static fields, as the host that loads it calls it from one thread.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
