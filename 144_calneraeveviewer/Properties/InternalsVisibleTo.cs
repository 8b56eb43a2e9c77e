using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Eve.Tests")]
