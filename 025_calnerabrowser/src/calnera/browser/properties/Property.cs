using System;
using System.Globalization;
using calnera.browser.preferences;

namespace calnera.browser
{
    /// <summary>
    /// Owns a set of properties (a filter's or a transformation's settings) and hears of each change.
    /// </summary>
    public interface IPropertyProvider
    {
        string Name { get; }

        Property[] CreateProperties();

        void ReleaseProperties(Property[] properties);

        void PropertyChanged(Property prop);
    }

    /// <summary>
    /// One editable setting: its id within its provider, its name, the text shown with it and its
    /// value, which it stores in preferences and as an invariant string. Setting the value tells
    /// the provider.
    /// </summary>
    public abstract partial class Property
    {
        protected Property(int propertyId, string name)
            : this(propertyId, null, name)
        {
        }

        protected Property(int propertyId, IPropertyProvider provider, string name)
        {
            Id = propertyId;
            Provider = provider;
            Name = name;
        }

        public int Id { get; }

        public string Name { get; }

        /// <summary>The provider told of each change; may be null.</summary>
        public IPropertyProvider Provider { get; set; }

        public string Description { get; set; }

        /// <summary>The group the property is shown in.</summary>
        public string Category { get; set; }

        public bool ReadOnly { get; set; }

        public bool Visible { get; set; } = true;

        public abstract object Value { get; set; }

        public abstract void Load(IPreferencesNode node);

        public abstract void Save(IPreferencesNode node);

        public abstract void FromInvariantString(string invariantString);

        public abstract string ToInvariantString();

        protected void notifyProvider()
        {
            Provider?.PropertyChanged(this);
        }

        protected int IntFromInvariantString(string invariantString, int defaultValue)
        {
            return int.TryParse(invariantString, NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : defaultValue;
        }

        protected string IntToInvariantString(int value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        protected double DoubleFromInvariantString(string invariantString, double defaultValue)
        {
            return double.TryParse(invariantString, NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : defaultValue;
        }

        protected string DoubleToInvariantString(double value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>A whole number within [Minimum, Maximum].</summary>
    public class IntegerProperty : Property
    {
        private int m_value;

        public IntegerProperty(int propertyId, string name, int initialValue)
            : base(propertyId, name)
        {
            m_value = initialValue;
        }

        public IntegerProperty(int propertyId, IPropertyProvider provider, string name, int initialValue)
            : base(propertyId, provider, name)
        {
            m_value = initialValue;
        }

        public int Minimum { get; set; } = int.MinValue;

        public int Maximum { get; set; } = int.MaxValue;

        public int IntValue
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
            set => IntValue = Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        public override void Load(IPreferencesNode node) => m_value = node.getInt32(Name, m_value);

        public override void Save(IPreferencesNode node) => node.setInt32(Name, m_value);

        public override void FromInvariantString(string invariantString) => m_value = IntFromInvariantString(invariantString, m_value);

        public override string ToInvariantString() => IntToInvariantString(m_value);
    }

    /// <summary>A number within [Minimum, Maximum], shown with DecimalPlaces places.</summary>
    public class DoubleProperty : Property
    {
        private double m_value;

        public DoubleProperty(int propertyId, string name, double initialValue)
            : base(propertyId, name)
        {
            m_value = initialValue;
        }

        public DoubleProperty(int propertyId, IPropertyProvider provider, string name, double initialValue)
            : base(propertyId, provider, name)
        {
            m_value = initialValue;
        }

        public double Minimum { get; set; } = double.MinValue;

        public double Maximum { get; set; } = double.MaxValue;

        public int DecimalPlaces { get; set; } = 2;

        public double DoubleValue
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
            set => DoubleValue = Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        public override void Load(IPreferencesNode node) => m_value = node.getDouble(Name, m_value);

        public override void Save(IPreferencesNode node) => node.setDouble(Name, m_value);

        public override void FromInvariantString(string invariantString) => m_value = DoubleFromInvariantString(invariantString, m_value);

        public override string ToInvariantString() => DoubleToInvariantString(m_value);
    }

    /// <summary>A single precision number within [Minimum, Maximum].</summary>
    public class FloatProperty : Property
    {
        private float m_value;

        public FloatProperty(int propertyId, string name, float initialValue)
            : base(propertyId, name)
        {
            m_value = initialValue;
        }

        public FloatProperty(int propertyId, IPropertyProvider provider, string name, float initialValue)
            : base(propertyId, provider, name)
        {
            m_value = initialValue;
        }

        public float Minimum { get; set; } = float.MinValue;

        public float Maximum { get; set; } = float.MaxValue;

        public int DecimalPlaces { get; set; } = 2;

        public float FloatValue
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
            set => FloatValue = Convert.ToSingle(value, CultureInfo.InvariantCulture);
        }

        public override void Load(IPreferencesNode node) => m_value = node.getFloat(Name, m_value);

        public override void Save(IPreferencesNode node) => node.setFloat(Name, m_value);

        public override void FromInvariantString(string invariantString) => m_value = (float)DoubleFromInvariantString(invariantString, m_value);

        public override string ToInvariantString() => m_value.ToString("R", CultureInfo.InvariantCulture);
    }

    /// <summary>A yes/no setting.</summary>
    public class BoolProperty : Property
    {
        private bool m_value;

        public BoolProperty(int propertyId, string name, bool initialValue)
            : base(propertyId, name)
        {
            m_value = initialValue;
        }

        public BoolProperty(int propertyId, IPropertyProvider provider, string name, bool initialValue)
            : base(propertyId, provider, name)
        {
            m_value = initialValue;
        }

        public bool BoolValue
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
            set => BoolValue = Convert.ToBoolean(value, CultureInfo.InvariantCulture);
        }

        public override void Load(IPreferencesNode node) => m_value = node.getBoolean(Name, m_value);

        public override void Save(IPreferencesNode node) => node.setBoolean(Name, m_value);

        public override void FromInvariantString(string invariantString) => m_value = bool.TryParse(invariantString, out bool value) ? value : m_value;

        public override string ToInvariantString() => m_value ? "true" : "false";
    }

    /// <summary>One value of an enumeration, stored by its name.</summary>
    public class EnumProperty<T> : Property where T : struct
    {
        private T m_value;

        public EnumProperty(int propertyId, string name, T initialValue)
            : base(propertyId, name)
        {
            m_value = initialValue;
        }

        public EnumProperty(int propertyId, IPropertyProvider provider, string name, T initialValue)
            : base(propertyId, provider, name)
        {
            m_value = initialValue;
        }

        public T EnumValue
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
            set => EnumValue = value is string text ? (T)Enum.Parse(typeof(T), text) : (T)value;
        }

        public override void Load(IPreferencesNode node) => FromInvariantString(node.getString(Name, ToInvariantString()));

        public override void Save(IPreferencesNode node) => node.setString(Name, ToInvariantString());

        public override void FromInvariantString(string invariantString)
        {
            if (invariantString != null && Enum.TryParse(invariantString, out T value))
                m_value = value;
        }

        public override string ToInvariantString() => m_value.ToString();
    }
}
