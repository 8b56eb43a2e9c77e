using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using calnera;
using calnera.alignment;
using calnera.browser;
using calnera.browser.image;
using calnera.browser.menus;
using calnera.ImageAbstraction;
using calnera.vision.launcher;
using calneraPro;
using Xunit;

namespace Image.Tests
{
    [Collection("Host")]
    public class ScopeFusionTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "fusion-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "fusion-tests-" + Guid.NewGuid() + ".xml");
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();

        public void Dispose()
        {
            foreach (Viewer viewer in BrowserUI.ViewerManager.getViewers())
                BrowserUI.ViewerManager.closeViewer(viewer);
            foreach (Document document in Browser.DocumentHandler.getOpenDocuments())
                Browser.DocumentHandler.closeDocument(document);
            m_launcher.Shutdown();
            File.Delete(m_file);
            File.Delete(m_preferencesFile);
        }

        /// <summary>A document with a base and a moving image set of 6x1 pixels, 1 µm each.</summary>
        private Document CreateDocument(int movingChannels)
        {
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile }, AppDomain.CurrentDomain.BaseDirectory);
            var stack = new StackDescription(new ScopeDescription("base", 1, PixelType.UInt16, 1, 1, new Rectangle(0, 0, 6, 1)));
            stack.Scopes.Add(new ScopeDescription("moving", movingChannels, PixelType.UInt16, 1, 1, new Rectangle(0, 0, 6, 1)));
            Document document = Browser.DocumentHandler.createDocument(m_file, stack);
            ImageStackPtr imageStack = document.TryGetImageStack();
            Assert.True(imageStack.GetScope("base").WriteChannelData(new ushort[] { 10, 20, 30, 40, 50, 60 }, new Rectangle(0, 0, 6, 1), 0, 0, 0));
            Assert.True(imageStack.GetScope("moving").WriteChannelData(new ushort[] { 100, 200, 300, 400, 500, 600 }, new Rectangle(0, 0, 6, 1), 0, 0, 0));
            imageStack.GetScope("base").SetPixelSize(1, 1, 1);
            imageStack.GetScope("moving").SetPixelSize(1, 1, 1);
            return document;
        }

        [Fact]
        public void ManualFusion_BlendsTheShiftedMovingSetIntoANewImageSet_AndUndoRemovesIt()
        {
            Document document = CreateDocument(1);
            var descriptor = new RegistrationDescriptor(document);
            Assert.Equal("base", descriptor.BaseScope.Id);
            Assert.Equal("moving", descriptor.MovingScope.Id);
            descriptor.ActiveRegistrationType = RegistrationType.Manual;
            // The moving set lies 2 µm right of the base set.
            descriptor.setManualTransformation(new double[] { 0, 0, 0 }, new double[] { 1, 1, 1 }, new double[] { 2, 0, 0 });
            descriptor.TargetScopeName = "Fused";
            Assert.False(descriptor.HasError);

            var command = new ScopeFusionCommand(document, descriptor);
            // The command's last step on the job's thread; the document stays open until then.
            bool finished = false;
            command.CommandFinished += (sender, e) => finished = true;
            Assert.True(Browser.ExecuteCommand(command));
            DateTime end = DateTime.Now.AddSeconds(20);
            while (!finished && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }

            IImage5D fused = command.ResultScope;
            Assert.NotNull(fused);
            Assert.Equal(3, document.ImageContainer.ImageCount);
            var read = new ushort[6];
            Assert.True(fused.TryGetScope().ReadChannelData(new Rectangle(0, 0, 6, 1), new Rectangle(0, 0, 6, 1), read, 0, 0, 0));
            // Left of the moving set only the base values; then the mean of base x and moving x - 2.
            Assert.Equal(new ushort[] { 10, 20, 65, 120, 175, 230 }, read);

            Assert.True(command.canUndo());
            Assert.True(command.undo());
            Assert.Equal(2, document.ImageContainer.ImageCount);
        }

        [Fact]
        public void BlendingSameChannels_RefusesImageSetsWithDifferentChannelCounts()
        {
            Document document = CreateDocument(2);
            var descriptor = new RegistrationDescriptor(document);

            Assert.True(descriptor.HasError);
            Assert.Equal("The two image sets have different channel counts!", descriptor.ErrorMessage);

            descriptor.Channels = ChannelHandling.SeparateTransformation;
            Assert.False(descriptor.HasError);
        }

        [Fact]
        public void VolumeFusion_StandsInTheDataTransformMenu_EnabledWhileADocumentIsShown()
        {
            Document document = CreateDocument(1);
            UIContributionInfo action = BrowserUI.ActionManager.getAction("calnera.vision.volumefusion.OpenVolumeFusionAction");
            Assert.Equal("Volume Fusion...", action.label);
            // Beside the data transformation gallery, in the menu the program has for it.
            GroupMenuManager transform = ((MenuToolbarManager)BrowserUI.Menus.GetMenuToolbarManager(BrowserUI.MainMenuId).GetGroup("Data")).GetGroup("Transform");
            Assert.Contains(transform.Entries, e => e.Id == "datatransformationui.showdialog");
            Assert.Contains(transform.Entries, e => e.Id == action.id);

            Assert.False(BrowserUI.ActionManager.isEnabled(action, new ViewerContext()));
            ViewerContext viewer = BrowserUI.ViewerManager.openViewer(document);
            Assert.True(BrowserUI.ActionManager.isEnabled(action, viewer));
        }
    }
}
