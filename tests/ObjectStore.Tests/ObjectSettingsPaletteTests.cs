using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using calnera;
using calnera.browser;
using calnera.browser.preferences;
using calnera.ImageAbstraction;
using calnera.ImageAbstraction.Sis;
using calnera.objectstore.styles;
using calnera.objectstoreui;
using calnera.visionui;
using Xunit;

namespace ObjectStore.Tests
{
    /// <summary>The "Object Settings" palette (109): its controller applies what the panel's model is set to.</summary>
    [Collection("Documents")]
    public class ObjectSettingsPaletteTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "objsettings-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly Document m_document;
        private readonly ObjectBoundingBoxMode m_boundingBox = ObjectStyleDefaults.BoundingBoxMode;
        private readonly IPreferencesService m_preferences = Browser.PreferencesService;
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "objsettings-" + Guid.NewGuid().ToString("N") + ".xml");

        public ObjectSettingsPaletteTests()
        {
            // The palette keeps which of its sections are open in the preferences.
            Browser.PreferencesService = new FilePreferencesService(m_preferencesFile);
            Browser.DocumentHandler.ImageContainerFactory = stack => new SisImageContainer(stack);
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt16, 1, 1, new Rectangle(0, 0, 16, 16));
            m_document = Browser.DocumentHandler.createDocument(m_file, new StackDescription(scope));
        }

        public void Dispose()
        {
            ObjectStyleDefaults.BoundingBoxMode = m_boundingBox;
            Browser.PreferencesService = m_preferences;
            File.Delete(m_preferencesFile);
            foreach (var viewer in BrowserUI.ViewerManager.getViewers())
                BrowserUI.ViewerManager.closeViewer(viewer);
            foreach (var d in Browser.DocumentHandler.getOpenDocuments())
                Browser.DocumentHandler.closeDocument(d);
            File.Delete(m_file);
            File.Delete(Path.ChangeExtension(m_file, ".objects"));
        }

        // The panel's model and controller are internal to the plug-in; its panel adapter makes them with a WPF control.
        private static readonly Assembly s_plugin = typeof(ResourceStrings).Assembly;

        private static void Set(object model, string property, object value)
        {
            model.GetType().GetProperty(property).SetValue(model, value);
        }

        private static object Get(object model, string property)
        {
            return model.GetType().GetProperty(property).GetValue(model);
        }

        [Fact]
        public void BoundingBoxAndShowObjectsAreAppliedOnlyWhileAViewerIsAttached()
        {
            ObjectStyleDefaults.BoundingBoxMode = ObjectBoundingBoxMode.None;
            ViewerContext viewer = BrowserUI.ViewerManager.openViewer(m_document);
            object model = Activator.CreateInstance(s_plugin.GetType("calnera.objectstoreui.palette.ObjectSettingsViewModel", true), true);
            var controller = (IDisposable)Activator.CreateInstance(s_plugin.GetType("calnera.objectstoreui.palette.ObjectSettingsController", true), model);

            // Without a viewer nothing is applied.
            Set(model, "ShowBoundingBox", true);
            Assert.Equal(ObjectBoundingBoxMode.None, ObjectStyleDefaults.BoundingBoxMode);

            controller.GetType().GetMethod("SetViewerContext", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(controller, new object[] { viewer });
            // Attaching refreshes the model from the viewer: no box is shown yet.
            Assert.False((bool)Get(model, "ShowBoundingBox"));

            Set(model, "ShowBoundingBox", true);
            Assert.Equal(ObjectBoundingBoxMode.Object, ObjectStyleDefaults.BoundingBoxMode);
            Assert.Equal(ObjectBoundingBoxMode.Object, viewer.getStackViewModel().ObjectSettings.BoundingBox);
            Set(model, "ObjectsWithBBIndex", 1);
            Assert.Equal(ObjectBoundingBoxMode.Rtree, ObjectStyleDefaults.BoundingBoxMode);
            // The refresh after the change keeps the panel's choice.
            Assert.True((bool)Get(model, "ShowBoundingBox"));
            Assert.Equal(1, (int)Get(model, "ObjectsWithBBIndex"));

            // Showing objects is the viewer's own setting.
            Assert.True(viewer.getStackViewModel().ObjectSettings.ShowObjects);
            Set(model, "ShowObjects", false);
            Assert.False(viewer.getStackViewModel().ObjectSettings.ShowObjects);

            controller.Dispose();
            Set(model, "ShowBoundingBox", false);
            Assert.Equal(ObjectBoundingBoxMode.Rtree, ObjectStyleDefaults.BoundingBoxMode);
        }
    }
}
