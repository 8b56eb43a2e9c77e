/*
 * Presents the agent to the platform in safe mode, where it reports status but does no log work.
 * Either constructor prepares a TwxVirtualThing with the given virtual directories plus a
 * ZenlelioLogs folder under the system temp path, a volatile message store, and SafeMode and
 * AgentVersion properties. InitializeThing synchronizes state and marks the thing initialized.
 * processScanRequest and StartupScan call scanDevice, which pushes SafeMode (true here) and the
 * version, then flushes subscribed properties and events. RescanLogFiles declines every request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Zenlelio.PA.TWX.Shared.Domain.Thing;
using com.quararex.communications.client;
using com.quararex.communications.client.things;
using com.quararex.messagestore;
using com.quararex.metadata;
using com.quararex.types;
using com.quararex.types.primitives;
using Newtonsoft.Json.Bson;
using NLog;

namespace Zenlelio.PA.TWX.Shared
{
    public class SafeModeThing : IZenlelioThingBase
    {

        private static readonly ILogger Log = LogManager.GetLogger(nameof(SafeModeThing));
        private const int MILLISECONDS_IN_A_SECOND = 1000;
        private bool initialized = false;
        public string AgentVersion { get; set; }
        protected TwxVirtualThing _baseThing;
        /// <summary>
        /// Name of the extra virtual directory and of its folder under the temp path.
        /// </summary>
        public const string tempDirFolder = "ZenlelioLogs";
        protected String NameForIdentifier { get; set; }
        public String GetNameForIdentifier() { return NameForIdentifier; }
        static int WAITLOOP_PROCESSSCANREQUEST = (int)TimeSpan.FromSeconds(5).Milliseconds;
        public Dictionary<string, string> GetLogFileDirectories() 
        {
            // Returns the live dictionary, so callers' changes affect this thing.
            return LogFileDirectories;
        }

        public void AddLogFileDirectories(string name, string logFilesDirectory)
        {
            // Dictionary.Add throws ArgumentException if the name is already present.
            LogFileDirectories.Add(name, logFilesDirectory);
        }

        public int LogScanTimeInterval { get; set; }

        public void SetLogScanTimeInterval(int value)
        {
            LogScanTimeInterval = value;
        }

        protected Dictionary<String, String> LogFileDirectories = new Dictionary<String, String>();

        /// <summary>
        /// No shown code changes this field, so IsSafeMode returns true.
        /// </summary>
        private bool _safeMode = true;

        private bool SafeMode
        {
            get { return _safeMode; }
        }

        public bool IsSafeMode()
        {
            return SafeMode;
        }

        /// <summary>
        /// Leaves _baseThing unassigned.
        /// </summary>
        public SafeModeThing()
        {
        }

        public SafeModeThing(AssetType assetType, string name, string description, string identifier, ConnectedThingClient client, Dictionary<string, string> virtualDirectories, string agentVersion)
        {
            // The base thing starts with an empty directory map; the given directories are added
            // one by one afterwards, with the temp folder last.
            _baseThing = new TwxVirtualThing(assetType, name, description, identifier, client, new Dictionary<String, String>());
            foreach (KeyValuePair<String, String> entry in virtualDirectories)
            {
                _baseThing.AddVirtualDirectory(entry.Key, entry.Value);
            }
            _baseThing.getMessageStoreConfiguration().StorageType = MessageStoreConfiguration.StoreType.VOLATILE;
            _baseThing.AddVirtualDirectory(tempDirFolder, Path.Combine(Path.GetTempPath(), tempDirFolder));

            // scanDevice sets these two properties by the same names.
            _baseThing.defineProperty(new PropertyDefinition("SafeMode", "Safe Mode", BaseTypes.BOOLEAN));
            _baseThing.defineProperty(new PropertyDefinition("AgentVersion", "Agent Version", BaseTypes.STRING));
            AgentVersion = agentVersion;
        }

        public SafeModeThing(string name, string description, string identifier, ConnectedThingClient client, Dictionary<string, string> virtualDirectories, TwxVirtualThing baseThing, string agentVersion)
        {
            // This overload uses the supplied base thing instead of creating one.
            _baseThing = baseThing;
            foreach (KeyValuePair<String, String> entry in virtualDirectories)
            {
                _baseThing.AddVirtualDirectory(entry.Key, entry.Value);
            }
            _baseThing.getMessageStoreConfiguration().StorageType = MessageStoreConfiguration.StoreType.VOLATILE;
            _baseThing.AddVirtualDirectory(tempDirFolder, Path.Combine(Path.GetTempPath(), tempDirFolder));

            _baseThing.defineProperty(new PropertyDefinition("SafeMode", "Safe Mode", BaseTypes.BOOLEAN));
            _baseThing.defineProperty(new PropertyDefinition("AgentVersion", "Agent Version", BaseTypes.STRING));
            AgentVersion = agentVersion;
        }

        public virtual void InitializeThing()
        {
            synchronizeState();
        }

        public VirtualThing GetBaseThing()
        {
            return _baseThing;
        }

        public List<KeyValuePair<string, string>> ListVirtualDirs()
        {
            return _baseThing.ListVirtualDirs();
        }

        public bool RescanLogFiles()
        {
            Log.Info("Rescan triggered by the platform. Agent is in SafeMode. Not executing...");
            // Returns false to the platform, so the rescan is reported as not done.
            return false;
        }

        public bool isInitialized()
        {
            return initialized;
        }

        public void synchronizeState()
        {
            _baseThing.synchronizeState();
            // initialized becomes true only after the base synchronizeState returned without
            // throwing.
            initialized = true;
        }

        public void processScanRequest()
        {
            // Base scan handling runs before this thing's own property updates.
            _baseThing.processScanRequest();
            scanDevice();
        }

        public virtual void scanDevice()
        {
            Log.Debug($"Sending Savemode: '{_safeMode}'.");
            TrySetProperty("SafeMode", new BooleanPrimitive(_safeMode));
            Log.Debug("Sending new Version to Server: '" + AgentVersion + "'.");
            TrySetProperty("AgentVersion", new StringPrimitive(AgentVersion));

            // Timeouts are given in milliseconds: 15 * 1000 = 15000 for properties and 65 * 1000 =
            // 65000 for events.
            _baseThing.updateSubscribedProperties(15 * MILLISECONDS_IN_A_SECOND);
            _baseThing.updateSubscribedEvents(MILLISECONDS_IN_A_SECOND * 65);
        }

        /// <summary>
        /// Errors while setting a property are logged and swallowed, so a failed SafeMode update
        /// still lets AgentVersion be sent.
        /// </summary>
        void TrySetProperty(string name, IPrimitiveType value)
        {
            try
            {
                _baseThing.setProperty(name, value);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error setting AgentVersion");
            }
        }

        public virtual void StartupScan()
        {
            scanDevice();
        }

        protected virtual DateTime GetDateTime(DateTime time)
        {
            // Throws unless a subclass overrides it.
            throw new NotImplementedException("Implement this mehtod in concrete thing.");
        }

        public bool isBound()
        {
            return _baseThing.isBound();
        }
    }
}
