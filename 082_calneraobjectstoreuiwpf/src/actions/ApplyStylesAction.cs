/*
 * Adds an Objects > Edit menu entry that asks for confirmation through ApplyStyleRulesDialog. It
 * then schedules an asynchronous FlattenStylesJob for the current document and scope.
 */
using calnera.objectstore;
using calnera.objectstore.features;
using calnera.objectstoreui.wpf.dialogs;
using calnera.objectstore.styles.commands;
using calnera.browser;
using calnera.browser.jobs;
using static calnera.BrowserUI;
using System.Windows;

namespace calnera.objectstoreui.wpf.actions
{
	internal class ApplyStylesAction : UIContributionInfo
	{
		public ApplyStylesAction()
		{
			id = "calnera.objectstoreui.wpf.actions.ApplyStyles";
			label = "Apply Styles...";
			menubarPath = calnera.browser.menus.MenuEntryIds.Combine(new string[2] { "Objects", "Edit" });
		}

		public override void Run(ViewerContext viewerContext, object userData)
		{
			if (viewerContext?.getStackViewModel() is StackViewModel stackViewModel && stackViewModel.getDocument() is Document document)
			{
				ImageAbstraction.IImage5D scope = stackViewModel.getScope();
				// Nothing happens without a scope, or when the dialog returns false or null;
				// GetValueOrDefault turns a null result into false.
				if (scope != null && WindowManager.ShowDialog(new ApplyStyleRulesDialog()).GetValueOrDefault())
				{
					bool useAnalysis = stackViewModel.ObjectSettings.UseAnalysis;
					// The scope ID comes from the object store factory that the analysis setting
					// selects.
					ScopeID scopeID = document.GetObjectStoreFactory(useAnalysis).GetScopeID(scope);
					FlattenStylesJob flattenStylesJob = new FlattenStylesJob(document, scopeID, stackViewModel.ObjectSettings.UseAnalysis);
					Browser.JobManager.schedule(flattenStylesJob, JobSchedulingFlags.ExecuteAsynchronously);
				}
			}
		}
	}
}
