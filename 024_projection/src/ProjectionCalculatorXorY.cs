using System;
using System.Drawing;
using calnera.browser;
using calnera.ImageAbstraction;

namespace projection
{
    /// <summary>
    /// Base class for calculators that project along the X or Y axis.
    /// </summary>
    internal abstract class ProjectionCalculatorXorY : ProjectionCalculator
    {
        /// <summary>
        /// Writes the result for one source buffer into row targetRow of the target buffer.
        /// </summary>
        protected abstract unsafe void ProcessSourceBuffer(DataBuffer* source, DataBuffer* target, int targetRow);

        /// <summary>
        /// Projects the tile plane by plane: each source plane z gives row z of the target plane
        /// (an X by Z plane over Y, or a Y by Z plane over X), combined with what earlier tiles
        /// wrote there. Over time, only the source row (or column) of the target plane is read,
        /// and the rows of every time point of the range are combined.
        /// </summary>
        protected override unsafe void ProcessTile(double scale, int targetChannel, int targetPlane, int targetFrame, Rectangle zoomedScopeBounds, Rectangle zoomedTileRegion, IProgressMonitor monitor)
        {
            ProjectionAxis axis = m_info.ProjectionAxis;
            bool overY = axis == ProjectionAxis.XZoverY || axis == ProjectionAxis.XZoverT;
            bool overTime = axis == ProjectionAxis.XZoverT || axis == ProjectionAxis.YZoverT;

            Rectangle sourceRegion = zoomedTileRegion;
            int firstFrame = m_info.RangeT.Start - 1 + targetFrame;
            int lastFrame = firstFrame;
            int plane = 0;
            int frame = targetFrame;
            if (overTime)
            {
                // The target plane is one source row (over Y) or column (over X) of the kept range.
                Rectangle line = overY
                    ? new Rectangle(zoomedTileRegion.X, (int)((m_info.RangeY.Start + targetPlane) * scale), zoomedTileRegion.Width, 1)
                    : new Rectangle((int)((m_info.RangeX.Start + targetPlane) * scale), zoomedTileRegion.Y, 1, zoomedTileRegion.Height);
                sourceRegion = Rectangle.Intersect(zoomedTileRegion, line);
                if (sourceRegion.Width == 0 || sourceRegion.Height == 0)
                    return;
                firstFrame = m_info.RangeT.Start - 1;
                lastFrame = m_info.RangeT.End - 1;
                plane = targetPlane;
                frame = 0;
            }

            Rectangle targetBounds = getTargetBounds();
            RectUtil.Zoom(ref targetBounds, scale);
            int rowWidth = overY ? sourceRegion.Width : sourceRegion.Height;
            int rowStart = overY ? sourceRegion.X : sourceRegion.Y;
            int channel = (int)m_info.SourceChannels[targetChannel];
            IImage5D target = m_info.TargetStorage.Scope;
            Range rangeZ = m_info.RangeZ;

            DataBuffer* source = DataBuffer.Create(sourceRegion.Width, sourceRegion.Height, m_info.SourceScope.PixelType);
            DataBuffer* row = DataBuffer.Create(rowWidth, 1, target.PixelType);
            try
            {
                monitor.BeginTask("", (double)rangeZ.Size);
                for (int z = rangeZ.Start; z <= rangeZ.End && !monitor.IsCanceled; z++)
                {
                    // Planes that the zoom puts on one target row are combined there.
                    int targetY = Math.Min(targetBounds.Bottom - 1, targetBounds.Y + (int)((z - rangeZ.Start) * scale));
                    Rectangle rowRegion = new Rectangle(rowStart, targetY, rowWidth, 1);
                    if (!Util.ReadChannelData(row, target, target.Bounds.Bounds2D, rowRegion, frame, plane, targetChannel))
                        continue;
                    for (int sourceFrame = firstFrame; sourceFrame <= lastFrame; sourceFrame++)
                    {
                        if (Util.ReadChannelData(source, m_info.SourceScope, zoomedScopeBounds, sourceRegion, sourceFrame, z - 1, channel))
                            ProcessSourceBuffer(source, row, 0);
                    }
                    m_info.TargetStorage.SetChannelData((void*)row->Data, rowRegion, targetChannel, plane, frame);
                    monitor.Worked(1);
                }
            }
            finally
            {
                DataBuffer.Free(source);
                DataBuffer.Free(row);
            }
        }
    }
}
