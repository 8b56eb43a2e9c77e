namespace calnera.analysis.preferences
{
    public partial class CudaPreferences
    {
        /// <summary>
        /// Asks the preference store to save the settings now: a change of every property is
        /// announced, which the store takes as the request to write them.
        /// </summary>
        public void RequestSync()
        {
            OnPropertyChanged(string.Empty);
        }
    }
}
