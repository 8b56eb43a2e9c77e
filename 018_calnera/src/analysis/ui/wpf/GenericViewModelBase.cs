using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

using calnera.analysis.core;
using calnera.analysis.ui.wpf.collections;
using calnera.analysis.utils;
using calnera.analysis.ui.wpf.deprecated;
using Vision.Wpf.Controls;
using Microsoft.Extensions.Logging.Abstractions;
using ExcelExport.Exporter;
using System.Threading;
using calnera.ImageAbstraction;

namespace calnera.analysis.ui.wpf
{
    /// <summary>
    /// Base view model for the generic API.
    /// </summary>
    /// <typeparam name="TOperation">The type of the operation.</typeparam>
    /// <remarks>Concrete view models should derive from this class.</remarks>
    // NOTE: This class has two responsibilities that might be separated at some point:
    // - synchronizing the explicit setting with PropertyModelBase
    // - mediating between view model and operation properties
    public abstract class GenericViewModelBase<TOperation> : PropertyChangedModel, IGenericViewModel
        where TOperation : Operation
    {
        #region Public properties

        /// <summary>
        /// Gets the current experiment for this client session.
        /// </summary>
        public Experiment Experiment { get; }

        /// <summary>
        /// Gets the type-specific operation instance.
        /// </summary>
        public TOperation Operation { get; }

        /// <summary>
        /// Gets the container controlling the layout information for all properties.
        /// </summary>
        public PropertyViewLayoutContainer PropertyViewLayoutContainer { get; }

        private ObservablePropertyChangeCollection<PropertyModelBase> m_items = new ObservablePropertyChangeCollection<PropertyModelBase>();

        /// <summary>
        /// Gets the properties.
        /// </summary>
        public IReadOnlyList<PropertyModelBase> Items
        {
            // Exposed read-only; derived classes replace the whole list through the protected
            // setter instead of editing it.
            get { return m_items; }
            protected set
            {
                // Unhook from the old collection before replacing it so the old items no longer
                // raise HasAdvancedSettings updates.
                if (m_items != null)
                {
                    m_items.ItemPropertyChanged -= OnItemPropertyChanged;
                    m_items.Clear();
                }

                // A null value becomes an empty collection, so Items is never null after
                // assignment; Dispose relies on this when it sets Items to null.
                m_items = new ObservablePropertyChangeCollection<PropertyModelBase>(value ?? Array.Empty<PropertyModelBase>());

                // An empty collection gets no handler, since there are no items to raise changes.
                if (m_items.Count > 0)
                {
                    m_items.ItemPropertyChanged += OnItemPropertyChanged;
                }

                OnPropertyChanged(nameof(Items));

                // Recomputed on every replacement because the new items may differ in visibility
                // or advanced state.
                UpdateHasAdvancedSettings();
            }
        }

        bool m_hasAdvancedSettings;
        /// <summary>
        /// Gets a value indicating whether the model has advanced settings.
        /// </summary>
        public bool HasAdvancedSettings
        {
            get { return m_hasAdvancedSettings; }
            private set { SetProperty(ref m_hasAdvancedSettings, value); }
        }

        bool m_showAdvancedSettings;
        /// <summary>
        /// Gets or sets a value indicating whether the advanced settings are visible.
        /// </summary>
        public bool ShowAdvancedSettings
        {
            get { return m_showAdvancedSettings; }
            set { SetProperty(ref m_showAdvancedSettings, value); }
        }

        /// <summary>
        /// Default width in pixels used until a view model sets a larger minimum label width.
        /// </summary>
        int m_minLabelWidth = 77;
        /// <summary>
        /// Gets or sets the maximum of all minimum label widths.
        /// </summary>
        public int MinLabelWidth
        {
            get { return m_minLabelWidth; }
            set { SetProperty(ref m_minLabelWidth, value); }
        }

        /// <summary>
        /// Gets the preview view model.
        /// </summary>
        public virtual IPreviewViewModel PreviewModel { get { return null; } }

        /// <summary>
        /// Gets the preview view.
        /// </summary>
        public object PreviewView { get { return null; } }

        /// <summary>
        /// Gets the tools view model.
        /// </summary>
        public virtual IToolsViewModel ToolModel { get { return null; } }

        /// <summary>
        ///  Gets a value indicating whether <see langword="this"/> is synchronizing a change
        ///  from the operation back into the model.
        /// </summary>
        protected bool IsUpdatingOperation
        {
            // A counter rather than a flag, so nested or overlapping updates keep the guard active
            // until the last one has finished.
            get { return m_updatingOperationCount > 0; }
        }

        #endregion

        #region Constructors / Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="GenericViewModelBase{TOperation}"/> class.
        /// </summary>
        /// <param name="experiment">The experiment.</param>
        /// <param name="operation">The type-safe operation.</param>
        protected GenericViewModelBase(Experiment experiment, TOperation operation)
        {
            this.Experiment = experiment;

            this.Operation = operation;

            // The container must exist before loading, because LoadPropertyViewInformation assigns
            // its dictionary.
            this.PropertyViewLayoutContainer = new PropertyViewLayoutContainer();
            // Loading happens before ContainerChanged is subscribed, so restoring stored layout
            // does not write it straight back to the pipeline.
            LoadPropertyViewInformation();

            // Subscribed here and removed again in DisposeManaged; without Dispose the operation
            // keeps this view model alive.
            this.Operation.PropertyChanged += OperationChanged;

            this.PropertyViewLayoutContainer.ContainerChanged += SavePropertyViewInformation;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Initialize the operation, e.g. set default parameters.
        /// </summary>
        public abstract void InitializeOperation();

        /// <summary>
        /// Operation changed handler.
        /// </summary>
        /// <param name="propertyName"></param>
        protected abstract void OperationChanged(string propertyName);

        #endregion

        #region Private members

        private void LoadPropertyViewInformation()
        {
            // Operations not yet in a pipeline have nowhere to store layout, and the container
            // dictionary stays null, so SetLayoutInformation does nothing.
            if (Operation?.Pipeline == null)
                return;

            Dictionary<string, LayoutInformation> containerInformation = null;

            try
            {
                // Layout is kept per operation as one JSON string keyed by the operation
                // identifier; a missing, empty or whitespace entry means no saved layout.
                if (Operation.Pipeline.LayoutData.TryGetValue(Operation.Identifier, out var serializedInformation) &&
                    string.IsNullOrWhiteSpace(serializedInformation) == false)
                {
                    containerInformation = JsonConvert.DeserializeObject<Dictionary<string, LayoutInformation>>(serializedInformation);
                }
            }
            catch (Exception)
            {
                // Malformed stored JSON is dropped silently and the layout starts empty rather
                // than failing view model creation.
                containerInformation = null;
            }

            // Deserializing the JSON literal "null" also returns null, so this covers that case
            // too.
            if (containerInformation == null)
            {
                PropertyViewLayoutContainer.PropertyViewLayoutInformation = new Dictionary<string, LayoutInformation>();
            }
            else
            {
                PropertyViewLayoutContainer.PropertyViewLayoutInformation = containerInformation;
            }
        }

        private void SavePropertyViewInformation(object sender, EventArgs args)
        {
            if (Operation?.Pipeline == null)
                return;

            // The whole dictionary is re-serialized on each change and overwrites the previous
            // entry for this operation.
            Operation.Pipeline.LayoutData[Operation.Identifier] = JsonConvert.SerializeObject(PropertyViewLayoutContainer.PropertyViewLayoutInformation);
        }

        private void OperationChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes caused by this view model's own Update handlers are not echoed back to the
            // abstract OperationChanged.
            if (IsUpdatingOperation) { return; }

            // Forwards to the abstract OperationChanged(string) through BrowserUI.RunUI, which
            // receives only the property name.
            calnera.BrowserUI.RunUI(OperationChanged, e.PropertyName);
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Only these two item properties affect HasAdvancedSettings; other item changes
                // are ignored.
                case nameof(PropertyModelBase.IsAdvanced):
                case nameof(PropertyModelBase.IsVisible):
                    UpdateHasAdvancedSettings();
                    break;
            }
        }

        int m_updatingOperationCount = 0;

        /// <summary>
        /// Synchronize the property with the associated operation.
        /// </summary>
        /// <param name="update">An action updating the property.</param>
        /// <returns>Delegate to assign to Operation.PropertyChanged.</returns>
        protected PropertyChangedEventHandler Update(Action<PropertyChangedEventArgs> update)
        {
            // The returned handler runs for every operation property change; the overload below
            // filters by name.
            return (o, e) => PerformUpdate(update, e);
        }

        /// <summary>
        /// Synchronize the property with the associated operation.
        /// </summary>
        /// <param name="propertyName">Property name to match in PropertyChanged handler.</param>
        /// <param name="update">An action updating the property.</param>
        /// <returns>Delegate to assign to Operation.PropertyChanged.</returns>
        protected PropertyChangedEventHandler Update(string propertyName, Action<PropertyChangedEventArgs> update)
        {
            return (o, e) =>
            {
                if (e.PropertyName == propertyName)
                {
                    PerformUpdate(update, e);
                }
            };
        }

        /// <summary>
        /// As Update(update); the type argument names what raises the change (the model or its
        /// event arguments) and does not filter.
        /// </summary>
        protected PropertyChangedEventHandler Update<TSource>(Action<PropertyChangedEventArgs> update)
        {
            return Update(update);
        }

        /// <summary>
        /// As Update(propertyName, update); the type argument names what raises the change and
        /// does not filter.
        /// </summary>
        protected PropertyChangedEventHandler Update<TSource>(string propertyName, Action<PropertyChangedEventArgs> update)
        {
            return Update(propertyName, update);
        }

        void PerformUpdate(Action<PropertyChangedEventArgs> update, PropertyChangedEventArgs e)
        {
            // Interlocked keeps the counter consistent when handlers run on different threads.
            Interlocked.Increment(ref m_updatingOperationCount);
            try
            {
                // Exceptions from the update are logged and swallowed so one bad property does not
                // stop other PropertyChanged subscribers.
                update(e);
            }
            catch (Exception ex)
            {
                var logger = LogManager.GetLogger(typeof(GenericViewModelBase<TOperation>));
                logger.Error(ex.Message, ex);
            }
            finally
            {
                // Decremented in finally so a throwing update cannot leave IsUpdatingOperation
                // stuck at true.
                Interlocked.Decrement(ref m_updatingOperationCount);
            }
        }

        void UpdateHasAdvancedSettings()
        {
            // An item counts only when it is both visible and advanced; hidden advanced items do
            // not show the advanced toggle.
            HasAdvancedSettings = Items.Any(prop => prop.IsVisible && prop.IsAdvanced);
        }

        #endregion

        #region IViewModelBase Members

        /// <remarks>Implementaitons of <see cref="GenericControl"/> expect that the first
        /// value will be <see cref="PreviewModel"/> and the second <see cref="ToolModel"/>.</remarks>
        public T GetAdapter<T>() where T : class
        {
            if (typeof(T) == typeof(IPreviewViewModel))
            {
                // Returns null when the derived class does not override PreviewModel.
                return PreviewModel as T;
            }
            if (typeof(T) == typeof(IToolsViewModel))
            {
                return ToolModel as T;
            }
            // Any other requested type is satisfied by this view model itself if it implements it,
            // otherwise null.
            return this as T;
        }

        #endregion

        #region IDisposableViewModel Members

        bool m_isDisposed;

        /// <summary>
        /// Implementation of <see cref="IDisposableViewModel"/>.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        void Dispose(bool disposing)
        {
            // Makes Dispose idempotent; a second call does nothing.
            if (!m_isDisposed)
            {
                if (disposing)
                {
                    // Overrides of DisposeManaged must call the base so the operation and
                    // container handlers are removed.
                    DisposeManaged();
                    // Setting null unhooks item events and clears the old collection, leaving an
                    // empty list.
                    Items = null;
                }
                m_isDisposed = true;
            }
        }

        /// <summary>
        /// Implement this method to dispose of members that require dispose.
        /// </summary>
        protected virtual void DisposeManaged()
        {
            this.Operation.PropertyChanged -= OperationChanged;
            this.PropertyViewLayoutContainer.ContainerChanged -= SavePropertyViewInformation;
        }

        #endregion
    }
}
