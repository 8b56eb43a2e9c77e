using calnera.browser;
using calnera.browser.preferences;

namespace calnera.itkbridge
{
    /// <summary>
    /// A browser property holding a ThresholdCalculator enum value. It is persisted as its integer
    /// value.
    /// </summary>
    public class ThresholdCalculatorProperty : Property
    {
        private core.ThresholdCalculator m_value;

        /// <summary>
        /// Creates an instance of the property
        /// </summary>
        /// <param name="propertyId">Unique id for the property for identification within the filter class</param>
        /// <param name="name">The display name of the property</param>
        /// <param name="initialValue">If id is 0, the initial value is used, otherwise the value is loaded from the preferences. For details see <see cref="ISavableValue"/></param>
        public ThresholdCalculatorProperty(int propertyId, string name, core.ThresholdCalculator initialValue)
            : base(propertyId, name)
        {
            // This stores the value without calling notifyProvider, so construction raises no
            // change notification.
            m_value = initialValue;
        }

        /// <summary>
        /// Creates an instance of the property
        /// </summary>
        /// <param name="propertyId">Unique id for the property for identification within the filter class</param>
        /// <param name="name">The display name of the property</param>
        /// <param name="initialValue">If id is 0, the initial value is used, otherwise the value is loaded from the preferences. For details see <see cref="ISavableValue"/></param>
        public ThresholdCalculatorProperty(int propertyId, IPropertyProvider provider, string name, core.ThresholdCalculator initialValue)
            : base(propertyId, provider, name)
        {
            m_value = initialValue;
        }

        /// <summary>
        /// The untyped setter casts, so assigning anything other than a ThresholdCalculator throws
        /// InvalidCastException.
        /// </summary>
        public override object Value
        {
            get
            {
                return m_value;
            }
            set
            {
                // The value is assigned before notifying, so the provider sees the new value.
                m_value = (core.ThresholdCalculator)value;
                notifyProvider();
            }
        }

        public core.ThresholdCalculator ThresholdCalculatorValue
        {
            get
            {
                return m_value;
            }
            set
            {
                m_value = value;
                notifyProvider();
            }
        }

        public override void Load(IPreferencesNode node)
        {
            // A missing preference key yields 0, cast to whichever calculator has that underlying
            // value. Load does not notify the provider.
            m_value = (core.ThresholdCalculator)node.getInt32(Name, 0);
        }

        public override void Save(IPreferencesNode node)
        {
            core.ThresholdCalculator   calculator = m_value;
            // Saved as an int, which matches how Load reads it back.
            node.setInt32(Name, (int)calculator);
        }

        public override void FromInvariantString(string invariantString)
        {
            // Unparseable input falls back to the default 0 handled by IntFromInvariantString.
            m_value = (core.ThresholdCalculator)IntFromInvariantString(invariantString, 0);
        }

        public override string ToInvariantString()
        {
            return IntToInvariantString((int)m_value);
        }
    };
};
