using calnera.analysis.classifier.operation;
using calnera.analysis.core;
using calnera.analysis.imageProcessing.utils;
using calnera.ImageAbstraction;
using System;
using System.Drawing;
using System.Linq;

namespace calnera.analysis.classifier
{
    /// <summary>
    /// Copies one channel of a voxel storage into an image buffer, one plane at a time.
    /// </summary>
    class ReadVoxelStorage
    {
        /// <summary>
        /// Reads the channel data of the voxel storage plane by plane into the voxel buffer.
        /// Only reading is done here.
        /// </summary>
        private static void ReadData(VoxelStorage storage, Rectangle boundingRect, ImageBuffer voxelBuffer, Rectangle region, int Frame, int startPlane, int planesToSkip,  ChannelIdentifierWithComponent channel)
        {
            // Compound pixel types hold several components per pixel; each plane is read into a
            // temporary array and the selected component is copied out value by value.
            if (storage.GetPixelType().Info() is ICompoundPixelTypeInformation compoundInfo)
            {
                // use sub components, e.g. for mgep32, mgep32 red, green, blue channels
                var tmpBuffer = compoundInfo.CreateArray(region.Width * region.Height);
                using (var srcPixelAccessor = ManagedPixelDataAccessor.CreateAccessor(
                    storage.GetPixelType(),
                    PixelDataAccess.Component,
                    compoundInfo.GetComponentIndex(channel.Component)))
                {
                    srcPixelAccessor.Init(tmpBuffer);
                    using (var dstPixelAccessor = NativePixelDataAccessor.CreateAccessor(
                        compoundInfo.ComponentType,
                        PixelDataAccess.Component, 0))
                    {
                        // The loop walks buffer planes; the storage plane is startPlane + offset *
                        // planesToSkip, so with startPlane 4 and planesToSkip 2 buffer planes 0,
                        // 1, 2 read storage planes 4, 6, 8.
                        for (int plane = startPlane; plane < startPlane + voxelBuffer.Planes; plane++)
                        {
                            var planeSubBuffer = voxelBuffer.GetStackSubView(plane - startPlane, 1);
                            int actualPlane = startPlane + (plane - startPlane) * planesToSkip;
                            // REPEAT fills samples outside the bounding rectangle with edge values
                            // instead of leaving them undefined.
                            storage.ReadZoomedChannel(boundingRect, region, tmpBuffer, 0, Frame, actualPlane, channel.Channel, BorderHandlingMode.Nearest);
                            dstPixelAccessor.Init(planeSubBuffer.DataPtr);
                            for (int i = 0; i < tmpBuffer.Length; i++)
                                dstPixelAccessor.SetValue(i, srcPixelAccessor.GetValue(i));
                        }
                    }
                }
            }
            else
            {
                // Non-compound types match the buffer type, so each plane is read straight into
                // the buffer without a temporary copy.
                for (int Plane = startPlane; Plane < startPlane + voxelBuffer.Planes; Plane++)
                {
                    var planeSubBuffer = voxelBuffer.GetStackSubView(Plane - startPlane, 1);
                    int actualPlane = startPlane + (Plane - startPlane) * planesToSkip;

                    storage.ReadZoomedChannel(boundingRect, planeSubBuffer.DataPtr, planeSubBuffer.BufferSize, region, Frame, actualPlane, channel.Channel, BorderHandlingMode.Nearest);
                }
            }
        }

        /// <summary>
        /// Reads contiguous planes; any failed check returns silently and leaves the buffer
        /// unchanged, so callers cannot tell a skipped read from a done one.
        /// </summary>
        public static void Read(VoxelStorage storage, ImageBuffer voxelBuffer, Rectangle region, int startFrame, int startPlane, ChannelIdentifierWithComponent channel)
        {
            // check storage B/0
            var bounds = storage.GetUsableDataBoundsForChannel(channel.Channel);

            // has to be defined
            if (storage == null)
                return;

            // pixel type has to be the same
            if (storage.GetPixelType().Info().ComponentType != voxelBuffer.PixelType)
                return;

            // frame within bounds
            if (bounds.T1 > startFrame || bounds.T2 < startFrame)
                return;

            // planes within bounds
            if (bounds.Z1 > startPlane || bounds.Z2 < startPlane + voxelBuffer.Planes - 1)
                return;

            // images bounds needs to be bigger than region
            Rectangle boundingRect = storage.Extent.CroppedBounds.Bounds2D;
            // The region must lie fully inside the cropped bounds; a partial overlap is skipped
            // rather than padded.
            if (!boundingRect.Contains(region))
                return;

            // check map
            if (!voxelBuffer.IsAllocated)
                return;

            // read and process voxel storage
            ReadData(storage, boundingRect, voxelBuffer, region, startFrame, startPlane, 1, channel);
        }

        /// <summary>
        /// Unlike the other overload, the region is not checked against bounds; boundsMax is passed
        /// through as the reading limit.
        /// </summary>
        public static void Read(VoxelStorage storage, ImageBuffer voxelBuffer, Rectangle region, Rectangle boundsMax, int startFrame, int startPlane, ChannelIdentifierWithComponent channel)
        {
            Read3DZoom(storage, voxelBuffer, region, boundsMax, startFrame, startPlane, 1, channel);
        }

        /// <summary>
        /// The plane bounds check takes planesToSkip into account, so the last storage plane read,
        /// startPlane + (Planes - 1) * planesToSkip, must lie within the usable bounds.
        /// </summary>
        public static void Read3DZoom(VoxelStorage storage, ImageBuffer voxelBuffer, Rectangle region, Rectangle boundsMax, int startFrame, int startPlane, int planesToSkip, ChannelIdentifierWithComponent channel)
        {
            // check storage B/0
            var bounds = storage.GetUsableDataBoundsForChannel(channel.Channel);

            // has to be defined
            if (storage == null)
                return;

            // pixel type has to be the same
            if (storage.GetPixelType().Info().ComponentType != voxelBuffer.PixelType)
                return;


            // check map
            if (!voxelBuffer.IsAllocated)
                return;

            // frame within bounds
            if (bounds.T1 > startFrame || bounds.T2 < startFrame)
                return;

            // planes within bounds
            if (bounds.Z1 > startPlane || bounds.Z2 < startPlane + (voxelBuffer.Planes - 1) * planesToSkip)
                return;


            // read and process voxel storage
            ReadData(storage, boundsMax, voxelBuffer, region, startFrame, startPlane, planesToSkip, channel);
        }


    }
}
