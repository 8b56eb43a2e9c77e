using System.Windows;
using System.Windows.Media;

using Zenlelio.Micro.Localization;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Graphics;
/// <summary>
/// Graphic element with some geometry
/// </summary>
[GraphicElement("GeometryGraphics", ImageLayer.Overlay)]
public class GeometryGraphics : GraphicElement
{
    #region private variables

    [LocalizationKeyConstant(GroupKey = "GraphicElement")]
    private const string TheCategory = "GeometryGraphics";

    /// <summary>
    /// Element's geometry.
    /// </summary>
    private Geometry currentGeometry;

    #endregion

    #region constructor
    /// <summary>
    /// Constructor
    /// </summary>
    public GeometryGraphics() : base("GeometryGraphics")
    {
        // Changing this element does not mark the document as modified. It cannot be moved or
        // rotated and shows no handles.
        DoesModificationAffectDocumentSaving = false;
        HandleVisibility = Visibility.Collapsed;
        StrokeZoomWithImage = false;
        IsRotationEnable = false;
        IsMovingEnabled = false;
        HandleVisibility = Visibility.Collapsed;
        SetMetadata(new GraphicElementMetadata(GraphicElementMetadata.GraphicElementFeatures.None));
    }

    #endregion

    #region public properties
    /// <summary>
    /// Gets and sets current geometry object associated with this element.
    /// </summary>
    public Geometry Geometry
    {
        get
        {
            return currentGeometry;
        }
        set
        {
            // There is no equality check, so every assignment raises a change notification, even
            // with the same instance.
            currentGeometry = value;
            OnThisPropertyChanged(GetPropertyName(()=>Geometry));
        }
    }
    #endregion
    #region protected methods

    /// <summary>
    /// Render this element.
    /// </summary>
    protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
    {
        // A null geometry is allowed and simply draws nothing.
        if (currentGeometry != null)
            drawingContext.DrawGeometry(Fill, GetLinePen(renderContext), currentGeometry);
    }

    #region Abstract methods
    /// <summary>
    /// Return geometry that is drawn.
    /// </summary>
    protected override Geometry GetGeometryCore()
    {
        return currentGeometry;
    }
    /// <summary>
    /// Enable/Disable name. If enableded name will  be shown into view.
    /// </summary>
    /// <param name="enable">True - enable, False - disable</param>
    protected override void EnableNameTextCore(bool enable)
    {
        base.EnableNameTextCore(enable);
        GraphicElementText gText = TextCollection.GetTextElement("Label");
        if (gText != null)
        {
            // The label is pinned to the centre of the geometry with no offset, whatever settings
            // the base class applied.
            gText.OffsetX = 0;
            gText.OffsetY = 0;
            gText.PositionType = GraphicElementText.TextPositionType.RelativePosition;
            gText.RelativePosition = RelativePosition.Center;
        }
    }

    /// <summary>
    /// This is left empty so the base handle-size logic never runs for this element.
    /// </summary>
    protected override void UpdateHandleSizeCore(bool handleSizeReset)
    {
    }
    #endregion
    #endregion
}
