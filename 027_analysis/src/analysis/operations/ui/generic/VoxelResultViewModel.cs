/*
 * View model for the voxel result settings. It shows the result mode read-only, with a tool that
 * opens the voxel result dialog, and offers an automatic or manual channel choice, a manual
 * channel list, and where annotations are stored. Changes to the models are written back to the
 * operation, while OperationChanged refreshes every model from the operation. The channel list is
 * visible only while automatic channel selection is off. The annotation storage choice is enabled
 * only for modes other than Replace and NewChannels.
 */
using System;
using calnera.analysis.ui.wpf;
using calnera.analysis.ui.wpf.tools;
using calnera.analysis.ui.wpf.adapters;
using calnera.analysis.utils;
using calnera.analysis.core;
using calnera.analysis.impl;
using calnera.analysis.ui.dialogs;
using analysis.operations.ui.Resources;
using calnera.analysis.ui;

namespace analysis.operations.ui.generic
{
    internal class VoxelResultViewModel : calnera.analysis.ui.wpf.GenericViewModelBase<VoxelResultOperation>
    {
        public VoxelResultViewModel(Experiment experiment, VoxelResultOperation operation)
            : base(experiment, operation)
        {
            // The tools adapter must exist before InitializeProperties, which adds all models to
            // it at the end.
            m_toolsAdapter = new ToolsAdapter();
            InitializeProperties();
        }

        public override calnera.analysis.ui.IToolsViewModel ToolModel
        {
            get { return m_toolsAdapter; }
        }

        protected override void DisposeManaged()
        {
            base.DisposeManaged();
            // The null check covers a channels adapter that InitializeProperties never assigned;
            // the tools adapter is disposed after it.
            if (m_channelsAdapter != null)
            {
                m_channelsAdapter.Dispose();
            }

            if (m_toolsAdapter != null)
            {
                m_toolsAdapter.Dispose();
            }
        }

        /// <summary>
        /// This operation needs no setup when it is initialized.
        /// </summary>
        public override void InitializeOperation()
        {
        }

        private void InitializeProperties()
        {
            // The mode is read-only here; changing it goes through the dialog opened by the
            // attached tool for this operation and experiment.
            m_voxelResultMode = new StringPropertyModel
            {
                Id = "Mode",
                Name = ResourceStrings.VoxelResult_VoxelMode_Label,
                Description = ResourceStrings.VoxelResult_VoxelMode_Description,
                IsReadOnly = true,
                ValueAsString = GetVoxelResultModeAsString(Operation.Mode),
                Tools = new[] {calnera.analysis.ui.wpf.tools.ActionBasedToolModelFactory.CreateOpenDialogTool(() => VoxelResultDialog.OpenDialogForVoxelResultOperation(Operation, Experiment),ResourceStrings.VoxelResult_VoxelMode_OpenDialog_Description, true)}
            };

            m_channelSelectionMode = new OptionsPropertyModel<bool>
            {
                Id = "AutoChannels",
                Name = ResourceStrings.VoxelResult_ChannelSelectionMode_Label,
                Description = ResourceStrings.VoxelResult_ChannelSelectionMode_Description,
                AvailableTypedOptions = ChannelSelectionModes,
                SelectedTypedOption = ChannelSelectionModes.FindMatchingOrFirst(Operation.AutoChannels)
            };
            // The handler uses m_channelsAdapter, which is created further down; it only runs on
            // later changes, when the adapter already exists. Switching to manual resets the
            // selection to the default channels for the current mode, and then the visibility of
            // the channel list follows the new setting.
            m_channelSelectionMode.PropertyChanged += Update("SelectedTypedOption", e =>
            {
                Operation.AutoChannels = m_channelSelectionMode.SelectedTypedOption.Value;
                if (!Operation.AutoChannels)
                {
                    m_channelsAdapter.SelectedInputs = Operation.GetDefaultChannels(Operation.Mode);
                }
                m_channels.IsVisible = !Operation.AutoChannels;
            });

            m_channels = new MultipleOptionsPropertyModel<InputIdentifier>
            {
                Id = "Channels",
                Name = ResourceStrings.VoxelResult_ChannelSelection_Label,
                OptionType = "Channel",
                Description = ResourceStrings.VoxelResult_ChannelSelection_Description,
                IsVisible = !Operation.AutoChannels
            };
            // Channels are offered from the operation's primary input port, and the stored
            // Channels form the initial selection.
            m_channelsAdapter = new InputAdapter(Operation.GetPrimaryInputPort(), m_channels)
            {
                SelectedInputs = Operation.Channels
            };
            m_channels.PropertyChanged += Update("SelectedTypedOptions", e => Operation.Channels = m_channelsAdapter.SelectedInputs);
            
            // IsEnabled is computed once here and recomputed in OperationChanged whenever the
            // operation changes.
            m_objectTargetMode = new OptionsPropertyModel<bool>
            {
                Id = "UseAsObjectTarget",
                Name = ResourceStrings.VoxelResult_AnnotationStorageOption_Label,
                Description = ResourceStrings.VoxelResult_AnnotationStorageOption_Description,
                AvailableTypedOptions = ObjectTargetModes,
                SelectedTypedOption = ObjectTargetModes.FindMatchingOrFirst(Operation.UseAsObjectTarget),
                IsEnabled = ObjectTargetModeSelectionIsEnabled()
            };
            m_objectTargetMode.PropertyChanged += Update(e => Operation.UseAsObjectTarget = m_objectTargetMode.SelectedTypedOption.Value);

            Items = new PropertyModelBase[] { m_voxelResultMode, m_channelSelectionMode, m_channels, m_objectTargetMode };

            m_toolsAdapter.AddTools(Items);
        }
        protected override void OperationChanged(string propertyName)
        {
            // GetVoxelResultModeAsString throws for a mode outside its switch, so an unknown mode
            // stops the refresh here.
            m_voxelResultMode.ValueAsString = GetVoxelResultModeAsString(Operation.Mode);
            m_objectTargetMode.IsEnabled = ObjectTargetModeSelectionIsEnabled();
            // When the option is disabled (Replace or NewChannels), the selection is forced to
            // ObjectTargetModes[1], the source image set with value false; otherwise the current
            // selection is kept.
            m_objectTargetMode.SelectedTypedOption = ObjectTargetModeSelectionIsEnabled() ? m_objectTargetMode.SelectedTypedOption : ObjectTargetModes[1];
            // The channel mode, list visibility and channel selection are refreshed whatever
            // propertyName says.
            m_channelSelectionMode.SelectedTypedOption = ChannelSelectionModes.FindMatchingOrFirst(Operation.AutoChannels);
            m_channels.IsVisible = !Operation.AutoChannels;
            m_channelsAdapter.SelectedInputs = Operation.Channels;
        }

        /// <summary>
        /// Maps each of the five known modes to its localized label; any other value throws
        /// ArgumentOutOfRangeException, from InitializeProperties as well as OperationChanged.
        /// </summary>
        private static string GetVoxelResultModeAsString(VoxelResultMode mode)
        {
            switch (mode)
            {
                case VoxelResultMode.TempDocument:
                    return ResourceStrings.VoxelResult_VoxelMode_TemporaryDocument;

                case VoxelResultMode.NewDocument:
                    return ResourceStrings.VoxelResult_VoxelMode_NewDocument;

                case VoxelResultMode.NewImageSet:
                    return ResourceStrings.VoxelResult_VoxelMode_NewImageSet;

                case VoxelResultMode.Replace:
                    return ResourceStrings.VoxelResult_VoxelMode_ReplaceOriginal;

                case VoxelResultMode.NewChannels:
                    return ResourceStrings.VoxelResult_VoxelMode_NewChannel;

                default:
                    throw new ArgumentOutOfRangeException(nameof(mode), "Unknown VoxelResultMode value");
            }
        }
        
        /// <summary>
        /// False only for Replace and NewChannels; every other mode enables the annotation storage
        /// choice.
        /// </summary>
        private bool ObjectTargetModeSelectionIsEnabled()
        {
            return (Operation.Mode != VoxelResultMode.Replace) && (Operation.Mode != VoxelResultMode.NewChannels);
        }

        private readonly ToolsAdapter m_toolsAdapter;

        private StringPropertyModel m_voxelResultMode;
        private OptionsPropertyModel<bool> m_channelSelectionMode;
        private MultipleOptionsPropertyModel<InputIdentifier> m_channels;
        private InputAdapter m_channelsAdapter;
        private OptionsPropertyModel<bool> m_objectTargetMode;

        /// <summary>
        /// Index 0 is automatic (true) and index 1 is manual (false); automatic is the
        /// FindMatchingOrFirst fallback.
        /// </summary>
        private static readonly OptionItem<bool>[] ChannelSelectionModes = new[]
        {
            new OptionItem<bool>
            {
                Name = ResourceStrings.VoxelResult_ChannelSelectionMode_Automatic, Value = true
            },
            new OptionItem<bool>
            {
                Name = ResourceStrings.VoxelResult_ChannelSelectionMode_Manual, Value = false
            },
        };

        /// <summary>
        /// The order matters: OperationChanged selects index 1, the source image set (false), when
        /// the option is disabled, and index 0 is the FindMatchingOrFirst fallback.
        /// </summary>
        private static readonly OptionItem<bool>[] ObjectTargetModes = new[]
        {
            new OptionItem<bool>
            {
                Name = ResourceStrings.VoxelResult_AnnotationStorageOption_ResultImageSet, Value = true
            },
            new OptionItem<bool>
            {
                Name = ResourceStrings.VoxelResult_AnnotationStorageOption_SourceImageSet, Value = false
            },
        };
    }
}
