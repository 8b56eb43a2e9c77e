namespace calnera.objectstoreui.tools
{
    /// <summary>
    /// Very type of viewer context change
    /// </summary>
    /// <remarks>
    /// A viewer context can change for cause of several reasons.
    /// All areas of the viewer context changes are covered in this enumeration.
    /// </remarks>
    internal enum ViewerContextChange
    {
        /// <summary>
        /// Document is about to close
        /// </summary>
        DocumentClosing,

        /// <summary>
        /// Document changed
        /// </summary>
        Document,

        /// <summary>
        /// Plane selection changed
        /// </summary>
        /// <remarks>
        /// If plane selection has changed, the visibility of drawn objects will changed immediately
        /// </remarks>
        Plane,

        /// <summary>
        /// Frame selection changed
        /// </summary>
        /// <remarks>
        /// If frame selection has changed, the drawed objects become invalid
        /// and must be recalculated
        /// </remarks>
        Frame,

        /// <summary>
        /// View port has changed
        /// </summary>
        /// <remarks>
        /// If only the view port has changed, no data layer calculation is requiered
        /// </remarks>
        ViewPort,

        /// <summary>
        /// Resolution has changed
        /// </summary>
        /// <remarks>
        /// If resolution is changed, some drawed objects become invalid
        /// and must be recalculated
        /// </remarks>
        PixelSize,

        /// <summary>
        /// Scope selection changed
        /// </summary>
        /// <remarks>
        /// If scope has changed, the displayed scope image must change.
        /// </remarks>
        Scope,

        /// <summary>
        /// Viewer type changed
        /// </summary>
        /// <remarks>
        /// If the viewer type changes, the functionality get visually verry different,
        /// use this change to provide custom refresh action.
        /// </remarks>
        ViewerType,

        /// <summary>
        /// Channel visibility changed
        /// </summary>
        /// <remarks>
        /// If channel visibility changed, the visible image will change too.
        /// </remarks>
        ChannelVisibility
    }
}
