namespace calnera.browser.drawing
{
    /// <summary>What an object figure shows: the object itself, its bounding box, a markup object or an annotation.</summary>
    public enum ObjectFigureType
    {
        Object,
        BoundingBox,
        MarkupObject,
        Annotation
    }

    public abstract partial class ObjectFigure
    {
        /// <summary>What the figure shows; an object and its bounding box are two figures of one object.</summary>
        public ObjectFigureType FigureType { get; set; }

        /// <summary>The drawing order the object's style gives; higher values are drawn later (on top).</summary>
        public int ZIndex { get; set; }
    }
}
