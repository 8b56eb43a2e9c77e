using System.Collections.Generic;
using calnera.browser.gallery;
using calnera.shareui.controls;

namespace calnera.browser
{
    /// <summary>
    /// The item groups of the gallery viewer: one group of planes or of time points, or one group
    /// of planes per time point.
    /// </summary>
    public class ImageStackGalleryItemProvider : GalleryItemProvider
    {
        private readonly ViewerContext m_viewerContext;
        private ImageStackGalleryItemProviderType m_type = ImageStackGalleryItemProviderType.Planes;

        public ImageStackGalleryItemProvider(ViewerContext viewerContext)
        {
            m_viewerContext = viewerContext;
            m_viewerContext.DocumentChanged += onDocumentChanged;
            createGroups();
        }

        public ImageStackGalleryItemProviderType Type
        {
            get { return m_type; }
            set
            {
                if (m_type != value)
                {
                    m_type = value;
                    createGroups();
                }
            }
        }

        /// <summary>Selects the item of the viewer's current time point and plane.</summary>
        public void initializeSelection()
        {
            StackViewModel stackViewModel = m_viewerContext.getStackViewModel();
            if (stackViewModel == null || ItemGroups == null)
                return;

            uint tick = stackViewModel.getTick();
            uint plane = stackViewModel.getPlane();
            foreach (GalleryItemGroup group in ItemGroups)
            {
                if (group is PlanesOfTickGalleryItemGroup planesOfTick)
                {
                    if (planesOfTick.getSelection(planesOfTick.createReference(0)).Tick == tick)
                        fireItemSelectEvent(planesOfTick.createReference((int)plane));
                }
                else if (group is ImageStackGalleryItemGroup stackGroup)
                {
                    int idx;
                    if (stackGroup.Type == ImageStackGalleryItemProviderType.Ticks)
                        idx = (int)tick;
                    else if (stackGroup.Type == ImageStackGalleryItemProviderType.TicksAndPlanes)
                        idx = (int)(tick * stackViewModel.getPlaneCount() + plane);
                    else
                        idx = (int)plane;
                    fireItemSelectEvent(stackGroup.createReference(idx));
                }
            }
        }

        public override void dispose()
        {
            m_viewerContext.DocumentChanged -= onDocumentChanged;
            disposeGroups();
            base.dispose();
        }

        private void onDocumentChanged(ViewModel sender, DocumentChangedEventArgs args)
        {
            if (m_type == ImageStackGalleryItemProviderType.TicksAndPlanes)
                createGroups();
        }

        private void createGroups()
        {
            LinkedList<GalleryItemGroup> old = ItemGroups;
            LinkedList<GalleryItemGroup> groups = new LinkedList<GalleryItemGroup>();
            if (m_type == ImageStackGalleryItemProviderType.TicksAndPlanes)
            {
                StackViewModel stackViewModel = m_viewerContext.getStackViewModel();
                uint ticks = stackViewModel != null && stackViewModel.getScope() != null ? stackViewModel.getTickCount() : 0;
                for (uint tick = 0; tick < ticks; tick++)
                    groups.AddLast(new PlanesOfTickGalleryItemGroup(m_viewerContext, tick));
            }
            else
            {
                groups.AddLast(new ImageStackGalleryItemGroup(m_viewerContext, m_type));
            }
            foreach (GalleryItemGroup group in groups)
                group.Visible = true;
            ItemGroups = groups;
            if (old != null)
                foreach (GalleryItemGroup group in old)
                    group.dispose();
        }

        private void disposeGroups()
        {
            LinkedList<GalleryItemGroup> groups = ItemGroups;
            ItemGroups = null;
            if (groups != null)
                foreach (GalleryItemGroup group in groups)
                    group.dispose();
        }
    }
}
