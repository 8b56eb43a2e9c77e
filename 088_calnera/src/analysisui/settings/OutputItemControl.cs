/*
 * Shows one output entry as a single row: an optional enable checkbox or spacer, a colour swatch
 * button, an editable name box, and reset and remove buttons. The control is bound to one
 * OutputItemModel for its whole life. The constructor reads every model property once, then
 * OnModelPropertyChanged refreshes only the affected part on each PropertyChanged event. User
 * actions go the other way, writing straight to the model, whose change events then flow back to
 * update the row. Hidden parts are collapsed by setting their width to zero and restored from
 * widths captured after InitializeComponent.
 */
using System.Windows.Forms;
using System;
using calnera.analysis.core;
using System.ComponentModel;
using System.Drawing;
using BrowserControls;
using static calnera.BrowserUI;
using System.Linq;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.browser.util;
using OperationPartResources = calnera.analysisui.Resources.OperationPartResources;

namespace calnera.analysisui.settings
{
    internal partial class OutputItemControl : UserControl
    {
        private bool m_visualizeOptionalAsRemoval;
        /// <summary>
        /// Delegates to the public constructor with checkbox mode and a placeholder channel model
        /// that has empty id and names, Optional state, is active and has no gradient.
        /// </summary>
        private OutputItemControl() : this(new ChannelOutputItemModel(string.Empty, string.Empty, string.Empty, OptionalState.Optional, true, null), false)
        {
        }

        /// <summary>
        /// Fallback widths; the constructor overwrites them with the designer sizes of the
        /// checkbox, colour button and remove button, so collapsed parts can be widened again.
        /// </summary>
        private int m_activeWidth = 15;
        private int m_colorWidth = 23;
        private int m_removeWidth = 23;

        public OutputItemControl(OutputItemModel model, bool visualizeOptionalAsRemoval)
        {
            m_visualizeOptionalAsRemoval = visualizeOptionalAsRemoval;
            this.Model = model ?? throw new ArgumentNullException(nameof(model));

            InitializeComponent();

            // Captured before any Update call, because UpdateActiveState and UpdateColor may set
            // these widths to zero and later restore them from these fields.
            m_activeWidth = m_activeCheckBox.Width;
            m_colorWidth = m_colorButton.Width;
            m_removeWidth = m_removeButton.Width;

            m_ts1.BackColor = this.BackColor;
            m_ts1.Renderer = new CleanToolStripRenderer();
            m_ts2.BackColor = this.BackColor;
            m_ts2.Renderer = new CleanToolStripRenderer();
            // Subscribes before the initial refresh so that later changes are seen; Dispose
            // removes this handler, since otherwise the model would keep a reference to the
            // control.
            this.Model.PropertyChanged += OnModelPropertyChanged;
            UpdateActiveState();
            // Each indent level adds 15 pixels of spacing in the first tool strip, so Indent 2
            // gives a 30-pixel spacer.
            m_space.Width = Model.Indent * 15;
            UpdateColor();
            UpdateText();
            UpdateResetState();
            UpdateErrorIcon();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_outputTextBox.Visible = false;
                components?.Dispose();
                Model.PropertyChanged -= OnModelPropertyChanged;
            }
            base.Dispose(disposing);
        }

        protected override void OnBackColorChanged(EventArgs e)
        {
            base.OnBackColorChanged(e);
            this.m_ts1.BackColor = this.BackColor;
            this.m_ts2.BackColor = this.BackColor;
        }

        public OutputItemModel Model { get; }

        /// <summary>
        /// Maps each model property to the single refresh it affects; names from both derived
        /// models share this switch, and unlisted properties such as IsOptional and
        /// SupportedColorModes are ignored.
        /// </summary>
        private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(OutputItemModel.IsActive):
                case nameof(OutputItemModel.Optional):
                    UpdateActiveState();
                    break;
                case nameof(OutputItemModel.Indent):
                    m_space.Width = Model.Indent * 15;
                    break;
                case nameof(OutputItemModel.Name):
                case nameof(OutputItemModel.OriginalName):
                    UpdateText();
                    // Both name properties drive the reset button, which compares them.
                    UpdateResetState();
                    break;
                case nameof(ChannelOutputItemModel.Gradient):
                case nameof(ObjectTagOutputItemModel.ColorMode):
                case nameof(ObjectTagOutputItemModel.CustomColor):
                    UpdateColor();
                    break;
                case nameof(OutputItemModel.IsValid):
                    UpdateErrorIcon();
                    break;
            }
        }

        /// <summary>
        /// Chooses between two layouts fixed at construction. In removal mode the checkbox column
        /// collapses; Optional shows the remove button, while Fixed shows an empty label of the
        /// same width so that name boxes in mixed rows stay aligned, and None collapses both.
        /// Checkbox mode does the same with the checkbox and its spacer and hides the remove pair.
        /// </summary>
        private void UpdateActiveState()
        {
            if (m_visualizeOptionalAsRemoval)
            {
                m_activeCheckBox.Width = 0;
                m_activeSpace.Width = 0;

                switch (Model.Optional)
                {
                    // Any other state leaves the remove button widths as they were.
                    default:
                        break;

                    case OptionalState.None:
                        m_removeButton.Width = 0;
                        m_removeSpace.Width = 0;
                        break;

                    case OptionalState.Optional:
                        m_removeButton.Width = m_removeWidth;
                        m_removeSpace.Width = 0;
                        break;

                    case OptionalState.Fixed:
                        m_removeButton.Width = 0;
                        m_removeSpace.Width = m_removeWidth;
                        break;
                }
            }
            else
            {
                m_removeButton.Width = 0;
                m_removeSpace.Width = 0;

                switch (Model.Optional)
                {
                    case OptionalState.None:
                        m_activeCheckBox.Width = 0;
                        m_activeSpace.Width = 0;
                        break;

                    case OptionalState.Optional:
                        m_activeCheckBox.Width = m_activeWidth;
                        m_activeSpace.Width = 0;
                        break;

                    case OptionalState.Fixed:
                        m_activeCheckBox.Width = 0;
                        m_activeSpace.Width = m_activeWidth;
                        break;
                }

                // Only checkbox mode mirrors IsActive. Setting Checked can raise CheckedChanged,
                // which writes the same value back; the model's equality check keeps that from
                // looping.
                m_activeCheckBox.Checked = Model.IsActive;
            }
        }

        /// <summary>
        /// Object-tag models get a clickable swatch, and channels with a gradient get a
        /// non-selectable one that also drops its tooltip.
        /// </summary>
        private void UpdateColor()
        {
            // Object-tag models in NONE mode fall through to the last branch and get no
            // colour button, just like channels without a gradient.
            if (Model is ObjectTagOutputItemModel otModel && otModel.ColorMode != calnera.analysis.core.ColorMode.NONE)
            {
                // The previous image is released before it is replaced, because each refresh
                // builds a new image.
                m_colorButton.Image.DisposeImage();

                m_colorButton.Selectable = true;
                m_colorButton.Width = m_colorWidth;
                m_colorButton.Image = otModel.ColorMode.GetObjectColorImage(otModel.CustomColor);
            }
            else if (Model is ChannelOutputItemModel chModel && chModel.Gradient != null)
            {
                m_colorButton.Image.DisposeImage();

                m_colorButton.Selectable = false;
                m_colorButton.Width = m_colorWidth;
                m_colorButton.Image = chModel.Gradient.GetChannelImage();
            }
            else
            {
                m_colorButton.Width = 0;
            }
        }

        /// <summary>
        /// The name box takes the error colour and a different tooltip whenever IsValid is false,
        /// which happens for a null, empty or blank name.
        /// </summary>
        private void UpdateErrorIcon()
        {
            if (Model.IsValid)
            {
                m_outputTextBox.ResetBackColor();
                m_toolTip.SetToolTip(m_outputTextBox, "Output name");
            }
            else
            {
                m_outputTextBox.BackColor = InfoPanel.ErrorBorderColor;
                m_toolTip.SetToolTip(m_outputTextBox, "Invaild output name");
            }
        }

        private void UpdateText()
        {
            m_outputTextBox.Text = Model.Name;
        }

        private void UpdateResetState()
        {
            // Enabled only when the name differs from the generated one. For example, Name "Area
            // 2" with OriginalName "Area" enables it, and clicking reset makes the two equal,
            // which disables it again.
            m_resetButton.Enabled = (Model.Name != Model.OriginalName);
        }

        private void m_activeCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            Model.IsActive = m_activeCheckBox.Checked;
        }

        private void m_removeButton_Click(object sender, EventArgs e)
        {
            // Deactivates rather than deletes; in removal mode the checkbox is hidden, so this
            // button is the only way to switch an Optional output off.
            Model.IsActive = false;
        }

        private void m_colorButton_Click(object sender, EventArgs e)
        {
            if (Model is ObjectTagOutputItemModel model)
            {
                // Returns when no modes are supported, which also keeps Aggregate from running on
                // an empty sequence, where it would throw.
                if (model.SupportedColorModes == null || model.SupportedColorModes.Count() == 0)
                {
                    return;
                }

                var dialog = new ColorChooserDialog(ExperimentObjectColors.GetDialogColors(30));
                var recentSetup = new RecentColorSetup("ObjectColors");
                dialog.CustomColors = recentSetup.RecentColors.ToArray();

                // Limit modes
                var allowedColorChooserOptions = model.SupportedColorModes.Select(ToColorChooserOption).Aggregate((a, b) => a | b);
                var colorChooserOption = ToColorChooserOption(model.ColorMode);

                // The dialog gets the current mode, the union of allowed modes built just above
                // (for example, ORIGINAL and RANDOM give Original | Random), and the current
                // custom colour.
                dialog.SetObjectColor(colorChooserOption, allowedColorChooserOptions, model.CustomColor);

                dialog.StartPosition = FormStartPosition.CenterParent;
                // Only an OK result saves the recent colours and writes back. ColorMode is set
                // before CustomColor, and each value that differs raises its own event, so
                // UpdateColor can run twice.
                if (WindowManager.showDialog(dialog) == DialogResult.OK)
                {
                    recentSetup.RecentColors = dialog.CustomColors;
                    model.ColorMode = FromColorChooserOption(dialog.ObjectColorMode);
                    model.CustomColor = dialog.ObjectColor;
                }
            }
        }

        private void m_outputTextBox_TextSubmitted(object sender, EventArgs e)
        {
            // Setting Name raises both Name and IsValid, which refresh the text, the reset button
            // and the error state.
            Model.Name = m_outputTextBox.Text;
        }

        private static ColorChooserOptions ToColorChooserOption(calnera.analysis.core.ColorMode mode)
        {
            switch (mode)
            {
                case calnera.analysis.core.ColorMode.ORIGINAL:
                    return ColorChooserOptions.Original;
                case calnera.analysis.core.ColorMode.RANDOM:
                    return ColorChooserOptions.Random;
                case calnera.analysis.core.ColorMode.CUSTOM:
                    return ColorChooserOptions.Fixed;
                case calnera.analysis.core.ColorMode.TRACK:
                    return ColorChooserOptions.Track;
                case calnera.analysis.core.ColorMode.BYCOMPONENT:
                    return ColorChooserOptions.ByComponent;
                default:
                    // NONE, MULTICLASS and any unknown mode map to None, which allows no mode in the
                    // dialog.
                    return ColorChooserOptions.None;
            }
        }

        private static calnera.analysis.core.ColorMode FromColorChooserOption(ColorChooserOptions option)
        {
            switch (option)
            {
                case ColorChooserOptions.Original:
                    return calnera.analysis.core.ColorMode.ORIGINAL;
                case ColorChooserOptions.Random:
                    return calnera.analysis.core.ColorMode.RANDOM;
                case ColorChooserOptions.Fixed:
                    return calnera.analysis.core.ColorMode.CUSTOM;
                case ColorChooserOptions.Track:
                    return calnera.analysis.core.ColorMode.TRACK;
                case ColorChooserOptions.ByComponent:
                    return calnera.analysis.core.ColorMode.BYCOMPONENT;
                default:
                    // Unknown dialog modes fall back to ORIGINAL, so the two mappings
                    // round-trip only for the five listed modes.
                    return calnera.analysis.core.ColorMode.ORIGINAL;
            }
        }

        private void m_resetButton_Click(object sender, EventArgs e)
        {
            // Goes through the Name setter, so the usual Name and IsValid events refresh the row.
            Model.Name = Model.OriginalName;
        }
    }
}
