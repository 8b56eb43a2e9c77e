/*
 * Shows a property whose value is a list of selected options as a WinForms row, with one item
 * control per selected option up to MaximumNumberOfVisibleOptions, a "more" panel with a selection
 * dialog for the rest, an add button and a "none available" label. The constructor builds the
 * extra label and button, PerformInitialization pulls the first state from the model, and
 * HandlePropertyChanged sends later model notifications to the matching Update methods. The
 * model's SelectedTypedOptions collection is the shared state: the add button, the remove buttons
 * and the dialog all write to it, and UpdateInputsInModel matches the item controls to it, reusing
 * controls whose item model is still selected. After every update the enabled state of the
 * content, the more panel and the add button is set again from ContentEnabled.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using calnera.analysis.core;
using calnera.analysis.ui.wpf;
using calnera.analysis.utils;
using calnera.analysisui.preferences;
using calnera.analysisui.Resources;
using calnera.analysisui.settings;
using BrowserControls;
using calnera.analysis.ui.wpf.collections;
using calnera.analysis.ui.wpf.deprecated;
using calnera.analysis.ui.wpf.deprecated.propertyui;
using calnera.browser;

namespace calnera.vision.ui.wpf.deprecated
{
    public class MultipleOptionsPropertyView<T> : PropertyView
    {
        private Label m_noInputLabel;
        private AddInputButton m_addInputButton;
        /// <summary>
        /// Makes the images for gradient options in GetImage and is disposed in
        /// DisposePropertyView.
        /// </summary>
        private BitmapGenerator m_bitmapGenerator = new BitmapGenerator();

        public MultipleOptionsPropertyModel<T> InputProperty => Property as MultipleOptionsPropertyModel<T>;

        /// <summary>
        /// Zero when UpdateName has hidden the label for an empty name, so a label column sized
        /// from this can collapse.
        /// </summary>
        public override int MinimumLabelWidth => m_propertyLabel.Visible ? IncreaseMinimumLabelWidth(m_propertyLabel.PreferredWidth) : 0;

        /// <summary>
        /// The width is stored as the label's minimum width after DecreaseMinimumLabelWidth, and
        /// the getter reads it back through IncreaseMinimumLabelWidth; a minimum height of 0 leaves
        /// the height free.
        /// </summary>
        public override int LabelWidth
        {
            get
            {
                return IncreaseMinimumLabelWidth(m_propertyLabel.MinimumSize.Width);
            }
            set
            {
                m_propertyLabel.MinimumSize = new Size(DecreaseMinimumLabelWidth(value), 0);
            }
        }


        /// <summary>
        /// Hands the designer-created check boxes to the base class.
        /// </summary>
        protected override CheckBox ActiveStatusCheckBox
        {
            get
            {
                return m_activeStateCheckBox;
            }
        }

        protected override CheckBox ToolCheckBox
        {
            get
            {
                return m_toolCheckBoxButton;
            }
        }

        /// <summary>
        /// InitializeComponent must run first because the content layout panel it creates receives
        /// the extra controls; layout is suspended while they are added.
        /// </summary>
        public MultipleOptionsPropertyView(MultipleOptionsPropertyModel<T> property) : base(property)
        {
            InitializeComponent();
            SuspendLayout();
            m_noInputLabel = new Label();
            m_noInputLabel.Dock = DockStyle.Fill;
            m_noInputLabel.Padding = new Padding(0, 6, 0, 0);
            m_noInputLabel.MinimumSize = new Size(100, 22);
            // InputProperty is the base Property cast to the generic model, so the option type
            // name is read from the same model passed to the base constructor.
            m_noInputLabel.Text = "No " + InputProperty.OptionType + " available";

            m_addInputButton = new AddInputButton();
            m_addInputButton.Dock = DockStyle.Fill;
            m_addInputButton.MinimumSize = new Size(100, 22);
            m_addInputButton.Text = "Add " + InputProperty.OptionType;
            // Rows 0 and 2 of the content layout already hold the item panel and the more panel
            // from InitializeComponent, so the label goes to row 1 and the add button to row 3.
            m_contentLayoutPanel.Controls.Add(m_noInputLabel, 0, 1);
            m_contentLayoutPanel.Controls.Add(m_addInputButton, 0, 3);
            ResumeLayout(false);
            PerformLayout();

            m_addInputButton.Click += m_addInputButton_Click;
        }

        /// <summary>
        /// Releases the generated gradient bitmaps before the base view is torn down.
        /// </summary>
        public override void DisposePropertyView()
        {
            m_bitmapGenerator.Dispose();
            base.DisposePropertyView();
        }

        /// <summary>
        /// UpdateInputsInModel runs before UpdateExistingInputsInModel so that controls it creates
        /// also receive the available option list; UpdateRangeInModel then sets the add button's
        /// visibility, which UpdateInputsInModel does not touch.
        /// </summary>
        protected override void PerformInitialization()
        {
            base.PerformInitialization();
            UpdateName();
            UpdateInputsInModel();
            UpdateExistingInputsInModel();
            UpdateRangeInModel();
            UpdateTooltip();

            m_propertyContent.Enabled = ContentEnabled;
            m_showMorePanel.Enabled = ContentEnabled;
            m_addInputButton.Enabled = ContentEnabled;
        }

        /// <summary>
        /// For an InputIdentifier value the text is the short name alone when it equals the
        /// operation name, or when the item is the latest one and extended names are off;
        /// otherwise, for a short name "A" and operation "Op", it is "A (Op)". Any other value uses
        /// the item's Name.
        /// </summary>
        private string GetInputName(OptionItem<T> item)
        {
            if (item.Value is InputIdentifier inputIdentifier)
            {
                // Extended names are shown whenever the model does not show a latest summary, or
                // when the user preference asks for them.
                bool showExtended = !InputProperty.ShowLatestSummary || AnalysisUIPreferences.ExtendedChannelSelection;
                if (inputIdentifier.ShortName == inputIdentifier.OperationName || (item.IsLatest && !showExtended))
                {
                    return inputIdentifier.ShortName;
                }
                else
                {
                    return inputIdentifier.ShortName + " (" + inputIdentifier.OperationName + ")";
                }
            }
            return item.Name;
        }

        /// <summary>
        /// An invalid item always gets the error icon, even if it is a gradient item; items that
        /// are neither get no image.
        /// </summary>
        private Image GetImage(OptionItem<T> item)
        {
            if (!item.IsValid)
            {
                return OperationPartResources.error_16;
            }

            if (item is IGradientOptionItem gradientOptionItem)
            {
                return m_bitmapGenerator.GetBitmap(gradientOptionItem);
            }

            return null;
        }

        /// <summary>
        /// Each notification name triggers only the updates it affects, but the enabled state is
        /// set again for every notification, including names with no case.
        /// </summary>
        protected override void HandlePropertyChanged(PropertyChangedEventArgs e)
        {
            base.HandlePropertyChanged(e);

            switch (e.PropertyName)
            {
                case nameof(Property.Name):
                    UpdateName();
                    break;
                case nameof(InputProperty.AvailableTypedOptions):
                case nameof(InputProperty.GroupOptions):
                case nameof(InputProperty.ShowLatestSummary):
                    UpdateExistingInputsInModel();
                    break;
                case nameof(InputProperty.CanAddOptions):
                    UpdateRangeInModel();
                    break;
                // A selection change rebuilds the controls first, then sets visibility, and then
                // passes the available options to every control, new ones included.
                case nameof(InputProperty.SelectedTypedOptions):
                    UpdateInputsInModel();
                    UpdateRangeInModel();
                    UpdateExistingInputsInModel();
                    break;
                case nameof(Property.Description):
                    UpdateTooltip();
                    break;
                default:
                    break;
            }

            m_propertyContent.Enabled = ContentEnabled;
            m_showMorePanel.Enabled = ContentEnabled;
            m_addInputButton.Enabled = ContentEnabled;
        }

        private void UpdateName()
        {
            if (string.IsNullOrEmpty(Property.Name))
            {
                m_propertyLabel.Visible = false;
            }
            else
            {
                m_propertyLabel.Visible = true;
                m_propertyLabel.Text = PrepareTextForLabel(Property.Name);
            }
        }

        /// <summary>
        /// Example: with 0 selected and CanAddOptions false, only the "No … available" label shows;
        /// with 0 selected and CanAddOptions true, only the add button shows; with any selected,
        /// the item panel shows.
        /// </summary>
        private void UpdateRangeInModel()
        {
            m_propertyContent.Visible = InputProperty.SelectedTypedOptions.Count > 0;
            m_noInputLabel.Visible = InputProperty.SelectedTypedOptions.Count == 0 && !InputProperty.CanAddOptions;
            m_addInputButton.Visible = InputProperty.CanAddOptions;
        }

        /// <summary>
        /// Only controls currently in the item panel get the list, so controls made later need
        /// another call.
        /// </summary>
        private void UpdateExistingInputsInModel()
        {
            foreach (MultipleOptionsItemControl<T> control in m_propertyContent.Controls.OfType<MultipleOptionsItemControl<T>>())
            {
                control.SetAvailableItems(InputProperty.AvailableTypedOptions, InputProperty.GroupOptions, InputProperty.ShowLatestSummary);
            }
        }

        /// <summary>
        /// Sets the visibility of the item panel and the no-input label, brings the item controls
        /// in line with the first MaximumNumberOfVisibleOptions selected models, refreshes their
        /// text, tooltip, image and removability, and shows or hides the more panel.
        /// </summary>
        private void UpdateInputsInModel()
        {
            m_propertyContent.Visible = InputProperty.SelectedTypedOptions.Count > 0;
            m_noInputLabel.Visible = InputProperty.SelectedTypedOptions.Count == 0 && !InputProperty.CanAddOptions;

            // If the first items have not changed than we don't have to create new objects.
            if (!InputProperty.SelectedTypedOptions
                    .Take(InputProperty.MaximumNumberOfVisibleOptions)
                    .SequenceEqualsAccordingToData(
                        m_propertyContent
                            .Controls.OfType<MultipleOptionsItemControl<T>>()
                            .Select(control => control.SelectedItem)))
            {
                // Maps every selected model, visible or not, to a control still to be found;
                // ToDictionary needs each model to appear only once in the selection.
                var controlForItem = InputProperty.SelectedTypedOptions.ToDictionary(item => item, item => (MultipleOptionsItemControl<T>)null);
                var existingControls = m_propertyContent.Controls.OfType<MultipleOptionsItemControl<T>>().ToArray();

                // The panel is cleared and filled again so that control order follows the
                // selection order, with layout suspended so it is laid out once at the end.
                m_propertyContent.SuspendLayout();
                m_propertyContent.Controls.Clear();
                foreach (var control in existingControls)
                {
                    // A control whose model is still selected is kept for reuse; any other control
                    // is unhooked and disposed.
                    if (controlForItem.ContainsKey(control.SelectedItem))
                    {
                        controlForItem[control.SelectedItem] = control;
                    }
                    else
                    {
                        control.RemoveClicked -= OnInputItemControlRemoveClicked;
                        control.Dispose();
                    }
                }
                foreach (var item in InputProperty.SelectedTypedOptions.Take(InputProperty.MaximumNumberOfVisibleOptions))
                {
                    var control = controlForItem[item] ?? CreateNewControl(item);
                    m_propertyContent.Controls.Add(control);
                }
                m_propertyContent.ResumeLayout();
            }

            // Runs even when no control was replaced, because the names depend on
            // ShowLatestSummary and a user preference, which can change while the selection stays
            // the same.
            foreach (var control in m_propertyContent.Controls.OfType<MultipleOptionsItemControl<T>>())
            {
                control.ButtonText = GetInputName(control.SelectedItem.Item);
                control.ButtonTooltip = Property.Description;
                control.ButtonImage = GetImage(control.SelectedItem.Item);
                control.IsRemovable = control.SelectedItem.CanBeRemoved;
            }
            // Example: 7 selected with a maximum of 5 gives the label "2 more " followed by the
            // option type and "s".
            if (InputProperty.SelectedTypedOptions.Count > InputProperty.MaximumNumberOfVisibleOptions)
            {
                int countDifference = InputProperty.SelectedTypedOptions.Count - InputProperty.MaximumNumberOfVisibleOptions;
                m_showMoreLabel.Text = $"{countDifference} more {InputProperty.OptionType}s";
                m_showMorePanel.Visible = true;
            }
            else
            {
                m_showMorePanel.Visible = false;
            }
        }

        /// <summary>
        /// Picks an option for a new entry: if any available value is a ChannelIdentifier, the
        /// first latest option not yet used; otherwise, or if there is none, the first unused
        /// option; failing that, the first available option when duplicates are allowed; if nothing
        /// is found, the click does nothing.
        /// </summary>
        private void m_addInputButton_Click(object sender, EventArgs e)
        {
            // Values already in use, skipping null models, null items and null values.
            var usedInputs = InputProperty.SelectedTypedOptions.Where(model => model?.Item != null).Select(model => model.Item.Value).Where(x => x != null).Distinct().ToHashSet();
            OptionItem<T> newInput = null;

            if (InputProperty.AvailableTypedOptions.Any(input => input.Value is ChannelIdentifier))
            {
                newInput = InputProperty.AvailableTypedOptions.Where(input => input.IsLatest && !usedInputs.Contains(input.Value)).FirstOrDefault();
            }

            if (newInput == null)
            {
                newInput = InputProperty.AvailableTypedOptions.Where(input => !usedInputs.Contains(input.Value)).FirstOrDefault();
            }

            if (newInput == null && InputProperty.AllowDuplicates)
            {
                newInput = InputProperty.AvailableTypedOptions.FirstOrDefault();
            }

            if (newInput == null)
            {
                return;
            }

            // At or past the visible maximum no control is made; the model gets the entry and the
            // label is updated, e.g. maximum 5 with 5 selected gives 6 and "1 more …".
            if (InputProperty.SelectedTypedOptions.Count >= InputProperty.MaximumNumberOfVisibleOptions)
            {
                InputProperty.SelectedTypedOptions.Add(new OptionItemModel<T> { Item = newInput });
                int countDifference = InputProperty.SelectedTypedOptions.Count - InputProperty.MaximumNumberOfVisibleOptions;
                m_showMoreLabel.Text = $"{countDifference} more {InputProperty.OptionType}s";
                m_showMorePanel.Visible = true;
            }
            else
            {
                // The control is put in the panel before its model joins the selection, so the
                // panel already shows that same model object when the selection changes.
                var control = CreateNewControl(new OptionItemModel<T> { Item = newInput });
                m_propertyContent.Controls.Add(control);
                InputProperty.SelectedTypedOptions.Add(control.SelectedItem);
            }
        }

        /// <summary>
        /// Each control is docked to the bottom and subscribes to RemoveClicked; the handler must
        /// be detached before the control is disposed, as the other methods do.
        /// </summary>
        private MultipleOptionsItemControl<T> CreateNewControl(OptionItemModel<T> item)
        {
            var control = new MultipleOptionsItemControl<T>
            {
                SelectedItem = item,
                Dock = DockStyle.Bottom
            };

            control.RemoveClicked += OnInputItemControlRemoveClicked;
            return control;
        }

        /// <summary>
        /// Removes the control from the panel and its model from the selection, then unhooks and
        /// disposes the control.
        /// </summary>
        private void OnInputItemControlRemoveClicked(object sender, EventArgs e)
        {
            if (sender is MultipleOptionsItemControl<T> control)
            {
                m_propertyContent.Controls.Remove(control);
                InputProperty.SelectedTypedOptions.Remove(control.SelectedItem);
                control.RemoveClicked -= OnInputItemControlRemoveClicked;
                control.Dispose();
            }
        }

        private void UpdateTooltip()
        {
            SetToolTip(m_propertyLabel, Property.Description);
            SetToolTip(m_propertyContent, Property.Description);
            SetToolTip(m_noInputLabel, Property.Description);
            SetToolTip(m_addInputButton, Property.Description);
            foreach (MultipleOptionsItemControl<T> control in m_propertyContent.Controls.OfType<MultipleOptionsItemControl<T>>())
            {
                control.ButtonTooltip = Property.Description;
            }
        }

        /// <summary>
        /// The item panel takes the error border color while the property has errors and goes back
        /// to its default otherwise.
        /// </summary>
        protected override void HandleErrorsChangedCore(object sender, DataErrorsChangedEventArgs e)
        {
            base.HandleErrorsChangedCore(sender, e);
            if (Property.HasErrors)
            {
                m_propertyContent.BackColor = InfoPanel.ErrorBorderColor;
            }
            else
            {
                m_propertyContent.ResetBackColor();
            }
        }

        /// <summary>
        /// Opens a WPF dialog on a copy of the model whose selection is a new collection built from
        /// the current one, so edits stay off the live selection until the dialog returns; the
        /// copy's selection is then written back in every case.
        /// </summary>
        private void m_showMore_click(object sender, EventArgs e)
        {
            var inputProperty = InputProperty;
            var modelForSelection = new MultipleOptionsPropertyModel<T>
            {
                Id = inputProperty.Id,
                AllowDuplicates = inputProperty.AllowDuplicates,
                AvailableTypedOptions = inputProperty.AvailableTypedOptions,
                CanBeDeactivated = inputProperty.CanBeDeactivated,
                Description = inputProperty.Description,
                GroupOptions = inputProperty.GroupOptions,
                IsActive = inputProperty.IsActive,
                IsAdvanced = inputProperty.IsAdvanced,
                IsEnabled = inputProperty.IsEnabled,
                IsVisible = inputProperty.IsVisible,
                MaximumNumberOfOptions = inputProperty.MaximumNumberOfOptions,
                MinimumNumberOfOptions = inputProperty.MinimumNumberOfOptions,
                OptionType = inputProperty.OptionType,
                SelectedTypedOptions = new ObservablePropertyChangeCollection<OptionItemModel<T>>(inputProperty.SelectedTypedOptions),
                ShowLatestSummary = inputProperty.ShowLatestSummary,
            };
            var dialog = new MultipleOptionsPropertyControlDialog("Select " + inputProperty.OptionType + "s");
            System.Windows.FrameworkElement selectionControl;
            // GroupOptions decides between the grouped and the flat selection control.
            if (inputProperty.GroupOptions)
            {
                selectionControl = new GroupedMultipleOptionsPropertyControl();
            }
            else
            {
                selectionControl = new calnera.analysis.ui.wpf.MultipleOptionsPropertyControl();
            }
            selectionControl.DataContext = modelForSelection;
            dialog.Add(selectionControl);
            dialog.ShowDialog(true);
            inputProperty.SelectedTypedOptions = modelForSelection.SelectedTypedOptions;
        }

        /// <summary>
        /// Designer component container, disposed in Dispose when disposing is true.
        /// </summary>
        private IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The outer table has the active check box in column 0, the name label in column 1, the
        /// content table in the stretching column 2, the tool button in column 3, the hidden lock
        /// button in column 4 and a 5-pixel spacer in column 5; the content table spans both outer
        /// rows.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_layoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_contentLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_lockButton = new System.Windows.Forms.Button();
            this.m_toolCheckBoxButton = new System.Windows.Forms.CheckBox();
            this.m_activeStateCheckBox = new System.Windows.Forms.CheckBox();
            this.m_propertyLabel = new System.Windows.Forms.Label();
            this.m_propertyContent = new System.Windows.Forms.Panel();
            this.m_showMorePanel = new System.Windows.Forms.Panel();
            this.m_showMoreLabel = new System.Windows.Forms.Label();
            this.m_showMoreButton = new System.Windows.Forms.CheckBox();
            this.m_layoutPanel.SuspendLayout();
            this.m_contentLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_layoutPanel
            // 
            this.m_layoutPanel.AutoSize = true;
            this.m_layoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_layoutPanel.ColumnCount = 6;
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 5F));
            this.m_layoutPanel.Controls.Add(this.m_lockButton, 4, 0);
            this.m_layoutPanel.Controls.Add(this.m_toolCheckBoxButton, 3, 0);
            this.m_layoutPanel.Controls.Add(this.m_activeStateCheckBox, 0, 0);
            this.m_layoutPanel.Controls.Add(this.m_propertyLabel, 1, 0);
            this.m_layoutPanel.Controls.Add(this.m_contentLayoutPanel, 2, 0);
            this.m_layoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_layoutPanel.Location = new System.Drawing.Point(0, 0);
            this.m_layoutPanel.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.m_layoutPanel.Name = "m_layoutPanel";
            this.m_layoutPanel.RowCount = 2;
            this.m_layoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_layoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_layoutPanel.Size = new System.Drawing.Size(245, 32);
            this.m_layoutPanel.TabIndex = 0;
            // 
            // m_contentLayoutPanel
            // 
            this.m_contentLayoutPanel.AutoSize = true;
            this.m_contentLayoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_contentLayoutPanel.ColumnCount = 1;
            this.m_contentLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_contentLayoutPanel.Controls.Add(this.m_propertyContent, 0, 0);
            this.m_contentLayoutPanel.Controls.Add(this.m_showMorePanel, 0, 2);
            this.m_contentLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_contentLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.m_contentLayoutPanel.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.m_contentLayoutPanel.Name = "m_contentLayoutPanel";
            this.m_contentLayoutPanel.RowCount = 4;
            this.m_layoutPanel.SetRowSpan(this.m_contentLayoutPanel, 2);
            this.m_contentLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_contentLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_contentLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_contentLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_contentLayoutPanel.Size = new System.Drawing.Size(245, 32);
            this.m_contentLayoutPanel.TabIndex = 0;
            // 
            // m_lockButton
            // 
            this.m_lockButton.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_lockButton.Image = global::calnera.analysis.ui.Properties.Resources.Link;
            this.m_lockButton.Location = new System.Drawing.Point(212, 2);
            this.m_lockButton.Margin = new System.Windows.Forms.Padding(0, 2, 2, 3);
            this.m_lockButton.MaximumSize = new System.Drawing.Size(26, 27);
            this.m_lockButton.MinimumSize = new System.Drawing.Size(26, 27);
            this.m_lockButton.Name = "m_lockButton";
            this.m_lockButton.Size = new System.Drawing.Size(26, 27);
            this.m_lockButton.TabIndex = 4;
            this.m_lockButton.UseVisualStyleBackColor = true;
            this.m_lockButton.Visible = false;
            // 
            // m_toolCheckBoxButton
            // 
            this.m_toolCheckBoxButton.Appearance = System.Windows.Forms.Appearance.Button;
            this.m_toolCheckBoxButton.AutoSize = true;
            this.m_toolCheckBoxButton.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_toolCheckBoxButton.Image = global::calnera.analysis.ui.Properties.Resources.intensity_tool_icon_16;
            this.m_toolCheckBoxButton.Location = new System.Drawing.Point(184, 2);
            this.m_toolCheckBoxButton.Margin = new System.Windows.Forms.Padding(0, 2, 2, 3);
            this.m_toolCheckBoxButton.MaximumSize = new System.Drawing.Size(26, 27);
            this.m_toolCheckBoxButton.MinimumSize = new System.Drawing.Size(26, 27);
            this.m_toolCheckBoxButton.Name = "m_toolCheckBoxButton";
            this.m_toolCheckBoxButton.Size = new System.Drawing.Size(26, 27);
            this.m_toolCheckBoxButton.TabIndex = 3;
            this.m_toolCheckBoxButton.UseVisualStyleBackColor = true;
            // 
            // m_activeStateCheckBox
            // 
            this.m_activeStateCheckBox.AutoSize = true;
            this.m_activeStateCheckBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_activeStateCheckBox.Location = new System.Drawing.Point(4, 6);
            this.m_activeStateCheckBox.Margin = new System.Windows.Forms.Padding(4, 6, 0, 3);
            this.m_activeStateCheckBox.MaximumSize = new System.Drawing.Size(19, 0);
            this.m_activeStateCheckBox.Name = "m_activeStateCheckBox";
            this.m_activeStateCheckBox.Padding = new System.Windows.Forms.Padding(4, 0, 0, 0);
            this.m_activeStateCheckBox.Size = new System.Drawing.Size(19, 23);
            this.m_activeStateCheckBox.TabIndex = 0;
            this.m_activeStateCheckBox.UseVisualStyleBackColor = true;
            // 
            // m_propertyLabel
            // 
            this.m_propertyLabel.AutoSize = true;
            this.m_propertyLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_propertyLabel.Location = new System.Drawing.Point(27, 0);
            this.m_propertyLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.m_propertyLabel.Name = "m_propertyLabel";
            this.m_propertyLabel.Padding = new System.Windows.Forms.Padding(0, 10, 0, 0);
            this.m_propertyLabel.Size = new System.Drawing.Size(87, 32);
            this.m_propertyLabel.TabIndex = 1;
            this.m_propertyLabel.Text = "Property Name";
            this.m_propertyLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_propertyContent
            // 
            this.m_propertyContent.AutoSize = true;
            this.m_propertyContent.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_propertyContent.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_propertyContent.Location = new System.Drawing.Point(122, 3);
            this.m_propertyContent.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.m_propertyContent.MinimumSize = new System.Drawing.Size(58, 0);
            this.m_propertyContent.Name = "m_propertyContent";
            this.m_propertyContent.Size = new System.Drawing.Size(58, 26);
            this.m_propertyContent.TabIndex = 5;
            // 
            // m_showMorePanel
            // 
            this.m_showMorePanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_showMorePanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_showMorePanel.MaximumSize = new System.Drawing.Size(0, 27);
            this.m_showMorePanel.Name = "m_showMorePanel";
            this.m_showMorePanel.TabIndex = 5;
            this.m_showMorePanel.Controls.Add(this.m_showMoreLabel);
            this.m_showMorePanel.Controls.Add(this.m_showMoreButton);
            // 
            // m_showMoreLabel
            // 
            this.m_showMoreLabel.AutoSize = true;
            this.m_showMoreLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_showMoreLabel.Name = "m_showMoreLabel";
            this.m_showMoreLabel.Text = "N more options selected";
            // 
            // m_showMoreButton
            // 
            this.m_showMoreButton.Appearance = System.Windows.Forms.Appearance.Button;
            this.m_showMoreButton.AutoSize = true;
            this.m_showMoreButton.Dock = System.Windows.Forms.DockStyle.Right;
            this.m_showMoreButton.Image = global::calnera.analysisui.Resources.OperationPartResources.icon_result_black_16;
            this.m_showMoreButton.Margin = new System.Windows.Forms.Padding(0, 2, 2, 3);
            this.m_showMoreButton.MaximumSize = new System.Drawing.Size(26, 27);
            this.m_showMoreButton.MinimumSize = new System.Drawing.Size(26, 27);
            this.m_showMoreButton.Name = "m_showMoreButton";
            this.m_showMoreButton.Click += new System.EventHandler(this.m_showMore_click);
            // 
            // MultipleOptionsPropertyView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.m_layoutPanel);
            this.Margin = new System.Windows.Forms.Padding(0, 1, 0, 0);
            this.Name = "MultipleOptionsPropertyView";
            this.Size = new System.Drawing.Size(245, 32);
            this.m_contentLayoutPanel.ResumeLayout(false);
            this.m_contentLayoutPanel.PerformLayout();
            this.m_layoutPanel.ResumeLayout(false);
            this.m_layoutPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.TableLayoutPanel m_layoutPanel;
        private System.Windows.Forms.TableLayoutPanel m_contentLayoutPanel;
        private System.Windows.Forms.Label m_propertyLabel;
        private System.Windows.Forms.CheckBox m_activeStateCheckBox;
        private System.Windows.Forms.CheckBox m_toolCheckBoxButton;
        private System.Windows.Forms.Button m_lockButton;
        /// <summary>
        /// Holds only MultipleOptionsItemControl instances, which the other methods find with
        /// OfType.
        /// </summary>
        private System.Windows.Forms.Panel m_propertyContent;
        private System.Windows.Forms.Panel m_showMorePanel;
        private System.Windows.Forms.Label m_showMoreLabel;
        private System.Windows.Forms.CheckBox m_showMoreButton;
    }
}
