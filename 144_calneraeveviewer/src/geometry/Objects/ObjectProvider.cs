using calnera.browser;
using calnera.eve;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstore.meshing;
using calnera.objectstore.styles;
using calnera.visionui;
using System.Collections.Generic;
using System.Linq;
using static calnera.objectstore.ObjectStoreExtensions;
using DocumentStorageType = calnera.browser.image.DocumentStorageType;

namespace calnera.eveviewer.geometry.objects
{
    /// <summary>
    /// Provides access to the current <see cref="Document"/>, it's <see cref="IObjectStore">object store</see>,
    /// the currently set <see cref="ObjectFilterMode">filter-mode</see> with it's <see cref="ObjectFilterSettings">setting</see>, the
    /// <see cref="Styles">object style engine</see>, and the set of <see cref="SelectedObjectIds">selected object ids</see>.
    /// </summary>
    partial class ObjectProvider
    {
        #region Fields

        // set in constructor
        private HashSet<long> m_objectSelection;

        // set by method 'Initialize'
        private Document m_document;
        private IObjectStoreFactory m_storeFactory;
        private DocumentStorageType m_storageType;

        // set by method 'SetStyles'
        private IObjectStyleEngine m_styles;

        // set by method 'SetTagFilter'
        private ObjectFilterMode m_filterMode;
        private ObjectFilterSettings m_primary;
        private ObjectFilterSettings m_secondary;

        #endregion

        #region Properties

        /// <summary>
        /// Gets a reference to the set <see cref="Document"/> with the initialize <see cref="Initialize"/> method.
        /// </summary>
        public Document Document => m_document;

        /// <summary>
        /// Gets whether this<see cref="ObjectProvider"/> is configured to use the analysis store.
        /// </summary>
        public bool UseAnalysis => m_storageType == DocumentStorageType.Analysis;

        /// <summary>
        /// Gets the set storage type with the initialize <see cref="Initialize"/> method.
        /// </summary>
        public DocumentStorageType StorageType => m_storageType;

        /// <summary>
        /// Gets the set tag-filter mode set by the <see cref="SetTagFilter"/> method.
        /// </summary>
        public ObjectFilterMode FilterMode => m_filterMode;

        /// <summary>
        /// Gets the set primary filter setting set by the <see cref="SetTagFilter"/> method.
        /// </summary>
        public ObjectFilterSettings Primary => m_primary;

        /// <summary>
        /// Gets the set secondary filter setting set by the <see cref="SetTagFilter"/> method.
        /// </summary>
        public ObjectFilterSettings Secondary => m_secondary;

        /// <summary>
        /// Gets the set style-engine set with the <see cref="SetStyles"/> method.
        /// </summary>
        public IObjectStyleEngine Styles => m_styles;

        /// <summary>
        /// Gets the set of selected object ids set by the <see cref="SetViewSelection"/> method.
        /// </summary>
        public HashSet<long> SelectedObjectIds => m_objectSelection;

        #endregion

        /// <summary>
        /// Creates a new instance of the <see cref="ObjectProvider"/> class.
        /// </summary>
        public ObjectProvider()
        {
            m_objectSelection = new HashSet<long>();
        }

        /// <summary>
        /// Gets whether the given object id is selected or not.
        /// </summary>
        /// <param name="objectId">Object id to check</param>
        /// <returns><see langword="true"/> if the object is selected, <see langword="false"/> otherwise</returns>
        public bool IsSelected(long objectId) => m_objectSelection.Contains(objectId);

        /// <summary>
        /// Initializes this instance with the given <see cref="Document"/> and identifying whether it should use the
        /// <see cref="DocumentStorageType.Analysis" /> storage or the default filtering.
        /// </summary>
        /// <param name="document">The document containing the object store to provide access to</param>
        /// <param name="useAnalysis">Identifies whether the analysis objects or the default objects should be accessible</param>
        public void Initialize(Document document, bool useAnalysis)
        {
            m_document = document;
            // Initialize resets the filter to Tag mode with default primary settings and no
            // secondary filter, dropping any earlier SetTagFilter state.
            m_storageType = useAnalysis ? DocumentStorageType.Analysis : DocumentStorageType.ObjectStore;
            m_storeFactory = DocumentObjectStore.GetStore(document, useAnalysis);
            m_filterMode = ObjectFilterMode.Tag;
            m_primary = new ObjectFilterSettings();
            m_secondary = null;
        }

        /// <summary>
        /// Sets the tag-filter with the given tag-filter-mode and tag-filter-settings.
        /// </summary>
        /// <param name="filterMode">The filter mode that should be applied</param>
        /// <param name="primary">Passing the primary part of the tag-filter</param>
        /// <param name="secondary">Passing the secondary part of the tag-filter</param>
        /// <returns><see langword="true"/> if the tag-filter has changed, <see langword="false"/> otherwise</returns>
        public bool SetTagFilter(ObjectFilterMode filterMode, ObjectFilterSettings primary, ObjectFilterSettings secondary)
        {
            // Compares the filter settings by reference, so an equal but newly built settings
            // object still counts as a change and returns true.
            if (m_filterMode == filterMode && m_primary == primary && m_secondary == secondary)
            {
                return false;
            }
            m_filterMode = filterMode;
            // A null primary becomes empty default settings, so the primary filter is never null
            // after this call; a null secondary is kept and means no secondary filter.
            m_primary = primary ?? new ObjectFilterSettings();
            m_secondary = secondary;
            return true;
        }

        /// <summary>
        /// Sets the object style engine.
        /// </summary>
        /// <param name="styles">Object style engine to set</param>
        public void SetStyles(IObjectStyleEngine styles)
        {
            m_styles = styles;
        }

        /// <summary>
        /// Sets the view selection of the view the object-selection belongs to that this <see cref="ObjectProvider"/>
        /// should provide the current selected objects for.
        /// </summary>
        /// <param name="selection">View selection of the corresponding view, may be <see langword="null"/></param>
        public void SetViewSelection(ViewSelection selection)
        {
            if (selection != null && selection.Count > 0)
            {
                // The ids are copied into a new set, so later changes to the selection do not show
                // here until this method is called again.
                m_objectSelection = new HashSet<long>(selection.ToArray());
            }
            else
            {
                m_objectSelection = new HashSet<long>();
            }
        }

        /// <summary>
        /// Gets the initialized object store.
        /// </summary>
        /// <returns><see cref="IObjectStore"/> instance</returns>
        internal IObjectStore GetObjectStore()
        {
            // Before Initialize, this returns null instead of throwing.
            return m_storeFactory?.CreateStore();
        }

        /// <summary>
        /// Gets the initialized object store factory.
        /// </summary>
        /// <returns><see cref="IObjectStoreFactory"/> instance</returns>
        internal IObjectStoreFactory GetObjectStoreFactory()
        {
            return m_storeFactory;
        }

        /// <summary>
        /// Gets the primary/secondary tags.
        /// </summary>
        /// <param name="primary"><see langword="true"/> if the primary tags should be returned, <see langword="false"/> for the secondary tags.</param>
        /// <returns>Collection of primary tags</returns>
        internal List<string> GetTags(bool primary)
        {
            if (primary)
            {
                if(Primary?.Tags != null)
                    return Primary.Tags.ToList();
            }
            if (!primary)
            {
                if (Secondary?.Tags != null)
                    return Secondary.Tags.ToList();
            }
            return new List<string>();
        }

        /// <summary>
        /// Gets all the objects for the given object store and object ids within the given region of interest.
        /// </summary>
        /// <param name="store">Object store to query from</param>
        /// <param name="objectIds">Object ids to get the objects for</param>
        /// <param name="roi">Region of interest</param>
        /// <returns>Collection of objects with its part collections, read from the initialized object store</returns>
        internal (IEnumerable<ObjectInfo> primary, IEnumerable<ObjectInfo> secondary, long objectCount) GetObjects(
            IObjectStore store, ScopeID scopeID, long[] objectIds, int[] roi, int timePoint)
        {
            (IEnumerable<ObjectInfo> primary, long count) = GetObjects(store, scopeID, objectIds, roi, timePoint, m_primary, requireChildren: m_filterMode == ObjectFilterMode.Merge);

            (IEnumerable<ObjectInfo> secondary, long countSecondary) = GetObjects(store, scopeID, objectIds, roi, timePoint, m_secondary, requireChildren: false);

            // The count is the sum of both queries. Because the secondary query is not told to
            // leave out the primary objects, an object matching both filters counts twice.
            return (primary, secondary, count + countSecondary);
        }

        /// <summary>
        /// Gets all the objects for the given object store and object ids within the given region of interest.
        ///
        /// <note>
        /// Do not call this method directly. Use <see cref="GetObjects(IObjectStore, ScopeID, long[], int[], int)"/>.
        /// </note>
        /// </summary>
        /// <param name="store">Object store to query from</param>
        /// <param name="objectIds">Object ids to get the objects for</param>
        /// <param name="roi">Region of interest</param>
        /// <param name="filter">Tag-filter settings</param>
        /// <param name="requireChildren">Whether the requested objects need to have children or not</param>
        /// <returns>Collection of objects with its part collections, read from the given object store</returns>
        private static (IEnumerable<ObjectInfo> objects, long count) GetObjects(IObjectStore store, ScopeID scopeID, long[] objectIds, int[] roi, int timePoint, ObjectFilterSettings filter, bool requireChildren)
        {
            // A null filter, or an empty but non-null ParentIds array, gives an empty result with
            // count 0 and never queries the store. A null ParentIds does not restrict by parent.
            if (filter == null || filter.ParentIds != null && filter.ParentIds.Length == 0)
            {
                // most likely we have a tag filter selection in a level with none of the filter tags -> return empty set

                return (new List<ObjectInfo>(), 0);
            }

            // The roi holds origin then extent: [x, y, z, width, height, depth]. For example {10,
            // 20, 0, 5, 5, 1} gives X 10..15, Y 20..25, Z 0..1. The time range is the single given
            // time point.
            var bounds = new SelectionBounds
            {
                X1 = roi[0],
                Y1 = roi[1],
                Z1 = roi[2],
                X2 = roi[0] + roi[3],
                Y2 = roi[1] + roi[4],
                Z2 = roi[2] + roi[5],
                T1 = timePoint,
                T2 = timePoint
            };

            var sel = new Selection();
            sel.SetScope(scopeID);
            sel.SetBounds(bounds);

            // A null or empty id array leaves the selection without an id range, so it is not
            // restricted by id.
            if (objectIds != null && objectIds.Length > 0)
                sel.SetIdRange(objectIds);

            sel.SetTags(filter.Tags);
            sel.TagMode = filter.AllTags ? TagSelectionMode.All : TagSelectionMode.Any;
            sel.ObjectTypes = filter.ObjectTypes;
            sel.ParentIds = filter.ParentIds;
            sel.RequireChildren = requireChildren;

            // force the reading of the part collection (implicitly all parts)
            // needed for mesh creation
            sel.SetParts(ObjectParts.Attributes | ObjectParts.Collections | ObjectParts.Relations);

            // The count is read in a separate query from the load, then narrowed to int before
            // being returned as long.
            int count = (int)store.GetObjectCount(sel);
            // The object sequence comes back as returned by the helper, and the count is taken on
            // its own, so the two are not checked against each other.
            return (ObjectStoreHelper.LoadObjects(store, sel), count);
        }

        /// <summary>
        /// Gets all the object ids for object within the given region of interest.
        /// </summary>
        /// <param name="store">Object store to query from</param>
        /// <param name="monitor">Progress monitor interface to provide visual feedback to the user</param>
        /// <param name="roi">Region of interest</param>
        /// <param name="limit">Object-id limit, <see cref="ObjectIdCollector.NO_LIMIT"/> for no limit</param>
        /// <returns>Find result</returns>
        internal FindIdResult FindObjectIds(ObjectStore store, IProgressMonitor monitor, ScopeID scopeID, int[] roi, int timePoint, int limit)
        {
            // A limit of 0 returns empty sets at once, without querying, and with HasMore false
            // even if objects exist.
            if (store == null || limit == 0)
            {
                // no object store available
                return new FindIdResult
                {
                    Primary = new List<long>(),
                    Secondary = new List<long>(),
                    HasMore = false
                };
            }

            var result = new FindIdResult();

            IEnumerable<long> primary = FindObjectIds(store, scopeID, roi, timePoint, m_primary, requireChildren: m_filterMode == ObjectFilterMode.Merge);
            // The primary ids are collected first and take up the limit; the secondary ids only
            // get what is left.
            result.Primary = primary.ToLimitedSet(monitor, limit, out result.HasMore);

            // The limit is reduced by the number of distinct primary ids. For example, a limit of
            // 100 with 60 primary ids leaves 40 for the secondary ids. NO_LIMIT is kept as is,
            // so the secondary ids are collected without a limit.
            if (limit != ObjectIdCollector.NO_LIMIT)
                limit -= result.Primary.Count;
            if (m_secondary != null && (limit > 0 || limit == ObjectIdCollector.NO_LIMIT))
            {
                IEnumerable<long> secondary = FindObjectIds(store, scopeID, roi, timePoint, m_secondary, requireChildren: false);
                // The secondary ids leave out every primary id, so the two sets never overlap.
                // HasMore is overwritten here, so a true value from the primary step is lost once
                // the secondary step runs.
                result.Secondary = secondary.ToLimitedList(result.Primary, limit, out result.HasMore);
            }
            else
            {
                // Without a secondary filter, or once the limit is used up, Secondary is an empty
                // list rather than null.
                result.Secondary = new List<long>();
            }
            return result;
        }

        /// <summary>
        /// Get the object ids under the set tag filter for the given object store and within the given region of interest.
        /// </summary>
        /// <param name="store">Object store to query from</param>
        /// <param name="roi">Region of interest, may be <see langword="null"/></param>
        /// <param name="filterSettings">Tag-filter settings, <see cref="Document"/></param>
        /// <param name="requireChildren">Whether the requested objects need to have children or not</param>
        /// <returns>Collection of object ids</returns>
        private IEnumerable<long> FindObjectIds(ObjectStore store, ScopeID scopeID, int[] roi, int timepoint, ObjectFilterSettings filterSettings, bool requireChildren)
        {
            // filterSettings is dereferenced without a null check, so callers must pass a non-null
            // value. m_primary is never null after Initialize or SetTagFilter.
            if (filterSettings.ParentIds != null && filterSettings.ParentIds.Length == 0)
            {
                // most likely we have a tag filter with only secondary objects and the merge mode active
                // merge mode asks us to also consider objects without a filter tag

                return System.Array.Empty<long>();
            }

            var filter = new FindObjectIdSelection
            {
                ScopeId = scopeID,
            };
            // With a null roi the spatial bounds are left at their defaults, and only the time
            // point, tags, types and parents filter the ids.
            if (roi != null)
            {
                filter.X1 = roi[0];
                filter.Y1 = roi[1];
                filter.Z1 = roi[2];
                filter.X2 = roi[0] + roi[3];
                filter.Y2 = roi[1] + roi[4];
                filter.Z2 = roi[2] + roi[5];
            }
            filter.T = timepoint;
            filter.RequireChildren = requireChildren;
            filter.Tags = filterSettings.Tags;
            filter.TagMode = filterSettings.AllTags ? TagSelectionMode.All : TagSelectionMode.Any;
            filter.ObjectTypes = filterSettings.ObjectTypes;
            filter.ParentIds = filterSettings.ParentIds;
            return ObjectStoreHelper.FindObjectIds(store, filter);
        }

        /// <summary>
        /// Sets the document dirty.
        /// </summary>
        internal void SetDirty()
        {
            DocumentObjectStore.SetDirty(m_document, m_storageType);
        }

        /// <summary>
        /// Encodes and saves the given <see cref="GeometryInstance"/> to the <see cref="Document"/>'s store.
        /// </summary>
        /// <param name="model">Model of the corresponding window.</param>
        /// <param name="name">Name of the new object</param>
        /// <param name="geo">Geometry to save</param>
        /// <param name="color">Surface color</param>
        /// <param name="tag">Classification tag for the cells</param>
        internal static void SaveAsSurfaceObject(StackViewModel model, string name, GeometryInstance geo, System.Drawing.Color color, string tag = null)
        {
            // The mesh is wrapped with quality 100 and no smoothing before it is saved.
            var mesh = new CachedGeometry
            {
                Geometry = geo,
                Quality = 100,
                SmoothingIterations = 0
            };
            SaveAsSurfaceObject(model, name, mesh, color, tag);
        }

        /// <summary>
        /// Gets the name of the given object id.
        /// </summary>
        /// <param name="objectId">Id of the object for which the name should be returned</param>
        /// <returns>Name of the object, if any object with <paramref name="objectId"/> exists, <see cref="string.Empty"/> otherwise</returns>
        internal string GetNameForId(long objectId)
        {
            // Any failure, including a missing object, a null info or a call before Initialize,
            // gives string.Empty.
            try
            {
                using IObjectStoreCommands commands = m_storeFactory.CreateCommands();
                var info = commands.GetObject(objectId);
                return info.Name;
            }
            catch { }

            return string.Empty;
        }
    }
}
