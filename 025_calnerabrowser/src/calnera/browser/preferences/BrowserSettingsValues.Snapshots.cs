namespace calnera.browser
{
    /// <summary>A yes/no setting that may also be left open ("ask each time").</summary>
    public enum TripleState
    {
        Unset,
        Yes,
        No
    }
}

namespace calnera.browser.preferences
{
    public partial class BrowserSettingsValues
    {
        /// <summary>
        /// Whether a snapshot (restore point) of an acquired image is made when the acquisition
        /// ends: always, never, or asked (Unset). Yes also sets <see cref="CreateSnapshotAfterAcquisition"/>.
        /// </summary>
        public TripleState SnapshotAfterAcquisition
        {
            get => (TripleState)GetInt32("SnapshotAfterAcquisition", (int)(CreateSnapshotAfterAcquisition ? TripleState.Yes : TripleState.Unset));
            set
            {
                Node?.setInt32("SnapshotAfterAcquisition", (int)value);
                CreateSnapshotAfterAcquisition = value == TripleState.Yes;
            }
        }
    }
}
