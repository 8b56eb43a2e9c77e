using System.Windows.Forms;

namespace calnera.browser
{
    public partial interface IViewPanel
    {
        /// <summary>The id of the panel's descriptor (the id the viewer manager shows it by).</summary>
        string ViewPanelId { get; }

        /// <summary>The control the browser window docks beside the viewer.</summary>
        Control ViewPanelControl { get; }
    }
}
