/*
 * Wraps a filter descriptor as a list view item that shows the descriptor's name and tooltip. If
 * the descriptor also implements the property extension, its properties are created once at
 * construction and the wrapper becomes their provider. The same property array is handed to
 * property editors through CreateProperties and later passed to the extension's createFilter.
 * Property edits come back through PropertyChanged and are re-raised as OnChanged.
 */
using System.Windows.Forms;
using calnera.browser;

namespace calnera.browser.filter {
    class FilterDescriptorWrapper : ListViewItem, IPropertyProvider {
        private IFilterPropertyExtension m_ext;
        private IFilterDescriptor  m_filterDescriptor;
        private Property[] m_properties;
        public FilterDescriptorWrapper(IFilterDescriptor  filterDescriptor)
        {
            m_filterDescriptor = filterDescriptor;

            m_ext = filterDescriptor as IFilterPropertyExtension;
            if (m_ext != null) {
                // Created once and reused, so values edited through CreateProperties are the ones
                // createNewFilter passes on.
                m_properties = m_ext.createProperties();
                foreach (Property p in m_properties) {
                    p.Provider = this;
                }
            } else {
                // An empty array rather than null lets callers of CreateProperties iterate without
                // a null check.
                m_properties = new Property[0];
            }

            Text = m_filterDescriptor.getName();
            ToolTipText =  m_filterDescriptor.getDescription();
        }

        public delegate void PropertyChangedEventHandler(FilterDescriptorWrapper sender);
        public event PropertyChangedEventHandler OnChanged;

        public IFilterDescriptor FilterDescriptor{
            get {
                return m_filterDescriptor;
            }
        }

        public Filter createNewFilter() {
            if (m_ext != null) {
                return m_ext.createFilter(m_properties);
            } else {
                return m_filterDescriptor. createFilter();
            }
        }

         #region IPropertyProvider Members

        public virtual string Name {
            get {
                return Text;
            }
        }
    
        public virtual Property[] CreateProperties(){
            return m_properties;
        }
    
        /// <summary>
        /// Nothing to free, since the wrapper owns the property array and hands out the same one
        /// each time.
        /// </summary>
        public virtual void ReleaseProperties(Property[] properties) {
            //NOP
        }
    
        public virtual void PropertyChanged(Property prop) {
            // Copying the delegate first keeps a concurrent unsubscribe from nulling it between
            // the check and the call.
            PropertyChangedEventHandler handler = OnChanged;
            if (handler != null) {
                handler(this);
            }
        }

        #endregion
    }
}
