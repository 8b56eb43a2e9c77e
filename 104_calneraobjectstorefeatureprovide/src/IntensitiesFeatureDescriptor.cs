/*
 * Computes min, max, sum, sum of squares and derived statistics of pixel intensities for one
 * channel over the region of a stored object. GetProcessorResult picks the sampling path by object
 * kind (markers, geometries or the plain bounding box) and feeds every plane it reads into one
 * accumulating processor held by the nested IntensityCalculator. CreateInstance goes through the
 * shared FeatureCache. CalculateCacheValue packs the accumulated totals into a versioned byte
 * array, CreateFeatureFromCacheValue unpacks it, and both paths end in
 * IntensityCalculator.CreateFeature.
 */
using System.Drawing;
using Microsoft.Extensions.Logging;
using calnera.ImageAbstraction;
using calnera.objectstore.features;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
using calnera.objectstore.featureprovider.imagedata;
using calnera.objectstore.featureprovider.utils;

namespace calnera.objectstore.featureprovider
{
    public class IntensitiesFeatureDescriptor :
        FeatureDescriptor<IntensitiesFeature>,
        IChannelFeatureDescriptor<IntensitiesFeature>,
        ICachableFeatureDescriptor<IntensitiesFeature>
    {
        public IntensitiesFeatureDescriptor(string featureId, string name, int channel) : base(featureId, name)
        {
            Channel = channel;
        }

        public override string Group => "Segments";

        public int Channel { get; }

        public string FactoryID => IntensitiesFeatureDescriptorFactory.ID;

        public bool CanRename => false;

        /// <summary>
        /// Exposes the channel as a ChannelFeatureParameter, the same parameter type that the
        /// factory's CreateDescriptor takes.
        /// </summary>
        CustomFeatureParameter ICustomFeatureDescriptor<IntensitiesFeature>.Parameter => new ChannelFeatureParameter() { Channel = Channel };

        public override bool IntensityBased => true;

        public bool PixelSizeBased => false;

        /// <summary>
        /// Written as the first byte of every cached value; DeserializeProcessorResult refuses any
        /// other first byte, so values written with a different layout byte are never read back.
        /// </summary>
        private const byte currentVersion = 1;

        /// <summary>
        /// 41 bytes: one version byte, four 8-byte doubles (Min, Max, Sum and SumSquared at offsets
        /// 1, 9, 17 and 25) and an 8-byte Count at offset 33.
        /// </summary>
        private static readonly int resultSize = 41;

        public void Rename(string name)
        { }

        /// <summary>
        /// Accepts the same four type ids that GetProcessorResult lets through; any other id yields
        /// no feature.
        /// </summary>
        public override bool IsObjectSupported(byte objectTypeID)
        {
            switch (objectTypeID)
            {
                case 10:
                case 11:
                case 20:
                case 30:
                    return true;
                default:
                    return false;
            }
        }

        public override bool IsScopeSupported(ScopeDescription scope)
        {
            if (scope == null)
                return false;

            // Channel is zero-based, so Channel 2 needs a scope with at least 3 channels.
            return scope.Channels > Channel;
        }

        public override ObjectParts GetRequiredParts()
        {
            return ObjectParts.Parts | ObjectParts.Geometry | ObjectParts.OpsLayers;
        }

        public IntensitiesFeature CalculateFeature(IFeatureContext context, long objectId, CancellationToken token)
        {
            var storageObject = context.GetObject(objectId);

            var processorResult = GetProcessorResult(context, storageObject, token);
            if (processorResult is null)
                return null;

            return IntensityCalculator.CreateFeature(processorResult);
        }

        public override IntensitiesFeature CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
        {
            // Goes through the shared FeatureCache rather than calling CalculateFeature directly.
            return FeatureCache.Instance.GetFeature(this, objectId, context, token);
        }

        public IntensitiesFeature CreateFeatureFromCacheValue(IFeatureContext context, long objectId, byte[] cacheValue)
        {
            // A null or empty cache value gives a new ProcessorResult instead of an exception,
            // while a wrong version byte or a wrong length throws from DeserializeProcessorResult.
            return IntensityCalculator.CreateFeature(DeserializeProcessorResult(cacheValue));
        }

        private ProcessorResult GetProcessorResult(IFeatureContext context, StorageObject storageObject, CancellationToken token)
        {
            if (storageObject == null)
                return null;

            // Repeats the type filter of IsObjectSupported, so an unsupported object gives null
            // even when this is called directly.
            switch (storageObject.NumericTypeId)
            {
                case 30:
                case 10:
                case 11:
                case 20:
                    break;
                default:
                    return null;
            }

            var documentScope = context.GetDocumentScope(storageObject);
            if (documentScope == null)
                return null;

            // The channel is checked against the real image here because IsScopeSupported is not
            // called on this path; an out-of-range channel gives null instead of a failed read.
            if (Channel < 0 || Channel >= documentScope.Bounds.SizeC)
                return null;

            // The calculator owns the processor, so the result must be taken inside this using
            // block, because after Dispose the processor is null.
            using (var intensityCalculator = new IntensityCalculator(documentScope, Channel))
            {
                // Type 11 objects are sampled marker by marker. Other types are sampled through
                // each geometry at the object's first time point T1, or through the whole bounding
                // box when they have no geometries.
                if (storageObject.NumericTypeId == 11)
                    intensityCalculator.ProcessMultiMarker(storageObject);
                else if (storageObject.Geometries.Count > 0)
                {
                    foreach (var geometry in storageObject.Geometries)
                        intensityCalculator.ProcessGeometry(geometry, storageObject.Bounds.T1);
                }
                else
                    intensityCalculator.ProcessBounds(storageObject);

                return intensityCalculator.GetProcessorResult();
            }
        }

        public byte[] CalculateCacheValue(IFeatureContext context, StorageObject storageObject, CancellationToken token)
        {
            var processorResult = GetProcessorResult(context, storageObject, token);
            // Null here means there is nothing to cache: no object, an unsupported type, no
            // document scope, or a channel outside the image.
            if (processorResult == null)
                return null;

            return Serialize(processorResult);
        }

        private byte[] Serialize(ProcessorResult processorResult)
        {
            var data = new byte[resultSize];

            var offset = 0;
            data[offset++] = currentVersion;
            // CopyBytes returns the offset after the last value written, so Count lands at offset
            // 33.
            offset = ValueConverter.CopyBytes(data, offset, processorResult.Min, processorResult.Max, processorResult.Sum, processorResult.SumSquared);
            ValueConverter.CopyBytes(data, offset, processorResult.Count);

            return data;
        }

        private ProcessorResult DeserializeProcessorResult(byte[] data)
        {
            if (data == null || data.Length == 0)
                return new ProcessorResult();

            // The version is checked before the length, so a blob with a different first byte
            // reports the wrong version whatever its size.
            if (data[0] != currentVersion)
                throw new ArgumentException("The ProcessorResult to deserialize has the wrong version.");
            if (data.Length != resultSize)
                throw new ArgumentException("The ProcessorResult to deserialize has the wrong size.");

            return new ProcessorResult()
            {
                Min = ValueConverter.ToDouble(data, 1),
                Max = ValueConverter.ToDouble(data, 9),
                Sum = ValueConverter.ToDouble(data, 17),
                SumSquared = ValueConverter.ToDouble(data, 25),
                Count = ValueConverter.ToInt64(data, 33),
            };
        }

        /// <summary>
        /// Accumulates samples from any number of 2D reads into one processor chosen by pixel type;
        /// every Process call adds to the same running totals until GetProcessorResult reads them.
        /// </summary>
        private class IntensityCalculator : IDisposable
        {
            public IntensityCalculator(IImage5D image, int channel)
            {
                m_image = image;
                m_channel = channel;
                m_processor = ProcessorFactory.Create(image.PixelType);
                // SumSquaredMinMax is bound once and reused for every chunk of samples, whether
                // called directly or passed to a region mask.
                m_processAction = m_processor.SumSquaredMinMax;
            }

            public void ProcessGeometry(Geometry geometry, int t)
            {
                if (geometry is null || geometry.Bounds == null)
                    return;

                var geometryBounds = geometry.Bounds;
                // The product is taken in long so it cannot overflow. For example, 50000 by 50000
                // pixels at 1 byte per pixel is 2.5 billion bytes, which is above int.MaxValue, so
                // the geometry is logged and skipped and adds no samples.
                if ((long)geometryBounds.SizeX * geometryBounds.SizeY * m_image.PixelType.Info().SizeInBytes > int.MaxValue)
                {
                    var factory = FeatureRegistry.Instance.LoggerFactory.CreateLogger<IntensitiesFeatureDescriptor>();
                    factory.LogError(ObjectStoreEventIds.Features_GeometryToLarge, "Can not process geometry {id}. Bounds to large.", new object[] { geometry.Id });
                    return;
                }

                var mask = geometry.GetRegionMask();

                using var buffer = ImageBuffer.CreateNative(m_image.PixelType, geometryBounds.SizeX, geometryBounds.SizeY);
                // Tracks whether the buffer already holds cleared data, so a run of out-of-range
                // planes clears it once instead of on every plane.
                var clearBuffer = false;
                buffer.Allocate();

                var imageBounds = m_image.Bounds.Bounds2D;
                var geometryBounds2D = new Rectangle(geometryBounds.X1, geometryBounds.Y1, geometryBounds.SizeX, geometryBounds.SizeY);
                int maxZ = m_image.GetSizeZ(t);
                int z0 = geometryBounds.Z1;
                int z1 = geometryBounds.Z2;
                var reader = m_image.Get2D();

                // Z1 and Z2 are both inclusive. Planes outside the image still go through the mask
                // with the cleared buffer, so they add samples.
                for (int z = z0; z <= z1; z++)
                {
                    if (z >= 0 && z < maxZ)
                    {
                        reader.ReadImage(imageBounds, geometryBounds2D, buffer, t, z, m_channel);
                        clearBuffer = false;
                    }
                    else
                    {
                        if (!clearBuffer)
                        {
                            buffer.Clear();
                            clearBuffer = true;
                        }
                    }

                    m_processor.SetData(buffer.DataPtr);
                    // The mask receives the process action and decides which sample ranges of the
                    // buffer are accumulated.
                    mask.Process2D(geometryBounds.X1, geometryBounds.Y1, geometryBounds.SizeX, geometryBounds.SizeY, m_processAction);
                }
            }

            public void ProcessBounds(StorageObject storageObject)
            {
                if (storageObject is null || storageObject.Bounds == null)
                    return;

                var bounds = storageObject.Bounds;
                // An empty extent in any dimension leaves the totals untouched.
                if (bounds == null || bounds.SizeX <= 0 || bounds.SizeY <= 0 || bounds.SizeZ <= 0 || bounds.SizeT <= 0)
                    return;

                if ((long)bounds.SizeX * bounds.SizeY * m_image.PixelType.Info().SizeInBytes > int.MaxValue)
                {
                    var factory = FeatureRegistry.Instance.LoggerFactory.CreateLogger<IntensitiesFeatureDescriptor>();
                    factory.LogError(ObjectStoreEventIds.Features_ObjectToLarge, "Can not process object {id}. Bounds to large.", new object[] { storageObject.Id });
                    return;
                }

                using var buffer = ImageBuffer.CreateNative(m_image.PixelType, bounds.SizeX, bounds.SizeY);
                buffer.Allocate();

                var imageBounds = m_image.Bounds.Bounds2D;
                var geometryBounds2D = new Rectangle(bounds.X1, bounds.Y1, bounds.SizeX, bounds.SizeY);
                int t0 = bounds.T1;
                int t1 = bounds.T2;
                int z0 = bounds.Z1;
                int z1 = bounds.Z2;
                // This is the last sample index, since the process action takes a first and a last
                // index; a 1 by 1 buffer uses (0, 0), as in ProcessMultiMarker.
                int bufferLength = (int)(buffer.SampleCount - 1); // the bounds are checked against int.MaxValue above

                var reader = m_image.Get2D();

                for (int t = t0; t <= t1; t++)
                {
                    // A time point outside the image gives maxZ 0, so every plane at that time is
                    // cleared and still counted.
                    int maxZ = t >= 0 && t < m_image.Bounds.SizeT ? m_image.GetSizeZ(t) : 0;
                    for (int z = z0; z <= z1; z++)
                    {
                        if (z >= 0 && z < maxZ)
                        {
                            reader.ReadImage(imageBounds, geometryBounds2D, buffer, t, z, m_channel);
                        }
                        else
                        {
                            buffer.Clear();
                        }

                        m_processor.SetData(buffer.DataPtr);
                        m_processAction(0, bufferLength);
                    }
                }
            }

            public void ProcessMultiMarker(StorageObject storageObject)
            {
                if (storageObject is null || storageObject.Bounds == null)
                    return;

                var bounds = storageObject.Bounds;
                if (bounds == null || bounds.SizeX <= 0 || bounds.SizeY <= 0 || bounds.SizeZ <= 0 || bounds.SizeT <= 0)
                    return;

                // Only the first MultiMarkerGeometry is used; without one, the object is sampled
                // by its bounding box instead.
                var markersGeometry = storageObject.Geometries?.OfType<MultiMarkerGeometry>().FirstOrDefault();
                if (markersGeometry is null)
                {
                    ProcessBounds(storageObject);
                    return;
                }

                using var buffer = ImageBuffer.CreateNative(m_image.PixelType, 1, 1);
                buffer.Allocate();

                var imageBounds = m_image.Bounds.Bounds2D;
                // All markers are read at the object's first time point T1, one pixel each at the
                // marker's X, Y and Z.
                int t = storageObject.Bounds.T1;
                int maxZ = t >= 0 && t < m_image.Bounds.SizeT ? m_image.GetSizeZ(t) : 0;

                var reader = m_image.Get2D();
                foreach (var marker in markersGeometry.Markers)
                {
                    if (marker.Z >= 0 && marker.Z < maxZ)
                    {
                        var bounds2D = new Rectangle(marker.X, marker.Y, 1, 1);
                        reader.ReadImage(imageBounds, bounds2D, buffer, t, marker.Z, m_channel);
                    }
                    else
                    {
                        // A marker on a plane outside the image still contributes one sample from
                        // the cleared 1 by 1 buffer.
                        buffer.Clear();
                    }

                    m_processor.SetData(buffer.DataPtr);
                    m_processAction(0, 0);
                }
            }

            public ProcessorResult GetProcessorResult()
            {
                return m_processor.GetResult();
            }

            public static IntensitiesFeature CreateFeature(ProcessorResult processorResult)
            {
                double min;
                double max;
                // With no samples, Min and Max become NaN instead of whatever the empty result
                // holds.
                if (processorResult.Count == 0)
                {
                    min = double.NaN;
                    max = double.NaN;
                }
                else
                {
                    min = processorResult.Min;
                    max = processorResult.Max;
                }

                // Mean, SD and SNR come from ProcessorResult.GetStatistics and are not computed
                // here.
                var (mean, sd, snr) = processorResult.GetStatistics();

                return new IntensitiesFeature
                {
                    Min = min,
                    Max = max,
                    Sum = processorResult.Sum,
                    Mean = mean,
                    SD = sd,
                    SNR = snr,
                    SumSquares = processorResult.SumSquared,
                };
            }

            #region IDisposable

            private bool disposedValue;

            protected virtual void Dispose(bool disposing)
            {
                // Guarded by disposedValue, so a second Dispose does nothing; the processor and
                // the action are set to null, so later calls have no processor to use.
                if (!disposedValue)
                {
                    if (disposing)
                    {
                        // Dispose managed state (managed objects)
                        m_processor?.Dispose();
                        m_processor = null;
                        m_processAction = null;
                    }

                    disposedValue = true;
                }
            }

            public void Dispose()
            {
                Dispose(disposing: true);
                System.GC.SuppressFinalize(this);
            }

            #endregion

            private IImage5D m_image;
            private int m_channel;
            private IProcessor m_processor;
            private Action<int, int> m_processAction;
        }
    }
}
