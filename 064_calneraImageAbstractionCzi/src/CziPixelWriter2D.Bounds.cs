namespace calnera.ImageAbstraction.Czi;

internal partial class CziPixelWriter2D
{
    /// <summary>
    /// After new sub-blocks were added, the image's accessor takes in the grown document extent.
    /// </summary>
    private void UpdateAccessorBounds() => bp.UpdateAccessorBounds();
}
