using System;
using System.IO;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using calnera.eveviewer.bookmarks;
using calnera.eveviewer.storyboard;
using SharpDX;
using Xunit;

namespace Eve.Tests
{
    /// <summary>Bookmarks and storyboard keyframes saved and loaded, and the movie export job's checks.</summary>
    public class StoryboardJobTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "eve-bookmarks-" + Guid.NewGuid().ToString("N") + ".json");

        public void Dispose() => File.Delete(m_file);

        private static Bookmark At(int timepoint, float x) => new Bookmark
        {
            Timepoint = timepoint,
            Camera0301 = new CameraProperties0301 { Position = new Vector3(x, 2, -30), Front = Vector3.UnitZ, Up = Vector3.UnitY, Right = Vector3.UnitX },
        };

        [Fact]
        public void BookmarksExportedToAFileAreImportedBackByName()
        {
            BookmarkSerializer.Instance.Export(new[]
            {
                new BookmarkMetadata { Name = "Start", Value = At(0, 1) },
                new BookmarkMetadata { Name = "Close up", Value = At(4, 7.5f) },
            }, m_file);

            NamedBookmark[] loaded = BookmarkSerializer.Instance.Import(m_file);

            Assert.Equal(new[] { "Start", "Close up" }, Array.ConvertAll(loaded, b => b.Name));
            Assert.Equal(4, loaded[1].Value.Timepoint);
            Assert.Equal(new Vector3(7.5f, 2, -30), loaded[1].Value.Camera0301.Position);
            File.WriteAllText(m_file, "not a bookmark file");
            Assert.Empty(BookmarkSerializer.Instance.Import(m_file));
        }

        [Fact]
        public void StoryboardKeyframesSavedAsJsonLoadBackWithTheirDurations()
        {
            var list = new KeyFrameList();
            list.Add(new Keyframe { Bookmark = At(0, 1), DurationSeconds = 2.345 });
            list.Add(new Keyframe { Bookmark = At(3, 5), DurationSeconds = 0.001 });

            var loaded = new KeyFrameList();
            loaded.LoadJson(list.SaveJson());

            // Durations are kept to two decimals and at least 10 ms.
            Assert.Equal(new[] { 2.35, 0.01 }, new[] { loaded[0].DurationSeconds, loaded[1].DurationSeconds });
            Assert.Equal(3, loaded[1].Bookmark.Timepoint);
            loaded.LoadJson("[ broken");
            Assert.Empty(loaded);
        }

        [Fact]
        public void CameraHeldOnEveryKeyframePlaysOnTheFourPointPathAsOnTheTwoPointPath()
        {
            var list = new KeyFrameList();
            for (int i = 0; i < 3; i++)
            {
                Bookmark bookmark = At(i, i + 1);
                bookmark.Channels = new ChannelProperties[0];
                bookmark.Slice1 = new SliceProperties();
                bookmark.Slice2 = new SliceProperties();
                bookmark.Slice3 = new SliceProperties();
                bookmark.Lighting = new LightingProperties();
                bookmark.ObjectProperties = new ObjectProperties();
                list.Add(new Keyframe { Bookmark = bookmark, DurationSeconds = 1, StartTime = TimeSpan.FromSeconds(i), CameraMode = InterpolationMode.Hold });
            }
            var interpolation = new KeyFrameInterpolation(list);

            Keyframe frame = interpolation.GetFrame(TimeSpan.FromSeconds(1.5), true);

            Assert.Equal(interpolation.GetFrame(TimeSpan.FromSeconds(1.5), false).Bookmark.Camera0301.Position, frame.Bookmark.Camera0301.Position);
        }

        [Fact]
        public void MovieExportNeedsTwoKeyframesAndStopsAtTheH264EncoderHere()
        {
            string movie = Path.Combine(Path.GetTempPath(), "eve-movie-" + Guid.NewGuid().ToString("N") + ".mp4");
            var first = new Keyframe { Bookmark = At(0, 1), DurationSeconds = 1 };
            var second = new Keyframe { Bookmark = At(1, 4), DurationSeconds = 1, StartTime = TimeSpan.FromSeconds(1) };
            var settings = new MovieExportSettings { Filename = movie, Framerate = 5 };
            // The job runs inside the program: it reads the 4D viewer's preferences of the started host.
            string preferences = Path.Combine(Path.GetTempPath(), "eve-movie-" + Guid.NewGuid().ToString("N") + ".xml");
            var launcher = new calneraPro.CalneraLauncher();
            launcher.StartHost(new calnera.vision.launcher.StartupEventArgs { CanStart = true, Settings = preferences, DisabledPlugins = new[] { "Eve.Tests" } },
                AppDomain.CurrentDomain.BaseDirectory);
            try
            {
                var job = new MovieExportJob();
                job.InitKeyframes(new[] { first }, settings, null, false);
                Assert.Equal(JobResult.Failed, job.run(new NullProgressMonitor()));

                job = new MovieExportJob();
                job.InitEveCore(new calnera.eve.model.EveModel(), null);
                job.InitKeyframes(new[] { first, second }, settings, null, false);
                // H.264 needs Windows Media Foundation: the encoder refuses before a frame is rendered.
                Assert.Equal(JobResult.Failed, job.run(new NullProgressMonitor()));
                Assert.False(File.Exists(movie));
            }
            finally
            {
                launcher.Shutdown();
                File.Delete(preferences);
            }
        }
    }
}
