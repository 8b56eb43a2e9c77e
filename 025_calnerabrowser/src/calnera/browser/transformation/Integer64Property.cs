using System;
using System.Globalization;
using calnera.browser.preferences;

namespace calnera.browser
{
    /// <summary>A 64 bit whole number, such as the id of an object of the object store.</summary>
    public class Integer64Property : Property
    {
        private long m_value;

        public Integer64Property(int propertyId, string name, long initialValue)
            : base(propertyId, name)
        {
            m_value = initialValue;
        }

        public long IntValue
        {
            get => m_value;
            set
            {
                m_value = value;
                notifyProvider();
            }
        }

        public override object Value
        {
            get => m_value;
            set => IntValue = Convert.ToInt64(value, CultureInfo.InvariantCulture);
        }

        public override void Load(IPreferencesNode node) => m_value = node.getInt64(Name, m_value);

        public override void Save(IPreferencesNode node) => node.setInt64(Name, m_value);

        public override void FromInvariantString(string invariantString)
        {
            if (long.TryParse(invariantString, NumberStyles.Integer, CultureInfo.InvariantCulture, out long value))
            {
                m_value = value;
            }
        }

        public override string ToInvariantString() => m_value.ToString(CultureInfo.InvariantCulture);
    }
}
