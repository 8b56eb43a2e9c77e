// Stands in for the .NET 7 regex source generator's attribute, which net48 lacks.
using System.Text.RegularExpressions;

namespace System.Text.RegularExpressions
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    internal sealed class GeneratedRegexAttribute : Attribute
    {
        public GeneratedRegexAttribute(string pattern)
            : this(pattern, RegexOptions.None)
        {
        }

        public GeneratedRegexAttribute(string pattern, RegexOptions options)
        {
            Pattern = pattern;
            Options = options;
        }

        public string Pattern { get; }

        public RegexOptions Options { get; }
    }
}

