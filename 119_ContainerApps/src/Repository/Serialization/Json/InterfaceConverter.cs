using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using ContainerApps.Model;
using ContainerApps.Model.API;

namespace ContainerApps.Repository.Serialization.Json;

/// <summary>Provides serialization of the <see cref = "TImplementation" /> implementation for interface <see cref = "TInterface" /> for <see cref = "System.Text.Json" /> serializer</summary>
/// <typeparam name="TImplementation">The concrete implementation for serialization into JSON</typeparam>
/// <typeparam name="TInterface">The interface to serialize as an instance of <see cref = "TImplementation" /> into JSON</typeparam>
public class InterfaceConverter<TImplementation, TInterface> : JsonConverter<TInterface> where TImplementation : class, TInterface
{
    /// <summary>Reads the JSON string value and deserializes it as <see cref = "TImplementation" /></summary>
    /// <param name="reader">The <see cref = "System.Text.Json" /> reader to deserialize JSON from</param>
    /// <param name="typeToConvert">The type to convert from JSON</param>
    /// <param name="options">The <see cref = "System.Text.Json" /> configuration options for serialization</param>
    /// <returns>The <see cref = "TInterface" /> interface instance of <see cref = "TImplementation" /> concrete implemenation</returns>
    public override TInterface Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // The JSON is read as the concrete type and returned through the interface.
        return (TInterface)JsonSerializer.Deserialize<TImplementation>(ref reader, options);
    }

    /// <summary>Serializes the <see cref = "TInterface" /> interface as a <see cref = "TImplementation" /> JSON string</summary>
    /// <param name="writer">The <see cref = "System.Text.Json" /> writer to serialize to</param>
    /// <param name="value">The <see cref = "TInterface" /> interface instance to serialize</param>
    /// <param name="options">The <see cref = "System.Text.Json" /> configuration options for serialization</param>
    public override void Write(Utf8JsonWriter writer, TInterface value, JsonSerializerOptions options)
    {
        // The cast throws InvalidCastException if the value is another implementation of the
        // interface.
        JsonSerializer.Serialize(writer, (TImplementation)value, options);
    }
}
