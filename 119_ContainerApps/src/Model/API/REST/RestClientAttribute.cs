using System;

namespace ContainerApps.Model.API.REST;

/// <summary>Provides the API type and version information for ai model API classes</summary>
/// <seealso cref="Attribute" />
public sealed class RestClientAttribute : Attribute
{
    /// <summary>Initializes a new instance of the <see cref="RestClientAttribute" /> class.</summary>
    /// <param name="apiType">Type of the API.</param>
    /// <param name="apiVersion">The API version.</param>
    public RestClientAttribute(string apiType, string apiVersion)
    {
        // Versions are parsed with System.Version during client creation, so they must be dotted
        // numeric strings.
        ApiType = apiType;
        ApiVersion = apiVersion;
    }

    /// <summary>Gets the type of the API.</summary>
    /// <value>The type of the API.</value>
    public string ApiType { get; }

    /// <summary>Gets the API version.</summary>
    /// <value>The API version.</value>

    public string ApiVersion { get; }
}
