/*
 * Runs a user Python script that reads an object storage and an optional voxel image and writes an
 * object storage. Configure checks the primary object input, the script file and the pipeline.
 * RunCore then collects the storages in port order and passes them, with the script path and
 * parameters, to PythonOperationRunner. The script path, parameters and object name pattern live
 * in one settings object. LoadJsonSettings replaces it, and SaveSettings writes it as JSON into
 * the XML element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using Microsoft.Extensions.Logging;
using calnera.analysis.design;
using calnera.ImageAbstraction;
using calnera.analysis.core;
using calnera.objectstore;
// using calnera.objectstore.elements; (not in this code base; nothing of it is used here)

using calnera.analysis.preferences;
using Newtonsoft.Json;

namespace calnera.analysis.operations.python
{
	/// <summary>
	/// A scripting operation that loads a python file and executes the operation body.
	/// </summary>
	[Operation(
		"calnera.analysis.volume.PythonSegmentModificationScriptingOperation", 
		Name = "Python Object Modifier",
        Description = "Loads and run a python script. Both input and output are object storage.",
		CategoryId = "operation.category.volume",
        HelpId = HelpIds.Analysis_Volume_PythonSegmentModificationScriptingOperation)]
	public class PythonObjectModificationScriptingOperation : ObjectSourceOperationBase, IPythonScriptingOperation
	{
		#region Fields
		/// <summary>
		/// Same identifier string as the one given in the Operation attribute above.
		/// </summary>
		public const string ID = "calnera.analysis.volume.PythonSegmentModificationScriptingOperation";

        /// <summary>
        /// Uses the segmentation settings type, shared with the segmenter; the default takes its
        /// object name pattern from the analysis preferences.
        /// </summary>
        private PythonSegmentationScriptingSettings m_settings = PythonSegmentationScriptingSettings.CreateDefault();
		#endregion
		#region Logging

		/// <summary>
		/// A new logger is created from the factory on each access.
		/// </summary>
		private static ILogger Log => AnalysisCore.LoggerFactory.CreateLogger<PythonObjectModificationScriptingOperation>();

		#endregion
		#region Constructors

		public PythonObjectModificationScriptingOperation( OperationDescriptor descriptor ) : base( descriptor )
		{
			// Ports are created in the constructor, so InputPorts[0], InputPorts[1] and output 0
			// exist before Configure and RunCore index them.
			InitializePorts();
		}

		#endregion
		#region Operation Overrides

		/// <summary>Specifies the operation type.</summary>
		protected override ObjectOperationType OperationType => ObjectOperationType.PythonScript;

		protected virtual void InitializePorts()
		{
			// Port order matters: input 0 is objects and input 1 is the image; RunCore reads them
			// by these indices and hands them to the script in the same order.
			CreateInputPort( "Objects_In", StorageType.Object );
            CreateInputPort("Image", StorageType.Voxel);
            CreateOutputPort( "Objects_Out", StorageType.Object );
            // Primary input provides not yet segmented objects, e.g. marker objects.
            InputPorts[0].SupportedObjectTypes = GetOutputObjectTypes();
			InputPorts[0].MustBeConnected = false;
            // Secondary input providing the voxel data as source to the segmentation.
            InputPorts[1].MustBeConnected = false;
			InputPorts[1].SupportsMultiComponentChannels = true;
		}

		#endregion

		[Scriptable]
		public string ScriptFilePath
		{
			get { return m_settings.ScripFilePath; }
			set 
			{
				// The event is raised only when the path actually changes.
				if (m_settings.ScripFilePath != value)
				{
					m_settings.ScripFilePath = value;
					this.OnPropertyChanged("ScriptFileName");
				}
			}
		}

		public List<ParameterDefinition> Parameters
		{
			get { return m_settings.Parameters; }
			set
			{
				// Reference comparison: assigning a different list raises the event, while editing
				// items of the current list in place does not.
				if (m_settings.Parameters != value)
				{
					m_settings.Parameters = value;
					this.OnPropertyChanged("ScriptParameters");
				}
			}
		}

		public override OperationResult Configure()
		{
			var result = base.Configure();
			if ( result.IsError )
			{
				return result;
			}

			// Primary object input
			var primaryObjectTags = StorageFactory.FindPrimaryObjectTags( InputPorts[0] );
			// With no primary object tags the operation fails here, before the script file is
			// checked.
			if ( !primaryObjectTags.Any() )
			{
				return OperationResult.Error( "No Primary Input" );
			}

            string textInfo;
            // IsValid fails on an empty or missing path and on a file name with a dot before the
            // extension; its message becomes the error.
            if (!PythonOperationRunner.IsValid(m_settings.ScripFilePath, out textInfo))
            {
                return OperationResult.Error(textInfo);
            }

            // find a compatible output for port 0 that offers any object
            if (Pipeline == null || !Pipeline.FindCompatibleOutputs(InputPorts[0], considerSecondaryOutputs: true).Any())
            {
                return OperationResult.Error("No objects.");
            }

            return result;
		}


		protected override OperationResult RunCore( IProgressMonitor monitor )
		{
			try
			{
				var primaryObjectInput = (ObjectStorage)StorageFactory.GetInputObjectStorage( InputPorts[0] );
				var secondaryVoxelInput = (VoxelStorage)StorageFactory.GetInputVoxelStorage( InputPorts[1], StorageFactory.FindLatestChannels( InputPorts[1] ), removeOffset: false );
				var output = (ObjectStorage)GetOutputStorage<ObjectStorage>( 0 );
				// Any missing storage ends the run before the monitor task is begun.
				if ( primaryObjectInput == null || secondaryVoxelInput == null || output == null )
				{
					return OperationResult.Error( "input/ouput of the operation is not properly configured!" );
				}
				monitor.BeginTask( "Run Script", 100 );

				// provide input the operator body
				List<calnera.analysis.core.Storage> inputStorages = new List<calnera.analysis.core.Storage>();
				List<calnera.analysis.core.Storage> outputStorages = new List<calnera.analysis.core.Storage>();

                // The script sees the object input first and the voxel input second.
                inputStorages.Add(primaryObjectInput);
                inputStorages.Add(secondaryVoxelInput);
                outputStorages.Add(output);

                string scriptFile = ScriptFilePath;
                // An empty path returns an error without calling the runner.
                if (!string.IsNullOrEmpty(scriptFile))
                {
                    return PythonOperationRunner.Run(inputStorages, outputStorages, scriptFile, Parameters, monitor );
                }

                return OperationResult.Error("No Script has been selected.");
            }
			catch ( Exception ex )
			{
				// Exceptions from storage lookup or from the runner become an error result that
				// carries the exception message.
				Log.Error( "Error in scripting operation", ex );
				return OperationResult.Error( "Scripting error." + Environment.NewLine + ex.Message );
			}
		}

		public override void LoadJsonSettings( string json, ISettingsErrorHandler errorHandler )
		{
            // The whole settings object is replaced; the lambda supplies a default settings
            // instance.
            m_settings = LoadJsonSettings<PythonSegmentationScriptingSettings>(json, errorHandler, () => PythonSegmentationScriptingSettings.CreateDefault());
			// Copies the loaded pattern into the operation property; SaveSettings copies it back
			// before writing.
			ObjectNamePattern = m_settings.ObjectNamePattern;
		}

		public override void SaveSettings( XmlElement element, SerializationContext context )
		{
			// Without this copy, the saved JSON would keep the pattern from load time and drop
			// later edits.
			m_settings.ObjectNamePattern = ObjectNamePattern;

			// The parameters are saved with their current Value; Description is left out by its
			// JsonIgnore.
			element.InnerText = JsonConvert.SerializeObject( m_settings );
		}

		#region We provide more than one span

		protected override int[] GetOutputObjectTypes( int index = 0 )
		{
			// Union removes duplicates, so type 60 appears once even if it is already among the
			// segment-like types.
			return ObjectTypes.AllSegmentLikeObjects.Union( new[] { 60 } ).ToArray();
		}

		#endregion
	}
}
