/*
 * Drives the 7-Zip command-line tool to pack a directory's contents into a .zip or .7z archive,
 * optionally split into fixed-size volumes. CompressDirectory builds the arguments from
 * CompressorSettings and passes them to ExecuteCommand. ExecuteCommand runs the tool, captures its
 * output for the log, and reports success only on exit code 0. Unless chunking is forced, one
 * archive is built first and its size is checked. If it is larger than the chunk size, it is
 * deleted and the directory is packed again as a multi-volume set.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using NLog;

namespace Zenlelio.PA.TWX.Shared.Modules.Compression.SevenZip
{
        public class Compressor
    {
        private static readonly ILogger Log = LogManager.GetLogger(nameof(Compressor));

        /// <summary>
        /// Null settings are rejected here, so every other member can read Settings without
        /// checking.
        /// </summary>
        public Compressor(CompressorSettings settings)
        {
                    Settings = settings ?? throw new ArgumentNullException(nameof(settings));
        }
        
        public CompressorSettings Settings { get; }

        public bool CompressDirectory(string directoryPath, string filePath)
        {
            // The trailing separator plus "*" makes the tool add the directory's contents, not the
            // directory itself, e.g. C:\temp\pkg becomes C:\temp\pkg\*.
            if (!directoryPath.EndsWith($"{Path.DirectorySeparatorChar}"))
            {
                directoryPath += Path.DirectorySeparatorChar;
            }

            directoryPath += "*";

            // 7zip will append the extensions automatically
            // multipart gets str.001, str.002 etc.
            if (Path.HasExtension(filePath))
            {
                // The extension is dropped so the tool can add its own, e.g. out\pkg.zip becomes
                // out\pkg, which the tool writes as out\pkg.7z or as out\pkg.7z.001, .002 and so
                // on.
                filePath = Path.Combine(Path.GetDirectoryName(filePath),
                    Path.GetFileNameWithoutExtension(filePath));
            }

            var typeSwitch = GetCompressionCliSwitch();
            var chunkSwitch = GetChunkSwitch();

            if (Settings.ForceChunking)
            {
                return ExecuteCommand($"a \"{filePath}\" \"{directoryPath}\" {typeSwitch} {chunkSwitch}");
            }
            
            // When this single-archive run fails, no size check or re-run is attempted.
            if (!ExecuteCommand($"a \"{filePath}\" \"{directoryPath}\" {typeSwitch}"))
                return false;

            var fileName = Path.GetFileName(filePath);

            // Takes the first file in the output folder whose name starts with the base name. Any
            // other file there with the same prefix could be picked in place of the new archive.
            var multipartFile = Directory
                .EnumerateFiles(Path.GetDirectoryName(filePath), $"{fileName}*", SearchOption.TopDirectoryOnly)
                .FirstOrDefault();

            if (multipartFile == null)
            {
                Log.Error("A file should have been generated similar to {FilePath} but it does not exist.",
                    filePath);
                return false;
            }

            var fileInfo = new FileInfo(multipartFile);

            if (!fileInfo.Exists)
            {
                Log.Error("File info for {Match} is unavailable.", multipartFile);
                return false;
            }

            // Example: a 1.2 GB archive with the default 500 MB chunk size is over the limit. It
            // is deleted and rebuilt as three volumes, .001, .002 and .003.
            if (ByteSizeLib.ByteSize.FromBytes(fileInfo.Length) > Settings.ChunkSize)
            {
                Log.Debug(
                    $"The generated file exceeds the size at which file chunking is specified. A multi part archive will be generated with a size of {Settings.ChunkSize.MegaBytes}MB");
                Log.Debug("Deleting the previously generated zip file {Match}.", multipartFile);
                File.Delete(multipartFile);
                return ExecuteCommand($"a \"{filePath}\" \"{directoryPath}\" {typeSwitch} {chunkSwitch}");
            }

            return true;
        }

        /// <summary>
        /// Produces -v followed by the chunk size in bytes and the unit B, so the tool cuts volumes
        /// at exactly that byte count.
        /// </summary>
        private string GetChunkSwitch()
        {
            return $"-v{Settings.ChunkSize.Bytes}B";
        }

        private string GetCompressionCliSwitch()
        {
            switch (Settings.Compression)
            {
                case CompressionType.Zip:
                    return "-tzip";
                case CompressionType.SevenZip:
                    return "-t7z";
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Output is read asynchronously into a StringBuilder so the tool never blocks on a full
        /// pipe. Any exception, such as no executable at ToolPath, is logged and turned into false.
        /// </summary>
        private bool ExecuteCommand(string arguments)
        {
            try
            {   
                using (var process = new Process())
                {
                    Log.Debug("Executing process using " + Settings.ToolPath + " using arguments " + arguments);

                    process.StartInfo = new ProcessStartInfo(Settings.ToolPath, arguments);
                    process.EnableRaisingEvents = true;
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.RedirectStandardOutput = true;
                    process.StartInfo.RedirectStandardInput = true;
                    process.StartInfo.CreateNoWindow = true;

                    var sb = new StringBuilder();
                    
                    process.OutputDataReceived += (sender, eventArgs) => { sb.AppendLine(eventArgs.Data); };
                    
                    process.Start();
                    process.BeginOutputReadLine();
                    // The parameterless WaitForExit also waits until the redirected output has
                    // been fully read, so sb is complete when it is logged.
                    process.WaitForExit();
                    process.CancelOutputRead();

                    Log.Debug($"Command finished with exit code {process.ExitCode} and generated the following output: {sb}");
                    return process.ExitCode == 0;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return false;
            }
        }
    }
}
