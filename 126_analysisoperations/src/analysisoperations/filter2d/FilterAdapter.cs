/*
 * Wraps a filter descriptor so that its parameters can be shown and edited as properties, and so
 * that a filter can be built from them. If the descriptor also implements
 * IFilterPropertyExtension, its properties are created once, bound to this adapter as their
 * provider, and passed to createFilter. Otherwise the adapter has no properties and the
 * descriptor's plain createFilter is used. Property edits come back through PropertyChanged and
 * are raised again as FilterSettingsChanged.
 */
using calnera.ImageAbstraction;
using calnera.browser;
using calnera.browser.filter;
using System;

namespace analysisoperations.filter2d
{
    public class FilterAdapter
       : IPropertyProvider
    {
        private readonly IFilterPropertyExtension m_ext = null;
        private readonly IFilterDescriptor m_descriptor = null;
        private readonly Property[] m_properties = null;

        public FilterAdapter(IFilterDescriptor filterDescriptor)
        {
            m_descriptor = filterDescriptor;
            m_ext = filterDescriptor as IFilterPropertyExtension;
            if (m_ext != null)
            {
                m_properties = m_ext.createProperties();
                foreach (Property p in m_properties)
                {
                    p.Provider = this;
                }
            }
            else
            {
                m_properties = new Property[0];                
            }
        }

        public IFilterDescriptor Descriptor
        {
            get { return m_descriptor; }
        }

        public Filter CreateFilter()
        {
            if (m_ext != null)
                return m_ext.createFilter(m_properties);
            return m_descriptor.createFilter();
        }

        #region IPropertyProvider Members

        public string Name
        {
            get { return m_descriptor.getName(); }
        }

        public string Id
        {
            get { return m_descriptor.getId(); }
        }

        /// <summary>
        /// Hands out the same array on every call, so callers edit the values that CreateFilter
        /// later uses; for that reason ReleaseProperties has nothing to free.
        /// </summary>
        public virtual Property[] CreateProperties()
        {
            return m_properties;
        }

        public virtual void ReleaseProperties(Property[] properties)
        {
            // no need to do anything.
        }

        /// <summary>
        /// Raised only when there is a subscriber; FilterOperation listens for it and turns each
        /// edit into its own change notification.
        /// </summary>
        public virtual void PropertyChanged(Property prop)
        {
            if (FilterSettingsChanged != null)
            {
                FilterSettingsChanged(this, EventArgs.Empty);
            }
        }

        public event EventHandler FilterSettingsChanged;

        #endregion IPropertyProvider Members

        public override string ToString()
        {
            return Name;
        }
    };
}
