using calnera.browser;
using calnera.ImageAbstraction;
using calnera.objectstore.math;
using System.Drawing;

namespace projection;

internal partial class SectionalPlaneCalculator
{
    /// <summary>
    /// Samples the sectional rectangle for one tile of the target plane, channel by channel: each
    /// target pixel takes the interpolated value at its point of the plane in the source volume.
    /// </summary>
    private unsafe void ProcessTile(Rectangle tile, int targetFrame, IProgressMonitor monitor)
    {
        uint[] channels = m_info.SourceChannels;
        int sourceFrame = m_info.RangeT.Start - 1 + targetFrame;
        PixelType pixelType = m_info.SourceScope.PixelType;
        monitor.BeginTask(string.Empty, channels.Length);
        DataBuffer* buffer = DataBuffer.Create(tile.Width, tile.Height, pixelType);
        try
        {
            for (int targetChannel = 0; targetChannel < channels.Length && !monitor.IsCanceled; targetChannel++)
            {
                m_tileCache.Init(m_info.SourceScope, sourceFrame, (int)channels[targetChannel], m_scale);
                m_tileCache.Prepare(Get3DLocation(tile.Left, tile.Top), Get3DLocation(tile.Right, tile.Top),
                    Get3DLocation(tile.Left, tile.Bottom), Get3DLocation(tile.Right, tile.Bottom));
                for (int y = 0; y < tile.Height; y++)
                {
                    for (int x = 0; x < tile.Width; x++)
                    {
                        Point3D point = Get3DLocation(tile.X + x, tile.Y + y);
                        Util.SetSample(buffer, (long)y * tile.Width + x, m_tileCache.GetValue(point.X, point.Y, point.Z));
                    }
                }
                m_tileCache.Free();
                m_info.TargetStorage.SetChannelData((void*)buffer->Data, tile, targetChannel, 0, targetFrame);
                monitor.Worked(1);
            }
        }
        finally
        {
            m_tileCache.Free();
            DataBuffer.Free(buffer);
        }
    }
}
