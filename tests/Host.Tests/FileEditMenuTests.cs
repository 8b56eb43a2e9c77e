using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using calnera;
using calnera.browser;
using calnera.browser.commands;
using calnera.browser.runtime;
using calnera.ImageAbstraction;
using Xunit;

namespace Host.Tests
{
    /// <summary>
    /// The main window's File/Save, Edit/Undo and Redo on the active document, and the context its entries get;
    /// File/Exit closing the open documents.
    /// </summary>
    [Collection("Host")]
    public class FileEditMenuTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "edit-" + Guid.NewGuid().ToString("N") + ".sis");

        public void Dispose()
        {
            foreach (Viewer viewer in BrowserUI.ViewerManager.getViewers())
                BrowserUI.ViewerManager.closeViewer(viewer);
            foreach (Document d in Browser.DocumentHandler.getOpenDocuments())
                Browser.DocumentHandler.closeDocument(d);
            File.Delete(m_file);
        }

        private static ToolStripMenuItem Item(ToolStripItemCollection items, string text)
        {
            return items.OfType<ToolStripMenuItem>().Single(i => i.Text.StartsWith(text, StringComparison.Ordinal));
        }

        [Fact]
        public void UndoRedoFollowTheActiveDocumentsStack_SaveWritesIt()
        {
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt8, 1, 1, new Rectangle(0, 0, 4, 3));
            Document created = Browser.DocumentHandler.createDocument(m_file, new StackDescription(scope));
            created.Save();
            Assert.True(Browser.DocumentHandler.closeDocument(created));
            Browser.ExtensionRegistry = new ExtensionRegistry(new IPlugin[0]);
            BrowserUI.InitContributions();

            using (var window = new BrowserWindow())
            {
                ToolStripMenuItem save = Item(Item(window.MenuBar.Items, "File").DropDownItems, "Save");
                ToolStripItemCollection edit = Item(window.MenuBar.Items, "Edit").DropDownItems;
                Application.RaiseIdle(EventArgs.Empty);
                Assert.False(save.Enabled || Item(edit, "Undo").Enabled || Item(edit, "Redo").Enabled);

                Assert.True(Browser.ExecuteCommand(Browser.CommandFactory.getOpenFileCommand(m_file, new ViewerContextReference())));
                Document document = BrowserUI.ViewerManager.getActiveViewerContext().getDocument();
                Assert.True(Browser.ExecuteCommand(new AddScopeCommand(document, new ScopeBasePtrReference(), "added", PixelType.UInt8, 2)));
                Application.RaiseIdle(EventArgs.Empty);
                Assert.True(save.Enabled);
                Assert.False(Item(edit, "Redo").Enabled);

                Item(edit, "Undo").PerformClick();
                Assert.Equal(1, document.TryGetImageStack().ScopeCount);
                Assert.True(Item(edit, "Redo").Enabled);
                Assert.False(Item(edit, "Undo").Enabled);
                Item(edit, "Redo").PerformClick();
                Assert.Equal(2, document.TryGetImageStack().ScopeCount);

                save.PerformClick();
                Assert.True(BrowserUI.ViewerManager.closeViewer(BrowserUI.ViewerManager.getActiveViewer()));
                Assert.True(Browser.DocumentHandler.closeDocument(document));
            }
            Document reopened = Browser.DocumentHandler.getDocumentForFile(m_file, true);
            Assert.Equal(2, reopened.TryGetImageStack().ScopeCount);
        }

        [Fact]
        public void WithNoViewerOpen_MenuActionsGetAContextWithoutDocument()
        {
            var action = new RecordingAction();
            Browser.ExtensionRegistry = new ExtensionRegistry(new IPlugin[] { new RecordingPlugin(action) });
            BrowserUI.InitContributions();

            using (var window = new BrowserWindow())
            {
                Item(Item(window.MenuBar.Items, "File").DropDownItems, "Import...").PerformClick();
            }

            Assert.NotNull(action.Context);
            Assert.False(action.Context.hasDocument());
        }

        [Fact]
        public void FileMenuContributions_AreRefilledOnOpening_SoTheirEnablersSeeTheOpenDocument()
        {
            Document created = Browser.DocumentHandler.createDocument(m_file, new StackDescription(new ScopeDescription("scope1", 1, PixelType.UInt8, 1, 1, new Rectangle(0, 0, 4, 3))));
            created.Save();
            Assert.True(Browser.DocumentHandler.closeDocument(created));
            Browser.ExtensionRegistry = new ExtensionRegistry(new IPlugin[] { new RecordingPlugin(new RecordingAction(), new DocumentAvailableActionEnabler()) });
            BrowserUI.InitContributions();

            using (var window = new BrowserWindow())
            {
                ToolStripMenuItem file = Item(window.MenuBar.Items, "File");
                Assert.False(Item(file.DropDownItems, "Import...").Enabled);
                Assert.True(Browser.ExecuteCommand(Browser.CommandFactory.getOpenFileCommand(m_file, new ViewerContextReference())));
                window.Show();
                file.ShowDropDown();
                Assert.True(Item(file.DropDownItems, "Import...").Enabled);
                Assert.Equal(new[] { "Save", "Import..." }, file.DropDownItems.Cast<ToolStripItem>().Take(2).Select(i => i.Text));
                file.HideDropDown();
            }
        }

        [Fact]
        public void Exit_AsksOnlyForTheNeverSavedDocument_CancelKeepsAllOpen_SaveWritesItAndClosesAll()
        {
            string saved = Path.ChangeExtension(m_file, ".saved.sis");
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt8, 1, 1, new Rectangle(0, 0, 4, 3));
            Document unchanged = Browser.DocumentHandler.createDocument(saved, new StackDescription(scope));
            unchanged.Save();
            Document imported = Browser.DocumentHandler.createDocument(m_file, new StackDescription(scope));
            Browser.ExtensionRegistry = new ExtensionRegistry(new IPlugin[0]);
            BrowserUI.InitContributions();
            var asked = new System.Collections.Generic.List<string>();
            DialogResult answer = DialogResult.Cancel;
            EventHandler reply = (s, e) => Application.OpenForms.OfType<BrowserControls.CloseFileDialog>().ToList().ForEach(d => { asked.Add(d.MainInstruction); d.DialogResult = answer; });
            Application.Idle += reply;
            try
            {
                using (var window = new BrowserWindow())
                {
                    window.Show();
                    Item(Item(window.MenuBar.Items, "File").DropDownItems, "Exit").PerformClick();
                    Assert.True(window.Visible);
                    Assert.Equal(2, Browser.DocumentHandler.getOpenDocuments().Length);

                    answer = DialogResult.Yes;
                    Item(Item(window.MenuBar.Items, "File").DropDownItems, "Exit").PerformClick();
                    Assert.Empty(Browser.DocumentHandler.getOpenDocuments());
                }
            }
            finally
            {
                Application.Idle -= reply;
                File.Delete(saved);
                File.Delete(Path.ChangeExtension(saved, ".objects"));
            }
            string question = "Do you want to keep " + Path.GetFileName(m_file) + "?";
            Assert.Equal(new[] { question, question }, asked);
            Assert.Equal(1, Browser.DocumentHandler.getDocumentForFile(m_file, true).TryGetImageStack().ScopeCount);
        }

        private class RecordingAction : UIContributionInfo
        {
            public ViewerContext Context;
            public RecordingAction() { id = "test.import"; label = "Import..."; menubarPath = "File/ImportExport"; }
            public override void Run(ViewerContext viewerContext, object userData) { Context = viewerContext; }
        }

        private class RecordingPlugin : IPlugin, IActionProvider
        {
            private readonly RecordingAction m_action;
            private readonly UIContributionEnabler m_enabler;
            public RecordingPlugin(RecordingAction action, UIContributionEnabler enabler = null) { m_action = action; m_enabler = enabler; }
            public object getExtensionObject(string extensionPointId) { return this; }
            public void registerActions(ActionManager actionManager) { actionManager.addAction(m_action, m_enabler); }
        }

        private class UnloadablePage : PreferencePage
        {
            public int Applied;
            public Control getPreferencePageControl() { throw new FileNotFoundException("Could not load file or assembly 'WindowsFormsIntegration'"); }
            public string getPreferencePagePath() { return "Analysis"; }
            public void onPreferencePageApply() { Applied++; }
            public void onPreferencePageClose() { }
        }

        [Fact]
        public void PreferencesPageThatCantLoad_SaysSo_AndTheDialogKeepsItsButtons()
        {
            var wpf = new UnloadablePage();
            using (var dialog = new PreferencesDialog(new PreferencePage[] { wpf }, wpf))
            {
                Button ok = dialog.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>().Single(b => b.Text == "OK");
                string shown = null;
                dialog.Shown += (s, e) =>
                {
                    shown = string.Concat(dialog.Controls.OfType<Panel>().Where(p => !(p is FlowLayoutPanel)).SelectMany(p => p.Controls.OfType<Label>()).Select(l => l.Text));
                    ok.PerformClick();
                };
                Assert.Equal(DialogResult.OK, dialog.ShowDialog());
                Assert.StartsWith("This page can't be shown here.", shown);
            }
            Assert.Equal(0, wpf.Applied);
        }
    }
}
