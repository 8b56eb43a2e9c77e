/*
 * Implements the document part of the remote gRPC API over the running browser: it reports open
 * documents as DocumentInfo messages, creates empty stacks, opens files and starts imports. Every
 * handler that touches viewers, documents or commands runs its body through
 * ServiceHelper.RunAsyncUI, so the work happens on the UI thread and failures are logged before
 * they reach the client. Document and scope data are translated by two mirrored mappers that share
 * the pixel-type converters at the end: CreateScopeDescription reads scopes and the loop in
 * CreateEmtpyDocument writes them. Opening and importing only start work and then return, so a
 * caller that needs the result must poll, as ServiceHelper.GetViewerContext does.
 */
using calnera.ImageAbstraction;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Microsoft.Extensions.Logging;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using calnera.browser;
using calnera.browser.commands;
using calnera.browser.importexport;
using calnera.browser.jobs;
using calnera.browser.runtime;
using importhandler;

namespace calnera.vision.remote.v1
{
	/// <summary>
	/// Service that gives access to various documents and corresponding services.
	/// </summary>
	internal class DocumentServiceImpl : DocumentService.DocumentServiceBase
	{
		private readonly calnera.vision.remote.GrpcBridgeService bridgeService;
		/// <summary>
		/// Read once in the constructor, so SupportsOpenCZI reports the toggle state at the time
		/// the service was created, not any later change.
		/// </summary>
		private readonly bool m_isCziSupported;

		private static readonly ILogger Logger = LogManager.GetLogger(typeof(DocumentServiceImpl));

		public DocumentServiceImpl(remote.GrpcBridgeService bridgeService)
		{
			this.bridgeService = bridgeService;
			m_isCziSupported = calnera.Browser.GetApplicationService<IFeatureToggleService>().IsEnabled<CziFeatureToggleDefinition>();
		}

		public override Task<DocumentInfo> GetActiveDocument(Google.Protobuf.WellKnownTypes.Empty request, ServerCallContext context)
		{
			return ServiceHelper.RunAsyncUI(() =>
			{
				var activeViewer = BrowserUI.ViewerManager.getActiveViewer();
				// A missing viewer and a viewer with no document both give NotFound rather than a
				// null response.
				if (activeViewer == null || activeViewer.getViewerContext().getDocument() == null) {
					throw new RpcException(new Status(StatusCode.NotFound, "No active document."));
				}
				return CreateDocumentInfo(activeViewer.getViewerContext().getDocument());
			});
		}

		public override Task<DocumentInfoList> GetAllOpenDocuments(Google.Protobuf.WellKnownTypes.Empty request, ServerCallContext context)
		{
			return ServiceHelper.RunAsyncUI(() =>
			{
				// Several viewers can show the same document object, so Distinct collapses the
				// repeats before mapping. Viewers without a document are dropped first, which
				// keeps CreateDocumentInfo from adding null entries.
				var di = BrowserUI.ViewerManager.getViewers().
					Select(vi => vi.getViewerContext().getDocument()).
					Where(x => x!=null).
					Distinct().Select(y => CreateDocumentInfo(y));
				var resultList = new DocumentInfoList();
				resultList.Documents.AddRange(di);
				return resultList;
			});
		}

		public override Task<Google.Protobuf.WellKnownTypes.Empty> ImportDocument(ImportDocumentRequest request, ServerCallContext context)
		{
			return ServiceHelper.RunAsyncUI(() =>
			{
				if (string.IsNullOrEmpty(request.SourceFilePath) || string.IsNullOrEmpty(request.TargetFilePath))
				{
					throw new RpcException(new Status(StatusCode.InvalidArgument, "Invalid SourceFile or TargetFile provided"));
				}
				// If the target is already open, the call succeeds without importing. Paths are
				// normalized with GetFullPath but compared case-sensitively here, unlike the
				// source check below.
				if (Browser.DocumentHandler.getOpenDocuments().Any(d => Path.GetFullPath(d.getFileName()) == Path.GetFullPath(request.TargetFilePath)))
				{
					return new Google.Protobuf.WellKnownTypes.Empty();
				}
				var sourcePath = Path.GetFullPath(request.SourceFilePath);
				// Takes the first input path of every import/export job. A job whose source
				// matches, ignoring case, means the same file is already being imported, so the
				// request returns success without starting another.
				var existingJobs = Browser.JobManager.getAllJobs().OfType<ImportExportJob>().Select(iej => iej.Definition.Inputs.FirstOrDefault()?.ResourcePath);
				if (existingJobs.Any(resourcePath => resourcePath != null && Path.GetFullPath(resourcePath).Equals(sourcePath, StringComparison.OrdinalIgnoreCase)))
				{
					return new Google.Protobuf.WellKnownTypes.Empty();
				}
				var client = new ImportExportClient();
				// The RPC returns as soon as this call does, and the reply carries no import
				// result.
				client.SimplyImportOneFile(
					request.TargetFilePath,
					request.SourceFilePath,
					true,
					ied =>
					{
						// Adjusts the import definition's options: ignorechannelsettings is added
						// with a null value, and any autocolorrange option is removed.
						ied.Options.Add("calnera.browser.importexportcore.ignorechannelsettings", null);
						if (ied.Options.ContainsKey("calnera.browser.importexportcore.autocolorrange"))
						{
							ied.Options.Remove("calnera.browser.importexportcore.autocolorrange");
						}
					});
				return new Google.Protobuf.WellKnownTypes.Empty();
			});
		}

		public override Task GetEventStream(Google.Protobuf.WellKnownTypes.Empty request, IServerStreamWriter<DocumentEvent> responseStream, ServerCallContext context)
		{
			// During shutdown the call completes at once, which ends the stream with no events.
			// Otherwise the task from RegisterClientStream keeps the server stream open until that
			// task completes.
			if (Browser.IsShuttingDown)
			{
				return Task.CompletedTask;
			}
			return bridgeService.EventNotifier.RegisterClientStream(responseStream);
		}

		public override Task<Google.Protobuf.WellKnownTypes.Empty> CreateEmtpyDocument(DocumentInfo request, ServerCallContext context)
		{
			return ServiceHelper.RunAsyncUI(() =>
			{
				// Each incoming ScopeInfo becomes a ScopeDescription. SizeX/Y/Z set the pixel
				// size, Timepoints/Channels/Planes set the dimension counts, and XOffset, YOffset,
				// Width and Height form the bounds rectangle, mirroring CreateScopeDescription.
				var scopes = new System.Collections.Generic.List<ScopeDescription>();
				foreach (var scope in request.Scopes)
				{
					var sd = new ScopeDescription();
					sd.SetPixelSize(scope.SizeX, scope.SizeY, scope.SizeZ);
					sd.Frames = scope.Timepoints;
					sd.Channels = scope.Channels;
					sd.Planes = scope.Planes;
					sd.Bounds = new Rectangle(scope.XOffset, scope.YOffset, scope.Width, scope.Height);
					sd.Name = scope.Name;
					sd.Id = scope.Id;
					{
						sd.PixelType = ConvertToImageCorePixelType(scope.PixelType);
					}
					scopes.Add(sd);
				}

				var path = request.Document.FilePath;
				// The stack is created under request.Document.FilePath with its scopes in request
				// order.
				var cmd = Browser.CommandFactory.getNewStackCommand(null, path, new StackDescription {Scopes = scopes});
				Browser.ExecuteCommand(cmd);

				return new Empty();
			});
		}

		public override Task<Empty> OpenDocument(DocumentReference request, ServerCallContext context)
		{
			return ServiceHelper.RunAsyncUI(() =>
			{
				var path = request.FilePath;
				// An empty path is rejected with NotFound before any command is built.
				if (string.IsNullOrEmpty(path))
				{
					Logger.Error("Cannot open document. No document specified!");
					throw new RpcException(new Status(StatusCode.NotFound, "No valid document reference."));
				}

				var dref = new calnera.browser.DocumentReference();
				// The open command is queued as a separate UI task that is not awaited, so the RPC
				// returns before the file is open. Later calls find the document through the
				// polling in ServiceHelper.GetViewerContext.
				BrowserUI.RunAsync(() =>
				{
					var c = Browser.CommandFactory.getOpenFileCommand(path, dref);
					Browser.ExecuteCommand(c);
				});
				return new Google.Protobuf.WellKnownTypes.Empty();
			});
		}

		public override Task<CZISupportResponse> SupportsOpenCZI(Google.Protobuf.WellKnownTypes.Empty request, ServerCallContext context)
		{
			var response = new CZISupportResponse
			{
				SupportsNativeOpen = m_isCziSupported,
			};
			return Task.FromResult(response);
		}

		private DocumentInfo CreateDocumentInfo(Document document)
		{
			// Null input gives a null result, so callers filter out or check for null documents
			// first.
			if (document == null)
			{
				return null;
			}
			var filepath = document.getFilePath();
			var imageContainer = document.ImageContainer;

			var documentInfo = new DocumentInfo
			{
				Document = new DocumentReference { FilePath = filepath }
			};
			
			// One ScopeInfo per image, in container order from 0 to ImageCount - 1; an empty
			// container yields a document with no scopes.
			var scopes = new ScopeInfo[imageContainer.ImageCount];
			for (int i = 0; i < imageContainer.ImageCount; i++)
			{
				scopes[i] = CreateScopeDescription(imageContainer.GetImageAt(i));
			}
			documentInfo.Scopes.AddRange(scopes);
			return documentInfo;
		}

		private ScopeInfo CreateScopeDescription(IImage5D image)
		{
			var bounds = image.Bounds;
			var sceneInfo = new ScopeInfo
			{
				Channels = bounds.SizeC,
				Planes = bounds.SizeZ,
				Timepoints = bounds.SizeT,
				SizeX = image.PixelSize.X,
				SizeY = image.PixelSize.Y,
				SizeZ = image.PixelSize.Z,
				Width = bounds.SizeX,
				Height = bounds.SizeY,
				XOffset = bounds.X,
				YOffset = bounds.Y,
				Name = image.Name,
				Id = image.Id,
				PixelType = ConvertFromImageCorePixelType(image.PixelType)
			};
			return sceneInfo;
		}

		private ImageAbstraction.PixelType ConvertToImageCorePixelType(PixelType pixelType)
		{
			// Any unlisted value falls to the default arm and becomes -1 cast to the target enum
			// instead of throwing.
			return pixelType switch
			{
				PixelType.PixelTypeUint32 => ImageAbstraction.PixelType.UInt32,
				PixelType.PixelTypeUint16 => ImageAbstraction.PixelType.UInt16,
				PixelType.PixelTypeUint8 => ImageAbstraction.PixelType.UInt8,
				PixelType.PixelTypeFloat32 => ImageAbstraction.PixelType.Float32,
				_ => unchecked((ImageAbstraction.PixelType)(-1))
			};
		}
		
		private PixelType ConvertFromImageCorePixelType(ImageAbstraction.PixelType pixelType)
		{
			// The same four-way mapping in reverse, with the same -1 result for any other pixel
			// type.
			return pixelType switch
			{
				ImageAbstraction.PixelType.UInt32 => PixelType.PixelTypeUint32,
				ImageAbstraction.PixelType.UInt16 => PixelType.PixelTypeUint16,
				ImageAbstraction.PixelType.UInt8 => PixelType.PixelTypeUint8,
				ImageAbstraction.PixelType.Float32 => PixelType.PixelTypeFloat32,
				_ => unchecked((PixelType)(-1))
			};
		}
	}
}
