using System;
using System.Collections.Generic;
using System.Linq;

using calnera.gridview;
using calnera.gridview.data;

using calnera.browser;
using calnera.browser.image;

using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstore.features;

using calnera.objectstoreui.dialog;

using calnera.browser.jobs;
using calnera.browser.util;

using calnera.ImageAbstraction;
using System.Windows.Forms;

namespace calnera.objectstoreui.data {
    /// <summary>
    /// Filter state for which objects are shown. Compared by value, so two selections with the same
    /// fields count as equal even when they are distinct instances.
    /// </summary>
    internal class ObjectSelection
    {
        public string[]? Tags;

        public bool     AllTags;

        public long[]? ParentIds;

        public int?     Z;
        public int?     T;

        public int?     ObjectType;

        public ObjectSelection()  { }

        /// <summary>
        /// Shallow copy: Tags and ParentIds are shared arrays, so callers must replace them rather
        /// than edit them in place, or both copies change.
        /// </summary>
        public ObjectSelection GetCopy() {
            var copy = new ObjectSelection();
            copy.Tags          = this.Tags;
            copy.AllTags       = this.AllTags;
            copy.ParentIds     = this.ParentIds;
            copy.Z             = this.Z;
            copy.T             = this.T;
            copy.ObjectType    = this.ObjectType;

            return copy;
        }

        static public bool operator == (ObjectSelection a, ObjectSelection b) {
            // Casts to object so the null checks do not recurse into this operator. Two nulls are
            // equal; one null is never equal to a non-null selection.
            if (((object)a == null) ||  ((object)b == null))
                return ((object)a == null) && ((object)b == null);
            return (a.Z == b.Z)
                    && (a.T == b.T)
                    && (a.ObjectType == b.ObjectType)
                    && (a.AllTags == b.AllTags)
                    && (visionui.ObjectViewSettings.IsEqual(a.Tags, b.Tags))
                    && (visionui.ObjectViewSettings.IsEqual(a.ParentIds, b.ParentIds));
        }

        static public bool operator != (ObjectSelection a, ObjectSelection b) {
            return ! (a == b);
        }

        public void UpdateFromSettings(calnera.browser.StackViewModel model, visionui.ObjectFilterSettings filterSettings) {
            if (filterSettings != null) {
                Tags        = filterSettings.Tags;
                AllTags     = filterSettings.AllTags;
                ParentIds   = filterSettings.ParentIds;
                // A single object type is kept only when exactly one is set; zero or several types
                // leave ObjectType null, meaning no type filter.
                ObjectType  = filterSettings.ObjectTypes != null && filterSettings.ObjectTypes.Length == 1 ? filterSettings.ObjectTypes[0] : null;
                // Z and T are reset first, so they stay null unless the settings ask for the
                // current plane or tick and a model is present.
                Z           = null;
                T           = null;
                if (model != null) {
                    if (filterSettings.CurrentZ) Z = (int) model.getPlane();
                    if (filterSettings.CurrentT) T = (int) model.getTick();
                }
            }
            else {
                // Without settings, the tag, parent and type filters are cleared. Z and T keep
                // their previous values.
                Tags        = null;
                AllTags     = false;
                ParentIds   = null;
                ObjectType  = null;
            }
        }

        override public bool Equals(object obj) {
            var other = obj as ObjectSelection;
            return this == other;
        }

        /// <summary>
        /// Must agree with the == operator: it uses the same six fields, with 0 standing in for a
        /// null nullable.
        /// </summary>
        override public int GetHashCode() {
            var hashes = new int[6];
            hashes[0] = HashHelper.GetHashCode(ParentIds);
            hashes[1] = HashHelper.GetHashCode(Tags);
            hashes[2] = AllTags.GetHashCode();
            hashes[3] = Z == null ? 0 : ((int)Z).GetHashCode();
            hashes[4] = T == null ? 0 : ((int)T).GetHashCode();
            hashes[5] = ObjectType == null ? 0 : ((int)ObjectType).GetHashCode();
            return HashHelper.CombineHashes(hashes);
        }
    }

    /// <summary>
    /// Holds the document, image and object store that objects are read from, and the current
    /// selection. Raises Changed and SelectionChanged unless updates are suspended.
    /// </summary>
    internal class ObjectSource
    {
        public event EventHandler? Changed;
        public event EventHandler? SelectionChanged;

        protected ObjectSelection    m_selection = new ObjectSelection();

        protected IObjectStoreFactory?  m_storeFactory;

        protected bool                  m_enabled = true;

        private int                     m_suspendUpdate;

        public Document? Document { get; private set; }

        public IImage5D? Image { get; private set; }

        public DocumentStorageType StorageType { get; private set; }

        public IObjectStoreFactory? Factory { get { return m_storeFactory; } }

        public ScopeID? ScopeID { get; private set; }

        public bool IsEnabled {
            get {
                return m_enabled;
            }
            set {
                if (m_enabled != value) {
                    m_enabled = value;
                    OnChanged(EventArgs.Empty);
                }
            }
        }

        public ObjectSelection Selection {
            get {
                return m_selection;
            }
        }

        /// <summary>
        /// Edits a copy and swaps it in only if it differs, so an update that changes nothing
        /// raises no events. The previous Selection instance is never changed in place.
        /// </summary>
        public void UpdateSelection(Action<ObjectSelection> updateFunc) {
            var copy = m_selection.GetCopy();
            updateFunc(copy);
            if (m_selection != copy) {
                m_selection  = copy;
                OnSelectionChanged(EventArgs.Empty);
                OnChanged(EventArgs.Empty);
            }
        }

        public void SetSource(calnera.browser.Document? document, IImage5D? image, DocumentStorageType storageType) {
            Document = document;
            Image    = image;
            StorageType = storageType;

            // A store is opened only for a document with real storage. Otherwise factory and scope
            // are both null, and anything that reads them must handle null.
            if ((document != null) && (storageType != DocumentStorageType.NONE)) {
                m_storeFactory  = DocumentObjectStore.GetStore(Document!, storageType);
                ScopeID         = image != null ? m_storeFactory.GetScopeID(image) : (ScopeID?) null;
            }
            else {
                m_storeFactory  = null;
                ScopeID         = null;
            }
            // A new source always starts with an empty selection, and filters from the previous
            // document are dropped.
            m_selection     = new ObjectSelection();
            OnChanged(EventArgs.Empty);
        }

        public void SetSource(calnera.browser.Document? document, IImage5D? image, bool useAnalysisStore) {
            // The analysis store maps to IN_RAM storage and the normal store to ON_DISK.
            SetSource(document, image, useAnalysisStore ? DocumentStorageType.IN_RAM : DocumentStorageType.ON_DISK);
        }

        public void SetSource(IImage5D? image) {
            if (Image != image) {
                Image   = image;
                // Only the image changes here; the factory is kept. If no factory exists, ScopeID
                // becomes null.
                ScopeID = image != null ? m_storeFactory?.GetScopeID(image) : null;
                OnChanged(EventArgs.Empty);
            }
        }

        public void SetSource(DocumentStorageType storageType) {
            if (StorageType != storageType) {
                SetSource(Document, Image, storageType);
            }
        }

        /// <summary>
        /// Calls nest. Each BeginUpdate needs a matching EndUpdate, or events stay suppressed for
        /// good.
        /// </summary>
        public void BeginUpdate() {
            m_suspendUpdate++;
        }

        /// <summary>
        /// Both events fire after every EndUpdate, even if nothing changed. Inner EndUpdate calls
        /// of a nested pair fire nothing, since the counter is still above zero.
        /// </summary>
        public void EndUpdate() {
            m_suspendUpdate--;
            OnChanged(EventArgs.Empty);
            OnSelectionChanged(EventArgs.Empty);
        }

        protected void OnChanged(EventArgs e) {
            if (m_suspendUpdate == 0) 
                Changed?.Invoke(this, e);
        }

        protected void OnSelectionChanged(EventArgs e) {
            if (m_suspendUpdate == 0)
                SelectionChanged?.Invoke(this, e);
        }

    }

    internal class ParentObjectReference: ObjectReference, IExpandableItem
    {
        override public bool HasChildren { get { return true; } }

        public IEnumerable<ObjectReference>?    Children { get; set; }
        public bool                             IsExpanded { get; set; }
        public IGridViewItemCollection?         Items { get; set; }
    }

    /// <summary>
    /// The Viewmodel for the features summary panel
    /// </summary>
    internal class SummaryDataModel
    {
        public event EventHandler? ConfigurationChanged;

        private readonly ObjectReferenceSource  m_source;

        private GridViewRow[]                   m_rows;

        private long[]                          m_objectIds;
        private FeatureValueReference[]         m_features;

        /// <summary>
        /// Row order here must match the indices 0 to 5 used in LoadValues.
        /// </summary>
        internal static string[] ValueNames     => new string[] {"Min", "Max", "Sum", "Mean", "SD", "Count"};

        #region Construction
        public SummaryDataModel(ObjectReferenceSource source) {
            m_source    = source;

            IsEnabled     = false;
            SelectedOnly  = true;
            ShowBarchart = true;
            // Kept sorted so that Configure can compare it with a sorted incoming list.
            ActiveValueNames = ValueNames.OrderBy(x=>x).ToArray();  // alphabetical order
            Initialize(Array.Empty<long>(), Array.Empty<FeatureValueReference>());
        }

        public int ObjectCount { get { return m_objectIds.Length; } }
        public GridViewRow[] Rows { get { return m_rows; } }
        #endregion

        #region Config
        public string[] ActiveValueNames     { get;private set; }
        public bool SelectedOnly      { get;private set; }
        public bool IsEnabled         { get;private set; }
        public bool ShowBarchart      { get;private set; }

        public void Configure(SummarySetting settings) {
            var activeValueNames = settings.ActiveValueNames ?? Array.Empty<string>();
            // A summary with no active value names is treated as disabled, whatever the settings
            // say.
            var isEnabled        = settings.IsEnabled && activeValueNames.Length > 0;
            var selectedOnly     = settings.SelectedOnly;
            var showBarchart     = settings.ShowBarchart;
            // Sorts the settings array in place, so the caller's array is reordered and then held
            // by this model.
            Array.Sort(activeValueNames);   // canonical order

            // ConfigurationChanged fires only when something actually differs, so listeners are
            // not re-run for identical settings.
            if ( (IsEnabled != isEnabled)
                || (SelectedOnly != selectedOnly) 
                || (ShowBarchart != showBarchart)
                || ! ActiveValueNames.SequenceEqual(activeValueNames) ) {

                IsEnabled        = isEnabled;
                ShowBarchart     = showBarchart;
                SelectedOnly     = selectedOnly;
                ActiveValueNames = activeValueNames;
                ConfigurationChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public void Initialize(long[] objectIds, FeatureValueReference[] features) {
            // Null inputs become empty arrays, so ObjectCount and LoadValues never see null.
            m_objectIds         = objectIds    ?? new long[0];
            m_features          = features     ?? new FeatureValueReference[0];
            // Rebuilds the rows with only the name column filled. Values already loaded are
            // dropped until LoadValues runs again.
            m_rows = ValueNames.Select(name => { 
                var row = new GridViewRow(name);
                row.SetContent(FeatureColumn.GetId("calnera.analysis.features.name", 0), name);
                return row;
            }).ToArray();
        }

        #endregion

        #region Calculations
        /// <summary>
        /// Calculation of the values
        /// </summary>
        /// This function is typically called from background thread.
        public bool LoadValues(IProgressMonitor monitor) {
            // Takes a local reference, so an Initialize call during loading swaps m_rows without
            // these writes going to the new rows.
            var rows     = m_rows;
            var useStore = m_source.StorageType == DocumentStorageType.IN_RAM;
            var statistics = StatisticsCalculator.Run(monitor, (IDocument)m_source.Document!, useStore, m_objectIds, m_features);
            foreach (var statistic in statistics) {
                var columnId = FeatureColumn.GetId(statistic.Descriptor.Id!, statistic.ValueIndex);
                rows[0].SetContent(columnId, statistic.Min);
                rows[1].SetContent(columnId, statistic.Max);
                rows[2].SetContent(columnId, statistic.Sum);
                rows[3].SetContent(columnId, statistic.Mean);
                rows[4].SetContent(columnId, statistic.SD);
                // Count is stored as a long, unlike the other statistics.
                rows[5].SetContent(columnId, (long)statistic.Count);
            }
            return true;
        }
        #endregion

        public void LoadValuesFinished(bool result) { 

        }

        public SummarySetting ToSetting() {
            return new SummarySetting() {
                IsEnabled        = this.IsEnabled,
                ShowBarchart     = this.ShowBarchart,
                SelectedOnly     = this.SelectedOnly,
                ActiveValueNames = this.ActiveValueNames,
            };
        }
    }
}


namespace calnera.objectstoreui.data
{
    public class TagReference
    {
        /// <summary>
        /// Id of the tag in the objectstore
        /// </summary>
        public long TagId { get; set; }
        /// <summary>
        /// Tag name
        /// </summary>
        public string TagName { get; set; }
        /// <summary>
        /// Is this tag part of the current selection? All is displayed as special case
        /// </summary>
        public bool Selected { get; set; }

        /// <summary>
        /// Convert to string for listboxes
        /// </summary>
        public override string ToString()
        {
            return TagName;
        }

        /// <summary>
        /// Check if two TagReferences are the same. 
        /// If the refs are null (and only if both are null) the function will
        /// return true.
        /// </summary>
        public static bool AreSame(TagReference? a, TagReference? b) {
            // Equality includes Selected, so the same tag with a different selection state counts
            // as different.
            if (a == null || b == null)
                return a == null && b == null;
            return a.TagId == b.TagId && a.TagName == b.TagName && a.Selected == b.Selected;
        }

        /// <summary>
        /// Check if two TagReference lists are the same. 
        /// If the lists are null (and only if both are null) the function will
        /// return true.
        /// </summary>
        public static bool AreSame(TagReference[]? a, TagReference[]? b) {
            // Order matters: the same tags in another order are not the same.
            if (a == null || b == null)
                return a == null && b == null;

            if (a.Length != b.Length)
                return false;

            for (int i = 0; i < a.Length; i++) {
                if (!AreSame(a[i], b[i]))
                    return false;
            }

            return true;
        }
    }
}
