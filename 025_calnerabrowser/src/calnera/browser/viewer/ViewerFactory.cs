using System.Collections.Generic;
using System.Linq;

namespace calnera.browser
{
    /// <summary>
    /// The control of a viewer.
    /// </summary>
    public partial interface ViewerControl
    {
        System.Windows.Forms.Control getControl();

        System.Windows.Forms.Control getKeyControl();

        System.Windows.Forms.Control getMouseControl();

        object GetViewerSettings();
    }

    /// <summary>
    /// Makes the view model and the control of one viewer type.
    /// </summary>
    public abstract partial class ViewerFactory
    {
        public string Id { get; protected set; }
        public string Label { get; protected set; }
        public string ShortLabel { get; protected set; }
        public string SortLabel { get; protected set; }
        public bool ShowInFileMenu { get; protected set; }
        public bool ShowInViewMenu { get; protected set; }
        public bool ShowInViewToolbar { get; protected set; }

        public abstract ViewModel createViewModel(ViewModelEventHandler viewModelEventHandler);

        public virtual void disposeViewModel(ViewModel viewModelToDispose)
        {
            viewModelToDispose?.Free();
        }

        public abstract ViewerControl createViewerControl(ViewerContext viewerContext);

        public virtual void disposeViewerControl(ViewerControl viewerControlToDispose)
        {
            (viewerControlToDispose?.getControl())?.Dispose();
        }

        /// <summary>The tool a new viewer of this type starts with, or null.</summary>
        public virtual string GetDefaultToolID()
        {
            return null;
        }
    }

    /// <summary>
    /// A plug-in part that contributes viewer types.
    /// </summary>
    public interface IViewerProvider
    {
        void registerViewerFactories(ViewerFactoryRegistry registry);
    }

    /// <summary>
    /// The viewer types of the program, by id.
    /// </summary>
    public class ViewerFactoryRegistry
    {
        private readonly Dictionary<string, ViewerFactory> m_factories = new Dictionary<string, ViewerFactory>();

        public void registerViewerFactory(ViewerFactory factory)
        {
            if (factory.Id == null)
            {
                throw new System.ArgumentException("A viewer factory needs an id.", nameof(factory));
            }
            m_factories[factory.Id] = factory;
        }

        public ViewerFactory getViewerFactory(string id)
        {
            return id != null && m_factories.TryGetValue(id, out ViewerFactory factory) ? factory : null;
        }

        /// <summary>The viewer types ordered by their sort label.</summary>
        public ViewerFactory[] getViewerFactories()
        {
            return m_factories.Values.OrderBy(f => f.SortLabel ?? f.Label ?? f.Id, System.StringComparer.Ordinal).ToArray();
        }
    }
}
