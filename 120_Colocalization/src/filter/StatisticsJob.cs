/*
 * Computes colocalization statistics for a source region and exports them. It writes one page for
 * all voxels and, when the selection is not empty, a second page for the colocalized ones. The
 * statistics mode decides how often the count table is reset: per plane, per time point, or once
 * for the whole region. Each reset span yields one result row. run reads the region, selection,
 * thresholds, mode and export target from the properties.
 */
using calnera.browser;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using Colocalization.data;
using ExcelExport;

namespace Colocalization.filter;

internal class StatisticsJob : DocumentJob
{
    public StatisticsJob(Document document)
        : base(document)
    {
        Name = "Correlation Statistics";
    }

    public SourceRegion SourceRegion { get => m_sourceRegion; set => m_sourceRegion = value; }
    public ColocSelection Selection { get => m_selection; set => m_selection = value; }
    public int ThresholdCh1 { get; set; }
    public int ThresholdCh2 { get; set; }
    public StatisticsModes StatisticsMode { get; set; }
    public string? ExportFile { get; set; }
    public ExportFormatTypes ExportFormat { get; set; }

    public override JobResult run(IProgressMonitor progressMonitor)
    {
        // Reserves one unit per plane plus one for the export, so 5 planes by 3 time points gives
        // 16.
        progressMonitor.BeginTask("", m_sourceRegion.SizeZ * m_sourceRegion.SizeT + 1);

        var filter = new StatisticsFilter();
        filter.Init(m_sourceRegion);
        // Each Calculate call rewrites both statistics through ref, and they are copied into a new
        // row right after.
        var allVoxels = default(ColocStatistics);
        var colocVoxels = default(ColocStatistics);

        var pageAll = new StatisticsResultDataPage("All Voxels");
        // The second page exists only when the selection is not empty. Every later use repeats
        // that check, which is what lets the null-forgiving accesses hold.
        var pageSelected = m_selection.IsEmpty ? null : new StatisticsResultDataPage("Colocalized");

        switch (StatisticsMode)
        {
            case StatisticsModes.Plane:
                pageAll.Items.Capacity = m_sourceRegion.SizeZ * m_sourceRegion.SizeT;
                if (!m_selection.IsEmpty)
                    pageSelected!.Items.Capacity = m_sourceRegion.SizeZ * m_sourceRegion.SizeT;

                for (int t = m_sourceRegion.T1; t <= m_sourceRegion.T2; ++t)
                {
                    for (int z = m_sourceRegion.Z1; z <= m_sourceRegion.Z2; ++z)
                    {
                        progressMonitor.Task = string.Format("Processing Plane {0}, Time Point {1}", z + 1, t + 1);
                        // Cancellation is checked before each plane and returns CANCELED without
                        // exporting.
                        if (progressMonitor.IsCanceled) return JobResult.CANCELED;

                        // Resetting before every plane gives each pair of z and t its own table
                        // and its own row.
                        filter.Reset();
                        filter.ProcessPlane(z, t, new SubProgressMonitor(progressMonitor, 1.0));
                        ColocStatistics.Calculate(filter.Data, ThresholdCh1, ThresholdCh2, m_selection, ref allVoxels, ref colocVoxels);
                        pageAll.Items.Add(new StatisticsResult(z, t, allVoxels));
                        if (!m_selection.IsEmpty)
                            pageSelected!.Items.Add(new StatisticsResult(z, t, colocVoxels));
                    }
                }
                break;

            case StatisticsModes.Frame:
                pageAll.Items.Capacity = m_sourceRegion.SizeT;
                if (!m_selection.IsEmpty)
                    pageSelected!.Items.Capacity = m_sourceRegion.SizeT;

                for (int t = m_sourceRegion.T1; t <= m_sourceRegion.T2; ++t)
                {
                    // Resetting once per time point sums all of its planes, and the row's Z of -1
                    // is exported as plane 0.
                    filter.Reset();
                    for (int z = m_sourceRegion.Z1; z <= m_sourceRegion.Z2; ++z)
                    {
                        if (progressMonitor.IsCanceled) return JobResult.CANCELED;

                        progressMonitor.Task = string.Format("Processing Plane {0}, Time Point {1}", z + 1, t + 1);
                        filter.ProcessPlane(z, t, new SubProgressMonitor(progressMonitor, 1.0));
                    }
                    ColocStatistics.Calculate(filter.Data, ThresholdCh1, ThresholdCh2, m_selection, ref allVoxels, ref colocVoxels);
                    pageAll.Items.Add(new StatisticsResult(-1, t, allVoxels));
                    if (!m_selection.IsEmpty)
                        pageSelected!.Items.Add(new StatisticsResult(-1, t, colocVoxels));
                }
                break;

            case StatisticsModes.Scope:

                // A single reset sums every plane of every time point into one row, with Z and T
                // both -1.
                filter.Reset();
                for (int t = m_sourceRegion.T1; t <= m_sourceRegion.T2; ++t)
                {
                    for (int z = m_sourceRegion.Z1; z <= m_sourceRegion.Z2; ++z)
                    {
                        if (progressMonitor.IsCanceled) return JobResult.CANCELED;

                        progressMonitor.Task = string.Format("Processing Plane {0}, Time Point {1}", z + 1, t + 1);
                        filter.ProcessPlane(z, t, new SubProgressMonitor(progressMonitor, 1.0));
                    }
                }
                ColocStatistics.Calculate(filter.Data, ThresholdCh1, ThresholdCh2, m_selection, ref allVoxels, ref colocVoxels);
                pageAll.Items.Add(new StatisticsResult(-1, -1, allVoxels));
                if (!m_selection.IsEmpty)
                    pageSelected!.Items.Add(new StatisticsResult(-1, -1, colocVoxels));

                break;
        }

        var source = new DataSource();
        source.Items.Add(pageAll);
        if (!m_selection.IsEmpty)
            source.Items.Add(pageSelected!);

        var settings = new ExportSettings
        {
            DataSource = source,
            Filename = ExportFile,
            Format = ExportFormat,
        };
        var exportJob = new ExportJob(settings);
        // The job returns whatever the export returns, and the export gets the last progress unit.
        return exportJob.run(new SubProgressMonitor(progressMonitor, 1.0));
    }

    private SourceRegion m_sourceRegion;
    private ColocSelection m_selection;
}
