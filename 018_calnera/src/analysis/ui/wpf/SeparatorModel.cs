/*
 * A property model with no value of its own: ValueAsString reads and writes Name, and
 * ShowSeparator is a flag that notifies on change.
 */
namespace calnera.analysis.ui.wpf
{
    public class SeparatorModel : PropertyModelBase
    {
        private bool m_showSeparator = true;

        public SeparatorModel()
        {
        }

        public bool ShowSeparator
        {
            get
            {
                return m_showSeparator;
            }
            set
            {
                SetProperty(ref m_showSeparator, value);
            }
        }

        public override string ValueAsString
        {
            get
            {
                return Name;
            }
            set
            {
                Name = value;
            }
        }
    }
}
