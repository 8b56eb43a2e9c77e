/*
 * Loads objects from a file into one scope of an open document by scheduling a background object
 * import job. The target document is first located with the retrying
 * ServiceHelper.GetViewerContext, and the scope lookup and job scheduling then run on the UI
 * thread.
 */
using System.Threading.Tasks;
using calnera.ImageAbstraction;
using calnera.vision.remote.v1;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using calnera.browser;
using calnera.browser.commands;
using calnera.browser.jobs;
using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstore.commands.jobs;
using calnera.objectstore.features;


namespace calnera.vision.remote.v1
{
	internal class ObjectsServiceImpl : ObjectsService.ObjectsServiceBase
	{
		public ObjectsServiceImpl() { }

		public override async Task<Empty> LoadObjectsFromFile(LoadObjectsRequest request, ServerCallContext context)
		{
			var vc = await ServiceHelper.GetViewerContext(request.TargetDocument);
			if (vc == null)
				throw new RpcException(new Status(StatusCode.NotFound, "Document not found."));
			return await ServiceHelper.RunAsyncUI(() =>
			{
				var doc = vc.getDocument(); 
				// Any failure in the lookup or scheduling reaches the client as NotFound. The
				// reply is sent once the job is scheduled, not when it finishes.
				try
				{
					for (int i = 0; i < doc.ImageContainer.ImageCount; i++)
					{
						var imageInternal = doc.ImageContainer.GetImageAt(i);
					}
					var rscene = doc.ImageContainer.GetImage(request.TargetScopeId);
					var scopeId = doc.GetObjectStoreFactory(false).GetScopeID(rscene);
					var importJob = new ObjectImportExportJob(request.FileName, doc, scopeId, false);
					Browser.JobManager.schedule(importJob, JobSchedulingFlags.Background);
				}
				catch
				{
					throw new RpcException(new Status(StatusCode.NotFound, "An unknown error occured."));
				}
				return new Empty();
			});
		}
	}
}
