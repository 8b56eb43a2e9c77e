using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using calnera;
using calnera.browser;
using calnera.ImageAbstraction;
using calnera.objectstore;
using TeltaTec.Scripting;
using Xunit;

namespace Scripting.Tests
{
    // The tracing module (calnera_tracing, 038): a script compares the traces of a document by their voxels.
    public partial class PythonScriptTests
    {
        private static long InsertTrace(IObjectStoreCommands commands, ScopeID scope, string name, TracePoint from, TracePoint to)
        {
            var start = new TraceNode(0, from, NodeType.Root);
            var end = new TraceNode(1, to, NodeType.Leaf);
            var component = new TraceComponent(0, new[] { start, end }, new[] { new TraceEdge(0, start, end) });
            long id = commands.InsertObject(new TraceObject { ScopeID = scope, Name = name, Bounds = new ObjectBounds(0, 15, 0, 15, 0, 0, 0, 0) });
            commands.InsertOrReplaceTraceLayout(id, new TraceLayout { Trace = new Trace(new[] { component }, Trace.NoConnections, TraceType.Neuron) });
            return id;
        }

        [Fact]
        public void ScriptComparesTracesByTheirVoxelsThroughCalneraTracing()
        {
            string file = Path.Combine(Path.GetTempPath(), "traces-" + Guid.NewGuid().ToString("N") + ".sis");
            Document created = Browser.DocumentHandler.createDocument(file, new StackDescription(new ScopeDescription("scope1", 1, PixelType.UInt8, 1, 1, new Rectangle(0, 0, 16, 16))));
            created.Save();
            Browser.DocumentHandler.closeDocument(created);
            ViewerContext viewer = BrowserUI.ViewerManager.openViewer(Browser.DocumentHandler.getDocumentForFile(file, true));
            try
            {
                Document document = viewer.getDocument();
                long across, down, apart;
                using (IObjectStoreCommands commands = document.GetObjectStoreFactory(false).CreateCommands())
                {
                    var scope = new ScopeID(document.ImageContainer.DefaultImage.NumericId);
                    across = InsertTrace(commands, scope, "across", new TracePoint(2, 5, 0, 1), new TracePoint(12, 5, 0, 1));
                    down = InsertTrace(commands, scope, "down", new TracePoint(7, 1, 0, 1), new TracePoint(7, 12, 0, 1));
                    apart = InsertTrace(commands, scope, "apart", new TracePoint(2, 14, 0, 1), new TracePoint(5, 14, 0, 1));
                }

                var output = new List<string>();
                var errors = new List<string>();
                string script = WriteScript("import calnera, calnera_objects, calnera_tracing\n" +
                    "document = calnera.App.get_active_viewer().get_document()\n" +
                    "store = document.get_store(document.get_default_imageset(), calnera_objects.Store.DOCUMENT_STORE)\n" +
                    $"across, down, apart = (store.get_object(i, False) for i in ({across}, {down}, {apart}))\n" +
                    "print([int(v) for v in calnera_tracing.TraceComparer.compare(store, across, across)])\n" +
                    "print([int(v) for v in calnera_tracing.TraceComparer.compare(store, across, down)])\n" +
                    "print([int(v) for v in calnera_tracing.TraceComparer.compare(store, across, apart)])\n" +
                    "print([int(v) for v in calnera_tracing.TraceComparer.compare_multiple(store, [across, down], [down])])\n");

                ScriptRunResult result = Support.ScriptRunner.runScriptFile(script, ScriptingTypeScope.FullAPI, new NullProgressMonitor(),
                    ScriptStartedFrom.ScriptEditor, null, output.Add, errors.Add);

                Assert.True(result.Result == ScriptRunResult.RunResult.Success, result.Message + "\n" + string.Join("\n", errors));
                Assert.Equal(4, output.Count);
                int[][] rows = output.ConvertAll(line => Array.ConvertAll(line.Trim('[', ']').Split(','), int.Parse)).ToArray();
                // A trace against itself: both volumes and the overlap are its own voxel count.
                int acrossVolume = rows[0][0];
                Assert.True(acrossVolume > 0);
                Assert.Equal(new[] { acrossVolume, acrossVolume, acrossVolume }, rows[0]);
                // Crossing traces share some voxels, fewer than either has; traces apart share none.
                int downVolume = rows[1][1], crossing = rows[1][2];
                Assert.Equal(acrossVolume, rows[1][0]);
                Assert.InRange(crossing, 1, Math.Min(acrossVolume, downVolume) - 1);
                Assert.Equal(0, rows[2][2]);
                // Several traces are compared as one union of voxels: the shared voxels count once.
                Assert.Equal(new[] { acrossVolume + downVolume - crossing, downVolume, downVolume }, rows[3]);
            }
            finally
            {
                BrowserUI.ViewerManager.closeViewer(BrowserUI.ViewerManager.getViewer(viewer));
                foreach (var part in new[] { file, Path.ChangeExtension(file, ".objects"), Path.ChangeExtension(file, ".cache") })
                    File.Delete(part);
            }
        }
    }
}
