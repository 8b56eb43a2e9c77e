using System;
using System.Drawing;
using System.IO;
using System.Linq;
using calnera;
using calnera.browser;
using calnera.browser.image;
using calnera.ImageAbstraction;
using calnera.ImageAbstraction.Sis;
using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstoreui.actions;
using Xunit;

namespace ObjectStore.Tests
{
    /// <summary>"Export Segments to Labeled Images": which objects of the viewed scope are exported.</summary>
    [Collection("Documents")]
    public class LabelImageExportTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "labeldoc-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly Document m_document;

        public LabelImageExportTests()
        {
            Browser.DocumentHandler.ImageContainerFactory = stack => new SisImageContainer(stack);
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt16, 1, 1, new Rectangle(0, 0, 16, 12));
            m_document = Browser.DocumentHandler.createDocument(m_file, new StackDescription(scope));
        }

        public void Dispose()
        {
            foreach (var d in Browser.DocumentHandler.getOpenDocuments())
                Browser.DocumentHandler.closeDocument(d);
            File.Delete(m_file);
            File.Delete(Path.ChangeExtension(m_file, ".objects"));
        }

        private long CreateRegion(int x)
        {
            var create = new CreateRegionCommand(m_document, new Rectangle(x, 1, 2, 2), 0, 0);
            Assert.True(m_document.executeCommand(create));
            return create.CreatedObjectId;
        }

        private long[] ExportedIds(StackViewModel model)
        {
            var selections = ExportLabeledImageAction.GetSelections(model, new[] { ObjectTypes.Region, ObjectTypes.Segment, ObjectTypes.Marker }).ToArray();
            using (var store = m_document.GetObjectStoreFactory(false).CreateStore())
                return selections.SelectMany(s => store.LoadObjects(s)).Select(o => o.Id).OrderBy(id => id).ToArray();
        }

        [Fact]
        public void TheViewSelectionIsExportedElseEveryObjectOfTheScope()
        {
            long a = CreateRegion(1), b = CreateRegion(5), c = CreateRegion(9);
            var viewer = new ViewerContext();
            viewer.setDocument(m_document);
            StackViewModel model = viewer.getStackViewModel();

            Assert.Equal(new[] { a, b, c }, ExportedIds(model));

            model.getViewSelection().Set(b);
            Assert.Equal(new[] { b }, ExportedIds(model));
        }
    }
}
