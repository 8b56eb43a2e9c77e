/*
 * Draws a distance annotation made of up to three child lines, a first base line, a normal line
 * and a second base line, on top of the caliper behaviour it derives from. Rendering adds the
 * second base line after the base rendering, and the adorner pass draws only those child handles
 * that each line lists as visible. Handle collection gathers the child lines' handles, re-parents
 * them to this element, then adds one move handle over the widened outline and the text handles.
 * The outline itself is a frozen stream geometry holding one open figure per line that exists.
 */
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Reflection;

using ZenlelioVisibility = System.Windows.Visibility;

namespace Zenlelio.Micro.Graphics;

/// <summary>
/// Simple metric distance element.
/// </summary>
[Zenlelio.Micro.Reflection.GraphicElement(nameof(DistanceGraphics), "Overlay", "Zenlelio.Micro.ResourcePool;Zenlelio.Micro.Resources.Icons.OverlayDistance", FeatureGroup.Line, FeatureGroup.Image)]
public class DistanceGraphics : CaliperGraphics
{
    /// <summary>The category name to be used with localized strings</summary>
    [LocalizationKeyConstant(GroupKey = "GraphicElement")]
    private const string TheCategory = nameof(Graphics.DistanceGraphics);

    /// <summary>Initializes a new instance of the <see cref="DistanceGraphics"/> class.</summary>
    public DistanceGraphics()
        : base(nameof(DistanceGraphics))
    {
    }

    #region Protected/Internal methods

    /// <inheritdoc/>
    protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
    {
        base.RenderCore(drawingContext, renderContext);
        // The second base line is drawn last and only while visible, so hiding it removes it from
        // the picture without removing its handles from the collection.
        if (this.BaseLine2 != null && this.BaseLine2.Visibility == ZenlelioVisibility.Visible)
        {
            this.BaseLine2.Render(drawingContext, renderContext);
        }
    }

    /// <inheritdoc/>
    protected override void RenderAdornerLayerCore(DrawingContext drawingContext, RenderContext renderContext)
    {
        var handles = this.GetHandles();
        if (handles != null)
        {
            Brush handleBrush = SharedResources.HandleBrush;
            Pen handlePen = this.GetHandlePen(renderContext);

            foreach (var handle in handles)
            {
                var handleContext = (int)handle.OwnerContext;
                // Handles with a negative context are always drawn; the others are drawn only when
                // their owning child line lists that context among its visible handles.
                if (handleContext < 0 ||
                    (handle.Owner == this.BaseLine1 && this.BaseLine1.VisibleHandles.Contains(handleContext)) ||
                    (handle.Owner == this.BaseLine2 && this.BaseLine2.VisibleHandles.Contains(handleContext)) ||
                    (handle.Owner == this.NormalLine && this.NormalLine.VisibleHandles.Contains(handleContext)))
                {
                    handle.Render(drawingContext, handleBrush, handlePen);
                }
            }
        }
    }

    /// <inheritdoc/>
    protected override HandleCollection GetHandlesCore()
    {
        var collection = new HandleCollection();

        if (this.NormalLine != null)
        {
            // Each child line takes this element's handle size before its handles are built, so
            // all handles share one size.
            this.NormalLine.HandleSize = this.HandleSize;
            var moveHandles = this.NormalLine.GetHandles();
            foreach (var handle in moveHandles)
            {
                handle.OwnerParent = this;
                collection.Add(handle);
            }
        }

        if (this.BaseLine1 != null)
        {
            this.BaseLine1.HandleSize = this.HandleSize;
            var moveHandles = this.BaseLine1.GetHandles();
            foreach (var handle in moveHandles)
            {
                handle.OwnerParent = this;
                collection.Add(handle);
            }
        }

        if (this.BaseLine2 != null)
        {
            this.BaseLine2.HandleSize = this.HandleSize;
            var moveHandles = this.BaseLine2.GetHandles();
            foreach (var handle in moveHandles)
            {
                handle.OwnerParent = this;
                collection.Add(handle);
            }
        }

        var geometry = this.GetGeometry();
        if (geometry is not null)
        {
            // Widening with a pen twice the handle size makes the move handle's hit area reach one
            // handle size to each side of every segment.
            geometry = geometry.GetWidenedPathGeometry(new System.Windows.Media.Pen(this.Stroke, this.HandleSize * 2));
            collection.Add(new Handle(this, 0, geometry, GraphicElement.MoveCursor));
        }

        // The running index gives each text in the collection its own handle number.
        var j = 0;
        foreach (var text in this.TextCollection)
        {
            text.AddTextHandles(collection, j);
            j++;
        }

        return collection;
    }

    /// <inheritdoc/>
    protected override Geometry GetGeometryCore()
    {
        // Without the first base line there is no outline, which also leaves the handle collection
        // without a move handle.
        if (this.BaseLine1 == null)
        {
            return null;
        }

        var geometry = new StreamGeometry();
        using (StreamGeometryContext sgc = geometry.Open())
        {
            // Each segment is its own unfilled, open figure, so the lines are stroked separately
            // and no area between them is filled.
            sgc.BeginFigure(new Point(this.BaseLine1.X1, this.BaseLine1.Y1), false, false);
            sgc.LineTo(new Point(this.BaseLine1.X2, this.BaseLine1.Y2), true, true);
            if (this.NormalLine != null)
            {
                sgc.BeginFigure(new Point(this.NormalLine.X1, this.NormalLine.Y1), false, false);
                sgc.LineTo(new Point(this.NormalLine.X2, this.NormalLine.Y2), true, true);
            }

            if (this.BaseLine2 != null)
            {
                sgc.BeginFigure(new Point(this.BaseLine2.X1, this.BaseLine2.Y1), false, false);
                sgc.LineTo(new Point(this.BaseLine2.X2, this.BaseLine2.Y2), true, true);
            }
        }

        // Freezing makes the returned geometry read-only, so callers cannot change it afterwards.
        geometry.Freeze();
        return geometry;
    }

    /// <inheritdoc/>
    protected override string GetIconNameCore()
    {
        return "OverlayDistance";
    }

    #endregion
}
