using calnera.browser.filter;
using calnera.itkbridge.descriptors;
using calnera.itkbridge.core;
namespace calnera.itkbridge.filters;

/// <summary>
/// Class NormalizeFilter.
/// Implements the <see cref="calnera.itkbridge.core.AbstractImageFilter" />
/// </summary>
/// <seealso cref="calnera.itkbridge.core.AbstractImageFilter" />
internal partial class NormalizeFilter : AbstractImageFilter
{
}
