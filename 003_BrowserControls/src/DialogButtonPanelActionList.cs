using System.ComponentModel;
using System.ComponentModel.Design;
using System;
using System.Windows.Forms.Design;

namespace BrowserControls
{
    /// <summary>
    /// Smart-tag action list for DialogButtonPanel; its one action adds OK, Cancel and Help buttons
    /// through the designer host so the change can be undone and is serialized.
    /// </summary>
    class DialogButtonPanelActionList : DesignerActionList
    {
        DialogButtonPanel dialogButtonPanel;

        public DialogButtonPanelActionList(IComponent component)
            : base(component)
        {
            // Holds null if the component is not a DialogButtonPanel; every later use then fails,
            // so the list must only be attached to that type.
            dialogButtonPanel = component as DialogButtonPanel;
        }

        /// <summary>
        /// Throws rather than returns null, because the change service needs a real descriptor to
        /// record the Controls change.
        /// </summary>
        private PropertyDescriptor GetPropertyByName(String propName)
        {
            PropertyDescriptor prop = TypeDescriptor.GetProperties(dialogButtonPanel)[propName];
            if (prop == null)
            {
                throw new ArgumentException("Matching DialogButtonPanel property not found!", propName);
            }
            else
            {
                return prop;
            }
        }

  
        private System.Windows.Forms.Button createButton(IDesignerHost host, string text, System.Windows.Forms.AnchorStyles anchorStyle)
        {
            // CreateComponent registers the button with the designer, so it gets a site and a name
            // and is written into the form's generated code.
            System.Windows.Forms.Button button = host.CreateComponent(typeof(System.Windows.Forms.Button)) as System.Windows.Forms.Button;
            if (button != null)
            {
                button.Text = text;
                button.Anchor = anchorStyle;
                // A margin of 8 on every side spaces the buttons when the panel lays them out.
                button.Margin = new System.Windows.Forms.Padding(8);
            }
            return button;
        }

        public void OnAddDefaultItems()
        {

            IDesignerHost host = (IDesignerHost)GetService(typeof(IDesignerHost));
            if (host != null)
            {
                // The transaction groups all three creations and the Controls change into one undo
                // step.
                using (DesignerTransaction t = host.CreateTransaction("Add new Button"))
                {
                    System.Windows.Forms.Button btnOK = createButton(host, "OK", System.Windows.Forms.AnchorStyles.Right);
                    System.Windows.Forms.Button btnCancel = createButton(host, "Cancel", System.Windows.Forms.AnchorStyles.Right);
                    System.Windows.Forms.Button btnHelp = createButton(host, "Help", System.Windows.Forms.AnchorStyles.Left);
                    // If any button could not be created, none is added; the components already
                    // created still stay in the committed transaction.
                    if (btnOK != null && btnCancel != null && btnHelp != null)
                    {
                        // Get the change service for the DialogButtonPanel
                        IComponentChangeService changeService = (IComponentChangeService)GetService(typeof(IComponentChangeService));
                        // Changing must come before the edit and Changed after it, even on
                        // failure, so the designer's undo and dirty tracking stay paired.
                        try
                        {
                            // Call OnComponentChanging.
                            changeService.OnComponentChanging(dialogButtonPanel, GetPropertyByName("Controls"));
                            // Change the DialogButtonPanel.
                            dialogButtonPanel.Controls.Add(btnCancel);
                            // Added in this order: Cancel, OK, Help. The final layout depends on
                            // how DialogButtonPanel arranges its children.
                            dialogButtonPanel.Controls.Add(btnOK);
                            dialogButtonPanel.Controls.Add(btnHelp);
                        }
                        finally
                        {
                            // Call OnComponentChanged.
                            changeService.OnComponentChanged(dialogButtonPanel, GetPropertyByName("Controls"), dialogButtonPanel.Controls, dialogButtonPanel.Controls);
                        }
                    }          
                    // Commit runs even when no button was added, so the transaction always closes.
                    t.Commit();
                }
            }
        }

        // This method returns our DesignerActionItemCollection. 
        // It is essentially a list of verb links and/or properites that will 
        // appear in the SmartTag shown when our DialogButtonPanel 
        // is first added to the form.
        public override DesignerActionItemCollection GetSortedActionItems()
        {
            DesignerActionItemCollection items = new DesignerActionItemCollection();
            // The name must match the public method OnAddDefaultItems exactly, because it is
            // called by reflection. The final true shows it in the header section.
            items.Add(new DesignerActionMethodItem(this, "OnAddDefaultItems", "Add default buttons", true));
            return items;
        }
    }
}
