using System;
using BrowserControls;
using calnera.browser.menus;
using static calnera.Browser;
using static calnera.BrowserUI;
using calnera.browser.objectclassification.ui;
using calnera.browser.objectclassification.model;
using calnera.machinelearning.core.oc;
using imagecore.metadata;
using Resources_ObjectClassificationTrainer = calnera.browser.objectclassification.Resources;
using ObjectClassificationTrainer_Lib = calnera.browser.objectclassification.Properties;


namespace calnera.browser.objectclassification.actions
{
    class OCOpenPanelAction : UIContributionInfo
    {
        public OCOpenPanelAction()
        {
            // all actions must have a unique Id, no duplicates
            id = "ml.oc.actions.ShowTrainingPanel";
            // The label as it should be displayed in the browser.
            label = Resources_ObjectClassificationTrainer.ResourceStrings.ObjectClassificationTrainer_Title;
            // The menu location and icon depend on Product.IsVR; only the other branch sets a sort
            // label.
            if (Product.IsVR)
            {
                menubarPath = MenuEntryIds.Combine("Objects", "Surfaces");
                image = new MultiresolutionImage(ObjectClassificationTrainer_Lib.Resources.menu_icon_16);
            }
            else
            {
                sortLabel = "5";
                // on which menu it should be displayed
                menubarPath = "Analysis/MachineLearning";
            }
           
        }

        // the action callback method. stuff that happens when you click the action must happen in this function
        public override void Run(ViewerContext viewerContext, object userData)
        {
            // userData set to true asks for a new training; any other value, including null, means
            // just open the panel.
            bool addNewTraining = (userData as Nullable<bool>) ?? false;

            if (addNewTraining)
            {
                var query = new MetadataQuery { Tag = ObjectClassificationSerializer.METADATA_CLASSIFIER_TAG };
                using (var metadataStore = viewerContext.getDocument().CreateMetadataStore())
                {
                    // A new training is only created if the document already holds at least one
                    // saved training; otherwise the panel opens as is.
                    if (metadataStore.QueryFirst(query) == null)
                        addNewTraining = false;
                }
            }
            // show the panel
            var viewPanel = calnera.BrowserUI.ViewerManager.ShowViewPanel(viewerContext, "ml.oc.viewpanel");
            
            if(addNewTraining)
            {
                // The pattern match skips creation when the returned panel is null or of another
                // type.
                if (viewPanel is ViewPanel ocViewPanel)
                {
                    ocViewPanel.CreateNewTraining();
                }
            }
        }
    }
}
