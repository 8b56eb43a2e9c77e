/*
 * Registers the trainer panel under a fixed id and display name. On request it creates the panel
 * and attaches the given viewer context before returning it, so the panel's menu and New button
 * reflect that document from the start.
 */
using calnera.browser;

namespace DeepLearningTrainer
{
    internal class FormsViewPanelDescriptor : ViewPanelDescriptor
    {
        public FormsViewPanelDescriptor()
        {
            Id = VIEWPANEL_ID;
            Name = NAME;
        }

        public override IViewPanel CreateViewPanel(ViewerContext viewerContext)
        {
            FormsViewPanel viewpanel = new FormsViewPanel();
            viewpanel.SubViewChanged(viewerContext);
            return viewpanel;
        }

        #region member variables

        public const string VIEWPANEL_ID = "dl.trainer.viewpanel";
        public const string NAME = "DeepLearning Trainer";

        #endregion
    }
}
