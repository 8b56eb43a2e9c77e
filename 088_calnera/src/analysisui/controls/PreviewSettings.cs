/*
 * Drives a preview-settings panel from an IPreviewSettingsAdapter. Initialize hooks the adapter
 * and the preview-state event, saves the adapter's current values as reset defaults, then calls
 * OnSettingsAdapter_PropertyChanged. That method rebuilds rows 1 to 10 of the table, collapses the
 * rows the adapter does not offer and sets the control's height to the rows it shows. User edits
 * are written back to the adapter, and a counter raised during each rebuild makes the handlers
 * ignore the control changes the rebuild itself makes. A toggle button can hide the "advanced"
 * rows, and the reset button writes the saved defaults back.
 */
using calnera.analysis.core;
using calnera.analysis.preview;
using calnera.analysis.ui;
using calnera.analysisui.settings;
using calnera.objectstore;
using calnera.objectstore.styles;
using BrowserControls;
using static calnera.BrowserUI;
using System;
using System.Linq;
using System.Windows.Forms;

namespace calnera.analysisui.controls
{
    internal partial class PreviewSettings : UserControl
    {
        /// <summary>
        /// Tooltip for the performance row when the adapter works in 2D; the rebuild picks this or
        /// the 3D text from IsWorkingIn2D and puts it on all four performance-row controls.
        /// </summary>
        private const string Accuracy2DTooltip = "Drag the slider to the right to use more planes for the preview\ncalculation and this way improve the accuracy of the preview result.\nFor higher speed drag the slider to the left.";
        private const string Accuracy3DTooltip = "Drag the slider to the right to increase the image resolution used for preview\ncalculation and this way improve the accuracy of the preview result.\nFor higher speed drag the slider to the left or scale down the Preview ROI.";
        /// <summary>
        /// Extra pixels added to the base height; with the 27-pixel header row the rebuild starts
        /// from a height of 29.
        /// </summary>
        private const int SeparatorSize = 2;

        /// <summary>
        /// Source of the adapter and of PreviewState. Initialize swaps it and moves the
        /// PreviewStateChanged subscription to the new instance, so the old instance no longer
        /// sends events here.
        /// </summary>
        private IPreviewSettingsControl m_previewSettings;
        /// <summary>
        /// Adapter whose values the rows show and edit. Every handler checks it for null, because
        /// it stays null until Initialize gets a control that returns an adapter.
        /// </summary>
        private IPreviewSettingsAdapter m_settingsAdapter;
        /// <summary>
        /// Nesting counter, not a flag: the layer and output-style handlers call the rebuild while
        /// it may already be running, and the counter stays above zero until the outermost rebuild
        /// ends.
        /// </summary>
        private int m_updatingUI;

        /// <summary>
        /// Reset defaults. These initial values apply only until Initialize copies the adapter's
        /// values over them. Resettable compares against them and m_resetButton_Click writes them
        /// back.
        /// </summary>
        private double m_defaultAccuracy = 1.0;
        private double m_defaultZProjection;
        private bool m_defaultUseOutputStyle;
        private DynamicColoringOptions m_defaultOutputColor = new DynamicColoringOptions() { Mode = ObjectColoringMode.Fixed };
        private double m_defaultOpacity = 1.0;
        private ObjectVisualization m_defaultDisplayStyle = ObjectVisualization.Image;
        private bool m_defaultShowFilteredParts = true;
        /// <summary>
        /// Whether the user has opened the advanced rows with the toggle button. It is only kept in
        /// this field, and only m_moreSettingsButton_Click flips it.
        /// </summary>
        private bool m_showAdvancedSettings;

        private bool IsUpdatingUI
        {
            get { return m_updatingUI > 0; }
        }

        /// <summary>
        /// After InitializeComponent, the projection and opacity sliders get PercentConverter, so a
        /// value of 50 is labelled "50 %". The accuracy slider keeps the null converter the
        /// designer gave it.
        /// </summary>
        public PreviewSettings()
        {
            InitializeComponent();

            m_projectionSlider.ValueToLabelConversion = new PercentConverter();
            m_opacitySlider.ValueToLabelConversion = new PercentConverter();

            // Normal, hot and pushed images for both toggle states: the "more" set for the normal
            // state and the "less" set for the toggled state. The hot and pushed images are built
            // from each normal image.
            m_moreSettingsButton.ImageNormal = Resources.OperationPartResources.more_wide;
            m_moreSettingsButton.ImageHot = ImageButton.CreateImageHot(m_moreSettingsButton.ImageNormal);
            m_moreSettingsButton.ImagePushed = ImageButton.CreateImagePushed(m_moreSettingsButton.ImageNormal);
            m_moreSettingsButton.ImageNormal2 = Resources.OperationPartResources.less_wide;
            m_moreSettingsButton.ImageHot2 = ImageButton.CreateImageHot(m_moreSettingsButton.ImageNormal2);
            m_moreSettingsButton.ImagePushed2 = ImageButton.CreateImagePushed(m_moreSettingsButton.ImageNormal2);

            // Keeps the toolstrip's background the same as the control's. OnBackColorChanged
            // repeats this whenever BackColor changes later.
            m_ts.BackColor = this.BackColor;
            m_ts.Renderer = new CleanToolStripRenderer();
        }

        protected override void OnBackColorChanged(EventArgs e)
        {
            base.OnBackColorChanged(e);

            m_ts.BackColor = this.BackColor;
        }

        /// <summary>
        /// False when no settings control has been given. Otherwise true only while the state is
        /// Active.
        /// </summary>
        public bool PreviewActive
        {
            get
            {
                if (m_previewSettings == null)
                    return false;
                return m_previewSettings.PreviewState == PreviewStates.Active;
            }
        }

        /// <summary>
        /// Accepts any proposed width but always reports the current Height, which the rebuild sets
        /// to the sum of the visible rows.
        /// </summary>
        public override System.Drawing.Size GetPreferredSize(System.Drawing.Size proposedSize)
        {
            return new System.Drawing.Size(proposedSize.Width, this.Height);
        }

        /// <summary>
        /// Can be called again with another control. Both the state-changed and the
        /// adapter/combo-box subscriptions are first removed from the previous objects, so events
        /// are never handled twice. Passing null leaves the control without an adapter, and every
        /// handler then does nothing.
        /// </summary>
        public void Initialize(IPreviewSettingsControl previewSettingsControl, OperationAdapter operationAdapter)
        {
            if (m_previewSettings != null)
                m_previewSettings.PreviewStateChanged -= OnPreviewSettings_PreviewStateChanged;
            m_previewSettings = previewSettingsControl;
            if (m_previewSettings != null)
                m_previewSettings.PreviewStateChanged += OnPreviewSettings_PreviewStateChanged;

            if (m_settingsAdapter != null)
            {
                m_settingsAdapter.PropertyChanged -= OnSettingsAdapter_PropertyChanged;
                // The combo box handler is only hooked while an adapter exists, so layer selection
                // changes are ignored when there is no adapter.
                m_layersComboBox.SelectedIndexChanged -= m_layersComboBox_SelectedIndexChanged;
            }

            m_settingsAdapter = m_previewSettings?.GetPreviewSettingsAdapter();

            if (m_settingsAdapter != null)
            {
                // Remember initial settings to be able to detect changes at a later time.
                m_defaultAccuracy = m_settingsAdapter.Accuracy;
                m_defaultZProjection = m_settingsAdapter.ZProjection;
                m_defaultUseOutputStyle = m_settingsAdapter.UseOutputStyle;
                m_defaultOutputColor = m_settingsAdapter.OutputColor;
                m_defaultOpacity = m_settingsAdapter.Opacity;
                m_defaultDisplayStyle = m_settingsAdapter.DisplayStyle;
                m_defaultShowFilteredParts = m_settingsAdapter.ShowFilteredParts;

                // Subscriptions are made after the defaults are saved, so the saved values are the
                // ones the adapter had when Initialize was called.
                m_settingsAdapter.PropertyChanged += OnSettingsAdapter_PropertyChanged;
                m_layersComboBox.SelectedIndexChanged += m_layersComboBox_SelectedIndexChanged;

                Visible = m_previewSettings.PreviewState == PreviewStates.Active;
                // An empty property name forces a full rebuild of all rows, the same call the
                // toggle button uses.
                OnSettingsAdapter_PropertyChanged(null, new System.ComponentModel.PropertyChangedEventArgs(string.Empty));
            }
        }

        // Adjust visibility and current settings to new settings.
        private void OnSettingsAdapter_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Raising the counter before any control is touched makes every control handler a
            // no-op while values such as slider positions and the combo box's items are set in
            // code. The finally block lowers it again even if the adapter throws.
            ++m_updatingUI;
            try
            {
                // Cleared on every rebuild, even when the layer row ends up hidden. Clearing can
                // change the selection, which is ignored here because the counter is raised.
                m_layersComboBox.Items.Clear();

                int rowHeight = 27;
                int panelHeight = rowHeight + SeparatorSize;
                // Row 0 holds the header label and the toolstrip and is never resized. The index
                // then walks rows 1 to 10 in the same order as the designer's rows, so each branch
                // below must advance it exactly once per row it owns, shown or collapsed.
                int index = 1;

                // accuracy
                if (m_settingsAdapter.HasAccuracy)
                {
                    // The adapter's 0..1 value becomes a percentage, truncated and then clamped:
                    // 0.555 gives 55, 1.2 gives 100 and -0.3 gives 0.
                    m_accuracySlider.Value = Math.Min(Math.Max((int)(m_settingsAdapter.Accuracy * 100), 0), 100);
                    string tooltip = m_settingsAdapter.IsWorkingIn2D ? Accuracy2DTooltip : Accuracy3DTooltip;
                    m_tooltip.SetToolTip(m_performanceLabel, tooltip);
                    m_tooltip.SetToolTip(m_speedLabel, tooltip);
                    m_tooltip.SetToolTip(m_accuracyLabel, tooltip);
                    m_tooltip.SetToolTip(m_accuracySlider, tooltip);
                    m_performanceLabel.Visible = true;
                    m_speedLabel.Visible = true;
                    m_accuracyLabel.Visible = true;
                    m_accuracySlider.Visible = true;
                    m_layout.RowStyles[index++].Height = 20;  // performance label and accuracy slider have different row sizes, but same table row
                    m_layout.RowStyles[index++].Height = rowHeight;
                    // The accuracy block uses two table rows, 20 + 27 = 47 pixels. With only
                    // accuracy and Z projection offered, the height is 29 + 47 + 27 = 103.
                    panelHeight += 20 + rowHeight;
                }
                else
                {
                    m_performanceLabel.Visible = false;
                    m_speedLabel.Visible = false;
                    m_accuracyLabel.Visible = false;
                    m_accuracySlider.Visible = false;
                    m_layout.RowStyles[index++].Height = 0;
                    m_layout.RowStyles[index++].Height = 0;
                }

                // z projection
                if (m_settingsAdapter.HasZProjection)
                {
                    // Clamped while still a double and then truncated, so 0.5 gives 50 and any
                    // value above 1 gives 100.
                    m_projectionSlider.Value = (int)Math.Min(Math.Max(m_settingsAdapter.ZProjection * 100.0, 0.0), 100.0);
                    // Reads Accuracy even when the adapter has no accuracy setting. Z projection
                    // is disabled, though still shown, when accuracy is 0 or less.
                    bool isZProjectionEnabled = m_settingsAdapter.Accuracy > 0;
                    m_projectionLabel.Visible = true;
                    m_projectionSlider.Visible = true;
                    m_projectionLabel.Enabled = isZProjectionEnabled;
                    m_projectionSlider.Enabled = isZProjectionEnabled;
                    m_layout.RowStyles[index++].Height = rowHeight;
                    panelHeight += rowHeight;
                }
                else
                {
                    m_projectionLabel.Visible = false;
                    m_projectionSlider.Visible = false;
                    m_layout.RowStyles[index++].Height = 0;
                }

                // layers
                var layers = m_settingsAdapter.Layers;
                // A single layer is not worth a choice, so the row appears only with two or more
                // layers.
                if (layers != null && layers.Length > 1)
                {
                    m_layersComboBox.Items.AddRange(layers);
                    // Setting SelectedItem here does not write back to the adapter, because the
                    // counter is raised.
                    m_layersComboBox.SelectedItem = m_settingsAdapter.ActiveLayer;
                    m_layersLabel.Visible = true;
                    m_layersComboBox.Visible = true;
                    m_layout.RowStyles[index++].Height = rowHeight;
                    panelHeight += rowHeight;
                }
                else
                {
                    m_layersLabel.Visible = false;
                    m_layersComboBox.Visible = false;
                    m_layout.RowStyles[index++].Height = 0;
                }

                // Determine "normal" and "advanced" settings to see if the toggle button should be displayed.
                var normalSettingsCount = DetermineNormalSettingsCount();
                var advancedSettingsCount = DetermineAdvancedSettingsCount();

                // If the number of advanced settings is only "1" the settings are not really advanced,
                // but displayed in the default section. Should be very rare anyway.
                var toggleHidden = (normalSettingsCount + advancedSettingsCount) <= 3 || advancedSettingsCount == 1;

                // Display advanced settings if they're available either by
                // clicking the toggle button or if space is not constrained anyway.
                var displayAdvancedSettings = toggleHidden || m_showAdvancedSettings;

                // Advanced settings are visible if output style is disabled.
                var isAdvancedSettingsAvailable = !m_settingsAdapter.HasUseOutputStyle || !m_settingsAdapter.UseOutputStyle;

                // use style for preview
                if (m_settingsAdapter.HasUseOutputStyle && displayAdvancedSettings)
                {
                    m_useOutputStyleCheckBox.Checked = m_settingsAdapter.UseOutputStyle;
                    m_useOutputStyleCheckBox.Visible = true;
                    m_layout.RowStyles[index++].Height = rowHeight;
                    panelHeight += rowHeight;
                }
                else
                {
                    m_useOutputStyleCheckBox.Visible = false;
                    m_layout.RowStyles[index++].Height = 0;
                }

                // color
                if (m_settingsAdapter.HasOutputColor && displayAdvancedSettings)
                {
                    // Refreshes the swatch image and mode text before the row is shown.
                    UpdateColorButton();
                    m_colorLabel.Visible = true;
                    m_colorLabel.Enabled = isAdvancedSettingsAvailable;
                    m_colorButton.Visible = true;
                    m_colorButton.Enabled = isAdvancedSettingsAvailable;
                    // The help icon next to the color mode is shown only when the adapter asks for
                    // the multiple-colors warning.
                    m_colorInfo.Visible = m_settingsAdapter.ShowMultipleOutputColorsWarning;
                    m_layout.RowStyles[index++].Height = rowHeight;
                    panelHeight += rowHeight;
                }
                else
                {
                    m_colorLabel.Visible = false;
                    m_colorButton.Visible = false;
                    m_colorInfo.Visible = false;
                    m_layout.RowStyles[index++].Height = 0;
                }

                // display style
                if (m_settingsAdapter.HasDisplayStyle && displayAdvancedSettings)
                {
                    // Maps adapter values to the designer's segments: Contour to 0 ("Cone"), Image
                    // to 1 ("Approximation"), Outline to 2 ("Skeleton"). Any other value leaves
                    // the previous selection unchanged. The selection handler applies the reverse
                    // mapping.
                    switch (m_settingsAdapter.DisplayStyle)
                    {
                        case ObjectVisualization.Outline:
                            m_displayStyleSegmentedControl.SelectedIndex = 2;
                            break;
                        case ObjectVisualization.Image:
                            m_displayStyleSegmentedControl.SelectedIndex = 1;
                            break;
                        case ObjectVisualization.Contour:
                            m_displayStyleSegmentedControl.SelectedIndex = 0;
                            break;
                    }
                    m_displayStyleLabel.Visible = true;
                    m_displayStyleLabel.Enabled = isAdvancedSettingsAvailable;
                    m_displayStyleSegmentedControl.Visible = true;
                    m_displayStyleSegmentedControl.Enabled = isAdvancedSettingsAvailable;
                    m_layout.RowStyles[index++].Height = rowHeight;
                    panelHeight += rowHeight;
                }
                else
                {
                    m_displayStyleLabel.Visible = false;
                    m_displayStyleSegmentedControl.Visible = false;
                    m_layout.RowStyles[index++].Height = 0;
                }

                // opacity
                if (m_settingsAdapter.HasOpacity && displayAdvancedSettings)
                {
                    // Opacity depends on the isAdvancedSettingsAvailable, but is also disabled when the
                    // finally determined DisplayStyle is something else than Contour.
                    bool opacityEnabled =
                        isAdvancedSettingsAvailable &&
                        (!m_settingsAdapter.HasDisplayStyle ||
                         m_settingsAdapter.DisplayStyle == ObjectVisualization.Contour);

                    // Same 0..1 to percentage truncation and clamping as accuracy: an opacity of
                    // 0.75 puts the slider at 75.
                    m_opacitySlider.Value = Math.Min(Math.Max((int)(m_settingsAdapter.Opacity * 100), 0), 100);
                    m_opacityLabel.Visible = true;
                    m_opacityLabel.Enabled = opacityEnabled;
                    m_opacitySlider.Visible = true;
                    m_opacitySlider.Enabled = opacityEnabled;
                    m_layout.RowStyles[index++].Height = rowHeight;
                    panelHeight += rowHeight;
                }
                else
                {
                    m_opacityLabel.Visible = false;
                    m_opacitySlider.Visible = false;
                    m_layout.RowStyles[index++].Height = 0;
                }

                // show filtered parts
                if (m_settingsAdapter.HasShowFilteredParts && displayAdvancedSettings)
                {
                    m_showFilteredCheckBox.Checked = m_settingsAdapter.ShowFilteredParts;
                    m_showFilteredCheckBox.Visible = true;
                    m_layout.RowStyles[index++].Height = rowHeight;
                    panelHeight += rowHeight;
                }
                else
                {
                    m_showFilteredCheckBox.Visible = false;
                    m_layout.RowStyles[index++].Height = 0;
                }

                // show/hide advanced preview settings button
                if (!toggleHidden)
                {
                    // The toggle button has AutoToggle off, so its pushed state and tooltip are
                    // set here from m_showAdvancedSettings on every rebuild.
                    if (m_showAdvancedSettings)
                    {
                        m_tooltip.SetToolTip(m_moreSettingsButton, "Hide advanced settings");
                    }
                    else
                    {
                        m_tooltip.SetToolTip(m_moreSettingsButton, "Show advanced settings");
                    }

                    m_moreSettingsButton.ToggleState =
                        m_showAdvancedSettings
                            ? ToggleButtonState.Toggled
                            : ToggleButtonState.Normal;
                    m_moreSettingsButton.Visible = true;
                    m_layout.RowStyles[index++].Height = rowHeight;
                    panelHeight += rowHeight;
                }
                else
                {
                    m_moreSettingsButton.Visible = false;
                    m_layout.RowStyles[index++].Height = 0;
                }

                // Computed after the rows are updated, because Resettable checks whether the layer
                // combo box is visible.
                m_resetButton.Enabled = Resettable();

                // The fixed sentence is always shown; the adapter's own layer tooltip, if any, is
                // added on the next line.
                string layersTooltip = "Select a layer to investigate results of different stages of the operation.\n" + (m_settingsAdapter.LayersTooltip ?? string.Empty);
                m_tooltip.SetToolTip(m_layersLabel, layersTooltip);
                m_tooltip.SetToolTip(m_layersComboBox, layersTooltip);

                // Setting Height here is what GetPreferredSize later reports.
                Height = panelHeight;
            }
            finally
            {
                --m_updatingUI;
            }
        }

        /// <summary>
        /// Counts the settings shown in the normal section: accuracy, Z projection and a layer
        /// choice. A layer list counts only with more than one entry, matching the rebuild's rule
        /// for showing the row.
        /// </summary>
        int DetermineNormalSettingsCount()
        {
            int visible = 0;
            if (m_settingsAdapter.HasAccuracy)
                ++visible;
            if (m_settingsAdapter.HasZProjection)
                ++visible;
            var layers = m_settingsAdapter.Layers;
            if (layers != null && layers.Length > 1)
                ++visible;
            return visible;
        }

        /// <summary>
        /// Counts every advanced setting the adapter offers, whether or not it is currently shown.
        /// This count drives the toggle rule.
        /// </summary>
        int DetermineAdvancedSettingsCount()
        {
            int visible = 0;
            if (m_settingsAdapter.HasUseOutputStyle)
                ++visible;
            if (m_settingsAdapter.HasOutputColor)
                ++visible;
            if (m_settingsAdapter.HasOpacity)
                ++visible;
            if (m_settingsAdapter.HasDisplayStyle)
                ++visible;
            if (m_settingsAdapter.HasShowFilteredParts)
                ++visible;
            return visible;
        }

        // Update button image and mode description depending on the current mode
        void UpdateColorButton()
        {
            // The previous swatch image is disposed before it is replaced, so each call gets a new
            // image from GetObjectColorAndLabel and does not keep the old one.
            m_colorButton.Image?.Dispose();
            (System.Drawing.Image image, string name) = m_settingsAdapter.OutputColor.Mode.GetObjectColorAndLabel(m_settingsAdapter.OutputColor.FixedColor);
            m_colorButton.Image = image;
            m_colorMode.Text = name;
        }

        /// <summary>
        /// True as soon as any adapter value differs from the defaults saved in Initialize. The
        /// default layer is taken to be the last entry in Layers, and the layer is compared only
        /// while its combo box is visible.
        /// </summary>
        private bool Resettable()
        {
            if (m_settingsAdapter == null)
                return false;

            if (m_layersComboBox.Visible && m_settingsAdapter.Layers != null && m_settingsAdapter.ActiveLayer != m_settingsAdapter.Layers.LastOrDefault())
                return true;
            if (m_settingsAdapter.Accuracy != m_defaultAccuracy)
                return true;
            if (m_settingsAdapter.ZProjection != m_defaultZProjection)
                return true;
            if (m_settingsAdapter.UseOutputStyle != m_defaultUseOutputStyle)
                return true;
            if (m_settingsAdapter.OutputColor != m_defaultOutputColor)
                return true;
            if (m_settingsAdapter.Opacity != m_defaultOpacity)
                return true;
            if (m_settingsAdapter.DisplayStyle != m_defaultDisplayStyle)
                return true;
            if (m_settingsAdapter.ShowFilteredParts != m_defaultShowFilteredParts)
                return true;
            return false;
        }

        /// <summary>
        /// Only switches visibility with the preview state. The rows are not rebuilt here.
        /// </summary>
        private void OnPreviewSettings_PreviewStateChanged(object sender, EventArgs e)
        {
            if (!IsUpdatingUI && m_settingsAdapter != null)
            {
                Visible = m_previewSettings.PreviewState == PreviewStates.Active;
            }
        }

        /// <summary>
        /// The layer is written and then a rebuild is run directly, so the reset button's enabled
        /// state follows the new layer. If SelectedItem is not a string, ActiveLayer becomes null.
        /// </summary>
        private void m_layersComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!IsUpdatingUI && m_settingsAdapter != null)
            {
                m_settingsAdapter.ActiveLayer = m_layersComboBox.SelectedItem as string;
                OnSettingsAdapter_PropertyChanged(sender, new System.ComponentModel.PropertyChangedEventArgs(nameof(IPreviewSettingsAdapter.ActiveLayer)));
            }
        }

        /// <summary>
        /// Writes slider value / 100, so 37 becomes 0.37. Unlike the layer and output-style
        /// handlers, this handler does not run the rebuild itself, so for example Z projection
        /// being enabled is not re-evaluated here.
        /// </summary>
        private void m_accuracySlider_ValueChanged(object sender, EventArgs e)
        {
            if (!IsUpdatingUI && m_settingsAdapter != null)
            {
                m_settingsAdapter.Accuracy = m_accuracySlider.Value / 100.0;
            }
        }

        /// <summary>
        /// Hooked to both ValueChanging and ValueChanged in the designer, so Z projection is
        /// updated while dragging and again when the drag ends.
        /// </summary>
        private void m_projectionSlider_ValueChanging(object sender, EventArgs e)
        {
            if (!IsUpdatingUI && m_settingsAdapter != null)
            {
                m_settingsAdapter.ZProjection = m_projectionSlider.Value / 100.0;
            }
        }

        /// <summary>
        /// A rebuild follows because this checkbox enables or disables the color, display-style and
        /// opacity rows.
        /// </summary>
        private void m_useOutputStyleCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (!IsUpdatingUI && m_settingsAdapter != null)
            {
                m_settingsAdapter.UseOutputStyle = m_useOutputStyleCheckBox.Checked;
                OnSettingsAdapter_PropertyChanged(sender, new System.ComponentModel.PropertyChangedEventArgs(nameof(IPreviewSettingsAdapter.UseOutputStyle)));
            }
        }

        private void m_colorButton_Click(object sender, EventArgs e)
        {
            // Requires HasOutputColor, so the color dialog opens only when the adapter offers an
            // output color.
            if (!IsUpdatingUI && m_settingsAdapter != null && m_settingsAdapter.HasOutputColor)
            {
                // Custom colors in the dialog come from a recent-colors store under the key
                // "ObjectColors" with 16 entries. They are saved back only when the dialog is
                // closed with OK.
                var dialog = new ColorChooserDialog(ExperimentObjectColors.GetDialogColors(30));
                var recentSetup = new calnera.browser.util.RecentColorSetup("ObjectColors", 16);
                dialog.CustomColors = recentSetup.RecentColors.ToArray();

                ColorChooserOptions options = ColorChooserOptions.Fixed | ColorChooserOptions.Random;
                // The nuclei-color choice is offered only when the active layer's type counts as a
                // neuron.
                if (m_settingsAdapter.ActiveLayerType.IsNeuron())
                {
                    options |= ColorChooserOptions.NucleiColor;
                }

                var ccolorMode = ToColorChooserOption(m_settingsAdapter.OutputColor.Mode);
                dialog.SetObjectColor(ccolorMode, options, System.Drawing.Color.FromArgb(m_settingsAdapter.OutputColor.FixedColor));
                dialog.StartPosition = FormStartPosition.CenterParent;

                if (WindowManager.showDialog(dialog) == DialogResult.OK)
                {
                    recentSetup.RecentColors = dialog.CustomColors;

                    // A new options object replaces the adapter's OutputColor instead of changing
                    // the old one. The swatch is then refreshed directly, because no rebuild is
                    // run here.
                    m_settingsAdapter.OutputColor = new DynamicColoringOptions()
                    {
                        Mode = FromColorChooserOption(dialog.ObjectColorMode),
                        FixedColor = dialog.ObjectColor.ToArgb()
                    };
                    UpdateColorButton();
                }
            }
        }

        /// <summary>
        /// Soma corresponds to the dialog's NucleiColor. Any mode not listed shows as NoneSelected
        /// in the dialog.
        /// </summary>
        private ColorChooserOptions ToColorChooserOption(ObjectColoringMode mode)
        {
            switch (mode)
            {
                case ObjectColoringMode.OperationChannelOnly:
                    return ColorChooserOptions.OperationChannelOnly;
                case ObjectColoringMode.Fixed:
                    return ColorChooserOptions.Fixed;
                case ObjectColoringMode.Random:
                    return ColorChooserOptions.Random;
                case ObjectColoringMode.Channel:
                    return ColorChooserOptions.Channel;
                case ObjectColoringMode.Soma:
                    return ColorChooserOptions.NucleiColor;
                default:
                    return ColorChooserOptions.NoneSelected;
            }
        }

        /// <summary>
        /// The reverse mapping has no Fixed case: Fixed, NoneSelected and any other option all come
        /// back as ObjectColoringMode.Fixed.
        /// </summary>
        private ObjectColoringMode FromColorChooserOption(ColorChooserOptions mode)
        {
            switch (mode)
            {
                case ColorChooserOptions.OperationChannelOnly:
                    return ObjectColoringMode.OperationChannelOnly;
                case ColorChooserOptions.Random:
                    return ObjectColoringMode.Random;
                case ColorChooserOptions.Channel:
                    return ObjectColoringMode.Channel;
                case ColorChooserOptions.NucleiColor:
                    return ObjectColoringMode.Soma;
                default:
                    return ObjectColoringMode.Fixed;
            }
        }

        /// <summary>
        /// Like the projection slider, this handler runs on both ValueChanging and ValueChanged. It
        /// also requires HasOpacity before writing Opacity.
        /// </summary>
        private void m_opacitySlider_ValueChanging(object sender, EventArgs e)
        {
            if (!IsUpdatingUI && m_settingsAdapter != null && m_settingsAdapter.HasOpacity)
            {
                m_settingsAdapter.Opacity = m_opacitySlider.Value / 100.0;
            }
        }

        private void m_displayStyleSegmentedControl_SelectionChanged(BrowserControls.SegmentedControl.SegmentedControl sender, BrowserControls.SegmentedControl.SelectionChangedEventArgs args)
        {
            if (!IsUpdatingUI && m_settingsAdapter != null)
            {
                // Indices outside 0 to 2 leave DisplayStyle unchanged. The rebuild that would
                // re-evaluate whether opacity is enabled is not run here.
                switch (m_displayStyleSegmentedControl.SelectedIndex)
                {
                    case 0:
                        m_settingsAdapter.DisplayStyle = ObjectVisualization.Contour;
                        break;
                    case 1:
                        m_settingsAdapter.DisplayStyle = ObjectVisualization.Image;
                        break;
                    case 2:
                        m_settingsAdapter.DisplayStyle = ObjectVisualization.Outline;
                        break;
                }
            }
        }

        private void m_showFilteredCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (!IsUpdatingUI && m_settingsAdapter != null)
            {
                m_settingsAdapter.ShowFilteredParts = m_showFilteredCheckBox.Checked;
            }
        }

        /// <summary>
        /// Runs even without an adapter; the flag is flipped first so that the rebuild draws the
        /// new state of the toggle and the advanced rows.
        /// </summary>
        private void m_moreSettingsButton_Click(object sender, EventArgs e)
        {
            m_showAdvancedSettings = !m_showAdvancedSettings;
            OnSettingsAdapter_PropertyChanged(sender, new System.ComponentModel.PropertyChangedEventArgs(string.Empty));
        }

        private void m_resetButton_Click(object sender, EventArgs e)
        {
            // The active layer returns to the last entry of Layers, or to null when there are no
            // layers. Each default is then written through the adapter's setters, and the rows are
            // not rebuilt here directly.
            m_settingsAdapter.ActiveLayer = m_settingsAdapter.Layers?.LastOrDefault();
            m_settingsAdapter.Accuracy = m_defaultAccuracy;
            m_settingsAdapter.ZProjection = m_defaultZProjection;
            m_settingsAdapter.UseOutputStyle = m_defaultUseOutputStyle;
            m_settingsAdapter.OutputColor = m_defaultOutputColor;
            m_settingsAdapter.Opacity = m_defaultOpacity;
            m_settingsAdapter.DisplayStyle = m_defaultDisplayStyle;
            m_settingsAdapter.ShowFilteredParts = m_defaultShowFilteredParts;
        }

        #region Windows Designer generated code
        protected override void Dispose(bool disposing)
        {
            // components owns the ToolTip created in InitializeComponent, so disposing it releases
            // the tooltip too.
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        // Other Windows Designer generated code in "PreviewSettings.Designer.cs".
        #endregion
    }
}
