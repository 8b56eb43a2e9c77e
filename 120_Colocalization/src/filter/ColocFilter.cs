/*
 * Rebuilds the colocalization buffer of a ColocalizationInfo by visiting every plane of its source
 * region, t outer and z inner, and announcing state changes through RaiseDataAvailable. Run clears
 * the buffer and marks the data Calculating, and RunCore walks the planes under a progress
 * monitor. RunSinglePlane hands each plane's overlapping area to the inherited processTile or
 * runTiled. The data is marked Valid only when the run was not canceled; a canceled run leaves the
 * state at Calculating.
 */
using System;
using System.Drawing;
using System.Linq;

using calnera.ImageAbstraction;

using Colocalization.data;

namespace Colocalization.filter
{
    internal class ColocFilter : TiledColocFilter
    {
        private ColocalizationInfo m_info;

        public ColocFilter(ColocalizationInfo info)
        {
            m_info = info;
            m_data = info.Data.ColocBuffer;
        }

        public void Run(IProgressMonitor progressMonitor)
        {
            // Clearing first discards the results of any earlier run, including when the scope is
            // missing and nothing new is computed.
            Array.Clear(m_data, 0, m_data.Length);
            if (m_info.SourceRegion.Scope == null)
            {
                m_info.Data.State = ColocDataState.Invalid;
                m_info.RaiseDataAvailable();
                return;
            }

            m_info.Data.State = ColocDataState.Calculating;
            m_info.RaiseDataAvailable();

            RunCore(progressMonitor);

            if (!progressMonitor.IsCanceled)
            {
                progressMonitor.Done();
                m_info.Data.State = ColocDataState.Valid;
                m_info.RaiseDataAvailable();
            }
        }

        private void RunCore(IProgressMonitor progressMonitor)
        {
            var sourceRegion = m_info.SourceRegion;
            int totalPlaneCount = sourceRegion.SizeZ * sourceRegion.SizeT;
            progressMonitor.BeginTask("Coloc Histogram", totalPlaneCount);

            for (int t = sourceRegion.T1; t <= sourceRegion.T2; ++t)
            {
                for (int z = sourceRegion.Z1; z <= sourceRegion.Z2; ++z)
                {
                    if (progressMonitor.IsCanceled)
                        return;

                    SubProgressMonitor subMon = new SubProgressMonitor(progressMonitor, 1);
                    RunSinglePlane(subMon, z, t);
                    subMon.Done();
                }
            }
        }

        private void RunSinglePlane(IProgressMonitor progressMonitor, int z, int t)
        {
            var sourceRegion = m_info.SourceRegion;
            m_ch1Info = new ChannelData(sourceRegion, sourceRegion.ChannelX, z, t);
            m_ch2Info = new ChannelData(sourceRegion, sourceRegion.ChannelY, z, t);

            if (!m_ch1Info.ValidateScopeAttributes())
                return;
            if (!m_ch2Info.ValidateScopeAttributes())
                return;

            Rectangle scopeBounds1 = m_ch1Info.GetPlaneRectangle();
            Rectangle scopeBounds2 = m_ch2Info.GetPlaneRectangle();

            // Only the area that both channel planes cover is processed; a zero-size intersection
            // skips the plane.
            Rectangle region = Rectangle.Intersect(scopeBounds1, scopeBounds2);

            if (region.Height == 0 || region.Width == 0)
                return;

            // The product is taken in long because large planes overflow int: 50000 by 50000 is
            // 2.5 billion pixels.
            long pixelCount = (long)region.Height * (long)region.Width;
            if (pixelCount < MaxUntiledPixelCount)
            {
                processTile(region, progressMonitor);
            }
            else
            {
                runTiled(region, progressMonitor);
            }
        }
    }
}
