/*
 * Gives the JSON shape of the pipeline.spec entry that PipelineZip writes into a .zpipeline
 * archive and reads back; the lower-case property names are used directly as JSON keys.
 */
namespace calnera.analysis.core
{
    public class PipelineZipSpec
    {
        public string? application { get; set; }
        public string? version { get; set; }
        public string? created { get; set; }
        public string? modified { get; set; }
        public string? name { get; set; }
        public string? description { get; set; }
        public PipelineZipSpecEntry[]? operations { get; set; }
    }

    public class PipelineZipSpecEntry
    {
        public string? id { get; set; }
        public string? property {get; set;}
        public string? path { get; set; }
    }
}
