/*
 * Drives an import from a list of files to a job. Each entry point first runs AnalyzeImportJob.
 * Run and Prepare move onto the UI thread and run it modally, while RunAsync schedules it as a
 * continuation and resumes in handleAnalyzeJobFinished. ImportRunnerImpl then shows the scenario
 * dialogs and lets the chosen scenario fill the import definition. Finally it either schedules the
 * import job or, for Prepare, only creates it.
 */
using System;

using System.IO;
using System.Text;
using System.Windows.Forms;

using calnera.MediaHandler;

using static calnera.Browser;
using calnera.browser;
using calnera.browser.importexport;
using calnera.browser.jobs;
using calnera.browser.runtime;
using calnera.ImageAbstraction;
using importexportcore.util;
using importexportcore;

namespace importhandler
{
	class ImportRunnerImpl
	{
		private ImportProblem m_importProblem;

		private ImportExportJob m_job;

		private bool m_async;
		private bool m_executeJob;

		public ImportRunnerImpl(ImportProblem problem, bool async, bool executeJob)
		{
			m_importProblem = problem;
			m_async = async;
			m_executeJob = executeJob;
		}

		public ImportExportJob GetJob()
		{
			return m_job;
		}

		public void showDialog()
		{
			try {
				// An empty result becomes an ImportExportException that lists the unsupported
				// files. The catch below shows it like any failure from ShowDialogCore.
				if(m_importProblem.ImportInfoList.Count == 0)
				{
					string txt;

					if(m_importProblem.UnsupportedFiles.Count > 1)
						txt = "The application is unable to open the provided files.";
					else
						txt = "The application is unable to open the provided file.";

					StringBuilder sb = new StringBuilder();
					foreach(string str in m_importProblem.UnsupportedFiles)
						sb.AppendLine(str);

					throw new ImportExportException(txt, sb.ToString());
				}

				ShowDialogCore();
			} catch(System.Exception e) {
                UtilsUI.ShowExceptionDialog(e);
			}
		}

	    private void ShowDialogCore()
		{
			ImportProblem importProblemData = m_importProblem;
			// A sparse file together with other files stops here with an error.
			if(!importProblemData.oneFile && importProblemData.hasSparseFile)
			{
				UtilsUI.ShowMultipleSparseFilesError(importProblemData);
				return;
			}

			// show import scenario selection dialog
			ImportScenario scenarioToRun;
			// The selection dialog is skipped only for a single item with an unambiguous structure
			// and no sparse file. If the import is also as objects, the default scenario runs with
			// no dialog at all; otherwise a confirmation dialog or the full scenario selection is
			// shown.
			bool hideSelectionDialog = (importProblemData.ImportInfoList.Count == 1) && !importProblemData.ImportInfoList[0].ambiguousStructure && !importProblemData.hasSparseFile;
			if(hideSelectionDialog && importProblemData.AsObjects)
			{
				scenarioToRun = SimpleImportScenarios.Default;
			}
			else
			{
				UtilsUI.ImportScenarioResult importScenarioResult;
				if(hideSelectionDialog)
				{
					importScenarioResult = UtilsUI.ShowConfirmationDialog(importProblemData);
				}
				else
				{
					importScenarioResult = UtilsUI.SelectImportScenario(importProblemData);
				}

				// Cancelling leaves m_job null, so Prepare returns null in that case.
				if(importScenarioResult == null || importScenarioResult.Canceled)
				{
                    return;
				}

				scenarioToRun = importScenarioResult.SelectedScenario;
				if(scenarioToRun == null)
				{
					return;
				}
			}

			// no output locator?
			// might happen if the xml-config file is incomplete
			if(importProblemData.ImportDefinition.Outputs.Count == 0)
			{
				// Later steps read Outputs[0], so a definition without outputs gets one built from
				// the problem.
				importProblemData.ImportDefinition.Outputs.Add(SingleFileImport.CreateOutputImageLocator(importProblemData));
			}

			// scenario might currently be limited to the target specified beforehand
			// ("only images, only objects, only both")
			if(!scenarioToRun.Run(importProblemData))
                return;


			// overwrite channels for "channel as time" import
			if(importProblemData.asOneChannel)
			{
				// Each mapping's output channel is set to the target image's SizeC, the first
				// index past its existing channels. A mapping stays unchanged when the problem has
				// no context or the image is not found.
				ImportExportDefinition ied = importProblemData.ImportDefinition;
				foreach(PixelMapping pm in ied.Root.Mappings)
				{
					ImportProblemWithContext ipwc = m_importProblem as ImportProblemWithContext;
					if(ipwc == null)
						continue;
					IImage5D img = ipwc.ImportContext.GetDocument().ImageContainer.GetImage(ied.Outputs[0].AllScopes[0].Identifier);
					if(img == null)
						continue;
					pm.Output.Channels = new int[] { img.Bounds.SizeC };
				}
			}

			// save new path
			try {
				// Remembers the target directory for the next import; a failure here does not stop
				// the import.
				LocationService.SetKnownPath(KnownPaths.ImportTargetPath, Path.GetDirectoryName(importProblemData.TargetFile.Filename));
			} catch(Exception) { }

			// create import job and schedule
			if(m_executeJob)
			{
				// Run and RunAsync schedule the job here; Prepare only creates it, so GetJob can
				// return it.
				ImportRunner.RunIED(importProblemData.ImportDefinition, m_async);
			}
			else
			{
				m_job = ImportRunner.CreateJob(importProblemData.ImportDefinition);
			}
		}
	}

	public static class ImportRunner
	{
		public static ImportExportJob Prepare(ImportJobInfo jobInfo)
		{
			// Called off the UI thread, Prepare reruns itself there through Invoke and returns
			// that call's job.
			if(ImportHandlerCore.InvokeRequired)
				return ImportHandlerCore.Invoke(new Func<ImportJobInfo, ImportExportJob>(Prepare), jobInfo) as ImportExportJob;

			AnalyzeImportJob job = new AnalyzeImportJob(jobInfo);
			JobManager.schedule(job, JobSchedulingFlags.Focus | JobSchedulingFlags.ExecuteModal);
			// A failed, cancelled or empty analysis returns null without showing any scenario
			// dialog.
			if(job.Result != JobResult.Success)
                return null;
			if(job.ImportProblem == null)
				return null;

			// schedule real job: pass job down to
			ImportRunnerImpl runner = new ImportRunnerImpl(job.ImportProblem, false, false);
			runner.showDialog();

			return runner.GetJob();
		}
		
		public static void Run(ImportJobInfo jobInfo)
		{
			if (ImportHandlerCore.InvokeRequired)
			{
				ImportHandlerCore.Invoke(new Action<ImportJobInfo>(Run), jobInfo);
				return;
			}

			AnalyzeImportJob job = new AnalyzeImportJob(jobInfo);

			JobManager.schedule(job, JobSchedulingFlags.Focus | JobSchedulingFlags.ExecuteModal);
			if (job.Result != JobResult.Success)
                return;
			if(job.ImportProblem == null)
				return;

			// schedule real job: pass job down to
            ImportRunnerImpl runner = new ImportRunnerImpl(job.ImportProblem, false, true);
			// Here the runner shows the dialogs and also schedules the import job itself, modally.
			runner.showDialog();
        }

		// starts import job. show dialog in same thread
		public static void RunAsync(ImportJobInfo jobInfo)
		{
			AnalyzeImportJob job = new AnalyzeImportJob(jobInfo);
			job.JobFinished += new JobFinishedEventHandler(handleAnalyzeJobFinished);
			JobManager.schedule(job, JobSchedulingFlags.Continuation);
		}

		public static void RunIED(ImportExportDefinition ied, bool async)
		{
			// Only a modal run is moved to the UI thread; an async run is scheduled from the
			// calling thread with the Continuation flag.
			if (!async && ImportHandlerCore.InvokeRequired)
			{
				ImportHandlerCore.Invoke(new Action<ImportExportDefinition, bool>(RunIED), ied, async);
				return;
			}

			ImportExportJob job = CreateJob(ied);

			JobSchedulingFlags flags = JobSchedulingFlags.Focus;
			if (async)
				flags |= JobSchedulingFlags.Continuation;
			else
				flags |= JobSchedulingFlags.ExecuteModal;

			JobManager.schedule(job, flags);
		}

		public static ImportExportJob CreateJob(ImportExportDefinition ied)
		{
			// An error handler already set on the definition is kept; only a missing one is taken
			// from the host.
			if (ied.ErrorHandler == null)
				ied.ErrorHandler = ImportHandlerCore.GetErrorHandler();

			ImportExportJob job = new ImportExportJob(ied);
			job.SaveOnFinish = ImportHandlerCore.SaveOnFinish();

			return job;
		}

		private static void handleAnalyzeJobFinished(Job job)
		{
			// Continues only after a successful analysis that produced a problem. The runner is
			// created with async and executeJob both true, so the import job is later scheduled as
			// a continuation.
			if (job.Result != JobResult.Success)
                return;

			AnalyzeImportJob analyzeJob = job as AnalyzeImportJob;
			if (analyzeJob == null)
				return;
			ImportProblem importProblem = analyzeJob.ImportProblem;
			if (importProblem == null)
				return;


			// show dialog in main thread. continues when finished
			ImportHandlerCore.BeginInvoke(new Action(new ImportRunnerImpl(importProblem, true, true).showDialog));
		}
	}
}
