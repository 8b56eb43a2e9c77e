using calnera.gridview;
using calnera.gridview.data;
using calnera.ImageAbstraction;
using calnera.objectstore.features;
using calnera.objectstoreui.data;
using calnera.visionui;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace calnera.objectstoreui.dialog
{
    /// <summary>
    /// View legacy ObjectGridView to new GridView
    /// </summary>
    internal class ObjectGridViewModel : AbstractGridViewModel
    {
        /// <summary>
        /// Data source of the objects; its Source also backs the summary model created in the
        /// constructor.
        /// </summary>
        private ObjectDataModel m_dataModel;
        private ObjectGridViewSelection m_selectionModel;
        /// <summary>
        /// Flat list of loaded objects; AssignData replaces it and never leaves it null.
        /// </summary>
        private List<ObjectReference> m_objects;
        /// <summary>
        /// Rows shown by the grid; either a flat GridViewItemCollection or, when groups exist, an
        /// ObjectGridViewItemCollection that has to be rebuilt after expanding or collapsing.
        /// </summary>
        private IGridViewItemCollection m_items;
        private SummaryDataModel m_summaryDataModel;
        private SummaryItemCollection m_summaryItems;
        private GridViewDescription m_viewDescription;
        private GridViewColumnCollection m_columns;
        private GridViewColumn m_sortColumn;

        public event EventHandler<ColumnListChangedEventArgs> ColumnsChanged;

        /// <summary>
        /// Constructs an instance of <see cref="ObjectGridViewModel"/>.
        /// </summary>
        /// <param name="dataModel">Object table data source.</param>
        public ObjectGridViewModel(ObjectDataModel dataModel)
        {
            m_dataModel = dataModel;
            m_objects = new List<ObjectReference>();
            // Starts with an empty list so Items is never null before the first load.
            m_items = new GridViewItemCollection(m_objects);
            m_summaryDataModel = new SummaryDataModel(dataModel.Source);
            m_summaryItems = new SummaryItemCollection(m_summaryDataModel);
            m_viewDescription = new GridViewDescription();
            // The selection reads rows through this model, so the item collection has to exist
            // before it is created.
            m_selectionModel = new ObjectGridViewSelection(this);
        }

        #region Properties

        /// <summary>
        /// Gets the object store data model.
        /// </summary>
        public ObjectDataModel DataModel => m_dataModel;

        /// <summary>
        /// Gets the object selection model.
        /// </summary>
        public ObjectGridViewSelection SelectionModel => m_selectionModel;

        /// <summary>
        /// Gets the summary / histogram data model.
        /// </summary>
        public SummaryDataModel SummaryModel => m_summaryDataModel;

        /// <inheritdoc />
        public override IGridViewItemCollection Items => m_items;

        /// <inheritdoc />
        public override IGridViewItemCollection SummaryItems => m_summaryItems;

        /// <inheritdoc />
        public override bool ShowBarchart => m_summaryDataModel.ShowBarchart;

        /// <inheritdoc />
        public override void GetContent(calnera.gridview.GridViewRow row, GridViewColumn[] columns)
        {
            // currently constant values only
        }

        /// <summary>
        /// Gets the view description.
        /// </summary>
        public GridViewDescription ViewDescription => m_viewDescription;

        /// <summary>
        /// Gets the collection of left aligned grid view columns.
        /// </summary>
        public GridViewColumnCollection Columns
        {
            get => m_columns;
            set
            {
                // Unhooks the old collection first so a replaced column list no longer raises
                // ColumnsChanged.
                if (m_columns != null)
                {
                    m_columns.Changed -= OnColumnListChanged;
                }
                m_columns = value;
                if (m_columns != null)
                {
                    m_columns.Changed += OnColumnListChanged;
                }
            }
        }

        /// <summary>
        /// Gets all feature columns.
        /// </summary>
        public IEnumerable<FeatureColumn> FeatureColumns
        {
            get
            {
                if (m_columns == null)
                {
                    return Array.Empty<FeatureColumn>();
                }
                // Works on a copy from ToArray, so changes to the column list during enumeration
                // do not affect the result.
                return m_columns.ToArray().OfType<FeatureColumn>();
            }
        }

        /// <summary>
        /// Gets / sets the column by which the objects are sorted.
        /// </summary>
        public GridViewColumn SortColumn
        {
            get => m_sortColumn;
            set => m_sortColumn = value;
        }

        /// <summary>
        /// Gets an array of object view summary values.
        /// </summary>
        public string[] SummaryValues => m_summaryItems.Values;

        #endregion Properties

        /// <summary>
        /// Gets an array of all currently loaded objects.
        /// </summary>
        /// <param name="includeChildren">Set to <see langword="true"/> for including all children of sub groups and containers.</param>
        /// <returns>An array of object ids.</returns>
        public long[] GetObjectIds(bool includeChildren)
        {
            // Returns the ids of the top-level loaded objects, plus all nested children when
            // includeChildren is set.
            return includeChildren ? CollectIds(m_objects).ToArray() : m_objects.Select(x => x.Id).ToArray();
        }

        private static IEnumerable<long> CollectIds(IEnumerable<ObjectReference> items)
        {
            foreach (var item in items)
            {
                yield return item.Id;
                if (item is ParentObjectReference parent)
                {
                    foreach (var id in CollectIds(parent.Children))
                    {
                        yield return id;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the item in a specific row.
        /// </summary>
        /// <param name="row">The row index</param>
        /// <returns>The item or null.</returns>
        public ObjectReference GetItemAt(int row)
        {
            // Returns null for rows that are not ObjectReference items as well as for rows outside
            // the collection.
            return m_items.GetItemAt(row) as ObjectReference;
        }

        /// <summary>
        /// Expands or collapses grid view groups.
        /// </summary>
        /// <param name="groups">The group items.</param>
        /// <param name="expanded">Set to <see langword="true"/> for expanding / <see langword="false"/> for collapsing.</param>
        public void SetExpandedGroups(IEnumerable<IExpandableItem> groups, bool expanded)
        {
            foreach (var group in groups)
            {
                group.IsExpanded = expanded;
            }
            // Only a grouped collection keeps a list of visible rows that depends on expansion; a
            // flat collection needs no rebuild.
            if (Items is ObjectGridViewItemCollection oivic)
            {
                oivic.Rebuild();
            }
            // Raised after the rebuild so listeners read the new row count.
            OnItemsChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Expands or collapses a grid view group.
        /// </summary>
        /// <param name="group">The group item.</param>
        /// <param name="expanded">Set to <see langword="true"/> for expanding / <see langword="false"/> for collapsing.</param>
        public void SetExpandedGroup(IExpandableItem group, bool expanded)
        {
            group.IsExpanded = expanded;
            if (Items is ObjectGridViewItemCollection oivic)
            {
                oivic.Rebuild();
            }
            OnItemsChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Notifies listeners without reloading, so the grid repaints from the current items.
        /// </summary>
        public void ResetContent()
        {
            OnItemsChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Synchronously reloads all objects and features and builds the corresponding collection.
        /// </summary>
        /// <param name="viewDescription">the view description</param>
        /// <param name="monitor">The monitor to report load progress.</param>
        /// <returns>The loaded data.</returns>
        public AsyncLoadData LoadObjects(GridViewDescription viewDescription, IProgressMonitor monitor)
        {
            // Loads into a separate AsyncLoadData and leaves the model untouched; AssignData has
            // to be called to make the result visible.
            var data = new AsyncLoadData(m_dataModel.Source, viewDescription);
            // Objects have to be loaded before the view is created, because sorting and grouping
            // read data.Objects.
            InternalLoadObjects(data, monitor);
            InternalCreateView(data, monitor);
            return data;
        }

        /// <summary>
        /// A null argument resets the model to an empty view; missing parts of the data fall back
        /// to empty defaults.
        /// </summary>
        public void AssignData(AsyncLoadData data)
        {
            if (data == null)
            {
                m_objects = new List<ObjectReference>();
                m_items = new GridViewItemCollection(m_objects);
                m_viewDescription = new GridViewDescription();
            }
            else
            {
                m_objects = data.Objects ?? new List<ObjectReference>();
                m_items = data.View ?? new GridViewItemCollection(m_objects);
                m_viewDescription = data.ViewDescription ?? new GridViewDescription();
            }
            // Raised only after objects, items and description are all replaced, so listeners
            // never see a mixed state.
            OnItemsChanged(EventArgs.Empty);
        }

        public void UpdateSummaryItems()
        {
            // A disabled summary model yields no summary rows at all.
            string[] newValues = m_summaryDataModel.IsEnabled ? m_summaryDataModel.ActiveValueNames : Array.Empty<string>();
            if (newValues == null)
            {
                newValues = Array.Empty<string>();
            }

            // The count and the names are compared, so any change of the active values refreshes
            // the rows.
            if (newValues.Length != m_summaryItems.Count || !newValues.SequenceEqual(m_summaryItems.Values ?? Array.Empty<string>()))
            {
                m_summaryItems.SetValues(newValues);
                OnSummaryItemsChanged(EventArgs.Empty);
            }
        }

        private void OnColumnListChanged(object sender, ColumnListChangedEventArgs e)
        {
            ColumnsChanged?.Invoke(this, e);
        }

        private void InternalCreateView(AsyncLoadData data, IProgressMonitor monitor)
        {
            // The comparer has to be set before CreateItemCollection, because SortItems sorts by
            // SortValue with it.
            data.ViewDescription.SortComparer = ObjectReferenceFeatureLoader.FindComparer(data.ViewDescription.SortFeature, data.ViewDescription.SortValueIndex);
            data.View = CreateItemCollection(data.Objects, data.ViewDescription);
        }

        private IGridViewItemCollection CreateItemCollection(IEnumerable<ObjectReference> items, GridViewDescription sortDescription)
        {
            // Without any parent reference, a flat collection is enough and no group entries are
            // built.
            bool hasGroups = items.Any(x => x is ParentObjectReference);
            if (hasGroups)
            {
                // Recurses through CreateGridViewGroup, so each group's children are sorted with
                // the same description at every depth.
                return new ObjectGridViewItemCollection(SortItems(items, sortDescription).Select(item =>
                {
                    if (item is ParentObjectReference parent)
                    {
                        hasGroups = true;
                        return CreateGridViewGroup(parent, sortDescription);
                    }
                    // A null child collection marks a plain object that has no expandable group.
                    return new ObjectGridViewItemCollection.Entry(item, null);
                }));
            }
            return new GridViewItemCollection(SortItems(items, sortDescription).ToList());
        }

        private ObjectGridViewItemCollection.Entry CreateGridViewGroup(ParentObjectReference parent, GridViewDescription sortDescription)
        {
            var group = CreateItemCollection(parent.Children, sortDescription);
            return new ObjectGridViewItemCollection.Entry(parent, group);
        }

        /// <summary>
        /// Without a sort feature, objects are ordered by id; with one, by SortValue using the
        /// comparer found for that feature.
        /// </summary>
        private IEnumerable<ObjectReference> SortItems(IEnumerable<ObjectReference> items, GridViewDescription sortDescription)
        {
            if (sortDescription.SortDirection == SortDirection.Ascending)
            {
                return sortDescription.SortFeature == null            
                    ? items.OrderBy(x => x.Id)
                    : items.OrderBy(x => x.SortValue, sortDescription.SortComparer);
            }
            return sortDescription.SortFeature == null
                ? items.OrderByDescending(x => x.Id)
                : items.OrderByDescending(x => x.SortValue, sortDescription.SortComparer);
        }

        /// <summary>
        /// Synchronously reloads all objects and features.
        /// </summary>
        /// <param name="monitor">The monitor to report load progress.</param>
        private void InternalLoadObjects(AsyncLoadData data, ICancelMonitor monitor)
        {
            // Always starts a fresh list, so a source without a factory yields an empty but
            // non-null object list.
            data.Objects = new List<ObjectReference>();
            var source = data.Source;
            if (source.Factory == null)
            {
                return;
            }
            var viewDescription = data.ViewDescription;
            if (viewDescription.SortFeature == null)
            {
                // use table index (sorting is also independent of viewing mode)
                source.LoadObjects(viewDescription.DataViewType, data.Objects, monitor);
            }
            else
            {
                // load all required features
                ObjectReferenceFeatureLoader.LoadFeatures(viewDescription.DataViewType, source, data.Objects, data.ViewDescription, monitor);
            }
        }

    }
}
