/*
 * Shows one compartment node as a single toolstrip row: indent spacer, move-left and move-right
 * buttons, mode button, input drop-down, output button, and either a remove button or a spacer of
 * the same width. The row tracks a CompartmentNodeItem model through PropertyChanged, and a shared
 * input list through ListChanged, which rebuilds the drop-down. Picking an input or confirming the
 * mode dialog writes straight to the model. The move, output and remove buttons only raise events
 * for the owner to handle. Both subscriptions are made in the constructor and removed in Dispose.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using calnera.analysis.core;
using calnera.analysisoperations.coloc;
using calnera.analysisui.preferences;
using calnera.analysisui.settings;
using calnera.browser;
using BrowserControls;

namespace analysis.operations.ui.coloc
{
    internal class CompartmentNodeItemControl : UserControl
    {
        #region Construction + Clean-up

        // only for designer
        private CompartmentNodeItemControl()
            : this(new CompartmentNodeItem(), new BindingList<ObjectTagIdentifier>())
        {
        }

        public CompartmentNodeItemControl(CompartmentNodeItem model, BindingList<ObjectTagIdentifier> availableInputs)
        {
            // Reading Handle forces the window handle to be created before the child components
            // are built and laid out.
            var handle = Handle;

            Model = model ?? throw new ArgumentNullException(nameof(model));
            m_availableInputs = availableInputs ?? throw new ArgumentNullException(nameof(availableInputs));

            InitializeComponent();

            // The toolstrip takes the control's back color here and again whenever
            // OnBackColorChanged fires.
            m_toolstrip.BackColor = BackColor;
            m_toolstrip.Renderer = new CompartmentToolStripRenderer();
            m_selectButton.DropDownDirection = ToolStripDropDownDirection.BelowLeft;
            // The designer sizes become the reference widths that UpdateIndentation and
            // UpdateRemovableState later collapse to 0 or restore.
            m_moveButtonWidth = m_leftButton.Width;
            m_removeButtonWidth = m_removeButton.Width;

            // Layout is suspended while the layout style and column styles change, and resumed
            // once all columns are defined.
            m_toolstrip.SuspendLayout();

            // set table layout to get proper table layout settings
            m_toolstrip.LayoutStyle = ToolStripLayoutStyle.Table;

            // LayoutSettings is a TableLayoutSettings only after LayoutStyle has been set to Table
            // on the line above.
            var settings = m_toolstrip.LayoutSettings as TableLayoutSettings;
            settings.RowCount = 1;
            settings.RowStyles.Add(new RowStyle(SizeType.AutoSize, 1));
            // One column per toolstrip item (eight designer items), filled in item order by the
            // loop below.
            settings.ColumnCount = m_toolstrip.Items.Cast<ToolStripItem>().Count();

            foreach (var item in m_toolstrip.Items.Cast<ToolStripItem>())
            {
                // The select button takes the single 100% column, so it absorbs whatever width the
                // auto-sized columns leave over.
                if (item == m_selectButton)
                {
                    item.Dock = DockStyle.Fill;
                    item.TextAlign = ContentAlignment.MiddleLeft;

                    settings.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
                }
                else
                {
                    // Every other item keeps its own width, so setting an item's Width to 0
                    // removes it from the row visually.
                    item.Anchor = AnchorStyles.Top | AnchorStyles.Bottom;
                    item.Dock = DockStyle.None;
                    item.ImageAlign = ContentAlignment.MiddleCenter;
                    item.TextAlign = ContentAlignment.MiddleCenter;

                    settings.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize, 1));
                }
            }


            m_toolstrip.ResumeLayout(true);

            // Subscribed only after every component exists, because the handlers touch the
            // toolstrip items.
            Model.PropertyChanged += OnModelPropertyChanged;
            m_availableInputs.ListChanged += OnAvailableInputsListChanged;

            // Brings the whole row in line with the model's current state, since no
            // property-change notifications have been received yet.
            FillDropDown();
            UpdateIndentation();
            UpdateRemovableState();
            UpdateSelectedInputText();
            UpdateOutputEnablement();
            UpdateErrorIcon();

            m_modeButton.Image = Model.CompartmentModeImage;
            m_modeButton.ToolTipText = Model.CompartmentModeDescription;

            UpdateOutputIcon();
        }

        /// <summary>
        /// Unhooks from the model and the input list, which can outlive this control and would
        /// otherwise keep it referenced.
        /// </summary>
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

        #endregion

        #region Public Interface

        public CompartmentNodeItem Model { get; }

        #endregion

        #region Private Interface



        private void UpdateSelectedInputText()
        {
            m_selectButton.Text = GetInputName();
        }

        private void UpdateOutputEnablement()
        {
            m_outputButton.Enabled = Model.CanCustomizeOutput;
        }

        /// <summary>
        /// Example: ShortName "A" with OperationName "Op1" gives "A (Op1)", and ShortName "Op1"
        /// with OperationName "Op1" gives just "Op1".
        /// </summary>
        private string GetInputName()
        {
            if (Model.Input == null)
            {
                return "[select input]";
            }

            if ((Model.Input.ShortName == Model.Input.OperationName))
            {
                return Model.Input.ShortName;
            }

            return Model.Input.ShortName + " (" + Model.Input.OperationName + ")";
        }

        /// <summary>
        /// Maps each model property to the part of the row it affects; property names not listed
        /// here are ignored.
        /// </summary>
        private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(CompartmentNodeItem.CanMoveLeft):
                case nameof(CompartmentNodeItem.CanMoveRight):
                    UpdateIndentation();
                    break;

                case nameof(CompartmentNodeItem.IsRemovable):
                    UpdateRemovableState();
                    break;

                case nameof(CompartmentNodeItem.IsValid):
                    UpdateErrorIcon();
                    break;

                case nameof(CompartmentNodeItem.Indent):
                    UpdateIndentation();
                    break;

                case nameof(CompartmentNodeItem.Input):
                    UpdateSelectedInputText();
                    break;

                case nameof(CompartmentNodeItem.CompartmentModeImage):
                    m_modeButton.Image = Model.CompartmentModeImage;
                    break;

                case nameof(CompartmentNodeItem.CompartmentModeDescription): 
                    m_modeButton.ToolTipText = Model.CompartmentModeDescription;
                    break;

                case nameof(CompartmentNodeItem.CanCustomizeOutput):
                    UpdateOutputEnablement();
                    break;

                case nameof(CompartmentNodeItem.HasCustomizedOutput):
                    UpdateOutputIcon();
                    break;
            }
        }

        /// <summary>
        /// Each visible move button takes one indent step of width, so the spacer shrinks to match.
        /// Example with Indent 3 and both moves allowed: spacer 1×20 plus two 20-pixel buttons
        /// makes 60, the same as 3×20 with no buttons, so the select button stays at the same
        /// horizontal position.
        /// </summary>
        private void UpdateIndentation()
        { 
            var indent = Model.Indent;

            if (Model.CanMoveLeft)
            {
                indent--;
            }

            if (Model.CanMoveRight)
            {
                indent--;
            } 

            m_space.Width = indent * m_moveButtonWidth;
            m_leftButton.Width = Model.CanMoveLeft ? m_moveButtonWidth : 0;
            m_rightButton.Width = Model.CanMoveRight ? m_moveButtonWidth : 0;
            // At indent 0 the mode button is collapsed to zero width.
            m_modeButton.Width = Model.Indent > 0 ? 24 : 0;
        }

        /// <summary>
        /// Exactly one of the remove button and its spacer has width at a time, so rows with and
        /// without a remove button end at the same place.
        /// </summary>
        private void UpdateRemovableState()
        {
            m_removeButton.Width = Model.IsRemovable ? m_removeButtonWidth : 0;
            m_removeSpace.Width = Model.IsRemovable ? 0 : m_removeButtonWidth;
        }

        private void UpdateErrorIcon()
        {
            if (Model.IsValid)
            {
                m_selectButton.Image = null;
            }
            else
            {
                m_selectButton.Image = m_errorImage;
            }
        }

        private void UpdateOutputIcon()
        {
            if (Model.HasCustomizedOutput)
            {
                m_outputButton.Image = calnera.analysisui.Resources.OperationPartResources.icon_result_blue_16;
            }
            else
            {
                m_outputButton.Image = calnera.analysisui.Resources.OperationPartResources.icon_result_black_16;
            }
        }

        private void OnAvailableInputsListChanged(object sender, ListChangedEventArgs e)
        {
            FillDropDown();
        }

        /// <summary>
        /// The list is rebuilt only when the selection mode differs from the one used at the last
        /// fill. Content changes are already handled through ListChanged. Check marks are then
        /// refreshed against the model's current input.
        /// </summary>
        private void m_selectButton_DropDownOpening(object sender, EventArgs e)
        {
            if (!IsDropDownUpToDate())
            {
                FillDropDown();
            }

            foreach (var it in m_selectButton.DropDownItems.OfType<InputCheckMenuItem>())
            {
                it.UpdateCheckedState(Model.Input);
            }
        }

        /// <summary>
        /// Works out the mode the same way FillDropDown does and compares it with m_extendedMode,
        /// which was stored at the last fill.
        /// </summary>
        private bool IsDropDownUpToDate()
        {
            bool hasOperationInput = (from input in m_availableInputs
                                      where false
                                      select input).Any();

            bool extendedMode = !hasOperationInput || AnalysisUIPreferences.ExtendedChannelSelection;

            return (m_extendedMode == extendedMode);
        }

        /// <summary>
        /// Rebuilds the whole menu from m_availableInputs and records the mode used in
        /// m_extendedMode. LatestCollection decides which entries are marked as latest.
        /// </summary>
        private void FillDropDown()
        {
            m_selectButton.DropDownItems.Clear();

            var hasOperationInput = (from input in m_availableInputs
                                     where false
                                     select input).Any();

            m_extendedMode = !hasOperationInput || AnalysisUIPreferences.ExtendedChannelSelection;

            var latest = hasOperationInput
                ? new LatestCollection(m_availableInputs)
                : new LatestCollection();

            if (hasOperationInput)
            {
                foreach (var it in latest.Latest)
                {
                    m_selectButton.DropDownItems.Add(new ConnectedInputMenuItem(it, true, false, OnInputItemClick));
                }
            }

            if (m_extendedMode)
            {
                if (hasOperationInput)
                {
                    m_selectButton.DropDownItems.Add(new ToolStripMenuCategory("All"));
                }

                // Inputs are grouped by operation. Example: (A,Op1), (B,Op1), (Op2,Op2) gives a
                // submenu "Op1" holding A and B, plus a top-level item "Op2".
                foreach (var group in m_availableInputs.GroupBy(item => item.OperationName))
                {
                    // A group collapses to one top-level item only when it has a single input
                    // whose short name equals the operation name, so the submenu would add
                    // nothing.
                    var reducedToShortName = group.Count() == 1 && (group.Key == group.First().ShortName);
                    var single = group.First();

                    if (reducedToShortName)
                    {
                        m_selectButton.DropDownItems.Add(new ConnectedInputMenuItem(
                            single,
                            latest.IsLatest(single),
                            false,
                            OnInputItemClick));
                    }
                    else
                    {
                        var operationItem = new OperationMenuItem(group.Key);
                        foreach (var it in group)
                        {
                            operationItem.DropDownItems.Add(new ConnectedInputMenuItem(it, latest.IsLatest(it), false, OnInputItemClick));
                        }
                        m_selectButton.DropDownItems.Add(operationItem);
                    }
                }
            }
            else
            {
                // Only non-latest inputs are added here, and they are created hidden.
                // UpdateCheckedState makes such an entry visible only while it is the model's
                // selected input.
                foreach (var it in m_availableInputs)
                {
                    if (!latest.IsLatest(it))
                    {
                        m_selectButton.DropDownItems.Add(new ConnectedInputMenuItem(it, latest.IsLatest(it), true, OnInputItemClick));
                    }
                }
            }
        }

        private void m_leftButton_Click(object sender, EventArgs e)
        {
            LeftClicked?.Invoke(this, EventArgs.Empty);
        }

        private void m_rightButton_Click(object sender, EventArgs e)
        {
            RightClicked?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The dialog edits a separate EditCompartmentModeModel. Changes reach the model only when
        /// ShowDialog returns true.
        /// </summary>
        private void m_modeButton_Click(object sender, EventArgs e)
        {
            // Without a selected input the dialog title shows no input name.
            var model = new EditCompartmentModeModel(Model.Input?.ShortName, Model.Settings);
            var dialog = new EditCompartmentModeDialog { DataContext = model };
            var result = dialog.ShowDialog(true);

            if (result == true)
            {
                // The three edited values are copied onto the settings object, which is then
                // assigned back through the Model.Settings setter.
                var settings = Model.Settings;

                settings.Modes = model.Modes;
                settings.Overlap = model.Overlap;
                settings.MaximumDistance = model.MaxDistance;

                Model.Settings = settings;
            }
        }


        #region Input Menu Items
        /// <summary>
        /// Lets DropDownOpening refresh check marks on both leaf entries and operation submenus
        /// without knowing which kind it holds.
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
            /// Every child is updated, with no early exit, so stale check marks are cleared too.
            /// The submenu shows m_checked when any descendant matches the input.
            /// </summary>
            public bool UpdateCheckedState(InputIdentifier input)
            {
                var anyChecked = false;
                foreach (var dropDownItem in this.DropDownItems.OfType<InputCheckMenuItem>())
                {
                    if (dropDownItem.UpdateCheckedState(input))
                    {
                        anyChecked = true;
                    }
                }
                Image = anyChecked ? m_checked : null;
                return anyChecked;
            }

            /// <summary>
            /// A static field, so all operation submenus share one bitmap instance.
            /// </summary>
            public static Bitmap m_checked = calnera.analysisui.Resources.OperationPartResources.checked_16;
        }

        private class ConnectedInputMenuItem : ToolStripMenuItem, InputCheckMenuItem
        {
            public ConnectedInputMenuItem(InputIdentifier input, bool isLatest, bool isHidden, EventHandler clickHandler)
            {
                Input = input;
                IsLatest = isLatest;
                IsHidden = isHidden;
                Text = input.ShortName;
                this.Click += clickHandler;
            }

            public bool IsLatest { get; }

            public InputIdentifier Input { get; }

            public bool IsHidden { get; }

            /// <summary>
            /// Matches by reference identity, so only the exact identifier instance held by the
            /// model is checked. A null input unchecks every entry.
            /// </summary>
            public bool UpdateCheckedState(InputIdentifier input)
            {
                Checked = ReferenceEquals(input, Input);

                if (IsHidden)
                {
                    Visible = Checked;
                }

                return Checked;
            }
        }
        #endregion


        /// <summary>
        /// Sets Model.Input and marks the model valid. The row's text and error icon follow only
        /// through the model's PropertyChanged notifications.
        /// </summary>
        private void OnInputItemClick(object sender, EventArgs e)
        {
            var item = sender as ConnectedInputMenuItem;

            // The as cast yields null if the stored input is not an ObjectTagIdentifier.
            Model.Input = item.Input as ObjectTagIdentifier;
            Model.IsValid = true;
        }


        private void m_outputButton_Click(object sender, EventArgs e)
        {
            OutputClicked?.Invoke(this, EventArgs.Empty);
        }

        private void m_removeButton_Click(object sender, EventArgs e)
        {
            RemoveClicked?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// Raised with this control as sender. Moving, output configuration and removal are carried
        /// out by whoever subscribes.
        /// </summary>
        public event EventHandler LeftClicked;
        public event EventHandler RightClicked;
        public event EventHandler OutputClicked;
        public event EventHandler RemoveClicked;

        #endregion

        #region Fields

        /// <summary>
        /// The mode used by the last FillDropDown. IsDropDownUpToDate compares against it.
        /// </summary>
        private bool m_extendedMode;

        private Image m_errorImage = calnera.analysisui.Resources.OperationPartResources.error_16;
        /// <summary>
        /// The public constructor replaces this initial list with the caller's list, which it
        /// subscribes to.
        /// </summary>
        private BindingList<ObjectTagIdentifier> m_availableInputs = new BindingList<ObjectTagIdentifier>();
        /// <summary>
        /// Default widths that the constructor overwrites with the designer sizes of the left and
        /// remove buttons.
        /// </summary>
        private int m_moveButtonWidth = 20;
        private int m_removeButtonWidth = 23;

        #endregion

        #region Component Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// The order in which InitializeComponent adds items to this toolstrip is the left-to-right
        /// column order of the table layout set up in the constructor.
        /// </summary>
        private BrowserControls.BrowserToolStrip m_toolstrip;
        private ToolStripDropDownButton m_selectButton;
        private ToolStripLabel m_space;
        private ToolStripButton m_removeButton;
        private ToolStripLabel m_removeSpace;
        private ToolStripButton m_rightButton;
        private ToolStripButton m_modeButton;
        private ToolStripButton m_outputButton;
        private ToolStripButton m_leftButton;

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CompartmentNodeItemControl));
            this.m_toolstrip = new BrowserControls.BrowserToolStrip();
            this.m_space = new System.Windows.Forms.ToolStripLabel();
            this.m_leftButton = new System.Windows.Forms.ToolStripButton();
            this.m_rightButton = new System.Windows.Forms.ToolStripButton();
            this.m_modeButton = new System.Windows.Forms.ToolStripButton();
            this.m_selectButton = new calnera.analysisui.settings.CustomToolStripDropDownButton();
            this.m_outputButton = new System.Windows.Forms.ToolStripButton();
            this.m_removeButton = new System.Windows.Forms.ToolStripButton();
            this.m_removeSpace = new System.Windows.Forms.ToolStripLabel();
            this.m_toolstrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_toolstrip
            // 
            this.m_toolstrip.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_toolstrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.m_toolstrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_space,
            this.m_leftButton,
            this.m_rightButton,
            this.m_modeButton,
            this.m_selectButton,
            this.m_outputButton,
            this.m_removeButton,
            this.m_removeSpace});
            this.m_toolstrip.Location = new System.Drawing.Point(0, 0);
            this.m_toolstrip.Name = "m_toolstrip";
            this.m_toolstrip.Padding = new System.Windows.Forms.Padding(0);
            this.m_toolstrip.Size = new System.Drawing.Size(257, 27);
            this.m_toolstrip.TabIndex = 4;
            this.m_toolstrip.Text = "browserToolStrip1";
            // 
            // m_space
            // 
            this.m_space.AutoSize = false;
            this.m_space.Name = "m_space";
            this.m_space.Size = new System.Drawing.Size(0, 22);
            // 
            // m_leftButton
            // 
            this.m_leftButton.AutoSize = false;
            this.m_leftButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_leftButton.Image = global::analysis.operations.ui.Properties.Resources.arrow_previous_16xLG;
            this.m_leftButton.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.m_leftButton.Name = "m_leftButton";
            this.m_leftButton.Size = new System.Drawing.Size(20, 24);
            this.m_leftButton.ToolTipText = "Move left";
            this.m_leftButton.Click += new System.EventHandler(this.m_leftButton_Click);
            // 
            // m_rightButton
            // 
            this.m_rightButton.AutoSize = false;
            this.m_rightButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_rightButton.Image = global::analysis.operations.ui.Properties.Resources.arrow_Next_16xLG;
            this.m_rightButton.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.m_rightButton.Name = "m_rightButton";
            this.m_rightButton.Size = new System.Drawing.Size(20, 24);
            this.m_rightButton.ToolTipText = "Move right";
            this.m_rightButton.Click += new System.EventHandler(this.m_rightButton_Click);
            // 
            // m_modeButton
            // 
            this.m_modeButton.AutoSize = false;
            this.m_modeButton.BackColor = System.Drawing.Color.White;
            this.m_modeButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_modeButton.Image = global::analysis.operations.ui.Properties.Resources.compInsideIntersecting;
            this.m_modeButton.Name = "m_modeButton";
            this.m_modeButton.Size = new System.Drawing.Size(24, 24);
            this.m_modeButton.ToolTipText = "Configure compartment";
            this.m_modeButton.Click += new System.EventHandler(this.m_modeButton_Click);
            // 
            // m_selectButton
            // 
            this.m_selectButton.AutoSize = false;
            this.m_selectButton.BackColor = System.Drawing.Color.White;
            this.m_selectButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.m_selectButton.Name = "m_selectButton";
            this.m_selectButton.Size = new System.Drawing.Size(89, 24);
            this.m_selectButton.Text = "[select input]";
            this.m_selectButton.ToolTipText = "Select input";
            this.m_selectButton.DropDownOpening += new System.EventHandler(this.m_selectButton_DropDownOpening);
            // 
            // m_outputButton
            // 
            this.m_outputButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_outputButton.Image = global::calnera.analysisui.Resources.OperationPartResources.icon_result_black_16;
            this.m_outputButton.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.m_outputButton.Name = "m_outputButton";
            this.m_outputButton.Size = new System.Drawing.Size(23, 24);
            this.m_outputButton.ToolTipText = "Configure output";
            this.m_outputButton.Click += new System.EventHandler(this.m_outputButton_Click);
            // 
            // m_removeButton
            // 
            this.m_removeButton.AutoSize = false;
            this.m_removeButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_removeButton.Image = ((System.Drawing.Image)(resources.GetObject("m_removeButton.Image")));
            this.m_removeButton.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.m_removeButton.Margin = new System.Windows.Forms.Padding(1, 1, 0, 2);
            this.m_removeButton.Name = "m_removeButton";
            this.m_removeButton.Padding = new System.Windows.Forms.Padding(0, 3, 0, 2);
            this.m_removeButton.Size = new System.Drawing.Size(23, 24);
            this.m_removeButton.Text = "Remove input";
            this.m_removeButton.Click += new System.EventHandler(this.m_removeButton_Click);
            // 
            // m_removeSpace
            // 
            this.m_removeSpace.AutoSize = false;
            this.m_removeSpace.Margin = new System.Windows.Forms.Padding(1, 1, 0, 2);
            this.m_removeSpace.Name = "m_removeSpace";
            this.m_removeSpace.Size = new System.Drawing.Size(23, 22);
            // 
            // CompartmentNodeItemControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.m_toolstrip);
            this.Name = "CompartmentNodeItemControl";
            this.Size = new System.Drawing.Size(257, 27);
            this.m_toolstrip.ResumeLayout(false);
            this.m_toolstrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
