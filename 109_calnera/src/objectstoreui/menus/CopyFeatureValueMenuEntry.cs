/*
 * Adds a "Copy to clipboard" item to a menu when the menu's selection adapts to a metadata
 * dictionary holding a string under "StringValue". The item keeps that string and writes it to the
 * clipboard when clicked.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using calnera.browser.menus;

namespace calnera.objectstoreui.menus
{
    [DesignerCategory("Generic")]
    class CopyFeatureValueToolStripItem : ToolStripMenuItem
    {
        public string FeatureValue { get; set; }

        protected override void OnClick(EventArgs e)
        {
            try 
            {
                Clipboard.SetText(FeatureValue);
            }
            catch
            {
                // Any clipboard failure is caught and shown as an error box titled with the
                // application name, so it does not propagate out of the click handler.
                MessageBox.Show("An unknown error occurred trying to write data to the clipboard.", Browser.Product.GetApplicationName(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }

    class CopyFeatureValueMenuEntry : IMenuToolbarEntry
    {
        public string Id
        {
            get { return "objectstoreui.menu.copyfeaturevalue"; }
        }

        public void FillMenubar(browser.menus.IMenuToolBar menubar, ToolStripItemCollection itemCollection)
        {
            var menuMetaData = ImageAbstraction.Adaptable.GetAdapter<System.Collections.Generic.Dictionary<string, object>>(menubar.Selection);
            if (menuMetaData == null) return;

            string featureValue = null;
            if (menuMetaData.ContainsKey("StringValue"))
                featureValue = menuMetaData["StringValue"] as string;
            // A missing key, or a value stored under it that is not a string, leaves the menu
            // unchanged.
            if (featureValue == null) return;

            CopyFeatureValueToolStripItem item = new CopyFeatureValueToolStripItem();
            item.Text = "Copy to clipboard";
            item.FeatureValue = featureValue;
            itemCollection.Add(item);
        }
    }
}
