using System;
using System.Drawing;
using System.IO;
using calnera;
using calnera.browser;
using calnera.ImageAbstraction;
using calnera.vision.launcher;
using calneraPro;
using projection;
using Xunit;

namespace Image.Tests
{
    [Collection("Host")]
    public class ProjectionStorageTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "projection-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "projection-tests-" + Guid.NewGuid() + ".xml");
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();

        public void Dispose()
        {
            foreach (Document document in Browser.DocumentHandler.getOpenDocuments())
                Browser.DocumentHandler.closeDocument(document);
            m_launcher.Shutdown();
            File.Delete(m_file);
            File.Delete(m_preferencesFile);
        }

        [Fact]
        public void TargetScope_IsCreatedWithItsPixelSize_AndAPreviewStaysOutOfTheUndoHistory()
        {
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile }, AppDomain.CurrentDomain.BaseDirectory);
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt16, 1, 1, new Rectangle(0, 0, 4, 3));
            Document document = Browser.DocumentHandler.createDocument(m_file, new StackDescription(scope));
            int undos = document.getCommandStack().getNumberOfUndos();

            ProjectionStorage preview = ProjectionStorage.CreatePreviewStorage(document);
            Assert.True(preview.InitTargetScope(PixelType.UInt16, 2, new PixelSize(0.5, 0.5, 2)));
            Assert.Equal("projection", preview.Scope.Id);
            Assert.Equal(2, preview.Scope.Bounds.SizeC);
            Assert.Equal(0.5, preview.Scope.PixelSize.X, 6);
            Assert.Equal(2, preview.Scope.PixelSize.Z, 6);
            Assert.Equal(undos, document.getCommandStack().getNumberOfUndos());

            // A stored projection goes into the history and replaces an image set of its id.
            ProjectionStorage stored = ProjectionStorage.CreateStorage(document, "projection", "Max Projection");
            Assert.True(stored.InitTargetScope(PixelType.UInt16, 1, new PixelSize(1, 1, 1)));
            Assert.Equal("projection", stored.Scope.Id);
            Assert.Equal(1, stored.Scope.Bounds.SizeC);
            Assert.Equal(2, document.ImageContainer.ImageCount);
            Assert.True(document.getCommandStack().getNumberOfUndos() > undos);
        }
    }
}
