/*
 * Exposes static import functions to scripts under a scripting type name. import_single_file
 * either hands a job description to the interactive import runner, where, as its scripting doc
 * states, the save dialog may override the output path, or it imports straight to the given output
 * file. import_single_grid_file passes its parameter dictionary to the import client unchanged.
 * run_ied runs a definition file job synchronously and turns a recorded error or an unsuccessful
 * end into an exception. The private constructor leaves static calls as the only way in.
 */
using calnera.browser.importexport;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using TeltaTec.Scripting;
using importexportcore.util;

#nullable enable

namespace importhandler.scripting
{
	/// <summary>
	/// Python API for the calnera Import Engine.
	/// </summary>
	[ScriptingType("calnera.Import"), ScriptingDoc("This class provides static methods as the entry points for the file import API of calnera Pro.")]
	[Obfuscation(Exclude = true)]
	internal class PyImport
	{
		private PyImport()
		{
		}

		[ScriptingDoc("Imports a single file into an SIS file. The output file name can be passed as a parameter or selected by the user using a file save dialog.\r\n" +
					"\r\n" +
					":param input_file: Path to the file to import. You can use either '/' or '\\\\' as the path separator.\r\n" +
					":param output_file: Path to the SIS file to create. You can use either '/' or '\\\\' as the path separator. "+
					"This value can be overridden if show_dialog is True.\r\n" +
					":param show_dialog: Provide True to show the file save dialog to ask for the SIS filename and -path. Provide False to use the output_file parameter as is.")]
		public static void import_single_file(string input_file, string output_file, bool show_dialog)
		{
			// Check if a UI import is wanted or not.
			if (show_dialog)
			{
				// On the interactive path, the single input and the proposed output are packed
				// into a job description for the runner, and the UI layer is initialized first in
				// case no other entry point has done so.
				ImportJobInfo job = new ImportJobInfo();
				job.TargetFile = new TargetFileInfo();
				job.TargetFile.Filename = output_file;
				job.filesToImport = new string[] { input_file };

				// Do not show confirmation.
				job.showConfirmation = false;

				// Initalize UI API if not already done from other entry point.
				ImportHandlerUI.CheckInitialized();

				// Run the import as usual.
				ImportRunner.Run(job);
			}
			else
				// Provide the file name and path as provided to the function as use it.
			{
				// Start the import.
				ImportExportClient importer = new ImportExportClient();
				// On the non-interactive path, no dialog is shown and output_file is passed to the
				// client as the target.
				importer.SimplyImportOneFile(output_file, input_file, false, null);
			}
		}


		[ScriptingDoc("Imports a single file into an SIS file using a grid scenario. The grid scenario parameters have to be passed as a dictionary.\r\n" +
					"\r\n" +
					":param input_file: Path to the file to import. You can use either '/' or '\\\\' as the path separator.\r\n" +
					":param output_file: Path to the SIS file to create. You can use either '/' or '\\\\' as the path separator.\r\n" +
					":param parameter: Dictionary of import parameters. The following parameters must be provided " +
					"as string values: 'targetPlaneCount', 'tileCountX', 'tileCountY', 'tileWidth', 'tileHeight'")]
		public static void import_single_grid_file(string input_file, string output_file, Dictionary<string, string> parameter)
		{
			// Start the import.
			ImportExportClient importer = new ImportExportClient();
			importer.ImportSingleGridFile(output_file, input_file, parameter);
		}

		[ScriptingDoc("Perform an import job that's defined in an Import-Export-Defintion (IED) file.\r\n" +
						"\r\n" +
						":param input_file: Path to the IED file to run. You can user either '/' or '\\\\' as the path separator.")]
		public static void run_ied(string input_file)
		{
			// The handler records each reported error but still returns the base handler's
			// solution. The job therefore reacts as it would with the base handler, and the error
			// is checked only after the run.
			var errorHandler = new ScriptingErrorHandler();
			var importJob = new calnera.browser.importexport.ImportExportDefinitionFileJob(input_file, errorHandler);
			calnera.browser.jobs.JobRunner.RunJob(importJob);
			// A recorded error is reported first with its message. Otherwise a job that ended in
			// any state other than Finished, or with any result other than FinishedOK, such as
			// Canceled, still fails.
			if (errorHandler.HasError)
				throw new Exception("Import failed: " + errorHandler.Error.Message);

			if ((importJob.State != JobState.Finished) || (importJob.Result != JobResult.FinishedOK))
				throw new Exception("Import failed.");
		}
	}

	class ScriptingErrorHandler : NullErrorHandler
	{
		public ErrorDescription Error { get; set; }

		/// <summary>
		/// Each call overwrites Error, so only the last reported error is kept.
		/// </summary>
		public override ErrorSolution HandleError(ErrorDescription error)
		{
			Error = error;
			return base.HandleError(error);
		}

		/// <summary>
		/// True once any error has reached the handler.
		/// </summary>
		public bool HasError => Error != null;
	}
}
