using calnera.browser.preferences;
using calnera.browser;
using System;
using System.Collections.Generic;
using System.Linq;

namespace calnera.data.transformation.control.properties
{
    /// <summary>
    /// Property displaying a list of possible values
    /// </summary>
    /// <typeparam name="ItemType">Type of the displayed List Items</typeparam>
    public class ListProperty<ItemType> : Property where ItemType : ListItem
    {
        ItemType m_defaultValue;
        ItemType m_value;

        /// <summary>
        /// List of possible values
        /// </summary>
        public ItemType[] PossibleValues { get; set; }

        /// <summary>
        /// Constructor using property provider
        /// </summary>
        /// <param name="propertyId">Unique from provider</param>
        /// <param name="provider">Property provider</param>
        /// <param name="name">Name of the property</param>
        /// <param name="initialValue">Initial Value</param>
        /// <param name="possibleValues">List fo possible values</param>
        public ListProperty(int propertyId, IPropertyProvider provider, string name, ItemType initialValue, ItemType[] possibleValues) : base(propertyId, provider, name)
        {
            // The initial value is also the reset target.
            m_value = m_defaultValue = initialValue;
            PossibleValues = possibleValues;
        }

        /// <summary>
        /// Constructor without property provider
        /// </summary>
        /// <param name="propertyId">Unique id</param>
        /// <param name="name">Name of the property</param>
        /// <param name="initialValue">Initial Value</param>
        /// <param name="possibleValues">List of possible values</param>
        public ListProperty(int propertyId, string name, ItemType initialValue, ItemType[] possibleValues) : base(propertyId, name)
        {
            m_value = m_defaultValue = initialValue;
            PossibleValues = possibleValues;
        }

        /// <summary>
        /// Set value to default value
        /// </summary>
        public void reset()
        {
            ItemValue = m_defaultValue;
        }

        /// <summary>
        /// Storage for the value
        /// </summary>
        public override object Value
        {
            get
            {
                return m_value;
            }
            set
            {
                // Values are matched by their string form against PossibleValues, so an unknown
                // value keeps the current item but still notifies the provider.
                FromInvariantString(value.ToString());
                notifyProvider();
            }
        }

        /// <summary>
        /// Get/Set the item value
        /// </summary>
        public ItemType ItemValue
        {
            get
            {
                return m_value;
            }
            set
            {
                // ItemValue is stored without checking that it belongs to PossibleValues.
                m_value = value;
                notifyProvider();
            }
        }

        /// <summary>
        /// Load value from preferences node
        /// </summary>
        /// <param name="node">Preferences node</param>
        [Obsolete("Use FromInvariantString")]
        public override void Load(IPreferencesNode node)
        {
            // The current value is the fallback when the node has no entry for this property name.
            string value = m_value.ToString();
            value = node.getString(Name, value);
            FromInvariantString(value);
        }

        /// <summary>
        /// Save value to preferences node
        /// </summary>
        /// <param name="node">Preferences node</param>
        [Obsolete("Use ToInvariantString")]
        public override void Save(IPreferencesNode node)
        {
            node.setString(Name, m_value.ToString());
        }

        /// <summary>
        /// Parse invariant string value
        /// </summary>
        /// <param name="invariantString">Invariant string to parse</param>
        public override void FromInvariantString(string invariantString)
        {
            // The first item whose ToString equals the text wins, so items with the same name
            // can't be told apart.
            foreach (ItemType possibleValue in PossibleValues) {
                if (invariantString.Equals(possibleValue.ToString())) {
                    m_value = possibleValue;
                    return;
                }
            }
            // No value has been found -> retain old value
        }

        /// <summary>
        /// Convert to invariant string
        /// </summary>
        /// <returns>Invariant value conversion</returns>
        public override string ToInvariantString()
        {
            return m_value.ToString();
        }
    }
}
