/*
 * A plain holder for an image, its region bounds, and the channel, plane, frame and intensity
 * range that ChannelData fills in and checks against the image.
 */
using calnera.ImageAbstraction;
using System.Drawing;

namespace Colocalization.data;

internal class ChannelInfo
{
    public int Channel;
    public int Z;
    public int T;
    public double MinValue;
    public double MaxValue;

    public ChannelInfo(IImage5D image, Rectangle bounds)
    {
        m_image = image;
        m_bounds = bounds;
    }

    public IImage5D? Scope => m_image;
    public Rectangle Bounds => m_bounds;

    private IImage5D? m_image;
    private Rectangle m_bounds;
}
