using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using calnera;
using calnera.browser;
using calnera.browser.commands;
using calnera.ImageAbstraction;
using calnera.vision.launcher;
using calneraPro;
using imagecore.interop;
using infoview.commands;
using Xunit;
using Document = calnera.browser.Document;

namespace Image.Tests
{
    /// <summary>
    /// The info viewer's edit-structure commands on a document with three time points one second
    /// apart, run and taken back through the document's command stack.
    /// </summary>
    [Collection("Host")]
    public class EditStructureCommandTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "structure-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "structure-tests-" + Guid.NewGuid() + ".xml");
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();

        public void Dispose()
        {
            foreach (Document document in Browser.DocumentHandler.getOpenDocuments())
                Browser.DocumentHandler.closeDocument(document);
            m_launcher.Shutdown();
            File.Delete(m_file);
            File.Delete(Path.ChangeExtension(m_file, ".objects"));
            File.Delete(m_preferencesFile);
        }

        private Document CreateDocument()
        {
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile, DisabledPlugins = new[] { "Image.Tests" } },
                AppDomain.CurrentDomain.BaseDirectory);
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt16, 3, 1, new Rectangle(0, 0, 4, 4));
            Document document = Browser.DocumentHandler.createDocument(m_file, new StackDescription(scope));
            ScopeBasePtr scopePtr = document.TryGetImageStack().GetScope("scope1");
            scopePtr.SetEquidistantFrameTime(new DateTime(2024, 1, 1, 12, 0, 0, DateTimeKind.Utc), TimeSpan.FromSeconds(1));
            return document;
        }

        [Fact]
        public void RemoveFrameRange_RemovesTheTimePoints_AndUndoBringsThemBack()
        {
            Document document = CreateDocument();
            IImage5D image = document.ImageContainer.DefaultImage;
            var changes = new List<DocumentStructureChangedEventArgs>();
            document.StructureChanged += (s, e) => changes.Add(e);

            Assert.True(Browser.ExecuteCommand(new RemoveFrameRangeCommand(document, image, new[] { 2, 0, 2 })));
            Assert.Equal(1, document.TryGetImageStack().GetScope("scope1").FrameCount);
            Assert.Equal(DocumentStructureChangedType.RemovedTimePoints, changes.Single().Change);
            Assert.Equal(2, changes.Single().Count);

            Assert.True(CommandStack.Of(document).undo());
            Assert.Equal(3, document.TryGetImageStack().GetScope("scope1").FrameCount);
            Assert.Equal(DocumentStructureChangedType.FramesInserted, changes.Last().Change);
        }

        [Fact]
        public void ShiftFrames_MovesOnlyTheSelectedTimePoint_AndUndoRestoresIt()
        {
            Document document = CreateDocument();
            IImage5D image = document.ImageContainer.DefaultImage;
            ScopeBasePtr scope = document.TryGetImageStack().GetScope("scope1");
            DateTime before = scope.GetFrameTime(1);
            int timeChanges = 0;
            document.FrameTimeChanged += (s, e) => timeChanges++;

            Assert.True(Browser.ExecuteCommand(new ShiftFramesCommand(document, image, new[] { 1 }, TimeSpan.FromSeconds(5))));
            scope = document.TryGetImageStack().GetScope("scope1");
            Assert.Equal(before.AddSeconds(5), scope.GetFrameTime(1));
            Assert.Equal(before.AddSeconds(1), scope.GetFrameTime(2));
            Assert.Equal(1, timeChanges);

            Assert.True(CommandStack.Of(document).undo());
            Assert.Equal(before, document.TryGetImageStack().GetScope("scope1").GetFrameTime(1));
            Assert.Equal(2, timeChanges);
        }

        [Fact]
        public void SetFrameInterval_SpacesConsecutiveFrames_AndRefusesAGap()
        {
            Document document = CreateDocument();
            IImage5D image = document.ImageContainer.DefaultImage;
            DateTime first = document.TryGetImageStack().GetScope("scope1").GetFrameTime(0);

            Assert.False(new calnera.browser.graph.SetFrameIntervalCommand(document, image, new[] { 0, 2 }, TimeSpan.FromSeconds(3)).canExecute());
            Assert.True(Browser.ExecuteCommand(new calnera.browser.graph.SetFrameIntervalCommand(document, image, new[] { 0, 1, 2 }, TimeSpan.FromSeconds(3))));
            ScopeBasePtr scope = document.TryGetImageStack().GetScope("scope1");
            Assert.Equal(first.AddSeconds(3), scope.GetFrameTime(1));
            Assert.Equal(first.AddSeconds(6), scope.GetFrameTime(2));
        }

        [Fact]
        public void Defragmentation_SavesTheFile_AndIsNotUndoable()
        {
            Document document = CreateDocument();
            var command = new DefragmentationCommand(document, true);
            Assert.True(Browser.ExecuteCommand(command));
            Assert.False(CommandStack.Of(document).canUndo());
            Assert.True(File.Exists(m_file));
        }
    }
}
