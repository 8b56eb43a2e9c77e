namespace calnera.objectstore.styles;

/// <summary>
/// Sets the area an evaluation covers.
/// </summary>
public enum ObjectBoundingBoxMode
{
    None,
    /// Selection area is the whole image / Whole image shall be evaluated
    All,
    /// Selection area are the selected objects / Evaluation shall work only on selected objects
    SelectedOnly
};
