/*
 * Implements a combo-style button that lists channels in a context menu and keeps a committed
 * selection of ChannelItem objects. SetChannels supplies every known item plus the subset shown at
 * the top of the menu. It then matches the previous selection against the new lists, adds invalid
 * placeholders for channels it cannot find, and rebuilds the menu. Menu clicks only change
 * IsSelected flags on the items. The selection is committed when the dropdown closes, through
 * InternalSetSelection, which updates the caption and raises SelectionChanged when the snapshot
 * differs. Nested accessible objects expose each item as a list entry and route selection changes
 * through GetSelectedChannels and SetSelectedChannels.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

using BrowserControls;
using calnera.analysis.core;

namespace calnera.analysis.ui.settings
{
	[DesignerCategory("Generic")]
	public class ChannelSelectionControl : ComboBoxButton
	{
		/// <summary>
		/// Chooses which command CreateMenuItems appends after the channel entries: None adds
		/// nothing, Rematch adds the match command and Remove adds the remove-missing command.
		/// </summary>
		public enum RemappingMode
		{
			None,
			Rematch,
			Remove,
		}

		/// <summary>
		/// One menu instance is reused, and CreateMenuItems clears and refills it.
		/// </summary>
		private ContextMenuStrip m_dropdown = new ContextMenuStrip();
		private ToolStripMenuItem m_selectAll = new ToolStripMenuItem("All channels");
		private ToolStripMenuItem m_remapChannels = new ToolStripMenuItem("Match channels...");
		private ToolStripMenuItem m_removeMissingChannels = new ToolStripMenuItem("Remove missing channels");
		/// <summary>
		/// Zero-size, hidden label that CreateMenuItems always adds as the last menu item; OnClick
		/// sets its Width from the control width before showing the menu.
		/// </summary>
		private ToolStripLabel m_minSizeLabel = new ToolStripLabel();

		/// <summary>
		/// Every known item, including older ones and invalid placeholders added by
		/// GetNewSelection; SetChannels never stores null here.
		/// </summary>
		private ChannelItem[] m_allItems = new ChannelItem[0];
		/// <summary>
		/// Items listed at the top of the menu; each one is flagged IsLatest by SetChannels.
		/// </summary>
		private ChannelItem[] m_latestItems = new ChannelItem[0];

		/// <summary>
		/// Snapshot of the last committed selection; GetNewSelection rematches from it, and
		/// InternalSetSelection compares against it to decide whether to raise SelectionChanged.
		/// </summary>
		private ChannelItemInfo[] m_selection = new ChannelItemInfo[0];
		/// <summary>
		/// Preference value captured at the last menu build; OnDropdown_Opening rebuilds the menu
		/// when the live preference no longer matches.
		/// </summary>
		private bool m_extendedMode = false;
		private RemappingMode m_remappingMode = RemappingMode.None;
		/// <summary>
		/// Time of the last dropdown close; OnClick swallows a click that arrives within 0.2 s of
		/// it.
		/// </summary>
		private DateTime? m_lastClosed = null;
		private Image m_gradientImage = null;
		/// <summary>
		/// True when the committed selection holds an invalid item, in which case OnPaint draws the
		/// error image instead of the gradient.
		/// </summary>
		private bool m_hasInvalid = false;
		private Image m_errorImage = calnera.analysisui.Resources.OperationPartResources.error_16;

		public bool AllowMultiSelection { get; set; } = true;

		/// <summary>
		/// Sets up owner-drawn, double-buffered painting and wires the dropdown events; the menu
		/// stays empty until SetChannels or a Remapping change calls CreateMenuItems.
		/// </summary>
		public ChannelSelectionControl()
		{
			SetStyle(
				ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer,
				true);
			ResizeRedraw = true;

			Text = "Select...";

			m_dropdown.Opening += OnDropdown_Opening;
			m_dropdown.Closed += OnDropDown_Closed;
			m_dropdown.Closing += OnDropDown_Closing;
			m_dropdown.ItemClicked += OnDropDown_ItemClicked;

			m_minSizeLabel.AutoSize = false;
			m_minSizeLabel.Text = string.Empty;
			m_minSizeLabel.Visible = false;
			m_minSizeLabel.Size = Size.Empty;
			m_minSizeLabel.Margin = new Padding(0);
			m_minSizeLabel.Padding = new Padding(0);

			m_gradientImage = null;
			CompactMode = false;
		}

		public RemappingMode Remapping
		{
			get { return m_remappingMode; }

			set
			{
				// The menu is rebuilt only on an actual change, so assigning the same mode costs
				// nothing.
				if (m_remappingMode != value)
				{
					m_remappingMode = value;
					CreateMenuItems();
				}
			}
		}

		public bool ShowSelectAll { get; set; }

		public Func<ChannelIdentifier, Image> GradientImageSource { get; set; }

		public bool CompactMode { get; set; }

		public event EventHandler SelectionChanged;
		public event EventHandler DropDownOpening;
		public event EventHandler RemapClicked;

		/// <summary>
		/// Reads the committed snapshot, not the live IsSelected flags, so Ctrl-click toggles made
		/// while the menu is open are not seen until it closes.
		/// </summary>
		public ChannelIdentifier[] GetSelectedChannels()
		{
			return (from s in m_selection select s.Channel).ToArray();
		}

		/// <summary>
		/// Each input is matched by Id to the first item in m_allItems; nulls and unknown ids are
		/// dropped, so no placeholders are created here. Order follows the input, and a repeated id
		/// yields a repeated item, e.g. {A, A} gives two entries and the caption "2 channels".
		/// </summary>
		public void SetSelectedChannels( IEnumerable<InputId> channels )
		{
			ChannelItem[] items = ( from sel in channels ?? Enumerable.Empty<InputId>()
									where sel != null
									select m_allItems.FirstOrDefault(
									item => item.Channel.Id == sel.Id )
								  ).Where( item => item != null ).ToArray();

			// Syncs the flags, because OnDropDown_Closed later rebuilds the selection from them
			// and would otherwise undo this call.
			foreach ( var item in m_allItems )
			{
				item.IsSelected = items.Contains( item );
			}

			InternalSetSelection( items );
		}   

		internal void SetChannels(ChannelItem[] items, ChannelItem[] latestItems)
		{
			// Null lists are treated as empty, which keeps the fields non-null.
			items = items ?? new ChannelItem[0];
			latestItems = latestItems ?? new ChannelItem[0];

			// Skips all work when both lists match element by element on IsLatest and Channel, so
			// the selection and the menu are left untouched.
			if (RangeEquals(m_allItems, items) && RangeEquals(m_latestItems, latestItems))
				return;

			m_allItems = items;
			m_latestItems = latestItems;

			foreach (var item in m_latestItems)
				item.IsLatest = true;

			// GetNewSelection reads the new lists and prepends placeholders to them, so it must
			// run after the assignments above and before the flag loop, which must also reach
			// those placeholders.
			var newSelection = GetNewSelection();
			foreach (var item in m_allItems)
				item.IsSelected = newSelection.Contains(item);

			InternalSetSelection(newSelection);

			// The menu is built last so that it includes any placeholders that were just added.
			CreateMenuItems();
		}

		/// <summary>
		/// Returns the live array; the accessible objects index into it directly.
		/// </summary>
		internal ChannelItem[] GetAllChannels()
		{
			return m_allItems;
		}

		protected override void OnPaint(PaintEventArgs pevent)
		{
			// The arrow area is at most 20 px wide and sits on the right. With a width of 150 it
			// spans x 130–150, and contentRect (inflated by 1 px) has width 152 − 20 = 132.
			int buttonWidth = Math.Min(20, ClientRectangle.Width);
			Rectangle buttonRect = ClientRectangle;
			buttonRect.Offset(buttonRect.Width - buttonWidth, 0);
			buttonRect.Width = buttonWidth;

			Rectangle dropDownRect = ClientRectangle;
			dropDownRect.Inflate(1, 1);

			Rectangle contentRect = dropDownRect;
			contentRect.Width -= buttonWidth;

			var state = ButtonState;

			if (VisualStyleRenderer.IsSupported)
			{
				if (state != ButtonStates.Disabled)
				{
					VisualStyleRenderer buttonRenderer, dropDownRenderer;
					switch (state)
					{
						case ButtonStates.Hot:
							buttonRenderer = new VisualStyleRenderer(VisualStyleElement.ComboBox.DropDownButton.Hot);
							dropDownRenderer = new VisualStyleRenderer(VisualStyleElement.Button.PushButton.Hot);
							break;
						case ButtonStates.Pushed:
							buttonRenderer = new VisualStyleRenderer(VisualStyleElement.ComboBox.DropDownButton.Pressed);
							dropDownRenderer = new VisualStyleRenderer(VisualStyleElement.Button.PushButton.Pressed);
							break;
						default:
							buttonRenderer = new VisualStyleRenderer(VisualStyleElement.ComboBox.DropDownButton.Normal);
							dropDownRenderer = new VisualStyleRenderer(VisualStyleElement.Button.PushButton.Normal);
							break;
					}

					buttonRenderer.DrawBackground(pevent.Graphics, buttonRect);
					dropDownRenderer.DrawBackground(pevent.Graphics, dropDownRect, contentRect);
				}
				else
				{
					// With visual styles and the control disabled, it draws a white box with a
					// light grey 1 px border and a control-colored inner area inset by 3 px; no
					// arrow is drawn.
					var r = ClientRectangle;
					pevent.Graphics.FillRectangle(Brushes.White, r);
					using (var p = new Pen(Color.FromArgb(0xCC, 0xCC, 0xCC)))
					{
						pevent.Graphics.DrawRectangle(p, r.X, r.Y, r.Width - 1, r.Height - 1);
					}
					r.Inflate(-3, -3);
					pevent.Graphics.FillRectangle(SystemBrushes.Control, r);
				}
			}
			else
			{
				switch (state)
				{
					case ButtonStates.Pushed:
						ControlPaint.DrawButton(pevent.Graphics, dropDownRect, System.Windows.Forms.ButtonState.Pushed);
						ControlPaint.DrawComboButton(pevent.Graphics, buttonRect, System.Windows.Forms.ButtonState.Pushed);
						break;

					case ButtonStates.Disabled:
						ControlPaint.DrawButton(pevent.Graphics, dropDownRect, System.Windows.Forms.ButtonState.Inactive);
						ControlPaint.DrawComboButton(pevent.Graphics, buttonRect, System.Windows.Forms.ButtonState.Inactive);
						break;

					case ButtonStates.Normal:
					default:
						ControlPaint.DrawButton(pevent.Graphics, dropDownRect, System.Windows.Forms.ButtonState.Normal);
						ControlPaint.DrawComboButton(pevent.Graphics, buttonRect, System.Windows.Forms.ButtonState.Normal);
						break;
				}
			}

			var foreColor = state != ButtonStates.Disabled ? SystemColors.ControlText : SystemColors.GrayText;

			// Channel image
			Image image = null;
			// The error image takes precedence; the gradient shows only for exactly one committed
			// channel, because m_gradientImage is refreshed only when the selection becomes a
			// single item.
			if (m_hasInvalid)
			{
				image = m_errorImage;
			}
			else if (m_selection.Length == 1)
			{
				image = m_gradientImage;
			}

			if (image != null)
			{
				Size imageSize = image.Size;
				Point imagePos = new Point(dropDownRect.Left + 3, dropDownRect.Top + (dropDownRect.Height - imageSize.Height) / 2);
				pevent.Graphics.DrawImage(image, imagePos.X, imagePos.Y, imageSize.Width, imageSize.Height);
				// The text shifts right past the image plus a 3 px gap, e.g. a 16 px image moves X
				// by 19 and shrinks the width by 19.
				contentRect.X += imageSize.Width + 3;
				contentRect.Width -= imageSize.Width + 3;
			}

			// Compact mode draws only the frame and the image, without the caption.
			if (!CompactMode)
			{
				TextRenderer.DrawText(pevent.Graphics, Text, Font, contentRect, foreColor, TextFormatFlags.VerticalCenter | TextFormatFlags.LeftAndRightPadding);
			}
		}

		protected override void OnClick(EventArgs e)
		{
			// Clears the timestamp when it swallows a click, so the next click opens the menu.
			if (m_lastClosed != null && (DateTime.Now - m_lastClosed.Value) < TimeSpan.FromSeconds(0.2))
			{
				m_lastClosed = null;
				return;
			}

			// Show dropdown after updating the size that will be shown as the context menu item 
			// that stretches the available menu width (in order to fill the width of the control)
			base.OnClick(e);
			m_minSizeLabel.Width = Width - 61;
			m_dropdown.PerformLayout();
			m_dropdown.Show(this, new Point(0, base.Height));
		}

		protected override AccessibleObject CreateAccessibilityInstance()
		{
			return new ChannelSelectionControlAccessibleObject(this);
		}

		/// <summary>
		/// Clears first, even when disposed. Order: latest items, then an optional separator with
		/// the select-all command (only when more than one latest item exists), then the remap
		/// command, then older items or grouped submenus, then a placeholder if the menu is empty,
		/// and the size label last.
		/// </summary>
		private void CreateMenuItems()
		{
			m_dropdown.Items.Clear();
			if (this.IsDisposed)
				return;

			m_extendedMode = calnera.analysisui.preferences.AnalysisUIPreferences.ExtendedChannelSelection;

			var items = (from item in m_latestItems
						 select (ToolStripItem)new ChannelMenuItem(item, m_extendedMode)).ToList();

			if (ShowSelectAll && AllowMultiSelection && items.Count() > 1)
			{
				items.Add(new ToolStripSeparator());
				items.Add(m_selectAll);
			}

			switch (Remapping)
			{
				case RemappingMode.Rematch:
					items.Add(m_remapChannels);
					break;
				case RemappingMode.Remove:
					items.Add(m_removeMissingChannels);
					break;
			}

			var channelGroupChildren = new List<ToolStripItem>();
			if (m_extendedMode)
			{
				// Extended mode groups every item by OperationName into submenus. Each submenu
				// gets the same Closing and ItemClicked handlers, so Ctrl-click multi-selection
				// also works inside it.
				var groups = m_allItems.GroupBy(x => x.OperationName);

				foreach (var group in groups)
				{
					var groupMenuItem = new OperationMenuItem(new ChannelSelectionGroupItem(group.Key, group.ToList()));

					groupMenuItem.DropDown.Closing += OnDropDown_Closing;
					groupMenuItem.DropDown.ItemClicked += OnDropDown_ItemClicked;

					var groupChildren = (from item in @group
										 select (ToolStripItem)new ChannelMenuItem(item, false)).ToArray();

					groupMenuItem.DropDownItems.AddRange(groupChildren);

					channelGroupChildren.Add(groupMenuItem);
				}
			}
			else
			{
				// Outside extended mode, older items are appended but hidden unless they are
				// currently selected.
				var olderItems = from item in m_allItems
								 where !m_latestItems.Contains(item)
								 select (ToolStripItem)(new ChannelMenuItem(item, true)
								 {
									 IsHidden = true,
									 Visible = item.IsSelected
								 });

				items.AddRange(olderItems);
			}

			// Group submenus are added only when there are at least two groups; a single group is
			// left out entirely.
			if (channelGroupChildren.Count > 1)
			{
				items.Add(new ToolStripMenuCategory("All"));
				items.AddRange(channelGroupChildren);
			}

			m_dropdown.Items.AddRange(items.ToArray());
			// Checked before the size label is added, so the placeholder appears whenever no other
			// items exist.
			if (m_dropdown.Items.Count == 0)
			{
				m_dropdown.Items.Add(new ToolStripMenuItem() { Text = "No channels available", Enabled = false });
			}

			m_dropdown.Items.Add(m_minSizeLabel);
		}

		private void InternalSetSelection(ChannelItem[] selectionItems)
		{
			if (selectionItems == null)
				selectionItems = new ChannelItem[0];

			var selection = (from item in selectionItems
							 select item.ToInfo()).ToArray();
			// True when the new snapshot differs from the stored one; it decides whether
			// SelectionChanged is raised below.
			var equal = !m_selection.SequenceEqual(selection);
			var extendedMode = calnera.analysisui.preferences.AnalysisUIPreferences.ExtendedChannelSelection;

			m_selection = selection;
			switch (m_selection.Length)
			{
				case 0:
					m_hasInvalid = false;
					Text = "Select...";
					Invalidate();
					break;
				case 1:
					m_hasInvalid = selectionItems[0].Invalid;
					// Older items and extended mode show the long name; a latest item otherwise
					// shows the short name.
					Text = extendedMode || !selectionItems[0].IsLatest
						? selectionItems[0].LongName
						: selectionItems[0].ShortName;
					if ( GradientImageSource != null )
						m_gradientImage = GradientImageSource(selectionItems[0].Channel);
					Invalidate();
					break;
				default:
					m_hasInvalid = selectionItems.Any( x => x.Invalid );
					// "All channels" needs ShowSelectAll and a count equal to every item,
					// including older items and placeholders; 3 of 5 gives "3 channels".
					Text = ShowSelectAll && (m_selection.Count() == m_allItems.Count())
						? "All channels" 
						: $"{m_selection.Count()} channels";
					Invalidate();
					break;
			}

			if (equal)
				SelectionChanged?.Invoke(this, EventArgs.Empty);
		}

		private void OnDropdown_Opening( object sender, CancelEventArgs e )
		{
			// When the preference changed since the last build, the menu is rebuilt and
			// DropDownOpening is not raised for this opening.
			if ( m_extendedMode != calnera.analysisui.preferences.AnalysisUIPreferences.ExtendedChannelSelection )
			{
				CreateMenuItems();

				return;
			}

			DropDownOpening?.Invoke( sender, e );
		}

		private void OnDropDown_Closing( object sender, ToolStripDropDownClosingEventArgs e )
		{
			// Holding Ctrl with multi-selection keeps the menu open after an item click; |= keeps
			// any cancellation set earlier.
			e.Cancel |= AllowMultiSelection && ( ModifierKeys == Keys.Control && e.CloseReason == ToolStripDropDownCloseReason.ItemClicked );
		}

		private void OnDropDown_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			// Ctrl-click only toggles the flag; a plain click makes that item the only selected
			// one and closes the menu. The commit happens in OnDropDown_Closed.
			if (e.ClickedItem is ChannelMenuItem item)
			{
				if (AllowMultiSelection && ModifierKeys == Keys.Control)
				{
					item.ChannelSelectionItem.IsSelected = !item.ChannelSelectionItem.IsSelected;
				}
				else
				{
					foreach (var channel in m_allItems)
						channel.IsSelected = channel == item.ChannelSelectionItem;
					m_dropdown.Close();
				}
			}
			else if (e.ClickedItem == m_selectAll)
			{
				// Select-all picks only latest items that are not invalid, so older items and
				// placeholders are deselected.
				foreach (var channel in m_allItems)
					channel.IsSelected = !channel.Invalid && m_latestItems.Contains(channel);
				m_dropdown.Close();
			}
			else if (e.ClickedItem == m_remapChannels)
			{
				// Closes first, so the selection is committed before RemapClicked handlers run.
				m_dropdown.Close();
				RemapClicked?.Invoke(this, EventArgs.Empty);
			}
			else if (e.ClickedItem == m_removeMissingChannels)
			{
				foreach (ChannelItem invalidItem in from it in m_allItems
													where it.Invalid
													select it)
				{
					invalidItem.IsSelected = false;
				}
				m_dropdown.Close();
			}
		}

		private void OnDropDown_Closed(object sender, ToolStripDropDownClosedEventArgs e)
		{
			// The new selection follows m_allItems order, unlike SetSelectedChannels, which
			// follows the order of its input.
			m_lastClosed = DateTime.Now;

			var selection = (from x in m_allItems
							 where x.IsSelected
							 select x).ToArray();
			InternalSetSelection(selection);
		}

		/// <summary>
		/// Maps each previously committed entry to an item in the new lists and flags the ones it
		/// cannot find as invalid.
		/// </summary>
		private ChannelItem[] GetNewSelection()
		{
			ChannelItem[] selection = null;

			if ( !calnera.analysisui.preferences.AnalysisUIPreferences.ExtendedChannelSelection )
			{
				// Non-extended mode: a latest entry is matched by OriginalId, else it falls to the
				// first latest item; other entries are matched by Id in all items, else the first
				// latest item. A placeholder is created only when the latest list is empty.
				// Distinct merges entries that land on the same item.
				selection = ( from sel in m_selection
							  select
							  ( sel.IsLatest ?
							  m_latestItems.FirstOrDefault(
									item => item.Channel.OriginalId == sel.Channel.OriginalId ) :
									  null
							  ) ??
						   ( sel.IsLatest ?
						   m_latestItems.FirstOrDefault() : null ) ??
						   m_allItems.FirstOrDefault(
							newItem => newItem.Channel.Id == sel.Channel.Id ) ??
						   m_latestItems.FirstOrDefault()
						   ?? new ChannelItem( sel.Channel )
						   {
							   Invalid = true,
							   IsLatest = sel.IsLatest
						   } ).Where( x => x != null ).Distinct().ToArray();
			}
			else
			{
				// Extended mode tries latest by Id, then latest by OriginalId, then all by Id,
				// then all by OriginalId, and never falls back to an unrelated item; if none of
				// these match, it creates a placeholder.
				selection = ( from sel in m_selection
							  select
							  ( sel.IsLatest ?
							  m_latestItems.FirstOrDefault(
									item => item.Channel.Id == sel.Channel.Id ) : null
							  ) ??
							  ( sel.IsLatest ?
							  m_latestItems.FirstOrDefault(
									item => item.Channel.OriginalId == sel.Channel.OriginalId ) :
									  null
							  ) ??
						   m_allItems.FirstOrDefault(
							newItem => newItem.Channel.Id == sel.Channel.Id ) ??
						   m_allItems.FirstOrDefault(
							newItem => newItem.Channel.OriginalId == sel.Channel.OriginalId ) ??
						   new ChannelItem( sel.Channel )
						   {
							   Invalid = true,
							   IsLatest = sel.IsLatest
						   } ).Distinct().ToArray();
			}

			//Use concat (as in ConcatIterator) and not Union (as in UnionIterator2) to preserve ordering so that the new invalid items are placed first

			m_latestItems = selection.Where(item => item.Invalid && !m_latestItems.Contains(item)).Concat(m_latestItems).ToArray();
			// Placeholders are prepended to both lists, including the latest list, whatever their
			// own IsLatest value, so they appear at the top of the menu.
			m_allItems = selection.Where(item => item.Invalid && !m_allItems.Contains(item)).Concat(m_allItems).ToArray();
			return selection;
		}

		/// <summary>
		/// Two null arrays are equal; otherwise the arrays must have the same length and pairwise
		/// equal items.
		/// </summary>
		private static bool RangeEquals( ChannelItem[] lhs, ChannelItem[] rhs )
		{
			if ( lhs == null || rhs == null )
				return lhs == null && rhs == null;

			if ( lhs.Length != rhs.Length )
				return false;

			for ( int i = 0; i < lhs.Length; ++i )
			{
				if ( !ItemEquals( lhs[ i ], rhs[ i ] ) )
					return false;
			}

			return true;
		}

		private static bool ItemEquals( ChannelItem lhs, ChannelItem rhs )
		{
			if ( lhs == null || rhs == null )
				return lhs == null && rhs == null;

			// Compares Channel with == and ignores every other item property.
			return lhs.IsLatest == rhs.IsLatest &&
				lhs.Channel == rhs.Channel;
		}

		/// <summary>
		/// Exposes the control as a combo box whose children are every entry of GetAllChannels,
		/// including hidden older items and placeholders.
		/// </summary>
		public class ChannelSelectionControlAccessibleObject : Control.ControlAccessibleObject
		{
			public ChannelSelectionControlAccessibleObject(
				ChannelSelectionControl ownerControl )
				: base( ownerControl )
			{
			}

			public ChannelSelectionControl Owner
			{
				get
				{
					return ( ChannelSelectionControl )base.Owner;
				}
			}

			public override int GetChildCount()
			{
				return this.Owner.GetAllChannels().Count();
			}

			public override AccessibleObject GetChild( int index )
			{
				// Builds a new child object on each call; an index outside the array throws.
				return new ChannelItemAccessibleObject(
					this, this.Owner.GetAllChannels()[ index ] );
			}

			public override AccessibleRole Role
			{
				get
				{
					return AccessibleRole.ComboBox;
				}
			}
		}

		public class ChannelItemAccessibleObject : AccessibleObject
		{
			private ChannelItem ChannelItem;
			private ChannelSelectionControlAccessibleObject parent;

			internal ChannelItemAccessibleObject(
				ChannelSelectionControlAccessibleObject parent, ChannelItem channel )
			{
				this.ChannelItem = channel;
				this.parent = parent;
			}

			public override AccessibleRole Role
			{
				get
				{
					return AccessibleRole.ListItem;
				}
				
			}

			public ChannelSelectionControlAccessibleObject Parent
			{
				get { return this.parent; }
			}

			/// <summary>
			/// Reports from the committed selection, not the live menu flags; assignments are
			/// ignored.
			/// </summary>
			public override string Value
			{
				get
				{
					if ( IsSelected() )
						return "Selected";
					else
						return "Not selected";


				}
				set 
				{
					
				}
			}

			public override string Name
			{
				get
				{
					return this.ChannelItem.Channel.Name;
				}
			}

			public override AccessibleStates State
			{
				get
				{
					return AccessibleStates.Selectable | AccessibleStates.ReadOnly;
				}
			}

			public override void DoDefaultAction()
			{
				// Replaces the whole selection with this one channel.
				this.Parent.Owner.SetSelectedChannels(new InputId[] { ( InputId )this.ChannelItem.Channel });
			}

			public override void Select( AccessibleSelection flags )
			{
				// Add appends to the committed channels and reapplies them, while Remove drops
				// every matching entry; other flags do nothing. Both go through
				// SetSelectedChannels, so a channel missing from m_allItems is discarded.
				if ( flags.HasFlag( AccessibleSelection.AddSelection ) )
				{
					if ( IsSelected() )
						return;
					//add selection
					var channels = this.Parent.Owner.GetSelectedChannels().ToList();
					channels.Add( this.ChannelItem.Channel );

					this.Parent.Owner.SetSelectedChannels( from s in channels
														   select ( InputId )s );
				}
				else if ( flags.HasFlag( AccessibleSelection.RemoveSelection ) )
				{
					//remove
					if ( !IsSelected() )
						return;

					var channels = this.Parent.Owner.GetSelectedChannels().ToList();
					channels.RemoveAll( chi => chi == this.ChannelItem.Channel );

					this.Parent.Owner.SetSelectedChannels( from s in channels
														   select ( InputId )s );
				}
			}

			private bool IsSelected()
			{
				// Membership is decided with == against the committed channels.
				return this.Parent.Owner.GetSelectedChannels().Any( chi => chi == this.ChannelItem.Channel );
			}
		}
	}
}
