/*
 * Convenience queries over a store: counting a selection's objects and reading one object's
 * bounds, or null when absent.
 */
namespace calnera.objectstore
{
	public static class ObjectStoreExtensions
	{
		public static int GetObjectCount(this IObjectStore self, Selection selection)
		{
			return self.AsQueryable().CountObjects(selection, false);
		}
		public static ObjectBounds GetBounds(this IObjectStore self, long id)
		{
			using (IObjectStoreCommands cmd = self.CreateCommands())
			{
				return cmd.GetObject(id)?.Bounds;
			}
		}
	}
}
