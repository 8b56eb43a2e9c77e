/*
 * Read helpers for feature descriptors, a base class for descriptor factories, and a way to get
 * value names from a factory. The per-index helpers all go through one private lookup on member
 * infos. The base factory stores an id and a name that are fixed at construction. Derived
 * factories supply creation from JSON or from an object, and optionally a set of default
 * instances.
 */
using Microsoft.Extensions.Logging;

using ObjectStore.Abstractions.SupportPoco;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace calnera.objectstore.features
{
    public static class FeatureDescriptorExtensions
    {
        public static string GetMemberName<T>(this IFeatureDescriptor<T> self, int index)
            where T : IFeature
        {
            return self.GetFeatureInfoForIndex(index).Name;
        }

        public static units.MeasureInfo GetValueMeasure<T>(this IFeatureDescriptor<T> self, int index)
            where T : IFeature
        {
            return self.GetFeatureInfoForIndex(index).MeasureInfo;
        }

        public static string GetValueName<T>(this IFeatureDescriptor<T> self, int index)
            where T : IFeature
        {
            return self.GetFeatureInfoForIndex(index).Description;
        }

        public static ValueDataType GetValueType<T>(this IFeatureDescriptor<T> self, int index)
            where T : IFeature
        {
            return self.GetFeatureInfoForIndex(index).ValueDataType;
        }

        public static FeatureMemberInfo GetFeatureInfoForFeatureMember<T>(this IFeatureDescriptor<T> self, string featureMemberName)
            where T : IFeature
        {
            // The name match ignores case. An unknown name throws ArgumentException naming the
            // descriptor and the member.
            return self.GetFeatureMemberInfos().FirstOrDefault(i => i.Name.Equals(featureMemberName, StringComparison.OrdinalIgnoreCase)) ?? throw new ArgumentException($"The feature descriptor '{self.Name}' does not contain a feature member with name '{featureMemberName}'.", nameof(featureMemberName));
        }

        private static FeatureMemberInfo GetFeatureInfoForIndex<T>(this IFeatureDescriptor<T> self, int index)
            where T : IFeature
        {
            // Matches on each member's Index property, not on its position in the collection. If
            // no member has that index, ArgumentOutOfRangeException is thrown.
            return self.GetFeatureMemberInfos().FirstOrDefault(i => i.Index == index) ?? throw new ArgumentOutOfRangeException(nameof(index));
        }

        public static bool IsNumeric<T>(this IFeatureDescriptor<T> self, int index)
            where T : IFeature
        {
            return GetValueType(self, index).IsNumeric();
        }
    }

    public abstract class FeatureDescriptorFactory<T> : IFeatureDescriptorFactory<T>
        where T : IFeature
    {
        /// <summary>
        /// Set only by the constructor; the registry keys factories by this value.
        /// </summary>
        public string FactoryID { get; private init; }
        public string Name { get; private init; }

        protected FeatureDescriptorFactory(string factoryId, string name)
        {
            this.FactoryID = factoryId;
            this.Name = name;
        }

        public virtual string Category => "Common";
        public virtual string Description => string.Empty;

        public abstract ICustomFeatureDescriptor<T> CreateFromJson(string featureId, string name, string parameter, string version);
        public abstract ICustomFeatureDescriptor<T> CreateFromObject(string featureId, string name, object parameter);

        /// <summary>
        /// Default instances are registered when the factory is registered, and they cannot be
        /// removed from the registry afterwards.
        /// </summary>
        public virtual IEnumerable<ICustomFeatureDescriptor<T>> CreateDefaultInstances()
            => Enumerable.Empty<ICustomFeatureDescriptor<T>>();
    }

    public static class FeatureDescriptorFactoryExtensions
    {
        /// <summary>
        /// Names come from the first default instance. The result is null when the factory has no
        /// default instances or that instance reports no member infos.
        /// </summary>
        public static string[]? GetValueNames(this IFeatureDescriptorFactory<IFeature> self)
            => self.CreateDefaultInstances().FirstOrDefault()?.GetFeatureMemberInfos()?.Select(i => i.Name).ToArray();
    }
}
