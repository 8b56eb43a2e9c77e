namespace calnera.visionui
{
    /// <summary>
    /// How a view combines its primary and secondary object filters, and how the object tables
    /// and statistics that feed it are laid out. Each caller switches over its own modes, so every
    /// name keeps its own value.
    /// </summary>
    public enum ObjectFilterMode
    {
        // the object tables: one table, master and detail, two tables side by side
        Show,
        Parents,
        SplitView,

        // the table models, from All to Duplicates
        All,
        ParentChildren,
        FilteredObjects,
        SelectedObjectsOnly,
        Duplicates,

        // the viewers' filters
        Off,
        Tag,
        Or,
        Merge,
        Selection,
        Manual,
        TypeBased,
        Outline,

        // the statistics
        AllObjects,
        Objects,
        Tracks,
        WholeObjectStore,
        SelectedObjects,
        SameInOtherDocument
    }
}
