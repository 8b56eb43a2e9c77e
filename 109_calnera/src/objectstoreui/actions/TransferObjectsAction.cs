/*
 * Copies the selected objects between a document's two object stores, always towards the store the
 * view is not showing. One instance targets the analysis store and one the document store, told
 * apart by the id suffix 1 or 2. Run gathers the selection, and InternalRun builds and executes a
 * TransferObjectsCommand. TransferObjectsValidator reports an entry invalid when its target is the
 * store already in view, or when the target is the analysis and the document has none.
 */
using calnera.browser;
using calnera.browser.commands;
using calnera.browser.runtime;
using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstore.features;
using System.Windows.Forms;

namespace calnera.objectstoreui.actions
{
	class TransferObjectsAction : UIContributionInfo
	{
		public TransferObjectsAction(bool toAnalysis) : base()
		{
			id = $"annotationui.transferAnnotation.{(toAnalysis ? 1 : 2)}";
			if (toAnalysis)
			{
				label = "Copy Objects to Analysis";
			}
			else
			{
				label = "Copy Objects to Document";
			}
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
			if (objectIds == null || objectIds.Length == 0)
			{
				return;
			}

			InternalRun(document, image, objectIds, settings);
		}

		private static long[] InternalRun(Document document, calnera.ImageAbstraction.IImage5D image, long[] objectIds, calnera.visionui.ObjectViewSettings settings)
		{
			if (document == null || image == null)
				return null;
			if (objectIds == null || objectIds.Length == 0)
				return null;

			// The scope id is looked up in the target store, which is the opposite of UseAnalysis,
			// and CopyTag names the source store.
			ScopeID sid = document.GetObjectStoreFactory(!settings.UseAnalysis).GetScopeID(image);
			var transfer = new TransferObjectsCommand(document, sid);
			transfer.CopyTag = settings.UseAnalysis ? "CopyFromAnalysis" : "CopyFromDocument";
			transfer.UseAnalysisStore = !settings.UseAnalysis;
			transfer.SetObjectIds(objectIds);
			// If the command fails, null is returned; on success the ids of the created copies are
			// returned.
			if (!Browser.ExecuteCommand(transfer))
			{
				return null;
			}
			return transfer.CreatedObjectIds;
		}

	}

	class TransferObjectsValidator : UIContributionValidator
	{
		private bool m_toAnalysis;
		public TransferObjectsValidator(bool toAnalysis)
		{
			m_toAnalysis = toAnalysis;
		}

		public override bool isValid(ViewerContext viewerContext)
		{
			var svm = viewerContext == null ? null : viewerContext.getStackViewModel();
			if (svm == null)
			{
				return false;
			}

			if (m_toAnalysis && !HasAnalysis(viewerContext))
				return false;

			// The entry is valid only when its target differs from the store in view: with
			// UseAnalysis false, the to-analysis entry is valid and the to-document entry is not.
			return m_toAnalysis != svm.ObjectSettings.UseAnalysis;
		}

		private bool HasAnalysis(ViewerContext viewerContext)
		{
			if (viewerContext != null)
			{
				var doc = viewerContext.getDocument();
				if (doc != null)
				{
					object expId = null;
					// The document counts as having an analysis when its user data holds an entry
					// under this key; the stored value itself is not inspected.
					return doc.UserData.GetData("analysis.ui.experiment", out expId);
				}
			}
			return false;
		}
	}
}
