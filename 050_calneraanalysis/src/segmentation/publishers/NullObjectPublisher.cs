using System.Collections.Generic;
using calnera;
using calnera.analysis.segmentation.publishers;
using calnera.analysis.core;
using calnera.objectstore;
using calnera.ImageAbstraction;

namespace calnera.analysis.segmentation.publishers
{
	/// <summary>
	/// Singleton implementation of an ObjectPublisher that does not publish objects
	/// </summary>
	public class NullObjectPublisher : ObjectPublisher
	{
		/// <summary>
		/// Singleton instance.
		/// </summary>
		public static NullObjectPublisher Instance = new NullObjectPublisher();

		public override OperationResult Process(IList<StorageObject> objects, IList<StorageObject> filteredObjects, ObjectStorage objectStorage, IProgressMonitor monitor)
		{
			return OperationResult.Ok();
		}
	}

}
