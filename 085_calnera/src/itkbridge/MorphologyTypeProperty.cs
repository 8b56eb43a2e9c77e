using calnera.browser;
using calnera.itkbridge.core;
namespace calnera.itkbridge;

/// <summary>
/// Class MorphologyTypeProperty.
/// Implements the <see cref="calnera.browser.Property" />
/// </summary>
/// <seealso cref="calnera.browser.Property" />
public class MorphologyTypeProperty : Property
{
    /// <summary>
    /// The m value
    /// </summary>
    private MorphologyType m_value;
    /// <summary>
    /// Initializes a new instance of the <see cref="MorphologyTypeProperty"/> class.
    /// </summary>
    /// <param name="propertyId">The property identifier.</param>
    /// <param name="name">The name.</param>
    /// <param name="initialValue">The initial value.</param>
    public MorphologyTypeProperty(int propertyId, string name, MorphologyType initialValue)
        : base(propertyId, name)
    {
        // Setting the value in the constructor does not call notifyProvider. Only the two property
        // setters notify.
        m_value = initialValue;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="MorphologyTypeProperty"/> class.
    /// </summary>
    /// <param name="propertyId">The property identifier.</param>
    /// <param name="provider">The provider.</param>
    /// <param name="name">The name.</param>
    /// <param name="initialValue">The initial value.</param>
    public MorphologyTypeProperty(int propertyId, calnera.browser.IPropertyProvider provider, string name, MorphologyType initialValue)
        : base(propertyId, provider, name)
    {
        m_value = initialValue;
    }

    /// <summary>
    /// Gets or sets the value.
    /// </summary>
    /// <value>The value.</value>
    public override object Value {
        // Returns the enum value boxed as an object.
        get {
            return m_value;
        }
        // The cast throws if value is null or is not a boxed MorphologyType. The provider is
        // notified after every assignment, even when the value is unchanged.
        set {
            m_value = (MorphologyType)value;
            this.notifyProvider();
        }
    }

    /// <summary>
    /// Gets or sets the value of this instance.
    /// </summary>
    /// <value>The value.</value>
    public MorphologyType MorphologyTypeValue {
        // This is a typed view of the same field as Value. Descriptors read it when building the
        // filter.
        get {
            return m_value;
        }
        // Like Value, it notifies the provider on every assignment.
        set {
            m_value = value;
            this.notifyProvider();
        }
    }

    /// <summary>
    /// Loads this instance.
    /// </summary>
    /// <param name="node">The <see cref="calnera.browser.preferences.IPreferencesNode"/> instance containing the event data.</param>
    public override void Load(calnera.browser.preferences.IPreferencesNode node)
    {
        // When the preference is absent, the value defaults to 0 cast to MorphologyType. Loading
        // does not notify the provider. The stored integer is cast without a range check.
        m_value = ((MorphologyType)(node.getInt32(this.Name, 0)));
    }

    /// <summary>
    /// Saves the specified node.
    /// </summary>
    /// <param name="node">The node.</param>
    public override void Save(calnera.browser.preferences.IPreferencesNode node)
    {
        // Stored as an int under the property name, matching what Load reads back.
        MorphologyType value = m_value;
        node.setInt32(this.Name, ((int)(value)));
    }

    /// <summary>
    /// Froms the invariant string.
    /// </summary>
    /// <param name="invariantString">The invariant string.</param>
    public override void FromInvariantString(string invariantString)
    {
        // Falls back to 0 when the string cannot be parsed. As with Load, there is no notification
        // and no enum range check.
        m_value = ((MorphologyType)(this.IntFromInvariantString(invariantString, 0)));
    }

    /// <summary>
    /// Toes the invariant string.
    /// </summary>
    /// <returns>System.String.</returns>
    public override string ToInvariantString()
    {
        // Writes the integer form of the enum, so FromInvariantString can read it back.
        return this.IntToInvariantString(((int)(m_value)));
    }
}
