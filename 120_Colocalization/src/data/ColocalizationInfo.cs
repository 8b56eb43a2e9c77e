/*
 * Ties the colocalization table to the selection, the source region and the statistics mode. A
 * change of region or mode, or changed pixel data, cancels jobs queued under this object and
 * schedules a new ColocJob. RaiseDataAvailable recalculates the statistics from the table, the
 * thresholds and a copy of the selection, then notifies listeners. A threshold change on the data
 * also triggers it.
 */
using System;
using calnera.browser;
using static calnera.Browser;
using calnera.ImageAbstraction;
using Colocalization.filter;
using Vision.Wpf.Controls;

namespace Colocalization.data;

internal class ColocalizationInfo : PropertyChangedModel
{
    private bool m_selectionUpdating;

    public ColocalizationInfo()
    {
        m_data = new ColocalizationData();
        m_selection = ColocSelection.CreateDefault();
        m_statisticsMode = StatisticsModes.Plane;
        m_sourceRegion = new SourceRegion(null, null);

        m_data.ThresholdChanged += this.OnThresholdChanged;
    }

    public ColocSelection Selection
    {
        get { return m_selection; }

        set
        {
            // The stored selection is always either a copy or a new empty one, so later changes to
            // the caller's object do not carry over.
            if (value == null)
                m_selection = new ColocSelection();
            else
                m_selection = value.Copy();

            // While SelectionUpdating is true, statistics and SelectionChanged are held back, and
            // switching the flag off raises them once.
            if (!m_selectionUpdating)
            {
                RaiseDataAvailable();
                SelectionChanged?.Invoke(this, EventArgs.Empty);
            }

            OnPropertyChanged(nameof(Selection));
        }
    }

    public bool SelectionUpdating
    {
        get { return m_selectionUpdating; }
        set
        {
            if (m_selectionUpdating != value)
            {
                m_selectionUpdating = value;
                OnPropertyChanged(nameof(SelectionUpdating));

                if (!m_selectionUpdating)
                {
                    RaiseDataAvailable();
                    SelectionChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
    }

    public SourceRegion SourceRegion
    {
        get { return m_sourceRegion; }
        set
        {
            if (m_sourceRegion != value)
            {
                m_sourceRegion = value;
                OnPropertyChanged(nameof(SourceRegion));
                OnSourceRegionChanged();
                AsyncUpdate();
            }
        }
    }

    public StatisticsModes StatisticsMode => m_statisticsMode;

    public void SetStatisticsMode(StatisticsModes value, int currentPlane, int currentFrame)
    {
        if (m_statisticsMode == value)
            return;

        m_statisticsMode = value;
        OnPropertyChanged(nameof(StatisticsMode));

        // Setting SourceRegion already schedules a job when the region differs. The call after the
        // switch cancels that job and schedules another, so a job also runs when the region comes
        // out the same.
        switch (value)
        {
            case StatisticsModes.Plane:
                this.SourceRegion = m_sourceRegion.WithPlaneFrame(currentPlane, currentFrame);
                break;

            case StatisticsModes.Frame:
                this.SourceRegion = m_sourceRegion.WithFrameRange(currentFrame);
                break;

            case StatisticsModes.Scope:
                this.SourceRegion = m_sourceRegion.WithScopeRange();
                break;
        }

        AsyncUpdate();
    }

    public ColocalizationData Data => m_data;

    public ColocStatistics AllVoxels => m_allVoxels;

    public ColocStatistics ColocalizedVoxels => m_colocalizedVoxels;

    public event EventHandler? DataAvailable;

    public event EventHandler? SelectionChanged;

    public virtual void RaiseDataAvailable()
    {
        CalculateStatistics();
        DataAvailable?.Invoke(this, EventArgs.Empty);
    }

    public void HandlePixelDataChanged()
    {
        AsyncUpdate();
    }

    public void Close()
    {
        // Resets the field directly instead of through the setter, so no property change or new
        // job follows the cancellation.
        JobManager.cancelFamily(this);
        m_sourceRegion = new SourceRegion(null, null);
    }

    protected virtual void OnSourceRegionChanged()
    {
    }

    private void AsyncUpdate()
    {
        // Jobs are grouped under this object as their family, so each update first cancels earlier
        // ones for the same object.
        JobManager.cancelFamily(this);

        var job = new filter.ColocJob(this);
        JobManager.schedule(job);
    }

    private void CalculateStatistics()
    {
        // The statistics work on a snapshot of the selection, and the results overwrite both
        // statistics fields through ref.
        var selection = m_selection.Copy();
        ColocStatistics.Calculate(Data.ColocBuffer, m_data.ThresholdCh1, m_data.ThresholdCh2, selection, ref m_allVoxels, ref m_colocalizedVoxels);
    }

    private void OnThresholdChanged(object? sender, EventArgs e)
    {
        RaiseDataAvailable();
    }

    private readonly ColocalizationData m_data;
    private ColocSelection m_selection;
    private StatisticsModes m_statisticsMode;
    private SourceRegion m_sourceRegion;
    private ColocStatistics m_allVoxels;
    private ColocStatistics m_colocalizedVoxels;
}
