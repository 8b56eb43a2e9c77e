/*
 * Stores a bool that a view can edit either as a bool or as text. Both setters write the same
 * field, and a change notice is raised for both forms.
 */
namespace calnera.analysis.ui.wpf
{
    /// <summary>
    /// Model for a boolean property.
    /// </summary>
    public class BooleanPropertyModel : PropertyModelBase
    {
        bool m_value;
        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public bool Value
        {
            get { return m_value; }
            set
            {
                // Returning early on an equal value raises no change notices for a bool that has
                // not changed.
                if(value == m_value) { return; }
                m_value = value;

                OnPropertyChanged(nameof(Value));
                // ValueAsString is derived from Value, so bindings to the text form need their own
                // change notice.
                OnPropertyChanged(nameof(ValueAsString));
            }
        }

        /// <inheritdoc/>
        public override string ValueAsString
        {
            get
            {
                return Value.ToString();
            }
            set
            {
                // Text that does not parse (for example "yes") is ignored and the current value
                // stays as it is.
                if(bool.TryParse(value, out var boolValue))
                {
                    Value = boolValue;
                }
            }
        }
    }
}
