namespace calnera.browser
{
    /// <summary>
    /// A selection of objects that a view other than the image (the objects table) hands to the
    /// viewer's actions, as the ids of the selected objects.
    /// </summary>
    public interface IViewerSelectionAdapter
    {
        long[] GetSelection();
    }
}
