/*
 * Asks each read-version extractor in array order for a version the pipeline element needs,
 * returning the first non-null answer or Version4_2 when none applies.
 */
using System;
using System.Xml;
using calnera.analysis.xml.readversions;
using calnera.analysis.core;

namespace calnera.analysis.xml
{
	public static class PipelineReadVersion
	{
		public static Version GetMinimumReadVersion(Pipeline pipeline, XmlElement pipelineElement)
		{
			foreach(IReadVersionExtractor extractor in ReadVersionExtractors)
			{
				Version version = extractor.GetVersion(pipeline, pipelineElement);
				if (version != null)
				{
					return version;
				}
			}

			return SerializationContext.Version4_2;
		}

		/// <summary>
		/// Order decides the result: a later extractor is consulted only when every earlier one
		/// returns null.
		/// </summary>
		static IReadVersionExtractor[] ReadVersionExtractors = {
			new ReadVersionExtractor_4_6(),
			new ReadVersionExtractor_4_5(),
			new ReadVersionExtractor_4_4(),
			new ReadVersionExtractor_4_3(),
		};
	}
}
