using System.Windows.Input;
using calnera.analysisui.documents;
using Vision.Wpf.Controls;

namespace calnera.analysisui.wpf
{
    /// <summary>
    /// A sample pipeline as the home screen lists it: its name and description, the link to its
    /// instructions, and the site's command that opens it.
    /// </summary>
    internal class SamplePipelineItem : PropertyChangedModel
    {
        /// <summary>
        /// Design-time item: no site and no sample behind it.
        /// </summary>
        public SamplePipelineItem()
        {
        }

        public SamplePipelineItem(IHomeScreenSite site, SamplePipeline samplePipeline)
        {
            Site = site;
            SamplePipeline = samplePipeline;
            Name = samplePipeline.Name;
            Description = samplePipeline.Description;
            HowToLink = samplePipeline.URL;
        }

        public IHomeScreenSite Site { get; }

        public SamplePipeline SamplePipeline { get; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string HowToLink { get; set; }

        public ICommand OpenCommand => Site?.OpenSamplePipeline;
    }
}
