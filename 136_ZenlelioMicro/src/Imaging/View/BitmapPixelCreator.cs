/*
 * Builds a 24-bit BGR display buffer from an image accessor by blending every selected channel
 * into one picture, and decides from channel metadata whether the background is white.
 * CreateBitmapPixels first fixes the region, the background fill value and the output size. It
 * then copies each selected channel, already scaled to the output size, into a scratch buffer,
 * maps it through four 256-entry lookup tables built from the channel weight and palette, and
 * merges it into an accumulating buffer. The merge is a saturating sum, or, in lambda-coded mode,
 * a per-pixel pick of the channel with the highest raw value. Scratch buffers are registered with
 * a DataLock and released in the finally block; the accumulated buffer is handed to the returned
 * BitmapPixels, which owns it.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Imaging.Resources;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Imaging.View;

/// <summary>
/// Class for creating bitmap pixels
/// </summary>
public static class BitmapPixelCreator
{
    /// <summary>
    /// Creates bitmap pixels of type <see cref="BitmapPixels"/> based on pixels of type <see cref="ImageAccessor"/>
    /// </summary>
    /// <param name="imageAccessor">Specifies an <see cref="ImageAccessor"/> object that provides a source for this
    /// <b>BitmapPixels</b></param>
    /// <param name="bounds">Specifies the bounds of the <b>ImageAccessor</b>. Use <b>null</b> to use the bounds
    /// from the <b>ImageAccessor</b>.</param>
    /// <param name="displaySetting">Specifies the display settings.</param>
    /// <param name="scale">Specifies the scale factor. Valid values 0 (exclusive) to 1 (inclusive).</param>
    /// <returns>The <b>BitmapPixels</b> object.</returns>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    public static unsafe BitmapPixels CreateBitmapPixels(ImageAccessor imageAccessor, SubsetBounds? bounds, DisplaySetting displaySetting, double scale)
    {
        if (bounds == null)
            bounds = imageAccessor.Bounds;

        bounds = bounds.CreateTypicalCenter();
        var isBackgroundWhite = IsBackgroundWhite(imageAccessor);
        // The background value, 255 for a white background and 0 otherwise, prefills every buffer
        // so that pixels no copy reaches show as background.
        var backgroundColorMark = isBackgroundWhite ? byte.MaxValue : byte.MinValue;

        // Adjust transparency for MultiScene
        TransparencyInfo? transparencyInfo = null;
        if (bounds.IsMultiScene)
        {
            transparencyInfo = isBackgroundWhite
                                   ? new TransparencyInfo
                                   {
                                       Blue = 252,
                                       Red = 252,
                                       Green = 252,
                                       IsLowerThreshold = false,
                                   }
                                    : new TransparencyInfo
                                    {
                                        Blue = 3,
                                        Red = 3,
                                        Green = 3,
                                        IsLowerThreshold = true,
                                    };
        }

        // The requested bounds are clipped to the accessor's own bounds on a clone, so the
        // accessor's Bounds object is left unchanged and the copy region stays inside the image.
        var channelSubsetBounds = imageAccessor.Bounds.Clone();
        channelSubsetBounds.Intersect(bounds);

        // Clamps scale into the range 0.001 to 1. For example, a 1000x750 region at scale 0.25
        // gives width (int)(250+0.5)=250 and height (int)(187.5+0.5)=188. The Max calls keep both
        // sizes at least 1.
        scale = Math.Min(1, scale);
        scale = Math.Max(0.001, scale);

        int width = (int)(channelSubsetBounds.SizeX * scale + 0.5);
        int height = (int)(channelSubsetBounds.SizeY * scale + 0.5);
        width = Math.Max(1, width);
        height = Math.Max(1, height);
        // maxScale only rises above its start value of 1 when a sub-block reports a larger Scale.
        var maxScale = 1.0;

        var fixedScalingImageAccessor = imageAccessor.CreateAccessor(channelSubsetBounds);
        // The accessor over the clipped region is used only to find the largest sub-block scale.
        foreach (var imageSubBlock in fixedScalingImageAccessor.GetSubBlocks())
        {
            if (imageSubBlock.Scale > maxScale)
                maxScale = imageSubBlock.Scale;
        }

        // When a sub-block scale exceeds 1, the output is resized from the bounds without
        // rounding. For example, 1000x750 at scale 0.25 with maxScale 2 gives 500x375.
        if (maxScale > 1)
        {
            width = (int)(bounds.SizeX * scale * maxScale);
            height = (int)(bounds.SizeY * scale * maxScale);
        }

        var pixelFormat = PixelFormats.Bgr24;
        var channelPixelType = PixelType.Bgr24;
        var bitmapRect = new Int32Rect(0, 0, width, height);
        // Output is always Bgr24, so stride and the later index i*3 both assume three bytes per
        // pixel, in blue, green, red order.
        var stride = width * PixelHelper.GetBytesPerPixel(PixelType.Bgr24);
        var startChannel = channelSubsetBounds.StartC;
        var endChannel = channelSubsetBounds.StartC + channelSubsetBounds.SizeC;
        var showMask = displaySetting.ShowMask;
        var useMask = displaySetting.UseMask;
        BitmapPixels? result = null;

        Win32.GlobalUnmanagedMemory? tempBuffer = null;
        Win32.GlobalUnmanagedMemory? channelPixelsMemory = null;
        // count is the number of output pixels and the length of the per-pixel loop and of the
        // lambda-coded arrays.
        int count = width * height;

        Win32.GlobalUnmanagedMemory? lockedGlobalTranformationTables = null;
        Win32.GlobalUnmanagedMemory? ptrHighLowThresholdSourceBuffer = null;
        var dataLock = new DataLock();
        try
        {
            var colorTransferSize = stride * height;
            // One 1024-byte block holds four 256-byte lookup tables: alpha at offset 0, then blue,
            // green and red at 256, 512 and 768.
            lockedGlobalTranformationTables = new Win32.GlobalUnmanagedMemory(1024);
            dataLock.Add(lockedGlobalTranformationTables);

            var lockedGlobalABC = (byte*)lockedGlobalTranformationTables.GetPtr();
            // tableBlue points at the start of the accumulating output buffer (tempBuffer), not at
            // a lookup table.
            byte* tableBlue = null;

            byte* alphaTable = lockedGlobalABC;
            byte* tableB = lockedGlobalABC + 256;
            byte* tableG = lockedGlobalABC + 512;
            byte* tableR = lockedGlobalABC + 768;

            double sumWeight = 0.0;
            int numSel = 0;

            // Calculate ΣWeight
            for (int col = startChannel; col < endChannel; col++)
            {
                ChannelSetting channel;
                // A channel index inside the settings list is used as is. Otherwise the index
                // relative to startChannel is tried. For example, with startChannel 3 and two
                // settings, col 3 reads setting 0. Channels with neither index are skipped.
                if (col < displaySetting.Channels.Count)
                {
                    channel = displaySetting.Channels[col];
                }
                else
                {
                    var tempIndex = col - startChannel;
                    if (tempIndex < 0 || tempIndex >= displaySetting.Channels.Count)
                        continue;
                    channel = displaySetting.Channels[tempIndex];
                }

                if (channel.IsSelected)
                {
                    sumWeight += channel.Weight;
                    ++numSel;
                }
            }

            // csBuffer records the size of the current channelPixelsMemory, so a new buffer is
            // allocated only when channelSize differs. Width and height are fixed, so in practice
            // this happens once.
            var csBuffer = 0;
            bool isFirst = true;
            int[]? bitmapBuffer = null;
            ushort[]? ushortBuffer = null;
            // In lambda-coded mode, ushortBuffer receives each channel's raw Gray16 values, and
            // bitmapBuffer keeps the highest raw value written so far at each pixel.
            if (displaySetting.ShowLambdaCoded)
            {
                bitmapBuffer = new int[count];
                ushortBuffer = new ushort[count];
            }

            var rect = new Int32Rect(0, 0, bitmapRect.Width, bitmapRect.Height);
            IntPtr ptrHighLowThresholdSource = IntPtr.Zero;
            // High/low threshold marking applies only to Gray8 and Gray16 images; for other pixel
            // types the flag is ignored.
            var showHighLowThreshold = displaySetting.ShowHighLowThreshold && (imageAccessor.PixelType == PixelType.Gray8 || imageAccessor.PixelType == PixelType.Gray16);
            if (showHighLowThreshold)
            {
                // The threshold source channel is copied once, at output size, into its own
                // buffer. It is prefilled with the background value so that uncovered pixels
                // compare against that value.
                var subsetBoundsHighLow = imageAccessor.Bounds.Clone();
                subsetBoundsHighLow.StartC = displaySetting.HighLowThresholdSourceChannelIndex;
                subsetBoundsHighLow.SizeC = 1;

                int countHighLowThreshold = bitmapRect.Width * bitmapRect.Height * PixelHelper.GetBytesPerPixel(imageAccessor.PixelType);
                ptrHighLowThresholdSourceBuffer = new Win32.GlobalUnmanagedMemory(countHighLowThreshold);
                dataLock.Add(ptrHighLowThresholdSourceBuffer);
                ptrHighLowThresholdSourceBuffer.Fill(backgroundColorMark);
                ptrHighLowThresholdSource = ptrHighLowThresholdSourceBuffer.GetPtr();

                var bytesInRow = PixelHelper.GetBytesPerPixel(imageAccessor.PixelType) * bitmapRect.Width;
                imageAccessor.InternalCopyValidPixelsToBuffer(subsetBoundsHighLow, Int32Rect.Empty, ptrHighLowThresholdSource, ptrHighLowThresholdSourceBuffer.Size, bytesInRow, imageAccessor.PixelType,
                                         rect, rect, displaySetting.Channels[displaySetting.HighLowThresholdSourceChannelIndex], BoundsOrigin.Absolute, true, CancellationToken.None);
            }

            // Second pass: each selected channel is copied, mapped and merged into tempBuffer,
            // using the same channel lookup as the first pass.
            for (int col = startChannel; col < endChannel; col++)
            {
                ChannelSetting channel;
                if (col < displaySetting.Channels.Count)
                {
                    channel = displaySetting.Channels[col];
                }
                else
                {
                    if (col - startChannel >= displaySetting.Channels.Count)
                        continue;

                    channel = displaySetting.Channels[col - startChannel];
                }

                if (!channel.IsSelected)
                    continue;

                int channelStride = width * PixelHelper.GetBytesPerPixel(channelPixelType);
                long channelSize = (long)channelStride * height;
                var bitonalMask = showMask ? BitonalMaskFactory.CreateInBitmapRepresentation(width, height) : null;

                if (channelSize > int.MaxValue)
                {
                    string errorMessage = ResourceStrings.ImageProcessingException_PixelBufferTooBig;
                    throw new OutOfMemoryException(errorMessage);
                }
                if (channelSize != csBuffer)
                {
                    channelPixelsMemory = new Win32.GlobalUnmanagedMemory((int)channelSize, false);
                    dataLock.Add(channelPixelsMemory);
                    csBuffer = (int)channelSize;
                }

                // The channel buffer is refilled with the background value on every pass, so
                // pixels the copy leaves untouched never carry over the previous channel's data.
                channelPixelsMemory!.Fill(backgroundColorMark);
                byte* channelPixels = (byte*)channelPixelsMemory.GetPtr();

                // A lone selected channel is drawn at full strength whatever its weight. Otherwise
                // the weight scales intensity; for example, weight 0.5 maps 200 to 100.
                double alpha = channel.Weight;
                if (numSel == 1)
                    alpha = 1.0;

                var dataMapping = channel;
                if (displaySetting.ShowRangeIndicator)
                {
                    // Handle 16 bit images only for Gray16 pixel format. Don't ignore 
                    // other channel settings if any channel have been changed.
                    var bitCountComponent = imageAccessor.ComponentBitCount;

                    // The mapping is cloned before the range is changed, so the shared
                    // ChannelSetting in displaySetting stays untouched. An 8-bit range on an image
                    // with more than 8 bits per component is re-initialized to the component bit
                    // count before the indicator table is built.
                    dataMapping = dataMapping.Clone();
                    if (dataMapping.BitCountRange == 8 && bitCountComponent > 8)
                    {
                        dataMapping.InitializeRange(bitCountComponent, imageAccessor.PixelType, string.Empty);
                    }

                    dataMapping.CreateRangeIndicatorTable();
                }

                // The same bounds object is narrowed to the current channel on each pass.
                channelSubsetBounds.StartC = col;
                channelSubsetBounds.SizeC = 1;

                if (transparencyInfo != null)
                {
                    dataMapping = dataMapping.Clone();
                    dataMapping.TransparencyInfo = transparencyInfo;
                }

                var valid = true;
                if (bitonalMask == null)
                {
                    // Both copy paths take bitmapRect as the target, so the source region is
                    // scaled to width by height. The returned flag decides whether this channel is
                    // merged.
                    valid = useMask
                                ? imageAccessor.InternalCopyValidPixelsToBuffer(channelSubsetBounds, Int32Rect.Empty,
                                    (IntPtr)channelPixels, channelPixelsMemory.Size,
                                    channelStride, channelPixelType, bitmapRect, // IMPORTANT! target = video size
                                    bitmapRect, dataMapping, BoundsOrigin.Absolute, true, CancellationToken.None)
                                : imageAccessor.ExtendedCopyPixelsToBuffer(channelSubsetBounds, Int32Rect.Empty,
                                    (IntPtr)channelPixels, channelPixelsMemory.Size,
                                    channelStride, channelPixelType, bitmapRect, //IMPORTANT! (target = display size)
                                    bitmapRect, dataMapping, BoundsOrigin.Absolute, true, CancellationToken.None);

                    // The raw Gray16 copy uses a null mapping, so bitmapBuffer compares unmapped
                    // intensities across channels.
                    if (displaySetting.ShowLambdaCoded)
                    {
                        fixed (ushort* puVal = ushortBuffer)
                        {
                            imageAccessor.InternalCopyValidPixelsToBuffer(channelSubsetBounds, Int32Rect.Empty,
                                (IntPtr)puVal,
                                ushortBuffer!.Length * sizeof(ushort),
                                width * PixelHelper.GetBytesPerPixel(PixelType.Gray16),
                                PixelType.Gray16,
                                bitmapRect, bitmapRect,
                                null, BoundsOrigin.Absolute, true, CancellationToken.None);
                        }
                    }
                }
                else
                {
                    // In the mask path, pixels and mask are filled by one call, and valid is set
                    // inside the callback.
                    bitonalMask.ModifyAsBitmapRepresentation((maskData, strideMask) =>
                        {
                            fixed (byte* puMaskBuffer = &maskData[0])
                            {
                                valid = imageAccessor.CopyPixelsAndMaskToBuffer(channelSubsetBounds, Int32Rect.Empty,
                                    (IntPtr)channelPixels, channelPixelsMemory!.Size, channelStride,
                                    channelPixelType, bitmapRect, bitmapRect,
                                    dataMapping, BoundsOrigin.Absolute, true,
                                    new IntPtr(puMaskBuffer), maskData.Length, strideMask, CancellationToken.None);
                            }
                        }
                    );
                }

                if (valid)
                {
                    if (isFirst && numSel == 0)
                    {
                        if (tempBuffer == null)
                        {
                            tempBuffer = new Win32.GlobalUnmanagedMemory(colorTransferSize, false);
                            dataLock.Add(tempBuffer);
                        }
                        tableBlue = (byte*)tempBuffer.GetPtr();

                        // SetColorImageToMaxZero: Set all to 0 (mono image)
                        PixelConverter.Fill((IntPtr)tableBlue, colorTransferSize, PixelType.Gray8, 0);
                    }

                    // Range indicator and high/low modes both replace the channel's color mode
                    // with the "RangeIndicator" palette.
                    var realColorMode = channel.ColorMode;
                    var colorMapName = channel.PaletteName;
                    if (displaySetting.ShowRangeIndicator || showHighLowThreshold)
                    {
                        realColorMode = ChannelColorModes.Palette;
                        colorMapName = "RangeIndicator";
                    }

                    bool isDirectCopy = (!displaySetting.ShowRangeIndicator || !showHighLowThreshold) && realColorMode == ChannelColorModes.None;
                    // A single linear, selected, unmasked channel with no color mode is already in
                    // output form, so its buffer becomes the result directly. The field is nulled
                    // so the finally block does not dispose the buffer that is returned. Because
                    // only one channel is selected, no later pass reuses the nulled buffer.
                    if (isDirectCopy && channel.IsLinear && numSel == 1 && showMask == false) // special case 1: no transformation because only 1 channel is selected
                    {
                        tempBuffer = channelPixelsMemory;
                        channelPixelsMemory = null;
                    }
                    else // with transformation
                    {
                        // The accumulating buffer is allocated once, on the first channel that
                        // needs a transform, and tableBlue is set to it at the same time.
                        if (tempBuffer == null)
                        {
                            tempBuffer = new Win32.GlobalUnmanagedMemory(colorTransferSize, false);
                            dataLock.Add(tempBuffer);
                            tableBlue = (byte*)tempBuffer.GetPtr();
                        }

                        // The alpha table scales each level by the weight and saturates. For
                        // example, weight 1.5 turns 200 into 300, which is clamped to 255.
                        for (var i = 0; i < 256; i++)
                        {
                            alphaTable[i] = (byte)Math.Min(i * alpha, 255);
                        }

                        if (isDirectCopy)
                        {
                            // Without a palette, each color table is just the alpha table, so
                            // every component is only weighted.
                            for (var i = 0; i < 256; i++)
                            {
                                tableB[i] = alphaTable[i];
                                tableG[i] = alphaTable[i];
                                tableR[i] = alphaTable[i];
                            }
                        }
                        else
                        {
                            // Palette priority: the named range-indicator palette in range and
                            // threshold modes, then the channel's own palette in lambda-coded
                            // mode, then one built from LookupTables, and finally
                            // channel.ActualPalette whenever none was found.
                            ImagePalette? palette = null;
                            if (displaySetting.ShowRangeIndicator || showHighLowThreshold)
                            {
                                palette = ImagePaletteManager.Instance.TryOpen(colorMapName);
                            }
                            else if (displaySetting.ShowLambdaCoded)
                            {
                                palette = channel.ActualPalette;
                            }
                            else if (displaySetting.LookupTables != null)
                            {
                                palette = ImagePaletteManager.Instance.FromLookupTable(displaySetting.LookupTables, colorMapName);
                            }
                            if (palette == null)
                                palette = channel.ActualPalette;

                            var paletteItems = palette.Items;
                            // Each color table maps a level to the palette color's component,
                            // passed through the alpha table, so weight and palette are applied in
                            // one lookup.
                            for (var i = 0; i < 256; i++)
                            {
                                tableB[i] = alphaTable[paletteItems[i].Blue];
                                tableG[i] = alphaTable[paletteItems[i].Green];
                                tableR[i] = alphaTable[paletteItems[i].Red];
                            }
                        }

                        for (int i = 0; i < count; i++)
                        {
                            int b;
                            int g;
                            int r;
                            int index = i * 3;

                            // In direct copy, each component goes through its own table
                            // separately.
                            if (isDirectCopy)
                            {
                                b = tableB[channelPixels[index]];
                                g = tableG[channelPixels[index + 1]];
                                r = tableR[channelPixels[index + 2]];
                            }
                            else
                            {
                                b = channelPixels[index];
                                g = channelPixels[index + 1];
                                r = channelPixels[index + 2];

                                if (displaySetting.ShowRangeIndicator)
                                { // Set black or white transparent if available
                                    // Range indicator: a pixel with any component above 254 takes
                                    // palette entry 255, and one with all components at 0 takes
                                    // entry 0. Other pixels keep their copied values unmapped.
                                    if (b > 254 || g > 254 || r > 254)
                                    {
                                        b = tableB[255];
                                        g = tableG[255];
                                        r = tableR[255];
                                    }
                                    else if (b < 1 && g < 1 && r < 1)
                                    {
                                        b = tableB[0];
                                        g = tableG[0];
                                        r = tableR[0];
                                    }
                                }
                                else
                                {
                                    if (showHighLowThreshold)
                                    {
                                        // The threshold source value at the same pixel index
                                        // decides the color. Values above the high threshold take
                                        // palette entry 255, values below the low threshold take
                                        // entry 0, and all others keep their copied values.
                                        var valueHighLow = 0;
                                        if (imageAccessor.PixelType == PixelType.Gray8)
                                        {
                                            Gray8Pixel* ptrGray8 = ((Gray8Pixel*)ptrHighLowThresholdSource) + i;
                                            valueHighLow = ptrGray8->Value;
                                        }

                                        if (imageAccessor.PixelType == PixelType.Gray16)
                                        {
                                            Gray16Pixel* ptrGray16 = ((Gray16Pixel*)ptrHighLowThresholdSource) + i;
                                            valueHighLow = ptrGray16->Value;
                                        }

                                        if (valueHighLow > displaySetting.ThresholdIndicatorHigherThreshold)
                                        {
                                            b = tableB[255];
                                            g = tableG[255];
                                            r = tableR[255];
                                        }
                                        else if (valueHighLow < displaySetting.ThresholdIndicatorLowerThreshold)
                                        {
                                            b = tableB[0];
                                            g = tableG[0];
                                            r = tableR[0];
                                        }
                                    }
                                    else
                                    {
                                        // Otherwise the mean of the three components indexes the
                                        // palette. For example, (30+60+90)/3 = 60 selects entry 60
                                        // in each table.
                                        var value = (b + g + r) / 3;
                                        b = tableB[value];
                                        g = tableG[value];
                                        r = tableR[value];
                                    }
                                }
                            }

                            if (bitonalMask != null)
                            {
                                // The linear index becomes mask coordinates. For example, with
                                // width 250, i = 510 gives x = 10 and y = 2.
                                int x = i % width;
                                int y = i / width;
                                if (!bitonalMask.GetPixel(x, y))
                                {
                                    // RGB: 252, 15, 192 - a magenta like color.
                                    // Use this color for masked out pixels, otherwise masked out areas could change
                                    // the color resulting in wrong colored areas and users could believe the image
                                    // is ok.
                                    r = 252;
                                    g = 15;
                                    b = 192;
                                }
                            }

                            // Channels after the first are added to the accumulated color with
                            // saturation. For example, 200 + 100 = 300 is stored as 255.
                            if (isFirst == false)
                            {
                                if (!displaySetting.ShowLambdaCoded)
                                {
                                    b += tableBlue[index];
                                    g += tableBlue[index + 1];
                                    r += tableBlue[index + 2];

                                    if (b > 255) b = 255;
                                    if (g > 255) g = 255;
                                    if (r > 255) r = 255;

                                    tableBlue[index] = (byte)b;
                                    tableBlue[index + 1] = (byte)g;
                                    tableBlue[index + 2] = (byte)r;
                                }
                                else
                                {
                                    // In lambda-coded mode, a pixel is overwritten only where this
                                    // channel's raw value is strictly higher than the stored
                                    // maximum, so ties keep the earlier channel.
                                    int valueBitmap = ushortBuffer![i];
                                    if (valueBitmap > bitmapBuffer![i])
                                    {
                                        tableBlue[index] = (byte)b;
                                        tableBlue[index + 1] = (byte)g;
                                        tableBlue[index + 2] = (byte)r;
                                        bitmapBuffer[i] = valueBitmap;
                                    }
                                }
                            }
                            else
                            {
                                // The first merged channel writes its colors directly and seeds
                                // the per-pixel maximum used in lambda-coded mode.
                                tableBlue[index] = (byte)b;
                                tableBlue[index + 1] = (byte)g;
                                tableBlue[index + 2] = (byte)r;
                                if (bitmapBuffer != null)
                                    bitmapBuffer[i] = ushortBuffer![i];
                            }
                        }

                        // isFirst is cleared only after a channel has been merged, so an invalid
                        // copy does not count as the first channel.
                        isFirst = false;
                    }
                }
            }

            // The buffer passes to BitmapPixels with ownsBuffer set, and the local is nulled so
            // the finally block does not dispose it. If no channel was merged, Buffer is null, and
            // BitmapHelper.CreateBitmapSource then returns ImageSubBlock.InvalidBitmap.
            result = new BitmapPixels(new Int32Rect(0, 0, width, height), PixelHelper.GetPixelTypeFromPixelFormat(pixelFormat), tempBuffer, true);
            tempBuffer = null;
            return result;
        }
        finally
        {
            // The finally block runs on success and on exceptions; it disposes the DataLock and
            // then each buffer this method still holds.
            dataLock.Dispose();
            if (channelPixelsMemory is not null)
                channelPixelsMemory.Dispose();
            if (tempBuffer is not null)
                tempBuffer.Dispose();
            if (lockedGlobalTranformationTables is not null)
                lockedGlobalTranformationTables.Dispose();
            if (ptrHighLowThresholdSourceBuffer is not null)
                ptrHighLowThresholdSourceBuffer.Dispose();
        }
    }

    /// <summary>
    /// Determines whether the image of the given accessor has a white background.
    /// </summary>
    public static bool IsBackgroundWhite(ImageAccessor? imageAccessor)
    {
        // A null accessor, or one whose Container is not an ImageDocument, counts as a dark
        // background.
        if (imageAccessor != null)
        {
            return IsBackgroundWhite(imageAccessor.Container as ImageDocument);
        }

        return false;
    }

    /// <summary>
    /// Determines whether the given image document has a white background.
    /// </summary>
    public static bool IsBackgroundWhite(ImageDocument? imageDocument)
    {
        if (imageDocument != null)
        {
            Zenlelio.Micro.Metadata.ImageMetadataStore imageMetadataStore = imageDocument.Metadata;
            // Missing information, image, dimension or channel metadata means a dark background.
            if (imageMetadataStore.HasInformation
                && imageMetadataStore.Information.HasImage
                && imageMetadataStore.Information.Image.HasDimensions
                && imageMetadataStore.Information.Image.Dimensions.HasChannels)
            {
                var channels = imageMetadataStore.Information.Image.Dimensions.Channels;
                foreach (Zenlelio.Micro.Metadata.DimensionChannelMetadata channel in channels)
                {
                    // One channel that is not "Brightfield", or that was acquired as lattice
                    // lightsheet, makes the background dark. An empty channel list skips the loop
                    // and counts as white.
                    if (channel.ContrastMethod != "Brightfield" ||
                        channel.AcquisitionMode == Zenlelio.Micro.Metadata.DimensionChannelMetadata.AcquisitionModes.LatticeLightsheet)
                    {
                        return false;
                    }
                }
                return true;
            }
        }
        return false;
    }
}
