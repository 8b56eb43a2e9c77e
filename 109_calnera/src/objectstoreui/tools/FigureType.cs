namespace calnera.objectstoreui.tools
{
    /// <summary>
    /// Figure types used in objectstoreui domain
    /// </summary>
    public enum FigureType
    {
        /// <summary>
        /// Normal editable drawing primitive
        /// </summary>
        Normal,

        /// <summary>
        /// Proposal on edit
        /// </summary>
        Proposal,

        /// <summary>
        /// Result, not editable
        /// </summary>
        Calculated,
        /// <summary>
        /// Image template drawn under the figures, never edited
        /// </summary>
        BufferImage
    }
}
