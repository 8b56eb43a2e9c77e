/*
 * A WinForms user control that shows one input slot as a single toolstrip row. The row holds an
 * indent spacer, a drop-down button for choosing an input from a shared bindable list, and a
 * remove button or a blank placeholder of the same width. The control mirrors an InputItemModel: a
 * model property change updates the matching part of the row, and picking a menu item writes
 * Input, IsLatest and IsValid back to the model. The drop-down is rebuilt whenever the
 * available-inputs list changes, and again on opening if the extended-mode flag has changed since
 * the last build. Both subscriptions are made in the constructor and removed in Dispose.
 */
namespace calnera.analysisui.settings
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;

    using calnera.analysis.core;
    using calnera.analysisui.preferences;
    using calnera.analysisui.Properties;
    using calnera.analysisui.Resources;
    using BrowserControls;

    internal class InputItemControl : UserControl, IInputItemControl
    {
        /// <summary>
        /// Extended-mode flag as computed by the last FillDropDown; IsDropDownUpToDate compares the
        /// current value against it to decide whether a rebuild is needed.
        /// </summary>
        private bool m_extendedMode;
        private IContainer components;
        private BrowserToolStrip m_toolstrip;
        private ToolStripDropDownButton m_selectButton;
        private ToolStripLabel m_space;
        private ToolStripButton m_removeButton;
        private ToolStripLabel m_removeSpace;

        /// <summary>
        /// The 23 matches the designer width, but the constructor overwrites it with the button's
        /// real width. Both the restored button and the Fixed placeholder use this value.
        /// </summary>
        private int m_removeWidth = 23;
        private Image m_errorImage = OperationPartResources.error_16;
        private BindingList<InputIdentifier> m_availableInputs = new BindingList<InputIdentifier>();

        /// <summary>
        /// Parameterless constructor passes a model with a null input and an empty list, so the
        /// null checks in the main constructor pass.
        /// </summary>
        private InputItemControl()
            : this(new InputItemModel(null, false), new BindingList<InputIdentifier>())
        {
        }

        public InputItemControl(InputItemModel model, BindingList<InputIdentifier> availableInputs)
        {
            // Both arguments are checked before InitializeComponent, so a null argument throws
            // before any child control is created.
            Model = model ?? throw new ArgumentNullException(nameof(model));
            m_availableInputs = availableInputs ?? throw new ArgumentNullException(nameof(availableInputs));

            InitializeComponent();

            m_toolstrip.BackColor = BackColor;
            m_toolstrip.Renderer = new InputItemToolStripRenderer();
            m_selectButton.DropDownDirection = ToolStripDropDownDirection.BelowLeft;

            // Captured before UpdateRemovableState can set the button width to 0; otherwise a
            // later switch to Removable would restore a width of 0.
            m_removeWidth = m_removeButton.Width;

            m_toolstrip.SuspendLayout();
            // Table layout with one 25-pixel row and one column per toolstrip item. Only the
            // select button gets a percent column; every other item gets an autosized column.
            // Example: in a 170-pixel row with a 23-pixel remove button and no indent, the select
            // button fills the remaining width.
            m_toolstrip.LayoutStyle = ToolStripLayoutStyle.Table;
            var layout = (TableLayoutSettings)m_toolstrip.LayoutSettings;
            layout.RowCount = 1;
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 25));
            layout.ColumnCount = m_toolstrip.Items.Count;
            foreach (ToolStripItem item in m_toolstrip.Items.Cast<ToolStripItem>())
            {
                if (item == m_selectButton)
                {
                    item.Dock = DockStyle.Fill;
                    item.TextAlign = ContentAlignment.MiddleLeft;
                    layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
                }
                else
                {
                    item.Anchor = AnchorStyles.Top | AnchorStyles.Bottom;
                    item.Dock = DockStyle.None;
                    item.ImageAlign = ContentAlignment.MiddleCenter;
                    item.TextAlign = ContentAlignment.MiddleCenter;
                    layout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize, 1));
                }
            }

            m_toolstrip.ResumeLayout(true);

            // Subscriptions are made after the layout is set up, and before the calls below bring
            // every part of the row in line with the model's current values.
            Model.PropertyChanged += OnModelPropertyChanged;
            m_availableInputs.ListChanged += OnAvailableInputsListChanged;

            FillDropDown();
            UpdateRemovableState();
            // The spacer is 15 pixels per indent level, so Indent 2 gives 30 pixels. The same
            // formula is applied again when Indent changes.
            m_space.Width = Model.Indent * 15;
            UpdateSelectedInputText();
            UpdateErrorIcon();
            m_selectButton.ToolTipText = model.ToolTip;
        }

        public event EventHandler RemoveClicked;

        public InputItemModel Model { get; }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                components?.Dispose();

                Model.PropertyChanged -= OnModelPropertyChanged;
                m_availableInputs.ListChanged -= OnAvailableInputsListChanged;
            }

            base.Dispose(disposing);
        }

        protected override void OnBackColorChanged(EventArgs e)
        {
            base.OnBackColorChanged(e);

            m_toolstrip.BackColor = BackColor;
        }

        private void UpdateSelectedInputText() => m_selectButton.Text = GetInputName();

        /// <summary>
        /// A null input shows the placeholder text. Otherwise the short name appears alone when it
        /// equals the operation name, or when the model is marked latest and extended mode is off;
        /// in every other case the operation name is added in parentheses. Example: ShortName "X",
        /// OperationName "Op", IsLatest true, channels present and the preference off gives "X";
        /// with the preference on it gives "X (Op)".
        /// </summary>
        private string GetInputName()
        {
            if (Model.Input == null)
            {
                return "[select input]";
            }

            bool extendedMode =
                !m_availableInputs.Any(input => input is ChannelIdentifier) ||
                AnalysisUIPreferences.ExtendedChannelSelection;

            return Model.Input.ShortName == Model.Input.OperationName ||
                (Model.IsLatest && !extendedMode)
                ? Model.Input.ShortName
                : Model.Input.ShortName + " (" + Model.Input.OperationName + ")";
        }

        private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(InputItemModel.RemovableState):
                    UpdateRemovableState();
                    break;

                case nameof(InputItemModel.Image):
                case nameof(InputItemModel.IsValid):
                    UpdateErrorIcon();
                    break;

                case nameof(InputItemModel.Indent):
                    m_space.Width = Model.Indent * 15;
                    break;

                case nameof(InputItemModel.Input):
                case nameof(InputItemModel.IsLatest):
                    UpdateSelectedInputText();
                    break;

                case nameof(InputItemModel.ToolTip):
                    m_selectButton.ToolTipText = Model.ToolTip;
                    break;
            }
        }

        /// <summary>
        /// None collapses both the button and the placeholder. Removable shows the button. Fixed
        /// shows a blank label of the same width, so the select button lines up with the removable
        /// rows. Any other value leaves both widths as they are.
        /// </summary>
        private void UpdateRemovableState()
        {
            m_toolstrip.SuspendLayout();

            switch (Model.RemovableState)
            {
                case RemovableState.None:
                    m_removeButton.Width = 0;
                    m_removeSpace.Width = 0;
                    break;

                case RemovableState.Removable:
                    m_removeButton.Width = m_removeWidth;
                    m_removeSpace.Width = 0;
                    break;

                case RemovableState.Fixed:
                    m_removeButton.Width = 0;
                    m_removeSpace.Width = m_removeWidth;
                    break;
            }

            m_toolstrip.ResumeLayout(true);
        }

        /// <summary>
        /// An invalid model always shows the error image, whatever Model.Image holds.
        /// </summary>
        private void UpdateErrorIcon()
        {
            if (Model.IsValid)
            {
                m_selectButton.Image = Model.Image;
                return;
            }

            m_selectButton.Image = m_errorImage;
        }

        private void OnAvailableInputsListChanged(object sender, ListChangedEventArgs e) => FillDropDown();

        /// <summary>
        /// The list handler does not catch a change of the preference alone, so the flag is checked
        /// again here. Checkmarks are then reset against the model's current input; items that do
        /// not implement InputCheckMenuItem, such as the "All" header, are skipped.
        /// </summary>
        private void m_selectButton_DropDownOpening(object sender, EventArgs e)
        {
            if (!IsDropDownUpToDate())
            {
                FillDropDown();
            }

            foreach (InputCheckMenuItem item in m_selectButton.DropDownItems.OfType<InputCheckMenuItem>())
            {
                item.UpdateCheckedState(Model.Input);
            }
        }

        private bool IsDropDownUpToDate()
        {
            var extendedMode =
                !m_availableInputs.Any(input => input is ChannelIdentifier) ||
                AnalysisUIPreferences.ExtendedChannelSelection;
            return m_extendedMode == extendedMode;
        }

        /// <summary>
        /// The drop-down is cleared and rebuilt from scratch. When channels are present, the latest
        /// entries come first. In extended mode, an "All" header (only when channels are present)
        /// is followed by the inputs grouped by operation name. Otherwise only the non-latest
        /// inputs are added, as hidden entries that become visible only while they match the
        /// selected input, so a non-latest selection can still appear checked.
        /// </summary>
        private void FillDropDown()
        {
            m_selectButton.DropDownItems.Clear();

            bool channelsAvailable =
                m_availableInputs.Any(input => input is ChannelIdentifier);
            m_extendedMode = !channelsAvailable || AnalysisUIPreferences.ExtendedChannelSelection;

            // Without channels, an empty collection is used, so IsLatest reports no input as
            // latest in the branches below.
            LatestCollection latest = channelsAvailable ? new LatestCollection(m_availableInputs) : new LatestCollection();

            if (channelsAvailable)
            {
                foreach (InputIdentifier item in latest.Latest)
                {
                    m_selectButton.DropDownItems.Add(new ConnectedInputMenuItem(
                        item,
                        isLatest: true,
                        isHidden: false,
                        OnInputItemClick));
                }
            }

            if (m_extendedMode)
            {
                if (channelsAvailable)
                {
                    m_selectButton.DropDownItems.Add(new ToolStripMenuCategory("All"));
                }

                foreach (var group in from item in m_availableInputs
                                      group item by item.OperationName)
                {
                    // A group with one input whose short name equals the operation name gets a
                    // top-level entry instead of a one-entry submenu.
                    if (group.Count() == 1 && group.Key == group.First().ShortName)
                    {
                        InputIdentifier input = group.First();
                        m_selectButton.DropDownItems.Add(new ConnectedInputMenuItem(
                            input,
                            isLatest: latest.IsLatest(input),
                            isHidden: false,
                            OnInputItemClick));
                    }
                    else
                    {
                        var menuItem = new OperationMenuItem(group.Key);
                        foreach (InputIdentifier input in group)
                        {
                            menuItem.DropDownItems.Add(new ConnectedInputMenuItem(
                                input,
                                isLatest: latest.IsLatest(input),
                                isHidden: false,
                                OnInputItemClick));
                        }

                        m_selectButton.DropDownItems.Add(menuItem);
                    }
                }
            }
            else
            {
                foreach (InputIdentifier input in m_availableInputs)
                {
                    if (!latest.IsLatest(input))
                    {
                        m_selectButton.DropDownItems.Add(new ConnectedInputMenuItem(
                            input,
                            isLatest: latest.IsLatest(input),
                            isHidden: true,
                            OnInputItemClick));
                    }
                }
            }
        }

        /// <summary>
        /// Setting IsValid to true clears the error icon through the model's change notification.
        /// Input and IsLatest each raise their own notification, so the button text may be
        /// refreshed twice.
        /// </summary>
        private void OnInputItemClick(object sender, EventArgs e)
        {
            ConnectedInputMenuItem item = sender as ConnectedInputMenuItem;
            Model.Input = item.Input;
            Model.IsLatest = item.IsLatest;
            Model.IsValid = true;
        }

        /// <summary>
        /// The control does not remove itself; removing the item is left to whoever handles
        /// RemoveClicked.
        /// </summary>
        private void m_removeButton_Click(object sender, EventArgs e)
        {
            RemoveClicked?.Invoke(this, EventArgs.Empty);
        }

        private void InitializeComponent()
        {
            m_toolstrip = new BrowserToolStrip();
            m_space = new ToolStripLabel();
            m_selectButton = new CustomToolStripDropDownButton();
            m_removeButton = new ToolStripButton();
            m_removeSpace = new ToolStripLabel();
            m_toolstrip.SuspendLayout();
            SuspendLayout();

            m_toolstrip.Dock = DockStyle.Fill;
            m_toolstrip.GripStyle = ToolStripGripStyle.Hidden;
            m_toolstrip.Items.AddRange(new ToolStripItem[] { m_space, m_selectButton, m_removeButton, m_removeSpace });
            m_toolstrip.Location = new Point(0, 0);
            m_toolstrip.Name = "m_toolstrip";
            m_toolstrip.Padding = new Padding(0);
            m_toolstrip.Size = new Size(170, 25);
            m_toolstrip.TabIndex = 4;
            m_toolstrip.Text = "browserToolStrip1";

            m_space.AutoSize = false;
            m_space.Name = "m_space";
            m_space.Size = new Size(0, 22);

            m_selectButton.BackColor = SystemColors.ControlLight;
            m_selectButton.ImageAlign = ContentAlignment.MiddleLeft;
            m_selectButton.Name = "m_selectButton";
            m_selectButton.Size = new Size(89, 22);
            m_selectButton.Text = "[select input]";
            m_selectButton.ToolTipText = "Select input";
            m_selectButton.DropDownOpening += m_selectButton_DropDownOpening;

            m_removeButton.AutoSize = false;
            m_removeButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            m_removeButton.Image = OperationPartResources.remove_16;
            m_removeButton.Margin = new Padding(1, 1, 0, 2);
            m_removeButton.Name = "m_removeButton";
            m_removeButton.Size = new Size(23, 22);
            m_removeButton.Text = "Remove input";
            m_removeButton.Click += m_removeButton_Click;

            m_removeSpace.AutoSize = false;
            m_removeSpace.Margin = new Padding(1, 1, 0, 2);
            m_removeSpace.Name = "m_removeSpace";
            m_removeSpace.Size = new Size(23, 22);

            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Controls.Add(m_toolstrip);
            Name = "InputItemControl";
            Size = new Size(170, 25);
            m_toolstrip.ResumeLayout(false);
            m_toolstrip.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// Returns true when the given input is checked in this item or anywhere beneath it.
        /// </summary>
        private interface InputCheckMenuItem
        {
            bool UpdateCheckedState(InputIdentifier input);
        }

        private class OperationMenuItem : ToolStripMenuItem, InputCheckMenuItem
        {
            public OperationMenuItem(string name)
            {
                Text = name;
            }

            /// <summary>
            /// All children are visited without stopping at the first match, so every child's check
            /// mark is reset. The submenu shows the check image when any child matches.
            /// </summary>
            public bool UpdateCheckedState(InputIdentifier input)
            {
                bool inputIsFound = false;
                foreach (InputCheckMenuItem item in DropDownItems.OfType<InputCheckMenuItem>())
                {
                    if (item.UpdateCheckedState(input))
                    {
                        inputIsFound = true;
                    }
                }

                Image = inputIsFound ? m_checked : null;
                return inputIsFound;
            }

            /// <summary>
            /// A single static bitmap is shared by every submenu instance.
            /// </summary>
            public static Bitmap m_checked = Properties.Resources.checked_16;
        }

        private class ConnectedInputMenuItem : ToolStripMenuItem, InputCheckMenuItem
        {
            public ConnectedInputMenuItem(InputIdentifier input, bool isLatest, bool isHidden, EventHandler clickHandler)
            {
                Input = input;
                IsLatest = isLatest;
                IsHidden = isHidden;
                // Hidden entries include the operation name, because they are not placed under an
                // operation submenu.
                Text = isHidden ? input.ShortName + " (" + input.OperationName + ")" : input.ShortName;
                Click += clickHandler;
            }

            public bool IsLatest { get; }

            public InputIdentifier Input { get; }

            public bool IsHidden { get; }

            public bool UpdateCheckedState(InputIdentifier input)
            {
                // Compared with ==, so a null input unchecks every entry and hides every hidden
                // entry.
                Checked = input == Input;
                if (IsHidden)
                {
                    Visible = Checked;
                }

                return Checked;
            }
        }
    }
}
