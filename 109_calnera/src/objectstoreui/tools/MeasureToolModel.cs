/*
 * Holds the measure tool's current mode and raises PropertyChanged when it changes, so the options
 * bar and any other listener stay in sync.
 */
using System;
using System.ComponentModel;

namespace calnera.objectstoreui.tools
{
    internal class MeasureToolModel : INotifyPropertyChanged
    {
        private MeasureToolMode m_mode;

        public MeasureToolMode Mode
        {
            get
            {
                return m_mode;
            }
            set
            {
                // Assigning the mode it already has raises no event.
                if (m_mode != value)
                {
                    m_mode = value;
                    OnPropertyChanged(nameof(Mode));
                }
            }
        }

        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

    }
}
