using System.IO;

namespace ContainerApps.Repository.Serialization
{
    /// <summary>
    /// Serialization service interface to serialize/deserialize objects
    /// to/from a persistent storage device.
    /// </summary>
    /// <typeparam name="T">The type of an object.</typeparam>
    public interface ISerializationService<T>
    {
        /// <summary>
        /// Deserializes data from a persistent storage device.
        /// </summary>
        /// <param name="source">Stream to read data from.</param>
        /// <returns>Deserialized object.</returns>
        T LoadFromStream(Stream source);

        /// <summary>
        /// Serializes an object to a persistent storage device.
        /// </summary>
        /// <param name="obj">An object to serialize.</param>
        /// <param name="target">Stream to serialize to.</param>
        void WriteToStream(T obj, Stream target);
    }
}
