/*
 * Supplies the browser with one list item per channel of an image, optionally preceded by an "All"
 * item and optionally limited to a chosen list of visible channels. The indexer maps an item
 * position to a channel, and Count, the selection properties and the context menu all rely on that
 * mapping. Selection is stored as item positions; SelectedChannels converts those positions to and
 * from channel numbers through the indexer. Document events are subscribed in the constructor and
 * removed by Deactivate, and they raise ItemsChanged for the matching image. Icons are drawn by
 * applying a channel's gradient to a vertical brightness ramp.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using calnera.browser;
using calnera.browser.menus;
using calnera.ImageAbstraction;
using BrowserControls;
using imagecore.interop;

namespace calnera.shareui.controls
{
    /// <summary>
    /// Channel is -1 for the "All" item and a real channel number otherwise.
    /// </summary>
    internal class ChannelItem : Item, IChannelModel
    {
        /// <summary>
        /// Gets or sets the Channel
        /// </summary>
        public int Channel { get; set; }

        /// <summary>
        /// Gets or sets the Document
        /// </summary>
        public calnera.browser.Document Document { get; set; }

        /// <summary>
        /// Gets or sets the Scope
        /// </summary>
        public IImage5D Scope { get; set; }
    }

	public class ChannelIconProvider : IItemProvider
	{
		/// <summary>
		/// Item positions, not channel numbers; when the "All" item is shown, position 0 is that
		/// item.
		/// </summary>
		private int[] m_selectedIndices;
		private int[] m_visibleChannels;
		private Document m_document;
		private IImage5D m_image;
		/// <summary>
		/// Ramp built once for the fixed 16x16 IconSize and shared by every icon this instance
		/// draws.
		/// </summary>
		private float[] m_iconBuffer;

		public ChannelIconProvider(Document document, IImage5D image)
		{
			m_document = document;
			m_image = image;

			if(m_document != null)
			{
				m_document.StructureChanged += HandleStructureChanged;
				m_document.ColorSettingsChanged += HandleColorSettingsChanged;
			}

			m_iconBuffer = InitIconBuffer(IconSize);

			ShowOnlyVisibleChannels = false;
		}

		/// <summary>
		/// The handlers hold a reference to this provider, so the document keeps it alive until
		/// this is called.
		/// </summary>
		public void Deactivate()
		{
			if(m_document != null)
			{
				m_document.StructureChanged -= HandleStructureChanged;
				m_document.ColorSettingsChanged -= HandleColorSettingsChanged;
			}
		}

		public bool ShowAllChannelsItem { get; set; }
		
		public bool ShowOnlyVisibleChannels { get; set; }

		public bool EnableContextMenu { get; set; }
		
		public BrowserControls.Item this[int index]
		{
			get
			{
				if(AllChannelsVisible)
				{
					// The post-decrement tests the original position against 0, then shifts the
					// rest down by one: with "All" shown, position 3 becomes index 2.
					if(index-- == 0)
					{
						return new ChannelItem()
						{
							Document = m_document,
							Scope = m_image,
							Label = "All",
							Channel = -1
						};
					}
				}

				// Here the index is a position in VisibleChannels. The icon lambda reads that list
				// again when the loader runs, not when the item is built.
				if(ShowOnlyVisibleChannels && index < VisibleChannels.Count())
				{
					return new ChannelItem()
					{
						Document = m_document,
						Scope = m_image,
						Label = ChannelLabelProvider.GetLabel(m_image, VisibleChannels.ElementAt(index)),
						IconLoader = () => CreateIcon(VisibleChannels.ElementAt(index)),
						Channel = VisibleChannels.ElementAt(index)
					};
				}

				// Otherwise the index is used directly as the channel number.
				return new ChannelItem()
				{
                    Document = m_document,
				    Scope = m_image,
				    Label = ChannelLabelProvider.GetLabel(m_image, index),
				    IconLoader = () => CreateIcon(index),
				    Channel = index
				};
			}
		}

		/// <summary>
		/// Builds an item and its icon immediately, using a fresh buffer for the requested size; no
		/// document is attached.
		/// </summary>
		public static BrowserControls.Item GetItem(IImage5D image, int channel, Size iconSize)
		{
			if(image == null)
				throw new ArgumentNullException("image");

			if(channel >= image.Bounds.SizeC)
				throw new ArgumentOutOfRangeException("channel");

			return new ChannelItem()
			{
				Scope = image,
				Label = ChannelLabelProvider.GetLabel(image, channel),
				Icon = CreateIcon(image, channel, iconSize, InitIconBuffer(iconSize)),
				Channel = channel
			};
		}

		public int Count 
		{ 
			get 
			{
				// Counts visible channels or all image channels, and 0 when there is no image; the
				// "All" item adds one.
				var count = !ShowOnlyVisibleChannels
					? m_image == null ? 0 : m_image.Bounds.SizeC
					: m_image == null ? 0 : VisibleChannels == null ? 0 : VisibleChannels.Count();

				if(AllChannelsVisible)
				{
					return count + 1;
				}
				return count;
			} 
		}

		public IEnumerable<int> SelectedIndices
		{
			get
			{
				return m_selectedIndices;
			}
			set
			{
				// Returns without raising SelectionChanged when the new positions equal the
				// current ones in the same order.
				if(m_selectedIndices == value || value != null && m_selectedIndices != null && value.SequenceEqual(m_selectedIndices))
					return;

				// "All" cannot be combined with single channels: with "All" shown, selecting
				// {0,2,3} stores {2,3}.
				if(AllChannelsVisible && value.Skip(1).Any())
				{
					m_selectedIndices = value.Except(Enumerable.Repeat(0, 1)).ToArray();
				}
				else
				{
					m_selectedIndices = value.ToArray();
				}

				if(SelectionChanged != null)
					SelectionChanged(this, EventArgs.Empty);
			}
		}

		public event EventHandler ItemsChanged;

		public event EventHandler SelectionChanged;

		public Size IconSize 
		{ 
			get 
			{ 
				return new Size(16, 16); 
			} 
		}

		public bool AllChannelsSelected
		{
			get
			{
				if(!AllChannelsVisible)
					return false;

				// True only when exactly the "All" item is selected.
				return m_selectedIndices != null && m_selectedIndices.Length == 1 && m_selectedIndices[0] == 0;
			}
		}

		public IEnumerable<int> SelectedChannels
		{ 
			get
			{
				if(m_image == null || SelectedIndices == null)
					return Enumerable.Empty<int>();

				if(AllChannelsSelected)
				{
					return Enumerable.Range(0, m_image.Bounds.SizeC);
				}

				// Maps each selected position through the indexer, so with "All" shown, position 2
				// yields channel 1.
				return SelectedIndices.Select(i => ((ChannelItem)this[i]).Channel).ToArray();
			}
			set
			{
				if(value == null || !value.Any())
				{
					SelectedIndices = new int[0];
					return;
				}

				// Selecting as many channels as the image has is stored as the single "All"
				// position. Only the count is compared.
				if(AllChannelsVisible && m_image != null && value.Count() == m_image.Bounds.SizeC)
				{
					if(!AllChannelsSelected)
						SelectedIndices = new int[]{ 0 };
					return;
				}

				// Pairs every item position with its channel; the "All" item carries -1, so it
				// matches only if value contains -1.
				var all = Enumerable.Range(0,Count).Select(Index => new{Index, Channel=((ChannelItem)(this[Index])).Channel});
				SelectedIndices = all.Where(item => value.Contains(item.Channel)).Select(item => item.Index);
			}
		}

        public IEnumerable<int> VisibleChannels
        {
            get
            {
                return m_visibleChannels;
            }
            set
            {
                if (value == null && m_visibleChannels == null)
                    return;

                // Despite its name, equals is true when the old and new lists differ, ignoring
                // order, including when only one of them is null.
                var equals = (m_visibleChannels == null && value != null) || (m_visibleChannels != null && value == null) ||
                    !m_visibleChannels.OrderBy(c => c).SequenceEqual(value.OrderBy(c => c));                

                // True when the visible count crosses from more than one to at most one, or back;
                // SelectionChanged is then raised at the end.
                var toggleAllChannels = ShowAllChannelsItem && value != null && m_visibleChannels != null &&
                    ((m_visibleChannels.Count() > 1 && value.Count() <= 1) || (m_visibleChannels.Count() <= 1 && value.Count() > 1));

                // The current selection is read while the indices still refer to the old list.
                var previousSelection = m_visibleChannels == null && ShowOnlyVisibleChannels ? null : SelectedChannels.ToArray();

                // Drops channel numbers at or beyond the image's channel count.
                m_visibleChannels = value == null ? null : (from c in value where c < m_image.Bounds.SizeC select c).ToArray();

                if (equals)
                {
                    if (ItemsChanged != null)
                        ItemsChanged(this, EventArgs.Empty);
                }

                // Reapplies the earlier channel selection, narrowed to the channels that remain
                // visible.
                if (SelectedChannels != null && m_visibleChannels != null)
                {
                    SelectedChannels = m_visibleChannels.Intersect(previousSelection ?? this.SelectedChannels);
                }

                if (toggleAllChannels)
                {
                    if (SelectionChanged != null)
                        SelectionChanged(this, EventArgs.Empty);
                }
            }
        }

		private bool AllChannelsVisible
		{
			get
			{
				// An "All" item is only offered for images with more than one channel.
				return m_image != null && m_image.Bounds.SizeC > 1 && ShowAllChannelsItem;
			}
		}
		
		private static float[] InitIconBuffer(Size iconSize)
		{
			int width = iconSize.Width;
			int height = iconSize.Height;

			float[] buffer = new float[width * height];
            for (int i = 0; i < height; i++)
            {
                // Rows run from 1 at the top to 0 at the bottom: for height 16, row 0 gives 15/15
                // = 1 and row 15 gives 0/15 = 0.
                float broutput = (float)(height - i - 1f) / (float)(height - 1f);
                for (int j = 0; j < width; j++)
                {
                    buffer[(i * width) + j] = broutput;
                }
            }

			return buffer;
		}

		private void HandleColorSettingsChanged(object sender, ColorSettingsEventArgs e)
		{
			// Ignores changes to other images in the same document.
			if(e.Image != m_image)
				return;

            FireItemsChanged();
		}

        public void FireItemsChanged()
        {
            if (ItemsChanged != null)
                ItemsChanged(this, EventArgs.Empty);
        }

		private void HandleStructureChanged(object sender, DocumentStructureChangedEventArgs e)
		{
			// Reacts only to channel changes on this image.
			if(!e.IsChannelChange || e.Image != m_image)
				return;
            FireItemsChanged();
		}

		private Image CreateIcon(int channelIndex)
		{
			return CreateIcon(m_image, channelIndex, IconSize, m_iconBuffer);
		}

		private static Image CreateIcon(IImage5D image, int channel, Size iconSize, float[] srcBuffer)
		{
			// The channel's gradient turns each ramp value into a colour, giving a vertical colour
			// strip.
			return image.GetChannelSettings(channel).Gradient.ToBitmap(srcBuffer, iconSize);
		}

        public void FillItemContextMenu(BrowserControls.Item targetItem, System.Windows.Forms.ToolStripItemCollection items)
        {
            if (!EnableContextMenu)
                return;

            var channelItem = targetItem as ChannelItem;
            // Only real channel items get a menu, so the "All" item (-1) is skipped.
            if (channelItem == null || channelItem.Channel < 0)
                return;

            var mmgr = BrowserUI.Menus.GetMenuToolbarManager("context.channel");
            if (mmgr != null)
            {
                mmgr.FillMenubar(new MenuSelectionWrapper()
                {
                    IconSize = IconSize,
                    Selection = channelItem
                },
                items);
            }
        }

        /// <summary>
        /// Minimal menu context carrying just the clicked item and icon size; it has no viewer or
        /// window.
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

            public calnera.browser.ui.IBrowserWindow Window
            {
                get { return null; }
            }

            public object Selection { get; set; }

            public MenuToolBarKind Kind
            { 
                get { return MenuToolBarKind.Context; } 
            }

            public Size IconSize { get; set; }
        }
	}
}
