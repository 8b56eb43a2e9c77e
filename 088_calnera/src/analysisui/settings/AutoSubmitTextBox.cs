using System;
using System.Windows.Forms;

namespace calnera.analysisui.settings
{
    /// <summary>
    /// A text box that submits its text: on Enter, when it loses the focus, and after the text has
    /// rested unchanged for <see cref="TimeInMilliSecondsForEvent"/> milliseconds.
    /// </summary>
    public class AutoSubmitTextBox : TextBox
    {
        private readonly AutoSubmitter m_submitter;

        public AutoSubmitTextBox()
        {
            m_submitter = new AutoSubmitter(this, () => TextSubmitted?.Invoke(this, EventArgs.Empty));
        }

        public event EventHandler TextSubmitted;

        /// <summary>
        /// Time after the last change of the text before it is submitted; 0 or less submits on
        /// Enter and on leaving only.
        /// </summary>
        public int TimeInMilliSecondsForEvent
        {
            get => m_submitter.Delay;
            set => m_submitter.Delay = value;
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            m_submitter.Changed();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.Enter && !Multiline)
            {
                m_submitter.Submit();
                e.SuppressKeyPress = true;
            }
        }

        protected override void OnLeave(EventArgs e)
        {
            m_submitter.Submit();
            base.OnLeave(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_submitter.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// A combo box whose text is submitted as in <see cref="AutoSubmitTextBox"/>.
    /// </summary>
    public class AutoSubmitComboBox : ComboBox
    {
        private readonly AutoSubmitter m_submitter;

        public AutoSubmitComboBox()
        {
            m_submitter = new AutoSubmitter(this, () => TextSubmitted?.Invoke(this, EventArgs.Empty));
        }

        public event EventHandler TextSubmitted;

        public int TimeInMilliSecondsForEvent
        {
            get => m_submitter.Delay;
            set => m_submitter.Delay = value;
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            m_submitter.Changed();
        }

        protected override void OnSelectionChangeCommitted(EventArgs e)
        {
            base.OnSelectionChangeCommitted(e);
            m_submitter.Submit();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.Enter)
            {
                m_submitter.Submit();
                e.SuppressKeyPress = true;
            }
        }

        protected override void OnLeave(EventArgs e)
        {
            m_submitter.Submit();
            base.OnLeave(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_submitter.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Submits a control's text once per change: after a delay, or at once on request.
    /// </summary>
    internal sealed class AutoSubmitter : IDisposable
    {
        private readonly Control m_control;
        private readonly Action m_submit;
        private readonly Timer m_timer = new Timer();
        private bool m_pending;

        public AutoSubmitter(Control control, Action submit)
        {
            m_control = control;
            m_submit = submit;
            m_timer.Tick += (s, e) => Submit();
        }

        public int Delay { get; set; }

        public void Changed()
        {
            // Text set by code while the control has no focus is not the user's input.
            if (!m_control.Focused)
                return;
            m_pending = true;
            m_timer.Stop();
            if (Delay > 0)
            {
                m_timer.Interval = Delay;
                m_timer.Start();
            }
        }

        public void Submit()
        {
            m_timer.Stop();
            if (!m_pending)
                return;
            m_pending = false;
            m_submit();
        }

        public void Dispose()
        {
            m_timer.Dispose();
        }
    }
}
