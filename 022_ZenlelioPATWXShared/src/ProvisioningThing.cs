/*
 * Exposes a minimal platform thing whose only service, ChangeAuthenticationInfo, hands a new app
 * key and identifier to Provisioner. ProvisioningThing satisfies IZenlelioThingBase with mostly
 * empty members. It delegates initialization, scanning and binding to the ProvisioningVirtualThing
 * it creates in its constructor. The Provisioner instance passed to that constructor is the one
 * the platform service call reaches.
 */
using System;
using System.Collections.Generic;
using com.quararex.communications.client;
using com.quararex.communications.client.things;
using com.quararex.metadata.annotations;
using NLog;

namespace Zenlelio.PA.TWX.Shared
{
    public class ProvisioningThing : IZenlelioThingBase
    {
        public string AgentVersion { get; set; }

        private static readonly ILogger Log = LogManager.GetLogger(nameof(ProvisioningThing));
        private bool initialized = false;
        protected ProvisioningVirtualThing _baseThing;

        public string GetNameForIdentifier()
        {
            return "";
        }

        /// <summary>
        /// Returns a new empty dictionary on each call, so nothing a caller adds to it is kept.
        /// </summary>
        public Dictionary<string, string> GetLogFileDirectories()
        {
            return new Dictionary<string, string>();
        }

        /// <summary>
        /// Ignores its arguments; this thing keeps no log directories.
        /// </summary>
        public void AddLogFileDirectories(string name, string logFilesDirectory)
        {
        }

        public int LogScanTimeInterval { get; set; }

        public void SetLogScanTimeInterval(int value)
        {
            LogScanTimeInterval = value;
        }

        public ProvisioningThing(string name, string description, string identifier, ConnectedThingClient client, AppSettings appSettings, Provisioner provisioner)
        {
            // Starts at int.MaxValue until SetLogScanTimeInterval assigns another value.
            this.LogScanTimeInterval = int.MaxValue;
            _baseThing = new ProvisioningVirtualThing(name, description, identifier, client, appSettings, provisioner);
        }

        public virtual void InitializeThing()
        {
            _baseThing.initialize();
            // isInitialized reports true only after the base thing's initialize call returned
            // without throwing.
            initialized = true;
        }

        public VirtualThing GetBaseThing()
        {
            return _baseThing;
        }

        public bool isInitialized()
        {
            return initialized;
        }

        public void processScanRequest()
        {
            _baseThing.processScanRequest();
        }

        public virtual void StartupScan()
        {
        }

        public bool isBound()
        {
            return _baseThing.isBound();
        }
    }

    public class ProvisioningVirtualThing : VirtualThing
    {
        private static readonly ILogger Log = LogManager.GetLogger(nameof(ProvisioningVirtualThing));
        private Provisioner _provisioner;

        public ProvisioningVirtualThing(string name, string description, string identifier, ConnectedThingClient client, AppSettings appSettings, Provisioner provisioner) : base(name, description, identifier, client)
        {
            _provisioner = provisioner;
            // initializeFromAnnotations runs after _provisioner is assigned.
            initializeFromAnnotations();
        }

        [QuararexServiceDefinition(name = "ChangeAuthenticationInfo", description = "Changes the authentication info")]
        [return: QuararexServiceResult(name = "result", description = "", baseType = "NOTHING")]
        public void ChangeAuthenticationInfo([QuararexServiceParameter(name = "AppKey", description = "The new appkey to use for further authentication", baseType = "STRING")] String AppKey,
            [QuararexServiceParameter(name = "Identifier", description = "The new identifier to use for further authentication", baseType = "STRING")] String Identifier)
        {
            // AppKey and Identifier pass through unchanged; Provisioner persists them and
            // schedules the service restart.
            _provisioner.ChangeAuthenticationInfo(AppKey, Identifier);
        }
    }
}
