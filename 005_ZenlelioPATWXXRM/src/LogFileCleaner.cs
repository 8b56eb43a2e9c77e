/*
 * Copies a text log line by line into a new output file. Each line passes through CleanLine, which
 * replaces every match of a case-insensitive regular expression with a fixed mask until no match
 * is left. Clean logs a failure and returns false if the input path is empty or missing or if any
 * I/O step throws, and returns true otherwise. CleanLine logs its own failures and returns the
 * line as it stands at that point. Both methods are static and share only the logger and the two
 * pattern fields.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Zenlelio.PA.TWX.XRM
{
    class LogFileCleaner
    {
        private static readonly NLog.ILogger Log = NLog.LogManager.GetLogger("LogFileCleaner");

        private static string _regexPattern = @"(?+)(?:[\w]\:|\\)(\\[a-z_\-\s0-9\.\(\)\~\`\!\@\#\$\%\^\&\=\.\ ]+)+(\.?([a-z0-9])?)";
        /// <summary>
        /// The mask must not itself match the pattern, or the loop in CleanLine would never end.
        /// </summary>
        private static string _replaceText = @"XXXXXXXXXXXXX";

        public static bool Clean(string inputFile, string outputFile)
        {
            try
            {
                if(string.IsNullOrEmpty(inputFile) || !File.Exists(inputFile))
                {
                    Log.Error("Failed to clean log file, invalid input path: " + inputFile);
                    return false;
                }

                using (FileStream fs = File.OpenRead(inputFile))
                {
                    // The reader honours a byte order mark and otherwise decodes UTF-8, using an
                    // 80 KB buffer. The writer creates or overwrites outputFile.
                    using (var sr = new StreamReader(fs, System.Text.Encoding.UTF8, true, 80 * 1024))
                    {
                        using (var sw = new StreamWriter(outputFile))
                        {
                            string line;
                            while ((line = sr.ReadLine()) != null)
                            {
                                line = CleanLine(line);
                                // ReadLine strips each line terminator and WriteLine appends
                                // Environment.NewLine, so the output line endings can differ from
                                // the input's.
                                sw.WriteLine(line);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The writer may already have created or partly written the output file when this
                // runs.
                Log.Error("Failed to clean log file: " + ex.Message);
                return false;
            }

            return true;
        }

        public static string CleanLine(string line)
        {
            try
            {
                // The regex is built anew on every call, once for each line of the file.
                Regex regex = new Regex(_regexPattern, RegexOptions.IgnoreCase);
                Match match = regex.Match(line);
                while (match.Success)
                {
                    // Replace masks every occurrence of the matched text anywhere in the line. The
                    // search then restarts from the start of the changed line.
                    line = line.Replace(match.Value, _replaceText);
                    match = regex.Match(line);
                }
            }
            catch (Exception ex)
            {
                // Lines masked before the failure stay masked in the returned value.
                Log.Error("Failed to clean log file line \"" + line + "\": " + ex.Message);
            }

            return line;
        }
    }
}
