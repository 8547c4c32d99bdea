using Xunit;

// The program keeps its settings and display state in static classes (Settings, VisualManager),
// which several jobs change for a while; the tests therefore run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
