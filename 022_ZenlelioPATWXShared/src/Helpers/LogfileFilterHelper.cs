using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;
using System.IO.Abstractions;
using System.IO.Compression;
using System.Threading.Tasks;
using NLog;
using System.Text;

namespace Zenlelio.PA.TWX.Shared.Helpers
{
    public class LogfileFilterHelper
    {
        private static readonly ILogger Log = LogManager.GetLogger("LogfileFilterHelper");
        /// <summary>
        /// Censors user names in a file, or in every file inside a zip, and returns the path of the
        /// censored result under targetPath or the temp folder.
        /// </summary>
        public static string CreateCensoredFileFromSourceFile(string sourceFile, string targetPath)
        {
            if (sourceFile == null)
                throw new ArgumentNullException();

            return CreateCensoredFileFromSourceFile(sourceFile, targetPath, 0);
        }
        private static string CreateCensoredFileFromSourceFile(string sourceFile, string targetPath, int depth)
        {
            // Depth 1 is the top-level call; deeper calls come from files extracted out of a zip
            // and are censored in place.
            depth += 1;
            string result;
            if (depth >= 1000)
            {
                Log.Error("Skipping file {SourceFile} due to max recursion depth {Depth} reached", sourceFile, depth);
                result = CreateEmptyFileWithHint(sourceFile, targetPath, "Max recursion depth reached.");
            }
            // The extension test is case-sensitive, so ".ZIP" archives are treated as plain text
            // and censored line by line.
            if (Path.GetExtension(sourceFile).Equals(".zip"))
            {
                try
                {
                    result = FilterZipArchive(sourceFile, targetPath, depth);
                }
                catch (PathTooLongException e)
                {
                    Log.Error(e, "Could not create censored zip: '{Message}'", e.Message);
                    result = CreateEmptyFileWithHint(sourceFile, targetPath, e.Message);
                }
            }
            else
            {
                result = CensorFile(sourceFile, targetPath);
            }
            // Nested results overwrite the extracted file so the rebuilt archive contains the
            // censored content under the original entry name.
            if (depth == 1)
            {
                return result;
            }
            else
            {
                File.Copy(result, sourceFile, true);
                File.Delete(result);
                return sourceFile;
            }
        }

        public static string CreateEmptyFileWithHint(string fileName, string targetPath, string errorMessage)
        {
            // fileName is combined as given, so a rooted source path replaces targetPath in
            // Path.Combine and the hint file lands next to the source.
            string newfilename = Path.Combine(targetPath, fileName + "_error.txt");
            File.WriteAllText(newfilename, "An error occured while creating zip package. " + errorMessage);
            return newfilename;
        }

        private static string CensorFile(string sourceFile, string targetPath)
        {
            var encoding = GuessEncodingOfFile(sourceFile);
            var directory = targetPath;
            var filename = Path.GetFileName(sourceFile);
            // Milliseconds since the Unix epoch are prefixed to keep repeated censoring of the
            // same file name from colliding, e.g. 1700000000000_app.log.
            var millis = (long)DateTime.Now.ToUniversalTime().Subtract(
                     new DateTime(1970, 1, 1,0,0,0, DateTimeKind.Utc)).TotalMilliseconds;
            var targetFile = directory +
                            Path.DirectorySeparatorChar +
                            millis +
                            "_" +
                            filename;

            using (var reader = new StreamReader(sourceFile, encoding))
            {
                using (var writer = new StreamWriter(targetFile))
                {
                    while (!reader.EndOfStream)
                    {
                        var line = reader.ReadLine();

                        // Order matters only in that each pattern sees the output of the previous
                        // one; regexForLM uses group 2 because group 1 holds the attribute name,
                        // which must stay readable.
                        line = ReplaceLine(line, regexForEM, 1);
                        line = ReplaceLine(line, regexForLM, 2);
                        line = ReplaceLine(line, regexForLM2, 1);

                        writer.Write(line);
                        writer.Write(Environment.NewLine);
                    }
                    writer.Close();
                }
                reader.Close();
            }
            return targetFile;
        }

        /// <summary>
        /// Detects the encoding only from a byte order mark; files without one report the reader's
        /// default, UTF-8.
        /// </summary>
        public static Encoding GuessEncodingOfFile(string file)
        {
            StreamReader streamReader = new StreamReader(file, true);
            streamReader.Peek();
            Encoding encoding = streamReader.CurrentEncoding;
            streamReader.Close();

            return encoding;
        }

        public const string regexForEM = @"\s\s\s:([^:]*):\sLogged\sOn\sSuccessfully";
        public const string regexForLM = @"(username|identity|name=""log4net:Identity"" value|name=""log4net:UserName"" value)=""([^""]*)""";
        public const string regexForLM2 = @"<log4net:message>###### User name: ([^<]*)</log4net:message>";

        public const string replacement = "*censored*";


        /// <summary>
        /// Replaces the chosen capture group of every match with the placeholder; matches are
        /// applied from the rightmost group back so earlier indices stay valid after each splice
        /// changes the line length.
        /// </summary>
        protected static string ReplaceLine(string line, string regex, int captureGroupIndex)
        {
            var matches = Regex.Matches(line, regex)
                               .Cast<Match>()
                               .Where(match => match.Success)
                               .OrderByDescending(match => match.Groups[captureGroupIndex].Index);
            foreach (var match in matches)
            {
                var group = match.Groups[captureGroupIndex];
                var before = line.Substring(0, group.Index);
                var after = line.Substring(group.Index + group.Length);
                line = before + replacement + after;
            }
            return line;
        }

        private static string FilterZipArchive(string sourceZip, string targetPath, int depth)
        {
            if (File.Exists(sourceZip))
            {
                var currentTime = DateTime.Now.Ticks;
                // The tick count makes the extraction folder unique per call; if it already exists
                // the method falls through and throws FileNotFoundException.
                string tempFolder = Path.Combine(Path.GetTempPath(), "ZenlelioLogs", "zip_" + currentTime );
                if (!Directory.Exists(tempFolder))
                {
                    Directory.CreateDirectory(tempFolder);

                    // extract zip
                    ZipFile.ExtractToDirectory(sourceZip, tempFolder);
                    foreach (var file in Directory.GetFiles(tempFolder, "*", SearchOption.AllDirectories))
                    {
                        // Each extracted file, including nested zips, is censored in place before
                        // the folder is re-zipped.
                        CreateCensoredFileFromSourceFile(file, targetPath, depth);
                    }


                    //create zip
                    string result = Path.Combine(Path.GetTempPath(), "ZenlelioLogs", currentTime.ToString() + "_target.zip");
                    ZipFile.CreateFromDirectory(tempFolder, result);
                    //delete temporary folder
                    Directory.Delete(tempFolder, true);
                    return result;
                }
            }

            Log.Error("Zip archive to be censored could not be found {Zip}", sourceZip);
            throw new FileNotFoundException();
        }

        /// <summary>
        /// Deletes only files; the folder tree under ZenlelioLogs is left in place. Failures per
        /// file are logged and do not stop the loop.
        /// </summary>
        public static void CleanLogFilesTempDir()
        {
            CreateTempDirDirectoryIfNotExists();
            string tempPathInternal = Path.GetTempPath() + "ZenlelioLogs";
            if (Directory.Exists(tempPathInternal))
            { 
                foreach(var file in Directory.GetFiles(tempPathInternal, "*", SearchOption.AllDirectories))
                {
                    try
                    {
                        File.Delete(file);
                        Log.Debug("Deleted temporary logfile {File}", file);
                    }
                    catch(Exception e)
                    {
                        Log.Error(e, "Error while attempting to delete temporary logfile {File}: {Message}", file, e.Message);
                    }
                }
            }
        }

        public static void CreateTempDirDirectoryIfNotExists()
        {
            string tempPathInternal = Path.Combine(Path.GetTempPath(), "ZenlelioLogs");
            if (!Directory.Exists(tempPathInternal))
            {
                Directory.CreateDirectory(tempPathInternal);
                Log.Debug("Created temp directory for logfile cleaning {Directory}", tempPathInternal);
            }
            else
            {
                Log.Debug("Temp directory for logfile cleaning already exists {Directory}", tempPathInternal);
            }
        }
        // how much delay do the posted FileDownload artifacts need until they can be deleted?
        private const double DEFAULT_DELETE_DELAY = 5 * 60 * 1000; // 5 minutes, 300.000 ms

        /// <summary>
        /// Fire-and-forget: returns at once and deletes after the delay, retrying every five
        /// minutes up to recursion_depth times while the file stays locked.
        /// </summary>
        public static void delayedDelete(string path, double delay = DEFAULT_DELETE_DELAY, int recursion_depth = 100)
        {
            if (recursion_depth <= 0)
            {
                Log.Error("Could not delete File: {path} after max retries. Will not delete File until next restart.", path);
                return;
            }
            Log.Debug("Upload artifact is being used. Deleting {Path} in {delay} milliseconds", path, delay);
            Task.Run(async () =>
            {
                await Task.Delay(TimeSpan.FromMilliseconds(delay));
                try
                {
                    Log.Debug("Deleting {Path}", path);
                    File.Delete(path);
                }
                catch (Exception e)
                {
                    // The first attempt may use a caller-specific delay; retries always fall back
                    // to five minutes.
                    delay = DEFAULT_DELETE_DELAY; // use normal waiting time for next retry
                    Log.Warn("Could not delete File: {path}. Retrying in {delay} milliseconds. Retries left: {recursion_depth}", path, delay, recursion_depth);
                    Log.Debug(e, "Exeption Thrown during deletion");
                    delayedDelete(path, delay, recursion_depth - 1);
                }
            });
        }

        /// <summary>
        /// Appends to tmpFile rather than overwriting it, and applies all three patterns,
        /// so the log4net message user name line is censored here as well.
        /// </summary>
        public static async Task GenerateCensoredFileAsync(IFileInfo source, string tmpFile)
        {


            var encoding = GuessEncodingOfFile(source.FullName);
            Log.Debug("Writing censored file from " + source.FullName + " to " + tmpFile + " using guessed encoding of \"" + encoding.WebName + "\".");
            using (var reader = new StreamReader(source.OpenRead(), encoding))
            {
                using (var writer = new StreamWriter(tmpFile, true, encoding))
                {

                    while (!reader.EndOfStream)
                    {
                        var line = await reader.ReadLineAsync();

                        line = ReplaceLine(line, regexForEM, 1);
                        line = ReplaceLine(line, regexForLM, 2);
                        line = ReplaceLine(line, regexForLM2, 1);

                        await writer.WriteLineAsync(line);
                    }
                }
            }
        }
    }
}
