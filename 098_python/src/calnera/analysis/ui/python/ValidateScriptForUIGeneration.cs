using calnera.analysis.operations.python;
using calnera.analysis.core;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace calnera.analysis.ui.python
{
    /// <summary>
    /// Decides whether a script qualifies for generated UI parameters: it needs a main function and
    /// an add_calnera_parameters decorator, and no top-level lines other than those ignored below.
    /// </summary>
    class ValidateScriptForUIGeneration
    {
        public static OperationResult Run(string script, List<ParameterDefinition> oldParam,out List<ParameterDefinition> extractedParameters, out bool has_param_changed)
        {
            var ignoreLinesStartingWithThisExpression = new List<string>()
            {
                "class ", "import ", "from ", "#",
                "@", // Python decorators
                "\"", "'"
            };

            bool foundMainFunction = false;
            bool foundAddParameters = false;
            bool foundOtherLines = false;
            bool blockCommentFlag = false;
            extractedParameters = null;
            // Starts true so every early return reports a change; it is set false only when the
            // extracted parameters equal the old ones.
            has_param_changed = true;

            try
            {
                // Splitting on both '\r' and '\n' yields empty entries for CRLF endings, which the
                // blank-line check skips.
                var allLinesInScript = File.ReadAllText(script).Split("\r\n".ToCharArray());

                //check whether we have a main function and @add_params decorators
                foreach (var line in allLinesInScript)
                {
                    // Indented lines belong to a function or class body and are not top-level
                    // code.
                    if (line == string.Empty || char.IsWhiteSpace(line[0]))
                    {
                        continue;//a blank line or a line starts with whitespaces -> ignore and continue
                    }

                    if (line.StartsWith("def"))
                    {
                        if (Regex.Matches(line, @"^def(\s+)?main(\s+)?\(").Count != 0)
                        {
                            foundMainFunction = true;
                        }
                    }
                    else if (Regex.Matches(line, @"^(?:(?:@add_calnera_parameters(\s+)?\()|(?:@calnera_parameter.add_calnera_parameters(\s+)?\())").Count != 0)
                    {
                        foundAddParameters = true;
                    }

                    else if (!ignoreLinesStartingWithThisExpression.Any(s => line.StartsWith(s)) && !blockCommentFlag)
                    {
                        foundOtherLines = true;
                    }
                    else if (line.StartsWith("\"\"\"") || line.StartsWith("'''"))
                    {
                        // Toggles on each line that starts with triple quotes, so a docstring that
                        // opens and closes on one line leaves the flag set until the next such
                        // line.
                        if (!blockCommentFlag)
                        {
                            blockCommentFlag = true;
                            continue;
                        }
                        else if (line.StartsWith("\"\"\"") || line.StartsWith("'''"))
                        {
                            if (blockCommentFlag)
                            {

                                blockCommentFlag = false;
                            }
                        }
                    }
                }

                // Checking some cases
                if (foundMainFunction && foundAddParameters && !foundOtherLines)
                {
                    // This is where we gather information from the defined parameters for UI generation.
                    extractedParameters = new List<ParameterDefinition>();

                    OperationResult validationResult;
                    extractedParameters = ExtractScriptParameters.Run(script, out validationResult);
                    // When parameters changed, earlier values with matching definitions have
                    // already been copied over, and the extraction result is returned.
                    if (HaveParamsChanged(extractedParameters, oldParam))
                    {
                        return validationResult;
                    }

                    has_param_changed = false;
                }
                else if (foundAddParameters && foundOtherLines)
                {
                    return OperationResult.Warning(@"The script contains executable codes and add_calnera_parameter. In this case, no parameters are showing up in the UI and only executables are run.");
                }
                else if (foundAddParameters && !foundMainFunction && !foundOtherLines)
                {
                    return OperationResult.Warning(@"The script is not configured correctly for having UI parameters. add_calnera_parameter must be applied on a main function.");
                }

                return OperationResult.Ok();

            }
            catch (System.Exception ex)
            {
                return OperationResult.Error("Error accessing script file.", ex);
            }
        }

        /// <summary>
        /// Returns true on null input or any sequence difference; in that case, values of old
        /// parameters whose name, default, type, min and max still match are carried into the new
        /// list.
        /// </summary>
        private static bool HaveParamsChanged(List<ParameterDefinition> extractedParameters, List<ParameterDefinition> oldParams)
        {
            if (extractedParameters == null || oldParams == null)
            {
                return true;
            }

            // SequenceEqual uses ParameterDefinition.Equals in order, so reordered parameters
            // count as changed.
            if (!extractedParameters.SequenceEqual(oldParams))
            {
                foreach (var oldParam in oldParams)
                {
                    // store the old values in the new collection, since changes has been happened, just to prevent removing the old values in the UI
                    ParameterDefinition param = extractedParameters.Find((p => p.Name == oldParam.Name));
                    if (param != null)
                    {
                        // we already have a param in the new collection with similar name: check their values and UIboundries.
                        // if all of them exist, then we should intact the old value in the new collection !
                        if (oldParam.DefaultValue == param.DefaultValue && oldParam.Type == param.Type && oldParam.Min == param.Min &&
                            oldParam.Max == param.Max)
                        {
                            // Assumes Equals finds an element, which holds because param came from
                            // this list.
                            int index = extractedParameters.FindIndex(ind => ind.Equals(param));
                            extractedParameters[index].Value = oldParam.Value;
                        }
                    }
                }
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
