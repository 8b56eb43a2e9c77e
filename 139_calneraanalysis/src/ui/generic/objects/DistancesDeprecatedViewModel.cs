/*
 * Exposes the settings of a DistancesOperationDeprecated as property models for a settings panel
 * and keeps the models and the operation in step in both directions. InitializeProperties builds
 * each model from the operation's current values and subscribes handlers that write user edits
 * back to Operation, while OperationChanged reads every operation value back into the models. The
 * distance filter is split across a single-value model and a range model, and the selected filter
 * mode decides which one is visible. Pipeline_Changed fills in a default source and target when
 * either is unset. A context-menu check item mirrors Operation.AddReferenceToGroup.
 */
using calnera.analysis.core;
using calnera.analysis.ui.wpf;
using calnera.analysis.ui.wpf.adapters;
using calnera.analysis.ui.wpf.deprecated;
using calnera.analysis.ui.wpf.tools;
using calnera.analysis.utils;
using System;
using System.ComponentModel;
using System.Linq;
using calnera.analysisoperations.distance;
using calnera.analysisoperations.filter;
using System.Windows.Forms;

namespace calnera.analysis.ui.generic.objects
{
    /// <summary>
    /// Serves as both the settings view model and the context-menu provider for the operation, so
    /// one instance owns the property models, the tools adapter and the menu item.
    /// </summary>
    internal class DistancesDeprecatedViewModel : GenericViewModelBase<DistancesOperationDeprecated>, IContextMenuViewModel, IContextMenuSettingsControl
    {
        /// <summary>
        /// Choices for the Relation setting. The display Name is free text, and Value is what is
        /// written to Operation.Relation.
        /// </summary>
        private static readonly OptionItem<SubjectReferenceRelation>[] Relations =
        [
            new OptionItem<SubjectReferenceRelation>
            {
                Name = "None",
                Value = SubjectReferenceRelation.None,
            },
            new OptionItem<SubjectReferenceRelation>
            {
                Name = "Parent",
                Value = SubjectReferenceRelation.Parent,
            },
            new OptionItem<SubjectReferenceRelation>
            {
                Name = "Sibling",
                Value = SubjectReferenceRelation.Sibling,
            },
        ];

        /// <summary>
        /// Filter-mode choices, labelled through ComparisonModeConverter. The list order is not the
        /// enum order: None is sixth. NumberOfDistanceValues decides which value editor each mode
        /// shows.
        /// </summary>
        private static readonly OptionItem<ComparisonMode>[] DistanceFilterModes =
        [
            new OptionItem<ComparisonMode>
            {
                Name = ComparisonModeConverter.ConvertToString(ComparisonMode.EqualTo),
                Value = ComparisonMode.EqualTo,
            },
            new OptionItem<ComparisonMode>
            {
                Name = ComparisonModeConverter.ConvertToString(ComparisonMode.GreatherThan),
                Value = ComparisonMode.GreatherThan,
            },
            new OptionItem<ComparisonMode>
            {
                Name = ComparisonModeConverter.ConvertToString(ComparisonMode.LessThan),
                Value = ComparisonMode.LessThan,
            },
            new OptionItem<ComparisonMode>
            {
                Name = ComparisonModeConverter.ConvertToString(ComparisonMode.LessEqualThan),
                Value = ComparisonMode.LessEqualThan,
            },
            new OptionItem<ComparisonMode>
            {
                Name = ComparisonModeConverter.ConvertToString(ComparisonMode.GreaterEqualThan),
                Value = ComparisonMode.GreaterEqualThan,
            },
            new OptionItem<ComparisonMode>
            {
                Name = ComparisonModeConverter.ConvertToString(ComparisonMode.None),
                Value = ComparisonMode.None,
            },
            new OptionItem<ComparisonMode>
            {
                Name = ComparisonModeConverter.ConvertToString(ComparisonMode.InRange),
                Value = ComparisonMode.InRange,
            },
            new OptionItem<ComparisonMode>
            {
                Name = ComparisonModeConverter.ConvertToString(ComparisonMode.NotInRange),
                Value = ComparisonMode.NotInRange,
            },
        ];

        /// <summary>
        /// Shared by both the source-shape and target-shape models. Value is the string stored in
        /// Operation.SubjectShape or ReferenceShape and matched when a model is reselected, so
        /// editing a Value string changes which stored setting it matches.
        /// </summary>
        private static readonly OptionItem<string>[] ShapeOptions =
        [
            new OptionItem<string>
            {
                Name = "Center of Bounding Box",
                Value = "BoundingBoxCenter",
            },
            new OptionItem<string>
            {
                Name = "Center of Geometry",
                Value = "GeometryCenter",
            },
            new OptionItem<string>
            {
                Name = "Bounding Box",
                Value = "BoundingBox",
            },
            new OptionItem<string>
            {
                Name = "Geometry",
                Value = "Geometry",
            },
        ];

        /// <summary>
        /// Built once in the constructor and handed to every menu that InitContextMenu fills.
        /// </summary>
        private ToolStripMenuItem m_addReferenceToGroup;

        /// <summary>
        /// These adapters tie input ports 0 and 1 to the source and target selectors.
        /// DisposeManaged disposes them.
        /// </summary>
        private InputAdapter m_subjectsAdapter;
        private InputAdapter m_referencesAdapter;
        private OptionsPropertyModel<SubjectReferenceRelation> m_relation;
        private OptionsPropertyModel<ComparisonMode> m_distanceFilterMode;
        /// <summary>
        /// Only one of these two filter models is visible at a time: the single-value model when
        /// NumberOfDistanceValues is 1, the range model when it is 2.
        /// </summary>
        private UnitSettingPropertyModel m_distanceFilter;
        private UnitRangeSettingPropertyModel m_distancesFilter;
        private OptionsPropertyModel<string> m_subjectShape;
        private OptionsPropertyModel<string> m_referenceShape;
        private BooleanPropertyModel m_isGroupingEnabled;
        private BooleanPropertyModel m_limitToClosestReference;
        private BooleanPropertyModel m_storeFeature;
        private FilePropertyModel m_filePath;
        private ToolsAdapter m_toolsAdapter;
        /// <summary>
        /// Kept separately so DisposeManaged can unsubscribe from the same pipeline it subscribed
        /// to in the constructor.
        /// </summary>
        private Pipeline m_pipeline;

        /// <inheritdoc />
        public override IToolsViewModel ToolModel => m_toolsAdapter;

        /// <summary>
        /// Bridges Operation.MaxDistance, a length, to the UnitSetting that the single-value filter
        /// model edits. The range filter's upper bound reads the same MaxDistance.
        /// </summary>
        private UnitSetting MaxDistanceAsUnitSetting
        {
            get => Operation.MaxDistance.AsUnitValue().AsUnitSetting();
            set
            {
                // Skips the write when nothing changed. OperationChanged reassigns the model's
                // Value, and if that raises the model's change handler, this check stops
                // MaxDistance from being set again to the value it already holds.
                if (MaxDistanceAsUnitSetting != value)
                {
                    // The setting is converted to the Diameter unit type first, and its numeric
                    // base value is then taken as meters.
                    Operation.MaxDistance = units.Length.Meters(value.ToType(UnitType.Diameter).AsUnitValue().NumericBaseValue);
                }
            }
        }

        /// <summary>
        /// Bridges Operation.MinDistance and MaxDistance to the range model. The lower bound comes
        /// from MinDistance and the upper bound from MaxDistance.
        /// </summary>
        private UnitRangeSetting MinMaxDistanceAsUnitSetting
        {
            get => Operation.MinDistance.AsUnitValue().AsUnitRangeSetting(Operation.MaxDistance.AsUnitValue());
            set
            {
                if (MinMaxDistanceAsUnitSetting != value)
                {
                    // Both bounds are converted to the Diameter type before their base values are
                    // read, as in MaxDistanceAsUnitSetting. They are then applied together through
                    // SetMinMaxDistance rather than as two separate property writes.
                    value = value.ToType(UnitType.Diameter);
                    var min = units.Length.Meters(value.Type.AsUnitValue(value.LowerValue).NumericBaseValue);
                    var max = units.Length.Meters(value.Type.AsUnitValue(value.UpperValue).NumericBaseValue);
                    Operation.SetMinMaxDistance(min, max);
                }
            }
        }

        /// <summary>
        /// Counts how many threshold values the current filter mode needs. LessThan, GreatherThan,
        /// LessEqualThan, GreaterEqualThan and None give 1. InRange and NotInRange give 2. Any
        /// other mode, such as EqualTo, falls to 0, so neither filter model is visible.
        /// </summary>
        private int NumberOfDistanceValues
        {
            get
            {
                return Operation.DistanceFilterMode switch
                {
                    ComparisonMode.LessThan or ComparisonMode.GreatherThan or ComparisonMode.LessEqualThan or ComparisonMode.GreaterEqualThan or ComparisonMode.None => 1,
                    ComparisonMode.InRange or ComparisonMode.NotInRange => 2,
                    _ => 0,
                };
            }
        }

        /// <summary>
        /// Includes the operation's name, which is why OperationChanged resets the store-feature
        /// label as well as its value.
        /// </summary>
        private string StoreFeatureName => "Store as feature '" + Operation.Name + "'";

        /// <summary>
        /// The menu item and the tools adapter must exist before InitializeProperties runs, because
        /// it calls m_toolsAdapter.AddTools. The pipeline subscription comes last, once all models
        /// are in place for Pipeline_Changed.
        /// </summary>
        public DistancesDeprecatedViewModel(Experiment experiment, DistancesOperationDeprecated operation)
            : base(experiment, operation)
        {
            m_addReferenceToGroup = new ToolStripMenuItem("Add reference to group")
            {
                CheckOnClick = true,
            };
            // With CheckOnClick set, a click toggles Checked, and this handler copies the new
            // state to the operation.
            m_addReferenceToGroup.CheckedChanged += On_addReferenceToGroup_CheckedChanged;
            m_toolsAdapter = new ToolsAdapter();

            InitializeProperties();

            m_pipeline = Operation.Pipeline;
            m_pipeline.Changed += Pipeline_Changed;
        }

        protected override void DisposeManaged()
        {
            // The base cleanup runs first. The adapters and the pipeline handler are released
            // afterwards, and the null-conditional calls allow for members that were never
            // created.
            base.DisposeManaged();

            m_subjectsAdapter?.Dispose();
            m_referencesAdapter?.Dispose();
            m_toolsAdapter?.Dispose();
            m_toolsAdapter = null;

            if (m_pipeline != null)
            {
                m_pipeline.Changed -= Pipeline_Changed;
                m_pipeline = null;
            }
        }

        /// <inheritdoc />
        public override void InitializeOperation()
        {
            // Port 0 feeds the source selector and port 1 the target selector, the same ports the
            // two InputAdapters are bound to.
            SettingsControlGeneralInitializations.ConnectInputPort(Operation.InputPorts[0], 1, 0);
            SettingsControlGeneralInitializations.ConnectInputPort(Operation.InputPorts[1], 1, 1);
            SettingsControlGeneralInitializations.UpdateObjectColorSettings(Operation.Adapter, ColorMode.CUSTOM);
        }

        /// <summary>
        /// Creation order matters for the handlers. The filter-mode handler uses m_distanceFilter
        /// and m_distancesFilter, and the grouping handler uses m_limitToClosestReference, all of
        /// which are created further down. The lambdas read these fields when they run, not when
        /// they are subscribed, so they work only once this method has finished.
        /// </summary>
        private void InitializeProperties()
        {
            var inputLabel = new SeparatorModel
            {
                Id = "inputLabel",
                Name = "Inputs",
                ShowSeparator = false,
            };

            var subjectsProperty = new MultipleOptionsPropertyModel<InputIdentifier>
            {
                Id = "Subjects",
                Name = "Source",
                OptionType = "Input",
                Description = "Select subjects for analysis.",
                MaximumNumberOfOptions = 1,
            };
            // The current source is wrapped in a one-element array, which may hold null if the
            // operation has no source yet.
            m_subjectsAdapter = new InputAdapter(Operation.InputPorts[0], subjectsProperty)
            {
                SelectedInputs = [Operation.Subjects],
            };
            // Writes the first selected input back as the source, or null when the selection is
            // empty or null.
            subjectsProperty.PropertyChanged += Update(nameof(subjectsProperty.SelectedTypedOptions), e => Operation.Subjects = m_subjectsAdapter.SelectedInputs?.FirstOrDefault());

            var referencesProperty = new MultipleOptionsPropertyModel<InputIdentifier>
            {
                Id = "References",
                Name = "Target",
                OptionType = "Input",
                Description = "Select targets for comparison.\nYou can select the same output as for sources.",
                MaximumNumberOfOptions = 1,
            };
            // Mirrors the source setup on port 1. MaximumNumberOfOptions is 1 here too, so only
            // the first selection matters.
            m_referencesAdapter = new InputAdapter(Operation.InputPorts[1], referencesProperty)
            {
                SelectedInputs = [Operation.References],
            };
            referencesProperty.PropertyChanged += Update(nameof(referencesProperty.SelectedTypedOptions), e => Operation.References = m_referencesAdapter.SelectedInputs?.FirstOrDefault());

            m_relation = new OptionsPropertyModel<SubjectReferenceRelation>
            {
                Id = "Relation",
                Name = "Relation",
                Description = "Restrict for which pairs of source and target a distance is calculated.\n" +
                    "None: No additional restrictions.\n" +
                    "Parent: For each source only the distances to those targets are calculated that are parents of the source.\n" +
                    "Sibling: For all source objects only the distances to those targets are calculated that share the same parent.",
                AvailableTypedOptions = Relations,
                SelectedTypedOption = Relations.FindMatchingOrFirst(Operation.Relation),
            };
            // Registered without a property name, unlike the Value handlers. Whenever the handler
            // fires, it copies the selected option's Value to Operation.Relation.
            m_relation.PropertyChanged += Update(e => Operation.Relation = m_relation.SelectedTypedOption.Value);

            m_distanceFilterMode = new OptionsPropertyModel<ComparisonMode>
            {
                Id = "DistanceFilterMode",
                Name = "Filter",
                Description = "Set a filter based on the calculated distance.",
                AvailableTypedOptions = DistanceFilterModes,
                SelectedTypedOption = DistanceFilterModes.FindMatchingOrFirst(Operation.DistanceFilterMode),
            };
            // Stores the mode first so that NumberOfDistanceValues reads the new mode. For
            // example, switching from LessThan to InRange changes the count from 1 to 2, which
            // hides the single-value model and shows the range model.
            m_distanceFilterMode.PropertyChanged += Update(e =>
            {
                Operation.DistanceFilterMode = m_distanceFilterMode.SelectedTypedOption.Value;
                m_distanceFilter.IsVisible = NumberOfDistanceValues == 1;
                m_distancesFilter.IsVisible = NumberOfDistanceValues == 2;
            });

            // Edits only MaxDistance. It starts visible only when the current mode needs one
            // value.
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
            m_distanceFilter.PropertyChanged += Update(nameof(m_distanceFilter.Value), e => MaxDistanceAsUnitSetting = m_distanceFilter.Value);
            // The tool models are also registered with m_toolsAdapter, which is what the ToolModel
            // property exposes.
            m_distanceFilter.Tools = [new UnitSettingToolModel(m_distanceFilter)];
            m_toolsAdapter.AddTools(m_distanceFilter.Tools);

            // Despite its Id, this model edits both MinDistance and MaxDistance through
            // MinMaxDistanceAsUnitSetting.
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
            m_distancesFilter.PropertyChanged += Update(nameof(m_distancesFilter.Value), e => MinMaxDistanceAsUnitSetting = m_distancesFilter.Value);
            m_distancesFilter.Tools = [new UnitSettingToolModel(m_distancesFilter)];
            m_toolsAdapter.AddTools(m_distancesFilter.Tools);

            var objectsLabel = new SeparatorModel
            {
                Id = "distanceLabel",
                Name = "Distance calculation",
                Description = "Select how the distance is calculated by choosing the shapes of Sources and Targets and the number of Targets.",
                IsAdvanced = true,
            };

            // Starts on the option whose Value matches Operation.SubjectShape. The same shared
            // ShapeOptions array backs the target-shape model below.
            m_subjectShape = new OptionsPropertyModel<string>
            {
                Id = "SubjectShape",
                Name = "Source shape",
                Description = "Select the shape for Source objects",
                IsAdvanced = true,
                AvailableTypedOptions = ShapeOptions,
                SelectedTypedOption = ShapeOptions.FindMatchingOrFirst(Operation.SubjectShape),
            };
            m_subjectShape.PropertyChanged += Update(e => Operation.SubjectShape = m_subjectShape.SelectedTypedOption.Value);

            m_referenceShape = new OptionsPropertyModel<string>
            {
                Id = "ReferenceShape",
                Name = "Target shape",
                Description = "Select the shape for Target objects",
                IsAdvanced = true,
                AvailableTypedOptions = ShapeOptions,
                SelectedTypedOption = ShapeOptions.FindMatchingOrFirst(Operation.ReferenceShape),
            };
            m_referenceShape.PropertyChanged += Update(e => Operation.ReferenceShape = m_referenceShape.SelectedTypedOption.Value);

            var groupingLabel = new SeparatorModel
            {
                Id = "groupingLabel",
                Name = string.Empty,
                IsAdvanced = true,
            };

            m_isGroupingEnabled = new BooleanPropertyModel
            {
                Id = "IsGroupingEnabled",
                Name = "Group by reference",
                Description = "Select this option, if you want to store the association of the colocalized objects in the document.\n" +
                    "This is done by adding the colocalized objects to a new group.\n" +
                    "The group name is based on the tag and name of the reference.",
                IsAdvanced = true,
                Value = Operation.IsGroupingEnabled,
            };
            // Turning grouping off disables the limit-to-closest checkbox but leaves its stored
            // value unchanged. Turning grouping back on restores that value as it was.
            m_isGroupingEnabled.PropertyChanged += Update(e =>
            {
                Operation.IsGroupingEnabled = m_isGroupingEnabled.Value;
                m_limitToClosestReference.IsEnabled = Operation.IsGroupingEnabled;
            });

            // Starts enabled only if grouping is already on, matching what the grouping handler
            // and OperationChanged enforce later.
            m_limitToClosestReference = new BooleanPropertyModel
            {
                Id = "LimitToClosestReference",
                Name = "Limit to closest",
                Description = "Select this option, if you want to put each segment only in the group of its closest reference.",
                IsAdvanced = true,
                IsEnabled = Operation.IsGroupingEnabled,
                Value = Operation.LimitToClosestReference,
            };
            m_limitToClosestReference.PropertyChanged += Update(nameof(m_limitToClosestReference.Value), e => Operation.LimitToClosestReference = m_limitToClosestReference.Value);

            var featuresLabel = new SeparatorModel
            {
                Id = "featuresLabel",
                Name = string.Empty,
                IsAdvanced = true,
            };

            // Its label embeds the operation name through StoreFeatureName.
            m_storeFeature = new BooleanPropertyModel
            {
                Id = "StoreFeature",
                Name = StoreFeatureName,
                Description = "Select this option to store the calculated distances as a calculated feature in the dataset.\n" +
                    "This feature can be used to further filter objects using a segment filter.",
                IsAdvanced = true,
                Value = Operation.StoreFeature,
            };
            m_storeFeature.PropertyChanged += Update(nameof(m_storeFeature.Value), e => Operation.StoreFeature = m_storeFeature.Value);

            // One model carries two operation settings. IsActive holds ExportMatrix, which a user
            // can switch off while keeping the path, and ValueAsString holds FilePath.
            m_filePath = new FilePropertyModel
            {
                Id = "FilePath",
                Name = "Export matrix",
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
            // Registered without a property name, so the handler switches on e.PropertyName
            // itself. Changes to any other property of the file model are ignored.
            m_filePath.PropertyChanged += Update(e =>
            {
                switch (e.PropertyName)
                {
                    case nameof(m_filePath.IsActive):
                        Operation.ExportMatrix = m_filePath.IsActive;
                        break;
                    case nameof(m_filePath.ValueAsString):
                        Operation.FilePath = m_filePath.ValueAsString;
                        break;
                }
            });

            // Lists every model built above, separators included. A model left out of Items is
            // still kept in sync but is not among the panel's items.
            Items =
            [
                inputLabel,
                subjectsProperty,
                referencesProperty,
                m_relation,
                m_distanceFilterMode,
                m_distanceFilter,
                m_distancesFilter,
                objectsLabel,
                m_subjectShape,
                m_referenceShape,
                groupingLabel,
                m_isGroupingEnabled,
                m_limitToClosestReference,
                featuresLabel,
                m_storeFeature,
                m_filePath
            ];
        }

        /// <inheritdoc />
        protected override void OperationChanged(string propertyName)
        {
            // Every model is refreshed whatever propertyName says, so a change to one setting also
            // re-reads all the others. The adapters get fresh one-element arrays.
            m_subjectsAdapter.SelectedInputs = [Operation.Subjects];
            m_referencesAdapter.SelectedInputs = [Operation.References];
            m_relation.SelectedTypedOption = Relations.FindMatchingOrFirst(Operation.Relation);
            m_distanceFilterMode.SelectedTypedOption = DistanceFilterModes.FindMatchingOrFirst(Operation.DistanceFilterMode);
            // Visibility is recomputed from the stored mode, since a mode change coming from the
            // operation does not pass through the filter-mode handler.
            m_distanceFilter.IsVisible = NumberOfDistanceValues == 1;
            m_distanceFilter.Value = MaxDistanceAsUnitSetting;
            m_distancesFilter.IsVisible = NumberOfDistanceValues == 2;
            m_distancesFilter.Value = MinMaxDistanceAsUnitSetting;
            m_subjectShape.SelectedTypedOption = ShapeOptions.FindMatchingOrFirst(Operation.SubjectShape);
            m_referenceShape.SelectedTypedOption = ShapeOptions.FindMatchingOrFirst(Operation.ReferenceShape);
            m_isGroupingEnabled.Value = Operation.IsGroupingEnabled;
            m_limitToClosestReference.Value = Operation.LimitToClosestReference;
            m_limitToClosestReference.IsEnabled = Operation.IsGroupingEnabled;
            m_storeFeature.Value = Operation.StoreFeature;
            // Refreshed here so the label follows a renamed operation.
            m_storeFeature.Name = StoreFeatureName;
            m_filePath.IsActive = Operation.ExportMatrix;
            m_filePath.ValueAsString = Operation.FilePath;
        }

        private void Pipeline_Changed(object sender, ListChangedEventArgs e)
        {
            // Returns early when the operation has no adapter or it has been disposed.
            var adapter = Operation?.Adapter;
            if (adapter is null || adapter.State == OperationState.Disposed)
            {
                return;
            }

            // Acts only while the source or the target is unset, and never overwrites a choice
            // that has already been made.
            if (Operation.Subjects == null || Operation.References == null)
            {
                // Tags are looked up on the primary input port. With no tags there is nothing to
                // default to, so both stay unset.
                var objectTags = StorageFactory.FindObjectTags(Operation.GetPrimaryInputPort()).ToArray();
                if (objectTags.Length == 0)
                {
                    return;
                }

                // Whichever of the two is already set. It is null when both are unset.
                var connectedTag = Operation.Subjects ?? Operation.References;
                var subject = Operation.Subjects;
                var reference = Operation.References;
                if (objectTags.Length == 1)
                {
                    // With a single tag, both roles use it, so distances are measured within one
                    // object set.
                    subject = reference = objectTags[0];
                }
                else
                {
                    // Example with tags [A, B], source unset and target A: connectedTag is A, so
                    // the source becomes B and the target stays A. With both unset, connectedTag
                    // is null, so the source is A and the target is the first tag other than A,
                    // which is B.
                    subject ??= objectTags.First(tag => tag != connectedTag);
                    reference ??= objectTags.First(tag => tag != subject);
                }

                // Receives both values, including the one that was already set, and assigns
                // nothing when neither needed filling.
                Operation.UpdateDefaultSettings(subject, reference);
            }
        }

        public void InitContextMenu(ToolStripItemCollection menuItems)
        {
            // Adds the single shared item instance to the supplied menu.
            menuItems.Add(m_addReferenceToGroup);
        }

        /// <summary>
        /// Runs before each opening, so the item always shows the operation's current flag and can
        /// only be toggled while settings are editable.
        /// </summary>
        public void OnContextMenuOpening(bool settingsEditable)
        {
            m_addReferenceToGroup.Enabled = settingsEditable;
            // Setting Checked here can raise CheckedChanged. In that case the handler writes the
            // same value straight back to the operation.
            m_addReferenceToGroup.Checked = Operation.AddReferenceToGroup;
        }

        private void On_addReferenceToGroup_CheckedChanged(object sender, EventArgs e)
        {
            // Guards against a click arriving when no operation is attached.
            if (Operation == null)
            {
                return;
            }
            Operation.AddReferenceToGroup = m_addReferenceToGroup.Checked;
        }
    }
}
