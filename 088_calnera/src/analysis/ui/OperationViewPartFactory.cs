/*
 * Chooses the view part for a pipeline item. The end-of-pipeline operation gets a placeholder
 * control, and every other operation gets a full OperationViewPart.
 */
using System.Drawing;
using System.Windows.Forms;
using calnera.analysis.core;
using calnera.analysisui.controls;
using calnera.browser;

namespace calnera.analysis.ui
{
    internal static class OperationViewPartFactory
    {
        public static IOperationViewPart Create(OperationAdapter operationAdapter, IExperimentAdapter experimentAdapter)
        {
            if (operationAdapter.OperationDescriptor.Identifier == "calnera.analysis.endOfPipeline")
            {
                return new EmptyOperationViewPart(operationAdapter);
            }
            return new OperationViewPart(operationAdapter, experimentAdapter);
        }
        /// <summary>
        /// Placeholder view part whose action methods do nothing. ViewPartControl is the control
        /// itself, and SettingsControl is never assigned, so it stays null.
        /// </summary>
        class EmptyOperationViewPart : Control, IOperationViewPart
        {
            private readonly OperationAdapter m_adapter;

            internal EmptyOperationViewPart(OperationAdapter adapter)
            {
                m_adapter = adapter;
                // Zero size, margin and padding keep the placeholder from taking any space in the
                // layout.
                Size = new Size();
                Margin = new Padding();
                Padding = new Padding();
            }

            #region IOperationViewPart
            public OperationAdapter OperationAdapter => m_adapter;

            public bool ShowVoxelOutput { get; set; }

            public bool IsCollapsed { get; set; }

            public Control SettingsControl { get; }

            public Control ViewPartControl => this;

            public void DisablePreviewAndTools()
            {
            }

            public void DisposeSettingsControl()
            {
            }

            public void InitializeOperation()
            {
            }

            public void SetViewerContext(ViewerContext m_experimentViewerContext)
            {
            }

            public void UpdateInputSelection()
            {
            }
            #endregion
        }
    }
}
