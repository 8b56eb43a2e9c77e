using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using calnera.analysis.ui.wpf;
using calnera.analysisui.settings;

namespace calnera.vision.ui.wpf.deprecated
{
    /// <summary>
    /// One row of a tag list: an editable box proposing the available tags and a remove button.
    /// The text typed is written to the item's Text when submitted (Enter, leaving the box, or
    /// after a pause); with wildcards on, an empty entry or "*" is shown as "[all tags]" and means
    /// every tag ("*").
    /// </summary>
    public class TagInputItemControl : UserControl
    {
        const string ALLTAGS = "[all tags]";

        private readonly BindingList<string> m_availableInputs;
        private readonly bool m_supportsWildcards;
        private readonly ToolTip m_toolTip = new ToolTip { AutoPopDelay = 20000 };
        private readonly AutoSubmitComboBox m_input;
        private readonly BrowserControls.BrowserToolStrip m_toolstrip;
        private readonly ToolStripButton m_removeButton;
        private readonly int m_removeWidth;

        public TagInputItemControl(ItemModel model, BindingList<string> availableInputs, bool supportsWildcards)
        {
            Model = model ?? throw new ArgumentNullException(nameof(model));
            m_availableInputs = availableInputs ?? throw new ArgumentNullException(nameof(availableInputs));
            m_supportsWildcards = supportsWildcards;

            m_input = new AutoSubmitComboBox
            {
                Anchor = AnchorStyles.Left | AnchorStyles.Right,
                AutoCompleteMode = AutoCompleteMode.Suggest,
                AutoCompleteSource = AutoCompleteSource.ListItems,
                Margin = new Padding(3, 1, 3, 1),
            };
            m_input.TextSubmitted += OnInputTextSubmitted;
            m_input.Enter += OnInputEnter;
            m_input.Leave += OnInputLeave;

            m_removeButton = new ToolStripButton
            {
                AutoSize = false,
                DisplayStyle = ToolStripItemDisplayStyle.Image,
                Image = calnera.analysisui.Resources.OperationPartResources.remove_16,
                Size = new System.Drawing.Size(23, 22),
                Text = "Remove item",
            };
            m_removeButton.Click += (sender, e) => RemoveClicked?.Invoke(this, EventArgs.Empty);
            m_removeWidth = m_removeButton.Width;

            m_toolstrip = new BrowserControls.BrowserToolStrip
            {
                Anchor = AnchorStyles.Left | AnchorStyles.Right,
                Dock = DockStyle.None,
                GripStyle = ToolStripGripStyle.Hidden,
                Padding = new Padding(0),
                Renderer = new InputItemToolStripRenderer(),
            };
            m_toolstrip.Items.Add(m_removeButton);

            var layout = new TableLayoutPanel
            {
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                ColumnCount = 2,
                RowCount = 1,
                Dock = DockStyle.Fill,
            };
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            layout.ColumnStyles.Add(new ColumnStyle());
            layout.Controls.Add(m_input, 0, 0);
            layout.Controls.Add(m_toolstrip, 1, 0);

            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Controls.Add(layout);

            Model.PropertyChanged += OnModelPropertyChanged;
            m_availableInputs.ListChanged += OnAvailableInputsListChanged;
            FillAutoComplete();
            UpdateSelectedInputText();
        }

        public event EventHandler RemoveClicked;

        public ItemModel Model { get; }

        public string ItemTooltip
        {
            set => m_toolTip.SetToolTip(m_input, value);
        }

        /// <summary>Shows the remove button, or hides it (the last tag can't be removed).</summary>
        public void UpdateRemovableState(bool removable)
        {
            m_removeButton.Width = removable ? m_removeWidth : 0;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The model and the shared list may outlive this row.
                Model.PropertyChanged -= OnModelPropertyChanged;
                m_availableInputs.ListChanged -= OnAvailableInputsListChanged;
                m_toolTip.Dispose();
            }
            base.Dispose(disposing);
        }

        protected override void OnBackColorChanged(EventArgs e)
        {
            base.OnBackColorChanged(e);
            m_toolstrip.BackColor = BackColor;
        }

        private string GetDisplayText(string tag)
        {
            if (m_supportsWildcards && (string.IsNullOrEmpty(tag) || tag == "*"))
                return ALLTAGS;
            return tag ?? string.Empty;
        }

        private void UpdateSelectedInputText()
        {
            // While the user types into a wildcard box, a model change does not overwrite the text.
            if (!m_supportsWildcards || !m_input.Focused)
                m_input.Text = GetDisplayText(Model.Text);
        }

        private void FillAutoComplete()
        {
            m_input.Items.Clear();
            m_input.Items.AddRange(m_availableInputs.Cast<object>().ToArray());
        }

        private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ItemModel.Text))
                UpdateSelectedInputText();
        }

        private void OnAvailableInputsListChanged(object sender, ListChangedEventArgs e)
        {
            FillAutoComplete();
        }

        private void OnInputEnter(object sender, EventArgs e)
        {
            if (m_supportsWildcards && m_input.Text == ALLTAGS)
                m_input.Text = string.Empty;
        }

        private void OnInputLeave(object sender, EventArgs e)
        {
            if (m_supportsWildcards && (string.IsNullOrEmpty(m_input.Text) || m_input.Text == "*"))
                m_input.Text = ALLTAGS;
        }

        private void OnInputTextSubmitted(object sender, EventArgs e)
        {
            if (m_supportsWildcards && (string.IsNullOrEmpty(m_input.Text) || m_input.Text == "*" || m_input.Text == ALLTAGS))
            {
                Model.Text = "*";
                return;
            }
            Model.Text = m_input.Text;
        }
    }
}
