/*
 * Binds a settings panel to a DistancesOperation. The constructor builds property models for the
 * inputs, relation, distance filter, shapes, stored features, target limit and matrix export, and
 * each model's change handler writes its value into the operation. OperationChanged runs the
 * reverse path: it copies every operation value back into the models and recomputes which controls
 * are visible or enabled. A listener on the operation's pipeline fills in default source and
 * target inputs when either is unset. A context-menu item and a property tool both open one dialog
 * that edits the feature names.
 */
using calnera.analysis.core;
// using calnera.analysis.ui.generic.Properties; (no such namespace; nothing of it is used here)
using calnera.analysis.ui.wpf;
using calnera.analysis.ui.wpf.adapters;
using calnera.analysis.ui.wpf.deprecated;
using calnera.analysis.ui.wpf.tools;
using calnera.analysis.utils;
using calnera.analysisoperations.distance;
using calnera.analysisoperations.filter;
using calnera.browser;
using calnera.units;
// using ShareUI; (no such namespace; nothing of it is used here)
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace calnera.analysis.ui.generic.objects
{
    /// <summary>
    /// Besides the settings items, it supplies a context-menu entry through
    /// IContextMenuSettingsControl and exposes the tools of its items through ToolModel.
    /// </summary>
    internal class DistancesViewModel : GenericViewModelBase<DistancesOperation>, IContextMenuViewModel, IContextMenuSettingsControl
    {
        /// <summary>
        /// Choices for the Relation dropdown; each entry pairs a display name with the enum value
        /// written to Operation.Relation.
        /// </summary>
        private static readonly OptionItem<SubjectReferenceRelation>[] Relations =
        [
            new() { Name = "None", Value = SubjectReferenceRelation.None },
            new() { Name = "Parent", Value = SubjectReferenceRelation.Parent },
            new() { Name = "Sibling", Value = SubjectReferenceRelation.Sibling }
        ];
        /// <summary>
        /// Filter-mode choices, with display text taken from ComparisonModeConverter so the labels
        /// follow that converter. The selected mode decides, through NumberOfDistanceValues,
        /// whether zero, one or two distance fields are shown.
        /// </summary>
        private static readonly OptionItem<ComparisonMode>[] DistanceFilterModes =
        [
            new() { Name = ComparisonModeConverter.ConvertToString(ComparisonMode.None), Value = ComparisonMode.None },
            new() { Name = ComparisonModeConverter.ConvertToString(ComparisonMode.EqualTo), Value = ComparisonMode.EqualTo },
            new() { Name = ComparisonModeConverter.ConvertToString(ComparisonMode.GreaterEqualThan), Value = ComparisonMode.GreaterEqualThan },
            new() { Name = ComparisonModeConverter.ConvertToString(ComparisonMode.GreatherThan), Value = ComparisonMode.GreatherThan },
            new() { Name = ComparisonModeConverter.ConvertToString(ComparisonMode.LessEqualThan), Value = ComparisonMode.LessEqualThan },
            new() { Name = ComparisonModeConverter.ConvertToString(ComparisonMode.LessThan), Value = ComparisonMode.LessThan },
            new() { Name = ComparisonModeConverter.ConvertToString(ComparisonMode.InRange), Value = ComparisonMode.InRange },
            new() { Name = ComparisonModeConverter.ConvertToString(ComparisonMode.NotInRange), Value = ComparisonMode.NotInRange }
        ];
        /// <summary>
        /// Shared by the source-shape and target-shape dropdowns; the Value string, not the display
        /// Name, is what gets stored in Operation.SubjectShape and Operation.ReferenceShape.
        /// </summary>
        private static readonly OptionItem<string>[] ShapeOptions =
        [
            new() { Name = "Center of Bounding Box", Value = "BoundingBoxCenter" },
            new() { Name =  "Center of Geometry", Value = "GeometryCenter" },
            new() { Name = "Bounding Box", Value = "BoundingBox" },
            new() { Name = "Geometry", Value = "Geometry" }
        ];

        /// <summary>
        /// Created once in the constructor and added to the host menu in InitContextMenu, so the
        /// same item instance is used each time.
        /// </summary>
        private ToolStripMenuItem m_configureFeatureNames;

        /// <summary>
        /// Link each input port to its selection model; OperationChanged pushes the operation's
        /// inputs back through them, and they are disposed with this view model.
        /// </summary>
        private InputAdapter m_subjectsAdapter;
        private InputAdapter m_referencesAdapter;

        /// <summary>
        /// Property models are kept in fields when OperationChanged or another handler must update
        /// them later. Items that are only built once, such as the separators and input selectors,
        /// stay local to InitializeProperties.
        /// </summary>
        private OptionsPropertyModel<SubjectReferenceRelation> m_relation;

        private OptionsPropertyModel<ComparisonMode> m_distanceFilterMode;
        /// <summary>
        /// Single-value distance filter, shown when the mode needs one value; it reads and writes
        /// the operation's MaxDistance through MaxDistanceAsUnitSetting.
        /// </summary>
        private UnitSettingPropertyModel m_distanceFilter;
        /// <summary>
        /// Range filter, shown for InRange and NotInRange; it maps to the operation's MinDistance
        /// and MaxDistance through MinMaxDistanceAsUnitSetting.
        /// </summary>
        private UnitRangeSettingPropertyModel m_distancesFilter;
        private BooleanPropertyModel m_filterSources;

        private OptionsPropertyModel<string> m_subjectShape;
        private OptionsPropertyModel<string> m_referenceShape;

        private BooleanPropertyModel m_storeMinDistance;
        private BooleanPropertyModel m_storeStatistics;
        private BooleanPropertyModel m_setLimitForTargets;
        /// <summary>
        /// Only enabled when the target limit is both enabled and switched on; its Minimum of 1
        /// keeps N at one or more.
        /// </summary>
        private IntegerPropertyModel m_nClosestTargets;

        private FilePropertyModel m_filePath;

        /// <summary>
        /// Kept so DisposeManaged can unsubscribe from the same pipeline instance that the
        /// constructor subscribed to, even if Operation.Pipeline changes later.
        /// </summary>
        private Pipeline m_pipeline;
        private ToolsAdapter m_toolsAdapter;
        /// <summary>
        /// Gives the host the adapter that InitializeProperties filled with the tools of all items.
        /// </summary>
        public override IToolsViewModel ToolModel => m_toolsAdapter;

        // Wrapper for base class operation property which calculates the derived unit setting value
        private UnitSetting MaxDistanceAsUnitSetting
        {
            // Converts the operation's MaxDistance length into a unit value and then into the
            // UnitSetting that the distance field edits.
            get => Operation.MaxDistance.AsUnitValue().AsUnitSetting();
            set
            {
                // Comparing with the current value first skips writes to the operation when the
                // field reports an unchanged value.
                if (MaxDistanceAsUnitSetting != value)
                {
                    // The setting is converted to the Diameter unit type first, and its
                    // NumericBaseValue is then passed to Length.Meters, so the base value is read
                    // as meters.
                    Operation.MaxDistance = Length.Meters(value.ToType(UnitType.Diameter).AsUnitValue().NumericBaseValue);
                }
            }
        }

        private UnitRangeSetting MinMaxDistanceAsUnitSetting
        {
            // Builds one range setting from the operation's MinDistance as lower bound and
            // MaxDistance as upper bound.
            get => Operation.MinDistance.AsUnitValue().AsUnitRangeSetting(Operation.MaxDistance.AsUnitValue());
            set
            {
                if (MinMaxDistanceAsUnitSetting != value)
                {
                    // Both bounds are converted through the same unit type before taking their
                    // base values, so lower and upper use one scale.
                    value = value.ToType(UnitType.Diameter);
                    var minDistance = Length.Meters(value.Type.AsUnitValue(value.LowerValue).NumericBaseValue);
                    var maxDistance = Length.Meters(value.Type.AsUnitValue(value.UpperValue).NumericBaseValue);
                    // Both bounds are set in one call instead of through separate MinDistance and
                    // MaxDistance writes.
                    Operation.SetMinMaxDistance(minDistance, maxDistance);
                }
            }
        }

        private int NumberOfDistanceValues
        {
            get
            {
                var filterMode = Operation.DistanceFilterMode;
                // Maps the filter mode to the number of distance inputs it needs. For example,
                // LessThan gives 1 and shows the single Distance field, InRange gives 2 and shows
                // the range field, and None gives 0, which hides both fields and the Filter
                // sources option.
                return filterMode switch
                {
                    ComparisonMode.LessEqualThan or ComparisonMode.LessThan or ComparisonMode.GreaterEqualThan or ComparisonMode.GreatherThan or ComparisonMode.EqualTo => 1,
                    ComparisonMode.InRange or ComparisonMode.NotInRange => 2,
                    _ => 0,
                };
            }
        }

        /// <summary>
        /// Checkbox labels embed the current feature names, so they must be rebuilt whenever those
        /// names change, as in OperationChanged and RenameStatisticsPropertyName.
        /// </summary>
        private string StoreMinDistanceName => $"Store min distance as '{Operation.DistancesFeatureName}'";
        private string StoreStatisticsName => $"Store statistics as '{Operation.DistancesStatisticsFeatureName}'";

        public DistancesViewModel(Experiment experiment, DistancesOperation operation) : base(experiment, operation)
        {
            // The menu item and the property tool both lead to OpenConfigureFeaturesDialog; the
            // click handler adds a null check on Operation.
            m_configureFeatureNames = new ToolStripMenuItem("Configure Features...", null, ConfigureFeatureNames_Click);
            m_toolsAdapter = new ToolsAdapter();
            InitializeProperties();
            // The pipeline is stored and subscribed only after InitializeProperties, so
            // Pipeline_Changed never runs before the adapters and models exist.
            m_pipeline = Operation.Pipeline;
            m_pipeline.Changed += Pipeline_Changed;
        }

        protected override void DisposeManaged()
        {
            // Disposes the adapters and detaches from the pipeline so that later pipeline changes
            // no longer call into this disposed view model.
            base.DisposeManaged();
            m_subjectsAdapter?.Dispose();
            m_referencesAdapter?.Dispose();
            m_toolsAdapter?.Dispose();
            m_toolsAdapter = null;
            // The null check also makes a second dispose call harmless, because the field is
            // cleared after unsubscribing.
            if (m_pipeline != null)
            {
                m_pipeline.Changed -= Pipeline_Changed;
                m_pipeline = null;
            }
        }

        public override void InitializeOperation()
        {
            // Connects both input ports of the operation, one call per port, and then sets the
            // adapter's object colors to random mode.
            SettingsControlGeneralInitializations.ConnectInputPort(Operation.InputPorts[0], 1, 0);
            SettingsControlGeneralInitializations.ConnectInputPort(Operation.InputPorts[1], 1, 1);
            SettingsControlGeneralInitializations.UpdateObjectColorSettings(Operation.Adapter, ColorMode.RANDOM);
        }

        private void InitializeProperties()
        {
            var inputLabel = new SeparatorModel
            {
                Id = "inputLabel",
                Name = "Inputs",
                ShowSeparator = false,
            };

            var subjects = new MultipleOptionsPropertyModel<InputIdentifier>
            {
                Id = "Subjects",
                Name = "Source",
                OptionType = "Input",
                Description = "Select subjects for analysis.",
                MaximumNumberOfOptions = 1,
            };
            // The adapter starts out showing the operation's current Subjects input as the only
            // selection.
            m_subjectsAdapter = new InputAdapter(Operation.InputPorts[0], subjects)
            {
                SelectedInputs = [Operation.Subjects]
            };

            // The selector allows at most one option, so only the first selected input is written
            // back; with no selection this writes null.
            subjects.PropertyChanged += Update("SelectedTypedOptions", e =>
            {
                Operation.Subjects = m_subjectsAdapter.SelectedInputs?.FirstOrDefault();
            });

            var references = new MultipleOptionsPropertyModel<InputIdentifier>
            {
                Id = "References",
                Name = "Target",
                OptionType = "Input",
                Description = "Select targets for comparison.\nYou can select the same output as for sources.",
                MaximumNumberOfOptions = 1,
            };
            m_referencesAdapter = new InputAdapter(Operation.InputPorts[1], references)
            {
                SelectedInputs = [Operation.References]
            };

            references.PropertyChanged += Update("SelectedTypedOptions", e =>
            {
                Operation.References = m_referencesAdapter.SelectedInputs?.FirstOrDefault();
            });

            // The Description text explains each relation mode to the user, and the initial
            // selection is looked up from the operation's current Relation.
            m_relation = new OptionsPropertyModel<SubjectReferenceRelation>
            {
                Id = "Relation",
                Name = "Relation",
                Description =   "Restrict for which pairs of source and target a distance is calculated.\n" +
                                "None: No additional restrictions.\n" +
                                "Parent: For each source only the distances to those targets are calculated that are parents of the source.\n" +
                                "Sibling: For all source objects only the distances to those targets are calculated that share the same parent.",
                AvailableTypedOptions = Relations,
                SelectedTypedOption = Relations.FindMatchingOrFirst(Operation.Relation)
            };

            // This handler and the others below are built with the base class Update helper; the
            // string argument names the property the handler is attached to.
            m_relation.PropertyChanged += Update(e =>
            {
                Operation.Relation = m_relation.SelectedTypedOption.Value;
            });

            m_distanceFilterMode = new OptionsPropertyModel<ComparisonMode>
            {
                Id = "DistanceFilterMode",
                Name = "Filter",
                Description = "Set a filter based on the calculated distance.",
                IsAdvanced = true,
                AvailableTypedOptions = DistanceFilterModes,
                SelectedTypedOption = DistanceFilterModes.FindMatchingOrFirst(Operation.DistanceFilterMode),
            };

            // Besides storing the mode, this handler switches the filter fields. The lambda reads
            // m_distanceFilter, m_distancesFilter and m_filterSources when it runs, so it relies
            // on those fields being assigned further down before any mode change fires.
            m_distanceFilterMode.PropertyChanged += Update(e =>
            {
                Operation.DistanceFilterMode = m_distanceFilterMode.SelectedTypedOption.Value;
                // Visibility is recomputed from the mode just stored, because
                // NumberOfDistanceValues reads Operation.DistanceFilterMode.
                m_distanceFilter.IsVisible = NumberOfDistanceValues == 1;
                m_distancesFilter.IsVisible = NumberOfDistanceValues == 2;
                m_filterSources.IsVisible = NumberOfDistanceValues > 0;
            });

            // AllowsNegativeValues is true and the unit type is fixed, so the user enters only a
            // number in the preset unit.
            m_distanceFilter = new UnitSettingPropertyModel
            {
                Id = "MaxDistance",
                Name = "Distance",
                AllowsNegativeValues = true,
                UnitTypeChangeable = false,
                Description = "Set a filter based on the calculated distance.",
                IsAdvanced = true,
                IsVisible = NumberOfDistanceValues == 1,
                Value = MaxDistanceAsUnitSetting,
            };

            // Writes go through the wrapper property, which converts units and skips unchanged
            // values.
            m_distanceFilter.PropertyChanged += Update("Value", e =>
            {
                MaxDistanceAsUnitSetting = m_distanceFilter.Value;
            });

            m_distanceFilter.Tools = [new UnitSettingToolModel(m_distanceFilter)];

            // The Id and Name differ from the single-value field so the two controls can be told
            // apart; both filters are advanced options.
            m_distancesFilter = new UnitRangeSettingPropertyModel
            {
                Id = "MinDistance",
                Name = "Distances",
                AllowsNegativeValues = true,
                UnitTypeChangeable = false,
                Description = "Set a filter based on the calculated distance.",
                IsAdvanced = true,
                IsVisible = NumberOfDistanceValues == 2,
                Value = MinMaxDistanceAsUnitSetting,
            };

            m_distancesFilter.PropertyChanged += Update("Value", e =>
            {
                MinMaxDistanceAsUnitSetting = m_distancesFilter.Value;
            });

            m_distancesFilter.Tools = [new UnitSettingToolModel(m_distancesFilter)];

            // Only meaningful while some distance filter is active, hence shown only when the mode
            // needs at least one value.
            m_filterSources = new BooleanPropertyModel
            {
                Id = "FilterSources",
                Name = "Filter sources",
                Description = "Select this option to filter source objects based on the filter settings.\nOtherwise, the distance filter is applied only to target objects.",
                IsAdvanced = true,
                IsVisible = NumberOfDistanceValues > 0,
                Value = Operation.FilterSources
            };

            m_filterSources.PropertyChanged += Update("Value", e =>
            {
                Operation.FilterSources = m_filterSources.Value;
            });

            var calculationLabel = new SeparatorModel
            {
                Id = "distanceLabel",
                Name = "Distance calculation",
                Description = "Select how the distance is calculated by choosing the shapes of Sources and Targets and the number of Targets.",
                IsAdvanced = true
            };

            // Both shape dropdowns are built from the same option list; the selection is looked up
            // from the operation's stored shape string.
            m_subjectShape = new OptionsPropertyModel<string>
            {
                Id = "SubjectShape",
                Name = "Source shape",
                Description = "Select the shape for Source objects",
                IsAdvanced = true,
                AvailableTypedOptions = ShapeOptions,
                SelectedTypedOption = ShapeOptions.FindMatchingOrFirst(Operation.SubjectShape),
            };

            m_subjectShape.PropertyChanged += Update(e =>
            {
                Operation.SubjectShape = m_subjectShape.SelectedTypedOption.Value;
            });

            m_referenceShape = new OptionsPropertyModel<string>
            {
                Id = "ReferenceShape",
                Name = "Target shape",
                Description = "Select the shape for Target objects",
                IsAdvanced = true,
                AvailableTypedOptions = ShapeOptions,
                SelectedTypedOption = ShapeOptions.FindMatchingOrFirst(Operation.ReferenceShape),
            };

            m_referenceShape.PropertyChanged += Update(e =>
            {
                Operation.ReferenceShape = m_referenceShape.SelectedTypedOption.Value;
            });

            var featuresLabel = new SeparatorModel()
            {
                Id = "featuresLabel",
                Name = "Features",
            };

            // The label shows the current min-distance feature name. Its tool opens the same
            // configure dialog as the context-menu item.
            m_storeMinDistance = new BooleanPropertyModel
            {
                Id = "StoreMinDistance",
                Name = StoreMinDistanceName,
                Description = "Customize the distances feature name.",
                Value = Operation.StoreMinDistance,
                Tools =
                [
                    ActionBasedToolModelFactory.CreateOpenDialogTool(OpenConfigureFeaturesDialog, "Configure Features", true)
                ],
            };

            m_storeMinDistance.PropertyChanged += Update("Value", e =>
            {
                Operation.StoreMinDistance = m_storeMinDistance.Value;
            });

            // Shares the tools collection of the min-distance option instead of creating a second
            // dialog tool.
            m_storeStatistics = new BooleanPropertyModel
            {
                Id = "StoreStatistics",
                Name = StoreStatisticsName,
                Description = "Select this option to get statistics of distances as a custom feature in the dataset.",
                Value = Operation.StoreStatistics,
                Tools = m_storeMinDistance.Tools
            };

            m_storeStatistics.PropertyChanged += Update("Value", e =>
            {
                Operation.StoreStatistics = m_storeStatistics.Value;
                // Storing statistics is one of the two conditions in IsSetLimitForTargetsEnabled,
                // so the limit option is re-evaluated here.
                m_setLimitForTargets.IsEnabled = IsSetLimitForTargetsEnabled();
            });

            m_setLimitForTargets = new BooleanPropertyModel
            {
                Id = "SetLimitForTargets",
                Name = "Limit to N closest Target objects",
                Description = "Select this option, if you want to limit the distances calculation to N closest target objects.\nOtherwise, distances is calcuated for the all target objects.Statistics and exported matrix will be affected by this.",
                IsAdvanced = true,
                IsEnabled = IsSetLimitForTargetsEnabled(),
                Value = Operation.SetLimitForTargets,
            };

            m_setLimitForTargets.PropertyChanged += Update("Value", e =>
            {
                // The default statistics name is captured before the change. If the user kept that
                // default, RenameStatisticsPropertyName replaces it with the default computed
                // after the change; a custom name stays as it is.
                var currentDistancesStatisticsFeatureName = Operation.GetDefaultStatisticsName();
                Operation.SetLimitForTargets = m_setLimitForTargets.Value;
                RenameStatisticsPropertyName(currentDistancesStatisticsFeatureName);

                // N can only be edited while the limit option is enabled and turned on.
                m_nClosestTargets.IsEnabled = m_setLimitForTargets.IsEnabled && Operation.SetLimitForTargets;
            });

            // Initial enabled state uses m_setLimitForTargets, which was just built, so this model
            // must be created after it.
            m_nClosestTargets = new IntegerPropertyModel
            {
                Id = "NClosestTargets",
                Name = "\u2009      Number of objects",
                Description = "Select an integer for N closest Target objects.",
                Minimum = 1,
                IsAdvanced = true,
                IsEnabled = m_setLimitForTargets.IsEnabled && Operation.SetLimitForTargets,
                Value = Operation.NClosestTargets,
            };

            // Same rename sequence as for the limit switch: capture the old default, apply the new
            // N, then rename only if the old default was still in use.
            m_nClosestTargets.PropertyChanged += Update("Value", e =>
            {
                var currentDistancesStatisticsFeatureName = Operation.GetDefaultStatisticsName();
                Operation.NClosestTargets = m_nClosestTargets.Value;
                RenameStatisticsPropertyName(currentDistancesStatisticsFeatureName);
            });

            // Export is optional: CanBeDeactivated lets the user turn it off, and IsActive mirrors
            // Operation.ExportMatrix while ValueAsString holds the target path.
            m_filePath = new FilePropertyModel
            {
                Id = "FilePath",
                Name = "Export distances",
                Description = "Export the distance matrix to a file on your disk.\n The exported matrix will contain the distances in micrometers.",
                IsAdvanced = true,
                Filter = FilePropertyModel.ExcelFilter,
                DefaultPostfix = "-DistanceMatrix",
                Title = "Distance Matrix",
                IsExport = true,
                Document = Experiment.SourceDocument,
                CanBeDeactivated = true,
                IsActive = Operation.ExportMatrix,
                ValueAsString = Operation.FilePath,
            };

            // One handler serves two properties, so it branches on the name of the changed
            // property; other property names are ignored.
            m_filePath.PropertyChanged += Update(e =>
            {
                switch (e.PropertyName)
                {
                    // Turning export on or off changes whether the target limit may be used,
                    // because ExportMatrix is the other condition in IsSetLimitForTargetsEnabled.
                    case "IsActive":
                        Operation.ExportMatrix = m_filePath.IsActive;
                        m_setLimitForTargets.IsEnabled = IsSetLimitForTargetsEnabled();
                        break;
                    case "ValueAsString":
                        Operation.FilePath = m_filePath.ValueAsString;
                        break;
                }
            });

            // The order of this list is the order in which the items are listed, with the
            // separators grouping the controls that follow them.
            Items =
            [
                inputLabel,
                subjects,
                references,
                m_relation,
                m_distanceFilterMode,
                m_distanceFilter,
                m_distancesFilter,
                m_filterSources,
                calculationLabel,
                m_subjectShape,
                m_referenceShape,
                featuresLabel,
                m_storeMinDistance,
                m_storeStatistics,
                m_setLimitForTargets,
                m_nClosestTargets,
                m_filePath,
            ];
            // Hands the full item list to the tools adapter, which ToolModel then exposes.
            m_toolsAdapter.AddTools(Items);
        }

        private bool IsSetLimitForTargetsEnabled()
        {
            // Limiting to the N closest targets is offered only when its result is used, by the
            // exported matrix or by the stored statistics.
            return Operation.ExportMatrix || Operation.StoreStatistics;
        }

        protected override void OperationChanged(string propertyName)
        {
            // Runs the reverse path of the handlers above: every model is reset from the
            // operation's current state, including visibility, enabled flags and labels.
            m_subjectsAdapter.SelectedInputs = [Operation.Subjects];
            m_referencesAdapter.SelectedInputs = [Operation.References];

            m_relation.SelectedTypedOption = Relations.FindMatchingOrFirst(Operation.Relation);

            m_distanceFilterMode.SelectedTypedOption = DistanceFilterModes.FindMatchingOrFirst(Operation.DistanceFilterMode);
            // Visibility is set before each value so the fields match the filter mode just read
            // back.
            m_distanceFilter.IsVisible = NumberOfDistanceValues == 1;
            m_distanceFilter.Value = MaxDistanceAsUnitSetting;
            m_distancesFilter.IsVisible = NumberOfDistanceValues == 2;
            m_distancesFilter.Value = MinMaxDistanceAsUnitSetting;
            m_filterSources.IsVisible = NumberOfDistanceValues > 0;
            m_filterSources.Value = Operation.FilterSources;

            m_subjectShape.SelectedTypedOption = ShapeOptions.FindMatchingOrFirst(Operation.SubjectShape);
            m_referenceShape.SelectedTypedOption = ShapeOptions.FindMatchingOrFirst(Operation.ReferenceShape);

            m_storeMinDistance.Value = Operation.StoreMinDistance;
            m_storeMinDistance.Name = StoreMinDistanceName;
            m_storeStatistics.Value = Operation.StoreStatistics;
            m_storeStatistics.Name = StoreStatisticsName;
            // Enabled state of the limit is set before its value, and the N field is computed from
            // it afterwards, so the dependent flag uses fresh values.
            m_setLimitForTargets.IsEnabled = IsSetLimitForTargetsEnabled();
            m_setLimitForTargets.Value = Operation.SetLimitForTargets;
            // Uses the limit's enabled flag that was set two lines earlier.
            m_nClosestTargets.IsEnabled = m_setLimitForTargets.IsEnabled && Operation.SetLimitForTargets;
            m_nClosestTargets.Value = Operation.NClosestTargets;

            m_filePath.IsActive = Operation.ExportMatrix;
            m_filePath.ValueAsString = Operation.FilePath;
        }

        private void Pipeline_Changed(object sender, ListChangedEventArgs e)
        {
            // Nothing is done without an adapter or while the operation is still being configured.
            var adapter = Operation?.Adapter;
            if (adapter is null || adapter.State == OperationState.Configuring)
            {
                return;
            }

            // Defaults are only filled in when at least one of the two inputs is unset; fully
            // connected operations are left alone.
            if (Operation.Subjects == null || Operation.References == null)
            {
                // Candidate inputs are the object tags found at the operation's primary input
                // port. If there are none, both inputs stay unset.
                var tags = StorageFactory.FindObjectTags(Operation.GetPrimaryInputPort()).ToArray();
                if (tags.Length == 0)
                {
                    return;
                }

                // The input that is already set, if any. A missing input prefers a tag different
                // from it.
                var connectedTag = Operation.Subjects ?? Operation.References;
                InputId tag1 = Operation.Subjects;
                InputId tag2 = Operation.References;

                // With a single tag, source and target both use it. For example, one tag A gives
                // tag1 = tag2 = A, even if one side was already set to something else.
                if (tags.Length == 1)
                {
                    tag1 = tag2 = tags[0];
                }
                else
                {
                    // With several tags, an unset source takes the first tag that differs from the
                    // connected input. When both are unset, connectedTag is null, so the source
                    // takes the first tag.
                    tag1 ??= tags.First(tag => tag != connectedTag);
                    // An unset target then takes the first tag that differs from the chosen
                    // source. For tags [A, B] with nothing set, the source becomes A and the
                    // target B.
                    tag2 ??= tags.First(tag => tag != tag1);
                }

                // Both values are passed, so one call updates source and target together,
                // including any input that was already set.
                Operation.UpdateDefaultSettings(tag1, tag2);
            }
        }

        private void RenameStatisticsPropertyName(string originalName)
        {
            // The statistics name is only replaced when it still equals the default captured
            // before the change; the label is then rebuilt to show the new name.
            if (originalName == Operation.DistancesStatisticsFeatureName)
            {
                Operation.DistancesStatisticsFeatureName = Operation.GetDefaultStatisticsName();
                m_storeStatistics.Name = StoreStatisticsName;
            }
        }

        void IContextMenuSettingsControl.InitContextMenu(ToolStripItemCollection menuItems)
        {
            // Adds the menu item created in the constructor to the host's context menu.
            menuItems.Add(m_configureFeatureNames);
        }

        void IContextMenuSettingsControl.OnContextMenuOpening(bool settingsEditable)
        {
            // nothing to do
        }

        private void ConfigureFeatureNames_Click(object sender, EventArgs e)
        {
            // The click can arrive without an operation, in which case the dialog is not opened.
            if (Operation is null)
            {
                return;
            }

            OpenConfigureFeaturesDialog();
        }

        private void OpenConfigureFeaturesDialog()
        {
            // The dialog gets the current names, the two store flags and the default names for
            // both features.
            var viewModel = new EditFeaturesNameModel(Operation.DistancesFeatureName,
                                                      Operation.DistancesStatisticsFeatureName,
                                                      Operation.StoreMinDistance,
                                                      Operation.StoreStatistics,
                                                      Operation.GetDefaulMinDistanceName(),
                                                      Operation.GetDefaultStatisticsName());

            var dialog = new EditFeaturesNameDialog()
            {
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner,
                DataContext = viewModel,
            };

            dialog.SetMinimumHeight(viewModel);
            // ShowDialog returns a nullable bool, and only an explicit true applies the edits;
            // cancel or close leaves the operation unchanged.
            var dialogResult = dialog.ShowDialog(true);
            if (dialogResult.HasValue && dialogResult.Value)
            {
                // The names and both store flags are written straight to the operation, and the
                // property models are not touched here.
                Operation.DistancesFeatureName = viewModel.DistancesFeatureName;
                Operation.DistancesStatisticsFeatureName = viewModel.DistancesStatisticsFeatureName;
                Operation.StoreStatistics = viewModel.CalculateStatistics;
                Operation.StoreMinDistance = viewModel.CalculateMinDistance;
            }
        }
    }
}
