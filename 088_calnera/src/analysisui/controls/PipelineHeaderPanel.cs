using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using calnera.analysis.ui;
using calnera.analysisui.actions;

namespace calnera.analysisui.controls
{
    /// <summary>
    /// Top row of the WinForms pipeline view, as the WPF PipelineViewPart has it: the pipeline's
    /// name (a double click renames the pipeline) and a "How to" link to the pipeline's
    /// instructions, shown only when the pipeline has an instructions URL.
    /// </summary>
    [DesignerCategory("Generic")]
    internal class PipelineHeaderPanel : Panel
    {
        private readonly IExperimentAdapter m_experimentAdapter;
        private readonly Label m_name;
        private readonly LinkLabel m_howTo;
        private Experiment m_experiment;

        public PipelineHeaderPanel(IExperimentAdapter experimentAdapter)
        {
            m_experimentAdapter = experimentAdapter;
            Height = 24;
            Padding = new Padding(4, 2, 4, 2);

            m_name = new Label { Name = "PipelineName", AutoEllipsis = true, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft };
            m_name.Font = new Font(m_name.Font, FontStyle.Bold);
            m_name.DoubleClick += OnName_DoubleClick;
            m_howTo = new LinkLabel { Name = "HowToLink", Text = "How to", AutoSize = true, Dock = DockStyle.Right, TextAlign = ContentAlignment.MiddleRight, Visible = false };
            m_howTo.LinkClicked += OnHowTo_LinkClicked;
            Controls.Add(m_name);
            Controls.Add(m_howTo);

            m_experimentAdapter.ExperimentChanged += OnExperimentChanged;
            OnExperimentChanged(this, EventArgs.Empty);
        }

        private void OnExperimentChanged(object sender, EventArgs e)
        {
            if (m_experiment != null)
                m_experiment.PipelineDescriptor.PropertyChanged -= OnDescriptor_PropertyChanged;
            m_experiment = m_experimentAdapter.Experiment;
            if (m_experiment != null)
                m_experiment.PipelineDescriptor.PropertyChanged += OnDescriptor_PropertyChanged;
            UpdateHeader();
        }

        private void OnDescriptor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            BrowserUI.RunUI(UpdateHeader);
        }

        private void UpdateHeader()
        {
            m_name.Text = m_experiment?.PipelineDescriptor?.Name ?? string.Empty;
            m_howTo.Visible = !string.IsNullOrEmpty(m_experiment?.Pipeline?.Url);
        }

        private void OnName_DoubleClick(object sender, EventArgs e)
        {
            if (m_experiment != null)
                PipelineActions.RenamePipeline(m_experiment);
        }

        private void OnHowTo_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (m_experiment != null)
                PipelineActions.OpenInstructions(m_experiment.Pipeline.Url);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_experimentAdapter.ExperimentChanged -= OnExperimentChanged;
                if (m_experiment != null)
                    m_experiment.PipelineDescriptor.PropertyChanged -= OnDescriptor_PropertyChanged;
            }
            base.Dispose(disposing);
        }
    }
}
