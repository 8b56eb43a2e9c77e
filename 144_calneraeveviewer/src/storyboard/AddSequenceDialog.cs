/*
 * Collects the settings for a new storyboard keyframe sequence: its duration, an optional rotation
 * of the current view (orientation, degrees and direction) and an optional range of time points.
 * The constructor builds and configures the dialog parts and wires their checkbox and value
 * events. It then runs the two toggle handlers once to set the initial enabled states, adds the
 * parts and creates their controls. Each handler ends in CheckStatus, which keeps the duration
 * long enough for the chosen rotation and sets an error status when neither option is checked.
 * OnFinishClicked copies the control values into the KeyFrameSequence returned by Settings.
 */
using BrowserControls;
using BrowserControls.Dialogs;
using calnera.ImageAbstraction;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace calnera.eveviewer.storyboard
{
    /// <summary>
    /// This class defines the dialog used to specify Storyboard
    /// sequence properties, including rotation and time progression.
    /// </summary>
    [DesignerCategory("Generic")]
    internal class AddSequenceDialog : StatusDialog
    {
        // The following indent and spacing values were partly arrived
        // at through experiments using standard controls.
        private const int IndentLeft = 23;
        private const int SpacingTop = 12;
        private NumericUpDownDialogPart m_durationPart;
        private CheckBoxDialogPart m_createRotation;
        private RadioGroupDialogPart m_orientationPart;
        private NumericUpDownDialogPart m_degreesPart;
        private CheckBoxDialogPart m_invertPart;
        private CheckBoxDialogPart m_useFramesPart;
        private SliderRangeDialogPart m_framesPart;
        /// <summary>
        /// Written only by OnFinishClicked; until the dialog is finished, Settings returns this
        /// default-constructed sequence.
        /// </summary>
        private KeyFrameSequence m_properties = new KeyFrameSequence();

        public AddSequenceDialog()
        {
            // Center over the parent window.
            StartPosition = FormStartPosition.CenterParent;

            FormBorderStyle = FormBorderStyle.FixedDialog;

            // The parts generally are created in top-down order.
            // Then you create the controls in ActivePanel layout order.
            m_durationPart = new NumericUpDownDialogPart();
            m_createRotation = new CheckBoxDialogPart();
            m_orientationPart = new RadioGroupDialogPart("Horizontal", "Vertical");
            m_degreesPart = new NumericUpDownDialogPart();
            m_invertPart = new CheckBoxDialogPart();
            m_useFramesPart = new CheckBoxDialogPart();
            m_framesPart = new SliderRangeDialogPart();

            // Configure parts.
            m_durationPart.Name = "Duration (sec)";
            // Duration ranges from 0.01 s to one hour and is shown with two decimals; the default
            // of 10 is set before the handler is attached, so no status check runs for it.
            m_durationPart.NumericUpDown.Minimum = (decimal)0.01;
            m_durationPart.NumericUpDown.Maximum = (decimal)3600;
            m_durationPart.NumericUpDown.Value = 10;
            m_durationPart.NumericUpDown.ValueChanged += this.OnDurationChanged;
            m_durationPart.NumericUpDown.DecimalPlaces = 2;

            m_createRotation.Text = "Create Rotation (current view)";
            m_createRotation.Checked = true;
            m_createRotation.CheckBox.CheckedChanged += this.OnRotationCheckedChanged;
            // Adds extra top margin so the rotation group stands apart from the duration field;
            // the time progression group below gets the same spacing.
            m_createRotation.CheckBox.Margin += new System.Windows.Forms.Padding(0, SpacingTop, 0, 0);

            m_orientationPart.SelectedIndex = 0;
            m_orientationPart.Name = "Orientation";
            SetLeftMargin(m_orientationPart.Label, IndentLeft); // indent

            m_degreesPart.Name = "Degrees"; 
            m_degreesPart.NumericUpDown.Minimum = 1;
            // Degrees range from 1 to 10800, which is up to thirty full turns, and default to one
            // turn.
            m_degreesPart.NumericUpDown.Maximum = 360 * 30;
            m_degreesPart.NumericUpDown.Value = 360;
            // Degree changes also route through OnDurationChanged, because the minimum duration
            // that CheckStatus enforces depends on the angle.
            m_degreesPart.NumericUpDown.ValueChanged += this.OnDurationChanged;
            SetLeftMargin(m_degreesPart.Label, IndentLeft); // indent

            m_invertPart.Text = "Invert Rotation";
            m_invertPart.SeparateLabel = true;
            SetLeftMargin(m_invertPart.CheckBox, 0);
            SetLeftMargin(m_invertPart.Label, IndentLeft); // indent

            m_useFramesPart.Text = "Use Time Progression";
            m_useFramesPart.Checked = false;
            m_useFramesPart.CheckBox.CheckedChanged += this.OnUseFrameCheckedChanged;
            m_useFramesPart.CheckBox.Margin += new System.Windows.Forms.Padding(0, SpacingTop, 0, 0);

            m_framesPart.Name = "Time Points";
            m_framesPart.TextBox.Width = 75;
            m_framesPart.TextBox2.Width = 75;
            SetLeftMargin(m_framesPart.Label, IndentLeft); // indent

            // Initialize states.
            OnUseFrameCheckedChanged(m_framesPart, EventArgs.Empty);
            OnRotationCheckedChanged(m_createRotation, EventArgs.Empty);

            // Add parts (controls are wrapped within the parts).
            AddPart(m_durationPart);
            AddPart(m_createRotation);
            AddPart(m_orientationPart);
            AddPart(m_degreesPart);
            AddPart(m_invertPart);
            AddPart(m_useFramesPart);
            AddPart(m_framesPart);

            // With AutoScaleMode = Font, paddings differently affect cross-platform
            // dialog size, and AutoSize of dialog is not possible, so position and
            // size controls manually or via TableLayoutPanel.
            ClientSize = ApplyAutoScaleDimensions(new Size(450, 350));

            // Set text.
            ActivePanel.Header = "Specify rotation and time progression";
            Text = "Add Keyframe Sequence";
            FinishButtonText = "Add Sequence";

            // Create controls.
            CreatePartControls();
        }

        /// <summary>
        /// Initial the frames dialog from the viewmodel passed.
        /// </summary>
        /// <param name="model">The viewmodel to use.</param>
        public void InitFrames(calnera.browser.StackViewModel model)
        {
            // Without a model or an image, the method returns and leaves the slider and the time
            // progression checkbox untouched.
            if (model == null) return;
            IImage5D image = model.getScope();
            if (image == null) return;
            var sizeT = image.Bounds.SizeT;
            // Passes the one-based range 1 to SizeT together with the current tick shifted to
            // one-based, so tick 4 becomes 5; OnFinishClicked subtracts one again.
            m_framesPart.SetSliderRange(1, sizeT, (int)model.getTick() + 1, sizeT);

            // Time progression is offered only when the image has more than one time point.
            m_useFramesPart.Enabled = sizeT > 1;
        }

        public KeyFrameSequence Settings { get { return m_properties; } }

        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            ContextHelpProvider.ShowHelp(2020);
            // Marks the request handled so it is not passed on after the context help is shown.
            hevent.Handled = true;
        }

        protected override void OnFinishClicked(object sender, EventArgs e)
        {
            // decimal.ToInt32 drops any fractional part, truncating toward zero.
            m_properties.Angle = decimal.ToInt32(m_degreesPart.NumericUpDown.Value);
            m_properties.Duration = decimal.ToDouble(m_durationPart.NumericUpDown.Value);
            // The sequence range should be 0 based, hence subtract one
            m_properties.EndTimepoint = m_framesPart.Slider.RightValue - 1;
            m_properties.HasTimeProgression = m_useFramesPart.Checked;
            // Index 0 is the first radio option created in the constructor, Horizontal; any other
            // index maps to Vertical. With rotation unchecked, the orientation is ignored.
            if (!m_createRotation.Checked)
                m_properties.Rotation = KeyFrameSequenceRotation.None;
            else
                m_properties.Rotation = m_orientationPart.SelectedIndex == 0 ?
                    KeyFrameSequenceRotation.Horizontal :
                    KeyFrameSequenceRotation.Vertical;
            // The sequence range should be 0 based, hence subtract one
            m_properties.StartTimepoint = m_framesPart.Slider.LeftValue - 1;
            // Inversion is expressed only as a negative angle, so 360 becomes -360. It runs after
            // Angle is set so the sign is not overwritten.
            if (m_invertPart.Checked)
                m_properties.Angle = -m_properties.Angle;


            base.OnFinishClicked(sender, e);
        }

        private void OnRotationCheckedChanged(object sender, EventArgs e)
        {
            // Orientation, degrees and invert only matter while rotation is on, so their enabled
            // state follows the checkbox.
            bool on = m_createRotation.Checked;
            m_orientationPart.Enabled = on;
            m_degreesPart.Enabled = on;
            m_invertPart.Enabled = on;
            
            CheckStatus();
        }

        private void OnDurationChanged(object sender, EventArgs e)
        {
            CheckStatus();
        }

        private void OnUseFrameCheckedChanged(object sender, EventArgs e)
        {
            m_framesPart.Enabled = m_useFramesPart.Checked;
            CheckStatus();
        }

        private void CheckStatus()
        {
            // check if the rotation duration is long enough to do a rotation, and adjust
            // the duration if it's too small.
            if (m_createRotation.Checked)
            {
                // When the angle needs more time than the duration allows, the duration is raised
                // to that minimum. The assignment fires ValueChanged, which re-enters CheckStatus
                // once; on that pass the duration already meets the minimum, so nothing changes
                // again.
                var minimumRotationDuration = KeyFrameSequence.GetMinimumRotationDuration(m_degreesPart.IntValue);
                var setDuration = decimal.ToDouble(m_durationPart.Value);
                if (minimumRotationDuration > setDuration)
                    m_durationPart.NumericUpDown.Value = (decimal)minimumRotationDuration;
            }

            // A sequence needs rotation, time progression or both; assigning null clears the error
            // as soon as either is checked.
            if (m_createRotation.Checked == false && m_useFramesPart.Checked == false)
                WorstStatus = Status.Error("Specify a rotation or time progression or both to create a keyframe sequence.");
            else
                WorstStatus = null;
        }

        private void SetLeftMargin(System.Windows.Forms.Control control, int left)
        {
            // Margin is a Padding struct, so it is copied, changed and assigned back; setting
            // control.Margin.Left directly would not compile.
            var m = control.Margin;
            m.Left = left;
            control.Margin = m;
        }
    }
}
