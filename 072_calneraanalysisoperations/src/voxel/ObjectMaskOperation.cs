/*
 * Exposes object masking as an analysis operation. Its settings live in one ObjectMaskSettings
 * instance; properties edit them, raise change notifications only on real changes, and the
 * settings are saved and loaded as JSON. Run validates, in order, the input extent, the input
 * channels, the input storage, the output storage, the output channels and the object storage, and
 * stops at the first error. It then copies settings from the input storage to the output storage.
 * Finally it passes the tags, the invert and children flags and the optional external object file
 * to ObjectMaskImpl.
 */
using System.Linq;
using System.Xml;

using calnera.analysis;
using calnera.analysis.core;
using calnera.analysis.design;
using calnera.analysis.extensions;
using calnera.analysis.impl;
using calnera.analysis.runner;
using calnera.ImageAbstraction;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace calnera.analysisoperations.voxel
{
    /// <summary>
    /// The ObjectMask-Operation, handling the mask of by objects
    /// </summary>
    [calnera.analysis.design.Operation("calnera.analysis.volume.ObjectMaskOperation",
        Name = "Object Mask",
        Description = "Sets intensity values outside of selected objects to 0", 
        CategoryId = "operation.category.voxel", HelpId = 1064)]
    public class ObjectMaskOperation : VoxelOperationBase, IExternalObjectsOperation
    {
        #region Member variables
        /// <summary>
        /// Holds every persisted setting; LoadJsonSettings replaces the whole object.
        /// </summary>
        private ObjectMaskSettings m_settings;
        #endregion

        #region Constructors/Destructors
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="descriptor">OperationDescriptor</param>
        public ObjectMaskOperation(OperationDescriptor descriptor)
            : base(descriptor)
        {
            // Defaults: mask not inverted, child objects included, and the "*" tag pattern.
            m_settings = ObjectMaskSettings.CreateDefault();
            m_settings.InvertMask = false;
            m_settings.UseChildren = true;
            m_settings.Tags = new [] {"*"};
        }
        #endregion

        #region VoxelOperationBase implementation
        protected override void InitializePorts()
        {
            base.InitializePorts();
        }


        [Scriptable]
        public InputId[] Channels
        { 
            get
            {
                // Channels live in the primary input port's connection, not in m_settings.
                return GetPrimaryInputPort().Channels;
            }
            set
            {
                // Setting channels equal to the current ones is a no-op, so the port is not
                // reconnected.
                if (InputId.AreEqual(Channels, value))
                {
                    return;
                }
                GetPrimaryInputPort().SetConnection(value, true);
            }
        }

        /// <summary>
        /// This override and the two that follow keep base-class output settings in m_settings, so
        /// they are saved and loaded together with the mask settings.
        /// </summary>
        public override bool CreateNewChannels
        {
            get { return m_settings.CreateNewChannels; }
            set
            {
                if (CreateNewChannels != value)
                {
                    m_settings.CreateNewChannels = value;
                    OnPropertyChanged("CreateNewChannels");
                }
            }
        }

        public override VoxelOperationOutputMode OutputMode
        {
            get { return m_settings.OutputMode; }
            set
            {
                if (OutputMode != value)
                {
                    m_settings.OutputMode = value;
                    OnPropertyChanged("OutputMode");
                }
            }
        }

        public override string OutputFilePath
        {
            get { return m_settings.OutputFilePath; }
            set
            {
                if (OutputFilePath != value)
                {
                    m_settings.OutputFilePath = value;
                    OnPropertyChanged("OutputFilePath");
                }
            }
        }

        /// <summary>
        /// False keeps voxels inside the selected objects and clears the rest; true clears the
        /// inside and keeps the outside.
        /// </summary>
        [Scriptable]
        public bool InvertMask
        {
            get { return m_settings.InvertMask; }
            set
            {
                if (m_settings.InvertMask != value)
                {
                    m_settings.InvertMask = value;
                    OnPropertyChanged("InvertMask");
                }
            }
        }

        /// <summary>
        /// When true, each selected object's children within the selection are added to the mask,
        /// and the object itself counts only if it is a segment, trace or region object.
        /// </summary>
        [Scriptable]
        public bool UseChildren
        {
            get { return m_settings.UseChildren; }
            set
            {
                if (m_settings.UseChildren != value)
                {
                    m_settings.UseChildren = value;
                    OnPropertyChanged("UseChildren");
                }
            }
        }

        public string[] Tags
        {
            set
            {
                // This is a reference comparison, so assigning a new array with the same contents
                // still raises the change event.
                if (m_settings.Tags != value)
                {
                    // An empty array is stored as null, so null and empty mean the same thing.
                    m_settings.Tags = value == null || value.Length == 0 ? null : value;
                    OnPropertyChanged("Tags");
                }
            }
            get
            {
                return m_settings.Tags;
            }
        }

        /// <summary>
        /// Comma-separated text form of Tags, for scripting.
        /// </summary>
        [Scriptable("Tags")]
        public string TagsAsString
        {
            set
            {
                // Blank or whitespace-only text clears the tags, which stores null.
                if (string.IsNullOrWhiteSpace(value))
                {
                    Tags = null;
                    return;
                }

                // For example, " nuclei , ,cells" splits to " nuclei ", " ", "cells", trims to
                // "nuclei", "", "cells", and keeps "nuclei" and "cells".
                var tags = value.Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < tags.Length; i++)
                {
                    tags[i] = tags[i].Trim();
                }

                Tags = Array.FindAll(tags, t => t.Length > 0);
            }
            get
            {
                // Tags are joined with ", ", so the text reads back in the form it was written;
                // null or empty tags give an empty string.
                return m_settings.Tags == null || m_settings.Tags.Length == 0 ? String.Empty : String.Join(", ", m_settings.Tags);
            }
        }

        #region IExternalObjectsOperation

        /// <summary>
        /// These explicit interface members let a caller point the mask at an object store file and
        /// a scope inside it; Run passes both to ObjectMaskImpl.
        /// </summary>
        string IExternalObjectsOperation.ObjectFilePath
        {
            get => m_settings.ObjectFilePath;
            set
            {
                if (m_settings.ObjectFilePath != value)
                {
                    m_settings.ObjectFilePath = value;
                    OnPropertyChanged("ObjectFilePath");
                }
            }
        }

        long? IExternalObjectsOperation.ObjectScopeId
        {
            get => m_settings.ObjectScopeId;
            set
            {
                if (m_settings.ObjectScopeId != value)
                {
                    m_settings.ObjectScopeId = value;
                    OnPropertyChanged("ObjectScopeId");
                }
            }
        }
        #endregion

        public override IEnumerable<ChannelIdentifier> GetInputChannelsForOutput()
        {
            // Resolves the same channel list that Run resolves.
            return StorageFactory.GetChannelIdentifiers(InputPorts[0], Channels);
        }

        public override OperationResult Run(IProgressMonitor monitor)
        {
            OperationResult error = AnalysisValidation.CheckExtent(InputPorts[0].Extent);
            if (error.IsError)
            {
                return error;
            }

            ChannelIdentifier[] inputChannels = StorageFactory.GetChannelIdentifiers(InputPorts[0], Channels).ToArray();
            if (inputChannels == null || inputChannels.Length == 0)
            {
                return OperationResult.Error("No channels to filter selected.");
            }

            VoxelStorage inputStorage = StorageFactory.GetInputVoxelStorage(InputPorts[0], inputChannels, false);
            error = AnalysisValidation.CheckInputStorage(inputStorage);
            if (error.IsError)
            {
                return error;
            }

            VoxelStorage outputStorage = GetOutputStorage<VoxelStorage>(0);
            error = AnalysisValidation.CheckOutputStorage(outputStorage);
            if (error.IsError)
            {
                return error;
            }

            // Each input channel maps to one output channel by index; a null entry means the
            // output storage has no channel prepared for that input.
            ChannelIdentifier[] outputChannels = inputChannels.Select(
                inCh => GetOutputChannelForInput(outputStorage, inCh)).ToArray();

            if (outputChannels.Any(ch => ch == null))
            {
                return OperationResult.Error("Output channels not correctly initialized");
            }

            error = AnalysisValidation.CheckChannels(outputStorage, outputChannels);
            if (error.IsError)
            {
                return error;
            }

            // The object storage from the selection port supplies the document and the image scope
            // used to reach the object store.
            ObjectStorage objectStorage = StorageFactory.GetSelectionObjectPort(Adapter)?.Storage as ObjectStorage;
            error = AnalysisValidation.CheckInputStorage(objectStorage);
            if (error.IsError)
            {
                return error;
            }

            // The output storage takes on the input storage's settings before any voxel is
            // written.
            VoxelStorageUtil.CopySettings(outputStorage, inputStorage);

            var impl = new ObjectMaskImpl(objectStorage.Document, objectStorage.Scope, m_settings.Tags)
            {
                ObjectFilePath = m_settings.ObjectFilePath,
                ObjectScopeId = m_settings.ObjectScopeId
            };

            // The OperationResult returned here is not used; the outcome below depends only on the
            // monitor's cancel state.
            impl.Run(inputStorage, inputChannels, 
                outputStorage, outputChannels, 
                m_settings.InvertMask, m_settings.UseChildren, monitor);

            if (!monitor.IsCanceled)
            {
                return OperationResult.Ok();
            }

            return OperationResult.Canceled();
        }

        public override void LoadJsonSettings(string json, ISettingsErrorHandler errorHandler)
        {
            // Replaces the settings with those parsed from json, giving CreateDefault to the base
            // helper.
            m_settings = LoadJsonSettings(json, errorHandler, ObjectMaskSettings.CreateDefault);
        }


        public override void SaveSettings(XmlElement element, SerializationContext context)
        {
            // Stores the settings as JSON in the element's text, the form that LoadJsonSettings
            // reads back.
            element.InnerText = JsonConvert.SerializeObject(m_settings);
        }
        #endregion
    }

    #region ObjectMaskSettings
    /// <summary>
    /// Contains the setting of an ObjectMaskOperation
    /// </summary>
    [System.Reflection.Obfuscation]
    class ObjectMaskSettings
    {
        public bool InvertMask;
        public bool UseChildren;
        public string[] Tags;
        /// <summary>
        /// A null ObjectFilePath or ObjectScopeId is left out of the JSON, so settings without an
        /// external store carry neither key.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ObjectFilePath;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public long? ObjectScopeId;

        /// <summary>
        /// Written as the enum member's name instead of its number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public VoxelOperationOutputMode OutputMode;
        public string OutputFilePath;

        public bool CreateNewChannels;

        /// <summary>
        /// Defaults for a new operation, also passed to the JSON loader; they send output to a new
        /// document.
        /// </summary>
        public static ObjectMaskSettings CreateDefault()
        {
            return new ObjectMaskSettings 
            {  
                InvertMask = false,
                UseChildren = true,
                Tags = new[] { "*" },
                ObjectFilePath = null,
                ObjectScopeId = null,
                OutputMode = VoxelOperationOutputMode.NewDocument,
                OutputFilePath = string.Empty,
                CreateNewChannels = false,
            };
        }
    }

    #endregion
}
