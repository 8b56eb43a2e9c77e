/*
 * A design-time helper for SettingsbarPanel that, on initialization, lets the form designer drop
 * controls straight into its main content panel, its main settings panel and its left settings
 * panel, each exposed under its property name.
 */
namespace BrowserControls
{
    using System.ComponentModel;
    using System.Security.Permissions;
    using System.Windows.Forms;
    using System.Windows.Forms.Design;

    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public class SettingsbarPanelDesigner : ParentControlDesigner
    {
        public override void Initialize(IComponent component)
        {
            base.Initialize(component);
            SettingsbarPanel spp = component as SettingsbarPanel;
            EnableDesignMode(spp.MainContentPanel, "MainContentPanel");
            EnableDesignMode(spp.MainSettingsContentPanel, "MainSettingsContentPanel");
            EnableDesignMode(spp.LeftSettingsContentPanel, "LeftSettingsContentPanel");
        }
    }
}
