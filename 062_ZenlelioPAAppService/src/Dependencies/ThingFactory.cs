/*
 * Builds the thing object for the agent's configured AssetType from the connected client and the
 * app settings. GetThing maps each type to a thing class, picks its virtual directory set and
 * default property definition file, copies key, server and encryption settings onto it and sets
 * the agent version. GetSafeModeThing builds one SafeModeThing for any type, using the base agent
 * directories. Types without a case are logged and rejected with an exception, so a new AssetType
 * value needs its own case here.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using Zenlelio.PA.Toolkit.Common.Extensions;
using Zenlelio.PA.TWX.EM;
using Zenlelio.PA.TWX.LM;
using Zenlelio.PA.TWX.Shared;
using Zenlelio.PA.TWX.Shared.Domain.Thing;
using Zenlelio.PA.TWX.Shared.Quararex;
using Zenlelio.PA.TWX.XRM;
using Zenlelio.PA.TWX.ZO;

namespace Zenlelio.PA.App.Service.Dependencies
{
    public class ThingFactory : IThingFactory
    {
        #region Public Methods

        /// <summary>
        /// Each branch either assigns thing or throws, so a returned value is never null.
        /// </summary>
        public IZenlelioThingBase GetThing(AssetType type, ZenlelioClient Client, AppSettings AppSettings,
            string _agentVersion)
        {
            IZenlelioThingBase thing;
            // Starts empty and is replaced in every branch except Provisioning, which takes no
            // directory set.
            Dictionary<string, string> virtualDirectories = new Dictionary<string, string>();

            // The description string serves twice. It is the asset type text handed to LmThing and
            // ZOThing, and it is the directory key for LMM, EMM, MINCS, MetroTom and MetroText.
            // XRM, the LM family, ZO and EM use their own lookup or fixed keys instead.
            var assetType = type.GetDescriptionValue();
            NLog.Fluent.Log.Debug("Using type in GetThing: '" + assetType + "'");
            switch (type)
            {
                // XRM is the only branch that gets its directories from XRMThing itself and takes
                // no property definition file. The cast for ParseLogFiles cannot fail because
                // thing was just built as an XRMThing.
                case AssetType.XRM:
                    virtualDirectories = XRMThing.GetVirtualDirectories();
                    thing = new XRMThing(type, AppSettings.ThingName, AppSettings.Description,
                        AppSettings.Identifier, Client, virtualDirectories
                    ) {AppKey = AppSettings.AppKey, ServerName = AppSettings.ServerName, EncryptionEnabled = AppSettings.EncryptionEnabled};
                    thing.AgentVersion = _agentVersion;
                    (thing as XRMThing).ParseLogFiles = AppSettings.XrmParseLogFiles;
                    break;
                // All these types share LmThing and the fixed "LM" directory set but keep their
                // own type and description. For example, LM_OBS yields an LmThing whose type is
                // LM_OBS and whose directories come from GetVirtualDirectories("LM"). A null or
                // empty PropertyDefinitionFile falls back to EDD_XML.xml.
                case AssetType.LM:
                case AssetType.XRMCCC:
                case AssetType.LM_OBS:
                case AssetType.LM_HXC:
                case AssetType.LM_ALB:
                case AssetType.LM_LVC:
                case AssetType.LM_XPLORE:
                case AssetType.LM_OLS:
                case AssetType.LM_SmartBrain:
                case AssetType.LM_SmartTube:
                case AssetType.LM_SmartZoom:
                    virtualDirectories = ZenlelioThingBase.GetVirtualDirectories("LM");
                    thing = new LmThing(type, AppSettings.ThingName, AppSettings.Description,
                        AppSettings.Identifier, assetType,
                        string.IsNullOrEmpty(AppSettings.PropertyDefinitionFile)
                            ? "EDD_XML.xml"
                            : AppSettings.PropertyDefinitionFile, Client, virtualDirectories
                    ) {AppKey = AppSettings.AppKey, ServerName = AppSettings.ServerName, EncryptionEnabled = AppSettings.EncryptionEnabled};
                    thing.AgentVersion = _agentVersion;
                    (thing as LmThing).LogScanTimeInterval = AppSettings.LogScanTimeInterval;
                    break;
                // ZO mirrors the LM branch with the ZOThing class and the fixed "ZO" directory
                // key.
                case AssetType.ZO:
                    virtualDirectories = ZenlelioThingBase.GetVirtualDirectories("ZO");
                    thing = new ZOThing(type, AppSettings.ThingName, AppSettings.Description,
                        AppSettings.Identifier, assetType,
                        string.IsNullOrEmpty(AppSettings.PropertyDefinitionFile)
                            ? "EDD_XML.xml"
                            : AppSettings.PropertyDefinitionFile, Client, virtualDirectories
                    ) {AppKey = AppSettings.AppKey, ServerName = AppSettings.ServerName, EncryptionEnabled = AppSettings.EncryptionEnabled};
                    thing.AgentVersion = _agentVersion;
                    (thing as ZOThing).LogScanTimeInterval = AppSettings.LogScanTimeInterval;
                    break;

                // Builds the same LmThing class as the LM family, but looks up directories by its
                // description string rather than by "LM".
                case AssetType.LMM:
                    virtualDirectories = ZenlelioThingBase.GetVirtualDirectories(assetType);
                    thing = new LmThing(type, AppSettings.ThingName, AppSettings.Description,
                        AppSettings.Identifier, assetType,
                        string.IsNullOrEmpty(AppSettings.PropertyDefinitionFile)
                            ? "EDD_XML.xml"
                            : AppSettings.PropertyDefinitionFile, Client, virtualDirectories
                    ) {AppKey = AppSettings.AppKey, ServerName = AppSettings.ServerName, EncryptionEnabled = AppSettings.EncryptionEnabled};
                    thing.AgentVersion = _agentVersion;
                    (thing as LmThing).LogScanTimeInterval = AppSettings.LogScanTimeInterval;
                    break;
                // The EM-style branches build EmThing and fall back to EDD_Text_Driver.xml. EM
                // uses the fixed "EM" key, while EMM and the three types below key their
                // directories by description.
                case AssetType.EM:
                    virtualDirectories = ZenlelioThingBase.GetVirtualDirectories("EM");
                    thing = new EmThing(type, AppSettings.ThingName, AppSettings.Description,
                        AppSettings.Identifier,
                        string.IsNullOrEmpty(AppSettings.PropertyDefinitionFile)
                            ? "EDD_Text_Driver.xml"
                            : AppSettings.PropertyDefinitionFile, Client, virtualDirectories
                    ) {AppKey = AppSettings.AppKey, ServerName = AppSettings.ServerName, EncryptionEnabled = AppSettings.EncryptionEnabled};
                    thing.AgentVersion = _agentVersion;
                    (thing as EmThing).LogScanTimeInterval = AppSettings.LogScanTimeInterval;
                    break;
                case AssetType.EMM:
                    virtualDirectories = ZenlelioThingBase.GetVirtualDirectories(assetType);
                    thing = new EmThing(type, AppSettings.ThingName, AppSettings.Description,
                        AppSettings.Identifier,
                        string.IsNullOrEmpty(AppSettings.PropertyDefinitionFile)
                            ? "EDD_Text_Driver.xml"
                            : AppSettings.PropertyDefinitionFile, Client, virtualDirectories
                    ) {AppKey = AppSettings.AppKey, ServerName = AppSettings.ServerName, EncryptionEnabled = AppSettings.EncryptionEnabled};
                    thing.AgentVersion = _agentVersion;
                    (thing as EmThing).LogScanTimeInterval = AppSettings.LogScanTimeInterval;

                    break;
                case AssetType.MINCS:
                case AssetType.MetroTom:
                case AssetType.MetroText:
                    virtualDirectories = ZenlelioThingBase.GetVirtualDirectories(assetType);
                    thing = new EmThing(type, AppSettings.ThingName, AppSettings.Description,
                        AppSettings.Identifier,
                        string.IsNullOrEmpty(AppSettings.PropertyDefinitionFile)
                            ? "EDD_Text_Driver.xml"
                            : AppSettings.PropertyDefinitionFile, Client, virtualDirectories
                    ) {AppKey = AppSettings.AppKey, ServerName = AppSettings.ServerName, EncryptionEnabled = AppSettings.EncryptionEnabled};
                    thing.AgentVersion = _agentVersion;
                    (thing as EmThing).LogScanTimeInterval = AppSettings.LogScanTimeInterval;
                    break;
                // Provisioning skips the initializer and the AgentVersion assignment, so AppKey,
                // ServerName, EncryptionEnabled and AgentVersion keep whatever ProvisioningThing
                // sets. Its Provisioner receives the settings and an AppSettingsIO created here
                // directly, not one resolved from the container.
                case AssetType.Provisioning:
                    Provisioner provisioner = new Provisioner(AppSettings, new AppSettingsIO());
                    thing = new ProvisioningThing(AppSettings.ThingName, AppSettings.Description,
                        AppSettings.Identifier,
                        Client, AppSettings, provisioner);
                    break;
                // Any AssetType without a case lands here and is logged before the exception is
                // thrown.
                default:
                    NLog.Fluent.Log.Error("Could not get thing of type: " + type.ToString());
                    throw new Exception("Could not get thing of type: " + type.ToString());
            }

            return thing;
        }

        /// <summary>
        /// Skips asset-specific setup: every type gets a SafeModeThing with the base agent
        /// directories and the version passed to its constructor. No key, server or encryption
        /// settings are copied from appSettings.
        /// </summary>
        public IZenlelioThingBase GetSafeModeThing(AssetType type, ZenlelioClient client, AppSettings appSettings,
            string agentVersion)
        {
            IZenlelioThingBase thing;
            var virtualDirectories = AgentPathHelper.GetBaseVirtualDirectories();
            thing = new SafeModeThing(type, appSettings.ThingName, appSettings.Description, appSettings.Identifier,
                client,
                virtualDirectories, agentVersion);
            return thing;
        }
        #endregion Public Methods
    }
}
