/*
 * Internal contract that returns a Version from a pipeline and its XML element.
 */
using System;
using System.Xml;
using calnera.analysis.core;

namespace calnera.analysis.xml.readversions
{
    interface IReadVersionExtractor
    {
        Version GetVersion(Pipeline pipeline, XmlElement pipelineElement);
    }
}
