/*
 * Couples a tool to a preview layer. Activating the tool remembers the current layer, switches to
 * DesiredPreviewLayer and makes the preview active. Deactivating restores the remembered layer if
 * the preview still shows the desired one. In the other direction, the tool is switched off when
 * the preview leaves the Active state or moves to another layer. All three constructor arguments
 * are required, and disposal detaches the three handlers.
 */
using System;
using System.ComponentModel;

using calnera.analysis.ui.preview;
using calnera.analysis.ui.wpf.tools;


namespace calnera.analysis.ui.wpf.adapters
{

    public class ToolRequiredPreviewAdapter : IDisposable
    {
        #region Construction and disposal

        public ToolRequiredPreviewAdapter(IToolModel tool, Preview preview, string desiredPreviewLayer)
        {
            m_tool = tool ?? throw new ArgumentNullException(nameof(tool));
            this.Preview = preview ?? throw new ArgumentNullException(nameof(preview));
            this.DesiredPreviewLayer = desiredPreviewLayer ?? throw new ArgumentNullException(nameof(desiredPreviewLayer));

            m_tool.PropertyChanged += OnToolPropertyChanged;
            Preview.PropertyChanged += OnPreviewPropertyChanged;
            Preview.PreviewStateChanged += OnPreviewStateChanged;
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        protected void Dispose(bool disposing)
        {
            if (!m_isDisposed)
            {
                if (disposing)
                {
                    m_tool.PropertyChanged -= OnToolPropertyChanged;
                    Preview.PropertyChanged -= OnPreviewPropertyChanged;
                    Preview.PreviewStateChanged -= OnPreviewStateChanged;
                }

                m_isDisposed = true;
            }
        }


        #endregion
        #region protected members

        private readonly IToolModel m_tool;

        private bool m_toolActivatedPreview;

        private string m_previewLayerBeforeToolActivation;

        private bool m_isDisposed;

        #endregion

        #region public members

        public Preview Preview { get; init; }

        public string DesiredPreviewLayer { get; init; }

        #endregion


        private void OnToolPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(IToolModel.IsActive)) {
                return;
            }

            if (m_tool.IsActive)
            {
                // Records whether the preview was inactive before the tool took over.
                m_toolActivatedPreview = Preview.PreviewState != PreviewStates.Active;
                m_previewLayerBeforeToolActivation = Preview.PreviewLayerID;

                // The layer is switched before the state. When OnPreviewPropertyChanged handles
                // the layer change, the new layer already equals DesiredPreviewLayer, so the tool
                // stays active.
                Preview.PreviewLayerID = DesiredPreviewLayer;
                Preview.PreviewState = PreviewStates.Active;
            }
            else
            {
                if (m_toolActivatedPreview && Preview.PreviewLayerID == DesiredPreviewLayer)
                {
                    Preview.PreviewState = PreviewStates.Active;
                }

                // If the user has since moved to another layer, that layer is kept rather than
                // overwritten.
                if (DesiredPreviewLayer != null && Preview.PreviewLayerID == DesiredPreviewLayer)
                {
                    Preview.PreviewLayerID = m_previewLayerBeforeToolActivation;
                }
            }
        }

        private void OnPreviewStateChanged(object sender, EventArgs e)
        {
            // Any state other than Active turns the tool off, which brings the deactivation branch
            // above back into play through the tool's PropertyChanged.
            if (Preview.PreviewState != PreviewStates.Active) {
                m_tool.IsActive = false;
            }
        }

        private void OnPreviewPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Moving the preview to any other layer ends the tool's session.
            if (e.PropertyName == nameof(Preview.PreviewLayerID) && Preview.PreviewLayerID != DesiredPreviewLayer) {
                m_tool.IsActive = false;
            }
        }
    }
}
