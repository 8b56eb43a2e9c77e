using System;
using System.Windows.Forms;
using Vision.ProductUsage;

namespace calnera.browser.menus
{
    /// <summary>
    /// Puts one action into a bar: hidden where the validator says the action does not apply,
    /// disabled where the enabler says it cannot run.
    /// </summary>
    public partial class ActionMenuToolbarEntry : IMenuToolbarEntry
    {
        public ActionMenuToolbarEntry(UIContributionInfo info, UIContributionValidator validator = null, UIContributionEnabler enabler = null)
        {
            Info = info;
            Validator = validator;
            Enabler = enabler;
        }

        public UIContributionInfo Info { get; }
        public UIContributionValidator Validator { get; }
        public UIContributionEnabler Enabler { get; }

        public string Id => Info.id;

        public void FillMenubar(IMenuToolBar menubar, ToolStripItemCollection itemCollection)
        {
            if (Validator != null && !Validator.isValid(menubar.ViewerContext))
                return;
            itemCollection.Add(new ActionToolStripMenuItem(menubar, Info, Validator, Enabler));
        }
    }

    /// <summary>
    /// A menu item that runs an action in the bar's viewer context.
    /// </summary>
    public class ActionToolStripMenuItem : ToolStripMenuItem
    {
        private readonly IMenuToolBar m_menubar;

        public ActionToolStripMenuItem(IMenuToolBar menubar, UIContributionInfo info, UIContributionValidator validator, UIContributionEnabler enabler)
        {
            m_menubar = menubar;
            Info = info;
            Text = info.label;
            Image = info.image;
            ToolTipText = info.tooltip;
            ShortcutKeys = IsValidShortcut(info.ShortcutKeys) ? info.ShortcutKeys : Keys.None;
            Visible = validator == null || validator.isValid(menubar.ViewerContext);
            Enabled = enabler == null || enabler.isEnabled(menubar.ViewerContext);
            Checked = enabler != null && enabler.isActive(menubar.ViewerContext);
        }

        public UIContributionInfo Info { get; }

        private static bool IsValidShortcut(Keys keys)
        {
            Keys key = keys & Keys.KeyCode;
            return key != Keys.None && (keys & Keys.Modifiers) != Keys.None
                || (key >= Keys.F1 && key <= Keys.F24);
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            ProductUsage.LogEvent("action_run", Info.id, m_menubar.Kind == MenuToolBarKind.Menu ? "menu" : m_menubar.Kind.ToString());
            try
            {
                Info.Run(m_menubar.ViewerContext, null);
            }
            catch (Exception ex)
            {
                // A failing action is reported and the program goes on.
                runtime.MessageBoxErrorHandler.ReportFailure(Info.label, ex);
            }
        }
    }
}
