/*
 * Runs as a job that analyzes the files listed in an ImportJobInfo and turns them into an
 * ImportProblemWithContext, which ImportRunner then hands to the scenario dialogs. run builds a
 * fresh problem, lets ImportProblemAnalyzer fill it using the registered media handlers, and
 * returns early on cancellation. When nothing importable was found, it shows an error dialog
 * through ImportHandlerCore and reports Error. Otherwise it copies the context and flags from the
 * job info, fills in a target file name if none was given, and reports Success.
 */
using System.Text;

using System.Windows.Forms;
using System.Drawing;

using static calnera.Browser;
using BrowserControls;
using importexportcore.util;

using calnera.browser;
using calnera.browser.runtime;
using calnera.browser.importexport;
using calnera.browser.jobs;

using ImportExportCore = calnera.browser.importexport.ImportExportCore;

using calnera.ImageAbstraction;

namespace importhandler
{
	class AnalyzeImportJob : calnera.browser.jobs.Job
	{
		private ImportJobInfo m_importInfo;
		private ImportProblemWithContext m_importProblem;

		public AnalyzeImportJob(ImportJobInfo importInfo)
			: base()
		{
			m_importInfo = importInfo;

			Name = "Analyze import files";
		}

		/// <summary>
		/// Null until run has been called.
		/// </summary>
		public ImportProblem ImportProblem
		{
			get { return m_importProblem; }
		}

		public override JobResult run(IProgressMonitor monitor)
		{
			m_importProblem = new ImportProblemWithContext(m_importInfo.TargetFile);

			ImportProblemAnalyzer ipa = new ImportProblemAnalyzer(ImportExportCore.MediaHandlerRegistry);
			ipa.AssumeSameStructure = m_importInfo.assumeSameStructure;
			ipa.Analyze(m_importProblem, m_importInfo.filesToImport, monitor);

			if (monitor.IsCanceled)
				return JobResult.Canceled;

			if (m_importProblem.ImportInfoList.Count == 0) {
				string txt;

				// The wording depends on how many files are unsupported: several, exactly one, or
				// none. With none, the input could be read but held nothing to import.
				if (m_importProblem.UnsupportedFiles.Count > 1)
					txt = "The application is unable to open the provided files.";
				else if (m_importProblem.UnsupportedFiles.Count == 1)
					txt = "The application is unable to open the provided file.";
				else
					txt = "The provided data contains nothing to import.";

				StringBuilder sb = new StringBuilder();
				foreach (string str in m_importProblem.UnsupportedFiles)
					sb.AppendLine(str);

				DetailsDialog dlgDetails = new DetailsDialog();
				dlgDetails.Text = Product.GetApplicationName();
				dlgDetails.MessageHeader = "Import failed";
				dlgDetails.MessageDescription = txt;
				dlgDetails.MessageIcon = SystemIcons.Error;
				dlgDetails.DetailsText = sb.ToString();
				dlgDetails.AddCloseButton();

				ImportHandlerCore.ShowDialog(dlgDetails);
				// Error makes each ImportRunner entry point stop before any scenario dialog is
				// shown.
				return JobResult.Error;
			}

			m_importProblem.ImportContext = m_importInfo.importContext;
			m_importProblem.AsObjects = m_importInfo.importAsObjects;
			// An empty target name is filled in. When importing as objects into an open document,
			// the document's own path is reused; otherwise a new .sis name is derived from the
			// first importable file.
			if (string.IsNullOrEmpty(m_importProblem.TargetFile.Filename))
			{
				if (m_importInfo.importAsObjects && m_importInfo.importContext != null && m_importInfo.importContext.HasDocument())
				{
					m_importProblem.TargetFile.Filename = m_importInfo.importContext.GetDocument().getFilePath();
				}
				else
				{
					m_importProblem.TargetFile.Filename = Helpers.CreateTargetSisFilename(m_importProblem.ImportInfoList[0].Filename);
				}
			}
			if (m_importInfo.op != null)
				m_importProblem.OperatorList.Add(m_importInfo.op);

			if (monitor.IsCanceled)
				return JobResult.Canceled;

			return JobResult.Success;
		}
	}
}
