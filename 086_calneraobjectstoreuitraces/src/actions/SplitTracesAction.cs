/*
 * Adds a menu command that splits the selected traces. Run takes the document, scope, object
 * settings and selection from the viewer's stack view model, then calls InternalRun. InternalRun
 * asks for options in a dialog and schedules a split job. Run then selects the ids the job reports
 * as created. The two options live in static fields, so each later use starts from the last
 * accepted choices.
 */
using System.Windows.Forms;
using calnera.browser;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using calnera.objectstore.commands.jobs;
using calnera.objectstoreui.actions;
using calnera.visionui;

namespace calnera.objectstoreui.traces.actions
{
	class SplitTracesAction : UIContributionInfo
	{
		/// <summary>
		/// Shared by every instance for the life of the process; written only after the dialog
		/// returns OK.
		/// </summary>
		static bool RemoveOriginals;
		static bool GroupByTrace;

		public SplitTracesAction() : base()
		{
			id = "objectstoreui.actions.splitTraces";
			label = "Split Traces...";
			sortLabel = "15a";
			menubarPath = calnera.browser.menus.MenuEntryIds.Combine(new[] { "Objects", "Create" });

			tooltip = "Splits the selected traces into their components.";
		}

		public override void Run(ViewerContext viewerContext, object userData)
		{
			// A null context casts to null and ends the run early; any other context must be a
			// StackViewModelEventHandler or the cast throws.
			var svm = ((StackViewModelEventHandler)viewerContext)?.getStackViewModel();
			if (svm == null)
				return;

			var doc = svm.getDocument();
			var img = svm.getScope();
			if (doc == null || img == null)
				return;

			var settings = svm.ObjectSettings;

			var ids = viewerContext.GetSelection(userData);
			var newIds = InternalRun(doc, img, ids, settings);

			if (newIds != null)
				svm.getViewSelection().SetRange(newIds);
		}

		public static long[] InternalRun(Document document, IImage5D scope, long[] objectIds, ObjectViewSettings settings)
		{
			if (document == null || scope == null)
				return null;

			if (objectIds == null || objectIds.Length == 0)
				return null;

			using (var dialog = new SplitTracesDialog())
			{
				dialog.GroupByTrace = GroupByTrace;
				dialog.RemoveOriginal = RemoveOriginals;
				// Any result other than OK returns null before the remembered options are touched,
				// so a cancelled run keeps the previous choices.
				if (dialog.ShowDialog(objectIds) != DialogResult.OK)
					return null;

				GroupByTrace = dialog.GroupByTrace;
				RemoveOriginals = dialog.RemoveOriginal;
			}

			var job = new SplitTracesJob(document, settings.UseAnalysis, objectIds, RemoveOriginals, GroupByTrace);
			Browser.JobManager.schedule(job, JobSchedulingFlags.Attached);

			// Read right after scheduling; Run changes the view selection only when this is
			// non-null.
			return job.CreatedIds;
		}
	}
}
