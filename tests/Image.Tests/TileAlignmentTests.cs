using System;
using System.Drawing;
using System.IO;
using System.Linq;
using calnera;
using calnera.alignment;
using calnera.alignment.core;
using calnera.browser;
using calnera.ImageAbstraction;
using calnera.vision.launcher;
using calneraPro;
using Xunit;

namespace Image.Tests
{
    /// <summary>Tile alignment (stitching) of a tile set whose second tile is placed three pixels off.</summary>
    [Collection("Host")]
    public class TileAlignmentTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "stitch-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly string m_tileset = Path.Combine(Path.GetTempPath(), "stitch-" + Guid.NewGuid().ToString("N") + ".xml");
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "stitch-tests-" + Guid.NewGuid() + ".xml");
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();

        public void Dispose()
        {
            foreach (Viewer viewer in BrowserUI.ViewerManager.getViewers())
                BrowserUI.ViewerManager.closeViewer(viewer);
            foreach (Document document in Browser.DocumentHandler.getOpenDocuments())
                Browser.DocumentHandler.closeDocument(document);
            m_launcher.Shutdown();
            File.Delete(m_file);
            File.Delete(m_tileset);
            File.Delete(m_preferencesFile);
        }

        /// <summary>
        /// A 24x8 image of an irregular pattern cut into two 16 pixel wide tiles that overlap by 8
        /// pixels; the tile set places the second one at x = 11 instead of 8.
        /// </summary>
        private Tileset CreateMisplacedTileset()
        {
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile }, AppDomain.CurrentDomain.BaseDirectory);
            var pixels = new ushort[24 * 8];
            for (int y = 0; y < 8; y++)
                for (int x = 0; x < 24; x++)
                    pixels[y * 24 + x] = (ushort)((x * x * 37 + y * 91 + x * y * 13) % 251);
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt16, 1, 1, new Rectangle(0, 0, 24, 8));
            Document created = Browser.DocumentHandler.createDocument(m_file, new StackDescription(scope));
            Assert.True(created.TryGetImageStack().DefaultScope.WriteChannelData(pixels, new Rectangle(0, 0, 24, 8), 0, 0, 0));
            created.Save();
            Assert.True(Browser.DocumentHandler.closeDocument(created));
            Assert.True(BrowserUI.ActionManager.runAction(OpenFileAction.ID, null, m_file));

            File.WriteAllText(m_tileset,
                "<tileset><input id='in' stack='" + m_file + "'/><output id='out' stack='" + m_file + "'/>" +
                "<tile input='in' output='out' x='0' y='0' width='16' height='8'/>" +
                "<tile input='in' output='out' x='11' y='0' width='16' height='8' inputx='8' inputy='0'/></tileset>");
            var tileset = new Tileset();
            tileset.Load(m_tileset);
            return tileset;
        }

        private static AlignmentProblem CreateProblem(Tileset tileset, string algorithmId, string optimizerId)
        {
            AlignmentRegistry registry = AlignmentCore.AlignmentRegistry;
            return new AlignmentProblem
            {
                TileContainer = new DefaultTileContainer(),
                Algorithm = registry.get_AlgorithmDescriptor(algorithmId).CreateInstance(),
                Optimizer = registry[optimizerId].CreateInstance(),
                MaxCorrection = new SizeF(5, 5),
                Tiles = tileset.Tiles
            };
        }

        [Theory]
        [InlineData("optimizer.svd")]
        [InlineData("optimizer.energy")]
        public void PhaseCorrelation_MovesTheMisplacedTileBackToWhereItsPixelsMatch(string optimizerId)
        {
            Tileset tileset = CreateMisplacedTileset();
            Assert.Contains(AlignmentCore.AlignmentRegistry.AllAlgorithms, d => d.Identifier == "algorithm.phasecorreltation");
            var job = new AlignmentJob(CreateProblem(tileset, "algorithm.phasecorreltation", optimizerId));

            Assert.Equal(calnera.browser.jobs.JobResult.Finished, job.run(new NullProgressMonitor()));

            Tile[] tiles = job.AlignmentProblem.Tiles;
            Assert.Equal(new[] { 0, 8 }, tiles.Select(t => t.AlignedBounds.X - tiles[0].AlignedBounds.X).ToArray());
            Assert.All(tiles, t => Assert.Equal(0, t.AlignedBounds.Y - tiles[0].AlignedBounds.Y));
        }

        [Fact]
        public void PhaseCorrelation_KeepsTheTilesPlace_WhenTheMatchLiesBeyondTheMaximumCorrection()
        {
            Tileset tileset = CreateMisplacedTileset();
            AlignmentProblem problem = CreateProblem(tileset, "algorithm.phasecorreltation", "optimizer.svd");
            problem.MaxCorrection = new SizeF(2, 2);

            new AlignmentJob(problem).run(new NullProgressMonitor());

            Assert.Equal(11, problem.Tiles[1].AlignedBounds.X - problem.Tiles[0].AlignedBounds.X);
        }
    }
}
