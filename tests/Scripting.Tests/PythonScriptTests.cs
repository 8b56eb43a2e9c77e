using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using calnera;
using calnera.analysis.core;
using calnera.analysis.operations.python;
using calnera.browser;
using calnera.browser.preferences;
using calnera.browser.runtime;
using calnera.ImageAbstraction;
using calnera.ImageAbstraction.Sis;
using calnera.scripting.ipc;
using calnera.scripting.ipc.jobs;
using calnera.scripting.ipc.preferences;
using calnera.scripting.ipc.start;
using TeltaTec.Scripting;
using TeltaTec.Scripting.PythonEnvironment;
using Xunit;

namespace Scripting.Tests
{
    [ScriptingModule("calnera_sample")]
    public class PyModule_calnera_sample
    {
    }

    [ScriptingType("calnera_sample.Calculator")]
    public class SampleCalculator
    {
        public static int add(int a, int b) => a + b;
    }

    /// <summary>
    /// A scripting plug-in as the program's plug-ins are: it hands the sample module and type to
    /// the "scripting.net" extension point.
    /// </summary>
    public class SampleScriptingPlugin : IPlugin, IScriptingPlugin
    {
        public object getExtensionObject(string extensionPointId) => this;

        public Type[] GetScriptingTypes() => new[] { typeof(PyModule_calnera_sample), typeof(SampleCalculator) };

        public Type[] GetScriptingExtensions() => null;
    }

    [Collection("Scripting")]
    public partial class PythonScriptTests
    {
        private static readonly string Package = Path.Combine(Path.GetTempPath(), "calnera-python-" + Guid.NewGuid());

        private static readonly IScriptingSupport Support;

        static PythonScriptTests()
        {
            // The program's plug-in host creates the scripting plug-in, which registers the
            // scripting support as a service; it finds the machine's python3 itself, and the path of
            // the program's Python package is a scripting preference.
            var host = new PluginHost(new calneraPro.CalneraProduct(), Path.Combine(Path.GetTempPath(), "scripting-prefs-" + Guid.NewGuid() + ".xml"))
            {
                EnabledPlugins = new[] { nameof(ScriptingIPCPlugin), nameof(SampleScriptingPlugin), "PythonColourManipulationPlugin",
                    "calnera.objectstore.integration", "ObjectStoreScriptingPlugin", "TracingScriptingPlugin", "TrackingScriptingPlugin", nameof(AnalysisOperationsPythonPlugin), "AnalysisIntegrationPlugin", "AnalysisScriptingPlugin" },
            };
            host.Start(new[] { AppDomain.CurrentDomain.BaseDirectory }, new NullProgressMonitor());
            Support = Browser.GetApplicationService<IScriptingSupport>();
            // Documents hold their image sets as the program's start makes them.
            Browser.DocumentHandler.ImageContainerFactory = stack => new SisImageContainer(stack);
            IPCPreferences.AdvancedExtendPythonPath = Package;
            Support.GenerateCode(Package, true);
            // As the program's start does: the parts reach the scripting support through ScriptingSupport.
            ScriptingSupport.Init(Support);
        }

        private static string WriteScript(string code)
        {
            string file = Path.Combine(Path.GetTempPath(), "script-" + Guid.NewGuid() + ".py");
            File.WriteAllText(file, code);
            return file;
        }

        [Fact]
        public void GeneratedPackageImportsInPython()
        {
            var python = Process.Start(new ProcessStartInfo("/usr/bin/python3", "-c \"import calnera_sample, calnera_core; print(calnera_sample.Calculator.TYPENAME)\"")
            {
                WorkingDirectory = Package,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });
            string output = python.StandardOutput.ReadToEnd();
            string errors = python.StandardError.ReadToEnd();
            python.WaitForExit();

            Assert.True(python.ExitCode == 0, errors);
            Assert.Equal("calnera_sample.Calculator", output.Trim());
        }

        [Fact]
        public void ScriptCallsTheProgramAndItsOutputComesBack()
        {
                        var output = new List<string>();
            var errors = new List<string>();
            string script = WriteScript("from calnera_sample import Calculator\nprint(Calculator.add(40, 2))\n");

            ScriptRunResult result = Support.ScriptRunner.runScriptFile(script, ScriptingTypeScope.FullAPI, new NullProgressMonitor(),
                ScriptStartedFrom.ScriptEditor, null, output.Add, errors.Add);

            Assert.True(result.Result == ScriptRunResult.RunResult.Success, result.Message + "\n" + string.Join("\n", errors) + string.Join("\n", output));
            Assert.Equal(new[] { "42" }, output);
        }

        [Fact]
        public void CallOfAMemberTheProgramDoesNotHaveFailsTheScript()
        {
            var errors = new List<string>();
            string script = WriteScript("from calnera.private import CallRemote\nCallRemote.call_static('calnera_sample.Calculator', 'subtract', [1, 2])\n");

            ScriptRunResult result = Support.ScriptRunner.runScriptFile(script, ScriptingTypeScope.FullAPI, new NullProgressMonitor(),
                ScriptStartedFrom.ScriptEditor, null, null, errors.Add);

            Assert.Equal(ScriptRunResult.RunResult.Failed, result.Result);
            Assert.Contains(errors, line => line.Contains("MemberNotFound"));
        }

        [Fact]
        public void ScriptReadsTheImageSizeOfTheDocumentInTheActiveViewer()
        {
            string file = Path.Combine(Path.GetTempPath(), "scripted-" + Guid.NewGuid().ToString("N") + ".sis");
            var scope = new ScopeDescription("scope1", 2, PixelType.UInt16, 3, 1, new Rectangle(0, 0, 7, 5));
            Document created = Browser.DocumentHandler.createDocument(file, new StackDescription(scope));
            created.Save();
            Browser.DocumentHandler.closeDocument(created);
            ViewerContext viewer = BrowserUI.ViewerManager.openViewer(Browser.DocumentHandler.getDocumentForFile(file, true));
            try
            {
                var output = new List<string>();
                var errors = new List<string>();
                string script = WriteScript("import calnera\n" +
                    "image = calnera.App.get_active_viewer().get_document().get_default_imageset()\n" +
                    "print(image.get_size_x(), image.get_size_y(), image.get_size_z(), image.get_size_t(), image.get_size_c())\n");

                ScriptRunResult result = Support.ScriptRunner.runScriptFile(script, ScriptingTypeScope.FullAPI, new NullProgressMonitor(),
                    ScriptStartedFrom.ScriptEditor, null, output.Add, errors.Add);

                Assert.True(result.Result == ScriptRunResult.RunResult.Success, result.Message + "\n" + string.Join("\n", errors));
                Assert.Equal(new[] { "7 5 1 3 2" }, output);
            }
            finally
            {
                BrowserUI.ViewerManager.closeViewer(BrowserUI.ViewerManager.getViewer(viewer));
                File.Delete(file);
            }
        }

        [Fact]
        public void DocumentClosedUnderARunningScriptRefusesItsCalls()
        {
            string file = Path.Combine(Path.GetTempPath(), "closed-" + Guid.NewGuid().ToString("N") + ".sis");
            string go = file + ".go";
            Document created = Browser.DocumentHandler.createDocument(file, new StackDescription(new ScopeDescription("scope1", 1, PixelType.UInt8, 1, 1, new Rectangle(0, 0, 4, 4))));
            created.Save();
            Browser.DocumentHandler.closeDocument(created);
            ViewerContext viewer = BrowserUI.ViewerManager.openViewer(Browser.DocumentHandler.getDocumentForFile(file, true));
            try
            {
                var errors = new List<string>();
                string script = WriteScript("import os, sys, time\nimport calnera\n" +
                    "document = calnera.App.get_active_viewer().get_document()\n" +
                    "print('holding', flush=True)\n" +
                    "while not os.path.exists(" + ToPython(go) + "):\n    time.sleep(0.05)\n" +
                    "document.get_default_imageset()\n");

                // When the script holds the document, its viewer and then the document close.
                ScriptRunResult result = Support.ScriptRunner.runScriptFile(script, ScriptingTypeScope.FullAPI, new NullProgressMonitor(),
                    ScriptStartedFrom.ScriptEditor, null, line =>
                    {
                        if (line == "holding")
                        {
                            Document document = viewer.getDocument();
                            BrowserUI.ViewerManager.closeViewer(BrowserUI.ViewerManager.getViewer(viewer));
                            Browser.DocumentHandler.closeDocument(document);
                            File.WriteAllText(go, "");
                        }
                    }, errors.Add);

                Assert.Equal(ScriptRunResult.RunResult.Failed, result.Result);
                Assert.Contains(errors, line => line.Contains("has already been closed"));
            }
            finally
            {
                Viewer open = BrowserUI.ViewerManager.getViewer(viewer);
                if (open != null)
                    BrowserUI.ViewerManager.closeViewer(open);
                File.Delete(go);
                File.Delete(file);
            }
        }

        [Fact]
        public void ScriptFitsTheColourRangeToTheHistogramOfTheImage()
        {
            string file = Path.Combine(Path.GetTempPath(), "fitted-" + Guid.NewGuid().ToString("N") + ".sis");
            Document created = Browser.DocumentHandler.createDocument(file, new StackDescription(new ScopeDescription("scope1", 1, PixelType.UInt8, 1, 1, new Rectangle(0, 0, 10, 10))));
            Assert.True(created.TryGetImageStack().DefaultScope.WriteChannelData(Enumerable.Range(100, 100).Select(v => (byte)v).ToArray(), new Rectangle(0, 0, 10, 10), 0, 0, 0));
            created.Save();
            Browser.DocumentHandler.closeDocument(created);
            ViewerContext viewer = BrowserUI.ViewerManager.openViewer(Browser.DocumentHandler.getDocumentForFile(file, false));
            try
            {
                var errors = new List<string>();
                string script = WriteScript("import calnera\n" +
                    "calnera.App.get_active_viewer().get_document().get_default_imageset().calculate_global_color_ranges()\n");
                ScriptRunResult result = Support.ScriptRunner.runScriptFile(script, ScriptingTypeScope.FullAPI, new NullProgressMonitor(),
                    ScriptStartedFrom.ScriptEditor, null, null, errors.Add);
                Assert.True(result.Result == ScriptRunResult.RunResult.Success, result.Message + "\n" + string.Join("\n", errors));

                // The histogram job runs on; its command sets the range when it ends: 2 % of the
                // 100 pixels are cut from the low end (100, 101 and the bin that passes them).
                ChannelSettings settings = null;
                for (int i = 0; i < 100 && (settings == null || settings.RangeMax == 255); i++, Thread.Sleep(100))
                    settings = viewer.getDocument().ImageContainer.DefaultImage.GetChannelSettings(0);
                Assert.Equal(new[] { 102.0, 199.0 }, new[] { settings.RangeMin, settings.RangeMax });
            }
            finally
            {
                BrowserUI.ViewerManager.closeViewer(BrowserUI.ViewerManager.getViewer(viewer));
                File.Delete(file);
            }
        }

        private static string ToPython(string path) => "'" + path.Replace("\\", "/") + "'";

        [Fact]
        public void ScriptGetsNoViewerWhileNoneIsOpen()
        {
            var output = new List<string>();
            string script = WriteScript("import calnera\nprint(calnera.App.get_active_viewer() is None)\n");

            ScriptRunResult result = Support.ScriptRunner.runScriptFile(script, ScriptingTypeScope.FullAPI, new NullProgressMonitor(),
                ScriptStartedFrom.ScriptEditor, null, output.Add, null);

            Assert.Equal(ScriptRunResult.RunResult.Success, result.Result);
            Assert.Equal(new[] { "True" }, output);
        }

        [Fact]
        public void OperationUIReadsTheParametersAScriptDeclares()
        {
            string folder = Path.Combine(Path.GetTempPath(), "operation-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string script = Path.Combine(folder, "threshold_filter.py");
            File.WriteAllText(script, "from calnera_parameter import add_calnera_parameters\n" +
                "\n" +
                "@add_calnera_parameters(name='level', type='int', default_value=128, min=0, max=255)\n" +
                "@add_calnera_parameters(name='invert', type='bool', default_value=False)\n" +
                "def main(level, invert):\n" +
                "    raise RuntimeError('main must not run while parameters are read')\n");

            // The Python operation's settings panel checks the script and reads its parameters
            // (ValidateScriptForUIGeneration, internal to the operation UI plug-in).
            var validate = System.Reflection.Assembly.Load("calnera.analysis.ui.python")
                .GetType("calnera.analysis.ui.python.ValidateScriptForUIGeneration").GetMethod("Run");
            var arguments = new object[] { script, new List<ParameterDefinition>(), null, null };
            var result = (OperationResult)validate.Invoke(null, arguments);

            Assert.True(result.Severity == OperationResultSeverity.OK, result.Message);
            var parameters = (List<ParameterDefinition>)arguments[2];
            Assert.Equal(new[] { "invert", "level" }, parameters.Select(p => p.Name).OrderBy(n => n));
            ParameterDefinition level = parameters.Single(p => p.Name == "level");
            Assert.Equal(ParameterDefinition.IntegerParam, level.Type);
            Assert.Equal("128", level.Value);
            Assert.Equal(255, level.Max);
            Assert.True((bool)arguments[3]);
        }

        [Fact]
        public void OperationUIRefusesParametersBesideTopLevelCode()
        {
            string script = WriteScript("from calnera_parameter import add_calnera_parameters\n" +
                "print('runs on import')\n" +
                "@add_calnera_parameters(name='level', type='int', default_value=1)\n" +
                "def main(level):\n" +
                "    pass\n");

            var validate = System.Reflection.Assembly.Load("calnera.analysis.ui.python")
                .GetType("calnera.analysis.ui.python.ValidateScriptForUIGeneration").GetMethod("Run");
            var arguments = new object[] { script, null, null, null };
            var result = (OperationResult)validate.Invoke(null, arguments);

            Assert.Equal(OperationResultSeverity.Warning, result.Severity);
            Assert.Null(arguments[2]);
        }

        [Fact]
        public void CompatibilityTestOfAnExternalPythonReportsEachStep()
        {
            IPythonEnvironment python = Support.PythonEnvironmentFactory.ForExternalPython("/usr/bin/python3");
            // External Python clients ask for a connection by window messages (Windows only), so
            // the debug connection step is left out.
            IPCPreferences.AllowExternalConnections = false;

            PythonEnvironmentTestCompletedArgs result = Support.ScriptRunner.TestEnvironment(python, new NullProgressMonitor());

            // Python starts, has the version and connects to the program; pywin32 is a Windows
            // package, so the required packages are missing here.
            Assert.True(result.CanStartPython, result.Summary + "\n" + result.Details);
            Assert.Contains("Success: Python interpreter start 2/2", result.Details);
            Assert.Contains("Detected Python version: 3.", result.Details);
            Assert.Contains("Package pywin32: missing", result.Details);
            Assert.Contains("Package calnera: found, versions match", result.Details);
            Assert.Contains("Success: Connect to calnera Pro with strict version check", result.Details);
            Assert.False(result.OverallSuccess);
            Assert.Equal("Failed: Required packages. Required packages missing.", result.Summary);
        }

        [Fact]
        public void ExternalClientThatHangsUpBeforeConnectingFailsTheRun()
        {
            ScriptRunResult completed = null;
            // The waiting external client opens the program's pipe and closes it without a greeting.
            var info = new IPCStartInfo("client", (client, transport, pipe) =>
            {
                using (var io = new System.IO.Pipes.NamedPipeClientStream(".", pipe, System.IO.Pipes.PipeDirection.InOut))
                    io.Connect(5000);
                return true;
            });
            info.ScriptCompleted += r => completed = r;

            new RunIPCScriptJob(DiscoverTypesToRun.ResolverOrThrowWhenMissing(), info).run(new NullProgressMonitor());

            Assert.Equal(ScriptRunResult.RunResult.Failed, completed.Result);
        }

        [Fact]
        public void CancelStopsTheRunningScript()
        {
            var runner = Support.ScriptRunner;
            var finished = new ManualResetEventSlim();
            runner.ScriptFinished += e => finished.Set();
            string script = WriteScript("import time\ntime.sleep(60)\n");

            Assert.True(runner.runScriptFile(script, ScriptStartedFrom.RunScriptMenu));
            Assert.True(runner.isScriptRunning());
            Thread.Sleep(500);
            runner.cancelScript();

            Assert.True(finished.Wait(20000));
            Assert.False(runner.isScriptRunning());
        }
    }
}
