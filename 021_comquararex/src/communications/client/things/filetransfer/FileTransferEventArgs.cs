/*
 * Carries one file transfer state report as read-only event data. The internal constructor takes
 * the raw values in a fixed order and copies each into a property with a private setter, so
 * handlers can read them but never change them. The two flag arguments arrive as bytes and become
 * booleans, and every other argument is stored unchanged.
 */
using System;

namespace com.quararex.communications.client.things.filetransfer
{
    public class FileTransferEventArgs : EventArgs
    {
        public bool FileRcvd { get; private set; }
        /// <summary>
        /// Unlike the other properties, its getter is internal, so code outside this assembly can't
        /// read the source repository.
        /// </summary>
        internal String SourceRepository { get; private set; }
        public String SourcePath { get; private set; }
        public String SourceFile { get; private set; }
        public String SourceChecksum { get; private set; }
        public String TargetRepository { get; private set; }
        public String TargetPath { get; private set; }
        public String TargetFile { get; private set; }
        public String TargetChecksum { get; private set; }
        public ulong StartTime { get; private set; }
        public ulong EndTime { get; private set; }
        public int Duration { get; private set; }
        public String State { get; private set; }
        public bool IsComplete { get; private set; }
        public Double Size { get; private set; }
        public String TransferId { get; private set; }
        public String User { get; private set; }
        public String Message { get; private set; }

        /// <summary>
        /// Parameter order matches the property order; swapping two string arguments still compiles
        /// but silently stores values in the wrong properties.
        /// </summary>
        internal FileTransferEventArgs(byte fileRcvd, String sourceRepository, String sourcePath, String sourceFile,
                                       String sourceChecksum, String targetRepository, String targetPath,
                                       String targetFile, String targetChecksum, ulong startTime, ulong endTime,
                                       int duration, String state, byte isComplete, Double size, String transferId,
                                       String user, String message)
        {
            // Convert.ToBoolean on a byte yields false only for 0; any other value, such as 1 or
            // 255, becomes true.
            FileRcvd = Convert.ToBoolean(fileRcvd);
            SourceRepository = sourceRepository;
            SourcePath = sourcePath;
            SourceFile = sourceFile;
            SourceChecksum = sourceChecksum;
            TargetRepository = targetRepository;
            TargetPath = targetPath;
            TargetFile = targetFile;
            TargetChecksum = targetChecksum;
            StartTime = startTime;
            EndTime = endTime;
            Duration = duration;
            State = state;
            IsComplete = Convert.ToBoolean(isComplete);
            Size = size;
            TransferId = transferId;
            User = user;
            Message = message;
        }
    }
}
