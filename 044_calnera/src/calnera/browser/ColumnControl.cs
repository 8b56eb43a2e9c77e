/*
 * Shows one column of a browser as a virtual-mode list view fed by a ColumnAdapter, with a name
 * label on top and a bottom bar of action buttons plus a drop-down action menu. The adapter
 * supplies the name, item count, extra fields and actions, and its events trigger a list refresh,
 * a selection update or a fresh check of which actions are enabled. Selection flows both ways,
 * guarded by two flags: a selection pushed by the adapter is not reported back, and one being
 * reported is not re-applied. Buttons, menu items, shortcut keys and label edits all end in
 * handleAction, which checks the handler and enabler before running it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using BrowserControls;

#nullable disable

namespace calnera.browser
{
	public partial class ColumnControl : UserControl
	{
		// UserControl overrides dispose to clean up the component list.
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					// Unsubscribes from the adapter and frees owned resources; base.Dispose sits
					// in finally so the control is still torn down if that cleanup throws.
					this.DisposeManagedResources();
				}
				finally
				{
					base.Dispose(true);
				}
			}
			else
			{
				base.Dispose(false);
			}
		}

		/// <summary>
		/// Maps a virtual list index to the ListViewItem built for it; invalidateListItems swaps in
		/// an empty list rather than clearing this one.
		/// </summary>
		private SortedList<int, ListViewItem> m_listItemCache;
		private ColumnAdapter m_columnAdapter;
		/// <summary>
		/// True while a selection from the adapter is being applied, so handleSelectionChange does
		/// not report it back to the adapter.
		/// </summary>
		private bool m_doingSetSelection;
		/// <summary>
		/// True while handleSelectionChange is notifying the adapter, so onSetSelectionEventOnUI
		/// ignores a selection echoed back during that call.
		/// </summary>
		private bool m_handleSelectionChange;
		/// <summary>
		/// The action with the Rename style, found in initializeActions; if several have that
		/// style, the last one wins. A label edit is routed to it.
		/// </summary>
		private ItemAction m_renameAction;
		/// <summary>
		/// When true, the action menu opens only on a right click in the list (see
		/// m_listView_MouseClick); when false it is attached to the list as its ContextMenuStrip.
		/// </summary>
		private bool m_contextMenuForItemsOnly;
		private Color m_headerColor;

		private ToolTip m_toolTip;
		private DoubleBufferedListView m_listView;
		private FlowLayoutPanel m_actionPanel;
		private Label m_nameLabel;
		private ImageButton m_actionButton;
		private ContextMenuStrip m_actionContextMenuStrip;
		private ColumnHeader dummyColumnHeader;
		private Panel m_bottomPanel;
		// NOTE: The following procedure is required by the Component Designer
		// It can be modified using the Component Designer.
		// Do not modify it using the code editor.
		private System.ComponentModel.IContainer components;
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			var resources = new System.ComponentModel.ComponentResourceManager(typeof(ColumnControl));
			this.dummyColumnHeader = new System.Windows.Forms.ColumnHeader();
			this.m_listView = new global::calnera.browser.DoubleBufferedListView();
			this.m_actionPanel = new System.Windows.Forms.FlowLayoutPanel();
			this.m_nameLabel = new System.Windows.Forms.Label();
			this.m_actionButton = new global::BrowserControls.ImageButton();
			this.m_actionContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.m_bottomPanel = new System.Windows.Forms.Panel();
			this.m_bottomPanel.SuspendLayout();
			this.SuspendLayout();
			//
			// dummyColumnHeader
			//
			this.dummyColumnHeader.Text = "name";
			this.dummyColumnHeader.Width = 190;
			//
			// m_listView
			//
			this.m_listView.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left) | AnchorStyles.Right;
			this.m_listView.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.m_listView.BorderStyle = BorderStyle.None;
			this.m_listView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.dummyColumnHeader });
			this.m_listView.FullRowSelect = true;
			this.m_listView.HeaderStyle = ColumnHeaderStyle.None;
			this.m_listView.HideSelection = false;
			this.m_listView.LabelWrap = false;
			this.m_listView.Location = new System.Drawing.Point(1, 20);
			this.m_listView.Name = "m_listView";
			this.m_listView.ShowItemToolTips = true;
			this.m_listView.Size = new System.Drawing.Size(200, 234);
			this.m_listView.TabIndex = 0;
			this.m_listView.UseCompatibleStateImageBehavior = false;
			this.m_listView.View = View.Details;
			this.m_listView.VirtualMode = true;
			this.m_listView.AfterLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.m_listView_AfterLabelEdit);
			this.m_listView.BeforeLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.m_listView_BeforeLabelEdit);
			this.m_listView.CacheVirtualItems += new System.Windows.Forms.CacheVirtualItemsEventHandler(this.m_listView_CacheVirtualItems);
			this.m_listView.RetrieveVirtualItem += new System.Windows.Forms.RetrieveVirtualItemEventHandler(this.m_listView_RetrieveVirtualItem);
			this.m_listView.SelectedIndexChanged += new System.EventHandler(this.m_listView_SelectionChanged);
			this.m_listView.HandleCreated += new System.EventHandler(this.m_listView_HandleCreated);
			this.m_listView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.m_listView_KeyDown);
			this.m_listView.MouseClick += new System.Windows.Forms.MouseEventHandler(this.m_listView_MouseClick);
			this.m_listView.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.m_listView_MouseDoubleClick);
			this.m_listView.MouseWheel += new System.Windows.Forms.MouseEventHandler(this.m_listView_MouseWheel);
			this.m_listView.Resize += new System.EventHandler(this.m_listView_Resize);
			//
			// m_actionPanel
			//
			this.m_actionPanel.Dock = DockStyle.Fill;
			this.m_actionPanel.Location = new System.Drawing.Point(0, 0);
			this.m_actionPanel.Name = "m_actionPanel";
			this.m_actionPanel.Size = new System.Drawing.Size(172, 22);
			this.m_actionPanel.TabIndex = 1;
			//
			// m_nameLabel
			//
			this.m_nameLabel.BackColor = System.Drawing.Color.Silver;
			this.m_nameLabel.Dock = DockStyle.Top;
			this.m_nameLabel.Location = new System.Drawing.Point(0, 0);
			this.m_nameLabel.Name = "m_nameLabel";
			this.m_nameLabel.Size = new System.Drawing.Size(202, 20);
			this.m_nameLabel.TabIndex = 2;
			this.m_nameLabel.Text = "name";
			this.m_nameLabel.TextAlign = ContentAlignment.MiddleCenter;
			//
			// m_actionButton
			//
			this.m_actionButton.ContextMenuStrip = this.m_actionContextMenuStrip;
			this.m_actionButton.Dock = DockStyle.Right;
			this.m_actionButton.ImageHot = (Image)resources.GetObject("m_actionButton.ImageHot");
			this.m_actionButton.ImageNormal = (Image)resources.GetObject("m_actionButton.ImageNormal");
			this.m_actionButton.Location = new System.Drawing.Point(172, 0);
			this.m_actionButton.Margin = new System.Windows.Forms.Padding(0);
			this.m_actionButton.Name = "m_actionButton";
			this.m_actionButton.Size = new System.Drawing.Size(30, 22);
			this.m_actionButton.TabIndex = 2;
			this.m_actionButton.Click += new System.EventHandler(this.m_actionButton_Click);
			//
			// m_actionContextMenuStrip
			//
			this.m_actionContextMenuStrip.Name = "m_actionContextMenuStrip";
			this.m_actionContextMenuStrip.ShowImageMargin = false;
			this.m_actionContextMenuStrip.Size = new System.Drawing.Size(36, 4);
			//
			// m_bottomPanel
			//
			this.m_bottomPanel.BackColor = System.Drawing.Color.Silver;
			this.m_bottomPanel.Controls.Add(this.m_actionPanel);
			this.m_bottomPanel.Controls.Add(this.m_actionButton);
			this.m_bottomPanel.Dock = DockStyle.Bottom;
			this.m_bottomPanel.Location = new System.Drawing.Point(0, 254);
			this.m_bottomPanel.Name = "m_bottomPanel";
			this.m_bottomPanel.Size = new System.Drawing.Size(202, 22);
			this.m_bottomPanel.TabIndex = 3;
			//
			// ColumnControl
			//
			this.BackColor = System.Drawing.Color.Silver;
			this.Controls.Add(this.m_listView);
			this.Controls.Add(this.m_bottomPanel);
			this.Controls.Add(this.m_nameLabel);
			this.Margin = new System.Windows.Forms.Padding(0, 2, 1, 2);
			this.MinimumSize = new System.Drawing.Size(100, 50);
			this.Name = "ColumnControl";
			this.Size = new System.Drawing.Size(202, 276);
			this.m_bottomPanel.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#region "event handler"
		private void m_listView_SelectionChanged(object sender, EventArgs e)
		{
			if ((this.IsHandleCreated))
			{
				// Deferred with BeginInvoke so the adapter is told once the ListView has finished
				// updating its selection; without a handle the change is handled at once.
				this.BeginInvoke(new MethodInvoker(() =>
				{
					this.handleSelectionChange();
				}));

			}
			else
			{
				this.handleSelectionChange();
			}
		}
		private void m_listView_CacheVirtualItems(object sender, CacheVirtualItemsEventArgs e)
		{
			{
				var loopTo = e.EndIndex;
				// EndIndex is inclusive, so the loop runs to it; each index in the range is passed
				// to getListItem ahead of the ListView asking for it.
				for (var i = e.StartIndex; i <= loopTo; i++)
					this.getListItem(i);
			}
		}

		private void m_listView_RetrieveVirtualItem(object sender, RetrieveVirtualItemEventArgs e)
		{
			// VirtualMode is on, so the ListView holds no items and asks for each one here by
			// index.
			e.Item = this.getListItem(e.ItemIndex);
			GC.KeepAlive(this);
		}
		// ListView Eventhandler ----------------------------
		private void m_listView_Resize(object sender, EventArgs e)
		{
		}

		private void m_actionButton_Click(object sender, EventArgs e)
		{
			this.checkActionEnablement();
			// Opens the menu at a fixed offset of 14,8 pixels from the action button's top-left
			// corner.
			var loc = new Point(Convert.ToInt32(14), Convert.ToInt32(8));
			this.m_actionContextMenuStrip.Show(this.m_actionButton, loc);
			GC.KeepAlive(this);
		}

		private void m_listView_MouseClick(object sender, MouseEventArgs e)
		{
			// With the menu not attached to the list, a right click opens it at the cursor;
			// enablement is refreshed first so the items match the current selection.
			if (this.m_contextMenuForItemsOnly && e.Button == MouseButtons.Right)
			{
				this.checkActionEnablement();
				var loc = e.Location;
				this.m_actionContextMenuStrip.Show(this.m_listView, loc);
			}
			GC.KeepAlive(this);
		}

		private void m_listView_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			this.m_columnAdapter.OnSelectionDoubleClicked(this.m_listView.SelectedIndices);
			GC.KeepAlive(this);
		}

		void m_listView_BeforeLabelEdit(object sender, LabelEditEventArgs e)
		{
		}
		void m_listView_AfterLabelEdit(object sender, LabelEditEventArgs e)
		{
			// Label is null when the user leaves the edit without a change, so no rename is run.
			if (e.Label is null)
			{
				GC.KeepAlive(this);
				return;
			}

			var labelEditItem = this.m_renameAction;
			this.handleAction(labelEditItem, e.Label);
			// The edit is cancelled after the rename action has run, so the ListView does not keep
			// the typed text itself.
			e.CancelEdit = true;
			GC.KeepAlive(this);
		}

		// Set the theme of the ListView on older Operating systems
		private void m_listView_HandleCreated(object sender, EventArgs e)
		{
			var osInfo = Environment.OSVersion.Version;
			// Versions 10 and higher, and 6.2 and higher, need no change; only older systems get
			// the explorer theme and a tiled background.
			if (osInfo.Major >= 10)
			{
				// Windows Version >= Windows 10
				GC.KeepAlive(this);
			}
			else if (osInfo.Major == 6 && osInfo.Minor >= 2)
			{
				// windows 8 and above
				GC.KeepAlive(this);
			}
			else
			{
				this.m_listView.GridLines = false;
				Module1.SetWindowTheme(this.m_listView.Handle, "explorer", null);
				// A 10x10 bitmap cleared to the list's back color and tiled becomes the
				// background, so the whole area shows that color.
				var bmp = new Bitmap(10, 10);
				using (var g = Graphics.FromImage(bmp))
				{
					var c = this.m_listView.BackColor;
					g.Clear(c);
				}
				this.m_listView.BackgroundImage = bmp;
				this.m_listView.BackgroundImageTiled = true;
				GC.KeepAlive(this);
			}
		}

		private void m_listView_Scroll(object sender, ScrollEventArgs e)
		{
		}

		private void m_listView_KeyDown(object sender, KeyEventArgs e)
		{
			// Now all actions with a shortcut are handled
			// Not only the driven actions
			if (e.Control && e.KeyCode == Keys.A)
			{
				this.SelectAllItems();
				e.Handled = true;
			}
			else if (e.KeyCode == Keys.F2)
			{
				// F2 edits only the first selected item, and only when LabelEdit is on, which
				// checkActionEnablement sets from the rename action's enablement.
				if (this.m_listView.SelectedIndices.Count > 0)
				{
					var editCurrentItem = this.getListItem(m_listView.SelectedIndices[0]);
					if (editCurrentItem is not null && this.m_listView.LabelEdit)
					{
						editCurrentItem.BeginEdit();
						e.Handled = true;
					}
				}
			}
			else if (e.KeyCode != Keys.None && this.m_columnAdapter.Actions != null)
			{
				foreach (var act in this.m_columnAdapter.Actions)
				{
					// Only KeyCode is compared, so modifier keys are ignored; the first matching
					// action wins, and e.Handled takes its handler's result.
					if (act.Descriptor.Shortcut == e.KeyCode)
					{
						e.Handled = this.handleAction(act, (object)null);
						break;
					}
				}
			}
			GC.KeepAlive(this);
		}

		private void m_listView_MouseWheel(object sender, MouseEventArgs e)
		{
		}
		#endregion

		public bool MultiSelect
		{
			get
			{
				var ret = this.m_listView.MultiSelect;
				GC.KeepAlive(this);
				return ret;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				// Passes straight through to the list view; the control keeps no copy of this
				// setting.
				this.m_listView.MultiSelect = value;
				GC.KeepAlive(this);
			}
		}

		public bool ContextMenuForItemsOnly
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return this.m_contextMenuForItemsOnly;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				this.m_contextMenuForItemsOnly = value;
				// Attaching the menu as the list's ContextMenuStrip makes it open on any right
				// click; with null, m_listView_MouseClick opens it instead.
				if(!value)
					this.m_listView.ContextMenuStrip = this.m_actionContextMenuStrip;
				else
					this.m_listView.ContextMenuStrip = null;
				GC.KeepAlive(this);
			}
		}

		public Color HeaderColor
		{
			get
			{
				return this.m_headerColor;
			}
			set
			{
				this.m_headerColor = value;
				// The label, bottom bar and control background all take the same color, so the
				// frame around the list looks uniform.
				this.m_nameLabel.BackColor = this.m_headerColor;
				this.m_bottomPanel.BackColor = this.m_headerColor;
				this.BackColor = this.m_headerColor;
			}
		}
		public ColumnControl(ColumnAdapter columnAdapter)
		{
			this.m_columnAdapter = columnAdapter;
			this.m_doingSetSelection = false;
			this.m_handleSelectionChange = false;
			this.m_renameAction = null;
			this.m_contextMenuForItemsOnly = false;
			try
			{
				// Designer controls must exist before the scaling, header, action and adapter
				// steps below can touch them.
				this.InitializeComponent();

				// High DPI screens
				var f = BrowserControls.ScreenInfo.ScreenDpiScaleSize;
				// Scales the designer sizes by the screen DPI factor from ScreenInfo.
				this.Scale(f);
				this.HeaderColor = System.Drawing.Color.Silver;
				this.m_listItemCache = new SortedList<int, ListViewItem>();
				this.m_toolTip = new ToolTip(this.components);
				this.initializeColumnHeaders();
				this.initializeActions();
				// Runs the setter once so the list's ContextMenuStrip matches the starting flag of
				// false.
				this.ContextMenuForItemsOnly = this.m_contextMenuForItemsOnly;
				this.m_nameLabel.Text = this.m_columnAdapter.Name;
				var sender = this.m_columnAdapter;
				// Fills the list with the adapter's current count before subscribing, so the first
				// refresh does not wait for an adapter event.
				this.onItemCountChanged(sender, this.m_columnAdapter.ItemCount);
				this.m_columnAdapter.ItemCountChanged += this.onItemCountChanged;
				this.m_columnAdapter.SetSelectionEvent += this.onSetSelectionEvent;
				this.m_columnAdapter.RefreshEvent += this.onRefreshColumnContent;
				this.m_columnAdapter.ReadOnlyChanged += this.onReadOnlyChanged;
				this.checkActionEnablement();
			}
			catch (Exception)
			{
				// If setup throws, the partly built control is disposed before the exception is
				// rethrown.
				base.Dispose(true);
				throw;
			}
		}
		protected void invalidateListItem(int idx)
		{
			if (this.m_listItemCache.TryGetValue(idx, out var item))
			{
				this.m_listItemCache.Remove(idx);
				if (item.ListView is null && item is IDisposable disposableItem)
					disposableItem.Dispose();
			}
			GC.KeepAlive(this);
		}
		protected void invalidateListItems()
		{

			// The old values are kept and the field is set to a fresh list, so the loop below
			// walks the old items while new lookups start empty.
			var items = this.m_listItemCache.Values;
			this.m_listItemCache = new SortedList<int, ListViewItem>();
			foreach (var item in items)
			{
				if (item.ListView is null && item is IDisposable disposableItem)
					disposableItem.Dispose();
			}
			GC.KeepAlive(this);
		}

		#region "column adapter event handling"
		protected void onItemCountChanged(object sender, int itemCount)
		{
			this.refreshList();
		}
		protected void onSetSelectionEvent(object sender, uint[] indices)
		{
			BrowserUI.RunUI<uint[]>(new Action<uint[]>(this.onSetSelectionEventOnUI), indices);
			GC.KeepAlive(this);
		}
		protected void onSetSelectionEventOnUI(uint[] indices)
		{
			// Ignores the request while this control is itself reporting a selection to the
			// adapter.
			if (!this.m_handleSelectionChange)
			{
				// Skips the update when the request matches the current selection: for indices [2,
				// 5] with 2 and 5 already selected, every index is found and the method returns
				// with nothing changed.
				if (indices is object && indices.Length == this.m_listView.SelectedIndices.Count)
				{
					var equal = true;
					uint idx = 0;
					while (idx < indices.Length)
					{
						var vListIdx = (int)indices[(int)idx];
						if (vListIdx >= this.m_listView.VirtualListSize || !this.m_listView.SelectedIndices.Contains(vListIdx))
						{
							equal = false;
							break;
						}
						idx = System.Convert.ToUInt32(idx + 1);
					}
					if (equal)
					{
						GC.KeepAlive(this);
						return;
					}
				}
				var oldCount = this.m_listView.SelectedIndices.Count;
				// Set before clearing, so the selection events raised below are not sent back to
				// the adapter; endSetSelection clears the flag later.
				this.m_doingSetSelection = true;
				this.m_listView.SelectedIndices.Clear();
				if (indices is object && indices.Length >= 1)
				{
					this.m_listView.BeginUpdate();
					foreach (var i in indices)
					{
						var vListIdx = (int)i;
						// Indices at or past VirtualListSize are skipped rather than selected.
						if (vListIdx >= 0 && vListIdx < this.m_listView.VirtualListSize)
							this.getListItem(vListIdx).Selected = true;
					}
					var firstIndex = indices[0];
					if ((int)firstIndex < this.m_listView.VirtualListSize)
					{
						// When selecting the firstitem explicit it makes more sense to scroll to the top
						// Also prevents scrolling to the last item after de-/selection of items.
						var idxItm = this.getListItem((int)firstIndex);
						// Scrolls to the first requested index only when it is not already the top
						// item, so the view does not jump without need.
						if (this.m_listView.TopItem != idxItm)
							this.m_listView.EnsureVisible((int)indices[0]);
					}
					this.m_listView.EndUpdate();
					this.endSetSelection();
				}
				else
					this.endSetSelection();
			}
		}
		// The flag is reset after the deferred selection handlers queued above have run.
		private void endSetSelection()
		{
			if (this.IsHandleCreated)
				this.BeginInvoke(new MethodInvoker(() => { this.m_doingSetSelection = false; }));
			else
				this.m_doingSetSelection = false;
		}
		protected void onRefreshColumnContent(object sender)
		{
			this.refreshList();
		}

		protected void onReadOnlyChanged(object sender, [MarshalAs(UnmanagedType.U1)] bool readOnly)
		{
			this.checkActionEnablement();
		}
		#endregion

		#region "column adapter iinitialization"
		protected void initializeColumnHeaders()
		{
			this.m_listView.SuspendLayout();
			foreach (ColumnHeader col in this.m_listView.Columns)
				col.Dispose();
			this.m_listView.Columns.Clear();
			var colHead = new ColumnHeader();
			colHead.Text = this.m_columnAdapter.Name;
			// A width of -2 sizes the column to its header text; updateColumnSizes recomputes the
			// widths later.
			colHead.Width = -2;
			this.m_listView.Columns.Add(colHead);
			if (this.m_columnAdapter.AdditionalFields is object)
			{
				foreach (var itm in this.m_columnAdapter.AdditionalFields)
				{
					colHead = new ColumnHeader();
					colHead.Text = itm;
					colHead.Width = -2;
					this.m_listView.Columns.Add(colHead);
				}
			}
			// Sortindicator:
			colHead = new ColumnHeader();
			colHead.Text = "";
			colHead.Width = -2;
			this.m_listView.Columns.Add(colHead);
			this.m_listView.ResumeLayout();
			GC.KeepAlive(this);
		}
		protected void initializeActions()
		{
			if (this.m_columnAdapter.Actions is object && this.m_columnAdapter.Actions.Count > 0)
			{
				this.m_actionPanel.SuspendLayout();
				this.m_actionContextMenuStrip.SuspendLayout();
				this.m_actionButton.Enabled = true;
				this.m_actionButton.Visible = true;
				this.m_renameAction = null;
				var showRenameInContext = false;
				foreach (var act in this.m_columnAdapter.Actions)
				{
					if (act.Descriptor.VisibleAsButton)
					{
						var btn = new ActionButton(act);
						// Buttons and menu items share the handleAction(object, EventArgs)
						// handler, which takes the action from the sender's Tag.
						btn.Click += this.handleAction;
						this.m_toolTip.SetToolTip(btn, act.Descriptor.ToolTip);
						this.m_actionPanel.Controls.Add(btn);
					}
					var mnuItm = new ActionMenuItem(act);
					// Add to contextmenu regardless of the rename action or not.
					// Rename and list label editing is handled individually
					mnuItm.Click += this.handleAction;
					this.m_actionContextMenuStrip.Items.Add(mnuItm);
					if (act.Descriptor.Style == ItemActionStyle.Rename)
					{
						showRenameInContext = true;
						this.m_renameAction = act;
					}
				}
				// Rename is in the context menu, too. On first select the behaviour is as usual (eg. selection click).
				// With focus on selected item the rename-action is called
				if (showRenameInContext)
					this.m_listView.LabelEdit = true;
				this.m_actionPanel.ResumeLayout();
				this.m_actionContextMenuStrip.ResumeLayout();
				GC.KeepAlive(this);
			}
			else
			{
				// With no actions the action button is hidden and disabled, so the menu cannot be
				// opened from it.
				this.m_actionButton.Enabled = false;
				this.m_actionButton.Visible = false;
				GC.KeepAlive(this);
			}
		}

		protected void checkActionEnablement()
		{
			if (this.m_columnAdapter.Actions == null)
			{
				GC.KeepAlive(this);
				return;
			}

			foreach (var act in m_columnAdapter.Actions)
			{
				bool enabled;
				// Modifying actions are off while the adapter is read-only; otherwise the action's
				// Enabler, if any, decides from the current selection.
				if (act.Descriptor.IsModifying && this.m_columnAdapter.ReadOnly)
					enabled = false;
				else
					enabled = true;
				if (enabled && act.Enabler != null)
					enabled = act.Enabler(act, this.m_listView.SelectedIndices);
				act.fireItemActionEnablementChanged(enabled);
				// The rename action's enablement also decides whether list labels can be edited.
				if (this.m_renameAction == act)
					this.m_listView.LabelEdit = enabled;
			}
			GC.KeepAlive(this);
		}

		protected void updateColumnSizes()
		{
			// resize last column to header width
			// resize other columns to content width

			if ((this.m_listView.Columns.Count == 0))
			{
				GC.KeepAlive(this);
				return;
			}

			// column resizing not suspensed when layout of control is suspensed
			// why do the columns redraw their items (at least in windows10)???
			// (slow down!)
			this.m_listView.SuspendLayout();
			this.m_listView.BeginUpdate();

			// Note: Using autoresize is not enough!
			// It layouts according to the data and the headers which are not showed (!)
			// Calculate width of listcolumns
			var accumulatedWidth = 0;
			var viewportWidth = this.m_listView.ClientSize;

			{
				var loopTo = this.m_listView.Columns.Count - 1;
				for (var colidx = 0; colidx <= loopTo; colidx++)
				{
					// Each column is first fitted to its content and the widths are summed.
					this.m_listView.AutoResizeColumn(colidx, ColumnHeaderAutoResizeStyle.ColumnContent);
					accumulatedWidth = accumulatedWidth + this.m_listView.Columns[colidx].Width;
				}
			}


			// The space left after the columns and a vertical scroll bar is added to the first
			// column, at least 10 pixels: with a client width of 200, columns summing to 150 and a
			// 17-pixel scroll bar, column 0 grows by 33; if the columns overflow, it grows by 10.
			var lastColumnWidth = viewportWidth.Width - accumulatedWidth - SystemInformation.VerticalScrollBarWidth;
			var col = this.m_listView.Columns[0];
			col.Width = Math.Max(10, lastColumnWidth) + col.Width;

			// scale last -2 (include headers)
			if (this.m_listView.Columns.Count > 1)
			{
				var sortIndicatorformIndex = this.m_listView.Columns.Count - 1;
				// The last column is set back to -2, sizing it to its header text.
				this.m_listView.Columns[sortIndicatorformIndex].Width = -2;
			}

			this.m_listView.EndUpdate();
			this.m_listView.ResumeLayout();
			GC.KeepAlive(this);
		}


		// Make sure the columnContent gets refreshed.
		protected void refreshList()
		{
			BrowserUI.RunUI(new Action(this.refreshListOnUI));
			GC.KeepAlive(this);
		}
		protected void refreshListOnUI()
		{
			this.m_nameLabel.Text = this.m_columnAdapter.Name;
			// Selection and cached items are dropped before the size changes, so no index or item
			// from the previous content carries over.
			this.m_listView.SelectedIndices.Clear();
			this.invalidateListItems();
			// The list length comes from the adapter's ItemCount; items are then built on demand
			// through RetrieveVirtualItem.
			this.m_listView.VirtualListSize = this.m_columnAdapter.ItemCount;
			this.updateColumnSizes();
			this.m_listView.Invalidate();
			GC.KeepAlive(this);
		}
		#endregion

		#region "Action handling"
		protected void handleSelectionChange()
		{
			this.m_handleSelectionChange = true;
			// The adapter is told only about changes the user made; those applied from the adapter
			// while m_doingSetSelection is set are not reported.
			if (!this.m_doingSetSelection)
				this.m_columnAdapter.OnSelectionChanged(this.m_listView.SelectedIndices);
			this.m_handleSelectionChange = false;
			// Enablement depends on the selection, so it is rechecked after every change,
			// including those applied from the adapter.
			this.checkActionEnablement();
		}

		[return: MarshalAs(UnmanagedType.U1)]
		protected bool handleAction(ItemAction action, object @params)
		{
			// Returns false when there is no action, no handler, or the enabler rejects the
			// current selection; otherwise the handler's own result is returned.
			if (action is null)
				return false;
			if (action.Handler == null)
			{
				GC.KeepAlive(this);
				return false;
			}

			if (action.Enabler != null && !action.Enabler(action, this.m_listView.SelectedIndices))
			{
				GC.KeepAlive(this);
				return false;
			}

			var ret = action.Handler(action, this.m_listView.SelectedIndices, @params);
			GC.KeepAlive(this);
			return ret;
		}
		/// <summary>
		/// The action comes from the Tag of an ActionButton or ActionMenuItem; any other sender
		/// gives null, which the other overload turns into false.
		/// </summary>
		protected void handleAction(object sender, EventArgs args)
		{
			ItemAction action = null;
			if (sender is ActionButton button)
			{
				action = button.Tag as ItemAction;
			}
			else if (sender is ActionMenuItem item)
			{
				action = item.Tag as ItemAction;
			}
			this.handleAction(action, (object)null);
		}
		#endregion

		#region IDisposable Support
		private void DisposeManagedResources()
		{
			if (this.m_columnAdapter is not null)
			{
				// Unsubscribing stops the adapter from calling into this control after it has been
				// disposed.
				this.m_columnAdapter.ItemCountChanged -= this.onItemCountChanged;
				this.m_columnAdapter.SetSelectionEvent -= this.onSetSelectionEvent;
				this.m_columnAdapter.RefreshEvent -= this.onRefreshColumnContent;
				this.m_columnAdapter.ReadOnlyChanged -= this.onReadOnlyChanged;
			}
			// Disposes the container, which holds the action menu and the tooltip, both created
			// with it.
			if (this.components is IDisposable disposable)
				disposable.Dispose();

			this.invalidateListItems();
			// A size of zero stops the ListView from asking for items after the cache has been
			// cleared.
			this.m_listView.VirtualListSize = 0;
			this.m_toolTip.RemoveAll();
			if (this.m_actionButton.ImageHot is IDisposable disposableImageHot)
				disposableImageHot.Dispose();
			if (this.m_actionButton.ImageNormal is IDisposable disposableImageNormal)
				disposableImageNormal.Dispose();
			// The control disposes its adapter too if the adapter is IDisposable, and then drops
			// the reference.
			if (this.m_columnAdapter is IDisposable disposableAdapter)
				disposableAdapter.Dispose();
			this.m_columnAdapter = null;

		}
		#endregion
	}
}
