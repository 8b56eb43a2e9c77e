using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using calnera;
using calnera.browser;
using calnera.browser.preferences;
using calnera.ImageAbstraction;
using calnera.scripting.ipc;
using calnera.scripting.ipc.preferences;
using TeltaTec.Scripting;
using Xunit;

namespace Scripting.Tests
{
    [Collection("Scripting")]
    public class PythonScriptTests
    {
        static PythonScriptTests()
        {
            // The program keeps the Python interpreter in its scripting preferences.
            Browser.PreferencesService = new FilePreferencesService(Path.Combine(Path.GetTempPath(), "scripting-prefs-" + Guid.NewGuid() + ".xml"));
            IPCPreferences.PythonEnvironmentType = "external";
            IPCPreferences.PythonExePath = "/usr/bin/python3";
        }

        private static string WriteScript(string code)
        {
            string file = Path.Combine(Path.GetTempPath(), "script-" + Guid.NewGuid() + ".py");
            File.WriteAllText(file, code);
            return file;
        }

        [Fact]
        public void ScriptRunsInPythonAndItsOutputComesBack()
        {
            var scripting = ScriptingSupportForIPC.Create();
            var output = new List<string>();
            string script = WriteScript("import os\nprint('connect', os.environ['VISION4D_IPC_TRANSPORTTYPE'])\nprint(6 * 7)\n");

            ScriptRunResult result = scripting.ScriptRunner.runScriptFile(script, ScriptingTypeScope.FullAPI, new NullProgressMonitor(),
                ScriptStartedFrom.ScriptEditor, null, output.Add);

            Assert.Equal(ScriptRunResult.RunResult.Success, result.Result);
            Assert.Contains("42", output);
        }

        [Fact]
        public void CancelStopsTheRunningScript()
        {
            var runner = ScriptingSupportForIPC.Create().ScriptRunner;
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
