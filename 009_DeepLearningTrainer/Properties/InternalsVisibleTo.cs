using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("MachineLearning.Tests")]
