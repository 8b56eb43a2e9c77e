/*
 * Models a number that can be switched on and off, such as an opacity in percent. RawValue keeps
 * its last value while HasValue is off, so switching the value back on restores it. EffectiveValue
 * is RawValue when HasValue is set and null otherwise, and writing it sets both at once.
 */
using Vision.Wpf.Controls;


namespace calnera.objectstoreui.wpf.dialogs;

internal class OptionalValue : PropertyChangedModel
{
    private bool m_hasValue;
    /// <summary>
    /// The value shown when the number is first switched on.
    /// </summary>
    private int m_value = 50;
    private int? m_effectiveValue;

    public bool HasValue
    {
        get
        {
            return m_hasValue;
        }
        set
        {
            if (m_hasValue != value)
            {
                m_hasValue = value;
                OnPropertyChanged(nameof(HasValue));
                UpdateEffectiveValue();
            }
        }
    }

    public int RawValue
    {
        get
        {
            return m_value;
        }
        set
        {
            if (m_value != value)
            {
                m_value = value;
                OnPropertyChanged(nameof(RawValue));
                UpdateEffectiveValue();
            }
        }
    }

    public int? EffectiveValue
    {
        get
        {
            return m_effectiveValue;
        }
        set
        {
            UpdateRawValues(value);
        }
    }

    /// <summary>
    /// A null source leaves this value unchanged.
    /// </summary>
    public void CopyFrom(OptionalValue source)
    {
        if (null != source)
        {
            RawValue = source.RawValue;
            HasValue = source.HasValue;
        }
    }

    private void UpdateEffectiveValue()
    {
        int? effectiveValue = m_hasValue ? m_value : default(int?);
        if (effectiveValue != m_effectiveValue)
        {
            m_effectiveValue = effectiveValue;
            OnPropertyChanged(nameof(EffectiveValue));
        }
    }

    /// <summary>
    /// Null turns HasValue off but keeps m_value, while a number sets both fields. All fields are
    /// updated before any notification, and only changed properties are announced; e.g. from 50
    /// with HasValue off, setting 35 announces HasValue, RawValue and EffectiveValue.
    /// </summary>
    private void UpdateRawValues(int? effectiveValue)
    {
        if (m_effectiveValue != effectiveValue)
        {
            m_effectiveValue = effectiveValue;

            var hasValue = m_hasValue != effectiveValue.HasValue;
            m_hasValue = effectiveValue.HasValue;

            var rawValue = effectiveValue.HasValue && m_value != effectiveValue.Value;
            if (effectiveValue.HasValue)
            {
                m_value = effectiveValue.Value;
            }

            if (hasValue)
            {
                OnPropertyChanged(nameof(HasValue));
            }
            if (rawValue)
            {
                OnPropertyChanged(nameof(RawValue));
            }
            OnPropertyChanged(nameof(EffectiveValue));
        }
    }
}
