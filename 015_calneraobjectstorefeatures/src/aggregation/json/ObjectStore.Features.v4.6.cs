/*
 * Provides three small comparable value types used to sort table columns, plus the interfaces,
 * enums and constant tables of the feature and aggregation layer. The position record splits text
 * such as "AB12" into a letter part and a row number, and orders positions by letter-part length,
 * then ordinal text, then row. The numeric string hands its ordering to a culture-aware comparer.
 * The stage position parses and prints an "x, y" pair. The interfaces are linked through their
 * signatures: the registry holds descriptors and factories, descriptors build IFeature instances
 * from an IFeatureContext, and cachable descriptors exchange byte arrays with an IFeatureStore
 * keyed by object id and feature id.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using calnera.objectstore.features.aggregation.json;
using calnera.units;
using calnera.units.dimensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using calnera.objectstore.features.aggregation.columnTypes;
using System.Runtime.Versioning;

namespace calnera.objectstore.features.aggregation.json
{
}

namespace calnera.objectstore.features.aggregation.columnTypes
{
    /// <summary>
    /// Because this is a record, the synthesized equality compares both private fields. Equality
    /// therefore agrees with CompareTo, which returns 0 only when column text and row both match.
    /// </summary>
    public record ExcelStylePosition : IComparable<ExcelStylePosition>, IComparable
    {
        private readonly string m_column;
        private readonly int m_row;

        /// <summary>
        /// A null column is stored as an empty string, so the Length and string.Compare calls in
        /// Compare never see null. The row is kept as given, including 0 or negative values.
        /// </summary>
        public ExcelStylePosition(string column, int row)
        {
            m_column = column ?? string.Empty;
            m_row = row;
        }

        public override string ToString()
        {
            return $"{m_column}{m_row}";
        }

        /// <summary>
        /// Parses through Parse, so text with no digits comes back with row 0. For example, "AB"
        /// gives column "AB" and row 0.
        /// </summary>
        internal static ExcelStylePosition FromString(string value)
        {
            var (strx, y) = Parse(value);
            return new ExcelStylePosition(strx, y);
        }

        /// <summary>
        /// A null argument returns 1, so null sorts before every position. Any non-position
        /// argument throws ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is null) return 1;
            if (obj is ExcelStylePosition position) return CompareTo(position);
            throw new ArgumentException("Object is not a NumberedName", nameof(obj));
        }

        public int CompareTo(ExcelStylePosition other)
        {
            if (other is not null)
            {
                return Compare(m_column, other.m_column, m_row, other.m_row);
            }
            return 1;
        }

        #region Static API
        /// <summary>
        /// Parses both strings first, so raw cell text can be sorted without building records. For
        /// example, "B2" against "B10" parses to rows 2 and 10 and returns a negative value.
        /// </summary>
        public static int Compare(string strA, string strB)
        {
            var (colA, rowA) = Parse(strA);
            var (colB, rowB) = Parse(strB);
            return Compare(colA, colB, rowA, rowB);
        }
        /// <summary>
        /// The shorter column sorts first whatever its letters, so "Z9" comes before "AA1" (length
        /// 1 versus 2). Ordinal comparison is case-sensitive, so lowercase "a" sorts after "Z". The
        /// row is compared numerically only when the columns match, so "A2" sorts before "A10".
        /// </summary>
        private static int Compare(string colA, string colB, int rowA, int rowB)
        {
            int retval = colA.Length.CompareTo(colB.Length);
            if (retval != 0) return retval;

            retval = string.Compare(colA, colB, StringComparison.Ordinal);
            return retval != 0 ? retval : rowA.CompareTo(rowB);
        }
        /// <summary>
        /// Null yields ("", 0), and text without digits is returned whole with row 0.
        /// </summary>
        private static (string strx, int y) Parse(string value)
        {
            if (value is null)
            {
                return (string.Empty, 0);
            }

            var span = value.AsSpan();
            // The split happens at the first digit only, so everything before it, including
            // non-letters, becomes the column.
            var numberStart = span.IndexOfAnyInRange('0', '9');
            // The whole tail must parse as an int. "B2C" fails here and becomes ("B2C", 0), while
            // "12" becomes ("", 12).
            if (numberStart >= 0 && int.TryParse(span[numberStart..], out var row))
            {
                return (value[0..numberStart], row);
            }

            return (value, 0);
        }
        #endregion Static API
    }

    /// <summary>
    /// The stored value may be null. Record equality compares the exact string, while ordering goes
    /// through the culture-aware comparer.
    /// </summary>
    public record NumericString : IComparable<NumericString>, IComparable
    {
        private readonly string m_value;

        public NumericString(string value)
        {
            m_value = value;
        }

        public override string ToString()
        {
            return m_value;
        }

        public int CompareTo(object obj)
        {
            if (obj is null) return 1;
            if (obj is NumericString position) return CompareTo(position);
            throw new ArgumentException("Object is not a NumberedName", nameof(obj));
        }

        /// <summary>
        /// A null other compares this value against a null string rather than returning 1 directly
        /// as CompareTo(object) does.
        /// </summary>
        public int CompareTo(NumericString other)
        {
            return Compare(m_value, other?.m_value);
        }

        #region Static API
        /// <summary>
        /// Uses CultureInfo.CurrentCulture at call time, so the same pair of strings can order
        /// differently on threads with different cultures.
        /// </summary>
        public static int Compare(string strA, string strB)
        {
            return NumericOrderingComparer.Compare(strA, strB, System.Globalization.CultureInfo.CurrentCulture);
        }
        /// <summary>
        /// Builds a new comparer on every read, capturing the culture current at that moment. Keep
        /// one instance if a sort must use a single culture throughout.
        /// </summary>
        public static StringComparer Comparer => new NumericOrderingComparer(System.Globalization.CultureInfo.CurrentCulture);
        #endregion Static API
    }

    /// <summary>
    /// Inherits Tuple equality and hashing, so two positions are equal when both Item1 (x) and
    /// Item2 (y) are equal.
    /// </summary>
    public class StagePosition : Tuple<int, int>
    {
        public StagePosition(int x, int y) : base(x, y)
        {

        }

        /// <summary>
        /// Writes "x, y" with a space after the comma. FromString trims each part, so the output
        /// parses back to the same pair.
        /// </summary>
        public override string ToString()
        {
            return this.Item1 + ", " + this.Item2;
        }

        /// <summary>
        /// Every malformed input falls back to 0 rather than throwing. For example, "3, -4" gives
        /// (3, -4), "a,5" gives (0, 5), and "1,2,3" gives (0, 0).
        /// </summary>
        public static StagePosition FromString(string pos)
        {
            if (string.IsNullOrWhiteSpace(pos)) return new StagePosition(0, 0);

            var split = pos.Split(',');
            // Exactly one comma is required. With no comma or with more than one, both coordinates
            // become 0.
            if (split.Length != 2) return new StagePosition(0, 0);
            if (!Int32.TryParse(split[0].Trim(), out int x)) x = 0;
            if (!Int32.TryParse(split[1].Trim(), out int y)) y = 0;

            return new StagePosition(x, y);
        }
    }
}

/// <summary>
/// Holds build and release identification as compile-time constants, visible only inside this
/// assembly.
/// </summary>
internal static class CalneraVersionInfo
{
    internal const string PRODUCT_TYPE = "RELEASE";
    internal const string PRODUCT_TYPE_ORDINAL = "1";
    internal const string PRODUCT_VERSION = "4.6.0";
    internal const string BUILD_DATE = "2026-09-30 14:41:51";
    internal const string BUILD_NUMER = "33436";
    internal const string BUILD_ID = "tags/4.6-release^0@ab0502f706b86525792be6d310fa38bf5f391641";
    internal const string RELEASE_DATE = "20260930";
}
namespace calnera.objectstore.features
{
    public static class FeatureDescriptorCategories
    {
        public const string Advanced = "Advanced";
        public const string Experimental = "Experimental";
        /// <summary>
        /// Code matching on categories sees the string value "WithoutHoles", not the member name
        /// FilledHoles.
        /// </summary>
        public const string FilledHoles = "WithoutHoles";
        public const string Lineage = "Lineage";
    }

    public static class FeatureDescriptorGroups
    {
        public const string Attributes = "Attributes";
        public const string Common = "Common";
        public const string Custom = "Custom";
        public const string Marker = "Marker";
        public const string Persistent = "Persistent";
        public const string Polyline = "Polyline";
        public const string Segments = "Segments";
        public const string StoredValues = "Stored Values";
        public const string Traces = "Traces";
        public const string TrackedObjects = "Tracked Objects";
        public const string Tracks = "Tracks";
    }

    /// <summary>
    /// The values are distinct bits, so IntensityBased | PixelSizeBased equals 3 and each flag can
    /// be tested on its own.
    /// </summary>
    [Flags]
    public enum FeatureFlags
    {
        None = 0,
        IntensityBased = 1,
        PixelSizeBased = 2
    }

    /// <summary>
    /// Extends a descriptor with a byte-array form of its feature. CalculateCacheValue produces the
    /// bytes from a StorageObject, and CreateFeatureFromCacheValue rebuilds a feature from bytes
    /// for an object id. These bytes have the same type that IFeatureStore.GetCachedValue and
    /// AddCacheEntry store per object id and feature id.
    /// </summary>
    public interface ICachableFeatureDescriptor<out T> : IFeatureDescriptor<T> where T : IFeature
    {
        byte[] CalculateCacheValue(IFeatureContext context, StorageObject storageObject, CancellationToken token);
        T CreateFeatureFromCacheValue(IFeatureContext context, long objectId, byte[] cacheValue);
        T CalculateFeature(IFeatureContext context, long objectId, CancellationToken token);
        bool PixelSizeBased { get; }
    }

    public interface IChannelFeatureDescriptorFactory
    {
        string GetFeatureName(int channel);
    }

    public static class ChannelFeatureDescriptorFactoryDefaults
    {
        public const int DefaultMaxChannel = 14;
    }

    public interface IChannelFeatureDescriptor<out T> : ICustomFeatureDescriptor<T>, IFeatureDescriptor<T> where T : IFeature
    {
        public int Channel { get; }
    }

    public interface IConflictResolver
    {
        void FactoryNotFound(FeatureInfo feature);
        void ResolveName(FeatureInfo featureInfo);
        void CreateFromJsonFailed(FeatureInfo feature);
    }

    public interface ICustomFeatureStorage
    {
        IEnumerable<CustomFeatureDefinition> GetCustomFeatures();
        void SetCustomFeatures(IEnumerable<CustomFeatureDefinition> customFeatures);
    }

    public interface IDependentFeatureDescriptor<out T> : IFeatureDescriptor<T> where T : IFeature
    {
        bool DependsOn(string featureId);
        string[] Dependencies { get; }
        IEnumerable<(IFeatureDescriptor<IFeature> dependency, string usage)> MemberDependencies { get; }
    }

    public interface IFeaturGradientProvider
    {
        calnera.ImageAbstraction.IGradientDescriptor GetGradientDescriptor(Guid id);
        calnera.ImageAbstraction.IGradientDescriptor GetDefaultGradient();
    }

    /// <summary>
    /// Values are read by index. The Int64 and string getters can return null, while GetDoubleValue
    /// always returns a double.
    /// </summary>
    public interface IFeature
    {
        long? GetInt64Value(int index);
        double GetDoubleValue(int index);
        string? GetStringValue(int index);
    }

    public interface IFeatureCache
    {
        T GetFeature<T>(ICachableFeatureDescriptor<T> descriptor, long objectId, IFeatureContext featureContext, CancellationToken token) where T : class, IFeature;
        bool Enabled { get; }
        void FeatureStoreClosing(IFeatureStore store);
        void Stop();
    }

    public interface IFeatureContext : IDisposable
    {
        calnera.ImageAbstraction.IDocument Document { get; }
        IObjectStoreFactory Factory { get; }
        IObjectStore Store { get; }
        StorageObject GetObject(long id);
        calnera.ImageAbstraction.IImage5D? GetDocumentScope(StorageObject storageObject);
        calnera.ImageAbstraction.IImage5D? GetDocumentScope(long objectId);
        IObjectStoreCommands GetCommands();
        IObjectStore GetStore();
        DbFeature? GetDbFeature(string identifier);
        IFeatureStore FeatureStore { get; }
        TValue GetOrAdd<TValue>(object key, Func<TValue> valueFactory) where TValue : class;
        void SetRequiredParts(ObjectParts parts);
        void SetCurrentObject(StorageObject storageObject);
        void SetScope(calnera.ImageAbstraction.IImage5D image);
    }

    public interface IFeatureContextFactory
    {
        IFeatureContext Create(IEnumerable<IFeatureDescriptor<IFeature>> features);
    }

    /// <summary>
    /// Covariance on T lets a factory of a concrete feature type be registered where
    /// IFeatureDescriptorFactory&lt;IFeature&gt; is expected, as IFeatureRegistry.Factories does.
    /// </summary>
    public interface IFeatureDescriptorFactory<out T> where T : IFeature
    {
        string FactoryID { get; }
        string Name { get; }
        string Category { get; }
        string Description { get; }
        ICustomFeatureDescriptor<T> CreateFromJson(string featureId, string name, string parameter, string version);
        ICustomFeatureDescriptor<T> CreateFromObject(string featureId, string name, object parameter);
        IEnumerable<ICustomFeatureDescriptor<T>> CreateDefaultInstances();
    }

    /// <summary>
    /// Because T is covariant, a descriptor of GenericFeature or any other IFeature type can be
    /// stored in the registry's ICollection&lt;IFeatureDescriptor&lt;IFeature&gt;&gt;.
    /// </summary>
    public interface IFeatureDescriptor<out T> where T : IFeature
    {
        string Id { get; }
        string Name { get; }
        string Group { get; }
        string[] Categories { get; }
        bool IntensityBased { get; }
        int ValueCount { get; }

        T CreateInstance(IFeatureContext context, long objectId, CancellationToken token);
        ObjectParts GetRequiredParts();
        bool IsObjectSupported(byte objectTypeID);
        bool IsScopeSupported(calnera.ImageAbstraction.ScopeDescription scope);
        IReadOnlyList<FeatureMemberInfo> GetFeatureMemberInfos();
    }

    public interface IFeatureProvider
    {
        void RegisterFeatures(FeatureRegistry featureRegistry);
    }

    /// <summary>
    /// FeaturesChanged lets listeners learn of changes to the registered features. Lookup methods
    /// return null when nothing matches, as the nullable return types show.
    /// </summary>
    public interface IFeatureRegistry
    {
        event EventHandler FeaturesChanged;
        IFeatureCache FeatureCache { get; }
        ICollection<IFeatureDescriptor<IFeature>> Features { get; }
        ICollection<IFeatureDescriptorFactory<IFeature>> Factories { get; }
        IStoreFactoryProvider StorageProvider { get; }
        IFeaturGradientProvider GradientProvider { get; }
        Microsoft.Extensions.Logging.ILoggerFactory LoggerFactory { get; }

        void RegisterFeature(IFeatureDescriptor<IFeature> descriptor);
        void RegisterFeatureDescriptorFactory(IFeatureDescriptorFactory<IFeature> factory);
        void AddCustomFeature(ICustomFeatureDescriptor<IFeature> featureDescriptor);
        bool RemoveCustomFeature(ICustomFeatureDescriptor<IFeature> featureDescriptor);
        void RenameCustomFeature(ICustomFeatureDescriptor<IFeature> featureDescriptor, string name);
        bool CanRemoveCustomFeature(ICustomFeatureDescriptor<IFeature> featureDescriptor);

        IFeatureDescriptor<IFeature>? GetFeatureDescriptor(string id);
        IFeatureDescriptor<T>? GetFeatureDescriptor<T>(string id) where T : class, IFeature;
        TFeatureDescriptor? GetFeatureDescriptor<TFeatureDescriptor, TFeature>(string id) where TFeatureDescriptor : class, IFeatureDescriptor<TFeature> where TFeature : class, IFeature;
        IFeatureDescriptorFactory<IFeature>? GetFeatureDescriptorFactory(string factoryId);
        T? GetFeatureDescriptorFactory<T>(string factoryId) where T : class, IFeatureDescriptorFactory<IFeature>;
        void GetFeatureDescriptors(calnera.ImageAbstraction.ScopeDescription scope, List<IFeatureDescriptor<IFeature>> featureDescriptors);
        IFeatureDescriptor<IFeature>? FindFeatureByName(string name, out int valueIndex);
        IFeatureDescriptor<IFeature>[] ResolveDependencies(IFeatureDescriptor<IFeature> featureDescriptor);
    }

    /// <summary>
    /// Every method returns the builder, so configuration calls can be chained. UseStorageProvider
    /// is the only one whose parameter is declared nullable.
    /// </summary>
    public interface IFeatureRegistryBuilder
    {
        IFeatureRegistryBuilder AddFeatureProvider(IFeatureProvider provider);
        IFeatureRegistryBuilder AddFeatureProviders(IEnumerable<IFeatureProvider> providers);
        IFeatureRegistryBuilder AddFeatureProviders(Func<IEnumerable<IFeatureProvider>> getProviders);
        IFeatureRegistryBuilder UseCustomFeatureStorage(ICustomFeatureStorage customStorage);
        IFeatureRegistryBuilder UseCustomFeatureStorage(Func<ICustomFeatureStorage> getCustomStorage);
        IFeatureRegistryBuilder UseFeatureCache(IFeatureCache featureCache);
        IFeatureRegistryBuilder UseGradientProvider(IFeaturGradientProvider provider);
        IFeatureRegistryBuilder UseLoggerFactory(Microsoft.Extensions.Logging.ILoggerFactory loggerFactory);
        IFeatureRegistryBuilder UseStorageProvider(IStoreFactoryProvider? provider);
    }

    /// <summary>
    /// The Drop methods clear cached values at different scopes: all values, the intensity-based or
    /// pixel-size-based groups that FeatureFlags also names, or the values of the given objects.
    /// </summary>
    public interface IFeatureStore
    {
        void DropAll();
        void DropIntensityBasedValues();
        void DropPixelSizeBasedValues();
        void DropValuesForObjects(params long[] objectIds);
        byte[] GetCachedValue(long objectId, long featureId);
        void AddCacheEntry(long objectId, long featureId, byte[] value);
        /// <summary>
        /// Provides the numeric feature id that, together with an object id, keys GetCachedValue
        /// and AddCacheEntry.
        /// </summary>
        long GetOrCreateFeatureId(ICachableFeatureDescriptor<IFeature> descriptor);
    }

    public interface IFeatureStoreFactory
    {
        IFeatureStore FeatureStore { get; }
    }

    public interface IObjectTransform
    {
        void Apply(ObjectStoreUpdater objectStoreUpdater, StorageObject storageObject);
    }

    public interface IPersistentFeatureDescriptor : ICustomFeatureDescriptor<GenericFeature>, IFeatureDescriptor<GenericFeature>
    {
        GenericFeature CreateFeature();
        GenericFeature RestoreFeature(byte[] data);
    }

    public interface IPersistentFeatureGeneralCommands
    {
        void Delete(string identifier);
        void EnsurePersistentFeatureId(PersistentFeatureInfo info);
        PersistentFeatureDefinition? TryGetPersistentFeature(string identifier);
        IEnumerable<PersistentFeatureDefinition> GetPersistentFeatureDefinitions();
        void UpdateTagData(long tagId, TagData tagData);
    }

    public interface IPersistentFeatureValueCommands
    {
        void SavePersistentValue(long objectId, long featureId, byte[] value);
    }

    public interface IReadPersistentFeatureValueCommands
    {
        byte[] GetPersistentValue(long objectId, long featureId);
    }

    public interface ISortableFeatureDescriptor
    {
        IComparer<IFeature> GetComparer(int valueIndex);
    }

    public interface IStoreFactoryProvider
    {
        IObjectStoreFactory GetObjectStoreFactory(calnera.ImageAbstraction.IDocument document, bool useAnalysis);
        IFeatureStoreFactory GetFeatureStoreFactory(calnera.ImageAbstraction.IDocument document, bool useAnalysis);
    }

    public interface IStoredFeatureDbValue
    {
        double GetDoubleValue();
        long GetInt64Value();
        string GetStringValue();
    }

    public interface ITagFeatureDescriptor : IFeatureDescriptor<IFeature>
    {
        bool UsesTag(string tag);
    }

    public enum ParameterType
    {
        None,
        Numeric,
        Id,
        Boolean,
        String
    }

    /// <summary>
    /// Several names share one value, so Enum.ToString on such a value may return any of its
    /// aliases. Compare values, not names. There is no member with value 5.
    /// </summary>
    public enum ValueDataType
    {
        Undefined = 0,
        Double = 1,
        Integer = 2,
        Int32 = 3,
        String = 4,
        UInt64 = 6,
        XmlString = 7,
        Symbol = 8,
        Int16 = 9,
        Id = 10,
        Color = 11,
        DateTime = 12,
        TimeSpan = 13,
        Boolean = 14,
        StringList = 15,
        UInt32 = 16,
        Other = 99,
        /// <summary>
        /// ID and Id are the same value, 10, and differ only in case.
        /// </summary>
        ObjectType = 17, ID = Id, // the names of the object table (109); object types are read as Int64
        // The names the feature and export code uses for the values above.
        Int = Int32,
        Integer32 = Int32,
        Int64 = Integer,
        Integer64 = Integer,
        Float = Double,
        Float64 = Double,
        Scalar = Double
    }

}

namespace calnera.objectstore.features.impl
{
    public enum ComputeFeatureType
    {
        Product,
        Ratio,
        Sum,
        Difference,
        Min,
        Max
    }

}

namespace calnera.objectstore.features.aggregation
{
    /// <summary>
    /// Each value is produced by nameof, so the key string equals the member name, for example
    /// "PlateId".
    /// </summary>
    public static class AggregationMetadataKeys
    {
        public const string Well = nameof(Well);
        public const string Field = nameof(Field);
        public const string PlateId = nameof(PlateId);
        public const string StagePosition = nameof(StagePosition);
        public const string ImageType = nameof(ImageType);
        public const string FileName = nameof(FileName);
        public const string ImageSetName = nameof(ImageSetName);
    }

    public enum AggregationMode
    {
        Overall = 0,
        Mean = 1
    }

    /// <summary>
    /// Undefined is 0, so a default-initialized field of this type reads as Undefined rather than
    /// as a real statistic.
    /// </summary>
    public enum AggregationValue
    {
        Undefined = 0,
        Min = 1,
        Max = 2,
        Sum = 3,
        Mean = 4,
        Count = 5,
        SD = 6,
        Variance = 7
    }

    public enum CalculationFormula
    {
        Ratio,
        Product
    }

    public enum ColumnType
    {
        Metadata,
        ObjectFeature,
        ObjectCount,
        Calculation
    }

    public interface IAggregationMetadataProvider
    {
        string GetRegionMetadata(AggregationDataItem item, string metadataKey);
        string GetGroupMetadata(AggregationDataGroup group, string metadataKey);
    }
}

namespace calnera.objectstore.features.aggregation.columnTypes
{
    /// <summary>
    /// Names the column kinds a table can use. ExcelStylePosition, NumericString and StagePosition
    /// match the comparable types defined earlier in this file.
    /// </summary>
    internal enum TableColumnTypes
    {
        Default,
        Long,
        LongFromString,
        ExcelStylePosition,
        NumericString,
        StagePosition
    }
}
