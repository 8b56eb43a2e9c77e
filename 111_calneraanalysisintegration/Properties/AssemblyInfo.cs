using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Analysis.Tests")]
[assembly: InternalsVisibleTo("AnalysisUI.Tests")]
[assembly: InternalsVisibleTo("MachineLearning.Tests")]
