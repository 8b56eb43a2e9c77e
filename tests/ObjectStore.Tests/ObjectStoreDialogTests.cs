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
    /// Objects/Objects... as the program runs it: the dialog opens on the active viewer's document
    /// (without its statistics page where the chart control is missing, as under Mono), lists the
    /// document's objects, and a row selected selects the object in the viewer.
    /// </summary>
    [Collection("Documents")]
    public class ObjectStoreDialogTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "dialogdoc-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "dialoghost-" + Guid.NewGuid().ToString("N") + ".xml");
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();
        private readonly Form m_mainWindow = new Form();

        public ObjectStoreDialogTests()
        {
            FeatureRegistry.Stop();
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile, EnabledPlugins = new[] { "calnera.objectstore.integration", "calnera.objectstoreui" } },
                AppDomain.CurrentDomain.BaseDirectory);
            m_mainWindow.CreateControl();
            IntPtr handle = m_mainWindow.Handle;
            BrowserUI.SetMainWindow(m_mainWindow);
        }

        public void Dispose()
        {
            ObjectStoreDialog.FindInstance()?.Close();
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

        [Fact]
        public void ObjectsDialogListsTheDocumentsObjects_AndARowSelectedSelectsTheObject()
        {
            Document document = Browser.DocumentHandler.createDocument(m_file, new StackDescription(new ScopeDescription("scope1", 1, PixelType.UInt8, 1, 1, new Rectangle(0, 0, 32, 32))));
            long[] ids = new[] { new Rectangle(2, 2, 6, 6), new Rectangle(20, 20, 4, 4) }.Select(bounds =>
            {
                var create = new CreateRegionCommand(document, bounds, 0, 0, 0, 0);
                create.SetScope(document.GetObjectStoreFactory(false).GetScopeID(document.ImageContainer.DefaultImage));
                Assert.True(document.executeCommand(create));
                return create.CreatedObjectId;
            }).ToArray();
            ViewerContext viewer = BrowserUI.ViewerManager.openViewer(document);

            Assert.True(BrowserUI.ActionManager.runAction("objectstoreui.actions.ShowDialog", viewer, null));

            ObjectStoreDialog dialog = ObjectStoreDialog.FindInstance();
            Assert.NotNull(dialog);
            Assert.True(dialog.Visible);
            var table = (ObjectGridView)typeof(ObjectStoreDialog).GetField("m_topGridView", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(dialog);
            Func<long[]> rows = () => Enumerable.Range(0, table.ObjectModel.Items.Count).Select(i => table.ObjectModel.GetItemAt(i).Id).ToArray();
            var watch = Stopwatch.StartNew();
            while (rows().Length < 2 && watch.ElapsedMilliseconds < 20000)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            Assert.Equal(ids.OrderBy(i => i), rows().OrderBy(i => i));

            Assert.True(table.Selection.Set(Array.IndexOf(rows(), ids[1])));
            table.Selection.NotifyChanged();
            Assert.Equal(new[] { ids[1] }, viewer.getStackViewModel().getViewSelection().ToArray());
        }

        [Fact]
        public void CustomFeaturesOpensTheFeaturesDialog()
        {
            Document document = Browser.DocumentHandler.createDocument(m_file, new StackDescription(new ScopeDescription("scope1", 1, PixelType.UInt8, 1, 1, new Rectangle(0, 0, 32, 32))));
            ViewerContext viewer = BrowserUI.ViewerManager.openViewer(document);
            ListView list = null;
            EventHandler close = null;
            close = (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Name == "CustomizeFeaturesDialog");
                if (dialog == null)
                    return;
                Application.Idle -= close;
                list = (ListView)dialog.Controls.Find("m_featuresListView", true).Single();
                dialog.Close();
            };
            Application.Idle += close;

            Assert.True(BrowserUI.ActionManager.runAction("objectstoreui.actions.CustomFeatures", viewer, null));

            Application.Idle -= close;
            Assert.NotNull(list);
            Assert.Equal(2, list.SmallImageList.Images.Count);
        }
    }
}
