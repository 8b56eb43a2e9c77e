using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using ContainerApps.Model;
using ContainerApps.Repository.Serialization;
using ContainerApps.Resources;

namespace ContainerApps.Repository;

/// <summary>A file-based persistence service</summary>
/// <typeparam name="T"></typeparam>
public sealed class FilePersistenceService<T> : IPersistenceService<T> where T : IContainerApp
{
    #region Construction
    /// <summary>Creates a new instance</summary>
    /// <param name="containerAppsFileExtension">The file extension for container apps</param>
    /// <param name="directory">The directory to store models</param>
    /// <param name="serializationService">The serialization service</param>
    /// <param name="fileSystem">The file system abstraction</param>
    /// <exception cref="ArgumentNullException">Models file extension was not provided</exception>
    public FilePersistenceService(string containerAppsFileExtension, IDirectoryInfo directory, ISerializationService<T> serializationService, IFileSystem fileSystem)
    {
        if (string.IsNullOrEmpty(containerAppsFileExtension))
        {
            throw new ArgumentNullException(nameof(containerAppsFileExtension));
        }

        this.fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        // Leading or trailing dots are trimmed so ".json" and "json" both yield the "*.json"
        // search pattern and "{id}.json" file names.
        this.containerAppsFileExtension = containerAppsFileExtension.Trim('.');
        this.directory = directory ?? throw new ArgumentNullException(nameof(directory));
        this.serializationService = serializationService ?? throw new ArgumentNullException(nameof(serializationService));
        // Maps app Id to the file it was loaded from, so files whose names differ from "{Id}.ext"
        // are still overwritten or deleted in place.
        loadedModelPaths = new Dictionary<Guid, string>();
    }
    #endregion

    #region Implementation of IPersistenceService<T>
    /// <summary>Persists the model to the disk</summary>
    /// <param name="containerApp">The model to persist</param>
    public void Persist(T containerApp)
    {
        // Refresh clears cached directory state before the path is computed.
        directory.Refresh();

        string fileName = GetFilePath(containerApp);
        // File.Create truncates an existing file, so persisting the same Id overwrites it.
        using (Stream fileStream = fileSystem.File.Create(fileName))
        {
            serializationService.WriteToStream(containerApp, fileStream);
        }

        loadedModelPaths[containerApp.Id] = fileName;
    }

    /// <summary>Gets all models from the disk</summary>
    /// <returns></returns>
    public IEnumerable<T> GetAll()
    {
        // The map is rebuilt only as enumeration proceeds; a partially enumerated sequence leaves
        // it partial.
        loadedModelPaths.Clear();

        directory.Refresh();

        if (!directory.Exists)
        {
            // A missing directory yields an empty sequence rather than throwing.
            yield break;
        }

        var items = directory.EnumerateFiles($"*.{containerAppsFileExtension}", SearchOption.TopDirectoryOnly);
        foreach (IFileInfo currentFile in items)
        {
            using Stream stream = fileSystem.File.OpenRead(currentFile.FullName);
            T currentModel = default;

            try
            {
                currentModel = serializationService.LoadFromStream(stream);
            }
            catch
            {
                // we swallow the exceptions; a file that cannot be read is skipped
            }
            // Files that fail to deserialize or deserialize to null are skipped and not recorded
            // in the map.
            if (currentModel != null)
            {
                // When two files hold the same Id, the first file enumerated stays recorded in the
                // map.
                _ = loadedModelPaths.TryAdd(currentModel.Id, currentFile.FullName);
                yield return currentModel;
            }
        }
    }

    /// <summary>Gets a model from the disk by its Id</summary>
    /// <param name="containerAppId">The model Id</param>
    /// <returns></returns>
    public T GetById(Guid containerAppId)
    {
        // Every lookup rereads and deserializes all files on disk.
        return GetAll().FirstOrDefault(c => c.Id == containerAppId);
    }

    /// <summary>Deletes a model by its Id</summary>
    /// <param name="containerAppId">The model Id</param>
    public void DeleteById(Guid containerAppId)
    {
        T model = GetById(containerAppId);
        if (model != null)
        {
            var fileName = GetFilePath(model);
            fileSystem.File.Delete(fileName);
            // GetById just rebuilt the map, so the deleted path is resolved from the file actually
            // loaded.
            _ = loadedModelPaths.Remove(containerAppId);
        }
    }

    /// <summary>Creates a container app from a <paramref name="containerAppStream"/></summary>
    /// <param name="containerAppStream">The stream containing the serialized container app</param>
    /// <returns>The deserialized container app</returns>
    /// <exception cref="NotSupportedException">The provided serialization is not supported</exception>
    public T LoadFromStream(Stream containerAppStream)
    {
        T app = serializationService.LoadFromStream(containerAppStream);

        // A null result from the serializer is reported as an unsupported import format.
        return app == null ? throw new NotSupportedException(ResourceStrings.ImportFormatNotSupported) : app;
    }

    /// <summary>Writes <paramref name="containerApp"/> to the <paramref name="target"/> stream</summary>
    /// <param name="containerApp">The container app to serialize</param>
    /// <param name="target">The stream to write serialized app to </param>
    public void WriteToStream(T containerApp, Stream target)
    {
        serializationService.WriteToStream(containerApp, target);
    }
    #endregion

    #region Private methods
    private string GetFileName(T containerApp) => $"{containerApp.Id}.{containerAppsFileExtension}";

    private string GetFilePath(T containerApp)
    {
        // A path recorded from an earlier load or persist takes precedence over the default
        // Id-based name.
        if (loadedModelPaths.TryGetValue(containerApp.Id, out string filePath))
        {
            return filePath;
        }
        return fileSystem.Path.Combine(directory.FullName, GetFileName(containerApp));
    }
    #endregion

    #region Private fields
    private readonly IDirectoryInfo directory;
    private readonly IFileSystem fileSystem;
    private readonly string containerAppsFileExtension;
    private readonly ISerializationService<T> serializationService;
    private readonly Dictionary<Guid, string> loadedModelPaths;
    #endregion
}
