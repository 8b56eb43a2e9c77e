/*
 * Points the dialog's current item at either the viewed selection or an existing tag, when the
 * window opens and when it is reused. The tag comes from userData as a string, else from the first
 * tag of the primary object settings, else from the site's first available tag. When the last list
 * item has the same tag mode and effective name, its properties are copied into the current item.
 */
using calnera.objectstoreui.wpf.dialogs;
using calnera.browser;
using BrowserControls;
using TeltaTec.Resources;
using System.Linq;

namespace calnera.objectstoreui.wpf.actions
{
	internal class NewObjectStyleAction : AbstractEditStyleAction
	{
		public NewObjectStyleAction()
		{
			id = "calnera.objectstoreui.wpf.actions.NewObjectStyle";
			label = "Set Object Style...";
			image = new MultiresolutionImage(Images.color_wheel_svg, new System.Drawing.Image[4]
			{
				Images.color_wheel_16,
				Images.color_wheel_24,
				Images.color_wheel_32,
				Images.color_wheel_48
			});
			sortLabel = "D";
		}

		protected override void InitializeModelOverride(StyleDialogModel viewModel, ViewerContext viewerContext, object userData)
		{
			CreateStyle(viewModel, viewerContext, userData);
		}

		protected override void UpdateModelOverride(EditStylesDialog dialog, StyleDialogModel viewModel, ViewerContext viewerContext, object userData)
		{
			CreateStyle(viewModel, viewerContext, userData);
		}

		private void CreateStyle(StyleDialogModel viewModel, ViewerContext viewerContext, object userData)
		{
			long[] array = viewerContext.getStackViewModel().getViewSelection().ToArray();
			ObjectStyleModel objectStyleModel = viewModel.Items.LastOrDefault();
			ObjectStyleModel currentItem = viewModel.CurrentItem;
			ObjectStyleTagModel tagModel = currentItem.TagModel;
			// With a selection, selection mode is offered and given the IDs; without one, that
			// mode is switched off.
			if (array.Length != 0)
			{
				tagModel.SetTagModes(true, true, true);
				tagModel.Selection = array;
			}
			else
			{
				tagModel.SetTagModes(true, true, false);
			}
			string userTagName = userData as string;
			string primaryTagName = viewerContext.getStackViewModel().ObjectSettings.Primary?.Tags?.FirstOrDefault();
			tagModel.ExistingTagName = userTagName ?? primaryTagName ?? viewModel.Site.AvailableTags.FirstOrDefault();
			// Global mode is chosen only when neither userData nor the primary settings give a
			// tag; a name taken from the available tags alone still yields Global.
			tagModel.TagMode = (userTagName == null && primaryTagName == null) ? TagMode.Global : TagMode.Existing;
			if (objectStyleModel != null && objectStyleModel.TagModel.TagMode == currentItem.TagModel.TagMode && objectStyleModel.TagModel.EffectiveTagName == currentItem.TagModel.EffectiveTagName)
			{
				// SaveLatestValues is held off while copying and then restored to its earlier
				// value.
				bool saveLatestValues = currentItem.DynamicColor.SaveLatestValues;
				currentItem.DynamicColor.SaveLatestValues = false;
				ObjectStyleModelFactory.CopyProperties(objectStyleModel, currentItem);
				currentItem.DynamicColor.SaveLatestValues = saveLatestValues;
			}
		}
	}
}
