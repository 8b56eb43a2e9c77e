/*
 * Holds a message store's storage type and persistence flag, which callers set through the
 * constructor or the read-write properties.
 */
namespace com.quararex.messagestore
{
	public class MessageStoreConfiguration
	{
		public enum StoreType
		{
			ALL,
			FOLD,
			QUEUE,
			VOLATILE,
			StoreNone
		}

		private bool _isPersistent;
		/// <summary>
		/// The parameterless constructor leaves FOLD here and IsPersistent false.
		/// </summary>
		private StoreType _storageType = StoreType.FOLD;

		public MessageStoreConfiguration()
		{
		}

		public MessageStoreConfiguration(StoreType storageType, bool isPersistent)
		{
			 IsPersistent = isPersistent;
			 _storageType = storageType;
		}

		public bool IsPersistent
		{
			get { return _isPersistent; }
			set { _isPersistent = value; }
		}

		public StoreType StorageType
		{
			get { return _storageType; }
			set { _storageType = value; }
		}
	}
}
