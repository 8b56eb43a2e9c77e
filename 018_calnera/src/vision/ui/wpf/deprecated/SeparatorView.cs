using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using calnera.analysis.ui.wpf;

namespace calnera.vision.ui.wpf.deprecated
{
    /// <summary>
    /// The row of a separator model: its name as a heading, over a thin line while ShowSeparator is
    /// set.
    /// </summary>
    public class SeparatorView : PropertyView
    {
        private readonly Label m_title;
        private readonly Label m_line;

        public SeparatorView(SeparatorModel property)
            : base(property)
        {
            m_title = new Label { AutoSize = true, Dock = DockStyle.Top, Font = new Font(Font, FontStyle.Bold) };
            m_line = new Label { Height = 1, Dock = DockStyle.Top, BorderStyle = BorderStyle.Fixed3D };
            Controls.Add(m_line);
            Controls.Add(m_title);
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
        }

        private SeparatorModel Separator => Property as SeparatorModel;

        protected override void PerformInitialization()
        {
            base.PerformInitialization();
            UpdateView();
        }

        protected override void HandlePropertyChanged(PropertyChangedEventArgs e)
        {
            base.HandlePropertyChanged(e);
            switch (e.PropertyName)
            {
                case nameof(PropertyModelBase.Name):
                case nameof(SeparatorModel.ShowSeparator):
                    UpdateView();
                    break;
            }
        }

        private void UpdateView()
        {
            m_title.Text = Separator?.Name ?? string.Empty;
            m_title.Visible = !string.IsNullOrEmpty(m_title.Text);
            m_line.Visible = Separator?.ShowSeparator ?? false;
        }
    }
}
