using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("AnalysisUI.Tests")]
