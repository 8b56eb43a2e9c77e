/*
 * Runs a user Python script for an operation and maps the script runner's outcome to an
 * OperationResult. With a null parameter list the user script runs directly. With a list, even an
 * empty one, a temporary wrapper script is written: it puts the script's folder first on sys.path,
 * imports the script as a module and calls its main with the parameters as keyword arguments, then
 * it is deleted in finally. Storages and the progress monitor reach the script through a
 * PyOperationContext, whose warnings turn a success into a warning result. Operations call IsValid
 * from Configure before a run.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

using calnera.analysis.core;
using calnera.analysis.preferences;
using calnera.browser;
using calnera.ImageAbstraction;

using Microsoft.Extensions.Logging;

namespace calnera.analysis.operations.python
{
	public class PythonOperationRunner
	{
        #region Logging

        private static ILogger Log => AnalysisCore.LoggerFactory.CreateLogger<PythonOperationRunner>();

        #endregion

        public static OperationResult Run(List<calnera.analysis.core.Storage> inputStorages, List<calnera.analysis.core.Storage> outputStorages, string userScript, List<ParameterDefinition> parameters, IProgressMonitor monitor)
        {
            StringBuilder errorMesssages;

            // Created outside the try, so its warnings can be read once the script has finished.
            var pyContext = new PyOperationContext( inputStorages, outputStorages, monitor );

            // refer to our start script for run
            string pythonScriptRunner = userScript;


            try
            {
                errorMesssages = new StringBuilder();


                // if there are parameters, we need to execute a different script than the user script
                if ( parameters != null )
                {
                    // create temporary script in Temp folder
                    // user scripts are usually not self contained, but refer to scripts, which are sitting in the same folder,
                    // so the folder of the user script is added to the python search paths.
                    string moduleName = Path.GetFileNameWithoutExtension( userScript ) ?? "";
                    // Forward slashes let these paths sit inside Python string literals without
                    // backslash escapes being read.
                    string tempPath = Path.GetTempPath().Replace( "\\", "/" );
                    string userScriptFolder = ( Path.GetDirectoryName( userScript ) ).Replace( "\\", "/" );

                    // Example: a (int, "3"), b (str, "x'y") and c (bool, "TRUE") give "a = 3,b =
                    // 'x\'y',c = True".
                    string arguments = string.Join( ",", parameters.Select( param =>
                    {
                        if ( param.Type == ParameterDefinition.StringParam ||
                             param.Type == ParameterDefinition.FileParam )
                        {
                            return param.Name + " = " + ToPythonString( param.Value );
                        }

                        if ( param.Type == ParameterDefinition.BooleanParam )
                        {
                            // Any value other than a case-insensitive "true", including null,
                            // becomes False; Convert.ToString yields "True" or "False", which are
                            // valid Python literals.
                            var b = string.Equals( "true", param.Value, StringComparison.OrdinalIgnoreCase );
                            return param.Name + " = " + Convert.ToString( b );
                        }

                        // Non-numeric int or float values are quoted so the wrapper still parses;
                        // "abc" becomes 'abc', and null becomes ''.
                        if ( ( param.Type == ParameterDefinition.IntegerParam || param.Type == ParameterDefinition.FloatParam ) &&
                             !double.TryParse( param.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out _ ) )
                        {
                            return param.Name + " = " + ToPythonString( param.Value );
                        }

                        // Numeric values are inserted as written, so an int parameter holding
                        // "1.5" passes 1.5; unknown type tags also end up here.
                        return param.Name + " = " + param.Value;
                    } ) );

                    // The bare except ignores a temp folder that is absent from sys.path;
                    // inserting at index 0 lets the user module and its sibling modules resolve
                    // from the user's folder first.
                    string content = $@"
import importlib
import sys

try:
    sys.path.remove(""{tempPath}"")
except:
    pass

sys.path.insert(0,""{userScriptFolder}"")

mod = importlib.import_module(""{moduleName}"")
mod.main({arguments})
";
                    // A GUID in "N" format (32 hex digits) gives each run its own wrapper file, so
                    // concurrent runs do not overwrite each other's wrapper.
                    pythonScriptRunner = Path.Combine( Path.GetTempPath(), "calneraInternalMain_" + Guid.NewGuid().ToString( "N" ) + ".py" ).Replace( "\\", "/" );
                    File.WriteAllText( pythonScriptRunner, content );
                }

                // realy fire up the scripting language with the user provided script
                var result = ScriptingSupport.Instance.ScriptRunner.runScriptFile( pythonScriptRunner, TeltaTec.Scripting.ScriptingTypeScope.OperationAPI, monitor, ScriptStartedFrom.AnalysisOperation, userScript, receivedOnStdOut => { }, receivedOnStErr => errorMesssages.AppendLine(RedirectCallStackOfTempScript.Run(userScript, receivedOnStErr)), pyContext );


                // Standard output is discarded; standard error lines were collected in
                // errorMesssages after RedirectCallStackOfTempScript processed them, and only the
                // Failed case logs them.
                switch ( result.Result )
                {
                    case ScriptRunResult.RunResult.Failed:
                        Log.LogError(AnalysisEventIds.OperationsPython_PythonOperationFailed, "Error: {error}, Details: {details}", result.Message, errorMesssages.ToString());
						return OperationResult.Error( "Script reported error, see error log for more detail." );

                    case ScriptRunResult.RunResult.Cancelled:
                        return OperationResult.Canceled();

                    case ScriptRunResult.RunResult.Success:

						// A script that was cancelled during execution will also return RunResult.finished. We don't know why this happens and 
						// now scripts should be able to deal with the cancellation themselves, but returning cancel here seems more sensible.
                        if (monitor.IsCanceled)
                        {
                            return OperationResult.Canceled();
                        }

                        // Warnings that the script added through the context turn a success into a
                        // warning, one per line.
                        if ( pyContext.has_warnings )
                        {
                            return OperationResult.Warning(string.Join(Environment.NewLine, pyContext.warnings));
                        }

                        return OperationResult.Ok();

                    default:
                        // Any other run result is logged with its value and reported as an error.
                        Log.LogError(AnalysisEventIds.OperationsPython_PythonOperationUnknownResult, "unsupported result: {result}", result.Result);
						return OperationResult.Error( "Script reported error, see error log for more detail." );
                }

            }
            catch ( Exception ex )
            {
                // Catches failures writing the wrapper or starting the runner; the finally block
                // still runs.
                return OperationResult.Error( "Error running the script file.", ex );
            }
            finally
            {
                // When parameters is null, pythonScriptRunner is the user's own script, so this
                // guard keeps it from being deleted.
                if ( parameters != null )
                {
                    if ( File.Exists( pythonScriptRunner ) )
                    {
                        // Delete failures are swallowed so they cannot replace the result already
                        // being returned.
                        try
                        {
                            File.Delete( pythonScriptRunner );
                        }
                        catch { }
                    }
                }
            }
        }

        private static string ToPythonString( string value )
        {
            // Backslashes are escaped first so that the backslashes added for quotes and line
            // breaks are not doubled; C:\a'b becomes 'C:\\a\'b'.
            string text = ( value ?? "" ).Replace( "\\", "\\\\" ).Replace( "'", "\\'" ).Replace( "\r", "\\r" ).Replace( "\n", "\\n" );
            return "'" + text + "'";
        }

        public static bool IsValid( string scriptFilePath, out string errorMessage)
        {
            // Computed before the checks; for a null path it is null and the check below fails
            // first.
            string moduleName = Path.GetFileNameWithoutExtension(scriptFilePath);
            errorMessage = "";

            if (string.IsNullOrEmpty(scriptFilePath) || !File.Exists(scriptFilePath))
            {
                errorMessage = "File not found.\nOpen an existing script or add one of the Application Scripts provided in the operation's menu.";
                return false;
            }

            // having an invalid module name does not raise an error, but fails to get a valid module.
            if (!string.IsNullOrEmpty(moduleName) && moduleName.Contains( "." ))
            {
                errorMessage = "Invalid filename. Having (.) in a filename can cause potential import errors in Python, please remove such a character from the filename.";
                return false;
            }
            return true;
        }
    }
}
