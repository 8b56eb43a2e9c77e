using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using calnera;
using calnera.browser;
using calnera.browser.drawing;
using calnera.browser.image;
using calnera.ImageAbstraction;
using calnera.ImageAbstraction.Sis;
using calnera.objectstore;
using calnera.objectstore.edit;
using calnera.objectstore.edit.trace;
using calnera.objectstore.featureprovider;
using calnera.objectstore.features;
using calnera.objectstoreui.traces.tools;
using calnera.vision.launcher;
using calnera.visionui.tools;
using calneraPro;
using Xunit;

namespace ObjectStore.Tests
{
    /// <summary>
    /// Trace editing as the program loads it (086): the trace tool of the 2D viewer draws a trace,
    /// Objects → Traces → "Convert Traces to Segments..." turns a trace into segments.
    /// </summary>
    [Collection("Documents")]
    public class TraceToolTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "tracetool-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "tracetoolhost-" + Guid.NewGuid().ToString("N") + ".xml");
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();
        private readonly Form m_mainWindow = new Form();
        private Document m_document;

        public TraceToolTests()
        {
            FeatureRegistry.Stop();
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile, EnabledPlugins = new[] { "calnera.objectstore.integration", "calnera.objectstoreui.traces" } },
                AppDomain.CurrentDomain.BaseDirectory);
            Browser.DocumentHandler.ImageContainerFactory = stack => new SisImageContainer(stack);
            m_mainWindow.CreateControl();
            IntPtr handle = m_mainWindow.Handle;
            BrowserUI.SetMainWindow(m_mainWindow);
        }

        public void Dispose()
        {
            BrowserUI.ToolManager.deactivateTool();
            foreach (Viewer viewer in BrowserUI.ViewerManager.getViewers())
                BrowserUI.ViewerManager.closeViewer(viewer);
            foreach (var d in Browser.DocumentHandler.getOpenDocuments())
                Browser.DocumentHandler.closeDocument(d);
            m_mainWindow.Dispose();
            m_launcher.Shutdown();
            File.Delete(m_preferencesFile);
            File.Delete(m_file);
            File.Delete(Path.ChangeExtension(m_file, ".objects"));
        }

        private ViewerContext OpenViewer()
        {
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt16, 1, 1, new Rectangle(0, 0, 256, 256));
            m_document = Browser.DocumentHandler.createDocument(m_file, new StackDescription(scope));
            // The channel is shown in grey, as an image of a microscope has its channel colour.
            var image = m_document.ImageContainer.DefaultImage;
            var channel = image.GetChannelSettings(0) ?? new ChannelSettings();
            channel.Gradient = new ColorGradient { ControlPoints = new[] { new GradientPoint(Color.Black, 0), new GradientPoint(Color.White, 1) } };
            image.SetChannelSettings(0, channel);
            return BrowserUI.ViewerManager.openViewer(m_document);
        }

        private static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < 20000)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            Application.DoEvents();
        }

        private TraceObject[] Traces()
        {
            using (var commands = m_document.GetObjectStoreFactory(false).CreateCommands())
                return commands.GetObjects().OfType<TraceObject>().ToArray();
        }

        [Fact]
        public void ClicksOfTheTraceToolInDrawModeMakeATraceThatIsApplied()
        {
            ViewerContext viewer = OpenViewer();
            ToolInfo info = BrowserUI.ToolManager.getTool("calnera.objectstoreui.traces.tools.TraceTool");
            Assert.NotNull(info);
            Assert.True(BrowserUI.ToolManager.activateTool(info, viewer, null));
            TraceTool tool = ((ToolMultiplexer<TraceTool>)info).Find(viewer);
            Assert.NotNull(tool);
            tool.Model.SmartDrawOption = false;
            tool.Model.AutoCommitOption = false;
            tool.Model.ToolMode = ToolMode.Draw;

            // The first click starts a trace, the second, beyond the pick distance of the first
            // point, adds a node joined to it by a straight line.
            ViewerInput.MoveAndClick(viewer, 20, 20);
            ViewerInput.MoveAndClick(viewer, 120, 20);
            Assert.True(tool.IsDirty);
            Assert.Empty(Traces());

            Assert.True(tool.CommitChanges());
            TraceObject trace = Assert.Single(Traces());
            using (var commands = m_document.GetObjectStoreFactory(false).CreateCommands())
            {
                var layout = commands.GetTraceLayout(trace.Id);
                var nodes = layout.Trace.Components.SelectMany(c => c.Nodes).OrderBy(n => n.Position.X).ToArray();
                Assert.Equal(2, nodes.Length);
                Assert.Equal(20, nodes[0].Position.X, 1);
                Assert.Equal(120, nodes[1].Position.X, 1);
                Assert.Equal(1, layout.Trace.Components.Sum(c => c.Edges.Length));
            }
        }

        [Fact]
        public void ConvertTracesActionOfTheObjectsMenuMakesASegmentOfEachSelectedTrace()
        {
            ViewerContext viewer = OpenViewer();
            // Two traces, each a line.
            var session = new TraceEditSession("Edit Trace");
            session.Open(m_document, DocumentStorageType.Objects, m_document.ImageContainer.DefaultImage);
            var edit = session.GetTraceEditSupport(0);
            foreach (int y in new[] { 4, 20 })
            {
                var component = edit.AddComponent();
                var start = TraceEditSupport.AddNode(component, new TracePoint(4, y, 0, 1));
                var end = TraceEditSupport.AddNode(component, new TracePoint(12, y, 0, 1));
                TraceEditSupport.AddConnection(start, end);
            }
            Assert.True(session.SaveChanges(out _, out _, out long[] traceIds));
            Assert.Equal(2, traceIds.Length);

            UIContributionInfo action = BrowserUI.ActionManager.getAction("objectstoreui.actions.convertTracesToSegments");
            Assert.NotNull(action);
            Assert.Equal("Objects/Traces", action.menubarPath);
            viewer.getStackViewModel().getViewSelection().SetRange(traceIds);

            // The user confirms the dialog the action opens.
            var confirm = new System.Threading.Timer(_ =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible);
                if (dialog == null || dialog.Tag as string == "confirmed")
                    return;
                dialog.Tag = "confirmed";
                dialog.BeginInvoke(new Action(() => dialog.DialogResult = DialogResult.OK));
            }, null, 200, 200);
            try
            {
                Assert.True(BrowserUI.ActionManager.runAction(action.id, viewer));
                WaitFor(() => !Browser.JobManager.getAllJobs().Any() && SegmentIds().Length > 0);
            }
            finally
            {
                confirm.Dispose();
            }

            long[] segments = SegmentIds();
            Assert.Equal(2, segments.Length);
            Assert.Equal(2, Traces().Length); // the traces are kept
            using (var commands = m_document.GetObjectStoreFactory(false).CreateCommands())
            {
                int valueId = commands.GetStoredFeature(OriginalTraceFeature.FeatureID).Values.Single().Id;
                // Each segment knows the trace it came from.
                Assert.Equal(traceIds.OrderBy(x => x), segments.Select(id => commands.LoadFeatureInt64(id, valueId).Value).OrderBy(x => x));
                Assert.All(segments, id => Assert.Contains(KnownObjectTags.Converted, commands.GetTags(id).Select(t => t.Name)));
            }
        }

        [Fact]
        public void ConvertTracesActionSelectsTheSegmentsItMade()
        {
            ViewerContext viewer = OpenViewer();
            var session = new TraceEditSession("Edit Trace");
            session.Open(m_document, DocumentStorageType.Objects, m_document.ImageContainer.DefaultImage);
            var component = session.GetTraceEditSupport(0).AddComponent();
            TraceEditSupport.AddConnection(TraceEditSupport.AddNode(component, new TracePoint(4, 4, 0, 1)), TraceEditSupport.AddNode(component, new TracePoint(12, 4, 0, 1)));
            Assert.True(session.SaveChanges(out _, out _, out long[] traceIds));
            viewer.getStackViewModel().getViewSelection().SetRange(traceIds);

            // The user confirms the dialog the action opens.
            var confirm = new System.Threading.Timer(_ =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible);
                if (dialog == null || dialog.Tag as string == "confirmed")
                    return;
                dialog.Tag = "confirmed";
                dialog.BeginInvoke(new Action(() => dialog.DialogResult = DialogResult.OK));
            }, null, 200, 200);
            try
            {
                Assert.True(BrowserUI.ActionManager.runAction("objectstoreui.actions.convertTracesToSegments", viewer));
                WaitFor(() => !Browser.JobManager.getAllJobs().Any() && SegmentIds().Length > 0);
            }
            finally
            {
                confirm.Dispose();
            }

            Assert.NotEmpty(SegmentIds());
            Assert.Equal(SegmentIds().OrderBy(x => x), viewer.getStackViewModel().getViewSelection().ToArray().OrderBy(x => x));
        }

        private long[] SegmentIds()
        {
            using (var commands = m_document.GetObjectStoreFactory(false).CreateCommands())
                return commands.GetObjects().Where(o => !(o is TraceObject)).Select(o => o.Id).ToArray();
        }

        [Fact]
        public void SplittingOffABranchCollapsesTheFormerBranchPointIntoTheRemainingLine()
        {
            OpenViewer();
            var session = new TraceEditSession("Edit Trace");
            session.Open(m_document, DocumentStorageType.Objects, m_document.ImageContainer.DefaultImage);
            var edit = session.GetTraceEditSupport(0);
            var component = edit.AddComponent();
            // A (2,2) → C (20,2) through (10,2); a branch from there, B, to D (10,12).
            var a = TraceEditSupport.AddNode(component, new TracePoint(2, 2, 0, 1));
            var c = TraceEditSupport.AddNode(component, new TracePoint(20, 2, 0, 1));
            var d = TraceEditSupport.AddNode(component, new TracePoint(10, 12, 0, 1));
            var line = TraceEditSupport.AddConnection(a, c, points: new[] { new TracePoint(10, 2, 0, 1) });
            TraceEditSupport.AddConnection(new TracePointReference(edit, line.Edge, 0), d);
            var b = new TracePointReference(edit, edit.Trace.Trace.Components.SelectMany(x => x.Nodes).Single(n => n.Position.X == 10 && n.Position.Y == 2));
            Assert.Equal(4, edit.Trace.Trace.Components.Sum(x => x.Nodes.Length));

            // The trace tool's split removes the connection B–D in this mode.
            var (b0, d0) = (b, d);
            TraceEditSupport.RemoveConnection(ref b, ref d, RemovalCleanupMode.CollapseBranch);

            var nodes = edit.Trace.Trace.Components.SelectMany(x => x.Nodes).Select(n => n.Position.X).OrderBy(x => x).ToArray();
            Assert.Equal(new double[] { 2, 20 }, nodes); // D was left alone and B is no branch point any more
            var edge = Assert.Single(edit.Trace.Trace.Components.SelectMany(x => x.Edges));
            Assert.Contains(edge.SupportingPoints, p => p.X == 10 && p.Y == 2); // B lies on the joined line
            Assert.Null(b);
            Assert.Null(d);

            // Without collapsing, B stays a node of two edges.
            Assert.NotNull(session.Undo());
            Assert.Equal(4, edit.Trace.Trace.Components.Sum(x => x.Nodes.Length));
            TraceEditSupport.RemoveConnection(ref b0, ref d0, RemovalCleanupMode.DanglingNodes);
            Assert.Equal(3, edit.Trace.Trace.Components.Sum(x => x.Nodes.Length));
        }
    }
}
