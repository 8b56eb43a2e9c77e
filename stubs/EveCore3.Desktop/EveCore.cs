namespace calnera.eve
{
    /// <summary>One instance of the render engine: the scene model it draws and the renderer that draws it.</summary>
    public partial class EveCore
    {
        public calnera.eve.Overlays.OverlayManager OverlayManager { get; } = new calnera.eve.Overlays.OverlayManager();
    }
}
