/*
 * Shared base for drawable model extensions: it holds the owning model reference, an Active flag
 * that starts true, and the ModelChanged event that subclasses raise through FireModelChanged.
 */
using System;
using System.IO.MemoryMappedFiles;

namespace calnera.curvecontrol
{
    public abstract class ModelExtensionBase : IModelExtension
    {
        protected MultiCurveModel m_base;
        protected Boolean m_active;

        public ModelExtensionBase()
            : base()
        {
            m_active = true;
        }

        public MultiCurveModel Base
        {
            get
            {
                return m_base;
            }
            set
            {
                m_base = value;
            }
        }

        public bool Active
        {
            get
            {
                return m_active;
            }
            set 
            {
                // OnActiveChanged runs only on a real change, so assigning the current value has
                // no effect.
                if (m_active != value)
                {
                    m_active = value;
                    OnActiveChanged();
                }
            }
        }

        public abstract void PaintExtension(System.Windows.Forms.PaintEventArgs e);

        public event EventHandler<ModelChangedEventArgs> ModelChanged;

        protected virtual void OnActiveChanged()
        { }

        protected void FireModelChanged(ModelChangedEventArgs args)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot cause a null dereference.
            EventHandler<ModelChangedEventArgs> handler = ModelChanged;
            if (handler != null)
                handler(this, args);
        }
    }
}
