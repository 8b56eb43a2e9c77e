using System;
using System.Drawing;
using System.IO;
using calnera;
using calnera.browser;
using calnera.ImageAbstraction;
using calnera.ImageAbstraction.Sis;
using calnera.objectstore.commands;
using calnera.objectstore.features;
using calnera.objectstoreui.actions;
using Xunit;

namespace ObjectStore.Tests
{
    /// <summary>"Edit Region" (objects table / Objects menu) is offered for exactly one selected region, not for a marker or several objects.</summary>
    [Collection("Documents")]
    public class EditRegionEnablerTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "regiondoc-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly Document m_document;

        public EditRegionEnablerTests()
        {
            Browser.DocumentHandler.ImageContainerFactory = stack => new SisImageContainer(stack);
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt16, 1, 2, new Rectangle(0, 0, 16, 12));
            m_document = Browser.DocumentHandler.createDocument(m_file, new StackDescription(scope));
        }

        public void Dispose()
        {
            foreach (var d in Browser.DocumentHandler.getOpenDocuments())
                Browser.DocumentHandler.closeDocument(d);
            File.Delete(m_file);
            File.Delete(Path.ChangeExtension(m_file, ".objects"));
        }

        private long Created(AbstractCreateObjectCommand create)
        {
            create.SetScope(m_document.GetObjectStoreFactory(false).GetScopeID(m_document.ImageContainer.DefaultImage));
            Assert.True(m_document.executeCommand(create));
            return create.CreatedObjectId;
        }

        [Fact]
        public void EnabledForOneSelectedRegionOnly()
        {
            long region = Created(new CreateRegionCommand(m_document, new Rectangle(2, 2, 3, 3), 0, 0, 0, 0));
            long marker = Created(new CreateMarkerCommand(m_document, 8, 8, 0, 0));
            var viewer = new ViewerContext();
            viewer.setDocument(m_document);
            var selection = viewer.getStackViewModel().getViewSelection();
            var enabler = new EditRegionActionEnabler();

            Assert.False(enabler.isEnabled(viewer));
            selection.Set(region);
            Assert.True(enabler.isEnabled(viewer));
            selection.Set(marker);
            Assert.False(enabler.isEnabled(viewer));
            selection.SetRange(new[] { region, marker });
            Assert.False(enabler.isEnabled(viewer));
        }
    }
}
