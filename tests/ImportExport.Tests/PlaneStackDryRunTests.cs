using calnera.MediaHandler;
using importexportcore.util;
using Xunit;

namespace ImportExport.Tests
{
    /// <summary>The shape the import preview predicts for files stacked as planes.</summary>
    public class PlaneStackDryRunTests
    {
        [Fact]
        public void PlaneStackDryRun_PredictsTheShapeTheImportWrites()
        {
            var problem = new ImportProblem();
            problem.ImportInfoList.Add(new ImportScopeInfo { Filename = "a.tif", channels = 1, planes = 3, frames = 2, width = 4, height = 4 });
            problem.ImportInfoList.Add(new ImportScopeInfo { Filename = "b.tif", channels = 1, planes = 3, frames = 2, width = 4, height = 4 });

            ImportScopeInfo result = MultiFileImport.importAsFileToPlaneStackDryRun(problem);

            Assert.Equal(2, result.frames);
            Assert.Equal(6, result.planes);
        }
    }
}
