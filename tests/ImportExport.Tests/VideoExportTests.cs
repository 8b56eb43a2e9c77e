using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using ffmpegwrapper;
using Xunit;

namespace ImportExport.Tests
{
    /// <summary>Export of frames as an image sequence and as AVI through the video wrapper (with its encoder stand-in).</summary>
    public class VideoExportTests : IDisposable
    {
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "video-" + Guid.NewGuid().ToString("N"));

        public VideoExportTests()
        {
            Directory.CreateDirectory(m_folder);
        }

        public void Dispose()
        {
            Directory.Delete(m_folder, true);
        }

        private static VideoFormat Format(string name)
        {
            return FFmpegWrapper.CreateVideoFormatList().Single(f => f.Codec.Name == name);
        }

        private static void Render(VideoRenderer renderer, int frames)
        {
            for (int i = 0; i < frames; i++)
                using (var frame = new Bitmap(4, 2))
                {
                    frame.SetPixel(0, 0, Color.FromArgb(10 * (i + 1), 20, 30));
                    Assert.True(renderer.renderBitmap(frame));
                }
        }

        [Fact]
        public void PngSequence_WritesOneFilePerFrame()
        {
            var settings = new Settings { Filename = Path.Combine(m_folder, "clip.png"), CodecSettings = Format("PNG") };
            using (var renderer = new VideoRenderer())
            {
                renderer.initializeRendering(settings);
                Render(renderer, 2);
                Assert.True(renderer.finalizeRendering());
            }

            Assert.Equal(new[] { "clip_0.png", "clip_1.png" }, Directory.GetFiles(m_folder).Select(Path.GetFileName).OrderBy(n => n).ToArray());
            using (var second = new Bitmap(Path.Combine(m_folder, "clip_1.png")))
                Assert.Equal(20, second.GetPixel(0, 0).R);
        }

        [Fact]
        public void Avi_WritesTheFramesIntoOneFile()
        {
            string file = Path.Combine(m_folder, "clip.avi");
            var settings = new Settings { Filename = file, CodecSettings = Format("AVI (MPEG4)") };
            using (var renderer = new VideoRenderer())
            {
                renderer.initializeRendering(settings);
                Render(renderer, 3);
                Assert.True(renderer.finalizeRendering());
            }

            byte[] avi = File.ReadAllBytes(file);
            Assert.Equal("RIFF", Encoding.ASCII.GetString(avi, 0, 4));
            Assert.Equal("AVI ", Encoding.ASCII.GetString(avi, 8, 4));
            Assert.Equal(avi.Length - 8, BitConverter.ToInt32(avi, 4));
            Assert.Equal(3, BitConverter.ToInt32(avi, 48)); // avih: total frames
            Assert.Equal(4, BitConverter.ToInt32(avi, 64)); // avih: width
        }

        [Fact]
        public void H264_IsRefusedWithoutMediaFoundation()
        {
            var settings = new Settings { Filename = Path.Combine(m_folder, "clip.mp4"), CodecSettings = Format("H264") };
            using (var renderer = new VideoRenderer())
            {
                Assert.Throws<NotSupportedException>(() => renderer.initializeRendering(settings));
                Assert.False(renderer.renderBitmap(new Bitmap(4, 2)));
            }
            Assert.Empty(Directory.GetFiles(m_folder));
        }
    }
}
