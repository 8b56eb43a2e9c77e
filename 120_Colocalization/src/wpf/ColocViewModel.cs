/*
 * Exposes colocalization results and channel display state to a WPF view by extending
 * ColocalizationInfo. A change of the source region rebuilds the channel list, the X and Y colour
 * bars and IsEnabled. SetChannelX and SetChannelY change a single channel without that rebuild.
 * When data becomes available, the statistics table and heatmap are refreshed through
 * BrowserUI.RunUI, and IsEnabled decides whether the table is filled or emptied. Each property
 * setter raises a change notification.
 */
using System.Windows.Input;
using System.Windows.Media;
using calnera;
using calnera.ImageAbstraction;
using calnera.browser;
using calnera.shareui.controls;
using Colocalization.data;
using Colocalization.palette;

namespace Colocalization.wpf;

internal class ColocViewModel : ColocalizationInfo
{
    /// <summary>
    /// Built once per view model with 256 steps and never replaced, so it needs no change
    /// notification.
    /// </summary>
    public Brush HeatmapScale { get; } = ColocalizationData.CreateHeatmapScaleBrush(256);

    private Brush? m_gradientX;
    private Brush? m_gradientY;
    private ChannelSource m_channels;
    /// <summary>
    /// A counter rather than a flag, so nested suppression stays balanced. It is nonzero while a
    /// single channel is being changed, which makes OnSourceRegionChanged skip its full rebuild.
    /// </summary>
    private int m_suspendSourceRegionChanged;
    private bool m_isEnabled;
    private ScattergramEditModes m_editMode = ScattergramEditModes.Rectangle;
    private bool m_showOverlay = true;
    private bool m_showStatistics = true;

    public ColocViewModel()
    {
        // Built before any region change so Channels is never null. OnSourceRegionChanged replaces
        // it with a fresh instance.
        m_channels = new ChannelSource(this);
    }

    public bool IsEnabled
    {
        get => m_isEnabled;

        private set
        {
            if (m_isEnabled != value)
            {
                m_isEnabled = value;
                OnPropertyChanged();
            }
        }
    }

    public ImageSource? Heatmap { get; private set; }

    public long HeatmapMax { get; private set; }

    public bool ShowOverlay
    {
        get => m_showOverlay;

        set
        {
            if (m_showOverlay != value)
            {
                m_showOverlay = value;
                OnPropertyChanged();
            }
        }
    }

    public bool ShowStatistics
    {
        get => m_showStatistics;

        set
        {
            if (m_showStatistics != value)
            {
                m_showStatistics = value;
                OnPropertyChanged();
            }
        }
    }

    public ScattergramEditModes EditMode
    {
        get => m_editMode;

        set
        {
            if (m_editMode != value)
            {
                m_editMode = value;
                OnPropertyChanged();
            }
        }
    }

    public ChannelSource Channels
    {
        get => m_channels;

        private set
        {
            if (m_channels != value)
            {
                m_channels = value;
                OnPropertyChanged();
            }
        }
    }

    /// <summary>
    /// Replaces SourceRegion with a copy holding the new X channel and recolours only the X bar.
    /// The counter is raised around the assignment so the region change does not also rebuild
    /// Channels or reset IsEnabled. Setting the same channel again does nothing.
    /// </summary>
    internal void SetChannelX(int value)
    {
        if (SourceRegion.ChannelX != value)
        {
            ++m_suspendSourceRegionChanged;
            SourceRegion = SourceRegion with { ChannelX = value };
            GradientX = GetBrush(SourceRegion.ChannelX, false);
            --m_suspendSourceRegionChanged;
            OnPropertyChanged(nameof(ChannelX));
        }
    }

    internal void SetChannelY(int value)
    {
        if (SourceRegion.ChannelY != value)
        {
            ++m_suspendSourceRegionChanged;
            SourceRegion = SourceRegion with { ChannelY = value };
            GradientY = GetBrush(SourceRegion.ChannelY, true);
            --m_suspendSourceRegionChanged;
            OnPropertyChanged(nameof(ChannelY));
        }
    }

    /// <summary>
    /// Read from the channel source, not from SourceRegion.
    /// </summary>
    public int ChannelX => m_channels.ChannelX;

    public int ChannelY => m_channels.ChannelY;

    /// <summary>
    /// Raises a notification on every assignment, even when the same brush is set again.
    /// </summary>
    public Brush? GradientX
    {
        get => m_gradientX;
        private set
        {
            m_gradientX = value;
            OnPropertyChanged();
        }
    }

    public Brush? GradientY
    {
        get => m_gradientY;
        private set
        {
            m_gradientY = value;
            OnPropertyChanged();
        }
    }

    public List<ColocStatisticsItem>? Items { get; set; }

    public override void RaiseDataAvailable()
    {
        base.RaiseDataAvailable();
        // The statistics refresh runs after the base class has handled the event, and it is handed
        // to BrowserUI.RunUI instead of being called inline.
        BrowserUI.RunUI(UpdateColocStatistics);
    }

    internal void UpdateColorbars()
    {
        GradientX = GetBrush(SourceRegion.ChannelX, false);
        GradientY = GetBrush(SourceRegion.ChannelY, true);
    }

    protected override void OnSourceRegionChanged()
    {
        if (m_suspendSourceRegionChanged == 0)
        {
            Channels = new ChannelSource(this);
            GradientX = GetBrush(SourceRegion.ChannelX, false);
            GradientY = GetBrush(SourceRegion.ChannelY, true);
            // True only with a scope and at least one channel; otherwise UpdateColocStatistics
            // shows an empty table.
            IsEnabled = SourceRegion.Scope is not null && SourceRegion.Channels.Length > 0;
        }
    }

    private Brush? GetBrush(int channel, bool vertical)
    {
        var scope = SourceRegion.Scope;

        // No scope or a negative channel index gives a null brush, leaving that colour bar empty.
        if (scope is null || channel < 0)
            return null;

        var settings = scope.GetChannelSettings(channel);
        var gradient = settings.Gradient;
        // The Y bar is requested vertical and the X bar horizontal.
        return gradient.CreateBrush(vertical, 32);
    }

    private void UpdateColocStatistics()
    {
        ColocStatistics voxels = AllVoxels;
        ColocStatistics colocVoxels = ColocalizedVoxels;

        if (m_isEnabled)
        {
            // Each row pairs the value over all voxels with the value over colocalized voxels. The
            // Percent row fixes the all-voxels column at 1, that is 100 %. Its second column
            // divides doubles, so 250 colocalized of 1000 voxels gives 0.25, shown as a percentage
            // by the p format. A total of zero gives NaN or infinity instead of an exception.
            Items =
            [
                new ColocStatisticsItem("Channel X", voxels.countX, colocVoxels.countX),
                new ColocStatisticsItem("Channel Y", voxels.countY, colocVoxels.countY),
                new ColocStatisticsItem("Mixed", voxels.countXY, colocVoxels.countXY),
                new ColocStatisticsItem("Total", voxels.count, colocVoxels.count),

                new ColocStatisticsItem("Percent", 1, (double) colocVoxels.count / (double) voxels.count, "p"),
                new ColocStatisticsItem("Pearson", voxels.pearson, colocVoxels.pearson, "f4"),
                new ColocStatisticsItem("Overlap", voxels.overlap, colocVoxels.overlap, "f4"),
                new ColocStatisticsItem("Overlap k1", voxels.overlap_k1, colocVoxels.overlap_k1, "f4"),
                new ColocStatisticsItem("Overlap k2", voxels.overlap_k2, colocVoxels.overlap_k2, "f4"),
                new ColocStatisticsItem("Colocalization m1", voxels.m1, colocVoxels.m1, "f4"),
                new ColocStatisticsItem("Colocalization m2", voxels.m2, colocVoxels.m2, "f4"),
            ];
        }
        else
        {
            Items = [];
        }

        OnPropertyChanged(nameof(Items));
        // A new heatmap image is created on each refresh, so its notification is always raised.
        // The maximum count is notified only when it differs.
        Heatmap = Data.CreateHeatmapWpf(true, out _, out long maxCount);
        OnPropertyChanged(nameof(Heatmap));

        if (HeatmapMax != maxCount)
        {
            HeatmapMax = maxCount;
            OnPropertyChanged(nameof(HeatmapMax));
        }
    }

    #region Commands
    
    public ICommand? OverlayColorCommand { get; set; }
    
    public ICommand? CreateColocChannelCommand { get; set; }
    
    public ICommand? SetEditModeCommand { get; set; }
    
    public ICommand? EditValuesCommand { get; set; }
    
    public ICommand? SaveHistogramCommand { get; set; }
    
    public ICommand? ExportStatisticsCommand { get; set; }
    
    public ICommand? SetThresholdCommand { get; set; }
    
    public ICommand? SetInputRegionCommand { get; set; }
    #endregion // Commands
}
