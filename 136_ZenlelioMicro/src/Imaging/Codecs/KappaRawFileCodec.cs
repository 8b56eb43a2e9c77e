/*
 * Loads Kappa RAW camera files into a single 16-bit image sub block, either as grayscale or by
 * demosaicing a Bayer mosaic into BGR color. OpenCore reads the file into one buffer and takes
 * width and height from the header. It checks the byte count against them, then either copies the
 * samples directly or passes them through Debayer first, depending on the extension. It records
 * the thread and dispatcher that did the loading, so that later frame-based sub block
 * initialization can be marshalled back to them. Saving is not supported.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Imaging.Properties;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Storage;
using Rect = System.Windows.Rect;

namespace Zenlelio.Micro.Imaging.Codecs;

internal class KappaRawFileCodec : ImageCodec
{
    #region Initialization

    /// <summary>
    /// Registers both extensions as open-only image types handled by this codec. The extension of
    /// the opened item later decides in OpenCore whether debayering happens.
    /// </summary>
    [UsedImplicitly]
    public static void AddFileTypeInfos(IFileTypeInfoPoolService fileTypeInfoPoolService)
    {
        fileTypeInfoPoolService.AddInfo(new FileTypeInfo("raw", "Kappa RAW files", typeof(ImageDocument),
            FileTypeGroups.Images, FileTypeUsage.CanOpen, typeof(KappaRawFileCodec)));

        fileTypeInfoPoolService.AddInfo(new FileTypeInfo("mraw", "Kappa RAW files (monochrome import)", typeof(ImageDocument),
            FileTypeGroups.Images, FileTypeUsage.CanOpen, typeof(KappaRawFileCodec)));
    }
    #endregion

    /// <summary>
    /// Set at the end of OpenCore and read by InitializeSubBlockDataCore to decide whether the call
    /// must be dispatched.
    /// </summary>
    private Thread storageOwnerThread;
    private Dispatcher storageOwnerDispatcher;

    #region ImageCodec Members

    protected override void OpenCore(IStorageItem storageItem, ImageOpeningOptions options)
    {
        ImageDocument imageDocument = GetImageDocument();

        // "mraw" identifies monochrome RAW files that don't need debayering
        bool noDebayering = !storageItem.HasExtension(".raw");
        imageDocument.SubBlocks.Clear();
        // Fixed-size buffer holding two bytes per sample for a 2560 x 1920 image plus one extra
        // row of the same length for the header, 9,835,520 bytes. A larger file is read only up to
        // this size and then fails the size check below.
        byte[] totalData = new byte[2 * 2560 * (1920 + 1)];
        int bytesRead = -1;

        using (var stream = storageItem.OpenStream(StreamOpenMode.Read))
        {
            bytesRead = stream.Read(totalData, 0, totalData.Length);
        }

        // The header fields read next end at byte 21, so at least 22 bytes are needed.
        if (bytesRead < 22)
        {
            throw new InvalidOperationException("File too short");
        }

        // Width and height are little-endian 16-bit values at bytes 16-17 and 20-21; for example
        // bytes 0x00 0x0A give 0 + 10*256 = 2560.
        int width = totalData[16] + (totalData[17] * 256);
        int height = totalData[20] + (totalData[21] * 256);

        // The file must be exactly one header row plus height rows of 16-bit samples: width 2560
        // and height 1920 give 2*2560*1921 = 9,835,520 bytes.
        if (bytesRead != (2L * width * (height + 1)))
        {
            throw new InvalidOperationException("File size and header info does not match");
        }

        // Unlike kappa seems to use bottom up, but read/create top down
        ImageSubBlock subBlock = new ImageSubBlock();
        imageDocument.SubBlocks.Add(subBlock);
        if (noDebayering)
        {
            // Any extension other than ".raw", such as ".mraw", takes this monochrome path. Here 2
            // * width is the byte length of one row of 16-bit samples, the same size as the header
            // row.
            subBlock.Initialize(PixelType.Gray16, new SubsetBounds(width, height));
            subBlock.CopyPixelsFromArray(new SubsetBounds(width, height), new Int32Rect(0, 0, width, height), totalData, 2 * width, 2 * width, PixelType.Gray16, new Int32Rect(0, 0, width, height), new Int32Rect(0, 0, width, height), BoundsOrigin.Absolute);
        }
        else
        {
            // Bgr48 needs six bytes per pixel, three 16-bit channels.
            byte[] rgbData = new byte[width * 2 * 3 * height];
            // Passing 2 * width as the offset makes Debayer start reading after the header row.
            Debayer(rgbData, totalData, 2 * width, width, height);
            subBlock.Initialize(PixelType.Bgr48, new SubsetBounds(width, height));
            subBlock.CopyPixelsFromArray(new SubsetBounds(width, height), new Int32Rect(0, 0, width, height), rgbData, width * 6, 0, PixelType.Bgr48, new Int32Rect(0, 0, width, height), new Int32Rect(0, 0, width, height), BoundsOrigin.Absolute);
        }

        // Captured only after the pixels are in place.
        storageOwnerThread = Thread.CurrentThread;
        storageOwnerDispatcher = Dispatcher.CurrentDispatcher;

        OnOpened(options);
    }

    protected override void InitializeSubBlockMetadataCore(ImageSubBlock subBlock, object codecParameters)
    {
    }

    /// <summary>
    /// Acts only when codecParameters is a BitmapFrame. The frame is frozen so it can be used on
    /// another thread. When the caller is on a different thread with a different dispatcher,
    /// InitializeFromBitmapSource runs through the dispatcher captured by OpenCore; otherwise it
    /// runs inline.
    /// </summary>
    protected override void InitializeSubBlockDataCore(ImageSubBlock subBlock, object codecParameters, object decoderData)
    {
        BitmapFrame frame = (codecParameters as BitmapFrame);
        if (frame != null)
        {
            frame.Freeze();
            SubsetBounds oldBounds = subBlock.Bounds.Clone();

            // Do not access WIC bitmap source information from a thread not created it
            // Same thread? OK, go ahead.
            bool dispatched = false;
            if (storageOwnerThread != Thread.CurrentThread)
            {
                Dispatcher storageOwnerDispatcherLocal = storageOwnerDispatcher;

                if (storageOwnerDispatcherLocal != Dispatcher.CurrentDispatcher)
                {
                    storageOwnerDispatcherLocal.Invoke(() => subBlock.InitializeFromBitmapSource(frame));
                    dispatched = true;
                }
            }

            if (!dispatched)
            {
                subBlock.InitializeFromBitmapSource(frame);
            }

            // Restores the bounds the sub block had before, so initializing from the frame does
            // not change them.
            subBlock.Bounds.Clear();
            subBlock.Bounds.Union(oldBounds);
        }
    }

    protected override void SaveCore(IStorageItem storageItem, ImageSavingOptions options)
    {
        throw new NotSupportedException("Cannot save in KAPPA RAW format");
    }

    protected override void DisposeCore(bool disposing)
    {
    }
    #endregion
    #region private
    /// <summary>
    /// Fills rgbBytes with three 16-bit values per pixel in blue, green, red order. Each value is
    /// the mean of the raw samples at the offsets listed in the pattern table for that channel and
    /// pixel position, skipping offsets outside the image.
    /// </summary>
    private unsafe static void Debayer(byte[] rgbBytes, byte[] rawBytes, int offset, int width, int height)
    {
        // Bayering patterns depending on odd/even columns / rows
        int[][][][] bayering = new int[][][][]
        {
            new[] // Red
            {
                new[] // B and R at corners
                {
                    new[] {-1, -1},
                    new[] {+1, -1},
                    new[] {-1, +1},
                    new[] {+1, +1}
                },
                new[] // B vertically
                {
                    new[] {0, -1},
                    new[] {0, +1}
                },
                new[] // R horizintally
                {
                    new[] {-1, 0},
                    new[] {+1, 0}
                },
                new[] // this pixel
                {
                    new[] {0, 0}
                }
            },
            new[] // Green
            {
                new[] // B and R vertically
                {
                    new[] {0, -1},
                    new[] {-1, 0},
                    new[] {0, +1},
                    new[] {+1, 0}
                },

                new[] // This pixel
                {
                    new[] {0, 0}
                },

                new[] // This pixel
                {
                    new[] {0, 0}
                },
                new[] // B and R horizontally
                {
                    new[] {0, -1},
                    new[] {-1, 0},
                    new[] {0, +1},
                    new[] {+1, 0}
                }
            },
            new[] // Blue
            {
                new[] // This pixel
                {
                    new[] {0, 0}
                },


                new[] // R horizontally
                {
                    new[] {-1, 0},
                    new[] {+1, 0}
                },
                new[] // B vertically
                {
                    new[] {0, -1},
                    new[] {0, +1}
                },
                new[] // R and B at corners
                {
                    new[] {-1, -1},
                    new[] {+1, -1},
                    new[] {-1, +1},
                    new[] {+1, +1}
                },
            }
        };

        fixed (byte* rawByteF = rawBytes)
        fixed (byte* rgbByteF = rgbBytes)
        {
            // Offset at (2*) width handles uneven width (padding is introduced by MSI)
            short* rawBytesEffective = (short*)(rawByteF + offset);
            short* rgbBytesEffective = (short*)rgbByteF;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    // Index from column and row parity: even x on even y gives 1, odd x on even y
                    // gives 0, even x on odd y gives 3, odd x on odd y gives 2. With the tables
                    // above, red is sampled directly at even x on odd rows, blue at odd x on even
                    // rows, and green at the other two positions.
                    int bayerPatternIndex = (((x + 1) % 2) + (2 * (y % 2)));

                    for (int p = 0; p < 3; p++)
                    {
                        int sum = 0;
                        int count = 0;

                        // p runs 0, 1, 2 and picks tables 2, 1, 0 (Blue, Green, Red), matching the
                        // Bgr48 byte order.
                        var bayerPattern = bayering[2 - p][bayerPatternIndex];

                        for (int j = 0; j < bayerPattern.Length; j++)
                        {
                            int dx = bayerPattern[j][0];
                            int dy = bayerPattern[j][1];

                            // Neighbors outside the image are dropped, so edge pixels average
                            // fewer samples. For example, the green site at (0,0) takes red only
                            // from (0,1) and blue only from (1,0), each with count 1.
                            if (((x + dx) >= 0) && ((x + dx) < width) && ((y + dy) >= 0) && ((y + dy) < height))
                            {
                                // Rows are indexed with width samples, so each row holds 2 * width
                                // bytes.
                                int val = rawBytesEffective[(x + dx) + ((y + dy) * width)];
                                sum += val;
                                count++;
                            }
                        }

                        *rgbBytesEffective++ = (short)((sum + (count / 2)) / count);
                    }
                }
            }
        }
    }
    #endregion
}
