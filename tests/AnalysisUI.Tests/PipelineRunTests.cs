using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Xml;
using calnera;
using calnera.analysis.core;
using calnera.analysis.ui;
using calnera.analysisui.commands;
using calnera.analysisui.documents;
using calnera.analysisui.jobs;
using calnera.browser;
using calnera.ImageAbstraction;
using calnera.ImageAbstraction.Sis;
using Xunit;

namespace AnalysisUI.Tests
{
    /// <summary>
    /// Running an experiment's pipeline on its document the way the analysis panel's run button
    /// does (the asynchronous pipeline runner as a job), and reverting the last step.
    /// </summary>
    public class PipelineRunTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "run-" + Guid.NewGuid().ToString("N") + ".sis");

        private sealed class CountingOperation : Operation
        {
            public CountingOperation(OperationDescriptor descriptor) : base(descriptor) { }
            public int Runs;
            public override OperationResult Run(IProgressMonitor monitor) { Runs++; return OperationResult.Ok(); }
            public override void LoadJsonSettings(string json, ISettingsErrorHandler errorHandler) { }
            public override void SaveSettings(XmlElement element, SerializationContext context) { }
        }

        private sealed class CountingDescriptor : OperationDescriptor
        {
            public CountingDescriptor(string id, OperationCategory category) : base(id)
            {
                m_name = id;
                m_category = category;
            }

            public override Operation CreateInstance() => new CountingOperation(this);
        }

        public void Dispose()
        {
            foreach (var d in Browser.DocumentHandler.getOpenDocuments())
            {
                foreach (var l in Browser.DocumentHandler.getDocumentLocks(d))
                    l.Release();
                Browser.DocumentHandler.closeDocument(d);
            }
            File.Delete(m_file);
        }

        private static OperationResult RunAndWait(AsyncPipelineRunner runner, Action start)
        {
            OperationResult result = null;
            using var done = new ManualResetEventSlim();
            EventHandler<RunAsyncEventArgs> completed = (s, e) => { result = e.Result; done.Set(); };
            runner.RunAsyncCompleted += completed;
            start();
            Assert.True(done.Wait(TimeSpan.FromSeconds(20)), "the run did not complete");
            runner.RunAsyncCompleted -= completed;
            return result;
        }

        [Fact]
        public void RunningThePipelineExecutesEveryStepBeforeTheLast()
        {
            // The analysis core as the program's analysis integration sets it up.
            calnera.analysis.AnalysisCore.Reset();
            calnera.analysis.AnalysisCore.UseConfiguration(builder => builder.UseAnalysisHost(new calnera.analysis.integration.AnalysisSiteImpl(new Vision.ProductUsage.DefaultProductUsageLog())));
            try
            {
                RunPipeline();
            }
            finally
            {
                calnera.analysis.AnalysisCore.Reset();
            }
        }

        [Fact]
        public void RunningAnEmptyPipelineCompletesAndLeavesTheRunnerFree()
        {
            calnera.analysis.AnalysisCore.Reset();
            calnera.analysis.AnalysisCore.UseConfiguration(builder => builder.UseAnalysisHost(new calnera.analysis.integration.AnalysisSiteImpl(new Vision.ProductUsage.DefaultProductUsageLog())));
            try
            {
                Browser.DocumentHandler.ImageContainerFactory = stack => new SisImageContainer(stack);
                var scope = new ScopeDescription("scope1", 1, PixelType.UInt8, 1, 1, new Rectangle(0, 0, 4, 3));
                Document document = Browser.DocumentHandler.createDocument(m_file, new StackDescription(scope));
                var experiment = new Experiment(new PipelineDescriptor("empty"), new NullErrorHandler()) { SourceDocument = document };

                OperationResult result = RunAndWait(experiment.PipelineRunner, () => experiment.PipelineRunner.RunAsync(AsyncPipelineRunner.RunAll));

                // Nothing ran, but the run is reported as finished and a later run is accepted.
                Assert.True(result.IsOk, result.Message);
                Assert.False(experiment.PipelineRunner.IsBusy);
            }
            finally
            {
                calnera.analysis.AnalysisCore.Reset();
            }
        }

        private void RunPipeline()
        {
            Browser.DocumentHandler.ImageContainerFactory = stack => new SisImageContainer(stack);
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt8, 1, 1, new Rectangle(0, 0, 4, 3));
            Document document = Browser.DocumentHandler.createDocument(m_file, new StackDescription(scope));

            var experiment = new Experiment(new PipelineDescriptor("run"), new NullErrorHandler()) { SourceDocument = document };
            AnalysisCommands.AddOperation(experiment, new CountingDescriptor("smooth", OperationCategory.VoxelOperations));
            AnalysisCommands.AddOperation(experiment, new CountingDescriptor("threshold", OperationCategory.CreateObjectsOperations));
            AnalysisCommands.AddOperation(experiment, new CountingDescriptor("end", OperationCategory.Other));
            Pipeline pipeline = experiment.Pipeline;
            pipeline.ActivateFirstOperation();

            OperationResult result = RunAndWait(experiment.PipelineRunner, () => experiment.PipelineRunner.RunAsync(AsyncPipelineRunner.RunAll));

            Assert.True(result.IsOk, result.Message);
            // The steps before the last ran once; the last stays active (the end of the pipeline).
            Assert.Equal(1, ((CountingOperation)pipeline[0].Operation).Runs);
            Assert.Equal(1, ((CountingOperation)pipeline[1].Operation).Runs);
            Assert.Equal(0, ((CountingOperation)pipeline[2].Operation).Runs);
            Assert.Equal(2, pipeline.ActiveOperationIndex);
            Assert.False(experiment.PipelineRunner.IsBusy);
        }
    }
}
