/*
 * Controls the 2D stack viewer of a document over gRPC: switching to that viewer, channel colors
 * and visibility, viewport, plane, timepoint, zoom, and the global RGB merge mode. Each
 * document-specific handler first awaits ServiceHelper.GetViewerContext, which retries until the
 * document is shown, and then makes the change on the UI thread through RunAsyncUI. Positions
 * arrive 1-based from the API and are shifted to the viewer's 0-based indices.
 */
using System.Threading.Tasks;
using calnera.browser;
using calnera.browser.commands;
using calnera.vision.remote.v1;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;


namespace calnera.vision.remote.v1
{
	internal class Viewer2dServiceImpl : Viewer2dService.Viewer2dServiceBase
	{
		private static readonly ILogger Logger = LogManager.GetLogger(typeof(Viewer2dServiceImpl));

		/// <summary>
		/// SetActive uses this factory ID to check that the viewer is registered, to compare
		/// against the context's current viewer type, and to change that type.
		/// </summary>
		public const string ViewerType = "stackviewmodule.viewer.2D";

		public Viewer2dServiceImpl() { }

		public override async Task<Empty> SetActive(DocumentReference request, ServerCallContext context)
		{
			var vc = await ServiceHelper.GetViewerContext(request);
			if (vc == null)
			{
				throw new RpcException(new Status(StatusCode.NotFound, "Document is not open."));
			}
			return await ServiceHelper.RunAsyncUI(() =>
			{
				if (BrowserUI.ExtensionRegistry.ViewerFactories.getViewerFactory(ViewerType) == null)
				{
					Logger.Error($"Viewer extension {ViewerType} is not registered to " + calnera.Browser.Product.GetApplicationName());
					throw new RpcException(new Status(StatusCode.NotFound, "Unknown viewer."));
				}
				// The context already uses the 2D viewer, so no change command is issued.
				if (vc.getViewerFactoryId() == ViewerType)
				{
					return new Empty();
				}
				Browser.ExecuteCommand(BrowserUI.CommandFactory.getChangeViewerTypeCommand(ViewerType, vc));

				return new Empty();
			});
		}

		public override async Task<Empty> SetChannelProperties(SetChannelPropertiesRequest request, ServerCallContext context)
		{
			var vc = await ServiceHelper.GetViewerContext(request.TargetDocument);
			return await ServiceHelper.RunAsyncUI(() =>
			{
				var document = vc.getDocument();
				var channelColorTable = document.ImageContainer.DefaultImage;
				
				var channelsProperties =
					request.Channels.Select(chp => Converter.ChannelProperties(chp)).ToList();
				
				// Channels are matched by position: the k-th entry in request.Channels sets the
				// color and then the visibility of channel k, counting from 0. An empty list
				// changes nothing.
				int channelIndex = 0;
				foreach (var channelProperties in channelsProperties)
				{
					Browser.ExecuteCommand(
						Converter.ToColorCommand(document, channelColorTable, channelIndex, channelProperties));

					StackViewModelCommands.SetChannelVisibility(vc, Convert.ToUInt32(channelIndex),
						channelProperties.IsVisible);
					channelIndex++;
				}

				return new Empty();
			});
		}

		public override async Task<Empty> SetViewport(SetViewportRequest request, ServerCallContext context)
		{
			var vc = await ServiceHelper.GetViewerContext(request.TargetDocument);
			return await ServiceHelper.RunAsyncUI(() =>
			{
				var svm = ((StackViewModelEventHandler)vc).getStackViewModel();
				var zoom = ((ViewModel)svm).getZoomFactor();
				var zoomX = svm.ZoomFactorX;
				var zoomY = svm.ZoomFactorY;
				var frameWidth = ((ViewModel)svm).getViewBounds().Width;
				var frameHeight = ((ViewModel)svm).getViewBounds().Height;

				//scale viewport size to get visual range percentages
				var centerX = request.Viewport.X + ((float)request.Viewport.Width / 2);
				// Worked example: Viewport X=100 and Width=200 give centerX=200. With
				// frameWidth=800 and zoomX=2, scaledX=400 and xPercent=0.5, so
				// centerXUnscaled=round(800*0.5/2)=200, which is the viewport center in the
				// request's coordinates.
				var scaledX = frameWidth / (float)zoomX;
				var xPercent = centerX / scaledX;
				var centerXUnscaled = (int)Math.Round((frameWidth * xPercent)/zoomX);

				var centerY = request.Viewport.Y + ((float)request.Viewport.Height / 2);
				var scaledY = frameHeight / (float)zoomY;
				var yPercent = centerY / scaledY;
				var centerYUnscaled = (int)Math.Round((frameHeight * yPercent)/zoomY);
				// The current zoom factor is passed back unchanged, together with the computed
				// center.
				StackViewModelCommands.SetZoom(vc, zoom, false, centerXUnscaled, centerYUnscaled);

				return new Empty();
			});
		}

		public override async Task<Empty> SetPlane(SetPlaneRequest request, ServerCallContext context)
		{
			var vc = await ServiceHelper.GetViewerContext(request.TargetDocument);
			return await ServiceHelper.RunAsyncUI(() =>
			{
				// A different index is used between API and calnera Vision 4D -- 1 vs 0 based
				var planeIndex = request.Plane - 1;
				StackViewModelCommands.SetPlane(vc, planeIndex);

				return new Empty();
			});
		}

		public override Task<Empty> SetRGBMergeMode(SetRGBMergeModeRequest request, ServerCallContext context)
		{
			return ServiceHelper.RunAsyncUI(() =>
			{
				// Changes an application-wide setting, so no document is needed. Any mode other
				// than Hsv, including unknown values, selects Rgb.
				switch (request.Mode)
				{
					case RGBMergeMode.RGBMergeModeHsv:
						Browser.BrowserSettings.RgbMergeMode = imagecore.interop.RgbMergeMode.Hsv;
						break;
					case RGBMergeMode.RGBMergeModeRgb:
					default:
						Browser.BrowserSettings.RgbMergeMode = imagecore.interop.RgbMergeMode.Rgb;
						break;
				}

				return new Empty();
			});
		}

		public override async Task<Empty> SetTimepoint(SetTimepointRequest request, ServerCallContext context)
		{
			var vc = await ServiceHelper.GetViewerContext(request.TargetDocument);
			return await ServiceHelper.RunAsyncUI(() =>
			{
				//The F-dimension in a viewer is zero based, but in calnera Vision 4D 1 based, so we need to substract 1
				StackViewModelCommands.SetFrame(vc, request.Timepoint - 1);

				return new Empty();
			});
		}

		public override async Task<Empty> SetZoom(SetZoomRequest request, ServerCallContext context)
		{
			var vc = await ServiceHelper.GetViewerContext(request.TargetDocument);

			return await ServiceHelper.RunAsyncUI(() =>
			{
				// The zoom value is passed straight through with no center, unlike SetViewport.
				StackViewModelCommands.SetZoom(vc, request.Zoom);
				return new Empty();
			});
		}
	}
}
