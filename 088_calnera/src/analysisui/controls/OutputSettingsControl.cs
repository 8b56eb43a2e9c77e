/*
 * Shows an operation's output identifiers as editable items in the output definition control and
 * writes the user's edits back to the operation. Initialize reads the visualization mode from the
 * hosted content and subscribes to adapter state changes. It then fills the model and only after
 * that listens for list changes. OnStateChanged rebuilds the model from the operation's output
 * ports while m_suspendEvents is set, so a rebuild is never written back. Edits reach
 * Outputs_ListChanged, which copies them through UpdateOutput and then notifies the operation and
 * its pipeline.
 */
using calnera.analysis.core;
using calnera.analysis.ui;
using calnera.analysisui.settings;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace calnera.analysisui.controls
{
    /// <summary>
    /// Control to represent <see cref="ContentView"/> output configurations.
    /// </summary>
    internal partial class OutputSettingsControl : UserControl
    {
        private OperationAdapter m_operationAdapter;
        private bool m_suspendEvents = false;

        /// <summary>
        /// Content that doesn't implement IOutputSettingsControl counts as visible; only the None
        /// visualization hides the control.
        /// </summary>
        internal static bool IsVisible(Control content)
        {
            return !(content is IOutputSettingsControl output) || output.OutputControlVisualization != OutputVisualization.None;
        }

        /// <summary>
        /// Whether this control contains <see cref="Outputs"/>.
        /// </summary>
        public bool HasOutputs => m_outputControl.Model.Outputs.Count > 0;

        /// <summary>
        /// Used unless the content passed to Initialize supplies its own mode.
        /// </summary>
        private OutputVisualization m_outputVisualization = OutputVisualization.ActiveOnly;

        public OutputSettingsControl()
        {
            InitializeComponent();
        }

        internal void Initialize(Control content, OperationAdapter operationAdapter)
        {
            if (content is IOutputSettingsControl output)
                m_outputVisualization = output.OutputControlVisualization;

            // Optional outputs show as removable in every mode except All.
            m_outputControl.VisualizeOptionalAsRemoval = (m_outputVisualization != OutputVisualization.All);
            
            m_operationAdapter = operationAdapter;
            // Each call adds another handler to the adapter, so Initialize is meant to run once
            // per control.
            m_operationAdapter.StateChanged += m_operationAdapter_StateChanged;

            // The model is filled before the ListChanged handler is attached, so this first fill
            // cannot write anything back to the operation.
            OnStateChanged();

            m_outputControl.Model.Outputs.ListChanged += Outputs_ListChanged;
        }

        private void m_operationAdapter_StateChanged(object sender, EventArgs e)
        {
            calnera.BrowserUI.RunUI(OnStateChanged);
        }

        private void OnStateChanged()
        {
            // Once the operation has executed, the control is disabled and the model is left as it
            // is.
            this.Enabled = !m_operationAdapter.IsExecuted;

            if (m_operationAdapter.IsExecuted)
                return;

            OutputIdentifier[] outputs;

            //If an IRenameChannelsOperation is not going to create new channels then set outputs to null.  The edits
            //were already made to the (input) channels names by the user, and the operation will not create new channels.
            if (m_operationAdapter.Operation is IRenameChannelsOperation renameChannelsOperation && !renameChannelsOperation.CreateNewChannels)
            {
                outputs = null;
            }
            else
            {
                // In ActiveOnly mode only active outputs are collected; in every other mode
                // inactive ones are included too.
                outputs = m_operationAdapter.Operation.OutputPorts
                    .SelectMany(port => port.GetOutputs((m_outputVisualization == OutputVisualization.ActiveOnly)))  //only active outputs or all
                    .ToArray();
            }

            if (outputs == null || outputs.Length == 0)
            {
                // The clear runs with events suppressed, so emptying the list doesn't reach
                // Outputs_ListChanged.
                m_suspendEvents = true;
                m_outputControl.Model.Outputs.Clear();
                m_suspendEvents = false;

                this.Visible = false;
                return;
            }

            //make them unique, operations don't allow multiple outputs with the same Id
            outputs = outputs.Distinct().ToArray();

            // Keeps only the first output remaining after duplicates are removed.
            if (m_outputVisualization == OutputVisualization.PrimaryOnly)
                outputs = new[] { outputs.First() };

            this.Visible = true;

            // Skips the rebuild when the model already matches the outputs position by position.
            if (!UpdateRequired(outputs))
                return;

            try
            {
                m_suspendEvents = true;

                var target = m_outputControl.Model.Outputs;

                //is there an optional output to open new settings for it?
                var containsOptional = outputs.Any( output => output.IsOptional);

                //create a dictionary
                var dictionary = target.ToDictionary(model => model.Id, model => model);

                // update existing or add new 
                target.RaiseListChangedEvents = false;
                // Existing models are reused by Id, but the list is rebuilt in the order of the
                // outputs.
                target.Clear();
                foreach (var output in outputs)
                {                    
                    // A model is reused only when its Id matches and its type fits the output;
                    // otherwise a new model replaces it.
                    if ( dictionary.TryGetValue(output.Id, out OutputItemModel itemModel) && IsCompatible(itemModel, output))
                        UpdateItem(itemModel, output, containsOptional);
                    else
                        itemModel = NewItem(output, containsOptional);

                    target.Add(itemModel);
                }

                // With list events off while items are added, the whole rebuild produces a single
                // Reset. m_suspendEvents is still set at that point, so Outputs_ListChanged
                // ignores it.
                target.RaiseListChangedEvents = true;
                target.ResetBindings();
            }
            finally
            {
                // Clears the flag even if building an item throws.
                m_suspendEvents = false;
            }
        }

        private bool IsCompatible(OutputItemModel item, OutputIdentifier output)
        {
            // Only object-tag outputs need a matching model type; any model is accepted for other
            // outputs.
            return !(output is ObjectTagOutputIdentifier) || (item is ObjectTagOutputItemModel);
        }

        private void UpdateItem(OutputItemModel item, OutputIdentifier output, bool containsOptional)
        {
            item.Name = output.Name;
            item.OriginalName = output.OriginalName;
            // An item is Optional if its own output is optional or if any output in the set is.
            // For outputs A (optional) and B (not optional), both end up Optional; only when none
            // is optional is an item Fixed.
            item.Optional = output.IsOptional ? OptionalState.Optional :
                            containsOptional  ? OptionalState.Optional : OptionalState.Fixed;
            item.IsActive = output.IsActive;

            if(item is ObjectTagOutputItemModel tagModel && output is ObjectTagOutputIdentifier tagIdentifier)
            {
                tagModel.SupportedColorModes = tagIdentifier.SupportedColorModes;
                tagModel.ColorMode = tagIdentifier.ColorMode;
                tagModel.CustomColor = tagIdentifier.CustomColor;
            }
            else if(item is ChannelOutputItemModel channelModel && output is ChannelOutputIdentifier channelIdentifier)
            {
                channelModel.Gradient = channelIdentifier.Gradient;
            }
        }

        /// <summary>
        /// The model type follows the identifier type, and any type other than tag or channel
        /// throws.
        /// </summary>
        public static OutputItemModel NewItem(OutputIdentifier output, bool containsOptional)
        {
            var optionalState = output.IsOptional ? OptionalState.Optional :
                                containsOptional ? OptionalState.Optional : OptionalState.Fixed;

            if (output is ObjectTagOutputIdentifier tag)
            {
                return new ObjectTagOutputItemModel(tag.Id,
                    tag.Name,
                    tag.OriginalName,
                    optionalState,
                    tag.IsActive,
                    tag.SupportedColorModes,
                    tag.ColorMode,
                    tag.CustomColor);
            }

            if(output is ChannelOutputIdentifier channel)
            {
                return new ChannelOutputItemModel(output.Id, output.Name, output.OriginalName, optionalState, output.IsActive, channel.Gradient);
            }

            throw new NotImplementedException($"Unknown output type: {output.GetType()}");
        }

        /// <summary>
        /// The check depends on order: the same outputs in swapped order still count as a needed
        /// update.
        /// </summary>
        private bool UpdateRequired(OutputIdentifier[] outputs)
        {
            if (m_outputControl.Model.Outputs.Count != outputs.Length)
                return true;

            for (int i = 0; i<outputs.Length; i++)
            {
                if (!AreEqual(outputs[i], m_outputControl.Model.Outputs[i]))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Common fields are compared first, then the fields of the specific type. A model of the
        /// wrong type for a tag or channel output never counts as equal.
        /// </summary>
        private bool AreEqual(OutputIdentifier outputIdentifier, OutputItemModel outputItemModel)
        {
            if (outputItemModel.Id != outputIdentifier.Id)
                return false;

            if (outputItemModel.IsActive != outputIdentifier.IsActive)
                return false;

            if (outputItemModel.IsOptional != outputIdentifier.IsOptional)
                return false;

            if (outputItemModel.Name != outputIdentifier.Name)
                return false;

            if (outputItemModel.OriginalName != outputIdentifier.OriginalName)
                return false;

            if(outputIdentifier is ObjectTagOutputIdentifier objectTagOutput)
            {
                if (outputItemModel is ObjectTagOutputItemModel objectTagContentView)
                {
                    if (objectTagContentView.ColorMode != objectTagOutput.ColorMode)
                        return false;

                    if (objectTagContentView.CustomColor != objectTagOutput.CustomColor)
                        return false;

                    // A null list counts as empty, and both lists are sorted, so the modes {B, A}
                    // and {A, B} compare equal.
                    var sortedContentView = objectTagContentView.SupportedColorModes ?? new ColorMode[0];
                    var sortedOutput = objectTagOutput.SupportedColorModes ?? new ColorMode[0];
                    if (!sortedContentView.OrderBy(x => x).SequenceEqual(sortedOutput.OrderBy(x => x)))
                        return false;
                }
                else return false;
            }
            else if (outputIdentifier is ChannelOutputIdentifier channelOutput)
            {
                if (outputItemModel is ChannelOutputItemModel channelContentView)
                {
                    if (channelContentView.Gradient != channelOutput.Gradient)
                        return false;
                }
                else return false;
            }

            return true;
        }

        //writes changed outputs back to the operation and notifies the operation and its pipeline
        //if anything has changed.
        private void Outputs_ListChanged(object sender, ListChangedEventArgs e)
        {
            // Changes made during a rebuild, or while there is no operation or no output ports,
            // are ignored.
            if (m_suspendEvents || m_operationAdapter?.Operation?.OutputPorts == null)
                return;

            if (m_operationAdapter.IsExecuted)
                return;

            bool changed = false;

            // On a reset, every output, inactive ones included, is matched to a model item by Id.
            // Outputs with no matching item are left untouched.
            if (e.ListChangedType == ListChangedType.Reset)
            {
                var items = m_outputControl.Model.Outputs.ToDictionary((item) => item.Id, item => item);

                foreach (var outputPort in m_operationAdapter.Operation.OutputPorts)
                {
                    foreach (var output in outputPort.GetOutputs(false))
                    {
                        if (items.TryGetValue(output.Id, out OutputItemModel itemChanged))
                        {
                            changed |= UpdateOutput(output, itemChanged);
                        }
                    }
                }
            }
            else if(e.ListChangedType == ListChangedType.ItemChanged)
            {
                // e.NewIndex finds the edited item, and the first output with the same Id across
                // all ports receives the edit.
                OutputItemModel itemChanged = m_outputControl.Model.Outputs[e.NewIndex];
                OutputIdentifier output = m_operationAdapter.Operation.OutputPorts
                    .SelectMany(port => port.GetOutputs(false))
                    .FirstOrDefault( identifier => identifier.Id == itemChanged.Id);

                if (output != null)
                    changed |= UpdateOutput(output, itemChanged);
            }
            else
            {
                // Additions, deletions and moves change nothing in the operation.
                return;
            }

            if (changed)
            {
                // The operation and pipeline are notified only when at least one value was
                // actually written.
                m_operationAdapter.Operation.NotifyPropertiesChanged();
                m_operationAdapter.Pipeline?.NotifyOperationOutputsChanged(m_operationAdapter);
            }
        }

        /// <summary>
        /// Copies the item's values onto the output and reports whether anything differed. The name
        /// is copied only when the item is valid. Supported color modes and the optional state are
        /// never copied back.
        /// </summary>
        public static bool UpdateOutput(OutputIdentifier output, OutputItemModel item)
        {
            var changed = false;

            if (item.IsValid && output.Name != item.Name)
            {
                output.Name = item.Name;
                changed = true;
            }

            if(output.IsActive != item.IsActive)
            {
                output.IsActive = item.IsActive;
                changed = true;
            }

            if (item is ObjectTagOutputItemModel tagModel && 
                output is ObjectTagOutputIdentifier tagOutput )
            {
                if (tagOutput.ColorMode != tagModel.ColorMode)
                {
                    tagOutput.ColorMode = tagModel.ColorMode;
                    changed = true;
                }

                if (tagOutput.CustomColor != tagModel.CustomColor)
                {
                    tagOutput.CustomColor = tagModel.CustomColor;
                    changed = true;
                }
            }
            else if(item is ChannelOutputItemModel channelModel && 
                    output is ChannelOutputIdentifier channelOutput)
            {
                if(channelModel.Gradient != channelOutput.Gradient)
                {
                    channelOutput.Gradient = channelModel.Gradient;
                    changed = true;
                }
            }

            return changed;
        }
    }
}
