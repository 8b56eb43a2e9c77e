/*
 * Holds one field of a well: its plate position and a display label.
 */
using Vision.Wpf.Controls;
using calnera.ImageAbstraction;

namespace WellPicker.ViewModel
{
    class WellField
    {
        public WellField(WellDescriptor wellDescriptor)
        {
            // Field index 0 is shown with a "(Field 1)" suffix; other fields keep the descriptor
            // label as is.
            if (wellDescriptor.Position.Field == 0)
                m_label = $"{wellDescriptor.Label} (Field 1)";
            else
                m_label = wellDescriptor.Label;

            m_position = wellDescriptor.Position;
        }

        WellPos m_position;
        public WellPos Position => m_position;

        readonly string m_label;
        public string Label => m_label;
    }

}
