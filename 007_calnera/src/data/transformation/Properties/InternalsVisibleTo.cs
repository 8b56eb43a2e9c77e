using System.Runtime.CompilerServices;

// the tests run the transformation commands and jobs, which are internal
[assembly: InternalsVisibleTo("Image.Tests")]
