using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace ContainerApps.Model.API;

/// <summary>Provides correspondance between an input of a method and user friendly label</summary>
[ExcludeFromCodeCoverage]
public class InputOutputSpecification
{
    #region Internal constructor
    /// <summary>Initializes a new instance</summary>
    internal InputOutputSpecification() { }
    #endregion

    /// <summary>Initializes a new instance</summary>
    /// <param name="id">The ID of the input</param>
    /// <param name="label">The label for user friendly display of the input</param>
    /// <param name="specification">The input / output specification</param>
    public InputOutputSpecification(int id, string label, IDictionary<string, string> specification)
    {
        // The stored dictionary is the caller's instance.
        Id = id;
        Label = label;
        Specification = specification;
    }
    #region Properties

    /// <summary>Gets the ID</summary>
    public int Id { get; }

    /// <summary>Gets the user friendly label of the input</summary>
    public string Label { get; }

    /// <summary>Gets the input / output specification</summary>
    public IDictionary<string, string> Specification { get; }

    #endregion
}
