using Xunit;

// The tests share one device: its current activity, main looper and settings.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
