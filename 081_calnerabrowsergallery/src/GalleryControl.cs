// GalleryControl.cs
using System;
using System.Collections.Generic;
using System.ComponentModel; // for virtual ISynchronizeInvoke
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace calnera.browser.gallery
{
    public partial class GalleryControl : System.Windows.Forms.Panel, GalleryInteractionProvider
    {
        /// <summary>
        /// Milliseconds the one-shot timer waits after a scale change before refresh(true) re-reads
        /// every cached image; initialize sets it to 1000, and with 0 no timer is created and the
        /// cache is invalidated at once by that scale change's own refresh.
        /// </summary>
        private int m_CacheUpdateDelay;
        /// <summary>
        /// Backing delegate for SelectionChangedEvent; the synchronized add/remove accessors
        /// combine into it and raise_SelectionChangedEvent copies it to a local before invoking.
        /// </summary>
        private SelectionChangedEventHandler _SelectionChangedEvent;
        private SelectionDoubleClickedEventHandler _SelectionDoubleClickedEvent;
        private bool m_AutoSelect;
        private VisibleAreaChangedEventHandler _VisibleAreaChangedEvent;
        /// <summary>
        /// Set to true by initialize; only the DrawGroupSeparators property reads and writes it
        /// here.
        /// </summary>
        private bool m_DrawGroupSeparators;

        /// <summary>
        /// Doubles as the initialization marker: IsInitialized is true as soon as initialize has
        /// created this container, and the container owns the three BackgroundWorkers so
        /// Dispose(true) disposes them through it.
        /// </summary>
        private System.ComponentModel.IContainer components;

       #region parameters

        /// <summary>
        /// First item of the current visible collection; set to null at the start of every gallery
        /// initialization and refreshed whenever the visible collection is recomputed.
        /// </summary>
        private GalleryItemReference m_firstVisibleItem;
        /// <summary>
        /// Ordered selection list: index 0 is what getSelection reports, addSelection appends and
        /// setSelection replaces the whole list.
        /// </summary>
        private List<GalleryItemReference> m_selection;
        /// <summary>
        /// Inner drawing surface in the top-left table cell; all mouse, key and focus handlers are
        /// attached to it and its Size is used as the visible area size.
        /// </summary>
        private ContentPanel m_panel;

        /// <summary>
        /// Built from the styler's background image (tiled) or color; createPanelBackgroundBrush
        /// replaces it and disposes the previous brush.
        /// </summary>
        private System.Drawing.Brush m_backgroundBrush;

        private GalleryItemProvider m_itemProvider = null;
        private GalleryItemThumbnailer m_itemThumbnailer = null;
        private GalleryItemStyler m_itemStyler = null;
        private GalleryLayouter m_itemLayouter = null;
        private GalleryInteractionHandler m_interactionHandler = null;

        /// <summary>
        /// Fine offsets are the pixel distance from m_topLeftLayoutPos to the top-left corner the
        /// panel actually shows, so the visible top equals collection origin plus offset; e.g.
        /// origin Y 1000 and offset 35 show layout row 1035 at the panel's top edge.
        /// </summary>
        private int m_fineScrollOffsetX = 0;
        private int m_fineScrollOffsetY = 0;

        /// <summary>
        /// Cache of loaded items keyed by reference; every read and write here goes through
        /// m_itemCacheLockObject, and initializeCache swaps in a new dictionary instead of clearing
        /// it.
        /// </summary>
        private Dictionary<GalleryItemReference, CacheItem> m_itemCache;
        /// <summary>
        /// Set by initializeCache to 1.5 times usefulCacheSize and used as the new dictionary's
        /// capacity; eviction compares against usefulCacheSize() instead.
        /// </summary>
        private int m_itemCacheSize;   // initial cache size
        /// <summary>
        /// Zero means the value has to be recomputed: resetCacheSize writes 0 and the next
        /// usefulCacheSize call derives a fresh value from the visible items.
        /// </summary>
        private int m_usefulCacheSize; // currently useful size: depends on number of visible items
        /// <summary>
        /// Recency order of the cached items: First is the least recently used, Add appends as most
        /// recent, and each cache hit moves the item to the end.
        /// </summary>
        private LruCache m_itemCacheLruList;

        /// <summary>
        /// Items the layouter reports for the current visible area; null before the first layout
        /// and while a gallery initialization runs, which makes most public queries return null or
        /// do nothing. Writers hold m_visibleItemsLockObject; readers often copy it to a local
        /// first.
        /// </summary>
        private VisibleGalleryItemCollection m_visibleItems = null;
        /// <summary>
        /// Origin of the visible collection's layout area in layout coordinates; Point.Empty when
        /// no items are visible.
        /// </summary>
        private Point m_topLeftLayoutPos;

        // tool tips
        private ToolTip m_toolTip;
        /// <summary>
        /// Backing fields of UseToolTip, UseMultiSelect and UseReturnKeyLikeDoubleClick; initialize
        /// sets the return-key option to true.
        /// </summary>
        private bool m_useToolTip;
        private bool m_useMultiSelect;
        private bool m_useReturnKeyLikeDoubleClick;

        /// <summary>
        /// Declared as ValueType so a boxed Point can be held and null can mean that no sequence is
        /// in progress.
        /// </summary>
        private ValueType m_mouseWheelStartLocation;             // location where a wheel movement has been catched and returned!
        /// <summary>
        /// onMouseUp informs the interaction handler about a finished drag only while this is not
        /// null.
        /// </summary>
        private ValueType m_mouseDragStartLocation;              // drag sequence started
        private Point     m_lastMouseDownLocation;               // coordinate relative to the panel
        private Point     m_lastMouseDownPosition;               // coordinate relative to the layout!
        private Point     m_lastMouseClickLocation;
        private Point     m_lastMouseDownItemDeltaLocation;      // item coordinate delta: item coordinate - mouse coordinate
        /// <summary>
        /// Item under the cursor at the last left press, found with preferSelection so a selected
        /// item wins over overlapping ones; cleared on mouse up.
        /// </summary>
        private GalleryItemReference m_lastMouseDownItem;
        private GalleryItemReference m_lastDraggedItem;
        /// <summary>
        /// Passed to the interaction handler on hover, and only when it is not null.
        /// </summary>
        private GalleryItemReference m_lastItemMouseBelowMouse;
        /// <summary>
        /// Set on a left press and cleared on release and when the cursor leaves the panel.
        /// </summary>
        private bool m_mouseDown;

        /* Drag behavior:
         *   1: if user holds ctrl OR m_useDragToScroll is set to true ...
         *       1.2: and it is enforced false it will NOT PROCEED
         *       1.3: if it is set to auto it will proceed as expected
         *   2: after that if user drags to any direction it will
         *       2.2: remain in useDragToScroll mode even if ctrl key is released...
         *            (UNLESS !!!WE ARE NOT ON UI!!! because of our panel loses focus)
         *       2.3: if user clicks any item in that secnario it will enter auto selection..
         *            and drag to scroll option will be available once more simply by holding ctrl
         *        
         *
         *   ADDITIONALLY:
         *   1: if user clicks any item auto selction of that item will have the priority..
         *   2: one may want to disable mouse double click event
         */
        private bool m_recentlyDraggedToScroll;           // a dragging operation has occured, so it would not be 'ItemClicked'
        /* drag event properties */
        private BackgroundWorker m_thumbnailWorker;
        /// <summary>
        /// Thumbnail work queue: the worker always takes the front element, high-priority requests
        /// are put at the front and low-priority ones at the back. It is created in both
        /// constructors before anything can fail and is guarded by m_thumbnailToProgressLockObject,
        /// which is also the monitor the worker waits on.
        /// </summary>
        private readonly LinkedList<CacheItem> m_thumbnailsToProgressList;
        /// <summary>
        /// Both workers support cancellation; the cleanup worker trims the cache and the prefetch
        /// worker loads queued references in order.
        /// </summary>
        private BackgroundWorker m_cacheCleanupWorker;
        private BackgroundWorker m_prefetchWorker;
        private IEnumerable<GalleryItemReference> m_itemsToPrefetchNext;
        /// <summary>
        /// FIFO of references to preload; guarded by m_prefetchQueueLockObject, whose monitor is
        /// pulsed on every enqueue so the waiting prefetch worker wakes.
        /// </summary>
        private Queue<GalleryItemReference> m_prefetchQueue;

        /* libraries */
        private VScrollBar m_scrollBarVertical;
        private HScrollBar m_scrollBarHorizontal;

        /* panel (backing store) */
        private Image m_panelImage;

        /* synchronization */
        private object m_panelImageLockObject;
        /// <summary>
        /// Each lock object guards the member named after it; the thumbnail and prefetch locks also
        /// serve as Monitor.Wait/Pulse objects for their workers.
        /// </summary>
        private object m_itemCacheLockObject;
        private object m_thumbnailToProgressLockObject;
        private object m_prefetchQueueLockObject;
        private object m_visibleItemsLockObject;

        /// <summary>
        /// One-shot timer for the delayed cache refresh after a scale change; each new scale change
        /// disposes the pending one, so only the last change in a quick series leads to a refresh.
        /// </summary>
        private System.Threading.Timer m_updateDelayTimer;

        /// <summary>
        /// Re-entrance flags: a call that arrives while an initialization or update is running only
        /// sets the interrupt flag, and the running pass skips its remaining steps and (for
        /// initialization) restarts once at the end.
        /// </summary>
        private bool m_interruptInitialization;
        private bool m_initializationInProgress;
        private object m_initializationLockObject;
        private bool m_interruptUpdate;
        private bool m_updateInProgress;
        private object m_updateLockObject;
        /// <summary>
        /// Volatile because the worker threads read it in their wait loops; dispose sets it before
        /// pulsing the monitors so woken workers see it and return.
        /// </summary>
        private volatile bool m_isDisposed;

        /* Layout features */
        private bool m_suspendLayout;
        /// <summary>
        /// Postponed-work flags recorded while layout is suspended; resumeLayout replays one of
        /// them, in the order layout change, scale change, position change, panel image refresh.
        /// </summary>
        private bool m_layoutChangePostponed;
        private bool m_layoutScaleChangePostponed;
        private bool m_refreshPanelImagePostponed;
        private bool m_positionChangeHandlingPostponed;

        #endregion

        /// <summary>
        /// m_dragCursor is put on the panel while drag-to-scroll is active; m_useDragToScroll is
        /// the effective state, which mode Enabled turns on permanently and mode Auto lets the Ctrl
        /// key toggle.
        /// </summary>
        private Cursor m_dragInProgressCursor;
        private Cursor m_dragCursor;
        private DragToScrollMode m_dragToScrollMode;
        private bool m_useDragToScroll;

        /// <summary>
        /// Win32 key state query used to read the Ctrl key at the time of a key press, independent
        /// of which key raised the event.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern short GetAsyncKeyState(int vKey);

        #region constructor / initializer / destructor
        /// <summary>
        /// The provider is stored first; styler, layouter and thumbnailer go through their property
        /// setters so their events are subscribed, and since IsInitialized is still false the
        /// setters do not start a gallery initialization. The null-provider check comes after the
        /// setters; initialize then supplies a default styler and layouter for any that were passed
        /// as null.
        /// </summary>
        public GalleryControl(GalleryItemProvider itemProvider, GalleryItemStyler itemStyler, GalleryItemThumbnailer itemThumbnailer, GalleryLayouter itemLayouter)
        {
            this.m_itemProvider = itemProvider;
            // Created before the try block so the list exists even if the constructor body throws.
            this.m_thumbnailsToProgressList = new LinkedList<CacheItem>();
            // From now on, any early return of this constructor, i.e. due to an ArgumentException,
            // must dispose this object. To ensure this, we write the constructor body inside a
            // try/finally block and raise a success flag at the end.
            bool success = false;
            try
            {
                this.ItemStyler = itemStyler;
                this.ItemLayouter = itemLayouter;
                this.ItemThumbnailer = itemThumbnailer;
                if (this.m_itemProvider == null)
                    throw new ArgumentNullException("The given ItemProvider must be not null!");

                initialize();

                success = true;
            }
            finally
            {
                // base.Dispose is called directly, so this class's Dispose override and its
                // dispose() do not run on this failure path.
                if (!success)
                    base.Dispose(true);
            }
        }

        /// <summary>
        /// Leaves styler, layouter and thumbnailer null: initialize creates a
        /// SimpleGalleryItemStyler and a FitToWidthGalleryItemLayouter, and with no thumbnailer
        /// getItem never queues thumbnail work.
        /// </summary>
        public GalleryControl(GalleryItemProvider itemProvider)
        {
            this.m_itemProvider = itemProvider;
            this.m_itemThumbnailer = null;
            this.m_itemStyler = null;
            this.m_itemLayouter = null;
            this.m_thumbnailsToProgressList = new LinkedList<CacheItem>();
            // From now on, any early return of this constructor, i.e. due to an ArgumentException,
            // must dispose this object. To ensure this, we write the constructor body inside a
            // try/finally block and raise a success flag at the end.
            bool success = false;
            try
            {
                if (this.m_itemProvider == null)
                    throw new ArgumentNullException("The given ItemProvider must be not null!");

                initialize();

                success = true;
            }
            finally
            {
                if (!success)
                    base.Dispose(true);
            }
        }

        /// <summary>
        /// Teardown order: unsubscribe from all components so no callbacks arrive, set
        /// m_isDisposed, drop pending work, wake both waiting workers, clear the cache under its
        /// lock, then dispose provider, thumbnailer and styler. The layouter is unsubscribed but
        /// not disposed here.
        /// </summary>
        public virtual void dispose()
        {
            if (m_itemProvider != null)
            {
                m_itemProvider.ItemGroupsChangedEvent -= new GalleryItemProvider.ItemGroupsChangedEventHandler(this.onItemGroupsChanged);
                m_itemProvider.ItemCountChangedEvent -= new GalleryItemProvider.ItemCountChangedEventHandler(this.onItemCountChanged);
                m_itemProvider.ItemChangedEvent -= new GalleryItemProvider.ItemChangedEventHandler(this.onItemChanged);
                m_itemProvider.ItemSelectEvent -= new GalleryItemProvider.ItemSelectEventHandler(this.onItemSelect);
                m_itemProvider.ItemGroupVisibleChangedEvent -= new GalleryItemProvider.ItemGroupVisibleChangedEventHandler(this.onItemGroupVisibleChanged);

            }

            if (m_itemLayouter != null)
            {
                m_itemLayouter.LayoutParameterChangedEvent -= new GalleryLayouter.LayoutParameterChangedEventHandler(this.onLayoutParameterChanged);
                m_itemLayouter.PositionChangedEvent -= new GalleryLayouter.PositionChangedEventHandler(this.onPositionChanged);
                m_itemLayouter.LayoutSizeChangedEvent -= new GalleryLayouter.LayoutSizeChangedEventHandler(this.onLayoutSizeChanged);
            }

            if (m_itemStyler != null)
                m_itemStyler.ItemStyleChangedEvent -= new GalleryItemStyler.ItemStyleChangedEventHandler(this.onItemStyleChanged);


            if (m_itemThumbnailer != null)
                m_itemThumbnailer.ThumbnailUpdateEvent -= new GalleryItemThumbnailer.ThumbnailUpdateEventHandler(updateThumbnail);

            // Must be set before the PulseAll calls below: a worker woken while the flag is still
            // false would find an empty queue and wait again.
            m_isDisposed = true; // atomic

            stopBackgroundWorkers();

            // wake the workers waiting on empty queues, so they see the flag and end
            lock (m_thumbnailToProgressLockObject)
                Monitor.PulseAll(m_thumbnailToProgressLockObject);
            lock (m_prefetchQueueLockObject)
                Monitor.PulseAll(m_prefetchQueueLockObject);

            // for the code below we need real locking, as reading might be done by others which may lead to a crash!
            lock (m_itemCacheLockObject)
            {
                // Both structures are cleared together so the LRU list never holds items that are
                // missing from the dictionary.
                m_itemCache.Clear();
                m_itemCacheLruList.Clear();
            }

            // The styler is dereferenced without a null check; initialize always gives it a value.
            m_itemProvider.dispose();   // Item provider events refer to other components, so we must dispose the item provider as soon as possible.
            m_itemThumbnailer?.dispose();
            m_itemStyler.dispose();

            // GC.KeepAlive(this), used throughout the class, keeps the instance reachable until
            // this point of the method even if no later code reads it.
            GC.KeepAlive(this);
        }

        /// <summary>
        /// dispose() runs at most once thanks to m_isDisposed; the container then disposes the
        /// three BackgroundWorkers, and base.Dispose sits in finally so child controls are released
        /// even if teardown throws. With isDisposing false only the base implementation runs.
        /// </summary>
        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                try
                {
                    if (m_isDisposed == false)
                        dispose();

                    if (components != null)
                        components.Dispose();

                    // dispose of the panel image
                    if (m_panelImage != null)
                        m_panelImage.Dispose();

                    // dispose of the background brush
                    if (m_backgroundBrush != null)
                        m_backgroundBrush.Dispose();
                }
                finally
                {
                    base.Dispose(isDisposing);
                }
            }
            else
            {
                base.Dispose(isDisposing);
            }
        }




        public GalleryItemProvider ItemProvider
        {
            get { return m_itemProvider; }
        }

        /// <summary>
        /// Setting a thumbnailer moves the ThumbnailUpdateEvent subscription to the new instance,
        /// re-runs the gallery initialization when already initialized, and only afterwards
        /// disposes the previous thumbnailer, so the control owns every thumbnailer assigned to it.
        /// </summary>
        public GalleryItemThumbnailer ItemThumbnailer
        {
            get { return m_itemThumbnailer; }
            set
            {
                GalleryItemThumbnailer oldItemThumbnailer = m_itemThumbnailer;

                if (m_itemThumbnailer != null)
                    m_itemThumbnailer.ThumbnailUpdateEvent -= new GalleryItemThumbnailer.ThumbnailUpdateEventHandler(updateThumbnail);

                m_itemThumbnailer = value;

                if (value != null)
                    m_itemThumbnailer.ThumbnailUpdateEvent += new GalleryItemThumbnailer.ThumbnailUpdateEventHandler(updateThumbnail);

                if (IsInitialized == true)
                    initializeGallery();

                if (oldItemThumbnailer != null)
                    oldItemThumbnailer.dispose();

                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Same swap pattern as ItemThumbnailer: unsubscribe the old styler, subscribe the new one,
        /// re-initialize if needed and dispose the old styler last.
        /// </summary>
        public GalleryItemStyler ItemStyler
        {
            get { return m_itemStyler; }
            set
            {
                GalleryItemStyler oldItemStyler = m_itemStyler;

                if (m_itemStyler != null)
                    m_itemStyler.ItemStyleChangedEvent -= new GalleryItemStyler.ItemStyleChangedEventHandler(this.onItemStyleChanged);

                m_itemStyler = value;

                if (value != null)
                    m_itemStyler.ItemStyleChangedEvent += new GalleryItemStyler.ItemStyleChangedEventHandler(this.onItemStyleChanged);

                if (IsInitialized == true)
                    initializeGallery();

                if (oldItemStyler != null)
                    oldItemStyler.dispose();

                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Besides moving the three layout events, the scale event is moved too when the old or new
        /// layouter is a ScalableLayouter. The fine offsets and top-left origin are reset so the
        /// next initializeVisibleItems, which treats Point.Empty as unset, starts at the new
        /// layout's origin.
        /// </summary>
        public GalleryLayouter ItemLayouter
        {
            get { return m_itemLayouter; }
            set
            {
                GalleryLayouter oldItemLayouter = m_itemLayouter;

                if (m_itemLayouter != null)
                {
                    m_itemLayouter.LayoutParameterChangedEvent -= new GalleryLayouter.LayoutParameterChangedEventHandler(this.onLayoutParameterChanged);
                    m_itemLayouter.PositionChangedEvent -= new GalleryLayouter.PositionChangedEventHandler(this.onPositionChanged);
                    m_itemLayouter.LayoutSizeChangedEvent -= new GalleryLayouter.LayoutSizeChangedEventHandler(this.onLayoutSizeChanged);

                    if (m_itemLayouter is ScalableLayouter)
                        (m_itemLayouter as ScalableLayouter).LayoutScaleChangedEvent -= new ScalableLayouter.LayoutScaleChangedEventHandler(this.onLayoutScaleChanged);
                }

                m_itemLayouter = value;

                if (value != null)
                {
                    m_itemLayouter.LayoutParameterChangedEvent += new GalleryLayouter.LayoutParameterChangedEventHandler(this.onLayoutParameterChanged);
                    m_itemLayouter.PositionChangedEvent += new GalleryLayouter.PositionChangedEventHandler(this.onPositionChanged);
                    m_itemLayouter.LayoutSizeChangedEvent += new GalleryLayouter.LayoutSizeChangedEventHandler(this.onLayoutSizeChanged);

                    if (m_itemLayouter is ScalableLayouter)
                        (m_itemLayouter as ScalableLayouter).LayoutScaleChangedEvent += new ScalableLayouter.LayoutScaleChangedEventHandler(this.onLayoutScaleChanged);
                }

                m_fineScrollOffsetX = 0;
                m_fineScrollOffsetY = 0;
                m_topLeftLayoutPos = Point.Empty;

                if (IsInitialized == true)
                    initializeGallery();

                if (oldItemLayouter != null)
                    oldItemLayouter.dispose();

                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Optional hook consulted first on key down, double-click, hover and drag end; returning
        /// true from its key or double-click handler skips the control's default behavior.
        /// </summary>
        public GalleryInteractionHandler InteractionHandler
        {
            get { return m_interactionHandler; }
            set { m_interactionHandler = value; }
        }
        #endregion

        #region interaction
        public Control Panel
        {
            get { return m_panel; }
        }


        // a tool tip to be used if the full title/name of the item cannot be rendered
        public bool UseToolTip
        {
            get { return m_useToolTip; }
            // Any tip currently shown is hidden whenever the option changes, whether it is turned
            // on or off.
            set
            {
                m_useToolTip = value;

                hideToolTip();
            }
        }

        // determines if item clicks adds to the selection or replaces the selection
        public bool UseMultiSelect
        {
            get { return m_useMultiSelect; }
            set
            {
                m_useMultiSelect = value;
            }
        }

        // determines if the return key should be handled as if a double clicked is raised
        public bool UseReturnKeyLikeDoubleClick
        {
            get { return m_useReturnKeyLikeDoubleClick; }
            set
            {
                m_useReturnKeyLikeDoubleClick = value;
            }
        }

        /// <summary>
        /// Leaving drag-to-scroll resets the panel cursor first; only mode Enabled turns
        /// drag-to-scroll on immediately, while with Auto it stays off until onKeyDown sees Ctrl
        /// held.
        /// </summary>
        public DragToScrollMode DragToScroll
        {
            get => m_dragToScrollMode;
            set
            {
                m_dragToScrollMode = value;

                if (m_useDragToScroll)
                    m_panel.Cursor = Cursors.Default;

                m_useDragToScroll = m_dragToScrollMode == DragToScrollMode.Enabled;
                if (m_useDragToScroll)
                    m_panel.Cursor = m_dragCursor;
                GC.KeepAlive(this);
            }

        }

        /// <summary>
        /// Read in onLayoutScaleChange: a positive value delays the cache refresh by that many
        /// milliseconds, zero refreshes right away.
        /// </summary>
        public int CacheUpdateDelay
        {
            get { return m_CacheUpdateDelay; }
            set { m_CacheUpdateDelay = value; }
        }

        public bool AutoSelect
        {
            get { return this.m_AutoSelect; }
            set { this.m_AutoSelect = value; }
        }

        public bool DrawGroupSeparators
        {
            get { return this.m_DrawGroupSeparators; }
            set { this.m_DrawGroupSeparators = value; }
        }

        #endregion

        #region selection interface
        /// <summary>
        /// Null and duplicate references are ignored. During initialization only the list is
        /// changed; otherwise the item is loaded with a high-priority thumbnail, its tile redrawn
        /// and the view scrolled until at least part of it shows. No SelectionChangedEvent is
        /// raised here.
        /// </summary>
        public virtual void addSelection(GalleryItemReference selectedItem)
        {
            if (selectedItem != null && !m_selection.Contains(selectedItem))
            {
                m_selection.Add(selectedItem);

                if (!m_initializationInProgress)
                {
                    getItem(selectedItem, false);
                    refreshPanelImage(selectedItem);
                    makeVisible(selectedItem, false);
                    safeRefresh();
                }
            }
        }

        /// <summary>
        /// Nothing happens on an empty selection; otherwise every formerly selected tile is redrawn
        /// unselected. No SelectionChangedEvent is raised.
        /// </summary>
        public virtual void clearSelections()
        {
            if (m_selection.Count > 0)
            {
                // A copy is needed because getSelections returns the live list, which the Clear
                // below would empty before the tiles could be redrawn.
                var selections = new List<GalleryItemReference>();

                selections.AddRange(getSelections());

                m_selection.Clear();

                foreach (GalleryItemReference currItem in selections)
                    refreshPanelImage(currItem);

                safeRefresh();
            }
        }


        /// <summary>
        /// Only the first selected item is compared: with selection [A, B], setSelection(A) leaves
        /// both selected and at most scrolls A into view, while setSelection(C) replaces both with
        /// C, redraws A, B and C and raises the event with (A, C). Passing null clears the
        /// selection and raises (A, null).
        /// </summary>
        public virtual void setSelection(GalleryItemReference item, bool makevisible)
        {
            if (item != getSelection()) // a real selection change (not only the reselection of the same item)
            {
                GalleryItemReference oldSelection = getSelection();
                var selections = new List<GalleryItemReference>();

                selections.AddRange(getSelections());

                m_selection.Clear();    // remove the old selection(s)

                if (item != null)
                    m_selection.Add(item);

                // During initialization the list changes silently: no redraw, no scrolling and no
                // event.
                if (!m_initializationInProgress)
                {
                    foreach (GalleryItemReference currItem in selections)
                        refreshPanelImage(currItem);

                    if (item != null)
                    {
                        getItem(item, false);
                        refreshPanelImage(item);

                        if (makevisible)
                            makeVisible(item);
                    }

                    safeRefresh();
                    raise_SelectionChangedEvent(oldSelection, getSelection());
                }
            }
            else
            {
                if (makevisible)
                    makeVisible(item);
            }
        }

        public virtual void setSelection(GalleryItemReference item)
        {
            this.setSelection(item, true);
        }


        /// <summary>
        /// Returns the first element of the selection list, or null when it is empty.
        /// </summary>
        public virtual GalleryItemReference getSelection()
        {
            if (m_selection.Count > 0)
            {
                GalleryItemReference result = m_selection[0];
                GC.KeepAlive(this);
                return result;
            }

            GC.KeepAlive(this);
            return null;
        }


        /// <summary>
        /// Returns the live list itself, so callers that modify it change the selection without any
        /// redraw or event.
        /// </summary>
        public virtual List<GalleryItemReference> getSelections()
        {
            return m_selection;
        }

        public virtual bool isSelected(GalleryItemReference item)
        {
            bool result = m_selection.Contains(item);
            GC.KeepAlive(this);
            return result;
        }
        #endregion

        #region selection event

        public delegate void SelectionChangedEventHandler(GalleryItemReference previouslySelectedItem, GalleryItemReference newSelectedItem);
        public delegate void SelectionDoubleClickedEventHandler(GalleryItemReference doubleClickedItem);

        /// <summary>
        /// The Synchronized attribute makes add and remove lock on the instance, so concurrent
        /// subscriptions cannot lose each other's Delegate.Combine results.
        /// </summary>
        public event SelectionChangedEventHandler SelectionChangedEvent
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this._SelectionChangedEvent = ((SelectionChangedEventHandler)(System.Delegate.Combine(this._SelectionChangedEvent, value)));
                GC.KeepAlive(this);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this._SelectionChangedEvent = ((SelectionChangedEventHandler)(System.Delegate.Remove(this._SelectionChangedEvent, value)));
                GC.KeepAlive(this);
            }
        }
        #endregion
        protected void raise_SelectionChangedEvent(GalleryItemReference value0, GalleryItemReference value1)
        {
            // Copying the delegate to a local keeps a concurrent unsubscribe from turning it null
            // between the check and the call.
            SelectionChangedEventHandler handler = this._SelectionChangedEvent;
            if (handler != null)
                handler(value0, value1);
        }

        #region selection double clicked event
        public event SelectionDoubleClickedEventHandler SelectionDoubleClickedEvent
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this._SelectionDoubleClickedEvent = ((SelectionDoubleClickedEventHandler)(System.Delegate.Combine(this._SelectionDoubleClickedEvent, value)));
                GC.KeepAlive(this);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this._SelectionDoubleClickedEvent = ((SelectionDoubleClickedEventHandler)(System.Delegate.Remove(this._SelectionDoubleClickedEvent, value)));
                GC.KeepAlive(this);
            }
        }
        #endregion
        protected void raise_SelectionDoubleClickedEvent(GalleryItemReference value0)
        {
            SelectionDoubleClickedEventHandler handler = this._SelectionDoubleClickedEvent;
            if (handler != null)
                handler(value0);
        }



        #region gallery visibility interface
        // the 'visible area' refers to the scrollable area of the gallery
        public virtual void makeVisible(GalleryItemReference iref, bool fullyVisible)
        {
            if (iref != null && m_visibleItems != null && !isVisible(iref))
            {
                Rectangle itemBounds = m_itemLayouter.getItemBounds(iref);
                Rectangle layoutArea = getLayoutArea();
                Rectangle visibleArea = VisibleArea;

                // The partial branch is taken when fullyVisible is false or when the item is wider
                // or taller than the visible area.
                if (!(visibleArea.Size.Width >= itemBounds.Size.Width && visibleArea.Size.Height >= itemBounds.Size.Height && fullyVisible))
                {
                    // a part of the item is enough
                    Rectangle intersection = Rectangle.Intersect(visibleArea, itemBounds);

                    // Example: an item 200 pixels high gives a threshold of 20, so at least 20 of
                    // its rows must be inside the view to count as visible.
                    int thresholdHeight = (int)Math.Round(itemBounds.Height * 0.10);
                    int thresholdWidth = (int)Math.Round(itemBounds.Width * 0.10);

                    if (intersection.Width >= thresholdWidth && intersection.Height >= thresholdHeight)
                    {
                        GC.KeepAlive(this);
                        return;
                    }

                    int top = visibleArea.Top;
                    int left = visibleArea.Left;

                    // Example: view top 500, item spanning 400 to 480, threshold 8: 480 - 500 is
                    // below 8, so the new top becomes 472 and the item's last 8 rows appear at the
                    // upper edge; the mirrored branch shows the first rows at the lower edge.
                    if (itemBounds.Bottom - visibleArea.Top < thresholdHeight)
                        top = itemBounds.Bottom - thresholdHeight;
                    else if (visibleArea.Bottom - itemBounds.Top < thresholdHeight)
                        top = itemBounds.Top + (thresholdHeight - visibleArea.Height);

                    if (itemBounds.Right - visibleArea.Left < thresholdWidth)
                        left = itemBounds.Right - thresholdWidth;
                    else if (visibleArea.Right - itemBounds.Left < thresholdWidth)
                        left = itemBounds.Left + (thresholdWidth - visibleArea.Width);

                    Point newTopLeft = new Point(left, top);
                    doScrollTo(newTopLeft);
                }
                else
                {
                    if (visibleArea.Width >= itemBounds.Size.Width && visibleArea.Height >= itemBounds.Size.Height)
                    {
                        // The item is inside the current collection's layout area, so only the
                        // fine offsets change; e.g. area top 1000, view height 600, item bottom
                        // 1700 gives 700 >= 600 and a fine Y of 100. This path does not go through
                        // doScrollTo, so no visible collection is rebuilt and no
                        // VisibleAreaChangedEvent is raised.
                        if (layoutArea.Contains(itemBounds))
                        {
                            // Case where item is totally inside the layout area of the visible items: adjust the fine offsets only
                            if (itemBounds.Top - layoutArea.Top < m_fineScrollOffsetY)
                                m_fineScrollOffsetY = (itemBounds.Top - layoutArea.Top);
                            else if (itemBounds.Bottom - layoutArea.Top >= visibleArea.Height)
                                m_fineScrollOffsetY = (itemBounds.Bottom - layoutArea.Top) - visibleArea.Height;

                            if (itemBounds.Left - layoutArea.Left < m_fineScrollOffsetX)
                                m_fineScrollOffsetX = (itemBounds.Left - layoutArea.Left);
                            else if (itemBounds.Right - layoutArea.Left >= visibleArea.Width)
                                m_fineScrollOffsetX = (itemBounds.Right - layoutArea.Left) - visibleArea.Width;
                        }
                        else
                        {
                            // Case where the item lies outside of the layout area of the visible items
                            int top = layoutArea.Y;
                            // The item lies outside the loaded area: starting from that area's
                            // origin, the top or left edge moves back by how far the item sticks
                            // out before it, or aligns the item's bottom or right edge with the
                            // view's edge; doScrollTo then clamps the result to the layout.
                            int left = layoutArea.X;

                            int diffY = itemBounds.Top - layoutArea.Top;
                            if (diffY < 0)
                                top += diffY;
                            if (itemBounds.Bottom - layoutArea.Bottom > 0)
                                top = itemBounds.Bottom - visibleArea.Height;

                            int diffX = itemBounds.Left - layoutArea.Left;
                            if (diffX < 0)
                                left += diffX;
                            if ((itemBounds.Right - layoutArea.Right) > 0)
                                left = itemBounds.Right - visibleArea.Width;

                            Point newTopLeft = new Point(left, top);
                            doScrollTo(newTopLeft);
                        }
                    }
                    else
                    {
                        Point newTopLeft = new Point(
                            itemBounds.Location.X + (itemBounds.Size.Width / 2 - visibleArea.Size.Width / 2),
                            itemBounds.Location.Y + (itemBounds.Size.Height / 2 - visibleArea.Size.Height / 2));
                        doScrollTo(newTopLeft);
                    }
                }
                // Keeps the scrollbar thumbs in step with the new position after any of the
                // branches above.
                updateScrollPosition();
            }

            safeRefresh();  // refresh selection
        }
        public virtual void makeVisible(GalleryItemReference iref)
        {
            makeVisible(iref, true);
        }

        /// <summary>
        /// Panel coordinates are turned into layout coordinates by adding the collection origin and
        /// the fine offsets: a click at (10, 20) with origin (0, 600) and fine offset (0, 35) is
        /// looked up at (10, 655). With preferSelection the selected item wins if its bounds
        /// contain the point, before the layouter is asked.
        /// </summary>
        public virtual GalleryItemReference getItemAt(Point position, bool preferSelection)
        {
            if (m_visibleItems == null)
                return null;

            Point position2 = position;
            position2.Offset(m_visibleItems.getLayoutArea().Location);
            position2.Offset(m_fineScrollOffsetX, m_fineScrollOffsetY);

            if (preferSelection)
            {
                GalleryItemReference selectedItem = getSelection();
                if (selectedItem != null)
                {
                    Rectangle selectedItemBounds = m_itemLayouter.getItemBounds(selectedItem);
                    if (selectedItemBounds.Contains(position2))
                        return selectedItem;
                }

            }
            GalleryItemReference result = m_itemLayouter.getItemAt(position2);
            GC.KeepAlive(this);
            return result;
        }
        public virtual GalleryItemReference getItemAt(Point position)
        {
            return getItemAt(position, false);
        }


        /// <summary>
        /// Uses the same panel-to-layout translation as getItemAt but asks the layouter for the
        /// nearest item, so a point in a gap between tiles still yields an item.
        /// </summary>
        public virtual GalleryItemReference getItemNextTo(Point position)
        {
            if (m_visibleItems == null)
                return null;

            Point position2 = position;
            position2.Offset(m_visibleItems.getLayoutArea().Location);
            position2.Offset(m_fineScrollOffsetX, m_fineScrollOffsetY);

            GalleryItemReference result = m_itemLayouter.getItemNextTo(position2);
            GC.KeepAlive(this);
            return result;
        }

        // the visible area in terms of our panel

        public Point VisibleAreaTopLeft
        {
            // Collection origin plus fine offsets; when no visible collection exists getLayoutArea
            // is empty and the result is just the fine offsets.
            get
            {
                Rectangle layoutArea = getLayoutArea();
                Size fineLayoutAreaMovement = new Size(m_fineScrollOffsetX, m_fineScrollOffsetY);
                // translate from "layout" coordinates to panel coordinates
                Point result = layoutArea.Location + fineLayoutAreaMovement;
                GC.KeepAlive(this);
                return result;
            }
            // Setting the corner scrolls through doScrollTo, which clamps it to the layout, and
            // then resynchronizes the scrollbars.
            set
            {
                doScrollTo(value);
                updateScrollPosition();
            }
        }

        public Size VisibleAreaSize
        {
            // The inner panel's size, which excludes the scrollbars because they sit in their own
            // table cells.
            get
            {
                Size result = m_panel.Size;
                GC.KeepAlive(this);
                return result;
            }
        }

        public Rectangle VisibleArea
        {
            get
            {
                Size size = VisibleAreaSize;
                Point position = VisibleAreaTopLeft;

                Rectangle result = new Rectangle(position, size);
                GC.KeepAlive(this);
                return result;
            }
        }

        /// <summary>
        /// False for null and for items of hidden groups; otherwise true only when the item's whole
        /// bounds lie inside the view built from m_topLeftLayoutPos plus the fine offsets.
        /// </summary>
        public virtual bool isVisible(GalleryItemReference iref)
        {
            if (iref == null)
            {
                GC.KeepAlive(this);
                return false;
            }

            if (!iref.ItemGroup.Visible)
            {
                GC.KeepAlive(this);
                return false;
            }

            Rectangle itemLayoutArea = m_itemLayouter.getItemBounds(iref);
            Size fineMovement = new Size(m_fineScrollOffsetX, m_fineScrollOffsetY);
            Point visibleAreaOffset = m_topLeftLayoutPos + fineMovement;

            // translate visible area and item boundaries into "layout" space
            Size visibleAreaSize = m_panel.Size;

            Rectangle visibleArea = new Rectangle(visibleAreaOffset, visibleAreaSize);
            bool result = visibleArea.Contains(itemLayoutArea);
            GC.KeepAlive(this);
            return result;
        }

        /// <summary>
        /// True only when the item does not overlap the view at all; null and hidden-group items
        /// give false. A partly shown item is neither visible nor invisible, and cache eviction
        /// only removes items for which this returns true.
        /// </summary>
        public virtual bool isInvisible(GalleryItemReference iref)
        {
            if (iref == null)
            {
                GC.KeepAlive(this);
                return false;
            }

            if (!iref.ItemGroup.Visible)
            {
                GC.KeepAlive(this);
                return false;
            }

            // translate item boundaries into "layout" space
            Rectangle itemLayoutArea = m_itemLayouter.getItemBounds(iref);
            Size visibleAreaSize = m_panel.Size;

            Size fineMovement = new Size(m_fineScrollOffsetX, m_fineScrollOffsetY);
            Point visibleAreaOffset = m_topLeftLayoutPos + fineMovement;
            // translate visible area into layout space
            Rectangle visibleArea = new Rectangle(visibleAreaOffset, visibleAreaSize);
            bool result = !visibleArea.IntersectsWith(itemLayoutArea);
            GC.KeepAlive(this);
            return result;
        }
        #endregion

        #region panel interface
        // make a complete refresh of the panel
        public virtual void refresh(bool updateCachedItems)
        {
            // order of the following calls maters!
            if (updateCachedItems)
                invalidateCacheItems();

            refreshPanelImage();
            updateScrollPosition();     // readjust the scrollbars
            safeRefresh();
        }

        #region layout
        /// <summary>
        /// After this call the layout handlers only record postponed work, and the thumbnail and
        /// prefetch workers are not started until layout resumes.
        /// </summary>
        public void suspendLayout()
        {
            // temporarily stop updating
            m_suspendLayout = true;

            stopBackgroundWorkers();
        }

        /// <summary>
        /// Only the first set flag in the order layout change, scale change, position change, panel
        /// image refresh is replayed; with none set the panel is just refreshed.
        /// </summary>
        public void resumeLayout()
        {
            m_suspendLayout = false;

            // take care of postponed layout call
            if (m_layoutChangePostponed)
            {
                onLayoutChange();
            }
            else if (m_layoutScaleChangePostponed)
            {
                // Passing the same value twice gives a scale factor of 1, so the view is
                // recentered on its current center after visible items and cache are rebuilt.
                onLayoutScaleChange(1.0, 1.0);
            }
            else if (m_positionChangeHandlingPostponed)
            {
                m_positionChangeHandlingPostponed = false;

                updateVisibleItems();
                refresh(false);
            }
            else if (m_refreshPanelImagePostponed)
            {
                refresh(false);
            }
            else
                safeRefresh();
        }
        #endregion




        /// <summary>
        /// True once initialize has created the components container; during the four-argument
        /// constructor the property setters see false and skip initializeGallery.
        /// </summary>
        public bool IsInitialized
        {
            get
            {
                return this.components != null;
            }
        }

        /// <summary>
        /// Fills in default styler and layouter, sets option defaults, creates the tooltip,
        /// selection list, locks, cursors, the 2 by 2 table with panel and scrollbars, hooks panel
        /// and scrollbar events, creates the three workers, builds the gallery, and subscribes to
        /// provider events last so no provider event arrives before the gallery exists. A second
        /// call throws.
        /// </summary>
        protected virtual void initialize()
        {
            if (IsInitialized)
                throw new ApplicationException("The initialization must not be called twice!");

            // set style and layout ...
            if (m_itemStyler == null)
                m_itemStyler = new SimpleGalleryItemStyler();

            if (m_itemLayouter == null)
                m_itemLayouter = new FitToWidthGalleryItemLayouter(m_itemProvider.ItemGroups);

            this.CacheUpdateDelay = 1000;
            // Sets the useful size to 0 so it is computed only once visible items exist.
            this.resetCacheSize();

            this.m_useReturnKeyLikeDoubleClick = true;
            this.m_dragToScrollMode = DragToScrollMode.Auto;

            // set tool tips, so that we can activate them later
            m_toolTip = new ToolTip();
            m_toolTip.ShowAlways = false;
            m_toolTip.Active = false;

            // The UseToolTip setter calls hideToolTip, which needs m_toolTip, so the tooltip must
            // be created first.
            this.UseToolTip = false;
            this.AutoSelect = false;
            this.DrawGroupSeparators = true;

            // create the empty selection
            this.m_selection = new List<GalleryItemReference>();

            // no redraw on resize, the panel image is used instead
            base.ResizeRedraw = false;




            /*** Initialize components ***/

            // container of the background workers
            this.components = new System.ComponentModel.Container();

            // sync objects
            this.m_panelImageLockObject = new object();
            this.m_initializationLockObject = new object();
            this.m_updateLockObject = new object();

            this.m_itemCacheLockObject = new object();
            this.m_thumbnailToProgressLockObject = new object();
            this.m_prefetchQueueLockObject = new object();
            this.m_visibleItemsLockObject = new object();

            // queues
            this.m_prefetchQueue = new Queue<GalleryItemReference>();

            // cursors
            m_dragCursor = CursorLoader.LoadCursor(null, 103);
            m_dragInProgressCursor = CursorLoader.LoadCursor(null, 104);

            // "SuspendLayout" allows the programmer to defer laying out a component until all of
            // its properties have been initialized (resumeLayout instantly starts the update routine)
            this.SuspendLayout();

            // Two by two grid: the panel takes the top-left cell, the vertical scrollbar the
            // top-right and the horizontal scrollbar the bottom-left.
            var contenPanels = new TableLayoutPanel
            {
                Dock            = DockStyle.Fill,
                CellBorderStyle = TableLayoutPanelCellBorderStyle.None,
                RowCount        = 2,
                ColumnCount     = 2
            };

            m_scrollBarHorizontal = new HScrollBar
            {
                Dock = DockStyle.Bottom
            };

            contenPanels.Controls.Add(m_scrollBarHorizontal, 0, 1);

            m_scrollBarVertical = new VScrollBar
            {
                Dock = DockStyle.Right
            };

            contenPanels.Controls.Add(m_scrollBarVertical, 1, 0);

            m_panel = new ContentPanel
            {
                Dock                     = DockStyle.Fill,
                Margin                  = new Padding(0, 0, 0, 0)
            };

            contenPanels.Controls.Add(m_panel, 0, 0);

            // The first column and row take all remaining space (100 percent) and the second ones
            // size to their content, so each scrollbar gets only its own thickness.
            contenPanels.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            contenPanels.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            contenPanels.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            contenPanels.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            // main control
            base.Controls.Add(contenPanels);

            // to paint the panel image
            m_panel.Paint += new PaintEventHandler(doPaint);

            // scrollbar event handlers
            m_scrollBarVertical.Scroll += new ScrollEventHandler(doScrollVertical);
            m_scrollBarHorizontal.Scroll += new ScrollEventHandler(doScrollHorizontal);

            // panel event handlers
            m_panel.DoubleClick += new EventHandler(onMouseDoubleClick);
            m_panel.MouseClick += new MouseEventHandler(onMouseClick);
            m_panel.MouseMove += new MouseEventHandler(onMouseMove);
            m_panel.MouseWheel += new MouseEventHandler(onMouseWheel);
            m_panel.MouseDown += new MouseEventHandler(onMouseDown);
            m_panel.MouseUp += new MouseEventHandler(onMouseUp);
            m_panel.MouseHover += new EventHandler(onMouseHover);
            m_panel.MouseLeave += new EventHandler(onMouseLeave);
            m_panel.PreviewKeyDown += new PreviewKeyDownEventHandler(onPreviewKeyDown);
            m_panel.KeyDown += new KeyEventHandler(onKeyDown);
            m_panel.KeyUp += new KeyEventHandler(onKeyUp);
            m_panel.GotFocus += new EventHandler(onGotFocus);
            m_panel.LostFocus += new EventHandler(onLostFocus);

            // thumbnail creation thread
            this.m_thumbnailWorker = new BackgroundWorker();
            this.components.Add(m_thumbnailWorker);
            this.m_thumbnailWorker.WorkerSupportsCancellation = true;
            this.m_thumbnailWorker.DoWork += new DoWorkEventHandler(this.thumbnailWorker_DoWork);
            this.m_thumbnailWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.thumbnailWorker_Completed);

            // cache cleanup thread
            this.m_cacheCleanupWorker = new BackgroundWorker();
            this.components.Add(m_cacheCleanupWorker);
            this.m_cacheCleanupWorker.WorkerSupportsCancellation = true;
            this.m_cacheCleanupWorker.DoWork += new DoWorkEventHandler(this.cacheCleanupWorker_DoWork);
            this.m_cacheCleanupWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.cacheCleanupWorker_Completed);

            // prefetcher thread
            this.m_prefetchWorker = new BackgroundWorker();
            this.components.Add(m_prefetchWorker);
            this.m_prefetchWorker.WorkerSupportsCancellation = true;
            this.m_prefetchWorker.DoWork += new DoWorkEventHandler(this.prefetcher_DoWork);
            this.m_prefetchWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.prefetcher_Completed);

            // Runs while the outer control's layout is suspended, so the first build does not
            // trigger intermediate layout passes.
            this.initializeGallery();

            // "resumeLayout" resumes the normal logic that is suspended by suspendLayout
            this.ResumeLayout();

            // item provider events
            m_itemProvider.ItemGroupsChangedEvent += new GalleryItemProvider.ItemGroupsChangedEventHandler(this.onItemGroupsChanged);
            m_itemProvider.ItemCountChangedEvent += new GalleryItemProvider.ItemCountChangedEventHandler(this.onItemCountChanged);
            m_itemProvider.ItemChangedEvent += new GalleryItemProvider.ItemChangedEventHandler(this.onItemChanged);
            m_itemProvider.ItemSelectEvent += new GalleryItemProvider.ItemSelectEventHandler(this.onItemSelect);
            m_itemProvider.ItemGroupVisibleChangedEvent += new GalleryItemProvider.ItemGroupVisibleChangedEventHandler(this.onItemGroupVisibleChanged);


            GC.KeepAlive(this);
        }

        // handles the image used as background or background color
        protected virtual void initializeBackground()
        {
            // set up the gallery background based on its content.
            if (m_visibleItems != null && m_visibleItems.getItemCount() != 0)
            {
                // non-empty layout
                var backColor = m_itemStyler.BackgroundColor;
                m_panel.BackColor = backColor;

                var backgroundImage = m_itemStyler.BackgroundImage;

                if (backgroundImage != null)
                {
                    m_panel.BackgroundImage = backgroundImage;
                    m_panel.BackgroundImageLayout = ImageLayout.Tile;
                }
                else
                {
                    m_panel.BackgroundImage = null;
                }
            }
            else
            {
                // empty layout
                var emptyBackColor = m_itemStyler.EmptyBackgroundColor;
                m_panel.BackColor = emptyBackColor;

                var emptyBackgroundImage = m_itemStyler.EmptyBackgroundImage;
                if (emptyBackgroundImage != null)
                {
                    m_panel.BackgroundImage = emptyBackgroundImage;
                    m_panel.BackgroundImageLayout = ImageLayout.Tile;
                }
                else
                {
                    m_panel.BackgroundImage = null;
                }
            }
            createPanelBackgroundBrush();
        }

        // used as constructor replacement, calls update(gallery), called by initialize()/resumeLayout
        protected virtual void initializeGallery()
        {
            if (!Disposing && !IsDisposed)
            {
                if (m_initializationInProgress)
                {
                    m_interruptInitialization = true;
                }
                else
                {
                    // must run on the UI thread
                    BrowserUI.RunUI(initializeGalleryOnUI);

                    GC.KeepAlive(this);
                }
            }
        }

        /// <summary>
        /// Each step is skipped once an interrupt is seen; at the end the flag is snapshotted and
        /// both flags cleared, then either the whole initialization is started again or the panel
        /// is refreshed. Example: an item count change during updateGallery sets the flag, the
        /// background step is skipped, and a fresh initialization follows.
        /// </summary>
        protected virtual void initializeGalleryOnUI()
        {
            if (!Disposing && !IsDisposed)
            {
                if (m_initializationInProgress)
                {
                    m_interruptInitialization = true;
                }
                else
                {
                    // Pending prefetch and thumbnail work is dropped and the cleanup worker asked
                    // to cancel before the visible collection is reset.
                    stopBackgroundWorkers();                            // (finish) update

                    // C# locks are reentrant on the same thread, so this lock only serializes
                    // different threads; recursion on the same thread is caught by
                    // m_initializationInProgress.
                    lock (m_initializationLockObject)                   // prevents recursive initilizeGallery calls
                    {
                        m_initializationInProgress = true;              // set initialization flag

                        lock (m_visibleItemsLockObject)
                        {
                            m_visibleItems = null;
                        }
                        m_firstVisibleItem = null;

                        if (!m_interruptInitialization)
                            initializeSelection();

                        if (!m_interruptInitialization)
                            initializeCache();

                        if (!m_interruptInitialization)
                            updateGallery();

                        if (!m_interruptInitialization)
                            initializeBackground();

                        // Must be read before the flags are cleared, otherwise the restart
                        // decision would always be false.
                        bool restartInitialization = m_interruptInitialization;
                        m_initializationInProgress = false;
                        m_interruptInitialization = false;

                        if (restartInitialization)
                        {
                            initializeGallery();
                        }
                        else
                        {
                            refresh(false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses clearSelections, so no SelectionChangedEvent is raised when the gallery is rebuilt.
        /// </summary>
        protected virtual void initializeSelection()
        {
            // clear the selection
            clearSelections();
        }

        // update firstVisibleItem and visibleItems
        protected void initializeVisibleItems()
        {
            // The layouter first recomputes its layout for the panel size. The previous origin is
            // kept if it still lies in the new layout and is not Point.Empty; otherwise the
            // layout's own origin is used, so an origin of exactly (0, 0) is also treated as
            // unset.
            if (m_itemLayouter != null)
            {
                m_itemLayouter.initializeLayout(m_panel.Size);

                Point preferredTopLeftPosition = m_topLeftLayoutPos;

                if (!m_itemLayouter.LayoutArea.Contains(preferredTopLeftPosition) || preferredTopLeftPosition.IsEmpty)
                    preferredTopLeftPosition = m_itemLayouter.LayoutArea.Location;

                lock (m_visibleItemsLockObject)
                {
                    Rectangle visibleArea = new Rectangle(preferredTopLeftPosition, m_panel.Size);
                    VisibleGalleryItemCollection newVisibleItems = m_itemLayouter.getVisibleItemsInArea(visibleArea);

                    m_visibleItems = newVisibleItems;

                    if (newVisibleItems != null && newVisibleItems.getItemCount() != 0)
                    {
                        m_firstVisibleItem = m_visibleItems.getFirstItem();
                        // The stored origin is the one the layouter reports for the collection,
                        // which may differ from the requested one; the fine offsets are not
                        // adjusted here.
                        m_topLeftLayoutPos = m_visibleItems.getLayoutArea().Location;
                    }
                    else
                    {
                        m_firstVisibleItem = null;
                        m_topLeftLayoutPos = Point.Empty;
                    }
                }

                GC.KeepAlive(this);
            }
        }

        // called from initializeGallery() after an update
        protected virtual void updateGallery()
        {
            if (!Disposing && !IsDisposed)  // process life cycle
            {
                if (m_updateInProgress)
                {
                    m_interruptUpdate = true;
                }
                else
                {
                    BrowserUI.RunUI(updateGalleryOnUI);

                    GC.KeepAlive(this);
                }
            }
        }

        /// <summary>
        /// Order matters: the cache size is reset because the visible count changes, visible items
        /// are rebuilt, scrollbars are set from them, the position is pinned on axes whose
        /// scrollbar is hidden, the panel image is prepared, and evaluateCacheState finally
        /// recomputes the useful size and may start the cleanup worker. The lock serializes this
        /// with onLayoutSizeChangeOnUI.
        /// </summary>
        protected virtual void updateGalleryOnUI()
        {
            if (!Disposing && !IsDisposed)  // process life cycle
            {
                if (m_updateInProgress)
                {
                    m_interruptUpdate = true;
                }
                else
                {
                    // stop pending background actions, they will be re-evaluated latet on ...
                    // an unsynchronized delayed worker can produce 'ArgumentOutOfRangeException' crashes due to not sync'ed parameters
                    stopBackgroundWorkers();
                    // m_updateLockObject prevents two cache updates running at the same time (because updateGallery might run in a thread using the same critical members)
                    lock (m_updateLockObject)
                    {
                        m_updateInProgress = true;

                        // inform our members about changed layout parameters
                        resetCacheSize();

                        if (!m_interruptInitialization)     // m_visibleItems is initialized
                            initializeVisibleItems();

                        // inform the viewer
                        if (!m_interruptInitialization)
                            setupScrollbars();

                        if (!m_interruptInitialization)
                            adjustScrollPositionIfNeeded();

                        if (!m_interruptInitialization)
                            preparePanelImage();

                        // Runs even after an interrupt, because the useful cache size was reset
                        // above and must be recomputed.
                        evaluateCacheState();

                        m_updateInProgress = false;
                        m_interruptUpdate = false;
                    }
                }
            }
        }

        /// <summary>
        /// Ignored before the first layout (no visible collection); while suspended the change is
        /// only recorded, otherwise it is handed to BrowserUI.RunUI.
        /// </summary>
        protected virtual void onLayoutChange()
        {
            if (!Disposing && !IsDisposed)
            {
                if (m_visibleItems != null)
                {
                    if (m_suspendLayout)
                    {
                        m_layoutChangePostponed = true;
                    }
                    else
                    {
                        BrowserUI.RunUI(onLayoutChangeOnUI);

                        GC.KeepAlive(this);
                    }
                }
            }
        }


        /// <summary>
        /// The checks are repeated because suspension or disposal may have changed between dispatch
        /// and execution; a full update and refresh follow.
        /// </summary>
        protected virtual void onLayoutChangeOnUI()
        {
            if (!Disposing && !IsDisposed)
            {
                if (m_visibleItems != null)
                {
                    if (m_suspendLayout)
                    {
                        m_layoutChangePostponed = true;
                    }
                    else
                    {
                        m_layoutChangePostponed = false;
                        updateGallery();
                        refresh(false);
                    }
                }
            }
        }


        /// <summary>
        /// A layout size change keeps the current visible collection and only redoes scrollbars,
        /// position and panel image; while suspended it sets the same flag as a full layout change,
        /// so resumeLayout replays a full update.
        /// </summary>
        protected virtual void onLayoutSizeChange()
        {
            if (!Disposing && !IsDisposed)
            {
                if (m_visibleItems != null)
                {
                    if (m_suspendLayout)
                    {
                        m_layoutChangePostponed = true;
                    }
                    else
                    {
                        BrowserUI.RunUI(onLayoutSizeChangeOnUI);

                        GC.KeepAlive(this);
                    }
                }
            }
        }


        protected virtual void onLayoutSizeChangeOnUI()
        {
            if (!Disposing && !IsDisposed)
            {
                if (m_visibleItems != null)
                {
                    if (m_suspendLayout)
                    {
                        m_layoutChangePostponed = true;
                    }
                    else
                    {
                        m_layoutChangePostponed = false;

                        // Shares the update lock with updateGalleryOnUI so the scrollbar and panel
                        // image steps of the two never interleave across threads.
                        lock (m_updateLockObject)
                        {
                            setupScrollbars();

                            adjustScrollPositionIfNeeded();

                            preparePanelImage();
                        }
                        refresh(false);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the point at the view's center fixed across the zoom. Example: collection area at
        /// (0, 1000) sized 800 by 2000, panel 800 by 600, fine offset (0, 100): the center is (400,
        /// 1400); at scale 1 to 2 it becomes (800, 2800), giving a new top-left of (400, 2500)
        /// before clamping to the layout.
        /// </summary>
        protected virtual void onLayoutScaleChange(double oldScale, double newScale)
        {
            if (!Disposing && !IsDisposed)
            {
                if (m_suspendLayout)
                {
                    m_layoutScaleChangePostponed = true;
                }
                else
                {
                    if (m_visibleItems != null)
                    {
                        m_layoutScaleChangePostponed = false;

                        stopBackgroundWorkers();                    // (finish) update

                        resetCacheSize();

                        Rectangle visibleAreaRect;

                        lock (m_visibleItemsLockObject)
                        {
                            VisibleGalleryItemCollection currentVisibleItems = m_visibleItems;
                            // Another thread may have cleared the collection since the outer
                            // check; then nothing is rescaled.
                            if (currentVisibleItems == null)
                                return;

                            visibleAreaRect = currentVisibleItems.getLayoutArea();
                        }
                        // The smaller of collection area and panel is used so the center lies
                        // within the part actually covered by items.
                        int height = visibleAreaRect.Height < m_panel.Size.Height ? visibleAreaRect.Height : m_panel.Size.Height;
                        int width  = visibleAreaRect.Width  < m_panel.Size.Width  ? visibleAreaRect.Width  : m_panel.Size.Width;
                        Point oldPoint      = new Point(visibleAreaRect.X + (width / 2) + (m_fineScrollOffsetX), visibleAreaRect.Y + (height / 2) + (m_fineScrollOffsetY));
                        double scaleFactor  = newScale/oldScale;

                        // calculate new center of visible area
                        Point centerPosition = new Point((int)Math.Round(oldPoint.X*scaleFactor), (int)Math.Round(oldPoint.Y*scaleFactor));

                        // truncate to layout area

                        Rectangle layoutArea = m_itemLayouter.LayoutArea;
                        Size origPanelSize = m_panel.Size;
                        int left = centerPosition.X - (m_panel.Size.Width)/2;
                        int top  = centerPosition.Y - (m_panel.Size.Height)/2;

                        // Right and bottom are clamped before left and top, so when the layout is
                        // narrower than the panel the left edge wins: layout width 500 and panel
                        // 800 give 500 - 800 = -300, then 0.
                        if (origPanelSize.Width + left > layoutArea.Right)
                            left = layoutArea.Right - m_panel.Size.Width;

                        if (origPanelSize.Height + top > layoutArea.Bottom)
                            top  = layoutArea.Bottom - m_panel.Size.Height;

                        if (left < layoutArea.Left)
                            left = layoutArea.Left;

                        if (top < layoutArea.Top)
                            top  = layoutArea.Top;

                        Point leftTopPosition = new Point(left, top);

                        // update member visibles
                        Rectangle visibleArea = new Rectangle(leftTopPosition.X, leftTopPosition.Y, m_panel.Size.Width, m_panel.Size.Height);
                        lock(m_visibleItemsLockObject)
                        {
                            VisibleGalleryItemCollection visibleItems = m_itemLayouter.getVisibleItemsInArea(visibleArea);
                            m_visibleItems = visibleItems;

                            if (visibleItems != null && visibleItems.getItemCount() != 0)
                            {
                                m_firstVisibleItem = m_visibleItems.getFirstItem();
                                m_topLeftLayoutPos = m_visibleItems.getLayoutArea().Location;
                            }
                            else
                            {
                                m_firstVisibleItem = null;
                                m_topLeftLayoutPos = Point.Empty;
                            }
                        }

                        setupScrollbars();

                        // Fine offsets are the requested corner minus the origin the layouter
                        // actually used for the new collection.
                        m_fineScrollOffsetY = visibleArea.Y - m_topLeftLayoutPos.Y;
                        m_fineScrollOffsetX = visibleArea.X - m_topLeftLayoutPos.X;

                        preparePanelImage();

                        // Disposing the pending timer restarts the delay on each scale step: steps
                        // at 0, 300 and 600 ms with a 1000 ms delay lead to a single delayed
                        // refresh at 1600 ms.
                        var timer = m_updateDelayTimer;
                        if (timer != null)
                        {
                            timer.Dispose();
                            m_updateDelayTimer = null;
                        }
                        if (CacheUpdateDelay > 0)
                            m_updateDelayTimer = new System.Threading.Timer(new System.Threading.TimerCallback(this.onDelayedUpdate), null, CacheUpdateDelay, System.Threading.Timeout.Infinite);    // update all pieces a bit later

                        // Images are invalidated here only when no delay is configured; otherwise
                        // the timer's refresh(true) does it later.
                        refresh(CacheUpdateDelay == 0);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the nearest item rather than an exact hit, and setSelection(null) clears the
        /// selection when the layouter finds none.
        /// </summary>
        protected virtual void doSelectItemAt(Point position)
        {
            if (m_visibleItems != null)
            {
                GalleryItemReference item = getItemNextTo(position);
                setSelection(item);
            }
        }

        /// <summary>
        /// The requested corner is clamped into the layout, the view rectangle is trimmed to the
        /// layout, and a new visible collection is fetched only when the view leaves the current
        /// collection's area. Example: collection area (0, 0, 800, 1200), panel 800 by 600:
        /// scrolling to Y 300 stays inside and only sets fine Y 300, while Y 700 needs rows up to
        /// 1300 and fetches a new collection.
        /// </summary>
        protected virtual void doScrollTo(Point newPos) // left/top of the visible area in terms of layout
        {
            // make sure new position is inside the layout area
            Rectangle layoutArea = m_itemLayouter.LayoutArea;

            if (m_panel.Size.Width + newPos.X > layoutArea.Right)
                newPos.X = layoutArea.Right - m_panel.Size.Width;

            if (m_panel.Size.Height + newPos.Y > layoutArea.Bottom)
                newPos.Y = layoutArea.Bottom - m_panel.Size.Height;

            if (newPos.X < layoutArea.X)
                newPos.X = layoutArea.X;

            if (newPos.Y < layoutArea.Y)
                newPos.Y = layoutArea.Y;

            var visibleArea = new Rectangle(newPos, m_panel.Size);
            visibleArea = Rectangle.Intersect(visibleArea, layoutArea);

            VisibleGalleryItemCollection visibleItems = m_visibleItems;

            if (visibleItems == null || visibleItems.getLayoutArea().Contains(visibleArea) == false)
            {
                // The old origin is kept so the panel image is redrawn only when the new
                // collection actually starts somewhere else.
                Point oldTopLeftLayoutPos = m_topLeftLayoutPos;

                lock (m_visibleItemsLockObject)
                {
                    // the visible area has changed: update important members
                    visibleItems = m_itemLayouter.getVisibleItemsInArea(visibleArea);
                    m_visibleItems = visibleItems;

                    if (visibleItems != null)
                    {
                        m_firstVisibleItem = visibleItems.getFirstItem();
                        m_topLeftLayoutPos = visibleItems.getLayoutArea().Location;
                    }
                }
                if (m_topLeftLayoutPos != oldTopLeftLayoutPos)
                    refreshPanelImage();
            }

            // When the layouter returns no collection, the origin is unchanged and the fine
            // offsets absorb the whole movement.
            m_fineScrollOffsetY = visibleArea.Y - m_topLeftLayoutPos.Y;
            m_fineScrollOffsetX = visibleArea.X - m_topLeftLayoutPos.X;

            safeRefresh();

            // doScrollTo is where VisibleAreaChangedEvent is raised.
            onVisibleAreaChanged();
        }



        /// <summary>
        /// A cache hit moves the item to the recent end of the LRU list; a miss loads it through
        /// addToCache, and null is returned when the reference yields no item. An invalid image
        /// with a thumbnailer present is queued at the back (lazy) or the front (not lazy) and the
        /// worker started.
        /// </summary>
        protected GalleryItem getItem(GalleryItemReference iref, bool lazyThumbnail)
        {
            if (iref == null)
            {
                GC.KeepAlive(this);
                return null;
            }

            // Get existing item from the cache
            CacheItem cacheItem = getItemFromCache(iref);

            if (cacheItem == null)
            {
                // Add new item to the cache
                cacheItem = addToCache(iref);
                if (cacheItem == null)
                    return null;
            }

            if (m_itemThumbnailer != null && !cacheItem.Item.ImageValid)
            {
                if (lazyThumbnail)
                    addToThumbnailWorker(cacheItem, false);
                else
                    addToThumbnailWorker(cacheItem, true);

                startThumbnailWorker();
            }

            GalleryItem result = cacheItem.Item;
            GC.KeepAlive(this);
            return result;
        }
        /// <summary>
        /// The one-argument overload queues missing thumbnails at low priority.
        /// </summary>
        protected GalleryItem getItem(GalleryItemReference iref)
        {
            return getItem(iref, true);
        }

        #region "event" handling

        //       -=- the panel -=-
        // render the panel image onto the one available from the panel instance
        protected void doPaint(object sender, PaintEventArgs e)
        {
            // The lock keeps the back buffer from being replaced while it is drawn.
            lock (m_panelImageLockObject)
            {
                if (m_panelImage != null)
                {
                    // The clip rectangle is moved by the fine offsets into buffer coordinates and
                    // drawn at its panel position; e.g. clip (0, 0, 800, 50) with fine offset (0,
                    // 35) copies buffer rows 35 to 85 to panel rows 0 to 50.
                    Rectangle clippingRect = e.ClipRectangle;
                    clippingRect.Offset(m_fineScrollOffsetX, m_fineScrollOffsetY);

                    // so scaling is not needed (backbuffer has panel size)
                    Rectangle bufferImageBounds = new Rectangle(0, 0, m_panelImage.Size.Width, m_panelImage.Size.Height);
                    // Parts of the clip rectangle that fall outside the buffer are dropped from
                    // the source, so only existing buffer pixels are copied.
                    clippingRect.Intersect(bufferImageBounds);

                    Image image = m_panelImage;

                    e.Graphics.DrawImage(
                        image, e.ClipRectangle.X, e.ClipRectangle.Y,
                        clippingRect, GraphicsUnit.Pixel);
                }
            }
            GC.KeepAlive(this);
        }


        //        -=- the vertical scrollbar -=-
        // main "event" handler: when the user scrolls the vertical (right side) scrollbar this callback will be activated
        protected void doScrollVertical(object sender, ScrollEventArgs e)
        {
            // cache the new scroll position
            int panelscrollpos = e.NewValue;

            // stop thumbnail thread if the user scrolls a long way
            if ((e.Type == ScrollEventType.LargeDecrement) ||
                (e.Type == ScrollEventType.LargeIncrement) ||
                Math.Abs(m_topLeftLayoutPos.Y - panelscrollpos) >= m_panel.Height)
            {
                stopThumbnailWorker();
            }

            // scroll
            Point scrollPos = new Point(m_topLeftLayoutPos.X + m_fineScrollOffsetX, panelscrollpos);

            doScrollTo(scrollPos);
            GC.KeepAlive(this);
        }


        //        -=- the horizontal scrollbar -=-
        // main "event" handler: when the user scrolls the horizontal(down side) scrollbar this callback will be activated
        protected void doScrollHorizontal(object sender, ScrollEventArgs e)
        {
            // cache the new scroll position
            int panelscrollpos = e.NewValue;

            // stop thumbnail thread if the user scrolls a long way
            if ((e.Type == ScrollEventType.LargeDecrement) ||
                (e.Type == ScrollEventType.LargeIncrement) ||
                Math.Abs(m_topLeftLayoutPos.X - panelscrollpos) >= m_panel.Width)
            {
                stopThumbnailWorker();
            }

            // scroll
            Point scrollPos = new Point(panelscrollpos, m_topLeftLayoutPos.Y + m_fineScrollOffsetY);

            doScrollTo(scrollPos);
            GC.KeepAlive(this);
        }

        #region visible area changed event

        public delegate void VisibleAreaChangedEventHandler(Rectangle visibleArea);

        /// <summary>
        /// Add and remove are synchronized on the instance like the selection events.
        /// </summary>
        public event VisibleAreaChangedEventHandler VisibleAreaChangedEvent
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _VisibleAreaChangedEvent = (VisibleAreaChangedEventHandler)Delegate.Combine(_VisibleAreaChangedEvent, value);
                GC.KeepAlive(this);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _VisibleAreaChangedEvent = (VisibleAreaChangedEventHandler)Delegate.Remove(_VisibleAreaChangedEvent, value);
                GC.KeepAlive(this);
            }
        }
        #endregion
        protected void raise_VisibleAreaChangedEvent(Rectangle value0)
        {
            // Copied to a local so a concurrent unsubscribe cannot null the delegate between check
            // and call.
            VisibleAreaChangedEventHandler handler = _VisibleAreaChangedEvent;
            if (handler != null)
                handler(value0);
        }
        /// <summary>
        /// Reports the rectangle from VisibleArea, i.e. visible corner plus panel size, in layout
        /// coordinates.
        /// </summary>
        protected virtual void onVisibleAreaChanged()
        {
            Rectangle visibleArea = this.VisibleArea;
            raise_VisibleAreaChangedEvent(visibleArea);
        }

        protected virtual void onLayoutParameterChanged(GalleryLayouter sender, LayoutParameterChangedEventArgs args)
        {
            onLayoutChange();
        }

        protected virtual void onLayoutSizeChanged(GalleryLayouter sender, LayoutSizeChangedEventArgs args)
        {
            onLayoutSizeChange();
        }

        /// <summary>
        /// Forwards old and new scale; onLayoutScaleChange divides the two to get the zoom factor.
        /// </summary>
        protected virtual void onLayoutScaleChanged(ScalableLayouter sender, LayoutScaleChangedEventArgs args)
        {
            onLayoutScaleChange(args.OldScale, args.Scale);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// For AllItems the visible items, scrollbars and panel are rebuilt and the selection is
        /// scrolled partially into view; for a single item only the union of its old and new
        /// clipped bounds is redrawn. Example: old (0, 0, 100, 100) and new (100, 0, 100, 100) give
        /// union (0, 0, 200, 100), inflated by one pixel to (-1, -1, 202, 102).
        /// </summary>
        protected virtual void onPositionChanged(GalleryLayouter sender, PositionChangedEventArgs args)
        {
            if (!Disposing && !IsDisposed && m_visibleItems != null)
            {
                if (m_suspendLayout)
                {
                    m_positionChangeHandlingPostponed = true;
                }
                else
                {
                    m_positionChangeHandlingPostponed = false;

                    if (args.AllItems)
                    {
                        updateVisibleItems();
                        setupScrollbars();
                        updateScrollPosition();
                        refresh(false);

                        makeVisible(getSelection(), false);
                    }
                    else if (args.Item != null)
                    {
                        // Both rectangles use the current TileSize, so the old area is assumed to
                        // have the current tile size.
                        var oldItemBounds = new Rectangle(args.OldPosition, m_itemLayouter.TileSize);
                        Rectangle oldClippedItemBounds = m_itemStyler.getItemClippingBounds(getItem(args.Item), oldItemBounds);

                        var newItemBounds = new Rectangle(args.NewPosition, m_itemLayouter.TileSize);
                        Rectangle newClippedItemBounds = m_itemStyler.getItemClippingBounds(getItem(args.Item), newItemBounds);

                        Rectangle unionRect = Rectangle.Union(oldClippedItemBounds, newClippedItemBounds);
                        unionRect.Inflate(1, 1);

                        Rectangle clippingRect = refreshPanelImage(unionRect);
                        safeRefreshRegion(clippingRect);
                    }
                }
            }
        }

        /// <summary>
        /// The brush is rebuilt before the panel image is redrawn.
        /// </summary>
        protected virtual void onItemStyleChanged(GalleryItemStyler sender)
        {
            if (!Disposing && !IsDisposed)
            {
                createPanelBackgroundBrush();

                refreshPanelImage();
                safeRefresh();
            }
        }

        /// <summary>
        /// Item count changes always rebuild the whole gallery: selection, cache, layout and
        /// background.
        /// </summary>
        protected virtual void onItemCountChanged(GalleryItemProvider sender, ItemCountChangedEventArgs args)
        {
            if (!Disposing && !IsDisposed)
            {
                // since it needs considerable (UI) processing time it must not run inside any synchronized invoke
                initializeGallery();
            }
        }

        /// <summary>
        /// For All, pending work is dropped and either the group's entries or the whole cache is
        /// discarded before a full redraw. For one item the refresh area is computed from the
        /// cached version before it is removed, and nothing is invalidated when that area is empty
        /// (null reference or hidden group).
        /// </summary>
        protected virtual void onItemChanged(GalleryItemProvider sender, ItemChangedEventArgs args)
        {
            if (!Disposing && !IsDisposed)
            {
                if (args.All)
                {
                    stopBackgroundWorkers();

                    if (args.ItemGroup != null)
                    {
                        removeFromCache(args.ItemGroup);
                    }
                    else
                    {
                        initializeCache();
                    }

                    refreshPanelImage();                        // no need to update LayoutArea and scrollbar
                }
                else
                {
                    // Must come before removeFromCache, because getItemRefreshArea calls getItem
                    // and would otherwise reload the item into the cache.
                    Rectangle itemRefreshArea = getItemRefreshArea(args.ItemReference);

                    removeFromCache(args.ItemReference);
                    Rectangle invalidArea = refreshPanelImage(itemRefreshArea);

                    if (invalidArea.IsEmpty)
                        return;
                }
                safeRefresh();  // always refresh because workers might still operating
            }
        }

        /// <summary>
        /// Group changes rebuild the whole gallery like item count changes.
        /// </summary>
        protected virtual void onItemGroupsChanged(GalleryItemProvider sender)
        {
            if (!Disposing && !IsDisposed)
            {
                initializeGallery();
            }
        }

        /// <summary>
        /// Provider-driven selection goes through setSelection, so it scrolls the item into view
        /// and raises SelectionChangedEvent.
        /// </summary>
        protected virtual void onItemSelect(GalleryItemProvider sender, GalleryItemReference iref)
        {
            if (!Disposing && !IsDisposed)
            {
                setSelection(iref);
            }
        }

        /// <summary>
        /// Hidden or shown groups change the layout, so the whole gallery is rebuilt.
        /// </summary>
        protected virtual void onItemGroupVisibleChanged(GalleryItemProvider sender, GalleryItemGroup itemGroup)
        {
            if (!Disposing && !IsDisposed)
            {
                // since it needs considerable (UI) processing time it must not run inside any synchronized invoke
                initializeGallery();
            }
        }

        //        -=- other panel events and udpates -=-

        // called when the panel receives the focus
        protected virtual void onGotFocus(Object sender, EventArgs e)
        {
            if (!Disposing && !IsDisposed)
            {
                VisibleGalleryItemCollection visibleItems = m_visibleItems;

                if (visibleItems != null && visibleItems.getItemCount() != 0)
                {
                    // the selection has changed its focus state
                    Rectangle invalidRect = refreshPanelImage(getSelection());
                    safeRefreshRegion(invalidRect);
                }
                else
                    GC.KeepAlive(this);
            }
        }

        // called when the panel loses the focus
        protected virtual void onLostFocus(Object sender, EventArgs e)
        {
            if (!Disposing && !IsDisposed)
            {
                VisibleGalleryItemCollection visibleItems = m_visibleItems;

                if (visibleItems != null && visibleItems.getItemCount() != 0)
                {
                    // the selection has changed its focus state
                    Rectangle invalidRect = refreshPanelImage(getSelection());
                    safeRefreshRegion(invalidRect);
                }
                else
                    GC.KeepAlive(this);
            }
        }

        // user double-clicks panel
        protected virtual void onMouseDoubleClick(Object sender, EventArgs e)
        {
            if (m_visibleItems != null)
            {
                GalleryItemReference doubleClickedItem = getItemAt(m_lastMouseClickLocation, true);

                handleDoubleClick(doubleClickedItem);
            }
        }

        // left mouse button down
        protected virtual void onMouseDown(Object sender, MouseEventArgs e)
        {
            // listen for left mouse button
            if (e.Button == MouseButtons.Left)
            {
                m_mouseDown = true;
                m_recentlyDraggedToScroll = false;

                m_lastMouseDownLocation = e.Location;
                m_lastMouseDownPosition = new Point(e.X + VisibleAreaTopLeft.X, e.Y + VisibleAreaTopLeft.Y);

                // get clicked item
                m_lastMouseDownItem = getItemAt(e.Location, true);
                if (m_lastMouseDownItem != null)
                {
                    Point itemPosition = m_itemLayouter.getPosition(m_lastMouseDownItem);
                    m_lastMouseDownItemDeltaLocation = new Point(itemPosition.X - e.X, itemPosition.Y - e.Y);
                }
                GC.KeepAlive(this);
            }
            else
                GC.KeepAlive(this);
        }

        // left mouse button up
        protected virtual void onMouseUp(Object sender, MouseEventArgs e)
        {
            m_mouseDown = false;

            // inform the interaction handler about a finished drag
            if ((m_mouseDragStartLocation != null) && (m_interactionHandler != null))
            {
                Point location = e.Location;

                m_interactionHandler.handleDragFinished(this, m_lastDraggedItem, location);
            }
            m_panel.Cursor = Cursors.Default;

            m_lastMouseDownItem = null;
            m_lastDraggedItem = null;   // reset last dragged item, because we dragged the mouse away from this item
        }

        // mouse leaves the panel control
        protected virtual void onMouseLeave(Object sender, EventArgs e)
        {
            m_mouseDown = false;
        }

        // user keeps mouse over an item for a certain amount of time
        protected virtual void onMouseHover(Object sender, EventArgs e)
        {
            if (m_interactionHandler != null && m_lastItemMouseBelowMouse != null)
            {
                m_interactionHandler.handleHover(this, m_lastItemMouseBelowMouse);
            }
        }

        // treat the shift and control keys as input keys
        protected virtual void onPreviewKeyDown(Object sender, PreviewKeyDownEventArgs e)
        {
            if (e.KeyCode == Keys.ShiftKey || e.KeyCode == Keys.ControlKey)
                e.IsInputKey = true;
            GC.KeepAlive(this);
        }

        // a key is pressed and not released again
        protected virtual void onKeyDown(Object sender, KeyEventArgs e)
        {
            if (m_interactionHandler != null)
            {
                bool handled = m_interactionHandler.handleKeyDown(this, e.KeyValue);

                if (handled)
                    return;
            }

            if (!m_useDragToScroll && m_dragToScrollMode == DragToScrollMode.Auto)
            {
                // Get the control key state

                int keyState = GetAsyncKeyState((int)Keys.ControlKey);

                // the most significant bit of the key state is set while the key is down

                if ((1 & (keyState >> 15)) == 1)
                {
                    m_useDragToScroll = true;
                    m_panel.Cursor = m_dragCursor;
                }
            }

            if (m_useReturnKeyLikeDoubleClick && e.KeyValue == (int)Keys.Enter)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;

                this.handleDoubleClick(getSelection());
            }
            else if (e.KeyValue == 32)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;

                // { Page DOWN }
                // calculate new scroll position
                int positionY = m_topLeftLayoutPos.Y + m_scrollBarVertical.LargeChange;
                positionY = Math.Min((m_scrollBarVertical.Maximum - m_scrollBarVertical.LargeChange), positionY);
                Point newPos = new Point(m_topLeftLayoutPos.X + m_fineScrollOffsetX, positionY);
                doScrollTo(newPos);
                updateScrollPosition();
            }
            else
            {
                GalleryItemReference newside = null;
                switch (e.KeyValue)
                {
                    // { Arrow LEFT }
                    case (int)Keys.Left:
                        newside = m_itemLayouter.getItemLeftTo(getSelection());
                        break;
                    // { Arrow UP }
                    case (int)Keys.Up:
                        newside = m_itemLayouter.getItemAbove(getSelection());
                        break;
                    // { Arrow RIGHT }
                    case (int)Keys.Right:
                        newside = m_itemLayouter.getItemRightTo(getSelection());
                        break;
                    // { Arrow DOWN }
                    case (int)Keys.Down:
                        newside = m_itemLayouter.getItemBelow(getSelection());
                        break;
                }

                // Event is marked handled only when the selection really moves, so the key keeps
                // its default processing at the gallery's edges.
                if (newside != null && newside != getSelection())   // new item must be valid and different from the old one
                {
                    e.Handled = true;
                    e.SuppressKeyPress = true;

                    setSelection(newside);
                }
            }
        }

        // a key is released
        protected virtual void onKeyUp(Object sender, KeyEventArgs e)
        {
            if (m_useDragToScroll && m_dragToScrollMode != DragToScrollMode.Enabled)
            {
                m_useDragToScroll = false;
                m_panel.Cursor = Cursors.Default;
            }
            GC.KeepAlive(this);
        }


        /// <summary>
        /// Does nothing before the first layout; the interaction handler may consume the
        /// double-click, otherwise SelectionDoubleClickedEvent fires for non-null items only.
        /// </summary>
        protected virtual void handleDoubleClick(GalleryItemReference doubleClickedItem)
        {
            if (m_visibleItems != null)
            {
                if (m_interactionHandler != null)
                {
                    // give external handler a chance to intervene
                    bool handled = m_interactionHandler.handleDoubleClick(this, doubleClickedItem);

                    if (handled)
                        return;
                }

                // fire event
                if (doubleClickedItem != null)
                    raise_SelectionDoubleClickedEvent(doubleClickedItem);
            }
        }

        /// <summary>
        /// A size change re-runs the update for the new panel size, refreshes, and keeps the
        /// selection fully in view.
        /// </summary>
        protected override void OnClientSizeChanged(EventArgs e)    // changing this does not raise a panel invalidate
        {
            base.OnClientSizeChanged(e);

            updateGallery();
            refresh(false);
            makeVisible(getSelection());
        }

        /// <summary>
        /// Focus is forwarded to the inner panel because all key handlers are attached there.
        /// </summary>
        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            // focus goes to the panel
            m_panel.Focus();
            GC.KeepAlive(this);
        }

        #endregion

        // tool tip is only shown if the user keeps the mouse on the same item, after a new item is shown, old item
        //  and tool tip are forgotten
        protected void showToolTip(Object tag, String text)
        {
            m_toolTip.Active = true;

            if (m_toolTip.Tag == null || !m_toolTip.Tag.Equals(tag))
            {
                m_toolTip.Tag = tag;
                m_toolTip.SetToolTip(m_panel, text);
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Clearing the tag makes the next showToolTip set the text again, even for the same item.
        /// </summary>
        protected void hideToolTip()
        {
            if (m_toolTip.Active)
            {
                m_toolTip.Tag = null;
                m_toolTip.Active = false;
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Clears the prefetch queue, cancels the thumbnailer and clears its queue, and requests
        /// cancellation of the cleanup worker; the prefetch and thumbnail workers are not cancelled
        /// and keep waiting for new work.
        /// </summary>
        protected void stopBackgroundWorkers()
        {
            resetPrefetcherQueue();
            stopThumbnailWorker();
            stopCacheCleanupWorker();
        }

        #endregion

        #region cache handling

        /// <summary>
        /// The next usefulCacheSize call recomputes the value from the current visible items and
        /// tile size.
        /// </summary>
        protected void resetCacheSize()
        {
            m_usefulCacheSize = 0;
        }

        /// <summary>
        /// Lazily computed and cached until reset. Example: 30 visible items give max 5000, min 30
        /// and 120; with 256 by 256 tiles 1048576 / 65536 = 16, so 1920; with 2048 MB of memory
        /// 2048 / 3000 * 1920 gives 1310, inside [30, 5000]. Without visible items the start value
        /// is 500 with bounds [10, 5000].
        /// </summary>
        protected int usefulCacheSize()
        {
            if (m_usefulCacheSize == 0)
            {
                // number of items in a quadratic area 4 times the visible area
                int usefulCacheSize = 500; // defaultProposal
                int max = 5000;
                int min = 10;

                if (m_visibleItems != null)
                {
                    usefulCacheSize = m_visibleItems.getItemCount();
                    max = Math.Max(5000, usefulCacheSize);
                    min = Math.Max(10, usefulCacheSize);
                    usefulCacheSize = usefulCacheSize * 4;
                }

                GalleryLayouter itemLayouter = m_itemLayouter;

                if (itemLayouter != null)
                {
                    Size itemTileSize = itemLayouter.TileSize;
                    usefulCacheSize = (int)((1048576.0f / (itemTileSize.Width * itemTileSize.Height)) * usefulCacheSize);
                }


                // memory depended requirements: if the physical memory is below 3000 MB
                //      the cache size is reduced accordingly
                ulong memory = SystemInfo.PhysicalMemory >> 20;
                if (memory < 3000)
                {
                    usefulCacheSize = (int)((memory / 3000.0) * usefulCacheSize);
                }

                m_usefulCacheSize = Math.Max(Math.Min(usefulCacheSize, max), min);

                // m_usefulCacheSize is already nonzero here, so the nested usefulCacheSize call
                // inside evaluateCacheState returns the stored value without recursing.
                evaluateCacheState();
            }

            return m_usefulCacheSize;
        }

        /// <summary>
        /// The cache is sized to 1.5 times the useful size. Dictionary and LRU list are swapped and
        /// cleared under the lock, and the old entries release their thumbnails outside it, which
        /// only happens when a thumbnailer exists.
        /// </summary>
        protected virtual void initializeCache()
        {
            // Clear any thumbnails which refer to an old itemprovider

            int cacheSize = (int)(this.usefulCacheSize() * 1.5);
            Dictionary<GalleryItemReference, CacheItem> itemCache;

            lock (m_itemCacheLockObject)
            {
                m_itemCacheSize = cacheSize;
                itemCache = m_itemCache;
                m_itemCache = new Dictionary<GalleryItemReference, CacheItem>(cacheSize);

                if (m_itemCacheLruList == null)
                    m_itemCacheLruList = new LruCache();

                m_itemCacheLruList.Clear();
            }

            if (itemCache != null)
            {
                // The old items release their thumbnail images through the thumbnailer before
                // the old dictionary is dropped.
                if (m_itemThumbnailer != null)
                    foreach (CacheItem oldCacheItem in itemCache.Values)
                        disposeRemovedCacheItem(oldCacheItem);

                if (itemCache is IDisposable)
                    ((IDisposable)itemCache).Dispose();
            }

            GC.KeepAlive(this);
        }

        /// <summary>
        /// Starts the cleanup worker only when the cache holds more than the useful size and the
        /// worker is idle.
        /// </summary>
        protected virtual void evaluateCacheState()
        {
            if (m_itemCache != null && m_itemCache.Count > this.usefulCacheSize())
            {
                if (m_cacheCleanupWorker != null && !m_cacheCleanupWorker.IsBusy)
                    runCacheCleanupWorker();
            }
        }

        /// <summary>
        /// Marks every cached image invalid under the cache lock; the next getItem for each item
        /// queues a new thumbnail.
        /// </summary>
        protected virtual void invalidateCacheItems()
        {
            if (m_itemCache != null)
            {
                lock (m_itemCacheLockObject)
                {
                    foreach (CacheItem curr in m_itemCache.Values)
                        if (curr != null)
                            curr.Item.invalidateImage();
                }
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Queues references for the prefetch worker, which loads them in the given order.
        /// </summary>
        protected void preCacheItems(IEnumerable<GalleryItemReference> itemsToFetch)
        {
            addToPrefetcherQueue(itemsToFetch);
        }

        /// <summary>
        /// Keys are copied under the lock and removed afterwards, because each removeFromCache
        /// takes the lock itself and a dictionary cannot be modified while it is enumerated.
        /// </summary>
        protected void removeFromCache(GalleryItemGroup group)
        {
            var keysToRemove = new List<GalleryItemReference>(m_itemCache.Count);

            lock (m_itemCacheLockObject)
            {
                foreach (GalleryItemReference key in m_itemCache.Keys)
                {
                    keysToRemove.Add(key);
                }
            }

            foreach (GalleryItemReference currIref in keysToRemove)
            {
                removeFromCache(currIref);
            }
        }

        /// <summary>
        /// Dictionary entry, LRU node and thumbnail are all released under the cache lock; a
        /// reference that is not cached is ignored.
        /// </summary>
        protected void removeFromCache(GalleryItemReference iref)
        {
            CacheItem cacheItem = null;

            if (iref == null)
            {
                GC.KeepAlive(this);
                return;
            }

            lock (m_itemCacheLockObject)
            {
                if (m_itemCache.TryGetValue(iref, out cacheItem))
                {
                    m_itemCache.Remove(iref);
                    m_itemCacheLruList.Remove(cacheItem);
                    disposeRemovedCacheItem(cacheItem);
                }
            }
        }

        /// <summary>
        /// Expects a non-empty LRU list. It is called from code already holding the cache lock,
        /// which the reentrant lock allows; the dictionary entry is found through the LRU head
        /// item's Reference.
        /// </summary>
        protected void removeLeastRecentlyUsedFromCache()
        {
            lock (m_itemCacheLockObject)
            {
                GalleryItem leastRecentlyUsedItem = m_itemCacheLruList.First.Item;

                m_itemCache.Remove(leastRecentlyUsedItem.Reference);
                disposeRemovedCacheItem(m_itemCacheLruList.RemoveFirst());
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// The item is fetched outside the lock; it gets the thumbnailer's default thumbnail if it
        /// has none, overwrites any existing entry and becomes most recently used. On overflow at
        /// most one item is evicted, and only when the LRU head is fully out of view and not
        /// waiting in the prefetch queue; further trimming is left to the cleanup worker.
        /// </summary>
        protected CacheItem addToCache(GalleryItemReference iref)
        {
            CacheItem cacheItem = null;

            GalleryItem item = iref.getItem();

            if (item != null)
            {
                if (m_itemThumbnailer != null && item.DefaultImage == null)
                    item.DefaultImage = m_itemThumbnailer.getDefaultThumbnail();

                cacheItem = new CacheItem(item);

                lock (m_itemCacheLockObject)
                {
                    // add new or update existing item from the cache
                    m_itemCache[iref] = cacheItem;

                    // update item to be now most recently used
                    var recentlyUsedLinkedList = m_itemCacheLruList;
                    // Remove followed by Add moves an existing node to the recent end instead of
                    // duplicating it.
                    recentlyUsedLinkedList.Remove(cacheItem);
                    recentlyUsedLinkedList.Add(cacheItem);

                    // check for cache/capacity overflow: remove items (removes only if the capacity is exceeded...)
                    if (m_itemCache.Count > this.usefulCacheSize())
                    {
                        GalleryItem currentLRUItem = m_itemCacheLruList.First.Item;
                        if (isInvisible(currentLRUItem.Reference) && m_prefetchQueue.Contains(currentLRUItem.Reference) == false) // don't remove visible item
                            removeLeastRecentlyUsedFromCache();
                    }
                }
            }
            return cacheItem;
        }

        /// <summary>
        /// A hit moves the item to the recent end of the LRU list and stamps LastAccess; a miss
        /// returns null without loading anything.
        /// </summary>
        protected CacheItem getItemFromCache(GalleryItemReference iref)
        {
            CacheItem cacheItem = null;

            if (iref == null)
            {
                GC.KeepAlive(this);
                return null;
            }


            // test if item is within cache (then return it) and sync
            lock (m_itemCacheLockObject)
            {
                if (m_itemCache.TryGetValue(iref, out cacheItem))
                {
                    var recentlyUsedLinkedList = m_itemCacheLruList;

                    recentlyUsedLinkedList.Remove(cacheItem);
                    recentlyUsedLinkedList.Add(cacheItem);

                    cacheItem.LastAccess = DateTime.Now;
                }
                GC.KeepAlive(this);
                return cacheItem;
            }
        }

        /// <summary>
        /// The item is taken off the thumbnail queue first, then its image is set to null, which
        /// hands the old image to the thumbnailer for disposal.
        /// </summary>
        protected void disposeRemovedCacheItem(CacheItem cacheItem)
        {
            if (cacheItem != null)
            {
                removeFromThumbnailWorker(cacheItem);
                updateThumbnail(cacheItem.Item, null);

                GC.KeepAlive(this);
            }
        }
        #endregion

        #region prefetching
        /// <summary>
        /// Refused while the control is disposing. The worker is started before enqueuing: it waits
        /// on the monitor until items arrive, and each enqueue pulses it.
        /// </summary>
        protected void addToPrefetcherQueue(IEnumerable<GalleryItemReference> itemsToPrefetch)
        {
            if (Disposing || IsDisposed)
                return;

            if (m_prefetchWorker.CancellationPending == true)
            {
                GC.KeepAlive(this);
                return;
            }

            evaluateCacheState();
            startPrefetcher();

            foreach (GalleryItemReference curr in itemsToPrefetch)
            {
                lock (m_prefetchQueueLockObject)
                {
                    m_prefetchQueue.Enqueue(curr);

                    Monitor.Pulse(m_prefetchQueueLockObject);
                }
            }

            GC.KeepAlive(this);
        }


        /// <summary>
        /// The thumbnail queue lock is taken while the prefetch lock is held, nesting the two locks
        /// in this order.
        /// </summary>
        protected void resetPrefetcherQueue()
        {
            lock (m_prefetchQueueLockObject)
            {
                m_prefetchQueue.Clear();
                stopThumbnailWorker();
            }
        }

        /// <summary>
        /// Not started while layout is suspended or when the worker is already running.
        /// </summary>
        protected void startPrefetcher()
        {
            if (!Disposing && !IsDisposed && !m_suspendLayout)
            {
                if (m_prefetchWorker != null && !m_prefetchWorker.IsBusy)
                    m_prefetchWorker.RunWorkerAsync();

                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Waits on the monitor until references arrive or the control is disposed, then takes one
        /// per pass. Uncached references are loaded with a low-priority thumbnail; cached ones with
        /// an invalid image get their thumbnail queued again through getItem. Null references are
        /// skipped, and continue in a do-while still evaluates the loop condition.
        /// </summary>
        protected void prefetcher_DoWork(object sender, DoWorkEventArgs e)
        {
            // this version of the implementation makes sure that all items are precached, but exactly
            // in the order supplied by the user

            if (!m_prefetchWorker.CancellationPending)
            {
                do
                {
                    GalleryItemReference iref;

                    lock (m_prefetchQueueLockObject)
                    {
                        while (m_prefetchQueue.Count == 0 && !m_isDisposed)
                            Monitor.Wait(m_prefetchQueueLockObject);

                        if (m_isDisposed)
                        {
                            e.Cancel = true;
                            return;
                        }

                        iref = m_prefetchQueue.Dequeue();
                    }

                    if (iref != null)
                    {
                        CacheItem cacheitem = null;
                        bool isCached;
                        lock (m_itemCacheLockObject)
                        {
                            isCached = m_itemCache.TryGetValue(iref, out cacheitem);
                        }
                        if (!isCached)
                        {
                            getItem(iref);
                            continue;
                        }
                        else if (cacheitem != null)
                        {
                            if (!cacheitem.Item.ImageValid)
                            {
                                getItem(iref);
                            }
                        }
                    }
                } while (!m_prefetchWorker.CancellationPending);
            }
        }

        /// <summary>
        /// After a normal end the worker is started again, so prefetching keeps running until a
        /// cancellation.
        /// </summary>
        protected void prefetcher_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            if (!e.Cancelled)
            {
                // proceed working in background
                startPrefetcher();
            }
        }

        #endregion

        #region cache cleanup

        /// <summary>
        /// After a normal run the cache is checked again, so another cleanup starts if it is still
        /// too full.
        /// </summary>
        protected void cacheCleanupWorker_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            if (!e.Cancelled)
            {
                if ((m_cacheCleanupWorker != null) && (!m_cacheCleanupWorker.IsBusy))
                    evaluateCacheState();// process next cleanup event if cache is still too full
            }
        }

        /// <summary>
        /// Walks the LRU list from its head: fully invisible items are evicted, others are rotated
        /// to the end. It stops when the count fits or the first head seen comes back, meaning
        /// every remaining item was visited. Example: useful 100, count 103, head A visible is
        /// rotated, then B, C and D are evicted and the loop ends at 100.
        /// </summary>
        protected void cacheCleanupWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (m_cacheCleanupWorker.CancellationPending)
            {
                GC.KeepAlive(this);
                return;
            }


            GalleryItem currentLRUItem;
            GalleryItem previousLRUItem = null;

            if (m_itemCache.Count > this.usefulCacheSize())
                do
                {
                    lock (m_itemCacheLockObject)
                    {
                        currentLRUItem = m_itemCacheLruList.First.Item;

                        if (previousLRUItem == null)
                            previousLRUItem = currentLRUItem;
                        else if (currentLRUItem == previousLRUItem)
                            break;  // all items have been visited once

                        if (isInvisible(currentLRUItem.Reference)) // don't remove visible item
                            removeLeastRecentlyUsedFromCache();
                        else
                        {
                            // refresh cache item
                            var recentlyUsedLinkedList = m_itemCacheLruList;
                            CacheItem item = m_itemCacheLruList.First;

                            recentlyUsedLinkedList.Remove(item);
                            recentlyUsedLinkedList.Add(item);
                        }
                    }

                    if (m_cacheCleanupWorker.CancellationPending)
                        return;

                } while (m_itemCache.Count > this.usefulCacheSize());
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Not started while disposing or while a cleanup is already running.
        /// </summary>
        protected void runCacheCleanupWorker()
        {
            if (!Disposing && !IsDisposed)
            {
                if (m_cacheCleanupWorker != null && !m_cacheCleanupWorker.IsBusy)
                    m_cacheCleanupWorker.RunWorkerAsync();

                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Only requests cancellation; the worker notices it after its current eviction step.
        /// </summary>
        protected void stopCacheCleanupWorker()
        {
            if (m_cacheCleanupWorker != null && m_cacheCleanupWorker.IsBusy)
                m_cacheCleanupWorker.CancelAsync();
            GC.KeepAlive(this);
        }

        #endregion

        #region thumbnailer

        protected delegate bool ProcessThumbnailDelegate(CacheItem cacheitem);

        /// <summary>
        /// Runs on the calling thread, normally the thumbnail worker, and stores the new image
        /// through updateThumbnail.
        /// </summary>
        protected void processThumbnail(GalleryItem item)
        {
            // Create the thumbnail using the thumbnailer
            Image thumbnail = m_itemThumbnailer.createThumbnail(item);

            // Update the thumbnail
            updateThumbnail(item, thumbnail);
        }

        /// <summary>
        /// Skipped when the image is already valid or the control disposed. Exceptions are logged
        /// and reported as false, so the worker continues with the next item and does not redraw
        /// this one.
        /// </summary>
        protected bool processThumbnail(CacheItem cacheitem)
        {
            if (!cacheitem.Item.ImageValid && !this.m_isDisposed)
            {
                try
                {
                    processThumbnail(cacheitem.Item);
                }
                catch (Exception e)
                {
                    Microsoft.Extensions.Logging.Log4NetCompatibility.Error(Microsoft.Extensions.Logging.LogManager.GetLogger(this.GetType()), "Silently ignored error in GalleryControl::processThumbnail", e);
                    return false;
                }

                GC.KeepAlive(this);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Handler for the thumbnailer's own update event: stores the image, then redraws the
        /// item's area.
        /// </summary>
        protected virtual void updateThumbnail(GalleryItemThumbnailer source, GalleryItem item, Image newThumbnail)
        {
            if (!Disposing && !IsDisposed)
            {
                updateThumbnail(item, newThumbnail);

                onItemThumbnailUpdated(item);
            }
        }

        /// <summary>
        /// Locking on the item serializes the worker and the thumbnailer's event handler; the
        /// previous image goes back to the thumbnailer for disposal, and passing null just clears
        /// the image.
        /// </summary>
        protected virtual void updateThumbnail(GalleryItem item, Image newThumbnailImage)
        {
            if (item != null)
            {
                lock (item)
                {
                    // remove old image
                    Image refreshedThumbnail = item.Image;

                    // replace thumbnail image with new one
                    item.Image = newThumbnailImage;

                    if (refreshedThumbnail != null)
                        m_itemThumbnailer.disposeThumbnail(refreshedThumbnail);
                }

                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Redraws only the item's area, not the whole panel.
        /// </summary>
        protected virtual void onItemThumbnailUpdated(GalleryItem item)
        {
            if (!Disposing && !IsDisposed)
            {
                Rectangle invalidRect = refreshPanelImage(item.Reference);
                safeRefreshRegion(invalidRect);

                GC.KeepAlive(this);
            }
        }
        #endregion

        #region panel image

        /// <summary>
        /// The new brush is stored before the old one is disposed, so the field never refers to a
        /// disposed brush.
        /// </summary>
        protected void createPanelBackgroundBrush()
        {
            Brush oldBrush = m_backgroundBrush;
            Image backgroundImage = m_itemStyler.BackgroundImage;
            if (backgroundImage != null)
            {
                m_backgroundBrush = new TextureBrush(backgroundImage, WrapMode.Tile);
            }
            else
            {
                Color backgroundColor = m_itemStyler.BackgroundColor;
                m_backgroundBrush = new SolidBrush(backgroundColor);
            }
            if (oldBrush != null)
                oldBrush.Dispose();

            GC.KeepAlive(this);
        }

        /// <summary>
        /// Redraws the item's clipped tile bounds in the panel image and returns the rectangle that
        /// was redrawn.
        /// </summary>
        protected Rectangle refreshPanelImage(GalleryItemReference iref)
        {
            Rectangle itemRefreshArea = getItemRefreshArea(iref);

            return refreshPanelImage(itemRefreshArea);
        }

        /// <summary>
        /// Empty for null references and hidden groups; otherwise the layouter's bounds are
        /// narrowed by the styler's clipping bounds, and getItem may load the item and queue a
        /// thumbnail as a side effect.
        /// </summary>
        protected Rectangle getItemRefreshArea(GalleryItemReference iref)
        {
            if (iref != null && iref.ItemGroup.Visible)
            {
                Rectangle itemBounds = m_itemLayouter.getItemBounds(iref);
                Rectangle itemClippedBounds = m_itemStyler.getItemClippingBounds(getItem(iref), itemBounds);

                GC.KeepAlive(this);
                return itemClippedBounds;
            }
            return Rectangle.Empty;
        }

        // refresh whole or a part of the panel, checks necessary conditions and
        // takes care of thread and ui synchronisation
        protected void safeRefreshRegion(Rectangle region)
        {
            if (!m_suspendLayout)
            {
                if (region.IsEmpty)
                {
                    GC.KeepAlive(this);
                    return;
                }

                try
                {
                    BrowserUI.RunUI(safeRefreshRegionOnUI, region);
                }
                catch (InvalidOperationException)
                {
                }

                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// The region comes in panel image coordinates and is shifted by the fine offsets into
        /// panel coordinates, e.g. (10, 50, 100, 100) with fine offset (0, 35) becomes (10, 15,
        /// 100, 100). Update then paints the invalidated area synchronously.
        /// </summary>
        protected void safeRefreshRegionOnUI(Rectangle region)
        {
            if (!m_suspendLayout)
            {
                if (region.IsEmpty)
                {
                    GC.KeepAlive(this);
                    return;
                }

                try
                {
                    // translate from absolute coordinates relative to the panel image
                    // to coordinates relative to the panel.
                    region.Offset(-m_fineScrollOffsetX, -m_fineScrollOffsetY);

                    this.Invalidate(region, true);
                    this.Update();
                }
                catch (InvalidOperationException)
                {
                }
            }
        }
        #endregion

        #region scroll bar

        // initialise the scroll bars; basically set the size so we know how much of the layout
        // we can see at one time
        protected void setupScrollbars()
        {
            if (m_itemLayouter == null)
                return;

            BrowserUI.RunUI(setupScrollbarsOnUI);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Scrollbar ranges span the whole layout area and steps come from the layouter's hints;
        /// each scrollbar shows only when the layout exceeds the panel in that direction, and both
        /// are hidden when nothing is visible.
        /// </summary>
        protected void setupScrollbarsOnUI()
        {
            if (m_itemLayouter != null)
            {
                VisibleGalleryItemCollection visibleItems = m_visibleItems;
                if (visibleItems != null && visibleItems.getItemCount() != 0)
                {
                    Rectangle layoutArea = m_itemLayouter.LayoutArea;

                    m_scrollBarVertical.Minimum = (int)layoutArea.Top;
                    m_scrollBarVertical.Maximum = (int)layoutArea.Bottom;

                    GalleryLayoutScrollingHints verticalScrollingHints = m_itemLayouter.VerticalScrollingHints;
                    m_scrollBarVertical.SmallChange = verticalScrollingHints.SmallChange;
                    verticalScrollingHints = m_itemLayouter.VerticalScrollingHints;
                    m_scrollBarVertical.LargeChange = verticalScrollingHints.LargeChange;

                    m_scrollBarVertical.Visible = layoutArea.Size.Height > m_panel.Size.Height;

                    m_scrollBarHorizontal.Minimum = (int)layoutArea.Left;
                    m_scrollBarHorizontal.Maximum = (int)layoutArea.Right;

                    GalleryLayoutScrollingHints horizontalScrollingHints = m_itemLayouter.HorizontalScrollingHints;
                    m_scrollBarHorizontal.SmallChange = horizontalScrollingHints.SmallChange;
                    horizontalScrollingHints = m_itemLayouter.HorizontalScrollingHints;
                    m_scrollBarHorizontal.LargeChange = horizontalScrollingHints.LargeChange;

                    m_scrollBarHorizontal.Visible = layoutArea.Size.Width > m_panel.Size.Width;

                    GC.KeepAlive(this);
                }
                else
                {
                    m_scrollBarVertical.Visible = false;
                    m_scrollBarHorizontal.Visible = false;
                    GC.KeepAlive(this);
                }
            }
        }

        /// <summary>
        /// For each axis with a hidden scrollbar the layout fits the panel, so the view is pinned
        /// to the layout origin on that axis; doScrollTo runs only when at least one scrollbar is
        /// hidden.
        /// </summary>
        protected void adjustScrollPositionIfNeeded()
        {
            GalleryLayouter itemLayouter = m_itemLayouter;
            if (itemLayouter != null)
            {
                Rectangle layoutArea = itemLayouter.LayoutArea;
                Point visiblePoint = VisibleAreaTopLeft;

                if (m_scrollBarVertical.Visible == false)
                    visiblePoint = new Point(visiblePoint.X, layoutArea.Location.Y);

                if (m_scrollBarHorizontal.Visible == false)
                    visiblePoint = new Point(layoutArea.Location.X, visiblePoint.Y);

                if (m_scrollBarHorizontal.Visible == false || m_scrollBarVertical.Visible == false)
                    doScrollTo(visiblePoint);
            }
        }

        // refresh scroll position so the position of the slider reflects the position in the image
        protected void updateScrollPosition()
        {
            BrowserUI.RunUI(updateScrollPositionOnUI);

            GC.KeepAlive(this);
        }

        /// <summary>
        /// Values are clamped to Minimum and Maximum because ScrollBar.Value throws
        /// ArgumentOutOfRangeException outside that range.
        /// </summary>
        protected void updateScrollPositionOnUI()
        {
            int oldY = VisibleAreaTopLeft.Y;
            if (oldY > m_scrollBarVertical.Maximum)
                oldY = m_scrollBarVertical.Maximum;

            if (oldY < m_scrollBarVertical.Minimum)
                oldY = m_scrollBarVertical.Minimum;

            m_scrollBarVertical.Value = oldY;

            int oldX = VisibleAreaTopLeft.X;
            if (oldX > m_scrollBarHorizontal.Maximum)
                oldX = m_scrollBarHorizontal.Maximum;

            if (oldX < m_scrollBarHorizontal.Minimum)
                oldX = m_scrollBarHorizontal.Minimum;

            m_scrollBarHorizontal.Value = oldX;

            GC.KeepAlive(this);
        }
        #endregion


        // special main helper which resyncs the visible items
        protected void updateVisibleItems()
        {
            m_itemLayouter.initializeLayout(m_panel.Size);

            Point preferredVisibleAreaTopLeft = VisibleAreaTopLeft;

            if (!m_itemLayouter.LayoutArea.Contains(preferredVisibleAreaTopLeft))
                preferredVisibleAreaTopLeft = m_itemLayouter.LayoutArea.Location;

            lock (m_visibleItemsLockObject)
            {
                Rectangle visibleArea = new Rectangle(preferredVisibleAreaTopLeft, m_panel.Size);
                VisibleGalleryItemCollection newVisibleItems = m_itemLayouter.getVisibleItemsInArea(visibleArea);

                m_visibleItems = newVisibleItems;

                if (newVisibleItems != null)
                {
                    m_firstVisibleItem = newVisibleItems.getFirstItem();

                    m_topLeftLayoutPos = m_visibleItems.getLayoutArea().Location;

                    m_fineScrollOffsetY = preferredVisibleAreaTopLeft.Y - m_topLeftLayoutPos.Y;
                    m_fineScrollOffsetX = preferredVisibleAreaTopLeft.X - m_topLeftLayoutPos.X;
                }
            }

            preparePanelImage();
        }

        // re-read blurry images after delay (if zoomed in fully)
        protected void onDelayedUpdate(object _)
        {
            if (!Disposing && !IsDisposed)    // a ThreadPool event ...
            {
                refresh(true);
            }
        }

        // accessor for inheritors, so they may focus the panel
        protected Control getLayoutPanel()
        {
            return m_panel;
        }

        /// <summary>
        /// Empty before the first layout; otherwise the area covered by the current visible
        /// collection.
        /// </summary>
        protected Rectangle getLayoutArea()
        {
            if (m_visibleItems == null)
                return Rectangle.Empty;
            else
            {
                Rectangle result = m_visibleItems.getLayoutArea();
                GC.KeepAlive(this);
                return result;
            }
        }

        #region threaded thumbnail creation
        /// <summary>
        /// A queued item is moved to the front only for a high-priority request when it is not
        /// already first; otherwise the call does nothing. Example: [A, B, C] with C high becomes
        /// [C, A, B], and B low leaves it unchanged. Each real insertion pulses the waiting worker.
        /// </summary>
        private void addToThumbnailWorker(CacheItem cacheitem, bool highPriority)
        {
            if (Disposing || IsDisposed)
                return;

            lock (m_thumbnailToProgressLockObject)
            {
                if (m_thumbnailWorker.CancellationPending)
                {
                    GC.KeepAlive(this);
                    return;
                }

                var node = m_thumbnailsToProgressList.Find(cacheitem);
                if (node != null)
                {
                    if (highPriority && node != m_thumbnailsToProgressList.First)
                        m_thumbnailsToProgressList.Remove(node);
                    else
                    {
                        GC.KeepAlive(this);
                        return;
                    }
                }

                if (highPriority)
                {
                    m_thumbnailsToProgressList.AddFirst(cacheitem);
                }
                else
                {
                    m_thumbnailsToProgressList.AddLast(cacheitem);
                }

                Monitor.Pulse(m_thumbnailToProgressLockObject);
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Pulses only when something was actually removed from the queue.
        /// </summary>
        private void removeFromThumbnailWorker(CacheItem cacheitem)
        {
            lock (m_thumbnailToProgressLockObject)
            {
                if (m_thumbnailsToProgressList.Remove(cacheitem))
                {
                    Monitor.Pulse(m_thumbnailToProgressLockObject);
                }
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Like the prefetcher, not started while layout is suspended or when already running.
        /// </summary>
        private void startThumbnailWorker()
        {
            if (!Disposing && !IsDisposed && !m_suspendLayout)
            {
                if (m_thumbnailWorker != null && !m_thumbnailWorker.IsBusy)
                {
                    m_thumbnailWorker.RunWorkerAsync();
                }
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Cancels the thumbnailer's current work and drops all queued items; the worker thread
        /// stays alive and waits for new entries.
        /// </summary>
        private void stopThumbnailWorker()
        {
            // cancel the thumbnailer and drop all pending thumbnails
            m_itemThumbnailer?.cancel();

            lock (m_thumbnailToProgressLockObject)
            {
                m_thumbnailsToProgressList.Clear();
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// After a normal end the worker is restarted so it keeps serving the queue.
        /// </summary>
        private void thumbnailWorker_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            if (!e.Cancelled)
            {
                startThumbnailWorker(); // proceed in working on next thumbnail
            }
        }

        /// <summary>
        /// Takes the front item under the lock and processes it outside, so producers are not
        /// blocked during thumbnail creation; a successful thumbnail redraws the item's area. The
        /// loop ends only on disposal or a cancellation request.
        /// </summary>
        private void thumbnailWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (!m_thumbnailWorker.CancellationPending)
            {
                do
                {
                    CacheItem cacheitem;

                    lock (m_thumbnailToProgressLockObject)
                    {
                        while (m_thumbnailsToProgressList.Count == 0 && !m_isDisposed)
                            Monitor.Wait(m_thumbnailToProgressLockObject);

                        if (m_isDisposed)
                        {
                            e.Cancel = true;
                            return;
                        }

                        cacheitem = m_thumbnailsToProgressList.First.Value;
                        m_thumbnailsToProgressList.RemoveFirst();
                    }

                    if (processThumbnail(cacheitem))
                    {
                        onItemThumbnailUpdated(cacheitem.Item);
                    }

                } while (!m_thumbnailWorker.CancellationPending);
            }
            GC.KeepAlive(this);
        }
        #endregion
    }
}
