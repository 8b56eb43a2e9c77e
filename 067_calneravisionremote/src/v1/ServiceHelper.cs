/*
 * Shared helpers for the gRPC services: RunAsyncUI moves work onto the browser's UI thread and
 * logs errors, and the lookups find the viewer showing a document by its path. The lookups retry
 * because a document opened by an earlier call may not be shown yet.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using calnera.browser;
using calnera.browser.interop;
using Grpc.Core;
using Microsoft.Extensions.Logging;
using System.IO;

namespace calnera.vision.remote.v1
{
	internal static class ServiceHelper
	{
		private static ILogger Logger = LogManager.GetLogger(typeof(ServiceHelper));

		public static async Task<ViewerContext> GetViewerContext(this DocumentReference documentReference)
		{
			// Up to 20 attempts 500 ms apart, about 10 seconds of waiting. The delay runs off the
			// UI thread, and the method never returns null; it throws NotFound instead.
			var maxRetries = 20;
			for (int i = 0; i < maxRetries; i++)
			{
				var vc = await RunAsyncUI(() => GetViewerContextInternal(documentReference));
				if (vc != null)
				{
					return vc;
				}
				await Task.Delay(500);
			}
			throw new RpcException(new Status(StatusCode.NotFound, "Document is not open."));
		}

		public static async Task<IViewModel3d> GetViewer(DocumentReference documentReference)
		{
			var maxRetries = 20;
			for (int i = 0; i < maxRetries; i++)
			{
				// A context whose view model is not IViewModel3d counts as a miss and is retried
				// like a missing document.
				var viewer = await RunAsyncUI(() => ((ViewModelEventHandler)GetViewerContextInternal(documentReference))?.getViewModel() as IViewModel3d);
				if (viewer != null)
				{
					return viewer;
				}
				await Task.Delay(500);
			}
			throw new RpcException(new Status(StatusCode.NotFound, "No open 3D-viewer found!"));
		}

		public static Task<TResult> RunAsyncUI<TResult>(Func<TResult> func)
		{
			return BrowserUI.RunAsync(() =>
			{
				try
				{
					return func();
				}
				catch (RpcException e) when (e.StatusCode == StatusCode.OK)
				{
					throw;
				}
				catch (Exception e)
				{
					Logger.Error("An error occured", e);
					throw;
				}
			});
		}

		private static ViewerContext GetViewerContextInternal(DocumentReference documentReference)
		{
			var filePath = documentReference.FilePath;
			var viewer = BrowserUI.ViewerManager.getViewers().
				Where(v =>
				{
					var doc = v.getViewerContext()?.getDocument();
					// The first viewer whose document path exactly equals the full form of the
					// requested path wins, and the comparison is case-sensitive.
					return doc != null && doc.getFilePath() == Path.GetFullPath(filePath);
				}).FirstOrDefault();
			return viewer?.getViewerContext();
		}
	}
}
