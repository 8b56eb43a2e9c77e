using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.Interfaces;

/// <summary>
/// Represents an element, which can be rendered to a <see cref="System.Windows.Media.DrawingContext"/>
/// </summary>
public interface IVisualizeGraphicElement
{
    /// <summary>
    /// Renders this graphic element via the given <see cref="System.Windows.Media.DrawingContext"/>. It will rely on the tranform already present in the given DrawingContext
    /// </summary>
    /// <param name="drawingContext">Drawingcontext to which the element will be rendered</param>
    /// <param name="renderContext">Rendercontext for the rendering process</param>
    void Render(System.Windows.Media.DrawingContext drawingContext, RenderContext renderContext);

    /// <summary>
    /// Renders this graphic element via the given <see cref="System.Windows.Media.DrawingContext"/> to the adorner layer. It will rely on the tranform already present in the given DrawingContext
    /// </summary>
    /// <param name="drawingContext">Drawingcontext to which the element will be rendered</param>
    /// <param name="renderContext">Rendercontext for the rendering process</param>
    void RenderAdornerLayer(System.Windows.Media.DrawingContext drawingContext, RenderContext renderContext);

    /// <summary>
    /// Returns the handles of this graphic element
    /// </summary>
    /// <returns></returns>
    HandleCollection GetHandles();
}

/// <summary>
/// Represents an element, which can be rendered with visual effects to a <see cref="System.Windows.Media.DrawingContext"/>
/// </summary>
public interface IVisualizeGraphicElementEffects
{
    /// <summary>
    /// Renders the effect structures of the graphic element via the given <see cref="System.Windows.Media.DrawingContext"/>.
    /// It will rely on the transform already present in the given DrawingContext.
    /// </summary>
    /// <param name="drawingContext">Drawingcontext to which the effect structures will be rendered.</param>
    /// <param name="renderContext">Render context for the rendering process.</param>
    /// <param name="isHighlighted">Determines if the element should be rendered as highlighted element.</param>
    /// <param name="isBoundingBoxVisible">Determines if the element should render their boundig box.</param>
    void RenderVisualEffects(System.Windows.Media.DrawingContext drawingContext, RenderContext renderContext, bool isHighlighted, bool isBoundingBoxVisible);
}
