/*
 * Converts the selected objects into segments from a menu entry under Objects > Traces. Run
 * gathers the document, scope, object settings and selection from the viewer's stack view model
 * and hands them to InternalRun. InternalRun asks for confirmation in a dialog, then runs a
 * conversion job on the current document and waits for it. Run then selects the ids the job
 * reports as created. A missing document or scope, an empty selection or a cancelled dialog ends
 * the action with nothing changed.
 */
using calnera.browser;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using calnera.objectstore.commands.jobs;
using calnera.objectstoreui.actions;
using calnera.visionui;
using System;
using System.Windows.Forms;

namespace calnera.objectstoreui.traces.actions
{
	class ConvertTracesToSegmentAction : UIContributionInfo
	{
		public ConvertTracesToSegmentAction()
		{
			id = "objectstoreui.actions.convertTracesToSegments";
			label = "Convert Traces to Segments...";
			sortLabel = "1";
			menubarPath = calnera.browser.menus.MenuEntryIds.Combine("Objects", "Traces");
		}

		public override void Run(ViewerContext viewerContext, object userData)
		{
			var stackViewModel = viewerContext?.getStackViewModel();
			if (stackViewModel == null) return;

			var document = stackViewModel.getDocument();
			var scope = stackViewModel.getScope();
			if (document == null || scope == null) return;

			var settings = stackViewModel.ObjectSettings;
			var ids = viewerContext.GetSelection(userData);
			var createdIds = InternalRun(document, scope, ids, settings);
			// A null result from a cancelled or empty run leaves the current view selection as it
			// was.
			if (createdIds != null) stackViewModel.getViewSelection().SetRange(createdIds);
		}

		public static long[] InternalRun(Document document, IImage5D scope, long[] objectIds, ObjectViewSettings settings)
		{
			if (document == null || scope == null) return null;

			if(objectIds == null || objectIds.Length == 0) return null;

			// Only an OK result goes on to the job, and the using block disposes the dialog before
			// the job is scheduled.
			using (ConvertTracesDialog dlg = new ConvertTracesDialog())
			{
				var res = dlg.ShowDialog(objectIds);
				if (res != DialogResult.OK)
					return null;
			}

			var job = new ConvertTracesToSegmentsJob(document, settings.UseAnalysis, objectIds);

			// Scheduling waits for the job, so CreatedIds holds the job's results.
			Browser.JobManager.schedule(job, JobSchedulingFlags.CurrentDocument | JobSchedulingFlags.Wait);

			return job.CreatedIds;
		}
	}
}
