/*
 * Bridges ImageAbstraction buffers and Ipl images. It maps pixel types and byte sizes between the
 * two libraries and copies pixel data in either direction one channel at a time. It also checks
 * once whether Ipl reports any CUDA device, and derives the device options for machine-learning
 * Ipl work from the CUDA and machine-learning preferences. The copy methods use BytesPerPixel to
 * turn each channel's voxel offset into a byte offset, and pin managed arrays for the length of
 * the copy.
 */
using System;
using System.Runtime.InteropServices;
using calnera.analysis.preferences;
using calnera.cudaManagement;
using calnera.ImageAbstraction;
using calnera.ipl;
using Microsoft.Extensions.Logging;

namespace calnera.analysis.classifier
{
    public class IplUtil
    {
        /// <summary>
        /// Null until CanBeHardWareAccelerated is first read, then holds the answer for the rest of
        /// the process.
        /// </summary>
        private static bool? canBeHardwareAccelerated = null;

        public static bool CanBeHardWareAccelerated
        {
            get
            {
                // Only the first read queries Ipl; later reads return the stored value, including
                // a false that was stored after an exception.
                if (!canBeHardwareAccelerated.HasValue)
                {
                    // now try and check cuda availability with Ipl function
                    try
                    {
                        CudaDeviceProperties[] props;
                        Ipl.GetCudaDeviceProperties(out props);
                        if (props != null && props.Length > 0)
                        {
                            canBeHardwareAccelerated = true;
                        }
                        else
                        {
                            // no cuda device or no property returned. switch back to c#
                            canBeHardwareAccelerated = false;
                        }
                    }
                    catch
                    {
                        // when something failed - fallback to c#
                        canBeHardwareAccelerated = false;

                    }

                }

                return canBeHardwareAccelerated.Value;
            }
        }

        public static int BytesPerPixel(calnera.ipl.PixelType iplPixelType)
        {
            switch (iplPixelType)
            {
                case calnera.ipl.PixelType.UChar:
                    return 1;
                case calnera.ipl.PixelType.UShort:
                    return 2;
                case calnera.ipl.PixelType.UInt:
                case calnera.ipl.PixelType.Float:
                    return 4;
                default:
                    // Unlisted Ipl types give 0, so any size or offset computed from them comes
                    // out as 0.
                    return 0;
            }
        }

        public static int BytesPerPixel(calnera.ImageAbstraction.PixelType pixelType)
        {
            switch (pixelType)
            {
                case ImageAbstraction.PixelType.Gray8:
                    return 1;
                case ImageAbstraction.PixelType.Gray16:
                    return 2;
                case ImageAbstraction.PixelType.Gray32:
                case ImageAbstraction.PixelType.FGray32:
                    // Gray32 and FGray32 share 4 bytes, and any other type falls through to 0.
                    return 4;
            }
            return 0;
        }

        /*!
	 \brief	Converts from pixel type used in the C# imaging library to pixel type used in Ipl.
	 \param	pixelType	The pixel type.
	 \return	The converted pixel type.
	 */
        public static calnera.ipl.PixelType PixelTypeConversion(calnera.ImageAbstraction.PixelType PixelType)
        {
            if (PixelType == ImageAbstraction.PixelType.FGray32)
            {
                return calnera.ipl.PixelType.Float;
            }
            else if (PixelType == ImageAbstraction.PixelType.Gray8)
            {
                return calnera.ipl.PixelType.UChar;
            }
            else if (PixelType == ImageAbstraction.PixelType.Gray16)
            {
                return calnera.ipl.PixelType.UShort;
            }
            else if (PixelType == ImageAbstraction.PixelType.Gray32)
            {
                return calnera.ipl.PixelType.UInt;
            }
            else
            {
                // An unmapped type becomes Unknown rather than throwing; ImageBufferlToIpl passes
                // that value straight to the Image constructor.
                return calnera.ipl.PixelType.Unknown;
            }
        }

        /*!
	 \brief	Conversion from ImageBuffer-instance to Ipl-Image
	 \param	iplDevice	The ipl device.
	 \param	image		The image.
	 \return	Corresponding IplImage-instance.
	 */
        public static calnera.ipl.Image ImageBufferlToIpl(calnera.ipl.Device iplDevice, calnera.ImageAbstraction.ImageBuffer image)
        {
            // Checks only allocation. The returned Ipl image is newly created and is owned by the
            // caller.
            if (!image.IsAllocated)
                throw new ArgumentException("image must be allocated.");
            var pixelType = IplUtil.PixelTypeConversion(image.PixelType);
            // Matches the buffer's width, height, planes and channels, using the mapped pixel
            // type.
            var outImage = new calnera.ipl.Image(iplDevice, pixelType, image.Width, image.Height, image.Planes, image.Channels, false);
            if (!image.IsManaged)
            {
                for (int iChannel = 0; iChannel < image.Channels; iChannel++)
                {
                    // GetVoxelOffset is scaled by the element size to give a byte address for the
                    // channel start; for example, an element offset of 10000 in an FGray32 buffer
                    // becomes 40000 bytes.
                    outImage.WriteRaw(iChannel, 0, 0, 0, image.Width, image.Height, image.Planes, image.DataPtr + image.GetVoxelOffset(0, iChannel) * BytesPerPixel(image.PixelType));
                }
            }
            else
            {
                // Pinning stops the garbage collector from moving the managed array while Ipl
                // reads through its address. The finally block releases the handle even if a copy
                // throws.
                var pinned = GCHandle.Alloc(image.Data, GCHandleType.Pinned);
                try
                {
                    for (int iChannel = 0; iChannel < image.Channels; iChannel++)
                    {
                        IntPtr pData = pinned.AddrOfPinnedObject();
                        outImage.WriteRaw(iChannel, 0, 0, 0, image.Width, image.Height, image.Planes, pData + image.GetVoxelOffset(0, iChannel) * BytesPerPixel(image.PixelType));
                    }
                }
                finally
                {
                    //Unpin data
                    pinned.Free();
                }
            }

            return outImage;
        }

        /*!
	 \brief	Conversion from ImageBufferl to Ipl-Image by writing the raw data of the Ipl-Image into the ImageBuffer object.
	 \param	iplImage 		Image object from Ipl.
	 \param	image			ImageBuffer object.	
	 */
        public static void IplImageToImageBuffer(calnera.ipl.Image iplImage, calnera.ImageAbstraction.ImageBuffer image)
        {
            if (image == null || !image.IsAllocated || iplImage == null)
                throw new ArgumentException("the images must be not null and allocated.");

            // Dimensions, channel count and mapped pixel type must all match, because ReadRaw
            // fills a whole channel of the buffer's size from the Ipl image.
            if (iplImage.Depth != image.Planes || iplImage.Width != image.Width || iplImage.Height != image.Height || iplImage.Channels != image.Channels || iplImage.PixelType != IplUtil.PixelTypeConversion(image.PixelType))
            {
                throw new ArgumentException("the images must have the same dimensions and pixel type.");
            }

            if (!image.IsManaged)
            {
                for (int iChannel = 0; iChannel < image.Channels; iChannel++)
                {
                    iplImage.ReadRaw(iChannel, 0, 0, 0, image.Width, image.Height, image.Planes, image.DataPtr + image.GetVoxelOffset(0, iChannel) * BytesPerPixel(image.PixelType));
                }
            }
            else
            {
                // Pinned for the same reason as in ImageBufferlToIpl, here while Ipl writes into
                // the array, and released in finally.
                GCHandle pinned = GCHandle.Alloc(image.Data, GCHandleType.Pinned);
                try
                {
                    for (int iChannel = 0; iChannel < image.Channels; iChannel++)
                    {
                        IntPtr pData = pinned.AddrOfPinnedObject();
                        iplImage.ReadRaw(iChannel, 0, 0, 0, image.Width, image.Height, image.Planes, pData + image.GetVoxelOffset(0, iChannel) * BytesPerPixel(image.PixelType));
                    }
                }
                finally
                {
                    pinned.Free();
                }
            }
        }

        //create IplDevice wrapper object ready to be used.
        public static IplDeviceWrapperOptions GetMachineLearningIPLOptions()
        {
            // The device ID comes from GetCudaIDForIPL, and the use-CUDA flag from the CUDA
            // preferences' EffectiveUseCudaIPL.
            var cudaPrefs = AnalysisCore.Preferences.GetPreferences<CudaPreferences>();
			return new IplDeviceWrapperOptions(GetCudaIDForIPL(), cudaPrefs.EffectiveUseCudaIPL());
        }

        //get cuda device for MachineLearning IPL
        public static int? GetCudaIDForIPL()
        {
            //return null when computation method is c#
            if (analysisoperations.classifier.MachineLearningPreferencens.PreferenceCudaComputation == MLComputationMethod.ISPC)
            {
                return null;
            }

			var logger = LogManager.GetLogger(typeof(calnera.cudaManagement.CudaSupport));
			var cudaPrefs = AnalysisCore.Preferences.GetPreferences<CudaPreferences>();

            int? deviceId = null;
            
			// With CUDA disabled in the preferences, the result stays null. Otherwise CudaSupport
			// chooses a device from the stored device UUID and the default required compute
			// capabilities, and its result is returned unchanged.
			if (cudaPrefs.CudaEnabled)
				deviceId = CudaSupport.GetFirstOrDefaultCudaDeviceId(cudaPrefs.CudaDeviceUuid, CudaSupport.RequiredDefaultComputeCapabilities, logger);

            return deviceId;
        }
        
    }
}
