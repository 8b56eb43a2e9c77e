using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Imaging;
using Zenlelio.Micro.Imaging.Resources;
using Zenlelio.Micro.Localization;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Graphics;
/// <summary>
/// FrequentAnnotationsGraphics element.
/// </summary>
[GraphicElement("FrequentAnnotationsGraphics", ImageLayer.Overlay, "Zenlelio.Micro.ResourcePool;Zenlelio.Micro.Resources.Icons.OverlayText")]
public class FrequentAnnotationsGraphics : TextBoxGraphics, IHasSubsetBounds, IHasRelativePosition, IHasRoiBounds
{
    #region private variables
    [LocalizationKeyConstant(GroupKey = "GraphicElement")]
    private const string TheCategory = "FrequentAnnotationsGraphics";

    /// <summary>
    /// Actual subset bounds (Width, Height, OffsetX, OffsetY)
    /// </summary>
    private SubsetBounds actualSubsetBounds;

    /// <summary>
    /// relative position of resulting box
    /// </summary>
    private Point relativePosition;

    #endregion
    #region constructor
    /// <summary>
    /// Constructor
    /// </summary>
    public FrequentAnnotationsGraphics() : base("FrequentAnnotationsGraphics")
    {
        IsViewerRotationIndependent = true;
    }
    #endregion
    #region public properties

    /// <summary>
    /// Actual subset bounds (Width, Height, OffsetX, OffsetY)
    /// Informs annotation element about the
    /// actual view options of viewer subset.
    /// </summary>
    public SubsetBounds ActualSubsetBounds
    {
        get { return actualSubsetBounds; }
        set
        {
            // A null value is never treated as a match, so assigning null always clears the bounds
            // and re-runs positioning.
            if (value != null && value.Matches(actualSubsetBounds))
                return;
            OnActualSubsetBoundsChanged(actualSubsetBounds, value);
        }
    }

    /// <summary>
    /// Wether to Set the default Position of created item or use its own RelativeMove logic
    /// </summary>
    public bool SetDefaultPosition { get; set; }

    public Point RelativePosition
    {
        get
        {
            // The getter recomputes relativePosition from the current Left and Top each time it is
            // read, so it follows moves made directly in absolute coordinates.
            UpdateRelativePosition();
            return relativePosition;
        }
        set
        {
            if (relativePosition != value)
            {
                relativePosition = value;
                // The field is also set inside SetRectangleWithRelativePosition. The assignment
                // here lets the guard above compare against the new value on the next set.
                SetRectangleWithRelativePosition(relativePosition);
                OnVisualPropertyChanged("RelativePosition");
            }
        }
    }

    public bool UseRoiBounds { get; set; }
    #endregion

    #region protected methods

    /// <summary>
    /// Return icon name according to selected data source.
    /// </summary>
    protected override string GetIconNameCore()
    {
        return DataSource switch
        {
            "AcquisitionTime" => "ToolBarAcquisitionTime",
            "FocusPosition" => "ToolBarAbsoluteFocus",
            "ExposureTime" => "ToolBarExposureTime",
            "MultiChannelName" => "ToolBarChannelName",
            "Metadata/Information/Image/Dimensions/S/Scenes[current]/Shape/Name" => "ToolHeaderPosition",
            not null when DataSource.StartsWith("ImageRelativeTime") => "ToolBarRelativeTime",
            not null when DataSource.StartsWith("ImageRelFocusPosition") => "ToolBarRelativeFocus",
            _ => "OverlayText"
        };
    }

    /// <summary>
    /// Return icon stroke for dialog panel and tool bar.
    /// </summary>
    protected override Brush GetIconStokeCore()
    {
        return Foreground;
    }
    /// <summary>
    /// Check whether name of an element is modified or not.
    /// </summary>
    /// <returns></returns>
    protected override bool IsNameModified()
    {
        // A name counts as unmodified only while it equals the localized default for the current
        // DataSource.
        string oldName = StringPool.GetString("DataSource_" + DataSource, DataSource, ResourceStrings.ResourceManager);
        if (Name == oldName)
        {
            return false;
        }
        return true;
    }
    /// <summary>
    /// Element fires this event if an element property is changed.
    /// e.PropertyName should be used to determine which property was changed.
    /// </summary>
    /// <param name="e"></param>
    protected override void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);
        if (e.PropertyName == GetPropertyName(() => DataSource))
        {
            // Auto name
            if (Name == LocalizedCategory)
            {
                Name = StringPool.GetString("DataSource_" + DataSource, DataSource, ResourceStrings.ResourceManager);
            }
        }
        else if (e.PropertyName == GetPropertyName(() => Foreground))
        {
            OnPropertyChanged(GetPropertyName(() => IconStroke));
        }
        else if (e.PropertyName == GetPropertyName(() => Left) || e.PropertyName == GetPropertyName(() => Top))
        {
            // Any change to Left or Top syncs the relative position, so it survives the next
            // subset-bounds change.
            UpdateRelativePosition();
        }
    }

    #region Abstract methods - Have to be implemented in all new elements
    /// <summary>
    /// Return geometry that is drawn.
    /// </summary>
    protected override Geometry GetGeometryCore()
    {
        double x = Left;
        double y = Top;

        Size size = GetRectangleSize();

        return new RectangleGeometry(new Rect(x, y, size.Width, size.Height));
    }

    /// <summary>
    /// Clone specialized geometry from specified element.
    /// </summary>
    /// <param name="sourceElement">The source element.</param>
    protected override void CloneCore(GraphicElement sourceElement)
    {
        base.CloneCore(sourceElement);
        FrequentAnnotationsGraphics element = sourceElement as FrequentAnnotationsGraphics;

        // This cast assumes the source is the same type. Any other type throws here.
        this.relativePosition = element.relativePosition;

        this.DataSourceText = sourceElement.DataSourceText;
        this.Left = element.Left;
        this.Top = element.Top;
        this.Width = element.Width;
        this.Height = element.Height;
    }

    /// <summary>
    /// Called when we are loading from an xml.
    /// </summary>
    /// <param name="st">xml storage</param>
    protected override void LoadFromXmlCore(IXStorage st)
    {
        IXStorage geom = st.GetElement("Geometry");
        if (geom != null)
        {
            Left = geom.GetElementValue("Left", Left);
            Top = geom.GetElementValue("Top", Top);
            Width = geom.GetElementValue("Width", Width);
            Height = geom.GetElementValue("Height", Height);
            // A missing RelativePosition element yields an empty string, so the converter falls
            // back to the current relativePosition.
            this.RelativePosition = PropertyConverter.GetPointFromString(geom.GetElementValue("RelativePosition", string.Empty), relativePosition);
        }
    }

    /// <summary>
    /// Called when we are saving to an xml.
    /// </summary>
    /// <param name="st">xml storage</param>
    protected override void SaveToXmlCore(IXStorage st)
    {
        // Bounds is saved rather than Width and Height, so the stored size is the one actually
        // used for drawing.
        IXStorage geom = st.OpenElement("Geometry");
        if (geom != null)
        {
            Rect bounds = Bounds;
            geom.AddElementValue("Left", bounds.Left);
            geom.AddElementValue("Top", bounds.Top);
            geom.AddElementValue("Width", bounds.Width);
            geom.AddElementValue("Height", bounds.Height);
            geom.AddElementValue("RelativePosition", PropertyConverter.GetInvariantStringFromPoint(this.RelativePosition));
        }
    }

    protected override void EnableAnnotationTextCore(bool enable)
    {
        GraphicElementText gText = TextCollection.GetTextElement("Custom");
        if (gText != null)
        {
            if (enable)
            {
                // Add text only if it is not yet added
                if (Text == null || !Text.Contains("[a]"))
                {
                    // The "[a]" marker is appended only once, and disabling restores the plain
                    // Text.
                    gText.TextFormat = Text + "[a]";
                }
            }
            else
            {
                gText.TextFormat = Text != null && Text.EndsWith("[a]", StringComparison.Ordinal)
                    ? Text.Substring(0, Text.Length - 3)
                    : Text;
            }
        }
    }

    protected override Transform GetRotateTransformCore(Point referencePoint, bool forMousePosition=false)
    {
        Rect bounds = Bounds;
        // Rotation always pivots on the top-left of Bounds, whatever reference point the caller
        // passes.
        referencePoint = new Point(bounds.X, bounds.Y);
        return base.GetRotateTransformCore(referencePoint, forMousePosition);
    }

    #endregion
    #endregion

    #region private methods
    ///    <summary>
    ///    get size due to render text or min size (10x10 on normalized device)
    ///    </summary>
    private Size GetRectangleSize()
    {
        // default rendered text size.. scaled on device
        double width = Width;
        double height = Height;
        const double MIN_SIZE = 10; // normalized device
        double line = 1.0;

        if (LineDrawStyle != LineDrawStyle.Solid)
        {
            // Non-solid line styles need a wider margin, at least 2 or twice the stroke thickness,
            // so the dashes do not cover the text.
            line = Math.Max(2.0, StrokeThickness * 2.0);
        }

        GraphicElementText gText = TextCollection.GetTextElement("Custom");
        if (gText != null)
        {
            if (gText.PositionType == GraphicElementText.TextPositionType.RelativePosition)
            {
                // it could be shidden by line.. we need and dimension
                width = Math.Max(gText.RenderedSize.Width + 2.0 * line, MIN_SIZE);
                height = Math.Max(gText.RenderedSize.Height + 2.0 * line, MIN_SIZE);
                // text offset..
                gText.OffsetX = 2.0 * line;
                gText.OffsetY = 2.0 * line;
            }
            else
            {
                // keep bigger.. to survive line shift!
                double w = Math.Max(gText.RenderedSize.Width + 2.0 * line, MIN_SIZE);
                double h = Math.Max(gText.RenderedSize.Height + 2.0 * line, MIN_SIZE);
                if (width < w)
                {
                    width = w;
                }
                if (height < h)
                {
                    height = h;
                }
            }

        }
        return new Size(width, height);

    }

    private void SetRectangleWithRelativePosition(Point relPosition)
    {
        double x = this.Left;
        double y = this.Top;

        relativePosition = relPosition;
        var absPosition = HasRelativePositionHelper.CalculateAbsolutePosition(actualSubsetBounds, relativePosition);
        // An absolute result of (0,0) is treated as "no position", and the current Left and Top
        // are kept.
        if (!(absPosition.X == 0 && absPosition.Y == 0))
        {
            x = absPosition.X;
            y = absPosition.Y;
        }

        Size size = GetRectangleSize();
        this.SetRectangle(x, y, size.Width, size.Height);
    }

    /// <summary>
    /// Handle ActualSubsetBounds changed event
    /// </summary>
    /// <param name="oldSubsetBounds">Old subset bounds</param>
    /// <param name="newSubsetBounds">New subset bounds</param>
    private void OnActualSubsetBoundsChanged(SubsetBounds oldSubsetBounds, SubsetBounds newSubsetBounds)
    {
        actualSubsetBounds = newSubsetBounds;
        // The old bounds and the current top-left are passed to the helper so it can reposition
        // through SetRectangleWithRelativePosition, which reads the new actualSubsetBounds set
        // just above.
        HasRelativePositionHelper.HandleActualSubsetBoundsChanged(oldSubsetBounds, new Point(this.Left, this.Top), relativePosition, SetRectangleWithRelativePosition);
    }

    /// <summary>
    /// Update relative position if absolute change was performed
    /// </summary>
    private void UpdateRelativePosition()
    {
        // With no subset bounds the last relative position is kept unchanged.
        if (actualSubsetBounds != null)
        {
            relativePosition = HasRelativePositionHelper.CalculateRelativePosition(actualSubsetBounds, new Point(this.Left, this.Top));
        }
    }
    #endregion
}
