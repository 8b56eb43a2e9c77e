using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using calnera;
using calnera.browser;
using calnera.ImageAbstraction;
using calnera.scripting.ipc;
using Xunit;

namespace Scripting.Tests
{
    // The Run Script and Cancel Script entries as the scripting plug-in contributes them, on the
    // scripting support the other tests of this class start.
    public partial class PythonScriptTests
    {
        private static readonly Lazy<ActionManager> Entries = new Lazy<ActionManager>(() =>
        {
            var actions = new ActionManager();
            new RunScriptPlugin().registerActions(actions);
            return actions;
        });

        [Fact]
        public void RunScriptEntryFitsTheColourRangesOfTheOpenDocument()
        {
            string file = Path.Combine(Path.GetTempPath(), "menu-fitted-" + Guid.NewGuid().ToString("N") + ".sis");
            Document created = Browser.DocumentHandler.createDocument(file, new StackDescription(new ScopeDescription("scope1", 1, PixelType.UInt8, 1, 1, new Rectangle(0, 0, 10, 10))));
            Assert.True(created.TryGetImageStack().DefaultScope.WriteChannelData(Enumerable.Range(100, 100).Select(v => (byte)v).ToArray(), new Rectangle(0, 0, 10, 10), 0, 0, 0));
            created.Save();
            Browser.DocumentHandler.closeDocument(created);
            ViewerContext viewer = BrowserUI.ViewerManager.openViewer(Browser.DocumentHandler.getDocumentForFile(file, false));
            var finished = new ManualResetEventSlim();
            ScriptFinishedEventHandler onFinished = e => finished.Set();
            Support.ScriptRunner.ScriptFinished += onFinished;
            try
            {
                string script = WriteScript("import calnera\n" +
                    "calnera.App.get_active_viewer().get_document().get_default_imageset().calculate_color_ranges(0, 0)\n");

                Entries.Value.getAction(RunScriptAction.ID).Run(viewer, script);

                Assert.True(finished.Wait(30000));
                ChannelSettings settings = null;
                for (int i = 0; i < 100 && (settings == null || settings.RangeMax == 255); i++, Thread.Sleep(100))
                    settings = viewer.getDocument().ImageContainer.DefaultImage.GetChannelSettings(0);
                Assert.Equal(new[] { 102.0, 199.0 }, new[] { settings.RangeMin, settings.RangeMax });
            }
            finally
            {
                Support.ScriptRunner.ScriptFinished -= onFinished;
                BrowserUI.ViewerManager.closeViewer(BrowserUI.ViewerManager.getViewer(viewer));
                File.Delete(file);
            }
        }

        [Fact]
        public void CancelScriptEntryIsEnabledWhileAScriptRunsAndStopsIt()
        {
            ActionManager actions = Entries.Value;
            UIContributionInfo cancel = actions.getAction(CancelScriptAction.ID);
            var finished = new ManualResetEventSlim();
            ScriptFinishedEventHandler onFinished = e => finished.Set();
            Support.ScriptRunner.ScriptFinished += onFinished;
            try
            {
                actions.getAction(RunScriptAction.ID).Run(null, WriteScript("import time\ntime.sleep(60)\n"));
                Assert.True(actions.isEnabled(cancel, null));

                Thread.Sleep(500);
                cancel.Run(null, null);

                Assert.True(finished.Wait(20000));
                Assert.False(actions.isEnabled(cancel, null));
            }
            finally
            {
                Support.ScriptRunner.ScriptFinished -= onFinished;
            }
        }
    }
}
