using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using calnera.ImageAbstraction;

namespace calnera.objectstore.features
{
    /// <summary>
    /// Abstract base class of feature descriptors.
    /// </summary>
    /// <typeparam name="T">Type which describes the feature.</typeparam>
    public abstract class FeatureDescriptor<T> : IFeatureDescriptor<T>, ISortableFeatureDescriptor where T : IFeature
    {
        /// <summary>
        /// Members described by this feature.
        /// </summary>
        private readonly IReadOnlyList<FeatureMemberInfo> featureMemberInfos;

        /// <summary>
        /// When implemented in derived classes, this methods will create an actual feature instance.
        /// This method will be called to provide a feature instance for a specific store object.
        /// </summary>
        /// <param name="context">Feature context.</param>
        /// <param name="objectId">Id of the store object.</param>
        /// <param name="token">Cancellation token.</param>
        /// <returns>Instance of the feature.</returns>
        public abstract T CreateInstance(IFeatureContext context, long objectId, CancellationToken token);

        /// <summary>
        /// When implemented in derived classes, this methods should return the required parts of the storage object.
        /// </summary>
        /// <returns>A flag enum with all required object parts.</returns>
        public abstract ObjectParts GetRequiredParts();

        /// <summary>
        /// Initializes a new instance of the <see cref="FeatureDescriptor{T}"/> class.
        /// </summary>
        /// <param name="id">Unique identifier of the feature.</param>
        /// <param name="name">Human readable name of the feature.</param>
        protected FeatureDescriptor(string id, string name)
            : this(id, name, CreateFeatureInfos())
        {
        }

        /// <summary>
        /// Fallback group; the Group setter restores it whenever null or an empty string is
        /// assigned.
        /// </summary>
        private string group = "Common";

        /// <summary>
        /// Initializes a new instance of the <see cref="FeatureDescriptor{T}"/> class.
        /// </summary>
        /// <param name="id">Unique identifier of the feature.</param>
        /// <param name="name">Human readable name of the feature.</param>
        /// <param name="featureMemberInfos">Member information of the feature.</param>
        protected FeatureDescriptor(string id, string name, IReadOnlyList<FeatureMemberInfo> featureMemberInfos)
        {
            Id = id;
            Name = name;
            this.featureMemberInfos = featureMemberInfos;
        }

        /// <inheritdoc/>
        public string Id { get; }

        /// <inheritdoc/>
        public string Name { get; set; }

        /// <inheritdoc/>
        public virtual string Group { get { return group; } set => group = string.IsNullOrEmpty(value) ? "Common" : value; }

        /// <inheritdoc/>
        public string[] Categories { get; set; }

        /// <inheritdoc/>
        public int ValueCount => featureMemberInfos.Count;

        /// <inheritdoc/>
        public virtual bool IntensityBased => false;

        /// <inheritdoc/>
        public virtual bool IsObjectSupported(byte objectTypeID) => true;

        /// <inheritdoc/>
        public virtual bool IsScopeSupported(ScopeDescription scope) => true;

        /// <summary>
        /// Returns the list built at construction, ordered by each member attribute's Index, so
        /// value index i refers to the i-th entry here.
        /// </summary>
        public IReadOnlyList<FeatureMemberInfo> GetFeatureMemberInfos()
        {
            return featureMemberInfos;
        }

        /// <inheritdoc/>
        public virtual System.Collections.Generic.IComparer<IFeature> GetComparer(int valueIndex)
        {
            // Picks a comparer from the member's declared value type; any type not listed falls
            // back to string comparison, so every index yields some comparer.
            var type = this.GetValueType(valueIndex);
            switch (type)
            {
                case ValueDataType.Double:
                    return new DoubleValueFeatureComparer(valueIndex);
                case ValueDataType.String:
                case ValueDataType.XmlString:
                case ValueDataType.Symbol:
                    return new StringValueComparer(valueIndex);
                case ValueDataType.Int64:
                case ValueDataType.UInt64:
                case ValueDataType.Id:
                case ValueDataType.Int32:
                case ValueDataType.DateTime:
                case ValueDataType.TimeSpan:
                    return new Int64FeatureComparer(valueIndex);
                default:
                    return new StringValueComparer(valueIndex);
            }
        }

        /// <summary>
        /// Only properties carrying a FeatureMemberAttribute become values, sorted by the
        /// attribute's Index; for example, members with indices 2, 0 and 1 end up in the order 0,
        /// 1, 2.
        /// </summary>
        private static IReadOnlyList<FeatureMemberInfo> CreateFeatureInfos()
        {
            var properties = typeof(T).GetProperties();

            return properties
                .Select(property => (property, FeatureMemberAttribute: Attribute.GetCustomAttribute(property, typeof(FeatureMemberAttribute), true) as FeatureMemberAttribute))
                .Where(p => p.FeatureMemberAttribute != null)
                .OrderBy(p => p.FeatureMemberAttribute.Index)
                .Select(p => FeatureMemberInfo.CreateFromAttribute(p.property.Name, p.FeatureMemberAttribute))
                .ToList();
        }
    }
}
