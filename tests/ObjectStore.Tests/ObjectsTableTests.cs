using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using calnera;
using calnera.browser;
using calnera.ImageAbstraction;
using calnera.objectstore.commands;
using calnera.objectstore.features;
using calnera.objectstoreui.dialog;
using calnera.vision.launcher;
using calneraPro;
using Xunit;

namespace ObjectStore.Tests
{
    /// <summary>
    /// "Objects..." (Objects → Start): the objects table of the open document, sorted and filtered.
    /// The dialog itself is not made here: its statistics page needs charts that Mono's
    /// System.Windows.Forms.DataVisualization does not implement, so the test joins its table as
    /// the dialog's constructor does.
    /// </summary>
    [Collection("Documents")]
    public class ObjectsTableTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "tabledoc-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "tablehost-" + Guid.NewGuid().ToString("N") + ".xml");
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();
        private readonly Form m_mainWindow = new Form();
        private readonly Document m_document;

        public ObjectsTableTests()
        {
            FeatureRegistry.Stop();
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile, EnabledPlugins = new[] { "calnera.objectstore.integration", "calnera.objectstoreui" } },
                AppDomain.CurrentDomain.BaseDirectory);
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt16, 1, 4, new Rectangle(0, 0, 32, 32));
            m_document = Browser.DocumentHandler.createDocument(m_file, new StackDescription(scope));
            // The jobs hand their results to the UI thread through the main window.
            m_mainWindow.CreateControl();
            IntPtr handle = m_mainWindow.Handle;
            BrowserUI.SetMainWindow(m_mainWindow);
        }

        public void Dispose()
        {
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

        private long CreateRegion(Rectangle bounds, int plane, string name)
        {
            var create = new CreateRegionCommand(m_document, bounds, plane, plane, 0, 0);
            create.SetScope(m_document.GetObjectStoreFactory(false).GetScopeID(m_document.ImageContainer.DefaultImage));
            Assert.True(m_document.executeCommand(create));
            var rename = new RenameObjectsCommand(m_document) { ObjectName = name };
            rename.SetObjectId(create.CreatedObjectId);
            Assert.True(m_document.executeCommand(rename));
            return create.CreatedObjectId;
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

        /// <summary>The objects dialog's top table as its constructor joins it (grid, caching, actions, viewer link).</summary>
        private sealed class Table : IDisposable
        {
            public readonly Form Form = new Form { ClientSize = new Size(500, 300) };
            public readonly ObjectStoreDialogViewModel Model = new ObjectStoreDialogViewModel();
            public readonly Grid Grid = new Grid { Dock = DockStyle.Fill };
            public readonly ObjectStoreDialogEventHandler Events;
            public readonly ObjectGridViewActions Actions;

            public Table(ViewerContext viewer)
            {
                Events = new ObjectStoreDialogEventHandler(Model);
                Form.Controls.Add(Grid);
                Grid.Model = Model.ViewModel1;
                Grid.EnableCaching(Model.Data1.FeatureLoader, 1000, 50);
                Actions = new ObjectGridViewActions(Grid, Model.Controller1, null);
                Grid.Columns.AddRange(DialogSettings.ToFeatureColumns(null), false);
                Form.Show();
                Events.ViewerContext = viewer;
                Actions.ViewerContext = viewer;
                Model.Data1.FeatureLoader.Start();
            }

            public long[] Rows => Enumerable.Range(0, Model.ViewModel1.Items.Count).Select(i => Model.ViewModel1.GetItemAt(i).Id).ToArray();

            public void Dispose()
            {
                Model.Data1.FeatureLoader.Stop();
                Model.Controller1.CancelTasks();
                Events.ViewerContext = null;
                Form.Dispose();
            }
        }

        private sealed class Grid : ObjectGridView
        {
            public void ClickHeader(int column) => OnColumnHeaderMouseClick(new calnera.gridview.GridViewMouseEventArgs(column, -1, MouseButtons.Left, 1, 0, 0, 0));
        }

        [Fact]
        public void ObjectsTable_ListsTheDocumentsObjects_SortsByAClickedColumn_AndFollowsTheViewersFilter()
        {
            long onPlane2 = CreateRegion(new Rectangle(1, 1, 2, 2), 2, "cell C");
            long onPlane0 = CreateRegion(new Rectangle(10, 10, 6, 6), 0, "cell A");
            long onPlane1 = CreateRegion(new Rectangle(20, 2, 4, 4), 1, "cell B");
            ViewerContext viewer = BrowserUI.ViewerManager.openViewer(m_document);
            using (var table = new Table(viewer))
            {
                WaitFor(() => table.Rows.Length == 3);
                Assert.Equal(new[] { onPlane2, onPlane0, onPlane1 }, table.Rows);

                // A click on the name column's header sorts by name ascending, a second click
                // descending, a third drops the sorting.
                var names = table.Grid.GetFeatureColumns().Single(c => c.Feature.Id == KnownFeatures.FixedUIFeatures[0].FeatureId);
                int column = Array.IndexOf(table.Grid.Columns.ToArray(), names);
                table.Grid.ClickHeader(column);
                WaitFor(() => table.Rows.SequenceEqual(new[] { onPlane0, onPlane1, onPlane2 }));
                Assert.Equal(new[] { onPlane0, onPlane1, onPlane2 }, table.Rows);
                Assert.Equal(SortOrder.Ascending, ((FeatureColumn)table.Model.ViewModel1.SortColumn).SortIndicator);
                table.Grid.ClickHeader(column);
                WaitFor(() => table.Rows.SequenceEqual(new[] { onPlane2, onPlane1, onPlane0 }));
                Assert.Equal(new[] { onPlane2, onPlane1, onPlane0 }, table.Rows);
                table.Grid.ClickHeader(column);
                WaitFor(() => table.Rows.SequenceEqual(new[] { onPlane2, onPlane0, onPlane1 }));
                Assert.Equal(new[] { onPlane2, onPlane0, onPlane1 }, table.Rows);
                Assert.Null(table.Model.ViewModel1.SortColumn);

                // The viewer's object filter "current plane" limits the table to the objects of
                // the plane shown, and the table follows the viewer to another plane.
                StackViewModel stack = viewer.getStackViewModel();
                stack.setPlane(1);
                calnera.visionui.ObjectViewSettings settings = stack.ObjectSettings;
                settings.Primary = new calnera.visionui.ObjectFilterSettings { CurrentZ = true };
                stack.ObjectSettings = settings;
                WaitFor(() => table.Rows.SequenceEqual(new[] { onPlane1 }));
                Assert.Equal(new[] { onPlane1 }, table.Rows);
                stack.setPlane(2);
                WaitFor(() => table.Rows.SequenceEqual(new[] { onPlane2 }));
                Assert.Equal(new[] { onPlane2 }, table.Rows);
            }
        }

        [Fact]
        public void SelectingARowSelectsTheObjectInTheViewer_AndTheViewersSelectionSelectsItsRow()
        {
            long a = CreateRegion(new Rectangle(10, 10, 6, 6), 0, "cell A");
            long b = CreateRegion(new Rectangle(20, 2, 4, 4), 0, "cell B");
            ViewerContext viewer = BrowserUI.ViewerManager.openViewer(m_document);
            using (var table = new Table(viewer))
            using (var bottom = new ObjectGridView { Model = table.Model.ViewModel2 })
            {
                WaitFor(() => table.Rows.Length == 2);
                // As the dialog links its two tables with the viewer.
                var link = new ObjectGridViewSelectionAdapter(table.Model, table.Grid, bottom) { ViewerContext = viewer };
                ViewSelection viewSelection = viewer.getStackViewModel().getViewSelection();

                // A click on B's row makes B the viewer's selection (what the view highlights).
                Assert.True(table.Grid.Selection.Set(Array.IndexOf(table.Rows, b)));
                table.Grid.Selection.NotifyChanged();
                Assert.Equal(new[] { b }, viewSelection.ToArray());

                // Selecting A in the viewer selects A's row in the table.
                viewSelection.Set(a);
                WaitFor(() => table.Grid.Selection.GetObjectIds().SequenceEqual(new[] { a }));
                Assert.Equal(new[] { a }, table.Grid.Selection.GetObjectIds());
                link.ViewerContext = null;
            }
        }
    }
}
