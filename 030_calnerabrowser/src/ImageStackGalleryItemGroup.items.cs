using System;
using calnera.browser.gallery;
using calnera.shareui.controls;

namespace calnera.browser
{
    // The items of an image-stack group: how many, how one is made, which tick and plane it is.
    public partial class ImageStackGalleryItemGroup
    {
        public override int getItemCount()
        {
            StackViewModel stackViewModel = getStackViewModel();
            if (stackViewModel == null || stackViewModel.getScope() == null)
                return 0;

            switch (Type)
            {
                case ImageStackGalleryItemProviderType.Planes:
                    return (int)stackViewModel.getPlaneCount();
                case ImageStackGalleryItemProviderType.Ticks:
                    return (int)stackViewModel.getTickCount();
                case ImageStackGalleryItemProviderType.TicksAndPlanes:
                    return (int)(stackViewModel.getPlaneCount() * stackViewModel.getTickCount());
                default:
                    return 0;
            }
        }

        protected GalleryItem createItem(int idx, StackViewModel viewModel)
        {
            GalleryItemReference iref = createReference(idx);
            if (iref == null || viewModel == null || viewModel.getScope() == null)
                return null;

            ImageStackGalleryItem item = new ImageStackGalleryItem(iref);
            item.scope = viewModel.getScope();
            item.visibleRect = item.scope.Bounds.Bounds2D;
            item.visibleChannels = viewModel.getVisibleChannels();

            switch (Type)
            {
                case ImageStackGalleryItemProviderType.Ticks:
                    setupTickItem(item, viewModel);
                    break;
                case ImageStackGalleryItemProviderType.TicksAndPlanes:
                    setupTickAndPlaneItem(item, viewModel);
                    break;
                default:
                    setupPlaneItem(item, viewModel);
                    break;
            }
            return item;
        }

        /// <summary>The tick and plane of the item, as its setup gives them; Empty for a reference of another group.</summary>
        public virtual TickPlaneSelection getSelection(GalleryItemReference iref)
        {
            if (iref == null || iref.ItemGroup != this)
                return TickPlaneSelection.Empty;

            StackViewModel stackViewModel = getStackViewModel();
            if (stackViewModel == null)
                return TickPlaneSelection.Empty;

            uint index = (uint)iref.Index;
            switch (Type)
            {
                case ImageStackGalleryItemProviderType.Ticks:
                    return new TickPlaneSelection(index, stackViewModel.getPlane());
                case ImageStackGalleryItemProviderType.TicksAndPlanes:
                    uint planes = stackViewModel.getPlaneCount();
                    return planes == 0 ? new TickPlaneSelection(0, 0) : new TickPlaneSelection(index / planes, index % planes);
                default:
                    return new TickPlaneSelection(stackViewModel.getTick(), index);
            }
        }
    }
}

namespace calnera.browser
{
    public partial class ImageStackGalleryItemGroup
    {
        /// <summary>
        /// Pixels of the image in scope changed: the items showing the changed plane/time point
        /// (all of them for a change of the whole image) get new thumbnails.
        /// </summary>
        public void onRegionModified(object sender, RegionModifiedEventArgs e)
        {
            StackViewModel stackViewModel = getStackViewModel();
            if (stackViewModel == null || stackViewModel.getScope() != e.Image)
                return;

            if (e.Global || e.Frame < 0 || e.Plane < 0)
            {
                fireItemsChangedEvent();
                return;
            }

            int count = getItemCount();
            for (int idx = 0; idx < count; idx++)
            {
                TickPlaneSelection selection = getSelection(createReference(idx));
                if (selection.Tick == (uint)e.Frame && selection.Plane == (uint)e.Plane)
                    fireItemChangedEvent(createReference(idx));
            }
        }
    }
}
