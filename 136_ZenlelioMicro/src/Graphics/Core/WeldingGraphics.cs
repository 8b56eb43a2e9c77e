namespace Zenlelio.Micro.Graphics
{
    /// <summary>The welding overlay element; it is created by its name from stored layers.</summary>
    public class WeldingGraphics : GraphicElement
    {
        public WeldingGraphics()
            : base("WeldingGraphics")
        {
        }
    }
}
