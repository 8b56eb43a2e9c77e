/*
 * Base for the model classes. It raises PropertyChanged for a named property, and subclasses may
 * override OnPropertyChanged to react to their own changes.
 */
using System.ComponentModel;

namespace metadataviewer.model
{
    internal class PropertyChangedSource : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
