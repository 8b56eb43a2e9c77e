/*
 * Exposes the items of a VerticalFlowPanel as a list over its Controls that skips the first two
 * children, which the layout engine uses as the filler item (0) and the insert mark (1). Every
 * index is shifted by 2 in both directions.
 */
using System.Windows.Forms;
using System.Collections.Generic;

namespace BrowserControls.VerticalFlowLayout
{
    public class FlowPanelItemsCollection
    {
        #region Construction & Destruction
        internal FlowPanelItemsCollection(VerticalFlowPanel parent)
        {
            m_parent = parent;
        }
        #endregion Construction & Destruction

        #region Public Methods
        public Control this[int index]
        {
            get
            {
                // Item 0 maps to Controls[2].
                return m_parent.Controls[index + 2];
            }
        }

        public int Count
        {
            get
            {
                // The result is negative if the reserved children are not present.
                return m_parent.Controls.Count - 2;
            }
        }

        public void Add(Control control)
        {
            // The control is appended at the end of Controls, which places it after the reserved
            // children when they already exist.
            m_parent.Controls.Add(control);
        }

        public void Remove(Control control)
        {
            m_parent.Controls.Remove(control);
        }

        public void RemoveAt(int index)
        {
            m_parent.Controls.RemoveAt(index + 2);
        }

        public void Clear()
        {
            // Controls are removed from the end until only the two reserved children remain.
            while (m_parent.Controls.Count > 2)
            {
                m_parent.Controls.RemoveAt(m_parent.Controls.Count - 1);
            }
        }

        public void SetIndex(Control control, int index)
        {
            m_parent.Controls.SetChildIndex(control, index + 2);
        }

        public int IndexOf(Control control)
        {
            int index = m_parent.Controls.GetChildIndex(control, false);
            // Both the reserved children and controls not found map to -1.
            if (index < 2) return -1;
            else return (index - 2);
        }
        #endregion Public Methods

        #region Private Fields
        private VerticalFlowPanel m_parent = null;
        #endregion Private Fields
    }
}
