using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("ImportExport.Tests")]
