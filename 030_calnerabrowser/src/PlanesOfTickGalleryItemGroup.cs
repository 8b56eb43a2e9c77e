/*
 * A plane gallery pinned to the time point given at construction instead of following the viewer's
 * current tick. The item count is the plane count of that tick in the scope image, labels name
 * that tick, and a selection maps an item index to the pair of the fixed tick and the index. The
 * plane and tick handlers select an item only when the viewer is on this group's tick.
 */
using System;
using calnera.browser.gallery;
using static calnera.BrowserUI;
using calnera.shareui.controls;

namespace calnera.browser
{
    public class PlanesOfTickGalleryItemGroup : ImageStackGalleryItemGroup
    {
        /// <summary>
        /// Set once in the constructor and never changed afterwards.
        /// </summary>
        private uint m_tick;

        public PlanesOfTickGalleryItemGroup(ViewerContext viewerContext, uint tick)
            : base(viewerContext, ImageStackGalleryItemProviderType.Planes)
        {
            m_tick = tick;
        }

        /// <summary>
        /// Returns zero when there is no context, document, view model or scope; otherwise it
        /// returns the plane count of the fixed tick.
        /// </summary>
        public override int getItemCount()
        {
            int result = 0;
            if (getContext() != null && getContext().hasDocument() && getContext().getViewModel() != null)
            {
                StackViewModel stackViewModel = getContext().getStackViewModel();
                if (stackViewModel != null && stackViewModel.getScope() != null)
                {
                    uint tick = m_tick;
                    result = stackViewModel.getScope().GetSizeZ((int)tick);
                }
            }

            GC.KeepAlive(this);
            return result;
        }

        /// <summary>
        /// A plane change selects an item only while the viewer shows this group's tick; on other
        /// ticks it does nothing.
        /// </summary>
        public override void onPlaneChanged(object sender, FramePlaneEventArgs e)
        {
            StackViewModel stackViewModel = getStackViewModel();
            uint num = m_tick;
            if (stackViewModel.getTick() == num)
            {
                fireItemSelectEvent(createReference(e.Plane));
            }

            GC.KeepAlive(this);
        }

        /// <summary>
        /// When the viewer moves onto this group's tick, the viewer's current plane becomes the
        /// selected item.
        /// </summary>
        public override void onTickChanged(object sender, FramePlaneEventArgs e)
        {
            StackViewModel stackViewModel = getStackViewModel();
            uint num = m_tick;
            if (e.Frame == (int)num)
            {
                fireItemSelectEvent(createReference((int)stackViewModel.getPlane()));
            }

            GC.KeepAlive(this);
        }

        /// <summary>
        /// Returns Empty for a null reference or for one that belongs to another group.
        /// </summary>
        public override TickPlaneSelection getSelection(GalleryItemReference iref)
        {
            if (!(iref == null) && iref.ItemGroup == this)
            {
                TickPlaneSelection result = new TickPlaneSelection(m_tick, (uint)iref.Index);
                GC.KeepAlive(this);
                return result;
            }

            return TickPlaneSelection.Empty;
        }

        /// <summary>
        /// Unlike the base class, the label always includes the time point: index 2 on tick 0 gives
        /// "Plane 3, Time Point 1".
        /// </summary>
        protected override void setupPlaneItem(ImageStackGalleryItem item, StackViewModel stackViewModel)
        {
            int index = item.Reference.Index;
            item.plane = index;
            uint num = m_tick;
            item.tick = (int)num;
            string text = ", Time Point ";
            item.Label = "Plane " + (index + 1) + text + ((int)num + 1);
            item.ToolTip = item.Label;
            GC.KeepAlive(this);
        }
    }

}
