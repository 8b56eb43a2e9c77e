using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Collections.Generic;
using System.Linq;

namespace calnera.browser.galratra
{
    /// <summary>
    /// Class to parse the response from the calnera VisionOpen action
    /// </summary>
    public class VisionOpen
    {
        public List<GalraTraDataset> Datasets { get; set; }
        public List<GalraTraPipeline> Pipelines { get; set; }
        public List<GalraTraAnalysisJob> AnalysisJobs { get; set; }
    }
}
