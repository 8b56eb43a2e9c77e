/*
 * Menu action that removes every style rule attached to the current stack's scope once the user
 * confirms a dialog. Run reads the rule ids from the document's object store, choosing the
 * analysis store or not from the stack's settings. It then executes one UpdateRuleCommand made of
 * Remove entries.
 */
using System.Linq;
using calnera.ImageAbstraction;
using calnera.browser;
using calnera.browser.commands;
using calnera.browser.menus;
using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstore.features;
using calnera.objectstore.styles.commands;
using calnera.objectstoreui.wpf.dialogs;

namespace calnera.objectstoreui.wpf.actions;

/// <summary>
/// Reset the scope's style rules to default style rules.
/// </summary>
internal class ResetStylesAction : UIContributionInfo
{
    public ResetStylesAction()
    {
        id = "calnera.objectstoreui.wpf.actions.ResetStyles";
        label = "Reset Styles...";
        // Places the entry under the Objects, Edit menu path.
        menubarPath = MenuEntryIds.Combine(new string[] { "Objects", "Edit" });
    }

    public override void Run(ViewerContext viewerContext, object userData)
    {
        // A missing viewer context or stack view model leaves nothing to reset.
        var svm = viewerContext?.getStackViewModel();
        if (svm == null) return;
        var document = svm.getDocument();
        var scope = svm.getScope();
        if (document == null || scope == null) return;
        var useAnalysis = svm.ObjectSettings.UseAnalysis;
        long[] rules;
        ScopeID scopeId;
        // The commands object is disposed before the dialog opens, so only the scope id and rule
        // ids leave this block.
        using (var commands = DocumentObjectStore.GetStore(document, useAnalysis).CreateCommands())
        {
            scopeId = commands.GetScopeID(scope);
            rules = commands.GetScopeStyleRules(scopeId).Select(x => x.Id).ToArray();
        }
        var dlg = new ResetStyleRulesDialog();
        // Both false and null, meaning cancelled or closed, abort without changes.
        if (BrowserUI.WindowManager.ShowDialog(dlg) != true)
            return;
        // With no existing rules, no command is executed at all.
        if (rules.Length > 0)
        {
            // UseAnalysisStore matches the store the rules were read from.
            var command = new UpdateRuleCommand(document, scopeId, rules.Select(UpdateRuleEntry.Remove).ToArray(), false)
            {
                UseAnalysisStore = useAnalysis
            };
            Browser.ExecuteCommand(command);
        }
    }
}
