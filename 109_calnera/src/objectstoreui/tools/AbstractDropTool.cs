/*
 * Shared base for mouse tools driven by a DropObjectModel. It maps the Delete key to the
 * delete-objects action, but only in the 2D stack viewer. It builds the tag list for a new object
 * from three sources: the primary object settings, the manual tag and the model's extra tags.
 * After creation it selects the new object and updates the object settings for its type.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using calnera.browser.drawing;
using calnera.objectstore;
using calnera.objectstoreui.tools;
using calnera.objectstore.geometry;
using calnera.objectstore.commands;
using calnera.objectstore.figures;
using calnera.objectstore.features;
using calnera.visionui;

using calnera.objectstore.regionmask;

using Color = System.Drawing.Color;
using Point = System.Drawing.Point;

namespace calnera.objectstoreui.tools
{
	internal abstract class AbstractDropTool : AbstractMouseTool
	{
		public AbstractDropTool(DropObjectModel model)
		{
			m_model = model;
		}

		protected override void OnKeyDown(object? sender, KeyEventArgs e)
		{
			// Without a viewer context, or in any other viewer, the method returns before calling
			// the base handler.
			if (m_viewerContext == null)
				return;

			if (m_viewerContext.getViewerFactoryId() != "stackviewmodule.viewer.2D")
				return;

			if (e.KeyCode == Keys.Delete)
			{
				// Handled is set after the action runs so that the Delete key is not processed
				// again further along.
				BrowserUI.ActionManager.runActionWithLogging("objectstoreui.actions.DeleteObjects", m_viewerContext, null, "shortcut"); 
                e.Handled = true;
			}

			base.OnKeyDown(sender, e);
		}

		protected string[] getFilterTags()
		{
			List<string> tags = new List<string>();

			if (m_viewerContext.getStackViewModel().ObjectSettings.Primary?.Tags != null) 
			{
				tags.AddRange(m_viewerContext.getStackViewModel().ObjectSettings.Primary.Tags);
			}

			tags.Add(KnownObjectTags.Manual);

			if (m_model.TagsToAdd?.Length > 0)
			{
				tags.AddRange(m_model.TagsToAdd);
			}

			// Distinct removes repeats, for example when the primary tags already contain the
			// manual tag or one of the extra tags.
			return tags.Distinct().ToArray();
		}

		protected void OnObjectCreated(long createdObjectId, byte objectType)
		{
			var stackViewModel = m_viewerContext?.getStackViewModel();
			// With no viewer context or stack view model, nothing is selected and the settings are
			// left unchanged.
			if (stackViewModel is null) return;

			stackViewModel.getViewSelection().Set(createdObjectId);
			ObjectSettingsHelper.UpdateObjectSettings(stackViewModel, objectType);
		}

		protected DropObjectModel m_model;
	}
}
