// Stands in for the .NET 7 regex source generator, which net48 lacks: the implementation part of
// the [GeneratedRegex] partial methods, with the same patterns.
using System.Text.RegularExpressions;

namespace Zenlelio.Micro.Metadata
{
    public partial class SEMParametersMetadata
    {
        private static readonly Regex scanRotationRegex = new Regex(@"(.*)([^0-9^.]*)", RegexOptions.RightToLeft | RegexOptions.Compiled);

        private static partial Regex ScanRotationRegex() => scanRotationRegex;
    }
}
