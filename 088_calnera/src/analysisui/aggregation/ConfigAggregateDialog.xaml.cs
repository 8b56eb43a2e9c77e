/*
 * Defines a dialog window and the view model behind it for editing a list of aggregation columns.
 * The window sets minimum sizes and caps the left properties column so the right one keeps its
 * minimum width. It opens context help and closes either plainly or with a true DialogResult. The
 * view model holds an observable column list, a filtered default view over it, and the selected
 * column with its editor. It also keeps derived flags: CanApply and Error come from a column with
 * errors, and HasWarning is set when the column definitions of a pipeline that already has results
 * differ from the stored originals. Collection and per-column property events trigger every
 * recomputation of these values.
 */
using calnera.analysisoperations.aggregatefeatures;
using calnera.browser.gradients;
using calnera.objectstore.features;
using calnera.objectstore.features.aggregation;
using calnera.objectstore.features.aggregation.json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using calnera.objectstore;
using Vision.Wpf.Controls;
// using Vision.Wpf.Interactions; (no such namespace; nothing of it is used here)

namespace calnera.analysisui.aggregation
{
    /// <summary>
    /// Interaction logic for ConfigAggregateDialog.xaml
    /// </summary>
    public partial class ConfigAggregateDialog : VisionWindow
    {
        public ConfigAggregateDialog()
        {
            InitializeComponent();
            // The window minimum is 710, the sum of both column minimums, so both columns fit side
            // by side at their smallest.
            MinWidth = MinWidth_Window;
            MinHeight = 470;
            SupressWmHelp = true;
            m_leftColum.MinWidth = MinWidth_LeftColum;
        }

        /// <summary>
        /// Sizing of left colum in properties grid (assuming that Properties.InfoText should not be cut)
        /// </summary>
        private const double MinWidth_LeftColum = 200;
        private const double MinWidth_RightColumn = 510;
        private const double MinWidth_Window = MinWidth_LeftColum + MinWidth_RightColumn;

        private void OnGridSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Leaves the right column at least 510 wide: a 900-wide grid lets the left column grow
            // to 390, and any grid narrower than 510 clamps the cap to 0 rather than a negative
            // width.
            m_leftColum.MaxWidth = Math.Max(0, e.NewSize.Width - MinWidth_RightColumn);
        }

        private void OnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void CommandBinding_OpenHelp(object sender, ExecutedRoutedEventArgs e)
        {
            // Help is shown only when the view model is bound as DataContext; otherwise the
            // command does nothing.
            if (DataContext is ConfigAggregateViewModel)
                BrowserControls.ContextHelpProvider.ShowHelp(1091);
        }

        private void OnOk_Click(object sender, RoutedEventArgs e)
        {
            // A true DialogResult lets the code that showed the dialog tell OK apart from Cancel,
            // which only closes.
            DialogResult = true;
            Close();
        }
    }

    public class ConfigAggregateViewModel : Vision.Wpf.Controls.PropertyChangedModel
    {
        private bool m_canApply;
        private ColumnViewModel m_currentColumn;
        private ColumnViewModel m_errorColumn;
        private AddEditColumnViewModel m_currentEditor;
        private bool m_hasWarning;
        private ICollectionView m_filteredColumnsCollection;
        private bool m_hasColumns;
        /// <summary>
        /// Fixed at construction; when false, HasWarning can never become true.
        /// </summary>
        private readonly bool m_pipelineHasAggregationResults;
        private List<GradientDescriptor> m_gradientList;
        private string m_error;
        private readonly System.Collections.ObjectModel.ObservableCollection<ColumnViewModel> m_columns = [];
        private ObjectTagInfo[] m_objectTags = [];
        private string m_filterString = string.Empty;
        /// <summary>
        /// Stays empty until SetOriginalAggregateFeatureInfo is called, and serves as the baseline
        /// for the re-run warning comparison.
        /// </summary>
        private AggregateFeatureInfo[] m_originalAggregateFeatureInfo = [];
        /// <summary>
        /// Starts true and is cleared only by SetupComplete.
        /// </summary>
        private bool m_isLoading = true;

        /// <summary>
        /// Uses a default name, no existing results and an empty gradient list.
        /// </summary>
        public ConfigAggregateViewModel() : this("Pipeline", false, []) { }

        public ConfigAggregateViewModel(string pipelineName, bool hasResults,
                                        List<GradientDescriptor> gradientList)
        {
            m_pipelineHasAggregationResults = hasResults;
            RemoveCommand = RelayCommand.Create<ColumnViewModel>(Remove_Execute);
            ResetCommand = RelayCommand.Create(Reset_Execute);
            AddColumnCommand = RelayCommand.Create(AddColumn_Execute);
            PipelineName = pipelineName;
            m_gradientList = gradientList;

            // Uses the shared default view of Columns, so the filter applies to every binding that
            // shows that default view.
            ICollectionView view = System.Windows.Data.CollectionViewSource.GetDefaultView(Columns);
            view.Filter = DoesColumnMatchFilter;
            m_filteredColumnsCollection = view;
            // Every add, remove or clear goes through OnColumnsCollectionChanged, which hooks or
            // unhooks per-column events and recomputes the derived flags.
            m_columns.CollectionChanged += OnColumnsCollectionChanged;
        }

        public System.Windows.Input.ICommand RemoveCommand { get; }
        public System.Windows.Input.ICommand ResetCommand { get; }
        public System.Windows.Input.ICommand AddColumnCommand { get; }
        public string PipelineName { get; }
        public bool IsLoading => m_isLoading;

        public List<GradientDescriptor> GradientList
        {
            get => m_gradientList; set
            {
                if (m_gradientList != value)
                {
                    m_gradientList = value;
                    OnPropertyChanged(nameof(GradientList));
                }
            }
        }

        public ObjectTagInfo[] ObjectTags
        {
            get => m_objectTags; set
            {
                if (m_objectTags != value)
                {
                    m_objectTags = value;
                    OnPropertyChanged(nameof(ObjectTags));
                }
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<ColumnViewModel> Columns => m_columns;
        public bool HasColumns
        {
            get => m_hasColumns; private set
            {
                if (m_hasColumns != value)
                {
                    m_hasColumns = value;
                    OnPropertyChanged(nameof(HasColumns));
                }
            }
        }
        public ICollectionView FilteredColumnsCollection => m_filteredColumnsCollection;
        public string FilterString
        {
            get => m_filterString; set
            {
                if (m_filterString != value)
                {
                    m_filterString = value;
                    OnPropertyChanged(nameof(FilterString));
                    UpdateFilterCollection();
                }
            }
        }
        public bool CanApply
        {
            get => m_canApply; private set
            {
                if (m_canApply != value)
                {
                    m_canApply = value;
                    OnPropertyChanged(nameof(CanApply));
                }
            }
        }
        public string? Error
        {
            get => m_error; private set
            {
                if (m_error != value)
                {
                    m_error = value;
                    OnPropertyChanged(nameof(Error));
                    // ShowMessage depends on both Error and HasWarning, so both setters raise it.
                    OnPropertyChanged(nameof(ShowMessage));
                }
            }
        }
        public bool ShowMessage => HasWarning || !string.IsNullOrEmpty(Error);
        public bool HasWarning
        {
            get => m_hasWarning; private set
            {
                if (m_hasWarning != value)
                {
                    m_hasWarning = value;
                    OnPropertyChanged(nameof(HasWarning));
                    OnPropertyChanged(nameof(ShowMessage));
                }
            }
        }
        public ColumnViewModel? CurrentColumn
        {
            get => m_currentColumn; set
            {
                if (m_currentColumn != value)
                {
                    m_currentColumn = value;
                    OnPropertyChanged(nameof(CurrentColumn));

                    // Each new selection gets a fresh editor, and the CurrentEditor setter
                    // disposes the previous one. The error is then recomputed because the selected
                    // column takes priority.
                    if (value == null)
                        CurrentEditor = null;
                    else
                        CurrentEditor = new AddEditColumnViewModel(this, value);
                    NotifyColumnErrorChanged();
                }
            }
        }

        public AddEditColumnViewModel? CurrentEditor
        {
            get => m_currentEditor; private set
            {
                if (m_currentEditor != value)
                {
                    // Replacing the editor disposes the old one, and so does setting it to null.
                    m_currentEditor?.Dispose();
                    m_currentEditor = value;
                    OnPropertyChanged(nameof(CurrentEditor));
                }
            }
        }

        public void SetupComplete()
        {
            HasWarning = false;
            m_isLoading = false;
            // Guarantees at least one column once loading ends. AddColumn_Execute also selects it,
            // so an editor is open.
            if (Columns.Count == 0)
                AddColumn_Execute();
        }

        public void SetOriginalAggregateFeatureInfo(AggregateFeatureInfo[] info)
        {
            m_originalAggregateFeatureInfo = info;
        }

        internal void NotifyColumnErrorChanged()
        {
            // The selected column's error wins; otherwise the first column in list order with
            // errors is used. With A and B both in error and B selected, B is reported.
            ColumnViewModel? errorColumn = CurrentColumn?.HasErrors == true ? CurrentColumn : Columns.FirstOrDefault(c => c.HasErrors);
            // Only the current error column stays subscribed, so renaming it refreshes the message
            // that quotes its name.
            if (m_errorColumn != errorColumn)
            {
                if (m_errorColumn != null)
                    m_errorColumn.PropertyChanged -= OnErrorColumnPropertyChanged;
                m_errorColumn = errorColumn;
                if (m_errorColumn != null)
                    m_errorColumn.PropertyChanged += OnErrorColumnPropertyChanged;
            }

            if (errorColumn != null)
            {
                CanApply = false;
                // An empty name shows as a dash, giving "Column '-': " followed by the first
                // error.
                Error = $"Column '{(string.IsNullOrEmpty(errorColumn.Name) ? "-" : errorColumn.Name)}': {errorColumn.FirstError}";
            }
            else
            {
                CanApply = true;
                Error = null;
            }
        }

        internal void UpdateHasReRunPipelineWarning()
        {
            // Only ObjectCount and ObjectFeature columns count toward the comparison, and columns
            // whose definition converts to null are dropped.
            IEnumerable<ColumnDefinition> otuputColums = Columns.Where(column => column.Type?.Value == ColumnType.ObjectCount).Select(column => column.ToColumnDefinition()).WhereNotNull();
            IEnumerable<ColumnDefinition> distributedColumns = Columns.Where(column => column.Type?.Value == ColumnType.ObjectFeature).Select(column => column.ToColumnDefinition()).WhereNotNull();
            AggregateFeatureInfo[] currentInfos = ConfigAggregateViewModelFactory.GetAggregateFeatureInfo(otuputColums, distributedColumns);
            // SequenceEqual is order-sensitive, so reordering the same definitions also raises the
            // warning.
            HasWarning = m_pipelineHasAggregationResults && !currentInfos.SequenceEqual(m_originalAggregateFeatureInfo);
        }

        private void UpdateHasColumns()
        {
            HasColumns = Columns.Any();
        }

        private void UpdateFilterCollection()
        {
            // Setting Filter again on the same default view re-evaluates every item. The first
            // visible column is then selected, or none if nothing matches, which also clears the
            // editor.
            ICollectionView view = System.Windows.Data.CollectionViewSource.GetDefaultView(Columns);
            view.Filter = DoesColumnMatchFilter;
            m_filteredColumnsCollection = view;
            OnPropertyChanged(nameof(FilteredColumnsCollection));
            m_filteredColumnsCollection.MoveCurrentToFirst();
            CurrentColumn = (ColumnViewModel?)m_filteredColumnsCollection.CurrentItem;
        }

        private bool DoesColumnMatchFilter(object obj)
        {
            if (obj is ColumnViewModel column)
            {
                bool matches = true;
                // An empty filter shows every column; otherwise the name must contain the filter
                // text, ignoring case. A null name never matches.
                if (!string.IsNullOrEmpty(FilterString))
                    matches = column?.Name?.Contains(FilterString, StringComparison.OrdinalIgnoreCase) ?? false;
                return matches;
            }
            // Items that are not columns are hidden.
            return false;
        }

        private void Remove_Execute(ColumnViewModel? column)
        {
            if (column != null)
            {
                // Removing raises CollectionChanged first, which unhooks the column and recomputes
                // the flags before the column is told it was removed.
                Columns.Remove(column);
                column.Removed(this);
                // When the removed column was selected, or nothing was selected, the first visible
                // column is selected, or null if none remain visible.
                if (CurrentColumn == column || CurrentColumn == null)
                {
                    m_filteredColumnsCollection.MoveCurrentToFirst();
                    CurrentColumn = ((ColumnViewModel?)m_filteredColumnsCollection.CurrentItem);
                }
            }
        }

        private void Reset_Execute()
        {
            // Clearing raises a single reset notification, which recomputes HasColumns, the error
            // state and the warning.
            Columns?.Clear();
        }

        internal void AddColumn_Execute()
        {
            ColumnViewModel column = AddEditColumnViewModel.CreateNew(this);
            // Adding before selecting means the column is already hooked when its editor is
            // created.
            Columns.Add(column);
            CurrentColumn = column;
        }

        private void OnColumnsCollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Handlers follow membership so that only columns still in the list drive the
            // recomputations.
            if (e.OldItems != null)
                foreach (ColumnViewModel item in e.OldItems)
                    item.PropertyChanged -= OnColumnPropertyChanged;
            if (e.NewItems != null)
                foreach (ColumnViewModel item in e.NewItems)
                    item.PropertyChanged += OnColumnPropertyChanged;

            // Runs after every change, including a clear, so CanApply, HasColumns and HasWarning
            // never lag behind the list.
            NotifyColumnErrorChanged();
            UpdateHasColumns();
            UpdateHasReRunPipelineWarning();
        }

        private void OnColumnPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // These properties change the column's definition, so the re-run warning must be
                // checked again.
                case nameof(ColumnViewModel.SelectedTag):
                case nameof(ColumnViewModel.ObjectFeature):
                case nameof(ColumnViewModel.Type):
                    UpdateHasReRunPipelineWarning();
                    break;
                case nameof(ColumnViewModel.HasErrors):
                case nameof(ColumnViewModel.FirstError):
                    NotifyColumnErrorChanged();
                    break;
                case nameof(ColumnViewModel.Name):
                    // A rename can change whether the column matches, so the view is refiltered
                    // only while a filter is set. Note that refiltering also moves the selection
                    // to the first visible column.
                    if (!string.IsNullOrEmpty(FilterString))
                        UpdateFilterCollection();
                    break;
                default: break;
            }
        }

        private void OnErrorColumnPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only name changes matter here, because errors on this column already arrive through
            // OnColumnPropertyChanged.
            if (e.PropertyName == nameof(ColumnViewModel.Name))
                NotifyColumnErrorChanged();
        }
    }
}
