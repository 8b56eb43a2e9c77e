/*
 * Renders a keyframed storyboard offline into a video file or PNG frame sequence. The caller hands
 * over keyframes, settings and scalebar through InitKeyframes, the model and data reader through
 * InitEveCore, and the object handler through InitObjectHandler. A legend from SetLegend is
 * optional. run creates an offline controller and the ffmpeg-wrapper renderer and works out which
 * frame indices to render. For each quadrant it calls RunMovieExport, which interpolates each
 * frame's state, applies it to the shared model, renders it, optionally downsamples it, stamps a
 * timestamp on it and hands the bitmap to the renderer. Both returns after the controller is
 * created go through CleanupAndFinish.
 */
using calnera.browser;
using calnera.browser.jobs;
using calnera.eve;
using calnera.eve.model;
using calnera.eveviewer.core;
using calnera.eveviewer.geometry;
using calnera.eveviewer.geometry.Objects;
using calnera.eveviewer.highres;
using calnera.eveviewer.preferences;
using calnera.eveviewer.tools;
using calnera.ImageAbstraction;
using ffmpegwrapper;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace calnera.eveviewer.storyboard
{
    internal class MovieExportJob : Job
    {
        EveModel m_model;
        SisDataReader m_reader;
        OfflineObjectHandler m_objectHandler;
        /// <summary>
        /// Created anew by each run call around a hidden control. CleanupAndFinish ends the export
        /// operation started on it.
        /// </summary>
        OfflineEveController m_controller;

        MovieExportSettings m_settings;
        /// <summary>
        /// A copy of the caller's list. run needs at least two entries, and the last entry's
        /// StartTime sets the movie length.
        /// </summary>
        private List<Keyframe> m_keyFrames;
        EveLegend m_legend;
        OfflineScalebar m_scalebar;
        /// <summary>
        /// When set, frames render at the preference supersampling factor times the video size and
        /// are scaled back to the video size before encoding.
        /// </summary>
        bool m_useSuperSampling;

        const int DefaultMbits = 20; // Default bitrate value at 30 fps, use ScaleMBits to get actual bitrate

        public MovieExportJob()
        {
            Name = "Movie Export";
        }

        /// <summary>
        /// Must be called before run, together with InitEveCore and InitObjectHandler. The scalebar
        /// is used without a null check, so it is required.
        /// </summary>
        public void InitKeyframes(IList<Keyframe> keyFrameList, MovieExportSettings settings, OfflineScalebar scalebar, bool useSuperSampling)
        {
            m_keyFrames = keyFrameList.ToList();
            m_settings = settings;
            m_scalebar = scalebar;
            m_useSuperSampling = useSuperSampling;
        }

        public void InitEveCore(EveModel model, SisDataReader reader)
        {
            m_model = model;
            m_reader = reader;
        }

        internal void InitObjectHandler(OfflineObjectHandler objectHandler)
        {
            m_objectHandler = objectHandler;
        }

        internal void SetLegend(EveLegend tl)
        {
            m_legend = tl;
        }

        /// <summary>
        /// Returns Failed without any cleanup when fewer than two keyframes are set, because no
        /// controller exists yet at that point.
        /// </summary>
        public override JobResult run(IProgressMonitor monitor)
        {
            if (m_keyFrames == null || m_keyFrames.Count < 2)
            {
                return JobResult.Failed;
            }

            // The 100x100 size is only the initial control size. The actual render size is set per
            // frame through SetTargetSize.
            Control offlineVisualizationControl = new() { Width = 100, Height = 100 };
            m_controller = new OfflineEveController(m_model, offlineVisualizationControl);
            m_controller.beginOfflineExportOperation(m_settings.BlockCacheSize, handleEnvironmentChanges: true, false);

            // For example, a last keyframe at 10 s with 30 fps gives a frameCount of 300. The int
            // cast drops any fractional frame.
            var totalTime = m_keyFrames[m_keyFrames.Count - 1].StartTime;

            // frame count
            int frameCount = (int)(m_settings.Framerate * totalTime.TotalSeconds);
            var m_interpolation = new KeyFrameInterpolation(m_keyFrames);

            VideoRenderer ffmpegRenderer = new VideoRenderer();
            var settings = new Settings
            {
                Filename = m_settings.Filename,
                FrameCount = (uint)frameCount,
            };

            float superSamplingFactor = EvePreferences.OfflineSupersamplingFactor;
            bool superSamplingBicubic = EvePreferences.OfflineSupersamplingBicubic;

            var videoResolution = GetVideoSize(m_settings.VideoResolution);
            int suWidth = videoResolution.Width;
            int suHeight = videoResolution.Height;

            if (m_useSuperSampling)
            {
                // For example, a factor of 2 on Full HD renders at 3840x2160 and is downsampled to
                // 1920x1080 in RunMovieExport.
                suWidth = (int)(videoResolution.Width * superSamplingFactor);
                suHeight = (int)(videoResolution.Height * superSamplingFactor);
            }

            // The encoder is always configured with the plain video size, never the supersampled
            // one.
            settings.CodecSettings = GetVideoFormat(m_settings.VideoFormat);
            settings.CodecSettings.FrameRate = (uint)m_settings.Framerate;
            settings.CodecSettings.Resolution.Width = videoResolution.Width;
            settings.CodecSettings.Resolution.Height = videoResolution.Height;
            // With the default of 20 at 30 fps, ScaleMBits adds 5, giving 25.
            settings.CodecSettings.Resolution.Bitrate = (uint)ScaleMBits(DefaultMbits, m_settings.Framerate);

            try
            {
                ffmpegRenderer.initializeRendering(settings);
            }
            catch (Exception e)
            {
                var logger = Microsoft.Extensions.Logging.LogManager.GetLogger(typeof(MovieExportJob));
                Microsoft.Extensions.Logging.Log4NetCompatibility.Error(logger, "Export initialization failed: " + e.ToString());
                ffmpegRenderer.Dispose();
                return CleanupAndFinish(JobResult.Failed);
            }

            InitializeGeometry();
            var frameDuration = 1d / m_settings.Framerate;
            var channelMappings = m_reader.GetChannelMapping();

            // Indices run from 0 to frameCount inclusive, so a frameCount of 300 yields 301
            // entries.
            List<int> frameList = Enumerable.Range(0, frameCount + 1).ToList();

            // look for a custom frame list file
            string customFrameFile = Path.GetDirectoryName(m_settings.Filename) + "\\custom_framelist.txt";
            if (File.Exists(customFrameFile))
            {
                var newFrameList = new List<int>();

                try
                {
                    using (var file = new StreamReader(customFrameFile))
                    {
                        var content = file.ReadToEnd();
                        var values = content.Split(',');
                        foreach (var value in values)
                        {
                            if (value.Contains('-'))
                            {
                                string[] split = value.Split('-');
                                if (split.Length == 2)
                                {
                                    var first = int.Parse(split[0]) - 1;
                                    var last = int.Parse(split[1]) - 1;
                                    newFrameList.AddRange(Enumerable.Range(first, last - first + 1));
                                }
                            }
                            else
                            {
                                newFrameList.Add(int.Parse(value) - 1);
                            }
                        }
                    }
                    // The list is replaced only after the whole file parses. Any exception, for
                    // example from an empty entry left by a trailing comma, leaves the default
                    // list in place.
                    frameList = newFrameList;
                }
                catch
                {
                    // ignored
                }
            }

            // The number of decimal digits of the last index, used to zero-pad file names. For
            // example, 300 gives 3, so index 7 becomes "007".
            var digitCount = (int)Math.Floor(Math.Log10(frameList[frameList.Count - 1]) + 1);

            var quadranCountHor = m_settings.QH;
            var quadranCountVer = m_settings.QV;
            // The split counts are written into the shared model's performance settings. Each
            // quadrant gets a full pass over the frame list.
            var quadrantCount = quadranCountHor * quadranCountVer;

            // quadranteneinstellungen(1x1x2x2)
            m_model.RenderSettings.PerformanceSettings.SplitCountHor = quadranCountHor;
            m_model.RenderSettings.PerformanceSettings.SplitCountVert = quadranCountVer;

            m_model.RenderSettings.UI.ShowPrimaryProgress = false;
            m_model.RenderSettings.UI.ShowSecondaryProgress = false;
            m_model.RenderSettings.RenderPath = RenderPath.SERVER_PATHTRACING_RENDERPATH;

            // Passed by ref so the "frame x/y" label keeps counting across all quadrant passes, up
            // to quadrantFrameCount.
            int frameNumber = 1;
            var quadrantFrameCount = frameList.Count * quadrantCount;

            monitor.BeginTask("Initialize rendering...", quadrantFrameCount * quadrantCount);

            JobResult jobResult;
            try
            {
                // Quadrants run with qh in the outer loop. Each pass tags its file names with
                // "Q_qh_qv".
                for (int qh = 0; qh < quadranCountHor; qh++)
                {
                    for (int qv = 0; qv < quadranCountVer; qv++)
                    {
                        var quadrant = "Q_" + qh + "_" + qv;
                        RunMovieExport(monitor, m_interpolation, ffmpegRenderer,
                            m_useSuperSampling, superSamplingBicubic, suWidth, suHeight, frameDuration, channelMappings, frameList, digitCount, ref frameNumber, quadrantFrameCount, quadrant);
                    }
                }

                // Called once after all quadrant passes, including after a cancellation, because a
                // canceled pass just returns early.
                ffmpegRenderer.finalizeRendering();

                // Spherical metadata is added to the written file only for the three 360
                // resolutions, only for non-PNG output and only when not canceled. It runs after
                // finalizeRendering, so it works on the completed file.
                if (m_settings.VideoResolution == VideoResolution.VR_360_2K
                    || m_settings.VideoResolution == VideoResolution.VR_360_6K
                    || m_settings.VideoResolution == VideoResolution.VR_360_4K)
                {
                    if (m_settings.VideoFormat != VideoFormat.PNG && !monitor.IsCanceled)
                    {
                        VideoRenderer.InjectSphericalVideoData(m_settings.Filename, Browser.Product.GetApplicationName());
                    }
                }

                ffmpegRenderer.Dispose();
                jobResult = JobResult.Done;
            }
            catch (Exception e)
            {
                var logger = Microsoft.Extensions.Logging.LogManager.GetLogger(typeof(MovieExportJob));
                Microsoft.Extensions.Logging.Log4NetCompatibility.Error(logger, "Export failed: " + e.ToString());
                jobResult = JobResult.Failed;
            }

            // Cancellation overrides both Done and Failed.
            jobResult = monitor.IsCanceled ? JobResult.Canceled : jobResult;
            return CleanupAndFinish(jobResult);
        }

        /// <summary>
        /// Ends the controller's offline export and marks the model inactive, then passes the given
        /// result through. It needs m_controller to be set, so it is only reached after run has
        /// created the controller.
        /// </summary>
        JobResult CleanupAndFinish(JobResult jobResult)
        {
            m_controller.endOfflineExportOperation();
            m_model.SetDataModelInactive();

            return jobResult;
        }

        /// <summary>
        /// Renders one quadrant pass over frameList in order. Frames are skipped when interpolation
        /// yields no bookmark, or when the output PNG exists and ReplaceExisting is off.
        /// </summary>
        void RunMovieExport(
            IProgressMonitor monitor, KeyFrameInterpolation m_interpolation,
            VideoRenderer ffmpegRenderer, bool useSupersampling, bool useBicubic, int ssWidth, int ssHeight,
            double frameDuration, ChannelMapping[] channelMappings, List<int> frameList, int digitCount, ref int frameNumber, int frameCount, string quadrant)
        {
            int lastVisTimepoint = frameList.FirstOrDefault();
            foreach (var framenumber in frameList)
            {
                // On cancellation it deletes this quadrant's PNG named after the preceding frame
                // index, if present, and stops the pass.
                if (monitor.IsCanceled)
                {
                    string pngFile = Path.GetDirectoryName(m_settings.Filename) + @"\" + Path.GetFileNameWithoutExtension(m_settings.Filename) + "_" + (framenumber - 1).ToString($"D{digitCount}") + "_" + quadrant + ".png";
                    if (File.Exists(pngFile))
                        File.Delete(pngFile);
                    return;
                }

                // The counter advances even for frames that are skipped below.
                monitor.Task = $"Creating movie frame {frameNumber++}/{frameCount}";
                // The frame index is converted to time. For example, index 45 at 30 fps is 1.5 s.
                var time = System.TimeSpan.FromSeconds(framenumber * frameDuration);
                var currentFrame = m_interpolation.GetFrame(time, EvePreferences.UseSplineInterpolation);


                if (currentFrame == null || currentFrame.Bookmark == null)
                {
                    // not enough frames to render yet, skip and hope that we get more
                    continue;
                }

                // The file name stem, such as "007_Q_0_1". The existence check adds the output's
                // directory, base name and ".png".
                var file = framenumber.ToString("D" + digitCount.ToString()) + "_" + quadrant;
                var existingFile = Path.GetDirectoryName(m_settings.Filename) + "\\" + Path.GetFileNameWithoutExtension(m_settings.Filename) + "_" + file + ".png";

                if (!m_settings.ReplaceExisting && File.Exists(existingFile))
                    continue;

                // Finds the keyframes bracketing this time. Object filter settings are passed from
                // both of them.
                m_interpolation.FindCurrentKeyframePair(time, out var kf_i, out var kf_ii);

                m_objectHandler.UpdateFilterSettings(kf_i.Bookmark.ObjectProperties.ObjectVisibilitySettings, kf_ii.Bookmark.ObjectProperties.ObjectVisibilitySettings);

                // The fraction of the way from kf_i to kf_ii. For example, keyframes at 2 s and 4
                // s with a time of 3 s give 0.5.
                float objLerpPerc = (float)(time.TotalMilliseconds - kf_i.StartTime.TotalMilliseconds) / (float)(kf_ii.StartTime.TotalMilliseconds - kf_i.StartTime.TotalMilliseconds);

                // Clipping flags come only from the earlier keyframe of the pair.
                m_objectHandler.UpdateClipState(new GeometryClipState
                {
                    ClipOnPlane1 = kf_i.Bookmark.Slice1.ApplyClippingToGeometryRendering,
                    ClipOnPlane2 = kf_i.Bookmark.Slice2.ApplyClippingToGeometryRendering,
                    ClipOnPlane3 = kf_i.Bookmark.Slice3.ApplyClippingToGeometryRendering,
                });

                // Visibility is refreshed early only when the bookmark timepoint changes. It is
                // refreshed again after LoadObjects for every rendered frame.
                if (currentFrame.Bookmark.Timepoint != lastVisTimepoint)
                {
                    m_objectHandler.UpdateVisibility(currentFrame.Bookmark.Timepoint, objLerpPerc);
                    lastVisTimepoint = currentFrame.Bookmark.Timepoint;
                }

                monitor.SubTask = "Preparing objects..";
                // Before any work has been reported, the monitor is set to one hundredth of its
                // total work.
                if (monitor.WorkDone == 0)
                {
                    monitor.SetWorkDone(monitor.TotalWork / 100);
                }

                m_objectHandler.LoadObjects(currentFrame.Bookmark.Timepoint, monitor.Token);
                m_objectHandler.UpdateVisibility(currentFrame.Bookmark.Timepoint, objLerpPerc);

                // The interpolated frame state is written into the shared model before the
                // controller refreshes and the render size is set. Each frame's render therefore
                // reflects the model as left by this sequence.
                currentFrame.ApplyTo(m_model, channelMappings, true);
                m_controller.refreshInternalSettings(m_settings.BlockCacheSize);
                m_controller.SetTargetSize(ssWidth, ssHeight);

                m_model.RenderSettings.UI.UIScaling = m_settings.UIScaling;
                m_legend?.UpdateFrameIndicator(currentFrame.Bookmark.Timepoint);

                // The scalebar is drawn at the render size and added as a UI element. It is
                // removed again after the frame is encoded.
                var scalebar = m_scalebar.DrawScalebar(new System.Drawing.Size(ssWidth, ssHeight), m_model.RenderSettings, m_settings.UIScaling);
                m_model.RenderSettings.UI.addUIElement(scalebar);

                // Each frame gets a sub-monitor worth one unit of the parent's work.
                var subMonitor = new SubProgressMonitor(monitor, 1.0, SubProgressMonitorStyles.None);
                var progress = new CustomOfflineImageCreationProgress(subMonitor, true);
                Bitmap bitmap = null;

                // 360 output uses the panoramic render call with an explicit size. Other output
                // renders at the target size set above.
                if (m_settings.Is360)
                {
                    bitmap = m_controller.runOfflineRendering360(ssWidth, ssHeight, progress);
                }
                else
                {
                    bitmap = m_controller.runOfflineRendering(progress);
                }

                // A null bitmap or a cancellation means nothing is encoded for this frame.
                if (bitmap != null && !monitor.IsCanceled)
                {
                    // Scales the supersampled render back to the video size, bicubic if the
                    // preference asks for it.
                    if (useSupersampling)
                    {
                        var videoSize = GetVideoSize(m_settings.VideoResolution);
                        bitmap = Utilities.ApplyDownsampling(bitmap, videoSize.Width, videoSize.Height, useBicubic);
                    }

                    subMonitor.Done();

                    if (m_settings.OverlayPosition != OverlayPosition.Disabled)
                    {
                        // The timestamp is stamped after downsampling, so its font size is
                        // relative to the final frame.
                        BurninTimestamp(bitmap, currentFrame.Bookmark.Timepoint);
                    }
                    ffmpegRenderer.renderBitmap(bitmap, false, file);
                    m_model.RenderSettings.UI.removeUIElement(scalebar);
                }
            }
        }

        /// <summary>
        /// Rescales all three slices with the model's voxel scaling. run calls it once before any
        /// frame is rendered.
        /// </summary>
        void InitializeGeometry()
        {
            m_model.RenderSettings.Slice1.updateScaling(m_model.RenderSettings.GetVoxelScaling());
            m_model.RenderSettings.Slice2.updateScaling(m_model.RenderSettings.GetVoxelScaling());
            m_model.RenderSettings.Slice3.updateScaling(m_model.RenderSettings.GetVoxelScaling());
        }

        /// <summary>
        /// Draws the relative timestamp of sisFrame onto the bitmap at the corner chosen in the
        /// settings. Unlisted positions fall back to top-left.
        /// </summary>
        void BurninTimestamp(System.Drawing.Bitmap bitmap, int sisFrame)
        {
            var sf = new StringFormat(StringFormatFlags.NoClip);

            switch (m_settings.OverlayPosition)
            {
                case OverlayPosition.TopLLeft:
                    sf.LineAlignment = StringAlignment.Near;
                    sf.Alignment = StringAlignment.Near;
                    break;

                case OverlayPosition.TopRight:
                    sf.LineAlignment = StringAlignment.Near;
                    sf.Alignment = StringAlignment.Far;
                    break;

                case OverlayPosition.BottomLeft:
                    sf.LineAlignment = StringAlignment.Far;
                    sf.Alignment = StringAlignment.Near;
                    break;

                case OverlayPosition.BottomRight:
                    sf.LineAlignment = StringAlignment.Far;
                    sf.Alignment = StringAlignment.Far;
                    break;

                default:
                    sf.LineAlignment = StringAlignment.Near;
                    sf.Alignment = StringAlignment.Near;
                    break;
            }

            // Nothing is drawn when there is no scope image or sisFrame lies outside 0 to SizeT -
            // 1.
            var image = m_reader.Scope;
            if (image == null)
            {
                return;
            }

            if (sisFrame < 0 || sisFrame >= image.Bounds.SizeT)
            {
                return;
            }

            var time = calnera.browser.labelprovider.TickLabelProvider.GetRelativeTimestamp(image, sisFrame);
            using var graphics = Graphics.FromImage(bitmap);
            using var brush = new SolidBrush(m_settings.OverlayColor);
            // The text box is inset 5 px on every side, so corner-aligned text keeps a margin.
            graphics.DrawString(time, m_settings.Font, brush, new RectangleF(5, 5, bitmap.Width - 10, bitmap.Height - 10), sf);
        }

        /// <summary>
        /// Adds to mBits a share of 30 that grows linearly from 0 at 10 fps to 30 at 120 fps,
        /// truncated to int. For example, 30 fps adds 5 and 60 fps adds 13. Below 10 fps the share
        /// turns negative: 5 fps adds -1.
        /// </summary>
        internal static int ScaleMBits(int mBits, int fps)
        {
            var defaultMbitsAt30fps = 30;

            var minFps = 10;
            var maxFps = 120;
            var bitModifier = (int)((float)(fps - minFps) / (maxFps - minFps) * defaultMbitsAt30fps);
            return mBits + bitModifier;
        }

        /// <summary>
        /// Returns the first format in the wrapper's list whose codec name matches, or null if none
        /// matches. AVI matches by substring, the others by exact name.
        /// </summary>
        static ffmpegwrapper.VideoFormat GetVideoFormat(calnera.eveviewer.storyboard.VideoFormat videoFormat)
        {
            var formatList = FFmpegWrapper.CreateVideoFormatList();
            switch (videoFormat)
            {
                case calnera.eveviewer.storyboard.VideoFormat.PNG:
                    return formatList.Where(vf => vf.Codec.Name == "PNG").FirstOrDefault();
                case calnera.eveviewer.storyboard.VideoFormat.MP4:
                    return formatList.Where(vf => vf.Codec.Name == "MPEG4").FirstOrDefault();
                case calnera.eveviewer.storyboard.VideoFormat.AVI:
                    return formatList.Where(vf => vf.Codec.Name.Contains(("AVI"))).FirstOrDefault();
                case calnera.eveviewer.storyboard.VideoFormat.MP4_h264:
                    return formatList.Where(vf => vf.Codec.Name == "H264").FirstOrDefault();
                default:
                    return formatList[0]; // NULL CODEC
            };
        }

        /// <summary>
        /// Maps a resolution choice to pixel size, falling back to 1920x1080 for any unlisted
        /// value. The 360 sizes all have a 2:1 aspect ratio.
        /// </summary>
        internal static System.Drawing.Size GetVideoSize(VideoResolution videoResolution)
        {
            switch (videoResolution)
            {
                case VideoResolution.SD:
                    return new Size(640, 480);
                case VideoResolution.SVGA:
                    return new Size(800, 600);
                case VideoResolution.XGA:
                    return new Size(1024, 768);
                case VideoResolution.HD:
                    return new Size(1280, 720);
                case VideoResolution.FullHD:
                    return new Size(1920, 1080);
                case VideoResolution.QHD:
                    return new Size(2560, 1440);
                case VideoResolution.UHD:
                    return new Size(3840, 2160);
                case VideoResolution.VR_360_2K:
                    return new Size(2160, 1080); // https://support.google.com/youtube/answer/6178631?hl=en
                case VideoResolution.VR_360_4K:
                    return new Size(4320, 2160); // https://support.google.com/youtube/answer/6178631?hl=en
                case VideoResolution.VR_360_6K:
                    return new Size(6480, 3240); // https://support.google.com/youtube/answer/6178631?hl=en
                default:
                    return new Size(1920, 1080);
            }
        }
    }
}
