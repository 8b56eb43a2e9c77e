using System;
using System.Drawing;
using System.IO;
using System.Linq;
using calnera;
using calnera.browser;
using calnera.ImageAbstraction;
using calnera.objectstore.features;
using calnera.vision.launcher;
using calneraPro;
using Xunit;

namespace ObjectStore.Tests
{
    /// <summary>The object store UI plug-in as the program starts it: its Objects menu entry, drawing tools and object settings palette.</summary>
    [Collection("Documents")]
    public class ObjectStoreUIPluginTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "uiplugin-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "uipluginhost-" + Guid.NewGuid().ToString("N") + ".xml");
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();

        public ObjectStoreUIPluginTests()
        {
            FeatureRegistry.Stop();
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile, EnabledPlugins = new[] { "calnera.objectstore.integration", "calnera.objectstoreui" } },
                AppDomain.CurrentDomain.BaseDirectory);
        }

        public void Dispose()
        {
            foreach (var d in Browser.DocumentHandler.getOpenDocuments())
                Browser.DocumentHandler.closeDocument(d);
            m_launcher.Shutdown();
            File.Delete(m_preferencesFile);
            File.Delete(m_file);
        }

        [Fact]
        public void ObjectsEntryToolsAndPalette_AreRegisteredByThePlugin()
        {
            UIContributionInfo objects = BrowserUI.ActionManager.getAction("objectstoreui.actions.ShowDialog");
            Assert.Equal("Objects...", objects.label);
            Assert.False(BrowserUI.ActionManager.isEnabled(objects, new ViewerContext()));

            var scope = new ScopeDescription("scope1", 1, PixelType.UInt16, 1, 1, new Rectangle(0, 0, 16, 16));
            Document document = Browser.DocumentHandler.createDocument(m_file, new StackDescription(scope));
            var context = new ViewerContext();
            context.setDocument(document);
            Assert.True(BrowserUI.ActionManager.isEnabled(objects, context));

            // Deleting needs a selection; the drawing tools are offered in the 2D viewer only.
            UIContributionInfo delete = BrowserUI.ActionManager.getAllActions().Single(a => a.GetType().Name == "DeleteObjectsAction");
            Assert.False(BrowserUI.ActionManager.isEnabled(delete, context));
            string[] tools = BrowserUI.ToolManager.getAllTools().Select(t => t.GetType().Name).ToArray();
            Assert.Subset(tools.ToHashSet(), new[] { "DropObjectToolInfo", "DrawToolInfo", "MoveToolInfo", "MagicWandToolInfo" }.ToHashSet());
            Assert.Contains(BrowserUI.PaletteManager.getPanels(), p => p.GetType().Name == "ObjectSettingsPanelDescriptor");
        }
    }
}
