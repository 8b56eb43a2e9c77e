/*
 * Opens the Tile Sorter window; its id "tilesorter.showTileSorter" is the action that
 * OpenTileSorterCommand runs. The label, menu path and icon come from the TileSorterResources
 * resource set. Run stops when there is no document. It shows a warning when the image format
 * lacks the ColorBar UI capability. For a scope not marked as a tile scope, it asks the user
 * before opening. The dialog opens as a tool window when pinned, and otherwise as a normal window.
 */
using calnera.ImageAbstraction;
using BrowserControls;
using System.Drawing;
using System.Data;
using System.Resources;
using System.Windows.Forms;
// using calnera.Common; (not in this code base; nothing of it is used here)
using calnera.browser;
using calnera.browser.commands;
using Microsoft.Win32;
using imagecore.metadata;

namespace tilesorter
{
  class ShowTileSorterAction : UIContributionInfo
  {
    #region Construction

    public ShowTileSorterAction()
    {
      ResourceManager resources =
        new ResourceManager("calnera.browser.TileSorterResources", System.Reflection.Assembly.GetExecutingAssembly());

      id = "tilesorter.showTileSorter";
      label = resources.GetString("tilesorter_action_label");
      menubarPath = resources.GetString("tilesorter_menu_path");
      image = (MultiresolutionImage)(Image) resources.GetObject("tilesorter_icon");
    }

    #endregion Construction

    #region UIContributionInfo Overrides

    public override void Run(ViewerContext viewerContext, object userData)
    {

      IImage5D fileInfo = null;
      Document document = viewerContext.getDocument();
      if (document == null)
        return;

      // The ColorBar capability of the image format decides whether the Tile Sorter is offered at
      // all.
      if (!UiCapabilityHelper.IsCapabilitySupported(document.ImageFormat, calnera.browser.util.ImageFormatUiCapability.ColorBar))
      {
        ResourceManager resources =
          new ResourceManager("calnera.browser.TileSorterResources", System.Reflection.Assembly.GetExecutingAssembly());

        string dialogText = "Currently, the Tile Sorter does not support this file format.";
        string caption = resources.GetString("TileSorterNotAvailable");

        System.Windows.Forms.MessageBox.Show(
          dialogText,
          caption,
          MessageBoxButtons.OK,
          MessageBoxIcon.Warning);
        return;
      }

      // The cast throws when the viewer context does not implement StackViewModelEventHandler.
      StackViewModel svm = ((StackViewModelEventHandler)viewerContext).getStackViewModel();
      if (svm != null)
      {
        fileInfo = svm.getScope();
      }

      if (!TileScopeMetadataHelper.checkForTileScopeTypeInMetadata(document, fileInfo))
      {
        // Without a scope there is nothing to open, so the action returns without asking the user.
        if (fileInfo == null)
        {
          return;
        }
        string dialogText = "The current dataset has not been marked as a tile sorter dataset. " +
                            "Do you still want to open the tile sorter?";
        string caption = "No tile sorter dataset found.";
        DialogResult result = MessageBox.Show(dialogText, caption, MessageBoxButtons.YesNo,
          MessageBoxIcon.Question);
        if (result != DialogResult.Yes)
          return;
      }

      TileSorter tileSorterDialog = new TileSorter(document, fileInfo, viewerContext);
      if (tileSorterDialog.IsPinned)
      {
        calnera.BrowserUI.WindowManager.openToolWindow(tileSorterDialog);
      }
      else
      {
        calnera.BrowserUI.WindowManager.openWindow(tileSorterDialog);
      }
    }

    #endregion UIContributionInfo Overrides
  }
}
