namespace calnera.browser
{
    public partial class Tool
    {
        private static readonly UIContributionEnabler AlwaysEnabled = new DummyToolEnabler();

        /// <summary>The enabler the tool was registered with (a tool registered without one is always enabled).</summary>
        public UIContributionEnabler Enabler => BrowserUI.ToolManager?.getEnabler(Info) ?? AlwaysEnabled;

        private class DummyToolEnabler : UIContributionEnabler
        {
        }
    }
}
