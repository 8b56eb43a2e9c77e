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
    SelectedOnly,
    Object = 3, Rtree = 4 // the object settings palette's (109) two box choices (index 0, 1); not All/SelectedOnly: the 4D viewer (144) draws no box for them, the 2D figures (026) one for every object
};
