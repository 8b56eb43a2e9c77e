/*
 * Captures the viewer's complete scene state (camera, time point, three slice planes, channels,
 * render mode, clipping region, lighting, projection, object display settings and an optional PNG
 * thumbnail) into one object, and writes it back into the viewer later. CreateBookmarkThumbnail
 * reads the internal render settings and the view-model adapters. ApplyTo(EveViewerModel) first
 * restores the clipping region, then calls ApplyTo(EveModel, ...) for the render settings, and
 * then pushes render mode, lighting, object settings and clipping planes into the adapters. Each
 * step ORs its EveModelChanges flags into a single value, which the caller raises. JSON reading
 * and writing go through BookmarkJsonConverter.
 */
using calnera.browser;
using calnera.browser.interop;
using calnera.eve;
using calnera.eve.model;
using calnera.eveviewer.core;
using calnera.eveviewer.Model;
using calnera.eveviewer.viewer;
using calnera.ImageAbstraction;
using imagecore.license;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using RenderMode = calnera.eve.RenderMode;
using RenderModeInfo = calnera.eveviewer.viewer.RenderMode;

namespace calnera.eveviewer.bookmarks
{
    /// <summary>
    /// Bookmark is the transfer object for complete scene settings
    /// </summary>
    [JsonConverter(typeof(BookmarkJsonConverter))]
    class Bookmark
    {
        /// <summary>
        /// This version is used when a bookmark is loaded.
        /// </summary>
        [JsonProperty("ReadVersion", Order = -2)]
        internal const int ReadVersion = 21205;

        /// <summary>
        /// This version is used when a bookmark is stored.
        /// </summary>
        [JsonProperty("WriteVersion", Order = -2)]
        internal const int WriteVersion = 30100;

        /// <summary>
        /// The older camera format is still filled in on creation, but ApplyTo reads only
        /// Camera0301.
        /// </summary>
        public CameraProperties0300       Camera        =  null;
        public CameraProperties0301       Camera0301    =  null;
        public int                        Timepoint     =  0;
        /// <summary>
        /// Slice1, Slice2 and Slice3 pair with the XY, XZ and YZ clipping planes, both on capture
        /// and in RefreshClippingPlanes. ApplyTo dereferences all three without a null check.
        /// </summary>
        public SliceProperties            Slice1        =  null;
        public SliceProperties            Slice2        =  null;
        public SliceProperties            Slice3        =  null;
        /// <summary>
        /// Holds one entry per render channel, each tagged with its scope channel number. On apply,
        /// entries are matched to the model by SisChannel, not by array position.
        /// </summary>
        public ChannelProperties[]        Channels      =  null;

        public RenderMode                RenderMode;
        public VolumetricEnhancementMode VolumetricEnhancementMode;
        /// <summary>
        /// Set only when the captured region differs from the full scope. ApplyTo treats IsEmpty as
        /// "use the full scope of the current image".
        /// </summary>
        public ClippingRegion            ClippingRegion;
        public LightingProperties        Lighting      =  null;
        public ProjectionProperties      Projection    =  null;
        public ObjectProperties          ObjectProperties;
        /// <summary>
        /// PNG-encoded bytes written by SetThumbnail; null when there is no thumbnail or encoding
        /// failed.
        /// </summary>
        public byte[]                    ThumbnailData =  null;

        /// <summary>
        /// ObjectProperties is never left null here, because ApplyTo(EveViewerModel) calls
        /// ApplyObjectViewSettings on it unconditionally.
        /// </summary>
        public Bookmark()
        {
            ObjectProperties = new ObjectProperties();
            VolumetricEnhancementMode = VolumetricEnhancementMode.MIP;
        }

        /// <summary>
        /// Passing Size.Empty makes CreateBookmarkThumbnail skip the thumbnail render.
        /// </summary>
        public static Bookmark CreateBookmark(EveViewerModel viewmodel)
        {
            return CreateBookmarkThumbnail(viewmodel, Size.Empty);
        }

        /// <summary>
        /// Builds a bookmark from the live state. It renders a thumbnail only when thumbnailSize is
        /// not Size.Empty.
        /// </summary>
        public static Bookmark CreateBookmarkThumbnail(EveViewerModel viewmodel, Size thumbnailSize)
        {
            RenderSettings renderSettings = viewmodel.InternalModel.RenderSettings;

            Bookmark newBookmark = new Bookmark();
            newBookmark.Timepoint = renderSettings.CurrentFrame;
            newBookmark.RenderMode = renderSettings.RenderMode;
            newBookmark.VolumetricEnhancementMode = renderSettings.VolumetricEnhancementMode;

            // Both camera formats are built from the same camera properties snapshot.
            newBookmark.Camera    = new CameraProperties0300(renderSettings.Camera.getCameraProperties());
            newBookmark.Camera0301 = new CameraProperties0301(renderSettings.Camera.getCameraProperties());

            // Builds the region that covers the whole scope, used as the "no clipping" reference.
            // For example, if the user has not narrowed the region, the two are equal and
            // ClippingRegion stays unset.
            ClippingRegion newRegion = new ClippingRegion(viewmodel.getScope());
            if (newRegion != viewmodel.ClippingRegion)
            {
                newBookmark.ClippingRegion = viewmodel.ClippingRegion;
            }

            ClippingSettingsModel clippingModel = viewmodel.GetAdapter<ClippingSettingsModel>();
            // Each slice also records whether its clipping plane currently clips objects. That
            // flag comes from the clipping adapter, not from the render settings.
            newBookmark.Slice1    = new SliceProperties(renderSettings.Slice1, clippingModel.PlaneXY.IsClippingObjects);
            newBookmark.Slice2    = new SliceProperties(renderSettings.Slice2, clippingModel.PlaneXZ.IsClippingObjects);
            newBookmark.Slice3    = new SliceProperties(renderSettings.Slice3, clippingModel.PlaneYZ.IsClippingObjects);

            LightingSettingsModel lightingModel = viewmodel.GetAdapter<LightingSettingsModel>();
            newBookmark.Lighting  = new LightingProperties(lightingModel);
            newBookmark.Projection = new ProjectionProperties(renderSettings);
            newBookmark.ObjectProperties = new ObjectProperties(viewmodel.ObjectSettings);

            List<calnera.eve.ChannelSettings> ch = renderSettings.GetChannels();
            // A null channel list gives an empty array, so the loop below does nothing.
            newBookmark.Channels  = new ChannelProperties[ch?.Count ?? 0];

            // The mapping array is indexed with the same i as the render channels, so it is
            // expected to be index-aligned and at least as long.
            ChannelMapping[] channelMappings = viewmodel.DataReader.GetChannelMapping();
            for (int i = 0; i < newBookmark.Channels.Length; i++)
            {
                newBookmark.Channels[i] = new ChannelProperties(ch[i], channelMappings[i].SisChannel);
            }

            if (thumbnailSize != Size.Empty)
            {
                newBookmark.RefreshThumbnail(viewmodel, thumbnailSize);
            }

            return newBookmark;
        }

        /// <summary>
        /// Writes the bookmark into the engine model. The result always includes
        /// RenderParameterChanged, ModelChanged, Rendering3D, CameraChanged and GeometryChanged,
        /// plus TimepointChanged only when the frame actually moves, and whatever the slice,
        /// lighting, projection and channel steps report.
        /// </summary>
        public EveModelChanges ApplyTo(EveModel model, ChannelMapping[] channelMappings)
        {
            // The licence check runs once up front. Its result decides the downgrade below.
            bool isVolumeRenderingEnabled = global::imagecore.license.LicenseHelper.TryValidateFeature(global::imagecore.license.LicenseFeature.VolumeRendering);
            RenderSettings renderSettings = model.RenderSettings;
            EveModelChanges changes = EveModelChanges.RenderParameterChanged | EveModelChanges.ModelChanged;
            renderSettings.RenderMode = RenderMode;
            renderSettings.VolumetricEnhancementMode = VolumetricEnhancementMode;
            changes |= EveModelChanges.Rendering3D;

            // remove settings that are not licensed
            if (!isVolumeRenderingEnabled && renderSettings.RenderMode == RenderMode.Volumetric)
            {
                // reset volumeric mode to default
                renderSettings.RenderMode = RenderMode.MaximumIntensityProjection;
                // The downgrade runs after the bookmark's mode has been assigned. For example, an
                // unlicensed Volumetric bookmark ends up as MaximumIntensityProjection with MIP
                // enhancement.
                renderSettings.VolumetricEnhancementMode = VolumetricEnhancementMode.MIP;
            }
            // Any running momentum is reset and the interactive operation ended before the camera
            // is overwritten.
            if (renderSettings.MomentumModeActive)
            {
                renderSettings.resetMomentum();
                model.EndInteractiveOperation();
            }
            // If Camera0301 is null, the camera is left unchanged, yet CameraChanged is still
            // flagged.
            if (Camera0301 != null)
            {
                renderSettings.Camera.setCameraProperties(Camera0301.ToEveCameraProperties());
            }
            changes |= EveModelChanges.CameraChanged;
            if (Timepoint != renderSettings.CurrentFrame)
            {
                renderSettings.CurrentFrame = Timepoint;
                changes |= EveModelChanges.TimepointChanged;
            }

            // Each slice writes its own settings and returns its own change flags.
            changes |= Slice1.ApplyTo(renderSettings.Slice1);
            changes |= Slice2.ApplyTo(renderSettings.Slice2);
            changes |= Slice3.ApplyTo(renderSettings.Slice3);
            // Pushes the three per-slice geometry clipping flags into the scene geometry in one
            // batch.
            changes |= ApplyTo(model.SceneGeometry, Slice1, Slice2, Slice3);

            if (Lighting != null)
            {
                changes |= Lighting.ApplyTo(model);
            }

            if (Projection != null)
            {
                changes |= Projection.ApplyTo(renderSettings);
            }

            // Set Channel Settings
            int maxCH = Math.Min(channelMappings.Length, renderSettings.GetChannels().Count);
            // Only indices that exist in both the mapping array and the model are visited. For
            // example, 3 mappings and 2 channels loop over indices 0 and 1. A model channel whose
            // scope channel has no matching bookmark entry keeps its current settings.
            for (int chIndex = 0; chIndex < maxCH; chIndex++)
            {
                uint scopeChannel = channelMappings[chIndex].SisChannel;

                ChannelProperties ch =
                Channels.FirstOrDefault(x => ((x != null) ? (x.SisChannel == scopeChannel) : (false)));
                if (ch != null)
                {
                    changes |= ch.ApplyTo(renderSettings.GetChannels()[chIndex]);
                }
            }

            return changes;
        }

        /// <summary>
        /// Restores the bookmark into the whole viewer: clipping region, engine model, render-mode
        /// adapter, lighting adapter, object view settings and clipping-plane adapters, in that
        /// order.
        /// </summary>
        public EveModelChanges ApplyTo(EveViewerModel viewModel)
        {
            EveModel model = viewModel.InternalModel;

            EveModelChanges changes = EveModelChanges.RenderParameterChanged;

            // An empty stored region means the bookmark was taken unclipped, so the current full
            // scope is used instead.
            ClippingRegion region = ClippingRegion.IsEmpty ? new ClippingRegion(viewModel.getScope()) : ClippingRegion;
            if (viewModel.ClippingRegion != region)
            {
                viewModel.ClippingRegion = region;
            }

            ChannelMapping[] channelMappings = viewModel.DataReader.GetChannelMapping();
            changes |= ApplyTo(model, channelMappings);

            // This runs after ApplyTo(model), so the adapter receives the mode as it stands after
            // any licence downgrade.
            viewModel.GetAdapter<RenderSettingsModel>().RenderMode = ConvertOldRenderModeInfo(model.RenderSettings.RenderMode, model.RenderSettings.VolumetricEnhancementMode);

            LightingSettingsModel lightingModel = viewModel.GetAdapter<LightingSettingsModel>();
            if (Lighting != null)
            {
                // Lighting is applied twice in total: to the engine model inside ApplyTo(model),
                // and here to the lighting adapter.
                changes |= Lighting.ApplyTo(lightingModel);
            }

            ObjectProperties.ApplyObjectViewSettings(viewModel);

            RefreshClippingPlanes(viewModel, Slice1, Slice2, Slice3);

            return changes;
        }

        /// <summary>
        /// Maps the engine render mode and enhancement mode to the viewer's mode. For example,
        /// Volumetric with TRANSPARENCY_MIP becomes Transparency, Volumetric with any other
        /// enhancement becomes Volumetric, and None stays None. MaximumIntensityProjection and any
        /// unlisted mode become Mip.
        /// </summary>
        private RenderModeInfo ConvertOldRenderModeInfo(RenderMode renderMode, VolumetricEnhancementMode volumeRenderType)
        {
            switch (renderMode)
            {
                case RenderMode.None:
                    return RenderModeInfo.None;
                case RenderMode.Volumetric:
                    return volumeRenderType == VolumetricEnhancementMode.TRANSPARENCY_MIP 
                        ? RenderModeInfo.Transparency
                        : RenderModeInfo.Volumetric;
                case RenderMode.MaximumIntensityProjection:
                    return RenderModeInfo.Mip;
                default:
                    return RenderModeInfo.Mip;
            }
        }

        /// <summary>
        /// Static and based on IAdaptable, so it can refresh the three plane adapters from any
        /// slice settings, not only a bookmark's.
        /// </summary>
        public static void RefreshClippingPlanes(IAdaptable adaptable, SliceProperties slice1, SliceProperties slice2, SliceProperties slice3)
        {
            var clippingModel = adaptable.GetAdapter<ClippingSettingsModel>();
            ApplySettingsToModel(clippingModel.PlaneXY, slice1);
            ApplySettingsToModel(clippingModel.PlaneXZ, slice2);
            ApplySettingsToModel(clippingModel.PlaneYZ, slice3);
        }

        private static void ApplySettingsToModel(ClippingPlaneModel planeModel, SliceProperties sliceSettings)
        {
            // All property changes are bracketed by BeginUpdate and EndUpdate so the plane model
            // receives them as one update.
            planeModel.BeginUpdate();
            planeModel.IsEnabled = sliceSettings.Enabled;
            planeModel.IsClippingData = sliceSettings.ApplyClippingToVolumeRendering;
            planeModel.IsClippingObjects = sliceSettings.ApplyClippingToGeometryRendering;
            planeModel.Color = new Color3(sliceSettings.Color.X, sliceSettings.Color.Y, sliceSettings.Color.Z);
            planeModel.IsBackClipped = sliceSettings.ClipCounterNormal;
            planeModel.IsFrontClipped = sliceSettings.ClipNormal;
            planeModel.IsOutlineVisible = sliceSettings.OutlineVisible;
            // Converts between the two enums by name. If SliceRenderMode has no member with that
            // name, the plane falls back to None.
            planeModel.RenderMode = Enum.TryParse(sliceSettings.RenderMode.ToString(), out SliceRenderMode renderMode) ? renderMode : SliceRenderMode.None;
            planeModel.SetTransform(sliceSettings.Angle1, sliceSettings.Angle2, sliceSettings.Position);
            planeModel.EndUpdate();
        }

        public void RefreshThumbnail(EveViewerModel viewmodel, System.Drawing.Size size)
        {
            // Online rendering is suspended while the thumbnail is rendered, and resumed
            // afterwards with false.
            viewmodel.Controller.SuspendOnlineRendering();

            // The rendered bitmap is disposed after encoding, because SetThumbnail keeps only the
            // PNG bytes.
            using (Bitmap img = viewmodel.Controller.CreateThumbnail(size))
            {
                SetThumbnail(img);
            }

            viewmodel.Controller.ResumeOnlineRendering(false);
        }

        /// <summary>
        /// Decodes ThumbnailData into a new Bitmap owned by the caller. It returns null for
        /// missing, empty or undecodable data. The decoded image is copied because a GDI+ Bitmap
        /// built from a stream needs that stream to stay open, while this stream is disposed on
        /// return.
        /// </summary>
        public Bitmap CreateThumbnail()
        {
            if (ThumbnailData == null || ThumbnailData.Length == 0)
            {
                return null;
            }
            try
            {
                using (MemoryStream stream = new MemoryStream(ThumbnailData))
                {
                    using (Bitmap decoded = new Bitmap(stream))
                    {
                        Bitmap bmp = new Bitmap(decoded);
                        return bmp;
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Stores the image as PNG bytes. A null image clears the thumbnail, and an encoding
        /// failure leaves ThumbnailData null rather than throwing.
        /// </summary>
        public void SetThumbnail(Image image)
        {
            if (image == null)
            {
                ThumbnailData = null;
                return;
            }
            try
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    image.Save(stream, ImageFormat.Png);
                    ThumbnailData = stream.ToArray();
                }
            }
            catch
            {
                ThumbnailData = null;
            }
        }

        /// <summary>
        /// Sets the geometry clip state from the three slices inside a batch update and always
        /// reports GeometryChanged.
        /// </summary>
        private static EveModelChanges ApplyTo(SceneGeometry sceneGeometry, SliceProperties slice1, SliceProperties slice2, SliceProperties slice3)
        {
            sceneGeometry.RunBatchUpdate(geo =>
            {
                geo.ClipState = new GeometryClipState { ClipOnPlane1 = slice1.ApplyClippingToGeometryRendering, ClipOnPlane2 = slice2.ApplyClippingToGeometryRendering, ClipOnPlane3 = slice3.ApplyClippingToGeometryRendering };
            });
            return EveModelChanges.GeometryChanged;
        }
    }
}
