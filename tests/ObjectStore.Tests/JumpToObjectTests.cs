using System;
using System.Drawing;
using System.IO;
using calnera;
using calnera.browser;
using calnera.browser.actions;
using calnera.ImageAbstraction;
using calnera.ImageAbstraction.Sis;
using calnera.objectstore.commands;
using calnera.objectstore.features;
using calnera.objectstoreui.actions;
using Xunit;

namespace ObjectStore.Tests
{
    /// <summary>"Jump to Object" (objects table, go-to-id menu): the viewer moves to the object's plane and selects it.</summary>
    [Collection("Documents")]
    public class JumpToObjectTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "jumpdoc-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly Document m_document;

        public JumpToObjectTests()
        {
            Browser.DocumentHandler.ImageContainerFactory = stack => new SisImageContainer(stack);
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt16, 1, 8, new Rectangle(0, 0, 16, 12));
            m_document = Browser.DocumentHandler.createDocument(m_file, new StackDescription(scope));
            BrowserUI.ActionManager.addAction(new JumpToObjectAction());
        }

        public void Dispose()
        {
            foreach (var d in Browser.DocumentHandler.getOpenDocuments())
                Browser.DocumentHandler.closeDocument(d);
            File.Delete(m_file);
            File.Delete(Path.ChangeExtension(m_file, ".objects"));
        }

        private long CreateRegion(int planeStart, int planeStop)
        {
            var create = new CreateRegionCommand(m_document, new Rectangle(5, 1, 2, 2), planeStart, planeStop, 0, 0);
            create.SetScope(m_document.GetObjectStoreFactory(false).GetScopeID(m_document.ImageContainer.DefaultImage));
            Assert.True(m_document.executeCommand(create));
            return create.CreatedObjectId;
        }

        [Fact]
        public void JumpMovesToTheObjectsMiddlePlaneAndSelectsIt()
        {
            long id = CreateRegion(4, 6);
            var viewer = new ViewerContext();
            viewer.setDocument(m_document);
            StackViewModel model = viewer.getStackViewModel();
            uint planeSeen = 0;
            viewer.PlaneChanged += (s, e) => planeSeen = model.getPlane();

            Assert.True(JumpToObject.Run(viewer, id, true, "test"));
            Assert.Equal(5u, model.getPlane());
            Assert.Equal(5u, planeSeen);
            Assert.Equal(id, model.getViewSelection().GetSingle());

            // A plane inside the object is kept unless the centre plane is forced.
            model.setPlane(4);
            JumpToObject.Run(viewer, new JumpToObject { ObjectId = id }, "test");
            Assert.Equal(4u, model.getPlane());
            JumpToObject.Run(viewer, new JumpToObject { ObjectId = id, ForceCenterPlane = true }, "test");
            Assert.Equal(5u, model.getPlane());
        }

        [Fact]
        public void NoObjectOrAnUnknownIdLeavesTheViewAsItIs()
        {
            CreateRegion(4, 6);
            var viewer = new ViewerContext();
            viewer.setDocument(m_document);
            StackViewModel model = viewer.getStackViewModel();
            model.getViewSelection().Set(99);

            JumpToObject.Run(viewer, 0, true, "test");
            JumpToObject.Run(viewer, 12345, true, "test");
            Assert.Equal(0u, model.getPlane());
            Assert.Equal(99, model.getViewSelection().GetSingle());
        }
    }
}
