/*
 * Fills a home screen model with fixed sample data and no site: ten sample pipelines with names
 * and descriptions, plus three guide links that carry names only. It sets no pipelines and never
 * touches IsEnabled, so those keep whatever values HomeScreenModel gives them.
 */
using System.Collections.Generic;

namespace calnera.analysisui.wpf
{
	internal class DesignTimeHomeScreenModel : HomeScreenModel
	{
        /// <summary>
        /// Passes a null site to the base, and the items below are built with their parameterless
        /// constructors, so none of them is linked to a site either.
        /// </summary>
        public DesignTimeHomeScreenModel()
            : base(null)
        {
            var pipelines = new List<SamplePipelineItem>
            {
                new SamplePipelineItem { Name = "Compartmentalize Cells or Particles", Description="Detect and classify small objects as being inside another object class"},
                new SamplePipelineItem { Name = "Detect Big Structures Auto", Description="Automatically Detect large objects having regular or irregular borders"},
                new SamplePipelineItem { Name = "Detect Big Structures Manual", Description="Detect large objects based on a manual threshold"},
                new SamplePipelineItem { Name = "Detect Cells Based on Membranes", Description="Detect cells based on a membrane label"},
                new SamplePipelineItem { Name = "Detect Cells Based on Membranes with enhancement", Description="Detect cells based on a membrane label with low signal to noise"},
                new SamplePipelineItem { Name = "Detect Cells or Particles", Description="Detect small uniformly labeled round objects (cells, nuclei, or small particles)"},
                new SamplePipelineItem { Name = "Detect Cells Using Seeded Region Growing", Description="Detect objects by growing from seeds to fill the structure (seeds and structure can be in the same or different channels)"},
                new SamplePipelineItem { Name = "Detect Small Structures Using Watershed", Description="Detect objects of arbitrary shape separated by low intensity at the edges in one channel"},
                new SamplePipelineItem { Name = "Track Cells or Particles", Description="Track cells or particles over time"},
                new SamplePipelineItem { Name = "Track Cells or Particles with Lineage", Description="Track cell divisions and cell cycle over time"},
            };

            // Appends to the list the base already holds instead of replacing it, so
            // SamplePipelines must be non-null once the base constructor returns.
            SamplePipelines.AddRange(pipelines);

            // These guides have no Target, unlike the one in the runtime model.
            this.Guides = new List<LinkItemModel>
            {
                new LinkItemModel { Name = "What's new in Analysis" },
                new LinkItemModel { Name = "Getting started with Analysis" },
                new LinkItemModel { Name = "Changes in Pipeline Operations" },
            };
        }
	}
}
