using System;
using System.Windows.Forms;

namespace BrowserControls
{
    /// <summary>
    /// The intended use is to embed a checkbox in a tool strip.
    /// </summary>
    public class ToolStripCheckBox : ToolStripControlHost
    {
        /// <summary>
        /// Create a new instance.
        /// </summary>
        public ToolStripCheckBox()
            : base(new UnselectableCheckbox())
        {
            // Left margin of 3 and right of 1 space the box from its neighbours.
            Margin = new Padding(3, 0, 1, 0);
        }

        #region Properties

        /// <summary>
        /// Forwards to the hosted check box.
        /// </summary>
        public bool Checked
        {
            get {
                return CheckBoxControl.Checked;
            }

            set {
                CheckBoxControl.Checked = value;
            }
        }
        #endregion

        #region Events

        /// <summary>
        /// Raised with this host as sender, not the inner check box.
        /// </summary>
        public event EventHandler CheckedChanged;
        #endregion

        //---------- PROTECTED METHODS ----------

        #region Protected - Overrides
        //
        // Attach to the checkbox so that our router event can decorate the event object
        //
        protected override void OnSubscribeControlEvents(Control control)
        {
            // The host subscribes and unsubscribes through these overrides whenever the control is
            // attached or detached.
            base.OnSubscribeControlEvents(control);

            (control as CheckBox).CheckedChanged += new EventHandler(OnCheckedChanged);
        }
        /// <summary>
        /// Must mirror the subscription above, or the hosted check box keeps a reference to this
        /// host.
        /// </summary>
        protected override void OnUnsubscribeControlEvents(Control control)
        {
            // The formal way of removing an event handler
            base.OnUnsubscribeControlEvents(control);

            (control as CheckBox).CheckedChanged -= new EventHandler(OnCheckedChanged);
        }
        #endregion // Protected

        //---------- PRIVATE METHODS ----------

        #region Private
        //
        // Event router for internal checkbox CheckedChanged event.
        //
        // Unlike a text box or combo box, the CheckedChanged event of the embedded control
        // is not exposed through the ToolStripControlHost generic properties
        // (TextChanged, SelectedIndexChanged). We need to listen to this
        // event and rethrow it in decorated form
        //
        private void OnCheckedChanged(object sender, EventArgs args)
        {
            // The inner sender and args are replaced, so handlers see the tool strip item.
            if (CheckedChanged != null)
                CheckedChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns null if the hosted control is not a CheckBox.
        /// </summary>
        private CheckBox CheckBoxControl
        {
            get {
                return Control as CheckBox;
            }
        }
        #endregion // Private
    }
}
