/*
 * Free-text property model whose value is the string itself. It adds a notifying read-only flag
 * and an empty ValidateValue hook that subclasses override to record errors.
 */
namespace calnera.analysis.ui.wpf
{
    /// <summary>
    /// Describes an input property model that allows arbitrary user string input.
    /// </summary>
    public class StringPropertyModel : PropertyModelBase
    {
        /// <summary>
        /// Starts empty, so a new model reports an empty ValueAsString.
        /// </summary>
        private string m_valueAsString = string.Empty;
        bool m_isReadOnly;

        public StringPropertyModel()
        {
        }

        public bool IsReadOnly
        {
            get
            {
                return m_isReadOnly;
            }
            set
            {
                if(m_isReadOnly != value)
                {
                    m_isReadOnly = value;
                    OnPropertyChanged(nameof(IsReadOnly));
                }
            }
        }

        public override string ValueAsString
        {
            get
            {
                return m_valueAsString;
            }
            set
            {
                // Unchanged text is ignored; otherwise the field is stored and announced before
                // ValidateValue runs, so an override sees the new text.
                if (value == ValueAsString)
                {
                    return;
                }

                m_valueAsString = value;
                OnPropertyChanged(nameof(ValueAsString));
                ValidateValue();
            }
        }

        /// <summary>
        /// Allows for implementing custom input validation.
        /// </summary>
        protected virtual void ValidateValue()
        {
        }
    }
}
