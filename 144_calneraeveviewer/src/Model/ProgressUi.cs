/*
 * Describes one progress entry shown in the overlay: its identity, title, order, style, and a
 * percentage that raises ProgressChanged only when it actually changes.
 */
using calnera.eve.Overlays;
using calnera.eveviewer;
using System;
using System.Drawing;

namespace calnera.eveviewer.Model;
internal class ProgressUi
{
    private int progress;

    public ProgressUi(string id, string title, int orderingHint, bool isPriority, bool isMarquee = false)
    {
        Id = id;
        Title = title;
        OrderingHint = orderingHint;
        IsPriority = isPriority;
        IsMarquee = isMarquee;
    }

    public string Id { get; }

    public string Title { get; }

    public int OrderingHint { get; }

    public bool IsPriority { get; }

    public bool IsMarquee { get; }

    public ImageOverlayShape OverlayUi { get; set; }

    public SizeF TextDimension { get; set; } = new SizeF(0, 0);

    public int Progress
    {
        get => progress;
        set
        {
            // Values are kept in 0..100, e.g. 150 is stored as 100; setting the same clamped value
            // again raises no event.
            var clampedValue = Math.Clamp(value, 0, 100);
            if (progress == clampedValue)
                return;
            progress = clampedValue;
            ProgressChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Total pixel width of the entry's image, filled in by the manager from the bar width, margins
    /// and text width.
    /// </summary>
    public int EffectiveWidth { get; internal set; }
    public event EventHandler? ProgressChanged;
}
