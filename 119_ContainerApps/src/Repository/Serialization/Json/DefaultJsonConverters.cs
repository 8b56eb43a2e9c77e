using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;
using ContainerApps.Model.API;
using ContainerApps.Model.API.REST;

namespace ContainerApps.Repository.Serialization.Json;

/// <summary>Provides methods to configure IReadOnlyModel models JSON conversion</summary>
[ExcludeFromCodeCoverage]
public static class DefaultJsonConverters
{
    /// <summary>Gets all of the IReadOnlyModels JSON conversions</summary>
    public static IList<JsonConverter> DefaultConverters { get; } = new List<JsonConverter>
    {
        new InterfaceConverterFactory<RestApiSpec, IExposedApiSpec>(),
    };
}
