using System;
using System.Text;
using calnera.browser.filter;
using calnera.itkbridge.descriptors;
using calnera.itkbridge.core;
using System.Runtime.InteropServices;
namespace calnera.itkbridge.filters;

/// <summary>
/// Class MeanFilter.
/// Implements the <see cref="calnera.itkbridge.core.AbstractImageFilter" />
/// </summary>
/// <seealso cref="calnera.itkbridge.core.AbstractImageFilter" />
internal partial class MeanFilter : AbstractImageFilter
{
    /// <summary>
    /// Gets or sets the radius.
    /// </summary>
    /// <value>The radius.</value>
    public int Radius { get; set; }

    /// <inheritdoc />
    [return:MarshalAs(UnmanagedType.U1)]
    public override bool validateParameters(StringBuilder errors)
    {
        // Returns false with one appended message when the radius is outside the accepted range.
        var valid = true;
        // The radius is accepted in 1..128 inclusive. Zero and negatives are rejected.
        if ((Radius <= 0) || (Radius > 128))
        {
            valid = false;
            errors.Append(ResourceStrings.GetString("MeanFilter_Radius_Error"));
        }
        GC.KeepAlive(this);
        return valid;
    }
}
