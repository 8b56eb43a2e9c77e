/*
 * Process-wide registry of feature descriptors and the factories that create custom ones.
 * UseConfiguration stores a builder callback. The first Instance call runs it, creates the
 * registry and starts it: providers register their factories and features, then stored custom
 * features are recreated through those factories. Stop clears the singleton, saves custom features
 * that are not defaults, and stops the cache, after which the registry can be configured again.
 * Only creation and Stop take the lock; the two maps are plain dictionaries keyed by id.
 */
using calnera.objectstore.features.impl;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging.Abstractions;

namespace calnera.objectstore.features
{
  public sealed class FeatureRegistry : IFeatureRegistry
  {
    #region General

    public const string FactoryCategory_Common = "Common";
    public const string FactoryCategory_Segments = "Segments";
    public const string FactoryCategory_TracksGroups = "Tracks, Groups";
    public const string FactoryCategory_Groups = "Groups (Segments, Traces, Tracks)";
    public const string FactoryCategory_Neurons = "Neurons";

    /// <summary>
    /// Guards m_instance, m_starting and m_configure.
    /// </summary>
    private static readonly object m_syncRoot = new object();
    private static FeatureRegistry m_instance = null;
    /// <summary>
    /// Holds the registry while Start runs. A call to Instance made on the same thread during Start
    /// re-enters the lock and gets this object instead of recursing.
    /// </summary>
    private static FeatureRegistry m_starting = null;
    private static Action<IFeatureRegistryBuilder> m_configure = null;

    private readonly Dictionary<string, IFeatureDescriptor<IFeature>> m_featureDescriptorMap;
    private readonly Dictionary<string, IFeatureDescriptorFactory<IFeature>> m_featureDescriptorFactoryMap;
    /// <summary>
    /// Ids of factory default instances; they cannot be removed and are not saved by Stop.
    /// </summary>
    private readonly List<string> m_defaultCustomFeatures = new List<string>();

    private ICustomFeatureStorage m_customFeatureStorage;
    private IFeatureCache m_featureCache = null;
    private IStoreFactoryProvider m_storageProvider;
    private IFeaturGradientProvider m_gradientProvider;
    private ILoggerFactory m_loggerFactory;

    private FeatureRegistry()
    {
      m_featureDescriptorMap = new Dictionary<string, IFeatureDescriptor<IFeature>>();
      m_featureDescriptorFactoryMap = new Dictionary<string, IFeatureDescriptorFactory<IFeature>>();
    }

    public static void UseConfiguration(Action<IFeatureRegistryBuilder> configure)
    {
      lock (m_syncRoot)
      {
        if (m_instance is not null)
        {
          throw new InvalidOperationException("FeatureRegistry has already been created. You must call Stop() first.");
        }

        // The callback is cleared once it has been used, so after creation it is the m_instance
        // check that blocks reconfiguring.
        if (m_configure is not null)
        {
          throw new InvalidOperationException("FeatureRegistry has already been configured. You must call Stop() first.");
        }

        m_configure = configure;
      }
    }

    public static FeatureRegistry Instance
    {
      get
      {
        if (m_instance is null)
        {
          lock (m_syncRoot)
          {
            // Start may ask for the instance on this thread; it gets the one being built.
            if (m_starting is not null)
            {
              return m_starting;
            }

            if (m_instance is null)
            {
              var builder = new FeatureRegistryBuilder();

              if (m_configure is null)
              {
                throw new InvalidOperationException("You must call UseConfiguration before you can get an instance.");
              }

              m_configure(builder);
              // Cleared before Start. If Start throws, m_instance stays null, and the next
              // Instance call fails with the UseConfiguration message until UseConfiguration is
              // called again.
              m_configure = null;

              var instance = new FeatureRegistry();
              m_starting = instance;
              try
              {
                instance.Start(builder);
              }
              finally
              {
                m_starting = null;
              }
              m_instance = instance;
            }
          }
        }

        return m_instance;
      }
    }

    /// <summary>
    /// Never builds the registry. It is null before first use and after Stop.
    /// </summary>
    internal static FeatureRegistry InternalInstance => m_instance;

    #endregion

    #region Events

    public event EventHandler FeaturesChanged;

    #endregion

    #region Features

    public IFeatureCache FeatureCache
    {
      get { return m_featureCache; }
    }

    public void RegisterFeature(IFeatureDescriptor<IFeature> descriptor)
    {
      if (descriptor is null)
      {
        return;
      }

      // The first registration of an id wins, and no event is raised.
      if (m_featureDescriptorMap.ContainsKey(descriptor.Id))
      {
        return;
      }

      m_featureDescriptorMap[descriptor.Id] = descriptor;
    }

    public void RegisterFeatureDescriptorFactory(IFeatureDescriptorFactory<IFeature> factory)
    {
      if (factory is null)
      {
        return;
      }

      if (m_featureDescriptorFactoryMap.ContainsKey(factory.FactoryID))
      {
        return;
      }

      m_featureDescriptorFactoryMap[factory.FactoryID] = factory;

      // Each default id is recorded even if RegisterFeature skipped it because the id already
      // existed.
      foreach (var featureDescriptor in factory.CreateDefaultInstances())
      {
        RegisterFeature(featureDescriptor);
        m_defaultCustomFeatures.Add(featureDescriptor.Id);
      }
    }

    public void AddCustomFeature(ICustomFeatureDescriptor<IFeature> featureDescriptor)
    {
      if (featureDescriptor is null)
      {
        return;
      }

      // Unlike RegisterFeature, this replaces an existing entry with the same id and raises
      // FeaturesChanged.
      m_featureDescriptorMap[featureDescriptor.Id] = featureDescriptor;
      NotifyChanged(EventArgs.Empty);
    }

    public bool RemoveCustomFeature(ICustomFeatureDescriptor<IFeature> featureDescriptor)
    {
      if (featureDescriptor is null)
      {
        return false;
      }

      if (m_defaultCustomFeatures.Contains(featureDescriptor.Id))
      {
        return false; // default custom features can currently not be removed.
      }

      // Removal is by id, so any descriptor carrying that id removes the entry.
      if (m_featureDescriptorMap.Remove(featureDescriptor.Id))
      {
        NotifyChanged(EventArgs.Empty);
        return true;
      }

      return false;
    }

    public void RenameCustomFeature(ICustomFeatureDescriptor<IFeature> featureDescriptor, string name)
    {
      if (featureDescriptor is null)
      {
        return;
      }

      if (string.IsNullOrWhiteSpace(name))
      {
        return;
      }

      if (!featureDescriptor.CanRename)
      {
        return;
      }

      string oldName = featureDescriptor.Name;

      featureDescriptor.Rename(name);

      string newName = featureDescriptor.Name;

      // The event fires only if the name actually changed; Rename may leave it as it was.
      if (oldName != newName)
      {
        NotifyChanged(EventArgs.Empty);
      }
    }

    public bool CanRemoveCustomFeature(ICustomFeatureDescriptor<IFeature> featureDescriptor)
    {
      if (featureDescriptor is null)
      {
        return false;
      }

      if (m_defaultCustomFeatures.Contains(featureDescriptor.Id))
      {
        return false; // default custom features can currently not be removed.
      }

      return m_featureDescriptorMap.ContainsKey(featureDescriptor.Id);
    }

    public IFeatureDescriptor<IFeature> GetFeatureDescriptor(string id)
    {
      if (id is null)
      {
        return null;
      }

      if (m_featureDescriptorMap.TryGetValue(id, out var featureDescriptor))
      {
        return featureDescriptor;
      }

      return null;
    }

    public IFeatureDescriptor<T> GetFeatureDescriptor<T>(string id) where T : class, IFeature
    {
      // Null both when the id is unknown and when the descriptor does not implement the requested
      // type.
      return GetFeatureDescriptor(id) as IFeatureDescriptor<T>;
    }

    public TFeatureDescriptor GetFeatureDescriptor<TFeatureDescriptor, TFeature>(string id)
      where TFeatureDescriptor : class, IFeatureDescriptor<TFeature>
      where TFeature : class, IFeature
    {
      return GetFeatureDescriptor(id) as TFeatureDescriptor;
    }

    /// <summary>
    /// A live view of the map. It reflects later registrations, and changing the map while
    /// enumerating it throws.
    /// </summary>
    public ICollection<IFeatureDescriptor<IFeature>> Features => m_featureDescriptorMap.Values;

    public IFeatureDescriptorFactory<IFeature> GetFeatureDescriptorFactory(string factoryId)
    {
      if (factoryId is null)
      {
        return null;
      }

      if (m_featureDescriptorFactoryMap.TryGetValue(factoryId, out var factory))
      {
        return factory;
      }

      return null;
    }

    public T GetFeatureDescriptorFactory<T>(string factoryId) where T : class, IFeatureDescriptorFactory<IFeature>
    {
      return GetFeatureDescriptorFactory(factoryId) as T;
    }

    public ICollection<IFeatureDescriptorFactory<IFeature>> Factories
    {
      get { return m_featureDescriptorFactoryMap.Values; }
    }

    public void GetFeatureDescriptors(ImageAbstraction.ScopeDescription scope, List<IFeatureDescriptor<IFeature>> featureDescriptors)
    {
      if (featureDescriptors is null)
      {
        throw new ArgumentNullException(nameof(featureDescriptors));
      }

      // The caller's list is cleared first. A null scope returns every descriptor.
      featureDescriptors.Clear();

      if (scope is not null)
      {
        featureDescriptors.AddRange(m_featureDescriptorMap.Values.Where(descr => descr.IsScopeSupported(scope)));
      }
      else
      {
        featureDescriptors.AddRange(m_featureDescriptorMap.Values);
      }
    }

    public IFeatureDescriptor<IFeature> FindFeatureByName(string name, out int valueIndex)
    {
      string featureName;
      int pos;

      valueIndex = -1;

      if (string.IsNullOrEmpty(name))
      {
        return null;
      }

      // May be just the feature name or feature name + value name
      string valueName;
      // The split is at the first dot, and only when that dot is not at position 0. For example,
      // "Intensity.Mean" looks for feature "Intensity" and value "Mean", while ".Mean" is treated
      // as a whole feature name.
      if ((pos = name.IndexOf('.')) > 0)
      {
        featureName = name.Substring(0, pos);
        valueName = name.Substring(pos + 1);
      }
      else
      {
        featureName = name;
        valueName = null;
      }

      // Search for feature
      var feature = m_featureDescriptorMap.Values.FirstOrDefault(x => x.Name == featureName);
      if (feature == null)
      {
        return null;
      }

      if (valueName != null)
      {
        // Find index of value
        var memberInfos = feature.GetFeatureMemberInfos();
        valueIndex = -1;
        // The index is the position in the member collection, not FeatureMemberInfo.Index. The
        // loop keeps the last matching name. If nothing matches, valueIndex stays -1 while the
        // feature is still returned.
        for (int i = 0; i < memberInfos.Count; i++)
        {
          if (memberInfos.ElementAt(i).Name == valueName)
          {
            valueIndex = i;
          }
        }
      }
      else
      {
        // A bare feature name selects value 0.
        valueIndex = 0;
      }
      return feature;
    }

    public IFeatureDescriptor<IFeature>[] ResolveDependencies(IFeatureDescriptor<IFeature> featureDescriptor)
    {
      ISet<IFeatureDescriptor<IFeature>> dependencies = new HashSet<IFeatureDescriptor<IFeature>>();

      ISet<IFeatureDescriptor<IFeature>> todo = new HashSet<IFeatureDescriptor<IFeature>>();
      todo.Add(featureDescriptor);

      while (todo.Count > 0)
      {
        IFeatureDescriptor<IFeature> current = todo.First();
        todo.Remove(current);

        if (current is IDependentFeatureDescriptor<IFeature> dependentFeatureDescriptor)
        {
          IFeatureDescriptor<IFeature>[] newDependencies = dependentFeatureDescriptor.Dependencies.Select(id => GetFeatureDescriptor(id)).ToArray();

          foreach (IFeatureDescriptor<IFeature> newDependency in newDependencies)
          {
            if (dependencies.Add(newDependency))
            {
              todo.Add(newDependency);
            }
          }
        }
      }

      return dependencies.ToArray();
    }
    #endregion

    public IStoreFactoryProvider StorageProvider => m_storageProvider;

    public IFeaturGradientProvider GradientProvider => m_gradientProvider;

    public ILoggerFactory LoggerFactory => m_loggerFactory;

    internal void NotifyChanged(EventArgs e)
    {
      // Handlers run synchronously on the calling thread.
      FeaturesChanged?.Invoke(this, e);
    }

    private void Start(FeatureRegistryBuilder builder)
    {
      m_storageProvider = builder.GetStorageProvider();
      m_gradientProvider = builder.GetGradientProviderOrDefault();
      m_loggerFactory = builder.GetLoggerFactoryOrDefault();

      // Factories from the internal and configured providers must be registered before stored
      // custom features are recreated below. The feature cache is not assigned yet while the
      // providers run.
      var internalFeatureProvider = new InternalFeatureProvider();
      internalFeatureProvider.RegisterFeatures(this);

      foreach (var featureProvider in builder.GetFeatureProviders())
      {
        featureProvider.RegisterFeatures(this);
      }

      m_featureCache = builder.GetFeatureCacheOrDefault();
      m_customFeatureStorage = builder.GetCustomFeatureStorageOrDefault();

      var customFeatureData = m_customFeatureStorage?.GetCustomFeatures() ?? Enumerable.Empty<CustomFeatureDefinition>();

      foreach (var featureData in customFeatureData)
      {
        var factoryId = featureData.FactoryId;
        var featureId = featureData.FeatureId;
        var featureName = featureData.Name;
        var parameter = featureData.Parameter;

        // Stored entries with a missing field, an unknown factory or a failed creation are skipped
        // silently. RegisterFeature also keeps a provider's descriptor when a stored one has the
        // same id.
        if (factoryId is null || featureId is null || featureName is null)
        {
          continue;
        }

        var factory = GetFeatureDescriptorFactory(factoryId);

        if (factory is null)
        {
          continue;
        }

        var customFeature = factory.CreateFromJson(featureId, featureName, parameter, featureData.Version);

        if (customFeature is null)
        {
          continue;
        }

        RegisterFeature(customFeature);
      }
    }

    public static void Stop()
    {
      FeatureRegistry instance;

      lock (m_syncRoot)
      {
        instance = m_instance;
        m_instance = null;
        m_configure = null;
      }

      // Runs outside the lock, after the singleton has been cleared.
      instance?.InternalStop();
    }

    private void InternalStop()
    {
      // The projection is lazy, so SerializeParameter runs when the storage enumerates it. The
      // version written matches VersionedFeatureInfo.CurrentVersion.
      var customFeatures = m_featureDescriptorMap.Values
        .OfType<ICustomFeatureDescriptor<IFeature>>()
        .Where(descr => !m_defaultCustomFeatures.Contains(descr.Id)) // ignore default custom features
        .Select(descr => new CustomFeatureDefinition
        {
          FactoryId = descr.FactoryID,
          FeatureId = descr.Id,
          Name = descr.Name,
          Parameter = descr.SerializeParameter(),
          Version = "3.1"
        });
      m_customFeatureStorage.SetCustomFeatures(customFeatures);

      m_featureCache.Stop();
    }
  }
}
