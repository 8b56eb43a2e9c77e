using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using calnera;
using calnera.browser;
using calnera.browser.drawing;
using calnera.deeplearning.sam;
using calnera.ImageAbstraction;
using calnera.ImageAbstraction.Sis;
using calnera.objectstore;
using calnera.objectstore.features;
using calnera.objectstoreui.tools;
using calnera.vision.launcher;
using calneraPro;
using Xunit;

namespace ObjectStore.Tests
{
    /// <summary>Draw objects tool of the 2D viewer: shapes drawn in its modes become objects of the open document when applied.</summary>
    [Collection("Documents")]
    public class DrawToolTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "drawtool-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "drawtoolhost-" + Guid.NewGuid().ToString("N") + ".xml");
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();
        private readonly Form m_mainWindow = new Form();

        public DrawToolTests()
        {
            FeatureRegistry.Stop();
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile, EnabledPlugins = new[] { "calnera.objectstore.integration" } },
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
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt16, 1, 1, new Rectangle(0, 0, 64, 64));
            Document document = Browser.DocumentHandler.createDocument(m_file, new StackDescription(scope));
            ViewerContext viewer = BrowserUI.ViewerManager.openViewer(document);
            viewer.setViewerBounds(new Rectangle(0, 0, 64, 64));
            return viewer;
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

        private static StorageObject[] Objects(Document document)
        {
            using (var commands = document.GetObjectStoreFactory(false).CreateCommands())
                return commands.GetObjects().ToArray();
        }

        [Fact]
        public void PolygonDrawnAndAppliedBecomesAnObject_AndUndoRemovesIt()
        {
            ViewerContext viewer = OpenViewer();
            Document document = viewer.getDocument();
            var info = new DrawToolInfo();
            var tool = new Tool(info, viewer);
            Assert.True(info.onActivateTool(tool, false, null));
            DrawTool drawTool = info.Find(viewer);

            // P is the polygon mode's shortcut.
            ViewerInput.Key(viewer, Keys.P);
            Assert.Equal(DrawToolMode.Polygon, drawTool.Model.Mode);

            // A rectangular polygon dragged from (10,10) over (30,10) and (30,20) to (10,20).
            ViewerInput.DragRectangle(viewer, 10, 10, 30, 20);
            // A click beside the finished polygon hands it to the object being drawn.
            ViewerInput.Move(viewer, 50, 50, MouseButtons.None);
            ViewerInput.Down(viewer, 50, 50);
            ViewerInput.Up(viewer, 50, 50);
            Assert.True(drawTool.Model.IsDirty);
            Assert.Empty(Objects(document));

            ToolStripItem apply = drawTool.OptionsBar.ToolStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == "Apply Changes");
            WaitFor(() => apply.Enabled);
            apply.PerformClick();

            // The new object is made by a job.
            WaitFor(() => Objects(document).Length > 0 && document.getCommandStack().canUndo());
            StorageObject drawn = Assert.Single(Objects(document));
            Assert.Equal(new[] { 10, 30, 10, 20 }, new[] { drawn.Bounds.X1, drawn.Bounds.X2, drawn.Bounds.Y1, drawn.Bounds.Y2 });
            Assert.False(drawTool.Model.IsDirty);

            Assert.True(document.getCommandStack().undo());
            Assert.Empty(Objects(document));
            info.onDeactivateTool(tool, false);
        }

        [Fact]
        public void AfterDeletingAPolygonNotYetHandedOverANewOneCanBeDrawn()
        {
            ViewerContext viewer = OpenViewer();
            var info = new DrawToolInfo();
            var tool = new Tool(info, viewer);
            Assert.True(info.onActivateTool(tool, false, null));
            DrawTool drawTool = info.Find(viewer);
            ViewerInput.Key(viewer, Keys.P);

            // A polygon dragged from (10,10) to (10,20), deleted while the pointer rests on it.
            ViewerInput.DragRectangle(viewer, 10, 10, 30, 20);
            ViewerInput.Move(viewer, 20, 15);
            drawTool.DeleteSelectedShape();

            // A second polygon elsewhere, handed over by a click beside it.
            ViewerInput.DragRectangle(viewer, 40, 40, 60, 50);
            ViewerInput.MoveAndClick(viewer, 5, 60);
            Assert.True(drawTool.Model.IsDirty);
            info.onDeactivateTool(tool, false);
        }

        [Fact]
        public void AiModeWithoutSamModelsSaysSoAndStaysWithTheBrush()
        {
            Assert.False(File.Exists(Path.Combine(SamUtil.ModelDirectory, "VIT_B_encoder.onnx")));
            Assert.False(File.Exists(Path.Combine(SamUtil.ModelDirectory, "VIT_L_encoder.onnx")));
            ViewerContext viewer = OpenViewer();
            var info = new DrawToolInfo();
            var tool = new Tool(info, viewer);
            Assert.True(info.onActivateTool(tool, false, null));
            DrawTool drawTool = info.Find(viewer);
            ViewerInput.Key(viewer, Keys.P);

            // The missing models are reported in a message box, which the timer closes.
            string caption = null;
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != m_mainWindow && f.Modal);
                    if (box == null)
                        return;
                    caption = box.Text;
                    box.Close();
                };
                timer.Start();
                // A is the AI-assisted (SAM) mode's shortcut.
                ViewerInput.Key(viewer, Keys.A);
            }

            Assert.Equal("Error", caption);
            Assert.Equal(DrawToolMode.Brush, drawTool.Model.Mode);
            info.onDeactivateTool(tool, false);
        }

        [Fact]
        public void PickingAnotherClassInTheClassChoiceRaisesValueChanged()
        {
            ViewerContext viewer = OpenViewer();
            var info = new DrawToolInfo();
            var tool = new Tool(info, viewer);
            Assert.True(info.onActivateTool(tool, false, null));
            DrawTool drawTool = info.Find(viewer);
            var classes = new IDrawObjectsClass[] { new DrawObjectsClass { Name = "Nuclei", Style = new StyleRule() }, new DrawObjectsClass { Name = "Cells", Style = new StyleRule() } };
            drawTool.Model.ActiveDrawObjectsApp = new ClassesApp { Classes = classes, ActiveClass = classes[0] };
            var choice = new ActiveDrawClassChoice(drawTool);
            int raised = 0;
            choice.ValueChanged += (s, e) => raised++;

            choice.Value = 1;

            Assert.Same(classes[1], drawTool.Model.ActiveSimpleDrawClass);
            Assert.Equal(1, raised);
            drawTool.Model.ActiveDrawObjectsApp = null;
            info.onDeactivateTool(tool, false);
        }

        private class ClassesApp : IDrawObjectsApp
        {
            public string Name => "Classes";
            public Image Icon => null;
            public IDrawObjectsClass ActiveClass { get; set; }
            public IDrawObjectsClass[] Classes { get; set; }
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged { add { } remove { } }
        }
    }

    /// <summary>
    /// Mouse and key input to the program's 2D viewer, raised on its mouse and key control as the
    /// window system raises it.
    /// </summary>
    internal static class ViewerInput
    {
        private static void Raise(Control control, string method, EventArgs e)
        {
            typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { e.GetType() }, null).Invoke(control, new object[] { e });
        }

        private static Control MouseControl(ViewerContext viewer) => BrowserUI.ViewerManager.getViewer(viewer).getMouseControl();

        public static void Move(ViewerContext viewer, int x, int y, MouseButtons buttons = MouseButtons.None) => Raise(MouseControl(viewer), "OnMouseMove", new MouseEventArgs(buttons, 0, x, y, 0));

        public static void Down(ViewerContext viewer, int x, int y) => Raise(MouseControl(viewer), "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));

        public static void Up(ViewerContext viewer, int x, int y) => Raise(MouseControl(viewer), "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));

        public static void Click(ViewerContext viewer, int x, int y)
        {
            Down(viewer, x, y);
            Up(viewer, x, y);
        }

        public static void MoveAndClick(ViewerContext viewer, int x, int y)
        {
            Move(viewer, x, y);
            Click(viewer, x, y);
        }

        /// <summary>Drags from (x1,y1) over (x2,y1) and (x2,y2) to (x1,y2) with the left button.</summary>
        public static void DragRectangle(ViewerContext viewer, int x1, int y1, int x2, int y2)
        {
            Down(viewer, x1, y1);
            Move(viewer, x2, y1, MouseButtons.Left);
            Move(viewer, x2, y2, MouseButtons.Left);
            Move(viewer, x1, y2, MouseButtons.Left);
            Up(viewer, x1, y2);
        }

        public static void Key(ViewerContext viewer, Keys key)
        {
            Control control = BrowserUI.ViewerManager.getViewer(viewer).getViewerControl().getKeyControl();
            Raise(control, "OnKeyDown", new KeyEventArgs(key));
            Raise(control, "OnKeyUp", new KeyEventArgs(key));
        }
    }
}
