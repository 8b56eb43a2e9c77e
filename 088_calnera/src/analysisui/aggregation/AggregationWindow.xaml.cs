// using calnera.analysiscore.aimodelsupport; (no such namespace; nothing of it is used here)
// using calnera.analysisui.events; (no such namespace; nothing of it is used here)
// using calnera.analysisui.explorer; (no such namespace; nothing of it is used here)
using calnera.analysisui.preferences;
// using calnera.core.log; (no such namespace; nothing of it is used here)
// using calnera.core.utilities; (no such namespace; nothing of it is used here)
using calnera.objectstore.features;
using calnera.objectstore.features.aggregation;
using calnera.objectstore.features.aggregation.columnTypes;
using BrowserControls;
using static calnera.BrowserUI;
// using CoreManagerUI; (no such namespace; nothing of it is used here)
// using Microsoft.Xaml.Behaviors.Core; (nothing of it is used here)
using Newtonsoft.Json;
// using TeltaTec.Assembly.Loading; (no such namespace; nothing of it is used here)
// using TeltaTec.windowing; (no such namespace; nothing of it is used here)
using Syncfusion.Data;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.UI.Xaml.Grid.Helpers;
using Syncfusion.UI.Xaml.ScrollAxis;
using System;
using System.Collections.Generic;
using System.Data;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;
using Vision.Wpf.Controls;

namespace calnera.analysisui.aggregation {
    public partial class AggregationWindow : VisionWindow {


        #region -- fields & constants --

        /// <summary>
        /// Starts as false, so a new window is unpinned. The constructor, the pin button and
        /// AdaptToSettings all read or flip this flag, and each change goes through SetPinState or
        /// UpdateUIToPinState so the UI matches it.
        /// </summary>
        private bool isPinned;

        #endregion

        /// <summary>
        /// The order matters: the index constants below assume Well at position 2 and Field at
        /// position 3, and every Skip(FixedColumnCount) treats the first four grid columns as these
        /// fixed ones.
        /// </summary>
        internal static readonly string[] FixedColumnNames = ["RowType", "RowData", "Well", "Field"];
        public static readonly int FixedColumnCount = FixedColumnNames.Length;
        /// <summary>
        /// Minimum width applied to every column when column state is saved or restored, so no
        /// column can be shrunk below 50 pixels afterwards.
        /// </summary>
        private int columnMinWidht = 50;

        private const int m_wellColumn_Index = 2;
        private const int m_fieldColumn_Index = 3;

        #region -- private methods --

        /// <summary>
        /// Pixel width always kept for the left column; the right column's MaxWidth is the total
        /// width minus this value.
        /// </summary>
        private const int MinWidth_LeftColum = 190;

        /// <summary>
        /// In-memory column state (name, width, hidden flag). SaveColumnState fills it from the
        /// grid, RestoreColumnState applies it back, and GetSettings copies it out for persistence.
        /// </summary>
        private List<AggregationColumnProps> columnProps = new();

        #endregion

        #region -- ctor  --
        /// <summary>
        /// Only the pin visuals are set here; the window is not added to or removed from the tool
        /// windows until SetPinState runs.
        /// </summary>
        public AggregationWindow() {
            InitializeComponent();
            UpdateUIToPinState();
        }

        #endregion

        #region -- temporary wrappers -- 
        /// <summary>
        /// Returns null when DataContext is missing or of another type; callers then either return
        /// early or treat the level as not well level.
        /// </summary>
        private AggregationViewModel? GetViewModel() {
            return DataContext as AggregationViewModel;
        }

        #endregion

        private void DataGrid_SelectionChanged(object sender, GridSelectionChangedEventArgs e) {
            // The +1 turns the selected record index into a grid row index that also counts the
            // header row, so the selected record is scrolled into view.
            dataGrid?.ScrollInView(new RowColumnIndex(dataGrid.SelectedIndex + 1, -1));
        }

        // restrict selected column from being dragged
        private void DataGrid_QueryColumnDragging(object sender, QueryColumnDraggingEventArgs e) {
            // Without a view model the level cannot be checked, so the drag is left as the grid
            // decides.
            var viewModel = GetViewModel();

            if (viewModel == null) {
                return;
            }

            // A drag that starts on any of the four fixed columns is cancelled.
            if (e.From < FixedColumnCount) {
                e.Cancel = true;
            }
            // The lowest drop index allowed depends on the level. At well level nothing may go
            // before Well (index 2); otherwise nothing may go before Field (index 3). For example,
            // at field level a drop at index 2 is cancelled.
            var minIdx = viewModel.SelectedWellPlateDescriptor.Level == WellPlateLevel.Well
                ? m_wellColumn_Index
                : m_fieldColumn_Index;
            if (e.To != -1 && e.To < minIdx) {
                e.Cancel = true;
                return;
            }
            // Only the final drop changes the order; e.To of -1 means there is no valid target.
            if (e.Reason == QueryColumnDraggingReason.Dropped) {
                // hard reorder columns
                if (e.To == -1) {
                    return;
                }

                var columns = dataGrid.Columns;
                // needed to prevent the UI from showing the columns in wrong order
                if (e.To == 2) {
                    // Example: after a drop at index 2, the column now at index 3 is moved to
                    // index 4.
                    var col = columns[3];
                    columns.RemoveAt(3);
                    columns.Insert(4, col);
                }
                dataGrid.Columns = columns;
                // The new order lists only the feature columns after the four fixed ones, by
                // mapping name. It goes to the view model's TryReorderColumns callback when one is
                // set.
                var newOrder = new List<string>();
                foreach (var column in dataGrid.Columns.Skip(FixedColumnCount)) {
                    newOrder.Add(column.MappingName);
                }
                viewModel.TryReorderColumns?.Invoke(newOrder);
            }
        }

        private void OnGridSizeChanged(object sender, System.Windows.SizeChangedEventArgs e) {
            // Example: a grid 800 pixels wide limits the right column to 610 pixels. Math.Max
            // keeps the limit at 0 when the grid is narrower than 190 pixels.
            GridColRight.MaxWidth = Math.Max(0, e.NewSize.Width - MinWidth_LeftColum);
        }

        #region -- setting restore and set methods --
        internal void AdaptToSettings(calnera.analysisui.preferences.AggregationWindowSettings settings) {
            // SetPinState is called only when the pin state actually changes, so the window is not
            // added or removed as a tool window again.
            if (isPinned != settings.IsPinned) {
                isPinned = settings.IsPinned;
                SetPinState();
            }

            var gridWidth = GridColLeft.ActualWidth + GridColRight.ActualWidth;
            // SplitterPosition is the left column's share of the width. Example: 0.3 on a
            // 1000-pixel grid gives the right column 700 pixels.
            GridColRight.Width = new GridLength((1d - settings.SplitterPosition) * gridWidth, GridUnitType.Pixel);
            GridColRight.MaxWidth = Math.Max(0, gridWidth - MinWidth_LeftColum);
            // Restored columns start visible, because IsHidden is set to false instead of taken
            // from the stored state. If there are no stored column states, the list becomes empty
            // and nothing is restored.
            columnProps = settings.ColumnStates?.Select((props) => new AggregationColumnProps() { Width = props.Width, Name = props.Name, IsHidden = false }).ToList() ?? new();
            RestoreColumnState();
        }

        internal calnera.analysisui.preferences.AggregationWindowSettings GetSettings() {
            var settings = new calnera.analysisui.preferences.AggregationWindowSettings();
            settings.IsPinned = isPinned;
            double gridWidth = GridColLeft.ActualWidth + GridColRight.ActualWidth;
            // Stores the left column's share of the width, rounded to two decimals. This is the
            // value AdaptToSettings reads back.
            settings.SplitterPosition = Math.Round(GridColLeft.ActualWidth / gridWidth, 2);
            settings.ColumnStates = new List<AggregationColumnProps>();
            foreach (var col in columnProps) {
                // Each entry is copied, so the returned settings do not share objects with
                // columnProps.
                settings.ColumnStates.Add(new AggregationColumnProps { Width = col.Width, Name = col.Name, IsHidden = col.IsHidden });
            }
            return settings;
        }

        #endregion

        private void WellPicker_Loaded(object sender, System.Windows.RoutedEventArgs e) {
            // The well picker is fitted once it has loaded, because it needs a laid-out size to
            // fit into.
            WellPicker.ZoomToFit();
        }

        private void ZoomToFitBtn_Click(object sender, System.Windows.RoutedEventArgs e) {
            WellPicker.ZoomToFit();
        }

        // Pin Logic
        private void PinButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            isPinned = !isPinned;
            SetPinState();
        }

        /// <summary>
        /// UI state is updated first, then the window is registered with or removed from the window
        /// manager as a tool window.
        /// </summary>
        private void SetPinState() {
            UpdateUIToPinState();
            if (isPinned) {
                WindowManager.AddAsToolWindow(this);
            } else {
                WindowManager.RemoveAsToolWindow(this);
            }
        }

        private void UpdateUIToPinState() {
            PinButton.IsChecked = isPinned;
            // A pinned window is hidden from the taskbar and cannot be minimized.
            ShowInTaskbar = !isPinned;
            ShowMinimizeButton = !isPinned;
        }

        private void DataGrid_ItemsSourceChanged(object sender, GridItemsSourceChangedEventArgs e) {
            // Saved state is restored first, and visibility is applied after it. This way the
            // fixed helper columns end up hidden whatever the saved state says.
            RestoreColumnState();
            UpdateColumnVisibility();
        }

        #region -- UI column Control and settinng restore --

        private void UpdateColumnVisibility() {
            // RowType and RowData are always hidden and cannot be resized.
            var col = dataGrid.Columns.FirstOrDefault(col => col.MappingName == "RowType");
            if (col != null) {
                col.IsHidden = true;
                col.AllowResizing = false;
            }
            col = dataGrid.Columns.FirstOrDefault(col => col.MappingName == "RowData");
            if (col != null) {
                col.IsHidden = true;
                col.AllowResizing = false;
            }
            col = dataGrid.Columns.FirstOrDefault(col => col.MappingName == "Field");
            var isWellLevel = GetViewModel()?.SelectedWellPlateDescriptor.Level == WellPlateLevel.Well;
            if (col != null) {

                // Field is hidden and locked only at well level. If there is no view model,
                // isWellLevel is false and Field stays visible.
                col.IsHidden = isWellLevel;
                col.AllowResizing = !isWellLevel;
            }
        }

        private void DataGrid_ResizingColumns(object sender, Syncfusion.UI.Xaml.Grid.ResizingColumnsEventArgs e) {
            var isWellLevel = GetViewModel()?.SelectedWellPlateDescriptor.Level == WellPlateLevel.Well;
            // Indexes 0 and 1 are RowType and RowData, and index 3 is Field, which is hidden at
            // well level. Resizing these is cancelled and does not save state.
            if (e.ColumnIndex < 2 || isWellLevel && e.ColumnIndex == 3) {
                e.Cancel = true;
                return;
            }
            SaveColumnState();
        }

        private void SaveColumnState() {
            // The list is emptied first, so it afterwards holds exactly the grid's current columns
            // in grid order, fixed columns included.
            columnProps.Clear();
            if (dataGrid?.Columns == null) {
                return;
            }
            columnProps.Clear();
            for (int i = 0; i < dataGrid.Columns.Count; ++i) {
                columnProps.Add(new AggregationColumnProps {
                    Name = dataGrid.Columns[i].MappingName,
                    Width = dataGrid.Columns[i].Width,
                    IsHidden = dataGrid.Columns[i].IsHidden
                });
                // Runs only for columns whose minimum width has not been set yet. An auto width
                // (NaN) is replaced by the rendered width first, so the column keeps its current
                // size.
                if (dataGrid.Columns[i].MinimumWidth != columnMinWidht) {
                    if (double.IsNaN(dataGrid.Columns[i].Width)) {
                        dataGrid.Columns[i].Width = dataGrid.Columns[i].ActualWidth;
                    }
                    dataGrid.Columns[i].MinimumWidth = columnMinWidht;
                }
            }
        }

        // adopts the column setting of the associated properties
        private void RestoreColumnState() {
            // Stored entries whose name matches no grid column are skipped.
            foreach (var col in columnProps) {
                var column = dataGrid.Columns.FirstOrDefault(c => c.MappingName == col.Name);
                if (column != null) {
                    column.IsHidden = col.IsHidden;
                    column.Width = col.Width;
                    column.MinimumWidth = columnMinWidht;
                }
            }
        }

        private void SettingsMenu_SubmenuOpened(object sender, RoutedEventArgs e) {
            // The menu is rebuilt on each opening from the feature columns only; each item is
            // checked when its column is visible.
            SettingsMenu.Items.Clear();
            foreach (var col in dataGrid.Columns.Skip(FixedColumnCount)) {
                SettingsMenu.Items.Add(new MenuItem { Header = col.MappingName, StaysOpenOnClick = true, IsCheckable = true, IsChecked = !col.IsHidden });
            }
        }

        private void SettingsMenu_SubmenuClosed(object sender, RoutedEventArgs e) {
            // Items are matched to columns by header text, which holds the column's mapping name.
            foreach (var menuItem in SettingsMenu.Items.Cast<MenuItem>()) {
                var col = dataGrid.Columns.Skip(FixedColumnCount).FirstOrDefault(col => col.MappingName == menuItem?.Header.ToString());
                if (col != null) {
                    col.IsHidden = !menuItem.IsChecked;
                }
            }
            // update the menu entries
            foreach (var col in dataGrid.Columns.Skip(FixedColumnCount)) {
                // The entries are added again here, and SubmenuOpened clears them on the next
                // opening.
                SettingsMenu.Items.Add(new MenuItem { Header = col.MappingName, StaysOpenOnClick = true, IsCheckable = true, IsChecked = !col.IsHidden });
            }
            // Saving here makes the visibility changes part of the persisted column state.
            SaveColumnState();
        }

        private void dataGrid_AutoGeneratingColumn(object sender, AutoGeneratingColumnArgs e) {
            if (dataGrid.ItemsSource is DataView dataView) {
                var column = e.Column;

                // The header shows the DataTable column's caption instead of the mapping name.
                var dataColumn = dataView.Table?.Columns[column.MappingName];
                column.HeaderText = dataColumn?.Caption;

                // define formatting
                if (e.Column is GridNumericColumn numericColumn) {
                    var dataType = dataView.Table?.Columns[column.MappingName]?.DataType;
                    if (dataType != null) {
                        // Only floating-point and decimal columns take the decimal places from the
                        // preference; integer columns keep the grid default.
                        if (dataType == typeof(float) || dataType == typeof(double) || dataType == typeof(decimal)) {
                            numericColumn.NumberDecimalDigits = AnalysisUIPreferences.DataAggregationDecimalPlaces;
                        }
                    }
                }

                // custom sorts 
                var type = dataColumn?.DataType;
                if (type == typeof(NumericString) || type == typeof(ExcelStylePosition) || type == typeof(StagePosition)) {
                    // At most one comparer is added per property, so generating columns again does
                    // not stack comparers.
                    if (!dataGrid.SortComparers.Any((c) => c.PropertyName == column.MappingName)) {
                        dataGrid.SortComparers.Add(new SortComparer { PropertyName = column.MappingName });
                    }
                }
            }
        }

        private void SortColumnAscending_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            if (e.Parameter is string propertyName) {
                // The command parameter is the column's mapping name.
                dataGrid.Sort(propertyName, System.ComponentModel.ListSortDirection.Ascending);
            }
        }

        private void SortColumnDescending_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            if (e.Parameter is string propertyName) {
                dataGrid.Sort(propertyName, System.ComponentModel.ListSortDirection.Descending);
            }
        }

        private void HideColumn_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            if (e.Parameter is GridColumn column) {
                column.IsHidden = true;
            }
            // State is saved even when the parameter was not a column.
            SaveColumnState();
        }

        private void HideColumn_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e) {
            var columnIdentifier = e.Parameter;
            if (columnIdentifier is GridColumn column) {
                // Fixed columns cannot be hidden. For a parameter that is not a GridColumn,
                // CanExecute keeps its default of false.
                e.CanExecute = !FixedColumnNames.Any(n => n == column.MappingName);
            }
        }

        private void CommandBinding_OpenHelp(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            if (GetViewModel() != null) {
                // Help opens only when a view model is bound.
                var topicId = 8030;
                ContextHelpProvider.ShowHelp(topicId);
            }
        }
        #endregion UI column Control and setting restore        

        private void FeaturesComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (sender is ComboBox cb && cb.SelectedItem is HeatmapFeatureViewModel model) {
                // Scrolling happens only when switching from an earlier selection to a different
                // feature, so the first selection does not scroll.
                HeatmapFeatureViewModel lastItem = e.RemovedItems.Count > 0 ? e.RemovedItems[0] as HeatmapFeatureViewModel : null;
                if ((lastItem != null) && (lastItem.InternalName != model.InternalName)) {
                    var column = dataGrid.Columns.FirstOrDefault(x => x.MappingName == model.InternalName);
                    if (column != null) {

                        var columnIndex = dataGrid.Columns.IndexOf(column);
                        // The index in Columns is used as the scroll index, so the grid scrolls
                        // horizontally to the selected feature's column.
                        GridHelper.GetVisualContainer(dataGrid).ScrollColumns.ScrollInView(columnIndex);
                    }
                }

            }

        }
    }
}
