/*
 * Turns image data into display pixels under a DisplaySetting. It can create a WPF WriteableBitmap
 * for given bounds and scale, report the bitmap rectangle those bounds need, or refill pixels of
 * an existing bitmap, and each call accepts cancellation.
 */
namespace Zenlelio.Micro.Imaging.View;

using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Imaging.Primitives;
using Zenlelio.Micro.Interfaces;

public interface IDisplayPixelCreator
{
    WriteableBitmap? CreateBitmap(ImageAccessor imageAccessor, SubsetBounds bounds, double scale, DisplaySetting displaySetting, CancellationToken cancellationToken);
    Int32Rect GetRequiredBitmapRect(SubsetBounds bounds, double scale);
    bool UpdateBitmapPixels(IImage imageDocument, SubsetBounds activeBounds, Rect viewport, double preScale, WriteableBitmap bitmap, Int32Rect bitmapRect, SubsetBounds updateBounds, DisplaySetting displaySetting, Stopwatch updateTimer = null, Task taskToWaitFor = null, CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes a raw buffer pointer and stride instead of a WriteableBitmap, so the caller supplies
    /// the target memory and its row layout.
    /// </summary>
    bool UnsafeUpdatePixels(ImageAccessor imageAccessor, IntPtr bitmapPixelsBuffer, int bitmapPixelsStride, Int32Rect bitmapRect, DisplaySetting displaySetting, DisplayPixelCreatorSettings settings, CancellationToken cancellationToken);
}
