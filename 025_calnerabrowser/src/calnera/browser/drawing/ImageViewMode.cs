namespace calnera.browser
{
    /// <summary>
    /// What an image view shows: the original image, the cached (processed) one, or both, split
    /// at a horizontal or a vertical axis. The short names are the same modes under the names the
    /// view's tool bar uses.
    /// </summary>
    public enum ImageViewMode
    {
        Original,
        Cache,
        Split_Horizontal,
        Split_Vertical,
        Native = Original,
        FitSize = Cache,
        HSplit = Split_Horizontal,
        VSplit = Split_Vertical,
    }
}
