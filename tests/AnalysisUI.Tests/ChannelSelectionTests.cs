using System.Linq;
using System.Xml;
using calnera.analysis.core;
using calnera.analysis.operations;
using calnera.analysis.ui;
using calnera.analysis.ui.wpf;
using calnera.analysis.ui.wpf.adapters;
using calnera.analysisui.commands;
using calnera.analysisui.documents;
using calnera.ImageAbstraction;
using Xunit;

namespace AnalysisUI.Tests
{
    /// <summary>
    /// The channel selector of the operation editors (segmentation, deep learning): the channels
    /// an earlier step of the pipeline puts out are offered, an RGB channel once per colour.
    /// </summary>
    public class ChannelSelectionTests
    {
        private sealed class Step : Operation
        {
            public Step(OperationDescriptor descriptor, bool source) : base(descriptor)
            {
                if (source)
                    CreateOutputPort("Image", StorageType.Voxel);
                else
                    CreateInputPort("Image", StorageType.Voxel);
            }

            public override OperationResult Run(IProgressMonitor monitor) => OperationResult.Ok();
            public override void LoadJsonSettings(string json, ISettingsErrorHandler errorHandler) { }
            public override void SaveSettings(XmlElement element, SerializationContext context) { }
        }

        private sealed class StepDescriptor : OperationDescriptor
        {
            private readonly bool m_source;

            public StepDescriptor(string id, OperationCategory category, bool source) : base(id)
            {
                m_name = id;
                m_category = category;
                m_source = source;
            }

            public override Operation CreateInstance() => new Step(this, m_source);
        }

        [Fact]
        public void RgbChannelIsOfferedPerColourAndSelectedByComponent()
        {
            var experiment = new Experiment(new PipelineDescriptor("test"), new NullErrorHandler());
            AnalysisCommands.AddOperation(experiment, new StepDescriptor("source", OperationCategory.VoxelOperations, true));
            AnalysisCommands.AddOperation(experiment, new StepDescriptor("segment", OperationCategory.CreateObjectsOperations, false));
            Operation source = experiment.Pipeline.Items[0].Operation;
            Operation segment = experiment.Pipeline.Items[1].Operation;

            OutputPort output = source.GetPrimaryOutputPort();
            output.Extent = new Extent((IReadOnlyExtent)null) { Channels = ChannelIdentifierBuilder.FromChannels(output, new[] { 0 }, PixelType.Bgr24) };
            ChannelIdentifier rgb = output.Extent.Channels[0];

            var model = new MultipleOptionsPropertyModel<ChannelIdentifierWithComponent> { Id = "Channels" };
            using (var adapter = new ChannelWithComponentAdapter(segment.GetPrimaryInputPort(), model))
            {
                Assert.Equal(3, model.AvailableTypedOptions.Length);
                Assert.All(model.AvailableTypedOptions, option => Assert.Equal(rgb.Id, option.Value.Channel.Id));

                var green = new InputId(rgb.Id, PixelTypeComponent.G);
                // An id no step puts out is left out of the selection.
                adapter.SelectedInputs = new[] { green, new InputId("gone") };

                Assert.Equal(new[] { green }, adapter.SelectedInputs);
                Assert.Same(PixelTypeComponent.G, model.SelectedTypedOptions.Single().Item.Value.Component);
            }
        }

        [Fact]
        public void ChannelSelectionControlOffersTheChannelsOfTheEarlierStep()
        {
            var experiment = new Experiment(new PipelineDescriptor("test"), new NullErrorHandler());
            AnalysisCommands.AddOperation(experiment, new StepDescriptor("source", OperationCategory.VoxelOperations, true));
            AnalysisCommands.AddOperation(experiment, new StepDescriptor("classify", OperationCategory.CreateObjectsOperations, false));
            OutputPort output = experiment.Pipeline.Items[0].Operation.GetPrimaryOutputPort();
            output.Extent = new Extent((IReadOnlyExtent)null) { Channels = ChannelIdentifierBuilder.FromChannels(output, new[] { 0, 1 }, PixelType.Gray16) };

            if (calnera.Browser.PreferencesService == null)
                calnera.Browser.PreferencesService = new calnera.browser.preferences.FilePreferencesService(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "analysisui-tests-preferences.xml"));
            using (var control = new calnera.analysis.ui.settings.ChannelSelectionControl())
            {
                var adapter = new calnera.analysis.ui.settings.InputPortChannelSelectionAdapter(control);
                adapter.SetSource(experiment.Pipeline.Items[1].Operation);

                Assert.Equal(output.Extent.Channels.Select(c => c.Id), control.GetAllChannels().Select(item => item.Channel.Id));
                // An id the step does not put out is dropped from the selection.
                control.SetSelectedChannels(new[] { new InputId(output.Extent.Channels[1].Id), new InputId("gone") });
                Assert.Equal(new[] { output.Extent.Channels[1].Id }, control.GetSelectedChannels().Select(c => c.Id));
            }
        }
    }
}
