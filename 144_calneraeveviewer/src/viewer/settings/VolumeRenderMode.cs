/*
 * Immutable pairing of a panel render mode with its display label, shown through ToString.
 */
namespace calnera.eveviewer.viewer.settings
{
    public record VolumeRenderMode(RenderMode RenderMode, string Mode)
    {
        public override string ToString() => Mode;
    }
}
