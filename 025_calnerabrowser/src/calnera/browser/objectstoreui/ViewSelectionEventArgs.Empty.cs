namespace calnera.browser
{
    public partial class ViewSelectionEventArgs
    {
        /// <summary>No particular property: the whole selection is to be read again.</summary>
        public static new readonly ViewSelectionEventArgs Empty = new ViewSelectionEventArgs(null);
    }
}
