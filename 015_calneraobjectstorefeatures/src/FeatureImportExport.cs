/*
 * Moves custom feature definitions between the registry and JSON files, JSON strings, or an object
 * store. Export resolves features into dependency order, turns each into a FeatureInfo, and wraps
 * them with the current version. Import accepts either that versioned object or a bare array,
 * which is treated as version 3.0. Each entry goes through its factory's CreateFromJson. Conflicts
 * such as a missing factory, a failed creation or a name already in use are passed to an
 * IConflictResolver.
 */
using Microsoft.Extensions.Logging;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using ObjectStore.Abstractions.SupportPoco;

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace calnera.objectstore.features
{
    public class FeatureInfo
    {
        public string FactoryId { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
        public string Parameter { get; set; }
    }

    /// <summary>
    /// Wire format wrapper; the version string reaches each factory's CreateFromJson.
    /// </summary>
    public class VersionedFeatureInfo
    {
        public const string Version_3_0 = "3.0";
        public const string Version_3_1 = "3.1";
        public const string CurrentVersion = Version_3_1;

        /// <summary>
        /// Order -2 writes Version ahead of Features in the output.
        /// </summary>
        [JsonProperty(Order = -2)]
        public string Version { get; set; }

        public FeatureInfo[] Features { get; set; }

        public static VersionedFeatureInfo Create(IEnumerable<FeatureInfo> features)
            => new VersionedFeatureInfo { Version = CurrentVersion, Features = features.ToArray() };
    }

    public class AutoConflictResolver : IConflictResolver
    {
        public void CreateFromJsonFailed(FeatureInfo feature)
        {
        }

        public void FactoryNotFound(FeatureInfo feature)
        {
        }

        /// <summary>
        /// The suffix is always added to the original name, so tries do not stack. For example,
        /// "Volume" becomes "Volume (2)", then "Volume (3)", until no registered feature has the
        /// name. The entry's Name is changed in place before the feature is created.
        /// </summary>
        public void ResolveName(FeatureInfo featureInfo)
        {
            var baseName = featureInfo.Name;
            var suffix = 2;
            var registry = FeatureRegistry.Instance;
            while (registry.Features.Any(x => x.Name == featureInfo.Name))
                featureInfo.Name = $"{baseName} ({suffix++})";
        }
    }

    public class IgnoreNameConflictResolver : IConflictResolver
    {
        public void CreateFromJsonFailed(FeatureInfo feature)
        {
        }

        public void FactoryNotFound(FeatureInfo feature)
        {
        }

        /// <summary>
        /// Leaving the name unchanged lets an imported feature share its name with one already
        /// registered.
        /// </summary>
        public void ResolveName(FeatureInfo featureInfo)
        {
        }
    }

    public static class FeatureImportExport
    {
        public static List<ICustomFeatureDescriptor<IFeature>> ImportFile(string filename, IConflictResolver conflictResolver)
        {
            using (var reader = File.OpenText(filename))
            using (var jsonReader = new JsonTextReader(reader))
            {
                return ImportJson(jsonReader, conflictResolver);
            }
        }

        public static List<ICustomFeatureDescriptor<IFeature>> ImportJson(string json, IConflictResolver conflictResolver)
        {
            using (var jsonReader = new JsonTextReader(new StringReader(json)))
            {
                return ImportJson(jsonReader, conflictResolver);
            }
        }

        private static List<ICustomFeatureDescriptor<IFeature>> ImportJson(JsonReader reader, IConflictResolver conflictResolver)
        {
            VersionedFeatureInfo versionedFeatures = null;

            JToken token = JToken.ReadFrom(reader);
            // A top-level array is the unversioned list format and is labeled 3.0. Anything else
            // is read as a VersionedFeatureInfo object.
            if (token.Type == JTokenType.Array)
            {
                versionedFeatures = new VersionedFeatureInfo { Version = VersionedFeatureInfo.Version_3_0 };
                versionedFeatures.Features = token.ToObject<FeatureInfo[]>();
            }
            else
            {
                versionedFeatures = token.ToObject<VersionedFeatureInfo>();
            }

            return Import(versionedFeatures, conflictResolver);
        }

        private static List<ICustomFeatureDescriptor<IFeature>> Import(VersionedFeatureInfo versionedFeatures, IConflictResolver conflictResolver)
        {
            if (versionedFeatures == null ||
                versionedFeatures.Features == null ||
                versionedFeatures.Features.Length == 0)
                return new List<ICustomFeatureDescriptor<IFeature>>();

            // A null resolver falls back to automatic renaming.
            conflictResolver ??= new AutoConflictResolver();

            List<ICustomFeatureDescriptor<IFeature>> result = new List<ICustomFeatureDescriptor<IFeature>>();

            var registry = FeatureRegistry.Instance;

            bool changed = false;

            foreach (var featureInfo in versionedFeatures.Features)
            {
                // skip invalid entries
                if (featureInfo is null)
                    continue;

                // resolve factory
                var factory = registry.GetFeatureDescriptorFactory(featureInfo.FactoryId);
                if (factory is null)
                {
                    conflictResolver.FactoryNotFound(featureInfo);
                    continue;
                }

                // skip if registry already contains a feature with the same ID
                if (registry.GetFeatureDescriptor(featureInfo.Id) != null)
                    continue;

                // check if name is already in use
                if (registry.Features.Any(x => x.Name == featureInfo.Name))
                    conflictResolver.ResolveName(featureInfo);

                var feature = factory.CreateFromJson(featureInfo.Id, featureInfo.Name, featureInfo.Parameter, versionedFeatures.Version);
                if (feature is null)
                {
                    conflictResolver.CreateFromJsonFailed(featureInfo);
                    continue;
                }

                // skip if registry already contains a feature with the same ID
                if (registry.GetFeatureDescriptor(feature.Id) != null)
                    continue;

                // RegisterFeature raises no event, so a single FeaturesChanged is raised after the
                // loop, and only if something was added.
                registry.RegisterFeature(feature);
                result.Add(feature);

                changed = true;
            }

            if (changed)
                registry.NotifyChanged(EventArgs.Empty);

            return result;
        }

        /// <summary>
        /// Only custom features are exported, but their custom dependencies are added by Resolve
        /// even when their ids were not listed. Because dependencies come first, importing the
        /// output registers them before the features that need them.
        /// </summary>
        public static string ExportJson(IEnumerable<string> featureIds)
            => JsonConvert.SerializeObject(VersionedFeatureInfo.Create(CreateFeatureInfo(DependencyResolver.FindCustomFeatures(featureIds))));

        public static void ExportFile(IEnumerable<ICustomFeatureDescriptor<IFeature>> features, string filename)
        {
            ExportFileCore(CreateFeatureInfo(features), filename);
        }

        private static IEnumerable<FeatureInfo> CreateFeatureInfo(IEnumerable<ICustomFeatureDescriptor<IFeature>> features)
        {
            // Resolve runs eagerly, so a cycle throws here. SerializeParameter runs later, when
            // the projection is enumerated by VersionedFeatureInfo.Create.
            var ordered = DependencyResolver.Resolve(features);
            return ordered.Select(feature =>
            {
                return new FeatureInfo
                {
                    FactoryId = feature.FactoryID,
                    Id = feature.Id,
                    Name = feature.Name,
                    Parameter = feature.SerializeParameter()
                };
            });
        }

        private static void ExportFileCore(IEnumerable<FeatureInfo> features, string filename)
        {
            VersionedFeatureInfo versionedFeatures = VersionedFeatureInfo.Create(features);

            // File.CreateText overwrites an existing file.
            using (StreamWriter writer = File.CreateText(filename))
            {
                var ser = new JsonSerializer();
                ser.Serialize(writer, versionedFeatures);
            }
        }

        public static List<ICustomFeatureDescriptor<IFeature>> ImportStoredFeatures(IObjectStoreFactory objectStoreFactory, IConflictResolver conflictResolver)
        {
            VersionedFeatureInfo versionedFeatures;
            using (var cmds = objectStoreFactory.CreateCommands())
            {
                // Only entries of this one factory id are taken from the stored features.
                var features = cmds.GetStoredFeatures()
                    .Where(x => x.FactoryId == "calnera.objectstore.features.stored")
                    .Select(x =>
                        new FeatureInfo
                        {
                            FactoryId = x.FactoryId,
                            Id = x.Identifier,
                            Name = x.Name,
                            Parameter = x.Parameter
                        })
                    .ToList();

                foreach (var pf in cmds.GetPersistentFeatureDefinitions().Where(pf => pf.FactoryId == "calnera.objectstore.features.persistent.2"))
                {
                    // The name of a persistent definition comes from its parsed parameter. A
                    // parameter that does not parse drops the entry.
                    var parameter = PersistentFeatureParameter.FromJSON(pf.Parameter);
                    if (parameter == null)
                        continue;

                    features.Add(new FeatureInfo
                    {
                        FactoryId = pf.FactoryId,
                        Id = pf.Identifier,
                        Name = parameter.Name,
                        Parameter = pf.Parameter
                    });
                }

                // The set is marked with the current version. The commands object is disposed
                // before the import touches the registry.
                versionedFeatures = VersionedFeatureInfo.Create(features);
            }

            return Import(versionedFeatures, conflictResolver);
        }
    }
}
