using System;

namespace Zenlelio.Micro.Imaging
{
	/// <summary>
	/// Chunk type ids written as the first 16 bytes of a chunk container. Changing a value makes
	/// existing data unreadable.
	/// </summary>
	public static class AttachmentChunkIds
	{
		public static readonly Guid Empty = Guid.Empty;

		public static readonly Guid BitonalMask = new Guid("CBE3EA67-5BFC-492B-A16A-ECE378031448");

		public static readonly Guid TestData = new Guid("22CE8844-9F77-41ED-A030-F5F24B07EEB7");
	} //end of class AttachmentChunkIds
} //end of namespace Zenlelio.Micro.Imaging
