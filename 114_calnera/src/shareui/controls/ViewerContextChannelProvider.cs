/*
 * Presents the channels of the viewer's current scope image as list items, optionally led by an
 * "All" entry, and keeps that list in step with the viewer context. The constructor and three
 * event handlers funnel into SetDocumentAndScope, which moves the document subscription and, when
 * the image changes, rebuilds VisibleChannels. The VisibleChannels setter is the hub: it filters
 * the channels, raises ItemsChanged and carries the old selection over. Selection is held as
 * sorted item indices, and SelectedChannels translates between those indices and channel numbers.
 * Icons are drawn lazily from a shared ramp buffer through each channel's gradient.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using calnera.browser;
using calnera.browser.menus;
using calnera.browser.ui;
using calnera.ImageAbstraction;

using BrowserControls;

using imagecore.interop;

namespace calnera.shareui.controls
{
    public class ViewerContextChannelProvider : IItemProvider
    {
        /// <summary>
        /// When true and more than one channel is visible, item 0 is a synthetic "All" entry with
        /// Channel -1, and every real channel's index shifts up by one.
        /// </summary>
        public bool ShowAllChannelsItem { get; set; } = true;

        /// <summary>
        /// When true, the list follows the stack view model's visible channels; otherwise it lists
        /// every channel 0 to SizeC-1 of the scope image.
        /// </summary>
        public bool ShowOnlyVisibleChannels { get; set; } = true;

        public bool EnableContextMenu { get; set; } = true;

        public ViewerContextChannelProvider(ViewerContext viewerContext)
        {
            if (viewerContext == null)
                throw new ArgumentNullException("viewerContext");

            m_viewerContext = viewerContext;

            // Deactivate detaches these same three handlers.
            m_viewerContext.ChannelVisibilityChanged += HandleChannelVisibilityChanged;
            m_viewerContext.DocumentChanged += HandleDocumentChanged;
            m_viewerContext.ScopeChanged += HandleScopeChanged;

            // The ramp buffer is built once and reused by every icon this provider creates.
            m_iconBuffer = InitIconBuffer(IconSize);

            // m_image starts null, so a null initial scope leaves the visible channel list empty.
            SetDocumentAndScope(viewerContext.getDocument(), viewerContext.getStackViewModel().getScope());
        }

        private void HandleScopeChanged(object sender, ScopeEventArgs e)
        {
            SetDocumentAndScope(m_viewerContext.getDocument(), e.Image);
        }

        private void HandleDocumentChanged(ViewModel sender, DocumentChangedEventArgs args)
        {
            // The sender is cast to StackViewModel to read its scope; a sender of any other type
            // throws InvalidCastException.
            SetDocumentAndScope(args.NewDocument, ((StackViewModel)sender).getScope());
        }

        private void HandleChannelVisibilityChanged(StackViewModel sender,
            ChannelVisibilityChangedEventArgs args)
        {
            // Otherwise every channel is listed, so visibility changes cannot alter the items.
            if (!ShowOnlyVisibleChannels)
                return;

            VisibleChannels = sender.getVisibleChannels().Select(c => (int)c);
        }

        private void SetDocumentAndScope(Document document, IImage5D image)
        {
            // The channel list is rebuilt only when the image reference changes. m_image is
            // assigned first, so the VisibleChannels setter filters against the new image's SizeC.
            if (m_image != image)
            {
                m_image = image;

                if (m_image == null)
                    VisibleChannels = Enumerable.Empty<int>();
                else if (ShowOnlyVisibleChannels)
                    VisibleChannels = m_viewerContext.getStackViewModel().getVisibleChannels().Select(c => (int)c);
                else
                    VisibleChannels = Enumerable.Range(0, m_image.Bounds.SizeC);
            }

            // The handler is detached from the old document before being attached to the new one,
            // so passing the same document again still leaves a single subscription.
            if (m_document != null)
                m_document.ColorSettingsChanged -= HandleColorSettingsChanged;

            m_document = document;

            if (m_document != null)
                m_document.ColorSettingsChanged += HandleColorSettingsChanged;
        }

        public void Deactivate()
        {
            m_viewerContext.ChannelVisibilityChanged -= HandleChannelVisibilityChanged;
            m_viewerContext.DocumentChanged -= HandleDocumentChanged;
            m_viewerContext.ScopeChanged -= HandleScopeChanged;

            // Clearing the image empties the visible channels and detaches the document handler.
            SetDocumentAndScope(null, null);
        }

        public Item this[int index]
        {
            get
            {
                // With the "All" entry present, item 0 is that entry and item n maps to visible
                // channel n-1.
                if (AllChannelsVisible)
                {
                    if (index == 0)
                        return new ChannelItem() { Document = m_document, Scope = m_image, Label = "All", Channel = -1 };

                    --index;
                }

                // An index past the end returns null rather than throwing.
                if (index >= VisibleChannels.Count())
                    return null;

                return new ChannelItem()
                {
                    Document = m_document,
                    Scope = m_image,
                    Label = ChannelLabelProvider.GetLabel(m_image, VisibleChannels.ElementAt(index)),
                    IconLoader = () => CreateIcon(VisibleChannels.ElementAt(index)),
                    Channel = VisibleChannels.ElementAt(index),
                };
            }
        }

        public int Count
        {
            get
            {
                if (AllChannelsVisible)
                    return VisibleChannels.Count() + 1;
                else
                    return VisibleChannels.Count();
            }
        }

        public IEnumerable<int> SelectedIndices
        {
            get { return m_selectedIndices; }
            set
            {
                // Indices are kept sorted, so {2,0} and {0,2} compare equal and raise no event.
                value = value.OrderBy(i => i);

                if (m_selectedIndices == value
                    || (value != null && m_selectedIndices != null
                    && value.SequenceEqual(m_selectedIndices)))
                {
                    return;
                }

                // "All" cannot be combined with single channels: {0,2,3} becomes {2,3}, while {0}
                // alone stays.
                if (AllChannelsVisible && value.Skip(1).Any())
                    m_selectedIndices = value.Except(Enumerable.Repeat(0, 1)).ToArray();
                else
                    m_selectedIndices = value.ToArray();

                SelectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public Size IconSize
        {
            get { return new Size(16, 16); }
        }

        public bool AllChannelsSelected
        {
            get
            {
                if (!AllChannelsVisible)
                    return false;

                // Only the exact selection {0} counts, which the SelectedIndices setter guarantees
                // whenever 0 is selected.
                return (m_selectedIndices != null && m_selectedIndices.Length == 1
                    && m_selectedIndices[0] == 0);
            }
        }

        public IEnumerable<int> SelectedChannels
        {
            get
            {
                if (m_image == null || SelectedIndices == null)
                    return Enumerable.Empty<int>();

                // Item 0 stands for every visible channel.
                if (AllChannelsSelected)
                    return VisibleChannels.ToArray();

                // Indices that are no longer valid are ignored; the rest are resolved through the
                // indexer to their Channel values.
                return SelectedIndices.Where(i => i < Count).Select(i => ((ChannelItem)this[i]).Channel).ToArray();
            }

            set
            {
                // Only channels currently listed can be selected.
                if (value != null && value.Except(VisibleChannels).Any())
                    throw new ArgumentException("At least one channel about to select is not visible.", "value");

                if (value == null || !value.Any())
                {
                    SelectedIndices = new int[0];
                    return;
                }

                // Selecting every visible channel while the "All" entry exists collapses to the
                // single index 0.
                if (AllChannelsVisible && !VisibleChannels.Except(value).Any())
                {
                    SelectedIndices = new int[1] { 0 };
                    return;
                }

                int offset = AllChannelsVisible ? 1 : 0;
                // Example: visible channels {1,3,4} with "All" shown give offset 1, so selecting
                // {3,4} yields indices {2,3}.
                SelectedIndices = value.Select(c => Array.IndexOf(m_visibleChannels, c) + offset);
            }
        }

        public IEnumerable<int> VisibleChannels
        {
            get { return m_visibleChannels; }
            set
            {
                if (value == null && m_visibleChannels == null)
                    return;

                // With no image and an already empty list there is nothing to update. This keeps a
                // null scope a no-op.
                if (m_image == null && (m_visibleChannels == null || m_visibleChannels.Length == 0))
                    return;

                // The selection is read before the list changes, because it resolves indices
                // against the old list.
                var selectedChannels = SelectedChannels;

                // The comparison ignores order, so a reordered list of the same channels raises no
                // ItemsChanged.
                var visiblityChanged = m_visibleChannels == null != (value == null)
                    || !m_visibleChannels.OrderBy(c => c).SequenceEqual(value.OrderBy(c => c));

                // This is true when the count crosses between one or fewer and more than one,
                // which makes the "All" entry appear or vanish and shifts every index.
                var toggleAllChannels = ShowAllChannelsItem
                    && value != null && m_visibleChannels != null
                    && (m_visibleChannels.Count() > 1 && value.Count() <= 1
                    || m_visibleChannels.Count() <= 1 && value.Count() > 1);

                // Channels at or beyond the image's SizeC are dropped, so a stale visibility list
                // never yields an index the image lacks. Without an image no channel is kept.
                m_visibleChannels = value?.Where(c => m_image != null && c < m_image.Bounds.SizeC).ToArray();

                if (visiblityChanged)
                    ItemsChanged?.Invoke(this, EventArgs.Empty);

                // The previously selected channels that are still visible are selected again.
                // Intersect yields only visible channels, so the setter's check passes.
                if (selectedChannels != null && m_visibleChannels != null)
                    SelectedChannels = m_visibleChannels.Intersect(selectedChannels);

                // An empty selection falls back to item 0, which is "All" if shown, otherwise the
                // first channel.
                if (!SelectedIndices.Any() && Count > 0)
                    SelectedIndices = new int[1] { 0 };

                // The selected indices may be unchanged while their meaning moved by one, so
                // listeners are notified anyway.
                if (toggleAllChannels)
                    SelectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler ItemsChanged;
        public event EventHandler SelectionChanged;

        private bool AllChannelsVisible
        {
            get
            {
                // A null list counts as not visible.
                return m_visibleChannels?.Length > 1 && ShowAllChannelsItem;
            }
        }

        private void HandleColorSettingsChanged(object sender, ColorSettingsEventArgs e)
        {
            // Color changes to other images do not affect these items. For the current image,
            // ItemsChanged lets consumers reload labels and icons.
            if (e.Image != m_image)
                return;

            ItemsChanged?.Invoke(this, EventArgs.Empty);
        }

        private static float[] InitIconBuffer(Size iconSize)
        {
            int width = iconSize.Width;
            int height = iconSize.Height;

            float[] buffer = new float[width * height];

            for (int y = 0; y < height; ++y)
            {
                // The value runs from 1 on the top row to 0 on the bottom; for height 16, row 0
                // gives 15/15 = 1 and row 15 gives 0.
                float lrp = ((height - 1f) - y) / (height - 1f);

                for (int x = 0; x < width; ++x)
                {
                    buffer[y * width + x] = lrp;
                }
            }

            return buffer;
        }

        private Image CreateIcon(int channelIndex)
        {
            return CreateIcon(m_image, channelIndex, IconSize, m_iconBuffer);
        }

        private static Image CreateIcon(IImage5D image, int channel, Size iconSize, float[] srcBuffer)
        {
            // The shared ramp buffer and icon size are handed to the channel's gradient to render
            // the bitmap.
            var gradient = image.GetChannelSettings(channel).Gradient;

            return gradient.ToBitmap(srcBuffer, iconSize);
        }

        public void FillItemContextMenu(Item targetItem, System.Windows.Forms.ToolStripItemCollection items)
        {
            if (!EnableContextMenu)
                return;

            var selection = targetItem as ChannelItem;

            if (selection == null)
                return;

            // The "All" entry (Channel -1) gets no context menu.
            if (selection.Channel < 0)
                return;

            // If no manager is registered under this id, nothing is added.
            var menu = BrowserUI.Menus.GetMenuToolbarManager("context.channel");

            menu?.FillMenubar(new MenuSelectionWrapper()
            {
                IconSize = IconSize,
                Selection = selection,
            }, items);
        }

        /// <summary>
        /// A minimal IMenuToolBar that only carries the clicked ChannelItem and icon size to the
        /// menu manager; it has no viewer context or window.
        /// </summary>
        private class MenuSelectionWrapper : IMenuToolBar
        {
            public string Id
            {
                get { return "MenuSelectionWrapper"; }
            }

            public ViewerContext ViewerContext
            {
                get { return null; }
            }

            public IBrowserWindow Window
            {
                get { return null; }
            }

            public object Selection { get; set; }
            public MenuToolBarKind Kind
            {
                get { return MenuToolBarKind.primary; }
            }

            public Size IconSize { get; set; }
        }

        private ViewerContext m_viewerContext;
        private Document m_document;
        private IImage5D m_image;
        private float[] m_iconBuffer;

        /// <summary>
        /// Sorted item indices, not channel numbers; with the "All" entry shown, index 0 means
        /// every visible channel.
        /// </summary>
        private int[] m_selectedIndices = new int[0];
        private int[] m_visibleChannels = new int[0];
    }
}
