using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace calnera.analysis.preferences
{
    /// <summary>
    /// Whether the analysis may use CUDA, and on which device (null: the first suitable one).
    /// </summary>
    public partial class CudaPreferences : INotifyPropertyChanged
    {
        private readonly ILogger m_logger;
        private Guid? m_cudaDeviceUuid;
        private bool m_cudaEnabled;

        public CudaPreferences() : this(NullLogger.Instance)
        {
        }

        public CudaPreferences(ILogger logger)
        {
            m_logger = logger ?? NullLogger.Instance;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Guid? CudaDeviceUuid
        {
            get => m_cudaDeviceUuid;
            set
            {
                if (m_cudaDeviceUuid != value)
                {
                    m_cudaDeviceUuid = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool CudaEnabled
        {
            get => m_cudaEnabled;
            set
            {
                if (m_cudaEnabled != value)
                {
                    m_cudaEnabled = value;
                    m_logger.LogDebug("CUDA {State} for the analysis.", value ? "enabled" : "disabled");
                    OnPropertyChanged();
                }
            }
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
