/*
 * Builds the settings view for a group-by-feature operation. It exposes input, object type,
 * feature, a create-groups button and a group-definition panel, plus a context menu for the
 * grouping mode, and writes user edits back to the operation. The operation is the shared state.
 * Edits change it, and OperationChanged re-syncs every control from it, so controls are never the
 * source of truth. Feature-registry and source-scope events are marshalled to the UI thread and
 * turned into operation property notifications. Group boundary edits keep neighbouring groups
 * contiguous, and group renames are pushed into the existing outputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using analysis.operations.ui.grouping;
using analysis.operations.ui.Resources;
using calnera.analysis.core;
using calnera.analysis.ui;
using calnera.analysis.ui.wpf;
using calnera.analysis.ui.wpf.adapters;
using calnera.analysis.ui.wpf.deprecated;
using calnera.analysis.ui.wpf.tools;
using calnera.analysis.utils;
using calnera.analysisoperations.grouping;
using static calnera.BrowserUI;
using calnera.ImageAbstraction;
using calnera.objectstore.features;
using calnera.units;
using Vision.Wpf.Controls;

namespace analysis.operations.ui.generic
{
    internal partial class GroupByFeatureViewModel : GenericViewModelBase<GroupByFeatureOperation>, IContextMenuViewModel, IContextMenuSettingsControl
    {
        /// <summary>
        /// Collects the tools of every item in Items (see InitializeProperties) and is exposed as
        /// ToolModel.
        /// </summary>
        private ToolsAdapter m_toolsAdapter;
        private InputAdapter m_inputAdapter;
        private MultipleOptionsPropertyModel<InputIdentifier> m_inputs;
        private OptionsPropertyModel<int> m_type;
        private StringPropertyModel m_feature;
        private GroupDefinitionPanelModel m_contentPanelModel;
        /// <summary>
        /// A separator row whose only purpose is to host the create-groups dialog tool; it stays
        /// disabled while no feature is chosen.
        /// </summary>
        private SeparatorModel m_initButton;
        /// <summary>
        /// Parent menu item holding the three grouping-mode items; all three share
        /// OnGroupingChanged.
        /// </summary>
        private ToolStripMenuItem m_grouping;
        private ToolStripMenuItem m_assignGroupTags;
        private ToolStripMenuItem m_createGroups;
        private ToolStripMenuItem m_assignTagsAndCreateGroups;

        public override IToolsViewModel ToolModel => m_toolsAdapter;

        /// <summary>
        /// m_toolsAdapter is created before InitializeProperties because that method adds the item
        /// tools to it. Both subscriptions here must be undone in DisposeManaged.
        /// </summary>
        public GroupByFeatureViewModel(Experiment experiment, GroupByFeatureOperation operation)
            : base(experiment, operation)
        {
            m_toolsAdapter = new ToolsAdapter();
            m_assignGroupTags = new ToolStripMenuItem(ResourceStrings.GroupByFeature_Grouping_ByTag, null, OnGroupingChanged);
            m_createGroups = new ToolStripMenuItem(ResourceStrings.GroupByFeature_Grouping_ByGroup, null, OnGroupingChanged);
            m_assignTagsAndCreateGroups = new ToolStripMenuItem(ResourceStrings.GroupByFeature_Grouping_ByGroupAndTag, null, OnGroupingChanged);
            m_grouping = new ToolStripMenuItem(ResourceStrings.GroupByFeature_Grouping_Label, null, m_assignTagsAndCreateGroups, m_createGroups, m_assignGroupTags);

            FeatureRegistry.Instance.FeaturesChanged += HandleFeaturesChanged;
            base.Experiment.SourceScopeChanged += HandleFeaturesChanged;

            InitializeProperties();
        }

        /// <summary>
        /// FeatureRegistry.Instance is a singleton, so leaving its handler attached would keep this
        /// view model reachable and still handling events after disposal.
        /// </summary>
        protected override void DisposeManaged()
        {
            base.DisposeManaged();

            m_toolsAdapter?.Dispose();
            m_toolsAdapter = null;

            m_inputAdapter?.Dispose();
            m_inputAdapter = null;

            FeatureRegistry.Instance.FeaturesChanged -= HandleFeaturesChanged;
            base.Experiment.SourceScopeChanged -= HandleFeaturesChanged;

            if (m_contentPanelModel != null)
            {
                m_contentPanelModel.GroupChanged -= HandleContentPanelGroupChanged;
            }
        }

        public override void InitializeOperation()
        {
            // Connects the first input port and starts the object colouring in its original
            // colours when the operation is first set up.
            SettingsControlGeneralInitializations.ConnectInputPort(base.Operation.InputPorts[0], 1, 0);
            SettingsControlGeneralInitializations.UpdateObjectColorSettings(base.Operation.Adapter, ColorMode.ORIGINAL);
        }

        /// <summary>
        /// Object-type choices; the selected Value is stored unchanged in
        /// Operation.SelectedObjectType.
        /// </summary>
        private static readonly OptionItem<int>[] TypeItems = new[]
        {
            new OptionItem<int>
            {
                Name = ResourceStrings.GroupByFeature_Type_Group,
                Value = 0x3C,
            },
            new OptionItem<int>
            {
                Name = ResourceStrings.GroupByFeature_Type_Marker,
                Value = 0x0A,
            },
            new OptionItem<int>
            {
                Name = ResourceStrings.GroupByFeature_Type_Region,
                Value = 0x14,
            },
            new OptionItem<int>
            {
                Name = ResourceStrings.GroupByFeature_Type_Segment,
                Value = 0x1E,
            },
            new OptionItem<int>
            {
                Name = ResourceStrings.GroupByFeature_Type_Trace,
                Value = 0x32,
            },
            new OptionItem<int>
            {
                Name = ResourceStrings.GroupByFeature_Type_Track,
                Value = 0x28,
            },
            new OptionItem<int>
            {
                Name = ResourceStrings.GroupByFeature_Type_Any,
                Value = 0x00,
            },
        };

        private void InitializeProperties()
        {
            m_inputs = new MultipleOptionsPropertyModel<InputIdentifier>
            {
                Id = nameof(GroupByFeatureOperation.InputPorts),
                Name = ResourceStrings.GroupByFeature_Inputs_Label,
                OptionType = ResourceStrings.GroupByFeature_Inputs_OptionType,
                Description = ResourceStrings.GroupByFeature_Inputs_Description
            };
            // The adapter starts with the tags the first port is already connected to.
            m_inputAdapter = new InputAdapter(base.Operation.InputPorts[0], m_inputs)
            {
                SelectedInputs = base.Operation.InputPorts[0].ObjectTags
            };
            // When the selected inputs change, the first port is reconnected to the adapter's
            // current selection.
            m_inputs.PropertyChanged += Update(nameof(MultipleOptionsPropertyModel<InputIdentifier>.SelectedTypedOptions), delegate
            {
                base.Operation.InputPorts[0].SetConnection(m_inputAdapter.SelectedInputs, true);
            });

            m_type = new OptionsPropertyModel<int>()
            {
                Id = nameof(GroupByFeatureOperation.SelectedObjectType),
                Name = ResourceStrings.GroupByFeature_Type_Label,
                Description = ResourceStrings.GroupByFeature_Type_Description,
                AvailableTypedOptions = TypeItems,
                SelectedTypedOption = TypeItems.FindMatchingOrFirst(base.Operation.SelectedObjectType)
            };
            // Storing the new type also re-raises the operation's property notifications, through
            // the same path as registry changes.
            m_type.PropertyChanged += Update(nameof(OptionsPropertyModel<int>.SelectedTypedOption), delegate
            {
                base.Operation.SelectedObjectType = m_type.SelectedTypedOption.Value;
                HandleFeaturesChanged(this, EventArgs.Empty);
            });

            // Read-only because the feature can only be set through the dialog tool, which stores
            // a FeatureValueReference rather than text.
            m_feature = new StringPropertyModel
            {
                Id = nameof(GroupByFeatureOperation.Feature),
                Name = ResourceStrings.GroupByFeature_Feature_Label,
                Description = ResourceStrings.GroupByFeature_Feature_Description,
                IsReadOnly = true,
                ValueAsString = ResourceStrings.GroupByFeature_Feature_DefaultValue,
                Tools = new IToolModel[] { ActionBasedToolModelFactory.CreateOpenDialogTool(OpenSelectFeaturesDialog, ResourceStrings.GroupByFeature_Feature_ToolDescription) }
            };
            UpdateFeatureText();

            m_initButton = new SeparatorModel()
            {
                Id = "CreateGroupsButton",
                Name = ResourceStrings.GroupByFeature_Groups_Label,
                ShowSeparator = true,
                ValueAsString = ResourceStrings.GroupByFeature_Groups_Label,
                Description = ResourceStrings.GroupByFeature_Groups_Description,
                IsEnabled = base.Operation.Feature != null,
                Tools = new IToolModel[] { ActionBasedToolModelFactory.CreateOpenDialogTool(CreateGroups_Click, ResourceStrings.GroupByFeature_Groups_ToolDescription) }
            };

            // Hidden until RebuildContentPanel finds at least one grouping definition.
            m_contentPanelModel = new GroupDefinitionPanelModel()
            {
                Id = "GroupDefinitions",
                Name = " ",
                IsVisible = false
            };
            m_contentPanelModel.GroupChanged += HandleContentPanelGroupChanged;

            base.Items = [m_inputs, m_type, m_feature, m_initButton, m_contentPanelModel];
            m_toolsAdapter.AddTools(base.Items);

            RebuildContentPanel();
        }

        /// <summary>
        /// Pushes every operation value back into its control, so an edit made anywhere ends up
        /// shown consistently.
        /// </summary>
        protected override void OperationChanged(string propertyName)
        {
            m_inputAdapter.SelectedInputs = base.Operation.InputPorts[0].ObjectTags;
            m_type.SelectedTypedOption = TypeItems.FindMatchingOrFirst(base.Operation.SelectedObjectType);

            UpdateFeatureText();
            m_initButton.IsEnabled = base.Operation.Feature != null;

            RebuildContentPanel();
        }

        /// <summary>
        /// Picks the feature label in three steps. With no feature the default text is shown. If
        /// the stored feature id is not in the registry, the missing text is shown. Otherwise the
        /// label is built from the descriptor. A multi-valued feature shows the value name with the
        /// feature name, for example "Mean (Intensity)"; a single-valued one shows only its name.
        /// </summary>
        private void UpdateFeatureText()
        {
            IFeatureDescriptor<IFeature> featureDescriptor = FeatureRegistry.Instance.GetFeatureDescriptor(base.Operation.Feature?.FeatureId);
            // Defaults to 0 only so the expression is defined; it is read only after the null
            // checks below.
            int num = base.Operation.Feature?.ValueIndex ?? 0;

            if (base.Operation.Feature == null)
            {
                m_feature.ValueAsString = ResourceStrings.GroupByFeature_Feature_DefaultValue;
                return;
            }

            if (featureDescriptor == null)
            {
                m_feature.ValueAsString = ResourceStrings.GroupByFeature_Feature_Missing;
                return;
            }

            if (featureDescriptor.ValueCount > 1)
            {
                m_feature.ValueAsString = featureDescriptor.GetValueName(num) + " (" + featureDescriptor.Name + ")";
            }
            else
            {
                m_feature.ValueAsString = featureDescriptor.Name;
            }
        }

        /// <summary>
        /// Lets the user pick the numeric feature value the objects are grouped by.
        /// </summary>
        private void OpenSelectFeaturesDialog()
        {
            using var dialog = new calnera.objectstoreui.features.SingleFeatureSelectionDialog();
            dialog.StartPosition = FormStartPosition.CenterParent;
            // Only numeric values can be chosen, because the groups are numeric ranges over the
            // value.
            dialog.FeatureTreeView.Initialize(null, (descr, index) => descr.GetValueType(index).IsNumeric());
            // A cancelled dialog, or OK without a selection, leaves the current feature unchanged.
            if (dialog.ShowDialog() == DialogResult.OK && dialog.FeatureTreeView.GetSelectedItem() is { } item)
            {
                base.Operation.Feature = new FeatureValueReference(item.Feature.Id, item.ValueIndex);
            }
        }

        /// <summary>
        /// Falls back to 0 when there is no operation.
        /// </summary>
        public int ContextHelpId => base.Operation?.Descriptor.HelpId ?? 0;

        /// <summary>
        /// Replaces all grouping definitions with groups generated from a count and a range. A
        /// feature that is no longer registered makes this a silent no-op. Any exception is logged,
        /// not rethrown.
        /// </summary>
        private void CreateGroups_Click()
        {
            try
            {
                IFeatureDescriptor<IFeature> featureDescriptor = FeatureRegistry.Instance.GetFeatureDescriptor(base.Operation.Feature?.FeatureId);
                if (featureDescriptor == null)
                {
                    return;
                }

                using (GroupByFeatureInitForm groupByFeatureInitForm = new() { ContextHelpId = ContextHelpId })
                {
                    // The range fields use the unit of the chosen feature value, starting at 0 to
                    // 100 in that unit.
                    MeasureInfo valueMeasure = featureDescriptor.GetValueMeasure(base.Operation.Feature.ValueIndex);
                    groupByFeatureInitForm.Minimum = new UnitValue(0.0, valueMeasure);
                    groupByFeatureInitForm.Maximum = new UnitValue(100.0, valueMeasure);
                    if (WindowManager.showDialog(groupByFeatureInitForm) != DialogResult.OK)
                    {
                        return;
                    }

                    base.Operation.GroupingDefinitions.Clear();
                    // Bounds are converted to their base-unit numbers before the groups are
                    // generated.
                    base.Operation.GroupingDefinitions.AddRange(GroupByFeatureRunner.CreateGroups(groupByFeatureInitForm.GroupCount, groupByFeatureInitForm.Minimum.NumericBaseValue, groupByFeatureInitForm.Maximum.NumericBaseValue));
                }

                // Outputs made for the old groups are cleared before listeners are told that the
                // definitions and outputs changed.
                base.Operation.GetPrimaryOutputPort().ClearOutputs();
                base.Operation.NotifyGroupingDefinitionsChanged();
                base.Operation.Pipeline?.NotifyOperationOutputsChanged(base.Operation.Adapter);
            }
            catch (Exception e)
            {
                Microsoft.Extensions.Logging.Log4NetCompatibility.Error(Microsoft.Extensions.Logging.LogManager.GetLogger(typeof(GroupByFeatureViewModel)), "Error initializing groups", e);
            }
        }

        /// <summary>
        /// Uses a unitless measure when no feature is set or its descriptor is missing. The panel
        /// is reinitialised even when empty, and shown only if at least one definition exists.
        /// </summary>
        private void RebuildContentPanel()
        {
            IFeatureDescriptor<IFeature> featureDescriptor = FeatureRegistry.Instance.GetFeatureDescriptor(base.Operation?.Feature?.FeatureId);
            var measure = ((featureDescriptor == null || base.Operation?.Feature == null)
                ? KnownMeasureInfos.Unitless
                : featureDescriptor.GetValueMeasure(base.Operation.Feature.ValueIndex));

            m_contentPanelModel.Init(base.Operation?.GroupingDefinitions, measure);
            bool hasGroups = ((base.Operation?.GroupingDefinitions != null) && (base.Operation.GroupingDefinitions.Count != 0));
            m_contentPanelModel.IsVisible = hasGroups;
        }

        /// <summary>
        /// Applies one panel edit to the grouping definitions. Boundaries are shared: setting a
        /// group's Start also moves the previous group's End, and setting End moves the next
        /// group's Start. For example, with groups 0–50 and 50–100, setting Start of index 1 to 40
        /// makes group 0 end at 40. The first and last groups have no neighbour on their outer
        /// side.
        /// </summary>
        private void HandleContentPanelGroupChanged(object sender, GroupChangedEventArgs e)
        {
            bool needsOutputUpdate = false;
            switch (e.ChangeType)
            {
                case GroupChangedEventArgs.Type.Start:
                    {
                        base.Operation.GroupingDefinitions[e.Index].Start = e.Value;
                        if (e.Index > 0)
                        {
                            base.Operation.GroupingDefinitions[e.Index - 1].End = e.Value;
                        }
                    }
                    break;
                case GroupChangedEventArgs.Type.End:
                    {
                        base.Operation.GroupingDefinitions[e.Index].End = e.Value;
                        if (e.Index < base.Operation.GroupingDefinitions.Count - 1)
                        {
                            base.Operation.GroupingDefinitions[e.Index + 1].Start = e.Value;
                        }
                    }
                    break;
                case GroupChangedEventArgs.Type.Name:
                    {
                        // A blank or whitespace name is ignored, but the definitions-changed
                        // notification below is still raised.
                        if (!string.IsNullOrWhiteSpace(e.GroupName))
                        {
                            // Must run before the name is overwritten, because the old name is
                            // read from the definition to map old to new in the existing outputs.
                            needsOutputUpdate = base.Operation.GetPrimaryOutputPort().UpdateOutputs(new Dictionary<string, string> { { base.Operation.GroupingDefinitions[e.Index].GroupName, e.GroupName } });
                            base.Operation.GroupingDefinitions[e.Index].GroupName = e.GroupName;
                        }
                    }
                    break;
                default:
                    // An unknown change type returns without any notification.
                    return;
            }

            base.Operation.NotifyGroupingDefinitionsChanged();
            // The pipeline is told about output changes only when renaming actually altered
            // outputs.
            if (needsOutputUpdate)
            {
                base.Operation.Pipeline?.NotifyOperationOutputsChanged(base.Operation.Adapter);
            }
        }

        /// <summary>
        /// Registry and scope events may arrive off the UI thread, so the notification is run
        /// through RunUI.
        /// </summary>
        private void HandleFeaturesChanged(object sender, EventArgs e)
        {
            calnera.BrowserUI.RunUI(() =>
            { 
                base.Operation.NotifyPropertiesChanged(); 
            });
        }

        void IContextMenuSettingsControl.InitContextMenu(ToolStripItemCollection menuItems)
        {
            menuItems.Add(m_grouping);
        }

        /// <summary>
        /// Editability enables or disables all three items. The check marks mirror the two flags:
        /// both set checks the combined item, only AssignGroupTags checks the tag item, and every
        /// other case, including neither set, checks the create-groups item.
        /// </summary>
        void IContextMenuSettingsControl.OnContextMenuOpening(bool settingsEditable)
        {
            m_assignGroupTags.Enabled = settingsEditable;
            m_createGroups.Enabled = settingsEditable;
            m_assignTagsAndCreateGroups.Enabled = settingsEditable;

            if (base.Operation.AssignGroupTags && base.Operation.CreateGroups)
            {
                m_assignGroupTags.Checked = false;
                m_createGroups.Checked = false;
                m_assignTagsAndCreateGroups.Checked = true;
            }
            else if (base.Operation.AssignGroupTags)
            {
                m_assignGroupTags.Checked = true;
                m_createGroups.Checked = false;
                m_assignTagsAndCreateGroups.Checked = false;
            }
            else
            {
                m_assignGroupTags.Checked = false;
                m_createGroups.Checked = true;
                m_assignTagsAndCreateGroups.Checked = false;
            }
        }

        /// <summary>
        /// Clicking the item that is already checked does nothing. Otherwise the clicked item
        /// decides both flags, and the final branch handles the combined item. Check marks are not
        /// set here; they are refreshed the next time the menu opens.
        /// </summary>
        private void OnGroupingChanged(object sender, EventArgs e)
        {
            if (!(sender is ToolStripMenuItem toolStripMenuItem) || toolStripMenuItem.Checked)
            {
                return;
            }

            if (toolStripMenuItem == m_assignGroupTags)
            {
                base.Operation.AssignGroupTags = true;
                base.Operation.CreateGroups = false;
            }
            else if (toolStripMenuItem == m_createGroups)
            {
                base.Operation.AssignGroupTags = false;
                base.Operation.CreateGroups = true;
            }
            else
            {
                base.Operation.AssignGroupTags = true;
                base.Operation.CreateGroups = true;
            }
        }

    }
}
