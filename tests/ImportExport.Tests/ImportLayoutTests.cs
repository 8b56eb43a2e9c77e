using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using calnera.browser.importexport;
using calnera.MediaHandler;
using importexportcore.util;
using Xunit;

namespace ImportExport.Tests
{
    /// <summary>Where the import puts the planes of its inputs in the target document.</summary>
    public class ImportLayoutTests
    {
        [Fact]
        public void GridImport_FillsTheTileColumnsAsASerpentine()
        {
            var definition = new ImportExportDefinition();
            var target = new OutputImageLocator(definition);
            var source = new ImportScopeInfo { Filename = "tiles.tif", channels = 1, planes = 4, frames = 1, width = 10, height = 10 };
            var parameter = new Dictionary<string, string>
            {
                { "targetPlaneCount", "1" }, { "tileCountX", "2" }, { "tileCountY", "2" }, { "tileWidth", "10" }, { "tileHeight", "10" },
            };

            SingleFileImport.ImportFileAsGrid(source, target, 0, parameter);

            Assert.Equal(
                new[] { new Point(0, 0), new Point(0, 10), new Point(10, 10), new Point(10, 0) },
                definition.Root.Mappings.Select(m => new Point(m.Output.X, m.Output.Y)).ToArray());
        }
    }
}
