/*
 * Keeps a gallery group in step with one viewer context and its current document, and turns viewer
 * and document events into item-count-changed, items-changed or item-select notifications. The
 * constructor hooks the context's events, and also the document's events when a document is
 * already open. onDocumentChange moves the document hooks from the old document to the new one,
 * and dispose removes them. When the viewer manager reports that the context is disposing, the
 * field is nulled, so lookups return null. The group's Type decides how a flat item index maps to
 * a plane, a tick, or tick times plane count plus plane.
 */
using System;
using System.Drawing;
using calnera.browser.gallery;
using static calnera.BrowserUI;
using calnera.shareui.controls;

namespace calnera.browser
{
    public partial class ImageStackGalleryItemGroup : GalleryItemGroup
    {
        /// <summary>
        /// Set to null by onViewerContextDisposing when this context goes away, so the readers
        /// below check for null before using it.
        /// </summary>
        private ViewerContext m_viewerContext;

        /// <summary>
        /// Fixed at construction; it decides whether an item index means a plane, a time point, or
        /// a combined tick-and-plane position.
        /// </summary>
        private ImageStackGalleryItemProviderType m_type;

        public ImageStackGalleryItemProviderType Type => m_type;

        /// <summary>
        /// The document hooks are added here only for a document that is already open; documents
        /// opened later are hooked through onDocumentChange.
        /// </summary>
        public ImageStackGalleryItemGroup(ViewerContext viewerContext, ImageStackGalleryItemProviderType type)
        {
            m_viewerContext = viewerContext;
            m_type = type;
            if (m_viewerContext.hasDocument())
            {
                registerDocumentCallbacks(m_viewerContext.getDocument());
            }

            // The manager-level hook is what tells the group that its context is going away, so it
            // can drop the reference.
            BrowserUI.ViewerManager.ViewerContextDisposing += onViewerContextDisposing;
            m_viewerContext.DocumentChanged += onDocumentChange;
            m_viewerContext.ChannelVisibilityChanged += onChannelVisibilityChanged;
            m_viewerContext.PlaneChanged += onPlaneChanged;
            m_viewerContext.FrameChanged += onTickChanged;
            m_viewerContext.ScopeChanged += onScopeChanged;
            GC.KeepAlive(this);
        }

        public override void dispose()
        {
            if (m_viewerContext == null) { BrowserUI.ViewerManager.ViewerContextDisposing -= onViewerContextDisposing; return; } // the viewer's context was disposed first (it let go of its document before)
            m_viewerContext.PlaneChanged -= onPlaneChanged;
            m_viewerContext.FrameChanged -= onTickChanged;
            m_viewerContext.ChannelVisibilityChanged -= onChannelVisibilityChanged;
            m_viewerContext.DocumentChanged -= onDocumentChange;
            m_viewerContext.ScopeChanged -= onScopeChanged;
            BrowserUI.ViewerManager.ViewerContextDisposing -= onViewerContextDisposing;
            // Only the document held now is unhooked here; earlier documents were unhooked when
            // onDocumentChange replaced them.
            if (m_viewerContext.hasDocument())
            {
                unregisterDocumentCallbacks(m_viewerContext.getDocument());
            }

            GC.KeepAlive(this);
        }

        /// <summary>
        /// Returns null when there is no context or no document; otherwise passes the view model,
        /// cast to StackViewModel, to createItem.
        /// </summary>
        public override GalleryItem getItem(int idx)
        {
            ViewerContext viewerContext = m_viewerContext;
            if (viewerContext == null)
            {
                return null;
            }

            if (!viewerContext.hasDocument())
            {
                GC.KeepAlive(this);
                return null;
            }

            StackViewModel viewModel = m_viewerContext.getViewModel() as StackViewModel;
            GC.KeepAlive(this);
            return createItem(idx, viewModel);
        }

        /// <summary>
        /// Each call adds handlers, so it must be paired one-to-one with
        /// unregisterDocumentCallbacks on the same document, or handlers fire twice.
        /// </summary>
        public void registerDocumentCallbacks(Document document)
        {
            document.StructureChanged += onDocumentStructureChanged;
            document.RegionModified += onRegionModified;
            document.ColorSettingsChanged += onColorSettingsChanged;
            document.PixelSizeChanged += onPixelSizeChanged;
            GC.KeepAlive(this);
        }

        public void unregisterDocumentCallbacks(Document document)
        {
            document.StructureChanged -= onDocumentStructureChanged;
            document.RegionModified -= onRegionModified;
            document.ColorSettingsChanged -= onColorSettingsChanged;
            document.PixelSizeChanged -= onPixelSizeChanged;
            GC.KeepAlive(this);
        }

        /// <summary>
        /// The reference check makes sure that disposing some other viewer context leaves this
        /// group untouched.
        /// </summary>
        public void onViewerContextDisposing(ViewerContext viewerContext)
        {
            if (m_viewerContext == viewerContext)
            {
                m_viewerContext = null;
            }
        }

        /// <summary>
        /// Swapping the hooks keeps only the current document's events reaching the group; the
        /// count event follows because the item count depends on the document.
        /// </summary>
        public void onDocumentChange(ViewModel sender, DocumentChangedEventArgs args)
        {
            if (args.OldDocument != null)
            {
                unregisterDocumentCallbacks(args.OldDocument);
            }

            if (args.NewDocument != null)
            {
                registerDocumentCallbacks(args.NewDocument);
            }

            fireItemCountChangedEvent();
        }

        public void onScopeChanged(object sender, ScopeEventArgs e)
        {
            fireItemCountChangedEvent();
        }

        /// <summary>
        /// For Planes, the plane is the item index, and the uint cast makes a negative plane fail
        /// the bounds test. For Ticks, labels show the current plane, so all items refresh. For
        /// TicksAndPlanes, the index is plane plus tick times plane count: 5 planes, tick 2 and
        /// plane 3 give 13.
        /// </summary>
        public virtual void onPlaneChanged(object sender, FramePlaneEventArgs e)
        {
            if (Type == ImageStackGalleryItemProviderType.Planes && (uint)e.Plane < Convert.ToUInt32(getItemCount()))
            {
                fireItemSelectEvent(createReference(e.Plane));
                return;
            }

            if (Type == ImageStackGalleryItemProviderType.Ticks)
            {
                fireItemsChangedEvent();
                return;
            }

            if (Type == ImageStackGalleryItemProviderType.TicksAndPlanes)
            {
                StackViewModel stackViewModel = getStackViewModel();
                if (stackViewModel != null && (uint)e.Plane < stackViewModel.getPlaneCount())
                {
                    int idx = e.Plane + (int)(stackViewModel.getTick() * stackViewModel.getPlaneCount());
                    fireItemSelectEvent(createReference(idx));
                }
            }
        }

        /// <summary>
        /// Only events for the image in scope count: a plane change alters the count for Planes and
        /// TicksAndPlanes, and a frame change alters it for Ticks and TicksAndPlanes.
        /// </summary>
        public void onDocumentStructureChanged(object sender, DocumentStructureChangedEventArgs args)
        {
            StackViewModel stackViewModel = getStackViewModel();
            if (stackViewModel != null && stackViewModel.getScope() == args.Image)
            {
                if (args.IsPlaneChange)
                {
                    if (Type != ImageStackGalleryItemProviderType.Ticks)
                    {
                        fireItemCountChangedEvent();
                    }
                }
                else if (args.IsFrameChange && Type != ImageStackGalleryItemProviderType.Planes)
                {
                    fireItemCountChangedEvent();
                }
            }
        }

        /// <summary>
        /// This mirrors onPlaneChanged with the roles swapped. For TicksAndPlanes, the index is
        /// plane count times frame plus the current plane: 5 planes, frame 2 and plane 3 give 13,
        /// the same item that onPlaneChanged picks.
        /// </summary>
        public virtual void onTickChanged(object sender, FramePlaneEventArgs e)
        {
            if (Type == ImageStackGalleryItemProviderType.Ticks && (uint)e.Frame < Convert.ToUInt32(getItemCount()))
            {
                fireItemSelectEvent(createReference(e.Frame));
                return;
            }

            if (Type == ImageStackGalleryItemProviderType.Planes)
            {
                fireItemsChangedEvent();
                return;
            }

            if (Type == ImageStackGalleryItemProviderType.TicksAndPlanes)
            {
                StackViewModel stackViewModel = getStackViewModel();
                if (stackViewModel != null && (uint)e.Frame < stackViewModel.getTickCount())
                {
                    int idx = (int)stackViewModel.getPlaneCount() * e.Frame + (int)stackViewModel.getPlane();
                    fireItemSelectEvent(createReference(idx));
                }
            }
        }

        /// <summary>
        /// Thumbnails are refreshed only when the changed color settings belong to the image in
        /// scope.
        /// </summary>
        public void onColorSettingsChanged(object sender, ColorSettingsEventArgs args)
        {
            StackViewModel stackViewModel = getStackViewModel();
            if (stackViewModel != null && stackViewModel.getScope() == args.Image)
            {
                fireItemsChangedEvent();
            }
        }

        public void onChannelVisibilityChanged(StackViewModel sender, ChannelVisibilityChangedEventArgs args)
        {
            fireItemsChangedEvent();
        }

        public void onPixelSizeChanged(object sender, ScopeEventArgs e)
        {
            fireItemsChangedEvent();
        }

        public ViewerContext getContext()
        {
            return m_viewerContext;
        }

        /// <summary>
        /// Returns null once the context has been dropped, so callers must check the result.
        /// </summary>
        public StackViewModel getStackViewModel()
        {
            ViewerContext viewerContext = m_viewerContext;
            if (viewerContext == null)
            {
                return null;
            }

            StackViewModel stackViewModel = viewerContext.getStackViewModel();
            GC.KeepAlive(this);
            return stackViewModel;
        }

        /// <summary>
        /// The label gets ", Time Point n" only when there is more than one tick: index 0 on tick 2
        /// of 4 ticks gives "Plane 1, Time Point 3".
        /// </summary>
        protected virtual void setupPlaneItem(ImageStackGalleryItem item, StackViewModel stackViewModel)
        {
            item.plane = item.Reference.Index;
            item.tick = (int)stackViewModel.getTick();
            string arg = ((stackViewModel.getTickCount() > 1) ? (", Time Point " + (item.tick + 1)) : "");
            item.Label = "Plane " + (item.plane + 1) + arg;
            item.ToolTip = item.Label;
            GC.KeepAlive(this);
        }

        /// <summary>
        /// The plane comes from the viewer's current plane and the tick from the index: index 4 on
        /// plane 0 gives "Time Point 5, Plane 1".
        /// </summary>
        protected virtual void setupTickItem(ImageStackGalleryItem item, StackViewModel stackViewModel)
        {
            item.plane = (int)stackViewModel.getPlane();
            int index = item.Reference.Index;
            item.tick = index;
            string text = "Time Point " + (index + 1);
            string planePrefix = ", Plane ";
            int num = item.plane + 1;
            item.Label = text + planePrefix + num;
            item.ToolTip = item.Label;
            GC.KeepAlive(this);
        }

        /// <summary>
        /// The index splits into tick (quotient) and plane (remainder): index 13 with 5 planes
        /// gives tick 2 and plane 3, labeled "Time Point 3, Plane 4". A zero plane count falls back
        /// to 0 and 0 instead of dividing by zero.
        /// </summary>
        protected virtual void setupTickAndPlaneItem(ImageStackGalleryItem item, StackViewModel stackViewModel)
        {
            if (stackViewModel.getPlaneCount() != 0)
            {
                item.tick = (int)((uint)item.Reference.Index / stackViewModel.getPlaneCount());
                item.plane = (int)((uint)item.Reference.Index % stackViewModel.getPlaneCount());
            }
            else
            {
                item.tick = 0;
                item.plane = 0;
            }

            int num = item.plane + 1;
            string arg = ", Plane ";
            item.Label = "Time Point " + (item.tick + 1) + arg + num;
            item.ToolTip = item.Label;
            GC.KeepAlive(this);
        }
    }

}
