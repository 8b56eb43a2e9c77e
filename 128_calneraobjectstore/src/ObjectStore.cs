/*
 * Wraps a factory and a database connection behind the store interface, handing out queryable
 * views and command sets from the factory and tracking disposal in a flag.
 */
using System.Data.Common;

namespace calnera.objectstore
{
	public class ObjectStore : IObjectStore
	{
		public ObjectStore(IObjectStoreFactory factory, DbConnection connection)
		{
			Factory = factory;
			DbConnection = connection;
		}

		public DbConnection DbConnection { get; }

		public IObjectStoreFactory Factory { get; }

		public bool IsDisposed { get; private set; }

		public IQueryableObjectStore AsQueryable() => Factory.CreateQueryableObjectStore();

		public IObjectStoreCommands CreateCommands() => Factory.CreateCommands();

		/// <summary>
		/// Only sets IsDisposed; the connection passed in is left as it is.
		/// </summary>
		public void Dispose()
		{
			IsDisposed = true;
		}
	}
}
