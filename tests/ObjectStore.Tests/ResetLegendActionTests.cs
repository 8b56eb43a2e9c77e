using System;
using System.Drawing;
using System.IO;
using calnera;
using calnera.browser;
using calnera.ImageAbstraction;
using calnera.ImageAbstraction.Sis;
using calnera.objectstoreui.actions;
using Xunit;

namespace ObjectStore.Tests
{
    /// <summary>"Restore Time Legend" (View → Options): the viewer shows the track (time) legend again.</summary>
    [Collection("Documents")]
    public class ResetLegendActionTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "legenddoc-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly Document m_document;

        public ResetLegendActionTests()
        {
            Browser.DocumentHandler.ImageContainerFactory = stack => new SisImageContainer(stack);
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt16, 2, 1, new Rectangle(0, 0, 16, 16));
            m_document = Browser.DocumentHandler.createDocument(m_file, new StackDescription(scope));
        }

        public void Dispose()
        {
            foreach (var viewer in BrowserUI.ViewerManager.getViewers())
                BrowserUI.ViewerManager.closeViewer(viewer);
            foreach (var d in Browser.DocumentHandler.getOpenDocuments())
                Browser.DocumentHandler.closeDocument(d);
            File.Delete(m_file);
            File.Delete(Path.ChangeExtension(m_file, ".objects"));
        }

        [Fact]
        public void RestoresTheTrackLegend_AndIsOfferedOnlyWhileAnotherLegendIsActive()
        {
            ViewerContext viewer = BrowserUI.ViewerManager.openViewer(m_document);
            LegendsManager legends = BrowserUI.LegendsManager;
            var action = new ResetLegendAction();
            var enabler = new ResetLegendActionEnabler();

            // Another legend (as a feature colouring shows one) is active.
            var other = legends.CreateLegend(m_document, viewer.getStackViewModel().getScope());
            legends.ActivateLegend(viewer, other);
            Assert.True(enabler.isEnabled(viewer));

            action.Run(viewer, null);
            Assert.Same(legends.TrackLegend, legends.GetActiveLegend(viewer));
            Assert.False(enabler.isEnabled(viewer));
            Assert.False(enabler.isEnabled(null));
        }
    }
}
