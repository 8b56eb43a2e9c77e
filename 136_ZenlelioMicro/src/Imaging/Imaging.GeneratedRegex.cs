// Stands in for the .NET 7 regex source generator, which net48 lacks: the implementation part of
// the [GeneratedRegex] partial methods, with the same patterns.
using System.Text.RegularExpressions;

namespace Zenlelio.Micro.Imaging
{
    public partial class SubsetInfo
    {
        private static readonly Regex subsetRegex = new Regex("(?<DimId>[a-zA-Z])\\((?<Val>.*)\\)", RegexOptions.Compiled);
        private static readonly Regex subsetOldFormatRegex = new Regex("(?<DimId>[a-zA-Z])\\((?<Val>.*)\\):(?<Inc>.*)", RegexOptions.Compiled);

        private static partial Regex SubsetRegex() => subsetRegex;

        private static partial Regex SubsetOldFormatRegex() => subsetOldFormatRegex;

        public partial class DimensionIndexSubset
        {
            private static readonly Regex imageDimensionDefinitionRegex = new Regex("(?<Start>[+-]?\\d+)-(?<End>[+-]?\\d+|\\*)(:(?<Inc>\\d+))?|(?<Value>[+]?\\d+)", RegexOptions.Compiled);

            private static partial Regex ImageDimensionDefinitionRegex() => imageDimensionDefinitionRegex;
        }
    }
}
