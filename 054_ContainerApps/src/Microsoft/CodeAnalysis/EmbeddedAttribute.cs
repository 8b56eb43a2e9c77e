#nullable enable

namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// Indicates that a type has been added to the project because of a feature
    /// requested in source, rather than because of something manually included
    /// by the developer.
    /// </summary>
    internal sealed class EmbeddedAttribute : System.Attribute
    {
    }
}
