using System;
using Microsoft.Win32;

namespace Zenlelio.PA.Toolkit.Common.Registry
{
    /// <summary>
    /// The agent's shared settings in the registry (HKLM, 32-bit view, Software\Carl Zenlelio\Predictive Service Agent).
    /// Values are read when the session opens, changed on the properties and written back by <see cref="Save"/>.
    /// </summary>
    public interface IRegistrySession : IDisposable
    {
        int CurrentUdpPort { get; set; }
        bool Activated { get; set; }
        bool ActivatedDoNotShowAgain { get; set; }
        bool IsAutomaticSoftwareUpdateAllowed { get; set; }
        bool IsLegalDocumentV2Accepted { get; set; }
        int LegalDocumentAcceptedVersion { get; set; }
        bool LegalPermissionConnection { get; set; }
        string LegalPermissionConnectionDecisionUser { get; set; }
        DateTime LegalPermissionConnectionDecisionTimestamp { get; set; }
        bool LegalPermissionNeuralNetwork { get; set; }
        string LegalPermissionNeuralNetworkDecisionUser { get; set; }
        DateTime LegalPermissionNeuralNetworkDecisionTimestamp { get; set; }
        string OTACVersion { get; set; }
        void Save();
    }

    /// <summary>Opens registry sessions (injected where a session is needed per call).</summary>
    public interface IRegistryManager
    {
        IRegistrySession StartSession();
    }

    public class RegistryManager : IRegistryManager
    {
        public IRegistrySession StartSession() => new RegistrySession();
    }

    public class RegistrySession : IRegistrySession
    {
        public const string AgentKeyPath = @"Software\Carl Zenlelio\Predictive Service Agent";

        // The key is opened only while values are read or written, one session at a time: an
        // open handle shared across threads is not safe with every registry implementation.
        private static readonly object KeyLock = new object();

        public RegistrySession()
        {
            lock (KeyLock)
            using (var key = GetLocalRegistryKey())
            {
                Read(new RegistryKeyManager(key));
            }
        }

        private void Read(RegistryKeyManager _manager)
        {
            CurrentUdpPort = _manager.GetInt(nameof(CurrentUdpPort), 0);
            Activated = _manager.GetBool(nameof(Activated), false);
            ActivatedDoNotShowAgain = _manager.GetBool(nameof(ActivatedDoNotShowAgain), false);
            IsAutomaticSoftwareUpdateAllowed = _manager.GetBool(nameof(IsAutomaticSoftwareUpdateAllowed), false);
            IsLegalDocumentV2Accepted = _manager.GetBool(nameof(IsLegalDocumentV2Accepted), false);
            LegalDocumentAcceptedVersion = _manager.GetInt(nameof(LegalDocumentAcceptedVersion), 0);
            LegalPermissionConnection = _manager.GetBool(nameof(LegalPermissionConnection), false);
            LegalPermissionConnectionDecisionUser = _manager.GetString(nameof(LegalPermissionConnectionDecisionUser));
            LegalPermissionConnectionDecisionTimestamp = _manager.GetDate(nameof(LegalPermissionConnectionDecisionTimestamp)) ?? DateTime.MinValue;
            LegalPermissionNeuralNetwork = _manager.GetBool(nameof(LegalPermissionNeuralNetwork), false);
            LegalPermissionNeuralNetworkDecisionUser = _manager.GetString(nameof(LegalPermissionNeuralNetworkDecisionUser));
            LegalPermissionNeuralNetworkDecisionTimestamp = _manager.GetDate(nameof(LegalPermissionNeuralNetworkDecisionTimestamp)) ?? DateTime.MinValue;
            OTACVersion = _manager.GetString(nameof(OTACVersion));
        }

        /// <summary>Opens (creating it if needed) the agent's key for writing.</summary>
        public static RegistryKey GetLocalRegistryKey()
        {
            var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            return baseKey.CreateSubKey(AgentKeyPath, true);
        }

        public int CurrentUdpPort { get; set; }
        public bool Activated { get; set; }
        public bool ActivatedDoNotShowAgain { get; set; }
        public bool IsAutomaticSoftwareUpdateAllowed { get; set; }
        public bool IsLegalDocumentV2Accepted { get; set; }
        public int LegalDocumentAcceptedVersion { get; set; }
        public bool LegalPermissionConnection { get; set; }
        public string LegalPermissionConnectionDecisionUser { get; set; }
        public DateTime LegalPermissionConnectionDecisionTimestamp { get; set; }
        public bool LegalPermissionNeuralNetwork { get; set; }
        public string LegalPermissionNeuralNetworkDecisionUser { get; set; }
        public DateTime LegalPermissionNeuralNetworkDecisionTimestamp { get; set; }
        public string OTACVersion { get; set; }

        public void Save()
        {
            lock (KeyLock)
            using (var key = GetLocalRegistryKey())
            {
                Write(new RegistryKeyManager(key));
                key.Flush();
            }
        }

        private void Write(RegistryKeyManager _manager)
        {
            _manager.SetValue(nameof(CurrentUdpPort), CurrentUdpPort);
            _manager.SetValue(nameof(Activated), Activated);
            _manager.SetValue(nameof(ActivatedDoNotShowAgain), ActivatedDoNotShowAgain);
            _manager.SetValue(nameof(IsAutomaticSoftwareUpdateAllowed), IsAutomaticSoftwareUpdateAllowed);
            _manager.SetValue(nameof(IsLegalDocumentV2Accepted), IsLegalDocumentV2Accepted);
            _manager.SetValue(nameof(LegalDocumentAcceptedVersion), LegalDocumentAcceptedVersion);
            _manager.SetValue(nameof(LegalPermissionConnection), LegalPermissionConnection);
            _manager.SetValue(nameof(LegalPermissionConnectionDecisionUser), LegalPermissionConnectionDecisionUser);
            _manager.SetValue(nameof(LegalPermissionConnectionDecisionTimestamp), LegalPermissionConnectionDecisionTimestamp);
            _manager.SetValue(nameof(LegalPermissionNeuralNetwork), LegalPermissionNeuralNetwork);
            _manager.SetValue(nameof(LegalPermissionNeuralNetworkDecisionUser), LegalPermissionNeuralNetworkDecisionUser);
            _manager.SetValue(nameof(LegalPermissionNeuralNetworkDecisionTimestamp), LegalPermissionNeuralNetworkDecisionTimestamp);
            _manager.SetValue(nameof(OTACVersion), OTACVersion);
        }

        public void Dispose()
        {
        }
    }
}
