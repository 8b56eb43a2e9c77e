using System;
using System.ComponentModel;
using System.Linq;
using calnera.analysis.core;
using calnera.analysis.ui.wpf.collections;
using calnera.analysis.utils;
using calnera.ImageAbstraction;

namespace calnera.analysis.ui.wpf.adapters
{
    /// <summary>
    /// Keeps a channel selector in step with the channels that reach an input port. A channel of a
    /// compound pixel type (RGB, complex) is offered once per component, with the component's part
    /// of the channel gradient; any other channel is offered once, as its value.
    /// </summary>
    public class ChannelWithComponentAdapter : IInputAdapter, IDisposable
    {
        private readonly InputPort m_port;
        private Pipeline m_pipeline;

        public ChannelWithComponentAdapter(InputPort port, MultipleOptionsPropertyModel<ChannelIdentifierWithComponent> viewModel)
        {
            m_port = port ?? throw new ArgumentNullException(nameof(port));
            ViewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
            m_pipeline = m_port.Owner?.Pipeline;

            UpdateModel();

            if (m_pipeline != null)
            {
                m_pipeline.Changed += Pipeline_Changed;
                m_pipeline.ConnectionChanged += Pipeline_ConnectionChanged;
                m_pipeline.OperationRenamed += Pipeline_ConnectionChanged;
            }
        }

        public MultipleOptionsPropertyModel<ChannelIdentifierWithComponent> ViewModel { get; }

        MultipleOptionsPropertyModel IInputAdapter.ViewModel => ViewModel;

        /// <summary>
        /// The selected channels with their components. Setting selects the offered entries of
        /// the same channel and component, in the given order; ids not offered are left out.
        /// </summary>
        public InputId[] SelectedInputs
        {
            get => ViewModel.SelectedTypedOptions.Select(option => (InputId)option.Item.Value).ToArray();
            set
            {
                value = (value ?? Array.Empty<InputId>()).Where(id => id != null).ToArray();
                if (SelectedInputs.SequenceEqual(value))
                    return;

                OptionItem<ChannelIdentifierWithComponent>[] options = GetOptions();
                var selected = new ObservablePropertyChangeCollection<OptionItemModel<ChannelIdentifierWithComponent>>();
                foreach (InputId id in value)
                {
                    OptionItem<ChannelIdentifierWithComponent> option = options.FirstOrDefault(o => Matches(o.Value, id));
                    if (option != null)
                        selected.Add(new OptionItemModel<ChannelIdentifierWithComponent> { Item = option });
                }
                ViewModel.SelectedTypedOptions = selected;
            }
        }

        public void Dispose()
        {
            if (m_pipeline == null)
                return;
            m_pipeline.Changed -= Pipeline_Changed;
            m_pipeline.ConnectionChanged -= Pipeline_ConnectionChanged;
            m_pipeline.OperationRenamed -= Pipeline_ConnectionChanged;
            m_pipeline = null;
        }

        private void Pipeline_Changed(object sender, ListChangedEventArgs e)
        {
            UpdateModel();
        }

        private void Pipeline_ConnectionChanged(object sender, EventArgs e)
        {
            UpdateModel();
        }

        /// <summary>
        /// Offers the channels the port sees now; selected entries whose channel is gone stay in
        /// the selection but are marked invalid.
        /// </summary>
        private void UpdateModel()
        {
            OptionItem<ChannelIdentifierWithComponent>[] options = GetOptions();
            ViewModel.AvailableTypedOptions = options;
            foreach (OptionItemModel<ChannelIdentifierWithComponent> selected in ViewModel.SelectedTypedOptions)
            {
                OptionItem<ChannelIdentifierWithComponent> current = options.FirstOrDefault(o => Matches(o.Value, (InputId)selected.Item.Value));
                selected.Item = current ?? selected.Item with { IsValid = false };
            }
        }

        private OptionItem<ChannelIdentifierWithComponent>[] GetOptions()
        {
            return StorageFactory.FindChannels(m_port).SelectMany(ToOptions).ToArray();
        }

        private static OptionItem<ChannelIdentifierWithComponent>[] ToOptions(ChannelIdentifier channel)
        {
            if (!(channel.PixelType.Info() is ICompoundPixelTypeInformation compound) || compound.Components.Count < 2)
            {
                return new[] { new OptionItem<ChannelIdentifierWithComponent> { Value = new ChannelIdentifierWithComponent(channel), Name = channel.Name, Group = channel.OperationName } };
            }

            return compound.Components.Select(component => new OptionItem<ChannelIdentifierWithComponent>
            {
                Value = new ChannelIdentifierWithComponent(channel, component),
                Name = channel.Name + " (" + component.Name + ")",
                Group = channel.OperationName
            }).ToArray();
        }

        private static bool Matches(ChannelIdentifierWithComponent option, InputId id)
        {
            return option != null && id != null && option.Channel.Id == id.Id && Equals(option.Component, id.Component);
        }
    }
}
