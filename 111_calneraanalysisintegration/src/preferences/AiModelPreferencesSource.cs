/*
 * Binds AI model and container settings to the AiModelSupport preferences node of the analysis UI
 * module. Each property reads its key from the node with a default and writes it back on set. Load
 * copies all twelve settings into the AiModelPreferences value, and Save writes them back. Migrate
 * fills an empty access token or metadata directory from older key names. Enum settings are stored
 * as their names and parsed on read, falling back to the default when the text does not parse.
 */
namespace calnera.analysis.integration.preferences
{
    using System;
    using calnera.analysis.preferences;
    using calnera.browser.preferences;
    using static calnera.Browser;

    internal class AiModelPreferencesSource
        : PreferencesSource<AiModelPreferences>
    {
        /// <summary>
        /// Stored key names: renaming one leaves the values stored under the old name unread, so
        /// the default applies.
        /// </summary>
        private const string Key_DockerMode = @"docker_installation";
        private const string Key_DockerRemoteUrl = @"docker_remote_url";
        private const string Key_ContainerDataTransfer = @"aimodel_data_transfer";
        private const string Key_ContainerUseGPU = @"aimodel_use_gpu";
        private const string Key_ContainerPort = @"aimodel_port";
        private const string Key_ContainerAvailabilityTimeout = @"aimodel_availability_timeout";
        private const string Key_StaticContainerPort = @"aimodel_static_port";
        private const string Key_IntermediateFileFormat = @"aimodel_intermediate_fileformat";
        private const string Key_SharedMemorySize = @"aimodel_shared_memory_size";
        private const string Key_UserSingleSignOn = @"cloud_use_single_sign_on";
        private const string Key_AccessToken = @"cloud_access_token";
        private const string Key_ModelMetadataDirectory = @"model_metadata_directory";

        /// <summary>
        /// Used when no availability timeout is stored. Being public, static and writable, a change
        /// here affects the reads of every instance.
        /// </summary>
        public static int ContainerAvailabilityTimeoutDefault = 100000;

        public AiModelPreferencesSource()
            : base(GetPreferencesNode())
        {
        }

        /// <summary>
        /// Resolves the node through the global PreferencesService by module id and node name; it
        /// runs as the base-constructor argument, before any instance state exists.
        /// </summary>
        private static IPreferencesNode GetPreferencesNode()
        {
            string moduleId = "com.calnera.browser.module.AnalysisUI";
            IPreferences modulePreferences = PreferencesService.getPreferences(moduleId);
            string preferencesNode = "AiModelSupport";
            IPreferencesNode preferences = modulePreferences.getPreferencesNode(preferencesNode);
            return preferences;
        }

        /// <summary>
        /// Only values that are empty now are filled, so an old key never overwrites a value
        /// already under the new key. The token read from the old key as a plain string is written
        /// back through the setter, so it is stored encrypted.
        /// </summary>
        protected override void Migrate()
        {
            if (string.IsNullOrEmpty(AccessToken))
            {
                AccessToken =
                    m_preferenceNode.getString(
                        "AccessTokenPreferences",
                        defaultValue: null);
            }

            if (string.IsNullOrEmpty(ModelMetadataDirectory))
            {
                ModelMetadataDirectory =
                    m_preferenceNode.getString(
                        "TargetDirectoryPreferences",
                        defaultValue: null);
            }
        }

        /// <summary>
        /// Reads go through the properties, so their defaults and parsing apply.
        /// ContainerDataTransfer checks the DockerMode stored in the node, not the one in m_value.
        /// </summary>
        protected override void Load()
        {
            m_value.UseSingleSignOn = UseSingleSignOn;
            m_value.AccessToken = AccessToken;
            m_value.SharedMemorySize = SharedMemorySize;
            m_value.ModelMetadataDirectory = ModelMetadataDirectory;
            m_value.IntermediateFileFormat = IntermediateFileFormat;
            m_value.DockerMode = DockerMode;
            m_value.DockerRemoteUrl = DockerRemoteUrl;
            m_value.ContainerPort = ContainerPort;
            m_value.StaticContainerPort = StaticContainerPort;
            m_value.ContainerAvailabilityTimeout = ContainerAvailabilityTimeout;
            m_value.ContainerDataTransfer = ContainerDataTransfer;
            m_value.ContainerUseGPU = ContainerUseGPU;
        }

        /// <summary>
        /// Each setter writes straight to the node. ContainerDataTransfer is stored even in Remote
        /// mode, although the getter ignores it while that mode is set.
        /// </summary>
        protected override void Save()
        {
            UseSingleSignOn = m_value.UseSingleSignOn;
            AccessToken = m_value.AccessToken;
            SharedMemorySize = m_value.SharedMemorySize;
            ModelMetadataDirectory = m_value.ModelMetadataDirectory;
            IntermediateFileFormat = m_value.IntermediateFileFormat;
            DockerMode = m_value.DockerMode;
            DockerRemoteUrl = m_value.DockerRemoteUrl;
            ContainerPort = m_value.ContainerPort;
            StaticContainerPort = m_value.StaticContainerPort;
            ContainerAvailabilityTimeout = m_value.ContainerAvailabilityTimeout;
            ContainerDataTransfer = m_value.ContainerDataTransfer;
            ContainerUseGPU = m_value.ContainerUseGPU;
        }

        internal bool UseSingleSignOn
        {
            get
            {
                // Single sign-on is on when the key is absent.
                return m_preferenceNode.getBoolean(Key_UserSingleSignOn, defaultValue: true);
            }
            set
            {
                m_preferenceNode.setBoolean(Key_UserSingleSignOn, value);
            }
        }

        internal string AccessToken
        {
            get
            {
                // Stored with setEncryptedString and read back decrypted; null when absent.
                return m_preferenceNode.getDecryptedString(
                    Key_AccessToken,
                    defaultValue: null);
            }
            set
            {
                m_preferenceNode.setEncryptedString(
                    Key_AccessToken,
                    value);
            }
        }

        internal long SharedMemorySize
        {
            get
            {
                // Falls back to SharedMemorySizeDefault, 2048, when the key is absent.
                return m_preferenceNode.getInt64(
                    Key_SharedMemorySize,
                    SharedMemorySizeDefault);
            }
            set
            {
                m_preferenceNode.setInt64(Key_SharedMemorySize, value);
            }
        }

        internal long SharedMemorySizeDefault
        {
            get
            {
                // For Cellpose with default settings
                return 2048;
            }
        }

        internal string ModelMetadataDirectory
        {
            get
            {
                return m_preferenceNode.getString(
                    Key_ModelMetadataDirectory,
                    defaultValue: null);
            }
            set
            {
                m_preferenceNode.setString(
                    Key_ModelMetadataDirectory,
                    value);
            }
        }

        internal IntermediateFileFormat IntermediateFileFormat
        {
            get
            {
                IntermediateFileFormat parsedIntermediateFileFormat;
                // Example: stored text that names no IntermediateFileFormat member makes TryParse
                // fail, and SIS is returned. Enum.TryParse also accepts numeric text, and it is
                // case-sensitive here.
                if (Enum.TryParse(
                    m_preferenceNode.getString(
                        Key_IntermediateFileFormat,
                        IntermediateFileFormatDefault.ToString()),
                    out parsedIntermediateFileFormat))
                {
                    return parsedIntermediateFileFormat;
                }
                return IntermediateFileFormatDefault;
            }
            set
            {
                m_preferenceNode.setString(
                    Key_IntermediateFileFormat,
                    value.ToString());
            }
        }

        internal IntermediateFileFormat IntermediateFileFormatDefault
        {
            get
            {
                return IntermediateFileFormat.SIS;
            }
        }

        internal DockerMode DockerMode
        {
            get
            {
                DockerMode parsedDockerMode;
                // Same parsing as the file format: unparsable text yields Local.
                if (Enum.TryParse(
                    m_preferenceNode.getString(
                        Key_DockerMode,
                        DockerModeDefault.ToString()),
                    out parsedDockerMode))
                {
                    return parsedDockerMode;
                }
                return DockerModeDefault;
            }
            set
            {
                m_preferenceNode.setString(
                    Key_DockerMode,
                    value.ToString());
            }
        }

        internal DockerMode DockerModeDefault
        {
            get
            {
                return DockerMode.Local;
            }
        }

        internal string DockerRemoteUrl
        {
            get
            {
                // Without a stored URL, the local machine's Docker TCP endpoint is used.
                return m_preferenceNode.getString(
                    Key_DockerRemoteUrl,
                    DockerRemoteUrlDefault);
            }
            set
            {
                m_preferenceNode.setString(Key_DockerRemoteUrl, value);
            }
        }

        internal string DockerRemoteUrlDefault
        {
            get
            {
                return "http://127.0.0.1:2375";
            }
        }

        internal int ContainerPort
        {
            get
            {
                // 5000 when no port is stored.
                return m_preferenceNode.getInt32(
                    Key_ContainerPort,
                    ContainerPortDefault);
            }
            set
            {
                m_preferenceNode.setInt32(Key_ContainerPort, value);
            }
        }

        internal int ContainerPortDefault
        {
            get
            {
                return 5000;
            }
        }

        internal int StaticContainerPort
        {
            get
            {
                // 0 when no static port is stored.
                return m_preferenceNode.getInt32(
                    Key_StaticContainerPort,
                    StaticContainerPortDefault);
            }
            set
            {
                m_preferenceNode.setInt32(Key_StaticContainerPort, value);
            }
        }

        internal int StaticContainerPortDefault
        {
            get
            {
                return 0;
            }
        }

        internal int ContainerAvailabilityTimeout
        {
            get
            {
                return m_preferenceNode.getInt32(
                    Key_ContainerAvailabilityTimeout,
                    ContainerAvailabilityTimeoutDefault);
            }
            set
            {
                m_preferenceNode.setInt32(Key_ContainerAvailabilityTimeout, value);
            }
        }

        internal ContainerDataTransfer ContainerDataTransfer
        {
            get
            {
                // In Remote mode the stored choice is ignored and Streaming is returned. The
                // setter still stores any value, which takes effect once the mode is no longer
                // Remote.
                if (DockerMode == DockerMode.Remote)
                {
                    // For remote usage forcing SendAndReceive
                    return ContainerDataTransfer.Streaming;
                }
                // Outside Remote mode, unparsable text falls back to File.
                ContainerDataTransfer parsedContainerDataTransfer;
                if (Enum.TryParse(
                    m_preferenceNode.getString(
                        Key_ContainerDataTransfer,
                        ContainerDataTransferDefault.ToString()),
                    out parsedContainerDataTransfer))
                {
                    return parsedContainerDataTransfer;
                }
                return ContainerDataTransferDefault;
            }
            set
            {
                m_preferenceNode.setString(Key_ContainerDataTransfer, value.ToString());
            }
        }

        internal ContainerDataTransfer ContainerDataTransferDefault
        {
            get
            {
                return ContainerDataTransfer.File;
            }
        }

        internal bool ContainerUseGPU
        {
            get
            {
                // GPU use is on when the key is absent.
                return m_preferenceNode.getBoolean(
                    Key_ContainerUseGPU,
                    ContainerUseGPUDefault);
            }
            set
            {
                m_preferenceNode.setBoolean(Key_ContainerUseGPU, value);
            }
        }

        internal bool ContainerUseGPUDefault
        {
            get
            {
                return true;
            }
        }
    }
}
