using calnera.itkbridge.core;
namespace calnera.itkbridge.filters;

/// <summary>
/// Class InvertFilter.
/// Implements the <see cref="calnera.itkbridge.core.AbstractImageFilter" />
/// </summary>
/// <seealso cref="calnera.itkbridge.core.AbstractImageFilter" />
internal partial class InvertFilter : AbstractImageFilter
{
    /// <summary>
    /// Initializes a new instance of the <see cref="InvertFilter"/> class.
    /// </summary>
    public InvertFilter()
        : base()
    {
    }
}
