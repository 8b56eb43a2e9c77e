/*
 * Defines a voxel operation that runs a user-chosen Python script on the primary input's voxel
 * data. All settings live in one object that the properties read and write. Setters raise a change
 * notification only when the value differs. The settings object is saved as JSON and reloaded with
 * a default factory. Configure checks the base configuration and then the script path. Run
 * collects one input and one output voxel storage, copies settings between them, and hands both to
 * the Python runner with the script path and parameters.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Microsoft.Extensions.Logging;
using calnera.analysis.core;
using calnera.analysis.design;
using calnera.analysis.dotnetpython.interop;
using calnera.broker.python.api.standard.pythonnet3;
using calnera.ImageAbstraction;
using Newtonsoft.Json;
using ParameterDefinition = calnera.analysis.operations.python.ParameterDefinition;


namespace calnera.analysis.operations.python
{
    /// <summary>
    /// Allows to create a voxel operation with a script filter which is running on python.
    /// </summary>
    [Operation("calnera.analysis.voxel.PythonVoxelScriptingOperation", Name = "Python Image Filter", Description = "Loads and run a python script.", CategoryId = "operation.category.voxel", HelpId = 1088)]
    public class PythonVoxelScriptingOperation : VoxelOperationBase, IPythonScriptingOperation
    {
        public const string ID = "calnera.analysis.voxel.PythonVoxelScriptingOperation";

        private static ILogger Log => AnalysisCore.LoggerFactory.CreateLogger<PythonVoxelScriptingOperation>();

        private PythonVoxelScriptingSettings m_settings;

        /// <summary>
        /// Initializes a new instance of the PythonVoxelScriptingOperation class.
        /// </summary>
        public PythonVoxelScriptingOperation(OperationDescriptor descriptor)
            : base(descriptor)
        {
            // Defaults are set so the properties work before any settings are loaded.
            m_settings = PythonVoxelScriptingSettings.CreateDefault();

            // The input port may stay unconnected; Run then returns an error because no input
            // storage is found.
            GetPrimaryInputPort().MustBeConnected = false;
            // Multi-component channels are accepted on the primary input.
            GetPrimaryInputPort().SupportsMultiComponentChannels = true;
        }

        [Scriptable]
        public string ScriptFilePath
        {
            get { return m_settings.ScripFilePath; }
            set
            {
                if (m_settings.ScripFilePath != value)
                {
                    m_settings.ScripFilePath = value;
                    // Listeners receive the name ScriptFileName for a change of this property.
                    OnPropertyChanged("ScriptFileName");
                }
            }
        }

        public List<ParameterDefinition> Parameters
        {
            get 
            {
                return m_settings.Parameters;
            }
            set
            {
               // The comparison is by reference: a new list with equal contents still counts as a
               // change, while editing the current list raises nothing.
               if (m_settings.Parameters != value)
               {
                    m_settings.Parameters = value;
                    OnPropertyChanged("ScriptParameters");
               }
            }
        }

        public override bool CreateNewChannels
        {
            get { return m_settings.CreateNewChannels; }
            set
            {
                // These overrides compare through their getters, which read the same settings
                // object they write.
                if (CreateNewChannels != value)
                {
                    m_settings.CreateNewChannels = value;
                    OnPropertyChanged(nameof(CreateNewChannels));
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
                    OnPropertyChanged(nameof(OutputMode));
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
                    OnPropertyChanged(nameof(OutputFilePath));
                }
            }
        }

        /// <summary>
        /// Get the channels of the input that can be modified or generated for output.
        /// </summary>
        public override IEnumerable<ChannelIdentifier> GetInputChannelsForOutput()
        {
            return StorageFactory.FindLatestChannels(GetPrimaryInputPort());
        }

        public override OperationResult Configure()
        {
            var result = base.Configure();

            // A base error is returned before the script is checked, so only one error is
            // reported.
            if (result.IsError)
            {
                return result;
            }

            // An invalid script path replaces the base result with the runner's error message.
            if (!PythonOperationRunner.IsValid(m_settings.ScripFilePath, out var error))
            {
                return OperationResult.Error(error);
            }

            return result;
        }

        public override OperationResult Run(IProgressMonitor monitor)
        {
            try
            {
                var output = GetOutputStorage<VoxelStorage>(0);

                // The input is limited to the latest channels of the primary port, the same set
                // GetInputChannelsForOutput reports.
                var input = StorageFactory.GetInputVoxelStorage(GetPrimaryInputPort(), GetInputChannelsForOutput());
                if (input == null || output == null)
                {
                    return OperationResult.Error("input/ouput of the operation is not properly configured!");
                }

                // Settings are copied between output and input before the script starts.
                VoxelStorageUtil.CopySettings(output, input);

                // The task has 100 units of work; a missing script path is reported only after
                // this call.
                monitor.BeginTask("Run Script", 100);

                var inputs = new List<Storage>();
                var outputs = new List<Storage>();

                inputs.Add(input);
                outputs.Add(output);

                // An empty path yields an error result instead of calling the runner.
                if (!String.IsNullOrEmpty(ScriptFilePath))
                {
                   return PythonOperationRunner.Run(inputs, outputs, ScriptFilePath, Parameters, monitor);
                }

                return OperationResult.Error("No Script has been selected.");
            }
            catch (Exception ex)
            {
                // Any exception, including those from the runner, becomes an error result holding
                // the message text.
                Log.Error("Error in scripting operation", ex);
                return OperationResult.Error("Scripting error." + System.Environment.NewLine + ex.Message);
            }
        }

        public override void LoadJsonSettings(string json, ISettingsErrorHandler errorHandler)
        {
            // The loaded object replaces the settings as a whole; CreateDefault is passed as the
            // factory for the default settings.
            m_settings = LoadJsonSettings<PythonVoxelScriptingSettings>(json, errorHandler, PythonVoxelScriptingSettings.CreateDefault);
        }

        public override void SaveSettings(XmlElement element, SerializationContext context)
        {
            // Settings are written as JSON text in the element, which is the format
            // LoadJsonSettings reads back.
            element.InnerText = JsonConvert.SerializeObject(m_settings);
        }
    }
}
