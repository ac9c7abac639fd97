using Xunit;

// The library logs through one process-wide logger, and the crash handler test reads its file: run tests one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
