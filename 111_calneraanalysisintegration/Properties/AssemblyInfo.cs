using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Analysis.Tests")]
