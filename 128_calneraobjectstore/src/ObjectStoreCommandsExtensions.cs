using System.Collections.Generic;
using System.Linq;

namespace calnera.objectstore
{
	public static class ObjectStoreCommandsExtensions
	{
		/// <summary>
		/// Retrieves a tag with the specified name or creates a tag with the specified name in the specified scope
		/// </summary>
		/// <param name="commands">The commands instance</param>
		/// <param name="name">The tag name</param>
		/// <param name="scopeId">The scope id</param>
		/// <returns>An <see cref="ObjectTag"/> instance. If the tag does not exist yet, a new tag is created and the tag id is not set.</returns>
		public static ObjectTag FindCreateTag(this IObjectStoreCommands commands, string name, ScopeID scopeId)
		{
			// The tag returned for a new tag is built locally from the id given by InsertTag, not
			// read back from the store.
			var tag = commands.GetTag(name, scopeId);
			if (tag == null)
			{
				tag = new ObjectTag
				{
					Id = commands.InsertTag(name, scopeId, null),
					Name = name,
					ScopeID = scopeId
				};
			}
			return tag;
		}

		/// <summary>
		/// Updates the object bounds of all ancestors of a given object.
		/// </summary>
		/// <param name="commands">The commands instance.</param>
		/// <param name="objectId">The object id.</param>
		/// <returns>The set of updated ancestor ids.</returns>
		public static ISet<long> UpdateAncestorBounds(this IObjectStoreCommands commands, long objectId)
		{
			return InternalUpdateAncestorBounds(commands, new[] { objectId }, includeSelf: false);
		}

		/// <summary>
		/// Updates the object bounds of all ancestors of given objects.<para/>
		/// <b>Note:</b> Use this method to update a list of objects instead of looping over <see cref="UpdateAncestorBounds(IObjectStoreCommands, long)"/>, because the method can take advantage of the fact that ancestors are likely to overlap.
		/// </summary>
		/// <param name="commands">The commands instance.</param>
		/// <param name="objectIds">The object ids.</param>
		/// <returns>The set of updated ancestor ids.</returns>
		public static ISet<long> UpdateAncestorBounds(this IObjectStoreCommands commands, IEnumerable<long> objectIds)
		{
			return InternalUpdateAncestorBounds(commands, objectIds, includeSelf: false);
		}

		/// <summary>
		/// Updates the object bounds of an object and all of its ancestors.
		/// </summary>
		/// <param name="commands">The commands instance.</param>
		/// <param name="objectId">The object id.</param>
		/// <returns>The set of updated ancestor ids.</returns>
		public static ISet<long> UpdateAncestorAndSelfBounds(this IObjectStoreCommands commands, long objectId)
		{
			return InternalUpdateAncestorBounds(commands, new[] { objectId }, includeSelf: true);
		}

		/// <summary>
		/// Updates the object bounds of objects and all of their ancestors.<para/>
		/// <b>Note:</b> Use this method to update a list of objects instead of looping over <see cref="UpdateAncestorAndSelfBounds(IObjectStoreCommands, long)"/>, because the method can take advantage of the fact that ancestors are likely to overlap.
		/// </summary>
		/// <param name="commands">The commands instance.</param>
		/// <param name="objectIds">The object ids.</param>
		/// <returns>The set of updated ancestor ids.</returns>
		public static ISet<long> UpdateAncestorAndSelfBounds(this IObjectStoreCommands commands, IEnumerable<long> objectIds)
		{
			return InternalUpdateAncestorBounds(commands, objectIds, includeSelf: true);
		}

		/// <summary>
		/// Walks upward one generation per pass, recomputing parent bounds for the current level
		/// before moving to its parents. Ids already updated are excluded, so shared ancestors are
		/// processed once per pass level and cycles end the loop.
		/// </summary>
		private static ISet<long> InternalUpdateAncestorBounds(IObjectStoreCommands commands, IEnumerable<long> objectIds, bool includeSelf)
		{
			var updatedIds = new SortedSet<long>();
			// Reuses an array argument as is. Other sequences are enumerated once here.
			var startIds = objectIds as long[] ?? objectIds.ToArray();
			// Without includeSelf, the walk starts at the parents, so the given objects themselves
			// are never recomputed.
			long[] queryIds = includeSelf ? startIds : commands.GetParentIds(startIds).ToArray();
			while (queryIds.Length > 0)
			{
				commands.UpdateParentBounds(queryIds);
				updatedIds.UnionWith(queryIds);
				var nextIds = commands.GetParentIds(queryIds);
				nextIds.ExceptWith(updatedIds);
				queryIds = nextIds.ToArray();
			}
			return updatedIds;
		}
	}
}
