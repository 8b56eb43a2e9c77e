using System.Runtime.CompilerServices;

// The image tests run the sectional plane job, which is internal.
[assembly: InternalsVisibleTo("Image.Tests")]
