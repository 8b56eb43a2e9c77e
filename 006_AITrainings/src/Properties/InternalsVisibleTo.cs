using System.Runtime.CompilerServices;

// The cloud client is internal: the machine-learning tests reach it.
[assembly: InternalsVisibleTo("MachineLearning.Tests")]
