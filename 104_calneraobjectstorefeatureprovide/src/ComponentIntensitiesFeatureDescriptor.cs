/*
 * Computes per-component intensity statistics (min, max, sum, sum of squares, count) for one
 * channel of an image with a compound pixel type, and turns them into a
 * ComponentIntensitiesFeature. The descriptor checks the object and image, then builds a
 * ComponentIntensityCalculator. The calculator reads the object's geometries, its bounds or its
 * multi-marker points slice by slice into a native buffer, and feeds every component processor.
 * The raw processor results either become a feature at once or are packed into a versioned byte
 * array. That array can later be unpacked back into the same feature. Both paths meet in
 * ComponentIntensityCalculator.CreateFeature, which places each component at a fixed slot.
 */
using calnera.objectstore;
using calnera.objectstore.features;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
using calnera.ImageAbstraction;
using calnera.objectstore.featureprovider.imagedata;
using calnera.objectstore.featureprovider.utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.Extensions.Logging;

namespace calnera.objectstore.featureprovider
{
    public class ComponentIntensitiesFeatureDescriptor : FeatureDescriptor<ComponentIntensitiesFeature>, IChannelFeatureDescriptor<ComponentIntensitiesFeature>, ICachableFeatureDescriptor<ComponentIntensitiesFeature>
    {
        /// <summary>
        /// Written as the first byte of every serialized value; DeserializeProcessorResult throws
        /// if a stored value starts with any other byte.
        /// </summary>
        private const byte currentVersion = 1;
        /// <summary>
        /// Maps each pixel component to its slot in ComponentIntensitiesFeature.Components. R and
        /// Value share slot 4, and RImaginary and Imaginary share slot 5, so slots run 0 to 6.
        /// Components missing from this map are dropped by CreateFeature.
        /// </summary>
        private static Dictionary<IPixelTypeComponent, int> s_componentIndices = new Dictionary<IPixelTypeComponent, int>()
        {
            { PixelTypeComponent.B, 0 },
            { PixelTypeComponent.BImaginary, 1 },
            { PixelTypeComponent.G, 2 },
            { PixelTypeComponent.GImaginary, 3 },
            { PixelTypeComponent.R, 4 },
            { PixelTypeComponent.Value, 4 },
            { PixelTypeComponent.RImaginary, 5 },
            { PixelTypeComponent.Imaginary, 5 },
            { PixelTypeComponent.A, 6 }
        };
        /// <summary>
        /// Bytes per component record: four 8-byte doubles (Min, Max, Sum, SumSquared) and one
        /// 8-byte Int64 Count, as written by Serialize.
        /// </summary>
        private static readonly int resultSize = 5 * 8;

        internal static int MaxPixelTypeComponentCount
        {
            get
            {
                // Highest slot plus one; with the map above, 6 + 1 = 7.
                return s_componentIndices.Max(kv => kv.Value) + 1;
            }
        }

        public ComponentIntensitiesFeatureDescriptor(String featureId, string name, int channel) : base(featureId, name, CreateFeatureInfos())
        {
            Channel = channel;
            Categories = new string[] { "Advanced" };
        }

        public override string Group => "Segments";

        public int Channel { get; }

        public string FactoryID => "calnera.analysis.features.componentintensities";

        public bool CanRename => false;

        public override bool IntensityBased => true;

        public bool PixelSizeBased => false;

        /// <summary>
        /// Builds the flat member list: the FeatureMember-attributed properties of
        /// IntensitiesFeature, ordered by their Index, repeated once for each of the seven
        /// components. With n members, member k of G gets index 2 * n + k. The component order here
        /// matches the slot order in s_componentIndices, so indices line up with Components slots.
        /// </summary>
        private static IReadOnlyList<FeatureMemberInfo> CreateFeatureInfos()
        {
            var features = typeof(IntensitiesFeature).GetProperties()
                .Select(property => (property, attribute:property.GetCustomAttribute(typeof(FeatureMemberAttribute), true) as FeatureMemberAttribute))
                .Where(p => p.attribute != null)
                .OrderBy(p => p.attribute.Index)
                .Select(p => FeatureMemberInfo.CreateFromAttribute(p.property.Name, p.attribute))
                .ToList();
            // Flattens the structure. First for every component a first level for every first level item etc.
            var index = 0;
            // Value and Imaginary are not listed here because they share slots with R and
            // RImaginary.
            var componentPixelTypes = new PixelTypeComponent[] { PixelTypeComponent.B, PixelTypeComponent.BImaginary, PixelTypeComponent.G, PixelTypeComponent.GImaginary, PixelTypeComponent.R, PixelTypeComponent.RImaginary, PixelTypeComponent.A };
            return componentPixelTypes.SelectMany(comp => features.Select(f => new FeatureMemberInfo
            {
                Name = $"{comp.ShortName}.{f.Name}",
                Index = index++,
                Description = $"{comp.Name} - {f.Description}",
                MeasureInfo = f.MeasureInfo,
                ValueDataType = f.ValueDataType
            }
            )).ToList();
        }

        public override bool IsObjectSupported(byte objectTypeID)
        {
            // Same four object types that GetProcessorResult accepts; keep both lists in step.
            return (objectTypeID == ObjectTypeIDS.TYPE_3D_OBJECT ||
                    objectTypeID == ObjectTypeIDS.TYPE_2DT_OBJECT ||
                    objectTypeID == ObjectTypeIDS.TYPE_MULTIMARKER ||
                    objectTypeID == ObjectTypeIDS.TYPE_2DZT_OBJECT);
        }

        public override ObjectParts GetRequiredParts()
        {
            // Bounds drive ProcessBounds and the size checks, and Geometries drive ProcessGeometry
            // and ProcessMultiMarker.
            return ObjectParts.Bounds | ObjectParts.Geometries;
        }

        public ComponentIntensitiesFeature CalculateFeature(IFeatureContext context, long objectId, CancellationToken token)
        {
            var storageObject = context.GetObject(objectId);

            var results = GetProcessorResult(context, storageObject, token);

            // Null when the object, image, channel or pixel type is rejected in
            // GetProcessorResult.
            if (results == null) return null;

            return ComponentIntensityCalculator.CreateFeature(results.Value.pixelType, results.Value.processorResults);
        }

        /// <summary>
        /// Returns null unless the object exists, is one of the supported types, has a document
        /// scope, and its channel lies within the image's channels and its pixel type is compound.
        /// A fresh calculator is used for each call and disposed afterwards, so no accumulated
        /// state leaks between objects. Multi-markers take their own path, then objects with
        /// geometries, and bounds only when there are no geometries.
        /// </summary>
        private (PixelType pixelType, ProcessorResult[] processorResults)? GetProcessorResult(IFeatureContext context, StorageObject storageObject, CancellationToken token)
        {
            if (storageObject == null) return null;
            if (!(storageObject.NumericTypeId == ObjectTypeIDS.TYPE_3D_OBJECT ||
                  storageObject.NumericTypeId == ObjectTypeIDS.TYPE_2DT_OBJECT ||
                  storageObject.NumericTypeId == ObjectTypeIDS.TYPE_MULTIMARKER ||
                  storageObject.NumericTypeId == ObjectTypeIDS.TYPE_2DZT_OBJECT)) return null;

            var image = context.GetDocumentScope(storageObject);
            if (image == null) return null;

            // For example, Channel 2 on an image with SizeC 2 is rejected, and so is any negative
            // channel.
            if (Channel < 0 || Channel >= image.Bounds.SizeC) return null;

            if (!image.PixelType.Info().IsCompound) return null;

            using (var calculator = new ComponentIntensityCalculator(image, Channel))
            {
                // Process the geometries or the bounds
                if (storageObject.NumericTypeId == ObjectTypeIDS.TYPE_MULTIMARKER)
                {
                    calculator.ProcessMultiMarker(storageObject);
                }
                else
                {
                    if (storageObject.Geometries.Count > 0)
                    {
                        // Every geometry adds into the same processors, so overlapping geometries
                        // count their shared pixels more than once.
                        foreach (var geo in storageObject.Geometries)
                        {
                            // we can use either time index 
                            calculator.ProcessGeometry(geo, storageObject.Bounds.T1);
                        }
                    }
                    else
                    {
                        calculator.ProcessBounds(storageObject);
                    }
                }

                // Read only after all processing is done; the processors hold running totals.
                return calculator.GetProcessorResult();
            }
        }

        public byte[] CalculateCacheValue(IFeatureContext context, StorageObject storageObject, CancellationToken token)
        {
            var results = GetProcessorResult(context, storageObject, token);
            // No bytes are produced when GetProcessorResult rejects the object.
            if (results == null) return null;

            return Serialize(results.Value.pixelType, results.Value.processorResults);
        }

        CustomFeatureParameter ICustomFeatureDescriptor<ComponentIntensitiesFeature>.Parameter
        {
            // A new parameter object is built on each read and carries only the channel.
            get => new ChannelFeatureParameter { Channel = Channel };
        }

        public void Rename(string name)
        {
            // Ignore
        }

        public override bool IsScopeSupported(ScopeDescription scope)
        {
            if (scope == null) return false;
            // Requires at least Channel + 1 channels; for example, Channel 2 needs 3. A negative
            // channel passes here but is rejected later in GetProcessorResult.
            return scope.Channels > Channel;
        }

        public override ComponentIntensitiesFeature CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
        {
            // Delegates to the shared FeatureCache, passing this descriptor as the provider.
            return FeatureCache.Instance.GetFeature<ComponentIntensitiesFeature>(this, objectId, context, token);
        }

        public ComponentIntensitiesFeature CreateFeatureFromCacheValue(IFeatureContext context, long objectId, byte[] cacheValue)
        {
            // A null or empty cache value yields Undefined and no results, so CreateFeature's loop
            // adds no components and the feature comes back with no component slots filled.
            var results = DeserializeProcessorResult(cacheValue);
            return ComponentIntensityCalculator.CreateFeature(results.pixelType, results.processorResults);
        }

        /// <summary>
        /// Layout: byte 0 is the version, byte 1 is the pixel type, then one 40-byte record per
        /// processor result in order. Three components give 2 + 3 * 40 = 122 bytes.
        /// </summary>
        private byte[] Serialize(PixelType pixelType, ProcessorResult[] processorResult)
        {
            // The pixel type must fit in the single byte at buffer[1].
            if ((int)pixelType > 255) throw new ArgumentException("Pixel type value is too large to serialize.");

            byte[] buffer = new byte[2 + resultSize * processorResult.Length];
            var index = 0;
            buffer[index++] = currentVersion;
            buffer[index++] = (byte)pixelType;
            foreach (var component in processorResult)
            {
                // CopyBytes returns the next write position, and that position is chained through
                // all five fields.
                index = ValueConverter.CopyBytes(buffer, index, component.Min);
                index = ValueConverter.CopyBytes(buffer, index, component.Max);
                index = ValueConverter.CopyBytes(buffer, index, component.Sum);
                index = ValueConverter.CopyBytes(buffer, index, component.SumSquared);
                index = ValueConverter.CopyBytes(buffer, index, component.Count);
            }

            return buffer;
        }

        /// <summary>
        /// The component count comes from the stored pixel type, not from the data length, so the
        /// pixel type must be the one that was serialized. Field read order must match Serialize
        /// exactly.
        /// </summary>
        private (PixelType pixelType, ProcessorResult[] processorResults) DeserializeProcessorResult(byte[] data)
        {
            if (data == null || data.Length == 0) return (PixelType.Undefined, Array.Empty<ProcessorResult>());
            if (data[0] != currentVersion) throw new ArgumentException("The ProcessorResult to deserialize has the wrong version.");
            var pixelType = (PixelType)data[1];
            var componentCount = pixelType.Info().ComponentCount;
            var extractor = new ValueExtractor(data, 1, 2 + resultSize * componentCount);

            // skip the version ( read cached versions)
            extractor.GetByte();

            var results = new ProcessorResult[componentCount];
            for (int i = 0; i < componentCount; i++)
            {
                results[i] = new ProcessorResult
                {
                    Min = extractor.GetDouble(),
                    Max = extractor.GetDouble(),
                    Sum = extractor.GetDouble(),
                    SumSquared = extractor.GetDouble(),
                    Count = extractor.GetInt64()
                };
            }

            return (pixelType, results);
        }

        /// <summary>
        /// Holds one processor per pixel component. These processors keep running totals across
        /// every Process call until GetProcessorResult is read. Dispose the calculator when done;
        /// after Dispose its arrays are null.
        /// </summary>
        private class ComponentIntensityCalculator : IDisposable
        {
            private IImage5D m_image;
            private int m_channel;
            private IProcessor[] m_processors;
            /// <summary>
            /// Cached SumSquaredMinMax delegates, one per processor. ProcessBounds and
            /// ProcessMultiMarker call them with an inclusive index range into the current buffer,
            /// and ProcessGeometry hands them to the region mask iterator.
            /// </summary>
            private Action<int, int>[] m_processAction;

            public ComponentIntensityCalculator(IImage5D image, int channel)
            {
                m_image = image;
                m_channel = channel;
                var info = image.PixelType.Info();
                m_processors = new IProcessor[info.ComponentCount];
                m_processAction = new Action<int, int>[info.ComponentCount];
                for (int i = 0; i < info.ComponentCount; i++)
                {
                    // Each processor is bound to the pixel type and to component index i, and that
                    // index order is the one CreateFeature uses with GetComponent(i).
                    m_processors[i] = ProcessorFactory.Create(image.PixelType, i);
                    m_processAction[i] = m_processors[i].SumSquaredMinMax;
                }
            }

            /// <summary>
            /// Processes each z-slice of the geometry's bounding box at the single time index t,
            /// restricting pixels to the geometry's region mask.
            /// </summary>
            public void ProcessGeometry(Geometry geometry, int t)
            {
                if (geometry == null) return;
                if (geometry.Bounds == null) return;

                var pixelInfo = m_image.PixelType.Info() as ICompoundPixelTypeInformation;
                if (pixelInfo == null) return;

                var bounds = geometry.Bounds;
                // The product is taken in long so it cannot wrap. For example, 30000 × 30000 × 3
                // bytes = 2.7 billion, which exceeds int.MaxValue, so the geometry is logged and
                // skipped.
                if ((long)bounds.SizeX * (long)bounds.SizeY * pixelInfo.SizeInBytes > int.MaxValue)
                {
                    FeatureRegistry.Instance.LoggerFactory.CreateLogger<IntensitiesFeatureDescriptor>().LogError(ObjectStoreEventIds.Features_GeometryToLarge, $"Can not process geometry {{id}}. Bounds to large.", geometry.Id);
                    return;
                }

                var regionMask = geometry.GetRegionMask();
                using (var buffer = ImageBuffer.CreateNative(m_image.PixelType, bounds.SizeX, bounds.SizeY))
                {
                    buffer.Allocate();
                    bool cleared = false;
                    var scopeBounds = m_image.Bounds.Bounds2D;
                    var sourceBounds = new Rectangle(bounds.X1, bounds.Y1, bounds.SizeX, bounds.SizeY);
                    // Slice count depends on t, so slices outside the image at this time point are
                    // detected below.
                    var sizeZ = m_image.GetSizeZ(t);
                    var reader = PixelAccessor.Get2D(m_image, null);
                    for (int z = bounds.Z1; z <= bounds.Z2; z++)
                    {
                        // Slices outside the image are still processed, as a zeroed buffer, so
                        // they add zero-valued samples to the statistics.
                        if (z >= 0 && z < sizeZ)
                        {
                            reader.ReadImage(scopeBounds, sourceBounds, buffer, t, z, m_channel);
                            // A real read overwrites the buffer, so the next out-of-range slice
                            // must clear it again.
                            cleared = false;
                        }
                        else
                        {
                            // Consecutive out-of-range slices reuse the already zeroed buffer
                            // instead of clearing it again.
                            if (!cleared)
                            {
                                buffer.Clear();
                                cleared = true;
                            }
                        }

                        for (int i = 0; i < pixelInfo.ComponentCount; i++)
                        {
                            // Each processor is pointed at the buffer again for every slice before
                            // it runs.
                            m_processors[i].SetData(buffer.DataPtr);
                            // Process the whole buffer or the mask for the current z-slice
                            RegionMaskIterator.Process2D(regionMask, bounds.X1, bounds.Y1, bounds.SizeX, bounds.SizeY, m_processAction[i]);
                        }
                    }
                }
            }

            /// <summary>
            /// Processes the whole bounding rectangle for every time point and z-slice in the
            /// bounds, with no mask.
            /// </summary>
            public void ProcessBounds(StorageObject storageObject)
            {
                if (storageObject == null) return;
                if (storageObject.Bounds == null) return;

                var bounds = storageObject.Bounds;
                // Empty or negative extents in any dimension produce no samples.
                if (bounds == null || bounds.SizeX <= 0 || bounds.SizeY <= 0 || bounds.SizeZ <= 0 || bounds.SizeT <= 0) return;

                var pixelInfo = m_image.PixelType.Info() as ICompoundPixelTypeInformation;
                if (pixelInfo == null) return;

                if ((long)bounds.SizeX * (long)bounds.SizeY * pixelInfo.SizeInBytes > int.MaxValue)
                {
                    FeatureRegistry.Instance.LoggerFactory.CreateLogger<IntensitiesFeatureDescriptor>().LogError(ObjectStoreEventIds.Features_ObjectToLarge, $"Can not process object {{id}}. Bounds to large.", storageObject.Id);
                    return;
                }

                using (var buffer = ImageBuffer.CreateNative(m_image.PixelType, bounds.SizeX, bounds.SizeY))
                {
                    buffer.Allocate();
                    bool cleared = false;
                    var scopeBounds = m_image.Bounds.Bounds2D;
                    var sourceBounds = new Rectangle(bounds.X1, bounds.Y1, bounds.SizeX, bounds.SizeY);
                    var reader = PixelAccessor.Get2D(m_image, null);
                    for (int t = bounds.T1; t <= bounds.T2; t++)
                    {
                        // Time points outside the image get a slice count of 0, so all their
                        // slices go through the zeroed-buffer branch.
                        var sizeZ = t< 0 || t>= m_image.Bounds.SizeT ? 0 : m_image.GetSizeZ(t);
                        for (int z = bounds.Z1; z <= bounds.Z2; z++)
                        {
                            if (z >= 0 && z < sizeZ)
                            {
                                reader.ReadImage(scopeBounds, sourceBounds, buffer, t, z, m_channel);
                                cleared = false;
                            }
                            else
                            {
                                if (!cleared)
                                {
                                    buffer.Clear();
                                    cleared = true;
                                }

                            }
                            for (int i = 0; i < pixelInfo.ComponentCount; i++)
                            {
                                m_processors[i].SetData(buffer.DataPtr);
                                // Inclusive range over every pixel in the buffer; a 4 × 3 box
                                // gives indices 0 to 11.
                                m_processAction[i](0, bounds.SizeX * bounds.SizeY - 1);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Samples one pixel per marker at the object's first time point. Objects without a
            /// MultiMarkerGeometry fall back to ProcessBounds.
            /// </summary>
            public void ProcessMultiMarker(StorageObject storageObject)
            {
                if (storageObject == null) return;
                if (storageObject.Bounds == null) return;

                var bounds = storageObject.Bounds;
                if (bounds == null || bounds.SizeX <= 0 || bounds.SizeY <= 0 || bounds.SizeZ <= 0 || bounds.SizeT <= 0) return;
                // Only the first multi-marker geometry is used.
                var multiMarker = storageObject.Geometries?.OfType<MultiMarkerGeometry>().FirstOrDefault();
                if (multiMarker == null)
                {
                    ProcessBounds(storageObject);
                    return;
                }

                var pixelInfo = m_image.PixelType.Info() as ICompoundPixelTypeInformation;
                if (pixelInfo == null) return;
                // A 1 × 1 buffer holds one pixel per marker, so no size check is needed.
                using (var buffer = ImageBuffer.CreateNative(m_image.PixelType, 1, 1))
                {
                    buffer.Allocate();
                    var scopeBounds = m_image.Bounds.Bounds2D;
                    var bounds_t1 = storageObject.Bounds.T1;
                    var sizeZ = bounds_t1 < 0 || bounds_t1 >= m_image.Bounds.SizeT ? 0 : m_image.GetSizeZ(bounds_t1);
                    var reader = PixelAccessor.Get2D(m_image, null);

                    foreach (var marker in multiMarker.Markers)
                    {
                        // Markers outside the valid z range still count, each as one zero sample.
                        if (marker.Z >= 0 && marker.Z < sizeZ)
                        {
                            var source = new Rectangle(marker.X, marker.Y, 1, 1);
                            reader.ReadImage(scopeBounds, source, buffer, bounds_t1, marker.Z, m_channel);
                        }
                        else
                        {
                            buffer.Clear(); // Buffer always has size of 1. Caching of not valid not used.
                        }

                        for (int i = 0; i < pixelInfo.ComponentCount; i++)
                        {
                            m_processors[i].SetData(buffer.DataPtr);
                            // Index range 0..0 covers the single pixel.
                            m_processAction[i](0, 0);
                        }
                    }
                }
            }

            /// <summary>
            /// Results come back in processor order, which is component index order, paired with
            /// the image's pixel type so they can be serialized or turned into a feature.
            /// </summary>
            public (PixelType, ProcessorResult[]) GetProcessorResult()
            {
                return (m_image.PixelType, m_processors.Select(p => p.GetResult()).ToArray());
            }

            /// <summary>
            /// Static so that cached results can be turned into a feature without an image. A
            /// non-compound pixel type yields an empty feature.
            /// </summary>
            public static ComponentIntensitiesFeature CreateFeature(PixelType pixelType, ProcessorResult[] processorResults)
            {
                ComponentIntensitiesFeature feature = new ComponentIntensitiesFeature();

                var pixelInfo = pixelType.Info() as ICompoundPixelTypeInformation;

                if (pixelInfo == null) return feature;

                for (int i = 0; i < processorResults.Length; i++)
                {
                    // Component i is placed at its mapped slot; a component with no entry in
                    // s_componentIndices leaves its slot unset.
                    if (s_componentIndices.TryGetValue(pixelInfo.GetComponent(i), out var index))
                    {
                        var p = processorResults[i];
                        // Avoid infinity and negative infinity
                        double min, max;
                        // A component with no samples reports NaN for min and max rather than its
                        // processor's raw Min and Max.
                        if (p.Count == 0)
                        {
                            min = double.NaN;
                            max = double.NaN;
                        }
                        else
                        {
                            min = p.Min;
                            max = p.Max;
                        }
                        // Mean, standard deviation and SNR are derived by the result itself from
                        // its sums and count.
                        var (mean, stdDev, snr) = p.GetStatistics();
                        feature.Components[index] = new IntensitiesFeature()
                        {
                            Min = min,
                            Max = max,
                            Sum = p.Sum,
                            Mean = mean,
                            SD = stdDev,
                            SNR = snr,
                            SumSquares = p.SumSquared
                        };
                    }
                }

                return feature;
            }

            private bool disposedValue = false;

            /// <summary>
            /// Guarded by disposedValue, so calling Dispose more than once disposes each processor
            /// only once.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if (!disposedValue)
                {
                    if (disposing)
                    {
                        // Dispose member object
                        if (m_processors != null)
                        {
                            foreach (var processor in m_processors)
                            {
                                processor.Dispose();
                            }
                        }
                        m_processors = null;
                        // With the arrays nulled, any Process call after Dispose fails on the null
                        // arrays.
                        m_processAction = null; // Release the references
                    }
                    disposedValue = true;
                }
            }

            public void Dispose()
            {
                // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }
    }
}
