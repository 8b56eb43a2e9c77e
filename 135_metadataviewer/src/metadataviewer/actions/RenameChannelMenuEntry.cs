/*
 * Adds a "Rename channel..." item to a WinForms menu or toolbar when the current selection is a
 * channel model. FillMenubar checks the selection, removes a trailing separator from the
 * collection, and adds an item whose click handler calls RenameChannel with the captured model.
 * RenameChannel fills a rename dialog with the channel's current label. Only when the dialog
 * returns OK does it execute a RenameChannelCommand on the model's document, scope and channel.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;


using calnera.browser;
using calnera.browser.commands;
using calnera.browser.menus;
using calnera.browser.graph;

using calnera.ImageAbstraction;

using calnera.shareui.controls;
using Vision.Wpf.Theme;


namespace metadataviewer.actions
{
    public class RenameChannelMenuEntry : IMenuToolbarEntry
    {
        public string Id
        {
            get { return "MenuItem.RenameChannel"; }
        }

        public void FillMenubar(IMenuToolBar menubar, System.Windows.Forms.ToolStripItemCollection itemCollection)
        {
            object selection = menubar.Selection;
            // A selection that is not an IChannelModel, including a null one, leaves the
            // collection unchanged.
            IChannelModel model = selection as IChannelModel;

            if (model != null)
            {
                // clean up previous Separator if needed (in case this method is called several times,
                // e.g. for adding each additional menu entry)
                var prevSeparator = itemCollection.Count > 0 ? itemCollection[itemCollection.Count - 1] as System.Windows.Forms.ToolStripSeparator : null;
                if (prevSeparator != null) // the host bars are WinForms: category headings there are items (ToolStripMenuCategory), never separators
                {
                    // remove the previous separator
                    itemCollection.Remove(prevSeparator);
                }

                // The lambda captures model, so a later click renames the channel that was
                // selected when the menu was filled.
                var menuItem = ActionMenuToolbarEntry.CreateMenuItem("Rename channel...", null,
                                                                     (sender, args) => RenameChannel(model));

                itemCollection.Add(menuItem);
            }
        }

        private static void RenameChannel(IChannelModel model)
        {
            using (RenameDialog dialog = new RenameDialog())
            {
                dialog.WhatToRename = "Channel";
                // The dialog starts with the label provided for this scope and channel, and the
                // name read back after OK goes to the command unchanged.
                dialog.Name = ChannelLabelProvider.GetLabel(model.Scope, model.Channel);
                if (calnera.BrowserUI.WindowManager.showDialog(dialog) != System.Windows.Forms.DialogResult.OK)
                    return;
                calnera.Browser.ExecuteCommand(new RenameChannelCommand(model.Document, model.Scope, model.Channel, dialog.Name));
            }

        }
    }
}
