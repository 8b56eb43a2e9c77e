/*
 * Lets the user pick an object feature and define value ranges that become groups, either as
 * evenly sized bins between a lower and upper value or as a list of user-edited ranges. The
 * constructor tags the mode segments and builds the range editor panel. OnShown then loads the
 * available features and restores the last choice saved in preferences. Each edit handler ends in
 * ValidateInput, which sets the info message and enables or disables Finish. Callers read Settings
 * after the dialog closes with OK, and ViewerContext must be set before the dialog is shown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using calnera.analysisoperations.filter;
using calnera.analysisoperations.grouping;
using calnera.analysis.core;
using calnera.browser;
using calnera.browser.preferences;
using calnera.objectstore.features;
using calnera.shareui.controls;
using calnera.units;
using BrowserControls;
using BrowserControls.SegmentedControl;
using analysis.operations.ui.featurefilter;
using analysis.operations.ui.grouping;

namespace calnera.objectstoreui.actions
{
    public partial class GroupByFeatureForm : WizardDialog
    {
        /// <summary>
        /// Chosen through the Tag of each segment in the mode control; only Bins and User are
        /// attached to a segment.
        /// </summary>
        public enum DefinitionMode
        {
            Bins,
            User,
            Discrete,
        }

        /// <summary>
        /// Cached on first use by the PreferencesNode property.
        /// </summary>
        private IPreferencesNode m_preferencesNode;
        private GroupDefinitionContentPanel m_groupDefinitionPanel;
        private string m_defaultMessage;
        /// <summary>
        /// The live user-defined ranges, edited in place by the content panel's GroupChanged events
        /// and replaced as a whole by the "Recreate groups" dialog.
        /// </summary>
        private List<FeatureGroupingDefinition> m_groupDefinitions = new()
        {
            new FeatureGroupingDefinition { GroupName = "Group 1", Start = 0.0, End = 0.5 },
            new FeatureGroupingDefinition { GroupName = "Group 2", Start = 0.5, End = 1.0 }
        };

        /// <summary>
        /// Builds the range editor panel before InitializeComponent so it can be placed in the
        /// table layout straight afterwards.
        /// </summary>
        public GroupByFeatureForm()
        {
            m_groupDefinitionPanel = new GroupDefinitionContentPanel
            {
                AutoSize = false,
                AutoScroll = true,
                Margin = new Padding(3, 8, 3, 3),
                // Right margin should also take the scroll bar with into account in order to be aligned with the numericupdown value fields above
                Padding = new Padding(0, 0, SystemInformation.VerticalScrollBarWidth + 3, 0)
            };
            // Enables or disables Finish directly from the panel's own validity; ValidateInput
            // also sets this flag, so whichever runs last decides.
            m_groupDefinitionPanel.IsValidChanged += (s, a) => ButtonPanel.FinishButton.Enabled = m_groupDefinitionPanel.IsValid;

            InitializeComponent();

            // Tags must be set before anything reads Mode, because Mode unboxes the selected
            // segment's Tag and would fail on a null Tag.
            segmentedControl1.Segments[0].Tag = DefinitionMode.Bins;
            segmentedControl1.Segments[1].Tag = DefinitionMode.User;
            ButtonPanel.FinishButton.DialogResult = DialogResult.OK;
            m_defaultMessage = InfoMessage;

            // RowCount - 1 is row 7, the only row sized at 100 percent, so the panel takes the
            // remaining height in column 1.
            m_tableLayoutPanel.Controls.Add(m_groupDefinitionPanel, 1, m_tableLayoutPanel.RowCount - 1);
            m_groupDefinitionPanel.GroupChanged += new EventHandler<GroupChangedEventArgs>(HandleContentPanelGroupChanged);
            m_groupDefinitionPanel.TabIndex = 15;
            
            // Mode is User here (the designer selects segment 1), so these read the default list:
            // lower 0.0 and upper 1.0, both unitless until a feature is selected.
            m_minTextBox.UnitValue = new UnitValue(GroupDefinitions.First().Start, KnownMeasureInfos.Unitless);
            m_maxTextBox.UnitValue = new UnitValue(GroupDefinitions.Last().End, KnownMeasureInfos.Unitless);
        }

        public ViewerContext ViewerContext
        {
            get;
            set;
        }

        /// <summary>
        /// Reads the enum value stored in the selected segment's Tag rather than relying on the
        /// segment's index.
        /// </summary>
        public DefinitionMode Mode 
        { 
            get
            {
                return (DefinitionMode)segmentedControl1.SelectedSegment.Tag;
            }
        }

        /// <summary>
        /// In Bins mode each read builds a new list from the current bin count and limits; in User
        /// mode it returns the live list itself, so changes made through it change the dialog
        /// state.
        /// </summary>
        public List<FeatureGroupingDefinition> GroupDefinitions
        {
            get
            {
                switch (Mode)
                {
                    case DefinitionMode.Bins:
                        int binCount = (int)m_binCountUpDown.Value;
                        double lowerLimit = m_minTextBox.UnitValue.NumericBaseValue;
                        double upperLimit = m_maxTextBox.UnitValue.NumericBaseValue;
                        // For example, 2 bins over 0 to 1 are requested from the runner as
                        // CreateGroups(2, 0.0, 1.0).
                        return GroupByFeatureRunner.CreateGroups(binCount, lowerLimit, upperLimit);
                    case DefinitionMode.User:
                        return m_groupDefinitions;
                    default:
                        return null;
                }
            }
        }

        public IFeatureDescriptor<IFeature> Feature
        {
            get 
            {
                var filterItem = m_featureComboBox.SelectedItem as FeatureFilterItem;
                if (filterItem != null)
                {
                    return filterItem.Feature.Descriptor;
                }
                return null;
            }
        }

        /// <summary>
        /// Falls back to 0 when no feature item is selected.
        /// </summary>
        public int FeatureValueIndex
        {
            get
            {
                var filterItem = m_featureComboBox.SelectedItem as FeatureFilterItem;
                if (filterItem != null)
                {
                    return filterItem.Feature.ValueIndex;
                }
                return 0;
            }
        }

        public bool AddActiveFilterTags
        {
            get { return m_filterTags.Checked; }
            set { m_filterTags.Checked = value; }
        }

        /// <summary>
        /// Segments are 0 "By group and tag", 1 "By group", 2 "By tag": tags are assigned for 0 and
        /// 2, while CreateGroups below is true for 0 and 1.
        /// </summary>
        public bool AssignGroupTags
        {
            get { return m_grouping.SelectedIndex != 1; }
        }

        public bool CreateGroups
        {
            get { return m_grouping.SelectedIndex != 2; }
        }

        /// <summary>
        /// Built anew on every read from the current control state, with gaps, empty groups and one
        /// group per discrete value always turned off.
        /// </summary>
        public GroupByFeatureJobSettings Settings
        {
            get
            {
                return new GroupByFeatureJobSettings
                {
                    FeatureDescriptor = Feature,
                    FeatureValueIndex = FeatureValueIndex,
                    GroupingDefinitions = GroupDefinitions.Select(group => FeatureGroupingJobDefinition.ExtendBaseDefinition(group)).ToArray(),
                    AllowGapsBetweenGroups = false,
                    AssignGroupTags = AssignGroupTags,
                    CreateGroups = CreateGroups,
                    CreateEmptyGroups = false,
                    OneGroupPerDiscreteValue = false,
                };
            }
        }

        /// <summary>
        /// Fetched lazily and kept for later calls, so the preferences service is only asked once
        /// per dialog.
        /// </summary>
        private IPreferencesNode PreferencesNode
        {
            get { return m_preferencesNode ?? (m_preferencesNode = Browser.PreferencesService.getPreferencesRootNode("com.calnera.browser.module.AnalysisUICS")); }
        }

        // overrides

        protected override void OnShown(EventArgs e)
        {
            // Loads features before the base handler shows the form, so a saved selection is
            // restored before the user sees the list.
            UpdateFeatures();

            // Puts the User-mode controls in place for the initially selected mode.
            if (segmentedControl1.SelectedIndex == (int)DefinitionMode.User)
            {
                HideBinningControls();
                ShowGroupDefinitionControls();
            }

            base.OnShown(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            var selectedFeature = (m_featureComboBox.SelectedItem as FeatureFilterItem)?.Feature;
            if (selectedFeature != null)
            {
                // These two keys are read back by UpdateFeatures the next time the dialog is
                // shown.
                PreferencesNode.setString("GroupByFeatureDialog_FeatureId", selectedFeature.Descriptor.Id);
                PreferencesNode.setInt32("GroupByFeatureDialog_ValueIndex", selectedFeature.ValueIndex);
            }

            base.OnClosed(e);
        }

        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            // Marking the event handled keeps the default help handling from also running.
            ContextHelpProvider.ShowHelp(1016);
            hevent.Handled = true;
        }

        // implementation

        private void UpdateFeatures()
        {
            // ViewerContext is required because the feature list comes from its stack view model's
            // scope.
            if (ViewerContext == null)
            {
                throw new Exception("ViewerContext property is not set.");
            }
            var availableFeatures = FeatureFilterItem.GetAll(ViewerContext.getStackViewModel().getScope());

            // 1. update feature selection box if necessary
            if (!m_featureComboBox.Items.Cast<FeatureFilterItem>().SequenceEqual(availableFeatures))
            {
                // The list is rebuilt only when the available features differ in content or order,
                // so an unchanged list keeps the user's current selection.
                m_featureComboBox.Items.Clear();
                m_featureComboBox.Items.AddRange(availableFeatures.ToArray());
                // try selecting the previously selected item
                var selectedFeatureId = PreferencesNode.getString("GroupByFeatureDialog_FeatureId", null);
                // A saved id is matched together with the saved value index, so two values of the
                // same feature remain distinguishable.
                if (!string.IsNullOrEmpty(selectedFeatureId))
                {
                    var valueIndex = PreferencesNode.getInt32("GroupByFeatureDialog_ValueIndex", 0);
                    // Setting the selection here raises SelectedIndexChanged, which re-initialises
                    // the range editor for the feature's unit.
                    m_featureComboBox.SelectedItem = availableFeatures.
                        FirstOrDefault(i => (i.Feature?.Descriptor?.Id == selectedFeatureId) && (i.Feature?.ValueIndex == valueIndex));
                }
                // if no item is selected, choose the first one
                if (m_featureComboBox.SelectedItem == null && m_featureComboBox.Items.Count > 0)
                {
                    // Used when nothing was saved or the saved feature is no longer available.
                    m_featureComboBox.SelectedIndex = 0;
                }
            }
        }

        private void HideBinningControls()
        {
            m_minLabel.Visible = false;
            m_maxLabel.Visible = false;
            m_binLabel.Visible = false;
            m_binCountUpDown.Visible = false;
            m_minTextBox.Visible = false;
            m_maxTextBox.Visible = false;
        }

        private void ShowBinningControls()
        {
            m_minLabel.Visible = true;
            m_maxLabel.Visible = true;
            m_binLabel.Visible = true;
            m_binCountUpDown.Visible = true;
            m_minTextBox.Visible = true;
            m_maxTextBox.Visible = true;
        }

        private void HideGroupDefinitionControls()
        {
            m_groupDefinitionPanel.Visible = false;
            m_createGroupsButton.Visible = false;
        }

        private void ShowGroupDefinitionControls()
        {
            m_groupDefinitionPanel.Visible = true;
            m_createGroupsButton.Visible = true;
        }

        /// <summary>
        /// Discrete mode has no controls, so these are called only to keep the mode switch
        /// symmetrical.
        /// </summary>
        private void HideDiscreteControls()
        {
        }

        private void ShowDiscreteControls()
        {
        }

        private void HandleContentPanelGroupChanged(object sender, GroupChangedEventArgs e)
        {
            // Ignores changes for indexes beyond the current list, for example an event raised for
            // a row the list no longer holds.
            if (m_groupDefinitions.Count <= e.Index)
            {
                return;
            }
            switch (e.ChangeType)
            {
                case GroupChangedEventArgs.Type.Start:
                    m_groupDefinitions[e.Index].Start = e.Value;
                    break;
                case GroupChangedEventArgs.Type.End:
                    m_groupDefinitions[e.Index].End = e.Value;
                    break;
                case GroupChangedEventArgs.Type.Name:
                    m_groupDefinitions[e.Index].GroupName = e.GroupName;
                    break;
            }
            ValidateInput();
        }

        private void HandleModeSelectionChanged(SegmentedControl sender, SelectionChangedEventArgs args)
        {
            // Hides the old mode's controls and shows the new ones within a single layout pass.
            m_tableLayoutPanel.SuspendLayout();

            switch ((DefinitionMode)args.OldSelection.Tag)
            {
                case DefinitionMode.Bins:
                    HideBinningControls();
                    break;
                case DefinitionMode.User:
                    HideGroupDefinitionControls();
                    break;
                case DefinitionMode.Discrete:
                    HideDiscreteControls();
                    break;
            }

            switch ((DefinitionMode)args.NewSelection.Tag)
            {
                case DefinitionMode.Bins:
                    ShowBinningControls();
                    break;
                case DefinitionMode.User:
                    ShowGroupDefinitionControls();
                    break;
                case DefinitionMode.Discrete:
                    ShowDiscreteControls();
                    break;
            }

            m_tableLayoutPanel.ResumeLayout(true);

            // Validation rules differ between modes, so the message and Finish state are
            // recomputed after each switch.
            ValidateInput();
        }

        private void HandleFeatureSelectedIndexChanged(object sender, EventArgs e)
        {
            // Runs first so Finish is disabled even when the new selection has no descriptor and
            // the method returns early.
            ValidateInput();
            var filterItem = m_featureComboBox.SelectedItem as FeatureFilterItem;
            if (filterItem?.Feature?.Descriptor == null)
            {
                return;
            }
            // A feature without a measure falls back to unitless values.
            var measureInfo = filterItem.Feature?.MeasureInfo ?? KnownMeasureInfos.Unitless;
            m_groupDefinitionPanel.Init(m_groupDefinitions, measureInfo);
            // Keeps the numeric base value of a valid field and only changes its unit; an invalid
            // field falls back to the first range start or last range end, for example 0.0 and 1.0
            // with the default ranges.
            double minValue = m_minTextBox.UnitValue.IsValid ? m_minTextBox.UnitValue.NumericBaseValue : m_groupDefinitions.First().Start;
            m_minTextBox.UnitValue = new UnitValue(minValue, measureInfo);
            double maxValue = m_maxTextBox.UnitValue.IsValid ? m_maxTextBox.UnitValue.NumericBaseValue : m_groupDefinitions.Last().End;
            m_maxTextBox.UnitValue = new UnitValue(maxValue, measureInfo);
        }

        private void ValidateInput()
        {
            InfoMessage = m_defaultMessage;
            bool featureIsValid = (m_featureComboBox.SelectedItem as FeatureFilterItem)?.Feature?.Descriptor != null;
            bool showWarning = false;

            if (featureIsValid)
            {
                switch (Mode)
                {
                    case DefinitionMode.Bins:
                        if (!m_maxTextBox.UnitValue.IsValid || !m_minTextBox.UnitValue.IsValid)
                        {
                            InfoMessage = "Correct the range values in order to proceed.";
                        }
                        // Also runs when a value is invalid and, if it holds, replaces that
                        // message; for example lower 5 and upper 2 gives the "must not be smaller"
                        // text.
                        if (m_maxTextBox.UnitValue.NumericBaseValue < m_minTextBox.UnitValue.NumericBaseValue)
                        {
                            InfoMessage = "The upper range value must not be smaller than the lower one.";
                        }
                        break;
                    case DefinitionMode.User:
                        // Consolidation runs on the live list returned in User mode, and its
                        // result is then checked with ValidateRanges.
                        GroupByFeatureRunner.ConsolidateGroups(GroupDefinitions);
                        var result = GroupByFeatureRunner.ValidateRanges(GroupDefinitions);
                        if (!result.IsOk)
                        {
                            InfoMessage = result.Message;
                        }
                        break;
                }
            }

            showWarning = InfoMessage != m_defaultMessage;

            // Finish needs both a usable feature and no warning; the recreate button only needs a
            // usable feature.
            ButtonPanel.FinishButton.Enabled = featureIsValid && !showWarning;
            m_createGroupsButton.Enabled = featureIsValid;

            MessageStyle = showWarning ? InfoPanelMessageStyle.Warning : InfoPanelMessageStyle.Info;
        }

        private void HandleCreateGroupsClick(object sender, EventArgs e)
        {
            // This button is visible only in User mode, so GroupDefinitions here reads the live
            // user list.
            using (GroupByFeatureInitForm groupInitForm = new GroupByFeatureInitForm { ContextHelpId = 1017 })
            {
                var featureMeasurInfo = (m_featureComboBox.SelectedItem as FeatureFilterItem).Feature.MeasureInfo;
                groupInitForm.Minimum = new UnitValue(GroupDefinitions.First().Start, featureMeasurInfo);
                // Pre-fills the sub-dialog with the current overall range, expressed in the
                // selected feature's unit.
                groupInitForm.Maximum = new UnitValue(GroupDefinitions.Last().End, featureMeasurInfo);

                // On cancel the existing ranges are kept and no revalidation is needed.
                if (groupInitForm.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                // Replaces the whole list with evenly split ranges and then rebinds the panel to
                // the new list.
                m_groupDefinitions = GroupByFeatureRunner.CreateGroups(groupInitForm.GroupCount, 
                    groupInitForm.Minimum.NumericBaseValue, groupInitForm.Maximum.NumericBaseValue);
                m_groupDefinitionPanel.Init(GroupDefinitions, featureMeasurInfo);
            }
            ValidateInput();
        }

        private void HandleMinMaxChanged(object sender, PropertyChangedEventArgs e)
        {
            // Either range field changing can alter the Bins-mode warning, so both fields share
            // this handler.
            ValidateInput();
        }
    }
}
