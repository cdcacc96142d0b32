// The engine stand-in keeps its scene in static state, so tests that drive frames run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
