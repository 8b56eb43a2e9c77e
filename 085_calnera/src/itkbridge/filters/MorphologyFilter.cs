using System;
using System.Text;
using calnera.browser.filter;
using calnera.itkbridge.descriptors;
using calnera.itkbridge.core;
using System.Runtime.InteropServices;
namespace calnera.itkbridge.filters;

/// <summary>
/// Class MorphologyFilter.
/// Implements the <see cref="calnera.itkbridge.core.AbstractImageFilter" />
/// </summary>
/// <seealso cref="calnera.itkbridge.core.AbstractImageFilter" />
internal partial class MorphologyFilter : AbstractImageFilter
{
    /// <summary>
    /// The type
    /// </summary>
    public MorphologyType Type;

    /// <summary>
    /// Gets or sets the radius.
    /// </summary>
    /// <value>The radius.</value>
    public int Radius { get; set; }

    /// <inheritdoc />
    [return:MarshalAs(UnmanagedType.U1)]
    public override bool validateParameters(StringBuilder errors)
    {
        // A radius in 1..128 returns true at once. Type is not checked, so any MorphologyType
        // value passes.
        if ((Radius > 0) && (Radius <= 128))
        {
            return true;
        }
    // This is reached only when the radius is out of range. One message is appended and the method
    // returns false.
    errors.Append(ResourceStrings.GetString("MorphologyFilter_Radius_Error"));
    GC.KeepAlive(this);
    return false;
    }
}
