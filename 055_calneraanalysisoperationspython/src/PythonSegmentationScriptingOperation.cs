/*
 * Runs a user Python script that segments one voxel image into an object storage. Configure
 * validates the script file after the base checks. RunCore wraps the input and output storages in
 * single-item lists and passes them, with the script path and parameters, to
 * PythonOperationRunner. Script path, parameters and object name pattern live in one settings
 * object. LoadJsonSettings replaces it, and SaveSettings writes it as JSON into the XML element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using calnera.analysis.preferences;

using Microsoft.Extensions.Logging;
using calnera.analysis.design;
using calnera.ImageAbstraction;
using calnera.analysis.core;
using calnera.objectstore;
// using calnera.objectstore.elements; (not in this code base; nothing of it is used here)

using Newtonsoft.Json;
// using HelpInformation = calnera.analysis.core.HelpInformation; (not in this code base: its ids are calnera.analysis.HelpIds)

namespace calnera.analysis.operations.python
{
	[Operation(
		"calnera.analysis.segmentation.PythonSegmentationScriptingOperation",
		Name = "Python Segmenter",
		Description = "Loads and run a python script.",
		CategoryId = "operation.category.segmentation",
		HelpId = HelpIds.Analysis_Segmentation_PythonSegmentationScriptingOperation
	)]
	public class PythonSegmentationScriptingOperation : ObjectSourceOperationBase, IPythonScriptingOperation
	{
		#region Fields
		/// <summary>
		/// Same identifier string as the one given in the Operation attribute above.
		/// </summary>
		public const string ID = "calnera.analysis.segmentation.PythonSegmentationScriptingOperation";

        /// <summary>
        /// The default takes its object name pattern from the analysis preferences and has no
        /// script or parameters.
        /// </summary>
        private PythonSegmentationScriptingSettings m_settings = PythonSegmentationScriptingSettings.CreateDefault();
		#endregion

		#region Logging

		/// <summary>
		/// A new logger is created from the factory on each access.
		/// </summary>
		private static ILogger Log => AnalysisCore.LoggerFactory.CreateLogger<PythonSegmentationScriptingOperation>();

		#endregion

		#region Constructors

		public PythonSegmentationScriptingOperation( OperationDescriptor descriptor ) : base( descriptor )
		{
			// Ports must exist before Configure and RunCore call GetPrimaryInputPort and
			// GetOutputStorage(0).
			InitializePorts();
		}

		#endregion
		#region Operation Overrides

		/// <summary>Specifies the operation type.</summary>
		protected override ObjectOperationType OperationType => ObjectOperationType.PythonScript;

		protected virtual void InitializePorts()
		{
			// The only input, so it is the primary port that RunCore reads.
			CreateInputPort( "Image", StorageType.Voxel );
			CreateOutputPort( "Objects", StorageType.Object );
			GetPrimaryInputPort().MustBeConnected = false;
			GetPrimaryInputPort().SupportsMultiComponentChannels = true;
		}

		public override OperationResult Configure()
		{
			var result = base.Configure();
			if ( result.IsError )
			{
				return result;
			}

            string textInfo;
            // Fails on an empty or missing path and on a file name with a dot before the
            // extension; the message becomes the error.
            if (!PythonOperationRunner.IsValid(m_settings.ScripFilePath, out textInfo))
            {
                return OperationResult.Error(textInfo);
            }

            return result;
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
					this.OnPropertyChanged("ScriptFilePath");
				}
			}
		}

		public List<ParameterDefinition> Parameters
		{
			get { return m_settings.Parameters; }
			set
			{
				// Reference comparison: a new list raises the event, while editing the current
				// list in place does not.
				if (m_settings.Parameters != value)
				{
					m_settings.Parameters = value;
					this.OnPropertyChanged("ScriptParameters");
				}
			}
		}

		protected override OperationResult RunCore( IProgressMonitor monitor )
		{
			try
			{
				// Reads the latest channels of the primary port.
				var input = (VoxelStorage)StorageFactory.GetInputVoxelStorage( GetPrimaryInputPort(), StorageFactory.FindLatestChannels( GetPrimaryInputPort() ), removeOffset: false );
				var output = (ObjectStorage)GetOutputStorage<ObjectStorage>( 0 );
				// A missing storage ends the run before the monitor task is begun.
				if ( input == null || output == null )
				{
					return OperationResult.Error( "input/ouput of the operation is not properly configured!" );
				}
				monitor.BeginTask( "Run Script", 100 );

				// provide input the operator body
				List<calnera.analysis.core.Storage> inputStorages = new List<calnera.analysis.core.Storage>();
				List<calnera.analysis.core.Storage> outputStorages = new List<calnera.analysis.core.Storage>();

				// The script receives this image as its only input and the object storage as its
				// only output.
				inputStorages.Add( input );
                outputStorages.Add( output );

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
