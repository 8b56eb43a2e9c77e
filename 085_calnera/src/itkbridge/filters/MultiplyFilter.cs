using System;
using System.Text;
using calnera.browser.filter;
using calnera.itkbridge.descriptors;
using calnera.itkbridge.core;
using System.Runtime.InteropServices;
namespace calnera.itkbridge.filters;

/// <summary>
/// Class MultiplyFilter.
/// Implements the <see cref="calnera.itkbridge.core.AbstractImageFilter" />
/// </summary>
/// <seealso cref="calnera.itkbridge.core.AbstractImageFilter" />
internal partial class MultiplyFilter : AbstractImageFilter
{
    /// <summary>
    /// Gets or sets the factor value.
    /// </summary>
    /// <value>The factor value.</value>
    public float FactorValue { get; set; }

    /// <inheritdoc />
    [return:MarshalAs(UnmanagedType.U1)]
    public override bool validateParameters(StringBuilder errors)
    {
        // Returns false with one appended message when the factor is zero.
        var valid = true;
        // Only an exact zero is rejected. Negative and fractional factors pass.
        if (FactorValue == 0)
        {
            errors.Append(ResourceStrings.GetString("MultiplyFilter_Factor_Error"));
            valid = false;
        }
        GC.KeepAlive(this);
        return valid;
    }
}
