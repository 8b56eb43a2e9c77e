/*
 * Feeds the home screen live data: sample pipelines found at construction, and a pipeline list
 * kept in step with a DocumentPipelines object handed in later. SetDocumentPipelines moves a
 * ListChanged subscription to the new object and rebuilds the list; ListChanged rebuilds it again,
 * and a Modified change on a descriptor re-sorts it. Rebuilds and re-sorts run through
 * BrowserUI.RunUI and replace Pipelines with a new list sorted newest-modified first. Dispose
 * detaches the handlers and clears the list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using calnera.analysis.ui;
using calnera.analysisui.actions;
using calnera.analysisui.documents;
using Microsoft.Extensions.Logging;

namespace calnera.analysisui.wpf
{
	internal class RuntimeHomeScreenModel : HomeScreenModel, IDisposable
	{
        private DocumentPipelines m_documentPipelines;

        public RuntimeHomeScreenModel(IExperimentAdapter experimentAdapter)
            : base(new HomeScreenSite(experimentAdapter))
		{
            this.SamplePipelines = SamplePipeline.FindAll()
                .Select(sp => new SamplePipelineItem(this.Site, sp))
                .ToList();

            this.Guides = new List<LinkItemModel>
            {
                new LinkItemModel { Name = "Getting started with Analysis", Target = "calnera-vision4d-manuals:Getting Started Guide - Analysis.pdf"},
            };
            // Stays disabled until a non-null DocumentPipelines is set.
            this.IsEnabled = false;
        }

        /// <summary>
        /// Null is allowed and means no document: the reload then disables the model and shows an
        /// empty list.
        /// </summary>
        public void SetDocumentPipelines(DocumentPipelines documentPipelines)
        {
            if (m_documentPipelines != null)
            {
                m_documentPipelines.ListChanged -= this.OnDocumentPipelinesChanged;
            }

            m_documentPipelines = documentPipelines;

            if (m_documentPipelines != null)
            {
                m_documentPipelines.ListChanged += this.OnDocumentPipelinesChanged;
            }

            ReloadPipelineItems();
        }

        private void OnDocumentPipelinesChanged(object sender, ListChangedEventArgs e)
        {
            this.ReloadPipelineItems();
        }

        private void OnPipelineItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Modified affects the order, so every other property change is ignored.
            if (e.PropertyName == "Modified")
            {
                this.ReorderPipelineItems();
            }
        }

        private void ReorderPipelineItems()
        {
            BrowserUI.RunUI(() =>
            {
                // Builds and assigns a new sorted list rather than sorting the existing one in
                // place.
                this.Pipelines = this.Pipelines
                    .OrderByDescending(item => item.PipelineDescriptor.Modified)
                    .ToList();
            });
        }

        private void ReloadPipelineItems()
        {
            BrowserUI.RunUI(() =>
            {
                List<PipelineItem> pipelines;
                if (m_documentPipelines == null)
                {
                    this.IsEnabled = false;
                    pipelines = new List<PipelineItem>();
                }
                else
                {
                    this.IsEnabled = true;
                    // Each rebuild creates fresh PipelineItem wrappers for the current
                    // descriptors; descriptors modified at times T1 earlier than T2 come out with
                    // the T2 one first.
                    pipelines = m_documentPipelines.Pipelines
                        .Select(pd => new PipelineItem(this.Site, pd))
                        .OrderByDescending(item => item.PipelineDescriptor.Modified)
                        .ToList();
                }

                List<PipelineItem> oldPipelines = this.Pipelines;

                this.Pipelines = pipelines;
                // New descriptors are hooked before old ones are unhooked; a descriptor in both
                // lists gets a second handler and then loses one, ending with exactly one.
                foreach (PipelineItem item in pipelines)
                {
                    item.PipelineDescriptor.PropertyChanged += this.OnPipelineItem_PropertyChanged;
                }

                if (oldPipelines != null)
                {
                    foreach (PipelineItem item in oldPipelines)
                    {
                        item.PipelineDescriptor.PropertyChanged -= this.OnPipelineItem_PropertyChanged;
                    }
                }

                // Raised by hand so bindings on HasPipelines re-read it after the list is
                // replaced.
                this.OnPropertyChanged("HasPipelines");
            });
        }

        public void Dispose()
        {
            // Drops the ListChanged subscription; the loop below also unhooks whatever items
            // Pipelines still holds at this point.
            this.SetDocumentPipelines(null);

            var pipelines = this.Pipelines;
            if (pipelines != null)
            {
                foreach (var item in pipelines)
                {
                    item.PipelineDescriptor.PropertyChanged -= this.OnPipelineItem_PropertyChanged;
                }
            }
            this.Pipelines = null;
        }
	}
}
