using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace calnera.browser
{
    /// <summary>
    /// Edits the properties of a property provider (a filter's or a transformation's settings) in
    /// a property grid: each property shows with its name, category and description, and an edit
    /// sets its value, which tells the provider.
    /// </summary>
    public class PropertyEditor : UserControl
    {
        private readonly PropertyGrid m_propertyGrid = new PropertyGrid { Dock = DockStyle.Fill };
        private IPropertyProvider m_selection;
        private Property[] m_properties;

        public PropertyEditor()
        {
            Controls.Add(m_propertyGrid);
        }

        public PropertyGrid getPropertyGrid()
        {
            return m_propertyGrid;
        }

        /// <summary>Whether the description of the selected property shows below the grid.</summary>
        public bool HelpVisible
        {
            get { return m_propertyGrid.HelpVisible; }
            set { m_propertyGrid.HelpVisible = value; }
        }

        /// <summary>Whether the grid's tool bar (sorting buttons) shows.</summary>
        public bool ToolbarVisible
        {
            get { return m_propertyGrid.ToolbarVisible; }
            set { m_propertyGrid.ToolbarVisible = value; }
        }

        /// <summary>Whether a list of selectable providers shows; this editor shows one provider.</summary>
        public bool ListVisible { get; set; }

        /// <summary>Whether a combo box of selectable providers shows; this editor shows one provider.</summary>
        public bool ComboboxVisible { get; set; }

        public IPropertyProvider GetSelection()
        {
            return m_selection;
        }

        /// <summary>
        /// Shows the properties of the provider (none for null); the properties of the provider
        /// shown before are released to it.
        /// </summary>
        public void SetSelection(IPropertyProvider provider)
        {
            if (m_selection != null && m_properties != null)
                m_selection.ReleaseProperties(m_properties);
            m_selection = provider;
            m_properties = provider?.CreateProperties();
            m_propertyGrid.SelectedObject = m_properties != null ? new PropertySet(provider, m_properties) : null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                SetSelection(null);
            base.Dispose(disposing);
        }

        /// <summary>The visible properties of a provider as the grid's object.</summary>
        private class PropertySet : ICustomTypeDescriptor
        {
            private readonly IPropertyProvider m_provider;
            private readonly Property[] m_properties;

            public PropertySet(IPropertyProvider provider, Property[] properties)
            {
                m_provider = provider;
                m_properties = properties;
            }

            public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
            {
                return new PropertyDescriptorCollection(m_properties.Where(p => p != null && p.Visible).Select(p => (PropertyDescriptor)new PropertyValueDescriptor(p)).ToArray());
            }

            public PropertyDescriptorCollection GetProperties()
            {
                return GetProperties(null);
            }

            public object GetPropertyOwner(PropertyDescriptor pd)
            {
                return this;
            }

            public string GetClassName()
            {
                return m_provider.Name;
            }

            public string GetComponentName()
            {
                return m_provider.Name;
            }

            public AttributeCollection GetAttributes()
            {
                return AttributeCollection.Empty;
            }

            public TypeConverter GetConverter()
            {
                return new TypeConverter();
            }

            public EventDescriptor GetDefaultEvent()
            {
                return null;
            }

            public PropertyDescriptor GetDefaultProperty()
            {
                return null;
            }

            public object GetEditor(Type editorBaseType)
            {
                return null;
            }

            public EventDescriptorCollection GetEvents(Attribute[] attributes)
            {
                return EventDescriptorCollection.Empty;
            }

            public EventDescriptorCollection GetEvents()
            {
                return EventDescriptorCollection.Empty;
            }
        }

        /// <summary>One property as a grid row: reads and sets its value.</summary>
        private class PropertyValueDescriptor : CustomPropertyDescriptor
        {
            private readonly Property m_property;

            public PropertyValueDescriptor(Property property)
                : base(property.Name ?? property.Id.ToString(), new Attribute[]
                {
                    new CategoryAttribute(property.Category ?? "Misc"),
                    new DescriptionAttribute(property.Description ?? ""),
                }, property)
            {
                m_property = property;
            }

            public override Type ComponentType => typeof(PropertySet);

            public override bool IsReadOnly => m_property.ReadOnly;

            public override Type PropertyType => m_property.Value?.GetType() ?? typeof(object);

            public override bool CanResetValue(object component) => false;

            public override object GetValue(object component) => m_property.Value;

            public override void ResetValue(object component)
            {
            }

            public override void SetValue(object component, object value)
            {
                m_property.Value = value;
                OnValueChanged(component, EventArgs.Empty);
            }

            public override bool ShouldSerializeValue(object component) => false;
        }
    }
}
