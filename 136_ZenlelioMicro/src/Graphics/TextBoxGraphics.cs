namespace Zenlelio.Micro.Graphics;

using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using Nito.Comparers;

using Zenlelio.Micro.Reflection;

/// <summary>
/// A text box overlay that draws a rectangle with text inside.
/// </summary>
[GraphicElement("TextBoxGraphics", "Overlay", "Zenlelio.Micro.ResourcePool;Zenlelio.Micro.Resources.Icons.OverlayText")]
public class TextBoxGraphics : RectangleGraphics
{
    /// <summary>
    /// The name of the category.
    /// </summary>
    [LocalizationKeyConstant(GroupKey = "GraphicElement")]
    private const string TheCategory = "TextBoxGraphics";

    private string text = string.Empty;

    private bool isTextWrapping = true;

    private LineDrawStyle tempDrawStyle;

    /// <summary>
    /// Initializes a new instance of the TextBoxGraphics class.
    /// </summary>
    public TextBoxGraphics()
        : this(TheCategory)
    {
    }
    /// <summary>
    /// Protected constructor that takes access to initialize
    /// derived graphic elements.
    /// </summary>
    /// <param name="category">Category to use</param>
    protected TextBoxGraphics(string category)
        : base(category)
    {
        this.SetMetadata(new GraphicElementMetadata(GraphicElementMetadata.GraphicElementFeatures.HasLines |
            GraphicElementMetadata.GraphicElementFeatures.HasFill |
            GraphicElementMetadata.GraphicElementFeatures.HasText |
            GraphicElementMetadata.GraphicElementFeatures.HasAnnotation |
            GraphicElementMetadata.GraphicElementFeatures.HasNoTextAlignmentMode));
        this.LineDrawStyle = LineDrawStyle.None;
        this.TextRotationBehavior = TextRotationBehavior.ElementAligned;

        this.IsAnnotationVisible = true;
        this.InitTextElement();
    }

    #region IGraphicElementAnnotation members

    //---------------------------------------------------------
    //
    // Public members
    //
    //---------------------------------------------------------

    /// <summary>
    /// this proeprty returns false, if this Graphic element does not support analysis.
    /// </summary>
    public override bool CanEnableAnalysis => false;

    /// <summary>
    /// Gets/sets the text to draw inside the Graphic element.
    /// </summary>
    public string Text
    {
        get => this.text;
        set
        {
            // A null value is stored as an empty string, so the Contains and Equals calls on
            // this.text further down never see null.
            this.text = value ?? string.Empty;
            // The "[a]" marker is only appended when the text does not already hold the data
            // source text, so that text does not show twice.
            this.EnableAnnotationText(this.IsAnnotationVisible && !this.IsTextContainingAnnotation());
            this.OnPropertyChanged(nameof(this.Text));
        }
    }

    /// <summary>
    /// Gets or sets the text wrapping property for all child text elements.(default is true => character warpping)
    /// </summary>
    public bool IsTextWrapping
    {
        get => this.isTextWrapping;
        set
        {
            if (this.isTextWrapping != value)
            {
                this.isTextWrapping = value;
                this.OnIsTextWrappingChanged();
            }
        }
    }

    /// <summary>
    /// Gets whether or not this is an Animation enabled graphic element.
    /// </summary>
    /// <returns>Boolean indicator.</returns>
    public override bool SupportsAnimation() => false;

    /// <summary>
    /// Gets the text that will be displayed for the element.
    /// </summary>
    /// <returns>Display text (string). This can be empty.</returns>
    /// <remarks>This method should not return null.</remarks>
    public string GetDisplayText()
    {
        if (this.TextCollection == null || this.TextCollection.Count == 0)
        {
            return string.Empty;
        }

        var sb = new StringBuilder();
        foreach (var t in this.TextCollection)
        {
            var item = t.GetText();
            // AppendLine puts a line break after every item, the last one included; two elements
            // "A" and "B" give "A", newline, "B", newline.
            _ = sb.AppendLine(item);
        }

        return sb.ToString();
    }

    /// <summary>
    /// Set the Text property without notifying.
    /// </summary>
    /// <param name="newText"> new text</param>
    public void SetTextWithoutNotification(string newText) => this.text = newText;

    /// <summary>
    /// Checks is the Text contians annotation text or not.
    /// </summary>
    /// <returns></returns>
    protected bool IsTextContainingAnnotation() => this.DataSourceText != null && this.text.Contains(this.DataSourceText);

    #endregion

    #region Protected member

    /// <summary>
    /// event callback on text property changed
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e">arguments for the event</param>
    protected void TextPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(GraphicElementText.TextFormat))
        {
            // A format change on the "Custom" element is copied back into Text, and that setter
            // reapplies the annotation marker.
            var customText = this.TextCollection.GetTextElement("Custom");
            if (customText != null)
            {
                this.Text = customText.TextFormat;
            }
        }
        else if (e.PropertyName == nameof(GraphicElementText.RenderedSize))
        {
            var customText = this.TextCollection.GetTextElement("Custom");
            if (customText is { PositionType: GraphicElementText.TextPositionType.RelativePosition })
            {
                // A new rendered size only matters while the element is still sized from its text,
                // that is, while it keeps RelativePosition.
                this.NotifyPropertyChanged(GraphicEditFlags.ResizeOnly.ToString());
            }
        }
    }

    /// <summary>
    /// This method is called by the GraphicsElement when any of its properties change.
    /// </summary>
    protected override void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);
        if (e.PropertyName == nameof(this.StrokeThickness) || e.PropertyName == nameof(this.LineDrawStyle))
        {
            // This is the inset between frame and text: 1 with no frame line, else twice the
            // stroke, but never under 2. A stroke of 0.5 gives 2, and a stroke of 3 gives 6.
            double offset = 1;
            if (this.LineDrawStyle != LineDrawStyle.None)
            {
                offset = this.StrokeThickness * 2 < 2 ? 2 : this.StrokeThickness * 2;
            }

            var customText = this.TextCollection.GetTextElement("Custom");
            if (customText != null)
            {
                customText.OffsetX = offset;
                customText.OffsetY = offset;
            }
        }
        else if (e.PropertyName == nameof(this.RelativeTextPosition))
        {
            double offset = 1;
            if (this.LineDrawStyle != LineDrawStyle.None)
            {
                offset = this.StrokeThickness * 2 < 2 ? 2 : this.StrokeThickness * 2;
            }

            var customText = this.TextCollection.GetTextElement("Custom");
            if (customText is { PositionType: GraphicElementText.TextPositionType.RelativePosition } &&
                customText.RenderedSize.Width > 0 &&
                customText.RenderedSize.Height > 0)
            {
                // While the rendered text is smaller than the inset in both directions, the box
                // falls back to the default width and one font size of height instead.
                if (customText.RenderedSize.Width < offset && customText.RenderedSize.Height < offset)
                {
                    // The offset is added on both sides; a default width of 100 and an offset of 2
                    // give 104.
                    this.Width = this.DefaultSize.Width + (2 * offset);
                    this.Height = this.FontSize + (2 * offset);
                }
                else
                {
                    this.Width = customText.RenderedSize.Width + (2 * offset);
                    this.Height = customText.RenderedSize.Height + (2 * offset);
                }
            }
        }
        else if (e.PropertyName == nameof(this.Foreground))
        {
            this.OnPropertyChanged(nameof(this.IconStroke));
        }
        else if (e.PropertyName == nameof(this.IsDrawingFinished))
        {
            // While drawing is in progress the frame is forced to Solid, so a box with
            // LineDrawStyle.None still shows on screen. The saved style is put back when drawing
            // finishes.
            if (!this.IsDrawingFinished)
            {
                // store the draw style and set the drawing style to solid to show something on the screen.
                this.tempDrawStyle = this.LineDrawStyle;
                this.LineDrawStyle = LineDrawStyle.Solid;
                return;
            }

            // Set the drawing style back to old, after finish the drawing.
            this.LineDrawStyle = this.tempDrawStyle;
        }
    }

    /// <summary>
    /// This method must be overridden by derived classes in order to implement actual drawing logic.
    /// </summary>
    /// <param name="drawingContext">Context for the drawing operation.</param>
    /// <param name="renderContext">Context for the rendering process.</param>
    protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
    {
        var geometry = this.GetGeometry();
        if (geometry != null)
        {
            // render the rectangle with fill color and stoke color.
            drawingContext.DrawGeometry(this.GetFillBrush(), this.GetLinePen(renderContext), geometry);
        }
    }

    /// <summary>
    /// Gets the name of the image resource for the element.
    /// A 16x16 image is used to represent the element in buttons, lists, etc...
    /// </summary>
    /// <returns>name of the image</returns>
    protected override string GetIconNameCore() => "OverlayText";


    /// <summary>
    /// Gets the suitable stroke color when the element is rendered in icons
    /// </summary>
    /// <returns>color to use when the element is rendered in icon</returns>
    protected override Brush GetIconStokeCore() => this.Foreground;

    /// <summary>
    /// Gets the collection of handles for the Graphic element.
    /// The handles are used to manipulate the element in the user interface.
    /// </summary>
    /// <returns> collection of Handle objects</returns>
    protected override HandleCollection GetHandlesCore()
    {
        var list = new HandleCollection();
        var handleId = 0;
        foreach (var textElement in this.TextCollection)
        {
            // Each text element gets its index as its handle id, counted in the order of
            // TextCollection.
            textElement.AddTextHandles(list, handleId);
            handleId++;
        }

        if (this.IsRotationEnable)
        {
            list.Add(this.GetRotationHandle(10));
        }

        // Ids run 1 to 9 in a 3x3 grid read row by row, with 5 the centre. The bottom-left corner
        // (7) is listed last, so list order does not follow the ids.
        var handles = new[]
        {
            GraphicElement.HandleFactory.CreateHandle(this,
                1,
                this.Bounds.TopLeft,
                GeometryOrientation.TopLeft,
                this.GetRotatedCursor(Cursors.SizeNWSE)),
            GraphicElement.HandleFactory.CreateHandle(this,
                2,
                new Point(this.Bounds.Left + (this.Bounds.Width / 2.0), this.Bounds.Top),
                GeometryOrientation.Top,
                this.GetRotatedCursor(Cursors.SizeNS)),
            GraphicElement.HandleFactory.CreateHandle(this,
                3,
                this.Bounds.TopRight,
                GeometryOrientation.TopRight,
                this.GetRotatedCursor(Cursors.SizeNESW)),
            GraphicElement.HandleFactory.CreateHandle(this,
                4,
                new Point(this.Bounds.Left, this.Bounds.Top + (this.Bounds.Height / 2.0)),
                GeometryOrientation.Left,
                this.GetRotatedCursor(Cursors.SizeWE)),
            GraphicElement.HandleFactory.CreateHandle(this,
                5,
                new Point(
                    this.Bounds.Left + (this.Bounds.Width / 2.0),
                    this.Bounds.Top + (this.Bounds.Height / 2.0)),
                GeometryOrientation.Center,
                GraphicElement.MoveCursor),
            GraphicElement.HandleFactory.CreateHandle(this,
                6,
                new Point(this.Bounds.Left + this.Bounds.Width, this.Bounds.Top + (this.Bounds.Height / 2.0)),
                GeometryOrientation.Right,
                this.GetRotatedCursor(Cursors.SizeWE)),
            GraphicElement.HandleFactory.CreateHandle(this,
                8,
                new Point(this.Bounds.Left + (this.Bounds.Width / 2.0), this.Bounds.Top + this.Bounds.Height),
                GeometryOrientation.Bottom,
                this.GetRotatedCursor(Cursors.SizeNS)),
            GraphicElement.HandleFactory.CreateHandle(this,
                9,
                this.Bounds.BottomRight,
                GeometryOrientation.BottomRight,
                this.GetRotatedCursor(Cursors.SizeNWSE)),
            GraphicElement.HandleFactory.CreateHandle(this,
                7,
                this.Bounds.BottomLeft,
                GeometryOrientation.BottomLeft,
                this.GetRotatedCursor(Cursors.SizeNESW))
        };

        foreach (var handle in handles)
        {
            if (handle != null)
            {
                list.Add(handle);
            }
        }

        // Move Handle
        list.Add(new Handle(this,
            0,
            new RectangleGeometry(this.Bounds),
            GraphicElement.MoveCursor));
        return list;
    }

    /// <summary>
    /// Gets the actual vector geometry for the Graphic element.
    /// </summary>
    /// <returns>vector geometry</returns>
    protected override Geometry GetGeometryCore()
    {
        var x = this.Left;
        var y = this.Top;
        var w = this.Width;
        var h = this.Height;

        // The drawn frame is never smaller than 10 by 10 while it is sized from its text.
        var defaultWH = 10.0;
        var offset = 1.0;
        if (this.LineDrawStyle != LineDrawStyle.None)
        {
            offset = this.StrokeThickness * 2 < 2 ? 2 : this.StrokeThickness * 2;
        }


        var customText = this.TextCollection.GetTextElement("Custom");
        // Only while the text keeps RelativePosition and has been measured does the frame follow
        // the text. Otherwise the stored Width and Height are used.
        if (customText is { PositionType: GraphicElementText.TextPositionType.RelativePosition } &&
            customText.RenderedSize.Width > 0 &&
            customText.RenderedSize.Height > 0)
        {
            w = Math.Max(customText.RenderedSize.Width + (2 * offset), defaultWH);
            h = Math.Max(customText.RenderedSize.Height + (2 * offset), defaultWH);
        }

        return new RectangleGeometry(new Rect(x, y, w, h));
    }

    /// <summary>
    /// Gets the geometric bounding box for the Graphic element.
    /// </summary>
    /// <returns> box bounds</returns>
    protected override Rect GetBoundsCore()
    {
        var rectGeo = this.GetGeometry() as RectangleGeometry;
        // GetGeometryCore always returns a RectangleGeometry, so this cast does not give null as
        // long as that override stays as it is.
        return rectGeo.Rect;
    }

    /// <summary>
    /// Returns the bounding rectangle's width.
    /// This method is used by the system to avoids rendering
    /// elements when zoom level goes out of bounds.
    /// </summary>
    /// <returns>Width double.</returns>
    protected override double GetBoundsWidthCore()
    {
        Rect bounds = this.Bounds;
        // An empty Rect has negative infinite width and height, so 0 is returned in its place.
        if (bounds == Rect.Empty)
        {
            return 0;
        }

        return this.Bounds.Width;
    }

    /// <summary>
    /// Returns the bounding rectangle's height.
    /// This method is used by the system to avoids rendering
    /// elements when zoom level goes out of bounds.
    /// </summary>
    /// <returns>Height double.</returns>
    protected override double GetBoundsHeightCore()
    {
        Rect bounds = this.Bounds;
        if (bounds == Rect.Empty)
        {
            return 0;
        }

        return this.Bounds.Height;
    }

    /// <summary>
    /// Returns the bounding rectangle's center X point.
    /// This method is used by the system to avoids rendering
    /// elements when zoom level goes out of bounds.
    /// </summary>
    /// <returns>X coordinate.</returns>
    protected override double GetBoundsCenterXCore() => this.Bounds.X + (this.Bounds.Width / 2.0);

    /// <summary>
    /// Returns the bounding rectangle's center Y point.
    /// This method is used by the system to avoids rendering
    /// elements when zoom level goes out of bounds.
    /// </summary>
    /// <returns>Y coordinate.</returns>
    protected override double GetBoundsCenterYCore() => this.Bounds.Top + (this.Bounds.Height / 2.0);

    /// <summary>
    /// Adjusts the size, center point, and angle of a graphic element (optmized with single notification).
    /// </summary>
    /// <param name="cX">The new X center for the element.</param>
    /// <param name="cY">The new Y center for the element.</param>
    /// <param name="w">The new width for the element.</param>
    /// <param name="h">The new height for the element.</param>
    protected override void AdjustElementSizeAndCenterCore(double cX, double cY, double w, double h)
    {
        base.AdjustElementSizeAndCenterCore(cX, cY, w, h);

        // if the textbox gets resized, then change text area to Align Position,
        // because otherwise the text offset is wrong.
        var customText = this.TextCollection.GetTextElement("Custom");
        if (customText is { PositionType: GraphicElementText.TextPositionType.RelativePosition })
        {
            customText.PositionType = GraphicElementText.TextPositionType.AlignPosition;
        }
    }

    /// <summary>
    /// Loads element specific values from XML.
    /// </summary>
    /// <param name="st">Parent storage element.
    /// The method will not change the storage position (current element).</param>
    protected override void LoadFromXmlCore(IXStorage st)
    {
        // This reads only the geometry. Base class values are not loaded here, because
        // base.LoadFromXmlCore is not called.
        IXStorage geo = st.GetElement("Geometry");
        if (geo != null)
        {
            this.Left = geo.GetElementValue("Left", this.Left);
            this.Top = geo.GetElementValue("Top", this.Top);
            this.Width = geo.GetElementValue("Width", this.Width);
            this.Height = geo.GetElementValue("Height", this.Height);
        }
    }

    /// <summary>
    /// Saves element specific values to XML.
    /// </summary>
    /// <param name="st">Parent storage element.
    /// The method will not change the storage position (current element).</param>
    protected override void SaveToXmlCore(IXStorage st)
    {
        IXStorage geoStorage = st.OpenElement("Geometry");
        if (geoStorage != null)
        {
            geoStorage.AddElementValue("Left", this.Left);
            geoStorage.AddElementValue("Top", this.Top);
            geoStorage.AddElementValue("Width", this.Width);
            geoStorage.AddElementValue("Height", this.Height);
        }
    }

    #endregion

    #region Private member

    /// <summary>
    /// enable annotation text
    /// </summary>
    /// <param name="enable">
    /// True to enable the annotation text.
    /// False to disable the annotation text.
    /// </param>
    protected override void EnableAnnotationTextCore(bool enable)
    {
        var customText = this.TextCollection.GetTextElement("Custom");
        if (customText == null)
        {
            return;
        }

        if (enable)
        {
            // The "[a]" marker is appended once only, and not when the text equals the data source
            // text. Enabling it again does not add a second one.
            if ((this.text.Equals(string.Empty) || !this.text.Contains("[a]")) &&
                !this.text.Equals(this.DataSourceText))
            {
                customText.TextFormat = this.text + "[a]";
            }
        }
        else
        {
            // Disabling writes the plain Text back, so the "[a]" marker goes away.
            customText.TextFormat = this.text.EndsWith("[a]", StringComparison.Ordinal)
                ? this.text.Substring(0, this.text.Length - 3)
                : this.text;
        }
    }

    /// <summary>
    /// Measurement text is not supported by this class.
    /// </summary>
    /// <param name="enable">
    /// this method does not support.
    /// </param>
    protected override void EnableMeasurementTextCore(bool enable)
    {
        // not supported by this class
    }

    /// <summary>
    /// initialize the custom text element.
    /// </summary>
    private void InitTextElement()
    {
        var text = new GraphicElementText("Custom", this);
        text.PositionType = GraphicElementText.TextPositionType.RelativePosition;
        text.IsAlignEnable = true;
        // The text cannot be moved on its own; its place comes from the box and its position type.
        text.IsMovable = false;
        text.IsEditable = true;
        text.IsWrapping = true;
        text.IsRotateWithParent = true;
        text.IsRotateWithView = true;
        text.TextPositionHandle = new Point(this.CenterX, this.CenterY);

        this.TextCollection.Add(text);
        text.PropertyChanged += this.TextPropertyChanged;
        // Text elements added later are hooked to TextPropertyChanged through this handler. The
        // first element is hooked by hand just above, because it was added before this handler was
        // attached.
        this.TextCollection.CollectionChanged += this.OnTextCollectionCollectionChanged;
    }

    /// <summary>
    /// Collection changed handler for attaching to the collection changed handlers for GraphicElementText
    /// </summary>
    private void OnTextCollectionCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                foreach (var item in e.NewItems)
                {
                    if (item is GraphicElementText txtElement)
                    {
                        // The newest added element's TextFormat overwrites the text directly, with
                        // no notification and no annotation update.
                        this.text = txtElement.TextFormat;
                        txtElement.PropertyChanged += this.TextPropertyChanged;
                    }
                }

                break;

            case NotifyCollectionChangedAction.Remove:
                foreach (var item in e.OldItems)
                {
                    if (item is GraphicElementText txtElement)
                    {
                        txtElement.PropertyChanged -= this.TextPropertyChanged;
                    }
                }

                break;

            case NotifyCollectionChangedAction.Move:
            case NotifyCollectionChangedAction.Replace:
            case NotifyCollectionChangedAction.Reset:
            default:
                break;
        }
    }

    /// <summary>
    /// Reassigs the text element to all the subelement, when the IsTextWrapping property changed.
    /// </summary>
    private void OnIsTextWrappingChanged()
    {
        foreach (var textElement in this.TextCollection)
        {
            // Every text element takes on the box's wrapping setting, including elements added
            // after the constructor.
            textElement.IsWrapping = this.isTextWrapping;
        }
    }

    #endregion
}
