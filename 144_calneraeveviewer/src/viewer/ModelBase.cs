/*
 * Base for the settings models. It wraps an IServiceProvider for optional service lookup and
 * raises PropertyChanged, using a counter that lets BeginUpdate/EndUpdate batch changes.
 */
using Microsoft.Extensions.DependencyInjection;
using calnera.eveviewer.Services;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace calnera.eveviewer.viewer
{
    public abstract class ModelBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Nesting depth of BeginUpdate calls; notifications are raised only while it is 0.
        /// </summary>
        private int m_suspend = 0;
        private IServiceProvider m_serviceProvider;

        public ModelBase(IServiceProvider serviceProvider)
        {
            m_serviceProvider = serviceProvider;
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        public virtual void BeginUpdate()
        {
            System.Threading.Interlocked.Increment(ref m_suspend);
        }

        public virtual void EndUpdate()
        {
            // When the outermost EndUpdate brings the count back to 0, a null property name tells
            // binding clients that all properties may have changed.
            if (System.Threading.Interlocked.Decrement(ref m_suspend) == 0)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
            }
        }

        public abstract void Reset();

        protected T? GetService<T>()
            where T : class
        {
            return m_serviceProvider.GetService<T>();
        }

        protected void NotifyPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            if (m_suspend == 0)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
