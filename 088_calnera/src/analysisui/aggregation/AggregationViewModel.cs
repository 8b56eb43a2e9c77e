#nullable enable

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using calnera.analysis.core;
using calnera.browser.util;
using calnera.objectstore.aggregation;
using calnera.objectstore.features.aggregation;

using Vision.Wpf.Controls;

namespace calnera.analysisui.aggregation
{
    /// <summary>
    ///     <see cref="ViewModel"/> for the AggregationWindow.
    /// </summary>
    internal class AggregationViewModel : PropertyChangedModel
    {
        private IReadOnlyCollection<AggregationRunDescriptor> m_aggregationRuns = [];
        private AggregationRunDescriptor? m_selectedPipelineRun;

        private IReadOnlyCollection<HeatmapFeatureViewModel> m_features = [];

        private DataView? m_dataView;
        private DataTable? m_tableData;

        private List<WellItem> m_wells = [];
        private List<ColoredValueItem> m_fields = [];

        private bool m_hasAggregationRuns;
        private bool m_hideEmptyRowsAndColumns;

        private string? m_errorText;

        private DataRowView? m_selectedRow;

        private HeatmapFeatureViewModel? m_selectedFeature;

        private NamedItem? m_selectedField;
        private NamedItem? m_selectedWell;
        private bool m_hasFeature;
        private readonly Dictionary<MessageKey, string> m_messages = [];
        private bool m_currentlyUpdatingRowSelection;

        private DimensionSize m_wellPlateSize = new(1, 1);
        private bool m_canHideEmptyWells;
        private WellPlateLevelDescriptor m_selectedWellPlateLevel;

        public AggregationViewModel(IAggregationWindowCommands commands)
        {
            this.Commands = commands;
            this.WellPlateLevelDescriptors = [WellPlateLevelDescriptor.Well, WellPlateLevelDescriptor.Field];
            this.m_selectedWellPlateLevel = WellPlateLevelDescriptors[0];
            this.m_hideEmptyRowsAndColumns = WellPreferences.HideEmptyWells;
        }

        /// <summary>
        ///     The collection of <see cref="AggregationRunDescriptor"/> that can be selected.
        /// </summary>
        public IReadOnlyCollection<AggregationRunDescriptor> AggregationRuns
        {
            get => m_aggregationRuns;
            private set
            {
                if (m_aggregationRuns != value)
                {
                    // The selection is remembered by pipeline name, not by reference, because the
                    // new list holds new descriptor instances.
                    string? oldSelection = SelectedAggregationRun?.PipelineName;
                    m_aggregationRuns = value;
                    OnPropertyChanged(nameof(AggregationRuns));
                    HasAggregationRuns = m_aggregationRuns.Count > 0;

                    AggregationRunDescriptor? selection
                        = oldSelection != null ? m_aggregationRuns.FirstOrDefault(x => x.PipelineName == oldSelection) : null;
                    // Fallback order: the previous pipeline name, then the pipeline open in the
                    // editor, then the first run; an empty list leaves the selection null.
                    selection ??= m_aggregationRuns.FirstOrDefault(r => r.IsOpenInEditor) ?? m_aggregationRuns.FirstOrDefault();
                    SelectedAggregationRun = selection;
                }
            }
        }

        /// <summary>
        ///     The selected <see cref="AggregationRunDescriptor"/> in <see cref="AggregationRuns"/>.
        /// </summary>
        public AggregationRunDescriptor? SelectedAggregationRun
        {
            get => m_selectedPipelineRun;
            set
            {
                if (m_selectedPipelineRun != value)
                {
                    m_selectedPipelineRun = value;
                    OnPropertyChanged(nameof(SelectedAggregationRun));
                }
            }
        }

        /// <summary>
        ///     Available level selection in feature table
        /// </summary>
        public IReadOnlyList<WellPlateLevelDescriptor> WellPlateLevelDescriptors { get; }

        /// <summary>
        ///     Currently selected level in feature table
        /// </summary>
        public WellPlateLevelDescriptor SelectedWellPlateDescriptor
        {
            get => m_selectedWellPlateLevel;
            set
            {
                if (m_selectedWellPlateLevel != value)
                {
                    // A null level falls back to the first level (Well), so the view always has a
                    // level to filter on.
                    m_selectedWellPlateLevel = value ?? this.WellPlateLevelDescriptors[0];
                    OnPropertyChanged(nameof(SelectedWellPlateDescriptor));
                    UpdateView();
                }
            }
        }

        /// <summary>
        ///     True if <see cref="AggregationRuns"/> are available.
        /// </summary>
        public bool HasAggregationRuns
        {
            get => m_hasAggregationRuns;
            private set
            {
                if (m_hasAggregationRuns != value)
                {
                    m_hasAggregationRuns = value;
                    OnPropertyChanged(nameof(HasAggregationRuns));
                }
            }
        }

        /// <summary>
        ///     A view of the table data that was retrieved from the <see cref="SelectedAggregationRun"/>.
        ///     Rows can be shown/hidden by editing the RowFilter.
        /// </summary>
        public DataView? DataView
        {
            get => m_dataView;
            private set
            {
                if (this.m_dataView != value)
                {
                    this.m_dataView = value;
                    OnPropertyChanged(nameof(DataView));
                }
            }
        }

        /// <summary>
        ///     When set, the view can use this callback to change the order of columns in the table data.
        /// </summary>
        public Action<List<string>>? TryReorderColumns { get; set; }

        /// <summary>
        /// Table data retrieved from the <see cref="SelectedAggregationRun"/>.
        /// </summary>
        public DataTable? TableData
        {
            get => m_tableData;
            internal set
            {
                if (m_tableData != value)
                {
                    m_tableData = value;
                    OnPropertyChanged(nameof(TableData));
                    UpdateView();
                }
            }
        }

        /// <summary>
        ///     The currently selected <see cref="DataRowView"/> in the view of the <see cref="TableData"/>.
        ///     Used to synchronize the Well/Field selection of the features window.
        /// </summary>
        public DataRowView? SelectedRow
        {
            get => m_selectedRow;
            set
            {
                if (m_selectedRow != value)
                {
                    m_selectedRow = value;
                    OnPropertyChanged(nameof(SelectedRow));

                    UpdateSelectedWellField();
                }
                // This runs even when the row is unchanged, so choosing the same row again still
                // jumps to the image.
                Commands?.JumpToImageCommand?.Execute(null);
            }
        }

        /// <summary>
        /// Important features that may be chosen to be shown as background in the table view.
        /// Available are all numerical features (int32, int64, and float32) from the <see cref="SelectedAggregationRun"/>.
        /// The user may select "No Heat Map Value" from the list, in which case the table values are not highlighted.
        /// </summary>
        public IReadOnlyCollection<HeatmapFeatureViewModel> Features
        {
            get => m_features;
            internal set
            {
                if (m_features != value)
                {
                    string? oldFeatureName = SelectedFeature?.Name;
                    m_features = value;
                    OnPropertyChanged(nameof(Features));
                    HasFeatures = m_features.Count > 0;

                    HeatmapFeatureViewModel? selection
                        = oldFeatureName != null ? m_features.FirstOrDefault(f => f.Name == oldFeatureName) : null;
                    selection ??= m_features.FirstOrDefault();
                    SelectedFeature = selection;
                }
            }
        }

        /// <summary>
        ///     True if <see cref="Features"/> are available.
        /// </summary>
        public bool HasFeatures
        {
            get => m_hasFeature;
            private set
            {
                if (m_hasFeature != value)
                {
                    m_hasFeature = value;
                    OnPropertyChanged(nameof(HasFeatures));
                }
            }
        }

        /// <summary>
        /// The currently selected <see cref="Features"/> ("HeatMap value" in the UI).
        /// </summary>
        public HeatmapFeatureViewModel? SelectedFeature
        {
            get => m_selectedFeature;
            set
            {
                if (m_selectedFeature != value)
                {
                    m_selectedFeature = value;
                    OnPropertyChanged(nameof(SelectedFeature));
                }
            }
        }

        public List<WellItem> Wells
        {
            get => m_wells;
            internal set
            {
                if (m_wells != value)
                {
                    m_wells = value;
                    OnPropertyChanged(nameof(Wells));

                    // An empty list keeps the old SelectedWell; Reset clears it explicitly
                    // afterwards.
                    if (m_wells.Count > 0)
                    {
                        SelectedWell = m_wells.First();
                    }
                }
            }
        }

        public bool CanHideEmptyWells
        {
            get => m_canHideEmptyWells;
            internal set
            {
                if (m_canHideEmptyWells != value)
                {
                    m_canHideEmptyWells = value;
                    OnPropertyChanged(nameof(CanHideEmptyWells));
                }
            }
        }

        /// <summary>
        ///     The currently selected <see cref="NamedItem"/> in the shown Well plate.
        ///     Updates the <see cref="SelectedRow"/> selection accordingly.
        /// </summary>
        public NamedItem? SelectedWell
        {
            get => m_selectedWell;
            set
            {
                if (m_selectedWell != value)
                {
                    m_selectedWell = value;

                    // The row is updated before the change notifications, so listeners see a
                    // matching SelectedRow.
                    UpdateSelectedRow();

                    OnPropertyChanged(nameof(SelectedWell));
                    OnPropertyChanged(nameof(FieldSelectionLabel));
                }
            }
        }

        /// <summary>
        /// Construct the label displayed above the field-of-view plate-view,
        /// based on the currently selected Well
        /// </summary>
        public string FieldSelectionLabel
        {
            get
            {
                if (SelectedWell == null)
                {
                    return Resources.ResourceStrings.AggregationWindow_NoFieldsAvailable;
                }

                return string.Format(Resources.ResourceStrings.AggregationWindow_FieldsOfWells, SelectedWell.Name);
            }
        }

        /// <summary>
        ///     The dimensions of the well plate (number of wells on Y and X axis).
        /// </summary>
        public DimensionSize WellPlateSize
        {
            get => m_wellPlateSize;
            internal set
            {
                if (m_wellPlateSize != value)
                {
                    m_wellPlateSize = value;
                    OnPropertyChanged(nameof(WellPlateSize));
                }
            }
        }

        /// <summary>
        ///     List of available Fields used to display field selection.
        /// </summary>
        public List<ColoredValueItem> Fields
        {
            get => m_fields;
            internal set
            {
                if (m_fields != value)
                {
                    m_fields = value;
                    OnPropertyChanged(nameof(Fields));

                    ColoredValueItem? selection = m_fields.FirstOrDefault();
                    SelectedField = selection;
                }
            }
        }

        /// <summary>
        ///     The currently selected field.
        /// </summary>
        public NamedItem? SelectedField
        {
            get => m_selectedField;
            set
            {
                if (m_selectedField != value)
                {
                    m_selectedField = value;
                    UpdateSelectedRow();
                    OnPropertyChanged(nameof(SelectedField));
                }
            }
        }

        /// <summary>
        ///     True if the empty rows and columns of the heat-map table view shall be hidden.
        /// </summary>
        public bool HideEmptyRowsAndColumns
        {
            get => m_hideEmptyRowsAndColumns;
            set
            {
                if (m_hideEmptyRowsAndColumns != value)
                {
                    m_hideEmptyRowsAndColumns = value;
                    // The choice is also saved to the preferences, so new windows start with the
                    // last setting.
                    WellPreferences.HideEmptyWells = value;
                    OnPropertyChanged(nameof(HideEmptyRowsAndColumns));
                }
            }
        }

        /// <summary>
        ///     Null if no error is detected.
        /// </summary>
        public string? ErrorText
        {
            get => m_errorText;
            internal set
            {
                if (m_errorText != value)
                {
                    m_errorText = value;
                    OnPropertyChanged(nameof(ErrorText));
                }
            }
        }

        /// <summary>
        ///     All commands the AggregationWindow can perform.
        /// </summary>
        public IAggregationWindowCommands Commands { get; }

        public void SetAggregationRuns(IReadOnlyList<AggregationRunDescriptor>? runs)
        {
            // A null list means loading failed: the view shows no runs and an error message
            // instead of an empty result.
            AggregationRuns = runs ?? [];
            if (runs == null)
            {
                SetError(MessageKey.ErrorLoadingRuns, Resources.ResourceStrings.AggregationWindow_ErrorLoadingRuns);
            }
            else
            {
                SetError(MessageKey.ErrorLoadingRuns, null);
            }
        }

        /// <summary>
        /// The order matters: clearing wells and fields first means the run and table changes below
        /// find no well to sync a row to.
        /// </summary>
        internal void Reset()
        {
            m_messages.Clear();
            this.ErrorText = null;
            Wells = [];
            SelectedWell = null;
            Fields = [];
            SelectedField = null;
            AggregationRuns = [];
            SelectedAggregationRun = null;
            TableData = null;
            SelectedRow = null;
            Features = [];
            SelectedFeature = null;
            WellPlateSize = new DimensionSize(1, 1);
        }

        private void UpdateSelectedWellField()
        {
            DataView? source = this.DataView;
            // The flag breaks the loop SelectedRow -> SelectedWell/SelectedField ->
            // UpdateSelectedRow -> SelectedRow.
            if (m_selectedRow != null
                && !m_currentlyUpdatingRowSelection
                && source != null)
            {
                m_currentlyUpdatingRowSelection = true;

                string rowWellString = m_selectedRow.Row["Well"].ToString();
                // A well or field name with no match keeps the current selection instead of
                // clearing it.
                SelectedWell = Wells.Find(well => well?.Name == rowWellString) ?? SelectedWell;

                string rowFieldString = m_selectedRow.Row["Field"].ToString();
                SelectedField = Fields.Find(field => field?.Name == rowFieldString) ?? SelectedField;

                // If a setter above throws, the flag stays set and row syncing stops.
                m_currentlyUpdatingRowSelection = false;
            }
        }

        private void UpdateSelectedRow()
        {
            DataView? source = this.DataView;
            // Without a selected well no row is picked, and the current SelectedRow stays as it
            // is.
            if (!m_currentlyUpdatingRowSelection
                && source != null
                && this.SelectedWell != null)
            {
                m_currentlyUpdatingRowSelection = true;
                DataRowView? newSelectedRow = null;
                if (this.SelectedWellPlateDescriptor.Level == WellPlateLevel.Well)
                {
                    // level well, we only need the selected well
                    foreach (DataRowView row in source)
                    {
                        if (row["Well"].ToString() == this.SelectedWell.Name)
                        {
                            newSelectedRow = row;
                            break;
                        }
                    }
                }
                else
                {
                    string? currentImageType = null;
                    // level FoV
                    // we try to select the row of the selected well/ Field,
                    // but keep the "image type" of the current selected row
                    if (this.SelectedRow is DataRowView selectedRowView)
                    {
                        // The image type of the current row is read before the search, so
                        // switching well or field keeps the same image type when that row exists.
                        currentImageType = (selectedRowView["RowData"] as AggregationDataItem)?.Region.GetData(Aggregation.ImageTypeAttribute);
                    }

                    string? well = this.SelectedWell?.Name;
                    string? field = this.SelectedField?.Name;
                    List<DataRowView> filteredRows = source.Cast<DataRowView>()
                        .Where(row => row["Well"].ToString() == well
                            && row["Field"].ToString() == field)
                        .ToList();
                    newSelectedRow = filteredRows.FirstOrDefault(
                        r => (r["RowData"] as AggregationDataItem)?.Region.GetData(Aggregation.ImageTypeAttribute) == currentImageType)
                        ?? filteredRows.FirstOrDefault();
                }
                this.SelectedRow = newSelectedRow;

                m_currentlyUpdatingRowSelection = false;
            }
        }

        /// <summary>
        /// Each key holds at most one message; ErrorText shows the first one still set.
        /// </summary>
        private enum MessageKey
        {
            ErrorLoadingRuns,
        }

        private void SetError(MessageKey key, string? message)
        {
            if (string.IsNullOrEmpty(message))
            {
                m_messages.Remove(key);
            }
            else
            {
                m_messages[key] = message;
            }
            // ErrorText becomes null only when every message has been cleared.
            this.ErrorText = m_messages.Values.FirstOrDefault();
        }

        private void UpdateView()
        {
            // restore these after update
            NamedItem? field = SelectedField;
            NamedItem? well = SelectedWell;

            // The old row belongs to the previous view, so it is cleared before a new view is
            // built.
            SelectedRow = null;

            if (m_tableData == null)
            {
                DataView = null;
                return;
            }

            // determine filter
            string level = SelectedWellPlateDescriptor.Level == WellPlateLevel.Well
                ? "Well"
                : "Field";
            DataView view = new(m_tableData);
            // DataView is published before the filter is set, so listeners briefly see the
            // unfiltered table.
            DataView = view;
            // The table must have a RowType column holding "Well" or "Field"; other values are
            // filtered out at both levels.
            view.RowFilter = $"RowType = '{level}'";

            // setting the filter might have reset the field selection
            // restore original field for well level, ignore for Field view.
            // selection below will use this
            if (this.SelectedWellPlateDescriptor.Level == WellPlateLevel.Well)
            {
                // At well level the field plays no part in row matching, so the first field is
                // picked and the previous field is not restored.
                SelectedField = Fields.FirstOrDefault();
            }
            else
            {
                SelectedField = field;
            }
            SelectedWell = well;

            // Called explicitly because setting SelectedWell to an unchanged value does not
            // trigger the row update.
            UpdateSelectedRow();
        }
    }
}
