using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using ffmpegwrapper;

namespace calnera.browser.avi_exporter
{
    /// <summary>
    /// What the movie dialog chose: region, video format, target file, overlays, aspect mode and
    /// channel split.
    /// </summary>
    class VideoExportSettings
    {
        /// <summary>The region codes of the dialog (AviExporterDialog.getSelectedRegion).</summary>
        public static class SelectedRegions
        {
            /// <summary>Whole image set: every plane and time point.</summary>
            public const int Region_XY = 1;
            /// <summary>The current plane over every time point.</summary>
            public const int Region_XT = 2;
            /// <summary>The selected object (else the visible area) at the current plane and time point.</summary>
            public const int Region_Visible = 3;
        }

        /// <summary>The aspect codes of the dialog (AviExporterDialog.getSelectedRegionAspectMode).</summary>
        public static class AspectRatioModes
        {
            public const int AddBlackToSmallSide = 1;
            public const int ScaleToFit = 2;
        }

        public int selectedRegion;
        public VideoFormat CodecSettings;
        public ViewerContext viewerContext;
        public string Filename;
        public OverlaySettings overlaySettings;
        public uint FrameCount;
        public int selectedRegionAspectRatioMode;
        public bool UseChannelSplit;
        public bool IncludeAllChannelsInChannelSplit;
        public bool DrawChannelSplitBorder;
    }

    /// <summary>The "Exporting video" job: runs the exporter's doExport on the document.</summary>
    class ExportJob : DocumentJob
    {
        private readonly AviExporter m_exporter;
        private readonly VideoExportSettings m_settings;

        public ExportJob(Document document, AviExporter exporter, VideoExportSettings settings)
            : base(document, false)
        {
            m_exporter = exporter;
            m_settings = settings;
        }

        public override JobResult run(IProgressMonitor monitor)
        {
            return m_exporter.doExport(m_settings, monitor);
        }
    }

    partial class AviExporter
    {
        private const int ChannelSplitBorderWidth = 2;

        /// <summary>
        /// Renders each time point and plane of the bounds (time outer, plane inner) with the
        /// shown channels and the chosen overlays, fits it into the video resolution and hands it
        /// to the video renderer. False when the renderer refuses the format or a frame, or the
        /// user cancels.
        /// </summary>
        private bool writeToAVIFile(Document doc, IImage5D scope, VideoExportSettings settings, ExportBounds bounds, IProgressMonitor monitor)
        {
            if (settings.CodecSettings == null)
                return false;

            // the file exists and the user keeps it
            if (checkFileExists(settings.Filename))
                return false;

            StackViewModel stackViewModel = settings.viewerContext.getStackViewModel();
            int[] channels = stackViewModel?.getVisibleChannels().Select(c => (int)c).ToArray();
            if (channels == null || channels.Length == 0)
                channels = Enumerable.Range(0, scope.Bounds.SizeC).ToArray();
            bool useAnalysis = stackViewModel != null && stackViewModel.ObjectSettings.UseAnalysis;

            Rectangle region = bounds.GetDrawingRect();
            List<int[]> tiles = new List<int[]>();
            if (settings.UseChannelSplit && channels.Length > 1)
            {
                tiles.AddRange(channels.Select(c => new[] { c }));
                if (settings.IncludeAllChannelsInChannelSplit)
                    tiles.Add(channels);
            }
            else
            {
                tiles.Add(channels);
            }
            int border = settings.UseChannelSplit && settings.DrawChannelSplitBorder ? ChannelSplitBorderWidth : 0;
            Size sourceSize = new Size(tiles.Count * region.Width + (tiles.Count - 1) * border, region.Height);
            Size frameSize = GetFrameSize(settings.CodecSettings.Resolution, sourceSize);

            uint frameCount = (uint)(bounds.SizeT * bounds.SizeZ);
            if (!checkDiskSize(settings.Filename, (long)frameSize.Width * frameSize.Height * 3L * frameCount / 10L))
                return false;

            var videoSettings = new Settings
            {
                Filename = settings.Filename,
                FrameCount = frameCount,
                CodecSettings = settings.CodecSettings,
            };
            settings.FrameCount = frameCount;

            monitor.BeginTask("Exporting video", frameCount);
            using (var renderer = new VideoRenderer())
            {
                renderer.initializeRendering(videoSettings);
                IPixelReaderRGB reader = scope.GetRGB();
                Rectangle scaledBounds = scope.Bounds.Bounds2D;
                int frameIndex = 0;
                for (int t = bounds.T1; t <= bounds.T2; t++)
                {
                    for (int z = bounds.Z1; z <= bounds.Z2; z++)
                    {
                        if (monitor.IsCanceled)
                            return false;

                        using (Bitmap source = new Bitmap(sourceSize.Width, sourceSize.Height, PixelFormat.Format32bppArgb))
                        using (Bitmap frame = new Bitmap(frameSize.Width, frameSize.Height, PixelFormat.Format32bppArgb))
                        {
                            using (Graphics g = Graphics.FromImage(source))
                            {
                                g.Clear(Color.White);
                                for (int i = 0; i < tiles.Count; i++)
                                {
                                    using (Bitmap tile = new Bitmap(region.Width, region.Height, PixelFormat.Format32bppArgb))
                                    {
                                        if (!reader.ReadBitmap(scaledBounds, region, tile, t, z, Interpolation.Nearest, tiles[i]))
                                            return false;
                                        int x = i * (region.Width + border);
                                        g.DrawImageUnscaled(tile, x, 0);
                                        if (settings.overlaySettings != null && settings.overlaySettings.useObjects)
                                        {
                                            g.SetClip(new Rectangle(x, 0, region.Width, region.Height));
                                            OverlayPainter.PaintObjects(doc, useAnalysis, scope, z, t, region, 1.0, 1.0,
                                                new Point(region.X - x, region.Y), g);
                                            g.ResetClip();
                                        }
                                    }
                                }
                            }

                            using (Graphics g = Graphics.FromImage(frame))
                            {
                                g.Clear(Color.Black);
                                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                                Rectangle target = GetTargetRectangle(sourceSize, frameSize, settings.selectedRegionAspectRatioMode);
                                g.DrawImage(source, target);
                                if (settings.overlaySettings != null)
                                {
                                    int channel = tiles.Count == 1 && tiles[0].Length == 1 ? tiles[0][0] : -1;
                                    OverlayPainter.PaintText(scope, settings.overlaySettings, (uint)z, (uint)t, channel, g, target);
                                }
                            }

                            if (!renderer.renderBitmap(frame, false, frameIndex.ToString()))
                                return false;
                        }
                        frameIndex++;
                        monitor.Worked(1);
                    }
                }
                return renderer.finalizeRendering();
            }
        }

        /// <summary>The video resolution; "Auto" (-1) keeps the rendered size, made even for the encoders.</summary>
        private static Size GetFrameSize(VideoResolution resolution, Size sourceSize)
        {
            if (resolution == null || resolution.Width <= 0 || resolution.Height <= 0)
                return new Size(Math.Max(2, sourceSize.Width + (sourceSize.Width & 1)), Math.Max(2, sourceSize.Height + (sourceSize.Height & 1)));
            return new Size(resolution.Width, resolution.Height);
        }

        /// <summary>
        /// Where the rendered image goes in the frame: scale to fit stretches it over the frame,
        /// otherwise it keeps its aspect ratio, centred, and black fills the smaller side.
        /// </summary>
        private static Rectangle GetTargetRectangle(Size source, Size frame, int aspectMode)
        {
            if (aspectMode == VideoExportSettings.AspectRatioModes.ScaleToFit)
                return new Rectangle(Point.Empty, frame);
            double scale = Math.Min((double)frame.Width / source.Width, (double)frame.Height / source.Height);
            int width = Math.Max(1, (int)Math.Round(source.Width * scale));
            int height = Math.Max(1, (int)Math.Round(source.Height * scale));
            return new Rectangle((frame.Width - width) / 2, (frame.Height - height) / 2, width, height);
        }
    }
}
