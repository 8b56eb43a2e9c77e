/*
 * Presents a list of items as a fixed grid of rows and columns with row and column headers, zoom,
 * and mouse and keyboard multi-selection. Each item's list index maps to a cell: row = index /
 * Dimension.Columns, column = index % Dimension.Columns. A null entry stands for an empty cell.
 * ApplyFilter turns Dimension, the header lists and HideEmptyRowsAndColumns into the Effective*
 * properties and container visibility, and waits for the container generator when containers
 * aren't ready yet. Mouse-down, mouse-move and mouse-up calls share startItem and the drag state
 * to draw a block selection. Every selection change is mirrored into BindableSelectedItems, and a
 * suspend flag stops the two sides from echoing each other.
 */
using System.Collections;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Vision.Wpf.Controls
{
    [TemplatePart(Name = PART_ColumnHeaderScrollHost, Type = typeof(ScrollViewer))]
    [TemplatePart(Name = PART_RowHeaderScrollHost, Type = typeof(ScrollViewer))]
    [TemplatePart(Name = PART_ItemsScrollHost, Type = typeof(ScrollViewer))]
    [TemplatePart(Name = PART_VerticalScrollBar, Type = typeof(ScrollBar))]
    [TemplatePart(Name = PART_HorizontalScrollBar, Type = typeof(ScrollBar))]
    [TemplatePart(Name = PART_RowHeaderIC, Type = typeof(ItemsControl))]
    [TemplatePart(Name = PART_ColumnHeaderIC, Type = typeof(ItemsControl))]
    public class GridItemPicker : MultiSelector
    {
        #region Consts
        /// <summary>
        /// Names of the template parts that OnApplyTemplate and the header-host getters look up;
        /// the control template has to use exactly these names.
        /// </summary>
        private const string PART_ColumnHeaderScrollHost = "PART_ColumnHeaderScrollHost";
        private const string PART_RowHeaderScrollHost = "PART_RowHeaderScrollHost";
        private const string PART_ItemsScrollHost = "PART_ItemsScrollHost";
        private const string PART_VerticalScrollBar = "PART_VerticalScrollBar";
        private const string PART_HorizontalScrollBar = "PART_HorizontalScrollBar";
        private const string PART_RowHeaderIC = "PART_RowHeaderIC";
        private const string PART_ColumnHeaderIC = "PART_ColumnHeaderIC";

        /// <summary>
        /// Bounds in device-independent pixels for the rendered item size. MinZoom and MaxZoom are
        /// derived from them, and MinItemSize is also the floor for ItemWidth and ItemHeight.
        /// </summary>
        private const double MinItemSize = 20;
        private const double MaxItemSize = 48;
        #endregion

        #region Fields
        private ScrollViewer? itemsScrollHost;
        /// <summary>
        /// Containers currently marked IsPreviewSelected during a drag, kept so the marks can be
        /// cleared before each new preview and in EndSelection.
        /// </summary>
        private List<GridItemPickerItem> previewSelectedItems = new();
        /// <summary>
        /// Set only while UpdateBindableSelectedItems writes BindableSelectedItems, so that the
        /// property-changed callback doesn't copy the list straight back into SelectedItems.
        /// </summary>
        private bool suspendSelectionUpdate;
        private object? lastActionItem;
        /// <summary>
        /// Data item (not container) that Shift-click ranges start from; set by single, toggle and
        /// right-click selection and picked lazily in MakeAnchorSelection when still null.
        /// </summary>
        private object? anchorItem;
        private ScrollViewer? columnHeaderScrollHost;
        private ScrollViewer? rowHeaderScrollHost;
        private ScrollBar? verticalScrollBar;
        private ScrollBar? horizontalScrollBar;
        /// <summary>
        /// Cached per-column and per-row flags where true means the column or row can be hidden;
        /// null means they must be recomputed, so item, source and dimension changes reset them to
        /// null.
        /// </summary>
        private List<bool>? emptyColumns;
        private List<bool>? emptyRows;
        /// <summary>
        /// Mouse-down position, used both for the drag-distance threshold and as the fixed corner
        /// of the selection rectangle.
        /// </summary>
        private Point selectionStartPosition;
        /// <summary>
        /// Container where the current press started; mouse-up and drag handling do nothing while
        /// it is null.
        /// </summary>
        private GridItemPickerItem? startItem;
        private SelectionAdorner? adorner;
        /// <summary>
        /// Remembers a ZoomToFit call that couldn't run yet, for example before the template or
        /// dimension is ready; ApplyFilter retries it once headers and filters are final.
        /// </summary>
        private bool zoomToFitRequested;
        #endregion

        #region Properties
        public bool IsDrawingSelection => (bool)GetValue(IsDrawingSelectionPropertyKey.DependencyProperty);

        /// <summary>
        /// Row and column headers and the dimension actually shown, which are the user values with
        /// hideable rows and columns removed when HideEmptyRowsAndColumns is on; only ApplyFilter
        /// writes them.
        /// </summary>
        public IList? EffectiveColumnHeaderItems
        {
            get => (IList?)GetValue(EffectiveColumnHeaderItemsProperty);
            protected set => SetValue(EffectiveColumnHeaderItemsPropertyKey, value);
        }

        public IList? EffectiveRowHeaderItems
        {
            get => (IList?)GetValue(EffectiveRowHeaderItemsProperty);
            protected set => SetValue(EffectiveRowHeaderItemsPropertyKey, value);
        }

        public DimensionSize? EffectiveDimension
        {
            get => (DimensionSize?)GetValue(EffectiveDimensionProperty);
            protected set => SetValue(EffectiveDimensionPropertyKey, value);
        }

        /// <summary>
        /// LengthConverter lets XAML give units such as "0.5in" or "12pt", which are converted to
        /// device-independent pixels.
        /// </summary>
        [TypeConverter(typeof(LengthConverter))]
        public double ItemWidth
        {
            get => (double)GetValue(ItemWidthProperty);
            set => SetValue(ItemWidthProperty, value);
        }

        [TypeConverter(typeof(LengthConverter))]
        public double ItemHeight
        {
            get => (double)GetValue(ItemHeightProperty);
            set => SetValue(ItemHeightProperty, value);
        }

        /// <summary>
        /// Two-way bindable copy of the selection; each entry must be a NamedItem because
        /// UpdateBindableSelectedItems casts every selected item to that type.
        /// </summary>
        public List<NamedItem>? BindableSelectedItems
        {
            get => (List<NamedItem>?)GetValue(BindableSelectedItemsProperty);
            set => SetValue(BindableSelectedItemsProperty, value);
        }

        public bool CanMultiselect
        {
            get => (bool)GetValue(CanMultiselectProperty);
            set => SetValue(CanMultiselectProperty, value);
        }

        /// <summary>
        /// Read-only mirror of SelectedItems.Count, refreshed on every selection change.
        /// </summary>
        public int SelectedItemsCount => (int)GetValue(SelectedItemsCountProperty);

        /// <summary>
        /// When left null, the coercion callbacks fill these with generated headers: numbers from 1
        /// for columns and letters from A for rows, sized by Dimension.
        /// </summary>
        public IList? ColumnHeaderItems
        {
            get => (IList?)GetValue(ColumnHeaderItemsProperty);
            set => SetValue(ColumnHeaderItemsProperty, value);
        }

        public IList? RowHeaderItems
        {
            get => (IList?)GetValue(RowHeaderItemsProperty);
            set => SetValue(RowHeaderItemsProperty, value);
        }

        public DimensionSize? Dimension
        {
            get => (DimensionSize?)GetValue(DimensionProperty);
            set => SetValue(DimensionProperty, value);
        }

        public DataTemplate? RowHeaderItemTemplate
        {
            get => (DataTemplate?)GetValue(RowHeaderItemTemplateProperty);
            set => SetValue(RowHeaderItemTemplateProperty, value);
        }

        public DataTemplate? ColumnHeaderItemTemplate
        {
            get => (DataTemplate?)GetValue(ColumnHeaderItemTemplateProperty);
            set => SetValue(ColumnHeaderItemTemplateProperty, value);
        }

        /// <summary>
        /// When true, leading and trailing columns and rows whose cells are all null are collapsed;
        /// empty ones between non-empty ones stay visible.
        /// </summary>
        public bool HideEmptyRowsAndColumns
        {
            get => (bool)GetValue(HideEmptyRowsAndColumnsProperty);
            set => SetValue(HideEmptyRowsAndColumnsProperty, value);
        }

        /// <summary>
        /// Zoom limits derived from the item size so that the smaller side of a rendered item stays
        /// between MinItemSize and MaxItemSize.
        /// </summary>
        public double MinZoom
        {
            get => (double)GetValue(MinZoomProperty);
            protected set => SetValue(MinZoomPropertyKey, value);
        }

        public double MaxZoom
        {
            get => (double)GetValue(MaxZoomProperty);
            protected set => SetValue(MaxZoomPropertyKey, value);
        }

        /// <summary>
        /// Scale factor for items; CoerceZoom keeps it inside [MinZoom, MaxZoom] whether it is set
        /// by binding, the mouse wheel or ZoomToFit.
        /// </summary>
        public double Zoom
        {
            get => (double)GetValue(ZoomProperty);
            set => SetValue(ZoomProperty, value);
        }

        /// <summary>
        /// Null makes ZoomToFit fit both directions; Horizontal fits only the width and Vertical
        /// only the height, so the other direction may need scrolling.
        /// </summary>
        public Orientation? ZoomToFitDirection
        {
            get => (Orientation?)GetValue(ZoomToFitDirectionProperty);
            set => SetValue(ZoomToFitDirectionProperty, value);
        }
        #endregion

        #region Template Parts
        /// <summary>
        /// Lets the automation peer and item containers reach the items ScrollViewer without doing
        /// the template lookup themselves.
        /// </summary>
        internal ScrollViewer? ScrollHost => itemsScrollHost;
        #endregion

        #region Ctor
        static GridItemPicker()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GridItemPicker), new FrameworkPropertyMetadata(typeof(GridItemPicker)));
        }

        /// <summary>
        /// The CanMultiselect callback doesn't run for the default value, so the base class flag is
        /// synced once here.
        /// </summary>
        public GridItemPicker()
        {
            CanSelectMultipleItems = CanMultiselect;
        }
        #endregion

        #region Events
        /// <summary>
        /// Reapplying a template detaches handlers from the old parts before attaching to the new
        /// ones, so events are never handled twice or kept alive on discarded parts. The two header
        /// scroll hosts need no handlers, because the scrollbar handlers drive them.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (verticalScrollBar != null)
            {
                verticalScrollBar.ValueChanged -= VerticalScrollBar_ValueChanged;
                verticalScrollBar = null;
            }

            if (GetTemplateChild(PART_VerticalScrollBar) is ScrollBar newVerticalScrollBar)
            {
                this.verticalScrollBar = newVerticalScrollBar;
                this.verticalScrollBar.ValueChanged += VerticalScrollBar_ValueChanged;
            }

            if (horizontalScrollBar != null)
            {
                horizontalScrollBar.ValueChanged -= HorizontalScrollBar_ValueChanged;
                horizontalScrollBar = null;
            }

            if (GetTemplateChild(PART_HorizontalScrollBar) is ScrollBar newHorizontalScrollBar)
            {
                this.horizontalScrollBar = newHorizontalScrollBar;
                this.horizontalScrollBar.ValueChanged += HorizontalScrollBar_ValueChanged;
            }

            if (itemsScrollHost != null)
            {
                itemsScrollHost.ScrollChanged -= ItemsScrollHost_ScrollChanged;
                itemsScrollHost = null;
            }

            if (GetTemplateChild(PART_ItemsScrollHost) is ScrollViewer newItemsScrollHost)
            {
                this.itemsScrollHost = newItemsScrollHost;
                newItemsScrollHost.ScrollChanged += ItemsScrollHost_ScrollChanged;
            }

            columnHeaderScrollHost = GetTemplateChild(PART_ColumnHeaderScrollHost) is ScrollViewer scrollViewer1 ? scrollViewer1 : null;
            rowHeaderScrollHost = GetTemplateChild(PART_RowHeaderScrollHost) is ScrollViewer scrollViewer2 ? scrollViewer2 : null;
        }

        /// <summary>
        /// Scales items so that the visible grid (EffectiveDimension, so hidden rows and columns
        /// don't count) fills the items viewport. Example: a 600×300 viewport with 12 columns and 8
        /// rows of 24×24 items gives zoomWidth 600/288 ≈ 2.08 and zoomHeight 300/192 ≈ 1.56. With
        /// no direction set, Zoom becomes 1.56, which CoerceZoom then clamps to the current limits.
        /// </summary>
        public void ZoomToFit()
        {
            // Without a scroll host or with an empty grid, the request is only recorded;
            // ApplyFilter runs it again after the next successful filter pass.
            if (itemsScrollHost == null || EffectiveDimension == null || EffectiveDimension.Rows == 0 || EffectiveDimension.Columns == 0)
            {
                zoomToFitRequested = true;
                return;
            }

            double availableWidth = itemsScrollHost.ActualWidth;
            double availableHeight = itemsScrollHost.ActualHeight;

            // size of the items at zoom=1
            double totalItemWidth = EffectiveDimension.Columns * ItemWidth;
            double totalItemHeight = EffectiveDimension.Rows * ItemHeight;

            // A host that hasn't been laid out yet reports zero size; the request flag stays set,
            // so a later ApplyFilter retries.
            if (availableWidth <= 0 || availableHeight <= 0 || totalItemWidth <= 0 || totalItemHeight <= 0)
            {
                return;
            }

            double zoomWidth = availableWidth / totalItemWidth;
            double zoomHeight = availableHeight / totalItemHeight;

            if (ZoomToFitDirection.HasValue)
            {
                Zoom = ZoomToFitDirection.Value == Orientation.Horizontal ? zoomWidth : zoomHeight;
            }
            else
            {
                Zoom = Math.Min(zoomWidth, zoomHeight);
            }

            zoomToFitRequested = false;
        }

        internal ItemsControl? GetRowHeaderItemHost()
        {
            return GetTemplateChild(PART_RowHeaderIC) as ItemsControl;
        }

        internal ItemsControl? GetColumnHeaderItemHost()
        {
            return GetTemplateChild(PART_ColumnHeaderIC) as ItemsControl;
        }

        /// <summary>
        /// Only records where a press began; whether it becomes a click or a drag is decided in
        /// OnMouseMove and on mouse-up.
        /// </summary>
        internal void NotifyGridItemMouseDown(GridItemPickerItem item, MouseButton mouseButton, Point position, bool isSelectable)
        {
            selectionStartPosition = position;
            startItem = item;
        }

        /// <summary>
        /// Called when a press ends on an item and by OnPreviewMouseLeftButtonUp with the item
        /// under a drag's end point. A drag always ends here as a block selection; otherwise the
        /// button and modifier keys choose single, toggle or range selection.
        /// </summary>
        internal void NotifyGridItemMouseUp(GridItemPickerItem item, MouseButton mouseButton, bool isSelectable)
        {
            if (startItem == null || item == null)
            {
                return;
            }

            // A drag finishes as a rectangle of cells from the press item to this item, replacing
            // the current selection, and then removes the preview and the adorner.
            if (IsDrawingSelection)
            {
                MakeBlockSelection(startItem, item);

                EndSelection();
                startItem = null;
                return;
            }

            if (!isSelectable)
            {
                return;
            }

            if (mouseButton == MouseButton.Left)
            {
                if (!CanMultiselect)
                {
                    MakeSingleSelection(item);
                    return;
                }

                // Checked first because HasFlag(Control) alone would also be true while Shift is
                // held; HasFlag on the combined value needs both keys to be down.
                if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control | ModifierKeys.Shift)) // Add range to selection
                {
                    MakeAnchorSelection(item, false);
                }
                else if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control)) // Toggle Selection
                {
                    MakeToggleSelection(item);
                }
                else if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift)) // Clear current and make range selection
                {
                    MakeAnchorSelection(item, true);
                }
                else // Single Selection if no modifier keys pressed
                {
                    MakeSingleSelection(item);
                }
            }
            else if (mouseButton == MouseButton.Right)
            {
                // A plain right-click keeps an existing multi-selection when it lands on a
                // selected item, so a context action can apply to all of it; on an unselected item
                // it selects just that item. Right-clicks with modifiers change nothing.
                if ((Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) == ModifierKeys.None)
                {
                    if (item.IsSelected)
                    {
                        UpdateAnchorAndActionItem(item);
                    }
                    else
                    {
                        MakeSingleSelection(item);
                    }
                }
            }

            startItem = null;
        }

        /// <summary>
        /// Space or Enter acts like a click on the focused item. Ctrl+A with no other modifier
        /// replaces the selection with every non-null item in one batched update.
        /// </summary>
        internal void NotifyListItemKeyPressed(GridItemPickerItem itemContainer, Key key)
        {
            if (key == Key.Space || key == Key.Enter)
            {
                if (CanMultiselect)
                {
                    MakeToggleSelection(itemContainer);
                }
                else
                {
                    MakeSingleSelection(itemContainer);
                }
            }
            else if (CanMultiselect && key == Key.A && Keyboard.Modifiers == ModifierKeys.Control)
            {
                BeginUpdateSelectedItems();
                SelectedItems.Clear();
                foreach (var item in Items)
                {
                    if (item != null)
                    {
                        SelectedItems.Add(item);
                    }
                }

                EndUpdateSelectedItems();
            }
        }

        /// <summary>
        /// Replaces the whole selection with the item behind this container inside one batched
        /// update, then focuses it and makes it the anchor for later Shift ranges.
        /// </summary>
        internal void MakeSingleSelection(GridItemPickerItem pickerItem)
        {
            if (ItemContainerGenerator.ItemFromContainer(pickerItem) is not object clickedItem)
            {
                return;
            }

            // Skips containers that belong to another items control, such as ones being reused or
            // removed.
            if (ItemsControlFromItemContainer(pickerItem) != this)
            {
                return;
            }

            try
            {
                BeginUpdateSelectedItems();

                SelectedItems.Clear();
                SelectedItems.Add(clickedItem);

                EndUpdateSelectedItems();
                pickerItem.Focus();

                UpdateAnchorAndActionItem(pickerItem);
            }
            catch
            {
                // Do nothing
            }
        }
        #endregion

        #region MouseEvents
        /// <summary>
        /// Every wheel notch changes Zoom by a fixed 0.05, whatever the size of the delta; for
        /// example 1.00 becomes 1.05 on one notch up. Handling the event stops the scroll viewer
        /// from scrolling at the same time.
        /// </summary>
        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            var step = 0.05;
            var delta = step * Math.Sign(e.Delta);

            Zoom += delta;

            e.Handled = true;
        }
        #endregion

        #region UIElementOverrides
        /// <summary>
        /// A new source invalidates the cached empty-row and empty-column flags before filtering
        /// again.
        /// </summary>
        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            emptyColumns = null;
            emptyRows = null;
            ApplyFilter();
        }

        /// <summary>
        /// Gives each container its grid cell from its index in the full Dimension, not the
        /// effective one. Example: with 12 columns, index 27 gets Row 2 and Column 3.
        /// </summary>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);

            var itemContainer = element as GridItemPickerItem;
            var index = ItemContainerGenerator.IndexFromContainer(element);

            if (Dimension != null)
            {
                itemContainer!.Column = index % Dimension.Columns;
                itemContainer.Row = index / Dimension.Columns;
            }
        }

        /// <summary>
        /// Items that already are GridItemPickerItem are used directly; any other item is wrapped
        /// in a new GridItemPickerItem container.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is GridItemPickerItem;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new GridItemPickerItem();
        }

        /// <summary>
        /// Runs after the base class has raised the event, so BindableSelectedItems and
        /// SelectedItemsCount follow every selection change, whatever caused it.
        /// </summary>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            UpdateBindableSelectedItems();
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new GridItemPickerAutomationPeer(this);
        }

        /// <summary>
        /// Copies BindableSelectedItems into SelectedItems. It is skipped while
        /// UpdateBindableSelectedItems is writing the bound list, and while there are no items to
        /// select from. Clearing first raises a selection change that rewrites
        /// BindableSelectedItems; the batched update keeps this to a single notification.
        /// </summary>
        protected virtual void OnBindableSelectedItemsChanged()
        {
            if (suspendSelectionUpdate || Items.Count == 0)
            {
                return;
            }

            BeginUpdateSelectedItems();

            // Firstly clear all Selected Items first. OnSelectionChanged event will update BindableSelectedItems as well.
            SelectedItems.Clear();

            // Then select bindable items if not null or empty.
            if (BindableSelectedItems != null && BindableSelectedItems.Count > 0)
            {
                if (CanMultiselect)
                {
                    foreach (NamedItem item in BindableSelectedItems)
                    {
                        SelectedItems.Add(item);
                    }
                }
                else
                {
                    // In single-selection mode only the first bound entry is used; the rest of the
                    // list is dropped once the selection is mirrored back.
                    SelectedItems.Add(BindableSelectedItems.First());
                }
            }

            EndUpdateSelectedItems();
        }

        /// <summary>
        /// An item change re-applies the bound selection to the new item set, drops the empty-cell
        /// caches that no longer match, and filters again.
        /// </summary>
        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);

            OnBindableSelectedItemsChanged(); // will call  UpdateBindableSelectedItems();
            emptyColumns = null;
            emptyRows = null;
            ApplyFilter();
        }

        /// <summary>
        /// While the left button is held after a press on an item, this decides whether the gesture
        /// is a drag. Moving past the system drag threshold switches on IsDrawingSelection, but
        /// only in multi-select mode. Holding exactly Alt cancels drag handling for that move.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && startItem is not null)
            {
                var modifierKey = Keyboard.Modifiers;

                if (modifierKey == ModifierKeys.Alt)
                {
                    return;
                }

                var mousPosition = e.GetPosition(this);

                if (CanMultiselect)
                {
                    if (Math.Abs(selectionStartPosition.X - mousPosition.X) > SystemParameters.MinimumHorizontalDragDistance ||
                          Math.Abs(selectionStartPosition.Y - mousPosition.Y) > SystemParameters.MinimumVerticalDragDistance)
                    {
                        SetValue(IsDrawingSelectionPropertyKey, true);
                    }
                }

                if (IsDrawingSelection)
                {
                    // The adorner is created once per drag on the items scroll host's adorner
                    // layer and removed again in EndSelection.
                    if (adorner == null)
                    {
                        var layer = AdornerLayer.GetAdornerLayer(itemsScrollHost);
                        adorner = new SelectionAdorner(this, selectionStartPosition);
                        layer.Add(adorner);
                    }

                    // Capturing the mouse keeps move and button-up events coming to this control
                    // even when the pointer leaves it during a drag.
                    CaptureMouse();
                    var currentPosition = e.GetPosition(this);

                    // Keeps the rectangle corner inside the visible part of the item grid, so the
                    // drawn rectangle never goes outside it.
                    var currentClampedPosition = ClampToGrid(currentPosition);

                    UpdateSelectionRect(selectionStartPosition, currentClampedPosition);
                }
            }
        }

        /// <summary>
        /// Ends a drag on release. Clamping with the safety margin keeps the hit-test point at
        /// least half an item inside the grid edges, so a release outside the grid still finds the
        /// nearest edge item. When no item is found, the drag is cancelled without changing the
        /// selection.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (IsDrawingSelection)
            {
                ReleaseMouseCapture();

                var clampedPosition = ClampToGrid(e.GetPosition(this), true);
                var endItem = TryFindItemAtPoint(clampedPosition);
                if (endItem == null)
                {
                    EndSelection();
                    startItem = null;
                    e.Handled = true;
                    return;
                }

                // Sent as a left click so that NotifyGridItemMouseUp, which still sees
                // IsDrawingSelection, makes the block selection.
                NotifyGridItemMouseUp(endItem!, MouseButton.Left, endItem?.Focusable ?? false);
                e.Handled = true;
            }
        }
        #endregion

        #region Selection logic
        /// <summary>
        /// The point is in this control's coordinates and is translated into the scroll host's
        /// space before hit-testing. The first visual whose TemplatedParent is a GridItemPickerItem
        /// ends the search, so any part of an item's template counts as a hit.
        /// </summary>
        private GridItemPickerItem? TryFindItemAtPoint(Point point)
        {
            var childPointToScrollViewer = TranslatePoint(point, itemsScrollHost);

            GridItemPickerItem? result = null;

            VisualTreeHelper.HitTest(itemsScrollHost, null, r =>
            {
                if (r.VisualHit is FrameworkElement fe && fe.TemplatedParent is GridItemPickerItem container)
                {
                    result = container;
                    return HitTestResultBehavior.Stop;
                }
                return HitTestResultBehavior.Continue;
            }, new PointHitTestParameters(childPointToScrollViewer));

            return result;
        }

        /// <summary>
        /// Moves the drawn rectangle to the unclamped-by-margin point but picks the preview block
        /// from a point pulled half an item inward. As a result, a pointer past the last column
        /// still previews up to that column.
        /// </summary>
        private void UpdateSelectionRect(Point start, Point current)
        {
            adorner!.Update(current);

            var clampedCurrent = ClampToGrid(current, true);
            var item = TryFindItemAtPoint(clampedCurrent);
            if (item != null)
            {
                MakeBlockPreviewSelection(startItem!, item);
            }
        }

        /// <summary>
        /// Clamps a point in this control's coordinates to the part of the item grid that is both
        /// laid out and visible in the scroll viewer. Without a margin, points inside are returned
        /// unchanged. With a margin, the allowed area shrinks by half a rendered item on each side.
        /// Example: visible rect Left 10, Right 310, ItemWidth 24, Zoom 1.5 gives an offset of 18,
        /// so X is clamped to [28, 292].
        /// </summary>
        private Point ClampToGrid(Point point, bool safetyMargin = false)
        {
            // Items-Host-Panel
            var panel = GetItemsHostPanel();
            Point panelPosition = panel.TranslatePoint(new Point(0, 0), this);
            // The panel's RenderSize is scaled by Zoom to get its on-screen size at the current
            // zoom.
            var itemsHostSize = new Size(panel.RenderSize.Width * Zoom, panel.RenderSize.Height * Zoom);

            // Scrollview
            Point hostPosition = itemsScrollHost!.TranslatePoint(new Point(0, 0), this);
            Size hostSize = itemsScrollHost.RenderSize;

            // Calculate area (in pixels) which will be used to create rectangle for block selection
            Rect itemsHostRect = new Rect(panelPosition, itemsHostSize);
            Rect hostRect = new Rect(hostPosition, hostSize);
            Rect rect = itemsHostRect;
            // Intersecting with the scroll host's rect cuts away the parts of the grid scrolled
            // out of view.
            rect.Intersect(hostRect);

            // if point is inside rect and we do not need safetymargin, then return point
            if (rect.Contains(point) && !safetyMargin)
            {
                return point;
            }

            // if point is not inside rect or we want a safetymargin return nearest smallest half item inside rect
            double offsetX = 0;
            double offsetY = 0;
            if (safetyMargin)
            {
                offsetX = (ItemWidth * Zoom) / 2;
                offsetY = (ItemHeight * Zoom) / 2;
            }

            var clampedPoint = new Point(Math.Clamp(point.X, rect.Left + offsetX, rect.Right - offsetX), Math.Clamp(point.Y, rect.Top + offsetY, rect.Bottom - offsetY));
            return clampedPoint;
        }

        /// <summary>
        /// The items panel is taken as the first visual child of the first ItemsPresenter found
        /// under the items scroll host.
        /// </summary>
        private Panel GetItemsHostPanel()
        {
            return (VisualTreeHelper.GetChild(FindVisualChild<ItemsPresenter>(itemsScrollHost!)!, 0) as Panel)!;
        }

        /// <summary>
        /// Depth-first search that returns the first descendant of type T, checking each child
        /// before that child's own subtree.
        /// </summary>
        private static T? FindVisualChild<T>(DependencyObject parent)
            where T : DependencyObject
        {
            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);

            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                if (child is T t)
                {
                    return t;
                }

                var result = FindVisualChild<T>(child);
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Clears every preview mark and removes the adorner. IsDrawingSelection is reset only when
        /// an adorner existed, which is when a drag was actually drawn.
        /// </summary>
        private void EndSelection()
        {
            foreach (var p in previewSelectedItems)
            {
                p.IsPreviewSelected = false;
            }
            previewSelectedItems.Clear();

            if (adorner != null)
            {
                AdornerLayer.GetAdornerLayer(this).Remove(adorner);
                adorner = null;
                SetValue(IsDrawingSelectionPropertyKey, false);
            }
        }
        #endregion

        #region DeclaredEvents

        #endregion

        #region PropertyChange
        /// <summary>
        /// Runs when either item size changes. Both zoom limits are derived from the smaller side:
        /// with 24×32 items, MinZoom = 20/24 ≈ 0.83 and MaxZoom = 48/24 = 2.
        /// </summary>
        private static void ItemSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as GridItemPicker;

            var minSize = Math.Min(control!.ItemWidth, control.ItemHeight);

            control.MinZoom = MinItemSize / minSize;
            control.MaxZoom = MaxItemSize / minSize;

            // The current Zoom is re-coerced against the new limits, so a zoom that is now out of
            // range is clamped right away.
            control.CoerceValue(ZoomProperty); // Workaround colerced value not being recolced if a larger item size is changed to a smaller after a higher zoom was already applied
        }

        /// <summary>
        /// Header lists and the hide flag both change the effective headers, so either one triggers
        /// a new filter pass.
        /// </summary>
        private static void HeaderDefinitionsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as GridItemPicker)!.ApplyFilter();
        }

        private static void BindableSelectedItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is GridItemPicker gridItemPicker)
            {
                gridItemPicker.OnBindableSelectedItemsChanged();
            }
        }

        /// <summary>
        /// Keeps the base MultiSelector flag in step with the public CanMultiselect property.
        /// </summary>
        private static void CanMultiSelectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as GridItemPicker)!.CanSelectMultipleItems = (d as GridItemPicker)!.CanMultiselect;
        }

        /// <summary>
        /// A new size regenerates the default headers (user-supplied non-null header lists are
        /// kept), drops the empty-cell caches and filters again.
        /// </summary>
        private static void DimensionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as GridItemPicker)!.CoerceValue(RowHeaderItemsProperty);
            (d as GridItemPicker)!.CoerceValue(ColumnHeaderItemsProperty);
            (d as GridItemPicker)!.emptyColumns = null;
            (d as GridItemPicker)!.emptyRows = null;
            (d as GridItemPicker)!.ApplyFilter();
        }
        #endregion

        #region Coerce
        /// <summary>
        /// Clamps Zoom to [MinZoom, MaxZoom] as they are at the time of coercion. Example: with
        /// limits 0.83 and 2, a requested 2.4 becomes 2 and 0.5 becomes 0.83.
        /// </summary>
        private static object? CoerceZoom(DependencyObject d, object baseValue)
        {
            // Coerce value is apparently always called also for Default values, how this generates a minzoom instead of the max zoom and won't ever coerce again
            var control = d as GridItemPicker;
            double zoom = (double)baseValue;

            if (zoom < control!.MinZoom)
            {
                return control.MinZoom;
            }
            else if (zoom > control.MaxZoom)
            {
                return control.MaxZoom;
            }

            return zoom;
        }

        /// <summary>
        /// Sizes below MinItemSize are raised to it; there is no upper bound here.
        /// </summary>
        private static object? CoerceItemSize(DependencyObject d, object baseValue)
        {
            if ((double)baseValue < MinItemSize)
            {
                return MinItemSize;
            }

            return baseValue;
        }

        /// <summary>
        /// A non-null list is used as given. Otherwise one letter label is generated per row, with
        /// 1 row when Dimension is null. For example, 3 rows give A, B, C.
        /// </summary>
        private static object? CoerceRowHeaderItems(DependencyObject d, object baseValue)
        {
            if (baseValue != null)
            {
                return baseValue;
            }

            var control = d as GridItemPicker;
            return Enumerable.Range(0, control!.Dimension?.Rows ?? 1).Select(RowToLetter).Cast<Object>().ToList();
        }

        /// <summary>
        /// Returns a 1×1 DimensionSize when the value isn't a DimensionSize or its Size is zero or
        /// less, so the grid always has a valid size to work with.
        /// </summary>
        private static object? CoerceDimension(DependencyObject d, object baseValue)
        {
            if (baseValue is not DimensionSize dimension || dimension.Size <= 0)
            {
                return new DimensionSize(1, 1); // if nothing or 0 was set, coerce to 1
            }

            return baseValue;
        }

        private static object? CoerceColumnHeaderItems(DependencyObject d, object baseValue)
        {
            if (baseValue != null)
            {
                return baseValue;
            }

            var control = d as GridItemPicker;
            // Generated column labels are the integers starting at 1; 4 columns give 1, 2, 3, 4.
            return Enumerable.Range(1, control!.Dimension?.Columns ?? 1).Cast<Object?>().ToList();
        }
        #endregion

        #region Converter
        /// <summary>
        /// Turns a zero-based row index into a spreadsheet-style label: 0 is A, 25 is Z, 26 is AA
        /// and 27 is AB. Negative rows give an empty string.
        /// </summary>
        private static string RowToLetter(int row)
        {
            const int charOffset = 26;
            string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";

            if (row < 0)
            {
                return string.Empty;
            }

            string result = string.Empty;
            do
            {
                int remainder = row % charOffset;
                char character = chars[remainder];
                result = character + result;

                row /= charOffset;
                // The decrement after each division makes the letters one-based per position. For
                // 26: the remainder 0 gives A and row becomes 1-1 = 0, then the remainder 0 gives
                // another A and row becomes -1, ending with "AA".
                row--;
            } while (row >= 0);

            return result;
        }
        #endregion

        #region private
        /// <summary>
        /// Keeps the external scrollbars in step with the items viewer: they are shown only when
        /// the content overflows, and their Value follows the viewer's offsets. Setting Value
        /// raises the ValueChanged handlers, which scroll both viewers to the offset the items
        /// viewer already has.
        /// </summary>
        private void ItemsScrollHost_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            var verticalVisibility = NeedsScrollingVertically() ? Visibility.Visible : Visibility.Collapsed;
            var horizontalVisibility = NeedsScrollingHorizontally() ? Visibility.Visible : Visibility.Collapsed;

            if (verticalScrollBar != null && verticalScrollBar.Visibility != verticalVisibility)
            {
                verticalScrollBar.Visibility = verticalVisibility;
            }

            if (horizontalScrollBar != null && horizontalScrollBar.Visibility != horizontalVisibility)
            {
                horizontalScrollBar.Visibility = horizontalVisibility;
            }

            verticalScrollBar!.Value = itemsScrollHost!.VerticalOffset;
            horizontalScrollBar!.Value = itemsScrollHost.HorizontalOffset;
        }

        /// <summary>
        /// The horizontal bar's height, when that bar is visible, is taken off the extent before
        /// comparing. Example: extent 500, bar 17 and viewport 490 give 483, which is not more than
        /// 490, so no vertical scrolling is needed.
        /// </summary>
        private bool NeedsScrollingVertically()
        {
            double horizontalScrollBarOffset = horizontalScrollBar?.Visibility == Visibility.Visible ? SystemParameters.HorizontalScrollBarHeight : 0;
            return (itemsScrollHost?.ExtentHeight - horizontalScrollBarOffset) > itemsScrollHost?.ViewportHeight;
        }

        private bool NeedsScrollingHorizontally()
        {
            var verticalScrollBarOffset = verticalScrollBar?.Visibility == Visibility.Visible ? SystemParameters.VerticalScrollBarWidth : 0;
            return (itemsScrollHost?.ExtentWidth - verticalScrollBarOffset) > itemsScrollHost?.ViewportWidth;
        }

        /// <summary>
        /// A scrollbar move scrolls the items and the matching header viewer together, so the
        /// headers stay aligned with the cells; nothing scrolls unless both viewers exist.
        /// </summary>
        private void VerticalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (rowHeaderScrollHost != null && itemsScrollHost != null)
            {
                itemsScrollHost.ScrollToVerticalOffset(verticalScrollBar!.Value);
                rowHeaderScrollHost.ScrollToVerticalOffset(verticalScrollBar.Value);
            }
        }

        private void HorizontalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (columnHeaderScrollHost != null && itemsScrollHost != null)
            {
                itemsScrollHost.ScrollToHorizontalOffset(horizontalScrollBar!.Value);
                columnHeaderScrollHost.ScrollToHorizontalOffset(horizontalScrollBar.Value);
            }
        }

        /// <summary>
        /// Rebuilds the effective headers and dimension and shows or collapses each container. This
        /// needs realized containers, so while generation is still running it only subscribes to
        /// StatusChanged, and that handler calls it again. Removing the handler before adding it
        /// keeps at most one subscription.
        /// </summary>
        private void ApplyFilter()
        {
            if (ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
            {
                ItemContainerGenerator.StatusChanged -= ItemContainerGenerator_StatusChanged;
                ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;
                return;
            }

            // Once containers exist, the handler is no longer needed.
            ItemContainerGenerator.StatusChanged -= ItemContainerGenerator_StatusChanged;

            bool hide = HideEmptyRowsAndColumns;

            // initialize heades defined by user
            if (Dimension == null || Items == null || Items.Count == 0)
            {
                // With no size or no items, the user values are copied through unchanged. The
                // reference and value checks avoid setting a property to the value it already has.
                if (EffectiveDimension != Dimension)
                {
                    EffectiveDimension = Dimension;
                }

                if (!object.ReferenceEquals(EffectiveRowHeaderItems, RowHeaderItems))
                {
                    EffectiveRowHeaderItems = RowHeaderItems;
                }

                if (!object.ReferenceEquals(EffectiveColumnHeaderItems, ColumnHeaderItems))
                {
                    EffectiveColumnHeaderItems = ColumnHeaderItems;
                }
                return;
            }

            var currentRowHeader = RowHeaderItems!;
            var currentColumnHeader = ColumnHeaderItems!;

            if (hide)
            {
                // The cached flags are reused unless they are missing or their counts no longer
                // match the header counts.
                if (emptyColumns == null || emptyRows == null || currentColumnHeader.Count != emptyColumns.Count || currentRowHeader.Count != emptyRows.Count)
                {
                    emptyColumns = GetEmptyColumnsIndizes(Dimension);
                    emptyRows = GetEmptyRowIndizes(Dimension);
                }

                // The effective size counts only the columns and rows that stay visible. Example:
                // column flags [T, F, F, F, T] give 3 columns.
                var columns = emptyColumns.Where(c => !c).Count();
                var rows = emptyRows.Where(r => !r).Count();

                EffectiveDimension = new DimensionSize(columns, rows);
                // Headers are filtered by position, and headers beyond the flag list are dropped,
                // so header i always goes with column or row i.
                EffectiveRowHeaderItems = currentRowHeader.Cast<Object>().Where((rh, i) => i < emptyRows.Count && !emptyRows[i]).ToList();
                EffectiveColumnHeaderItems = currentColumnHeader.Cast<Object>().Where((ch, i) => i < emptyColumns.Count && !emptyColumns[i]).ToList();
            }
            else
            {
                EffectiveDimension = Dimension;
                EffectiveColumnHeaderItems = currentColumnHeader;
                EffectiveRowHeaderItems = currentRowHeader;
            }

            // Row and column come from the full Dimension, so hidden cells keep their original
            // positions. Containers that aren't realized are skipped.
            for (var i = 0; i < Items.Count; i++)
            {
                var row = GetRowByIndex(i);
                var column = GetColumnByIndex(i);

                // Flags are only looked up when the cell's row or column is inside the flag list,
                // for the case where the item count doesn't match the grid size.
                var hideColumn = emptyColumns != null && column < emptyColumns.Count; // Prevents exception if the Items do not match the header size
                var hideRow = emptyRows != null && row < emptyRows.Count;

                var container = ItemContainerGenerator.ContainerFromIndex(i) as GridItemPickerItem;
                // A cell is collapsed when its column or its row is flagged; all other realized
                // containers are made visible again, which undoes an earlier hide.
                if (container != null && hide)
                {
                    if ((hideColumn && emptyColumns![column]) || (hideRow && emptyRows![row]))
                    {
                        container.Visibility = Visibility.Collapsed;
                        continue;
                    }
                }

                if (container != null)
                {
                    container.Visibility = Visibility.Visible;
                }
            }

            // Apply zoom after finalizing headers and filters
            if (zoomToFitRequested)
            {
                // A ZoomToFit request from before is retried now that the effective dimension is
                // final.
                ZoomToFit();
            }

            InvalidateArrange();
        }

        /// <summary>
        /// Generator status changes retry the filter; ApplyFilter unsubscribes this handler once
        /// containers are generated.
        /// </summary>
        private void ItemContainerGenerator_StatusChanged(object? sender, EventArgs e)
        {
            ApplyFilter();
        }

        /// <summary>
        /// Flags each column true when every cell in it is null. Cells beyond the end of Items
        /// count as empty, because the inner loop stops there without clearing the flag.
        /// </summary>
        private List<bool> GetEmptyColumnsIndizes(DimensionSize size)
        {
            List<bool> columns = Enumerable.Repeat(true, size.Columns).ToList();

            for (int column = 0; column < size.Columns; column++)
            {
                bool settableEntireColumn = true;
                for (int row = 0; row < size.Rows; row++)
                {
                    var index = row * size.Columns + column;

                    if (index >= Items.Count)
                    {
                        break;
                    }
                    if (Items[index] != null)
                    {
                        settableEntireColumn = false;
                        break;
                    }
                }

                columns[column] = settableEntireColumn;
            }

            // we never filter columns between settable columns
            var firstFalse = columns.IndexOf(false);
            // When every column is empty, IndexOf and LastIndexOf both return -1 and the loop
            // below doesn't run, so all columns stay hideable and the effective column count is 0.
            var lastFalse = columns.LastIndexOf(false);

            // Only leading and trailing empty runs stay hideable. Example: [T, F, T, F, T] becomes
            // [T, F, F, F, T].
            for (int column = firstFalse + 1; column < lastFalse; column++)
            {
                columns[column] = false;
            }

            return columns;
        }

        /// <summary>
        /// Same rule as for columns, applied to rows: a row is hideable when all its cells are null
        /// or past the end of Items, and only leading and trailing runs of such rows stay hideable.
        /// </summary>
        private List<bool> GetEmptyRowIndizes(DimensionSize size)
        {
            List<bool> rows = Enumerable.Repeat(true, size.Rows).ToList();

            for (int row = 0; row < size.Rows; row++)
            {
                bool settableEntireRow = true;
                for (int column = 0; column < size.Columns; column++)
                {
                    var index = row * size.Columns + column;

                    if (index >= Items.Count)
                    {
                        break;
                    }
                    if (Items[index] != null)
                    {
                        settableEntireRow = false;
                        break;
                    }
                }

                rows[row] = settableEntireRow;
            }

            // we never filter rows between settable rows
            var firstFalse = rows.IndexOf(false);
            var lastFalse = rows.LastIndexOf(false);

            for (int row = firstFalse + 1; row < lastFalse; row++)
            {
                rows[row] = false;
            }

            return rows;
        }

        /// <summary>
        /// Index-to-cell math always uses the full Dimension. Example: with 12 columns, index 27 is
        /// row 2, column 3, and row 2, column 3 maps back to 27.
        /// </summary>
        private int GetRowByIndex(int index)
        {
            return index / Dimension!.Columns;
        }

        private int GetColumnByIndex(int index)
        {
            return index % Dimension!.Columns;
        }

        private int GetIndexByCoordinate(int row, int column)
        {
            return row * Dimension!.Columns + column;
        }

        /// <summary>
        /// Collects the containers for one row's contiguous index range. For example, with 12
        /// columns, row 2 covers indices 24 to 35.
        /// </summary>
        private List<GridItemPickerItem> GetAllItemsForRow(int row)
        {
            var rowItems = new List<GridItemPickerItem>(Dimension!.Columns);
            var rowStart = row * Dimension.Columns;
            var rowEnd = rowStart + Dimension.Columns;

            for (int i = rowStart; i < rowEnd; i++)
            {
                rowItems.Add((ItemContainerGenerator.ContainerFromIndex(i) as GridItemPickerItem)!);
            }

            return rowItems;
        }

        private List<GridItemPickerItem> GetAllItemsForColumn(int column)
        {
            var columnItems = new List<GridItemPickerItem>(Dimension!.Rows);

            var columnStart = column;
            var columnEnd = column + (Dimension.Rows * (Dimension.Columns - 1));

            for (int i = columnStart; i < columnEnd; i++)
            {
                columnItems.Add((ItemContainerGenerator.ContainerFromIndex(i) as GridItemPickerItem)!);
            }

            return columnItems;
        }

        /// <summary>
        /// Adds the item if its container isn't selected and removes it otherwise, without a
        /// batched update, then makes it the new anchor.
        /// </summary>
        private void MakeToggleSelection(GridItemPickerItem actionItem)
        {
            var addToSelection = !actionItem.IsSelected;

            var currentListItem = ItemContainerGenerator.ItemFromContainer(actionItem);

            // A container with no item behind it in the generator is ignored.
            if (currentListItem == null)
            {
                return;
            }

            if (addToSelection)
            {
                SelectedItems.Add(currentListItem);
            }
            else
            {
                SelectedItems.Remove(currentListItem);
            }

            UpdateAnchorAndActionItem(actionItem);
        }

        /// <summary>
        /// Gets bounds of block from first and last container
        /// </summary>
        /// <param name="firstItem"></param>
        /// <param name="lastItem"></param>
        /// <returns>block bounds in row/col index: minRow, maxRow, minColumn, maxColumn</returns>
        private (int minRow, int maxRow, int minColumn, int maxColumn) GetBlockBounds(GridItemPickerItem firstItem, GridItemPickerItem lastItem)
        {
            int firstIndex = ItemContainerGenerator.IndexFromContainer(firstItem);
            int lastIndex = ItemContainerGenerator.IndexFromContainer(lastItem);

            int firstColumn = GetColumnByIndex(firstIndex);
            int firstRow = GetRowByIndex(firstIndex);

            int lastColumn = GetColumnByIndex(lastIndex);
            int lastRow = GetRowByIndex(lastIndex);

            // Example with 12 columns: first index 14 (row 1, column 2) and last index 3 (row 0,
            // column 3) give rows 0 to 1 and columns 2 to 3, whichever corner the drag started
            // from.
            int minRow = Math.Min(firstRow, lastRow);
            int maxRow = Math.Max(firstRow, lastRow);
            int minColumn = Math.Min(firstColumn, lastColumn);
            int maxColumn = Math.Max(firstColumn, lastColumn);

            return (minRow, maxRow, minColumn, maxColumn);
        }

        /// <summary>
        /// Replaces the previous preview marks with marks on every realized container in the block.
        /// It is called on each drag move, so the preview shrinks as well as grows.
        /// </summary>
        private void MakeBlockPreviewSelection(GridItemPickerItem firstItem, GridItemPickerItem secondItem)
        {
            var indexes = GetBlockSelection(firstItem, secondItem);
            if (previewSelectedItems.Count > 0)
            {
                foreach (var i in previewSelectedItems)
                {
                    i.IsPreviewSelected = false;
                }
                previewSelectedItems.Clear();
            }

            foreach (var i in indexes)
            {
                var c = ItemContainerGenerator.ContainerFromIndex(i) as GridItemPickerItem;
                if (c != null)
                {
                    c.IsPreviewSelected = true;
                    previewSelectedItems.Add(c);
                }
            }
        }

        /// <summary>
        /// Yields indices row by row across the block. For rows 0 to 1 and columns 2 to 3 with 12
        /// columns, that is 2, 3, 14, 15. The sequence is lazy and evaluated by whoever iterates
        /// it.
        /// </summary>
        private IEnumerable<int> GetBlockSelection(GridItemPickerItem firstItem, GridItemPickerItem secondItem)
        {
            var (minRow, maxRow, minColumn, maxColumn) = GetBlockBounds(firstItem, secondItem);

            for (int row = minRow; row <= maxRow; row++)
            {
                for (int col = minColumn; col <= maxColumn; col++)
                {
                    yield return GetIndexByCoordinate(row, col);
                }
            }
        }

        /// <summary>
        /// Replaces the selection with the block's non-null items in a single batched update; empty
        /// cells in the rectangle are skipped.
        /// </summary>
        private void MakeBlockSelection(GridItemPickerItem firstItem, GridItemPickerItem secondItem)
        {
            var indexes = GetBlockSelection(firstItem, secondItem);

            BeginUpdateSelectedItems();
            SelectedItems.Clear();

            foreach (var i in indexes)
            {
                var content = Items[i];
                if (content != null)
                {
                    SelectedItems.Add(content);
                }
            }

            EndUpdateSelectedItems();
        }

        /// <summary>
        /// Selects the contiguous index range between the anchor and the clicked item. This range
        /// follows list order, so it wraps across rows and is not a rectangle. Example: anchor
        /// index 5 and action index 14 select items 5 to 14. With clearCurrent false (Ctrl+Shift),
        /// the range is added to the current selection.
        /// </summary>
        private void MakeAnchorSelection(GridItemPickerItem actionItem, bool clearCurrent)
        {
            // Without an anchor, the most recently added selected item is used, or the first item
            // when nothing is selected; a null result, such as an empty first cell, cancels the
            // range.
            if (anchorItem == null)
            {
                if (SelectedItems.Count > 0)
                {
                    var selectedItem = SelectedItems[SelectedItems.Count - 1];
                    this.anchorItem = selectedItem!;
                }
                else // If there aren't any selected items, position the anchor selection to the first item 
                {
                    anchorItem = Items[0];
                }

                if (anchorItem == null)
                {
                    return;
                }
            }

            var actionItemIndex = this.ItemContainerGenerator.IndexFromContainer(actionItem);
            var anchorItemIndex = this.ItemContainerGenerator.IndexFromContainer(this.ItemContainerGenerator.ContainerFromItem(this.anchorItem));

            // The two indices are swapped when needed so the loop always runs upward, whichever
            // side the anchor is on.
            if (actionItemIndex > anchorItemIndex)
            {
                var tmp = actionItemIndex;
                actionItemIndex = anchorItemIndex;
                anchorItemIndex = tmp;
            }

            if (!IsUpdatingSelectedItems)
            {
                BeginUpdateSelectedItems();
            }

            try
            {
                if (clearCurrent)
                {
                    SelectedItems.Clear();
                }

                // Null entries, which are empty cells, are skipped inside the range.
                for (int i = actionItemIndex; i <= anchorItemIndex; i++)
                {
                    if (Items[i] != null)
                    {
                        SelectedItems.Add(Items[i]);
                    }
                }
            }
            finally
            {
                if (IsUpdatingSelectedItems)
                {
                    EndUpdateSelectedItems();
                }
            }

            this.lastActionItem = actionItem;
        }

        /// <summary>
        /// Stores the data item behind the container, so the anchor remains valid when the
        /// container is reused.
        /// </summary>
        private void UpdateAnchorAndActionItem(GridItemPickerItem item)
        {
            if (item == null)
            {
                anchorItem = null;
                lastActionItem = null;
                return;
            }

            anchorItem = ItemContainerGenerator.ItemFromContainer(item);
            lastActionItem = ItemContainerGenerator.ItemFromContainer(item);
        }

        /// <summary>
        /// Pushes the selection out to SelectedItemsCount and BindableSelectedItems. When the bound
        /// list already has the same count and contains every entry, it is left alone, so bindings
        /// don't get a needless new list.
        /// </summary>
        private void UpdateBindableSelectedItems()
        {
            SetValue(SelectedItemsCountPropertyKey, SelectedItems.Count);

            // Workaround for Count and Items not matching
            if (BindableSelectedItems?.Count == SelectedItems.Count)
            {
                if (BindableSelectedItems.All(SelectedItems.Contains))
                {
                    return;
                }
            }

            // The flag makes the property-changed callback return early, so writing the list
            // doesn't feed back into SelectedItems.
            suspendSelectionUpdate = true;
            BindableSelectedItems = [.. SelectedItems.Cast<NamedItem>()];
            suspendSelectionUpdate = false;
        }
        #endregion

        #region DependencyProperties
        /// <summary>
        /// It is possible that the binding of SelectedItem is not done correctly in the grid. This results in a core dump when the dependency property is accessed.
        /// For this reason, <see cref="SelectedItem"/> is allowed to be null. To prevent nested code due to null checks, the following property is used.
        /// </summary>
        public static readonly DependencyProperty BindableSelectedItemsProperty = DependencyProperty.Register(
            nameof(BindableSelectedItems), typeof(List<NamedItem>), typeof(GridItemPicker), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.AffectsRender, BindableSelectedItemsChanged));

        /// <summary>
        /// Defaults to true; the callback copies each change to the base class's
        /// CanSelectMultipleItems.
        /// </summary>
        public static readonly DependencyProperty CanMultiselectProperty = DependencyProperty.Register(
                nameof(CanMultiselect), typeof(bool), typeof(GridItemPicker), new PropertyMetadata(true, CanMultiSelectChanged));
        #endregion

        #region CLR-DependencyProperties
        private static readonly DependencyPropertyKey SelectedItemsCountPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(SelectedItemsCount), typeof(int), typeof(GridItemPicker), new PropertyMetadata(0));
        public static readonly DependencyProperty SelectedItemsCountProperty = SelectedItemsCountPropertyKey.DependencyProperty;

        /// <summary>
        /// Default 24 for both sides, which with the item size constants gives a zoom range of
        /// 20/24 to 48/24 once a size change has run ItemSizeChanged.
        /// </summary>
        public static readonly DependencyProperty ItemWidthProperty = DependencyProperty.Register(
            nameof(ItemWidth), typeof(double), typeof(GridItemPicker), new FrameworkPropertyMetadata(24.0, FrameworkPropertyMetadataOptions.AffectsArrange, ItemSizeChanged, CoerceItemSize));

        public static readonly DependencyProperty ItemHeightProperty = DependencyProperty.Register(
            nameof(ItemHeight), typeof(double), typeof(GridItemPicker), new FrameworkPropertyMetadata(24.0, FrameworkPropertyMetadataOptions.AffectsArrange, ItemSizeChanged, CoerceItemSize));

        private static readonly DependencyPropertyKey EffectiveDimensionPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(EffectiveDimension), typeof(DimensionSize), typeof(GridItemPicker), new PropertyMetadata(null));
        public static readonly DependencyProperty EffectiveDimensionProperty = EffectiveDimensionPropertyKey.DependencyProperty;

        private static readonly DependencyPropertyKey EffectiveRowHeaderItemsPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(EffectiveRowHeaderItems), typeof(IList), typeof(GridItemPicker), new PropertyMetadata(null));
        public static readonly DependencyProperty EffectiveRowHeaderItemsProperty = EffectiveRowHeaderItemsPropertyKey.DependencyProperty;

        private static readonly DependencyPropertyKey EffectiveColumnHeaderItemsPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(EffectiveColumnHeaderItems), typeof(IList), typeof(GridItemPicker), new PropertyMetadata(null));
        public static readonly DependencyProperty EffectiveColumnHeaderItemsProperty = EffectiveColumnHeaderItemsPropertyKey.DependencyProperty;

        /// <summary>
        /// Both header properties are coerced to generated lists when null, and changing them
        /// triggers ApplyFilter.
        /// </summary>
        public static readonly DependencyProperty ColumnHeaderItemsProperty = DependencyProperty.Register(
            nameof(ColumnHeaderItems), typeof(IList), typeof(GridItemPicker),
            new PropertyMetadata(null, HeaderDefinitionsChanged, CoerceColumnHeaderItems));

        public static readonly DependencyProperty RowHeaderItemsProperty = DependencyProperty.Register(
            nameof(RowHeaderItems), typeof(IList), typeof(GridItemPicker), new PropertyMetadata(null, HeaderDefinitionsChanged, CoerceRowHeaderItems));

        public static readonly DependencyProperty ColumnHeaderItemTemplateProperty = DependencyProperty.Register(
            nameof(ColumnHeaderItemTemplate), typeof(DataTemplate), typeof(GridItemPicker), new PropertyMetadata(null));

        public static readonly DependencyProperty RowHeaderItemTemplateProperty = DependencyProperty.Register(
            nameof(RowHeaderItemTemplate), typeof(DataTemplate), typeof(GridItemPicker), new PropertyMetadata(null));

        public static readonly DependencyProperty HideEmptyRowsAndColumnsProperty = DependencyProperty.Register(
            nameof(HideEmptyRowsAndColumns), typeof(bool), typeof(GridItemPicker), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsArrange, HeaderDefinitionsChanged));

        /// <summary>
        /// Coerced to at least a 1×1 size; a change regenerates the default headers and runs
        /// ApplyFilter.
        /// </summary>
        public static readonly DependencyProperty DimensionProperty = DependencyProperty.Register(
            nameof(Dimension), typeof(DimensionSize), typeof(GridItemPicker), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsArrange, DimensionChanged, CoerceDimension));

        /// <summary>
        /// Starting limits of 0.66 and 2.0 apply until an item size change recomputes them.
        /// </summary>
        private static readonly DependencyPropertyKey MinZoomPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(MinZoomProperty), typeof(double), typeof(GridItemPicker), new PropertyMetadata(0.66, null));
        public static readonly DependencyProperty MinZoomProperty = MinZoomPropertyKey.DependencyProperty;

        private static readonly DependencyPropertyKey MaxZoomPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(MaxZoomProperty), typeof(double), typeof(GridItemPicker), new PropertyMetadata(2.0, null));
        public static readonly DependencyProperty MaxZoomProperty = MaxZoomPropertyKey.DependencyProperty;

        /// <summary>
        /// Binds two-way by default so that wheel and fit changes flow back to a bound view model.
        /// </summary>
        public static readonly DependencyProperty ZoomProperty = DependencyProperty.Register(
            nameof(Zoom), typeof(double), typeof(GridItemPicker), new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, null, CoerceZoom));

        internal static readonly DependencyPropertyKey IsDrawingSelectionPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(IsDrawingSelection), typeof(bool), typeof(GridItemPicker), new FrameworkPropertyMetadata());

        /// <summary>
        /// Null by default, which makes ZoomToFit fit both directions.
        /// </summary>
        public static readonly DependencyProperty ZoomToFitDirectionProperty = DependencyProperty.Register(
            nameof(ZoomToFitDirection), typeof(Orientation?), typeof(GridItemPicker), new PropertyMetadata(null));
        #endregion
    }
}
