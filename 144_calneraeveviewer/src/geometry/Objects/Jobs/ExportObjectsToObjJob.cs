/*
 * Exports the view model's document objects to a target file through ObjectExporter, using the
 * current scope and analysis setting. The constructor takes the document lock and prepares the
 * exporter, and run performs the export.
 */
using calnera.browser;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using calnera.objectstore.meshing;

namespace calnera.eveviewer.geometry.Objects.Jobs;

internal class ExportObjectsToObjJob : Job
{
		ObjectExporter m_exporter;

	public ExportObjectsToObjJob(StackViewModel viewModel, ObjectExportSettings settings, string targetFile)
	{
		AcquireDocumentLock(viewModel.getDocument(), true);

		this.m_exporter = new calnera.objectstore.meshing.ObjectExporter(viewModel.getDocument(), viewModel.getScope(), settings, viewModel.ObjectSettings.UseAnalysis, targetFile);
	}

	public override JobResult run(IProgressMonitor monitor)
	{
		m_exporter.RunExport(monitor);
		monitor.Done();
		if (monitor.IsCanceled)
		{
			return JobResult.Cancel;
		}
		return JobResult.OK;
	}
}
