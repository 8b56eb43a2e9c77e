/*
 * Holds the options for exporting an audit trail and raises PropertyChanged so that bound views
 * stay up to date. Every setter except OpenResult raises the event only when the value actually
 * changes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace metadataviewer
{
    public class AuditTrailExportSettings : INotifyPropertyChanged
    {
        private bool m_exportUserName;
        private bool m_exportTime;
        private bool m_exportDetails;
        private bool m_openResult;
        private string m_targetFileName;

        public bool ExportUserName
        {
            get => m_exportUserName;
            set
            {
                if (m_exportUserName != value)
                {
                    m_exportUserName = value;
                    OnPropertyChanged(nameof(ExportUserName));
                }
            }
        }

        public bool ExportTime
        {
            get => m_exportTime;
            set
            {
                if (m_exportTime != value)
                {
                    m_exportTime = value;
                    OnPropertyChanged(nameof(ExportTime));
                }
            }
        }

        public bool ExportDetails
        {
            get => m_exportDetails;
            set
            {
                if (m_exportDetails != value)
                {
                    m_exportDetails = value;
                    OnPropertyChanged(nameof(ExportDetails));
                }
            }
        }

        public string TargetFileName
        {
            get => m_targetFileName;
            set
            {
                // String inequality compares the text, so assigning an equal string raises no
                // event.
                if (m_targetFileName != value)
                {
                    m_targetFileName = value;
                    OnPropertyChanged(nameof(TargetFileName));
                }
            }
        }

        public bool OpenResult
        {
            get => m_openResult;
            // Unlike the other setters, this one raises PropertyChanged on every assignment, even
            // when the value stays the same.
            set
            {
                m_openResult = value;
                OnPropertyChanged(nameof(OpenResult));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call makes raising the event a no-op when nothing has
            // subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
