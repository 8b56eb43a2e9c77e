/*
 * Opens one shared style-editing tool window for the current viewer, or brings it forward and
 * refreshes it if it is already open. Run builds a StyleDialogModel over a new ObjectStyleSite and
 * lets subclasses seed it through InitializeModelOverride. It then restores the saved window
 * position, records the window in m_instance and opens it. Subclasses get InitializedOverride once
 * the DataContext is set, and UpdateModelOverride on later runs while the window stays open.
 * Closing disposes the site, saves the position and clears m_instance.
 */
using calnera.objectstoreui.wpf.dialogs;
using calnera.browser;
using calnera.browser.ui;
using static calnera.BrowserUI;
using System;
using System.Linq;
using System.Windows;

namespace calnera.objectstoreui.wpf.actions
{
	internal class AbstractEditStyleAction : UIContributionInfo
	{
		/// <summary>
		/// Static in the base class, so it is shared by every subclass: only one edit-styles window
		/// exists at a time, and the field is null while none is open.
		/// </summary>
		private static EditStylesDialog m_instance;

		public override void Run(ViewerContext viewerContext, object userData)
		{
			if (m_instance != null)
			{
				m_instance.Activate();
				ScreenWpf.FitOnScreen(m_instance);
				StyleDialogModel styleDialogModel = m_instance.DataContext as StyleDialogModel;
				UpdateModelOverride(m_instance, styleDialogModel, viewerContext, userData);
				return;
			}
			StackViewModel stackViewModel = viewerContext.getStackViewModel();
			Document document = stackViewModel.getDocument();
			ImageAbstraction.IImage5D scope = stackViewModel.getScope();
			bool useAnalysis = stackViewModel.ObjectSettings.UseAnalysis;
			if (document == null || scope == null)
			{
				return;
			}
			ObjectStyleSite site = new ObjectStyleSite();
			site.ViewerContext = viewerContext;
			StyleDialogModel styleDialogModel2 = new StyleDialogModel(site);
			InitializeModelOverride(styleDialogModel2, viewerContext, userData);
			// If the subclass picked no item, the first loaded item becomes current; it stays null
			// when the list is empty.
			if (styleDialogModel2.CurrentItem == null)
			{
				styleDialogModel2.CurrentItem = styleDialogModel2.Items.FirstOrDefault();
			}
			styleDialogModel2.Preview = true;
			EditStylesDialog dialog = new EditStylesDialog
			{
				ShowInTaskbar = false
			};
			System.Windows.Point dialogPos = StyleDialogPreferences.DialogPos;
			// A NaN in either coordinate leaves the window at its default placement.
			if (!double.IsNaN(dialogPos.X) && !double.IsNaN(dialogPos.Y))
			{
				dialog.Left = dialogPos.X;
				dialog.Top = dialogPos.Y;
			}
			dialog.Closed += delegate(object sender, EventArgs e)
			{
				site.Dispose();
				if (sender is EditStylesDialog editStylesDialog && editStylesDialog.DataContext is StyleDialogModel)
				{
					StyleDialogPreferences.DialogPos = new System.Windows.Point(editStylesDialog.Left, editStylesDialog.Top);
				}
				m_instance = null;
				WindowManager.GetActiveBrowserWindow()?.GetForm().Activate();
			};
			// Set before the window opens so that a second Run while it is open takes the reuse
			// path above.
			m_instance = dialog;
			WindowManager.OpenToolWindow(m_instance);
			dialog.DataContext = styleDialogModel2;
			InitializedOverride(dialog, styleDialogModel2, viewerContext, userData);
		}

		protected virtual void InitializeModelOverride(StyleDialogModel viewModel, ViewerContext viewerContext, object userData)
		{
		}

		protected virtual void InitializedOverride(EditStylesDialog dialog, StyleDialogModel viewModel, ViewerContext viewerContext, object userData)
		{
		}

		protected virtual void UpdateModelOverride(EditStylesDialog dialog, StyleDialogModel viewModel, ViewerContext viewerContext, object userData)
		{
		}
	}
}
