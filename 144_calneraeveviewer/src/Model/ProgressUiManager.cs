/*
 * Draws every active progress entry as a small bitmap overlay stacked up from the bottom-left of
 * the viewer. Adding, removing and clearing are queued through BrowserUI.RunAsync and then run
 * under progressUiUpdateLock, the lock that also guards rendering and theme changes. Each entry's
 * ProgressChanged triggers a queued redraw of all entries. A background loop redraws continuously
 * while any marquee entry exists and blocks on marqueeWaitHandle otherwise. Nothing is drawn until
 * SetViewerSize has given both dimensions.
 */
using calnera.eve;
using calnera.eve.Overlays;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace calnera.eveviewer.Model;
internal class ProgressUiManager
{
    private const int MarqueeSpeed = 50;

    private readonly EveCore eveCore;

    private bool isActive = false;

    private bool isMarqueeAnimatorRunning = false;
    private long lastAnimatorTickMs = 0;
    /// <summary>
    /// Milliseconds between the last two animator loop passes; FillMarquee scales the marquee step
    /// by it.
    /// </summary>
    private long currentDelta = 0;

    private FontFamily fontFamily;
    private Font font;

    private SolidBrush fgBrushPriority;
    private SolidBrush fgBrushRegular;
    private SolidBrush bgBrush;
    private SolidBrush fontBrush;
    private SolidBrush backdropBrush;

    private readonly Dictionary<string, ProgressUi> activeProgressEntries = [];
    /// <summary>
    /// Current marquee position per entry key; its entry count decides whether the animator loop
    /// keeps running or waits.
    /// </summary>
    private readonly ConcurrentDictionary<string, float> marqueeAnimationSteps = [];
    private readonly object progressUiUpdateLock = new();
    private readonly AutoResetEvent marqueeWaitHandle = new AutoResetEvent(false);

    private int? viewerWidth = null;
    private int? viewerHeight = null;

    private ProgressColorSet currentTheme = ProgressColorSets.DarkTheme;

    private static readonly int ProgressBarWidth = 240;
    private static readonly int ProgressBarHeight = 4;
    private static readonly int ProgressUiHeight = 20;

    private static readonly int MarginLeft = 20;
    private static readonly int MarginBottom = 30;
    private static readonly int InnerMargin = 5;

    public ProgressUiManager(EveCore eveCore)
    {
        this.eveCore = eveCore;
        // The animator can start before the brushes exist because RefreshProgresses returns early
        // while no viewer size is set.
        StartMarqueeAnimator();
        CreateNativeResources();

    }

    public bool IsActive
    {
        get => isActive;
        set
        {
            isActive = value;
            // Turning the manager off removes all entries; while inactive, AddOrUpdateProgress
            // ignores new entries.
            if (!isActive)
            {
                ClearAll();
            }
        }
    }

    public void Dispose()
    {
        isMarqueeAnimatorRunning = false;
        // Wakes the animator if it is waiting so it can see the cleared flag and leave its loop.
        marqueeWaitHandle.Set();
        CleanupNativeResources();
    }

    public void SetViewerSize(int width, int height)
    {
        viewerWidth = width;
        viewerHeight = height;
    }

    public void SetCurrentTheme(ProgressColorSet theme)
    {
        // Brushes are swapped under the render lock so no drawing can use them between disposal
        // and recreation.
        lock (progressUiUpdateLock)
        {
            currentTheme = theme;
            CleanupNativeResources();
            CreateNativeResources();
        }
        RefreshProgressesAsync();
    }

    public void AddOrUpdateProgress(ProgressUi progressUi)
    {
        BrowserUI.RunAsync(() =>
        {
            lock (progressUiUpdateLock)
            {
                if (!isActive)
                    return;

                var key = progressUi.Id;

                // Any existing entry for this key is removed right away, before the new one is added.
                if (activeProgressEntries.TryGetValue(key, out var existingEntry))
                {
                    existingEntry.ProgressChanged -= HandleProgressChanged;
                    eveCore.OverlayManager.RemoveShape(existingEntry.OverlayUi);
                    activeProgressEntries.Remove(key);
                }
                // The marquee position is dropped even when the key was not present, so a re-added
                // marquee entry starts again from zero.
                marqueeAnimationSteps.TryRemove(key, out var _);


                activeProgressEntries[key] = progressUi;
                progressUi.ProgressChanged += HandleProgressChanged;

                progressUi.TextDimension = DetermineTextSize(progressUi.Title + "...");
                // For example a title measuring 100 pixels gives 240 + 5 + 100 + 5 = 350 pixels.
                progressUi.EffectiveWidth = ProgressBarWidth + InnerMargin + (int)progressUi.TextDimension.Width + InnerMargin;

                // The pixel buffer holds four bytes per pixel, e.g. 350 × 20 × 4 = 28,000 bytes;
                // the shape's real position is set by the next refresh.
                var overlayShape = new ImageOverlayShape(new byte[progressUi.EffectiveWidth * ProgressUiHeight * 4], progressUi.EffectiveWidth, ProgressUiHeight, MarginLeft, MarginBottom);
                eveCore.OverlayManager.AddShape(overlayShape);
                activeProgressEntries[key].OverlayUi = overlayShape;
                if (progressUi.IsMarquee)
                {
                    marqueeAnimationSteps[key] = 0;
                    marqueeWaitHandle.Set();
                }
                // Called while already holding the lock; C# locks are re-entrant for the same
                // thread.
                RefreshProgresses();
            }
        });
    }

    public void RemoveProgress(string key)
    {
        BrowserUI.RunAsync(() =>
        {
            lock (progressUiUpdateLock)
            {
                marqueeAnimationSteps.TryRemove(key, out var _);

                if (!activeProgressEntries.TryGetValue(key, out var progressEntry))
                    return;

                progressEntry.ProgressChanged -= HandleProgressChanged;

                eveCore.OverlayManager.RemoveShape(progressEntry.OverlayUi);
                marqueeAnimationSteps.TryRemove(key, out var _);
                activeProgressEntries.Remove(key);
                RefreshProgresses();
            }
        });
    }

    public void ClearAll()
    {
        BrowserUI.RunAsync(() =>
        {
            lock (progressUiUpdateLock)
            {
                foreach (var key in activeProgressEntries.Keys)
                {
                    RemoveProgress(key);
                }
            }
        });
    }

    public void RefreshProgressesAsync()
    {
        BrowserUI.RunAsync(() =>
        {
            RefreshProgresses();
        });
    }

    private void RefreshProgresses()
    {
        // Without a known viewer size the Y positions cannot be computed, so nothing is drawn.
        if (!viewerWidth.HasValue || !viewerHeight.HasValue)
            return;

        lock (progressUiUpdateLock)
        {
            // Sorted by OrderingHint; entry i sits 20 pixels per step above the first, e.g. with
            // height 600 entry 1 gets Y = 600 - 30 - 20 = 550.
            var orderedProgresses = activeProgressEntries.Values.OrderBy(p => p.OrderingHint).ToList();
            var yStart = viewerHeight.Value;

            for (var i = 0; i < orderedProgresses.Count; i++)
            {
                var progress = orderedProgresses[i];
                progress.OverlayUi.X = MarginLeft;
                progress.OverlayUi.Y = yStart - MarginBottom - (i * ProgressUiHeight);
                var updatedPixelData = RenderProgress(progress);
                progress.OverlayUi.SetPixelData(updatedPixelData);
            }
        }
    }

    private void HandleProgressChanged(object? sender, EventArgs e)
    {
        RefreshProgressesAsync();
    }

    private void CreateNativeResources()
    {
        fontFamily = new FontFamily("Segoe UI");
        font = new Font(fontFamily, 12, FontStyle.Bold, GraphicsUnit.Pixel);
        fgBrushPriority = new SolidBrush(currentTheme.PriorityProgressColor);
        fgBrushRegular = new SolidBrush(currentTheme.RegularProgressColor);
        bgBrush = new SolidBrush(currentTheme.BackgroundColor);
        fontBrush = new SolidBrush(currentTheme.FontColor);
        backdropBrush = new SolidBrush(System.Drawing.Color.FromArgb(0xFF, 0x00, 0x00, 0x00));
    }

    private void CleanupNativeResources()
    {
        fontFamily.Dispose();
        font.Dispose();
        fgBrushPriority.Dispose();
        fgBrushRegular.Dispose();
        bgBrush.Dispose();
        fontBrush.Dispose();
        backdropBrush.Dispose();
    }

    private byte[] RenderProgress(ProgressUi progress)
    {
        // A new premultiplied-alpha bitmap per call, cleared to fully transparent so only the bar
        // and text show.
        using var bitmap = new Bitmap(progress.EffectiveWidth, ProgressUiHeight, PixelFormat.Format32bppPArgb);
        using var g = Graphics.FromImage(bitmap);

        var fgBrush = progress.IsPriority ? fgBrushPriority : fgBrushRegular;

        g.Clear(Color.FromArgb(0, 0, 0, 0));

        var h = (int)progress.TextDimension.Height;

        var barX = InnerMargin;
        // Centers the 4-pixel bar in the 20-pixel row: (20 - 4) / 2 = 8.
        var barY = (ProgressUiHeight - ProgressBarHeight) / 2;

        g.FillRectangle(backdropBrush, new(barX - 1, barY - 1, ProgressBarWidth + 2, ProgressBarHeight + 2));

        g.FillRectangle(bgBrush, new(barX, barY, ProgressBarWidth, ProgressBarHeight));

        // Fixed bars fill the share of 240 pixels given by Progress, e.g. 50 gives 120 pixels;
        // marquee bars ignore Progress.
        if (!progress.IsMarquee)
            g.FillRectangle(fgBrush, new(InnerMargin, (ProgressUiHeight - ProgressBarHeight) / 2, (int)(ProgressBarWidth * (progress.Progress / 100.0f)), ProgressBarHeight));
        else
            FillMarquee(progress, g, fgBrush);

        var title = $"{progress.Title}...";
        // Drawing the title in black at all nine one-pixel offsets, then in the theme font color
        // on top, gives the text a dark outline.
        for (var cx = -1; cx <= 1; cx++)
        {
            for (var cy = -1; cy <= 1; cy++)
            {
                g.DrawString(
                title,
                font,
                backdropBrush,
                ProgressBarWidth + (InnerMargin * 3) + cx,
                ((ProgressUiHeight - h) / 2) - 1 + cy);
            }
        }

        g.DrawString(
            title,
            font,
            fontBrush,
            ProgressBarWidth + (InnerMargin * 3),
            ((ProgressUiHeight - h) / 2) - 1);

        return Utilities.BitmapToBytes(bitmap);
    }

    private void FillMarquee(ProgressUi progress, Graphics graphics, SolidBrush brush)
    {
        // Converts the animator's millisecond delta to seconds, so the step is 50 pixels per
        // second, e.g. a 100 ms delta advances 5 pixels.
        var deltaSeconds = currentDelta / 1000.0f;
        var speed = MarqueeSpeed;
        var width = ProgressBarWidth / 3;
        // The position wraps after 240 + 80 = 320 pixels, so the 80-pixel segment fully leaves the
        // right side first; the modulo also absorbs a large delta after the loop has waited.
        var currentDraws = (marqueeAnimationSteps[progress.Id] + (deltaSeconds * speed)) % (ProgressBarWidth + width);
        marqueeAnimationSteps[progress.Id] = currentDraws;
        // The segment's left edge is clipped to the bar start and its right edge to the bar end,
        // e.g. position 30 draws from 5 to 30 and position 300 from 220 to 245.
        var start = (int)Math.Max(InnerMargin, currentDraws - width);
        var end = (int)Math.Min(currentDraws, ProgressBarWidth + InnerMargin);
        graphics.FillRectangle(brush, new(start, (ProgressUiHeight - ProgressBarHeight) / 2, end - start, ProgressBarHeight));
    }

    private void StartMarqueeAnimator()
    {
        isMarqueeAnimatorRunning = true;
        // While marquee entries exist the loop redraws on every pass without pausing; otherwise it
        // blocks until a marquee entry is added or Dispose signals.
        Task.Factory.StartNew(() =>
        {
            while (isMarqueeAnimatorRunning)
            {
                var now = DateTime.Now.Ticks / 10_000;
                currentDelta = now - lastAnimatorTickMs;
                lastAnimatorTickMs = now;
                RefreshProgresses();
                if (marqueeAnimationSteps.Count == 0)
                    marqueeWaitHandle.WaitOne();
            }
        });
    }

    private SizeF DetermineTextSize(string title)
    {
        // Create a graphics object to measure the text
        using var bitmap = new Bitmap(100, 100, PixelFormat.Format32bppPArgb);
        using var tempGraphics = Graphics.FromImage(bitmap);

        // Uses the same 12-pixel bold font as rendering, so the measured size matches the drawn
        // title.
        return tempGraphics.MeasureString(title, font);
    }
}
