/*
 * Writes an object to XML storage under the element name it reports.
 */
using global::System.Diagnostics.CodeAnalysis;
using global::System.Xml.Linq;

namespace Zenlelio.Micro
{
	public interface IXWritable
	{
		[return: NotNull]
		XName GetXmlElementName();

		void SaveToXml([DisallowNull] global::Zenlelio.Micro.IXStorage storage);
	}
}
