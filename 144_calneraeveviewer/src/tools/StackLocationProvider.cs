/*
 * Turns a point in the renderer viewport into a location in the volume. One path samples along the
 * view ray for each visible channel and finds the first run above a per-channel threshold taken
 * from the opacity curve. It returns the seed with the lowest sample index across channels. The
 * other path computes a data hit and a geometry hit, each as a render-space position with a
 * distance in W, and ChooseValue picks one according to the requested strategy. Picking-buffer
 * lookups search a small block of nearby pixels when the exact pixel has no valid hit.
 */
using calnera.browser;
using calnera.eve;
using calnera.eve.Rendering;
using calnera.ImageAbstraction;
using calnera.eveviewer.core;
using calnera.eveviewer.OpacityHandling;
using calnera.eveviewer.viewer;
using SharpDX;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Point = System.Drawing.Point;

namespace calnera.eveviewer.tools
{
    /// <summary>
    /// Finds data locations(XYZ) based on a click location in the renderer viewport.
    /// </summary>
    [Obsolete("Use calnera.eve.DataLocationService instead.")]
    internal class StackLocationProvider
    {
        #region Fields //

        private readonly EveViewerModel m_viewerModel;

        #endregion

        #region Constructors //

        public StackLocationProvider(EveViewerModel viewModel)
        {
            m_viewerModel = viewModel;
        } 

        #endregion

        #region Methods //

        /// <summary>
        /// Builds the inputs the overload needs: one shared sample count, the visible channels in
        /// ascending order, and a threshold for each channel.
        /// </summary>
        public PickingSample? FindSeedLocation(Point clickLocation)
        {
            int sampleCount = CalculateSampleCount();

            var channels = new SortedSet<uint>(m_viewerModel.getVisibleChannels());

            var minimums = CalculateMinimums(clickLocation, channels);

            return FindSeedLocation(clickLocation, channels, minimums, sampleCount, out _, out _);
        }

        public PickingSample? FindSeedLocation(Point clickLocation, SortedSet<uint> channels, Dictionary<uint, float> minimums, int sampleCount, out int sampleIndex, out int channelId)
        {
            List<ExtendedPickingSample> seedPoints = new List<ExtendedPickingSample>();

            foreach (var channel in channels)
            {
                int sisChannel = (int)channel;
                int eveChannel = m_viewerModel.DataReader.GetChannelMapping().FirstOrDefault(c => c.SisChannel == sisChannel).EveChannel;

                PickingSample[] pickingSample = m_viewerModel.Controller.PickLocation(m_viewerModel.DataReader.VolumeInstance, clickLocation, sampleCount, eveChannel);

                // The last sample never starts a run.
                for (int i = 0; i < pickingSample.Length - 1; i++)
                {
                    // A run starts at the first sample that is positive and at least the
                    // threshold. minimums must hold every channel in channels, or the indexer
                    // throws KeyNotFoundException.
                    if (pickingSample[i].Intensity > 0.0f && pickingSample[i].Intensity >= minimums[channel])
                    {
                        float intensity = pickingSample[i].Intensity;

                        int j = i;

                        // j advances to the first sample not above the threshold, or to the last
                        // sample.
                        while (intensity > minimums[channel] && j < pickingSample.Length - 1)
                        {
                            j++;
                            intensity = pickingSample[j].Intensity;
                        }

                        // The seed is the middle of the run. For example, samples 10 to 14 above
                        // the threshold with sample 15 below give i=10, j=15 and index 12.
                        int selectedSampleIndex = (i + j) / 2;

                        seedPoints.Add(new ExtendedPickingSample()
                        {
                            PickingSample = pickingSample[selectedSampleIndex],
                            SampleIndex = selectedSampleIndex,
                            Channel = sisChannel
                        });

                        // Only the first run of each channel is used.
                        break;
                    }
                }
            }

            if (seedPoints.Count == 0)
            {
                // Both out values are -1 when no channel has a run.
                sampleIndex = -1;
                channelId = -1;
                return null;
            }

            // Takes the lowest sample index across channels. OrderBy is stable, so ties go to the
            // lower channel number, since the set iterates in ascending order.
            seedPoints = seedPoints.OrderBy(s => s.SampleIndex).ToList();
            sampleIndex = seedPoints[0].SampleIndex;
            channelId = seedPoints[0].Channel;
            return seedPoints[0].PickingSample;
        }

        /// <summary>
        /// The largest of width, height and plane count: 512×256 with 100 planes gives 512.
        /// </summary>
        public int CalculateSampleCount()
        {
            PixelBounds pixelBounds = m_viewerModel.getScope().Bounds;
            return (int)Math.Max(Math.Max(pixelBounds.SizeX, pixelBounds.SizeY), (long)m_viewerModel.getPlaneCount());
        }

        public Dictionary<uint, float> CalculateMinimums(Point loc, SortedSet<uint> channels)
        {
            Dictionary<uint, float> thresholds = new Dictionary<uint, float>(channels.Count);

            foreach (var channel in channels)
            {
                int sampleCount = CalculateSampleCount();
                int sisChannel = (int)channel;
                var eveChannel = m_viewerModel.DataReader.GetChannelMapping().FirstOrDefault(c => c.SisChannel == sisChannel).EveChannel;
                var sample = m_viewerModel.Controller.PickLocation(m_viewerModel.DataReader.VolumeInstance, loc, sampleCount, eveChannel);

                // Channels with no samples get no entry.
                if (sample.Length == 0) { continue; }

                var max = sample.Max(s => s.Intensity);
                // Needs at least two opacity points, or the index throws. The ITF is cast with as,
                // so a different ITF type gives a NullReferenceException.
                var normalizedX = (m_viewerModel.InternalModel.RenderSettings.GetChannels()[(int)channel].ITF as EveItf).NormalizedOpacityPoints;
                // The threshold lies 10% of the way from the first to the second opacity point's
                // X, capped at 0.99 and at the ray's maximum. For example, X values 0.2 and 0.6
                // give 0.24, and a ray maximum of 0.1 lowers it to 0.1. Because of the cap, the
                // brightest sample always passes the >= test in FindSeedLocation.
                float min = Math.Min(0.99f, normalizedX[0].X + (normalizedX[1].X - normalizedX[0].X) * 0.1f);

                thresholds.Add(channel, Math.Min(max, min));
            }

            return thresholds;
        }

        #region Public Methods //

        internal Vector3? GetFocusPointFast(Point location, ImageDataLocationStrategy strategy)
        {
            // Both candidates come from the controller's picking buffer.
            var dataFocus = GetFocusPointRenderspaceFast(location, pr => pr.IsDataDropValid, pr => pr.DataPosInStack);
            var geoFocus = GetFocusPointRenderspaceFast(location, pr => pr.IsGeoDropValid, pr => pr.GeoPosInStack);
            return ChooseValue(dataFocus, geoFocus, false, strategy);
        }

        internal Vector3? GetFocusPoint(Point location, ImageDataLocationStrategy strategy)
        {
            // The data candidate comes from the data location service, which can report a fallback
            // value. The geometry candidate comes from the picking buffer.
            Vector4? dataFocus = GetDataFocusPointRenderspace(location, out bool isDataFocusFallback);
            Vector4? geoFocus = GetFocusPointRenderspaceFast(location, pr => pr.IsGeoDropValid, pr => pr.GeoPosInStack);
            return ChooseValue(dataFocus, geoFocus, isDataFocusFallback, strategy);
        }

        private Vector3? ChooseValue(Vector4? dataFocus, Vector4? geoFocus, bool isDataFocusFallback, ImageDataLocationStrategy strategy)
        {
            switch (strategy)
            {
                // Prefers a data hit that is not a fallback, then geometry, then a fallback data
                // hit.
                case ImageDataLocationStrategy.SeparateByLike:
                    if (dataFocus.HasValue && !isDataFocusFallback)
                    {
                        return (Vector3)dataFocus.Value;
                    }
                    else if (geoFocus.HasValue)
                    {
                        return (Vector3)geoFocus.Value;
                    }
                    else if (dataFocus.HasValue)
                    {
                        return (Vector3)dataFocus.Value;
                    }
                    return null;
                // Takes geometry first and data otherwise, ignoring the fallback flag.
                case ImageDataLocationStrategy.SeparateGeoThenData:
                    if (geoFocus.HasValue)
                    {
                        return (Vector3)geoFocus.Value;
                    }
                    else if (dataFocus.HasValue)
                    {
                        return (Vector3)dataFocus.Value;
                    }
                    return null;
                // With both hits, geometry wins when it is nearer (smaller W) or when the data hit
                // is a fallback, and equal W goes to data. The casts drop W.
                case ImageDataLocationStrategy.PreferClosest:
                default:
                    if (geoFocus.HasValue && dataFocus.HasValue)
                    {
                        if (geoFocus.Value.W < dataFocus.Value.W || isDataFocusFallback)
                        {
                            return (Vector3)geoFocus.Value;
                        }
                        else
                        {
                            return (Vector3)dataFocus.Value;
                        }
                    }
                    else if (geoFocus.HasValue)
                    {
                        return (Vector3)geoFocus.Value;
                    }
                    else if (dataFocus.HasValue)
                    {
                        return (Vector3)dataFocus.Value;
                    }
                    return null;
            }
        }

        /// <summary>
        /// Returns null in maximum intensity projection mode. The result is in stack coordinates
        /// (normalized location times volume size), not render space, and carries no distance.
        /// </summary>
        public Vector3? GetDataFocusPoint(Point location, out bool isDataFocusFallback)
        {
            isDataFocusFallback = false;
            if (m_viewerModel.EveRenderMode == calnera.eve.RenderMode.MaximumIntensityProjection) { return null; }

            var scaleFac = new Vector3(m_viewerModel.DataReader.VolumeProperties.SizeX, m_viewerModel.DataReader.VolumeProperties.SizeY, m_viewerModel.DataReader.VolumeProperties.SizeZ);
            var value = m_viewerModel.EveCore.DataLocationService.FindClosestValue(m_viewerModel.CurrentVolumeInstance, location, 0.05f);
            if (value != null)
            {
                var p = value.Value;
                Vector3 posInStack = p.PickingSample.Location * scaleFac;
                isDataFocusFallback = value.Value.IsFallbackValue;
                return posInStack;
            }
            return null;
        }

        /// <summary>
        /// getValidInfo and getPickingInfo choose between the data fields and the geometry fields
        /// of the same picking result.
        /// </summary>
        private Vector4? GetFocusPointRenderspaceFast(Point location, Func<PickingResult, bool> getValidInfo, Func<PickingResult, Vector3> getPickingInfo)
        {
            var scaleFac = new Vector3(m_viewerModel.DataReader.VolumeProperties.SizeX, m_viewerModel.DataReader.VolumeProperties.SizeY, m_viewerModel.DataReader.VolumeProperties.SizeZ);
            var pickingInfo = m_viewerModel.Controller.getPickingInfo(location.X, location.Y);
            if (!getValidInfo(pickingInfo))
            {
                // Searches a 13×13 block of offsets from -6 to 6 around the pixel, column by
                // column, and leaves both loops at the first valid result.
                int range = 6;
                for (int i = -range; i <= range; i++)
                {
                    for (int j = -range; j <= range; j++)
                    {
                        pickingInfo = m_viewerModel.Controller.getPickingInfo(location.X + i, location.Y + j);
                        if (getValidInfo(pickingInfo))
                        {
                            break;
                        }
                    }
                    if (getValidInfo(pickingInfo))
                    {
                        break;
                    }
                }
            }
            // If nothing in the block is valid, the result is null.
            var res = getValidInfo(pickingInfo) ? (Vector3?)getPickingInfo(pickingInfo) : null;
            if (res != null)
            {
                // Scales a normalized position to voxels, then converts it to render space. For
                // example, (0.5, 0.25, 1) in a 512×512×64 volume gives (256, 128, 64).
                Vector3 posInStack = res.Value * scaleFac;
                var p = m_viewerModel.Controller.StackToRender(m_viewerModel.CurrentVolumeInstance, posInStack, false);
                // W is the geometry distance even when a data position was picked.
                return new Vector4(p, pickingInfo.GeoDistance);
            }
            return null;
        }

        private Vector4? GetDataFocusPointRenderspace(Point location, out bool isDataFocusFallback)
        {
            isDataFocusFallback = false;
            RenderSettingsModel settings = m_viewerModel.GetAdapter<RenderSettingsModel>();
            // Returns null when rendering is off or the scene has no volume instance.
            if (settings.RenderMode == calnera.eveviewer.viewer.RenderMode.None || m_viewerModel.InternalModel.SceneData.VolumeInstances.Count <= 0) { return null; }

            var volumeInstance = m_viewerModel.InternalModel.SceneData.VolumeInstances.First();
            var scaleFac = new Vector3(m_viewerModel.DataReader.VolumeProperties.SizeX, m_viewerModel.DataReader.VolumeProperties.SizeY, m_viewerModel.DataReader.VolumeProperties.SizeZ);
            calnera.eve.ExtendedPickingSample? value = null;
            // MIP mode searches for the maximum along the ray, and other modes search for the
            // closest value.
            if (settings.RenderMode == calnera.eveviewer.viewer.RenderMode.Mip)
            {
                value = m_viewerModel.EveCore.DataLocationService.FindMaximumValue(volumeInstance, location, 0.05f);
            }
            else
            {
                value = m_viewerModel.EveCore.DataLocationService.FindClosestValue(volumeInstance, location, 0.05f);
            }
            if (value != null)
            {
                var p = value.Value;
                Vector3 posInStack = p.PickingSample.Location * scaleFac;
                var posInRender = m_viewerModel.Controller.StackToRender(m_viewerModel.CurrentVolumeInstance, posInStack, false);
                isDataFocusFallback = value.Value.IsFallbackValue;
                p = value.Value;
                // W carries the sample's distance from the camera, which ChooseValue compares with
                // the geometry W.
                return new Vector4(posInRender, p.PickingSample.DistanceFromCamera);
            }
            return null;
        }

        #endregion

        #endregion
    }
}
