namespace calnera.objectstore.figures
{
    /// <summary>
    /// Which objects of a figure request are being loaded: the primary ones the view shows, or
    /// the secondary ones (e.g. the parents or children) drawn with them.
    /// </summary>
    public enum ObjectLoadingOrigin
    {
        Primary,
        Secondary
    }
}
