using System.Collections.Generic;

namespace ContainerApps.Model.API.REST;

/// <summary>Represents a REST API based <see cref = "IExposedApiSpec" /> container exposed API</summary>
public class RestApiSpec : IPortReachableApi, IExposedApiSpec
{
    /// <summary>Gets or sets exposed API type</summary>
    public string Type { get; set; }

    /// <summary>Gets or sets 4-Component Version of the exposed API</summary>
    public string Version { get; set; }

    /// <summary>Gets or sets the inputs supported by the host</summary>
    public IEnumerable<InputOutputSpecification> Inputs { get; set; }

    /// <summary>Gets or sets the outputs that the API produces</summary>
    public IEnumerable<InputOutputSpecification> Outputs { get; set; }

    /// <summary>Gets or sets the port on which the REST API is exposed</summary>
    public int Port { get; set; }

    /// <summary>Gets or sets the hashtable of additional properties of exposed API</summary>
    public IDictionary<string, string> Properties { get; set; }
}
