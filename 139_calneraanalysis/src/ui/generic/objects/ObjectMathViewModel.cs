/*
 * Presents the settings of an object math operation (subtract, intersect or merge two object
 * inputs) as editable property models, and writes each edit back to the operation. The constructor
 * creates the preview, builds the property models and then subscribes to pipeline changes.
 * OperationChanged copies the operation's current state back into every model. When the pipeline
 * changes, missing or identical inputs are filled with default object tags. DisposeManaged
 * releases the preview and adapters and removes the pipeline subscription.
 */
using System;
using System.ComponentModel;
using System.Linq;
using calnera.analysis.core;
using calnera.analysis.ui.preview;
using calnera.analysis.ui.wpf;
using calnera.analysis.ui.wpf.adapters;
using calnera.analysis.objectmodification.operations;
using calnera.analysis.utils;

namespace calnera.analysis.ui.generic.objects
{
    internal class ObjectMathViewModel : GenericViewModelBase<ObjectMathModificationOperation>
    {
        private Preview m_preview;

        /// <summary>
        /// This array is shared by every instance, and each entry pairs a display label with its
        /// operation mode.
        /// </summary>
        private static readonly OptionItem<ObjectMathModification>[] ActionOptions = new OptionItem<ObjectMathModification>[]
        {
            new OptionItem<ObjectMathModification> { Name = "Subtract (A - B)", Value = ObjectMathModification.Subtract },
            new OptionItem<ObjectMathModification> { Name = "Intersect (A ∩ B)",  Value = ObjectMathModification.Intersect },
            new OptionItem<ObjectMathModification> { Name = "Merge",  Value = ObjectMathModification.Merge },
        };

        #region Properties

        private OptionsPropertyModel<ObjectMathModification> m_action;
        private InputAdapter m_firstInputAdapter;
        private InputAdapter m_secondInputAdapter;
        private BooleanPropertyModel m_mergeOnlyOverlappingObjects;
        private BooleanPropertyModel m_onlyModifiedObjects;
        private BooleanPropertyModel m_useFullConnectivity;

        #endregion
            
        public override IPreviewViewModel PreviewModel => m_preview;

        private Pipeline m_pipeline;

        public ObjectMathViewModel(Experiment experiment, ObjectMathModificationOperation operation)
            : base(experiment, operation)
        {
            // The preview exists before the property handlers are wired.
            m_preview = new Preview(experiment, operation);

            InitializeProperties();

            // The pipeline is stored so that DisposeManaged can detach this exact instance even if
            // the operation's pipeline reference changes later.
            m_pipeline = Operation.Pipeline;
            m_pipeline.Changed += Pipeline_Changed;
        }

        /// <summary>
        /// Setting m_pipeline to null makes a second dispose skip the unsubscribe.
        /// </summary>
        protected override void DisposeManaged()
        {
            base.DisposeManaged();

            m_preview?.Dispose();

            m_firstInputAdapter?.Dispose();
            m_secondInputAdapter?.Dispose();

            if (m_pipeline != null)
            {
                m_pipeline.Changed -= Pipeline_Changed;
                m_pipeline = null;
            }
        }

        public override void InitializeOperation()
        {
            // Port 0 feeds "Objects A" and port 1 feeds "Objects B", matching the two
            // InputAdapters built in InitializeProperties.
            SettingsControlGeneralInitializations.ConnectInputPort(Operation.InputPorts[0], 1, 0);
            SettingsControlGeneralInitializations.ConnectInputPort(Operation.InputPorts[1], 1, 1);

            SettingsControlGeneralInitializations.UpdateObjectColorSettings(Operation.Adapter, ColorMode.CUSTOM);
        }

        private void InitializeProperties()
        {
            m_action = new OptionsPropertyModel<ObjectMathModification>
            {
                Id = "ModificationType",
                Name = "Action",
                AvailableTypedOptions = ActionOptions,
                SelectedTypedOption = ActionOptions.FindMatchingOrFirst(Operation.ModificationType),
            };
            // Merge works on a single input, so Input2 is cleared. Switching to a two-input mode
            // with no Input2 picks a default from port 1's primary tags. The list is reversed, so
            // the last tag is tried first, and a tag whose Id differs from Input1 is preferred.
            // Example: tags [t1, t2, t3] with Input1 = t3 become [t3, t2, t1], and t2 is chosen.
            m_action.PropertyChanged += Update(e =>
            {
                Operation.ModificationType = m_action.SelectedTypedOption.Value;
                if (Operation.ModificationType == ObjectMathModification.Merge)
                {
                    Operation.Input2 = null;
                }
                else if (Operation.Input2 == null)
                {
                    var inputTags = StorageFactory.FindPrimaryObjectTags(Operation.InputPorts[1]).Reverse();
                    var input2Tag = inputTags?.FirstOrDefault(tag => tag.Id != Operation.Input1?.Id);
                    // If every tag matches Input1, as when port 1 has a single tag, the first
                    // reversed tag is used anyway, so A and B may coincide.
                    input2Tag = input2Tag ?? inputTags?.FirstOrDefault();
                    Operation.Input2 = input2Tag;
                }

                // Calling OperationChanged here refreshes Input2's selection and flips the
                // visibility of "Objects B" and the merge-only flag to match the new mode.
                OperationChanged(nameof(ObjectMathModificationOperation.ModificationType));
            });

            var input1 = new MultipleOptionsPropertyModel<InputIdentifier>
            {
                Id = "Input1",
                Name = "Objects A",
                MaximumNumberOfOptions = 1,
                OptionType = "Input",
            };
            m_firstInputAdapter = new InputAdapter(Operation.InputPorts[0], input1)
            {
                SelectedInputs = new[] { Operation.Input1 },
            };
            // The handler reacts only to selection changes. It takes the first selected input, or
            // null when nothing is selected.
            input1.PropertyChanged += Update(nameof(MultipleOptionsPropertyModel<InputIdentifier>.SelectedTypedOptions), e =>
            {
                Operation.Input1 = m_firstInputAdapter.SelectedInputs.FirstOrDefault();
            });

            var input2 = new MultipleOptionsPropertyModel<InputIdentifier>
            {
                Id = "Input2",
                Name = "Objects B",
                MaximumNumberOfOptions = 1,
                OptionType = "Input",
                IsVisible = Operation.ModificationType != ObjectMathModification.Merge,
            };
            m_secondInputAdapter = new InputAdapter(Operation.InputPorts[1], input2)
            {
                SelectedInputs = new[] { Operation.Input2 },
            };
            input2.PropertyChanged += Update(nameof(MultipleOptionsPropertyModel<InputIdentifier>.SelectedTypedOptions), e =>
            {
                Operation.Input2 = m_secondInputAdapter.SelectedInputs.FirstOrDefault();
            });

            m_mergeOnlyOverlappingObjects = new BooleanPropertyModel
            {
                Id = "MergeOnlyOverlappingObjects",
                Name = "Merge only overlapping geometries",
                Description = "Select this option if only overlapping objects should be merged",
                Value = Operation.MergeOnlyOverlappingObjects,
                IsVisible = Operation.ModificationType == ObjectMathModification.Merge,
            };
            m_mergeOnlyOverlappingObjects.PropertyChanged += Update(nameof(BooleanPropertyModel.Value), e =>
            {
                Operation.MergeOnlyOverlappingObjects = m_mergeOnlyOverlappingObjects.Value;
            });

            m_onlyModifiedObjects = new BooleanPropertyModel
            {
                Id = "OnlyModifiedObjects",
                Name = "Keep only modified geometries",
                Description = "Select this option if output must only contain the modified objects",
                IsAdvanced = true,
                Value = Operation.OnlyModifiedObjects
            };
            m_onlyModifiedObjects.PropertyChanged += Update(nameof(BooleanPropertyModel.Value), e =>
            {
                Operation.OnlyModifiedObjects = m_onlyModifiedObjects.Value;
            });

            m_useFullConnectivity = new BooleanPropertyModel
            {
                Id = "UseFullConnectivity",
                Name = "Use full connectivity",
                Description = "Select this option to also merge objects when they only touch diagonal.",
                IsAdvanced = true,
                Value = Operation.UseFullConnectivity,
            };
            m_useFullConnectivity.PropertyChanged += Update(nameof(BooleanPropertyModel.Value), e =>
            {
                Operation.UseFullConnectivity = m_useFullConnectivity.Value;
            });

            // This order is the order of the items exposed to the settings view.
            Items = new PropertyModelBase[] { m_action, input1, input2, m_mergeOnlyOverlappingObjects, m_onlyModifiedObjects, m_useFullConnectivity };
        }

        /// <summary>
        /// Every model is overwritten from the operation, so external edits to the operation, such
        /// as UpdateDefaultSettings or an action switch, become visible in the UI.
        /// </summary>
        protected override void OperationChanged(string propertyName)
        {
            m_action.SelectedTypedOption = ActionOptions.FindMatchingOrFirst(Operation.ModificationType);

            m_firstInputAdapter.SelectedInputs = new[] { Operation.Input1 };
            m_secondInputAdapter.SelectedInputs = new[] { Operation.Input2 };
            m_secondInputAdapter.ViewModel.IsVisible = Operation.ModificationType != ObjectMathModification.Merge;

            m_mergeOnlyOverlappingObjects.Value = Operation.MergeOnlyOverlappingObjects;
            m_mergeOnlyOverlappingObjects.IsVisible = Operation.ModificationType == ObjectMathModification.Merge;

            m_onlyModifiedObjects.Value = Operation.OnlyModifiedObjects;
            m_useFullConnectivity.Value = Operation.UseFullConnectivity;
        }

        private void Pipeline_Changed(object sender, ListChangedEventArgs e)
        {
            var adapter = Operation?.Adapter;
            // Defaults are not recomputed while the operation is running.
            if (adapter is null || adapter.State == OperationState.Running)
            {
                return;
            }
            // Defaults are needed when A is missing, or when B is required and is either missing
            // or the same tag as A.
            if (Operation.Input1 is null || (Operation.NeedsSecondInput && (Operation.Input2 is null || Operation.Input2 == Operation.Input1)))
            {
                var inputTags = StorageFactory.FindObjectTags(Operation.GetPrimaryInputPort()).ToArray();
                if (inputTags.Length == 0)
                {
                    return;
                }
                // connectedTag is used only when tag1 is null. In that case it equals Input2, so A
                // avoids the tag already used by B.
                var connectedTag = Operation.Input1 ?? Operation.Input2;
                var tag1 = Operation.Input1;
                var tag2 = Operation.Input2;
                if (inputTags.Length == 1)  // Only a single object tag is available.
                {
                    tag2 = tag1 = inputTags[0];
                }
                else
                {
                    if (tag1 is null)
                    {
                        // Example: tags [a, b] with Input1 = null and Input2 = a give tag1 = b,
                        // while tag2 stays a.
                        tag1 = inputTags.First(port => port != connectedTag);
                    }
                    if (Operation.NeedsSecondInput && tag2 is null)
                    {
                        // B takes the first tag that differs from the chosen A.
                        tag2 = inputTags.First(port => port != tag1);
                    }
                }
                Operation.UpdateDefaultSettings(tag1, tag2);
            }
        }
    }
}
