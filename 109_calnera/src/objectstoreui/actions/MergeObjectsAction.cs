/*
 * Merges the selected segments into new objects. Run gathers the document, image, settings and
 * selection and passes them to InternalRun. InternalRun checks the selection with an
 * ObjectModificationAnalyzer, asks the user for an optional tag and two options, configures an
 * ObjectMerger and schedules a MergeObjectsJob. The ids the job reports as created become the new
 * view selection. The two option flags are static, so the dialog reopens with the last choices for
 * as long as the process runs.
 */
using calnera.browser;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using calnera.objectstore.commands.convert;
using calnera.objectstore.commands.jobs;
using calnera.objectstore.features;
using calnera.objectstoreui.data;
using System.Linq;
using System.Windows.Forms;

namespace calnera.objectstoreui.actions
{
	class MergeObjectsAction : UIContributionInfo
	{
		public MergeObjectsAction()
		{
			id = "objectstoreui.actions.mergeObjects";
			label = "Merge Segments...";
			sortLabel = "14";
			menubarPath = calnera.browser.menus.MenuEntryIds.Combine("Objects", "Create");
			ShortcutKeys = Keys.Control | Keys.M;
		}

		public override void Run(ViewerContext viewerContext, object userData)
		{
			var svm = viewerContext?.getStackViewModel();
			if (svm == null)
			{
				return;
			}
			var document = svm.getDocument();
			var image = svm.getScope();
			if (document == null || image == null)
			{
				return;
			}
			var settings = svm.ObjectSettings;
			var objectIds = viewerContext.GetSelection(userData);
			var result = InternalRun(document, image, objectIds, settings);
			// A null result means the merge was cancelled or refused, and the current selection is
			// then kept.
			if (result != null)
				svm.getViewSelection().SetRange(result);
		}

		static bool MergeOverlapping = false;
		static bool RemoveOriginals = false;

		public static long[] InternalRun(Document document, IImage5D image, long[] objectIds, calnera.visionui.ObjectViewSettings settings)
		{
			if (document == null || image == null)
				return null;
			if (objectIds == null || objectIds.Length == 0)
				return null;
			var analyzer = new ObjectModificationAnalyzer(2);
			analyzer.Analyze(document, settings.UseAnalysis, objectIds, new calnera.ImageAbstraction.NullProgressMonitor());
			// If the analysis finds no valid objects there is nothing to merge, so the user is
			// told and null is returned.
			if (analyzer.ValidObjectCount == 0)
			{
				MessageBox.Show("You need to select at least two Segments for the same Time Point.", "Merge Segments");
				return null;
			}

			// Query tag names			
			ObjectReferenceSource source = new ObjectReferenceSource();
			source.SetSource(document, image, settings.UseAnalysis);
			string[] tags = source.GetTagNames();

			string tagName = string.Empty;
			using (var dialog = new MergeObjectsDialog())
			{
				dialog.TagName = tagName;
				dialog.SetTags(tags);
				dialog.MergeOverlapping = MergeOverlapping;
				dialog.RemoveOriginal = RemoveOriginals;
				// Cancelling returns before the static options are overwritten, so the previous
				// choices survive.
				if (dialog.ShowDialog(analyzer) != DialogResult.OK)
				{
					return null;
				}
				tagName = dialog.TagName;
				MergeOverlapping = dialog.MergeOverlapping;
				RemoveOriginals = dialog.RemoveOriginal;

			}

			ObjectMerger merger = new ObjectMerger();
			merger.Document = document;
			merger.ScopeId = document.GetObjectStoreFactory(settings.UseAnalysis).GetScopeID(image);
			merger.UseAnalysisStore = settings.UseAnalysis;
			merger.UseRandomColor = true;
			merger.MergeOverlapping = MergeOverlapping;
			// Merged objects get the primary view's tags, or none, plus the chosen tag; Union
			// drops the chosen tag if it is already among them.
			merger.FilterTags = settings.Primary?.Tags ?? new string[0];
			if (!string.IsNullOrWhiteSpace(tagName))
			{
				merger.FilterTags = merger.FilterTags.Union(new string[] { tagName }).ToArray();
			}

			var job = new MergeObjectsJob(analyzer, merger, RemoveOriginals);
			Browser.JobManager.schedule(job, JobSchedulingFlags.BasicBlockingJob);

			return job.CreatedIds;
		}

	}
}
