/*
 * Lets the user edit one timestamp with a date picker, a time picker and a millisecond spinner,
 * and shows how far the result is from the starting value. FrameDateTime sets the reference time
 * and loads the controls through UpdateUI. Each control change goes through
 * DatePicker_ValueChanged, which builds a local time, converts it to UTC and passes it to
 * SetDelta.
 */
using System;
using System.Windows.Forms;

namespace calnera.browser.Dialogs
{
    public partial class ChangeFrameTimeDialog : Form
    {
        /// <summary>
        /// Reference time set by FrameDateTime; every delta is measured from it. Until the setter
        /// runs it holds the default DateTime.
        /// </summary>
        private DateTime originalDate;
        private DateTime m_currentDateTime;
        private TimeSpan m_deltaTime;
        private bool m_isUpdatingUI;
        private bool m_multipleFramesSelected;

        public ChangeFrameTimeDialog()
        {
            this.InitializeComponent();
            this.m_currentDateTime = System.DateTime.UtcNow;
            this.ResetDelta();
            this.UpdateUI();
        }

        /// <summary>
        /// Assigns originalDate before calling UpdateUI, so the picker events raised during loading
        /// measure against the new reference. The getter returns the UTC value built from the
        /// controls.
        /// </summary>
        public DateTime FrameDateTime { get { return this.m_currentDateTime; } set { this.originalDate = value; this.m_currentDateTime = value; ResetDelta(); this.UpdateUI(); } }

        public TimeSpan Delta {
            get
            {
                // When the reference had to be raised to MinDate for display, this takes that
                // shift back out. Example in UTC: a reference of 1899-12-31 10:00 is shown as
                // 1900-01-01 10:00, so m_deltaTime is one day; adding 1899-12-31 minus 1900-01-01,
                // which is minus one day, gives zero.
                if (this.originalDate < this.m_datePicker.MinDate)
                {
                    return this.m_deltaTime + (this.originalDate.Date-this.m_datePicker.MinDate);
                }
                else
                {
                    return this.m_deltaTime;
                }
            }
        }

        public bool ApplyToAll { get { return this.m_shiftAllCheckBox.Checked; } }

        public bool MultiSelection
        {
            get { return this.m_multipleFramesSelected; }
            set
            {
                this.m_multipleFramesSelected = value;
                // With several time points selected, the box is ticked by default and its text
                // refers to the selection rather than all others.
                this.m_shiftAllCheckBox.Text = this.m_multipleFramesSelected ? "Time-shift all selected time points accordingly." : "Time-shift all other time points accordingly.";
                this.m_shiftAllCheckBox.Checked = this.m_multipleFramesSelected;
            }
        }

        private void UpdateUI()
        {
            this.m_isUpdatingUI = true;
            var adjustedTime = this.m_currentDateTime;
            bool showInfo = true;
            // A value outside the pickers' MinDate/MaxDate range is moved inside it, keeping its
            // time of day, and the user is told once.
            if (adjustedTime.Date < this.m_datePicker.MinDate) {
                adjustedTime = this.m_datePicker.MinDate+ adjustedTime.TimeOfDay;
            }
            else if (adjustedTime > this.m_datePicker.MaxDate)
            {
               adjustedTime = this.m_datePicker.MaxDate.AddDays(-1) + adjustedTime.TimeOfDay;
            }
            else
            {
                showInfo = false;
            }

            if (showInfo) { MessageBox.Show(this, $"Time was adjusted to the displayable range.","Info", MessageBoxButtons.OK, MessageBoxIcon.Information); }
            
            {

                // Each assignment raises DatePicker_ValueChanged, so SetDelta runs between these
                // lines. The finally block clears m_isUpdatingUI even if an assignment throws.
                try
                {
                    this.m_datePicker.Value = adjustedTime.ToLocalTime();
                    this.m_timePicker.Value = adjustedTime.ToLocalTime();
                    this.m_millisecUpDown.Value = adjustedTime.ToLocalTime().Millisecond;
                }
                finally
                {
                    this.UpdateDelta(adjustedTime);
                    this.m_isUpdatingUI = false;
                }
            }
        }

        private void UpdateDelta(DateTime newDate)
        {
            // Does nothing while UpdateUI is loading the controls, and skips values equal to the
            // current one.
            if (this.m_isUpdatingUI) { return; }

            if (newDate != this.m_currentDateTime)
            {
               
                this.SetDelta(newDate);
            }
        }

        private void SetDelta(DateTime newDate)
        {
            this.m_deltaTime = newDate - this.originalDate;
            // The current value is updated even when the delta is zero.
            this.m_currentDateTime = newDate;
            if (this.m_deltaTime != TimeSpan.Zero)
            {
                this.m_deltaLabel.Visible = true;
                this.m_delta.Visible = true;
                // Shown in TimeSpan format; for example, one day and two hours prints as
                // 1.02:00:00.
                this.m_delta.Text = this.Delta.ToString();
            }
            else
            {
                this.ResetDelta();
            }
        }
        private void ResetDelta()
        {
            this.m_deltaLabel.Visible = false;
            this.m_delta.Visible = false;
            this.m_deltaTime = TimeSpan.Zero;
        }


        private void DatePicker_ValueChanged(object sender, EventArgs e)
        {
            var origDate = this.m_datePicker.Value;
            var time = this.m_timePicker.Value;
            var millisec = decimal.ToInt32(this.m_millisecUpDown.Value);

            // Uses only the date part of m_datePicker and the time part of m_timePicker. The
            // result is read as local time and stored as UTC.
            var newDate = new DateTime(origDate.Year, origDate.Month, origDate.Day, time.Hour, time.Minute, time.Second, millisec, DateTimeKind.Local);
            this.SetDelta(newDate.ToUniversalTime());
        }
    }
}
