using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Image.Tests")]
