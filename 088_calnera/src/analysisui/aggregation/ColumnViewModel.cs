/*
 * Edits one output column of an aggregate configuration, which can be an object count per tag, an
 * aggregated object feature, a ratio or product of two other columns, or a metadata field. Every
 * editable property setter passes through HandlePropertyChanged. That method raises the
 * notification, refreshes the derived unit, suggests a unique name, revalidates the affected
 * fields and then recomputes IsModified by comparing ToColumnDefinition with the original
 * definition. All columns share the parent's column collection. Each column listens to that
 * collection and to the two operand columns it references, so calculations drop removed or
 * unusable operands and follow their units. A name change revalidates sibling names and renames
 * calculation columns that reference this one.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using calnera.browser.gradients;
using calnera.objectstore;
using calnera.objectstore.features;
using calnera.objectstore.features.aggregation;
using calnera.objectstore.features.aggregation.json;
using calnera.objectstoreui.features;
using calnera.units;
using calnera.units.dimensions;
using Vision.Wpf.Controls;

namespace calnera.analysisui.aggregation
{
    /// <summary>
    /// Errors are stored per property name through SetError and ClearErrors, so each validator owns
    /// the error slot of the property it checks.
    /// </summary>
    public class ColumnViewModel : DataErrorInfoModel
    {
        private const double DefaultGradientRangeMin = 0.0;
        /// <summary>
        /// Calculation columns start with a range of 0 to 1, and all other types start with 0 to
        /// 1000. Both bounds are unitless until MeasureInfo changes.
        /// </summary>
        private const double DefaultCalculationGradientRangeMax = 1.0;
        private const double DefaultGradientRangeMax = 1000.0;

        private string m_name;
        private bool m_autoGenerateName;
        private bool m_isModified;

        /// <summary>
        /// Read for IsLoading, which suppresses name suggestions, and for CurrentColumn, whose tag
        /// a new feature column may copy.
        /// </summary>
        protected readonly ConfigAggregateViewModel m_parent;
        /// <summary>
        /// This is the baseline for IsModified. While it is null the column counts as modified.
        /// </summary>
        protected ColumnDefinition? m_originalcolumnDef;

        private ObjectTagInfo? m_tag;
        /// <summary>
        /// Backs SelectedAggregation. UpdateMeasureInfo reads this field directly to pick the unit
        /// rule.
        /// </summary>
        private DisplayItem<AggregationValue>? m_method;
        private FeatureItem? m_objectFeature;
        private ColumnViewModel? m_firstColumn;
        private ColumnViewModel? m_secondColumn;
        private DisplayItem<CalculationFormula>? m_formula;
        private DisplayItem<string>? m_selectedMetadata;
        private GradientDescriptor? m_gradient;
        private MeasureInfo m_measureInfo;
        /// <summary>
        /// Each bound holds the edited text together with its parsed base value. The text
        /// properties change StringValue in place, while SetGradientRange replaces the whole value.
        /// </summary>
        private UnitValue m_minValue;
        private UnitValue m_maxValue;
        private bool m_useAutomaticRange;

        private DisplayItem<ColumnType> m_type;

        /// <summary>
        /// The shared collections are copied from the parent before InitializeAndValidateForType
        /// runs, because initialization and validation read ExistingColumns and ObjectTags.
        /// Gradient, UseAutomaticRange and AutoGenerateName are set through their setters, so each
        /// one already runs the full notification, validation and IsModified path.
        /// </summary>
        public ColumnViewModel(ConfigAggregateViewModel parent, DisplayItem<ColumnType> type)
        {
            m_parent = parent;
            m_type = type;

            SelectFeatureCommand = RelayCommand.Create(SelectFeature_Execute);

            ObjectTags = parent.ObjectTags;
            ExistingColumns = parent.Columns;
            RemoveCommand = parent.RemoveCommand;
            GradientList = parent.GradientList;
            Gradient = parent.GradientList.FirstOrDefault(x => x.Id == ConfigAggregateViewModelFactory.DefaultGradientID);
            UseAutomaticRange = true;
            AutoGenerateName = true;
            // Writing the field directly skips the MeasureInfo setter and therefore skips
            // OnMeasureInfoChanged, which would read m_minValue before the next lines assign it.
            m_measureInfo = KnownMeasureInfos.Unitless;

            double minDefault = DefaultGradientRangeMin;
            double maxDefault = ((ColumnType)m_type == ColumnType.Calculation) ? DefaultCalculationGradientRangeMax : DefaultGradientRangeMax;

            m_minValue = new UnitValue(minDefault, KnownMeasureInfos.Unitless);
            m_maxValue = new UnitValue(maxDefault, KnownMeasureInfos.Unitless);

            // Keeps operand references and name uniqueness in step when columns are added to or
            // removed from the shared collection.
            parent.Columns.CollectionChanged += OnColumnCollection_Changed;

            // Passing true lets a new feature column copy the tag of the parent's current feature
            // column.
            InitializeAndValidateForType(true);
        }

        public ICommand SelectFeatureCommand { get; }
        public ICommand RemoveCommand { get; }

        /// <summary>
        /// Setting Name by hand leaves AutoGenerateName unchanged. Auto-suggestions write m_name
        /// through SetProperty instead, so they do not re-enter this setter.
        /// </summary>
        public string? Name
        {
            get { return m_name; }
            set
            {
                if (m_name != value)
                {
                    m_name = value!;
                    HandlePropertyChanged();
                }
            }
        }

        public bool AutoGenerateName
        {
            get { return m_autoGenerateName; }
            set
            {
                if (m_autoGenerateName != value)
                {
                    m_autoGenerateName = value;
                    HandlePropertyChanged();
                }
            }
        }

        /// <summary>
        /// The private setter raises only a plain notification and does not call
        /// HandlePropertyChanged. This keeps UpdateModifiedState from calling itself again.
        /// </summary>
        public bool IsModified
        {
            get { return m_isModified; }
            private set
            {
                if (m_isModified != value)
                {
                    m_isModified = value;
                    OnPropertyChanged(nameof(IsModified));
                }
            }
        }

        public ObservableCollection<ColumnViewModel> ExistingColumns { get; }

        /// <summary>
        /// Null is ignored. A new type re-runs initialization, which fills only the fields that are
        /// still empty, so selections from the previous type carry over (for example SelectedTag
        /// when switching from count to feature). Calculations that use this column listen for the
        /// Type notification. This setter bypasses HandlePropertyChanged, so it updates IsModified
        /// itself.
        /// </summary>
        public DisplayItem<ColumnType> Type
        {
            get { return m_type; }
            set
            {
                if (m_type != value)
                {
                    if (value != null)
                    {
                        m_type = value;
                        InitializeAndValidateForType(false);
                        OnPropertyChanged(nameof(Type));
                        UpdateModifiedState();
                    }
                }
            }
        }

        public IReadOnlyList<ObjectTagInfo> ObjectTags { get; }
        public ObjectTagInfo? SelectedTag
        {
            get { return m_tag; }
            set
            {
                if (m_tag != value)
                {
                    m_tag = value;
                    HandlePropertyChanged();
                }
            }
        }
        public FeatureItem? ObjectFeature
        {
            get { return m_objectFeature; }
            set
            {
                if (m_objectFeature != value)
                {
                    m_objectFeature = value;
                    HandlePropertyChanged();
                }
            }
        }
        public DisplayItem<AggregationValue>? SelectedAggregation
        {
            get { return m_method; }
            set
            {
                if (m_method != value)
                {
                    m_method = value;
                    HandlePropertyChanged();
                }
            }
        }
        public DisplayItem<CalculationFormula>? Formula
        {
            get { return m_formula; }
            set
            {
                if (m_formula != value)
                {
                    m_formula = value;
                    HandlePropertyChanged();
                }
            }
        }
        /// <summary>
        /// Moves the PropertyChanged subscription from the old operand to the new one. This column
        /// then reacts only to the MeasureInfo and Type changes of its current operands.
        /// </summary>
        public ColumnViewModel? FirstColumn
        {
            get { return m_firstColumn; }
            set
            {
                if (m_firstColumn != value)
                {
                    if (m_firstColumn != null) m_firstColumn.PropertyChanged -= OnRequiredColumnPropertyChanged;
                    m_firstColumn = value;
                    if (m_firstColumn != null) m_firstColumn.PropertyChanged += OnRequiredColumnPropertyChanged;
                    HandlePropertyChanged();
                }
            }
        }
        public ColumnViewModel? SecondColumn
        {
            get { return m_secondColumn; }
            set
            {
                if (m_secondColumn != value)
                {
                    if (m_secondColumn != null) m_secondColumn.PropertyChanged -= OnRequiredColumnPropertyChanged;
                    m_secondColumn = value;
                    if (m_secondColumn != null) m_secondColumn.PropertyChanged += OnRequiredColumnPropertyChanged;
                    HandlePropertyChanged();
                }
            }
        }
        public DisplayItem<string>? SelectedMetadata
        {
            get { return m_selectedMetadata; }
            set
            {
                if (m_selectedMetadata != value)
                {
                    m_selectedMetadata = value;
                    HandlePropertyChanged();
                }
            }
        }

        public bool UseAutomaticRange
        {
            get { return m_useAutomaticRange; }
            set
            {
                if (m_useAutomaticRange != value)
                {
                    m_useAutomaticRange = value;
                    HandlePropertyChanged();
                }
            }
        }
        /// <summary>
        /// The text is parsed inside UnitValue. ValidateRange, reached through
        /// HandlePropertyChanged, reports whether the result is usable.
        /// </summary>
        public string MinGradientRangeText
        {
            get { return m_minValue.StringValue; }
            set
            {
                if (m_minValue.StringValue != value)
                {
                    m_minValue.StringValue = value;
                    HandlePropertyChanged();
                }
            }
        }
        public string MaxGradientRangeText
        {
            get { return m_maxValue.StringValue; }
            set
            {
                if (m_maxValue.StringValue != value)
                {
                    m_maxValue.StringValue = value;
                    HandlePropertyChanged();
                }
            }
        }
        /// <summary>
        /// On a change, HandlePropertyChanged calls OnMeasureInfoChanged, which moves both range
        /// bounds to the new unit. Calculations that use this column recompute their own unit.
        /// </summary>
        public MeasureInfo MeasureInfo
        {
            get { return m_measureInfo; }
            set
            {
                if (m_measureInfo != value)
                {
                    m_measureInfo = value;
                    HandlePropertyChanged();
                }
            }
        }
        public List<GradientDescriptor> GradientList { get; }
        public GradientDescriptor? Gradient
        {
            get { return m_gradient; }
            set
            {
                if (m_gradient != value)
                {
                    m_gradient = value;
                    HandlePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Both numbers are read in the current MeasureInfo. This path goes through
        /// SetGradientRange and not HandlePropertyChanged, so IsModified is not recomputed by this
        /// call.
        /// </summary>
        public void InitializeRange(double minValue, double maxValue)
        {
            SetGradientRange(new UnitValue(minValue, m_measureInfo), new UnitValue(maxValue, m_measureInfo));
        }

        /// <summary>
        /// The dependency check is transitive. For a column that is not a calculation,
        /// ResolveDependencies returns an empty set, so this always gives false.
        /// </summary>
        public bool DependsOn(ColumnViewModel column)
        {
            var deps = ResolveDependencies();
            return deps.Contains(column);
        }

        /// <summary>
        /// Returns null until the name and every selection the current type needs are present; a
        /// null or unknown type also gives null. The feature member is taken by position ValueIndex
        /// in the member list. A calculation stores its operands by their current names, so
        /// renaming an operand changes this definition. Metadata columns carry no range or
        /// gradient.
        /// </summary>
        public ColumnDefinition? ToColumnDefinition()
        {
            var name = Name;
            var tag = SelectedTag;
            var feature = ObjectFeature;
            var agg = SelectedAggregation?.Value;
            var formula = Formula?.Value;
            var firstCol = FirstColumn?.Name;
            var secondCol = SecondColumn?.Name;

            if (name == null)
                return null;

            switch (Type?.Value)
            {
                case ColumnType.ObjectFeature:
                    if (tag == null || feature == null || agg == null)
                        return null;
                    var member = feature.Feature.GetFeatureMemberInfos()[feature.ValueIndex];
                    return ColumnDefinition.CreateFeatureColumn(name, tag, feature.Feature.Id, member.Name, member.MeasureInfo, agg.Value, GetGradientRange(), GetGradientInfo());
                case ColumnType.ObjectCount:
                    if (tag == null)
                        return null;
                    return ColumnDefinition.CreateCountColumn(name, tag, GetGradientRange(), GetGradientInfo());
                case ColumnType.Calculation:
                    if (formula == null || firstCol == null || secondCol == null)
                        return null;
                    return ColumnDefinition.CreateCalculationColumn(name, formula.Value, firstCol, secondCol, GetGradientRange(), GetGradientInfo());
                case ColumnType.Metadata:
                    var m = SelectedMetadata?.Value;
                    if (m == null)
                        return null;
                    return ColumnDefinition.CreateMetadataColumn(name, m);
            }

            return null;
        }

        /// <summary>
        /// Hook that runs when the column is removed from the parent. It does nothing here.
        /// </summary>
        public virtual void Removed(ConfigAggregateViewModel parent)
        {
        }

        /// <summary>
        /// Breadth-first walk over the operand columns of calculations. For A = B / C and B = D ×
        /// E, A gets {B, C, D, E}. The set lets each column be enqueued at most once after the
        /// start, so a cycle still ends; in a cycle the result includes this column itself.
        /// </summary>
        private HashSet<ColumnViewModel> ResolveDependencies()
        {
            if ((ColumnType)m_type != ColumnType.Calculation)
                return new HashSet<ColumnViewModel>();

            var queue = new Queue<ColumnViewModel>();
            queue.Enqueue(this);
            var dependencies = new HashSet<ColumnViewModel>();

            while (queue.TryDequeue(out var col))
            {
                if (col.Type?.Value == ColumnType.Calculation)
                {
                    if (col.FirstColumn != null && !dependencies.Contains(col.FirstColumn))
                    {
                        dependencies.Add(col.FirstColumn);
                        queue.Enqueue(col.FirstColumn);
                    }
                    if (col.SecondColumn != null)
                    {
                        if (!dependencies.Contains(col.SecondColumn))
                        {
                            dependencies.Add(col.SecondColumn);
                            queue.Enqueue(col.SecondColumn);
                        }
                    }
                }
            }
            return dependencies;
        }

        /// <summary>
        /// Setting the baseline recomputes IsModified at once against the current state.
        /// </summary>
        public void SetOriginalColumnDef(ColumnDefinition columnDef)
        {
            m_originalcolumnDef = columnDef;
            UpdateModifiedState();
        }

        /// <summary>
        /// True when the name is exactly the suggestion, or the suggestion plus a space and an
        /// integer. With the suggestion "Cells count", both "Cells count" and "Cells count 2"
        /// match, but "Cells count x" does not.
        /// </summary>
        internal bool IsNameAutoGenerated()
        {
            var autoGenName = AutoNameSuggestion();

            if (string.IsNullOrEmpty(autoGenName) || string.IsNullOrEmpty(Name))
                return false;

            if (Name == autoGenName)
                return true;

            return Name.StartsWith(autoGenName + " ") && int.TryParse(Name.Substring(autoGenName.Length + 1), out _);
        }

        /// <summary>
        /// Decides whether this column may be an operand of calculationColumn. Metadata columns
        /// never qualify, and a column cannot use itself. A calculation that already depends on
        /// calculationColumn is refused too, since using it would close a cycle.
        /// </summary>
        internal bool IsValidForCalculation(ColumnViewModel? calculationColumn)
        {
            if (m_type.Value == ColumnType.Metadata)
                return false;

            if (this == calculationColumn)
                return false;

            if (calculationColumn != null && m_type.Value == ColumnType.Calculation && DependsOn(calculationColumn))
                return false;

            return true;
        }

        /// <summary>
        /// Missing selections become empty text inside the pattern, so a count column with no tag
        /// suggests " count". Every formula other than Ratio, including none, is labelled
        /// "Product". One example result is "Ratio (Area - Count)".
        /// </summary>
        private string AutoNameSuggestion()
        {
            var suggestion = string.Empty;
            switch (m_type.Value)
            {
                case ColumnType.ObjectCount:
                    suggestion = $"{SelectedTag?.Name} count";
                    break;

                case ColumnType.ObjectFeature:
                    suggestion = $"{ObjectFeature?.FullName} ({SelectedAggregation?.DisplayName}) for {SelectedTag?.Name}";
                    break;

                case ColumnType.Calculation:
                    var fType = Formula?.Value == CalculationFormula.Ratio ? "Ratio" : "Product";
                    suggestion = $"{fType} ({FirstColumn?.Name} - {SecondColumn?.Name})";
                    break;

                case ColumnType.Metadata:
                    suggestion = SelectedMetadata?.DisplayName ?? "";
                    break;
            }

            return suggestion;
        }

        /// <summary>
        /// This column is left out of the name set, so its own current name does not count as a
        /// collision.
        /// </summary>
        private string UniqueAutoNameSuggestion()
        {
            HashSet<string> existingNames = new HashSet<string>(ExistingColumns.Where(c => c != this).Select(c => c.Name));
            return ColumnNaming.CreateUniqueName(AutoNameSuggestion(), existingNames);
        }

        /// <summary>
        /// A column with no original definition is always modified. Otherwise it is modified when
        /// its current definition is unequal to the original.
        /// </summary>
        private void UpdateModifiedState()
        {
            IsModified = m_originalcolumnDef == null ||
                         m_originalcolumnDef != ToColumnDefinition();
        }

        /// <summary>
        /// Skipped while the parent is loading, so names read from a stored configuration are kept.
        /// The name is written through SetProperty, which returns whether it changed. Only a real
        /// change revalidates sibling names and renames dependent calculations, and that renaming
        /// can cascade along chains of calculations.
        /// </summary>
        private void SuggestColumnNameIfNeeded()
        {
            if (m_parent.IsLoading)
                return;

            bool changed = false;
            if (AutoGenerateName)
            {
                string suggestedName = UniqueAutoNameSuggestion();
                changed = SetProperty(ref m_name, suggestedName, nameof(Name));
                ValidateName();
            }

            if (changed)
            {
                ValidateOtherColumnNames();
                UpdateDependentColumnNameIfNeeded();
            }
        }

        /// <summary>
        /// Prefers the first tag that no other column uses, then falls back to the first tag. The
        /// result stays null when there are no tags. An existing tag is kept.
        /// </summary>
        private void InitializeCountColumn()
        {
            if (SelectedTag == null)
            {
                var usedOutputTags = ExistingColumns.Where(c => c != this).Select(x => x.SelectedTag).ToHashSet();
                SelectedTag = ObjectTags.FirstOrDefault(t => !usedOutputTags.Contains(t)) ?? ObjectTags.FirstOrDefault();
            }
        }

        /// <summary>
        /// When a new column is added while the parent's current column is a feature column, that
        /// column's tag is copied. Otherwise the first tag is used.
        /// </summary>
        private void InitializeFeatureColumn(bool isNewColumnAdded)
        {
            if (SelectedTag == null)
            {
                SelectedTag = isNewColumnAdded && m_parent.CurrentColumn?.Type?.Value == ColumnType.ObjectFeature ? m_parent.CurrentColumn?.SelectedTag : null;
                SelectedTag ??= ObjectTags.FirstOrDefault();
            }


            // The aggregation defaults to the first option that DisplayItemHelper offers.
            if (SelectedAggregation == null)
                SelectedAggregation = DisplayItemHelper.GetAggregationOptions().First();
        }

        /// <summary>
        /// Operand candidates come from AddEditColumnViewModel.GetColumnOptions. Each operand is
        /// filled only if empty, avoiding the other operand. With a single candidate, SecondColumn
        /// stays null and validation flags it. Each assignment goes through the setters, so the
        /// unit and name update as well.
        /// </summary>
        private void InitializeCalculationColumn()
        {
            IReadOnlyList<ColumnViewModel> options = AddEditColumnViewModel.GetColumnOptions(ExistingColumns, this);

            Formula ??= DisplayItemHelper.RatioFormula;
            FirstColumn ??= options.FirstOrDefault(c => c != SecondColumn);
            SecondColumn ??= options.FirstOrDefault(c => c != FirstColumn);
        }

        /// <summary>
        /// Prefers a metadata field not yet used by another metadata column, then falls back to the
        /// first field.
        /// </summary>
        private void InitializeMetadataColumn()
        {
            HashSet<DisplayItem<string>> usedMetadata = ExistingColumns
                .Where(c => c != this && c.Type?.Value == ColumnType.Metadata)
                .Select(x => x.SelectedMetadata)
                .ToHashSet();

            SelectedMetadata ??= DisplayItemHelper.GetMetadataOptions().FirstOrDefault(t => !usedMetadata.Contains(t))
                ?? DisplayItemHelper.GetMetadataOptions().FirstOrDefault();
        }

        /// <summary>
        /// Errors are cleared first so that errors on fields of the previous type do not linger.
        /// The unit is updated after initialization because it depends on the new selections. The
        /// name is suggested after that so it reflects those selections.
        /// </summary>
        private void InitializeAndValidateForType(bool isNewColumnAdded)
        {
            ClearAllErrors();
            switch (m_type.Value)
            {
                case ColumnType.ObjectCount:
                    InitializeCountColumn();
                    ValidateSelectedTag();
                    ValidateRange();
                    break;
                case ColumnType.ObjectFeature:
                    InitializeFeatureColumn(isNewColumnAdded);
                    ValidateSelectedFeature();
                    ValidateSelectedTag();
                    ValidateRange();
                    break;
                case ColumnType.Calculation:
                    InitializeCalculationColumn();
                    ValidateSelectedCalculationColumns();
                    ValidateRange();
                    break;
                case ColumnType.Metadata:
                    InitializeMetadataColumn();
                    ValidateSelectedMetadata();
                    break;
            }
            UpdateMeasureInfo();

            SuggestColumnNameIfNeeded();
            ValidateName();
        }

        /// <summary>
        /// Bounds are stored as base values, so the stored range does not depend on the unit used
        /// for display.
        /// </summary>
        private GradientRange GetGradientRange()
        {
            return new GradientRange
            {
                Min = m_minValue.NumericBaseValue,
                Max = m_maxValue.NumericBaseValue,
                UseAutomatic = UseAutomaticRange,
            };
        }

        /// <summary>
        /// Returns null when no gradient is chosen. The gradient id is stored as a string.
        /// </summary>
        private GradientInfo? GetGradientInfo()
        {
            if (m_gradient == null)
                return null;

            return GradientInfo.FromColorGradient(
                m_gradient.Id.ToString(),
                m_gradient.Name,
                m_gradient.Gradient);
        }

        /// <summary>
        /// The base numbers stay the same and only the unit attached to them changes, so the range
        /// keeps its meaning after a unit switch.
        /// </summary>
        private void OnMeasureInfoChanged(MeasureInfo newValue)
        {
            var minValue = new UnitValue(m_minValue.NumericBaseValue, newValue);
            var maxValue = new UnitValue(m_maxValue.NumericBaseValue, newValue);

            SetGradientRange(minValue, maxValue);
        }

        /// <summary>
        /// Both bounds are replaced before validation runs, so the check that max is greater than
        /// min sees the new pair.
        /// </summary>
        private void SetGradientRange(UnitValue minValue, UnitValue maxValue)
        {
            SetProperty(ref m_minValue, minValue, nameof(MinGradientRangeText));
            SetProperty(ref m_maxValue, maxValue, nameof(MaxGradientRangeText));

            ValidateRange();
        }

        /// <summary>
        /// Drops operands that are no longer in the collection. The name is revalidated because
        /// adding or removing a column can create or resolve a duplicate name.
        /// </summary>
        private void OnColumnCollection_Changed(object? sender, NotifyCollectionChangedEventArgs e)
        {
            if (FirstColumn != null && !ExistingColumns.Contains(FirstColumn))
                FirstColumn = null;

            if (SecondColumn != null && !ExistingColumns.Contains(SecondColumn))
                SecondColumn = null;

            ValidateName();
        }

        /// <summary>
        /// Listens to both operands without checking which one sent the event. An operand's new
        /// unit changes this calculation's unit. After an operand's type changes, both operands are
        /// rechecked and cleared if they are no longer usable, for example after one becomes a
        /// metadata column.
        /// </summary>
        private void OnRequiredColumnPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(MeasureInfo))
            {
                UpdateMeasureInfo();
            }
            else if (e.PropertyName == nameof(Type))
            {
                if (FirstColumn != null)
                {
                    if (!ExistingColumns.Contains(FirstColumn) || !FirstColumn.IsValidForCalculation(this))
                        FirstColumn = null;
                }

                if (SecondColumn != null)
                {
                    if (!ExistingColumns.Contains(SecondColumn) || !SecondColumn.IsValidForCalculation(this))
                        SecondColumn = null;
                }
            }
        }

        /// <summary>
        /// A feature column takes its unit from the member whose Index matches ValueIndex, or
        /// unitless if there is none. Metadata has no branch here, so its unit is left unchanged.
        /// </summary>
        private void UpdateMeasureInfo()
        {
            switch (m_type.Value)
            {
                case ColumnType.ObjectFeature:
                    var measureInfo = ObjectFeature?.Feature?.GetFeatureMemberInfos().FirstOrDefault(m => m.Index == ObjectFeature?.ValueIndex)?.MeasureInfo;
                    if (measureInfo == null)
                    {
                        MeasureInfo = KnownMeasureInfos.Unitless;
                        return;
                    }

                    // Variance squares the dimensions. Sum, Min, Max, Mean and SD keep the
                    // member's unit. Any other aggregation, or none, is unitless.
                    var info = m_method?.Value switch
                    {
                        AggregationValue.Variance => DynamicMeasureInfo.Create(Dimensions.Product(measureInfo.Dimensions, measureInfo.Dimensions)),
                        AggregationValue.Sum or
                        AggregationValue.Min or
                        AggregationValue.Max or
                        AggregationValue.Mean or
                        AggregationValue.SD => measureInfo,
                        _ => KnownMeasureInfos.Unitless,
                    };

                    MeasureInfo = info;
                    break;
                case ColumnType.Calculation:
                    {
                        // A missing operand counts as unitless. A Ratio divides the operand
                        // dimensions and a Product multiplies them, so Length × Length gives an
                        // area.
                        var first = FirstColumn?.MeasureInfo ?? KnownMeasureInfos.Unitless;
                        var second = SecondColumn?.MeasureInfo ?? KnownMeasureInfos.Unitless;

                        MeasureInfo = Formula?.Value switch
                        {
                            CalculationFormula.Ratio => DynamicMeasureInfo.Create(Dimensions.Ratio(first.Dimensions, second.Dimensions)),
                            CalculationFormula.Product => DynamicMeasureInfo.Create(Dimensions.Product(first.Dimensions, second.Dimensions)),
                            _ => KnownMeasureInfos.Unitless,
                        };
                        break;
                    }
                case ColumnType.ObjectCount:
                    MeasureInfo = KnownMeasureInfos.Unitless;
                    break;
            }
        }

        /// <summary>
        /// Opens a modal dialog. A click on a node that yields an item sets ObjectFeature and
        /// closes the dialog with OK, while clicks on other nodes do nothing. The dialog is
        /// disposed after ShowDialog returns.
        /// </summary>
        private void SelectFeature_Execute()
        {
            using var dialog = new SingleFeatureSelectionDialog();

            dialog.FeatureTreeView.NodeMouseClick += (s, e) =>
            {
                var item = dialog.FeatureTreeView.GetSelectedItem();
                if (item != null)
                {
                    ObjectFeature = item;
                    dialog.DialogResult = System.Windows.Forms.DialogResult.OK;
                    dialog.Close();
                }
            };

            dialog.ShowDialog();
        }

        /// <summary>
        /// CallerMemberName supplies the name of the calling setter. The notification is raised
        /// first, then the updates that depend on that property. IsModified is recomputed last so
        /// it sees every change, including name suggestions and unit changes.
        /// </summary>
        private void HandlePropertyChanged([CallerMemberName]string propertyName = "")
        {
            OnPropertyChanged(propertyName);
            switch (propertyName)
            {
                // A new name can create or clear duplicates on siblings. It also changes the
                // suggested names of calculations that reference this column.
                case nameof(Name):
                    ValidateName();
                    ValidateOtherColumnNames();
                    UpdateDependentColumnNameIfNeeded();
                    break;
                case nameof(AutoGenerateName):
                    SuggestColumnNameIfNeeded();
                    break;
                case nameof(SelectedTag):
                    SuggestColumnNameIfNeeded();
                    ValidateSelectedTag();
                    break;
                case nameof(ObjectFeature):
                    UpdateMeasureInfo();
                    SuggestColumnNameIfNeeded();
                    ValidateSelectedFeature();
                    break;
                case nameof(SelectedAggregation):
                    UpdateMeasureInfo();
                    SuggestColumnNameIfNeeded();
                    ValidateAggregation();
                    break;
                case nameof(Formula):
                    UpdateMeasureInfo();
                    SuggestColumnNameIfNeeded();
                    ValidateFormula();
                    break;

                case nameof(FirstColumn):
                case nameof(SecondColumn):
                    UpdateMeasureInfo();
                    SuggestColumnNameIfNeeded();
                    ValidateSelectedCalculationColumns();
                    break;
                case nameof(SelectedMetadata):
                    SuggestColumnNameIfNeeded();
                    ValidateSelectedMetadata();
                    break;
                case nameof(MinGradientRangeText):
                case nameof(MaxGradientRangeText):
                    ValidateRange();
                    break;
                case nameof(UseAutomaticRange):
                    ValidateGradientMode();
                    break;
                case nameof(MeasureInfo):
                    OnMeasureInfoChanged(MeasureInfo);
                    break;
            }
            UpdateModifiedState();
        }

        /// <summary>
        /// Covers only calculations that reference this column directly and auto-generate their
        /// names. Their definitions contain this column's name, so their IsModified is refreshed
        /// too.
        /// </summary>
        private void UpdateDependentColumnNameIfNeeded()
        {
            foreach (ColumnViewModel column in ExistingColumns.Where(IsCalculationUsingThisColumn))
            {
                if (column.AutoGenerateName)
                {
                    column.SuggestColumnNameIfNeeded();
                    column.UpdateModifiedState();
                }
            }
        }

        /// <summary>
        /// Sibling uniqueness errors depend on this name. Renaming this column from "X" to "Y"
        /// clears the duplicate error on another column still named "X".
        /// </summary>
        private void ValidateOtherColumnNames()
        {
            foreach (ColumnViewModel column in ExistingColumns.Where(c => c != this))
                column.ValidateName();
        }

        /// <summary>
        /// The first failing rule sets the message, so an empty name reports only the validity
        /// message and not the uniqueness one.
        /// </summary>
        private void ValidateName()
        {
            if (ExistingColumns == null)
            {
                ClearErrors(nameof(Name));
                return;
            }

            if (string.IsNullOrEmpty(Name))
            {
                SetError(nameof(Name), "Name must be a valid value.");
                return;
            }

            if (ExistingColumns.Any(c => c != this && c.Name == Name))
            {
                SetError(nameof(Name), "Name must be a unique value.");
                return;
            }

            ClearErrors(nameof(Name));
        }

        /// <summary>
        /// An automatic range ignores the typed bounds, so their errors are removed. A manual range
        /// needs them checked.
        /// </summary>
        private void ValidateGradientMode()
        {
            if (UseAutomaticRange)
            {
                ClearErrors(nameof(MinGradientRangeText));
                ClearErrors(nameof(MaxGradientRangeText));
            }
            else
            {
                ValidateRange();
            }
        }

        /// <summary>
        /// Metadata columns have no range, so their range errors are cleared and nothing else is
        /// checked.
        /// </summary>
        private void ValidateRange()
        {
            if ((ColumnType)m_type == ColumnType.Metadata)
            {
                ClearErrors(nameof(MinGradientRangeText));
                ClearErrors(nameof(MaxGradientRangeText));
                return;
            }

            if (m_minValue.IsValid)
            {
                ClearErrors(nameof(MinGradientRangeText));
            }
            else
            {
                var message = m_minValue.HasUnit
                    ? $"Invalid minimum range value (unit: {m_minValue.Symbol})."
                    : "Invalid minimum range value.";
                SetError(nameof(MinGradientRangeText), message);
            }

            // Max must be strictly greater than min in base units, so min 5 and max 5 is an error.
            // The comparison runs only when min parsed.
            if (m_maxValue.IsValid)
            {
                if (m_minValue.IsValid && m_maxValue.NumericBaseValue <= m_minValue.NumericBaseValue)
                    SetError(nameof(MaxGradientRangeText), "Maximum range must be greater than minimum range.");
                else
                    ClearErrors(nameof(MaxGradientRangeText));
            }
            else
            {
                var message = m_maxValue.HasUnit
                    ? $"Invalid maximum range value (unit: {m_maxValue.Symbol})."
                    : "Invalid maximum range value.";
                SetError(nameof(MaxGradientRangeText), message);
            }
        }

        /// <summary>
        /// Both operands are required and must differ. When the type is not Calculation, the errors
        /// are cleared.
        /// </summary>
        private void ValidateSelectedCalculationColumns()
        {
            if ((ColumnType)m_type != ColumnType.Calculation)
            {
                ClearErrors(nameof(FirstColumn));
                ClearErrors(nameof(SecondColumn));
                return;
            }

            if (FirstColumn == null)
            {
                SetError(nameof(FirstColumn), "A valid column must be selected.");
            }
            else
            {
                ClearErrors(nameof(FirstColumn));
            }

            if (SecondColumn == null)
            {
                SetError(nameof(SecondColumn), "A valid column must be selected.");
            }
            else if (FirstColumn == SecondColumn)
            {
                SetError(nameof(SecondColumn), "First and second columns must be different.");
            }
            else
            {
                ClearErrors(nameof(SecondColumn));
            }
        }

        /// <summary>
        /// Applies only to metadata columns. For every other type, the error is cleared.
        /// </summary>
        private void ValidateSelectedMetadata()
        {
            if ((ColumnType)m_type != ColumnType.Metadata)
            {
                ClearErrors(nameof(SelectedMetadata));
                return;
            }

            if (SelectedMetadata == null)
            {
                var message = $"Invalid metadata selection!";
                SetError(nameof(SelectedMetadata), message);
                return;
            }

            ClearErrors(nameof(SelectedMetadata));
        }

        /// <summary>
        /// Applies only to feature columns. For every other type, the error is cleared.
        /// </summary>
        private void ValidateAggregation()
        {
            if ((ColumnType)m_type != ColumnType.ObjectFeature)
            {
                ClearErrors(nameof(SelectedAggregation));
                return;
            }

            if (SelectedAggregation == null)
            {
                var message = $"Invalid aggregation selection!";
                SetError(nameof(SelectedAggregation), message);
                return;
            }

            ClearErrors(nameof(SelectedAggregation));
        }

        /// <summary>
        /// Applies only to calculation columns. For every other type, the error is cleared.
        /// </summary>
        private void ValidateFormula()
        {
            if ((ColumnType)m_type != ColumnType.Calculation)
            {
                ClearErrors(nameof(Formula));
                return;
            }

            if (Formula == null)
            {
                var message = $"Invalid formula selection!";
                SetError(nameof(Formula), message);
                return;
            }

            ClearErrors(nameof(Formula));
        }

        /// <summary>
        /// Applies only to feature columns. For every other type, the error is cleared.
        /// </summary>
        private void ValidateSelectedFeature()
        {
            if ((ColumnType)m_type != ColumnType.ObjectFeature)
            {
                ClearErrors(nameof(ObjectFeature));
                return;
            }
            if (ObjectFeature == null)
            {
                SetError(nameof(ObjectFeature), "A valid object feature must be selected.");
                return;
            }

            ClearErrors(nameof(ObjectFeature));
        }

        /// <summary>
        /// Tags are required by feature and count columns, and the error is cleared for the other
        /// types.
        /// </summary>
        private void ValidateSelectedTag()
        {
            if ((ColumnType)m_type != ColumnType.ObjectFeature && (ColumnType)m_type != ColumnType.ObjectCount)
            {
                ClearErrors(nameof(SelectedTag));
                return;
            }
            if (SelectedTag == null)
            {
                SetError(nameof(SelectedTag), "A valid object tag must be selected.");
                return;
            }

            ClearErrors(nameof(SelectedTag));
        }

        /// <summary>
        /// Checks only direct references as FirstColumn or SecondColumn, not the transitive
        /// dependencies that DependsOn follows.
        /// </summary>
        private bool IsCalculationUsingThisColumn(ColumnViewModel c)
        {
            return (c != this && c.Type?.Value == ColumnType.Calculation) && (c.FirstColumn == this || c.SecondColumn == this);
        }
    }
}
