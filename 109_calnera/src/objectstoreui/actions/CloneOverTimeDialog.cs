/*
 * Dialog for cloning the selected objects over a range of time points. It offers a range slider
 * for the time span and a checkbox, on by default, for creating groups for the clones. The
 * constructor first registers both parts with AddPart, then calls CreatePartControls, and only
 * then sets titles, sizes and button texts. FrameRange and CreateGroups read and write those two
 * parts directly and keep no state of their own.
 */
using System.Drawing;
using System.Windows.Forms;
using calnera.browser;
using calnera.objectstore;
using calnera.objectstore.commands;
using BrowserControls;
using BrowserControls.Dialogs;

namespace calnera.objectstoreui.actions
{
    class CloneOverTimeDialog : StatusDialog
    {
        public CloneOverTimeDialog()
        {
            m_timeSliderPart = new SliderRangeDialogPart()
            {
                Name = "Time:",
            };
            m_timeSliderPart.Slider.TickStyle = TickStyle.None;
            AddPart(m_timeSliderPart);

            m_createGroupCheckboxPart = new CheckBoxDialogPart()
            {
                Text = "Create groups for cloned objects",
                Checked = true,
            };
            // Left margin 20 and top margin 10 indent the checkbox and set it apart from the
            // slider above.
            m_createGroupCheckboxPart.CheckBox.Margin = new Padding(20, 10, 3, 3);
            AddPart(m_createGroupCheckboxPart);

            CreatePartControls();

            Text = "Clone Objects";
            InfoHeader = "Clone objects over time";
            InfoMessage = "Create indentical copies of the selected objects at the given range of time points";

            MinimumSize = new Size(500, 230);
            Size = new Size(500, 230);
            // Setting ClientSize last means this scaled size replaces the fixed Size assigned just
            // above.
            ClientSize = ApplyAutoScaleDimensions(new Size(500, 230));
            InfoPanel.Visible = true;
            StartPosition = FormStartPosition.CenterParent;

            FinishButtonText = "Create Clones";
            CancelButtonText = "Cancel";
        }

        SliderRangeDialogPart m_timeSliderPart;

        CheckBoxDialogPart m_createGroupCheckboxPart;

        public TargetRange FrameRange
        {
            // Subtracts one from each slider value, so a slider at 1 to 10 gives From 0 and To 9.
            get => new()
            {
                From = m_timeSliderPart.Slider.LeftValue - 1,
                To = m_timeSliderPart.Slider.RightValue - 1,
            };
            set => m_timeSliderPart.SetSliderRange(value.From, value.To, value.From, value.To);
        }

        public bool CreateGroups
        {
            get => m_createGroupCheckboxPart.Checked;
            set => m_createGroupCheckboxPart.Checked = value;
        }

        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            ContextHelpProvider.ShowHelp(5013);
            // Marking the event handled keeps the help request from being passed on to parent
            // controls.
            hevent.Handled = true;
        }
    }
}
