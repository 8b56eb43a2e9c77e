using System;

namespace calnera.ImageAbstraction
{
	/// <summary>
	/// A snapshot of an image stack that the stack can be reverted to.
	/// </summary>
	public class RestorePoint
	{
		public RestorePoint(long id, long parentId, string name, string description, DateTime creationTime, bool isRestorable)
		{
			Id = id;
			ParentId = parentId;
			Name = name;
			Description = description;
			CreationTime = creationTime;
			IsRestorable = isRestorable;
		}

		public long Id { get; }

		public long ParentId { get; }

		public string Name { get; }

		public string Description { get; }

		/// <summary>
		/// UTC time the snapshot was made.
		/// </summary>
		public DateTime CreationTime { get; }

		public bool IsRestorable { get; }
	}
}
