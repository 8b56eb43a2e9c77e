/*
 * Keeps an aggregation view model in step with the open document. It lists the document's
 * aggregation runs, loads the selected run's statistics into a table and a list of numeric
 * features, and colors a well-plate heatmap and per-field values from the selected feature.
 * Document, pipeline-list and aggregation-store events are marshalled through the dispatcher.
 * View-model property changes are handled directly, and each path leads into the run, data,
 * well-plate, heatmap or field loaders. The current document, its pipeline list and the last
 * loaded AggregationData are the shared state, and every loader returns early until SetDocument
 * supplies a document. Column reordering from the view is written back into the run's pipeline
 * setup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using calnera.analysisui.documents;
using calnera.analysisui.preferences;
using calnera.browser;
using calnera.browser.gradients;
using calnera.ImageAbstraction;
using calnera.objectstore.aggregation;
using calnera.objectstore.features.aggregation;
using calnera.objectstore.features.aggregation.columnTypes;
using calnera.objectstore.features.aggregation.json;
using calnera.units;
using static calnera.Browser;
using Microsoft.Extensions.Logging;
using Vision.Wpf.Controls;

namespace calnera.analysisui.aggregation
{
    internal class AggregationDataController
    {
        private readonly ILogger m_logger;
        private readonly IDispatcher m_dispatcher;
        private readonly AggregationViewModel m_viewModel;
        /// <summary>
        /// Last data built by LoadAggregationData, read by UpdateHeatMapInfo to find the feature
        /// column and build the heatmap. It is not cleared when LoadAggregationData exits early for
        /// a missing selection.
        /// </summary>
        private AggregationData m_aggregationData;
        private Document m_document;
        /// <summary>
        /// Held so the ListChanged handler can be detached from the same instance when the document
        /// changes.
        /// </summary>
        private DocumentPipelines m_documentPipelines;

        private const string AggregationTable_Name = "Aggregation results";
        internal AggregationData AggregationData => m_aggregationData;

        public AggregationDataController(AggregationViewModel viewModel, IDispatcher dispatcher, ILogger<AggregationDataController> logger)
        {
            m_logger = logger;
            m_dispatcher = dispatcher;
            m_viewModel = viewModel;
            // Lets the view push a new column order back through ReOrderColumns.
            m_viewModel.TryReorderColumns = ReOrderColumns;
            // Property changes are handled on whatever thread raises them, with no dispatcher hop.
            m_viewModel.PropertyChanged += OnViewModelPropertyChanged;
        }

        public void SetDocument(Document document)
        {
            // Handlers are detached from the previous document and pipeline list before switching,
            // so events from a document no longer shown stop reaching this controller.
            m_dispatcher.Invoke(() => 
            {
                if (m_document != null)
                {
                    m_document.AggregationStoreChanged -= OnAggregationStoreChanged;
                    m_document.WellPlateChanged -= OnWellPlateChanged;
                }
                if (m_documentPipelines != null)
                    m_documentPipelines.ListChanged -= OnPipelinesChanged;

                m_document = document;
                m_documentPipelines = DocumentPipelines.GetInstance(m_document);

                if (m_document != null)
                {
                    m_document.AggregationStoreChanged += OnAggregationStoreChanged;
                    m_document.WellPlateChanged += OnWellPlateChanged;
                }
                if (m_documentPipelines != null)
                    m_documentPipelines.ListChanged += OnPipelinesChanged;

                // Well data is set before runs are loaded, so the well list is already current if
                // a run load leads to a heatmap update.
                SetWellPlateData();
                LoadAggregationRuns();

                // The loaders return early on a null document without clearing anything, so the
                // view model is reset explicitly here.
                if (m_document == null)
                {
                    m_viewModel.Reset();
                }
            });
        }

        public void Reload()
        {
            m_dispatcher.Invoke(() =>
            {
                LoadAggregationRuns();
            });
        }

        /// <summary>
        /// A change to the selected run reloads only its data. A run id not yet in the list reloads
        /// the run list. A change to a known but unselected run is ignored. Exceptions are logged
        /// and not rethrown.
        /// </summary>
        private void OnAggregationStoreChanged(object sender, AggregationStoreEventArgs e)
        {
            m_dispatcher.Invoke(() =>
            {
                try
                {
                    var currentRun = m_viewModel.SelectedAggregationRun?.AggregationRun;
                    if (currentRun != null && (e.RunId == currentRun.Id))
                    {
                        LoadAggregationData();
                    }
                    else if (m_viewModel.AggregationRuns.All(run => run.AggregationRun.Id != e.RunId))
                    {
                        LoadAggregationRuns();
                    }
                }
                catch (Exception ex)
                {
                    m_logger.LogError(UiEventIds.AnalysisUi_AggregationWindowStoreChanged, ex, "Error in aggregation window while handling aggregation store changes.");
                }
            });
        }

        private void OnWellPlateChanged(object sender, EventArgs e)
        {
            m_dispatcher.Invoke(() =>
            {
                SetWellPlateData();
            });
        }

        private void OnPipelinesChanged(object sender, ListChangedEventArgs e)
        {
            m_dispatcher.Invoke(() =>
            {
                LoadAggregationRuns();
            });
        }

        /// <summary>
        /// Passes the descriptor list to the view model, or null when no commands could be created.
        /// Any exception while reading also sets a null list, so a failed read empties the run list
        /// instead of leaving stale entries.
        /// </summary>
        private void LoadAggregationRuns()
        {
            if (m_document == null)
                return;

            try
            {
                IReadOnlyList<AggregationRunDescriptor> descriptors = null;
                using (var cmds = CreateCommands())
                {
                    if (m_document != null && cmds != null)
                    {
                        descriptors = AggregationRunDescriptor.GetAll(m_document, cmds);
                    }
                    m_viewModel.SetAggregationRuns(descriptors);
                }
            }
            catch
            {
                m_viewModel.SetAggregationRuns(null);
            }
        }
        /// <summary>
        /// Clears the error text, then rebuilds the table and feature list for the selected run. A
        /// missing document, selection or command object clears the table and features and stops.
        /// </summary>
        private void LoadAggregationData()
        {
            m_viewModel.ErrorText = null;

            var selectedDescriptor = m_viewModel.SelectedAggregationRun;
            using (var cmd = CreateCommands())
            {
                if (m_document == null || selectedDescriptor == null || cmd == null)
                {
                    m_viewModel.TableData = null;
                    m_viewModel.Features = [];
                    return;
                }

                var aggregationRun = selectedDescriptor.AggregationRun;
                // Runs with Id 0 are not looked up. For any other id, a store copy that differs by
                // != replaces the descriptor's run, so the columns and statistics below come from
                // the stored version.
                if (aggregationRun.Id != 0)
                {
                    var runById = cmd.GetRun(aggregationRun.Id);
                    if (runById != null && runById != aggregationRun)
                    {
                        selectedDescriptor.AggregationRun = runById;
                        aggregationRun = runById;
                    }
                }

                // Column definitions come from the run's setup text, while the statistics come
                // from the store for that same run.
                var columns = GetColumnsDefinitions(aggregationRun);
                var stats = cmd.GetStatistics(aggregationRun);

                var aggregationProvider = new AggregationDataProvider(columns, stats);
                m_aggregationData = aggregationProvider.GetData();

                var table = m_aggregationData.ToTable();
                table.TableName = AggregationTable_Name;

                var gradients = Browser.GradientRegistry.GetGradients(ConfigAggregateViewModelFactory.GradientUsageType).ToList();
                // Falls back to the configured default gradient id, then to the first registered
                // gradient, and is null only if none are registered.
                var defaultGradient = gradients.FirstOrDefault(x => x.Id == ConfigAggregateViewModelFactory.DefaultGradientID) ?? gradients.FirstOrDefault();

                m_viewModel.TableData = table;
                // Only numeric columns with a non-empty name become heatmap features. Each
                // feature's gradient is matched by id string, with the default gradient used
                // otherwise.
                m_viewModel.Features = [.. columns.Where(c => c.IsNumeric).Where(c => !string.IsNullOrEmpty(c.Name))
                                                             .Select(c =>
                                                                     {
                                                                         // For example, a column with neither measure info
                                                                         // nor a gradient range gets Unitless min/max values
                                                                         // taken from GradientRange.Default.
                                                                         MeasureInfo measureInfo = c.MeasureInfo ?? KnownMeasureInfos.Unitless;
                                                                         GradientRange gradientRange = c.GradientRange ?? GradientRange.Default;
                                                                         var minValueUnit = new UnitValue(gradientRange.Min, measureInfo);
                                                                         var maxValueUnit = new UnitValue(gradientRange.Max, measureInfo);
                                                                         
                                                                         return new HeatmapFeatureViewModel(c.Name, minValueUnit, maxValueUnit, gradientRange.UseAutomatic)
                                                                         {
                                                                             Gradient = gradients.FirstOrDefault(x => x.Id.ToString() == c.Gradient?.Id) ?? defaultGradient,
                                                                         };
                                                                     })];

                // The first row is selected only when rows exist and nothing is selected yet, so
                // an existing row selection survives a reload.
                if (m_viewModel.DataView?.Table?.Rows.Count > 0 && m_viewModel.SelectedRow == null)
                {
                    m_viewModel.SelectedRow = m_viewModel.DataView[0];
                }
                // Recomputed here because m_aggregationData has just been replaced.
                UpdateHeatMapInfo();
            }
        }

        private AggregationDataColumn[] GetColumnsDefinitions(AggregationRun run)
        {
            HcaSettingsConverter.TryParse(run.Setup, out var setup);
            return [.. ColumnDefinitionConverter.ToAggregationDataColumns(setup.Columns)];
        }

        /// <summary>
        /// Rewrites the setup's column order to match the given headers, or changes nothing. It
        /// returns without writing if there is no factory, no columns, a count mismatch, or any
        /// header with no matching column. For example, three setup columns with two headers abort
        /// at the count check.
        /// </summary>
        private void ReOrderColumns(List<string> columnHeaders)
        {
            var factory = GetConfigFactory();
            if (factory == null)
                return;

            var setup = factory.GetHcaSettings();
            if (setup.Columns == null || setup.Columns.Length == 0)
                return;

            if (setup.Columns.Length != columnHeaders.Count)
                return;

            // Null columns are dropped here. Find returns the first column whose converted name
            // matches, so two columns converting to the same header map to the same definition.
            var existingColumns = setup.Columns.WhereNotNull().ToList();

            List<ColumnDefinition> columns = [];
            foreach (var header in columnHeaders)
            {
                var col = existingColumns.Find(col => col.Name != null && AggregationData.ConvertToAllowedColumnName(col.Name) == header);
                if (col == null)
                    return;

                columns.Add(col);
            }

            setup.Columns = [.. columns];

            // Pipelines are saved through the document only when the factory has no pipeline of
            // its own.
            factory.ApplyHcaSetup(setup);

            if (!factory.HasPipeline)
            {
                if (m_document == null)
                    return;

                var docPipelines = DocumentPipelines.GetInstance(m_document);
                if (docPipelines == null)
                    return;

                docPipelines.SavePipelines();
            }
        }

        /// <summary>
        /// The run's Identifier must parse as a long pipeline id. The experiment's own pipeline is
        /// preferred when its id matches, then a document pipeline with that id. Otherwise the
        /// result is null, which also disables column reordering.
        /// </summary>
        public ConfigAggregateViewModelFactory GetConfigFactory()
        {
            var run = m_viewModel.SelectedAggregationRun?.AggregationRun;
            if (m_document == null || run == null || run.Identifier == null)
                return null;
            var factory = m_document.GetObjectStoreFactory(false).GetAggregationStoreFactory();
            if (long.TryParse(run.Identifier, out var pipelineId))
            {
                var experimentAdapter = PipelineService.GetExperimentAdapter(m_document);
                if (experimentAdapter?.Experiment?.PipelineDescriptor?.PipelineId == pipelineId)
                    return new ConfigAggregateViewModelFactory(factory, experimentAdapter.Experiment.PipelineDescriptor, experimentAdapter.Experiment.Pipeline);
                var pipeline = DocumentPipelines.GetDocumentPipelines(m_document).FirstOrDefault(p => p.PipelineId == pipelineId);
                if (pipeline != null)
                    return new ConfigAggregateViewModelFactory(factory, pipeline);
            }
            return null;
        }

        /// <summary>
        /// Returns null without a document or store factory. Callers wrap the result in using,
        /// which accepts null.
        /// </summary>
        private IAggregationStoreCommands CreateCommands()
        {
            if (m_document == null)
                return null;

            return m_document.GetObjectStoreFactory(false).GetAggregationStoreFactory()?.CreateCommands();
        }

        /// <summary>
        /// A run change reloads the data, which also redraws the heatmap. A feature change only
        /// redraws the heatmap, and a well change only refreshes the field list.
        /// </summary>
        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(AggregationViewModel.SelectedAggregationRun))
            {
                LoadAggregationData();
            }
            if (e.PropertyName == nameof(AggregationViewModel.SelectedFeature))
            {
                UpdateHeatMapInfo();
            }
            if (e.PropertyName == nameof(AggregationViewModel.SelectedWell))
            {
                UpdateFieldInfo();
            }
        }

        /// <summary>
        /// Builds a row-major grid of wells with index row * columns + column. For example, on a
        /// 12-column plate, row 1 column 2 lands at slot 14. Several entries at one position create
        /// only one WellItem, since later ones find the slot filled.
        /// </summary>
        private void SetWellPlateData()
        {
            if (m_document == null || m_viewModel == null)
                return;

            IWellPlateDescriptor wellPlate = m_document.ImageContainer?.WellPlate;
            // A missing or empty plate gets a 1x1 placeholder size and empty lists, so the view
            // has no stale wells.
            if (wellPlate == null || wellPlate.Size.Count == 0)
            {
                m_viewModel.WellPlateSize = new DimensionSize(1, 1);
                m_viewModel.Wells = [];
                m_viewModel.CanHideEmptyWells = false;
                m_viewModel.Fields = [];
                return;
            }

            // Slots with no well stay null, and the heatmap loops skip null entries. Rows and
            // columns stay marked hidden until some well uses them.
            var wellList = Enumerable.Repeat<WellItem>(null, wellPlate.Size.Columns * wellPlate.Size.Rows).ToList();
            var rowsHidden = Enumerable.Repeat(true, wellPlate.Size.Rows).ToList();
            var columnsHidden = Enumerable.Repeat(true, wellPlate.Size.Columns).ToList();
            int width = wellPlate.Size.Columns;

            foreach (var well in wellPlate.Wells)
            {
                int idx = well.Position.Row * width + well.Position.Column;
                if (wellList[idx] == null)
                {
                    wellList[idx] = new WellItem(well.Position.WellName) { Color = WellItem.Empty };
                }

                rowsHidden[well.Position.Row] = false;
                columnsHidden[well.Position.Column] = false;
            }

            m_viewModel.WellPlateSize = new DimensionSize(wellPlate.Size.Columns, wellPlate.Size.Rows);
            m_viewModel.Wells = wellList;
            // Hiding empty wells is offered when at least one row or column has no well.
            m_viewModel.CanHideEmptyWells = rowsHidden.Any(r => r) || columnsHidden.Any(c => c);
            // Field names are de-duplicated across all wells and sorted with
            // NumericString.Comparer.
            m_viewModel.Fields = wellPlate?.Wells
                                       .Select(w => w.Position.FieldName)
                                       .Distinct()
                                       .Order(NumericString.Comparer)
                                       .Select(f => new ColoredValueItem(f))
                                       .ToList() ??  [];
        }

        /// <summary>
        /// Every well is cleared first, so wells absent from the new heatmap show as empty. With no
        /// selected feature, the field list is cleared as well and nothing is colored.
        /// </summary>
        private void UpdateHeatMapInfo()
        {
            if (m_document == null || m_viewModel == null)
                return;

            var wells = m_viewModel.Wells;
            foreach (var well in wells)
            {
                if (well != null)
                {
                    well.Value = null;
                    well.Color = WellItem.Empty;
                    well.Fields = [];
                }
            }


            var selectedFeature = m_viewModel.SelectedFeature;
            if (selectedFeature == null)
            {
                foreach (var global in m_viewModel.Fields)
                {
                    global.Color = null;
                    global.Value = null;
                }
                return;
            }

            // Is -1 when no data is loaded or no column carries the feature's name.
            int featureColumnIndex = m_aggregationData?.Columns.FirstOrDefault(c => c.Name == selectedFeature.Name)?.Index ?? -1;

            var heatmapData = m_aggregationData?.CreateScaledHeatmap(featureColumnIndex, AnalysisUIPreferences.DataAggregationDecimalPlaces, false);
            if (heatmapData == null)
            {
                // A missing heatmap is replaced by an empty one with range 0 to 1, so the range
                // and unit logic below still runs and no well gets colored.
                heatmapData = new HeatmapData { Groups = [], Min = 0, Max = 1, Column = null };
            }

            // Count columns are shown as whole numbers. All other columns use the preference
            // format.
            string stringFormat = heatmapData.Column?.GetType() == typeof(AggregationCountColumn) ? "F0" : AnalysisUIPreferences.DataAggregationStringFormat;

            double min;
            double max;
            // A fixed range comes from the feature itself. An automatic range uses the heatmap's
            // min and max and writes them back to the feature for display.
            if (!selectedFeature.UseAutomaticRange)
            {
                (min, max) = selectedFeature.GetFixedGradientRangeValues();
            }
            else
            {
                min = heatmapData.Min;
                max = heatmapData.Max;

                selectedFeature.SetAutoGradientRangeValues(min, max, stringFormat);
            }
            double range = max - min;
            // Avoids division by zero when every value is equal. For example, with min = max = 5,
            // the range becomes 1 and a value of 5 scales to 0.
            if (range == 0)
            {
                range = 1;
            }

            string valueUnit = null;
            if (heatmapData.Column != null)
            {
                if (heatmapData.Column.MeasureInfo != null)
                {
                    valueUnit = heatmapData.Column.MeasureInfo.DefaultUnit.Symbol;
                }
            }

            // Groups are matched to wells by name, and groups naming no well on the plate are
            // ignored.
            foreach (var heatmapDataGroup in heatmapData.Groups)
            {
                var well = wells.FirstOrDefault(w => w?.Name == heatmapDataGroup.Name);
                if (well != null)
                {
                    well.Value = FormatValue(heatmapDataGroup.Value, valueUnit);
                    well.Color = GetColor(heatmapDataGroup.Value);
                    well.Fields = [.. heatmapDataGroup.Items.Select(x => new ColoredValueItem(x.Name) { Color = GetColor(x.Value), Value = FormatValue(x.Value, valueUnit) })];
                }
            }

            // The global field list mirrors the selected well's per-field values, and fields that
            // well lacks are cleared.
            var selectedWell = wells.FirstOrDefault(w => w?.Name == m_viewModel.SelectedWell?.Name);
            if (selectedWell != null)
            {
                foreach (var field in m_viewModel.Fields)
                {
                    var heatmapField = selectedWell.Fields.FirstOrDefault(f => f.Name == field.Name);
                    if (heatmapField != null)
                    {
                        field.Value = heatmapField.Value;
                        field.Color = heatmapField.Color;
                    }
                    else
                    {
                        field.Value = null;
                        field.Color = null;
                    }
                }
            }
            else
            {
                foreach (var field in m_viewModel.Fields)
                {
                    field.Value = null;
                    field.Color = null;
                }
            }

            // NaN values are shown as an empty string. Otherwise the value gets the chosen format,
            // then a space and the unit symbol when one is known.
            string FormatValue(double value, string unit)
            {
                if (double.IsNaN(value))
                {
                    return string.Empty;
                }

                string valueString = value.ToString(stringFormat);
                if (!string.IsNullOrEmpty(unit))
                {
                    valueString += $" {unit}";
                }

                return valueString;
            }

            // Uses min and range from the enclosing method. With min 0 and max 10, a value of 2.5
            // scales to 0.25 and a value of 15 clamps to 1. A missing gradient yields Cyan, and a
            // missing or NaN value yields no color.
            System.Windows.Media.Color? GetColor(double? value)
            {
                if (!value.HasValue || double.IsNaN(value.Value))
                {
                    return null;
                }

                // Linear scaling
                var scaled = Math.Max(0, Math.Min(1, (value.Value - min) / range));
                var color = selectedFeature.Gradient?.Gradient.GetRgbValue((float)scaled);

                return color.HasValue ? System.Windows.Media.Color.FromArgb(color.Value.A, color.Value.R, color.Value.G, color.Value.B) : System.Windows.Media.Colors.Cyan;
            }
        }

        /// <summary>
        /// Copies the selected well's field values into the global field list, then reselects the
        /// field at the same position.
        /// </summary>
        private void UpdateFieldInfo()
        {
            if (m_viewModel == null || m_document == null)
                return;

            if (m_viewModel.SelectedWell == null)
                return;

            // Defaults to the first field. IndexOf gives -1 when the selected field is not a
            // ColoredValueItem in the list, and then no reselection happens.
            var selectedFieldIndex = 0;
            if (m_viewModel.SelectedField != null && m_viewModel.Fields != null)
            {
                selectedFieldIndex = m_viewModel.Fields.IndexOf(m_viewModel.SelectedField as ColoredValueItem);
            }

            var selectedWell = m_viewModel.SelectedWell as WellItem;
            if (selectedWell == null)
                return;

            foreach (var globalField in m_viewModel.Fields)
            {
                var field = selectedWell.Fields.FirstOrDefault(f => f.Name == globalField.Name);
                if (field != null)
                {
                    globalField.Value = field.Value;
                    globalField.Color = field.Color;
                }
                else
                {
                    globalField.Value = null;
                    globalField.Color = null;
                }
            }
            // The selection is restored by position, so the same field slot stays selected when
            // switching wells.
            if (m_viewModel.Fields.Count > 0 && selectedFieldIndex >= 0)
            {
                m_viewModel.SelectedField = m_viewModel.Fields[selectedFieldIndex];
            }
        }
    }
}
