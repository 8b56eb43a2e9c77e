/*
 * Holds a list of Haml shapes that share one SVG-style stroke and fill, and moves them to and from
 * XML storage. On load, the style attribute is parsed into HamlStyle; each child element name is
 * then mapped to a shape class, which is created by reflection and fills itself. On save, the
 * children are rewritten from each shape's Name and the style text is written back. Rendering
 * creates the painter objects once from the style, packs them into a HamlDrawContext and hands
 * that same context to every shape in list order.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Native;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Graphics;

/// <summary>
/// Carries the painter-created pen, brushes and font, plus the style values, to each shape's
/// Render. The painter objects are typed as object and are passed on to RegionVisualWBM without
/// being inspected here. Brush, BrushText and Font can be null when the collection did not create
/// them.
/// </summary>
public class HamlDrawContext
{
    public HamlDrawContext(object pen, object brush, object brushText, object font, Color drawColor, Color fillColor, int drawWidth)
    {
        Pen         = pen;
        Brush       = brush;
        BrushText   = brushText;
        Font        = font;
        DrawColor   = drawColor;
        FillColor   = fillColor;
        DrawWidth   = drawWidth;
    }

    public global::System.Windows.Media.Color DrawColor { get; set; }

    public global::System.Windows.Media.Color FillColor { get; set; }

    public object Pen { get; set; }

    public object Brush { get; set; }

    public object BrushText { get; set; }

    public object Font { get; set; }

    public int DrawWidth { get; set; }

} // HamlDrawContext

/// <summary>
/// Parses and produces the semicolon-separated stroke and fill text stored in the collection's
/// style attribute; only stroke-width, stroke and fill are understood.
/// </summary>
public class HamlStyle
{
    #region Fields

    private Color fillColor;

    private bool mustFill;

    private string name = "style";

    #endregion // Fields

    /// <summary>
    /// Prefixes that SetFromSvgText recognises. Each ends in a colon, so "stroke-width:3" does not
    /// also match "stroke:".
    /// </summary>
    private static List<string> tags = new List<string>
    {
        "stroke-width:",
        "stroke:",
        "fill:",
    };

    public string Name => name;

    public int StrokeWidth { get; set; }

    public Color StrokeColor { get; set; }

    public Color FillColor
    {
        get => fillColor;
        set { fillColor     = value; }
    }

    public bool MustFill
    {
        get => mustFill;
        set { mustFill      = value; }
    }

    public Color Color { get; set; }

    public string Text { get; set; }

    /// <summary>
    /// Writes stroke-width and stroke only when they differ from the defaults that SetFromSvgText
    /// restores (1 and black), and always writes fill. Example: width 2, black stroke and no fill
    /// give "stroke-width:2;fill:none;".
    /// </summary>
    internal string MakeSvgText()
    {
        var sb      = new StringBuilder();

        if (StrokeWidth != 1)
        {
            sb.AppendFormat("stroke-width:{0};", StrokeWidth);
        }

        if (StrokeColor != Colors.Black)
        {
            string boundaryColor    = StrokeColor.ToString();
            // Color.ToString gives "#AARRGGBB". Dropping the first three characters removes the
            // hash and the alpha, and the re-added hash yields "#RRGGBB": red "#FFFF0000" becomes
            // "#FF0000". The alpha channel is not written.
            boundaryColor           = string.Concat(MemoryExtensions.AsSpan("#"), boundaryColor.AsSpan(3));
            sb.AppendFormat("stroke:{0};", boundaryColor);
        }

        if (MustFill)
        {
            string areaColor      = FillColor.ToString();
            areaColor             = string.Concat(MemoryExtensions.AsSpan("#"), areaColor.AsSpan(3));
            sb.AppendFormat("fill:{0};", areaColor);
        }
        else
        {
            sb.AppendFormat("fill:none;");
        }

        string result = sb.ToString();
        return result;
    }

    /// <summary>
    /// Resets every property first, so keys absent from the text fall back to width 1, black stroke
    /// and no fill; empty text leaves just those defaults. Unknown keys are ignored. A bad width or
    /// color makes int.Parse or ColorConverter throw, and the exception reaches the caller.
    /// </summary>
    internal void SetFromSvgText(string text)
    {
        StrokeWidth     = 1;
        StrokeColor     = Colors.Black;
        FillColor       = Colors.Black;
        MustFill        = false;

        string[] styles = text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

        try
        {
            foreach (string item in styles)
            {
                foreach (string tag in tags)
                {
                    if (item.StartsWith(tag))
                    {
                        // Example: the item "stroke-width:3" with the tag "stroke-width:" leaves
                        // the remainder "3".
                        string itemAfterTag     = item.Substring(tag.Length, item.Length - tag.Length);

                        switch (tag)
                        {
                            case "stroke-width:":
                                StrokeWidth     = int.Parse(itemAfterTag);
                                break;
                            case "stroke:":
                                var color       = (Color)ColorConverter.ConvertFromString(itemAfterTag)!;
                                StrokeColor     = color;
                                break;
                            case "fill:":
                                // "none" turns filling off; any other value must parse as a color
                                // and turns filling on. MakeSvgText and Render only use FillColor
                                // when MustFill is true.
                                if (itemAfterTag == "none")
                                {
                                    MustFill    = false;
                                }
                                else
                                {
                                    var fillColor1 = (Color)ColorConverter.ConvertFromString(itemAfterTag)!;
                                    FillColor      = fillColor1;
                                    MustFill       = true;
                                }
                                break;
                        }
                    }
                }
            }
        }
        catch (Exception)
        {
            throw;
        }
    }
}

/// <summary>
///     The HamlCollection holds all instances of Haml drawing objects as ellipses, lines, ...
/// </summary>
public class HamlCollection : List<HamlBase>, IXPersistable
{
    /// <summary>
    /// The style field initializer runs before this body, so these setters write into a HamlStyle
    /// that already exists; MustFill stays false.
    /// </summary>
    public HamlCollection()
    {
        DrawWidth               = 1;
        DrawColor               = Colors.Black;
        FillColor               = Colors.Black;
    }

    /// <summary>
    /// The one style shared by all shapes in the collection; DrawWidth, DrawColor, FillColor and
    /// MustFill read and write it directly.
    /// </summary>
    private HamlStyle           style       = new HamlStyle();
        
    public int DrawWidth
    {
        get => style.StrokeWidth;
        set { style.StrokeWidth = value; }
    }

    public Color DrawColor
    {
        get => style.StrokeColor;
        set { style.StrokeColor = value; }
    }

    public Color FillColor
    {
        get => style.FillColor;
        set { style.FillColor   = value; }
    }

    public bool MustFill
    {
        get => style.MustFill;
        set { style.MustFill    = value; }
    }

    #region IXPersistable Members

    /// <summary>
    /// Replaces the current contents: existing shapes are cleared first. The style is re-read from
    /// the "style" attribute, and a missing attribute gives empty text and therefore the HamlStyle
    /// defaults.
    /// </summary>
    void IXPersistable.LoadFromXml(IXStorage st)
    {
        Clear();

        IXStorage[] xElements   = st.GetElements(null);

        string styleText        = st.GetAttributeValue("style", string.Empty);
        style.SetFromSvgText(styleText);

        if (xElements.Length > 0)
        {
            // Shape types are looked up by full name in the "Zenlelio.Micro.Imaging" assembly,
            // which is only loaded when there are child elements.
            Assembly? thisAssembly = Assembly.Load("Zenlelio.Micro.Imaging");

            if (thisAssembly != null)
            {
                foreach (var element in xElements)
                {
                    string elementName      = element.Name;
                    // Maps SVG element names to class names. Any other name is used unchanged, so
                    // elements named "HamlPoint" or "HamlPointPairs" (the Names those classes save
                    // under) resolve to their classes directly.
                    switch (elementName)
                    {
                        case "rect":            elementName = "HamlRectangle"; break;
                        case "circle":          elementName = "HamlCircle"; break;
                        case "ellipse":         elementName = "HamlEllipse"; break;
                        case "line":            elementName = "HamlLine"; break;
                        case "polygon":         elementName = "HamlPolygon"; break;
                        case "polyline":        elementName = "HamlPolyline"; break;
                        case "path":            elementName = "HamlPath"; break;
                        case "text":            elementName = "HamlText"; break;
                    }
                    string fullTypeName     = "Zenlelio.Micro.Graphics." + elementName;
                    // Assembly.CreateInstance returns null when no such type exists, so unknown
                    // elements are skipped instead of failing the load. Each shape is added to the
                    // list before its own data is read into it.
                    var hamlElement         = (HamlBase?)thisAssembly.CreateInstance(fullTypeName);

                    if (hamlElement != null)
                    {
                        Add(hamlElement);
                        element.LoadElementData(hamlElement);
                    }
                }
            }
        }
    }

    void IXPersistable.SaveToXml(IXStorage st)
    {
        // Existing child nodes are removed first, so saving twice does not duplicate shapes. Each
        // shape is written under its Name, which must match the load mapping above for it to load
        // back as the same class.
        st.RemoveNodes();

        foreach (HamlBase item in this)
        {
            st.SaveAddElementData(item.Name!, item);
        }
        
        string styleText        = style.MakeSvgText();
        st.SetAttributeValue("style", styleText);
    }

    #endregion

    /// <summary>
    /// Draws nothing if the painter yields no pen. Otherwise the pen, the optional fill brush and
    /// the optional text brush and font are created once and shared by every shape through one
    /// HamlDrawContext.
    /// </summary>
    internal void Render(RegionVisualWBM wbm, IPolylinePainter polylinePainter, RegionVisualWBM.RenderScaleInfo renderScaleInfo, Point offset)
    {
        polylinePainter.CreatePen(RegionVisualWBM.DrawingColorFromMediaColor(DrawColor), DrawWidth, out var pen);

        if (pen == null)
        {
            return;
        }

        object? brushBg     = null;
        object? brushText   = null;
        object? fontText    = null;

        foreach (HamlBase item in this)
        {
            // The text brush and font are only made when at least one HamlText is present, and the
            // loop stops at the first one. The text brush uses the stroke color, and the font is
            // fixed at 15-pixel Arial.
            if (item is HamlText) // select font once
            {
                polylinePainter.CreateSolidBrush(RegionVisualWBM.DrawingColorFromMediaColor(DrawColor), out brushText);
                polylinePainter.CreateFont("Arial", 15.0f, System.Drawing.GraphicsUnit.Pixel, out fontText);
                break;
            }
        }

        // The fill brush exists only when MustFill is set; HamlPolygon picks filled or outline
        // drawing by testing this brush for null.
        if (style.MustFill)
        {
            polylinePainter.CreateSolidBrush(RegionVisualWBM.DrawingColorFromMediaColor(style.FillColor), out brushBg);
        }

        var context         = new HamlDrawContext(pen, brushBg, brushText, fontText, DrawColor, FillColor, DrawWidth);

        foreach (HamlBase shape in this)
        {
            shape.Render(wbm, polylinePainter, renderScaleInfo, offset, context);
        }
    }
}
