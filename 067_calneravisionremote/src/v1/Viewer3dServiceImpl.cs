using calnera.browser;
using static calnera.Browser;
using calnera.browser.commands;
using calnera.browser.interop;
using static calnera.BrowserUI;
using calnera.vision.remote.v1;
using Grpc.Core;
using imagecore.interop;
using Microsoft.Extensions.Logging;
using Google.Protobuf.WellKnownTypes;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace calnera.vision.remote.v1
{
    /// <summary>
    /// Class responsible for implementing the actual gRPC service methods for the 3D viewer.
    /// </summary>
    internal class Viewer3dServiceImpl : Viewer3dService.Viewer3dServiceBase
    {
        /// <summary>
        /// Return type (id) for 3D viewer.
        /// </summary>
        public const string ViewerType = "eveviewerplugin.viewer.eve";

        /// <summary>
        /// Standard Constructor.
        /// </summary>
        public Viewer3dServiceImpl()
        : base()
        {
        }

        /// <summary>
        /// Activate or deactivate the 3D-Viewer.
        /// </summary>
        /// <param name="request">The SetActive request.</param>
        /// <param name="context">The gRPC call context.</param>
        /// <returns>A task of type Empty.</returns>
        public async override Task<Empty> SetActive(DocumentReference request, ServerCallContext context)
        {
            // The viewer context is resolved before switching to the UI thread, so an unknown
            // document fails before any UI work is queued.
            var viewerContext = await ServiceHelper.GetViewerContext(request);

            return await ServiceHelper.RunAsyncUI<Empty>(delegate
            {
                // The factory check runs before the current-viewer check, so a missing 3D
                // extension is reported as NotFound even when the context claims the 3D viewer is
                // active.
                if (BrowserUI.ExtensionRegistry.ViewerFactories.getViewerFactory(ViewerType) == null)
                {
                    Logger.Error($"Viewer extension {ViewerType} is not registered to {Product.GetApplicationName()}");
                    throw new RpcException(new Grpc.Core.Status(StatusCode.NotFound, "Unknown viewer."));
                }

                if (viewerContext.getViewerFactoryId() == ViewerType)
                {
                    // Selecting the viewer that is already active returns success, and the
                    // command below is never run.
                    return new Empty();
                }

                Browser.ExecuteCommand(BrowserUI.CommandFactory.getChangeViewerTypeCommand(ViewerType, viewerContext));

                return new Empty();
            });
        }

        /// <summary>
        /// Change the 3D-Viewer's background.
        /// </summary>
        /// <param name="request">The SetBackground request.</param>
        /// <param name="context">The gRPC call context.</param>
        /// <returns>A task of type Empty.</returns>
        public async override Task<Empty> SetBackground(SetBackgroundRequest request, ServerCallContext context)
        {
            // The document and its 3D model are resolved off the UI thread; only the property
            // assignment runs in RunAsyncUI.
            var model = await ServiceHelper.GetViewer(request.TargetDocument);

            return await ServiceHelper.RunAsyncUI<Empty>(delegate
            {
                model.Background = Converter.Color3(request.Color);

                return new Empty();
            });
        }

        /// <summary>
        /// Change the 3D-Viewer's camera.
        /// </summary>
        /// <param name="request">The SetCamera request.</param>
        /// <param name="context">The gRPC call context.</param>
        /// <returns>A task of type Empty.</returns>
        public async override Task<Empty> SetCameraProperties(SetCameraRequest request, ServerCallContext context)
        {
            var model = await ServiceHelper.GetViewer(request.TargetDocument);

            return await ServiceHelper.RunAsyncUI<Empty>(delegate
            {
                model.Camera = Converter.CameraProperties(request);

                return new Empty();
            });
        }

        /// <summary>
        /// Change the channel's color and show/hide properties.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="context">The call context.</param>
        /// <returns>A <see cref="Task"/> of type <see cref="Empty"/>.</returns>
        public async override Task<Empty> SetChannelProperties(SetChannelPropertiesRequest request, ServerCallContext context)
        {
            var viewerContext = await ServiceHelper.GetViewerContext(request.TargetDocument);

            return await ServiceHelper.RunAsyncUI<Empty>(delegate
            {
                var document = viewerContext.getDocument();
                // The default image supplies the channels that the colour commands change.
                var image = document.ImageContainer.DefaultImage;

                // All channel entries are converted before any command runs, so a conversion
                // failure leaves every channel unchanged.
                var channels = request.Channels.Select(chp => Converter.ChannelProperties(chp)).ToList();

                // Request channels are applied by position: the first entry configures channel 0,
                // the second channel 1, and so on. Entries beyond the image's channel count are
                // passed on unchecked, and fewer entries leave the remaining channels untouched.
                int channelIndex = 0;
                foreach (var channel in channels)
                {
                    // Colour is applied through a browser command and visibility through the stack
                    // view model, so the two changes are made as separate steps for each channel.
                    Browser.ExecuteCommand(Converter.ToColorCommand(document, image, channelIndex, channel));

                    StackViewModelCommands.SetChannelVisibility(viewerContext, Convert.ToUInt32(channelIndex), channel.IsVisible);

                    channelIndex++;
                }

                return new Empty();
            });
        }

        /// <summary>
        /// Change the 3D-Viewer's clipping.
        /// </summary>
        /// <param name="request">The ClippingProperties request.</param>
        /// <param name="context">The gRPC call context.</param>
        /// <returns>A task of type Empty.</returns>
        public async override Task<Empty> SetClippingProperties(SetClippingRequest request, ServerCallContext context)
        {
            var model = await ServiceHelper.GetViewer(request.TargetDocument);

            return await ServiceHelper.RunAsyncUI<Empty>(delegate
            {
                // The whole clipping list is replaced; an empty request list clears all clipping
                // planes.
                model.Clipping = request.ClippingPlanes.Select(p => Converter.ClippingProperties(p)).ToList();

                return new Empty();
            });
        }

        /// <summary>
        /// Change the 3D-Viewer's iso surfaces.
        /// </summary>
        /// <param name="request">The IsoSurfaceProperties request.</param>
        /// <param name="context">The gRPC call context.</param>
        /// <returns>A task of type Empty.</returns>
        public async override Task<Empty> SetIsoSurfaces(SetIsoSurfacesRequest request, ServerCallContext context)
        {
            var model = await ServiceHelper.GetViewer(request.TargetDocument);

            return await ServiceHelper.RunAsyncUI<Empty>(delegate
            {
                model.IsoSurfaces = Converter.IsoSurfaces(request);

                return new Empty();
            });
        }

        /// <summary>
        /// Change the 3D-Viewer's lighting properties.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="context">The gRPC call context.</param>
        /// <returns>A task of type <see cref="Empty"/>.</returns>
        public async override Task<Empty> SetLightingProperties(SetLightingRequest request, ServerCallContext context)
        {
            var model = await ServiceHelper.GetViewer(request.TargetDocument);

            return await ServiceHelper.RunAsyncUI<Empty>(delegate
            {
                model.Lighting = Converter.LightingProperties(request);

                return new Empty();
            });
        }

        /// <summary>
        /// Change the 3D-Viewer's opacity curve.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="context">The gRPC call context.</param>
        /// <returns>A <see cref="Task"/> of type <see cref="Empty"/>.</returns>
        public async override Task<Empty> SetOpacityCurve(SetOpacityCurveRequest request, ServerCallContext context)
        {
            var model = await ServiceHelper.GetViewer(request.TargetDocument);

            return await ServiceHelper.RunAsyncUI<Empty>(delegate
            {
                // The opacity curves are replaced as a whole list, so curves not sent by the
                // client are dropped.
                model.Opacity = request.OpacityCurves.Select(ch => Converter.Opacity(ch)).ToList();

                return new Empty();
            });
        }

        /// <summary>
        /// Change the 3D-Viewer's z scale.
        /// </summary>
        /// <param name="request">The SetScaleZ request.</param>
        /// <param name="context">The gRPC call context.</param>
        /// <returns>A task of type <see cref="Empty"/>.</returns>
        public async override Task<Empty> SetScaleZ(SetScaleZRequest request, ServerCallContext context)
        {
            var model = await ServiceHelper.GetViewer(request.TargetDocument);

            return await ServiceHelper.RunAsyncUI<Empty>(delegate
            {
                // Only ScaleZ is meant to change here; ProjectionAngle and Zoom are sent as -1.0,
                // which the model must treat as "leave unchanged" or the camera angle and zoom
                // would be overwritten.
                model.Projection = new ProjectionProperties()
                {
                    ProjectionAngle = -1.0d,
                    ScaleZ = request.ScaleZ,
                    Zoom = -1.0d,
                };

                return new Empty();
            });
        }

        /// <summary>
        /// Change the 3D-Viewer's render mode.
        /// </summary>
        /// <param name="request">The SetRenderMode request.</param>
        /// <param name="context">The gRPC call context.</param>
        /// <returns>A task of type Empty.</returns>
        public async override Task<Empty> SetRenderMode(SetRenderModeRequest request, ServerCallContext context)
        {
            var model = await ServiceHelper.GetViewer(request.TargetDocument);

            return await ServiceHelper.RunAsyncUI<Empty>(delegate
            {
                model.RenderMode = Converter.RenderMode(request.Mode);

                return new Empty();
            });
        }

        /// <summary>
        /// Change the RGB merge mode.
        /// </summary>
        /// <param name="request">The SetRGBMergeMode request.</param>
        /// <param name="context">The gRPC call context.</param>
        /// <returns>A task of type Empty.</returns>
        public override Task<Empty> SetRGBMergeMode(SetRGBMergeModeRequest request, ServerCallContext context)
        {
            return ServiceHelper.RunAsyncUI<Empty>(delegate
            {
                // Only ScreenAndSum maps to Screen; every other mode, including any value added to
                // the enum later, falls back to Sum. This sets a browser-wide setting, not one
                // document, which is why no document is looked up first.
                switch (request.Mode)
                {
                    case RGBMergeMode.ScreenAndSum:
                        Browser.BrowserSettings.RgbMergeMode = RgbMergeMode.Screen;
                        break;
                    default:
                        Browser.BrowserSettings.RgbMergeMode = RgbMergeMode.Sum;
                        break;
                }

                return new Empty();
            });
        }

        /// <summary>
        /// Change the property of the 3D-Viewer's scene.
        /// </summary>
        /// <param name="request">The SceneProperties request.</param>
        /// <param name="context">The gRPC call context.</param>
        /// <returns>A task of type Empty.</returns>
        public async override Task<Empty> SetSceneProperties(SetScenePropertiesRequest request, ServerCallContext context)
        {
            var model = await ServiceHelper.GetViewer(request.TargetDocument);

            return await ServiceHelper.RunAsyncUI<Empty>(delegate
            {
                model.SceneProperties = Converter.SceneProperties(request);

                return new Empty();
            });
        }

        /// <summary>
        /// Change the 3D-Viewer's timepoint.
        /// </summary>
        /// <param name="request">The SetTimepoint request.</param>
        /// <param name="context">The gRPC call context.</param>
        /// <returns>A task of type Empty.</returns>
        public async override Task<Empty> SetTimepoint(SetTimepointRequest request, ServerCallContext context)
        {
            var viewerContext = await ServiceHelper.GetViewerContext(request.TargetDocument);

            return await ServiceHelper.RunAsyncUI<Empty>(delegate
            {
                // Timepoints arrive one-based from the client and the frame index is zero-based,
                // so timepoint 1 selects frame 0 and timepoint 5 selects frame 4. A timepoint of 0
                // passes -1 to SetFrame.
                StackViewModelCommands.SetFrame(viewerContext, request.Timepoint - 1);

                return new Empty();
            });
        }

        /// <summary>
        /// Change the 3D-Viewer's zoom.
        /// </summary>
        /// <param name="request">The SetZoom request.</param>
        /// <param name="context">The gRPC call context.</param>
        /// <returns>A task of type Empty.</returns>
        public async override Task<Empty> SetZoom(SetZoomRequest request, ServerCallContext context)
        {
            var viewerContext = await ServiceHelper.GetViewerContext(request.TargetDocument);

            return await ServiceHelper.RunAsyncUI<Empty>(delegate
            {
                StackViewModelCommands.SetZoom(viewerContext, request.Zoom);

                return new Empty();
            });
        }

        /// <summary>
        /// Get the view model of the viewer context.
        /// </summary>
        /// <param name="viewerContext">The viewer context.</param>
        /// <returns>The view model of a viewer.</returns>
        private IViewModel3d GetViewer(ViewerContext viewerContext)
        {
            // A context whose view model is not 3D, or is null, is reported to the client as
            // NotFound.
            if (!(viewerContext.getViewModel() is IViewModel3d model))
            {
                Logger.Error("No open 3D-viewer found!");
                throw new RpcException(new Grpc.Core.Status(StatusCode.NotFound, "No open 3D-viewer found!"));
            }
            return model;
        }

        /// <summary>
        /// The logger of this class.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(Viewer3dServiceImpl));
    }
}
