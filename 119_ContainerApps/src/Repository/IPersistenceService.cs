using System;
using System.Collections.Generic;
using System.IO;
using ContainerApps.Model;

namespace ContainerApps.Repository
{
    /// <summary>
    /// Provides interface for serializing and deserializing containerized app.
    /// to a persistent storage device.
    /// </summary>
    /// <typeparam name="T">Type of a containerized model-app.</typeparam>
    public interface IPersistenceService<T>
        where T : IContainerApp
    {
        /// <summary>
        /// Persists a containerized model-app to a persistent storage device.. 
        /// </summary>
        /// <param name="containerApp">Containerized model-app.</param>
        void Persist(T containerApp);

        /// <summary>
        /// Gets all containerized model-apps stored on a persistent storage device.
        /// </summary>
        /// <returns>A collection of a containerized model-apps.</returns>
        IEnumerable<T> GetAll();

        /// <summary>
        /// Gets a containeraized model-app from a persistent storage device.
        /// by a containerized model-app Id.
        /// </summary>
        /// <param name="containerAppId">Id of a containerized model-app.</param>
        /// <returns>An instance of a containerized model-app.</returns>
        T GetById(Guid containerAppId);

        /// <summary>
        /// Deletes a containerized model-app config data form a device
        /// by the containerized app id.
        /// </summary>
        /// <param name="containerAppId">Id of the containerized model-app.</param>
        void DeleteById(Guid containerAppId);

        /// <summary>
        /// Deserializes data from stream.
        /// </summary>
        /// <param name="containerAppStream">Stream with data.</param>
        /// <returns>A deserialized containerized model-app.</returns>
        T LoadFromStream(Stream containerAppStream);

        /// <summary>
        /// Serializes data to stream.
        /// </summary>
        /// <param name="containerApp">Containerized model-app.</param>
        /// <param name="target">A stream to serialize containerized model-app to.</param>
        void WriteToStream(T containerApp, Stream target);
    }
}
