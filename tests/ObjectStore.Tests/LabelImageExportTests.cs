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
using calnera.objectstore.features;
using calnera.ObjectLabelImageConversion;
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
            create.SetScope(m_document.GetObjectStoreFactory(false).GetScopeID(m_document.ImageContainer.DefaultImage));
            Assert.True(m_document.executeCommand(create));
            return create.CreatedObjectId;
        }

        /// <summary>The bounds of what the export would write, with its source made as the action makes it.</summary>
        private ObjectBounds ExportedBounds(StackViewModel model)
        {
            var source = new ObjectStorageExportSource
            {
                Document = m_document,
                ObjectStoreFactory = m_document.GetObjectStoreFactory(false),
                RegionOfInterest = new ObjectBounds(0, 15, 0, 11, 0, 0, 0, 0),
                Selections = ExportLabeledImageAction.GetSelections(model, new[] { ObjectTypes.Region, ObjectTypes.Segment, ObjectTypes.Marker }).ToArray()
            };
            source.InitLoadingObjects();
            try
            {
                return source.GetObjectBounds(0, 0, 0, 0);
            }
            finally
            {
                source.FinishLoadingObjects();
            }
        }

        [Fact]
        public void TheViewSelectionIsExportedElseEveryObjectOfTheScope()
        {
            long a = CreateRegion(1), b = CreateRegion(5), c = CreateRegion(9);
            var viewer = new ViewerContext();
            viewer.setDocument(m_document);
            StackViewModel model = viewer.getStackViewModel();

            ObjectBounds all = ExportedBounds(model);
            // Region bounds end one past the last pixel column: x 9..10 gives X2 = 11.
            Assert.Equal(1, all.X1);
            Assert.Equal(11, all.X2);

            model.getViewSelection().Set(b);
            ObjectBounds selected = ExportedBounds(model);
            Assert.Equal(5, selected.X1);
            Assert.Equal(7, selected.X2);
        }
    }
}
