using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("DrameVo.Tests")]
