// Stands in for the .NET 7 regex source generator, which net48 lacks: the implementation part of
// the [GeneratedRegex] partial methods, with the same patterns.
using System.Text.RegularExpressions;

namespace Zenlelio.Micro.Imaging
{
    public partial class ImageAccessor
    {
        private static readonly Regex secondsInFullDateTimePatternRegex = new Regex("(:ss|:s)", RegexOptions.Compiled);

        private static partial Regex SecondsInFullDateTimePatternRegex() => secondsInFullDateTimePatternRegex;
    }
}

