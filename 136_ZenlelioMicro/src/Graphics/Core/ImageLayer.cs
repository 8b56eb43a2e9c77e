namespace Zenlelio.Micro.Graphics
{
    /// <summary>The names of the layers graphic elements are drawn on, used as element categories.</summary>
    public static class ImageLayer
    {
        public const string Overlay = "Overlay";
    }
}
