/*
 * Works out the minimum read version for a pipeline by asking each extractor in turn and returning
 * the first non-null version, or SerializationContext.Version4_2 when none reports one.
 */
using calnera.analysis.core;
using calnera.analysis.xml.readversions;
using System.Xml;

namespace calnera.analysis.xml
{
    public static class PipelineReadVersion
    {
        /// <summary>
        /// Order sets precedence: the first extractor to return a version wins, and the ones after
        /// it are not consulted.
        /// </summary>
        private readonly static IReadVersionExtractor[] ReadVersionExtractors = new IReadVersionExtractor[] {
            new ReadVersionExtractor_4_6_1(),
            new ReadVersionExtractor_4_6(),
            new ReadVersionExtractor_4_5(),
            new ReadVersionExtractor_4_4(),
            new ReadVersionExtractor_4_3()
        };

        public static System.Version GetMinimumReadVersion(Pipeline pipeline, XmlElement pipelineElement)
        {
            foreach (var x in ReadVersionExtractors)
            {
                var v = x.GetVersion(pipeline, pipelineElement);
                if (v != null)
                    return v;
            }
            return SerializationContext.Version4_2;
        }
    }
}
