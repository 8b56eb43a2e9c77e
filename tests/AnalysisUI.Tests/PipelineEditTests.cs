using System.Linq;
using System.Xml;
using calnera.analysis.core;
using calnera.analysis.ui;
using calnera.analysisui.commands;
using calnera.analysisui.documents;
using calnera.ImageAbstraction;
using Xunit;

namespace AnalysisUI.Tests
{
    /// <summary>
    /// Adding, moving and deleting operations of an experiment's pipeline through the analysis UI's
    /// pipeline commands.
    /// </summary>
    public class PipelineEditTests
    {
        private sealed class TestOperation : Operation
        {
            public TestOperation(OperationDescriptor descriptor) : base(descriptor) { }
            public override OperationResult Run(IProgressMonitor monitor) => OperationResult.Ok();
            public override void LoadJsonSettings(string json, ISettingsErrorHandler errorHandler) { }
            public override void SaveSettings(XmlElement element, SerializationContext context) { }
        }

        private sealed class TestDescriptor : OperationDescriptor
        {
            public TestDescriptor(string id, OperationCategory category) : base(id)
            {
                m_name = id;
                m_category = category;
            }

            public override Operation CreateInstance() => new TestOperation(this);
        }

        private static readonly OperationDescriptor Smooth = new TestDescriptor("smooth", OperationCategory.VoxelOperations);
        private static readonly OperationDescriptor Threshold = new TestDescriptor("threshold", OperationCategory.CreateObjectsOperations);
        private static readonly OperationDescriptor Denoise = new TestDescriptor("denoise", OperationCategory.VoxelOperations);

        private static Experiment NewExperiment() => new Experiment(new PipelineDescriptor("test"), new NullErrorHandler());

        private static string[] Names(Experiment experiment) => experiment.Pipeline.Items.Select(a => a.OperationDescriptor.Identifier).ToArray();

        [Fact]
        public void OperationsAreAddedAtTheirCategorysPlace()
        {
            var experiment = NewExperiment();

            Assert.Equal(0, AnalysisCommands.AddOperation(experiment, Threshold));
            // Image processing comes before creating objects, whatever the order of adding.
            Assert.Equal(0, AnalysisCommands.AddOperation(experiment, Smooth));
            Assert.Equal(1, AnalysisCommands.AddOperation(experiment, Denoise));

            Assert.Equal(new[] { "smooth", "denoise", "threshold" }, Names(experiment));
        }

        [Fact]
        public void OperationsAreMovedAndDeleted()
        {
            var experiment = NewExperiment();
            AnalysisCommands.AddOperation(experiment, Smooth);
            AnalysisCommands.AddOperation(experiment, Denoise);
            AnalysisCommands.AddOperation(experiment, Threshold);

            Assert.True(AnalysisCommands.MoveOperation(experiment, Denoise, 1, 0));
            Assert.Equal(new[] { "denoise", "smooth", "threshold" }, Names(experiment));
            // The descriptor must be the one of the operation at the index.
            Assert.False(AnalysisCommands.MoveOperation(experiment, Threshold, 0, 1));

            Assert.True(AnalysisCommands.DeleteOperator(experiment, 1));
            Assert.Equal(new[] { "denoise", "threshold" }, Names(experiment));
            Assert.False(AnalysisCommands.DeleteOperator(experiment, 5));
        }
    }
}
