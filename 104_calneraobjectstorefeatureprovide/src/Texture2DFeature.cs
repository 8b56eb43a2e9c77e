/*
 * Computes sixteen texture statistics (mean and standard deviation of spot, hole, edge, ridge,
 * valley, saddle, bright and dark responses) for one object on one image channel at one scale, and
 * stores them in a byte form for caching. The factory turns a TextureFeatureParameter, given as
 * JSON or as an object, into a descriptor whose id and display name are derived from the channel,
 * size and normalize values. The descriptor's CreateInstance hands the request to
 * FeatureCache.Instance, and the descriptor also provides the calculation, serialization and
 * deserialization methods of the cachable interface. A calculation runs a ProcessingEvaluator over
 * the object's region masks, one z plane at a time, and copies the first aggregated statistics
 * result into a Texture2DFeature record. The record then exposes its values by index, either as
 * doubles or as invariant-culture strings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;

using calnera.objectstore.features;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
using calnera.objectstore.featureprovider.utils;

using calnera.ImageAbstraction;
using calnera.processing;
using calnera.processing.data;
using calnera.processing.settings;

namespace calnera.objectstore.featureprovider
{
    // the record represents the calculated value of the feature
    [GenerateIndexAccessor]
    public record Texture2DFeature : IFeature
    {
        /// <summary>
        /// The index in each attribute must match the case in GetDoubleValue and GetStringValue
        /// that returns the same property, because callers read values by index.
        /// </summary>
        [UnitlessFeatureMember("Spot (Mean)", 0, ValueDataType.Double)]
        public double SpotMean { get; init; }

        [UnitlessFeatureMember("Spot (SD)", 1, ValueDataType.Double)]
        public double SpotSD { get; init; }

        [UnitlessFeatureMember("Hole (Mean)", 2, ValueDataType.Double)]
        public double HoleMean { get; init; }

        [UnitlessFeatureMember("Hole (SD)", 3, ValueDataType.Double)]
        public double HoleSD { get; init; }

        [UnitlessFeatureMember("Edge (Mean)", 4, ValueDataType.Double)]
        public double EdgeMean { get; init; }

        [UnitlessFeatureMember("Edge (SD)", 5, ValueDataType.Double)]
        public double EdgeSD { get; init; }

        [UnitlessFeatureMember("Ridge (Mean)", 6, ValueDataType.Double)]
        public double RidgeMean { get; init; }

        [UnitlessFeatureMember("Ridge (SD)", 7, ValueDataType.Double)]
        public double RidgeSD { get; init; }

        [UnitlessFeatureMember("Valley (Mean)", 8, ValueDataType.Double)]
        public double ValleyMean { get; init; }

        [UnitlessFeatureMember("Valley (SD)", 9, ValueDataType.Double)]
        public double ValleySD { get; init; }

        [UnitlessFeatureMember("Saddle (Mean)", 10, ValueDataType.Double)]
        public double SaddleMean { get; init; }

        [UnitlessFeatureMember("Saddle (SD)", 11, ValueDataType.Double)]
        public double SaddleSD { get; init; }

        [UnitlessFeatureMember("Bright (Mean)", 12, ValueDataType.Double)]
        public double BrightMean { get; init; }

        [UnitlessFeatureMember("Bright (SD)", 13, ValueDataType.Double)]
        public double BrightSD { get; init; }

        [UnitlessFeatureMember("Dark (Mean)", 14, ValueDataType.Double)]
        public double DarkMean { get; init; }

        [UnitlessFeatureMember("Dark (SD)", 15, ValueDataType.Double)]
        public double DarkSD { get; init; }

        #region Feature Implementation

        /// <summary>
        /// The record has no integer members, so every index, including 0 to 15, throws here.
        /// </summary>
        public long? GetInt64Value(int index)
        {
            throw new ArgumentOutOfRangeException("index");
        }

        public double GetDoubleValue(int index)
        {
            switch (index)
            {
                case 0: return SpotMean;
                case 1: return SpotSD;
                case 2: return HoleMean;
                case 3: return HoleSD;
                case 4: return EdgeMean;
                case 5: return EdgeSD;
                case 6: return RidgeMean;
                case 7: return RidgeSD;
                case 8: return ValleyMean;
                case 9: return ValleySD;
                case 10: return SaddleMean;
                case 11: return SaddleSD;
                case 12: return BrightMean;
                case 13: return BrightSD;
                case 14: return DarkMean;
                case 15: return DarkSD;
                default: throw new ArgumentOutOfRangeException("index");
            }
        }

        /// <summary>
        /// Invariant culture keeps the decimal separator a dot whatever the thread culture is, so
        /// 0.5 prints as "0.5" and not "0,5".
        /// </summary>
        public string GetStringValue(int index)
        {
            switch (index)
            {
                case 0: return SpotMean.ToString(CultureInfo.InvariantCulture);
                case 1: return SpotSD.ToString(CultureInfo.InvariantCulture);
                case 2: return HoleMean.ToString(CultureInfo.InvariantCulture);
                case 3: return HoleSD.ToString(CultureInfo.InvariantCulture);
                case 4: return EdgeMean.ToString(CultureInfo.InvariantCulture);
                case 5: return EdgeSD.ToString(CultureInfo.InvariantCulture);
                case 6: return RidgeMean.ToString(CultureInfo.InvariantCulture);
                case 7: return RidgeSD.ToString(CultureInfo.InvariantCulture);
                case 8: return ValleyMean.ToString(CultureInfo.InvariantCulture);
                case 9: return ValleySD.ToString(CultureInfo.InvariantCulture);
                case 10: return SaddleMean.ToString(CultureInfo.InvariantCulture);
                case 11: return SaddleSD.ToString(CultureInfo.InvariantCulture);
                case 12: return BrightMean.ToString(CultureInfo.InvariantCulture);
                case 13: return BrightSD.ToString(CultureInfo.InvariantCulture);
                case 14: return DarkMean.ToString(CultureInfo.InvariantCulture);
                case 15: return DarkSD.ToString(CultureInfo.InvariantCulture);
            }

            throw new ArgumentOutOfRangeException("index");
        }

        #endregion
    }

    // this class will be responsible for calculating the feature value for a given object id
    public class Texture2DFeatureDescriptor : FeatureDescriptor<Texture2DFeature>, ICustomFeatureDescriptor<Texture2DFeature>, IChannelFeatureDescriptor<Texture2DFeature>, ICachableFeatureDescriptor<Texture2DFeature>
    {
        /// <summary>
        /// Cached value layout: one version byte followed by the sixteen doubles in index order. If
        /// DoubleSize is 8, that is 1 + 8 * 16 = 129 bytes.
        /// </summary>
        static readonly int resultSize = sizeof(byte) + CalculationHelper.DoubleSize * 16;

        /// <summary>
        /// Deserialize rejects any cached bytes whose first byte differs from this value, so a
        /// change to the byte layout needs a new value here.
        /// </summary>
        const byte currentVersion = 1;

        public Texture2DFeatureDescriptor(string featureId, string name, int channel, double size, bool normalize)
                : base(featureId, name)
        {
            Channel = channel;
            Size = size;
            Normalize = normalize;

            // Descriptors start in the "Advanced" category; CreateDefaultInstances clears this for
            // one of its sizes.
            Categories = new string[] { "Advanced" };
        }

        #region IChannelFeatureDescriptor implementation

        public override string Group => "Segments";

        public int Channel { get; }
        public double Size { get; }
        public bool Normalize { get; }

        #endregion

        #region ICustomFeatureDescriptor implementation

        public string FactoryID => Texture2DFeatureDescriptorFactory.ID;

        /// <summary>
        /// Rebuilds the parameter from the stored properties, so a descriptor passed back through
        /// the factory's CreateDescriptor gets the same id and name.
        /// </summary>
        CustomFeatureParameter ICustomFeatureDescriptor<Texture2DFeature>.Parameter
            => new TextureFeatureParameter()
            {
                Channel = Channel,
                Size = Size,
                Normalize = Normalize,
            };

        /// <summary>
        /// Renaming is turned off and Rename does nothing, because the name is always derived from
        /// the parameters in the factory.
        /// </summary>
        public bool CanRename => false;
        public void Rename(string name)
        {
        }

        #endregion

        #region FeatureDescriptor implementation

        /// <summary>
        /// Channel is zero-based, so channel 2 needs a scope with at least three channels; a null
        /// scope is never supported.
        /// </summary>
        public override bool IsScopeSupported(ScopeDescription scope)
            => scope != null && scope.Channels > Channel;

        /// <summary>
        /// Results come through the shared cache rather than from a direct call to
        /// CalculateFeature.
        /// </summary>
        public override Texture2DFeature CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
            => FeatureCache.Instance.GetFeature(this, objectId, context, token);

        /// <summary>
        /// Geometries are needed because CalculateFeature builds its masks from
        /// storageObject.Geometries.
        /// </summary>
        public override ObjectParts GetRequiredParts() => ObjectParts.MEASUREMENTS |
                                                         ObjectParts.GEOMETRIES;

        public override bool IntensityBased => true;

        public bool PixelSizeBased => true;

        public override bool IsObjectSupported(byte objectTypeID)
        {
            return objectTypeID == 20 ||
                   objectTypeID == 30;
        }

        #endregion

        #region ICachableFeatureDescriptor implementation

        /// <summary>
        /// Looks up the object by id and runs the full calculation; null means the object is
        /// missing, of a type that is not handled, has an invalid channel, or the run was cancelled
        /// or produced no result.
        /// </summary>
        public Texture2DFeature? CalculateFeature(IFeatureContext context, long objectId, CancellationToken token)
        {
            var storageObject = context.GetObject(objectId);
            var feature = CalculateFeature(context, storageObject, token);

            if (feature == null)
                return null;
            else
                return feature;
        }

        /// <summary>
        /// Same calculation as above, but the result is turned into the versioned byte form; null
        /// is passed through unchanged.
        /// </summary>
        public byte[]? CalculateCacheValue(IFeatureContext context, StorageObject storageObject, CancellationToken token)
        {
            var feature = CalculateFeature(context, storageObject, token);
            if (feature == null)
                return null;
            return Serialize(feature);
        }

        public Texture2DFeature? CreateFeatureFromCacheValue(IFeatureContext context, long objectId, byte[]? cacheValue)
        {
            // since an empty feature is better than no feature in this case, we create a new one
            return Deserialize(cacheValue);
        }

        /// <summary>
        /// The argument order given to CopyBytes sets the byte layout and must match the offsets
        /// read in Deserialize.
        /// </summary>
        byte[] Serialize(Texture2DFeature feature)
        {
            byte[] result = new byte[resultSize];

            int offset = 0;
            // The version byte goes first, so the doubles start at offset 1.
            result[offset++] = currentVersion;

            ValueConverter.CopyBytes(result, offset, feature.SpotMean, feature.SpotSD, feature.HoleMean, feature.HoleSD,
                feature.EdgeMean, feature.EdgeSD, feature.RidgeMean, feature.RidgeSD,
                feature.ValleyMean, feature.ValleySD, feature.SaddleMean, feature.SaddleSD,
                feature.BrightMean, feature.BrightSD, feature.DarkMean, feature.DarkSD);

            return result;
        }

        Texture2DFeature? Deserialize(byte[]? data)
        {
            if (data == null || data.Length == 0)
            {
                // return empty feature
                return new Texture2DFeature();
            }

            // The version is checked before the length, so bytes from another version fail with
            // the version message even when their size also differs.
            if (data[0] != currentVersion)
                throw new ArgumentException("The feature value to deserialize has the wrong version.");

            // A shorter or longer array is rejected instead of being partly read.
            if (data.Length != resultSize)
                throw new ArgumentException("The feature value to deserialize has the wrong size.");

            // Value k is read at 1 + k * DoubleSize; for example, index 15 (DarkSD) starts at byte
            // 1 + 15 * 8 = 121 when DoubleSize is 8.
            int offset = 1;
            Texture2DFeature feature = new Texture2DFeature
            {
                SpotMean = ValueConverter.ToDouble(data, offset),
                SpotSD = ValueConverter.ToDouble(data, offset + 1 * CalculationHelper.DoubleSize),
                HoleMean = ValueConverter.ToDouble(data, offset + 2 * CalculationHelper.DoubleSize),
                HoleSD = ValueConverter.ToDouble(data, offset + 3 * CalculationHelper.DoubleSize),
                EdgeMean = ValueConverter.ToDouble(data, offset + 4 * CalculationHelper.DoubleSize),
                EdgeSD = ValueConverter.ToDouble(data, offset + 5 * CalculationHelper.DoubleSize),
                RidgeMean = ValueConverter.ToDouble(data, offset + 6 * CalculationHelper.DoubleSize),
                RidgeSD = ValueConverter.ToDouble(data, offset + 7 * CalculationHelper.DoubleSize),
                ValleyMean = ValueConverter.ToDouble(data, offset + 8 * CalculationHelper.DoubleSize),
                ValleySD = ValueConverter.ToDouble(data, offset + 9 * CalculationHelper.DoubleSize),
                SaddleMean = ValueConverter.ToDouble(data, offset + 10 * CalculationHelper.DoubleSize),
                SaddleSD = ValueConverter.ToDouble(data, offset + 11 * CalculationHelper.DoubleSize),
                BrightMean = ValueConverter.ToDouble(data, offset + 12 * CalculationHelper.DoubleSize),
                BrightSD = ValueConverter.ToDouble(data, offset + 13 * CalculationHelper.DoubleSize),
                DarkMean = ValueConverter.ToDouble(data, offset + 14 * CalculationHelper.DoubleSize),
                DarkSD = ValueConverter.ToDouble(data, offset + 15 * CalculationHelper.DoubleSize),
            };

            return feature;
        }

        #endregion

        /// <summary>
        /// Shared calculation path. It returns null, never an exception, for objects that cannot be
        /// evaluated or when cancellation is requested.
        /// </summary>
        Texture2DFeature? CalculateFeature(IFeatureContext context, StorageObject storageObject, CancellationToken token)
        {
            if (storageObject is null)
                return null;

            // Only these four numeric type ids are evaluated; any other type yields null.
            if (storageObject.NumericTypeId != 30 &&
                storageObject.NumericTypeId != 10 &&
                storageObject.NumericTypeId != 11 &&
                storageObject.NumericTypeId != 20)
                return null;

            var image = context.GetDocumentScope(storageObject);
            if (image is null)
                return null;

            // Guards against a channel the object's image does not have, for example channel 3 on
            // a three-channel image, where SizeC is 3.
            if (Channel < 0 || Channel >= image.Bounds.SizeC)
                return null;

            // The settings take a diameter, so Size is doubled; a Size of 0.5 gives a Diameter of
            // 1.0. The aggregator combines the results of all Evaluate calls into the statistics
            // read after Finish.
            var evaluator = new ProcessingEvaluator<Texture2DStatistics>(image, Channel, ImageEvaluationIdentifiers.Texture2DEvaluatorId,
                new IProcessingSettings[] { new Texture2DSettings() { Diameter = 2d * Size, Normalize = Normalize } },
                new Texture2DStatisticsAggregator());
            // Finish runs in the finally block, so the evaluator is finished even on an early
            // return after a failed Initialize or a cancellation.
            try
            {
                if (!evaluator.Initialize())
                    return null;

                // Objects with geometries are measured through each geometry's own mask; otherwise
                // the object's X/Y bounding rectangle is used as the mask.
                if (storageObject.Geometries.Count > 0)
                {
                    foreach (var geometry in storageObject.Geometries)
                    {
                        geometry.GetRegionMask();
                        // Z bounds are inclusive, so Z1 = 0 and Z2 = 2 evaluate three planes; only
                        // time point T1 of the object is used.
                        for (int z = geometry.Bounds.Z1; z <= geometry.Bounds.Z2; ++z)
                        {
                            // Checked before each plane so a cancelled run stops early and returns
                            // no partial result.
                            if (token.IsCancellationRequested)
                                return null;

                            evaluator.Evaluate(geometry.GetRegionMask(), z, storageObject.Bounds.T1, token);
                        }
                    }
                }
                else
                {
                    // The rectangle spans the object's X1,Y1 to X2,Y2 bounds and is reused for
                    // every z plane.
                    var mask = new RectangleRegionMask(new(storageObject.Bounds.X1, storageObject.Bounds.Y1, storageObject.Bounds.X2, storageObject.Bounds.Y2));
                    for (int z = storageObject.Bounds.Z1; z <= storageObject.Bounds.Z2; ++z)
                    {
                        if (token.IsCancellationRequested)
                            return null;

                        evaluator.Evaluate(mask, z, storageObject.Bounds.T1, token);
                    }
                }
            }
            finally { evaluator.Finish(); }

            // Cancellation during the last Evaluate call is caught here, after Finish, so a
            // possibly incomplete aggregate is not returned.
            if (token.IsCancellationRequested)
                return null;

            // Only the first aggregated entry is used; an empty or null evaluation gives null.
            var stats = evaluator.GetEvaluation()?.FirstOrDefault();
            if (stats is null)
                return null;

            // Copies the sixteen statistic values one by one into the record's matching
            // properties.
            return new Texture2DFeature
            {
                SpotMean = stats.SpotMean,
                SpotSD = stats.SpotSD,
                HoleMean = stats.HoleMean,
                HoleSD = stats.HoleSD,
                EdgeMean = stats.EdgeMean,
                EdgeSD = stats.EdgeSD,
                RidgeMean = stats.RidgeMean,
                RidgeSD = stats.RidgeSD,
                ValleyMean = stats.ValleyMean,
                ValleySD = stats.ValleySD,
                SaddleMean = stats.SaddleMean,
                SaddleSD = stats.SaddleSD,
                BrightMean = stats.BrightMean,
                BrightSD = stats.BrightSD,
                DarkMean = stats.DarkMean,
                DarkSD = stats.DarkSD,
            };
        }
    }

    /// <summary>
    /// Builds Texture2DFeatureDescriptor instances from stored or passed parameters and supplies a
    /// default set for channels 0 to 14.
    /// </summary>
    public class Texture2DFeatureDescriptorFactory : FeatureDescriptorFactory<Texture2DFeature>
    {
        public Texture2DFeatureDescriptorFactory()
            : base("calnera.analysis.features.texture2d", "Texture 2D")
        {
        }

        /// <summary>
        /// This matches the id passed to the base constructor and is the prefix of every id that
        /// GetFeatureId builds.
        /// </summary>
        public const string ID = "calnera.analysis.features.texture2d";

        public override string Category => "Segments";
        public override string Description => "Texture 2D (Spot, Edges, Ridges, etc.) for a specific channel at a specific scale";

        /// <summary>
        /// Returns null when the parameter JSON cannot be parsed; the version argument is not read
        /// here.
        /// </summary>
        public override ICustomFeatureDescriptor<Texture2DFeature>? CreateFromJson(string featureId, string name, string parameter, string version)
        {
            var parsedParameter = TextureFeatureParameter.FromJSON(parameter);
            if (parsedParameter is null)
                return null;

            return CreateDescriptor(featureId, name, parsedParameter);
        }

        /// <summary>
        /// Any parameter object that is not a TextureFeatureParameter, including null, gives null.
        /// </summary>
        public override ICustomFeatureDescriptor<Texture2DFeature>? CreateFromObject(string featureId, string name, object parameter)
        {
            if (parameter is not TextureFeatureParameter parsedParameter)
                return null;

            return CreateDescriptor(featureId, name, parsedParameter);
        }

        /// <summary>
        /// The identifier depends only on the parameters, e.g. channel 0, size 0.5, normalized
        /// gives "calnera.analysis.features.texture2d [0,0.5,1]".
        /// </summary>
        public static string GetFeatureId(int channel, double size, bool normalize)
        {
            string channelS = channel.ToString(CultureInfo.InvariantCulture);
            string sizeS = size.ToString(CultureInfo.InvariantCulture);
            string normalizeS = normalize ? "1" : "0";

            // The id holds the raw zero-based channel, the invariant-culture size and 1 or 0 for
            // normalize.
            return $"{ID} [{channelS},{sizeS},{normalizeS}]";
        }

        public ICustomFeatureDescriptor<Texture2DFeature> CreateDescriptor(string featureId, string name, TextureFeatureParameter parsedParameter)
        {
            int channel = parsedParameter.Channel;
            double size = parsedParameter.Size;
            bool normalize = parsedParameter.Normalize;
            // The featureId and name passed in are replaced, so descriptors with equal parameters
            // always get equal ids and names, whatever the caller supplied.
            featureId = GetFeatureId(channel, size, normalize);
            name = GetFeatureName(channel, size, normalize);

            return new Texture2DFeatureDescriptor(featureId, name, channel, size, normalize);
        }

        public string GetFeatureName(int channel, double size, bool normalize)
        {
            // The display name counts channels from 1 while the id counts from 0: channel 0 with
            // size 0.5 and normalize false becomes "Texture 2D #1 Size 0.5µm unnormalized".
            string channelS = (channel + 1).ToString(CultureInfo.InvariantCulture);
            string sizeS = size.ToString(CultureInfo.InvariantCulture);

            return $"Texture 2D #{channelS} Size {sizeS}µm{(normalize ? "" : " unnormalized")}";
        }

        /// <summary>
        /// Yields 15 channels times 4 sizes (0.5, 1, 5 and 10), 60 normalized descriptors in all,
        /// lazily as the caller enumerates.
        /// </summary>
        public override IEnumerable<ICustomFeatureDescriptor<Texture2DFeature>>? CreateDefaultInstances()
        {
            for (int channel = 0; channel <= 14; channel++)
            {
                yield return CreateDescriptor(null, null, new TextureFeatureParameter() { Channel = channel, Size = 0.5d, Normalize = true });
                // The cast is needed because CreateDescriptor returns the interface, and only the
                // concrete class exposes the Categories setting changed below.
                var descriptor = CreateDescriptor(null, null, new TextureFeatureParameter() { Channel = channel, Size = 1, Normalize = true }) as Texture2DFeatureDescriptor;
                // Clearing the categories takes the size-1 descriptor out of "Advanced", while the
                // other three sizes keep that category.
                descriptor!.Categories = new string[0];
                yield return descriptor;
                yield return CreateDescriptor(null, null, new TextureFeatureParameter() { Channel = channel, Size = 5.0d, Normalize = true });
                yield return CreateDescriptor(null, null, new TextureFeatureParameter() { Channel = channel, Size = 10.0d, Normalize = true });
            };
        }
    }
}
