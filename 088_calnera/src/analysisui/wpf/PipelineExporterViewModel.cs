using calnera.analysis.core;
using Vision.Wpf.Controls;
using Vision.Wpf.Controls.Parts;
using System.Collections.Generic;
using System.Linq;

namespace calnera.analysisui.wpf
{
    /// <summary>
    /// View model that is used to control the process to export a pipeline to file.
    /// </summary>
    class PipelineExporterViewModel : PropertyChangedModel
    {
        /// <summary>
        /// Gets the current set of external files the UI wants to be saved.
        /// </summary>
        public OperationExportInfo[] OpExportInfoList
        {
            get => m_opExportInfoList;
            set
            {
                // The reference check catches null changes, and SequenceEqual catches a new array
                // with different content; when only the new value is null, SequenceEqual is not
                // reached.
                if(m_opExportInfoList != value || (value != null && !value.SequenceEqual(m_opExportInfoList)))
                {
                    m_opExportInfoList = value;
                    OnPropertyChanged(nameof(OpExportInfoList));
                    // Packaging is needed as soon as any operation supplies a non-empty file name.
                    PipelineNeedsToBePackaged = m_opExportInfoList is not null && m_opExportInfoList.Any(info => !string.IsNullOrEmpty(info.FileName));
                    HeaderMessage = UpdateHeaderMessage();
                }
            }
        }

        /// <summary>
        /// Gets the header message that is used for some UI intro.
        /// </summary>
        public string HeaderMessage
        {
            get => m_headerMessage;
            private set
            {
                if (m_headerMessage != value)
                {
                    m_headerMessage = value;
                    OnPropertyChanged(nameof(HeaderMessage));
                }
            }
        }

        /// <summary>
        /// Gets a flag that indicates a pipeline that needs external files needs to be packaged or a
        /// single file can be saved.
        /// </summary>
        public bool PipelineNeedsToBePackaged
        {
            get => m_packagingNeeded;
            private set
            {
                if (m_packagingNeeded != value)
                {
                    m_packagingNeeded = value;
                    OnPropertyChanged(nameof(PipelineNeedsToBePackaged));
                    HeaderMessage = UpdateHeaderMessage();
                }
            }
        }

        /// <summary>
        /// Gets the information used to save the pipeline to a local file.
        /// </summary>
        public SaveFileInfo LocalSaveInfo => m_localSaveInfo;

        /// <summary>
        /// Gets the model used to upload the pipeline.
        /// </summary>
        public PipelineUploadViewModel UploadModel => m_uploadModel;

        /// <summary>
        /// Gets the views (see DataTemplate) that are to be shown for the -possible- selected targets.
        /// </summary>
        public List<object> SaveViews => m_saveViews ??= new List<object>() { LocalSaveInfo, UploadModel };

        /// <summary>
        /// Gets or sets the view that is to be shown for the selected save target.
        /// </summary>
        public object SelectedSaveView
        {
            get => m_selectedSaveView;
            set
            {
                if(m_selectedSaveView != value)
                {
                    m_selectedSaveView = value;
                    OnPropertyChanged(nameof(SelectedSaveView));
                }
            }
        }

        /// <summary>
        /// Gets whether saving the pipeline to a local file is requested.
        /// </summary>
        public bool IsLocalSaveRequested => m_selectedSaveView == m_localSaveInfo;

        /// <summary>
        /// Gets whether uploading the pipeline is requested.
        /// </summary>
        public bool IsVHubUploadRequested => m_selectedSaveView == m_uploadModel;

        /// <summary>
        /// Gets the target file export of the pipeline is requested for.
        /// </summary>
        public string TargetFileName => m_localSaveInfo.TargetFile;

        /// <summary>
        /// Creates an instance.
        /// </summary>
        public PipelineExporterViewModel()
        {
            // Local saving is the default target when the dialog opens.
            m_selectedSaveView = m_localSaveInfo;
        }

        /// <summary>
        /// Updates the header message shown.
        /// </summary>
        private string UpdateHeaderMessage()
        {
            if(m_packagingNeeded)
            {
                const string message = "This pipeline has {0:operation;operations} with an external file and needs to be packaged for sharing.";

                // The count is the length of the whole list, not only the entries that have a file
                // name, so it can exceed the number of external files.
                return string.Format(new StringPluralFormatProvider(), message, m_opExportInfoList.Length);
            }
            else
            {
                return "Export pipeline as .pipeline.";
            }
        }

        // values
        private readonly SaveFileInfo m_localSaveInfo = new();
        private readonly PipelineUploadViewModel m_uploadModel = new();
        private OperationExportInfo[] m_opExportInfoList;
        private List<object> m_saveViews;
        private object m_selectedSaveView;
        private string m_headerMessage;
        private bool m_packagingNeeded;
    }
}
