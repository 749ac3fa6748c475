using Xunit;

// The game keeps its state in singletons and one write folder: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
