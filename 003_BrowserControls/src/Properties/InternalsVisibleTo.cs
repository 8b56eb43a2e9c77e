using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Controls.Tests")]
