using Xunit;

// Documents and the program's start are process-wide: the tests run one after the other.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
