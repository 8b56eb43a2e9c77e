using System;
using System.Text.RegularExpressions;

namespace calnera.analysis.operations.python
{
    public class RedirectCallStackOfTempScript
    {
        /// <summary>
        /// Rewrites every reference to a temporary main script in an error message into the fixed
        /// name "/calneraInternalCall.py".
        /// </summary>
        public static string Run(string originalDir, string message)
        {
            // The match starts at the beginning of the line because . stops at line breaks. Any
            // text before the path on that line is therefore replaced too.
            string pattern = @"(.*calneraInternalMain_.*\.py)";

            var matches = Regex.Matches(message, pattern, RegexOptions.Multiline);

            foreach (var match in matches)
            {
                // Human readable name for temp script
                message = message.Replace(((Match)match).Value, " \"/calneraInternalCall.py\"");
            }

            return message;
        }
    }
}
