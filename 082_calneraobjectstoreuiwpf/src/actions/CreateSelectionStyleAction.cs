/*
 * Tags the currently selected objects with a new tag the user types, then adds a tag style for it
 * to the edit-styles dialog and makes that style current. This runs once after the window is first
 * set up, and again each time the action runs while the window is open. Nothing changes when the
 * selection is empty, the tag dialog is cancelled or the tag command fails.
 */
using calnera.objectstore.commands;
using calnera.objectstoreui.wpf.dialogs;
using calnera.browser;
using static calnera.BrowserUI;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace calnera.objectstoreui.wpf.actions
{
	internal class CreateSelectionStyleAction : AbstractEditStyleAction
	{
		public CreateSelectionStyleAction()
		{
			id = "calnera.objectstoreui.wpf.actions.CreateSelectionStyle";
			label = "Set Object Style...";
		}

		protected override void InitializedOverride(EditStylesDialog dialog, StyleDialogModel viewModel, ViewerContext viewerContext, object userData)
		{
			CreateStyle(dialog, viewModel, viewerContext);
		}

		protected override void UpdateModelOverride(EditStylesDialog dialog, StyleDialogModel viewModel, ViewerContext viewerContext, object userData)
		{
			CreateStyle(dialog, viewModel, viewerContext);
		}

		private void CreateStyle(EditStylesDialog dialog, StyleDialogModel viewModel, ViewerContext viewerContext)
		{
			// The selection is read once, so the count in the message and the tagged IDs agree.
			long[] array = viewerContext.getStackViewModel().getViewSelection().ToArray();
			if (array.Length == 0)
			{
				return;
			}
			CreateTagModel createTagModel = new CreateTagModel(viewModel.Site.AvailableTags);
			createTagModel.HeaderMessage = $"Specify a new tag to style {array.Length} selected objects.";
			CreateTagDialog createTagDialog = new CreateTagDialog
			{
				DataContext = createTagModel,
				Owner = dialog
			};
			// The tag dialog is modal and owned by the styles window; a null result counts as a
			// cancel.
			if (!createTagDialog.ShowDialog().GetValueOrDefault())
			{
				return;
			}
			AddObjectTagCommand addObjectTagCommand = new AddObjectTagCommand(viewerContext.getDocument());
			addObjectTagCommand.SetTags(new List<string>
			{
				createTagModel.TagName
			});
			addObjectTagCommand.SetObjectIds(array);
			addObjectTagCommand.UseAnalysisStore = viewerContext.getStackViewModel().ObjectSettings.UseAnalysis;
			// The style item is added and made current only when ExecuteCommand reports success.
			if (Browser.ExecuteCommand(addObjectTagCommand))
			{
				ObjectStyleModel objectStyleModel = ObjectStyleModelFactory.CreateTagStyle(viewModel.Site, createTagModel.TagName);
				viewModel.Items.Add(objectStyleModel);
				viewModel.CurrentItem = objectStyleModel;
			}
		}
	}
}
