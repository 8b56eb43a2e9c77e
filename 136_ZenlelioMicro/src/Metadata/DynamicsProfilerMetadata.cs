using System;

namespace Zenlelio.Micro.Metadata;

/// <summary>
///     This specialized <see cref="MetadataStore" /> holds metadata about the fitting parameters used by the DynamicsProfiler processing.
/// </summary>
public class DynamicsProfilerMetadata : MetadataStore
{
    /// <summary>
    ///     Creates an instance of <see cref="DynamicsProfilerMetadata" />.
    /// </summary>
    public DynamicsProfilerMetadata()
    {
        // All four parameters start unset. The setters pass null through to SetValue, so nothing
        // is stored for them.
        W0Ring3 = null;
        W0Ring123 = null;
        R0Ring123 = null;
        StructuralParameter = null;
    }

    /// <summary>
    ///     Creates an instance of <see cref="DynamicsProfilerMetadata" />.
    /// </summary>
    public DynamicsProfilerMetadata(double w0Ring3, double w0Ring123, double r0Ring123, double structuralParameter)
    {
        W0Ring3 = w0Ring3;
        W0Ring123 = w0Ring123;
        R0Ring123 = r0Ring123;
        StructuralParameter = structuralParameter;
    }


    /// <summary>
    ///     Gets or sets the Ring3 width parameter.
    /// </summary>
    /// <value>The Ring3 width parameter.</value>
    public double? W0Ring3
    {
        // Null means the value is absent. A stored value that cannot be read as a double comes
        // back as NaN, not null, so callers must test both.
        get => GetNullableDoubleValue(nameof(W0Ring3));
        set => SetNullableDoubleValue(nameof(W0Ring3), value);
    }

    /// <summary>
    ///     Gets or sets the Ring123 width parameter.
    /// </summary>
    /// <value>The Ring123 width parameter.</value>
    public double? W0Ring123
    {
        get => GetNullableDoubleValue(nameof(W0Ring123));
        set => SetNullableDoubleValue(nameof(W0Ring123), value);
    }

    /// <summary>
    ///     Gets or sets the Ring123 offset parameter.
    /// </summary>
    /// <value>The Ring123 offset parameter.</value>
    public double? R0Ring123
    {
        get => GetNullableDoubleValue(nameof(R0Ring123));
        set => SetNullableDoubleValue(nameof(R0Ring123), value);
    }

    /// <summary>
    ///     Gets or sets the structural parameter.
    /// </summary>
    /// <value>The structural parameter.</value>
    public double? StructuralParameter
    {
        get => GetNullableDoubleValue(nameof(StructuralParameter));
        set => SetNullableDoubleValue(nameof(StructuralParameter), value);
    }

    /// <summary>
    ///     Gets the nullable double value with the specified name.
    /// </summary>
    /// <param name="name">The name of the XML element or XML attribute.</param>
    /// <returns><see cref="System.Nullable{Double}" />.</returns>
    private double? GetNullableDoubleValue(string name)
    {
        if (!HasValue(name))
        {
            return null;
        }
        // NaN is the fallback only when a value exists but cannot be converted. The absent case
        // has already returned null.
        return new double?(GetValue<double>(name, double.NaN));
    }

    /// <summary>
    ///     Sets the nullable double value with the specified name.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <param name="value">The value.</param>
    private void SetNullableDoubleValue(string name, double? value)
    {
        // Null is forwarded to SetValue rather than removing the element. Absence is then judged
        // by HasValue in the getter.
        if (value.HasValue)
        {
            SetValue(name, value.Value);
        }
        else
        {
            SetValue(name, null);
        }
    }
}
