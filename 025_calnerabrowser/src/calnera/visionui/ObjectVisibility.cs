namespace calnera.visionui
{
    /// <summary>
    /// Which objects of a kind (segments, tracks) a view shows. The viewers name the modes
    /// differently; names of one mode share its value.
    /// </summary>
    public enum ObjectVisibility
    {
        /// <summary>All objects that pass the filters.</summary>
        All = 0,

        /// <summary>No object.</summary>
        None = 1,
        Off = None,
        NotVisible = None,
        objVisNone = None,

        /// <summary>Only the selected objects.</summary>
        Selected = 2,
        OnSelection = Selected,
        ShowHighlightedObject = Selected,
        objVisOnlySelected = Selected
    }
}
