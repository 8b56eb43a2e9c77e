/*
 * Stores per-file positions and dates for parsed and uploaded log files; PostStepUpdateLogExecutor
 * calls UpdateLogFileUploadHistory after an upload.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Zenlelio.PA.TWX.Shared
{
    public interface ILogHistoryManager
    {
        void ResetLogFileHistoryFile();
        [Obsolete("use GetLogFileHistoryJson instead")]
        string ReadLogHistoryFile();

        void WriteLogHistoryFile(Dictionary<string, LastFileState> logFileHistoryPositions);

        void UpdateLogFileUploadHistory(string path, long lastFileUploadPosition, DateTime lastFileUploadDate);
        void UpdateLogFileParseHistory(string path, long position = 0);
        Dictionary<string, LastFileState> GetHistoryLogFilePositions();
        JObject GetLogFileHistoryJson();
    }
}
