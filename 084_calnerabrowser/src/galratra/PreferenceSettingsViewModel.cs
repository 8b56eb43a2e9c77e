/*
 * Abstract base for per-server settings view models. It holds the connector it edits, fixed at
 * construction, and a protected helper that raises PropertyChanged. PreferencePageViewModel lists
 * these and calls SaveChanges on the selected one when the page is applied.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;


namespace calnera.browser.galratra
{
    public abstract class PreferenceSettingsViewModel : INotifyPropertyChanged
    {
        public PreferenceSettingsViewModel(IGalraTraConnector connector)
        {
            this.Repository = connector;

        }

        public IGalraTraConnector Repository { get; }

        #region events

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region methods

        public abstract void SaveChanges();

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
