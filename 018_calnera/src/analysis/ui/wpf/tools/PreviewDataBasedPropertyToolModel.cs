/*
 * Tool model that ties a property to PreviewDataBasedAnalysisTool. It holds the channel adapter, a
 * preview adapter, and delegates that assign a picked value, refresh the preview afterwards and
 * convert values for display. The tool counts as compatible only when a channel adapter exists and
 * the context's viewer factory id is the 2D stack viewer.
 */
using System;
using System.Linq;

using calnera.analysis.core;
using calnera.analysis.ui.wpf.adapters;


namespace calnera.analysis.ui.wpf.tools {

    public class PreviewDataBasedPropertyToolModel : AnalysisToolModelBase<PreviewDataBasedAnalysisTool, PreviewDataBasedPropertyToolModel> {

        private ToolRequiredPreviewAdapter m_previewAdapter;
        /// <summary>
        /// Writes a picked value into the property; called by AssignValue with m_property.
        /// </summary>
        private readonly Action<PropertyModelBase, float> m_valueAssigner;
        /// <summary>
        /// Optional; runs after a successful assignment to refresh the preview.
        /// </summary>
        private readonly Action<preview.Preview> m_previewUpdater;
        /// <summary>
        /// Optional; maps raw preview values to display values for the tooltip.
        /// </summary>
        private readonly Func<float, float> m_uiValueConverter;

        public static string ToolId = "calnera.analysis.tools.PreviewDataBasedPropertyTool";

        public Operation Operation { get; private set; }

        public IInputAdapter ChannelAdapter { get; protected set; }

        /// <summary>
        /// Null when there is no adapter or nothing is selected.
        /// </summary>
        public InputId FirstChannel => ChannelAdapter?.SelectedInputs?.FirstOrDefault();
        public preview.Preview Preview => m_previewAdapter?.Preview;

        public string DesiredPreviewLayer => m_previewAdapter?.DesiredPreviewLayer;

        protected override bool CompatibleWithContext {
            get {
                if (ChannelAdapter == null) {
                    return false;
                }
                return m_context.getViewerFactoryId() == "stackviewmodule.viewer.2D";
            }
        }

        public PreviewDataBasedPropertyToolModel(
            Operation operation,
            PropertyModelBase property,
            IInputAdapter channelAdapter,
            preview.Preview preview,
            string desiredPreviewLayer,
            Action<PropertyModelBase, float> valueAssigner,
            Action<preview.Preview> previewUpdater = null,
            Func<float, float> uiValueConverter = null)
            : base(property, ToolId)
        {
            Operation = operation;
            // Only channelAdapter is required; the other arguments, including the delegates, may
            // be null.
            ChannelAdapter = channelAdapter ?? throw new ArgumentNullException(nameof(channelAdapter));
            // The preview adapter is created with this model and disposed in DisposeManaged.
            m_previewAdapter = new ToolRequiredPreviewAdapter(this, preview, desiredPreviewLayer);

            Image = "/AnalysisGenericUI;component/Resources/intensity_tool_icon_16.png";
            Description = "A tool for picking values from a preview image.";
            m_valueAssigner = valueAssigner;
            m_previewUpdater = previewUpdater;
            m_uiValueConverter = uiValueConverter;
        }

        protected override void DisposeManaged() {
            base.DisposeManaged();
            m_previewAdapter?.Dispose();
        }

        /// <summary>
        /// The preview updater runs only after the assigner returns, and only when both an updater
        /// and a preview exist. Any exception from either is swallowed.
        /// </summary>
        public void AssignValue(float value) {
            try {
                m_valueAssigner(m_property, value);
                if (m_previewUpdater != null && Preview != null) {
                    m_previewUpdater(Preview);
                }
            } catch {
                // Do nothing
            }
        }

        /// <summary>
        /// Returns the value unchanged when no converter was given.
        /// </summary>
        public float ConvertValue(float value) {
            if (m_uiValueConverter != null) {
                return m_uiValueConverter(value);
            }
            return value;
        }
    }
}
