using System.Drawing;
using System.IO;
using System.Linq;
using Svg;

namespace BrowserControls;

/// <summary>
/// An icon kept in several resolutions: an SVG drawing and/or bitmaps of several sizes. It is used
/// where an <see cref="Image"/> is expected and then gives its plain image (the first bitmap, else
/// the drawing rendered at its own size).
/// </summary>
public class MultiresolutionImage
{
    private readonly byte[]? m_svg;
    private readonly Image[] m_images;
    private Image? m_image;

    /// <summary>An icon from SVG bytes, with bitmaps of other sizes.</summary>
    public MultiresolutionImage(byte[] svg, params Image[] images)
    {
        m_svg = svg;
        m_images = images ?? new Image[0];
    }

    /// <summary>An icon from a bitmap, with bitmaps of other sizes.</summary>
    public MultiresolutionImage(Image image, params Image[] images)
    {
        m_images = new[] { image }.Concat(images ?? new Image[0]).ToArray();
    }

    /// <summary>The plain image: the first bitmap, else the drawing at its own size.</summary>
    public Image? Image => m_image ??= m_images.FirstOrDefault() ?? RenderSvg(Size.Empty);

    /// <summary>The image for the given size: the drawing rendered at that size, else the smallest
    /// bitmap at least as large, else the largest.</summary>
    public Image? GetImage(Size size)
    {
        Image? rendered = RenderSvg(size);
        if (rendered != null)
            return rendered;
        Image[] bySize = m_images.OrderBy(i => i.Width).ToArray();
        return bySize.FirstOrDefault(i => i.Width >= size.Width && i.Height >= size.Height) ?? bySize.LastOrDefault();
    }

    private Image? RenderSvg(Size size)
    {
        if (m_svg == null)
            return null;
        using (MemoryStream stream = new MemoryStream(m_svg))
        {
            SvgDocument svg = SvgDocument.Open<SvgDocument>(stream);
            return size.IsEmpty ? SvgSupport.GetBitmapFromSVG(svg) : SvgSupport.GetBitmapFromSVG(svg, size);
        }
    }

    public static implicit operator Image?(MultiresolutionImage? image)
    {
        return image?.Image;
    }

    public static explicit operator MultiresolutionImage?(Image? image)
    {
        return image == null ? null : new MultiresolutionImage(image);
    }
}
