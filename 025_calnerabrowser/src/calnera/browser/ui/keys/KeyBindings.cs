using System.Linq;
using System.Windows.Forms;

namespace calnera.browser.ui.keys
{
    /// <summary>A key (with modifiers) bound to the action it runs.</summary>
    public class Binding
    {
        public Binding(Keys keys, string actionId)
        {
            Keys = keys;
            ActionId = actionId;
        }

        public Keys Keys { get; }

        public string ActionId { get; }
    }

    /// <summary>
    /// Finds the action a key runs: the registered action whose shortcut is the key.
    /// </summary>
    public class KeyBindingService
    {
        /// <summary>The binding of the key; null when no action has it as its shortcut.</summary>
        public Binding getBinding(Keys keys)
        {
            if (keys == Keys.None)
                return null;
            UIContributionInfo action = BrowserUI.ActionManager.getAllActions().FirstOrDefault(a => a.ShortcutKeys == keys);
            return action == null ? null : new Binding(keys, action.id);
        }
    }
}
