/*
 * Collects labelled training samples as a feature matrix with one row per feature value and one
 * column per voxel, plus a label array of the same column count. The object-based Add loads a
 * storage object's region mask and reads a zoomed image block around it for each channel. It
 * computes features on each channel, rejects oversized or NaN/Inf data through negative return
 * codes, and then hands the result to the mask-based Add. That Add copies the feature vector of
 * every masked voxel inside the buffer and stores its label plus one. Storage grows only through
 * Reserve, which reallocates, copies existing columns and refuses matrices over 2 GiB.
 * WriteFeaturesToFile dumps both arrays as raw binary; Release and Dispose drop them and reset the
 * count.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using calnera.analysis.classifier.features;
using calnera.analysis.classifier.operation;
using calnera.analysis.classifier.runner;
using calnera.analysis.core;
using calnera.browser;
using calnera.cudaManagement;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.geometry;
using calnera.processing.settings;
using calnera.objectstore.regionmask;
using objreg = calnera.objectstore.regionmask;

namespace calnera.analysis.classifier
{
	public class TrainingSet : IDisposable
	{
        /// <summary>
        /// Number of feature values per entry, i.e. the matrix row count used by Reserve.
        /// </summary>
        private long m_sampleSize;
        /// <summary>
        /// Number of filled columns; columns from here up to Capacity are reserved but hold zeros.
        /// </summary>
        private int m_currentSize;
        /// <summary>
        /// Indexed [feature value, entry], so one training entry is a column.
        /// </summary>
        private float[,] m_features;
        /// <summary>
        /// Same length as the matrix column count; entry n's label is at index n.
        /// </summary>
        private uint[] m_labels;

        /// <summary>
        /// 2Gb limit per buffer.
        /// </summary>
        const long MAX_MEMORY_PER_BUFFER = 2147483648L;


        /// <summary>
        /// No memory is allocated here: Capacity stays 0 until the first Reserve or Add.
        /// </summary>
        public TrainingSet(int sampleSize)
        {
            if (sampleSize <= 0)
                throw new ArgumentException("sampleSize needs to be greater than zero!");
            m_features = null;
            m_labels = null;
            m_sampleSize = sampleSize;
            m_currentSize = 0;
        }

        /// <summary>
        /// Class labels of the training set entries.
        /// </summary>
        public uint[] Label
        {
            // Returns the backing array itself: null before any reservation, and its length is
            // Capacity rather than Count.
            get { return m_labels; }
        }

        /// <summary>
        /// Backing matrix, with the same null and capacity rules as Label.
        /// </summary>
        public float[,] Features
        {
            get { return m_features; }
        }

        public bool IsEmpty => Count == 0;

        /// <summary>
        /// Sample size
        /// </summary>
        public long SampleSize
        {
            get { return m_sampleSize; }
            set
            {
                if (value <= 0)
                    throw new ArgumentException("sampleSize needs to be greater than zero!");
                m_sampleSize = value;
            }
        }

        /// <summary>
        /// Size of available entries
        /// </summary>
        public int Count
        {
            get { return m_currentSize; }
        }

        /// <summary>
        /// Current capacity of the training set
        /// </summary>
        public int Capacity
        {
            get
            {
                // Capacity is the column count of the matrix.
                if (m_features == null)
                    return 0;
                else
                    return m_features.GetLength(1);
            }
        }

        /// <summary>
        /// Reserve enough memory space for newSize entries.
        /// </summary>
        public bool Reserve(int newSize)
        {
            // A request equal to the current capacity passes this check and still reallocates.
            if (newSize < Capacity)
                return false;
            // Byte size of the new matrix at 4 bytes per float, computed in long. With 100 values
            // per entry, 5,000,000 entries need 2,000,000,000 bytes and pass, while 6,000,000 need
            // 2,400,000,000 and are refused.
            if (m_sampleSize * newSize * 4 > MAX_MEMORY_PER_BUFFER)
                return false;

            uint[] labelNew = new uint[newSize];
            float[,] valNew = new float[m_sampleSize, newSize];
            // Copies only filled columns. Because Add reserves exactly Count plus the mask size,
            // each Add reallocates and copies all earlier entries.
            for (long i = 0; i < m_currentSize; ++i)
            {
                labelNew[i] = m_labels[i];
                for (int j = 0; j < m_sampleSize; ++j)
                {
                    valNew[j,i] = m_features[j,i];
                }
            }
            m_features = valNew;
            m_labels = labelNew;
            return true;
        }

        public bool Add(FeatureMultiBuffer features, int offsetX, int offsetY, objreg.RegionMask mask, uint classLabel)
        {
            if (mask == null)
                throw new ArgumentNullException(nameof(mask));

            // reserve required amount of space in advance
            int voxelCount = (int) mask.GetVoxelCount();
            bool success = Reserve(m_currentSize + voxelCount);
            if (!success)
                return false;
			
            // Rows are feature values and columns are pixels in row-major order, matching the
            // index x + Width * y used below.
            float[,] sourceLine = features.GetFeaturesAsArray();

			Bounds2D bounds = mask.Bounds;
            
            // Mask rows are inclusive from Y1 to Y2; the offsets move mask coordinates into buffer
            // coordinates, e.g. offsetX 40 turns mask x 45 into column 5.
            for (int j = bounds.Y1; j <= bounds.Y2; ++j)
            {
                // adjust y regarding offset for region mask
                int adjustedY = j - offsetY;

                foreach (int i in mask.GetScanLineAt(j))
                {
                    // adjust x regarding offset for region mask
                    int adjustedX = i - offsetX;

					// Voxels outside the feature buffer are dropped silently and do not advance
					// Count.
					if (adjustedX >= 0 && adjustedX < features.Width && adjustedY >= 0 && adjustedY < features.Height)
					{
						int indexInSourceRow = adjustedX + features.Width * adjustedY;
					
						// Copies features.SampleCount values into rows starting at 0, so that
						// count must not exceed the row count fixed at the last Reserve.
						for (int plane = 0; plane < features.SampleCount; plane++)
						{
							m_features[plane, m_currentSize] = sourceLine[plane, indexInSourceRow];
						}

						// Stored labels are shifted by one: class 0 is stored as 1.
						m_labels[m_currentSize] = classLabel + 1;
						++m_currentSize;
					}

                }
            }
            // True even when no mask voxel fell inside the buffer.
            return true;
        }

        /// <summary>
        /// Needs a prior reservation, because both arrays are read directly.
        /// </summary>
        public void WriteFeaturesToFile(string featureFilePath, string labelFilePath)
        {
            // Header of row count and column count as 4-byte values, followed by the floats entry
            // by entry in BitConverter byte order. All Capacity columns are written, including
            // zero-filled ones.
            byte[] data = new byte[m_features.Length * 4 + 8];
            Array.Copy(BitConverter.GetBytes((uint)m_features.GetLength(0)), 0, data, 0, 4);
            Array.Copy(BitConverter.GetBytes((uint)m_features.GetLength(1)), 0, data, 4, 4);
            
            for (int j = 0; j < m_features.GetLength(1); ++j)
                for (int i = 0; i < m_features.GetLength(0); ++i)
                {
                    // Entry j, value i lands at byte (j * rows + i) * 4 + 8. With 3 rows, entry 1
                    // value 2 is at (3 + 2) * 4 + 8 = 28.
                    Array.Copy(BitConverter.GetBytes(m_features[i, j]), 0, data, (j * m_features.GetLength(0) + i) * 4 + 8, 4);
                }
            System.IO.File.WriteAllBytes(featureFilePath, data);
            // Label file: a 4-byte count equal to Capacity, then one 4-byte value per entry.
            byte[] label = new byte[m_labels.Length * 4 + 4];
            Array.Copy(BitConverter.GetBytes((uint)m_labels.Length), 0, label, 0, 4);
            for (int i = 0; i < m_labels.Length; ++i)
            {
                Array.Copy(BitConverter.GetBytes(m_labels[i]), 0, label, i * 4 + 4, 4);
            }
            System.IO.File.WriteAllBytes(labelFilePath, label);            
        }

        /// <summary>
        /// Returns the number of labelled voxels, 0 when the object is missing or has no usable
        /// voxels, -1 when it is too large, -2 for NaN/Inf input, -3 for NaN/Inf features and -4
        /// when Reserve refuses. Exceptions raised inside the try are rethrown as
        /// ArgumentException.
        /// </summary>
        public int Add(FeatureSet featureSet, VoxelStorage storage, IObjectStoreCommands objectProvider, ChannelIdentifierWithComponent[] channel, long objectId, int classLabel, IplDeviceWrapper device, out string warning)
        {
            warning = string.Empty;

            // this may look like the training sets dimensions but each channel adds as many features as the sample count suggests
            // each to quickly verify something is off
            if (featureSet == null)
                throw new ArgumentNullException(nameof(featureSet));
            if (objectProvider == null)
                throw new ArgumentNullException(nameof(objectProvider));

            // SampleSize must equal the values per channel times the channels, e.g. 20 × 3 = 60.
            if (featureSet.SampleCount * channel.Length != SampleSize)
                throw new ArgumentException("Incompatible feature set");

            double zoom = featureSet.FeatureZoom;
            // Rounds the inverse zoom, e.g. 0.5 gives 2 and 0.3 gives 3.
            int zoomDivider = (int)Math.Round(1 / zoom);

            ImageBuffer imageBuffer = null;
            ImageBuffer featureComputationTarget = null;
            FeatureMultiBuffer featureSetResult = null;
            int borderDistance = featureSet.MaxScaleInPixels;
            int nofLabeledVoxels = 0;

            try
            {
                StorageObject obj = objectProvider.GetObject(objectId);
                if (null == obj)
                    return 0;

                ObjectBounds bounds = obj.Bounds;
                // Only X and Y move into zoomed coordinates, rounding up: X1 101 at zoom 0.5
                // becomes 51. Z and T stay at full resolution.
                bounds.X1 = (int)Math.Ceiling(bounds.X1 * zoom);
                bounds.X2 = (int)Math.Ceiling(bounds.X2 * zoom);
                bounds.Y1 = (int)Math.Ceiling(bounds.Y1 * zoom);
                bounds.Y2 = (int)Math.Ceiling(bounds.Y2 * zoom);
                


                // Only the two type ids accepted by IsObjectTypeSupported pass; this throw is
                // wrapped by the catch below.
                if (!IsObjectTypeSupported(obj.NumericTypeId))
                    throw new ArgumentException("Object " + obj.Id + " has unsuitable type " + ObjectTypes.GetName((int)obj.NumericTypeId));

                // For this object type the geometry is loaded before the region mask is built
                if (obj.NumericTypeId == 30)
                {
                    obj.Geometries = objectProvider.GetGeometry(objectId).ToList();      // a time consuming task
                }

                RegionMask3D mask = obj.GetRegionMask();
                if (mask == null)
                    throw new ArgumentException("Object " + obj.Id + " is without region mask");

                // Only the object's first time point is read, and the mask is taken from its first
                // Z plane.
                int t = bounds.T1;

                int fullzoomZ = bounds.Z1;

                Bounds4D usableBounds = VoxelStorageUtil.GetUsableDataBoundsForChannels(storage, channel);
                Rectangle usableXYBounds = usableBounds.Bounds2D;
                
                RegionMask objectUsableMask = mask.GetRegionMask(fullzoomZ);

                RectangleRegionMask usableBoundsMask = new(new Bounds2D(usableXYBounds.X, usableXYBounds.Y, usableXYBounds.Right - 1, usableXYBounds.Bottom - 1));
                // The union matches the usable rectangle's voxel count only when the object slice
                // lies inside it; otherwise training proceeds with a warning.
                if (RegionMaskOperations.Union(objectUsableMask, usableBoundsMask).GetVoxelCount() != usableBoundsMask.GetVoxelCount())
                {
                    warning = string.Format("Some objects are in areas without image data. These areas are ignored.");
                }

                // to compute features one needs a a) bigger image region and b) use each pixel only once for averaging (that is one gets zoomDivider^2 features for each)

                // Calculate the zoomed usable bounds
                RectUtil.Zoom(ref usableXYBounds, zoom);
                // Usable area in zoomed coordinates with an inclusive right and bottom edge; the
                // object mask is zoomed to the same scale next.
                RectangleRegionMask usableBoundsMaskBigger = new(new Bounds2D(usableXYBounds.X, usableXYBounds.Y, usableXYBounds.Right - 1, usableXYBounds.Bottom - 1));
                objectUsableMask = RegionMaskOperations.Zoom(objectUsableMask, 0, 0, 0, 0, zoom, zoom);


                int fullxzoomZ = 0;
                // Expands the object by the largest feature scale on each side, so filters near
                // the object edge see real data, clamped to the usable area.
                GeometryBounds searchBounds = new()
                {
                    X1 = Math.Max(bounds.X1 - borderDistance, usableXYBounds.Left),
                    X2 = Math.Min(bounds.X2 + borderDistance, usableXYBounds.Right),
                    Y1 = Math.Max(bounds.Y1 - borderDistance, usableXYBounds.Top),
                    Y2 = Math.Min(bounds.Y2 + borderDistance, usableXYBounds.Bottom)
                };
        

                // When clamping left the region narrower than two borders, it is widened once more
                // on both sides, still within the usable area.
                if ((searchBounds.X2 - searchBounds.X1) < (2* borderDistance))
                {
                    searchBounds.X1 = Math.Max(searchBounds.X1 - borderDistance, usableXYBounds.Left);
                    searchBounds.X2 = Math.Min(searchBounds.X2 + borderDistance, usableXYBounds.Right);
                }
                if ((searchBounds.Y2 - searchBounds.Y1) < (2 * borderDistance))
                {
                    searchBounds.Y1 = Math.Max(searchBounds.Y1 - borderDistance, usableXYBounds.Top);
                    searchBounds.Y2 = Math.Min(searchBounds.Y2 + borderDistance, usableXYBounds.Bottom);
                }

                // In 3D the Z border is scaled by zoomDivider because Z is still in
                // full-resolution planes.
                if (featureSet.Contains3DFeatures)
                {
                    // if we compute 3D filters, we need to grab the full zoom region and back project afterwards
                    searchBounds.Z1 = Math.Max(bounds.Z1 - borderDistance * zoomDivider, usableBounds.Z1);
                    searchBounds.Z2 = Math.Min(bounds.Z2 + borderDistance * zoomDivider, usableBounds.Z2);
                    if ((searchBounds.Z2 - searchBounds.Z1) < (2 * borderDistance * zoomDivider))
                    {
                        searchBounds.Z1 = Math.Max(searchBounds.Z1 - borderDistance * zoomDivider, usableBounds.Z1);
                        searchBounds.Z2 = Math.Min(searchBounds.Z2 + borderDistance * zoomDivider, usableBounds.Z2);
                    }
                    // Gives the offset Z1 - fullxzoomZ used for feature computation: the smaller
                    // of the border and the distance to the usable bottom. With border 8 it is 8
                    // at Z1 20 and 3 at Z1 3.
                    fullxzoomZ = Math.Max(bounds.Z1 - borderDistance, usableBounds.Z1);
                }
                else
                {
                    searchBounds.Z1 = bounds.Z1;
                    searchBounds.Z2 = bounds.Z2;
                    // In 2D the offset becomes zero.
                    fullxzoomZ = bounds.Z1;
                }

                // The voxel count of this clipped mask is what the method returns on success.
                objectUsableMask = RegionMaskOperations.Intersection(objectUsableMask, usableBoundsMaskBigger);

                int nofVoxels = (int)objectUsableMask.GetVoxelCount();
                if (nofVoxels > 0)
                    nofLabeledVoxels = nofVoxels;
                else
                    return 0;


                // Clipped to the inclusive edges of the zoomed usable rectangle, so it never
                // extends beyond the mask that restricts labelled voxels.
                Rectangle region2D = new (searchBounds.Bounds2D.X1, searchBounds.Bounds2D.Y1, searchBounds.Bounds2D.SizeX, searchBounds.Bounds2D.SizeY);

                // clip the region at the edges of the usable bounds
                if (region2D.Left < usableBoundsMaskBigger.Bounds.X1)
                {
                    int off = usableBoundsMaskBigger.Bounds.X1 - region2D.Left;
                    region2D = new Rectangle(region2D.Left + off, region2D.Top, region2D.Width - off, region2D.Height);
                }
                if (region2D.Right > usableBoundsMaskBigger.Bounds.X2)
                {
                    int off = region2D.Right - usableBoundsMaskBigger.Bounds.X2;
                    region2D = new Rectangle(region2D.Left, region2D.Top, region2D.Width - off, region2D.Height);
                }
                if (region2D.Top < usableBoundsMaskBigger.Bounds.Y1)
                {
                    int off = usableBoundsMaskBigger.Bounds.Y1 - region2D.Top;
                    region2D = new Rectangle(region2D.Left, region2D.Top + off, region2D.Width, region2D.Height - off);
                }
                if (region2D.Bottom > usableBoundsMaskBigger.Bounds.Y2)
                {
                    int off = region2D.Bottom - usableBoundsMaskBigger.Bounds.Y2;
                    region2D = new Rectangle(region2D.Left, region2D.Top, region2D.Width, region2D.Height - off);
                }

                // we need at least X34 bytes for the fastest supported 2D feature evaluation and on 32bit systems you still can only address 2048m
                ulong UnderLimit = 512 * 1024 * 1024;
                // Both products are checked against 536,870,912: pixels × channels × feature
                // values, and the voxel count of the read block. For example, 1000 × 1000 × 3 × 20
                // = 60,000,000 passes.
                if ((ulong)((long)region2D.Width * region2D.Height * channel.Length * featureSet.SampleCount) >= UnderLimit ||
                    (ulong)((long)region2D.Width * region2D.Height * Math.Max(1, searchBounds.SizeZ / zoomDivider)) >= UnderLimit)
                {
                    warning = string.Format("training object is too large");
                    return -1;
                }


                // Planes come from the full-resolution Z range divided by the zoom divider, with
                // at least one plane; e.g. 17 planes at divider 2 give 8.
                imageBuffer = ImageBuffer.CreateNative(storage.GetPixelType(), region2D.Width, region2D.Height, Math.Max(1, searchBounds.SizeZ / zoomDivider));
                imageBuffer.Allocate();



                featureComputationTarget = ImageBuffer.CreateNative(PixelType.Float32, imageBuffer.Width, imageBuffer.Height, imageBuffer.Planes, featureSet.SampleCount);
                featureComputationTarget.Allocate();

                List<int> components = featureSet.Select(f => f.SampleCount).ToList();
                // One-plane result with one component per feature and one channel slot per input
                // channel.
                featureSetResult = new FeatureMultiBuffer(featureComputationTarget.Width, featureComputationTarget.Height, 1, components, channel.Length);

                
                // The same image buffer is refilled for each channel, and each channel's features
                // go into its own view.
                for (int c = 0; c < channel.Length; ++c)
                {
                    FeatureMultiBufferChannelView view = new FeatureMultiBufferChannelView(featureSetResult, c);


                    ReadVoxelStorage.Read3DZoom(storage, imageBuffer, region2D, usableXYBounds, t, searchBounds.Z1, zoomDivider, channel[c]);
                    
                    // A bad channel aborts the whole object; nothing is added to the training set.
                    if (ImageBufferUtil.ContainsNanOrInf(imageBuffer))
                    {
                        warning = string.Format("Some training data contains NAN or infinty values. This data is ignored for the training.");
                        return -2;
                    }


                    // Bounds an estimate of six float copies of the read block below 2 GiB; e.g.
                    // 1000 × 1000 × 8 voxels × 24 bytes = 192,000,000 passes.
                    if ((ulong)((long)imageBuffer.Width * imageBuffer.Height * imageBuffer.Planes) * sizeof(float) * 6  < 2UL * 1024 * 1024 * 1024)
                    {
                        // The pixel size is set on the caller's feature set object itself before
                        // computing.
                        featureSet.SetOriginalPixelSize(storage.GetPixelSize());
                        calnera.processing.settings.Point off = new();
                        off.Z = bounds.Z1 - fullxzoomZ;
                        FeatureSetComputation.ComputeFeaturesWithoutBorder(featureSet, imageBuffer, view, off, -1, device.DeviceInstance, new NullProgressMonitor());

                        // Checks every feature of this channel before moving to the next channel.
                        for (int i = 0; i < featureSet.Count; ++i)
                        {
                            if (ImageBufferUtil.ContainsNanOrInf(view.GetFeatureBuffer(i)))
                            {
                                warning = string.Format("Some of the features computed were NAN or infinty. This data is ignored for the training.");
                                return -3;
                            }
                        }
                    }
                    else
                    {
                        warning = string.Format("training object is too large");
                        return -1;
                    }
                }

                // The search region's corner is the offset that maps zoomed mask coordinates onto
                // buffer pixels.
                if (!Add(featureSetResult, searchBounds.X1, searchBounds.Y1, objectUsableMask, (uint)classLabel))
                {
                    return -4;
                }

            }
            catch (Exception e)
            {
                // Only the message of the inner exception is kept, including for the type and mask
                // errors thrown above.
                throw new ArgumentException("Failed to evaluate training object: " + e.Message);
            }
            finally
            {
                // Runs on every return path, including the negative early returns.
                imageBuffer?.Dispose();
                featureComputationTarget?.Dispose();
                featureSetResult?.Dispose();
            }
            return nofLabeledVoxels;
        }

        /// <summary>
        /// Drops both arrays so Capacity and Count become zero; SampleSize is kept for later
        /// reservations.
        /// </summary>
        public void Release()
        {
            // release old memory block:
            if (m_features != null)
                m_features = null;
            if (m_labels != null)
                m_labels = null;
            m_currentSize = 0;
        }

        /// <summary>
        /// Exactly two numeric type ids are accepted.
        /// </summary>
        public static bool IsObjectTypeSupported(uint numericTypeID)
        {
            if (numericTypeID == 30u)
                return true;
            if (numericTypeID == 20u)
                return true;
            return false;
        }

        /// <summary>
        /// Holds only managed arrays, so disposing is the same as Release.
        /// </summary>
        public void Dispose()
        {
            Release();
        }
    }
}
