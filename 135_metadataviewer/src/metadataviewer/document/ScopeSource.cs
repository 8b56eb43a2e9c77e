/*
 * Presents one image of a browser document as a fixed set of view items: name, pixel type, pixel
 * and scaled sizes, offset, pixel size, plane and time point counts, and channels. The constructor
 * fills these items and subscribes to six document events. Each handler ignores events that belong
 * to other images and refreshes the name, the structure items or the channel item. Name, offset
 * and pixel size are edited through callbacks that run a command, a dialog or an action. Dispose
 * must be called to detach the handlers from the document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using calnera.browser;
using calnera.browser.image;

namespace metadataviewer.document
{
    class ScopeSource : IMetadataSource, IDisposable
    {
        calnera.browser.Document m_document;
        calnera.ImageAbstraction.IImage5D m_image;

        int m_suspendUpdate;

        readonly metadataviewer.model.InlineEditViewItem m_name;
        readonly metadataviewer.model.ViewItem m_pixelType;
        readonly metadataviewer.model.ViewItem m_imageSize;
        readonly metadataviewer.model.ViewItem m_imageSizeScaled;
        readonly metadataviewer.model.ViewItem m_offset;
        readonly metadataviewer.model.ViewItem m_pixelSize;
        readonly metadataviewer.model.ViewItem m_sizeZ;
        readonly metadataviewer.model.ViewItem m_sizeT;
        readonly metadataviewer.model.ChannelViewItem m_channels;


        public ScopeSource(calnera.browser.Document document, calnera.ImageAbstraction.IImage5D image)
        {
            m_document = document;
            m_image = image;

            // The document raises these events for all of its images, so each handler compares
            // e.Image with m_image before doing anything.
            m_document.ScopeRenamed += OnScopeRenamed;
            m_document.PixelSizeChanged += OnPixelSizeChanged;
            m_document.StructureChanged += OnStructureChanged;
            m_document.ChannelNameChanged += OnChannelNameChanged;
            m_document.ColorSettingsChanged += OnColorSettingsChanged;
            m_document.ImageBoundsChanged += OnImageBoundsChanged;

            m_name = this.NewInlineEditItem("Name", ApplyScopeName, calnera.ImageAbstraction.Modifications.Metadata);
            // The name is editable only when the container allows metadata changes; this is
            // checked once here and is not rechecked on later events.
            m_name.IsReadOnly = !document.ImageContainer.IsModificationAllowed(calnera.ImageAbstraction.Modifications.Metadata);

            m_pixelType = this.NewItem("Pixel Type");
            m_imageSize = this.NewItem("Image Size (Pixel)");
            m_imageSizeScaled = this.NewItem("Image Size (Scaled)");
            m_offset = this.NewEditItem("X/Y Offset (Pixel)", EditOffset, calnera.ImageAbstraction.Modifications.OffsetXY);
            m_pixelSize = this.NewEditItem("Pixel Size", EditPixelSize, calnera.ImageAbstraction.Modifications.PixelSize);
            m_sizeZ = this.NewItem("Planes");
            m_sizeT = this.NewItem("Time points");
            m_channels = new metadataviewer.model.ChannelViewItem { Category = Name, Name = "Channels" };

            // Pixel type is set once here; no handler refreshes it.
            m_pixelType.Content = imagecore.interop.PixelTypeConverter.ToString(m_image.PixelType);
            m_name.SetAllContent(calnera.browser.labelprovider.ScopeLabelProvider.GetLabelUndecorated(m_image));

            // The initial fill uses the same two routines that the change handlers call later.
            UpdateScopeStructure();
            UpdateChannelInfo();
        }

        public string Name { get { return "Imageset"; } }

        public IEnumerable<model.ViewItem> GetItems()
        {
            // Yields the items in display order, which puts the offset before the scaled size. The
            // same item objects are returned on every call, so content updated later shows through
            // them.
            yield return m_name;
            yield return m_pixelType;
            yield return m_imageSize;
            yield return m_offset;
            yield return m_imageSizeScaled;
            yield return m_pixelSize;
            yield return m_sizeZ;
            yield return m_sizeT;
            yield return m_channels;
        }


        void OnStructureChanged(object sender, calnera.browser.DocumentStructureChangedEventArgs e)
        {
            if (e.Image != m_image)	
                return;

            // One change can set several flags, so the channel refresh and the structure refresh
            // are checked independently and may both run.
            if (e.IsChannelChange)
            {
                calnera.BrowserUI.RunUI(UpdateChannelInfo);
            }

            if (e.IsFrameChange || e.IsPlaneChange)
            {
                calnera.BrowserUI.RunUI(UpdateScopeStructure);
            }
        }
        void OnPixelSizeChanged(object sender, calnera.browser.ScopeEventArgs e)
        {
            if (e.Image != m_image)
                return;

            calnera.BrowserUI.RunUI(UpdateScopeStructure);
        }

        void OnScopeRenamed(object sender, calnera.browser.ScopeEventArgs e)
        {
            if (e.Image != m_image) return;

            m_name.SetAllContent(calnera.browser.labelprovider.ScopeLabelProvider.GetLabelUndecorated(m_image));
        }

        void OnChannelNameChanged(object sender, calnera.browser.ChannelNameEventArgs e)
        {
            if (e.Image != m_image)
                return;

            calnera.BrowserUI.RunUI(UpdateChannelInfo);
        }

        void OnColorSettingsChanged(object sender, calnera.browser.ColorSettingsEventArgs e)
        {
            // Only changes that include channel visibility cause a refresh; all other color
            // setting changes are ignored.
            if (e.Image != m_image || !this.HasRelevantChange(e)) 
                return;

            calnera.BrowserUI.RunUI(this.UpdateChannelInfo);
        }

        void OnImageBoundsChanged(object sender, calnera.browser.ImageBoundsEventArgs e)
        {
            if (e.Image != m_image)
                return;

            calnera.BrowserUI.RunUI(UpdateScopeStructure);
        }

        bool HasRelevantChange(calnera.browser.ColorSettingsEventArgs e)
        {
            // Tests the Causes flags against the ChannelVisibility bit, so a change to several
            // settings still counts if visibility is among them.
            var observedChanges = calnera.browser.ColorSettingsEventArgs.ChangedSettings.ChannelVisibility;
            return (e.Causes & observedChanges) != 0;
        }

        void UpdateScopeStructure()
        {
            // Pixel sizes are taken as micrometres. Each scaled extent is the pixel count times
            // the pixel size, so 1024 pixels at 0.5 µm give 512 µm, which Formated may then show
            // in another unit.
            var pixelSize = m_image.PixelSize;
            var bounds = m_image.Bounds;
            var planeBounds = bounds.Bounds2D;

            calnera.units.Length lengthX = calnera.units.Length.Micrometers(pixelSize.X);
            calnera.units.Length lengthY = calnera.units.Length.Micrometers(pixelSize.Y);
            calnera.units.Length lengthZ = calnera.units.Length.Micrometers(pixelSize.Z);

            calnera.units.Length scaledWidth = planeBounds.Width * lengthX;
            calnera.units.Length scaledHeight = planeBounds.Height * lengthY;
            calnera.units.Length totalZ = bounds.SizeZ * lengthZ;

            m_imageSize.Content = $@"{planeBounds.Width} x {planeBounds.Height}";
            m_imageSizeScaled.Content = $@"{scaledWidth.Formated()} x {scaledHeight.Formated()}";
            m_offset.Content = $@"{planeBounds.X} x {planeBounds.Y}";
            m_pixelSize.Content = $@"{lengthX.Formated()} x {lengthY.Formated()} x {lengthZ.Formated()}";
            // Shows the plane count with the total depth in brackets; for example, 20 planes with
            // a Z pixel size of 2 µm give a total depth of 40 µm.
            m_sizeZ.Content = $@"{bounds.SizeZ} ({totalZ.Formated()})";
            m_sizeT.Content = $@"{bounds.SizeT}";
        }

        void UpdateChannelInfo()
        {
            var channelNames = calnera.ImageAbstraction.ChannelLabelProvider.GetAllChannelLabels(m_image);
            // Channel numbers start at 1, and only the first 20 channels are listed. Because
            // Select is lazy, brushes are created only for those 20 channels.
            m_channels.Channels = channelNames.Select((name,index) => new metadataviewer.model.ChannelInfo { Index=index+1, Name = name, Gradient = CreateChannelBrush(index) }).Take(20).ToList();
        }

        System.Windows.Media.Brush CreateChannelBrush(int channel)
        {
            if (m_image == null) return null;

            // The brush comes from the gradient in the image's channel settings, looked up by
            // zero-based channel index.
            return m_image.GetChannelSettings(channel).Gradient.CreateBrush(false);
        }

        void EditPixelSize(calnera.browser.ViewerContext viewerContext, metadataviewer.model.ViewItem viewItem)
        {
            // Editing the pixel size runs the "basemodule.pixelsize" action for this image with
            // logging; the callback does not change the item itself.
            calnera.BrowserUI.ActionManager.runActionWithLogging("basemodule.pixelsize", viewerContext, m_image.Id, "viewer_Info");
        }

        void EditOffset(calnera.browser.ViewerContext viewerContext, metadataviewer.model.ViewItem viewItem)
        {
            if (m_document == null || m_image == null) 
                return;

            // If the dialog is cancelled, nothing changes. Otherwise the chosen X and Y offsets
            // become a command that is executed on the document.
            var dialog = new calnera.infoview.EditPlaneOffsetDialog(m_document, m_image);
            if (calnera.BrowserUI.WindowManager.showDialog(dialog) != System.Windows.Forms.DialogResult.OK)
                return;

            int x = dialog.OffsetX;
            int y = dialog.OffsetY;

            var command = new infoview.commands.EditPlaneOffsetCommand(m_document, m_image.TryGetScope(), x, y);
            m_document.executeCommand(command);
        }

        void ApplyScopeName(calnera.browser.ViewerContext viewerContext, metadataviewer.model.ViewItem viewItem)
        {
            m_suspendUpdate += 1;
            // Renames through a command that uses the text currently in the inline editor; the
            // counter is raised only around this call.
            calnera.Browser.ExecuteCommand(new calnera.browser.commands.RenameScopeCommand(m_document, m_image, m_name.EditContent));
            m_suspendUpdate -= 1;
        }

        public void Dispose()
        {
            // Removes the same six handlers that the constructor added, so the document no longer
            // references this source through them.
            m_document.ScopeRenamed -= OnScopeRenamed;
            m_document.PixelSizeChanged -= OnPixelSizeChanged;
            m_document.StructureChanged -= OnStructureChanged;
            m_document.ChannelNameChanged -= OnChannelNameChanged;
            m_document.ColorSettingsChanged -= OnColorSettingsChanged;
            m_document.ImageBoundsChanged -= OnImageBoundsChanged;
        }
    }
}
