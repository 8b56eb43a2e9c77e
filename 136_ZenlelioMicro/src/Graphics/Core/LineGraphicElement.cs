namespace Zenlelio.Micro.Graphics
{
    /// <summary>The handle contexts of line elements (see LineGraphics.GetLineHandles): 0 the move band, 1 the start, 2 the end.</summary>
    public static class LineGraphicElement
    {
        public enum LineHandleContext
        {
            Move = 0,
            Start = 1,
            End = 2,
        }
    }
}
