/*
 * Adapts one five-dimensional image into a volume source for the Eve renderer. It keeps a table
 * that maps renderer (Eve) channel indices to image channel numbers, and restricts what the
 * renderer sees to a clipping region and an optional object mask. SetData, RunDataUpdate, SetRoi,
 * SetVisibleChannels and RemoveChannels each deactivate the model through Cleanup, possibly after
 * saving per-channel settings. Most of them then call UpdateEveModel, which sets the volume
 * extents from m_roi, reinitialises and reactivates the model, and has InitChannels build
 * intensity ranges, opacity transfer functions and names, restoring saved settings matched by
 * image channel. The renderer then pulls pixels through the Read overrides, which map the Eve
 * channel and let ReadDataCore shift plane and region into image coordinates, read through
 * LodDocument and apply the mask.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using SharpDX;
using calnera.browser;
using calnera.eveviewer.bookmarks;
using calnera.eveviewer.geometry.Objects;
using calnera.eve;
using calnera.eve.model;
using calnera.eve.support;
using calnera.eveviewer.OpacityHandling;
using calnera.ImageAbstraction;
using imagecore.interop;
using Microsoft.Extensions.Logging;
using Rectangle = System.Drawing.Rectangle;

namespace calnera.eveviewer.core
{
    internal class SisDataReader : VolumeSourceBase
    {
        #region private members

        /// <summary>
        /// Null until SetData supplies an image; the read methods, intensity queries, GetPixelType
        /// and fillItfBuffer treat null as no data and return early, zero or F0.
        /// </summary>
        private IImage5D m_image;
        private EveModel m_model;
        /// <summary>
        /// Performs the scaled channel reads; its Document is replaced on every SetData.
        /// </summary>
        private LodDocument m_lodDocument = new LodDocument();
        /// <summary>
        /// Each entry pairs an Eve channel index with an image channel number and a visibility
        /// flag; the Read and intensity methods index this array by Eve channel position.
        /// </summary>
        private ChannelMapping[] m_channels = Array.Empty<ChannelMapping>();
        private bool m_useLod;
        /// <summary>
        /// Passed unchanged to InitializeDataModel together with m_useLod on every rebuild; -1 is
        /// the constructor default.
        /// </summary>
        private int m_lodLevelOverride;
        /// <summary>
        /// Null whenever no object clipping is active; ReadDataCore masks planes only when it is
        /// set.
        /// </summary>
        private ObjectClippingMask m_objectClippingMask;
        /// <summary>
        /// Sub-volume in image coordinates; it sets the volume extents in UpdateEveModel and the
        /// offsets ReadDataCore adds to plane and region.
        /// </summary>
        private ClippingRegion m_roi;

        #endregion private members

        /// <summary>
        /// Rejects a null model. No image is attached until SetData, and reads start with
        /// nearest-neighbour interpolation, which is passed to every LodDocument read.
        /// </summary>
        public SisDataReader(EveModel model, bool useLod, int lodLevelOverride = -1)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }
            m_model = model;
            m_image = null;
            m_useLod = useLod;
            m_lodLevelOverride = lodLevelOverride;
            Interpolation = Interpolation.NearestNeighbor;
        }

        #region properties

        public ClippingRegion ROI { get => m_roi; }
        public IImage5D Scope { get => m_image; }
        public Interpolation Interpolation { get; set; }
        public bool UseDynamicLod { get => m_useLod; }
        public VolumeInstance VolumeInstance { get; private set; }

        #endregion properties

        #region public member functions

        /// <summary>
        /// Saves the current channel settings before Cleanup and before m_channels is replaced,
        /// because GetChannelProperties maps render channels through the old mapping table.
        /// </summary>
        public void SetData(EveViewerModel viewModel, Document document, IImage5D image, int frame, uint[] sisChannels, bool keepChannelSettings,
                            ClippingRegion? roi = null, ObjectClippingInfo clipping = null)
        {
            ChannelProperties[] chProps = null;
            // Any failure while saving leaves chProps null, which later falls back to default
            // channel settings.
            if (keepChannelSettings)
            {
                try
                {
                    chProps = GetChannelProperties();
                }
                catch
                {
                    // ignored
                }
            }
            // only cleanup if channel settings should be completely recreated
            // GUI does not partially update, e.g. when channels are added / removed
            Cleanup();

            if (!keepChannelSettings)
            {
                // trigger updates in the GUI (channels have changed)
                m_model.RaiseModelChanges(EveModelChanges.ChannelSettings | EveModelChanges.ChannelModelAdd);
            }
            m_lodDocument.Document = document;
            m_image = image;
            // With no image the model stays inactive after Cleanup, and m_roi and m_channels keep
            // their previous values.
            if (m_image == null)
            {
                return;
            }

            // SetObjectMask computes m_roi from the mask, so it runs before the ROI is chosen: an
            // explicit roi wins, otherwise the mask's region is kept when clipping is given,
            // otherwise the whole image is used.
            if (clipping != null)
            {
                SetObjectMask(viewModel, clipping);
            }

            // in case roi is already defined in scope canvas coordinates 
            // otherwise this is just a workaround because we currently always expect the data source to deliver scaled data
            // which isn´t true anymore for the OME datasource because there we read lod independent unscaled data
            m_roi = roi ?? (clipping != null ? m_roi : new ClippingRegion(m_image));

            // Builds the mapping in request order, so sisChannels {3, 5} gives Eve channel 0
            // reading image channel 3 and Eve channel 1 reading image channel 5.
            m_channels = new ChannelMapping[sisChannels.Length];
            for (var c = 0; c < m_channels.Length; c++)
            {
                m_channels[c] = new ChannelMapping(c, sisChannels[c]);
            }

            // InitChannels matches saved settings by image channel number, so a channel that
            // survives a reload keeps its settings even if its Eve index changed; false keeps the
            // current slices.
            if (keepChannelSettings && (chProps != null))
            {
                UpdateEveModel(frame, false, chProps);   // keep old channel settings
            }
            else
            {
                UpdateEveModel(frame, true, null);            // reset channel settings to defaults
            }
        }

        /// <summary>
        /// Rebuilds the model with the same channels and settings; the null frame keeps the model's
        /// current frame, and slices are reset.
        /// </summary>
        public void RunDataUpdate()
        {
            var channelProperties = GetChannelProperties();
            Cleanup();
            UpdateEveModel(null, true, channelProperties);
        }

        /// <summary>
        /// The new region takes effect through a full rebuild, because the volume extents are
        /// derived from m_roi in UpdateEveModel.
        /// </summary>
        public void SetRoi(ClippingRegion clippingRegion)
        {
            m_roi = clippingRegion;
            RunDataUpdate();
        }

        /// <summary>
        /// An empty or missing object list removes the mask and resets the ROI to the whole image.
        /// Otherwise the mask is built from an object store that is disposed right after
        /// construction, and its region becomes m_roi. A region that is empty along any axis also
        /// drops the mask.
        /// </summary>
        public void SetObjectMask(EveViewerModel viewModel, ObjectClippingInfo clipping)
        {
            if (clipping == null || clipping.ObjectIds == null || clipping.ObjectIds.Length == 0)
            {
                m_objectClippingMask = null;
                m_roi = new ClippingRegion(m_image);
                return;
            }

            using (var store = viewModel.ObjectHandler.ObjectProvider.GetObjectStore())
            {
                m_objectClippingMask = new ObjectClippingMask(store, m_image, clipping);
            }
            var roi = m_objectClippingMask.GetRoi(2);
            m_roi = roi;

            if (roi.SizeX == 0 || roi.SizeY == 0 || roi.SizeZ == 0)
            {
                m_objectClippingMask = null;
                m_roi = new ClippingRegion(m_image);
            }
        }

        /// <summary>
        /// Converts a normalised position inside the clipped stack to a normalised position in the
        /// full stack: (roiOrigin - stackOrigin) / stackSize + pos * roiSize / stackSize. For
        /// example, stack X 0 size 100, ROI X 20 size 50, pos 0.5 gives 0.2 + 0.25 = 0.45, which is
        /// voxel 45 = 20 + 25.
        /// </summary>
        internal Vector3 RemoveRoiClipping(Vector3 dataPosInClippedStack)
        {
            var stackBounds = m_image.Bounds;
            var originalStacksize = new Vector3(stackBounds.SizeX, stackBounds.SizeY, stackBounds.SizeZ);
            var scaledRoisize = new Vector3(m_roi.SizeX, m_roi.SizeY, m_roi.SizeZ);

            return VectorEx.ScaleVector(new Vector3(
                    (float)(m_roi.X - stackBounds.X),
                    (float)(m_roi.Y - stackBounds.Y),
                    (float)(m_roi.Z - stackBounds.Z)), VectorEx.OneOver(originalStacksize))
                + VectorEx.ScaleVector(dataPosInClippedStack, VectorEx.ScaleVector(scaledRoisize, VectorEx.OneOver(originalStacksize)));
        }

        /// <summary>
        /// Properties are saved before UpdateChannelMappings, which may replace m_channels. If the
        /// mapping was rebuilt the model is reinitialised with the saved settings; otherwise only
        /// visibility flags change in place and a lighter GlobalChannelSettings change is raised.
        /// </summary>
        public void SetVisibleChannels(uint[] sisChannels)
        {
            var properties = GetChannelProperties();

            var update = UpdateChannelMappings(sisChannels);

            // copy channel settings
            var channels = m_model.RenderSettings.GetChannels().ToArray();
            foreach (var channelMapping in m_channels)
            {
                channelMapping.Visible = sisChannels.Contains(channelMapping.SisChannel);
                if (update == false)
                {
                    // Only on the in-place path; after a rebuild, InitChannels copies each
                    // mapping's visibility into its render channel.
                    channels[channelMapping.EveChannel].Visible = channelMapping.Visible;
                }
            }
            if (update)
            {
                Cleanup();
                UpdateEveModel(null, false, properties);
            }
            else
            {
                m_model.RaiseModelChanges(EveModelChanges.GlobalChannelSettings);
            }
        }

        /// <summary>
        /// Only marks the data model inactive; the image, ROI and mapping table are kept, so
        /// callers follow it with UpdateEveModel to show data again.
        /// </summary>
        public void Cleanup()
        {
            m_model.SetDataModelInactive();
        }

        /// <summary>
        /// Handles channels deleted from the document. Deletions in another image, or at or above
        /// every mapped image channel, change nothing.
        /// </summary>
        public void RemoveChannels(DocumentStructureChangedEventArgs args)
        {
            if (ReferenceEquals(args.Image, m_image) == false)
            {
                return;
            }

            if (m_channels.All(x => x.SisChannel < args.Index))
            {
                return;
            }

            // Returns the surviving mappings and, at the same positions, the Eve indices they had
            // before the deletion, so old render settings can be looked up by those indices.
            var (keep, oldEveChannels) = ChannelRemapper.RemapAfterDeletion(m_channels, args.Index, args.Count);

            m_channels = [.. keep.Select(
                (mapping, index) => new ChannelMapping(oldEveChannels[index], mapping.SisChannel)
                {
                    Visible = mapping.Visible
                })];

            var oldSettings = m_model.RenderSettings.GetChannels();
            var properties = new List<ChannelProperties>(keep.Length);
            for (var i = 0; i < keep.Length; i++)
            {
                var eveChannelIndex = oldEveChannels[i];
                // Surviving channels whose old index has no render channel get no saved properties
                // and fall back to defaults in InitChannels.
                if (eveChannelIndex < oldSettings.Count)
                {
                    // Keyed by the surviving mapping's image channel, which is what InitChannels
                    // matches on.
                    properties.Add(new ChannelProperties(oldSettings[eveChannelIndex], keep[i].SisChannel));
                }
            }
            m_channels = keep;
            Cleanup();
            UpdateEveModel(null, false, properties.ToArray());
        }

        public uint[] GetVisibleChannels()
        {
            // Image channel numbers of visible mappings, in mapping order.
            return m_channels.Where(x => x.Visible).Select(x => x.SisChannel).ToArray();
        }

        public ChannelMapping[] GetChannelMapping()
        {
            // New array, but the mapping objects are shared with this reader; CopyChannelMapping
            // below clones each entry instead.
            return m_channels.ToArray();
        }

        public ChannelMapping[] CopyChannelMapping()
        {
            return [.. m_channels.Select(cm => (ChannelMapping)cm.Clone())];
        }

        public uint? GetSisChannel(int eveChannel)
        {
            // First mapping with that Eve channel, or null if there is none.
            return m_channels.FirstOrDefault(x => x.EveChannel == eveChannel)?.SisChannel;
        }

        public int? GetEveChannel(int sisChannel)
        {
            return m_channels.FirstOrDefault(x => x.SisChannel == sisChannel)?.EveChannel;
        }

        #endregion public member functions

        /// <summary>
        /// Rebuilds the table only when the request contains an image channel that is not mapped
        /// yet. For example, with {1, 2, 3} mapped, {1, 3} returns false and keeps the table; {1,
        /// 4} returns true with Eve 0 reading image 1 and Eve 1 reading image 4.
        /// </summary>
        private bool UpdateChannelMappings(uint[] sisChannels)
        {
            // if there are channels in cache which are not part of the actual dataset (e.g. copied bookmarks)
            var existingSisChannels = m_channels.Select(x => x.SisChannel);
            var difference = sisChannels.Except(existingSisChannels).Any();
            if (difference)   // needs update
            {
                m_channels = new ChannelMapping[sisChannels.Length];
                for (var c = 0; c < m_channels.Length; c++)
                {
                    m_channels[c] = new ChannelMapping(c, sisChannels[c]);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns null when no render channels exist or when any lookup throws, such as an Eve
        /// index beyond the render channels; callers treat null as nothing to restore.
        /// </summary>
        private ChannelProperties[] GetChannelProperties()
        {
            try
            {
                if (m_channels != null && m_model.RenderSettings.GetChannels().Count > 0)
                {
                    return m_channels.Select(x => new ChannelProperties(m_model.RenderSettings.GetChannels()[x.EveChannel], x.SisChannel)).ToArray();
                }
            }
            catch
            {
                // ignored
            }

            return null;
        }

        /// <summary>
        /// Does nothing without an image, leaving the model inactive. Volume properties and pixel
        /// size are set before InitializeDataModel receives this source, channels are set up after
        /// it because render channels come from the model, and activation comes last.
        /// </summary>
        private void UpdateEveModel(int? frame, bool resetSlices, ChannelProperties[] channelProperties = null)
        {
            var eveModel = m_model;
            var image = m_image;
            frame ??= eveModel.RenderSettings.CurrentFrame;

            if (image != null)
            {
                // Extents come from the ROI, so the renderer sees only the clipped region; the
                // channel count is the mapping count, and the time extent is the full image's.
                VolumeProperties = new VolumeProperties(m_roi.X, m_roi.Y, m_roi.Z, m_roi.SizeX, m_roi.SizeY, m_roi.SizeZ, m_channels.Length, image.Bounds.SizeT);
                VolumeInstance = new VolumeInstance(VolumeSourceId);

                var scale = image.PixelSize;
                PixelSize = new Vector3((float)scale.X, (float)scale.Y, (float)scale.Z);

                eveModel.InitializeDataModel(this, null, resetSlices, m_useLod, m_lodLevelOverride);
                eveModel.SceneData.AddVolumeInstance(VolumeInstance);

                // Every rebuild resets the custom clipping box to the full unit cube and disables
                // it.
                eveModel.RenderSettings.CustomClippingBox.Lower = new Vector3(0);
                eveModel.RenderSettings.CustomClippingBox.Upper = new Vector3(1);
                eveModel.RenderSettings.CustomClippingBox.CustomClippingActive = false;

                eveModel.RenderSettings.CurrentFrame = frame.GetValueOrDefault();

                InitChannels(channelProperties);
                eveModel.SetDataModelActive();
            }
        }

        /// <summary>
        /// Drops mappings whose Eve index has no render channel, so the loop below can index the
        /// channels safely.
        /// </summary>
        private void InitChannels(ChannelProperties[] channelProperties)
        {
            var eveModel = m_model;
            var channels = eveModel.RenderSettings.GetChannels();

            // check for inconsistent channel mapping
            var eveChannelCount = channels.Count;
            m_channels = [.. m_channels.Where(ch => ch.EveChannel >= 0 && ch.EveChannel < eveChannelCount)];

            GetPixelType();

            foreach (var mapping in m_channels)
            {
                var ch = channels[mapping.EveChannel];

                // intensity range has to be set after GetPixelType was called.
                ch.MinIntensity = (float)GetGlobalMinIntensityValue(mapping.EveChannel);
                // The maximum is clamped to at least the minimum; a stored range of 100..50
                // becomes 100..100.
                ch.MaxIntensity = Math.Max(ch.MinIntensity, (float)GetGlobalMaxIntensityValue(mapping.EveChannel));

                // assign opacity lut
                var itf = new EveItf(this, mapping.EveChannel);
                // Any render mode not listed below uses ThresholdMIP, as does volumetric mode with
                // an enhancement mode other than the two handled.
                var presets = AtfPresets.ThresholdMIP;
                switch (eveModel.RenderSettings.RenderMode)
                {
                    case RenderMode.Mip:
                        presets = AtfPresets.ThresholdMIP;
                        break;

                    case RenderMode.Volumetric:
                        if (eveModel.RenderSettings.VolumetricEnhancementMode == VolumetricEnhancementMode.NoEnhancement)
                        {
                            presets = AtfPresets.ThresholdVOL;
                        }
                        else if (eveModel.RenderSettings.VolumetricEnhancementMode == VolumetricEnhancementMode.EnhanceLowlights)
                        {
                            presets = AtfPresets.ThresholdEM;
                        }
                        break;
                }
                itf.NormalizedOpacityPoints = presets;
                ch.CtfMapping = CtfMapping.Linear;

                // The function is built only after its opacity points are assigned.
                itf.buildITF();

                ch.Name = ChannelLabelProvider.GetLabel(m_image, (int)mapping.SisChannel);
                ch.Visible = mapping.Visible;
                ch.ITF = itf;

                // Saved settings are applied after the defaults above, so restored values win over
                // them.
                if (channelProperties != null)   // either from opening file (documentHasChanged) or whilst updating channels
                {
                    var restoreProperties = channelProperties.FirstOrDefault(x => x.SisChannel == mapping.SisChannel);
                    if (restoreProperties != null)
                    {
                        restoreProperties.ApplyTo(ch);
                    }
                }
            }
        }

        /// <summary>
        /// Reloads every render channel's intensity range from the image channel settings and
        /// rebuilds its transfer function. It assumes each render channel index also indexes
        /// m_channels and that each ITF is an EveItf; unlike InitChannels, the maximum is not
        /// clamped to the minimum.
        /// </summary>
        public void UpdateChannelColorInformation()
        {
            if (m_model != null)
            {
                var eveModel = m_model;
                // here we set channel info from timelapse copy into current channel info
                for (int eveChannel = 0; eveChannel < eveModel.RenderSettings.GetChannels().Count; eveChannel++)
                {
                    var ch = eveModel.RenderSettings.GetChannels()[eveChannel];
                    ch.MinIntensity = (float)GetGlobalMinIntensityValue(eveChannel);
                    ch.MaxIntensity = (float)GetGlobalMaxIntensityValue(eveChannel);
                    ((EveItf)ch.ITF).buildITF();
                }
            }
        }

        // channel(s)- dependent -> not static
        // used by eveviewer EveDocument (only!) to show gradient in channel settings dialog
        public override double GetGlobalMaxIntensityValue(int eveChannel)
        {
            if (m_image == null)
            {
                return 0;
            }
            // Eve channel position in the table gives the image channel whose RangeMax is
            // returned.
            var sisChannel = (int)m_channels[eveChannel].SisChannel;
            var settings = m_image.GetChannelSettings(sisChannel);
            return settings.RangeMax;
        }

        public override double GetGlobalMinIntensityValue(int eveChannel)
        {
            if (m_image == null)
            {
                return 0;
            }
            // Same lookup as above, returning the channel's RangeMin.
            var sisChannel = (int)m_channels[eveChannel].SisChannel;
            var settings = m_image.GetChannelSettings(sisChannel);
            return settings.RangeMin;
        }

        /// <summary>
        /// Compound pixel types report Rgb, the four listed grey types map directly, and any other
        /// type, or no image, reports F0.
        /// </summary>
        public override EvePixelType GetPixelType()
        {
            if (m_image == null)
            {
                return EvePixelType.F0;
            }
            var ptype = m_image.PixelType;
            var info = ptype.Info();
            if (info.IsCompound)
            {
                return EvePixelType.Rgb;
            }
            switch (ptype)
            {
                case PixelType.Gray8:
                    return EvePixelType.Rgb;
                case PixelType.Gray16:
                    return EvePixelType.I16;
                case PixelType.Gray32Float:
                    return EvePixelType.F32;
                case PixelType.Gray32:
                    return EvePixelType.I32;
            }
            return EvePixelType.F0;
        }

        public override void ReadUInt16(Rectangle scaledBounds, Rectangle region, int frame, int plane, int eveChannel, ushort[] targetBuffer)
        {
            // Each Read override only maps the Eve channel to its image channel and defers to
            // ReadDataCore.
            int sisChannel = (int)m_channels[eveChannel].SisChannel;
            ReadDataCore(scaledBounds, region, frame, plane, sisChannel, targetBuffer);
        }

        public override void ReadUInt8(Rectangle scaledBounds, Rectangle region, int frame, int plane, int eveChannel, byte[] targetBuffer)
        {
            int sisChannel = (int)m_channels[eveChannel].SisChannel;
            ReadDataCore(scaledBounds, region, frame, plane, sisChannel, targetBuffer);
        }

        public override void ReadSingle(Rectangle scaledBounds, Rectangle region, int frame, int plane, int eveChannel, float[] targetBuffer)
        {
            int sisChannel = (int)m_channels[eveChannel].SisChannel;
            ReadDataCore(scaledBounds, region, frame, plane, sisChannel, targetBuffer);
        }

        public override void ReadUInt32(Rectangle scaledBounds, Rectangle region, int frame, int plane, int eveChannel, uint[] targetBuffer)
        {
            int sisChannel = (int)m_channels[eveChannel].SisChannel;
            ReadDataCore(scaledBounds, region, frame, plane, sisChannel, targetBuffer);
        }

        /// <summary>
        /// Returns without touching the buffer when there is no image, the buffer is null, the
        /// frame is out of range, or the plane lies outside the ROI depth or the image's Z range.
        /// </summary>
        private void ReadDataCore(Rectangle scaledRoiSize, Rectangle region, int frame, int plane, int sisChannel, Array targetBuffer)
        {
            var image = m_image;
            if (image == null)
            {
                return;
            }

            if (targetBuffer == null)
            {
                return;
            }
            var clipping = m_roi;

            var stackBounds = image.Bounds;

            if (frame < 0 || frame >= stackBounds.SizeT)
            {
                return;
            }

            if (plane < 0 || plane >= clipping.SizeZ)
            {
                return;
            }

            // Don't 'read' outside of image plane bounds.
            var dataPlane = plane + clipping.Z;
            if (dataPlane < stackBounds.Z || dataPlane >= stackBounds.Z + stackBounds.SizeZ)
            {
                return;
            }
            // Plane indices are relative to the ROI, so plane 3 with ROI Z 10 reads image plane
            // 13.
            plane = dataPlane;

            // transform roi size into desired output size
            var factorx = (double)(scaledRoiSize.Width) / (double)clipping.SizeX;
            var factory = (double)(scaledRoiSize.Height) / (double)clipping.SizeY;

            // transfrom image size into desired output size
            var stackBounds2D = stackBounds.Bounds2D;
            // The whole image is expressed at the same output scale, since the LOD read is
            // addressed in zoomed image coordinates.
            var zoomedScopeBounds = new Rectangle(
                (int)Math.Round(stackBounds2D.X * factorx),
                (int)Math.Round(stackBounds2D.Y * factory),
                (int)Math.Round(stackBounds2D.Width * factorx),
                (int)Math.Round(stackBounds2D.Height * factory)
            );
            // adjust region to fit (origin-based) clipping
            region.X += (int)Math.Round((clipping.X - stackBounds2D.X) * factorx) + zoomedScopeBounds.X;
            region.Y += (int)Math.Round((clipping.Y - stackBounds2D.Y) * factory) + zoomedScopeBounds.Y;

            try
            {
                // Compound pixels are read into a temporary array of the compound type and
                // converted into the byte buffer, so the target is expected to be a byte array on
                // this path.
                if ((image.PixelType.Info() is ICompoundPixelTypeInformation ctypeInfo)) // Color image
                {
                    // Read colors as (U)Int32...
                    var buffer = ctypeInfo.CreateArray(targetBuffer.Length);
                    m_lodDocument.ReadChannelData(image, zoomedScopeBounds, region, buffer, frame, plane, sisChannel, Interpolation);
                    // ...and convert to UInt8 for the Eve library (for now), adjusting the target width accordingly.
                    CompoundToByteConverter.ToUInt8(ctypeInfo, buffer, targetBuffer as byte[]);
                }
                else
                {
                    m_lodDocument.ReadChannelData(image, zoomedScopeBounds, region, targetBuffer, frame, plane, sisChannel, Interpolation);
                }
            }
            catch (Exception ex)
            {
                // Read failures are logged, not rethrown; the buffer may hold partial or old data,
                // and masking below still runs.
                LogManager.GetLogger(typeof(SisDataReader)).Error($"ReadChannelData failed. zoomedScopeBounds={zoomedScopeBounds}, region={region}, frame={frame}, plane={plane}, sisChannel={sisChannel}", ex);
            }

            // The mask is applied after the read, using the same scale factors, the shifted region
            // and the absolute plane.
            var mask = m_objectClippingMask;
            if (mask != null)
            {
                // no scrolling currently possible
                const double translateX = 0;
                const double translateY = 0;

                var transfrom = new ObjectClippingTransform
                {
                    ScaleX = factorx,
                    ScaleY = factory,
                    TranslateX = translateX,
                    TranslateY = translateY
                };

                try
                {
                    var b = new Rectangle(stackBounds2D.X, stackBounds2D.Y, stackBounds2D.Width, stackBounds2D.Height);
                    mask.MaskPlane(image.PixelType, targetBuffer, region, b, frame, plane, transfrom);
                }
                catch (Exception ex)
                {
                    LogManager.GetLogger(typeof(SisDataReader)).Error("Mask Objects failed.", ex);
                }
            }
        }

        /// <summary>
        /// Fills a 256-entry transfer table by passing a ramp of input values through the channel's
        /// display settings. It switches on the component type, so compound images use their
        /// component's ramp; any other type leaves the target untouched.
        /// </summary>
        public void fillItfBuffer(byte[] targetBuffer, int eveChannel)
        {
            if (m_image == null)
            {
                return;
            }

            int sisChannel = (int)m_channels[eveChannel].SisChannel;
            var settings = m_image.GetChannelSettings(sisChannel);
            var ptype = m_image.PixelType.Info().ComponentType;

            // itfBuffer will always have 256 bytes, which will map to color intensities
            switch (ptype)
            {
                // 8 Bit - input range for transfer function is also 8 bits
                case PixelType.Gray8:
                    {
                        // For 8-bit data the ramp is simply every possible value from 0 to 255.
                        var inputBuffer = new byte[256];
                        for (var j = 0; j < 256; j++)
                        {
                            inputBuffer[j] = (byte)j;
                        }
                        settings.Apply(inputBuffer, targetBuffer, RgbMode.Mip);
                        break;
                    }
                // 16 bit - input range is determined by min/max of channel color settings
                case PixelType.Gray16:
                    {
                        // The range is truncated to an integer before dividing by 256; min 0 and
                        // max 1000 give a step of 3.90625, so samples run 0, 3, 7 up to 996.
                        var min = settings.RangeMin;
                        var width = ((int)(settings.RangeMax - min)) / 256f;
                        var inputBuffer = new ushort[256];
                        for (var j = 0; j < inputBuffer.Length; j++)
                        {
                            inputBuffer[j] = (ushort)(min + (j * width));
                        }
                        settings.Apply(inputBuffer, targetBuffer, RgbMode.Mip);
                        break;
                    }
                // 32bit - same as 16 bit
                case PixelType.Gray32Float:
                    {
                        // Same ramp in floating point, with no truncation of the range or the
                        // samples.
                        var min = settings.RangeMin;
                        var width = (float)(settings.RangeMax - min) / 256;
                        var inputBuffer = new float[256];
                        for (var j = 0; j < inputBuffer.Length; j++)
                        {
                            inputBuffer[j] = (float)(min + (j * width));
                        }
                        settings.Apply(inputBuffer, targetBuffer, RgbMode.Mip);
                        break;
                    }
                case PixelType.Gray32:
                    {
                        // Same ramp for unsigned 32-bit values, with each sample converted to
                        // uint.
                        var min = settings.RangeMin;
                        var width = (settings.RangeMax - min) / 256;
                        var inputBuffer = new uint[256];
                        for (var j = 0; j < inputBuffer.Length; j++)
                        {
                            inputBuffer[j] = (uint)(min + (j * width));
                        }
                        settings.Apply(inputBuffer, targetBuffer, RgbMode.Mip);
                        break;
                    }
            }
        }
    }
}
