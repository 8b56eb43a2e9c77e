/*
 * Expands CODE_SNIPPET marker lines in custom Python code into generated Python. ApplySnippets
 * scans the code line by line and parses the JSON object that follows each marker. For the only
 * supported name, deprecate, it inserts a warnings.warn call re-indented to the marker's
 * indentation. All other lines pass through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using TeltaTec.Scripting;

#nullable enable
namespace calnera.scripting.ipc.codegenerator
{
    internal static class PythonSnippets
    {
        public const string DefaultWarningForDeprecated = "This API is deprecated.";

        public static string ForDeprecation(string deprecatedMessageForUser)
        {
            return "\r\n        warnings.warn(\"%MESSAGE%\", DeprecationWarning, stacklevel=2)\r\n"
                .Replace("%MESSAGE%", deprecatedMessageForUser);
        }

        public static string ApplySnippets(string customPythonCode, ScriptingDeprecatedAttribute? contextInformation)
        {
            // Text without the marker is returned untouched, so its original line endings are kept
            // as well.
            if (!customPythonCode.Contains("CODE_SNIPPET"))
                return customPythonCode;

            // Group 1 captures leading whitespace, which must be at least one character, so an
            // unindented marker stays ordinary text. Group 2 captures the brace-delimited JSON,
            // and only whitespace may follow it.
            var regex = new Regex(@"^(\s+)CODE_SNIPPET\s*({.*})\s*$");

            var lines = new List<string>(PythonCodeHelper.SplitIntoLines(customPythonCode).Length + 15);
            foreach (var line in PythonCodeHelper.SplitIntoLines(customPythonCode))
            {
                var match = regex.Match(line);
                if (match.Success)
                {
                    var indentation = match.Groups[1].Value;
                    var jsonPart = match.Groups[2].Value;

                    var template = new { name = "", message = (string?)null };
                    var definition = JsonConvert.DeserializeAnonymousType(jsonPart, template);
                    // A JSON object without a name leaves the template's empty string, which the
                    // following check rejects.
                    string name = definition!.name;
                    if (string.IsNullOrWhiteSpace(name))
                        throw new ArgumentException("CODE_SNIPPET needs a snippet name " + name);

                    // Then add the lines from the proper snippet
                    if (name == "deprecate")
                    {
                        // The message comes from the snippet's own message first, then the
                        // deprecation attribute, then the default. For example,
                        // {"name":"deprecate"} with no attribute emits "This API is deprecated.".
                        var snippetLines = PythonCodeHelper.NormalizeIndentation(
                            indentation, ForDeprecation(definition.message ?? contextInformation?.DeprecatedMessage ?? DefaultWarningForDeprecated));
                        lines.AddRange(PythonCodeHelper.SplitIntoLines(snippetLines));
                    }
                    else
                        throw new ArgumentException("Unknown snippet name " + name);
                }
                else
                    lines.Add(line);
            }

            // Lines are rejoined with Environment.NewLine, so line endings in expanded code follow
            // the platform rather than the input.
            return string.Join(Environment.NewLine, lines);
        }
    }
}
