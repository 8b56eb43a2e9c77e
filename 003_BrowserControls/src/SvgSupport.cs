using System.IO;
using System.Drawing;
using System.Reflection;
using Svg;

namespace BrowserControls;

/// <summary>
/// SvgSupported
/// </summary>
internal class SvgSupport


{

    /// <summary>
    /// Convert SVG to Bitmap
    /// </summary>
    /// <param name="svg"></param>
    /// <returns></returns>
    public static Bitmap? GetBitmapFromSVG(SvgDocument? svg)
    {
        if (svg == null)
        {
            return null;
        }
        //Create image from SVGDocument
        return svg.Draw();
    }

    /// <summary>
    /// Convert SVG to Bitmap respecting the given size
    /// </summary>
    /// <param name="svg"></param>
    /// <param name="size"></param>
    /// <param name="preserverAspectRatio"></param>
    /// <returns></returns>
    public static Bitmap? GetBitmapFromSVG(SvgDocument? svg, Size size, bool preserverAspectRatio = true)
    {
        if (svg == null)
        {
            return null;
        }
        // A zero document height would make the width ratio below undefined, and a zero target
        // size gives nothing to draw.
        if (svg.Height == 0 || size.Height == 0 || size.Width == 0)
        {
            return null;
        }
        //Image sizing
        if (preserverAspectRatio && svg.Height != size.Height)
        {
            svg.Width = (int)((double)(float)svg.Width / (float)svg.Height * size.Height);
        }
        else if (!preserverAspectRatio)
        {
            svg.Width = size.Width;
        }
        svg.Height = size.Height;
        //Create image from SVGDocument
        return svg.Draw();
    }

    /// <summary>
    /// Load SVG from ressources
    /// </summary>
    /// <param name="resourceName"></param>
    /// <returns></returns>
    public static SvgDocument LoadSvgDocumentRessource(string resourceName)
    {
        //Get SVG from Ressources
        using (Stream svgStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
        {
            // The name must be the full manifest resource name in this assembly; an unknown name
            // yields a null stream.
            return SvgDocument.Open<SvgDocument>(svgStream);
        }
    }

    /// <summary>
    /// Load SVG from file
    /// </summary>
    /// <param name="filePath"></param>
    /// <returns></returns>
    public static SvgDocument LoadSvgDocumentFile(string filePath)
    {
        //Get SVG from File
        return SvgDocument.Open(filePath);
    }


    /// <summary>
    /// CreateSvgDocument from Byte array
    /// </summary>
    /// <param name="byteArray"></param>
    /// <returns></returns>
    public static SvgDocument CreateSvgDocument(byte[] byteArray)
    {
        //Get SVG from byte array
        using Stream svgStream = new MemoryStream(byteArray);
        // The stream stays open until parsing finishes and is disposed when the method returns.
        return SvgDocument.Open<SvgDocument>(svgStream);
    }
}
