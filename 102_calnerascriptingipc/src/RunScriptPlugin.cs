using calnera.browser;
using calnera.browser.runtime;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using TeltaTec.Scripting.Debugging;

namespace calnera.scripting.ipc
{
    /// <summary>
    /// Contributes Extras/Run Script... and Extras/Cancel Script, and shows the output and result
    /// of each script the scripting support runs interactively (from this entry or the command
    /// line) once it has stopped.
    /// </summary>
    public class RunScriptPlugin : IPlugin, IActionProvider
    {
        public object getExtensionObject(string extensionPointId)
        {
            return this;
        }

        public void registerActions(ActionManager actionManager)
        {
            actionManager.addAction(new RunScriptAction());
            actionManager.addAction(new CancelScriptAction(), new ScriptRunningEnabler());
            Browser.GetApplicationService<IScriptingSupport>()?.RegisterInteractiveScriptingSupport(StartType.FullAPIScript, new ScriptOutputMessage());
        }
    }

    /// <summary>
    /// Runs a chosen Python file on the open document. The file is the user data when one is
    /// given, else the one chosen in the file dialog.
    /// </summary>
    public class RunScriptAction : UIContributionInfo
    {
        public const string ID = "calnera.vision.extras.runScript";

        public RunScriptAction()
        {
            id = ID;
            label = "Run Script...";
            menubarPath = "Extras";
            tooltip = "Runs a Python script on the open document";
        }

        public override void Run(ViewerContext viewerContext, object userData)
        {
            string fileName = userData as string;
            if (fileName == null)
            {
                using (OpenFileDialog dialog = new OpenFileDialog { Title = "Run Script", Filter = "Python scripts (*.py)|*.py|All files (*.*)|*.*" })
                {
                    if (dialog.ShowDialog(BrowserUI.MainWindow) != DialogResult.OK)
                    {
                        return;
                    }
                    fileName = dialog.FileName;
                }
            }
            ScriptingSupport.ScriptRunner.runScriptFile(fileName, ScriptStartedFrom.RunScriptMenu);
        }
    }

    /// <summary>Stops the script that runs.</summary>
    public class CancelScriptAction : UIContributionInfo
    {
        public const string ID = "calnera.vision.extras.cancelScript";

        public CancelScriptAction()
        {
            id = ID;
            label = "Cancel Script";
            menubarPath = "Extras";
            tooltip = "Stops the running script";
        }

        public override void Run(ViewerContext viewerContext, object userData)
        {
            ScriptingSupport.ScriptRunner.cancelScript();
        }
    }

    /// <summary>Enabled while a script runs.</summary>
    public class ScriptRunningEnabler : UIContributionEnabler
    {
        public override bool isEnabled(ViewerContext viewerContext)
        {
            return ScriptingSupport.ScriptRunner?.isScriptRunning() == true;
        }
    }

    /// <summary>
    /// Collects what a script prints and its errors, and shows them with the script's result over
    /// the main window when the script has stopped.
    /// </summary>
    internal class ScriptOutputMessage : InteractiveScriptingSupport
    {
        /// <summary>The last lines shown; older ones are left out.</summary>
        private const int ShownLines = 30;

        public IRunningScriptOutput PrepareScriptStart(string fileName, StartType startType)
        {
            return new Output(Path.GetFileName(fileName));
        }

        private class Output : IRunningScriptOutput
        {
            private readonly string m_fileName;
            private readonly List<string> m_lines = new List<string>();

            public Output(string fileName)
            {
                m_fileName = fileName;
            }

            public Action<IDebugSession> DebugThisOperationRun => null;

            public void AddStdOutText(string text)
            {
                lock (m_lines)
                    m_lines.Add(text);
            }

            public void AddStdErrText(string text)
            {
                lock (m_lines)
                    m_lines.Add(text);
            }

            public void ScriptStopped(ScriptRunResult result)
            {
                string output;
                lock (m_lines)
                    output = string.Join(Environment.NewLine, m_lines.Skip(Math.Max(0, m_lines.Count - ShownLines)));
                string text = result.Message + (output.Length > 0 ? Environment.NewLine + Environment.NewLine + output : string.Empty);
                MessageBoxIcon icon = result.Result == ScriptRunResult.RunResult.Failed ? MessageBoxIcon.Error : MessageBoxIcon.Information;
                Form window = BrowserUI.MainWindow;
                // Shown on the UI thread without holding up the script's job.
                if (window != null && !window.IsDisposed)
                    window.BeginInvoke(new Action(() => MessageBox.Show(window, text, "Script " + m_fileName, MessageBoxButtons.OK, icon)));
            }
        }
    }
}
