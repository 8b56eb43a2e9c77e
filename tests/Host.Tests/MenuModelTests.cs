using System.Linq;
using System.Windows.Forms;
using calnera;
using calnera.browser;
using calnera.browser.menus;
using calnera.browser.runtime;
using Xunit;

namespace Host.Tests
{
    /// <summary>An action plug-in as the plug-ins write them.</summary>
    public class TestActionPlugin : IPlugin, IActionProvider, IMenuToolbarProvider
    {
        public object getExtensionObject(string extensionPointId) { return this; }

        public void registerActions(ActionManager actionManager)
        {
            actionManager.addAction(new TestAction("test.second", "Second", "Data/Color"));
            actionManager.addAction(new TestAction("test.first", "First", "Data/Color"), null, new NeverValid());
            actionManager.addAction(new TestAction("test.third", "Third", null));
            actionManager.addAction(new TestAction("test.alpha", "Alpha", "Data/Color"));
            actionManager.addAction(new TestAction("test.other", "Other", "Data/Tools"), new NeverEnabled());
        }

        public void RegisterMenuToolbarManager(IMenuToolbarRegistry menuToolbarRegistry)
        {
        }

        public void RegisterMenuToolbarEntries(IMenuToolbarRegistry menuToolbarRegistry)
        {
            menuToolbarRegistry.AddEntry(new MenuToolbarLocation(BrowserUI.MainMenuId, "Data", "Tools"), new GroupMenuManager("empty"));
        }
    }

    public class TestAction : UIContributionInfo
    {
        public int Runs;

        public TestAction(string id, string label, string menubarPath)
        {
            this.id = id;
            this.label = label;
            this.menubarPath = menubarPath;
        }

        public override void Run(ViewerContext viewerContext, object userData) { Runs++; }
    }

    public class NeverValid : UIContributionValidator
    {
        public override bool isValid(ViewerContext viewerContext) { return false; }
    }

    public class NeverEnabled : UIContributionEnabler
    {
        public override bool isEnabled(ViewerContext viewerContext) { return false; }
    }

    [Collection("Host")]
    public class MenuModelTests
    {
        private class Bar : IMenuToolBar
        {
            public string Id => BrowserUI.MainMenuId;
            public ViewerContext ViewerContext => null;
            public calnera.browser.ui.IBrowserWindow Window => null;
            public object Selection => null;
            public MenuToolBarKind Kind => MenuToolBarKind.Menu;
            public System.Drawing.Size IconSize => new System.Drawing.Size(16, 16);
        }

        [Fact]
        public void MainMenuIsBuiltFromTheRegisteredProviders()
        {
            Browser.ExtensionRegistry = new ExtensionRegistry(new IPlugin[] { new TestActionPlugin() });
            BrowserUI.InitContributions();

            MenuToolbarManager data = BrowserUI.Menus.GetMenuToolbarManager(BrowserUI.MainMenuId).GetGroup("Data") as MenuToolbarManager;
            Assert.NotNull(data);
            using (ToolStripMenuItem menu = new ToolStripMenuItem("Data"))
            {
                data.FillMenubar(new Bar(), menu.DropDownItems);
                var items = menu.DropDownItems.Cast<ToolStripItem>().ToList();

                // Groups in order of registration, a separator between, sorted by label; the
                // invalid action left out, the disabled one shown disabled; the empty group adds
                // nothing.
                Assert.Equal(new[] { "Alpha", "Second", "", "Other" }, items.Select(i => i is ToolStripSeparator ? "" : i.Text));
                Assert.True(items[0].Enabled);
                Assert.False(items[3].Enabled);
            }
        }

        /// <summary>An action that starts its work as a job, as the plug-ins' long actions do.</summary>
        private class JobAction : UIContributionInfo
        {
            public readonly System.Threading.ManualResetEventSlim Release = new System.Threading.ManualResetEventSlim();
            public calnera.browser.jobs.Job Started;

            public JobAction() { id = "test.job"; label = "Long Work"; menubarPath = "Data/Work"; }

            public override void Run(ViewerContext viewerContext, object userData)
            {
                Started = new WorkJob(Release);
                Browser.JobManager.schedule(Started);
            }
        }

        private class WorkJob : calnera.browser.jobs.Job
        {
            private readonly System.Threading.ManualResetEventSlim m_release;

            public WorkJob(System.Threading.ManualResetEventSlim release) { m_release = release; Name = "Long work"; }

            public override calnera.browser.jobs.JobResult run(calnera.ImageAbstraction.IProgressMonitor monitor)
            {
                monitor.BeginTask("work", 4);
                monitor.Worked(1);
                m_release.Wait(5000);
                monitor.Worked(3);
                monitor.Done();
                return calnera.browser.jobs.JobResult.OK;
            }
        }

        private class JobActionPlugin : IPlugin, IActionProvider
        {
            public readonly JobAction Action = new JobAction();

            public object getExtensionObject(string extensionPointId) { return this; }

            public void registerActions(ActionManager actionManager) { actionManager.addAction(Action); }
        }

        [Fact]
        public void MenuItemStartsTheActionsJob_TheStatusBarShowsItUntilItFinishes()
        {
            JobActionPlugin plugin = new JobActionPlugin();
            Browser.ExtensionRegistry = new ExtensionRegistry(new IPlugin[] { plugin });
            BrowserUI.InitContributions();

            using (ToolStripMenuItem menu = new ToolStripMenuItem("Data"))
            using (var status = new calnera.browser.jobs.JobProgressStatus(Browser.JobManager))
            {
                BrowserUI.Menus.GetMenuToolbarManager(BrowserUI.MainMenuId).GetGroup("Data").FillMenubar(new Bar(), menu.DropDownItems);
                ToolStripItem item = menu.DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == "Long Work");

                item.PerformClick();

                Assert.NotNull(plugin.Action.Started);
                Assert.True(System.Threading.SpinWait.SpinUntil(() => status.ShownJob == plugin.Action.Started && status.ShownJob.ProgressMonitor?.Percentage == 25, 5000));
                plugin.Action.Release.Set();
                Assert.True(System.Threading.SpinWait.SpinUntil(() => status.ShownJob == null, 5000));
                Assert.Equal(calnera.browser.jobs.JobState.Completed, plugin.Action.Started.State);
            }
        }

        [Fact]
        public void RunActionRunsOnlyValidAndEnabledActions()
        {
            ActionManager manager = new ActionManager();
            TestAction valid = new TestAction("a", "A", null), invalid = new TestAction("b", "B", null), disabled = new TestAction("c", "C", null);
            manager.addAction(valid);
            manager.addAction(invalid, null, new NeverValid());
            manager.addAction(disabled, new NeverEnabled());

            Assert.True(manager.runActionWithLogging("a", null, null, "test"));
            Assert.False(manager.runAction("b", null));
            Assert.False(manager.runAction("c", null));
            Assert.False(manager.runAction("missing", null));
            Assert.Equal(new[] { 1, 0, 0 }, new[] { valid.Runs, invalid.Runs, disabled.Runs });
        }

        private class RecordingTool : ToolInfo
        {
            public static readonly System.Collections.Generic.List<string> Log = new System.Collections.Generic.List<string>();
            public bool Refuse;

            public RecordingTool(string id) { this.id = id; }

            public override bool onActivateTool(Tool tool, bool resume, object userState) { Log.Add(id + "+"); return !Refuse; }

            public override bool onDeactivateTool(Tool tool, bool suspend) { Log.Add(id + "-"); return true; }
        }

        [Fact]
        public void ActivatingAToolDeactivatesTheActiveOneUnlessItDoesNotApply()
        {
            ToolManager manager = new ToolManager();
            RecordingTool a = new RecordingTool("a"), refusing = new RecordingTool("b") { Refuse = true }, invalid = new RecordingTool("c");
            manager.addTool(a);
            manager.addTool(refusing);
            manager.addTool(invalid, new NeverValid());
            RecordingTool.Log.Clear();

            Assert.True(manager.activateTool(a, null, null));
            Assert.False(manager.activateTool(invalid, null, null));
            Assert.Same(a, manager.getActiveTool().Info);
            Assert.False(manager.activateTool(refusing, null, null));
            Assert.Null(manager.getActiveTool());
            Assert.Equal(new[] { "a+", "a-", "b+" }, RecordingTool.Log);
        }
    }
}
