/*
 * Builds the two-channel count table for a source region plane by plane. Init picks the region's X
 * and Y channels once, Reset starts a new table, and each ProcessPlane call adds one plane's
 * counts to it.
 */
using Colocalization.data;

namespace Colocalization.filter;

internal class StatisticsFilter : TiledColocFilter
{
    public void Init (SourceRegion sourceRegion)
    {
        m_ch1Info = new ChannelData(sourceRegion, sourceRegion.ChannelX, 0, 0);
        m_ch2Info = new ChannelData(sourceRegion, sourceRegion.ChannelY, 0, 0);
    }

    public void Reset()
    {
        m_data = new long[256, 256];
    }

    public void ProcessPlane(int z, int t, calnera.ImageAbstraction.IProgressMonitor progressMonitor)
    {
        m_ch1Info.Z = z;
        m_ch1Info.T = t;
        m_ch2Info.Z = z;
        m_ch2Info.T = t;

        runTiled(m_ch1Info.GetPlaneRectangle(), progressMonitor);
    }

    public long[,] Data { get { return m_data; } }
}
