/*
 * Turns home screen commands into pipeline operations on the main document of an experiment
 * adapter. Each command property wraps one private handler in a RelayCommandNoThrow together with
 * HandleException, which logs failures as "UICommand failed". Handlers cast the command parameter
 * with as to a PipelineItem or SamplePipelineItem and do nothing when it is null or of another
 * type. Several handlers look up the DocumentPipelines of the adapter's MainDocument, change it
 * through PipelineActions or its own methods, then open or save pipelines as needed.
 */
using System;
using System.Windows.Input;
using calnera.analysis.ui;
using calnera.analysisui.actions;
using calnera.analysisui.documents;
// using ObjectStore; (no such namespace; nothing of it is used here)
using Vision.Wpf.Controls;

using Microsoft.Extensions.Logging;

namespace calnera.analysisui.wpf
{
	/// <summary>
	/// Connects command actions of the HomeScreen to other services of the application.
	/// </summary>
	internal class HomeScreenSite : IHomeScreenSite
	{
        #region Commands

        public ICommand DuplicatePipeline { get; }
        public ICommand EditPipeline { get; }
        public ICommand ExportPipeline { get; }
        public ICommand NewPipeline { get; }
        public ICommand OpenLink { get; }
        public ICommand OpenSamplePipeline { get; }
        public ICommand RemovePipeline { get; }
        public ICommand RenamePipeline { get; }

        #endregion

        /// <summary>
        /// The only state here; every handler reads MainDocument from it at execution time, so
        /// whichever document the adapter holds then is the one acted on.
        /// </summary>
        private readonly IExperimentAdapter m_experimentAdapter;

        public HomeScreenSite(IExperimentAdapter experimentAdapter)
        {
            m_experimentAdapter = experimentAdapter;

            // Every command shares HandleException as its error callback; the handlers themselves
            // catch nothing.
            DuplicatePipeline = new RelayCommandNoThrow(DuplicatePipeline_Execute, HandleException);
            EditPipeline = new RelayCommandNoThrow(EditPipeline_Execute, HandleException);
            ExportPipeline = new RelayCommandNoThrow(ExportPipeline_Execute, HandleException);
            NewPipeline = new RelayCommandNoThrow(NewPipeline_Execute, HandleException);
            OpenLink = new RelayCommandNoThrow(OpenLink_Execute, HandleException);
            OpenSamplePipeline = new RelayCommandNoThrow(OpenSamplePipeline_Execute, HandleException);
            RemovePipeline = new RelayCommandNoThrow(RemovePipeline_Execute, HandleException);
            RenamePipeline = new RelayCommandNoThrow(RenamePipeline_Execute, HandleException);
        }

        private void DuplicatePipeline_Execute(object parameter)
        {
            var pipelineItem = parameter as PipelineItem;
            if (pipelineItem != null)
            {
                // After duplicating, saves only when the document reports modified pipelines, so a
                // duplicate that changed nothing writes nothing.
                PipelineActions.DuplicatePipeline(m_experimentAdapter, pipelineItem.PipelineDescriptor);

                DocumentPipelines documentPipelines = DocumentPipelines.GetInstance(m_experimentAdapter.MainDocument);
                if (documentPipelines.HasModifiedPipelines())
                {
                    documentPipelines.SavePipelines();
                }
            }
        }

        private void EditPipeline_Execute(object parameter)
        {
            var pipelineItem = parameter as PipelineItem;
            if (pipelineItem != null)
            {
                m_experimentAdapter.OpenPipeline(pipelineItem.PipelineDescriptor);
            }
        }

        private void ExportPipeline_Execute(object parameter)
        {
            var pipelineItem = parameter as PipelineItem;
            if (pipelineItem != null)
            {
                // Needs only the descriptor and the main document, and unlike duplication it
                // triggers no save here.
                PipelineActions.Export(m_experimentAdapter.MainDocument, pipelineItem.PipelineDescriptor, false);
            }
        }

        private void NewPipeline_Execute(object parameter)
        {
            DocumentPipelines documentPipelines = DocumentPipelines.GetInstance(m_experimentAdapter.MainDocument);
            if (documentPipelines != null)
            {
                // Passes null to AddNewPipeline; a null result skips opening, otherwise the new
                // descriptor is opened the same way EditPipeline opens an existing one.
                var pd = documentPipelines.AddNewPipeline(null);
                if (pd != null)
                {
                    m_experimentAdapter.OpenPipeline(pd);
                }
            }
        }

        private void OpenLink_Execute(object parameter)
        {
            var samplePipelineItem = parameter as SamplePipelineItem;
            if (samplePipelineItem != null)
            {
                // Reads HowToLink from a SamplePipelineItem, so this command does nothing when
                // given a LinkItemModel such as a guide entry.
                PipelineActions.OpenInstructions(samplePipelineItem.HowToLink);
            }
        }

        private void OpenSamplePipeline_Execute(object parameter)
        {
            var samplePipelineItem = parameter as SamplePipelineItem;
            if (samplePipelineItem != null)
            {
                DocumentPipelines documentPipelines = DocumentPipelines.GetInstance(m_experimentAdapter.MainDocument);
                if (documentPipelines != null)
                {
                    // Adds a pipeline built from the sample to the document's pipelines and opens
                    // it when one is returned.
                    var pd = documentPipelines.AddFromSample(samplePipelineItem.SamplePipeline, true);
                    if (pd != null)
                    {
                        m_experimentAdapter.OpenPipeline(pd);
                    }
                }
            }
        }

        private void RemovePipeline_Execute(object parameter)
        {
            var pipelineItem = parameter as PipelineItem;
            if (pipelineItem != null)
            {
                // Deletion happens only after the user confirms; a declined prompt leaves the
                // pipeline untouched.
                if (PipelineActions.UserConfirmationDeletePipeline(pipelineItem.PipelineDescriptor))
                {
                    PipelineActions.DeletePipeline(pipelineItem.PipelineDescriptor, m_experimentAdapter.MainDocument);
                }
            }
        }

        private void RenamePipeline_Execute(object parameter)
        {
            var pipelineItem = parameter as PipelineItem;
            if (pipelineItem != null)
            {
                DocumentPipelines documentPipelines = DocumentPipelines.GetInstance(m_experimentAdapter.MainDocument);
                if (documentPipelines != null)
                {
                    // Rename receives the whole pipeline list, and afterwards IsDirty on the
                    // descriptor alone decides whether the document's pipelines are saved.
                    PipelineActions.RenamePipeline(pipelineItem.PipelineDescriptor, documentPipelines.Pipelines);
                    if (pipelineItem.PipelineDescriptor.IsDirty)
                    {
                        documentPipelines.SavePipelines();
                    }
                }
            }
        }

        private void HandleException(Exception ex)
        {
            // Looks up the logger on every failure instead of holding one, and logs through
            // Log4NetCompatibility with the exception attached.
            ILogger logger = LogManager.GetLogger(typeof(HomeScreenSite));
            Log4NetCompatibility.Error(logger, "UICommand failed", ex);
        }
	}
}
