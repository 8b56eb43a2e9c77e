// Stand-in for the PopupControl library's PopupComboBox: a combo box whose drop-down shows a
// control of the caller's (DropDownControl) in a Popup instead of the item list. Only the members
// the calnera code calls.
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace PopupControl
{
    [ToolboxItem(false)]
    public class PopupComboBox : ComboBox
    {
        private Control m_dropDownControl;
        private Popup m_popup;

        public PopupComboBox()
        {
            // The item list never opens: the box shows the current item, its drop-down is the popup.
            DropDownHeight = 1;
            IntegralHeight = false;
        }

        /// <summary>The control shown when the box drops down; null shows nothing.</summary>
        public Control DropDownControl
        {
            get { return m_dropDownControl; }
            set
            {
                if (m_dropDownControl == value)
                    return;
                m_popup?.Dispose();
                m_popup = null;
                m_dropDownControl = value;
                if (value != null)
                    m_popup = new Popup(value);
            }
        }

        public void ShowDropDown()
        {
            if (m_popup != null && !m_popup.Visible)
                m_popup.Show(this);
        }

        public void HideDropDown()
        {
            if (m_popup != null && m_popup.Visible)
                m_popup.Close();
        }

        protected override void OnDropDown(EventArgs e)
        {
            base.OnDropDown(e);
            ShowDropDown();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                m_popup?.Dispose();
            base.Dispose(disposing);
        }
    }
}
