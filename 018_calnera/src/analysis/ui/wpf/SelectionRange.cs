namespace calnera.analysis.ui.wpf
{
    /// <summary>
    /// Which side of a threshold (or of a range) is selected.
    /// </summary>
    public enum SelectionRange
    {
        None,
        Above,
        Below,
        Inside,
        Outside
    }
}
