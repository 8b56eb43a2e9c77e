/*
 * Keeps a multi-select view model of the inputs available to one pipeline port in step with the
 * pipeline. The inputs are voxel channels or object tags found for the port. The constructor fills
 * the model once and then subscribes to several events: pipeline list changes, connection changes,
 * renames, the selection operation's state and, for voxel ports, UI preference changes. The
 * pipeline handlers refresh only when the change can affect the port's owner, and every refresh
 * goes through UpdateModel. UpdateModel rebuilds the offered options on the UI thread and
 * re-resolves the current selection against them. The SelectedInputs setter rebuilds the selection
 * from input ids, and Dispose removes the same subscriptions the constructor added.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using calnera.analysis.core;
using calnera.analysis.ui.wpf.collections;
using calnera.analysis.utils;
using calnera.analysisui.preferences;
using calnera.analysisui.settings;
using calnera.ImageAbstraction;

namespace calnera.analysis.ui.wpf.adapters
{
    public class InputAdapter : IInputAdapter, IDisposable
    {
        private InputPort m_port;
        private Pipeline m_pipeline;

        /// <summary>
        /// Its adapter's StateChanged event is watched so the options are refreshed once a
        /// selection run finishes.
        /// </summary>
        private Operation m_selectionOperation;

        private bool m_isDisposed;

        /// <summary>
        /// Exposes the typed model through the interface's untyped view model property.
        /// </summary>
        MultipleOptionsPropertyModel IInputAdapter.ViewModel => ViewModel;

        public MultipleOptionsPropertyModel<InputIdentifier> ViewModel { get; private set; }

        public InputId[] SelectedInputs
        {
            get => ViewModel.SelectedTypedOptions
                .Select(option => (InputId)option.Item.Value)
                .ToArray();
            set
            {
                // A null value is handled as an empty array, so assigning null clears the
                // selection. The comparison depends on order, so the same ids in a different order
                // still cause a rebuild.
                value ??= Array.Empty<InputId>();
                if (SelectedInputs.SequenceEqual(value))
                {
                    return;
                }

                UpdateInputs(value);
            }
        }

        public InputAdapter(InputPort port,
            MultipleOptionsPropertyModel<InputIdentifier> viewModel)
        {
            m_port = port;
            m_pipeline = m_port.Owner.Pipeline;
            m_selectionOperation = m_pipeline.GetSelectionOperation();

            ViewModel = viewModel;

            // The model is filled before any handler is attached, so it is populated even if no
            // event ever fires.
            UpdateModel();

            // Only voxel ports read ExtendedChannelSelection in UpdateModel, so only they need the
            // preference event.
            if (m_port.StorageType == StorageType.Voxel)
            {
                AnalysisUIPreferences.PropertyChanged += AnalysisUIPreferences_PropertyChanged;
            }

            m_pipeline.Changed += Pipeline_Changed;

            m_selectionOperation.Adapter.StateChanged += OnSelectionChanged;
            m_pipeline.ConnectionChanged += Operation_Changed;
            m_pipeline.OperationRenamed += Operation_Changed;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected void Dispose(bool disposing)
        {
            if (m_isDisposed)
            {
                return;
            }

            if (disposing)
            {
                // This condition must match the one in the constructor, so that the handler added
                // there is the one removed here.
                if (m_port.StorageType == StorageType.Voxel)
                {
                    AnalysisUIPreferences.PropertyChanged -= AnalysisUIPreferences_PropertyChanged;
                }

                if (m_selectionOperation?.Adapter != null)
                {
                    m_selectionOperation.Adapter.StateChanged -= OnSelectionChanged;

                    m_selectionOperation = null;
                }

                if (m_pipeline != null)
                {
                    m_pipeline.Changed -= Pipeline_Changed;
                    m_pipeline.ConnectionChanged -= Operation_Changed;
                    m_pipeline.OperationRenamed -= Operation_Changed;
                    m_pipeline = null;
                }
            }

            // The flag is set even when disposing is false, so any later call returns at once.
            m_isDisposed = true;
        }

        private void AnalysisUIPreferences_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateModel();
        }

        private void Pipeline_Changed(object sender, ListChangedEventArgs e)
        {
            // Takes the lowest non-negative index among NewIndex and OldIndex. For example,
            // NewIndex 5 and OldIndex 2 give 2; if the owner sits at index 3, then 2 <= 3 and the
            // model is refreshed.
            var index = int.MaxValue;
            if (e.NewIndex >= 0)
            {
                index = e.NewIndex;
            }
            
            if (e.OldIndex >= 0 && e.OldIndex < index)
            {
                index = e.OldIndex;
            }
            
            // When both indices are negative, index stays at int.MaxValue and the model is always
            // refreshed.
            if (index == int.MaxValue || index <= m_port.Owner.Adapter.Index)
            {
                UpdateModel();
            }
        }

        private void Operation_Changed(object sender, EventArgs e)
        {
            // Only operations strictly before the owner count. A sender that is not an
            // OperationAdapter gives a null comparison, which is false, so nothing is refreshed.
            if ((sender as OperationAdapter)?.Index < m_port.Owner.Adapter.Index)
            {
                UpdateModel();
            }
        }

        private void OnSelectionChanged(object sender, EventArgs e)
        {
            if (m_selectionOperation?.Adapter.State == OperationState.Finished)
            {
                UpdateModel();
            }
        }

        private void UpdateModel()
        {
            // All writes to the view model happen inside the UI-thread callback.
            BrowserUI.RunUI(() =>
            {
                // Object ports always group their options; voxel ports group only when the
                // extended channel preference is on. Without grouping, only the latest inputs are
                // offered.
                ViewModel.GroupOptions = m_port.StorageType != StorageType.Voxel ||
                    AnalysisUIPreferences.ExtendedChannelSelection;
                ViewModel.ShowLatestSummary = m_port.StorageType == StorageType.Voxel;

                ViewModel.AvailableTypedOptions = GetExistingOptions(!ViewModel.GroupOptions);

                UpdateSelectedOptions();
            });
        }

        private OptionItem<InputIdentifier>[] GetExistingOptions(bool latestOnly)
        {
            // Storage types other than Voxel and Object throw.
            var inputs = m_port.StorageType switch
            {
                StorageType.Voxel => StorageFactory.FindChannels(m_port).ToArray().OfType<InputIdentifier>(),
                StorageType.Object => StorageFactory.FindObjectTags(m_port).ToArray().OfType<InputIdentifier>(),
                _ => throw new NotImplementedException($"Unknown type: {m_port.StorageType}")
            };

            // Built over all found inputs so that each option's IsLatest and LatestIndex can be
            // taken from it.
            var latest = new LatestCollection(inputs);

            if (latestOnly)
            {
                return latest.Latest.Select(input => ToOptionItem(latest, input)).ToArray();
            }

            return inputs.Select(input => ToOptionItem(latest, input)).ToArray();
        }

        private OptionItem<InputIdentifier> ToOptionItem(LatestCollection latest, InputIdentifier input)
        {
            (bool isLatest, int latestIndex) = latest.GetLatestIndex(input);
            
            // Channels carry their gradient, so they get the gradient option subtype.
            if (input is ChannelIdentifier channel)
            {
                return new GradientInputOptionItem()
                {
                    Value = input,
                    Name = input.Name,
                    Group = input.OperationName,
                    Gradient = channel.Gradient,
                    IsValid = true,
                    IsLatest = isLatest,
                    LatestIndex = latestIndex
                };
            }

            return new OptionItem<InputIdentifier>()
            {
                Value = input,
                Name = input.Name,
                Group = input.OperationName,
                IsValid = true,
                IsLatest = isLatest,
                LatestIndex = latestIndex
            };
        }

        private void UpdateSelectedOptions()
        {
            // Matches against the full list, not the latest-only one, even when the offered
            // options are filtered.
            var existingOptions = GetExistingOptions(false);
            // Item property events are held back during the batch and raised once at the end.
            ViewModel.SelectedTypedOptions.BlockItemPropertyEvents = true;


            // In grouped mode, a latest item first looks for a latest option with the same Id,
            // then for a latest option with the same OriginalId. After that, any item, latest or
            // not, tries any option with the same Id, then any option with the same OriginalId.
            if (ViewModel.GroupOptions)
            {
                foreach (var inputModel in ViewModel.SelectedTypedOptions)
                {
                    OptionItem<InputIdentifier> newInputItem = null;
                    if (inputModel.Item.IsLatest)
                    {
                        newInputItem = existingOptions
                            .FirstOrDefault(item => item.IsLatest && SameId(item, inputModel.Item));
                    }

                    if (newInputItem == null)
                    {
                        newInputItem = inputModel.Item.IsLatest ?
                            existingOptions.FirstOrDefault(item => item.IsLatest && SameOriginalId(item, inputModel.Item)) : null;
                        if (newInputItem == null)
                        {
                            newInputItem = existingOptions.FirstOrDefault(newItem => SameId(newItem, inputModel.Item)) ??
                                existingOptions.FirstOrDefault(newItem => SameOriginalId(newItem, inputModel.Item));
                        }
                    }

                    if (newInputItem == null)
                    {
                        // An item with no match stays selected, but as a copy flagged invalid.
                        inputModel.Item = inputModel.Item with { IsValid = false };
                    }
                    else
                    {
                        inputModel.Item = newInputItem;
                    }
                }
            }
            else
            {
                // In ungrouped mode, a latest item first looks for a latest option with the same
                // OriginalId, then for the first latest option of any kind. A non-latest item
                // tries the same Id and otherwise falls back to the first latest option.
                foreach (var inputModel in ViewModel.SelectedTypedOptions)
                {
                    OptionItem<InputIdentifier> newInputItem = null;
                    if (inputModel.Item.IsLatest)
                    {
                        newInputItem = existingOptions
                            .FirstOrDefault(item => item.IsLatest && SameOriginalId(item, inputModel.Item));
                    }

                    if (newInputItem == null)
                    {
                        if (!inputModel.Item.IsLatest)
                        {
                            newInputItem = null;
                        }
                        else
                        {
                            newInputItem = existingOptions
                                .FirstOrDefault(item => item.IsLatest);
                        }

                        if (newInputItem == null)
                        {
                            newInputItem = existingOptions.FirstOrDefault(newItem => SameId(newItem, inputModel.Item)) ??
                                existingOptions.FirstOrDefault(item => item.IsLatest);
                        }
                    }

                    if (newInputItem == null)
                    {
                        inputModel.Item = inputModel.Item with { IsValid = false };
                    }
                    else
                    {
                        inputModel.Item = newInputItem;
                    }
                }
            }

            // OptionItem supports with-expressions and is null-checked, so it is a record class:
            // the set compares items by value. Only the first occurrence of each item is kept.
            if (!ViewModel.AllowDuplicates)
            {
                HashSet<OptionItem<InputIdentifier>> inputs = new HashSet<OptionItem<InputIdentifier>>();
                var selected = ViewModel.SelectedTypedOptions;
                var new_selected = new ObservablePropertyChangeCollection<OptionItemModel<InputIdentifier>>();
                foreach (var input in selected)
                {
                    if (!inputs.Contains(input.Item))
                    {
                        new_selected.Add(input);
                        inputs.Add(input.Item);
                    }
                }

                // This replaces the collection instance, so the unblocking below acts on the new
                // collection.
                ViewModel.SelectedTypedOptions = new_selected;
            }

            ViewModel.SelectedTypedOptions.BlockItemPropertyEvents = false;
            ViewModel.SelectedTypedOptions.OnItemPropertyChanged();
        }

        private bool SameId(OptionItem<InputIdentifier> item1, OptionItem<InputIdentifier> item2)
        {
            // If both sides are null or have null values, the two count as the same Id.
            return item1?.Value?.Id == item2?.Value?.Id;
        }

        private bool SameId(InputId id1, OptionItem<InputIdentifier> item2)
        {
            return id1?.Id == item2?.Value?.Id;
        }

        private bool SameOriginalId(OptionItem<InputIdentifier> item1, OptionItem<InputIdentifier> item2)
        {
            return item1?.Value?.OriginalId == item2?.Value?.OriginalId;
        }

        private void UpdateInputs(InputId[] inputIds)
        {
            if (inputIds == null || inputIds.Length == 0)
            {
                ViewModel.SelectedTypedOptions.Clear();
                return;
            }

            var existingOptions = GetExistingOptions(false);
            ObservablePropertyChangeCollection<OptionItemModel<InputIdentifier>> selectedOptions = new ObservablePropertyChangeCollection<OptionItemModel<InputIdentifier>>();
            // Works on a copy of the current selection so that each reused model is removed and
            // can match only once. For example, ids [a, a] with one selected a reuse that model
            // for the first a and create a new model for the second, provided a is still
            // available.
            var currentSelected = new List<OptionItemModel<InputIdentifier>>(ViewModel.SelectedTypedOptions);
            ViewModel.SelectedTypedOptions.BlockItemPropertyEvents = true;
            foreach (var input in inputIds)
            {
                var existingInput = existingOptions.FirstOrDefault(existingInput => SameId(input, existingInput));
                var selectedInput = currentSelected.FirstOrDefault(inputItemModel => SameId(input, inputItemModel.Item));
                // Existing models are reused to keep their identity. Their item is refreshed when
                // the input still exists and otherwise keeps its old value. Ids that are neither
                // selected nor available are dropped.
                if (selectedInput != null)
                {
                    if (existingInput != null)
                    {
                        selectedInput.Item = existingInput;
                    }

                    selectedOptions.Add(selectedInput);
                    currentSelected.Remove(selectedInput);
                }
                else if (existingInput != null)
                {
                    selectedOptions.Add(new OptionItemModel<InputIdentifier>()
                    {
                        Item = existingInput
                    });
                }
            }

            // Events are unblocked on the old collection before the new one takes its place.
            ViewModel.SelectedTypedOptions.BlockItemPropertyEvents = false;
            ViewModel.SelectedTypedOptions = selectedOptions;
        }

        public static ColorGradient ExtractGradient(ColorGradient colorGradient, double start, double end)
        {
            // Samples 101 evenly spaced values from start to end and places them at positions 0 to
            // 1 in steps of 0.01. For example, start 0.2 and end 0.6 give the values 0.2, 0.204, …
            // 0.6, so that sub-range is stretched over the whole new gradient.
            double diff = end - start;
            var values = Enumerable.Range(0, 101).Select(x => (float)(start + diff * x * 0.01)).ToArray();

            var argbColors = colorGradient.ToArgb(values);
            GradientPoint[] points = new GradientPoint[argbColors.Length];
            // The loop follows the length of the returned color array, one control point per
            // color.
            for (int i = 0; i < argbColors.Length; i++)
            {
                points[i] = new GradientPoint(System.Drawing.Color.FromArgb(argbColors[i]), i * 0.01f);
            }

            return new ColorGradient() { ControlPoints = points };
        }
    }
}
