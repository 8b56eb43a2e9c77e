/*
 * Contract for the agent's thing: initialization, scanning, access to the underlying VirtualThing
 * and identifier, and named log file directories. ITwxClient.bindThing accepts this type.
 */
using System.Collections.Generic;
using com.quararex.communications.client.things;

namespace Zenlelio.PA.TWX.Shared
{
    public interface IZenlelioThingBase
    {
        void InitializeThing();
        bool isInitialized();
        void StartupScan();
        VirtualThing GetBaseThing();
        string GetNameForIdentifier();
        void SetLogScanTimeInterval(int value);
        void processScanRequest();
        bool isBound();
        Dictionary<string, string> GetLogFileDirectories();
        void AddLogFileDirectories(string name, string logFilesDirectory);
        string AgentVersion { get; set; }
    }
}
