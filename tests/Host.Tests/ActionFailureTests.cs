using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using calnera;
using calnera.browser;
using calnera.browser.menus;
using calnera.browser.runtime;
using calnera.ImageAbstraction;
using calnera.vision.launcher;
using calneraPro;
using Microsoft.Extensions.Logging;
using Xunit;

namespace Host.Tests
{
    /// <summary>What fails in a menu entry or a palette is reported through the host's error handler and the program goes on.</summary>
    [Collection("Host")]
    public class ActionFailureTests : IDisposable
    {
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "host-tests-" + Guid.NewGuid() + ".xml");
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();
        private readonly IErrorHandler m_previousHandler = Browser.ErrorHandler;
        private readonly RecordingErrorHandler m_errors = new RecordingErrorHandler();

        public ActionFailureTests()
        {
            Browser.ErrorHandler = m_errors;
        }

        public void Dispose()
        {
            Browser.ErrorHandler = m_previousHandler;
            m_launcher.Shutdown();
            File.Delete(m_preferencesFile);
        }

        private class RecordingErrorHandler : NullErrorHandler
        {
            public readonly List<ErrorDescription> Errors = new List<ErrorDescription>();

            public override ErrorSolution HandleError(ErrorDescription error)
            {
                Errors.Add(error);
                return base.HandleError(error);
            }
        }

        private class FailingAction : UIContributionInfo
        {
            private readonly Exception m_exception;

            public FailingAction(string id, string label, Exception exception)
            {
                this.id = id;
                this.label = label;
                menubarPath = "Data/Broken";
                m_exception = exception;
            }

            public override void Run(ViewerContext viewerContext, object userData) { throw m_exception; }
        }

        private class FailingPlugin : IPlugin, IActionProvider
        {
            public object getExtensionObject(string extensionPointId) { return this; }

            public void registerActions(ActionManager actionManager)
            {
                actionManager.addAction(new FailingAction("test.broken", "Broken", new NotSupportedException("The file is not an image stack")));
                actionManager.addAction(new FailingAction("test.licensed", "Licensed", new imagecore.license.LicenseException(3, "No licence key found")));
            }
        }

        private void StartHost()
        {
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile, DisabledPlugins = new[] { "Host.Tests" } },
                AppDomain.CurrentDomain.BaseDirectory);
        }

        private static ToolStripMenuItem Find(ToolStripItemCollection items, string text)
        {
            return items.OfType<ToolStripMenuItem>().Single(i => i.Text == text);
        }

        [Fact]
        public void FailingMenuEntryIsReportedNamingTheError_ALicenceRefusalByItsMessage()
        {
            Browser.ExtensionRegistry = new ExtensionRegistry(new IPlugin[] { new FailingPlugin() });
            BrowserUI.InitContributions();

            using (BrowserWindow window = new BrowserWindow())
            {
                ToolStripMenuItem data = Find(window.MenuBar.Items, "Data");
                Find(data.DropDownItems, "Broken").PerformClick();
                Find(data.DropDownItems, "Licensed").PerformClick();
            }

            Assert.Equal(new[] { "\"Broken\" failed: NotSupportedException: The file is not an image stack", "No licence key found" },
                m_errors.Errors.Select(e => e.Message));
            Assert.IsType<imagecore.license.LicenseException>(m_errors.Errors[1].Exception);
            // The log has an output, so the report reaches it.
            Assert.True(LogManager.GetLogger(typeof(ActionFailureTests)).IsEnabled(LogLevel.Error));
        }

        [Fact]
        public void WindowPaletteThatNeedsWpfReportsItCannotBeShownHere()
        {
            StartHost();

            using (BrowserWindow window = new BrowserWindow())
            {
                window.Show();
                Find(Find(window.MenuBar.Items, "Window").DropDownItems, "Histogram").PerformClick();
                Assert.Empty(window.OwnedForms);
                window.Close();
            }

            Assert.StartsWith("\"Histogram\" needs WPF, which can't be shown here (TypeLoadException: ", m_errors.Errors.Single().Message);
        }

        [Fact]
        public void ColocalizationAndAITrainingGuidanceAreOfferedInTheAnalysisMenu()
        {
            StartHost();

            using (BrowserWindow window = new BrowserWindow())
            {
                ToolStripMenuItem analysis = Find(window.MenuBar.Items, "Analysis");
                List<string> labels = analysis.DropDownItems.OfType<ToolStripItem>()
                    .SelectMany(i => new[] { i }.Concat((i as ToolStripMenuItem)?.DropDownItems.OfType<ToolStripItem>() ?? Enumerable.Empty<ToolStripItem>()))
                    .Select(i => i.Text).ToList();
                Assert.Contains("Colocalization...", labels);
                Assert.Contains("AI Training Guidance...", labels);
            }
        }
    }
}
