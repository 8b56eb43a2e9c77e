/*
 * Gets a user script's parameter definitions by filling in a bundled Python template with the
 * script's folder and name, writing it to a uniquely named temp file and running it through the
 * shared script runner. Each stdout chunk that deserializes into a ParameterDefinition is
 * collected, and stderr text is remapped and gathered for the error message. The run result sets
 * validationResult, and the temp file is deleted in finally on every path.
 */
using calnera.analysis.core;
using calnera.analysis.operations.python;
using calnera.browser;
using calnera.ImageAbstraction;
using calnera.analysis.ui.python.Properties;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using System;
using Action = System.Action;
using TeltaTec.Scripting;

namespace calnera.analysis.ui.python
{
    class ExtractScriptParameters
    {
        public static List<ParameterDefinition> Run(string userScriptFilename, out OperationResult validationResult)
        {
            var parameters = new List<ParameterDefinition>();

            StringBuilder errorMesssages = new StringBuilder();

            // Template text whose $TEMPFILEPATH$, $FILEPATH$ and $FILENAME$ placeholders are
            // replaced below.
            var extractParamsTempFile = Properties.Resources.ExtractParam;

            // Stays null if an exception occurs before the path is built; File.Delete(null) then
            // throws, and the finally block swallows that.
            string extractParameterMain = null;
            try
            {
                //Instructing ScriptRunner to crawl for $FILEPATH$, $FILENAME$, $TEMPFILEPATH$ tags if present and replace with appropriate values
                extractParamsTempFile = extractParamsTempFile.Replace("$TEMPFILEPATH$", Path.GetTempPath().Replace("\\", "/"));
                // If GetDirectoryName returns null (for example for a root path), Replace throws
                // and the outer catch reports the generic failure.
                extractParamsTempFile = extractParamsTempFile.Replace("$FILEPATH$", (Path.GetDirectoryName(userScriptFilename)).Replace("\\", "/"));
                extractParamsTempFile = extractParamsTempFile.Replace("$FILENAME$", Path.GetFileNameWithoutExtension(userScriptFilename));

                // The "N" format gives 32 hex digits without hyphens, so separate runs get
                // separate files.
                string internalMainFilename = $"calneraInternalMain_{Guid.NewGuid():N}.py";
                extractParameterMain = Path.Combine(Path.GetTempPath(), internalMainFilename).Replace("\\", "/");

                File.WriteAllText(extractParameterMain, extractParamsTempFile, Encoding.UTF8);

                Action<String> onStdOutRead = receivedOnStdOut =>
                {
                    try
                    {
                        ParameterDefinition o1;
                        // Output that is not valid JSON throws and is skipped, and a JSON null is
                        // dropped by the check below.
                        o1 = JsonConvert.DeserializeObject<ParameterDefinition>(receivedOnStdOut);

                        if (o1 != null)
                        {
                            parameters.Add(o1);
                        }

                    }
                    catch (Exception)
                    {
                    }
                };

                var progressHandler = new NullProgressMonitor();
                ScriptRunResult res = ScriptingSupport.Instance.ScriptRunner.runScriptFile(extractParameterMain, ScriptingTypeScope.OperationAPI, progressHandler, ScriptStartedFrom.AnalysisOperation,
                                                null,
                                                onStdOutRead,
                                                receivedOnStErr => { errorMesssages.AppendLine(RedirectCallStackOfTempScript.Run(userScriptFilename, receivedOnStErr)); },
                                                null);

                // File gets deleted in finally block

                if (res.Result != ScriptRunResult.RunResult.Success)
                {
                    // Combines the runner's message with every remapped stderr line collected so
                    // far.
                    validationResult = OperationResult.Error("Extracting Parameters from the script has failed due to:" + Environment.NewLine + res.Message + Environment.NewLine + errorMesssages);
                }
                else
                {
                    validationResult = OperationResult.Ok();
                }

            }
            catch
            {
                validationResult = OperationResult.Error($"Extracting Parameters from the script has failed for unknown reasons.");
            }
            finally
            {
                // Clean up script
                try { File.Delete(extractParameterMain); } catch { }
            }

            // Never null; on failure it holds whatever was parsed before the error, possibly
            // nothing.
            return parameters;
        }
    }
}
