using Xunit;

// Documents, the program's start and the feature registry are process-wide: the tests run one after the other.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
