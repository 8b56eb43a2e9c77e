using System;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ContainerApps.Repository.Serialization.Json;

/// <summary><see cref = "System.Text.Json" /> based Serialzier implementation</summary>
/// <typeparam name="T"></typeparam>
public class JsonSerializationService<T> : ISerializationService<T>
{
    /// <summary>
    /// Indented output also affects the bytes hashed by the repository.
    /// </summary>
    private readonly JsonSerializerOptions options = new()
    {
        WriteIndented = true,
    };

    /// <summary>Creates a new instance</summary>
    /// <param name="converters">An array of JsonConverters</param>
    public JsonSerializationService(params JsonConverter[] converters)
    {
        foreach (JsonConverter converter in converters)
        {
            // Converters are added before the first serialize call, after which the options become
            // read-only.
            options.Converters.Add(converter);
        }
    }

    /// <summary>Reads an instance from the source stream</summary>
    /// <param name="source">The source stream</param>
    /// <returns></returns>
    public T LoadFromStream(Stream source)
    {
        return ReadFromStream(source);
    }

    /// <summary>Writes an object to the target stream</summary>
    /// <param name="obj">The object to write</param>
    /// <param name="target">The target stream</param>
    public void WriteToStream(T obj, Stream target)
    {
        if (obj == null)
        {
            throw new ArgumentNullException(nameof(obj));
        }
        if (target == null)
        {
            throw new ArgumentNullException(nameof(target));
        }

        string json = JsonSerializer.Serialize(obj, options);

        // Disposing the writer also disposes the target stream, so the caller cannot write to it
        // afterwards.
        using var writer = new StreamWriter(target);
        writer.Write(json);
        // Flush pushes buffered text into the stream before the writer is disposed.
        writer.Flush();
    }

    private T ReadFromStream(Stream source)
    {
        if (source == null)
        {
            throw new ArgumentNullException(nameof(source));
        }

        // Disposing the reader closes the source stream.
        using var reader = new StreamReader(source, Encoding.UTF8);
        return JsonSerializer.Deserialize<T>(reader.ReadToEnd(), options);
    }
}
