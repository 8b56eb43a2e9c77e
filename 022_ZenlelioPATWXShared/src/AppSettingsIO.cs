/*
 * Converts between the JSON files settings.json and appkey.json and the AppSettings runtime
 * object, and turns proxy configuration into a ProxyInfo. ReadAppSettings reads both files, copies
 * their fields, derives ThingName and Description, then calls DeterminProxySettings. That method
 * resolves the system or configured proxy and, for BASIC authentication, keeps the decrypted
 * credentials in ProxyUid and ProxyPwd for the password callback. The Extract methods rebuild the
 * file models from an AppSettings so WriteSettingsFile or WriteAppKeyData can store them.
 * UpdateProxySettings merges an edited ProxySettings into the stored one.
 */
using System;
using System.IO;
using System.Linq;
using com.quararex.communications.client;
using com.quararex.communications.common;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using NLog;
using Zenlelio.PA.Toolkit.Common.Extensions;
using Zenlelio.PA.TWX.Shared;
using Zenlelio.PA.TWX.Shared.Domain.Configuration;
using Zenlelio.PA.TWX.Shared.Domain.Thing;
using Zenlelio.PA.TWX.Shared.Helpers;
using Zenlelio.PA.TWX.Shared.Settings;

namespace Zenlelio.PA.TWX.Shared
{
    public class AppSettingsIO : IAppSettingsIO
    {
        private static readonly ILogger Log = LogManager.GetLogger("AppSettingsIO");
        /// <summary>
        /// Relative name, so reads and writes resolve against the current working directory.
        /// </summary>
        internal const string SETTINGS_FILENAME = "settings.json";
        /// <summary>
        /// Sentinel password meaning "keep the stored password". ExtractProxySettings puts it in
        /// place of the real password, and UpdateProxySettings recognises it.
        /// </summary>
        public static string PASSWORD_NOT_CHANGED_HINT = "NOT CHANGED";

        /// <summary>
        /// Protected and settable so a subclass can supply another proxy lookup; only the
        /// SYSTEMPROXY branch uses it.
        /// </summary>
        protected ISystemProxyProvider SystemProxyProvider { get; set; } = new SystemProxyProvider();

        public AppSettings ReadAppSettings(string fileName)
        {
            Log.Info("Reading Application Settings from {FileName}", fileName);
            AppSettings appSetting = new AppSettings();

            var settings = ReadSettingsFile(fileName);
            AppKeySettings appKeySettings = null;

            // ReadAppKeyData rethrows any failure reading appkey.json, so ReadAppSettings fails as
            // a whole without that file.
            appKeySettings = ReadAppKeyData("appkey.json");
            Log.Debug("Parsing data from settings files...");

            // Xrm may be absent from the file, in which case XrmParseLogFiles keeps its default of
            // false.
            if (settings.Xrm != null) appSetting.XrmParseLogFiles = settings.Xrm.ParseLogFiles;

            appSetting.SystemType = settings.Type;
            appSetting.ServerName = settings.Server;
            appSetting.LogScanTimeInterval = settings.LogScanTimeIntreval;
            appSetting.ScanRate = settings.ScanRate;
            appSetting.MaxAllowedEntriesInQueue = settings.MaxAllowedEntriesInQueue;
            appSetting.PropertyDefinitionFile = settings.PropertyDefinitionFile;

            appSetting.AppKey = appKeySettings.AppKey;
            appSetting.Identifier = appKeySettings.Identifier;
            appSetting.Description = "Predictive Service Agent of type '" +
                                     appSetting.SystemType.GetDescriptionValue() + "' with identifier '" +
                                     appSetting.Identifier + "'";
            // Concatenating the enum uses its member name; for example, SystemType Windows and
            // Identifier "A1" give "Windows-A1".
            appSetting.ThingName = appSetting.SystemType + "-" + appSetting.Identifier;

            // Needs ServerName set first, because the system proxy lookup builds its target Uri
            // from it.
            appSetting.ProxyInfo = DeterminProxySettings(settings.Proxy, appSetting);

            //apply configured proxy configuartions
            if (settings.Proxy != null)
            {
                appSetting.ProxyType = settings.Proxy.Type;
                appSetting.ProxyAuthType = settings.Proxy.ProxyAuth;
            }

            Log.Info("Using Server: {ServerName}", appSetting.ServerName);
            // The key itself is never logged, only whether one is present.
            Log.Debug("Using AppKey: {AppKey}", string.IsNullOrEmpty(appSetting.AppKey) ? "(none)" : "(hidden)");
            Log.Info("Using Identifier: {Identifier}", appSetting.Identifier);
            Log.Info("Using Type: {SystemType}", appSetting.SystemType.GetDescriptionValue());
            Log.Info("Using LogScanTimeInterval: {ScanInterval}", appSetting.LogScanTimeInterval);

            if (!AssetType.Windows.Equals(appSetting.SystemType))
            {
                Log.Warn("PropertyDefinitionFile missing in AppSettings");
            }

            return appSetting;
        }

        /// <summary>
        /// Writes to the relative SETTINGS_FILENAME, not to
        /// AppSettings.SETTINGS_FILE_ABSOLUTE_PATH.
        /// </summary>
        public bool WriteSettingsFile(Setting setting)
        {
            return WriteSettingsFile(setting, SETTINGS_FILENAME);
        }

        public bool WriteSettingsFile(Setting appSettings, string file)
        {
            bool success = false;
            try
            {
                // Wraps the Setting in SettingsContainer, the shape ReadSettingsFile expects, and
                // writes enums by name rather than by number.
                var jsonString = JsonConvert.SerializeObject(new SettingsContainer(appSettings),
                    new StringEnumConverter());
                File.WriteAllText(file, jsonString);
                Log.Info("Updated Proxy settings configuration: {File}", file);
                success = true;
            }
            catch (IOException e)
            {
                // Only IOException becomes a false return; other exceptions propagate.
                Log.Error(e, "Could not updated settings file.");
            }

            return success;
        }

        public AppKeySettings ReadAppKeyData(string filename)
        {
            try
            {
                string settingsJson = string.Empty;
                Log.Debug("Reading appkey settings from {FileName}", filename);
                settingsJson = System.IO.File.ReadAllText(filename);

                return JsonConvert.DeserializeObject<AppKeySettings>(settingsJson);
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to open app key file.");
                // Rethrows after logging, so callers see the original exception.
                throw;
            }
        }

        public bool WriteAppKeyData(AppKeySettings appKeySettings)
        {
            return WriteAppKeyData(appKeySettings, "appkey.json");
        }

        public bool WriteAppKeyData(AppKeySettings appKeySettings, string file)
        {
            bool success = false;
            try
            {
                var jsonString = JsonConvert.SerializeObject(appKeySettings, new StringEnumConverter());
                File.WriteAllText(file, jsonString);
                Log.Info("Updated AppKey settings configuration: {File}", file);
                success = true;
            }
            catch (IOException e)
            {
                Log.Error(e, "Could not updated appkey file.");
            }

            return success;
        }

        public Setting ReadSettingsFile(string fileName)
        {
            string settingsJson = string.Empty;
            Setting settings;
            try
            {
                settingsJson = System.IO.File.ReadAllText(fileName);
                // The file root is a container object, and only its Settings part is returned.
                settings = JsonConvert.DeserializeObject<SettingsContainer>(settingsJson).Settings;
                // Guarantees a non-null Proxy, so callers such as AppSettings can read
                // setting.Proxy fields without checks.
                if (settings.Proxy == null) settings.Proxy = new ProxySettings();
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to open settings file: " + e.Message);
                // Any failure, including malformed JSON, is logged and rethrown.
                throw;
            }

            return settings;
        }

        /// <summary>
        /// Returns oldProxySettings itself when Equals reports no change. Otherwise it returns a
        /// new object with Uid, Type, ProxyAuth, Host and Port taken from the new value, and a
        /// password chosen below.
        /// </summary>
        public static ProxySettings UpdateProxySettings(ProxySettings newProxySettings,
            ProxySettings oldProxySettings)
        {
            if (!newProxySettings.Equals(oldProxySettings))
            {
                var transformedProxySettings = new ProxySettings();

                transformedProxySettings.Uid = newProxySettings.Uid;
                // The hint keeps the stored, already encrypted password: Pwd "NOT CHANGED" with
                // stored ciphertext X stores X again. A null password clears it, and any other
                // password is encrypted with AesHelper before storage.
                if (CheckProxySettingsPasswordDidntChange(newProxySettings) && oldProxySettings != null)
                {
                    transformedProxySettings.Pwd = oldProxySettings.Pwd;
                    if (newProxySettings.Pwd.Equals(PASSWORD_NOT_CHANGED_HINT))
                    {
                        transformedProxySettings.Pwd = oldProxySettings.Pwd;
                    }
                }
                else if (newProxySettings.Pwd == null)
                {
                    transformedProxySettings.Pwd = null;
                }
                else
                {
                    transformedProxySettings.Pwd = AesHelper.EncryptString(newProxySettings.Pwd);
                }

                transformedProxySettings.Type = newProxySettings.Type;
                transformedProxySettings.ProxyAuth = newProxySettings.ProxyAuth;

                transformedProxySettings.Host = newProxySettings.Host;
                transformedProxySettings.Port = newProxySettings.Port;

                return transformedProxySettings;
            }

            return oldProxySettings;
        }

        private static bool CheckProxySettingsPasswordDidntChange(ProxySettings newValue)
        {
            return PASSWORD_NOT_CHANGED_HINT.Equals(newValue.Pwd);
        }

        /// <summary>
        /// Builds the ProxyInfo used to connect and, as a side effect, writes the resolved
        /// ProxyType and ProxyAuthType into appSettings. With a null appSettingsProxy the result is
        /// an empty ProxyInfo.
        /// </summary>
        public ProxyInfo DeterminProxySettings(ProxySettings appSettingsProxy, AppSettings appSettings)
        {
            var proxy = new ProxyInfo();
            if (appSettingsProxy != null)
            {
                var proxyType = appSettingsProxy.Type;
                // A failure here is only logged; detection continues either way.
                if (ImpersonateHelper.RevertToSelf())
                {
                    Log.Debug("Before impersonation {UserName}",
                        System.Security.Principal.WindowsIdentity.GetCurrent().Name);
                }
                else
                {
                    Log.Error("RevertToSelf failed!");
                }

                if (proxyType == ProxyType.SYSTEMPROXY)
                {
                    try
                    {
                        //https://stackoverflow.com/questions/16060820/impersonate-windows-user-on-a-windows-service-and-get-a-user-based-proxy-and-ima
                        using (var context = ImpersonateHelper.LoggedOnUser.Impersonate())
                        {
                            Log.Debug("After impersonation: {UserName}",
                                System.Security.Principal.WindowsIdentity.GetCurrent().Name);

                            var targetUri = new Uri(appSettings.ServerName);
                            // The lookup runs inside the impersonation scope opened above.
                            var detectedProxyUri = SystemProxyProvider.GetSystemProxy(targetUri);

                            Log.Info("System proxy: {Proxy}", detectedProxyUri);

                            // A result whose host is empty or equal to the server's own host is
                            // treated as a direct connection. That sets NOPROXY and leaves the
                            // proxy Host and Port unset.
                            if (!string.IsNullOrEmpty(detectedProxyUri.Host) && detectedProxyUri.Host != targetUri.Host)
                            {
                                proxy.Host = detectedProxyUri.Host;
                                // Uri.Port supplies the scheme default when the URI has no
                                // explicit port, for example 80 for http.
                                proxy.Port = (ushort) detectedProxyUri.Port;
                                appSettings.ProxyType = proxyType;
                            }
                            else
                            {
                                appSettings.ProxyType = ProxyType.NOPROXY;
                                Log.Warn("Could not detect a system proxy!");
                            }

                            // Ends the impersonation inside the using block, before disposal.
                            context.Undo();
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "Error while detecting system proxy, no proxy will be used! Exception: " +
                                     e.Message);
                        // Returns straight away, skipping the authentication setup below and
                        // leaving ProxyType unchanged.
                        return proxy;
                    }
                }
                else if (proxyType == ProxyType.PROXY)
                {
                    string configuredHost = appSettingsProxy.Host;
                    //support full proxy urls
                    if (configuredHost.StartsWith("http"))
                    {
                        Log.Warn("Proxy Host is defined as fully qualified url. Please define only Hostname! - Trying to parse it. - If successfull ignoring port value");
                        // A value starting with "http" is parsed as a URI, and its port replaces
                        // any configured Port. If no port is given, Uri supplies 80 for http and
                        // 443 for https.
                        var detectedProxyUri = new Uri(configuredHost);
                        proxy.Host = detectedProxyUri.Host;
                        proxy.Port = (ushort)detectedProxyUri.Port;
                    }
                    else
                    {
                        proxy.Host = configuredHost;
                        //configured without port -> allow also schema only negotiation via auto detection of protocol
                        if (!appSettingsProxy.Port.HasValue)
                        {
                            proxy.Port = 0;
                        }
                        else
                        {
                            // The cast to ushort keeps only the low 16 bits, so values above 65535
                            // wrap.
                            proxy.Port = (ushort)appSettingsProxy.Port.Value;
                        }
                    }
                   
                    appSettings.ProxyType = proxyType;
                }

                var proxyAuthentication = appSettingsProxy.ProxyAuth;

                if (proxyAuthentication == ProxyAuthType.BASIC)
                {
                    var proxyUserName = string.Empty;
                    var proxyUserPassword = string.Empty;
                    if (appSettingsProxy.Uid != null) proxyUserName = appSettingsProxy.Uid;
                    // The stored password is encrypted, so it is decrypted here before use.
                    if (appSettingsProxy.Pwd != null) proxyUserPassword = AesHelper.DecryptString(appSettingsProxy.Pwd);

                    // Credentials and claims are set only when both the user and the decrypted
                    // password are non-empty, yet ProxyAuthType still becomes BASIC below.
                    if (!string.IsNullOrEmpty(proxyUserName) && !string.IsNullOrEmpty(proxyUserPassword))
                    {
                        ProxyUid = proxyUserName;
                        ProxyPwd = proxyUserPassword;
                        // The claims carry the user name and the callback. The callback reads
                        // ProxyPwd at the moment the password is requested, so ProxyPwd must stay
                        // set while this instance is in use.
                        proxy.Claims = SecurityClaims.fromCredentials(proxyUserName, proxyCredentialsCallback);
                    }

                    appSettings.ProxyAuthType = ProxyAuthType.BASIC;
                    Log.Info($"Using BASIC Proxy authentication");
                    Log.Debug($"Using BASIC User: '{proxyUserName}'");
                }
                else if (proxyAuthentication == ProxyAuthType.NTLM)
                {
                    Log.Info($"Using NTLM Proxy authentication");
                    appSettings.ProxyAuthType = proxyAuthentication;
                }
            }

            Log.Info("Proxy - Host: {Host}, Port: {Port}, ProxyAuthentication: {Authentication}", proxy.Host,
                proxy.Port, appSettings.ProxyAuthType);
            return proxy;
        }


        private SecurityClaims.TwPasswordDelegate proxyCredentialsCallback
        {
            get
            {
                // Writes the password into the caller's buffer of maxLength bytes, truncated to
                // maxLength - 1 characters. For example, maxLength 8 and a 10-character password
                // copy the first 7.
                return delegate(IntPtr password, int maxLength)
                {
                    var proxyPW = ProxyPwd;
                    if (proxyPW.Length > maxLength - 1)
                    {
                        proxyPW = proxyPW.Substring(0, maxLength - 1);
                    }

                    // The ANSI copy lives in unmanaged memory and is freed straight after copying.
                    IntPtr src = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(proxyPW);
                    SecurityClaims.twCopyMemory(password, src, (uint) proxyPW.Length);
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(src);
                };
            }
        }


        /// <summary>
        /// Store proxy credentials when a password callback delegate can not be used. This is the case for proxy connections
        /// </summary>
        public string ProxyUid { get; private set; }

        /// <summary>
        /// Store proxy credentials when a password callback delegate can not be used. This is the case for proxy connections
        /// </summary>
        public string ProxyPwd { get; private set; }

        /// <summary>
        /// Refresh cache from appSettings file
        /// </summary>
        public ProxySettings GetProxySettings()
        {
            // Reads settings.json and appkey.json afresh through a new instance, so this object's
            // ProxyUid and ProxyPwd are left untouched.
            AppSettingsIO ioProvider = new AppSettingsIO();
            var appSettings = ioProvider.ReadAppSettings(SETTINGS_FILENAME);
            var proxySettings = ExtractProxySettings(appSettings);
            return proxySettings;
        }

        public ProxySettings ExtractProxySettings(AppSettings appSettings)
        {
            ProxySettings proxySettings = new ProxySettings();

            proxySettings.Port = (int) appSettings.ProxyInfo.Port;
            proxySettings.Host = appSettings.ProxyInfo.Host;
            proxySettings.Type = appSettings.ProxyType;

            proxySettings.ProxyAuth = appSettings.ProxyAuthType;

            if (appSettings.ProxyInfo != null)
            {
                object username = "";
                // If there are no claims, the call is skipped and Uid stays the empty string. If
                // claims exist without that key, TryGetValue sets username to null.
                appSettings.ProxyInfo?.Claims?.getClaims()?.TryGetValue(com.quararex.common.RESTAPIConstants.PARAM_USERID, out username);
                proxySettings.Uid = (string) username;
                // The real password is never exposed; the hint lets a round trip through
                // UpdateProxySettings keep the stored one.
                proxySettings.Pwd = PASSWORD_NOT_CHANGED_HINT;
            }

            proxySettings.ProxyAuth = appSettings.ProxyAuthType;

            return proxySettings;
        }

        /// <summary>
        /// The reverse of ReadAppSettings for the settings.json content; the app key part goes
        /// separately through ExtractAppKeyData.
        /// </summary>
        public Setting ExtractSetting(AppSettings appSettings)
        {
            Setting setting = new Setting();

            setting.LogScanTimeIntreval = appSettings.LogScanTimeInterval;
            setting.ScanRate = appSettings.ScanRate;
            setting.PropertyDefinitionFile = appSettings.PropertyDefinitionFile;
            setting.Proxy = ExtractProxySettings(appSettings);
            setting.Server = appSettings.ServerName;
            setting.Type = appSettings.SystemType;
            setting.Xrm = ExtractXRMSettings(appSettings);
            setting.MaxAllowedEntriesInQueue = appSettings.MaxAllowedEntriesInQueue;

            return setting;
        }

        public XrmSetting ExtractXRMSettings(AppSettings appSettings)
        {
            return new XrmSetting(appSettings.XrmParseLogFiles);
        }

        public AppKeySettings ExtractAppKeyData(AppSettings appSettings)
        {
            AppKeySettings appKeySettings = new AppKeySettings(appSettings.AppKey, appSettings.Identifier);
            return appKeySettings;
        }
    }
}
