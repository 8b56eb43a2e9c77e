using System.Linq;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using BrowserControls;
using BrowserControls.Dialogs;

namespace calnera.eveviewer.storyboard
{
    /// <summary>
    /// Prompts the user to specifiy the desired movie time, and generates new key frame durations to
    /// achieve that time.
    /// </summary>
    [DesignerCategory("Generic")]
    internal class AdjustMovieTimeDialog : StatusDialog
    {
        private NumericUpDownDialogPart m_minutesPart;
        private NumericUpDownDialogPart m_secondsPart;

        /// <summary>
        /// User specified target movie time in miutes.
        /// </summary>
        public int Minutes
        {
            get { return (int)m_minutesPart.Value; }
        }

        /// <summary>
        /// User specified target movie time in seconds.
        /// </summary>
        public int Seconds
        {
            get { return (int)m_secondsPart.Value; }
        }


        /// <summary>
        /// The keyframe list is only read to prefill the current movie length; nothing is changed
        /// here.
        /// </summary>
        public AdjustMovieTimeDialog(KeyFrameList keyframes)
        {
            // Center dialog over the parent window.
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;

            // The parts generally are created in top-down order.
            // Then you create the controls in ActivePanel layout order.
            m_minutesPart = new NumericUpDownDialogPart();
            m_minutesPart.Name = "Minutes:";
            m_minutesPart.NumericUpDown.Minimum = 0;
            m_minutesPart.NumericUpDown.Maximum = 60;
            m_secondsPart = new NumericUpDownDialogPart();
            m_secondsPart.Name = "Seconds:";
            m_secondsPart.NumericUpDown.Minimum = 0;
            // Seconds may go up to 3600, so a whole target length can also be typed as seconds
            // alone.
            m_secondsPart.NumericUpDown.Maximum = 60 * 60;

            // With fewer than two keyframes there is no length to show, so both fields stay at
            // zero.
            if (keyframes.Count >= 2)
            {
                // The prefill takes the minutes and seconds components of the last keyframe's
                // start time, so 1:30 gives 1 and 30. Hours are dropped.
                m_minutesPart.Value = keyframes.Last().StartTime.Minutes;
                m_secondsPart.Value = keyframes.Last().StartTime.Seconds;
            }

            // Add parts (controls are wrapped within the parts).
            AddPart(m_minutesPart);
            AddPart(m_secondsPart);
            
            // With AutoScaleMode = Font, paddings differently affect cross-platform
            // dialog size, and AutoSize of dialog is not possible, so position and
            // size controls manually or via TableLayoutPanel.
            ClientSize = ApplyAutoScaleDimensions(new Size(450, 200));

            // Set text.
            Text = "Set movie time";
            ActivePanel.Header = "Adjust the target movie time";
            ActivePanel.DefaultMessage = "Keyframe durations will be updated to match the specified overall target movie time";
            FinishButtonText = "OK";

            // Create controls.
            CreatePartControls();
        }

    }
}
