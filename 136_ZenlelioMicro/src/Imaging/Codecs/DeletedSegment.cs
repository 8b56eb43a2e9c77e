/*
 * Writes or reads only the segment header; this segment type has no body here.
 */
using System.IO;

namespace Zenlelio.Micro.Imaging.Codecs
{
	public class DeletedSegment : ZisRawSegment
	{
		public DeletedSegment() : base(SegmentType.Deleted) { }
		public void WriteToStream(Stream stream) => WriteHeader(stream);
		public void ReadFromStream(Stream stream) => ReadHeader(stream);
	}
}
